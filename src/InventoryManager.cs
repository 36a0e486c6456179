/*
 * Runs the inventory scene. On start it reads the shared GameManager state to choose the shown
 * character and build slots for owned items and recipes. Depending on
 * GameManager.actualInventoryMode it also fills a loot grid from the current place or the beaten
 * enemy, or a trader's store. RefreshInventory rebuilds the grids by destroying every tracked slot
 * object and calling CreateSlotsAndItems again, so lasting state lives on the Item objects and in
 * the pending lists loot, purchasedItems and selledItems, not in the UI. Drops reach CanDropEquip,
 * which equips, fills crafting slots, takes loot, stages trade entries or discards, then
 * refreshes. Trades stay pending until FinalizeTrade commits them, and CloseScene either warns
 * about leftovers or undoes pending trades and returns to MainGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class InventoryManager : MonoBehaviour
{
	/// <summary>
	/// Start moves this object to the main camera's position, so this scene's camera frames the
	/// same view.
	/// </summary>
	public GameObject localCamera;

	[Header("Gestione inventario")]
	public int actualView = 0;
	public int inventoryMode = 0;

	[Header("Prefab")]
	public GameObject prefabInventorySlot;
	public GameObject actionPrefab;

	[Header("Switch buttons")]
	public GameObject charactersPanelButton;
	public GameObject craftingPanelButton;
	public GameObject endFightPanelButton;
	public GameObject endHuntingPanelButton;
	public GameObject endScavengingPanelButton;
	public GameObject tradePanelButton;

	[Header("Pannello inventario")]
	public GameObject inventoryGrid;
	public GameObject inventoryContentGrid;
	public GameObject slotsNumber;
	public GameObject trashCan;
	public GameObject inventoryCanvas;
	public GameObject foodImage;
	public GameObject bulletsImage;
	public GameObject medicinesImage;

	// Aggiorna la quantità di risorse durante la partita (per evitare aggiornamenti vari e inutili)
	public bool refreshResource;

	// Gestione dello spazio inventario
	public int inventorySlots;
	/// <summary>
	/// Slots in use, counting pending purchases. UpdateSlotsNumber recomputes it, and every loot,
	/// trade and lock decision compares it with inventorySlots.
	/// </summary>
	public int actualOccupiedSlot = 0;

	// Gestione dei bottini
	public List<Item> loot = new List<Item>();
	/// <summary>
	/// Staged purchases, one unit per entry as CanDropEquip builds them. They take inventory space
	/// at once but reach the inventory only in FinalizeTrade, and CloseScene hands them back to the
	/// trader.
	/// </summary>
	public List<Item> purchasedItems = new List<Item>();
	/// <summary>
	/// Staged sales, one unit per entry. The player's own item quantity is lowered as soon as an
	/// entry is added, and CloseScene restores it if the trade is never finalized.
	/// </summary>
	public List<Item> selledItems = new List<Item>();

	[Header("Pannello equipaggiamento")]
	public GameObject characterPanel;
	public GameObject slotArmor;
	public GameObject slotWeapon1;
	public GameObject slotWeapon2;
	public GameObject characterName;
	public GameObject characterAvatar;
	public GameObject skillMeleeValue;
	public GameObject skillBowValue;
	public GameObject skillFirearmsValue;
	public GameObject characterActionsSlots;
	public GameObject meleeActionsSlots;
	public GameObject bowActionsSlots;
	public GameObject firearmsActionsSlots;
	public GameObject armorActionsSlots;
	public GameObject firstWeaponActionsSlots;
	public GameObject secondWeaponActionsSlots;

	[Header("Pannello crafting")]
	public GameObject craftingPanel;
	public GameObject slotCrafting1;
	public GameObject slotCrafting2;
	public GameObject slotCraftingResult;
	public GameObject craftingButton;
	public GameObject recipesContentGrid;

	[Header("Pannello fine evento")]
	public GameObject endEventPanel;
	public GameObject endEventLootGrid;
	public GameObject endFightImage;
	public GameObject endHuntImage;
	public GameObject endScavengingImage;
	public GameObject[] endEventAvatars;
	public GameObject endEventTitle;
	public GameObject endEventMessage;
	public GameObject buttonTakeAll;

	[Header("Pannello mercante")]
	public GameObject traderPanel;
	public GameObject traderGrid;
	public GameObject traderContentGrid;
	public GameObject traderName;
	public GameObject traderAvatar;
	public GameObject buttonTrade;
	public GameObject giveValue;
	public GameObject takeValue;

	// Gestione dei totali attuali dei baratti
	public int actualGiveValue;
	/// <summary>
	/// Running trade totals in bullets. actualGiveValue adds the store price of each staged
	/// purchase. actualTakeValue moves by itemBuyValue as sale entries are added or taken back. The
	/// balance below is always recomputed as owned bullets + take − give, and FinalizeTrade resets
	/// both totals to 0.
	/// </summary>
	public int actualTakeValue;

	// Bilancio attuale del baratto
	public int actualBulletBalance;

	// Mercante corrente (in caso di baratto)
	public Trader actualTrader;

	[Header("Info personaggio corrente")]
	public bool slotArmorFull = false;
	/// <summary>
	/// These flags mirror whether a slot shows an item. DrawItemInSlot always returns true and
	/// DrawItemOutSlot always returns false, and their results are stored here; CanDropEquip reads
	/// the flags to choose slots when auto-placing.
	/// </summary>
	public bool slotWeapon1Full = false;
	public bool slotWeapon2Full = false;
	public bool slotCrafting1Full = false;
	public bool slotCrafting2Full = false;

	// Personaggio visualizzato
	public Character actualCharacter;

	// Lista di oggetti/slot che possono essere mostrati
    public List<GameObject> inventoryItemsObjects;
    /// <summary>
    /// Slot objects created by CreateSlotsAndItems for each grid. They are kept so RefreshInventory
    /// can destroy them before recreating them.
    /// </summary>
    public List<GameObject> lootObjects;
    public List<GameObject> traderObjects;
    public List<GameObject> recipesObjects;

	// Gestione di quali azioni mostrare in base all'equipaggiamento del personaggio
    public List<GameObject> characterActionsSlotsObjects;
    /// <summary>
    /// Icon objects for each action row. ShowActions clears a row's list before refilling it, so a
    /// redraw never stacks icons.
    /// </summary>
    public List<GameObject> meleeActionsSlotsObjects;
    public List<GameObject> bowActionsSlotsObjects;
    public List<GameObject> firearmsActionsSlotsObjects;
    public List<GameObject> armorActionsSlotsObjects;
    public List<GameObject> firstWeaponActionsSlotsObjects;
    public List<GameObject> secondWeaponActionsSlotsObjects;

	// Gestione dei personaggi possibili nell'inventario
	public List<Character> inventoryCharacters;
	/// <summary>
	/// Position in inventoryCharacters, not a character id. CharacterNext and CharacterPrevious
	/// wrap it around that list.
	/// </summary>
	public int actualCharacterId;

	[Header("Tooltip")]
	public GameObject tooltipPrefab;
	public GameObject tooltipParent;

	// Per la temporizzazione dell'apparizione del tooltip
	bool timingShowTooltip = false;
	/// <summary>
	/// Seconds left before the current tooltip is revealed. Update counts it down only while
	/// timingShowTooltip is set.
	/// </summary>
	float timerTooltip = 0;
	GameObject actualTooltip;

	#region Common
	void Awake()
	{
		// The static registration lets other scripts call back into this instance. The lists are
		// created here so they exist before Start fills them.
		GameManager.inventoryManager = this;

		inventoryItemsObjects = new List<GameObject>();
		lootObjects = new List<GameObject>();
		traderObjects = new List<GameObject>();
	}

	// Use this for initialization
	void Start()
	{
		// Telecamera
		localCamera.transform.position = Camera.main.transform.position;

		// Pending loot and trade lists start empty every time the scene opens.
		loot = new List<Item>();
		purchasedItems = new List<Item>();
		selledItems = new List<Item>();

		// Personaggio iniziale da visualizzare
		if (String.IsNullOrEmpty(GameManager.actualInventoryCharacterId))
		{
			// If no character was requested, the player character (isPlayer) is shown.
			GameManager.actualInventoryCharacterId = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault().id;
		}
		actualCharacter = GameManager.characters.Where(x => x.id == GameManager.actualInventoryCharacterId).FirstOrDefault();
		// Present characters, player first, then by order. CharacterNext and CharacterPrevious
		// cycle through this order, and actualCharacterId is the shown character's position in it.
		inventoryCharacters = GameManager.characters.Where(x => x.isPresent).OrderByDescending(x => x.isPlayer).ThenBy(x => x.order).ToList();
		actualCharacterId = inventoryCharacters.IndexOf(actualCharacter);

		// Mercante corrente
		actualTrader = GameManager.traders.Where(x => x.id == GameManager.actualTraderId).FirstOrDefault();
		// Nothing is staged yet, so the balance equals the bullets owned.
		actualBulletBalance = GameManager.GetItemQuantity("item_bullets");

		// Inventario
		inventorySlots = GameManager.startingInventorySlots;
		actualOccupiedSlot = GameManager.inventoryOccupiedSlots;
		// Recipes get their own grid below. Resources and zero-quantity items are filtered out
		// inside CreateSlotsAndItems.
		CreateSlotsAndItems(inventoryContentGrid, GameManager.items.Where(x => x.category != "Recipe").ToList(), inventoryItemsObjects, (int)InventoryPanels.Inventory);
		UpdateSlotsNumber();
		// Makes the first Update fill in the food, bullets and medicines counts.
		refreshResource = true;

		// Ricette
		CreateSlotsAndItems(recipesContentGrid, GameManager.items.Where(x => x.category == "Recipe").ToList(), recipesObjects, (int)InventoryPanels.Crafting);

		// Bottino/mercato
		if (GameManager.actualInventoryMode == (int)InventoryModes.Inventory)
		{
			// Visualizzazione inventario
			endFightPanelButton.SetActive(false);
			endHuntingPanelButton.SetActive(false);
			endScavengingPanelButton.SetActive(false);
			tradePanelButton.SetActive(false);
			// Plain inventory mode hides every end-event and trade tab and opens on the characters
			// tab.
			charactersPanelButton.GetComponent<Toggle>().isOn = true;
		}
		if (GameManager.actualInventoryMode == (int)InventoryModes.Hunting)
		{
			// Visualizzazione caccia
			endFightPanelButton.SetActive(false);
			endScavengingPanelButton.SetActive(false);
			tradePanelButton.SetActive(false);
			// Hunting keeps only its own end-event tab visible and takes its title from the
			// localized strings.
			endEventTitle.GetComponent<Text>().text = GameManager.GetLocalizedString("string_inventoryEndHuntTitle");

			MapPlace mp = GameManager.mapManager.actualPlace;
			// One loot package of the current place is picked uniformly at random and expanded by
			// UnfoldLoot. Next excludes its upper bound, so 3 packages give an index from 0 to 2.
			int randomize = Utilities.rnd.Next(0, mp.lootPackages.Count);
			loot = GameManager.UnfoldLoot(mp.lootPackages[randomize], false);

			// Bottino da probabilità aggiuntive
			if (mp.unlockLootPackagesChance && mp.lootPackagesChance.Count > 0)
			{
				// The chance loot is granted once. The unlock flag is cleared and chanceLoot is
				// emptied right after it is appended, so a later visit gets none unless both are
				// set again.
				mp.unlockLootPackagesChance = false;
				loot.AddRange(mp.chanceLoot);
				mp.chanceLoot.Clear();
			}

			CreateSlotsAndItems(endEventLootGrid, loot, lootObjects, GameManager.actualInventoryMode);

			// Messaggio di fine attività
			if (mp.flavor != null && mp.flavor.flavorStrings.Count > 0)
			{
				int numSentences = mp.flavor.flavorStrings.Count;
				// Picks one flavor sentence at random: with 4 sentences the index runs from 0 to
				// 3.
				int randm = Utilities.rnd.Next(0, numSentences);
				endEventMessage.GetComponentInChildren<Text>().text = GameManager.GetLocalizedString(mp.flavor.flavorStrings[randm]);
			}
			endHuntingPanelButton.GetComponent<Toggle>().isOn = true;

			// Chiudi scena Caccia/raccolta
			if (SceneManager.GetSceneByName("HuntingScavenging").isLoaded)
			{
				// The hunting/scavenging scene is unloaded only when it is actually loaded.
				SceneManager.UnloadSceneAsync("HuntingScavenging");
			}
		}
		if (GameManager.actualInventoryMode == (int)InventoryModes.Scavenging)
		{
			// Visualizzazione raccolta
			endFightPanelButton.SetActive(false);
			endHuntingPanelButton.SetActive(false);
			tradePanelButton.SetActive(false);
			endEventTitle.GetComponent<Text>().text = GameManager.GetLocalizedString("string_inventoryEndScavengingTitle");

			// Follows the same flow as hunting: a random place package, the one-time chance loot,
			// the loot grid, a random flavor line, and unloading the hunting/scavenging scene.
			MapPlace mp = GameManager.mapManager.actualPlace;
			int numPackages = mp.lootPackages.Count;
			int randomize = Utilities.rnd.Next(0, numPackages);

			// Bottino normale
			loot = GameManager.UnfoldLoot(mp.lootPackages[randomize], false);

			// Bottino da probabilità aggiuntive
			if (mp.unlockLootPackagesChance && mp.lootPackagesChance.Count > 0)
			{
				mp.unlockLootPackagesChance = false;
				loot.AddRange(mp.chanceLoot);
				mp.chanceLoot.Clear();
			}

			CreateSlotsAndItems(endEventLootGrid, loot, lootObjects, GameManager.actualInventoryMode);

			// Messaggio di fine attività
			if (mp.flavor != null && mp.flavor.flavorStrings.Count > 0)
			{
				int numSentences = mp.flavor.flavorStrings.Count;
				int randm = Utilities.rnd.Next(0, numSentences);
				endEventMessage.GetComponentInChildren<Text>().text = GameManager.GetLocalizedString(mp.flavor.flavorStrings[randm]);
			}
			endScavengingPanelButton.GetComponent<Toggle>().isOn = true;

			// Chiudi scena Caccia/raccolta
			if (SceneManager.GetSceneByName("HuntingScavenging").isLoaded)
			{
				SceneManager.UnloadSceneAsync("HuntingScavenging");
			}
		}
		if (GameManager.actualInventoryMode == (int)InventoryModes.FightEnd)
		{
			// Visualizzazione fine combattimento
			endHuntingPanelButton.SetActive(false);
			endScavengingPanelButton.SetActive(false);
			tradePanelButton.SetActive(false);
			endEventTitle.GetComponent<Text>().text = GameManager.GetLocalizedString("string_inventoryEndFightTitle");
			// Cleared first so a fight outside an event shows no message; an event fight may fill
			// it below.
			endEventMessage.GetComponent<Text>().text = String.Empty;

			// Trova il nemico che ha perso
			Enemy en = GameManager.enemies.Where(x => x.id == GameManager.actualFightId).FirstOrDefault();
			// Loot from the enemy matching actualFightId comes first. An event fight then appends
			// a random package from the current place, plus its chance loot.
			int randomize = Utilities.rnd.Next(0, en.lootPackages.Count);

			// Bottino normale
			loot = GameManager.UnfoldLoot(en.lootPackages[randomize], false);

			// Bottino da combattimento da evento
			if (GameManager.actualFightIsFromEvent)
			{
				MapPlace mp = GameManager.mapManager.actualPlace;
				randomize = Utilities.rnd.Next(0, mp.lootPackages.Count);
				loot.AddRange(GameManager.UnfoldLoot(mp.lootPackages[randomize], false));

				// Bottino da probabilità aggiuntive
				if (mp.unlockLootPackagesChance && mp.lootPackagesChance.Count > 0)
				{
					mp.unlockLootPackagesChance = false;
					loot.AddRange(mp.chanceLoot);
					mp.chanceLoot.Clear();
				}

				// Messaggio di fine attività
				if (mp.flavor != null && mp.flavor.flavorStrings.Count > 0)
				{
					int numSentences = mp.flavor.flavorStrings.Count;
					int randm = Utilities.rnd.Next(0, numSentences);
					endEventMessage.GetComponentInChildren<Text>().text = GameManager.GetLocalizedString(mp.flavor.flavorStrings[randm]);
				}
			}

			CreateSlotsAndItems(endEventLootGrid, loot, lootObjects, GameManager.actualInventoryMode);
			endFightPanelButton.GetComponent<Toggle>().isOn = true;

			// Chiudi scena Combattimenti
			SceneManager.UnloadSceneAsync("Fights");
		}
		if (GameManager.actualInventoryMode == (int)InventoryModes.Trading)
		{
			// Visualizzazione baratto
			endFightPanelButton.SetActive(false);
			endHuntingPanelButton.SetActive(false);
			endScavengingPanelButton.SetActive(false);

			// Trading shows the trader's name and avatar and keeps only the trade tab among the
			// mode tabs.
			traderName.GetComponent<Text>().text = actualTrader.name;
			traderAvatar.GetComponent<RawImage>().texture = actualTrader.avatar;

			// A timeRespawn of 0 makes CreateStore restock the store, and the timer restarts from
			// GameManager.timeRespawnTrader.
			if (actualTrader.timeRespawn == 0)
			{
				actualTrader.CreateStore();
				actualTrader.timeRespawn = GameManager.timeRespawnTrader;
			}

			// The store is drawn as it is. Prices and lock states are set per item in
			// CreateSlotsAndItems against the current balance.
			CreateSlotsAndItems(traderContentGrid, actualTrader.Store, traderObjects, GameManager.actualInventoryMode);
			tradePanelButton.GetComponent<Toggle>().isOn = true;
			// With both pending lists still empty, this rebuild also leaves the trade button
			// non-interactable.
			RefreshInventory();
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Tooltip
		if (timingShowTooltip)
		{
			// Counts down by frame time. At zero or below the flag is cleared first, so
			// ShowTooltip runs once per SetTooltip.
			if (timerTooltip > 0)
			{
				timerTooltip -= Time.deltaTime;
			}
			else
			{
				timingShowTooltip = false;
				ShowTooltip();
			}
		}

		// Quantità risorse
		if (refreshResource)
		{
			// Clearing the flag before reading means the three counts refresh once per request,
			// however many callers set it in the same frame.
			refreshResource = false;
			foodImage.GetComponentInChildren<Text>().text = GameManager.GetItemQuantity("item_food").ToString();
			bulletsImage.GetComponentInChildren<Text>().text = GameManager.GetItemQuantity("item_bullets").ToString();
			medicinesImage.GetComponentInChildren<Text>().text = GameManager.GetItemQuantity("item_medicines").ToString();
		}

		// Exit
		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.I))
		{
			// The key closes the scene only while the inventory is the active scene. Passing true
			// lets leftover loot or trades raise a warning instead.
			if (GameManager.actualScene == "Inventory")
			{
				CloseScene(true);
			}
		}
	}
	#endregion

	#region Inventory General
	/// <summary>
	/// With warnPending true, leftover loot is checked before pending trades, one message box is
	/// shown and nothing else happens. With false, the scene closes even with loot left, and any
	/// pending trades are undone instead of committed.
	/// </summary>
	public void CloseScene(bool warnPending)
	{
		// Attiva un warning se ci sono elementi nel bottino rimasti non presi
		if (loot.Sum(i => i.quantity) > 0 && warnPending)
		{
			GameManager.ShowMessageBox("box_lootAvailable", "string_messageBox_lootsAvailable");
		}
		else if ((purchasedItems.Sum(i => i.quantity) > 0 || selledItems.Sum(i => i.quantity) > 0) && warnPending)
		{
			GameManager.ShowMessageBox("box_tradeAvailable", "string_messageBox_tradeAvailable");
		}
		else
		{
			// Tells GameManager to refresh the characters once the inventory closes.
			GameManager.refreshCharacters = true;
			// Quest progress only applies after hunting or scavenging at a place marked
			// questTarget. The first quest whose current phase targets this place's refNodeId and
			// id starts its target dialogue if it has one, then advances a phase. actualPlace is
			// cleared for any such place, with or without a matching quest.
			MapPlace mp = GameManager.mapManager.actualPlace;

			// Controlla se è stata una caccia/raccolta con quest di destinazione
			if ((GameManager.actualInventoryMode == (int)InventoryModes.Hunting ||
			    GameManager.actualInventoryMode == (int)InventoryModes.Scavenging) && mp != null && mp.questTarget)
			{
				// Controlla se questa è la destinazione di una quest
				Quest qt = GameManager.quests.Where(x => x.currentPhase != null && x.currentPhase.phaseTarget == mp.refNodeId && x.currentPhase.phaseTargetPlace == mp.id).FirstOrDefault();

				if (qt != null)
				{
					// Se c'è un dialogo da far partire, lancialo
					if (!String.IsNullOrEmpty(qt.currentPhase.phaseTargetDialogue))
					{
						GameManager.StartDialogue(qt.currentPhase.phaseTargetDialogue, (int)DialoguePosition.Full);
					}

					// Cambia la fase della quest
					GameManager.ChangeQuestPhase(qt.id);
				}

				GameManager.mapManager.actualPlace = null;
			}

			// Controlla se è stato un combattimento con un nemico che ha un dialogo finale
			if (GameManager.actualInventoryMode == (int)InventoryModes.FightEnd)
			{
				// Trova il nemico che ha perso
				Enemy en = GameManager.enemies.Where(x => x.id == GameManager.actualFightId).FirstOrDefault();

				// Partenza del dialogo
				if (!String.IsNullOrEmpty(en.endFightDialogue))
				{
					// An enemy with an endFightDialogue starts it on close. It is looked up by the
					// same actualFightId that Start used for the loot.
					GameManager.StartDialogue(en.endFightDialogue, (int)DialoguePosition.Full);
				}
			}

			// Controlla se è stato un baratto: deve ridare tutto alla fine
			if (GameManager.actualInventoryMode == (int)InventoryModes.Trading)
			{
				// Elementi comprati
				for (int i = purchasedItems.Count - 1; i >= 0; i--)
				{
					// Walks backwards because entries are removed inside the loop. Each entry
					// holds one unit, so exactly one unit goes back to the matching store item,
					// which is unlocked again.
					Item itemPlayer = purchasedItems[i];
					
					// Ridai l'oggetto acquisito al negoziante
					Item itemTrader = actualTrader.Store.Where(x => x.id == itemPlayer.id).FirstOrDefault();
					itemTrader.quantity++;
					itemTrader.slotState = (int)SlotStates.Empty;
					
					// Rimuovi l'oggetto dalla lista degli acquisti
					purchasedItems.Remove(itemPlayer);
				}

				// Elementi venduti
				for (int i = selledItems.Count - 1; i >= 0; i--)
				{
					// Each sold entry returns one unit to the player's own item in
					// GameManager.items, undoing the decrement made when it was offered.
					Item itemTrader = selledItems[i];
					
					// Ridai l'oggetto venduto al mercante
					Item itemPlayer = GameManager.items.Where(x => x.id == itemTrader.id).FirstOrDefault();
					itemPlayer.quantity++;
					itemPlayer.slotState = (int)SlotStates.Empty;
					
					// Rimuovi l'oggetto dalla lista venduti
					selledItems.Remove(itemTrader);
				}
			}

			// Clearing the requested character makes the next opening fall back to the player.
			// MainGame becomes the active scene before this one is unloaded.
			GameManager.actualInventoryCharacterId = String.Empty;
			GameManager.actualScene = "MainGame";
			SceneManager.SetActiveScene(SceneManager.GetSceneByName("MainGame"));
			SceneManager.UnloadSceneAsync("Inventory");
		}
	}

	public void UpdateSlotsNumber()
	{
		// Staged purchases count against capacity before the trade is finalized, except
		// Resourceable ones. Staging enough of them can fill the inventory and lock further stock.
		actualOccupiedSlot = GameManager.inventoryOccupiedSlots + purchasedItems.Where(x => x.category != "Resourceable").Sum(x => x.quantity);
		// The localized format gets the occupied count first, then the capacity.
		string newText = String.Format(GameManager.GetLocalizedString("string_inventorySlots"), actualOccupiedSlot, inventorySlots);
		slotsNumber.GetComponent<Text>().text = newText;
		// With 20 slots and a threshold of 3: 20 or more is red, 17 to 19 is yellow, 16 or fewer
		// is white.
		slotsNumber.GetComponent<Text>().color = (actualOccupiedSlot >= inventorySlots) ? Color.red : (actualOccupiedSlot >= inventorySlots - GameManager.thresholdAlertInventory) ? Color.yellow : Color.white;
	}

    /// <summary>
    /// Makes one slot prefab per item whose category is not Resource and whose quantity is above
    /// zero, tracks it in containerGOItems and wires its controllers. The item's slotState is set
    /// from the panel type first, so the state lives on the Item objects. Recipe items expand into
    /// a group of slots for each present crafting combination they add.
    /// </summary>
    void CreateSlotsAndItems(GameObject container, List<Item> containerItems, List<GameObject> containerGOItems, int containerPanelType)
    {
		foreach (Item i in containerItems.Where(x => x.category != "Resource" && x.quantity > 0))
        {
            bool firstTime = true;
            int doubleItem = 0;
            // Per gli oggetti combinati deve creare 3 slot
            List<CraftingCombination> cc = new List<CraftingCombination>();
            if (containerPanelType == (int)InventoryPanels.Inventory && actualView == (int)InventoryModes.Trading && actualTrader != null)
            {
                // In trade view, the player's items get a buy value of itemValue × multiplierBuy,
                // rounded but never below 1. itemValue 2 with a multiplier of 0.2 gives 0.4, which
                // rounds to 0 and is raised to 1.
                i.itemBuyValue = Mathf.Max(Mathf.RoundToInt(i.itemValue * actualTrader.multiplierBuy), 1);
            }
            if (containerPanelType == (int)InventoryPanels.Trading)
            {
                // Controlla gli stati dell'oggetto in negoziazione
				if (i.slotState == (int)SlotStates.Empty || i.slotState == (int)SlotStates.Lock)
                {
					// Trader stock in the Empty or Lock state locks when its price exceeds the
					// current balance or the inventory is full, and unlocks otherwise. A price of
					// 8 against a balance of 5 locks it.
					i.slotState = (i.itemSellValue > actualBulletBalance || actualOccupiedSlot >= inventorySlots) ? (int)SlotStates.Lock : (int)SlotStates.Empty;
                }
				if (i.slotState == (int)SlotStates.TradeSlot || i.slotState == (int)SlotStates.WalletSlot)
                {
					// Staged entries move only between TradeSlot and WalletSlot, depending on
					// whether the inventory is full. They never enter the Lock/Empty cycle above.
					i.slotState = (actualOccupiedSlot >= inventorySlots) ? (int)SlotStates.WalletSlot : (int)SlotStates.TradeSlot;
                }
            }
			if (containerPanelType == (int)InventoryModes.Hunting || containerPanelType == (int)InventoryModes.Scavenging || containerPanelType == (int)InventoryModes.FightEnd)
            {
				// Loot slots lock while the inventory is full. Here the panel type is the
				// inventory mode passed in from Start and RefreshInventory.
				i.slotState = (actualOccupiedSlot >= inventorySlots) ? (int)SlotStates.Lock : (int)SlotStates.Empty;
            }

			if (containerPanelType == (int)InventoryPanels.Crafting)
            {
                firstTime = false;

                // Per il crafting
                cc = GameManager.craftingCombinations.Where(x => i.CraftingsAdded.Contains(x.id) && x.isPresent).ToList();
				// Each present combination the recipe adds yields Num slots. Two combinations give
				// 2 × Num passes of the loop below.
				doubleItem = cc.Count * (int)CraftingStates.Num;
            }


			// firstTime gives non-recipe items, whose doubleItem stays 0, exactly one pass. Recipe
			// items loop only while doubleItem counts down, so a recipe with no present
			// combination gets no slot at all.
			while (doubleItem > 0 || firstTime)
            {
				firstTime = false;
				// Non-recipe slots hold the very Item from the source list, not a copy. slotState
				// changes made through a slot therefore outlast the next rebuild.
				Item cloneI = i;

				// modStep picks which part of the combination at cc[0] this pass shows. The parts
				// are fresh clones, so their states never touch the inventory items.
				int modStep = doubleItem % (int)CraftingStates.Num;
				Item firstItem = cc.Count == 0 ? null : GameManager.items.Where(x => x.id == cc[0].Items[0]).FirstOrDefault().Clone();
				Item secondItem = cc.Count == 0 ? null : GameManager.items.Where(x => x.id == cc[0].Items[1]).FirstOrDefault().Clone();
				Item resultItem = cc.Count == 0 ? null : GameManager.items.Where(x => x.id == cc[0].result).FirstOrDefault().Clone();
                if (containerPanelType == (int)InventoryPanels.Crafting && doubleItem > 0)
                {
                    cloneI = (modStep == (int)CraftingStates.FirstItemStep) ? firstItem :
                    (modStep == (int)CraftingStates.SecondItemStep) ? secondItem : resultItem;
                }

				GameObject go = Instantiate(prefabInventorySlot, container.transform);
                // Slot names tell loot, trader, recipe and inventory slots apart.
                go.name = (containerPanelType == (int)InventoryModes.Hunting || containerPanelType == (int)InventoryModes.Scavenging || containerPanelType == (int)InventoryModes.FightEnd) ? "endEventSlot" : (containerPanelType == (int)InventoryPanels.Trading) ? "traderSlot" : (containerPanelType == (int)InventoryPanels.Crafting) ? "recipeSlot" : "inventorySlot";
                // Copies the container's scale so the slot matches the grid.
                go.transform.localScale = container.transform.localScale;
                containerGOItems.Add(go);

                InventorySlotController isc = go.GetComponent<InventorySlotController>();
                if (isc != null)
                {
                    isc.inventoryCanvas = inventoryCanvas;
                    isc.inventoryPanel = containerPanelType;
					if (containerPanelType == (int)InventoryPanels.Crafting && doubleItem > 0)
                    {
                        isc.craftingCombination = cc[0];

						// Both ingredients show Empty when the recipe can be made now: two
						// different items each owned, or at least two of the same item. Otherwise
						// an ingredient shows Available if owned and Lock if not. The result slot
						// uses the same test for Empty or Lock, and it also drops cc[0] so the
						// next passes use the following combination.
						if (modStep == (int)CraftingStates.FirstItemStep || modStep == (int)CraftingStates.SecondItemStep)
                        {
                            // Indica che l'oggetto è attivo o disabilitato per il crafting
							cloneI.slotState = (firstItem.id != secondItem.id && GameManager.GetItemQuantity(firstItem.id) > 0 && GameManager.GetItemQuantity(secondItem.id) > 0
                                || firstItem.id == secondItem.id && GameManager.GetItemQuantity(firstItem.id) > 1) ? (int)SlotStates.Empty : (GameManager.GetItemQuantity(cloneI.id) > 0) ? (int)SlotStates.Available : (int)SlotStates.Lock;
                        }
                        else
                        {
                            // Setta lo stato del risultato
                            cc.RemoveAt(0);
							cloneI.slotState = (firstItem.id != secondItem.id && GameManager.GetItemQuantity(firstItem.id) > 0 && GameManager.GetItemQuantity(secondItem.id) > 0
                                || firstItem.id == secondItem.id && GameManager.GetItemQuantity(firstItem.id) > 1) ? (int)SlotStates.Empty : (int)SlotStates.Lock;
                        }
                        // Each slot uses up one step. Once the result slot has removed its
                        // combination, the countdown carries on into the next one.
                        doubleItem--;
                    }

                    isc.containedObj = cloneI;
                    // The controller's own state comes from the item's GetSlotState for this
                    // panel.
                    isc.slotState = cloneI.GetSlotState(containerPanelType);
                }
                ItemController ic = go.GetComponentInChildren<ItemController>(true);
                if (ic != null)
                {
                    ic.item = cloneI;
                }
                // Only the child RawImage named InnerItem shows the icon, and it is switched on
                // here if it was off.
                RawImage ri = go.GetComponentsInChildren<RawImage>(true).Where(x => x.name == "InnerItem").FirstOrDefault();
                if (ri != null)
                {
                    ri.gameObject.SetActive(true);
                    ri.texture = cloneI.icon;
                }
            }
        }
    }

    /// <summary>
    /// Destroys and recreates every grid from current data, so any change to quantities, pending
    /// lists or slotState shows up only after a call here. It also resets the trade and take-all
    /// buttons.
    /// </summary>
    public void RefreshInventory()
    {
        // Rimuovo tutti gli oggetti dell'inventario
        foreach (GameObject go in inventoryItemsObjects)
        {
            Destroy(go);
        }
        inventoryItemsObjects.Clear();
		// The player's grid is rebuilt from all non-recipe items, with pending purchases appended
		// after them as separate slots.
		CreateSlotsAndItems(inventoryContentGrid, GameManager.items.Where(x => x.category != "Recipe").ToList(), inventoryItemsObjects, (int)InventoryPanels.Inventory);
		CreateSlotsAndItems(inventoryContentGrid, purchasedItems, inventoryItemsObjects, (int)InventoryPanels.Inventory);
		UpdateSlotsNumber();
		// A trade can be confirmed only with something staged and a non-negative balance.
		// FinalizeTrade checks the same balance again.
		buttonTrade.GetComponent<Button>().interactable = (purchasedItems.Sum(i => i.quantity) > 0 || selledItems.Sum(i => i.quantity) > 0) && actualBulletBalance >= 0;
		
		// Rimuovo tutti gli oggetti del crafting
        foreach (GameObject go in recipesObjects)
        {
            Destroy(go);
        }
        recipesObjects.Clear();
		// Recipe slots are rebuilt too, so their ingredient states follow the current quantities.
		CreateSlotsAndItems(recipesContentGrid, GameManager.items.Where(x => x.category == "Recipe").ToList(), recipesObjects, (int)InventoryPanels.Crafting);

        // rimuovo tutti gli oggetti dal contenitore di evento
        if (actualView == (int)InventoryModes.Hunting || actualView == (int)InventoryModes.Scavenging || actualView == (int)InventoryModes.FightEnd)
        {
            foreach (GameObject go in lootObjects)
            {
                Destroy(go);
            }
            lootObjects.Clear();
            CreateSlotsAndItems(endEventLootGrid, loot, lootObjects, GameManager.actualInventoryMode);

            // Abilita pulsante takeAll controllando se ci sono risorse nel loot
            buttonTakeAll.GetComponent<Button>().interactable = loot.Where(i => i.category != "Resourceable").Sum(i => i.quantity) > 0 && actualOccupiedSlot < inventorySlots || (loot.Where(i => i.category == "Resourceable").Sum(i => i.quantity) > 0);
        }
        else if (actualView == (int)InventoryModes.Trading)
        {
            // rimuovo tutti gli oggetti dal contenitore di barattoStore
            foreach (GameObject go in traderObjects)
            {
                Destroy(go);
            }
            traderObjects.Clear();
			// The trader grid shows store stock first, then the player's staged sales.
			CreateSlotsAndItems(traderContentGrid, actualTrader.Store, traderObjects, GameManager.actualInventoryMode);
			CreateSlotsAndItems(traderContentGrid, selledItems, traderObjects, GameManager.actualInventoryMode);
		}
    }

    public void MakeCharacterView()
    {
        // Visualizza il personaggio corrente
        Text tCharacterName = characterName.GetComponent<Text>();
        // A skill the character lacks counts as level 0 and is shown as 0.
        tCharacterName.text = GameManager.GetLocalizedString(actualCharacter.description);
        RawImage rCharacterAvatar = characterAvatar.GetComponent<RawImage>();
        rCharacterAvatar.texture = actualCharacter.avatar;
		Skill meleeSkill = actualCharacter == null ? null : actualCharacter.Skills.Where(x => x.id == "skill_melee").FirstOrDefault();
		int melee = meleeSkill == null ? 0 : meleeSkill.skillLevel;
		skillMeleeValue.GetComponent<Text>().text = melee.ToString();
		Skill bowSkill = actualCharacter == null ? null : actualCharacter.Skills.Where(x => x.id == "skill_bow").FirstOrDefault();
		int bow = bowSkill == null ? 0 : bowSkill.skillLevel;
		skillBowValue.GetComponent<Text>().text = bow.ToString();
		Skill firearmsSkill = actualCharacter == null ? null : actualCharacter.Skills.Where(x => x.id == "skill_firearms").FirstOrDefault();
		int fire = firearmsSkill == null ? 0 : firearmsSkill.skillLevel;
		skillFirearmsValue.GetComponent<Text>().text = fire.ToString();

		// Mostra gli oggetti equippati sullo slot appropriato
		Item armor = actualCharacter.inventory.Where(x => x.currentSlot == "Armor").FirstOrDefault();
		// Each equip slot is drawn from the item whose currentSlot matches, or cleared without
		// disequipping, and the flag records the result.
		slotArmorFull = armor != null ? DrawItemInSlot(armor, slotArmor) : DrawItemOutSlot(slotArmor, false);
		Item weapon1 = actualCharacter.inventory.Where(x => x.currentSlot == "Weapon1").FirstOrDefault();
		slotWeapon1Full = weapon1 != null ? DrawItemInSlot(weapon1, slotWeapon1) : DrawItemOutSlot(slotWeapon1, false);
		Item weapon2 = actualCharacter.inventory.Where(x => x.currentSlot == "Weapon2").FirstOrDefault();
		slotWeapon2Full = weapon2 != null ? DrawItemInSlot(weapon2, slotWeapon2) : DrawItemOutSlot(slotWeapon2, false);

		// Prima mostra le azioni base del personaggio
		ShowActions(4, actualCharacter.OtherActions, characterActionsSlotsObjects, characterActionsSlots);

		// Poi mostra le azioni in base alle skill, dando un malus a seconda dello skill level
		ShowActions(5, meleeSkill, meleeActionsSlotsObjects, meleeActionsSlots);
		ShowActions(5, bowSkill, bowActionsSlotsObjects, bowActionsSlots);
		ShowActions(5, firearmsSkill, firearmsActionsSlotsObjects, firearmsActionsSlots);
    }

    /// <summary>
    /// Handles a dragged clone that came from slot and returns true when the drop was used. A drop
    /// counts as on a slot when it lands within 1 world unit of it on the X/Y plane; noDistance
    /// skips that test to auto-place. Only the first matching branch runs. If that branch does not
    /// return, the trash-can check at the end can still apply.
    /// </summary>
    public bool CanDropEquip(InventorySlotController slot, GameObject clone, bool noDistance)
    {
		// Armor goes to the armor slot only in the inventory view, and only if the character's
		// CanEquip is empty or lists Armor. Any armor already there is disequipped first.
		if (slot.containedObj.equipSlot == "Armor" && actualView == (int)InventoryModes.Inventory && (actualCharacter.CanEquip.Count == 0 || actualCharacter.CanEquip.Contains(slot.containedObj.equipSlot)))
        {
			if (Vector3.Distance(new Vector3(slotArmor.transform.position.x, slotArmor.transform.position.y, 0), new Vector3(clone.transform.position.x, clone.transform.position.y, 0)) < 1 || noDistance)
            {
                if (slotArmorFull) { RemoveEquip("Armor"); }
                // Sostituzione dello slot
                slotArmorFull = DrawItemInSlot(clone, slotArmor);

                // Equips the item from the source slot. The clone was already passed to Destroy by
                // DrawItemInSlot after its item was read.
                GameManager.EquipItem(actualCharacter, slot.containedObj, "Armor");

                return true;
            }
        }
		else if ((slot.containedObj.equipSlot == "Melee" || slot.containedObj.equipSlot == "Bow" || slot.containedObj.equipSlot == "Firearm")
        && actualView == (int)InventoryModes.Inventory && (actualCharacter.CanEquip.Count == 0 || actualCharacter.CanEquip.Contains(slot.containedObj.equipSlot)))
        {
			// When auto-placing, the first weapon slot is used if it is empty or if both are full,
			// replacing the first weapon. The second slot is used only when the first is full and
			// the second is empty.
			if (Vector3.Distance(new Vector3(slotWeapon1.transform.position.x, slotWeapon1.transform.position.y, 0), new Vector3(clone.transform.position.x, clone.transform.position.y, 0)) < 1 ||
				noDistance && (!slotWeapon1Full || (slotWeapon1Full && slotWeapon2Full)))
            {
                if (slotWeapon1Full) { RemoveEquip("Weapon1"); }
                // Sostituzione dello slot
                slotWeapon1Full = DrawItemInSlot(clone, slotWeapon1);

                GameManager.EquipItem(actualCharacter, slot.containedObj, "Weapon1");

                return true;
            }
			else if (Vector3.Distance(new Vector3(slotWeapon2.transform.position.x, slotWeapon2.transform.position.y, 0), new Vector3(clone.transform.position.x, clone.transform.position.y, 0)) < 1 || 
				noDistance && slotWeapon1Full && !slotWeapon2Full)
            {
                if (slotWeapon2Full) { RemoveEquip("Weapon2"); }
                // Sostituzione dello slot
                slotWeapon2Full = DrawItemInSlot(clone, slotWeapon2);

                GameManager.EquipItem(actualCharacter, slot.containedObj, "Weapon2");

                return true;
            }
        }
		else if (actualView == (int)InventoryModes.Crafting && slot.inventoryPanel == (int)InventoryPanels.Inventory)
        {
			if (Vector3.Distance(new Vector3(slotCrafting1.transform.position.x, slotCrafting1.transform.position.y, 0), new Vector3(clone.transform.position.x, clone.transform.position.y, 0)) < 1 || noDistance && !slotCrafting1Full)
            {
                // With noDistance, the first crafting slot is chosen while it is empty.
                slotCrafting1Full = DrawItemInSlot(clone, slotCrafting1);
                ShowCraftingResult();
                return true;
            }
            else if (Vector3.Distance(new Vector3(slotCrafting2.transform.position.x, slotCrafting2.transform.position.y, 0), new Vector3(clone.transform.position.x, clone.transform.position.y, 0)) < 1 || noDistance)
            {
                slotCrafting2Full = DrawItemInSlot(clone, slotCrafting2);
                ShowCraftingResult();
                return true;
            }
        }
		else if (actualView == (int)InventoryModes.Hunting || actualView == (int)InventoryModes.Scavenging || actualView == (int)InventoryModes.FightEnd)
        {
			// Only drops coming from the loot grid count here. An owned item dropped in this view
			// reaches only the trash check below.
			if (slot.inventoryPanel != (int)InventoryPanels.Inventory)
            {
				// Controlla se il rilascio è all'interno del pannello di inventario
				Vector3[] v = new Vector3[4];
				// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that
				// order. Width therefore spans corners 0 to 3 and height spans corners 0 to 1.
				inventoryGrid.GetComponent<RectTransform>().GetWorldCorners(v);
				Rect r = new Rect(v[0].x, v[0].y, v[3].x - v[0].x, v[1].y - v[0].y);
				Vector2 p = new Vector2(clone.transform.position.x, clone.transform.position.y);
				if (r.Contains(p) || noDistance)
                {
					ItemController itcItem = clone.GetComponent<ItemController>();

					// aggiunge un oggetto all'inventario, finché c'è spazio
					int itemAdded = Math.Min(inventorySlots - actualOccupiedSlot, itcItem.item.quantity);
					GameManager.AddItemToInventory(itcItem.item.id, itemAdded);

					// Aggiorna la quantità rimasta nel bottino
					Item lootItem = loot.Where(x => x.id == itcItem.item.id && x.quantity > 0).FirstOrDefault();
					lootItem.quantity -= itemAdded;

					// Rimuove lo slot ricevuto
					Destroy(clone);

					refreshResource = true;
					RefreshInventory();
                    return lootItem.quantity <= 0;
                }
            }
        }
		else if (actualView == (int)InventoryModes.Trading && slot.inventoryPanel == (int)InventoryPanels.Trading)
        {
			// Controlla se il rilascio è all'interno del pannello di inventario
			Vector3[] v = new Vector3[4];
			inventoryGrid.GetComponent<RectTransform>().GetWorldCorners(v);
			Rect r = new Rect(v[0].x, v[0].y, v[3].x - v[0].x, v[1].y - v[0].y);
			Vector2 p = new Vector2(clone.transform.position.x, clone.transform.position.y);

			if (r.Contains(p) || noDistance)
            {
                // Prendi l'oggetto dallo spazio del mercante
                ItemController itcItem = clone.GetComponent<ItemController>();

				// In the trader grid, a TradeSlot item is a staged sale being taken back and an
				// Empty item is a new purchase. Any other state changes nothing, yet the drop
				// still returns true after the refresh.
				if (itcItem.item.slotState == (int)SlotStates.TradeSlot)
                {
					// Aggiungi l'oggetto all'inventario
					Item itemPlayer = GameManager.items.Where(x => x.id == itcItem.item.id).FirstOrDefault();
					itemPlayer.quantity++;
					itemPlayer.slotState = (int)SlotStates.Empty;

					// Rimuovi l'oggetto dalla lista dei venduti
					Item itemExtracted = selledItems.Where(x => x.id == itcItem.item.id && x.quantity > 0).FirstOrDefault();
					selledItems.Remove(itemExtracted);

					// Diminuisci il valore per il resto del baratto
					actualTakeValue -= itemPlayer.itemBuyValue;
                    takeValue.GetComponent<Text>().text = actualTakeValue.ToString();
                }
				else if (itcItem.item.slotState == (int)SlotStates.Empty)
                {
                    // Aggiungi l'oggetto alla lista degli acquisti
					Item itemAdd = GameManager.items.Where(x => x.id == itcItem.item.id).FirstOrDefault().Clone();
                    // Each drop buys one unit, priced again from the current multiplierBuy.
                    itemAdd.quantity = 1;
					itemAdd.itemBuyValue = Mathf.RoundToInt(itemAdd.itemValue * actualTrader.multiplierBuy);
					itemAdd.slotState = (int)SlotStates.TradeSlot;
                    purchasedItems.Add(itemAdd);

                    // Togli l'oggetto al negoziante
                    Item itemTrader = actualTrader.Store.Where(x => x.id == itcItem.item.id && x.quantity > 0).FirstOrDefault();
                    // The store keeps its entry even at 0 units, so CloseScene can find it when
                    // undoing the purchase.
                    itemTrader.quantity--;

                    // Aumenta la spesa per il resto del baratto
                    actualGiveValue += itemTrader.itemSellValue;
                    giveValue.GetComponent<Text>().text = actualGiveValue.ToString();
                }
                // Balance = owned bullets + take − give. With 10 bullets, a sale worth 3 and a
                // purchase priced 8: 10 + 3 − 8 = 5.
                actualBulletBalance = GameManager.GetItemQuantity("item_bullets") + actualTakeValue - actualGiveValue;

                Destroy(clone);

                RefreshInventory();
                return true;
            }
        }
		else if (actualView == (int)InventoryModes.Trading && slot.inventoryPanel == (int)InventoryPanels.Inventory)
        {
			// Controlla se il rilascio è all'interno del pannello mercante
			Vector3[] v = new Vector3[4];
			traderGrid.GetComponent<RectTransform>().GetWorldCorners(v);
			Rect r = new Rect(v[0].x, v[0].y, v[3].x - v[0].x, v[1].y - v[0].y);
			Vector2 p = new Vector2(clone.transform.position.x, clone.transform.position.y);
			if (r.Contains(p) || noDistance)
            {
                // Aggiungi l'oggetto al negoziante
                ItemController itcItem = clone.GetComponent<ItemController>();

				// In the player's grid, a TradeSlot item is a staged purchase going back to the
				// trader, and an Empty item is an owned unit being offered.
				if (itcItem.item.slotState == (int)SlotStates.TradeSlot)
                {
                    // Risposta un oggetto nello store del negoziante
                    Item itemTrader = actualTrader.Store.Where(x => x.id == itcItem.item.id).FirstOrDefault();
                    itemTrader.quantity++;
					itemTrader.slotState = (int)SlotStates.Empty;

                    // Rimuovi l'oggetto dalla lista degli acquisti
					Item itemExtracted = purchasedItems.Where(x => x.id == itcItem.item.id && x.quantity > 0).FirstOrDefault();
                    purchasedItems.Remove(itemExtracted);

                    // Riduci la spesa per il resto del baratto
					actualGiveValue -= itemTrader.itemSellValue;
                    giveValue.GetComponent<Text>().text = actualGiveValue.ToString();
                }
				else if (itcItem.item.slotState == (int)SlotStates.Empty)
                {
                    // Ricevi il pagamento del prezzo dell'oggetto e lo metti tra quelli da vendere
                    Item itemPlayer = GameManager.items.Where(x => x.id == itcItem.item.id).FirstOrDefault();

					// Aggiungi l'oggetto all'elenco di vendita
					Item itemSell = itemPlayer.Clone();
					itemSell.quantity = 1;
					// The sale entry is priced with the trader's multiplierSell.
					itemSell.itemSellValue = Mathf.RoundToInt(itemSell.itemValue * actualTrader.multiplierSell);
					itemSell.slotState = (int)SlotStates.TradeSlot;
					selledItems.Add(itemSell);

					// Diminuisci il valore dell'oggetto nell'inventario del personaggio
                    itemPlayer.quantity--;

                    // Aumenta il resto del baratto
					actualTakeValue += itemSell.itemBuyValue;
                    takeValue.GetComponent<Text>().text = actualTakeValue.ToString();
                }
                actualBulletBalance = GameManager.GetItemQuantity("item_bullets") + actualTakeValue - actualGiveValue;

                Destroy(clone);

                RefreshInventory();

                return true;
            }
        }
        // Rilascio su un pannello di stato corretto
		if (slot.inventoryPanel == (int)InventoryPanels.Inventory)
        {
			// A drop from the player's grid within 1 unit of the trash can discards one unit. This
			// runs only when no branch above returned.
			if (Vector3.Distance(new Vector3(trashCan.transform.position.x, trashCan.transform.position.y, 0), new Vector3(clone.transform.position.x, clone.transform.position.y, 0)) < 1)
            {
                GameObject cloneBorder = trashCan.transform.Find("DiscardBorder").gameObject;
                cloneBorder.SetActive(false);

                // Destroy takes effect at the end of the frame, so the ItemController is still
                // readable on the next lines.
                Destroy(clone);

                // Rimuove uno dei tanti elementi, e l'eventuale malus/bonus dell'oggetto
                ItemController itcItem = clone.GetComponent<ItemController>();
                GameManager.AddItemToInventory(itcItem.item.id, -1);

                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Reads the item off a dragged clone, draws it into the slot and destroys the clone; the
    /// result is always true.
    /// </summary>
    public bool DrawItemInSlot(GameObject item, GameObject slot)
    {
        ItemController itc = item.GetComponent<ItemController>();
        bool back = DrawItemInSlot(itc.item, slot);
        Destroy(item);
        return back;
	}

	/// <summary>
	/// Sets the item on the slot's ItemController and hides the EmptyImage placeholder. The icon
	/// goes on the first image named EquipImage, CraftingImage or CraftingResultImage. For equip
	/// slots, the slot's row of four action icons is redrawn from the item's actions. Always
	/// returns true.
	/// </summary>
	public bool DrawItemInSlot(Item item, GameObject slot)
	{
		ItemController itc = slot.GetComponentInChildren<ItemController>(true);
		if (item != null && itc != null)
		{
			itc.item = item;
		}

		RawImage ri = slot.GetComponentsInChildren<RawImage>(true).Where(x => x.name == "EmptyImage").FirstOrDefault();
		if (ri != null)
		{
			ri.gameObject.SetActive(false);
		}

		RawImage rci = slot.GetComponentsInChildren<RawImage>(true).Where(x => x.name == "EquipImage" || x.name == "CraftingImage" || x.name == "CraftingResultImage").FirstOrDefault();
		if (rci != null)
		{
			rci.texture = item.icon;
			rci.gameObject.SetActive(true);
		}

		if (itc.actualSlot == "Armor")
		{
			ShowActions(4, item.Actions, armorActionsSlotsObjects, armorActionsSlots);
		}
		else if (itc.actualSlot == "Weapon1")
		{
			ShowActions(4, item.Actions, firstWeaponActionsSlotsObjects, firstWeaponActionsSlots);
		}
		else if (itc.actualSlot == "Weapon2")
		{
			ShowActions(4, item.Actions, secondWeaponActionsSlotsObjects, secondWeaponActionsSlots);
		}
		
		return true;
	}

    /// <summary>
    /// Only equipment slots disequip the character; crafting slots just clear their display. Any
    /// other name does nothing.
    /// </summary>
    public void RemoveEquip(string slotName)
    {
        if (slotName == "Armor")
        {
            slotArmorFull = DrawItemOutSlot(slotArmor, true);
        }
        else if (slotName == "Weapon1")
        {
            slotWeapon1Full = DrawItemOutSlot(slotWeapon1, true);
        }
        else if (slotName == "Weapon2")
        {
            slotWeapon2Full = DrawItemOutSlot(slotWeapon2, true);
        }
        else if (slotName == "Crafting1")
        {
            slotCrafting1Full = DrawItemOutSlot(slotCrafting1, false);
        }
        else if (slotName == "Crafting2")
        {
            slotCrafting2Full = DrawItemOutSlot(slotCrafting2, false);
        }
    }

    /// <summary>
    /// Brings back the placeholder, hides the icon, clears the controller's item and clears the
    /// slot's action row. With disequip, GameManager unequips the controller's actualSlot before
    /// the item is cleared. Always returns false, which callers store in the Full flags.
    /// </summary>
    public bool DrawItemOutSlot(GameObject slot, bool disequip)
    {
        RawImage ri = slot.GetComponentsInChildren<RawImage>(true).Where(x => x.name == "EquipImage" || x.name == "CraftingImage" || x.name == "CraftingResultImage").FirstOrDefault();
        if (ri != null)
        {
            ri.gameObject.SetActive(false);
        }
		RawImage rei = slot.GetComponentsInChildren<RawImage>(true).Where(x => x.name == "EmptyImage").FirstOrDefault();
		if (rei != null)
		{
			rei.gameObject.SetActive(true);
		}

        ItemController itc = slot.GetComponentInChildren<ItemController>(true);

        // Disequipaggia il personaggio solo se lo slot dell'equip si sta svuotando
        if (disequip)
        {
            GameManager.DisequipItem(actualCharacter, itc.actualSlot, false);
        }
        itc.item = null;

        if (itc.actualSlot == "Armor")
        {
            ClearActions(armorActionsSlotsObjects);
        }
        else if (itc.actualSlot == "Weapon1")
        {
            ClearActions(firstWeaponActionsSlotsObjects);
        }
        else if (itc.actualSlot == "Weapon2")
        {
            ClearActions(secondWeaponActionsSlotsObjects);
        }

        return false;
    }

    /// <summary>
    /// Moves to the next present character and wraps from the last index to 0: with 3 characters,
    /// index 2 goes to 0.
    /// </summary>
    public void CharacterNext()
    {
        if (actualCharacterId == inventoryCharacters.Count - 1)
        {
            actualCharacterId = 0;
        }
        else
        {
            actualCharacterId++;
        }
        actualCharacter = inventoryCharacters[actualCharacterId];
        MakeCharacterView();
    }

    /// <summary>
    /// Works like CharacterNext in reverse: index 0 wraps to Count − 1.
    /// </summary>
    public void CharacterPrevious()
    {
        if (actualCharacterId == 0)
        {
            actualCharacterId = inventoryCharacters.Count - 1;
        }
        else
        {
            actualCharacterId--;
        }
        actualCharacter = inventoryCharacters[actualCharacterId];
        MakeCharacterView();
    }

	/// <summary>
	/// Shows only the panel for newView. For hunting, scavenging and fights it also shows the
	/// matching end-event image. Each tutorial dialogue starts once, because its GameManager flag
	/// is cleared before it starts. actualView changes only after the panel setup.
	/// </summary>
	public void ChangeView(int newView)
	{
		if (newView == (int)InventoryModes.Inventory)
		{
			craftingPanel.SetActive(false);
			endEventPanel.SetActive(false);
			traderPanel.SetActive(false);
			characterPanel.SetActive(true);
			MakeCharacterView();

			// Tutorial
			if (GameManager.tutorialInventory)
			{
				GameManager.tutorialInventory = false;
				GameManager.StartDialogue("Tutorial/Inventory", (int)DialoguePosition.Tutorial);
			}
		}
		else if (newView == (int)InventoryModes.Hunting)
		{
			characterPanel.SetActive(false);
			craftingPanel.SetActive(false);
			traderPanel.SetActive(false);

			endEventPanel.SetActive(true);
			endHuntImage.SetActive(true);
			endScavengingImage.SetActive(false);
			endFightImage.SetActive(false);
			// The avatars are redrawn each time an end-event panel opens, so their freeze masks
			// follow current HP.
			RefreshEndEventAvatars();
		}
		else if (newView == (int)InventoryModes.Scavenging)
		{
			characterPanel.SetActive(false);
			craftingPanel.SetActive(false);
			traderPanel.SetActive(false);

			endEventPanel.SetActive(true);
			endScavengingImage.SetActive(true);
			endHuntImage.SetActive(false);
			endFightImage.SetActive(false);
			RefreshEndEventAvatars();
		}
		else if (newView == (int)InventoryModes.FightEnd)
		{
			characterPanel.SetActive(false);
			craftingPanel.SetActive(false);
			traderPanel.SetActive(false);

			endEventPanel.SetActive(true);
			endFightImage.SetActive(true);
			endScavengingImage.SetActive(false);
			endHuntImage.SetActive(false);
			RefreshEndEventAvatars();

			// Tutorial
			if (GameManager.tutorialInventory)
			{
				GameManager.tutorialInventory = false;
				GameManager.StartDialogue("Tutorial/Inventory", (int)DialoguePosition.Tutorial);
			}
		}
		else if (newView == (int)InventoryModes.Trading)
		{
			characterPanel.SetActive(false);
			craftingPanel.SetActive(false);
			endEventPanel.SetActive(false);

			traderPanel.SetActive(true);

			// Tutorial
			if (GameManager.tutorialTrading)
			{
				GameManager.tutorialTrading = false;
				GameManager.StartDialogue("Tutorial/Trading", (int)DialoguePosition.Tutorial);
			}
		}
		else if (newView == (int)InventoryModes.Crafting)
		{
			endEventPanel.SetActive(false);
			characterPanel.SetActive(false);
			traderPanel.SetActive(false);
			
			craftingPanel.SetActive(true);

			// Tutorial
			if (GameManager.tutorialCrafting)
			{
				GameManager.tutorialCrafting = false;
				GameManager.StartDialogue("Tutorial/Crafting", (int)DialoguePosition.Tutorial);
			}
		}
		actualView = newView;
	}

    /// <summary>
    /// Shows the crafted result when the two crafting slots form a recipe, and clears the result
    /// slot otherwise.
    /// </summary>
    public void ShowCraftingResult()
    {
        // Risultato dell'item
        Item item = CraftingCombination();
        if (item != null)
        {
            DrawItemInSlot(item, slotCraftingResult);
        }
        else
        {
            DrawItemOutSlot(slotCraftingResult, false);
        }
    }

    /// <summary>
    /// First marks the inventory items placed in either crafting slot as Active and all others as
    /// Empty, then rebuilds the grids. After that it looks for a matching present combination and
    /// sets the craft button to match. The returned item is a clone, not the stored one.
    /// </summary>
    public Item CraftingCombination()
    {
        ItemController icCrafting1 = slotCrafting1.GetComponentInChildren<ItemController>(true);
        ItemController icCrafting2 = slotCrafting2.GetComponentInChildren<ItemController>(true);

        foreach (GameObject go in inventoryItemsObjects)
        {
            // Mostra il colore degli oggetti disponibili che posso usare
            Item i = go.GetComponent<InventorySlotController>().containedObj;
            i.slotState = ((icCrafting1.item != null && icCrafting1.item.id == i.id) || (icCrafting2.item != null && icCrafting2.item.id == i.id)) ? (int)SlotStates.Active : (int)SlotStates.Empty;
        }

        RefreshInventory();

        if (icCrafting1.item != null && icCrafting2.item != null)
        {
            List<string> items = new List<string>();
            items.Add(icCrafting1.item.id);
            items.Add(icCrafting2.item.id);
			// Counts each placed id: two of the same item give one key with count 2, while two
			// different items give two keys with count 1.
			Dictionary<string, int> itemsInContainer = items.GroupBy(y => y).Select(y => new ElementCounter<string, int>(y.Key, y.Count())).ToDictionary(y => y.Element, y => y.Counter);

			foreach (CraftingCombination cc in GameManager.craftingCombinations.Where(y => y.isPresent).ToList())
            {
                Dictionary<string, int> neededItems = cc.Items.GroupBy(y => y).Select(y => new ElementCounter<string, int>(y.Key, y.Count())).ToDictionary(y => y.Element, y => y.Counter);
                // A combination matches when each placed id appears in it at least as often as it
                // was placed. Placing A twice fails against [A, B], which needs 1 but has 2, and
                // matches [A, A]. The first present combination in list order wins.
                if (itemsInContainer.All(k => neededItems.ContainsKey(k.Key) && !(neededItems[k.Key] < k.Value)))
                {
					// Ha fatto una combinazione di crafting: mostra il risultato
                    craftingButton.GetComponent<Button>().interactable = true;
					return GameManager.items.Where(x => x.id == cc.result).FirstOrDefault().Clone();
                }
            }
        }
        craftingButton.GetComponent<Button>().interactable = false;
        return null;
    }

    /// <summary>
    /// Checks the recipe again, then removes one unit per crafting slot (two units of one item if
    /// both slots hold it) and adds one result. After that all three slots are cleared.
    /// </summary>
    public void CraftItem()
    {
        Item item = CraftingCombination();
        if (item != null)
        {
            ItemController icCrafting1 = slotCrafting1.GetComponentInChildren<ItemController>(true);
            ItemController icCrafting2 = slotCrafting2.GetComponentInChildren<ItemController>(true);

            GameManager.AddItemToInventory(icCrafting1.item.id, -1);
            GameManager.AddItemToInventory(icCrafting2.item.id, -1);
            GameManager.AddItemToInventory(item.id, 1);

            slotCrafting1Full = DrawItemOutSlot(slotCrafting1, false);
            slotCrafting2Full = DrawItemOutSlot(slotCrafting2, false);
            DrawItemOutSlot(slotCraftingResult, false);

            // Rimuovi la colorazione
			foreach (GameObject go in inventoryItemsObjects.Where(x => x.GetComponent<InventorySlotController>().containedObj.slotState == (int)SlotStates.Active))
            {
                // Items still marked Active by the highlighting go back to Empty before the
                // rebuild.
                Item i = go.GetComponent<InventorySlotController>().containedObj;
				i.slotState = (int)SlotStates.Empty;
            }
            RefreshInventory();

            craftingButton.GetComponent<Button>().interactable = false;
        }
    }

    public void TakeAll()
    {
        // rimuovo tutti gli oggetti dal dropcontainer nell'ordine inverso in cui si trovano
        for (int i = loot.Count - 1; i >= 0; i--)
        {
            Item item = loot[i];
            // A Resourceable entry is always taken whole. Any other entry is taken only if all of
            // it fits: with 20 slots, 18 used and an entry of 3, 18 + 3 is over 20, so it stays in
            // the loot list.
            if (item.category == "Resourceable" || (actualOccupiedSlot + item.quantity <= inventorySlots))
            {
                GameManager.AddItemToInventory(item.id, item.quantity);
                loot.RemoveAt(i);

				// The loot slot to destroy is found by item id, so the first slot showing that id
				// is removed.
				GameObject go = lootObjects.Where(x => x.GetComponent<InventorySlotController>().containedObj.id == item.id).FirstOrDefault();
				Destroy(go);

				// Re-reading the occupied count right away means the next entry's space check uses
				// it.
				UpdateSlotsNumber();
            }
        }

        // The rebuild redraws the loot grid and re-evaluates the take-all button against what is
        // left.
        GameManager.inventoryManager.refreshResource = true;
        GameManager.inventoryManager.RefreshInventory();
    }

    /// <summary>
    /// Activates each character's avatar at its endEventPosition only when present. The freeze
    /// mask's height is set to (1 − actualHp / hp) × 114. The player's images are written into
    /// position 0.
    /// </summary>
    public void RefreshEndEventAvatars()
    {
        Character player = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();
        foreach (Character c in GameManager.characters)
        {
            endEventAvatars[c.endEventPosition].SetActive(c.isPresent);
            if (c.isPresent)
            {
                GameObject freezeMask = endEventAvatars[c.endEventPosition].transform.Find("MaskImageFreeze").gameObject;
                RectTransform freezeMaskRect = freezeMask.GetComponent<RectTransform>();
                freezeMaskRect.sizeDelta = new Vector2(freezeMaskRect.sizeDelta.x, (1 - c.actualHp / c.hp) * 114);

                if (c.isPlayer)
                {
                    GameObject go = endEventAvatars[0].transform.Find("CharacterImage").gameObject;
                    go.GetComponent<RawImage>().texture = player.avatarSmall;

                    GameObject characterImageFreeze = freezeMask.transform.Find("CharacterImageFreeze").gameObject;
                    characterImageFreeze.GetComponent<RawImage>().texture = player.avatarIced;
                }
            }
        }
    }

    /// <summary>
    /// Commits the pending trade only when the balance is not negative. Bullets move to the balance
    /// by adding the difference, so 10 owned with a balance of 6 adds −4. Purchases go into the
    /// inventory, each sale adds one unit to the store, and then the lists and totals are reset.
    /// </summary>
    public void FinalizeTrade()
    {
        if (actualBulletBalance >= 0)
        {
            // Aggiorna il numero di proiettili disponibili
            GameManager.AddItemToInventory("item_bullets", actualBulletBalance - GameManager.GetItemQuantity("item_bullets"));
            actualBulletBalance = GameManager.GetItemQuantity("item_bullets");

            // Aggiungi gli oggetti comprati all'inventario
            foreach (Item item in purchasedItems)
            {
                GameManager.AddItemToInventory(item.id, item.quantity);
            }

            // Aggiungi gli oggetti venduti all'elenco negoziante
            foreach (Item item in selledItems)
            {
				Item storeItem = actualTrader.Store.Where(x => x.id == item.id).FirstOrDefault();
                
                // A sold item the trader never stocked gets a fresh clone, which Clone leaves with
                // no units. One unit is then added for each sold entry.
                if (storeItem == null)
                {
                    storeItem = GameManager.items.Where(x => x.id == item.id).FirstOrDefault().Clone();
                    actualTrader.Store.Add(storeItem);
                }

                storeItem.quantity++;
				storeItem.slotState = (int)SlotStates.Empty;

                // Ricalcola il prezzo dell'oggetto
				storeItem.itemSellValue = Mathf.RoundToInt(storeItem.itemValue * actualTrader.multiplierSell);
            }

            // Consegna finita
            purchasedItems.Clear();
            selledItems.Clear();
            actualGiveValue = 0;
            giveValue.GetComponent<Text>().text = actualGiveValue.ToString();
            actualTakeValue = 0;
            takeValue.GetComponent<Text>().text = actualTakeValue.ToString();

            refreshResource = true;

            RefreshInventory();
        }
    }
    #endregion

    #region Actions
    /// <summary>
    /// Destroys every tracked object and empties the list, so the list never keeps destroyed
    /// objects.
    /// </summary>
    public void ClearActions(List<GameObject> goContainer)
    {
        foreach (GameObject go in goContainer)
        {
            Destroy(go);
        }
        goContainer.Clear();
    }

    // Show actions of equipped items
    public void ShowActions(int numActions, List<Action> actionsList, List<GameObject> goContainer, GameObject actionsContainer)
    {
        // Always creates numActions icons. Actions past numActions are not shown, and empty
        // positions get a blank icon with a null action.
        ClearActions(goContainer);
        for (int i = 0; i < numActions; i++)
        {
            Action ca = actionsList.Count > i ? actionsList[i] : null;
            GameObject go = Instantiate(actionPrefab, actionsContainer.transform);
            go.transform.localScale = actionsContainer.transform.localScale;
            if (ca != null)
            {
                go.GetComponent<RawImage>().texture = ca.icon;
            }
            go.GetComponent<ActionController>().action = ca;
			goContainer.Add(go);
        }
    }
    
	// Show actions according skill level
    public void ShowActions(int numActions, Skill skill, List<GameObject> goContainer, GameObject actionsContainer)
    {
        // The miss malus action is looked up once per call and shared by every malus icon in the
        // row.
        Action ca = GameManager.actions.Where(y => y.id == "action_MalusMiss").FirstOrDefault();
        ClearActions(goContainer);
		for (int i = 0; i < numActions; i++)
        {
            GameObject go = Instantiate(actionPrefab, actionsContainer.transform);
            go.transform.localScale = actionsContainer.transform.localScale;
            // Slots at or beyond the skill level show the miss malus, all of them for a missing
            // skill. Level 2 of 5 gives 2 empty slots followed by 3 malus icons.
            if (skill == null || skill.skillLevel <= i)
            {
                go.GetComponent<RawImage>().texture = ca.icon;
                go.GetComponent<ActionController>().action = ca;
            }
            goContainer.Add(go);
		}
	}


	#endregion

	#region Tooltips
	/// <summary>
	/// Each button tooltip appears only while its button is interactable.
	/// </summary>
	public void SetCraftingButtonTooltip()
	{
		if (craftingButton.GetComponent<Button>().interactable)
		{
			SetTooltip("tooltip_inventoryCraftButton");
		}
	}

	public void SetTakeAllButtonTooltip()
	{
		if (buttonTakeAll.GetComponent<Button>().interactable)
		{
			SetTooltip("tooltip_inventoryTakeAllButton");
		}
	}

	public void SetTradeButtonTooltip()
	{
		if (buttonTrade.GetComponent<Button>().interactable)
		{
			SetTooltip("tooltip_inventoryTradeButton");
		}
	}

	/// <summary>
	/// A tooltip from an id alone: no item, the inventory panel as container and no crafting
	/// combination.
	/// </summary>
	public void SetTooltip(string tooltipId)
	{
		SetTooltip(tooltipId, null, (int)InventoryPanels.Inventory, null);
	}

	public void SetTooltip(string tooltipId, Item item, int actualContainer, CraftingCombination cc)
	{
		// Every call creates a new tooltip object and makes it the current one. The delay returned
		// by CreateTooltip feeds the countdown in Update.
		GameObject go = Instantiate(tooltipPrefab, tooltipParent.transform);
		go.SetActive(true);
		go.transform.localScale = new Vector3(1f, 1f, 1f);
		go.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;
		// Item tooltips also get the current view, the container and the crafting combination.
		// Without an item only the id is used.
		float timer = (item != null) ? go.GetComponent<TooltipController>().CreateTooltip(tooltipId, item, actualView, actualContainer, cc) : go.GetComponent<TooltipController>().CreateTooltip(tooltipId);
		
		go.GetComponent<TooltipController>().Update();
		actualTooltip = go;
		timerTooltip = timer;

		// Setta le variabili per temporizzare l'apparizione del tooltip
		timingShowTooltip = true;
	}

	/// <summary>
	/// Works like the item overload but for an action; a null action falls back to the id-only
	/// tooltip.
	/// </summary>
	public void SetTooltip(string tooltipId, Action action)
	{
		GameObject go = Instantiate(tooltipPrefab, tooltipParent.transform);
		go.SetActive(true);
		go.transform.localScale = new Vector3(1f, 1f, 1f);
		go.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;
		float timer = (action != null) ? go.GetComponent<TooltipController>().CreateTooltip(tooltipId, action) : go.GetComponent<TooltipController>().CreateTooltip(tooltipId);

		go.GetComponent<TooltipController>().Update();
		actualTooltip = go;
		timerTooltip = timer;

		// Setta le variabili per temporizzare l'apparizione del tooltip
		timingShowTooltip = true;
	}
	
	/// <summary>
	/// Update calls this when the delay ends, and full alpha makes the current tooltip visible.
	/// </summary>
	public void ShowTooltip()
	{
		if (actualTooltip != null)
		{
			actualTooltip.GetComponent<TooltipController>().Update();	// per evitare lo spostamento del campo di testo
			actualTooltip.GetComponent<CanvasGroup>().alpha = 1f;
		}
	}

	/// <summary>
	/// Stops any pending reveal and destroys the current tooltip; it does nothing when there is
	/// none.
	/// </summary>
	public void HideTooltip()
	{
		if (actualTooltip != null)
		{
			timingShowTooltip = false;
			Destroy(actualTooltip);
			actualTooltip = null;
		}
	}
	#endregion
}
