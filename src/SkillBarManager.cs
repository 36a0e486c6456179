using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using System;

/// <summary>
/// Row of five level toggles named Level1 to Level5 for a single skill; actualLevel holds the level
/// currently chosen.
/// </summary>
public class SkillBarManager : MonoBehaviour {

	public String skillId;
	public int actualLevel = 0;
	/// <summary>
	/// Re-entrancy guard: changing toggle.isOn below fires the toggles' own callbacks, which would
	/// call back into this method.
	/// </summary>
	public bool ignoreChange = false;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void LevelSelected(int level){
		LevelSelected (level, false, false, true);
	}

	public void SetTooltip(int level){
		LevelSelected (level, false, true, false);
	}

	/// <summary>
	/// Clicking the level that is already selected steps down by one, so levels can be removed by
	/// clicking them again.
	/// </summary>
	public void LevelSelected(int level, bool permanent, bool tooltip, bool scaleCost){
		if (ignoreChange) {
			return;
		}

		//Tengo conto dell'attuale livello selezionato
		int actualToggle = 0;
		bool avoidGrayForTooltip = false;

		ignoreChange = true;
		//Se non sto facendo il tooltip
		if (!tooltip) {
			//Viene attivato lo slot se il livello attuale è quello passato e gli altri no o viceversa
			//Viene disattivato il bottone se l'attuale non è quello passato, ovvero ho selezionato qualcosa di pagato
			for(int i = 1; i <= 5; i++){
				string levelName = String.Format("Level{0}", i);
				Toggle levelToggle = gameObject.GetComponentsInChildren<Toggle>().Where(x => x.name == levelName).FirstOrDefault();
				if (levelToggle != null) {
					//Livelli inferiori attivi; quello passato attivo se diverso dall'attuale o se permanente
					levelToggle.isOn = i < level || (i == level && actualLevel != level) || (i == level && permanent);
					if(levelToggle.isOn && permanent) {
						// Permanent levels are locked so they cannot be deselected later.
						levelToggle.interactable = false;
					}
				}
			}
		}

		else {
			Skill characterSkill = GameManager.skills.Where (s => s.id == skillId).FirstOrDefault ();
			// In tooltip mode the cost is compared against the skill's saved level rather than the
			// bar's pending selection.
			actualToggle = characterSkill.skillLevel;

			string levelName = String.Format("Level{0}", level);
			// A level that is no longer interactable has already been bought, so the tooltip is
			// not greyed out.
			avoidGrayForTooltip = !gameObject.GetComponentsInChildren<Toggle>().Where(x => x.name == levelName).FirstOrDefault().interactable;
		}

		if (level == actualLevel && !permanent) {
			level--;
		}
		GameManager.characterCreationManager.TestAvailablePoints (skillId, tooltip ? actualToggle : actualLevel, level, tooltip, avoidGrayForTooltip, scaleCost);
		//Se non sono nel tooltip cambio il valore attuale o altrimenti continuo
		if (!tooltip) {
			actualLevel = level;
		}

		ignoreChange = false;
	}

	public void HideTooltip(){
		GameManager.characterCreationManager.HideTooltip ();
	}
}
