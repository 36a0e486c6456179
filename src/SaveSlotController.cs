/*
 * Sets up one save slot's buttons and routes clicks to save, load or delete, depending on
 * GameManager.saving.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveSlotController : MonoBehaviour {
    
    public bool autosaveSlot;
    public int slotNumber;
    public GameObject buttonLoadSave;
    public GameObject buttonDelete;
    public GameObject labelName;
    public GameObject labelDate;

    void Start () {
        // slotNumber is 1-based, so slot 1 reads slots[0]. Delete shows only for filled slots that
        // are not the autosave.
        buttonDelete.SetActive(!autosaveSlot && GameManager.slots[slotNumber - 1]);
        // Hidden only when saving into the autosave slot; loading from it stays allowed.
        buttonLoadSave.SetActive(!(GameManager.saving && autosaveSlot));
        buttonLoadSave.GetComponentInChildren<Text>(true).text = GameManager.GetLocalizedString(GameManager.saving ? "string_saveGameButton" : "string_loadGameButton");
    }
	
	void Update () {
		
	}

    public void OnClick()
    {
        if (GameManager.saving)
        {
            GameManager.SaveSlot(slotNumber, false, false);
        } else
        {
            GameManager.LoadSlot(slotNumber, false);
        }
    }

    public void OnDelete()
    {
        GameManager.DeleteSlot(slotNumber, false);
    }
}
