// Stand-in for the Unity engine (UnityEngine): time, random, logging, PlayerPrefs, Resources, yield instructions and
// attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)(Engine.inFixedStep ? Engine.fixedTime : Engine.time);
        public static float deltaTime => Engine.inFixedStep ? fixedDeltaTime : Engine.deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime => (float)Engine.unscaledTime;
        public static int frameCount => Engine.frameCount;
        public static float timeScale { get => Engine.timeScale; set => Engine.timeScale = value; }
    }

    public static class Random
    {
        /// <summary>
        /// The generator always starts from seed 1, so every run gives the same sequence until
        /// InitState is called, unlike Unity, which seeds it differently at each launch.
        /// </summary>
        static System.Random random = new System.Random(1);
        public static void InitState(int seed) => random = new System.Random(seed);
        public static float value => (float)random.NextDouble();
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
        /// <summary>
        /// NextDouble stays below 1, so max is never returned here (nor 1 by value), while Unity's
        /// float Range and value include the upper bound.
        /// </summary>
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, object message) => Engine.Log?.Invoke(type == LogType.Log ? $"{message}" : $"{type}: {message}");
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context argument is dropped in this stub; Unity uses it to point at the object from
        /// the console.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        /// <summary>
        /// The draw calls do nothing here, unlike Unity, which draws the lines in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class Application
    {
        /// <summary>
        /// Fixed to true in this stub; in Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values here; Unity reports the current screen or window size.
        /// </summary>
        public const int width = 1920, height = 1080;
    }

    /// <summary>Kept in the file named by the environment variable PLAYER_PREFS, in memory when it is unset.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values != null) return values;
                var path = Environment.GetEnvironmentVariable("PLAYER_PREFS");
                values = !string.IsNullOrEmpty(path) && File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                    : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            var path = Environment.GetEnvironmentVariable("PLAYER_PREFS");
            if (!string.IsNullOrEmpty(path)) File.WriteAllText(path, JsonSerializer.Serialize(Values));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        /// <summary>
        /// Clears only the keys in memory and leaves the PLAYER_PREFS file as it was, while Unity's
        /// DeleteAll removes the stored keys too.
        /// </summary>
        public static void DeleteAll() => values = new Dictionary<string, JsonElement>();
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        /// <summary>Host side: puts an asset where Resources.Load finds it.</summary>
        public static void Add(string path, Object asset) => assets[path] = asset;
        /// <summary>
        /// Only assets put in with Add are found, unlike Unity, which loads from the project's
        /// Resources folders.
        /// </summary>
        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out var a) ? a as T : null;
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal System.Collections.IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done, stopped;
        internal object wait;
        internal int frame;
        internal double resumeTime;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : System.Collections.IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    public sealed class DelayedAttribute : Attribute { }
    public sealed class TextAreaAttribute : Attribute { }
    public sealed class SelectionBaseAttribute : Attribute { }
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public readonly int order;
        public DefaultExecutionOrder(int order) => this.order = order;
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}

namespace UnityEngine.Assertions
{
    /// <summary>Imported by a file that calls none of its members.</summary>
    public static class Assert { }
}

namespace UnityEngine.Playables
{
    /// <summary>Imported by a file that calls none of its members.</summary>
    public class PlayableDirector : Behaviour { }
}
