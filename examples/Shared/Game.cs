// The host part's start of a game, shared by the examples and the tests: a new game (no object, scene hook,
// Harmony patch or plug-in left from the last one) and the one network host.
using BepInEx.Bootstrap;
using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

internal static class Game
{
    public static void New()
    {
        World.Reset();
        new Harmony("host").UnpatchAll();
        RpcRules.Reset();
        Chainloader.Reset();
        BepInEx.Logging.Logger.Lines.Clear();
    }

    public static NetworkManager StartHost()
    {
        var manager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
        Object.DontDestroyOnLoad(manager);
        manager.StartHost();
        return manager;
    }

    /// <summary>Creates an inactive object with components, for the host part to fill in before it wakes.</summary>
    public static GameObject Make(string name, Transform parent, params System.Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        else go.SetActive(false);
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    /// <summary>Wakes objects that Make built and spawns their NetworkObjects, as a loaded scene's objects are.</summary>
    public static void Wake(params Component[] roots)
    {
        foreach (var root in roots)
        {
            root.gameObject.SetActive(true);
            root.GetComponent<NetworkObject>().Spawn();
        }
    }
}
