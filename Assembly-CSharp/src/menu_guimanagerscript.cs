/*
 * Main menu of a Unity scene: Start reads saved settings from PlayerPrefs, rewrites fixed flight
 * values in the demo and brings every button's label and look up to date through the update_
 * helpers. ClickButton is the single handler for all menu buttons and branches on the button ID
 * string; setvolume serves the volume slider. Each toggle reads its PlayerPrefs value, advances
 * it, writes it back and then calls the matching update_ helper, so the label follows the saved
 * value rather than a field. Map buttons swap in the loading sprite and load a scene by build
 * index; in the demo only the desert map loads. Objects are looked up by name with
 * GameObject.Find, so renaming scene objects breaks these calls.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Main menu: map buttons, input type, throttle zero, dead zone, touch mode, quality, volume and
/// help, all kept in PlayerPrefs.
/// </summary>
public class menu_guimanagerscript : MonoBehaviour {
	public Sprite loadingbild;
	public Sprite logoimage;
	public Sprite helpscreenimage;
	public Sprite button_island_fullversiononly;
	public Sprite button_meadow_fullversiononly;
	public Sprite button_playground_fullversiononly;
	public Sprite button_carpark_fullversiononly;
	public Sprite button_twotowers_fullversiononly;
	public Sprite button_generator_fullversiononly;
	/// <summary>
	/// Set in the Inspector; when true, Start writes fixed flight values and swaps the locked map
	/// sprites, and ClickButton ignores the locked maps and the settings button.
	/// </summary>
	public bool demoversion;

	/// <summary>
	/// Quality level 0..5; the number is appended to "button_quality", so it must match one of the
	/// six button objects or the lookup in update_qualitybuttons finds nothing.
	/// </summary>
	private int kvalitet;
	private int demonumrun;
	private int keyb_input;
	private int throttle_zero;
	private int mode_touch;
	/// <summary>
	/// Starts false, so the first help click shows the help image and the second brings the logo
	/// back.
	/// </summary>
	private bool helpscreen;
	private int deadzone_setting;
	int counter;

	void update_inputbutton() {
		keyb_input = PlayerPrefs.GetInt("keyboardinput",0);
		// Controller-only buttons are hidden with alpha 0 but stay clickable; ClickButton checks
		// keyboardinput itself.
		if (keyb_input == 0) {
			GameObject.Find("button_inputselect").transform.Find("Text").GetComponent<Text>().text = "Input:\r\nUSB Controller";
			GameObject.Find("button_setup").GetComponent<CanvasGroup>().alpha = 1f;
			GameObject.Find("button_throttlezeroselect").GetComponent<CanvasGroup>().alpha = 1f;
			GameObject.Find("button_deadzone").GetComponent<CanvasGroup>().alpha = 1f;
			GameObject.Find("button_mode_touch").GetComponent<CanvasGroup>().alpha = 0f;
		}
		if (keyb_input == 1) {
			GameObject.Find("button_inputselect").transform.Find("Text").GetComponent<Text>().text = "Input:\r\nTouchscreen controls";
			GameObject.Find("button_setup").GetComponent<CanvasGroup>().alpha = 0f;
			GameObject.Find("button_throttlezeroselect").GetComponent<CanvasGroup>().alpha = 0f;
			GameObject.Find("button_deadzone").GetComponent<CanvasGroup>().alpha = 0f;
			GameObject.Find("button_mode_touch").GetComponent<CanvasGroup>().alpha = 1f;
		}
		if (keyb_input == 2) {
			GameObject.Find("button_inputselect").transform.Find("Text").GetComponent<Text>().text = "Input: Keyboard\r\n(Not recommended)";
			GameObject.Find("button_setup").GetComponent<CanvasGroup>().alpha = 0f;
			GameObject.Find("button_throttlezeroselect").GetComponent<CanvasGroup>().alpha = 0f;
			GameObject.Find("button_deadzone").GetComponent<CanvasGroup>().alpha = 0f;
			GameObject.Find("button_mode_touch").GetComponent<CanvasGroup>().alpha = 0f;
		}


	}

	/// <summary>
	/// Defaults to mode 2 when nothing is saved; the label shows the stored number as it is, with
	/// no range check.
	/// </summary>
	void update_mode_touch_button() {
		mode_touch = PlayerPrefs.GetInt ("mode_touch", 2);
		GameObject.Find ("button_mode_touch").transform.Find("Text").GetComponent<Text>().text = "Touch\r\nMode " + mode_touch.ToString ();
	}

	void update_throttlezerobutton() {
		// Defaults to 1, zero at bottom; any stored value other than 1 shows the center label and
		// colour.
		throttle_zero = PlayerPrefs.GetInt("throttlezero",1);
		if (throttle_zero == 1) {
			GameObject.Find("button_throttlezeroselect").transform.Find("Text").GetComponent<Text>().text = "Throttle\r\nzero at\r\nbottom";
			GameObject.Find("button_throttlezeroselect").GetComponent<Image>().color = new Color(0.21f, 0.3f, 0.386f, 1f);
		} else {
			GameObject.Find("button_throttlezeroselect").transform.Find("Text").GetComponent<Text>().text = "Throttle\r\nzero at\r\ncenter";
			GameObject.Find("button_throttlezeroselect").GetComponent<Image>().color = new Color(0.4f, 0.1f, 0f, 1f);
		}

	}

	void update_deadzonebutton() {
		// Read into a local each time; a stored value outside 0..3 matches no branch and leaves
		// the label and colour as they were.
		int deadzone = PlayerPrefs.GetInt("deadzone",0);
		if (deadzone == 0) {
			GameObject.Find("button_deadzone").transform.FindChild("Text").GetComponent<Text>().text = "Dead\r\nzone\r\nis off";
			GameObject.Find("button_deadzone").GetComponent<Image>().color = new Color(0.21f, 0.3f, 0.386f, 1f);
		} 
		if (deadzone == 1) {
			GameObject.Find("button_deadzone").transform.FindChild("Text").GetComponent<Text>().text = "Dead\r\nzone\r\nlarge";
			GameObject.Find("button_deadzone").GetComponent<Image>().color = new Color(0.4f, 0.1f, 0f, 1f);
		}
		if (deadzone == 2) {
			GameObject.Find("button_deadzone").transform.FindChild("Text").GetComponent<Text>().text = "Dead\r\nzone\r\nmedium";
			GameObject.Find("button_deadzone").GetComponent<Image>().color = new Color(0.31f, 0.24f, 0.2f, 1f);
		}
		if (deadzone == 3) {
			GameObject.Find("button_deadzone").transform.FindChild("Text").GetComponent<Text>().text = "Dead\r\nzone\r\nsmall";
			GameObject.Find("button_deadzone").GetComponent<Image>().color = new Color(0.25f, 0.3f, 0.3f, 1f);
		}

	}

	void update_qualitybuttons() {
		// All six are dimmed first, then the chosen one is raised to full alpha, so exactly one
		// stands out without tracking the previous choice.
		GameObject.Find("button_quality0").GetComponent<CanvasGroup>().alpha = 0.4f;
		GameObject.Find("button_quality1").GetComponent<CanvasGroup>().alpha = 0.4f;
		GameObject.Find("button_quality2").GetComponent<CanvasGroup>().alpha = 0.4f;
		GameObject.Find("button_quality3").GetComponent<CanvasGroup>().alpha = 0.4f;
		GameObject.Find("button_quality4").GetComponent<CanvasGroup>().alpha = 0.4f;
		GameObject.Find("button_quality5").GetComponent<CanvasGroup>().alpha = 0.4f;
		GameObject.Find("button_quality"+kvalitet.ToString()).GetComponent<CanvasGroup>().alpha = 1f;
		// The true argument applies the expensive changes of the level at once, and the level is
		// saved on every call.
		QualitySettings.SetQualityLevel(kvalitet, true);
		PlayerPrefs.SetInt("quality",kvalitet);
	}

	void updateresolutionbutton() {
		int resol = PlayerPrefs.GetInt("resolution",0);
		// Counter is never raised here, so with it below 101 only the placeholder text is set and
		// the resolution does not change.
		if (counter<101) {
			if (resol == 0) {GameObject.Find("button_resolution").transform.Find("Text").GetComponent<Text>().text = "stay like this...";}
			if (resol == 1) {GameObject.Find("button_resolution").transform.Find("Text").GetComponent<Text>().text = "...go low...";}
		}
		// A counter of exactly 101 matches neither branch, so nothing is set.
		if (counter>101) {
			// Defaults to 1280x800 when no size has been saved.
			int resx = PlayerPrefs.GetInt("resolutionx",1280);
			int resy = PlayerPrefs.GetInt("resolutiony",800);
			if (resol == 0) {
				Screen.SetResolution(resx,resy,true);
				GameObject.Find("button_resolution").transform.Find("Text").GetComponent<Text>().text = "High ("+resx.ToString()+"x"+resy.ToString()+")";
			}
			if (resol == 1) {
				// Low mode halves both sides; for example 1280x800 becomes 640x400.
				Screen.SetResolution(resx/2,resy/2,true);
				GameObject.Find("button_resolution").transform.Find("Text").GetComponent<Text>().text = "Low ("+(resx/2).ToString()+"x"+(resy/2).ToString()+")";
			}
		}
	}

	void Start () {
		// Cursor is made visible here so the menu can be used with a mouse after a scene that
		// hides it.
		Cursor.visible = true;

		GUImanager.canvasalpha = 1f;
		// The resolution controls are switched off at start.
		GameObject.Find("button_resolution").SetActive(false);
		GameObject.Find("resolutiontext").SetActive(false);

		// The demo writes fixed flight settings every time the menu opens, so any changed values
		// are reset.
		if (demoversion) {
			PlayerPrefs.SetInt("throttlerate",5000);			
			PlayerPrefs.SetInt("yawrate",1000);
			PlayerPrefs.SetInt("cyclicrate",1790);
			PlayerPrefs.SetInt("selflevelingmaxangle",35);
			PlayerPrefs.SetInt("cameraangle",33600);
			PlayerPrefs.SetInt("cameraFOV",6000);			
			PlayerPrefs.SetInt("mass",80);
			PlayerPrefs.SetInt("drag",80);
			PlayerPrefs.SetInt("angulardrag",2310);
			PlayerPrefs.SetInt("gravity",3000);
			PlayerPrefs.SetInt("expo_ny",50);
			PlayerPrefs.SetInt("superexpo",50);
			PlayerPrefs.SetInt("videostatic",0);
			PlayerPrefs.SetInt("motionblur",0);
			PlayerPrefs.SetInt("autozoom",1);
			PlayerPrefs.SetInt("collision",0);
			PlayerPrefs.SetInt("groundsound",0);
			PlayerPrefs.SetInt("sbs",0);
			// The flag is written as 1 or 0 on every start, so the saved value follows the
			// Inspector setting.
			PlayerPrefs.SetInt("demoversion",1);
		} else {
			PlayerPrefs.SetInt("demoversion",0);
		}

		if (demoversion) {
			GameObject.Find("button_island").GetComponent<UnityEngine.UI.Image>().sprite = button_island_fullversiononly;
			GameObject.Find("button_meadow").GetComponent<UnityEngine.UI.Image>().sprite = button_meadow_fullversiononly;
			GameObject.Find("button_playground").GetComponent<UnityEngine.UI.Image>().sprite = button_playground_fullversiononly;
			GameObject.Find("button_carpark").GetComponent<UnityEngine.UI.Image>().sprite = button_carpark_fullversiononly;
			GameObject.Find("button_twotowers").GetComponent<UnityEngine.UI.Image>().sprite = button_twotowers_fullversiononly;
			GameObject.Find("button_generator").GetComponent<UnityEngine.UI.Image>().sprite = button_generator_fullversiononly;
			GameObject.Find("button_settings").transform.Find("Text").GetComponent<Text>().text = "Custom settings\r\nFull version only";
			GameObject.Find("button_settings").GetComponent<CanvasGroup>().alpha = 0.3f;
		}

		// Read at start so the full-version check below uses the count saved by earlier desert
		// runs.
		demonumrun = PlayerPrefs.GetInt ("demonumrun",0);
		bool visa_get_the_full_version = false;
		// The full-version button shows only in the demo after at least 15 runs, and then on about
		// 40 percent of visits.
		if (demoversion && demonumrun >= 15 && UnityEngine.Random.value >= 0.6) {visa_get_the_full_version = true;}

		// Deactivated rather than faded, so GameObject.Find cannot locate it afterwards and it
		// cannot be clicked.
		if (visa_get_the_full_version == false) {GameObject.Find("button_getthefullversion").SetActive(false);}
		// The race flag is cleared whenever the menu opens.
		PlayerPrefs.SetInt("race",0);
		
		// Time scale is set back to normal in case the last scene left it paused or slowed.
		Time.timeScale = 1f;
	
		// Volume is kept as 0..100 in PlayerPrefs and scaled to 0..1 here; default 50 gives 0.5.
		AudioListener.volume = (PlayerPrefs.GetInt("soundvolume",50)/100f);

		// Defaults to 5, the highest of the six buttons.
		kvalitet = PlayerPrefs.GetInt("quality",5);
		// Quality is applied and saved at start as well as on each click.
		update_qualitybuttons();
		update_inputbutton();
		update_throttlezerobutton();
		update_deadzonebutton();
		update_mode_touch_button();
		// The slider shows the same 0..100 value that was just applied to the listener.
		GameObject.Find("Slidervolume").GetComponent<Slider>().value = (float)PlayerPrefs.GetInt("soundvolume",50);
	}

	/// <summary>
	/// The slider value is cut to a whole number before saving; for example 73.6 is saved as 73 and
	/// the volume becomes 0.73.
	/// </summary>
	public void setvolume() {
		PlayerPrefs.SetInt("soundvolume",(int)(GameObject.Find("Slidervolume").GetComponent<Slider>().value));
		AudioListener.volume = (PlayerPrefs.GetInt("soundvolume",50)/100f);
	}
	

	void Update () {

	}

	/// <summary>
	/// Every case is a separate if, so one click runs only the branch whose ID matches; LoadScene
	/// does not end the method, and the later checks still run but do not match.
	/// </summary>
	public void ClickButton(string buttonID) {

		if (buttonID == "desert") {
			GameObject.Find("button_desert").GetComponent<UnityEngine.UI.Image>().sprite = loadingbild;
			// Only demo runs of the desert map are counted; that count gates the full-version
			// button.
			if (demoversion) {
				demonumrun = PlayerPrefs.GetInt("demonumrun",0); 
				demonumrun++;
				PlayerPrefs.SetInt("demonumrun",demonumrun); 
			}
			// Seconds since startup, truncated; for example 12.7 is stored as 12.
			PlayerPrefs.SetInt("time",(int)Time.time);

			// Scene numbers are build indices, so reordering scenes in the build settings changes
			// which map each button opens.
			SceneManager.LoadScene(6);
		}

		if (buttonID == "island") {
			// In the demo, locked maps ignore the click and keep the full-version-only sprite.
			if (!demoversion) {
				GameObject.Find("button_island").GetComponent<UnityEngine.UI.Image>().sprite = loadingbild;
				SceneManager.LoadScene(7);
			}
		}

		if (buttonID == "meadow") {
			if (!demoversion) {
				GameObject.Find("button_meadow").GetComponent<UnityEngine.UI.Image>().sprite = loadingbild;
				SceneManager.LoadScene(8);
			}
		}

		if (buttonID == "playground") {
			if (!demoversion) {
				GameObject.Find("button_playground").GetComponent<UnityEngine.UI.Image>().sprite = loadingbild;
				SceneManager.LoadScene(9);
			}
		}
		if (buttonID == "carpark") {
			if (!demoversion) {
				GameObject.Find("button_carpark").GetComponent<UnityEngine.UI.Image>().sprite = loadingbild;
				SceneManager.LoadScene(10);
			}
		}
		if (buttonID == "twotowers") {
			if (!demoversion) {
				GameObject.Find("button_twotowers").GetComponent<UnityEngine.UI.Image>().sprite = loadingbild;
				SceneManager.LoadScene(11);
			}
		}
		if (buttonID == "generator") {
			if (!demoversion) {
				GameObject.Find("button_generator").GetComponent<UnityEngine.UI.Image>().sprite = loadingbild;
				SceneManager.LoadScene(12);
			}
		}

		if (buttonID == "getthefullversion") {
			// Opens the store page in the system browser; the menu stays loaded.
			Application.OpenURL("http://store.example/full-version");
		}

		if (buttonID == "inputselect") {
			// Reads the saved value, not the field, so the cycle continues from what is stored
			// even if the field is stale.
			keyb_input = PlayerPrefs.GetInt("keyboardinput",0);
			// Input cycles 0 controller, 1 touchscreen, 2 keyboard, then back to 0.
			keyb_input++; if (keyb_input>2) {keyb_input = 0;}
			PlayerPrefs.SetInt("keyboardinput",keyb_input);
			update_inputbutton();
		}
		// Read after the input toggle above, so the checks below use the value just saved.
		int kbin = PlayerPrefs.GetInt("keyboardinput",0);
		// Controller-only buttons stay clickable at alpha 0, so this kbin check is what blocks
		// setup, throttle and dead zone in touch or keyboard mode.
		if (buttonID == "setup" && kbin ==0) {SceneManager.LoadScene(1);}
		if (buttonID == "throttlezeroselect" && kbin ==0) {
			throttle_zero = PlayerPrefs.GetInt("throttlezero",1);
			// Toggles between 1 and 0; any other stored value becomes 1.
			if (throttle_zero == 1) {throttle_zero = 0;} else {throttle_zero = 1;}
			PlayerPrefs.SetInt("throttlezero",throttle_zero);
			update_throttlezerobutton();
		}	
		if (buttonID == "deadzone" && kbin == 0) {
			deadzone_setting = PlayerPrefs.GetInt("deadzone",0);
			// Cycles 0 off, 1 large, 2 medium, 3 small; an out-of-range stored value resets to 0.
			deadzone_setting+=1;if (deadzone_setting>=4 || deadzone_setting<0) {deadzone_setting=0;}
			PlayerPrefs.SetInt("deadzone",deadzone_setting);
			update_deadzonebutton();
		}
		// Only reacts in touchscreen mode, where this button is the one shown at full alpha.
		if (buttonID == "mode_touch" && kbin == 1) {
			// A local with the same name as the field; the field is refreshed afterwards by
			// update_mode_touch_button.
			int mode_touch = PlayerPrefs.GetInt ("mode_touch", 2);
			// For example 4 becomes 1 and 2 becomes 3.
			mode_touch = mode_touch % 4 + 1; // <------Vald mode. kan gå från 1 till 4
			PlayerPrefs.SetInt ("mode_touch", mode_touch);
			update_mode_touch_button();
		}
		// Blocked in the demo, where Start also fades this button and relabels it.
		if (buttonID == "settings" && !demoversion) {
			SceneManager.LoadScene(2);
		}
	
		// Each ID sets its own level; update_qualitybuttons then highlights it, applies it and
		// saves it.
		if (buttonID == "quality_0" || buttonID == "quality_1" || buttonID == "quality_2" || buttonID == "quality_3" || buttonID == "quality_4" || buttonID == "quality_5") {
			if (buttonID == "quality_0") {kvalitet = 0;}
			if (buttonID == "quality_1") {kvalitet = 1;}
			if (buttonID == "quality_2") {kvalitet = 2;}
			if (buttonID == "quality_3") {kvalitet = 3;}
			if (buttonID == "quality_4") {kvalitet = 4;}
			if (buttonID == "quality_5") {kvalitet = 5;}
			update_qualitybuttons();			
		}
		if (buttonID == "help") {
			// Only the field flips; the state is not saved, so the menu opens on the logo each
			// time.
			helpscreen = !helpscreen;
			if (helpscreen == true) {GameObject.Find("Image").GetComponent<UnityEngine.UI.Image>().sprite = helpscreenimage;}
			if (helpscreen == false) {GameObject.Find("Image").GetComponent<UnityEngine.UI.Image>().sprite = logoimage;}
		}
	
		if (buttonID == "resolution") {
			int resol = PlayerPrefs.GetInt("resolution",0);
			// Cycles between 0 and 1; a stored value of 2 or more wraps to 0.
			resol+=1; if (resol>=2) {resol=0;}
			PlayerPrefs.SetInt("resolution",resol);
			// With counter below 101 this only changes the label text, not the screen size.
			updateresolutionbutton();
		}
	
		if (buttonID == "quit") {

			// Defaults to 0; only a saved 2 is changed, and 0 or 1 are left as they are.
			int stabilizer = PlayerPrefs.GetInt ("stabilizer", 0);
			// A stabilizer value of 2 is saved as 1 on quit, so it does not carry over as 2.
			if (stabilizer == 2) {
				PlayerPrefs.SetInt ("stabilizer", 1);
			}

			// Application.Quit has no effect in the editor, so the saved stabilizer change is the
			// only visible result there.
			Application.Quit();
		}
	}
}
