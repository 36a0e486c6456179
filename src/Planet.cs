/*
 * Shake jolts the planet with DOTween for the given duration, using the strength, vibrato and
 * randomness fields.
 */
using UnityEngine;
using DG.Tweening;

public class Planet : MonoBehaviour
{

	public float shakeStrength = 1f;
	public float shakeRandomness = 90f;
	public int shakeVib = 10;

	public void Shake(float duration)
	{
		transform.DOShakePosition(duration, shakeStrength, shakeVib, shakeRandomness, false, false);
	}
}
