/*
 * Links an item view to its item and owning character and lets it set the character's default
 * weapon. It also forwards tooltip requests to whichever of the Fights or Inventory scenes is
 * loaded.
 */
using UnityEngine;

public class ItemController : MonoBehaviour {

    public Item item;
    public Character character;
    public string actualSlot;

	void Start () {
    }

	void Update () {
    }

    public void SelectWeapon(int slotNumber)
    {
        character.defaultWeapon = slotNumber;
    }

    public void SetTooltip(string tooltipId)
    {
        // Without an item, no tooltip is requested.
        if (item != null)
        {
            SetTooltip(tooltipId, item);
        }
    }

    public void SetTooltip(string tooltipId, Item item)
    {
        // Fights is checked first, so it wins when both scenes are loaded; with neither loaded,
        // nothing happens.
        if (UnityEngine.SceneManagement.SceneManager.GetSceneByName("Fights").isLoaded)
        {
            GameManager.fightsManager.SetTooltip(tooltipId, item);
        }
        else if (UnityEngine.SceneManagement.SceneManager.GetSceneByName("Inventory").isLoaded)
        {
            GameManager.inventoryManager.SetTooltip(tooltipId, item, 11, null);
        }
    }

    public void HideTooltip()
    {
        if (UnityEngine.SceneManagement.SceneManager.GetSceneByName("Fights").isLoaded)
        {
            GameManager.fightsManager.HideTooltip();
        }
        else if (UnityEngine.SceneManagement.SceneManager.GetSceneByName("Inventory").isLoaded)
        {
            GameManager.inventoryManager.HideTooltip();
        }
    }
}
