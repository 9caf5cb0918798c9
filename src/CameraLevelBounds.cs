/*
 * Registers each direct child's collider with the scene's CameraMovement as a level bound at
 * start, and in the editor draws those bounds as red wire boxes widened by the main camera's
 * offset from its parent.
 */
using UnityEngine;

public class CameraLevelBounds : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        CameraMovement movement = FindObjectOfType(typeof(CameraMovement)) as CameraMovement;
        if (movement == null)
        {
            // With no CameraMovement in the scene, no bounds are registered.
            return;
        }
        foreach (Transform t in transform)
        {
            Collider collider = t.GetComponent<Collider>();
            if (collider != null)
            {
                movement.AddLevelBound(collider);
            }
        }
    }

    void OnDrawGizmosSelected()
    {
        // The offset needs the camera's parent, so nothing is drawn without one.
        if (Camera.main == null || Camera.main.transform.parent == null)
        {
            return;
        }
        Vector3 cameraOffset = Camera.main.transform.parent.position - Camera.main.transform.position;
        foreach (Transform t in transform)
        {
            Collider collider = t.GetComponent<Collider>();
            if (collider != null)
            {
                DrawBound(collider, cameraOffset);
            }
        }
    }

    void DrawBound(Collider collider, Vector3 cameraOffset)
    {
        if (collider == null)
        {
            return;
        }
        Gizmos.color = Color.red;
        Bounds outerBound = collider.bounds;
        Vector3 size = outerBound.extents;
        // Extents grow by the horizontal offset, e.g. extent x 5 and offset x -3 give a box width
        // of (5+3)*2 = 16.
        size.x += Mathf.Abs(cameraOffset.x);
        size.z += Mathf.Abs(cameraOffset.z);
        // Height ignores the collider and comes only from the vertical offset.
        size.y = Mathf.Abs(cameraOffset.y);
        size *= 2.0f;
        Vector3 center = outerBound.center;
        center.y = 0;
        Gizmos.DrawWireCube(center, size);
    }
}
