using UnityEngine;

/// <summary>
/// Fades a CanvasGroup in or out over time; canvasActive gives the direction of the fade.
/// </summary>
public class CanvasGroupManager : MonoBehaviour {

	private CanvasGroup canvasGroup;
	public bool canvasActive = false;
	private float timeParameter;
	public float fadeSpeed;
	public float startingAlpha;

	// Use this for initialization
	void Start () {
		canvasGroup = GetComponent<CanvasGroup>();
		// Step size is fixed from the first frame's deltaTime, so the fade speed depends on the
		// frame rate at start.
		timeParameter = Time.deltaTime * fadeSpeed;
		canvasGroup.alpha = startingAlpha;
	}
	
	// In fadeOut/fadeIn after settings SetActive == false
	void Update () {
		//If didn't faded in
		if (canvasActive && canvasGroup.alpha < 1){   //Gaining alpha
			// Alpha may step past 1 or below 0 on the last step; the CanvasGroup keeps the value
			// within range.
			canvasGroup.alpha += timeParameter;
		}
		
		if (!canvasActive && canvasGroup.alpha > 0){   //Losing alpha
			canvasGroup.alpha -= timeParameter;
		}
	}

	//Attiva
	public void CanvasGroupActivator(bool status){
		if (canvasActive != status) {
			canvasActive = status;
			canvasGroup.interactable = status;
		}
	}
	//Attivazione più complessa
	public void CanvasGroupActivator(string canvasInformations){
		// Flag string such as "110": active, interactable, blocksRaycasts; a missing character
		// counts as 0.
		bool active = canvasInformations.Length > 0 ? canvasInformations.Substring(0, 1) == "1" : false;
		bool interactable = canvasInformations.Length > 1 ? canvasInformations.Substring(1, 1) == "1" : false;
		bool blocksRaycasts = canvasInformations.Length > 2 ? canvasInformations.Substring(2, 1) == "1" : false;
		//Se non è già attivato
		if (canvasActive != active) {
			//Attiva la fusione
			canvasActive = active;
			canvasGroup.interactable = interactable;
			canvasGroup.blocksRaycasts = blocksRaycasts;
		}
	}
}
