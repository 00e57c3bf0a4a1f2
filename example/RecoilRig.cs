/*
 * Builds a pistol whose PartRecoilImpulse holds two parts: a hammer with a 0 to 30 range, and a
 * bolt that translates along Z from 0 to -0.04 with a return speed of 10. A separate rifle sits
 * outside the pistol's hierarchy. Run raises OnShotFired for the pistol and prints the hammer's X
 * angle and the bolt's Z for ten frames. It then raises OnShotFired for the rifle, so the printout
 * shows whether the pistol's parts respond to another gun's shot.
 */
using System;
using FistVR;
using UnityEngine;

/// <summary>
/// A firearm with two recoiling parts under it, as its prefab would hold them, and a second
/// firearm elsewhere in the scene.
/// </summary>
public class RecoilRig
{
    public FVRFireArm Gun;
    public FVRFireArm OtherGun;
    public PartRecoilImpulse Recoil;
    public Transform Hammer;
    public Transform Bolt;

    public static RecoilRig Build()
    {
        RecoilRig rig = new RecoilRig();
        GameObject gun = new GameObject("Pistol");
        gun.SetActive(false);
        rig.Gun = gun.AddComponent<FVRFireArm>();
        rig.Hammer = Host.Child(gun.transform, "Hammer", new Vector3(0f, 0.03f, -0.05f)).transform;
        rig.Bolt = Host.Child(gun.transform, "Bolt", new Vector3(0f, 0.02f, 0f)).transform;
        rig.Recoil = Host.Child(gun.transform, "Recoil", Vector3.zero).AddComponent<PartRecoilImpulse>();
        rig.Recoil.Parts.Add(new PartRecoilImpulse.RecoilPart { Piece = rig.Hammer, Range = new Vector2(0f, 30f) });
        rig.Recoil.Parts.Add(new PartRecoilImpulse.RecoilPart
        {
            Piece = rig.Bolt,
            Mode = PartRecoilImpulse.ImpulseMode.Translation,
            Axis = PartRecoilImpulse.ImpulseAxis.Z,
            Range = new Vector2(0f, -0.04f),
            ReturnSpeed = 10f
        });
        gun.SetActive(true);
        // The rifle is a new root object, not a child of the pistol.
        rig.OtherGun = new GameObject("Rifle").AddComponent<FVRFireArm>();
        return rig;
    }

    public static void Run()
    {
        Console.WriteLine("== PartRecoilImpulse: the pistol fires, then another gun fires");
        RecoilRig rig = Build();
        Host.Step(1);
        // The shot is raised through the scene settings after one frame and printed before any
        // further frame runs.
        GM.CurrentSceneSettings.OnShotFired(rig.Gun);
        rig.Print("shot");
        for (int i = 1; i <= 10; i++)
        {
            Host.Step(1);
            rig.Print("frame " + i);
        }
        GM.CurrentSceneSettings.OnShotFired(rig.OtherGun);
        Host.Step(1);
        rig.Print("rifle fired");
        UnityEngine.Object.Destroy(rig.Gun.gameObject);
        UnityEngine.Object.Destroy(rig.OtherGun.gameObject);
    }

    private void Print(string when)
    {
        Console.WriteLine(when + ": hammer X " + Hammer.localEulerAngles.x.ToString("0.0") + " deg, bolt Z " + Bolt.localPosition.z.ToString("0.000"));
    }
}
