/*
 * Each frame copies the public scale and offset fields onto the main texture of the renderer's
 * material.
 */
using UnityEngine;

public class ExampleClass : MonoBehaviour {
	public float offsetX;
	public float offsetY;
	public float scrollSpeed = 0.5f;
	public float scaleX = 1.0f;
	public float scaleY = 1.0f;

	// Update is called once per frame
	void Update () {
		// Because this runs every frame, edits to the fields take effect while the game runs.
		renderer.material.mainTextureScale=new Vector2(scaleX,scaleY);
		renderer.material.mainTextureOffset=new Vector2(offsetX,offsetY);
	}
}
