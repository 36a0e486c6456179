using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PersCameraManager : MonoBehaviour
{
	/// <summary>
	/// Letterboxes to 16:9. A 4:3 screen gives diff 0.25, so the view starts at y 0.125 with height
	/// 0.75. A wider screen is pillarboxed instead: 32:9 gives x 0.25 with width 0.5.
	/// </summary>
	private const float KEEP_ASPECT = 16f/9;
	private Camera	thisCam;

	void Start ()
	{
		thisCam = GetComponent<Camera>();
		
		float screenRatio = (float)Screen.width / (float)Screen.height;
		float targetRatio = KEEP_ASPECT;
		
		float diff = 1 - screenRatio / targetRatio;

		Rect rect = diff < 0 ? new Rect((1 - targetRatio / screenRatio) / 2, 0, targetRatio / screenRatio, 1) : new Rect(0, diff/2, 1, 1 - diff);
		
		thisCam.rect = rect;
	}
}
