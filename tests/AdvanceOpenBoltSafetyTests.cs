/*
 * Checks a safety component on an open-bolt gun rig, with the fire selector's index 0 as safe.
 * Each test builds an OpenBoltRig, steps frames through Host, then reads the receiver, bolt and
 * printed lines. With the bolt forward, safe takes away the trigger button and firing pin and
 * swaps the bolt's rear point for a runtime stop at -0.03. With the bolt locked back at -0.08,
 * safe swaps in a locked stop at the sear. Build(false) gives a gun without the
 * Point_Bolt_SafetyLock reference, which disables the safety.
 */
using FistVR;
using UnityEngine;
using Xunit;

public class AdvanceOpenBoltSafetyTests : RigTest
{
    private static OpenBoltRig OnSafe()
    {
        // One frame before switching to index 0 and one after, so each caller starts with safe
        // already applied by an update.
        OpenBoltRig rig = OpenBoltRig.Build(true);
        Host.Step(1);
        rig.Receiver.FireSelectorModeIndex = 0;
        Host.Step(1);
        return rig;
    }

    [Fact]
    public void SafeWithBoltForwardStopsTheBoltAndHandleAtTheSafetyStopUntilSafeIsLeft()
    {
        OpenBoltRig rig = OnSafe();
        Assert.False(rig.Receiver.HasTriggerButton);
        Assert.False(rig.FiringPin);
        Assert.Equal("RuntimeSafetyStopPoint", rig.Bolt.Point_Bolt_Rear.name);

        // The bolt is pushed to -0.1 with the charging handle held at lerp 0.6. After one frame,
        // the tracked Z, the transform and the handle lerp (down to 0.25) all stop at the -0.03
        // stop.
        rig.MoveBolt(-0.1f);
        Host.Set(rig.Bolt, "m_isChargingHandleHeld", true);
        Host.Set(rig.Bolt, "m_chargingHandleLerp", 0.6f);
        Host.Step(1);
        Assert.Equal(-0.03f, rig.BoltZ, 5);
        Assert.Equal(-0.03f, rig.Bolt.transform.localPosition.z, 5);
        Assert.Equal(0.25f, Host.Get<float>(rig.Bolt, "m_chargingHandleLerp"), 5);

        // Index 1 restores the trigger, the pin and the rig's own rear point within one frame.
        rig.Receiver.FireSelectorModeIndex = 1;
        Host.Step(1);
        Assert.True(rig.Receiver.HasTriggerButton);
        Assert.True(rig.FiringPin);
        Assert.Same(rig.RearPoint, rig.Bolt.Point_Bolt_Rear);
    }

    [Fact]
    public void HeldBoltAtTheStopSoundsOnceAndAgainOnlyAfterMovingAway()
    {
        OpenBoltRig rig = OnSafe();
        rig.Bolt.m_hand = Host.Hand("Hand");
        rig.MoveBolt(-0.03f);
        Host.Step(3);
        Assert.Equal(1, Said("BoltHitSafety"));

        // Backing off 0.0015 (to -0.0285) does not re-arm the hit sound. Backing off 0.005 (to
        // -0.025) does, so the next return to -0.03 sounds a second time.
        rig.MoveBolt(-0.0285f);
        Host.Step(1);
        rig.MoveBolt(-0.03f);
        Host.Step(1);
        Assert.Equal(1, Said("BoltHitSafety"));

        rig.MoveBolt(-0.025f);
        Host.Step(1);
        rig.MoveBolt(-0.03f);
        Host.Step(1);
        Assert.Equal(2, Said("BoltHitSafety"));
    }

    [Fact]
    public void SafeWithBoltLockedBackPinsItAtTheSearAndLeavingSafeKeepsItCaught()
    {
        OpenBoltRig rig = OpenBoltRig.Build(true);
        Host.Step(1);
        // The bolt at -0.079 is taken as locked when safe goes on, and it is set to the sear stop
        // at -0.08.
        rig.MoveBolt(-0.079f);
        rig.Receiver.FireSelectorModeIndex = 0;
        Host.Step(1);
        Assert.True(rig.Receiver.IsSeerEngaged);
        Assert.Equal("RuntimeLockedStopPoint", rig.Bolt.Point_Bolt_Rear.name);
        Assert.Equal(-0.08f, rig.BoltZ, 5);
        Assert.Equal(OpenBoltReceiverBolt.BoltPos.Locked, rig.Bolt.CurPos);

        // A forward push while safe leaves the transform at -0.08.
        rig.MoveBolt(0f);
        Host.Step(1);
        Assert.Equal(-0.08f, rig.Bolt.transform.localPosition.z, 5);

        // Freeing the sear and leaving safe while the bolt is sent to -0.1 still ends with it
        // caught at -0.08 and the sear engaged again.
        rig.Receiver.IsSeerEngaged = false;
        rig.Receiver.FireSelectorModeIndex = 1;
        rig.MoveBolt(-0.1f);
        Host.Step(1);
        Assert.True(rig.Receiver.IsSeerEngaged);
        Assert.Equal(-0.08f, rig.BoltZ, 5);
        Assert.True(rig.FiringPin);
    }

    [Fact]
    public void SecondarySwitchFoundAmongChildrenCountsAsSafe()
    {
        OpenBoltRig rig = OpenBoltRig.Build(true);
        // The switch is already listed once before any frame is stepped.
        Assert.Single(rig.Safety.SecondarySelectors, rig.Switch);
        Host.Step(1);
        rig.Switch.CurModeIndex = 1;
        Host.Step(1);
        Assert.False(rig.Receiver.HasTriggerButton);
    }

    [Fact]
    public void WithoutSafetyLockPointItLogsDisablesItselfAndLeavesTheGunAlone()
    {
        OpenBoltRig rig = OpenBoltRig.Build(false);
        // The message is printed once and the component turns itself off, so below, safe and a
        // bolt at -0.1 change nothing.
        Assert.Equal(1, Said("Point_Bolt_SafetyLock Transform reference is missing on OpenBoltGun"));
        Assert.False(rig.Safety.enabled);

        rig.Receiver.FireSelectorModeIndex = 0;
        rig.MoveBolt(-0.1f);
        Host.Step(2);
        Assert.True(rig.Receiver.HasTriggerButton);
        Assert.Equal(-0.1f, rig.BoltZ, 5);
        Assert.Same(rig.RearPoint, rig.Bolt.Point_Bolt_Rear);
    }
}
