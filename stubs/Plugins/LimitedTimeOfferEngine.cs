// Stands in for the limited-time-offer service: no offer is ever active.
using System;

public class LimitedTimeOfferEngine
{
	static LimitedTimeOfferEngine instance;

	public static LimitedTimeOfferEngine Instance
	{
		get
		{
			if (instance == null)
				instance = new LimitedTimeOfferEngine();
			return instance;
		}
	}

	public event Action OfferActiveChanged;

	public bool IsOfferActive
	{
		get { return false; }
	}

	/// <summary>
	/// An offer element (e.g. "SEARCH") shows only while an offer is active.
	/// </summary>
	public bool ShouldShowInterfaceElement(string element)
	{
		return IsOfferActive;
	}
}
