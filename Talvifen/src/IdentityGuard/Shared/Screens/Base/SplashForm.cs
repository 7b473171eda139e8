/*
 * A maximized black form loads a splash image from the executing assembly's manifest resources on
 * first paint and draws it centered; the load also stores that assembly in Bootstrapper.Assembly.
 * When loading frames are present, painting starts a one-shot thread-pool timer. Its callback
 * loops through the frames every 100 ms until Animating is false, and the form's Closing event
 * disposes that timer.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Configuration;
using Talvifen.IdentityGuard.Shared.Graphics;

namespace Talvifen.IdentityGuard.Shared.Screens.Base
{
    public class SplashForm : TalvifenForm
    {
        public bool Animating { get; set; }
        public const bool SHOW_SPINNER = false;

        private Image _splashImage;
        private List<AlphaImage> _loadingFrames;

        public SplashForm()
        {
            WindowState = FormWindowState.Maximized;
            BackColor = Color.Black;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The load is retried on every paint while the image is still null.
            if (null == _splashImage)
            {
                InitializeSplashImages();
            }

            if (null != _splashImage)
            {
                // Center the image in the screen.
                int left = (Width - _splashImage.Width) >> 1;
                // Shifting right by one halves the spare space: a form 640 high and an image 300
                // high give top 170.
                int top = (Height - _splashImage.Height)  >> 1;

                e.Graphics.DrawImage(_splashImage, left, top);
            }

            // Draw the loading spinner.
            if (null != _loadingFrames && _loadingFrames.Count > 0)
            {
                AlphaImage spinnerImage = _loadingFrames.First();

                // animate the spinner
                System.Drawing.Graphics graphics = CreateGraphics();
                // The spinner is centered by the first frame's size, and every frame is drawn at
                // that spot.
                int left = (Width - spinnerImage.Size.Width) >> 1;
                int top = (Height - spinnerImage.Size.Height) >> 1;
                int index = 0;
                
                // The loop below runs until Animating becomes false.
                Animating = true;

                // Due time 0 and period -1 run the callback once, at once, on a thread-pool
                // thread; the while loop inside, not the timer, repeats the drawing.
                var timer = new System.Threading.Timer(
                    delegate
                    {
                        while (Animating)
                        {
                            AlphaImage loadingFrame = _loadingFrames[index];

                            loadingFrame.Draw(graphics, new Rectangle(
                                left,
                                top,
                                loadingFrame.Size.Width + left,
                                loadingFrame.Size.Height + top));

                            index++;

                            // Wraps back to the first frame after the last.
                            if (index > _loadingFrames.Count - 1)
                            {
                                index = 0;
                            }

                            Thread.Sleep(100);
                        }
                    },
                    null,
                    0,
                    -1);

                // Disposing the timer on Closing stops any further firing but does not end a
                // callback already running; only Animating does that.
                Closing += delegate
                           {
                               timer.Dispose();
                           };

            }
        }

        private void InitializeSplashImages()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            
            Bootstrapper.Assembly = assembly;

            ImageFactory factory = new ImageFactory(assembly);

            _splashImage = factory.GetImageFromManifest(DimensionSet.Current, "splash.png");
        }

    }
}
