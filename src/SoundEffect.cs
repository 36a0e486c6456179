/*
 * Plays soundClip[i] on soundSource, replacing its clip; i must be valid.
 */
using UnityEngine;

public class SoundEffect : MonoBehaviour {

    public AudioSource soundSource;
    public AudioClip[] soundClip = new AudioClip[] { };

    public void PlaySound(int i)
    {
        soundSource.clip = soundClip[i];
        soundSource.Play();
    }

}
