// Stands in for the Windows 7 Multitouch .NET interop library, which no registry serves.
using System.Drawing;
using System.Windows;
using System.Windows.Threading;

namespace Windows7.Multitouch.WPF
{
    public static class Factory
    {
        /// <summary>
        /// A timer on the calling thread's WPF dispatcher, for the processor's inertia.
        /// </summary>
        public static DispatcherTimer CreateTimer()
        {
            return new DispatcherTimer();
        }

        /// <summary>
        /// Stands in for the system switch that routes a digitizer's input to the window's stylus
        /// events. There is no digitizer here, so it does nothing.
        /// </summary>
        public static void EnableStylusEvents(Window window)
        {
        }

        public static PointF ToDrawingPointF(this System.Windows.Point point)
        {
            return new PointF((float)point.X, (float)point.Y);
        }
    }
}
