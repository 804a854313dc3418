/*
 * Builds a random course in Awake from a saved seed. It places trees in an outer ring, a chain of
 * gate and port pairs on the terrain, the quad and ground camera behind gate 1, a flag on the last
 * gate, and cone trails through the gates. A 41x41 grid keeps items out of each other's cells. The
 * latest_ fields pass each placed gate's position and facing on to the next placement.
 */
using UnityEngine;

public class generatorscript : MonoBehaviour {

	GameObject quaden;
	GameObject port;
	GameObject gate;
	GameObject cone;
	GameObject tree;

	int numgates = 5;
	int size;

	int rot;
	float xpos, ypos, zpos;

	/// <summary>
	/// Cell contents: 0 is free, a gate number marks a gate, 100 the quad, 101 the ground camera,
	/// and 1000 the runway reserved around the quad.
	/// </summary>
	int[,] grid = new int[41,41];
	bool checkingbehind;

	float avst;
	Vector3 latest_pos;
	Vector3 latest_riktning;
	float latest_rot;

	/// <summary>
	/// Unjittered gate positions and facings, indexed by gate number. placecones also writes slots
	/// 0 and numgates+1, so numgates can be at most 36.
	/// </summary>
	Vector3[] gatepos = new Vector3[38];
	Vector3[] gatenormal = new Vector3[38];

	/// <summary>
	/// Cells are 20 units wide: index = (int)(20 + (v + 10) / 20), clamped to 0..40. So x = -10 and
	/// x = 0 fall in cell 20, and x = 10 in cell 21. setgrid uses the same mapping.
	/// </summary>
	int checkgrid(float xpo, float zpo)
	{
		int xpos = (int)(20 + (xpo + 10) / 20);
		int zpos = (int)(20 + (zpo + 10) / 20);
		if (xpos < 0)
			xpos = 0;
		if (xpos > 40)
			xpos = 40;
		if (zpos < 0)
			zpos = 0;
		if (zpos > 40)
			zpos = 40;
					
		return(grid[xpos, zpos]);
	}

	void setgrid(float xpo, float zpo, int value)
	{
		int xpos = (int)(20 + (xpo + 10) / 20);
		int zpos = (int)(20 + (zpo + 10) / 20);
		if (xpos < 0)
			xpos = 0;
		if (xpos > 40)
			xpos = 40;
		if (zpos < 0)
			zpos = 0;
		if (zpos > 40)
			zpos = 40;
					
		grid[xpos, zpos] = value;
	}

	/// <summary>
	/// Returns false, with nothing created, in four cases: the point is outside ±180; its cell is
	/// taken; checkbehind is set and the point lies over 60 degrees off the last gate's facing; or
	/// the ray cast down from height 99 hits something other than Terrain.
	/// </summary>
	bool placegate(int nummer, float xpo, float ypo, float zpo, int rotat, bool checkbehind)
	{
		if (xpo<-180 || xpo>180 || zpo<-180 || zpo>180)
			return(false);

		int res = checkgrid (xpo, zpo);

		if (res != 0)
			return(false);

		if (checkbehind) {

			Vector3 testvektor = new Vector3 (xpo, ypo, zpo) - latest_pos;
			float behindangle = Vector3.Angle (latest_riktning, testvektor);
			if (behindangle > 60)
				return (false);
		}

		// Except for the last gate, an outward-facing gate beyond ±130 is turned to face inward,
		// so the next gate, placed along this facing, stays in bounds.
		if (nummer!=numgates) {
		
			if (xpo < -130 && rotat == 270)
				rotat = 90;
		
			if (xpo > 130 && rotat == 90)
				rotat = 270;
		
			if (zpo < -130 && rotat == 180)
				rotat = 0;
		
			if (zpo > 130 && rotat == 0)
				rotat = 180;
			
		}
				

		Vector3 tmp = new Vector3(xpo, 99.0f, zpo);
		Vector3 dir = new Vector3(0.0f, -1.0f, 0.0f);
		Ray ray = new Ray(tmp, dir); 
		RaycastHit hit;
		if(Physics.Raycast(ray, out hit)) {
			if(hit.collider.gameObject.name != "Terrain")
			{
				return(false);
			}
			else{tmp.y = hit.point.y + ypo;}

			
		}

		Object porten = Instantiate (port, tmp , Quaternion.Euler(0, rotat, 0));
		Object gaten = Instantiate (gate, tmp , Quaternion.Euler(0, rotat, 0));
		porten.name = "Port " + nummer;
		gaten.name = "Gate " + nummer;

		setgrid (tmp.x, tmp.z, nummer);
		latest_pos = tmp;
		latest_rot = rotat;
		GameObject gaten1 = GameObject.Find ("Gate " + nummer);
		// The facing is read before the jitter below, so later gates and cones follow the exact
		// right-angle direction.
		latest_riktning = gaten1.transform.forward;

		gatepos [nummer] = tmp;
		gatenormal [nummer] = gaten1.transform.forward;
		
		// Integer Range excludes its maximum, so offsets are -3 to 2 on x and z and 0 on y. Gate
		// and Port get the same jitter.
		Vector3 riktning = new Vector3 (Random.Range(-3,3), Random.Range(0,1), Random.Range(-3,3));
		Vector3 rottning = new Vector3(Random.Range(-3, 3), Random.Range(-12, 12), Random.Range(-3, 3));

		gaten1.transform.position = gaten1.transform.position + riktning;
		gaten1.transform.rotation =  Quaternion.Euler (0, rotat, 0) * Quaternion.Euler (rottning);

		gaten1 = GameObject.Find ("Port " + nummer);
		gaten1.transform.position = gaten1.transform.position + riktning;
		gaten1.transform.rotation =  Quaternion.Euler (0, rotat, 0) * Quaternion.Euler (rottning);
		
		// gaten1 now refers to the Port; ground-level gates (ypo 3.6) lose its middle bar.
		if (ypo < 4) {
			gaten1.transform.Find("middlebar").gameObject.SetActive(false);
		}
		return(true);
	}

	/// <summary>
	/// Puts the quad 20, 40 or 60 units behind the latest gate, which is gate 1 when Awake calls
	/// it. It marks a cell every 10 units from 20 ahead of the gate back to the quad, so no later
	/// gate lands on that runway.
	/// </summary>
	void placequad()
	{
		quaden.transform.rotation = Quaternion.Euler (0, latest_rot, 0);
		int back = UnityEngine.Random.Range (1, 4);
		Vector3 xyz = latest_pos - quaden.transform.forward * (back * 20);
		Vector3 dir = new Vector3(0.0f, -1.0f, 0.0f);
		Ray ray = new Ray(xyz + new Vector3(0, 99, 0), dir); 
		RaycastHit hit;
		if(Physics.Raycast(ray, out hit)) {
			xyz.y = hit.point.y + 0.1f;
}
		quaden.transform.position = xyz;
		setgrid (xyz.x, xyz.z, 100);

		for (int i = -2; i<= back * 2; i++) {
			Vector3 vektorn = latest_pos - quaden.transform.forward * (float)(i) * 10.0f;
			if (checkgrid(vektorn.x, vektorn.z) == 0)
				setgrid (vektorn.x, vektorn.z, 1000);
			}

		quaden.transform.rotation = Quaternion.Euler (0, latest_rot + UnityEngine.Random.Range(-10f, 10f), 0);
		GameObject cg = GameObject.Find("CameraGround");
		Vector3 cpos = xyz - quaden.transform.forward * 10 + new Vector3(1.0f, 3.0f, 0.0f);
		cg.transform.position = cpos;
		if (checkgrid (cpos.x, cpos.z) == 0)
			setgrid (cpos.x, cpos.z, 101);

	}
	/// <summary>
	/// Drops one cone at x,z on the terrain, tilted to the surface normal; no cone is placed when
	/// the ray hits another collider.
	/// </summary>
	void placecone(float xp, float zp)
	{

		Vector3 upp = new Vector3 (0.0f, 0.0f, 0.0f);
		Vector3 tmp = new Vector3(xp, 99.0f, zp);
		Vector3 dir = new Vector3(0.0f, -1.0f, 0.0f);
		Ray ray = new Ray(tmp, dir); 
		RaycastHit hit;
		if(Physics.Raycast(ray, out hit))
		{
			if(hit.collider.gameObject.name != "Terrain")
			{
				return;
			}
			else{
				tmp.y = hit.point.y;
				upp = hit.normal;
			}
			
			
		}

		Object konen = Instantiate (cone, tmp , Quaternion.FromToRotation(Vector3.up, upp));
		konen.name = "Cone";

	}

	void placecones()
	{
		// Copying gate 1 into both ends makes the trail start just before gate 1 and loop back
		// through it.
		gatepos [0] = gatepos [1];
		gatenormal [0] = gatenormal [1];
		gatepos [numgates +1] = gatepos [1];
		gatenormal [numgates + 1] = gatenormal [1];

		int steps;

		Vector3 current = gatepos[0] - gatenormal[0] * 5;
		Vector3 target;
		Vector3 dir;
		Vector3 force = new Vector3(0, 0, 0);
		for (int i = 1; i <= numgates + 1; i++) {

			steps = 0;
			current.y = 0;
			target = gatepos[i] - gatenormal[i] * 7;
			target.y = 0;
			do {
				steps++;
				dir = target - current;
				dir.y = 0;
				// Force is never reset, so heading carries across legs and gates and bends the
				// trail. Example: at rest, with the target 20 away, force becomes 10 and is capped
				// to 4, so cones fall 4 apart. A leg ends within 5 units of its target or after 50
				// cones.
				force += dir * 0.5f;
				if (force.magnitude > 4)
					force = force.normalized * 4;
				current += force;
				placecone (current.x, current.z);
					
			} while(dir.magnitude > 5 && steps<50);

			steps = 0;

			target = gatepos[i] + gatenormal[i] * 7;

			current.y = 0;
			target.y = 0;

			do {
				steps++;
				dir = target - current;
				
				force += dir * 0.5f;
				if (force.magnitude > 5)
					force = force.normalized * 5;
				if (force.magnitude < 1)
					force = force.normalized * 1;

				current += force;
				placecone (current.x, current.z);
				
			} while(dir.magnitude > 5 && steps<50);

		} //for-loop

	} //end placecones

	/// <summary>
	/// Scatters 0 to 49 copies of Tree 1 or Tree 2 at whole-number points 200 to 300 units from the
	/// origin, outside the ±180 gate area. Each tree is sunk up to 20 units and enlarged by 1 to 2
	/// per axis.
	/// </summary>
	void placetrees()
	{
		int numtrees = UnityEngine.Random.Range (0, 50);

		GameObject t1;
		GameObject t2;

		t1 = GameObject.Find ("Tree 1");
		t2 = GameObject.Find ("Tree 2");

		for (int i = 1; i <= numtrees; i++) {
			if (UnityEngine.Random.Range (0, 2) == 0)
				tree = t1;
			else
				tree = t2;
			do {
				xpos = UnityEngine.Random.Range (-300, 300);
				zpos = UnityEngine.Random.Range (-300, 300);
				avst = Mathf.Sqrt (xpos * xpos + zpos * zpos);
			} while (avst < 200 || avst>300);

			ypos = UnityEngine.Random.Range (-20f, 0f);
			rot = UnityEngine.Random.Range (0, 360);

			Vector3 tmp = new Vector3 (xpos, 99, zpos);
			Vector3 dir = new Vector3 (0.0f, -1.0f, 0.0f);
			Ray ray = new Ray (tmp, dir); 
			RaycastHit hit;
			if ((Physics.Raycast (ray, out hit))) {
				tmp.y = hit.point.y + ypos;
				if (hit.collider.gameObject.name == "Terrain") {

					Object tre = Instantiate (tree, tmp, Quaternion.Euler(0, rot, 0));
					tre.name = "Tree " + i;
					GameObject tre2 = (GameObject)tre;
					float skx = UnityEngine.Random.Range (1.0f, 2.0f);
					float sky = UnityEngine.Random.Range (1.0f, 2.0f);
					tre2.transform.localScale += new Vector3 (skx, sky, skx);

				}
			}
		}
	}

	void Awake()
	{
		Random.InitState (PlayerPrefs.GetInt("random_seed", 162972199));
		
		port = GameObject.Find ("Port");
		gate = GameObject.Find ("Gate");
		cone = GameObject.Find ("Cone");
		quaden = GameObject.Find ("qav250");

		placetrees ();


	
		size=UnityEngine.Random.Range (2, 9);

		int i = 0;
		bool placed;
		do {
			i++;
			// First gate: up to 40 tries on the 20-unit lattice from -100 to 80, each with a
			// heading that is a multiple of 90.
			xpos = Random.Range (-5, 5) * 20;
			zpos = Random.Range (-5, 5) * 20;
			rot = Random.Range (0, 4) * 90;

		} while (!(placed = placegate (1, xpos, 3.6f, zpos, rot, false)) && (i<40));
		if (!placed)
		{Debug.Log ("failed to put the first gate");}
	
		placequad ();

		for (int k = 2; k <= numgates; k++) {
		
			i = 0;
			do {
				i++;
				// For 14 tries, the gate goes dist steps of 20 ahead and -dist+1 to dist-2 steps
				// sideways. dist runs from 2 to 1 + size/2, and size from 2 to 8. For example,
				// dist 3 and dist2 1 give 60 ahead and 20 aside.
				if (i <= 14) {
					checkingbehind = true;
					Vector3 newpos = latest_pos;
					int dist = UnityEngine.Random.Range (2, 2 + size / 2);
					newpos = latest_pos + latest_riktning * dist * 20;
					Vector3 sidled = Quaternion.Euler (0, 90, 0) * latest_riktning;
					float dist2 = UnityEngine.Random.Range (-dist + 1, dist - 1);
					newpos = newpos + sidled * (int)(dist2 * 20);
					xpos = newpos.x;
					zpos = newpos.z;
					ypos = 3.6f;
				}
				// Later tries drop the angle rule and pick any lattice spot within about size/2+1
				// steps of the last gate.
				if (i > 14) {
					checkingbehind = false;
					xpos = latest_pos.x + UnityEngine.Random.Range (-size / 2 - 1, size / 2 + 1) * 20;
					zpos = latest_pos.z + UnityEngine.Random.Range (-size / 2 - 1, size / 2 + 1) * 20;
					ypos = 3.6f;
				}
				if (UnityEngine.Random.Range (0, 5) == 1)
					ypos = 11.0f;
				rot = UnityEngine.Random.Range (0, 4) * 90;

				// The last gate faces gate 1 along the axis with the larger gap; for example, gate
				// 1 at greater x gives rot 90.
				if (k == numgates) {
					GameObject vorigagate = GameObject.Find ("Gate 1");
					Vector3 ygap = new Vector3 (xpos, ypos, zpos) - vorigagate.transform.position;
					if (Mathf.Abs (ygap.x) > Mathf.Abs (ygap.z)) {
						if (ygap.x < 0)
							rot = 90;
						if (ygap.x >= 0)
							rot = 270;
					} else {
						if (ygap.z < 0)
							rot = 0;
						if (ygap.z >= 0)
							rot = 180;
					}
				}

			} while (!(placed = placegate (k, xpos, ypos, zpos, rot, checkingbehind)) && (i < 40));
			// A failed gate ends Awake here, so there is no flag, no cones, and the templates stay
			// visible.
			if (!placed) {
				Debug.Log ("failed to place gate");
				return;
			}
		} // end for

		GameObject finishgate = GameObject.Find ("Gate " + numgates);
		GameObject flagga = GameObject.Find ("Flagga");
		flagga.transform.position = finishgate.transform.position;
		flagga.transform.rotation = finishgate.transform.rotation;

		placecones ();

		// Templates are hidden only now because every Instantiate above copies them.
		port.SetActive (false);
		gate.SetActive (false);
		cone.SetActive (false);

	}
	void Start () {

	}
	
	void Update () {
	

	}
}
