/*
 * Gives each install a serial number stored in PlayerPrefs and shows it on screen. A typed code is
 * accepted only if it equals a value computed from that serial; a match stores the code and loads
 * scene 0. Escape quits.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityEngine.SceneManagement;


public class serialscript : MonoBehaviour {

    private int serial;
    private int code;

    // Use this for initialization
    void Start() {

        // -1 marks that no serial has been saved yet.
        serial = PlayerPrefs.GetInt("serial", -1);
        if (serial == -1)
        {
            // Integer Random.Range excludes its maximum, so the serial falls in 30201..1030200 and
            // can never equal the -1 marker.
            serial = Random.Range(0, 1000000) + 30201;
            PlayerPrefs.SetInt("serial", serial);
        }
        GameObject.Find("Texten").GetComponent<Text>().text = "serial: " + serial.ToString();



    }

    public void OnEnterserial()
    {
        string hoi =  GameObject.Find("InputField").transform.FindChild("Text").GetComponent<Text>().text;
        bool parsed = int.TryParse(hoi, out code);

        // If parsing fails, code is 0, which never matches a generated serial. Example: serial
        // 30201 expects (30542*3)+1061 = 92687.
        if (code == ((serial + 341) * 3) + 1061)
        {
            PlayerPrefs.SetInt("code", code);
            SceneManager.LoadScene(0);
        }
    }

    // Update is called once per frame
    void Update () {

        if (Input.GetKeyDown("escape"))
        {
            Application.Quit();
        }
    }
}
