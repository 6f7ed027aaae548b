/*
 * Keeps a framework element clipped to its own bounds. On attach it installs a rectangle geometry
 * as the clip and sizes it to the element's current actual size. It then resizes the clip on every
 * size change, until detach removes the handler and clears the clip.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Interactivity;

namespace Velsator.Behaviors.Touch.Silverlight
{
    public class AutoClipBehavior : Behavior<DependencyObject>
    {
        RectangleGeometry _rectGeo;

        protected override void OnAttached()
        {
            base.OnAttached();
            // Targets that are not a FrameworkElement get no clip and no handler, so the behavior
            // does nothing for them.
            if (AssociatedObject is FrameworkElement)
            {
                FrameworkElement fe = AssociatedObject as FrameworkElement;
                fe.SizeChanged += AttachedObjectSizeChanged;
                _rectGeo = new RectangleGeometry();
                fe.Clip = _rectGeo;
                OnAdjustClip(fe, new Size(fe.ActualWidth, fe.ActualHeight));
            }
        }

        /// <summary>
        /// Overridable for a different clip shape; the default rectangle starts at the element's
        /// origin, so content outside 0..width and 0..height is hidden.
        /// </summary>
        protected virtual void OnAdjustClip(FrameworkElement fe, Size sz)
        {
            _rectGeo.Rect = new Rect(0, 0, sz.Width, sz.Height);
        }

        void AttachedObjectSizeChanged(object sender, SizeChangedEventArgs e)
        {
            OnAdjustClip(AssociatedObject as FrameworkElement, e.NewSize);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            if (AssociatedObject is FrameworkElement)
            {
                FrameworkElement fe = AssociatedObject as FrameworkElement;
                fe.SizeChanged -= AttachedObjectSizeChanged;
                fe.Clip = null;
                _rectGeo = null;
            }
        }
    }
}
