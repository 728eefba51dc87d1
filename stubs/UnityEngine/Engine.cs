// Stand-in for the Unity engine (UnityEngine): the frame loop and the script lifecycle, Time, Input,
// Debug and Application, written from the calls in src/. Engine is the stand-in's own driver surface:
// a program or test builds the scene, then calls Engine.Step for each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The engine's part: the scene's objects, one frame at a time (Start, FixedUpdate and physics at
    /// the fixed step, Update, coroutines and invokes, LateUpdate, OnGUI, then end-of-frame
    /// destruction), and the input a driver sets.
    /// </summary>
    public static class Engine
    {
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<InvokeCall> s_Invokes = new List<InvokeCall>();
        private static readonly List<(Object target, float time)> s_Destroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        private static float s_FixedAccumulator;

        /// <summary>
        /// Set by Application.Quit; the driver's loop ends on it.
        /// </summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Clears the scene, time, input and quit request, so a test can build a fresh scene.
        /// </summary>
        public static void Reset()
        {
            Shutdown();
            foreach (GameObject gameObject in s_Objects.ToArray())
            {
                if (gameObject.transform.parent == null)
                {
                    DestroyNow(gameObject);
                }
            }
            s_Objects.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_FixedAccumulator = 0f;
            Time.Reset();
            Input.Reset();
            Physics2D.Reset();
            GUI.s_Labels.Clear();
            GUI.s_Drawing.Clear();
            Screen.Reset();
            QualitySettings.Reset();
            AudioListener.volume = 1f;
            Application.ClearLogListeners();
            QuitRequested = false;
        }

        /// <summary>
        /// A prefab: an object kept outside the scene. Children parented under it leave the scene too.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject prefab = new GameObject(name);
            prefab.m_IsPrefab = true;
            prefab.m_WasActive = false;
            return prefab;
        }

        /// <summary>
        /// Runs one frame of the given length.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            CallStarts();

            s_FixedAccumulator += deltaTime;
            // Unlike Unity, which caps the fixed steps in one frame by Time.maximumDeltaTime, this
            // loop runs every fixed step that has built up. For example, a 1-second frame at the
            // default 0.02 step runs FixedUpdate and physics 50 times.
            while (s_FixedAccumulator >= Time.fixedDeltaTime)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.s_InFixedStep = true;
                CallMessage("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                Time.s_InFixedStep = false;
            }

            CallMessage("Update");
            RunInvokes();
            RunCoroutines();
            CallMessage("LateUpdate");
            GUI.s_Drawing.Clear();
            // OnGUI is called once per frame here. Unity calls it at least twice per frame, for
            // the layout and repaint events, and once more for each input event.
            CallMessage("OnGUI");
            GUI.s_Labels.Clear();
            GUI.s_Labels.AddRange(GUI.s_Drawing);
            ProcessDestroys();
            Input.EndFrame();
        }

        /// <summary>
        /// Sends OnApplicationQuit to the scene's scripts, as Unity does when the player closes.
        /// </summary>
        public static void Shutdown()
        {
            CallMessage("OnApplicationQuit", requireStarted: false);
        }

        /// <summary>
        /// The text of the GUI labels drawn in the last frame.
        /// </summary>
        public static IReadOnlyList<string> GuiLabels => GUI.s_Labels;

        /// <summary>
        /// Scene objects that have not been destroyed, prefabs left out, in creation order.
        /// </summary>
        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject gameObject in s_Objects.ToArray())
            {
                if (!gameObject.m_Destroyed && !IsPrefabPart(gameObject))
                {
                    yield return gameObject;
                }
            }
        }

        internal static void Register(GameObject gameObject)
        {
            s_Objects.Add(gameObject);
        }

        internal static IEnumerable<T> FindSceneComponents<T>()
        {
            foreach (GameObject gameObject in SceneObjects())
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (T component in gameObject.GetComponents<T>())
                {
                    yield return component;
                }
            }
        }

        private static bool IsPrefabPart(GameObject gameObject)
        {
            return gameObject.transform.root.gameObject.m_IsPrefab;
        }

        /// <summary>
        /// Brings the scripts of an object and its children in line with whether each is now active in
        /// the hierarchy: Awake and OnEnable for those that became active, OnDisable for the others.
        /// </summary>
        internal static void RefreshActivation(GameObject gameObject)
        {
            bool active = gameObject.activeInHierarchy;
            if (active != gameObject.m_WasActive)
            {
                gameObject.m_WasActive = active;
                foreach (Component component in gameObject.m_Components.ToArray())
                {
                    if (active)
                    {
                        Awaken(component);
                    }
                    else if (component is Behaviour behaviour && behaviour.m_EnableCalled)
                    {
                        behaviour.m_EnableCalled = false;
                        Send(behaviour, "OnDisable");
                    }
                }
                if (!active)
                {
                    s_Coroutines.RemoveAll(c => c.m_Owner.gameObject == gameObject);
                }
            }
            foreach (Transform child in gameObject.transform.m_Children.ToArray())
            {
                RefreshActivation(child.gameObject);
            }
        }

        internal static void Awaken(Component component)
        {
            if (!(component is Behaviour behaviour) || component.m_Destroyed)
            {
                return;
            }
            if (!behaviour.m_Awake)
            {
                behaviour.m_Awake = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.m_EnableCalled && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.m_EnableCalled = true;
                Send(behaviour, "OnEnable");
            }
        }

        internal static void RefreshEnabled(Behaviour behaviour)
        {
            if (!behaviour.m_Awake || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            if (behaviour.enabled && !behaviour.m_EnableCalled)
            {
                behaviour.m_EnableCalled = true;
                Send(behaviour, "OnEnable");
            }
            else if (!behaviour.enabled && behaviour.m_EnableCalled)
            {
                behaviour.m_EnableCalled = false;
                Send(behaviour, "OnDisable");
            }
        }

        /// <summary>
        /// Calls a script message by name if the script's class (or a base class) declares it. An
        /// exception in it is logged and the frame goes on.
        /// </summary>
        internal static void Send(Component component, string message, params object[] args)
        {
            MethodInfo method = FindMessage(component.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(component, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo FindMessage(Type type, string message)
        {
            if (s_Messages.TryGetValue((type, message), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type current = type; current != null && found == null; current = current.BaseType)
            {
                foreach (MethodInfo method in current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == message)
                    {
                        found = method;
                        break;
                    }
                }
            }
            s_Messages[(type, message)] = found;
            return found;
        }

        private static List<Behaviour> ActiveBehaviours()
        {
            List<Behaviour> behaviours = new List<Behaviour>();
            foreach (GameObject gameObject in SceneObjects())
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component component in gameObject.m_Components)
                {
                    if (component is MonoBehaviour behaviour && !behaviour.m_Destroyed && behaviour.enabled)
                    {
                        behaviours.Add(behaviour);
                    }
                }
            }
            return behaviours;
        }

        private static void CallStarts()
        {
            foreach (Behaviour behaviour in ActiveBehaviours())
            {
                if (!behaviour.m_Started && behaviour.m_Awake && behaviour.isActiveAndEnabled)
                {
                    behaviour.m_Started = true;
                    Send(behaviour, "Start");
                }
            }
        }

        private static void CallMessage(string message, bool requireStarted = true)
        {
            foreach (Behaviour behaviour in ActiveBehaviours())
            {
                if ((behaviour.m_Started || !requireStarted) && !behaviour.m_Destroyed && behaviour.isActiveAndEnabled)
                {
                    Send(behaviour, message);
                }
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine);
            s_Coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        private static void Advance(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                s_Coroutines.Remove(coroutine);
                return;
            }
            coroutine.m_ResumeFrame = Time.frameCount + 1;
            // Only WaitForSeconds delays a coroutine here. Any other yielded value, a nested
            // Coroutine included, resumes it next frame, while Unity waits for a yielded Coroutine
            // to finish.
            coroutine.m_ResumeTime = coroutine.m_Routine.Current is WaitForSeconds wait ? Time.time + wait.m_Seconds : 0f;
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine coroutine in s_Coroutines.ToArray())
            {
                if (!s_Coroutines.Contains(coroutine))
                {
                    continue;
                }
                if (coroutine.m_Owner.m_Destroyed)
                {
                    s_Coroutines.Remove(coroutine);
                    continue;
                }
                if (Time.frameCount >= coroutine.m_ResumeFrame && Time.time >= coroutine.m_ResumeTime)
                {
                    Advance(coroutine);
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            s_Invokes.Add(new InvokeCall { m_Owner = owner, m_Method = methodName, m_Time = Time.time + time, m_Repeat = repeatRate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string methodName)
        {
            s_Invokes.RemoveAll(i => i.m_Owner == owner && (methodName == null || i.m_Method == methodName));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName)
        {
            return s_Invokes.Exists(i => i.m_Owner == owner && i.m_Method == methodName);
        }

        private static void RunInvokes()
        {
            foreach (InvokeCall call in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(call) || Time.time < call.m_Time)
                {
                    continue;
                }
                if (call.m_Owner.m_Destroyed)
                {
                    s_Invokes.Remove(call);
                    continue;
                }
                if (call.m_Repeat > 0f)
                {
                    call.m_Time += call.m_Repeat;
                }
                else
                {
                    s_Invokes.Remove(call);
                }
                Send(call.m_Owner, call.m_Method);
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (target != null)
            {
                s_Destroys.Add((target, Time.time + delay));
            }
        }

        private static void ProcessDestroys()
        {
            foreach ((Object target, float time) entry in s_Destroys.ToArray())
            {
                if (entry.time <= Time.time)
                {
                    s_Destroys.Remove(entry);
                    DestroyNow(entry.target);
                }
            }
        }

        private static void DestroyNow(Object target)
        {
            if (target == null)
            {
                return;
            }
            if (target is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.m_Children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component component in gameObject.m_Components.ToArray())
                {
                    DestroyComponent(component);
                }
                gameObject.transform.parent?.m_Children.Remove(gameObject.transform);
                gameObject.m_Destroyed = true;
                s_Objects.Remove(gameObject);
            }
            else if (target is Component component && !(component is Transform))
            {
                DestroyComponent(component);
                component.gameObject.m_Components.Remove(component);
            }
            else
            {
                target.m_Destroyed = true;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component.m_Destroyed)
            {
                return;
            }
            if (component is Behaviour behaviour)
            {
                if (behaviour.m_EnableCalled)
                {
                    behaviour.m_EnableCalled = false;
                    Send(behaviour, "OnDisable");
                }
                if (behaviour.m_Awake)
                {
                    Send(behaviour, "OnDestroy");
                }
            }
            component.m_Destroyed = true;
            s_Coroutines.RemoveAll(c => c.m_Owner == component);
            s_Invokes.RemoveAll(i => i.m_Owner == component);
        }

        private sealed class InvokeCall
        {
            public MonoBehaviour m_Owner;
            public string m_Method;
            public float m_Time;
            public float m_Repeat;
        }
    }

    /// <summary>
    /// A running coroutine, advanced by the frame loop after Update.
    /// </summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal int m_ResumeFrame;
        internal float m_ResumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }
    }

    /// <summary>
    /// Yielded from a coroutine to resume it once the given game time has passed.
    /// </summary>
    public sealed class WaitForSeconds
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>
    /// Game time, advanced by Engine.Step. Inside FixedUpdate, deltaTime is the fixed step.
    /// </summary>
    public static class Time
    {
        internal static bool s_InFixedStep;
        private static float s_DeltaTime;

        /// <summary>
        /// Inside FixedUpdate this still gives the frame's time, while Unity gives Time.fixedTime
        /// there.
        /// </summary>
        public static float time { get; private set; }

        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static int frameCount { get; private set; }

        internal static void BeginFrame(float delta)
        {
            frameCount++;
            s_DeltaTime = delta;
            time += delta;
        }

        internal static void Reset()
        {
            time = 0f;
            s_DeltaTime = 0f;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            s_InFixedStep = false;
        }
    }

    /// <summary>
    /// Key and mouse state as the driver sets it. Axes are digital: -1, 0 or 1.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();

        /// <summary>
        /// Driver: presses a key (GetKeyDown is true for the next frame) or releases it.
        /// </summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && s_Held.Add(key))
            {
                s_Pressed.Add(key);
            }
            else if (!down)
            {
                s_Held.Remove(key);
            }
        }

        public static bool GetKey(KeyCode key)
        {
            return s_Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Pressed.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return s_Held.Contains(KeyCode.Mouse0 + button);
        }

        /// <summary>
        /// Unity smooths keyboard axes by the axis's sensitivity and gravity, so the value ramps
        /// between -1 and 1. Here it jumps at once, and holding both A and D gives 0.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal":
                    return Axis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow);
                case "Vertical":
                    return Axis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow);
                default:
                    throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }

        private static float Axis(KeyCode negative, KeyCode negativeAlt, KeyCode positive, KeyCode positiveAlt)
        {
            float value = 0f;
            if (GetKey(positive) || GetKey(positiveAlt))
            {
                value += 1f;
            }
            if (GetKey(negative) || GetKey(negativeAlt))
            {
                value -= 1f;
            }
            return value;
        }

        internal static void EndFrame()
        {
            s_Pressed.Clear();
        }

        internal static void Reset()
        {
            s_Held.Clear();
            s_Pressed.Clear();
        }
    }

    /// <summary>
    /// These are only some of Unity's key codes, with Unity's values. Keys not listed here cannot
    /// be named.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 304,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    /// <summary>
    /// Log lines go to standard output and to Application.logMessageReceived.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        /// <summary>
        /// The context argument of these overloads is ignored here. In Unity, clicking the message
        /// in the Editor console selects that object.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(message, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(message, LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        public static void LogError(object message, Object context)
        {
            Write(message, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Write($"{exception.GetType().Name}: {exception.Message}", LogType.Exception, exception.StackTrace ?? "");
        }

        /// <summary>
        /// Every DrawRay overload does nothing here. Unity draws the ray in the Editor's Scene
        /// view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }

        private static void Write(object message, LogType type, string stackTrace = "")
        {
            string text = message?.ToString() ?? "Null";
            switch (type)
            {
                case LogType.Log:
                    Console.Out.WriteLine(text);
                    break;
                case LogType.Warning:
                    Console.Out.WriteLine("Warning: " + text);
                    break;
                default:
                    Console.Out.WriteLine("Error: " + text);
                    break;
            }
            Application.RaiseLog(text, stackTrace, type);
        }
    }

    /// <summary>
    /// The running player: the log event and Quit, which ends the driver's loop.
    /// </summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// This is always true here. Unity gives false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void ClearLogListeners()
        {
            logMessageReceived = null;
        }
    }
}
