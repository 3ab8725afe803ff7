// Stand-in for the Unity engine (namespace UnityEngine): only the members that src/ calls, plus the host
// side (Engine, and Input, Screen and Application.dataPath set from outside) with which example/ loads
// scenes, feeds input and runs frames. No rendering, no physics solving: contacts come from the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public class SerializeField : Attribute { }
    public class ExecuteInEditMode : Attribute { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => $"({x:0.000}, {y:0.000})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        internal N.Vector3 Num => new N.Vector3(x, y, z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        Quaternion(N.Quaternion q) { x = q.X; y = q.Y; z = q.Z; w = q.W; }
        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);
        internal N.Quaternion Num => new N.Quaternion(x, y, z, w);

        // Degrees, turned about z, then x, then y, as the engine does.
        internal static Quaternion Euler(Vector3 e) =>
            new Quaternion(N.Quaternion.CreateFromYawPitchRoll(e.y * MathF.PI / 180, e.x * MathF.PI / 180, e.z * MathF.PI / 180));

        // The rotation that turns the z axis to forward, with its y axis as near to up as it can be.
        internal static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            var f = N.Vector3.Normalize(forward.Num);
            var r = N.Vector3.Normalize(N.Vector3.Cross(up.Num, f));
            var u = N.Vector3.Cross(f, r);
            return new Quaternion(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1)));
        }

        internal static Quaternion Multiply(Quaternion a, Quaternion b) => new Quaternion(a.Num * b.Num);
        public override string ToString() => $"({x:0.000}, {y:0.000}, {z:0.000}, {w:0.000})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color black => new Color(0, 0, 0);
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>
        /// NextDouble never returns 1, so value lies in [0, 1) here, while Unity's Random.value can
        /// return 1.
        /// </summary>
        public static float value => (float)random.NextDouble();
        public static float Range(float min, float max) => min + value * (max - min);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    /// <summary>Set by the host: the keys held by name, the tilt, and a tap (mouse button 0 up) for one frame.</summary>
    public static class Input
    {
        public static readonly HashSet<string> keys = new HashSet<string>();
        public static Vector3 acceleration { get; set; }
        public static bool mouseUp;
        public static bool GetKey(string name) => keys.Contains(name);
        /// <summary>
        /// Only button 0 ever reports an up. Unity reports the other mouse buttons too.
        /// </summary>
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
    }

    public static class Screen
    {
        public static int width = 768, height = 1024;
    }

    public static class Application
    {
        public static string dataPath = ".";
        public static void LoadLevel(int index) => Engine.pending = index;
        public static void LoadLevel(string name) => Engine.pending = name;
        public static void Quit() => Engine.quit = true;
    }

    /// <summary>Kept as key=value lines in PlayerPrefs.txt in the data folder, so they outlive the program.</summary>
    public static class PlayerPrefs
    {
        static string file => Path.Combine(Application.dataPath, "PlayerPrefs.txt");
        /// <summary>
        /// Unity keeps prefs in a platform store. Here the file is re-read on each call and
        /// rewritten on each SetInt, so a value is on disk at once.
        /// </summary>
        static Dictionary<string, int> Read() => File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();
        public static bool HasKey(string key) => Read().ContainsKey(key);
        public static int GetInt(string key) => Read().TryGetValue(key, out var v) ? v : 0;
        public static void SetInt(string key, int value)
        {
            var prefs = Read();
            prefs[key] = value;
            File.WriteAllLines(file, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class RenderSettings
    {
        public static Color ambientLight;
    }

    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// The cast means a component passed as the original throws InvalidCastException here,
        /// where Unity clones that component's object. Only OnEnable is sent; Unity also calls
        /// Awake.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var clone = Engine.Clone((GameObject)original);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (var g in clone.Tree().Where(g => g.activeInHierarchy).ToList())
                g.SendMessage("OnEnable");
            return clone;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene = true;
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Renderer renderer => GetComponent<Renderer>();
        public Collider collider => GetComponent<Collider>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();

        internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);

        /// <summary>
        /// Unity calls Awake at once, and OnEnable on an active object. This stub calls neither,
        /// and Start comes later from Engine.Frame.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Depth first, on active objects only.</summary>
        public T GetComponentInChildren<T>() where T : class =>
            activeInHierarchy ? GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null) : null;

        public void SetActive(bool value)
        {
            var wasActive = Tree().Where(g => g.activeInHierarchy).ToList();
            activeSelf = value;
            foreach (var g in Tree().Where(g => g.inScene && g.activeInHierarchy != wasActive.Contains(g)).ToList())
                g.SendMessage(value ? "OnEnable" : "OnDisable");
        }

        /// <summary>Calls the method of that name, private ones too, on each behaviour of this object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
                Engine.Call(behaviour, methodName, value);
        }

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;
        public GameObject gameObject { get => _gameObject; internal set => _gameObject = value; }
        public Transform transform => gameObject.transform;
        public Renderer renderer => gameObject.renderer;
        public Collider collider => gameObject.collider;
        public AudioSource audio => GetComponent<AudioSource>();
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;

        /// <summary>Setting it keeps the world position.</summary>
        public Transform parent
        {
            get => _parent;
            set
            {
                var world = position;
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
                position = world;
            }
        }

        public Vector3 position
        {
            // Only offsets are added. The parent's rotation and scale are ignored, unlike in
            // Unity, and rotation is not combined with the parent's.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void Rotate(Vector3 eulers) => rotation = Quaternion.Multiply(rotation, Quaternion.Euler(eulers));
        public void LookAt(Transform target, Vector3 worldUp) => rotation = Quaternion.LookRotation(target.position - position, worldUp);
    }

    public class MonoBehaviour : Component
    {
        [NonSerialized] internal bool started;

        /// <summary>
        /// A yield other than WaitForSeconds is due at once, so it resumes within the same frame's
        /// timer loop. Unity waits a frame for yield return null. Nothing is returned.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Step(this, routine);
        public void Invoke(string methodName, float time) => Engine.After(time, () => Engine.Call(this, methodName, null));
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Camera : Component
    {
        public float fieldOfView = 60;
        public Color backgroundColor;
        public static Camera main => Engine.objects.FirstOrDefault(g => g.tag == "MainCamera" && g.activeInHierarchy)?.GetComponent<Camera>();
    }

    public class Light : Component { }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        [NonSerialized] bool ownMaterial;

        /// <summary>On first use, a copy of the shared material that this renderer alone uses.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial) sharedMaterial = new Material(sharedMaterial);
                ownMaterial = true;
                return sharedMaterial;
            }
            set { sharedMaterial = value; ownMaterial = true; }
        }
    }

    public class Material : Object
    {
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(string name) => this.name = name;
        public Material(Material source)
        {
            name = source.name;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
        public float GetFloat(string propertyName) => floats.TryGetValue(propertyName, out var value) ? value : 0;
    }

    public class Texture2D : Object
    {
        readonly int width, height;
        readonly byte[] rgba;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            rgba = new byte[width * height * 4];
        }

        /// <summary>y = 0 is the bottom row.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            int i = ((height - 1 - y) * width + x) * 4;
            rgba[i] = (byte)(color.r * 255);
            rgba[i + 1] = (byte)(color.g * 255);
            rgba[i + 2] = (byte)(color.b * 255);
            rgba[i + 3] = (byte)(color.a * 255);
        }

        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            using var png = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
            return png.ToArray();
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) => this.name = name;
    }

    /// <summary>The sound device: a line for each one-shot sound, with the clip and the volume.</summary>
    public class AudioSource : Component
    {
        float _volume = 1;
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        public float volume { get => _volume; set => _volume = Math.Clamp(value, 0, 1); }
        /// <summary>
        /// isPlaying stays true until Stop, while Unity clears it when the clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => Console.WriteLine($"sound: {clip.name} volume {volume:0.##}");
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public class Collision
    {
        public GameObject gameObject { get; }
        public Collision(GameObject other) => gameObject = other;
    }

    /// <summary>
    /// The host side: the scene's objects, one frame at a time, the engine's messages, game-time timers,
    /// and the scene load that a script asks for, handed to the host's loader at the end of the frame.
    /// </summary>
    public static class Engine
    {
        public static readonly List<GameObject> objects = new List<GameObject>();
        public static Action<object> loader;
        public static object pending;
        public static bool quit;
        static double now;
        static readonly List<(double due, Action action)> timers = new List<(double, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(MonoBehaviour behaviour, string name, object value)
        {
            var key = (behaviour.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = key.Item1.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { value });
        }

        internal static void After(float seconds, Action action) => timers.Add((now + seconds, action));

        internal static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                After((routine.Current as WaitForSeconds)?.seconds ?? 0, () => Step(owner, routine));
        }

        /// <summary>Takes the object and its children out of the scene: it is then a prefab.</summary>
        public static void Prefab(GameObject root)
        {
            foreach (var g in root.Tree())
            {
                g.inScene = false;
                objects.Remove(g);
            }
        }

        /// <summary>The old scene's objects go: OnDisable runs on the active ones; timers end.</summary>
        public static void Unload()
        {
            // Only OnDisable is sent; Unity also sends OnDestroy when a scene goes.
            foreach (var g in objects.Where(g => g.activeInHierarchy).ToList())
                g.SendMessage("OnDisable");
            objects.ForEach(g => g.inScene = false);
            objects.Clear();
            timers.Clear();
        }

        /// <summary>Copies the hierarchy and its components' fields; references into it point into the copy.</summary>
        internal static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var g in original.Tree())
            {
                var copy = new GameObject(g.name) { tag = g.tag, activeSelf = g.activeSelf };
                copy.components.Clear();
                map[g] = copy;
                foreach (var component in g.components)
                {
                    var c = (Component)Activator.CreateInstance(component.GetType());
                    c.gameObject = copy;
                    copy.components.Add(c);
                    map[component] = c;
                }
                if (g != original)
                    copy.transform.parent = (Transform)map[g.transform.parent];
            }
            foreach (var (from, to) in map.Where(p => p.Key is Component))
                for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.IsNotSerialized)
                            field.SetValue(to, Map(field.GetValue(from), map));
            var root = (GameObject)map[original];
            root.name += "(Clone)";
            return root;
        }

        static object Map(object value, Dictionary<object, object> map)
        {
            if (value != null && map.TryGetValue(value, out var mapped)) return mapped;
            if (!(value is Object[] array)) return value;
            var copy = (Object[])array.Clone();
            for (int i = 0; i < copy.Length; i++) copy[i] = (Object)Map(copy[i], map);
            return copy;
        }

        /// <summary>
        /// One frame of dt seconds: Start for behaviours not yet started, rigidbodies move by velocity,
        /// Update, then due invokes and coroutines; a scene load asked for goes to the loader last.
        /// </summary>
        public static void Frame(float dt)
        {
            Time.deltaTime = dt;
            now += dt;
            var behaviours = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            bool Live(MonoBehaviour b) => b.gameObject.inScene && b.gameObject.activeInHierarchy;
            foreach (var b in behaviours.Where(b => !b.started && Live(b)))
            {
                b.started = true;
                Call(b, "Start", null);
            }
            foreach (var body in objects.Where(g => g.activeInHierarchy).Select(g => g.rigidbody).Where(r => r != null && !r.isKinematic).ToList())
                body.transform.position += body.velocity * dt;
            foreach (var b in behaviours.Where(Live))
                Call(b, "Update", null);
            for (var due = Due(); due.action != null; due = Due())
            {
                timers.Remove(due);
                due.action();
            }
            Input.mouseUp = false;
            if (pending != null)
            {
                var level = pending;
                pending = null;
                loader(level);
            }
        }

        static (double due, Action action) Due() => timers.Where(t => t.due <= now + 1e-6).OrderBy(t => t.due).FirstOrDefault();
    }
}
