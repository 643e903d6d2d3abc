/*
 * Keeps one music object alive across scene loads; copies that arrive with later scenes destroy
 * themselves.
 */
using UnityEngine;

public class BackgroundMusic : MonoBehaviour
{
    private static BackgroundMusic instance;

    private AudioSource audioSource;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);

            audioSource = GetComponent<AudioSource>();
            // Only the first, surviving instance starts playback.
            audioSource.Play();
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
