// Stand-in for the Unity engine (UnityEngine), not Unity: flat game objects and their components, 2D
// vectors, boxes that a vertical ray finds, PNG sizes, and coroutines on a clock that the host advances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>A "(Clone)" copy with copies of the components; Awake and Start do not run.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copy = new GameObject(original.name + "(Clone)");
            // Skip(1) leaves the copy its own new Transform at the origin, unlike Unity, which
            // copies the original's position and calls Awake on the copy at once.
            foreach (var c in original.components.Skip(1)) copy.Attach(c.Copy(), false);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // OnDestroy runs at once and the object keeps its components, unlike Unity, which
            // destroys after the current frame's update. Only a GameObject can be passed here,
            // where Unity also takes a single component.
            foreach (var c in ((GameObject)obj).components) c.Call("OnDestroy");
        }
    }

    /// <summary>Flat: an object has no children, so it is its own root.</summary>
    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public int layer;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform => (Transform)components[0];
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponent<T>();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type), true);

        internal Component Attach(Component c, bool start)
        {
            c.gameObject = this;
            components.Add(c);
            if (start) { c.Call("Awake"); c.Call("Start"); }
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        internal Component Copy() => (Component)MemberwiseClone();
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        public Transform root => this;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly List<(IEnumerator routine, float at)> waiting = new();
        /// <summary>Real-time seconds that the host has let pass.</summary>
        public static float Clock;

        /// <summary>Runs the routine to its first yield; Advance resumes it.</summary>
        public void StartCoroutine(IEnumerator routine) => Resume(routine);

        private static void Resume(IEnumerator routine)
        {
            if (routine.MoveNext())
                waiting.Add((routine, Clock + (routine.Current is WaitForSecondsRealtime w ? w.seconds : 0f)));
        }

        public static void Advance(float seconds)
        {
            Clock += seconds;
            foreach (var c in waiting.Where(c => c.at <= Clock).ToList())
            {
                waiting.Remove(c);
                Resume(c.routine);
            }
        }
    }

    public class WaitForSecondsRealtime
    {
        public readonly float seconds;
        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static readonly Vector2 up = new Vector2(0f, 1f), down = new Vector2(0f, -1f), right = new Vector2(1f, 0f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static float Distance(Vector2 a, Vector2 b) => (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static readonly Vector3 up = new Vector3(0f, 1f, 0f), down = new Vector3(0f, -1f, 0f);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion { }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct Rect
    {
        public float width, height;
        public Rect(float x, float y, float width, float height) { this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static float value => (float)random.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public enum ForceMode2D { Force, Impulse }

    /// <summary>A box of size around its object's position, found by Physics2D while it exists.</summary>
    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> all = new();
        public Vector2 size = new Vector2(1f, 1f);
        private void Awake() => all.Add(this);
        private void OnDestroy() => all.Remove(this);
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>Vertical rays only: every enabled box on a layer of the mask that the segment crosses.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            float end = origin.y + direction.y * distance;
            return Collider2D.all.Where(c => c.enabled && (layerMask >> c.gameObject.layer & 1) != 0
                    && Math.Abs(c.transform.position.x - origin.x) <= c.size.x / 2f
                    && c.transform.position.y + c.size.y / 2f >= Math.Min(origin.y, end)
                    && c.transform.position.y - c.size.y / 2f <= Math.Max(origin.y, end))
                .Select(c => new RaycastHit2D { collider = c }).ToArray();
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 normal;
    }

    public class Collision2D
    {
        public ContactPoint2D[] contacts;
    }

    public class Texture2D
    {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size from a PNG's header; false for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            // Unity's LoadImage also takes JPG and loads the pixels, where this one only reads a
            // PNG's size.
            if (data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite
    {
        public Texture2D texture;
        /// <summary>
        /// rect and pivot are ignored here, while a Unity sprite covers only the given rect of its
        /// texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
    }
}
