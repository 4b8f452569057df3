// Stand-in for LethalConfig: a plug-in with its GUID, and the mod descriptions it is given, by calling assembly.
using System.Collections.Generic;
using System.Reflection;
using BepInEx;

namespace LethalConfig
{
    [BepInPlugin("ainavt.lc.lethalconfig", "LethalConfig", "1.4.6")]
    public class LethalConfigPlugin : BaseUnityPlugin { }

    public static class LethalConfigManager
    {
        public static Dictionary<string, string> ModDescriptions { get; } = new();
        public static void SetModDescription(string description) =>
            ModDescriptions[Assembly.GetCallingAssembly().GetName().Name] = description;
    }
}
