// Stand-in for UnityEngine (Unity): Rigidbody2D, Collider2D, BoxCollider2D and Physics2D. Bodies move by their
// velocity (and gravity) each frame; OverlapCircle tests against axis-aligned boxes; there is no collision response.
// Not Unity's code; written for this project's callers.
using System;

namespace UnityEngine
{
    public enum RigidbodyInterpolation2D { Interpolate = 1 }
    public enum CollisionDetectionMode2D { Continuous = 1 }

    public class Rigidbody2D : Component
    {
        Vector2 teleport;
        bool teleported;

        public Vector2 linearVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public bool freezeRotation { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }

        // Setting it moves the body at the next simulation step; the transform follows then.
        public Vector2 position
        {
            get => teleported ? teleport : (Vector2)transform.position;
            set { teleport = value; teleported = true; }
        }

        internal void Step(float dt)
        {
            if (gravityScale != 0f) linearVelocity += Physics2D.gravity * gravityScale * dt;
            if (!teleported && linearVelocity == Vector2.zero) return;
            Vector2 p = position + linearVelocity * dt;
            teleported = false;
            Transform t = transform;
            t.position = new Vector3(p.x, p.y, t.position.z);
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal bool Overlaps(Vector2 point, float radius)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            Vector2 c = (Vector2)t.position + new Vector2(offset.x * s.x, offset.y * s.y);
            float hx = Math.Abs(size.x * s.x) / 2f, hy = Math.Abs(size.y * s.y) / 2f;
            float dx = point.x - Mathf.Clamp(point.x, c.x - hx, c.x + hx);
            float dy = point.y - Mathf.Clamp(point.y, c.y - hy, c.y + hy);
            return dx * dx + dy * dy <= radius * radius;
        }
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        // the first active, enabled box that the circle touches, or null
        public static Collider2D OverlapCircle(Vector2 point, float radius)
        {
            foreach (BoxCollider2D box in Object.FindObjectsByType<BoxCollider2D>(FindObjectsSortMode.None))
                if (box.enabled && box.Overlaps(point, radius)) return box;
            return null;
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true) { }

        public static void SyncTransforms() { }

        // Called by the stand-in's player loop once a frame (see EngineLoop.Step).
        public static bool Simulate(float deltaTime)
        {
            foreach (Rigidbody2D body in Object.FindObjectsByType<Rigidbody2D>(FindObjectsSortMode.None))
                body.Step(deltaTime);
            Networking.UnityWebRequest.AdvanceTransfers();
            return true;
        }
    }
}
