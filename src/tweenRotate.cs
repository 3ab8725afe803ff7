/*
 * Rotates the object by half of speed, in degrees each frame, so the turning rate depends on the
 * frame rate.
 */
using UnityEngine;

public class tweenRotate : MonoBehaviour {
	public Vector3 speed;
	private Transform _transform;
	private Vector3 _rot;

	void Start () {
		_rot = Vector3.zero;
		_transform = GetComponent<Transform> ();
	}
	
	// Update is called once per frame
	void Update () {
		_rot = speed/2;
		_transform.Rotate (_rot);
	}
}
