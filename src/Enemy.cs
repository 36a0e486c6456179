/*
 * Holds one enemy's combat stats, AI tuning values and dialogue, and turns several XML-fragment
 * strings into lists when they are assigned. Each of the actions, playCards, lootPackageId and
 * silhouette setters loads its string with XElement.Load and reads the text of the root's direct
 * children. Actions and play cards are looked up by id in the GameManager catalogs and cloned; the
 * other values are kept as plain strings. The constructor creates the lists before any setter
 * runs, and Clone relies on this by copying the raw strings into a fresh Enemy so that its setters
 * rebuild every list.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Collections.Generic;
using System.IO;
using System.Xml.Schema;

public class Enemy
{
    
    public string id
    {
        get;
        set;
    }
    
    public string name
    {
        get;
        set;
    }
    
    public string description
    {
        get;
        set;
    }
    
    public float totalHp
    {
        get;
        set;
    }
    
    public float totalMorale
    {
        get;
        set;
    }
    
    public string endFightDialogue
    {
        get;
        set;
    }
    
    public string endFightLoseDialogue
    {
        get;
        set;
    }
    
    public int iaAggression
    {
        get;
        set;
    }
    
    public int iaMinCardsToPlay
    {
        get;
        set;
    }
    
    public int iaMaxCardsToPlay
    {
        get;
        set;
    }
    
    public int iaPowerfulProbability
    {
        get;
        set;
    }
    
    public int iaMinTime
    {
        get;
        set;
    }
    
    public int iaMaxTime
    {
        get;
        set;
    }
    
    public float minDamageInflicted
    {
        get;
        set;
    }
    
    public float maxDamageInflicted
    {
        get;
        set;
    }
    
    public float minDamageSuffered
    {
        get;
        set;
    }
    
    public float maxDamageSuffered
    {
        get;
        set;
    }
    private string _avatarSmallResource = string.Empty;
    public Texture2D avatarSmall
    {
        get;
        private set;
    }
    /// <summary>
    /// Assigning a path loads the texture through Resources.Load at once. An empty string skips the
    /// load and leaves any texture already in avatarSmall in place.
    /// </summary>
    public string avatarSmallResource 
    { 
        get { return _avatarSmallResource; } 
        set 
        { 
            _avatarSmallResource = value;
            if (value != string.Empty)
            {
                avatarSmall = Resources.Load(value) as Texture2D;
            }
        }
    }
    
    public List<Action> Actions
    {
        get;
        private set;
    }
    private string _actions = string.Empty;
    /// <summary>
    /// Parses a fragment such as
    /// &lt;list&gt;&lt;a&gt;slash&lt;/a&gt;&lt;a&gt;bite&lt;/a&gt;&lt;/list&gt; by matching each
    /// child's text against GameManager.actions ids and adding a clone of each hit, so ids with no
    /// catalog entry are dropped. The list is cleared only when the new string is non-empty, so
    /// assigning null or empty keeps the previous entries. A malformed string makes XElement.Load
    /// throw after the clear.
    /// </summary>
    public string actions 
    { 
        get { return _actions; } 
        set 
        { 
            _actions = value;
            if (!string.IsNullOrEmpty(_actions))
            {
                Actions.Clear();
                var input = new StringReader(_actions);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    // Only the first catalog entry with a matching id is used, and duplicate child
                    // ids each add their own clone.
                    var att = GameManager.actions.Where(o => o.id == r.Value).FirstOrDefault();
                    if (att != null)
                    {
                        Actions.Add(att.Clone());
                    }
                });
            }
        }
    }
    
    public List<string> lootPackages
    {
        get;
        private set;
    }
    private string _lootPackageId;
    /// <summary>
    /// Unlike actions, this setter clears lootPackages before checking the value, so null or empty
    /// leaves the list empty. Child texts are stored as given, with no lookup or de-duplication.
    /// </summary>
    public string lootPackageId
    {
        get { return _lootPackageId; }
        set
        {
            lootPackages.Clear();
            _lootPackageId = value;
            if (!string.IsNullOrEmpty(_lootPackageId))
            {
                var input = new StringReader(_lootPackageId);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    lootPackages.Add(r.Value);
                });
            }
        }
    }
    
    public List<PlayCard> availablePlayCards
    {
        get;
        private set;
    }
    private string _playCards;
    /// <summary>
    /// Resolves each child id against GameManager.playCards and stores clones, so each enemy holds
    /// its own card objects. Unknown ids are skipped. The list is cleared first, so null or empty
    /// leaves it empty.
    /// </summary>
    public string playCards
    {
        get { return _playCards; }
        set
        {
            availablePlayCards.Clear();
            _playCards = value;
            if (!string.IsNullOrEmpty(_playCards))
            {
                var input = new StringReader(_playCards);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    var att = GameManager.playCards.Where(o => o.id == r.Value).FirstOrDefault();
                    if (att != null)
                    {
                        availablePlayCards.Add(att.Clone());
                    }
                });
            }
        }
    }
    
    public List<string> silhouettesMeleeList
    {
        get;
        private set;
    }
    private string _silhouettesMelee;
    /// <summary>
    /// Child texts are stored unchanged, and the list is cleared on every assignment.
    /// </summary>
    public string silhouettesMelee
    {
        get { return _silhouettesMelee; }
        set
        {
            silhouettesMeleeList.Clear();
            _silhouettesMelee = value;
            if (!string.IsNullOrEmpty(_silhouettesMelee))
            {
                var input = new StringReader(_silhouettesMelee);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    silhouettesMeleeList.Add(r.Value);
                });
            }
        }
    }
    public List<string> silhouettesRangedList
    {
        get;
        private set;
    }
    private string _silhouettesRanged;
    /// <summary>
    /// Same parsing as silhouettesMelee, feeding silhouettesRangedList.
    /// </summary>
    public string silhouettesRanged
    {
        get { return _silhouettesRanged; }
        set
        {
            silhouettesRangedList.Clear();
            _silhouettesRanged = value;
            if (!string.IsNullOrEmpty(_silhouettesRanged))
            {
                var input = new StringReader(_silhouettesRanged);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    silhouettesRangedList.Add(r.Value);
                });
            }
        }
    }
    
    
    /// <summary>
    /// Creates every list-backed property before any setter can call Clear on it. Fills the AI
    /// defaults: 1 to 4 cards to play, 50 for iaPowerfulProbability, and 12 to 25 for the time
    /// range.
    /// </summary>
    public Enemy()
    {
        Actions = new List<Action>();
        lootPackages = new List<string>();
        availablePlayCards = new List<PlayCard>();
        silhouettesMeleeList = new List<string>();
        silhouettesRangedList = new List<string>();
        iaMinCardsToPlay = 1;
        iaMaxCardsToPlay = 4;
        iaPowerfulProbability = 50;
        iaMinTime = 12;
        iaMaxTime = 25;
    }

    /// <summary>
    /// Copies scalars directly but passes the raw XML strings through the setters. The clone
    /// therefore re-resolves actions and cards against the current GameManager catalogs and gets
    /// fresh clones rather than sharing list objects. avatarSmall is reloaded from
    /// avatarSmallResource.
    /// </summary>
    public Enemy Clone()
    {
        var enemy = new Enemy();
        enemy.id = id;
        enemy.name = name;
        enemy.description = description;
        enemy.totalHp = totalHp;
        enemy.totalMorale = totalMorale;
        enemy.iaAggression = iaAggression;
        enemy.actions = actions;
        enemy.lootPackageId = lootPackageId;

        enemy.endFightDialogue = endFightDialogue;
        enemy.endFightLoseDialogue = endFightLoseDialogue;

        enemy.playCards = playCards;
        enemy.silhouettesMelee = silhouettesMelee;
        enemy.silhouettesRanged = silhouettesRanged;

        enemy.avatarSmallResource = avatarSmallResource;
        enemy.iaMinCardsToPlay = iaMinCardsToPlay;
        enemy.iaMaxCardsToPlay = iaMaxCardsToPlay;
        enemy.iaPowerfulProbability = iaPowerfulProbability;
        enemy.iaMinTime = iaMinTime;
        enemy.iaMaxTime = iaMaxTime;
        enemy.minDamageInflicted = minDamageInflicted;
        enemy.maxDamageInflicted = maxDamageInflicted;
        enemy.minDamageSuffered = minDamageSuffered;
        enemy.maxDamageSuffered = maxDamageSuffered;
        
        return enemy;
    }

}
