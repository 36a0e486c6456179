/*
 * Shows the parent NodeController's nodeId as this Text on start.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestingScriptNodeText : MonoBehaviour {
    
	void Start () {
        GetComponent<Text>().text = "" + GetComponentInParent<NodeController>().nodeId;
    }
    
	void Update () {
    }
}
