/*
 * Reacts to the ball's contacts. A "tube" trigger either completes the level or notifies inHole
 * subscribers. A wall halves the ball's velocity and may play a hit sound. A Spark freezes the
 * ball and restarts the level after 0.25 seconds.
 */
using UnityEngine;
using System.Collections;

public class ball : MonoBehaviour {
	public delegate void Hole(Vector3 posTube);
	public Hole inHole;

	public void OnTriggerEnter(Collider collider)
	{
		if (collider.gameObject.name.Equals ("tube")) {
			// A tube with more than one child completes the level; any other tube passes its local
			// position to inHole, if a handler is attached.
			if(collider.transform.childCount>1){
				GameController.Instance.LevelComplete(collider.transform.localPosition);
			}else{
				if(inHole!=null){
					inHole(collider.transform.localPosition);
				}
			}
		}

	}

	public void OnCollisionEnter(Collision collision)
	{
		if (collision.gameObject.name.Contains ("wall")) {
			// Speed is taken before halving, then divided by 4; velocity (3,4,0) gives 5/4 = 1.25,
			// above 0.25, so the sound plays.
			Vector3 ballSpeed = this.gameObject.rigidbody.velocity;
			this.gameObject.rigidbody.velocity /= 2;
			double speed = Mathf.Sqrt (ballSpeed.x * ballSpeed.x + ballSpeed.y * ballSpeed.y + ballSpeed.z * ballSpeed.z) / 4;
			if(speed > 0.25)
				MusicManager.Instance.PlaySound(MusicManager.SoundID.hit, 1);
		}
		if (collision.gameObject.name.Contains ("Spark")) {
			MusicManager.Instance.PlaySound(MusicManager.SoundID.sparkHit, 0.25f);
			// Making the ball kinematic stops physics from moving it during the restart delay.
			this.gameObject.rigidbody.isKinematic = true;
			StartCoroutine( _restart());
		}
	}

	private IEnumerator _restart()
	{
		yield return new WaitForSeconds (0.25f);
		GameController.Instance.Restart ();
	}
}
