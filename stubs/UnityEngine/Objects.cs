// Stand-in for the Unity engine (UnityEngine), not Unity's code: objects, components and the
// transform hierarchy that src/ builds on. A destroyed object compares equal to null, as in Unity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private string m_name;
        internal bool m_destroyed;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        /// <summary>
        /// Immediate: a GameObject goes with its children and components, and each component that
        /// woke gets OnDestroy once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // Unity defers the destruction to the end of the current frame, so the object still
            // compares unequal to null until then; this stub flags and detaches it at once, so it
            // equals null right after the call.
            obj.m_destroyed = true;
            GameObject go = obj as GameObject;
            if ((object)go == null)
            {
                Component c = (Component)obj;
                c.gameObject.m_components.Remove(c);
                Frame.Forget(c);
                return;
            }
            foreach (Transform child in go.transform.m_children.ToArray()) Destroy(child.gameObject);
            foreach (Component c in go.m_components.ToArray()) Destroy(c);
            go.transform.m_destroyed = true;
            go.transform.SetParent(null);
            GameObject.s_live.Remove(go);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_destroyed;
            bool bNull = (object)b == null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;

        public int layer;
        public Transform transform { get; private set; }
        public bool activeSelf { get { return m_active; } }
        internal bool activeInHierarchy { get { return m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            s_live.Add(this);
        }

        /// <summary>
        /// Turning an object on wakes the components under it that have not woken yet, as a prefab's
        /// components wake once their fields are set.
        /// </summary>
        public void SetActive(bool value)
        {
            // Turning an object off here only clears the flag, whereas Unity also calls OnDisable
            // on the enabled behaviours under it.
            m_active = value;
            if (value) Frame.Wake(this);
        }

        public T GetComponent<T>() { return m_components.OfType<T>().FirstOrDefault(); }

        /// <summary>
        /// Awake runs at once on an active object, later on one that is turned on after.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            m_components.Add(c);
            Frame.Add(c);
            return c;
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in m_components.ToArray()) Frame.Send(c, methodName, value);
        }
    }

    public class Component : Object
    {
        internal bool m_awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }

        /// <summary>
        /// Self first, then children depth first.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.m_components.OfType<T>());
            foreach (Transform child in t.m_children) Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        /// <summary>
        /// Off: no Start or updates. Turning a woken component off calls its OnDisable.
        /// </summary>
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                bool wasOn = m_enabled;
                m_enabled = value;
                // Unity also calls OnEnable when an active component is turned back on; this stub
                // sends only OnDisable and does nothing on the way back on.
                if (wasOn && !value && m_awake) Frame.Send(this, "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;
    }

    public class Collider : Component { }

    public class AudioClip : Object
    {
        public AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public float spatialBlend;
        public bool playOnAwake = true;
        public float pitch = 1f;

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            // Unity plays the clip through the source; this stub only prints a line naming the
            // source, clip and volume, and ignores spatialBlend and pitch.
            System.Console.WriteLine(name + " plays " + clip.name + " at volume " + volumeScale);
        }
    }

    /// <summary>
    /// Position and rotation relative to the parent; no scale.
    /// </summary>
    public class Transform : Component
    {
        private Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value.x, value.y, value.z); } }
        public Transform parent { get { return m_parent; } set { SetParent(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.position + m_parent.rotation * localPosition; }
            set { localPosition = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        /// <summary>
        /// Keeps the world pose.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            if ((object)m_parent != null) m_parent.m_children.Remove(this);
            m_parent = newParent;
            if (newParent != null) newParent.m_children.Add(this);
            position = pos;
            rotation = rot;
        }

        public Vector3 InverseTransformPoint(Vector3 point) { return Quaternion.Inverse(rotation) * (point - position); }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent)
            {
                if (t == other) return true;
            }
            return false;
        }
    }
}
