/*
 * Tests an autoload component on a handgun rig. PistolRig.Build(n) loads n rounds in the magazine,
 * and Ready(n, mode) gives a pistol set to a fire mode. At spawn, the component chambers a round,
 * cocks the hammer and selects safe with a trigger break threshold of 2, all on the second frame.
 * The tests check single, burst and full-auto firing against trigger pulls and the conditions that
 * block a shot. They also check that an empty pistol deletes itself after AutoDeleteDelay unless
 * it is held or in a quickbelt slot. Shots and sounds are counted from printed lines.
 */
using FistVR;
using UnityEngine;
using Xunit;

public class AutoloadedPistolTests : RigTest
{
    /// <summary>
    /// A bare object carrying only a round component, for filling a chamber directly.
    /// </summary>
    private static FVRFireArmRound NewRound()
    {
        return new GameObject("Round").AddComponent<FVRFireArmRound>();
    }

    [Fact]
    public void SpawnChambersCocksAndPutsThePistolOnSafeAFrameLater()
    {
        PistolRig rig = PistolRig.Build(4);
        // After one frame the chamber is still empty. The second frame fills it and takes the
        // magazine from 4 to 3.
        Host.Step(1);
        Assert.False(rig.Gun.Chamber.IsFull);

        Host.Step(1);
        Assert.True(rig.Gun.Chamber.IsFull);
        Assert.Equal(3, rig.Magazine.m_numRounds);
        Assert.True(rig.HammerCocked);
        Assert.Equal(1, Said("handling sound: ChamberRound"));
        Assert.Equal(PistolRig.Safe, rig.Gun.FireSelectorModeIndex);
        Assert.True(rig.Gun.IsSafetyEngaged);
        Assert.Equal(2f, rig.Gun.TriggerBreakThreshold);
    }

    [Fact]
    public void SpawnLeavesAFullChamberAloneAndAnEmptyMagazineLeavesTheChamberEmpty()
    {
        PistolRig full = PistolRig.Build(4);
        // A chamber filled before any frame keeps the magazine at 4, and neither rig prints a line
        // ending in ChamberRound.
        full.Gun.Chamber.SetRound(NewRound(), false);
        PistolRig empty = PistolRig.Build(0);
        Host.Step(2);
        Assert.Equal(4, full.Magazine.m_numRounds);
        Assert.False(empty.Gun.Chamber.IsFull);
        Assert.Equal(0, Said("ChamberRound"));
    }

    [Fact]
    public void OnePullFiresALatchedBurstOneShotAFrameAndTheNextNeedsTheTriggerReset()
    {
        PistolRig rig = PistolRig.Ready(6, PistolRig.Burst);
        rig.Hand.Input.TriggerFloat = 1f;
        Host.Step(1);
        Assert.Equal(1, Said("Pistol fires"));
        // Four more frames with the trigger held give only three shots in all, one a frame, and
        // take the magazine to 2.
        Host.Step(4);
        Assert.Equal(3, Said("Pistol fires"));
        Assert.Equal(2, rig.Magazine.m_numRounds);

        // A single frame with the trigger at 0 re-arms burst, and the next pull gives shots 4 to 6
        // over three frames.
        rig.Hand.Input.TriggerFloat = 0f;
        Host.Step(1);
        rig.Hand.Input.TriggerFloat = 1f;
        Host.Step(3);
        Assert.Equal(6, Said("Pistol fires"));
    }

    [Fact]
    public void SingleFiresOncePerPullAndFullAutoWhileHeld()
    {
        PistolRig single = PistolRig.Ready(6, PistolRig.Single);
        single.Hand.Input.TriggerFloat = 1f;
        Host.Step(3);
        Assert.Equal(1, Said("Pistol fires"));

        // With the trigger still held, full-auto adds one shot per frame: three frames take the
        // count from 1 to 4.
        single.Gun.SetFireSelectorByIndex(PistolRig.FullAuto);
        Host.Step(3);
        Assert.Equal(4, Said("Pistol fires"));
    }

    [Fact]
    public void LeavingBurstDropsTheRestOfTheBurst()
    {
        PistolRig rig = PistolRig.Ready(6, PistolRig.Burst);
        rig.Hand.Input.TriggerFloat = 1f;
        Host.Step(1);
        // The selector change after the first shot ends the burst. Going back to burst with the
        // trigger never released fires nothing more.
        rig.Gun.SetFireSelectorByIndex(PistolRig.Single);
        Host.Step(1);
        rig.Gun.SetFireSelectorByIndex(PistolRig.Burst);
        Host.Step(3);
        Assert.Equal(1, Said("Pistol fires"));
    }

    [Fact]
    public void SafetySpinUpMagazineSafetyNobodyHoldingOrNoTriggerUpSinceTheGrabFireNothing()
    {
        PistolRig rig = PistolRig.Ready(6, PistolRig.Single);
        rig.Hand.Input.TriggerFloat = 1f;
        // Each frame here blocks the shot for a different reason, in order: safety on, SpinUp
        // mode, magazine safety with no magazine, not held, then held again without the trigger
        // coming up since the grab.
        rig.Gun.SetSafetyState(true);
        Host.Step(1);
        rig.Gun.SetSafetyState(false);
        rig.Gun.FireSelectorModes[PistolRig.Single].ModeType = Handgun.FireSelectorModeType.SpinUp;
        Host.Step(1);
        rig.Gun.FireSelectorModes[PistolRig.Single].ModeType = Handgun.FireSelectorModeType.Single;
        rig.Gun.HasMagazineSafety = true;
        rig.Gun.Magazine = null;
        Host.Step(1);
        rig.Gun.Magazine = rig.Magazine;
        rig.Gun.EndInteraction(rig.Hand);
        Host.Step(1);
        rig.Gun.BeginInteraction(rig.Hand);
        Host.Step(1);
        Assert.Equal(0, Said("Pistol fires"));

        rig.Hand.Input.TriggerFloat = 0f;
        Host.Step(1);
        rig.Hand.Input.TriggerFloat = 1f;
        Host.Step(1);
        Assert.Equal(1, Said("Pistol fires"));
    }

    [Fact]
    public void EmptyPistolDeletesItselfAfterTheDelayUnbrokenByALiveRound()
    {
        PistolRig rig = PistolRig.Build(0);
        rig.Autoload.AutoDeleteWhenEmpty = true;
        rig.Autoload.AutoDeleteDelay = 0.09f;
        Host.Step(5);
        rig.Gun.Chamber.SetRound(NewRound(), false);
        Host.Step(1);
        // The countdown restarts once the chamber is empty again: the pistol outlives four frames
        // after the ejection and is gone after the fifth. The != and == checks use the object
        // operators, so a destroyed pistol compares equal to null.
        rig.Gun.Chamber.EjectRound(Vector3.zero, Vector3.zero, Vector3.zero, false);
        Host.Step(4);
        Assert.True(rig.Gun != null);
        Host.Step(1);
        Assert.True(rig.Gun == null);
    }

    [Fact]
    public void EmptyPistolHeldOrInAQuickbeltSlotIsKept()
    {
        PistolRig held = PistolRig.Build(0);
        PistolRig slotted = PistolRig.Build(0);
        foreach (PistolRig rig in new[] { held, slotted })
        {
            rig.Autoload.AutoDeleteWhenEmpty = true;
            rig.Autoload.AutoDeleteDelay = 0.09f;
        }
        // One pistol is held and one sits in a slot; both outlast twenty frames, well past the
        // 0.09 delay.
        held.Gun.BeginInteraction(held.Hand);
        slotted.Gun.SetQuickBeltSlot(new GameObject("Slot").AddComponent<FVRQuickBeltSlot>());
        Host.Step(20);
        Assert.True(held.Gun != null);
        Assert.True(slotted.Gun != null);
    }
}
