using UnityEngine;

/// <summary>
/// Plays the named sounds on the scene's speaker; sounds holds one clip for each NameOfSounds.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public enum NameOfSounds { MainMenu, Button }

    public AudioSource speaker;
    public AudioClip[] sounds = new AudioClip[] { };

    private static SoundManager instance;

    void Awake()
    {
        instance = this;
    }

    public static void PlaySound(NameOfSounds sound)
    {
        if (instance != null)
            instance.speaker.PlayOneShot(instance.sounds[(int)sound], 1f);
    }
}
