// Stand-in for the host game's FistVR API, not the game's code: the scene's shot event, sounds,
// firearms, chambers, magazines and rounds. Sounds, spawned and ejected rounds each print a line.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FistVR
{
    public static class GM
    {
        public static FVRSceneSettings CurrentSceneSettings { get; } = new FVRSceneSettings();
    }

    public delegate void ShotFired(FVRFireArm firearm);

    public class FVRSceneSettings
    {
        public event ShotFired ShotFiredEvent;

        /// <summary>
        /// Called by a firearm that fires; tells every listener which one it was.
        /// </summary>
        public void OnShotFired(FVRFireArm firearm)
        {
            if (ShotFiredEvent != null) ShotFiredEvent(firearm);
        }
    }

    public class AudioEvent
    {
        public List<AudioClip> Clips = new List<AudioClip>();

        public override string ToString() { return string.Join(", ", Clips.Select(c => c.name)); }
    }

    public static class SM
    {
        public static void PlayGenericSound(AudioEvent clipSet, Vector3 pos)
        {
            Console.WriteLine("sound: " + clipSet);
        }
    }

    public enum FirearmAudioEventType { HandleUp, HandleDown, HandleBack, HandleBackEmpty, HandleForward, HandleForwardEmpty, BoltRelease, BreachClose }

    public enum FireArmMagazineType { TypeA, TypeB }

    public enum FireArmRoundType { TypeA, TypeB }

    public class FVRFireArmRecoilProfile { }

    public class FVRFirearmAudioSet { }

    public class FVRFireArm : FVRPhysicalObject
    {
        public FVRFireArmMagazine Magazine;
        public Transform MagazineMountPos;
        public Transform MagazineEjectPos;
        public FireArmMagazineType MagazineType;
        public FireArmRoundType RoundType;
        public FVRFireArmRecoilProfile RecoilProfile;
        public FVRFireArmRecoilProfile RecoilProfileStocked;
        public FVRFirearmAudioSet AudioClipSet;

        public void PlayAudioEvent(FirearmAudioEventType eType, float pitchMod)
        {
            Console.WriteLine(name + " sound: " + eType);
        }

        public void PlayAudioAsHandling(AudioEvent clipSet, Vector3 pos)
        {
            Console.WriteLine(name + " handling sound: " + clipSet);
        }

        public void SetAnimatedComponent(Transform t, Vector3 val, InterpStyle interp)
        {
            if (interp == InterpStyle.Translate) t.localPosition = val;
            else t.localEulerAngles = val;
        }
    }

    public class FVRFireArmRound : FVRPhysicalObject { }

    public class FVRFireArmClip : FVRPhysicalObject { }

    public class FVRFireArmChamber : MonoBehaviour
    {
        private FVRFireArmRound m_round;

        /// <summary>
        /// Set when the round in it has fired.
        /// </summary>
        public bool IsSpent;

        public bool IsFull { get { return m_round != null; } }

        public void SetRound(FVRFireArmRound round, bool animate)
        {
            m_round = round;
            IsSpent = false;
            round.transform.SetParent(transform);
            round.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Empties the chamber and leaves its round at pos, free of the gun.
        /// </summary>
        public FVRFireArmRound EjectRound(Vector3 pos, Vector3 vel, Vector3 angVel, bool ignoreSpent)
        {
            FVRFireArmRound round = m_round;
            if (round == null) return null;
            m_round = null;
            round.transform.SetParent(null);
            round.transform.position = pos;
            Console.WriteLine(name + " ejects a " + (IsSpent ? "spent" : "live") + " round");
            IsSpent = false;
            return round;
        }
    }

    public class FVRFireArmMagazine : FVRPhysicalObject
    {
        public int m_numRounds;
        public FireArmMagazineType MagazineType;
        public Transform RoundEjectionPos;
        public bool UsesVizInterp;
        public Transform Viz;

        public bool HasARound() { return m_numRounds > 0; }

        /// <summary>
        /// Takes the top round out as a new round object, or gives null when empty.
        /// </summary>
        public GameObject RemoveRound(bool b)
        {
            if (m_numRounds <= 0) return null;
            m_numRounds--;
            GameObject round = new GameObject("Round");
            round.AddComponent<FVRFireArmRound>();
            round.transform.position = (RoundEjectionPos != null ? RoundEjectionPos : transform).position;
            Console.WriteLine(name + " gives a round, " + m_numRounds + " left");
            return round;
        }
    }

    public class FVRFireArmReloadTriggerWell : MonoBehaviour
    {
        public bool UsesTypeOverride;
        public FireArmMagazineType TypeOverride;
    }

    public class FVRFireArmReloadTriggerMag : MonoBehaviour
    {
        public FVRFireArmMagazine Magazine;
    }
}
