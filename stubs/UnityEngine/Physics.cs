// Stand-in for Unity: colliders, the character controller and physics queries over the live, enabled colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider.transform;
    }

    public sealed class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
    }

    public abstract class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
        internal bool active => enabled && live;

        // The world box around the collider.
        internal abstract (Vector3 min, Vector3 max) Bounds { get; }

        // The collider's nearest point to p: p itself when inside.
        internal abstract Vector3 Closest(Vector3 p);

        internal abstract bool Raycast(Ray ray, out float distance);

        // The least distance between the segment a..b and the collider.
        internal float Distance(Vector3 a, Vector3 b)
        {
            float lo = 0, hi = 1, least = float.MaxValue;
            for (int i = 0; i < 24 && least > 0; i++)
            {
                float t1 = lo + (hi - lo) / 3, t2 = hi - (hi - lo) / 3;
                float d1 = Away(a + (b - a) * t1), d2 = Away(a + (b - a) * t2);
                least = Math.Min(least, Math.Min(d1, d2));
                if (d1 < d2) hi = t2; else lo = t1;
            }
            return Math.Min(least, Math.Min(Away(a), Away(b)));
        }

        float Away(Vector3 p) => (Closest(p) - p).magnitude;
    }

    // A box of size 1 about its transform's world position, scaled by its world scale.
    public class BoxCollider : Collider
    {
        /// <summary>
        /// Unity's BoxCollider has its own center and size and turns with its transform; here the
        /// box is always one unit, centred on the transform and aligned to the world axes whatever
        /// its rotation.
        /// </summary>
        internal override (Vector3 min, Vector3 max) Bounds
        {
            get
            {
                Vector3 centre = transform.position, s = transform.lossyScale;
                Vector3 half = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f;
                return (centre - half, centre + half);
            }
        }

        internal override Vector3 Closest(Vector3 p)
        {
            var (min, max) = Bounds;
            return Vector3.Max(min, Vector3.Min(max, p));
        }

        // A ray that starts inside the box does not hit it.
        internal override bool Raycast(Ray ray, out float distance)
        {
            var (min, max) = Bounds;
            float near = 0, far = float.MaxValue;
            distance = 0;
            if (Closest(ray.origin) == ray.origin) return false;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < min[i] || o > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o) / d, t2 = (max[i] - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far) return false;
            }
            distance = near;
            return true;
        }
    }

    // The collider of a quad: its 1x1 square in world space, hit by rays from the side it faces.
    public class MeshCollider : Collider
    {
        internal override (Vector3 min, Vector3 max) Bounds
        {
            get
            {
                Vector3 min = transform.TransformPoint(new Vector3(-0.5f, -0.5f, 0)), max = min;
                foreach (var corner in new[] { new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) })
                {
                    Vector3 p = transform.TransformPoint(corner);
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                return (min, max);
            }
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 local = transform.InverseTransformPoint(p);
            return transform.TransformPoint(new Vector3(Math.Clamp(local.x, -0.5f, 0.5f), Math.Clamp(local.y, -0.5f, 0.5f), 0));
        }

        internal override bool Raycast(Ray ray, out float distance)
        {
            Vector3 facing = transform.rotation * Vector3.back;
            float towards = Vector3.Dot(ray.direction, facing);
            distance = towards < 0 ? Vector3.Dot(transform.position - ray.origin, facing) / towards : -1;
            if (distance < 0) return false;
            Vector3 local = transform.InverseTransformPoint(ray.GetPoint(distance));
            return Math.Abs(local.x) <= 0.5f && Math.Abs(local.y) <= 0.5f;
        }
    }

    public class CharacterController : Collider
    {
        const float skinWidth = 0.08f, stepLength = 0.25f;

        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;

        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        // The ends of the capsule's axis when its transform stands at position.
        (Vector3 bottom, Vector3 top) Axis(Vector3 position)
        {
            Vector3 centre = position + transform.TransformPoint(center) - transform.position;
            Vector3 half = Vector3.up * Math.Max(0, height / 2 - radius);
            return (centre - half, centre + half);
        }

        internal override (Vector3 min, Vector3 max) Bounds
        {
            get
            {
                var (bottom, top) = Axis(transform.position);
                return (bottom - Vector3.one * radius, top + Vector3.one * radius);
            }
        }

        internal override Vector3 Closest(Vector3 p)
        {
            var (bottom, top) = Axis(transform.position);
            Vector3 onAxis = bottom + (top - bottom) * Math.Clamp(Vector3.Dot(p - bottom, top - bottom) / Math.Max(1e-6f, (top - bottom).sqrMagnitude), 0, 1);
            return (p - onAxis).magnitude <= radius ? p : onAxis + (p - onAxis).normalized * radius;
        }

        // Rays pass through the character controller.
        internal override bool Raycast(Ray ray, out float distance)
        {
            // In Unity a raycast can hit a CharacterController like any other collider.
            distance = 0;
            return false;
        }

        bool Touches(Collider c, Vector3 position, float reach)
        {
            var (bottom, top) = Axis(position);
            return c.Distance(bottom, top) < reach;
        }

        // Moves up or down first, then sideways, and stops short of the colliders whose layers collide with
        // its own and that the move runs into; those it stops at are sent to OnControllerColliderHit.
        // Colliders it already stands in, or that going on would only graze, do not hold it.
        public void Move(Vector3 motion)
        {
            // Unity's Move returns CollisionFlags and climbs steps up to stepOffset; this one
            // returns nothing and climbs no steps.
            if (!enabled) return;
            Vector3 start = transform.position, position = start;
            float reach = radius + skinWidth;
            var (bottom, top) = Axis(start);
            Vector3 margin = Vector3.one * reach;
            List<Collider> near = Physics.Near(Vector3.Min(bottom, bottom + motion) - margin, Vector3.Max(top, top + motion) + margin, Physics.CollisionMask(gameObject.layer))
                .Where(c => c != this).ToList();
            var hits = new List<Collider>();
            isGrounded = false;
            foreach (Vector3 part in new[] { new Vector3(0, motion.y, 0), new Vector3(motion.x, 0, 0), new Vector3(0, 0, motion.z) })
            {
                int steps = (int)Math.Ceiling(part.magnitude / stepLength);
                for (int s = 0; s < steps; s++)
                {
                    Vector3 step = part / steps, from = position;
                    var blocking = near.Where(c => !Touches(c, from, radius) && Touches(c, from + step, reach) && Touches(c, from + step + part.normalized * reach, radius)).ToList();
                    if (blocking.Count == 0)
                    {
                        position += step;
                        continue;
                    }
                    float lo = 0, hi = 1;
                    for (int i = 0; i < 10; i++)
                    {
                        float mid = (lo + hi) / 2;
                        if (blocking.Any(c => Touches(c, from + step * mid, reach))) hi = mid; else lo = mid;
                    }
                    position += step * lo;
                    hits.AddRange(blocking.Except(hits));
                    if (part.y < 0) isGrounded = true;
                    break;
                }
            }
            transform.position = position;
            velocity = (position - start) / Time.deltaTime;
            foreach (Collider c in hits)
                foreach (Component receiver in gameObject.components.ToArray())
                    if (receiver is MonoBehaviour b) StandIn.Send(b, "OnControllerColliderHit", new ControllerColliderHit { collider = c });
        }
    }

    public static class Physics
    {
        static readonly bool[,] ignored = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignored[layer1, layer2] = ignore;
            ignored[layer2, layer1] = ignore;
        }

        internal static int CollisionMask(int layer)
        {
            int mask = 0;
            for (int other = 0; other < 32; other++)
                if (!ignored[layer, other]) mask |= 1 << other;
            return mask;
        }

        // The live, enabled colliders on the layers of the mask whose boxes meet min..max.
        internal static IEnumerable<Collider> Near(Vector3 min, Vector3 max, int layerMask)
        {
            foreach (Collider c in StandIn.colliders)
            {
                if (!c.active || (layerMask >> c.gameObject.layer & 1) == 0) continue;
                var (low, high) = c.Bounds;
                if (low.x <= max.x && high.x >= min.x && low.y <= max.y && high.y >= min.y && low.z <= max.z && high.z >= min.z)
                    yield return c;
            }
        }

        /// <summary>
        /// Unity's default mask leaves out the Ignore Raycast layer; ~0 here takes every layer,
        /// layer 2 included.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) =>
            Raycast(new Ray(origin, direction), out _, maxDistance, ~0);

        // The nearest hit within maxDistance.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 end = ray.GetPoint(maxDistance);
            foreach (Collider c in Near(Vector3.Min(ray.origin, end), Vector3.Max(ray.origin, end), layerMask))
                if (c.Raycast(ray, out float distance) && distance <= maxDistance && (hitInfo.collider is null || distance < hitInfo.distance))
                    hitInfo = new RaycastHit { collider = c, distance = distance, point = ray.GetPoint(distance) };
            return hitInfo.collider is not null;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 margin = Vector3.one * radius;
            // The stub has no trigger colliders, so queryTriggerInteraction changes nothing.
            return Near(Vector3.Min(start, end) - margin, Vector3.Max(start, end) + margin, layerMask).Any(c => c.Distance(start, end) < radius);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            Vector3 margin = Vector3.one * radius;
            return Near(position - margin, position + margin, ~0).Where(c => (c.Closest(position) - position).magnitude < radius).ToArray();
        }
    }
}
