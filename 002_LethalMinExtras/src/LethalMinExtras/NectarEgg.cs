/*
 * Implements an egg that players and Pikmin break open to release a Nectar. Player hits arrive
 * through Hit and latched-Pikmin hits through the latch trigger. In either case only one peer
 * sends TakeDamageRpc, carrying its current HP so every peer subtracts from the same value. When
 * the owner's HP reaches zero it broadcasts KillRpc. Each peer runs Kill, which releases latched
 * Pikmin and disables latching, and then reports back to the server. Once the server has as many
 * reports as connected clients, it spawns a Nectar at the egg, tweens it to the floor below and
 * despawns the egg.
 */
using System.Collections.Generic;
using GameNetcodeStuff;
using LethalMin;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

namespace LethalMinExtras
{
    public class NectarEgg : NetworkBehaviour, IHittable
    {
        /// <summary>
        /// Copied into maxHP in Start; the half-health texture switch is measured against it.
        /// </summary>
        public float HP = 20;
        private float maxHP;
        public GameObject NectarPrefab = null;
        public SkinnedMeshRenderer Renderer = null;

        [SerializeField] private AudioSource audioSource = null;
        [SerializeField] private AudioClip[] hitSounds = null;

        private PikminLatchTrigger latchTrigger = null;
        bool dead = false;
        /// <summary>
        /// Server-side tally of peers that finished Kill; compared against the connected client
        /// count.
        /// </summary>
        private int killConfirmCount = 0;

        [Rpc(SendTo.ClientsAndHost)]
        public void TakeDamageRpc(float ownerHP, int damage, bool HitViaPlayer)
        {
            // Overwriting with the sender's HP before subtracting keeps all peers' health equal
            // even if local values had drifted.
            HP = ownerHP;
            TakeDamage(damage, HitViaPlayer);
        }

        public bool Hit(
            int force,
            Vector3 hitDirection,
            PlayerControllerB playerWhoHit = null,
            bool playHitSFX = false,
            int hitID = -1
        )
        {
            // With a hitting player, only that player's owning client sends the damage; without
            // one, the egg's owner does. The force becomes the damage, and the method reports true
            // either way.
            if (playerWhoHit != null ? playerWhoHit.IsOwner : IsOwner)
                TakeDamageRpc(HP, force, true);
            return true;
        }

        public void Start()
        {
            PikminManager.instance.ExtrasSpawnedObjects.Add(NetworkObject);
            maxHP = HP;

            latchTrigger = GetComponentInChildren<PikminLatchTrigger>();
            // Each latch hit does one point of damage.
            latchTrigger.OnPikminHit.AddListener(pikmin =>
            {
                if (IsOwner) // Only the authority should modify HP
                {
                    TakeDamageRpc(HP, 1, false);
                }
            });


            latchTrigger.OnPikminDirectLatch.AddListener(pikmin =>
            {
                if (IsOwner)
                {
                }
            });
        }

        public void TakeDamage(float damage, bool HitViaPlayer)
        {
            if (dead) return;

            HP -= damage;

            // With maxHP 20 the texture offset switches once HP falls below 10.
            if (Renderer != null && HP < maxHP * 0.5f)
            {
                Renderer.material.mainTextureOffset = new Vector2(0.5f, 0);
            }

            // Only the owner starts the kill; other peers reaching zero fall through and play a
            // hit sound.
            if (HP <= 0 && IsOwner)
            {
                KillRpc();
                return;
            }

            // Play hit sound
            if (audioSource != null && hitSounds != null)
            {
                audioSource.PlayOneShot(hitSounds[Random.Range(0, hitSounds.Length)]);
            }
        }

        [Rpc(SendTo.ClientsAndHost)]
        public void KillRpc()
        {
            Kill();

            // Confirm completion back to server
            NotifyKillCompleteServerRpc();
        }

        // This is sent by clients after Kill() to server
        [Rpc(SendTo.Server)]
        private void NotifyKillCompleteServerRpc()
        {
            killConfirmCount++;
            // ConnectedClientsIds on the server includes the host, so with three entries the
            // Nectar spawns on the third notice, after every peer has run Kill.
            if (killConfirmCount >= NetworkManager.Singleton.ConnectedClientsIds.Count)
            {
                SpawnNectarAndDespawn();
            }
        }

        void SpawnNectarAndDespawn()
        {
            Vector3 spawnPosition = transform.position;
            // Measured from the egg's own position before it despawns.
            Vector3 targetFloor = GetFloorPosition(spawnPosition);

            var spawned = Instantiate(NectarPrefab, spawnPosition, Quaternion.identity);
            var spawnedNetObj = spawned.GetComponent<NetworkObject>();
            // The Nectar is spawned on the network before StartTweenRpc is sent to it.
            spawnedNetObj.Spawn();

            var nectar = spawned.GetComponent<Nectar>();
            nectar.StartTweenRpc(spawnPosition, targetFloor);

            NetworkObject.Despawn();
        }

        public void Kill()
        {
            dead = true;
            // Works on a copy so the loop does not depend on PikminOnLatch staying unchanged while
            // each Pikmin is released.
            var pikminList = new List<PikminAI>(latchTrigger.PikminOnLatch);
            foreach (var pikmin in pikminList)
            {
                pikmin.SetToIdle(false);
                pikmin.ApplyPhysics(true);
                pikmin.DoYay(false, false);
            }

            var trigger = GetComponentInChildren<PikminLatchTrigger>(true);
            if (trigger != null)
            {
                trigger.SetLatchActive(false);
            }
        }

        public Vector3 GetFloorPosition(Vector3 startPosition = default)
        {
            // A zero vector is treated as "no start given"; a real start at the world origin is
            // replaced too.
            if (startPosition == Vector3.zero)
                startPosition = transform.position + Vector3.up * 0.15f;

            Debug.DrawRay(startPosition, -Vector3.up * 10, Color.yellow, 5);

            // Casts straight down up to 80 units against a fixed layer mask, ignoring triggers.
            if (Physics.Raycast(startPosition, Vector3.down, out RaycastHit hit, 80f, 268437761, QueryTriggerInteraction.Ignore))
            {
                Debug.DrawRay(hit.point + Vector3.up * 0.04f + Vector3.up, Vector3.up * 0.25f, Color.cyan, 5);
                // Lifts the result 1.04 units above the surface; on a miss the start point comes
                // back unchanged.
                return hit.point + Vector3.up * 0.04f + Vector3.up;
            }

            Debug.DrawRay(startPosition, Vector3.up * 0.25f, Color.white, 5);
            return startPosition;
        }
    }
}
