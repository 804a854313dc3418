/*
 * Keeps the back button hidden and disabled for 500 frames, then shows it. Button clicks open an
 * external web page or load scene 0.
 */
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 0108

public class demo_time_limit_script : MonoBehaviour {

	GameObject backbutton;
	int i;

	void Start () {

		Cursor.visible = true;
		
		backbutton = GameObject.Find("backbutton");
		backbutton.GetComponent<CanvasGroup>().alpha = 0;
		backbutton.GetComponent<Button>().interactable = false;

		i = 0;

	}

	void Update () {

		i++;

		// The counter counts frames, not seconds, so the delay depends on frame rate.
		if (i >= 500) {
			backbutton.GetComponent<CanvasGroup>().alpha = 1;
			backbutton.GetComponent<Button>().interactable = true;
		}


	}

	public void ClickButton(string buttonID)
	{
		if (buttonID == "getthefullversion") {
			Application.OpenURL ("http://game-store.example/full-version");
		}
		if (buttonID == "back") {
			UnityEngine.SceneManagement.SceneManager.LoadScene(0);
		}
		
	}

}
