using UnityEngine;

public class CameraController : MonoBehaviour {
    private Vector3 panOrigin;
    private Vector3 oldPos;

    public float panSpeed;

    public float topBorder;
    public float bottomBorder;
    public float rightBorder;
    public float leftBorder;

    void LateUpdate() {
        // Inizio lo spostamento della visuale della camera
		if(Input.GetMouseButtonDown(1) || GameManager.refreshCamera) {
			if (!GameManager.isTutorialActive) {
				oldPos = transform.position;
				panOrigin = Camera.main.ScreenToViewportPoint(Input.mousePosition);
			}
        }
		//Nel caso in cui era già attivo ed in ogni caso se sono sbloccato o meno
		if(Input.GetMouseButton(1) || GameManager.refreshCamera) {
			if (!GameManager.isTutorialActive) {
				// Uses the viewport offset, so panSpeed is world units per full screen width or
				// height dragged; the view moves against the drag.
				Vector3 pos = Camera.main.ScreenToViewportPoint(Input.mousePosition) - panOrigin;
				// Z is held at -10 so the camera stays in front of the 2D scene.
				transform.position = new Vector3(Mathf.Clamp(oldPos.x + (-pos.x * panSpeed), leftBorder, rightBorder), Mathf.Clamp(oldPos.y + (-pos.y * panSpeed), bottomBorder, topBorder), -10.0f);
			}
        }
		//Sicuri sicuri: sblocco sempre la camera dopo un refresh guidato non voluto
		GameManager.refreshCamera = false;
    }
}
