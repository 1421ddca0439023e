using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses the copies of each prefab: a despawned copy is deactivated and kept under this object,
/// and the next spawn of that prefab takes it back instead of making a new one.
/// </summary>
public class PoolManager : Singleton<PoolManager>
{
    private readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();

    /// <summary>
    /// Makes count inactive copies of prefab ready in its pool.
    /// </summary>
    public void InitPool(GameObject prefab, int count)
    {
        Stack<GameObject> pool = GetPool(prefab);
        for (int i = 0; i < count; i++)
        {
            GameObject copy = Instantiate(prefab, transform);
            copy.SetActive(false);
            pool.Push(copy);
        }
    }

    /// <summary>
    /// An active copy of prefab as the last child of parent.
    /// </summary>
    public GameObject SpawnObject(GameObject prefab, Transform parent)
    {
        Stack<GameObject> pool = GetPool(prefab);
        GameObject copy = null;
        // Copies destroyed while in the pool are skipped.
        while (pool.Count > 0 && copy == null)
        {
            copy = pool.Pop();
        }
        if (copy == null)
        {
            // Made under this active object first, so that it wakes even when parent is hidden.
            copy = Instantiate(prefab, transform);
        }
        copy.transform.SetParent(parent, false);
        copy.transform.SetAsLastSibling();
        copy.SetActive(true);
        return copy;
    }

    /// <summary>
    /// Deactivates a copy of prefab and takes it back into the pool.
    /// </summary>
    public void DespawnObject(GameObject prefab, GameObject copy)
    {
        if (copy == null)
        {
            return;
        }
        copy.SetActive(false);
        copy.transform.SetParent(transform, false);
        Stack<GameObject> pool = GetPool(prefab);
        if (!pool.Contains(copy))
        {
            pool.Push(copy);
        }
    }

    /// <summary>
    /// Despawns every child of parent as a copy of prefab.
    /// </summary>
    public void DespawnChildren(GameObject prefab, Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            DespawnObject(prefab, parent.GetChild(i).gameObject);
        }
    }

    private Stack<GameObject> GetPool(GameObject prefab)
    {
        Stack<GameObject> pool;
        if (!pools.TryGetValue(prefab, out pool))
        {
            pool = new Stack<GameObject>();
            pools.Add(prefab, pool);
        }
        return pool;
    }
}
