namespace Talvifen.IdentityGuard.Shared.Graphics
{
    /// <summary>
    /// Pixel and font sizes of one screen layout. ToString names the folder under Resources that
    /// holds the layout's art, so the art must match these sizes.
    /// </summary>
    public class DimensionSet
    {
        /// <summary>
        /// The layout for 240x320 portrait screens, with its art in Resources/Qvga.
        /// </summary>
        public static readonly DimensionSet Qvga = new DimensionSet("Qvga")
            {
                Width = 240,
                HeaderHeight = 28,
                FooterHeight = 24,
                HeaderFontSize = 12,
                FooterFontSize = 7,
                // 112 wide is the "small" identity logo that ConfigFile asks for.
                IdentityImageWidth = 112,
                IdentityImageHeight = 32,
                LogoPanelWidth = 240,
                LogoPanelHeight = 48,
                TalvifenLogoWidth = 64,
                TalvifenLogoHeight = 20,
                RegistrationCodeFontSize = 16,
                FlipClockBackgroundWidth = 240,
                FlipClockBackgroundHeight = 100,
                FlipClockHeaderFontSize = 9,
                FlipClockFooterFontSize = 7,
                // Eight 26-wide digits (a 28+28 high card over a 4 high tray) split 4+4 by the
                // gap: 12 + 8 * 26 + 8 = 228, leaving 12 on the right.
                FlipClockDigitOffsetX = 12,
                FlipClockDigitOffsetY = 30,
                FlipClockDigitGap = 8,
                FlipClockProgressBarHeight = 36,
                FlipClockProgressBarOffsetY = 0,
                // Thirty 6x8 LEDs 2 apart: 1 + 29 * 8 + 6 = 239.
                FlipClockLedOffsetX = 1,
                FlipClockLedOffsetY = 6,
                FlipClockLedWidth = 6,
                FlipClockLedHeight = 8,
                FlipClockLedGap = 2
            };

        private static readonly DimensionSet _current = Qvga;

        private readonly string _name;

        private DimensionSet(string name)
        {
            _name = name;
        }

        /// <summary>
        /// The only set is Qvga, so it is current from the start, before the splash screen paints.
        /// </summary>
        public static DimensionSet Current
        {
            get { return _current; }
        }

        public int Width { get; private set; }
        public int HeaderHeight { get; private set; }
        public int FooterHeight { get; private set; }
        public int HeaderFontSize { get; private set; }
        public int FooterFontSize { get; private set; }
        public int IdentityImageWidth { get; private set; }
        public int IdentityImageHeight { get; private set; }
        public int LogoPanelWidth { get; private set; }
        public int LogoPanelHeight { get; private set; }
        public int TalvifenLogoWidth { get; private set; }
        public int TalvifenLogoHeight { get; private set; }
        public int RegistrationCodeFontSize { get; private set; }
        public int FlipClockBackgroundWidth { get; private set; }
        public int FlipClockBackgroundHeight { get; private set; }
        public int FlipClockHeaderFontSize { get; private set; }
        public int FlipClockFooterFontSize { get; private set; }
        public int FlipClockDigitOffsetX { get; private set; }
        public int FlipClockDigitOffsetY { get; private set; }
        public int FlipClockDigitGap { get; private set; }
        public int FlipClockProgressBarHeight { get; private set; }
        public int FlipClockProgressBarOffsetY { get; private set; }
        public int FlipClockLedOffsetX { get; private set; }
        public int FlipClockLedOffsetY { get; private set; }
        public int FlipClockLedWidth { get; private set; }
        public int FlipClockLedHeight { get; private set; }
        public int FlipClockLedGap { get; private set; }

        public override string ToString()
        {
            return _name;
        }
    }
}
