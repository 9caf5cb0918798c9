// Stand-in for the Spline Controller snippet's interpolator: moves a transform through timed nodes
// (positions on a Catmull-Rom curve, rotations by spherical interpolation) as frames pass.
using System.Collections.Generic;
using UnityEngine;

public enum eWrapMode
{
    ONCE,
    LOOP
}

public class SplineInterpolator : MonoBehaviour
{
    public delegate void OnEndCallback();

    private struct Node
    {
        public Vector3 Position;
        public Quaternion Rotation;
        public float Time;
    }

    private readonly List<Node> nodes = new List<Node>();
    private Transform target;
    private OnEndCallback onEnd;
    private bool rotations;
    private eWrapMode wrapMode;
    private float currentTime;
    private bool running;

    public bool IsRunning
    {
        get { return running; }
    }

    public void ClearNodes(Transform moved)
    {
        nodes.Clear();
        target = moved;
        running = false;
    }

    public void AddPoint(Vector3 position, Quaternion rotation, float time)
    {
        nodes.Add(new Node { Position = position, Rotation = rotation, Time = time });
    }

    public void StartInterpolation(OnEndCallback endCallback, bool rotations, eWrapMode mode)
    {
        onEnd = endCallback;
        this.rotations = rotations;
        wrapMode = mode;
        currentTime = 0f;
        running = true;
        if (nodes.Count > 0)
        {
            Apply(0, 0f);
        }
    }

    private void Update()
    {
        if (!running)
        {
            return;
        }
        currentTime += Time.deltaTime;
        float endTime = nodes.Count > 0 ? nodes[nodes.Count - 1].Time : 0f;
        if (currentTime >= endTime)
        {
            if (wrapMode == eWrapMode.LOOP && endTime > 0f)
            {
                currentTime %= endTime;
            }
            else
            {
                running = false;
                if (nodes.Count > 0)
                {
                    Apply(nodes.Count - 1, 0f);
                }
                if (onEnd != null)
                {
                    onEnd();
                }
                return;
            }
        }
        int segment = 0;
        while (segment < nodes.Count - 2 && currentTime >= nodes[segment + 1].Time)
        {
            segment++;
        }
        float span = nodes[segment + 1].Time - nodes[segment].Time;
        float u = span > 0f ? Mathf.Clamp01((currentTime - nodes[segment].Time) / span) : 1f;
        Apply(segment, u);
    }

    private void Apply(int segment, float u)
    {
        Transform moved = target != null ? target : transform;
        int last = nodes.Count - 1;
        if (segment >= last)
        {
            moved.position = nodes[last].Position;
            if (rotations)
            {
                moved.rotation = nodes[last].Rotation;
            }
            return;
        }
        Vector3 p0 = nodes[Mathf.Max(segment - 1, 0)].Position;
        Vector3 p1 = nodes[segment].Position;
        Vector3 p2 = nodes[segment + 1].Position;
        Vector3 p3 = nodes[Mathf.Min(segment + 2, last)].Position;
        moved.position = CatmullRom(p0, p1, p2, p3, u);
        if (rotations)
        {
            // Uses plain slerp between the two nodes' rotations, whereas the Spline Controller
            // interpolator blends them by squad through the neighbouring nodes.
            moved.rotation = Quaternion.Slerp(nodes[segment].Rotation, nodes[segment + 1].Rotation, u);
        }
    }

    private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float u)
    {
        float u2 = u * u;
        float u3 = u2 * u;
        return 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
    }
}
