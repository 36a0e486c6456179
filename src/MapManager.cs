/*
 * Runs the world-map scene and keeps its on-screen objects in step with the static GameManager
 * state. Start equips each character's starting gear, may restore a save into GameManager, then
 * builds node markers before the player marker, which needs a node's object to stand on. Each
 * frame, Update consumes GameManager refresh flags to rebuild the resource counters and character
 * bar, opens overlay scenes additively from hotkeys, reveals a delayed tooltip and runs a music
 * crossfade. Other scripts call the public methods to build or remove places, toggle nodes,
 * advance per-step counters and post notifications. A debug console turns typed commands into
 * GameManager calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MapManager : MonoBehaviour {

	[Header("Audio")] public AudioSource sfxSpeaker;

	public AudioSource musicSpeaker;

	public AudioClip[] ambient;

	/// <summary>
	/// Set by PlayClip when a music clip is requested while another is playing; Update then lowers
	/// the music volume to zero before starting trackToPlay.
	/// </summary>
	public bool fadeToTrack; 

	public AudioClip trackToPlay;

	[Header("Canvas & risorse")] public GameObject worldSpaceCanvas;

	public GameObject placesCanvas;

	public GameObject notificationContainer;

	public GameObject foodImage;

	public GameObject bulletsImage;

	public GameObject medicinesImage;

	public GameObject charactersBar;

	public GameObject console;

	/// <summary>
	/// Mirrors the console's visibility; while true, the I, C and J hotkeys in Update are ignored
	/// so typing in the console does not open scenes.
	/// </summary>
	public bool activeConsole;

	[Header("Prefab")] public GameObject prefabNode;

	public GameObject prefabPlace;

	public GameObject prefabSettlement;

	public GameObject prefabPlayer;

	public GameObject prefabPlayerCharacter;

	public GameObject prefabCharacter;

	public GameObject prefabNotification;

	public GameObject prefabNotificationLight;

	public GameObject prefabItemSlot;

	public GameObject prefabAvatarSlot;

	/// <summary>
	/// Id of the node the player marker is placed on: Start sets it to the tutorial node, and
	/// LoadGame replaces it with the saved node id.
	/// </summary>
	public int startNode;

	/// <summary>
	/// Reassigned by CreatePlayer and by ChangeActiveStateAdjacentNodes; SelectPlace, RefreshNodes
	/// and saving all read it.
	/// </summary>
	public MapNode actualNode;

	public MapPlace actualPlace;

	[Header("Icone")] public GameObject iconEden;

	public GameObject iconTemple;

	public GameObject iconRobert;

	public GameObject iconMorgan;

	[Header("Tooltip")] public GameObject tooltipPrefab;

	public GameObject tooltipParent;

	/// <summary>
	/// True from SetTooltip until HideTooltip; while set, Update counts timerTooltip down and then
	/// calls ShowTooltip every frame.
	/// </summary>
	private bool timingShowTooltip;

	private float timerTooltip = 0.0f;

	private GameObject actualTooltip;

	/// <summary>
	/// Registers this instance in GameManager during Awake, which Unity runs before any Start in
	/// the scene.
	/// </summary>
	private void Awake() {
		GameManager.mapManager = this;
		GameManager.inGame = true;
	}

	
	private void Start() {
		
		sfxSpeaker.volume = GameManager.volume;
		musicSpeaker.volume = GameManager.volume;

		// Next's upper bound is exclusive, so the index runs from 0 to ambient.Count() - 1.
		var track = Utilities.rnd.Next(0, ambient.Count());

		GameManager.PlayClipOnCurrentScene(ambient[track], true);

		foreach (var c in GameManager.characters) {
			

			// FirstOrDefault gives null when no catalogue item has the id, so a character with no
			// starting item for a slot simply gets nothing equipped there.
			var armor = GameManager.items.Where(x => x.id == c.startingArmor).FirstOrDefault();

			if (armor != null) {
				// Equips a Clone of the catalogue entry rather than the entry from
				// GameManager.items itself.
				GameManager.EquipItem(c, armor.Clone(), "Armor");
			}


			var weapon1 = GameManager.items.Where(x => x.id == c.startingFirstWeapon).FirstOrDefault();

			if (weapon1 != null) {
				GameManager.EquipItem(c, weapon1.Clone(), "Weapon1");
			}

			var weapon2 = GameManager.items.Where(x => x.id == c.startingSecondWeapon).FirstOrDefault();

			if (weapon2 != null) {
				GameManager.EquipItem(c, weapon2.Clone(), "Weapon2");
			}
		}

		if (SceneManager.GetSceneByName("CharacterCreation").isLoaded) {
			SceneManager.UnloadSceneAsync("CharacterCreation");
		}


		// Tutorial defaults are set first so that LoadGame, called next, can overwrite both
		// startNode and the tutorial flag with saved values.
		startNode = GameManager.startTutorialNode;
		GameManager.isTutorialActive = true;


		if (GameManager.startMapLoadGame) {
			LoadGame();
			GameManager.refreshCamera = true;
		}

		// Raising both flags makes the first Update fill the resource counters and build the
		// character bar.
		GameManager.refreshResource = true;
		GameManager.refreshCharacters = true;

		// CreateNodes must run before CreatePlayer, which reads actualNode.nodeObj set here.
		CreateNodes();

		CreatePlayer();

	}

	private void Update() {

		// Once the timer reaches zero ShowTooltip runs every frame, refreshing the tooltip until
		// HideTooltip clears timingShowTooltip.
		if (timingShowTooltip) {
			if (timerTooltip > 0) {
				timerTooltip -= Time.deltaTime;
			} else {
				ShowTooltip();
			}

		}

		// Each refresh flag is cleared before the work so any script can request a rebuild by
		// setting it again.
		if (GameManager.refreshResource) {
			GameManager.refreshResource = false;

			foodImage.GetComponentInChildren<Text>().text = GameManager.GetItemQuantity("item_food").ToString();
			bulletsImage.GetComponentInChildren<Text>().text = GameManager.GetItemQuantity("item_bullets").ToString();
			medicinesImage.GetComponentInChildren<Text>().text = GameManager.GetItemQuantity("item_medicines")
				.ToString();
		}

		if (GameManager.refreshCharacters) {
			GameManager.refreshCharacters = false;

			DestroyCharacters();
			CreateCharacters();
		}

		// Ctrl plus backslash toggles the console; the else-if chain means at most one hotkey
		// action happens per frame, and only while the map is the current scene.
		if (Input.GetKeyDown(KeyCode.Backslash) &&
		    (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) &&
		    GameManager.actualScene == "MainGame") {

			activeConsole = !activeConsole;
			console.SetActive(!console.activeSelf);

		} else if (Input.GetKeyDown(KeyCode.I) && GameManager.actualScene == "MainGame" && !activeConsole) {
			GameManager.actualInventoryMode = (int)InventoryModes.Inventory;
			GameManager.actualInventoryCharacterId = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault().id;
			GameManager.actualScene = "Inventory";
			SceneManager.LoadScene("Inventory", LoadSceneMode.Additive);
			GameManager.SetActiveSceneOnLoad("Inventory");
			HideTooltip();

		} else if (Input.GetKeyDown(KeyCode.C) && GameManager.actualScene == "MainGame" && !activeConsole) {
			GameManager.actualScene = "CharacterCreation";
			SceneManager.LoadScene("CharacterCreation", LoadSceneMode.Additive);
			GameManager.SetActiveSceneOnLoad("CharacterCreation");
			HideTooltip();

		} else if (Input.GetKeyDown(KeyCode.J) && GameManager.actualScene == "MainGame" && !activeConsole) {
			GameManager.actualScene = "Diary";
			SceneManager.LoadScene("Diary", LoadSceneMode.Additive);
			GameManager.SetActiveSceneOnLoad("Diary");
			HideTooltip();
		}


		// The volume falls by GameManager.volume / 2 each second, so a fade from full volume takes
		// about two seconds: at volume 0.8 it drops 0.4 per second.
		if (fadeToTrack) {
			musicSpeaker.volume -= GameManager.volume * Time.deltaTime / 2;
			if (musicSpeaker.volume <= 0.0f) {
				musicSpeaker.Stop();
				// After Stop the speaker is not playing, so PlayClip takes its direct branch,
				// clears fadeToTrack and restores the volume.
				PlayClip(trackToPlay, GameManager.volume, true);
			}
		}

		// Starts a random ambient track when music has ended, unless music is turned off, a fade
		// is running, or the Fights scene is loaded.
		if (!musicSpeaker.isPlaying && !GameManager.musicOff && !fadeToTrack) {
			if (!SceneManager.GetSceneByName("Fights").isLoaded) {

				var track = Utilities.rnd.Next(0, ambient.Count());

				GameManager.PlayClipOnCurrentScene(ambient[track], true);

			}
		}



	}

	private void OnApplicationQuit() {

		if (GameManager.useSteam) {
			SteamManagerStatic.ShutDown();
		}
	}

	/// <summary>
	/// Creates one marker per map node and copies the node's saved flags into its NodeController;
	/// hiddenNode and questTargetNode are integers where any value above zero means true.
	/// </summary>
	private void CreateNodes() {

		foreach (var n in GameManager.mapNodes) {

			// Node coordinates are multiplied by the canvas scale, so a node at x = 100 on a
			// canvas scaled 0.01 lands at world x = 1.
			var nodeObj = Instantiate(prefabNode,
				new Vector3(n.x * worldSpaceCanvas.transform.localScale.x, n.y * worldSpaceCanvas.transform.localScale.y, 0), Quaternion.identity,
				worldSpaceCanvas.transform);

			// The node keeps its marker in nodeObj so later calls can reach the NodeController
			// through it.
			n.nodeObj = nodeObj;

			var controller = nodeObj.GetComponent<NodeController>();
			if (controller != null) {
				controller.nodeId = n.id;
				controller.hidden = n.hiddenNode > 0;
				controller.visited = n.visitedNode;
				controller.active = n.activeNode;
				controller.questTarget = n.questTargetNode > 0;
			}


		}

		if (GameManager.showIconEden) {
			iconEden.SetActive(true);
		}

		if (GameManager.showIconTemple) {
			iconTemple.SetActive(true);
		}

		if (GameManager.showIconRobert) {
			iconRobert.SetActive(true);
		}

		if (GameManager.showIconMorgan) {
			iconMorgan.SetActive(true);
		}

	}

	/// <summary>
	/// Places a fresh player marker on the node with id startNode, replacing any earlier marker; if
	/// no node has that id, nothing changes.
	/// </summary>
	public void CreatePlayer() {

		var player = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();

		// An earlier marker's node is released first, as leaving it would.
		var oldMover = (player != null && player.playerObj != null) ? player.playerObj.GetComponent<Mover>() : null;
		if (oldMover != null && oldMover.currentNode != null) {
			oldMover.currentNode.GetComponent<NodeController>().currentNode = false;
		}

		actualNode = GameManager.mapNodes.Where(n => n.id == startNode).FirstOrDefault();

		if (actualNode != null) {

			// noCostMovement is raised only while the marker is created and placed, and cleared at
			// the end.
			GameManager.noCostMovement = true;

			if (player != null && player.playerObj != null) {
				Destroy(player.playerObj);
			}

			var pObj = Instantiate(prefabPlayer,
				new Vector3(actualNode.x * worldSpaceCanvas.transform.localScale.x, actualNode.y * worldSpaceCanvas.transform.localScale.y, 0),
				Quaternion.identity, worldSpaceCanvas.transform);

			var mover = pObj.GetComponent<Mover>();
			if (mover != null) {
				mover.nodeCanvas = worldSpaceCanvas;
				mover.currentNode = actualNode.nodeObj;
			}

			var controller = actualNode.nodeObj.GetComponent<NodeController>();
			if (controller != null) {
				controller.currentNode = true;
			}

			if (player != null) {
				player.playerObj = pObj;
			}

			GameManager.noCostMovement = false;
		}

	}

	/// <summary>
	/// Builds the clickable places of one node, showing only those not hidden, off respawn and
	/// within the player's exploration level.
	/// </summary>
	public void CreatePlaces(int nodeId) {

		var node = GameManager.mapNodes.Where(n => n.id == nodeId).FirstOrDefault();

		if (node != null) {
			var player = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();

			var exploration = player == null ? null : player.Skills.Where(x => x.id == "skill_exploration").FirstOrDefault();

			// With no player or no exploration skill the level defaults to 5.
			var explorationLevel = exploration == null ? 5 : exploration.skillLevel;

			// A place with minExplorationLevel 3 stays hidden at level 2 and appears at level 3 or
			// higher; timeRespawn must have counted down to 0.
			var mapPlacesVisible = node.MapPlaces.Where(x => x.hiddenPlace == 0 && x.minExplorationLevel <= explorationLevel && x.timeRespawn == 0);

			foreach (var p in mapPlacesVisible) {
				var pObj = Instantiate(p.areaType == "Settlement" ? prefabSettlement : prefabPlace,
					placesCanvas.transform);
				pObj.transform.localScale = placesCanvas.transform.localScale;

				var controller = pObj.GetComponent<PlacesController>();
				if (controller != null) {
					controller.placeId = p.id;
					controller.placeName = p.panelName;
					controller.placeDescription = p.panelDescription;
					controller.placeLoot = p.loot;
					controller.placeDanger = p.danger;

					// A place is marked as a quest target only when some quest's current phase
					// targets this node and names this place.
					if (node.nodeObj.GetComponent<NodeController>().questTarget) {
						var quest = GameManager.quests.Where(x =>
								x.currentPhase != null && x.currentPhase.phaseTarget == nodeId &&
								x.currentPhase.phaseTargetPlace == p.id)
							.FirstOrDefault();
						if (quest != null) {
							controller.questTarget = true;
							p.questTarget = true;
						}

					}

				}

				var placeImg = pObj.GetComponentsInChildren<RawImage>().Where(i => i.name == "PlaceImage")
					.FirstOrDefault();
				if (placeImg != null) {
					placeImg.texture = p.icon;
				}

				// refObj lets DestroyPlaces find and remove the object later.
				p.refObj = pObj;

			}

		}
	}

	/// <summary>
	/// Removes the objects CreatePlaces built for a node and clears their references, so
	/// CreatePlaces can rebuild them afterwards.
	/// </summary>
	public void DestroyPlaces(int nodeId) {

		var node = GameManager.mapNodes.Where(n => n.id == nodeId).FirstOrDefault();
		if (node != null) {
			foreach (var p in node.MapPlaces) {
				Destroy(p.refObj);
				p.refObj = null;
			}
		}

	}

	/// <summary>
	/// Also makes the given node the current actualNode. Deactivating also switches off the node
	/// itself, while activating only touches its neighbours.
	/// </summary>
	public void ChangeActiveStateAdjacentNodes(int nodeId, bool active) {

		actualNode = GameManager.mapNodes.Where(n => n.id == nodeId).FirstOrDefault();

		if (actualNode != null) {

			if (!active) {
				actualNode.nodeObj.GetComponent<NodeController>().active = false;
			}

			foreach (var adjId in actualNode.AdjacentNodesList) {

				var adjNode = GameManager.mapNodes.Where(n => n.id == adjId).FirstOrDefault();

				if (adjNode != null) {

					var controller = adjNode.nodeObj.GetComponent<NodeController>();
					if (controller != null) {
						controller.active = active;
					}
				}


			}

		}



	}

	/// <summary>
	/// An entering dialogue plays only once: afterwards it is cleared and the place hidden, so the
	/// next selection goes to its area scene. The value "None" counts as no dialogue.
	/// </summary>
	public void SelectPlace(string placeId) {

		actualPlace = actualNode.MapPlaces.Where(p => p.id == placeId).FirstOrDefault();

		if (!string.IsNullOrEmpty(actualPlace.enteringDialog) && actualPlace.enteringDialog != "None") {

			GameManager.StartDialogue(actualPlace.enteringDialog, (int)DialoguePosition.Full);
			actualPlace.enteringDialog = string.Empty;
			actualPlace.hiddenPlace = 1;

		} else {

			// Area types other than Hunting, Scavenging and Settlement open no scene.
			if (actualPlace.areaType == "Hunting" || actualPlace.areaType == "Scavenging") {
				GameManager.actualScene = "HuntingScavenging";
				SceneManager.LoadScene("HuntingScavenging", LoadSceneMode.Additive);
				GameManager.SetActiveSceneOnLoad("HuntingScavenging");
			} else if (actualPlace.areaType == "Settlement") {
				GameManager.actualScene = "SettlementsPanels";
				SceneManager.LoadScene("SettlementsPanels", LoadSceneMode.Additive);
				GameManager.SetActiveSceneOnLoad("SettlementsPanels");
			}
		}
	}

	/// <summary>
	/// Advances one step of map time: place respawn counters drop toward zero and each node
	/// redraws, then due casual events are attached to the current node.
	/// </summary>
	public void RefreshNodes() {

		foreach (var n in GameManager.mapNodes) {
			foreach (var p in n.MapPlaces) {
				if (p.timeRespawn > 0) {
					p.timeRespawn -= 1;
				}
			}

			n.nodeObj.GetComponent<NodeController>().UpdateNodeAppearance();
		}

		// Walking the list backwards keeps Remove from shifting entries still to be visited.
		for (int i = GameManager.casualEvents.Count - 1; i >= 0; i--) {

			var casualEvent = GameManager.casualEvents[i];

			if (casualEvent.stepNumber > 0) {
				casualEvent.stepNumber -= 1;
			}

			// An event fires when its counter reaches 0, e.g. stepNumber 1 becomes 0 here, but
			// only if the current node is not a quest target and has no pending dialogue;
			// otherwise it stays queued at 0 and is retried on later calls.
			if (casualEvent.stepNumber == 0 && actualNode.questTargetNode == 0 &&
			    string.IsNullOrEmpty(actualNode.enteringDialog)) {
				actualNode.enteringDialog = casualEvent.dialogueName;

				GameManager.casualEvents.Remove(casualEvent);

			}
		}

	}

	/// <summary>
	/// Counts every trader's respawn timer down by one step, stopping at zero.
	/// </summary>
	public void RefreshTraders() {

		foreach (var t in GameManager.traders) {
			if (t.timeRespawn > 0) {
				t.timeRespawn -= 1;
			}
		}

	}

	/// <summary>
	/// Builds one bar entry per present character, with the player first because OrderByDescending
	/// puts true before false, and the rest ordered by their order value.
	/// </summary>
	public void CreateCharacters() {

		foreach (var c in GameManager.characters.Where(x => x.isPresent).OrderByDescending(x => x.isPlayer)
			.ThenBy(x => x.order)) {
			var cObj = Instantiate(c.isPlayer ? prefabPlayerCharacter : prefabCharacter, charactersBar.transform);
			cObj.transform.localScale = charactersBar.transform.localScale;

			c.characterMapObj = cObj;

			var controller = cObj.GetComponent<CharacterMapController>();
			if (controller != null) {
				controller.characterImage.GetComponent<RawImage>().texture = c.avatarSmall;

				var maskImage = controller.maskImageFreeze.GetComponent<RectTransform>();
				// The freeze mask grows with missing health: at full health its height is 0, and
				// at 0 health it is 114 for the player and 100 for others.
				maskImage.sizeDelta = new Vector2(maskImage.sizeDelta.x, (1 - (c.actualHp / c.hp)) * (c.isPlayer ? 114 : 100));

				controller.characterImageFreeze.GetComponent<RawImage>().texture = c.avatarIced;

				// The medkit button works only for characters below full health, and the dialogue
				// button stays disabled while the tutorial is active.
				controller.buttonMedkit.GetComponent<Button>().interactable = c.actualHp < c.hp;

				if (controller.buttonDialogue != null) {
					controller.buttonDialogue.GetComponent<Button>().interactable = !GameManager.isTutorialActive;
				}
			}
		}
	}

	public void DestroyCharacters() {

		foreach (var c in GameManager.characters) {
			if (c.characterMapObj != null) {
				Destroy(c.characterMapObj);
				c.characterMapObj = null;
			}
		}

	}

	/// <summary>
	/// A music request while music is playing is deferred to the fade in Update. A music request
	/// with no music speaker falls through to the effects speaker.
	/// </summary>
	public void PlayClip(AudioClip clip, float volume, bool music) {
		if (music && musicSpeaker != null) {
			if (musicSpeaker.isPlaying) {
				fadeToTrack = true;
				trackToPlay = clip;
			} else {
				fadeToTrack = false;
				musicSpeaker.volume = GameManager.volume;
				musicSpeaker.PlayOneShot(clip, volume);
			}
		} else if (sfxSpeaker != null) {
			sfxSpeaker.PlayOneShot(clip, volume);
		}
	}

	public void SetTooltip(string tooltipId) {
		SetTooltip(tooltipId, null);
	}

	/// <summary>
	/// Creates the tooltip at once and stores the delay returned by CreateTooltip; ShowTooltip
	/// later sets its CanvasGroup alpha to 1 when that delay has run out.
	/// </summary>
	public void SetTooltip(string tooltipId, Character c) {

		var go = Instantiate(tooltipPrefab, tooltipParent.transform);
		go.SetActive(true);
		go.transform.localScale = new Vector3(1f, 1f, 1f);
		go.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;

		var timer = c != null ? go.GetComponent<TooltipController>().CreateTooltip(tooltipId, c) : go.GetComponent<TooltipController>().CreateTooltip(tooltipId);

		go.GetComponent<TooltipController>().Update();

		actualTooltip = go;
		timerTooltip = timer;
		timingShowTooltip = true;
	}

	public void ShowTooltip() {
		if (actualTooltip != null) {
			actualTooltip.GetComponent<TooltipController>().Update();
			actualTooltip.GetComponent<CanvasGroup>().alpha = 1f;
		}
	}

	/// <summary>
	/// Stops the reveal countdown and destroys the current tooltip.
	/// </summary>
	public void HideTooltip() {
		if (actualTooltip != null) {
			timingShowTooltip = false;
			Destroy(actualTooltip);
			actualTooltip = null;
		}
	}

	/// <summary>
	/// Restores a save slot into GameManager by matching saved entries to existing ones by id;
	/// saved ids with no match are skipped. The start flag is cleared first so a later Start does
	/// not load again, and a missing save leaves the tutorial defaults.
	/// </summary>
	public void LoadGame() {

		GameManager.startMapLoadGame = false;

		var data = PlayerGameSaving.LoadFromFile(GameManager.startMapLoadSlot);
		if (data == null) return;

		GameManager.isTutorialActive = data.isTutorialActive;
		GameManager.lastSaveSlot = data.lastSaveSlot;
		GameManager.sandboxMode = data.sandboxMode;
		GameManager.difficulty = data.difficulty;

		GameManager.cameraPosition = new Vector3(data.cameraPositionX, data.cameraPositionY, data.cameraPositionZ);
		Camera.main.transform.position = GameManager.cameraPosition;

		GameManager.actualNodeId = data.actualNodeId;
		startNode = GameManager.actualNodeId;

		GameManager.dialogueSystemSaveData = data.dialogueSystemSaveData;

		GameManager.tutorialMoving = data.tutorialMoving;
		GameManager.tutorialHunting = data.tutorialHunting;
		GameManager.tutorialScavenging = data.tutorialScavenging;
		GameManager.tutorialInventory = data.tutorialInventory;
		GameManager.tutorialCrafting = data.tutorialCrafting;
		GameManager.tutorialFights = data.tutorialFights;
		GameManager.tutorialTrading = data.tutorialTrading;
		GameManager.tutorialEnd = data.tutorialEnd;
		
		GameManager.showIconEden = data.showIconEden;
		GameManager.showIconTemple = data.showIconTemple;
		GameManager.showIconRobert = data.showIconRobert;
		GameManager.showIconMorgan = data.showIconMorgan;

		// Any difficulty other than Survivor or Mercenary uses the third loot and enemy sets.
		switch (GameManager.difficulty) {
			case "Survivor":
				GameManager.lootPackages = GameManager.lootPackagesSur;
				GameManager.enemies = GameManager.enemiesSur;
				break;
			case "Mercenary":
				GameManager.lootPackages = GameManager.lootPackagesMer;
				GameManager.enemies = GameManager.enemiesMer;
				break;
			default:
				GameManager.lootPackages = GameManager.lootPackagesExp;
				GameManager.enemies = GameManager.enemiesExp;
				break;
		}

		foreach (var iLoad in data.items) {
			var item = GameManager.items.Where(x => x.id == iLoad.id).FirstOrDefault();
			if (item != null) {
				item.quantity = iLoad.quantity;
			}
		}

		foreach (var nLoad in data.mapNodes) {
			var node = GameManager.mapNodes.Where(x => x.id == nLoad.id).FirstOrDefault();
			if (node != null) {
				foreach (var pLoad in nLoad.MapPlaces) {
					var place = node.MapPlaces.Where(x => x.id == pLoad.id).FirstOrDefault();
					if (place != null) {
						place.enteringDialog = pLoad.enteringDialog;
						place.hiddenPlace = pLoad.hiddenPlace;
						place.timeRespawn = pLoad.timeRespawn;
						place.questTarget = pLoad.questTarget;
					}
				}

				node.enteringDialog = nLoad.enteringDialog;
				node.hiddenNode = nLoad.hiddenNode;
				node.visitedNode = nLoad.visitedNode;
				node.activeNode = nLoad.activeNode;
				node.questTargetNode = nLoad.questTargetNode;
			}


		}

		foreach (var cLoad in data.characters) {
			// The player is rebuilt as a new Character and appended to GameManager.characters;
			// other characters are updated in place.
			var character = cLoad.isPlayer
				? new Character()
				: GameManager.characters.Where(x => x.id == cLoad.id).FirstOrDefault();
			if (character != null) {
				if (cLoad.isPlayer) {
					character.MakePlayerFromLoading(cLoad.totalAvailablePoints, cLoad.isMale, cLoad.characterLevels[0],
						cLoad.avatarResource,
						cLoad.avatarSmallResource,
						cLoad.avatarIcedResource,
						cLoad.avatarGameOverResource,
						cLoad.actualHp);
					GameManager.characters.Add(character);
				}

				character.description = cLoad.description;
				character.actualLevel = cLoad.actualLevel;

				character.isPresent = cLoad.isPresent;
				character.isPlayer = cLoad.isPlayer;
				character.actualHp = cLoad.actualHp;

				// The inventory is emptied before refilling so saved items replace the current
				// ones, each clone taking its saved slot.
				character.inventory.Clear();

				foreach (var iLoad in cLoad.inventory) {
					var item = GameManager.items.Where(x => x.id == iLoad.id).FirstOrDefault();
					character.inventory.Add(item.Clone(false, iLoad.currentSlot));
				}


			}
		}

		foreach (var qLoad in data.quests) {
			var quest = GameManager.quests.Where(x => x.id == qLoad.id).FirstOrDefault();
			if (quest != null) {
				quest.state = qLoad.state;
				quest.currentPhaseId = qLoad.currentPhaseId;
			}
		}

		foreach (var tLoad in data.traders) {
			var trader = GameManager.traders.Where(x => x.id == tLoad.id).FirstOrDefault();
			if (trader != null) {
				trader.timeRespawn = tLoad.timeRespawn;

				foreach (var iLoad in tLoad.Store) {
					var item = GameManager.items.Where(x => x.id == iLoad.id).FirstOrDefault().Clone();
					item.quantity = iLoad.quantity;
					item.itemValue = iLoad.itemValue;
					item.itemSellValue = iLoad.itemSellValue;
					item.itemBuyValue = iLoad.itemBuyValue;
					trader.Store.Add(item);
				}

			}
		}

		foreach (var ceLoad in data.casualEvents) {
			GameManager.casualEvents.Add(new CasualEvent(ceLoad.dialogueName, ceLoad.stepNumber));
		}

		foreach (var ccLoad in data.craftingCombinations) {
			var craftingCombination = GameManager.craftingCombinations
				.Where(x => x.id == ccLoad.id)
				.FirstOrDefault();
			if (craftingCombination != null) {
				craftingCombination.isPresent = ccLoad.isPresent;
			}
		}

		// Raising the flags makes the next Update show the restored resources and party.
		GameManager.refreshResource = true;
		GameManager.refreshCharacters = true;

	}

	public void OnClickSave() {
		// Saves with the current camera position and the id of actualNode.
		GameManager.SaveGame(Camera.main.transform.position, actualNode.id);
	}

	public void OnClickLoad() {
		GameManager.LoadGame();

	}

	public void OnClickOptions() {
		GameManager.inGame = true;
		GameManager.actualScene = "Options";
		SceneManager.LoadScene("Options", LoadSceneMode.Additive);
		GameManager.SetActiveSceneOnLoad("Options");
	}

	public void GoToMainMenu(bool ignoreWarning) {

		// The first call while in game only shows a warning box; a caller passes ignoreWarning
		// true to leave. Loading MainMenu without Additive replaces all loaded scenes.
		if (GameManager.inGame && !ignoreWarning) {
			GameManager.ShowMessageBox("box_exitNoSaveGame", "string_messageBox_exitNoSaveGame");

		} else {
			GameManager.inGame = false;
			SceneManager.LoadScene("MainMenu");
		}

	}

	public void CreateNotification(string firstRow, string secondRowStarting, string secondRowEnding, bool refreshCharacters, List<object> listItems) {

		// The refreshCharacters argument only chooses the light prefab; it does not set
		// GameManager.refreshCharacters.
		var go = Instantiate(refreshCharacters ? prefabNotificationLight : prefabNotification, notificationContainer.transform);
		go.transform.localScale = notificationContainer.transform.localScale;

		var notification = go.GetComponent<NotificationController>();

		if (notification != null) {

			notification.firstTxtRow.GetComponent<Text>().text = firstRow;

			if (notification.secondTxtRowStarting != null) {
				notification.secondTxtRowStarting.GetComponent<Text>().text = secondRowStarting;
			}

			if (notification.secondTxtRowEnding != null) {
				notification.secondTxtRowEnding.GetComponent<Text>().text = secondRowEnding;
			}

			// Entries are matched by exact runtime type, so only objects of type Item or Character
			// get an icon, and any other entry is skipped.
			foreach (var icon in listItems) {
				if (icon.GetType() == typeof(Item)) {
					var item = icon as Item;

					var itemSlot = Instantiate(prefabItemSlot, notification.iconsContainer.transform);
					itemSlot.transform.localScale = notification.iconsContainer.transform.localScale;
					itemSlot.GetComponent<RawImage>().texture = item.icon;
				} else if (icon.GetType() == typeof(Character)) {
					var character = icon as Character;

					var avatarSlot = Instantiate(prefabAvatarSlot, notification.iconsContainer.transform);
					avatarSlot.transform.localScale = notification.iconsContainer.transform.localScale;
					avatarSlot.GetComponent<RawImage>().texture = character.avatarSmall;
				}
			}
		}

	}


	/// <summary>
	/// Only stops the music; when musicOff is false again, Update restarts an ambient track on its
	/// own.
	/// </summary>
	public void ToggleAmbientMusic() {

		if (GameManager.musicOff) {
			musicSpeaker.Stop();

		}

	}

	public void ToggleLanguageRefresh(bool refresh) {
		GameManager.changedLanguage = refresh;

	}

	/// <summary>
	/// Runs one console command, splitting on spaces with the command word in the first token. Most
	/// command words match case-insensitively, but healpartymember, opentrade, playtrack and
	/// resetach must be typed in lowercase.
	/// </summary>
	public void TestConsoleText() {

		var text = console.GetComponentInChildren<InputField>(true).text;

		var parms = text.Split(' ');

		if (text.ToLower().StartsWith("startdialogue ") || text.ToLower().StartsWith("startdialogueevent ") || text.ToLower().StartsWith("startdialoguecutscene ")) {
			parms[0] = string.Empty;

			// Blanking the first token and joining leaves a leading space that Substring(1)
			// removes, so "startdialogue intro talk" yields "intro talk" with its inner space
			// kept.
			var dialog = string.Join(" ", parms).Substring(1);

			// The dialogue mode is 1 for the event form, 2 for the cutscene form and 0 otherwise.
			GameManager.StartDialogue(dialog, text.ToLower().StartsWith("startdialogueevent ") ? 1 : text.ToLower().StartsWith("startdialoguecutscene ") ? 2 : 0);
		} else if (text.ToLower().StartsWith("startfight ")) {
			var fight = parms[1];

			GameManager.StartFight(fight, false);
		} else if (text.ToLower().StartsWith("additem ")) {
			var item = parms[1];
			// The quantity defaults to 1 when it is missing or not a number.
			var valueString = parms.Count() > 2 ? parms[2] : "1";
			var valueInt = 0;

			if (!int.TryParse(valueString, out valueInt)) {
				valueInt = 1;
			}

			GameManager.AddItemToInventory(item, valueInt);
		} else if (text.ToLower().StartsWith("addpartymember ")) {
			var who = parms[1];

			if (GameManager.characters.Any(x => x.id == who && !x.isPresent)) {
				GameManager.characters.Where(x => x.id == who).FirstOrDefault().isPresent = true;
				GameManager.refreshCharacters = true;
			}
		} else if (text.ToLower().StartsWith("removepartymember ")) {
			var who = parms[1];

			if (GameManager.characters.Any(x => x.id == who && x.isPresent)) {
				GameManager.characters.Where(x => x.id == who).FirstOrDefault().isPresent = false;
				GameManager.refreshCharacters = true;
			}
		} else if (text.ToLower() == "savegame") {
			GameManager.SaveGame(Camera.main.transform.position, actualNode.id);
		} else if (text.ToLower() == "autosavegame") {
			GameManager.SaveGame(Camera.main.transform.position, actualNode.id, false);
			GameManager.SaveSlot(1, true, true);
		} else if (text.ToLower() == "loadgame") {
			GameManager.LoadGame();
		} else if (text.StartsWith("healpartymember ")) {
			var who = parms[1];
			var amountString = parms[2];
			var amount = 0;
			int.TryParse(amountString, out amount);

			// Targets can be all, other, player or a character id, and only present characters are
			// affected. Health is clamped to the range from 0 to hp: with hp 50, actualHp 45 and
			// amount 10 the result is 50. A negative amount deals damage, and an unparsable amount
			// parses as 0 and changes nothing.
			foreach (var c in GameManager.characters.Where(x => x.isPresent &&
			                                                    (who.ToLower() == "all" ||
			                                                     (who.ToLower() == "other" && !x.isPlayer) ||
			                                                     (who.ToLower() == "player" && x.isPlayer) ||
			                                                     who == x.id))) {

				c.actualHp += amount;

				if (c.actualHp < 0) {
					c.actualHp = 0;
				}

				if (c.actualHp > c.hp) {
					c.actualHp = c.hp;
				}
			}

			GameManager.refreshCharacters = true;
		} else if (text.StartsWith("opentrade ")) {
			var trader = parms[1];
			GameManager.OpenTrader(trader);
		} else if (text.ToLower() == "giveresources") {
			var food = GameManager.items.Where(x => x.id == "item_food").FirstOrDefault();
			food.quantity = 9000;

			var bullets = GameManager.items.Where(x => x.id == "item_bullets").FirstOrDefault();
			bullets.quantity = 9000;

			var medicines = GameManager.items.Where(x => x.id == "item_medicines").FirstOrDefault();
			medicines.quantity = 500;

			GameManager.refreshResource = true;
		} else if (text.StartsWith("playtrack ")) {
			var trackString = parms[1];

			// The track name is a path under Audio/Soundtrack in Resources; an unknown name loads
			// nothing and is ignored.
			var newAudioClip = Resources.Load("Audio/Soundtrack/" + trackString) as AudioClip;

			if (newAudioClip != null) {
				PlayClip(newAudioClip, GameManager.volume, true);
			}
		} else if (text.StartsWith("resetach")) {
			// Resets all user stats and achievements through the Steamworks stats API, then
			// requests the current stats again.
			Steamworks.SteamUserStats.ResetAllStats(true);
			Steamworks.SteamUserStats.RequestCurrentStats();
		} else if (text.ToLower().StartsWith("fullparty ")) {
			var who = parms[1];


			// Acts only when the named character exists and is absent, then marks a fixed set of
			// six characters present.
			if (GameManager.characters.Any(x => x.id == who && !x.isPresent)) {

				GameManager.characters.Where(x => x.id == "April")
					.FirstOrDefault()
					.isPresent = true;
				GameManager.characters.Where(x => x.id == "Carlos")
					.FirstOrDefault()
					.isPresent = true;
				GameManager.characters.Where(x => x.id == "Demetra")
					.FirstOrDefault()
					.isPresent = true;
				GameManager.characters.Where(x => x.id == "Jerome")
					.FirstOrDefault()
					.isPresent = true;
				GameManager.characters.Where(x => x.id == "Fang")
					.FirstOrDefault()
					.isPresent = true;
				GameManager.characters.Where(x => x.id == "Tanya")
					.FirstOrDefault()
					.isPresent = true;

				GameManager.refreshCharacters = true;
			}
		}

		// The input is cleared after every command, including unrecognised ones.
		console.GetComponentInChildren<InputField>(true).text = string.Empty;
	}

}
