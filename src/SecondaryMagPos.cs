/*
 * Lets one firearm take a second magazine type that seats at a different pose and can change the
 * gun's caliber, recoil and audio. Start caches the firearm's own mount and eject transforms with
 * their local poses, plus its magazine type, round type, recoil profiles and audio set. It then
 * takes the accepted type from the trigger well. Update and FixedUpdate call EvaluateState, which
 * swaps those values in or out depending on what is loaded or, with nothing loaded, on a nearby
 * held magazine. While any swap is active, all three update phases copy MountPos and EjectPos onto
 * the firearm's transforms. OnDisable and OnDestroy put every cached value back.
 */
using UnityEngine;
using FistVR;

/// <summary>
/// Handles dual-magazine overrides on a single firearm.
/// Configured via FVRFireArmReloadTriggerWell, it overrides FireArm.MagazineMountPos
/// and FireArm.MagazineEjectPos when the secondary magazine type is loaded or approaching.
/// </summary>
public class SecondaryMagPos : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The firearm whose magazine mount, eject, and caliber properties will be overridden.")]
    public FVRFireArm FireArm;

    [Tooltip("The secondary FVRFireArmReloadTriggerWell configured with UsesTypeOverride enabled.")]
    public FVRFireArmReloadTriggerWell TriggerWell;

    [Header("Mount Override")]
    [Tooltip("Target transform for MagazineMountPos when the secondary magazine type is loaded or approaching.")]
    public Transform MountPos;

    [Tooltip("Optional target transform for MagazineEjectPos when the secondary magazine type is ejected.")]
    public Transform EjectPos;

    [Header("Easy Mag Loading")]
    [Tooltip("Temporarily swaps FireArm.MagazineType and mount transforms when holding a matching secondary magazine near MountPos so Easy Mag Loading and frame-0 insertion work.")]
    public bool EnablePreLoadEasyLoading = true;

    [Tooltip("Distance in meters between the held magazine ejection/root point and MountPos to activate pre-load alignment.")]
    public float PreLoadProximityDistance = 0.25f;

    [Header("Caliber Overrides")]
    [Tooltip("When enabled, overrides FireArm.RoundType while the secondary magazine is loaded.")]
    public bool OverrideRoundType = false;

    [Tooltip("RoundType assigned to FireArm while the secondary magazine is loaded (requires OverrideRoundType).")]
    public FireArmRoundType SecondaryRoundType;

    [Tooltip("Optional RecoilProfile assigned to FireArm while the secondary magazine is loaded. Leave null to keep default.")]
    public FVRFireArmRecoilProfile SecondaryRecoilProfile;

    [Tooltip("Optional RecoilProfileStocked assigned to FireArm while the secondary magazine is loaded. Leave null to keep default.")]
    public FVRFireArmRecoilProfile SecondaryRecoilProfileStocked;

    [Tooltip("Optional FVRFirearmAudioSet assigned to FireArm while the secondary magazine is loaded. Leave null to keep default.")]
    public FVRFirearmAudioSet SecondaryAudioClipSet;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    // Cached Defaults
    private Transform m_defaultMountPos;
    /// <summary>
    /// These hold references to the firearm's own transforms, not copies, so the override moves the
    /// real mount and eject points in place.
    /// </summary>
    private Transform m_defaultEjectPos;
    /// <summary>
    /// The local poses are captured once in Start and are the only source
    /// RestoreMountTransformDefaults uses to move the real transforms back.
    /// </summary>
    private Vector3 m_defaultMountLocalPos;
    private Quaternion m_defaultMountLocalRot;
    private Vector3 m_defaultEjectLocalPos;
    private Quaternion m_defaultEjectLocalRot;

    /// <summary>
    /// Captured in Start, so these are whatever the firearm held then; RestoreAllDefaults writes
    /// all five back, even fields the override never changed.
    /// </summary>
    private FireArmMagazineType m_defaultMagazineType;
    private FireArmRoundType m_defaultRoundType;
    private FVRFireArmRecoilProfile m_defaultRecoilProfile;
    private FVRFireArmRecoilProfile m_defaultRecoilProfileStocked;
    private FVRFirearmAudioSet m_defaultAudioClipSet;

    // State
    private FireArmMagazineType m_acceptedType;
    /// <summary>
    /// Stays false when Start bails out on a missing reference, which makes every update and
    /// cleanup method return early.
    /// </summary>
    private bool m_initialized = false;
    /// <summary>
    /// Set while a loaded magazine of the accepted type has been applied; the mount transforms and
    /// firearm stats are swapped.
    /// </summary>
    private bool m_overrideActive = false;
    /// <summary>
    /// Set while no magazine is loaded but the mount transforms are moved in advance. EvaluateState
    /// also swaps MagazineType in this state; OnTriggerEnter does not.
    /// </summary>
    private bool m_preSwapActive = false;
    /// <summary>
    /// Compared in EvaluateState so that replacing one secondary magazine with another re-runs
    /// ActivateOverride and reseats the new one.
    /// </summary>
    private FVRFireArmMagazine m_appliedMag = null;

    private void Start()
    {
        if (FireArm == null || TriggerWell == null || MountPos == null)
        {
            Debug.LogError("[SecondaryMagPos] Missing mandatory reference (FireArm, TriggerWell, or MountPos) on " + gameObject.name);
            // Disabling here makes Unity call OnDisable, which returns early because m_initialized
            // is still false, so no uncached defaults get written.
            enabled = false;
            return;
        }

        m_defaultMountPos = FireArm.MagazineMountPos;
        m_defaultEjectPos = FireArm.MagazineEjectPos;

        if (m_defaultMountPos == null)
        {
            Debug.LogError("[SecondaryMagPos] FireArm.MagazineMountPos is null on " + FireArm.gameObject.name);
            enabled = false;
            return;
        }

        // Recursion check
        if (MountPos.IsChildOf(m_defaultMountPos))
        {
            Debug.LogError("[SecondaryMagPos] MountPos cannot be a child of FireArm.MagazineMountPos on " + gameObject.name);
            enabled = false;
            return;
        }
        if (EjectPos != null && m_defaultEjectPos != null && EjectPos.IsChildOf(m_defaultEjectPos))
        {
            Debug.LogError("[SecondaryMagPos] EjectPos cannot be a child of FireArm.MagazineEjectPos on " + gameObject.name);
            enabled = false;
            return;
        }

        m_defaultMountLocalPos = m_defaultMountPos.localPosition;
        m_defaultMountLocalRot = m_defaultMountPos.localRotation;

        if (m_defaultEjectPos != null)
        {
            m_defaultEjectLocalPos = m_defaultEjectPos.localPosition;
            m_defaultEjectLocalRot = m_defaultEjectPos.localRotation;
        }

        m_defaultMagazineType = FireArm.MagazineType;
        m_defaultRoundType = FireArm.RoundType;
        m_defaultRecoilProfile = FireArm.RecoilProfile;
        m_defaultRecoilProfileStocked = FireArm.RecoilProfileStocked;
        m_defaultAudioClipSet = FireArm.AudioClipSet;

        // With UsesTypeOverride off, the accepted type equals the default type, and every swap
        // path below stays inactive.
        m_acceptedType = TriggerWell.UsesTypeOverride ? TriggerWell.TypeOverride : m_defaultMagazineType;

        // This only logs; the component stays enabled but will never apply a swap in this
        // configuration.
        if (!TriggerWell.UsesTypeOverride || m_acceptedType == m_defaultMagazineType)
        {
            if (EnableDebugLogging)
            {
                Debug.Log("[SecondaryMagPos] TriggerWell does not override to a distinct MagazineType on " + gameObject.name);
            }
        }

        m_initialized = true;
        m_overrideActive = false;
        m_preSwapActive = false;
        m_appliedMag = null;

        // Evaluating right away means a secondary magazine already loaded at start gets its
        // override without waiting a frame.
        EvaluateState();
    }

    /// <summary>
    /// Aligns the mount transforms as soon as a matching secondary magazine trigger enters.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // Only moves the mount transforms and leaves MagazineType alone. It marks them as a
        // pre-swap, so they are restored if no magazine is loaded.
        if (!m_initialized || FireArm == null || FireArm.Magazine != null)
        {
            return;
        }

        if (!TriggerWell.UsesTypeOverride || m_acceptedType == m_defaultMagazineType)
        {
            return;
        }

        // Only colliders carrying FVRFireArmReloadTriggerMag count, and only if their magazine is
        // of the accepted secondary type.
        FVRFireArmReloadTriggerMag trig = other.GetComponent<FVRFireArmReloadTriggerMag>();
        if (trig != null && trig.Magazine != null && trig.Magazine.MagazineType == m_acceptedType)
        {
            // Set our mount transforms right away
            m_preSwapActive = true;
            // The next EvaluateState with no loaded magazine keeps this only if
            // IsHeldSecondaryMagNear passes; otherwise it clears the flag and restores the
            // transforms.
            ApplyMountTransformOverride();
            if (EnableDebugLogging)
            {
                Debug.Log("[SecondaryMagPos] Pre-aligned mount transforms in OnTriggerEnter for " + trig.Magazine.name);
            }
        }
    }

    private void FixedUpdate()
    {
        if (!m_initialized) return;
        EvaluateState();
        // The copy is a world-space snapshot, so it is reapplied every step to keep the firearm's
        // mount matching MountPos's current world pose.
        if (m_overrideActive || m_preSwapActive)
        {
            ApplyMountTransformOverride();
        }
    }

    private void Update()
    {
        if (!m_initialized) return;
        EvaluateState();
        if (m_overrideActive || m_preSwapActive)
        {
            ApplyMountTransformOverride();
        }
    }

    /// <summary>
    /// LateUpdate only reapplies the pose; it does not evaluate state, so it never starts or ends a
    /// swap.
    /// </summary>
    private void LateUpdate()
    {
        if (!m_initialized) return;
        if (m_overrideActive || m_preSwapActive)
        {
            ApplyMountTransformOverride();
        }
    }

    /// <summary>
    /// There are three outcomes. A loaded magazine of the accepted type activates the override. Any
    /// other loaded magazine clears both swaps. With no magazine, an active override ends, and the
    /// pre-load swap follows the held magazine's distance.
    /// </summary>
    private void EvaluateState()
    {
        if (FireArm == null) return;

        FVRFireArmMagazine currentMag = FireArm.Magazine;

        if (currentMag != null)
        {
            // All three checks are needed: without the distinct-type test, a primary magazine
            // would match when the accepted type equals the default.
            bool isSecondary = TriggerWell.UsesTypeOverride && m_acceptedType != m_defaultMagazineType && currentMag.MagazineType == m_acceptedType;

            if (isSecondary)
            {
                // Runs only on a change, either a first activation or a different magazine object,
                // so seating does not repeat every frame.
                if (!m_overrideActive || currentMag != m_appliedMag)
                {
                    ActivateOverride(currentMag);
                }
            }
            else
            {
                // Clears a pre-swap too, e.g. if a primary magazine gets inserted while a
                // secondary one was hovering near MountPos.
                if (m_overrideActive || m_preSwapActive)
                {
                    DeactivateOverride();
                }
            }
        }
        else
        {
            // After the secondary magazine is removed, this restores the stats and transforms
            // before the pre-load check can run.
            if (m_overrideActive)
            {
                DeactivateOverride();
            }

            // Easy Mag Loading pre-load swap
            if (EnablePreLoadEasyLoading && TriggerWell.UsesTypeOverride && m_acceptedType != m_defaultMagazineType)
            {
                bool isNear = IsHeldSecondaryMagNear();

                // The flag makes both transitions one-shot, so MagazineType changes only when
                // nearness changes, not on every frame.
                if (isNear && !m_preSwapActive)
                {
                    m_preSwapActive = true;
                    FireArm.MagazineType = m_acceptedType;
                    ApplyMountTransformOverride();

                    if (EnableDebugLogging)
                    {
                        Debug.Log("[SecondaryMagPos] Activated pre-load swap for " + m_acceptedType);
                    }
                }
                else if (!isNear && m_preSwapActive)
                {
                    m_preSwapActive = false;
                    FireArm.MagazineType = m_defaultMagazineType;
                    RestoreMountTransformDefaults();

                    if (EnableDebugLogging)
                    {
                        Debug.Log("[SecondaryMagPos] Cleared pre-load swap.");
                    }
                }
            }
            else if (m_preSwapActive)
            {
                m_preSwapActive = false;
                FireArm.MagazineType = m_defaultMagazineType;
                RestoreMountTransformDefaults();
            }
        }
    }

    private bool IsHeldSecondaryMagNear()
    {
        // With no hand or no other hand on the firearm, there is nothing held to test, so no
        // pre-load swap happens.
        if (FireArm.m_hand == null || FireArm.m_hand.OtherHand == null)
        {
            return false;
        }

        FVRInteractiveObject otherIo = FireArm.m_hand.OtherHand.CurrentInteractable;
        if (otherIo == null || !(otherIo is FVRFireArmMagazine))
        {
            return false;
        }

        FVRFireArmMagazine mag = (FVRFireArmMagazine)otherIo;
        if (mag.MagazineType != m_acceptedType)
        {
            return false;
        }

        // Ejection / root position of the held magazine
        Vector3 magPos = (mag.RoundEjectionPos != null) ? mag.RoundEjectionPos.position : mag.transform.position;
        float dist = Vector3.Distance(magPos, MountPos.position);

        // The bound is inclusive. With the default 0.25, a distance of 0.2 returns true and 0.3
        // returns false.
        return dist <= PreLoadProximityDistance;
    }

    /// <summary>
    /// Moves the transforms before seating so the magazine lands on the final pose. The recoil and
    /// audio fields are only overwritten when set; RoundType changes only with OverrideRoundType.
    /// </summary>
    private void ActivateOverride(FVRFireArmMagazine mag)
    {
        m_preSwapActive = false;
        m_overrideActive = true;
        m_appliedMag = mag;

        // Update mount transforms
        ApplyMountTransformOverride();
        SeatMagazineAtMountPos(mag);

        // Swap FireArm state type to secondary
        FireArm.MagazineType = m_acceptedType;

        // Swap physical firing stats
        if (OverrideRoundType)
        {
            FireArm.RoundType = SecondaryRoundType;
        }
        if (SecondaryRecoilProfile != null)
        {
            FireArm.RecoilProfile = SecondaryRecoilProfile;
        }
        if (SecondaryRecoilProfileStocked != null)
        {
            FireArm.RecoilProfileStocked = SecondaryRecoilProfileStocked;
        }
        if (SecondaryAudioClipSet != null)
        {
            FireArm.AudioClipSet = SecondaryAudioClipSet;
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[SecondaryMagPos] Activated secondary magazine override for " + mag.name + " (" + m_acceptedType + ")");
        }
    }

    /// <summary>
    /// This restores every cached field, not just those ActivateOverride changed, so the firearm
    /// ends up exactly as Start found it.
    /// </summary>
    private void DeactivateOverride()
    {
        m_overrideActive = false;
        m_preSwapActive = false;
        m_appliedMag = null;

        RestoreAllDefaults();

        if (EnableDebugLogging)
        {
            Debug.Log("[SecondaryMagPos] Restored default magazine mount and firearm properties.");
        }
    }

    /// <summary>
    /// Snaps the magazine root onto MountPos. When the magazine uses visual interpolation, its Viz
    /// keeps its previous world pose, so the visible model does not jump with the root.
    /// </summary>
    private void SeatMagazineAtMountPos(FVRFireArmMagazine mag)
    {
        if (mag == null || MountPos == null) return;

        bool usesVizInterp = mag.UsesVizInterp && mag.Viz != null;
        Vector3 storedVizPos = Vector3.zero;
        Quaternion storedVizRotation = Quaternion.identity;

        if (usesVizInterp)
        {
            storedVizPos = mag.Viz.position;
            storedVizRotation = mag.Viz.rotation;
        }

        mag.transform.rotation = MountPos.rotation;
        mag.transform.position = MountPos.position;

        if (usesVizInterp)
        {
            mag.Viz.position = storedVizPos;
            mag.Viz.rotation = storedVizRotation;
        }
    }

    /// <summary>
    /// This copies world position and rotation onto the firearm's own transforms, so those
    /// transforms' local poses drift from the cached defaults until restored.
    /// </summary>
    private void ApplyMountTransformOverride()
    {
        if (m_defaultMountPos != null && MountPos != null)
        {
            m_defaultMountPos.position = MountPos.position;
            m_defaultMountPos.rotation = MountPos.rotation;
        }

        if (m_defaultEjectPos != null && EjectPos != null)
        {
            m_defaultEjectPos.position = EjectPos.position;
            m_defaultEjectPos.rotation = EjectPos.rotation;
        }
    }

    /// <summary>
    /// The reset uses local values, so it is correct wherever the firearm has moved since Start.
    /// </summary>
    private void RestoreMountTransformDefaults()
    {
        if (m_defaultMountPos != null)
        {
            m_defaultMountPos.localPosition = m_defaultMountLocalPos;
            m_defaultMountPos.localRotation = m_defaultMountLocalRot;
        }

        // If the firearm had no eject transform, nothing is done; the cached eject pose is only
        // meaningful when this transform existed at Start.
        if (m_defaultEjectPos != null)
        {
            m_defaultEjectPos.localPosition = m_defaultEjectLocalPos;
            m_defaultEjectPos.localRotation = m_defaultEjectLocalRot;
        }
    }

    private void RestoreAllDefaults()
    {
        RestoreMountTransformDefaults();

        if (FireArm != null)
        {
            FireArm.MagazineType = m_defaultMagazineType;
            FireArm.RoundType = m_defaultRoundType;
            FireArm.RecoilProfile = m_defaultRecoilProfile;
            FireArm.RecoilProfileStocked = m_defaultRecoilProfileStocked;
            FireArm.AudioClipSet = m_defaultAudioClipSet;
        }
    }

    /// <summary>
    /// Reverts the firearm only when a swap is active, so disabling this component never leaves a
    /// secondary pose or caliber in place.
    /// </summary>
    private void OnDisable()
    {
        if (!m_initialized) return;
        if (m_overrideActive || m_preSwapActive)
        {
            m_overrideActive = false;
            m_preSwapActive = false;
            m_appliedMag = null;
            RestoreAllDefaults();
        }
    }

    /// <summary>
    /// Mirrors OnDisable; the flags are cleared first, so a destroy after a disable finds nothing
    /// active and does not restore twice.
    /// </summary>
    private void OnDestroy()
    {
        if (!m_initialized) return;
        if (m_overrideActive || m_preSwapActive)
        {
            m_overrideActive = false;
            m_preSwapActive = false;
            m_appliedMag = null;
            RestoreAllDefaults();
        }
    }
}
