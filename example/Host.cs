/*
 * Sets up rig objects, runs frames at a fixed step, and reads or writes instance fields by name,
 * private ones too, so the host can move what physics would.
 */
using System.Reflection;
using FistVR;
using UnityEngine;

/// <summary>
/// The host's small tools: objects placed under a parent, hands, frames, and the private fields
/// that the game's physics would move.
/// </summary>
public static class Host
{
    /// <summary>
    /// Seconds per frame that Step hands to Frame.Step, so Step(10) advances 0.2 s.
    /// </summary>
    public const float Dt = 0.02f;

    public static GameObject Child(Transform parent, string name, Vector3 localPos)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = localPos;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }

    public static FVRViveHand Hand(string name)
    {
        return new GameObject(name).AddComponent<FVRViveHand>();
    }

    public static void Step(int frames)
    {
        for (int i = 0; i < frames; i++) Frame.Step(Dt);
    }

    public static T Get<T>(object target, string field)
    {
        return (T)Find(target, field).GetValue(target);
    }

    public static void Set(object target, string field, object value)
    {
        Find(target, field).SetValue(target, value);
    }

    private static FieldInfo Find(object target, string field)
    {
        // Private fields declared on a base type are not found; an unknown name gives null, and
        // Get or Set then throws.
        return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }
}
