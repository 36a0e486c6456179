/*
 * Holds one level's hp, skills, actions and equippable list, where each string property carries a
 * serialized form and assigning it rebuilds the matching list. The lists are resolved against
 * GameManager.skills and GameManager.actions, so those must be loaded before these setters run.
 * Ids not found there are skipped without error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.IO;

public class CharacterLevel
{
    public CharacterLevel()
    {
        this.Skills = new List<Skill>();
        this.Actions = new List<Action>();
        this.CanEquip = new List<string>();
    }

    public int levelValue { get; set; }

    public int hp { get; set; }

    public List<Skill> Skills { get; private set; }

    private string _skills = string.Empty;
    [XmlIgnore]
    public string skills
    {
        get { return this._skills; }
        set
        {
            this._skills = value;
            // Saved entries supply only id and skillLevel, and each one is replaced by a clone of
            // the global skill at that level. Example: a saved id at level 2 becomes GameManager's
            // skill cloned at 2.
            if (!string.IsNullOrEmpty(this._skills))
            {
                this.Skills.Clear();
                List<Skill> savedSkills = new List<Skill>();
                Utilities.ReadXml<Skill>(this._skills, savedSkills);

                foreach (var savedSkill in savedSkills)
                {
                    Skill skill = GameManager.skills.Where(o => o.id == savedSkill.id).FirstOrDefault();
                    if (skill != null)
                        this.Skills.Add(skill.Clone(savedSkill.skillLevel));
                }
            }
        }
    }

    [XmlIgnore]
    public List<Action> Actions { get; private set; }

    private string _actions = string.Empty;
    [XmlIgnore]
    public string actions
    {
        get { return this._actions; }
        set
        {
            this._actions = value;
            if (!string.IsNullOrEmpty(this._actions))
            {
                this.Actions.Clear();
                StringReader sr = new StringReader(this._actions);
                XElement element = XElement.Load(sr);
                // Each child element's text is an action id, and matches are cloned so this level
                // owns its own instances.
                element.Elements().ToList().ForEach(r =>
                {
                    Action action = GameManager.actions.Where(o => o.id == r.Value).FirstOrDefault();
                    if (action != null)
                    {
                        this.Actions.Add(action.Clone());
                    }
                });
            }
        }
    }

    [XmlIgnore]
    public List<string> CanEquip { get; private set; }

    private string _canEquip = string.Empty;
    [XmlIgnore]
    public string canEquip
    {
        get { return this._canEquip; }
        set
        {
            this._canEquip = value;
            // Null or empty input leaves CanEquip empty, while other input replaces the list with
            // a new one. Example: "sword,,axe" gives sword and axe because empty entries are
            // removed. Spaces are not trimmed.
            this.CanEquip.Clear();
            if (!string.IsNullOrEmpty(this._canEquip))
            {
                this.CanEquip = this._canEquip.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }
    }
}
