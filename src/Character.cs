/*
 * Models a character whose per-level data lives in characterLevels, and the hp, Skills,
 * OtherActions and CanEquip getters look up the CharacterLevel whose levelValue equals
 * actualLevel. Non-player characters get their levels by assigning XML text to levels, which fills
 * characterLevels and seeds actualHp. The player is built from GameManager's creation screen
 * state, through the true constructor or ModifyPlayer, or from saved values through
 * MakePlayerFromLoading, and each path adds exactly one level. The avatar resource setters load
 * their textures as a side effect. XmlIgnore marks the members that XML serialization skips.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class Character
{
    /// <summary>
    /// Lists start empty and actualLevel starts at 1, so the level getters look for a
    /// CharacterLevel with levelValue 1 until actualLevel changes.
    /// </summary>
    public Character()
    {
        this.characterLevels = new List<CharacterLevel>();
        this.inventory = new List<Item>();

        //Default
        this.actualLevel = 1;
        this.defaultWeapon = 1;
    }

    /// <summary>
    /// Uses the same defaults as the parameterless constructor. With true it also reads
    /// GameManager's creation manager and skills, so those must be ready.
    /// </summary>
    public Character(bool createPlayer)
    {
        this.characterLevels = new List<CharacterLevel>();
        this.inventory = new List<Item>();

        //Default
        this.actualLevel = 1;
        this.defaultWeapon = 1;

        // Builds the player from the current creation screen.
        if (createPlayer)
        {
            //Only for Create Character
            this.MakePlayerFromCreationManager(false);
        }
    }

    public string id { get; set; }

    public string description { get; set; }

    [XmlIgnore]
    public int order { get; set; }

    public int actualLevel { get; set; }

    public int totalAvailablePoints { get; set; }

    public int isMale { get; set; }

    [XmlIgnore]
    public string personalDialogue { get; set; }

    [XmlIgnore]
    public int endEventPosition { get; set; }

    [XmlIgnore]
    public string startingArmor { get; set; }

    [XmlIgnore]
    public string startingFirstWeapon { get; set; }

    [XmlIgnore]
    public string startingSecondWeapon { get; set; }

    /// <summary>
    /// The private setter keeps this list instance fixed. The levels setter passes it to
    /// Utilities.ReadXml, and the player builders add to it.
    /// </summary>
    public List<CharacterLevel> characterLevels { get; private set; }

    private string _levels = string.Empty;
    [XmlIgnore]
    public string levels
    {
        get { return this._levels; }
        set
        {
            this._levels = value;
            if (!string.IsNullOrEmpty(this._levels))
            {
                Utilities.ReadXml<CharacterLevel>(this._levels, this.characterLevels);
                // Seeds actualHp only when it is still 0 and the character is not the player, so a
                // non-zero value set before levels is kept. Example: actualLevel 1, level 1 hp 30
                // and actualHp 0 give actualHp 30.
                if (this.actualHp == 0 && !this.isPlayer)
                    this.actualHp = this.hp;
            }
        }
    }

    [XmlIgnore]
    public List<Skill> Skills
    {
        get
        {
            // A level matching actualLevel must exist, because cl is dereferenced without a null
            // check.
            CharacterLevel cl = this.characterLevels.Where(x => x.levelValue == this.actualLevel).FirstOrDefault();
            return cl.Skills;
        }
    }

    [XmlIgnore]
    public int hp
    {
        get
        {
            CharacterLevel cl = this.characterLevels.Where(x => x.levelValue == this.actualLevel).FirstOrDefault();
            // Unlike the other level getters, this one returns 0 when no level matches.
            return cl == null ? 0 : cl.hp;
        }
    }

    [XmlIgnore]
    public List<Action> OtherActions
    {
        get
        {
            // A new list is built on each call, so callers can change it without touching the
            // level.
            List<Action> actions = new List<Action>();
            CharacterLevel cl = this.characterLevels.Where(x => x.levelValue == this.actualLevel).FirstOrDefault();

            // The player's actions come from each skill in skill order, while other characters use
            // the level's own Actions, which CharacterLevel resolves from ids.
            if (this.isPlayer)
            {
                //Primero se añaden las habilidades
                cl.Skills.ForEach(s =>
                {
                    actions.AddRange(s.Actions);
                });
            }
            else actions.AddRange(cl.Actions);

            return actions;
        }
    }

    [XmlIgnore]
    public List<string> CanEquip
    {
        get
        {
            CharacterLevel cl = this.characterLevels.Where(x => x.levelValue == this.actualLevel).FirstOrDefault();
            // Returns the level's own list instance, so changes made by a caller show up in the
            // level.
            return cl.CanEquip;
        }
    }

    [XmlIgnore]
    public Texture2D avatar { get; private set; }

    private string _avatarResource = string.Empty;
    /// <summary>
    /// Assigning an empty string stores it but leaves the loaded texture as it was. A null value is
    /// not equal to string.Empty and goes on to Resources.Load. The as cast gives null when the
    /// asset is not a Texture2D.
    /// </summary>
    public string avatarResource
    {
        get { return this._avatarResource; }
        set
        {
            this._avatarResource = value;
            if (value != string.Empty)
                this.avatar = Resources.Load(value) as Texture2D;
        }
    }

    [XmlIgnore]
    public Texture2D avatarSmall { get; private set; }

    private string _avatarSmallResource = string.Empty;
    public string avatarSmallResource
    {
        get { return this._avatarSmallResource; }
        set
        {
            this._avatarSmallResource = value;
            if (value != string.Empty)
                this.avatarSmall = Resources.Load(value) as Texture2D;
        }
    }

    [XmlIgnore]
    public Texture2D avatarIced { get; private set; }

    private string _avatarIcedResource = string.Empty;
    public string avatarIcedResource
    {
        get { return this._avatarIcedResource; }
        set
        {
            this._avatarIcedResource = value;
            if (value != string.Empty)
                this.avatarIced = Resources.Load(value) as Texture2D;
        }
    }

    [XmlIgnore]
    public Texture2D avatarGameOver { get; private set; }

    private string _avatarGameOver = string.Empty;
    public string avatarGameOverResource
    {
        get { return this._avatarGameOver; }
        set
        {
            this._avatarGameOver = value;
            if (value != string.Empty)
                this.avatarGameOver = Resources.Load(value) as Texture2D;
        }
    }

    public bool isPresent { get; set; }

    public bool isPlayer { get; set; }

    [XmlIgnore]
    public GameObject playerObj { get; set; }

    [XmlIgnore]
    public GameObject characterMapObj { get; set; }

    [XmlIgnore]
    public int defaultWeapon { get; set; }

    /// <summary>
    /// Saved in the XML while hp is computed, so current health survives and the maximum comes from
    /// the level.
    /// </summary>
    public float actualHp { get; set; }

    public List<Item> inventory { get; private set; }

    /// <summary>
    /// Rebuilds the single player level from the current creation screen. Passing true keeps the
    /// avatars and starting equipment, and clearing first keeps characterLevels at one entry.
    /// </summary>
    public void ModifyPlayer()
    {
        this.characterLevels.Clear();
        this.MakePlayerFromCreationManager(true);
    }

    private void MakePlayerFromCreationManager(bool edit)
    {
        // Max hp is base plus the per-level amount times the level of the skill whose id matches
        // characterCreationHpSkillRef. Example: base 20, 5 per level and that skill at level 3
        // give 35.
        int baseHp = GameManager.characterCreationBaseHp;
        int hpPerLevel = GameManager.characterCreationHpPerLevel;
        int realHp = 0;

        this.id = "character_player";
        this.description = GameManager.playerName;
        this.isPlayer = true;
        this.isPresent = true;
        this.totalAvailablePoints = GameManager.characterCreationManager.availablePoints;
        // Stored as 1 for male and 0 otherwise.
        this.isMale = GameManager.characterCreationManager.IsPlayerMale == true ? 1 : 0;

        //Hay que crear un objeto de este tipo para poder luego serializar
        CharacterLevel cl = new CharacterLevel();
        cl.levelValue = 1; //El personaje jugador no tiene niveles

        foreach (var skill in GameManager.skills)
        {
            // Each global skill needs a skillBarObj with a SkillBarManager, and that manager's
            // actualLevel becomes the cloned skill's level.
            SkillBarManager skillManager = skill.skillBarObj.GetComponent<SkillBarManager>();
            cl.Skills.Add(skill.Clone(skillManager.actualLevel));

            if (skill.id == GameManager.characterCreationHpSkillRef)
            {
                // If no skill id matches the reference, realHp stays 0 and hp equals the base.
                realHp = skillManager.actualLevel * hpPerLevel;
            }
        }

        cl.hp = baseHp + realHp;

        if (!edit)
        {
            // One avatarID indexes all four arrays, so the arrays must line up and each must be
            // longer than that index.
            this.avatarResource = GameManager.characterCreationManager.playerAvatar[GameManager.characterCreationManager.avatarID];
            this.avatarSmallResource = GameManager.characterCreationManager.playerAvatarSmall[GameManager.characterCreationManager.avatarID];
            this.avatarIcedResource = GameManager.characterCreationManager.playerAvatarIced[GameManager.characterCreationManager.avatarID];
            this.avatarGameOverResource = GameManager.characterCreationManager.playerAvatarGameOver[GameManager.characterCreationManager.avatarID];
            this.startingArmor = GameManager.startingArmor;
            this.startingFirstWeapon = GameManager.startingFirstWeapon;
            this.startingSecondWeapon = GameManager.startingSecondWeapon;
        }

        this.characterLevels.Add(cl);
        // The player starts at full health, and an edit also refills actualHp to the new maximum.
        this.actualHp = cl.hp;
    }

    /// <summary>
    /// Rebuilds the player from saved values. The skill order follows GameManager.skills, with
    /// levels matched by id in the saved level, so saved skills missing from GameManager.skills are
    /// dropped. hp and actualHp come from the save rather than being recomputed, and the starting
    /// equipment is left as it was.
    /// </summary>
    public void MakePlayerFromLoading(int totalAvailablePoints, int isMale, CharacterLevel level, string avatarResource, string avatarSmallResource, string avatarIcedResource, string avatarGameOverResource, float actualHp)
    {
        this.id = "character_player";
        this.description = GameManager.playerName;
        this.isPlayer = true;
        this.isPresent = true;
        this.totalAvailablePoints = totalAvailablePoints;
        this.isMale = isMale;


        // Clearing first keeps exactly one level after loading.
        this.characterLevels.Clear();
        CharacterLevel cl = new CharacterLevel();
        cl.levelValue = level.levelValue;

        foreach (var skill in GameManager.skills)
        {
            // Each global skill must exist in the saved level, or savedSkill is null and the next
            // line throws.
            Skill savedSkill = level.Skills.Where(x => x.id == skill.id).FirstOrDefault();
            cl.Skills.Add(skill.Clone(savedSkill.skillLevel));
        }

        cl.hp = level.hp;
        this.avatarResource = avatarResource;
        this.avatarSmallResource = avatarSmallResource;
        this.avatarIcedResource = avatarIcedResource;
        this.avatarGameOverResource = avatarGameOverResource;
        this.characterLevels.Add(cl);
        this.actualHp = actualHp;
    }
}
