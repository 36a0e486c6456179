using System.Linq;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// A playable card whose actions and effects are kept both as XML text and as parsed lists; setting
/// the text rebuilds the list.
/// </summary>
public class PlayCard 
{
	public PlayCard()
	{
		// A value of -1 means no level requirement has been set.
		playerLevelRequested = -1;
		Actions = new List<string>();
		Effects = new List<PlayCardEffect>();
	}

	/// <summary>
	/// In game id. This should be unique for every object stored in the game
	/// </summary>
	public string id { get; set; }

	/// <summary>
	/// The name you will see in the Play card mission.
	/// </summary>
	public string name { get; set; }

	/// <summary>
	/// The description what will happen in the game.
	/// </summary>
	public string description { get; set; }

	/// <summary>
	/// The minimum level of the player required to use this card.
	/// </summary>
	public int playerLevelRequested { get; set; }

	/// <summary>
	/// The main icon will appear in the play card mission to could be selected (usually it's a beautiful icon :).
	/// </summary>
	public Texture2D icon;
	
	private string _iconResource = string.Empty;
	public string iconResource {
		get {
			return _iconResource;
		}
		set {
			_iconResource = value;			
			// A null value is not equal to the empty string, so it reaches Resources.Load; an
			// empty value leaves the previous icon in place.
			if(value != string.Empty)
			{
				icon = Resources.Load(value) as Texture2D;
			}
		}
	}

	/// <summary>
	/// The physical attack damages this card do.
	/// </summary>
	public float damages { get; set; }
	
	/// <summary>
	/// What kind of damage this card belongs to (energy, force, etc.) you will find it into Game/General/Damage Types menu.
	/// </summary>
	public string damageType { get; set; }
	
	/// <summary>
	/// How many ammo you will spent.
	/// </summary>
	public int ammo { get; set; }
	
	/// <summary>
	/// How this card impact your allies morale.
	/// </summary>
	public int alliesMorale { get; set; }
	
	/// <summary>
	/// How this card impact your enemies morale.
	/// </summary>
	public int enemiesMorale { get; set; }
	
	/// <summary>
	/// How the result of this cards will be multiplied when you are using silver tier cards.
	/// </summary>
	public float tierSilverMultiplier { get; set; }
	
	/// <summary>
	/// How the result of this cards will be multiplied whem you use gold tier cards.
	/// </summary>
	public float tierGoldMultiplier { get; set; }
	
	private string _actions = string.Empty;
	/// <summary>
	/// What actions will do the enemy when you play this card
	/// </summary>
	public string actions { get {
			return _actions;
		}
		set {
			// The list is cleared before parsing, so assigning an empty string leaves no actions.
			Actions.Clear();
			_actions = value;
			
			if(!string.IsNullOrEmpty(_actions)){
				StringReader stringReader = new StringReader(_actions);
				// The text must be a single well-formed XML element; each child element's text
				// becomes one action, in document order.
				XElement xmlRoot = XElement.Load(stringReader);
				xmlRoot.Elements().ToList().ForEach(delegate(XElement r) {
					Actions.Add(r.Value);
				});
			}
		}
	}
	
	/// <summary>
	/// The list of the actions of the enemy (if you don't play this card the action will go the fist level one, etc.).
	/// </summary>
	public List<string> Actions { get; private set; }
	
	/// <summary>
	/// The name of the visual effect (optional) in case of this card create attack (projectile) or a shield.
	/// </summary>
	public string visualEffect { get; set; }
	
	/// <summary>
	/// The list of the effects applied after play this card.
	/// </summary>
	public List<PlayCardEffect> Effects { get; private set; }
	
	private string _effects = string.Empty;
	/// <summary>
	/// Here you can find, describe and modifiy what happen after play this card.
	/// </summary>
	public string effects 
	{ 
		get {
			return _effects;
		}
		set {
			Effects.Clear();
			_effects = value;
			
			if(!string.IsNullOrEmpty(_effects)){
				List<PlayCardEffect> effects = new List<PlayCardEffect>();
				// Each parsed entry supplies only the id and per-card values; the rest of the
				// effect is copied from the GameManager definition with the same id.
				Utilities.ReadXml<PlayCardEffect>(_effects, effects);
				foreach(var eff in effects){
					PlayCardEffect effectFromGameManager = GameManager.playCardsEffects.Where(o=>o.id == eff.id).FirstOrDefault();
					// Entries whose id is not among GameManager.playCardsEffects are dropped
					// without notice, so those definitions must be loaded before cards are read.
					if(effectFromGameManager != null)
					{
						Effects.Add(effectFromGameManager.Clone(eff.modifierValue, eff.duration, eff.tierSilverMultiplier, eff.tierGoldMultiplier));
					}
				}

				

			}
		}
	}
	
	/// <summary>
	/// Clone a Play card (use this function to avoid cross references between object in memory when you duplicate a Play Card).
	/// </summary>
	public PlayCard Clone()
	{
		// The lists are rebuilt by re-parsing the actions and effects text, so the clone shares no
		// list with the source; the icon Texture2D is shared.
		return new PlayCard()
		{
			id = id,
			name = name,
			description = description,
			playerLevelRequested = playerLevelRequested,
			icon = icon,
			damages = damages,
			damageType = damageType,
			ammo = ammo,
			alliesMorale = alliesMorale,
			enemiesMorale = enemiesMorale,
			tierSilverMultiplier = tierSilverMultiplier,
			tierGoldMultiplier = tierGoldMultiplier,
			actions = actions,		
			effects = effects,
			visualEffect = visualEffect
		};
	}
}
