namespace Talvifen.IdentityGuard.Shared.Graphics
{
    using System.Drawing;

    /// <summary>
    /// Loads images embedded in the assembly, not from files on disk.
    /// </summary>
    public interface IImageFactory
    {
        /// <summary>
        /// Create an image object from a file in the embedded resources
        /// </summary>
        /// <param name="path">Path to the resource</param>
        /// <returns>Image object</returns>
        Image GetImageFromManifest(string path);
    }
}
