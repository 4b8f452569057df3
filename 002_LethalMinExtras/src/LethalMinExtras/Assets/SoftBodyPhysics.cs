/*
 * At start, a Unity Cloth is added to the skinned mesh. The vertices in the top band of the mesh
 * are pinned in place, and the rest may move up to softness away from their skinned positions,
 * which gives the mesh a soft, jiggling look.
 */
using UnityEngine;

namespace LethalMinExtras;

[RequireComponent(typeof(SkinnedMeshRenderer))]
public class SoftBodyPhysics : MonoBehaviour
{
    /// <summary>
    /// Used as the cloth maxDistance for every unpinned vertex.
    /// </summary>
    public float softness = 2.0f;

    public float damping = 0.1f;

    public float stiffness = 0.5f;

    [Tooltip("Fraction (0–1) of the mesh height from the top whose vertices are pinned. E.g. 0.2 pins the top 20%.")]
    [Range(0f, 1f)]
    public float anchorFraction = 0.2f;

    [Tooltip("Scales how much the parent's acceleration affects the cloth. Lower values keep the cloth more stable during fast movement.")]
    public float worldAccelerationScale = 0.5f;

    void Start()
    {
        CreateSoftBodyPhsyics();
    }

    void CreateSoftBodyPhsyics()
    {
        SkinnedMeshRenderer skinned = GetComponent<SkinnedMeshRenderer>();
        Vector3[] vertices = skinned.sharedMesh.vertices;

        // The cloth settings are copied from the fields once, at Start; later edits to the fields
        // do not reach the cloth.
        Cloth cloth = gameObject.AddComponent<Cloth>();
        cloth.damping = damping;
        cloth.bendingStiffness = stiffness;
        cloth.stretchingStiffness = stiffness;
        cloth.worldAccelerationScale = worldAccelerationScale;

        cloth.coefficients = GenerateClothCoefficents(vertices);
    }

    ClothSkinningCoefficient[] GenerateClothCoefficents(Vector3[] vertices)
    {
        ClothSkinningCoefficient[] coeffs = new ClothSkinningCoefficient[vertices.Length];

        float minY = float.MaxValue;
        float maxY = float.MinValue;
        foreach (Vector3 v in vertices)
        {
            minY = Mathf.Min(minY, v.y);
            maxY = Mathf.Max(maxY, v.y);
        }

        // Heights are read in mesh space; with minY 0, maxY 2 and anchorFraction 0.2 the threshold
        // is 1.6, and vertices at 1.6 or above get maxDistance 0.
        float threshold = Mathf.Lerp(maxY, minY, anchorFraction);

        for (int i = 0; i < vertices.Length; i++)
        {
            bool isAnchor = vertices[i].y >= threshold;
            coeffs[i].maxDistance = isAnchor ? 0f : softness;
            coeffs[i].collisionSphereDistance = 0f;
        }

        return coeffs;
    }
}
