// Stand-in for the rest of the Unity engine that the game's scripts call (namespace UnityEngine):
// maths, the clock, PlayerPrefs, touch input, the camera, sphere raycasts, and renderers, particles
// and audio that only keep their settings. No rendering, sound or device is behind them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public float magnitude { get { return (float)Math.Sqrt(Dot(this, this)); } }
        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    }

    public struct Quaternion
    {
        /// <summary>
        /// This identity is the all-zero default struct, unlike Unity's (0, 0, 0, 1).
        /// </summary>
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color operator -(Color x, Color y) { return new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a); }
    }

    public static class Mathf
    {
        public const float Rad2Deg = (float)(180 / Math.PI);
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) { return random.Next(min, max); }
    }

    /// <summary>
    /// The stand-in's clock: a fixed 1/60 s a frame, times timeScale.
    /// </summary>
    public static class Time
    {
        public static float timeScale = 1;
        public static float time;
        public static float deltaTime { get { return timeScale / 60f; } }
    }

    public static class Application
    {
        /// <summary>
        /// Setting this has no effect in the stub, since Host.Step paces nothing; Unity uses it to
        /// cap the frame rate.
        /// </summary>
        public static int targetFrameRate;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    /// <summary>
    /// Kept in the file that the host names in Open, written at each change.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();
        static string file;

        public static void Open(string path)
        {
            file = path;
            values.Clear();
            if (File.Exists(path))
                foreach (var pair in File.ReadAllLines(path).Select(line => line.Split('\t', 2)))
                    values[pair[0]] = pair[1];
        }

        static void Set(string key, string value)
        {
            values[key] = value;
            File.WriteAllLines(file, values.Select(pair => pair.Key + "\t" + pair.Value));
        }

        public static string GetString(string key, string defaultValue) { return values.TryGetValue(key, out var v) ? v : defaultValue; }
        /// <summary>
        /// A key stored with SetString is parsed as a number here, and a non-numeric value throws;
        /// Unity keeps the types apart and returns the default.
        /// </summary>
        public static int GetInt(string key, int defaultValue) { return int.Parse(GetString(key, defaultValue.ToString())); }
        public static float GetFloat(string key, float defaultValue) { return float.Parse(GetString(key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
    }

    public struct Touch
    {
        public Vector2 position;
    }

    /// <summary>
    /// The touches are what the host sets.
    /// </summary>
    public static class Input
    {
        public static readonly List<Touch> touches = new List<Touch>();
        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
    }

    /// <summary>
    /// Looks along +z; a screen point (x, y) is the world point (x, y), so touches are in world units.
    /// </summary>
    public class Camera : Behaviour
    {
        public static Camera main { get; } = new Camera();
        public Ray ScreenPointToRay(Vector3 position) { return new Ray { origin = new Vector3(position.x, position.y, -10), direction = new Vector3(0, 0, 1) }; }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            var hits = RaycastAll(ray.origin, ray.direction, float.PositiveInfinity);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>
        /// Every enabled sphere on an active object that the ray passes within radius × scale, nearest first.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            var along = direction * (1 / direction.magnitude);
            var hits = new List<RaycastHit>();
            foreach (var sphere in Host.All<SphereCollider>().Where(c => c.enabled))
            {
                var offset = sphere.transform.position - origin;
                var distance = Vector3.Dot(offset, along);
                // The hit distance is measured along the ray to the point nearest the sphere's
                // centre, not to the surface point that Unity reports.
                if (distance >= 0 && distance <= maxDistance && (offset - along * distance).magnitude <= sphere.radius * sphere.transform.lossyScale.x)
                    hits.Add(new RaycastHit { collider = sphere, distance = distance });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }

    public class Collider : Behaviour { }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class Renderer : Behaviour { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer
    {
        public Material sharedMaterial;
    }

    public class Sprite : Object { }
    public class AudioClip : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    /// <summary>
    /// Emit adds particles that live for startLifetime; IsAlive is true while any of them lives.
    /// </summary>
    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;
        public float startLifetime = 5;
        float lastDeath;
        MinMaxCurve emissionRate;

        public void Emit(int count) { lastDeath = Math.Max(lastDeath, Time.time + startLifetime); }
        public bool IsAlive(bool withChildren) { return Time.time < lastDeath; }
        public EmissionModule emission { get { return new EmissionModule { system = this }; } }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public MinMaxCurve rate { get { return system.emissionRate; } set { system.emissionRate = value; } }
        }

        public struct MinMaxCurve
        {
            public float constantMax;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1;
        public bool isPlaying;
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// The clip is ignored here, and Play only sets isPlaying; Unity plays the sound.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }
}
