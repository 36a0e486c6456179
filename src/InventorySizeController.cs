/*
 * Shows inventory usage as occupied over total slots. When the free slots cannot hold every item
 * waiting in the loot panel, it shows an alert icon and tints the parent image red.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventorySizeController : MonoBehaviour {

    // Public
    public GameObject lootPanel;
    public GameObject alertImage;

    // Use this for initialization
    void Start () {
        UpdateInventorySlotsCount();
    }

    // Update is called once per frame
    void Update () {
	}

    public void UpdateInventorySlotsCount()
    {
        gameObject.GetComponent<Text>().text = GameManager.inventoryOccupiedSlots.ToString() + "/" + GameManager.startingInventorySlots.ToString();

        // Free slots are total minus occupied: with 10 slots, 7 used and 4 loot entries, 3 < 4
        // turns the alert on.
        if (GameManager.startingInventorySlots - GameManager.inventoryOccupiedSlots < lootPanel.transform.childCount)
        {
            alertImage.SetActive(true);

            RawImage parentImage = GetComponentInParent<RawImage>();
            parentImage.color = new Color(0.9f, 0.1f, 0.1f);
        } else
        {
            alertImage.SetActive(false);

            RawImage parentImage = GetComponentInParent<RawImage>();
            parentImage.color = new Color(1f, 1f, 1f);
        }

    }
}
