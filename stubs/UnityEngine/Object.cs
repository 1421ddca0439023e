// Stand-in for the Unity engine (UnityEngine): Object with Unity's fake null (a destroyed object compares
// equal to null and is false), Destroy, Instantiate (a deep copy of a GameObject hierarchy) and the
// scene searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;

        public virtual string name
        {
            get { return this.objectName; }
            set { this.objectName = value; }
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null;
            bool yNull = (object)y == null;
            if (xNull && yNull)
            {
                return true;
            }
            if (yNull)
            {
                return x.destroyed;
            }
            if (xNull)
            {
                return y.destroyed;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsDead(exists);
        }

        public override bool Equals(object other)
        {
            // Equals is reference equality here, so a destroyed object's Equals(null) is false,
            // unlike Unity, whose Equals follows the same fake-null rule as ==.
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.name, this.GetType().FullName);
        }

        internal static bool IsDead(Object o)
        {
            return (object)o == null || o.destroyed;
        }

        /// <summary>Destroys the object at the end of the frame (or t seconds later).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            EngineLoop.QueueDestroy(obj, t);
        }

        /// <summary>There is one scene and no scene loading, so every object already survives.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>The first object of the type on an active GameObject of the scene.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            Object[] found = SceneRegistry.FindAll(typeof(T), false);
            return found.Length > 0 ? (T)found[0] : null;
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null);
        }

        /// <summary>A copy under the parent, keeping its local position.</summary>
        public static Object Instantiate(Object original, Transform parent)
        {
            return Clone(original, parent);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent);
        }

        private static Object Clone(Object original, Transform parent)
        {
            if (IsDead(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject;
            if (sourceObject == null && original is Component)
            {
                sourceObject = ((Component)original).gameObject;
            }
            // An asset is copied member by member here, so its arrays, lists and nested objects
            // are shared with the original, and its non-serialized fields are copied too; Unity's
            // Instantiate copies an asset's serialized fields into a new object of their own.
            if (sourceObject == null)
            {
                // An asset (ScriptableObject, TextAsset, ...): a copy of its fields.
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneHierarchy(sourceObject, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            clone.name = sourceObject.name + "(Clone)";
            clone.transform.AttachRaw(parent);
            if (clone.activeInHierarchy)
            {
                EngineLoop.Activate(clone);
            }
            return map[original];
        }

        /// <summary>Builds the copy of the hierarchy, dormant: no Awake until the fields are copied.</summary>
        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name);
            clone.activeSelfValue = source.activeSelf;
            map[source] = clone;
            for (int i = 0; i < source.components.Count; i++)
            {
                Component component = source.components[i];
                if (component.destroyed)
                {
                    continue;
                }
                if (component is Transform)
                {
                    Transform copy = component is RectTransform ? clone.UseRectTransform() : clone.transform;
                    map[component] = copy;
                    continue;
                }
                Component added = (Component)CreateInstanceOf(component.GetType());
                added.gameObjectValue = clone;
                clone.components.Add(added);
                if (component is Behaviour)
                {
                    ((Behaviour)added).enabledValue = ((Behaviour)component).enabledValue;
                }
                if (added is MonoBehaviour)
                {
                    SceneRegistry.Behaviours.Add((MonoBehaviour)added);
                }
                map[component] = added;
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                GameObject childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.AttachRaw(clone.transform);
            }
            clone.transform.CopyLocalValues(source.transform);
            return clone;
        }

        internal static object CreateInstanceOf(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>
        /// Copies the serialized fields as Unity does: of the game's classes the public and
        /// [SerializeField] ones, of the engine's classes all but read-only ones. References to objects
        /// inside the cloned hierarchy point to their clones; events get the same listeners (remapped
        /// likewise); delegates and collections other than arrays and lists keep the new object's own.
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false)
                        || (!engine && !field.IsPublic && !field.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }
                    if (IsEventType(field.FieldType))
                    {
                        CopyEvent(field, source, target, map);
                        continue;
                    }
                    if (field.IsInitOnly)
                    {
                        continue;
                    }
                    object value;
                    if (TryCopyValue(field.GetValue(source), map, depth, out value))
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static bool IsEventType(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.Namespace == "UnityEngine.Events")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An event's listeners are copied as the scene's wiring: a listener on an object inside the
        /// cloned hierarchy calls the clone's object instead.
        /// </summary>
        private static void CopyEvent(FieldInfo field, object source, object target, Dictionary<Object, Object> map)
        {
            object sourceEvent = field.GetValue(source);
            object targetEvent = field.GetValue(target);
            if (sourceEvent == null)
            {
                return;
            }
            if (targetEvent == null)
            {
                targetEvent = CreateInstanceOf(sourceEvent.GetType());
                field.SetValue(target, targetEvent);
            }
            for (Type t = sourceEvent.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo listField in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type listType = listField.FieldType;
                    if (!listType.IsGenericType || listType.GetGenericTypeDefinition() != typeof(List<>)
                        || !typeof(Delegate).IsAssignableFrom(listType.GetGenericArguments()[0]))
                    {
                        continue;
                    }
                    IList from = (IList)listField.GetValue(sourceEvent);
                    IList to = (IList)listField.GetValue(targetEvent);
                    if (from == null || to == null)
                    {
                        continue;
                    }
                    to.Clear();
                    foreach (Delegate listener in from)
                    {
                        Object owner = listener.Target as Object;
                        Object mapped;
                        if (owner != null && map.TryGetValue(owner, out mapped))
                        {
                            to.Add(Delegate.CreateDelegate(listener.GetType(), mapped, listener.Method));
                        }
                        else
                        {
                            to.Add(listener);
                        }
                    }
                }
            }
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        }

        private static bool TryCopyValue(object value, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            // A null field stays null in the copy, unlike Unity, whose serializer fills a null
            // field of a serializable class type with a new instance.
            if (value == null)
            {
                return true;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return true;
            }
            if (value is Object)
            {
                Object mapped;
                if (map.TryGetValue((Object)value, out mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            if (value is Delegate || IsEventType(type))
            {
                return false;
            }
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object element;
                    if (TryCopyValue(source.GetValue(i), map, depth + 1, out element))
                    {
                        array.SetValue(element, i);
                    }
                }
                copy = array;
                return true;
            }
            // A list whose items are themselves lists is copied here too, whereas Unity does not
            // serialize nested lists, so its clone keeps such a field as the new object's
            // constructor set it.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in source)
                {
                    object element;
                    list.Add(TryCopyValue(item, map, depth + 1, out element) ? element : null);
                }
                copy = list;
                return true;
            }
            if (depth < 8 && type.IsClass && type.Assembly != typeof(object).Assembly && type.IsDefined(typeof(SerializableAttribute), false))
            {
                object nested = CreateInstanceOf(type);
                CopyFields(value, nested, map, depth + 1);
                copy = nested;
                return true;
            }
            return false;
        }
    }

    /// <summary>The scene: every live GameObject, the root order and the MonoBehaviours in creation order.</summary>
    internal static class SceneRegistry
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Transform> Roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();

        internal static Object[] FindAll(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component component in go.components)
                {
                    if (!component.destroyed && type.IsInstanceOfType(component))
                    {
                        found.Add(component);
                    }
                }
            }
            return found.ToArray();
        }
    }
}
