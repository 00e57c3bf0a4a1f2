/*
 * Tests how the secondary magazine component changes the firearm while the drum magazine is loaded
 * or held near its mount point. When it is active, the firearm's mount and eject points move, and
 * its magazine type, round type, recoil profiles and audio are swapped. Once it is inactive, every
 * one of those values returns to its default. Each test builds a fresh MagRig, advances frames
 * with Host.Step, and counts logged messages with Said.
 */
using FistVR;
using UnityEngine;
using Xunit;

public class SecondaryMagPosTests : RigTest
{
    /// <summary>
    /// Baseline state of a freshly built rig. Assert.Same checks reference identity, so a
    /// swapped-in profile or clip set with equal contents would still fail.
    /// </summary>
    private static void AssertDefaults(MagRig rig)
    {
        Assert.Equal(new Vector3(0f, -0.05f, 0.1f), rig.Gun.MagazineMountPos.localPosition);
        Assert.Equal(new Vector3(0f, -0.1f, 0.1f), rig.Gun.MagazineEjectPos.localPosition);
        Assert.Equal(FireArmMagazineType.TypeA, rig.Gun.MagazineType);
        Assert.Equal(FireArmRoundType.TypeA, rig.Gun.RoundType);
        Assert.Same(rig.DefaultRecoil, rig.Gun.RecoilProfile);
        Assert.Same(rig.DefaultRecoil, rig.Gun.RecoilProfileStocked);
        Assert.Same(rig.DefaultAudio, rig.Gun.AudioClipSet);
    }

    [Fact]
    public void SecondaryMagazineMovesTheMountSeatsItAndSwapsTheFirearmUntilRemoved()
    {
        MagRig rig = MagRig.Build();
        Host.Step(1);
        Vector3 vizAt = rig.Drum.Viz.position;
        rig.Gun.Magazine = rig.Drum;
        Host.Step(1);
        Assert.Equal(rig.Secondary.MountPos.position, rig.Gun.MagazineMountPos.position);
        // The mount must also take a 10 degree local x rotation, checked to three decimal places.
        Assert.Equal(10f, rig.Gun.MagazineMountPos.localEulerAngles.x, 3);
        Assert.Equal(rig.Secondary.EjectPos.position, rig.Gun.MagazineEjectPos.position);
        Assert.Equal(rig.Secondary.MountPos.position, rig.Drum.transform.position);
        Assert.Equal(vizAt, rig.Drum.Viz.position);
        Assert.Equal(FireArmMagazineType.TypeB, rig.Gun.MagazineType);
        Assert.Equal(FireArmRoundType.TypeB, rig.Gun.RoundType);
        Assert.Same(rig.Secondary.SecondaryRecoilProfile, rig.Gun.RecoilProfile);
        Assert.Same(rig.Secondary.SecondaryRecoilProfileStocked, rig.Gun.RecoilProfileStocked);
        Assert.Same(rig.Secondary.SecondaryAudioClipSet, rig.Gun.AudioClipSet);

        // Moving the gun after seating shows the mount is re-aligned to MountPos on each step, not
        // set once.
        rig.Gun.transform.position = new Vector3(2f, 0f, 1f);
        Host.Step(1);
        Assert.Equal(rig.Secondary.MountPos.position, rig.Gun.MagazineMountPos.position);

        rig.Gun.Magazine = null;
        Host.Step(1);
        AssertDefaults(rig);
    }

    [Fact]
    public void PrimaryMagazineChangesNothingAndDisablingRestoresEveryDefault()
    {
        MagRig rig = MagRig.Build();
        rig.Gun.Magazine = rig.Primary;
        // Two steps with the primary magazine prove that nothing drifts over several frames.
        Host.Step(2);
        AssertDefaults(rig);

        rig.Gun.Magazine = rig.Drum;
        Host.Step(1);
        // No Host.Step follows, so the restore has to happen during the disable itself.
        rig.Secondary.enabled = false;
        AssertDefaults(rig);
    }

    [Fact]
    public void HeldDrumWithinReachOfMountPosPreSwapsTypeAndMountUntilTakenAway()
    {
        MagRig rig = MagRig.Build();
        Host.Step(1);
        rig.BringDrumNear(0.25f);
        // Reach is set to exactly the distance at 0.25, so 0.25 counts as within reach and 0.26
        // falls outside.
        rig.Secondary.PreLoadProximityDistance = Vector3.Distance(rig.Drum.RoundEjectionPos.position, rig.Secondary.MountPos.position);
        Host.Step(1);
        Assert.Equal(FireArmMagazineType.TypeB, rig.Gun.MagazineType);
        Assert.Equal(rig.Secondary.MountPos.position, rig.Gun.MagazineMountPos.position);
        // Before seating, only the magazine type and mount are pre-swapped; the round type stays
        // TypeA.
        Assert.Equal(FireArmRoundType.TypeA, rig.Gun.RoundType);

        rig.BringDrumNear(0.26f);
        Host.Step(1);
        AssertDefaults(rig);

        rig.Drum.EndInteraction(rig.LeftHand);
        // After release, trigger messages are sent directly. The primary trigger leaves the mount
        // at default, while the drum trigger moves the mount but keeps the magazine type at TypeA.
        rig.Gun.gameObject.SendMessage("OnTriggerEnter", rig.PrimaryTrigger);
        Assert.Equal(new Vector3(0f, -0.05f, 0.1f), rig.Gun.MagazineMountPos.localPosition);
        rig.Gun.gameObject.SendMessage("OnTriggerEnter", rig.DrumTrigger);
        Assert.Equal(rig.Secondary.MountPos.position, rig.Gun.MagazineMountPos.position);
        Assert.Equal(FireArmMagazineType.TypeA, rig.Gun.MagazineType);
        Host.Step(1);
        AssertDefaults(rig);
    }

    [Fact]
    public void MissingReferencesOrMountPosUnderTheFirearmsMountDisableItAndLeaveTheFirearmAlone()
    {
        // Three broken rigs: no TriggerWell, MountPos nested under the firearm's mount, and no
        // firearm mount. Each must log its own message exactly once, disable the component, and
        // leave the firearm's defaults alone.
        MagRig noWell = MagRig.Build();
        noWell.Secondary.TriggerWell = null;
        MagRig nested = MagRig.Build();
        nested.Secondary.MountPos.SetParent(nested.Gun.MagazineMountPos);
        MagRig noMount = MagRig.Build();
        noMount.Gun.MagazineMountPos = null;
        foreach (MagRig rig in new[] { noWell, nested, noMount }) rig.Gun.Magazine = rig.Drum;
        Host.Step(2);

        Assert.Equal(1, Said("Missing mandatory reference (FireArm, TriggerWell, or MountPos) on Carbine"));
        Assert.Equal(1, Said("MountPos cannot be a child of FireArm.MagazineMountPos on Carbine"));
        Assert.Equal(1, Said("FireArm.MagazineMountPos is null on Carbine"));
        foreach (MagRig rig in new[] { noWell, nested, noMount })
        {
            Assert.False(rig.Secondary.enabled);
            Assert.Equal(FireArmMagazineType.TypeA, rig.Gun.MagazineType);
            Assert.Same(rig.DefaultAudio, rig.Gun.AudioClipSet);
        }
    }
}
