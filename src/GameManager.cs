/*
 * Keeps the game's shared state in static fields and drives the flow between scenes. StartGame
 * reads the XML data files from Resources into the lists below, lays the first options record over
 * the default settings, picks the string list for the language and then reads the save profile.
 * Scenes such as Dialogue, Fights, Inventory, MessageBox and LoadSave are opened additively only
 * after the context they need is written into static fields, and SetActiveSceneOnLoad makes each
 * one active once it has loaded. The items list is both the item catalogue and the player's stock,
 * through each entry's quantity, so equipping, loot generation and inventory changes all read and
 * write the same objects. A message box id, with slotToOverwrite, carries a pending confirmation
 * from ShowMessageBox to ResolveMessageBox and back into the save, load or delete call that asked
 * for it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameManager
{
    /// <summary>
    /// Set to true by StartGame and never reset in this class.
    /// </summary>
    public static bool gameStarted = false;
    public static bool useSteam = false;

    // managers
    public static MainMenuManager mainMenuManager;
    /// <summary>
    /// Scene managers are reached through these static references, so each one must be assigned
    /// before a method here calls it (for example mapManager in EndCurrentDialogue and
    /// PlayClipOnCurrentScene).
    /// </summary>
    public static OptionsManager optionsManager;
    public static MapManager mapManager;
    public static InventoryManager inventoryManager;
    public static CharacterCreationManager characterCreationManager;
    public static DialogueFunctions dialogueFunctions;
    public static HuntScavengeManager huntScavengeManager;
    public static DiaryManager diaryManager;
    public static FightsManager fightsManager;
    public static LoadSaveManager loadSaveManager;
    public static GameOverManager gameOverManager;

    // XML assets    
    public static List<GenericOption> options = new List<GenericOption>();
    public static List<Action> actions = new List<Action>();
    public static List<PlayCardEffect> playCardsEffects = new List<PlayCardEffect>();
    public static List<PlayCard> playCards = new List<PlayCard>();
    public static List<Item> items = new List<Item>();
    public static List<MapPlace> mapPlaces = new List<MapPlace>();
    public static List<MapNode> mapNodes = new List<MapNode>();
    public static List<Skill> skills = new List<Skill>();
    public static List<Character> characters = new List<Character>();
    public static List<Enemy> enemies = new List<Enemy>();
    public static List<LootPackage> lootPackages = new List<LootPackage>();
    public static List<Flavor> flavorStrings = new List<Flavor>();
    public static List<CraftingCombination> craftingCombinations = new List<CraftingCombination>();
    public static List<Quest> quests = new List<Quest>();
    public static List<Trader> traders = new List<Trader>();
    public static List<LocString> strings = new List<LocString>();
    public static List<TooltipElement> tooltips = new List<TooltipElement>();
    public static List<CasualEvent> casualEvents = new List<CasualEvent>();    
    // alternative lists
    public static List<Enemy> enemiesExp = new List<Enemy>();
    /// <summary>
    /// Each enemy and loot file fills its own list here, and LoadXmlAssets leaves enemies and
    /// lootPackages empty.
    /// </summary>
    public static List<Enemy> enemiesSur = new List<Enemy>();
    public static List<Enemy> enemiesMer = new List<Enemy>();
    public static List<LootPackage> lootPackagesExp = new List<LootPackage>();
    public static List<LootPackage> lootPackagesSur = new List<LootPackage>();
    public static List<LootPackage> lootPackagesMer = new List<LootPackage>();
    // multilanguage
    public static int idLanguage = 0;
    /// <summary>
    /// strings is pointed at one of these two lists by SetLanguage and is not a separate copy.
    /// </summary>
    public static bool changedLanguage = false;
    public static string languageDialoguePrefix = "EN/";
    public static List<LocString> stringsIt = new List<LocString>();
    public static List<LocString> stringsEn = new List<LocString>();
    // camera
    public static bool refreshCamera = false;

    // optionables
    public static bool noCostMovement = false;
    /// <summary>
    /// These defaults hold only until LoadXmlAssets finds at least one options record; after that
    /// every field below, down to playerName, takes the first record's value.
    /// </summary>
    public static int startTutorialNode = 0;
    public static string startTutorialDialogue = string.Empty;
    public static int startNode = 0;
    public static int maxAvailablePoints = 50;
    public static int characterCreationBaseHp = 25;
    public static int characterCreationHpPerLevel = 5;
    public static string characterCreationHpSkillRef = "skill_athletics";
    public static int startingFood = 0;
    public static int startingBullets = 0;
    public static int startingMedicines = 0;
    public static int movingCost = 0;
    public static int startingInventorySlots = 50;
    public static int timeRespawnHunt = 15;
    public static int timeRespawnScavenging = 15;
    public static float minDamageInflicted = 1.0f;
    public static float maxDamageInflicted = 0.50f;
    public static float minDamageSuffered = 1.0f;
    public static float maxDamageSuffered = 1.25f;
    public static int medicineHealingAmount = 20;
    public static int starvingDamage = 15;
    public static int timeRespawnTrader = 15;
    public static float timeHidingAlert = 5;
    public static int thresholdAlertFood = 5;
    public static int thresholdAlertInventory = 5;
    public static string startingArmor = string.Empty;
    public static string startingFirstWeapon = string.Empty;
    public static string startingSecondWeapon = string.Empty;
    public static string playerName = "string_characters_player";
    public static Vector3 cameraPosition;

    // tutorial scene
    public static bool isTutorialActive = false;

    // sandbox
    public static bool sandboxMode = false;
    public static string difficulty = string.Empty;
    public static bool newCharacterCreation = false;

    // options
    public static float volume = 1f;
    public static bool musicOff = false;
    public static bool sfxOff = false;

    // mainscene
    public static AsyncOperation asyncMainGame;
    /// <summary>
    /// Name of the scene the game treats as current; each method that opens or returns to a scene
    /// updates it before the scene change.
    /// </summary>
    public static string actualScene;
    public static int actualNodeId;

    //dialogues
    public static string actualDialogue;
    /// <summary>
    /// Holds an int cast from the DialoguePosition enum, as StartDialogue's callers pass it.
    /// </summary>
    public static int actualDialogueType;
    public static string dialogueSystemSaveData;

    // inventory
    public static bool refreshResource;
    /// <summary>
    /// Set to true by LoadXmlAssets and AddItemToInventory to mark resources and characters as
    /// changed.
    /// </summary>
    public static bool refreshCharacters;
    public static string actualMessageBox;
    public static string actualMessageBoxString;
    public static int actualInventoryMode;
    public static string actualInventoryCharacterId;

    // fights
    public static string actualFightId;
    /// <summary>
    /// True when a fight is started through the StartFightAndHuntingScavenging return path of
    /// EndCurrentDialogue.
    /// </summary>
    public static bool actualFightIsFromEvent;
    public static string actualTraderId;
    public static double totalAlliesHPValue;
    public static double actualAlliesHPValue;

    // save load
    public static bool saving = false;
    /// <summary>
    /// Selects whether PlayClipOnCurrentScene plays through mapManager or mainMenuManager, and
    /// makes LoadSlot ask before replacing a running game.
    /// </summary>
    public static bool inGame = false;    
    /// <summary>
    /// Index 0 to 6 holds save slots 1 to 7, so slot n is always read and written at n - 1.
    /// </summary>
    public static bool[] slots = new bool[7];
    public static string[] slotsName = new string[7];
    public static string[] slotsDate = new string[7];
    /// <summary>
    /// Slot held while a confirmation box is open; SaveSlot, LoadSlot and DeleteSlot read it back
    /// when called with -1, so that call is only valid after a prompt has stored a real slot.
    /// </summary>
    public static int slotToOverwrite = -1;
    public static bool startMapLoadGame;
    public static int startMapLoadSlot;
    public static int lastSaveSlot;

    //ending
    public static bool gameOver = false;
    public static bool theEnd = false;

    /// <summary>
    /// Replaced by the text of the xml/version asset when StartGame runs.
    /// </summary>
    public static string version = "1.1";

    //tutorial
    public static bool tutorialMoving = true;
    /// <summary>
    /// Every tutorial flag is reset to true on each LoadXmlAssets call, and EndCurrentDialogue
    /// clears a flag just before it shows that tutorial dialogue.
    /// </summary>
    public static bool tutorialHunting = true;
    public static bool tutorialScavenging = true;
    public static bool tutorialInventory = true;
    public static bool tutorialCrafting = true;
    public static bool tutorialFights = true;
    public static bool tutorialTrading = true;
    public static bool tutorialEnd = true;
    
    // icon talk
    public static bool showIconEden = false;
    /// <summary>
    /// All four icon flags are reset to false on each LoadXmlAssets call.
    /// </summary>
    public static bool showIconTemple = false;
    public static bool showIconRobert = false;
    public static bool showIconMorgan = false;

    /// <summary>
    /// Runs at startup and again for every loaded save through LoadSlot, so all data lists and
    /// settings are rebuilt from the XML assets each time.
    /// </summary>
    public static void StartGame(bool externalXmlAssets)
    {
        gameStarted = true;

        // The version asset must exist in Resources, because its text is read straight from the
        // loaded result.
        TextAsset versionAsset = (TextAsset)Resources.Load("xml/version");
        version = versionAsset.text;

        // Clears any stored dialogue state so a new or loaded game does not inherit it.
        dialogueSystemSaveData = string.Empty;

        // The XML data must be loaded before the profile, and LoadSlot relies on this call
        // finishing before it loads MainGame.
        LoadXmlAssets(externalXmlAssets);

        // Reads the slot list after the data, so the save menu reflects the files on disk.
        LoadProfile();
    }

    /// <summary>
    /// Every list is emptied first, because ReadXml is given the same list objects on each call and
    /// repeated loads would otherwise stack duplicate entries.
    /// </summary>
    public static void LoadXmlAssets(bool external)
    {
        options.Clear();
        stringsIt.Clear();
        stringsEn.Clear();
        tooltips.Clear();
        flavorStrings.Clear();
        craftingCombinations.Clear();
        lootPackages.Clear();
        actions.Clear();
        playCards.Clear();
        playCardsEffects.Clear();
        items.Clear();
        quests.Clear();
        mapPlaces.Clear();
        mapNodes.Clear();
        skills.Clear();
        characters.Clear();
        enemies.Clear();
        traders.Clear();
        casualEvents.Clear();
        enemiesExp.Clear();
        enemiesSur.Clear();
        enemiesMer.Clear();
        lootPackagesExp.Clear();
        lootPackagesSur.Clear();
        lootPackagesMer.Clear();

        // load options
        TextAsset xmlOptions = (TextAsset)Resources.Load("xml/genericOptions");
        // Audio and language choices come from PlayerPrefs, not from XML; a key that is absent
        // gives volume 1, music and effects on, and language 0.
        Utilities.ReadXml(xmlOptions.text, options);
        volume = PlayerPrefs.GetFloat("volume", 1f);
        musicOff = PlayerPrefs.GetInt("musicOff", 0) == 1;
        sfxOff = PlayerPrefs.GetInt("sfxOff", 0) == 1;
        // The stored language id is applied only at the end through SetLanguage, after both string
        // files are read.
        idLanguage = PlayerPrefs.GetInt("language", 0);

        // Only options[0] is used; an empty options file leaves every setting at its current
        // value, which after a first load is the value from the previous load.
        if (options.Count > 0)
        {
            startTutorialNode = options[0].startTutorialNode;
            startTutorialDialogue = options[0].startTutorialDialogue;
            startNode = options[0].startNode;
            maxAvailablePoints = options[0].maxAvailablePoints;
            characterCreationBaseHp = options[0].characterCreationBaseHp;
            characterCreationHpPerLevel = options[0].characterCreationHpPerLevel;
            characterCreationHpSkillRef = options[0].characterCreationHpSkillRef;
            startingFood = options[0].startingFood;
            startingBullets = options[0].startingBullets;
            startingMedicines = options[0].startingMedicines;
            movingCost = options[0].movingCost;
            startingInventorySlots = options[0].startingInventorySlots;
            timeRespawnHunt = options[0].timeRespawnHunt;
            timeRespawnScavenging = options[0].timeRespawnScavenging;
            minDamageInflicted = options[0].minDamageInflicted;
            maxDamageInflicted = options[0].maxDamageInflicted;
            minDamageSuffered = options[0].minDamageSuffered;
            maxDamageSuffered = options[0].maxDamageSuffered;
            medicineHealingAmount = options[0].medicineHealingAmount;            
            starvingDamage = options[0].starvingDamage;
            timeRespawnTrader = options[0].timeRespawnTrader;
            timeHidingAlert = options[0].timeHidingAlert;
            thresholdAlertFood = options[0].thresholdAlertFood;
            thresholdAlertInventory = options[0].thresholdAlertInventory;
            startingArmor = options[0].startingArmor;
            startingFirstWeapon = options[0].startingFirstWeapon;
            startingSecondWeapon = options[0].startingSecondWeapon;
            playerName = options[0].playerName;
        }

        // load strings
        TextAsset xmlStringsEn = (TextAsset)Resources.Load("xml/stringsEn");
        // Both string lists are always loaded, so switching language later only needs SetLanguage
        // and no reload.
        Utilities.ReadXml(xmlStringsEn.text, stringsEn);
        TextAsset xmlStringsIt = (TextAsset)Resources.Load("xml/stringsIt");
        Utilities.ReadXml(xmlStringsIt.text, stringsIt);

        // tooltips
        TextAsset xmlTooltips = (TextAsset)Resources.Load("xml/tooltips");
        Utilities.ReadXml(xmlTooltips.text, tooltips);

        // flavor activity
        TextAsset xmlFlavor = (TextAsset)Resources.Load("xml/activitiesFlavor");
        Utilities.ReadXml(xmlFlavor.text, flavorStrings);

        // crafting
        TextAsset xmlCrafting = (TextAsset)Resources.Load("xml/craftingCombinations");
        Utilities.ReadXml(xmlCrafting.text, craftingCombinations);

        // load packages            
        TextAsset xmlPackages = (TextAsset)Resources.Load("xml/loot");
        // The three loot files fill lootPackagesExp, lootPackagesSur and lootPackagesMer in that
        // order; UnfoldLoot searches lootPackages only.
        Utilities.ReadXml(xmlPackages.text, lootPackagesExp);
        TextAsset xmlPackages2 = (TextAsset)Resources.Load("xml/loot2");
        Utilities.ReadXml(xmlPackages2.text, lootPackagesSur);
        TextAsset xmlPackages3 = (TextAsset)Resources.Load("xml/loot3");
        Utilities.ReadXml(xmlPackages3.text, lootPackagesMer);
        
        // actions
        TextAsset xmlActions = (TextAsset)Resources.Load("xml/actions");
        Utilities.ReadXml(xmlActions.text, actions);
        
        // play cards effect
        TextAsset xmlPlayCardsEffects = (TextAsset)Resources.Load("xml/playCardsEffects");
        Utilities.ReadXml(xmlPlayCardsEffects.text, playCardsEffects);

        // play cards
        TextAsset xmlPlayCards = (TextAsset)Resources.Load("xml/playCards");
        Utilities.ReadXml(xmlPlayCards.text, playCards);

        // items
        TextAsset xmlItems = (TextAsset)Resources.Load("xml/items");
        Utilities.ReadXml(xmlItems.text, items);

        // quests
        TextAsset xmlQuests = (TextAsset)Resources.Load("xml/quests");
        Utilities.ReadXml(xmlQuests.text, quests);

        // map places
        TextAsset xmlMapPlaces = (TextAsset)Resources.Load("xml/mapPlaces");
        Utilities.ReadXml(xmlMapPlaces.text, mapPlaces);

        // map nodes
        TextAsset xmlMapNodes = (TextAsset)Resources.Load("xml/mapNodes");        
        Utilities.ReadXml(xmlMapNodes.text, mapNodes);

        // skills
        TextAsset xmlSkills = (TextAsset)Resources.Load("xml/skills");
        Utilities.ReadXml(xmlSkills.text, skills);

        // characters
        TextAsset xmlCharacters = (TextAsset)Resources.Load("xml/characters");
        Utilities.ReadXml(xmlCharacters.text, characters);
                
        // enemies
        TextAsset xmlEnemies1 = (TextAsset)Resources.Load("xml/enemies");        
        // The three enemy files fill enemiesExp, enemiesSur and enemiesMer in that order, while
        // enemies stays empty here.
        Utilities.ReadXml(xmlEnemies1.text, enemiesExp);
        TextAsset xmlEnemies2 = (TextAsset)Resources.Load("xml/enemies2");
        Utilities.ReadXml(xmlEnemies2.text, enemiesSur);
        TextAsset xmlEnemies3 = (TextAsset)Resources.Load("xml/enemies3");
        Utilities.ReadXml(xmlEnemies3.text, enemiesMer);
        
        // traders
        TextAsset xmlTraders = (TextAsset)Resources.Load("xml/traders");
        Utilities.ReadXml(xmlTraders.text, traders);
        
        // Runs after both string lists are filled, so strings points at a loaded list.
        SetLanguage(idLanguage);

        // bounces
        Item food = items.Where(x => x.id == "item_food").FirstOrDefault();
        // The item file must contain item_food, item_bullets and item_medicines, since their
        // quantity is set without a null check; the catalogue entries thus start as the player's
        // stock.
        food.quantity = startingFood;
        Item bullets = items.Where(x => x.id == "item_bullets").FirstOrDefault();
        bullets.quantity = startingBullets;
        Item medicines = items.Where(x => x.id == "item_medicines").FirstOrDefault();
        medicines.quantity = startingMedicines;

        // set refresh resources for first
        refreshResource = true;
        // Both refresh flags start true, so the first reader rebuilds its view from the fresh
        // data.
        refreshCharacters = true;

        // tutorial parameters        
        tutorialMoving = true;
        // All tutorials are marked as pending again on every load.
        tutorialHunting = true;
        tutorialScavenging = true;
        tutorialInventory = true;
        tutorialCrafting = true;
        tutorialFights = true;
        tutorialTrading = true;
        tutorialEnd = true;

        // Icons
        showIconEden = false;
        // All four icon flags start hidden.
        showIconTemple = false;
        showIconRobert = false;
        showIconMorgan = false;
    }

    /// <summary>
    /// Id 1 selects stringsIt and the IT/ dialogue prefix; any other id, including values above 1
    /// or below 0, falls to stringsEn and EN/, while idLanguage still keeps the number passed in.
    /// </summary>
    public static void SetLanguage(int id)
    {
        idLanguage = id;

        switch (id)
        {
            case 1:
                strings = stringsIt;
                languageDialoguePrefix = "IT/";
                break;
            default:
                strings = stringsEn;
                languageDialoguePrefix = "EN/";
                break;
        }
    }

    /// <summary>
    /// An additive LoadScene completes on the next frame, so the scene is made active from
    /// sceneLoaded once it is there.
    /// </summary>
    public static void SetActiveSceneOnLoad(string sceneName)
    {
        // Declared as null first, so the lambda can refer to its own delegate and unsubscribe
        // itself.
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> activate = null;
        activate = (scene, mode) =>
        {
            // Loads of other scenes are ignored and leave the handler subscribed until the named
            // scene arrives.
            if (scene.name != sceneName) return;
            // Unsubscribing on the first match makes each call activate the scene once; if that
            // scene never loads, the handler stays attached.
            SceneManager.sceneLoaded -= activate;
            SceneManager.SetActiveScene(scene);
        };
        // Must be called right after the additive LoadScene, so the handler is in place before
        // sceneLoaded fires for it.
        SceneManager.sceneLoaded += activate;
    }

    /// <summary>
    /// Stores the dialogue name and type in static fields for the Dialogue scene, then loads it on
    /// top of the current scenes.
    /// </summary>
    public static void StartDialogue(string dialogueName, int dialogueType)
    {
        actualScene = "Dialogue";
        actualDialogue = dialogueName;
        actualDialogueType = dialogueType;
        SceneManager.LoadScene("Dialogue", LoadSceneMode.Additive);
        SetActiveSceneOnLoad("Dialogue");
    }

    /// <summary>
    /// Routes to the activity named by returnToActivity, unloads the Dialogue scene and may then
    /// chain a tutorial dialogue; any value not listed here returns to MainGame.
    /// </summary>
    public static void EndCurrentDialogue(string returnToActivity, string fightId, string traderId)
    {
        // Kept before actualDialogue is cleared, because the tutorial check below compares the
        // finished dialogue with startTutorialDialogue.
        var dialogueEnded = actualDialogue;

        actualDialogue = string.Empty;

        if (returnToActivity == "HuntingScavenging")
        {
            // mapManager.actualPlace must be set when this path is taken, as its fields are read
            // without a null check.
            MapPlace place = mapManager.actualPlace;
            // The place's node objects are removed before the Inventory scene is queued and built
            // again after it, using the same refNodeId.
            mapManager.DestroyPlaces(place.refNodeId);

            // An area type of Scavenging opens the inventory in Scavenging mode; any other area
            // type opens it in Hunting mode.
            actualInventoryMode = place.areaType == "Scavenging" ? (int)InventoryModes.Scavenging : (int)InventoryModes.Hunting;
            actualScene = "Inventory";
            SceneManager.LoadScene("Inventory", LoadSceneMode.Additive);
            SetActiveSceneOnLoad("Inventory");

            mapManager.CreatePlaces(place.refNodeId);
        }
        else if (returnToActivity == "StartFight" || returnToActivity == "StartFightAndHuntingScavenging")
        {
            // Both fight paths go through StartFight; only the combined one marks the fight as
            // coming from an event.
            StartFight(fightId, returnToActivity == "StartFightAndHuntingScavenging");
        }
        else if (returnToActivity == "OpenTrade")
        {
            OpenTrader(traderId);
        }
        else if (returnToActivity == "TheEnd")
        {
            // Loads MainMenu alone, so it replaces every open scene, and theEnd is set for it to
            // read.
            actualScene = "MainMenu";
            theEnd = true;
            SceneManager.LoadScene("MainMenu");
        }
        else
        {
            // Returns control to the MainGame scene, which stays loaded under the dialogue.
            actualScene = "MainGame";
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
        }

        // The dialogue scene is unloaded only after the next scene is made active, or set to be
        // made active once it loads, so there is always an active scene.
        SceneManager.UnloadSceneAsync("Dialogue");

        // Fires only while the moving tutorial is pending and the dialogue that just ended is the
        // configured start-of-tutorial dialogue; clearing the flag first keeps it to one showing
        // per load.
        if (tutorialMoving && dialogueEnded == startTutorialDialogue)
        {
            tutorialMoving = false;
            StartDialogue("Tutorial/Moving", (int)DialoguePosition.Tutorial);
        }

        // Runs whenever the end tutorial is still pending and isTutorialActive is false, after any
        // dialogue at all, and the flag is cleared before the dialogue starts so it shows once.
        if (tutorialEnd && !isTutorialActive)
        {
            tutorialEnd = false;
            StartDialogue("Tutorial/Tutorial End", (int)DialoguePosition.Tutorial);
        }
    }

    /// <summary>
    /// Fight music goes through the music switch in PlayClipOnCurrentScene, so it is skipped when
    /// music is off; the fight context is stored before the scene loads.
    /// </summary>
    public static void StartFight(string fightId, bool fromEvent)
    {
        // The clip is loaded from Resources at Audio/Soundtrack/Fight each time a fight starts.
        var clip = (AudioClip)Resources.Load("Audio/Soundtrack/Fight");
        PlayClipOnCurrentScene(clip, true);

        actualScene = "Fights";
        actualFightId = fightId;
        actualFightIsFromEvent = fromEvent;
        SceneManager.LoadScene("Fights", LoadSceneMode.Additive);
        SetActiveSceneOnLoad("Fights");
    }

    /// <summary>
    /// Trading reuses the Inventory scene, which reads actualInventoryMode and actualTraderId to
    /// know it is a trade.
    /// </summary>
    public static void OpenTrader(string traderId)
    {
        actualScene = "Inventory";
        actualTraderId = traderId;
        actualInventoryMode = (int)InventoryModes.Trading;
        SceneManager.LoadScene("Inventory", LoadSceneMode.Additive);
        SetActiveSceneOnLoad("Inventory");
    }

    /// <summary>
    /// Equipping adds a clone, tagged with the slot name, to the character's own inventory and
    /// takes one unit from the shared stock; for example a stock of 2 becomes 1.
    /// </summary>
    public static void EquipItem(Character character, Item item, string slot)
    {        
        // The character keeps a separate copy, so later changes to the catalogue entry do not
        // reach the equipped item.
        character.inventory.Add(item.Clone(slot));
        item.quantity -= 1;
    }

    public static void DisequipItem(Character character, string slotName, bool itemLost)
    {
        // Finds the first item tagged with this slot; an empty slot makes the call do nothing.
        Item itemEquipped = character.inventory.Where(i => i.currentSlot == slotName).FirstOrDefault();

        if (itemEquipped != null)
        {
            character.inventory.Remove(itemEquipped);

            // A lost item is only removed, while otherwise one unit goes back to the matching
            // catalogue entry, which must exist under the same id.
            if (!itemLost)
            {
                // The catalogue entry is found by id because the equipped object is a clone, not
                // the stock entry itself.
                Item itemInventory = items.Where(i => i.id == itemEquipped.id).FirstOrDefault();
                itemInventory.quantity += 1;
            }
        }
    }

    /// <summary>
    /// An unknown package id is logged and gives an empty list rather than null, so callers can
    /// always iterate the result.
    /// </summary>
    public static List<Item> UnfoldLoot(string lootPackageId, bool chanceItems)
    {
        LootPackage package = lootPackages.Where(x => x.id == lootPackageId).FirstOrDefault();
        if (package == null)
        {
            Debug.LogError("Package id non esistente: " + lootPackageId);
            return new List<Item>();
        }

        // Loot is valued at a multiplier of 1.0, so each sell value is just the item value
        // rounded.
        return UnfoldItems(package.Items, package.RandomItems, 1.0f, chanceItems);
    }

    /// <summary>
    /// Same as UnfoldLoot but for a trader's stock, priced with the trader's multiplierSell.
    /// </summary>
    public static List<Item> UnfoldStore(string traderId, bool chanceItems)
    {
        Trader trader = traders.Where(x => x.id == traderId).FirstOrDefault();
        if (trader == null)
        {
            Debug.LogError("Trader id non esistente: " + traderId);
            return new List<Item>();
        }

        // Example: an item of value 10 with multiplierSell 1.5 gives a sell value of 15.
        return UnfoldItems(trader.Items, trader.RandomItems, trader.multiplierSell, chanceItems);
    }

    /// <summary>
    /// Builds one list of cloned items from a fixed id list plus random draws, stacking repeats of
    /// an id into a single entry by raising its quantity.
    /// </summary>
    public static List<Item> UnfoldItems(List<string> items, List<RandomItem> randomItems, float multiplierValue, bool chanceItems)
    {
        List<Item> generatedList = new List<Item>();

        // Each id in the fixed list adds one unit, so an id that appears three times gives one
        // entry that has received three increments.
        foreach (string itemId in items)
        {
            // The generated list is searched first, so a repeated id reuses the clone made
            // earlier.
            Item generated = generatedList.Where(x => x.id == itemId).FirstOrDefault();
            if (generated == null)
            {
                // Unknown ids are logged and skipped, and the rest of the list is still processed.
                Item item = GameManager.items.Where(x => x.id == itemId).FirstOrDefault();
                if (item == null)
                {
                    Debug.LogError("Item id non esistente: " + itemId);
                    continue;
                }

                // check on crafting recipes to avoid roll a recipe already taken
                if (item.category == "Recipe" && item.quantity > 0)
                    continue;

                // Clones keep the generated stock apart from the catalogue entries in
                // GameManager.items.
                generated = item.Clone();                
                generatedList.Add(generated);
            }

            // The chance flag and sell value are written again on every increment; with the same
            // inputs they come out the same each time.
            generated.chanceItem = chanceItems;
            generated.quantity++;
            // Fixed items are not given a floor, so a value of 1 with multiplier 0.4 rounds to a
            // sell value of 0 here, while the random branch below gives 1.
            generated.itemSellValue = Mathf.RoundToInt(generated.itemValue * multiplierValue);
        }        

        foreach (RandomItem ri in randomItems)
        {
            // The count is drawn from Utilities.rnd between the entry's quantityMin and
            // quantityMax.
            int randomItemsQty = Utilities.rnd.Next(ri.quantityMin, ri.quantityMax);
            // Candidates must match both category and level, and recipes already held are left out
            // in the same way as in the fixed list.
            List<Item> candidates = new List<Item>(GameManager.items.Where(x => x.category == ri.category && x.level == ri.level && !(x.category == "Recipe" && x.quantity > 0)));
            int candidatesCount = candidates.Count;

            // With no matching candidates the whole random entry adds nothing, whatever count was
            // drawn.
            if (candidatesCount > 0)
            {
                for (int i = 0; i < randomItemsQty; i++)
                {
                    // Draws are independent, so the same candidate can come up more than once and
                    // then stacks into one entry.
                    int candidateIndex = Utilities.rnd.Next(0, candidatesCount);
                    // Matching is by id against the whole generated list, so a random draw can
                    // also add to an entry made from the fixed list.
                    Item generated = generatedList.Where(x => x.id == candidates[candidateIndex].id).FirstOrDefault();

                    if (generated == null)
                    {
                        generated = candidates[candidateIndex].Clone();
                        generatedList.Add(generated);
                    }

                    generated.chanceItem = chanceItems;
                    generated.quantity++;
                    // Random items always sell for at least 1, so a value of 1 with multiplier 0.4
                    // gives 1 rather than 0.
                    generated.itemSellValue = Mathf.Max(Mathf.RoundToInt(generated.itemValue * multiplierValue), 1);
                }
            }
        }
        
        return generatedList;
    }

    /// <summary>
    /// Changes the shared stock; a negative quantity removes units, and every branch except Recipe
    /// stops the count at zero.
    /// </summary>
    public static void AddItemToInventory(string itemId, int quantity)
    {
        // Unknown ids are logged and nothing is changed, including the refresh flag.
        Item item = items.Where(x => x.id == itemId).FirstOrDefault();
        if (item == null)
        {
            Debug.LogError("Item id non esistente: " + itemId);
            return;
        }

        // Resourceable items are not stored themselves; they turn into generatedResourceQty units
        // of another item per unit, so 2 items with a ratio of 3 add 6 units of that resource.
        if (item.category == "Resourceable")
        {
            // The generated resource id must exist in the catalogue, since its quantity is changed
            // without a null check.
            Item resource = items.Where(x => x.id == item.generatedResource).FirstOrDefault();
            resource.quantity += item.generatedResourceQty * quantity;
            if (resource.quantity < 0)
                resource.quantity = 0;
        }
        else if (item.category == "Recipe")
        {
            // A recipe is either held or not, so its quantity is set to 1 whatever amount was
            // passed, including a negative one.
            item.quantity = 1;
        }
        else
        {
            item.quantity += quantity;
            if (item.quantity < 0)
                item.quantity = 0;
        }

        // Crafting combinations listed on the item are marked present on every call, even one with
        // a negative quantity, and each listed id must exist among craftingCombinations.
        if (item.CraftingsAdded.Count > 0)
        {
            foreach (string c in item.CraftingsAdded)
                craftingCombinations.Where(x => x.id == c).FirstOrDefault().isPresent = true;
        }

        refreshResource = true;
    }

    /// <summary>
    /// An unknown id counts as 0 held, and no error is logged.
    /// </summary>
    public static int GetItemQuantity(string itemId)
    {
        Item item = items.Where(x => x.id == itemId).FirstOrDefault();
        return item == null ? 0 : item.quantity;
    }

    /// <summary>
    /// States run 0, 1 and 2, as used by ChangeQuestPhase; an unknown quest id is ignored without a
    /// log.
    /// </summary>
    public static void ChangeQuestState(string questId, int newState)
    {
        Quest quest = quests.Where(x => x.id == questId).FirstOrDefault();
        if (quest != null)
        {
            // Only the step from 0 to 1 sets the current phase to the first one, so the quest must
            // have at least one phase.
            if (quest.state == 0 && newState == 1)
            {
                quest.currentPhaseId = quest.QuestPhases[0].phaseID;
            }

            // State 2 always clears the current phase, whatever state the quest came from.
            if (newState == 2)
            {
                quest.currentPhaseId = string.Empty;
            }

            // Any other transition, such as 1 back to 0, only changes the state number and leaves
            // the phase as it was.
            quest.state = newState;
        }
    }

    /// <summary>
    /// Moves a quest forward one step: state 0 starts it at the first phase, state 1 goes to the
    /// next phase or finishes after the last, and state 2 is left unchanged; the quest id must
    /// exist.
    /// </summary>
    public static void ChangeQuestPhase(string questId)
    {
        Quest quest = quests.Where(x => x.id == questId).FirstOrDefault();
        if (quest.state == 0)
        {
            quest.state = 1;
            quest.currentPhaseId = quest.QuestPhases[0].phaseID;
        }
        else if (quest.state == 1)
        {
            // The position comes from currentPhase; if it is not in the list, IndexOf gives -1 and
            // the quest moves to phase index 0.
            int actualPhase = quest.QuestPhases.IndexOf(quest.currentPhase);

            // Example: with 3 phases, index 1 moves to index 2, and index 2 sets state 2 with no
            // phase.
            if (actualPhase == quest.QuestPhases.Count - 1)
            {
                quest.state = 2;
                quest.currentPhaseId = string.Empty;
            }
            else
            {
                quest.currentPhaseId = quest.QuestPhases[actualPhase + 1].phaseID;
            }
        }
    }

    /// <summary>
    /// Sets the phase id directly without checking that it belongs to the quest or changing its
    /// state.
    /// </summary>
    public static void ChangeQuestPhase(string questId, string newPhase)
    {
        Quest quest = quests.Where(x => x.id == questId).FirstOrDefault();
        if (quest != null)
            quest.currentPhaseId = newPhase;
    }

    public static void PlayClipOnCurrentScene(AudioClip clip)
    {
        PlayClipOnCurrentScene(clip, false);
    }

    /// <summary>
    /// Music and sound effects are muted separately; a muted category returns without playing, and
    /// volume is passed through unchanged.
    /// </summary>
    public static void PlayClipOnCurrentScene(AudioClip clip, bool music)
    {
        if ((music && !musicOff) || (!music && !sfxOff))
        {
            // Playback goes through the map manager while a game is running and through the main
            // menu manager otherwise, so the matching manager must be assigned.
            if (GameManager.inGame)
                mapManager.PlayClip(clip, volume, music);
            else
                mainMenuManager.PlayClip(clip, volume, music);
        }
    }

    /// <summary>
    /// Looks in the active language list first and then in stringsEn, so a missing translation
    /// falls back to that list; if both miss, it logs and returns an empty string.
    /// </summary>
    public static string GetLocalizedString(string stringId)
    {
        LocString resultStr = strings.Where(x => x.id == stringId).FirstOrDefault();

        if (resultStr == null)
        {
            resultStr = stringsEn.Where(x => x.id == stringId).FirstOrDefault();
        }

        if (resultStr == null)
        {
            Debug.LogError("Stringa con id '" + stringId + "' non trovata");
            return string.Empty;
        }

        return GetParsedString(resultStr.value);
    }

    /// <summary>
    /// Each [br] marker becomes the platform's newline, and all other text is returned as it is.
    /// </summary>
    public static string GetParsedString(string originalString)
    {
        return originalString.Replace("[br]", System.Environment.NewLine);
    }

    /// <summary>
    /// Stores the box id, which ResolveMessageBox uses to pick the action, and the text for the
    /// MessageBox scene to display.
    /// </summary>
    public static void ShowMessageBox(string boxId, string boxTxt)
    {
        actualScene = "MessageBox";
        actualMessageBox = boxId;
        actualMessageBoxString = boxTxt;
        SceneManager.LoadScene("MessageBox", LoadSceneMode.Additive);
        SetActiveSceneOnLoad("MessageBox");
    }

    /// <summary>
    /// A response of 1 confirms and runs the action for the stored box; any other value cancels,
    /// makes the scene beneath active again and unloads the box.
    /// </summary>
    public static void ResolveMessageBox(int buttonResponse)
    {
        // Confirming starts the game from character creation even though points are left unspent.
        if (actualMessageBox == "box_pointsAvailable")
        {
            // start da char creation
            actualScene = "CharacterCreation";

            if (buttonResponse == 1)
            {
                SceneManager.UnloadSceneAsync("MessageBox");
                characterCreationManager.StartGameCommand(true);
            }
            else
            {
                characterCreationManager.baseCanvas.GetComponent<CanvasGroupManager>().CanvasGroupActivator("111");
                SceneManager.SetActiveScene(SceneManager.GetSceneByName("CharacterCreation"));
                SceneManager.UnloadSceneAsync("MessageBox");
            }
        }
        else if (actualMessageBox == "box_lootAvailable" || actualMessageBox == "box_tradeAvailable")
        {
            // Confirming closes the inventory, leaving the remaining loot or trade behind.
            actualScene = "Inventory";

            if (buttonResponse == 1)
            {
                SceneManager.UnloadSceneAsync("MessageBox");
                inventoryManager.CloseScene(false);
            }
            else
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName("Inventory"));
                SceneManager.UnloadSceneAsync("MessageBox");
            }
        }
        else if (actualMessageBox == "box_overwriteSave")
        {
            actualScene = "LoadSave";

            // Each slot-based confirmation passes -1, so the slot is read back from
            // slotToOverwrite, stored when the box was shown.
            if (buttonResponse == 1)
            {
                SceneManager.UnloadSceneAsync("MessageBox");
                SaveSlot(-1, true, false);
            }
            else
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName("LoadSave"));
                SceneManager.UnloadSceneAsync("MessageBox");
            }
        }
        else if (actualMessageBox == "box_overwriteGame")
        {
            actualScene = "LoadSave";

            if (buttonResponse == 1)
            {
                SceneManager.UnloadSceneAsync("MessageBox");
                LoadSlot(-1, true);
            }
            else
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName("LoadSave"));
                SceneManager.UnloadSceneAsync("MessageBox");
            }
        }
        else if (actualMessageBox == "box_deleteSaveSlot")
        {
            actualScene = "LoadSave";

            if (buttonResponse == 1)
            {
                SceneManager.UnloadSceneAsync("MessageBox");
                DeleteSlot(-1, true);
            }
            else
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName("LoadSave"));
                SceneManager.UnloadSceneAsync("MessageBox");
            }
        }
        else if (actualMessageBox == "box_exitNoSaveGame")
        {
            actualScene = "MainGame";

            if (buttonResponse == 1)
            {
                SceneManager.UnloadSceneAsync("MessageBox");
                mapManager.GoToMainMenu(true);
            }
            else
            {
                SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
                SceneManager.UnloadSceneAsync("MessageBox");
            }
        }

        // The id is cleared after every call; an id not listed above changes nothing else, and the
        // MessageBox scene stays loaded.
        actualMessageBox = string.Empty;
    }

    /// <summary>
    /// Writes a newly constructed profile through PlayerProfile.SaveToFile; this class passes no
    /// slot data into it.
    /// </summary>
    public static void SaveProfile()
    {
        var pp = new PlayerProfile();
        PlayerProfile.SaveToFile(pp);
    }

    public static void LoadProfile()
    {
        // With no profile file in the persistent data folder, no profile is read and a new one is
        // written below.
        PlayerProfile pp = System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "profile.dat"))
            ? PlayerProfile.LoadFromFile() : null;

        if (pp != null)
        {
            // Profile field slot1 maps to array index 0 and file saveSlot1.dat, and so on up to
            // slot7 at index 6.
            for (int i = 0; i < slots.Length; i++)
            {
                // A slot counts as used only when the profile marks it and its save file still
                // exists on disk.
                slots[0] = pp.slot1 && System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "saveSlot1.dat"));
                slots[1] = pp.slot2 && System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "saveSlot2.dat"));
                slots[2] = pp.slot3 && System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "saveSlot3.dat"));
                slots[3] = pp.slot4 && System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "saveSlot4.dat"));
                slots[4] = pp.slot5 && System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "saveSlot5.dat"));
                slots[5] = pp.slot6 && System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "saveSlot6.dat"));
                slots[6] = pp.slot7 && System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "saveSlot7.dat"));

                slotsName[0] = pp.slot1Name;
                slotsName[1] = pp.slot2Name;
                slotsName[2] = pp.slot3Name;
                slotsName[3] = pp.slot4Name;
                slotsName[4] = pp.slot5Name;
                slotsName[5] = pp.slot6Name;
                slotsName[6] = pp.slot7Name;

                slotsDate[0] = pp.slot1Date;
                slotsDate[1] = pp.slot2Date;
                slotsDate[2] = pp.slot3Date;
                slotsDate[3] = pp.slot4Date;
                slotsDate[4] = pp.slot5Date;
                slotsDate[5] = pp.slot6Date;
                slotsDate[6] = pp.slot7Date;
            }
        }
        else
        {
            // When there is no profile the slot arrays keep their current values.
            SaveProfile();
        }
    }

    /// <summary>
    /// Records the node and camera position that a save will store; saving set to true tells the
    /// LoadSave scene and DeleteSlot to work in save mode.
    /// </summary>
    public static void SaveGame(Vector3 cameraPosition, int actualNodeId, bool showScene = true)
    {
        saving = true;
        inGame = true;
        GameManager.actualNodeId = actualNodeId;
        GameManager.cameraPosition = cameraPosition;

        // With showScene false the state is only recorded and no menu opens.
        if (showScene)
        {
            actualScene = "LoadSave";
            SceneManager.LoadScene("LoadSave", LoadSceneMode.Additive);
            SetActiveSceneOnLoad("LoadSave");
        }
    }

    /// <summary>
    /// Same as SaveGame but in load mode, and the node and camera position are left as they are.
    /// </summary>
    public static void LoadGame(bool showScene = true)
    {
        saving = false;
        inGame = true;

        if (showScene)
        {
            actualScene = "LoadSave";
            SceneManager.LoadScene("LoadSave", LoadSceneMode.Additive);
            SetActiveSceneOnLoad("LoadSave");
        }
    }

    /// <summary>
    /// Slots run from 1 to 7; -1 means the slot remembered from a confirmation box.
    /// </summary>
    public static void SaveSlot(int slot, bool ignoreOverWrite, bool autoSave)
    {
        if (slot == -1)
            slot = slotToOverwrite;

        // An occupied slot needs confirmation unless ignoreOverWrite is set; the confirmation path
        // calls back with -1 and true.
        bool alreadyExist = slots[slot - 1] == true && !ignoreOverWrite;
        
        if (alreadyExist)
        {
            ShowMessageBox("box_overwriteSave", "string_messageBox_overwriteSave");
            slotToOverwrite = slot;
        }
        else
        {
            // lastSaveSlot is updated before the write is tried, so it changes even when the write
            // fails.
            lastSaveSlot = slot;
            PlayerGameSaving pgs = new PlayerGameSaving();
            // A save that could not be written leaves the slot as it was.
            if (!PlayerGameSaving.SaveToFile(pgs, slot)) return;

            slots[slot - 1] = true;
            // An autosave is labelled Autosave; a manual save is labelled with slot - 1, so slot 3
            // shows as Save 2.
            slotsName[slot - 1] = autoSave ? "Autosave" : string.Format("Save {0}", (slot - 1));
            // The timestamp uses local time in yyyyMMdd HHmmss form, and the profile is saved
            // right after so the menu keeps the new label and date.
            slotsDate[slot - 1] = System.DateTime.Now.ToString("yyyyMMdd HHmmss");
            SaveProfile();

            // Autosaves run without the save menu, so only a manual save closes it.
            if (!autoSave)
            {
                loadSaveManager.CloseScene();
            }
        }
    }

    /// <summary>
    /// Loading over a running game that is not over asks first unless ignoreWarning is set, storing
    /// the slot for the confirmation to use.
    /// </summary>
    public static void LoadSlot(int slot, bool ignoreWarning)
    {
        if (slot == -1)
            slot = slotToOverwrite;

        if (GameManager.inGame && !gameOver && !ignoreWarning)
        {
            ShowMessageBox("box_overwriteGame", "string_messageBox_overwriteGame");
            slotToOverwrite = slot;
        }
        else
        {
            // The map scene reads startMapLoadGame and startMapLoadSlot to know it should restore
            // this slot.
            startMapLoadGame = true;
            startMapLoadSlot = slot;
            gameOver = false;
            // Rebuilds all data from XML and the profile before the MainGame scene loads.
            GameManager.StartGame(false);             
            actualScene = "MainGame";            
            // Loaded without Additive, so MainGame replaces every open scene, and refreshCamera is
            // set for the camera to update.
            SceneManager.LoadScene("MainGame");
            refreshCamera = true;
        }
    }

    /// <summary>
    /// Asks before deleting unless ignoreWarning is set; the confirmation path calls back with -1
    /// and true.
    /// </summary>
    public static void DeleteSlot(int slot, bool ignoreWarning)
    {
        if (slot == -1)
            slot = slotToOverwrite;

        if (!ignoreWarning)
        {
            ShowMessageBox("box_deleteSaveSlot", "string_messageBox_deleteSaveSlot");
            slotToOverwrite = slot;
        }
        else
        {
            // Only the profile entry is cleared, and the save file is kept; with the flag false,
            // LoadProfile treats the slot as empty.
            slots[slot - 1] = false;
            slotsName[slot - 1] = string.Empty;
            slotsDate[slot - 1] = string.Empty;
            SaveProfile();
            // The menu is redrawn in the same mode it was opened in, so the saving flag must still
            // match that mode.
            if (saving)
                loadSaveManager.ShowSave();
            else
                loadSaveManager.ShowLoad();
        }
    }

    /// <summary>
    /// Counts units, not distinct items: 3 of one item and 2 of another occupy 5 slots.
    /// </summary>
    public static int inventoryOccupiedSlots
    {
        get
        {
            // Only the Resource category is left out; every other category, including Resourceable
            // and Recipe, adds its quantity.
            return items.Where(x => x.category != "Resource").Sum(x => x.quantity);
        }
    }
}
