/*
 * Tags a ground object with a GroundSoundType; editor Reset sets layer 15 and a flat 1×0×1
 * BoxCollider, adding one if missing.
 */
using UnityEngine;

namespace AudioSystem.Ground
{
    public class GroundSound : MonoBehaviour
    {
        public GroundSoundType soundType;

        private void Reset()
        {
            gameObject.layer = 15;

            var col = GetComponent<BoxCollider>();
            if (col == null)
                col = gameObject.AddComponent<BoxCollider>();

            col.size = new Vector3(1, 0, 1);
        }
    }
}
