// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject): Unity's "fake null", hierarchy look-ups, AddComponent with Awake, Instantiate
// by cloning a hierarchy and its serialized fields, and Destroy with OnDestroy. Not the engine itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    [NonSerialized] internal bool destroyed;
    [NonSerialized] private string objectName = "";
    [NonSerialized] private readonly int instanceId = World.NextId();

    public Object() { World.All.Add(this); }

    public virtual string name { get => objectName; set => objectName = value; }
    public int GetInstanceID() => instanceId;
    public override string ToString() => $"{name} ({GetType().Name})";

    static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);
    public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
    public override int GetHashCode() => instanceId;

    public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, null, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Clone(original, parent, null, null);
    /// <summary>
    /// worldPositionStays is ignored, so the copy keeps its local values under the parent; Unity
    /// does that only when the flag is false.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Cloner.Clone(original, parent, null, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Cloner.Clone(original, null, position, rotation);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Cloner.Clone(original, parent, position, rotation);

    public static void Destroy(Object obj) => World.Destroy(obj);
    public static void Destroy(Object obj, float t)
    {
        if (t <= 0f) World.Destroy(obj);
        else World.DelayedDestroys.Add((World.Time + t, obj));
    }
    public static void DestroyImmediate(Object obj) => World.Destroy(obj);
    public static void DontDestroyOnLoad(Object target)
    {
        if (target is Component c) target = c.gameObject;
        // A child's whole root hierarchy is moved here, while Unity accepts only root objects and
        // warns otherwise.
        if (target is GameObject go) go.transform.root.gameObject.scene = SceneManagement.SceneManager.DontDestroyOnLoadScene;
    }

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
    public static Object[] FindObjectsOfType(Type type) =>
        World.All.Where(o => type.IsInstanceOfType(o) && !o.destroyed && World.IsLiveAndActive(o)).ToArray();
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    /// <summary>
    /// No Awake or OnEnable runs on the new instance, unlike Unity's CreateInstance.
    /// </summary>
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
}

public sealed class GameObject : Object
{
    [NonSerialized] internal readonly List<Component> components = new();
    [NonSerialized] internal bool active = true;
    [NonSerialized] internal bool isAsset = World.BuildingAssets;
    [NonSerialized] internal SceneManagement.Scene scene = SceneManagement.SceneManager.GetActiveScene();

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) { this.name = name; transform = new Transform(); Attach(transform); }
    public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) AddComponent(t); }

    public Transform transform { get; }
    public GameObject gameObject => this;
    /// <summary>
    /// Any string is accepted as a tag, and CompareTag is plain equality, unlike Unity, which
    /// rejects tags not defined in the project.
    /// </summary>
    public string tag { get; set; } = "Untagged";
    public int layer { get; set; }
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public bool CompareTag(string t) => tag == t;

    public void SetActive(bool value)
    {
        if (active == value) return;
        active = value;
        // Deactivating runs nothing here, while Unity calls OnDisable on the object's enabled
        // behaviours.
        if (value) World.AwakeTree(this);
    }

    internal void Attach(Component c) { c.gameObject = this; components.Add(c); }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type)
    {
        // Only the first type of each RequireComponent is added, while Unity also adds the second
        // and third it names.
        foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
        var c = (Component)Activator.CreateInstance(type, true);
        Attach(c);
        if (!isAsset && activeInHierarchy) World.Awake(c);
        return c;
    }

    public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
    public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
    public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        void Walk(GameObject go)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children.ToList()) Walk(child.gameObject);
        }
        Walk(this);
        return found.ToArray();
    }
    /// <summary>
    /// Inactive objects are searched too, while Unity's GetComponentInParent by default returns
    /// components only from active objects.
    /// </summary>
    public T GetComponentInParent<T>()
    {
        for (var t = transform; t != null; t = t.parent)
            if (t.gameObject.GetComponent(typeof(T)) is Component c) return (T)(object)c;
        return default;
    }
}

public class Component : Object
{
    [field: NonSerialized] public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public bool CompareTag(string t) => gameObject.CompareTag(t);
    public Component GetComponent(Type type) => gameObject.GetComponent(type);
    public Component GetComponent(string type) => gameObject.GetComponent(type);
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
}

public class Behaviour : Component
{
    /// <summary>
    /// Setting enabled only stores the flag, with no OnEnable or OnDisable call such as Unity
    /// makes.
    /// </summary>
    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    [NonSerialized] internal bool awakened, started;

    /// <summary>
    /// A coroutine starts here even on an inactive object, which Unity refuses with an error.
    /// </summary>
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (destroyed) throw new NullReferenceException($"The object of type '{GetType().Name}' has been destroyed but you are still trying to access it.");
        var c = new Coroutine(this, routine);
        World.Coroutines.Add(c);
        c.Step();
        return c;
    }
    public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
    public void StopAllCoroutines() { foreach (var c in World.Coroutines.Where(c => c.owner == this)) c.done = true; }
}

/// <summary>Copies objects as Instantiate does: the hierarchy, then each component's serialized fields, with
/// references inside the copy pointed at the copied objects.</summary>
static class Cloner
{
    public static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
    {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<Object, Object>();
        if (original is not GameObject && original is not Component)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }
        var source = original is Component oc ? oc.gameObject : (GameObject)(Object)original;
        bool wasBuilding = World.BuildingAssets;
        World.BuildingAssets = false;
        GameObject root;
        try { root = CloneTree(source, map); }
        finally { World.BuildingAssets = wasBuilding; }
        foreach (var pair in map.ToList()) CopyFields(pair.Key, pair.Value, map);
        root.name = source.name + "(Clone)";
        if (parent != null) root.transform.SetParent(parent, false);
        if (position.HasValue) root.transform.position = position.Value;
        if (rotation.HasValue) root.transform.rotation = rotation.Value;
        World.AwakeTree(root);
        return (T)map[original];
    }

    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
    {
        var go = new GameObject(src.name) { tag = src.tag, layer = src.layer, active = src.active };
        map[src] = go;
        map[src.transform] = go.transform;
        foreach (var c in src.components)
        {
            if (c is Transform || c.destroyed) continue;
            var copy = (Component)Activator.CreateInstance(c.GetType(), true);
            go.Attach(copy);
            map[c] = copy;
        }
        foreach (var child in src.transform.children)
            CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
        return go;
    }

    static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly))
                    yield return f;
    }

    static void CopyFields(object from, object to, Dictionary<Object, Object> map)
    {
        foreach (var f in SerializedFields(from.GetType()))
            if (Serializable(f.FieldType)) f.SetValue(to, CopyValue(f.GetValue(from), map));
    }

    /// <summary>
    /// Any struct counts, even one without [Serializable], which Unity's serializer would skip.
    /// </summary>
    static bool Serializable(Type t) =>
        t.IsPrimitive || t.IsEnum || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
        || typeof(Events.UnityEventBase).IsAssignableFrom(t)
        || (t.IsArray && Serializable(t.GetElementType()))
        || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]))
        || (t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t));

    static object CopyValue(object value, Dictionary<Object, Object> map)
    {
        switch (value)
        {
            case null: return null;
            case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
            case string or ValueType: return value;
            case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
            case Array a:
                var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                return array;
            case IList list:
                var newList = (IList)Activator.CreateInstance(list.GetType());
                foreach (var item in list) newList.Add(CopyValue(item, map));
                return newList;
            default:
                var copy = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(value.GetType());
                CopyFields(value, copy, map);
                return copy;
        }
    }
}
