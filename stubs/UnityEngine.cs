/*
 * Stand-in for the Unity engine's scripting API (UnityEngine): only the types and members that the
 * game's scripts and the start in example/ call. Objects, components, transforms and prefs work for
 * real; nothing is rendered. The frame loop that calls the scripts is in Engine.cs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static Object Instantiate(Object original) => Copy(original, null);

        public static Object Instantiate(Object original, Transform parent) => Copy(original, parent);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var copy = Copy(original, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        static GameObject Copy(Object original, Transform parent)
        {
            // In this stub, instantiating a Component throws an InvalidCastException, since only
            // GameObjects are copied; Unity copies the component's GameObject and returns the
            // copied component.
            var copy = Clone((GameObject)original, parent);
            copy.name += "(Clone)";
            if (copy.inScene && copy.activeInHierarchy)
                foreach (var c in copy.GetComponentsInChildren().Where(c => c.gameObject.activeInHierarchy)) Engine.Invoke(c, "Awake");
            return copy;
        }

        static GameObject Clone(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { tag = original.tag, active = original.active };
            copy.components = original.components.Select(c => c.Clone(copy)).ToList();
            copy.transform = (Transform)copy.components[0];
            copy.transform.SetParent(parent, false);
            foreach (Transform child in original.transform) Clone(child.gameObject, copy.transform);
            return copy;
        }

        /// <summary>Takes effect at the end of the frame, children with it.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go) go.destroyed = true;
            else if (obj is Component c) c.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        internal List<Component> components = new List<Component>();
        internal bool active = true, destroyed, asset;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.Objects.Add(this);
            foreach (var type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool inScene => !transform.root.gameObject.asset;
        internal bool dead => destroyed || transform.parent != null && transform.parent.gameObject.dead;

        public void SetActive(bool value) => active = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal IEnumerable<Component> GetComponentsInChildren() =>
            components.Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren()));

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (inScene && activeInHierarchy) Engine.Invoke(c, "Awake");
            return c;
        }

        /// <summary>By name, or by a path "a/b/c" of names, over active objects.</summary>
        public static GameObject Find(string name)
        {
            var path = name.Split('/');
            foreach (var o in Engine.Live().Where(o => o.name == path[0]))
            {
                var t = o.transform;
                foreach (var part in path.Skip(1))
                    t = t?.children.FirstOrDefault(c => c.name == part && c.gameObject.active);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        /// <summary>
        /// A tag that was never defined gives null here, and the plural form gives an empty array;
        /// Unity throws for a tag missing from its tag manager.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.Live().FirstOrDefault(o => o.tag == tag);

        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live().Where(o => o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool destroyed;

        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag => gameObject.tag;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal virtual Component Clone(GameObject owner)
        {
            var c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Coroutines started here are not tied to their object and keep running after it is destroyed
    /// or deactivated, unlike Unity, which stops them then.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>Runs the routine at once up to its first yield; the loop resumes it.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(routine);

        internal override Component Clone(GameObject owner)
        {
            var c = (MonoBehaviour)base.Clone(owner);
            c.started = false;
            return c;
        }
    }

    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;
        internal Transform root => parent == null ? this : parent.root;
        internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set => localPosition = parent == null ? value : Vector3.Scale(Quaternion.Inverse(parent.rotation) * (value - parent.position), parent.lossyScale.Inverse);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        /// <summary>With worldPositionStays, the world position, rotation and scale are kept.</summary>
        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            localScale = parent == null ? scale : Vector3.Scale(scale, parent.lossyScale.Inverse);
        }

        public void Translate(Vector3 translation) => position += rotation * translation;

        public void Rotate(float x, float y, float z) => localRotation = localRotation * Quaternion.Euler(x, y, z);

        public void Rotate(Vector3 eulers) => Rotate(eulers.x, eulers.y, eulers.z);

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal override Component Clone(GameObject owner)
        {
            var t = (Transform)base.Clone(owner);
            t.parentTransform = null;
            t.children = new List<Transform>();
            return t;
        }
    }

    public class RectTransform : Transform { }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal Vector3 Inverse => new Vector3(1 / x, 1 / y, 1 / z);
    }

    /// <summary>Euler angles in degrees, applied z, then x, then y.</summary>
    public struct Quaternion
    {
        internal N.Quaternion q;

        public static Quaternion identity => new Quaternion { q = N.Quaternion.Identity };

        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180) };

        /// <summary>The angle in degrees that it turns by, about whatever axis.</summary>
        public float angle => 2 * MathF.Acos(Math.Min(1, Math.Abs(q.W))) * 180 / MathF.PI;

        internal static Quaternion Inverse(Quaternion r) => new Quaternion { q = N.Quaternion.Inverse(r.q) };
        internal static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new Quaternion { q = N.Quaternion.Slerp(a.q, b.q, t) };

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };

        public static Vector3 operator *(Quaternion r, Vector3 v)
        {
            var n = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), r.q);
            return new Vector3(n.X, n.Y, n.Z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color red => new Color(1, 0, 0);
        public static Color black => new Color(0, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public static Color magenta => new Color(1, 0, 1);

        /// <summary>
        /// The comparison here is exact, component by component; Unity's Color equality allows a
        /// tiny difference.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && this == c;
        public override int GetHashCode() => (r, g, b, a).GetHashCode();

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        /// <summary>max is excluded.</summary>
        public static int Range(int min, int max) => generator.Next(min, max);
    }

    public static class Time
    {
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
    }

    public static class Input
    {
        /// <summary>
        /// In this stub only button 0 ever reports a press, and only while Engine.Tapped is set;
        /// Unity reports every mouse button.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && Engine.Tapped;
    }

    /// <summary>Set by the start from its arguments.</summary>
    public static class Screen
    {
        /// <summary>
        /// Plain writable fields here, set by Scene.Build; Unity's Screen.width and height are
        /// read-only properties.
        /// </summary>
        public static int width = 720, height = 1280;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Engine.Log.Add("warning: " + message);
        public static void LogError(object message) => Engine.Log.Add("error: " + message);
    }

    public static class Application
    {
        /// <summary>
        /// A fixed value in this stub; Unity takes it from the player settings.
        /// </summary>
        public static string identifier => "com.example.knifegame";

        public static void OpenURL(string url) => Engine.Log.Add("open " + url);
    }

    /// <summary>Kept in a file of "key=value" lines: PLAYERPREFS in the environment names it, or path is set.</summary>
    public static class PlayerPrefs
    {
        public static string path = Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "PlayerPrefs.txt";
        static Dictionary<string, int> values;
        static string loadedFrom;

        static Dictionary<string, int> Values()
        {
            if (loadedFrom != path)
            {
                loadedFrom = path;
                values = File.Exists(path)
                    ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
                    : new Dictionary<string, int>();
            }
            return values;
        }

        public static int GetInt(string key) => Values().GetValueOrDefault(key);

        public static void SetInt(string key, int value) => Values()[key] = value;

        /// <summary>
        /// The file is written only when Save is called; Unity also writes preferences to disk when
        /// the application quits.
        /// </summary>
        public static void Save() => File.WriteAllLines(path, Values().Select(p => p.Key + "=" + p.Value));
    }

    /// <summary>The start adds the assets; a GameObject added is a prefab, outside the scene.</summary>
    public static class Resources
    {
        static Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Add<T>(string path, T asset) where T : Object
        {
            if (asset is GameObject go) go.asset = true;
            assets[path] = asset;
            return asset;
        }

        public static Object Load(string path) => assets.GetValueOrDefault(path);

        public static Object Load(string path, Type systemTypeInstance) =>
            systemTypeInstance.IsInstanceOfType(Load(path)) ? Load(path) : null;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
    }

    /// <summary>A box the size of the object's scale, centred on its position.</summary>
    public class Collider : Behaviour { }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        internal Vector3 velocity;
    }

    public class Animator : Behaviour { }

    public class ParticleSystem : Component { }

    public class Canvas : Behaviour { }

    public class Sprite : Object { }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
    }

    /// <summary>Plays nothing: the loop advances time while playing; at the clip's end it stops and time goes back to 0.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float time;
        public bool isPlaying { get; internal set; }

        public void Play()
        {
            time = 0;
            isPlaying = true;
            Engine.Log.Add("sound " + clip.name + (AudioListener.volume == 0 ? " (muted)" : ""));
        }

        public void Stop()
        {
            time = 0;
            isPlaying = false;
            Engine.Log.Add("stop " + clip?.name);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime
    {
        internal float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }
}
