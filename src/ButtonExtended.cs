/*
 * Extends a UI button so that hovering an inventory slot or item shows a tooltip, leaving hides
 * it, and clicks act on the inventory through GameManager.inventoryManager. A right click empties
 * an equipment or crafting slot, or hands a clone of an inventory slot's item to the inventory
 * manager to place. Any other button on a recipe slot can fill both crafting slots with that
 * recipe's ingredients. Each handler ends by calling the base button handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

public class ButtonExtended : Button, IPointerClickHandler {
    public override void OnPointerEnter(PointerEventData eventData) {
        // On mouse over => focus

        var isc = gameObject.GetComponent<InventorySlotController>();
        // A slot controller on the same object takes precedence and builds its own tooltip; the
        // item controller is only consulted when there is no slot controller.
        if (isc != null)
        {
            isc.SetTooltip();
        } else
        {
            var ic = gameObject.GetComponent<ItemController>();
            if (ic != null)
            {
                string tooltipId = string.Empty;
                // The slot name picks the tooltip definition; any slot other than the crafting
                // result, the two crafting inputs and armor falls to the occupied-weapon tooltip.
                switch (ic.actualSlot)
                {
                    case "CraftingResult":
                        tooltipId = "tooltip_inventoryCraftingResult";
                        break;
                    case "Crafting1":
                    case "Crafting2":
                        tooltipId = "tooltip_inventoryCraftComponentOccupied";
                        break;
                    case "Armor":
                        tooltipId = "tooltip_inventoryEquipArmorOccupied";
                        break;
                    default:
                        tooltipId = "tooltip_inventoryEquipWeaponOccupied";
                        break;
                }

                ic.SetTooltip(tooltipId, ic.item);
            }
        }

        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData) {
        // On mouse exit => focus off

        GameManager.inventoryManager.HideTooltip();
        base.OnPointerExit(eventData);
    }

    public override void OnPointerClick(PointerEventData eventData) {

        var inventory = GameManager.inventoryManager;

        inventory.HideTooltip();

        // Only a right click removes or moves items; left and middle clicks go to the recipe
        // branch below.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            if (gameObject.name == "EquipImage")
            {
                var ic = gameObject.GetComponent<ItemController>();
                if (ic != null)
                {
                    inventory.RemoveEquip(ic.actualSlot);
                    inventory.RefreshInventory();
                }
            } else if (gameObject.name == "CraftingImage") {
                var ic = gameObject.GetComponent<ItemController>();
                if (ic != null)
                {
                    inventory.RemoveEquip(ic.actualSlot);
                    inventory.RefreshInventory();
                    inventory.ShowCraftingResult();
                }
            } else {
                var isc = gameObject.GetComponent<InventorySlotController>();
                if (isc != null)
                {
                    GameObject source = gameObject.GetComponentInChildren<ItemController>().gameObject;
                    // The item is cloned onto the inventory canvas and the original is hidden, so
                    // that if the drop is refused the original can be shown again and the clone
                    // destroyed, leaving the slot as it was.
                    GameObject targetCopy = GameObject.Instantiate(source, GameManager.inventoryManager.inventoryCanvas.transform);
                    
                    source.SetActive(false);
                    
                    var ic = source.GetComponent<ItemController>();
                    // Passing true also finds the controller on an inactive object.
                    var targetCopyIc = targetCopy.GetComponentInChildren<ItemController>(true);
                    
                    targetCopyIc.item = ic.item;
                    
                    if (inventory.CanDropEquip(isc, targetCopy, true)) {
                        inventory.RefreshInventory();
                        
                    } else {
                        source.SetActive(true);
                        GameObject.Destroy(targetCopy);
                    }
                }                
            }
        } else if (gameObject.name == "recipeSlot") {
            var isc = gameObject.GetComponent<InventorySlotController>();

            if (isc != null && (isc.slotState == InventorySlotState.Recipe)) {
                // Each ingredient is the first item with the matching id and a positive quantity,
                // so the combination must list at least two ids. If the player holds none of the
                // second ingredient, second is null and neither crafting slot is filled.
                var first = GameManager.items.Where(i => (i.id == isc.craftingCombination.Items[0]) && i.quantity > 0).FirstOrDefault();
                var second = GameManager.items.Where(i => (i.id == isc.craftingCombination.Items[1]) && i.quantity > 0).FirstOrDefault();

                if ((first != null) && (second != null))
                {
                    GameManager.inventoryManager.slotCrafting1Full = GameManager.inventoryManager.DrawItemInSlot(first, GameManager.inventoryManager.slotCrafting1);
                    GameManager.inventoryManager.slotCrafting2Full = GameManager.inventoryManager.DrawItemInSlot(second, GameManager.inventoryManager.slotCrafting2);
                    GameManager.inventoryManager.ShowCraftingResult();
                }
            }
        }

        base.OnPointerClick(eventData);
    }
}
