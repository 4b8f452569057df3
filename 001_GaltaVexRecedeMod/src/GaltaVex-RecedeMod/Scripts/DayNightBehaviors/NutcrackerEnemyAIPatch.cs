/*
 * Applies EnemyAIPatch's time filter to the nutcracker's local-player sight check, which returns a
 * bool rather than a player. The player side of the comparison is therefore the local player
 * controller's RecedePlayer. A true result is forced to false when that player is earlier than the
 * nutcracker's stamp.
 */
using GameNetcodeStuff;
using HarmonyLib;

namespace RecedeMod.MoonPatches;

[HarmonyPatch(typeof(NutcrackerEnemyAI))]
public class NutcrackerEnemyAIPatch
{
    [HarmonyPatch("CheckLineOfSightForLocalPlayer")]
    [HarmonyPostfix]
    public static void CheckLineOfSightForLocalPlayerPostfix(NutcrackerEnemyAI __instance,
        ref bool __result,
        float width = 45f,
        int range = 60,
        int proximityAwareness = -1)
    {
        RecedeEnemy recedeEnemy = __instance.GetComponent<RecedeEnemy>();
        if(recedeEnemy == null) return;
        
        RecedePlayer recedePlayer = GameNetworkManager.Instance.localPlayerController.GetComponent<RecedePlayer>();
        if (recedePlayer == null)
        {
            return;
        }
        
        if (recedePlayer.NormalizedTimeOfDay < recedeEnemy.NormalizedExistanceTime)
        {
            __result = false;
        }
    }
}
