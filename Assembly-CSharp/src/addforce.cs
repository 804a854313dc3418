/*
 * Flies a rigidbody from Rewired stick, on-screen touch stick or keyboard input, runs a timed gate
 * race with start lights and lap times, detects crashes and drives motor and wind sounds from the
 * controls. Start reads every setting from PlayerPrefs into fields, sets up the rigidbody,
 * cameras, audio and axis names, and then calls detectgates and precalculate_expo, whose gate
 * arrays and expo table later steps rely on. FixedUpdate runs each physics step: it reads the
 * PlayerPrefs key "race" as shared race state (1 running, 3 to be reset, 0 idle), calls race()
 * while a race runs, and counts down after die(). Otherwise it turns input into thrust, yaw, pitch
 * and roll torques and audio settings. OnTriggerEnter advances through the lit gates, and the
 * collision callbacks call die(), which starts a countdown that ends in a scene reload.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;

public class addforce : MonoBehaviour
{
    /// <summary>
    /// Only the values 1 and 2 are checked in FixedUpdate, where they scale deltatid by 60 or 120;
    /// Start sets it to 1.
    /// </summary>
    private int tidsskala = 1;							//OBS, sparas ej i PlayerPrefs
    public CNAbstractController MovementJoystick;
    public CNAbstractController MovementJoystickright;
    private float throttlerate;
    private float yawrate;
    private float cyclicrate;
    private float selflevelingmaxangle;
    private float cameraangle;
    private float camerafov;
    private float mass;
    private float drag;
    private float angulardrag;
    private float gravity;
    private int ceiling;
    /// <summary>
    /// PlayerPrefs keys for the four stick axes in the order left horizontal, left vertical, right
    /// horizontal, right vertical; Start appends "_invertera", "_multiplicera" and "_trim" to them
    /// for the per-axis settings.
    /// </summary>
    private string[] joystick_spak_namn = { "lefthoriz", "leftvert", "righthoriz", "rightvert" };
    /// <summary>
    /// Time.deltaTime scaled so that forces are given per sixtieth of a second; with the 0.02 s
    /// fixed step and tidsskala 1 it is 0.02 * 60 = 1.2.
    /// </summary>
    private float deltatid;
    private float yaw;
    private float pitch;
    private float aileron;
    private string lefthoriz;
    private string leftvert;
    private string righthoriz;
    private string rightvert;
    private int lefthoriz_inverse;
    private int leftvert_inverse;
    private int righthoriz_inverse;
    private int rightvert_inverse;
    /// <summary>
    /// Stick scale in percent: the raw axis is divided by mul / 100, so 200 halves the input and 50
    /// doubles it before clamping.
    /// </summary>
    private int lefthoriz_mul;
    private int leftvert_mul;
    private int righthoriz_mul;
    private int rightvert_mul;
    /// <summary>
    /// Trim in hundredths of full travel, added after inversion; a value of 10 shifts the axis by
    /// 0.1.
    /// </summary>
    private int lefthoriz_trim;
    private int leftvert_trim;
    private int righthoriz_trim;
    private int rightvert_trim;
    private int axisnumber;
    /// <summary>
    /// Zero while flying; die() sets it to 100 and FixedUpdate counts it down, reloading the scene
    /// when it reaches 1.
    /// </summary>
    private int diecounter;
    /// <summary>
    /// Counts the first physics steps of stick throttle, during which throttle is held at zero.
    /// </summary>
    private int counter;
    /// <summary>
    /// Physics steps since the race began; race() runs its start-light sequence off this count.
    /// </summary>
    private int racingcounter;
    private int lapcounter;
    private int currenttime;
    private int lasttime;
    /// <summary>
    /// Terrain bounds used for the edge push-back when no object named "Terrain" exists;
    /// FixedUpdate resets them every step.
    /// </summary>
    private float txsize = 15000f;
    private float tzsize = 15000f;
    private float txpos = -5000f;
    private float tzpos = -5000f;
    private string laptimestext;
    private GameObject timerobject;
    private float racingtimer;
    private float lastlaptime;
    private Vector3 gamm_position;
    private int numgates;
    /// <summary>
    /// Gates are stored from index 1 to numgates and slot 0 stays unused, so 39 slots fit "Gate 1"
    /// to "Gate 38".
    /// </summary>
    private GameObject[] gate = new GameObject[39];
    private int currentgate;
    private GameObject[] gatelight = new GameObject[39];
    private GameObject fpvkamera;
    private int expovalueindex;
    /// <summary>
    /// Expo lookup table: entry i holds the curve value for stick input (i - 1000) / 1000, so
    /// indices 0 to 2000 cover -1 to 1 in steps of 0.001.
    /// </summary>
    private float[] expovalue = new float[2012];
    private float expo_ny = 0.5f;
    private float superexpo = 0.5f;
    private int deadzone;
    private float throttle;
    private float oldthrottle;
    /// <summary>
    /// Stays false until the stick throttle moves at least 0.1 away from the value read on step 19,
    /// and throttle is forced to 0 until then.
    /// </summary>
    private bool throttlemoved = false;
    /// <summary>
    /// Multiplies every thrust force and the motor sound level; 0 leaves the craft without thrust.
    /// </summary>
    public float armed3d = 1;
    private int stabbe;
    private int rates;
    private float rate;
    private int keyb_input;
    private Vector3 musposition;
    /// <summary>
    /// Physics steps since the mouse last moved or was clicked; at 400 the cursor is hidden.
    /// </summary>
    private int muscounter = 1;
    private Vector3 gamlamusposition;
    private GameObject kanvasen;
    /// <summary>
    /// Angular velocity of this step and of the previous one; their difference feeds the wind
    /// sound.
    /// </summary>
    Vector3 ang_vel;
    Vector3 ang_vel_old;
    private Player player;

    void Start()
    {
        ceiling = 200;
        // In stabilizer mode 2 the craft starts with armed3d 0 and gets no thrust until
        // FixedUpdate sees a positive throttle.
        stabbe = PlayerPrefs.GetInt("stabilizer", 0);
        if (stabbe == 2)
        {
            armed3d = 0;
        }
        else
        {
            armed3d = 1;
        }
        Time.timeScale = 1f;
        tidsskala = 1;
        // A 0.02 s step gives 50 physics steps per second, so the step counts in race() and the
        // die countdown of 100 stand for 2 seconds.
        Time.fixedDeltaTime = 0.02f;
        musposition = Input.mousePosition;
        kanvasen = GameObject.Find("Canvas");
        if (PlayerPrefs.GetInt("collision", 1) == 1)
        {
            GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;
        }
        // Settings are stored as integers times 100: the default 5000 gives throttlerate 50.0,
        // while selflevelingmaxangle is read unscaled as degrees.
        throttlerate = PlayerPrefs.GetInt("throttlerate", 5000) / 100.0f;
        yawrate = PlayerPrefs.GetInt("yawrate", 1355) / 100.0f;
        cyclicrate = PlayerPrefs.GetInt("cyclicrate", 1679) / 100.0f;
        selflevelingmaxangle = PlayerPrefs.GetInt("selflevelingmaxangle", 45);
        cameraangle = PlayerPrefs.GetInt("cameraangle", 33000) / 100.0f;
        camerafov = PlayerPrefs.GetInt("cameraFOV", 7000) / 100.0f;
        mass = PlayerPrefs.GetInt("mass", 50) / 100.0f;
        drag = PlayerPrefs.GetInt("drag", 80) / 100.0f;
        angulardrag = PlayerPrefs.GetInt("angulardrag", 2310) / 100.0f;
        gravity = PlayerPrefs.GetInt("gravity", 4000) / 100.0f;
        expo_ny = PlayerPrefs.GetInt("expo_ny", 50) / 100.0f;
        superexpo = PlayerPrefs.GetInt("superexpo", 50) / 100.0f;
        // Must follow the reads of expo_ny and superexpo, since the table is built once from them
        // and not rebuilt later.
        precalculate_expo();
        deadzone = PlayerPrefs.GetInt("deadzone", 0);
        GetComponent<Rigidbody>().mass = mass;
        GetComponent<Rigidbody>().drag = drag;
        GetComponent<Rigidbody>().angularDrag = angulardrag;
        fpvkamera = GameObject.Find("CameraFPV");
        // All three cameras get the same field of view and the same pitch angle taken from the
        // settings.
        Camera fpvcam = GameObject.Find("CameraFPV").GetComponent<Camera>();
        Camera sbscam_left = GameObject.Find("sbscam_left").GetComponent<Camera>();
        Camera sbscam_right = GameObject.Find("sbscam_right").GetComponent<Camera>();
        fpvcam.fieldOfView = camerafov;
        sbscam_left.fieldOfView = camerafov;
        sbscam_right.fieldOfView = camerafov;
        Vector3 currEulerAngls = fpvcam.transform.localEulerAngles;       //Vector3
        currEulerAngls.x = cameraangle;
        fpvcam.transform.localEulerAngles = currEulerAngls;
        sbscam_left.transform.localEulerAngles = currEulerAngls;
        sbscam_right.transform.localEulerAngles = currEulerAngls;
        // With stereo on, the two side-by-side cameras are set 0.04 units to the left and to the
        // right of the starting position of sbscam_left.
        int stereoi = PlayerPrefs.GetInt("stereo", 1);
        if (stereoi == 1)
        {
            Vector3 posref = GameObject.Find("sbscam_left").transform.localPosition;        //Vector3
            Vector3 posref_r = GameObject.Find("sbscam_left").transform.localPosition;      //Vector3
            posref.x = posref.x - 0.04f;
            posref_r.x = posref_r.x + 0.04f;
            GameObject.Find("sbscam_left").transform.localPosition = posref;
            GameObject.Find("sbscam_right").transform.localPosition = posref_r;
        }
        int motionblur = PlayerPrefs.GetInt("motionblur", 1);
        if (motionblur == 0)
        {
            fpvkamera.GetComponent<AmplifyMotionEffect>().enabled = false;
            GameObject.Find("sbscam_left").GetComponent<AmplifyMotionEffect>().enabled = false;
            GameObject.Find("sbscam_right").GetComponent<AmplifyMotionEffect>().enabled = false;
        }
        // Replaces the global physics gravity for the whole scene; the default 4000 gives 40
        // downward.
        Physics.gravity = new Vector3(0f, -gravity, 0f);
        // Angular speed cap in radians per second; die() raises it to 99 so the wreck can spin
        // faster.
        GetComponent<Rigidbody>().maxAngularVelocity = 55f;
        // 0 reads the Rewired sticks, 1 the on-screen touch sticks shown under CNControlCamera, 2
        // the keyboard axes; FixedUpdate branches on this value.
        keyb_input = PlayerPrefs.GetInt("keyboardinput", 0);
        if (keyb_input == 1)
        {
            GameObject.Find("CNControlCamera").SetActive(true);
        }
        else
        {
            GameObject.Find("CNControlCamera").SetActive(false);
        }
        // Motor sources 0 and 1 start silent and FixedUpdate sets their volume each step; the
        // second one starts 0.3 s later.
        GetComponents<AudioSource>()[0].volume = 0;
        GetComponents<AudioSource>()[1].volume = 0;
        GetComponents<AudioSource>()[0].Play();
        GetComponents<AudioSource>()[1].PlayDelayed(0.3f);
        // Axis numbers are stored 1-based, and "axis" plus the number minus one is the name passed
        // to player.GetAxisRaw; the default 4 for left horizontal gives "axis3".
        axisnumber = PlayerPrefs.GetInt(joystick_spak_namn[0], 4);
        lefthoriz = "axis" + (axisnumber - 1).ToString();
        axisnumber = PlayerPrefs.GetInt(joystick_spak_namn[1], 1);
        leftvert = "axis" + (axisnumber - 1).ToString();
        axisnumber = PlayerPrefs.GetInt(joystick_spak_namn[2], 2);
        righthoriz = "axis" + (axisnumber - 1).ToString();
        axisnumber = PlayerPrefs.GetInt(joystick_spak_namn[3], 3);
        rightvert = "axis" + (axisnumber - 1).ToString();
        // By default the horizontal axes are inverted and the vertical axes are not.
        lefthoriz_inverse = PlayerPrefs.GetInt(joystick_spak_namn[0] + "_invertera", 1);
        leftvert_inverse = PlayerPrefs.GetInt(joystick_spak_namn[1] + "_invertera", 0);
        righthoriz_inverse = PlayerPrefs.GetInt(joystick_spak_namn[2] + "_invertera", 1);
        rightvert_inverse = PlayerPrefs.GetInt(joystick_spak_namn[3] + "_invertera", 0);
        lefthoriz_mul = PlayerPrefs.GetInt(joystick_spak_namn[0] + "_multiplicera", 100);
        leftvert_mul = PlayerPrefs.GetInt(joystick_spak_namn[1] + "_multiplicera", 100);
        righthoriz_mul = PlayerPrefs.GetInt(joystick_spak_namn[2] + "_multiplicera", 100);
        rightvert_mul = PlayerPrefs.GetInt(joystick_spak_namn[3] + "_multiplicera", 100);
        lefthoriz_trim = PlayerPrefs.GetInt(joystick_spak_namn[0] + "_trim", 0);
        leftvert_trim = PlayerPrefs.GetInt(joystick_spak_namn[1] + "_trim", 0);
        righthoriz_trim = PlayerPrefs.GetInt(joystick_spak_namn[2] + "_trim", 0);
        rightvert_trim = PlayerPrefs.GetInt(joystick_spak_namn[3] + "_trim", 0);
        // Must run before any race, because it fills gate and gatelight and hides every gate.
        detectgates();
        GameObject.Find("Lampa 1").GetComponent<CanvasGroup>().alpha = 0f;
        GameObject.Find("Lampa 2").GetComponent<CanvasGroup>().alpha = 0f;
        GameObject.Find("Lampa 3").GetComponent<CanvasGroup>().alpha = 0f;
        GameObject.Find("Lampa 4").GetComponent<CanvasGroup>().alpha = 0f;
        GameObject.Find("Lampa 5").GetComponent<CanvasGroup>().alpha = 0f;
        timerobject = GameObject.Find("Timer");
        // In scene build index 10 at quality level 2 or lower the directional light is dimmed to
        // 0.2.
        if (SceneManager.GetActiveScene().buildIndex == 10 && QualitySettings.GetQualityLevel() <= 2)
        {
            GameObject.Find("Directional light").GetComponent<Light>().intensity = 0.2f;
        }
        // Setting every joystick axis dead zone to 0 leaves the deadzone setting in FixedUpdate as
        // the only dead zone on the sticks.
        player = ReInput.players.GetPlayer(0);
        foreach (Joystick j in ReInput.controllers.Joysticks)
        {
            foreach (var axis in j.calibrationMap.Axes)
            {
                axis.deadZone = 0.0f;
            }
        }
    }

    void die()
    {
        // The guard together with diecounter = 100 at the end makes repeated calls during the
        // countdown do nothing.
        if (diecounter == 0)
        {
            // A random torque of up to 20 on each axis sets the wreck tumbling, and the lower drag
            // lets it fall and spin freely.
            GetComponent<Rigidbody>().AddRelativeTorque(new Vector3(Random.Range(-20f, 20f), Random.Range(-20f, 20f), Random.Range(-20f, 20f)));
            GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;
            // Source 3 is the wind sound and source 2 the crash sound; the motor sources 0 and 1
            // are muted.
            GetComponents<AudioSource>()[3].volume = 0;
            if (PlayerPrefs.GetInt("race", 0) == 1)
            {
                // During a race the timer shows the time flown, for example "Crashed (12.34s)".
                timerobject.GetComponent<UnityEngine.UI.Text>().text = "Crashed (" + (Time.time - racingtimer).ToString("F") + "s)";
            }
            GetComponents<AudioSource>()[0].volume = 0;
            GetComponents<AudioSource>()[1].volume = 0;
            GetComponents<AudioSource>()[2].Play();
            GetComponent<Rigidbody>().maxAngularVelocity = 99;
            GetComponent<Rigidbody>().drag = 0.1f;
            GetComponent<Rigidbody>().angularDrag = 0.1f;
            diecounter = 100;
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (diecounter == 0)		//krascha inte 2 gånger!
        {
            Vector3 col_xyz;
            col_xyz = collision.contacts[0].normal;

            Vector3 normaldiff;
            Vector3 xyz;

            // Both the contact normal and transform.up are unit vectors, so the squared length of
            // their difference is 2 - 2cos of the angle between them: 0 when they match, 2 at 90
            // degrees, 4 when opposite.
            xyz = transform.up;
            normaldiff = (col_xyz - xyz);

            // A value of 1.9 or more means the surface normal is about 87 degrees or more from the
            // craft's up, as when hitting a wall or landing upside down.
            if (normaldiff.sqrMagnitude >= 1.9)
            {
                die();
            }
            // From 1.2 (about 66 degrees) upward the craft also crashes when the relative speed
            // along world x or z exceeds 19; where the first test already called die, the guard in
            // die ignores the second call.
            if (normaldiff.sqrMagnitude >= 1.2)
            {
                float relvel_x;
                relvel_x = collision.relativeVelocity.x;
                if (relvel_x < 0) relvel_x = -relvel_x;

                float relvel_z;
                relvel_z = collision.relativeVelocity.z;
                if (relvel_z < 0) relvel_z = -relvel_z;

                if (relvel_x > 19 || relvel_z > 19)
                {
                    die();
                }
            }
        }
    }

    void OnCollisionStay(Collision collision)
    {
        float y;
        y = transform.up.y;
        // While touching anything, an up vector with y at or below 0.1 (tilted about 84 degrees or
        // more) counts as a crash.
        if (y <= 0.1)
        {
            die();
        }
    }


    void OnTriggerEnter(Collider trigger)
    {
        // Gates are counted whenever race is not 0.
        if (PlayerPrefs.GetInt("race", 0) == 0)
        {
            return;
        }
        // Only the currently lit gate counts; passing any other gate is ignored.
        if (trigger.gameObject == gate[currentgate])
        {
            Vector3 velocity = GetComponent<Rigidbody>().velocity;
            Vector3 gateforward = gate[currentgate].transform.forward;
            float angle = Vector3.Angle(velocity, gateforward);
            // A pass whose velocity is more than 90 degrees from the gate's forward is ignored, so
            // each gate must be flown through in its forward direction.
            if (angle > 90.0f)
            {
                return;
            }
            gatelight[currentgate].SetActive(false);
            gate[currentgate].SetActive(false);
            // Passing the last gate completes a lap; lap times are listed only for races of more
            // than one lap, for example "Lap 2: 31.50s".
            if (currentgate == numgates)
            {
                lapcounter = lapcounter + 1;
                if (PlayerPrefs.GetInt("laps", 1) > 1)
                {
                    laptimestext = laptimestext + "Lap " + lapcounter.ToString() + ": " + (Time.time - lastlaptime).ToString("F") + "s" + "\r\n";
                    GameObject.Find("laptimes").GetComponent<UnityEngine.UI.Text>().text = laptimestext;
                }
                lastlaptime = Time.time;
                // On the final lap the total time is shown, race is set to 0 and the method
                // returns before another gate is lit.
                if (lapcounter == PlayerPrefs.GetInt("laps", 1))
                {
                    GameObject.Find("Lampa_ljud").GetComponents<AudioSource>()[4].Play();
                    timerobject.GetComponent<UnityEngine.UI.Text>().text = "Time: " + (Time.time - racingtimer).ToString("F") + "s";
                    GameObject.Find("Racebutton").transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = "Timed Race";
                    PlayerPrefs.SetInt("race", 0);
                    racingcounter = 0;
                    muscounter = 0;
                    return;
                }
                // Set to 0 so that the increment below lights gate 1 again for the next lap.
                currentgate = 0;
            }
            GameObject.Find("Lampa_ljud").GetComponents<AudioSource>()[3].Play();
            currentgate = currentgate + 1;
            gatelight[currentgate].SetActive(true);
            gate[currentgate].SetActive(true);
        }
    }

    void race()
    {
        // Called once per physics step while race is 1 and the craft has not crashed, so at 50
        // steps per second the lights change every 0.6 s.
        racingcounter = racingcounter + 1;
        currenttime = (int)(Time.time - racingtimer);
        if (racingcounter > 150 && currenttime != lasttime)               //uppdatera endast timerText en gång om sekunden + lampor
        {
            timerobject.GetComponent<UnityEngine.UI.Text>().text = currenttime.ToString();
        }
        // Updated every step, so the test above fires once each time the whole second count
        // changes.
        lasttime = (int)(Time.time - racingtimer);
        // After step 151 only the timer display runs.
        if (racingcounter > 151)
        {
            return;
        }
        // Sequence: step 1 dims all five lamps and beeps, steps 30 and 60 beep, lamps 1 to 4 light
        // in turn over steps 1-29, 31-59, 61-89 and 91-119, step 90 shows GO, and step 151 turns
        // all lamps off.
        if (racingcounter == 1)
        {
            GameObject.Find("Racebutton").transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = "Abort Race";
            timerobject.GetComponent<UnityEngine.UI.Text>().text = "Get ready";
            GameObject.Find("Lampa 1").GetComponent<CanvasGroup>().alpha = 0.2f;
            GameObject.Find("Lampa 2").GetComponent<CanvasGroup>().alpha = 0.2f;
            GameObject.Find("Lampa 3").GetComponent<CanvasGroup>().alpha = 0.2f;
            GameObject.Find("Lampa 4").GetComponent<CanvasGroup>().alpha = 0.2f;
            GameObject.Find("Lampa 5").GetComponent<CanvasGroup>().alpha = 0.2f;
            kanvasen.GetComponent<CanvasGroup>().alpha = 1f;
        }
        if (racingcounter == 151)
        {
            GameObject.Find("Lampa 1").GetComponent<CanvasGroup>().alpha = 0f;
            GameObject.Find("Lampa 2").GetComponent<CanvasGroup>().alpha = 0f;
            GameObject.Find("Lampa 3").GetComponent<CanvasGroup>().alpha = 0f;
            GameObject.Find("Lampa 4").GetComponent<CanvasGroup>().alpha = 0f;
            GameObject.Find("Lampa 5").GetComponent<CanvasGroup>().alpha = 0f;
            // Resetting lasttime makes the next step show the timer; at step 152, 62 steps after
            // GO, currenttime is 1 (1.24 s), so "1" appears.
            lasttime = 0;
        }
        if (racingcounter == 1 || racingcounter == 30 || racingcounter == 60)
        {
            GameObject.Find("Lampa_ljud").GetComponents<AudioSource>()[0].Play();
        }
        if (racingcounter == 90)
        {
            timerobject.GetComponent<UnityEngine.UI.Text>().text = "GO!";
            GameObject.Find("Lampa_ljud").GetComponents<AudioSource>()[1].Play();
        }
        if (racingcounter > 0 && racingcounter < 30)
        {
            GameObject.Find("Lampa 1").GetComponent<CanvasGroup>().alpha = 1f;
        }
        if (racingcounter > 30 && racingcounter < 60)
        {
            GameObject.Find("Lampa 1").GetComponent<CanvasGroup>().alpha = 0.2f;
            GameObject.Find("Lampa 2").GetComponent<CanvasGroup>().alpha = 1f;
        }
        if (racingcounter > 60 && racingcounter < 90)
        {
            GameObject.Find("Lampa 2").GetComponent<CanvasGroup>().alpha = 0.2f;
            GameObject.Find("Lampa 3").GetComponent<CanvasGroup>().alpha = 1f;
        }
        if (racingcounter > 90 && racingcounter < 120)
        {
            GameObject.Find("Lampa 3").GetComponent<CanvasGroup>().alpha = 0.2f;
            GameObject.Find("Lampa 4").GetComponent<CanvasGroup>().alpha = 1f;
        }
        // At GO the race and lap clocks start, the lap count is cleared and gate 1 is lit as the
        // first target.
        if (racingcounter == 90)
        {
            racingtimer = Time.time;
            lastlaptime = Time.time;
            lapcounter = 0;
            currentgate = 1;
            gatelight[currentgate].SetActive(true);
            gate[currentgate].SetActive(true);
        }
        // The position at step 20 is the reference; moving more than 0.8 units from it during
        // steps 21 to 89 is a false start that sets race to 3, which FixedUpdate resets on the
        // next step.
        if (racingcounter == 20)
        {
            gamm_position = GetComponent<Rigidbody>().transform.position;
        }
        Vector3 position = GetComponent<Rigidbody>().transform.position;		//Vector3
        if (racingcounter > 20 && racingcounter < 90)
        {
            if ((position - gamm_position).magnitude > 0.8)
            {
                timerobject.GetComponent<UnityEngine.UI.Text>().text = "False start";
                GameObject.Find("Lampa_ljud").GetComponents<AudioSource>()[2].Play();
                GameObject.Find("Lampa 1").GetComponent<CanvasGroup>().alpha = 0.2f;
                GameObject.Find("Lampa 2").GetComponent<CanvasGroup>().alpha = 0.2f;
                GameObject.Find("Lampa 3").GetComponent<CanvasGroup>().alpha = 0.2f;
                GameObject.Find("Lampa 4").GetComponent<CanvasGroup>().alpha = 0.2f;
                GameObject.Find("Lampa 5").GetComponent<CanvasGroup>().alpha = 1f;
                PlayerPrefs.SetInt("race", 3);
            }
        }
    }

    void detectgates()
    {
        numgates = 0;
        // Found gates are renamed to consecutive numbers so gaps close; with only Gate 1, Gate 3
        // and Gate 7 present they become Gate 1, 2 and 3 and numgates is 3.
        for (int g = 1; g <= 38; g = g + 1)
        {
            GameObject tempg = GameObject.Find("Gate " + g.ToString());		//GameObject
            if (tempg)
            {
                numgates = numgates + 1;
                tempg.name = "Gate " + numgates.ToString();
                gate[numgates] = tempg;
            }
        }
        for (int gt = 1; gt <= numgates; gt = gt + 1)
        {
            // The first child of each gate is its light; gates and lights stay hidden until a race
            // lights the current one.
            gatelight[gt] = gate[gt].transform.GetChild(0).gameObject;
            gatelight[gt].SetActive(false);
            gate[gt].SetActive(false);
        }
    }

    void precalculate_expo()
    {
        for (int i = 0; i <= 2000; i = i + 1)
        {
            // The curve blends a cube and a line by expo_ny, then multiplies by (1 - superexpo) /
            // (1 - |x| * superexpo); with both at 0.5, x = 0.5 gives 0.3125 * 0.5 / 0.75 = 0.208,
            // and x = 1 gives 1 for any superexpo below 1.
            float expo_input = (i - 1000) / 1000.0f;
            float expo_value = ((expo_input * expo_input * expo_input * expo_ny + expo_input * (1f - expo_ny)) * (1f - superexpo)) / (1f - (Mathf.Abs(expo_input) * superexpo));
            expovalue[i] = expo_value;
        }
    }

    void FixedUpdate()
    {
        // Reread every step so that menu changes apply at once; rate = rates * 0.5 + 0.5, so rates
        // 1 gives 1.0 and rates 3 gives 2.0.
        stabbe = PlayerPrefs.GetInt("stabilizer", 0);
        rates = PlayerPrefs.GetInt("rates", 1);
        rate = rates * 0.5f + 0.5f;
        gamlamusposition = musposition;
        musposition = Input.mousePosition;
        // Any mouse movement or click shows the cursor and the canvas; after 400 still steps (8 s)
        // they are hidden, but the canvas stays visible during a race.
        if (gamlamusposition != musposition || Input.GetMouseButtonDown(0) == true)
        {
            muscounter = 0;
            Cursor.visible = true;
            kanvasen.GetComponent<CanvasGroup>().alpha = 1f;
            GUImanager.canvasalpha = 1f;
        }
        else
        {
            muscounter = muscounter + 1;
        }
        if (muscounter == 400)
        {
            Cursor.visible = false;
            if (PlayerPrefs.GetInt("race", 0) != 1)
            {
                kanvasen.GetComponent<CanvasGroup>().alpha = 0f;
            }
        }
        // Race state 3 clears the lap list, hides every gate, restores the button text and returns
        // to state 0.
        if (PlayerPrefs.GetInt("race", 0) == 3)
        {
            GameObject.Find("Racebutton").transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = "Timed Race";
            GameObject.Find("laptimes").GetComponent<UnityEngine.UI.Text>().text = string.Empty;
            laptimestext = string.Empty;
            PlayerPrefs.SetInt("race", 0);
            racingcounter = 0;
            for (int g = 1; g <= numgates; g = g + 1)
            {
                gatelight[g].SetActive(false);
                gate[g].SetActive(false);
            }
            muscounter = 0;
        }
        if (PlayerPrefs.GetInt("race", 0) == 1 && diecounter < 1)
        {
            race();
        }
        // A scene with no gates cannot keep a race running.
        if (numgates == 0)
        {
            PlayerPrefs.SetInt("race", 0);
        }
        // While crashing, throttle is zeroed and all control and audio updates are skipped; the
        // reload happens when the counter reaches 1, 99 steps after die().
        if (diecounter > 0)
        {
            diecounter = diecounter - 1;
            throttle = 0;
            if (diecounter == 1)
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
            return;
        }
        if (tidsskala == 1)
        {
            deltatid = Time.deltaTime * 60;
        }
        if (tidsskala == 2)
        {
            deltatid = Time.deltaTime * 120;
        }
        // Bounds are reset each step and replaced by the terrain's size and position when a
        // terrain exists.
        txsize = 15000;
        tzsize = 15000;
        txpos = -5000;
        tzpos = -5000;
        GameObject terobj = GameObject.Find("Terrain");
        if (terobj != null)
        {
            Vector3 terrainsize = terobj.GetComponent<Terrain>().terrainData.size;		//Vector3
            Vector3 terrainpos = terobj.transform.position;		//Vector3
            txsize = terrainsize.x;
            tzsize = terrainsize.z;
            txpos = terrainpos.x;
            tzpos = terrainpos.z;
        }
        if (keyb_input == 0)
        {
            // For the first 21 steps throttle is held at 0 and on step 19 the stick's resting
            // value is recorded; thrust then stays 0 until the stick moves 0.1 from it, so a stick
            // left high at load does not launch the craft.
            if (counter < 21)
            {
                throttle = 0;
                counter = counter + 1;
                if (counter == 19)
                {
                    oldthrottle = player.GetAxisRaw(leftvert) / (leftvert_mul / 100.0f);
                }
            }
            else
            {
                throttle = player.GetAxisRaw(leftvert) / (leftvert_mul / 100.0f);
                // The movement test uses the scaled raw value before inversion and trim, which
                // matches how oldthrottle was read.
                if (throttle >= oldthrottle + 0.1f || throttle <= oldthrottle - 0.1f)
                {
                    throttlemoved = true;
                }
                if (leftvert_inverse == 1)
                {
                    throttle = -throttle;
                }
                throttle = throttle + leftvert_trim / 100.0f;
                if (throttle > 1f)
                {
                    throttle = 1f;
                }
                if (throttle < (-1f))
                {
                    throttle = -1f;
                }
                // With throttlezero 1 or mode 2 the full stick range -1..1 maps to 0..1, so a
                // centred stick gives 0.5; otherwise only the upper half gives thrust and a
                // centred stick gives 0.
                int throttlezero = PlayerPrefs.GetInt("throttlezero", 1);
                if (throttlezero == 1 || stabbe == 2)
                {
                    throttle = throttle * 0.5f + 0.5f;
                }
                if (throttlezero == 0 && stabbe != 2 && throttle <= 0)
                {
                    throttle = 0;
                }
                if (throttlemoved == false)
                {
                    throttle = 0;
                }
            }
        }
        if (keyb_input == 1)
        {
            // Touch modes 2 and 4 take throttle from the left touch stick and the others from the
            // right; touch throttle is mapped to 0..1 like the stick.
            int mode_touch = PlayerPrefs.GetInt("mode_touch", 2);
            if (mode_touch == 2 || mode_touch == 4)
            {
                throttle = MovementJoystick.GetAxis("Vertical");
            }
            else
            {
                throttle = MovementJoystickright.GetAxis("Vertical");
            }
            if (throttle > 1f)
            {
                throttle = 1f;
            }
            if (throttle < (-1f))
            {
                throttle = -1f;
            }
            throttle = throttle * 0.5f + 0.5f;
        }
        if (stabbe == 2 && keyb_input != 2)
        {
            // In mode 2 the stick's and touch stick's throttle becomes -1..1 again, allowing
            // reversed thrust; the keyboard's throttle is kept from step to step, so it is not
            // mapped again. The first positive throttle sets armed3d.
            throttle = throttle * 2 - 1;
        }
        if (stabbe == 2 && throttle > 0)
        {
            armed3d = 1;
        }
        // W and S change throttle by 0.02 per step and the value carries over between steps, so
        // going from 0 to full takes 50 steps (1 s).
        if (keyb_input == 2)
        {
            if (Input.GetKey(KeyCode.W) == true && throttle < 1)
            {
                throttle = throttle + 0.02f;
            }
            if (Input.GetKey(KeyCode.S) == true && throttle > 0)
            {
                throttle = throttle - 0.02f;
            }
        }
        // Thrust acts along the craft's own up axis and only below the ceiling height of 200;
        // above it gravity pulls the craft back down.
        if (GetComponent<Rigidbody>().transform.position.y < ceiling)
        {
            GetComponent<Rigidbody>().AddRelativeForce(Vector3.up * armed3d * throttle * throttlerate * deltatid);
        }
        // Ground effect: a ray from 0.1 above the craft along its down axis; within 1 unit of a
        // surface an extra push along the surface normal is added, scaled by (1 - distance)^5, for
        // example 0.031 of thrust at 0.5 units.
        Vector3 raypos = GetComponent<Rigidbody>().transform.position;		//Vector3
        Vector3 raydirection = -GetComponent<Rigidbody>().transform.up;		//Vector3
        raypos.y = raypos.y + 0.1f;
        Ray ray = new Ray(raypos, raydirection);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            float raydistance = hit.distance;
            Vector3 hitnormal = hit.normal;		//Vector3
            if (raydistance <= 1)
            {
                float raymul = 1f - raydistance;
                raymul = raymul * raymul * raymul * raymul * raymul;
                GetComponent<Rigidbody>().AddForce(hitnormal * armed3d * throttle * throttlerate * deltatid * raymul);
            }
        }
        // Outside scene index 7, within 10 units of a terrain edge a force of 100 inward plus 10
        // upward pushes the craft back.
        if (SceneManager.GetActiveScene().buildIndex != 7)
        {
            float pos_x = GetComponent<Rigidbody>().transform.position.x;
            float pos_z = GetComponent<Rigidbody>().transform.position.z;
            if (pos_x <= (txpos + 10))
            {
                GetComponent<Rigidbody>().AddForce(100.0f, 10.0f, 0f);
            }
            if (pos_x >= (txpos + txsize - 10))
            {
                GetComponent<Rigidbody>().AddForce(-100.0f, 10.0f, 0f);
            }
            if (pos_z <= (tzpos + 10))
            {
                GetComponent<Rigidbody>().AddForce(0f, 10.0f, 100.0f);
            }
            if (pos_z >= (tzpos + tzsize - 10))
            {
                GetComponent<Rigidbody>().AddForce(0f, 10.0f, -100.0f);
            }
        }
        if (keyb_input == 0)
        {
            // The leading minus and the default inversion of 1 cancel, so by default yaw follows
            // the raw axis divided by the scale.
            yaw = -player.GetAxisRaw(lefthoriz) / (lefthoriz_mul / 100.0f);
            if (lefthoriz_inverse == 1)
            {
                yaw = -yaw;
            }
            yaw = yaw + lefthoriz_trim / 100.0f;
            if (yaw > 1f)
            {
                yaw = 1f;
            }
            if (yaw < (-1f))
            {
                yaw = -1f;
            }
            // Dead zone setting 1, 2 or 3 zeroes inputs smaller than 0.09, 0.05 or 0.02; 0 applies
            // none.
            if (deadzone == 1 && yaw > -0.09 && yaw < 0.09)
            {
                yaw = 0f;
            }
            if (deadzone == 2 && yaw > -0.05 && yaw < 0.05)
            {
                yaw = 0f;
            }
            if (deadzone == 3 && yaw > -0.02 && yaw < 0.02)
            {
                yaw = 0f;
            }
        }
        if (keyb_input == 1)
        {
            int mode_touch = PlayerPrefs.GetInt("mode_touch", 2);
            // Touch yaw and aileron pick sticks by modes 1 and 2, while throttle and pitch pick by
            // modes 2 and 4, which gives the different stick layouts.
            if (mode_touch == 1 || mode_touch == 2)
            {
                yaw = MovementJoystick.GetAxis("Horizontal");
            }
            else
            {
                yaw = MovementJoystickright.GetAxis("Horizontal");
            }
            if (yaw > 1f)
            {
                yaw = 1f;
            }
            if (yaw < (-1f))
            {
                yaw = -1f;
            }
        }
        if (keyb_input == 2)
        {
            // Keyboard axes come from Unity's Input manager and are not clamped here; the index
            // clamp below limits them.
            yaw = Input.GetAxis("LeftHorizontal");
        }
        // Maps -1..1 onto table indices 0..2000, for example yaw 0.25 gives index 1250; the clamp
        // keeps trimmed or keyboard values inside the table.
        expovalueindex = (int)(yaw * 1000) + 1000;
        if (expovalueindex < 0)
        {
            expovalueindex = 0;
        }
        if (expovalueindex > 2000)
        {
            expovalueindex = 2000;
        }
        float yaw_with_expo = expovalue[expovalueindex];
        // Yaw uses the expo curve in every stabilizer mode; the torque also scales with yawrate,
        // rate and deltatid.
        GetComponent<Rigidbody>().AddRelativeTorque(Vector3.up * yaw_with_expo * yawrate * rate * deltatid * 0.922f);
        if (keyb_input == 0)
        {
            pitch = player.GetAxisRaw(rightvert) / (rightvert_mul / 100.0f);
            if (rightvert_inverse == 1)
            {
                pitch = -pitch;
            }
            pitch = pitch + rightvert_trim / 100.0f;
            if (pitch > 1f)
            {
                pitch = 1f;
            }
            if (pitch < (-1f))
            {
                pitch = -1f;
            }
            if (deadzone == 1 && pitch > -0.09 && pitch < 0.09)
            {
                pitch = 0f;
            }
            if (deadzone == 2 && pitch > -0.05 && pitch < 0.05)
            {
                pitch = 0f;
            }
            if (deadzone == 3 && pitch > -0.02 && pitch < 0.02)
            {
                pitch = 0f;
            }
        }
        if (keyb_input == 1)
        {
            int mode_touch = PlayerPrefs.GetInt("mode_touch", 2);
            if (mode_touch == 2 || mode_touch == 4)
            {
                pitch = MovementJoystickright.GetAxis("Vertical");
            }
            else
            {
                pitch = MovementJoystick.GetAxis("Vertical");
            }
            if (pitch > 1f)
            {
                pitch = 1f;
            }
            if (pitch < (-1f))
            {
                pitch = -1f;
            }
        }
        if (keyb_input == 2)
        {
            pitch = Input.GetAxis("RightVertical");
        }
        if (keyb_input == 0)
        {
            // Stick roll keeps the raw sign, while touch and keyboard roll are negated below.
            aileron = player.GetAxisRaw(righthoriz) / (righthoriz_mul / 100.0f);
            if (righthoriz_inverse == 1)
            {
                aileron = -aileron;
            }
            aileron = aileron + righthoriz_trim / 100.0f;
            if (aileron > 1f)
            {
                aileron = 1f;
            }
            if (aileron < (-1f))
            {
                aileron = -1f;
            }
            if (deadzone == 1 && aileron > -0.09 && aileron < 0.09)
            {
                aileron = 0f;
            }
            if (deadzone == 2 && aileron > -0.05 && aileron < 0.05)
            {
                aileron = 0f;
            }
            if (deadzone == 3 && aileron > -0.02 && aileron < 0.02)
            {
                aileron = 0f;
            }
        }
        if (keyb_input == 1)
        {
            int mode_touch = PlayerPrefs.GetInt("mode_touch", 2);
            if (mode_touch == 1 || mode_touch == 2)
            {
                aileron = -MovementJoystickright.GetAxis("Horizontal");
            }
            else
            {
                aileron = -MovementJoystick.GetAxis("Horizontal");
            }
            if (aileron > 1f)
            {
                aileron = 1f;
            }
            if (aileron < (-1f))
            {
                aileron = -1f;
            }
        }
        if (keyb_input == 2)
        {
            aileron = -Input.GetAxis("RightHorizontal");
        }
        // Any mode other than 0 is rate control: pitch and roll pass through the expo curve and
        // give torque proportional to the stick, scaled by 0.4 * cyclicrate.
        if (stabbe != 0)
        {
            expovalueindex = (int)(pitch * 1000) + 1000;
            if (expovalueindex < 0)
            {
                expovalueindex = 0;
            }
            if (expovalueindex > 2000)
            {
                expovalueindex = 2000;
            }
            float pitch_with_expo = expovalue[expovalueindex];
            expovalueindex = (int)(aileron * 1000) + 1000;
            if (expovalueindex < 0)
            {
                expovalueindex = 0;
            }
            if (expovalueindex > 2000)
            {
                expovalueindex = 2000;
            }
            float aileron_with_expo = expovalue[expovalueindex];
            GetComponent<Rigidbody>().AddRelativeTorque(Vector3.right * pitch_with_expo * 0.4f * cyclicrate * rate * deltatid);
            GetComponent<Rigidbody>().AddRelativeTorque(Vector3.forward * aileron_with_expo * 0.4f * cyclicrate * rate * deltatid);
        }
        // Mode 0 self-levels: the stick sets a target angle of up to selflevelingmaxangle, Euler
        // angles are shifted from 0..360 to -180..180, and torque is proportional to the error;
        // pitch 0.5 at 45 degrees with a current 350 (-10) gives an error of 32.5 and torque 32.5
        // * 0.15 * 1.2 = 5.85 at rate 1.
        if (stabbe == 0)
        {
            float pitcha = pitch * selflevelingmaxangle;
            float ailerona = aileron * selflevelingmaxangle;
            float pitchb = transform.localEulerAngles.x;
            float aileronb = transform.localEulerAngles.z;
            if (pitchb > 180f)
            {
                pitchb = pitchb - 360;
            }
            if (aileronb > 180f)
            {
                aileronb = aileronb - 360;
            }
            float pitchc = pitcha - pitchb;
            float aileronc = ailerona - aileronb;
            float constant = 0.15f * rate;
            GetComponent<Rigidbody>().AddRelativeTorque(pitchc * constant * deltatid, 0f, 0f);
            GetComponent<Rigidbody>().AddRelativeTorque(0f, 0f, aileronc * constant * deltatid);
        }
        // In scene index 7, falling below y = -1 counts as a crash; in other scenes nothing
        // happens there.
        if (GetComponent<Rigidbody>().transform.position.y < (-1f))
        {
            if (SceneManager.GetActiveScene().buildIndex == 7)
            {
                die();
                return;
            }
        }
        // Sound level follows effective thrust; in mode 2 reverse thrust is made positive so it
        // sounds the same as forward.
        float throttlemu = throttle * armed3d;
        if (stabbe == 2 && throttlemu <= 0)
        {
            throttlemu = -throttlemu;
        }
        float throttleaudiovol = throttlemu;
        float yawpitchrollplusaudiopitch1 = 0;
        float yawpitchrollplusaudiopitch2 = 0;
        // Positive yaw raises the pitch of source 0 and negative yaw that of source 1, by 0.3 at
        // full deflection.
        if (yaw > 0f)
        {
            yawpitchrollplusaudiopitch1 = yaw * 0.3f;
            yawpitchrollplusaudiopitch2 = 0f;
        }
        else
        {
            yawpitchrollplusaudiopitch1 = 0f;
            yawpitchrollplusaudiopitch2 = -yaw * 0.3f;
        }
        // Source 0 follows pitch and source 1 follows roll: volume = throttle * (0.5 + 0.2|stick|)
        // + 0.2|stick|, so half throttle with a centred stick gives volume 0.25 and source 0 pitch
        // 0.7 + 0.5 * 2 * 0.5 = 1.2.
        float yawpitchrollmovement = pitch * 0.4f;
        if (yawpitchrollmovement < 0f)
        {
            yawpitchrollmovement = -yawpitchrollmovement;
        }
        float movementaudiopluslegacy = yawpitchrollmovement;
        yawpitchrollmovement = yawpitchrollmovement * 0.5f + 0.5f;
        GetComponents<AudioSource>()[0].volume = throttleaudiovol * yawpitchrollmovement + movementaudiopluslegacy * 0.5f;
        GetComponents<AudioSource>()[0].pitch = 0.7f + throttlemu * 2 * yawpitchrollmovement + yawpitchrollplusaudiopitch1 + movementaudiopluslegacy * 0.7f;
        yawpitchrollmovement = aileron * 0.4f;
        if (yawpitchrollmovement < 0f)
        {
            yawpitchrollmovement = -yawpitchrollmovement;
        }
        movementaudiopluslegacy = yawpitchrollmovement;
        yawpitchrollmovement = yawpitchrollmovement * 0.5f + 0.5f;
        GetComponents<AudioSource>()[1].volume = throttleaudiovol * yawpitchrollmovement + movementaudiopluslegacy * 0.5f;
        GetComponents<AudioSource>()[1].pitch = 0.8f + throttlemu * 1.9f * yawpitchrollmovement + yawpitchrollplusaudiopitch2 + movementaudiopluslegacy * 0.7f;
        // Wind sound: the angle between velocity and thrust in degrees times 0.01 (zeroed when
        // both are 0.7 or slower) is weighted by throttle squared, plus 0.2 times the angular
        // change (capped at 3) and 0.03 times the angular speed; at full throttle, 90 degrees
        // gives 0.9.
        float screeg = 0;
        Vector3 velocity = GetComponent<Rigidbody>().velocity;        //Vector3
        Vector3 thrust = transform.up * throttle * 10;      //Vector3
        float angle = Vector3.Angle(velocity, thrust);
        angle = angle * 0.01f;
        if (velocity.magnitude <= 0.7 && thrust.magnitude <= 0.7)
        {
            angle = 0;
        }
        // The previous value must be saved before reading the new one, so the difference is the
        // change over one step.
        ang_vel_old = ang_vel;
        ang_vel = GetComponent<Rigidbody>().angularVelocity;      //Vector3
        float ang_acc = (ang_vel_old - ang_vel).magnitude;
        if (ang_acc > 3)
        {
            ang_acc = 3;
        }
        float scree = ang_acc * 0.2f + ang_vel.magnitude * 0.03f;
        screeg = angle;
        if (screeg < 0)
        {
            screeg = 0;
        }
        float screemul = throttlemu * throttlemu;
        GetComponents<AudioSource>()[3].volume = screeg * screemul + scree;
        GetComponents<AudioSource>()[3].pitch = 0.3f + screeg * screemul * 0.5f + scree * 1.1f;
    }
}
