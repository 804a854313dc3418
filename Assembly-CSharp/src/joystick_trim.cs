/*
 * Runs a stick-calibration screen. Each frame it reads four Rewired axes, applies per-axis scale,
 * inversion and trim, and shows the result as two on-screen stick circles and a tilted preview
 * quad. Scale and trim live in eight sliders that Update reads back every frame, so the sliders
 * hold the current values. OK saves them, with the inversion flags, to PlayerPrefs and loads scene
 * 0.
 */
using UnityEngine;
#pragma warning disable 0108

public class joystick_trim : MonoBehaviour {

	string lefthoriz, leftvert, righthoriz, rightvert;
	/// <summary>
	/// PlayerPrefs key prefixes: the bare name holds the 1-based axis number, and the
	/// _multiplicera, _trim and _invertera suffixes hold the scale, the trim and the 0/1 inversion
	/// flag.
	/// </summary>
	string[] joystick_spak_namn = new string[]{"lefthoriz", "leftvert", "righthoriz", "rightvert"};
	int lefthoriz_inverse, leftvert_inverse, righthoriz_inverse, rightvert_inverse;
	int lefthoriz_mul, leftvert_mul, righthoriz_mul, rightvert_mul;
	int lefthoriz_trim, leftvert_trim, righthoriz_trim, rightvert_trim;
	int axisnumber;
	float throttle, yaw, pitch, aileron;
	GameObject quad;
	Rewired.Player player;

	/// <summary>
	/// Pushes the saved scale (default 100) and trim (default 0) into the sliders. This is what
	/// makes them count, since Update reloads the fields from the sliders. Reset reuses it,
	/// restoring the last saved values but not the inversion flags.
	/// </summary>
	void initsliders()
	{
		lefthoriz_mul = PlayerPrefs.GetInt (joystick_spak_namn [0] + "_multiplicera", 100);
		leftvert_mul = PlayerPrefs.GetInt (joystick_spak_namn [1] + "_multiplicera", 100);
		righthoriz_mul = PlayerPrefs.GetInt (joystick_spak_namn [2] + "_multiplicera", 100);
		rightvert_mul = PlayerPrefs.GetInt (joystick_spak_namn [3] + "_multiplicera", 100);

		GameObject.Find ("lefthorizontalscale").GetComponent<UnityEngine.UI.Slider> ().value = lefthoriz_mul;
		GameObject.Find ("leftverticalscale").GetComponent<UnityEngine.UI.Slider> ().value = leftvert_mul;
		GameObject.Find ("righthorizontalscale").GetComponent<UnityEngine.UI.Slider> ().value = righthoriz_mul;
		GameObject.Find ("rightverticalscale").GetComponent<UnityEngine.UI.Slider> ().value = rightvert_mul;

		lefthoriz_trim = PlayerPrefs.GetInt (joystick_spak_namn [0] + "_trim", 0);
		leftvert_trim = PlayerPrefs.GetInt (joystick_spak_namn [1] + "_trim", 0);
		righthoriz_trim = PlayerPrefs.GetInt (joystick_spak_namn [2] + "_trim", 0);
		rightvert_trim = PlayerPrefs.GetInt (joystick_spak_namn [3] + "_trim", 0);

		GameObject.Find ("lefthorizontaltrim").GetComponent<UnityEngine.UI.Slider> ().value = lefthoriz_trim;
		GameObject.Find ("leftverticaltrim").GetComponent<UnityEngine.UI.Slider> ().value = leftvert_trim;
		GameObject.Find ("righthorizontaltrim").GetComponent<UnityEngine.UI.Slider> ().value = righthoriz_trim;
		GameObject.Find ("rightverticaltrim").GetComponent<UnityEngine.UI.Slider> ().value = rightvert_trim;
	}

	void Start () {

		// Saved axis n becomes the name axis(n-1). The defaults give axis3, axis0, axis1 and axis2
		// for left horizontal, left vertical, right horizontal and right vertical.
		axisnumber = PlayerPrefs.GetInt (joystick_spak_namn [0], 4);
		lefthoriz = "axis" + (axisnumber - 1).ToString ();

		axisnumber = PlayerPrefs.GetInt (joystick_spak_namn [1], 1);
		leftvert = "axis" + (axisnumber - 1).ToString ();

		axisnumber = PlayerPrefs.GetInt (joystick_spak_namn [2], 2);
		righthoriz = "axis" + (axisnumber - 1).ToString ();

		axisnumber = PlayerPrefs.GetInt (joystick_spak_namn [3], 3);
		rightvert = "axis" + (axisnumber - 1).ToString ();

		// Horizontal axes default to inverted.
		lefthoriz_inverse = PlayerPrefs.GetInt (joystick_spak_namn [0] + "_invertera", 1);
		leftvert_inverse = PlayerPrefs.GetInt (joystick_spak_namn [1] + "_invertera", 0);
		righthoriz_inverse = PlayerPrefs.GetInt (joystick_spak_namn [2] + "_invertera", 1);
		rightvert_inverse = PlayerPrefs.GetInt (joystick_spak_namn [3] + "_invertera", 0);

		initsliders();

		quad = GameObject.Find ("qav250");


		player = Rewired.ReInput.players.GetPlayer (0);


		// Zeroing every joystick's dead zones lets small rest offsets show, so they can be
		// trimmed.
		foreach (Rewired.Joystick joy in Rewired.ReInput.controllers.Joysticks)
		{
			foreach (Rewired.AxisCalibration c in joy.calibrationMap.Axes)
			{
				c.deadZone = 0f;
			}
		}
	}

	void Update () {

		// Scale 100 leaves the stick unchanged and 50 doubles it, so raw 0.5 gives 1.0. trim/100
		// is added after inversion, so trim 10 shifts the value by 0.1.
		throttle = player.GetAxisRaw (leftvert) / ((float)leftvert_mul/100);
		if (leftvert_inverse == 1)
			throttle = -throttle;
		throttle = throttle + ((float)leftvert_trim / 100);

		// Yaw is negated first, so with its default flag of 1 it keeps the raw sign.
		yaw = -player.GetAxisRaw (lefthoriz) / ((float)lefthoriz_mul/100);
		if (lefthoriz_inverse == 1)
			yaw = -yaw;
		yaw = yaw + ((float)lefthoriz_trim / 100);

		pitch = player.GetAxisRaw (rightvert) / ((float)rightvert_mul/100);
		if (rightvert_inverse == 1)
			pitch = -pitch;
		pitch = pitch + ((float)rightvert_trim / 100);

		aileron = player.GetAxisRaw (righthoriz) / ((float)righthoriz_mul/100);
		if (righthoriz_inverse == 1)
			aileron = -aileron;
		aileron = aileron + ((float)righthoriz_trim / 100);

		// Deflection 1 moves a circle 225 units from its centre at (-340, 40) or (340, 40);
		// aileron is mirrored.
		Vector3 left_circle_pos = new Vector3 (yaw * 225 -340, throttle * 225 + 40, 0);
		Vector3 right_circle_pos = new Vector3 (-aileron * 225 + 340, pitch * 225 + 40, 0);

		GameObject.Find ("leftcircle").GetComponent<UnityEngine.UI.Image> ().transform.localPosition = left_circle_pos;
		GameObject.Find ("rightcircle").GetComponent<UnityEngine.UI.Image> ().transform.localPosition = right_circle_pos;

		// Sliders are read after the axes are computed, so a slider change shows from the next
		// frame.
		lefthoriz_mul = (int)GameObject.Find ("lefthorizontalscale").GetComponent<UnityEngine.UI.Slider> ().value;
		leftvert_mul = (int)GameObject.Find ("leftverticalscale").GetComponent<UnityEngine.UI.Slider> ().value;
		righthoriz_mul = (int)GameObject.Find ("righthorizontalscale").GetComponent<UnityEngine.UI.Slider> ().value;
		rightvert_mul = (int)GameObject.Find ("rightverticalscale").GetComponent<UnityEngine.UI.Slider> ().value;

		lefthoriz_trim = (int)GameObject.Find ("lefthorizontaltrim").GetComponent<UnityEngine.UI.Slider> ().value;
		leftvert_trim = (int)GameObject.Find ("leftverticaltrim").GetComponent<UnityEngine.UI.Slider> ().value;
		righthoriz_trim = (int)GameObject.Find ("righthorizontaltrim").GetComponent<UnityEngine.UI.Slider> ().value;
		rightvert_trim = (int)GameObject.Find ("rightverticaltrim").GetComponent<UnityEngine.UI.Slider> ().value;

		// The preview quad turns 90 degrees per unit of pitch, yaw and aileron and rises by the
		// throttle value.
		quad.transform.rotation = Quaternion.Euler (pitch * 90, yaw * 90, aileron * 90);
		quad.transform.position = new Vector3 (497, 334.3f + throttle, -358f);
	}

	public void ClickButton(string buttonID)
	{
		if (buttonID == "OK") {
			// Axis numbers are not written here.
			PlayerPrefs.SetInt (joystick_spak_namn [0] + "_multiplicera", lefthoriz_mul);
			PlayerPrefs.SetInt (joystick_spak_namn [1] + "_multiplicera", leftvert_mul);
			PlayerPrefs.SetInt (joystick_spak_namn [2] + "_multiplicera", righthoriz_mul);
			PlayerPrefs.SetInt (joystick_spak_namn [3] + "_multiplicera", rightvert_mul);
			
			PlayerPrefs.SetInt (joystick_spak_namn [0] + "_trim", lefthoriz_trim);
			PlayerPrefs.SetInt (joystick_spak_namn [1] + "_trim", leftvert_trim);
			PlayerPrefs.SetInt (joystick_spak_namn [2] + "_trim", righthoriz_trim);
			PlayerPrefs.SetInt (joystick_spak_namn [3] + "_trim", rightvert_trim);
			
			PlayerPrefs.SetInt (joystick_spak_namn [0] + "_invertera", lefthoriz_inverse);
			PlayerPrefs.SetInt (joystick_spak_namn [1] + "_invertera", leftvert_inverse);
			PlayerPrefs.SetInt (joystick_spak_namn [2] + "_invertera", righthoriz_inverse);
			PlayerPrefs.SetInt (joystick_spak_namn [3] + "_invertera", rightvert_inverse);
			
			PlayerPrefs.Save();
			
			UnityEngine.SceneManagement.SceneManager.LoadScene(0);
		}

		if (buttonID == "reset") {
			initsliders();
		}

		// Flipping the flag and negating the trim negates the whole output but keeps its zero at
		// the same stick position: raw -0.1 with trim 10 gives 0 before and after. The slider must
		// be set too, or Update would read the old trim back.
		if (buttonID == "lefthoriz_inverse") {
			lefthoriz_inverse = 1 - lefthoriz_inverse;
			lefthoriz_trim = -lefthoriz_trim;
			GameObject.Find ("lefthorizontaltrim").GetComponent<UnityEngine.UI.Slider> ().value = lefthoriz_trim;
		}
		if (buttonID == "leftvert_inverse") {
			leftvert_inverse = 1 - leftvert_inverse;
			leftvert_trim = -leftvert_trim;
			GameObject.Find ("leftverticaltrim").GetComponent<UnityEngine.UI.Slider> ().value = leftvert_trim;
		}
		if (buttonID == "righthoriz_inverse") {
			righthoriz_inverse = 1 - righthoriz_inverse;
			righthoriz_trim = -righthoriz_trim;
			GameObject.Find ("righthorizontaltrim").GetComponent<UnityEngine.UI.Slider> ().value = righthoriz_trim;
		}
		if (buttonID == "rightvert_inverse") {
			rightvert_inverse = 1 - rightvert_inverse;
			rightvert_trim = -rightvert_trim;
			GameObject.Find ("rightverticaltrim").GetComponent<UnityEngine.UI.Slider> ().value = rightvert_trim;
		}
	}
}
