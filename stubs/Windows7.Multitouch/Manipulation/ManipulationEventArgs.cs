// Stands in for the Windows 7 Multitouch .NET interop library, which no registry serves.
using System;
using System.Drawing;

namespace Windows7.Multitouch.Manipulation
{
    /// <summary>
    /// Which manipulations a processor computes.
    /// </summary>
    public enum ProcessorManipulations { All }

    /// <summary>
    /// The change of a manipulation since the previous delta: the centroid's movement, the
    /// rotation in radians, the change of the mean distance to the centroid, and the scale.
    /// </summary>
    public class ManipulationDeltaEventArgs : EventArgs
    {
        public ManipulationDeltaEventArgs(SizeF translationDelta, float rotationDelta, float expansionDelta, float scaleDelta)
        {
            TranslationDelta = translationDelta;
            RotationDelta = rotationDelta;
            ExpansionDelta = expansionDelta;
            ScaleDelta = scaleDelta;
        }

        public SizeF TranslationDelta { get; private set; }
        public float RotationDelta { get; private set; }
        public float ExpansionDelta { get; private set; }
        public float ScaleDelta { get; private set; }
    }

    public class ManipulationStartedEventArgs : EventArgs
    {
    }

    public class ManipulationCompletedEventArgs : EventArgs
    {
    }

    public class BeforeInertiaEventArgs : EventArgs
    {
    }
}
