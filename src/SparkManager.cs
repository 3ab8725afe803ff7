/*
 * Toggles a spark object on and off at random intervals between minTime and maxTime. When
 * alwaysActive is set, the spark keeps the state it had after Start.
 */
using UnityEngine;

public class SparkManager : MonoBehaviour
{
    [SerializeField] private GameObject _spark;
    
    public float startDelay;
    
    public float minTime = 1;
    public float maxTime = 2;

    private float _time;
    private float _period = 2;

    public bool isSparkActive;

    public bool alwaysActive;
    
    void Start()
    {
        // A negative start time delays the first toggle by startDelay. With a 1 s delay and a 1.5
        // s period, the spark first flips at 2.5 s.
        _time = -startDelay;
        _period = Random.Range(minTime, maxTime);

        if (!isSparkActive)
        {
            _spark.SetActive(false); 
        }
    }
    
	void Update ()
	{
        if (alwaysActive)
        {
            return;
        }
        
        _time += Time.deltaTime;
	    if (_time >= _period)
	    {
            _time = 0;
            _period = Random.Range(minTime, maxTime);

            isSparkActive = !isSparkActive;
            
            _spark.SetActive(isSparkActive);
        }
	}
}
