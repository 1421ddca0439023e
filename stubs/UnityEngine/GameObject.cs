// Stand-in for the Unity engine (UnityEngine): GameObject, an entry of the scene list holding its
// components; SetActive runs Awake (once) and OnEnable, or OnDisable, synchronously.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool destroying;
        private Transform transformValue;

        /// <summary>A new root of the scene, active, with a Transform and nothing else.</summary>
        public GameObject(string name)
        {
            this.name = name;
            this.transformValue = new Transform();
            this.transformValue.gameObjectValue = this;
            this.components.Add(this.transformValue);
            SceneRegistry.Objects.Add(this);
            SceneRegistry.Roots.Add(this.transformValue);
        }

        public Transform transform
        {
            get { return this.transformValue; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return this.activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                // A destroyed object reads as inactive here, while Unity throws
                // MissingReferenceException when a destroyed GameObject is accessed.
                if (this.destroyed || this.destroying || !this.activeSelfValue)
                {
                    return false;
                }
                Transform parent = this.transformValue.parentValue;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            // A call on a destroyed object returns quietly in this stub, while Unity throws
            // MissingReferenceException for SetActive on a destroyed GameObject.
            if (this.destroyed || this.activeSelfValue == value)
            {
                return;
            }
            bool wasActive = this.activeInHierarchy;
            this.activeSelfValue = value;
            bool isActive = this.activeInHierarchy;
            if (!wasActive && isActive)
            {
                EngineLoop.Activate(this);
            }
            else if (wasActive && !isActive)
            {
                EngineLoop.Deactivate(this);
            }
        }

        /// <summary>The first active GameObject of the name, or of the path from a root ("a/b").</summary>
        public static GameObject Find(string name)
        {
            if (name.IndexOf('/') >= 0)
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (Transform root in SceneRegistry.Roots.ToArray())
                {
                    if (root.name != rootName)
                    {
                        continue;
                    }
                    Transform found = slash < 0 ? root : root.Find(path.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
                return null;
            }
            foreach (GameObject go in SceneRegistry.Objects.ToArray())
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)this.AddComponent(typeof(T));
        }

        /// <summary>Adds the component (and those it requires); on an active object runs its Awake and OnEnable.</summary>
        public Component AddComponent(Type componentType)
        {
            // On a destroyed object this stub returns null, while Unity throws
            // MissingReferenceException for AddComponent on a destroyed GameObject.
            if (this.destroyed)
            {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (typeof(RectTransform).IsAssignableFrom(componentType))
                {
                    return this.UseRectTransform();
                }
                return this.transformValue;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponentAttribute), true) && this.GetComponent(componentType) != null)
            {
                Debug.LogWarningFormat("Can't add {0} to {1}: the object already has one.", componentType.Name, this.name);
                return null;
            }
            foreach (RequireComponentAttribute require in componentType.GetCustomAttributes(typeof(RequireComponentAttribute), true))
            {
                foreach (Type required in new Type[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && !required.IsAbstract && this.GetComponent(required) == null)
                    {
                        this.AddComponent(required);
                    }
                }
            }
            Component component = (Component)CreateInstanceOf(componentType);
            component.gameObjectValue = this;
            this.components.Add(component);
            if (component is MonoBehaviour)
            {
                SceneRegistry.Behaviours.Add((MonoBehaviour)component);
            }
            if (component is Behaviour && this.activeInHierarchy)
            {
                EngineLoop.AwakeAndEnable((Behaviour)component);
            }
            return component;
        }

        /// <summary>Replaces the plain Transform by a RectTransform in the same place of the hierarchy.</summary>
        internal RectTransform UseRectTransform()
        {
            RectTransform rect = this.transformValue as RectTransform;
            if (rect != null)
            {
                return rect;
            }
            Transform old = this.transformValue;
            rect = new RectTransform();
            rect.gameObjectValue = this;
            rect.TakePlaceOf(old);
            this.components[this.components.IndexOf(old)] = rect;
            this.transformValue = rect;
            old.destroyed = true;
            return rect;
        }

        public T GetComponent<T>()
        {
            return (T)(object)this.GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in this.components)
            {
                if (!component.destroyed && type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            this.Collect(result, false, true);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = this.GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        /// <summary>This object's and its descendants' components (those on inactive objects only when asked).</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> result = new List<T>();
            this.Collect(result, includeInactive, false);
            return result.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = this.transformValue; t != null; t = t.parentValue)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    object found = t.gameObject.GetComponent(typeof(T));
                    if (found != null)
                    {
                        return (T)found;
                    }
                }
            }
            return default(T);
        }

        private void Collect<T>(List<T> result, bool includeInactive, bool selfOnly)
        {
            if (includeInactive || selfOnly || this.activeInHierarchy)
            {
                foreach (Component component in this.components)
                {
                    if (!component.destroyed && component is T)
                    {
                        result.Add((T)(object)component);
                    }
                }
            }
            if (!selfOnly)
            {
                foreach (Transform child in this.transformValue.children)
                {
                    child.gameObject.Collect(result, includeInactive, false);
                }
            }
        }

        /// <summary>Calls the method on every script of the (active) object that has it.</summary>
        public void SendMessage(string methodName)
        {
            Messages.Send(this, methodName, false, null);
        }

        public void SendMessage(string methodName, object value)
        {
            Messages.Send(this, methodName, true, value);
        }
    }
}
