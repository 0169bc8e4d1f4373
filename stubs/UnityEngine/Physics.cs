// Part of the stand-in of the Unity engine: physics, plain: nothing is simulated; a ray hits only
// enabled box colliders of active objects (the nearest one).
using System;
namespace UnityEngine
{
    public class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            float nearest = float.PositiveInfinity;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled) continue;
                // In the box's own space (scale included) the box spans -size/2 .. size/2.
                Vector3 o = box.transform.InverseTransformPoint(ray.origin);
                Vector3 d = box.transform.InverseTransformPoint(ray.origin + ray.direction) - o;
                float enter = 0f, exit = float.PositiveInfinity;
                for (int axis = 0; axis < 3 && enter <= exit; axis++)
                {
                    float half = box.size[axis] / 2f;
                    if (Math.Abs(d[axis]) < 1e-9f) { if (Math.Abs(o[axis]) > half) exit = -1f; continue; }
                    float t1 = (-half - o[axis]) / d[axis], t2 = (half - o[axis]) / d[axis];
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                // An origin inside a box gives enter 0, so this stub reports a hit at the origin
                // itself. Unity's raycast does not report a collider it starts inside.
                if (enter > exit || enter >= nearest) continue;
                nearest = enter;
                Vector3 point = ray.origin + ray.direction * enter;
                hitInfo = new RaycastHit { collider = box, point = point, distance = (point - ray.origin).magnitude };
            }
            return hitInfo.collider != null;
        }
        /// <summary>
        /// This stub always returns an empty array. Unity sweeps a sphere along the ray and returns
        /// every collider it touches.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Ray ray, float radius) { return new RaycastHit[0]; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// This stub gives a zero-size box at the object's position. Unity gives the collider's
        /// world-space box.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        Vector3? m_size;

        /// <summary>Unless set, the box fits the object's mesh, as the engine fits a box added beside one.</summary>
        public Vector3 size
        {
            get
            {
                if (m_size.HasValue) return m_size.Value;
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds.size : new Vector3(1f, 1f, 1f);
            }
            set { m_size = value; }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public Vector3 centerOfMass { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public ContactPoint[] contacts { get; } = new ContactPoint[0];
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
    }
}
