/*
 * Adds drag-to-scroll with momentum and an edge bounce to an element that contains a ScrollViewer.
 * OnAttached finds the viewer by a breadth-first search, or waits for Loaded and searches again on
 * the dispatcher. Initialize then hooks mouse handlers on the viewer and on the ListBox's scroll
 * bars and builds the bounce storyboards. Dragging the content sets offsets directly while a 20 ms
 * timer smooths the pointer speed into inertialMagnitude. After release the same timer keeps
 * scrolling by that velocity, scaling it by 1 − Friction each tick until its length is at most 1.
 * Scroll bar presses set isScrollBarInUse and widen the bar by TrackFactor, and can play a bounce
 * at either end of the range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Velsator.Behaviors.Touch.Silverlight
{
	public class TouchScrollBehavior : Behavior<FrameworkElement>
	{
		/// <summary>
		/// Default false; while false, releasing a scroll bar starts no coasting and no bounce
		/// storyboard plays.
		/// </summary>
		public static readonly DependencyProperty AnimateScrollBarProperty = DependencyProperty.Register("AnimateScrollBar", typeof(bool), typeof(TouchScrollBehavior), new PropertyMetadata(false));
		/// <summary>
		/// Default 0.02; read only in Initialize as frictionValue = 1 − Friction. Example: with
		/// 0.02 a velocity of 30 becomes 30 × 0.98 after one tick and falls to 1 or less after
		/// about 169 ticks, roughly 3.4 seconds.
		/// </summary>
		public static readonly DependencyProperty FrictionProperty = DependencyProperty.Register("Friction", typeof(double), typeof(TouchScrollBehavior), new PropertyMetadata(0.02));
		/// <summary>
		/// Scales only the newest sample in the three bias functions, and the release velocity of a
		/// scroll bar drag.
		/// </summary>
		public static readonly DependencyProperty SpeedFactorProperty = DependencyProperty.Register("SpeedFactor", typeof(double), typeof(TouchScrollBehavior), new PropertyMetadata(1.0));
		/// <summary>
		/// Multiplies the pressed bar's width or height; for example, 20 × 1.5 = 30 while held, and
		/// the stored size is restored on release.
		/// </summary>
		public static readonly DependencyProperty TrackFactorProperty = DependencyProperty.Register("TrackFactor", typeof(double), typeof(TouchScrollBehavior), new PropertyMetadata(1.0));
		
		ScrollViewer associatedScrollViewer;
		ListBox associatedListBox;
		/// <summary>
		/// One timer serves two phases: it samples drag speed while isTouchCaptured is true and
		/// drives coasting after release.
		/// </summary>
		readonly DispatcherTimer momentumDispatchTimer = new DispatcherTimer();
		/// <summary>
		/// Viewer offsets at the content press; each drag target is this plus the pointer's travel
		/// back from the press point.
		/// </summary>
		Point scrollOffsetStartPosition = new Point();
		/// <summary>
		/// Offsets the next coasting tick applies; the drag sets them, and each coasting tick
		/// advances them by inertialMagnitude.
		/// </summary>
		Point scrollTargetPosition = new Point();
		/// <summary>
		/// currentPosition is written by the move handlers and previousPosition by the timer or the
		/// scroll bar moves; their difference is one velocity sample.
		/// </summary>
		Point currentPosition;
		Point previousPosition;
		Point initialOffsetPosition;
		/// <summary>
		/// Scroll bar press point; ScrollBarMouseMove measures the pointer's travel from here to
		/// choose a bounce direction.
		/// </summary>
		Point initialMouseDownPosition;
		Point scrollStartPosition;
		/// <summary>
		/// Velocity in offset units per 20 ms tick, kept separately for X and Y.
		/// </summary>
		Vector inertialMagnitude = new Vector();
		/// <summary>
		/// Bar sizes captured in Initialize, written back when a bar is released.
		/// </summary>
		double defaultScrollBarWidth;
		double defaultScrollBarHeight;
		double frictionValue;
		/// <summary>
		/// Chooses between HandleTouch and HandleTouchLifted on each tick, and gates both move
		/// handlers.
		/// </summary>
		bool isTouchCaptured = false;
		ScrollBar associatedVerticalScrollBar;
		ScrollBar associatedHorizontalScrollBar;
		/// <summary>
		/// Names the pressed bar; only ScrollViewerMouseLeftButtonUp resets it to NotInUse.
		/// </summary>
		scrollBarUsage isScrollBarInUse = scrollBarUsage.NotInUse;
		/// <summary>
		/// Set on each bar press and cleared when a bounce starts, so one press plays at most one
		/// bounce.
		/// </summary>
		bool canBounce = false;
		Storyboard scrollUpStory = null;
		Storyboard scrollDownStory = null;
		Storyboard scrollLeftStory = null;
		Storyboard scrollRightStory = null;
		/// <summary>
		/// Set on every viewer press; true routes moves to content dragging, false routes them to
		/// scroll bar handling.
		/// </summary>
		bool isTouchInListbox = false;

		public bool AnimateScrollBar
		{
			get
			{
				return (bool)GetValue(AnimateScrollBarProperty);
			}
			set
			{
				SetValue(AnimateScrollBarProperty, value);
			}
		}

		public double Friction
		{
			get
			{
				return (double)GetValue(FrictionProperty);
			}
			set
			{
				SetValue(FrictionProperty, value);
			}
		}

		public double SpeedFactor
		{
			get
			{
				return (double)GetValue(SpeedFactorProperty);
			}
			set
			{
				SetValue(SpeedFactorProperty, value);
			}
		}

		public double TrackFactor
		{
			get
			{
				return (double)GetValue(TrackFactorProperty);
			}
			set
			{
				SetValue(TrackFactorProperty, value);
			}
		}

		protected override void OnAttached()
		{
			base.OnAttached();
			
			// A ListBox with no locally set ItemsPanel gets a plain StackPanel template; a panel
			// already set in XAML or code is kept.
			associatedListBox = AssociatedObject as ListBox;
			if (associatedListBox != null)
			{
				if (associatedListBox.ReadLocalValue(ItemsControl.ItemsPanelProperty) == DependencyProperty.UnsetValue)
				{
					associatedListBox.ItemsPanel = (ItemsPanelTemplate)XamlReader.Load(@"
						<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
							<StackPanel/>
						</ItemsPanelTemplate>");
				}
			}
			
			// The search includes AssociatedObject itself. If no template has been applied yet,
			// nothing is found and the search is retried after Loaded.
			associatedScrollViewer = this.FindChild<ScrollViewer>(AssociatedObject);
			if (associatedScrollViewer != null)
				Initialize();
			else
				AssociatedObject.Loaded += HandleLoaded;
		}

		/// <summary>
		/// Handlers are removed only if a viewer was found. New delegate instances remove the
		/// earlier ones because delegates with the same target and method compare equal.
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();

			if (associatedScrollViewer != null)
			{
				momentumDispatchTimer.Tick -= new EventHandler(MomentumCalculationTick);

				associatedScrollViewer.RemoveHandler(ScrollViewer.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ScrollViewerMouseLeftButtonUp));
				associatedScrollViewer.MouseMove -= new MouseEventHandler(ParentMouseMove);
				associatedScrollViewer.RemoveHandler(ScrollViewer.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ScrollViewerMouseLeftButtonDown));

				if (associatedVerticalScrollBar != null)
				{
					associatedVerticalScrollBar.RemoveHandler(ScrollBar.MouseLeftButtonDownEvent, new MouseButtonEventHandler(VerticalScrollBarMouseLeftButtonDown));
					associatedVerticalScrollBar.RemoveHandler(ScrollBar.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ScrollBarMouseLeftButtonUp));
				}

				if (associatedHorizontalScrollBar != null)
				{
					associatedHorizontalScrollBar.RemoveHandler(ScrollBar.MouseLeftButtonDownEvent, new MouseButtonEventHandler(HorizontalScrollBarMouseLeftButtonDown));
					associatedHorizontalScrollBar.RemoveHandler(ScrollBar.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ScrollBarMouseLeftButtonUp));
				}
			}
		}

		/// <summary>
		/// Unsubscribes first so it runs once, then defers the search to a later dispatcher turn;
		/// if still no viewer is found, nothing is hooked.
		/// </summary>
		private void HandleLoaded(object sender, EventArgs e)
		{
			AssociatedObject.Loaded -= HandleLoaded;

			Dispatcher.BeginInvoke(() =>
			{
				associatedScrollViewer = this.FindChild<ScrollViewer>(AssociatedObject);
				if (associatedScrollViewer != null)
					Initialize();
			});
		}

		void Initialize()
		{
			// 20 ms gives 50 ticks per second; every velocity and friction step below is per tick.
			momentumDispatchTimer.Interval = new System.TimeSpan(0,0,0,0,20);
			momentumDispatchTimer.Tick += new EventHandler(MomentumCalculationTick);
			
			// Bars are searched only inside the ListBox; for any other element associatedListBox
			// is null, so both bars stay null and none are hooked.
			associatedVerticalScrollBar = FindScrollBar(associatedListBox, Orientation.Vertical);
			associatedHorizontalScrollBar = FindScrollBar(associatedListBox, Orientation.Horizontal);
			
			if (associatedVerticalScrollBar != null)
			{
				// Passing true for handledEventsToo lets this handler run even when the bar marks
				// the press as handled.
				associatedVerticalScrollBar.AddHandler(ScrollBar.MouseLeftButtonDownEvent, new MouseButtonEventHandler(VerticalScrollBarMouseLeftButtonDown), true);
				associatedVerticalScrollBar.AddHandler(ScrollBar.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ScrollBarMouseLeftButtonUp), true);
				defaultScrollBarWidth = associatedVerticalScrollBar.Width;
			}
			
			if (associatedHorizontalScrollBar != null)
			{
				associatedHorizontalScrollBar.AddHandler(ScrollBar.MouseLeftButtonDownEvent, new MouseButtonEventHandler(HorizontalScrollBarMouseLeftButtonDown), true);
				associatedHorizontalScrollBar.AddHandler(ScrollBar.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ScrollBarMouseLeftButtonUp), true);
				defaultScrollBarHeight = associatedHorizontalScrollBar.Height;
			}
			
			// Also hooked with handledEventsToo, so presses on items that handle the button event
			// still start a drag.
			associatedScrollViewer.AddHandler(ScrollViewer.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ScrollViewerMouseLeftButtonUp), true);
			associatedScrollViewer.MouseMove += new MouseEventHandler(ParentMouseMove);
			associatedScrollViewer.AddHandler(ScrollViewer.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ScrollViewerMouseLeftButtonDown), true);

            ListBox target = AssociatedObject as ListBox;
			// Bounce storyboards are set up only for a ListBox whose RenderTransform has no local
			// value; otherwise every storyboard field stays null.
			if (target != null && target.ReadLocalValue(UIElement.RenderTransformProperty) == DependencyProperty.UnsetValue)
			{
				// A TransformGroup holding one TranslateTransform; the storyboard paths address it
				// as Children[0].
				target.RenderTransform = (Transform)XamlReader.Load(@"
                    <TransformGroup xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
                        <TranslateTransform/>
                    </TransformGroup>");

                // {0} becomes X or Y. The element moves to 8 at 80 ms and 10 at 100 ms, then
                // AutoReverse returns it to 0, 200 ms in all.
                string storyBoardXml = @"
                    <Storyboard AutoReverse='True' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
			            <DoubleAnimationUsingKeyFrames BeginTime='00:00:00' Storyboard.TargetProperty='(UIElement.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.{0})'>
                            <LinearDoubleKeyFrame Value='8' KeyTime='00:00:.08'/>
                            <LinearDoubleKeyFrame Value='10' KeyTime='00:00:.10'/>
				        </DoubleAnimationUsingKeyFrames>
		            </Storyboard>";
                // Up and left bounces use the positive template; down and right bounces use the
                // negative one.
                scrollUpStory = (Storyboard)XamlReader.Load(string.Format(storyBoardXml, "Y"));
                // The target is set on the animation child, because the loaded storyboard has no
                // name to resolve in the tree.
                Storyboard.SetTarget(scrollUpStory.Children[0], target);

                scrollLeftStory = (Storyboard)XamlReader.Load(string.Format(storyBoardXml, "X"));
                Storyboard.SetTarget(scrollLeftStory.Children[0], target);

                string storyBoardXmlReverse = @"
                    <Storyboard AutoReverse='True' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
			            <DoubleAnimationUsingKeyFrames BeginTime='00:00:00' Storyboard.TargetProperty='(UIElement.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.{0})'>
                            <LinearDoubleKeyFrame Value='-8' KeyTime='00:00:.08'/>
                            <LinearDoubleKeyFrame Value='-10' KeyTime='00:00:.10'/>
				        </DoubleAnimationUsingKeyFrames>
		            </Storyboard>";
                scrollDownStory = (Storyboard)XamlReader.Load(string.Format(storyBoardXmlReverse, "Y"));
                Storyboard.SetTarget(scrollDownStory.Children[0], target);

                scrollRightStory = (Storyboard)XamlReader.Load(string.Format(storyBoardXmlReverse, "X"));
                Storyboard.SetTarget(scrollRightStory.Children[0], target);
            }
			
			frictionValue = 1.0 - Friction;
		}

		/// <summary>
		/// Runs before the viewer's press handler, because the bar sits inside the viewer and the
		/// event bubbles. The viewer handler then sees isScrollBarInUse set and returns early.
		/// </summary>
		private void VerticalScrollBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			isScrollBarInUse = scrollBarUsage.VerticalBar;
			ScrollBarMouseDownHelper(sender, e);
			associatedVerticalScrollBar.Width *= TrackFactor;
		}

		private void HorizontalScrollBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			isScrollBarInUse = scrollBarUsage.HorizontalBar;
			ScrollBarMouseDownHelper(sender, e);
			associatedHorizontalScrollBar.Height *= TrackFactor;
		}

		/// <summary>
		/// Starts a bar drag: capture is on and all three pointer positions start at the press
		/// point. The timer is not started here, and the viewer handler that follows stops it.
		/// </summary>
		private void ScrollBarMouseDownHelper(object sender, MouseButtonEventArgs e)
		{
			canBounce = true;
			isTouchCaptured = true;
			initialOffsetPosition = new System.Windows.Point(associatedScrollViewer.HorizontalOffset, associatedScrollViewer.VerticalOffset);
			initialMouseDownPosition = e.GetPosition(associatedScrollViewer);
			currentPosition = initialMouseDownPosition;
			previousPosition = initialMouseDownPosition;
		}

		/// <summary>
		/// Both bars are restored before the release velocity is taken from the last step only:
		/// current minus the position of the previous move, times SpeedFactor. Example: last move
		/// at y = 100, release at y = 106, SpeedFactor 1 → inertialMagnitude.Y = 6. Coasting starts
		/// from the current offsets.
		/// </summary>
		private void ScrollBarMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			
			isTouchCaptured = false;
			
			// Each bar that exists gets back its own size from Initialize.
			if (associatedVerticalScrollBar != null) associatedVerticalScrollBar.Width = defaultScrollBarWidth;
			if (associatedHorizontalScrollBar != null) associatedHorizontalScrollBar.Height = defaultScrollBarHeight;

			currentPosition = e.GetPosition(associatedScrollViewer);
			if (isScrollBarInUse == scrollBarUsage.HorizontalBar)
			{
				inertialMagnitude.X = (currentPosition.X - previousPosition.X) * SpeedFactor;
			}
			if (isScrollBarInUse == scrollBarUsage.VerticalBar)
			{
				inertialMagnitude.Y = (currentPosition.Y - previousPosition.Y) * SpeedFactor;
			}
			
			scrollTargetPosition.X = associatedScrollViewer.HorizontalOffset;
			scrollTargetPosition.Y = associatedScrollViewer.VerticalOffset;
			previousPosition = currentPosition;

			if (AnimateScrollBar)
				momentumDispatchTimer.Start();
		}

		/// <summary>
		/// Zeroing the velocity and stopping the timer makes any press halt coasting before a new
		/// drag begins.
		/// </summary>
		private void ScrollViewerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			inertialMagnitude.X = 0.0;
			inertialMagnitude.Y = 0.0;
			momentumDispatchTimer.Stop();
			
			// A bar press has already set isScrollBarInUse, so this marks the gesture as a scroll
			// bar drag and stops before content dragging starts.
			isTouchInListbox = isScrollBarInUse == scrollBarUsage.NotInUse;
			if (isScrollBarInUse != scrollBarUsage.NotInUse)
				return;

			// Capturing keeps moves arriving after the pointer leaves the viewer.
			associatedScrollViewer.CaptureMouse();
			scrollStartPosition = e.GetPosition(associatedScrollViewer);
			// The speed is measured from the press point, not from where the last drag ended.
			previousPosition = currentPosition = scrollStartPosition;
			scrollOffsetStartPosition.X = associatedScrollViewer.HorizontalOffset;
			scrollOffsetStartPosition.Y = associatedScrollViewer.VerticalOffset;
			
			// The timer now samples speed, because isTouchCaptured is true.
			momentumDispatchTimer.Start();
			isTouchCaptured = true;
		}

		private void ParentMouseMove(object sender, MouseEventArgs e)
		{
			if (isTouchInListbox)
				ListBoxMouseMove(sender, e);
			else
				ScrollBarMouseMove(sender, e);
		}
		
		/// <summary>
		/// The offset follows the pointer: offset = start offset + (press point − current point).
		/// Example: pressed at y = 200 with offset 50 and now at y = 150 → offset 100, so the
		/// content moves with the pointer. Only currentPosition is updated; the timer moves
		/// previousPosition.
		/// </summary>
		private void ListBoxMouseMove(object sender, MouseEventArgs e)
		{
			if (isTouchCaptured)
			{
				currentPosition = e.GetPosition(associatedScrollViewer);
				Point currentScrollPosition;
				Point deltaScrollPosition;
				currentScrollPosition = e.GetPosition(associatedScrollViewer);
				deltaScrollPosition = new Point(scrollStartPosition.X - currentScrollPosition.X, scrollStartPosition.Y - currentScrollPosition.Y);
				scrollTargetPosition.X = scrollOffsetStartPosition.X + deltaScrollPosition.X;
				scrollTargetPosition.Y = scrollOffsetStartPosition.Y + deltaScrollPosition.Y;
				associatedScrollViewer.ScrollToHorizontalOffset(scrollTargetPosition.X);
				associatedScrollViewer.ScrollToVerticalOffset(scrollTargetPosition.Y);
			}
		}

		/// <summary>
		/// Does not scroll; the ScrollBar moves the offset itself. This handler only tracks the
		/// last step for the release velocity and starts bounces.
		/// </summary>
		private void ScrollBarMouseMove(object sender, MouseEventArgs e)
		{
			if (isTouchCaptured)
			{
				previousPosition = currentPosition;
				currentPosition = e.GetPosition(associatedScrollViewer);
				Point translation = new Point(currentPosition.X - initialMouseDownPosition.X, currentPosition.Y - initialMouseDownPosition.Y);

				// Checking scrollUpStory covers all four storyboards, since Initialize sets them
				// together or not at all.
				if (AnimateScrollBar && scrollUpStory != null)
				{
					//bounce horizontally
					if (isScrollBarInUse == scrollBarUsage.HorizontalBar)
					{
						//bounce left
						if (associatedScrollViewer.HorizontalOffset == 0.0 && translation.X < 0.0 && canBounce)
						{
							canBounce = false;
							scrollLeftStory.Begin();
						}
						//bounce right
						if (associatedScrollViewer.HorizontalOffset == associatedScrollViewer.ScrollableWidth && translation.X > 0.0 && canBounce)
						{
							canBounce = false;
							scrollRightStory.Begin();
						}
					}
					
					//bounce vertically
					if (isScrollBarInUse == scrollBarUsage.VerticalBar)
					{
						//bounce up
						if (associatedScrollViewer.VerticalOffset == 0.0 && translation.Y < 0.0 && canBounce)
						{
							canBounce = false;
							scrollUpStory.Begin();
						}
						//bounce down
						if (associatedScrollViewer.VerticalOffset == associatedScrollViewer.ScrollableHeight && translation.Y > 0.0 && canBounce)
						{
							canBounce = false;
							scrollDownStory.Begin();
						}
					}
				}
			}
		}

		/// <summary>
		/// The timer keeps running, so the next tick sees isTouchCaptured false and switches to
		/// coasting with the last smoothed velocity.
		/// </summary>
		private void ScrollViewerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			associatedScrollViewer.ReleaseMouseCapture();
			isTouchCaptured = false;
			isScrollBarInUse = scrollBarUsage.NotInUse;
		}

		void MomentumCalculationTick(object sender, EventArgs e)
		{
			if (isTouchCaptured)
				HandleTouch(sender, e);
			else
				HandleTouchLifted(sender, e);
		}

		/// <summary>
		/// Weighted mix in which SpeedFactor applies only to the new term. Example with SpeedFactor
		/// 1: (10, −4) → 1 − 3.6 = −2.6, so a reversal replaces most of the old speed.
		/// </summary>
		double InertialCalculationNewValueBias(double originalMagnitude, double newMagnitude)
		{
			Debug.WriteLine("Heavy");
			return (originalMagnitude * 0.1) + (newMagnitude * 0.9) * SpeedFactor;
		}

		/// <summary>
		/// With a new value of 0 this is old × 0.9, so each tick without movement cuts the velocity
		/// by 10%.
		/// </summary>
		double InertialCalculationOldValueBias(double originalMagnitude, double newMagnitude)
		{
			Debug.WriteLine("Unbuffered");
			return (originalMagnitude * 0.9) + (newMagnitude * 0.1) * SpeedFactor;
		}

		/// <summary>
		/// Example with SpeedFactor 1: (10, 4) → 3 + 2.8 = 5.8.
		/// </summary>
		double InertialCalculationStandardBias(double originalMagnitude, double newMagnitude)
		{
			Debug.WriteLine("Buffered");
			return (originalMagnitude * 0.3) + (newMagnitude * 0.7) * SpeedFactor;
		}

		/// <summary>
		/// A delta of previous − current is positive when the pointer moves up or left, the same
		/// sign as the offset change in ListBoxMouseMove. Per axis, no movement decays the
		/// velocity, a sign opposite to the current velocity takes the new-value bias, and anything
		/// else takes the standard mix.
		/// </summary>
		private void HandleTouch(object sender, EventArgs e)
		{
			double deltaMoveX = previousPosition.X - currentPosition.X;
			double deltaMoveY = previousPosition.Y - currentPosition.Y;

			// X calculations
			if (deltaMoveX == 0.0) // no X direction change, reduce X velocity
				inertialMagnitude.X = InertialCalculationOldValueBias(inertialMagnitude.X, deltaMoveX);
			else if ((deltaMoveX * inertialMagnitude.X < 0.0)) // change in X direction, overwrite X velocity
				inertialMagnitude.X = InertialCalculationNewValueBias(inertialMagnitude.X, deltaMoveX);
			else // no change in X direction, allow combination of old and new X velocity
				inertialMagnitude.X = InertialCalculationStandardBias(inertialMagnitude.X, deltaMoveX);

			// Y calculations
			if (deltaMoveY == 0.0)
				inertialMagnitude.Y = InertialCalculationOldValueBias(inertialMagnitude.Y, deltaMoveY);
			else if ((deltaMoveY * inertialMagnitude.Y < 0.0))
				inertialMagnitude.Y = InertialCalculationNewValueBias(inertialMagnitude.Y, deltaMoveY);
			else 
				inertialMagnitude.Y = InertialCalculationStandardBias(inertialMagnitude.Y, deltaMoveY);

			Debug.WriteLine("previousPosition.Y - currentPosition.Y:" + (previousPosition.Y - currentPosition.Y) 
			                + " - inertialMagnitude.Y:" + Math.Round(inertialMagnitude.Y));
			
			// The next tick then measures only the movement since this tick.
			previousPosition = currentPosition;
		}

		/// <summary>
		/// Applies the stored target before advancing it, so the first tick after release reapplies
		/// the last drag offset. Coasting ends once the velocity's length is 1 or less.
		/// </summary>
		private void HandleTouchLifted(object sender, EventArgs e)
		{
			if (inertialMagnitude.Length > 1.0)
			{
				// While isScrollBarInUse names a bar, only that bar's axis is moved.
				if (isScrollBarInUse != scrollBarUsage.VerticalBar)
					associatedScrollViewer.ScrollToHorizontalOffset(scrollTargetPosition.X);
				if (isScrollBarInUse != scrollBarUsage.HorizontalBar)
					associatedScrollViewer.ScrollToVerticalOffset(scrollTargetPosition.Y);
				
				scrollTargetPosition.X += inertialMagnitude.X;
				scrollTargetPosition.Y += inertialMagnitude.Y;
				// Example: a velocity of (0, 30) becomes (0, 29.4), then (0, 28.81), and so on.
				inertialMagnitude *= frictionValue;
			}
			else
			{
				momentumDispatchTimer.Stop();
			}
		}

		/// <summary>
		/// Breadth-first search that tests target itself first and returns the shallowest match, or
		/// null when the tree holds none.
		/// </summary>
		T FindChild<T>(DependencyObject target) where T : DependencyObject
		{
			Queue<DependencyObject> queue = new Queue<DependencyObject>();
			queue.Enqueue(target);
			
			while (queue.Count > 0)
			{
				DependencyObject item = queue.Dequeue();
				
				if (typeof(T).IsAssignableFrom(item.GetType()))
				{
					return (T)item;
				}
				
				int count = VisualTreeHelper.GetChildrenCount(item);
				for (int index = 0; index < count; index++)
				{
					queue.Enqueue(VisualTreeHelper.GetChild(item, index));
				}
			}

			return null;
		}

		/// <summary>
		/// Breadth-first search for the first ScrollBar with the given orientation; a null target
		/// leaves the queue empty and returns null.
		/// </summary>
		ScrollBar FindScrollBar(DependencyObject target, Orientation orientation)
		{
			Queue<DependencyObject> queue = new Queue<DependencyObject>();
			if (target != null) queue.Enqueue(target);
			
			while (queue.Count > 0)
			{
				DependencyObject item = queue.Dequeue();
				
				if (typeof(ScrollBar).IsAssignableFrom(item.GetType()))
				{
					ScrollBar scrollBar = item as ScrollBar;
					if (scrollBar.Orientation == orientation)
						return scrollBar;
				}

				int count = VisualTreeHelper.GetChildrenCount(item);
				for (int index = 0; index < count; index++)
				{
					queue.Enqueue(VisualTreeHelper.GetChild(item, index));
				}
			}

			return null;
		}
	}
}
