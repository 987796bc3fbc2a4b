/*
 * Asset holding one AudioGroup that converts implicitly to that group wherever an AudioGroup is
 * expected.
 */
using UnityEngine;

namespace AudioSystem
{
    [CreateAssetMenu]
    public class ScriptableAudioGroup : ScriptableObject
    {
        public AudioGroup audioGroup;

        public static implicit operator AudioGroup(ScriptableAudioGroup audioGroup) => audioGroup.audioGroup;
    }
}
