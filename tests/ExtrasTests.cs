using System.Collections.Generic;
using System.Linq;
using LethalMin;
using LethalMin.Others;
using LethalMinExtras;
using Unity.Netcode;
using UnityEngine;
using Xunit;
using static LethalMinExtras.LethalMinExtras;

public class ExtrasTests
{
    static List<string> Log => BepInEx.Logging.Logger.Lines;

    static ExtrasRound Land(int daysSpent = 3, int seed = 1)
    {
        ExtrasRound.StartGame();
        return ExtrasRound.Land(seed, daysSpent);
    }

    static IEnumerable<string> Played(Component c) => c.GetComponentsInChildren<AudioSource>().SelectMany(a => a.PlayedClips).Select(clip => clip.name);
    static int CountOf(PikminType type) => Object.FindObjectsOfType<PikminAI>().Count(p => p.pikminType == type);

    [Fact]
    public void PelletPosyGrowsBloomsCyclesAndDiesUnderHits()
    {
        var round = Land();
        MinPosyGrowTime.InternalValue = MaxPosyGrowTime.InternalValue = 2f;
        var animator = round.Posy.GetComponent<Animator>();
        Assert.False(round.ShovelHit(round.Posy));
        World.RunFor(1.9f);
        Assert.Equal(0, animator.GetInteger("GrowStage"));
        World.RunFor(2f);
        Assert.Equal(1, animator.GetInteger("GrowStage"));
        Assert.Null(round.Pellet);
        World.RunFor(1.2f);
        var pellet = round.Pellet;
        Assert.True(pellet.transform.position == round.Posy.transform.position + Vector3.up * 1.5f);
        var settings = pellet.GetComponent<PikminItemSettings>();
        var seen = new List<PikminType> { settings.PerferedType };
        for (int i = 0; i < 4; i++) { World.RunFor(PosyCycleInterval); seen.Add(settings.PerferedType); }
        Assert.Equal(round.Types.Take(3), seen.Distinct().OrderBy(t => t.PikminTypeID));

        var trigger = pellet.GetComponentInChildren<PikminLatchTrigger>();
        round.Latch(trigger, 1);
        var latched = trigger.PikminOnLatch.Single();
        var type = settings.PerferedType;
        World.RunFor(5.5f);
        Assert.Equal(type, settings.PerferedType);
        World.RunFor(5f);
        Assert.False(pellet.grabbable);
        Assert.True(round.ShovelHit(round.Posy, 2));
        Assert.True(pellet.grabbable && settings.GrabableToPikmin);
        Assert.Contains("Death", animator.FiredTriggers);
        Assert.True(latched.LatchedOn == null && latched.CurrentIntention == Pintent.Idle);
        Assert.Contains("Yay", latched.animator.FiredTriggers);
        World.RunFor(1.1f);
        Assert.True(pellet.GetComponent<PikminItem>().HasArrived);
        Assert.True(pellet.transform.position == round.Posy.transform.position);
    }

    [Fact]
    public void PosyAndEggOwnedByAnotherPlayerTakeTheLocalPlayersHits()
    {
        var round = Land();
        MinPosyGrowTime.InternalValue = MaxPosyGrowTime.InternalValue = 0f;
        World.RunFor(2f);
        round.Posy.NetworkObject.ChangeOwnership(1);
        round.Egg.NetworkObject.ChangeOwnership(1);
        Assert.True(round.ShovelHit(round.Posy) && round.ShovelHit(round.Egg, 3));
        Assert.Contains("HitPlayer", round.Posy.GetComponent<Animator>().FiredTriggers);
        Assert.Equal(17f, round.Egg.HP);
    }

    [Fact]
    public void PosyWithoutPelletTypesStaysDisabledUntilOneIsRegistered()
    {
        var round = Land();
        MinPosyGrowTime.InternalValue = MaxPosyGrowTime.InternalValue = 1f;
        foreach (var t in round.Types) t.CanBeUsedForPellets = false;
        World.RunFor(3f);
        Assert.Equal(0, round.Posy.GetComponent<Animator>().GetInteger("GrowStage"));
        Assert.Contains(Log, l => l.EndsWith("No valid Pikmin types found for pellet spawning!"));
        var white = ScriptableObject.CreateInstance<PikminType>();
        LethalMin.LethalMin.RegisterPikminType(white);
        World.RunFor(3.1f);
        Assert.Equal(white, round.Pellet.GetComponent<PikminItemSettings>().PerferedType);
    }

    [Fact]
    public void PelletTakesATypesColoursAndItsLatchSwitchesOff()
    {
        var round = Land();
        MinPosyGrowTime.InternalValue = MaxPosyGrowTime.InternalValue = 0f;
        World.RunFor(2f);
        var pellet = round.Pellet;
        var type = round.Types.First(t => t != pellet.GetComponent<PikminItemSettings>().PerferedType);
        var start = pellet.mainObjectRenderer.material.color;
        pellet.SetColorFromType(type);
        Assert.Equal(type, pellet.GetComponent<PikminItemSettings>().PerferedType);
        Assert.Equal(type.PikminPrimaryColor, pellet.GetComponentInChildren<SpriteRenderer>().color);
        World.RunFor(0.24f);
        Assert.NotEqual(start, pellet.mainObjectRenderer.material.color);
        Assert.NotEqual(type.PikminPrimaryColor, pellet.mainObjectRenderer.material.color);
        World.RunFor(0.3f);
        Assert.Equal(type.PikminPrimaryColor, pellet.mainObjectRenderer.material.color);
        pellet.DisableLatch();
        Assert.False(round.Idle.First().LatchOnto(pellet.GetComponentInChildren<PikminLatchTrigger>()));
    }

    [Fact]
    public void CandypopBudSwallowsAPikminAndSpitsOutOneOfItsType()
    {
        var round = Land();
        var bud = round.Bud;
        World.RunFor(0.6f);
        Assert.True(bud.GetComponent<Animator>().GetBool("Open"));
        Assert.Contains("CPBOpen", Played(bud));
        int before = CountOf(bud.TransformType);
        var eaten = round.WalkInto(bud);
        Assert.True(eaten == null);
        Assert.Contains(eaten.pikminType.PikminName.Split(' ')[0] + "Hurt", Played(bud));
        Assert.Contains(Played(bud), c => c.StartsWith("CPBConsume"));
        World.RunFor(5.9f);
        Assert.Equal(before, CountOf(bud.TransformType));
        World.RunFor(0.4f);
        Assert.Equal(before + 1, CountOf(bud.TransformType));
        Assert.DoesNotContain("Die", bud.GetComponent<Animator>().FiredTriggers);
        round.Player.transform.position = new Vector3(0f, 0f, 20f);
        World.RunFor(1.5f);
        Assert.False(bud.GetComponent<Animator>().GetBool("Open"));
        Assert.Contains("CPBClose", Played(bud));
    }

    [Theory]
    [InlineData(0, false, "")]
    [InlineData(1, false, "Red Yellow")]
    [InlineData(3, false, "Blue Red Yellow")]
    [InlineData(1, true, "Glow Red Yellow")]
    public void BudPicksAnOnionTypeDueByTheDaysSpentAndShowsIt(int daysSpent, bool onionless, string expected)
    {
        var shown = new SortedSet<string>();
        for (int seed = 0; seed < 12; seed++)
        {
            var round = Land(daysSpent, seed);
            AllowOnionlessTypesToHaveCPB.InternalValue = onionless;
            World.Step();
            if (round.Bud == null) continue;
            var colour = round.Bud.TransformType.PikminName.Split(' ')[0];
            var material = round.Bud.transform.Find("Model").GetComponent<Renderer>().material;
            Assert.True(colour == "Glow" ? material.GetColor("_Color") == Color.green : material.GetTexture("_BaseColorMap").name.Contains("Pongashi" + colour));
            shown.Add(colour);
        }
        Assert.Equal(expected, string.Join(" ", shown));
    }

    [Theory]
    [InlineData(9.9f, false, false, true)]
    [InlineData(10f, false, false, false)]
    [InlineData(0f, true, false, false)]
    [InlineData(0f, false, true, false)]
    public void BudSwallowsOnlyIdlePikminOfAnotherTypeWhileAPlayerIsNear(float playerDistance, bool ownType, bool latched, bool swallowed)
    {
        var round = Land();
        round.Player.transform.position = round.Bud.transform.position + Vector3.right * playerDistance;
        World.RunFor(0.6f);
        var pikmin = round.Idle.First(p => (p.pikminType == round.Bud.TransformType) == ownType);
        if (latched) pikmin.LatchOnto(round.Egg.GetComponentInChildren<PikminLatchTrigger>());
        round.WalkInto(round.Bud, pikmin);
        Assert.Equal(swallowed, pikmin == null);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FullBudEatsAtOnceSpitsItsTypeOrSproutsAndDiesWhenUsedUp(bool sprouts)
    {
        var round = Land();
        MaxCPBTransforms.InternalValue = 2;
        CPBSpawnSprouts.InternalValue = sprouts;
        World.RunFor(0.6f);
        var bud = round.Bud;
        int before = CountOf(bud.TransformType);
        round.WalkInto(bud);
        round.WalkInto(bud);
        World.RunFor(3.5f);
        Assert.Contains("Die", bud.GetComponent<Animator>().FiredTriggers);
        Assert.Contains("CPBDie", Played(bud));
        Assert.Equal(sprouts ? before : before + 2, CountOf(bud.TransformType));
        var spawned = Object.FindObjectsOfType<Sprout>();
        Assert.Equal(sprouts ? 2 : 0, spawned.Length);
        Assert.All(spawned, s => Assert.True(s.pikminType == bud.TransformType && s.transform.position.y == 0f
            && Mathf.Abs(Vector3.Distance(s.transform.position, bud.transform.position) - 8f) < 1e-3f));
    }

    [Fact]
    public void NectarEggCracksBreaksAndDropsANectar()
    {
        var round = Land();
        var egg = round.Egg;
        var trigger = egg.GetComponentInChildren<PikminLatchTrigger>();
        World.Step();
        round.Latch(trigger, 2);
        var latched = trigger.PikminOnLatch.ToList();
        round.ShovelHit(egg, 10);
        Assert.Equal(Vector2.zero, egg.Renderer.material.mainTextureOffset);
        World.RunFor(1.1f);
        Assert.Equal(new Vector2(0.5f, 0f), egg.Renderer.material.mainTextureOffset);
        World.RunFor(3.8f);
        Assert.Null(round.Nectar);
        World.RunFor(0.2f);
        Assert.True(egg == null);
        Assert.All(latched, p => Assert.True(p.LatchedOn == null && p.animator.FiredTriggers.Contains("Yay")));
        var nectar = round.Nectar;
        World.RunFor(0.8f);
        Assert.True(nectar.transform.position == new Vector3(-4f, 1.04f, 0f));
    }

    [Fact]
    public void BrokenEggWaitsForEveryClientBeforeItsNectar()
    {
        var round = Land();
        NetworkManager.Singleton.ConnectedClientsIds.Add(1);
        World.Step();
        round.ShovelHit(round.Egg, 20);
        World.RunFor(1f);
        Assert.True(round.Egg != null);
        Assert.Null(round.Nectar);
    }

    [Fact]
    public void IdlePikminDrinkTheNectarGrowAndFinishIt()
    {
        var round = Land();
        World.Step();
        round.ShovelHit(round.Egg, 20);
        World.RunFor(5f);
        var nectar = round.Nectar;
        var pikmin = Object.FindObjectsOfType<PikminAI>();
        Assert.All(pikmin, p => Assert.True(p.CurrentGrowthStage == 2 && p.animator.GetCurrentAnimatorStateInfo(0).IsName("Drink")
            && p.creatureVoice.PlayedClips.Last().name.EndsWith("Drink")));
        Assert.Equal(4, nectar.DrinksLeft);
        Assert.Equal(0.4f, nectar.transform.localScale.x, 4);
        Log.Clear();
        foreach (var p in pikmin) p.CurrentGrowthStage = 0;
        World.RunFor(5f);
        Assert.True(nectar == null);
        Assert.Equal(4, pikmin.Count(p => p.CurrentGrowthStage == 2));
        Assert.DoesNotContain(Log, l => l.EndsWith("Refreshing Nectar Instances!"));
    }

    [Theory]
    [InlineData(0, 9.9f, 10, true)]
    [InlineData(2, 3f, 10, false)]
    [InlineData(0, 10f, 10, false)]
    [InlineData(0, 3f, 0, false)]
    public void PikminFindsTheClosestNectarWithDrinksInRangeBelowTopStage(int stage, float distance, int drinks, bool found)
    {
        var round = Land();
        var pikmin = round.Idle.First();
        pikmin.CurrentGrowthStage = stage;
        Nectar Place(float x)
        {
            var nectar = Object.Instantiate(round.Egg.NectarPrefab, pikmin.transform.position + Vector3.right * x, Quaternion.identity).GetComponent<Nectar>();
            nectar.DrinksLeft = drinks;
            return nectar;
        }
        Place(-distance - 0.05f);
        var near = Place(distance);
        var task = DrinkNectarTask.TryCreate(pikmin);
        Assert.Equal(found, task != null);
        task?.IntervaledUpdate();
        if (found) Assert.True(pikmin.agent.destination == near.transform.position);
    }

    [Fact]
    public void SoftBodyPinsTheTopOfItsMeshInACloth()
    {
        var round = Land();
        World.Step();
        var cloth = round.SoftBody.GetComponent<Cloth>();
        Assert.Equal((0.1f, 0.5f, 0.5f, 0.5f), (cloth.damping, cloth.bendingStiffness, cloth.stretchingStiffness, cloth.worldAccelerationScale));
        Assert.Equal(new[] { 2f, 2f, 2f, 2f, 2f, 2f, 2f, 2f, 0f, 0f }, cloth.coefficients.Select(c => c.maxDistance));
    }
}
