/*
 * Builds a handgun with an AutoloadedPistol and a magazine, then prints it as it appears and
 * during a burst fired with the trigger held. It then lets an empty copy with AutoDeleteWhenEmpty
 * run until it is gone. Print reads the private hammer field by name through Host, alongside the
 * public chamber, selector, safety and trigger values.
 */
using System;
using FistVR;
using UnityEngine;

/// <summary>
/// A handgun carrying AutoloadedPistol: chamber, slide, a magazine of a few rounds, a safety and
/// the modes Safe, Single, Burst of 3 and FullAuto; and the hand that may hold it.
/// </summary>
public class PistolRig
{
    public Handgun Gun;
    public AutoloadedPistol Autoload;
    public FVRFireArmMagazine Magazine;
    public FVRViveHand Hand;

    /// <summary>
    /// Indices into FireSelectorModes, in the order Build lists them.
    /// </summary>
    public const int Safe = 0, Single = 1, Burst = 2, FullAuto = 3;

    public static PistolRig Build(int rounds)
    {
        PistolRig rig = new PistolRig();
        GameObject gun = new GameObject("Pistol");
        gun.SetActive(false);
        rig.Gun = gun.AddComponent<Handgun>();
        rig.Gun.FireSelectorModes = new[]
        {
            Mode(Handgun.FireSelectorModeType.Safe), Mode(Handgun.FireSelectorModeType.Single),
            Mode(Handgun.FireSelectorModeType.Burst), Mode(Handgun.FireSelectorModeType.FullAuto)
        };
        rig.Gun.SetFireSelectorByIndex(Single);
        rig.Gun.HasSafety = true;
        rig.Gun.Chamber = Host.Child(gun.transform, "Chamber", new Vector3(0f, 0.02f, 0.03f)).AddComponent<FVRFireArmChamber>();
        rig.Gun.Slide = Host.Child(gun.transform, "Slide", new Vector3(0f, 0.03f, 0f)).AddComponent<HandgunSlide>();
        rig.Magazine = Host.Child(gun.transform, "Magazine", new Vector3(0f, -0.06f, -0.01f)).AddComponent<FVRFireArmMagazine>();
        rig.Magazine.m_numRounds = rounds;
        rig.Gun.Magazine = rig.Magazine;
        rig.Autoload = gun.AddComponent<AutoloadedPistol>();
        rig.Autoload.AudEvent_Chamber = new AudioEvent { Clips = { new AudioClip("ChamberRound") } };
        gun.SetActive(true);
        rig.Hand = Host.Hand("RightHand");
        return rig;
    }

    private static Handgun.FireSelectorMode Mode(Handgun.FireSelectorModeType type)
    {
        // Every mode gets a BurstAmount of 3, though only the Burst entry is a burst.
        return new Handgun.FireSelectorMode { ModeType = type, BurstAmount = 3 };
    }

    /// <summary>
    /// Spawned and autoloaded, held with the trigger let up once, safety off, on the given mode.
    /// </summary>
    public static PistolRig Ready(int rounds, int mode)
    {
        PistolRig rig = Build(rounds);
        // Ready repeats the start of Run's first pass: two frames unheld, the grab, one held
        // frame, then safety off and the mode set.
        Host.Step(2);
        rig.Gun.BeginInteraction(rig.Hand);
        Host.Step(1);
        rig.Gun.SetSafetyState(false);
        rig.Gun.SetFireSelectorByIndex(mode);
        return rig;
    }

    public bool HammerCocked { get { return Host.Get<bool>(Gun, "m_isHammerCocked"); } }

    public static void Run()
    {
        Console.WriteLine("== AutoloadedPistol: spawn, one latched burst, auto-delete");
        PistolRig rig = Build(4);
        Host.Step(1);
        rig.Print("appeared");
        Host.Step(1);
        rig.Print("a frame later");

        rig.Gun.BeginInteraction(rig.Hand);
        Host.Step(1);
        rig.Gun.SetSafetyState(false);
        rig.Gun.SetFireSelectorByIndex(Burst);
        // The trigger stays fully pulled for all four frames, so with four rounds the printout
        // follows the burst frame by frame.
        rig.Hand.Input.TriggerFloat = 1f;
        for (int i = 1; i <= 4; i++)
        {
            Host.Step(1);
            rig.Print("Burst, trigger held, frame " + i);
        }
        UnityEngine.Object.Destroy(rig.Gun.gameObject);
        UnityEngine.Object.Destroy(rig.Hand.gameObject);

        PistolRig empty = Build(0);
        empty.Autoload.AutoDeleteWhenEmpty = true;
        empty.Autoload.AutoDeleteDelay = 0.1f;
        // A destroyed Unity object compares equal to null, so this loop runs frames until the
        // empty pistol has removed itself; the last line printed is the one that reports the
        // deletion.
        for (int i = 1; empty.Gun != null; i++)
        {
            Host.Step(1);
            Console.WriteLine("empty pistol, frame " + i + ": " + (empty.Gun != null ? "still here" : "deleted itself"));
        }
        // Only the hand is left to destroy, because the gun is already gone.
        UnityEngine.Object.Destroy(empty.Hand.gameObject);
    }

    private void Print(string when)
    {
        Console.WriteLine(when + ": chambered " + Gun.Chamber.IsFull + ", magazine " + Magazine.m_numRounds + ", hammer cocked " + HammerCocked
            + ", selector " + Gun.FireSelectorModeIndex + ", safety " + Gun.IsSafetyEngaged + ", break threshold " + Gun.TriggerBreakThreshold);
    }
}
