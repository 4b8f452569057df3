/*
 * Xunit tests for the round-level parts of the Recede moon: moon patches tied to its scene, the
 * second HUD clock and welcome tip, true versus displayed day time, and time-travel RPCs. They
 * also cover the time machine's seeded malfunctions and activation, the reset on death, the clock
 * hands, the debug menu and time formatting. Each test lands with a seed and weather, moves time
 * with World.Step or World.RunFor, and then inspects controller, HUD, machine and player state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using HarmonyLib;
using RecedeMod;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class RecedeRoundTests
{
    static RecedeRound Land(int seed = 1234, LevelWeatherType weather = LevelWeatherType.None)
    {
        RecedeRound.StartGame();
        return RecedeRound.Land(seed, weather);
    }

    /// <summary>
    /// Steps frame by frame until the condition holds; if it never does, the loop never returns.
    /// </summary>
    static void StepUntil(Func<bool> done) { while (!done()) World.Step(); }

    static RecedePlayer Recede(PlayerControllerB player) => player.GetComponent<RecedePlayer>();

    /// <summary>
    /// Collects the declaring class names of every prefix, postfix and transpiler owned by the
    /// moon-patch Harmony id, without duplicates and sorted, so they can be compared with the
    /// namespace's types.
    /// </summary>
    static string[] MoonPatchesApplied() => Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
        .SelectMany(i => i.Prefixes.Concat(i.Postfixes).Concat(i.Transpilers)).Where(p => p.owner == "GaltaVex.RecedeMod.dynamic")
        .Select(p => p.PatchMethod.DeclaringType.Name).Distinct().OrderBy(n => n).ToArray();

    [Fact]
    public void RecedeSceneAppliesEveryMoonPatchUntilItUnloads()
    {
        Land();
        // Every type in RecedeMod.MoonPatches must be applied while the Recede scene is loaded.
        // Loading and unloading another level leaves them in place, unloading Recede removes them
        // all, and a later level doesn't bring them back.
        var moonPatches = typeof(RecedeMoonController).Assembly.GetTypes()
            .Where(t => t.Namespace == "RecedeMod.MoonPatches").Select(t => t.Name).OrderBy(n => n);
        Assert.Equal(moonPatches, MoonPatchesApplied());
        SceneManager.LoadScene("Level1Experimentation", LoadSceneMode.Additive);
        SceneManager.UnloadSceneAsync("Level1Experimentation");
        Assert.Equal(moonPatches, MoonPatchesApplied());
        SceneManager.UnloadSceneAsync(RecedeRound.SceneName);
        Assert.Empty(MoonPatchesApplied());
        SceneManager.LoadScene("Level1Experimentation", LoadSceneMode.Additive);
        Assert.Empty(MoonPatchesApplied());
    }

    [Fact]
    public void RoundStartAddsTheSecondClockAndRecedePlayersAndWelcomesOnce()
    {
        var r = Land();
        var c = r.Controller;
        Assert.Same(r.HUD.HUDContainer.transform, c.Clock2Instance.transform.parent);
        Assert.Same(c.Clock2Instance.GetComponent<CanvasGroup>(), c.Clock2.canvasGroup);
        Assert.Contains(c.Clock2, r.HUD.HUDElements);
        Assert.Equal(new[] { r.LocalPlayer, r.RemotePlayer }, c.AllRecedePlayers.Select(p => p.playerController));
        Assert.All(c.AllRecedePlayers, p =>
        {
            Assert.Same(p.GetComponent<RecedeVisibilty>(), p.visibility);
            Assert.Same(p.transform.Find("ScavengerModel").gameObject, p.visibility.GameObjects.Single().gameObject);
            Assert.Equal("BaseEchoMaterial", p.visibility.HiddenMaterial.name);
            Assert.Equal(RecedeHideMethod.ChangeMaterial, p.visibility.HideMethod);
        });
        Assert.Same(r.LocalPlayer, c.LocalPlayer.playerController);
        Assert.Same(r.TimeMachine, c.timeMachine);
        Assert.Same(r.LocalPlayer.gameplayCamera.transform, c.TransitionAnim.transform.parent);

        World.RunFor(1.5f);
        // Clearing VistedRecede lets the next round start show the welcome tip, which appears
        // between 0.9 and 1.1 seconds after the event. The following round start shows nothing.
        RecedeMod.RecedeMod.VistedRecede = false;
        var tip = r.HUD.tipsPanelHeader;
        tip.text = "";
        r.StartOfRound.StartNewRoundEvent.Invoke();
        World.RunFor(0.9f);
        Assert.Equal("", tip.text);
        World.RunFor(0.2f);
        Assert.Equal("Welcome to Recede!", tip.text);
        tip.text = "";
        r.StartOfRound.StartNewRoundEvent.Invoke();
        World.RunFor(1.1f);
        Assert.Equal("", tip.text);
        // Invoking the round-start event after the controller is destroyed must not throw.
        Object.Destroy(c.gameObject);
        r.StartOfRound.StartNewRoundEvent.Invoke();
    }

    [Fact]
    public void TrueTimeIsTheDayTimeLessTheLocalOffset()
    {
        var r = Land();
        var day = r.TimeOfDay;
        // With a +100 offset, the displayed day time runs 100 ahead of global time and the true
        // time removes it again; after 200 seconds the day is still in Dawn.
        r.RecedeTime.TimeTravel(100f);
        World.RunFor(200f);
        Assert.Equal(day.globalTime + 100f, day.currentDayTime, 2);
        Assert.Equal(day.currentDayTime - 100f, r.RecedeTime.trueCurrentDayTime, 2);
        Assert.True(day.normalizedTimeOfDay >= 0.25f);
        Assert.Equal(DayMode.Dawn, day.dayMode);
        var other = ScriptableObject.CreateInstance<SelectableLevel>();
        other.OffsetFromGlobalTime = 300f;
        // While the controller exists, the day's clamped planet time for a level offset by 300
        // matches the recede time's value for the moon's own level. Once the controller is
        // destroyed, planet time adds the level's 300 offset again.
        Assert.Equal(r.RecedeTime.CalculatePlanetTimeClampToEndOfDay(r.Level), day.CalculatePlanetTimeClampToEndOfDay(other));
        Object.Destroy(r.Controller.gameObject);
        Assert.Equal(day.globalTime + 300f, day.CalculatePlanetTime(other), 2);
    }

    [Fact]
    public void TimeTravelGoesThroughTheRpcsToThePlayersTimeline()
    {
        var r = Land();
        Assert.False(r.Controller.clock2Enabled);
        // A negative offset puts a player in the Past and a positive one in the Future, whether
        // set locally or through the RPC for client 1. The second clock flag turns on.
        r.RecedeTime.TimeTravel(-30f);
        r.RecedeTime.TimeTravelServerRpc(1, 45f);
        var (local, remote) = (Recede(r.LocalPlayer), Recede(r.RemotePlayer));
        Assert.Equal((RecedeTimeline.Past, -30f), (local.CurrentTimeline, local.TimeTravelOffset));
        Assert.Equal((RecedeTimeline.Future, 45f), (remote.CurrentTimeline, remote.TimeTravelOffset));
        Assert.Equal(-30f, r.RecedeTime.TimeTravelOffset);
        Assert.True(r.Controller.clock2Enabled);
    }

    [Fact]
    public void SecondClockShowsTheTrueTimeWhileOffThePresent()
    {
        var r = Land();
        var c = r.Controller;
        World.Step();
        Assert.False(c.Clock2Animator.GetBool("visible"));
        // Sixty seconds ahead, the HUD shows shifted time while the second clock shows the true
        // time (7 AM on an 18-hour day from 6), the dawn icon and the main clock's alpha.
        r.RecedeTime.TimeTravel(60f);
        r.HUD.Clock.targetAlpha = 0.5f;
        World.RunFor(60f);
        r.HUD.SetClock(0.5f, 18);
        r.HUD.SetClockIcon(DayMode.Sundown);
        Assert.Equal(r.RecedeTime.GetFormmatedTime(r.RecedeTime.trueNormalizedTimeOfDay, 18, false), c.clockNumber2.text);
        Assert.Matches("^7:[0-5][0-9] AM$", c.clockNumber2.text);
        Assert.Same(r.HUD.clockIcons[(int)DayMode.Dawn], c.clockIcon2.sprite);
        Assert.True(c.Clock2Animator.GetBool("visible"));
        Assert.Equal(0.5f, c.Clock2.targetAlpha);
        // Hiding the quota panel hides the second clock too, and returning to the present sets its
        // alpha to 0.
        r.HUD.quotaAnimator.SetBool("visible", false);
        World.Step();
        Assert.False(c.Clock2Animator.GetBool("visible"));
        r.RecedeTime.TimeTravel(0f);
        World.Step();
        Assert.Equal(0f, c.Clock2.targetAlpha);
        // Destroying the controller removes the second clock from the HUD elements and destroys
        // its instance.
        Object.Destroy(c.gameObject);
        Assert.DoesNotContain(c.Clock2, r.HUD.HUDElements);
        Assert.True(c.Clock2Instance == null);
    }

    [Theory]
    [InlineData(LevelWeatherType.None, 1)]
    [InlineData(LevelWeatherType.Eclipsed, 2)]
    public void TimeMachinePlotsMalfunctionsFromTheMapSeed(LevelWeatherType weather, int factor)
    {
        var malfunctions = Land(777, weather).TimeMachine.Malfunctions;
        var times = malfunctions.Select(m => m.startTime).ToList();
        // The count is a roll of 4 to 8 from a System.Random seeded with the map seed minus 119,
        // doubled under Eclipsed weather.
        Assert.Equal(new System.Random(777 - 119).Next(4, 9) * factor, times.Count);
        // Start times lie in 250 to 979 and sit at least 20 apart, except when the later time is
        // 979.
        Assert.All(times, t => Assert.InRange(t, 250f, 979f));
        Assert.All(times.Zip(times.Skip(1)), t => Assert.True(t.Second - t.First >= 20f || t.Second == 979f));
        Assert.All(malfunctions, m =>
        {
            // Each malfunction has a negative past and positive future offset, and gives both
            // clients 0 and 1 one of 0, the past or the future offset.
            Assert.True(m.PastOffset < 0f && m.FutureOffset > 0f);
            Assert.Equal(new ulong[] { 0, 1 }, m.PlayerOffsets.Keys.OrderBy(k => k));
            Assert.All(m.PlayerOffsets.Values, o => Assert.Contains(o, new[] { 0f, m.PastOffset, m.FutureOffset }));
        });
    }

    [Fact]
    public void TimeMachineActivatesAndShiftsEachPlayerByItsMalfunction()
    {
        var r = Land();
        var machine = r.TimeMachine;
        var first = machine.Malfunctions[0];
        var player = r.LocalPlayer;
        RecedeMod.RecedeMod.SeenTimeTravelTip = false;
        player.transform.position = new Vector3(3f, 0f, 4f);
        player.isInsideFactory = player.isInHangarShipRoom = true;
        // By the time the first malfunction sets its past values, the true time is within 0.1
        // seconds past startTime plus PastOffset, and the hands show that start time.
        StepUntil(() => first.SetValuesForPast);
        Assert.InRange(r.RecedeTime.trueCurrentDayTime, first.startTime + first.PastOffset, first.startTime + first.PastOffset + 0.1f);
        Assert.Equal(first.startTime, machine.ShowDemHands.CurrentTime);
        // Moving the player and clearing its flags before the jump lets the test check that both
        // are put back once the offsets apply.
        player.transform.position = new Vector3(30f, 0f, 40f);
        player.isInsideFactory = player.isInHangarShipRoom = false;

        StepUntil(() => machine.NextMalfunctionIndex == 1);
        Assert.True(machine.anim.GetCurrentAnimatorStateInfo(0).IsName("Activate"));
        Assert.True(machine.audioSource.isPlaying);
        // Activation runs both lightning effects for about 18 seconds, and the hands move on to
        // the next start time.
        Assert.All(new[] { machine.lightningEffectA, machine.lightningEffectB }, l => Assert.Equal(18f, l.AutomaticModeSeconds, 1));
        World.Step();
        Assert.Equal(machine.Malfunctions[1].startTime, machine.ShowDemHands.CurrentTime);
        // Offsets apply between 17.4 and 17.6 seconds after activation, each player getting its
        // own entry from the first malfunction.
        World.RunFor(17.4f);
        Assert.Equal(0f, Recede(player).TimeTravelOffset);
        World.RunFor(0.2f);
        Assert.All(r.Controller.AllRecedePlayers, p => Assert.Equal(first.PlayerOffsets[p.playerController.OwnerClientId], p.TimeTravelOffset));
        Assert.Equal(new Vector3(3f, 0f, 4f), player.transform.position);
        Assert.True(player.isInsideFactory && player.isInHangarShipRoom);
        Assert.Equal("Time Travel", r.HUD.tipsPanelHeader.text);

        r.HUD.tipsPanelHeader.text = "";
        // The second malfunction applies its offset without showing the Time Travel tip again.
        StepUntil(() => machine.NextMalfunctionIndex == 2);
        World.RunFor(18f);
        Assert.Equal(machine.Malfunctions[1].PlayerOffsets[0], Recede(player).TimeTravelOffset);
        Assert.Equal("", r.HUD.tipsPanelHeader.text);
    }

    [Fact]
    public void DeathSendsTheOwnersPlayerBackToThePresent()
    {
        var r = Land();
        r.RecedeTime.TimeTravel(50f);
        r.RecedeTime.TimeTravelServerRpc(1, -40f);
        // Each death returns only the local player to the present; the remote player stays in the
        // past at −40.
        r.LocalPlayer.KillPlayer(Vector3.zero);
        r.RemotePlayer.KillPlayer(Vector3.zero);
        var (local, remote) = (Recede(r.LocalPlayer), Recede(r.RemotePlayer));
        Assert.Equal((RecedeTimeline.Present, 0f), (local.CurrentTimeline, local.TimeTravelOffset));
        Assert.Equal(0f, r.RecedeTime.TimeTravelOffset);
        Assert.Equal((RecedeTimeline.Past, -40f), (remote.CurrentTimeline, remote.TimeTravelOffset));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ClockHandsTurnTowardTheirTime(bool editor)
    {
        var r = Land();
        Application.isEditor = editor;
        var hands = r.TimeMachine.ShowDemHands;
        r.TimeMachine.Disabled.Value = true;
        // CurrentTime 90 should put the hour hand at −45° and the minute hand at −180°. Outside
        // the editor they turn there gradually within a second; in the editor they are there after
        // one step.
        hands.CurrentTime = 90f;
        float HourOff() => Quaternion.Angle(hands.HourHand.localRotation, Quaternion.Euler(0f, 0f, -45f));
        float MinuteOff() => Quaternion.Angle(hands.MinuteHand.localRotation, Quaternion.Euler(0f, 0f, -180f));
        World.Step();
        if (!editor)
        {
            Assert.True(HourOff() > 1f && MinuteOff() > 1f);
            World.RunFor(1f);
        }
        Assert.True(HourOff() < 0.1f && MinuteOff() < 0.1f);
    }

    [Fact]
    public void DebugMenuOpensWithCtrlDAndTimeTravelsAndDisablesTheMachine()
    {
        var r = Land();
        // Debug mode is a static flag, reset in the finally block so other tests run without it.
        RecedeMoonController.debugMode = true;
        try
        {
            // D alone draws nothing; the menu opens only with Control held.
            Event.Press(KeyCode.D);
            World.Step(2);
            Assert.Empty(GUILayout.Drawn);
            Event.Press(KeyCode.D, control: true);
            World.Step(2);
            Assert.Contains("Recede Moon Debug Menu", GUILayout.Drawn);
            Assert.Contains($"True D Time: {r.RecedeTime.trueCurrentDayTime}", GUILayout.Drawn);
            Assert.Contains("Current Clock: " + r.HUD.clockNumber.text.Replace("\n", " "), GUILayout.Drawn);
            Assert.Contains("True Clock: " + r.Controller.clockNumber2.text, GUILayout.Drawn);
            Assert.Contains("Timeline: Present", GUILayout.Drawn);
            // Text that isn't a number shows an error instead of travelling.
            GUILayout.TypeText("soon");
            World.Step();
            Assert.Contains("Invalid input. Please enter a valid number.", GUILayout.Drawn);
            GUILayout.TypeText("-30");
            GUILayout.Click("Time Travel");
            World.Step();
            Assert.Equal(-30f, r.RecedeTime.TimeTravelOffset);
            GUILayout.Click("Disable Time Machine");
            World.Step();
            Assert.Contains("Timeline: Past", GUILayout.Drawn);
            Assert.True(r.TimeMachine.Disabled.Value);
            // After the machine is disabled, running past its first malfunction plus 20 seconds
            // starts no malfunction and plays no sound.
            World.RunFor(r.TimeMachine.Malfunctions[0].startTime + 20f);
            Assert.Equal(0, r.TimeMachine.NextMalfunctionIndex);
            Assert.False(r.TimeMachine.audioSource.isPlaying);
        }
        finally { RecedeMoonController.debugMode = false; }
    }

    [Theory]
    [InlineData(0, false, "6:00 AM")]
    [InlineData(390, false, "12:30 PM")]
    [InlineData(425, true, "1:05\nPM")]
    [InlineData(1080, false, "12:00 AM")]
    [InlineData(1200, true, "12:00\nAM")]
    public void FormattedTimeIsTwelveHourAndMidnightFromTwentyFour(int minutes, bool newLine, string expected)
    {
        // Minutes count from 6 AM over an 18-hour day, with half a minute added. For example, 425
        // gives 1:05 PM, and 1080 reaches midnight, shown as 12:00 AM; newLine puts AM or PM on
        // its own line.
        Assert.Equal(expected, Land().RecedeTime.GetFormmatedTime((minutes + 0.5f) / 1080f, 18, newLine));
    }

    /// <summary>
    /// Returns the queued values from Next in order, ignoring the bounds.
    /// </summary>
    class Rolls : System.Random
    {
        readonly Queue<int> rolls;
        public Rolls(params int[] rolls) => this.rolls = new(rolls);
        public override int Next(int minValue, int maxValue) => rolls.Dequeue();
    }

    [Theory]
    [InlineData(4, 0f)]
    [InlineData(5, 70f)]
    [InlineData(44, 70f)]
    [InlineData(45, -60f)]
    public void MalfunctionGivesEachControlledPlayerAWeightedOffset(int roll, float offset)
    {
        var r = Land();
        r.RemotePlayer.isPlayerControlled = false;
        // The rolls are read as past offset −60, future offset 70, then one weighted roll for the
        // only controlled player. A roll of 4 gives no shift, 5 and 44 the future offset, and 45
        // the past offset.
        var malfunction = new TimeMachineMalfunctionTime(300f, new Rolls(-60, 70, roll));
        Assert.Equal((-60f, 70f), (malfunction.PastOffset, malfunction.FutureOffset));
        Assert.Equal(new Dictionary<ulong, float> { [0] = offset }, malfunction.PlayerOffsets);
    }
}
