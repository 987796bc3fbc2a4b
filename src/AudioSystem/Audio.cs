/*
 * Serializable description of one sound: clip, loop flag, volume and pitch settings edited in the
 * inspector. AudioManager assigns audioSource at runtime, and AudioGroup copies these fields,
 * including pitch, into its own source each time it plays an entry.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AudioSystem
{
    [Serializable]
    public class Audio
    {
        public string name;
        [AssetList] public AudioClip clip;
        public bool loop;

        [NonSerialized, ShowInInspector, HideInEditorMode]
        public AudioSource audioSource;

        [Range(0, 1)]
        public float volume = 1;

        [SerializeField] private bool useContantPitch = true;

        [Range(-3, 3), ShowIf(nameof(useContantPitch), true), LabelText("Pitch"), SerializeField]
        private float m_constantPitch = 1;

        [MinMaxSlider(-3, 3, true), HideIf(nameof(useContantPitch), true), LabelText("Pitch"), SerializeField]
        private Vector2 m_randPitchRange = new Vector2(0.5f, 1f);

        /// <summary>
        /// When constant pitch is off, every read draws a new random value; with the default range
        /// of 0.5 to 1, two reads usually differ.
        /// </summary>
        public float pitch => useContantPitch
            ? m_constantPitch
            : UnityEngine.Random.Range(m_randPitchRange.x, m_randPitchRange.y);

        [Button()]
        private void Play()
        {
            if (clip == null) return;
            if (audioSource != null) audioSource.Play();
        }
    }
}
