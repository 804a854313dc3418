/*
 * Runs the settings screen, where sliders and toggle buttons edit values stored in PlayerPrefs.
 * Start loads the stored integers into the sliders, sets up two preview rigidbodies, fills in the
 * toggle labels and draws the expo curve. ClickButton then saves, resets, loads presets, handles
 * the two user slots and flips toggles. Preset and load actions reload the scene so that Start
 * runs again with the new values. Each FixedUpdate reads the sliders again, applies them to the
 * two spinning preview quads, redraws the curve only when expo changes, and rewrites every slider
 * label.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class settingsscript : MonoBehaviour
{
	/// <summary>
	/// Preview bodies, looked up by name in Start. FixedUpdate spins quad_yaw about its local up
	/// axis and quad_cyclic about its local forward axis, using the live slider values.
	/// </summary>
	GameObject quad_yaw;
	GameObject quad_cyclic;
	float throttlerate;
	float yawrate;
	float cyclicrate;
	float selflevelingmaxangle;
	float cameraangle;
	float camerafov;
	float mass;
	float drag;
	float angulardrag;
	float gravity;

	/// <summary>
	/// Picks the multiplier FixedUpdate uses for deltatid: 1 gives 60, 2 gives 120, and any other
	/// value leaves deltatid unchanged. Start sets it to 1 before the first FixedUpdate.
	/// </summary>
	int tidsskala = 2;
	float deltatid;

	Texture2D grund_expotextur;
	Texture2D expotextur;

	/// <summary>
	/// Expo and superexpo as fractions from 0 to 1, equal to the slider value divided by 100.
	/// FixedUpdate compares them with the last_ pair so that rita_expo_graf runs only when one of
	/// them changes.
	/// </summary>
	float current_expo_ny=0.5f;
	float current_superexpo=0.5f;

	float last_expo_ny=0.4f;
	float last_superexpo=0.4f;

	/// <summary>
	/// Draws the stick response curve for current_expo_ny and current_superexpo onto the texture of
	/// the "expograf" object. It first restores that texture from the "expograf_grund" background,
	/// then plots 510 samples.
	/// </summary>
	void rita_expo_graf()
	{
		grund_expotextur = GameObject.Find ("expograf_grund").GetComponent<Renderer> ().material.mainTexture as Texture2D;
		expotextur = GameObject.Find ("expograf").GetComponent<Renderer> ().material.mainTexture as Texture2D;
		// Copying the background over the graph first wipes out the curve drawn on the previous
		// call. Without it, old curves would pile up each time expo changes.
		Graphics.CopyTexture (grund_expotextur, expotextur);

		//curve(i) = (power(i,super_expo)*mix/100+i*(100-mix)/100)/100*(100-abs(i)*curve_super)
		for (int i = 0; i < 510; i++) {
			// Two samples fall on each texture column: i = 256 goes to x = 128, and i = 509 goes
			// to x = 254.
			int texturindex_x = (int)((float)i*(512f/1024f));
			float expo_input = (float)i / 512f;
			// Blends a cubic with a straight line, weighted by expo. With expo 0.5 and input 0.5:
			// 0.125*0.5 + 0.5*0.5 = 0.3125.
			float skala=expo_input * expo_input * expo_input * current_expo_ny + expo_input * (1f - current_expo_ny);
			// Superexpo scales the value by (1-s) and divides by (1-|input|*s), which flattens the
			// middle and steepens the end. The loop stops at i = 509, so input stays below 1, and
			// the divisor stays above zero for any s up to 1. With s = 0.5 and the value above:
			// 0.3125*0.5/0.75 ≈ 0.208.
			float superexpo_del = skala*(1f-current_superexpo)/(1f-Mathf.Abs(expo_input)*current_superexpo);//curve(i) = (power(i,super_expo)*mix/100+i*(100-mix)/100)/100*(100-abs(i)*curve_super)

			// Maps the 0..1 result onto 255 rows: 0.208 gives y = 53, and at i = 509 (≈0.983) it
			// gives y = 250.
			int texturindex_y = (int)(superexpo_del * 255f);
			Color pixelvarde = new Color (0.3f, 0.4f, 0.5f, 1f);
			// Each sample is painted as a 2x2 block so the curve is thicker than one pixel.
			expotextur.SetPixel (texturindex_x, texturindex_y, pixelvarde);
			expotextur.SetPixel (texturindex_x+1, texturindex_y, pixelvarde);
			expotextur.SetPixel (texturindex_x, texturindex_y+1, pixelvarde);
			expotextur.SetPixel (texturindex_x+1, texturindex_y+1, pixelvarde);
		}
		// SetPixel changes only the CPU copy of the texture. Apply uploads it so the redrawn curve
		// shows up.
		expotextur.Apply ();
	}

	/// <summary>
	/// Sets the button label from the stored "motionblur" key. A missing key counts as 1, meaning
	/// on, which matches the default used by the toggle in ClickButton.
	/// </summary>
	private void update_motionblurbutton()
	{
		int motionblur = PlayerPrefs.GetInt("motionblur", 1);
		if (motionblur == 1) {
			GameObject.Find ("button_motionblur").transform.Find ("Text").GetComponent<Text> ().text = "Motion blur is on";
		} else {
			GameObject.Find ("button_motionblur").transform.Find ("Text").GetComponent<Text> ().text = "Motion blur is off";
		}
	}

	/// <summary>
	/// Same pattern for "autozoom", also defaulting to on.
	/// </summary>
	private void update_autozoombutton()
	{
		int autozoom = PlayerPrefs.GetInt("autozoom", 1);
		if (autozoom == 1) {
			GameObject.Find ("button_autozoom").transform.Find ("Text").GetComponent<Text> ().text = "LOS autozoom is on";
		} else {
			GameObject.Find ("button_autozoom").transform.Find ("Text").GetComponent<Text> ().text = "LOS autozoom is off";
		}
	}

	/// <summary>
	/// A stored 1 is labelled as accurate collision detection, and any other value as fast.
	/// </summary>
	private void update_collisionbutton()
	{
		int collision = PlayerPrefs.GetInt("collision", 1);
		if (collision == 1) {
			GameObject.Find ("button_collision").transform.Find ("Text").GetComponent<Text> ().text = "Accurate collision det.";
		} else {
			GameObject.Find ("button_collision").transform.Find ("Text").GetComponent<Text> ().text = "Fast collision detection";
		}
	}

	/// <summary>
	/// This key defaults to 0. The off state is labelled as cockpit sound rather than as "off".
	/// </summary>
	private void update_groundsoundbutton()
	{
		int groundsound = PlayerPrefs.GetInt("groundsound", 0);
		if (groundsound == 1) {
			GameObject.Find ("button_groundsound").transform.Find ("Text").GetComponent<Text> ().text = "FPV ground sound is on";
		} else {
			GameObject.Find ("button_groundsound").transform.Find ("Text").GetComponent<Text> ().text = "FPV cockpit sound is on";
		}
	}

	/// <summary>
	/// Besides the label, CanvasGroup alpha shows or hides the gyro, stereo and stretched buttons.
	/// Alpha changes only visibility, so ClickButton separately ignores those three ids while sbs
	/// is not 1.
	/// </summary>
	private void update_sbsbutton()
	{
		int sbs = PlayerPrefs.GetInt ("sbs", 0);
		if (sbs == 1) {
			GameObject.Find ("button_sbs").transform.Find ("Text").GetComponent<Text> ().text = "Side-by-side view is on";
			GameObject.Find ("button_stereo").GetComponent<CanvasGroup> ().alpha = 1f;
			GameObject.Find ("button_gyro").GetComponent<CanvasGroup> ().alpha = 1f;
			GameObject.Find ("button_sbs_stretched").GetComponent<CanvasGroup> ().alpha = 1f;
			GameObject.Find ("button_sbs_stretched").GetComponent<CanvasGroup> ().alpha = 1f;
		} else {
			GameObject.Find ("button_sbs").transform.Find ("Text").GetComponent<Text> ().text = "Side-by-side view is off";
			GameObject.Find ("button_stereo").GetComponent<CanvasGroup> ().alpha = 0f;
			GameObject.Find ("button_gyro").GetComponent<CanvasGroup> ().alpha = 0f;
			GameObject.Find ("button_sbs_stretched").GetComponent<CanvasGroup> ().alpha = 0f;
		}
	}

	/// <summary>
	/// Label for the "gyro" key. The default of 0 means headtracking is off.
	/// </summary>
	private void update_gyrobutton()
	{
		int gyro = PlayerPrefs.GetInt ("gyro", 0);
		if (gyro == 1) {
			GameObject.Find ("button_gyro").transform.Find ("Text").GetComponent<Text> ().text = "LOS gyro headtracking on";
		} else {
			GameObject.Find ("button_gyro").transform.Find ("Text").GetComponent<Text> ().text = "LOS headtracking off";
		}
	}

	/// <summary>
	/// Label for the "stereo" key. The default of 1 means stereo is on.
	/// </summary>
	private void update_stereobutton()
	{
		int stereo = PlayerPrefs.GetInt ("stereo", 1);
		if (stereo == 1) {
			GameObject.Find ("button_stereo").transform.Find ("Text").GetComponent<Text> ().text = "Stereoscopic SBS FPV on";
		} else {
			GameObject.Find ("button_stereo").transform.Find ("Text").GetComponent<Text> ().text = "Stereoscopic SBS FPV off";
		}
	}

	/// <summary>
	/// Label for the "sbs_stretched" key. The default of 0 means off.
	/// </summary>
	private void update_sbs_stretchedbutton()
	{
		int sbs_stretched = PlayerPrefs.GetInt("sbs_stretched", 0);
		if (sbs_stretched == 1) {
			GameObject.Find ("button_sbs_stretched").transform.Find ("Text").GetComponent<Text> ().text = "Stretched SBS on";
		} else {
			GameObject.Find ("button_sbs_stretched").transform.Find ("Text").GetComponent<Text> ().text = "Stretched SBS off";
		}
	}

	/// <summary>
	/// The order matters here. Sliders are filled before the expo fractions are read from them, the
	/// quads are found before their rigidbodies are configured, and the curve is drawn last, once
	/// the current expo values are set.
	/// </summary>
	void Start()
	{
		//hämta värden från playerprefs
		GameObject.Find("Sliderthrottle").GetComponent<Slider>().value=(float)PlayerPrefs.GetInt("throttlerate",5000);
		GameObject.Find("Slideryaw").GetComponent<Slider>().value=(float)PlayerPrefs.GetInt("yawrate",1355);
		GameObject.Find("Slidercyclic").GetComponent<Slider>().value=(float)PlayerPrefs.GetInt("cyclicrate",1679);
		GameObject.Find("Sliderselflevelingmaxangle").GetComponent<Slider>().value=(float)PlayerPrefs.GetInt("selflevelingmaxangle",45);
		GameObject.Find("Slidercameraangle").GetComponent<Slider>().value=(float)PlayerPrefs.GetInt("cameraangle",33000);
		GameObject.Find("SlidercameraFOV").GetComponent<Slider>().value=(float)PlayerPrefs.GetInt("cameraFOV",7000);
		GameObject.Find("Slidermass").GetComponent<Slider>().value=(float)PlayerPrefs.GetInt("mass",50);
		GameObject.Find("Sliderdrag").GetComponent<Slider>().value=(float)PlayerPrefs.GetInt("drag",80);
		GameObject.Find("Sliderangulardrag").GetComponent<Slider>().value=(float)PlayerPrefs.GetInt("angulardrag",2310);
		GameObject.Find("Slidergravity").GetComponent<Slider>().value=(float)PlayerPrefs.GetInt("gravity",4000);
		GameObject.Find ("Sliderexpo").GetComponent<Slider> ().value=(float)PlayerPrefs.GetInt("expo_ny",50);
		GameObject.Find ("Slidersuperexpo").GetComponent<Slider> ().value=(float)PlayerPrefs.GetInt("superexpo",50);
		// Reads back from the sliders rather than from PlayerPrefs, so any clamping the slider
		// applies to the stored value is already included.
		current_expo_ny=GameObject.Find ("Sliderexpo").GetComponent<Slider> ().value/100f;
		current_superexpo=GameObject.Find ("Slidersuperexpo").GetComponent<Slider> ().value/100f;

		//byt från gyro/cardboard om det inte är en LOS FPV-aktivering
		if (GameObject.Find ("Text_cardboard")) {
			GameObject.Find ("Text_cardboard").GetComponent<Text> ().text = "VR Settings:";
		}

		//hämta quad instanser
		quad_yaw=GameObject.Find("qav250_yaw");
		quad_cyclic=GameObject.Find("qav250_cyclic");

		//sätt tidsskala
		Time.timeScale = 1;
		Time.fixedDeltaTime = 0.02f;
		tidsskala = 1;

		//continuous dynamic collision detection
		quad_yaw.GetComponent<Rigidbody>().collisionDetectionMode=CollisionDetectionMode.ContinuousDynamic;
		quad_cyclic.GetComponent<Rigidbody>().collisionDetectionMode=CollisionDetectionMode.ContinuousDynamic;
		//max angular velocity
		quad_yaw.GetComponent<Rigidbody>().maxAngularVelocity=55;
		quad_cyclic.GetComponent<Rigidbody>().maxAngularVelocity=55;

		//gravity
		Physics.gravity=new Vector3(0,0,0);//avaktiveras strax innan flygningen startar!

		// Each label is set from PlayerPrefs before the first frame. Toggles then refresh their
		// own label after every change.
		update_motionblurbutton ();
		update_autozoombutton ();
		update_collisionbutton ();
		update_groundsoundbutton ();
		update_sbsbutton ();
		update_gyrobutton ();
		update_stereobutton ();
		update_sbs_stretchedbutton ();
		rita_expo_graf ();
	}

	/// <summary>
	/// Called with a string id from the UI buttons. The checks are separate ifs, not else-ifs, but
	/// each compares against a different id, so at most one branch runs per call.
	/// </summary>
	public void ClickButton(string buttonID)
	{
		if (buttonID == "back")
		{
			//save prefs
			PlayerPrefs.SetInt("throttlerate",(int)GameObject.Find("Sliderthrottle").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("yawrate",(int)GameObject.Find("Slideryaw").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("cyclicrate",(int)GameObject.Find("Slidercyclic").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("selflevelingmaxangle",(int)GameObject.Find("Sliderselflevelingmaxangle").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("cameraangle",(int)GameObject.Find("Slidercameraangle").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("cameraFOV",(int)GameObject.Find("SlidercameraFOV").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("mass",(int)GameObject.Find("Slidermass").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("drag",(int)GameObject.Find("Sliderdrag").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("angulardrag",(int)GameObject.Find("Sliderangulardrag").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("gravity",(int)GameObject.Find("Slidergravity").GetComponent<Slider>().value);
			PlayerPrefs.SetInt ("expo_ny", (int)GameObject.Find ("Sliderexpo").GetComponent<Slider> ().value);
			PlayerPrefs.SetInt ("superexpo", (int)GameObject.Find ("Slidersuperexpo").GetComponent<Slider> ().value);
			// Flushes the stored values to disk before the scene switch.
			PlayerPrefs.Save();

			// Loads build index 0, leaving this screen.
			SceneManager.LoadScene(0);
		}
		if (buttonID =="resettodefault") {
			//reset prefs
			PlayerPrefs.SetInt("throttlerate",5000);
			PlayerPrefs.SetInt("yawrate",1442);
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

			SceneManager.LoadScene (SceneManager.GetActiveScene().buildIndex);
		}
		if (buttonID =="preset_snappy") {
			//reset prefs
			PlayerPrefs.SetInt("throttlerate",5000);
			PlayerPrefs.SetInt("yawrate",1355);
			PlayerPrefs.SetInt("cyclicrate",1679);
			PlayerPrefs.SetInt("selflevelingmaxangle",45);
			PlayerPrefs.SetInt("cameraangle",33000);
			PlayerPrefs.SetInt("cameraFOV",7000);
			PlayerPrefs.SetInt("mass",50);
			PlayerPrefs.SetInt("drag",80);
			PlayerPrefs.SetInt("angulardrag",2310);
			PlayerPrefs.SetInt("gravity",4000);
			PlayerPrefs.SetInt("expo_ny",50);
			PlayerPrefs.SetInt("superexpo",50);

			SceneManager.LoadScene (SceneManager.GetActiveScene().buildIndex);
		}
		if (buttonID =="preset_snappy2") {
			//reset prefs
			PlayerPrefs.SetInt("throttlerate",8000);
			PlayerPrefs.SetInt("yawrate",2790);
			PlayerPrefs.SetInt("cyclicrate",3460);
			PlayerPrefs.SetInt("selflevelingmaxangle",60);
			PlayerPrefs.SetInt("cameraangle",33000);
			PlayerPrefs.SetInt("cameraFOV",7000);
			PlayerPrefs.SetInt("mass",50);
			PlayerPrefs.SetInt("drag",60);
			PlayerPrefs.SetInt("angulardrag",2850);
			PlayerPrefs.SetInt("gravity",4000);
			PlayerPrefs.SetInt("expo_ny",50);
			PlayerPrefs.SetInt("superexpo",60);

			SceneManager.LoadScene (SceneManager.GetActiveScene().buildIndex);
		}
		if (buttonID =="preset_snappy3") {
			//reset prefs
			PlayerPrefs.SetInt("throttlerate",8000);
			PlayerPrefs.SetInt("yawrate",5220);
			PlayerPrefs.SetInt("cyclicrate",6475);
			PlayerPrefs.SetInt("selflevelingmaxangle",75);
			PlayerPrefs.SetInt("cameraangle",33000);
			PlayerPrefs.SetInt("cameraFOV",7000);
			PlayerPrefs.SetInt("mass",50);
			PlayerPrefs.SetInt("drag",50);
			PlayerPrefs.SetInt("angulardrag",3330);
			PlayerPrefs.SetInt("gravity",4000);
			PlayerPrefs.SetInt("expo_ny",50);
			PlayerPrefs.SetInt("superexpo",60);

			SceneManager.LoadScene (SceneManager.GetActiveScene().buildIndex);
		}
		if (buttonID =="user_a_load")
		{
			//reset prefs
			PlayerPrefs.SetInt("throttlerate",PlayerPrefs.GetInt("user_a_throttlerate",5000));
			PlayerPrefs.SetInt("yawrate",PlayerPrefs.GetInt("user_a_yawrate",1355));
			PlayerPrefs.SetInt("cyclicrate",PlayerPrefs.GetInt("user_a_cyclicrate",1679));
			PlayerPrefs.SetInt("selflevelingmaxangle",PlayerPrefs.GetInt("user_a_selflevelingmaxangle",45));
			PlayerPrefs.SetInt("cameraangle",PlayerPrefs.GetInt("user_a_cameraangle",33000));
			PlayerPrefs.SetInt("cameraFOV",PlayerPrefs.GetInt("user_a_cameraFOV",7000));
			PlayerPrefs.SetInt("mass",PlayerPrefs.GetInt("user_a_mass",50));
			PlayerPrefs.SetInt("drag",PlayerPrefs.GetInt("user_a_drag",80));
			PlayerPrefs.SetInt("angulardrag",PlayerPrefs.GetInt("user_a_angulardrag",2310));
			PlayerPrefs.SetInt("gravity",PlayerPrefs.GetInt("user_a_gravity",4000));
			PlayerPrefs.SetInt("expo_ny",PlayerPrefs.GetInt("user_a_expo_ny",50));
			PlayerPrefs.SetInt("superexpo",PlayerPrefs.GetInt("user_a_superexpo",50));

			SceneManager.LoadScene (SceneManager.GetActiveScene().buildIndex);
		}
		if (buttonID =="user_a_save")
		{
			//set prefs
			PlayerPrefs.SetInt("user_a_throttlerate",(int)GameObject.Find("Sliderthrottle").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_a_yawrate",(int)GameObject.Find("Slideryaw").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_a_cyclicrate",(int)GameObject.Find("Slidercyclic").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_a_selflevelingmaxangle",(int)GameObject.Find("Sliderselflevelingmaxangle").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_a_cameraangle",(int)GameObject.Find("Slidercameraangle").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_a_cameraFOV",(int)GameObject.Find("SlidercameraFOV").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_a_mass",(int)GameObject.Find("Slidermass").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_a_drag",(int)GameObject.Find("Sliderdrag").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_a_angulardrag",(int)GameObject.Find("Sliderangulardrag").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_a_gravity",(int)GameObject.Find("Slidergravity").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_a_expo_ny",(int)GameObject.Find("Sliderexpo").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_a_superexpo",(int)GameObject.Find("Slidersuperexpo").GetComponent<Slider>().value);
		}
		if (buttonID =="user_b_load")
		{
			//reset prefs
			PlayerPrefs.SetInt("throttlerate",PlayerPrefs.GetInt("user_b_throttlerate",5000));
			PlayerPrefs.SetInt("yawrate",PlayerPrefs.GetInt("user_b_yawrate",1355));
			PlayerPrefs.SetInt("cyclicrate",PlayerPrefs.GetInt("user_b_cyclicrate",1679));
			PlayerPrefs.SetInt("selflevelingmaxangle",PlayerPrefs.GetInt("user_b_selflevelingmaxangle",45));
			PlayerPrefs.SetInt("cameraangle",PlayerPrefs.GetInt("user_b_cameraangle",33000));
			PlayerPrefs.SetInt("cameraFOV",PlayerPrefs.GetInt("user_b_cameraFOV",7000));
			PlayerPrefs.SetInt("mass",PlayerPrefs.GetInt("user_b_mass",50));
			PlayerPrefs.SetInt("drag",PlayerPrefs.GetInt("user_b_drag",80));
			PlayerPrefs.SetInt("angulardrag",PlayerPrefs.GetInt("user_b_angulardrag",2310));
			PlayerPrefs.SetInt("gravity",PlayerPrefs.GetInt("user_b_gravity",4000));
			PlayerPrefs.SetInt("expo_ny",PlayerPrefs.GetInt("user_b_expo_ny",50));
			PlayerPrefs.SetInt("superexpo",PlayerPrefs.GetInt("user_b_superexpo",50));

			SceneManager.LoadScene (SceneManager.GetActiveScene().buildIndex);
		}
		if (buttonID =="user_b_save")
		{
			//set prefs
			PlayerPrefs.SetInt("user_b_throttlerate",(int)GameObject.Find("Sliderthrottle").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_b_yawrate",(int)GameObject.Find("Slideryaw").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_b_cyclicrate",(int)GameObject.Find("Slidercyclic").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_b_selflevelingmaxangle",(int)GameObject.Find("Sliderselflevelingmaxangle").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_b_cameraangle",(int)GameObject.Find("Slidercameraangle").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_b_cameraFOV",(int)GameObject.Find("SlidercameraFOV").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_b_mass",(int)GameObject.Find("Slidermass").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_b_drag",(int)GameObject.Find("Sliderdrag").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_b_angulardrag",(int)GameObject.Find("Sliderangulardrag").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_b_gravity",(int)GameObject.Find("Slidergravity").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_b_expo_ny",(int)GameObject.Find("Sliderexpo").GetComponent<Slider>().value);
			PlayerPrefs.SetInt("user_b_superexpo",(int)GameObject.Find("Slidersuperexpo").GetComponent<Slider>().value);
		}
		if (buttonID =="motionblur")
		{
			// Every toggle below follows this pattern: a stored 1 becomes 0, and any other value,
			// including a missing key read as its default, becomes 1. The label is then refreshed.
			int motionblur = PlayerPrefs.GetInt("motionblur", 1);
			if (motionblur == 1) {
				//sätt till av
				motionblur=0;
			} else {
				//sätt till på
				motionblur=1;
			}
			PlayerPrefs.SetInt("motionblur", motionblur);
			update_motionblurbutton ();
		}
		if (buttonID =="autozoom")
		{
			// The default here must match update_autozoombutton, or the first click would show the
			// wrong state.
			int autozoom = PlayerPrefs.GetInt("autozoom", 1);

			if (autozoom == 1) {
				//sätt till av
				autozoom=0;
			} else {
				//sätt till på
				autozoom=1;
			}
			PlayerPrefs.SetInt("autozoom", autozoom);
			update_autozoombutton ();
		}

		//collision detection method
		if (buttonID =="collision")
		{
			// Flips which collision detection mode is stored. This screen keeps its own preview
			// bodies on ContinuousDynamic regardless.
			int collision = PlayerPrefs.GetInt("collision", 1);

			if (collision == 1) {
				//sätt till av
				collision=0;
			} else {
				//sätt till på
				collision=1;
			}
			PlayerPrefs.SetInt("collision", collision);
			update_collisionbutton ();
		}

		//FPV ground sound
		if (buttonID =="groundsound")
		{
			// The default of 0 here matches update_groundsoundbutton.
			int groundsound = PlayerPrefs.GetInt("groundsound", 0);

			if (groundsound == 1) {
				//sätt till av
				groundsound=0;
			} else {
				//sätt till på
				groundsound=1;
			}
			PlayerPrefs.SetInt("groundsound", groundsound);
			update_groundsoundbutton ();
		}

		//Side-by-side lens presentation mode
		if (buttonID =="sbs")
		{
			// Turning sbs on or off also changes whether the dependent buttons are visible,
			// through update_sbsbutton.
			int sbs = PlayerPrefs.GetInt ("sbs", 0);

			if (sbs == 1) {
				//sätt till av
				sbs=0;
			} else {
				//sätt till på
				sbs=1;
			}
			PlayerPrefs.SetInt("sbs", sbs);
			update_sbsbutton ();
		}

		//LOS gyro headtracking in side-by-side lens presentation mode
		if (buttonID =="gyro" && PlayerPrefs.GetInt ("sbs", 0) == 1)
		{
			int gyro = PlayerPrefs.GetInt ("gyro", 0);

			if (gyro == 1) {
				//sätt till av
				gyro=0;
			} else {
				//sätt till på
				gyro=1;
			}
			PlayerPrefs.SetInt("gyro", gyro);
			update_gyrobutton ();
		}

		//Stereohscopic view with two cameras in side-by-side lens presentation mode
		if (buttonID =="stereo" && PlayerPrefs.GetInt ("sbs", 0) == 1)
		{
			int stereo = PlayerPrefs.GetInt ("stereo", 1);

			if (stereo == 1) {
				//sätt till av
				stereo=0;
			} else {
				//sätt till på
				stereo=1;
			}
			PlayerPrefs.SetInt("stereo", stereo);
			update_stereobutton ();
		}

		//SBS stretched
		if (buttonID =="sbs_stretched" && PlayerPrefs.GetInt ("sbs", 0) == 1)
		{
			int sbs_stretched = PlayerPrefs.GetInt ("sbs_stretched", 0);

			if (sbs_stretched == 1) {
				//sätt till av
				sbs_stretched=0;
			} else {
				//sätt till på
				sbs_stretched=1;
			}
			PlayerPrefs.SetInt("sbs_stretched", sbs_stretched);
			update_sbs_stretchedbutton ();
		}
	}

	/// <summary>
	/// Runs at each physics step. Because it reads every slider again, the preview quads and labels
	/// follow a drag straight away, without needing to save.
	/// </summary>
	void FixedUpdate()
	{
		//hämta delta time beroende på tidsskalan
		if (tidsskala == 1) {
			deltatid = Time.deltaTime * 60f;
		}
		if (tidsskala == 2) {
			deltatid = Time.deltaTime * 120f;
		}


		//läs in yaw
		float yawvalue = GameObject.Find("Slideryaw").GetComponent<Slider>().value/100f;
		//läs in cyclic
		float cyclicvalue = GameObject.Find("Slidercyclic").GetComponent<Slider>().value/100f;

		//sätt quads massa
		float massvalue = GameObject.Find ("Slidermass").GetComponent<Slider> ().value / 100f;
		//linjär drag
		float dragvalue=GameObject.Find("Sliderdrag").GetComponent<Slider>().value/100f;
		//vinkel drag
		float angulardragvalue=GameObject.Find ("Sliderangulardrag").GetComponent<Slider> ().value / 100f;
		//gravity
		float gravityvalue=GameObject.Find("Slidergravity").GetComponent<Slider>().value/100f;

		//expo och super expo
		last_expo_ny=current_expo_ny;
		last_superexpo=current_superexpo;
		current_expo_ny = GameObject.Find ("Sliderexpo").GetComponent<Slider> ().value / 100f;
		current_superexpo = GameObject.Find ("Slidersuperexpo").GetComponent<Slider> ().value / 100f;
		if ((last_expo_ny != current_expo_ny) || (last_superexpo != current_superexpo)) {
			rita_expo_graf ();
		}

		//yaw
		quad_yaw.GetComponent<Rigidbody>().mass=massvalue;
		quad_yaw.GetComponent<Rigidbody>().drag=dragvalue;
		quad_yaw.GetComponent<Rigidbody>().angularDrag=angulardragvalue;
		// With the snappy yaw of 13.55: 13.55*1.2*0.922 ≈ 15.0 torque each step. Drag and angular
		// drag set how fast the spin settles.
		quad_yaw.GetComponent<Rigidbody>().AddRelativeTorque(Vector3.up*yawvalue*deltatid*0.922f);//motvarande 30-40 grid/s+-
		// 57.3 converts radians per second to degrees per second. The measured rate, not the
		// slider number, is what the yaw label shows.
		float yawangvel=quad_yaw.GetComponent<Rigidbody>().angularVelocity.y*57.3f;//läs av yaw ang vel

		//cyclic
		quad_cyclic.GetComponent<Rigidbody>().mass=massvalue;
		quad_cyclic.GetComponent<Rigidbody>().drag=dragvalue;
		quad_cyclic.GetComponent<Rigidbody>().angularDrag=angulardragvalue;
		// With cyclic 16.79: 16.79*0.4*1.2 ≈ 8.06 torque about the local forward axis.
		quad_cyclic.GetComponent<Rigidbody>().AddRelativeTorque(Vector3.forward*cyclicvalue*0.4f*deltatid);//motvarande 30-40 grid/s+-
		float cyclicangvel=quad_cyclic.GetComponent<Rigidbody>().angularVelocity.z*57.3f;//läs av cyclic ang vel

		//lutning uppåt kamera
		GameObject.Find("fpvkamera").transform.eulerAngles=new Vector3(0.0f,0,-GameObject.Find("Slidercameraangle").GetComponent<Slider>().value/100f);

		//update Slider texts
		GameObject.Find("Sliderthrottle").transform.Find("Slidertext").GetComponent<Text>().text="Throttle  "+(GameObject.Find("Sliderthrottle").GetComponent<Slider>().value/100f).ToString("n0");
		GameObject.Find("Slideryaw").transform.Find("Slidertext").GetComponent<Text>().text="Yaw  "+yawangvel.ToString("n0")+" deg/s";
		GameObject.Find("Slidercyclic").transform.Find("Slidertext").GetComponent<Text>().text="Pitch/Roll  "+cyclicangvel.ToString("n0")+" deg/s";
		GameObject.Find("Sliderselflevelingmaxangle").transform.Find("Slidertext").GetComponent<Text>().text="Self-Leveling Max Angle  "+(GameObject.Find("Sliderselflevelingmaxangle").GetComponent<Slider>().value).ToString("n0");
		// The label shows 360 minus the angle, so 330 is displayed as 30.
		GameObject.Find("Slidercameraangle").transform.Find("Slidertext").GetComponent<Text>().text="Angle  "+(360f-(GameObject.Find("Slidercameraangle").GetComponent<Slider>().value/100f)).ToString("n0");
		GameObject.Find("SlidercameraFOV").transform.Find("Slidertext").GetComponent<Text>().text="FOV  "+(GameObject.Find("SlidercameraFOV").GetComponent<Slider>().value/100f).ToString("n0");
		// Shown with two decimals because mass comes from hundredths: 50 becomes 0.50.
		GameObject.Find("Slidermass").transform.Find("Slidertext").GetComponent<Text>().text="Mass  "+massvalue.ToString("n2");
		GameObject.Find("Sliderdrag").transform.Find("Slidertext").GetComponent<Text>().text="Drag  "+dragvalue.ToString("n1");
		GameObject.Find("Sliderangulardrag").transform.Find("Slidertext").GetComponent<Text>().text="Angular Drag  "+angulardragvalue.ToString("n1");
		// Gravity is only formatted here. Physics.gravity stays zero on this screen.
		GameObject.Find ("Slidergravity").transform.Find("Slidertext").GetComponent<Text>().text="Gravity  "+gravityvalue.ToString("n0");
		GameObject.Find ("Sliderexpo").transform.Find("Slidertext").GetComponent<Text>().text="Expo  "+current_expo_ny.ToString("n2");
		GameObject.Find ("Slidersuperexpo").transform.Find("Slidertext").GetComponent<Text>().text="Superexpo  "+current_superexpo.ToString("n2");
	}
}
