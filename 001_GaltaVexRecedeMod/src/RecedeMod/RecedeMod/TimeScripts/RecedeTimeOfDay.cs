/*
 * Keeps a local "true" day time by subtracting a time-travel offset from the game's TimeOfDay
 * clock each frame. Time-travel requests from any client go through a server RPC to a client RPC,
 * so every client records the traveller's timeline and offset. Only the locally owned player's
 * travel changes the offset that feeds the true time and CalculatePlanetTime.
 */
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using NotezyLib.Utils;
using Unity.Netcode;
using UnityEngine;

namespace RecedeMod;

public class RecedeTimeOfDay : NetworkBehaviour
{
	[Header("Time")]
	public SelectableLevel currentLevel = null;
	public float trueCurrentDayTime;
	public int trueHour;
	public int truePreviousHour;
    public float TimeTravelOffset = 0f;
    public bool FirstTimeTravel = true;
    public static RecedeTimeOfDay? Instance { get; private set; }

	private string amPM = "AM";
	private string newLine = "\n";


    /// <summary>
    /// Singleton: the first instance wins, and any later one destroys its whole GameObject, not
    /// just this component.
    /// </summary>
    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }


	public TimeOfDay TimeOfDay{
		get {
			return TimeOfDay.Instance;
		}
	}

	public float trueNormalizedTimeOfDay
	{
		get
		{
			return trueCurrentDayTime / TimeOfDay.totalTime;
		}
	}

	private void Start()
	{
		currentLevel = StartOfRound.Instance.currentLevel;
	}

	private void Update()
	{
		if(GameNetworkManager.Instance == null || GameNetworkManager.Instance.localPlayerController == null){
			return;
		}
		if(RecedeMoonController.Instance == null){
			return;
		}
		// Before the day clock starts, trueCurrentDayTime keeps its last value.
		if (TimeOfDay.currentDayTimeStarted)
		{
			MoveTimeOfDay();
		}
	}

	/// <summary>
	/// Example: currentDayTime 300 with an offset of -60 gives a true time of 360; an offset of 0
	/// leaves the game clock unchanged.
	/// </summary>
	private void MoveTimeOfDay(){
		trueCurrentDayTime = TimeOfDay.currentDayTime - TimeTravelOffset;
	}

	public void TimeTravel(float time)
	{
		RecedeMod.LogMessage($"RecedeMod: Time traveling by {time} seconds!");
		TimeTravelServerRpc(StartOfRound.Instance.localPlayerController.OwnerClientId, time);
	}

	/// <summary>
	/// RequireOwnership is false so any client may call this; the server only relays the request to
	/// every client.
	/// </summary>
	[ServerRpc(RequireOwnership = false)]
    public void TimeTravelServerRpc(ulong playerID, float TimeTravelOffset)
    {
        TimeTravelClientRpc(playerID, TimeTravelOffset);
    }
    
    [ClientRpc]
    public void TimeTravelClientRpc(ulong playerID, float TimeTravelOffset)
    {
        TimeTravelPlayer(PlayerUtils.GetPlayerByClientId(playerID), TimeTravelOffset);
    }

	/// <summary>
	/// The sign of time picks the timeline: zero is Present, positive is Future and negative is
	/// Past. Every client stores it on the traveller's RecedePlayer, but only the owning client
	/// copies it into this instance's offset, and its first travel turns on the second clock.
	/// </summary>
	public void TimeTravelPlayer(PlayerControllerB playerTimeTravling, float time){
		RecedePlayer recedePlayer = playerTimeTravling.GetComponent<RecedePlayer>();
		if(time == 0){
			recedePlayer.CurrentTimeline = RecedeTimeline.Present;
		}else if(time > 0){
			recedePlayer.CurrentTimeline = RecedeTimeline.Future;
		}else{
			recedePlayer.CurrentTimeline = RecedeTimeline.Past;
		}
		recedePlayer.TimeTravelOffset = time;

		RecedeMod.LogInfo( $"RecedeMod: {playerTimeTravling.playerUsername} is time traveling by {time} seconds into the {recedePlayer.CurrentTimeline}!");
        if (playerTimeTravling.IsOwner)
        {
            TimeTravelOffset = time;
            if (FirstTimeTravel)
            {
                FirstTimeTravel = false;
                RecedeMoonController.Instance!.clock2Enabled = true;
            }
        }
	}

	public string GetFormmatedTime(float timeNormalized, float numberOfHours, bool createNewLine = true)
	{
		// Adding 360 minutes makes normalized 0 read 6 AM. Example: 0.5 over 18 hours gives 540 +
		// 360 = 900 minutes, which is hour 15 and PM; 15 % 12 = 3, so "03:00" trims to "3:00".
		// Hour 12 is not reduced and reads 12 PM.
		int totalMinutes = (int)(timeNormalized * (60f * numberOfHours)) + 360;
		int hours = totalMinutes / 60;
		if (!createNewLine)
		{
			newLine = " ";
		}
		else
		{
			newLine = "\n";
		}
		amPM = newLine + "AM";
		if (hours >= 24)
		{
			return "12:00" + newLine + "AM";
		}
		if (hours < 12)
		{
			amPM = newLine + "AM";
		}
		else
		{
			amPM = newLine + "PM";
		}
		if (hours > 12)
		{
			hours %= 12;
		}
		int minutes = totalMinutes % 60;
		return string.Format("{0:00}:{1:00}", hours, minutes).TrimStart('0') + amPM;
	}

	public float CalculatePlanetTime(SelectableLevel level)
	{
		// The offset is added after the modulo, so the result can pass totalTime or drop below
		// zero.
		return ((TimeOfDay.globalTime + level.OffsetFromGlobalTime) * level.DaySpeedMultiplier) % (TimeOfDay.totalTime + 1) + TimeTravelOffset;
	}

	/// <summary>
	/// This uses the same formula, but global time is held within the day and no time-travel offset
	/// is added.
	/// </summary>
	public float CalculatePlanetTimeClampToEndOfDay(SelectableLevel level)
	{
		// Clamp the global time to be between 0 and the end-of-day global time
		float clampedGlobalTime = Mathf.Clamp(TimeOfDay.globalTime, 0, TimeOfDay.globalTimeAtEndOfDay);
		
		// Calculate the time as usual
		return ((clampedGlobalTime + level.OffsetFromGlobalTime) * level.DaySpeedMultiplier) % (TimeOfDay.totalTime + 1);
	}
}
