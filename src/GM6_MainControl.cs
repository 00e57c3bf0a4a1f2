/*
 * Mirrors a native ClosedBolt onto a separate visible bolt and a moving barrel through a state
 * machine that LateUpdate advances each frame after reading the native bolt's Z. A shot is
 * inferred when the unheld bolt leaves its forward stop with Z falling. The barrel and bolt then
 * travel rearward together, the native bolt is locked while the barrel returns alone, and the bolt
 * is released to follow it home. External callers drive a hand-retract path and a storage path,
 * and both end in Deploying, which springs the barrel forward and rejoins the cycle at bolt
 * return.
 */
using System;
using UnityEngine;
using FistVR;

public class GM6_MainControl : MonoBehaviour
{
    /// <summary>
    /// States are checked in LateUpdate. The three Recoil_ states run in the order listed, and
    /// Operational follows Recoil_BoltReturning. HandRetracting and StorageLocked pause the
    /// automatic logic until Deploying hands back to Recoil_BoltReturning.
    /// </summary>
    public enum GM6State
    {
        Operational,
        Recoil_JointRearward,
        Recoil_BarrelReturning,
        Recoil_BoltReturning,
        HandRetracting,
        StorageLocked,
        Deploying
    }

    [Header("Core References")]
    [Tooltip("The native ClosedBolt component that acts as the internal logic driver.")]
    public ClosedBolt OriginalBolt;

    [Tooltip("The root firearm component.")]
    public ClosedBoltWeapon Weapon;

    [Header("Visual Bolt Transforms")]
    [Tooltip("The visible bolt model transform.")]
    public Transform NewBolt;

    [Tooltip("Forward rest position transform for the visual bolt.")]
    public Transform NewBoltForwardPos;

    [Tooltip("Midway locking position transform for the visual bolt.")]
    public Transform NewBoltLockingPos;

    [Tooltip("Full rearward position transform for the visual bolt.")]
    public Transform NewBoltRearwardPos;

    [Header("Visual Barrel Transforms")]
    [Tooltip("The reciprocating barrel model transform.")]
    public Transform Barrel;

    [Tooltip("Forward in-battery position transform for the barrel.")]
    public Transform BarrelForwardPos;

    [Tooltip("Midway locking position transform for the barrel.")]
    public Transform BarrelLockingPos;

    [Tooltip("Full retracted position transform for the barrel.")]
    public Transform BarrelRearwardPos;

    [Header("Audio Events")]
    [Tooltip("Sound played when the barrel slams forward into battery.")]
    public AudioEvent AudioBarrelHitForward;

    [Tooltip("Sound played when the barrel locks into storage.")]
    public AudioEvent AudioStorageLatchEngage;

    [Tooltip("Sound played when the barrel storage release catch is pressed.")]
    public AudioEvent AudioStorageRelease;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Header("Recoil Kinematics")]
    [Tooltip("Speed in meters per second at which the barrel returns to battery after firing.")]
    public float BarrelReturnSpeed = 6.0f;

    [Tooltip("Speed at which the barrel deploys forward upon releasing from storage.")]
    public float DeploySpringSpeed = 20.0f;

    [Header("Quickbelt Slot Sizing")]
    [Tooltip("Inventory slot size when the rifle is in battery and operational.")]
    public FVRPhysicalObject.FVRPhysicalObjectSize DeployedSize = FVRPhysicalObject.FVRPhysicalObjectSize.Massive;

    [Tooltip("Inventory slot size when the rifle is collapsed for storage.")]
    public FVRPhysicalObject.FVRPhysicalObjectSize StoredSize = FVRPhysicalObject.FVRPhysicalObjectSize.Large;

    /// <summary>
    /// Current phase, changed only by the grab and storage methods and by the LateUpdate
    /// processors.
    /// </summary>
    private GM6State m_state = GM6State.Operational;
    /// <summary>
    /// Native bolt Z for this frame and the previous one. m_lastZ is refreshed at the end of every
    /// LateUpdate branch, so the shot test only ever compares consecutive frames.
    /// </summary>
    private float m_currentZ = 0.0f;
    private float m_lastZ = 0.0f;
    /// <summary>
    /// Stays set while the bolt is held, and after release until it reaches Forward. The visual
    /// then keeps tracking the native bolt back to battery instead of that travel being tested as a
    /// shot.
    /// </summary>
    private bool m_wasHeld = false;
    /// <summary>
    /// Last clamped grab fraction, reset to zero each time a grab begins.
    /// </summary>
    private float m_handGrabLerp = 0.0f;

    public GM6State CurrentState
    {
        get { return m_state; }
    }

    /// <summary>
    /// Seeds both Z samples from the native bolt so the first LateUpdate sees no change and cannot
    /// infer a shot. Also starts the weapon at its deployed size.
    /// </summary>
    public void Awake()
    {
        if (OriginalBolt != null)
        {
            m_currentZ = OriginalBolt.m_boltZ_current;
            m_lastZ = m_currentZ;
        }

        if (Weapon != null)
        {
            Weapon.Size = DeployedSize;
        }
    }

    /// <summary>
    /// Only logs missing references and does not disable anything. LateUpdate itself bails out each
    /// frame if the native bolt, visible bolt or barrel is absent.
    /// </summary>
    public void Start()
    {
        if (OriginalBolt == null)
        {
            Debug.LogError("[GM6_MainControl] Missing reference to OriginalBolt.");
        }

        if (Weapon == null)
        {
            Debug.LogError("[GM6_MainControl] Missing reference to Weapon.");
        }

        if (NewBolt == null || NewBoltForwardPos == null || NewBoltRearwardPos == null)
        {
            Debug.LogError("[GM6_MainControl] Missing visual bolt transform references.");
        }

        if (Barrel == null || BarrelForwardPos == null || BarrelRearwardPos == null)
        {
            Debug.LogError("[GM6_MainControl] Missing visual barrel transform references.");
        }
    }

    /// <summary>
    /// Ignored while stored, so a stored barrel has to go through ReleaseBarrelStorage. From any
    /// other state, including mid-recoil, the grab takes over and LateUpdate stops moving the
    /// transforms.
    /// </summary>
    public void OnGrabBarrelBegin()
    {
        if (m_state == GM6State.StorageLocked)
        {
            return;
        }

        m_state = GM6State.HandRetracting;
        m_handGrabLerp = 0.0f;
    }

    /// <summary>
    /// Places barrel and bolt at the same fraction between their forward (0) and rearward (1)
    /// marks. Out-of-range input is clamped, so 1.3 acts as 1. Has no effect unless a grab is in
    /// progress.
    /// </summary>
    public void UpdateBarrelGrab(float lerp)
    {
        if (m_state != GM6State.HandRetracting)
        {
            return;
        }

        m_handGrabLerp = Mathf.Clamp01(lerp);

        if (Barrel != null && BarrelForwardPos != null && BarrelRearwardPos != null)
        {
            Barrel.localPosition = Vector3.Lerp(BarrelForwardPos.localPosition, BarrelRearwardPos.localPosition, m_handGrabLerp);
        }

        if (NewBolt != null && NewBoltForwardPos != null && NewBoltRearwardPos != null)
        {
            NewBolt.localPosition = Vector3.Lerp(NewBoltForwardPos.localPosition, NewBoltRearwardPos.localPosition, m_handGrabLerp);
        }

        // Lock the internal bolt once the grab progresses past 5%
        if (OriginalBolt != null && m_handGrabLerp > 0.05f)
        {
            OriginalBolt.LockBolt();
        }
    }

    /// <summary>
    /// Letting go never returns straight to Operational. Deploying springs the barrel forward from
    /// wherever the hand left it.
    /// </summary>
    public void OnGrabBarrelEnd()
    {
        if (m_state == GM6State.HandRetracting)
        {
            m_state = GM6State.Deploying;
        }
    }

    /// <summary>
    /// Works from any state, including mid-grab or mid-recoil. It pins the barrel, visible bolt and
    /// native bolt at their rearmost positions before switching to the stored slot size.
    /// </summary>
    public void LockBarrelForStorage()
    {
        m_state = GM6State.StorageLocked;

        if (Barrel != null && BarrelRearwardPos != null)
        {
            Barrel.localPosition = BarrelRearwardPos.localPosition;
        }

        if (NewBolt != null && NewBoltRearwardPos != null)
        {
            NewBolt.localPosition = NewBoltRearwardPos.localPosition;
        }

        if (OriginalBolt != null)
        {
            // Snapping first puts the native bolt at the rear, matching the visuals set above,
            // before it is locked there.
            OriginalBolt.SnapToRear();
            OriginalBolt.LockBolt();
        }

        if (Weapon != null)
        {
            Weapon.Size = StoredSize;
        }

        if (AudioStorageLatchEngage != null)
        {
            SM.PlayGenericSound(AudioStorageLatchEngage, transform.position);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[GM6_MainControl] Barrel locked in storage mode. Size set to StoredSize.");
        }
    }

    /// <summary>
    /// Only acts from StorageLocked. The slot size stays StoredSize until Deploying finishes.
    /// </summary>
    public void ReleaseBarrelStorage()
    {
        if (m_state != GM6State.StorageLocked)
        {
            return;
        }

        m_state = GM6State.Deploying;

        if (AudioStorageRelease != null)
        {
            SM.PlayGenericSound(AudioStorageRelease, transform.position);
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[GM6_MainControl] Storage latch released. Deploying barrel.");
        }
    }

    /// <summary>
    /// The grab, storage and deploy states return early before the switch, so their poses are never
    /// overwritten by recoil processing.
    /// </summary>
    public void LateUpdate()
    {
        if (OriginalBolt == null || NewBolt == null || Barrel == null)
        {
            return;
        }

        m_currentZ = OriginalBolt.m_boltZ_current;

        // The grab pose comes from UpdateBarrelGrab, so only the Z history is kept current here.
        if (m_state == GM6State.HandRetracting)
        {
            m_lastZ = m_currentZ;
            return;
        }

        // Re-applied every frame, so the stored pose and bolt lock hold even if something else
        // moves or unlocks them.
        if (m_state == GM6State.StorageLocked)
        {
            Barrel.localPosition = BarrelRearwardPos.localPosition;
            NewBolt.localPosition = NewBoltRearwardPos.localPosition;

            if (!OriginalBolt.IsBoltLocked())
            {
                OriginalBolt.LockBolt();
            }

            m_lastZ = m_currentZ;
            return;
        }

        // MoveTowards limits each step to DeploySpringSpeed times frame time. At 20 with a 0.011 s
        // frame that is 0.22 units, so a short travel finishes in one frame. The visible bolt is
        // not moved here; Recoil_BoltReturning picks it up once the barrel arrives.
        if (m_state == GM6State.Deploying)
        {
            Vector3 target = BarrelForwardPos.localPosition;
            Barrel.localPosition = Vector3.MoveTowards(Barrel.localPosition, target, DeploySpringSpeed * Time.deltaTime);

            // Within the 0.001 tolerance, the barrel is snapped exactly onto the forward mark.
            if (Vector3.Distance(Barrel.localPosition, target) <= 0.001f)
            {
                Barrel.localPosition = target;

                if (Weapon != null)
                {
                    Weapon.Size = DeployedSize;
                }

                if (AudioBarrelHitForward != null)
                {
                    SM.PlayGenericSound(AudioBarrelHitForward, transform.position);
                }

                // Guarded because a grab that never passed 0.05 leaves the native bolt unlocked.
                if (OriginalBolt.IsBoltLocked())
                {
                    OriginalBolt.ReleaseBolt();
                }

                m_state = GM6State.Recoil_BoltReturning;

                if (EnableDebugLogging)
                {
                    Debug.Log("[GM6_MainControl] Storage deployment complete. Releasing bolt into battery.");
                }
            }

            m_lastZ = m_currentZ;
            return;
        }

        switch (m_state)
        {
            case GM6State.Operational:
                ProcessOperational();
                break;

            case GM6State.Recoil_JointRearward:
                ProcessJointRearward();
                break;

            case GM6State.Recoil_BarrelReturning:
                ProcessBarrelReturning();
                break;

            case GM6State.Recoil_BoltReturning:
                ProcessBoltReturning();
                break;
        }

        m_lastZ = m_currentZ;
    }

    /// <summary>
    /// While the bolt is held, and afterwards until it reaches Forward, the visible bolt tracks the
    /// native one and the barrel stays forward. Otherwise this branch watches for a shot.
    /// </summary>
    private void ProcessOperational()
    {
        bool isBoltHeld = OriginalBolt.IsHeld || OriginalBolt.m_isHandleHeld;

        if (isBoltHeld || m_wasHeld)
        {
            float lerp = OriginalBolt.GetBoltLerpBetweenRearAndFore();
            // Here rear is 0 and fore is 1, so a lerp of 0.4 places the visible bolt 40% of the
            // way from its rearward to its forward mark.
            NewBolt.localPosition = Vector3.Lerp(NewBoltRearwardPos.localPosition, NewBoltForwardPos.localPosition, lerp);
            Barrel.localPosition = BarrelForwardPos.localPosition;

            if (OriginalBolt.CurPos == ClosedBolt.BoltPos.Forward)
            {
                m_wasHeld = false;
            }
            else
            {
                m_wasHeld = true;
            }
        }
        else
        {
            // Needs both conditions: the bolt must be off Forward and Z must have fallen since
            // last frame. A bolt resting off Forward, or moving with Z rising, is not taken as a
            // shot.
            if (OriginalBolt.CurPos != ClosedBolt.BoltPos.Forward && m_currentZ < m_lastZ)
            {
                m_state = GM6State.Recoil_JointRearward;

                if (EnableDebugLogging)
                {
                    Debug.Log("[GM6_MainControl] Shot detected. Joint rearward recoil initiated.");
                }

                // Processed at once, so the detection frame already moves the barrel.
                ProcessJointRearward();
            }
            else
            {
                NewBolt.localPosition = NewBoltForwardPos.localPosition;
                Barrel.localPosition = BarrelForwardPos.localPosition;
            }
        }
    }

    /// <summary>
    /// Moves barrel and bolt together by the native bolt's rearward fraction. A fore lerp of 0.25
    /// gives 0.75, placing both three quarters of the way to their rear marks.
    /// </summary>
    private void ProcessJointRearward()
    {
        float lerp = 1.0f - OriginalBolt.GetBoltLerpBetweenRearAndFore();
        lerp = Mathf.Clamp01(lerp);

        Barrel.localPosition = Vector3.Lerp(BarrelForwardPos.localPosition, BarrelRearwardPos.localPosition, lerp);
        NewBolt.localPosition = Vector3.Lerp(NewBoltForwardPos.localPosition, NewBoltRearwardPos.localPosition, lerp);

        // Relies on the declared order of ClosedBolt.BoltPos, so any position at or beyond Locked
        // ends the joint travel. The native bolt is then locked and the visible bolt parked at the
        // rear.
        if (OriginalBolt.CurPos >= ClosedBolt.BoltPos.Locked)
        {
            OriginalBolt.LockBolt();
            NewBolt.localPosition = NewBoltRearwardPos.localPosition;
            m_state = GM6State.Recoil_BarrelReturning;

            if (EnableDebugLogging)
            {
                Debug.Log("[GM6_MainControl] Action reached rear. Bolt locked; barrel returning to battery.");
            }
        }
    }

    /// <summary>
    /// The native bolt is re-locked every frame while the barrel alone slides forward at
    /// BarrelReturnSpeed units per second. At 6 with a 0.011 s frame, that is about 0.066 per
    /// frame.
    /// </summary>
    private void ProcessBarrelReturning()
    {
        if (!OriginalBolt.IsBoltLocked())
        {
            OriginalBolt.LockBolt();
        }

        NewBolt.localPosition = NewBoltRearwardPos.localPosition;

        Vector3 targetPos = BarrelForwardPos.localPosition;
        Barrel.localPosition = Vector3.MoveTowards(Barrel.localPosition, targetPos, BarrelReturnSpeed * Time.deltaTime);

        if (Vector3.Distance(Barrel.localPosition, targetPos) <= 0.001f)
        {
            Barrel.localPosition = targetPos;

            if (AudioBarrelHitForward != null)
            {
                SM.PlayGenericSound(AudioBarrelHitForward, transform.position);
            }

            // Released only once the barrel is home, so the bolt's forward run starts after the
            // barrel's ends.
            OriginalBolt.ReleaseBolt();
            m_state = GM6State.Recoil_BoltReturning;

            if (EnableDebugLogging)
            {
                Debug.Log("[GM6_MainControl] Barrel returned to battery. Bolt released to chamber next round.");
            }
        }
    }

    /// <summary>
    /// The barrel is held in battery while the visible bolt follows the native bolt forward.
    /// Reaching Forward ends the cycle and re-arms shot detection in Operational.
    /// </summary>
    private void ProcessBoltReturning()
    {
        Barrel.localPosition = BarrelForwardPos.localPosition;

        float lerp = OriginalBolt.GetBoltLerpBetweenRearAndFore();
        NewBolt.localPosition = Vector3.Lerp(NewBoltRearwardPos.localPosition, NewBoltForwardPos.localPosition, lerp);

        if (OriginalBolt.CurPos == ClosedBolt.BoltPos.Forward)
        {
            NewBolt.localPosition = NewBoltForwardPos.localPosition;
            m_state = GM6State.Operational;

            if (EnableDebugLogging)
            {
                Debug.Log("[GM6_MainControl] Bolt locked into battery. Cycle complete.");
            }
        }
    }
}
