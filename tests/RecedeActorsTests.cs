/*
 * Xunit tests that land a seeded Recede round and check how its actors behave. The actors covered
 * are enemies given existence times and echo visibility, players on other timelines, the tesla
 * coil, dropping items by slot with battery sync, and the huddling and position-prediction
 * helpers. Most tests start from Land, then move time forward with World.Step and World.RunFor.
 * They read the shared RecedeMoonController and RecedeTimeOfDay singletons and search the captured
 * logger lines for expected warnings.
 */
using System.Linq;
using GameNetcodeStuff;
using RecedeMod;
using RecedeMod.MoonPatches;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class RecedeActorsTests
{
    /// <summary>
    /// Every line written to the BepInEx logger so far; tests search it for messages from the code
    /// under test.
    /// </summary>
    static string[] Log => BepInEx.Logging.Logger.Lines.ToArray();
    static RecedeMoonController Controller => RecedeMoonController.Instance;

    static RecedeRound Land()
    {
        // Starts the game, lands with seed 1234 and no weather, then steps three frames so the
        // tests see the round after its first updates.
        RecedeRound.StartGame();
        var round = RecedeRound.Land(1234, LevelWeatherType.None);
        World.Step(3);
        return round;
    }

    static RecedePlayer Recede(PlayerControllerB player) => player.GetComponent<RecedePlayer>();

    /// <summary>
    /// Builds a lamp holding a battery with the given charge and places it 1.5 units above the
    /// player in the held state, with physics and meshes off. It then spawns it on the network and
    /// stores it in the given slot, returning the item.
    /// </summary>
    static GrabbableObject GiveItem(PlayerControllerB player, int slot, float charge)
    {
        var item = new GameObject("Lamp", typeof(NetworkObject), typeof(MeshRenderer), typeof(BoxCollider)).AddComponent<GrabbableObject>();
        item.itemProperties = ScriptableObject.CreateInstance<Item>();
        item.insertedBattery = new Battery(false, charge);
        item.transform.SetParent(player.transform, false);
        item.transform.localPosition = Vector3.up * 1.5f;
        item.isHeld = true;
        item.playerHeldBy = player;
        item.EnablePhysics(false);
        item.EnableItemMeshes(false);
        // Spawning gives the item a live NetworkObject, which the drop and battery-sync RPCs refer
        // to.
        item.NetworkObject.Spawn();
        return player.ItemSlots[slot] = item;
    }

    [Fact]
    public void EnemiesThatNeverTargetPlayersAreImmuneOnce()
    {
        // Landing twice checks that the immune list is filled only once: Manticoil must appear
        // exactly once, not duplicated by the second round, and Nutcracker must never be on it.
        Land();
        Land();
        Assert.Single(EnemyAIPatch.RecedeImmuneEnemies, "Manticoil");
        Assert.DoesNotContain("Nutcracker", EnemyAIPatch.RecedeImmuneEnemies);
    }

    [Theory]
    [InlineData("Nutcracker", true)]
    [InlineData("GIRL", false)]
    public void EnemyStartingOnRecedeExistsFromNowUnlessImmune(string name, bool inTime)
    {
        var round = Land();
        World.RunFor(30f);
        // Clones the nutcracker prefab but renames its enemy type, so immunity rests on the name
        // alone: Nutcracker gets a RecedeEnemy, GIRL does not.
        var enemy = Object.Instantiate(round.Nutcracker.enemyPrefab).GetComponent<EnemyAI>();
        enemy.enemyType = ScriptableObject.CreateInstance<EnemyType>();
        enemy.enemyType.enemyName = name;
        enemy.creatureAnimator.Play("Spawn");
        // Read after 30 seconds of play so the expected time isn't the start of the day; an enemy
        // that starts on its spawn animation must record exactly this moment.
        float now = RecedeTimeOfDay.Instance.trueNormalizedTimeOfDay;
        World.Step(2);
        var recede = enemy.GetComponent<RecedeEnemy>();
        Assert.Equal(inTime, recede != null);
        if (!inTime) return;
        Assert.Equal(now, recede.NormalizedExistanceTime);
        // The spawn animation is stored as the animator hash of the state, in text form, not as
        // the state name.
        Assert.Equal(Animator.StringToHash("Spawn").ToString(), recede.SpawnAnimationName);
        var v = recede.visibility;
        Assert.Equal((HideCondition.ExistanceTime, RecedeHideMethod.ChangeMaterial, "BaseEchoMaterial"), (v.HideCondition, v.HideMethod, v.HiddenMaterial.name));
        // A new existence time set on the enemy must reach its visibility component after one
        // step.
        recede.NormalizedExistanceTime = 0.7f;
        World.Step();
        Assert.Equal(0.7f, v.NormalizedExistanceTime);
    }

    [Fact]
    public void ControllerPreSpawnsTheDaysEnemiesAndGivesThemExistenceTimes()
    {
        var round = Land();
        // All 36 of the day's enemies are spawned at landing while the hour is still 0.
        Assert.Equal(36, round.RoundManager.SpawnedEnemies.Count);
        Assert.Equal(0, round.RoundManager.currentHour);
        World.RunFor(2.5f);
        var enemies = Object.FindObjectsOfType<RecedeEnemy>();
        // Of the 36 spawned, 18 carry RecedeEnemy after 2.5 seconds, each with an existence time
        // between 0.15 and 0.9 of the day and one sync log line apiece.
        Assert.Equal(18, enemies.Length);
        Assert.All(enemies, e => Assert.InRange(e.visibility.NormalizedExistanceTime, 0.15f, 0.9f));
        Assert.Equal(18, Log.Count(l => l.Contains("synced with NormalizedExistanceTime")));
        // A zero spawn time on the first vent would normally allow a spawn; two hours later the
        // count is still 36, so the pre-spawned list is not added to.
        round.RoundManager.allEnemyVents[0].spawnTime = 0f;
        World.RunFor(125f);
        Assert.Equal(36, round.RoundManager.SpawnedEnemies.Count);
        Assert.Equal(2, round.RoundManager.currentHour);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PastTwoMinutesAnEnemyExistsFromNowUnlessForcedRandom(bool forceRandom)
    {
        Land();
        // 125 seconds puts the round past the two-minute mark the test name refers to.
        World.RunFor(125f);
        var enemy = Object.FindObjectOfType<RecedeEnemy>();
        Controller.AssignRecedeEnemyToExistance(enemy, forceRandom);
        // Without forceRandom the existence time equals the current true normalized time exactly;
        // with it, the assertion requires some other value.
        Assert.Equal(!forceRandom, enemy.NormalizedExistanceTime == RecedeTimeOfDay.Instance.trueNormalizedTimeOfDay);
    }

    [Fact]
    public void EnemiesFromLaterCannotReachAPlayer()
    {
        var round = Land();
        World.RunFor(100f);
        // After 100 seconds of play, a −60 offset puts the local player at about 40 true seconds.
        round.RecedeTime.TimeTravel(-60f);
        World.Step();
        var nutcracker = Object.FindObjectOfType<NutcrackerEnemyAI>();
        // The nutcracker now exists from 30 true seconds ago, about 70. It is from later for the
        // local player at about 40, but already present for the remote player in the present.
        nutcracker.GetComponent<RecedeEnemy>().NormalizedExistanceTime = (RecedeTimeOfDay.Instance.trueCurrentDayTime - 30f) / round.TimeOfDay.totalTime;
        // Each pass moves one player onto the nutcracker and the other 500 units away, so only one
        // candidate is in range.
        foreach (var (player, other, reaches) in new[] { (round.LocalPlayer, round.RemotePlayer, false), (round.RemotePlayer, round.LocalPlayer, true) })
        {
            player.isInsideFactory = true;
            player.transform.position = nutcracker.transform.position;
            other.transform.position = Vector3.one * 500f;
            Assert.Equal(reaches, nutcracker.PlayerIsTargetable(player));
            Assert.Equal(reaches ? player : null, nutcracker.CheckLineOfSightForPlayer());
            Assert.Equal(reaches ? player : null, nutcracker.CheckLineOfSightForClosestPlayer());
            // The local check fails in both passes: first the local player is behind the enemy's
            // time, then the local player is the one far away.
            Assert.False(nutcracker.CheckLineOfSightForLocalPlayer());
        }
    }

    [Fact]
    public void PlayerOnAnotherTimelineIsAnEchoWithAMutedVoice()
    {
        var round = Land();
        var remote = round.RemotePlayer;
        // Gives the remote player suit 1 with a material named Suit1, so restoring its look can be
        // checked by name.
        var suit = new GameObject("Suit").AddComponent<UnlockableSuit>();
        suit.suitID = remote.currentSuitID = 1;
        suit.suitMaterial = new Material { name = "Suit1" };
        // Sends client 1 thirty seconds back while the local player stays in the present. The
        // remote then shows as an echo: echo material, collider off, audio muted and voice volume
        // zero.
        RecedeTimeOfDay.Instance.TimeTravelServerRpc(1, -30f);
        World.Step(2);
        round.StartOfRound.UpdatePlayerVoiceEffects();
        Assert.Equal("BaseEchoMaterial", remote.thisPlayerModel.material.name);
        Assert.False(remote.GetComponent<Collider>().enabled);
        Assert.True(remote.GetComponent<AudioSource>().mute);
        Assert.Equal(0f, remote.voicePlayerState.Volume);
        // Returning client 1 to the present restores the suit material, the collider and full
        // voice volume.
        RecedeTimeOfDay.Instance.TimeTravelServerRpc(1, 0f);
        World.Step(2);
        round.StartOfRound.UpdatePlayerVoiceEffects();
        Assert.Equal("Suit1", remote.thisPlayerModel.material.name);
        Assert.True(remote.GetComponent<Collider>().enabled);
        Assert.Equal(1f, remote.voicePlayerState.Volume);
        // With both players shifted by the same 45 seconds, the remote is shown in its suit again.
        RecedeTimeOfDay.Instance.TimeTravelServerRpc(1, 45f);
        World.Step();
        round.RecedeTime.TimeTravel(45f);
        World.Step(2);
        Assert.Equal("Suit1", remote.thisPlayerModel.material.name);
    }

    [Theory]
    [InlineData(RecedeHideMethod.ChangeMaterial)]
    [InlineData(RecedeHideMethod.DisableRenderer)]
    public void EchoHidesByItsMethodAndPutsAllBackOnDestroy(RecedeHideMethod method)
    {
        var round = Land();
        // A child bolt has a line renderer and an audio source that is already muted. This checks
        // that the line's material is never swapped and that pre-muted audio stays muted.
        var enemy = Object.Instantiate(round.Nutcracker.enemyPrefab);
        var line = new GameObject("Bolt", typeof(LineRenderer), typeof(AudioSource)).GetComponent<LineRenderer>();
        var quiet = line.GetComponent<AudioSource>();
        quiet.mute = true;
        line.transform.SetParent(enemy.transform, false);
        line.material = new Material { name = "Bolt" };
        World.Step();
        var visibility = enemy.GetComponent<RecedeVisibilty>();
        var listed = new GameObject("Listed");
        // An extra listed object is expected to stay active under ChangeMaterial and be
        // deactivated under DisableRenderer.
        visibility.GameObjects.Add(new RecedeVisGameObject(listed, true));
        int fired = 0;
        visibility.OnTimelineChanged.AddListener(() => fired++);
        // Existence time 0.9 lies ahead of the early-morning current time, so the enemy becomes
        // hidden after two steps.
        enemy.GetComponent<RecedeEnemy>().NormalizedExistanceTime = 0.9f;
        World.Step(2);
        // The hide method is changed after the enemy is already hidden, so switching methods must
        // reapply the hiding.
        visibility.HideMethod = method;
        World.Step();
        var mesh = enemy.GetComponent<MeshRenderer>();
        bool echo = method == RecedeHideMethod.ChangeMaterial;
        Assert.Equal(echo ? "BaseEchoMaterial" : "Nutcracker", mesh.material.name);
        Assert.Equal((echo, false, "Bolt", false, true, echo, true), (mesh.enabled, line.enabled, line.material.name, enemy.GetComponent<Collider>().enabled, enemy.GetComponent<AudioSource>().mute, listed.activeSelf, quiet.mute));
        // The timeline-change event fires once on hiding; switching to DisableRenderer fires it a
        // second time.
        Assert.Equal(echo ? 1 : 2, fired);
        // Destroying the visibility component must put every renderer, collider, audio source and
        // listed object back, while the pre-muted source stays muted.
        Object.Destroy(visibility);
        World.Step();
        Assert.Equal(("Nutcracker", true, true, true, false, true, true), (mesh.material.name, mesh.enabled, line.enabled, enemy.GetComponent<Collider>().enabled, enemy.GetComponent<AudioSource>().mute, listed.activeSelf, quiet.mute));
    }

    [Theory]
    [InlineData(false, "\n<color=#00FFFF>(Past)</color>")]
    [InlineData(true, "")]
    public void SpectatorIsResetAndSeesTheSpectatedPlayersTimeline(bool backToPresent, string line)
    {
        var round = Land();
        // The local player is dead and spectating the remote, so the spectator text follows the
        // remote's timeline: a cyan "(Past)" line while it is 30 seconds back, nothing once it
        // returns.
        round.LocalPlayer.isPlayerDead = true;
        round.LocalPlayer.spectatedPlayerScript = round.RemotePlayer;
        RecedeTimeOfDay.Instance.TimeTravelServerRpc(1, -30f);
        World.Step();
        if (backToPresent) RecedeTimeOfDay.Instance.TimeTravelServerRpc(1, 0f);
        World.Step();
        Assert.Equal("(Spectating: Remote)" + line, round.HUD.spectatingPlayerText.text);
    }

    [Fact]
    public void PlayerWalkingIntoTeslaCoilIsElectrocutedAndBoltFollowsBody()
    {
        var round = Land();
        var coil = round.TeslaCoil;
        var bolt = coil.lightningEffect.Destination.transform;
        round.LocalPlayer.transform.position = coil.transform.position;
        // Entering the trigger electrocutes the local player and starts the bolt at the coil. The
        // bolt then follows the first body part, but only for about a second; after that, moving
        // the body no longer moves it.
        coil.OnTriggerEnter(round.LocalPlayer.GetComponent<Collider>());
        Assert.Equal(CauseOfDeath.Electrocution, round.LocalPlayer.causeOfDeath);
        Assert.Equal(coil.transform.position, bolt.position);
        Assert.Equal(new[] { "Zap" }, coil.audioSource.PlayedClips.Select(c => c.name));
        var body = round.LocalPlayer.deadBody.bodyParts[0].transform;
        body.position = new Vector3(45f, 0f, 40f);
        World.Step(2);
        Assert.Equal(body.position, bolt.position);
        World.RunFor(1f);
        body.position = Vector3.zero;
        World.Step(2);
        Assert.NotEqual(body.position, bolt.position);
    }

    [Theory]
    [InlineData("Remote")]
    [InlineData("Dead")]
    [InlineData("Crate")]
    public void OnlyLocalLivingPlayerIsZappedOnEntering(string who)
    {
        var round = Land();
        // Each case presents a collider that must not cause a zap: the remote player, the local
        // player while not controlled, or a plain crate.
        round.LocalPlayer.isPlayerControlled = who != "Dead";
        round.TeslaCoil.OnTriggerEnter(who == "Remote" ? round.RemotePlayer.GetComponent<Collider>()
            : who == "Dead" ? round.LocalPlayer.GetComponent<Collider>() : new GameObject("Crate").AddComponent<BoxCollider>());
        Assert.Empty(round.TeslaCoil.audioSource.PlayedClips);
        Assert.Equal(CauseOfDeath.Unknown, round.LocalPlayer.causeOfDeath);
    }

    [Theory]
    [InlineData(149f, "Zap", false)]
    [InlineData(151f, "ZapFar", true)]
    public void RemoteZapSoundsFarPast150UnitsAndCoilIsMutedInside(float distance, string clip, bool inside)
    {
        var round = Land();
        // At 149 units the local player hears the near clip and at 151 the far one, so the 150
        // boundary lies between. Being inside the factory mutes the coil.
        round.LocalPlayer.transform.position = round.TeslaCoil.transform.position + Vector3.right * distance;
        round.LocalPlayer.isInsideFactory = inside;
        // No dead body exists for the remote player here, so zapping client 1 is expected to log
        // that one wasn't found.
        round.TeslaCoil.ZapPlayerClientRpc(1);
        World.RunFor(1.5f);
        Assert.Equal(clip, Assert.Single(round.TeslaCoil.audioSource.PlayedClips).name);
        Assert.Equal(inside, round.TeslaCoil.audioSource.mute);
        Assert.Contains(Log, l => l.Contains("Could not find dead body for Remote"));
    }

    [Fact]
    public void DroppingASlotsItemLetsItFallAndSendsItsBatteryCharge()
    {
        var round = Land();
        var player = round.LocalPlayer;
        var item = player.currentlyHeldObjectServer = GiveItem(player, 2, 0.456f);
        player.isHoldingObject = true;
        // Dropping client 0's slot 2, which is also the held item, clears the slot, its HUD icon
        // and the held state. The item falls with its collider and mesh on, and the player fires
        // the Throw trigger.
        Controller.DropSpesficItemOnplayerClientRpc(0, 2);
        World.RunFor(1f);
        Assert.Equal((false, null, false, null), (player.isHoldingObject, player.currentlyHeldObjectServer, round.HUD.itemSlotIcons[2].enabled, player.ItemSlots[2]));
        Assert.Equal((false, null, true, true, true), (item.isHeld, item.playerHeldBy, item.GetComponent<Collider>().enabled, item.GetComponent<MeshRenderer>().enabled, item.hasHitGround));
        Assert.Contains("Throw", player.playerBodyAnimator.FiredTriggers);
        // Expecting 0.45 from a starting 0.456 at three decimals shows the charge arrives cut to
        // hundredths after the sync.
        Assert.Equal(0.45f, item.insertedBattery.charge, 3);
    }

    [Fact]
    public void DroppingAPocketedItemKeepsTheHeldOneAndTheRestOfTheWeight()
    {
        var round = Land();
        var player = round.LocalPlayer;
        var held = player.currentlyHeldObjectServer = GiveItem(player, 0, 1f);
        // Weights count as 1 plus the item's mass: dropping the 1.2 pocketed item takes 0.2 off
        // 1.7, leaving 1.5. The two-handed held item and its HUD flag stay.
        GiveItem(player, 2, 1f).itemProperties.weight = 1.2f;
        held.itemProperties.weight = 1.5f;
        player.isHoldingObject = player.twoHanded = round.HUD.holdingTwoHandedItem.enabled = true;
        player.carryWeight = 1.7f;
        Controller.DropSpesficItemOnplayerClientRpc(0, 2);
        Assert.Equal((true, held, true, true), (player.isHoldingObject, player.currentlyHeldObjectServer, player.twoHanded, round.HUD.holdingTwoHandedItem.enabled));
        Assert.Equal(1.5f, player.carryWeight, 4);
    }

    [Fact]
    public void EmptySlotOnlyWarnsAndAnotherPlayersDropSendsNoCharge()
    {
        var round = Land();
        // Dropping from an empty slot only logs a warning naming the player and slot.
        Controller.DropSpesficItemOnplayerClientRpc(0, 1);
        Assert.Contains(Log, l => l.Contains("Local does not have an item in slot 1"));
        var item = GiveItem(round.RemotePlayer, 1, 0.5f);
        // Dropping the remote player's item clears its slot but logs no battery sync, since the
        // charge is sent only for the local player's drop.
        Controller.DropSpesficItemOnplayerClientRpc(1, 1);
        Assert.Null(round.RemotePlayer.ItemSlots[1]);
        Assert.DoesNotContain(Log, l => l.Contains("Synced battery"));
        item.insertedBattery = null;
        // A battery sync for an item without a battery logs a warning naming the item.
        Controller.SyncBatteryForItemClientRpc(50, item.NetworkObject);
        Assert.Contains(Log, l => l.Contains("Lamp does not have an inserted battery"));
    }

    [Fact]
    public void PlayerFindsHuddlersAndPredictsScrapCarrierAtExit()
    {
        var round = Land();
        var local = Recede(round.LocalPlayer);
        // The huddling radius lies between 2.9 and 3.1 units.
        round.RemotePlayer.transform.position = Vector3.right * 2.9f;
        Assert.Same(Recede(round.RemotePlayer), Assert.Single(local.PlayersHudelingWith()));
        round.RemotePlayer.transform.position = Vector3.right * 3.1f;
        Assert.Empty(local.PlayersHudelingWith());
        new GameObject("Exit").AddComponent<EntranceTeleport>().transform.position = Vector3.right * 20f;
        round.LocalPlayer.isInsideFactory = true;
        // Inside the factory without scrap the prediction is the zero vector. With a scrap item it
        // lands toward the exit 20 units away, between 10 and 30 on x and within 10 on z. Outside
        // the factory it is zero again.
        Assert.Equal(Vector3.zero, local.PredictFuturePosition(10f));
        GiveItem(round.LocalPlayer, 0, 1f).itemProperties.isScrap = true;
        var predicted = local.PredictFuturePosition(10f);
        Assert.InRange(predicted.x, 10f, 30f);
        Assert.InRange(predicted.z, -10f, 10f);
        round.LocalPlayer.isInsideFactory = false;
        Assert.Equal(Vector3.zero, local.PredictFuturePosition(10f));
    }

    [Theory]
    [InlineData(RecedeTimeline.Past, RecedeTimeline.Present, true, false)]
    [InlineData(RecedeTimeline.Present, RecedeTimeline.Future, true, false)]
    [InlineData(RecedeTimeline.Future, RecedeTimeline.Past, false, true)]
    [InlineData(RecedeTimeline.Future, RecedeTimeline.Present, false, true)]
    public void TimelinesCompare(RecedeTimeline mine, RecedeTimeline other, bool inPast, bool inFuture)
    {
        // Timelines order Past before Present before Future; each row checks whether this player
        // is behind or ahead of the other timeline.
        var player = Recede(Land().LocalPlayer);
        player.CurrentTimeline = mine;
        Assert.Equal((inPast, inFuture), (player.IsInPastByTimeline(other), player.IsInFutureByTimeline(other)));
    }
}
