/*
 * Sends a not yet fully grown Pikmin to the nearest nectar that still has drinks, then makes it
 * drink and grow to its maximum stage. TryCreate picks the target and builds the task, and
 * IntervaledUpdate moves the Pikmin and finishes the task.
 */
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using LethalMin;
using LethalMin.Pikmin;
using Unity.Netcode;
using UnityEngine;
using Random = UnityEngine.Random;


namespace LethalMinExtras;
public class DrinkNectarTask : PikminTask
{
    Nectar nectar;
    const float DrinkRange = 1.4f; // Distance at which Pikmin can drink nectar
    private bool hasDrunk = false;

    public DrinkNectarTask(PikminAI pikminAssigningTo, Nectar targetNectar) : base(pikminAssigningTo)
    {
        nectar = targetNectar;
    }
    public override void IntervaledUpdate()
    {
        // Ends without drinking if the nectar is gone or empty, and ends after one drink.
        if (hasDrunk || nectar == null || !nectar.HasDrinksLeft)
        {
            TaskEnd();
            return;
        }
        // With stopping distance zero the agent walks right up to the nectar instead of halting
        // short of DrinkRange.
        pikmin.agent.stoppingDistance = 0f; // Set stopping distance to 0
        pikmin.PathToPosition(nectar.transform.position);
        if (Vector3.Distance(transform.position, nectar.transform.position) <= DrinkRange)
        {
            hasDrunk = true;
            pikmin.PlayAnimation(pikmin.animController.AnimPack.EditorDrinkAnim, 0.25f);
            pikmin.PlayAudioOnLocalClient(LethalMin.Pikmin.PikminSoundPackSounds.Drinking);
            nectar.ConsumeServerRpc();
            pikmin.SetGrowthServerRpc(pikmin.MaxGrowthStage); // Set max growth stage
            TaskEnd(true);
        }
    }

    /// <summary>
    /// Returns null for fully grown Pikmin or when no nectar with drinks is closer than the type's
    /// ItemDetectionRange; otherwise it returns a task for the nearest one.
    /// </summary>
    public static DrinkNectarTask? TryCreate(PikminAI pikmin)
    {
        if (pikmin == null || pikmin.CurrentGrowthStage >= pikmin.MaxGrowthStage)
            return null;

        Nectar? closestNectar = null;
        float closestDistance = pikmin.pikminType.ItemDetectionRange;
        bool didNull = false;

        foreach (var nectar in Nectar.Instances)
        {
            if (nectar == null)
            {
                didNull = true;
                continue;
            }
            if (!nectar.HasDrinksLeft)
            {
                continue;
            }

            float distance = Vector3.Distance(pikmin.transform.position, nectar.transform.position);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestNectar = nectar;
            }
        }
        // Null entries are skipped during the scan, and then the static list is refreshed once
        // afterwards.
        if (didNull)
            Nectar.RefreshNectarInstances();

        return closestNectar != null ? new DrinkNectarTask(pikmin, closestNectar) : null;
    }
}
