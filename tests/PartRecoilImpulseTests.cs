/*
 * Checks that a shot from the rig's own gun, reported through GM.CurrentSceneSettings.OnShotFired,
 * kicks the hammer to 30° and the bolt to -0.04 at once, while a shot from another gun moves
 * neither.
 */
using FistVR;
using Xunit;

public class PartRecoilImpulseTests : RigTest
{
    [Fact]
    public void OwnShotKicksEachPartToItsFullRangeAndReturnSpeedBringsItBack()
    {
        RecoilRig rig = RecoilRig.Build();
        Host.Step(1);

        GM.CurrentSceneSettings.OnShotFired(rig.Gun);
        Assert.Equal(30f, rig.Hammer.localEulerAngles.x, 3);
        Assert.Equal(-0.04f, rig.Bolt.localPosition.z, 5);

        // Five frames bring the hammer halfway, from 30° to 15°, and the bolt all the way to 0.
        // Five more return the hammer.
        Host.Step(5);
        Assert.Equal(15f, rig.Hammer.localEulerAngles.x, 3);
        Assert.Equal(0f, rig.Bolt.localPosition.z, 5);
        Host.Step(5);
        Assert.Equal(0f, rig.Hammer.localEulerAngles.x, 3);
    }

    [Fact]
    public void ShotFromAnotherFirearmMovesNothing()
    {
        RecoilRig rig = RecoilRig.Build();
        Host.Step(1);

        GM.CurrentSceneSettings.OnShotFired(rig.OtherGun);
        Host.Step(1);
        Assert.Equal(0f, rig.Hammer.localEulerAngles.x, 3);
        Assert.Equal(0f, rig.Bolt.localPosition.z, 5);
    }
}
