/*
 * Global state that limits the available sky objects to a locked object and its children, and
 * raises lockChanged only when the lock changes. It also keeps an organization string that sets
 * variant flags.
 */
using Evrerel.MathLib;
using Evrerel.Sky;
using Evrerel.SolarWalk;
using UnityEngine;

static public class LockObjectManager
{
	static string _lockOrganization = "";
	static SkyObject _lockObject;
	static bool _isTalvato;
	public static event System.Action lockChanged;

	public static bool IsLocked
	{
		get { return LockObject != null; }
	}
	
	public static SkyObject LockObject
	{
		get { return _lockObject; }
		set
		{
			if (_lockObject != value)
			{
				_lockObject = value;
				lockChanged.Raise();
			}
		}
	}
	
	public static bool IsObjectAvailable(SkyObject obj)
	{
		if(!IsLocked)
			return true;
		if (obj == LockObject)
			return true;
		// Children are matched by their parent at the current Julian date, so availability can
		// change over time; only one level of parentage is checked.
		if (obj.GetParent(TimeManager.Instance.JD) == LockObject)
			return true;
		return false;
	}

	public static string LockOrganization
	{
		get { return _lockOrganization; }
		set
		{
			_lockOrganization = value;
			// A matching organization also keeps the screen awake; changing the value later does
			// not restore the sleep timeout.
			_isTalvato = _lockOrganization == "Talvato";
			if (_isTalvato)
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}

	public static bool IsTalvatoVersion
	{
		get { return _isTalvato; }
	}

	public static bool IsAdlerVersion
	{
		get { return _lockOrganization == "Adler"; }
	}

}
