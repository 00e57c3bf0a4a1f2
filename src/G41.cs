/*
 * Drives a turn-bolt handle on a ClosedBoltWeapon that switches the rifle between self-loading and
 * manual operation. While the handle is held, UpdateInteraction first turns the hand's angle
 * around the bolt axis into a handle rotation. Only once that rotation reaches UnlockThreshold
 * does the hand slide the handle assembly between the rear and forward points, which extracts at
 * the rear, starts chambering mid-travel and chambers at the front. Each frame, FVRUpdate reads
 * the shared rotation state and hold status to set ReciprocatesOnShot and the bolt's held flags,
 * and it latches a bolt catch at the rear when no round is left. G41MauserReleaseButton, attached
 * to the release collider by Awake, clears that catch through ReleaseBoltCatch when poked.
 */
using UnityEngine;
using FistVR;

public class G41MauserHandle : FVRInteractiveObject
{
    [Header("Component Connections")]
    [Tooltip("Reference to the ClosedBoltWeapon component.")]
    public ClosedBoltWeapon Weapon;
    [Tooltip("Reference to the ClosedBolt component.")]
    public ClosedBolt Bolt;
    [Tooltip("Root transform of the bolt handle assembly that translates forward and rearward.")]
    public Transform BoltActionHandleRoot;
    [Tooltip("Rotating part of the turn-bolt handle.")]
    public Transform BoltActionHandle;

    [Header("Handle Travel Positions")]
    [Tooltip("Transform marking the handle's forward battery position.")]
    public Transform Point_Forward;
    [Tooltip("Transform marking the handle's locked/catch position.")]
    public Transform Point_Lock;
    [Tooltip("Transform marking the handle's full rearward position.")]
    public Transform Point_Rear;

    [Tooltip("Optional moving visual transform for the handle detent latch.")]
    public Transform HandleLatchVisual;
    [Tooltip("Local position or rotation of the handle latch when engaged.")]
    public Vector3 LatchEngaged;
    [Tooltip("Local position or rotation of the handle latch when disengaged.")]
    public Vector3 LatchDisengaged;

    [Header("Bolt Release Button Integration")]
    [Tooltip("Drag the collider for your receiver bolt release button/catch here.")]
    public Collider ReleaseButtonCollider;
    [Tooltip("Optional visual mesh for the bolt release device on the receiver.")]
    public Transform ReleaseButtonVisual;
    [Tooltip("Resting local position of the release device.")]
    public Vector3 ReleaseButtonUnpressed;
    [Tooltip("Pressed local position of the release device.")]
    public Vector3 ReleaseButtonPressed;
    [Tooltip("Optional handling sound event for pressing the release button.")]
    public FistVR.AudioEvent AudEvent_ReleaseButton;

    /// <summary>
    /// Handle rotation in degrees, clamped to MinRot..MaxRot. It is only recomputed while the
    /// handle sits at the forward point.
    /// </summary>
    private float m_rotAngle;
    /// <summary>
    /// Local Z of the handle root along its travel. Rotation is read only while this is within
    /// 0.005 of the forward point.
    /// </summary>
    private float m_currentZ;
    /// <summary>
    /// Hand Z captured at grab in this object's local space. It is subtracted from the hand's
    /// weapon-local Z to give the desired handle Z.
    /// </summary>
    private float m_handZOffset;
    /// <summary>
    /// When true, forward travel is capped at the lock point. FVRUpdate sets it at the rear when no
    /// round is available; a round appearing or ReleaseBoltCatch clears it.
    /// </summary>
    private bool m_isBoltCatchLocked;
    /// <summary>
    /// Makes the hammer cock and the HandleUp sound happen once per lift. It is reset only when the
    /// handle returns within 2 degrees of MinRot.
    /// </summary>
    private bool m_wasCockedOnOpen;

    /// <summary>
    /// Each flag latches when its travel event fires and is reset only after the handle moves past
    /// a wider margin, so hovering at a boundary does not repeat the event.
    /// </summary>
    private bool m_hasExtractedAtRear;
    private bool m_hasStartedChambering;
    private bool m_hasChamberedAtForward;

    private bool m_isReleaseButtonPressed;
    /// <summary>
    /// Previous frame's release input, used to act only on the frame the press begins.
    /// </summary>
    private bool m_wasReleaseButtonPressed;
    private bool m_isLatchDisengaged;

    private int m_handleRotState;     // 0: Forward, 1: Mid-Rotation, 2: Rotated(Up)
    /// <summary>
    /// Previous rotation state; HandleDown plays only on a change into state 0.
    /// </summary>
    private int m_lastHandleRotState;
    private bool m_wasShotJustFired;
    /// <summary>
    /// Starts at -1 so the first FVRUpdate always logs the mode.
    /// </summary>
    private int m_lastLoggedModeState;

    [Header("Rotation Settings")]
    [Tooltip("Rotation angle when handle is locked down into battery.")]
    public float MinRot = 0f;
    [Tooltip("Rotation angle when handle is fully rotated up.")]
    public float MaxRot = 70f;
    [Tooltip("Threshold angle at which the bolt unlocks from battery and can slide rearward.")]
    public float UnlockThreshold = 55f;
    [Tooltip("Base offset added to handle rotation.")]
    public float BaseRotOffset = 0f;
    [Header("Handle Detent Latch")]
    [Tooltip("If true, simulates the spring-loaded detent collar latch on the base of the handle.")]
    public bool UsesHandleLockLatch = true;
    [Tooltip("Interpolation style for the handle latch animation.")]
    public FVRPhysicalObject.InterpStyle HandleLatchInterp = FVRPhysicalObject.InterpStyle.Translate;

    [Header("Stripper Clip Integration")]
    [Tooltip("Forward velocity threshold required to knock the stripper clip out of the guide.")]
    public float ClipEjectionForceThreshold = 0.2f;
    [Tooltip("Minimum time in seconds between repeated pokes to prevent spam.")]
    public float ReleaseButtonCooldown = 0.35f;
    [Tooltip("Linear interpolation speed for the release button animation.")]
    public float ButtonAnimSpeed = 3f;

    private Vector3 m_buttonCurPos;
    private Vector3 m_buttonTarPos;

    [Header("Special Options")]
    [Tooltip("Outputs comprehensive diagnostic logs to the Unity console.")]
    public bool EnableDebugLogging = true;

    public override void Awake()
    {
        base.Awake();

        // Missing references fall back to the parent weapon and that weapon's bolt.
        if (Weapon == null)
        {
            Weapon = GetComponentInParent<ClosedBoltWeapon>();
        }

        if (Bolt == null && Weapon != null)
        {
            Bolt = Weapon.Bolt;
        }

        if (Weapon != null)
        {
            // The weapon starts in self-loading mode; FVRUpdate re-derives ReciprocatesOnShot
            // every frame from the handle state.
            Weapon.HasHandle = false;
            Weapon.ReciprocatesOnShot = true;
        }

        if (Bolt != null)
        {
            Bolt.HasLastRoundBoltHoldOpen = false;
            Bolt.m_isBoltLocked = false;
            Bolt.m_isHandleHeld = false;
            Bolt.m_curBoltSpeed = 0f;
        }

        m_rotAngle = MinRot;
        m_handleRotState = 0;
        m_lastHandleRotState = 0;
        m_lastLoggedModeState = -1;
        m_isLatchDisengaged = false;
        m_hasExtractedAtRear = false;
        m_hasStartedChambering = false;
        m_hasChamberedAtForward = false;
        m_isBoltCatchLocked = false;
        m_buttonCurPos = ReleaseButtonUnpressed;
        m_buttonTarPos = ReleaseButtonUnpressed;

        // Initialize current Z from assigned Forward point
        if (Point_Forward != null)
        {
            // The handle starts at the forward point, so the first grab reads rotation. Without
            // Point_Forward, m_currentZ stays 0, which matches GetForwardZ's fallback.
            m_currentZ = Point_Forward.localPosition.z;
        }

        // Initialize latch visual
        if (UsesHandleLockLatch && HandleLatchVisual != null && Weapon != null)
        {
            Weapon.SetAnimatedComponent(HandleLatchVisual, LatchEngaged, HandleLatchInterp);
        }

        // Ensure release button collider is configured on interactable collision layer
        if (ReleaseButtonCollider != null)
        {
            // NameToLayer returns -1 for an unknown layer name, in which case the collider's layer
            // is left unchanged.
            int interactableLayer = LayerMask.NameToLayer("Interactable");
            if (interactableLayer != -1)
            {
                ReleaseButtonCollider.gameObject.layer = interactableLayer;
            }

            // Ensure click subcomponent exists
            var clickComp = ReleaseButtonCollider.gameObject.GetComponent<G41MauserReleaseButton>();
            if (clickComp == null)
            {
                clickComp = ReleaseButtonCollider.gameObject.AddComponent<G41MauserReleaseButton>();
            }
            clickComp.Handle = this;
        }

        if (EnableDebugLogging)
        {
            Debug.Log("[G41MauserHandle] Initialized on " + gameObject.name + ". Weapon assigned: " + (Weapon != null) + ", Bolt assigned: " + (Bolt != null), this);
        }
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);
        m_handZOffset = transform.InverseTransformPoint(hand.Input.Pos).z;
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);
        if (Weapon == null || BoltActionHandleRoot == null || BoltActionHandle == null)
            return;

        // Travel points are read once per frame. Forward must be ahead of lock, and lock ahead of
        // rear, for the clamps below to work.
        float zForward = GetForwardZ();
        float zLock = GetLockZ();
        float zRear = GetRearZ();

        // State transition logic
        if (Mathf.Abs(m_currentZ - zForward) < 0.005f)
        {
            // Direction from the handle to the hand
            Vector3 dirToHand = hand.Input.Pos - BoltActionHandle.position;
            // Projecting onto the plane across the bolt axis keeps only the hand's angular
            // direction around that axis.
            dirToHand = Vector3.ProjectOnPlane(dirToHand, BoltActionHandleRoot.forward).normalized;

            Vector3 right = BoltActionHandleRoot.right;
            // Atan2 of the sine term forward·(right×dir) and the cosine term right·dir gives a
            // signed angle from the root's right axis. For example, a hand straight along right
            // gives 0, and a hand along the root's up axis gives 90.
            float raw_rotZ = Mathf.Atan2(Vector3.Dot(BoltActionHandleRoot.forward, Vector3.Cross(right, dirToHand)), Vector3.Dot(right, dirToHand)) * Mathf.Rad2Deg;
            raw_rotZ += BaseRotOffset;

            // Using the defaults, 90 degrees clamps to 70, which is past UnlockThreshold 55, so
            // the handle enters state 2.
            m_rotAngle = Mathf.Clamp(raw_rotZ, MinRot, MaxRot);
            BoltActionHandle.localEulerAngles = new Vector3(0f, 0f, m_rotAngle);

            // Manage latch animation
            if (UsesHandleLockLatch && this.HandleLatchVisual != null)
            {
                // The latch uses a gap: it disengages above 5 degrees and re-engages at or below 2
                // degrees. Angles in between keep the previous latch state.
                if (m_rotAngle > 5.0f && !m_isLatchDisengaged)
                {
                    m_isLatchDisengaged = true;
                    Weapon.SetAnimatedComponent(HandleLatchVisual, LatchDisengaged, HandleLatchInterp);
                    hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
                }
                else if (m_rotAngle <= 2.0f && m_isLatchDisengaged)
                {
                    m_isLatchDisengaged = false;
                    Weapon.SetAnimatedComponent(HandleLatchVisual, LatchEngaged, HandleLatchInterp);
                }
            }

            // With defaults, 60 degrees gives state 2, 1.5 degrees gives state 0 and 30 degrees
            // gives state 1.
            if (m_rotAngle >= UnlockThreshold)
            {
                m_handleRotState = 2;
                if (!m_wasCockedOnOpen)
                {
                    Weapon.CockHammer(true);
                    Weapon.PlayAudioEvent(FirearmAudioEventType.HandleUp, 1f);
                    m_wasCockedOnOpen = true;
                }
            }
            else if (Mathf.Abs(m_rotAngle - MinRot) < 2.0f)
            {
                m_handleRotState = 0;
                m_wasCockedOnOpen = false;
                if (m_lastHandleRotState != 0)
                {
                    Weapon.PlayAudioEvent(FirearmAudioEventType.HandleDown, 1f);
                }
            }
            else
            {
                m_handleRotState = 1;
            }
            // State is updated only at the forward point. A handle slid rearward therefore keeps
            // state 2 until it returns forward.
            m_lastHandleRotState = m_handleRotState;
        }

        // Only a fully lifted handle may slide. In states 0 and 1 the handle stays at the forward
        // point.
        if (m_handleRotState != 2)
            return;

        // Currently unlocked and rotated. Track hand z-displacement
        Vector3 handLocalPos = Weapon.transform.InverseTransformPoint(hand.Input.Pos);
        float desiredZ = handLocalPos.z - m_handZOffset;

        // Assert the upper bound: locked assembly cannot pull past Lock point; unlocked assembly up to Forward point
        float maxAllowedZ = m_isBoltCatchLocked ? zLock : zForward;
        // Example with fallback points forward 0, lock -0.05 and rear -0.1: with the catch locked,
        // a hand at Z 0 yields -0.05.
        float clampedZ = Mathf.Clamp(desiredZ, zRear, maxAllowedZ);
        if (Weapon.Clip != null)
        {
            // While a clip is present, moving the handle ahead of the lock point calls EjectClip
            // on every frame this holds.
            if (clampedZ > zLock)
            {
                Weapon.EjectClip();
                hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
            }
        }

        // Update visuals and bolt position
        m_currentZ = clampedZ;
        BoltActionHandleRoot.localPosition = new Vector3(BoltActionHandleRoot.localPosition.x, BoltActionHandleRoot.localPosition.y, m_currentZ);

        if (Bolt != null)
        {
            // InverseLerp maps forward to 0 and rear to 1; for example, -0.025 between 0 and -0.1
            // gives 0.25. The bolt's speed and lock flag are reset every frame while dragged.
            float normalized = Mathf.InverseLerp(zForward, zRear, m_currentZ);
            Bolt.UpdateHandleHeldState(true, normalized);
            Bolt.m_curBoltSpeed = 0f;
            Bolt.m_isBoltLocked = false;
        }

        // Extraction, chambering and handle sounds along the travel
        if (Mathf.Abs(m_currentZ - zRear) < 0.005f)
        {
            if (!m_hasExtractedAtRear)
            {
                // The chamber is read before ejecting, to pick the loaded or empty sound.
                bool hasChamberedRound = (Weapon.Chamber != null && Weapon.Chamber.IsFull);
                Weapon.EjectExtractedRound();
                Weapon.PlayAudioEvent(hasChamberedRound ? FirearmAudioEventType.HandleBack : FirearmAudioEventType.HandleBackEmpty, 1f);
                m_hasExtractedAtRear = true;
            }
        }
        else if (m_currentZ > zRear + 0.02f)
        {
            // Re-arms extraction only 0.02 ahead of the rear, beyond the 0.005 trigger band.
            m_hasExtractedAtRear = false;
        }

        // Chambering starts once the handle is more than 0.02 ahead of the rear and more than 0.01
        // behind the forward point. It re-arms only after the handle returns within 0.01 of the
        // rear.
        if (m_currentZ > zRear + 0.02f && m_currentZ < zForward - 0.01f)
        {
            if (!m_hasStartedChambering)
            {
                Weapon.BeginChamberingRound();
                m_hasStartedChambering = true;
            }
        }
        else if (m_currentZ < zRear + 0.01f)
        {
            m_hasStartedChambering = false;
        }

        if (Mathf.Abs(m_currentZ - zForward) < 0.005f)
        {
            if (!m_hasChamberedAtForward)
            {
                // The extracted-round state is read before ChamberRound consumes it, to choose the
                // forward sound.
                bool hasExtractedRound = Weapon.HasExtractedRound();
                Weapon.ChamberRound();
                Weapon.PlayAudioEvent(hasExtractedRound ? FirearmAudioEventType.HandleForward : FirearmAudioEventType.HandleForwardEmpty, 1f);
                m_hasChamberedAtForward = true;
            }
        }
        else if (m_currentZ < zForward - 0.02f)
        {
            m_hasChamberedAtForward = false;
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        base.EndInteraction(hand);

        // On release, only a handle at the forward point and under 25 degrees snaps down. Released
        // at 20 degrees, it returns to MinRot. At 40 degrees, or anywhere rearward, it stays where
        // it was left and keeps its state.
        float zForward = GetForwardZ();

        // When released, spring-loaded return logic:
        if (Mathf.Abs(m_currentZ - zForward) < 0.005f && m_rotAngle < 25f)
        {
            // HandleDown already played if the handle was in battery before the snap.
            bool wasInBattery = IsHandleInBattery();
            // Snap the partly rotated handle back down into battery
            m_rotAngle = MinRot;
            BoltActionHandle.localEulerAngles = new Vector3(0f, 0f, m_rotAngle);
            m_handleRotState = 0;
            m_lastHandleRotState = 0;

            if (UsesHandleLockLatch && this.HandleLatchVisual != null && Weapon != null)
            {
                m_isLatchDisengaged = false;
                Weapon.SetAnimatedComponent(HandleLatchVisual, LatchEngaged, HandleLatchInterp);
            }

            if (Bolt != null)
            {
                Bolt.UpdateHandleHeldState(false, 0f);
                Bolt.m_curBoltSpeed = 0f;
                Bolt.m_isBoltLocked = false;
            }

            // HandleDown is skipped when the handle was already in state 0, because
            // UpdateInteraction played it on reaching that state.
            if (!wasInBattery)
            {
                Weapon.PlayAudioEvent(FirearmAudioEventType.HandleDown, 1f);
            }
        }
    }

    public override void FVRUpdate()
    {
        base.FVRUpdate();
        if (Weapon == null)
            return;

        // Evaluate the Forward Engagement Clearance Condition
        if ((Weapon.Magazine != null && Weapon.Magazine.HasARound()) ||
            (Weapon.Chamber != null && Weapon.Chamber.IsFull) ||
            Weapon.HasExtractedRound())
        {
            // Any round in the magazine, chamber or extracted state keeps the catch open.
            // Otherwise the catch latches once the handle is within 0.01 of the rear, holding it
            // back at the lock point.
            m_isBoltCatchLocked = false;
        }
        else
        {
            float zRear = GetRearZ();
            if (Mathf.Abs(m_currentZ - zRear) < 0.01f)
            {
                m_isBoltCatchLocked = true;
            }
        }

        // Manual vs. Automatic mode configuration
        bool isSemiAuto = (m_handleRotState == 0) && !IsHeld;
        if (Weapon.ReciprocatesOnShot != isSemiAuto)
        {
            Weapon.ReciprocatesOnShot = isSemiAuto;
        }

        if (EnableDebugLogging && m_handleRotState != m_lastLoggedModeState)
        {
            m_lastLoggedModeState = m_handleRotState;
            Debug.Log("[G41MauserHandle DEBUG] Mode changed -> " + (isSemiAuto ? "SEMI-AUTO (ReciprocatesOnShot = True)" : "MANUAL BOLT-ACTION (ReciprocatesOnShot = False)") + " | HandleRotState: " + m_handleRotState, this);
        }

        if (isSemiAuto)
        {
            if (Bolt != null)
                Bolt.m_isHandleHeld = false;
        }
        else
        {
            if (Bolt != null)
            {
                // In manual mode the bolt is marked held and stilled every frame, so the handle
                // alone moves it.
                Bolt.m_isHandleHeld = true;
                Bolt.m_curBoltSpeed = 0f;
                Bolt.m_isBoltLocked = false;
            }
        }

        // Log trigger event for shot firing
        if (EnableDebugLogging && Weapon.m_timeSinceFiredShot < 0.05f)
        {
            // Logs once per shot: the flag is set on the first frame within 0.05 s of firing and
            // cleared after.
            if (!m_wasShotJustFired)
            {
                m_wasShotJustFired = true;
                if (Bolt != null)
                {
                    Debug.Log("[G41MauserHandle DEBUG] SHOT FIRED! ReciprocatesOnShot: " + Weapon.ReciprocatesOnShot + ", Bolt.m_curBoltSpeed: " + Bolt.m_curBoltSpeed + ", Bolt.CurPos: " + Bolt.CurPos + ", Bolt.m_isHandleHeld: " + Bolt.m_isHandleHeld + ", Bolt.m_isBoltLocked: " + Bolt.m_isBoltLocked + ", Bolt.m_boltZ_current: " + Bolt.m_boltZ_current, this);
                }
            }
        }
        else if (m_wasShotJustFired && Weapon.m_timeSinceFiredShot >= 0.05f)
        {
            m_wasShotJustFired = false;
        }

        // Release bolt catch polling
        m_isReleaseButtonPressed = Weapon.IsBoltReleaseButtonHeld;
        // Acts only on the frame the weapon's release input becomes held, not on every frame it
        // stays held.
        if (m_isReleaseButtonPressed && !m_wasReleaseButtonPressed)
        {
            ReleaseBoltCatch();
        }
        m_wasReleaseButtonPressed = m_isReleaseButtonPressed;

        // Button animation update
        if (ReleaseButtonVisual != null)
        {
            if (Vector3.Distance(m_buttonCurPos, m_buttonTarPos) > 0.0001f)
            {
                // The visual moves at ButtonAnimSpeed units per second, 3 by default.
                m_buttonCurPos = Vector3.MoveTowards(m_buttonCurPos, m_buttonTarPos, Time.deltaTime * ButtonAnimSpeed);
                ReleaseButtonVisual.localPosition = m_buttonCurPos;
            }
            else if (m_buttonTarPos == ReleaseButtonPressed && !m_isReleaseButtonPressed)
            {
                // Once the visual reaches the pressed position and the input is not held, it heads
                // back. A poke never sets the held flag, so a poked button returns straight after
                // arriving.
                m_buttonTarPos = ReleaseButtonUnpressed;
            }
        }

        // Clip detection overrides
        if (Weapon.UsesClips && Weapon.ClipTrigger != null)
        {
            float zLock = GetLockZ();
            // The clip trigger is active only while the handle is at or behind the lock point.
            bool isClipGuideClear = (m_currentZ <= zLock);
            if (isClipGuideClear != Weapon.ClipTrigger.activeSelf)
            {
                Weapon.ClipTrigger.SetActive(isClipGuideClear);
            }
        }
    }

    public void ReleaseBoltCatch()
    {
        // Does nothing unless the catch is latched, so presses then play no sound and do not move
        // the button.
        if (!m_isBoltCatchLocked)
            return;

        m_isBoltCatchLocked = false;
        m_buttonTarPos = this.ReleaseButtonPressed;

        // The assigned handling sound takes priority; the weapon's BoltRelease event plays
        // otherwise.
        if (AudEvent_ReleaseButton != null && Weapon != null)
        {
            Weapon.PlayAudioAsHandling(AudEvent_ReleaseButton, transform.position);
        }
        else if (Weapon != null)
        {
            Weapon.PlayAudioEvent(FirearmAudioEventType.BoltRelease, 1f);
        }

        if (EnableDebugLogging && Weapon != null)
        {
            Debug.Log("[G41MauserHandle] Bolt catch released on " + Weapon.gameObject.name, this);
        }
    }

    public bool IsBoltCatchLocked()
    {
        return m_isBoltCatchLocked;
    }

    /// <summary>
    /// The fallbacks 0, -0.05 and -0.1 keep forward ahead of lock ahead of rear when points are
    /// unassigned.
    /// </summary>
    private float GetForwardZ()
    {
        return (Point_Forward != null) ? Point_Forward.localPosition.z : 0.0f;
    }

    private float GetLockZ()
    {
        return (Point_Lock != null) ? Point_Lock.localPosition.z : -0.05f;
    }

    private float GetRearZ()
    {
        return (Point_Rear != null) ? Point_Rear.localPosition.z : -0.1f;
    }

    public bool IsHandleInBattery()
    {
        return m_handleRotState == 0;
    }
}

/// <summary>
/// Poke-driven subcomponent mapped to the separate bolt release device on the receiver.
/// </summary>
public class G41MauserReleaseButton : FVRInteractiveObject
{
    [Tooltip("Reference to the G41MauserHandle on this weapon.")]
    public G41MauserHandle Handle;

    /// <summary>
    /// Counts down in FVRUpdate; a poke is accepted only once it is at or below zero.
    /// </summary>
    private float m_cooldownTimer;

    public override void FVRUpdate()
    {
        base.FVRUpdate();
        if (m_cooldownTimer > 0)
        {
            m_cooldownTimer -= Time.deltaTime;
        }
    }

    public override void Poke(FVRViveHand hand)
    {
        base.Poke(hand);
        if (m_cooldownTimer <= 0.0f && Handle != null)
        {
            // Ignore pokes from the hand that is holding the rifle
            if (Handle.Weapon == null || Handle.Weapon.m_hand == null || hand != Handle.Weapon.m_hand)
            {
                // The cooldown restarts on every accepted poke, whether or not the catch was
                // latched. With the default, the next accepted poke comes 0.35 s later.
                m_cooldownTimer = Handle.ReleaseButtonCooldown;
                Handle.ReleaseBoltCatch();
            }
        }
    }
}
