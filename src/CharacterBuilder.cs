/*
 * Shows only child renderers whose names match the given meshes and hides the other direct-child
 * renderers; Awake applies the inspector list once.
 */
using UnityEngine;

public class CharacterBuilder : MonoBehaviour {
    public Transform[] enabledMeshes;

	// Use this for initialization
	void Awake ()
	{
	    if (enabledMeshes == null)
	    {
	        return;
	    }
        Build(enabledMeshes);
       this.enabled = false;
	}
    
    public void Build(Transform[] visibleMeshes)
    {
        enabledMeshes = visibleMeshes;
        if (enabledMeshes == null)
        {
            return;
        }

        // Iterating a Transform visits only direct children, so deeper renderers stay unchanged.
        foreach (Transform meshTransform in transform)
        {
            if (meshTransform.renderer != null)
            {
                meshTransform.renderer.enabled = false;
            }
        }
        foreach (var visibleMesh in enabledMeshes)
        {
            // Matching is by name only, and a missing child is skipped.
            Transform foundTransform = transform.Find(visibleMesh.name);
            if (foundTransform != null && foundTransform.renderer != null)
            {
                foundTransform.renderer.enabled = true;
            }
        }
    }
}
