/*
 * Mirrors the vanilla HUD clock onto the mod's second clock and tags a spectated player's name
 * with their timeline. After each vanilla SetClock or SetClockIcon, the mod clock is redrawn from
 * RecedeTimeOfDay's true normalized time instead of the vanilla value. The spectating postfix runs
 * at the lowest Harmony priority, so its annotation is appended after other postfixes have written
 * the text.
 */
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace RecedeMod.MoonPatches;

[HarmonyPatch(typeof(HUDManager))]
public class HUDManagerPatch
{
    [HarmonyPatch("SetClock")]
    [HarmonyPostfix]
    public static void SetClockPostfix()
    {
        if (RecedeMoonController.Instance == null || RecedeTimeOfDay.Instance == null) return;
        // The hour count is read from vanilla TimeOfDay, so both clocks use the same hour scale.
        RecedeMoonController.Instance.SetClock2(RecedeTimeOfDay.Instance.trueNormalizedTimeOfDay, TimeOfDay.Instance.numberOfHours);
    }
    
    [HarmonyPatch("SetClockIcon")]
    [HarmonyPostfix]
    public static void SetClockIconPostfix()
    {
        if (RecedeMoonController.Instance == null || RecedeTimeOfDay.Instance == null) return;
        // GetDayPhase is given the mod's true time, so the icon shows that time's phase rather
        // than the vanilla phase.
        RecedeMoonController.Instance.SetClockIcon2(TimeOfDay.Instance.GetDayPhase(RecedeTimeOfDay.Instance.trueNormalizedTimeOfDay));
    }
    
    [HarmonyPatch("SetSpectatingTextToPlayer")]
    [HarmonyPriority(Priority.Last)]
    [HarmonyPostfix]
    public static void SetSpectatingTextToPlayerPostfix(HUDManager __instance, PlayerControllerB playerScript)
    {
        if (playerScript == null)
        {
            RecedeMod.LogWarning("[RecedeMod] SetSpectatingTextToPlayerPostfix: playerScript is null.");
            return;
        }

        if (!playerScript.TryGetComponent(out RecedePlayer recedePlayer))
        {
            RecedeMod.LogWarning($"[RecedeMod] SetSpectatingTextToPlayerPostfix: player (instance id {playerScript.GetInstanceID()}) has no RecedePlayer component.");
            return;
        }

        // Present players get no suffix. Past or Future add a cyan line such as "(Past)" under the
        // name.
        if (recedePlayer.CurrentTimeline == RecedeTimeline.Present)
        {
            RecedeMod.LogInfo($"[RecedeMod] SetSpectatingTextToPlayerPostfix: player is in Present timeline; skipping annotation.");
            return;
        }

        // Append timeline annotation, prefix with newline to place it on its own line
        __instance.spectatingPlayerText.text += $"\n<color=#00FFFF>({recedePlayer.CurrentTimeline})</color>";
    }
}
