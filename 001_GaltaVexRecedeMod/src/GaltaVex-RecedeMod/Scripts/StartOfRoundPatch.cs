/*
 * At round start, scans every loaded assembly for concrete EnemyAI subclasses. Each one that
 * NotezyLib's DoesTypeUseMethod reports as using neither MeetsStandardPlayerCollisionConditions
 * nor PlayerIsTargetable is added to EnemyAIPatch.RecedeImmuneEnemies. The name comes from an
 * object of that type already loaded in memory, so types with no loaded object are skipped.
 * Separately, after vanilla voice effects are updated, every RecedePlayer refreshes its voice
 * state.
 */
using System;
using System.Reflection;
using BepInEx;
using GameNetcodeStuff;
using HarmonyLib;
using Unity.Netcode;
using NotezyLib;
using NotezyLib.Utils;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using RecedeMod.MoonPatches;
using UnityEngine;

[assembly: IgnoresAccessChecksTo("Assembly-CSharp")]

namespace RecedeMod.Patches;

[HarmonyPatch(typeof(StartOfRound))]
public class StartOfRoundPatch
{
    [HarmonyPatch("Start")]
    [HarmonyPostfix]
    public static void StartPostfix(StartOfRound __instance)
    {
        try
        {
            // If an enemy doesn't use MeetsStandardPlayerCollisionConditions, add to immune list
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // An assembly that only partly loads still yields its loadable types; the null
                    // entries for the failed ones are dropped.
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var t in types)
                {
                    try
                    {
                        // Skip null or non-class types early
                        if (object.ReferenceEquals(t, null))
                        {
                            continue;
                        }
                        // Only concrete subclasses of EnemyAI are checked; the base class itself
                        // is excluded below.
                        if (!t.IsClass || t.IsAbstract)
                        {
                            continue;
                        }
                        if (!typeof(EnemyAI).IsAssignableFrom(t) || t == typeof(EnemyAI))
                        {
                            continue;
                        }
                        // Check if the type defines MeetsStandardPlayerCollisionConditions
                        if (t.DoesTypeUseMethod("MeetsStandardPlayerCollisionConditions") || t.DoesTypeUseMethod("PlayerIsTargetable"))
                        {
                            RecedeMod.LogDebug("Enemy type " + t.Name + " uses MeetsStandardPlayerCollisionConditions method.");
                        }
                        else
                        {
                            RecedeMod.LogDebug("Enemy type " + t.Name + " does NOT use MeetsStandardPlayerCollisionConditions method.");

                            // Try to find a loaded object of this type
                            var obj = Resources.FindObjectsOfTypeAll(t).FirstOrDefault();
                            if (obj is not EnemyAI enemyInstance || enemyInstance.enemyType == null) continue;
                            // The debug line is logged only when AddIfNotAlreadyInList returns
                            // true.
                            if (EnemyAIPatch.RecedeImmuneEnemies.AddIfNotAlreadyInList(enemyInstance.enemyType.enemyName))
                            {
                                RecedeMod.LogDebug("Added " + enemyInstance.enemyType.enemyName + " to RecedeImmuneEnemies list.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one type is logged at debug level, and the scan continues
                        // with the next type.
                        RecedeMod.LogDebug($"Error processing type {t.Name} in StartOfRoundPatch: {ex}");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            RecedeMod.LogError($"Error in StartOfRoundPatch.StartPostfix: {ex}");
        }
    }
    
    [HarmonyPatch("UpdatePlayerVoiceEffects")]
    [HarmonyPostfix]
    public static void UpdatePlayerVoiceEffectsPostfix(StartOfRound __instance)
    {
        // DistableEnableVC is called on every RecedePlayer, including the local one, each time
        // vanilla recomputes voice effects.
        if (RecedeMoonController.Instance == null) return;
        foreach (RecedePlayer player in RecedeMoonController.Instance.AllRecedePlayers)
        {
            player.DistableEnableVC();
        }
    }
}
