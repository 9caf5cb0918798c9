/*
 * Holds an inspector-assigned array of renderers on a Unity component.
 */
using UnityEngine;

public class RenderersList : MonoBehaviour
{
    public Renderer[] renderers;
}
