using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Catches what the stand-ins print, so a test can count sounds and events, and leaves no live
/// object behind.
/// </summary>
public abstract class RigTest : IDisposable
{
    private readonly TextWriter m_console = Console.Out;
    private StringWriter m_out = new StringWriter();

    protected RigTest()
    {
        Console.SetOut(m_out);
    }

    /// <summary>
    /// How many printed lines since the last Forget end with the given text.
    /// </summary>
    protected int Said(string ending)
    {
        return m_out.ToString().Split('\n').Count(line => line.TrimEnd().EndsWith(ending));
    }

    protected void Forget()
    {
        m_out = new StringWriter();
        Console.SetOut(m_out);
    }

    public void Dispose()
    {
        foreach (GameObject go in GameObject.s_live.ToArray()) UnityEngine.Object.Destroy(go);
        Console.SetOut(m_console);
        Assert.Empty(GameObject.s_live);
    }
}
