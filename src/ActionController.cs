/*
 * Gives one action's UI element its click and tooltip behaviour by forwarding both to whichever
 * manager's scene is loaded, checking "Fights" before "Inventory". If neither scene is loaded,
 * tooltip calls do nothing. The haveTooltip flag records that a tooltip was requested, so
 * destroying the object still hides it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class ActionController : MonoBehaviour {

	public Action action;
	public Boolean selected;
	private bool haveTooltip;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnDestroy(){
		if (haveTooltip) {
			HideTooltip ();
		}
	}

	public void ClickAction(){
		// The tooltip is hidden before the action is selected, so it does not outlive the click.
		HideTooltip ();
		GameManager.fightsManager.SelectAction (gameObject, selected);
	}

	public void SetTooltip(string tooltipId){
		// With no action assigned, nothing is shown and haveTooltip keeps its value.
		if (action != null) {
			SetTooltip (tooltipId, action);
		}
	}

	public void SetTooltip(string tooltipId, Action action){
		haveTooltip = true;
		if (SceneManager.GetSceneByName ("Fights").isLoaded) {
			GameManager.fightsManager.SetTooltip (tooltipId, action);
		} else if (SceneManager.GetSceneByName ("Inventory").isLoaded) {
			GameManager.inventoryManager.SetTooltip (tooltipId, action);
		}
	}

	public void HideTooltip(){
		haveTooltip = false;
		if (SceneManager.GetSceneByName ("Fights").isLoaded) {
			GameManager.fightsManager.HideTooltip ();
		} else if (SceneManager.GetSceneByName ("Inventory").isLoaded) {
			GameManager.inventoryManager.HideTooltip ();
		}
	}
}
