using System.Runtime.InteropServices;

namespace Talvifen.IdentityGuard.Shared.Native
{
    public class GradientSupport
    {
        /// <summary>
        /// A vertex of a gradient: position, then 16-bit colour channels (the colour byte goes in
        /// the high byte).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TRIVERTEX
        {
            public int x;          // LONG x;
            public int y;          // LONG y;
            public ushort Red;     // COLOR16 Red;
            public ushort Green;   // COLOR16 Green;
            public ushort Blue;    // COLOR16 Blue;
            public ushort Alpha;   // COLOR16 Alpha;
        }

        /// <summary>
        /// Indexes of the upper-left and lower-right vertices of a rectangle to fill.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GRADIENT_RECT
        {
            public uint UpperLeft;   // ULONG UpperLeft;
            public uint LowerRight;  // ULONG LowerRight;
        }
    }
}
