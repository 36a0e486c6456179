using UnityEngine;

/// <summary>
/// Empty component; it adds no behaviour.
/// </summary>
public class StairWall : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
