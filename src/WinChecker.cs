/*
 * Only logs a message when any collider enters this object's trigger.
 */
using UnityEngine;

public class WinChecker : MonoBehaviour {

	void OnTriggerEnter( Collider other)
	{
		Debug.Log ("Win!");
	}
}
