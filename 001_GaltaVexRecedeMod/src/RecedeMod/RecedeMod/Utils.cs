/*
 * Wrappers remember a renderer's or collider's original enabled state, and a renderer's materials,
 * so an object can be hidden per timeline and later restored. A component that started disabled is
 * not turned on by any of these calls.
 */
using GameNetcodeStuff;
using HarmonyLib;
using System;
using System.Runtime.CompilerServices;
using DigitalRuby.ThunderAndLightning;
using RecedeMod;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using NotezyLib;

namespace RecedeMod;
[System.Serializable]
public class RecedeRenderer
{
    public Renderer renderer;
    public bool wasEnabled;
    public Material[] originalMaterials;
    
    public RecedeRenderer(Renderer renderer, bool wasEnabled)
    {
        this.renderer = renderer;
        this.wasEnabled = wasEnabled;
        // Materials are captured once here, and later calls swap back to this array.
        this.originalMaterials = renderer.materials;
    }
    
    public void RestoreToOriginalState()
    {
        if (renderer == null) return;
        renderer.enabled = wasEnabled;
        renderer.materials = originalMaterials;
    }
    
    public void ApplyHideMethod(RecedeHideMethod method, bool isVisible, Material? hiddenMaterial = null)
    {
        if (renderer == null) return;
        // VFX renderers are only switched on or off, whatever method is asked for.
        if(RecedeMod.IsVFXRenderer(renderer))
            renderer.enabled = wasEnabled && isVisible;
        else
        {
            switch (method)
            {
                case RecedeHideMethod.DisableRenderer:
                    renderer.materials = originalMaterials;
                    renderer.enabled = wasEnabled && isVisible;
                    break;
                // Keeps the renderer at its original enabled state and instead fills every
                // material slot with hiddenMaterial when hidden; if it is hidden and
                // hiddenMaterial is null, the current materials stay as they are.
                case RecedeHideMethod.ChangeMaterial:
                    renderer.enabled = wasEnabled;
                    if (wasEnabled && isVisible)
                    {
                        renderer.materials = originalMaterials;
                    }
                    else if (wasEnabled && !isVisible && hiddenMaterial != null)
                    {
                        var mats = new Material[originalMaterials.Length];
                        for (int i = 0; i < mats.Length; i++)
                        {
                            mats[i] = hiddenMaterial;
                        }
                        renderer.materials = mats;
                    }
                    break;
            }
        }
    }
}

[System.Serializable]
public class RecedeCollider
{
    public Collider collider;
    public bool wasEnabled;

    public RecedeCollider(Collider collider, bool wasEnabled)
    {
        this.collider = collider;
        this.wasEnabled = wasEnabled;
    }

    public void ApplyVisibility(bool isVisible)
    {
        if (collider == null) return;
        // A collider that started disabled stays disabled even when visible.
        collider.enabled = wasEnabled && isVisible;
    }
}
