// Stand-in for the host game's FistVR API, not the game's code: hands, interactive and physical
// objects. The host (example/ and tests/) moves a hand by setting its Input and grabs with
// BeginInteraction, as the game's hand would.
using System;
using UnityEngine;

namespace FistVR
{
    public class FVRInteractiveObject : MonoBehaviour
    {
        public FVRViveHand m_hand;

        public bool IsHeld { get { return m_hand != null; } }

        public virtual void Awake() { }

        /// <summary>
        /// The hand holds this object from now on and hands it UpdateInteraction every frame.
        /// </summary>
        public virtual void BeginInteraction(FVRViveHand hand)
        {
            m_hand = hand;
            hand.CurrentInteractable = this;
        }

        public virtual void UpdateInteraction(FVRViveHand hand) { }

        public virtual void EndInteraction(FVRViveHand hand)
        {
            if (hand != null && hand.CurrentInteractable == this) hand.CurrentInteractable = null;
            m_hand = null;
        }

        public virtual void SimpleInteraction(FVRViveHand hand) { }

        public virtual void Poke(FVRViveHand hand) { }

        public virtual void FVRUpdate() { }

        public void ForceBreakInteraction()
        {
            if (m_hand != null) EndInteraction(m_hand);
        }

        /// <summary>
        /// The point of the segment from a to b that is closest to point.
        /// </summary>
        public Vector3 GetClosestValidPoint(Vector3 a, Vector3 b, Vector3 point)
        {
            Vector3 ab = b - a;
            float sq = Vector3.Dot(ab, ab);
            return sq < 1e-10f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(point - a, ab) / sq);
        }

        private void Update()
        {
            FVRUpdate();
        }
    }

    public class FVRViveHand : MonoBehaviour
    {
        public class HandInput
        {
            public Vector3 Pos;
            public float TriggerFloat;
            public Vector3 VelLinearWorld;
            public Vector3 VelAngularWorld;
            /// <summary>
            /// The thumb's press, which a held revolver takes as its cylinder release.
            /// </summary>
            public bool TouchpadPressed;
        }

        public class HapticBuzzer
        {
            public FVRHapticBuzzProfile Buzz_BeginInteraction = new FVRHapticBuzzProfile();
        }

        public HandInput Input = new HandInput();
        public HapticBuzzer Buzzer = new HapticBuzzer();
        public FVRViveHand OtherHand;
        public FVRInteractiveObject CurrentInteractable;

        public void Buzz(FVRHapticBuzzProfile profile)
        {
            Console.WriteLine(name + " buzzes");
        }

        private void Update()
        {
            if (CurrentInteractable != null) CurrentInteractable.UpdateInteraction(this);
        }
    }

    public class FVRHapticBuzzProfile { }

    public class FVRQuickBeltSlot : MonoBehaviour { }

    public class FVRAlternateGrip : FVRInteractiveObject { }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public enum InterpStyle { Translate, Rotation }

        public enum FVRPhysicalObjectSize { Small, Medium, Large, Massive, CantCarryBig }

        public FVRPhysicalObjectSize Size;
        public FVRQuickBeltSlot QuickbeltSlot;
        public FVRAlternateGrip AltGrip;

        public void SetQuickBeltSlot(FVRQuickBeltSlot slot)
        {
            QuickbeltSlot = slot;
        }
    }
}
