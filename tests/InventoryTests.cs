/*
 * Drives the Inventory scene through simulated input and checks equipping, crafting, end-of-event
 * loot and trading against game state. Each test starts a new game, registers scene fillers with
 * OnScene, then opens the scene by key I, a console command, a trader call or a place selection
 * before acting on it. The helpers wrap grid lookups and input: Slot waits a frame before
 * searching, clicks go through ButtonExtended with a right or left pointer event, and Drag runs a
 * begin and end drag on the grid's ScrollRectEx with the mouse moved in between. SetRolls is
 * called ahead of the step that consumes the rolls, so their order is tied to that step.
 */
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
    /// <summary>
    /// Read on every access, so it follows whichever InventoryManager GameManager holds after a
    /// scene is reloaded.
    /// </summary>
    private static InventoryManager Inv { get { return GameManager.inventoryManager; } }

    /// <summary>
    /// Counts the shared inventory, so an equipped item drops out of this count, as the equipping
    /// asserts below check.
    /// </summary>
    private static int Qty(string id) { return GameManager.GetItemQuantity(id); }

    /// <summary>The slot showing the item, once the frame has removed the slots of the last rebuild.</summary>
    private static InventorySlotController Slot(GameObject grid, string id)
    {
        // Without this frame, First could match a slot from the previous rebuild; First also
        // throws if no slot holds the id.
        Host.Frame();
        return grid.GetComponentsInChildren<InventorySlotController>().First(s => s.containedObj.id == id);
    }

    private static void RightClick(Component target)
    {
        // Only the pointer button is set; the target must carry a ButtonExtended, or GetComponent
        // gives null and the call throws.
        target.GetComponent<ButtonExtended>().OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Right });
    }

    private static void LeftClick(Component target)
    {
        target.GetComponent<ButtonExtended>().OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
    }

    /// <summary>
    /// Inactive children are included; the tests read item as null on an empty slot, so the
    /// controller is expected to exist even then.
    /// </summary>
    private static ItemController Equipped(GameObject slot) { return slot.GetComponentInChildren<ItemController>(true); }

    /// <summary>Drags the slot's item through the scroll list onto a world position and drops it.</summary>
    private static void Drag(InventorySlotController slot, Vector3 world)
    {
        // Reuses the grid's ScrollRectEx, adding one only if the grid has none, so every drag goes
        // through the same component.
        ScrollRectEx scroll = Inv.inventoryGrid.GetComponent<ScrollRectEx>() ?? Inv.inventoryGrid.AddComponent<ScrollRectEx>();
        // selectedObject is the only field set, and it tells the drag which slot's item is moving.
        PointerEventData data = new PointerEventData { selectedObject = slot.gameObject };
        scroll.OnBeginDrag(data);
        // The drop target is chosen by mouse position, so the world point is turned into screen
        // space and a frame is run before OnEndDrag reads it.
        Vector3 screen = Camera.main.WorldToScreenPoint(world);
        Host.MouseAt(screen);
        Host.Frame();
        scroll.OnEndDrag(data);
    }

    /// <summary>Opens the Inventory with key I, then the crafting panel by its toggle.</summary>
    private static void OpenCrafting()
    {
        // The filler is registered before the scene opens, and the tutorial flags are cleared so
        // no tutorial dialogue opens in place of the panel.
        OnScene("Inventory", FillInventory);
        GameManager.tutorialInventory = GameManager.tutorialCrafting = GameManager.tutorialTrading = false;
        Host.Press(KeyCode.I);
        Host.Frames(2);
        // Setting the Toggle directly switches to the crafting panel without a click.
        Inv.craftingPanelButton.GetComponent<Toggle>().isOn = true;
    }

    [Fact]
    public void EquipmentEquipsUnequipsTrashesAndBrowses()
    {
        NewGame();
        // The two cloth are added one at a time, giving a stack of 2 that the trash step later
        // takes down to 1.
        foreach (string id in new[] { "item_knife", "item_bow", "item_pistol", "item_cloth", "item_cloth" }) GameManager.AddItemToInventory(id, 1);
        // tutorialInventory is left on here, so opening starts the tutorial dialogue; the next
        // lines unload Dialogue and make Inventory active again so the remaining steps act on the
        // inventory.
        DialogueManager.AddConversation("EN/Tutorial/Inventory");
        OnScene("Inventory", FillInventory);
        Host.Press(KeyCode.I);
        Host.Frames(2);
        Assert.Equal("Tutorial/Inventory", GameManager.actualDialogue);
        SceneManager.UnloadSceneAsync("Dialogue");
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("Inventory"));
        GameManager.actualScene = "Inventory";

        Character player = GameManager.characters.Single(c => c.isPlayer);
        Assert.Equal("You", Inv.characterName.GetComponent<Text>().text);
        // A new game starts with the leather jacket equipped as armor, which gives one armor
        // action.
        Assert.Equal("item_leatherJacket", Equipped(Inv.slotArmor).item.id);
        Assert.Equal(1, Inv.armorActionsSlots.GetComponentsInChildren<ActionController>().Count(a => a.action != null));
        Assert.Equal(string.Format("{0}/{1}", GameManager.inventoryOccupiedSlots, GameManager.startingInventorySlots), Inv.slotsNumber.GetComponent<Text>().text);
        Assert.Equal(Color.white, Inv.slotsNumber.GetComponent<Text>().color);

        // The first weapon right-clicked fills Weapon1 and the second fills Weapon2; a third goes
        // into Weapon1 and sends the knife back, so its count returns from 0 to 1.
        RightClick(Slot(Inv.inventoryContentGrid, "item_knife"));
        RightClick(Slot(Inv.inventoryContentGrid, "item_pistol"));
        Assert.Equal("item_knife", player.inventory.Single(i => i.currentSlot == "Weapon1").id);
        Assert.Equal("item_pistol", player.inventory.Single(i => i.currentSlot == "Weapon2").id);
        Assert.Equal(0, Qty("item_knife"));
        RightClick(Slot(Inv.inventoryContentGrid, "item_bow"));
        Assert.Equal("item_bow", player.inventory.Single(i => i.currentSlot == "Weapon1").id);
        Assert.Equal(1, Qty("item_knife"));
        // The action slots are counted only after a frame, and the bow in Weapon1 gives two
        // non-null actions.
        Host.Frame();
        Assert.Equal(2, Inv.firstWeaponActionsSlots.GetComponentsInChildren<ActionController>().Count(a => a.action != null));

        // Right-clicking an equipped item unequips it and returns it to the inventory count.
        RightClick(Equipped(Inv.slotWeapon2));
        Assert.DoesNotContain(player.inventory, i => i.currentSlot == "Weapon2");
        Assert.Equal(1, Qty("item_pistol"));

        // Dragging onto a slot equips; onto the trash can throws one away.
        Drag(Slot(Inv.inventoryContentGrid, "item_pistol"), Inv.slotWeapon2.transform.position);
        Assert.Equal("item_pistol", player.inventory.Single(i => i.currentSlot == "Weapon2").id);
        Drag(Slot(Inv.inventoryContentGrid, "item_cloth"), Inv.trashCan.transform.position);
        Assert.Equal(1, Qty("item_cloth"));
        // Dropping at this point equips nothing and trashes nothing, so the cloth count stays at
        // 1.
        Drag(Slot(Inv.inventoryContentGrid, "item_cloth"), new Vector3(30f, 30f, 0f));
        Assert.Equal(1, Qty("item_cloth"));

        // Present characters in order, player first; each can equip only what it can use.
        Inv.CharacterNext();
        Assert.Equal("Jerome", Inv.actualCharacter.id);
        // Jerome can equip the knife, but the bow stays in the inventory with count 1 because this
        // character can't use it.
        RightClick(Slot(Inv.inventoryContentGrid, "item_knife"));
        Assert.Equal(0, Qty("item_knife"));
        Assert.Equal("item_knife", Inv.actualCharacter.inventory.Single(i => i.currentSlot == "Weapon1").id);
        GameManager.AddItemToInventory("item_bow", 1);
        Inv.RefreshInventory();
        RightClick(Slot(Inv.inventoryContentGrid, "item_bow"));
        Assert.Equal(1, Qty("item_bow"));
        // Next after Jerome wraps to the player, and Previous goes back, so the cycle holds these
        // two characters.
        Inv.CharacterNext();
        Assert.Equal(player, Inv.actualCharacter);
        Inv.CharacterPrevious();
        Assert.Equal("Jerome", Inv.actualCharacter.id);

        // Adding as many scrap as there are starting slots pushes occupancy past capacity whatever
        // was held before.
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
        OpenCrafting();
        // The recipe grid lists the ingredients first and the result last, all in the Empty state
        // until chosen.
        InventorySlotController[] recipe = Inv.recipesContentGrid.GetComponentsInChildren<InventorySlotController>();
        Assert.Equal(new[] { "item_cloth", "item_cloth", "item_bandage" }, recipe.Select(r => r.containedObj.id));
        Assert.All(recipe, r => Assert.Equal((int)SlotStates.Empty, r.containedObj.slotState));

        // Left-clicking a recipe slot places its ingredients, fills the result slot and enables
        // the craft button.
        LeftClick(recipe[0]);
        Assert.Equal("item_bandage", Equipped(Inv.slotCraftingResult).item.id);
        Assert.True(Inv.craftingButton.GetComponent<Button>().interactable);
        // Crafting uses both cloth, so the recipe has nothing left to fill it with and locks, and
        // the button turns off again.
        Inv.CraftItem();
        Assert.Equal(0, Qty("item_cloth"));
        Assert.Equal(1, Qty("item_bandage"));
        Assert.False(Inv.craftingButton.GetComponent<Button>().interactable);
        Assert.Equal((int)SlotStates.Lock, Inv.recipesObjects[0].GetComponent<InventorySlotController>().containedObj.slotState);

        // Right-click fills the first slot while it is empty, then the second.
        RightClick(Slot(Inv.inventoryContentGrid, "item_knife"));
        Assert.Null(Equipped(Inv.slotCraftingResult).item);
        RightClick(Slot(Inv.inventoryContentGrid, "item_scrap"));
        Assert.Equal("item_knife", Equipped(Inv.slotCrafting1).item.id);
        Assert.Equal("item_spear", Equipped(Inv.slotCraftingResult).item.id);
        // Removing the second ingredient clears the result, and dragging scrap back onto that slot
        // restores it before crafting.
        RightClick(Equipped(Inv.slotCrafting2));
        Assert.Null(Equipped(Inv.slotCraftingResult).item);
        Drag(Slot(Inv.inventoryContentGrid, "item_scrap"), Inv.slotCrafting2.transform.position);
        Inv.CraftItem();
        Assert.Equal(0, Qty("item_knife"));
        Assert.Equal(0, Qty("item_scrap"));
        Assert.Equal(1, Qty("item_spear"));
    }

    /// <summary>
    /// Both scene fillers are registered and the tutorials cleared before the place is selected;
    /// the rolls are set after selection and just before StartPlace, so StartPlace's draws take
    /// them in order.
    /// </summary>
    private static void Scavenge(string placeId, params int[] rolls)
    {
        OnScene("HuntingScavenging", FillHuntingScavenging);
        OnScene("Inventory", FillInventory);
        GameManager.tutorialHunting = GameManager.tutorialScavenging = GameManager.tutorialInventory = false;
        Host.Frame();
        GameManager.mapManager.placesCanvas.GetComponentsInChildren<PlacesController>().Single(p => p.placeId == placeId).SelectPlace();
        Host.Frame();
        SetRolls(rolls);
        GameManager.huntScavengeManager.StartPlace();
        Host.Frame();
    }

    [Fact]
    public void EndOfEventLootTakesWhatFitsAndAdvancesTheQuest()
    {
        // The quest conversation is registered before NewGame, and the quest is set to state 1 and
        // advanced a phase before scavenging.
        DialogueManager.AddConversation("EN/Quests/Supplies Ruins");
        NewGame();
        GameManager.ChangeQuestState("quest_supplies", 1);
        GameManager.ChangeQuestPhase("quest_supplies");
        MapPlace ruins = GameManager.mapManager.actualNode.MapPlaces.Single(p => p.id == "place_ruins");
        // Chance loot is switched on and filled from the unfolded chance package so the chance
        // item can appear.
        ruins.unlockLootPackagesChance = true;
        ruins.chanceLoot.AddRange(GameManager.UnfoldLoot("loot_ruinsChance", true));

        // Rolls: no chance, no danger, the package, one random weapon (the last, the bow), the flavour text.
        Scavenge("place_ruins", 99, 99, 0, 1, 2, 0);
        // Mode 2 is the scavenging end screen, which shows the scavenging title, the flavour text
        // picked by the last roll and the scavenging image.
        Assert.Equal(2, GameManager.actualInventoryMode);
        Assert.DoesNotContain("HuntingScavenging", Host.LoadedScenes);
        Assert.Equal(GameManager.GetLocalizedString("string_inventoryEndScavengingTitle"), Inv.endEventTitle.GetComponent<Text>().text);
        Assert.Equal(GameManager.GetLocalizedString("string_flavor_scavenging1"), Inv.endEventMessage.GetComponent<Text>().text);
        Assert.True(Inv.endScavengingImage.activeSelf);
        Assert.Equal(new[] { "item_scrap", "item_recipeBandage", "item_bow", "SmokeGrenade" }, Inv.endEventLootGrid.GetComponentsInChildren<InventorySlotController>().Select(s => s.containedObj.id));
        // The chance star marks the item that came from the chance package, and the place's chance
        // flag is cleared once used.
        Assert.True(Slot(Inv.endEventLootGrid, "SmokeGrenade").chanceStar.activeSelf);
        Assert.False(ruins.unlockLootPackagesChance);

        // Taking loot costs nothing, so the bullet count is compared before and after.
        int bullets = Qty("item_bullets");
        RightClick(Slot(Inv.endEventLootGrid, "item_scrap"));
        Assert.Equal(1, Qty("item_scrap"));
        Assert.Equal(bullets, Qty("item_bullets"));

        // Closing with loot left asks; no stays.
        Inv.CloseScene(true);
        Host.Frame();
        Assert.Equal("box_lootAvailable", GameManager.actualMessageBox);
        // Answer 0 is no, so the Inventory scene stays active with the loot still shown.
        GameManager.ResolveMessageBox(0);
        Assert.Equal("Inventory", SceneManager.GetActiveScene().name);

        // Once every shown item is taken, closing doesn't ask.
        foreach (string id in new[] { "item_recipeBandage", "item_bow", "SmokeGrenade" }) RightClick(Slot(Inv.endEventLootGrid, id));
        Assert.Equal(1, Qty("item_recipeBandage"));
        Assert.Equal(1, Qty("SmokeGrenade"));
        // With the loot grid empty, closing skips the question, starts the quest dialogue and
        // moves the quest to phase supplies_3.
        Inv.CloseScene(true);
        Assert.Equal("Quests/Supplies Ruins", GameManager.actualDialogue);
        Assert.Equal("supplies_3", GameManager.quests.Single(q => q.id == "quest_supplies").currentPhaseId);
    }

    [Fact]
    public void LootWithinFreeSlots()
    {
        NewGame();
        // Scrap fills the inventory up to one free slot, so only a single item can still be taken.
        GameManager.AddItemToInventory("item_scrap", GameManager.startingInventorySlots - GameManager.inventoryOccupiedSlots - 1);
        // Rolls: no chance, no danger, the package, two random components (both cloth), the last flavour text.
        Scavenge("place_forest", 99, 99, 0, 3, 0, 0, 1);
        // Mode 1 is the hunting end screen, with the hunting flavour text.
        Assert.Equal(1, GameManager.actualInventoryMode);
        Assert.Equal(3, Inv.loot.Single(i => i.id == "item_cloth").quantity);
        Assert.Equal(GameManager.GetLocalizedString("string_flavor_hunt2"), Inv.endEventMessage.GetComponent<Text>().text);
        int food = Qty("item_food");

        // Resourceable meat always goes in as food; the cloth stack doesn't fit whole.
        Inv.TakeAll();
        Assert.Equal(food + 2 * 3, Qty("item_food"));
        Assert.Equal(0, Qty("item_cloth"));
        Assert.Equal(3, Inv.loot.Single(i => i.id == "item_cloth").quantity);

        // One by one, only what fits in the free slots.
        RightClick(Slot(Inv.endEventLootGrid, "item_cloth"));
        Assert.Equal(1, Qty("item_cloth"));
        Assert.Equal(2, Inv.loot.Single(i => i.id == "item_cloth").quantity);
        Assert.All(Inv.lootObjects.Select(o => o.GetComponent<InventorySlotController>()), s => Assert.Equal((int)SlotStates.Lock, s.slotState));
        Assert.False(Inv.buttonTakeAll.GetComponent<Button>().interactable);

        Inv.CloseScene(true);
        Host.Frame();
        // Answer 1 is yes, leaving the remaining loot, returning to MainGame and keeping the
        // forest as the current place.
        GameManager.ResolveMessageBox(1);
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.Equal("place_forest", GameManager.mapManager.actualPlace.id);
    }

    [Fact]
    public void TradingBuysSellsConfirmsAndUndoes()
    {
        NewGame();
        GameManager.AddItemToInventory("item_cloth", 2);
        OnScene("Inventory", FillInventory);
        GameManager.tutorialTrading = false;
        // The trader is opened through the map console command, and the rolls are set before the
        // frame that builds its store.
        InputField console = GameManager.mapManager.console.GetComponentInChildren<InputField>(true);
        console.text = "opentrade trader_junkyard";
        GameManager.mapManager.TestConsoleText();
        SetRolls(1, 0);
        Host.Frame();
        Trader trader = GameManager.traders.Single();
        // Opening sets the trader's respawn timer to the game's full respawn time.
        Assert.Equal(GameManager.timeRespawnTrader, trader.timeRespawn);
        Assert.Equal("Junkyard Trader", Inv.traderName.GetComponent<Text>().text);
        Assert.Equal(new[] { "item_knife", "item_bow", "item_cloth" }, trader.Store.Select(i => i.id));
        Assert.Equal(trader.Store.Select(i => i.id), Inv.traderContentGrid.GetComponentsInChildren<InventorySlotController>().Select(s => s.containedObj.id));
        int bullets = Qty("item_bullets");

        // Buying moves an item into the trade at its sell price; what the balance can't pay locks.
        RightClick(Slot(Inv.traderContentGrid, "item_knife"));
        Assert.Equal(6, Inv.actualGiveValue);
        Assert.Equal(bullets - 6, Inv.actualBulletBalance);
        Assert.Equal(0, trader.Store.Single(i => i.id == "item_knife").quantity);
        Assert.Equal((int)SlotStates.Lock, Slot(Inv.traderContentGrid, "item_bow").slotState);
        // The bought knife shows in the player's grid in the TradeSlot state until the trade is
        // confirmed.
        Assert.Equal((int)SlotStates.TradeSlot, Slot(Inv.inventoryContentGrid, "item_knife").containedObj.slotState);

        // Selling at the buy price, at least 1.
        RightClick(Slot(Inv.inventoryContentGrid, "item_cloth"));
        Assert.Equal(1, Inv.actualTakeValue);
        Assert.Equal(1, Qty("item_cloth"));
        Assert.True(Inv.buttonTrade.GetComponent<Button>().interactable);

        // Confirming settles the balance at bullets − 6 + 1 = bullets − 5, adds the knife, returns
        // the cloth to the store and clears the purchase list.
        Inv.FinalizeTrade();
        Assert.Equal(bullets - 5, Qty("item_bullets"));
        Assert.Equal(1, Qty("item_knife"));
        Assert.Equal(3, trader.Store.Single(i => i.id == "item_cloth").quantity);
        Assert.Empty(Inv.purchasedItems);

        // An unconfirmed trade asks on closing, and confirmed gives everything back.
        RightClick(Slot(Inv.traderContentGrid, "item_cloth"));
        RightClick(Slot(Inv.inventoryContentGrid, "item_knife"));
        Assert.Equal(2, trader.Store.Single(i => i.id == "item_cloth").quantity);
        Assert.Equal(0, Qty("item_knife"));
        Inv.CloseScene(true);
        Host.Frame();
        Assert.Equal("box_tradeAvailable", GameManager.actualMessageBox);
        // Answer 1 undoes the pending trade: cloth back to 3, knife back to 1, bullets unchanged
        // from the confirmed trade.
        GameManager.ResolveMessageBox(1);
        Assert.Equal(3, trader.Store.Single(i => i.id == "item_cloth").quantity);
        Assert.Equal(1, Qty("item_knife"));
        Assert.Equal(bullets - 5, Qty("item_bullets"));
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);

        // The store stays until its timer runs out.
        trader.Store.Single(i => i.id == "item_bow").quantity = 0;
        GameManager.OpenTrader("trader_junkyard");
        Host.Frame();
        Assert.Equal(0, trader.Store.Single(i => i.id == "item_bow").quantity);
    }

    [Fact]
    public void SlotStatesAndPrices()
    {
        // An Active item reads as Empty in the trading panel but Active in the inventory panel.
        Item item = new Item { slotState = (int)SlotStates.Active };
        Assert.Equal((int)SlotStates.Empty, item.GetSlotState((int)InventoryPanels.Trading));
        Assert.Equal((int)SlotStates.Active, item.GetSlotState((int)InventoryPanels.Inventory));
        // A locked item reads as Empty in the inventory panel but keeps Lock in the crafting
        // panel.
        item.slotState = (int)SlotStates.Lock;
        Assert.Equal((int)SlotStates.Empty, item.GetSlotState((int)InventoryPanels.Inventory));
        Assert.Equal((int)SlotStates.Lock, item.GetSlotState((int)InventoryPanels.Crafting));

        NewGame();
        GameManager.AddItemToInventory("item_bow", 1);
        GameManager.AddItemToInventory("item_cloth", 1);
        OnScene("Inventory", FillInventory);
        GameManager.tutorialTrading = false;
        // The buy values are checked after the trader opens and the inventory is refreshed.
        GameManager.OpenTrader("trader_junkyard");
        Host.Frame();
        Inv.RefreshInventory();
        // Buy prices: item value x multiplierBuy (0.5), at least 1.
        Assert.Equal(4, GameManager.items.Single(i => i.id == "item_bow").itemBuyValue);
        Assert.Equal(1, GameManager.items.Single(i => i.id == "item_cloth").itemBuyValue);
    }
}
