/*
 * Shows or hides an object's renderers, colliders, audio and extra GameObjects based on how the
 * local player stands in time relative to it. RecedeVisibilty either compares the local player's
 * NormalizedTimeOfDay with its NormalizedExistanceTime or compares timelines. It caches the
 * previous inputs so Update re-evaluates only when one of them changes, then pushes the result
 * through wrappers that remember each target's original state. Start and Update both read
 * RecedeMoonController.Instance.LocalPlayer, so that must exist while the component is active.
 */
namespace RecedeMod;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using NotezyLib.Utils;
using Object = System.Object;

[Serializable]
public class RecedeAudioSource
{
    /// <summary>
    /// wasEnabled holds the source's original unmuted state.
    /// </summary>
    public RecedeAudioSource(AudioSource audioSource, bool wasEnabled)
    {
        this.audioSource = audioSource;
        this.wasEnabled = wasEnabled;
    }

    public void ApplyVisibility(bool isVisible)
    {
        if (audioSource == null) return;
        // Only a source that was unmuted at setup and is currently visible plays. For example,
        // wasEnabled false with isVisible true still gives mute = true.
        audioSource.mute = !(wasEnabled && isVisible);
    }

    public AudioSource audioSource;
    public bool        wasEnabled;
}

[Serializable]
public class RecedeVisGameObject
{
    public RecedeVisGameObject(GameObject gameObject, bool wasEnabled)
    {
        this.gameObject = gameObject;
        this.wasEnabled = wasEnabled;
    }

    public void ApplyVisibility(bool isVisible)
    {
        if (gameObject == null) return;
        // An object that was inactive at setup is never activated by visibility.
        gameObject.SetActive(wasEnabled && isVisible);
    }

    public GameObject gameObject;
    public bool       wasEnabled;
}

public enum RecedeTimeline
{
    Present,
    Past,
    Future
}

public enum RecedeHideMethod
{
    DisableRenderer,
    ChangeMaterial
}

/// <summary>
/// ExistanceTime compares normalized times, and Timeline compares RecedeTimeline values. The
/// matching Previous* snapshots are only refreshed for the active condition.
/// </summary>
public enum HideCondition
{
    ExistanceTime,
    Timeline
}

public class RecedeVisibilty : MonoBehaviour
{
    /// <summary>
    /// When false, Start collects nothing and leaves every Previous* snapshot at its default, so
    /// the lists must be filled elsewhere.
    /// </summary>
    public bool                       AutoSetup                      = true;
    public  RecedeTimeline            CurrentTimeline                = RecedeTimeline.Present;
    public  HideCondition             HideCondition                  = HideCondition.Timeline;
    public  RecedeHideMethod           HideMethod                    = RecedeHideMethod.DisableRenderer;
    /// <summary>
    /// Used only with HideCondition.ExistanceTime. The object is visible once the local player's
    /// normalized time is at or past this value.
    /// </summary>
    public  float                     NormalizedExistanceTime       = 0f;
    /// <summary>
    /// These snapshots hold the inputs from the last check; any difference from the current values
    /// triggers a re-evaluation in Update.
    /// </summary>
    private float                     PreviousNormalizedExistanceTime = 0f;
    private float                     PreviousPlayerNormalizedTime  = 0f;
    private RecedeHideMethod          PreviousHideMethod            = RecedeHideMethod.DisableRenderer;
    private RecedeTimeline            PreviousTimeline              = RecedeTimeline.Present;
    private RecedeTimeline            PreviousPlayerTimeline        = RecedeTimeline.Present;
    [Header("Material Settings")]
    public  Material                  HiddenMaterial                = null;
    public List<RecedeRenderer>        Renderers                     = new List<RecedeRenderer>();
    public List<RecedeCollider>        Colliders                     = new List<RecedeCollider>();
    public List<RecedeAudioSource>     AudioSources                  = new List<RecedeAudioSource>();
    public List<RecedeVisGameObject>   GameObjects                   = new List<RecedeVisGameObject>();
    public  UnityEvent                OnTimelineChanged             = new UnityEvent();
    public  UnityEvent                OnTimelineChangedBeforeVisibility = new UnityEvent();
    public  bool                      isVisible                     = false;
    /// <summary>
    /// Allows one apply pass even when the computed visibility equals the initial isVisible of
    /// false, so targets receive an explicit state at least once.
    /// </summary>
    private bool                      firstVis                      = true;

    public void Start()
    {
        if (!AutoSetup) return;

        // Inactive children are included. Each component's current enabled flag is stored as its
        // original state.
        foreach (var r in GetComponentsInChildren<Renderer>(true))
        {
            Renderers.Add(new RecedeRenderer(r, r.enabled));
        }

        foreach (var c in GetComponentsInChildren<Collider>(true))
        {
            Colliders.Add(new RecedeCollider(c, c.enabled));
        }

        foreach (var a in GetComponentsInChildren<AudioSource>(true))
        {
            // Audio stores !mute instead of enabled, because visibility is applied through the
            // mute flag.
            AudioSources.Add(new RecedeAudioSource(a, !a.mute));
        }

        // Seeding the snapshots means Update applies nothing until one of the inputs or the hide
        // method changes.
        PreviousNormalizedExistanceTime = NormalizedExistanceTime;
        PreviousTimeline                = CurrentTimeline;
        PreviousPlayerNormalizedTime    = RecedeMoonController.Instance.LocalPlayer.NormalizedTimeOfDay;
        PreviousPlayerTimeline          = RecedeMoonController.Instance.LocalPlayer.CurrentTimeline;
        PreviousHideMethod              = HideMethod;

        RecedeMod.LogInfo($"RecedeVisibilty: {name} AutoSetup found {Renderers.Count} Renderers, {Colliders.Count} Colliders, {AudioSources.Count} AudioSources. Using {HideMethod} method.");
    }

    public void Update()
    {
        bool shouldCheck = false;
        // Captured before the switch because PreviousHideMethod is only updated after an apply
        // pass.
        bool methodChanged = HideMethod != PreviousHideMethod;
        switch(HideCondition)
        {
            case HideCondition.ExistanceTime:
                // Floats are compared exactly, so any movement of either time triggers a check.
                if (NormalizedExistanceTime != PreviousNormalizedExistanceTime)
                {
                    shouldCheck = true;
                    PreviousNormalizedExistanceTime = NormalizedExistanceTime;
                }
                if(PreviousPlayerNormalizedTime != RecedeMoonController.Instance.LocalPlayer.NormalizedTimeOfDay)
                {
                    shouldCheck = true;
                    PreviousPlayerNormalizedTime = RecedeMoonController.Instance.LocalPlayer.NormalizedTimeOfDay;
                }
                break;
            case HideCondition.Timeline:
                if (CurrentTimeline != PreviousTimeline)
                {
                    shouldCheck = true;
                    PreviousTimeline = CurrentTimeline;
                }
                if(PreviousPlayerTimeline != RecedeMoonController.Instance.LocalPlayer.CurrentTimeline)
                {
                    shouldCheck = true;
                    PreviousPlayerTimeline = RecedeMoonController.Instance.LocalPlayer.CurrentTimeline;
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        if (methodChanged)
        {
            shouldCheck = true;
            RecedeMod.LogInfo($"RecedeVisibilty: {name} hide method changed from {PreviousHideMethod} to {HideMethod}.");
        }

        if (shouldCheck)
        {
            bool MeetCondition = false;
            switch(HideCondition)
            {
                case HideCondition.ExistanceTime:
                    // For example, with NormalizedExistanceTime 0.4, a player at 0.35 sees the
                    // object hidden, and a player at 0.4 or 0.6 sees it shown.
                    MeetCondition = RecedeMoonController.Instance.LocalPlayer.NormalizedTimeOfDay >= NormalizedExistanceTime;
                    break;
                case HideCondition.Timeline:
                    MeetCondition = CurrentTimeline == RecedeMoonController.Instance.LocalPlayer.CurrentTimeline;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // If visibility is unchanged and the method is the same, the pass is skipped, except
            // on the first evaluation, which firstVis lets through once.
            if (MeetCondition == isVisible && !methodChanged)
            {
                if(firstVis)
                {
                    firstVis = false;
                } else
                {
                    return;
                }
            }
            else
            {
                isVisible = MeetCondition;
            }
            
            // Fires before any target changes, so listeners still see the old state.
            OnTimelineChangedBeforeVisibility.Invoke();
            
            int renderersSet = 0;
            int collidersSet = 0;
            int audiosSet = 0;
            
            foreach (var r in Renderers)
            {
                if (methodChanged)
                {
                    // On a method switch, each renderer goes through RestoreToOriginalState before
                    // the new method is applied.
                    r.RestoreToOriginalState();
                }
                r.ApplyHideMethod(HideMethod, isVisible, HiddenMaterial);
                renderersSet++;
            }

            // Colliders and audio follow isVisible under either method, so an object hidden by
            // material swap also loses collision and sound.
            foreach (var c in Colliders)
            {
                c.ApplyVisibility(isVisible);
                collidersSet++;
            }
            
            foreach (var a in AudioSources)
            {
                a.ApplyVisibility(isVisible);
                audiosSet++;
            }

            foreach (var g in GameObjects)
            {
                // With ChangeMaterial, extra GameObjects stay active (still limited by
                // wasEnabled); only DisableRenderer deactivates them.
                if (HideMethod == RecedeHideMethod.DisableRenderer)
                    g.ApplyVisibility(isVisible);
                else
                    g.ApplyVisibility(true);
            }
            
            // For ExistanceTime this is the only place the player-timeline snapshot is refreshed.
            PreviousPlayerTimeline = RecedeMoonController.Instance.LocalPlayer.CurrentTimeline;
            PreviousHideMethod = HideMethod;
            
            RecedeMod.LogInfo($"RecedeVisibilty: {name} changed to {CurrentTimeline}. Set {renderersSet} Renderers, {collidersSet} Colliders, {audiosSet} AudioSources using {HideMethod}.");
            OnTimelineChanged.Invoke();
        }
    }

    /// <summary>
    /// Puts every target back in its visible state: renderers are restored and shown via
    /// DisableRenderer with no material, colliders are enabled, and audio and GameObjects are set
    /// visible. Audio and GameObjects are still limited by their own wasEnabled flags.
    /// </summary>
    public void OnDestroy()
    {
        foreach (var r in Renderers)
        {
            r.RestoreToOriginalState();
            r.ApplyHideMethod(RecedeHideMethod.DisableRenderer, true, null);
        }

        foreach (var c in Colliders)
        {
            c.ApplyVisibility(true);
        }

        foreach (var a in AudioSources)
        {
            a.ApplyVisibility(true);
        }

        foreach (var g in GameObjects)
        {
            g.ApplyVisibility(true);
        }
    }
}
