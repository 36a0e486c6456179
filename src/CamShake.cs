using UnityEngine;

/// <summary>
/// Jitters this transform around the position it had when enabled, for shakeDuration seconds.
/// </summary>
public class CamShake : MonoBehaviour
{
    //How long the object should shake for.
    public float shakeDuration;

    //Amplitude of the shake. A larger value shakes the camera harder.
    public float shakeAmount = 0.7f;
    /// <summary>
    /// Scales how fast shakeDuration runs down; 2 ends the shake in half the time.
    /// </summary>
    public float decreaseFactor = 1.0f;
		private Transform camTransform;
		private Vector3 originalPos;

    void Awake()
		{
        if (camTransform == null)
				{
            camTransform = GetComponent(typeof(Transform)) as Transform;
        }
    }

    void OnEnable()
		{
        // Captured once per enable, so later moves made while enabled are overwritten by the
        // shake.
        originalPos = camTransform.localPosition;
    }

    void Update()
		{
        if (shakeDuration > 0)
				{
            camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
            shakeDuration -= Time.deltaTime * decreaseFactor;
        }
				else
				{
            // Clamped so a negative leftover cannot delay the next shake.
            shakeDuration = 0f;
            camTransform.localPosition = originalPos;
        }
    }
}
