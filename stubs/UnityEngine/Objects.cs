// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal bool destroyed;
        readonly int id = ++nextId;
        string m_name = "";

        public virtual string name { get => m_name; set => m_name = value; }
        public int GetInstanceID() => id;
        public override string ToString() => name;
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => id;

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj, float t = 0) => Engine.Destroy(obj, t);
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroy(target);

        public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Engine.Instantiate(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = Engine.Clone(original, parent, true);
            var t = Engine.RootOf(copy).transform;
            t.position = position;
            t.rotation = rotation;
            Engine.AwakenIfLive(Engine.RootOf(copy));
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.LiveObjects().SelectMany(g => g.components).OfType<T>()
            .Concat(Engine.LiveObjects().OfType<T>()).ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            Serializer.Normalize(so);
            return so;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneRecord record;
        bool m_active = true;

        public int layer;
        /// <summary>
        /// Any string can be stored here; Unity accepts only tags defined in the project and throws
        /// when given another.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            record = Engine.CreationScene;
            record?.objects.Add(this);
        }

        internal GameObject(string name, SceneRecord record)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            this.record = record;
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public Scene scene => new Scene(record);
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            var wasActive = activeInHierarchy;
            m_active = value;
            Engine.ActiveChanged(this, wasActive);
        }

        internal void SetActiveRaw(bool value) => m_active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Serializer.Normalize(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Engine.Tree(this).Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal bool awoken, started;
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(routine, this);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
        public static void print(object message) => Debug.Log(message);
    }

    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => m_parent;
            set => SetParent(value, true);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        /// <summary>
        /// Scale is combined by multiplying lossyScale down the hierarchy with rotation ignored, so
        /// a rotated child under a non-uniformly scaled parent lands elsewhere than in Unity, whose
        /// transform matrices carry the resulting skew.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x != 0 ? local.x / s.x : 0, s.y != 0 ? local.y / s.y : 0, s.z != 0 ? local.z / s.z : 0);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            var wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            var rot = rotation;
            m_parent?.children.Remove(this);
            Engine.Reparent(gameObject, p);
            m_parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            Engine.ActiveChanged(gameObject, wasActive);
        }

        public void LookAt(Vector3 worldPosition)
        {
            if (worldPosition != position) rotation = Quaternion.LookRotation(worldPosition - position);
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Rotate(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Rotate(Quaternion.AngleAxis(angle, axis), relativeTo);

        void Rotate(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }
    }
}
