/*
 * Makes enemies ignore players who are earlier in the day than the enemy. When an enemy starts, it
 * gets a RecedeEnemy stamped with the current true normalized time, plus a RecedeVisibilty that
 * swaps its material based on existence time. The targeting and sight postfixes then compare the
 * player's RecedePlayer.NormalizedTimeOfDay with that stamp and clear the vanilla result when the
 * player is earlier. Enemies whose names are in RecedeImmuneEnemies get neither component, so
 * every later postfix returns early and vanilla behaviour is kept.
 */
using System.Collections.Generic;
using GameNetcodeStuff;
using HarmonyLib;
using NotezyLib;
using UnityEngine;

namespace RecedeMod.MoonPatches;

[HarmonyPatch(typeof(EnemyAI))]
public class EnemyAIPatch
{
    /// <summary>
    /// Names are checked with ContainsLowercase in StartPostfix. StartOfRoundPatch appends to this
    /// list at round start, so a name added there only affects enemies that start after it was
    /// added.
    /// </summary>
    public static List<string> RecedeImmuneEnemies = new List<string>()
    {
        "Pikmin",
        "Puffmin",
        "Girl",
        "Water Wraith",
        "Transporter",
        "Duck",
        "Mistress",
        "GiantKiwi",
        "RadMech",
        "Tornado",
        "FireStorm",
        "Hurricane",
        "Guardsman",
        "Redwood Titan",
        "Lord Of The Manor",
    };
    
    [HarmonyPatch("Start")]
    [HarmonyPostfix]
    public static void StartPostfix(EnemyAI __instance)
    {
        // With no RecedeTimeOfDay there is no time to stamp, so no components are added. Every
        // postfix below then finds no RecedeEnemy and leaves vanilla results alone.
        if (__instance == null || __instance.enemyType == null || RecedeTimeOfDay.Instance == null)
        {
            return;
        }
        
        if (RecedeImmuneEnemies.ContainsLowercase(__instance.enemyType.enemyName))
        {
            RecedeMod.LogInfo($"Enemy {__instance.enemyType.enemyName} is immune to RecedeMod effects.");
            return;
        }
        
        RecedeEnemy recedeEnemy = __instance.gameObject.AddComponent<RecedeEnemy>();
        recedeEnemy.ai = __instance;
        // The stamp is taken once, at spawn. For example, an enemy spawned at 0.4 ignores any
        // player whose own time is below 0.4.
        recedeEnemy.NormalizedExistanceTime = RecedeTimeOfDay.Instance.trueNormalizedTimeOfDay;
        
        recedeEnemy.visibility = __instance.gameObject.AddComponent<RecedeVisibilty>();
        // This is keyed on existence time and hides by changing material rather than disabling
        // renderers. Colliders and audio still follow visibility, though.
        recedeEnemy.visibility.HideCondition = HideCondition.ExistanceTime;
        recedeEnemy.visibility.HideMethod = RecedeHideMethod.ChangeMaterial;
        recedeEnemy.visibility.HiddenMaterial = RecedeMod.assetBundle
            .LoadAsset<Material>("Assets/LethalCompany/Mods/RecedeMod/Materials/BaseEchoMaterial.mat");

        RecedeMod.LogInfo($"RecedeEnemy component added to {__instance.gameObject.name} with NormalizedExistanceTime: {recedeEnemy.NormalizedExistanceTime}");
    }

    /// <summary>
    /// This is a postfix, so the vanilla verdict is already in __result. It can only turn true into
    /// false and never grants targeting.
    /// </summary>
    [HarmonyPatch("PlayerIsTargetable")]
    [HarmonyPostfix]
    public static void PlayerIsTargetablePostfix(PlayerControllerB playerScript, bool cannotBeInShip, bool overrideInsideFactoryCheck, EnemyAI __instance, ref bool __result)
    {
        RecedeEnemy recedeEnemy = __instance.GetComponent<RecedeEnemy>();
        if(recedeEnemy == null) return;
        
        RecedePlayer recedePlayer = playerScript.GetComponent<RecedePlayer>();
        if (recedePlayer == null)
        {
            return;
        }
        
        // The comparison is strictly less-than. A player at 0.3 cannot be targeted by an enemy
        // stamped 0.5, while equal times leave the result unchanged.
        if (recedePlayer.NormalizedTimeOfDay < recedeEnemy.NormalizedExistanceTime)
        {
            __result = false;
        }
    }

    [HarmonyPatch("CheckLineOfSightForPlayer")]
    [HarmonyPostfix]
    public static void CheckLineOfSightForPlayerPostfix(EnemyAI __instance,
        ref PlayerControllerB __result,
        float width = 45f,
        int range = 60,
        int proximityAwareness = -1)
    {
        // A null result means no player was seen, so there is nothing to filter. The default
        // parameters only mirror the patched signature.
        if(__result == null) return;
        RecedeEnemy recedeEnemy = __instance.GetComponent<RecedeEnemy>();
        if(recedeEnemy == null) return;
        
        RecedePlayer recedePlayer = __result.GetComponent<RecedePlayer>();
        if (recedePlayer == null)
        {
            return;
        }
        
        if (recedePlayer.NormalizedTimeOfDay < recedeEnemy.NormalizedExistanceTime)
        {
            __result = null;
        }
    }

    /// <summary>
    /// This is the same filter applied to the closest-player check. If the closest player is
    /// earlier than the enemy, the result becomes null; it does not fall back to the next-closest
    /// player.
    /// </summary>
    [HarmonyPatch("CheckLineOfSightForClosestPlayer")]
    [HarmonyPostfix]
    public static void CheckLineOfSightForClosestPlayer(EnemyAI __instance,
        ref PlayerControllerB __result,
        float width = 45f,
        int range = 60,
        int proximityAwareness = -1,
        float bufferDistance = 0f)
    {
        if(__result == null) return;
        RecedeEnemy recedeEnemy = __instance.GetComponent<RecedeEnemy>();
        if(recedeEnemy == null) return;
        
        RecedePlayer recedePlayer = __result.GetComponent<RecedePlayer>();
        if (recedePlayer == null)
        {
            return;
        }
        
        if (recedePlayer.NormalizedTimeOfDay < recedeEnemy.NormalizedExistanceTime)
        {
            __result = null;
        }
    }
}
