/*
 * GDI+-style pixel format codes. The high bits are property flags, bits 8 to 15 hold bits per
 * pixel, and the low byte is a format index; PixelFormat24bppRGB, for example, is 0x20000 | 0x1800
 * | 8 = 0x21808.
 */
namespace Talvifen.IdentityGuard.Shared.Native
{
  public enum PixelFormatID
  {
    PixelFormatIndexed = 65536, // 0x00010000
    PixelFormatGDI = 131072, // 0x00020000
    PixelFormatAlpha = 262144, // 0x00040000
    PixelFormatPAlpha = 524288, // 0x00080000
    PixelFormatExtended = 1048576, // 0x00100000
    PixelFormatCanonical = 2097152, // 0x00200000
    /// <summary>
    /// Undefined and DontCare share the value 0.
    /// </summary>
    PixelFormatUndefined = 0,
    PixelFormatDontCare = 0,
    /// <summary>
    /// Shift binds tighter than |, so 1 &lt;&lt; 8 places the bit depth in the second byte before
    /// the flags are combined.
    /// </summary>
    PixelFormat1bppIndexed = PixelFormatIndexed | PixelFormatGDI | 1 << 8 | 1,
    PixelFormat4bppIndexed = PixelFormatIndexed | PixelFormatGDI | 4 << 8 | 2,
    PixelFormat8bppIndexed = PixelFormatIndexed | PixelFormatGDI | 8 << 8 | 3,
    PixelFormat16bppRGB555 = PixelFormatGDI | 16 << 8 | 5,
    PixelFormat16bppRGB565 = PixelFormatGDI | 16 << 8 | 6,
    PixelFormat16bppARGB1555 = PixelFormatAlpha | PixelFormatGDI | 16 << 8 | 7,
    PixelFormat24bppRGB = PixelFormatGDI | 24 << 8 | 8,
    PixelFormat32bppRGB = PixelFormatGDI | 32 << 8 | 9,
    PixelFormat32bppARGB = PixelFormatGDI | PixelFormatAlpha | PixelFormatCanonical | 32 << 8 | 10, // 0x0026200A
    PixelFormat32bppPARGB = PixelFormatGDI | PixelFormatAlpha | PixelFormatPAlpha | 32 << 8 | 11, // 0x000E200B
    PixelFormat48bppRGB = PixelFormatExtended | 48 << 8 | 12, // 0x0010300C
    PixelFormat64bppARGB = PixelFormatAlpha | PixelFormatExtended | PixelFormatCanonical | 64 << 8 | 13, // 0x0034400D
    PixelFormat64bppPARGB = PixelFormatAlpha | PixelFormatPAlpha | PixelFormatExtended | 64 << 8 | 14, // 0x001C400E
    /// <summary>
    /// One past the highest format index, 14; it is not a composed format code.
    /// </summary>
    PixelFormatMax = 15
  }
}
