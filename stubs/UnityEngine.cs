// Stand-in for the Unity engine's object model (namespace UnityEngine), not the engine: scene
// objects, components, messages by name, Instantiate and Destroy, Invoke and coroutines, with only
// the members that the game's scripts call. Host is the stand-in's own entry: the example and the
// tests use it in place of the engine's player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        // A destroyed object counts as null, as in the engine.
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b) { return !a || !b ? !a && !b : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Host.doomed.Add(obj); }

        public static T FindObjectOfType<T>() { return Host.All<T>().FirstOrDefault(); }
        public static Object FindObjectOfType(Type type) { return Host.All<Object>().FirstOrDefault(type.IsInstanceOfType); }

        /// <summary>
        /// Copies the whole hierarchy with its components; fields that point inside it point to the
        /// copies, and lists and arrays are copied.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Unlike Unity, the copy keeps the original's name with no (Clone) suffix, and the
            // rotation argument is ignored.
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copies = new Dictionary<object, object>();
            foreach (var go in source.Tree(true))
            {
                // MemberwiseClone copies private and non-serialized fields as well, whereas
                // Unity's Instantiate copies only serialized fields.
                copies[go] = go.MemberwiseClone();
                foreach (var c in go.components)
                    copies[c] = c.MemberwiseClone();
            }
            foreach (var copy in copies.Values)
                Host.Remap(copy, copies);
            var root = (GameObject)copies[source];
            root.transform.parentTransform = null;
            Host.roots.Add(root);
            root.transform.position = position;
            if (root.activeSelf && Host.awake)
                Host.Toggle(root, true);
            return (T)copies[original];
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        bool active = true;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Host.roots.Add(this);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            var was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy && Host.awake)
                Host.Toggle(this, value);
        }

        /// <summary>
        /// Public list and array fields start empty, as the engine's serializer leaves them.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            foreach (var f in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (f.GetValue(c) == null && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                    f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
            if (c is MonoBehaviour m && Host.awake && activeInHierarchy)
                Host.Wake(m);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray(); }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                foreach (var c in t.gameObject.components.OfType<T>())
                    return c;
            return default(T);
        }

        /// <summary>
        /// The whole name is compared, so a path such as Menus/Main finds nothing here, unlike
        /// Unity.
        /// </summary>
        public static GameObject Find(string name) { return Host.All<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name); }

        public void BroadcastMessage(string methodName, SendMessageOptions options) { Broadcast(methodName, null, false); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Broadcast(methodName, parameter, true); }

        internal void Broadcast(string methodName, object parameter, bool hasParameter)
        {
            foreach (var m in GetComponentsInChildren<MonoBehaviour>())
                Host.Send(m, methodName, parameter, hasParameter);
        }

        /// <summary>
        /// This object and those below it; without includeInactive, only the active ones below.
        /// </summary>
        internal List<GameObject> Tree(bool includeInactive)
        {
            var list = new List<GameObject> { this };
            foreach (var child in transform.children)
                if (includeInactive || child.gameObject.activeSelf)
                    list.AddRange(child.gameObject.Tree(includeInactive));
            return list;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
    }

    /// <summary>
    /// World position follows the parent (the parent's scale and turn are not applied).
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();
        internal Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Vector3 eulerAngles;

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public Vector3 lossyScale
        {
            get { return parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale); }
        }

        /// <summary>
        /// Setting the parent keeps the world position.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                var world = position;
                Detach();
                parentTransform = value;
                if (value == null)
                    Host.roots.Add(gameObject);
                else
                    value.children.Add(this);
                position = world;
            }
        }

        internal void Detach()
        {
            if (parentTransform == null)
                Host.roots.Remove(gameObject);
            else
                parentTransform.children.Remove(this);
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                    return;
                isEnabled = value;
                if (this is MonoBehaviour m && m.awoken && gameObject.activeInHierarchy)
                    Host.Send(m, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0); }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Host.invokes.Add(new Host.Routine { owner = this, method = methodName, due = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke(string methodName) { Host.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }

        public void StartCoroutine(string methodName)
        {
            var routine = new Host.Routine { owner = this, method = methodName, body = (IEnumerator)Host.Send(this, methodName) };
            if (Host.Resume(routine))
                Host.routines.Add(routine);
        }

        public void StopCoroutine(string methodName) { Host.routines.RemoveAll(r => r.owner == this && r.method == methodName); }

        public static void print(object message) { Debug.Log(message); }
    }

    public enum SendMessageOptions { DontRequireReceiver }

    public class HideInInspector : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    /// <summary>
    /// The stand-in's player loop: the host builds a scene, wakes it, steps frames and sends the
    /// application's messages. Each frame: Start for the new, Update, due Invokes and coroutines,
    /// LateUpdate, then the Destroys of that frame.
    /// </summary>
    public static class Host
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public string method;
            public float due, rate;
            public IEnumerator body;
        }

        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static readonly List<Routine> invokes = new List<Routine>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static bool awake;
        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

        /// <summary>
        /// Empties the scene and the clock; what is built next waits for Wake.
        /// </summary>
        public static void Clear()
        {
            foreach (var root in roots.ToList())
                DestroyNow(root);
            invokes.Clear();
            routines.Clear();
            doomed.Clear();
            Input.touches.Clear();
            Time.time = 0;
            Time.timeScale = 1;
            awake = false;
        }

        /// <summary>
        /// Wakes the scene built so far as a whole, so every Awake can find every other object.
        /// </summary>
        public static void Wake()
        {
            awake = true;
            foreach (var root in roots.ToList())
                if (root.activeSelf)
                    Toggle(root, true);
        }

        public static void Step()
        {
            Time.time += Time.deltaTime;
            var live = All<MonoBehaviour>().ToList();
            foreach (var b in live.Where(b => !b.started))
                if (Live(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            foreach (var b in live)
                if (Live(b))
                    Send(b, "Update");
            foreach (var i in invokes.Where(i => i.due <= Time.time).OrderBy(i => i.due).ToList())
                if (invokes.Contains(i) && i.owner)
                {
                    if (i.rate > 0)
                        i.due += i.rate;
                    else
                        invokes.Remove(i);
                    Send(i.owner, i.method);
                }
            foreach (var r in routines.Where(r => r.due <= Time.time).ToList())
                if (routines.Contains(r) && !Resume(r))
                    routines.Remove(r);
            foreach (var b in live)
                if (Live(b))
                    Send(b, "LateUpdate");
            foreach (var o in doomed.ToList())
                DestroyNow(o);
            doomed.Clear();
        }

        /// <summary>
        /// Sends an application message (OnApplicationPause, OnApplicationQuit) to every active script.
        /// </summary>
        public static void SendAll(string methodName, params object[] parameter)
        {
            foreach (var root in roots.ToList())
                if (root.activeSelf)
                    root.Broadcast(methodName, parameter.FirstOrDefault(), parameter.Length > 0);
        }

        static bool Live(MonoBehaviour b) { return b && b.enabled && b.gameObject.activeInHierarchy; }

        internal static IEnumerable<T> All<T>()
        {
            return roots.Where(r => r.activeSelf).ToList().SelectMany(r => r.GetComponentsInChildren<T>());
        }

        /// <summary>
        /// Calls a method by name, private ones too; a receiver whose parameters do not fit is skipped.
        /// </summary>
        internal static object Send(MonoBehaviour target, string methodName, object parameter = null, bool hasParameter = false)
        {
            var key = (target.GetType(), methodName);
            if (!methods.TryGetValue(key, out var found))
            {
                found = new MethodInfo[0];
                for (var t = target.GetType(); t != typeof(MonoBehaviour) && found.Length == 0; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == methodName).ToArray();
                methods[key] = found;
            }
            foreach (var m in found)
            {
                var ps = m.GetParameters();
                if (ps.Length == 0)
                    return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (ps.Length == 1 && hasParameter && (parameter == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(parameter)))
                    return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, new[] { parameter }, null);
            }
            return null;
        }

        internal static void Wake(MonoBehaviour m)
        {
            if (!m.awoken)
            {
                m.awoken = true;
                Send(m, "Awake");
            }
            if (m.enabled)
                Send(m, "OnEnable");
        }

        /// <summary>
        /// An object's active state changed: wake or enable its scripts, or disable them and stop
        /// their coroutines.
        /// </summary>
        internal static void Toggle(GameObject go, bool on)
        {
            foreach (var g in go.Tree(false))
                foreach (var m in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (on && g.activeInHierarchy)
                        Wake(m);
                    else if (!on && m.awoken && m.enabled)
                    {
                        Send(m, "OnDisable");
                        routines.RemoveAll(r => r.owner == m);
                    }
                }
        }

        /// <summary>
        /// Runs a coroutine to its next yield; false when it has ended.
        /// </summary>
        internal static bool Resume(Routine r)
        {
            if (!r.body.MoveNext())
                return false;
            // Any yield other than WaitForSeconds, WaitForEndOfFrame included, resumes at the next
            // Step; Unity resumes WaitForEndOfFrame at the end of the same frame.
            r.due = Time.time + (r.body.Current is WaitForSeconds wait ? wait.seconds : 0);
            return true;
        }

        /// <summary>
        /// No OnDestroy is sent here, unlike Unity. A destroyed component also gets no OnDisable,
        /// while destroying an object still sends OnDisable through SetActive(false).
        /// </summary>
        static void DestroyNow(Object o)
        {
            if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                return;
            }
            var go = (GameObject)o;
            go.SetActive(false);
            go.transform.Detach();
            foreach (var g in go.Tree(true))
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
            }
        }

        /// <summary>
        /// Points a copy's fields at the copies of what they pointed to, and copies its lists.
        /// </summary>
        internal static void Remap(object copy, Dictionary<object, object> copies)
        {
            if (copy is MonoBehaviour m)
                m.awoken = m.started = false;
            for (var t = copy.GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(copy);
                    if (value is IList list)
                    {
                        var newList = value is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(value.GetType(), value);
                        for (var i = 0; i < newList.Count; i++)
                            if (newList[i] != null && copies.TryGetValue(newList[i], out var item))
                                newList[i] = item;
                        f.SetValue(copy, newList);
                    }
                    else if (value != null && copies.TryGetValue(value, out var mapped))
                        f.SetValue(copy, mapped);
                }
        }
    }
}
