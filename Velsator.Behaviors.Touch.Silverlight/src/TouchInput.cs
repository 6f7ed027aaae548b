/*
 * Turns the application-wide touch frame into events for one element while the behavior is
 * attached. OnAttached subscribes to Touch.FrameReported and OnDetaching unsubscribes. Each
 * frame's points, taken relative to AssociatedObject, go out first as one batch through
 * TouchReported and then one at a time by action. The two EventArgs classes carry those points;
 * their constructors are internal, so only this assembly creates them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Velsator.Behaviors.Touch.Silverlight
{
	public class TouchReportedEventArgs : EventArgs
	{
		private IEnumerable<TouchPoint> _touchPoints;

		internal TouchReportedEventArgs(IEnumerable<TouchPoint> touchPoints)
		{
			TouchPoints = touchPoints;
		}

		public IEnumerable<TouchPoint> TouchPoints
		{
			get { return _touchPoints; }
			private set { _touchPoints = value; }
		}
	}

	public class TouchEventArgs : EventArgs
	{
		private TouchPoint _touchPoint;

		internal TouchEventArgs(TouchPoint touchPoint)
		{
			TouchPoint = touchPoint;
		}

		public TouchPoint TouchPoint
		{
			get { return _touchPoint; }
			private set { _touchPoint = value; }
		}
	}

	/// <summary>
	/// While attached, raises each touch frame of the application with its touch points taken
	/// relative to the associated element, then one event per touch point by its action.
	/// </summary>
	public class TouchInput : Behavior<FrameworkElement>
	{
		/// <summary>
		/// Each event starts with an empty delegate, so raising it without a null check works when
		/// nobody subscribed.
		/// </summary>
		public event EventHandler<TouchReportedEventArgs> TouchReported = delegate { };
		public event EventHandler<TouchEventArgs> TouchDown = delegate { };
		public event EventHandler<TouchEventArgs> TouchMove = delegate { };
		public event EventHandler<TouchEventArgs> TouchUp = delegate { };

		protected override void OnAttached()
		{
			base.OnAttached();
			System.Windows.Input.Touch.FrameReported += TouchFrameReported;
		}

		protected override void OnDetaching()
		{
			base.OnDetaching();
			System.Windows.Input.Touch.FrameReported -= TouchFrameReported;
		}

		void TouchFrameReported(object sender, TouchFrameEventArgs e)
		{
			// Positions in the returned points are relative to AssociatedObject, not the
			// application root.
			TouchPointCollection touchPoints = e.GetTouchPoints(AssociatedObject);
			TouchReported(this, new TouchReportedEventArgs(touchPoints));
			foreach (TouchPoint touchPoint in touchPoints)
			{
				// Down and Move are tested explicitly; any other action, including Up, goes to
				// TouchUp.
				if (touchPoint.Action == TouchAction.Down)
					TouchDown(this, new TouchEventArgs(touchPoint));
				else if (touchPoint.Action == TouchAction.Move)
					TouchMove(this, new TouchEventArgs(touchPoint));
				else
					TouchUp(this, new TouchEventArgs(touchPoint));
			}
		}
	}
}
