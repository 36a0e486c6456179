/*
 * Drifts a cloud in a direction chosen from its starting side and destroys it once it leaves the
 * region where x is within ±30 and y within ±25.
 */
using UnityEngine;

public class FogMover : MonoBehaviour {

    // Public
    public Vector3 fogDirection;
    public float fogSpeed = 1.5f;

    // Use this for initialization
    void Start () {
        if (transform.position.x > 0)
        {
            // Clouds starting right of x = 0 head left with a vertical drift of up to 0.9 either
            // way.
            fogDirection = new Vector3(-1f, Random.Range(-0.9f, 0.9f), 0f);
        } else
        {
            // Clouds starting at x ≤ 0 head right with only a slight upward drift.
            fogDirection = new Vector3(1f, Random.Range(0f, 0.25f), 0f);
        }

    }

    private void FixedUpdate()
    {
        transform.Translate(fogDirection * fogSpeed * Time.deltaTime);
        if (transform.position.x > 30f || transform.position.x < -30f || transform.position.y > 25f || transform.position.y < -25f)

        {
            Destroy(gameObject);
        }
    }
}
