using System;
using System.Windows;
using Windows7.Multitouch.Manipulation;
using Windows7.Multitouch.WPF;
using System.Windows.Input;


namespace Velsator.Behaviors.Touch
{
    /// <summary>
    /// Initially taken from the Multitouch Vista SDK from http://multitouchvista.codeplex.com/, this
    /// class has been extensively modified to enable scroll and pan from touch input
    /// in our specific Velsator Puzzle Behavior. The note from the orignal author reads:
    /// This class is based on ManipulationTrackerAdvanced in the Surface Toolkit,
    /// Performs manipulation processing and tracking on a UIElement. Manipulation processing consists of
    /// processing Tablet PC Stylus input events, computing manipulation transformations,
    /// estimating inertial motion, and raising manipulation events.
    /// </summary>
    internal class ContextualElementTracker
    {
        private TranslateRotateScaleBehavior moveRotateScaleBehavior;
        
        /// <summary>
        /// The inertia estimates are kept up to date from each live delta, then handed to the
        /// inertia processor when the contact lifts.
        /// </summary>
        private readonly InertialManager inertiaParam;      // inertia estimation heuristics
        private readonly ManipulationInertiaProcessor manipulationInertiaProcessor;  // inertia processor

        //Contextual variables that track wether a finger or stylus is down on this ContextElementTracker
        private bool FingerFlag;
        private bool MouseFlag;

        // event interface
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationCompleted = delegate { };  // manipulation completed event

        /// <summary>
        /// Initializes a new instance of the ContextualElementTracker class.
        /// </summary>
        /// <param name="element"></param>
        public ContextualElementTracker(TranslateRotateScaleBehavior moveRotateScaleBehavior, FrameworkElement element)
        {
          
            this.moveRotateScaleBehavior = moveRotateScaleBehavior;
            // instantiate inertia estimation heuristic
            inertiaParam = new InertialManager();

            // instantiate an inertia processor
            manipulationInertiaProcessor = new ManipulationInertiaProcessor(ProcessorManipulations.All, Factory.CreateTimer());
            
            // Event wiring waits for Loaded because enabling stylus events needs the main window
            // to exist.
            element.Loaded += (s, e) =>
            {
                //Enable Stylus Events for Win7 using the WPF StylusInterop
                //Using this syntax, you can still use buttons to navigate the puzzle when it is in Touch mode.
                Factory.EnableStylusEvents(Application.Current.MainWindow);
                // wire touch manipulation
                element.StylusDown += new StylusDownEventHandler(ProcessDown);
                element.StylusUp += new StylusEventHandler(ProcessUp);
                element.StylusMove += new StylusEventHandler(ProcessMove);
                element.StylusLeave += new StylusEventHandler(ProcessLeave);
                //Wire mouse events
                element.MouseDown += new MouseButtonEventHandler(ProcessDown);
                element.MouseUp += new MouseButtonEventHandler(ProcessUp);
                element.MouseLeave += new MouseEventHandler(ProcessLeave);
                element.MouseMove += new MouseEventHandler(ProcessMove);
               
            };

            // wire tablet PC Stylus input manipulation events
            manipulationInertiaProcessor.ManipulationStarted += new EventHandler<ManipulationStartedEventArgs>(ProcessManipulationStarted);
            manipulationInertiaProcessor.ManipulationCompleted += new EventHandler<ManipulationCompletedEventArgs>(ProcessManipulationCompleted);
            manipulationInertiaProcessor.ManipulationDelta += new EventHandler<ManipulationDeltaEventArgs>(ProcessManipulationDelta);
            manipulationInertiaProcessor.BeforeInertia += new EventHandler<BeforeInertiaEventArgs>(OnBeforeInertia);
        }

        /*
         * The touch event  Handlers
         * They encapsulate both the system message and the finger ID, which is 
         * the id of the StylusDevice on the desktop
         */
        public void ProcessDown(object sender, StylusEventArgs args)
        {
            FingerFlag = true;
            // Touching brings the piece to the front so that it draws above any other piece it
            // overlaps.
            moveRotateScaleBehavior.BringToFront();
            Point position = moveRotateScaleBehavior.GetPosition(args);
            // Each stylus device Id serves as a separate manipulator, which lets several fingers
            // rotate and scale the piece.
            manipulationInertiaProcessor.ProcessDown(((uint) args.StylusDevice.Id), position.ToDrawingPointF());
        }

        public void ProcessUp(object sender, StylusEventArgs args)
        {
            FingerFlag = false;
            Point position = moveRotateScaleBehavior.GetPosition(args);
            manipulationInertiaProcessor.ProcessUp(((uint)args.StylusDevice.Id), position.ToDrawingPointF());
        }

        public void ProcessMove(object sender, StylusEventArgs args)
        {
            Point position = moveRotateScaleBehavior.GetPosition(args);
            manipulationInertiaProcessor.ProcessMove(((uint)args.StylusDevice.Id), position.ToDrawingPointF());
        }

        /// <summary>
        /// Leaving the element is treated as lifting the contact. Otherwise the manipulator would
        /// stay down inside the processor.
        /// </summary>
        public void ProcessLeave(object sender, StylusEventArgs args)
        {
            FingerFlag = false;
            Point position = moveRotateScaleBehavior.GetPosition(args);
            manipulationInertiaProcessor.ProcessUp(((uint)args.StylusDevice.Id), position.ToDrawingPointF());
        }

        /// <summary>
        /// A fixed manipulator Id for the mouse. It must not collide with a real stylus device Id.
        /// </summary>
        private uint MOUSE_DEVICE_ID = 255;
        public void ProcessDown(object sender, MouseEventArgs args)
        {
            if (!FingerFlag)
            {
                MouseFlag = true;
                moveRotateScaleBehavior.BringToFront();
                // Mouse positions are relative to the window, while stylus positions are relative
                // to the canvas. Only the deltas matter, so each contact has to keep using a
                // single reference.
                Point position = args.GetPosition(null);
                manipulationInertiaProcessor.ProcessDown(MOUSE_DEVICE_ID, position.ToDrawingPointF());
            }
        }

        public void ProcessUp(object sender, MouseEventArgs args)
        {
            MouseFlag = false;
            if (!FingerFlag)
            {
                Point position = args.GetPosition(null);
                manipulationInertiaProcessor.ProcessUp(MOUSE_DEVICE_ID, position.ToDrawingPointF());
            }
        }

        public void ProcessMove(object sender, MouseEventArgs args)
        {
            // Without this check, moving the mouse over the element with no button pressed would
            // feed movement to the processor.
            if (MouseFlag)
            {
                Point position = args.GetPosition(null);
                manipulationInertiaProcessor.ProcessMove(MOUSE_DEVICE_ID, position.ToDrawingPointF());
            }
        }

        public void ProcessLeave(object sender, MouseEventArgs args)
        {
            MouseFlag = false;
            if (!FingerFlag)
            {
                Point position = args.GetPosition(null);
                manipulationInertiaProcessor.ProcessUp(MOUSE_DEVICE_ID, position.ToDrawingPointF());
            }
        }

        /*
         * The manipulation handlers hook up the inertia estimation
         * method, raise the associated Manipulation Completed events and set the
         * appropriate inertia manager variables to behave appropriately in a touch manipulation session
         */
        //
        // handle manipulation started events-reset inertia estimation
        //
        void ProcessManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            inertiaParam.Reset();
        }
        //
        // handle manipulation delta events - pass along, update inertia estimation params
        //
        void ProcessManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Every delta is passed on before the estimate is updated. Inertia deltas arrive here
            // too, so they also move the element and refine the estimate.
            ManipulationCompleted(sender, e);
            inertiaParam.Update(e,.4f);
        }
        //
        // handle manipulation completed events - stop inertia estimation
        //
        void ProcessManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {             
            inertiaParam.Stop();
        }
        //
        // before inertia events - set up inertia params
        //
        void OnBeforeInertia(object sender, BeforeInertiaEventArgs e)
        {
              // Estimates are in units per millisecond. The multipliers below adapt them to the
              // processor's parameters, so retune them together. For example, a velocity of 0.2
              // gives a desired displacement of 50.
              manipulationInertiaProcessor.InertiaProcessor.InertiaTimerInterval = 15; // milliseconds
                manipulationInertiaProcessor.InertiaProcessor.MaxInertiaSteps = 500;
                manipulationInertiaProcessor.InertiaProcessor.InitialVelocity = inertiaParam.InitialVelocity;
                manipulationInertiaProcessor.InertiaProcessor.DesiredDisplacement = inertiaParam.InitialVelocity.Magnitude * 250.0f;
                manipulationInertiaProcessor.InertiaProcessor.InitialAngularVelocity = inertiaParam.InitialAngularVelocity * 20 / (float)Math.PI;
                manipulationInertiaProcessor.InertiaProcessor.DesiredRotation = Math.Abs(inertiaParam.InitialAngularVelocity * 
                    (manipulationInertiaProcessor.InertiaProcessor.InertiaTimerInterval) * 540 / (float)Math.PI);
                manipulationInertiaProcessor.InertiaProcessor.InitialExpansionVelocity = inertiaParam.InitialExpansionVelocity * 15;
                manipulationInertiaProcessor.InertiaProcessor.DesiredExpansion = Math.Abs(inertiaParam.InitialExpansionVelocity*4);

        }
    }
}
