/*
 * Turns this object every frame to face the main camera, using dir as its up vector.
 */
using UnityEngine;

public class LookAt : MonoBehaviour
{
    private Camera cam;
    
    public Vector3 dir;
    
    void Start ()
    {
        cam = Camera.main;
    }
    
    void Update ()
    {
        transform.LookAt(cam.transform, dir);
    }
}
