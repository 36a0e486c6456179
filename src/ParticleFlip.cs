/*
 * Copies the root's scale on start, so a mirrored root mirrors this too.
 */
using UnityEngine;

public class ParticleFlip : MonoBehaviour
{
    void Start()
    {
        transform.localScale = transform.root.localScale;
    }
    void Update()
    {
    }
}
