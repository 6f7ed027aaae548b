/*
 * Extension helpers for TranslateRotateScaleBehavior that read touch positions and restack its
 * element. Positions come straight from the touch point, and the bounded variant clamps each axis
 * to the SpatialContext's actual size. BringToFront reads the canvas ZIndex of every child of
 * SpatialContext and places ContextedElement one above the highest.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input.Manipulations;

namespace Velsator.Behaviors.Touch.Silverlight
{

    public static class MoveRotateScaleBehaviorExtension
    {
        /// <summary>
        /// Clamps the touch point to 0..ActualWidth and 0..ActualHeight of SpatialContext.
        /// </summary>
        public static Point GetBoundedPosition(this TranslateRotateScaleBehavior moveRotateScaleBehavior, TouchEventArgs args)
        {
            
            // Point is a struct, so the clamping edits this local copy and leaves the event's
            // touch point untouched.
            Point position = args.TouchPoint.Position;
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

        public static Point GetPosition(this TranslateRotateScaleBehavior moveRotateScaleBehavior, TouchEventArgs args)
        {
            return args.TouchPoint.Position;
        }

        public static void BringToFront(this TranslateRotateScaleBehavior moveRotateScaleBehavior)
        {
            // Children are sorted by ZIndex with the highest first.
            var children = moveRotateScaleBehavior.SpatialContext.Children.Cast<UIElement>().OrderByDescending(child => Canvas.GetZIndex(child));
            // With no children, FirstOrDefault yields 0, so the element gets ZIndex 1. If
            // ContextedElement is already the highest, it still moves up by one, e.g. from 5 to 6.
            int highestZ = children.Select(child => Canvas.GetZIndex(child)).FirstOrDefault();
            // set child as highest
            highestZ++;
            Canvas.SetZIndex(moveRotateScaleBehavior.ContextedElement, highestZ);

        }

    }

}
