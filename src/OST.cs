/*
 * Swaps the background music clip and restarts it; other scripts read bgm.volume for effect
 * levels.
 */
using UnityEngine;

public class OST : MonoBehaviour
{
	public AudioSource bgm;
	public AudioClip title;
	public AudioClip opening;
	public AudioClip overworld;
	public AudioClip credits;
	public AudioClip distressCall;

	public void SwitchTrack(AudioClip track)
	{
		bgm.clip = track;
		bgm.Play();
	}
}
