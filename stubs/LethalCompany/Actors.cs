// Stand-in for Lethal Company's players, enemies, items and their helpers (Assembly-CSharp, GameNetcodeStuff,
// DigitalRuby.ThunderAndLightning, Dissonance): the types and fields the plug-ins use. Patched methods carry the
// game's names and parameter names and are NoInlining; each does the plain thing its name says. Not the game.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public enum CauseOfDeath { Unknown, Bludgeoning, Gravity, Blast, Strangulation, Suffocation, Mauling, Gunshots, Crushing, Drowning, Abandoned, Electrocution }

public interface IHittable
{
    bool Hit(int force, Vector3 hitDirection, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1);
}

public class EnemyType : ScriptableObject
{
    public string enemyName = "";
    public GameObject enemyPrefab;
    public int numberSpawned;
}

public class EnemyVent : MonoBehaviour
{
    public bool occupied;
    public EnemyType enemyType;
    public float spawnTime;
}

public abstract class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public Animator creatureAnimator;
    public bool isOutside = true;
    public bool isEnemyDead;

    /// <summary>
    /// Empty here, unlike the game, whose Start sets up the enemy, its navigation agent among other
    /// things, before it acts.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool PlayerIsTargetable(PlayerControllerB playerScript, bool cannotBeInShip = false, bool overrideInsideFactoryCheck = false) =>
        playerScript.isPlayerControlled && !playerScript.isPlayerDead
        && (!cannotBeInShip || !playerScript.isInHangarShipRoom)
        && (overrideInsideFactoryCheck || playerScript.isInsideFactory != isOutside);

    /// <summary>The nearest player within range (sight only: whether it may be targeted is the AI's own check).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public PlayerControllerB CheckLineOfSightForPlayer(float width = 45f, int range = 60, int proximityAwareness = -1) => ClosestInRange(range);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public PlayerControllerB CheckLineOfSightForClosestPlayer(float width = 45f, int range = 60, int proximityAwareness = -1, float bufferDistance = 0f) => ClosestInRange(range);

    /// <summary>
    /// Both sight checks above come down to this distance test alone. The width, proximityAwareness
    /// and bufferDistance arguments are unused, and nothing between enemy and player blocks sight.
    /// The game, unlike this stub, also checks the view cone and casts a line for walls.
    /// </summary>
    PlayerControllerB ClosestInRange(float range) => StartOfRound.Instance.allPlayerScripts
        .Where(p => Vector3.Distance(p.transform.position, transform.position) < range)
        .OrderBy(p => Vector3.Distance(p.transform.position, transform.position)).FirstOrDefault();

    /// <summary>The player that touched the enemy, if the enemy may act on it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public PlayerControllerB MeetsStandardPlayerCollisionConditions(Collider other, bool inKillAnimation = false, bool overrideIsInsideFactoryCheck = false)
    {
        var player = other.GetComponent<PlayerControllerB>();
        return !isEnemyDead && !inKillAnimation && player != null && player.IsOwner && PlayerIsTargetable(player, false, overrideIsInsideFactoryCheck) ? player : null;
    }

    public virtual void OnCollideWithPlayer(Collider other) { }
}

public class NutcrackerEnemyAI : EnemyAI
{
    /// <summary>
    /// Distance alone decides here, and width and proximityAwareness are unused. The game's check
    /// also needs the local player in view and unblocked.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CheckLineOfSightForLocalPlayer(float width = 45f, int range = 60, int proximityAwareness = -1)
    {
        var local = GameNetworkManager.Instance.localPlayerController;
        return Vector3.Distance(local.transform.position, transform.position) < range;
    }

    public override void OnCollideWithPlayer(Collider other)
    {
        var player = MeetsStandardPlayerCollisionConditions(other);
        if (player != null) player.KillPlayer(Vector3.zero, true, CauseOfDeath.Gunshots);
    }
}

/// <summary>The Manticoil, a bird that flies about by day and never targets a player.</summary>
public class DoublewingAI : EnemyAI { }

public class Item : ScriptableObject
{
    public string itemName = "";
    public bool isScrap;
    public bool syncDiscardFunction;
    public float weight = 1f;
    public float verticalOffset;
    public string grabAnim = "";
}

[Serializable]
public class Battery
{
    public bool empty;
    public float charge;
    public Battery(bool isEmpty, float newCharge) { empty = isEmpty; charge = newCharge; }
}

/// <summary>An item: held, pocketed, or falling to the floor after FallToGround.</summary>
public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public bool grabbable = true;
    public bool isHeld;
    public bool isPocketed;
    public bool heldByPlayerOnServer;
    public bool isInFactory;
    public bool hasHitGround;
    public Transform parentObject;
    public Vector3 originalScale = Vector3.one;
    public Vector3 startFallingPosition;
    public Vector3 targetFloorPosition;
    public float fallTime = 1f;
    public Battery insertedBattery = new Battery(false, 1f);
    public PlayerControllerB playerHeldBy;
    public MeshRenderer mainObjectRenderer;

    public virtual void Start() => originalScale = transform.localScale;

    /// <summary>
    /// Nothing here moves a held item along with its parentObject, unlike the game, which keeps a
    /// held item at its parentObject.
    /// </summary>
    public virtual void Update()
    {
        if (isHeld || fallTime >= 1f) return;
        fallTime = Mathf.Min(1f, fallTime + Time.deltaTime * 2f);
        transform.localPosition = Vector3.Lerp(startFallingPosition, targetFloorPosition, fallTime);
        if (fallTime >= 1f) hasHitGround = true;
    }

    public void EnablePhysics(bool enable)
    {
        foreach (var c in GetComponentsInChildren<Collider>(true)) c.enabled = enable;
    }

    public void EnableItemMeshes(bool enable)
    {
        foreach (var r in GetComponentsInChildren<MeshRenderer>(true)) r.enabled = enable;
    }

    /// <summary>Finds the floor below and starts falling to it (targetFloorPosition in the parent's space).</summary>
    public void FallToGround(bool randomizePosition = false, bool isDroppedOnLand = false, Vector3 startPosition = default)
    {
        fallTime = 0f;
        hasHitGround = false;
        if (Physics.Raycast(transform.position, Vector3.down, out var hit, 80f, 268437761, QueryTriggerInteraction.Ignore))
        {
            targetFloorPosition = hit.point + Vector3.up * (itemProperties != null ? itemProperties.verticalOffset : 0f);
            if (transform.parent != null) targetFloorPosition = transform.parent.InverseTransformPoint(targetFloorPosition);
        }
        else targetFloorPosition = transform.localPosition;
        if (randomizePosition) targetFloorPosition += new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), 0f, UnityEngine.Random.Range(-0.5f, 0.5f));
    }

    public virtual void DiscardItem()
    {
        playerHeldBy = null;
        isHeld = false;
    }

    public virtual void ChargeBatteries() { }
}

public class EntranceTeleport : NetworkBehaviour
{
    public bool isEntranceToBuilding;
    public int entranceId;
}

[Serializable]
public class SpawnableMapObject
{
    public GameObject prefabToSpawn;
    public AnimationCurve numberToSpawn;
}

public class UnlockableSuit : NetworkBehaviour
{
    public int suitID;
    public Material suitMaterial;

    /// <summary>Dresses the player in the suit of that ID.</summary>
    public static void SwitchSuitForPlayer(PlayerControllerB player, int suitID, bool playAudio = true)
    {
        player.currentSuitID = suitID;
        // The material comes only from a suit object placed in the scene with that ID, and
        // playAudio is unused. The game takes the suit from the ship's unlockables list instead.
        var suit = FindObjectsOfType<UnlockableSuit>().FirstOrDefault(s => s.suitID == suitID);
        if (suit != null && player.thisPlayerModel != null) player.thisPlayerModel.sharedMaterial = suit.suitMaterial;
    }
}

public class DeadBodyInfo : MonoBehaviour
{
    public PlayerControllerB playerScript;
    public Rigidbody[] bodyParts = Array.Empty<Rigidbody>();
}

namespace Dissonance
{
    public class VoicePlayerState { public float Volume { get; set; } = 1f; }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public string playerUsername = "Player";
        public ulong playerClientId;
        public bool isPlayerControlled = true;
        public bool isPlayerDead;
        public bool isInsideFactory;
        public bool isInHangarShipRoom;
        public Transform physicsParent;
        public Camera gameplayCamera;
        public SkinnedMeshRenderer thisPlayerModel;
        public int currentSuitID;
        public PlayerControllerB spectatedPlayerScript;
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public GrabbableObject currentlyHeldObjectServer;
        public bool isHoldingObject;
        public bool activatingItem;
        public bool twoHanded;
        public float carryWeight = 1f;
        public Animator playerBodyAnimator;
        public DeadBodyInfo deadBody;
        public CauseOfDeath causeOfDeath;
        public Dissonance.VoicePlayerState voicePlayerState;

        /// <summary>Kills the owner's own player and leaves its body where it stood.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KillPlayer(Vector3 bodyVelocity, bool spawnBody = true, CauseOfDeath causeOfDeath = CauseOfDeath.Unknown, int deathAnimation = 0, Vector3 positionOffset = default)
        {
            if (!IsOwner || isPlayerDead) return;
            isPlayerDead = true;
            isPlayerControlled = false;
            this.causeOfDeath = causeOfDeath;
            if (!spawnBody) return;
            // The body is a single spine Rigidbody placed where the player stood, and bodyVelocity
            // and deathAnimation are unused. ItemSlots are left as they are. The game instead
            // spawns a full ragdoll pushed by bodyVelocity and drops the player's items.
            deadBody = new GameObject(playerUsername + " body").AddComponent<DeadBodyInfo>();
            deadBody.playerScript = this;
            var part = new GameObject("spine").AddComponent<Rigidbody>();
            part.transform.SetParent(deadBody.transform, false);
            deadBody.transform.position = transform.position + positionOffset;
            deadBody.bodyParts = new[] { part };
        }

        public void TeleportPlayer(Vector3 pos, bool withRotation = false, float rot = 0f, bool allowInteractTrigger = false, bool enableController = true)
        {
            transform.position = pos;
            if (withRotation) transform.rotation = Quaternion.Euler(0f, rot, 0f);
        }

        public void SetSpectatedPlayerEffects(bool allPlayersDead = false)
        {
            if (spectatedPlayerScript != null) HUDManager.Instance.SetSpectatingTextToPlayer(spectatedPlayerScript);
        }

        public void SetSpecialGrabAnimationBool(bool setTrue, GrabbableObject currentItem = null)
        {
            if (currentItem?.itemProperties != null && currentItem.itemProperties.grabAnim.Length > 0)
                playerBodyAnimator.SetBool(currentItem.itemProperties.grabAnim, setTrue);
        }
    }
}

namespace DigitalRuby.ThunderAndLightning
{
    /// <summary>A lightning effect: Trigger(seconds) runs it for that long toward its Destination.</summary>
    public class LightningBoltPrefabScript : MonoBehaviour
    {
        public Camera Camera;
        public GameObject Source;
        public GameObject Destination;
        public float AutomaticModeSeconds;

        public void Trigger(float seconds) => AutomaticModeSeconds = seconds;

        void Update()
        {
            if (AutomaticModeSeconds > 0f) AutomaticModeSeconds = Mathf.Max(0f, AutomaticModeSeconds - Time.deltaTime);
        }
    }
}
