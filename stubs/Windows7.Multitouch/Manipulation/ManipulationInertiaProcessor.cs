// Stands in for the Windows 7 Multitouch .NET interop library, which no registry serves.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Threading;

namespace Windows7.Multitouch.Manipulation
{
    /// <summary>
    /// Tracks one manipulator per id and turns their movement into manipulation deltas. When the
    /// last manipulator lifts, it glides on the timer with the parameters of InertiaProcessor.
    /// </summary>
    public class ManipulationInertiaProcessor
    {
        private readonly Dictionary<uint, PointF> manipulators = new Dictionary<uint, PointF>();
        private readonly DispatcherTimer timer;
        private float radius;   // mean distance of the manipulators to their centroid, for the glide's scale
        private int inertiaStep;
        private int inertiaSteps;

        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted = delegate { };
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta = delegate { };
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted = delegate { };
        public event EventHandler<BeforeInertiaEventArgs> BeforeInertia = delegate { };

        /// <summary>
        /// The manipulations argument is ignored, so this stub always reports translation, rotation
        /// and expansion. The library instead passes these flags on to the Windows manipulation
        /// processor, so that only the chosen manipulations are computed.
        /// </summary>
        public ManipulationInertiaProcessor(ProcessorManipulations manipulations, DispatcherTimer timer)
        {
            InertiaProcessor = new InertiaProcessor();
            this.timer = timer;
            timer.Tick += InertiaTick;
        }

        public InertiaProcessor InertiaProcessor { get; private set; }

        public void ProcessDown(uint id, PointF location)
        {
            if (manipulators.Count == 0)
            {
                timer.Stop();
                radius = 0;
                ManipulationStarted(this, new ManipulationStartedEventArgs());
            }
            manipulators[id] = location;
        }

        public void ProcessMove(uint id, PointF location)
        {
            if (!manipulators.ContainsKey(id))
                return;

            PointF oldCentroid = Centroid();
            float oldRadius = MeanDistance(oldCentroid);
            PointF previous = manipulators[id];
            manipulators[id] = location;
            PointF newCentroid = Centroid();
            float newRadius = MeanDistance(newCentroid);

            float rotation = 0, expansion = 0, scale = 1;
            if (manipulators.Count > 1)
            {
                // The mean of each manipulator's change of angle about the centroid.
                foreach (KeyValuePair<uint, PointF> pair in manipulators)
                {
                    PointF before = pair.Key == id ? previous : pair.Value;
                    double change = Math.Atan2(pair.Value.Y - newCentroid.Y, pair.Value.X - newCentroid.X)
                        - Math.Atan2(before.Y - oldCentroid.Y, before.X - oldCentroid.X);
                    rotation += (float)Math.IEEERemainder(change, 2 * Math.PI);
                }
                rotation /= manipulators.Count;
                expansion = newRadius - oldRadius;
                if (oldRadius > 0)
                    scale = newRadius / oldRadius;
                radius = newRadius;
            }
            ManipulationDelta(this, new ManipulationDeltaEventArgs(
                new SizeF(newCentroid.X - oldCentroid.X, newCentroid.Y - oldCentroid.Y), rotation, expansion, scale));
        }

        public void ProcessUp(uint id, PointF location)
        {
            if (!manipulators.Remove(id))
                return;
            if (manipulators.Count > 0)
                return;

            BeforeInertia(this, new BeforeInertiaEventArgs());
            InertiaProcessor p = InertiaProcessor;
            float duration = Math.Max(StopTime(p.InitialVelocity.Magnitude, p.DesiredDisplacement),
                Math.Max(StopTime(p.InitialAngularVelocity, p.DesiredRotation), StopTime(p.InitialExpansionVelocity, p.DesiredExpansion)));
            inertiaStep = 0;
            inertiaSteps = p.InertiaTimerInterval > 0
                ? Math.Min((int)Math.Ceiling(duration / p.InertiaTimerInterval), p.MaxInertiaSteps) : 0;
            if (inertiaSteps > 0)
            {
                timer.Interval = TimeSpan.FromMilliseconds(p.InertiaTimerInterval);
                timer.Start();
            }
            else
            {
                ManipulationCompleted(this, new ManipulationCompletedEventArgs());
            }
        }

        private void InertiaTick(object sender, EventArgs e)
        {
            InertiaProcessor p = InertiaProcessor;
            float from = inertiaStep * p.InertiaTimerInterval;
            float to = from + p.InertiaTimerInterval;
            float speed = p.InitialVelocity.Magnitude;
            float distance = Step(speed, p.DesiredDisplacement, from, to);
            SizeF translation = speed > 0
                ? new SizeF(p.InitialVelocity.X / speed * distance, p.InitialVelocity.Y / speed * distance) : SizeF.Empty;
            float rotation = Step(p.InitialAngularVelocity, p.DesiredRotation, from, to);
            float expansion = Step(p.InitialExpansionVelocity, p.DesiredExpansion, from, to);
            float scale = 1;
            if (radius > 0)
            {
                scale = (radius + expansion) / radius;
                radius += expansion;
            }
            ManipulationDelta(this, new ManipulationDeltaEventArgs(translation, rotation, expansion, scale));

            if (++inertiaStep >= inertiaSteps)
            {
                timer.Stop();
                ManipulationCompleted(this, new ManipulationCompletedEventArgs());
            }
        }

        /// <summary>
        /// Milliseconds until a motion that starts at velocity and slows evenly comes to rest
        /// after covering desired.
        /// </summary>
        private static float StopTime(float velocity, float desired)
        {
            return velocity == 0 ? 0 : 2 * Math.Abs(desired) / Math.Abs(velocity);
        }

        /// <summary>
        /// The signed distance that such a motion has covered after time milliseconds.
        /// </summary>
        private static float Covered(float velocity, float desired, float time)
        {
            float stop = StopTime(velocity, desired);
            if (time >= stop)
                return Math.Sign(velocity) * Math.Abs(desired);
            return velocity * time - velocity * time * time / (2 * stop);
        }

        /// <summary>
        /// The signed distance that such a motion covers from one time to another.
        /// </summary>
        private static float Step(float velocity, float desired, float from, float to)
        {
            return Covered(velocity, desired, to) - Covered(velocity, desired, from);
        }

        private PointF Centroid()
        {
            float x = 0, y = 0;
            foreach (PointF point in manipulators.Values)
            {
                x += point.X;
                y += point.Y;
            }
            return new PointF(x / manipulators.Count, y / manipulators.Count);
        }

        private float MeanDistance(PointF centroid)
        {
            float sum = 0;
            foreach (PointF point in manipulators.Values)
                sum += (float)Math.Sqrt((point.X - centroid.X) * (point.X - centroid.X) + (point.Y - centroid.Y) * (point.Y - centroid.Y));
            return sum / manipulators.Count;
        }
    }
}
