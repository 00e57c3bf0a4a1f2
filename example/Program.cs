/// <summary>
/// The start: builds each component's rig, runs its short scripted use and prints what happens.
/// </summary>
public static class Program
{
    public static void Main()
    {
        RecoilRig.Run();
        OpenBoltRig.Run();
        PistolRig.Run();
        MauserRig.Run();
        GM6Rig.Run();
        MagRig.Run();
        RevolverRig.Run();
    }
}
