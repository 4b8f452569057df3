// Stand-in for the Unity player loop on virtual time: Awake on AddComponent, Start before the first Update,
// Update/FixedUpdate/LateUpdate/OnGUI each frame, coroutines, delayed Destroy; plus Time, Debug, Application,
// Resources. The host part steps frames (World.Step) with a fixed delta time; nothing waits in real time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class World
{
    internal static readonly List<Object> All = new();
    internal static readonly List<MonoBehaviour> Behaviours = new();
    internal static readonly List<Coroutine> Coroutines = new();
    internal static readonly List<(float time, Object obj)> DelayedDestroys = new();
    internal static bool BuildingAssets;
    static int nextId;
    internal static int NextId() => ++nextId;

    /// <summary>Builds a prefab in code, as a mod does at load time: what the build creates is an asset, which
    /// Instantiate copies into the scene, not a scene object.</summary>
    public static T BuildAsset<T>(Func<T> build)
    {
        BuildingAssets = true;
        try { return build(); }
        finally { BuildingAssets = false; }
    }

    /// <summary>Seconds one frame lasts.</summary>
    public static float DeltaTime = 0.02f;
    public static float Time { get; private set; }
    public static int Frame { get; private set; }
    internal static bool EndOfFramePhase;

    /// <summary>Starts a new game: every object, coroutine and scene hook is gone and time is back at 0.</summary>
    public static void Reset()
    {
        foreach (var o in All) o.destroyed = true;
        All.Clear(); Behaviours.Clear(); Coroutines.Clear(); DelayedDestroys.Clear();
        Time = 0f; Frame = 0;
        SceneManagement.SceneManager.Reset();
        GUILayout.Reset();
        Application.isEditor = false;
    }

    /// <summary>Plays frames of DeltaTime each.</summary>
    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++) PlayFrame();
    }

    /// <summary>Plays frames until the given virtual seconds have passed.</summary>
    public static void RunFor(float seconds) => Step(Math.Max(1, (int)Math.Round(seconds / DeltaTime)));

    static void PlayFrame()
    {
        Frame++;
        Time += DeltaTime;
        var live = Behaviours.Where(b => !b.destroyed).ToList();
        foreach (var b in live)
            if (Runs(b) && !b.started) { b.started = true; Call(b, "Start"); }
        foreach (var b in live) if (Runs(b) && b.started) Call(b, "FixedUpdate");
        foreach (var b in live) if (Runs(b) && b.started) Call(b, "Update");
        RunCoroutines(false);
        foreach (var b in live) if (Runs(b) && b.started) Call(b, "LateUpdate");
        Event.BeginPass();
        foreach (var b in live) if (Runs(b) && b.started) Call(b, "OnGUI");
        Event.EndPass();
        RunCoroutines(true);
        foreach (var d in DelayedDestroys.Where(d => d.time <= Time).ToList()) { DelayedDestroys.Remove(d); Destroy(d.obj); }
        Behaviours.RemoveAll(b => b.destroyed);
    }

    static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

    static void RunCoroutines(bool endOfFrame)
    {
        EndOfFramePhase = endOfFrame;
        foreach (var c in Coroutines.ToList())
        {
            if (c.done || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
            if (c.Ready(endOfFrame)) c.Step();
        }
        Coroutines.RemoveAll(c => c.done);
    }

    static readonly Dictionary<(Type, string), MethodInfo> messages = new();
    internal static void Call(Component c, string message)
    {
        var type = c.GetType();
        if (!messages.TryGetValue((type, message), out var method))
        {
            for (var t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            messages[(type, message)] = method;
        }
        if (method == null) return;
        try
        {
            var result = method.Invoke(c, null);
            if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
        }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
    }

    internal static void Awake(Component c)
    {
        if (c is not MonoBehaviour b || b.awakened || b.destroyed) return;
        b.awakened = true;
        Behaviours.Add(b);
        Call(b, "Awake");
    }

    internal static void AwakeTree(GameObject go)
    {
        if (go.isAsset || !go.activeInHierarchy) return;
        foreach (var c in go.components.ToList()) Awake(c);
        foreach (var child in go.transform.children.ToList()) AwakeTree(child.gameObject);
    }

    internal static bool IsLiveAndActive(Object o) => o switch
    {
        GameObject go => !go.isAsset && go.activeInHierarchy,
        Component c => !c.gameObject.isAsset && c.gameObject.activeInHierarchy,
        _ => true,
    };

    internal static void Destroy(Object obj)
    {
        if (obj == null) return;
        if (obj is GameObject go)
        {
            foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
            foreach (var c in go.components.ToList()) Destroy(c);
            go.transform.SetParent(null, false);
        }
        else if (obj is Component c)
        {
            if (c is Transform) return;
            if (c is MonoBehaviour b && b.awakened) Call(b, "OnDestroy");
            c.gameObject.components.Remove(c);
        }
        obj.destroyed = true;
        All.Remove(obj);
    }
}

public class YieldInstruction { }

public sealed class Coroutine : YieldInstruction
{
    internal readonly MonoBehaviour owner;
    readonly Stack<IEnumerator> stack = new();
    internal bool done;
    object waitingFor;
    int stepFrame;
    bool stepAtEndOfFrame;
    float resumeTime;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

    internal bool Ready(bool endOfFrame)
    {
        bool laterFrame = World.Frame > stepFrame;
        return waitingFor switch
        {
            WaitForEndOfFrame => endOfFrame && (laterFrame || !stepAtEndOfFrame),
            Coroutine other => other.done,
            WaitForSeconds => !endOfFrame && laterFrame && World.Time >= resumeTime - 1e-4f,
            WaitUntil until => !endOfFrame && laterFrame && until.predicate(),
            _ => !endOfFrame && laterFrame,
        };
    }

    internal void Step()
    {
        stepFrame = World.Frame;
        stepAtEndOfFrame = World.EndOfFramePhase;
        while (stack.Count > 0)
        {
            var top = stack.Peek();
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); done = true; return; }
            if (!more) { stack.Pop(); continue; }
            waitingFor = top.Current;
            if (waitingFor is IEnumerator nested) { stack.Push(nested); continue; }
            if (waitingFor is WaitForSeconds wait) resumeTime = World.Time + wait.seconds;
            return;
        }
        done = true;
    }
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}
public sealed class WaitForEndOfFrame : YieldInstruction { }
public sealed class WaitUntil
{
    internal readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
}

public static class Time
{
    public static float deltaTime => World.DeltaTime;
    /// <summary>
    /// Unity keeps fixedDeltaTime as its own setting and may run FixedUpdate zero or several times
    /// a frame. In this stub it always equals the frame's delta time, and PlayFrame calls
    /// FixedUpdate exactly once per frame.
    /// </summary>
    public static float fixedDeltaTime => World.DeltaTime;
    public static float time => World.Time;
    /// <summary>
    /// In Unity this is wall-clock time since startup. In this stub it is the virtual World.Time,
    /// so it advances only as frames are stepped.
    /// </summary>
    public static float realtimeSinceStartup => World.Time;
    public static int frameCount => World.Frame;
}

public enum LogType { Error, Assert, Warning, Log, Exception }

public static class Application
{
    /// <summary>Host part: true plays the game as in the Unity editor.</summary>
    public static bool isEditor { get; set; }
    public delegate void LogCallback(string condition, string stackTrace, LogType type);
    public static event LogCallback logMessageReceived;
    internal static void Log(string message, LogType type)
    {
        // In Unity, subscribing to logMessageReceived does not stop normal logging. In this stub a
        // subscribed handler replaces the console output entirely. The stack trace argument is
        // always empty here, where Unity passes a stack trace.
        if (logMessageReceived != null) logMessageReceived(message, "", type);
        else Console.WriteLine(message);
    }
}

public static class Debug
{
    public static void Log(object message) => Application.Log(message?.ToString(), LogType.Log);
    public static void LogWarning(object message) => Application.Log(message?.ToString(), LogType.Warning);
    public static void LogError(object message) => Application.Log(message?.ToString(), LogType.Error);
    public static void LogException(Exception e) => Application.Log(e.ToString(), LogType.Exception);
    /// <summary>Draws nothing: there is no renderer here.</summary>
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
}

public static class Resources
{
    /// <summary>Every object in memory, assets and inactive ones included.</summary>
    public static Object[] FindObjectsOfTypeAll(Type type) => World.All.Where(o => type.IsInstanceOfType(o) && !o.destroyed).ToArray();
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
}
