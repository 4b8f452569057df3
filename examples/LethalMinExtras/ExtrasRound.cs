// The game's part of a round with LethalMinExtras, played by the host part: the Pikmin types, the round (StartOfRound,
// PikminManager, a player, idle Pikmin) and the add-on's objects placed from its prefabs. Shared by the example and
// the tests.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using LethalConfig;
using LethalLib.Modules;
using LethalMin;
using LethalMinExtras;
using Unity.Netcode;
using UnityEngine;

public partial class ExtrasRound
{
    /// <summary>A new game: the LethalMin stand-in, then (when asked) LethalConfig, then LethalMinExtras.</summary>
    public static BaseUnityPlugin StartGame(bool withLethalConfig = false)
    {
        Game.New();
        MapObjects.mapObjects.Clear();
        LethalConfigManager.ModDescriptions.Clear();
        Chainloader.Load(typeof(LethalMin.LethalMin));
        if (withLethalConfig) Chainloader.Load(typeof(LethalConfigPlugin));
        return Chainloader.Load(typeof(LethalMinExtras.LethalMinExtras));
    }

    public StartOfRound StartOfRound;
    public PikminManager Manager;
    public PlayerControllerB Player;
    public PikminType[] Types;
    public PelletPosy Posy;
    public CandyPopBud Bud;
    public NectarEgg Egg;
    public SoftBodyPhysics SoftBody;

    public PelletItem Pellet => Object.FindObjectOfType<PelletItem>();
    public Nectar Nectar => Object.FindObjectOfType<Nectar>();
    public IEnumerable<PikminAI> Idle => Object.FindObjectsOfType<PikminAI>().Where(p => p.CurrentIntention == Pintent.Idle);

    /// <summary>Registers the Pikmin types, starts a round with a player and idle Pikmin, places a Posy, a Candypop
    /// Bud and a Nectar Egg from the registered prefabs, and builds a soft-body model (its mesh's vertices are more
    /// than the bundle's manifest holds). Their first frame is not yet played.</summary>
    public static ExtrasRound Land(int seed, int daysSpent)
    {
        Random.InitState(seed);
        var round = new ExtrasRound();
        Game.StartHost();
        round.Types = new[] { Type("Red", Color.red, 0, true), Type("Yellow", Color.yellow, 0, true), Type("Blue", Color.blue, 2, true), Type("Glow", Color.green, 0, false) };
        var systems = Game.Make("Systems", null, typeof(NetworkObject), typeof(StartOfRound), typeof(PikminManager));
        round.StartOfRound = systems.GetComponent<StartOfRound>();
        round.Manager = systems.GetComponent<PikminManager>();
        round.StartOfRound.gameStats.daysSpent = daysSpent;
        round.Player = Game.Make("Player", null, typeof(NetworkObject), typeof(PlayerControllerB)).GetComponent<PlayerControllerB>();
        round.StartOfRound.allPlayerScripts = new[] { round.Player };
        round.StartOfRound.localPlayerController = round.Player;
        Game.Wake(round.StartOfRound, round.Player);
        for (int i = 0; i < 6; i++)
            round.Manager.SpawnPikminOnServer(round.Types[i % 3], new Vector3(i - 3, 0f, -2f), Quaternion.identity, new PikminSpawnProps());
        round.Posy = Place<PelletPosy>("Posie", new Vector3(4f, 0f, 0f));
        round.Bud = Place<CandyPopBud>("CPB", new Vector3(0f, 0f, 6f));
        round.Bud.gameObject.AddComponent<BudClips>();
        round.Egg = Place<NectarEgg>("NectarEgg", new Vector3(-4f, 3f, 0f));
        var jelly = Game.Make("Jelly", null, typeof(SkinnedMeshRenderer));
        jelly.GetComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { vertices = Enumerable.Range(0, 10).Select(y => new Vector3(0f, y, 0f)).ToArray() };
        round.SoftBody = jelly.AddComponent<SoftBodyPhysics>();
        jelly.SetActive(true);
        return round;
    }

    static PikminType Type(string colour, Color color, int spawnAfterDay, bool onion)
    {
        var type = ScriptableObject.CreateInstance<PikminType>();
        type.name = type.PikminName = colour + " Pikmin";
        type.PikminPrimaryColor = color;
        type.SpawnAfterDay = spawnAfterDay;
        type.CanBeUsedForPellets = onion;
        if (onion) type.TargetOnion = ScriptableObject.CreateInstance<OnionType>();
        AudioClip[] Voice(string sound) => new[] { new AudioClip { name = colour + sound } };
        type.SoundPack = new PikminSoundPack { HurtVoice = Voice("Hurt"), YayVoice = Voice("Yay"), BornVoice = Voice("Born"), DrinkingVoice = Voice("Drink") };
        LethalMin.LethalMin.RegisterPikminType(type);
        return type;
    }

    /// <summary>Places a registered map object as LethalLib's spawner does: instantiated and spawned.</summary>
    static T Place<T>(string prefab, Vector3 position)
    {
        var go = Object.Instantiate(MapObjects.mapObjects.First(m => m.mapObject.prefabToSpawn.name == prefab).mapObject.prefabToSpawn, position, Quaternion.identity);
        go.GetComponent<NetworkObject>().Spawn(true);
        return go.GetComponent<T>();
    }

    /// <summary>Idle Pikmin latch onto a trigger, as thrown Pikmin landing on it.</summary>
    public void Latch(PikminLatchTrigger trigger, int count)
    {
        foreach (var pikmin in Idle.Take(count).ToList()) pikmin.LatchOnto(trigger);
    }

    /// <summary>A Pikmin (by default an idle one of another type than the bud's) walks in: its collision body enters
    /// the bud's trigger.</summary>
    public PikminAI WalkInto(CandyPopBud bud, PikminAI pikmin = null)
    {
        pikmin ??= Idle.First(p => p.pikminType != bud.TransformType);
        pikmin.agent.Warp(bud.transform.position);
        bud.OnTriggerEnter(pikmin.transform.Find("Collision").GetComponent<Collider>());
        return pikmin;
    }

    /// <summary>The player hits something with a shovel.</summary>
    public bool ShovelHit(IHittable target, int force = 1) => target.Hit(force, Vector3.forward, Player, true);
}

/// <summary>The bud's open and close clips, played by the host part: their events fire as its Open flag changes.</summary>
public class BudClips : MonoBehaviour
{
    bool open;

    void LateUpdate()
    {
        if (GetComponent<Animator>().GetBool("Open") == open) return;
        open = !open;
        if (open) GetComponent<CPBAnimEvent>().PlayOpenSfx();
        else GetComponent<CPBAnimEvent>().PlayCloseSfx();
    }
}
