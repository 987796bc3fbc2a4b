// Stand-in for the Unity engine (UnityEngine): animation, audio and particles as plain state holders (no sound, no
// pixels), but for the Animator moving its root by the controller's root motion for a trigger; sprites and clips are
// blank placeholder assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class AnimationClip : Object
    {
        /// <summary>The clip's length in seconds, as its keyframes would give it.</summary>
        public float length;
    }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    [Serializable]
    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }

    /// <summary>The controller asset's part that moves the root: the motion a trigger starts (scene data).</summary>
    public class RuntimeAnimatorController : Object
    {
        /// <summary>The parameters the controller declares, at their defaults until set.</summary>
        public List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        public List<RootMotion> motions = new List<RootMotion>();
    }

    /// <summary>A state's root motion: started by the trigger when the int parameter named condition has that value
    /// (no condition: always); moves by move (local) and turns by turn degrees over duration seconds.</summary>
    [Serializable]
    public class RootMotion
    {
        public string trigger, condition;
        public int value;
        public Vector3 move;
        public float turn, duration = 0.9f;
    }

    /// <summary>Keeps the parameters that are set and the state last played; no state machine runs. With
    /// applyRootMotion, the root moves as the controller's motion for a trigger says.</summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        readonly List<int> pending = new List<int>();
        RootMotion motion;
        float motionTime;
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        internal readonly Dictionary<int, (AnimatorControllerParameterType type, object value)> values =
            new Dictionary<int, (AnimatorControllerParameterType, object)>();
        public bool applyRootMotion;
        public int playedState { get; private set; }

        public static int StringToHash(string name)
        {
            unchecked
            {
                var hash = (int)2166136261;
                foreach (var ch in name) hash = (hash ^ ch) * 16777619;
                names[hash] = name;
                return hash;
            }
        }

        internal static string NameOf(int hash) => names.TryGetValue(hash, out var n) ? n : hash.ToString();

        public AnimatorControllerParameter[] parameters => values
            .Select(p => new AnimatorControllerParameter { name = NameOf(p.Key), type = p.Value.type })
            .Concat(runtimeAnimatorController?.parameters ?? new List<AnimatorControllerParameter>())
            .GroupBy(p => p.name).Select(g => g.First()).ToArray();

        void Set(int id, AnimatorControllerParameterType type, object value) => values[id] = (type, value);
        T Get<T>(int id) => values.TryGetValue(id, out var v) && v.value is T t ? t : default;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id)
        {
            Set(id, AnimatorControllerParameterType.Trigger, true);
            pending.Add(id);
        }

        /// <summary>At the animator's update: a trigger set since the last one starts its motion, read with the
        /// parameters as they are now; the motion moves the root.</summary>
        internal void MoveRoot(float deltaTime)
        {
            foreach (var id in pending)
            {
                var started = runtimeAnimatorController?.motions.FirstOrDefault(m => StringToHash(m.trigger) == id &&
                    (string.IsNullOrEmpty(m.condition) || GetInteger(m.condition) == m.value));
                if (started == null) continue;
                motion = started;
                motionTime = 0;
            }
            pending.Clear();
            if (motion == null || !applyRootMotion) return;
            var step = Math.Min(deltaTime, motion.duration - motionTime) / motion.duration;
            transform.position += transform.rotation * motion.move * step;
            transform.rotation = transform.rotation * Quaternion.AngleAxis(motion.turn * step, Vector3.up);
            if ((motionTime += deltaTime) >= motion.duration) motion = null;
        }
        public void ResetTrigger(string name) => values.Remove(StringToHash(name));
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, AnimatorControllerParameterType.Bool, value);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => Set(id, AnimatorControllerParameterType.Int, value);
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(id, AnimatorControllerParameterType.Float, value);
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public void Play(int stateNameHash, int layer, float normalizedTime) => playedState = stateNameHash;

        /// <summary>Back to the default state: triggers are cleared.</summary>
        public void Rebind()
        {
            motion = null;
            pending.Clear();
            foreach (var key in values.Where(v => v.Value.type == AnimatorControllerParameterType.Trigger).Select(v => v.Key).ToList())
                values.Remove(key);
        }
    }

    public sealed class AnimationState
    {
        public AnimationClip clip;
        public string name => clip.name;
        public float length => clip.length;
    }

    /// <summary>The legacy animation component: its clips enumerate as states; Play records the clip playing.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        [SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
        public AnimationClip clip;
        public string playing { get; private set; }
        float playedAt;

        public void AddClip(AnimationClip clip, string newName) => m_Clips.Add(clip);
        public IEnumerator GetEnumerator() => m_Clips.Select(c => new AnimationState { clip = c }).ToList().GetEnumerator();
        public bool isPlaying => playing != null && Time.time - playedAt < (m_Clips.FirstOrDefault(c => c.name == playing)?.length ?? 0);

        public bool Play() => clip != null && Play(clip.name);

        public bool Play(string animation)
        {
            playing = animation;
            playedAt = Time.time;
            return true;
        }
    }

    /// <summary>Plays for its clip's length (in unscaled time, at its pitch) unless looping.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public float pitch = 1;
        public bool loop;
        public bool playOnAwake = true;
        bool playing;
        float startedAt, m_time;
        internal readonly List<(AudioClip clip, float volume, float end)> oneShots = new List<(AudioClip, float, float)>();

        public float time
        {
            get => playing ? (Time.unscaledTime - startedAt) * Math.Abs(pitch) : m_time;
            set { m_time = value; startedAt = Time.unscaledTime - value / Math.Max(Math.Abs(pitch), 0.01f); }
        }

        public bool isPlaying
        {
            get
            {
                oneShots.RemoveAll(s => s.end <= Time.unscaledTime);
                return playing && clip != null && (loop || time < clip.length) || oneShots.Count > 0;
            }
        }

        public void Play()
        {
            playing = clip != null;
            startedAt = Time.unscaledTime;
        }

        public void Stop() => playing = false;

        public void Pause()
        {
            m_time = time;
            playing = false;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip != null) oneShots.Add((clip, volume * volumeScale, Time.unscaledTime + clip.length));
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            if (clip == null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Object.Destroy(go, clip.length);
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool enableEmission = true;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
