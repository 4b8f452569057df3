// The game's part of a round on Recede, played by the host part: the round (StartOfRound, TimeOfDay, the HUD,
// RoundManager, the players) and the scene NotezLevel4Recede with what it would hold (the moon controller, the
// true time, the time machine, the tesla coil). Shared by the example and the tests.
using System;
using BepInEx;
using BepInEx.Bootstrap;
using DigitalRuby.ThunderAndLightning;
using GameNetcodeStuff;
using RecedeMod;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class RecedeRound
{
    /// <summary>
    /// One name serves as the level's sceneName, the additive scene that Land loads, and the scene
    /// that the RecedeMod example unloads at the end.
    /// </summary>
    public const string SceneName = "NotezLevel4Recede";
    public SelectableLevel Level;
    public StartOfRound StartOfRound;
    public TimeOfDay TimeOfDay;
    public HUDManager HUD;
    public RoundManager RoundManager;
    public PlayerControllerB LocalPlayer;
    public PlayerControllerB RemotePlayer;
    /// <summary>
    /// Set by BuildScene.
    /// </summary>
    public RecedeMoonController Controller;
    public RecedeTimeOfDay RecedeTime;
    public RecedeTimeMachine TimeMachine;
    public RecedeTeslaCoilKillZone TeslaCoil;

    /// <summary>A new game with RecedeMod loaded by the BepInEx stand-in.</summary>
    public static BaseUnityPlugin StartGame()
    {
        // Clears the last game's objects, Harmony patches, RPC rules, loaded plug-ins and log
        // lines, so each load starts from nothing.
        Game.New();
        return Chainloader.Load(typeof(RecedeMod.RecedeMod));
    }

    /// <summary>Lands on Recede: builds the round and the moon's scene, and plays the frames in which they start.</summary>
    public static RecedeRound Land(int seed, LevelWeatherType weather)
    {
        var round = new RecedeRound();
        // The host must run before anything spawns a NetworkObject, because Game.Wake and the
        // player spawns in BuildRound rely on it.
        Game.StartHost();
        // The round's systems wake and set their static Instance fields before the scene is built,
        // so the scene's objects find them when they wake.
        round.BuildRound(seed, weather);
        SceneManager.LoadScene(SceneName, LoadSceneMode.Additive);
        round.BuildScene();
        // Plays two frames so every new object's Start has run before the day begins.
        World.Step(2);
        // TimeOfDay.Update returns at once until this flag is set, so the clock stays at zero
        // through the two start-up frames.
        round.TimeOfDay.currentDayTimeStarted = true;
        // The round-start event fires only after the scene's objects are awake, so any listener
        // they added in Awake or Start hears it.
        round.StartOfRound.StartNewRoundEvent.Invoke();
        // Starts enemy spawning, which seeds RoundManager's random with the map seed plus 40, so
        // the default seed of 1234 gives a seed of 1274.
        round.AfterLanding();
        return round;
    }

    void BuildRound(int seed, LevelWeatherType weather)
    {
        // With this level's defaults (DaySpeedMultiplier 1, OffsetFromGlobalTime 0) and
        // TimeOfDay's 60-second hours times 18 hours, the day ends when globalTime reaches 1080.
        Level = ScriptableObject.CreateInstance<SelectableLevel>();
        Level.PlanetName = "Recede";
        Level.sceneName = SceneName;
        // Game.Make leaves a parentless object inactive, so none of these components wakes until
        // Game.Wake below, after every field has been filled in.
        var systems = Game.Make("Systems", null, typeof(NetworkObject), typeof(GameNetworkManager), typeof(StartOfRound), typeof(TimeOfDay), typeof(RoundManager), typeof(HUDManager));
        StartOfRound = systems.GetComponent<StartOfRound>();
        TimeOfDay = systems.GetComponent<TimeOfDay>();
        RoundManager = systems.GetComponent<RoundManager>();
        HUD = systems.GetComponent<HUDManager>();
        StartOfRound.randomMapSeed = seed;
        // All three share one level object, so the enemies that AddEnemies adds later in this
        // method are also seen by RoundManager.
        StartOfRound.currentLevel = TimeOfDay.currentLevel = RoundManager.currentLevel = Level;
        TimeOfDay.currentLevelWeather = weather;
        // The HUD's clock text, icon and sprites must exist before TimeOfDay.Update calls SetClock
        // and SetClockIcon on the first day frame.
        BuildHud(systems.transform);
        // Runs before the systems wake, so the vents and outside nodes are in place when spawning
        // begins.
        AddEnemies();
        // Client id 0 is the host; id 1 is another client.
        LocalPlayer = MakePlayer("Local", 0, systems.transform);
        RemotePlayer = MakePlayer("Remote", 1, systems.transform);
        StartOfRound.allPlayerScripts = new[] { LocalPlayer, RemotePlayer };
        // The same player counts as local for both StartOfRound and GameNetworkManager.
        StartOfRound.localPlayerController = systems.GetComponent<GameNetworkManager>().localPlayerController = LocalPlayer;
        StartOfRound.activeCamera = LocalPlayer.gameplayCamera;
        StartOfRound.connectedPlayersAmount = 1;
        // Activates the systems object and spawns its NetworkObject; each component's Awake then
        // sets its static Instance.
        Game.Wake(systems.transform);
        LocalPlayer.GetComponent<NetworkObject>().Spawn();
        // Spawned with client 1 as owner, so on the host this player is not owned locally, unlike
        // the local player, which Spawn leaves with the server.
        RemotePlayer.GetComponent<NetworkObject>().SpawnWithOwnership(1);
    }

    /// <summary>The level's enemies and vents (RecedeRound.Enemies.cs).</summary>
    partial void AddEnemies();
    /// <summary>What happens once the round has started (RecedeRound.Enemies.cs).</summary>
    partial void AfterLanding();

    /// <summary>
    /// The children are given a parent, so Game.Make leaves them active; they wake with the systems
    /// object.
    /// </summary>
    void BuildHud(Transform parent)
    {
        HUD.HUDContainer = Game.Make("HUDContainer", parent);
        var clock = Game.Make("Clock", HUD.HUDContainer.transform, typeof(CanvasGroup), typeof(TextMeshProUGUI), typeof(Image));
        HUD.Clock = new HUDElement { canvasGroup = clock.GetComponent<CanvasGroup>() };
        HUD.HUDElements = new[] { HUD.Clock };
        HUD.clockNumber = clock.GetComponent<TextMeshProUGUI>();
        HUD.clockIcon = clock.GetComponent<Image>();
        // Builds one sprite per DayMode name, in enum order, so SetClockIcon's index (int)dayMode,
        // from 0 to 3, always points at a sprite.
        HUD.clockIcons = Array.ConvertAll(Enum.GetNames(typeof(DayMode)), n => new Sprite { name = n });
        HUD.quotaAnimator = Game.Make("ProfitQuota", HUD.HUDContainer.transform, typeof(Animator)).GetComponent<Animator>();
        HUD.quotaAnimator.SetBool("visible", true);
        HUD.spectatingPlayerText = Game.Make("Spectating", HUD.HUDContainer.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        HUD.tipsPanelHeader = Game.Make("TipHeader", HUD.HUDContainer.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        HUD.tipsPanelBody = Game.Make("TipBody", HUD.HUDContainer.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        HUD.holdingTwoHandedItem = Game.Make("TwoHanded", HUD.HUDContainer.transform, typeof(Image)).GetComponent<Image>();
        // The array of four only sets the count: each element becomes a new slot image.
        HUD.itemSlotIcons = Array.ConvertAll(new int[4], _ => Game.Make("Slot", HUD.HUDContainer.transform, typeof(Image)).GetComponent<Image>());
    }

    /// <summary>
    /// The player is activated here, but its NetworkObject is spawned later by BuildRound, after
    /// the systems have woken.
    /// </summary>
    static PlayerControllerB MakePlayer(string name, ulong clientId, Transform parent)
    {
        var go = Game.Make(name, null, typeof(NetworkObject), typeof(PlayerControllerB), typeof(Animator), typeof(CapsuleCollider), typeof(AudioSource));
        go.tag = "Player";
        var player = go.GetComponent<PlayerControllerB>();
        player.playerUsername = name;
        player.playerClientId = clientId;
        player.playerBodyAnimator = go.GetComponent<Animator>();
        // UpdatePlayerVoiceEffects skips any player whose voice state is null, so each player is
        // given one.
        player.voicePlayerState = new Dissonance.VoicePlayerState();
        var model = Game.Make("ScavengerModel", go.transform, typeof(SkinnedMeshRenderer));
        player.thisPlayerModel = model.GetComponent<SkinnedMeshRenderer>();
        // The RecedeMod example prints the remote player's material name, so this name shows
        // whether the player is drawn with their own suit or with another material.
        player.thisPlayerModel.material = new Material { name = "Suit0" };
        player.gameplayCamera = Game.Make("Camera", go.transform, typeof(Camera)).GetComponent<Camera>();
        go.SetActive(true);
        return player;
    }

    /// <summary>
    /// Every parentless root stays inactive until the single Game.Wake call at the end, so each
    /// one's fields are filled in before its Awake.
    /// </summary>
    void BuildScene()
    {
        var controller = Game.Make("RecedeMoonController", null, typeof(NetworkObject), typeof(RecedeMoonController));
        Controller = controller.GetComponent<RecedeMoonController>();
        Controller.TransitionAnim = Game.Make("TransitionFX", controller.transform, typeof(Animator)).GetComponent<Animator>();
        RecedeTime = Game.Make("RecedeTimeOfDay", null, typeof(NetworkObject), typeof(RecedeTimeOfDay)).GetComponent<RecedeTimeOfDay>();

        var machine = Game.Make("TimeMachine", null, typeof(NetworkObject), typeof(AudioSource), typeof(Clockhands), typeof(RecedeTimeMachine));
        Game.Make("Model", machine.transform, typeof(Animator));
        TimeMachine = machine.GetComponent<RecedeTimeMachine>();
        TimeMachine.audioSource2D = Game.Make("Audio2D", machine.transform, typeof(AudioSource)).GetComponent<AudioSource>();
        TimeMachine.lightningEffectA = MakeLightning("LightningA", machine.transform);
        TimeMachine.lightningEffectB = MakeLightning("LightningB", machine.transform);
        var hands = machine.GetComponent<Clockhands>();
        // Clockhands moves no hands unless Running is set, and the hour and minute hands must be
        // assigned before the machine wakes.
        hands.Running = true;
        hands.HourHand = Game.Make("HourHand", machine.transform).transform;
        hands.MinuteHand = Game.Make("MinuteHand", machine.transform).transform;

        var coil = Game.Make("TeslaCoil", null, typeof(NetworkObject), typeof(BoxCollider), typeof(AudioSource), typeof(RecedeTeslaCoilKillZone));
        // The RecedeMod example moves the local player to this position before calling the coil's
        // OnTriggerEnter with that player's collider.
        coil.transform.position = new Vector3(40f, 0f, 40f);
        // Makes the box a trigger, so contacts reach OnTriggerEnter rather than causing
        // collisions.
        coil.GetComponent<BoxCollider>().isTrigger = true;
        TeslaCoil = coil.GetComponent<RecedeTeslaCoilKillZone>();
        TeslaCoil.audioSource = coil.GetComponent<AudioSource>();
        TeslaCoil.zapSound = new AudioClip { name = "Zap" };
        TeslaCoil.zapfarSound = new AudioClip { name = "ZapFar" };
        TeslaCoil.lightningEffect = MakeLightning("Lightning", coil.transform);

        // Each root must carry a NetworkObject, because Wake spawns it; all four were made with
        // one.
        Game.Wake(Controller, RecedeTime, TimeMachine, TeslaCoil);
    }

    static LightningBoltPrefabScript MakeLightning(string name, Transform parent)
    {
        // The bolt's Destination is a separate child of the same parent, not the bolt object
        // itself.
        var lightning = Game.Make(name, parent, typeof(LightningBoltPrefabScript)).GetComponent<LightningBoltPrefabScript>();
        lightning.Destination = Game.Make(name + "Destination", parent);
        return lightning;
    }

    /// <summary>Plays the rest of the day, to the ship's midnight departure.</summary>
    public void PlayDay()
    {
        while (TimeOfDay.currentDayTimeStarted) World.RunFor(10f);
    }
}
