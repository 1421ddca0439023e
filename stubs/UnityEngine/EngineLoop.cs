// Stand-in for the Unity engine (UnityEngine): the player loop that the host drives frame by frame, and
// the lifecycle calls (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationPause,
// OnApplicationQuit) made by name on the scripts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The engine's player loop, driven by the host.</summary>
    public static class EngineLoop
    {
        private sealed class DestroyRequest
        {
            public Object target;
            public float time;
        }

        private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        private static readonly List<DestroyRequest> destroyQueue = new List<DestroyRequest>();

        /// <summary>Queues an action to run on the main thread at the start of the next frame (thread-safe).</summary>
        public static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        /// <summary>
        /// Runs one frame of deltaTime seconds: time, posted actions, coroutines waiting for the fixed
        /// step, Start of new scripts, Update, coroutines, Invoke, animation events, LateUpdate, the
        /// destroys of the frame, coroutines waiting for the end of the frame; then input is cleared.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            int count = posted.Count;
            Action action;
            while (count-- > 0 && posted.TryDequeue(out action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            // No script gets FixedUpdate from this loop and no physics step runs, unlike Unity,
            // which calls FixedUpdate at Time.fixedDeltaTime intervals, zero or more times before
            // each frame's Update.
            CoroutineRunner.Resume(Coroutine.Wait.FixedUpdate);
            RunStarts();
            CallAll("Update");
            CoroutineRunner.Resume(Coroutine.Wait.Frame);
            Invoker.Run();
            Animator.RunEvents();
            // Only Update and LateUpdate are sent by name in this loop; per-frame messages such as
            // OnGUI, which Unity also sends to enabled scripts, are not called here.
            CallAll("LateUpdate");
            RunDestroys();
            CoroutineRunner.Resume(Coroutine.Wait.EndOfFrame);
            Input.EndFrame();
        }

        /// <summary>Destroys the whole scene and resets time, input, random, prefs cache and the quit flag.</summary>
        public static void Reset()
        {
            foreach (Transform root in SceneRegistry.Roots.ToArray())
            {
                DestroyNow(root.gameObject);
            }
            foreach (GameObject go in SceneRegistry.Objects.ToArray())
            {
                DestroyNow(go);
            }
            SceneRegistry.Objects.Clear();
            SceneRegistry.Roots.Clear();
            SceneRegistry.Behaviours.Clear();
            CoroutineRunner.Clear();
            Invoker.Clear();
            Animator.ResetAll();
            Resources.ClearCache();
            destroyQueue.Clear();
            Action ignored;
            while (posted.TryDequeue(out ignored))
            {
            }
            Time.Reset();
            Input.Reset();
            Random.Reseed();
            PlayerPrefs.ResetCache();
            Application.QuitRequested = false;
        }

        /// <summary>Sends OnApplicationQuit to every script, as Unity does before it exits.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in SceneRegistry.Behaviours.ToArray())
            {
                if (!behaviour.destroyed)
                {
                    Messages.CallLifecycle(behaviour, "OnApplicationQuit");
                }
            }
        }

        /// <summary>Sends OnApplicationPause(paused) to the scripts of active objects.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour behaviour in SceneRegistry.Behaviours.ToArray())
            {
                if (behaviour.isActiveAndEnabled)
                {
                    object result;
                    Messages.Call(behaviour, "OnApplicationPause", true, paused, out result);
                }
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour behaviour in SceneRegistry.Behaviours.ToArray())
            {
                if (!behaviour.started && behaviour.awoken && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    object result = Messages.CallLifecycle(behaviour, "Start");
                    if (result is System.Collections.IEnumerator && behaviour.isActiveAndEnabled)
                    {
                        behaviour.StartCoroutine((System.Collections.IEnumerator)result);
                    }
                }
            }
        }

        private static void CallAll(string name)
        {
            foreach (MonoBehaviour behaviour in SceneRegistry.Behaviours.ToArray())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    MethodInfo method = Messages.FindLifecycle(behaviour.GetType(), name);
                    if (method != null)
                    {
                        Messages.Invoke(method, behaviour, null);
                    }
                }
            }
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            if (!Object.IsDead(target))
            {
                destroyQueue.Add(new DestroyRequest { target = target, time = Time.time + delay });
            }
        }

        private static void RunDestroys()
        {
            foreach (DestroyRequest request in destroyQueue.ToArray())
            {
                if (Time.time >= request.time)
                {
                    destroyQueue.Remove(request);
                    DestroyNow(request.target);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (Object.IsDead(target))
            {
                return;
            }
            if (target is GameObject)
            {
                GameObject go = (GameObject)target;
                bool wasActive = go.activeInHierarchy;
                go.destroying = true;
                if (wasActive)
                {
                    Deactivate(go);
                }
                DestroyTree(go);
                go.transform.DetachRaw();
            }
            else if (target is Transform)
            {
                Debug.LogError("Destroying the Transform component is not allowed; destroy the GameObject instead.");
            }
            else if (target is Component)
            {
                // A component is removed here even when another component on the object requires
                // it through RequireComponent, while Unity refuses such a Destroy with an error.
                Component component = (Component)target;
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null)
                {
                    if (behaviour.enableSignaled)
                    {
                        behaviour.enableSignaled = false;
                        behaviour.EngineOnDisable();
                    }
                    if (behaviour.awoken)
                    {
                        behaviour.EngineOnDestroy();
                    }
                }
                Forget(component);
                component.gameObject.components.Remove(component);
            }
            else
            {
                target.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            go.destroying = true;
            foreach (Component component in go.components.ToArray())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && behaviour.awoken && !behaviour.destroyed)
                {
                    behaviour.EngineOnDestroy();
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            foreach (Component component in go.components)
            {
                Forget(component);
            }
            go.destroyed = true;
            SceneRegistry.Objects.Remove(go);
        }

        private static void Forget(Component component)
        {
            component.destroyed = true;
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                SceneRegistry.Behaviours.Remove(behaviour);
                CoroutineRunner.Stop(behaviour, c => true);
                Invoker.Cancel(behaviour, null);
            }
        }

        /// <summary>The object has become active in the hierarchy: Awake (once) and OnEnable, parents first.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.destroyed)
                {
                    AwakeAndEnable(behaviour);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (go.activeInHierarchy && child.gameObject.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        internal static void AwakeAndEnable(Behaviour behaviour)
        {
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                behaviour.EngineAwake();
            }
            if (behaviour.enabledValue && !behaviour.enableSignaled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.enableSignaled = true;
                behaviour.EngineOnEnable();
            }
        }

        /// <summary>The object has become inactive in the hierarchy: OnDisable, and its coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && behaviour.enableSignaled)
                {
                    behaviour.enableSignaled = false;
                    behaviour.EngineOnDisable();
                }
                if (component is MonoBehaviour)
                {
                    CoroutineRunner.Stop((MonoBehaviour)component, c => true);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void SetEnabled(Behaviour behaviour, bool value)
        {
            if (behaviour.enabledValue == value)
            {
                return;
            }
            behaviour.enabledValue = value;
            if (behaviour.destroyed || behaviour.gameObject == null || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }
            if (value)
            {
                AwakeAndEnable(behaviour);
            }
            else if (behaviour.enableSignaled)
            {
                behaviour.enableSignaled = false;
                behaviour.EngineOnDisable();
            }
        }
    }
}
