/*
 * COM interop view of an imaging-library image object, bound by the interface GUID, plus the
 * ImageInfo struct that GetImageInfo fills.
 */
namespace Talvifen.IdentityGuard.Shared.Native
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Methods are reached through the vtable in declaration order after IUnknown's, so they must
    /// not be reordered or removed.
    /// </summary>
    [ComImport]
    [Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImage
    {
        uint GetPhysicalDimension(out Size size);

        uint GetImageInfo(out ImageInfo info);

        uint SetImageFlags(uint flags);

        uint Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr NULL);

        uint PushIntoSink();

        uint GetThumbnail(
            uint thumbWidth,
            uint thumbHeight,
            out IImage thumbImage);
    }

    /// <summary>
    /// Field order follows the native layout that GetImageInfo writes; the raw format GUID arrives
    /// as four uint fields.
    /// </summary>
    public struct ImageInfo
    {
        public uint GuidPart1;
        public uint GuidPart2;
        public uint GuidPart3;
        public uint GuidPart4;
        public PixelFormatID pixelFormat;
        public uint Width;
        public uint Height;
        public uint TileWidth;
        public uint TileHeight;
        public double Xdpi;
        public double Ydpi;
        public uint Flags;
    }
}
