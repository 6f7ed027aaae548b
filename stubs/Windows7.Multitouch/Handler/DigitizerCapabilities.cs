// Stands in for the Windows 7 Multitouch .NET interop library, which no registry serves.
namespace Windows7.Multitouch.Handler
{
    public static class DigitizerCapabilities
    {
        /// <summary>
        /// Stands in for the query of the digitizer device. There is none here, so it answers
        /// false.
        /// </summary>
        public static bool IsMultiTouchReady
        {
            get { return false; }
        }
    }
}
