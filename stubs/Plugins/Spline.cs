// Stand-in for the Spline Controller snippet's path: the path's nodes are the children of this
// object, in order; the path takes duration seconds from the first node to the last.
using UnityEngine;

public class Spline : MonoBehaviour
{
    public float duration = 5f;

    public Transform[] GetNodes()
    {
        Transform[] nodes = new Transform[transform.childCount];
        for (int i = 0; i < nodes.Length; i++)
        {
            nodes[i] = transform.GetChild(i);
        }
        return nodes;
    }

    public void PrepareInterpolator(SplineInterpolator interpolator, Transform moved)
    {
        Transform[] nodes = GetNodes();
        interpolator.ClearNodes(moved);
        float step = nodes.Length > 1 ? duration / (nodes.Length - 1) : 0f;
        for (int i = 0; i < nodes.Length; i++)
        {
            interpolator.AddPoint(nodes[i].position, nodes[i].rotation, step * i);
        }
    }
}
