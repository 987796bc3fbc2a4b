using System.Linq;
using UnityEngine;

namespace Extensions
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// A random element of the array.
        /// </summary>
        public static T Random<T>(this T[] array)
        {
            return array[UnityEngine.Random.Range(0, array.Length)];
        }
    }

    public static class TransformExtensions
    {
        /// <summary>
        /// Destroys every child of the transform.
        /// </summary>
        public static void RemoveChildren(this Transform transform)
        {
            foreach (Transform child in transform)
                Object.Destroy(child.gameObject);
        }
    }
}

public static class GlobalExtensions
{
    public static Vector3 WithY(this Vector3 vector, float y)
    {
        return new Vector3(vector.x, y, vector.z);
    }

    public static Vector2 Abs(this Vector2 vector)
    {
        return new Vector2(Mathf.Abs(vector.x), Mathf.Abs(vector.y));
    }

    /// <summary>
    /// True when the reference is null or the object was destroyed.
    /// </summary>
    public static bool TrueNull(this Object obj)
    {
        return obj == null;
    }

    /// <summary>
    /// The clips of the Animation's states.
    /// </summary>
    public static AnimationClip[] GetClips(this Animation animation)
    {
        return animation.Cast<AnimationState>().Select(state => state.clip).ToArray();
    }

    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        var component = gameObject.GetComponent<T>();
        return component != null ? component : gameObject.AddComponent<T>();
    }
}
