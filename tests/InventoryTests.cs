using System.Linq;
using PixelCrushers.DialogueSystem;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class InventoryTests : GameTest
{
    private static InventoryManager Inv { get { return GameManager.inventoryManager; } }

    private static int Qty(string id) { return GameManager.GetItemQuantity(id); }

    /// <summary>The slot showing the item, once the frame has removed the slots of the last rebuild.</summary>
    private static InventorySlotController Slot(GameObject grid, string id)
    {
        Host.Frame();
        return grid.GetComponentsInChildren<InventorySlotController>().First(s => s.containedObj.id == id);
    }

    private static void RightClick(Component target)
    {
        target.GetComponent<ButtonExtended>().OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Right });
    }

    private static void LeftClick(Component target)
    {
        target.GetComponent<ButtonExtended>().OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
    }

    private static ItemController Equipped(GameObject slot) { return slot.GetComponentInChildren<ItemController>(true); }

    /// <summary>Drags the slot's item through the scroll list onto a world position and drops it.</summary>
    private static void Drag(InventorySlotController slot, Vector3 world)
    {
        ScrollRectEx scroll = Inv.inventoryGrid.GetComponent<ScrollRectEx>() ?? Inv.inventoryGrid.AddComponent<ScrollRectEx>();
        PointerEventData data = new PointerEventData { selectedObject = slot.gameObject };
        scroll.OnBeginDrag(data);
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        Host.MouseAt(screen);
        Host.Frame();
        scroll.OnEndDrag(data);
    }

    private static void OpenInventory(int view)
    {
        OnScene("Inventory", FillInventory);
        GameManager.tutorialInventory = GameManager.tutorialCrafting = GameManager.tutorialTrading = false;
        Host.Press(KeyCode.I);
        Host.Frames(2);
        Inv.ChangeView(view);
    }

    [Fact]
    public void EquipmentEquipsUnequipsTrashesAndBrowses()
    {
        NewGame();
        foreach (string id in new[] { "item_knife", "item_bow", "item_pistol", "item_cloth", "item_cloth" }) GameManager.AddItemToInventory(id, 1);
        DialogueManager.AddConversation("EN/Tutorial/Inventory");
        OnScene("Inventory", FillInventory);
        Host.Press(KeyCode.I);
        Host.Frames(2);
        Inv.ChangeView(0);
        Assert.Equal("Tutorial/Inventory", GameManager.actualDialogue);
        SceneManager.UnloadSceneAsync("Dialogue");
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("Inventory"));
        GameManager.actualScene = "Inventory";

        Character player = GameManager.characters.Single(c => c.isPlayer);
        Assert.Equal("You", Inv.characterName.GetComponent<Text>().text);
        Assert.Equal("item_leatherJacket", Equipped(Inv.slotArmor).item.id);
        Assert.Equal(1, Inv.armorActionsSlots.GetComponentsInChildren<ActionController>().Count(a => a.action != null));
        Assert.Equal(string.Format("{0}/{1}", GameManager.inventoryOccupiedSlots, GameManager.startingInventorySlots), Inv.slotsNumber.GetComponent<Text>().text);
        Assert.Equal(Color.white, Inv.slotsNumber.GetComponent<Text>().color);

        RightClick(Slot(Inv.inventoryContentGrid, "item_knife"));
        RightClick(Slot(Inv.inventoryContentGrid, "item_pistol"));
        Assert.Equal("item_knife", player.inventory.Single(i => i.currentSlot == "Weapon1").id);
        Assert.Equal("item_pistol", player.inventory.Single(i => i.currentSlot == "Weapon2").id);
        Assert.Equal(0, Qty("item_knife"));
        RightClick(Slot(Inv.inventoryContentGrid, "item_bow"));
        Assert.Equal("item_bow", player.inventory.Single(i => i.currentSlot == "Weapon1").id);
        Assert.Equal(1, Qty("item_knife"));
        Host.Frame();
        Assert.Equal(2, Inv.firstWeaponActionsSlots.GetComponentsInChildren<ActionController>().Count(a => a.action != null));

        RightClick(Equipped(Inv.slotWeapon2));
        Assert.DoesNotContain(player.inventory, i => i.currentSlot == "Weapon2");
        Assert.Equal(1, Qty("item_pistol"));

        // Dragging onto a slot equips; onto the trash can throws one away.
        Drag(Slot(Inv.inventoryContentGrid, "item_pistol"), Inv.slotWeapon2.transform.position);
        Assert.Equal("item_pistol", player.inventory.Single(i => i.currentSlot == "Weapon2").id);
        Drag(Slot(Inv.inventoryContentGrid, "item_cloth"), Inv.trashCan.transform.position);
        Assert.Equal(1, Qty("item_cloth"));
        Drag(Slot(Inv.inventoryContentGrid, "item_cloth"), new Vector3(30f, 30f, 0f));
        Assert.Equal(1, Qty("item_cloth"));

        // Present characters in order, player first; each can equip only what it can use.
        Inv.CharacterNext();
        Assert.Equal("Jerome", Inv.actualCharacter.id);
        RightClick(Slot(Inv.inventoryContentGrid, "item_knife"));
        Assert.Equal(0, Qty("item_knife"));
        Assert.Equal("item_knife", Inv.actualCharacter.inventory.Single(i => i.currentSlot == "Weapon1").id);
        GameManager.AddItemToInventory("item_bow", 1);
        Inv.RefreshInventory();
        RightClick(Slot(Inv.inventoryContentGrid, "item_bow"));
        Assert.Equal(1, Qty("item_bow"));
        Inv.CharacterNext();
        Assert.Equal(player, Inv.actualCharacter);
        Inv.CharacterPrevious();
        Assert.Equal("Jerome", Inv.actualCharacter.id);

        GameManager.AddItemToInventory("item_scrap", GameManager.startingInventorySlots);
        Inv.RefreshInventory();
        Assert.Equal(Color.red, Inv.slotsNumber.GetComponent<Text>().color);

        Host.Press(KeyCode.I);
        Host.Frame();
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("Inventory", Host.LoadedScenes);
    }

    [Fact]
    public void CraftingFromRecipesAndPlacedIngredients()
    {
        NewGame();
        foreach (string id in new[] { "item_recipeBandage", "item_cloth", "item_cloth", "item_knife", "item_scrap" }) GameManager.AddItemToInventory(id, 1);
        OpenInventory(5);
        InventorySlotController[] recipe = Inv.recipesContentGrid.GetComponentsInChildren<InventorySlotController>();
        Assert.Equal(new[] { "item_cloth", "item_cloth", "item_bandage" }, recipe.Select(r => r.containedObj.id));
        Assert.All(recipe, r => Assert.Equal((int)SlotStates.Empty, r.containedObj.slotState));

        LeftClick(recipe[0]);
        Assert.Equal("item_bandage", Equipped(Inv.slotCraftingResult).item.id);
        Assert.True(Inv.craftingButton.GetComponent<Button>().interactable);
        Inv.CraftItem();
        Assert.Equal(0, Qty("item_cloth"));
        Assert.Equal(1, Qty("item_bandage"));
        Assert.False(Inv.craftingButton.GetComponent<Button>().interactable);
        Assert.Equal((int)SlotStates.Lock, Inv.recipesObjects[0].GetComponent<InventorySlotController>().containedObj.slotState);

        RightClick(Slot(Inv.inventoryContentGrid, "item_knife"));
        Assert.Null(Equipped(Inv.slotCraftingResult).item);
        Drag(Slot(Inv.inventoryContentGrid, "item_scrap"), Inv.slotCrafting2.transform.position);
        Assert.Equal("item_spear", Equipped(Inv.slotCraftingResult).item.id);
        RightClick(Equipped(Inv.slotCrafting2));
        Assert.Null(Equipped(Inv.slotCraftingResult).item);
        Drag(Slot(Inv.inventoryContentGrid, "item_scrap"), Inv.slotCrafting2.transform.position);
        Inv.CraftItem();
        Assert.Equal(0, Qty("item_knife"));
        Assert.Equal(0, Qty("item_scrap"));
        Assert.Equal(1, Qty("item_spear"));
    }
}
