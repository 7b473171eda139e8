/*
 * Loads images embedded as manifest resources of a given assembly, plus logo files from the data
 * folder, and keeps most of them in dictionaries so each is decoded once. Resource names join the
 * assembly name, "Resources", a sub-folder and a file name with dots. The digit and named-image
 * lookups take that sub-folder from DimensionSet.Current. The loading, named-image and logo caches
 * are static and so shared by every ImageFactory, while the digit cache belongs to one instance.
 * Flip-clock digits are composed by stacking a top half, a bottom half and a tray image onto a
 * dark gray 24-bit bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using Talvifen.IdentityGuard.Shared.Extensions;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Native;
using Bitmap = System.Drawing.Bitmap;
using Graphics = System.Drawing.Graphics;
using Image = System.Drawing.Image;
using Size = System.Drawing.Size;

namespace Talvifen.IdentityGuard.Shared.Graphics
{
    /// <summary>
    /// Mutable holder of three values; the digit cache uses it to pair a top value and a bottom
    /// value with their composed image.
    /// </summary>
    public class Triplet<TFirst, TSecond, TThird>
    {
        public TFirst First { get; set; }
        public TSecond Second { get; set; }
        public TThird Third { get; set; }
    }

    public class ImageFactory : IImageFactory
    {
        /// <summary>
        /// Exposes the static logo dictionary itself, so changes made through it are seen by every
        /// factory. GetIdentityLogoImage keys it by the identity's Logo value and
        /// GetLogoImageFromFile by the caller's key, so the same key used in both returns whichever
        /// image was loaded first.
        /// </summary>
        public IDictionary<string, AlphaImage> LogoCache
        {
            get { return _logoCache; }
        }

        #region Constants and Fields

        /// <summary>
        /// Keyed by frame number; static, so frames loaded by one factory are reused by all.
        /// </summary>
        private static readonly IDictionary<int, AlphaImage> _loadingCache = new Dictionary<int, AlphaImage>(20);

        private static readonly IDictionary<string, AlphaImage> _imageCache = new Dictionary<string, AlphaImage>(20);

        /// <summary>
        /// Holds one entry per (top, bottom) pair built by BuildDigit; it is searched linearly and
        /// entries are never removed.
        /// </summary>
        private readonly ICollection<Triplet<int, int, AlphaImage>> _digitCache =
            new List<Triplet<int, int, AlphaImage>>(100);

        // caching the identity logos.
        private static readonly IDictionary<string, AlphaImage> _logoCache = new Dictionary<string, AlphaImage>();

        private readonly Assembly _assembly;

        private readonly string _assemblyName;

        #endregion

        #region Constructors

        public ImageFactory(Assembly assembly)
        {
            _assembly = assembly;
            // The simple assembly name is the prefix of every manifest resource path built below.
            _assemblyName = _assembly.GetName().Name;
        }

        #endregion

        #region IImageFactory Members

        /// <summary>
        /// Frame numbers below 10 get a leading zero, so frame 3 loads "loading03.png" and frame 12
        /// loads "loading12.png"; each frame is decoded once and then served from the cache.
        /// </summary>
        public AlphaImage GetLoadingFrame(int frame)
        {
            if (!_loadingCache.ContainsKey(frame))
            {
                var image =
                    GetAlphaImageFromManifest(
                        string.Format("{0}.Resources.loading.loading{1}.png",
                                      _assemblyName,
                                      frame > 9 ? frame.ToString() : "0" + frame));

                _loadingCache.Add(frame, image);
            }
            return _loadingCache[frame];
        }

        /// <summary>
        /// Unlike the named images, the two test logos come from a fixed test folder and are
        /// decoded anew on every call.
        /// </summary>
        public AlphaImage GetSmallTestIdentityLogo()
        {
            var image = GetAlphaImageFromManifest(String.Format("{0}.Resources.test.logo-112x32.png", _assemblyName));
            return image;
        }

        public AlphaImage GetMediumTestIdentityLogo()
        {
            var image = GetAlphaImageFromManifest(String.Format("{0}.Resources.test.logo-240x68.png", _assemblyName));
            return image;
        }

        /// <summary>
        /// Returns only the upper half of a digit, the file "{value}a.png" in the current dimension
        /// set, without caching.
        /// </summary>
        public AlphaImage GetDigitTop(int value)
        {
            var set = DimensionSet.Current;

            var image = GetAlphaImageFromManifest(set, "{0}a.png".FormatWith(value));
            return image;
        }

        /// <summary>
        /// Puts the upper half of top over the lower half of bottom; for example, top 3 and bottom
        /// 4 stitch "3a.png" over "4b.png". GetFullDigit passes the same value twice.
        /// </summary>
        public AlphaImage GetTransitionDigit(int top, int bottom)
        {
            var image = BuildDigit(top, bottom);
            return image;
        }

        public AlphaImage GetFullDigit(int value)
        {
            var image = BuildDigit(value, value);
            return image;
        }

        /// <summary>
        /// Looks the pair up in the instance digit cache and builds and stores it on a miss;
        /// SingleOrDefault would throw if a pair were stored twice, so entries must only be added
        /// on a miss.
        /// </summary>
        private AlphaImage BuildDigit(int topValue, int bottomValue)
        {
            Func<Triplet<int, int, AlphaImage>> GetDigit =
                () => _digitCache.SingleOrDefault(t => t.First == topValue && t.Second == bottomValue);

            var digit = GetDigit();

            if (digit == null)
            {
                digit = new Triplet<int,int, AlphaImage>{First = topValue, Second = bottomValue, Third = BuildDigitImpl(topValue, bottomValue)};
                _digitCache.Add(digit);
                // Re-queries the cache after adding, which returns the entry just stored.
                return GetDigit().Third;
            }
            return digit.Third;
        }

        private AlphaImage BuildDigitImpl(int topValue, int bottomValue)
        {
            var set = DimensionSet.Current;

            var top = GetAlphaImageFromManifest(set, "{0}a.png".FormatWith(topValue));
            var bottom = GetAlphaImageFromManifest(set, "{0}b.png".FormatWith(bottomValue));

            // The tray image is stacked beneath both halves.
            var tray = GetAlphaImageFromManifest(set, "digitBottom.png");

            var image = StitchImages(top, bottom, tray);
            return AlphaImage.CreateFromImage(image);
        }

        /// <summary>
        /// The bitmap takes the top's width and the summed heights; for example, a 40-pixel top,
        /// 40-pixel bottom and 10-pixel tray give 90 pixels. It is filled first with gray 38,38,38
        /// (Convert.ToInt32 rounds 38.25 to 38), so transparent parts of the alpha images show that
        /// color.
        /// </summary>
        private static Bitmap StitchImages(AlphaImage top, AlphaImage bottom, AlphaImage tray)
        {
            var image =
                new Bitmap(top.Size.Width, top.Size.Height + bottom.Size.Height + tray.Size.Height, PixelFormat.Format24bppRgb);
            int rgb = Convert.ToInt32(38.25);
            var destRect = new Rectangle(0, 0, image.Width, image.Height);

            var graphic = System.Drawing.Graphics.FromImage(image);
            var brush = new SolidBrush(Color.FromArgb(rgb,rgb,rgb));
            graphic.FillRectangle(brush, destRect);
            destRect.Height = top.Size.Height;

            top.Draw(graphic, destRect);

            // Each later part starts at the running sum of the heights above it.
            destRect.Y = top.Size.Height;
            destRect.Height = destRect.Height + bottom.Size.Height;

            bottom.Draw(graphic, destRect);

            destRect.Y = destRect.Y + bottom.Size.Height;
            destRect.Height = destRect.Height + tray.Size.Height;

            tray.Draw(graphic, destRect);
            brush.Dispose();
            graphic.Dispose();

            return image;
        }

        /// <summary>
        /// Stacks plain images the same way, each drawn at its natural size, with no background
        /// fill.
        /// </summary>
        private static Bitmap StitchImages(Image top, Image bottom, Image tray)
        {
            var image = new Bitmap(top.Width, top.Height + bottom.Height + tray.Height, PixelFormat.Format24bppRgb);

            var graphic = System.Drawing.Graphics.FromImage(image);
            graphic.DrawImage(top, 0, 0);
            graphic.DrawImage(bottom, 0, top.Height);
            graphic.DrawImage(tray, 0, top.Height + bottom.Height);
            graphic.Dispose();
            return image;
        }

        /// <summary>
        /// Flattens an alpha image onto the same 38,38,38 gray, producing an opaque 24-bit bitmap
        /// of the image's size that the caller owns.
        /// </summary>
        public Bitmap BitmapFromAlphaPng(AlphaImage image)
        {
            var bitmap = new Bitmap(image.Size.Width, image.Size.Height, PixelFormat.Format24bppRgb);
            int rgb = Convert.ToInt32(38.25);
            var destRect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

            var graphics = System.Drawing.Graphics.FromImage(bitmap);
            var brush = new SolidBrush(Color.FromArgb(rgb, rgb, rgb));
            graphics.FillRectangle(brush, destRect);
            image.Draw(graphics, destRect);
            brush.Dispose();
            graphics.Dispose();
            return bitmap;
        }

        public Image GetImageFromManifest(DimensionSet set, string name)
        {
            return GetImageFromManifest("{0}.Resources.{1}.{2}".FormatWith(_assemblyName, set, name));
        }

        public AlphaImage GetAlphaImageFromManifest(DimensionSet set, string name)
        {
            return GetAlphaImageFromManifest("{0}.Resources.{1}.{2}".FormatWith(_assemblyName, set, name));
        }

        /// <summary>
        /// A missing resource name raises FileNotFoundException carrying the full manifest path.
        /// The stream stays open, which a Bitmap created from a stream needs for its lifetime.
        /// </summary>
        public Bitmap GetBitmapFromManifest(string path)
        {
            if (_assembly == null)
            {
                throw new NullReferenceException("Null assembly provided to the factory.");
            }
            Stream resourceStream = _assembly.GetManifestResourceStream(path);
            if (resourceStream == null)
            {
                throw new FileNotFoundException(String.Format("The resource at manifest path '{0}' was not found.", path));
            }
            var rsc = new Bitmap(resourceStream);
            return rsc;
        }

        public Bitmap GetBitmapFromManifest(DimensionSet set, string name)
        {
            return GetBitmapFromManifest("{0}.Resources.{1}.{2}".FormatWith(_assemblyName, set, name));
        }

        public Image GetImageFromManifest(string path)
        {
            return GetBitmapFromManifest(path);
        }

        public AlphaImage GetAlphaImageFromManifest(string path)
        {
            var rsc = AlphaImage.CreateFromAssemblyResource(_assembly, path);
            return rsc;
        }

        /// <summary>
        /// Asks the native image for its size, then lets it paint through the bitmap's device
        /// context; the handle must be released before further GDI+ drawing on the same Graphics.
        /// </summary>
        public Image RenderAlphaImage(IImage rawImage)
        {
            ImageInfo imageInfo;
            rawImage.GetImageInfo(out imageInfo);

            var w = Convert.ToInt32(imageInfo.Width);
            var h = Convert.ToInt32(imageInfo.Height);
            var image = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            using (var g = System.Drawing.Graphics.FromImage(image))
            {
                IntPtr hdc = g.GetHdc();
                var dstRect = new Rectangle(0, 0, w, h);
                rawImage.Draw(hdc, ref dstRect, IntPtr.Zero);
                g.ReleaseHdc(hdc);
                g.DrawImage(image, 0, 0);
            }
            return image;
        }

        public AlphaImage GetTalvifenLogo()
        {
            return GetCachedAlphaImage("logo.png");
        }

        public AlphaImage GetGrayLed()
        {
            return GetCachedAlphaImage("ledGray.png");
        }

        public AlphaImage GetDeadLed()
        {
            return GetCachedAlphaImage("ledDead.png");
        }

        public AlphaImage GetClearLed()
        {
            return GetCachedAlphaImage("ledClear.png");
        }

        public AlphaImage GetClockBackground()
        {
            return GetCachedAlphaImage("clockBg.png");
        }

        public AlphaImage GetProgressBar()
        {
            return GetCachedAlphaImage("progressBar.png");
        }

        public AlphaImage GetLogoPanel()
        {
            return GetCachedAlphaImage("logoPanel.png");
        }

        public AlphaImage GetRedLed()
        {
            return GetCachedAlphaImage("ledRed.png");
        }

        /// <summary>
        /// Static, so it loads through App.Context.ImageFactory rather than this instance. Each
        /// name is cached with the dimension set current at first use, and a later change to
        /// DimensionSet.Current does not reload it.
        /// </summary>
        private static AlphaImage GetCachedAlphaImage(string name)
        {
            if (!_imageCache.ContainsKey(name))
            {

                var set = DimensionSet.Current;
                var image = App.Context.ImageFactory.GetAlphaImageFromManifest(set, name);
                _imageCache.Add(name, image);
            }
            return _imageCache[name];
        }

        public AlphaImage GetImageFromBuffer(byte[] imageData)
        {
            return AlphaImage.CreateFromBuffer(imageData);
        }

        /// <summary>
        /// Returns null for an identity without a logo, or when the file is absent under
        /// App.Context.DataPath; a missing file is not cached, so later calls check the disk again.
        /// </summary>
        public AlphaImage GetIdentityLogoImage(Identity identity)
        {
            if (string.IsNullOrEmpty(identity.Logo))
            {
                return null;
            }
            if (!_logoCache.ContainsKey(identity.Logo))
            {
                var path = Path.Combine(App.Context.DataPath, identity.Logo);
                if (File.Exists(path))
                {
                    var image = AlphaImage.CreateFromFile(path);
                    _logoCache.Add(identity.Logo, image);
                }
            }
            AlphaImage logo;
            return _logoCache.TryGetValue(identity.Logo, out logo) ? logo : null;
        }

        /// <summary>
        /// Only the first path seen for a key is loaded; later calls with that key return the
        /// cached image even if the path differs.
        /// </summary>
        public AlphaImage GetLogoImageFromFile(string key, string path)
        {
            if (!_logoCache.ContainsKey(key))
            {
                var image = AlphaImage.CreateFromFile(path);
                _logoCache.Add(key, image);
            }
            return _logoCache[key];
        }

        #endregion
    }
}
