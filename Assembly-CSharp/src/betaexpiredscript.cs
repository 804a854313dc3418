/*
 * Pressing F12 deletes all saved PlayerPrefs, and pressing Escape quits the application.
 */
using UnityEngine;

public class betaexpiredscript : MonoBehaviour {

	void Start () {
	
	}
	
	void Update () {

		if (Input.GetKeyDown(KeyCode.F12))
		{
			PlayerPrefs.DeleteAll();
		}

		if (Input.GetKeyDown("escape")){
			Application.Quit();
		}

	}
}
