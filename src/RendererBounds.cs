using UnityEngine;

/* 
 * This script is for DEVELOPMENT only. 
 * 
 * Pressing Left Control, Left Shift and E key simultaneously 
 * will print the data of the attached Renderer.
 */

public class RendererBounds : MonoBehaviour {

	/// <summary>
	/// Label only; the keys actually checked are fixed in Update.
	/// </summary>
	public string keys = "LCtrl + LShift + E";

	private Renderer m_Renderer;
	private Vector3 m_Center;
	private Vector3 m_Size;
	private Vector3 m_Min;
	private Vector3 m_Max;

	private void OutputData() {

		m_Renderer = GetComponent<Renderer> ();	
		// World-space axis-aligned bounds, so they change with rotation and scale.
		m_Center = m_Renderer.bounds.center;
		m_Size = m_Renderer.bounds.size;
		m_Min = m_Renderer.bounds.min;
		m_Max = m_Renderer.bounds.max;

		Debug.Log ("Renderer Center : " + m_Center);
		Debug.Log("Renderer Size : " + m_Size);
		Debug.Log("Renderer bound Minimum : " + m_Min);
		Debug.Log("Renderer bound Maximum : " + m_Max);
		
	}

	void Update () {

		// GetKeyUp fires once when E is released while both modifiers are held.
		if (Input.GetKey(KeyCode.LeftControl) &&
			Input.GetKey (KeyCode.LeftShift) &&
			Input.GetKeyUp (KeyCode.E)) {
			OutputData ();
		}

		
	}
}
