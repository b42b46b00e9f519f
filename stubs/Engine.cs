// Stand-in for the Unity engine: the scene, the frame loop, time, input, coroutines and scene loading.
// Engine is the host's side: the program that plays the game runs the frames and hands input on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
    public static class Engine
    {
        /// <summary>
        /// Each frame advances time by this many seconds.
        /// </summary>
        public const float FrameTime = 0.02f;

        /// <summary>
        /// Builds the named scene's objects; SceneManager.LoadScene hands the name to it.
        /// </summary>
        public static Action<string> SceneBuilder;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static IReadOnlyList<GameObject> SceneObjects => objects;

        /// <summary>
        /// Takes an object and its children out of the scene, to serve as a prefab asset.
        /// </summary>
        public static void MakePrefab(GameObject prefab)
        {
            objects.Remove(prefab);
            foreach (Transform child in prefab.transform.children)
                MakePrefab(child.gameObject);
        }

        /// <summary>
        /// A left click at this screen point during the next frame.
        /// </summary>
        public static void Click(float x, float y)
        {
            Input.mouseDown = true;
            Input.mousePosition = new Vector3(x, y, 0f);
        }

        /// <summary>
        /// This key goes down during the next frame.
        /// </summary>
        public static void KeyDown(KeyCode key) => Input.keysDown.Add(key);

        /// <summary>
        /// One frame: Start for each behaviour that has not started, Update for each, then the
        /// coroutines, as Unity orders them.
        /// </summary>
        public static void Frame()
        {
            Time.Advance(FrameTime);
            foreach (MonoBehaviour behaviour in LiveBehaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in LiveBehaviours().Where(b => b.started && !b.destroyed))
                Send(behaviour, "Update");
            foreach (Coroutine coroutine in coroutines.ToList())
                Guard(coroutine.Resume);
            coroutines.RemoveAll(c => c.done);
            Input.Clear();
        }

        /// <summary>
        /// Runs frames for this many seconds of real time.
        /// </summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames; i++)
                Frame();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            // As in Unity, the coroutine runs up to its first yield at once.
            coroutine.Step();
            if (!coroutine.done)
                coroutines.Add(coroutine);
            return coroutine;
        }

        internal static void Remove(GameObject gameObject)
        {
            gameObject.destroyed = true;
            objects.Remove(gameObject);
            foreach (Component component in gameObject.components)
                component.destroyed = true;
            foreach (Transform child in gameObject.transform.children)
                Remove(child.gameObject);
        }

        internal static void LoadScene(string sceneName)
        {
            foreach (GameObject gameObject in objects.ToList())
                Remove(gameObject);
            coroutines.Clear();
            SceneBuilder?.Invoke(sceneName);
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList();
        }

        // Start and Update are found by name, private or not, as Unity finds them.
        static void Send(MonoBehaviour behaviour, string message)
        {
            (Type, string) key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type type = key.Item1; method == null && type != null; type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            if (method != null)
                Guard(() => method.Invoke(behaviour, null));
        }

        // As in Unity, an exception in a script is logged and the frame goes on.
        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine((e as TargetInvocationException)?.InnerException ?? e);
            }
        }
    }
}

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            frameCount++;
            realtimeSinceStartup += seconds;
            deltaTime = seconds * timeScale;
            time += deltaTime;
        }
    }

    public static class Input
    {
        internal static bool mouseDown;
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        internal static void Clear()
        {
            mouseDown = false;
            keysDown.Clear();
        }
    }

    public enum KeyCode
    {
        R = 114
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        Func<bool> waitIsOver;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>
        /// Goes on to the next yield once what it waits for is over; a destroyed owner ends it.
        /// </summary>
        internal void Resume()
        {
            if (!owner)
                done = true;
            else if (waitIsOver())
                Step();
        }

        internal void Step()
        {
            if (!routine.MoveNext())
            {
                done = true;
                return;
            }
            switch (routine.Current)
            {
                case WaitForSeconds wait:
                    float until = Time.time + wait.seconds;
                    waitIsOver = () => Time.time >= until;
                    break;
                case WaitForSecondsRealtime wait:
                    float realUntil = Time.realtimeSinceStartup + wait.seconds;
                    waitIsOver = () => Time.realtimeSinceStartup >= realUntil;
                    break;
                default:
                    // Anything else waits for the next frame.
                    int frame = Time.frameCount;
                    waitIsOver = () => Time.frameCount > frame;
                    break;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Ends every object of the current scene, with its coroutines, and has the host build the
        /// named scene.
        /// </summary>
        public static void LoadScene(string sceneName) => UnityStandIn.Engine.LoadScene(sceneName);
    }
}
