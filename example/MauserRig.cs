/*
 * Builds a closed-bolt rifle with UsesClips set, held in the left hand, carrying a G41MauserHandle
 * on a handle root and a release button. The right hand works the handle, and after each move the
 * rig prints the handle's angle and Z, the chamber, the magazine count, the bolt catch and
 * ReciprocatesOnShot. HandAt is the only method that moves the hand: it keeps the hand's Z in
 * m_handZ between calls and runs one Host.Step for each step of at most 1 cm. Grab places the hand
 * at the handle's start before the handle interaction begins, so it runs before any Work.
 */
using System;
using FistVR;
using UnityEngine;

/// <summary>
/// A rifle carrying the turn-bolt handle: bolt, chamber, a magazine of two rounds, the handle root
/// with its rotating handle, forward/lock/rear points, latch visual, release button collider, and
/// a clip with its clip trigger. The left hand holds the rifle; the right hand works the handle.
/// </summary>
public class MauserRig
{
    public ClosedBoltWeapon Rifle;
    public ClosedBolt Bolt;
    public G41MauserHandle Handle;
    public Transform HandleBar;
    public Transform Latch;
    public Transform ButtonMesh;
    public FVRFireArmMagazine Magazine;
    public FVRFireArmClip Clip;
    public FVRViveHand LeftHand;
    public FVRViveHand RightHand;

    /// <summary>
    /// The hand's Z relative to the handle start, which begins at 0; it persists across HandAt
    /// calls, so each move starts where the last one ended.
    /// </summary>
    private float m_handZ;

    /// <summary>
    /// The handle root and all three handle points are laid out from this one offset: forward at
    /// it, lock 5 cm behind it and rear 10 cm behind it.
    /// </summary>
    private static readonly Vector3 s_handleStart = new Vector3(0.02f, 0.01f, 0f);

    public static MauserRig Build(int rounds)
    {
        MauserRig rig = new MauserRig();
        GameObject rifle = new GameObject("Rifle");
        rifle.SetActive(false);
        rig.Rifle = rifle.AddComponent<ClosedBoltWeapon>();
        rig.Rifle.UsesClips = true;
        rig.Rifle.ClipTrigger = Host.Child(rifle.transform, "ClipTrigger", new Vector3(0f, 0.03f, -0.07f));
        rig.Rifle.Chamber = Host.Child(rifle.transform, "Chamber", new Vector3(0f, 0f, 0.02f)).AddComponent<FVRFireArmChamber>();
        rig.Magazine = Host.Child(rifle.transform, "Magazine", new Vector3(0f, -0.04f, -0.05f)).AddComponent<FVRFireArmMagazine>();
        rig.Magazine.m_numRounds = rounds;
        rig.Rifle.Magazine = rig.Magazine;
        rig.Clip = Host.Child(rifle.transform, "Clip", new Vector3(0f, 0.03f, -0.07f)).AddComponent<FVRFireArmClip>();
        rig.Bolt = Host.Child(rifle.transform, "Bolt", Vector3.zero).AddComponent<ClosedBolt>();
        rig.Bolt.Point_Bolt_Forward = Host.Child(rifle.transform, "Point_Bolt_Forward", Vector3.zero).transform;
        rig.Bolt.Point_Bolt_Rear = Host.Child(rifle.transform, "Point_Bolt_Rear", new Vector3(0f, 0f, -0.1f)).transform;
        rig.Rifle.Bolt = rig.Bolt;

        GameObject root = Host.Child(rifle.transform, "HandleRoot", s_handleStart);
        rig.Handle = root.AddComponent<G41MauserHandle>();
        rig.Handle.BoltActionHandleRoot = root.transform;
        rig.HandleBar = rig.Handle.BoltActionHandle = Host.Child(root.transform, "Handle", Vector3.zero).transform;
        rig.Latch = rig.Handle.HandleLatchVisual = Host.Child(root.transform, "Latch", Vector3.zero).transform;
        rig.Handle.LatchDisengaged = new Vector3(0f, 0f, -0.005f);
        rig.Handle.Point_Forward = Host.Child(rifle.transform, "Point_Forward", s_handleStart).transform;
        rig.Handle.Point_Lock = Host.Child(rifle.transform, "Point_Lock", s_handleStart + new Vector3(0f, 0f, -0.05f)).transform;
        rig.Handle.Point_Rear = Host.Child(rifle.transform, "Point_Rear", s_handleStart + new Vector3(0f, 0f, -0.1f)).transform;
        GameObject button = Host.Child(rifle.transform, "ReleaseButton", new Vector3(-0.02f, 0f, -0.06f));
        rig.Handle.ReleaseButtonCollider = button.AddComponent<Collider>();
        rig.ButtonMesh = rig.Handle.ReleaseButtonVisual = Host.Child(button.transform, "ReleaseButtonMesh", Vector3.zero).transform;
        rig.Handle.ReleaseButtonPressed = new Vector3(0.004f, 0f, 0f);
        rig.Handle.AudEvent_ReleaseButton = new AudioEvent { Clips = { new AudioClip("ReleaseButton") } };
        rig.Handle.EnableDebugLogging = false;
        rifle.SetActive(true);

        rig.LeftHand = Host.Hand("LeftHand");
        rig.RightHand = Host.Hand("RightHand");
        rig.Rifle.BeginInteraction(rig.LeftHand);
        return rig;
    }

    public G41MauserReleaseButton ReleaseButton { get { return Handle.ReleaseButtonCollider.GetComponent<G41MauserReleaseButton>(); } }

    /// <summary>
    /// The G41MauserHandle sits on the root object, so this is the root's Z, not the handle bar's.
    /// </summary>
    public float HandleZ { get { return Handle.transform.localPosition.z; } }

    public float HandleAngle { get { return HandleBar.localEulerAngles.z; } }

    /// <summary>
    /// Puts the right hand 5 cm from the handle's axis at the given turn (0 along the rifle's right,
    /// 90 along its up) and moves it to the given Z at most 1 cm a frame, as a real hand would.
    /// </summary>
    public void HandAt(float degrees, float z)
    {
        float rad = degrees * Mathf.Deg2Rad;
        // The turn puts the hand 5 cm off the axis: 0 degrees gives (0.05, 0, 0) and 90 degrees
        // gives about (0, 0.05, 0).
        Vector3 turn = new Vector3((float)Math.Cos(rad) * 0.05f, (float)Math.Sin(rad) * 0.05f, 0f);
        // At least one frame always runs, and MoveTowards reaches z exactly once it is within 1
        // cm, so the loop ends; a move from 0 to -0.1 takes ten frames.
        do
        {
            m_handZ = Mathf.MoveTowards(m_handZ, z, 0.01f);
            RightHand.Input.Pos = Rifle.transform.position + s_handleStart + turn + new Vector3(0f, 0f, m_handZ);
            Host.Step(1);
        }
        while (m_handZ != z);
    }

    public void Grab()
    {
        HandAt(0f, 0f);
        Handle.BeginInteraction(RightHand);
    }

    public static void Run()
    {
        Console.WriteLine("== G41MauserHandle: two manual cycles, then the bolt catch on an empty rifle");
        MauserRig rig = Build(2);
        rig.Grab();
        // Build(2) loads two rounds, so two full open, back, forward and close cycles run, and the
        // third stops after drawing back, leaving the handle at the rear.
        for (int cycle = 1; cycle <= 3; cycle++)
        {
            rig.Work("open", 90f, 0f);
            rig.Work("draw back", 90f, -0.1f);
            if (cycle == 3) break;
            rig.Work("push forward", 90f, 0f);
            rig.Work("close", 0f, 0f);
        }
        rig.Work("push forward", 90f, 0f);
        // The release button is poked while the handle is forward, and the hand then draws the
        // handle to -0.05, the lock point.
        rig.ReleaseButton.Poke(rig.RightHand);
        rig.Work("poke the release", 90f, -0.05f);
        rig.Work("push forward", 90f, 0f);
        rig.Work("close", 0f, 0f);
        // One more frame runs after the hand lets go, so the printed ReciprocatesOnShot is read
        // after a frame without the handle held.
        rig.Handle.EndInteraction(rig.RightHand);
        Host.Step(1);
        Console.WriteLine("let go: semi-auto " + rig.Rifle.ReciprocatesOnShot);
        UnityEngine.Object.Destroy(rig.Rifle.gameObject);
        UnityEngine.Object.Destroy(rig.LeftHand.gameObject);
        UnityEngine.Object.Destroy(rig.RightHand.gameObject);
    }

    private void Work(string what, float degrees, float z)
    {
        HandAt(degrees, z);
        Console.WriteLine(what + ": handle " + HandleAngle.ToString("0") + " deg at Z " + HandleZ.ToString("0.000") + ", chambered " + Rifle.Chamber.IsFull
            + ", magazine " + Magazine.m_numRounds + ", catch " + (Handle.IsBoltCatchLocked() ? "locked" : "free") + ", semi-auto " + Rifle.ReciprocatesOnShot);
    }
}
