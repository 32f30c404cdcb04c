// Part of the Unity stand-in: what the engine does between frames, and the calls a host (the example, the tests) uses to run frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal const string DontDestroyOnLoadScene = "DontDestroyOnLoad";

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> _pendingDestroys = new List<KeyValuePair<Object, float>>();
        static readonly List<InvokeCall> _invokes = new List<InvokeCall>();
        static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        internal static string ActiveSceneName = string.Empty;
        internal static string PendingScene;
        internal static AsyncOperation PendingSceneOperation;

        /// <summary>
        /// Each Frame call adds this constant step to Time, whatever real time has passed; Unity's
        /// frame delta follows the real time each frame takes.
        /// </summary>
        const float FrameStep = 1f / 30f;
        public static int SleepPerFrameMs;
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static string DataPath;

        class InvokeCall
        {
            public MonoBehaviour Target;
            public string Method;
            public float Time;
            public float Repeat;
        }

        public static void Frame()
        {
            Time.Advance(FrameStep);
            RunStarts();
            // FixedUpdate and the physics step run once per Frame call here; Unity runs them zero
            // or more times per frame on a separate fixed timestep, 0.02 s by default.
            ForEachLive("FixedUpdate");
            Physics.Step();
            ResumeCoroutines(Coroutine.Phase.Fixed);
            RunStarts();
            ForEachLive("Update");
            RunInvokes();
            ResumeCoroutines(Coroutine.Phase.Update);
            RunStarts();
            ForEachLive("LateUpdate");
            ResumeCoroutines(Coroutine.Phase.EndOfFrame);
            RunDestroys();
            RunSceneLoad();
            Input.EndFrame();
            if (SleepPerFrameMs > 0)
                Thread.Sleep(SleepPerFrameMs);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Frame();
        }

        public static void Seconds(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 1e-4f)
                Frame();
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f)
        {
            float end = Time.time + maxSeconds;
            DateTime realEnd = DateTime.UtcNow.AddSeconds(maxSeconds);
            while (!condition())
            {
                if (Time.time > end && DateTime.UtcNow > realEnd)
                    return false;
                Frame();
                if (SleepPerFrameMs == 0)
                    Thread.Sleep(1);
            }
            return true;
        }

        public static GameObject NewPrefab(string name)
        {
            return new GameObject(name, true);
        }

        public static void Register(string path, Object asset)
        {
            GameObject go = asset as GameObject ?? (asset is Component ? ((Component)asset).gameObject : null);
            if (go != null)
                MarkAsset(go);
            _assets[path] = asset;
        }

        internal static Object Asset(string path)
        {
            Object asset;
            return _assets.TryGetValue(path, out asset) ? asset : null;
        }

        public static void Quit()
        {
            foreach (MonoBehaviour b in LiveBehaviours())
                Call(b, "OnApplicationQuit");
            DestroyAll();
            PlayerPrefs.Save();
            Reset();
        }

        // Objects made by others' OnDestroy go too, else a singleton made then would outlive the run.
        static void DestroyAll()
        {
            List<GameObject> roots;
            while ((roots = _objects.Where(o => o.transform.parent == null && !o.IsDestroyed).ToList()).Count > 0)
                foreach (GameObject go in roots)
                    DestroyNow(go);
        }

        public static void Reset()
        {
            DestroyAll();
            _objects.Clear();
            _pendingDestroys.Clear();
            _invokes.Clear();
            _assets.Clear();
            Exceptions.Clear();
            ActiveSceneName = string.Empty;
            PendingScene = null;
            PendingSceneOperation = null;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Unload();
            SceneManager.Clear();
        }

        internal static void Track(GameObject go) { _objects.Add(go); }

        internal static void MarkAsset(GameObject go)
        {
            go.IsAsset = true;
            foreach (Transform child in go.transform)
                MarkAsset(child.gameObject);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return _objects.Where(o => o.IsLive).ToList();
        }

        internal static IEnumerable<Object> FindLive(Type type)
        {
            if (type == typeof(GameObject))
                return LiveObjects().Cast<Object>();
            return LiveObjects().SelectMany(o => o.ComponentsList).Where(c => type.IsInstanceOfType(c) && !c.IsDestroyed).Cast<Object>();
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            return _objects.Where(o => o.IsLive).SelectMany(o => o.ComponentsList.OfType<MonoBehaviour>()).ToList();
        }

        internal static void Refresh(GameObject go)
        {
            if (go.IsDestroyed)
                return;
            bool live = go.IsLive;
            foreach (MonoBehaviour b in go.ComponentsList.OfType<MonoBehaviour>().ToList())
            {
                if (b.IsDestroyed)
                    continue;
                if (live && !b.Awoken)
                {
                    b.Awoken = true;
                    Call(b, "Awake");
                }
                if (live && b.enabled && !b.EnabledFired && !b.IsDestroyed && go.IsLive)
                {
                    b.EnabledFired = true;
                    Call(b, "OnEnable");
                }
                else if ((!live || !b.enabled) && b.EnabledFired)
                {
                    b.EnabledFired = false;
                    Call(b, "OnDisable");
                }
                if (!live)
                    b.StopAllCoroutines();
            }
            foreach (Transform child in go.transform)
                Refresh(child.gameObject);
        }

        static void RunStarts()
        {
            List<MonoBehaviour> pending;
            while ((pending = LiveBehaviours().Where(b => !b.Started && b.enabled && !b.IsDestroyed && b.Awoken).ToList()).Count > 0)
            {
                foreach (MonoBehaviour b in pending)
                {
                    if (b.Started || b.IsDestroyed)
                        continue;
                    b.Started = true;
                    object result = Call(b, "Start");
                    if (result is System.Collections.IEnumerator)
                        b.StartCoroutine((System.Collections.IEnumerator)result);
                }
            }
        }

        static void ForEachLive(string message)
        {
            foreach (MonoBehaviour b in LiveBehaviours())
                if (b.enabled && b.Started && !b.IsDestroyed && b.gameObject.IsLive)
                    Call(b, message);
        }

        static void ResumeCoroutines(Coroutine.Phase phase)
        {
            foreach (MonoBehaviour b in LiveBehaviours())
                foreach (Coroutine c in b.Coroutines.ToList())
                    if (c.IsReady(phase) && !b.IsDestroyed)
                        c.Step();
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            _invokes.Add(new InvokeCall { Target = target, Method = method, Time = Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            _invokes.RemoveAll(i => i.Target == (object)target && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return _invokes.Any(i => i.Target == (object)target && i.Method == method);
        }

        static void RunInvokes()
        {
            foreach (InvokeCall call in _invokes.ToList())
            {
                if (call.Target.IsDestroyed)
                {
                    _invokes.Remove(call);
                    continue;
                }
                if (call.Time > Time.time + 1e-4f || !_invokes.Contains(call))
                    continue;
                if (call.Repeat > 0f)
                    call.Time += call.Repeat;
                else
                    _invokes.Remove(call);
                if (call.Target.gameObject.IsLive)
                    Invoke(call.Target, call.Method);
            }
        }

        internal static void ScheduleDestroy(Object obj, float time)
        {
            _pendingDestroys.Add(new KeyValuePair<Object, float>(obj, time));
        }

        static void RunDestroys()
        {
            foreach (var pair in _pendingDestroys.ToList())
            {
                if (pair.Value > Time.time + 1e-4f)
                    continue;
                _pendingDestroys.Remove(pair);
                DestroyNow(pair.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.IsDestroyed)
                return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform)
                    DestroyNow(child.gameObject);
                foreach (Component c in go.ComponentsList.ToList())
                    DestroyComponent(c);
                go.transform.SetParentRaw(null);
                go.IsDestroyed = true;
                _objects.Remove(go);
                return;
            }
            Component component = obj as Component;
            if (component != null)
            {
                if (component is Transform)
                    DestroyNow(component.gameObject);
                else
                {
                    DestroyComponent(component);
                    component.gameObject.ComponentsList.Remove(component);
                }
                return;
            }
            obj.IsDestroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null)
            {
                if (b.EnabledFired)
                {
                    b.EnabledFired = false;
                    Call(b, "OnDisable");
                }
                b.StopAllCoroutines();
                if (b.Awoken)
                    Call(b, "OnDestroy");
                CancelInvoke(b, null);
            }
            c.IsDestroyed = true;
        }

        static void RunSceneLoad()
        {
            if (PendingScene == null)
                return;
            string scene = PendingScene;
            AsyncOperation operation = PendingSceneOperation;
            PendingScene = null;
            PendingSceneOperation = null;
            foreach (GameObject go in _objects.Where(o => o.transform.parent == null && !o.IsAsset && o.SceneName != DontDestroyOnLoadScene).ToList())
                DestroyNow(go);
            ActiveSceneName = scene;
            if (operation != null)
                operation.isDone = true;
            SceneManager.RaiseLoaded(scene);
        }

        internal static bool SendMessage(MonoBehaviour b, string methodName, object value)
        {
            MethodInfo m = Find(b.GetType(), methodName, value);
            if (m == null)
                return false;
            try
            {
                m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
            return true;
        }

        internal static object Invoke(MonoBehaviour b, string methodName)
        {
            MethodInfo m = Find(b.GetType(), methodName, null, true);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + methodName + " couldn't be called.");
                return null;
            }
            return m.Invoke(b, null);
        }

        internal static object Call(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo m = Find(b.GetType(), message, args.Length == 0 ? null : args[0], args.Length == 0);
            if (m == null)
                return null;
            try
            {
                return m.Invoke(b, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        static MethodInfo Find(Type type, string name, object value, bool noArguments = false)
        {
            string key = type.FullName + ":" + name + ":" + (noArguments ? "-" : value == null ? "null" : value.GetType().FullName);
            MethodInfo found;
            if (_methods.TryGetValue(key, out found))
                return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || (!noArguments && ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))))
                    {
                        found = m;
                        if (ps.Length == (noArguments ? 0 : 1))
                            break;
                    }
                }
            }
            _methods[key] = found;
            return found;
        }
    }
}
