/*
 * Turns a projector shadow object off while this object is more than distance units from the
 * camera tagged MainCamera, and on again when it comes closer. The check runs every 0.1 seconds
 * rather than every frame.
 */
using UnityEngine;

public class CameraDistance : MonoBehaviour {

    public Transform mainCamera;

    //The distance from the camera where the Projectors shadows are disabled
    public float distance = 200f;

    public GameObject ProjectorShadow;

    Transform myTransform;

    void Start()
    {
        mainCamera = GameObject.FindGameObjectWithTag("MainCamera").transform;

        // The first call comes 0.1 s later, after Start has finished, so myTransform is already
        // set by then.
        InvokeRepeating("CalculateDistance", 0.1f, 0.1f);

        myTransform = GetComponent<Transform>();
    }


    void CalculateDistance()
    {
        if (mainCamera)
        {
            if (Vector3.Distance(mainCamera.position, myTransform.position) > distance)
            {
                ProjectorShadow.SetActive(false);

                return;
            }
            else
            {
                ProjectorShadow.SetActive(true);
            }
        }
    }
}
