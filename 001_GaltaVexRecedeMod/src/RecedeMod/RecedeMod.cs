/*
 * Sets up a BepInEx plugin that patches the game with Harmony and loads an asset bundle. Awake
 * stores the logger and instance first, then applies permanent patches from every type in the
 * RecedeMod.Patches namespace, runs netcode init methods, hooks scene events and loads the bundle.
 * Patches from RecedeMod.MoonPatches are applied only while the target scene is loaded and are
 * removed when it unloads, with isPatchActive tracking that state. Static Log helpers forward to
 * the plugin logger.
 */
using BepInEx;
using UnityEngine;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Linq;
using UnityEngine.SceneManagement;
using System.IO;

namespace RecedeMod;

[BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
[BepInDependency("imabatby.lethallevelloader", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("MaxWasUnavailable.LethalModDataLib", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("GaltaVex.NotezyLib", BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("GaltaVex.NotezysMoons", BepInDependency.DependencyFlags.SoftDependency)]
public class RecedeMod : BaseUnityPlugin
{
    public static RecedeMod Instance { get; private set; } = null!;
    /// <summary>
    /// The new static property hides the inherited instance Logger so static methods such as Patch
    /// can log; it stays null until Awake assigns it.
    /// </summary>
    internal new static ManualLogSource Logger { get; private set; } = null!;
    /// <summary>
    /// Two Harmony instances with different IDs let UnpatchSelf on the dynamic one remove only the
    /// scene patches and leave the permanent ones in place.
    /// </summary>
    internal static Harmony? PermanentHarmony { get; set; }
    internal static Harmony? DynamicHarmony { get; set; }
    internal static AssetBundle? assetBundle { get; private set; }
    public static bool VistedRecede;
    public static bool SeenTimeTravelTip;

    private readonly string targetSceneName = "NotezLevel4Recede"; // Name of the scene required to apply dynamic patches
    /// <summary>
    /// Guards against patching twice if the target scene loads again before it has unloaded.
    /// </summary>
    private bool isPatchActive = false;

    private void Awake()
    {
        // Must run before Patch(), which logs through this property and would otherwise hit a null
        // reference.
        Logger = base.Logger;
        Instance = this;

        Patch();
        NetcodePatcher();

        // Hook into the scene loaded event
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;

        // Throws if the bundle is missing; by then patches and scene hooks are already in place,
        // but the log line below is skipped.
        LoadAssetBundle();

        Logger.LogInfo($"{MyPluginInfo.PLUGIN_GUID} v{MyPluginInfo.PLUGIN_VERSION} has loaded!");
    }

    /// <summary>
    /// True when the renderer is a particle or line renderer, or its GameObject has a
    /// ParticleSystem or a component whose type is named VisualEffect.
    /// </summary>
    public static bool IsVFXRenderer(Renderer renderer)
    {
        // Check if the renderer belongs to a ParticleSystem
        if (renderer.GetComponent<ParticleSystem>() != null)
            return true;

        // Check if the renderer belongs to a VisualEffect (VFX Graph)
        var visualEffect = renderer.GetComponent("VisualEffect");
        // The VisualEffect component is looked up by type name string, so no compile-time
        // reference to its type is needed here.
        if (visualEffect != null)
            return true;

        // Check for particle and line renderers
        if (renderer is ParticleSystemRenderer || renderer is LineRenderer)
            return true;

        return false;
    }

    internal static void LoadAssetBundle()
    {
        // GetDirectoryName returns null for a root path, which is turned into an exception rather
        // than a bad Combine.
        string pluginPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (pluginPath == null)
        {
            throw new InvalidOperationException("Unable to determine assembly location.");
        }

        // The bundle file is expected in the same folder as the plugin assembly.
        string assetPath = Path.Combine(pluginPath, "recedespeicalassets");
        // LoadFromFile returns null rather than throwing when the file can't be loaded.
        assetBundle = AssetBundle.LoadFromFile(assetPath);
        if (assetBundle == null)
        {
            throw new InvalidOperationException("Failed to load AssetBundle.");
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == targetSceneName && !isPatchActive)
        {
            // Created once and reused; UnpatchSelf on unload removes the patches but keeps this
            // instance for the next load.
            if (DynamicHarmony == null)
                DynamicHarmony = new Harmony($"{MyPluginInfo.PLUGIN_GUID}.dynamic");

            // Dynamically patch all required patches based on the MoonPatches Namespace
            var patchTypes = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.Namespace == "RecedeMod.MoonPatches");
            foreach (var patchType in patchTypes)
            {
                DynamicHarmony.PatchAll(patchType);
            }

            isPatchActive = true;
            Logger.LogInfo($"Dynamic patches applied for {targetSceneName}");
        }
    }

    private void OnSceneUnloaded(Scene scene)
    {
        // The cleanup hook runs before unpatching, so it still sees the patched methods.
        if (scene.name == targetSceneName && isPatchActive)
        {
            CleanUpBeforeUnPatch();
            DynamicHarmony?.UnpatchSelf();
            isPatchActive = false;
            Logger.LogInfo($"Dynamic patches removed for {targetSceneName}");
        }
    }

    /// <summary>
    /// Patches each type in RecedeMod.Patches separately with PatchAll(Type), creating the
    /// permanent Harmony instance on first call.
    /// </summary>
    internal static void Patch()
    {
        // Permanent patches
        if (PermanentHarmony == null)
            PermanentHarmony = new Harmony($"{MyPluginInfo.PLUGIN_GUID}.permanent");

        Logger.LogDebug("Patching permanent patches...");

        // Get all Patch classes in the "Patches" Namespace
        var patchTypes = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.Namespace == "RecedeMod.Patches");
        foreach (var patchType in patchTypes)
        {
            PermanentHarmony.PatchAll(patchType);
        }

        Logger.LogDebug("Finished patching!");
    }

    private void CleanUpBeforeUnPatch()
    {
    }

    /// <summary>
    /// Removes both permanent and dynamic patches; either instance may still be null, hence the
    /// null-conditional calls.
    /// </summary>
    internal static void Unpatch()
    {
        Logger.LogDebug("Unpatching all patches...");

        PermanentHarmony?.UnpatchSelf();
        DynamicHarmony?.UnpatchSelf();

        Logger.LogDebug("Finished unpatching!");
    }

    /// <summary>
    /// Finds every non-public static or instance method in this assembly marked
    /// RuntimeInitializeOnLoadMethod and calls it once, with no target object, during Awake.
    /// </summary>
    private void NetcodePatcher()
    {
        var types = Assembly.GetExecutingAssembly().GetTypes();
        foreach (var type in types)
        {
            var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            foreach (var method in methods)
            {
                var attributes = method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false);
                if (attributes.Length > 0)
                {
                    method.Invoke(null, null);
                }
            }
        }
    }
    #region Logging

    /// <summary>
    /// These wrappers let other classes log through the plugin's logger without holding a reference
    /// to it.
    /// </summary>
    public static void LogMessage(object message)
    {
        Logger.LogMessage(message);
    }

    public static void LogDebug(object message)
    {
        Logger.LogDebug(message);
    }

    public static void LogWarning(object message)
    {
        Logger.LogWarning(message);
    }

    public static void LogError(object message)
    {
        Logger.LogError(message);
    }

    public static void LogFatal(object message)
    {
        Logger.LogFatal(message);
    }

    public static void LogInfo(object message)
    {
        Logger.LogInfo(message);
    }

    #endregion
}
