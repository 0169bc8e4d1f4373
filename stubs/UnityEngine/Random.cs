// Part of the stand-in of the Unity engine: Random.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static float value { get { return (float)rng.NextDouble(); } }

        // Unity: both ends inclusive for floats.
        public static float Range(float min, float max) { return min + (max - min) * (float)rng.NextDouble(); }

        // Unity: max is exclusive for ints; returns min when max <= min.
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
    }
}
