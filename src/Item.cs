/*
 * Describes an item, either as a catalog entry or as a copy held in an inventory or store slot.
 * Most members carry XmlIgnore, so XmlSerializer writes only id, itemValue, quantity, currentSlot,
 * itemSellValue and itemBuyValue. The actions and craftingsAdded setters parse XML fragments into
 * lists that the constructor creates. All Clone overloads funnel into Clone(bool, string), which
 * reuses those setters to rebuild the lists.
 */
using UnityEngine;
using System.IO;
using System;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

public class Item
{
    
    public string id
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public string name
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public string description
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public int bonusHP
    {
        get;
        set;
    }
    
    public int itemValue
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public string category
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public string equipSlot
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public string generatedResource
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public int generatedResourceQty
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public int level
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public int slotState
    {
        get;
        set;
    }
    
    [XmlIgnoreAttribute]
    public bool chanceItem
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
    
    [XmlIgnoreAttribute]
    public List<Action> Actions
    {
        get;
        private set;
    }
    private string _actions = string.Empty;
    [XmlIgnoreAttribute]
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
                    var att = GameManager.actions.Where(o => o.id == r.Value).FirstOrDefault();
                    if (att != null)
                    {
                        Actions.Add(att.Clone());
                    }
                });
            }
        }
    }
    
    [XmlIgnoreAttribute]
    public List<string> CraftingsAdded
    {
        get;
        private set;
    }
    private string _craftingsAdded;
    [XmlIgnoreAttribute]
    public string craftingsAdded
    {
        get { return _craftingsAdded; }
        set
        {
            CraftingsAdded.Clear();
            _craftingsAdded = value;
            if (!string.IsNullOrEmpty(_craftingsAdded))
            {
                var input = new StringReader(_craftingsAdded);
                var elements = XElement.Load(input);
                elements.Elements().ToList().ForEach(r =>
                {
                    if (!string.IsNullOrEmpty(r.Value))
                        CraftingsAdded.Add(r.Value);
                });
            }
        }
    }
    
    public int quantity
    {
        get;
        set;
    }
    
    public string currentSlot
    {
        get;
        set;
    }
    
    public int itemSellValue
    {
        get;
        set;
    }
    
    public int itemBuyValue
    {
        get;
        set;
    }
        

    public Item()
    {
        Actions = new List<Action>();
        CraftingsAdded = new List<string>();
    }

    public Item Clone()
    {
        // The clone's quantity stays 0 and its slot is an empty string.
        return Clone(false, string.Empty);
    }

    public Item Clone(bool cloneQuantity)
    {
        return Clone(cloneQuantity, string.Empty);

    }

    /// <summary>
    /// Sets the slot but leaves quantity at 0.
    /// </summary>
    public Item Clone(string currentSlot)
    {
        return Clone(false, currentSlot);
    }

    /// <summary>
    /// Copies the core descriptive fields and reruns the iconResource and actions setters, so the
    /// clone gets its own Actions list. The slot comes from the currentSlot argument, not from this
    /// item's slot. Quantity is copied only when cloneQuantity is true; otherwise it stays 0.
    /// generatedResource, generatedResourceQty, slotState, chanceItem and craftingsAdded are not
    /// copied and keep their defaults.
    /// </summary>
    public Item Clone(bool cloneQuantity, string currentSlot)
    {
        var it = new Item();
        it.id = id;
        it.name = name;
        it.description = description;
        it.bonusHP = bonusHP;
        it.itemValue = itemValue;
        it.category = category;
        it.equipSlot = equipSlot;
        it.level = level;
        it.iconResource = iconResource;
        it.actions = actions;
        it.currentSlot = currentSlot;

        if (cloneQuantity)
        {
            it.quantity = quantity;
        }
        it.itemSellValue = itemSellValue;
        it.itemBuyValue = itemBuyValue;

        return it;
    }

    /// <summary>
    /// Maps slotState for the given container: in the trader's store Active reads as Empty, in the
    /// inventory Lock reads as Empty, and any other container returns it unchanged.
    /// </summary>
    public int GetSlotState(int container)
    {
        if (container == (int)InventoryPanels.Trading)
        {
            return slotState == (int)SlotStates.Active ? (int)SlotStates.Empty : slotState;
        }
        else if (container == (int)InventoryPanels.Inventory)
        {
            return slotState == (int)SlotStates.Lock ? (int)SlotStates.Empty : slotState;
        }
        else
        {
            return slotState;
        }
    }

}
