/*
 * At start, sets the sky manager's global sky to a fresh copy of the high or low sky, chosen by
 * device quality.
 */
using UnityEngine;
using mset;
public class AdjustMarmoset : MonoBehaviour {

    public SkyManager mng;
    public Sky lowSky;
    public Sky hiSky;

    // Use this for initialization
    void Start () {
        // A quality of 5 or more picks hiSky; anything lower picks lowSky.
        if (Evrerel.Device.Quality >= 5)
        {
            mng.GlobalSky = Instantiate(hiSky);
        }
        else
        {
            mng.GlobalSky = Instantiate(lowSky);
        }
    }
	
}
