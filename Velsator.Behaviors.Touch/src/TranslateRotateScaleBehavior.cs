using System;
using System.Windows;
using System.Windows.Interactivity;
using Windows7.Multitouch.Manipulation;
using Windows7.Multitouch.WPF;
using Windows7.Multitouch.Handler;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using Vector = System.Windows.Vector;

namespace Velsator.Behaviors.Touch
{
    /// <summary>
    /// A behavior that can be applied to a UIElement that enables that element
    /// to be moved, rotated, and scaled using multitouch input from Windows
    /// 7 multitouch. Because the transforms are applied in terms of the parents
    /// coordinate system, a containing canvas is necessary and this gesture
    /// can only be applied to items whose parents are of CLR type Canvas.
    /// </summary>
    public class TranslateRotateScaleBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Feeds manipulation deltas into OnTouchManipulation; it is created in OnAttached.
        /// </summary>
        ContextualElementTracker elementTracker;
        TransformGroup transformGroup;
        TranslateTransform translateTransform;
        ScaleTransform scaleTransform;
        RotateTransform rotateTransform;
        /// <summary>
        /// Distance from the canvas origin to the element's centre, captured on Loaded. The bounds
        /// subtract it so that translation values map to canvas space.
        /// </summary>
        double xOffset = 0;
        double yOffset = 0;
        /// <summary>
        /// Scale limits as multiples of the element's size. They are recomputed on Loaded from
        /// MinimumScale and MaximumScale, which are given in pixels.
        /// </summary>
        double minScale = 1;
        double maxScale = 5;
        //Dependency Properties
        public static readonly DependencyProperty CanTranslateProperty =
            DependencyProperty.Register("CanTranslate", typeof(bool),
            typeof(TranslateRotateScaleBehavior), null);

        public static readonly DependencyProperty CanRotateProperty =
            DependencyProperty.Register("CanRotate", typeof(bool),
            typeof(TranslateRotateScaleBehavior), null);

        public static readonly DependencyProperty CanScaleProperty =
            DependencyProperty.Register("CanScale", typeof(bool),
            typeof(TranslateRotateScaleBehavior), null);

        /// <summary>
        /// Given in pixels. Zero or less keeps the default limit of 1 to 5.
        /// </summary>
        public static readonly DependencyProperty MinimumScaleProperty =
            DependencyProperty.Register("MinimumScale", typeof(int),
            typeof(TranslateRotateScaleBehavior), null);

        public static readonly DependencyProperty MaximumScaleProperty =
            DependencyProperty.Register("MaximumScale", typeof(int),
            typeof(TranslateRotateScaleBehavior), null);

        /// <summary>
        /// Given in canvas pixels. Only values above zero are applied, on Loaded.
        /// </summary>
        public static readonly DependencyProperty XLocationProperty =
            DependencyProperty.Register("XLocation", typeof(int),
            typeof(TranslateRotateScaleBehavior), null);

        public static readonly DependencyProperty YLocationProperty =
            DependencyProperty.Register("YLocation", typeof(int),
            typeof(TranslateRotateScaleBehavior), null);

        public TranslateRotateScaleBehavior()
        {
            CanTranslate = true;
            CanRotate = true;
            CanScale = true;
           
        }


        /// <summary>
        /// The containing canvas that this object resides in
        /// </summary>
        private Canvas spatialContext;
        public Canvas SpatialContext
        {
            get { return spatialContext; }
            set { spatialContext = value; }
        }

        public UIElement ContextedElement { get; set; }

        /// <summary>
        /// The bounds allow the element's centre to move anywhere inside the canvas, so up to half
        /// the element can extend past an edge.
        /// </summary>
        public double LeftBound
        {
            get { return 0-xOffset;}
        }
        public double RightBound
        {
            // This reads SpatialContext, so it fails if the parent was not a Canvas and
            // SpatialContext is null.
            get { return LeftBound + SpatialContext.RenderSize.Width; }
        }
        public double TopBound
        {
            get { return 0-yOffset; }
        }
        public double BottomBound
        {
            get { return TopBound + SpatialContext.RenderSize.Height;}
        }
        /// <summary>
        /// Boolean variable that, when true, enables the translate capability.
        /// </summary>
        public bool CanTranslate
        {
            get { return (bool)GetValue(CanTranslateProperty); }
            set { SetValue(CanTranslateProperty, value); }
        }
        /// <summary>
        /// Boolean variable that, when true, enables the rotate capability.
        /// </summary>
        public bool CanRotate
        {
            get { return (bool)GetValue(CanRotateProperty); }
            set { SetValue(CanRotateProperty, value); }
        }
        /// <summary>
        /// Boolean variable that, when true, enables the scale capability.
        /// </summary>
        public bool CanScale
        {
            get { return (bool)GetValue(CanScaleProperty); }
            set { SetValue(CanScaleProperty, value); }
        }

        public int MinimumScale
        {
            get { return (int)GetValue(MinimumScaleProperty); }
            set { SetValue(MinimumScaleProperty, value); }
        }
        public int MaximumScale
        {
            get { return (int)GetValue(MaximumScaleProperty); }
            set { SetValue(MaximumScaleProperty, value); }
        }
        public int XLocation
        {
            get { return (int)GetValue(XLocationProperty); }
            set { SetValue(XLocationProperty, value); }
        }
        public int YLocation
        {
            get { return (int)GetValue(YLocationProperty); }
            set { SetValue(YLocationProperty, value); }
        }
        /// <summary>
        /// The x-coordinate in the coordinate system of the containing canvas
        /// that denotes where the gestured object lies.
        /// </summary>
        public double X
        {
            get 
            {
                
                return translateTransform.X;
            }
            set
            {
                
                // Clamping in the setter means every translation, including gliding after release,
                // stays inside the canvas.
                if (value < LeftBound)
                {
                    value = LeftBound;
                }
                if (value > RightBound)
                {
                    value = RightBound;
                }
                translateTransform.X = value;
            }
        }
        /// <summary>
        /// The y-coordinate in the coordinate system of the containing canvas
        /// that denotes where the gestured object lies.
        /// </summary>
        public double Y
        {
            get 
            {
                return translateTransform.Y; 
            }
            set
            {
                if (value < TopBound)
                {
                    value = TopBound;
                }
                if (value > BottomBound)
                {
                    value = BottomBound;
                }
                translateTransform.Y = value;
            }
        }
        /// <summary>
        /// The scale applied to the gestured UIElement
        /// </summary>
        public double Scale
        {
            get
            {
                return scaleTransform.ScaleX;
            }
            set
            {
                // Both axes share one value so that scaling never distorts the aspect ratio.
                if (value < minScale) value = minScale;
                if (value > maxScale) value = maxScale;
                scaleTransform.ScaleX = value;
                scaleTransform.ScaleY = value;
            }
        }
        /// <summary>
        /// The angle of rotation applied to the gestured UIElement
        /// </summary>
        public double Angle
        {
            get
            {
                return rotateTransform.Angle;
            }
            set
            {
                rotateTransform.Angle = value;
            }
        }

        /// <summary>
        /// All transforms are created here, so X, Y, Scale and Angle must not be used before the
        /// behaviour is attached.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            //Set the render transform origin so the element spins about its center.
            AssociatedObject.RenderTransformOrigin = new Point(.5, .5);

            //Create the required transforms to apply the appropriate gesture
            transformGroup = new TransformGroup();
            rotateTransform = new RotateTransform();
            scaleTransform = new ScaleTransform();
            translateTransform = new TranslateTransform();
            // Rotation and scale come before translation so that both act about the element's
            // centre rather than about the canvas position.
            transformGroup.Children.Add(rotateTransform);
            transformGroup.Children.Add(scaleTransform);
            transformGroup.Children.Add(translateTransform);

            AssociatedObject.RenderTransform = transformGroup;

            //Check that the sytem is multitouch ready so gesture will take place.
            if (!DigitizerCapabilities.IsMultiTouchReady)
            {
                // Only a warning is shown; the behaviour still attaches, and mouse input keeps
                // working.
                MessageBox.Show("Multitouch is not availible");
            }

            //Check that the gestured elements' parent is of CLR type canvas so the transforms
            //will take place in the appropriate coordinate system.
            if (AssociatedObject.Parent.GetType() != typeof(Canvas))
            {
                // Only a warning is shown. After it, the as-cast leaves SpatialContext null and
                // the bounds computations will throw.
                MessageBox.Show("Sorry, the MoveZoomRotateContainerBehavior can " + 
                    "only be applied to objects who have parents of CLR type Canvas at this time.");
            }

            //Set the spatialContext and contextedElement appropriately.
            SpatialContext = AssociatedObject.Parent as Canvas;
            ContextedElement = AssociatedObject;

            //Instantiate the contextual element tracker.
            elementTracker = new ContextualElementTracker(this, AssociatedObject);
            elementTracker.ManipulationCompleted +=
                new EventHandler<ManipulationDeltaEventArgs>(OnTouchManipulation);
            

            // Offsets and sizes depend on layout, so they are read only after the element has
            // loaded and its ActualWidth and ActualHeight are valid.
            AssociatedObject.Loaded += (s,e)=>
                                           {
                                               xOffset = this.GetXOffset();
                                               yOffset = this.GetYOffset();
                                               
                                               // Both limits are divided by the width, as the snap checks
                                               // below compare with it. For example, a minimum of 50 on a
                                               // 100-wide element gives minScale 0.5.
                                               if (MinimumScale > 0) minScale = MinimumScale/AssociatedObject.ActualWidth;
                                               if (MaximumScale > 0) maxScale = MaximumScale/AssociatedObject.ActualWidth;
                                               // When the element starts outside the pixel limits,
                                               // it is snapped to the nearest limit at load.
                                               if (MinimumScale>0 && MinimumScale>AssociatedObject.ActualWidth) Scale = minScale;
                                               if (MaximumScale > 0 && MaximumScale < AssociatedObject.ActualWidth) Scale = maxScale;
                                               
                                               // XLocation names the element's centre in canvas
                                               // pixels. Subtracting the offset turns it into a
                                               // translation value.
                                               if (XLocation > 0) X = XLocation-xOffset;
                                               if (YLocation > 0) Y = YLocation-yOffset;
                                           };


        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            elementTracker.ManipulationCompleted -=
                new EventHandler<ManipulationDeltaEventArgs>(OnTouchManipulation);
        }

        /// <summary>
        /// Adjust's the associated object's position, angle, and scale by the appropriate number
        /// of degrees if the relevant option is selected when an element generates a
        /// touch manipulation event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnTouchManipulation(object sender, ManipulationDeltaEventArgs args)
        {
            if (CanTranslate)
            {
                X += args.TranslationDelta.Width;
                Y += args.TranslationDelta.Height;
            }
            if (CanRotate)
            {
                // RotationDelta is in radians, while RotateTransform expects degrees.
                Angle += args.RotationDelta * 180 / Math.PI;
            }
            if (CanScale)
            {
                // ScaleDelta is multiplicative, so it compounds on the current scale, which is
                // then clamped.
                Scale *= args.ScaleDelta;
            }
        }

    }
}
