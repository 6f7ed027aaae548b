/*
 * Adds drag-to-scroll with momentum to a WPF element that holds a ScrollViewer, as an attachable
 * Behavior. On attach it finds the first ScrollViewer in the visual tree, waiting for Loaded if
 * none exists yet, then hooks mouse handlers on it and, for a ListBox, on its scroll bars. A press
 * on the content captures the mouse, scrolls the content with the pointer, and starts a 20 ms
 * timer that blends pointer movement into a velocity. After release the same timer keeps scrolling
 * by that velocity, shrinking it each tick by the friction factor until it dies out. Dragging a
 * scroll bar past either end can play a short bounce animation on the ListBox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml;

namespace Velsator.Behaviors.Touch
{
    /// <summary>
    /// Records which scroll bar the current press started on. The code only ever assigns single
    /// values and compares with ==, so a combined value would match neither bar.
    /// </summary>
    [Flags]
    public enum scrollBarUsage { NotInUse = 0, VerticalBar = 1, HorizontalBar = 2 }

    /// <summary>
    /// The handlers share state through the private fields: isTouchCaptured and isScrollBarInUse
    /// decide what each mouse event and timer tick does, and the position fields carry the drag
    /// from event to event.
    /// </summary>
    public class TouchScrollBehavior : Behavior<FrameworkElement>
    {

        #region Public values

        /// <summary>
        /// When true, releasing a scroll bar starts the momentum ticks, and dragging a bar past an
        /// end plays the bounce storyboards if they were built. The default is false.
        /// </summary>
        public static readonly DependencyProperty AnimateScrollBarProperty = DependencyProperty.Register("AnimateScrollBar", typeof(bool), typeof(TouchScrollBehavior), new PropertyMetadata(false));
        public bool AnimateScrollBar
        {
            get { return (bool)GetValue(AnimateScrollBarProperty); }
            set { SetValue(AnimateScrollBarProperty, value); }
        }

        /// <summary>
        /// Fraction of momentum lost per 20 ms tick after release. The default 0.02 keeps 98% each
        /// tick. A velocity of 50 falls to 1 after about 194 ticks, roughly 3.9 s.
        /// </summary>
        public static readonly DependencyProperty FrictionProperty = DependencyProperty.Register("Friction", typeof(double), typeof(TouchScrollBehavior), new PropertyMetadata(0.02));
        public double Friction
        {
            get { return (double)GetValue(FrictionProperty); }
            set { SetValue(FrictionProperty, value); }
        }

        /// <summary>
        /// Scales only the newest movement in the blending methods, and the last scroll bar
        /// movement on release.
        /// </summary>
        public static readonly DependencyProperty SpeedFactorProperty = DependencyProperty.Register("SpeedFactor", typeof(double), typeof(TouchScrollBehavior), new PropertyMetadata(1.0));
        public double SpeedFactor
        {
            get { return (double)GetValue(SpeedFactorProperty); }
            set { SetValue(SpeedFactorProperty, value); }
        }

        /// <summary>
        /// Multiplies the pressed scroll bar's Width or Height. The size is restored on release
        /// from the value captured in Initialize.
        /// </summary>
        public static readonly DependencyProperty TrackFactorProperty = DependencyProperty.Register("TrackFactor", typeof(double), typeof(TouchScrollBehavior), new PropertyMetadata(1.0));
        public double TrackFactor
        {
            get { return (double)GetValue(TrackFactorProperty); }
            set { SetValue(TrackFactorProperty, value); }
        }

        #endregion

        #region Private values

        /// <summary>
        /// One timer serves both phases: each tick goes to HandleTouch while the button is held and
        /// to HandleTouchLifted after release.
        /// </summary>
        readonly DispatcherTimer momentumDispatchTimer = new DispatcherTimer();

        /// <summary>
        /// Stays null if no ScrollViewer was ever found, in which case no handlers are attached and
        /// OnDetaching does nothing.
        /// </summary>
        ScrollViewer associatedScrollViewer;
        ListBox associatedListBox;
        ScrollBar associatedVerticalScrollBar;
        ScrollBar associatedHorizontalScrollBar;

        /// <summary>
        /// currentPosition and previousPosition are pointer samples relative to the ScrollViewer.
        /// scrollStartPosition and scrollOffsetStartPosition anchor a content drag,
        /// initialMouseDownPosition and initialOffsetPosition anchor a scroll bar drag, and
        /// scrollTargetPosition is the offset the momentum phase scrolls to next.
        /// </summary>
        Point currentPosition,
            previousPosition,
            scrollOffsetStartPosition = new Point(),
            initialOffsetPosition,
            initialMouseDownPosition,
            scrollStartPosition,
            scrollTargetPosition = new Point();

        /// <summary>
        /// Velocity in offset units per tick. During a content drag it is previous minus current,
        /// so moving the pointer up gives a positive Y, which keeps scrolling further down.
        /// </summary>
        Vector inertialMagnitude = new Vector();

        /// <summary>
        /// True between a press and its release. It decides whether a tick samples movement or
        /// applies momentum.
        /// </summary>
        bool isTouchCaptured = false;
        scrollBarUsage isScrollBarInUse = scrollBarUsage.NotInUse;
        /// <summary>
        /// Set on each scroll bar press and cleared after one bounce, so a single drag plays at
        /// most one bounce.
        /// </summary>
        bool canBounce = false;

        Storyboard scrollUpStory = null;
        Storyboard scrollDownStory = null;
        Storyboard scrollLeftStory = null;
        Storyboard scrollRightStory = null;

        /// <summary>
        /// Captured once in Initialize so that the TrackFactor enlargement can be undone on each
        /// release.
        /// </summary>
        double defaultScrollBarWidth;
        double defaultScrollBarHeight;
        /// <summary>
        /// The per-tick multiplier, one minus Friction.
        /// </summary>
        double frictionValue;

        /// <summary>
        /// Set on every ScrollViewer press. It routes mouse moves either to content dragging or to
        /// scroll bar tracking.
        /// </summary>
        bool isTouchInListbox = false;

        #endregion

        #region Bootstrapping

        /// <summary>
        /// For a ListBox, turning CanContentScroll off makes the ScrollViewer scroll by pixels
        /// rather than by items, which the offset arithmetic in the drag and momentum code relies
        /// on.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            associatedListBox = AssociatedObject as ListBox;

            #region handle parenting, in case we're a listbox

            if (associatedListBox != null)
            {
                // handle touch
                associatedListBox.SetValue(ScrollViewer.CanContentScrollProperty, false);
                
                // if there's no default itemspanel, we don't want a VirtualizingStackPanel
                if (associatedListBox.ReadLocalValue(ListBox.ItemsPanelProperty) == DependencyProperty.UnsetValue)
                {
                    // The template is parsed from XAML at run time. It is applied only when
                    // ItemsPanel has no local value, so a panel set in markup is kept.
                    StringReader stringReader = new StringReader(@"
						<ItemsPanelTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
							<StackPanel/>
						</ItemsPanelTemplate>");
                    XmlReader rdr = XmlReader.Create(stringReader);
                    associatedListBox.ItemsPanel = (ItemsPanelTemplate)XamlReader.Load(rdr);
                }
            }

            #endregion

            // find our scrollviewer:
            associatedScrollViewer = FindChild<ScrollViewer>(AssociatedObject);
            // Before the template is applied there may be no ScrollViewer in the tree yet, so the
            // search is retried after Loaded.
            if (associatedScrollViewer != null)
                Initialize();
            else
                AssociatedObject.Loaded += HandleLoaded;
        }

        /// <summary>
        /// RemoveHandler with a freshly created delegate still matches, because delegates compare
        /// equal on the same target and method.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (associatedScrollViewer != null)
            {
                momentumDispatchTimer.Tick -= MomentumCalculationTick;

                associatedScrollViewer.RemoveHandler(ScrollViewer.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ScrollViewerMouseLeftButtonUp));
                associatedScrollViewer.MouseMove -= ParentMouseMove;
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
        /// Unsubscribes first so it runs once. BeginInvoke postpones the search to a later
        /// dispatcher pass. If it still finds nothing, the behavior stays inactive.
        /// </summary>
        private void HandleLoaded(object sender, EventArgs e)
        {
            AssociatedObject.Loaded -= HandleLoaded;
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                associatedScrollViewer = FindChild<ScrollViewer>(AssociatedObject);
                if (associatedScrollViewer != null)
                    Initialize();
            }));
        }

        /// <summary>
        /// Must run only after associatedScrollViewer is set, since every handler below is attached
        /// to it.
        /// </summary>
        private void Initialize()
        {
            // Ticks every 20 ms. Each tick's velocity and friction are applied per tick, so
            // changing this interval changes the scroll speed.
            momentumDispatchTimer.Interval = new TimeSpan(0, 0, 0, 0, 20); // 50fps
            momentumDispatchTimer.Tick += new EventHandler(MomentumCalculationTick);

            // associatedListBox is null unless the associated object is a ListBox, in which case
            // FindScrollBar returns null and no scroll bar handlers are attached. Otherwise the
            // first bar of each orientation in breadth-first order is used.
            associatedVerticalScrollBar = FindScrollBar(associatedListBox, Orientation.Vertical);
            associatedHorizontalScrollBar = FindScrollBar(associatedListBox, Orientation.Horizontal);

            // Hook-Up the Scroller buttons
            if (associatedVerticalScrollBar != null)
            {
                // handledEventsToo is true because the bar's own parts may mark the mouse event
                // handled, which would otherwise hide it from this handler.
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

            // MouseLeftButtonDown bubbles, so a press on a scroll bar inside the ScrollViewer
            // reaches the bar handler first, and isScrollBarInUse is already set when this handler
            // runs.
            associatedScrollViewer.AddHandler(ScrollViewer.MouseLeftButtonUpEvent, new MouseButtonEventHandler(ScrollViewerMouseLeftButtonUp), true);
            associatedScrollViewer.MouseMove += new MouseEventHandler(ParentMouseMove);
            associatedScrollViewer.AddHandler(ScrollViewer.MouseLeftButtonDownEvent, new MouseButtonEventHandler(ScrollViewerMouseLeftButtonDown), true);

            ListBox lb = AssociatedObject as ListBox;

            // The bounce storyboards and the TranslateTransform they animate exist only for a
            // ListBox with no RenderTransform set locally; otherwise the storyboard fields stay null.
            if (lb != null && lb.ReadLocalValue(UIElement.RenderTransformProperty) == DependencyProperty.UnsetValue)
            {
                // initialize the listbox's TranslateTransform (for the story board)
                StringReader renderTransformStringReader = new StringReader(@"
                    <TransformGroup xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
                        <TranslateTransform/>
                    </TransformGroup>");
                // The TargetProperty path in the storyboards indexes Children[0] of this
                // TransformGroup, so the group and its TranslateTransform must exist before the
                // storyboards run.
                XmlReader renderTransformReader = XmlReader.Create(renderTransformStringReader);
                lb.RenderTransform = (Transform)XamlReader.Load(renderTransformReader);

                // {0} is replaced with X or Y. With AutoReverse, the offset rises to 8 at 80 ms
                // and 10 at 100 ms, then returns to 0, for about 200 ms in total. The positive
                // shift is used for the top and left edges.
                string storyString = @"
                    <Storyboard AutoReverse='True' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
			            <DoubleAnimationUsingKeyFrames BeginTime='00:00:00' Storyboard.TargetProperty='(UIElement.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.{0})'>
                            <LinearDoubleKeyFrame Value='8' KeyTime='00:00:.08'/>
                            <LinearDoubleKeyFrame Value='10' KeyTime='00:00:.10'/>
				        </DoubleAnimationUsingKeyFrames>
		            </Storyboard>";

                // up story
                StringReader stringReader = new StringReader(string.Format(storyString, "Y"));
                XmlReader rdr = XmlReader.Create(stringReader);
                scrollUpStory = (Storyboard)XamlReader.Load(rdr);
                // SetTarget binds the single animation to the ListBox itself rather than to a
                // named element.
                Storyboard.SetTarget(scrollUpStory.Children[0], lb);
                
                // left story
                stringReader = new StringReader(string.Format(storyString, "X"));
                rdr = XmlReader.Create(stringReader);
                scrollLeftStory = (Storyboard)XamlReader.Load(rdr);
                Storyboard.SetTarget(scrollLeftStory.Children[0], lb);
                
                // Same shape with negative values, so the list is pushed up or left when a drag
                // runs past the bottom or right edge.
                storyString = @"
                    <Storyboard AutoReverse='True' xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>
			            <DoubleAnimationUsingKeyFrames BeginTime='00:00:00' Storyboard.TargetProperty='(UIElement.RenderTransform).(TransformGroup.Children)[0].(TranslateTransform.{0})'>
                            <LinearDoubleKeyFrame Value='-8' KeyTime='00:00:.08'/>
                            <LinearDoubleKeyFrame Value='-10' KeyTime='00:00:.10'/>
				        </DoubleAnimationUsingKeyFrames>
		            </Storyboard>";

                // down story
                stringReader = new StringReader(string.Format(storyString, "Y"));
                rdr = XmlReader.Create(stringReader);
                scrollDownStory = (Storyboard)XamlReader.Load(rdr);
                Storyboard.SetTarget(scrollDownStory.Children[0], lb);
                
                // right story
                stringReader = new StringReader(string.Format(storyString, "X"));
                rdr = XmlReader.Create(stringReader);
                scrollRightStory = (Storyboard)XamlReader.Load(rdr);
                Storyboard.SetTarget(scrollRightStory.Children[0], lb);
            }

            // The factor is read once at initialization only, so changing Friction afterwards
            // has no effect.
            frictionValue = 1.0d - Friction;
        }
        
        #endregion
        
        #region Windows Scroller Handling

        /// <summary>
        /// The bar is marked before the helper runs, and it is widened after the press is recorded.
        /// </summary>
        void VerticalScrollBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isScrollBarInUse = scrollBarUsage.VerticalBar;
            ScrollBarMouseDownHelper(sender, e);
            associatedVerticalScrollBar.Width *= TrackFactor;
        }

        void HorizontalScrollBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {   
            isScrollBarInUse = scrollBarUsage.HorizontalBar;
            ScrollBarMouseDownHelper(sender, e);
            associatedHorizontalScrollBar.Height *= TrackFactor;
        }

        /// <summary>
        /// Snapshots the offset and pointer at the press. previousPosition equals currentPosition
        /// here, so a release with no movement gives zero velocity.
        /// </summary>
        private void ScrollBarMouseDownHelper(object sender, MouseButtonEventArgs e)
        {
            canBounce = true;
            isTouchCaptured = true;
            initialOffsetPosition = new Point(associatedScrollViewer.HorizontalOffset, associatedScrollViewer.VerticalOffset);
            initialMouseDownPosition = e.GetPosition(associatedScrollViewer);
            currentPosition = initialMouseDownPosition;
            previousPosition = initialMouseDownPosition;
        }
        
        /// <summary>
        /// Velocity comes only from the last move step, current minus previous, because the timer
        /// does not sample during a bar drag. For example, a thumb that moved from Y=100 to 112
        /// with SpeedFactor 1 gives a Y velocity of 12. Only the bar's own axis is set; the other
        /// axis was zeroed at the ScrollViewer press.
        /// </summary>
        void ScrollBarMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isTouchCaptured = false;
            // we are done using the scroll bar:
            if (associatedVerticalScrollBar != null) associatedVerticalScrollBar.Width = defaultScrollBarWidth;
            if (associatedHorizontalScrollBar != null) associatedHorizontalScrollBar.Height = defaultScrollBarHeight;
            
            currentPosition = e.GetPosition(associatedScrollViewer);

            if (isScrollBarInUse == scrollBarUsage.HorizontalBar)
            {
                this.inertialMagnitude.X = (currentPosition.X - previousPosition.X) * SpeedFactor;
            }
            if (isScrollBarInUse == scrollBarUsage.VerticalBar)
            {
                this.inertialMagnitude.Y = (currentPosition.Y - previousPosition.Y) * SpeedFactor;
            }

            // Momentum continues from wherever the bar left the content.
            scrollTargetPosition.X = associatedScrollViewer.HorizontalOffset;
            scrollTargetPosition.Y = associatedScrollViewer.VerticalOffset;

            previousPosition = currentPosition;

            if(AnimateScrollBar) momentumDispatchTimer.Start();
        }

        /// <summary>
        /// Zeroing the velocity and stopping the timer halts any momentum still running from an
        /// earlier fling.
        /// </summary>
        void ScrollViewerMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            inertialMagnitude.X = 0d;
            inertialMagnitude.Y = 0d;

            // stop the transition if it's happening:
            momentumDispatchTimer.Stop();
            
            isTouchInListbox = (isScrollBarInUse == scrollBarUsage.NotInUse);
            // we clicked onto the listbox, so we scroll:
            if (isScrollBarInUse == scrollBarUsage.NotInUse)
            {
                // Capturing the mouse keeps move and up events arriving even when the pointer
                // leaves the ScrollViewer.
                associatedScrollViewer.CaptureMouse();
                scrollStartPosition = e.GetPosition(associatedScrollViewer);
                // The speed is measured from the press point, not from where the last drag ended.
                previousPosition = currentPosition = scrollStartPosition;
                scrollOffsetStartPosition.X = associatedScrollViewer.HorizontalOffset;
                scrollOffsetStartPosition.Y = associatedScrollViewer.VerticalOffset;

                // The timer starts at the press, so velocity is sampled all through the drag.
                momentumDispatchTimer.Start();
                isTouchCaptured = true;
            }
        }

        void ParentMouseMove(object sender, MouseEventArgs e)
        {
            if (isTouchInListbox)
                ListBoxMouseMove(sender, e);
            else
                ScrollBarMouseMove(sender, e);
        }

        /// <summary>
        /// Content follows the pointer absolutely from the press point. Pressed at Y=300 with
        /// offset 40, a pointer at Y=250 gives target 90, so the content moves up with the pointer.
        /// previousPosition is not touched here; HandleTouch measures movement between ticks.
        /// </summary>
        void ListBoxMouseMove(object sender, MouseEventArgs e)
        {
            if (isTouchCaptured)
            {
                currentPosition = e.GetPosition(associatedScrollViewer);
                
                Point relativeOffsetMagnitude,
                    movePosition = e.GetPosition(associatedScrollViewer);

                relativeOffsetMagnitude = new Point(scrollStartPosition.X - movePosition.X, scrollStartPosition.Y - movePosition.Y);
                
                scrollTargetPosition.X = scrollOffsetStartPosition.X + relativeOffsetMagnitude.X;
                scrollTargetPosition.Y = scrollOffsetStartPosition.Y + relativeOffsetMagnitude.Y;

                associatedScrollViewer.ScrollToHorizontalOffset(scrollTargetPosition.X);
                associatedScrollViewer.ScrollToVerticalOffset(scrollTargetPosition.Y);
            }
        }

        /// <summary>
        /// Tracks the previous and current samples for the release velocity. moveVector is measured
        /// from the press point, so a bounce triggers when the bar is exactly at an end and the
        /// pointer has gone beyond it toward that end.
        /// </summary>
        void ScrollBarMouseMove(object sender, MouseEventArgs e)
        {
            if (isTouchCaptured)
            {
                previousPosition = currentPosition;
                currentPosition = e.GetPosition(associatedScrollViewer);

                Point moveVector = new Point(currentPosition.X - initialMouseDownPosition.X, currentPosition.Y - initialMouseDownPosition.Y);

                // All four storyboards are built together, so checking scrollUpStory covers them
                // all.
                if (AnimateScrollBar && scrollUpStory != null)
                {
                    // check which bar is used, might not always be vertical
                    if (isScrollBarInUse == scrollBarUsage.HorizontalBar)
                    {
                        // animate if required:
                        if (associatedScrollViewer.HorizontalOffset == 0 && moveVector.X < 0 && canBounce)
                        {
                            canBounce = false;
                            scrollLeftStory.Begin();
                        }
                        if (associatedScrollViewer.HorizontalOffset == associatedScrollViewer.ScrollableWidth && moveVector.X > 0 && canBounce)
                        {
                            canBounce = false;
                            scrollRightStory.Begin();
                        }
                    }
                    if (isScrollBarInUse == scrollBarUsage.VerticalBar)
                    {
                        // animate if required:
                        if (associatedScrollViewer.VerticalOffset == 0 && moveVector.Y < 0 && canBounce)
                        {
                            canBounce = false;
                            scrollUpStory.Begin();
                        }
                        if (associatedScrollViewer.VerticalOffset == associatedScrollViewer.ScrollableHeight && moveVector.Y > 0 && canBounce)
                        {
                            canBounce = false;
                            scrollDownStory.Begin();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The timer is left running. If it was started, the next tick sees isTouchCaptured false
        /// and switches to momentum.
        /// </summary>
        void ScrollViewerMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            associatedScrollViewer.ReleaseMouseCapture();
            isTouchCaptured = false;
            isScrollBarInUse = scrollBarUsage.NotInUse;
        }
        
        #endregion

        #region Momentum processing

        /// <summary>
        /// Called by the timer every 20 ms.
        /// </summary>
        void MomentumCalculationTick(object sender, EventArgs e)
        {
            if (isTouchCaptured)
                HandleTouch(sender, e);
            else
                HandleTouchLifted(sender, e);
        }

        /// <summary>
        /// result = originalMagnitude * 10% + newMagnitude * 90% * SpeedFactor
        /// -> current speed is much more important as past speed
        /// </summary>
        double InertialCalculationNewValueBias(double originalMagnitude, double newMagnitude)
        {
            // Used on a direction reversal. For example, old 20 and new -5 give 2 - 4.5 = -2.5, so
            // the sign flips at once.
            System.Diagnostics.Debug.WriteLine("Heavy");
            return originalMagnitude * 0.1d + newMagnitude * 0.9d * SpeedFactor;
        }

        /// <summary>
        /// result = originalMagnitude * 90% + newMagnitude * 10% * SpeedFactor
        /// -> past speed is much more important as current speed
        /// </summary>
        double InertialCalculationOldValueBias(double originalMagnitude, double newMagnitude)
        {
            // Used when the pointer did not move. With new 0 this keeps 90%, so holding still
            // decays 20 to 18 per tick.
            System.Diagnostics.Debug.WriteLine("Unbuffered");
            return originalMagnitude * 0.9d + newMagnitude * 0.1d * SpeedFactor;
        }

        /// <summary>
        /// result = originalMagnitude * 30% + newMagnitude * 70% * SpeedFactor
        /// -> current speed is MORE important as past speed
        /// </summary>
        double InertialCalculationStandardBias(double originalMagnitude, double newMagnitude)
        {
            // Used for continued movement in the same direction. For example, old 10 and new 20
            // with SpeedFactor 1 give 3 + 14 = 17.
            System.Diagnostics.Debug.WriteLine("Buffered");
            return originalMagnitude * 0.3d + newMagnitude * 0.7d * SpeedFactor;
        }


        /// <summary>
        /// Each axis picks its blend independently. Zero movement decays the velocity, a sign
        /// opposite to the current velocity (negative product) takes the new value, and any other
        /// case smooths.
        /// </summary>
        void HandleTouch(object sender, EventArgs e)
        {
            double horizontalMagnitude = previousPosition.X - currentPosition.X;
            double verticalMagnitude = previousPosition.Y - currentPosition.Y;

            if (horizontalMagnitude == 0)
                this.inertialMagnitude.X = InertialCalculationOldValueBias(this.inertialMagnitude.X, horizontalMagnitude);
            else if(horizontalMagnitude * this.inertialMagnitude.X < 0)
                this.inertialMagnitude.X = InertialCalculationNewValueBias(this.inertialMagnitude.X, horizontalMagnitude);
            else
                this.inertialMagnitude.X = InertialCalculationStandardBias(this.inertialMagnitude.X, horizontalMagnitude);

            if (verticalMagnitude == 0)
                this.inertialMagnitude.Y = InertialCalculationOldValueBias(this.inertialMagnitude.Y, verticalMagnitude);
            else if (verticalMagnitude * this.inertialMagnitude.Y < 0)
                this.inertialMagnitude.Y = InertialCalculationNewValueBias(this.inertialMagnitude.Y, verticalMagnitude);
            else
                this.inertialMagnitude.Y = InertialCalculationStandardBias(this.inertialMagnitude.Y, verticalMagnitude);

            System.Diagnostics.Debug.WriteLine("previousPosition.Y - currentPosition.Y:" + (previousPosition.Y - currentPosition.Y).ToString() +
                " - inertialMagnitude.Y:" + Math.Round(inertialMagnitude.Y));
            
            // Moving the sample forward makes the next tick measure only movement since this one.
            previousPosition = currentPosition;
        }

        /// <summary>
        /// Scrolls to the current target before advancing it, so the first tick applies the
        /// position held at release and motion starts one tick later. In scroll bar mode only that
        /// bar's axis is scrolled. A Y velocity of 10 with factor 0.98 runs about 114 ticks and
        /// adds up to roughly 450.
        /// </summary>
        void HandleTouchLifted(object sender, EventArgs e)
        {
            // Length is Euclidean, so (0.8, 0.8), with length 1.13, still runs one more tick.
            if (inertialMagnitude.Length > 1) // empiric value
            {
                if (isScrollBarInUse != scrollBarUsage.VerticalBar)
                    associatedScrollViewer.ScrollToHorizontalOffset(scrollTargetPosition.X);
                
                if (isScrollBarInUse != scrollBarUsage.HorizontalBar)
                    associatedScrollViewer.ScrollToVerticalOffset(scrollTargetPosition.Y);
                
                scrollTargetPosition.X += inertialMagnitude.X;
                scrollTargetPosition.Y += inertialMagnitude.Y;

                inertialMagnitude *= frictionValue;
            }
            else
            {
                momentumDispatchTimer.Stop();
            }
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Breadth-first search that checks the target itself first and returns the shallowest
        /// match, or null. An associated ScrollViewer is therefore used directly.
        /// </summary>
        T FindChild<T>(DependencyObject target) where T : DependencyObject
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(target);

            while (queue.Count > 0)
            {
                DependencyObject element = queue.Dequeue();
                if (typeof(T).IsAssignableFrom(element.GetType()))
                    return element as T;

                int count = VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < count; i++)
                {
                    queue.Enqueue(VisualTreeHelper.GetChild(element, i));
                }
            }

            return null;
        }


        /// <summary>
        /// Same breadth-first walk. A null target yields null, and the first ScrollBar with the
        /// requested orientation wins; bars of the other orientation are still searched through.
        /// </summary>
        ScrollBar FindScrollBar(DependencyObject target, Orientation orientation)
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            if (target != null) queue.Enqueue(target);

            while (queue.Count > 0)
            {
                DependencyObject element = queue.Dequeue();
                if (typeof(ScrollBar).IsAssignableFrom(element.GetType()))
                {
                    ScrollBar currentBar = element as ScrollBar;
                    if (currentBar.Orientation == orientation)
                        return currentBar;
                }

                int count = VisualTreeHelper.GetChildrenCount(element);
                for (int i = 0; i < count; i++)
                {
                    queue.Enqueue(VisualTreeHelper.GetChild(element, i));
                }
            }

            return null;
        }

        #endregion
    }
}
