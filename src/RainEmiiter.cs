/*
 * Spins its object in place each frame around world axes through its own position. The spin runs
 * at fixed rates, or follows the Horizontal and Vertical input axes when m_manual is set.
 */
using UnityEngine;

public class RainEmiiter : MonoBehaviour {
	
	/// <summary>
	/// Rates are in degrees per second. The x speed turns about the up axis and the y speed about
	/// the right axis. With these defaults only a 1-degree-per-second turn about up happens, and in
	/// manual mode Vertical input has no effect.
	/// </summary>
	private float m_xSpeed = 1f;
	private float m_ySpeed = 0f;
	private float m_zSpeed = 0f;
	
	private bool m_manual = false;
	
	// Update is called once per frame
	void Update () {
		
		
		
		if (!m_manual) {
			transform.RotateAround(transform.position, Vector3.right, m_ySpeed * Time.deltaTime);
			transform.RotateAround(transform.position, Vector3.up, m_xSpeed * Time.deltaTime);
			transform.RotateAround(transform.position, Vector3.forward, m_zSpeed * Time.deltaTime);
		}else{
			if (Input.GetAxis("Horizontal") != 0)
			{
				transform.RotateAround(transform.position, Vector3.up, Input.GetAxis("Horizontal") * m_xSpeed * Time.deltaTime);
			}
			
			if (Input.GetAxis("Vertical") != 0)
			{
				transform.RotateAround(transform.position, Vector3.right, Input.GetAxis("Vertical") * m_ySpeed * Time.deltaTime);
			}
		}
	}
}
