/*
 * Carries a silhouette identifier on a prefab and has no behaviour.
 */
using UnityEngine;

public class SilhouettePrefabController : MonoBehaviour
{
    public string silhouetteID;

    void Start()
    {

    }

    void Update()
    {

    }
}
