/*
 * Each frame, points the camera at target, or spins it by the gyroscope rate when the saved gyro
 * flag is 1. It copies the camera's field of view onto two side cameras, which Start finds by name
 * before the first Update.
 */
using UnityEngine;

public class camera_lookat : MonoBehaviour {
	
	public Transform target;
	int gyroenabled;
	Camera sbsgroundcam_left;
	Camera sbsgroundcam_right;

	void Update () {

		if (gyroenabled == 1) {
			transform.Rotate(-Input.gyro.rotationRateUnbiased.x, -Input.gyro.rotationRateUnbiased.y, Input.gyro.rotationRateUnbiased.z);
		}
		else
		{
			transform.LookAt(target);
			if (PlayerPrefs.GetInt("autozoom", 1) == 1) {
				float dis = Vector3.Distance(transform.position, target.transform.position);
				
				if (dis <= 90 && dis >= 1) {
					// The view narrows linearly with distance: 20 units gives 50 degrees and 90
					// gives 15. Outside 1 to 90 the last field of view is kept.
					GetComponent<Camera>().fieldOfView = 60 - (dis / 2);
					sbsgroundcam_left.fieldOfView = 60 - (dis / 2);
					sbsgroundcam_right.fieldOfView = 60 - (dis / 2);
				}
			}
			else
			{
				GetComponent<Camera>().fieldOfView = 40;
				sbsgroundcam_left.fieldOfView = 40;
				sbsgroundcam_right.fieldOfView = 40;
			}
		}
	}

	void Start () {
		sbsgroundcam_left = GameObject.Find("sbsgroundcam_left").GetComponent<Camera>();
		sbsgroundcam_right = GameObject.Find("sbsgroundcam_right").GetComponent<Camera>();

		gyroenabled = PlayerPrefs.GetInt("gyro", 0);

		if (gyroenabled == 1) {
			Input.gyro.enabled = true;
		}
	}
}
