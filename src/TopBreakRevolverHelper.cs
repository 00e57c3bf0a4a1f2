/*
 * Turns a revolver's cylinder arm into a top-break hinge by reading and writing the revolver's
 * private lock, arm-rotation and release-button fields through reflection. While locked, Update
 * waits for the release button or a fast downward yank of the gripping hand and then unlocks.
 * While unlocked, the arm angle follows the gripping hand, or with no grip is moved by gravity
 * torque from FixedUpdate and read back from the transform, and it relocks when brought back near
 * zero. Grip state comes only from OnGripBegin, OnGripUpdate and OnGripEnd. The extractor star
 * rises with the angle, trips at CamTripAngle to eject rounds and spring back, and rearms below
 * CamResetAngle.
 */
using System;
using System.Reflection;
using FistVR;
using UnityEngine;

/// <summary>
/// Universal top-break revolver hinge + extraction star animator.
/// Attach this to a revolver with matching CylinderArm and extractor objects plus AudioSources.
/// </summary>
public class TopBreakRevolverHelper : MonoBehaviour
{
    /// <summary>
    /// Chooses the single local Euler component that SetArmAngle writes and ReadNativeAngle reads;
    /// the other two are always written as zero.
    /// </summary>
    public enum HingeAxis
    {
        X,
        Y,
        Z
    }

    [Header("Hinge Configuration")]
    [Tooltip("Local rotation axis used by the barrel hinge. Native H3 top-breaks typically use X.")]
    public HingeAxis HingeRotationAxis = HingeAxis.X;
    [Tooltip("Maximum angle in degrees the barrel can break open.")]
    public float MaxBreakAngle = 50f;
    /// <summary>
    /// Used with a 1.5x factor: at 2.5, a gripped arm locks only when it drops to 2.5° or less
    /// after being above 3.75° the frame before.
    /// </summary>
    [Tooltip("Angle threshold in degrees below which pushing the barrel shut snaps it locked.")]
    public float LockSnapThreshold = 2.5f;

    [Header("Yank to Break Configuration")]
    [Tooltip("Downward hand velocity in meters per second required to force the latch open without pressing the button.")]
    public float YankVelocityThreshold = 1.8f;
    /// <summary>
    /// Compared against the gripping hand's angular velocity about the revolver's local X axis.
    /// </summary>
    [Tooltip("Downward angular wrist velocity in radians per second that can also force the latch open.")]
    public float YankAngularThreshold = 12.0f;

    /// <summary>
    /// FixedUpdate scales the dot of the arm's forward with world down by this, so an arm pointing
    /// straight down gets 220 and a horizontal one gets 0.
    /// </summary>
    [Header("Gravity Simulation")]
    [Tooltip("Torque multiplier applied to the hinge based on barrel alignment with real-world gravity when not gripped.")]
    public float GravityTorqueMultiplier = 220f;

    [Header("Extractor Star Animation")]
    [Tooltip("Optional Transform for the star extractor. Moves along local Z during break.")]
    public Transform ExtractorStar;
    [Tooltip("Start and peak extended local Z positions for the extractor star.")]
    public Vector2 ExtractorTravelRange = new Vector2(0f, 0.022f);
    /// <summary>
    /// With 38 and 10, the star trips once per opening and can trip again only after the arm
    /// returns to 10° or less.
    /// </summary>
    [Tooltip("Break angle at which the extractor trips, ejects casings, and snaps back.")]
    public float CamTripAngle = 38f;
    [Tooltip("Break angle below which the extractor cam re-engages for the next break.")]
    public float CamResetAngle = 10f;
    /// <summary>
    /// The return timer starts at 1 and drops by deltaTime times this, so at 14 the star is flush
    /// after about 1/14 of a second.
    /// </summary>
    [Tooltip("Speed at which the extractor star returns flush after tripping.")]
    public float ExtractorSnapSpeed = 14f;

    [Header("Audio Feedback")]
    [Tooltip("Audio clip played when the latch is smoothly disengaged.")]
    public AudioClip LatchOpenClip;
    [Tooltip("Audio clip played when the latch is forcefully yanked open.")]
    public AudioClip YankBreakClip;
    [Tooltip("Audio clip played when the barrel snaps shut and locks.")]
    public AudioClip LockupClip;
    [Tooltip("Audio clip played when the extractor star trips and snaps back.")]
    public AudioClip ExtractorSnapClip;

    [Header("Selective Ejection")]
    [Tooltip("Linear velocity applied to ejected spent casings.")]
    public float EjectionSpeed = 1.8f;
    [Tooltip("If true, live unfired cartridges will also eject if the revolver is tilted upward during ejection.")]
    public bool EjectUnfiredWhenTiltedUp = true;

    /// <summary>
    /// Shared by every instance and looked up on the first Awake; if a field is not found it stays
    /// null and the matching get or set quietly does nothing.
    /// </summary>
    private static FieldInfo s_armLockedField;
    private static FieldInfo s_armRotField;
    private static FieldInfo s_releasePressedField;

    private FistVR.Revolver m_revolver;
    private bool m_isGripHeld = false;
    private FVRViveHand m_grippingHand = null;
    /// <summary>
    /// Hinge angle in degrees, kept at 0 while locked and always non-negative when read from the
    /// transform.
    /// </summary>
    private float m_currentAngle = 0f;
    private bool m_isCamTripped = false;
    /// <summary>
    /// Counts down from 1 to 0 while the tripped star returns from peak to rest.
    /// </summary>
    private float m_starReturnTimer = 0f;
    private AudioSource m_audioSource;

    private void Awake()
    {
        m_revolver = GetComponent<FistVR.Revolver>();

        if (s_armLockedField == null)
        {
            s_armLockedField = typeof(FistVR.Revolver).GetField("m_isCylinderArmLocked", BindingFlags.NonPublic | BindingFlags.Instance);
        }
        if (s_armRotField == null)
        {
            s_armRotField = typeof(FistVR.Revolver).GetField("CylinderArmRot", BindingFlags.NonPublic | BindingFlags.Instance);
        }
        if (s_releasePressedField == null)
        {
            s_releasePressedField = typeof(FistVR.Revolver).GetField("m_isCylinderReleasePressed", BindingFlags.NonPublic | BindingFlags.Instance);
        }

        if (m_revolver != null)
        {
            // Ejection here happens only through TriggerSelectiveEjection when the extractor cam
            // trips.
            m_revolver.RequiresManualEject = true;
        }

        m_audioSource = GetComponent<AudioSource>();
        if (m_audioSource == null)
        {
            m_audioSource = gameObject.AddComponent<AudioSource>();
        }
        // Fully 3D so clips sound at the revolver; playOnAwake off so an added source plays
        // nothing on its own.
        m_audioSource.spatialBlend = 1.0f;
        m_audioSource.playOnAwake = false;
    }

    private void Start()
    {
        // Forces a closed, locked hinge at spawn whatever pose the arm was in.
        m_currentAngle = 0f;
        m_isCamTripped = false;
        m_starReturnTimer = 0f;
        SetArmAngle(0f);
        SetCylinderArmLocked(true);
    }

    private void Update()
    {
        if (m_revolver == null) return;

        if (m_revolver.isCylinderArmLocked)
        {
            m_currentAngle = 0f;

            // The release button wins over a yank, so only one unlock sound and buzz fire per
            // frame.
            if (GetIsReleasePressed())
            {
                UnlockHinge();
                PlayAudio(LatchOpenClip, 0.8f);
                BuzzHand(m_revolver.m_hand, 0.2f);
            }
            else if (m_isGripHeld && m_grippingHand != null)
            {
                // Velocities are taken in the revolver's local space, so "down" means the gun's
                // down: a hand moving toward it at 1.8 m/s or more unlocks.
                Vector3 localVel = m_revolver.transform.InverseTransformDirection(m_grippingHand.Input.VelLinearWorld);
                Vector3 localAng = m_revolver.transform.InverseTransformDirection(m_grippingHand.Input.VelAngularWorld);

                if (-localVel.y >= YankVelocityThreshold || localAng.x >= YankAngularThreshold)
                {
                    UnlockHinge();
                    PlayAudio(YankBreakClip, 1.0f);
                    BuzzHand(m_grippingHand, 0.6f);
                    BuzzHand(m_revolver.m_hand, 0.5f);
                }
            }
            return;
        }

        if (m_isGripHeld && m_grippingHand != null && m_revolver.CylinderArm != null)
        {
            // The hand offset from the pivot is projected onto the plane normal to the revolver's
            // right, then signed about right: a hand 0.1 m ahead and 0.1 m below the pivot gives
            // +45°, while a hand above gives a negative angle that clamps to 0.
            Vector3 worldDirToHand = m_grippingHand.Input.Pos - m_revolver.CylinderArm.position;
            Vector3 projectedDir = Vector3.ProjectOnPlane(worldDirToHand, m_revolver.transform.right);
            float angle = CalculateSignedAngle(m_revolver.transform.forward, projectedDir, m_revolver.transform.right);
            angle = Mathf.Clamp(angle, 0f, MaxBreakAngle);

            // Requiring the previous angle above 1.5x the threshold keeps the hinge from relocking
            // at once after unlock, when m_currentAngle is still 0.
            if (angle <= LockSnapThreshold && m_currentAngle > LockSnapThreshold * 1.5f)
            {
                LockHinge();
                return;
            }

            SetArmAngle(angle);
        }
        else
        {
            // With no grip, FixedUpdate's torque moves the arm through the revolver's own motion,
            // so the angle is read back from the transform. The hinge locks when the arm falls back
            // to 1° or less from above it; just after unlocking it reads 0 and stays unlocked.
            float lastAngle = m_currentAngle;
            ReadNativeAngle();
            if (m_currentAngle <= 1.0f && lastAngle > 1.0f)
            {
                LockHinge();
                return;
            }
        }

        // Runs only on unlocked frames that did not relock this frame.
        UpdateExtractorStar();
    }

    private void FixedUpdate()
    {
        if (m_revolver != null && !m_revolver.isCylinderArmLocked && !m_isGripHeld && m_revolver.CylinderArm != null)
        {
            // Positive when the arm's forward points below horizontal, e.g. 60° below gives about
            // 0.87 and torque near 190; pointing above gives negative torque.
            float dot = Vector3.Dot(m_revolver.CylinderArm.forward, Vector3.down);
            float torque = dot * GravityTorqueMultiplier;
            m_revolver.AddCylinderCloseVel(torque);
        }
    }

    public void OnGripBegin(FVRViveHand hand)
    {
        m_isGripHeld = true;
        m_grippingHand = hand;
    }

    public void OnGripUpdate(FVRViveHand hand)
    {
        // Refreshes the hand without touching m_isGripHeld.
        m_grippingHand = hand;
    }

    public void OnGripEnd(FVRViveHand hand)
    {
        m_isGripHeld = false;
        m_grippingHand = null;
    }

    private void UnlockHinge()
    {
        SetCylinderArmLocked(false);
    }

    private void LockHinge()
    {
        SetCylinderArmLocked(true);
        SetArmAngle(0f);
        PlayAudio(LockupClip, 1.0f);
        BuzzHand(m_revolver.m_hand, 0.4f);
        BuzzHand(m_grippingHand, 0.4f);

        // Snaps the cylinder to its nearest chamber so the current chamber and the cylinder's
        // rotation agree after closing.
        if (m_revolver.Cylinder != null)
        {
            m_revolver.CurChamber = m_revolver.Cylinder.GetClosestChamberIndex();
            m_revolver.Cylinder.transform.localRotation = m_revolver.Cylinder.GetLocalRotationFromCylinder(m_revolver.CurChamber);
        }
        // The revolver's own breach-close event plays in addition to LockupClip.
        m_revolver.PlayAudioEvent(FirearmAudioEventType.BreachClose, 1.0f);
    }

    private void UpdateExtractorStar()
    {
        // Rearming runs before the star null check, but the trip below does not, so without
        // ExtractorStar no ejection happens.
        if (m_currentAngle <= CamResetAngle)
        {
            m_isCamTripped = false;
        }

        if (ExtractorStar == null) return;

        if (m_currentAngle >= CamTripAngle && !m_isCamTripped)
        {
            m_isCamTripped = true;
            m_starReturnTimer = 1.0f;
            TriggerSelectiveEjection();
            PlayAudio(ExtractorSnapClip, 0.9f);
            BuzzHand(m_revolver.m_hand, 0.35f);
            BuzzHand(m_grippingHand, 0.35f);
        }

        Vector3 currentLocal = ExtractorStar.localPosition;
        if (m_isCamTripped)
        {
            if (m_starReturnTimer > 0f)
            {
                m_starReturnTimer -= Time.deltaTime * ExtractorSnapSpeed;
                // Lerps from peak back to rest as the timer falls; once it reaches 0 the star sits
                // at rest until rearmed.
                currentLocal.z = Mathf.Lerp(ExtractorTravelRange.x, ExtractorTravelRange.y, Mathf.Clamp01(m_starReturnTimer));
            }
            else
            {
                currentLocal.z = ExtractorTravelRange.x;
            }
        }
        else
        {
            // Otherwise the star tracks the angle linearly: at 19° with a 38° trip, t is 0.5 and z
            // is 0.011.
            float t = Mathf.Clamp01(m_currentAngle / CamTripAngle);
            currentLocal.z = Mathf.Lerp(ExtractorTravelRange.x, ExtractorTravelRange.y, t);
        }
        ExtractorStar.localPosition = currentLocal;
    }

    private void TriggerSelectiveEjection()
    {
        if (m_revolver.Chambers == null) return;

        // True when the muzzle points more than about 14.5° above horizontal.
        bool isTiltedUp = Vector3.Dot(m_revolver.transform.forward, Vector3.up) > 0.25f;

        for (int i = 0; i < m_revolver.Chambers.Length; i++)
        {
            FVRFireArmChamber chamber = m_revolver.Chambers[i];
            if (chamber != null && chamber.IsFull)
            {
                // Spent casings always eject; live rounds eject only when tilted up and
                // EjectUnfiredWhenTiltedUp is on.
                if (chamber.IsSpent || (EjectUnfiredWhenTiltedUp && isTiltedUp))
                {
                    // Spawns 3 cm behind the chamber, moving rearward at EjectionSpeed with a
                    // small random spread and a random spin.
                    Vector3 pos = chamber.transform.position - (chamber.transform.forward * 0.03f);
                    Vector3 vel = -chamber.transform.forward * EjectionSpeed + (UnityEngine.Random.onUnitSphere * 0.2f);
                    Vector3 angVel = UnityEngine.Random.onUnitSphere * 100f;
                    chamber.EjectRound(pos, vel, angVel, chamber.IsSpent);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the private CylinderArmRot field, the transform and m_currentAngle in step.
    /// </summary>
    private void SetArmAngle(float angle)
    {
        m_currentAngle = angle;
        if (s_armRotField != null && m_revolver != null)
        {
            s_armRotField.SetValue(m_revolver, angle);
        }
        if (m_revolver != null && m_revolver.CylinderArm != null)
        {
            Vector3 euler = Vector3.zero;
            switch (HingeRotationAxis)
            {
                case HingeAxis.X: euler.x = angle; break;
                case HingeAxis.Y: euler.y = angle; break;
                case HingeAxis.Z: euler.z = angle; break;
            }
            m_revolver.CylinderArm.localEulerAngles = euler;
        }
    }

    private void ReadNativeAngle()
    {
        if (m_revolver != null && m_revolver.CylinderArm != null)
        {
            Vector3 euler = m_revolver.CylinderArm.localEulerAngles;
            switch (HingeRotationAxis)
            {
                // Euler angles read back in 0 to 360, so values above 180 are mapped negative
                // before Abs: 350 becomes -10 and then 10.
                case HingeAxis.X: m_currentAngle = euler.x > 180f ? euler.x - 360f : euler.x; break;
                case HingeAxis.Y: m_currentAngle = euler.y > 180f ? euler.y - 360f : euler.y; break;
                case HingeAxis.Z: m_currentAngle = euler.z > 180f ? euler.z - 360f : euler.z; break;
            }
            m_currentAngle = Mathf.Abs(m_currentAngle);
        }
    }

    private void SetCylinderArmLocked(bool locked)
    {
        if (s_armLockedField != null && m_revolver != null)
        {
            s_armLockedField.SetValue(m_revolver, locked);
        }
    }

    private bool GetIsReleasePressed()
    {
        if (s_releasePressedField != null && m_revolver != null)
        {
            return (bool)s_releasePressedField.GetValue(m_revolver);
        }
        return false;
    }

    /// <summary>
    /// Gives 0 to 180 degrees, negative when the rotation from "from" to "to" runs opposite the
    /// axis.
    /// </summary>
    private float CalculateSignedAngle(Vector3 from, Vector3 to, Vector3 axis)
    {
        float unsignedAngle = Vector3.Angle(from, to);
        Vector3 cross = Vector3.Cross(from, to);
        float sign = Vector3.Dot(axis, cross) < 0f ? -1f : 1f;
        return unsignedAngle * sign;
    }

    private void PlayAudio(AudioClip clip, float volume)
    {
        if (clip != null && m_audioSource != null)
        {
            // Pitch is varied by up to 4% each play on the shared source.
            m_audioSource.pitch = UnityEngine.Random.Range(0.96f, 1.04f);
            m_audioSource.PlayOneShot(clip, volume);
        }
    }

    private void BuzzHand(FVRViveHand hand, float intensity)
    {
        // Null hands, as when nothing grips, are skipped; every buzz uses the hand's
        // begin-interaction pattern.
        if (hand != null && hand.Buzzer != null)
        {
            hand.Buzz(hand.Buzzer.Buzz_BeginInteraction);
        }
    }
}
