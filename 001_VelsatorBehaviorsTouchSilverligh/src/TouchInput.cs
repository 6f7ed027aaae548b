using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Velsator.Behaviors.Touch.Silverlight
{
	/// <summary>
	/// Carries the set of touch points reported by one touch frame.
	/// </summary>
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

	/// <summary>
	/// Carries a single touch point.
	/// </summary>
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
}
