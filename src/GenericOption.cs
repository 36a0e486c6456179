/// <summary>
/// A plain bag of game-wide settings, such as tutorial and start nodes, character-creation HP
/// rules, starting resources and equipment, respawn times, damage ranges and alert thresholds.
/// Every member is an auto-property with no logic or validation. Values arrive exactly as assigned,
/// and unset numbers stay 0 while unset strings stay null.
/// </summary>
public class GenericOption
{
    
    public int startTutorialNode
    {
        get;
        set;
    }
    
    public string startTutorialDialogue
    {
        get;
        set;
    }
    
    public int startNode
    {
        get;
        set;
    }
    
    public int maxAvailablePoints
    {
        get;
        set;
    }
    
    public int characterCreationBaseHp
    {
        get;
        set;
    }
    
    public string characterCreationHpSkillRef
    {
        get;
        set;
    }
    
    public int characterCreationHpPerLevel
    {
        get;
        set;
    }
    
    public int startingFood
    {
        get;
        set;
    }
    
    public int startingBullets
    {
        get;
        set;
    }
    
    public int startingMedicines
    {
        get;
        set;
    }
    
    public int movingCost
    {
        get;
        set;
    }
    
    public int startingInventorySlots
    {
        get;
        set;
    }
    
    public int timeRespawnHunt
    {
        get;
        set;
    }
    
    public int timeRespawnScavenging
    {
        get;
        set;
    }
    
    public int timeRespawnTrader
    {
        get;
        set;
    }
    
    /// <summary>
    /// Nothing here checks that a minimum does not exceed its maximum, so callers using these
    /// ranges get the values exactly as stored.
    /// </summary>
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
    
    public int medicineHealingAmount
    {
        get;
        set;
    }
    
    public int starvingDamage
    {
        get;
        set;
    }
    
    public float timeHidingAlert
    {
        get;
        set;
    }
    
    public int thresholdAlertFood
    {
        get;
        set;
    }
    
    public int thresholdAlertInventory
    {
        get;
        set;
    }
    
    /// <summary>
    /// Starting equipment is held as strings, not item objects, and nothing in this class resolves
    /// them.
    /// </summary>
    public string startingArmor
    {
        get;
        set;
    }
    
    public string startingFirstWeapon
    {
        get;
        set;
    }
    
    public string startingSecondWeapon
    {
        get;
        set;
    }
    
    public string playerName
    {
        get;
        set;
    }
}
