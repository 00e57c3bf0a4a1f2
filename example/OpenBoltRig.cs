/*
 * Builds an open-bolt receiver with an AdvanceOpenBoltSafety, then runs two scripted passes that
 * move the bolt and put the main selector and then the secondary switch on Safe. After each frame
 * it prints the bolt Z, trigger, firing pin, sear and the rear stop's name. MoveBolt and the BoltZ
 * and FiringPin properties reach private bolt fields by name through Host, so they depend on those
 * field names.
 */
using System;
using FistVR;
using UnityEngine;

/// <summary>
/// An open-bolt receiver with the safety component: a bolt with forward, lock and rear points, a
/// safety-lock point between lock and forward, modes Safe and FullAuto, and one secondary switch.
/// </summary>
public class OpenBoltRig
{
    public OpenBoltReceiver Receiver;
    public OpenBoltReceiverBolt Bolt;
    public AdvanceOpenBoltSafety Safety;
    public OpenBoltSecondarySelectorSwitch Switch;
    public Transform RearPoint;

    public static OpenBoltRig Build(bool withSafetyLock)
    {
        OpenBoltRig rig = new OpenBoltRig();
        GameObject gun = new GameObject("OpenBoltGun");
        gun.SetActive(false);
        rig.Receiver = gun.AddComponent<OpenBoltReceiver>();
        // Index 0 is Safe and index 1 is FullAuto, and the receiver starts on FullAuto.
        rig.Receiver.FireSelector_Modes = new[] { Mode(OpenBoltReceiver.FireSelectorModeType.Safe), Mode(OpenBoltReceiver.FireSelectorModeType.FullAuto) };
        rig.Receiver.FireSelectorModeIndex = 1;
        rig.Safety = gun.AddComponent<AdvanceOpenBoltSafety>();
        rig.Safety.BoltHitSafetyAudio = new AudioEvent { Clips = { new AudioClip("BoltHitSafety") } };
        // Without the safety lock this point stays unset; with it, the point sits at -0.03,
        // between forward at 0 and the lock point at -0.08.
        if (withSafetyLock) rig.Safety.Point_Bolt_SafetyLock = Host.Child(gun.transform, "Point_Bolt_SafetyLock", new Vector3(0f, 0f, -0.03f)).transform;
        rig.Bolt = Host.Child(gun.transform, "Bolt", Vector3.zero).AddComponent<OpenBoltReceiverBolt>();
        rig.Bolt.Point_Bolt_Forward = Host.Child(gun.transform, "Point_Bolt_Forward", Vector3.zero).transform;
        rig.Bolt.Point_Bolt_LockPoint = Host.Child(gun.transform, "Point_Bolt_LockPoint", new Vector3(0f, 0f, -0.08f)).transform;
        rig.RearPoint = rig.Bolt.Point_Bolt_Rear = Host.Child(gun.transform, "Point_Bolt_Rear", new Vector3(0f, 0f, -0.12f)).transform;
        rig.Switch = Host.Child(gun.transform, "SecondarySelector", new Vector3(0.01f, 0f, 0f)).AddComponent<OpenBoltSecondarySelectorSwitch>();
        // The switch's order is the reverse of the receiver's: index 0 is FullAuto and index 1 is
        // Safe.
        rig.Switch.Modes = new[] { Mode(OpenBoltReceiver.FireSelectorModeType.FullAuto), Mode(OpenBoltReceiver.FireSelectorModeType.Safe) };
        gun.SetActive(true);
        return rig;
    }

    private static OpenBoltReceiver.FireSelectorMode Mode(OpenBoltReceiver.FireSelectorModeType type)
    {
        return new OpenBoltReceiver.FireSelectorMode { ModeType = type };
    }

    /// <summary>
    /// Moves the bolt as the game's bolt physics would: its Z and its transform together.
    /// </summary>
    public void MoveBolt(float z)
    {
        // The private Z and the transform are set together, so the bolt's state and its position
        // agree.
        Host.Set(Bolt, "m_boltZ_current", z);
        Bolt.transform.localPosition = new Vector3(0f, 0f, z);
    }

    public float BoltZ { get { return Host.Get<float>(Bolt, "m_boltZ_current"); } }

    public bool FiringPin { get { return Host.Get<bool>(Bolt, "m_doesFiringPinStrikeOnArrivalAtFore"); } }

    public static void Run()
    {
        Console.WriteLine("== AdvanceOpenBoltSafety: Safe with the bolt forward, then with it locked back");
        OpenBoltRig rig = Build(true);
        Host.Step(1);
        rig.Receiver.FireSelectorModeIndex = 0;
        Host.Step(1);
        rig.Print("Safe, bolt forward");
        // -0.1 lies behind the lock point at -0.08 but short of the rear at -0.12.
        rig.MoveBolt(-0.1f);
        Host.Step(1);
        rig.Print("host pulls the bolt to -0.100");
        rig.Receiver.FireSelectorModeIndex = 1;
        Host.Step(1);
        rig.Print("FullAuto again");

        // The second pass starts with the bolt at the lock point and its state set to Locked
        // before the switch goes to Safe.
        rig.MoveBolt(-0.08f);
        rig.Bolt.CurPos = OpenBoltReceiverBolt.BoltPos.Locked;
        rig.Switch.CurModeIndex = 1;
        Host.Step(1);
        rig.Print("bolt locked back, secondary switch to Safe");
        rig.MoveBolt(0f);
        Host.Step(1);
        rig.Print("host pushes the bolt to 0.000");
        // The sear is cleared by hand before the switch goes back to FullAuto.
        rig.Receiver.IsSeerEngaged = false;
        rig.Switch.CurModeIndex = 0;
        Host.Step(1);
        rig.Print("Safe left");
        UnityEngine.Object.Destroy(rig.Receiver.gameObject);
    }

    private void Print(string when)
    {
        // The rear stop's name shows which transform Point_Bolt_Rear refers to at each step.
        Console.WriteLine(when + ": bolt Z " + BoltZ.ToString("0.000") + ", trigger " + Receiver.HasTriggerButton + ", firing pin " + FiringPin
            + ", sear " + Receiver.IsSeerEngaged + ", rear stop " + Bolt.Point_Bolt_Rear.name);
    }
}
