using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

/// <summary>
/// Character card on the map; the character is found by matching its characterMapObj to this
/// GameObject.
/// </summary>
public class CharacterMapController : MonoBehaviour {

	/// <summary>
	/// Immagine del personaggio nel tabellone
	/// </summary>
	public GameObject characterImage;
	/// <summary>
	/// Congelamento
	/// </summary>
	public GameObject maskImageFreeze;
	public GameObject characterImageFreeze;
	/// <summary>
	/// Medikit: attivo se aperto mappa dalle battaglie e se hp < maxhp
	/// </summary>
	public GameObject buttonMedkit;
	/// <summary>
	/// Bottone per avviare il dialogo personale dalla mappa
	/// </summary>
	public GameObject buttonDialogue;
	/// <summary>
	/// Bottone per segnalare il rischio di usare questo personaggio senza un'arma
	/// </summary>
	public GameObject noWeaponAlert;

	// Use this for initialization
	void Start () {
		Character chara = GameManager.characters.Where (x => x.characterMapObj != null && x.characterMapObj.Equals (gameObject)).FirstOrDefault ();
		if (chara != null) {
			//If si armi attive è 0 mostro l'avviso
			noWeaponAlert.SetActive (chara.inventory.Where (x => x.currentSlot == "Weapon1" || x.currentSlot == "Weapon2").Count () == 0);
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Apertura dialogo personale
	/// </summary>
	public void OpenPersonalDialogue(){
		Character chara = GameManager.characters.Where (x => x.characterMapObj != null && x.characterMapObj.Equals (gameObject)).FirstOrDefault ();
		if (chara != null) {
			if(!string.IsNullOrEmpty(chara.personalDialogue)) {
				GameManager.StartDialogue(chara.personalDialogue, (int)DialoguePosition.Full);
			}
		}
		// The tooltip is hidden even when no dialogue starts, so it does not stay over the screen.
		GameManager.mapManager.HideTooltip ();//Per ogni evenienza
	}

	/// <summary>
	/// Apertura inventario personale
	/// </summary>
	public void OpenPersonalInventory(){
		GameManager.actualInventoryMode = (int)InventoryModes.Inventory;
		// Requires a character linked to this card; without one FirstOrDefault returns null and
		// reading id throws.
		GameManager.actualInventoryCharacterId = GameManager.characters.Where (x => x.characterMapObj != null && x.characterMapObj.Equals (gameObject)).FirstOrDefault ().id;
		GameManager.actualScene = "Inventory";
		// LoadScene finishes on the next frame, so the scene is made active once it is loaded.
		SceneManager.LoadScene ("Inventory", LoadSceneMode.Additive);
		GameManager.SetActiveSceneOnLoad ("Inventory");
		GameManager.mapManager.HideTooltip ();//Per ogni evenienza
	}

	/// <summary>
	/// Apertura diario personale
	/// </summary>
	public void OpenDiary(){
		GameManager.actualScene = "Diary";
		SceneManager.LoadScene ("Diary", LoadSceneMode.Additive);
		GameManager.SetActiveSceneOnLoad ("Diary");
		GameManager.mapManager.HideTooltip ();//Per ogni evenienza
	}
		
	/// <summary>
	/// Apertura skills
	/// </summary>
	public void OpenSkills(){
		GameManager.actualScene = "CharacterCreation";
		SceneManager.LoadScene ("CharacterCreation", LoadSceneMode.Additive);
		GameManager.SetActiveSceneOnLoad ("CharacterCreation");
		GameManager.mapManager.HideTooltip ();//Per ogni evenienza
	}

	/// <summary>
	/// Utilizzo del medikit
	/// </summary>
	public void UseMedkit() {
		Character chara = GameManager.characters.Where (x => x.characterMapObj != null && x.characterMapObj.Equals (gameObject)).FirstOrDefault ();
		Item item = GameManager.items.Where (x => x.id == "item_medicines").FirstOrDefault ();
		//Se il personaggio non ha la vita piena e ho una medicina
		if (chara != null && chara.actualHp < chara.hp && item.quantity > 0) {
			chara.actualHp = Mathf.Min (chara.actualHp + GameManager.medicineHealingAmount, chara.hp);
			item.quantity--;
			// These flags ask the map to redraw the character cards and the resource counters.
			GameManager.refreshCharacters = true;
			GameManager.refreshResource = true;
		}
		GameManager.mapManager.HideTooltip (); //Per ogni evenienza
	}

	public void SetTooltip(string tooltipId){
		Character chara = GameManager.characters.Where (x => x.characterMapObj != null && x.characterMapObj.Equals (gameObject)).FirstOrDefault ();
		GameManager.mapManager.SetTooltip (tooltipId, chara);
	}
	public void HideTooltip(){
		GameManager.mapManager.HideTooltip ();
	}
}
