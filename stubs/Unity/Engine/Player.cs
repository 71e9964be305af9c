// Stand-in for the Unity player loop (Unity is not here): the frame thread's synchronization
// context and one frame at a time of scene loads, posted work, script lifecycle, coroutines,
// Invoke timers, OnGUI and end-of-frame destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        /// <summary>
        /// Unlike Unity, which also sends FixedUpdate, the stub's frame has only these seven steps,
        /// so a script's FixedUpdate method is never called.
        /// </summary>
        private enum Step
        {
            Awake,
            OnEnable,
            Start,
            Update,
            LateUpdate,
            OnGUI,
            OnDestroy
        }

        internal sealed class TypeInfo
        {
            public MethodInfo[] Methods;
            public FieldInfo[] Events;
            public int Order;
        }

        private sealed class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Body;
            public int Frame;
        }

        private sealed class Timer
        {
            public MonoBehaviour Owner;
            public MethodInfo Method;
            public float Due;
        }

        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, TypeInfo> s_info = new();
        internal static readonly List<GameObject> s_objects = new();
        internal static readonly List<MonoBehaviour> s_behaviours = new();
        private static readonly List<MonoBehaviour> s_pending = new();
        private static readonly List<Object> s_destroyQueue = new();
        private static readonly List<Routine> s_routines = new();
        private static readonly List<Timer> s_timers = new();
        private static MainThreadContext s_context;
        private static Scene s_building;
        private static bool s_isBuilding;
        private static int s_frame;

        /// <summary>
        /// Set by Application.Quit; the frame loop's owner ends the loop.
        /// </summary>
        public static bool Quit { get; internal set; }

        internal static Scene CurrentScene => s_isBuilding ? s_building : SceneManager.GetActiveScene();

        /// <summary>
        /// Installs the main-thread SynchronizationContext on the calling thread and starts
        /// afresh: the objects of loaded scenes are destroyed, time, input and queues are reset.
        /// </summary>
        public static void Init()
        {
            s_context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(s_context);
            SceneManager.UnloadAll();
            FlushDestroy();
            s_pending.Clear();
            s_routines.Clear();
            s_timers.Clear();
            s_frame = 0;
            Time.Reset();
            Input.EndFrame();
            GUI.labels.Clear();
            Quit = false;
        }

        /// <summary>
        /// One frame: input, queued scene loads, Start, Update, posted work, coroutines, Invoke
        /// timers, LateUpdate, OnGUI (labels cleared first), end-of-frame Destroy, then the
        /// frame's key presses are cleared.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            s_frame++;
            Time.Advance(deltaTime);
            Input.BeginFrame();
            SceneManager.LoadQueued();
            foreach (var behaviour in s_behaviours.ToArray())
            {
                if (behaviour._running && !behaviour._started)
                {
                    behaviour._started = true;
                    Call(behaviour, Step.Start);
                }
            }
            RunStep(Step.Update);
            s_context?.RunQueued();
            RunRoutines();
            RunTimers();
            RunStep(Step.LateUpdate);
            GUI.labels.Clear();
            RunStep(Step.OnGUI);
            FlushDestroy();
            Input.EndFrame();
        }

        internal static TypeInfo Info(Type type)
        {
            if (!s_info.TryGetValue(type, out var info))
            {
                info = new TypeInfo { Methods = new MethodInfo[7] };
                var events = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    events.AddRange(t.GetFields(Members).Where(f => typeof(UnityEventBase).IsAssignableFrom(f.FieldType)));
                    for (int i = 0; i < info.Methods.Length; i++)
                    {
                        info.Methods[i] ??= t.GetMethod(((Step)i).ToString(), Members, Type.EmptyTypes);
                    }
                }
                info.Events = events.ToArray();
                // The stub uses Order only where WakePending sorts a scene's new scripts for Awake
                // and OnEnable; Start, Update, LateUpdate and OnGUI run in the order of
                // s_behaviours, whereas Unity applies execution order to those calls too.
                info.Order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
                s_info[type] = info;
            }
            return info;
        }

        internal static void Build(Scene scene, Action build)
        {
            s_building = scene;
            s_isBuilding = true;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_isBuilding = false;
            }
        }

        /// <summary>
        /// Wakes what the scene build added, lower DefaultExecutionOrder first.
        /// </summary>
        internal static void WakePending()
        {
            var pending = s_pending.OrderBy(b => Info(b.GetType()).Order).ToArray();
            s_pending.Clear();
            foreach (var behaviour in pending)
            {
                Wake(behaviour);
            }
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var component in go._components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                {
                    Wake(behaviour);
                }
            }
            foreach (var child in go.transform._children.ToArray())
            {
                Refresh(child.gameObject);
            }
        }

        /// <summary>
        /// Brings a script up to date with its object's state: Awake once when first active,
        /// OnEnable each time it becomes active and enabled. Deferred while a scene is built.
        /// </summary>
        internal static void Wake(MonoBehaviour behaviour)
        {
            if (s_isBuilding && !behaviour._awoken)
            {
                s_pending.Add(behaviour);
                return;
            }

            var go = behaviour.gameObject;
            if (!behaviour._awoken && !behaviour._destroyed && !go._prefab && go.activeInHierarchy)
            {
                behaviour._awoken = true;
                Call(behaviour, Step.Awake);
            }
            bool running = behaviour._awoken && !behaviour._destroyed && behaviour._enabled && go.activeInHierarchy;
            if (running && !behaviour._running)
            {
                behaviour._running = true;
                Call(behaviour, Step.OnEnable);
            }
            else if (!running)
            {
                // Unlike Unity, which calls OnDisable when a running script is disabled,
                // deactivated or destroyed, the stub only clears the flag, so OnDisable is never
                // called.
                behaviour._running = false;
            }
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            if (Advance(body))
            {
                s_routines.Add(new Routine { Owner = owner, Body = body, Frame = s_frame });
            }
        }

        internal static void AddTimer(MonoBehaviour owner, MethodInfo method, float due) =>
            s_timers.Add(new Timer { Owner = owner, Method = method, Due = due });

        internal static void QueueDestroy(Object obj) => s_destroyQueue.Add(obj);

        /// <summary>
        /// Destroys what is queued, including what OnDestroy queues in turn.
        /// </summary>
        internal static void FlushDestroy()
        {
            while (s_destroyQueue.Count > 0)
            {
                var queued = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (var obj in queued)
                {
                    Kill(obj);
                }
            }
        }

        private static void Kill(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }

            if (obj is GameObject go)
            {
                foreach (var component in go._components.ToArray())
                {
                    KillComponent(component);
                }
                foreach (var child in go.transform._children.ToArray())
                {
                    Kill(child.gameObject);
                }
                go.transform._parent?._children.Remove(go.transform);
                s_objects.Remove(go);
            }
            else if (obj is Component component and not Transform)
            {
                KillComponent(component);
                component.gameObject._components.Remove(component);
            }
            obj._destroyed = true;
        }

        private static void KillComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (behaviour._awoken)
                {
                    Call(behaviour, Step.OnDestroy);
                }
                behaviour._running = false;
                s_behaviours.Remove(behaviour);
            }
            component._destroyed = true;
        }

        private static void RunStep(Step step)
        {
            foreach (var behaviour in s_behaviours.ToArray())
            {
                if (behaviour._running && behaviour._started)
                {
                    Call(behaviour, step);
                }
            }
        }

        private static void RunRoutines()
        {
            foreach (var routine in s_routines.ToArray())
            {
                if (routine.Frame != s_frame
                    && (!routine.Owner || !routine.Owner.gameObject.activeInHierarchy || !Advance(routine.Body)))
                {
                    s_routines.Remove(routine);
                }
            }
        }

        private static void RunTimers()
        {
            foreach (var timer in s_timers.ToArray())
            {
                if (!timer.Owner || Time.time >= timer.Due)
                {
                    s_timers.Remove(timer);
                    if (timer.Owner)
                    {
                        Invoke(timer.Owner, timer.Method);
                    }
                }
            }
        }

        /// <summary>
        /// A yielded value only means "next frame", whatever it is.
        /// </summary>
        private static bool Advance(IEnumerator body)
        {
            try
            {
                return body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        private static void Call(MonoBehaviour behaviour, Step step)
        {
            var method = Info(behaviour.GetType()).Methods[(int)step];
            if (method != null)
            {
                Invoke(behaviour, method);
            }
        }

        private static void Invoke(MonoBehaviour behaviour, MethodInfo method)
        {
            try
            {
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Post queues work for the next frame (exceptions logged).
        /// </summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly object _lock = new();
            private List<(SendOrPostCallback callback, object state)> _queue = new();

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (_lock)
                {
                    _queue.Add((d, state));
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            public void RunQueued()
            {
                List<(SendOrPostCallback callback, object state)> work;
                lock (_lock)
                {
                    work = _queue;
                    _queue = new();
                }
                foreach (var (callback, state) in work)
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
