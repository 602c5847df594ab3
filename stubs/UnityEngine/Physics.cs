// Stand-in for Unity: rigid bodies that move by their velocities, sphere colliders, trigger messages,
// CheckSphere and SphereCast.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Acceleration, VelocityChange }

    public class Rigidbody : Component
    {
        const float maxAngularVelocity = 7f;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        /// <summary>
        /// This stub has no sleeping bodies, so there is nothing to wake.
        /// </summary>
        public void WakeUp() { }

        static Vector3 Change(Vector3 force, ForceMode mode) =>
            mode == ForceMode.Acceleration ? force * Time.fixedDeltaTime : force;

        public void AddRelativeForce(Vector3 force, ForceMode mode) => velocity += Change(transform.TransformDirection(force), mode);

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            angularVelocity += Change(torque, mode);
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => AddTorque(transform.TransformDirection(torque), mode);

        /// <summary>
        /// Bodies only drift by their velocities here: there is no gravity, drag or collision
        /// response, unlike Unity, where useGravity is on by default.
        /// </summary>
        internal void Step(float dt)
        {
            if (isKinematic) return;
            transform.position += velocity * dt;
            float angle = angularVelocity.magnitude * dt * Mathf.Rad2Deg;
            if (angle > 0) transform.rotation = Quaternion.AngleAxis(angle, angularVelocity.normalized) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal float worldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Transform transform;
    }

    public struct LayerMask
    {
        public int value;
    }

    public static class Physics
    {
        static readonly HashSet<(SphereCollider, SphereCollider)> touching = new HashSet<(SphereCollider, SphereCollider)>();

        static List<SphereCollider> Colliders() => Engine.LiveComponents<SphereCollider>();

        static bool Overlap(SphereCollider a, SphereCollider b) =>
            (a.transform.position - b.transform.position).sqrMagnitude < Sq(a.worldRadius + b.worldRadius);

        static float Sq(float f) => f * f;

        internal static void Step(float dt)
        {
            foreach (Rigidbody body in Engine.LiveComponents<Rigidbody>()) body.Step(dt);

            List<SphereCollider> colliders = Colliders();
            var now = new List<(SphereCollider, SphereCollider)>();
            foreach (SphereCollider trigger in colliders.Where(c => c.isTrigger))
                foreach (SphereCollider other in colliders)
                {
                    if (other == trigger || other.gameObject == trigger.gameObject || (other.isTrigger && now.Contains((other, trigger)))) continue;
                    if (Overlap(trigger, other)) now.Add((trigger, other));
                }
            // Unity only raises trigger messages when one side has a Rigidbody and also sends
            // OnTriggerStay and OnTriggerExit. This stub pairs any colliders and only ever sends
            // OnTriggerEnter.
            foreach (var (a, b) in now)
            {
                if (touching.Contains((a, b)) || touching.Contains((b, a))) continue;
                Engine.SendMessage(a.gameObject, "OnTriggerEnter", b);
                Engine.SendMessage(b.gameObject, "OnTriggerEnter", a);
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        public static bool CheckSphere(Vector3 position, float radius) =>
            Colliders().Any(c => (c.transform.position - position).sqrMagnitude < Sq(c.worldRadius + radius));

        /// <summary>Sweeps a sphere along the direction; colliders it overlaps at the start are not hit.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            // Unity tests each collider's own layer against the mask, but this stub places every
            // collider on layer 0 and only checks bit 0.
            if ((layerMask & 1) == 0) return false;
            direction = direction.normalized;
            bool hit = false;
            foreach (SphereCollider c in Colliders())
            {
                Vector3 center = c.transform.position;
                float r = c.worldRadius + radius;
                Vector3 toCenter = center - origin;
                if (toCenter.sqrMagnitude < r * r) continue;
                float along = Vector3.Dot(toCenter, direction);
                float d2 = toCenter.sqrMagnitude - along * along;
                if (along < 0 || d2 > r * r) continue;
                float distance = along - Mathf.Sqrt(r * r - d2);
                if (distance > maxDistance || (hit && distance >= hitInfo.distance)) continue;
                hit = true;
                Vector3 sweptCenter = origin + direction * distance;
                Vector3 normal = (sweptCenter - center).normalized;
                hitInfo = new RaycastHit { distance = distance, normal = normal, point = center + normal * c.worldRadius, transform = c.transform };
            }
            return hit;
        }
    }
}
