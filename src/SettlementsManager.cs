/*
 * Shows the panel for the place selected on the map and handles its dialogues and tooltips. At
 * Start the camera is synced with the main one and one canvas is activated, chosen by
 * GameManager.mapManager.actualPlace.id. Closing makes MainGame active again, then unloads
 * SettlementsPanels. Tooltips follow a delayed pattern: SetTooltip creates the instance, Update
 * counts down the returned delay and then calls ShowTooltip each frame, and HideTooltip stops the
 * countdown and destroys the instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SettlementsManager : MonoBehaviour {

	/// <summary>
	/// Mondo di gioco in pausa
	/// </summary>
	public GameObject localCamera;

	/// <summary>
	/// Pannelli dei territori
	/// </summary>
	[Header("Panels")]
	public GameObject windTowerCanvas;
	public GameObject junkyardCanvas;
	public GameObject gardenCanvas;
	public GameObject ammoNationCanvas;
	public GameObject morganCanvas;
	public GameObject edenCanvas;
	public GameObject templeCanvas;
	public GameObject peopleCanvas;

	/// <summary>
	/// Settaggio del tooltip
	/// </summary>
	[Header("Tooltip")]
	public GameObject tooltipPrefab;
	public GameObject tooltipParent;
	private bool timingShowTooltip;
	private float timerTooltip;
	private GameObject actualTooltip;

	void Awake () {
		
	}

	// Use this for initialization
	void Start () {
		// Copying the main camera's position keeps the paused world in the same view behind the
		// panel.
		localCamera.transform.position = Camera.main.transform.position;

		MapPlace actualPlace = GameManager.mapManager.actualPlace;

		//Pannello aperto
		switch (actualPlace.id) {
			// An id with no matching case opens no panel.
			case "place_wind":
			windTowerCanvas.SetActive (true);
			break;
			case "place_junkyard":
			junkyardCanvas.SetActive (true);
			break;
			case "place_garden":
			gardenCanvas.SetActive(true);
			break;
			case "place_ammo_nation":
			ammoNationCanvas.SetActive(true);
			break;
			case "place_morgan":
			morganCanvas.SetActive(true);
			break;
			case "place_eden":
			edenCanvas.SetActive(true);
			break;
			case "place_temple":
			templeCanvas.SetActive(true);
			break;
			case "place_robert":
			peopleCanvas.SetActive(true);
			break;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (timingShowTooltip) {
			if (timerTooltip>0) {
				timerTooltip -= Time.deltaTime;
			} else {
				ShowTooltip ();
			}
		}
	}

	/// <summary>
	/// Apre un dialogo dalla mappa
	/// </summary>
	public void StartDialogue(string dialogueId){
		// A null or empty id starts no dialogue.
		if (!string.IsNullOrEmpty (dialogueId)) {
			GameManager.StartDialogue(dialogueId, (int)DialoguePosition.Full);
		}
	}

	/// <summary>
	/// Chiude la scena
	/// </summary>
	public void CloseScene(){
		GameManager.actualScene = "MainGame";
		// MainGame becomes active first, so the active scene is set before SettlementsPanels is
		// unloaded asynchronously.
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
		SceneManager.UnloadSceneAsync ("SettlementsPanels");
	}

	public void SetTooltip(string tooltipId){
		GameObject newTooltip = Instantiate (tooltipPrefab, tooltipParent.transform);
		newTooltip.SetActive (true);
		newTooltip.transform.localScale = new Vector3 (1, 1, 1);
		newTooltip.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;
		// The delay returned by CreateTooltip sets how long Update waits before showing the
		// tooltip.
		float timerShow = newTooltip.GetComponent<TooltipController> ().CreateTooltip (tooltipId);
		newTooltip.GetComponent<TooltipController> ().Update ();

		actualTooltip = newTooltip;
		timerTooltip = timerShow;
		timingShowTooltip = true;
	}
	public void ShowTooltip(){
		if(actualTooltip != null) {
			actualTooltip.GetComponent<TooltipController>().Update();
			actualTooltip.GetComponent<CanvasGroup>().alpha = 1;
		}
	}
	public void HideTooltip(){
		if(actualTooltip != null) {
			// Clearing the flag stops further ShowTooltip calls, and after the instance is
			// destroyed another hide does nothing.
			timingShowTooltip = false;
			Destroy(actualTooltip);
			actualTooltip = null;
		}
	}
}
