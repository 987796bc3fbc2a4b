/*
 * Holds shared audio clips in a ScriptableObject asset loaded lazily from Resources under the name
 * GlobalData; DialogData holds arrays of Portuguese dialog lines.
 */
using UnityEngine;
using System;

[CreateAssetMenu]
public class GlobalData : ScriptableObject
{
    private static GlobalData m_Instance;

    [Header("Audios")]
    public AudioClip stageStartAudioClip;
    public AudioClip clueFoundAudioClip;

    public static GlobalData instance
    {
        get
        {
            // The asset is loaded on first access only; if the load returns null, the next access
            // tries again.
            return m_Instance ?? (m_Instance = Resources.Load<GlobalData>("GlobalData"));
        }
    }
}

[Serializable]
public class DialogData
{
    [Header("Portuguese")]
    [TextArea] public string[] home;
    [TextArea] public string[] industry;
}
