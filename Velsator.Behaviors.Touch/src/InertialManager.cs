/*
 * Keeps running estimates of translation, rotation and expansion velocity per millisecond, used to
 * seed inertia when a manipulation ends. Reset zeroes them and starts timing, each Update blends
 * in the newest delta divided by the milliseconds since the previous call, and Stop halts timing.
 * The tracker calls these on manipulation start, delta and completion, with a history weight of
 * 0.4.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Interactivity;
using Windows7.Multitouch.Manipulation;
using Windows7.Multitouch.WPF;
using Windows7.Multitouch.Handler;
using System.Windows.Controls;
using System.Windows.Input;
using Vector = System.Windows.Vector;

namespace Velsator.Behaviors.Touch
{
    /// <summary>
    /// Maintains information about the previous states of a given element
    /// </summary>
    public class InertialManager
    {
        private VectorF _initialVelocity;
        public VectorF InitialVelocity
        {
            get { return _initialVelocity; }
            set { _initialVelocity = value; }
        }

        private float _initialAngularVelocity;
        public float InitialAngularVelocity
        {
            get { return _initialAngularVelocity; }
            set { _initialAngularVelocity = value; }
        }

        private float _initialExpansionVelocity;
        public float InitialExpansionVelocity
        {
            get { return _initialExpansionVelocity; }
            set { _initialExpansionVelocity = value; }
        }

        public void Reset()
        {
            InitialVelocity = new VectorF(0.0f, 0.0f);
            InitialAngularVelocity = 0.0f;
            InitialExpansionVelocity = 0.0f;
            _stopwatch.Reset();
            _stopwatch.Start();
        }


        public void Stop()
        {
            _stopwatch.Stop();
        }

        public void Update(ManipulationDeltaEventArgs e, float history)
        {
            // Whole milliseconds since the last Reset or Update, so deltas that arrive quickly can
            // read zero.
            float time = _stopwatch.ElapsedMilliseconds;
            // prevent divide-by-zero exceptions
            if (time == 0)
            {
                time = 1;
            }
            // With history 0.4, an old velocity of (0,0) and a delta of (10,0) over 5 ms, X
            // becomes 10 × 0.6 / 5 = 1.2.
            InitialVelocity = InitialVelocity * history + ((VectorF)e.TranslationDelta * (1.0f - history) / time);
            InitialAngularVelocity = InitialAngularVelocity * history + e.RotationDelta * (1.0f - history) / time;
            InitialExpansionVelocity = InitialExpansionVelocity * history + e.ExpansionDelta * (1.0f - history) / time;
            if (InitialVelocity.Magnitude / time > 0.2f)
            {
                // This rescales the velocity to a magnitude of 0.2 / time: in that example 1.2 / 5
                // exceeds 0.2, so the magnitude becomes 0.04.
                InitialVelocity *= 0.2f / InitialVelocity.Magnitude / time;
            }


            // Restarting here means the next Update times only the gap between deltas.
            _stopwatch.Reset();
            _stopwatch.Start();


        }

        public Stopwatch _stopwatch = new Stopwatch();
       
    }
}
