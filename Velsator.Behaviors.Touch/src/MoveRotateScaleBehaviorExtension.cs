using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

namespace Velsator.Behaviors.Touch
{
    //These calculations make the touch UIElements zoomable in their local space
    //vs. their space relative to the canvas. Without these calculations,
    //you can see significant skew effects.
    /// <summary>
    /// Static class providing extension methods that aid in computing the
    /// appropriate transformations of an element applied with the MoveRotateScaleBehavior.
    /// </summary>
    public static class MoveRotateScaleBehaviorExtension
    {
        /// <summary>
        /// Returns the x-offset of an element
        /// </summary>
        /// <param name="moveRotateScaleBehavior"></param>
        /// <returns></returns>
        public static double GetXOffset(this TranslateRotateScaleBehavior moveRotateScaleBehavior)
        {
            //Compute where the element is in window coordinates
            Window parentWindow = Window.GetWindow(moveRotateScaleBehavior.ContextedElement);
            Point contextElementPosition = moveRotateScaleBehavior.ContextedElement.TransformToAncestor(parentWindow)
                    .Transform(new Point(0, 0));
            //compute where the element's parent begins in window coordinates
            Point spatialContextPosition = moveRotateScaleBehavior.SpatialContext.TransformToAncestor(parentWindow)
                .Transform(new Point(0, 0));
            //compute the difference between these coordinate systems
            Vector vector = contextElementPosition - spatialContextPosition;
            //working backwards, return the difference between the upper left most corner of the element and its parent's
            //coordinate system, which is the difference between the coordinate systems plus half the element's width.
            return ((FrameworkElement)moveRotateScaleBehavior.ContextedElement).ActualWidth / 2 + vector.X;
        }

        /// <summary>
        /// Returns the y-offset of an element
        /// </summary>
        /// <param name="moveRotateScaleBehavior"></param>
        /// <returns></returns>
        public static double GetYOffset(this TranslateRotateScaleBehavior moveRotateScaleBehavior)
        {
            Window parentWindow = Window.GetWindow(moveRotateScaleBehavior.ContextedElement);
            Point contextElementPosition = moveRotateScaleBehavior.ContextedElement.TransformToAncestor(parentWindow)
                    .Transform(new Point(0, 0));
            Point spatialContextPosition = moveRotateScaleBehavior.SpatialContext.TransformToAncestor(parentWindow)
                .Transform(new Point(0, 0));
            Vector vector = contextElementPosition - spatialContextPosition;
            return ((FrameworkElement)moveRotateScaleBehavior.ContextedElement).ActualHeight / 2 + vector.Y;
        }

        /// <summary>
        /// Clamps the stylus point to the canvas rectangle from 0 to ActualWidth and 0 to
        /// ActualHeight.
        /// </summary>
        public static Point GetBoundedPosition(this TranslateRotateScaleBehavior moveRotateScaleBehavior, StylusEventArgs args)
        {
            Point position = args.GetPosition(moveRotateScaleBehavior.SpatialContext);
            if (position.X > moveRotateScaleBehavior.SpatialContext.ActualWidth)
                position.X = moveRotateScaleBehavior.SpatialContext.ActualWidth;
            if (position.X < 0)
                position.X = 0;
            if (position.Y > moveRotateScaleBehavior.SpatialContext.ActualHeight)
                position.Y = moveRotateScaleBehavior.SpatialContext.ActualHeight;
            if (position.Y < 0)
                position.Y = 0;
            return position;
        }

        /// <summary>
        /// The point is unclamped and relative to the canvas, so the manipulation processor sees
        /// movement even past the edges.
        /// </summary>
        public static Point GetPosition(this TranslateRotateScaleBehavior moveRotateScaleBehavior, StylusEventArgs args)
        {
            return args.GetPosition(moveRotateScaleBehavior.SpatialContext);
        }

        public static void BringToFront(this TranslateRotateScaleBehavior moveRotateScaleBehavior)
        {
            // Finds the highest ZIndex among siblings, or 0 when the canvas is empty, then places
            // this element one above it. Repeated touches keep raising the values without limit.
            int topZ = moveRotateScaleBehavior.SpatialContext.Children.Cast<UIElement>().OrderByDescending(child => Panel.GetZIndex(child)).Select(child => Panel.GetZIndex(child)).FirstOrDefault();
            topZ++;
            Panel.SetZIndex(moveRotateScaleBehavior.ContextedElement, topZ);
        }

    }
}
