/*
 * Describes one time-machine malfunction: its start time, one past and one future offset rolled
 * for the whole event, and the offset assigned to each controlled player, keyed by client id. The
 * rolling constructor draws everything from a supplied System.Random. A given seed therefore gives
 * the same result for the same player order. NetworkTimeMachineMalfunctionTime flattens the
 * dictionary into a PlayerOffsetData array for Netcode, and the third constructor rebuilds the
 * dictionary on the receiving side.
 */
namespace RecedeMod;

using System;
using System.Collections.Generic;
using GameNetcodeStuff;
using Unity.Netcode;
using BepInEx;
using HarmonyLib;
using NotezyLib.Utils;

public class TimeMachineMalfunctionTime
{
    public float startTime;
    public float PastOffset;
    public float FutureOffset;
    /// <summary>
    /// Only players that were controlled when the rolling constructor ran get an entry. Other
    /// players are absent rather than zero.
    /// </summary>
    public Dictionary<ulong, float> PlayerOffsets = new Dictionary<ulong, float>();

    public bool SetValuesForPast = false;

    /// <summary>
    /// Leaves startTime and both offsets at 0 and PlayerOffsets empty.
    /// </summary>
    public TimeMachineMalfunctionTime()
    {

    }
    
    public TimeMachineMalfunctionTime(float startTime, System.Random random)
    {
        this.startTime = startTime;
        int minFutureOffset = 25;
        int maxFutureOffset = 100;
        int minPastOffset = -100;
        int maxPastOffset = -25;

        // The upper bound of Next is exclusive, hence the +1. PastOffset is a whole number from
        // -100 to -25 and FutureOffset from 25 to 100, both inclusive.
        PastOffset = random.Next(minPastOffset, maxPastOffset + 1);
        FutureOffset = random.Next(minFutureOffset, maxFutureOffset + 1);

        // Reads RecedeMoonController.Instance without a check, so it must exist when this
        // constructor runs.
        foreach (var player in RecedeMoonController.Instance.AllRecedePlayers)
        {
            if (!player.playerController.isPlayerControlled) continue;
            
            // Determine time travel type with weighted chances
            int timeRoll = random.Next(0, 101);
            float personalOffset;
            
            if (timeRoll < 5)
            {
                // No time travel (stays in their current timeline)
                personalOffset = 0f;
            }
            else if (timeRoll < 45)
            {
                // Future time travel
                personalOffset = FutureOffset;
            }
            else
            {
                // Past time travel
                personalOffset = PastOffset;
            }
            
            // Uses indexer assignment, so a repeated client id overwrites the earlier entry
            // instead of throwing.
            PlayerOffsets[player.playerController.OwnerClientId] = personalOffset;
            RecedeMod.LogDebug($"Player {player.playerController.OwnerClientId} assigned time offset: {personalOffset} rooll: {timeRoll}");
        }
    }

    /// <summary>
    /// If the array holds the same PlayerId twice, the later entry's offset wins.
    /// </summary>
    public TimeMachineMalfunctionTime(NetworkTimeMachineMalfunctionTime netMalfunction)
    {
        startTime = netMalfunction.startTime;
        PastOffset = netMalfunction.PastOffset;
        FutureOffset = netMalfunction.FutureOffset;
        SetValuesForPast = netMalfunction.SetValuesForPast;
        PlayerOffsets = new Dictionary<ulong, float>();
        
        // Deserialize player offsets from network struct
        foreach (var playerOffset in netMalfunction.PlayerOffsets)
        {
            PlayerOffsets[playerOffset.PlayerId] = playerOffset.TimeOffset;
        }
    }
}

// Network serialization structures
public struct NetworkTimeMachineMalfunctionTime : INetworkSerializable
{
    public float startTime;
    public float PastOffset;
    public float FutureOffset;
    public PlayerOffsetData[] PlayerOffsets;

    public bool SetValuesForPast;

    public NetworkTimeMachineMalfunctionTime(TimeMachineMalfunctionTime malfunction)
    {
        PlayerOffsets = new PlayerOffsetData[0];
        startTime = malfunction.startTime;
        PastOffset = malfunction.PastOffset;
        FutureOffset = malfunction.FutureOffset;
        SetValuesForPast = malfunction.SetValuesForPast;

        List<PlayerOffsetData> offsetDataList = new List<PlayerOffsetData>();
        // Dictionary enumeration order becomes array order. Readers look entries up by PlayerId,
        // so the order carries no meaning.
        foreach (var kvp in malfunction.PlayerOffsets)
        {
            offsetDataList.Add(new PlayerOffsetData { PlayerId = kvp.Key, TimeOffset = kvp.Value });
        }
        PlayerOffsets = offsetDataList.ToArray();
    }

    /// <summary>
    /// Reading and writing go through the same sequence: startTime, PastOffset, FutureOffset,
    /// SetValuesForPast, the count, then each entry's PlayerId and TimeOffset. Reordering any step
    /// breaks decoding on the other side.
    /// </summary>
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref startTime);
        serializer.SerializeValue(ref PastOffset);
        serializer.SerializeValue(ref FutureOffset);
        serializer.SerializeValue(ref SetValuesForPast);

        // A null array is written as count 0 and therefore arrives as an empty array.
        int length = PlayerOffsets == null ? 0 : PlayerOffsets.Length;
        serializer.SerializeValue(ref length);

        if (serializer.IsReader)
        {
            // When reading, the array is sized from the received count before the entries are
            // filled in.
            PlayerOffsets = new PlayerOffsetData[length];
        }
        for (int n = 0; n < length; ++n)
        {
            if (PlayerOffsets == null) return;
            // Calling the method on an array element of struct type works on the slot itself, so
            // read values land in the array.
            PlayerOffsets[n].NetworkSerialize(serializer);
        }
    }

    /// <summary>
    /// Scans linearly and returns the first match. On a miss or a null array it returns false with
    /// timeOffset 0.
    /// </summary>
    public bool TryGetPlayerOffset(ulong playerId, out float timeOffset)
    {
        timeOffset = 0f;
        if (PlayerOffsets == null) return false;
        foreach (var playerOffset in PlayerOffsets)
        {
            if (playerOffset.PlayerId == playerId)
            {
                timeOffset = playerOffset.TimeOffset;
                return true;
            }
        }
        return false;
    }
}

[System.Serializable]
public struct PlayerOffsetData : INetworkSerializable
{
    public ulong PlayerId;
    public float TimeOffset;
    
    public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
    {
        serializer.SerializeValue(ref PlayerId);
        serializer.SerializeValue(ref TimeOffset);
    }
}
