/*
 * Kicks chosen child parts to a rotation or offset whenever the parent firearm fires, then eases
 * them back. Awake subscribes to the scene's shot event, and Start finds the owning firearm and
 * sets each part to its rest value. OnShotFired filters events to that firearm and sets each
 * part's fraction, and Update decays that fraction toward zero while ApplyToPart writes it to one
 * axis.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FistVR;

public class PartRecoilImpulse : MonoBehaviour
{
    [Serializable]
    public class RecoilPart
    {
        public Transform Piece;
        public ImpulseMode Mode = ImpulseMode.Rotation;
        public ImpulseAxis Axis = ImpulseAxis.X;
        public Vector2 Range = new Vector2(0, 45);
        public float ReturnSpeed = 5;
        public float ImpulseStrength = 1;

        [NonSerialized]
        public float CurrentLerp = 0;
    }

    public enum ImpulseAxis { X, Y, Z }
    public enum ImpulseMode { Rotation, Translation }

    private FVRFireArm m_firearm;

    [Header("Parts")]
    public List<RecoilPart> Parts = new List<RecoilPart>();

    private void Awake()
    {
        GM.CurrentSceneSettings.ShotFiredEvent += OnShotFired;
    }

    private void OnDestroy()
    {
        if (GM.CurrentSceneSettings != null) GM.CurrentSceneSettings.ShotFiredEvent -= OnShotFired;
    }

    private void Start()
    {
        m_firearm = GetComponentInParent<FVRFireArm>();
        if (m_firearm == null) Debug.LogWarning("[PartRecoilImpulse] No FVRFireArm found in parent hierarchy.", this);

        // Sync initial state visually
        for (int i = 0; i < Parts.Count; i++) ApplyToPart(Parts[i]);
    }

    private void OnShotFired(FVRFireArm firearm)
    {
        // Compares against the firearm found in Start, so shots from other firearms in the scene
        // are ignored.
        if (firearm != m_firearm) return;

        for (int i = 0; i < Parts.Count; i++)
        {
            // Strength is clamped, so 1.5 acts as 1 and 0.5 kicks halfway. A later shot restarts
            // the kick from this value.
            Parts[i].CurrentLerp = Mathf.Clamp01(Parts[i].ImpulseStrength);
            ApplyToPart(Parts[i]);
        }
    }

    private void Update()
    {
        for (int i = 0; i < Parts.Count; i++)
        {
            RecoilPart part = Parts[i];
            if (part.CurrentLerp > 0)
            {
                // Decays at ReturnSpeed per second. From 1 at speed 5, the part is back at Range.x
                // after 0.2 s, and the final apply lands exactly on 0.
                part.CurrentLerp = Mathf.MoveTowards(part.CurrentLerp, 0, Time.deltaTime * part.ReturnSpeed);
                ApplyToPart(part);
            }
        }
    }

    private void ApplyToPart(RecoilPart part)
    {
        if (part.Piece == null) return;

        float val = Mathf.Lerp(part.Range.x, part.Range.y, part.CurrentLerp);

        if (part.Mode == ImpulseMode.Rotation)
        {
            // Only the chosen axis is overwritten; the other components keep their current values.
            Vector3 rot = part.Piece.localEulerAngles;
            if (part.Axis == ImpulseAxis.X) rot.x = val;
            else if (part.Axis == ImpulseAxis.Y) rot.y = val;
            else rot.z = val;
            part.Piece.localEulerAngles = rot;
        }
        else
        {
            Vector3 pos = part.Piece.localPosition;
            if (part.Axis == ImpulseAxis.X) pos.x = val;
            else if (part.Axis == ImpulseAxis.Y) pos.y = val;
            else pos.z = val;
            part.Piece.localPosition = pos;
        }
    }
}
