// Stand-in for Unity's smaller modules: Events, SceneManagement, UI, TextMeshPro, AI (navigation), Animations
// (constraints), Serialization, Physics. The world is flat ground at y = 0; nothing is simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics
    {
        /// <summary>The ground, the only thing a ray can hit here: a plane at y = 0.</summary>
        public static Collider Ground
        {
            get
            {
                if (ground == null) { ground = new GameObject("Ground").AddComponent<BoxCollider>(); Object.DontDestroyOnLoad(ground); }
                return ground;
            }
        }
        static Collider ground;

        /// <summary>
        /// Only the ground plane can be hit, and layerMask and queryTriggerInteraction are ignored,
        /// unlike Unity, which tests colliders in the scene against them.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            if (direction.y >= 0f || origin.y < 0f) return false;
            float distance = origin.y / -direction.normalized.y;
            if (distance > maxDistance) return false;
            hitInfo = new RaycastHit { point = origin + direction.normalized * distance, normal = Vector3.up, distance = distance, collider = Ground };
            return true;
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { foreach (var l in listeners.ToList()) l(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }
    }

    public class AsyncOperation : YieldInstruction { public bool isDone => true; }

    /// <summary>Loads scenes by name and raises the scene events. A scene's content is not held here: the host
    /// part creates what the scene would hold after loading it; objects made then belong to it and go when it unloads.</summary>
    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event Events.UnityAction<Scene> sceneUnloaded;
        internal static readonly Scene DontDestroyOnLoadScene = new() { name = "DontDestroyOnLoad", isLoaded = true };
        static Scene active = new() { name = "SampleSceneRelay", isLoaded = true };
        public static Scene GetActiveScene() => active;

        internal static void Reset()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            active = new Scene { name = "SampleSceneRelay", isLoaded = true };
        }

        /// <summary>
        /// The scene is switched and sceneLoaded is raised before this returns, while Unity
        /// finishes LoadScene in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var go in Roots().Where(g => g.scene.name != DontDestroyOnLoadScene.name)) Object.Destroy(go);
            active = new Scene { name = sceneName, isLoaded = true };
            sceneLoaded?.Invoke(active, mode);
        }

        /// <summary>
        /// Unloading is done at once and the returned operation is already done, unlike Unity,
        /// which unloads over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            foreach (var go in Roots().Where(g => g.scene.name == sceneName)) Object.Destroy(go);
            var scene = new Scene { name = sceneName };
            if (active.name == sceneName) active = new Scene { name = "SampleSceneRelay", isLoaded = true };
            sceneUnloaded?.Invoke(scene);
            return new AsyncOperation();
        }

        static List<GameObject> Roots() =>
            World.All.OfType<GameObject>().Where(g => !g.isAsset && g.transform.parent == null).ToList();
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color { get; set; } = Color.white; }
    public class Image : Graphic { public Sprite sprite { get; set; } }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic { public string text { get; set; } = ""; }
    public class TextMeshProUGUI : TMP_Text { }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit { public Vector3 position { get; set; } public bool hit { get; set; } }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>Every point of the flat world is on the navigation mesh.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // maxDistance and areaMask are ignored here, while Unity returns false when no mesh
            // point lies within maxDistance.
            hit = new NavMeshHit { position = sourcePosition, hit = true };
            return true;
        }
    }

    /// <summary>Holds where it is sent; whoever drives the agent moves it.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float stoppingDistance { get; set; }
        public float speed { get; set; } = 3.5f;
        public Vector3 destination { get; set; }
        public bool hasPath { get; private set; }
        public bool SetDestination(Vector3 target) { destination = target; hasPath = true; return true; }
        public void ResetPath() => hasPath = false;
        public bool Warp(Vector3 position) { transform.position = position; return true; }
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    /// <summary>While enabled, keeps its object at the sources' position (rotation) each frame.</summary>
    public abstract class Constraint : MonoBehaviour
    {
        protected readonly List<ConstraintSource> sources = new();
        public int AddSource(ConstraintSource source) { sources.Add(source); return sources.Count - 1; }
    }

    public class PositionConstraint : Constraint
    {
        /// <summary>
        /// Only the first source counts and its weight is ignored, unlike Unity, which blends all
        /// active sources by weight.
        /// </summary>
        void LateUpdate() { if (sources.Count > 0 && sources[0].sourceTransform != null) transform.position = sources[0].sourceTransform.position; }
    }

    public class RotationConstraint : Constraint
    {
        void LateUpdate() { if (sources.Count > 0 && sources[0].sourceTransform != null) transform.rotation = sources[0].sourceTransform.rotation; }
    }
}
