/*
 * Lets a hand drag a barrel between two grab anchors and reports the drag as a 0 to 1 fraction to
 * GM6_MainControl. A grab is refused while the controller reports StorageLocked. Otherwise, the
 * controller is told when the grab begins and ends and gets the fraction every frame. Once the
 * fraction reaches LatchThreshold, the barrel is locked for storage and the grab is broken.
 */
using System;
using UnityEngine;
using FistVR;

public class GM6_BarrelGrab : FVRInteractiveObject
{
    [Tooltip("Reference to the central GM6 controller.")]
    public GM6_MainControl Controller;

    [Tooltip("Forward grab anchor transform along the barrel axis.")]
    public Transform PointGrabForward;

    [Tooltip("Rearward grab anchor transform along the barrel axis.")]
    public Transform PointGrabRear;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Tooltip("Normalized pull progress (0 to 1) required to lock the barrel into storage.")]
    [Range(0.5f, 0.99f)]
    public float LatchThreshold = 0.95f;

    /// <summary>
    /// 0 with the hand at the forward anchor, 1 at the rear anchor.
    /// </summary>
    private float m_currentLerp = 0f;

    public override void Awake()
    {
        base.Awake();
    }

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);

        if (Controller != null)
        {
            // A barrel in storage cannot be pulled; the grab is broken at once.
            if (Controller.CurrentState == GM6_MainControl.GM6State.StorageLocked)
            {
                // Prevent pulling if locked away in storage
                ForceBreakInteraction();
            }
            else
            {
                Controller.OnGrabBarrelBegin();

                if (EnableDebugLogging)
                {
                    Debug.Log("[GM6_BarrelGrab] Barrel grab interaction initiated.");
                }
            }
        }
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (Controller == null || PointGrabForward == null || PointGrabRear == null)
            return;

        // The fraction is the distance from the forward anchor to the point returned by
        // GetClosestValidPoint, divided by the anchor spacing. For example, 0.15 over 0.2 gives
        // 0.75, and the default 0.95 threshold needs 0.19.
        Vector3 closest = GetClosestValidPoint(PointGrabForward.position, PointGrabRear.position, hand.Input.Pos);
        float segmentLength = Vector3.Distance(PointGrabForward.position, PointGrabRear.position);
        float distToForward = Vector3.Distance(PointGrabForward.position, closest);

        // A zero-length segment would divide by zero, so the fraction falls back to 0.
        if (segmentLength > 0.0001f)
        {
            m_currentLerp = Mathf.Clamp01(distToForward / segmentLength);
        }
        else
        {
            m_currentLerp = 0f;
        }

        Controller.UpdateBarrelGrab(m_currentLerp);

        if (m_currentLerp >= LatchThreshold)
        {
            if (EnableDebugLogging)
            {
                Debug.Log("[GM6_BarrelGrab] Latch threshold reached. Locking barrel to storage.");
            }

            Controller.LockBarrelForStorage();
            ForceBreakInteraction();
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        if (Controller != null)
        {
            Controller.OnGrabBarrelEnd();

            if (EnableDebugLogging)
            {
                Debug.Log("[GM6_BarrelGrab] Barrel grab interaction ended.");
            }
        }

        base.EndInteraction(hand);
    }
}
