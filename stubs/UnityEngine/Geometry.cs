// Stand-in for the Unity engine (UnityEngine): Rect, Bounds, Ray and Plane.
namespace UnityEngine
{
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Bounds
    {
        Vector3 centre;
        Vector3 halfSize;

        public Bounds(Vector3 center, Vector3 size)
        {
            centre = center;
            halfSize = size * 0.5f;
        }

        public Vector3 center { get { return centre; } set { centre = value; } }
        public Vector3 size { get { return halfSize * 2f; } set { halfSize = value * 0.5f; } }
        public Vector3 extents { get { return halfSize; } set { halfSize = value; } }
        public Vector3 min { get { return centre - halfSize; } }
        public Vector3 max { get { return centre + halfSize; } }

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            halfSize = (max - min) * 0.5f;
            centre = min + halfSize;
        }
    }

    public struct Ray
    {
        Vector3 rayOrigin;
        Vector3 rayDirection;

        public Ray(Vector3 origin, Vector3 direction)
        {
            rayOrigin = origin;
            rayDirection = direction.normalized;
        }

        public Vector3 origin { get { return rayOrigin; } set { rayOrigin = value; } }
        public Vector3 direction { get { return rayDirection; } set { rayDirection = value.normalized; } }

        public Vector3 GetPoint(float distance)
        {
            return rayOrigin + rayDirection * distance;
        }
    }

    public struct Plane
    {
        Vector3 planeNormal;
        float planeDistance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            planeNormal = inNormal.normalized;
            planeDistance = -Vector3.Dot(planeNormal, inPoint);
        }

        public Vector3 normal { get { return planeNormal; } }
        public float distance { get { return planeDistance; } }

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, planeNormal);
            float ndot = -Vector3.Dot(ray.origin, planeNormal) - planeDistance;
            // Here a ray within 1e-6 of parallel counts as a miss with enter 0. Unity tests the
            // same dot product with Mathf.Approximately against zero, a far tighter limit, so some
            // nearly parallel rays that hit in Unity miss here.
            if (Mathf.Abs(vdot) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }
    }
}
