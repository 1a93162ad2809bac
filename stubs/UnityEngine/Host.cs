// Stand-in for part of the Unity engine: the player loop (life cycle messages, frames, coroutines, deferred
// Destroy), Time, Input, Debug, Application and the scene's roots. Host is what the start drives it with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        private const double FrameSeconds = 1.0 / 60;
        internal static bool started, quit, inFixedStep;
        internal static int frame, tick, lastId;
        internal static double time, fixedTime;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly Dictionary<int, Object> objects = new Dictionary<int, Object>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static string dataPath;

        private enum Phase { Fixed, Update, EndOfFrame }

        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public object wait;
            public int tick, frame;
            public double since;
        }

        /// <summary>Forgets every object, as a fresh player would be; instance ids count from 1 again.</summary>
        public static void Reset()
        {
            foreach (Object o in objects.Values) o.destroyed = true;
            roots.Clear(); components.Clear(); pendingDestroy.Clear(); objects.Clear(); resources.Clear(); routines.Clear();
            started = quit = inFixedStep = false;
            frame = tick = lastId = 0;
            time = fixedTime = 0;
            Input.ClearFrame();
            Input.mousePosition = new Vector3();
        }

        internal static int Register(Object o)
        {
            objects[++lastId] = o;
            return lastId;
        }

        /// <summary>Makes a root object a prefab asset: outside the scene, never found, never sent messages.</summary>
        public static void MarkAsset(GameObject root)
        {
            root.asset = true;
            roots.Remove(root);
        }

        public static void AddResource(string path, Object asset) => resources[path] = asset;

        public static string PersistentDataPath
        {
            set => dataPath = value;
        }

        public static bool QuitRequested => quit;

        public static void SetMouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0);

        public static void PressMouse() => Input.buttonDown = true;

        public static void ReleaseMouse() => Input.buttonUp = true;

        public static void PressKey(string key) => Input.keys.Add(key);

        /// <summary>Sends Awake and OnEnable to the scripts of every active object of the scene.</summary>
        public static void StartScene()
        {
            started = true;
            foreach (GameObject root in roots.ToList())
                if (root.activeInHierarchy) Activate(root);
        }

        /// <summary>Runs one frame; ui runs first in the update phase, as the event system does.</summary>
        public static void RunFrame(Action ui = null)
        {
            frame++;
            tick++;
            for (int i = 0; i < components.Count; i++)
            {
                if (components[i] is MonoBehaviour script && script.onEnableSent && !script.startSent && Object.Alive(script))
                {
                    script.startSent = true;
                    Send(script, "Start");
                }
            }
            while (fixedTime + Time.fixedDeltaTime <= time + 1e-9)
            {
                fixedTime += Time.fixedDeltaTime;
                inFixedStep = true;
                tick++;
                SendAll("FixedUpdate");
                foreach (Rigidbody body in components.OfType<Rigidbody>().ToList())
                    if (Object.Alive(body) && body.gameObject.activeInHierarchy) body.Step(Time.fixedDeltaTime);
                inFixedStep = false;
                Resume(Phase.Fixed);
            }
            tick++;
            if (ui != null) Guard(ui);
            // Only FixedUpdate, Update and these coroutine phases run. Unity's player loop also
            // sends LateUpdate after Update and renders before the end of the frame.
            SendAll("Update");
            Resume(Phase.Update);
            Resume(Phase.EndOfFrame);
            DestroyPending();
            Input.ClearFrame();
            time += FrameSeconds;
        }

        internal static void Log(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            string where = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Debug.Log(e.GetType().Name + ": " + e.Message + (where != null ? " " + where : ""));
        }

        private static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Log(e); }
        }

        private static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            return messages[(type, name)] = found;
        }

        private static void Send(MonoBehaviour script, string name)
        {
            MethodInfo method = Message(script.GetType(), name);
            if (method != null) Guard(() => method.Invoke(script, null));
        }

        private static void SendAll(string name)
        {
            foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToList())
                if (script.startSent && script.onEnableSent && Object.Alive(script)) Send(script, name);
        }

        internal static void Enable(MonoBehaviour script)
        {
            if (!script.enabled || script.onEnableSent) return;
            if (!script.awoken)
            {
                script.awoken = true;
                Send(script, "Awake");
            }
            script.onEnableSent = true;
            Send(script, "OnEnable");
        }

        internal static void Disable(MonoBehaviour script)
        {
            if (!script.onEnableSent) return;
            script.onEnableSent = false;
            Send(script, "OnDisable");
        }

        /// <summary>Awake and OnEnable to the scripts of every object under root that is now active.</summary>
        internal static void Activate(GameObject root)
        {
            if (!root.activeInHierarchy) return;
            foreach (MonoBehaviour script in root.components.OfType<MonoBehaviour>().ToList()) Enable(script);
            foreach (Transform child in root.transform) Activate(child.gameObject);
        }

        /// <summary>OnDisable to the scripts under root that were enabled.</summary>
        internal static void Disable(GameObject root)
        {
            if (!root.activeSelf) return;
            foreach (MonoBehaviour script in root.components.OfType<MonoBehaviour>().ToList()) Disable(script);
            foreach (Transform child in root.transform) Disable(child.gameObject);
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            if (!Object.Alive(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.Log("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Routine routine = new Routine { owner = owner, body = body };
            if (Step(routine)) routines.Add(routine);
            return new Coroutine();
        }

        /// <summary>Runs the routine up to its next yield; false once it has ended or thrown.</summary>
        private static bool Step(Routine routine)
        {
            try
            {
                if (!routine.body.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Log(e);
                return false;
            }
            routine.wait = routine.body.Current;
            routine.tick = tick;
            routine.frame = frame;
            routine.since = time;
            return true;
        }

        private static bool Ready(Routine r, Phase phase)
        {
            switch (r.wait)
            {
                case WaitForFixedUpdate _: return phase == Phase.Fixed && tick > r.tick;
                case WaitForEndOfFrame _: return phase == Phase.EndOfFrame && tick > r.tick;
                case WaitForSeconds w: return phase == Phase.Update && tick > r.tick && time - r.since >= w.seconds - 1e-6;
                case WaitUntil w: return phase == Phase.Update && tick > r.tick && w.predicate();
                // Any other yielded value resumes on the next frame's update, including a
                // Coroutine returned by StartCoroutine. Unity instead waits until a yielded
                // Coroutine has finished.
                default: return phase == Phase.Update && frame > r.frame;
            }
        }

        private static void Resume(Phase phase)
        {
            tick++;
            foreach (Routine routine in routines.ToList())
            {
                if (!routines.Contains(routine) || !Ready(routine, phase)) continue;
                if (!Step(routine)) routines.Remove(routine);
            }
        }

        internal static void StopRoutines(MonoBehaviour owner)
        {
            routines.RemoveAll(r => r.owner == owner);
        }

        internal static void StopInactiveRoutines()
        {
            routines.RemoveAll(r => !Object.Alive(r.owner) || !r.owner.gameObject.activeInHierarchy);
        }

        private static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                Object target = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                if (!Object.Alive(target)) continue;
                if (target is GameObject go)
                {
                    if (go.InScene && go.activeInHierarchy) Disable(go);
                    go.transform.SetParent(null);
                    roots.Remove(go);
                    MarkDestroyed(go);
                }
                else if (target is Component component)
                {
                    if (component is MonoBehaviour script) Disable(script);
                    component.gameObject.components.Remove(component);
                    components.Remove(component);
                    component.destroyed = true;
                }
                else target.destroyed = true;
            }
            StopInactiveRoutines();
        }

        /// <summary>OnDestroy to the scripts under go that were awoken, as each is marked destroyed.</summary>
        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component component in go.components)
            {
                if (component is MonoBehaviour script && script.awoken) Send(script, "OnDestroy");
                component.destroyed = true;
                components.Remove(component);
            }
            foreach (Transform child in go.transform) MarkDestroyed(child.gameObject);
        }

        internal static GameObject Find(string path)
        {
            string[] steps = path.TrimStart('/').Split('/');
            IEnumerable<GameObject> starts = path.StartsWith("/") ? roots.Where(r => r.activeSelf) : roots.SelectMany(Active);
            foreach (GameObject start in starts)
            {
                if (start.name != steps[0]) continue;
                GameObject found = start;
                foreach (string step in steps.Skip(1))
                {
                    found = found?.transform.children.Select(c => c.gameObject).FirstOrDefault(c => c.activeSelf && c.name == step);
                }
                if (found != null) return found;
            }
            return null;
        }

        private static IEnumerable<GameObject> Active(GameObject go)
        {
            if (!go.activeSelf) yield break;
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
                foreach (GameObject inner in Active(child.gameObject)) yield return inner;
        }
    }

    public static class Time
    {
        public static float time => (float)(Host.inFixedStep ? Host.fixedTime : Host.time);
        /// <summary>
        /// The frame step is a fixed 1/60 s, matching the 1/60 s that RunFrame adds to the clock
        /// each frame, whereas Unity measures the real time between frames.
        /// </summary>
        public static float deltaTime => Host.inFixedStep ? fixedDeltaTime : 1f / 60;
        public static float fixedTime => (float)Host.fixedTime;
        /// <summary>
        /// This is a fixed 0.02 that cannot be set, whereas Unity's Time.fixedDeltaTime is
        /// settable.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Input
    {
        internal static bool buttonDown, buttonUp;
        internal static readonly HashSet<string> keys = new HashSet<string>();

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Only the left button, 0, is ever reported, whereas Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && buttonDown;

        public static bool GetMouseButtonUp(int button) => button == 0 && buttonUp;

        public static bool GetKeyDown(string name) => keys.Contains(name);

        internal static void ClearFrame()
        {
            buttonDown = buttonUp = false;
            keys.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>
        /// This only sets a flag that the frame loop and Player read, so the current frame and
        /// command finish, whereas Unity's player closes the application.
        /// </summary>
        public static void Quit() => Host.quit = true;

        public static string persistentDataPath
        {
            get
            {
                // Without --data this is one fixed folder under the user's home, whereas Unity
                // derives the path from the platform and the project's company and product names.
                string path = Host.dataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "DefaultCompany", "Assemblies");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public GameObject[] GetRootGameObjects() => Host.roots.ToArray();
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}
