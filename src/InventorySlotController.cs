/*
 * Drives one inventory slot by showing the held item's quantity and chance marker, picking a
 * background from the slot state, and routing tooltips to the inventory manager. StartDrag clones
 * the slot's item view onto the inventory canvas and hides the original. Update then moves the
 * clone with the cursor until StopDrag asks the inventory manager whether the drop is accepted.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventorySlotController : MonoBehaviour {

    // Public
    public Texture slotImageBase;
    public Texture slotImageCrafting;
    public Texture slotImagePurchased;
    public Texture slotImageDenied;

    public GameObject inventoryCanvas;

    public int inventoryPanel;

    public GameObject objCounter;

    public GameObject chanceStar;

    // Private
    private bool drag;
    /// <summary>
    /// The hidden original item view and its dragged copy, kept so StopDrag can restore or discard
    /// them.
    /// </summary>
    private GameObject itemInSlot;
    private GameObject itemClone;
    private Item _containedObj;
    private int _slotState;

    public Item containedObj
    {
        get { return _containedObj; }
        set
        {
            _containedObj = value;
            // A null item is stored, but the counter and star keep whatever the previous item set.
            if (value != null)
            {
                objCounter.GetComponentInChildren<Text>(true).text = value.quantity.ToString();
                // The counter appears only for stacks larger than one.
                objCounter.SetActive(value.quantity > 1);

                chanceStar.SetActive(value.chanceItem);
            }
        }
    }
    public CraftingCombination craftingCombination { get; set; }

    public int slotState
    {
        set {
            // The raw value is stored even when no case matches, so the getter returns it
            // unchanged.
            _slotState = value;

            // Lock and WalletSlot share the denied image; Available and any unlisted value fall
            // back to the base image.
            switch (value)
            {
                case (int)SlotStates.Active:
                    gameObject.GetComponent<RawImage>().texture = slotImageCrafting;
                    break;
                case (int)SlotStates.TradeSlot:
                    gameObject.GetComponent<RawImage>().texture = slotImagePurchased;
                    break;
                case (int)SlotStates.Lock:
                case (int)SlotStates.WalletSlot:
                    gameObject.GetComponent<RawImage>().texture = slotImageDenied;
                    break;
                case (int)SlotStates.Available:
                default:
                    gameObject.GetComponent<RawImage>().texture = slotImageBase;
                    break;
            }
        }
        get { return _slotState; }
    }

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	    if (drag)
        {
            DragMe();
        }		
	}

    public void StartDrag()
    {
        // These checks read the item's slotState, not this slot's. Drag is refused for Lock, for
        // TradeSlot outside the trading view, for the recipes panel, and for Active stacks of one
        // or fewer.
        if (containedObj.slotState == (int)SlotStates.Lock)
        {
            return;
        }

        if (containedObj.slotState == (int)SlotStates.TradeSlot && GameManager.inventoryManager.actualView != (int)InventoryModes.Trading)
        {
            return;
        }

        if (inventoryPanel == (int)InventoryPanels.Crafting)
        {
            return;
        }

        if (containedObj.slotState == (int)SlotStates.Active && containedObj.quantity <= 1)
        {
            return;
        }

        // Without an ItemController child nothing is cloned and drag stays false, so StopDrag does
        // nothing.
        if (gameObject.GetComponentInChildren<ItemController>() != null)
        {
            itemInSlot = gameObject.GetComponentInChildren<ItemController>().gameObject;
            // The original is hidden rather than removed, so a refused drop can show it again.
            itemClone = Instantiate(itemInSlot, inventoryCanvas.transform);
            itemInSlot.SetActive(false);

            ItemController itemInSlotController = itemInSlot.GetComponent<ItemController>();
            ItemController itemCloneController = itemClone.GetComponentInChildren<ItemController>(true);
            // The clone's controller is given the original's item, so the clone carries the same
            // item.
            itemCloneController.item = itemInSlotController.item;

            drag = true;
        }
    }

    public void StopDrag()
    {
        if (drag)
        {
            // On acceptance only RefreshInventory is called here; on refusal the original is shown
            // again and the clone destroyed.
            if (GameManager.inventoryManager.CanDropEquip(this, itemClone, false))
            {
                GameManager.inventoryManager.RefreshInventory();
            } else
            {
                itemInSlot.SetActive(true);
                Destroy(itemClone);
            }

            // Cleared in both outcomes so Update stops moving the clone.
            drag = false;
        }

    }

    void DragMe()
    {

        // Keeping the clone's current depth from the camera means converting the mouse position
        // back to world space moves it only across the screen plane.
        float screenZ = Camera.main.WorldToScreenPoint(itemClone.gameObject.transform.position).z;
        Vector3 cursorPoint = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenZ));
        itemClone.transform.position = new Vector3(cursorPoint.x, cursorPoint.y, cursorPoint.z);

        GameObject trashCanBorder = GameManager.inventoryManager.trashCan.transform.Find("DiscardBorder").gameObject;
        // The discard border lights up while the clone is less than one unit from the trash can,
        // measured in x and y only.
        trashCanBorder.SetActive(Vector3.Distance(new Vector3(GameManager.inventoryManager.trashCan.transform.position.x, GameManager.inventoryManager.trashCan.transform.position.y, 0f), new Vector3(itemClone.transform.position.x, itemClone.transform.position.y, 0f)) < 1);
    }

    public void SetTooltip()
    {

        string textId = string.Empty;

        // Loot panels pick a resourceable or plain loot tooltip from the item's category, and any
        // unlisted panel uses the generic item tooltip.
        switch (inventoryPanel)
        {
            case (int)InventoryModes.Hunting:
            case (int)InventoryModes.Scavenging:
            case (int)InventoryModes.FightEnd:
                if (containedObj.category == "Resourceable")
                {
                    textId = "tooltip_inventoryItemLootResourceable";
                }
                else {
                    textId = "tooltip_inventoryItemLoot";
                }
                break;
            case (int)InventoryPanels.Crafting:
                // In the recipes panel, Lock and Available count as not craftable and every other
                // state as craftable.
                if (this.slotState == (int)SlotStates.Lock || this.slotState == (int)SlotStates.Available)
                {
                    textId = "tooltip_inventoryItemNotCraftable";
                } else
                {
                    textId = "tooltip_inventoryItemCraftable";
                }
                break;
            default:
                textId = "tooltip_inventoryItem";
                break;
        }

        GameManager.inventoryManager.SetTooltip(textId, containedObj, inventoryPanel, craftingCombination);

    }

    public void HideTooltip()
    {
        GameManager.inventoryManager.HideTooltip();
    }
}
