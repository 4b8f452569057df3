using GameNetcodeStuff;
using HarmonyLib;
using NotezyLib;
using UnityEngine;

namespace RecedeMod.MoonPatches;

/// <summary>
/// Patches PlayerControllerB so that players who die are time‑travelled back to the start of the current
/// day (0.0 normalised time).
/// </summary>
[HarmonyPatch(typeof(PlayerControllerB))]
public class PlayerControllerBPatch
{
    /// <summary>
    /// Runs after PlayerControllerB.KillPlayer. If the local player owns this instance we trigger a
    /// network time‑travel request asking the server to move them to the beginning of the day.
    /// </summary>
    [HarmonyPatch("KillPlayer")]
    [HarmonyPostfix]
    public static void KillPlayerPostfix(PlayerControllerB __instance)
    {
        // Exceptions are caught so a failure here, such as a missing RecedeTimeOfDay instance,
        // does not propagate out of KillPlayer.
        try
        {
            // Only handle the local player; remote ownership calls are handled on their machine.
            if (!__instance.IsOwner) return;

            // Send a request to the server RPC method in RecedeTimeOfDay to reset to time 0.0f.
            RecedeTimeOfDay.Instance.TimeTravelServerRpc(__instance.OwnerClientId, 0f);
        }
        catch (System.Exception e)
        {
            RecedeMod.LogError($"[RecedeMod] Exception in PlayerControllerBPatch.KillPlayerPostfix: {e}");
        }
    }
}
