// Stand-in for Unity's small engine classes (Time, Application, Cursor, Debug, Random, Color,
// the inspector and component attributes): not Unity.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Attribute and static values here mostly hold what is set and do nothing more, apart from the
    /// fixed-step switch in deltaTime, the random helpers and the colour maths.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { }

    /// <summary>Unity adds the named components along with the script; here whoever adds the script adds them too.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
        public RequireComponent(Type type, Type type2) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }

    public static class Time
    {
        private static float levelLoadTime, frameDeltaTime;
        private static bool inFixedStep;

        /// <summary>
        /// Unlike Unity, which gives Time.fixedTime when time is read inside FixedUpdate, this
        /// always gives the frame's time.
        /// </summary>
        public static float time { get; private set; }
        /// <summary>In FixedUpdate and the physics step it is fixedDeltaTime, as in Unity.</summary>
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;

        internal static void LevelLoaded() => levelLoadTime = time;

        internal static void FixedStep(bool running) => inFixedStep = running;

        internal static void Advance(float dt)
        {
            frameDeltaTime = dt;
            time += dt;
            frameCount++;
        }
    }

    public static class Application
    {
        /// <summary>Set by the host from its --data setting.</summary>
        public static string persistentDataPath { get; set; } = ".";
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The machine the host runs on; the host may set another (Android for the touch controls).</summary>
        public static RuntimePlatform platform { get; set; } =
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, Android = 11, LinuxPlayer = 13 }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    /// <summary>Writes to the console; it is called from network threads too.</summary>
    public static class Debug
    {
        private static readonly object gate = new object();

        private static void Write(string level, object message)
        {
            lock (gate) Console.Out.WriteLine(level + message);
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);

        /// <summary>
        /// The max is never reached here, because NextDouble stays below 1. Unity's float Range can
        /// return the max.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);

        public static float value => (float)random.NextDouble();

        /// <summary>A point evenly spread over the disc of radius 1.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * MathF.PI), radius = MathF.Sqrt(value);
                return new Vector2(radius * MathF.Cos(angle), radius * MathF.Sin(angle));
            }
        }
    }

    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color blue => new Color(0f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f);
        public static Color cyan => new Color(0f, 1f, 1f);

        /// <summary>Hue, saturation and value in [0, 1] to an opaque colour.</summary>
        public static Color HSVToRGB(float H, float S, float V)
        {
            float h = (H - MathF.Floor(H)) * 6f, c = V * S, x = c * (1f - MathF.Abs(h % 2f - 1f)), m = V - c;
            var (r, g, b) = h < 1f ? (c, x, 0f) : h < 2f ? (x, c, 0f) : h < 3f ? (0f, c, x) : h < 4f ? (0f, x, c) : h < 5f ? (x, 0f, c) : (c, 0f, x);
            return new Color(r + m, g + m, b + m);
        }

        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        /// <summary>
        /// This compares the four floats exactly. Unity's == treats nearly equal colours as equal.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.Equals(y);
        public static bool operator !=(Color x, Color y) => !x.Equals(y);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }
}
