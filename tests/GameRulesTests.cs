/*
 * Checks the game's rules in GameManager and its data classes against the shipped data. The
 * covered areas are item quantities and recipes, loot and store unfolding, quest states and
 * phases, localized string lookup, and XML reading. Each test gets a fresh host from the GameTest
 * constructor and then a started game. The loot package and enemy lists are replaced with their
 * Exp counterparts, so every lookup below reads from those lists.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using Xunit;

/// <summary>The rules in GameManager and the data classes that the jobs rest on, on the shipped data.</summary>
public class GameRulesTests : GameTest
{
    public GameRulesTests()
    {
        // The base GameTest constructor has already run by this point, so the game starts on a
        // reset host with its own save folder.
        GameManager.StartGame(false);
        // Both lists are replaced before any test body runs, so UnfoldLoot and any enemy lookup
        // read the Exp data.
        GameManager.lootPackages = GameManager.lootPackagesExp;
        GameManager.enemies = GameManager.enemiesExp;
    }

    /// <summary>
    /// Single throws if the id is missing or duplicated, so a wrong id fails the test at once
    /// instead of returning null.
    /// </summary>
    private static Item Item(string id) { return GameManager.items.Single(i => i.id == id); }

    [Fact]
    public void ItemQuantitiesResourcesAndRecipes()
    {
        // Meat is not kept as meat: each unit becomes generatedResourceQty food, so food grows by
        // 2 times that amount and meat stays at 0.
        int food = GameManager.GetItemQuantity("item_food");
        GameManager.AddItemToInventory("item_meat", 2);
        Assert.Equal(food + 2 * Item("item_meat").generatedResourceQty, GameManager.GetItemQuantity("item_food"));
        Assert.Equal(0, GameManager.GetItemQuantity("item_meat"));

        // Adding 3 and then removing 5 ends at 0, not at -2, so a quantity is floored at zero.
        GameManager.AddItemToInventory("item_cloth", 3);
        GameManager.AddItemToInventory("item_cloth", -5);
        Assert.Equal(0, GameManager.GetItemQuantity("item_cloth"));

        // Owning a recipe item switches its crafting combination to present. Adding 4 copies still
        // leaves only 1 in the inventory.
        Assert.False(GameManager.craftingCombinations.Single(c => c.id == "crafting_bandage").isPresent);
        GameManager.AddItemToInventory("item_recipeBandage", 4);
        Assert.Equal(1, GameManager.GetItemQuantity("item_recipeBandage"));
        Assert.True(GameManager.craftingCombinations.Single(c => c.id == "crafting_bandage").isPresent);

        // Ten bullets and two scrap together add exactly two occupied slots, so quantity does not
        // change the slot count.
        int occupied = GameManager.inventoryOccupiedSlots;
        GameManager.AddItemToInventory("item_bullets", 10);
        GameManager.AddItemToInventory("item_scrap", 2);
        Assert.Equal(occupied + 2, GameManager.inventoryOccupiedSlots);

        // An unknown id is reported once through Host.Errors and nothing is added.
        GameManager.AddItemToInventory("item_unknown", 1);
        Assert.Single(Host.Errors);
        Assert.Equal(0, GameManager.GetItemQuantity("item_unknown"));
    }

    [Fact]
    public void LootAndStoreUnfolding()
    {
        // With true, every unfolded item is a chance item, and the ruins package yields one scrap
        // plus the bandage recipe while that recipe is not yet owned.
        List<Item> loot = GameManager.UnfoldLoot("loot_ruins", true);
        Assert.Equal(1, loot.Single(i => i.id == "item_scrap").quantity);
        Assert.All(loot, i => Assert.True(i.chanceItem));
        Assert.Contains(loot, i => i.id == "item_recipeBandage");

        // Once the recipe is owned, the same package no longer offers it. The forest package gives
        // two meat.
        GameManager.AddItemToInventory("item_recipeBandage", 1);
        Assert.DoesNotContain(GameManager.UnfoldLoot("loot_ruins", false), i => i.id == "item_recipeBandage");
        Assert.Equal(2, GameManager.UnfoldLoot("loot_forest", false).Single(i => i.id == "item_meat").quantity);

        // Unknown loot or trader ids give empty lists, not exceptions.
        Assert.Empty(GameManager.UnfoldLoot("loot_nowhere", false));
        Assert.Empty(GameManager.UnfoldStore("trader_nowhere", false));

        // Sell prices: item value x multiplierSell (1.5), rounded half to even, random items at least 1.
        List<Item> store = GameManager.UnfoldStore("trader_junkyard", false);
        // The knife is pinned to a sell value of 6, and every store item is checked to sell for at
        // least 1.
        Assert.Equal(6, store.Single(i => i.id == "item_knife").itemSellValue);
        Assert.All(store, i => Assert.True(i.itemSellValue >= 1));
    }

    [Fact]
    public void QuestStatesAndPhases()
    {
        Quest quest = GameManager.quests.Single(q => q.id == "quest_supplies");
        MapNode target = GameManager.mapNodes.Single(n => n.id == 4);

        // State 1 starts the quest at its first phase and marks node 4 as the quest target node.
        GameManager.ChangeQuestState("quest_supplies", 1);
        Assert.Equal("supplies_1", quest.currentPhaseId);
        Assert.Equal(1, target.questTargetNode);

        // Each phase step moves the target: node 4 loses its flag and the ruins place on node 2
        // gains one.
        GameManager.ChangeQuestPhase("quest_supplies");
        Assert.Equal("supplies_2", quest.currentPhaseId);
        Assert.Equal(0, target.questTargetNode);
        Assert.True(GameManager.mapNodes.Single(n => n.id == 2).MapPlaces.Single(p => p.id == "place_ruins").questTarget);

        // Two more steps run past the last phase, which completes the quest with state 2 and an
        // empty phase id.
        GameManager.ChangeQuestPhase("quest_supplies");
        GameManager.ChangeQuestPhase("quest_supplies");
        Assert.Equal(2, quest.state);
        Assert.Equal(string.Empty, quest.currentPhaseId);

        // Stepping a quest that has not started sets its state to 1 and unhides node 5.
        GameManager.ChangeQuestPhase("quest_eden");
        Assert.Equal(1, GameManager.quests.Single(q => q.id == "quest_eden").state);
        Assert.Equal(0, GameManager.mapNodes.Single(n => n.id == 5).hiddenNode);
        // Completing a quest through ChangeQuestState leaves no current phase object.
        GameManager.ChangeQuestState("quest_eden", 2);
        Assert.Null(GameManager.quests.Single(q => q.id == "quest_eden").currentPhase);
    }

    [Fact]
    public void StringLookupFallsBackToEnglishThenEmpty()
    {
        // Language 1 reads IT strings with the IT/ dialogue prefix. A key missing there falls back
        // to English, and an unknown key gives an empty string.
        GameManager.SetLanguage(1);
        Assert.Equal("IT Item food", GameManager.GetLocalizedString("string_item_food"));
        Assert.Equal("English", GameManager.GetLocalizedString("string_options_locEnglish"));
        Assert.Equal(string.Empty, GameManager.GetLocalizedString("string_nowhere"));
        Assert.Equal("IT/", GameManager.languageDialoguePrefix);
        // Language 7 resolves to the English text.
        GameManager.SetLanguage(7);
        Assert.Equal("Item food", GameManager.GetLocalizedString("string_item_food"));
        // The [br] marker is replaced by Environment.NewLine.
        Assert.Equal("a" + System.Environment.NewLine + "b", GameManager.GetParsedString("a[br]b"));
    }

    [Fact]
    public void XmlReadingRules()
    {
        // The text true reads as false while 1 reads as true. The unknown element is ignored, and
        // the empty item is dropped from Items.
        var list = new List<CraftingCombination>();
        Utilities.ReadXml("<r><c><id>x</id><isPresent>true</isPresent><unknown>1</unknown><items><i>a</i><i></i><i>b</i></items></c><c><isPresent>1</isPresent></c></r>", list);
        Assert.False(list[0].isPresent);
        Assert.True(list[1].isPresent);
        Assert.Equal(new[] { "a", "b" }, list[0].Items);

        var options = new List<GenericOption>();
        // 1.5 parses as a float, while text that is not a number leaves the int field at 0.
        Utilities.ReadXml("<r><o><maxDamageInflicted>1.5</maxDamageInflicted><movingCost>two</movingCost></o></r>", options);
        Assert.Equal(1.5f, options[0].maxDamageInflicted);
        Assert.Equal(0, options[0].movingCost);

        // Both arrays must hold the same items the same number of times, in any order: two a and
        // one b match in any order, but a,b does not match a,a.
        Assert.True(Utilities.ScrambledEquals(new[] { "a", "a", "b" }, new[] { "b", "a", "a" }));
        Assert.False(Utilities.ScrambledEquals(new[] { "a", "b" }, new[] { "a", "a" }));
    }
}
