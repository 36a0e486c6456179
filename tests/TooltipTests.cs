/*
 * Checks the tooltip each kind of hoverable thing builds: a map character, an inventory item, a
 * crafting recipe, a fight action and a fight effect. Each tooltip is opened through its
 * SetTooltip or pointer-enter path. The newest TooltipController under the owning manager's
 * tooltipParent is then read, and the asserts compare its title, text and containers with
 * localized strings and counts.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class TooltipTests : GameTest
{
    /// <summary>
    /// Takes the last controller under the parent, then checks that it starts transparent and is
    /// fully visible 40 frames later.
    /// </summary>
    private static TooltipController Shown(GameObject parent)
    {
        TooltipController tc = parent.GetComponentsInChildren<TooltipController>().Last();
        Assert.Equal(0f, tc.GetComponent<CanvasGroup>().alpha);
        Host.Frames(40);
        Assert.Equal(1f, tc.GetComponent<CanvasGroup>().alpha);
        return tc;
    }

    private static string Text(GameObject row) { return row.GetComponent<Text>().text; }

    [Fact]
    public void EachKindFillsItsTextsThenShowsAndHides()
    {
        NewGame();
        GameManager.AddItemToInventory("item_recipeBandage", 1);
        GameManager.AddItemToInventory("item_cloth", 2);

        // A character card: its name, and its other actions for the character type.
        Character jerome = GameManager.characters.Single(c => c.id == "Jerome");
        jerome.characterMapObj.GetComponent<CharacterMapController>().SetTooltip("tooltip_character");
        TooltipController tc = Shown(GameManager.mapManager.tooltipParent);
        Assert.Equal(GameManager.GetLocalizedString("string_characters_jerome"), Text(tc.tooltipTitle));
        // The actions container holds exactly one icon for Jerome.
        Assert.Single(tc.actionsContainer.GetComponentsInChildren<RawImage>());
        jerome.characterMapObj.GetComponent<CharacterMapController>().HideTooltip();
        Host.Frame();
        // Hiding removes the tooltip object after a frame; it does not just make it invisible.
        Assert.Null(GameManager.mapManager.tooltipParent.GetComponentInChildren<TooltipController>());

        // An inventory item on hover: cost, health bonus, description, actions; a recipe lists its ingredients.
        OnScene("Inventory", FillInventory);
        GameManager.tutorialInventory = GameManager.tutorialCrafting = false;
        Host.Press(KeyCode.I);
        Host.Frames(2);
        // The crafting panel is switched on so that the recipe grid can be read below.
        GameManager.inventoryManager.craftingPanelButton.GetComponent<Toggle>().isOn = true;
        InventorySlotController cloth = GameManager.inventoryManager.inventoryContentGrid.GetComponentsInChildren<InventorySlotController>().Single(s => s.containedObj.id == "item_cloth");
        // For an inventory item, the tooltip is opened by ButtonExtended's pointer-enter; cloth
        // shows a cost of 1 and no health icon.
        cloth.GetComponent<ButtonExtended>().OnPointerEnter(new PointerEventData());
        tc = Shown(GameManager.inventoryManager.tooltipParent);
        Assert.Equal("1", Text(tc.textCost));
        Assert.Equal(GameManager.GetLocalizedString("string_item_cloth_desc"), Text(tc.tooltipText));
        Assert.False(tc.iconHealth.activeSelf);
        cloth.GetComponent<ButtonExtended>().OnPointerExit(new PointerEventData());
        InventorySlotController recipe = GameManager.inventoryManager.recipesContentGrid.GetComponentsInChildren<InventorySlotController>().First();
        // The recipe tooltip is read straight away, without Shown; its text includes the cloth
        // description, and it lists two needed items.
        recipe.SetTooltip();
        tc = GameManager.inventoryManager.tooltipParent.GetComponentsInChildren<TooltipController>().Last();
        Assert.Contains(GameManager.GetLocalizedString("string_item_cloth_desc"), Text(tc.tooltipText));
        Assert.Equal(2, tc.itemNeededContainer.transform.childCount);
        recipe.HideTooltip();
        GameManager.inventoryManager.CloseScene(true);

        // A fight's action card and a card effect.
        Character player = GameManager.characters.Single(c => c.isPlayer);
        GameManager.AddItemToInventory("item_knife", 1);
        GameManager.EquipItem(player, GameManager.items.Single(i => i.id == "item_knife"), "Weapon1");
        OnScene("Fights", FillFights);
        GameManager.tutorialFights = false;
        // StartFight on GameManager loads Fights with the tutorial off; the manager's own
        // StartFight runs a frame later, and the action area is read after it.
        GameManager.StartFight("enemy_wolves", false);
        Host.Frame();
        GameManager.fightsManager.StartFight();
        ActionController slash = GameManager.fightsManager.availableActionsArea.GetComponentsInChildren<ActionController>().First(a => a.action.actionName == "Slash");
        slash.SetTooltip("tooltip_action");
        tc = Shown(GameManager.fightsManager.tooltipParent);
        Assert.Equal(GameManager.GetLocalizedString("string_action_slash"), Text(tc.tooltipTitle));
        slash.HideTooltip();
        // Playing Slash and activating the card puts an effect on the enemies, and that effect's
        // tooltip text is checked.
        slash.ClickAction();
        GameManager.fightsManager.ActivateCard();
        EffectController bleed = GameManager.fightsManager.enemiesEffectsContainer.GetComponentInChildren<EffectController>();
        bleed.SetTooltip("tooltip_effect");
        tc = Shown(GameManager.fightsManager.tooltipParent);
        Assert.Equal("Bleeding +2 for 2 turns", Text(tc.tooltipText));
        bleed.HideTooltip();
    }
}
