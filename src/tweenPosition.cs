/*
 * Moves the object back and forth in a straight line between From and To, each leg taking duration
 * seconds.
 */
using UnityEngine;

public class tweenPosition : MonoBehaviour {
	public enum Type{line, circle};
	private Transform _transform;
	public Vector3 From;
	public Vector3 To;
	public float Radius;
	public float duration;
	public Type type;

	private int _direction;
	private float _time;

	void Start () {
		_transform = GetComponent<Transform>();
		_direction = 1;
		_time = 0;
	}
	
	// Update is called once per frame
	void Update () {
		_time += Time.deltaTime;
		// At the end of each leg, time resets and direction flips, so legs alternate From to To,
		// then To to From.
		if(_time >= duration){
			_time = 0;
			_direction *= -1;
		}
		Vector3 pos = Vector3.zero;
		if(type == Type.line){
			if(_direction == 1){
				// With duration 2 and _time 0.5, the object sits a quarter of the way from From to
				// To.
				pos = From+(To-From)*_time/duration;
			}else if( _direction == -1){
				pos = To - (To-From)*_time/duration;
			}
		}
		_transform.localPosition = pos;
	}
}
