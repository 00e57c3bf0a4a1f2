/*
 * Tests a top-break revolver helper. The cylinder arm unlocks on a touchpad press from the holding
 * hand or on a fast yank of the gripping hand. It follows the hand while gripped, swings under
 * gravity when let go, and locks when shut. The extractor star trips once per opening to eject
 * rounds. Each test builds a fresh RevolverRig, advances frames with Host.Step, and counts log
 * lines with Said.
 */
using FistVR;
using UnityEngine;
using Xunit;

public class TopBreakRevolverHelperTests : RigTest
{
    [Fact]
    public void ReleasePressFromTheHoldingHandUnlocksTheHinge()
    {
        RevolverRig rig = RevolverRig.Build();
        Host.Step(1);
        Assert.True(rig.Gun.isCylinderArmLocked);
        // The press unlocks the arm with a LatchOpen sound at 0.8 and a right-hand buzz.
        rig.RightHand.Input.TouchpadPressed = true;
        Host.Step(1);
        Assert.False(rig.Gun.isCylinderArmLocked);
        Assert.Equal(1, Said("Revolver plays LatchOpen at volume 0.8"));
        Assert.Equal(1, Said("RightHand buzzes"));

        // Letting go of the touchpad does not relock the arm, and no Lockup sound plays.
        rig.RightHand.Input.TouchpadPressed = false;
        Host.Step(2);
        Assert.False(rig.Gun.isCylinderArmLocked);
        Assert.Equal(0, Said("plays Lockup at volume 1"));
    }

    [Fact]
    public void YankOfTheGrippingHandDownInTheGunsFrameOrAboutItsXUnlocks()
    {
        RevolverRig rolled = RevolverRig.Build();
        rolled.Gun.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
        RevolverRig level = RevolverRig.Build();
        Host.Step(1);
        rolled.Grip.BeginInteraction(rolled.LeftHand);
        level.Grip.BeginInteraction(level.LeftHand);
        // Values just under the cut-offs: the linear limit lies above 1.8 and at or below 2, and
        // the angular limit lies above 11.9 and at or below 12.
        rolled.LeftHand.Input.VelLinearWorld = new Vector3(0f, -1.8f, 0f);
        level.LeftHand.Input.VelAngularWorld = new Vector3(11.9f, 0f, 0f);
        Host.Step(1);
        Assert.True(rolled.Gun.isCylinderArmLocked);
        Assert.True(level.Gun.isCylinderArmLocked);

        rolled.LeftHand.Input.VelLinearWorld = new Vector3(2f, 0f, 0f);
        level.LeftHand.Input.VelAngularWorld = new Vector3(12f, 0f, 0f);
        Host.Step(1);
        Assert.False(rolled.Gun.isCylinderArmLocked);
        Assert.False(level.Gun.isCylinderArmLocked);
        Assert.Equal(2, Said("plays YankBreak at volume 1"));
        Assert.Equal(2, Said("LeftHand buzzes"));
    }

    [Fact]
    public void GrippedBarrelFollowsTheHandAndLocksWhenPushedBackShut()
    {
        RevolverRig rig = RevolverRig.Build();
        rig.Open();
        rig.HandAt(2f);
        Assert.False(rig.Gun.isCylinderArmLocked);
        rig.HandAt(30f);
        Assert.Equal(30f, rig.ArmRot, 3);
        Assert.Equal(30f, rig.Gun.CylinderArm.localEulerAngles.x, 3);
        rig.HandAt(70f);
        // A hand at 70 degrees clamps the arm to its 50 degree limit.
        Assert.Equal(50f, rig.ArmRot, 3);

        // The cylinder is left at 65 degrees so that closing shows it snapping to 60 degrees, with
        // chamber 1 current.
        rig.Gun.Cylinder.transform.localEulerAngles = new Vector3(0f, 0f, 65f);
        // Closing locks the arm, zeroes it, and plays Lockup and BreachClose once each.
        rig.HandAt(2f);
        Assert.True(rig.Gun.isCylinderArmLocked);
        Assert.Equal(0f, rig.ArmRot);
        Assert.Equal(0f, rig.Gun.CylinderArm.localEulerAngles.x, 3);
        Assert.Equal(1, Said("plays Lockup at volume 1"));
        Assert.Equal(1, Said("sound: BreachClose"));
        Assert.Equal(1, rig.Gun.CurChamber);
        Assert.Equal(60f, rig.Gun.Cylinder.transform.localEulerAngles.z, 3);
    }

    [Fact]
    public void UngrippedBarrelSwingsByGravityAndLocksOnceShut()
    {
        RevolverRig rig = RevolverRig.Build();
        rig.Open();
        rig.HandAt(30f);
        rig.Grip.EndInteraction(rig.LeftHand);
        Host.Step(1);
        // Released at 30 degrees, the arm keeps swinging open and rests at the 50 degree limit
        // within ten steps.
        Assert.True(rig.ArmRot > 30f);
        Host.Step(10);
        Assert.Equal(50f, rig.ArmRot, 3);

        // With the muzzle pitched up, gravity pulls the arm back shut, and it locks within thirty
        // more steps.
        rig.Gun.transform.rotation = Quaternion.Euler(-80f, 0f, 0f);
        Host.Step(5);
        Assert.False(rig.Gun.isCylinderArmLocked);
        Assert.True(rig.ArmRot < 50f);
        Host.Step(30);
        Assert.True(rig.Gun.isCylinderArmLocked);
        Assert.Equal(1, Said("plays Lockup at volume 1"));
    }

    [Fact]
    public void StarExtendsWithTheAngleThenTripsOnceEjectingSpentRoundsAndSnapsFlush()
    {
        RevolverRig rig = RevolverRig.Build();
        rig.Open();
        rig.HandAt(19f);
        // The star extends with the angle, reaching 0.011 along local z at 19 degrees.
        Assert.Equal(0.011f, rig.Star.localPosition.z, 5);
        rig.HandAt(38f);
        // The trip at 38 degrees ejects the three spent rounds and keeps the live one in chamber
        // 1.
        Assert.Equal(3, Said("ejects a spent round"));
        Assert.Equal(0, Said("ejects a live round"));
        Assert.Equal(1, Said("plays ExtractorSnap at volume 0.9"));
        Assert.True(rig.Gun.Chambers[1].IsFull);
        // Swinging back to 30 degrees and reopening does not trip again, and the star sits flush.
        rig.HandAt(30f);
        rig.HandAt(40f);
        rig.HandAt(40f);
        Assert.Equal(0f, rig.Star.localPosition.z);
        Assert.Equal(1, Said("plays ExtractorSnap at volume 0.9"));

        // Closing to 9 degrees re-arms the trip, so the next opening snaps a second time.
        rig.HandAt(9f);
        rig.HandAt(40f);
        Assert.Equal(2, Said("plays ExtractorSnap at volume 0.9"));
        Assert.Equal(0, Said("ejects a live round"));
    }

    [Fact]
    public void MuzzleRaisedTheTripEjectsLiveRoundsToo()
    {
        RevolverRig rig = RevolverRig.Build();
        // With the muzzle raised 30 degrees, the trip ejects live rounds as well as spent ones.
        rig.Gun.transform.rotation = Quaternion.Euler(-30f, 0f, 0f);
        rig.Open();
        rig.HandAt(40f);
        Assert.Equal(3, Said("ejects a live round"));
        Assert.Equal(3, Said("ejects a spent round"));
    }
}
