using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// In-flight GUI: timed race start/abort, stabilizer mode, rates, laps, a new generated course and
/// the way back to the menu, all kept in PlayerPrefs. Scripts raise canvasalpha on user activity;
/// it is applied to these buttons.
/// </summary>
public class GUImanager : MonoBehaviour {
	public static float canvasalpha = 1f;
	private string[] knappar = { "Racebutton", "button_stabilizer", "button_rates", "button_laps", "button_newcourse", "button_menu" };

	void update_labels() {
		int stabilizer = PlayerPrefs.GetInt("stabilizer", 0);
		// 0 self-leveling, 1 rate (acro), 2 3D with reversible thrust.
		if (stabilizer == 0) {GameObject.Find("button_stabilizer").transform.Find("Text").GetComponent<Text>().text = "Self-leveling";}
		if (stabilizer == 1) {GameObject.Find("button_stabilizer").transform.Find("Text").GetComponent<Text>().text = "Rate mode";}
		if (stabilizer == 2) {GameObject.Find("button_stabilizer").transform.Find("Text").GetComponent<Text>().text = "3D mode";}
		GameObject.Find("button_rates").transform.Find("Text").GetComponent<Text>().text = "Rates x" + (PlayerPrefs.GetInt("rates", 1) * 0.5f + 0.5f).ToString("F1");
		GameObject.Find("button_laps").transform.Find("Text").GetComponent<Text>().text = "Laps: " + PlayerPrefs.GetInt("laps", 1).ToString();
	}

	void Start () {
		update_labels();
	}

	void Update () {
		foreach (string knapp in knappar) {
			GameObject.Find(knapp).GetComponent<CanvasGroup>().alpha = canvasalpha;
		}
	}

	public void ClickButton(string buttonID) {
		if (buttonID == "race") {
			// 1 runs a race, 3 asks addforce to abort it. A new race reloads the scene, which puts the
			// craft back at its start.
			if (PlayerPrefs.GetInt("race", 0) == 1) {
				PlayerPrefs.SetInt("race", 3);
			} else {
				PlayerPrefs.SetInt("race", 1);
				SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
			}
		}
		if (buttonID == "stabilizer") {
			PlayerPrefs.SetInt("stabilizer", (PlayerPrefs.GetInt("stabilizer", 0) + 1) % 3);
		}
		if (buttonID == "rates") {
			// Cycles 1, 2, 3: multipliers 1.0, 1.5, 2.0.
			PlayerPrefs.SetInt("rates", PlayerPrefs.GetInt("rates", 1) % 3 + 1);
		}
		if (buttonID == "laps") {
			PlayerPrefs.SetInt("laps", PlayerPrefs.GetInt("laps", 1) % 5 + 1);
		}
		if (buttonID == "newcourse" && SceneManager.GetActiveScene().buildIndex == 12) {
			PlayerPrefs.SetInt("random_seed", Random.Range(1, int.MaxValue));
			SceneManager.LoadScene(12);
		}
		if (buttonID == "menu") {
			SceneManager.LoadScene(0);
		}
		update_labels();
	}
}
