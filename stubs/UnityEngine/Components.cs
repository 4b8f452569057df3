// Stand-in for Unity's built-in components and assets (renderers, colliders, audio, animator, cloth, camera,
// materials, textures, meshes, clips) and its attributes. They hold their state; nothing is drawn, played or
// simulated. Art is a blank placeholder.
using System;
using System.Collections.Generic;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
[AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent : Attribute
{
    public Type m_Type0;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
}
[AttributeUsage(AttributeTargets.Method)]
public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }

public class Material : Object
{
    public Color color { get; set; } = Color.white;
    public Vector2 mainTextureOffset { get; set; }
    public Texture mainTexture { get; set; }
    readonly Dictionary<string, object> properties = new();
    public Material() { }
    /// <summary>
    /// Copies only the name, color and named properties; mainTexture and mainTextureOffset start
    /// empty, while Unity's copy constructor copies all of them.
    /// </summary>
    public Material(Material source) { name = source.name; color = source.color; properties = new(source.properties); }
    public void SetTexture(string property, Texture texture) => properties[property] = texture;
    public Texture GetTexture(string property) => properties.TryGetValue(property, out var t) ? t as Texture : null;
    public void SetColor(string property, Color value) => properties[property] = value;
    public Color GetColor(string property) => properties.TryGetValue(property, out var c) ? (Color)c : default;
}

public class Texture : Object { }
public class Texture2D : Texture
{
    readonly Color[] pixels;
    readonly int width;
    public Texture2D(int width, int height) { this.width = width; pixels = new Color[width * height]; }
    /// <summary>
    /// A 1 by 1 texture whose pixel stays at the default Color with all channels zero, whereas
    /// Unity's whiteTexture is white.
    /// </summary>
    public static Texture2D whiteTexture { get; } = new(1, 1);
    public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
    public Color GetPixel(int x, int y) => pixels[y * width + x];
    public void Apply() { }
}
public class Sprite : Object { }
/// <summary>
/// Always 0 here; in Unity it is the clip's length in seconds.
/// </summary>
public class AudioClip : Object { public float length => 0f; }
public class AnimationClip : Object { }
public class Mesh : Object { public Vector3[] vertices { get; set; } = Array.Empty<Vector3>(); }

public class AnimationCurve
{
    public readonly List<(float time, float value)> keys = new();
    public int AddKey(float time, float value) { keys.Add((time, value)); return keys.Count - 1; }
}

public class Renderer : Component
{
    public bool enabled { get; set; } = true;
    Material[] mats = Array.Empty<Material>();
    public Material[] materials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }
    public Material[] sharedMaterials { get => materials; set => materials = value; }
    public Material material
    {
        get { if (mats.Length == 0) mats = new[] { new Material { name = name } }; return mats[0]; }
        set { if (mats.Length == 0) mats = new[] { value }; else mats[0] = value; }
    }
    /// <summary>
    /// Shared and per-renderer materials are the same objects here; Unity's material and materials
    /// getters hand out per-renderer copies.
    /// </summary>
    public Material sharedMaterial { get => material; set => material = value; }
}
public class MeshRenderer : Renderer { }
public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }
public class ParticleSystemRenderer : Renderer { }
public class LineRenderer : Renderer { }
public class SpriteRenderer : Renderer
{
    public Color color { get; set; } = Color.white;
    public Sprite sprite { get; set; }
}
public class ParticleSystem : Component { }

public class Collider : Component
{
    public bool enabled { get; set; } = true;
    public bool isTrigger { get; set; }
}
public class BoxCollider : Collider { }
public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; }
public class CapsuleCollider : Collider { }
public class Rigidbody : Component
{
    public bool isKinematic { get; set; }
    public bool useGravity { get; set; } = true;
}

public class Camera : Behaviour { }

public class AudioSource : Behaviour
{
    public AudioClip clip { get; set; }
    public bool mute { get; set; }
    public float pitch { get; set; } = 1f;
    public float volume { get; set; } = 1f;
    public bool isPlaying { get; private set; }
    /// <summary>Stand-in: every clip it was asked to play, in order, for the host part to read.</summary>
    public List<AudioClip> PlayedClips { get; } = new();
    /// <summary>
    /// isPlaying stays true until Stop since nothing plays; in Unity it turns false when the clip
    /// ends.
    /// </summary>
    public void Play() { isPlaying = true; PlayedClips.Add(clip); }
    public void Stop() => isPlaying = false;
    public void PlayOneShot(AudioClip clip) => PlayedClips.Add(clip);
    public void PlayOneShot(AudioClip clip, float volumeScale) => PlayedClips.Add(clip);
}

public struct AnimatorStateInfo
{
    internal string stateName;
    public int shortNameHash => Animator.StringToHash(stateName ?? "");
    public bool IsName(string name) => (stateName ?? "") == name;
}

public class Animator : Behaviour
{
    readonly Dictionary<string, object> parameters = new();
    string state = "";
    /// <summary>Stand-in: the triggers set so far, in order, for the host part to read.</summary>
    public List<string> FiredTriggers { get; } = new();
    /// <summary>
    /// This is not Unity's hash, so its values will not match Unity's.
    /// </summary>
    public static int StringToHash(string name) { unchecked { int h = 17; foreach (char ch in name) h = h * 31 + ch; return h; } }
    public void SetBool(string name, bool value) => parameters[name] = value;
    public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
    public void SetInteger(string name, int value) => parameters[name] = value;
    public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
    public void SetFloat(string name, float value) => parameters[name] = value;
    public void SetTrigger(string name) { parameters[name] = true; FiredTriggers.Add(name); }
    public void ResetTrigger(string name) => parameters[name] = false;
    public void Play(string stateName) => state = stateName;
    public void Play(string stateName, int layer) => state = stateName;
    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new() { stateName = state };
}

public struct ClothSkinningCoefficient
{
    public float maxDistance;
    public float collisionSphereDistance;
}
public class Cloth : Component
{
    public float damping { get; set; }
    public float bendingStiffness { get; set; }
    public float stretchingStiffness { get; set; }
    public float worldAccelerationScale { get; set; } = 1f;
    public ClothSkinningCoefficient[] coefficients { get; set; } = Array.Empty<ClothSkinningCoefficient>();
}

public class CanvasGroup : Behaviour { public float alpha { get; set; } = 1f; }
