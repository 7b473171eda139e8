// Stand-in for the Windows CE device library Microsoft.WindowsCE.Forms, so the client runs under Mono.
namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// Device settings.
    /// </summary>
    public static class SystemSettings
    {
        /// <summary>
        /// PocketPC, the touch device, which a desktop with a mouse resembles.
        /// </summary>
        public static WinCEPlatform Platform
        {
            get { return WinCEPlatform.PocketPC; }
        }

        /// <summary>
        /// Starts at Angle0. Setting it only records the value; the desktop screen does not turn.
        /// </summary>
        public static ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Angle0;
    }
}
