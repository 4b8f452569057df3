// Stand-in for BepInEx 5, the mod loader: BaseUnityPlugin with its Logger, the plug-in attributes, and a
// Chainloader that starts a plug-in as BepInEx does (reads its BepInPlugin, puts it on the manager object, Awake).
// Log lines go to the console in BepInEx's form and are kept in Logger.Lines. HarmonyX's own members that the
// plug-ins call (Harmony.PatchAll(Type), Harmony.UnpatchSelf()) hand on to Lib.Harmony.
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        /// <summary>
        /// BepInEx 5 keeps Version as a System.Version parsed from this string; this stub keeps the
        /// string as given.
        /// </summary>
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public PluginInfo Info { get; }

        /// <summary>
        /// In BepInEx 5 a plug-in type without a BepInPlugin attribute throws an
        /// InvalidOperationException naming the type; here it fails with a NullReferenceException
        /// at metadata.Name. This stub also gives the plug-in no Config file.
        /// </summary>
        protected BaseUnityPlugin()
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo { Metadata = metadata, Instance = this };
            Logger = Logging.Logger.CreateLogSource(metadata.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new();
        static GameObject manager;
        static readonly ManualLogSource log = Logger.CreateLogSource("BepInEx");

        /// <summary>Starts a plug-in as BepInEx does. A plug-in whose Awake throws is logged and left unloaded.</summary>
        public static BaseUnityPlugin Load(Type pluginType)
        {
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(pluginType, typeof(BepInPlugin));
            if (manager == null)
            {
                manager = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(manager);
            }
            log.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
            var exceptions = new List<string>();
            Application.LogCallback listener = (message, _, type) => { if (type == LogType.Exception) exceptions.Add(message); };
            Application.logMessageReceived += listener;
            var plugin = (BaseUnityPlugin)manager.AddComponent(pluginType);
            Application.logMessageReceived -= listener;
            if (exceptions.Count > 0)
            {
                log.LogError($"Error loading [{metadata.Name} {metadata.Version}] : {exceptions[0]}");
                UnityEngine.Object.Destroy(plugin);
                return null;
            }
            PluginInfos[metadata.GUID] = plugin.Info;
            return plugin;
        }

        /// <summary>Forgets every plug-in, for a new game.</summary>
        public static void Reset()
        {
            PluginInfos.Clear();
            manager = null;
        }
    }
}

namespace BepInEx.Logging
{
    public enum LogLevel { Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

    public static class Logger
    {
        /// <summary>Every line logged so far, as printed.</summary>
        public static List<string> Lines { get; } = new();
        public static ManualLogSource CreateLogSource(string sourceName) => new(sourceName);

        static Logger()
        {
            var unity = new ManualLogSource("Unity Log");
            Application.logMessageReceived += (message, _, type) => unity.Log(type switch
            {
                LogType.Error or LogType.Exception or LogType.Assert => LogLevel.Error,
                LogType.Warning => LogLevel.Warning,
                _ => LogLevel.Info,
            }, message);
        }

        internal static void Write(string line)
        {
            Lines.Add(line);
            Console.WriteLine(line);
        }
    }

    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void Log(LogLevel level, object data) => Logger.Write($"[{level,-7}:{SourceName,10}] {data}");
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}

namespace HarmonyLib
{
    /// <summary>HarmonyX's members that Lib.Harmony lacks, handed on to Lib.Harmony.</summary>
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
