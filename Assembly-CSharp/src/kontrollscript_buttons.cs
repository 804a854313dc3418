/*
 * Runs a calibration screen that uses Rewired player 0 to map four stick directions to axes 0 to
 * 28, saving each mapping to PlayerPrefs. After a warm-up, Update stores each axis's resting value
 * in grundxpos. It then tracks movement in dx and moves and tints a button for each axis. The
 * first ClickButton call only starts the process and restarts the warm-up. After that, "ok" picks
 * the unused axis that moved and has the largest reading, and any other ID is parsed as an axis
 * number. Both paths save the axis, direction, scale and trim, then label the button. After four
 * sticks, a countdown loads scene 3.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired;

public class kontrollscript_buttons : MonoBehaviour {

	/// <summary>
	/// -1 means calibration has not started; Update discards all movement while it stays -1.
	/// </summary>
	private int spaknummer = -1;
	int paus;

	private float xpos;
	private float xpos_max;
	private float objekt_xpos_max;
	private bool inverterat;

	private int objekt_xpos_invertera;
	private int wait_a_while;

	public Sprite[] bild = new Sprite[5];
	public string[] joystick_spak_namn = {"lefthoriz","leftvert","righthoriz","rightvert"};

	/// <summary>
	/// Labels for the four sticks, in the same order as joystick_spak_namn.
	/// </summary>
	private string[] buttontext = {"yaw","thr","roll","pitch"};

	private int[] already_used = new int[30];
	private float[] oldxpos = new float[30];
	private float[] grundxpos = new float[30];
	private float[] dx = new float[30];

	/// <summary>
	/// 29 lies outside axes 0 to 28 and so means no axis has been chosen.
	/// </summary>
	private int objekt_max_axisnummer = 29;

	// new controllers
	private Player player;

	void Start () {
		GameObject.Find("Textlinje 1").transform.localPosition = new Vector3(-290f,-162f,0f);
		GameObject.Find("Textlinje 2").transform.localPosition = new Vector3(-290f,-250f,0f);
		GameObject.Find("Textlinje 3").transform.localPosition = new Vector3(-290f,-206f,0f);

		player = ReInput.players.GetPlayer(0);
		foreach (var joystick in ReInput.controllers.Joysticks)
		{
			foreach (var item in joystick.calibrationMap.Axes)
			{
				// A dead zone of zero lets even small deflections be read.
				item.deadZone = 0f;
			}
		}
	}

	void Update () {

		wait_a_while++;
		// vad värdena egentligen är i grunden
		if (wait_a_while == 19) {
			// The first click sets wait_a_while back to 0, so the resting values are taken again
			// 19 frames after calibration starts.
			for (int i = 28; i >= 0; i--) {
				string s = "axis" + i.ToString();
				xpos = player.GetAxisRaw(s);
				grundxpos[i] = xpos;
				oldxpos[i] = xpos;
			}
		}
		if (wait_a_while > 19) {
			for (int i = 28; i >= 0; i--) {
				string s = "axis" + i.ToString();
				xpos = player.GetAxisRaw(s);
				float _dx = oldxpos[i]-xpos;
				if (_dx < 0) {_dx = -_dx;}
				if (_dx>0.01 && _dx<0.95) {dx[i] += _dx;}
				if (spaknummer<0) {dx[i] = 0;}
				oldxpos[i] = xpos;
				string s2 = "Button "+i.ToString();
				GameObject.Find(s2).transform.localPosition = new Vector3(-280+i*26,-200+xpos*40,0);

				// torrlägg andra axlar
				if (i != objekt_max_axisnummer) {
					if (xpos > 0.9 || xpos < -0.9  && dx[i] > 0.2) {
						GameObject.Find(s2).transform.FindChild("Text").GetComponent<Text>().color = new Color32(232, 232, 232, 255);
					} else {
						GameObject.Find(s2).transform.FindChild("Text").GetComponent<Text>().color = new Color32(111, 111, 111, 255);
					}
				}
			}
		}
		if (paus>0) {
			paus -= 1;
			// Once the countdown is running, Update stops here each frame.
			if (paus == 1) {SceneManager.LoadScene(3);}
			return;
		}
		
	}

	public void ClickButton(string buttonID) { // denna startas vid klick på något som betraktas som en knapp

		// Clicks are ignored during the final countdown.
		if (paus>0) {return;}
		if (buttonID == "cancel") {SceneManager.LoadScene(3);return;}

		// An ok with no axis moved keeps spaknummer, so cancel may be hidden already.
		if (spaknummer == 0 && GameObject.Find("Button_cancel")) {GameObject.Find("Button_cancel").SetActive(false);}

		// While spaknummer is -1 this shows bild[0].
		GameObject.Find("Image").GetComponent<Image>().sprite = bild[spaknummer+1];


		// ok
		objekt_max_axisnummer = 29;
		if (spaknummer == -1) {spaknummer = 0;wait_a_while=0;return;}

		if (buttonID == "ok") {
			xpos_max = 0;
			for (int i=28; i>=0; i--) {

				// Axes that are already assigned are skipped, so no axis is mapped twice.
				if (already_used[i] != 1) {
					string s = "axis" + i.ToString();
					xpos = player.GetAxisRaw (s);
					float xpo = grundxpos [i];
					inverterat = false;
					// The direction is judged against the resting value, and both values are
					// flipped, so xpos - xpo is the distance from rest: with rest 0.1 and a
					// reading of -0.7, the result is 0.7 + 0.1 = 0.8, with the axis marked as
					// inverted.
					if (xpos < grundxpos [i]) {
						xpos = -xpos;
						xpo = -xpo;
						inverterat = true;
					}

					if (xpos >= xpos_max && dx [i] > 0.2) {
						xpos_max = xpos;
						objekt_max_axisnummer = i;
						if (inverterat) {
							objekt_xpos_invertera = 1;
						} else {
							objekt_xpos_invertera = 0;
						}
						objekt_xpos_max = xpos_max - xpo;
					}
					dx [i] = 0;
				}
			}
			// No axis moved: nothing is stored and the picture stays on this stick.
			if (objekt_max_axisnummer == 29) {GameObject.Find("Image").GetComponent<Image>().sprite = bild[spaknummer];return;}
		}

		// om personen faktiskt vill välja specifik axel
		// (0 måste också kollas här)
		if (buttonID != "ok") {
			int _objekt_max_axisnummer = 0;
			// A non-numeric ID leaves the value at 0, so axis 0 is chosen.
			int.TryParse(buttonID,out _objekt_max_axisnummer);

			objekt_max_axisnummer = _objekt_max_axisnummer;
			string s = "axis" + objekt_max_axisnummer;
			xpos = player.GetAxisRaw(s);
			float xpo = grundxpos[objekt_max_axisnummer];
			inverterat = false;
			if (xpos < grundxpos[objekt_max_axisnummer]) {
				xpos = -xpos;
				xpo = -xpo;
				inverterat = true;
			}
			if (inverterat) {
				objekt_xpos_invertera = 1;
			} else {
				objekt_xpos_invertera = 0;
			}
			xpos_max = xpos;
			objekt_xpos_max = xpos_max - xpo;
		}

		already_used[objekt_max_axisnummer] = 1;

		// Axes are stored one-based, so axis 0 is saved as 1.
		PlayerPrefs.SetInt(joystick_spak_namn[spaknummer],objekt_max_axisnummer+1);
		PlayerPrefs.SetInt(joystick_spak_namn[spaknummer]+"_invertera",objekt_xpos_invertera);

		int multiplicera = (int)(objekt_xpos_max*100);
		// The scale is in hundredths of the distance from rest, with a floor of 20.
		if (multiplicera <= 20) {multiplicera = 20;}

		PlayerPrefs.SetInt(joystick_spak_namn[spaknummer]+"_multiplicera",multiplicera);

		// beräkna trimvärde (avvikelsen från nollvärdet för varje axel
		float _multiplicera = multiplicera/100f;
		// With a resting value of 0.1 and a scale of 80, the result is 0.1*100/0.8 = 12.5, which
		// truncates to 12 and is then negated to -12; the first stick and an inverted axis each
		// flip the sign again.
		int trimvalue = -(int)(grundxpos[objekt_max_axisnummer]*100f/_multiplicera);
		if (spaknummer == 0) {trimvalue = -trimvalue;}
		if (objekt_xpos_invertera == 1) {trimvalue = -trimvalue;}
		PlayerPrefs.SetInt(joystick_spak_namn[spaknummer]+"_trim",trimvalue);

		string s2 = "Button "+objekt_max_axisnummer.ToString();
		GameObject.Find(s2).transform.FindChild("Text").GetComponent<Text>().color = new Color32(55, 155, 55, 255);

		// The chosen axis button now shows the stick it controls.
		GameObject.Find(s2).transform.FindChild("Text").GetComponent<Text>().text = buttontext[spaknummer];

		spaknummer += 1;
		// After the fourth stick, ok is hidden and the 60-frame countdown starts.
		if (spaknummer >= 4) {GameObject.Find("Button_ok").SetActive(false);paus = 60;}

	}

}
