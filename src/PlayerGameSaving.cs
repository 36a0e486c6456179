/*
 * Holds a whole game save as XML-serializable fields and moves it between GameManager, text and a
 * slot file. SaveToString first copies GameManager's static state into the instance, then
 * serializes it. SaveToFile writes that XML as it is to saveSlot{slot}.dat under
 * Application.persistentDataPath. LoadFromFile reads the file back, trying Decrypt with the device
 * identifier as passphrase first and plain XML second. It returns a detached object and does not
 * write into GameManager.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using System;

public class PlayerGameSaving 
{
	/// <summary>
	/// One serializer, built once for the type and shared by every load and save.
	/// </summary>
	static XmlSerializer s_rSerializer = new XmlSerializer(typeof(PlayerGameSaving));
	
	[XmlAttribute("nickname")]
	public string NickName;
	
	public PlayerGameSaving()
	{
		SetDefault();
	}
	
	/// <summary>
	/// Resets the nickname and empties the seven lists. Flags, camera position and tutorial
	/// settings keep their current values.
	/// </summary>
	public void SetDefault()
	{
		NickName = "Player";
		items = new List<Item>();
		mapNodes = new List<MapNode>();
		characters = new List<Character>();
		quests = new List<Quest>();
		traders = new List<Trader>();
		casualEvents = new List<CasualEvent>();
		craftingCombinations = new List<CraftingCombination>();
	}
	
	[XmlElement("isTutorialActive")]
	public bool isTutorialActive;

	[XmlElement("lastSaveSlot")]
	public int lastSaveSlot;

	/// <summary>
	/// Serialized as isSandbox, not sandboxMode. Element names are the keys in existing save files,
	/// so renaming one makes older saves load that field at its default.
	/// </summary>
	[XmlElement("isSandbox")]
	public bool sandboxMode;

	/// <summary>
	/// The camera Vector3 is stored as three floats, filled from GameManager.cameraPosition.x, y
	/// and z.
	/// </summary>
	[XmlElement("CameraPositionX")]
	public float cameraPositionX;

	[XmlElement("CameraPositionY")]
	public float cameraPositionY;

	[XmlElement("CameraPositionZ")]
	public float cameraPositionZ;

	[XmlElement("actualNodeId")]
	public int actualNodeId;

	[XmlElement("showIconEden")]
	public bool showIconEden;

	[XmlElement("showIconTemple")]
	public bool showIconTemple;

	[XmlElement("showIconRobert")]
	public bool showIconRobert;

	[XmlElement("showIconMorgan")]
	public bool showIconMorgan;

	[XmlElement("difficulty")]
	public string difficulty = string.Empty;

	[XmlElement("dialogueSystemSaveData")]
	public string dialogueSystemSaveData = string.Empty;

	/// <summary>
	/// Tutorial flags start true, so a save that lacks one of these elements loads it as true.
	/// </summary>
	[XmlElement("tutorialMoving")]
	public bool tutorialMoving = true;

	[XmlElement("tutorialHunting")]
	public bool tutorialHunting = true;

	[XmlElement("tutorialScavenging")]
	public bool tutorialScavenging = true;

	[XmlElement("tutorialInventory")]
	public bool tutorialInventory = true;

	[XmlElement("tutorialCrafting")]
	public bool tutorialCrafting = true;

	[XmlElement("tutorialFights")]
	public bool tutorialFights = true;

	[XmlElement("tutorialTrading")]
	public bool tutorialTrading = true;

	[XmlElement("tutorialEnd")]
	public bool tutorialEnd = true;

	[XmlElement("Items")]
	public List<Item> items = new List<Item>();

	[XmlElement("MapNodes")]
	public List<MapNode> mapNodes = new List<MapNode>();

	[XmlElement("Characters")]
	public List<Character> characters = new List<Character>();

	[XmlElement("Quests")]
	public List<Quest> quests = new List<Quest>();

	[XmlElement("Traders")]
	public List<Trader> traders = new List<Trader>();

	[XmlElement("CasualEvents")]
	public List<CasualEvent> casualEvents = new List<CasualEvent>();

	[XmlElement("CraftingCombinations")]
	public List<CraftingCombination> craftingCombinations = new List<CraftingCombination>();

	public static string SaveToString(PlayerGameSaving rProfile)
	{
		using(StringWriter rWriter = new StringWriter())
		{
			try
			{
				rProfile.isTutorialActive = GameManager.isTutorialActive;
				rProfile.lastSaveSlot = GameManager.lastSaveSlot;
				rProfile.sandboxMode = GameManager.sandboxMode;
				rProfile.difficulty = GameManager.difficulty;
				rProfile.cameraPositionX = GameManager.cameraPosition.x;
				rProfile.cameraPositionY = GameManager.cameraPosition.y;
				rProfile.cameraPositionZ = GameManager.cameraPosition.z;
				rProfile.actualNodeId = GameManager.actualNodeId;
				rProfile.dialogueSystemSaveData = GameManager.dialogueSystemSaveData;
				rProfile.tutorialMoving = GameManager.tutorialMoving;
				rProfile.tutorialHunting = GameManager.tutorialHunting;
				rProfile.tutorialScavenging = GameManager.tutorialScavenging;
				rProfile.tutorialInventory = GameManager.tutorialInventory;
				rProfile.tutorialCrafting = GameManager.tutorialCrafting;
				rProfile.tutorialFights = GameManager.tutorialFights;
				rProfile.tutorialTrading = GameManager.tutorialTrading;
				rProfile.tutorialEnd = GameManager.tutorialEnd;
				rProfile.showIconEden = GameManager.showIconEden;
				rProfile.showIconTemple = GameManager.showIconTemple;
				rProfile.showIconRobert = GameManager.showIconRobert;
				rProfile.showIconMorgan = GameManager.showIconMorgan;
				// The lists are assigned by reference, so the profile and GameManager share the
				// same list objects rather than copies.
				rProfile.items = GameManager.items;
				rProfile.mapNodes = GameManager.mapNodes;
				rProfile.characters = GameManager.characters;
				rProfile.quests = GameManager.quests;
				rProfile.traders = GameManager.traders;
				rProfile.casualEvents = GameManager.casualEvents;
				rProfile.craftingCombinations = GameManager.craftingCombinations;
				// Any serialization error is logged and thrown on, so SaveToFile writes nothing
				// and returns false.
				s_rSerializer.Serialize(rWriter, rProfile);
				return rWriter.ToString();
			}
			catch(Exception rException)
			{			
				Debug.LogError(rException.Message);
				throw;
			}
		}
	}
	
	public static PlayerGameSaving LoadFromString(string sContent)
	{
		try
		{
			// Invalid XML is logged and yields null instead of throwing, so callers must check the
			// result.
			return (PlayerGameSaving)s_rSerializer.Deserialize(new StringReader(sContent));
		}
		catch(Exception rException)
		{
			Debug.LogError(rException.Message);
			return null;
		}
	}
	
	public static bool SaveToFile(PlayerGameSaving rProfile, int slot)
	{
		try
		{
			// Slot 3, for example, maps to saveSlot3.dat, and WriteAllText replaces any earlier
			// file for that slot.
			string sFilename = string.Format("saveSlot{0}.dat",slot);
			// The text written is the plain XML from SaveToString. When LoadFromFile reads it,
			// Convert.FromBase64String inside Decrypt rejects it, and the fallback branch reads it
			// instead.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, sFilename), SaveToString(rProfile));
			return true;
		}
		catch(Exception rException)
		{
			Debug.LogError("Cannot save profile: " + rException.Message);
			return false;
		}
	}
	
	public static PlayerGameSaving LoadFromFile(int slot)
	{
		string sFilename = string.Format("saveSlot{0}.dat",slot);
		// If decryption succeeds but the result is not valid XML, LoadFromString returns null and
		// no plain-text retry happens.
		try
		{
			//Decrypt using string based on UniqueID of device
			return LoadFromString(GALRINIA_Cypher.Decrypt(File.ReadAllText(Path.Combine(Application.persistentDataPath, sFilename)),SystemInfo.deviceUniqueIdentifier));
		}
		catch(FileNotFoundException)
		{
			// A missing slot file means there is no save: the method returns null and logs
			// nothing.
			return null;
		}
		catch(Exception)
		{
			// If decryption fails, the content is read as plain XML.
			return LoadFromString(File.ReadAllText(Path.Combine(Application.persistentDataPath, sFilename)));
		}
		
	}
}
