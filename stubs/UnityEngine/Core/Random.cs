// Stand-in for the Unity engine: Random (real draws; EngineLoop.Reset seeds it, so a test repeats).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random();

        internal static void Seed(int seed) { s_rng = new System.Random(seed); }

        public static float value { get { return (float)s_rng.NextDouble(); } }
        public static float Range(float min, float max) { return min + (float)s_rng.NextDouble() * (max - min); }
        public static int Range(int min, int max) { return max <= min ? min : s_rng.Next(min, max); }
    }
}
