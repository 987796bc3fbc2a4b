/*
 * Scene component that holds named Audio entries and AudioGroups and finds them by name using
 * ordinal string comparison. Awake publishes the component through the static instance and gives
 * each Audio its own child AudioSource. Play, GetAudioSource and anything reading
 * audio.audioSource therefore depend on Awake having run. Lookups log an error and return null
 * when a name is not found, except GetAudioGroupOrEmpty.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using Util;
using UnityEngine;

namespace AudioSystem
{
    public class AudioManager : MonoBehaviour
    {
        [ListDrawerSettings(Expanded = false), Obsolete] public Audio[] audios;
        public AudioGroup[] audioGroups;

        public static AudioManager instance;

        private void Awake()
        {
            // Whichever AudioManager runs Awake last is the one held here.
            instance = this;

            foreach (var audio in audios)
            {
                var audioObject = new GameObject(audio.name + " / Audio Source").AddComponent<AudioSource>();
                audioObject.transform.SetParent(transform);

                audio.audioSource = audioObject;

                // Pitch is not copied, so the source keeps Unity's default pitch of 1.
                audioObject.clip = audio.clip;
                audioObject.loop = audio.loop;
                audioObject.volume = audio.volume;
            }
        }

        public void Play(string audioName)
        {
            var audio = GetAudio(audioName);
            if (audio != null) audio.audioSource.Play();
        }

        public void PlayGroup(string groupName)
        {
            var group = GetAudioGroup(groupName);
            if (group != null) group.Play();
        }

        [CanBeNull]
        public AudioClip GetAudioClip(string clipName)
        {
            // Single audios are searched first, so when an Audio and a group share a name, the
            // Audio's clip is returned.
            for (int i = 0; i < audios.Length; ++i)
                if (string.Equals(audios[i].name, clipName))
                    return audios[i].clip;

            for (int i = 0; i < audioGroups.Length; ++i)
            {
                if (audioGroups[i].name == clipName)
                {
                    // This takes the first entry that has a clip, not the group's current entry; a
                    // group of [empty, A, B] yields A.
                    var first = audioGroups[i].audios.FirstOrDefault(c => c.clip != null);
                    if (first != null)
                    {
                        return first.clip;
                    }
                    else
                    {
                        // The search continues after this error, so the call ends with a second
                        // error for the same name and returns null.
                        Debug.LogErrorFormat("AudioGroup com nome \"{0}\" encontado, mas não há clips na lista ou todos estão vazios", clipName);
                    }
                }
            }

            Debug.LogErrorFormat("Audio \"{0}\" não foi encontrado", clipName);
            return null;
        }

        [CanBeNull]
        public Audio GetAudio(string audioName)
        {
            for (int i = 0; i < audios.Length; ++i)
                if (string.Equals(audios[i].name, audioName))
                    return audios[i];

            Debug.LogErrorFormat("Audio {0} não existe na lista", audioName);
            return null;
        }

        [CanBeNull]
        public AudioGroup GetAudioGroup(string groupName)
        {
            for (int i = 0; i < audioGroups.Length; ++i)
                if (string.Equals(audioGroups[i].name, groupName))
                    return audioGroups[i];

            Debug.LogErrorFormat("AudioGroup {0} não existe na lista", groupName);
            return null;
        }

        public AudioGroup GetAudioGroupOrEmpty(string groupName)
        {
            for (int i = 0; i < audioGroups.Length; ++i)
                if (string.Equals(audioGroups[i].name, groupName))
                    return audioGroups[i];

            // The new group's audios array is null, so its Play returns immediately.
            return new AudioGroup();
        }

        [CanBeNull]
        public AudioSource GetAudioSource(string audioName)
        {
            var audio = GetAudio(audioName);
            return audio?.audioSource;
        }
    }
}
