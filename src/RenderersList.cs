using UnityEngine;

/// <summary>
/// The renderers of a model that are switched on and off together.
/// </summary>
public class RenderersList : MonoBehaviour
{
    public Renderer[] renderers;
}
