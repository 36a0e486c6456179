/*
 * Plays the assigned clip at start through GameManager, routed as music or effect.
 */
using UnityEngine;

public class AudioController : MonoBehaviour {
	
	public bool music;
	public AudioClip clip;

	public void Start(){
		if (clip != null) {
			PlayClip (clip);
		}
	}

	public void PlayClip(AudioClip clip){
		GameManager.PlayClipOnCurrentScene (clip, music);
	}
}
