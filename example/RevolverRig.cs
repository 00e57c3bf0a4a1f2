using System;
using FistVR;
using UnityEngine;

/// <summary>
/// A top-break revolver carrying the helper, held in the right hand: the hinged arm with its grip,
/// a cylinder of six chambers (0, 2 and 4 spent, 1, 3 and 5 live), the extractor star and the four
/// clips. The left hand takes the grip.
/// </summary>
public class RevolverRig
{
    public Revolver Gun;
    public TopBreakRevolverHelper Helper;
    public TopBreakRevolverGrip Grip;
    public Transform Star;
    public FVRViveHand RightHand;
    public FVRViveHand LeftHand;

    public static RevolverRig Build()
    {
        RevolverRig rig = new RevolverRig();
        GameObject gun = new GameObject("Revolver");
        gun.SetActive(false);
        gun.transform.position = new Vector3(0f, 1f, 0f);
        rig.Gun = gun.AddComponent<Revolver>();
        rig.Gun.CylinderArm = Host.Child(gun.transform, "CylinderArm", new Vector3(0f, -0.02f, -0.03f)).transform;
        rig.Gun.Cylinder = Host.Child(rig.Gun.CylinderArm, "Cylinder", new Vector3(0f, 0.03f, 0.05f)).AddComponent<RevolverCylinder>();
        rig.Gun.Chambers = new FVRFireArmChamber[6];
        for (int i = 0; i < 6; i++)
        {
            float rad = i * 60f * Mathf.Deg2Rad;
            FVRFireArmChamber chamber = Host.Child(rig.Gun.Cylinder.transform, "Chamber" + i, new Vector3((float)Math.Sin(rad) * 0.012f, (float)Math.Cos(rad) * 0.012f, 0f)).AddComponent<FVRFireArmChamber>();
            chamber.SetRound(new GameObject("Round").AddComponent<FVRFireArmRound>(), false);
            chamber.IsSpent = i % 2 == 0;
            rig.Gun.Chambers[i] = chamber;
        }
        rig.Helper = gun.AddComponent<TopBreakRevolverHelper>();
        rig.Star = rig.Helper.ExtractorStar = Host.Child(rig.Gun.CylinderArm, "ExtractorStar", new Vector3(0f, 0.03f, 0f)).transform;
        rig.Helper.LatchOpenClip = new AudioClip("LatchOpen");
        rig.Helper.YankBreakClip = new AudioClip("YankBreak");
        rig.Helper.LockupClip = new AudioClip("Lockup");
        rig.Helper.ExtractorSnapClip = new AudioClip("ExtractorSnap");
        rig.Grip = Host.Child(rig.Gun.CylinderArm, "BarrelGrip", new Vector3(0f, 0f, 0.15f)).AddComponent<TopBreakRevolverGrip>();
        rig.Grip.Helper = rig.Helper;
        gun.SetActive(true);

        rig.RightHand = Host.Hand("RightHand");
        rig.LeftHand = Host.Hand("LeftHand");
        rig.Gun.BeginInteraction(rig.RightHand);
        return rig;
    }

    public float ArmRot { get { return Host.Get<float>(Gun, "CylinderArmRot"); } }

    /// <summary>
    /// Puts the left hand 15 cm out along the barrel swung the given degrees down about the hinge,
    /// in the gun's own frame, and runs a frame.
    /// </summary>
    public void HandAt(float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad;
        LeftHand.Input.Pos = Gun.CylinderArm.position + Gun.transform.rotation * new Vector3(0f, -(float)Math.Sin(rad) * 0.15f, (float)Math.Cos(rad) * 0.15f);
        Host.Step(1);
    }

    /// <summary>
    /// Unlocks with the release press while the left hand takes the grip.
    /// </summary>
    public void Open()
    {
        Host.Step(1);
        LeftHand.Input.Pos = Gun.CylinderArm.position + Gun.transform.forward * 0.15f;
        Grip.BeginInteraction(LeftHand);
        RightHand.Input.TouchpadPressed = true;
        Host.Step(1);
        RightHand.Input.TouchpadPressed = false;
    }

    public static void Run()
    {
        Console.WriteLine("== TopBreakRevolverHelper: release, swing the barrel open past the trip, push it shut");
        RevolverRig rig = Build();
        rig.Open();
        rig.Print("release pressed");
        foreach (float angle in new[] { 10f, 20f, 30f, 40f, 45f, 45f, 45f, 30f, 15f, 5f, 2f })
        {
            rig.HandAt(angle);
            rig.Print("hand at " + angle + " deg");
        }
        foreach (GameObject go in new[] { rig.Gun.gameObject, rig.RightHand.gameObject, rig.LeftHand.gameObject }) UnityEngine.Object.Destroy(go);
    }

    private void Print(string when)
    {
        Console.WriteLine(when + ": hinge " + (Gun.isCylinderArmLocked ? "locked" : "open") + " at " + ArmRot.ToString("0.0") + " deg, star Z "
            + Star.localPosition.z.ToString("0.0000") + ", chamber " + Gun.CurChamber);
    }
}
