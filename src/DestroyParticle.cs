/*
 * Destroys a finished particle effect: either this object, watching a child system, or the whole
 * root hierarchy, watching its own system.
 */
using UnityEngine;

public class DestroyParticle : MonoBehaviour {
	private ParticleSystem thisParticle;
	public bool needparentdestroyed=false;
	// Use this for initialization
	void Start () {
		if(needparentdestroyed==false)thisParticle = GetComponentInChildren<ParticleSystem>();
		else thisParticle = GetComponent<ParticleSystem>();
	}
	
	// Update is called once per frame
	void Update () {
		if (thisParticle.isPlaying == true)return;
		if(needparentdestroyed==false)Destroy(gameObject);
		else Destroy(transform.root.gameObject);
	}

	public void Ribalta(float x){
		// Passing -1 mirrors the effect horizontally, and y and z are reset to 1.
		transform.localScale = new Vector3(x, 1, 1);
	}
}
