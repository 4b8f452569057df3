// Stand-in for Lethal Company's round classes (Assembly-CSharp): the types and fields the plug-ins use. Methods
// that a Harmony patch targets carry the game's names and parameter names and are NoInlining; each does the
// plain thing its name says. Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public enum DayMode { Dawn, Noon, Sundown, Midnight }
public enum LevelWeatherType { None = -1, DustClouds, Rainy, Stormy, Foggy, Flooded, Eclipsed }

public class SelectableLevel : ScriptableObject
{
    public string PlanetName = "";
    public string sceneName = "";
    public float OffsetFromGlobalTime;
    public float DaySpeedMultiplier = 1f;
    public List<SpawnableEnemyWithRarity> Enemies = new();
    public List<SpawnableEnemyWithRarity> OutsideEnemies = new();
    public List<SpawnableEnemyWithRarity> DaytimeEnemies = new();
}

[Serializable]
public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    public int rarity;
}

public class EndOfGameStats { public int daysSpent; }

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }
    public PlayerControllerB localPlayerController;
    void Awake() => Instance = this;
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }
    public PlayerControllerB[] allPlayerScripts = Array.Empty<PlayerControllerB>();
    public PlayerControllerB localPlayerController;
    public Camera activeCamera;
    public SelectableLevel currentLevel;
    public int randomMapSeed;
    public int connectedPlayersAmount;
    public int daysPlayersSurvivedInARow;
    public int collidersAndRoomMask = 2305;
    public EndOfGameStats gameStats = new();
    public UnityEvent StartNewRoundEvent = new();

    void Awake() => Instance = this;

    /// <summary>
    /// The game's Start does the round's setup; this stub's body is empty, so only a patch attached
    /// to it has any effect.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    /// <summary>Sets each other player's voice back to full volume.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePlayerVoiceEffects()
    {
        foreach (var player in allPlayerScripts)
            if (player != localPlayerController && player.voicePlayerState != null) player.voicePlayerState.Volume = 1f;
    }
}

/// <summary>Moves the day on: global time, the moon's time, the HUD clock and the day's events.</summary>
public class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance { get; private set; }
    public SelectableLevel currentLevel;
    public float globalTime;
    public float globalTimeSpeedMultiplier = 1f;
    public float globalTimeAtEndOfDay;
    public float currentDayTime;
    public float normalizedTimeOfDay;
    public float lengthOfHours = 60f;
    public int numberOfHours = 18;
    public float totalTime;
    public int hour;
    public bool currentDayTimeStarted;
    public DayMode dayMode;
    public LevelWeatherType currentLevelWeather = LevelWeatherType.None;
    public int daysUntilDeadline = 3;
    public int profitQuota = 130;

    void Awake()
    {
        Instance = this;
        totalTime = lengthOfHours * numberOfHours;
    }

    void Update()
    {
        if (!currentDayTimeStarted || currentLevel == null) return;
        globalTimeAtEndOfDay = totalTime / currentLevel.DaySpeedMultiplier - currentLevel.OffsetFromGlobalTime;
        globalTime = Mathf.Clamp(globalTime + Time.deltaTime * globalTimeSpeedMultiplier, 0f, globalTimeAtEndOfDay);
        currentDayTime = CalculatePlanetTime(currentLevel);
        normalizedTimeOfDay = currentDayTime / totalTime;
        hour = (int)(currentDayTime / lengthOfHours);
        HUDManager.Instance?.SetClock(normalizedTimeOfDay, numberOfHours);
        TimeOfDayEvents();
        if (globalTime >= globalTimeAtEndOfDay) currentDayTimeStarted = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float CalculatePlanetTime(SelectableLevel level) =>
        (globalTime + level.OffsetFromGlobalTime) * level.DaySpeedMultiplier % (totalTime + 1f);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float CalculatePlanetTimeClampToEndOfDay(SelectableLevel level) =>
        (Mathf.Clamp(globalTime, 0f, globalTimeAtEndOfDay) + level.OffsetFromGlobalTime) * level.DaySpeedMultiplier % (totalTime + 1f);

    /// <summary>Works out the day's phase from this.currentDayTime and shows it on the HUD when it changes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void TimeOfDayEvents()
    {
        DayMode phase = GetDayPhase(this.currentDayTime / totalTime);
        if (phase == dayMode) return;
        dayMode = phase;
        HUDManager.Instance?.SetClockIcon(dayMode);
    }

    public DayMode GetDayPhase(float time)
    {
        if (time >= 0.9f) return DayMode.Midnight;
        if (time >= 0.5f) return DayMode.Sundown;
        if (time >= 0.25f) return DayMode.Noon;
        return DayMode.Dawn;
    }
}

[Serializable]
public class HUDElement
{
    public CanvasGroup canvasGroup;
    public float targetAlpha = 1f;
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance { get; private set; }
    public GameObject HUDContainer;
    public HUDElement[] HUDElements = Array.Empty<HUDElement>();
    public HUDElement Clock = new();
    public Animator quotaAnimator;
    public TextMeshProUGUI clockNumber;
    public Image clockIcon;
    public Sprite[] clockIcons = Array.Empty<Sprite>();
    public TextMeshProUGUI spectatingPlayerText;
    public TextMeshProUGUI tipsPanelHeader;
    public TextMeshProUGUI tipsPanelBody;
    public Image holdingTwoHandedItem;
    public Image[] itemSlotIcons = Array.Empty<Image>();

    void Awake() => Instance = this;

    void Update()
    {
        foreach (var element in HUDElements)
            if (element.canvasGroup != null) element.canvasGroup.alpha = element.targetAlpha;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetClock(float timeNormalized, float numberOfHours, bool createNewLine = true)
    {
        int minutes = (int)(timeNormalized * (60f * numberOfHours)) + 360;
        int hours = minutes / 60;
        string newLine = createNewLine ? "\n" : " ";
        clockNumber.text = hours >= 24 ? "12:00" + newLine + "AM"
            : $"{(hours > 12 ? hours % 12 : hours)}:{minutes % 60:00}{newLine}{(hours < 12 ? "AM" : "PM")}";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetClockIcon(DayMode dayMode) => clockIcon.sprite = clockIcons[(int)dayMode];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSpectatingTextToPlayer(PlayerControllerB playerScript) =>
        spectatingPlayerText.text = "(Spectating: " + playerScript.playerUsername + ")";

    /// <summary>
    /// isWarning, useSave and prefsKey are ignored here, and no panel animation or sound plays; the
    /// game uses them to choose the warning style and, when saving, to show a tip only once.
    /// </summary>
    public void DisplayTip(string headerText, string bodyText, bool isWarning = false, bool useSave = false, string prefsKey = "LC_Tip1")
    {
        tipsPanelHeader.text = headerText;
        tipsPanelBody.text = bodyText;
    }

    /// <summary>
    /// The body is empty in this stub; the game's method blanks the HUD's control-tip lines.
    /// </summary>
    public void ClearControlTips() { }
}

/// <summary>Spawns the level's enemies: each hour's batch outside and one plotted enemy a vent; inside enemies
/// come out of their vent once the day reaches the vent's spawn time.</summary>
public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }
    public SelectableLevel currentLevel;
    public bool begunSpawningEnemies;
    public int currentHour;
    public int hourTimeBetweenEnemySpawnBatches = 2;
    public EnemyVent[] allEnemyVents = Array.Empty<EnemyVent>();
    public GameObject[] outsideAINodes = Array.Empty<GameObject>();
    public bool cannotSpawnMoreInsideEnemies;
    public float valueOfFoundScrapItems;
    public float totalScrapValueInLevel;
    public int minEnemiesToSpawn;
    public List<EnemyAI> SpawnedEnemies = new();
    public System.Random EnemySpawnRandom = new();

    void Awake() => Instance = this;

    public void BeginEnemySpawning()
    {
        EnemySpawnRandom = new System.Random(StartOfRound.Instance.randomMapSeed + 40);
        begunSpawningEnemies = true;
        if (allEnemyVents.Length != 0) PlotOutEnemiesForNextHour();
    }

    void Update()
    {
        if (!begunSpawningEnemies || !IsServer || TimeOfDay.Instance == null) return;
        SpawnInsideEnemiesFromVentsIfReady();
        if (TimeOfDay.Instance.hour >= currentHour + hourTimeBetweenEnemySpawnBatches) AdvanceHourAndSpawnNewBatchOfEnemies();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnInsideEnemiesFromVentsIfReady()
    {
        foreach (var vent in allEnemyVents)
            if (vent.occupied && TimeOfDay.Instance.currentDayTime >= vent.spawnTime) SpawnEnemyFromVent(vent);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AdvanceHourAndSpawnNewBatchOfEnemies()
    {
        currentHour += hourTimeBetweenEnemySpawnBatches;
        SpawnDaytimeEnemiesOutside();
        SpawnEnemiesOutside();
        if (allEnemyVents.Length != 0 && !cannotSpawnMoreInsideEnemies) PlotOutEnemiesForNextHour();
    }

    /// <summary>
    /// Plots at most one enemy, into the first free vent. The game's method plots a number drawn
    /// from the level's spawn curve and weighs enemy power levels and limits for each type.
    /// </summary>
    public void PlotOutEnemiesForNextHour()
    {
        var vent = allEnemyVents.FirstOrDefault(v => !v.occupied);
        var enemy = Pick(currentLevel.Enemies);
        if (vent == null || enemy == null) return;
        vent.enemyType = enemy;
        vent.spawnTime = (currentHour + (float)EnemySpawnRandom.NextDouble() * hourTimeBetweenEnemySpawnBatches) * TimeOfDay.Instance.lengthOfHours;
        vent.occupied = true;
    }

    public void SpawnEnemyFromVent(EnemyVent vent)
    {
        vent.occupied = false;
        SpawnEnemy(vent.enemyType, vent.transform.position);
    }

    public void SpawnEnemiesOutside() => SpawnEnemy(Pick(currentLevel.OutsideEnemies), OutsidePosition());
    public void SpawnDaytimeEnemiesOutside() => SpawnEnemy(Pick(currentLevel.DaytimeEnemies), OutsidePosition());

    EnemyType Pick(List<SpawnableEnemyWithRarity> enemies)
    {
        int total = enemies.Sum(e => e.rarity);
        if (total <= 0) return null;
        int roll = EnemySpawnRandom.Next(total);
        foreach (var e in enemies)
            if ((roll -= e.rarity) < 0) return e.enemyType;
        return null;
    }

    Vector3 OutsidePosition() =>
        outsideAINodes.Length == 0 ? Vector3.zero : outsideAINodes[EnemySpawnRandom.Next(outsideAINodes.Length)].transform.position;

    void SpawnEnemy(EnemyType enemyType, Vector3 position)
    {
        if (enemyType == null) return;
        var enemy = Instantiate(enemyType.enemyPrefab, position, Quaternion.identity);
        enemy.GetComponent<NetworkObject>().Spawn(true);
        SpawnedEnemies.Add(enemy.GetComponent<EnemyAI>());
        enemyType.numberSpawned++;
    }

    public Vector3 GetRandomNavMeshPositionInBoxPredictable(Vector3 pos, float radius = 10f, UnityEngine.AI.NavMeshHit navHit = default, System.Random randomSeed = null, int layerMask = -1)
    {
        var random = randomSeed ?? new System.Random();
        var point = pos + new Vector3((float)(random.NextDouble() * 2 - 1) * radius, 0f, (float)(random.NextDouble() * 2 - 1) * radius);
        return UnityEngine.AI.NavMesh.SamplePosition(point, out navHit, radius, layerMask) ? navHit.position : pos;
    }
}
