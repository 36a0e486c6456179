/*
 * Runs the game-over screen. On Awake it registers itself in GameManager's static slot, and on
 * Start it shows the player character's game-over avatar. Its public methods send the player to
 * the main menu, reload the last save, or open the load panel additively. SetTooltip spawns a
 * tooltip from the prefab and starts a countdown, Update counts it down and then calls
 * ShowTooltip, and HideTooltip destroys the tooltip and stops the timer.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;

public class GameOverManager : MonoBehaviour
{
	[Header("Controlli")]
	public GameObject gameOverBackground;

	[Header("Tooltip")]
	public GameObject tooltipPrefab;
	public GameObject tooltipParent;
	bool timingShowTooltip = false;
	float timerTooltip = 0f;
	GameObject actualTooltip;

	void Awake()
	{
		GameManager.gameOverManager = this;
	}

	void Start()
	{
		Character playerCharacter = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();
		gameOverBackground.GetComponent<RawImage>().texture = playerCharacter.avatarGameOver;
	}

	void Update()
	{
		if (timingShowTooltip)
		{
			if (timerTooltip > 0f)
			{
				timerTooltip -= Time.deltaTime;
			}
			else
			{
				// Once the countdown ends, this runs every frame until HideTooltip clears
				// timingShowTooltip.
				ShowTooltip();
			}
		}
	}

	public void GoToMainMenu()
	{
		GameManager.actualScene = "MainMenu";
		SceneManager.LoadScene("MainMenu");
	}

	public void OpenLastSave()
	{
		GameManager.actualScene = "MainMenu";
		// A slot of zero or below falls back to slot 1.
		if (GameManager.lastSaveSlot <= 0)
		{
			GameManager.lastSaveSlot = 1;
		}
		GameManager.LoadSlot(GameManager.lastSaveSlot, true);
	}

	public void OpenLoadPanel()
	{
		GameManager.saving = false;
		GameManager.actualScene = "LoadSave";
		SceneManager.LoadScene("LoadSave", LoadSceneMode.Additive);
		GameManager.SetActiveSceneOnLoad("LoadSave");
	}

	public void SetTooltip(string tooltipId)
	{
		GameObject newTooltip = Instantiate(tooltipPrefab, tooltipParent.transform);
		newTooltip.SetActive(true);
		newTooltip.transform.localScale = new Vector3(1f, 1f, 1f);
		newTooltip.GetComponent<TooltipController>().tooltipCanvas = tooltipParent;
		// The value CreateTooltip returns becomes the countdown that Update runs before the
		// tooltip is made visible.
		float delayTimer = newTooltip.GetComponent<TooltipController>().CreateTooltip(tooltipId);
		newTooltip.GetComponent<TooltipController>().Update();

		this.actualTooltip = newTooltip;
		this.timerTooltip = delayTimer;
		this.timingShowTooltip = true;
	}

	public void ShowTooltip()
	{
		if (this.actualTooltip != null)
		{
			this.actualTooltip.GetComponent<TooltipController>().Update();
			// A full alpha on the CanvasGroup is what makes the spawned tooltip visible.
			this.actualTooltip.GetComponent<CanvasGroup>().alpha = 1f;
		}
	}

	public void HideTooltip()
	{
		if (this.actualTooltip != null)
		{
			this.timingShowTooltip = false;
			Destroy(this.actualTooltip);
			this.actualTooltip = null;
		}
	}
}
