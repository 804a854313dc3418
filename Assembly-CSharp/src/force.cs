/*
 * Pushes the rigidbody each physics step by the horizontal and vertical input axes, scaled by
 * speed.
 */
using UnityEngine;

public class force : MonoBehaviour {
	
	public float speed;

	void FixedUpdate () 
	{
		float moveHorizontal = Input.GetAxis ("Horizontal");
		float moveVertical = Input.GetAxis ("Vertical");

		Vector3 movement = new Vector3 (moveHorizontal, 0.0f, moveVertical);
		GetComponent<Rigidbody>().AddForce (movement * speed * Time.deltaTime);
	}
}
