/*
 * On start, gives the renderer's material a random _StartSeed from 0 to 1000, so separate bolts
 * can differ.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightningBolt : MonoBehaviour {
	// Use this for initialization
	void Start () {
		Material lightningMaterial = renderer.material;
		lightningMaterial.SetFloat("_StartSeed", Random.value*1000);
		renderer.material = lightningMaterial;
	}
	
	void Update () {
	}
}
