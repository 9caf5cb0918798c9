// Stand-in for the Unity engine (UnityEngine): colliders and physics queries (every cast answers "no hit").
namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider hitCollider;
        internal Vector3 hitPoint;

        public Collider collider { get { return hitCollider; } }
        public Vector3 point { get { return hitPoint; } }
        /// <summary>
        /// Always the collider's transform, whereas Unity gives the hit rigidbody's transform when
        /// there is one.
        /// </summary>
        public Transform transform { get { return hitCollider == null ? null : hitCollider.transform; } }
    }

    public class Collider : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public Bounds bounds
        {
            // A zero-size box at the object's position, whatever the collider's shape, whereas
            // Unity gives the world-space box enclosing the collider.
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 boxSize = Vector3.one;

        public Vector3 size
        {
            get { return boxSize; }
            set { boxSize = value; }
        }

        public Vector3 center { get; set; }
    }

    public class CapsuleCollider : Collider
    {
        float capsuleRadius = 0.5f;
        float capsuleHeight = 2f;

        public Vector3 center { get; set; }

        public float radius
        {
            get { return capsuleRadius; }
            set { capsuleRadius = value; }
        }

        public float height
        {
            get { return capsuleHeight; }
            set { capsuleHeight = value; }
        }
    }

    public class Rigidbody : Component
    {
        public bool freezeRotation { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            return new RaycastHit[0];
        }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Cell", "BloodSplatters", "XRay" };

        public static int NameToLayer(string layerName)
        {
            return System.Array.IndexOf(names, layerName);
        }
    }
}
