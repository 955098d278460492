// Stand-in for Unity's 3D physics types: colliders with their world bounds, Rigidbody, Collision, RaycastHit; PhysicsWorld steps them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's 3D physics API. Colliders report world-space axis-aligned bounds built from
    /// their transform, and a Rigidbody changes its velocities at once when a force is added.
    /// Physics.Raycast hands the query to PhysicsWorld.
    /// </summary>
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum PhysicMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }
    [Flags]
    public enum MeshColliderCookingOptions { None = 0, CookForFasterSimulation = 2, EnableMeshCleaning = 4, WeldColocatedVertices = 8 }

    public class PhysicMaterial : Object
    {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicMaterialCombine frictionCombine { get; set; }
        public PhysicMaterialCombine bounceCombine { get; set; }
    }

    public class Collider : Component
    {
        private PhysicMaterial m_material;

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public PhysicMaterial sharedMaterial { get { return m_material; } set { m_material = value; } }
        public PhysicMaterial material
        {
            // Unity gives each collider its own copy of the shared material here, but this getter
            // returns the shared material itself and only creates a new one when none is set.
            get { if (m_material == null) m_material = new PhysicMaterial("Default (Instance)"); return m_material; }
            set { m_material = value; }
        }
        public Rigidbody attachedRigidbody { get { return gameObject != null ? gameObject.GetComponentInParent<Rigidbody>() : null; } }
        public virtual Bounds bounds { get { return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero); } }
        /// <summary>
        /// Uses the world bounds box, so the point lies on that box and not on the collider's
        /// actual shape as in Unity.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) { return ClosestPointOnBounds(position); }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
        /// <summary>
        /// Always reports no hit, whereas Unity tests the ray against this collider.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { hitInfo = default(RaycastHit); return false; }

        internal Bounds WorldBounds(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            if (t == null) return new Bounds(center, size);
            Vector3 e = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
            return b;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { return WorldBounds(center, size); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 s = t != null ? t.lossyScale : Vector3.one;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(t != null ? t.TransformPoint(center) : center, new Vector3(r, r, r) * 2f);
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        public override Bounds bounds
        {
            get
            {
                float d = radius * 2f, h = Mathf.Max(height, d);
                return WorldBounds(center, new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d));
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public bool inflateMesh { get; set; }
        public float skinWidth { get; set; } = 0.01f;
        public MeshColliderCookingOptions cookingOptions { get; set; } = MeshColliderCookingOptions.CookForFasterSimulation | MeshColliderCookingOptions.EnableMeshCleaning | MeshColliderCookingOptions.WeldColocatedVertices;
        public override Bounds bounds { get { return sharedMesh != null ? WorldBounds(sharedMesh.bounds.center, sharedMesh.bounds.size) : base.bounds; } }
    }

    public class Rigidbody : Component
    {
        private Vector3 m_centerOfMass;
        private bool m_centerOfMassSet;
        private bool m_sleeping;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; } set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; } }
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public bool detectCollisions { get; set; } = true;
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e32f;
        public float sleepThreshold { get; set; } = 0.005f;
        public int solverIterations { get; set; } = 6;
        public int solverVelocityIterations { get; set; } = 1;
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
        /// <summary>
        /// Starts at zero here, while Unity computes the centre of mass from the attached colliders
        /// until it is set.
        /// </summary>
        public Vector3 centerOfMass { get { return m_centerOfMass; } set { m_centerOfMass = value; m_centerOfMassSet = true; } }
        public Vector3 worldCenterOfMass { get { return transform != null ? transform.TransformPoint(m_centerOfMass) : m_centerOfMass; } }
        public Vector3 position { get { return transform != null ? transform.position : Vector3.zero; } set { if (transform != null) transform.position = value; } }
        public Quaternion rotation { get { return transform != null ? transform.rotation : Quaternion.identity; } set { if (transform != null) transform.rotation = value; } }

        public void ResetCenterOfMass() { m_centerOfMass = Vector3.zero; m_centerOfMassSet = false; }
        /// <summary>
        /// Unity recomputes the tensor from the colliders' shapes, but this stub just puts the mass
        /// on each axis, so a mass of 2 gives (2, 2, 2).
        /// </summary>
        public void ResetInertiaTensor() { inertiaTensor = Vector3.one * mass; inertiaTensorRotation = Quaternion.identity; }
        /// <summary>
        /// Does nothing here, while Unity derives the mass from the density and the collider
        /// volume.
        /// </summary>
        public void SetDensity(float density) { }

        /// <summary>
        /// Moves the transform immediately, whereas Unity applies the move during the next physics
        /// step.
        /// </summary>
        public void MovePosition(Vector3 position) { this.position = position; }
        public void MoveRotation(Quaternion rot) { rotation = rot; }
        public void Sleep() { m_sleeping = true; velocity = Vector3.zero; angularVelocity = Vector3.zero; }
        public void WakeUp() { m_sleeping = false; }
        public bool IsSleeping() { return m_sleeping; }

        private Vector3 DeltaV(Vector3 f, ForceMode mode)
        {
            float m = mass > 0f ? mass : 1f, dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: return f * (dt / m);
                case ForceMode.Acceleration: return f * dt;
                case ForceMode.Impulse: return f / m;
                default: return f;
            }
        }
        private Vector3 DeltaW(Vector3 torque, ForceMode mode)
        {
            Vector3 i = inertiaTensor;
            Vector3 scaled = mode == ForceMode.Force || mode == ForceMode.Impulse
                ? new Vector3(i.x > 0f ? torque.x / i.x : 0f, i.y > 0f ? torque.y / i.y : 0f, i.z > 0f ? torque.z / i.z : 0f)
                : torque;
            return mode == ForceMode.Force || mode == ForceMode.Acceleration ? scaled * Time.fixedDeltaTime : scaled;
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        /// <summary>
        /// Changes velocity at once, while Unity accumulates forces and applies them in the next
        /// simulation step. With mass 2 and fixedDeltaTime 0.02, a Force of (10, 0, 0) adds (0.1,
        /// 0, 0).
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) { if (!isKinematic) { velocity += DeltaV(force, mode); m_sleeping = false; } }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
        public void AddForce(float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z), mode); }
        public void AddRelativeForce(Vector3 force) { AddRelativeForce(force, ForceMode.Force); }
        public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform != null ? transform.TransformDirection(force) : force, mode); }
        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        /// <summary>
        /// maxAngularVelocity is not enforced here, unlike Unity, which clamps the angular speed.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode) { if (!isKinematic) { angularVelocity += DeltaW(torque, mode); m_sleeping = false; } }
        public void AddTorque(float x, float y, float z) { AddTorque(new Vector3(x, y, z), ForceMode.Force); }
        public void AddTorque(float x, float y, float z, ForceMode mode) { AddTorque(new Vector3(x, y, z), mode); }
        public void AddRelativeTorque(Vector3 torque) { AddRelativeTorque(torque, ForceMode.Force); }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) { AddTorque(transform != null ? transform.TransformDirection(torque) : torque, mode); }
        public void AddForceAtPosition(Vector3 force, Vector3 position) { AddForceAtPosition(force, position, ForceMode.Force); }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force); }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) { AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force); }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 origin = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 d = worldCenterOfMass - origin;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce((dist > 1e-6f ? d / dist : Vector3.up) * (explosionForce * falloff), mode);
        }
        public Vector3 GetPointVelocity(Vector3 worldPoint) { return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass); }
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) { return GetPointVelocity(transform != null ? transform.TransformPoint(relativePoint) : relativePoint); }
        /// <summary>
        /// Returns the input unchanged, whereas Unity returns the closest point on the bounds of
        /// the attached colliders.
        /// </summary>
        public Vector3 ClosestPointOnBounds(Vector3 position) { return position; }
        /// <summary>
        /// Always reports no hit, while Unity sweeps the body's colliders along the direction.
        /// </summary>
        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity) { hitInfo = default(RaycastHit); return false; }
    }

    public struct ContactPoint
    {
        internal Vector3 m_point, m_normal;
        internal Collider m_thisCollider, m_otherCollider;
        internal float m_separation;

        public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider, float separation)
        {
            m_point = point; m_normal = normal; m_thisCollider = thisCollider; m_otherCollider = otherCollider; m_separation = separation;
        }
        public Vector3 point { get { return m_point; } }
        public Vector3 normal { get { return m_normal; } }
        public Collider thisCollider { get { return m_thisCollider; } }
        public Collider otherCollider { get { return m_otherCollider; } }
        public float separation { get { return m_separation; } }
    }

    public class Collision
    {
        internal ContactPoint[] m_contacts = new ContactPoint[0];

        public Collision() { }
        public Collision(Collider collider, Rigidbody rigidbody, Vector3 relativeVelocity, Vector3 impulse, ContactPoint[] contacts)
        {
            this.collider = collider; this.rigidbody = rigidbody; this.relativeVelocity = relativeVelocity; this.impulse = impulse;
            m_contacts = contacts ?? new ContactPoint[0];
        }

        public Vector3 relativeVelocity { get; internal set; }
        public Vector3 impulse { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null; } }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null; } }
        public ContactPoint[] contacts { get { return m_contacts; } }
        public int contactCount { get { return m_contacts.Length; } }
        public ContactPoint GetContact(int index) { return m_contacts[index]; }
        public int GetContacts(ContactPoint[] contacts) { int n = Math.Min(contacts.Length, m_contacts.Length); Array.Copy(m_contacts, contacts, n); return n; }
    }

    public struct RaycastHit
    {
        internal Collider m_collider;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector3 barycentricCoordinate { get; set; }
        public int triangleIndex { get; internal set; }
        public Vector2 textureCoord { get; internal set; }
        public Vector2 textureCoord2 { get; internal set; }
        public Vector2 lightmapCoord { get; internal set; }
        public Collider collider { get { return m_collider; } internal set { m_collider = value; } }
        public Rigidbody rigidbody { get { return m_collider != null ? m_collider.attachedRigidbody : null; } }
        public Transform transform { get { Rigidbody r = rigidbody; return r != null ? r.transform : m_collider != null ? m_collider.transform : null; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return PhysicsWorld.Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }
    }
}
