/*
 * Describes a trader whose stock settings come from text. randomItems is parsed into RandomItem
 * objects through Utilities.ReadXml, items into a list of id strings, and avatarResource into a
 * texture loaded from Resources. CreateStore then fills Store from GameManager.UnfoldStore, keyed
 * by id, so id must be set first.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class Trader
{
    public string id { get; set; }

    [XmlIgnoreAttribute]
    public string name { get; set; }

    [XmlIgnoreAttribute]
    public float multiplierSell { get; set; }

    [XmlIgnoreAttribute]
    public float multiplierBuy { get; set; }

    public int timeRespawn { get; set; }

    [XmlIgnoreAttribute]
    public Texture2D avatar { get; private set; }

    private string _avatarResource = string.Empty;

    [XmlIgnoreAttribute]
    public string avatarResource
    {
        get { return _avatarResource; }
        set
        {
            _avatarResource = value;
            // An empty name keeps the previous avatar. Resources.Load gives null for a missing
            // path, and the as cast gives null for an asset that is not a texture.
            if(value != string.Empty)
            {
                avatar = Resources.Load(value) as Texture2D;
            }
        }
    }

    [XmlIgnoreAttribute]
    public List<RandomItem> RandomItems { get; private set; }
    private string _randomItems = string.Empty;
    [XmlIgnoreAttribute]
    public string randomItems
    {
        get { return _randomItems; }
        set
        {
            // Clearing before the emptiness check means that assigning an empty string empties
            // RandomItems, unlike the action setters in Skill.
            RandomItems.Clear();
            _randomItems = value;
            if (!string.IsNullOrEmpty(_randomItems))
            {
                Utilities.ReadXml<RandomItem>(_randomItems, RandomItems);
            }
        }

    }

    [XmlIgnoreAttribute]
    public List<string> Items { get; private set; }
    private string _items = string.Empty;
    [XmlIgnoreAttribute]
    public string items
    {
        get { return _items; }
        set
        {
            Items.Clear();
            _items = value;
            if (!string.IsNullOrEmpty(_items))
            {
                // Each child element's text becomes one entry, so <r><i>A</i><i>B</i></r> gives
                // [A, B].
                StringReader sr = new StringReader(_items);
                XElement top = XElement.Load(sr);
                top.Elements().ToList().ForEach(r =>
                {
                    Items.Add(r.Value);
                });
            }
        }
    }


    public List<Item> Store { get; private set; }

    public Trader()
    {
        RandomItems = new List<RandomItem>();
        Items = new List<string>();
        Store = new List<Item>();
    }

    public void CreateStore()
    {
        // Replaces the whole list instead of merging into it.
        Store = GameManager.UnfoldStore(id, false);
    }
}
