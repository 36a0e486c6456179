/*
 * Represents one map node whose current, active, hidden and quest-target flags each refresh its
 * look. Becoming current creates the node's places and activates its neighbours. It then marks the
 * node visited, applies starvation and the food cost, and may raise a low-food alert. Finally it
 * plays any entering dialogue once and advances a quest targeting this node. Losing current status
 * removes the places and deactivates the neighbours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;

public class NodeController : MonoBehaviour {

    public AudioClip[] walks;

    // Public
    public int nodeId;
    public GameObject innerNode;
    public GameObject targetObject;
    public Texture2D activeNodeWithPlaces;
    public Texture2D activeNodeNoPlaces;
    public Texture2D inactiveNodeWithPlaces;
    public Texture2D inactiveNodeNoPlaces;

    // Private
    private bool targetNode;
    public bool visited;
    private bool _currentNode;
    private bool _active;
    private bool _hidden;
    private bool _questTarget;

    public bool currentNode
    {
        set
        {
            _currentNode = value;
            if (_currentNode)
            {
                var node = GameManager.mapNodes.Where(n => n.id == nodeId).FirstOrDefault();

                GameManager.mapManager.CreatePlaces(nodeId);
                GameManager.mapManager.ChangeActiveStateAdjacentNodes(nodeId, true);
                GameManager.mapManager.RefreshNodes();
                GameManager.mapManager.RefreshTraders();

                visited = true;
                node.visitedNode = true;

                // Check Player state
                var food = GameManager.items.Where(x => x.id == "item_food").FirstOrDefault();
                // Starvation is checked before this move's cost is paid. With 2 food and a cost of
                // 2, this arrival does no damage and leaves 0, so the next arrival starves.
                if (food.quantity == 0)
                {
                    var chrs = GameManager.characters.Where(x => x.isPresent);
                    foreach (var chr in chrs)
                    {
                        // Each present character loses starvingDamage, floored at zero health.
                        chr.actualHp = Mathf.Max(0, chr.actualHp - GameManager.starvingDamage);
                    }

                    GameManager.refreshCharacters = true;

                    // When the present characters' total health reaches zero, the GameOver scene
                    // is loaded additively. The method then returns, skipping the food cost,
                    // dialogues, quests and appearance update.
                    if (GameManager.characters.Where(x => x.isPresent).Sum(x => x.actualHp) <= 0)
                    {
                        GameManager.gameOver = true;
                        GameManager.actualScene = "GameOver";

                        SceneManager.LoadScene("GameOver", LoadSceneMode.Additive);
                        GameManager.SetActiveSceneOnLoad("GameOver");

                        return;
                    }
                }
                // Pay movement food
                if (!GameManager.noCostMovement)
                {
                    // Food is floored at zero, so 3 food and a cost of 5 leave 0.
                    food.quantity = Mathf.Max(0, food.quantity - GameManager.movingCost);
                    GameManager.refreshResource = true;
                }

                if (food.quantity < GameManager.thresholdAlertFood)
                {
                    GameManager.mapManager.CreateNotification(GameManager.GetLocalizedString("string_alertOutOfFoodTitle"), string.Empty, string.Empty, true, new List<object>());
                }

                if (!string.IsNullOrEmpty(node.enteringDialog))
                {
                    GameManager.StartDialogue(node.enteringDialog, (int)DialoguePosition.Full);
                    // Cleared after starting so the dialogue plays on the first arrival only.
                    node.enteringDialog = string.Empty;
                }

                if (questTarget)
                {
                    // Only the first quest whose current phase targets this node and names no
                    // target place is advanced.
                    var quest = GameManager.quests.Where(x => x.currentPhase != null && x.currentPhase.phaseTarget == nodeId && String.IsNullOrEmpty(x.currentPhase.phaseTargetPlace)).FirstOrDefault();
                    if (quest != null)
                    {
                        if (!string.IsNullOrEmpty(quest.currentPhase.phaseTargetDialogue))
                        {
                            GameManager.StartDialogue(quest.currentPhase.phaseTargetDialogue, (int)DialoguePosition.Full);
                        }

                        GameManager.ChangeQuestPhase(quest.id);
                    }
                }
            }
            else
            {
                GameManager.mapManager.DestroyPlaces(nodeId);
                GameManager.mapManager.ChangeActiveStateAdjacentNodes(nodeId, false);

                targetNode = false;
            }

            UpdateNodeAppearance();
        }
        get
        {
            return _currentNode;
        }
    }

    public bool active
    {
        set
        {
            _active = value;
            // Shows or hides the child button named NodeButton, searching inactive children too.
            gameObject.GetComponentsInChildren<Button>(true).Where(i => i.name == "NodeButton").FirstOrDefault().gameObject.SetActive(_active);

            UpdateNodeAppearance();
        }
        get
        {
            return _active;
        }
    }

    public bool hidden
    {
        set
        {
            _hidden = value;
            UpdateNodeAppearance();
        }
        get
        {
            return _hidden;
        }
    }

    public bool questTarget
    {
        set
        {
            _questTarget = value;
            if (_questTarget)
            {
                // Writing the backing field directly unhides the node with a single appearance
                // update; clearing the flag does not hide it again.
                _hidden = false;
            }
            targetObject.SetActive(_questTarget);
            UpdateNodeAppearance();
        }
        get
        {
            return _questTarget;
        }
    }

    // Use this for initialization
    void Start()
    {
        UpdateNodeAppearance();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void ChangePlayerTarget()
    {

        var rand = Utilities.rnd.Next(0, walks.Count());
        GameManager.PlayClipOnCurrentScene(walks[rand], false);

        var player = GameManager.characters.Where(x => x.isPlayer).FirstOrDefault();
        if (player != null)
        {
            player.playerObj.GetComponent<Mover>().targetNode = gameObject;
            targetNode = true;
        }
        else
        {
            // Without a character flagged as player, the object tagged Player is moved instead.
            GameObject.FindGameObjectWithTag("Player").GetComponent<Mover>().targetNode = gameObject;
            targetNode = true;
        }

    }

    public void UpdateNodeAppearance()
    {
        var node = GameManager.mapNodes.Where(n => n.id == nodeId).FirstOrDefault();
        // A node counts as having places when any of its places has timeRespawn zero.
        var hasPlaces = node.MapPlaces.Where(p => p.timeRespawn == 0).Count() > 0;

        // The inner node shows for active, visited or targeted nodes, but never for the current
        // node or a hidden one.
        innerNode.SetActive((active || visited || targetNode) && !_currentNode && !hidden);

        var nodeImage = gameObject.GetComponentsInChildren<RawImage>(true).Where(i => i.name == "NodeImage").FirstOrDefault();
        if (nodeImage != null)
        {
            // The texture is chosen from four by whether the node has places and whether it is
            // active.
            nodeImage.texture = (hasPlaces ? (active ? activeNodeWithPlaces : inactiveNodeWithPlaces) : (active ? activeNodeNoPlaces : inactiveNodeNoPlaces));
        }
    }
}
