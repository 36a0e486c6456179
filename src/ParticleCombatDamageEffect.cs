/*
 * Spawns combat particle prefabs, floating damage numbers and sounds for attacks, buffs and
 * debuffs, and picks the side to act on from playerTurn. StartEncounter fills the enemy and allies
 * arrays by tag. The attack methods then pick random targets from those arrays, so StartEncounter
 * must run before any attack. Start initializes FloatingTextManager, which every damage text
 * depends on. Most methods overwrite the shared rot field just before instantiating, so its value
 * carries over between calls, and CambiaTurno flips which side acts.
 */
using UnityEngine;

public class ParticleCombatDamageEffect : MonoBehaviour
{
    public Transform enemyArea;
    public Transform allyArea;
    /// <summary>
    /// Shared spawn rotation: methods overwrite its Euler angles before use, and MoralDamage and
    /// BuffMorale reset it to identity.
    /// </summary>
    public Quaternion rot = Quaternion.identity;
    /// <summary>
    /// True on the player's turn, when attacks land on the enemy side and buffs go to allies; false
    /// swaps both.
    /// </summary>
    public bool playerTurn;
    /// <summary>
    /// Filled by StartEncounter from the "Enemy" tag; attack methods index it at random, so it
    /// needs at least one member when targeted.
    /// </summary>
    public GameObject[] enemy;
    /// <summary>
    /// Filled by StartEncounter from the "Ally" tag; random ally targeting needs at least one
    /// member.
    /// </summary>
    public GameObject[] allies;
    public FightsManager fightmanager;

    [Header("Effetti")]
    public GameObject burst;
    public GameObject shot;
    public GameObject multishot;
    public GameObject volley;
    public GameObject volleyNemica;
    public GameObject arrow;
    public GameObject melee;
    public GameObject explosion;
    public GameObject scream;
    public GameObject defBuff;
    public GameObject moralBuff;
    public GameObject arrowEnemy;
    public GameObject multiMelee;
    public GameObject meleeBuff;
    public GameObject rangedBuff;
    public GameObject totalBuff;
    public GameObject rangedDebuff;
    public GameObject meleeDebuff;
    public GameObject totalDamageDebuff;

    [Header("Effetti Nemici Only")]
    public GameObject bite;
    public GameObject wolfMelee;
    public GameObject bearMelee;
    
    
	[Header("Audio")]
	public AudioSource sfxSpeaker;
	public AudioSource musicSpeaker;
	/// <summary>
	/// Indexed by the attack methods: 0 Shoot, 1 Burst, 2 ShotArrow, 3 ArrowVolley, 4 Melee, 5
	/// Explosion, so at least six clips are needed.
	/// </summary>
	public AudioClip[] suoni = new AudioClip[] { };
    public int numeroNemici;

    void Awake()
	{
		
	}

	// Use this for initialization
	void Start () {
        // Must happen before the first TakeDamage or TakeDamageMorale, which create their text
        // through this manager.
        FloatingTextManager.Initialize();        
    }
	
    public void PlayClip(AudioClip clip, float volume)
	{
		// Plays on this component's own speaker, unlike the attack methods, which go through
		// GameManager.PlayClipOnCurrentScene.
		this.sfxSpeaker.PlayOneShot(clip, volume);
	}

	// Update is called once per frame
	void Update () {
        
	}

    /// <summary>
    /// Shows the amount as floating text at the side's area transform, not above the unit that was
    /// hit; being virtual, a subclass may replace it.
    /// </summary>
    public virtual void TakeDamage(int amount, Transform position)
    {
        FloatingTextManager.CreateFloatingText(amount.ToString(), position);
    }

    public virtual void TakeDamageMorale(int amount, Transform position)
    {
        FloatingTextManager.CreateFloatingTextMorale(amount.ToString(), position);
    }

    public void StartEncounter()
    {
        // Captures the tagged objects only at this moment, so units spawned or destroyed later are
        // seen only after another call.
        enemy = GameObject.FindGameObjectsWithTag("Enemy");
        allies = GameObject.FindGameObjectsWithTag("Ally");
    }

    public void Shoot(double damage)
    {
        // Random.Range with ints excludes the upper bound, so 4 enemies give an index of 0 to 3.
        // It is computed from enemy even on the enemy's turn, so enemy must be filled then too.
        int targetIndex = Random.Range(0, enemy.Length);
        if (playerTurn)
        {
            // Yaw -90 aims effects on the enemy side; the other branch mirrors it with +90.
            rot.eulerAngles = new Vector3(0, -90, 0);
            TakeDamage((int) damage, enemyArea);
            Instantiate(shot, enemy[targetIndex].transform.position, rot);
        } else
        {
            rot.eulerAngles = new Vector3(0, 90, 0);
            TakeDamage((int)damage, allyArea);
            int allyIndex = Random.Range(0, allies.Length);
            Instantiate(shot, allies[allyIndex].transform.position, rot);
        }

        // Clip 0 plays for both sides.
        GameManager.PlayClipOnCurrentScene(suoni[0]);
    }

    public void Burst(double damage)
    {
        if (playerTurn)
        {
            // One burst plays at the area centre, a multishot hit spawns on every enemy, and a
            // single damage number covers the whole group.
            Vector3 pos1 = new Vector3(enemyArea.position.x, enemyArea.position.y, enemyArea.position.z);
            Instantiate(burst, pos1, enemyArea.rotation);
            foreach(GameObject e in enemy)
            {
                rot.eulerAngles = new Vector3(0, -90, 0);
                Instantiate(multishot, e.transform.position, rot);
            }
            TakeDamage((int)damage, enemyArea);
        }
        else
        {
            Vector3 pos1 = new Vector3(allyArea.position.x, allyArea.position.y, allyArea.position.z);
            Instantiate(burst, pos1, allyArea.rotation);
            foreach (GameObject a in allies)
            {
                rot.eulerAngles = new Vector3(0, 90, 0);
                Instantiate(multishot, a.transform.position, rot);
            }
            TakeDamage((int)damage, allyArea);
        }

        GameManager.PlayClipOnCurrentScene(suoni[1]);
    }

    public void Explosion(double damage)
    {
        if (playerTurn)
        {
            // Random.Range(-3, 2) with ints yields -3 to 1, so with the area at x 10 the explosion
            // lands between x 7 and 11.
            Vector3 pos1 = new Vector3(enemyArea.position.x + Random.Range(-3, 2), enemyArea.position.y, enemyArea.position.z);
            Instantiate(explosion, pos1, enemyArea.rotation);
            foreach (GameObject e in enemy)
            {
                rot.eulerAngles = new Vector3(0, -90, 0);
                Instantiate(multishot, e.transform.position, rot);
            }
            TakeDamage((int)damage, enemyArea);
        }
        else
        {
            Vector3 pos1 = new Vector3(allyArea.position.x + Random.Range(-3, 2), allyArea.position.y, allyArea.position.z);
            Instantiate(explosion, pos1, allyArea.rotation);
            foreach (GameObject a in allies)
            {
                rot.eulerAngles = new Vector3(0, 90, 0);
                Instantiate(multishot, a.transform.position, rot);
            }
            TakeDamage((int)damage, allyArea);
        }

        GameManager.PlayClipOnCurrentScene(suoni[5]);
    }

    public void ArrowVolley(double damage)
    {
        if (playerTurn)
        {
            // The volley is raised half a unit above the area; the enemy turn uses the separate
            // volleyNemica prefab.
            Vector3 pos1 = new Vector3(enemyArea.position.x, enemyArea.position.y + 0.5f, enemyArea.position.z);
            Instantiate(volley, pos1, enemyArea.rotation);
            foreach (GameObject e in enemy)
            {
                rot.eulerAngles = new Vector3(0, -90, 0);
                Instantiate(multishot, e.transform.position, rot);
            }
            TakeDamage((int)damage, enemyArea);
        }
        else
        {
            Vector3 pos1 = new Vector3(allyArea.position.x, allyArea.position.y + 0.5f, allyArea.position.z);
            Instantiate(volleyNemica, pos1, allyArea.rotation);
            foreach (GameObject a in allies)
            {
                rot.eulerAngles = new Vector3(0, 90, 0);
                Instantiate(multishot, a.transform.position, rot);
            }
            TakeDamage((int)damage, allyArea);
        }

        GameManager.PlayClipOnCurrentScene(suoni[3]);
    }

    public void ShotArrow(double damage)
    {
        if (playerTurn)
        {
            int targetIndex = Random.Range(0, enemy.Length);
            // Arrows spawn unrotated on both sides; the enemy turn uses arrowEnemy instead.
            rot.eulerAngles = new Vector3(0, 0, 0);
            Instantiate(arrow, enemy[targetIndex].transform.position, rot);
            TakeDamage((int)damage, enemyArea);
        }
        else
        {
            int targetIndex = Random.Range(0, allies.Length);
            rot.eulerAngles = new Vector3(0, 0, 0);
            Instantiate(arrowEnemy, allies[targetIndex].transform.position, rot);
            TakeDamage((int)damage, allyArea);
        }

        GameManager.PlayClipOnCurrentScene(suoni[2]);
    }

    public void Melee(double damage)
    {
        if (playerTurn)
        {
            int targetIndex = Random.Range(0, enemy.Length);
            rot.eulerAngles = new Vector3(0, -90, 0);
            Instantiate(melee, enemy[targetIndex].transform.position, rot);
            TakeDamage((int)damage, enemyArea);
        }
        else
        {
            int targetIndex = Random.Range(0, allies.Length);
            rot.eulerAngles = new Vector3(0, 90, 0);
            Instantiate(melee, allies[targetIndex].transform.position, rot);
            TakeDamage((int)damage, allyArea);
        }

        GameManager.PlayClipOnCurrentScene(suoni[4]);
    }

    public void MoralDamage(double enemiesMorale, double alliesMorale)
    {
        // Reset so the scream spawns unrotated whatever an earlier attack left in rot.
        rot = Quaternion.identity;
        // Each side is checked independently, so one call can show morale loss on both; zero skips
        // that side. The cast truncates, so 2.7 shows as 2.
        if (enemiesMorale != 0)
        {
            int targetIndex = Random.Range(0, enemy.Length);
            // Alters the referenced scream object before cloning, so the clone inherits the scale
            // and Ribalta setting; this must precede Instantiate. Allies get x scale -1 and
            // Ribalta(-1) instead.
            scream.transform.localScale = new Vector3(1, 1, 1);
            scream.GetComponentInChildren<DestroyParticle>().Ribalta(1);
            Instantiate(scream, enemy[targetIndex].transform.position, rot);
            TakeDamageMorale((int)enemiesMorale, enemyArea);
        }

        if (alliesMorale != 0)
        {
            int targetIndex = Random.Range(0, allies.Length);
            scream.transform.localScale = new Vector3(-1, 1, 1);
            scream.GetComponentInChildren<DestroyParticle>().Ribalta(-1);
            Instantiate(scream, allies[targetIndex].transform.position, rot);
            TakeDamageMorale((int)alliesMorale, allyArea);
        }
    }

    public void BuffMorale()
    {
        rot = Quaternion.identity;
        // Morale buffs go to the acting side, the opposite of attacks.
        if (playerTurn)
        {
            foreach (GameObject a in allies)
            {
                Instantiate(moralBuff, a.transform.position, rot);
            }
        } else
        {
            foreach (GameObject e in enemy)
            {
                Instantiate(moralBuff, e.transform.position, rot);
            }
        }
    }

    public void Defbuff()
    {
        if (playerTurn)
        {
            // Self-buffs sit half a unit above the acting side's area, using that area's rotation.
            Vector3 pos1 = new Vector3(allyArea.position.x, allyArea.position.y + 0.5f, allyArea.position.z);
            Instantiate(defBuff, pos1, allyArea.rotation);
        }
        else
        {
            Vector3 pos1 = new Vector3(enemyArea.position.x, enemyArea.position.y + 0.5f, enemyArea.position.z);
            Instantiate(defBuff, pos1, enemyArea.rotation);
        }
    }

    public void MeleeDebuff()
    {
        if (playerTurn)
        {
            // Debuffs target the opposing side's area.
            Vector3 pos1 = new Vector3(enemyArea.position.x, enemyArea.position.y + 0.5f, enemyArea.position.z);
            Instantiate(meleeDebuff, pos1, enemyArea.rotation);
        }
        else
        {
            Vector3 pos1 = new Vector3(allyArea.position.x, allyArea.position.y + 0.5f, allyArea.position.z);
            Instantiate(meleeDebuff, pos1, allyArea.rotation);
        }
    }

    public void Meleebuff()
    {
        if (playerTurn)
        {
            Vector3 pos1 = new Vector3(allyArea.position.x, allyArea.position.y + 0.5f, allyArea.position.z);
            Instantiate(meleeBuff, pos1, allyArea.rotation);
        }
        else
        {
            // On the enemy turn this buff uses rot yawed 180 rather than enemyArea.rotation, and
            // rot keeps that value for later calls.
            rot.eulerAngles = new Vector3(0, 180, 0);
            Vector3 pos1 = new Vector3(enemyArea.position.x, enemyArea.position.y + 0.5f, enemyArea.position.z);
            Instantiate(meleeBuff, pos1, rot);
        }
    }

    public void Rangedbuff()
    {
        if (playerTurn)
        {
            Vector3 pos1 = new Vector3(allyArea.position.x, allyArea.position.y + 0.5f, allyArea.position.z);
            Instantiate(rangedBuff, pos1, allyArea.rotation);
        }
        else
        {
            rot.eulerAngles = new Vector3(0, 180, 0);
            Vector3 pos1 = new Vector3(enemyArea.position.x, enemyArea.position.y + 0.5f, enemyArea.position.z);
            Instantiate(rangedBuff, pos1, rot);
        }
    }

    public void RangedDebuff()
    {
        if (playerTurn)
        {
            Vector3 pos1 = new Vector3(enemyArea.position.x, enemyArea.position.y + 0.5f, enemyArea.position.z);
            Instantiate(rangedDebuff, pos1, enemyArea.rotation);
        }
        else
        {
            Vector3 pos1 = new Vector3(allyArea.position.x, allyArea.position.y + 0.5f, allyArea.position.z);
            Instantiate(rangedDebuff, pos1, allyArea.rotation);
        }
    }

    public void TotalDamageBuff()
    {
        if (playerTurn)
        {
            Vector3 pos1 = new Vector3(allyArea.position.x, allyArea.position.y + 0.5f, allyArea.position.z);
            Instantiate(totalBuff, pos1, allyArea.rotation);
        }
        else
        {
            Vector3 pos1 = new Vector3(enemyArea.position.x, enemyArea.position.y + 0.5f, enemyArea.position.z);
            Instantiate(totalBuff, pos1, enemyArea.rotation);
        }
    }

    public void TotalDamageDebuff()
    {
        if (playerTurn)
        {
            Vector3 pos1 = new Vector3(enemyArea.position.x, enemyArea.position.y + 0.5f, enemyArea.position.z);
            Instantiate(totalDamageDebuff, pos1, enemyArea.rotation);
        }
        else
        {
            Vector3 pos1 = new Vector3(allyArea.position.x, allyArea.position.y + 0.5f, allyArea.position.z);
            Instantiate(totalDamageDebuff, pos1, allyArea.rotation);
        }
    }


    public void MultiMelee(double damage)
    {
        if (playerTurn)
        {
   
            // Here enemies get yaw +90 and allies -90, the reverse of the other hit effects, and
            // no sound plays.
            foreach (GameObject e in enemy)
            {
                rot.eulerAngles = new Vector3(0, 90, 0);
                Instantiate(multiMelee, e.transform.position, rot);
            }
            TakeDamage((int)damage, enemyArea);
        }
        else
        {
            foreach (GameObject a in allies)
            {
                rot.eulerAngles = new Vector3(0, -90, 0);
                Instantiate(multiMelee, a.transform.position, rot);
            }
            TakeDamage((int)damage, allyArea);
        }
    }

    public void Bite(double damage)
     {
        // Ignores playerTurn and always hits a random ally; ScratchWolf and MaulBear work the same
        // with other prefabs. allies must not be empty.
        int targetIndex = Random.Range(0, allies.Length);
        rot.eulerAngles = new Vector3(0, 90, 0);
        Instantiate(bite, allies[targetIndex].transform.position, rot);
        TakeDamage((int)damage, allyArea);
     }

    public void ScratchWolf(double damage)
    {
        int targetIndex = Random.Range(0, allies.Length);
        rot.eulerAngles = new Vector3(0, 90, 0);
        Instantiate(wolfMelee, allies[targetIndex].transform.position, rot);
        TakeDamage((int)damage, allyArea);
    }

    public void MaulBear(double damage)
    {
        int targetIndex = Random.Range(0, allies.Length);
        rot.eulerAngles = new Vector3(0, 90, 0);
        Instantiate(bearMelee, allies[targetIndex].transform.position, rot);
        TakeDamage((int)damage, allyArea);
    }


    public void CambiaTurno()
    {
        // Side-dependent methods read playerTurn at call time, so this switches targets for every
        // later call.
        playerTurn = !playerTurn;
    }
}
