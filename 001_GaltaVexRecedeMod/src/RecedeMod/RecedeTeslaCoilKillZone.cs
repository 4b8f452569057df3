/*
 * Electrocutes any player who enters this object's trigger and shows the lightning and sound
 * effects on every client. The client that owns the entering player kills it locally at once, then
 * asks the server to broadcast a ClientRpc. Every other client replays the effect, and the owner
 * is skipped there so it is not killed twice. After the kill, a coroutine keeps the bolt's end on
 * the corpse while the effect lasts.
 */
using DigitalRuby.ThunderAndLightning;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace RecedeMod
{
    public class RecedeTeslaCoilKillZone : NetworkBehaviour
    {
        public LightningBoltPrefabScript lightningEffect = null!;
        public AudioSource audioSource = null!;
        public AudioClip zapSound = null!;
        public AudioClip zapfarSound = null!;

        /// <summary>
        /// When the local player is farther than this from the coil, zapfarSound plays instead of
        /// zapSound.
        /// </summary>
        private float farDistance = 150f;

        public void Update()
        {
            lightningEffect.Camera = StartOfRound.Instance.activeCamera;
            // The coil's audio is silenced whenever the local player is inside the building.
            audioSource.mute = StartOfRound.Instance.localPlayerController.isInsideFactory;
        }

        public void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                var player = other.GetComponent<PlayerControllerB>();
                // Only the client that owns the entering player reacts, so one client drives the
                // kill and the broadcast.
                if (player != null && player.isPlayerControlled && player.IsOwner)
                {
                    ZapPlayerLocalClient(player);
                    ZapPlayerServerRpc(player.OwnerClientId);
                }
            }
        }

        /// <summary>
        /// RequireOwnership = false lets any client call this, not only the coil's owner.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void ZapPlayerServerRpc(ulong playerId)
        {
            ZapPlayerClientRpc(playerId);
        }

        [ClientRpc]
        public void ZapPlayerClientRpc(ulong playerId)
        {
            PlayerControllerB player = NotezyLib.Utils.PlayerUtils.GetPlayerByClientId(playerId);
            // The owner already ran the zap in OnTriggerEnter, so it is skipped here.
            if (player != null && !player.IsOwner)
            {
                ZapPlayerLocalClient(player);
            }
        }

        public void ZapPlayerLocalClient(PlayerControllerB player)
        {
            player.KillPlayer(Vector3.zero, true, CauseOfDeath.Electrocution, 3);

            lightningEffect.Destination.transform.position = player.transform.position;
            lightningEffect.Trigger(0.5f);

            audioSource.pitch = UnityEngine.Random.Range(0.8f, 1.2f);

            float distance = Vector3.Distance(base.transform.position, StartOfRound.Instance.localPlayerController.transform.position);
            audioSource.PlayOneShot(distance > farDistance ? zapfarSound : zapSound);

            RecedeMod.LogInfo($"ZapPlayerLocalClient: Zapped {player.playerUsername} in kill zone! Dist: {distance}");
            StartCoroutine(TryTrackBody(player));
        }

        private System.Collections.IEnumerator TryTrackBody(PlayerControllerB killedPlayer)
        {
            float timeAtStart = Time.realtimeSinceStartup;

            // Waits up to one real-time second for the corpse to appear.
            yield return new WaitUntil(() => killedPlayer.deadBody != null || Time.realtimeSinceStartup - timeAtStart > 1f);

            WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();

            if (killedPlayer.deadBody != null)
            {
                // While the bolt is still running, its end moves to the first body part after each
                // frame.
                while (lightningEffect.AutomaticModeSeconds > 0f)
                {
                    yield return endOfFrame;
                    lightningEffect.Destination.transform.position = killedPlayer.deadBody.bodyParts[0].transform.position;
                }
            }
            else
            {
                RecedeMod.LogWarning($"Could not find dead body for {killedPlayer.playerUsername} to track with Tesla Coil lightning effect!");
            }
        }
    }
}
