using System.Drawing;
using System.IO;
using System.Reflection;

namespace Talvifen.IdentityGuard.Shared.Graphics
{
    /// <summary>
    /// An image that keeps its alpha channel. Every image is copied into memory when it is
    /// created, so no file or stream stays open behind it.
    /// </summary>
    public class AlphaImage
    {
        private readonly Bitmap _bitmap;

        private AlphaImage(Image image)
        {
            _bitmap = new Bitmap(image);
        }

        public Size Size
        {
            get { return _bitmap.Size; }
        }

        /// <summary>
        /// The rectangle is read as a native RECT, as the device's imaging API takes it: X and Y
        /// are the top-left corner, Width and Height the right and bottom edges. The image is
        /// blended by its alpha and stretched to that area.
        /// </summary>
        public void Draw(System.Drawing.Graphics graphics, Rectangle rect)
        {
            graphics.DrawImage(_bitmap, new Rectangle(rect.X, rect.Y, rect.Width - rect.X, rect.Height - rect.Y));
        }

        public static AlphaImage CreateFromFile(string path)
        {
            using (var image = new Bitmap(path))
            {
                return new AlphaImage(image);
            }
        }

        public static AlphaImage CreateFromImage(Image image)
        {
            return new AlphaImage(image);
        }

        public static AlphaImage CreateFromBuffer(byte[] buffer)
        {
            return CreateFromStream(new MemoryStream(buffer));
        }

        public static AlphaImage CreateFromAssemblyResource(Assembly assembly, string name)
        {
            return CreateFromStream(assembly.GetManifestResourceStream(name));
        }

        private static AlphaImage CreateFromStream(Stream stream)
        {
            using (stream)
            using (var image = new Bitmap(stream))
            {
                return new AlphaImage(image);
            }
        }
    }
}
