/*
 * Plays a list of Audio entries through one AudioSource, moving to the next entry in order, at
 * random or not at all after each play. The source is created on a new GameObject the first time
 * the audioSource getter is read, or by Play in play mode. After that, every entry plays through
 * it with its own clip, volume, pitch and loop. Outside play mode, Play passes the clip to
 * Util.AudioUtil.PlayOnEditor instead. currentAudioIndex is shared between Play and the AudioClip
 * conversion, so both advance the same sequence.
 */
using System;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Assertions;

namespace AudioSystem
{
    [Serializable]
    public class AudioGroup
    {
        public enum SequenceType
        {
            None,
            Sequencial,
            Random
        }

        public string name;
        [SerializeField] private bool debugLog;

        [ListDrawerSettings(Expanded = false)] public Audio[] audios;


        /// <summary>
        /// Null for a missing or empty list; otherwise the entry at currentAudioIndex, which is the
        /// one the next Play will use.
        /// </summary>
        [CanBeNull]
        public Audio current => audios == null || audios.Length == 0 ? null : audios[currentAudioIndex];

        public bool isPlaying => audioSource != null && audioSource.isPlaying;

        public bool syncPitchWithTimeScale = false;

        [SerializeField] private AudioSource m_audioSource;

        public AudioSource audioSource
        {
            get
            {
                if (m_audioSource != null) return m_audioSource;
                CreateAudioSource();
                return m_audioSource;
            }
            set => m_audioSource = value;
        }

        public int currentAudioIndex = 0;
        public SequenceType sequenceType = SequenceType.Sequencial;

        [Button]
        public void Play()
        {
            if (audios == null || audios.Length == 0) return;

            // The check is limited to play mode, so editor previews do not spawn a GameObject.
            if (m_audioSource == null && Application.isPlaying)
                CreateAudioSource();

            var audio = audios[currentAudioIndex];

            Play(audio);
            Next();
        }

        public void Stop()
        {
            try
            {
                if (m_audioSource != null)
                    m_audioSource.Stop();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void Play(Audio audio)
        {
            if (Application.isPlaying)
            {
                // Stopping first lets a looping or unfinished clip be replaced at once.
                audioSource.Stop();

                audioSource.clip = audio.clip;
                audioSource.volume = audio.volume;
                audioSource.pitch = audio.pitch;
                audioSource.loop = audio.loop;

                audioSource.Play();
            }
            else
            {
                Util.AudioUtil.PlayOnEditor(audio.clip);
            }

            if (debugLog)
                Debug.LogFormat("AudioGroup {0} Played", audio.name);
        }

        private void Next()
        {
            switch (sequenceType)
            {
                case SequenceType.None:
                    break;

                // With three audios the index goes 0, 1, 2 and then wraps back to 0.
                case SequenceType.Sequencial:
                    if (++currentAudioIndex >= audios.Length)
                        currentAudioIndex = 0;
                    break;

                case SequenceType.Random:
                    // The integer upper bound is exclusive, so any index from 0 to Length - 1 can
                    // come up, including the one just played.
                    currentAudioIndex = UnityEngine.Random.Range(0, audios.Length);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void CreateAudioSource()
        {
            var nameBuilder = "Audio Group";

            if (!string.IsNullOrEmpty(name))
                nameBuilder += " | " + name;

            m_audioSource = new GameObject(nameBuilder).AddComponent<AudioSource>();

            // Every frame while syncPitchWithTimeScale is set, the pitch is overwritten with
            // Time.timeScale, replacing the entry's own pitch. The subscription is tied to the
            // source's GameObject.
            m_audioSource
                .UpdateAsObservable()
                .Where(_ => syncPitchWithTimeScale)
                .Subscribe(_ => { m_audioSource.pitch = Time.timeScale; })
                .AddTo(m_audioSource);
        }

        /// <summary>
        /// Returns the current entry's clip and advances the sequence, so each conversion moves on
        /// just as Play does.
        /// </summary>
        public static implicit operator AudioClip(AudioGroup audioGroup)
        {
            var currentAudio = audioGroup.audios[audioGroup.currentAudioIndex];
            audioGroup.Next();

            return currentAudio.clip;
        }
    }
}
