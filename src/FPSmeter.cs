/*
 * Shows a top-left average frame rate and, when extended is set, buttons that toggle scene objects
 * found by path in Start; the average is recomputed every 100 frames and reads 0 until then.
 */
using UnityEngine;
using System.Collections.Generic;

public class FPSmeter : MonoBehaviour {
	public bool extended = false;

	void Awake() {
	}

	private string[] names = {
		"Sky",
		"Sky/Belts",
		"Sky/Stars",
		"Sky/Gala",
		"Sky/Solar",
		"Sky/Trajectories",
		"Captions",
		"Selection",
		"PanelManager",
		"Interface",
		"CamerasEffects",
		"BlurScreen",
		"SkyViewer",
	};

	List<GameObject> objects = new List<GameObject>();

	// Use this for initialization
	void Start() {
		foreach (string s in names) {
			GameObject o = GameObject.Find(s);
			// Missing objects are logged and skipped.
			if (o == null) {
				Debug.LogWarning("DONT FIND " + s);
				continue;
			}
			objects.Add (o);
		}
	}

	double FPS = 0;
	double sumDT = 0;
	int countDT = 0;

	// Update is called once per frame
	void Update() {
		var dt = Time.deltaTime;

		// Zero or huge frame times are skipped.
		if (dt > 0 && dt < 50) {
			if (countDT >= 100) {

				// Example: 100 frames summing to 2 seconds gives 50.
				FPS = countDT / sumDT;
				sumDT = 0;
				countDT = 0;
			}
			sumDT += dt;
			countDT++;
		}
	}

	void OnGUI() {
		GUI.Box (new Rect (0, 0, 200, 20), "FPS avr: " + FPS.ToString ());

		if (extended) {
			int x = 0;
			int y = 20;

			foreach (GameObject o in objects) {
				if (GUI.Button (new Rect (x, y, 200, 40), o.name + " " + o.activeSelf)) {
					o.SetActive (! o.activeSelf);
				}
				y += 40;

				// Wraps to a new 200-wide column before buttons pass the screen bottom.
				if (y > Screen.height - 40) {
					y = 20;
					x += 200;
				}
			}
		}
	}

}
