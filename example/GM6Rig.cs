/*
 * Builds a scene rifle whose game-driven ClosedBolt is hidden while GM6_MainControl gets a
 * separate visible bolt and barrel, then scripts one shot, a barrel pull and a release. BoltFrame
 * stands in for the game's bolt physics: it moves the hidden bolt's Z and sets its CurPos band
 * before each Host.Step. PullTo calls BoltFrame on every frame, so the hidden bolt keeps moving
 * while the hand drags the barrel grab. Fire only sets the running-back flag that BoltFrame reads
 * and clears, and Build must come first because every other method reads the references it fills.
 */
using System;
using FistVR;
using UnityEngine;

/// <summary>
/// A rifle carrying the GM6 controller: the hidden ClosedBolt that the game drives, the visible
/// bolt and barrel with their forward, locking and rear points, a barrel grab with its two anchors,
/// and a release button with its mesh.
/// </summary>
public class GM6Rig
{
    public ClosedBoltWeapon Rifle;
    public ClosedBolt HiddenBolt;
    public GM6_MainControl Control;
    public GM6_BarrelGrab Grab;
    public GM6_BarrelRelease Release;
    public Transform Barrel;
    public Transform Bolt;
    public FVRViveHand Hand;

    /// <summary>
    /// Set by Fire and cleared by BoltFrame when the bolt reaches the rear or is locked; while it
    /// is true BoltFrame steps the hidden bolt rearward, otherwise forward.
    /// </summary>
    private bool m_boltRunningBack;

    public static GM6Rig Build()
    {
        GM6Rig rig = new GM6Rig();
        GameObject rifle = new GameObject("GM6");
        // The rifle stays inactive while every reference below is assigned and is activated only
        // at the end of Build, once the wiring is complete.
        rifle.SetActive(false);
        Transform t = rifle.transform;
        rig.Rifle = rifle.AddComponent<ClosedBoltWeapon>();
        rig.HiddenBolt = Host.Child(t, "HiddenBolt", Vector3.zero).AddComponent<ClosedBolt>();
        rig.HiddenBolt.Point_Bolt_Forward = Host.Child(t, "Point_Bolt_Forward", Vector3.zero).transform;
        rig.HiddenBolt.Point_Bolt_Rear = Host.Child(t, "Point_Bolt_Rear", new Vector3(0f, 0f, -0.12f)).transform;
        rig.Rifle.Bolt = rig.HiddenBolt;

        rig.Control = rifle.AddComponent<GM6_MainControl>();
        rig.Control.OriginalBolt = rig.HiddenBolt;
        rig.Control.Weapon = rig.Rifle;
        rig.Bolt = rig.Control.NewBolt = Host.Child(t, "Bolt", Vector3.zero).transform;
        rig.Control.NewBoltForwardPos = Host.Child(t, "BoltForward", Vector3.zero).transform;
        // The visible bolt's locking point at -0.06 is the middle of its 0 to -0.12 travel, the
        // same Z that BoltFrame maps to the Locked band.
        rig.Control.NewBoltLockingPos = Host.Child(t, "BoltLocking", new Vector3(0f, 0f, -0.06f)).transform;
        rig.Control.NewBoltRearwardPos = Host.Child(t, "BoltRearward", new Vector3(0f, 0f, -0.12f)).transform;
        rig.Barrel = rig.Control.Barrel = Host.Child(t, "Barrel", new Vector3(0f, 0f, 0.3f)).transform;
        rig.Control.BarrelForwardPos = Host.Child(t, "BarrelForward", new Vector3(0f, 0f, 0.3f)).transform;
        rig.Control.BarrelLockingPos = Host.Child(t, "BarrelLocking", new Vector3(0f, 0f, 0.25f)).transform;
        rig.Control.BarrelRearwardPos = Host.Child(t, "BarrelRearward", new Vector3(0f, 0f, 0.1f)).transform;
        rig.Control.AudioBarrelHitForward = new AudioEvent { Clips = { new AudioClip("BarrelHitForward") } };
        rig.Control.AudioStorageLatchEngage = new AudioEvent { Clips = { new AudioClip("StorageLatch") } };
        rig.Control.AudioStorageRelease = new AudioEvent { Clips = { new AudioClip("StorageRelease") } };

        rig.Grab = Host.Child(t, "BarrelGrab", new Vector3(0f, 0f, 0.3f)).AddComponent<GM6_BarrelGrab>();
        rig.Grab.Controller = rig.Control;
        rig.Grab.PointGrabForward = Host.Child(t, "PointGrabForward", new Vector3(0f, 0f, 0.35f)).transform;
        rig.Grab.PointGrabRear = Host.Child(t, "PointGrabRear", new Vector3(0f, 0f, 0.15f)).transform;
        rig.Release = Host.Child(t, "BarrelRelease", new Vector3(0f, -0.03f, 0.05f)).AddComponent<GM6_BarrelRelease>();
        rig.Release.Controller = rig.Control;
        rig.Release.ButtonMesh = Host.Child(rig.Release.transform, "ButtonMesh", Vector3.zero).transform;
        rig.Release.PressedLocalPos = new Vector3(0f, 0.003f, 0f);
        rifle.SetActive(true);
        rig.Hand = Host.Hand("LeftHand");
        return rig;
    }

    public void Fire()
    {
        m_boltRunningBack = true;
    }

    /// <summary>
    /// Runs a frame with the hidden bolt moved as the game's bolt would: after a shot it runs back
    /// 3 cm a frame to the rear, then forward again; a locked bolt stays where it is caught.
    /// </summary>
    public void BoltFrame()
    {
        ClosedBolt bolt = HiddenBolt;
        // A locked bolt is not moved and stops running back, and a bolt whose handle is held is
        // not moved here; otherwise it steps 3 cm toward the rear or the front, clamped to the 0
        // to -0.12 travel.
        if (bolt.IsBoltLocked()) m_boltRunningBack = false;
        else if (!bolt.m_isHandleHeld) bolt.m_boltZ_current = Mathf.Clamp(bolt.m_boltZ_current + (m_boltRunningBack ? -0.03f : 0.03f), -0.12f, 0f);
        // The clamp makes the rear end exactly -0.12 however the 3 cm steps add up, so this test
        // holds there and turns the bolt forward; from 0 it runs back over about four frames, then
        // returns.
        if (bolt.m_boltZ_current <= -0.12f) m_boltRunningBack = false;
        float z = bolt.m_boltZ_current;
        // Each Z gets a band: within about 1 mm of 0 is Forward, within about 1 mm of -0.06 is
        // Locked, -0.119 or less is Rear, and the gaps between are the ToMid and ToRear states;
        // for example, -0.03 gives ForwardToMid and -0.09 gives LockedToRear.
        bolt.CurPos = z > -0.001f ? ClosedBolt.BoltPos.Forward : z > -0.059f ? ClosedBolt.BoltPos.ForwardToMid : z > -0.061f ? ClosedBolt.BoltPos.Locked
            : z > -0.119f ? ClosedBolt.BoltPos.LockedToRear : ClosedBolt.BoltPos.Rear;
        Host.Step(1);
    }

    /// <summary>
    /// Moves the grabbing hand along the barrel to the given Z of the rifle, 5 cm a frame.
    /// </summary>
    public void PullTo(float z)
    {
        Vector3 target = Rifle.transform.position + new Vector3(0f, 0f, z);
        // The do-while always runs at least one frame, and MoveTowards lands exactly on the target
        // once it is within 5 cm, so the equality test ends the loop; starting at the forward grab
        // point at 0.35, reaching 0.25 takes two frames and 0.15 two more.
        do
        {
            Hand.Input.Pos = Vector3.MoveTowards(Hand.Input.Pos, target, 0.05f);
            BoltFrame();
        }
        while (Hand.Input.Pos != target);
    }

    public void Print(string when)
    {
        Console.WriteLine(when + ": " + Control.CurrentState + ", barrel Z " + Barrel.localPosition.z.ToString("0.000") + ", bolt Z "
            + Bolt.localPosition.z.ToString("0.000") + ", hidden bolt " + HiddenBolt.m_boltZ_current.ToString("0.000") + (HiddenBolt.IsBoltLocked() ? " locked" : "")
            + ", size " + Rifle.Size);
    }

    public static void Run()
    {
        Console.WriteLine("== GM6: one shot's cycle, a pull into storage, a release");
        GM6Rig rig = Build();
        rig.BoltFrame();
        rig.Fire();
        for (int i = 1; i <= 6; i++)
        {
            rig.BoltFrame();
            rig.Print("shot, frame " + i);
        }
        // The hand is put on the forward grab point before the grab begins, so PullTo starts its
        // moves from there.
        rig.Hand.Input.Pos = rig.Grab.PointGrabForward.position;
        rig.Grab.BeginInteraction(rig.Hand);
        rig.PullTo(0.25f);
        rig.Print("barrel pulled half way");
        rig.PullTo(0.15f);
        rig.Print("barrel pulled to the rear");
        rig.Release.SimpleInteraction(rig.Hand);
        for (int i = 1; i <= 5; i++)
        {
            rig.BoltFrame();
            rig.Print("released, frame " + i);
        }
        UnityEngine.Object.Destroy(rig.Rifle.gameObject);
        UnityEngine.Object.Destroy(rig.Hand.gameObject);
    }
}
