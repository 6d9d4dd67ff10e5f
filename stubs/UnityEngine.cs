// Stand-in for the Unity engine, which hosts the scripts and is not rebuilt: the members that the
// scripts call, run frame by frame on simulated time, and Engine, the host's part (not Unity's).
// What a player would see or hear (texts, clips, the active scene) and the log are printed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The host's part: frames, the log, the build settings and a clean world.</summary>
    public static class Engine
    {
        public const float step = 0.02f;
        public static int frameCount { get; private set; }
        public static float time => frameCount * step;
        public static readonly List<string> log = new List<string>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        public static void Print(string line)
        {
            log.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Build-settings scene paths; the first is loaded and active.</summary>
        public static void SetBuildScenes(params string[] paths)
        {
            SceneManager.build = paths.ToList();
            SceneManager.loaded = new List<Scene> { new Scene(Path.GetFileNameWithoutExtension(paths[0]), paths[0]) };
            SceneManager.active = SceneManager.loaded[0];
        }

        public static void Reset()
        {
            objects.ToList().ForEach(Object.Destroy);
            coroutines.Clear();
            Input.held.Clear();
            log.Clear();
        }

        public static void Frame()
        {
            frameCount++;
            var behaviours = objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                if (b.Call("Start") is IEnumerator routine) b.StartCoroutine(routine);
            }

            foreach (var b in behaviours.Where(b => b)) b.Call("Update");
            foreach (var c in coroutines.ToList())
                if (!c.done && c.frame < frameCount && !(c.routine.Current is YieldInstruction y && y.keepWaiting))
                    Step(c);
        }

        public static void Run(float seconds)
        {
            for (float end = time + seconds; time < end;) Frame();
        }

        internal static Coroutine Start(IEnumerator routine, Component owner)
        {
            var c = new Coroutine { routine = routine, owner = owner };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.frame = frameCount;
            try
            {
                if (c.routine.MoveNext()) return;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            End(c);
        }

        internal static void End(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
        }
    }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b) =>
            ReferenceEquals(a, b) || (a is null || a.destroyed) && (b is null || b.destroyed);

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        /// <summary>
        /// Destruction happens at once here, OnDestroy included, while Unity delays it until after
        /// the current Update loop.
        /// </summary>
        public static void Destroy(Object o) => o.OnDestroyed();
        internal virtual void OnDestroyed() => destroyed = true;

        public static T FindObjectOfType<T>() where T : Object =>
            Engine.objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        internal readonly List<IDisposable> disposables = new List<IDisposable>();
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        /// <summary>
        /// Inactive children are searched too, unlike Unity's default, which skips components on
        /// inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component =>
            GetComponent<T>() ?? transform.children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        internal override void OnDestroyed()
        {
            if (this is MonoBehaviour b && b.awake) b.Call("OnDestroy");
            base.OnDestroyed();
            gameObject.components.Remove(this);
            disposables.ForEach(d => d.Dispose());
            Engine.coroutines.Where(c => ReferenceEquals(c.owner, this)).ToList().ForEach(Engine.End);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awake, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(routine, this);

        public void StopCoroutine(Coroutine routine) => Engine.End(routine);

        internal void Awaken()
        {
            if (awake) return;
            awake = true;
            Call("Awake");
        }

        /// <summary>Calls a message such as Update; an exception is logged as an error.</summary>
        internal object Call(string message)
        {
            try
            {
                return GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        /// <summary>Awake runs at once on an active object, else when it is activated.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            if (component is Transform t)
            {
                components.Remove(transform);
                transform = t;
            }

            components.Add(component);
            if (activeSelf && component is MonoBehaviour b) b.Awaken();
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() where T : Component => components.OfType<T>().ToArray();

        /// <summary>
        /// No OnEnable or OnDisable message is sent, as Unity would send, and the finds here check
        /// only an object's own active flag, not its parents'.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Awaken());
        }

        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.objects.FirstOrDefault(o => o.activeSelf && o.tag == tag);

        internal override void OnDestroyed()
        {
            components.ToList().ForEach(Destroy);
            base.OnDestroyed();
            Engine.objects.Remove(this);
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// A plain field not tied to the parent: moving a parent leaves its children's positions
        /// unchanged, unlike Unity's world-space position.
        /// </summary>
        public Vector3 position;

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
            }
        }

        /// <summary>
        /// Matches direct children by name only; Unity's Find also accepts a path such as "a/b".
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition, sizeDelta;
    }

    public record struct Vector2(float x, float y);

    public record struct Vector3(float x, float y, float z);

    public record struct Color(float r, float g, float b, float a);

    public static class Debug
    {
        public static void Log(object message) => Engine.Print(message.ToString());
        public static void LogError(object message) => Engine.Print("error: " + message);
    }

    public static class Input
    {
        /// <summary>The buttons that the host holds down.</summary>
        public static readonly HashSet<string> held = new HashSet<string>();

        /// <summary>
        /// An unknown button name gives false here, whereas Unity throws an ArgumentException for a
        /// button not set up in the input manager.
        /// </summary>
        public static bool GetButton(string buttonName) => held.Contains(buttonName);
    }

    public static class Screen
    {
        public static int width = 1920;
    }

    public static class Resources
    {
        /// <summary>
        /// Does nothing and returns nothing, while Unity's starts an unload and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class YieldInstruction
    {
        internal virtual bool keepWaiting => false;
    }

    public class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal Component owner;
        internal int frame;
        internal bool done;
        internal override bool keepWaiting => !done;
    }

    public class WaitForSeconds : YieldInstruction
    {
        private readonly float end;
        public WaitForSeconds(float seconds) => end = Engine.time + seconds;
        internal override bool keepWaiting => Engine.time < end;
    }

    public class WaitUntil : YieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        internal override bool keepWaiting => !predicate();
    }

    public class WaitWhile : YieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        internal override bool keepWaiting => predicate();
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>
        /// channels and stream are ignored.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    /// <summary>Plays from Play until Stop or, without loop, until the clip's length has played.</summary>
    public class AudioSource : Component
    {
        private bool playing;
        private float startTime;
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop;
        public AudioMixerGroup outputAudioMixerGroup;

        public bool isPlaying => playing && (loop || Engine.time < startTime + clip.length / pitch);

        public void Play()
        {
            playing = true;
            startTime = Engine.time;
            Engine.Print("play " + clip.name);
        }

        public void Stop()
        {
            if (isPlaying) Engine.Print("stop " + clip.name);
            playing = false;
        }

        public void PlayOneShot(AudioClip clip) => Engine.Print("play " + clip.name);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        private readonly AudioMixerGroup[] groups;
        private readonly Dictionary<string, float> exposedParameters;

        public AudioMixer(string[] groups, params string[] exposedParameters)
        {
            this.groups = groups.Select(g => new AudioMixerGroup { name = g }).ToArray();
            this.exposedParameters = exposedParameters.ToDictionary(p => p, p => 0f);
        }

        public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name.Contains(subPath)).ToArray();

        public bool SetFloat(string name, float value)
        {
            if (!exposedParameters.ContainsKey(name)) return false;
            exposedParameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => exposedParameters.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Serialization
{
    // The scripts import this namespace and use none of its members.
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public record struct Scene(string name, string path);

    /// <summary>Done from the frame after it starts.</summary>
    public class AsyncOperation
    {
        private readonly int frame = Engine.frameCount;
        /// <summary>
        /// Done on the next frame, however long a real load would take.
        /// </summary>
        public bool isDone => Engine.frameCount > frame;
    }

    /// <summary>Scenes are names and paths: loading one puts nothing into the world.</summary>
    public static class SceneManager
    {
        internal static List<string> build = new List<string>();
        internal static List<Scene> loaded = new List<Scene>();
        internal static Scene active;

        public static int sceneCountInBuildSettings => build.Count;
        public static Scene GetActiveScene() => active;
        public static Scene GetSceneByName(string name) => loaded.FirstOrDefault(s => s.name == name);

        public static bool SetActiveScene(Scene scene)
        {
            if (!loaded.Contains(scene)) return false;
            active = scene;
            Engine.Print("scene " + scene.name);
            return true;
        }

        /// <summary>
        /// mode is ignored: the scene is always added to the loaded ones, whereas
        /// LoadSceneMode.Single in Unity unloads the scenes already loaded.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var path = build.FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == sceneName);
            if (path == null)
            {
                Debug.LogError("Scene '" + sceneName + "' is not in the build settings");
                return null;
            }

            loaded.Add(new Scene(sceneName, path));
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            loaded.Remove(scene);
            return new AsyncOperation();
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => SceneManager.build[buildIndex];
    }
}

namespace UnityEngine.UI
{
    /// <summary>Its rectTransform's height follows its number of lines.</summary>
    public class Text : Component
    {
        public const float lineHeight = 20f;
        private string _text;
        public Color color = new Color(1f, 1f, 1f, 1f);
        public RectTransform rectTransform => (RectTransform)transform;

        public string text
        {
            get => _text;
            set
            {
                _text = value;
                // Unity's Text leaves its RectTransform's size alone; here the height follows the
                // line count, so "a\nb\nc\nd" gives 4 × 20 = 80.
                rectTransform.sizeDelta = rectTransform.sizeDelta with { y = value.Split('\n').Length * lineHeight };
                Engine.Print(name + ": " + value);
            }
        }
    }
}
