// Stand-in for LethalMin, the Pikmin mod: what LethalMinExtras calls, with plain behaviour. Pikmin types and
// their registry; PikminManager spawning a Pikmin of a type; a Pikmin that walks to a point, grows, plays sounds
// and animations, latches on and hits, goes idle, yays, and while idle asks the registered idle-task finders for
// a task and runs it until TaskEnd; latch triggers; sprouts; item settings; config items. Not LethalMin.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using LethalMin.Others;
using LethalMin.Pikmin;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace LethalMin
{
    [BepInPlugin("GaltaVex.LethalMin", "LethalMin", "1.0.0")]
    public class LethalMin : BaseUnityPlugin
    {
        public static Dictionary<int, PikminType> RegisteredPikminTypes { get; } = new();
        public static GameObject PikminPrefab { get; private set; }
        public static GameObject SproutPrefab { get; private set; }
        public static ConfigItem<CfgPikminGeneration> PikminSoundGeneration { get; private set; }

        private void Awake()
        {
            RegisteredPikminTypes.Clear();
            PikminTaskRegistry.IdleTaskFinders.Clear();
            PikminSoundGeneration = new ConfigItem<CfgPikminGeneration>("Pikmin", "Pikmin Sound Generation", CfgPikminGeneration.Default, "Which games' Pikmin voices to use.");
            PikminPrefab = World.BuildAsset(BuildPikminPrefab);
            SproutPrefab = World.BuildAsset(() => new GameObject("Sprout", typeof(NetworkObject), typeof(Sprout)));
            Logger.LogInfo("LethalMin has loaded!");
        }

        static GameObject BuildPikminPrefab()
        {
            var root = new GameObject("Pikmin", typeof(NetworkObject), typeof(NavMeshAgent), typeof(Animator), typeof(Rigidbody));
            var ai = root.AddComponent<PikminAI>();
            ai.agent = root.GetComponent<NavMeshAgent>();
            ai.animator = root.GetComponent<Animator>();
            ai.animController = root.AddComponent<PikminAnimatorController>();
            ai.animController.AnimPack = new PikminAnimationPack { EditorDrinkAnim = new AnimationClip { name = "Drink" } };
            var voice = new GameObject("Voice", typeof(AudioSource));
            voice.transform.SetParent(root.transform, false);
            ai.creatureVoice = voice.GetComponent<AudioSource>();
            var collision = new GameObject("Collision", typeof(SphereCollider));
            collision.transform.SetParent(root.transform, false);
            collision.AddComponent<PikminCollisionDetect>().mainPikmin = ai;
            return root;
        }

        public static void RegisterPikminType(PikminType type)
        {
            type.PikminTypeID = RegisteredPikminTypes.Count;
            RegisteredPikminTypes[type.PikminTypeID] = type;
        }

        public static PikminType GetPikminTypeByID(int id) => RegisteredPikminTypes.TryGetValue(id, out var type) ? type : null;

        public static bool IsDependencyLoaded(string guid) => Chainloader.PluginInfos.ContainsKey(guid);
    }

    public enum ConfigItemAuthority { Local, Host, ServerOnly }
    public enum CfgPikminGeneration { Default, Pikmin1, Pikmin2, Pikmin3, Pikmin4 }

    /// <summary>A setting with its default as its value.</summary>
    public class ConfigItem<T>
    {
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public T DefaultValue { get; }
        public T InternalValue { get; set; }
        public ConfigItemAuthority Authority { get; }

        public ConfigItem(string section, string key, T defaultValue, string description, bool needsRestart = false, ConfigItemAuthority authority = ConfigItemAuthority.Local, string settings = "")
        {
            Section = section;
            Key = key;
            DefaultValue = InternalValue = defaultValue;
            Description = description;
            Authority = authority;
        }

        public static implicit operator T(ConfigItem<T> item) => item.InternalValue;
    }

    public class OnionType : ScriptableObject { }

    public class PikminType : ScriptableObject
    {
        public int PikminTypeID;
        public string PikminName = "";
        public Color PikminPrimaryColor = Color.white;
        public int SpawnAfterDay;
        public float ItemDetectionRange = 10f;
        public float AttackInterval = 1f;
        public bool CanBeUsedForPellets = true;
        public OnionType TargetOnion;
        public PikminSoundPack SoundPack = new();

        /// <summary>The type's one sound pack serves every generation here.</summary>
        public PikminSoundPack GetSoundPackByGeneration(PikminGeneration generation) => SoundPack;
    }

    public enum Pintent { Idle, Attack, Carry, Thrown, Dead }

    [Serializable]
    public class PikminSpawnProps
    {
        public string SpawnAnimation = "";
        public string SpawnSound = "";
        public float OverrideVolume = -1f;
        public float SpawnSoundDelay;
        public bool AddToSpawnCount;
    }

    public class PikminManager : NetworkBehaviour
    {
        public static PikminManager instance;
        public List<NetworkObject> ExtrasSpawnedObjects = new();

        void Awake() => instance = this;

        public PikminAI SpawnPikminOnServer(PikminType type, Vector3 position, Quaternion rotation, PikminSpawnProps props)
        {
            var pikmin = Instantiate(LethalMin.PikminPrefab, position, rotation).GetComponent<PikminAI>();
            pikmin.pikminType = type;
            pikmin.NetworkObject.Spawn();
            if (props.SpawnAnimation.Length > 0) pikmin.animator.Play(props.SpawnAnimation);
            if (props.SpawnSound == "Born") pikmin.PlayAudioOnLocalClient(PikminSoundPackSounds.Born);
            return pikmin;
        }
    }

    /// <summary>A Pikmin: walks where it is sent, stays on what it latched onto and hits it, and while idle runs
    /// the idle task a registered finder gives it, at an interval.</summary>
    public class PikminAI : NetworkBehaviour
    {
        public const float TaskInterval = 0.2f;
        public PikminType pikminType;
        public NavMeshAgent agent;
        public Animator animator;
        public PikminAnimatorController animController;
        public AudioSource creatureVoice;
        public Pintent CurrentIntention = Pintent.Idle;
        public int CurrentGrowthStage;
        public int MaxGrowthStage = 2;
        public PikminTask CurrentTask;
        public PikminLatchTrigger LatchedOn;
        public int DestroyCount;
        float taskTimer, hitTimer;

        void Update()
        {
            if (LatchedOn != null)
            {
                transform.position = LatchedOn.transform.position;
                if ((hitTimer -= Time.deltaTime) <= 0f)
                {
                    hitTimer = pikminType.AttackInterval;
                    LatchedOn.OnPikminHit.Invoke(this);
                }
                return;
            }
            if (agent.hasPath)
            {
                transform.position = Vector3.MoveTowards(transform.position, agent.destination, agent.speed * Time.deltaTime);
                if (Vector3.Distance(transform.position, agent.destination) <= Mathf.Max(agent.stoppingDistance, 0.01f)) agent.ResetPath();
            }
            if (CurrentIntention != Pintent.Idle || (taskTimer -= Time.deltaTime) > 0f) return;
            taskTimer = TaskInterval;
            CurrentTask ??= PikminTaskRegistry.FindIdleTask(this);
            CurrentTask?.IntervaledUpdate();
        }

        public void PathToPosition(Vector3 position) => agent.SetDestination(position);
        public void PlayAnimation(AnimationClip clip, float transitionTime = 0.25f) => animator.Play(clip.name);

        public void PlayAudioOnLocalClient(PikminSoundPackSounds sound)
        {
            var clips = pikminType.SoundPack.Get(sound);
            if (clips.Length > 0) creatureVoice.PlayOneShot(clips[UnityEngine.Random.Range(0, clips.Length)]);
        }

        [ServerRpc(RequireOwnership = false)]
        public void SetGrowthServerRpc(int stage) => SetGrowthClientRpc(stage);

        [ClientRpc]
        public void SetGrowthClientRpc(int stage) => CurrentGrowthStage = stage;

        /// <summary>Latches onto a trigger, as a thrown Pikmin does when it lands on it.</summary>
        public bool LatchOnto(PikminLatchTrigger trigger)
        {
            if (!trigger.LatchActive) return false;
            SetToIdle();
            LatchedOn = trigger;
            CurrentIntention = Pintent.Attack;
            hitTimer = pikminType.AttackInterval;
            trigger.PikminOnLatch.Add(this);
            trigger.OnPikminDirectLatch.Invoke(this);
            return true;
        }

        public void SetToIdle(bool resetTask = true)
        {
            if (LatchedOn != null) LatchedOn.PikminOnLatch.Remove(this);
            LatchedOn = null;
            CurrentIntention = Pintent.Idle;
            if (resetTask) CurrentTask = null;
        }

        public void ApplyPhysics(bool enable)
        {
            var body = GetComponent<Rigidbody>();
            if (body != null) body.isKinematic = !enable;
        }

        public void DoYay(bool playSound = true, bool fromCommand = false)
        {
            animator.SetTrigger("Yay");
            PlayAudioOnLocalClient(PikminSoundPackSounds.Yay);
        }

        /// <summary>Counts a client's word that this Pikmin is gone; once every client has said so, it despawns.</summary>
        [ServerRpc(RequireOwnership = false)]
        public void IncrumentDestoryCountServerRpc()
        {
            if (++DestroyCount >= NetworkManager.ConnectedClientsIds.Count) NetworkObject.Despawn();
        }
    }

    public class PikminAnimatorController : MonoBehaviour
    {
        public PikminAnimationPack AnimPack = new();
    }

    [Serializable]
    public class PikminAnimationPack
    {
        public AnimationClip EditorDrinkAnim;
    }

    [Serializable]
    public class PikminSoundPack
    {
        public AudioClip[] HurtVoice = Array.Empty<AudioClip>();
        public AudioClip[] YayVoice = Array.Empty<AudioClip>();
        public AudioClip[] BornVoice = Array.Empty<AudioClip>();
        public AudioClip[] DrinkingVoice = Array.Empty<AudioClip>();

        public AudioClip[] Get(PikminSoundPackSounds sound) => sound switch
        {
            PikminSoundPackSounds.Hurt => HurtVoice,
            PikminSoundPackSounds.Yay => YayVoice,
            PikminSoundPackSounds.Born => BornVoice,
            _ => DrinkingVoice,
        };
    }

    /// <summary>Something Pikmin latch onto; it keeps them on it and tells of their latching and hits.</summary>
    public class PikminLatchTrigger : MonoBehaviour
    {
        public UnityEvent<PikminAI> OnPikminHit = new();
        public UnityEvent<PikminAI> OnPikminDirectLatch = new();
        public List<PikminAI> PikminOnLatch = new();
        public bool LatchActive = true;

        public void SetLatchActive(bool active) => LatchActive = active;
    }

    public class PikminItemSettings : MonoBehaviour
    {
        public bool GrabableToPikmin = true;
        public PikminType PerferedType;
    }

    public class PikminItem : NetworkBehaviour
    {
        public bool HasArrived;
        public Vector3 ArrivalPosition;

        /// <summary>Marks the item as settled at a position after a delay. The timeout, how long LethalMin waits
        /// for it to settle, plays no part here: the stand-in's items settle at once.</summary>
        public void SetAsArrived(float delay, Vector3 position, float timeout)
        {
            ArrivalPosition = position;
            StartCoroutine(Arrive(delay));
        }

        IEnumerator Arrive(float delay)
        {
            yield return new WaitForSeconds(delay);
            HasArrived = true;
        }
    }
}

namespace LethalMin.Pikmin
{
    public enum PikminGeneration { Pikmin1, Pikmin2, Pikmin3, Pikmin4 }
    public enum PikminSoundPackSounds { Hurt, Yay, Born, Drinking }

    public abstract class PikminTask
    {
        protected readonly PikminAI pikmin;
        protected Transform transform => pikmin.transform;
        public bool Ended { get; private set; }

        protected PikminTask(PikminAI pikminAssigningTo) { pikmin = pikminAssigningTo; }

        public virtual void IntervaledUpdate() { }

        public void TaskEnd(bool successful = false)
        {
            Ended = true;
            if (pikmin.CurrentTask == this) pikmin.CurrentTask = null;
            pikmin.agent.ResetPath();
        }
    }

    public static class PikminTaskRegistry
    {
        public static readonly List<Func<PikminAI, PikminTask>> IdleTaskFinders = new();
        public static void RegisterIdleTaskFinder(Func<PikminAI, PikminTask> finder) => IdleTaskFinders.Add(finder);
        public static PikminTask FindIdleTask(PikminAI pikmin) =>
            IdleTaskFinders.Select(finder => finder(pikmin)).FirstOrDefault(task => task != null);
    }
}

namespace LethalMin.Others
{
    public class PikminCollisionDetect : MonoBehaviour
    {
        public PikminAI mainPikmin;
    }

    public class Sprout : NetworkBehaviour
    {
        public PikminType pikminType;
        public bool IsPersistant;

        [ClientRpc]
        public void InitalizeClientRpc(Vector3 startPosition, Vector3 endPosition, Quaternion rotation, int typeID)
        {
            pikminType = LethalMin.GetPikminTypeByID(typeID);
            transform.position = endPosition;
            transform.rotation = rotation;
        }
    }
}

namespace LethalMin.Utils
{
    public static class PikChecks
    {
        public static bool IsPikminValidForPelletSelection(PikminType type) => type.CanBeUsedForPellets;
        public static bool DoesPikminHaveRegisteredOnion(PikminType type) => type.TargetOnion != null;
    }

    public static class PikUtils
    {
        public static PikminGeneration ConvertCfgGenerationToPikminGeneration(CfgPikminGeneration generation) =>
            generation == CfgPikminGeneration.Default ? PikminGeneration.Pikmin4 : (PikminGeneration)((int)generation - 1);
    }
}
