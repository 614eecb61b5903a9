// Stand-in for UnityEngine.GeometryUtility (Unity engine): plain replacement with real math. The
// frustum planes of a camera (left, right, bottom, top, near, far; normals pointing inwards) from its
// transform, field of view, aspect and clip planes, and the box-against-planes test.
namespace UnityEngine
{
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Transform t = camera.transform;
            Vector3 p = t.position;
            Vector3 f = t.forward, r = t.right, u = t.up;
            var planes = new Plane[6];
            float halfH = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), halfW = halfH * camera.aspect;
            planes[0] = new Plane(Vector3.Cross(u, f - r * halfW), p);
            planes[1] = new Plane(Vector3.Cross(f + r * halfW, u), p);
            planes[2] = new Plane(Vector3.Cross(f - u * halfH, r), p);
            planes[3] = new Plane(Vector3.Cross(r, f + u * halfH), p);
            planes[4] = new Plane(f, p + f * camera.nearClipPlane);
            planes[5] = new Plane(-f, p + f * camera.farClipPlane);
            return planes;
        }

        /// <summary>True unless the box lies wholly on the outer side of one of the planes.</summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal;
                float reach = Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z;
                if (plane.GetDistanceToPoint(c) + reach < 0f)
                    return false;
            }
            return true;
        }
    }
}
