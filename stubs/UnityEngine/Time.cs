// Stand-in for the Unity engine (UnityEngine): Time (advanced by the host's frames), Random (seedable
// from StandInSettings.Seed) and Screen (from StandInSettings).
using System;

namespace UnityEngine
{
    public static class Time
    {
        private static float timeScaleValue = 1f;

        /// <summary>Game seconds since the start: the sum of the frames' scaled deltas.</summary>
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return timeScaleValue; }
            set { timeScaleValue = Math.Max(0f, value); }
        }

        internal static void Advance(float delta)
        {
            frameCount++;
            deltaTime = delta * timeScaleValue;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = 0f;
            frameCount = 0;
            timeScaleValue = 1f;
        }
    }

    public static class Random
    {
        private static System.Random generator;

        /// <summary>Made on first use, so a seed set at start-up is the one used.</summary>
        private static System.Random Generator
        {
            get
            {
                if (generator == null)
                {
                    generator = StandInSettings.Seed.HasValue ? new System.Random(StandInSettings.Seed.Value) : new System.Random();
                }
                return generator;
            }
        }

        /// <summary>Starts over from StandInSettings.Seed at the next draw (EngineLoop.Reset calls it).</summary>
        public static void Reseed()
        {
            generator = null;
        }

        /// <summary>An int from min (included) to max (excluded); min when the range is empty.</summary>
        public static int Range(int min, int max)
        {
            return max > min ? Generator.Next(min, max) : min;
        }

        /// <summary>A float from min to max, both included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static float value
        {
            get { return (float)(Generator.Next(0, 16777217) / 16777216.0); }
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return StandInSettings.ScreenWidth; }
        }

        public static int height
        {
            get { return StandInSettings.ScreenHeight; }
        }

        public static float dpi
        {
            get { return StandInSettings.DensityDpi; }
        }
    }
}
