/*
 * Builds a carbine with a SecondaryMagPos whose trigger well overrides the magazine type to TypeB,
 * two loose magazines of TypeA and TypeB, and two cross-linked hands. It then loads and unloads
 * each magazine and prints the gun's mount and eject positions, its magazine and round types, and
 * whether its recoil and audio are still the rig's defaults. Build wires everything, and
 * BringDrumNear grabs the gun and the drum and places the drum under MountPos. Each scripted
 * change is followed by one Host.Step before Print reads the result.
 */
using System;
using FistVR;
using UnityEngine;

/// <summary>
/// A firearm carrying SecondaryMagPos: its own magazine mount and eject transforms, a trigger well
/// that overrides to a second magazine type, MountPos and EjectPos elsewhere on the gun, one
/// magazine of each type (each with its reload trigger), and two hands.
/// </summary>
public class MagRig
{
    public FVRFireArm Gun;
    public SecondaryMagPos Secondary;
    public FVRFireArmMagazine Primary;
    public FVRFireArmMagazine Drum;
    public Collider PrimaryTrigger;
    public Collider DrumTrigger;
    /// <summary>
    /// Kept so that Print can compare the gun's current profile with this instance by reference;
    /// each rig gets its own.
    /// </summary>
    public FVRFireArmRecoilProfile DefaultRecoil = new FVRFireArmRecoilProfile();
    public FVRFirearmAudioSet DefaultAudio = new FVRFirearmAudioSet();
    public FVRViveHand RightHand;
    public FVRViveHand LeftHand;

    public static MagRig Build()
    {
        MagRig rig = new MagRig();
        GameObject gun = new GameObject("Carbine");
        gun.SetActive(false);
        gun.transform.position = new Vector3(0f, 1f, 0f);
        rig.Gun = gun.AddComponent<FVRFireArm>();
        rig.Gun.MagazineMountPos = Host.Child(gun.transform, "MagazineMountPos", new Vector3(0f, -0.05f, 0.1f)).transform;
        rig.Gun.MagazineEjectPos = Host.Child(gun.transform, "MagazineEjectPos", new Vector3(0f, -0.1f, 0.1f)).transform;
        // Both recoil slots share the one DefaultRecoil instance, so when Print reports True,
        // RecoilProfile has not been replaced.
        rig.Gun.RecoilProfile = rig.Gun.RecoilProfileStocked = rig.DefaultRecoil;
        rig.Gun.AudioClipSet = rig.DefaultAudio;
        FVRFireArmReloadTriggerWell well = Host.Child(gun.transform, "SecondaryWell", new Vector3(0f, -0.05f, -0.05f)).AddComponent<FVRFireArmReloadTriggerWell>();
        well.UsesTypeOverride = true;
        well.TypeOverride = FireArmMagazineType.TypeB;
        rig.Secondary = gun.AddComponent<SecondaryMagPos>();
        rig.Secondary.FireArm = rig.Gun;
        rig.Secondary.TriggerWell = well;
        // MountPos and EjectPos sit 15 cm behind the gun's own mount and eject points, so the
        // printed positions tell the two pairs apart.
        rig.Secondary.MountPos = Host.Child(gun.transform, "MountPos", new Vector3(0f, -0.06f, -0.05f)).transform;
        rig.Secondary.MountPos.localEulerAngles = new Vector3(10f, 0f, 0f);
        rig.Secondary.EjectPos = Host.Child(gun.transform, "EjectPos", new Vector3(0f, -0.12f, -0.05f)).transform;
        rig.Secondary.OverrideRoundType = true;
        rig.Secondary.SecondaryRoundType = FireArmRoundType.TypeB;
        rig.Secondary.SecondaryRecoilProfile = new FVRFireArmRecoilProfile();
        rig.Secondary.SecondaryRecoilProfileStocked = new FVRFireArmRecoilProfile();
        rig.Secondary.SecondaryAudioClipSet = new FVRFirearmAudioSet();
        gun.SetActive(true);

        rig.Primary = Magazine("StickMag", FireArmMagazineType.TypeA, new Vector3(0.5f, 1f, 0f), out rig.PrimaryTrigger);
        rig.Drum = Magazine("DrumMag", FireArmMagazineType.TypeB, new Vector3(-0.5f, 1f, 0f), out rig.DrumTrigger);
        rig.Drum.UsesVizInterp = true;
        rig.Drum.Viz = Host.Child(rig.Drum.transform, "Viz", Vector3.zero).transform;
        rig.RightHand = Host.Hand("RightHand");
        rig.LeftHand = Host.Hand("LeftHand");
        rig.RightHand.OtherHand = rig.LeftHand;
        rig.LeftHand.OtherHand = rig.RightHand;
        return rig;
    }

    /// <summary>
    /// Builds a loose magazine at a world position, with a round ejection point 2 cm above its
    /// origin and a reload trigger child linked back to it; the trigger's collider is handed out
    /// through the out parameter.
    /// </summary>
    private static FVRFireArmMagazine Magazine(string name, FireArmMagazineType type, Vector3 at, out Collider trigger)
    {
        GameObject go = new GameObject(name);
        go.transform.position = at;
        FVRFireArmMagazine mag = go.AddComponent<FVRFireArmMagazine>();
        mag.MagazineType = type;
        mag.RoundEjectionPos = Host.Child(go.transform, "RoundEjectionPos", new Vector3(0f, 0.02f, 0f)).transform;
        GameObject reload = Host.Child(go.transform, "ReloadTrigger", new Vector3(0f, 0.03f, 0f));
        reload.AddComponent<FVRFireArmReloadTriggerMag>().Magazine = mag;
        trigger = reload.AddComponent<Collider>();
        return mag;
    }

    /// <summary>
    /// Holds the gun in the right hand and the drum in the left, its round ejection point the given
    /// distance straight below MountPos.
    /// </summary>
    public void BringDrumNear(float distance)
    {
        Gun.BeginInteraction(RightHand);
        Drum.BeginInteraction(LeftHand);
        // The extra 0.02 cancels the RoundEjectionPos offset set in Magazine, so for 0.2 the
        // drum's origin sits 0.22 below MountPos and its ejection point 0.2 below.
        Drum.transform.position = Secondary.MountPos.position - new Vector3(0f, distance + 0.02f, 0f);
    }

    public static void Run()
    {
        Console.WriteLine("== SecondaryMagPos: a primary magazine, then the drum of the second type");
        MagRig rig = Build();
        Host.Step(1);
        rig.Gun.Magazine = rig.Primary;
        Host.Step(1);
        rig.Print("primary loaded");
        rig.Gun.Magazine = null;
        Host.Step(1);
        rig.Print("primary out");
        rig.BringDrumNear(0.2f);
        Host.Step(1);
        rig.Print("drum held 0.2 m below MountPos");
        rig.Gun.Magazine = rig.Drum;
        Host.Step(1);
        rig.Print("drum loaded");
        rig.Gun.Magazine = null;
        // The drum goes back to the spot where it was spawned, away from MountPos, before the next
        // frame runs.
        rig.Drum.transform.position = new Vector3(-0.5f, 1f, 0f);
        Host.Step(1);
        rig.Print("drum out");
        foreach (GameObject go in new[] { rig.Gun.gameObject, rig.Primary.gameObject, rig.Drum.gameObject, rig.RightHand.gameObject, rig.LeftHand.gameObject })
        {
            UnityEngine.Object.Destroy(go);
        }
    }

    private void Print(string when)
    {
        // The two default checks compare references, so they show whether the gun's profile and
        // audio set are the very objects from Build, not whether equal settings are in place.
        Console.WriteLine(when + ": mount at " + Gun.MagazineMountPos.position + ", eject at " + Gun.MagazineEjectPos.position + ", magazine type "
            + Gun.MagazineType + ", round type " + Gun.RoundType + ", default recoil " + (Gun.RecoilProfile == DefaultRecoil) + ", default audio " + (Gun.AudioClipSet == DefaultAudio));
    }
}
