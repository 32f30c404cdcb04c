// Stand-in for Unity's physics: box colliders that follow their transform (rotation and scale), ray casts with layer masks, trigger enter/exit between boxes each fixed step.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal bool IsLive { get { return enabled && !IsDestroyed && gameObject.IsLive; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        internal Collider Hit;

        public Collider collider { get { return Hit; } }
        public Transform transform { get { return Hit != null ? Hit.transform : null; } }
    }

    public static class Physics
    {
        static Dictionary<long, BoxCollider[]> _touching = new Dictionary<long, BoxCollider[]>();

        internal struct Box
        {
            public Vector3 Center;
            public Vector3[] Axes;
            public Vector3 Half;
            public Bounds Bounds;
        }

        internal static Box BoxOf(Transform t, Vector3 center, Vector3 size)
        {
            Quaternion r = t.rotation;
            Vector3 s = Vector3.Scale(t.lossyScale, size);
            var box = new Box
            {
                Center = t.TransformPoint(center),
                Axes = new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward },
                Half = new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f
            };
            Vector3 extents = Vector3.zero;
            for (int i = 0; i < 3; i++)
                for (int k = 0; k < 3; k++)
                    extents[k] += Mathf.Abs(box.Axes[i][k]) * box.Half[i];
            box.Bounds = new Bounds(box.Center, extents * 2f);
            return box;
        }

        static List<KeyValuePair<BoxCollider, Box>> Boxes(int layerMask)
        {
            var boxes = new List<KeyValuePair<BoxCollider, Box>>();
            // Only BoxCollider components are collected, so rays and triggers here ignore every
            // other collider shape, while Unity tests sphere, capsule and mesh colliders too.
            foreach (GameObject go in Host.LiveObjects())
                if ((layerMask & (1 << go.layer)) != 0)
                    foreach (BoxCollider c in go.ComponentsList.OfType<BoxCollider>())
                        if (c.enabled && !c.IsDestroyed)
                            boxes.Add(new KeyValuePair<BoxCollider, Box>(c, BoxOf(c.transform, c.center, c.size)));
            return boxes;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (RaycastHit hit in RaycastAll(ray, maxDistance, layerMask))
                if (!found || hit.distance < hitInfo.distance)
                {
                    hitInfo = hit;
                    found = true;
                }
            return found;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var pair in Boxes(layerMask))
            {
                RaycastHit hit;
                if (Cast(ray, pair.Value, maxDistance, out hit))
                {
                    hit.Hit = pair.Key;
                    hits.Add(hit);
                }
            }
            return hits.ToArray();
        }

        static bool Cast(Ray ray, Box box, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 o = ray.origin - box.Center;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity, side = 0f;
            int axis = 0;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                float p = Vector3.Dot(o, box.Axes[i]), d = Vector3.Dot(ray.direction, box.Axes[i]), h = box.Half[i];
                inside &= Mathf.Abs(p) < h;
                if (Mathf.Abs(d) < 1e-9f)
                {
                    if (Mathf.Abs(p) > h)
                        return false;
                    continue;
                }
                float t0 = (-h - p) / d, t1 = (h - p) / d;
                if (Mathf.Min(t0, t1) > enter)
                {
                    enter = Mathf.Min(t0, t1);
                    axis = i;
                    side = d > 0f ? -1f : 1f;
                }
                exit = Mathf.Min(exit, Mathf.Max(t0, t1));
            }
            // Unity ignores a collider that holds the ray's origin.
            if (inside || enter > exit || enter < 0f || enter > maxDistance)
                return false;
            hit.distance = enter;
            hit.point = ray.GetPoint(enter);
            hit.normal = box.Axes[axis] * side;
            return true;
        }

        static bool Overlap(Box a, Box b)
        {
            if (!a.Bounds.Intersects(b.Bounds))
                return false;
            Vector3 d = b.Center - a.Center;
            for (int i = 0; i < 15; i++)
            {
                Vector3 l = i < 3 ? a.Axes[i] : i < 6 ? b.Axes[i - 3] : Vector3.Cross(a.Axes[(i - 6) / 3], b.Axes[i % 3]);
                if (l.sqrMagnitude > 1e-8f && Mathf.Abs(Vector3.Dot(d, l)) > Radius(a, l) + Radius(b, l) - 1e-4f)
                    return false;
            }
            return true;
        }

        static float Radius(Box box, Vector3 axis)
        {
            float r = 0f;
            for (int i = 0; i < 3; i++)
                r += Mathf.Abs(Vector3.Dot(box.Axes[i], axis)) * box.Half[i];
            return r;
        }

        internal static void Step()
        {
            // Every pair is tested whatever the layers of its objects, whereas Unity skips pairs
            // that its layer collision matrix turns off.
            List<KeyValuePair<BoxCollider, Box>> boxes = Boxes(~0);
            boxes.Sort((p, q) => p.Value.Bounds.min.x.CompareTo(q.Value.Bounds.min.x));
            var now = new Dictionary<long, BoxCollider[]>();
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count && boxes[j].Value.Bounds.min.x <= boxes[i].Value.Bounds.max.x; j++)
                {
                    BoxCollider a = boxes[i].Key, b = boxes[j].Key;
                    // Unlike Unity, neither collider needs a Rigidbody for trigger messages to be
                    // sent. OnTriggerStay is never sent here, where Unity sends it each physics
                    // step while the two overlap.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Overlap(boxes[i].Value, boxes[j].Value))
                        now[(long)Mathf.Min(a.GetInstanceID(), b.GetInstanceID()) << 32 | (uint)Mathf.Max(a.GetInstanceID(), b.GetInstanceID())] = new[] { a, b };
                }
            Dictionary<long, BoxCollider[]> before = _touching;
            _touching = now;
            foreach (var pair in before)
                if (!now.ContainsKey(pair.Key) && pair.Value[0].IsLive && pair.Value[1].IsLive)
                    Send(pair.Value, "OnTriggerExit");
            foreach (var pair in now)
                if (!before.ContainsKey(pair.Key))
                    Send(pair.Value, "OnTriggerEnter");
        }

        static void Send(BoxCollider[] pair, string message)
        {
            for (int k = 0; k < 2; k++)
                foreach (MonoBehaviour b in pair[k].gameObject.ComponentsList.OfType<MonoBehaviour>().ToList())
                    if (!b.IsDestroyed)
                        Host.Call(b, message, pair[1 - k]);
        }
    }
}
