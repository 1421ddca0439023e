// Stand-in for the Unity engine (UnityEngine): Component, Behaviour (enabled) and MonoBehaviour
// (coroutines, Invoke, messages), and the calling of script methods by name as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectValue;

        public GameObject gameObject
        {
            get { return this.gameObjectValue; }
        }

        public Transform transform
        {
            get { return this.gameObjectValue == null ? null : this.gameObjectValue.transform; }
        }

        public override string name
        {
            get { return this.gameObjectValue == null ? base.name : this.gameObjectValue.name; }
            set
            {
                if (this.gameObjectValue == null)
                {
                    base.name = value;
                }
                else
                {
                    this.gameObjectValue.name = value;
                }
            }
        }

        public T GetComponent<T>()
        {
            return this.gameObjectValue.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return this.gameObjectValue.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return this.gameObjectValue.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return this.gameObjectValue.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return this.gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return this.gameObjectValue.GetComponentInParent<T>(includeInactive);
        }

    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool awoken;
        internal bool enableSignaled;

        /// <summary>Setting it on an active object runs OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get { return this.enabledValue; }
            set { EngineLoop.SetEnabled(this, value); }
        }

        public bool isActiveAndEnabled
        {
            get { return this.enabledValue && !this.destroyed && this.gameObjectValue != null && this.gameObjectValue.activeInHierarchy; }
        }

        internal virtual void EngineAwake()
        {
        }

        internal virtual void EngineOnEnable()
        {
        }

        internal virtual void EngineOnDisable()
        {
        }

        internal virtual void EngineOnDestroy()
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override void EngineAwake()
        {
            Messages.CallLifecycle(this, "Awake");
        }

        internal override void EngineOnEnable()
        {
            Messages.CallLifecycle(this, "OnEnable");
        }

        internal override void EngineOnDisable()
        {
            Messages.CallLifecycle(this, "OnDisable");
        }

        internal override void EngineOnDestroy()
        {
            Messages.CallLifecycle(this, "OnDestroy");
        }

        /// <summary>Runs the routine to its first yield now; null when the object is inactive, as in Unity.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return CoroutineRunner.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return this.StartCoroutineByName(methodName, false, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            return this.StartCoroutineByName(methodName, true, value);
        }

        private Coroutine StartCoroutineByName(string methodName, bool hasArg, object value)
        {
            object result;
            if (!Messages.Call(this, methodName, hasArg, value, out result) || !(result is IEnumerator))
            {
                Debug.LogErrorFormat("Coroutine '{0}' couldn't be started on {1}: no such IEnumerator method.", methodName, this.GetType().Name);
                return null;
            }
            return CoroutineRunner.Start(this, (IEnumerator)result, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                CoroutineRunner.Stop(this, c => c == routine);
            }
        }

        public void StopCoroutine(string methodName)
        {
            CoroutineRunner.Stop(this, c => c.methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            CoroutineRunner.Stop(this, c => true);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Invoker.Add(this, methodName, time, repeatRate);
        }

        public void CancelInvoke(string methodName)
        {
            Invoker.Cancel(this, methodName);
        }
    }

    /// <summary>Finds and calls script methods by name (public or private, nearest declaration first).</summary>
    internal static class Messages
    {
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

        private static MethodInfo[] Candidates(Type type, string name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
            MethodInfo[] found;
            if (cache.TryGetValue(key, out found))
            {
                return found;
            }
            found = new MethodInfo[0];
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                List<MethodInfo> methods = new List<MethodInfo>();
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && !method.IsGenericMethodDefinition && method.GetParameters().Length <= 1)
                    {
                        methods.Add(method);
                    }
                }
                if (methods.Count > 0)
                {
                    found = methods.ToArray();
                    break;
                }
            }
            cache[key] = found;
            return found;
        }

        /// <summary>The method of no parameters of that name, or null.</summary>
        internal static MethodInfo FindLifecycle(Type type, string name)
        {
            foreach (MethodInfo method in Candidates(type, name))
            {
                if (method.GetParameters().Length == 0)
                {
                    return method;
                }
            }
            return null;
        }

        /// <summary>Calls a lifecycle method if the script has one; exceptions are logged as Unity does.</summary>
        internal static object CallLifecycle(object target, string name)
        {
            MethodInfo method = FindLifecycle(target.GetType(), name);
            if (method == null)
            {
                return null;
            }
            return Invoke(method, target, null);
        }

        internal static object Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
            }
            return null;
        }

        /// <summary>
        /// Calls the method of that name with the argument (converted to the parameter's type; a method
        /// without parameters takes none). False when the script has no such method.
        /// </summary>
        internal static bool Call(object target, string name, bool hasArg, object arg, out object result)
        {
            result = null;
            MethodInfo[] methods = Candidates(target.GetType(), name);
            if (methods.Length == 0)
            {
                return false;
            }
            MethodInfo chosen = null;
            foreach (MethodInfo method in methods)
            {
                int count = method.GetParameters().Length;
                if (count == (hasArg ? 1 : 0) && (!hasArg || arg == null || method.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
                {
                    chosen = method;
                    break;
                }
            }
            if (chosen == null)
            {
                chosen = methods[0];
            }
            ParameterInfo[] parameters = chosen.GetParameters();
            object[] args = null;
            if (parameters.Length == 1)
            {
                args = new object[] { Convert(hasArg ? arg : null, parameters[0].ParameterType) };
            }
            result = Invoke(chosen, target, args);
            return true;
        }

        private static object Convert(object value, Type type)
        {
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            if (value is IConvertible)
            {
                return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            return value;
        }

        /// <summary>SendMessage: every MonoBehaviour of an active object that has the method.</summary>
        internal static void Send(GameObject go, string name, bool hasArg, object arg)
        {
            bool received = false;
            if (go.activeInHierarchy)
            {
                foreach (Component component in go.components.ToArray())
                {
                    object result;
                    if (component is MonoBehaviour && !component.destroyed && Call(component, name, hasArg, arg, out result))
                    {
                        received = true;
                    }
                }
            }
            // This matches Unity's default RequireReceiver option. Send takes no option like
            // DontRequireReceiver to silence the error.
            if (!received)
            {
                Debug.LogErrorFormat("SendMessage {0} has no receiver on {1}!", name, go.name);
            }
        }
    }

    /// <summary>InvokeRepeating, run after the coroutines of each frame on the host's clock.</summary>
    internal static class Invoker
    {
        private sealed class Entry
        {
            public MonoBehaviour target;
            public string methodName;
            public float time;
            public float repeatRate;
            public bool cancelled;
        }

        private static readonly List<Entry> entries = new List<Entry>();

        internal static void Add(MonoBehaviour target, string methodName, float time, float repeatRate)
        {
            entries.Add(new Entry { target = target, methodName = methodName, time = Time.time + time, repeatRate = repeatRate });
        }

        internal static void Cancel(MonoBehaviour target, string methodName)
        {
            foreach (Entry entry in entries)
            {
                if (entry.target == target && (methodName == null || entry.methodName == methodName))
                {
                    entry.cancelled = true;
                }
            }
            entries.RemoveAll(e => e.cancelled);
        }

        internal static void Run()
        {
            foreach (Entry entry in entries.ToArray())
            {
                if (entry.cancelled || Time.time < entry.time)
                {
                    continue;
                }
                if (entry.target.destroyed)
                {
                    entry.cancelled = true;
                    continue;
                }
                // A repeat rate of zero or less makes a single call here, like Invoke. Unity's
                // InvokeRepeating rejects such a rate with an exception instead.
                if (entry.repeatRate > 0f)
                {
                    entry.time += entry.repeatRate;
                }
                else
                {
                    entry.cancelled = true;
                }
                object result;
                if (!Messages.Call(entry.target, entry.methodName, false, null, out result))
                {
                    Debug.LogErrorFormat("Trying to Invoke method: {0}.{1} couldn't be called.", entry.target.GetType().Name, entry.methodName);
                }
            }
            entries.RemoveAll(e => e.cancelled);
        }

        internal static void Clear()
        {
            entries.Clear();
        }
    }
}
