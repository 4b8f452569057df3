// The game's part of a round with LethalMinExtras, played by the host part. Shared by the example and the tests.
using BepInEx;
using BepInEx.Bootstrap;
using LethalConfig;
using LethalLib.Modules;

public partial class ExtrasRound
{
    /// <summary>A new game: the LethalMin stand-in, then (when asked) LethalConfig, then LethalMinExtras.</summary>
    public static BaseUnityPlugin StartGame(bool withLethalConfig = false)
    {
        Game.New();
        MapObjects.mapObjects.Clear();
        LethalConfigManager.ModDescriptions.Clear();
        Chainloader.Load(typeof(LethalMin.LethalMin));
        if (withLethalConfig) Chainloader.Load(typeof(LethalConfigPlugin));
        return Chainloader.Load(typeof(LethalMinExtras.LethalMinExtras));
    }
}
