// Stand-in for the Unity engine, written for this project: a plain 2D physics step with axis-aligned boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        public bool IsTouchingLayers(int layerMask)
        {
            return Physics2D._touching.Any(pair => (pair.A == this || pair.B == this) && (layerMask & 1 << (pair.A == this ? pair.B : pair.A).gameObject.layer) != 0);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        internal Vector2 Min => (Vector2)transform.position + offset - size * 0.5f;

        internal Vector2 Max => (Vector2)transform.position + offset + size * 0.5f;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1;
        public bool isKinematic;
        public RigidbodyConstraints2D constraints;
        internal Vector2 _force;

        public Vector2 position => transform.position;

        public void AddForce(Vector2 force)
        {
            _force += force;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
        public Vector2 normal;
    }

    public class Collision2D
    {
        public GameObject gameObject;
        public ContactPoint2D[] contacts;

        public Transform transform => gameObject.transform;
    }

    public static class Physics2D
    {
        private const float _touchDistance = 0.01f;
        private static readonly HashSet<(int, int)> _ignoredLayers = new();
        internal static HashSet<(BoxCollider2D A, BoxCollider2D B)> _touching = new();

        public static Vector2 gravity = new(0, -9.81f);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            var pair = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore)
            {
                _ignoredLayers.Add(pair);
            }
            else
            {
                _ignoredLayers.Remove(pair);
            }
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0 && Vector2.Distance(point, Clamp(point, c.Min, c.Max)) <= radius).ToArray();
        }

        internal static void Step()
        {
            var colliders = Colliders();
            // Kinematic bodies are skipped, so velocity never moves them here, unlike Unity, which
            // moves a kinematic body by its velocity.
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>().Where(b => !b.isKinematic))
            {
                body.velocity += (gravity * body.gravityScale + body._force) * Time.fixedDeltaTime;
                body._force = Vector2.zero;
                if (body.constraints.HasFlag(RigidbodyConstraints2D.FreezePositionX))
                {
                    body.velocity.x = 0;
                }
                if (body.constraints.HasFlag(RigidbodyConstraints2D.FreezePositionY))
                {
                    body.velocity.y = 0;
                }
                body.transform.position += (Vector3)(body.velocity * Time.fixedDeltaTime);

                var own = colliders.FirstOrDefault(c => c.gameObject == body.gameObject && !c.isTrigger);
                foreach (var other in colliders.Where(c => own != null && c != own && !c.isTrigger && !Ignored(own, c)))
                {
                    var otherBody = other.GetComponent<Rigidbody2D>();
                    var (depth, normal) = Overlap(own, other);
                    // Only static or kinematic colliders push a body out, so two dynamic bodies
                    // pass through each other here, where Unity separates them.
                    if ((otherBody == null || otherBody.isKinematic) && depth > 0)
                    {
                        body.transform.position += (Vector3)(normal * depth);
                        body.velocity = Vector2.zero;
                    }
                }
            }

            var touching = new HashSet<(BoxCollider2D A, BoxCollider2D B)>();
            var bodied = colliders.Select(c => c.GetComponent<Rigidbody2D>() != null).ToArray();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    var (a, b) = (colliders[i], colliders[j]);
                    if ((bodied[i] || bodied[j]) && !Ignored(a, b) && Overlap(a, b).Depth >= -_touchDistance)
                    {
                        touching.Add((a, b));
                    }
                }
            }

            var before = _touching;
            _touching = touching;
            foreach (var (a, b) in touching)
            {
                string phase = before.Contains((a, b)) ? "Stay" : "Enter";
                Send(a, b, phase);
                Send(b, a, phase);
            }
            foreach (var (a, b) in before.Where(pair => !touching.Contains(pair) && !Ignored(pair.A, pair.B)))
            {
                Send(a, b, "Exit");
                Send(b, a, "Exit");
            }
        }

        private static void Send(BoxCollider2D receiver, BoxCollider2D other, string phase)
        {
            if (receiver.isTrigger || other.isTrigger)
            {
                // No OnTriggerStay2D is sent here, while Unity sends it each physics step for as
                // long as the trigger overlap lasts.
                if (phase != "Stay")
                {
                    receiver.gameObject.SendMessage("OnTrigger" + phase + "2D", other);
                }
                return;
            }

            // The two ends of the edge the boxes touch on, with the normal from the other box toward the receiver.
            var normal = Overlap(receiver, other).Normal;
            var low = new Vector2(Math.Max(receiver.Min.x, other.Min.x), Math.Max(receiver.Min.y, other.Min.y));
            var high = new Vector2(Math.Min(receiver.Max.x, other.Max.x), Math.Min(receiver.Max.y, other.Max.y));
            float side = normal.x > 0 ? other.Max.x : normal.x < 0 ? other.Min.x : normal.y > 0 ? other.Max.y : other.Min.y;
            var ends = normal.x != 0
                ? new[] { new Vector2(side, low.y), new Vector2(side, high.y) }
                : new[] { new Vector2(low.x, side), new Vector2(high.x, side) };
            var collision = new Collision2D
            {
                gameObject = other.gameObject,
                contacts = ends.Select(point => new ContactPoint2D { point = point, normal = normal }).ToArray()
            };
            receiver.gameObject.SendMessage("OnCollision" + phase + "2D", collision);
        }

        private static BoxCollider2D[] Colliders()
        {
            return Object.FindObjectsOfType<BoxCollider2D>().Where(c => c.enabled).ToArray();
        }

        private static bool Ignored(Collider2D a, Collider2D b)
        {
            int layerA = a.gameObject.layer;
            int layerB = b.gameObject.layer;
            return _ignoredLayers.Contains((Math.Min(layerA, layerB), Math.Max(layerA, layerB)));
        }

        // How far the boxes overlap along the axis of least overlap (negative when apart), and the
        // normal along it pointing from b toward a.
        private static (float Depth, Vector2 Normal) Overlap(BoxCollider2D a, BoxCollider2D b)
        {
            // Boxes are tested as axis-aligned, ignoring object rotation, unlike Unity's box
            // colliders, which turn with their transform.
            float overlapX = Math.Min(a.Max.x, b.Max.x) - Math.Max(a.Min.x, b.Min.x);
            float overlapY = Math.Min(a.Max.y, b.Max.y) - Math.Max(a.Min.y, b.Min.y);
            if (overlapX < overlapY)
            {
                return (overlapX, new Vector2(a.Min.x + a.Max.x >= b.Min.x + b.Max.x ? 1 : -1, 0));
            }
            return (overlapY, new Vector2(0, a.Min.y + a.Max.y >= b.Min.y + b.Max.y ? 1 : -1));
        }

        private static Vector2 Clamp(Vector2 point, Vector2 min, Vector2 max)
        {
            return new Vector2(Math.Clamp(point.x, min.x, max.x), Math.Clamp(point.y, min.y, max.y));
        }
    }
}
