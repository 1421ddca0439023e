// Stand-in for the Unity engine (UnityEngine): Input with the touches and keys that the host feeds before
// a frame (SetTouches, PressKey); they are cleared after that frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static Touch[] touchList = new Touch[0];
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool multiTouchEnabled { get; set; } = true;

        public static int touchCount
        {
            get { return touchList.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return touchList[index];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        /// <summary>Host: the touches of the next frame (only the first when multi-touch is off).</summary>
        public static void SetTouches(params Touch[] frameTouches)
        {
            if (!multiTouchEnabled && frameTouches.Length > 1)
            {
                frameTouches = new Touch[] { frameTouches[0] };
            }
            touchList = frameTouches;
        }

        /// <summary>Host: a key pressed during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        /// <summary>After a frame: its presses and touches have been seen.</summary>
        internal static void EndFrame()
        {
            keysDown.Clear();
            touchList = new Touch[0];
        }

        internal static void Reset()
        {
            EndFrame();
            multiTouchEnabled = true;
        }
    }
}
