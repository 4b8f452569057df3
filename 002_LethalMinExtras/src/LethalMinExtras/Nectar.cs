/*
 * Runs a networked nectar pickup that can be drunk a limited number of times. The server lowers
 * the count on each ConsumeServerRpc call and pushes the new count to every client, which shrinks
 * the object in proportion. The server despawns it once the count reaches zero. A static list
 * holds live instances: Awake adds each one, OnDestroy removes it, and the list can be rebuilt
 * from the scene. StartTweenRpc drops the object from a start point to a target on every peer.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using LethalLib.Modules;
using LethalMin;
using Unity.Netcode;
using UnityEngine;

namespace LethalMinExtras
{
    public class Nectar : NetworkBehaviour
    {
        public int DrinksLeft = 10;
        public AudioSource audioSource = null;
        public AudioClip spawnSFX = null;

        /// <summary>
        /// Shared by all instances and kept in step by Awake and OnDestroy, so it reflects the
        /// nectars alive now unless replaced wholesale below.
        /// </summary>
        internal static List<Nectar> Instances = new List<Nectar>();
        private int maxDrinks;
        private Vector3 originalScale;

        public static void RefreshNectarInstances()
        {
            Instances.Clear();
            // Rebuilds the list from the Nectar components found in the scene, discarding whatever
            // the list held before.
            Instances = FindObjectsOfType<Nectar>().ToList();
            LethalMinExtras.Logger.LogWarning("Refreshing Nectar Instances!");
        }

        private void Awake()
        {
            Instances.Add(this);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Instances.Remove(this);
        }

        public bool HasDrinksLeft => DrinksLeft > 0;

        public void Start()
        {
            PikminManager.instance.ExtrasSpawnedObjects.Add(NetworkObject);
            maxDrinks = DrinksLeft; // Store max drinks at start
            // Captured before any ConsumeClientRpc arrives, so later scaling is always relative to
            // the size at spawn.
            originalScale = transform.localScale;

            // Play spawn sound
            audioSource.PlayOneShot(spawnSFX);
        }

        [ServerRpc(RequireOwnership = false)]
        public void ConsumeServerRpc()
        {
            // RequireOwnership is false, so any client can request a drink; the server's
            // decremented value is the one broadcast.
            DrinksLeft--;
            ConsumeClientRpc(DrinksLeft);

            // Despawn happens after the new count is sent.
            if (DrinksLeft <= 0)
                NetworkObject.Despawn();
        }

        [ClientRpc]
        private void ConsumeClientRpc(int remaining)
        {
            DrinksLeft = remaining;

            // Each peer divides by its own maxDrinks from Start; with 10 drinks and 4 remaining
            // the object is 0.4 of its original size, and a zero maximum collapses it to nothing.
            float scaleFactor = maxDrinks > 0 ? (float)remaining / maxDrinks : 0f;
            transform.localScale = originalScale * scaleFactor;
        }


        [Rpc(SendTo.ClientsAndHost)]
        public void StartTweenRpc(Vector3 startPos, Vector3 targetPos)
        {
            StartCoroutine(TweenToFloor(startPos, targetPos));
        }


        /// <summary>
        /// Over 0.8 s with t squared: at 0.4 s t is 0.5, so only a quarter of the distance is
        /// covered and motion speeds up toward the end.
        /// </summary>
        IEnumerator TweenToFloor(Vector3 start, Vector3 target)
        {
            float duration = 0.8f;
            float elapsed = 0;

            transform.position = start;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / duration;
                transform.position = Vector3.Lerp(start, target, t * t); // quadratic ease-in
                yield return null;
            }

            // Snaps exactly onto the target, since the last loop frame can overshoot duration.
            transform.position = target;
        }
    }
}
