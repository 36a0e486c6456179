/*
 * Describes a loot package: fixed food, bullets and medicine counts, plus two lists filled from
 * XML-fragment strings. items is parsed here into plain item ids, while randomItems is handed to
 * Utilities.ReadXml together with the RandomItems list.
 */
using System.IO;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.Generic;

public class LootPackage {
    
    public string id
    {
        get;
        set;
    }
    
    public int food
    {
        get;
        set;
    }
    
    public int bullets
    {
        get;
        set;
    }
    
    public int medicines
    {
        get;
        set;
    }
    public List<RandomItem> RandomItems
    {
        get;
        private set;
    }
    private string _randomItems = string.Empty;
    public string randomItems
    { 
        get { return _randomItems; } 
        // RandomItems is cleared only for a non-empty value, so assigning null or empty keeps the
        // previous entries.
        set 
        {
            _randomItems = value;

            if (!string.IsNullOrEmpty(_randomItems))
            {
                RandomItems.Clear();
                Utilities.ReadXml<RandomItem>(_randomItems, RandomItems);
            }
        }
    }
    
    public List<string> Items
    {
        get;
        private set;
    }
    private string _items = string.Empty;
    public string items 
    { 
        get { return _items; }
        // Clears first, then stores each child's text as an item id, without lookup.
        set 
        { 
            Items.Clear();
            _items = value;
            if (!string.IsNullOrEmpty(_items))
            {
                var input = new StringReader(_items);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    Items.Add(r.Value);
                });
            }
        }
    }
    public LootPackage() {
        RandomItems = new List<RandomItem>();
        Items = new List<string>();
    }
}
