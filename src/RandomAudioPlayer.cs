using System.Collections.Generic;
using UnityEngine;

public class RandomAudioPlayer : MonoBehaviour
{
    public AudioSource audioSource; // Reference to the AudioSource component
    public AudioClip[] audioClips;  // List of audio clips to play
    public float minDelay = 3f;     // Minimum delay between audio playbacks
    public float maxDelay = 4f;     // Maximum delay between audio playbacks

    private float nextPlayTime;     // Tracks when the next clip should play

    void Start()
    {
        ScheduleNextClip();
    }

    void Update()
    {
        // Check if it's time to play a new clip
        if (Time.time >= nextPlayTime)
        {
            // Once the schedule elapses with no clips, the check simply repeats each frame.
            if (audioClips.Length > 0)
            {
                PlayRandomClip();
                ScheduleNextClip();
            }
        }
    }

    // Plays a random clip from the audioClips array
    void PlayRandomClip()
    {
        int randomIndex = Random.Range(0, audioClips.Length);
        audioSource.clip = audioClips[randomIndex];
        audioSource.Play(); // Play the clip
    }

    // Schedules the next playback time
    void ScheduleNextClip()
    {
        // The float Random.Range is inclusive, so the delay falls between minDelay and maxDelay.
        nextPlayTime = Time.time + Random.Range(minDelay, maxDelay);
    }
}
