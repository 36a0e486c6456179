/*
 * Stores the save-slot directory: a used flag, a name and a date string for each of seven slots,
 * plus a nickname. SaveToString copies GameManager.slots, slotsName and slotsDate, index 0 into
 * slot1 through index 6 into slot7, and then serializes to XML. SaveToFile writes that text to
 * profile.dat under Application.persistentDataPath. LoadFromFile tries Decrypt with the device
 * identifier first and plain XML second, and LoadFromString logs bad XML and returns null.
 */
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using System;

public class PlayerProfile 
{
	/// <summary>
	/// Built once and shared by every call.
	/// </summary>
	static XmlSerializer s_rSerializer = new XmlSerializer(typeof(PlayerProfile));
	
	[XmlAttribute("nickname")]
	public string NickName;

	public PlayerProfile()
	{
		SetDefault();
	}
	
	/// <summary>
	/// Only resets the nickname; slot flags, names and dates keep their values.
	/// </summary>
	public void SetDefault()
	{
		NickName = "Player";
	}
	
	[XmlElement("slot1")]
	public bool slot1;

	[XmlElement("slot2")]
	public bool slot2;

	[XmlElement("slot3")]
	public bool slot3;

	[XmlElement("slot4")]
	public bool slot4;

	[XmlElement("slot5")]
	public bool slot5;

	[XmlElement("slot6")]
	public bool slot6;

	[XmlElement("slot7")]
	public bool slot7;

	/// <summary>
	/// Names and dates default to empty strings, which is also what they load as when a profile
	/// lacks those elements.
	/// </summary>
	[XmlElement("slot1Name")]
	public string slot1Name = string.Empty;

	[XmlElement("slot2Name")]
	public string slot2Name = string.Empty;

	[XmlElement("slot3Name")]
	public string slot3Name = string.Empty;

	[XmlElement("slot4Name")]
	public string slot4Name = string.Empty;

	[XmlElement("slot5Name")]
	public string slot5Name = string.Empty;

	[XmlElement("slot6Name")]
	public string slot6Name = string.Empty;

	[XmlElement("slot7Name")]
	public string slot7Name = string.Empty;

	[XmlElement("slot1Date")]
	public string slot1Date = string.Empty;

	[XmlElement("slot2Date")]
	public string slot2Date = string.Empty;

	[XmlElement("slot3Date")]
	public string slot3Date = string.Empty;

	[XmlElement("slot4Date")]
	public string slot4Date = string.Empty;

	[XmlElement("slot5Date")]
	public string slot5Date = string.Empty;

	[XmlElement("slot6Date")]
	public string slot6Date = string.Empty;

	[XmlElement("slot7Date")]
	public string slot7Date = string.Empty;

	public static string SaveToString(PlayerProfile rProfile)
	{
		using(StringWriter rWriter = new StringWriter())
		{
			try
			{
				// The GameManager slot arrays need at least 7 entries; a shorter array throws, is
				// logged and thrown on.
				rProfile.slot1 = GameManager.slots[0];
				rProfile.slot2 = GameManager.slots[1];
				rProfile.slot3 = GameManager.slots[2];
				rProfile.slot4 = GameManager.slots[3];
				rProfile.slot5 = GameManager.slots[4];
				rProfile.slot6 = GameManager.slots[5];
				rProfile.slot7 = GameManager.slots[6];
				// Slot N takes index N-1, so slot4Name comes from slotsName[3].
				rProfile.slot1Name = GameManager.slotsName[0];
				rProfile.slot2Name = GameManager.slotsName[1];
				rProfile.slot3Name = GameManager.slotsName[2];
				rProfile.slot4Name = GameManager.slotsName[3];
				rProfile.slot5Name = GameManager.slotsName[4];
				rProfile.slot6Name = GameManager.slotsName[5];
				rProfile.slot7Name = GameManager.slotsName[6];
				rProfile.slot1Date = GameManager.slotsDate[0];
				rProfile.slot2Date = GameManager.slotsDate[1];
				rProfile.slot3Date = GameManager.slotsDate[2];
				rProfile.slot4Date = GameManager.slotsDate[3];
				rProfile.slot5Date = GameManager.slotsDate[4];
				rProfile.slot6Date = GameManager.slotsDate[5];
				rProfile.slot7Date = GameManager.slotsDate[6];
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
	
	public static PlayerProfile LoadFromString(string sContent)
	{
		try
		{
			// Invalid XML is logged and gives null, so callers must check the result.
			return (PlayerProfile)s_rSerializer.Deserialize(new StringReader(sContent));
		}
		catch(Exception rException)
		{
			Debug.LogError(rException.Message);
			return null;
		}
	}
	
	public static bool SaveToFile(PlayerProfile rProfile)
	{
		try
		{
			// A failed serialization writes nothing and returns false.
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "profile.dat"), SaveToString(rProfile));
			return true;
		}
		catch(Exception rException)
		{
			Debug.LogError("Cannot save profile: " + rException.Message);
			return false;
		}
	}
	
	public static PlayerProfile LoadFromFile()
	{
		// Plain XML written by SaveToFile fails in Convert.FromBase64String inside Decrypt and
		// lands in the catch below.
		try
		{
			//Decrypt using string based on UniqueID of device
			return LoadFromString(GALRINIA_Cypher.Decrypt(File.ReadAllText(Path.Combine(Application.persistentDataPath, "profile.dat")),SystemInfo.deviceUniqueIdentifier));
		}
		catch(Exception)
		{
			// This second read repeats the file access, so a missing profile.dat throws out of
			// this method here instead of returning null. Callers must handle that exception.
			return LoadFromString(File.ReadAllText(Path.Combine(Application.persistentDataPath, "profile.dat")));
		}
		
	}
}
