// Stand-in for UnityEngine, the Unity host: the plain types, the screen and camera, the log, the
// platform and the attributes that the project uses. The host (the start) sets Debug.isDebugBuild
// and Application.platform.
using System;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;
    }

    /// <summary>
    /// Its bounds are a unit box at the transform's position, scaled by its localScale.
    /// </summary>
    public class Renderer : Component
    {
        public Bounds bounds => new Bounds(transform.position, transform.localScale);
    }

    /// <summary>
    /// An orthographic camera; main is the first enabled camera on an active object.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>
        /// Unity returns the first enabled camera tagged MainCamera. This stub takes the first
        /// active object that holds any Camera, ignoring both the tag and the camera's enabled
        /// flag.
        /// </summary>
        public static Camera main => GameObject.all.Find(go => go.activeSelf && go.GetComponent<Camera>() != null)?.GetComponent<Camera>();

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float pixelsPerUnit = Screen.height / (2f * orthographicSize);
            Vector3 offset = position - transform.position;
            // This ignores the camera's rotation and viewport rectangle, which Unity's conversion
            // takes into account.
            return new Vector3(Screen.width / 2f + offset.x * pixelsPerUnit, Screen.height / 2f + offset.y * pixelsPerUnit, offset.z);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The fullscreen flag is ignored here, while Unity applies it.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        /// <summary>
        /// Only the exception's type name and message are printed. Unity also logs the stack trace.
        /// </summary>
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception.GetType().Name + ": " + exception.Message);
    }

    public enum RuntimePlatform
    {
        IPhonePlayer,
        Android,
        LinuxPlayer
    }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>
        /// Ends the player: every object is destroyed (OnDisable, OnDestroy) and no coroutine is
        /// left.
        /// </summary>
        public static void Quit()
        {
            foreach (GameObject go in GameObject.all.ToArray()) Object.Destroy(go);
            PlayerLoop.Clear();
        }
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => (float)Math.Sqrt(f);

        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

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

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HelpURLAttribute : Attribute
    {
        public HelpURLAttribute(string url) { }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour { }
}
