// Stand-in for Unity: objects, game objects, components, behaviours and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => base.GetHashCode();

        public static T FindObjectOfType<T>() where T : Object => FindAnyObjectByType<T>();

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (GameObject go in StandIn.objects)
                if (go.live)
                    foreach (Component c in go.components)
                        if (c is T found) return found;
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        // Copies the original's GameObject with its children; the copy keeps the local position, rotation
        // and scale under the parent.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copies = new Dictionary<Object, Object>();
            GameObject copy = StandIn.Copy(source, copies);
            copy.name = source.name + "(Clone)";
            copy.transform.Link(parent);
            foreach (Object o in copies.Values)
                if (o is MonoBehaviour b) StandIn.Awaken(b);
            return (T)copies[original];
        }

        // Done at the end of the frame, or once the delay has passed.
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is not null) StandIn.destroys.Add((obj, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // Unity keeps only root objects this way and warns for others; here any GameObject is
            // marked kept, child or not.
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.kept = true;
        }
    }

    public enum PrimitiveType { Quad }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset, kept;
        internal bool live => !destroyed && !asset;

        public int layer;
        /// <summary>
        /// Any tag string is taken here; Unity throws when a tag that is not defined in the project
        /// is assigned.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        // A RectTransform among the types takes the Transform's place.
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            StandIn.objects.Add(this);
            Add(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
            foreach (Type type in components)
                if (type != typeof(RectTransform)) StandIn.Awaken(Add(type));
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component => (T)StandIn.Awaken(Add(typeof(T)));

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T found) return found;
            return default;
        }

        /// <summary>
        /// Only an exact name matches here; Unity's Find also takes a hierarchy path with slashes.
        /// </summary>
        public static GameObject Find(string name) => StandIn.objects.Find(go => go.live && go.name == name);

        // A 1x1 quad in its local XY plane, facing -z.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Unity also gives the quad a MeshFilter with its mesh; here only the renderer and
            // collider are added.
            var quad = new GameObject(type.ToString());
            quad.AddComponent<MeshRenderer>();
            quad.AddComponent<MeshCollider>();
            return quad;
        }

        internal Component Add(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) StandIn.behaviours.Add(b);
            if (c is Collider collider) StandIn.colliders.Add(collider);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        internal bool live => !destroyed && gameObject.live;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class Behaviour : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        // Runs the routine at once up to its first yield.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutine.Advance();
            StandIn.coroutines.Add(coroutine);
            return coroutine;
        }

        public static void print(object message) => Debug.Log(message);
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal float resumeAt;
        internal int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal void Advance()
        {
            frame = StandIn.frame;
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                done = true;
                Debug.Log(e);
            }
            if (!done) resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
