using UnityEngine;

namespace Util
{
    public static class AudioUtil
    {
        /// <summary>
        /// The editor's preview; there is no editor here, so nothing plays.
        /// </summary>
        public static void PlayOnEditor(AudioClip clip)
        {
        }
    }
}
