/*
 * Spawns clouds repeatedly at a randomly chosen side of the view. After a two-second delay,
 * SpawnCloud runs every spawnRate seconds, taking the x of the right or left spawn point and a
 * random height.
 */
using UnityEngine;

public class FogManager : MonoBehaviour {

    // Public
    public GameObject cloudPrefab;
    public GameObject rightCloudSpawn;
    public GameObject leftCloudSpawn;
    public float spawnRate;

    // Private
    private Vector3 spawnPosition;

    // Use this for initialization
    void Start () {
        InvokeRepeating("SpawnCloud", 2f, spawnRate);		
	}

    public void SpawnCloud()
    {
        Vector3 rightSpawnPosition = rightCloudSpawn.transform.position;
        Vector3 leftSpawnPosition = leftCloudSpawn.transform.position;

        // Integer Random.Range excludes its upper bound, so the result is 0 or 1, giving each side
        // an even chance.
        int rndSide = Random.Range(0, 2);
        if (rndSide == 0)
        {
            spawnPosition.x = rightSpawnPosition.x;
        } else
        {
            spawnPosition.x = leftSpawnPosition.x;
        }
        spawnPosition.y = Random.Range(12f, -15f);

        Instantiate(cloudPrefab, spawnPosition, transform.rotation, transform);
    }
}
