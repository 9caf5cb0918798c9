// Stand-in for the Unity engine (UnityEngine): Random (seeded, so runs repeat).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random(1);

        internal static void Reseed()
        {
            generator = new System.Random(1);
        }

        public static float Range(float min, float max)
        {
            // Never returns max itself, whereas Unity's float range includes both ends.
            return min + (max - min) * (float)generator.NextDouble();
        }

        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return generator.Next(min, max);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                    {
                        return v;
                    }
                }
            }
        }
    }
}
