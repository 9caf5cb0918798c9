// Stand-in for the OGRE-style SimpleSpline: a Hermite curve through the added points with
// Catmull-Rom tangents, and travel along it at constant speed (arc length found by sampling).
using System.Collections.Generic;
using UnityEngine;

namespace IF
{
    public class SimpleSpline
    {
        private const int SamplesPerSegment = 16;

        private readonly List<Vector3> points = new List<Vector3>();
        private readonly List<Vector3> tangents = new List<Vector3>();
        private float[] lengths;

        public bool autoCalc = true;

        public void Clear()
        {
            points.Clear();
            tangents.Clear();
            lengths = null;
        }

        public void AddPoint(Vector3 point)
        {
            points.Add(point);
            lengths = null;
            if (autoCalc)
            {
                RecalcTangents();
            }
        }

        public void RecalcTangents()
        {
            tangents.Clear();
            lengths = null;
            int n = points.Count;
            if (n < 2)
            {
                for (int i = 0; i < n; i++)
                {
                    tangents.Add(Vector3.zero);
                }
                return;
            }
            bool closed = points[0] == points[n - 1];
            for (int i = 0; i < n; i++)
            {
                if (i == 0 || i == n - 1)
                {
                    if (closed)
                    {
                        tangents.Add(0.5f * (points[1] - points[n - 2]));
                    }
                    else if (i == 0)
                    {
                        tangents.Add(0.5f * (points[1] - points[0]));
                    }
                    else
                    {
                        tangents.Add(0.5f * (points[n - 1] - points[n - 2]));
                    }
                }
                else
                {
                    tangents.Add(0.5f * (points[i + 1] - points[i - 1]));
                }
            }
        }

        public float GetTotalLength()
        {
            float[] table = GetLengths();
            return table.Length > 0 ? table[table.Length - 1] : 0f;
        }

        /// <summary>
        /// Unlike OGRE's interpolate, which splits the fraction evenly across segments, this maps
        /// it by sampled arc length. For example, with two segments of lengths 1 and 3, fraction
        /// 0.5 gives distance 2, about a third of the way along the second segment.
        /// </summary>
        public Vector3 InterpolateConstantSpeed(float fraction)
        {
            if (points.Count == 0)
            {
                return Vector3.zero;
            }
            if (points.Count == 1)
            {
                return points[0];
            }
            if (float.IsNaN(fraction))
            {
                fraction = 0f;
            }
            fraction = Mathf.Clamp01(fraction);
            float[] table = GetLengths();
            float total = table[table.Length - 1];
            if (total <= 0f)
            {
                return points[0];
            }
            float distance = fraction * total;
            int low = 0;
            int high = table.Length - 1;
            while (high - low > 1)
            {
                int middle = (low + high) / 2;
                if (table[middle] <= distance)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
            float sampleLength = table[high] - table[low];
            float local = sampleLength > 0f ? (distance - table[low]) / sampleLength : 0f;
            float position = (low + local) / SamplesPerSegment;
            int segment = Mathf.Min((int)position, points.Count - 2);
            return Interpolate(segment, position - segment);
        }

        private float[] GetLengths()
        {
            if (lengths != null)
            {
                return lengths;
            }
            if (points.Count < 2)
            {
                lengths = new float[0];
                return lengths;
            }
            int segments = points.Count - 1;
            lengths = new float[segments * SamplesPerSegment + 1];
            Vector3 previous = points[0];
            for (int k = 1; k < lengths.Length; k++)
            {
                int segment = (k - 1) / SamplesPerSegment;
                float t = (float)(k - segment * SamplesPerSegment) / SamplesPerSegment;
                Vector3 current = Interpolate(segment, t);
                lengths[k] = lengths[k - 1] + Vector3.Distance(previous, current);
                previous = current;
            }
            return lengths;
        }

        private Vector3 Interpolate(int segment, float t)
        {
            // Rebuilds the tangents here when their count lags the points, as happens when
            // autoCalc is off, whereas OGRE leaves this to an explicit recalcTangents call.
            if (tangents.Count != points.Count)
            {
                RecalcTangents();
            }
            Vector3 p1 = points[segment];
            Vector3 p2 = points[segment + 1];
            Vector3 m1 = tangents[segment];
            Vector3 m2 = tangents[segment + 1];
            float t2 = t * t;
            float t3 = t2 * t;
            float h1 = 2f * t3 - 3f * t2 + 1f;
            float h2 = -2f * t3 + 3f * t2;
            float h3 = t3 - 2f * t2 + t;
            float h4 = t3 - t2;
            return h1 * p1 + h2 * p2 + h3 * m1 + h4 * m2;
        }
    }
}
