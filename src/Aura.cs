/*
 * Holds an AudioSource for other code; Update does nothing.
 */
using UnityEngine;

public class Aura : MonoBehaviour
{
	public AudioSource sfx;

	void Update ()
	{
	}
}
