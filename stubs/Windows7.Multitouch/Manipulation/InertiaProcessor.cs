// Stands in for the Windows 7 Multitouch .NET interop library, which no registry serves.
namespace Windows7.Multitouch.Manipulation
{
    /// <summary>
    /// The parameters of the glide that follows a manipulation. Velocities are per millisecond;
    /// each desired value is the total that the glide covers while it slows evenly to rest.
    /// </summary>
    public class InertiaProcessor
    {
        public int InertiaTimerInterval { get; set; }
        public int MaxInertiaSteps { get; set; }
        public VectorF InitialVelocity { get; set; }
        public float DesiredDisplacement { get; set; }
        public float InitialAngularVelocity { get; set; }
        public float DesiredRotation { get; set; }
        public float InitialExpansionVelocity { get; set; }
        public float DesiredExpansion { get; set; }
    }
}
