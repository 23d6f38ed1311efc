// Stand-in for the Unity engine: a plain 2D physics step. Dynamic bodies move by their velocity and
// gravity, colliders are checked as boxes, and contacts that start send trigger or collision messages.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum CollisionDetectionMode2D { Discrete, Continuous }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        public CollisionDetectionMode2D collisionDetectionMode;
        public Vector2 linearVelocity;
        public float gravityScale = 1f;
        public bool simulated = true;
        [System.NonSerialized] internal Vector2? pendingMove;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>Applied at the next physics step.</summary>
        public void MovePosition(Vector2 target) => pendingMove = target;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        protected abstract Vector2 Extent { get; }

        /// <summary>
        /// The box ignores the transform's scale and rotation, which Unity's collider bounds
        /// include.
        /// </summary>
        public Bounds bounds => new Bounds((Vector2)transform.position, Extent);
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        protected override Vector2 Extent => size;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        protected override Vector2 Extent => new Vector2(radius * 2f, radius * 2f);
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
        public Vector2 normal;
    }

    public class Collision2D
    {
        public Collider2D collider;
        public ContactPoint2D[] contacts;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public static class Physics2D
    {
        private static readonly HashSet<(int, int)> _ignoredLayers = new HashSet<(int, int)>();
        private static readonly HashSet<(Collider2D, Collider2D)> _touching = new HashSet<(Collider2D, Collider2D)>();

        public static Vector2 gravity = new Vector2(0f, -9.81f);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                _ignoredLayers.Add((layer1, layer2));
                _ignoredLayers.Add((layer2, layer1));
            }
            else
            {
                _ignoredLayers.Remove((layer1, layer2));
                _ignoredLayers.Remove((layer2, layer1));
            }
        }

        private static bool Moving(Rigidbody2D body) => body != null && body.simulated && body.bodyType == RigidbodyType2D.Dynamic;

        internal static void Step(float dt, List<Component> live)
        {
            _touching.RemoveWhere(p => p.Item1 == null || p.Item2 == null);
            foreach (Rigidbody2D body in live.OfType<Rigidbody2D>())
            {
                if (!body.gameObject.activeInHierarchy) continue;
                if (body.pendingMove.HasValue) body.position = body.pendingMove.Value;
                body.pendingMove = null;
                if (!Moving(body)) continue;
                body.linearVelocity += gravity * body.gravityScale * dt;
                body.position += body.linearVelocity * dt;
            }

            Collider2D[] colliders = live.OfType<Collider2D>().Where(c => c.isActiveAndEnabled).ToArray();
            Rigidbody2D[] owners = colliders.Select(c => c.attachedRigidbody).ToArray();
            Bounds[] boxes = colliders.Select(c => c.bounds).ToArray();
            var pairs = new List<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                if (!Moving(owners[i])) continue;
                for (int j = 0; j < colliders.Length; j++)
                {
                    if (i == j || owners[i] == owners[j] || (Moving(owners[j]) && j < i)) continue;
                    if (_ignoredLayers.Contains((colliders[i].gameObject.layer, colliders[j].gameObject.layer))) continue;
                    if (Apart(boxes[i], boxes[j])) _touching.Remove((colliders[i], colliders[j]));
                    else pairs.Add((colliders[i], colliders[j]));
                }
            }
            // Triggers are handled before solid contacts, so a pickup is taken before it bounces.
            foreach ((Collider2D mover, Collider2D other) in pairs.OrderBy(p => p.Item1.isTrigger || p.Item2.isTrigger ? 0 : 1))
            {
                if (!mover.isActiveAndEnabled || !other.isActiveAndEnabled || !Overlap(mover, other, out Vector2 normal, out float depth, out Vector2 point))
                {
                    _touching.Remove((mover, other));
                    continue;
                }
                if (!_touching.Add((mover, other))) continue;
                if (mover.isTrigger || other.isTrigger)
                {
                    Engine.SendToObject(mover.gameObject, "OnTriggerEnter2D", other);
                    Engine.SendToObject(other.gameObject, "OnTriggerEnter2D", mover);
                    continue;
                }
                Rigidbody2D body = mover.attachedRigidbody;
                body.position += normal * depth;
                // The velocity is reflected in full, a perfectly elastic bounce, whereas Unity's
                // default material has no bounciness.
                if (Vector2.Dot(body.linearVelocity, normal) < 0f) body.linearVelocity = Vector2.Reflect(body.linearVelocity, normal);
                // Dropping the pair means a contact that still overlaps on the next step sends
                // OnCollisionEnter2D again; Unity sends it once and then OnCollisionStay2D, and
                // this step sends no exit messages for triggers or collisions.
                _touching.Remove((mover, other));
                Engine.SendToObject(mover.gameObject, "OnCollisionEnter2D", Contact(other, point, normal));
                Engine.SendToObject(other.gameObject, "OnCollisionEnter2D", Contact(mover, point, -normal));
            }
        }

        private static Collision2D Contact(Collider2D other, Vector2 point, Vector2 normal) =>
            new Collision2D { collider = other, contacts = new[] { new ContactPoint2D { point = point, normal = normal } } };

        private static bool Apart(Bounds a, Bounds b) =>
            a.max.x <= b.min.x || b.max.x <= a.min.x || a.max.y <= b.min.y || b.max.y <= a.min.y;

        /// <summary>The normal points from the other collider toward the mover; depth is the overlap along it.</summary>
        private static bool Overlap(Collider2D mover, Collider2D other, out Vector2 normal, out float depth, out Vector2 point)
        {
            Bounds a = mover.bounds, b = other.bounds;
            float overlapX = Mathf.Min(a.max.x, b.max.x) - Mathf.Max(a.min.x, b.min.x);
            float overlapY = Mathf.Min(a.max.y, b.max.y) - Mathf.Max(a.min.y, b.min.y);
            float midX = (Mathf.Min(a.max.x, b.max.x) + Mathf.Max(a.min.x, b.min.x)) / 2f;
            float midY = (Mathf.Min(a.max.y, b.max.y) + Mathf.Max(a.min.y, b.min.y)) / 2f;
            if (overlapX <= 0f || overlapY <= 0f)
            {
                normal = Vector2.zero;
                depth = 0f;
                point = Vector2.zero;
                return false;
            }
            if (overlapX < overlapY)
            {
                float side = a.center.x >= b.center.x ? 1f : -1f;
                normal = new Vector2(side, 0f);
                depth = overlapX;
                point = new Vector2(side > 0f ? b.max.x : b.min.x, midY);
            }
            else
            {
                float side = a.center.y >= b.center.y ? 1f : -1f;
                normal = new Vector2(0f, side);
                depth = overlapY;
                point = new Vector2(midX, side > 0f ? b.max.y : b.min.y);
            }
            return true;
        }
    }
}
