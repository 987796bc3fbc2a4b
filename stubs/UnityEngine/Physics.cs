// Stand-in for the Unity engine (UnityEngine): box colliders, ray and line casts by layer mask, and trigger enter/exit
// from box overlaps at each fixed step. No rigid body motion.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] names = new string[32];
        static LayerMask()
        {
            // The layer names are fixed in this table; Unity reads them from the project's layer
            // settings.
            names[0] = "Default"; names[2] = "Ignore Raycast"; names[5] = "UI"; names[8] = "Player"; names[9] = "Tile";
            names[10] = "Wall"; names[11] = "CameraWall"; names[15] = "Ground";
        }

        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | (1 << l));
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public virtual Bounds bounds => new Bounds(transform.position, transform.position);
        internal virtual bool Raycast(Ray ray, float maxDistance, out float distance) { distance = 0; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        Vector3 HalfExtents => Vector3.Scale(size, transform.lossyScale) / 2;
        Vector3 WorldCenter => transform.TransformPoint(center);

        public override Bounds bounds
        {
            get
            {
                var h = HalfExtents;
                var r = transform.rotation;
                var ext = new Vector3(0, 0, 0);
                foreach (var axis in new[] { r * new Vector3(h.x, 0, 0), r * new Vector3(0, h.y, 0), r * new Vector3(0, 0, h.z) })
                    ext += new Vector3(Math.Abs(axis.x), Math.Abs(axis.y), Math.Abs(axis.z));
                var c = WorldCenter;
                return new Bounds(c - ext, c + ext);
            }
        }

        internal override bool Raycast(Ray ray, float maxDistance, out float distance)
        {
            distance = 0;
            var inverse = Quaternion.Inverse(transform.rotation);
            var o = inverse * (ray.origin - WorldCenter);
            var d = inverse * ray.direction;
            var h = HalfExtents;
            float tMin = 0, tMax = maxDistance;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { h.x, h.y, h.z };
            var inside = true;
            for (var i = 0; i < 3; i++)
            {
                if (Math.Abs(os[i]) > hs[i]) inside = false;
                if (Math.Abs(ds[i]) < 1e-9f)
                {
                    if (Math.Abs(os[i]) > hs[i]) return false;
                    continue;
                }
                float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            if (inside) return false;
            distance = tMin;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Live() =>
            Engine.LiveObjects().SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled);

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hit = default;
            var best = float.PositiveInfinity;
            foreach (var c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || !c.Raycast(ray, maxDistance, out var d) || d >= best) continue;
                best = d;
                hit = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
            }
            return hit.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) =>
            Raycast(new Ray(origin, direction), out hit, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(new Ray(origin, direction), out _, maxDistance, layerMask);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(start, end - start), out _, Vector3.Distance(start, end), layerMask);

        internal static void Clear() => touching.Clear();

        /// <summary>Sends OnTriggerEnter/OnTriggerExit to both objects when box colliders, one a trigger, start or stop overlapping.</summary>
        internal static void Step()
        {
            var live = Live().ToList();
            var boxes = live.Select(c => c.bounds).ToList();
            var now = new HashSet<(Collider, Collider)>();
            // No Rigidbody is needed here; Unity sends trigger messages only when at least one of
            // the two objects has a Rigidbody.
            for (var i = 0; i < live.Count; i++)
                for (var j = i + 1; j < live.Count; j++)
                    if ((live[i].isTrigger || live[j].isTrigger) && live[i].gameObject != live[j].gameObject && Overlap(boxes[i], boxes[j]))
                        now.Add(Order(live[i], live[j]));
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList()) Notify(pair, "OnTriggerExit");
            foreach (var pair in now.Where(p => !touching.Contains(p)).ToList()) Notify(pair, "OnTriggerEnter");
            touching = now;
        }

        static (Collider, Collider) Order(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        /// <summary>
        /// Both boxes are compared as world-axis-aligned bounds, so rotated boxes can count as
        /// overlapping here where Unity's oriented test finds no contact. The 1e-4 margin also
        /// means boxes that only share a face do not count.
        /// </summary>
        static bool Overlap(Bounds a, Bounds b) =>
            a.min.x < b.max.x - 1e-4f && b.min.x < a.max.x - 1e-4f &&
            a.min.y < b.max.y - 1e-4f && b.min.y < a.max.y - 1e-4f &&
            a.min.z < b.max.z - 1e-4f && b.min.z < a.max.z - 1e-4f;

        static void Notify((Collider a, Collider b) pair, string message)
        {
            if (pair.a) foreach (var c in pair.a.gameObject.components.ToList()) Engine.Send(c, message, pair.b);
            if (pair.b) foreach (var c in pair.b.gameObject.components.ToList()) Engine.Send(c, message, pair.a);
        }
    }
}
