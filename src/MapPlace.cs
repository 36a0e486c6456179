/*
 * Describes a place within a map node, with its images, loot and danger ranges, event lists and
 * loot package ids. Setting lootMin or lootMax rerolls loot from Utilities.rnd when the bounds are
 * consistent, and dangerMin and dangerMax do the same for danger, so these values are rolled per
 * instance. Several string setters parse XML fragments into lists, and flavorId resolves a Flavor
 * from GameManager.flavorStrings. Clone builds a per-node copy through these setters, which gives
 * it fresh rolls and lists and sets refNodeId to the owning node.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.IO;
using System.Xml.Schema;

public class MapPlace
{
    
    public string id
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public int thresholdChance;
    
    [XmlIgnoreAttribute]
    public int thresholdDanger;
    
    [XmlIgnoreAttribute]
    public int probChance;
    
    [XmlIgnoreAttribute]
    public int probDanger;
    
    [XmlIgnoreAttribute]
    public string areaType
    {
        get;
        set;
    }
    private string _iconResource = string.Empty;
    [XmlIgnoreAttribute]
    public string iconResource 
    { 
        get { return _iconResource; } 
        set 
        { 
            _iconResource = value; 
            if (value != string.Empty) 
            { 
                icon = Resources.Load(value) as Texture2D; 
            } 
        } 
    }
    [XmlIgnoreAttribute]
    public Texture2D icon;
    /// <summary>
    /// Can only be set inside the class. The constructor sets it to 1, and Clone copies it.
    /// </summary>
    [XmlIgnoreAttribute]
    public int dangerMode
    {
        get;
        private set;
    }
    private string _panelImageResource = string.Empty;
    [XmlIgnoreAttribute]
    public string panelImageResource 
    { 
        get { return _panelImageResource; } 
        set 
        { 
            _panelImageResource = value; 
            if (value != string.Empty) 
            { 
                panelImage = Resources.Load(value) as Texture2D; 
            } 
        } 
    }
    [XmlIgnoreAttribute]
    public Texture2D panelImage;
    private int _lootMin;
    [XmlIgnoreAttribute]
    public int loot 
    { 
        get; 
        private set; 
    }
    
    /// <summary>
    /// Rolls loot only when the new minimum is non-negative and not above lootMax. Setting lootMin
    /// = 3 while lootMax is still 0 skips the roll; setting lootMax = 8 afterward passes both
    /// checks and rolls between 3 and 8. Every later valid assignment of either bound rolls again.
    /// </summary>
    [XmlIgnoreAttribute]
    public int lootMin 
    { 
        get { return _lootMin; } 
        set 
        { 
            _lootMin = value;
            if (value >= 0 && lootMax >= value)
                loot = Utilities.rnd.Next(lootMin, lootMax);
        } 
    }
    
    private int _lootMax;
    /// <summary>
    /// Mirrors lootMin: rolls when the new maximum is non-negative and at least lootMin.
    /// </summary>
    [XmlIgnoreAttribute]
    public int lootMax 
    { 
        get { return _lootMax; } 
        set 
        { 
            _lootMax = value;
            if (value >= 0 && lootMin <= value)
                loot = Utilities.rnd.Next(lootMin, lootMax);
        } 
    }
    [XmlIgnoreAttribute]
    public int danger 
    {
        get; 
        private set; 
    }
    
    private int _dangerMin;
    /// <summary>
    /// Same rule as lootMin, applied to danger. A roll happens only once dangerMin and dangerMax
    /// form a valid non-negative range, and again on each later valid assignment.
    /// </summary>
    [XmlIgnoreAttribute]
    public int dangerMin 
    { 
        get { return _dangerMin; } 
        set 
        {
            _dangerMin = value;
            if (value >= 0 && dangerMax >= value)
                danger = Utilities.rnd.Next(dangerMin, dangerMax);
        } 
    }
    
    private int _dangerMax;
    [XmlIgnoreAttribute]
    public int dangerMax 
    { 
        get { return _dangerMax; } 
        set 
        { 
            _dangerMax = value;
            if (value >= 0 && dangerMin <= value)
                danger = Utilities.rnd.Next(dangerMin, dangerMax);
        } 
    }
    
    public string enteringDialog
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public List<string> DangerEvents
    {
        get;
        private set;
    }
    private string _dangerEvents = string.Empty;
    [XmlIgnoreAttribute]
    public string dangerEvents 
    { 
        get { return _dangerEvents; } 
        set 
        { 
            DangerEvents.Clear();
            _dangerEvents = value;
            if (!string.IsNullOrEmpty(_dangerEvents))
            {
                var input = new StringReader(_dangerEvents);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    if (!string.IsNullOrEmpty(r.Value))
                        DangerEvents.Add(r.Value);
                });
            }
        } 
    }
    
    [XmlIgnoreAttribute]
    public List<string> ChanceEvents
    {
        get;
        private set;
    }
    private string _chanceEvents = string.Empty;
    [XmlIgnoreAttribute]
    public string chanceEvents 
    { 
        get { return _chanceEvents; } 
        set 
        { 
            ChanceEvents.Clear();
            _chanceEvents = value;
            if (!string.IsNullOrEmpty(_chanceEvents))
            {
                var input = new StringReader(_chanceEvents);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    if (!string.IsNullOrEmpty(r.Value))
                        ChanceEvents.Add(r.Value);
                });
            }
        } 
    }

    private string _lootPackageId;
    [XmlIgnoreAttribute]
    public List<string> lootPackages
    {
        get;
        private set;
    }
    /// <summary>
    /// Clears first, then stores each child's text as a package id, with no lookup and no filtering
    /// of empty entries.
    /// </summary>
    [XmlIgnoreAttribute]
    public string lootPackageId
    {
        get {return _lootPackageId; }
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
    /// <summary>
    /// Not filled by any setter or by Clone, so a clone starts with an empty list.
    /// </summary>
    [XmlIgnoreAttribute]
    public List<Item> chanceLoot = new List<Item>();
    [XmlIgnoreAttribute]
    public bool unlockLootPackagesChance
    {
        get;
        set;
    }
    [XmlIgnoreAttribute]
    public List<string> lootPackagesChance
    {
        get;
        private set;
    }
    private string _lootPackageChanceId;
    [XmlIgnoreAttribute]
    public string lootPackageChanceId
    {
        get { return _lootPackageChanceId; }
        set
        {
            lootPackagesChance.Clear();
            _lootPackageChanceId = value;
            if (!string.IsNullOrEmpty(_lootPackageChanceId))
            {
                var input = new StringReader(_lootPackageChanceId);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    lootPackagesChance.Add(r.Value);
                });
            }
        }
    }
    
    [XmlIgnoreAttribute]
    public int minExplorationLevel
    {
        get;
        set;
    }
    
    public int hiddenPlace
    {
        get;
        set;
    }
    
    public int timeRespawn
    {
        get;
        set;
    }
    [XmlIgnoreAttribute]
    public string panelName
    {
        get;
        set;
    }
    [XmlIgnoreAttribute]
    public string panelDescription
    {
        get;
        set;
    }
    [XmlIgnoreAttribute]
    public Flavor flavor
    {
        get;
        private set;
    }
    private string _flavorId;
    [XmlIgnoreAttribute]
    public string flavorId
    {
        get { return _flavorId; }
        set
        {
            _flavorId = value;
            this.flavor = GameManager.flavorStrings.Where(x=>x.id == _flavorId).FirstOrDefault();
        }
    }
    [XmlIgnoreAttribute]
    public int refNodeId
    {
        get;
        set;
    }
    [XmlIgnoreAttribute]
    public bool questTarget
    {
        get;
        set;
    }
    [XmlIgnoreAttribute]
    public GameObject refObj
    {
        get;
        set;
    }
    /// <summary>
    /// Creates the lists before any setter can call Clear on them, and starts dangerMode at 1.
    /// </summary>
    public MapPlace() {
        dangerMode = 1;
        lootPackages = new List<string>();
        lootPackagesChance = new List<string>();
        DangerEvents = new List<string>();
        ChanceEvents = new List<string>();
        chanceLoot = new List<Item>();
    }

    /// <summary>
    /// Scalars are copied, but the loot and danger bounds go through their setters in min-then-max
    /// order, so the clone rolls its own loot and danger instead of copying them. The event lists,
    /// loot package lists and flavor are rebuilt from the raw strings. The threshold and
    /// probability fields, chanceLoot, unlockLootPackagesChance, questTarget and refObj are not
    /// copied.
    /// </summary>
    public MapPlace Clone(int nodeId)
    {
        var m = new MapPlace();
        m.id = id;
        m.iconResource = iconResource;
        m.areaType = areaType;
        m.dangerMode = dangerMode;
        m.lootMin = lootMin;
        m.lootMax = lootMax;
        m.dangerMin = dangerMin;
        m.dangerMax = dangerMax;
        m.enteringDialog = enteringDialog;
        m.minExplorationLevel = minExplorationLevel;
        m.hiddenPlace = hiddenPlace;
        m.timeRespawn = timeRespawn;
        
        m.panelImageResource = panelImageResource;
        m.panelName = panelName;
        m.panelDescription = panelDescription;
        m.dangerEvents = dangerEvents;
        m.chanceEvents = chanceEvents;
        m.lootPackageId = lootPackageId;
        m.lootPackageChanceId = lootPackageChanceId;
        m.flavorId = flavorId;

        // Links the copy to the node passed in, not to this place's own refNodeId.
        m.refNodeId = nodeId;
        return m;
    }
}
