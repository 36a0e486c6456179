using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PersCameraManager : MonoBehaviour
{
	/// <summary>
	/// Letterboxes to 16:9. A 4:3 screen gives diff 0.25, so the view starts at y 0.125 with height
	/// 0.75.
	/// </summary>
	private const float KEEP_ASPECT = 16f/9;
	private Camera	thisCam;

	void Start ()
	{
		thisCam = GetComponent<Camera>();
		
		float screenRatio = (float)Screen.width / (float)Screen.height;
		float targetRatio = KEEP_ASPECT;
		
		float diff = 1 - screenRatio / targetRatio;

		Rect rect = new Rect(0, diff/2, 1, 1 - diff);
		
		thisCam.rect = rect;
	}
}
