/*
 * Plays this object's AudioSource at random intervals, drawing a new gap between min and max
 * seconds after each play.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour
{
    private float _interval;
    private float _time;

    public float min = 3;
    public float max = 5;

    void Start()
    {
        _interval = Random.Range(min, max);
        _time = 0;
    }
    
	void Update ()
	{
        _time += Time.deltaTime;
	    if (_time > _interval)
	    {
            _interval = Random.Range(min, max);
            _time = 0;
            audio.Play();
	    }
	}
}
