/*
 * When a Player-tagged object enters the trigger, plays a sound and launches the ship.
 */
using UnityEngine;

public class Portal : MonoBehaviour
{
	public AudioSource sfx;

	void OnTriggerEnter(Collider coll)
	{
		if(coll.tag == "Player")
		{
			print("Player Portal");
			sfx.volume = _GameManager.gm.ost.bgm.volume + 0.1f;
			sfx.Play();
			_GameManager.gm.LaunchShip();
		}
	}
}
