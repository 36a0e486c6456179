/*
 * Models a skill whose per-level action lists are built from XML text. Each of the five actionsN
 * setters parses a root element whose children hold action ids. It looks each id up in
 * GameManager.actions and stores a clone of the first match in the matching ActionsN list. Actions
 * then returns whichever list skillLevel selects. The constructor must create the five lists
 * before any setter runs, which object initializers such as the one in Clone respect because they
 * execute after the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Xml.Serialization;

public class Skill
{
    public string id { get; set; }

    [XmlIgnoreAttribute]
    public string name { get; set; }

    [XmlIgnoreAttribute]
    public string description { get; set; }

    [XmlIgnoreAttribute]
    public float ccTextPositionX { get; set; }

    [XmlIgnoreAttribute]
    public float ccTextPositionY { get; set; }

    /// <summary>
    /// Selects which of Actions1 to Actions5 the Actions property exposes; the constructor's 0
    /// selects none.
    /// </summary>
    public int skillLevel { get; set; }

    [XmlIgnoreAttribute]
    public GameObject skillBarObj;

    [XmlIgnoreAttribute]
    public List<Action> Actions
    {
        get
        {
            // Levels outside 1 to 5 get a fresh empty list on every read, so anything added to
            // that list is not kept.
            switch (skillLevel)
            {
                case 1: return Actions1;
                case 2: return Actions2;
                case 3: return Actions3;
                case 4: return Actions4;
                case 5: return Actions5;
                default: return new List<Action>();
            }
        }
    }

    #region actions1
    
    [XmlIgnoreAttribute]
    public List<Action> Actions1 { get; private set; }

    /// <summary>
    /// Keeps the raw XML so Clone can pass it to the new skill, whose setter re-parses it into new
    /// action clones.
    /// </summary>
    private string _actions1 = string.Empty;
    [XmlIgnoreAttribute]
    public string actions1
    {
        get { return _actions1; }
        set
        {
            _actions1 = value;
            // An empty or null value only updates the stored text, and the previous Actions1
            // contents stay, because Clear runs only inside this branch.
            if (!string.IsNullOrEmpty(_actions1))
            {
                Actions1.Clear();
                StringReader sr = new StringReader(_actions1);
                // Malformed text makes XElement.Load throw before any action is added. With
                // <r><i>A</i><i>B</i><i>A</i></r> the loop below adds clones for A, B and A again,
                // in that order.
                XElement top = XElement.Load(sr);
                top.Elements().ToList().ForEach(r =>
                {
                    // Ids with no match in GameManager.actions are skipped without error, and each
                    // match is added as aObj.Clone() rather than as the catalogue entry itself.
                    Action aObj = GameManager.actions.Where(o => o.id == r.Value).FirstOrDefault();
                    if(aObj != null)
                    {
                        Actions1.Add(aObj.Clone());
                    }
                });
            }
        }
    }

    #endregion

    #region actions2

    [XmlIgnoreAttribute]
    public List<Action> Actions2 { get; private set; }

    /// <summary>
    /// Parsed with the same rules as actions1; only the target list differs, and the same holds for
    /// actions3 to actions5.
    /// </summary>
    private string _actions2 = string.Empty;
    [XmlIgnoreAttribute]
    public string actions2
    {
        get { return _actions2; }
        set
        {
            _actions2 = value;
            if (!string.IsNullOrEmpty(_actions2))
            {
                Actions2.Clear();
                StringReader sr = new StringReader(_actions2);
                XElement top = XElement.Load(sr);
                top.Elements().ToList().ForEach(r =>
                {
                    Action aObj = GameManager.actions.Where(o => o.id == r.Value).FirstOrDefault();
                    if (aObj != null)
                    {
                        Actions2.Add(aObj.Clone());
                    }
                });
            }
        }
    }

    #endregion

    #region actions3

    [XmlIgnoreAttribute]
    public List<Action> Actions3 { get; private set; }

    private string _actions3 = string.Empty;
    [XmlIgnoreAttribute]
    public string actions3
    {
        get { return _actions3; }
        set
        {
            _actions3 = value;
            if (!string.IsNullOrEmpty(_actions3))
            {
                Actions3.Clear();
                StringReader sr = new StringReader(_actions3);
                XElement top = XElement.Load(sr);
                top.Elements().ToList().ForEach(r =>
                {
                    Action aObj = GameManager.actions.Where(o => o.id == r.Value).FirstOrDefault();
                    if (aObj != null)
                    {
                        Actions3.Add(aObj.Clone());
                    }
                });
            }
        }
    }

    #endregion

    #region actions4

    [XmlIgnoreAttribute]
    public List<Action> Actions4 { get; private set; }

    private string _actions4 = string.Empty;
    [XmlIgnoreAttribute]
    public string actions4
    {
        get { return _actions4; }
        set
        {
            _actions4 = value;
            if (!string.IsNullOrEmpty(_actions4))
            {
                Actions4.Clear();
                StringReader sr = new StringReader(_actions4);
                XElement top = XElement.Load(sr);
                top.Elements().ToList().ForEach(r =>
                {
                    Action aObj = GameManager.actions.Where(o => o.id == r.Value).FirstOrDefault();
                    if (aObj != null)
                    {
                        Actions4.Add(aObj.Clone());
                    }
                });
            }
        }
    }

    #endregion

    #region actions5

    [XmlIgnoreAttribute]
    public List<Action> Actions5 { get; private set; }

    private string _actions5 = string.Empty;
    [XmlIgnoreAttribute]
    public string actions5
    {
        get { return _actions5; }
        set
        {
            _actions5 = value;
            if (!string.IsNullOrEmpty(_actions5))
            {
                Actions5.Clear();
                StringReader sr = new StringReader(_actions5);
                XElement top = XElement.Load(sr);
                top.Elements().ToList().ForEach(r =>
                {
                    Action aObj = GameManager.actions.Where(o => o.id == r.Value).FirstOrDefault();
                    if (aObj != null)
                    {
                        Actions5.Add(aObj.Clone());
                    }
                });
            }
        }
    }
    #endregion

    public Skill()
    {
        // Level 0 makes Actions return an empty list until a level from 1 to 5 is set.
        skillLevel = 0;
        // The actionsN setters call Clear and Add on these lists without null checks, so they must
        // exist before any setter runs.
        Actions1 = new List<Action>();
        Actions2 = new List<Action>();
        Actions3 = new List<Action>();
        Actions4 = new List<Action>();
        Actions5 = new List<Action>();
    }

    public Skill Clone()
    {
        return Clone(skillLevel);
    }

    /// <summary>
    /// Builds a skill with the same data at level _level. Its action lists are rebuilt by
    /// re-parsing the stored XML, so they hold new clones instead of shared references, and
    /// skillBarObj is left unset.
    /// </summary>
    public Skill Clone(int _level)
    {
        return new Skill() { 
            id = this.id, 
            name = this.name, 
            description = this.description,
            ccTextPositionX = this.ccTextPositionX,
            ccTextPositionY = this.ccTextPositionY,
            actions1 = this.actions1,
            actions2 = this.actions2,
            actions3 = this.actions3,
            actions4 = this.actions4,
            actions5 = this.actions5,
            skillLevel = _level
        };
    }
}
