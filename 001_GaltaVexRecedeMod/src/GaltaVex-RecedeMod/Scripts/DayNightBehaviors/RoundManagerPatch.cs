/*
 * Stops vanilla enemy spawning whenever a RecedeMoonController exists, while still moving the hour
 * counter forward.
 */
using HarmonyLib;
using UnityEngine;
using Unity.Netcode;
using NotezyLib;

namespace RecedeMod.MoonPatches;

[HarmonyPatch(typeof(RoundManager))]
public class RoundManagerPatch
{
    [HarmonyPatch("SpawnInsideEnemiesFromVentsIfReady")]
    [HarmonyPrefix]
    public static bool SpawnInsideEnemiesFromVentsIfReadyPrefix(RoundManager __instance)
    {
        if (RecedeMoonController.Instance == null)
        {
            return true;
        }
        
        // A Harmony prefix that returns false skips the original method; returning true lets it
        // run.
        return false;
    }
    
    [HarmonyPatch("AdvanceHourAndSpawnNewBatchOfEnemies")]
    [HarmonyPrefix]
    public static bool AdvanceHourAndSpawnNewBatchOfEnemiesPrefix(RoundManager __instance)
    {
        if (RecedeMoonController.Instance == null)
        {
            return true;
        }
        
        // The hour is advanced here because the original is skipped. For example, currentHour 3
        // with a batch gap of 2 becomes 5, and no enemies spawn.
        __instance.currentHour += __instance.hourTimeBetweenEnemySpawnBatches;
        RecedeMod.LogWarning("RecedeMod: AdvanceHourAndSpawnNewBatchOfEnemiesPrefix called, currentHour: " + __instance.currentHour);
        

        return false;
    }
}
