// Stand-in for the Unity engine (UnityEngine): Animator, holding its parameters. Nothing is animated;
// a parameter change that the game's animation data (Resources/AnimationEvents.json) lists calls the
// listed animation events on the object once their time has passed, at the earliest in a later frame,
// as Unity does at the end of a clip. The data's shape:
// { "<script class, object name or *>": { "<Trigger>" | "<Param>=<value>" | "enable": [ { "function": "...", "time": 0.3, "arg": null } ] } }
// (the entries of the object's script classes and their bases are looked up first, then its name, then "*";
// bools are written true/false; "enable" is the default state, started when the object becomes active).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private sealed class EventSpec
        {
            public string function;
            public float time;
            public object arg;
        }

        private sealed class PendingEvent
        {
            public Animator animator;
            public EventSpec spec;
            public float due;
            public int frame;
        }

        private static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private static readonly List<PendingEvent> pending = new List<PendingEvent>();
        private static Dictionary<string, Dictionary<string, List<EventSpec>>> eventData;

        private readonly Dictionary<int, object> parameters = new Dictionary<int, object>();

        public bool isInitialized
        {
            get { return this.isActiveAndEnabled; }
        }

        /// <summary>A hash of the name that can be turned back into it.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            int result = (int)hash;
            lock (names)
            {
                names[result] = name;
            }
            return result;
        }

        internal static string HashToName(int hash)
        {
            string name;
            lock (names)
            {
                return names.TryGetValue(hash, out name) ? name : hash.ToString(CultureInfo.InvariantCulture);
            }
        }

        public void SetTrigger(int id)
        {
            this.parameters[id] = true;
            this.Changed(HashToName(id));
        }

        public bool GetBool(int id)
        {
            object value;
            return this.parameters.TryGetValue(id, out value) && value is bool && (bool)value;
        }

        public void SetBool(int id, bool value)
        {
            this.Set(id, value, value ? "true" : "false");
        }

        public void SetInteger(int id, int value)
        {
            this.Set(id, value, value.ToString(CultureInfo.InvariantCulture));
        }

        private void Set(int id, object value, string text)
        {
            object old;
            if (this.parameters.TryGetValue(id, out old) && Equals(old, value))
            {
                return;
            }
            this.parameters[id] = value;
            this.Changed(HashToName(id) + "=" + text);
        }

        /// <summary>Schedules the events that the data lists for this object and key.</summary>
        private void Changed(string key)
        {
            if (!this.isActiveAndEnabled)
            {
                return;
            }
            Dictionary<string, Dictionary<string, List<EventSpec>>> data = LoadEventData();
            List<EventSpec> specs = null;
            foreach (string entryName in this.EntryNames())
            {
                Dictionary<string, List<EventSpec>> entry;
                if (data.TryGetValue(entryName, out entry) && entry.TryGetValue(key, out specs))
                {
                    break;
                }
            }
            if (specs == null)
            {
                return;
            }
            // The new state interrupts the clip that was playing: its events will not come.
            pending.RemoveAll(p => p.animator == this);
            foreach (EventSpec spec in specs)
            {
                pending.Add(new PendingEvent { animator = this, spec = spec, due = Time.time + spec.time, frame = Time.frameCount });
            }
        }

        /// <summary>The data's entries for this object: its scripts' classes and their bases, its name, then "*".</summary>
        private IEnumerable<string> EntryNames()
        {
            foreach (Component component in this.gameObject.components.ToArray())
            {
                for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    yield return type.Name;
                }
            }
            yield return this.gameObject.name;
            yield return "*";
        }

        /// <summary>The default state starts each time the object becomes active: its events are the key "enable".</summary>
        internal override void EngineOnEnable()
        {
            base.EngineOnEnable();
            this.Changed("enable");
        }

        private static Dictionary<string, Dictionary<string, List<EventSpec>>> LoadEventData()
        {
            if (eventData == null)
            {
                string path = Path.Combine(Resources.Folder, "AnimationEvents.json");
                eventData = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<EventSpec>>>>(File.ReadAllText(path))
                    : null;
                eventData = eventData ?? new Dictionary<string, Dictionary<string, List<EventSpec>>>();
            }
            return eventData;
        }

        /// <summary>Deactivation resets the animator as Unity does: parameters back to defaults, clips stopped.</summary>
        internal override void EngineOnDisable()
        {
            this.parameters.Clear();
            pending.RemoveAll(p => p.animator == this);
        }

        /// <summary>Calls the events that are due, in time order, on objects that are still active.</summary>
        internal static void RunEvents()
        {
            List<PendingEvent> due = pending.FindAll(p => Time.time >= p.due && Time.frameCount > p.frame);
            if (due.Count == 0)
            {
                return;
            }
            due.Sort((a, b) => a.due.CompareTo(b.due));
            foreach (PendingEvent p in due)
            {
                if (!pending.Remove(p))
                {
                    continue;
                }
                GameObject go = p.animator.gameObject;
                if (p.animator.destroyed || go == null || !go.activeInHierarchy)
                {
                    continue;
                }
                bool received = false;
                foreach (Component component in go.components.ToArray())
                {
                    object result;
                    if (component is MonoBehaviour && !component.destroyed
                        && Messages.Call(component, p.spec.function, p.spec.arg != null, p.spec.arg, out result))
                    {
                        received = true;
                    }
                }
                if (!received)
                {
                    Debug.LogWarningFormat("AnimationEvent '{0}' on animator {1} has no receiver!", p.spec.function, go.name);
                }
            }
        }

        internal static void ResetAll()
        {
            pending.Clear();
            eventData = null;
        }
    }
}
