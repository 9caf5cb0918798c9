// Stand-in for the Edelweiss Decal System (skinned decals): nothing is cut or drawn; the objects keep
// the projectors and meshes they are given so that the game's bookkeeping holds.
using System.Collections.Generic;
using UnityEngine;

public class DS_SkinnedDecals : MonoBehaviour
{
    public Rect[] CurrentUvRectangles = new Rect[] { new Rect(0f, 0f, 1f, 1f) };

    public Edelweiss.DecalSystem.SkinnedDecalsMesh LastDecalsMesh { get; private set; }

    /// <summary>
    /// Only remembers the mesh, whereas the library's UpdateDecalsMeshes rebuilds the drawn decal
    /// meshes from it.
    /// </summary>
    public void UpdateDecalsMeshes(Edelweiss.DecalSystem.SkinnedDecalsMesh decalsMesh)
    {
        LastDecalsMesh = decalsMesh;
    }
}

namespace Edelweiss.DecalSystem
{
    public class SkinnedDecalProjector
    {
        public SkinnedDecalProjector(Vector3 position, Quaternion rotation, Vector3 scale, float cullingAngle, float meshOffset, int uvRectangleIndex, int uv2RectangleIndex)
        {
            Position = position;
            Rotation = rotation;
            Scale = scale;
            CullingAngle = cullingAngle;
            MeshOffset = meshOffset;
            UVRectangleIndex = uvRectangleIndex;
            UV2RectangleIndex = uv2RectangleIndex;
        }

        public Vector3 Position { get; private set; }

        public Quaternion Rotation { get; private set; }

        public Vector3 Scale { get; private set; }

        public float CullingAngle { get; private set; }

        public float MeshOffset { get; private set; }

        public int UVRectangleIndex { get; private set; }

        public int UV2RectangleIndex { get; private set; }
    }

    public class SkinnedDecalsMesh
    {
        private readonly List<SkinnedDecalProjector> projectors = new List<SkinnedDecalProjector>();

        public SkinnedDecalsMesh(DS_SkinnedDecals decals)
        {
            Decals = decals;
        }

        public DS_SkinnedDecals Decals { get; private set; }

        public int AddedMeshCount { get; private set; }

        public void AddProjector(SkinnedDecalProjector projector)
        {
            projectors.Add(projector);
        }

        public void RemoveProjector(SkinnedDecalProjector projector)
        {
            projectors.Remove(projector);
        }

        /// <summary>
        /// Only raises AddedMeshCount and keeps none of its arguments, whereas the library builds
        /// decal geometry from the mesh here.
        /// </summary>
        public void Add(Mesh mesh, Transform[] bones, SkinQuality quality, Matrix4x4 worldToLocalMatrix, Matrix4x4 localToWorldMatrix)
        {
            AddedMeshCount++;
        }

        public void OffsetActiveProjectorVertices()
        {
        }
    }

    public class SkinnedDecalsMeshCutter
    {
        public void CutDecalsPlanes(SkinnedDecalsMesh decalsMesh)
        {
        }
    }

    public static class ProjectorRotationUtility
    {
        public static Quaternion ProjectorRotation(Vector3 forward, Vector3 upward)
        {
            if (forward.sqrMagnitude < 1e-12f)
            {
                return Quaternion.identity;
            }
            Vector3 cross = Vector3.Cross(forward.normalized, upward.normalized);
            if (cross.sqrMagnitude < 1e-6f)
            {
                upward = Mathf.Abs(forward.normalized.z) < 0.9f ? Vector3.forward : Vector3.right;
            }
            return Quaternion.LookRotation(forward, upward);
        }
    }
}
