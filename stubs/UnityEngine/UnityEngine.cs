// Stand-in for the Unity engine, which no package registry serves. It holds only the members
// that Benchy calls. The renderer is not rebuilt: a label is "drawn" by writing its text (and,
// for GUI.Label, its rectangle) to standard output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Every Object built here is added to a static list that is never pruned, and
    /// FindObjectsOfType filters that list by type; GUI labels print their rectangle and text to
    /// the console, while the layout, texture and asset calls store state or do nothing.
    /// </summary>
    public enum HideFlags { HideAndDontSave }
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight }
    public enum FontStyle { Bold }
    public enum TextureFormat { ARGB32 }

    public class Object
    {
        private static readonly List<Object> created = new List<Object>();

        public HideFlags hideFlags { get; set; }

        public Object()
        {
            created.Add(this);
        }

        /// <summary>
        /// Unlike Unity, which returns only loaded, active objects, this stub returns every Object
        /// ever constructed, including ones from earlier tests.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            return created.Where(type.IsInstanceOfType).ToArray();
        }
    }

    public class MonoBehaviour : Object
    {
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Time
    {
        private static readonly DateTime started = Process.GetCurrentProcess().StartTime;

        public static float realtimeSinceStartup
        {
            get { return (float)(DateTime.Now - started).TotalSeconds; }
        }
    }

    public static class Resources
    {
        public static void UnloadUnusedAssets()
        {
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1024 by 768 here, whereas Unity reports the real screen size.
        /// </summary>
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
    }

    public struct Color
    {
        private float r, g, b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1, 1); } }
    }

    public struct Rect
    {
        internal readonly float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Vector2
    {
    }

    public class Texture2D : Object
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        public void Apply()
        {
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }

        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Label(Rect position, string text)
        {
            Console.WriteLine("[{0}, {1}, {2}, {3}] {4}", position.x, position.y, position.width, position.height, text);
        }

        /// <summary>
        /// The style is ignored here, while Unity draws the label with it.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style)
        {
            Label(position, text);
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void Label(string text, GUIStyle style)
        {
            Console.WriteLine(text);
        }
    }
}
