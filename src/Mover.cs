/*
 * Moves its object toward a target node, covering a tenth of the remaining distance each physics
 * step. It keeps the nodes' current flags in step with the journey. Leaving a node clears its
 * flag, getting close to the target sets the target's flag, and arrival makes the target the
 * current node.
 */
using UnityEngine;

public class Mover : MonoBehaviour {

    // Public
    public bool isPlayerMoving;
    public GameObject nodeCanvas;
    public float canvasDeactivationDistance;

    public GameObject currentNode;
    private GameObject _targetNode;

    public GameObject targetNode
    {
        set
        {
            // The old target's current flag is cleared only when switching to another target
            // mid-move, since that flag may already be set once the object got close.
            if (isPlayerMoving)
            {
                if (value != null)
                {
                    if (_targetNode != null)
                    {
                        if (_targetNode != value)
                        {
                            NodeController actualTargetNodeController = _targetNode.GetComponent<NodeController>();
                            if (actualTargetNodeController != null)
                            {
                                actualTargetNodeController.currentNode = false;
                            }
                        }
                    }
                }
            }

            _targetNode = value;
        }
        get { return _targetNode; }
    }

    // Use this for initialization
    void Start () {
    }
	
	void FixedUpdate () {
        if (targetNode != null)
        {
            if (transform.position != targetNode.transform.position)
            {
                isPlayerMoving = true;

                if (currentNode != null)
                {
                    NodeController currentNodeController = currentNode.GetComponent<NodeController>();
                    if (currentNodeController != null)
                    {
                        currentNodeController.currentNode = false;
                    }
                    currentNode = null;
                }
                // From 10 units away the steps are 1, then 0.9, then 0.81. Unity's Vector3
                // comparison tolerates tiny differences, so the object eventually counts as
                // arrived.
                transform.position = Vector3.Lerp(transform.position, targetNode.transform.position, 0.1f);

                float distanceFromTargetNode = Vector3.Distance(transform.position, targetNode.transform.position);
                if (distanceFromTargetNode < canvasDeactivationDistance)
                {
                    NodeController targetNodeController = targetNode.GetComponent<NodeController>();
                    // The flag check stops the target's setter and its side effects from running
                    // again on every step within range.
                    if (targetNodeController!= null && !targetNodeController.currentNode)
                    {
                        targetNodeController.currentNode = true;
                    }
                }
            } else
            {
                isPlayerMoving = false;
                currentNode = targetNode;
                // With isPlayerMoving already false, the setter only stores null.
                targetNode = null;
            }
        }
	}
}
