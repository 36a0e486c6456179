using UnityEngine;

public class EffectController : MonoBehaviour {
	
	public PlayCardEffect effect;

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
		// Shows the fight tooltip for the card effect this object represents.
		GameManager.fightsManager.SetTooltip (tooltipId, effect);
	}

	public void HideTooltip() {
		GameManager.fightsManager.HideTooltip ();
	}
}
