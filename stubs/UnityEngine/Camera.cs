// Stand-in for the Unity engine (UnityEngine): a perspective camera on a fixed screen size (no rendering).
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Maps points between world, viewport (0 to 1) and screen coordinates from its transform,
    /// field of view and the screen's ratio. Unlike Unity's Camera, its aspect is read-only and it
    /// has no orthographic mode.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            var z = local.z;
            return new Vector3((local.x / (z * TanHalf * aspect) + 1) / 2, (local.y / (z * TanHalf) + 1) / 2, z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var local = new Vector3((v.x * 2 - 1) * TanHalf * aspect * v.z, (v.y * 2 - 1) * TanHalf * v.z, v.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 s) => new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(ScreenToViewportPoint(s));

        public Ray ScreenPointToRay(Vector3 s)
        {
            var near = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }
}
