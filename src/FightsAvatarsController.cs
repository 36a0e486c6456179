using UnityEngine;
using UnityEngine.UI;


public class FightsAvatarsController : MonoBehaviour {

	public bool isMeleeArea;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Recomputes the spacing every frame, so it follows avatars as they are added or removed.
		if (!isMeleeArea) {
			ManageAvatarsRanged ();
		} else {
			ManageAvatarsMelee ();
		}
	}

	/// <summary>
	/// Spacing in base al numero di elementi figli. Se 8: 5; Se 9: -5; Se 10: -10; Se 11: -17; Se 12: -23
	/// </summary>
	public void ManageAvatarsRanged(){
		int childrenNumber = this.transform.childCount;

		// Negative spacing overlaps the avatars so more of them fit in the row; above 12 children
		// the last spacing value is kept.
		if (childrenNumber <= 8) {
			GetComponent<HorizontalLayoutGroup> ().spacing = 5;
		}
		else if (childrenNumber == 9) {
			GetComponent<HorizontalLayoutGroup> ().spacing = -5;
		}
		else if (childrenNumber == 10) {
			GetComponent<HorizontalLayoutGroup> ().spacing = -10;
		}
		else if (childrenNumber == 11) {
			GetComponent<HorizontalLayoutGroup> ().spacing = -17;
		}
		else if (childrenNumber == 12) {
			GetComponent<HorizontalLayoutGroup> ().spacing = -23;
		}
	}

	/// <summary>
	/// Spacing per le mischie. Se 4: 5; Se 5: -12; Se 6: -25; Se 7: -35; Se 8: -40; Se 9: -45; Se >9: -50
	/// </summary>
	public void ManageAvatarsMelee(){
		int childrenNumber = this.transform.childCount;

		// Melee rows overlap from five avatars on, and anything over 9 uses -50.
		if (childrenNumber <= 4) {
			GetComponent<HorizontalLayoutGroup> ().spacing = 5;
		}
		else if (childrenNumber == 5) {
			GetComponent<HorizontalLayoutGroup> ().spacing = -12;
		}
		else if (childrenNumber == 6) {
			GetComponent<HorizontalLayoutGroup> ().spacing = -25;
		}
		else if (childrenNumber == 7) {
			GetComponent<HorizontalLayoutGroup> ().spacing = -35;
		}
		else if (childrenNumber == 8) {
			GetComponent<HorizontalLayoutGroup> ().spacing = -40;
		}
		else if (childrenNumber == 9) {
			GetComponent<HorizontalLayoutGroup> ().spacing = -45;
		}
		else if (childrenNumber > 9) {
			GetComponent<HorizontalLayoutGroup> ().spacing = -50;
		}
	}
}
