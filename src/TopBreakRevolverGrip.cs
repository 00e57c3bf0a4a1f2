using UnityEngine;
using FistVR;

/// <summary>
/// Grip on the barrel of a top-break revolver. The hand that grabs it swings the hinge: its grab,
/// each frame of it and its release are handed on to the helper's OnGripBegin, OnGripUpdate and
/// OnGripEnd.
/// </summary>
public class TopBreakRevolverGrip : FVRInteractiveObject
{
    [Tooltip("Reference to the TopBreakRevolverHelper on the revolver.")]
    public TopBreakRevolverHelper Helper;

    public override void BeginInteraction(FVRViveHand hand)
    {
        base.BeginInteraction(hand);

        if (Helper != null)
        {
            Helper.OnGripBegin(hand);
        }
    }

    public override void UpdateInteraction(FVRViveHand hand)
    {
        base.UpdateInteraction(hand);

        if (Helper != null)
        {
            Helper.OnGripUpdate(hand);
        }
    }

    public override void EndInteraction(FVRViveHand hand)
    {
        if (Helper != null)
        {
            Helper.OnGripEnd(hand);
        }

        base.EndInteraction(hand);
    }
}
