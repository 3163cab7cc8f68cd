// Stand-in for the Unity player loop (engine not available here). Engine is what the host drives:
//   Engine.RegisterScene(name, builder)    what a scene file holds: builder makes its objects (SceneManager.LoadScene runs it)
//   Engine.RegisterPrefab(path, prefab)    what a prefab file holds: Resources.Load(path) gives it; build it inside
//                                          Engine.Build() and register it before that scope ends, so it never wakes up
//   using (Engine.Build()) { ... }         objects made inside wake up (Awake) when the outermost scope ends
//   Engine.CallRuntimeInitializeMethods(assembly)   the [RuntimeInitializeOnLoadMethod] methods
//   Engine.RunFrame(deltaTime)             one frame of simulated time
//   Engine.RootObjects()                   the live root GameObjects of the scenes (DontDestroyOnLoad ones included)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Animator> animators = new List<Animator>();
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static int buildDepth;

        internal static int frameCount;
        // Simulated time since the start, kept in double so that waits add up exactly.
        internal static double now;

        internal static bool Building => buildDepth > 0;

        public static void RegisterScene(string name, Action builder) => sceneBuilders[name] = builder;

        public static void RegisterPrefab(string path, GameObject prefab)
        {
            roots.Remove(prefab.transform);
            prefab.SetAsset();
            behaviours.RemoveAll(b => b.gameObject.isAsset);
            animators.RemoveAll(a => a.gameObject.isAsset);
            prefabs[path] = prefab;
        }

        public static IDisposable Build()
        {
            buildDepth++;
            return new BuildScope();
        }

        private sealed class BuildScope : IDisposable
        {
            public void Dispose()
            {
                if (--buildDepth == 0) AwakeAll();
            }
        }

        public static void CallRuntimeInitializeMethods(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false)) Run(() => method.Invoke(null, null));
                }
            }
        }

        public static GameObject[] RootObjects() => roots.Select(root => root.gameObject).ToArray();

        // One frame: scene load, Awake, Start, Update, coroutines, animators, end of frame, destroys.
        public static void RunFrame(float deltaTime)
        {
            frameCount++;
            now += deltaTime;
            Time.deltaTime = deltaTime;
            Input.BeginFrame();
            SceneManager.LoadPending();
            AwakeAll();
            StartAll();
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.started && IsRunning(behaviour)) Call(behaviour, "Update");
            }
            Coroutine.RunDue();
            foreach (Animator animator in animators.ToArray())
            {
                if (IsRunning(animator)) animator.Advance(deltaTime);
            }
            Coroutine.RunEndOfFrame();
            DestroyQueued();
        }

        private static bool IsRunning(Behaviour behaviour) => !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        private static void StartAll()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour behaviour in behaviours.ToArray())
                {
                    if (!behaviour.awoken || behaviour.started || !IsRunning(behaviour)) continue;
                    behaviour.started = true;
                    any = true;
                    Call(behaviour, "Start");
                }
            }
        }

        // Awake of every component that has not woken up yet and is on an active object.
        internal static void AwakeAll()
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.awoken && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy) Awake(behaviour);
            }
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            behaviour.awoken = true;
            Call(behaviour, "Awake");
        }

        internal static void Register(Component component)
        {
            if (component is MonoBehaviour behaviour) behaviours.Add(behaviour);
            else if (component is Animator animator) animators.Add(animator);
        }

        // After SetActive or SetParent: waking up what became active, stopping what became inactive.
        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.isAsset || go.activeInHierarchy == wasActive) return;
            if (go.activeInHierarchy)
            {
                if (!Building) AwakeAll();
                return;
            }
            Coroutine.StopInactive();
            foreach (Animator animator in animators)
            {
                if (!animator.gameObject.activeInHierarchy) animator.ResetState();
            }
        }

        internal static void QueueDestroy(Object obj) => destroyQueue.Add(obj);

        private static void DestroyQueued()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] queued = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object obj in queued) DestroyNow(obj);
            }
            Purge();
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            switch (obj)
            {
                case GameObject go when go.isAsset:
                case Component { gameObject: { isAsset: true } }:
                    Console.Error.WriteLine("Destroy: '" + obj.name + "' is a loaded asset and stays.");
                    return;
                case GameObject go:
                    DestroyTree(go);
                    return;
                case Transform transform:
                    Console.Error.WriteLine("Destroy: the Transform of '" + transform.name + "' goes only with its GameObject.");
                    return;
                case Component component:
                    component.gameObject.components.Remove(component);
                    component.destroyed = true;
                    return;
                default:
                    obj.destroyed = true;
                    return;
            }
        }

        // Takes the GameObject out of the tree at once, with its children and all their components.
        internal static void DestroyTree(GameObject go)
        {
            Transform transform = go.transform;
            if (transform.parentTransform is null) roots.Remove(transform);
            else transform.parentTransform.children.Remove(transform);
            transform.parentTransform = null;
            MarkDestroyed(go);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component component in go.components) component.destroyed = true;
            foreach (Transform child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        // Drops destroyed components (and so their coroutines) from the loop.
        internal static void Purge()
        {
            behaviours.RemoveAll(b => b.destroyed);
            animators.RemoveAll(a => a.destroyed);
            Coroutine.Purge();
        }

        private static void Call(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), message);
            if (method is null) return;
            Run(() =>
            {
                if (method.Invoke(behaviour, null) is IEnumerator routine) behaviour.StartCoroutine(routine);
            });
        }

        // Like SendMessage: calls the method on every script of the GameObject (used by animation events).
        internal static void SendMessage(GameObject go, string message)
        {
            bool received = false;
            foreach (Component component in go.components.ToArray())
            {
                if (!(component is MonoBehaviour behaviour)) continue;
                MethodInfo method = FindMessage(behaviour.GetType(), message);
                if (method is null) continue;
                received = true;
                Run(() => method.Invoke(behaviour, null));
            }
            if (!received) Console.Error.WriteLine("Animation event '" + message + "': no script on '" + go.name + "' has that method.");
        }

        // A method of that name without parameters, private ones and those of base classes included.
        private static MethodInfo FindMessage(Type type, string message)
        {
            if (messages.TryGetValue((type, message), out MethodInfo found)) return found;
            for (Type t = type; found is null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            messages[(type, message)] = found;
            return found;
        }

        // Script code: an exception is written to the console and the loop goes on, as in Unity.
        internal static void Run(Action script)
        {
            try
            {
                script();
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        internal static void LogException(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Console.Error.WriteLine(e);
        }
    }
}
