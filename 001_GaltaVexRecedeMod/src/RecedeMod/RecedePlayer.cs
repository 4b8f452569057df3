/*
 * Holds each player's timeline state and uses it to save and restore positions, compare timelines
 * and guess where a player will end up. RecedePlayerSnapshot captures a player's pose, inside and
 * ship flags, and physics parent. UpdatePastPositions stores one snapshot and ApplyPastPositions
 * later teleports the player back to it. Update copies CurrentTimeline into the visibility
 * component every frame and resets spectate effects when the timeline changes. That component's
 * OnTimelineChanged event triggers FixSuit, which reapplies the worn suit.
 */
using GameNetcodeStuff;
using UnityEngine;
using NotezyLib.Utils;
using System.Collections.Generic;
using Random = System.Random;
using UnityEngine.AI;
using System;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace RecedeMod
{

    [System.Serializable]
    public struct RecedePlayerSnapshot
    {
        public Vector3 position;
        public Quaternion rotation;
        public bool isInsideFactory;
        public bool isInShip;
        public Transform LastPlayerPhysicsParent;
        public Vector3 LocalPositionInPhysicsParent;
        /// <summary>
        /// Reads everything through recedePlayer.playerController, so that field must be assigned
        /// before any snapshot is taken.
        /// </summary>
        public RecedePlayerSnapshot(RecedePlayer recedePlayer)
        {
            position = recedePlayer.transform.position;
            rotation = recedePlayer.transform.rotation;
            isInsideFactory = recedePlayer.playerController.isInsideFactory;
            isInShip = recedePlayer.playerController.isInHangarShipRoom;
            LastPlayerPhysicsParent = recedePlayer.playerController.physicsParent;
            // This is the controller's localPosition, which is relative to its transform parent at
            // capture time.
            LocalPositionInPhysicsParent = recedePlayer.playerController.transform.localPosition;
        }
    }

    public class RecedePlayer : MonoBehaviour
    {
        public RecedeTimeline CurrentTimeline = RecedeTimeline.Present;
        public PlayerControllerB playerController = null!;
        public float NormalizedTimeOfDay
        {
            get
            {
                // The offset shifts this player's clock against the shared day time, and the
                // result is not clamped. For example, (300 + 60) / 720 = 0.5.
                return (RecedeTimeOfDay.Instance.trueCurrentDayTime + TimeTravelOffset) / TimeOfDay.Instance.totalTime;
            }
        }
        public RecedeVisibilty visibility = null!;
        public float TimeTravelOffset = 0f;
        public RecedePlayerSnapshot pastSnapshot;

        /// <summary>
        /// Holds the timeline seen in the previous Update, so FixSpectate runs once per change
        /// rather than every frame.
        /// </summary>
        private RecedeTimeline lastTimeline = RecedeTimeline.Present;

        public void Start()
        {
            // The visibility component must be assigned before Start, or adding the listener
            // throws.
            visibility.OnTimelineChanged.AddListener(FixSuit);
        }

        public void Update()
        {
            // Pushed every frame, so visibility follows CurrentTimeline with no more than a frame
            // of lag.
            visibility.CurrentTimeline = CurrentTimeline;
            if (lastTimeline != CurrentTimeline)
            {
                lastTimeline = CurrentTimeline;
                FixSpectate();
            }
        }

        public void FixSuit()
        {
            if(!visibility.isVisible)
            {
                return;
            }
            // Suit ID 0 is skipped, so that suit is never reapplied here.
            if(playerController.currentSuitID == 0)
            {
                return;
            }

            RecedeMod.LogInfo($"[Recede] Fixing suit for player {playerController.playerUsername}, CurrentSuitID: {playerController.currentSuitID}");
            bool foundSuit = false;
            // Scans every active UnlockableSuit in the scene and uses the first one whose ID
            // matches the player's current suit.
            foreach (UnlockableSuit suit in Object.FindObjectsOfType<UnlockableSuit>())
            {
                if(suit.suitID != playerController.currentSuitID)
                {
                    continue;
                }
                RecedeMod.LogInfo($"[Recede] Found suit {suit.gameObject.name} with ID {suit.suitID} for player {playerController.playerUsername}");
                UnlockableSuit.SwitchSuitForPlayer(playerController, suit.suitID, true);
                foundSuit = true;
                break;
            }
            if(!foundSuit)
            {
                RecedeMod.LogWarning($"[Recede] Could not find suit with ID {playerController.currentSuitID} for player {playerController.playerUsername}");
            }
        }

        public void FixSpectate()
        {
            // Only other clients' copies of this player are handled. It removes spectate effects
            // when the local player is dead and watching this player.
            if(playerController.IsOwner)
            {
                return;
            }
            if(StartOfRound.Instance.localPlayerController.isPlayerDead && StartOfRound.Instance.localPlayerController.spectatedPlayerScript == playerController)
            {
                StartOfRound.Instance.localPlayerController.SetSpectatedPlayerEffects(false);
                RecedeMod.LogInfo("[Recede] Fixed spectate for player " + playerController.playerUsername);
            }
        }

        public void DistableEnableVC()
        {
            try
            {
                // The local player's own voice is never changed. The volume is only set to zero
                // when timelines differ and is not restored in this method.
                if(RecedeMoonController.Instance.LocalPlayer == playerController) return; 
                if(!playerController.isPlayerControlled) return;

                if(CurrentTimeline != RecedeMoonController.Instance.LocalPlayer.CurrentTimeline)
                {
                    playerController.voicePlayerState.Volume = 0f;
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, so a failure here never stops the caller.
                Debug.LogError($"[Recede] Error in DistableEnableVC: {e}");
            }
        }

        public void UpdatePastPositions()
        {
            pastSnapshot = new RecedePlayerSnapshot(this);
        }

        public void ApplyPastPositions()
        {
            Vector3 teleportPosition = pastSnapshot.position;

            // With a physics parent, the target comes from the parent's current transform. The
            // player then lands relative to where the parent is now, not where it was.
            if (pastSnapshot.LastPlayerPhysicsParent != null)
            {
                teleportPosition = pastSnapshot.LastPlayerPhysicsParent.TransformPoint(pastSnapshot.LocalPositionInPhysicsParent);
            }

            playerController.TeleportPlayer(teleportPosition, true, pastSnapshot.rotation.eulerAngles.y, false, true);
            // The inside and ship flags are restored after the teleport, so both match the
            // snapshot.
            PlayerUtils.SetPlayerInside(playerController, pastSnapshot.isInsideFactory);
            playerController.isInHangarShipRoom = pastSnapshot.isInShip;
        }

        public List<RecedePlayer> PlayersHudelingWith()
        {
            List<RecedePlayer> players = new List<RecedePlayer>();
            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                if (player == playerController)
                {
                    continue;
                }
                // A distance of 3 units counts, so the check is inclusive. The player's own
                // controller and players without a RecedePlayer component are left out.
                if (Vector3.Distance(player.transform.position, playerController.transform.position) <= 3f)
                {
                    RecedePlayer recedePlayer = player.GetComponent<RecedePlayer>();
                    if (recedePlayer != null)
                    {
                        players.Add(recedePlayer);
                    }
                }
            }
            return players;
        }

        public bool IsInPastByTimeline(RecedeTimeline timeline)
        {
            // True when this player's timeline is earlier than the given one. For example, given
            // Future with CurrentTimeline Past, it returns true. Given Past, it is always false.
            // Values outside the enum throw.
            return timeline switch
            {
                RecedeTimeline.Future => CurrentTimeline is RecedeTimeline.Present or RecedeTimeline.Past,
                RecedeTimeline.Present => CurrentTimeline is RecedeTimeline.Past,
                RecedeTimeline.Past => false,
                _ => throw new ArgumentOutOfRangeException(nameof(timeline), timeline, null)
            };
        }

        public bool IsInFutureByTimeline(RecedeTimeline timeline)
        {
            // The mirror of IsInPastByTimeline. It is true when this player's timeline is later
            // than the given one, and given Future it is always false.
            return timeline switch
            {
                RecedeTimeline.Past => CurrentTimeline is RecedeTimeline.Present or RecedeTimeline.Future,
                RecedeTimeline.Present => CurrentTimeline is RecedeTimeline.Future,
                RecedeTimeline.Future => false,
                _ => throw new ArgumentOutOfRangeException(nameof(timeline), timeline, null)
            };
        }

        public Vector3 PredictFuturePosition(float secondsInFuture)
        {
            Vector3 futurePos = base.transform.position;
            int scraps = 0;
            bool inFactory = playerController.isInsideFactory;
            bool inShip = playerController.isInHangarShipRoom;

            // Counts the scrap items held. Empty slots and items without itemProperties are
            // skipped.
            foreach(GrabbableObject item in playerController.ItemSlots)
            {
                if(item == null)
                {
                    continue;
                }
                if(item.itemProperties == null)
                {
                    continue;
                }
                if(item.itemProperties.isScrap)
                {
                    scraps++;
                }
            }
            
            EntranceTeleport closestEntrance = null!;
            // Takes the first entrance within 25 units in find order, not the nearest one. Inside
            // it looks for exits (isEntranceToBuilding false), and outside it looks for building
            // entrances.
            if (inFactory)
            {
                foreach(EntranceTeleport entrance in GameObject.FindObjectsOfType<EntranceTeleport>())
                {
                    if(entrance.isEntranceToBuilding == false && Vector3.Distance(entrance.transform.position, playerController.transform.position) < 25f)
                    {
                        closestEntrance = entrance;
                        break;
                    }
                }
            }
            else
            {
                foreach(EntranceTeleport entrance in GameObject.FindObjectsOfType<EntranceTeleport>())
                {
                    if(entrance.isEntranceToBuilding && Vector3.Distance(entrance.transform.position, playerController.transform.position) < 25f)
                    {
                        closestEntrance = entrance;
                        break;
                    }
                }
            }
            // The prediction only moves for a player inside the building, carrying scrap and near
            // an exit. It then becomes a navmesh point within 10 units of that exit, and otherwise
            // stays at the current position.
            if (inFactory && scraps > 0 && closestEntrance != null)
            {
                futurePos = RoundManager.Instance.GetRandomNavMeshPositionInBoxPredictable(closestEntrance.transform.position, 10f);
            }
            return futurePos;
        }
    }
}
