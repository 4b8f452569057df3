// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, Event). Nothing is drawn: a window calls
// its function, and what a pass draws is kept in GUILayout.Drawn for the host part to read. The host part can
// press a key (Event.Press), type into the next text field (GUILayout.TypeText) and click the next button or
// toggle whose text starts with a given text (GUILayout.Click).
using System;
using System.Collections.Generic;

namespace UnityEngine;

public enum EventType { MouseDown, MouseUp, KeyDown = 4, KeyUp, Repaint = 7, Layout, Ignore = 11, Used }
public enum KeyCode { None = 0, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }
public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
public enum TextClipping { Overflow, Clip }

public class Event
{
    public EventType type { get; set; } = EventType.Repaint;
    public KeyCode keyCode { get; set; }
    public bool control { get; set; }
    public static Event current { get; private set; } = new();

    static Event pending;
    /// <summary>Host part: the next GUI pass receives this key press.</summary>
    public static void Press(KeyCode key, bool control = false) => pending = new Event { type = EventType.KeyDown, keyCode = key, control = control };
    internal static void BeginPass()
    {
        current = pending ?? new Event();
        pending = null;
        GUILayout.Drawn.Clear();
    }
    internal static void EndPass() => current = new Event();
}

public class RectOffset
{
    public int left, right, top, bottom;
    public RectOffset() { }
    public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
}

public class GUIStyleState
{
    public Texture2D background { get; set; }
    public Color textColor { get; set; }
}

public class GUIStyle
{
    public GUIStyleState normal = new(), focused = new(), hover = new(), active = new(), onNormal = new(), onFocused = new(), onHover = new(), onActive = new();
    public FontStyle fontStyle { get; set; }
    public int fontSize { get; set; }
    public RectOffset padding { get; set; } = new();
    public RectOffset margin { get; set; } = new();
    public RectOffset border { get; set; } = new();
    public TextAnchor alignment { get; set; }
    public bool wordWrap { get; set; }
    public float fixedHeight { get; set; }
    public bool stretchWidth { get; set; }
    public bool stretchHeight { get; set; }
    public Vector2 contentOffset { get; set; }
    public TextClipping clipping { get; set; }
    public GUIStyle() { }
    public GUIStyle(GUIStyle other) { fontStyle = other.fontStyle; fontSize = other.fontSize; alignment = other.alignment; }
}

public class GUISkin
{
    public GUIStyle label { get; } = new();
    public GUIStyle textField { get; } = new();
    public GUIStyle toggle { get; } = new();
    public GUIStyle button { get; } = new();
}

public sealed class GUILayoutOption { }

public static class GUI
{
    public delegate void WindowFunction(int id);
    public static GUISkin skin { get; } = new();
    public static Color backgroundColor { get; set; }
    public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
    {
        GUILayout.Drawn.Add(text);
        func(id);
        return clientRect;
    }
    public static void DragWindow() { }
}

public static class GUILayout
{
    /// <summary>Host part: the texts drawn by the last GUI pass, in order.</summary>
    public static readonly List<string> Drawn = new();
    static string typed, click;
    /// <summary>Host part: the next text field gets this text.</summary>
    public static void TypeText(string text) => typed = text;
    /// <summary>Host part: the next button or toggle whose text starts with this is clicked.</summary>
    public static void Click(string text) => click = text;
    internal static void Reset() { typed = null; click = null; Drawn.Clear(); }

    static bool Clicked(string text)
    {
        Drawn.Add(text);
        if (click == null || text.Length == 0 || !text.StartsWith(click, StringComparison.Ordinal)) return false;
        click = null;
        return true;
    }

    public static GUILayoutOption Width(float width) => new();
    public static void Label(string text, params GUILayoutOption[] options) => Drawn.Add(text);
    public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Drawn.Add(text);
    public static bool Button(string text, params GUILayoutOption[] options) => Clicked(text);
    public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => Clicked(text) ? !value : value;
    public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Clicked(text) ? !value : value;
    public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
    {
        if (typed != null) { text = typed; typed = null; }
        Drawn.Add(text);
        return text;
    }
    public static void Space(float pixels) { }
    public static void BeginHorizontal(params GUILayoutOption[] options) { }
    public static void EndHorizontal() { }
    public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
    public static void EndScrollView() { }
}
