/*
 * Each frame keeps sfx 0.1 louder than the background music; the two clips are exposed for other
 * scripts.
 */
using UnityEngine;
using UnityEngine.UI;

public class CutsceneFX : MonoBehaviour
{
	public AudioSource sfx;
	public AudioClip rocketTakeOff;
	public AudioClip rocketBayBreak;

	void Update ()
	{
		sfx.volume = _GameManager.gm.ost.bgm.volume + 0.1f;
	}
}
