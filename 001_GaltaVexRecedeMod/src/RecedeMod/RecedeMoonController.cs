/*
 * Sets up the Recede moon on each client and keeps a one-instance static handle to itself. Start
 * adds a second HUD clock and gives every player script a RecedePlayer with visibility settings.
 * Update then drives that clock's visibility and fires a one-time enemy pre-spawn across all hours
 * of the day. Each RecedeEnemy found two seconds later gets an existence time, and ClientRpcs push
 * that time, forced item drops and battery charges to all clients. Ctrl+D opens a debug window of
 * time readouts and controls, and OnDestroy removes the HUD entry, the added components and the
 * debug textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using NotezyLib;
using Unity.Netcode;
using UnityEngine;

using UnityEngine.UI; 
using TMPro;
using System.Linq;

namespace RecedeMod
{
    /// <summary>
    /// A NetworkBehaviour, so its ClientRpc and ServerRpc methods can be called over Netcode from
    /// whichever copy of the controller is running.
    /// </summary>
    public class RecedeMoonController : NetworkBehaviour
    {
        [Header("Recede Moon Settings")]
        public RecedePlayer LocalPlayer = null!;
        /// <summary>
        /// Found with FindObjectOfType in Start. Only the server's debug toggle writes to its
        /// Disabled network value.
        /// </summary>
        public RecedeTimeMachine timeMachine = null!;
        /// <summary>
        /// Gets one entry per player script in Start. OnDestroy walks it to remove the components
        /// that Start added.
        /// </summary>
        public List<RecedePlayer> AllRecedePlayers = new List<RecedePlayer>();

        [Header("Recede Moon HUD Elements")]
        public HUDElement Clock2 = null!;
        public GameObject Clock2Instance = null!;
        public Animator Clock2Animator = null!;
        public TMP_Text clockNumber2 = null!;
        public Image clockIcon2 = null!;

        /// <summary>
        /// Update shows the second clock only while this flag and the quota animator's "visible"
        /// bool are both true.
        /// </summary>
        public bool clock2Enabled = false;

        /// <summary>
        /// One-shot latch: once it is set, Update no longer calls PrespawnEnemies.
        /// </summary>
        public bool preSpawnedAllEnemies = false;

        public Animator TransitionAnim = null!;

        /// <summary>
        /// Copy of RoundManager.begunSpawningEnemies taken in Start. If spawning was already
        /// flagged when this controller loaded, Update waits for the flag to drop before a later
        /// rise can start the pre-spawn.
        /// </summary>
        bool begunSpawningEnemiesAtStart = false;

        #region Debug Settings

        [Header("Debug Settings")]
        private bool showDebugMenu = false;
        /// <summary>
        /// Starting position and size of the debug window. GUI.Window returns the dragged rect,
        /// which is stored back here each time it is drawn.
        /// </summary>
        private Rect debugWindowRect = new Rect(20, 20, 350, 400);
        private Vector2 scrollPosition;
        private GUIStyle headerStyle = null!;
        private GUIStyle errorStyle = null!;
        private GUIStyle textInputStyle = null!;
        private GUIStyle toggleStyle = null!;
        private Texture2D toggleOnTexture = null!;
        private Texture2D toggleOffTexture = null!;
        /// <summary>
        /// The styles copy GUI.skin, which Unity only allows to be read inside OnGUI, so they are
        /// built lazily there rather than in Start.
        /// </summary>
        private bool stylesInitialized = false;

        /// <summary>
        /// Raw text from the offset field, parsed again on every draw.
        /// </summary>
        private string timeOffsetInput = "0";
        /// <summary>
        /// Static and off by default; while it is false, OnGUI returns at once and no debug UI or
        /// style textures are ever created.
        /// </summary>
        public static bool debugMode = false;

        /// <summary>
        /// Server-side copy of the debug toggle, pushed into the time machine's network variable
        /// each time the window is drawn.
        /// </summary>
        bool disableTimeMachine = false;

        #endregion

        public static RecedeMoonController Instance { get; private set; } = null!;

        /// <summary>
        /// The first controller to wake claims Instance. Any later one destroys its whole
        /// GameObject, so only one controller stays live.
        /// </summary>
        public void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Needs HUDManager, StartOfRound and RoundManager singletons to exist, plus the asset
        /// bundle and a TransitionAnim assigned beforehand.
        /// </summary>
        public void Start()
        {
            // Load and instantiate
            GameObject RealProfitQuota = RecedeMod.assetBundle.LoadAsset<GameObject>("Assets/LethalCompany/Mods/RecedeMod/Prefabs/RecedeRealProfitQuota.prefab");
            // Parented under the HUD container so the clock sits alongside the game's own HUD.
            Clock2Instance = Instantiate(RealProfitQuota, HUDManager.Instance.HUDContainer.transform);
            Clock2Instance.name = "RecedeClock";
            Clock2Animator = Clock2Instance.GetComponentInChildren<Animator>()!;

            // Both child paths must exist in the prefab. If Find returns null, the .gameObject
            // access throws before GetComponent is reached.
            clockNumber2 = Clock2Instance.transform.Find("Container/Box/TimeNumber")!.gameObject.GetComponent<TMP_Text>(); 
            clockIcon2 = Clock2Instance.transform.Find("Container/Box/Image")!.gameObject.GetComponent<Image>();
            // Create HUDElement reference
            Clock2 = new HUDElement();
            // Update writes targetAlpha on this element. Adding it to HUDElements lets HUDManager
            // handle it like the built-in HUD pieces, and OnDestroy takes it back out.
            Clock2.canvasGroup = Clock2Instance.GetComponent<CanvasGroup>();

            // Add to HUD elements
            HUDManager.Instance.HUDElements = HUDManager.Instance.HUDElements.AddToArray(Clock2);

            RecedeMod.LogInfo($"RecedeMod: Added second clock to HUD");

            // Every player slot gets components, including slots with no one connected, so
            // index-based player lookups line up with AllRecedePlayers.
            foreach(PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                RecedePlayer RPlayer = player.gameObject.AddComponent<RecedePlayer>()!;
                RPlayer.playerController = player;
                RPlayer.visibility = player.gameObject.AddComponent<RecedeVisibilty>()!;

                GameObject PModel = player.transform.Find("ScavengerModel").gameObject;

                if(PModel != null)
                    RPlayer.visibility.GameObjects.Add(new RecedeVisGameObject(PModel, gameObject.activeSelf));
                else
                    RecedeMod.LogError($"RecedeMod: Could not find ScavengerModel on player {player.playerUsername}");

                // Players shown as echoes get this material swapped in rather than being switched
                // off.
                RPlayer.visibility.HiddenMaterial = RecedeMod.assetBundle.LoadAsset<Material>("Assets/LethalCompany/Mods/RecedeMod/Materials/BaseEchoMaterial.mat");
                RPlayer.visibility.HideMethod = RecedeHideMethod.ChangeMaterial;
                
                if(StartOfRound.Instance.localPlayerController == player)
                {
                    LocalPlayer = RPlayer;
                }

                AllRecedePlayers.Add(RPlayer);
            }

            timeMachine = FindObjectOfType<RecedeTimeMachine>();

            // Parented to the local camera one unit ahead with zero rotation, so the transition
            // animation always plays in front of the view.
            TransitionAnim.transform.SetParent(StartOfRound.Instance.localPlayerController.gameplayCamera.transform);
            TransitionAnim.transform.localPosition = new Vector3(0, 0, 1);
            TransitionAnim.transform.localRotation = Quaternion.Euler(0, 0, 0);

            // Example: if the flag is false here, the first frame it turns true starts the
            // pre-spawn. If it is true here, Update first clears the snapshot when the flag goes
            // false, and the next rise starts it.
            begunSpawningEnemiesAtStart = RoundManager.Instance.begunSpawningEnemies;

            // Removed again in OnDestroy so a destroyed controller does not keep receiving
            // new-round calls.
            StartOfRound.Instance.StartNewRoundEvent.AddListener(OnNewRoundStarted);
        }

        void OnNewRoundStarted()
        {
            StartCoroutine(DelayedTip());
        }

        /// <summary>
        /// Waits one second, then shows the welcome tip only on the first visit. The visited flag
        /// is set either way, so later rounds skip the tip.
        /// </summary>
        IEnumerator DelayedTip()
        {
            yield return new WaitForSeconds(1f);
            if(!RecedeMod.VistedRecede)
            {
                HUDManager.Instance.DisplayTip("Welcome to Recede!", "Entities that appear as echo ghosts won't be able to interact with you", false, false, "LC_Tip1");
            }
            RecedeMod.VistedRecede = true;
        }
        
        void Update()
        {
            // Follows the main quota display's visibility, gated by clock2Enabled.
            Clock2Animator.SetBool("visible", HUDManager.Instance.quotaAnimator.GetBool("visible") && clock2Enabled);
            // The second clock is fully transparent in the Present timeline. In any other timeline
            // it copies the main clock's current target alpha.
            Clock2.targetAlpha = LocalPlayer.CurrentTimeline == RecedeTimeline.Present ? 0 : HUDManager.Instance.Clock.targetAlpha;

            if(begunSpawningEnemiesAtStart && !RoundManager.Instance.begunSpawningEnemies)
            {
                begunSpawningEnemiesAtStart = false;
            }

            if(!begunSpawningEnemiesAtStart && !preSpawnedAllEnemies && RoundManager.Instance.begunSpawningEnemies)
            {
                PrespawnEnemies();
                preSpawnedAllEnemies = true;
            }
        }

        /// <summary>
        /// Fakes the whole day in one call. On each pass it moves currentHour forward one spawn
        /// batch, runs both outside spawn routines, spawns from every occupied vent, then plots
        /// inside spawns for the next hour. Example: with 7 hours and a batch step of 1,
        /// currentHour runs from h+1 to h+7 and is then put back to h. Vent spawning comes before
        /// plotting in each pass, so nothing marked by the last plot is spawned by this loop.
        /// </summary>
        public void PrespawnEnemies()
        {
            var Roundman = RoundManager.Instance;
            RecedeMod.LogMessage("RecedeMod: Pre-spawning enemies...");
            int oldCurrenthour = Roundman.currentHour;

            //Spawn future hours
            for (int j = 0; j < TimeOfDay.Instance.numberOfHours; j++)
            {
                Roundman.currentHour += Roundman.hourTimeBetweenEnemySpawnBatches;
                Roundman.SpawnDaytimeEnemiesOutside();
                Roundman.SpawnEnemiesOutside();
                for (int i = 0; i < Roundman.allEnemyVents.Length; i++)
                {
                    if (Roundman.allEnemyVents[i].occupied)
                    {
                        RecedeMod.LogInfo("Found enemy vent which has its time up: " + Roundman.allEnemyVents[i].gameObject.name + ". Spawning " + Roundman.allEnemyVents[i].enemyType.enemyName + " from vent.");
                        Roundman.SpawnEnemyFromVent(Roundman.allEnemyVents[i]);
                    }
                }
                if (Roundman.allEnemyVents.Length != 0 && !Roundman.cannotSpawnMoreInsideEnemies)
                {
                    // Forces at least one enemy per hour only when minEnemiesToSpawn is still 0
                    // and the deadline is two days or less. It also needs one of three things:
                    // scrap value above 80% of quota after 30% of the day, found scrap above 65%
                    // of the level's total, or a streak of five or more survived days.
                    if (StartOfRound.Instance.connectedPlayersAmount + 1 > 0 && TimeOfDay.Instance.daysUntilDeadline <= 2 && (Roundman.valueOfFoundScrapItems / TimeOfDay.Instance.profitQuota > 0.8f && TimeOfDay.Instance.normalizedTimeOfDay > 0.3f || Roundman.valueOfFoundScrapItems / Roundman.totalScrapValueInLevel > 0.65f || StartOfRound.Instance.daysPlayersSurvivedInARow >= 5) && Roundman.minEnemiesToSpawn == 0)
                    {
                        RecedeMod.LogInfo("Min enemy spawn chance per hour set to 1!!!");
                        Roundman.minEnemiesToSpawn = 1;
                    }
                    Roundman.PlotOutEnemiesForNextHour();
                }
                else 
                {
                    RecedeMod.LogInfo($"Could not spawn more enemies; vents #: {Roundman.allEnemyVents.Length}. CannotSpawnMoreInsideEnemies: {Roundman.cannotSpawnMoreInsideEnemies}");
                }
            }
            // Restoring the hour keeps the real spawn schedule from starting at the end of the
            // faked day.
            Roundman.currentHour = oldCurrenthour;

            // The existence pass runs as a coroutine, so PrespawnEnemies returns right after the
            // loop.
            StartCoroutine(WaitSetExistanceForAllEnemies());
        }

        /// <summary>
        /// Starts two seconds after the pre-spawn and handles one enemy per frame. It only covers
        /// RecedeEnemy components that exist at that moment, so enemies spawned later need their
        /// own call to AssignRecedeEnemyToExistance.
        /// </summary>
        public IEnumerator WaitSetExistanceForAllEnemies()
        {
            yield return new WaitForSeconds(2f);

            RecedeMod.LogMessage("RecedeMod: Setting existance times for all enemies...");
            foreach (RecedeEnemy recedeEnemy in FindObjectsOfType<RecedeEnemy>())
            {
                AssignRecedeEnemyToExistance(recedeEnemy);
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Random.value lies between 0 and 1, so the clamp pins low rolls to 0.15 and high rolls to
        /// 0.9. Example: 0.05 becomes 0.15, and 0.5 stays 0.5. After 120 true seconds of the day,
        /// unless forceRandom is set, the enemy uses the current true normalized time instead.
        /// </summary>
        public void AssignRecedeEnemyToExistance(RecedeEnemy recedeEnemy, bool forceRandom = false)
        {
            float TrueTime = Mathf.Clamp(UnityEngine.Random.value, 0.15f, 0.9f);

            if(RecedeTimeOfDay.Instance.trueCurrentDayTime > 120 && !forceRandom)
            {
                TrueTime = RecedeTimeOfDay.Instance.trueNormalizedTimeOfDay;
            }

            SyncEnemyExistanceClientRpc(recedeEnemy.ai.NetworkObject, TrueTime);
        }

        /// <summary>
        /// Syncs the existance time of an enemy to all clients.
        /// </summary>
        [ClientRpc]
        public void SyncEnemyExistanceClientRpc(NetworkObjectReference enemyNetworkObject, float normalizedExistanceTime)
        {
            // Sets the time on both the enemy and its visibility component, so the two always hold
            // the same value after a sync.
            if (enemyNetworkObject.TryGet(out NetworkObject networkObject) && networkObject.TryGetComponent<RecedeEnemy>(out var recedeEnemy))
            {
                recedeEnemy.NormalizedExistanceTime = normalizedExistanceTime;
                recedeEnemy.visibility.NormalizedExistanceTime = normalizedExistanceTime;

                RecedeMod.LogInfo($"RecedeEnemy {recedeEnemy.ai.name} synced with NormalizedExistanceTime: {normalizedExistanceTime}");
            }
            else
            {
                RecedeMod.LogError("Failed to sync RecedeEnemy: NetworkObjectReference is invalid or does not contain a RecedeEnemy component.");
            }
        }

        /// <summary>
        /// Runs on every client, and each one takes the item in the given slot out of that player's
        /// hands locally. Only the owning client also discards the item for real, updates its HUD
        /// and sends the battery charge to the others.
        /// </summary>
        [ClientRpc]
        public void DropSpesficItemOnplayerClientRpc(ulong PlayerID, int SlotIndex)
        {

            // Returns silently when no player matches the client id.
            var Player = NotezyLib.Utils.PlayerUtils.GetPlayerByClientId(PlayerID);

            if(Player == null)
            {
                return;
            }

            GrabbableObject? gScript = Player.ItemSlots[SlotIndex];

            if(gScript == null)
            {
                RecedeMod.LogWarning($"Player {Player.playerUsername} does not have an item in slot {SlotIndex} to drop.");
                return;
            }

            gScript.parentObject = null;
            gScript.heldByPlayerOnServer = false;
            gScript.EnablePhysics(true);
            gScript.EnableItemMeshes(true);
            gScript.transform.localScale = gScript.originalScale;
            gScript.isHeld = false;
            gScript.isPocketed = false;

            Debug.Log(string.Format("Drop spsefic held item A {0}; item parent: {1}; {2}; {3}", gScript.startFallingPosition, gScript.transform.parent, gScript.transform.parent.InverseTransformPoint(gScript.transform.position), gScript.transform.position));
            Debug.DrawRay(gScript.transform.position, Vector3.up, Color.red, 25f);

            // Stored in the parent's local space and set before FallToGround, which starts the
            // fall from this point.
            gScript.startFallingPosition = gScript.transform.parent.InverseTransformPoint(gScript.transform.position);
            gScript.FallToGround(true, false);
            // A random start time between -0.3 and 0.05 seconds staggers the falls of several
            // dropped items.
            gScript.fallTime = UnityEngine.Random.Range(-0.3f, 0.05f);

            if(Player.IsOwner)
            {
                gScript.DiscardItem();

                // Charge goes over the network as a whole percent and is truncated. Example: a
                // charge of 0.756 becomes 75, and clients restore it as 0.75.
                SyncBatteryForItemServerRpc((int)(gScript.insertedBattery.charge * 100), gScript.NetworkObject);
            } 
            else
            {
                // Non-owners run DiscardItem only for items whose properties ask for a synced
                // discard. Otherwise they just clear the holder.
                if(!gScript.itemProperties.syncDiscardFunction)
                    gScript.playerHeldBy = null;
                else
                    gScript.DiscardItem();
            }

            // Only the owner's HUD shows this player's item slots, so only the owner clears the
            // icon and control tips.
            if(Player.IsOwner)
            {
                if(Player.currentlyHeldObjectServer == gScript)
                    HUDManager.Instance.holdingTwoHandedItem.enabled = false;
                HUDManager.Instance.itemSlotIcons[SlotIndex].enabled = false;
                HUDManager.Instance.ClearControlTips();
            }

            Player.ItemSlots[SlotIndex] = null;

            // The body animation and hold flags are reset only when the dropped item was the one
            // in hand; a pocketed item just leaves its slot.
            if(Player.currentlyHeldObjectServer == gScript)
            {
                Player.isHoldingObject = false;
                if (Player.currentlyHeldObjectServer != null)
                {
                    Player.SetSpecialGrabAnimationBool(false, Player.currentlyHeldObjectServer);
                }
                Player.playerBodyAnimator.SetBool("cancelHolding", true);
                Player.playerBodyAnimator.SetTrigger("Throw");
                Player.activatingItem = false;
                Player.twoHanded = false;
                Player.currentlyHeldObjectServer = null;
            }

            // Removes the item's weight above the base of 1, clamped to the range 1 to 10.
            // Example: carryWeight 1.5 with an item weight of 1.2 becomes 1.3.
            Player.carryWeight = Mathf.Clamp(Player.carryWeight - (gScript.itemProperties.weight - 1f), 1f, 10f);
        }

        /// <summary>
        /// RequireOwnership is false, so any client can call this. The server relays the charge to
        /// every client.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void SyncBatteryForItemServerRpc(int charge, NetworkObjectReference itemNetworkObject)
        {
            SyncBatteryForItemClientRpc(charge, itemNetworkObject);
        }

        /// <summary>
        /// Items with no inserted battery are left unchanged and a warning is logged.
        /// </summary>
        [ClientRpc]
        public void SyncBatteryForItemClientRpc(int charge, NetworkObjectReference itemNetworkObject)
        {
            if (itemNetworkObject.TryGet(out NetworkObject networkObject) && networkObject.TryGetComponent<GrabbableObject>(out GrabbableObject item))
            {
                if (item.insertedBattery != null)
                {
                    float chargeFloat = charge / 100f;
                    // The battery is replaced, not edited. A charge of 0 or less marks the new
                    // battery as empty; for example, 0 gives an empty battery with charge 0.
                    item.insertedBattery = new Battery(chargeFloat <= 0f, chargeFloat);
                    item.ChargeBatteries();

                    RecedeMod.LogInfo($"Synced battery charge for item {item.gameObject.name} to {charge}%");
                }
                else
                {
                    RecedeMod.LogWarning($"Item {item.gameObject.name} does not have an inserted battery to sync.");
                }
            }
            else
            {
                RecedeMod.LogError("Failed to sync battery: NetworkObjectReference is invalid or does not contain a GrabbableObject component.");
            }
        }

        /// <summary>
        /// Returns early if Start has not built the clock yet. The text comes from RecedeTimeOfDay
        /// with the same normalized time and hour count the caller passes in.
        /// </summary>
        public void SetClock2(float timeNormalized, float numberOfHours)
        {
            if (Clock2Instance == null || clockNumber2 == null)
            {
                return;
            }

            // Use the custom time calculation from RecedeTimeOfDay
            clockNumber2.text = RecedeTimeOfDay.Instance.GetFormmatedTime(timeNormalized, numberOfHours, false);
        }

        public void SetClockIcon2(DayMode dayMode)
        {
            // Uses the DayMode value as an index into HUDManager.clockIcons, so the enum order
            // must match that array.
            clockIcon2.sprite = HUDManager.Instance.clockIcons[(int)dayMode];
        }

        /// <summary>
        /// Undoes what Start added. It removes the listener, the HUD element and clock object, and
        /// the Recede components on players and on every enemy still in the scene.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            StartOfRound.Instance.StartNewRoundEvent.RemoveListener(OnNewRoundStarted);

            // Cleanup HUD element when unloaded
            if (Clock2Instance != null)
            {
                HUDManager.Instance.HUDElements = HUDManager.Instance.HUDElements.RemoveFromArray(Clock2);
                Destroy(Clock2Instance);
                RecedeMod.LogInfo($"RecedeMod: Removed second clock from HUD");
            }

            foreach(RecedePlayer recedePlayer in AllRecedePlayers)
            {
                if(recedePlayer != null)
                {
                    Destroy(recedePlayer.visibility);
                    Destroy(recedePlayer);
                }
            }

            foreach(RecedeEnemy recedeEnemy in FindObjectsOfType<RecedeEnemy>())
            {
                Destroy(recedeEnemy.visibility);
                Destroy(recedeEnemy);
            }

            // TransitionAnim was moved under the player camera in Start, so destroying this object
            // would not take it along; it is destroyed here directly.
            Destroy(TransitionAnim.gameObject);

            // These textures exist only if the debug window was opened at least once, hence the
            // null checks.
            if (toggleOnTexture != null)
            {
                Destroy(toggleOnTexture);
            }
            if (toggleOffTexture != null)
            {
                Destroy(toggleOffTexture);
            }

        }

        /// <summary>
        /// Unity can call OnGUI several times per frame for different events, so the window and the
        /// key check below run once per event.
        /// </summary>
        public void OnGUI()
        {
            if (!debugMode)
                return;

            if (showDebugMenu)
            {
                // The window uses id 0, and its returned rect keeps any drag made by the user.
                if (!stylesInitialized)
                {
                    InitializeStyles();
                    stylesInitialized = true;
                }

                // Draw the debug window
                debugWindowRect = GUI.Window(
                    0, 
                    debugWindowRect,
                    new GUI.WindowFunction(DrawDebugWindow),
                    $"Recede Moon Debug Menu"
                );
            }

            // Toggle debug menu with Ctrl + D
            if (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.D && Event.current.control)
            {
                // Only the KeyDown event for D with Ctrl held matches, so each press toggles the
                // window once even though OnGUI runs many times.
                showDebugMenu = !showDebugMenu;
            }
        }

        /// <summary>
        /// Called once from OnGUI. It builds the label, error, text field and toggle styles and
        /// creates two 1x1 textures that OnDestroy frees.
        /// </summary>
        private void InitializeStyles()
        {
            headerStyle = new GUIStyle(GUI.skin.label)
            {
                fontStyle = FontStyle.Bold
            };

            errorStyle = new GUIStyle(GUI.skin.label)
            {
                normal =
                {
                    textColor = Color.red
                }
            };

            // Customize text input style
            textInputStyle = new GUIStyle(GUI.skin.textField);
            textInputStyle.fontSize = 14; // Set font size larger than default
            textInputStyle.padding = new RectOffset(5, 5, 5, 5); // Add padding
            textInputStyle.margin = new RectOffset(5, 5, 5, 5); // Add margin
            textInputStyle.alignment = TextAnchor.MiddleLeft; // Align text to the left
            textInputStyle.wordWrap = false; // Disable word wrap
            textInputStyle.fixedHeight = 30; // Set a taller height than default
            textInputStyle.stretchWidth = true; // Ensure it stretches to contain longer text
            textInputStyle.stretchHeight = false;

            // Set text color for all states
            textInputStyle.normal.background = Texture2D.whiteTexture; // Background fallback
            textInputStyle.normal.textColor = Color.white; // Text color when unfocused
            textInputStyle.focused.background = Texture2D.whiteTexture; // Background fallback
            textInputStyle.focused.textColor = Color.white; // Text color when focused
            textInputStyle.hover.background = Texture2D.whiteTexture; // Background fallback
            textInputStyle.hover.textColor = Color.white; // Text color when hovered
            textInputStyle.active.background = Texture2D.whiteTexture; // Background fallback
            textInputStyle.active.textColor = Color.white; // Text color when actively typing

            textInputStyle.border = new RectOffset(5, 5, 5, 5); // Add a border around the text field
            textInputStyle.contentOffset = new Vector2(0, 0); // Adjust text content offset
            textInputStyle.clipping = TextClipping.Overflow; // Let text overflow the field

            // Customize toggle style
            toggleStyle = new GUIStyle(GUI.skin.toggle);
            toggleStyle.fontSize = 14;
            toggleStyle.padding = new RectOffset(5, 5, 5, 5);
            toggleStyle.margin = new RectOffset(5, 5, 5, 5);
            toggleStyle.alignment = TextAnchor.MiddleLeft;
            toggleStyle.wordWrap = false;
            toggleStyle.fixedHeight = 30;
            toggleStyle.stretchWidth = true;
            toggleStyle.stretchHeight = false;

            // Both backgrounds are single pixels that the style stretches to fill. The off-state
            // texture is used for the plain states and the on-state one for the checked states.
            toggleOffTexture = new Texture2D(1, 1);
            toggleOffTexture.SetPixel(0, 0, new Color(0.35f, 0.35f, 0.35f, 1)); // Soft gray
            toggleOffTexture.Apply();

            // Create a red pixel texture for the on-state
            toggleOnTexture = new Texture2D(1, 1);
            toggleOnTexture.SetPixel(0, 0, Color.red);
            toggleOnTexture.Apply();

            // Assign the pixel texture as the background
            toggleStyle.normal.background = toggleOffTexture;
            toggleStyle.normal.textColor = Color.white;

            toggleStyle.onNormal.background = toggleOnTexture;
            toggleStyle.onNormal.textColor = Color.black;

            toggleStyle.focused.background = toggleOffTexture;
            toggleStyle.focused.textColor = Color.white;

            toggleStyle.onFocused.background = toggleOnTexture;
            toggleStyle.onFocused.textColor = Color.black;

            toggleStyle.hover.background = toggleOffTexture;
            toggleStyle.hover.textColor = Color.white;

            toggleStyle.onHover.background = toggleOnTexture;
            toggleStyle.onHover.textColor = Color.black;

            toggleStyle.active.background = toggleOffTexture;
            toggleStyle.active.textColor = Color.white;

            toggleStyle.onActive.background = toggleOnTexture;
            toggleStyle.onActive.textColor = Color.black;

            toggleStyle.border = new RectOffset(5, 5, 5, 5);
            toggleStyle.contentOffset = new Vector2(0, 0);
            toggleStyle.clipping = TextClipping.Overflow;
        }

        /// <summary>
        /// Unchecking the first toggle hides the window from the next OnGUI pass, the same as
        /// pressing Ctrl+D.
        /// </summary>
        private void DrawDebugWindow(int windowID)
        {
            GUI.backgroundColor = new Color(0.2f, 0.2f, 0.2f, 0.9f);

            scrollPosition = GUILayout.BeginScrollView(scrollPosition);

            GUILayout.BeginHorizontal();
            GUILayout.Label("Show Debug Menu (Ctrl+D):", GUILayout.Width(160));
            showDebugMenu = GUILayout.Toggle(showDebugMenu, "");
            GUILayout.EndHorizontal();

            GUILayout.Space(10);

            // Time Information
            GUILayout.Label("Time Information", headerStyle);

            GUILayout.Label($"Current N Time: {TimeOfDay.Instance.normalizedTimeOfDay:F4}");
            GUILayout.Label($"Current D Time: {TimeOfDay.Instance.currentDayTime}");
            GUILayout.Label($"Current Clock: " + HUDManager.Instance.clockNumber.text.Replace("\n", " "));
            GUILayout.Label($"True N Time: {RecedeTimeOfDay.Instance.trueNormalizedTimeOfDay:F4}");
            GUILayout.Label($"True D Time: {RecedeTimeOfDay.Instance.trueCurrentDayTime}");
            GUILayout.Label($"True Clock: " + clockNumber2.text.Replace("\n", " "));
            GUILayout.Label($"Timeline: {LocalPlayer.CurrentTimeline}");

            GUILayout.Space(10);

            // Time Controls
            GUILayout.Label("Time Controls", headerStyle);

            GUILayout.Label("Time Travel Offset (seconds):", GUILayout.Width(200));
            timeOffsetInput = GUILayout.TextField(timeOffsetInput, textInputStyle, GUILayout.Width(200));
            // float.TryParse leaves offset at 0 on bad input. The error label shows, but the
            // button still works and would travel by 0 seconds.
            if (!float.TryParse(timeOffsetInput, out var offset))
            {
                GUILayout.Label("Invalid input. Please enter a valid number.", errorStyle);
            }
            // The button label previews the target time. Example: a true time of 300, an offset of
            // -60 and a totalTime of 900 give 240/900, about 0.267 of the day.
            if (GUILayout.Button($"Time Travel {RecedeTimeOfDay.Instance.GetFormmatedTime((RecedeTimeOfDay.Instance.trueCurrentDayTime + offset) / TimeOfDay.Instance.totalTime, TimeOfDay.Instance.numberOfHours, false)}", GUILayout.Width(200)))
            {
                RecedeTimeOfDay.Instance.TimeTravel(offset);
            }

            // Only the server sees the toggle. Its value is written to the network variable on
            // every draw, not just when it changes.
            if(IsServer)
            {
                disableTimeMachine = GUILayout.Toggle(disableTimeMachine, "Disable Time Machine", toggleStyle);
                timeMachine.Disabled.Value = disableTimeMachine;
            }

            GUILayout.EndScrollView();
            // With no rect given, the whole window becomes a drag area. Controls drawn before it
            // get mouse events first, so the window still works.
            GUI.DragWindow();
        }
    }
}
