/*
 * A networked plant grows through stages on owner-run timers and, once fully bloomed, spawns a
 * pellet item that is held at a spawn point by position and rotation constraints. While no Pikmin
 * are latched, it cycles the pellet's Pikmin type at an interval. Player hits and Pikmin hits wear
 * down its HP until it dies and drops the pellet. The owner decides grow stage, pellet type,
 * damage and death, and broadcasts each through an Rpc sent to everyone; every Rpc body returns
 * early when networking is not listening. If no Pikmin type is valid for pellets, the plant
 * disables itself and polls each frame until one appears.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LethalMin;
using LethalMin.Utils;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Serialization;

namespace LethalMinExtras;
public class PelletPosy : NetworkBehaviour, IHittable
{
    /// <summary>
    /// Index into the filtered list of valid types for the next type to show; it starts one past
    /// the random first type and wraps, so with 4 types and a start at index 3 it becomes 0.
    /// </summary>
    private int CycleIndex;
    /// <summary>
    /// Hits are ignored and return false until the plant reaches grow stage 2, when the pellet is
    /// being spawned.
    /// </summary>
    public bool Hit(int force, Vector3 hitDirection, GameNetcodeStuff.PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
    {
        if (GrowStage < 2)
            return false;
            
        // Only the peer owning the hitting player, or this object's owner when there is no player,
        // broadcasts the damage, so a single hit is sent once.
        if (playerWhoHit != null ? playerWhoHit.IsOwner : IsOwner)
            TakeDamageRpc(HP, force, true);
        
        return true;
    }
    [FormerlySerializedAs("elletPrefab")]
    [SerializeField]
    GameObject pelletPrefab = null!;
    [SerializeField]
    Transform pelletSpawnPoint = null!;
    [SerializeField]
    Animator animator = null!;
    [SerializeField]
    AudioSource audioSource = null!;
    [SerializeField]
    AudioClip[] hitSounds = null!;
    [SerializeField]
    AudioClip bloomASound = null!;
    [SerializeField]
    AudioClip bloomBSound = null!;
    [SerializeField]
    AudioClip deathASound = null!;
    [SerializeField]
    AudioClip deathBSound = null!;
    [SerializeField]
    int GrowStage = 0;
    [SerializeField]
    int HP = 12;
    PelletItem pellet = null!;
    PikminLatchTrigger latchTrigger = null!;
    PikminType pelletType = null!;
    bool disabled = false;
    bool dead = false;
    /// <summary>
    /// These 5-second defaults are replaced in Start on the owner; non-owners keep them, but only
    /// the owner acts on the timers.
    /// </summary>
    float GrowTimer = 5f;
    float CycleTimer = 5f;
    /// <summary>
    /// Runs on the owner one second after full bloom and does nothing if a pellet already exists.
    /// </summary>
    public void SpawnPellet()
    {
        if (pellet != null)
            return;

        GameObject pelletObject = Instantiate(pelletPrefab, pelletSpawnPoint.position, pelletSpawnPoint.rotation);
        pelletObject.GetComponent<NetworkObject>().Spawn(false);
        
        pellet = pelletObject.GetComponent<PelletItem>();
        latchTrigger = pelletObject.GetComponentInChildren<PikminLatchTrigger>(true);
        
        List<PikminType> types = LethalMin.LethalMin.RegisteredPikminTypes.Values.Where(t => PikChecks.IsPikminValidForPelletSelection(t)).ToList();
        pelletType = types[UnityEngine.Random.Range(0, types.Count)];
        CycleIndex = (types.IndexOf(pelletType) + 1) % types.Count;
        
        // The pellet reference is sent before the type, so peers have pellet assigned when
        // SetPelletTypeRpc recolors it.
        SyncPelletRpc(pellet.NetworkObject);
        SetPelletTypeRpc(pelletType.PikminTypeID);
    }

    [Rpc(SendTo.Everyone)]
    public void SyncPelletRpc(NetworkObjectReference pelletRef)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        
        if (pelletRef.TryGet(out NetworkObject pelletObject))
        {
            pellet = pelletObject.GetComponent<PelletItem>();
            latchTrigger = pelletObject.GetComponentInChildren<PikminLatchTrigger>(true);
            // The constraints make the pellet follow pelletSpawnPoint until Kill turns them off,
            // and Pikmin cannot carry it while it is attached.
            pellet.GetComponentInChildren<UnityEngine.Animations.PositionConstraint>().enabled = true;
            pellet.GetComponentInChildren<UnityEngine.Animations.RotationConstraint>().enabled = true;
            pellet.GetComponentInChildren<UnityEngine.Animations.PositionConstraint>().AddSource(new UnityEngine.Animations.ConstraintSource
            {
                sourceTransform = pelletSpawnPoint,
                weight = 1f
            });
            pellet.GetComponentInChildren<UnityEngine.Animations.RotationConstraint>().AddSource(new UnityEngine.Animations.ConstraintSource
            {
                sourceTransform = pelletSpawnPoint,
                weight = 1f
            });
            pellet.GetComponentInChildren<PikminItemSettings>().GrabableToPikmin = false;
            // Each Pikmin hit on the latched pellet costs 1 HP; only the owner broadcasts it,
            // along with its current HP.
            latchTrigger.OnPikminHit.AddListener(pikmin => 
            {
                if (IsOwner)
                {
                    TakeDamageRpc(HP, 1, false);
                }
            });

            latchTrigger.OnPikminDirectLatch.AddListener(pikmin => 
            {
                if (IsOwner)
                {
                    OnLatchRpc();
                }
            });
        }

    }

    [Rpc(SendTo.Everyone)]
    public void SetEnablementRpc(bool enable)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        
        // While disabled, Update skips growth and cycling and only calls CheckToRenable.
        disabled = !enable;
    }

    public void Start()
    {
        PikminManager.instance.ExtrasSpawnedObjects.Add(NetworkObject);
        if (IsOwner)
        {
            // Growth time is rolled between the configured minimum and maximum, and rolled again
            // for each stage.
            GrowTimer = UnityEngine.Random.Range(LethalMinExtras.MinPosyGrowTime.InternalValue, LethalMinExtras.MaxPosyGrowTime.InternalValue);
            CycleTimer = LethalMinExtras.PosyCycleInterval.InternalValue;
            List<PikminType> types = LethalMin.LethalMin.RegisteredPikminTypes.Values.Where(t => PikChecks.IsPikminValidForPelletSelection(t)).ToList();
            if (types.Count == 0)
            {
                LethalMinExtras.Logger.LogWarning("No valid Pikmin types found for pellet spawning!");
                SetEnablementRpc(false);
                return;
            }
        }
    }
    public void Update()
    {
        if (dead)
            return;

        if (disabled)
        {
            CheckToRenable();
            return;
        }
        UpdateGrowth();
        UpdateCycle();
    }
    [Rpc(SendTo.Everyone)] 
    public void OnLatchRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        
        animator.SetTrigger("Latch");
    }
    /// <summary>
    /// Owner only; it rebuilds the valid-type list every frame while disabled and re-enables the
    /// plant on every peer once any type is valid.
    /// </summary>
    public void CheckToRenable()
    {
        if (!IsOwner || !disabled)
            return;
        
        List<PikminType> types = LethalMin.LethalMin.RegisteredPikminTypes.Values.Where(t => PikChecks.IsPikminValidForPelletSelection(t)).ToList();
        if (types.Count > 0)
        {
            SetEnablementRpc(true);
            LethalMinExtras.Logger.LogDebug("PelletPosy re-enabled as valid Pikmin types are now available.");
        }
    }
    /// <summary>
    /// Owner only: stage 0 goes to 1 and then to 2, each after its own random time, so with rolls
    /// of 12 s and 17 s the plant blooms after about 29 s and the pellet appears 1 s later; growth
    /// stops at stage 2.
    /// </summary>
    void UpdateGrowth()
    {
        if (!IsOwner)
            return;
        if (GrowStage >= 2)
        {
            return;
        }

        GrowTimer -= Time.deltaTime;
        if (GrowTimer <= 0f)
        {
            GrowStage++;
            GrowTimer = UnityEngine.Random.Range(LethalMinExtras.MinPosyGrowTime.InternalValue, LethalMinExtras.MaxPosyGrowTime.InternalValue);
            SyncGrowStageRpc(GrowStage);

            if (GrowStage == 2)
            {
                LethalMinExtras.Logger.LogInfo("PelletPosy has fully bloomed and spawned its pellet!");
                StartCoroutine(WaitSpawnPellet());
            }
        }
    }
    IEnumerator WaitSpawnPellet()
    {
        yield return new WaitForSeconds(1f);
        SpawnPellet();
    }
    /// <summary>
    /// Every stage change plays the two bloom sounds half a second apart on each peer.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    public void SyncGrowStageRpc(int growStage)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        
        GrowStage = growStage;
        animator.SetInteger("GrowStage", GrowStage);

        StartCoroutine(PlayBloomSFX());
    }
    IEnumerator PlayBloomSFX()
    {
        audioSource.PlayOneShot(bloomASound);
        yield return new WaitForSeconds(0.5f);
        audioSource.PlayOneShot(bloomBSound);
    }
    /// <summary>
    /// Cycling pauses until the pellet exists and whenever any Pikmin is latched on it; the timer
    /// runs on every peer, but only the owner picks and broadcasts the next type.
    /// </summary>
    void UpdateCycle()
    {
        if (pellet == null || latchTrigger.PikminOnLatch.Count > 0)
            return;
        
        CycleTimer -= Time.deltaTime;
        if (CycleTimer <= 0f)
        {
            CycleTimer = LethalMinExtras.PosyCycleInterval.InternalValue;
            if (IsOwner)
            {
                List<PikminType> types = LethalMin.LethalMin.RegisteredPikminTypes.Values.Where(t => PikChecks.IsPikminValidForPelletSelection(t)).ToList();
                pelletType = types[CycleIndex];
                SetPelletTypeRpc(pelletType.PikminTypeID);
                CycleIndex = (CycleIndex + 1) % types.Count;
            }
        }
    }
    /// <summary>
    /// Every peer first takes the owner's HP and then subtracts, so peers keep the same HP: with HP
    /// 12 and a hit of force 3, each peer goes from 12 to 9.
    /// </summary>
    [Rpc(SendTo.Everyone)]
    public void TakeDamageRpc(int ownerHP, int damage, bool HitViaPlayer)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        HP = ownerHP;
        TakeDamage(damage, HitViaPlayer);
    }
    public void TakeDamage(int damage, bool HitViaPlayer)
    {
        if (dead)
            return;

        HP -= damage;

        
        // Only the owner can end the plant; other peers die only when KillRpc reaches them.
        if (HP <= 0 && IsOwner)
        {
            KillRpc();
        }
        else if (audioSource != null && hitSounds != null)
        {
            audioSource.PlayOneShot(hitSounds[UnityEngine.Random.Range(0, hitSounds.Length)]);
            animator.SetTrigger(HitViaPlayer ? "HitPlayer" : "Hit");
        }
    }
    [Rpc(SendTo.Everyone)]
    public void KillRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        
        Kill();
    }
    /// <summary>
    /// Frees the pellet: it becomes grabbable by players and Pikmin, latched Pikmin are released
    /// and cheer, and the pellet falls to the floor.
    /// </summary>
    public void Kill()
    {
        dead = true;
        pellet.grabbable = true;
        pellet.GetComponentInChildren<PikminItemSettings>().GrabableToPikmin = true;
        
        // The loop works on a copy, so changes to PikminOnLatch during the loop do not affect it.
        List<PikminAI> pikmins = new(latchTrigger.PikminOnLatch);
        foreach (PikminAI pikmin in pikmins)
        {
            pikmin.SetToIdle(false);
            pikmin.ApplyPhysics(true);
            pikmin.DoYay(false, false);
        }
        pellet.DisableLatch();
        
        Debug.DrawRay(pellet.transform.position, Vector3.up * 10f, Color.cyan, 10f);
        pellet.startFallingPosition = pellet.transform.position;
        // When the pellet has a parent, the fall start is converted into that parent's local
        // space.
        if (pellet.transform.parent != null)
        {
            pellet.startFallingPosition = pellet.transform.parent.InverseTransformPoint(pellet.startFallingPosition);
        }
        Debug.DrawRay(pellet.transform.position, Vector3.up * 10f, Color.cyan, 10f);
        pellet.FallToGround(false, false, pellet.startFallingPosition);
        
        animator.SetTrigger("Death");
        audioSource.PlayOneShot(deathASound);
        audioSource.PlayOneShot(deathBSound);

        pellet.GetComponent<PikminItem>().SetAsArrived(1f, pellet.targetFloorPosition, 15f);

        // Turning off the constraints stops the pellet from snapping back to the spawn point after
        // it drops.
        pellet.GetComponentInChildren<UnityEngine.Animations.PositionConstraint>().enabled = false;
        pellet.GetComponentInChildren<UnityEngine.Animations.RotationConstraint>().enabled = false;
    }
    [Rpc(SendTo.Everyone)]
    public void SetPelletTypeRpc(int pelletTypeID)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        
        // Each peer resolves the type from its ID and recolors the pellet, which SyncPelletRpc
        // must already have assigned.
        pelletType = LethalMin.LethalMin.GetPikminTypeByID(pelletTypeID);
        pellet.SetColorFromType(pelletType);
    }
}
