using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DigitalRuby.ThunderAndLightning;
using GameNetcodeStuff;
using HarmonyLib;
using RecedeMod;
using Unity.Netcode;
using UnityEngine;

namespace RecedeMod;
/// <summary>
/// Schedules the round's malfunctions on the server, sends them to clients, then each frame watches
/// the next one against trueCurrentDayTime. It snapshots past positions at startTime + PastOffset,
/// plays the activation at startTime, and has the server shift players 17.5 seconds later.
/// </summary>
public class RecedeTimeMachine : NetworkBehaviour
{
    public Animator anim = null!;
    public AudioSource audioSource = null!;
    public AudioSource audioSource2D = null!;
    public AudioClip HumSound = null!;
    public System.Random MalfunctionRandom = null!;
    public Clockhands ShowDemHands = null!;

    private const float MalfunctionAnimationDuration = 20.0f; // Minimum spacing in seconds between malfunctions and between activations
    public List<TimeMachineMalfunctionTime> Malfunctions = new List<TimeMachineMalfunctionTime>(){}; // This is the list of malfunctions that will occur during the game.
        private float lastActivationTrueTime = -100000.0f; // Tracks when the last activation animation was played (using trueCurrentDayTime)
    public int NextMalfunctionIndex = 0; // The index of the next malfunction to occur. This is used to keep track of which malfunction is next.
	public NetworkVariable<bool> Disabled = new NetworkVariable<bool>(false);
    /// <summary>
    /// Returns null once NextMalfunctionIndex runs past the end of the list, which stops all
    /// malfunction handling in Update.
    /// </summary>
    public TimeMachineMalfunctionTime UpcomingMalfunction
    {
        get
        {
            try
            {
                return Malfunctions[NextMalfunctionIndex];
            }
            catch (ArgumentOutOfRangeException)
            {
                return null; // No upcoming malfunctions
            }
        }
    }

    public LightningBoltPrefabScript lightningEffectA = null!;
    public LightningBoltPrefabScript lightningEffectB = null!;

    public void Start()
    {
        anim = GetComponentInChildren<Animator>();
        audioSource = GetComponent<AudioSource>();
        ShowDemHands = GetComponent<Clockhands>();

        StartCoroutine(InitializeMalfunctions());
    }
	
	public IEnumerator InitializeMalfunctions()
	{
		// IsServer and RPCs are only usable once this object is spawned on the network.
		yield return new WaitUntil(() => IsSpawned);
		// Seeded from the map seed, so the same seed always plots the same schedule.
		MalfunctionRandom = new System.Random(StartOfRound.Instance.randomMapSeed - 119);
        
		// Only the server plots. Clients get the list through SyncMalfunctionsClientRpc, which
		// also runs on a host and rebuilds its list from the network copies.
		if (IsServer)
		{
			PlotOutMalfunctions();
			List<NetworkTimeMachineMalfunctionTime> NetMalfunctions = new List<NetworkTimeMachineMalfunctionTime>();
			foreach (var malfunction in Malfunctions)
			{
				NetMalfunctions.Add(new NetworkTimeMachineMalfunctionTime(malfunction));
			}
			SyncMalfunctionsClientRpc(NetMalfunctions.ToArray()); // Sync all malfunctions to clients
		}
	}

    // This function does the random generation of malfunctions, it is called at the start of the game.
    public void PlotOutMalfunctions()
    {
        float firstMalfunctionTime = 250.0f; // The first malfunction will occur 250 seconds after the start of the game.
        float LeftTime = RecedeTimeOfDay.Instance.TimeOfDay.totalTime - 100; // The time left until the end of the game, minus 100 seconds for buffer.
        // Next(4, 9) excludes 9, so this gives 4 to 8, or 8 to 16 under Eclipsed.
        float TotalMalfunctions = MalfunctionRandom.Next(4, 9) * (TimeOfDay.Instance.currentLevelWeather == LevelWeatherType.Eclipsed ? 2 : 1); // Randomly choose how many malfunctions will occur, between 4 and 8. Eclipsed weather will double the number of malfunctions.
        // Example: totalTime 1000 gives LeftTime 900. With 6 malfunctions, Interval is 150, so the
        // base times are 250, 400, 550 and so on.
        float Interval = LeftTime / TotalMalfunctions; // The time between each malfunction, calculated by dividing the time left until the end of the game by the total number of malfunctions.
        float Buffer = MalfunctionAnimationDuration; // The buffer time between each malfunction, to ensure that malfunctions do not overlap.
        float earliestNextStartTime = firstMalfunctionTime - Buffer;
        for (int i = 0; i < TotalMalfunctions; i++)
        {
            // Calculate the start time for the malfunction
            // This is calculated by taking the interval multiplied by the current index, and adding the first malfunction time.
            float intervalTime = i * Interval + firstMalfunctionTime;

            // Add a random offset to the interval time, to make it more interesting.
            float randomOffset = MalfunctionRandom.Next(-(int)(Interval / 4), (int)(Interval / 4));

            float newStartTime = intervalTime + randomOffset;
            // Keeps each start at least Buffer (20 s) after the previous one. For i = 0 the floor
            // is exactly firstMalfunctionTime, so nothing starts before 250.
            if (newStartTime < earliestNextStartTime + Buffer)
                newStartTime = earliestNextStartTime + Buffer;
            newStartTime = Mathf.Clamp(newStartTime, 0, LeftTime - 1);

            Malfunctions.Add(
                new TimeMachineMalfunctionTime(
                    startTime: newStartTime,
                    random: MalfunctionRandom
                )
            );

            // Update the expected.
            earliestNextStartTime = newStartTime;
        }
        RecedeMod.LogDebug($"Plotted out {Malfunctions.Count} malfunctions.");
        RecedeMod.LogDebug("Malfunction times:");
        foreach (var malfunction in Malfunctions)
        {
            RecedeMod.LogDebug($"- {malfunction.startTime} -");
            RecedeMod.LogDebug($"  PastOffset: {malfunction.PastOffset}");
            RecedeMod.LogDebug($"  FutureOffset: {malfunction.FutureOffset}");
            foreach (var value in malfunction.PlayerOffsets)
            {
                RecedeMod.LogDebug($"    Player {value.Key}: {value.Value}");
            }
        }
    }

    [ClientRpc]
    public void SyncMalfunctionsClientRpc(NetworkTimeMachineMalfunctionTime[]? malfunctions)
    {
        RecedeMod.LogDebug($"Received {malfunctions.Length} malfunctions from server.");
        // Deserialize the malfunctions from the network format
        Malfunctions = new List<TimeMachineMalfunctionTime>();
        foreach (NetworkTimeMachineMalfunctionTime netTime in malfunctions)
        {
            Malfunctions.Add(new TimeMachineMalfunctionTime(netTime));
        }
        RecedeMod.LogDebug("Malfunction times:");
        foreach (var malfunction in Malfunctions)
        {
            RecedeMod.LogDebug($"- {malfunction.startTime} -");
            RecedeMod.LogDebug($"  PastOffset: {malfunction.PastOffset}");
            RecedeMod.LogDebug($"  FutureOffset: {malfunction.FutureOffset}");
            foreach (var value in malfunction.PlayerOffsets)
            {
                RecedeMod.LogDebug($"    Player {value.Key}: {value.Value}");
            }
        }
    }

    public void TriggerFX(){
        RecedeMoonController.Instance!.TransitionAnim.Play("TransitionFX");
        audioSource2D!.Play();
    }

    public void Update()
    {
        // Reassigned every frame so the bolts render for whichever camera is currently active.
        lightningEffectA!.Camera = StartOfRound.Instance.activeCamera;
        lightningEffectB!.Camera = StartOfRound.Instance.activeCamera;
        if (UpcomingMalfunction == null) return;
		// While disabled the index does not advance, so malfunctions that were due fire once it is
		// re-enabled, still spaced by the activation guard.
		if (Disabled.Value == true) return;
        ShowDemHands.CurrentTime = UpcomingMalfunction.startTime;

        // The snapshot is taken once per malfunction. SetValuesForPast stops this from repeating
        // on later frames.
        if (!UpcomingMalfunction.SetValuesForPast && RecedeTimeOfDay.Instance!.trueCurrentDayTime >= (UpcomingMalfunction.startTime + UpcomingMalfunction.PastOffset))
        {
            SavePastPositions();
            UpcomingMalfunction.SetValuesForPast = true;
            RecedeMod.LogInfo($"[TimeMachine] Setting past values for malfunction at {UpcomingMalfunction.startTime} (current time: {RecedeTimeOfDay.Instance.trueCurrentDayTime})");
        }

        if (RecedeTimeOfDay.Instance!.trueCurrentDayTime >= UpcomingMalfunction.startTime)
        {
            // Only trigger if enough time has passed since the last activation
            if (RecedeTimeOfDay.Instance.trueCurrentDayTime < lastActivationTrueTime + MalfunctionAnimationDuration)
                return;
            RecedeMod.LogMessage($"[TimeMachine] Activating malfunction! at {UpcomingMalfunction.startTime} (current time: {RecedeTimeOfDay.Instance.trueCurrentDayTime})");
            lastActivationTrueTime = RecedeTimeOfDay.Instance.trueCurrentDayTime;
            // Passes the malfunction object, not the index, because the index is incremented just
            // below.
            if (IsServer)
                StartCoroutine(WaitToShiftPlayers(UpcomingMalfunction));
            if (IsServer)
                ActivateTimeMachineServerRpc();
            // Every peer advances its own index by its own trueCurrentDayTime. Only the server's
            // timing drives the animation and the shift.
            NextMalfunctionIndex++;
        }
    }

    public void SavePastPositions()
    {
        foreach (var player in RecedeMoonController.Instance!.AllRecedePlayers)
        {
            player.UpdatePastPositions();
        }
    }

    [ServerRpc]
    public void ActivateTimeMachineServerRpc()
    {
        ActivateTimeMachineClientRpc();
    }

    [ClientRpc]
    public void ActivateTimeMachineClientRpc()
    {
        anim.Play("Activate");
        audioSource.Play();
        lightningEffectA.Trigger(18.0f);
        lightningEffectB.Trigger(18.0f);
        try
        {
            // Swallows any failure here, so the visuals above still play.
            lastActivationTrueTime = RecedeTimeOfDay.Instance.trueCurrentDayTime;
        }
        catch { }
    }

    private IEnumerator WaitToShiftPlayers(TimeMachineMalfunctionTime malfunction)
    {
        // The shift lands within the 20-second activation window.
        yield return new WaitForSeconds(17.5f);
        // An index is sent instead of the object, and each client resolves it against its own
        // synced list.
        ShiftTimeClientRpc(Malfunctions.IndexOf(malfunction));
    }

    [ClientRpc]
    public void ShiftTimeClientRpc(int malfunctionIndex)
    {
        ShiftTime(Malfunctions[malfunctionIndex]);
    }

    public void ShiftTime(TimeMachineMalfunctionTime UpcomingMalfunction)
    {
        if (UpcomingMalfunction == null) return;
        foreach (var player in RecedeMoonController.Instance!.AllRecedePlayers)
        {
            // Skips player slots nobody is controlling.
            if (!player.playerController.isPlayerControlled)
                continue;
            // Shows the tip only on the local player's machine, once per session, since the flag
            // is static.
            if (player.playerController.IsOwner && RecedeMod.SeenTimeTravelTip == false)
            {
                HUDManager.Instance.DisplayTip("Time Travel", "The ship is in it's own timeline represented by the cyan clock. Time travel won't effect it's midnight departure.");
                RecedeMod.SeenTimeTravelTip = true;
            }
            // Offsets are keyed by OwnerClientId. A player with no entry keeps their current
            // timeline.
            if (UpcomingMalfunction.PlayerOffsets.TryGetValue(player.playerController.OwnerClientId, out float offset))
            {
                RecedeTimeOfDay.Instance!.TimeTravelPlayer(
                    playerTimeTravling: player.playerController,
                    time: offset
                );

                // Restoring saved positions only applies to the past. An offset of 0 falls into
                // the else branch.
                if (offset < 0)  // setting past value because they're going to the past
                {
                    RecedeMod.LogInfo($"Shifting player {player.playerController.playerUsername} to the past by {-offset} seconds. Setting Pos Vals");
                    player.ApplyPastPositions();
                }
                else
                {
                    RecedeMod.LogInfo($"Shifting player {player.playerController.playerUsername} by {offset} seconds.");
                }
            }
            else
            {
                RecedeMod.LogWarning($"No time offset found for player {player.playerController.playerUsername} in malfunction at {UpcomingMalfunction.startTime}. Not shifting time.");
            }
        }
    }
}
