/*
 * Keeps each listed collider enabled only while its linked skinned mesh object is active, and
 * tells whether a collider belongs to the unit. Awake syncs once, so UpdateColliders must be
 * called again after meshes are toggled.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Отключает коллайдеры юнита при отключении его смешей.
/// </summary>
public class UnitColliders : MonoBehaviour
{
    [Serializable]
    public class ColliderLink
    {
        public Collider collider;
        public SkinnedMeshRenderer skinnedMesh;
    }

    public List<ColliderLink> colliders;

    void Awake()
    {
        UpdateColliders();
    }

    public void UpdateColliders()
    {
        foreach (ColliderLink link in colliders)
        {
            // A link with no mesh keeps its collider enabled; activeSelf ignores whether parents
            // are active.
            link.collider.enabled = link.skinnedMesh == null || link.skinnedMesh.gameObject.activeSelf;
        }
    }

    public bool IsUnitCollider(Collider collider)
    {
        ColliderLink link = colliders.Find(obj => obj.collider == collider);
        return link != null;
    }

    public SkinnedMeshRenderer GetSkinnedMesh(Collider collider)
    {
        ColliderLink link = colliders.Find(obj => obj.collider == collider);
        return link != null ? link.skinnedMesh : null;
    }
}
