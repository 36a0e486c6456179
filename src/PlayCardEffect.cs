using UnityEngine;
 
/// <summary>
/// An effect definition; a card holds copies made by Clone with its own value, duration and tier
/// multipliers.
/// </summary>
public class PlayCardEffect 
{
	public PlayCardEffect()
	{
	}
	
	/// <summary>
	/// The id unique of this effect.
	/// </summary>
	public string id { get; set; }
	
	/// <summary>
	/// The description of what happen if this effect is enabled.
	/// </summary>
	public string description {get;set;}
	
	/// <summary>
	/// The target of this effect (it could be character or card).
	/// </summary>
	public string effectTarget { get; set; }
	
	/// <summary>
	/// What will be modifed by this effect (morale, ammo, etc. in case of character or damages, ammo, etc. in case of card).
	/// </summary>
	public string objectModified { get; set; }
	
	/// <summary>
	/// What are the direction of this effect (is it a plus or a minus on the affected caracteritics.
	/// </summary>
	public string modifierDirection { get; set; }
	
	/// <summary>
	/// What is the value of this effect (it's a plus or minus in case of direction = +|- or a multiplier in case direction = * | / ).
	/// </summary>
	public string modifierType { get; set; }

	private string _iconPositiveResource = string.Empty;
	/// <summary>
	/// If this effect happen, what is the icon you should see in the screen (and which you can remove after cancel it).
	/// </summary>
	public string iconPositiveResource {
		get {
			return _iconPositiveResource;
		}
		set {
			_iconPositiveResource = value;			
			// Only a non-empty name loads a texture; an empty name keeps whatever icon was set
			// before.
			if(value != string.Empty)
			{
				iconPositive = Resources.Load(value) as Texture2D;
			}
		}
	}

	public Texture2D iconPositive;

	private string _iconNegativeResource = string.Empty;
	/// <summary>
	/// If this effect is removed (expired) what is the icon you should see in the screen  (and remove)
	/// </summary>	
	public string iconNegativeResource {
		get {
			return _iconNegativeResource;
		}
		set {
			_iconNegativeResource = value;			
			if(value != string.Empty)
			{
				iconNegative = Resources.Load(value) as Texture2D;
			}
		}
	}

	public Texture2D iconNegative;

	/// <summary>
	/// The value of this effect (it's a plus or minus in case of direction = +|- or a multiplier in case direction = * | / ).
	/// </summary>
	public float modifierValue { get; set; }
	
	/// <summary>
	/// The duration of this effect (0 = unlimited != 0 = the severity of the condition).
	/// </summary>
	public int duration { get; set; }
	
	/// <summary>
	/// How the result of this effect will be multiplied when you are using silver tier cards.
	/// </summary>
	public float? tierSilverMultiplier {get;set;}
	
	
	/// <summary>
	/// How the result of this effect will be multiplied whem you use gold tier cards.
	/// </summary>
	public float? tierGoldMultiplier {get;set;}
	
	/// <summary>
	/// Clone this effect (use this function to avoid cross references between object in memory when you duplicate this effect).
	/// </summary>	
	public PlayCardEffect Clone(float _modifierValue, int _duration, float? _tierSilverMultiplier, float? _tierGoldMultiplier)
	{
		// The icon resource setters reload the textures from Resources for each clone.
		return new PlayCardEffect()
		{
			id = id,
			description = description,
			effectTarget = effectTarget,
			objectModified = objectModified,
			modifierDirection = modifierDirection,
			modifierType = modifierType,
			iconPositiveResource = iconPositiveResource,
			iconNegativeResource = iconNegativeResource,
			modifierValue = _modifierValue,
			duration = _duration,
			tierSilverMultiplier = _tierSilverMultiplier.HasValue ? _tierSilverMultiplier.Value : 2.0f,
			tierGoldMultiplier = _tierGoldMultiplier.HasValue ? _tierGoldMultiplier.Value : 5.0f

		};
	}
}
