// Stand-in for the Unity engine: axis-aligned box colliders, rays and trigger bounds.
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        internal bool Overlaps(Bounds other)
        {
            for (int i = 0; i < 3; i++)
                if (min[i] >= other.max[i] || other.min[i] >= max[i]) return false;
            return true;
        }

        internal bool Contains(Vector3 point)
        {
            for (int i = 0; i < 3; i++)
                if (point[i] < min[i] || point[i] > max[i]) return false;
            return true;
        }

        // Distance along a normalized ray to where it enters the box.
        internal bool IntersectRay(Vector3 origin, Vector3 direction, out float distance)
        {
            float near = 0f, far = float.PositiveInfinity;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(direction[i]) < 1e-9f)
                {
                    if (origin[i] < min[i] || origin[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - origin[i]) / direction[i], t2 = (max[i] - origin[i]) / direction[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            distance = near;
            return true;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    // Boxes stay axis-aligned in the stand-in: the object's rotation does not turn them.
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = new Vector3(1, 1, 1);
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public static class Physics
    {
        // The nearest non-trigger box along the ray, skipping a box that holds the ray's origin.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity)
        {
            hitInfo = default;
            direction = direction.normalized;
            bool found = false;
            // Only BoxCollider objects are tested in this stub, whereas Unity's Raycast tests
            // colliders of every shape.
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                Bounds bounds = box.bounds;
                // Triggers are skipped in this stub, whereas Unity's raycasts hit them while
                // Physics.queriesHitTriggers keeps its default of true.
                if (box.isTrigger || bounds.Contains(origin) || !bounds.IntersectRay(origin, direction, out float distance) || distance > maxDistance)
                    continue;
                maxDistance = distance;
                hitInfo = new RaycastHit { point = origin + direction * distance, collider = box };
                found = true;
            }
            return found;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);
    }
}
