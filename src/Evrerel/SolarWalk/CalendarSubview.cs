using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// A control used by CalendarView.
	/// </summary>
	public abstract class CalendarSubview : Control
	{
		bool _isInit;

		[SerializeField]
		CalendarView _calendarView;
		public CalendarView CalendarView { 
			get { return _calendarView; } 
			set { _calendarView = value; } 
		}

		/// <summary>
		/// Needs CalendarView to be assigned; with no view set, this throws.
		/// </summary>
		protected CalendarProvider Provider { get { return _calendarView.Provider; } }
		
		void Start()
		{
			Init();
		}
		
		/// <summary>
		/// Inits instance if it is not initialized yet.
		/// </summary>
		/// <returns>False if instance is already initialized.</returns>
		protected virtual bool Init()
		{
			if (_isInit)
			{
				return false;
			}

			_isInit = true;
			
			return true;
		}
		
		/// <summary>
		/// Called when subview content should be updated with new data from provider
		/// </summary>
		public virtual void UpdateData()
		{}

		/// <summary>
		/// Called just before the view is presented animated.
		/// </summary>
		/// <param name="previousView">Previous calendar view (can be null).</param>
		public virtual void WillBePresented(CalendarSubview previousView)
		{}
		
		/// <summary>
		/// Called just after the view is presented animated.
		/// </summary>
		/// <param name="previousView">Previous calendar view (can be null).</param>
		public virtual void DidPresented(CalendarSubview previousView)
		{}
		
		/// <summary>
		/// Called just before the view is dismissed animated.
		/// </summary>
		/// <param name="nextView">Next calendar view (can be null).</param>
		public virtual void WillBeDismissed(CalendarSubview nextView)
		{}
		
		/// <summary>
		/// Called just after the view is dismissed animated.
		/// </summary>
		/// <param name="nextView">Next calendar view (can be null).</param>
		public virtual void DidDismissed(CalendarSubview nextView)
		{}
	}
}
