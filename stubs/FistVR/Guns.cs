// Stand-in for the host game's FistVR API, not the game's code: the handgun, closed-bolt,
// open-bolt and revolver actions that src/ drives. They keep the state that src/ reads and writes
// and do only the small plain work named on each member; the host moves what physics would move.
using System;
using UnityEngine;

// Private fields that src/ and the host reach by reflection, by the names src/ asks for.
#pragma warning disable 169, 414, 649

namespace FistVR
{
    public class HandgunSlide : FVRInteractiveObject
    {
        public enum SlidePos { Forward, ForwardToMid, Locked, LockedToRear, Rear }

        public SlidePos CurPos;
    }

    public class Handgun : FVRFireArm
    {
        public enum FireSelectorModeType { Safe, Single, Burst, FullAuto, SpinUp }

        public class FireSelectorMode
        {
            public FireSelectorModeType ModeType;
            public int BurstAmount = 3;
        }

        public FireSelectorMode[] FireSelectorModes;
        public bool HasSafety;
        public bool HasMagazineSafety;
        public float TriggerBreakThreshold = 0.85f;
        public float TriggerResetThreshold = 0.4f;
        public bool m_hasTriggeredUpSinceBegin;
        public bool HasTriggerReset = true;
        public FVRFireArmChamber Chamber;
        public HandgunSlide Slide;

        private int m_fireSelectorMode;
        private bool m_isSafetyEngaged;
        private bool m_isHammerCocked;
        private bool m_isSlideLockEngaged;

        public int FireSelectorModeIndex { get { return m_fireSelectorMode; } }
        public bool IsSafetyEngaged { get { return m_isSafetyEngaged; } }

        public void SetFireSelectorByIndex(int i) { m_fireSelectorMode = i; }
        public void SetSafetyState(bool s) { m_isSafetyEngaged = s; }
        public bool IsSlideCatchEngaged() { return m_isSlideLockEngaged; }
        public void CockHammer(bool isManual) { m_isHammerCocked = true; }

        /// <summary>
        /// A cocked hammer fires a live chambered round, then the slide cycles at once: the case is
        /// ejected, the hammer cocked and the magazine's next round chambered, or with none left the
        /// slide locks back.
        /// </summary>
        public void DropHammer(bool isManual)
        {
            if (!m_isHammerCocked) return;
            m_isHammerCocked = false;
            if (!Chamber.IsFull || Chamber.IsSpent) return;
            Chamber.IsSpent = true;
            Console.WriteLine(name + " fires");
            GM.CurrentSceneSettings.OnShotFired(this);
            Chamber.EjectRound(Chamber.transform.position, transform.right, Vector3.zero, false);
            CockHammer(false);
            GameObject next = Magazine != null ? Magazine.RemoveRound(false) : null;
            if (next != null)
            {
                Chamber.SetRound(next.GetComponent<FVRFireArmRound>(), false);
            }
            else
            {
                m_isSlideLockEngaged = true;
                Slide.CurPos = HandgunSlide.SlidePos.Locked;
            }
        }

        public override void BeginInteraction(FVRViveHand hand)
        {
            base.BeginInteraction(hand);
            m_hasTriggeredUpSinceBegin = false;
        }

        public override void FVRUpdate()
        {
            base.FVRUpdate();
            if (m_hand != null && m_hand.Input.TriggerFloat < TriggerResetThreshold) m_hasTriggeredUpSinceBegin = true;
        }
    }

    public class ClosedBolt : FVRInteractiveObject
    {
        public enum BoltPos { Forward, ForwardToMid, Locked, LockedToRear, Rear }

        public Transform Point_Bolt_Forward;
        public Transform Point_Bolt_Rear;
        public BoltPos CurPos;
        public bool HasLastRoundBoltHoldOpen = true;
        public float m_boltZ_current;
        public float m_curBoltSpeed;
        public bool m_isBoltLocked;
        public bool m_isHandleHeld;

        private float m_boltZ_forward;
        private float m_boltZ_rear;

        /// <summary>
        /// Reads its travel from its two points and its current Z from its own position.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            m_boltZ_forward = Point_Bolt_Forward.localPosition.z;
            m_boltZ_rear = Point_Bolt_Rear.localPosition.z;
            m_boltZ_current = transform.localPosition.z;
        }

        /// <summary>
        /// A held handle puts the bolt at its lerp from forward (0) to rear (1).
        /// </summary>
        public void UpdateHandleHeldState(bool state, float lerp)
        {
            m_isHandleHeld = state;
            if (state) m_boltZ_current = Mathf.Lerp(m_boltZ_forward, m_boltZ_rear, lerp);
        }

        public void LockBolt() { m_isBoltLocked = true; }
        public void ReleaseBolt() { m_isBoltLocked = false; }
        public bool IsBoltLocked() { return m_isBoltLocked; }

        public void SnapToRear()
        {
            m_boltZ_current = m_boltZ_rear;
            CurPos = BoltPos.Rear;
        }

        /// <summary>
        /// 0 at the rear, 1 forward.
        /// </summary>
        public float GetBoltLerpBetweenRearAndFore() { return Mathf.InverseLerp(m_boltZ_rear, m_boltZ_forward, m_boltZ_current); }
    }

    public class ClosedBoltWeapon : FVRFireArm
    {
        public ClosedBolt Bolt;
        public bool HasHandle = true;
        public bool ReciprocatesOnShot = true;
        public FVRFireArmChamber Chamber;
        public FVRFireArmClip Clip;
        public bool UsesClips;
        public GameObject ClipTrigger;
        public float m_timeSinceFiredShot = 1f;
        public bool IsBoltReleaseButtonHeld;

        private FVRFireArmRound m_extractedRound;

        public void CockHammer(bool isManual) { Console.WriteLine(name + " hammer cocked"); }

        public void EjectClip()
        {
            Console.WriteLine(name + " drops its clip");
            Clip.transform.SetParent(null);
            Clip = null;
        }

        public void EjectExtractedRound()
        {
            Chamber.EjectRound(Chamber.transform.position, transform.right, Vector3.zero, false);
        }

        /// <summary>
        /// The magazine's next round comes out onto the bolt face.
        /// </summary>
        public void BeginChamberingRound()
        {
            GameObject round = m_extractedRound == null && Magazine != null ? Magazine.RemoveRound(false) : null;
            if (round != null) m_extractedRound = round.GetComponent<FVRFireArmRound>();
        }

        public bool HasExtractedRound() { return m_extractedRound != null; }

        public void ChamberRound()
        {
            if (m_extractedRound == null || Chamber.IsFull) return;
            Chamber.SetRound(m_extractedRound, false);
            m_extractedRound = null;
        }
    }

    public class OpenBoltReceiver : FVRFireArm
    {
        public enum FireSelectorModeType { Safe, Single, FullAuto }

        public class FireSelectorMode
        {
            public FireSelectorModeType ModeType;
        }

        public FireSelectorMode[] FireSelector_Modes;
        public int FireSelectorModeIndex;
        public bool HasTriggerButton = true;
        /// <summary>
        /// Set by EngageSeer: the sear holds the bolt back.
        /// </summary>
        public bool IsSeerEngaged;

        public void EngageSeer() { IsSeerEngaged = true; }
    }

    public class OpenBoltSecondarySelectorSwitch : MonoBehaviour
    {
        public OpenBoltReceiver.FireSelectorMode[] Modes;
        public int CurModeIndex;
    }

    public class OpenBoltReceiverBolt : FVRInteractiveObject
    {
        public enum BoltPos { Forward, ForwardToMid, Locked, LockedToRear, Rear }

        public Transform Point_Bolt_Forward;
        public Transform Point_Bolt_LockPoint;
        public Transform Point_Bolt_Rear;
        public BoltPos CurPos;
        public BoltPos LastPos;

        private float m_boltZ_current;
        private float m_boltZ_forward;
        private float m_boltZ_lock;
        private float m_boltZ_rear;
        private float m_curBoltSpeed;
        private bool m_doesFiringPinStrikeOnArrivalAtFore = true;
        private bool m_isChargingHandleHeld;
        private float m_chargingHandleLerp;

        /// <summary>
        /// Reads its travel from its points and its current Z from its own position.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            m_boltZ_forward = Point_Bolt_Forward.localPosition.z;
            m_boltZ_lock = Point_Bolt_LockPoint.localPosition.z;
            m_boltZ_rear = Point_Bolt_Rear.localPosition.z;
            m_boltZ_current = transform.localPosition.z;
        }
    }

    public class RevolverCylinder : MonoBehaviour
    {
        public int NumChambers = 6;

        public int GetClosestChamberIndex()
        {
            float step = 360f / NumChambers;
            return (int)Math.Round(transform.localEulerAngles.z / step) % NumChambers;
        }

        public Quaternion GetLocalRotationFromCylinder(int chamber) { return Quaternion.Euler(0f, 0f, chamber * 360f / NumChambers); }
    }

    public class Revolver : FVRFireArm
    {
        public bool RequiresManualEject;
        public Transform CylinderArm;
        /// <summary>
        /// Degrees the arm may swing, closed to open.
        /// </summary>
        public Vector2 CylinderRotRange = new Vector2(0f, 50f);
        public RevolverCylinder Cylinder;
        public int CurChamber;
        public FVRFireArmChamber[] Chambers;

        private bool m_isCylinderArmLocked;
        private float CylinderArmRot;
        private bool m_isCylinderReleasePressed;
        private float m_closeVel;

        public bool isCylinderArmLocked { get { return m_isCylinderArmLocked; } }

        public void AddCylinderCloseVel(float vel) { m_closeVel += vel; }

        /// <summary>
        /// Held, the release press comes from the hand. Unlocked, the arm turns by the close
        /// velocity (degrees a second) added this frame, within its range.
        /// </summary>
        public override void FVRUpdate()
        {
            base.FVRUpdate();
            m_isCylinderReleasePressed = m_hand != null && m_hand.Input.TouchpadPressed;
            if (!m_isCylinderArmLocked && CylinderArm != null)
            {
                CylinderArmRot = Mathf.Clamp(CylinderArmRot + m_closeVel * Time.deltaTime, CylinderRotRange.x, CylinderRotRange.y);
                CylinderArm.localEulerAngles = new Vector3(CylinderArmRot, 0f, 0f);
            }
            m_closeVel = 0f;
        }
    }
}
