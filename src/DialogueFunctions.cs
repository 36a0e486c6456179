/*
 * Bridges the Pixel Crushers Dialogue System to the game state: Start registers public methods of
 * this instance as Lua functions, so conversation scripts can change inventory, party, quests, map
 * and UI. Update starts the conversation named in GameManager.actualDialogue once, picking a UI by
 * GameManager.actualDialogueType. When no conversation is active, it saves the Dialogue System
 * data, unregisters the Lua functions and hands returnToActivity, fightId and traderId to
 * GameManager.EndCurrentDialogue. The two flags startConversation and changeConversation let a Lua
 * call swap to another conversation without ending the dialogue scene. OpenDialogueInternal and
 * TheEnd do that swap.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using PixelCrushers.DialogueSystem;


public class DialogueFunctions : MonoBehaviour
{

	/// <summary>
	/// Moved to the main camera's position in Start so the dialogue view lines up with the scene
	/// behind it.
	/// </summary>
	public GameObject localCamera;

	public GameObject dialogueManagerBase;

	public GameObject dialogueBackground;

	/// <summary>
	/// Used instead of dialogueBackground by LoadDialogueBackground when actualDialogueType is 2.
	/// </summary>
	public GameObject dialogueBackgroundCutScene;

	public GameObject dialogueImage;

	/// <summary>
	/// Image target used by LoadDialogueImage for dialogue types 1, Tutorial and 4. Other types use
	/// dialogueImage.
	/// </summary>
	public GameObject dialogueImageEvents;

	public GameObject dialogueUI;

	public GameObject eventUI;

	public GameObject cutsceneUI;

	/// <summary>
	/// Gets the player character's avatar in Start, if a player exists.
	/// </summary>
	public GameObject responsePortrait;

	public GameObject dialogueImageBorder;

	public GameObject dialogueImageEventsBorder;

	/// <summary>
	/// smallBorder, mediumBorder and bigBorder are picked by LoadDialogueImage from the width of
	/// the loaded image.
	/// </summary>
	public Texture smallBorder;

	public Texture mediumBorder;

	public Texture bigBorder;

	/// <summary>
	/// Where the game goes when the dialogue ends. Passed to GameManager.EndCurrentDialogue.
	/// Update, OpenTrade, StartFight and ReturnToActivity set it. Empty means no override.
	/// </summary>
	public string returnToActivity = string.Empty;

	/// <summary>
	/// Set by StartFight and passed on at dialogue end together with returnToActivity.
	/// </summary>
	public string fightId = string.Empty;

	/// <summary>
	/// Set by OpenTrade and passed on at dialogue end.
	/// </summary>
	public string traderId = string.Empty;

	/// <summary>
	/// True once Update has started the current actualDialogue. It is reset to false to make Update
	/// start a new one.
	/// </summary>
	public bool startConversation;

	/// <summary>
	/// True while one conversation is being swapped for another. It makes Update skip reapplying
	/// save data at start, and skip ending the dialogue when the old conversation stops.
	/// </summary>
	public bool changeConversation;

	/// <summary>
	/// Publishes this instance as GameManager.dialogueFunctions before any Start runs.
	/// </summary>
	void Awake()
	{
		GameManager.dialogueFunctions = this;
	}

	void Start()
	{
		this.localCamera.transform.position = Camera.main.transform.position;

		Character characterPlayer = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();
		if(characterPlayer != null && this.responsePortrait != null)
		{
			this.responsePortrait.GetComponent<RawImage>().texture = characterPlayer.avatar;
		}

		// Each registration binds the Lua name to the method of this instance found by reflection,
		// so the method must stay public and keep its name. UnregisterLuaFunctions removes the
		// same names when the dialogue ends.
		Lua.RegisterFunction("AddResource", this, GetType().GetMethod("AddResource"));
		Lua.RegisterFunction("UseResource", this, GetType().GetMethod("UseResource"));
		Lua.RegisterFunction("GetResource", this, GetType().GetMethod("GetResource"));
		Lua.RegisterFunction("AddItem", this, GetType().GetMethod("AddItem"));
		Lua.RegisterFunction("RemoveItem", this, GetType().GetMethod("RemoveItem"));
		Lua.RegisterFunction("GetItem", this, GetType().GetMethod("GetItem"));
		Lua.RegisterFunction("AddLootToInventory", this, GetType().GetMethod("AddLootToInventory"));
		Lua.RegisterFunction("AddOpportunityLoot", this, GetType().GetMethod("AddOpportunityLoot"));
		Lua.RegisterFunction("AddExp", this, GetType().GetMethod("AddExp"));
		Lua.RegisterFunction("GetPlayerSkill", this, GetType().GetMethod("GetPlayerSkill"));
		Lua.RegisterFunction("IsPCMale", this, GetType().GetMethod("IsPCMale"));
		Lua.RegisterFunction("OpenDialogue", this, GetType().GetMethod("OpenDialogue"));
		Lua.RegisterFunction("StartQuest", this, GetType().GetMethod("StartQuest"));
		Lua.RegisterFunction("GoToSubquest", this, GetType().GetMethod("GoToSubquest"));
		Lua.RegisterFunction("SetQuestDone", this, GetType().GetMethod("SetQuestDone"));
		Lua.RegisterFunction("EndTutorial", this, GetType().GetMethod("EndTutorial"));
		Lua.RegisterFunction("OpenTrade", this, GetType().GetMethod("OpenTrade"));
		Lua.RegisterFunction("AddPartyMember", this, GetType().GetMethod("AddPartyMember"));
		Lua.RegisterFunction("RemovePartyMember", this, GetType().GetMethod("RemovePartyMember"));
		Lua.RegisterFunction("FindNPC", this, GetType().GetMethod("FindNPC"));
		Lua.RegisterFunction("UnlockNode", this, GetType().GetMethod("UnlockNode"));
		Lua.RegisterFunction("UnlockArea", this, GetType().GetMethod("UnlockArea"));
		Lua.RegisterFunction("LoadDialogueBackground", this, GetType().GetMethod("LoadDialogueBackground"));
		Lua.RegisterFunction("LoadDialogueImage", this, GetType().GetMethod("LoadDialogueImage"));
		Lua.RegisterFunction("PlayTrack", this, GetType().GetMethod("PlayTrack"));
		Lua.RegisterFunction("PlayEffect", this, GetType().GetMethod("PlayEffect"));
		Lua.RegisterFunction("Autosave", this, GetType().GetMethod("Autosave"));
		Lua.RegisterFunction("ReturnToActivity", this, GetType().GetMethod("ReturnToActivity"));
		Lua.RegisterFunction("StartFight", this, GetType().GetMethod("StartFight"));
		Lua.RegisterFunction("HealPartyMember", this, GetType().GetMethod("HealPartyMember"));
		Lua.RegisterFunction("StartCasualEvent", this, GetType().GetMethod("StartCasualEvent"));
		Lua.RegisterFunction("LevelUp", this, GetType().GetMethod("LevelUp"));
		Lua.RegisterFunction("GoToAct", this, GetType().GetMethod("GoToAct"));
		Lua.RegisterFunction("TheEnd", this, GetType().GetMethod("TheEnd"));
		Lua.RegisterFunction("GameOver", this, GetType().GetMethod("GameOver"));
		Lua.RegisterFunction("UnlockAchievement", this, GetType().GetMethod("UnlockAchievement"));
	}

	/// <summary>
	/// Runs in two phases each frame: start a pending conversation, then react when none is active.
	/// </summary>
	void Update()
	{
		// Runs once per requested dialogue. Setting the flag first stops later frames from
		// starting it again.
		if(!this.startConversation && !string.IsNullOrEmpty(GameManager.actualDialogue))
		{
			this.startConversation = true;

			// Only a fresh dialogue reloads the saved Dialogue System state. A chained
			// conversation keeps variables that the previous conversation just changed.
			if(!this.changeConversation)
			{
				PersistentDataManager.ApplySaveData(GameManager.dialogueSystemSaveData, DatabaseResetOptions.RevertToDefault);
			}

			this.dialogueUI.SetActive(GameManager.actualDialogueType == (int)DialoguePosition.Full);
			this.eventUI.SetActive(GameManager.actualDialogueType == 1 || GameManager.actualDialogueType == (int)DialoguePosition.Tutorial || GameManager.actualDialogueType == 4);
			this.cutsceneUI.SetActive(GameManager.actualDialogueType == 2);
			DialogueManager.DialogueUI = (GameManager.actualDialogueType == 1 || GameManager.actualDialogueType == (int)DialoguePosition.Tutorial || GameManager.actualDialogueType == 4) ? this.eventUI.GetComponent<UnityUIDialogueUI>() : (GameManager.actualDialogueType == 2) ? this.cutsceneUI.GetComponent<UnityUIDialogueUI>() :  this.dialogueUI.GetComponent<UnityUIDialogueUI>();
			// Tries the language-prefixed conversation first. With prefix "X_" and dialogue
			// "Intro", it starts "X_Intro" if that has a valid entry, and otherwise starts
			// "Intro".
			string conversationName = string.Format("{0}{1}", GameManager.languageDialoguePrefix, GameManager.actualDialogue);
			if(!DialogueManager.ConversationHasValidEntry(conversationName))
			{
				conversationName = GameManager.actualDialogue;
			}
			DialogueManager.StartConversation(conversationName);

			// Types 1 and 4 close the HuntingScavenging scene if it is loaded, and mark it as the
			// place to return to. A later Lua call such as StartFight can still override
			// returnToActivity.
			if(GameManager.actualDialogueType == 1 || GameManager.actualDialogueType == 4)
			{
				if(SceneManager.GetSceneByName("HuntingScavenging").isLoaded)
				{
					SceneManager.UnloadSceneAsync("HuntingScavenging");
				}
				this.returnToActivity = "HuntingScavenging";
			}
			else if(GameManager.actualDialogueType == 2)
			{
				this.returnToActivity = "TheEnd";
			}

			// Cleared after the new conversation starts, so that its own end is treated as the end
			// of the dialogue.
			this.changeConversation = false;
		}

		// True after a conversation finishes, and also in the frame after OpenDialogueInternal or
		// TheEnd stops one.
		if(!DialogueManager.IsConversationActive)
		{
			// After a type 4 conversation, the place may chain a random danger event as a type 1
			// dialogue. OpenDialogueInternal sets changeConversation, so the check below skips
			// ending and the next frame starts the event.
			if(GameManager.actualDialogueType == 4)
			{
				MapPlace place = GameManager.mapManager.actualPlace;
				int numEvents = place.DangerEvents.Count;
				if(numEvents > 0)
				{
					// && binds tighter than ||. Mode 3 always triggers. Modes 1 and 2 trigger only
					// when probDanger is at most thresholdDanger, so with probDanger 20 and
					// thresholdDanger 30 an event fires.
					if(place.dangerMode == 3 || (place.dangerMode == 1 || place.dangerMode == 2) && place.probDanger <= place.thresholdDanger)
					{
						int indexEvent = Utilities.rnd.Next(0, numEvents);
						this.OpenDialogueInternal(GameManager.mapManager.actualPlace.DangerEvents[indexEvent], 1);
					}
				}
			}

			// The real end of the dialogue. The save data is captured before the functions are
			// unregistered and the scene is handed back.
			if(!this.changeConversation)
			{
				GameManager.dialogueSystemSaveData = PersistentDataManager.GetSaveData();

				this.UnregisterLuaFunctions();

				GameManager.EndCurrentDialogue(this.returnToActivity, this.fightId, this.traderId);
			}
		}
	}

	/// <summary>
	/// quantity arrives from Lua as a string. If parsing fails, iQuantity is 0, so "abc" adds
	/// nothing but still shows a notification.
	/// </summary>
	public void AddResource(string resourceId, string quantity)
	{
		int iQuantity = 0;
		int.TryParse(quantity, out iQuantity);
		GameManager.AddItemToInventory(resourceId, iQuantity);

		Item resource = GameManager.items.Where(x => x.id == resourceId).FirstOrDefault();

		List<object> list = new List<object>
		{
			resource
		};

		if(list.Count > 0)
		{
			// The item's category picks between resource and item wording. The quantity is
			// formatted into the message.
			GameManager.mapManager.CreateNotification(GameManager.GetLocalizedString((resource.category == "Resource")? "string_alertAddResourcesTitle" : "string_alertItemsAddedTitle"), string.Empty, string.Format(GameManager.GetLocalizedString((resource.category == "Resource")? "string_alertAddResourcesQty" : "string_alertItemsAddedQty"), iQuantity), refreshCharacters: false, listItems: list);
		}
	}

	/// <summary>
	/// Mirrors AddResource with a negated amount: "3" passes -3 to AddItemToInventory, and the
	/// notification shows 3.
	/// </summary>
	public void UseResource(string resourceId, string quantity)
	{
		int iQuantity = 0;
		int.TryParse(quantity, out iQuantity);
		GameManager.AddItemToInventory(resourceId, iQuantity * -1);

		Item resource = GameManager.items.Where(x => x.id == resourceId).FirstOrDefault();

		List<object> list = new List<object>
		{
			resource
		};

		if(list.Count > 0)
		{
			GameManager.mapManager.CreateNotification(GameManager.GetLocalizedString((resource.category == "Resource")? "string_alertRemoveResourcesTitle" : "string_alertItemsLostTitle"), string.Empty, string.Format(GameManager.GetLocalizedString((resource.category == "Resource")? "string_alertRemoveResourcesQty" : "string_alertItemsLostQty"), iQuantity), refreshCharacters: false, listItems: list);
		}
	}

	public int GetResource(string resourceId)
	{
		return GameManager.GetItemQuantity(resourceId);
	}

	/// <summary>
	/// itemId may list several ids separated by commas. Each id adds one unit, so "a,a" adds two
	/// and lists "a" twice. Empty entries from "a,,b" are dropped, but the ids are not trimmed.
	/// </summary>
	public void AddItem(string itemId)
	{
		string[] idItems = itemId.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries);

		List<object> list = new List<object>();

		foreach(string id in idItems)
		{
			GameManager.AddItemToInventory(id, 1);

			Item item = GameManager.items.Where(x => x.id == id).FirstOrDefault();
			list.Add(item);
		}

		if(list.Count > 0)
		{
			GameManager.mapManager.CreateNotification(GameManager.GetLocalizedString("string_alertItemsAddedTitle"), string.Empty, string.Empty, refreshCharacters: false, listItems: list);
		}
	}

	/// <summary>
	/// Same parsing as AddItem. Each listed id removes one unit.
	/// </summary>
	public void RemoveItem(string itemId)
	{
		string[] idItems = itemId.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries);

		List<object> list = new List<object>();

		foreach(string id in idItems)
		{
			GameManager.AddItemToInventory(id, -1);

			Item item = GameManager.items.Where(x => x.id == id).FirstOrDefault();
			list.Add(item);
		}

		if(list.Count > 0)
		{
			GameManager.mapManager.CreateNotification(GameManager.GetLocalizedString("string_alertItemsLostTitle"), string.Empty, string.Empty, refreshCharacters: false, listItems: list);
		}
	}

	public int GetItem(string itemId)
	{
		return GameManager.GetItemQuantity(itemId);
	}

	/// <summary>
	/// GameManager.UnfoldLoot expands the loot id into concrete items. Each item is added with its
	/// own quantity and listed in one notification.
	/// </summary>
	public void AddLootToInventory(string lootId)
	{
		List<Item> unfoldLoot = GameManager.UnfoldLoot(lootId, false);

		List<object> list = new List<object>();

		foreach (Item loot in unfoldLoot)
		{
			GameManager.AddItemToInventory(loot.id, loot.quantity);
			list.Add(loot);
		}

		if(list.Count > 0)
		{
			GameManager.mapManager.CreateNotification(GameManager.GetLocalizedString("string_alertItemsLootedTitle"), string.Empty, string.Empty, refreshCharacters: false, listItems: list);
		}
	}

	/// <summary>
	/// Puts the chance loot on the current place rather than in the inventory. One random package
	/// from lootPackagesChance is unfolded and appended to place.chanceLoot. The notification lists
	/// all of chanceLoot, including items added earlier.
	/// </summary>
	public void AddOpportunityLoot()
	{
		MapPlace place = GameManager.mapManager.actualPlace;
		place.unlockLootPackagesChance = true;
		int indexRndList = Utilities.rnd.Next(0, place.lootPackagesChance.Count);
		if (place.lootPackagesChance.Count > 0)
			place.chanceLoot.AddRange(GameManager.UnfoldLoot(place.lootPackagesChance[indexRndList], true));
		List<object> list = new List<object>();

		foreach(Item loot in place.chanceLoot)
		{
			list.Add(loot);
		}

		if(list.Count > 0)
		{
			GameManager.mapManager.CreateNotification(GameManager.GetLocalizedString("string_alertItemsLootedTitle"), string.Empty, string.Empty, refreshCharacters: false, listItems: list);
		}
	}

	/// <summary>
	/// Adds to the player's totalAvailablePoints. Nothing happens, and no notification is shown, if
	/// there is no player or points does not parse.
	/// </summary>
	public void AddExp(string points)
	{
		Character characterPlayer = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();

		int iPoints = 0;

		if(characterPlayer != null && int.TryParse(points, out iPoints))
		{
			characterPlayer.totalAvailablePoints += iPoints;
			GameManager.mapManager.CreateNotification(string.Format(GameManager.GetLocalizedString("string_alertXPGainedTitle"), iPoints), string.Empty, string.Empty, refreshCharacters: true, listItems: new List<object>());
		}
	}

	/// <summary>
	/// Returns 0 when there is no player or the player has no skill with that id. Otherwise it
	/// returns the skill's level.
	/// </summary>
	public int GetPlayerSkill(string skillName)
	{
		Character characterPlayer = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();

		Skill skill = (characterPlayer == null)? null : characterPlayer.Skills.Where(x => x.id == skillName).FirstOrDefault();
		if(skill == null)
		{
			return 0;
		}

		return skill.skillLevel;
	}

	/// <summary>
	/// Returns true when no player character exists, and otherwise only when isMale equals 1.
	/// </summary>
	public bool IsPCMale()
	{
		Character characterPlayer = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();

		return(characterPlayer == null || characterPlayer.isMale == 1);
	}

	public void OpenDialogue(string dialogue)
	{
		this.OpenDialogueInternal(dialogue, (int)DialoguePosition.Full);
	}

	/// <summary>
	/// Chains to another conversation without leaving the dialogue scene. It records the new
	/// dialogue and type, stops the current conversation and clears startConversation, so the next
	/// Update starts the new one. changeConversation keeps Update from ending the dialogue in
	/// between.
	/// </summary>
	public void OpenDialogueInternal(string dialogue, int dialogueType)
	{
		this.changeConversation = true;

		GameManager.actualDialogueType = dialogueType;
		GameManager.actualDialogue = dialogue;
		DialogueManager.StopConversation();

		this.startConversation = false;
	}

	/// <summary>
	/// Moves the main camera to x 4.9, keeping its y (the two-argument Vector3 sets z to 0), and
	/// stores that position for the map to use. It creates the player at GameManager.startNode.
	/// </summary>
	public void EndTutorial()
	{
		Camera.main.transform.position = new Vector3(4.9f, Camera.main.transform.position.y);
		GameManager.cameraPosition = Camera.main.transform.position;
		GameManager.refreshCamera = true;

		GameManager.mapManager.startNode = GameManager.startNode;
		GameManager.mapManager.CreatePlayer();

		GameManager.isTutorialActive = false;

		// Empties both weapon slots of the player and of the characters with ids "Jerome" and
		// "Demetra".
		Character characterPlayer = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();
		GameManager.DisequipItem(characterPlayer, "Weapon1", true);
		GameManager.DisequipItem(characterPlayer, "Weapon2", true);
		Character characterJerome = GameManager.characters.Where(x => x.id == "Jerome").FirstOrDefault();
		GameManager.DisequipItem(characterJerome, "Weapon1", true);
		GameManager.DisequipItem(characterJerome, "Weapon2", true);
		Character characterDemetra = GameManager.characters.Where(x => x.id == "Demetra").FirstOrDefault();
		GameManager.DisequipItem(characterDemetra, "Weapon1", true);
		GameManager.DisequipItem(characterDemetra, "Weapon2", true);

		// Sets the quantity of every Melee, Bow and Firearm item to 0.
		foreach(Item item in GameManager.items.Where(x => x.equipSlot == "Melee" || x.equipSlot == "Bow" || x.equipSlot == "Firearm"))
		{
			item.quantity = 0;
		}

		GameManager.refreshCharacters = true;
	}

	/// <summary>
	/// Sets the quest to state 1. SetQuestDone uses state 2. The notification appears only if the
	/// quest id exists in GameManager.quests.
	/// </summary>
	public void StartQuest(string questId)
	{
		GameManager.ChangeQuestState(questId, 1);
		Quest questNotification = GameManager.quests.Where(x => x.id == questId).FirstOrDefault();
		if(questNotification != null)
		{
			GameManager.mapManager.CreateNotification(string.Format(GameManager.GetLocalizedString("string_alertNewQuestTitle"), GameManager.GetLocalizedString(questNotification.name)), string.Empty, string.Empty, refreshCharacters: true, listItems: new List<object>());
		}
	}

	/// <summary>
	/// Moves the quest to the given phase and notifies with the quest's localized name when the
	/// quest exists.
	/// </summary>
	public void GoToSubquest(string questId, string questPhaseId)
	{
		GameManager.ChangeQuestPhase(questId, questPhaseId);
		Quest questNotification = GameManager.quests.Where(x => x.id == questId).FirstOrDefault();
		if(questNotification != null)
		{
			GameManager.mapManager.CreateNotification(string.Format(GameManager.GetLocalizedString("string_alertQuestUpdatedTitle"), GameManager.GetLocalizedString(questNotification.name)), string.Empty, string.Empty, refreshCharacters: true, listItems: new List<object>());
		}
	}

	public void SetQuestDone(string questId, string endingInfo)
	{
		GameManager.ChangeQuestState(questId, 2);
		Quest questNotification = GameManager.quests.Where(x => x.id == questId).FirstOrDefault();
		if(questNotification != null)
		{
			GameManager.mapManager.CreateNotification(string.Format(GameManager.GetLocalizedString("string_alertQuestCompletedTitle"), GameManager.GetLocalizedString(questNotification.name)), string.Empty, string.Empty, refreshCharacters: true, listItems: new List<object>());
		}
	}

	/// <summary>
	/// Only records the request. The trade opens when the dialogue ends, through EndCurrentDialogue
	/// with returnToActivity "OpenTrade" and this traderId.
	/// </summary>
	public void OpenTrade(string merchantName)
	{
		this.returnToActivity = "OpenTrade";
		this.traderId = merchantName;
	}

	/// <summary>
	/// Takes comma-separated, trimmed ids. It marks as present only the characters not already
	/// present, so the notification lists only newly joined members. The character refresh flag is
	/// set even when nobody changed.
	/// </summary>
	public void AddPartyMember(string characterId)
	{
		string[] idCharacters = characterId.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries);
		
		List<object> list = new List<object>();

		foreach(string id in idCharacters)
		{
			if(!this.FindNPC(id.Trim()))
			{
				Character character = GameManager.characters.Where(x => x.id == id.Trim()).FirstOrDefault();
				character.isPresent = true;
				list.Add(character);
			}
		}

		GameManager.refreshCharacters = true;

		if(list.Count > 0)
		{
			GameManager.mapManager.CreateNotification(GameManager.GetLocalizedString("string_alertAddPartyMemberTitle"), string.Empty, string.Empty, refreshCharacters: false, listItems: list);
		}
	}

	/// <summary>
	/// The inverse of AddPartyMember. Only characters currently present are removed and listed.
	/// </summary>
	public void RemovePartyMember(string characterId)
	{
		string[] idCharacters = characterId.Split(new string[]{","}, StringSplitOptions.RemoveEmptyEntries);

		List<object> list = new List<object>();

		foreach(string id in idCharacters)
		{
			if(this.FindNPC(id.Trim()))
			{
				Character character = GameManager.characters.Where(x => x.id == id.Trim()).FirstOrDefault();
				character.isPresent = false;
				list.Add(character);
			}
		}

		GameManager.refreshCharacters = true;

		if(list.Count > 0)
		{
			GameManager.mapManager.CreateNotification(GameManager.GetLocalizedString("string_alertRemovePartyMemberTitle"), string.Empty, string.Empty, refreshCharacters: false, listItems: list);
		}
	}

	/// <summary>
	/// Reports isPresent of the character whose id matches exactly.
	/// </summary>
	public bool FindNPC(string characterId)
	{
		Character character = GameManager.characters.Where(x => x.id == characterId).FirstOrDefault();
		return character.isPresent;
	}

	/// <summary>
	/// The id is parsed to an int, so a bad string looks for node 0. A found node is revealed both
	/// in its data (hiddenNode 0) and on its NodeController, and a notification follows.
	/// </summary>
	public void UnlockNode(string nodeId)
	{
		int iNodeId = 0;
		int.TryParse(nodeId, out iNodeId);

		MapNode node = GameManager.mapNodes.Where(n => n.id == iNodeId).FirstOrDefault();
		if(node != null)
		{
			node.hiddenNode = 0;
			NodeController nodeController = node.nodeObj.GetComponent<NodeController>();
			if(nodeController != null)
			{
				nodeController.hidden = false;
			}
			GameManager.mapManager.CreateNotification(GameManager.GetLocalizedString("string_alertNodeUnlockedTitle"), string.Empty, string.Empty, refreshCharacters: true, listItems: new List<object>());
		}
	}

	/// <summary>
	/// Reveals the place in its node's data. If the player is on that node right now, the place
	/// objects are destroyed and rebuilt so the place appears at once.
	/// </summary>
	public void UnlockArea(string nodeId, string placeId)
	{
		int iNodeId = 0;
		int.TryParse(nodeId, out iNodeId);

		MapNode node = GameManager.mapNodes.Where(n => n.id == iNodeId).FirstOrDefault();
		if(node != null)
		{
			MapPlace place = node.MapPlaces.Where(x => x.id == placeId).FirstOrDefault();
			if(place != null)
			{
				place.hiddenPlace = 0;
				if(GameManager.mapManager.actualNode.id == iNodeId)
				{
					GameManager.mapManager.DestroyPlaces(GameManager.mapManager.actualNode.id);
					GameManager.mapManager.CreatePlaces(GameManager.mapManager.actualNode.id);
				}
				GameManager.mapManager.CreateNotification(GameManager.GetLocalizedString("string_alertPlaceUnlockedTitle"), string.Empty, string.Empty, refreshCharacters: true, listItems: new List<object>());
			}
		}

		// These four place ids also switch on their map icons, even when the node or place lookup
		// above found nothing.
		if(placeId == "place_eden")
		{
			GameManager.showIconEden = true;
			GameManager.mapManager.iconEden.SetActive(true);
		}
		if(placeId == "place_temple")
		{
			GameManager.showIconTemple = true;
			GameManager.mapManager.iconTemple.SetActive(true);
		}
		if(placeId == "place_robert")
		{
			GameManager.showIconRobert = true;
			GameManager.mapManager.iconRobert.SetActive(true);
		}
		if(placeId == "place_morgan")
		{
			GameManager.showIconMorgan = true;
			GameManager.mapManager.iconMorgan.SetActive(true);
		}
	}

	/// <summary>
	/// Loads the image from Resources under Textures/Dialogue/Backgrounds. A type 2 dialogue draws
	/// into the cutscene background, and every other type draws into the normal background.
	/// </summary>
	public void LoadDialogueBackground(string imageName)
	{
		GameObject dialogueBackgroundGO = (GameManager.actualDialogueType == 2)? this.dialogueBackgroundCutScene : this.dialogueBackground;

		string textureName = string.Format("Textures/Dialogue/Backgrounds/{0}", imageName);
		dialogueBackgroundGO.GetComponent<RawImage>().texture = Resources.Load(textureName) as Texture;
	}

	public void LoadDialogueImage(string imageName)
	{
		// Both the image and its border follow the same type test as the UI choice in Update.
		GameObject dialogueImageGO = (GameManager.actualDialogueType == 1 || GameManager.actualDialogueType == (int)DialoguePosition.Tutorial || GameManager.actualDialogueType == 4)? this.dialogueImageEvents : this.dialogueImage;
		GameObject dialogueImageBorderGO = (GameManager.actualDialogueType == 1 || GameManager.actualDialogueType == (int)DialoguePosition.Tutorial || GameManager.actualDialogueType == 4)? this.dialogueImageEventsBorder : this.dialogueImageBorder;

		// With a CanvasGroupManager, the first image of an inactive canvas activates it. When the
		// canvas is already active, the alpha is first set to 0.25 and then the new texture is
		// loaded. Every path resizes the image to the texture's native size.
		if(dialogueImageGO.GetComponent<CanvasGroupManager>() != null)
		{
			if(!dialogueImageGO.GetComponent<CanvasGroupManager>().canvasActive)
			{
				dialogueImageGO.GetComponent<CanvasGroupManager>().canvasActive = true;
				dialogueImageGO.GetComponent<RawImage>().texture = Resources.Load("Textures/Dialogue/Images/" + imageName) as Texture;
				dialogueImageGO.GetComponent<RawImage>().SetNativeSize();
			}
			else
			{
				dialogueImageGO.GetComponent<CanvasGroup>().alpha = 0.25f;
				dialogueImageGO.GetComponent<RawImage>().texture = Resources.Load("Textures/Dialogue/Images/" + imageName) as Texture;
				dialogueImageGO.GetComponent<RawImage>().SetNativeSize();
			}
		}
		else
		{
			dialogueImageGO.GetComponent<RawImage>().texture = Resources.Load("Textures/Dialogue/Images/" + imageName) as Texture;
			dialogueImageGO.GetComponent<RawImage>().SetNativeSize();
		}

		// The border follows the loaded texture width: 800 and over gets big, 550 to 799 gets medium,
		// and under 550 gets small.
		if(dialogueImageGO.GetComponent<RawImage>().texture != null && dialogueImageGO.GetComponent<RawImage>().texture.width >= 800)
		{
			dialogueImageBorderGO.GetComponent<RawImage>().texture = this.bigBorder;
		}
		else if(dialogueImageGO.GetComponent<RawImage>().texture != null && dialogueImageGO.GetComponent<RawImage>().texture.width < 800 && dialogueImageGO.GetComponent<RawImage>().texture.width >= 550)
		{
			dialogueImageBorderGO.GetComponent<RawImage>().texture = this.mediumBorder;
		}
		else if(dialogueImageGO.GetComponent<RawImage>().texture != null && dialogueImageGO.GetComponent<RawImage>().texture.width < 550)
		{
			dialogueImageBorderGO.GetComponent<RawImage>().texture = this.smallBorder;
		}
		// If the texture failed to load, none of the branches above runs, so the border keeps its
		// previous texture but is still resized.
		dialogueImageBorderGO.GetComponent<RawImage>().SetNativeSize();
	}

	/// <summary>
	/// Looks under Audio/Soundtrack. A missing clip is silently ignored.
	/// </summary>
	public void PlayTrack(string trackName)
	{
		AudioClip track = Resources.Load("Audio/Soundtrack/" + trackName) as AudioClip;
		if(track != null)
		{
			GameManager.PlayClipOnCurrentScene(track, true);
		}
	}

	/// <summary>
	/// Looks under Audio/SFX. A missing clip is silently ignored.
	/// </summary>
	public void PlayEffect(string effectName)
	{
		AudioClip effect = Resources.Load("Audio/SFX/" + effectName) as AudioClip;
		if(effect != null)
		{
			GameManager.PlayClipOnCurrentScene(effect);
		}
	}

	/// <summary>
	/// Captures the Dialogue System data first so the save holds the variables set so far in this
	/// conversation. It then saves with the camera position and current node and writes slot 1.
	/// </summary>
	public void Autosave()
	{
		GameManager.dialogueSystemSaveData = PersistentDataManager.GetSaveData();
		GameManager.SaveGame(Camera.main.transform.position, GameManager.mapManager.actualNode.id, showScene: false);
		GameManager.SaveSlot(1, true, true);
	}

	/// <summary>
	/// Lets a conversation choose the destination passed to EndCurrentDialogue when the dialogue
	/// ends.
	/// </summary>
	public void ReturnToActivity(string activity)
	{
		this.returnToActivity = activity;
	}

	public void StartFight(string fightInfo, string fightID)
	{
		// Type 1 dialogues get "StartFightAndHuntingScavenging", and all other types get
		// "StartFight". The fight starts only when the dialogue ends.
		this.returnToActivity = (GameManager.actualDialogueType == 1)? "StartFightAndHuntingScavenging" : "StartFight";
		this.fightId = fightID;
	}

	/// <summary>
	/// Parses both bounds, and a bad string becomes 0. It swaps them if they are reversed, so
	/// "10","-5" becomes -5..10. Because valueMin is then negative, the notification uses the wound
	/// title.
	/// </summary>
	public void HealPartyMember(string characterId, string sValueMin, string sValueMax)
	{
		List<object> list = new List<object>();

		int valueMin = 0;
		int.TryParse(sValueMin, out valueMin);

		int valueMax = 0;
		int.TryParse(sValueMax, out valueMax);

		if(valueMin > valueMax)
		{
			int tmp = valueMin;
			valueMin = valueMax;
			valueMax = tmp;
		}

		// characterId selects targets: "all", "other" (non-player), "player", "random" (one
		// present non-player) or an exact id. The keywords ignore case, but the exact id does not.
		// Only present characters are affected.
		string randomChar = string.Empty;
		if(characterId.ToLower() == "random")
		{
			int numCharacters = GameManager.characters.Where(x => x.isPresent && !x.isPlayer).Count();
			if(numCharacters > 0)
			{
				int indexChar = Utilities.rnd.Next(0, numCharacters);
				randomChar = GameManager.characters.Where(x => x.isPresent && !x.isPlayer).ToList()[indexChar].id;
			}
		}
		foreach(Character character in GameManager.characters.Where(x => x.isPresent && (characterId.ToLower() == "all" || (characterId.ToLower() == "other" && !x.isPlayer) || (characterId.ToLower() == "player" && x.isPlayer) || characterId == x.id || characterId.ToLower() == "random" && randomChar == x.id)))
		{
			// Each target gets its own roll. actualHp is then held between 0 and hp, so with hp
			// 50, actualHp 45 and a roll of 8, the result is 50.
			int heal = Utilities.rnd.Next(valueMin, valueMax);

			character.actualHp += heal;
			if(character.actualHp < 0)
			{
				character.actualHp = 0;
			}
			if(character.actualHp > character.hp)
			{
				character.actualHp = character.hp;
			}

			list.Add(character);
		}

		GameManager.mapManager.CreateNotification((valueMin >= 0)? GameManager.GetLocalizedString("string_alertHealPartyMemberTitle") : GameManager.GetLocalizedString("string_alertWoundPartyMemberTitle"), string.Empty, string.Empty, refreshCharacters: false, listItems: list);
		GameManager.refreshCharacters = true;
	}

	/// <summary>
	/// Registers a casual event once per dialogue name, and later calls with the same name are
	/// ignored. The trigger value is drawn from Utilities.rnd between the parsed min and max.
	/// </summary>
	public void StartCasualEvent(string dialogueName, string sMin, string sMax)
	{
		int min = 0;
		int.TryParse(sMin, out min);
		int max = 0;
		int.TryParse(sMax, out max);

		if(GameManager.casualEvents.Where(x => x.dialogueName == dialogueName).Count() == 0)
		{
			int trigger = Utilities.rnd.Next(min, max);

			GameManager.casualEvents.Add(new CasualEvent(dialogueName, trigger));
		}
	}

	/// <summary>
	/// Sets actualLevel directly, not by adding. Values below 1, or a string that fails to parse,
	/// give level 1.
	/// </summary>
	public void LevelUp(string characterId, string sLevel)
	{
		int level = 0;
		int.TryParse(sLevel, out level);

		Character character = GameManager.characters.Where(x => x.id == characterId.Trim()).FirstOrDefault();

		character.actualLevel = Math.Max(level, 1);
	}

	public void GoToAct(string act)
	{
	}

	/// <summary>
	/// Works like OpenDialogueInternal but forces type 2. The next Update shows the cutscene UI,
	/// and the dialogue then returns to "TheEnd".
	/// </summary>
	public void TheEnd(string dialogue)
	{
		this.changeConversation = true;

		GameManager.actualDialogueType = 2;
		GameManager.actualDialogue = dialogue;
		DialogueManager.StopConversation();

		this.startConversation = false;
	}

	/// <summary>
	/// Sets the game-over flag and loads the GameOver scene on top of the current scenes, making it
	/// the active scene once loaded.
	/// </summary>
	public void GameOver()
	{
		GameManager.gameOver = true;
		GameManager.actualScene = "GameOver";
		SceneManager.LoadScene("GameOver", LoadSceneMode.Additive);
		GameManager.SetActiveSceneOnLoad("GameOver");
	}

	/// <summary>
	/// Does nothing unless GameManager.useSteam is set. A known id sets its flag, and SetStats is
	/// then called even for an id that matches no case.
	/// </summary>
	public void UnlockAchievement(string id)
	{
		if(GameManager.useSteam)
		{
			switch(id)
			{
				case "Achievement_Ammo":
				SteamStatsAndAchievementsStatic.bAchievement_Ammo = true;
				break;

				case "Achievement_Bertrand":
				SteamStatsAndAchievementsStatic.bAchievement_Bertrand = true;
				break;

				case "Achievement_Civil":
				SteamStatsAndAchievementsStatic.bAchievement_Civil = true;
				break;

				case "Achievement_Eden":
				SteamStatsAndAchievementsStatic.bAchievement_Eden = true;
				break;

				case "Achievement_Party":
				SteamStatsAndAchievementsStatic.bAchievement_Party = true;
				break;

				case "Achievement_Garden":
				SteamStatsAndAchievementsStatic.bAchievement_Garden = true;
				break;

				case "Achievement_White":
				SteamStatsAndAchievementsStatic.bAchievement_White = true;
				break;

				case "Achievement_Janeve":
				SteamStatsAndAchievementsStatic.bAchievement_Janeve = true;
				break;

				case "Achievement_Junkyard":
				SteamStatsAndAchievementsStatic.bAchievement_Junkyard = true;
				break;

				case "Achievement_Vernon":
				SteamStatsAndAchievementsStatic.bAchievement_Vernon = true;
				break;

				case "Achievement_Laboratory":
				SteamStatsAndAchievementsStatic.bAchievement_Laboratory = true;
				break;

				case "Achievement_Mercenaries":
				SteamStatsAndAchievementsStatic.bAchievement_Mercenaries = true;
				break;

				case "Achievement_Temple":
				SteamStatsAndAchievementsStatic.bAchievement_Temple = true;
				break;

				case "Achievement_Tree":
				SteamStatsAndAchievementsStatic.bAchievement_Tree = true;
				break;

				case "Achievement_Morgan":
				SteamStatsAndAchievementsStatic.bAchievement_Morgan = true;
				break;

				case "Achievement_BecomeWhite":
				SteamStatsAndAchievementsStatic.bAchievement_BecomeWhite = true;
				break;

				case "Achievement_Wind":
				SteamStatsAndAchievementsStatic.bAchievement_Wind = true;
				break;

				case "Achievement_Wolf":
				SteamStatsAndAchievementsStatic.bAchievement_Wolf = true;
				break;
			}

			SteamStatsAndAchievementsStatic.SetStats();
		}
	}

	/// <summary>
	/// Called from Update when the dialogue really ends, after the save data is taken. It removes
	/// the names registered in Start, so Lua calls made outside a dialogue no longer reach this
	/// instance.
	/// </summary>
	public void UnregisterLuaFunctions()
	{
		Lua.UnregisterFunction("AddResource");
		Lua.UnregisterFunction("UseResource");
		Lua.UnregisterFunction("GetResource");
		Lua.UnregisterFunction("AddItem");
		Lua.UnregisterFunction("RemoveItem");
		Lua.UnregisterFunction("GetItem");
		Lua.UnregisterFunction("AddLootToInventory");
		Lua.UnregisterFunction("AddExp");
		Lua.UnregisterFunction("GetPlayerSkill");
		Lua.UnregisterFunction("IsPCMale");
		Lua.UnregisterFunction("OpenDialogue");
		Lua.UnregisterFunction("StartQuest");
		Lua.UnregisterFunction("GoToSubquest");
		Lua.UnregisterFunction("SetQuestDone");
		Lua.UnregisterFunction("EndTutorial");
		Lua.UnregisterFunction("OpenTrade");
		Lua.UnregisterFunction("AddPartyMember");
		Lua.UnregisterFunction("RemovePartyMember");
		Lua.UnregisterFunction("FindNPC");
		Lua.UnregisterFunction("UnlockNode");
		Lua.UnregisterFunction("UnlockArea");
		Lua.UnregisterFunction("LoadDialogueBackground");
		Lua.UnregisterFunction("LoadDialogueImage");
		Lua.UnregisterFunction("PlayTrack");
		Lua.UnregisterFunction("PlayEffect");
		Lua.UnregisterFunction("Autosave");
		Lua.UnregisterFunction("ReturnToActivity");
		Lua.UnregisterFunction("StartFight");
		Lua.UnregisterFunction("HealPartyMember");
		Lua.UnregisterFunction("StartCasualEvent");
		Lua.UnregisterFunction("LevelUp");
		Lua.UnregisterFunction("GoToAct");
		Lua.UnregisterFunction("TheEnd");
		Lua.UnregisterFunction("UnlockAchievement");
		Lua.UnregisterFunction("AddOpportunityLoot");
		Lua.UnregisterFunction("GameOver");
	}
}
