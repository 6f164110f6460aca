/*
 * Stand-in for UnityEngine (values, assets, physics, events): vectors, colours, Mathf, a seeded
 * Random, textures read from PNG bytes, sprites, audio clips keeping their samples, 2D box colliders
 * with raycasts by layer, renderers and audio sources that only keep their values, UnityEvent, and
 * the UnityEngine.UI layout components. Not the engine: nothing is drawn or played.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
        public static Vector2 down => new(0, -1);
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public static Quaternion identity => new();
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 extents { get; set; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) => $"{Byte(c.r):X2}{Byte(c.g):X2}{Byte(c.b):X2}";
        private static int Byte(float v) => (int)MathF.Round(Mathf.Clamp01(v) * 255f);
    }

    public static class Mathf
    {
        public static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    /// <summary>Seeded from the environment variable UNITY_RANDOM_SEED when it is set, so that a run
    /// can be repeated; InitState reseeds it.</summary>
    public static class Random
    {
        private static System.Random _random = int.TryParse(Environment.GetEnvironmentVariable("UNITY_RANDOM_SEED"), out var seed)
            ? new System.Random(seed) : new System.Random();

        public static void InitState(int seed) => _random = new System.Random(seed);
        /// <summary>
        /// Gives values from 0 up to but not including 1, while Unity's Random.value can also
        /// return 1, so the float Range below never returns its upper bound in this stub.
        /// </summary>
        public static float value => (float)_random.NextDouble();
        /// <summary>The upper bound is left out, and equal bounds give the lower one.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? _random.Next(minInclusive, maxExclusive) : minInclusive;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + value * (maxInclusive - minInclusive);

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.magnitude <= 1f) return v;
                }
            }
        }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }

        /// <summary>Takes the PNG's size from its header; bytes that are no PNG leave the texture as it
        /// was and give false.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the width and height are read, from the big-endian fields at bytes 16 and 20;
            // Unity also decodes the pixels and accepts JPG data as well as PNG.
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = BigEndian(data, 16);
            height = BigEndian(data, 20);
            return true;
        }

        private static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new() { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public class AudioClip : Object
    {
        private float[] _data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, samples = lengthSamples, channels = channels, frequency = frequency, _data = new float[lengthSamples * channels] };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, _data, offsetSamples * channels, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(_data, offsetSamples * channels, data, 0, Math.Min(data.Length, _data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public void PlayOneShot(AudioClip audioClip) => Debug.Log($"Sound: {audioClip?.name}");
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public bool flipX;
        public Color color = Color.white;
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
    }

    public static class LayerMask
    {
        private static readonly string[] Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Terrain", "Water Surface" };
        public static int NameToLayer(string layerName) => Array.IndexOf(Layers, layerName);
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        /// <summary>Whether the point lies in the collider's box.</summary>
        public bool OverlapPoint(Vector2 point) => this is BoxCollider2D box && box.Contains(point);
    }

    /// <summary>
    /// The box here ignores the transform's rotation and scale, which Unity applies to a box
    /// collider, and OverlapPoint and Raycast in this stub test only boxes, so any other collider
    /// type is never hit.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new(1, 1);
        internal Vector2 center => (Vector2)transform.position + offset;

        internal bool Contains(Vector2 p) =>
            Math.Abs(p.x - center.x) <= size.x / 2 && Math.Abs(p.y - center.y) <= size.y / 2;
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public float distance;
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>Casts along the direction against the active, enabled box colliders on the
        /// layers of the mask and gives the nearest hit (collider null when nothing is hit).</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var best = new RaycastHit2D();
            var dir = direction / direction.magnitude;
            foreach (var box in SceneManagement.SceneManager.AllObjects().SelectMany(go => go.GetComponentsInChildren<BoxCollider2D>()))
            {
                if (!box.isActiveAndEnabled || (layerMask & 1 << box.gameObject.layer) == 0) continue;
                Vector2 min = box.center - box.size / 2, max = box.center + box.size / 2;
                float tMin = 0, tMax = distance;
                if (!Slab(origin.x, dir.x, min.x, max.x, ref tMin, ref tMax) || !Slab(origin.y, dir.y, min.y, max.y, ref tMin, ref tMax)) continue;
                if (best.collider == null || tMin < best.distance)
                    best = new RaycastHit2D { point = origin + dir * tMin, distance = tMin, collider = box };
            }
            return best;
        }

        private static bool Slab(float o, float d, float min, float max, ref float tMin, ref float tMax)
        {
            if (Math.Abs(d) < 1e-9f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            tMin = Math.Max(tMin, Math.Min(t1, t2));
            tMax = Math.Min(tMax, Math.Max(t1, t2));
            return tMin <= tMax;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> _listeners = new();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);
        /// <summary>
        /// Only listeners added in code are called; Unity also calls the persistent listeners set
        /// up in the Inspector.
        /// </summary>
        public void Invoke() { foreach (var call in _listeners.ToList()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class LayoutElement : Behaviour
    {
        public float minWidth, minHeight;
    }

    public class VerticalLayoutGroup : Behaviour { }
}
