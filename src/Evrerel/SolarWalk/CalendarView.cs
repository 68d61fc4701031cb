/*
 * Hosts calendar subviews on a navigation stack and slides between them horizontally. Present and
 * dismiss calls push or pop the top subview and run the Will/Did hooks on both the incoming and
 * outgoing views. The animated variants defer the push or pop to the animation's finish callback,
 * while Update drives the slide each frame. Panel open and close events are forwarded to the top
 * subview. A successful provider data request refreshes every subview on the stack.
 * CalendarListItemClickedEventArgs carries the index of a clicked list row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.MathLib;

namespace Evrerel.SolarWalk
{
	public class CalendarListItemClickedEventArgs : EventArgs
	{
		public CalendarListItemClickedEventArgs(int i)
		{
			Index = i;
		}
		
		
		public int Index { get; private set; }
	}

	public class CalendarView : Panel
	{
		[SerializeField]
		ClippingPanel _listClippingPanel;
		public ClippingPanel ListClippingPanel { get { return _listClippingPanel; } }
		
		[SerializeField]
		ClippingPanel _navigationClippingPanel;
		

		[SerializeField]
		Control _waitWheel;
		public Control WaitWheel { get { return _waitWheel; } protected set { _waitWheel = value; } }
		

		/// <summary>
		/// Lets a subview fit the shared clipping panel to its visible list.
		/// </summary>
		public void LayoutListClippingPanel(Vector2 borderMin, Vector2 borderMax)
		{
			_listClippingPanel.BorderMin = borderMin;
			_listClippingPanel.BorderMax = borderMax;
		}


		/// <summary>
		/// The pair of subviews being slid. They are set by the animated present and dismiss calls
		/// and cleared in Update once the animation stops.
		/// </summary>
		CalendarSubview _leftAnimatedControl;
		CalendarSubview _rightAnimatedControl;

		AnimatedFloat _animation = new AnimatedFloat();
		
		[SerializeField] float _animationTime = 1f;
		
		bool _isInit;
		
		protected bool IsAnimating { get { return _animation.Processing; } }

		CalendarProvider _provider;

		// first is the bottom, last is the top
		List<CalendarSubview> _navigationStack = new List<CalendarSubview>();
		protected List<CalendarSubview> NavigationStack { get { return _navigationStack; } }

		

		public CalendarProvider Provider
		{
			get
			{
				return _provider;
			}
			// Moves the DataRequestFinished subscription from the old provider to the new one,
			// then refreshes all subviews at once.
			set
			{
				if (_provider != null)
				{
					_provider.DataRequestFinished -= DataRequestFinished;
				}
				
				_provider = value;
				
				_provider.DataRequestFinished += DataRequestFinished;
				
				UpdateData();
			}
		}
		
		

		void Start()
		{
			Init();
		}
		
		public override void Update()
		{
			base.Update();

			if (_animation.Processing)
			{
				// Repositions both views for the current progress each frame. The stack itself is
				// changed by the OnFinish callback set in PresentAnimated or DismissAnimated.
				float progress = _animation.Update(Time.deltaTime);
				UpdatePresentDismissAnimation(progress);

				if (!_animation.Processing)
				{
					_leftAnimatedControl = null;
					_rightAnimatedControl = null;
				}
			}
		}
		
		public override void WillOpen()
		{
			base.WillOpen();

			if (_navigationStack.Count > 0)
			{
				_navigationStack[_navigationStack.Count - 1].WillBePresented(null);
			}
		}

		public override void DidOpen()
		{
			base.DidOpen();

			if (_navigationStack.Count > 0)
			{
				_navigationStack[_navigationStack.Count - 1].DidPresented(null);
			}
		}

		public override void WillClose()
		{
			base.WillClose();
			
			if (_navigationStack.Count > 0)
			{
				_navigationStack[_navigationStack.Count - 1].WillBeDismissed(null);
			}
		}

		public override void DidClose()
		{
			base.DidClose();

			if (_navigationStack.Count > 0)
			{
				_navigationStack[_navigationStack.Count - 1].DidDismissed(null);
			}
		}

		public override void OnBackButtonPressed()
		{
			BackHandler();
		}
		
		/// <summary>
		/// With more than one subview, a top view that is not an event view is popped with
		/// animation, while an event view handles back itself. With one subview or none, the whole
		/// panel closes.
		/// </summary>
		void BackHandler()
		{
			if (NavigationStack.Count > 1)
			{
				if (NavigationStack[NavigationStack.Count - 1] is CalendarEventView == false)
				{
					DismissAnimated();
				}
				else
				{
					var ctrl = NavigationStack[NavigationStack.Count - 1];
					if (ctrl is CalendarGeneralEventView)
					{
						(ctrl as CalendarGeneralEventView).OnBackButtonPressed();
					}
					else
					{
						(ctrl as CalendarEventView).OnBackButtonPressed();
					}
				}
			}
			else
			{
				Close();
			}
		}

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
		/// Value 0 leaves the left view in place with the right view one full width to its right;
		/// value 1 shows the right view in place with the left view one width off to the left. For
		/// example, width 800 at 0.25 gives left borders -200 and 200 and right borders 600 and
		/// -600.
		/// </summary>
		void UpdatePresentDismissAnimation(float animatedValue)
		{
			float width = get_size(true).x;
			
			_leftAnimatedControl.BorderMin = new Vector2(-width * animatedValue, _leftAnimatedControl.BorderMin.y);
			_leftAnimatedControl.BorderMax = new Vector2(width * animatedValue, _leftAnimatedControl.BorderMax.y);
			
			_rightAnimatedControl.BorderMin = new Vector2(width * (1f - animatedValue), _rightAnimatedControl.BorderMin.y);
			_rightAnimatedControl.BorderMax = new Vector2(-width * (1f - animatedValue), _rightAnimatedControl.BorderMax.y);
		}

		/// <summary>
		/// Public entry point that refreshes every subview on the stack.
		/// </summary>
		public void ResetContent()
		{
			UpdateData();
		}
		
		protected virtual void UpdateData()
		{
			Init();

			foreach (CalendarSubview ctrl in _navigationStack)
			{
				ctrl.UpdateData();
			}
		}
		
		/// <summary>
		/// Returns false while an animation runs or when the stack is empty. The new view is
		/// activated, told it will be presented and given fresh data, and the slide starts at 0.
		/// The push happens only in the finish callback, so the old view stays on top during the
		/// slide.
		/// </summary>
		public bool PresentAnimated(CalendarSubview childControl)
		{
			if (_animation.Processing)
			{
				return false;
			}
			
			if (_navigationStack.Count < 1)
			{
				return false;
			}
			
			_leftAnimatedControl = _navigationStack[_navigationStack.Count - 1];
			_rightAnimatedControl = childControl;

			_rightAnimatedControl.SetActive(true);
			_rightAnimatedControl.WillBePresented(_leftAnimatedControl);
			_rightAnimatedControl.UpdateData();
			_leftAnimatedControl.WillBeDismissed(_rightAnimatedControl);
			
			_animation.OnFinish = delegate()
			{
				_rightAnimatedControl.DidPresented(_leftAnimatedControl);
				_leftAnimatedControl.DidDismissed(_rightAnimatedControl);
				_leftAnimatedControl.SetActive(false);

				_navigationStack.Add(_rightAnimatedControl);
			};
			UpdatePresentDismissAnimation(0);
			_animation.StartAnimation(1, 0, Curve.Linear, _animationTime);
			
			
			return true;
		}
		
		/// <summary>
		/// Needs at least two views, so this call never pops the bottom view. The view below the
		/// top is reactivated and the slide starts at 1 before it moves back in. Unlike presenting,
		/// it gets no UpdateData, and the pop happens in the finish callback.
		/// </summary>
		public bool DismissAnimated()
		{
			if (_animation.Processing)
			{
				return false;
			}
			
			if (_navigationStack.Count < 2)
			{
				return false;
			}

			_rightAnimatedControl = _navigationStack[_navigationStack.Count - 1];
			_leftAnimatedControl = _navigationStack[_navigationStack.Count - 2];
			
			_leftAnimatedControl.SetActive(true);
			_leftAnimatedControl.WillBePresented(_rightAnimatedControl);
			_rightAnimatedControl.WillBeDismissed(_leftAnimatedControl);
			
			_animation.OnFinish = delegate()
			{
				_leftAnimatedControl.DidPresented(_rightAnimatedControl);
				_rightAnimatedControl.DidDismissed(_leftAnimatedControl);
				_rightAnimatedControl.SetActive(false);

				_navigationStack.RemoveAt(_navigationStack.Count - 1);
			};
			UpdatePresentDismissAnimation(1);
			_animation.StartAnimation(0, 1, Curve.Linear, _animationTime);
			
			
			return true;
		}

		
		/// <summary>
		/// Runs the same hook sequence as PresentAnimated back to back. It zeroes the new view's
		/// borders so the view sits in place without sliding.
		/// </summary>
		public bool PresentWithoutAnimation(CalendarSubview childControl)
		{
			if (_animation.Processing)
			{
				return false;
			}
			
			if (_navigationStack.Count < 1)
			{
				return false;
			}

			CalendarSubview left = _navigationStack[_navigationStack.Count - 1];
			CalendarSubview right = childControl;
			
			right.SetActive(true);
			right.WillBePresented(left);
			right.UpdateData();
			left.WillBeDismissed(right);

			right.BorderMin = right.BorderMax = Vector2.zero;
			
			right.DidPresented(left);
			left.DidDismissed(right);
			
			left.SetActive(false);
			
			_navigationStack.Add(right);
			
			return true;
		}

		/// <summary>
		/// The dismissal counterpart: the revealed view's borders are zeroed, the hooks run
		/// immediately and the top view is popped at once.
		/// </summary>
		public bool DismissWithoutAnimation()
		{
			if (_animation.Processing)
			{
				return false;
			}
			
			if (_navigationStack.Count < 2)
			{
				return false;
			}
			
			CalendarSubview right = _navigationStack[_navigationStack.Count - 1];
			CalendarSubview left = _navigationStack[_navigationStack.Count - 2];
			
			left.SetActive(true);
			left.WillBePresented(right);
			right.WillBeDismissed(left);

			left.BorderMin = left.BorderMax = Vector2.zero;
			
			left.DidPresented(right);
			right.DidDismissed(left);
			
			right.SetActive(false);

			_navigationStack.RemoveAt(_navigationStack.Count - 1);
			
			return true;
		}
		
		/// <summary>
		/// Works only on an empty stack. The first view gets null as its previous view, and no
		/// dismissal hooks run because nothing lies beneath it.
		/// </summary>
		public bool PresentInitialWithoutAnimation(CalendarSubview childControl)
		{
			if (_animation.Processing)
			{
				return false;
			}
			
			if (_navigationStack.Count > 0)
			{
				return false;
			}

			childControl.SetActive(true);
			childControl.WillBePresented(null);
			childControl.UpdateData();

			childControl.BorderMin = childControl.BorderMax = Vector2.zero;
			
			childControl.DidPresented(null);

			_navigationStack.Add(childControl);

			return true;
		}
		
		/// <summary>
		/// Returns null in this class; being virtual, it can be overridden to look up a subview by
		/// type and optional name.
		/// </summary>
		public virtual T GetCalendarSubview<T>(string name = null) where T : class
		{
			return null;
		}
		
		
		
		/// <summary>
		/// Failed requests leave the subviews unchanged.
		/// </summary>
		void DataRequestFinished(object sender, CalendarDataRequestFinishedEventArgs e)
		{
			if (e.Success)
			{
				UpdateData();
			}
		}
	}
}
