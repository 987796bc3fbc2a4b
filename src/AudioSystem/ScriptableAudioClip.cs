/*
 * Asset holding one AudioClip that converts implicitly to that clip wherever an AudioClip is
 * expected.
 */
using UnityEngine;

namespace AudioSystem
{
    [CreateAssetMenu]
    public class ScriptableAudioClip : ScriptableObject
    {
        public AudioClip audioClip;

        public static implicit operator AudioClip(ScriptableAudioClip audioGroup) => audioGroup.audioClip;
    }
}
