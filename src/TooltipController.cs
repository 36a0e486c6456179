/*
 * Fills and positions a tooltip panel. Each CreateTooltip overload looks up a tooltip definition
 * by id in GameManager.tooltips. It then shows or hides the title row, text and icon containers,
 * writes localized text formatted with its argument, and returns the definition's waiting time. It
 * returns -1 and changes nothing when the id is not found or the argument is null. Update measures
 * the canvas and panel until the panel is active with a changed size. Every frame it places the
 * panel beside the mouse, flipping left or up when it would leave the canvas.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class TooltipController : MonoBehaviour {
	public GameObject tooltipCanvas;
	public GameObject actionPrefab;
	public GameObject itemPrefab;

	public GameObject firstRowContainer;
	public GameObject legendContainer;
	public GameObject tooltipTitle;
	public GameObject tooltipText;
	public GameObject itemNeededContainer;
	public GameObject actionsContainer;
	public GameObject iconCost;
	public GameObject iconHealth;
	public GameObject textCost;
	public GameObject textHealth;

	/// <summary>
	/// While false, sizes are measured again every frame; once true, the cached sizes stay fixed
	/// until something sets it back to false.
	/// </summary>
	public bool updated = false;

	private Vector3 containerScale;
	private float containerWidth;
	private float containerHeight;
	/// <summary>
	/// Canvas units per screen pixel, used to compare the mouse position with the canvas size.
	/// </summary>
	private float mouseCoeffX;
	private float mouseCoeffY;
	private float ttWidth;
	private float ttHeight;
	private float oldTtWidth;
	private float oldTtHeight;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	public void Update () {
		if (!updated) {
			containerScale = tooltipCanvas.transform.localScale;
			containerWidth = tooltipCanvas.GetComponent<RectTransform>().rect.width;
			containerHeight = tooltipCanvas.GetComponent<RectTransform>().rect.height;

			mouseCoeffX = containerWidth / Screen.width;
			mouseCoeffY = containerHeight / Screen.height;

			ttWidth = GetComponent<RectTransform>().rect.width * containerScale.x;
			ttHeight = GetComponent<RectTransform>().rect.height * containerScale.y;
		}

		// Measuring stops on the first frame the panel is active and both its width and height
		// differ from the last measured values. If the panel is active from the start, that is the
		// first frame with a nonzero size, because the old values start at zero.
		if (gameObject.activeSelf && ttWidth != oldTtWidth && ttHeight != oldTtHeight && !updated) {
			updated = true;
		}

		if (!updated) {
			oldTtWidth = ttWidth;
			oldTtHeight = ttHeight;
		}

		// store the mouse location and convert to the a location in world-space
		Vector2 positionOnScreen = Input.mousePosition;
		// Mouse position in canvas units. For example, a 1920-wide canvas on a 960-pixel-wide
		// screen gives mouseCoeffX 2, so a mouse at x 800 becomes 1600.
		float x = positionOnScreen.x * mouseCoeffX;
		float y = positionOnScreen.y * mouseCoeffY;

		positionOnScreen = Camera.main.ScreenToWorldPoint(Input.mousePosition);

		// 45 and 30 are the cursor offsets in canvas units. With a 300-wide panel, the example
		// gives 1600 + 45 + 300 = 1945, which is past 1920, so the panel goes to the left of the
		// cursor.
		float widthSum = x + 45 + GetComponent<RectTransform>().rect.width;
		float heightSum = 30 + GetComponent<RectTransform>().rect.height;

		// default position is bottom right of mouse
		if (widthSum > containerWidth && heightSum > y) {
			transform.position = new Vector2 (positionOnScreen.x - (ttWidth / 2), positionOnScreen.y + (ttHeight / 2));
		} else if (widthSum > containerWidth) {
			transform.position = new Vector2 (positionOnScreen.x - (ttWidth / 2), positionOnScreen.y - (30 * containerScale.y) - (ttHeight / 2));
		} else if (heightSum > y) {
			transform.position = new Vector2 (positionOnScreen.x + (45 * containerScale.x) + (ttWidth / 2), positionOnScreen.y + (ttHeight / 2));
		} else {
			transform.position = new Vector2 (positionOnScreen.x + (45 * containerScale.x) + (ttWidth / 2), positionOnScreen.y - (30 * containerScale.y) - (ttHeight / 2));
		}
	}

	public float CreateTooltip(string tooltipId)
	{
		var tooltip = GameManager.tooltips.Where (x => x.id == tooltipId).FirstOrDefault ();

		if (tooltip != null) {
			// The title row and the text are each hidden when their string is empty, so a
			// definition can have a title, a text or both.
			firstRowContainer.SetActive(!string.IsNullOrEmpty(tooltip.titleString));
			
			if (!string.IsNullOrEmpty(tooltip.titleString)) {
				tooltipTitle.GetComponent<UnityEngine.UI.Text>().text = GameManager.GetLocalizedString(tooltip.titleString);
			}
			
			tooltipText.SetActive(!string.IsNullOrEmpty(tooltip.textString));
			
			if (!string.IsNullOrEmpty(tooltip.textString)) {
				tooltipText.GetComponent<UnityEngine.UI.Text>().text = GameManager.GetLocalizedString(tooltip.textString);
			}
			
			return tooltip.waitingTime;
		} else {
			return -1f;
		}
	}

	public float CreateTooltip(string tooltipId, Action a)
	{
		var tooltip = GameManager.tooltips.Where (x => x.id == tooltipId).FirstOrDefault ();

		if (tooltip != null && (a != null)) {
			firstRowContainer.SetActive(!string.IsNullOrEmpty(tooltip.titleString));
			
			if (!string.IsNullOrEmpty(tooltip.titleString)) {
				// The localized title and text act as format strings, with the action's localized
				// description as {0}.
				tooltipTitle.GetComponent<UnityEngine.UI.Text>().text = string.Format(GameManager.GetLocalizedString(tooltip.titleString), GameManager.GetLocalizedString(a.description));
			}
			
			tooltipText.SetActive(!string.IsNullOrEmpty(tooltip.textString));
			
			if (!string.IsNullOrEmpty(tooltip.textString)) {
				tooltipText.GetComponent<UnityEngine.UI.Text>().text = string.Format(GameManager.GetLocalizedString(tooltip.textString), GameManager.GetLocalizedString(a.description));
			}
			return tooltip.waitingTime;
		} else {
			return -1f;
		}
	}

	public float CreateTooltip(string tooltipId, Skill skill, int proposedLevel, int levelValue, int balance)
	{
		var tooltip = GameManager.tooltips.Where (x => x.id == tooltipId).FirstOrDefault ();

		if (tooltip != null && (skill != null)) {
			firstRowContainer.SetActive(!string.IsNullOrEmpty(tooltip.titleString));

			if (!string.IsNullOrEmpty(tooltip.titleString)) {
				// The title format gets the skill name as {0} and its current level as {1}. The
				// text gets the description, proposed level, level value and balance as {0} to
				// {3}.
				tooltipTitle.GetComponent<UnityEngine.UI.Text>().text = string.Format(GameManager.GetLocalizedString(tooltip.titleString), GameManager.GetLocalizedString(skill.name), skill.skillLevel);
			}

			tooltipText.SetActive(!string.IsNullOrEmpty(tooltip.textString));

			if (!string.IsNullOrEmpty(tooltip.textString)) {
				tooltipText.GetComponent<UnityEngine.UI.Text>().text = string.Format(GameManager.GetLocalizedString(tooltip.textString), GameManager.GetLocalizedString(skill.description), proposedLevel, levelValue, balance);
			}
			
			var actions = new List<Action> ();

			// The proposed level selects which action list is shown; a level outside 1 to 5 keeps
			// the empty list, so no action icons appear.
			switch (proposedLevel) {
			case 1:
				actions = skill.Actions1;
				break;
			case 2:
				actions = skill.Actions2;
				break;
			case 3:
				actions = skill.Actions3;
				break;
			case 4:
				actions = skill.Actions4;
				break;
			case 5:
				actions = skill.Actions5;
				break;
			}

			if (actions.Count > 0) {
				actionsContainer.SetActive(true);

				foreach (Action ac in actions) {
					// Each action adds a new icon child under the actions container, scaled to
					// match the container.
					var actionContainer = Instantiate(actionPrefab, actionsContainer.transform);
					actionContainer.transform.localScale = actionsContainer.transform.localScale;
					var actionImage = actionContainer.GetComponent<UnityEngine.UI.RawImage>();
					actionImage.texture = ac.icon;
				}
			}

			return tooltip.waitingTime;
		} else {
			return -1f;
		}
	}

	public float CreateTooltip(string tooltipId, Item item, int actualView, int actualContainer, CraftingCombination cc)
	{
		var tooltip = GameManager.tooltips.Where (x => x.id == tooltipId).FirstOrDefault ();

		if (tooltip != null && (item != null)) {
			// Set up the icon cost
			int itemCost = (actualContainer == (int)InventoryPanels.Trading) ? item.itemSellValue : (actualContainer == (int)InventoryPanels.Inventory && actualView == (int)InventoryModes.Trading) ? item.itemBuyValue : item.itemValue;
			legendContainer.SetActive(true);
			textCost.GetComponent<UnityEngine.UI.Text>().text = itemCost.ToString();

			// Set up the icon bonus HP if present
			iconHealth.SetActive(!(item.bonusHP == 0));
			textHealth.SetActive(!(item.bonusHP == 0));
			textHealth.GetComponent<UnityEngine.UI.Text>().text = item.bonusHP.ToString();
			
			// Here the title row is always shown; with an empty title string, the title keeps
			// whatever text it already had.
			firstRowContainer.SetActive(true);

			if (!string.IsNullOrEmpty(tooltip.titleString)) {
				tooltipTitle.GetComponent<UnityEngine.UI.Text>().text = string.Format(GameManager.GetLocalizedString(tooltip.titleString), GameManager.GetLocalizedString(item.name));
			}
			
			tooltipText.SetActive(!string.IsNullOrEmpty(tooltip.textString));
			
			if (!string.IsNullOrEmpty(tooltip.textString)) {
				tooltipText.GetComponent<UnityEngine.UI.Text>().text = string.Format(GameManager.GetLocalizedString(tooltip.textString), GameManager.GetLocalizedString(item.description));
			}

			// Ingredient icons appear only for a recipe slot in the crafting view when a combination
			// is given.
			if (actualView == (int)InventoryModes.Crafting && actualContainer == (int)InventoryPanels.Crafting && cc != null) {
				itemNeededContainer.SetActive(true);

				foreach (string itemId in cc.Items) {
					// Each ingredient icon comes from a clone of the first item with that id.
					var itemInList = GameManager.items.Where (x => x.id == itemId).FirstOrDefault ().Clone ();
					var itemContainer = Instantiate(itemPrefab, itemNeededContainer.transform);
					itemContainer.transform.localScale = itemNeededContainer.transform.localScale;
					var itemImage = itemContainer.GetComponent<UnityEngine.UI.RawImage>();
					if (itemImage != null)
					{
						itemImage.texture = itemInList.icon;
					}
				}
			}

			// Action icons are listed only for items with an equip slot and at least one action.
			if (item.equipSlot != string.Empty && (item.Actions.Count > 0)) {
				actionsContainer.SetActive(true);

				foreach (Action action in item.Actions) {
					var actionContainer = Instantiate(actionPrefab, actionsContainer.transform);
					actionContainer.transform.localScale = actionsContainer.transform.localScale;
					var actionImage = actionContainer.GetComponent<UnityEngine.UI.RawImage>();
					actionImage.texture = action.icon;
				}
			}

			return tooltip.waitingTime;
		} else {
			return -1f;
		}
	}

	public float CreateTooltip(string tooltipId, Character c)
	{
		var tooltip = GameManager.tooltips.Where (x => x.id == tooltipId).FirstOrDefault ();
		
		if (tooltip != null && (c != null)) {
			firstRowContainer.SetActive(!string.IsNullOrEmpty(tooltip.titleString));
			
			if (!string.IsNullOrEmpty(tooltip.titleString)) {
				// Both the title and the text use the character's description as {0}.
				tooltipTitle.GetComponent<UnityEngine.UI.Text>().text = string.Format(GameManager.GetLocalizedString(tooltip.titleString), GameManager.GetLocalizedString(c.description));
			}
			
			tooltipText.SetActive(!string.IsNullOrEmpty(tooltip.textString));
			
			if (!string.IsNullOrEmpty(tooltip.textString)) {
				tooltipText.GetComponent<UnityEngine.UI.Text>().text = string.Format(GameManager.GetLocalizedString(tooltip.textString), GameManager.GetLocalizedString(c.description));
			}

			// Action icons appear only when the definition's type is character.
			if (tooltip.ttType == TooltipType.character && c.OtherActions.Count > 0) {
				actionsContainer.SetActive(true);
				
				foreach (Action action in c.OtherActions) {
					var actionContainer = Instantiate(actionPrefab, actionsContainer.transform);
					actionContainer.transform.localScale = actionsContainer.transform.localScale;
					var actionImage = actionContainer.GetComponent<UnityEngine.UI.RawImage>();
					actionImage.texture = action.icon;
				}
			}


			return tooltip.waitingTime;
		} else {
			return -1f;
		}
	}

	public float CreateTooltip(string tooltipId, PlayCardEffect eff)
	{
		var tooltip = GameManager.tooltips.Where (x => x.id == tooltipId).FirstOrDefault ();
		
		if (tooltip != null && (eff != null)) {
			firstRowContainer.SetActive(false);
			
			tooltipText.SetActive(!string.IsNullOrEmpty(tooltip.textString));
			
			if (!string.IsNullOrEmpty(tooltip.textString)) {
				// The effect description is formatted first, with the signed modifier as {0} and
				// the duration as {1}. The result then fills {0} of the tooltip text. With the
				// format +#0;-#0, 3 gives +3, -2 gives -2 and 0 gives +0.
				tooltipText.GetComponent<UnityEngine.UI.Text>().text = string.Format(GameManager.GetLocalizedString(tooltip.textString), string.Format(GameManager.GetLocalizedString(eff.description), eff.modifierValue.ToString("+#0;-#0"), eff.duration));
			}
			
			return tooltip.waitingTime;
		} else {
			return -1f;
		}
	}
}
