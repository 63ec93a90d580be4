// Stand-in for the game engine (UnityEngine): colliders, rigid bodies and the physics queries.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public abstract class Collider : Component
    {
        [SerializeField] private bool enabledValue = true;
        public bool isTrigger;

        public bool enabled
        {
            get => enabledValue;
            set => enabledValue = value;
        }

        internal abstract Vector3 WorldCenter { get; }

        public abstract Vector3 ClosestPoint(Vector3 position);

        /// <summary>First hit of the ray against this shape grown by inflate; false when the ray starts inside.</summary>
        internal abstract bool Cast(Vector3 origin, Vector3 direction, float maxDistance, float inflate, out float distance, out Vector3 normal);

        internal bool Overlaps(Vector3 point, float radius) => (ClosestPoint(point) - point).sqrMagnitude <= radius * radius;

        internal static float MaxAbs(float a, float b) => Mathf.Max(Mathf.Abs(a), Mathf.Abs(b));
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Vector3 WorldCenter => transform.TransformPoint(center);

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * MaxAbs(MaxAbs(s.x, s.y), s.z);
            }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = WorldCenter;
            Vector3 d = position - c;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float maxDistance, float inflate, out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter;
            bool hit = Shapes.RaySphere(origin, direction, c, WorldRadius + inflate, out distance) && distance <= maxDistance;
            normal = hit ? (origin + direction * distance - c).normalized : Vector3.zero;
            return hit;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        private void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            Vector3 axis = direction == 0 ? Vector3.right : direction == 1 ? Vector3.up : Vector3.forward;
            float axisScale = Mathf.Abs(s[direction]);
            r = radius * (direction == 0 ? MaxAbs(s.y, s.z) : direction == 1 ? MaxAbs(s.x, s.z) : MaxAbs(s.x, s.y));
            float half = Mathf.Max(0f, height * axisScale * 0.5f - r);
            Vector3 c = WorldCenter;
            Vector3 worldAxis = transform.rotation * axis;
            a = c - worldAxis * half;
            b = c + worldAxis * half;
        }

        internal override Vector3 WorldCenter => transform.TransformPoint(center);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            Vector3 onAxis = Shapes.ClosestOnSegment(a, b, position);
            Vector3 d = position - onAxis;
            return d.sqrMagnitude <= r * r ? position : onAxis + d.normalized * r;
        }

        internal override bool Cast(Vector3 origin, Vector3 dir, float maxDistance, float inflate, out float distance, out Vector3 normal)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            bool hit = Shapes.RayCapsule(origin, dir, a, b, r + inflate, out distance) && distance <= maxDistance;
            normal = hit ? (origin + dir * distance - Shapes.ClosestOnSegment(a, b, origin + dir * distance)).normalized : Vector3.zero;
            return hit;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        private Vector3 HalfExtents => Vector3.Scale(size, transform.lossyScale) * 0.5f;

        internal override Vector3 WorldCenter => transform.TransformPoint(center);

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Quaternion rotation = transform.rotation;
            Vector3 local = Quaternion.Inverse(rotation) * (position - WorldCenter);
            Vector3 h = HalfExtents;
            Vector3 clamped = new Vector3(Mathf.Clamp(local.x, -Mathf.Abs(h.x), Mathf.Abs(h.x)), Mathf.Clamp(local.y, -Mathf.Abs(h.y), Mathf.Abs(h.y)), Mathf.Clamp(local.z, -Mathf.Abs(h.z), Mathf.Abs(h.z)));
            return WorldCenter + rotation * clamped;
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float maxDistance, float inflate, out float distance, out Vector3 normal)
        {
            Quaternion rotation = transform.rotation;
            Quaternion inverse = Quaternion.Inverse(rotation);
            Vector3 o = inverse * (origin - WorldCenter);
            Vector3 d = inverse * direction;
            Vector3 h = HalfExtents;
            float near = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                // Grows the box by the cast radius on each axis, so a sphere cast meets square
                // corners. Unity sweeps the true sphere, which has rounded corners, so near an
                // edge this stub reports hits that Unity misses or finds later.
                float half = Mathf.Abs(h[i]) + inflate;
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < -half || o[i] > half)
                    {
                        distance = 0f;
                        normal = Vector3.zero;
                        return false;
                    }
                    continue;
                }
                float t1 = (-half - o[i]) / d[i];
                float t2 = (half - o[i]) / d[i];
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > near)
                {
                    near = t1;
                    axis = i;
                }
                far = Mathf.Min(far, t2);
            }
            distance = near;
            normal = Vector3.zero;
            if (axis < 0 || near > far || near < 0f || near > maxDistance) return false;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            normal = rotation * n;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public float mass = 1f;

        /// <summary>
        /// Changes velocity at once, scaled by Time.fixedDeltaTime. Unity instead accumulates the
        /// force and applies it during the next physics step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (dt / Mathf.Max(1e-4f, mass)); break;
                case ForceMode.Acceleration: velocity += force * dt; break;
                case ForceMode.Impulse: velocity += force / Mathf.Max(1e-4f, mass); break;
                default: velocity += force; break;
            }
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// Empty here because the queries read transforms directly. Unity uses this call to push
        /// pending transform changes to the physics scene.
        /// </summary>
        public static void SyncTransforms()
        {
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction trigger)
        {
            foreach (GameObject go in Engine.Objects)
            {
                if (go.destroyed || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                {
                    // UseGlobal acts like Collide here. Unity reads Physics.queriesHitTriggers for
                    // it, which is true by default.
                    if (c is Collider collider && collider.enabled && !collider.destroyed && !(collider.isTrigger && trigger == QueryTriggerInteraction.Ignore)) yield return collider;
                }
            }
        }

        internal static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction trigger)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            direction = direction.normalized;
            foreach (Collider collider in Candidates(layerMask, trigger))
            {
                if (radius > 0f && collider.Overlaps(origin, radius))
                {
                    // For a collider the sphere already overlaps at the start, this stub returns
                    // the collider's closest point. Unity returns the zero vector as the point in
                    // this case, with the same zero distance and reversed normal.
                    hits.Add(new RaycastHit { point = collider.ClosestPoint(origin), normal = -direction, distance = 0f, collider = collider });
                    continue;
                }
                if (collider.Cast(origin, direction, maxDistance, radius, out float distance, out Vector3 normal))
                {
                    Vector3 centre = origin + direction * distance;
                    hits.Add(new RaycastHit { point = radius > 0f ? collider.ClosestPoint(centre) : centre, normal = normal, distance = distance, collider = collider });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            List<RaycastHit> hits = CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 delta = end - start;
            return Raycast(start, delta, out hitInfo, delta.magnitude, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            CastAll(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
    }

    internal static class Shapes
    {
        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lengthSqr = ab.sqrMagnitude;
            if (lengthSqr < 1e-10f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSqr);
        }

        internal static bool RaySphere(Vector3 origin, Vector3 direction, Vector3 centre, float radius, out float distance)
        {
            Vector3 oc = origin - centre;
            float b = Vector3.Dot(oc, direction);
            float c = oc.sqrMagnitude - radius * radius;
            float h = b * b - c;
            distance = h >= 0f ? -b - Mathf.Sqrt(h) : 0f;
            return h >= 0f && c > 0f && distance >= 0f;
        }

        /// <summary>Ray against a capsule: the cylinder body first, then the nearer end cap.</summary>
        internal static bool RayCapsule(Vector3 origin, Vector3 direction, Vector3 pa, Vector3 pb, float radius, out float distance)
        {
            distance = 0f;
            Vector3 ba = pb - pa;
            float baba = Vector3.Dot(ba, ba);
            if (baba < 1e-10f) return RaySphere(origin, direction, pa, radius, out distance);
            if ((ClosestOnSegment(pa, pb, origin) - origin).sqrMagnitude <= radius * radius) return false;
            Vector3 oa = origin - pa;
            float bard = Vector3.Dot(ba, direction);
            float baoa = Vector3.Dot(ba, oa);
            float rdoa = Vector3.Dot(direction, oa);
            float oaoa = Vector3.Dot(oa, oa);
            float a = baba - bard * bard;
            float best = float.PositiveInfinity;
            if (a > 1e-8f)
            {
                float b = baba * rdoa - baoa * bard;
                float c = baba * oaoa - baoa * baoa - radius * radius * baba;
                float h = b * b - a * c;
                if (h >= 0f)
                {
                    float t = (-b - Mathf.Sqrt(h)) / a;
                    float y = baoa + t * bard;
                    if (t >= 0f && y > 0f && y < baba) best = t;
                }
            }
            if (RaySphere(origin, direction, pa, radius, out float ta)) best = Mathf.Min(best, ta);
            if (RaySphere(origin, direction, pb, radius, out float tb)) best = Mathf.Min(best, tb);
            distance = best;
            return !float.IsPositiveInfinity(best);
        }
    }
}
