using UnityEngine;

public class SkyColor : MonoBehaviour
{
	
	private Camera cam;
	// Use this for initialization
	void Awake ()
	{
		cam = GetComponent<Camera>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Copied every frame so the background follows ambient light changes.
		cam.backgroundColor = RenderSettings.ambientLight;
	}
}
