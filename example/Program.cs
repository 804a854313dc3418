// The start: does the engine host's part for the game's scripts on the engine stand-in.
// It builds each scene by build index, runs the engine's frames and reads one command a line from
// standard input (see README.md).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program {
    static bool demo;
    /// <summary>
    /// Names a script type given on the command line instead of a scene number; Setup attaches it
    /// only in scene 4.
    /// </summary>
    static string script;
    /// <summary>
    /// Slot 0 is the left stick and slot 1 the right; they are filled only when a flight scene from
    /// 6 to 12 is built.
    /// </summary>
    static CNAbstractController[] touchSticks = new CNAbstractController[2];

    static int Main(string[] args) {
        // A non-null result ends the program at once with that exit code, before any scene is
        // loaded.
        int? exitCode = LinuxStandIn.Restart(args);
        if (exitCode != null) return exitCode.Value;
        MacStandIn.Setup();
        demo = args.Contains("demo");
        // The first argument other than "demo" picks the start: "demo 2" starts scene 2 in demo
        // mode, and no arguments start scene 0.
        string start = args.FirstOrDefault(a => a != "demo") ?? "0";
        int index;
        // A word that is not a number names a script to run alone: "force" loads scene 4, and
        // Setup attaches a force component.
        if (!int.TryParse(start, out index)) { script = start; index = 4; }
        // The setup hook must be in place before the first LoadScene so that the starting scene
        // gets its objects.
        SceneManager.sceneSetup = Setup;
        SceneManager.LoadScene(index);
        SceneManager.LoadPending();
        string line;
        // Reading stops at the end of input or once the game has asked to quit, whichever comes
        // first.
        while (!Application.isQuitting && (line = Console.ReadLine()) != null) {
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            // A failing command, such as an unknown key name or a missing argument, prints one
            // error line, and the loop goes on to the next line.
            try {
                Run(w, line);
            } catch (Exception e) {
                Console.WriteLine("error: " + e.Message);
            }
            // Pending scene loads run after every command, so a scene change started by a click is
            // in place before the next command is read.
            SceneManager.LoadPending();
        }
        // Every script gets OnApplicationQuit before the prefs are written.
        Send("OnApplicationQuit");
        // The end of input is the player closing the game: the engine writes the prefs then too.
        PlayerPrefs.Save();
        return 0;
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same whatever the machine's locale.
    /// </summary>
    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static void Send(string message, params object[] args) {
        // Each message goes to every script EngineLoop.Scripts lists, with the arguments passed
        // through unchanged.
        foreach (MonoBehaviour s in EngineLoop.Scripts()) s.SendMessage(message, args);
    }

    static void Run(string[] w, string line) {
        // Arguments that may hold spaces are cut from the raw line at the command's length plus
        // one, so the command must start the line with one space after it.
        switch (w[0]) {
            case "click":
                // With no id, ClickButton is sent with no argument; with an id, it is sent only
                // when Clickable allows it.
                if (w.Length == 1) Send("ClickButton");
                else if (Clickable(line.Substring(6).Trim())) Send("ClickButton", line.Substring(6).Trim());
                break;
            case "slider":
                GameObject.Find(w[1]).GetComponent<Slider>().value = F(w[2]);
                // Only the volume slider has a follow-up message; other sliders just change their
                // value.
                if (w[1] == "Slidervolume") Send("setvolume");
                break;
            case "type":
                // "type" alone clears the field, and "type abc 12" sets the text to "abc 12",
                // before OnEnterserial reads it.
                GameObject.Find("InputField").transform.Find("Text").GetComponent<Text>().text = w.Length > 1 ? line.Substring(5) : "";
                Send("OnEnterserial");
                break;
            case "key":
                // "key Space" presses and "key Space up" releases; any third word other than up
                // still presses.
                Input.SetKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1]), w.Length < 3 || w[2] != "up");
                break;
            case "axis":
                Input.SetAxis(w[1], F(w[2]));
                break;
            case "mouse":
                // "mouse click" clicks; otherwise the two numbers set the pointer position, with z
                // at 0.
                if (w[1] == "click") Input.ClickMouse(); else Input.mousePosition = new Vector3(F(w[1]), F(w[2]), 0);
                break;
            case "gyro":
                Input.gyro.rotationRateUnbiased = new Vector3(F(w[1]), F(w[2]), F(w[3]));
                break;
            case "touch":
                // "right" picks slot 1 and any other word picks slot 0; outside scenes 6 to 12 the
                // slot is null, and the command ends in an error line.
                CNAbstractController stick = touchSticks[w[1] == "right" ? 1 : 0];
                // "touch left up" releases the stick, and "touch left 40 60" touches it at (40,
                // 60).
                if (w[2] == "up") stick.Release(); else stick.Touch(new Vector3(F(w[2]), F(w[3]), 0));
                break;
            case "stick":
                // The rest of the line is appended as one line to the file named by
                // JOYSTICK_STUB_FILE.
                File.AppendAllText(Environment.GetEnvironmentVariable("JOYSTICK_STUB_FILE"), line.Substring(6) + "\n");
                break;
            case "collide":
                // The first three numbers give the single contact point and the last three the
                // collision's second vector; Enter and Stay are both sent with the same collision.
                Collision c = new Collision(new[] { new ContactPoint(new Vector3(F(w[1]), F(w[2]), F(w[3]))) }, new Vector3(F(w[4]), F(w[5]), F(w[6])));
                Send("OnCollisionEnter", c);
                Send("OnCollisionStay", c);
                break;
            case "trigger":
                // The object name is the rest of the line, so names with spaces work.
                Send("OnTriggerEnter", GameObject.Find(line.Substring(8)).GetComponent<Collider>());
                break;
            case "frames":
                // Each frame pumps the Mac run loop before the engine frame, and the count stops
                // early if a frame makes the game quit.
                for (int i = int.Parse(w[1]); i > 0 && !Application.isQuitting; i--) { MacStandIn.RunLoop(); EngineLoop.Frame(); }
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("error: unknown command " + w[0]);
                break;
        }
    }

    /// <summary>
    /// The engine delivers no click to a button that is hidden or not interactable. A button's
    /// object is named after its id: button_quality0 for quality_0, backbutton for back,
    /// Racebutton for race; an id whose button the scene does not hold is delivered.
    /// </summary>
    static bool Clickable(string id) {
        // Underscores and case are ignored on both sides: quality_0 becomes quality0, which
        // matches the object button_quality0 as buttonquality0.
        Func<string, string> key = n => n.Replace("_", "").ToLowerInvariant();
        GameObject[] buttons = SceneManager.objects.Where(o => key(o.name) == "button" + key(id) || key(o.name) == key(id) + "button").ToArray();
        // One matching button that is active, with every Button on it interactable, is enough; no
        // match at all lets the click through.
        return buttons.Length == 0 || buttons.Any(b => b.activeInHierarchy && b.GetComponents<Button>().All(x => x.interactable));
    }

    static string Path(GameObject o) {
        // Builds the path root first by recursing through parents, for example Canvas/Panel/Text.
        return o.transform.parent == null ? o.name : Path(o.transform.parent.gameObject) + "/" + o.name;
    }

    static void Show() {
        Console.WriteLine("scene " + SceneManager.GetActiveScene().buildIndex);
        // Inactive objects and their components are left out of the dump.
        foreach (GameObject o in SceneManager.objects.Where(x => x.activeInHierarchy)) {
            string p = Path(o);
            Console.WriteLine(p + ": at " + o.transform.localPosition + " rotation " + o.transform.localEulerAngles);
            foreach (Component c in o.GetComponents<Component>()) {
                // Only the first matching type prints, one line per component. Line breaks are
                // escaped so each entry stays on one line, and MonoBehaviours are never reported
                // as disabled.
                string v = c is Text t ? "text " + t.text.Replace("\r", "\\r").Replace("\n", "\\n")
                    : c is Slider s ? "slider " + s.value.ToString(CultureInfo.InvariantCulture)
                    : c is CanvasGroup g ? "alpha " + g.alpha.ToString(CultureInfo.InvariantCulture)
                    : c is UnityEngine.UI.Image i ? "image " + (i.sprite ? i.sprite.name : "-") + " " + i.color
                    : c is ElementIdentifier id ? "page " + id.page.text.Replace("\n", "\\n")
                    : c is Camera cam ? "fov " + cam.fieldOfView.ToString(CultureInfo.InvariantCulture)
                    : c is Rigidbody r ? "velocity " + r.velocity
                    : c is AudioSource a ? "audio " + a.volume.ToString("F2", CultureInfo.InvariantCulture) + " played " + a.playCount
                    : c is Renderer rd && rd.material.mainTexture is Texture2D tex ? "texture " + Drawn(tex)
                    : c is Behaviour b && !(c is MonoBehaviour) && !b.enabled ? "disabled"
                    : null;
                if (v != null) Console.WriteLine(p + ": " + v);
            }
        }
        // After the objects come every saved pref, every opened URL, and a summary line with the
        // cursor, quality level and volume.
        foreach (var pref in PlayerPrefs.All()) Console.WriteLine("pref " + pref.Key + " = " + pref.Value);
        foreach (string url in Application.openedURLs) Console.WriteLine("url " + url);
        Console.WriteLine("cursor " + Cursor.visible + " quality " + QualitySettings.GetQualityLevel() + " volume " + AudioListener.volume.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>How many pixels of a texture are drawn (not blank), and a checksum of where.</summary>
    static string Drawn(Texture2D t) {
        int n = 0;
        long sum = 0;
        for (int y = 0; y < t.height; y++)
            for (int x = 0; x < t.width; x++)
                if (t.GetPixel(x, y).a > 0f) { n++; sum += y * t.width + x; }
        return n + " drawn, checksum " + sum;
    }

    static T Add<T>(GameObject o) where T : MonoBehaviour { return (T)Add(o, typeof(T)); }

    /// <summary>Adds a script and gives its inspector sprites placeholder sprites named after their fields.</summary>
    static Component Add(GameObject o, Type type) {
        Component s = o.AddComponent(type);
        // Sprite fields are replaced, and Sprite[] arrays are filled in place, keeping the length
        // the script gave them; an array field left null throws at its Length.
        foreach (FieldInfo f in type.GetFields()) {
            if (f.FieldType == typeof(Sprite)) f.SetValue(s, new Sprite { name = f.Name });
            if (f.FieldType == typeof(Sprite[])) {
                Sprite[] a = (Sprite[])f.GetValue(s);
                for (int i = 0; i < a.Length; i++) a[i] = new Sprite { name = f.Name + i };
            }
        }
        return s;
    }

    static GameObject Object(string name) { return new GameObject(name); }

    /// <summary>
    /// Runs for every scene being built, given its build index: 0 is the menu, 1 control setup, 2
    /// settings, 3 trim, 4 a single named script, and 6 to 12 flight.
    /// </summary>
    static void Setup(int index) {
        Object("InputManager").AddComponent<Rewired.InputManager>();
        if (index == 0) Add<menu_guimanagerscript>(Object("Menu")).demoversion = demo;
        if (index == 1) Add<kontrollscript_buttons>(Object("Setup"));
        if (index == 2) {
            // The two expograf renderers get blank 512 by 512 textures before settingsscript is
            // added, so they already exist when it is attached.
            foreach (string n in new[] { "expograf_grund", "expograf" }) Object(n).GetComponent<Renderer>().material.mainTexture = new Texture2D(512, 512);
            Add<settingsscript>(Object("Settings"));
        }
        if (index == 3) Add<joystick_trim>(Object("Trim"));
        // Type.GetType with throwOnError set makes an unknown script name fail the start; a force
        // script also gets speed 10.
        if (index == 4 && script != null) {
            if (script == "identifier") Object(script).AddComponent<ElementIdentifier>();
            else if (Add(Object(script), Type.GetType(script + ", Assembly-CSharp", true)) is force f) f.speed = 10f;
        }
        if (index >= 6 && index <= 12) {
            GameObject terrain = Object("Terrain");
            // The 1000 by 1000 terrain is shifted by -500 on x and z, so the origin, where the
            // craft sits one unit up, is its centre.
            terrain.GetComponent<Terrain>().terrainData.size = new Vector3(1000, 100, 1000);
            terrain.transform.position = new Vector3(-500, 0, -500);
            GameObject craft = Object("qav250");
            craft.transform.position = new Vector3(0, 1, 0);
            craft.AddComponent<Rigidbody>();
            for (int i = 0; i < 4; i++) craft.AddComponent<AudioSource>();
            GameObject lamps = Object("Lampa_ljud");
            for (int i = 0; i < 5; i++) lamps.AddComponent<AudioSource>();
            // These two sticks are the ones the touch command drives and the ones addforce is
            // wired to below.
            for (int i = 0; i < 2; i++) touchSticks[i] = Object(i == 0 ? "MovementJoystick" : "MovementJoystickright").AddComponent<CNAbstractController>();
            Object("GUImanager").AddComponent<GUImanager>();
            if (index == 12) {
                // The generator scene holds no numbered gates of its own: a lap is the five it makes.
                for (int n = 6; n <= 38; n++) SceneManager.Absent("Gate " + n);
                Object("Generator").AddComponent<generatorscript>();
            }
            // addforce is added only after the sticks exist, so both of its stick fields can be
            // set straight away.
            addforce flight = craft.AddComponent<addforce>();
            flight.MovementJoystick = touchSticks[0];
            flight.MovementJoystickright = touchSticks[1];
            GameObject los = Object("CameraGround");
            los.transform.position = new Vector3(0, 3, -10);
            // The ground camera is placed behind and above the origin and given the craft's
            // transform as its target.
            los.AddComponent<camera_lookat>().target = craft.transform;
        }
    }
}
