/*
 * Keeps one persistent instance that pauses and later resumes the AudioSources routed to
 * targetMixerGroup. PauseAllInMixerGroup records what it paused, and ResumeAllInMixerGroup
 * unpauses only those before clearing the record.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;


public class MixerAudioController : MonoBehaviour
{
    public AudioMixerGroup targetMixerGroup;
    private List<AudioSource> pausedAudioSources = new List<AudioSource>();

    public static MixerAudioController Instance { get; private set; }

    void Awake()
    {
        // The first instance survives scene loads, and any later copy destroys itself.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void PauseAllInMixerGroup()
    {
        AudioSource[] allAudioSources = FindObjectsOfType<AudioSource>();
        foreach (var audioSource in allAudioSources)
        {
            // Only sources already playing are recorded, so resume never starts a source that was
            // stopped before the pause.
            if (audioSource.outputAudioMixerGroup == targetMixerGroup && audioSource.isPlaying)
            {
                audioSource.Pause();
                pausedAudioSources.Add(audioSource);
            }
        }
    }

    public void ResumeAllInMixerGroup()
    {
        foreach (var audioSource in pausedAudioSources)
        {
            // Sources destroyed since the pause are skipped.
            if (audioSource != null)
            {
                audioSource.UnPause();
            }
        }
        pausedAudioSources.Clear();
    }
}
