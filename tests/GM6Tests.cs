/*
 * Tests the controller of a rifle whose barrel slides in its stock, driving a hidden bolt and a
 * visible one. BoltFrame advances one frame, and PullTo moves the hand that holds the barrel's
 * grab point. A shot runs the states Recoil_JointRearward, Recoil_BarrelReturning,
 * Recoil_BoltReturning and then Operational. Along the way the barrel goes from 0.3 to 0.25 and
 * back, and the visible bolt goes from 0 to -0.12 and back to 0. Pulling the barrel back to the
 * latch locks it in StorageLocked, shrinks the rifle and ends the grab. The release button sends a
 * stored barrel back into battery.
 */
using FistVR;
using UnityEngine;
using Xunit;

public class GM6Tests : RigTest
{
    /// <summary>
    /// Grabs at the forward grab point and pulls to 0.15, which ends in storage as the latch test
    /// shows.
    /// </summary>
    private static GM6Rig Stored()
    {
        GM6Rig rig = GM6Rig.Build();
        rig.Hand.Input.Pos = rig.Grab.PointGrabForward.position;
        rig.Grab.BeginInteraction(rig.Hand);
        rig.PullTo(0.15f);
        return rig;
    }

    [Fact]
    public void ShotCarriesBarrelAndBoltBackThenTheBarrelReturnsAloneAndTheBoltFollowsForward()
    {
        GM6Rig rig = GM6Rig.Build();
        rig.BoltFrame();
        rig.Fire();
        // The first frame after the shot starts the rearward state with the barrel at 0.25 and the
        // visible bolt at -0.03.
        rig.BoltFrame();
        Assert.Equal(GM6_MainControl.GM6State.Recoil_JointRearward, rig.Control.CurrentState);
        Assert.Equal(0.25f, rig.Barrel.localPosition.z, 5);
        Assert.Equal(-0.03f, rig.Bolt.localPosition.z, 5);

        // The next frame locks the hidden bolt with the visible bolt at -0.12 while the barrel
        // returns alone.
        rig.BoltFrame();
        Assert.Equal(GM6_MainControl.GM6State.Recoil_BarrelReturning, rig.Control.CurrentState);
        Assert.True(rig.HiddenBolt.IsBoltLocked());
        Assert.Equal(-0.12f, rig.Bolt.localPosition.z, 5);

        // The barrel hits 0.3 with one sound, unlocking the bolt. Two more frames bring the bolt
        // through -0.03 to 0 and back to Operational.
        rig.BoltFrame();
        Assert.Equal(0.3f, rig.Barrel.localPosition.z, 5);
        Assert.Equal(1, Said("sound: BarrelHitForward"));
        Assert.False(rig.HiddenBolt.IsBoltLocked());
        Assert.Equal(GM6_MainControl.GM6State.Recoil_BoltReturning, rig.Control.CurrentState);

        rig.BoltFrame();
        Assert.Equal(-0.03f, rig.Bolt.localPosition.z, 5);
        rig.BoltFrame();
        Assert.Equal(GM6_MainControl.GM6State.Operational, rig.Control.CurrentState);
        Assert.Equal(0f, rig.Bolt.localPosition.z, 5);
    }

    [Fact]
    public void BoltRackedByHandMovesOnlyTheVisibleBoltAndNeverStartsTheCycle()
    {
        GM6Rig rig = GM6Rig.Build();
        rig.BoltFrame();
        // A hand-held hidden bolt at -0.06 is copied to the visible bolt in one frame.
        rig.HiddenBolt.m_isHandleHeld = true;
        rig.HiddenBolt.m_boltZ_current = -0.06f;
        rig.BoltFrame();
        Assert.Equal(-0.06f, rig.Bolt.localPosition.z, 5);

        rig.HiddenBolt.m_isHandleHeld = false;
        // Fired with the hidden bolt at -0.06, the visible bolt goes to -0.09 but the barrel stays
        // at 0.3 and the state stays Operational. Five frames bring the bolt to 0 with no recoil
        // states.
        rig.Fire();
        rig.BoltFrame();
        Assert.Equal(GM6_MainControl.GM6State.Operational, rig.Control.CurrentState);
        Assert.Equal(-0.09f, rig.Bolt.localPosition.z, 5);
        Assert.Equal(0.3f, rig.Barrel.localPosition.z, 5);
        for (int i = 0; i < 5; i++) rig.BoltFrame();
        Assert.Equal(GM6_MainControl.GM6State.Operational, rig.Control.CurrentState);
        Assert.Equal(0f, rig.Bolt.localPosition.z, 5);
    }

    [Fact]
    public void PullingTheBarrelToTheLatchLocksItIntoStorageAndEndsTheGrab()
    {
        GM6Rig rig = GM6Rig.Build();
        rig.Hand.Input.Pos = rig.Grab.PointGrabForward.position;
        rig.Grab.BeginInteraction(rig.Hand);
        // At 0.345 the bolt is still free. At 0.25 the barrel is at 0.2, the visible bolt at
        // -0.06, and the hidden bolt is locked.
        rig.PullTo(0.345f);
        Assert.False(rig.HiddenBolt.IsBoltLocked());
        rig.PullTo(0.25f);
        Assert.Equal(0.2f, rig.Barrel.localPosition.z, 5);
        Assert.Equal(-0.06f, rig.Bolt.localPosition.z, 5);
        Assert.True(rig.HiddenBolt.IsBoltLocked());

        // At 0.15 the barrel latches at 0.1. Both bolts sit at -0.12 at the rear, the size drops
        // from Massive to Large, the latch sounds once, and the hand lets go.
        rig.PullTo(0.15f);
        Assert.Equal(GM6_MainControl.GM6State.StorageLocked, rig.Control.CurrentState);
        Assert.Equal(0.1f, rig.Barrel.localPosition.z, 5);
        Assert.Equal(-0.12f, rig.Bolt.localPosition.z, 5);
        Assert.Equal(-0.12f, rig.HiddenBolt.m_boltZ_current, 5);
        Assert.Equal(ClosedBolt.BoltPos.Rear, rig.HiddenBolt.CurPos);
        Assert.True(rig.HiddenBolt.IsBoltLocked());
        Assert.Equal(FVRPhysicalObject.FVRPhysicalObjectSize.Large, rig.Rifle.Size);
        Assert.Equal(1, Said("sound: StorageLatch"));
        Assert.False(rig.Grab.IsHeld);
        Assert.Null(rig.Hand.CurrentInteractable);

        // A fresh grab on the stored barrel is refused, and the state stays StorageLocked.
        rig.Grab.BeginInteraction(rig.Hand);
        rig.BoltFrame();
        Assert.False(rig.Grab.IsHeld);
        Assert.Equal(GM6_MainControl.GM6State.StorageLocked, rig.Control.CurrentState);
    }

    [Fact]
    public void PullLetGoShortOfTheLatchSpringsForwardIntoBattery()
    {
        GM6Rig rig = GM6Rig.Build();
        rig.Control.DeploySpringSpeed = 2.5f;
        rig.Hand.Input.Pos = rig.Grab.PointGrabForward.position;
        rig.Grab.BeginInteraction(rig.Hand);
        // Let go at 0.25, the barrel starts Deploying and is still at 0.25 after one frame. Two
        // more frames reach battery at 0.3 with the bolt free.
        rig.PullTo(0.25f);
        rig.Grab.EndInteraction(rig.Hand);
        rig.BoltFrame();
        Assert.Equal(GM6_MainControl.GM6State.Deploying, rig.Control.CurrentState);
        Assert.Equal(0.25f, rig.Barrel.localPosition.z, 5);
        rig.BoltFrame();
        rig.BoltFrame();
        Assert.Equal(0.3f, rig.Barrel.localPosition.z, 5);
        Assert.False(rig.HiddenBolt.IsBoltLocked());
        Assert.Equal(GM6_MainControl.GM6State.Operational, rig.Control.CurrentState);
    }

    [Fact]
    public void ReleaseButtonFreesAStoredBarrelIntoBatteryAndNeverStaysHeld()
    {
        GM6Rig rig = Stored();
        // The button press ends its own grab at once, sounds the release and moves the mesh to
        // pressed.
        rig.Release.BeginInteraction(rig.Hand);
        Assert.False(rig.Release.IsHeld);
        Assert.Null(rig.Hand.CurrentInteractable);
        Assert.Equal(1, Said("sound: StorageRelease"));
        Assert.Equal(rig.Release.PressedLocalPos, rig.Release.ButtonMesh.localPosition);

        // One frame returns the barrel to 0.3 and the size to Massive. Seven more bring back
        // Operational and the unpressed button.
        rig.BoltFrame();
        Assert.Equal(0.3f, rig.Barrel.localPosition.z, 5);
        Assert.Equal(FVRPhysicalObject.FVRPhysicalObjectSize.Massive, rig.Rifle.Size);
        Assert.Equal(1, Said("sound: BarrelHitForward"));
        Assert.False(rig.HiddenBolt.IsBoltLocked());
        for (int i = 0; i < 7; i++) rig.BoltFrame();
        Assert.Equal(GM6_MainControl.GM6State.Operational, rig.Control.CurrentState);
        Assert.Equal(rig.Release.UnpressedLocalPos, rig.Release.ButtonMesh.localPosition);
    }

    [Fact]
    public void ReleaseWithNothingStoredMovesOnlyTheButton()
    {
        GM6Rig rig = GM6Rig.Build();
        // With nothing stored, a press only moves the button mesh: no sounds play, and the state
        // stays Operational.
        rig.Release.SimpleInteraction(rig.Hand);
        rig.BoltFrame();
        Assert.Equal(GM6_MainControl.GM6State.Operational, rig.Control.CurrentState);
        Assert.Equal(0, Said("sound: StorageRelease"));
        Assert.Equal(0, Said("sound: BarrelHitForward"));
        Assert.Equal(rig.Release.PressedLocalPos, rig.Release.ButtonMesh.localPosition);
    }
}
