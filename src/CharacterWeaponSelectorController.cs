using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class CharacterWeaponSelectorController : MonoBehaviour {

	public Character character;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Tooltip per chi usa questa carta
	/// </summary>
	public void SetTooltip(string tooltipId) {
		// Shows the fight tooltip for the character tied to this weapon selector.
		GameManager.fightsManager.SetTooltip (tooltipId, character);
	}

	public void HideTooltip() {
		GameManager.fightsManager.HideTooltip ();
	}
}
