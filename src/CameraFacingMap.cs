/*
 * Keeps this object turned toward the map camera, billboard style. Once a camera tagged MapCamera
 * is found, each frame the object looks along that camera's back direction, or its forward
 * direction when reverseFace is set. The chosen axis, turned by the camera's rotation, serves as
 * the object's up.
 */
using UnityEngine;

public class CameraFacingMap : MonoBehaviour {

	private Camera referenceCamera;
    public bool reverseFace = false;
    public enum Axis { up, down, left, right, forward, back };
	public Axis axis = Axis.up;

	public Vector3 GetAxis (Axis refAxis){
        switch (refAxis) {
		case Axis.down:
			return Vector3.down;
		case Axis.forward:
			return Vector3.forward;
		case Axis.back:
			return Vector3.back;
		case Axis.left:
			return Vector3.left;
		case Axis.right:
			return Vector3.right;
		}

        // default is Vector3.up
        return Vector3.up;
	}

    void Awake()
    {
        InvokeRepeating("DoesMapCameraExists", 0.15F, 0.5f);
    }

	/// <summary>
	/// Awake calls this every 0.5 s until a MapCamera is found, then cancels the polling. Until
	/// then, Update does nothing.
	/// </summary>
	void DoesMapCameraExists()
	{
		if (GameObject.FindWithTag("MapCamera"))
			referenceCamera = GameObject.FindWithTag("MapCamera").GetComponent<Camera>();

		if(referenceCamera != null)
			CancelInvoke("DoesMapCameraExists");
	}

    void Update()
    {
		if (!referenceCamera)
			return;

		Vector3 targetPos = transform.position + referenceCamera.transform.rotation * (reverseFace ? Vector3.forward : Vector3.back);
		Vector3 targetOrientation = referenceCamera.transform.rotation * GetAxis(axis);
		transform.LookAt(targetPos, targetOrientation);
    }
}
