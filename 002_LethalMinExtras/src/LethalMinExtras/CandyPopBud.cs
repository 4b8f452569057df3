/*
 * Runs a networked bud that eats nearby idle Pikmin of other types and spits out the same number
 * of its own chosen type. The server picks the type in Start and broadcasts it, watches for
 * players, accepts Pikmin through the trigger, and then starts the eat-and-spit coroutine. Clients
 * repeat each accepted Pikmin and each sequence through RPCs, so both sides keep matching counts.
 * Each sequence uses up part of the transform budget, and the bud plays its death animation once
 * that budget reaches zero.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using UnityEngine;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine.AI;
using Random = UnityEngine.Random;
using LethalMin;
using LethalMin.Pikmin;
using LethalMin.Others;
using LethalMin.Utils;

namespace LethalMinExtras;

public class CandyPopBud : NetworkBehaviour
{
    #region Vars
    /// <summary>
    /// Chosen on the server in Start and set on every peer by SetTransformTypeRpc; it stays null on
    /// a client if the RPC's ID does not resolve.
    /// </summary>
    public PikminType TransformType = null;
    /// <summary>
    /// Remaining capacity rather than a fixed limit: each finished sequence subtracts the number
    /// eaten from it.
    /// </summary>
    private int maxTransformCount = 5;
    private int transformCount = 0;
    /// <summary>
    /// Counts down only while at least one Pikmin is held; when it runs out the bud spits even if
    /// it is not full.
    /// </summary>
    private float autoCloseTimer = 4f;
    private bool isTransforming = false;
    private bool isNearPlayer = false;
    private float openCheckInterval = 0.5f;
    
    [SerializeField]
    Renderer rend = null!;
    [SerializeField]
    Animator animator = null!;
    [SerializeField]
    AudioSource audioSource = null!;
    [SerializeField]
    Transform SproutSpawnPos = null!;
    
    [SerializeField]
    AudioClip OpenSfx = null!;
    [SerializeField]
    AudioClip EatSfx = null!;
    [SerializeField]
    AudioClip[] ConsumeSfx = null!;
    [SerializeField]
    AudioClip SpitSfx = null!;
    [SerializeField]
    AudioClip CloseSfx = null!;
    [SerializeField]
    AudioClip DieSfx = null!;

    /// <summary>
    /// Candidate types, filled only on the server.
    /// </summary>
    private List<PikminType> possibleTypes = new List<PikminType>();
    #endregion
    private void Start()
    {
        PikminManager.instance.ExtrasSpawnedObjects.Add(NetworkObject);
        if (IsServer)
        {
            // A type qualifies if it has a registered onion (or the config allows types without
            // one) and enough days have passed beyond its SpawnAfterDay.
            foreach (var pikmin in LethalMin.LethalMin.RegisteredPikminTypes.Values)
            {
                if ((PikChecks.DoesPikminHaveRegisteredOnion(pikmin) || LethalMinExtras.AllowOnionlessTypesToHaveCPB) && StartOfRound.Instance.gameStats.daysSpent > pikmin.SpawnAfterDay)
                {
                    possibleTypes.Add(pikmin);
                }
            }
            if (possibleTypes.Count == 0)
            {
                Debug.LogWarning("No valid Pikmin types found for Candy Pop Bud! Disabling...");
                // With no candidates the bud removes itself instead of keeping a null
                // TransformType.
                NetworkObject.Despawn();
            }
            else
            {
                TransformType = possibleTypes[UnityEngine.Random.Range(0, possibleTypes.Count)];
                SetTransformTypeRpc(TransformType.PikminTypeID, LethalMinExtras.MaxCPBTransforms);
            }
            // Also set on the server directly, though the ClientsAndHost RPC above already sets it
            // on the host.
            maxTransformCount = LethalMinExtras.MaxCPBTransforms;
        }
    }

    [Rpc(SendTo.ClientsAndHost)]
    public void SetTransformTypeRpc(int typeID, int maxTransforms)
    {
        maxTransformCount = maxTransforms;
        var pikType = LethalMin.LethalMin.GetPikminTypeByID(typeID);
        if (pikType == null)
        {
            Debug.LogError($"Invalid PikminTypeID {typeID} sent to SetTransformTypeRpc!");
            return;
        }
        TransformType = pikType;
        // Known names get a matching texture from the asset bundle; any other type only has its
        // primary color written to the material's _Color.
        switch (TransformType.PikminName)
        {
            case "Red Pikmin":
                var redtex = LethalMinExtras.assetBundle.LoadAsset<Texture2D>("Assets/LethalMinExtras/T_stg_PongashiRed_RE01_D.png");
                rend.material.SetTexture("_BaseColorMap", redtex);
                break;
            case "Yellow Pikmin":
                var yellowtex = LethalMinExtras.assetBundle.LoadAsset<Texture2D>("Assets/LethalMinExtras/T_stg_PongashiYellow_YE01_D.png");
                rend.material.SetTexture("_BaseColorMap", yellowtex);
                break;
            case "Blue Pikmin":
                var bluetex = LethalMinExtras.assetBundle.LoadAsset<Texture2D>("Assets/LethalMinExtras/T_stg_PongashiBlue_BL01_D.png");
                rend.material.SetTexture("_BaseColorMap", bluetex);
                break;
            case "Purple Pikmin":
                var purpletex = LethalMinExtras.assetBundle.LoadAsset<Texture2D>("Assets/LethalMinExtras/T_stg_PongashiPurple_PU01_D.png");
                rend.material.SetTexture("_BaseColorMap", purpletex);
                break;
            case "White Pikmin":
                var whitetex = LethalMinExtras.assetBundle.LoadAsset<Texture2D>("Assets/LethalMinExtras/T_stg_PongashiWhite_WH01_D.png");
                rend.material.SetTexture("_BaseColorMap", whitetex);
                break;
            case "Rock Pikmin":
                var ricktex = LethalMinExtras.assetBundle.LoadAsset<Texture2D>("Assets/LethalMinExtras/T_stg_PongashiStone_DGY01_D.png");
                rend.material.SetTexture("_BaseColorMap", ricktex);
                break;
            case "Winged Pikmin":
                var pinktex = LethalMinExtras.assetBundle.LoadAsset<Texture2D>("Assets/LethalMinExtras/T_stg_PongashiPink_PI01_D.png");
                rend.material.SetTexture("_BaseColorMap", pinktex);
                break;
            case "Ice Pikmin":
                var icetex = LethalMinExtras.assetBundle.LoadAsset<Texture2D>("Assets/LethalMinExtras/T_stg_PongashiIce_LBL01_D.png");
                rend.material.SetTexture("_BaseColorMap", icetex);
                break;
            default:
                LethalMinExtras.Logger.LogWarning($"No specific texture found for Pikmin type {TransformType.PikminName}, using default.");
                rend.material.SetColor("_Color", TransformType.PikminPrimaryColor);
                break;
        }
    }
    public void Update()
    {
        // isNearPlayer is computed only on the server, so this bool reflects the server's view of
        // whether to stay open.
        animator.SetBool("Open", isNearPlayer);
        if (IsServer)
            UpdateIsNearPlayer();
        if (IsServer && !isTransforming)
        {
            if (isNearPlayer)
            {
                if (transformCount > 0)
                {
                    autoCloseTimer -= Time.deltaTime;
                    // Spits when the 4 second timer runs out or the bud is full; for example, with
                    // a capacity of 5, eating a fifth Pikmin starts the sequence on the next
                    // frame. The server runs it locally and also sends it to clients, then resets
                    // the timer.
                    if (autoCloseTimer <= 0f || maxTransformCount == transformCount)
                    {
                        DoTransformationSequnce();
                        DoTransformationSequnceRpc();
                        autoCloseTimer = 4f;
                    }
                }
            }
        }
    }
    private void UpdateIsNearPlayer()
    {
        if (isTransforming)
            return;

        // Once anything has been eaten the bud stays open no matter where players are, so held
        // Pikmin are always spat out.
        if (transformCount > 0)
        {
            isNearPlayer = true;
        }
        else
        {
            // Scans for players at most every 0.5 seconds, and the bud opens if any player is
            // closer than 10 units.
            openCheckInterval -= Time.deltaTime;
            if (openCheckInterval <= 0f)
            {
                isNearPlayer = false;
                foreach (var player in StartOfRound.Instance.allPlayerScripts)
                {
                    if (Vector3.Distance(player.transform.position, transform.position) < 10f)
                    {
                        isNearPlayer = true;
                        break;
                    }
                }
                openCheckInterval = 0.5f;
            }
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        if (IsServer && !isTransforming)
        {
            if (isNearPlayer)
            {
                // transformCount is checked against the remaining capacity, so a bud with 2
                // transforms left accepts at most 2 more.
                if (transformCount < maxTransformCount)
                {
                    var pikcol = other.GetComponent<PikminCollisionDetect>();
                    if (pikcol == null)
                        return;

                    var pik = pikcol.mainPikmin;
                    // Pikmin already of the target type are ignored, and so are Pikmin doing
                    // anything other than idling.
                    if (pik == null || pik.pikminType == TransformType)
                        return;
                    if (pik.CurrentIntention != Pintent.Idle)
                        return;
                    SetPikminToTransform(pik);

                    // Clients repeat the same step so that their transformCount and sounds match
                    // the server.
                    if (pik != null && pik.IsSpawned)
                        SetPikminToTransformRpc(pik.NetworkObject);
                }
            }
        }
    }

    public void PlayOpenSfx()
    {
        audioSource.PlayOneShot(OpenSfx);
    }

    public void PlayCloseSfx()
    {
        audioSource.PlayOneShot(CloseSfx);
    }

    /// <summary>
    /// Runs on the server and on every client for the same Pikmin. It counts it, plays its hurt
    /// voice, and asks the server to count its removal.
    /// </summary>
    private void SetPikminToTransform(PikminAI pikmin)
    {
        LethalMinExtras.Logger.LogInfo($"Transforming Pikmin of type {pikmin.pikminType.name} into {TransformType.name}!");
        transformCount++;
        var voice = pikmin.creatureVoice;
        AudioClip? hurtsfx = null;
        try
        {
            // Any failure here, such as a missing sound pack or an empty HurtVoice array, leaves
            // hurtsfx null and skips the voice.
            hurtsfx = pikmin.pikminType.GetSoundPackByGeneration(PikUtils.ConvertCfgGenerationToPikminGeneration(LethalMin.LethalMin.PikminSoundGeneration.InternalValue)).HurtVoice[0];
        }
        catch
        {
            hurtsfx = null;
        }
        if (voice != null && hurtsfx != null)
        {
            // The voice source is moved under the bud so the cry can keep playing after the Pikmin
            // is gone; it is destroyed 1 second after the clip ends.
            voice.transform.parent = transform;
            voice.PlayOneShot(hurtsfx);
            Destroy(voice.gameObject, hurtsfx.length + 1f);
        }
        // Indexed after the increment, so with 3 clips the first three Pikmin play clips 1, 2 and
        // 0.
        audioSource.PlayOneShot(ConsumeSfx[transformCount % ConsumeSfx.Length]);
        pikmin.IncrumentDestoryCountServerRpc();
    }

    [Rpc(SendTo.NotServer)]
    private void SetPikminToTransformRpc(NetworkObjectReference pikminRef)
    {
        if (pikminRef.TryGet(out var pikmin))
        {
            var pikminAI = pikmin.GetComponent<PikminAI>();
            if (pikminAI != null)
            {
                SetPikminToTransform(pikminAI);
            }
        }
    }

    private void DoTransformationSequnce()
    {
        // The flag blocks new Pikmin, timer checks and player scans until the coroutine clears it.
        isTransforming = true;
        StartCoroutine(TransformationSequnce());
    }
    private IEnumerator TransformationSequnce()
    {
        var prefab = LethalMin.LethalMin.SproutPrefab;
        LethalMinExtras.Logger.LogInfo($"Transforming {transformCount} Pikmin into {TransformType.name}, count: {transformCount}/{maxTransformCount}");
        // Subtracts this batch from capacity up front; for example, 5 minus 3 eaten leaves 2 for
        // later batches.
        maxTransformCount -= transformCount;
        audioSource.PlayOneShot(EatSfx);
        animator.SetTrigger("Eat");
        yield return new WaitForSeconds(1.5f);
        animator.SetTrigger("Spit");
        yield return new WaitForSeconds(0.38f);

        // One spit every 0.25 seconds after about 1.88 seconds of eat and spit animation. Each
        // spit either spawns a persistent sprout at a ground point around the bud or spawns a
        // plucked Pikmin directly at the bud's position.
        for (int i = 0; i < transformCount; i++)
        {
            yield return new WaitForSeconds(0.25f);
            audioSource.PlayOneShot(SpitSfx);
            if (LethalMinExtras.CPBSpawnSprouts)
            {
                LethalMinExtras.Logger.LogInfo($"Spawning sprout {i} of {transformCount} for {TransformType.name} from onion {gameObject.name}!");
                var spawnPos = GetPositionToSpawnSprout();
                var RandomYRotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
                var sprout = Instantiate(prefab, spawnPos, Quaternion.identity).GetComponent<Sprout>();
                sprout.pikminType = TransformType;
                sprout.IsPersistant = true;
                sprout.NetworkObject.Spawn();
                // The sprout is spawned on the network first, and then it is given its start point
                // (SproutSpawnPos), its landing point, a random yaw and the type ID.
                sprout.InitalizeClientRpc(SproutSpawnPos.position, spawnPos, RandomYRotation, TransformType.PikminTypeID);
            }
            else
            {
                var props = new PikminSpawnProps();
                var spawnPos = transform.position;
                props.SpawnAnimation = "Plucked";
                props.SpawnSound = "Born";
                props.OverrideVolume = 1f;
                props.SpawnSoundDelay = 0f;
                props.AddToSpawnCount = true;
                LethalMinExtras.Logger.LogInfo($"SpawnPosition: {spawnPos} SpawnRotaion: {transform.rotation.eulerAngles}");
                PikminManager.instance.SpawnPikminOnServer(TransformType, spawnPos, transform.rotation, props);
            }
        }
        transformCount = 0;
        yield return new WaitForSeconds(1f);
        // Once capacity is used up the bud plays its death animation and leaves isTransforming
        // set, so it never reacts again.
        if (maxTransformCount == 0)
        {
            audioSource.PlayOneShot(DieSfx);
            animator.SetTrigger("Die");
            yield break;
        }
        else
        {
            isTransforming = false;
            animator.SetTrigger("Reset");
            yield break;
        }
    }

    [Rpc(SendTo.NotServer)]
    private void DoTransformationSequnceRpc()
    {
        DoTransformationSequnce();
    }

    /// <summary>
    /// Tries up to 12 directions 30 degrees apart at the given radius around SproutSpawnPos. If
    /// none finds ground, it returns the first direction's point at height fallbackY.
    /// </summary>
    public virtual Vector3 GetPositionToSpawnSprout(float radius = 8f, float fallbackY = 0)
    {
        // Pick a random starting angle, offset by the configured transform count
        float step = 30f;
        // The modulo applies only to the product: with MaxCPBTransforms at 5 the offset is 150, so
        // baseAngle falls between 150 and 510. The sine and cosine below accept angles past 360.
        float baseAngle = Random.Range(0f, 360f) + LethalMinExtras.MaxCPBTransforms.InternalValue * step % 360f;

        // Try the computed angle first
        if (TryGetGroundPositionAtAngle(baseAngle, radius, fallbackY, out var groundPosition))
            return groundPosition;

        // Fallback: try subsequent angles in increasing steps to find a navigable spawn
        for (float offset = step; offset < 360f; offset += step)
        {
            // Offsets 30 through 330 cover the other 11 directions around the circle.
            float candidateAngle = (baseAngle + offset) % 360f;
            if (TryGetGroundPositionAtAngle(candidateAngle, radius, fallbackY, out groundPosition))
            {
                LethalMinExtras.Logger.LogDebug($"Found ground position for sprout spawn at fallback angle {candidateAngle:F1}.");
                return groundPosition;
            }
        }

        // As a last-resort, return the computed position at fallbackY
        LethalMinExtras.Logger.LogWarning("Failed to find ground position for sprout spawn at any angle. Spawning at fallback position.");
        float angleInRadians = baseAngle * Mathf.Deg2Rad;
        return new Vector3(
            SproutSpawnPos.position.x + Mathf.Sin(angleInRadians) * radius,
            fallbackY,
            SproutSpawnPos.position.z + Mathf.Cos(angleInRadians) * radius
        );
    }
    
    /// <summary>
    /// Angle 0 points along +z and angle 90 along +x, because x uses sine and z uses cosine.
    /// </summary>
    private bool TryGetGroundPositionAtAngle(float angle, float radius, float fallbackY, out Vector3 groundPosition)
    {
        float angleInRadians = angle * Mathf.Deg2Rad;
        Vector3 raycastOrigin = new Vector3(
            SproutSpawnPos.position.x + Mathf.Sin(angleInRadians) * radius,
            SproutSpawnPos.position.y,
            SproutSpawnPos.position.z + Mathf.Cos(angleInRadians) * radius
        );

        // Try raycast first (hits colliders)
        if (Physics.Raycast(raycastOrigin, Vector3.down, out RaycastHit raycastHit, float.PositiveInfinity, StartOfRound.Instance.collidersAndRoomMask))
        {
            LethalMinExtras.Logger.LogDebug($"Found ground position for sprout spawn at {raycastHit.point} (from {raycastHit.collider.gameObject.name}) using raycast from {raycastOrigin}");
            groundPosition = raycastHit.point;
            return true;
        }

        // Fallback to NavMesh sampling - sample at fallbackY height
        if (NavMesh.SamplePosition(new Vector3(raycastOrigin.x, fallbackY, raycastOrigin.z), out NavMeshHit navHit, radius, NavMesh.AllAreas))
        {
            LethalMinExtras.Logger.LogDebug($"Found ground position for sprout spawn at {navHit.position} using NavMesh sample from {raycastOrigin}");
            groundPosition = navHit.position;
            return true;
        }

        groundPosition = Vector3.zero;
        return false;
    }
}
