using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using FistVR;
using UnityEngine;

/// <summary>
/// Automatically cleans up, auto-chambers, forces safe-on-spawn, supports press-once latching burst fire,
/// and supports timed self-destruction when all rounds are exhausted.
/// </summary>
public class AutoloadedPistol : MonoBehaviour
{
    [Header("Core References")]
    [Tooltip("Reference to the Handgun component. Automatically resolved if left unassigned.")]
    public Handgun Handgun;

    [Header("Audio")]
    [Tooltip("Optional AudioEvent played when the round is chambered on spawn.")]
    public AudioEvent AudEvent_Chamber;

    [Header("Spawn State")]
    [Tooltip("If true, forces the handgun to start on fire selector index 0 (Safe) when spawned.")]
    public bool StartOnSafe = true;

    [Header("Chambering Settings")]
    [Tooltip("Automatically cocks the hammer after chambering the round.")]
    public bool CockHammer = true;
    private FieldInfo m_hammerCockedField;

    [Header("Burst Fire Settings")]
    [Tooltip("Enables press-once latching burst fire when the handgun selector is in Burst mode.")]
    public bool EnableBurst = true;

    [Header("Auto-Delete When Empty")]
    [Tooltip("If true, automatically destroys the pistol after AutoDeleteDelay seconds once both chamber and magazine have no live rounds.")]
    public bool AutoDeleteWhenEmpty = false;
    [Tooltip("Time in seconds after becoming empty before the pistol deletes itself.")]
    public float AutoDeleteDelay = 5f;
    [Tooltip("If true, the deletion timer pauses and resets while the pistol is held in a hand or stored in a quickbelt slot.")]
    public bool OnlyDeleteWhenNotHeld = true;

    private bool m_hasExecuted = false;
    private bool m_hasFinishedStart = false;

    // Burst Fire State Machinery
    private bool m_hasTriggerReset = true;
    private int m_burstShotsRemaining = 0;

    // Safety Init State Machine
    private bool m_hasInitializedSafe = false;

    // Original trigger break threshold, used to detect a trigger pull
    private float m_origTriggerBreakThreshold = 0.85f;

    // Timer State
    private float m_emptyDeleteTimer = 0f;

    private void Awake()
    {
        if (Handgun == null)
        {
            Handgun = GetComponent<Handgun>();
        }

        if (Handgun != null)
        {
            m_origTriggerBreakThreshold = Handgun.TriggerBreakThreshold;
            // A stored threshold outside (0, 1] falls back to 0.85, so the trigger comparison in
            // Update stays reachable.
            if (m_origTriggerBreakThreshold <= 0f || m_origTriggerBreakThreshold > 1f)
            {
                m_origTriggerBreakThreshold = 0.85f;
            }
        }

        m_hammerCockedField = typeof(Handgun).GetField("m_isHammerCocked", BindingFlags.NonPublic | BindingFlags.Instance);
    }

    private IEnumerator Start()
    {
        // Wait for the rest of the scene to spawn, avoiding script execution order issues
        yield return null;

        // The autoload runs before the safety and burst setup. m_hasFinishedStart stays false
        // until this coroutine ends, so auto-delete cannot judge the pistol empty before its round
        // is chambered.
        ExecuteAutoload();

        // Enforce Safe Selector Index 0 on Spawn
        if (StartOnSafe && !m_hasInitializedSafe && Handgun != null)
        {
            if (Handgun.FireSelectorModes != null && Handgun.FireSelectorModes.Length > 1)
            {
                // Index 0 is taken to be the safe position, and the selector is reset only when
                // there is more than one mode.
                Handgun.SetFireSelectorByIndex(0);
            }
            if (Handgun.HasSafety)
            {
                Handgun.SetSafetyState(true);
            }
            m_hasInitializedSafe = true;
        }

        if (EnableBurst && Handgun != null)
        {
            // The threshold is set above the 0–1 range of a trigger pull. Firing is then driven
            // from Update, which compares against the threshold saved in Awake.
            Handgun.TriggerBreakThreshold = 2.0f; // Safely latch trigger without breaking lock loop
            m_hasTriggerReset = true;
            m_burstShotsRemaining = 0;
        }

        m_hasFinishedStart = true;
    }

    public void ExecuteAutoload()
    {
        // Repeat calls do nothing once done. A full chamber or a missing chamber marks the
        // autoload done for good. An empty magazine does not, so a later call can still chamber a
        // round.
        if (m_hasExecuted)
        {
            return;
        }

        if (Handgun == null)
        {
            return;
        }

        // Only execute if the chamber exists and is not full
        if (Handgun.Chamber == null || Handgun.Chamber.IsFull)
        {
            m_hasExecuted = true;
            return;
        }

        // Check if the magazine has a live round
        if (Handgun.Magazine == null || !Handgun.Magazine.HasARound())
        {
            return;
        }

        GameObject roundObj = Handgun.Magazine.RemoveRound(false);
        if (roundObj == null)
        {
            return;
        }

        FVRFireArmRound round = roundObj.GetComponent<FVRFireArmRound>();
        if (round == null)
        {
            return;
        }

        // Chamber round instantly
        Handgun.Chamber.SetRound(round, false);

        // Optional Cock
        if (CockHammer)
        {
            Handgun.CockHammer(false);
        }

        // Optional Sound Cue
        if (AudEvent_Chamber != null)
        {
            Handgun.PlayAudioAsHandling(AudEvent_Chamber, transform.position);
        }

        m_hasExecuted = true;
    }

    private void Update()
    {
        if (Handgun == null)
        {
            return;
        }

        // Handle Timed Auto-Deletion when Empty
        if (ProcessAutoDelete())
        {
            return; // Object has been destroyed
        }

        if (!EnableBurst)
        {
            return;
        }

        // Check State & Interaction Logic
        if (Handgun.m_hand == null)
        {
            // Not held: completely reset trigger reset token and cancel burst
            m_hasTriggerReset = true;
            m_burstShotsRemaining = 0;
            return;
        }

        if (Handgun.FireSelectorModes == null || Handgun.FireSelectorModes.Length == 0)
        {
            return;
        }

        int currentIndex = Handgun.FireSelectorModeIndex;
        if (currentIndex < 0 || currentIndex >= Handgun.FireSelectorModes.Length)
        {
            return;
        }

        Handgun.FireSelectorMode currentMode = Handgun.FireSelectorModes[currentIndex];
        float triggerFloat = Handgun.m_hand.Input.TriggerFloat;

        // Trigger release reset detection
        if (triggerFloat <= Handgun.TriggerResetThreshold)
        {
            m_hasTriggerReset = true;
        }

        // Block firing if safety is on or in spin-up mode
        if (Handgun.IsSafetyEngaged || currentMode.ModeType == Handgun.FireSelectorModeType.SpinUp)
        {
            m_burstShotsRemaining = 0;
            return;
        }

        // Block fire if magazine safety is present and the magazine is missing
        if (Handgun.HasMagazineSafety && Handgun.Magazine == null)
        {
            m_burstShotsRemaining = 0;
            return;
        }

        // Trigger Interception - Start latched burst when simulated trigger is pressed once
        if (Handgun.m_hasTriggeredUpSinceBegin && triggerFloat >= m_origTriggerBreakThreshold)
        {
            if (currentMode.ModeType == Handgun.FireSelectorModeType.Burst)
            {
                // Burst Start - Initiate natural mechanical cycle
                if (m_hasTriggerReset && m_burstShotsRemaining <= 0)
                {
                    if (CanDropHammer())
                    {
                        m_hasTriggerReset = false;
                        Handgun.HasTriggerReset = false;

                        // Queue the designated burst amount
                        m_burstShotsRemaining = Mathf.Max(1, currentMode.BurstAmount);
                    }
                }
            }
            else if (currentMode.ModeType == Handgun.FireSelectorModeType.Single)
            {
                // Semi-Auto Single Shot
                if (m_hasTriggerReset)
                {
                    if (CanDropHammer())
                    {
                        m_hasTriggerReset = false;
                        Handgun.HasTriggerReset = false;
                        Handgun.DropHammer(false);
                    }
                }
            }
            else if (currentMode.ModeType == Handgun.FireSelectorModeType.FullAuto)
            {
                // Full Auto Latch (press & hold fires continuous cycles)
                if (CanDropHammer())
                {
                    m_hasTriggerReset = false;
                    Handgun.HasTriggerReset = false;
                    Handgun.DropHammer(false);
                }
            }
        }

        // Inter-Burst Latch - Fires subsequent shots automatically once the slide returns to battery
        if (m_burstShotsRemaining > 0)
        {
            // Changing the selector off Burst, or the slide locking back, drops the rest of the
            // queue.
            if (currentMode.ModeType != Handgun.FireSelectorModeType.Burst || Handgun.IsSlideCatchEngaged())
            {
                m_burstShotsRemaining = 0;
                return;
            }

            if (Handgun.Slide != null && Handgun.Slide.CurPos == HandgunSlide.SlidePos.Forward)
            {
                // Ensure slide didn't lock open on the last shell
                if (Handgun.Chamber == null || !Handgun.Chamber.IsFull)
                {
                    m_burstShotsRemaining = 0;
                    return;
                }

                // Each shot waits for the slide to return forward and cock the hammer. A
                // three-round burst therefore fires one shot per cycle, not all three in one
                // frame.
                if (GetIsHammerCocked())
                {
                    Handgun.DropHammer(false);
                    m_burstShotsRemaining--;
                }
            }
        }
    }

    private bool ProcessAutoDelete()
    {
        if (!AutoDeleteWhenEmpty || !m_hasFinishedStart)
        {
            return false;
        }

        // Keep alive and reset timer if held in hand or stashed in quickbelt
        if (OnlyDeleteWhenNotHeld)
        {
            if (Handgun.IsHeld || Handgun.QuickbeltSlot != null)
            {
                m_emptyDeleteTimer = 0f;
                return false;
            }

            if (Handgun.AltGrip != null && Handgun.AltGrip.IsHeld)
            {
                m_emptyDeleteTimer = 0f;
                return false;
            }
        }

        // Pistol is completely empty if chamber is empty/spent AND magazine is empty
        bool isChamberEmpty = Handgun.Chamber == null || !Handgun.Chamber.IsFull || Handgun.Chamber.IsSpent;
        bool isMagEmpty = Handgun.Magazine == null || !Handgun.Magazine.HasARound();

        if (isChamberEmpty && isMagEmpty)
        {
            // Any live round resets the timer. With the default 5 s delay, the pistol must stay
            // empty for 5 unbroken seconds.
            m_emptyDeleteTimer += Time.deltaTime;
            if (m_emptyDeleteTimer >= AutoDeleteDelay)
            {
                // These releases only come into play when OnlyDeleteWhenNotHeld is false;
                // otherwise a held or slotted pistol never reaches this point.
                if (Handgun.IsHeld)
                {
                    Handgun.ForceBreakInteraction();
                }
                if (Handgun.QuickbeltSlot != null)
                {
                    Handgun.SetQuickBeltSlot(null);
                }
                Destroy(Handgun.gameObject);
                return true;
            }
        }
        else
        {
            m_emptyDeleteTimer = 0f;
        }

        return false;
    }

    /// <summary>
    /// Checks if the pistol mechanism is clear enough to release the hammer.
    /// </summary>
    private bool CanDropHammer()
    {
        if (Handgun.Slide == null || Handgun.Slide.CurPos != HandgunSlide.SlidePos.Forward)
        {
            return false;
        }

        // Chamber must contain a round
        if (Handgun.Chamber == null || !Handgun.Chamber.IsFull)
        {
            return false;
        }

        // Check if hammer is cocked
        return GetIsHammerCocked();
    }

    private bool GetIsHammerCocked()
    {
        // If the field isn't found this returns false, and CanDropHammer then never lets this
        // component fire.
        if (m_hammerCockedField != null && Handgun != null)
        {
            return (bool)m_hammerCockedField.GetValue(Handgun);
        }
        return false;
    }
}
