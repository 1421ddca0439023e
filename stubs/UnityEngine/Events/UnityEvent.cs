// Stand-in for the Unity engine (UnityEngine.Events): persistent-less events that hold and invoke listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { this.listeners.Add(call); }
        public void RemoveListener(UnityAction call) { this.listeners.Remove(call); }
        public void RemoveAllListeners() { this.listeners.Clear(); }
        public void Invoke()
        {
            foreach (UnityAction call in this.listeners.ToArray())
            {
                call();
            }
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { this.listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { this.listeners.Remove(call); }
        public void RemoveAllListeners() { this.listeners.Clear(); }
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in this.listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}
