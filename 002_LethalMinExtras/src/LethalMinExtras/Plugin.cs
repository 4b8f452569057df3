/*
 * Boots the addon when the plugin loader wakes it: it runs the assembly's non-public methods
 * tagged for runtime load, applies its Harmony patches, creates its config entries, loads the
 * asset bundle beside the DLL and registers four prefabs from that bundle as spawnable map
 * objects. It then adds an idle task finder to the Pikmin task registry, and sets a LethalConfig
 * description only when that mod is loaded. Static properties hold the instance, logger, Harmony
 * handle, bundle and config items so other code can reach them. The bundle must load before map
 * objects are registered, since each prefab is fetched from it.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using System.IO;
using System.Reflection;
using LethalMin;
using LethalMin.Pikmin;
using LethalLib;
using LethalLib.Modules;
using LethalConfig;
using BepInEx.Bootstrap;

namespace LethalMinExtras;

[BepInPlugin("GaltaVex.LethalMinExtras", "LethalMinExtras", "0.1.4")]
[BepInDependency("GaltaVex.LethalMin", BepInDependency.DependencyFlags.HardDependency)]
public class LethalMinExtras : BaseUnityPlugin
{
    /// <summary>
    /// Set at the start of Awake and null before the plugin wakes.
    /// </summary>
    public static LethalMinExtras Instance { get; private set; } = null!;
    /// <summary>
    /// Hides the inherited instance logger with a static one so the static Patch and Unpatch can
    /// log; Awake assigns it first, and calling either before that dereferences null.
    /// </summary>
    internal new static ManualLogSource Logger { get; private set; } = null!;
    /// <summary>
    /// Created lazily by Patch; it stays null otherwise, which Unpatch tolerates through its
    /// null-conditional call.
    /// </summary>
    internal static Harmony? Harmony { get; set; }
    /// <summary>
    /// Only LoadAssetBundle assigns this, and RegisterMapObjects reads it, so registration must
    /// follow a successful load.
    /// </summary>
    internal static AssetBundle assetBundle { get; private set; } = null!;

    private void Awake()
    {
        Logger = base.Logger;
        Instance = this;
        Logger.LogInfo("LethalMinExtras: Initializing LethalMinExtras");

        Logger.LogInfo("LethalMinExtras: Netcode Patching");
        // Runs before patching, config binding and bundle loading, so any method it invokes finds
        // the config items and bundle still null.
        NetcodePatcher();

        Logger.LogInfo("LethalMinExtras: Patching");
        Patch();

        Logger.LogInfo("LethalMinExtras: Binding Configs");
        BindConfigs();

        Logger.LogInfo("LethalMinExtras: Loading AssetBundle");
        // Throws if the bundle is missing, which ends Awake before map objects, the task finder
        // and the LethalConfig description are registered.
        LoadAssetBundle();

        Logger.LogInfo("LethalMinExtras: Registering Map Objects");
        RegisterMapObjects();

        Logger.LogInfo("LethalMinExtras: Registering Pikmin task finders");
        // Hands the registry the TryCreate method group as a delegate; nothing is invoked here.
        PikminTaskRegistry.RegisterIdleTaskFinder(DrinkNectarTask.TryCreate);

        // Checked by GUID so LethalConfigManager is touched only when that mod is present.
        if (LethalMin.LethalMin.IsDependencyLoaded("ainavt.lc.lethalconfig"))
        {
            BindLCconfigs();
        }

        Logger.LogInfo("GaltaVex.LethalMinExtras v0.1.4 has loaded!");
    }

    public void RegisterMapObjects()
    {
        // Posy
        GameObject posyPrefab = assetBundle.LoadAsset<GameObject>("Assets/LethalMinExtras/Posie.prefab");
        // Keys are input and count pairs over 0 to 1; Unity interpolates between them, so the
        // count climbs from 1 at either end to 12 at input 0.5.
        AnimationCurve posyCurve = new AnimationCurve();
        posyCurve.AddKey(0f, 1f);
        posyCurve.AddKey(0.5f, 12f);
        posyCurve.AddKey(1f, 1f);
        SpawnableMapObject posyObj = new SpawnableMapObject
        {
            prefabToSpawn = posyPrefab,
            numberToSpawn = posyCurve
        };
        MapObjects.RegisterMapObject(posyObj, Levels.LevelTypes.None);

        // Candy Popbud
        GameObject cpbPrefab = assetBundle.LoadAsset<GameObject>("Assets/LethalMinExtras/CPB.prefab");
        // Same shape on a smaller scale: 0.5 at both ends and 1 at the middle.
        AnimationCurve cpbCurve = new AnimationCurve();
        cpbCurve.AddKey(0f, 0.5f);
        cpbCurve.AddKey(0.5f, 1f);
        cpbCurve.AddKey(1f, 0.5f);
        SpawnableMapObject cpbObj = new SpawnableMapObject
        {
            prefabToSpawn = cpbPrefab,
            numberToSpawn = cpbCurve
        };
        MapObjects.RegisterMapObject(cpbObj, Levels.LevelTypes.None);

        // Dusk Nectar Egg
        GameObject nectarEggPrefab = assetBundle.LoadAsset<GameObject>("Assets/LethalMinExtras/NectarEgg.prefab");
        // Peaks at 5 at input 0.5 and drops to 0.5 at both ends.
        AnimationCurve nectarEggCurve = new AnimationCurve();
        nectarEggCurve.AddKey(0f, 0.5f);
        nectarEggCurve.AddKey(0.5f, 5f);
        nectarEggCurve.AddKey(1f, 0.5f);
        SpawnableMapObject nectarEggObj = new SpawnableMapObject
        {
            prefabToSpawn = nectarEggPrefab,
            numberToSpawn = nectarEggCurve
        };
        MapObjects.RegisterMapObject(nectarEggObj, Levels.LevelTypes.None);

        // Brock
        GameObject brockPrefab = assetBundle.LoadAsset<GameObject>("Assets/LethalMinExtras/Brock.prefab");
        // Both keys are 0, so this curve returns 0 across the whole 0 to 1 range.
        AnimationCurve brockCurve = new AnimationCurve();
        brockCurve.AddKey(0f, 0f);
        brockCurve.AddKey(1f, 0f);
        SpawnableMapObject brockObj = new SpawnableMapObject
        {
            prefabToSpawn = brockPrefab,
            numberToSpawn = brockCurve
        };
        MapObjects.RegisterMapObject(brockObj, Levels.LevelTypes.None);
    }

    internal static void LoadAssetBundle()
    {
        // Resolves the folder holding this plugin's DLL; GetDirectoryName gives null for a root
        // path or null input, and that is turned into an exception rather than a bad path.
        string? sAssemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (sAssemblyLocation == null)
        {
            throw new System.InvalidOperationException("Unable to determine assembly location.");
        }
        string sBundlePath = Path.Combine(sAssemblyLocation, "lethalminextraassets");
        // LoadFromFile returns null instead of throwing when the file is missing or unreadable,
        // hence the explicit check below.
        assetBundle = AssetBundle.LoadFromFile(sBundlePath);

        if (assetBundle == null)
        {
            throw new System.InvalidOperationException("Failed to load AssetBundle.");
        }
    }

    /// <summary>
    /// Each item is null until BindConfigs runs, and the private setters leave this class as the
    /// only writer.
    /// </summary>
    public static ConfigItem<float> PosySpawnRate { get; private set; } = null!;
    public static ConfigItem<float> PosyFalloffModifier { get; private set; } = null!;
    public static ConfigItem<float> MaxPosyGrowTime { get; private set; } = null!;
    public static ConfigItem<float> MinPosyGrowTime { get; private set; } = null!;
    public static ConfigItem<float> PosyCycleInterval { get; private set; } = null!;
    public static ConfigItem<int> MaxCPBTransforms { get; private set; } = null!;
    public static ConfigItem<bool> AllowOnionlessTypesToHaveCPB { get; private set; } = null!;
    public static ConfigItem<float> CPBSpawnRate { get; private set; } = null!;
    public static ConfigItem<float> CPBFalloffModifier { get; private set; } = null!;
    public static ConfigItem<bool> CPBSpawnSprouts { get; private set; } = null!;
    public static ConfigItem<SpawnLocation> PosySpawnLocation { get; private set; } = null!;
    public static ConfigItem<float> PosyOutdoorBias { get; private set; } = null!;
    public static ConfigItem<SpawnLocation> CPBSpawnLocation { get; private set; } = null!;
    public static ConfigItem<float> CPBOutdoorBias { get; private set; } = null!;
    public static ConfigItem<float> NectarEggSpawnRate { get; private set; } = null!;
    public static ConfigItem<float> NectarEggFalloffModifier { get; private set; } = null!;
    public static ConfigItem<SpawnLocation> NectarEggSpawnLocation { get; private set; } = null!;
    public static ConfigItem<float> NectarEggOutdoorBias { get; private set; } = null!;

    /// <summary>
    /// Only the float rate, falloff and bias entries pass the extra false,
    /// ConfigItemAuthority.ServerOnly and slider(0,1) arguments; grow times, interval, transform
    /// count, booleans and spawn locations take ConfigItem's defaults for those parameters.
    /// </summary>
    public void BindConfigs()
    {
        // Together with the next entry this gives a default grow time range of 10 to 100.
        MaxPosyGrowTime = new ConfigItem<float>("General", "Max Posy Grow Time", 100f, "The maximum time it takes for a Posy to grow from sprout to bloom.");
        MinPosyGrowTime = new ConfigItem<float>("General", "Min Posy Grow Time", 10f, "The minimum time it takes for a Posy to grow from sprout to bloom.");
        PosyCycleInterval = new ConfigItem<float>("General", "Posy Cycle Interval", 5f, "The time it takes for a Posy to cycle between other types.");

        PosySpawnRate = new ConfigItem<float>("General", "Posy Spawn Rate", 0.35f, "The spawn rate of Posies on the map. 1 is the default spawn rate of map objects, so 0.35 means that Posies will spawn at 35% of the normal spawn rate.", false, ConfigItemAuthority.ServerOnly, "slider(0,1)");
        PosyFalloffModifier = new ConfigItem<float>("General", "Posy Falloff Modifier", 0.9f, "How much the overall falloff value modifies the spawn rate of posies. 1 Means that full falloff will reduce the spawn rate to 0, 0 means that falloff will not reduce the spawn rate at all.", false, ConfigItemAuthority.ServerOnly, "slider(0,1)");

        MaxCPBTransforms = new ConfigItem<int>("General", "Max Candypop Bud Transforms", 5, "The maximum number of times a Candypop Bud can transform pikmin before despawning.");
        AllowOnionlessTypesToHaveCPB = new ConfigItem<bool>("General", "Allow Onionless Types To Have CPB", false, "If true, Pikmin types that don't have registered Onions will have candypop buds still choose them as a random type when spawning.");

        CPBSpawnRate = new ConfigItem<float>("General", "Candypop Bud Spawn Rate", 0.15f, "The spawn rate of Candypop Buds on the map. 1 is the default spawn rate of map objects, so 0.15 means that Candypop Buds will spawn at 15% of the normal spawn rate.", false, ConfigItemAuthority.ServerOnly, "slider(0,1)");
        CPBFalloffModifier = new ConfigItem<float>("General", "Candypop Bud Falloff Modifier", 0.5f, "How much the overall falloff value modifies the spawn rate of candypop buds. 1 Means that full falloff will reduce the spawn rate to 0, 0 means that falloff will not reduce the spawn rate at all.", false, ConfigItemAuthority.ServerOnly, "slider(0,1)");
        CPBSpawnSprouts = new ConfigItem<bool>("General", "Candypop Bud Spawn Sprouts", false, "If true, Candypop Buds will spawn on sprouts. (Could cause sprouts to clip out of bounds indoors)");

        // Each location enum pairs with an outdoor bias that its description ties to the Both
        // setting; with defaults Posy is Outdoor, Candypop Bud Indoor and Nectar Egg Both, so only
        // the Nectar Egg bias of 0.5 is in play.
        PosySpawnLocation = new ConfigItem<SpawnLocation>("General", "Posy Spawn Location", SpawnLocation.Outdoor, "Where Pellet Posies can spawn. Indoor = facility only, Outdoor = outside only, Both = either.");
        PosyOutdoorBias = new ConfigItem<float>("General", "Posy Outdoor Spawn Bias", 1f, "When Posy Spawn Location is Both, the probability (0-1) that any given Posy spawns outdoors rather than indoors.", false, ConfigItemAuthority.ServerOnly, "slider(0,1)");
        CPBSpawnLocation = new ConfigItem<SpawnLocation>("General", "Candypop Bud Spawn Location", SpawnLocation.Indoor, "Where Candypop Buds can spawn. Indoor = facility only, Outdoor = outside only, Both = either.");
        CPBOutdoorBias = new ConfigItem<float>("General", "Candypop Bud Outdoor Spawn Bias", 0.5f, "When Candypop Bud Spawn Location is Both, the probability (0-1) that any given Candypop Bud spawns outdoors rather than indoors.", false, ConfigItemAuthority.ServerOnly, "slider(0,1)");

        NectarEggSpawnRate = new ConfigItem<float>("General", "Nectar Egg Spawn Rate", 0.1f, "The spawn rate of Nectar Eggs on the map. 1 is the default spawn rate, so 0.1 means 10% of the normal rate.", false, ConfigItemAuthority.ServerOnly, "slider(0,1)");
        NectarEggFalloffModifier = new ConfigItem<float>("General", "Nectar Egg Falloff Modifier", 0.5f, "How much the overall falloff value reduces Nectar Egg spawn rate. 1 = full falloff reduction, 0 = no reduction.", false, ConfigItemAuthority.ServerOnly, "slider(0,1)");
        NectarEggSpawnLocation = new ConfigItem<SpawnLocation>("General", "Nectar Egg Spawn Location", SpawnLocation.Both, "Where Nectar Eggs can spawn. Indoor = facility only, Outdoor = outside only, Both = either.");
        NectarEggOutdoorBias = new ConfigItem<float>("General", "Nectar Egg Outdoor Spawn Bias", 0.5f, "When Nectar Egg Spawn Location is Both, the probability (0-1) that any given Nectar Egg spawns outdoors rather than indoors.", false, ConfigItemAuthority.ServerOnly, "slider(0,1)");
    }

    public void BindLCconfigs()
    {
        // Only the mod's description is set here.
        LethalConfigManager.SetModDescription("An addon mod for LethalMin that adds other content from the Pikmin Games!");
    }

    internal static void Patch()
    {
        // Reuses an existing instance so a repeated call keeps the same Harmony ID instead of
        // creating a second one.
        Harmony ??= new Harmony("GaltaVex.LethalMinExtras");

        Logger.LogDebug("Patching...");
        // With no argument, PatchAll applies every Harmony patch class in the calling assembly,
        // which here is this plugin's.
        Harmony.PatchAll();
        Logger.LogDebug("Finished patching!");
    }

    internal static void Unpatch()
    {
        Logger.LogDebug("Unpatching...");
        // Removes only the patches registered under this instance's ID, and does nothing if Patch
        // never created it.
        Harmony?.UnpatchSelf();
        Logger.LogDebug("Finished unpatching!");
    }

    private void NetcodePatcher()
    {
        // GetTypes throws if any type in the assembly fails to load, which would stop Awake at its
        // first step.
        var types = Assembly.GetExecutingAssembly().GetTypes();
        foreach (var type in types)
        {
            // Public methods are skipped because BindingFlags.Public is absent; only non-public
            // static and instance methods are scanned.
            var methods = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            foreach (var method in methods)
            {
                // With inherit set to false, only attributes declared directly on the method
                // count.
                var attributes = method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false);
                if (attributes.Length > 0)
                {
                    // Called with no target and no arguments, which fits only static,
                    // parameterless methods.
                    method.Invoke(null, null);
                }
            }
        }
    }
}
