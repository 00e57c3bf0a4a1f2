/*
 * Tests a rotating bolt handle on a rifle rig. The rig's HandAt(angle, z) moves the hand, and the
 * handle follows within the call. The handle's angle drives the latch, the hammer cocking and its
 * sounds. Once the handle is up, the hand drags the bolt back along Z, which extracts, chambers
 * and strips the clip. The rifle reciprocates on its own only with the handle down and not held.
 * An empty bolt drawn back is caught until a poke on the release button or a held release frees
 * it.
 */
using FistVR;
using UnityEngine;
using Xunit;

public class G41MauserHandleTests : RigTest
{
    [Fact]
    public void HandTurnsTheHandleCockingOncePerOpeningWithLatchAndSounds()
    {
        MauserRig rig = MauserRig.Build(2);
        rig.Grab();
        // A 90° hand lifts the handle to 70° and no further. That frees the latch and buzzes the
        // hand once.
        rig.HandAt(90f, 0f);
        Assert.Equal(70f, rig.HandleAngle, 3);
        Assert.Equal(rig.Handle.LatchDisengaged, rig.Latch.localPosition);
        Assert.Equal(1, Said("RightHand buzzes"));
        rig.HandAt(40f, 0f);
        Assert.Equal(40f, rig.HandleAngle, 3);
        // The hammer cocks and the up sound plays on the way from 40° to 60°.
        rig.HandAt(60f, 0f);
        Assert.Equal(1, Said("hammer cocked"));
        Assert.Equal(1, Said("sound: HandleUp"));

        // At 3° the latch is still free; only at 0° does it engage, with one down sound. Lifting
        // again cocks a second time, once per opening.
        rig.HandAt(3f, 0f);
        Assert.Equal(rig.Handle.LatchDisengaged, rig.Latch.localPosition);
        rig.HandAt(1f, 0f);
        rig.HandAt(0f, 0f);
        Assert.Equal(rig.Handle.LatchEngaged, rig.Latch.localPosition);
        Assert.Equal(1, Said("sound: HandleDown"));
        rig.HandAt(60f, 0f);
        Assert.Equal(2, Said("hammer cocked"));
    }

    [Fact]
    public void LetGoUnder25DegreesInBatteryTheHandleSnapsDown()
    {
        MauserRig rig = MauserRig.Build(2);
        rig.Grab();
        // Let go at 20° in battery, the handle drops to 0°, is in battery, and plays the down
        // sound.
        rig.HandAt(20f, 0f);
        rig.Handle.EndInteraction(rig.RightHand);
        Assert.Equal(0f, rig.HandleAngle, 3);
        Assert.True(rig.Handle.IsHandleInBattery());
        Assert.Equal(1, Said("sound: HandleDown"));
    }

    [Fact]
    public void HandleUpTheBoltFollowsTheHandExtractingAndChamberingAlongItsTravel()
    {
        MauserRig rig = MauserRig.Build(2);
        rig.Grab();
        // Short of fully up, a backward pull leaves the handle at Z 0.
        rig.HandAt(40f, -0.05f);
        Assert.Equal(0f, rig.HandleZ, 5);

        rig.HandAt(40f, 0f);
        rig.HandAt(90f, 0f);
        Assert.False(rig.Rifle.ClipTrigger.activeSelf);
        // The earlier lines are dropped, so the counts below cover only the bolt travel.
        Forget();
        rig.HandAt(90f, -0.05f);
        // At -0.05 the handle and the bolt sit at the same Z. At -0.1 the clip trigger turns on,
        // and the return to 0 chambers a round with one forward sound.
        Assert.Equal(-0.05f, rig.HandleZ, 5);
        Assert.Equal(-0.05f, rig.Bolt.m_boltZ_current, 5);
        rig.HandAt(90f, -0.1f);
        Assert.True(rig.Rifle.ClipTrigger.activeSelf);
        rig.HandAt(90f, 0f);
        Assert.True(rig.Rifle.Chamber.IsFull);
        Assert.Equal(1, Said("sound: HandleForward"));

        // A second pull ejects the chambered live round. A clip set at -0.06 survives until the
        // bolt reaches 0, which strips it, empties the magazine and fills the chamber again.
        rig.HandAt(90f, -0.1f);
        Assert.Equal(1, Said("Chamber ejects a live round"));
        Assert.Equal(1, Said("sound: HandleBack"));
        rig.Rifle.Clip = rig.Clip;
        rig.HandAt(90f, -0.06f);
        Assert.Same(rig.Clip, rig.Rifle.Clip);
        rig.HandAt(90f, 0f);
        Assert.Null(rig.Rifle.Clip);
        Assert.Equal(0, rig.Magazine.m_numRounds);
        Assert.True(rig.Rifle.Chamber.IsFull);
    }

    [Fact]
    public void OnlyHandleDownAndNotHeldIsSemiAuto()
    {
        MauserRig rig = MauserRig.Build(2);
        Host.Step(1);
        Assert.True(rig.Rifle.ReciprocatesOnShot);
        Assert.False(rig.Bolt.m_isHandleHeld);

        rig.Grab();
        // Grabbing the handle zeroes the bolt speed of 3 within one frame and stops reciprocation.
        // It stays off after the handle is lifted and let go.
        rig.Bolt.m_curBoltSpeed = 3f;
        Host.Step(1);
        Assert.False(rig.Rifle.ReciprocatesOnShot);
        Assert.True(rig.Bolt.m_isHandleHeld);
        Assert.Equal(0f, rig.Bolt.m_curBoltSpeed);

        rig.HandAt(90f, 0f);
        rig.Handle.EndInteraction(rig.RightHand);
        Host.Step(1);
        Assert.False(rig.Rifle.ReciprocatesOnShot);
    }

    [Fact]
    public void EmptyBoltDrawnBackIsCaughtShortOfForwardUntilAPokeOrTheReleaseButtonFreesIt()
    {
        MauserRig rig = MauserRig.Build(0);
        rig.Handle.ReleaseButtonCooldown = 1f;
        rig.Grab();
        rig.HandAt(90f, 0f);
        // Drawn back empty, the bolt sounds HandleBackEmpty and is caught, so the push to 0 stops
        // at -0.05.
        rig.HandAt(90f, -0.1f);
        Assert.Equal(1, Said("sound: HandleBackEmpty"));
        Assert.True(rig.Handle.IsBoltCatchLocked());
        rig.HandAt(90f, 0f);
        Assert.Equal(-0.05f, rig.HandleZ, 5);

        // A poke from the left hand leaves the catch locked; the right hand's poke frees it and
        // plays the release sound. The button mesh shows pressed after one frame and unpressed two
        // frames later.
        rig.ReleaseButton.Poke(rig.LeftHand);
        Assert.True(rig.Handle.IsBoltCatchLocked());
        rig.ReleaseButton.Poke(rig.RightHand);
        Assert.False(rig.Handle.IsBoltCatchLocked());
        Assert.Equal(1, Said("handling sound: ReleaseButton"));
        Host.Step(1);
        Assert.Equal(rig.Handle.ReleaseButtonPressed, rig.ButtonMesh.localPosition);
        Host.Step(2);
        Assert.Equal(rig.Handle.ReleaseButtonUnpressed, rig.ButtonMesh.localPosition);

        // After the bolt goes back again, a poke three frames after the last one leaves the catch
        // locked.
        rig.HandAt(90f, -0.1f);
        rig.HandAt(90f, -0.05f);
        rig.ReleaseButton.Poke(rig.RightHand);
        Assert.True(rig.Handle.IsBoltCatchLocked());

        Forget();
        rig.Handle.AudEvent_ReleaseButton = null;
        // With the rifle's release button held, the push to 0 goes through, and both the bolt
        // release sound and the empty forward sound print.
        rig.Rifle.IsBoltReleaseButtonHeld = true;
        rig.HandAt(90f, 0f);
        Assert.Equal(0f, rig.HandleZ, 5);
        Assert.Equal(1, Said("sound: BoltRelease"));
        Assert.Equal(1, Said("sound: HandleForwardEmpty"));
    }

    [Fact]
    public void ReleaseWithTheCatchFreeDoesNothing()
    {
        MauserRig rig = MauserRig.Build(2);
        // With the catch already free, a poke prints nothing and the button mesh stays unpressed
        // two frames on.
        rig.ReleaseButton.Poke(rig.RightHand);
        Host.Step(2);
        Assert.Equal(0, Said("ReleaseButton"));
        Assert.Equal(rig.Handle.ReleaseButtonUnpressed, rig.ButtonMesh.localPosition);
    }
}
