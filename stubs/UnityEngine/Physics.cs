// Stand-in for UnityEngine's physics and navigation: plain geometry over the scene's colliders as
// axis-aligned boxes, filtered by GameObject.layer against the mask. As in Unity, a ray ignores a
// collider it starts inside. The nav mesh is a flat floor at height 0 under the whole level.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;

        public bool Contains(Vector3 point)
        {
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
        }
    }

    public class Collider : Component
    {
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The box follows only the game object's position. Unity's bounds also take in the
        /// collider's rotation and lossy scale.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;

        public Transform transform => collider?.transform;
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        /// <summary>
        /// queryTriggerInteraction is ignored here and in OverlapSphere. Unity uses it to include
        /// or skip trigger colliders.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = Cast(origin, 0f, direction, maxDistance, layerMask).FirstOrDefault();
            return hitInfo.collider != null;
        }

        /// <summary>
        /// Every collider the sphere meets along the way, nearest first.
        /// </summary>
        public static Il2CppArrayBase<RaycastHit> SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(origin, radius, direction, maxDistance, layerMask).ToArray();
        }

        public static Il2CppArrayBase<Collider> OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Colliders(layerMask).Where(c =>
            {
                Bounds box = c.bounds;
                var closest = new Vector3(Math.Clamp(position.x, box.min.x, box.max.x), Math.Clamp(position.y, box.min.y, box.max.y), Math.Clamp(position.z, box.min.z, box.max.z));
                return Vector3.Distance(closest, position) <= radius;
            }).ToArray();
        }

        private static IEnumerable<Collider> Colliders(int layerMask)
        {
            return Object.FindObjectsOfType<Collider>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0);
        }

        private static IEnumerable<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider collider in Colliders(layerMask))
            {
                // The sphere is swept as a box grown by its diameter, so near box corners it hits
                // sooner than Unity's round sweep. A collider the sphere overlaps at the start is
                // skipped, whereas Unity's SphereCastAll reports it at distance 0.
                var box = new Bounds(collider.bounds.center, collider.bounds.size + Vector3.one * (2f * radius));
                if (box.Contains(origin))
                {
                    continue;
                }

                // Slab test: the ray's entry distance into the box on all three axes.
                float enter = 0f;
                float exit = maxDistance;
                float[] o = { origin.x, origin.y, origin.z };
                float[] d = { dir.x, dir.y, dir.z };
                float[] min = { box.min.x, box.min.y, box.min.z };
                float[] max = { box.max.x, box.max.y, box.max.z };
                for (int axis = 0; axis < 3 && enter <= exit; axis++)
                {
                    if (Math.Abs(d[axis]) < 1E-08f)
                    {
                        if (o[axis] < min[axis] || o[axis] > max[axis])
                        {
                            enter = float.MaxValue;
                        }
                        continue;
                    }
                    float near = (min[axis] - o[axis]) / d[axis];
                    float far = (max[axis] - o[axis]) / d[axis];
                    enter = Math.Max(enter, Math.Min(near, far));
                    exit = Math.Min(exit, Math.Max(near, far));
                }

                if (enter <= exit)
                {
                    hits.Add(new RaycastHit { collider = collider, distance = enter, point = origin + dir * enter });
                }
            }
            return hits.OrderBy(h => h.distance);
        }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>
        /// The floor point under or over the source, when it lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // areaMask is ignored and any point lies on the floor. Unity samples only the baked
            // mesh within the masked areas.
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return Math.Abs(sourcePosition.y) <= maxDistance;
        }
    }
}
