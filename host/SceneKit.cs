// The host's scene-building helpers: objects with components, and the serialized references that
// Unity's scene file would hold, set the way the scene names them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class SceneKit
{
    private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>A new UI object (with a RectTransform) under parent (a scene root when null) with the given components.</summary>
    public static GameObject Node(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        foreach (Type type in components)
        {
            if (go.GetComponent(type) == null)
            {
                go.AddComponent(type);
            }
        }
        return go;
    }

    public static GameObject Node(string name, GameObject parent, params Type[] components)
    {
        return Node(name, parent == null ? null : parent.transform, components);
    }

    /// <summary>Sets a field (public or serialized private) of a component, as the scene file does.</summary>
    public static void Set(object component, string field, object value)
    {
        FieldInfo info = FindField(component.GetType(), field);
        if (info == null)
        {
            throw new ArgumentException(component.GetType().Name + " has no field " + field);
        }
        info.SetValue(component, value);
    }

    private static FieldInfo FindField(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
        {
            FieldInfo info = type.GetField(name, InstanceFields | BindingFlags.DeclaredOnly);
            if (info != null)
            {
                return info;
            }
        }
        return null;
    }

    private static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            foreach (FieldInfo info in type.GetFields(InstanceFields | BindingFlags.DeclaredOnly))
            {
                if (info.IsPublic ? info.GetCustomAttribute<NonSerializedAttribute>() == null : info.GetCustomAttribute<SerializeField>() != null)
                {
                    yield return info;
                }
            }
        }
    }

    /// <summary>
    /// Sets every serialized reference left empty: to the object of the field's name under the
    /// component (else anywhere in the given objects); to the only component of that type when the
    /// scene holds one; else to a new child of that name. Lists and arrays of components take the
    /// components of that type under the object of the field's name.
    /// </summary>
    public static void Wire(IList<GameObject> scope)
    {
        List<Transform> all = scope.SelectMany(go => go.GetComponentsInChildren<Transform>(true)).ToList();
        foreach (Transform t in all.ToArray())
        {
            foreach (MonoBehaviour component in t.GetComponents<MonoBehaviour>())
            {
                foreach (FieldInfo field in SerializedFields(component.GetType()))
                {
                    WireField(component, field, all);
                }
            }
        }
    }

    private static void WireField(MonoBehaviour component, FieldInfo field, List<Transform> all)
    {
        Type type = field.FieldType;
        object current = field.GetValue(component);
        Type element = type.IsArray ? type.GetElementType()
            : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        if (element != null)
        {
            if (!typeof(Component).IsAssignableFrom(element) || (current != null && ((ICollection)current).Count > 0))
            {
                return;
            }
            Transform holder = Named(component.transform, field.Name, all);
            if (holder == null)
            {
                return;
            }
            Component[] items = holder.GetComponentsInChildren<Component>(true).Where(c => element.IsInstanceOfType(c)).ToArray();
            var list = (IList)Activator.CreateInstance(type.IsArray ? type : type, type.IsArray ? new object[] { items.Length } : new object[0]);
            for (int i = 0; i < items.Length; i++)
            {
                if (type.IsArray) list[i] = items[i]; else list.Add(items[i]);
            }
            field.SetValue(component, list);
            return;
        }
        if (!typeof(UnityEngine.Object).IsAssignableFrom(type) || (current is UnityEngine.Object && (UnityEngine.Object)current != null))
        {
            return;
        }
        if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
        {
            return;
        }
        Transform found = Named(component.transform, field.Name, all);
        if (found == null && typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly != typeof(MonoBehaviour).Assembly)
        {
            Transform[] ofType = all.Where(t => t.GetComponent(type) != null).ToArray();
            if (ofType.Length == 1)
            {
                found = ofType[0];
            }
        }
        if (found == null)
        {
            found = Node(Capitalize(field.Name), component.transform).transform;
            all.Add(found);
        }
        if (type == typeof(GameObject))
        {
            field.SetValue(component, found.gameObject);
        }
        else
        {
            Component value = found.GetComponent(type) ?? found.gameObject.AddComponent(type);
            field.SetValue(component, value);
        }
    }

    private static Transform Named(Transform under, string field, List<Transform> all)
    {
        string name = Capitalize(field.TrimStart('_'));
        Transform[] below = under.GetComponentsInChildren<Transform>(true);
        return below.FirstOrDefault(t => t != under && string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase))
            ?? all.FirstOrDefault(t => string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase));
    }

    private static string Capitalize(string name)
    {
        return char.ToUpperInvariant(name[0]) + name.Substring(1);
    }
}
