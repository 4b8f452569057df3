// Stand-in for Unity's Transform: the hierarchy and local/world position, rotation and scale, with real vector and
// quaternion maths. Not the engine itself.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    [NonSerialized] private Transform parentTransform;
    [NonSerialized] internal readonly List<Transform> children = new();
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent { get => parentTransform; set => SetParent(value, true); }
    public Transform root => parentTransform == null ? this : parentTransform.root;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    public void SetParent(Transform newParent) => SetParent(newParent, true);
    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        Vector3 pos = position;
        Quaternion rot = rotation;
        parentTransform?.children.Remove(this);
        parentTransform = newParent;
        newParent?.children.Add(this);
        // Only position and rotation are kept; localScale stays as it was, whereas Unity also
        // adjusts it to keep the world scale.
        if (worldPositionStays) { position = pos; rotation = rot; }
    }

    public Vector3 position
    {
        get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
        set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
        set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;

    public Vector3 TransformPoint(Vector3 point)
    {
        Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
        return parentTransform == null ? local : parentTransform.TransformPoint(local);
    }
    public Vector3 InverseTransformPoint(Vector3 point)
    {
        Vector3 local = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
        Vector3 p = Quaternion.Inverse(localRotation) * (local - localPosition);
        return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
    }
    public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);

    /// <summary>Finds a descendant by a path of child names, "a/b".</summary>
    public Transform Find(string path)
    {
        Transform current = this;
        foreach (var part in path.Split('/'))
        {
            current = current.children.Find(c => c.name == part);
            if (current == null) return null;
        }
        return current;
    }
}
