using UnityEngine;

public class windrotator : MonoBehaviour {
    public float rotationSpeed = 4f;
    // Use this for initialization
    void Start ()
    {
	
	}
	
	// Update is called once per frame
	void FixedUpdate ()
    {
        // Time.deltaTime inside FixedUpdate returns the fixed step, so the speed is in degrees per
        // second about the z axis.
        transform.Rotate(Vector3.forward * rotationSpeed * Time.deltaTime);

    }
}
