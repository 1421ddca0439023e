using UnityEngine;

/// <summary>
/// One component of type T in the scene, reachable through Instance. Instance is taken from the
/// component's own Awake, or looked up in the scene when it is read before that Awake has run (a
/// manager's Awake may read another manager, and a subclass with its own Awake, like
/// DeviceMetrics, hides this one).
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    Debug.LogErrorFormat("No instance of {0} in the scene", typeof(T).Name);
                }
            }
            return instance;
        }
    }

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.LogWarningFormat("Second instance of {0} on {1}, the first one stays", typeof(T).Name, name);
        }
        else
        {
            instance = this as T;
        }
        AwakeSingleton();
    }

    /// <summary>
    /// The subclass's Awake; runs once Instance is set.
    /// </summary>
    protected virtual void AwakeSingleton()
    {
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
