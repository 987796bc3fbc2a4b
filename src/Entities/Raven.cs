using UnityEngine;

namespace Entities
{
    /// <summary>
    /// Marks a raven in the scene; environment sounds check for it.
    /// </summary>
    public class Raven : MonoBehaviour
    {
    }
}
