using UnityEngine;

/// <summary>
/// Scrolls the credits up while they are shown. StartAnimation puts them back at their starting
/// position and starts again.
/// </summary>
public class CreditsScroll : MonoBehaviour {

    public float speed = 50f;

    private Vector3 startPosition;
    private bool scrolling;

    void Awake() {
        startPosition = transform.localPosition;
    }

    public void StartAnimation() {
        transform.localPosition = startPosition;
        scrolling = true;
    }

    void Update() {
        if (scrolling)
            transform.localPosition = transform.localPosition + new Vector3(0f, speed * Time.deltaTime, 0f);
    }
}
