/*
 * Runs a calibration screen that assigns each of four stick directions to one of input axes 1 to
 * 20. After a short warm-up, Update reads every axis each frame, adds up how far each has moved
 * into dx, moves a marker for each axis and greys it. Each click in ClickButton picks the moved
 * axis with the largest deflection, saves its number, direction and scale to PlayerPrefs under the
 * current stick name, clears dx and moves on to the next stick. After the fourth stick the button
 * is hidden and a frame countdown in Update loads scene 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class kontrollscript : MonoBehaviour {

	/// <summary>
	/// Index of the stick being calibrated, 0 to 3, into joystick_spak_namn; bild has five
	/// pictures, so bild[spaknummer+1] stays in range.
	/// </summary>
	private int spaknummer;
	int paus;

	private float xpos;
	private float xpos_max;
	private float objekt_xpos_max;
	private int objekt_max_axisnummer;
	private bool inverterat;

	private int objekt_xpos_invertera;
	private int wait_a_while;

	public Sprite[] bild = new Sprite[5];
	public string[] joystick_spak_namn = {"lefthoriz","leftvert","righthoriz","rightvert"};

	/// <summary>
	/// Sized 21 so axis numbers 1 to 20 index directly; slot 0 is unused.
	/// </summary>
	private float[] oldxpos = new float[21];
	private float[] dx = new float[21];

	void Start () {
		GameObject.Find("Textlinje 1").transform.localPosition = new Vector3(-190f,-166f,0f);
		GameObject.Find("Textlinje 2").transform.localPosition = new Vector3(-190f,-254f,0f);
	}

	void Update () {

		wait_a_while++;
		// vad värdena egentligen är i grunden
		if (wait_a_while == 22) {
			// On frame 22 only the starting readings are stored, so the first counted change is
			// measured from a real value and not from zero.
			for (int i=20; i>=1; i--) {
				string s = "axis" + i.ToString();
				xpos = Input.GetAxis(s);
				oldxpos[i] = xpos;
			}
		}
		if (wait_a_while > 22) {
			for (int i=20; i>=1; i--) {
				string s = "axis" + i.ToString();
				xpos = Input.GetAxis(s);
				float _dx = oldxpos[i]-xpos;
				if (_dx < 0) {_dx = -_dx;}
				// Changes under 0.01 are treated as noise and jumps of 0.95 or more are skipped; a
				// move from 0.3 to 0.5 adds 0.2.
				if (_dx>0.01 && _dx<0.95) {dx[i] += _dx;}
				oldxpos[i] = xpos;
				string s2 = "Text"+i.ToString();
				// Markers sit 20 units apart per axis, and each moves 40 units for a full
				// deflection.
				GameObject.Find(s2).transform.localPosition = new Vector3(-210+i*20,-210+xpos*40,0);

				// torrlägg andra axlar
				if (i != objekt_max_axisnummer) {
					if (xpos > 0.9 || xpos < -0.9  && dx[i] > 0.2) {
						GameObject.Find(s2).GetComponent<Text>().color = new Color32(111, 111, 111, 255);
					} else {
						GameObject.Find(s2).GetComponent<Text>().color = new Color32(66, 66, 66, 255);
					}
				}
			}
		}
		if (paus>0) {
			paus -= 1;
		}
		if (paus == 1) {SceneManager.LoadScene(0);}
		
	}

	public void ClickButton() { // denna startas vid klick

		GameObject.Find("Image").GetComponent<Image>().sprite = bild[spaknummer+1];
		xpos_max = 0;
		// Axis numbers start at 1, so 0 here means no axis has qualified yet.
		objekt_max_axisnummer = 0;
		for (int i=20; i>=1; i--) {
			string s = "axis"+i.ToString();
			xpos = Input.GetAxis(s);
			inverterat = false;
			if (xpos < 0) {xpos = -xpos; inverterat = true;}
			// A winner needs more than 0.2 of movement since the last click; if none qualifies,
			// nothing is stored and the picture stays.
			if (xpos >= xpos_max && dx[i] > 0.2) {
				xpos_max = xpos;
				objekt_xpos_max = xpos;
				objekt_max_axisnummer = i;
				if (inverterat) {
					objekt_xpos_invertera = 1;
				} else {
					objekt_xpos_invertera = 0;
				}
			}
			// Every axis loses its gathered movement, so the next stick needs fresh movement.
			dx[i] = 0;
		}
		if (objekt_max_axisnummer == 0) {GameObject.Find("Image").GetComponent<Image>().sprite = bild[spaknummer];return;}

		PlayerPrefs.SetInt(joystick_spak_namn[spaknummer],objekt_max_axisnummer);
		PlayerPrefs.SetInt(joystick_spak_namn[spaknummer]+"_invertera",objekt_xpos_invertera);

		// The scale is the deflection in hundredths, with 50 as the floor: 0.83 gives 83, and 0.4
		// gives 50.
		int multiplicera = (int)(objekt_xpos_max*100);
		if (multiplicera <= 50) {multiplicera = 50;}

		PlayerPrefs.SetInt(joystick_spak_namn[spaknummer]+"_multiplicera",multiplicera);

		string s2 = "Text"+objekt_max_axisnummer.ToString();
		GameObject.Find(s2).GetComponent<Text>().color = new Color32(44, 99, 44, 255);

		spaknummer += 1;
		// A paus of 60 lets Update count down about a minute's worth of frames before it loads
		// scene 0.
		if (spaknummer >= 4) {GameObject.Find("Button").SetActive(false);paus = 60;}

	}

}
