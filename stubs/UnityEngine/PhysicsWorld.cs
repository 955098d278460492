// The engine stand-in's physics step: rigidbodies move by their velocity each fixed step, colliders whose world bounds
// meet raise OnTriggerEnter/Exit (a trigger is involved) or OnCollisionEnter/Stay/Exit, and raycasts hit collider bounds.
// Nothing more: no gravity response, friction or joints.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        private static HashSet<(Collider, Collider)> s_contacts = new HashSet<(Collider, Collider)>();

        internal static void Reset() { s_contacts.Clear(); }

        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody rb in Engine.FindObjects(typeof(Rigidbody), false).Cast<Rigidbody>())
            {
                if (rb.isKinematic || rb.IsSleeping()) continue;
                rb.transform.position += rb.velocity * dt;
                Vector3 w = rb.angularVelocity;
                if (w.sqrMagnitude > 0f) rb.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * rb.transform.rotation;
            }

            List<Collider> colliders = Engine.FindObjects(typeof(Collider), false).Cast<Collider>().Where(c => c.enabled).ToList();
            var bounds = colliders.ToDictionary(c => c, c => c.bounds);
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider a in colliders)
            {
                Rigidbody body = a.attachedRigidbody;
                // This stub raises collision messages for any pair where at least one collider has
                // a rigidbody, kinematic ones included, whereas Unity sends no collision messages
                // to a pair in which neither body is dynamic.
                if (body == null) continue;
                foreach (Collider b in colliders)
                {
                    if (a == b || b.attachedRigidbody == body || !bounds[a].Intersects(bounds[b])) continue;
                    now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                }
            }
            foreach ((Collider, Collider) pair in now)
                Notify(pair.Item1, pair.Item2, s_contacts.Contains(pair) ? "Stay" : "Enter");
            foreach ((Collider, Collider) pair in s_contacts)
                if (!now.Contains(pair) && pair.Item1 && pair.Item2) Notify(pair.Item1, pair.Item2, "Exit");
            s_contacts = now;
        }

        private static void Notify(Collider a, Collider b, string phase)
        {
            if (a.isTrigger || b.isTrigger)
            {
                // This stub never sends OnTriggerStay, whereas Unity sends it on each fixed step
                // while the trigger contact lasts.
                if (phase == "Stay") return;
                Send(a, "OnTrigger" + phase, b);
                Send(b, "OnTrigger" + phase, a);
                return;
            }
            Vector3 relative = (a.attachedRigidbody ? a.attachedRigidbody.velocity : Vector3.zero) - (b.attachedRigidbody ? b.attachedRigidbody.velocity : Vector3.zero);
            Vector3 point = b.bounds.ClosestPoint(a.bounds.center);
            // The contact point comes from the bounding boxes, and impulse and separation are
            // always zero here, whereas Unity reports the real contact geometry and the impulse.
            Send(a, "OnCollision" + phase, new Collision(b, b.attachedRigidbody, relative, Vector3.zero, new[] { new ContactPoint(point, (a.bounds.center - b.bounds.center).normalized, a, b, 0f) }));
            Send(b, "OnCollision" + phase, new Collision(a, a.attachedRigidbody, -relative, Vector3.zero, new[] { new ContactPoint(point, (b.bounds.center - a.bounds.center).normalized, b, a, 0f) }));
        }


        // Unity sends the message to the collider's object and to its rigidbody's object.
        private static void Send(Collider to, string message, object arg)
        {
            var targets = new List<GameObject> { to.gameObject };
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject) targets.Add(body.gameObject);
            foreach (GameObject go in targets)
                foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                    if (mb.isActiveAndEnabled) Engine.CallMessage(mb, message, arg);
        }

        internal static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Engine.FindObjects(typeof(Collider), false).Cast<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                if (!b.IntersectRay(ray, out float distance) || distance > best) continue;
                Vector3 point = ray.GetPoint(distance);
                Vector3 local = point - b.center, e = b.extents;
                Vector3 d = new Vector3(Mathf.Abs(Mathf.Abs(local.x) - e.x), Mathf.Abs(Mathf.Abs(local.y) - e.y), Mathf.Abs(Mathf.Abs(local.z) - e.z));
                // The normal is the axis of the nearest face of the world bounding box, so it
                // differs from Unity's surface normal for spheres, capsules and meshes.
                Vector3 normal = d.x <= d.y && d.x <= d.z ? new Vector3(Mathf.Sign(local.x), 0f, 0f)
                    : d.y <= d.z ? new Vector3(0f, Mathf.Sign(local.y), 0f) : new Vector3(0f, 0f, Mathf.Sign(local.z));
                hitInfo = new RaycastHit { point = point, normal = normal, distance = distance, collider = c };
                best = distance;
                found = true;
            }
            return found;
        }
    }
}
