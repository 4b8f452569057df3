/*
 * Runs start-up tests for two plugins through the RecedeRound and ExtrasRound harnesses. They
 * check the log lines each plugin writes, the Harmony patches it installs, its asset bundle and
 * config items, and its map-object and task registrations. Every test reads the shared BepInEx
 * logger, and one test moves a file on disk, so the assembly attribute turns off parallel runs to
 * keep tests from seeing each other's state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using LethalConfig;
using LethalLib.Modules;
using LethalMin;
using LethalMin.Pikmin;
using LethalMinExtras;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    /// <summary>
    /// Copies the logger's lines on every access, so a check sees whatever was logged up to that
    /// moment.
    /// </summary>
    static string[] Log => BepInEx.Logging.Logger.Lines.ToArray();

    [Fact]
    public void RecedeModStartsWithItsPermanentPatchesAndBundle()
    {
        Assert.NotNull(RecedeRound.StartGame());
        Assert.Contains(Log, l => l.EndsWith("GaltaVex.RecedeMod v0.1.1 has loaded!"));
        var patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(StartOfRound), "Start"));
        Assert.Contains(patches.Postfixes, p => p.owner == "GaltaVex.RecedeMod.permanent");
        // GetPatchInfo returns null for a method that was never patched, so falling back to an
        // empty array lets the check pass both when no patch info exists and when it lists no
        // owners.
        Assert.Empty(Harmony.GetPatchInfo(AccessTools.Method(typeof(HUDManager), "SetClock"))?.Owners ?? (System.Collections.Generic.IEnumerable<string>)new string[0]);
        Assert.Empty(Harmony.GetPatchInfo(AccessTools.Method(typeof(EnemyAI), "Start"))?.Owners ?? (System.Collections.Generic.IEnumerable<string>)new string[0]);
        // assetBundle is a non-public static property, so it is read by reflection with a null
        // target.
        var bundle = typeof(RecedeMod.RecedeMod).GetProperty("assetBundle", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.NotNull(bundle);
    }

    [Fact]
    public void RecedeModWithoutItsBundleFailsToStart()
    {
        string bundle = Path.Combine(Path.GetDirectoryName(typeof(RecedeMod.RecedeMod).Assembly.Location), "recedespeicalassets");
        // Renaming the bundle hides it from the plugin, and the finally block restores it even
        // when an assertion fails, so later tests still find it.
        File.Move(bundle, bundle + ".away");
        try
        {
            Assert.Null(RecedeRound.StartGame());
            Assert.Contains(Log, l => l.Contains("Error loading [RecedeMod 0.1.1]") && l.Contains("Failed to load AssetBundle."));
        }
        finally { File.Move(bundle + ".away", bundle); }
    }

    [Fact]
    public void LethalMinExtrasStartsAfterLethalMin()
    {
        Assert.NotNull(ExtrasRound.StartGame());
        // Collects every public static ConfigItem<> property, whatever its type argument; dynamic
        // lets one lambda read DefaultValue and InternalValue across those types.
        var configs = typeof(LethalMinExtras.LethalMinExtras).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(ConfigItem<>))
            .Select(p => (dynamic)p.GetValue(null)).ToList();
        Assert.Equal(18, configs.Count);
        // Boxing both sides to object makes Assert.Equal compare the values even though the items
        // have different types.
        Assert.All(configs, c => Assert.Equal((object)c.DefaultValue, (object)c.InternalValue));
        Assert.Equal(100f, LethalMinExtras.LethalMinExtras.MaxPosyGrowTime.InternalValue);
        Assert.Equal(SpawnLocation.Indoor, LethalMinExtras.LethalMinExtras.CPBSpawnLocation.InternalValue);
        Assert.Equal(new[] { "Posie", "CPB", "NectarEgg", "Brock" }, MapObjects.mapObjects.Select(m => m.mapObject.prefabToSpawn.name));
        Assert.All(MapObjects.mapObjects, m => Assert.Equal(Levels.LevelTypes.None, m.levels));
        var finder = Assert.Single(PikminTaskRegistry.IdleTaskFinders);
        Assert.Equal(typeof(DrinkNectarTask).GetMethod("TryCreate"), finder.Method);
        // No description is registered until a second start with LethalConfig enabled, which the
        // next steps check.
        Assert.Empty(LethalConfigManager.ModDescriptions);

        ExtrasRound.StartGame(withLethalConfig: true);
        Assert.Equal("An addon mod for LethalMin that adds other content from the Pikmin Games!", LethalConfigManager.ModDescriptions["LethalMinExtras"]);
    }

    [Theory]
    [InlineData(typeof(RecedeRound), "GaltaVex.RecedeMod v0.1.1 has loaded!")]
    [InlineData(typeof(ExtrasRound), "GaltaVex.LethalMinExtras v0.1.4 has loaded!")]
    public void ExamplePrintsThePluginsLog(Type round, string line)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        // The test assembly's entry point is called with no arguments and must return 0. Console
        // output goes to a StringWriter so the plugin's line can be searched, and the original
        // writer is put back in finally.
        try { Assert.Equal(0, round.Assembly.EntryPoint.Invoke(null, new object[] { Array.Empty<string>() })); }
        finally { Console.SetOut(console); }
        Assert.Contains(line, output.ToString());
    }
}
