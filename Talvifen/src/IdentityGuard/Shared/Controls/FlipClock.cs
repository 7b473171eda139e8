/*
 * Draws a one-time code as digit bitmaps above a row of thirty LEDs that counts down the code's
 * remaining seconds, with a header line and a "0 … footer … 30" scale. Every draw goes to a
 * Graphics the control holds itself, so UpdateTime and UpdateOtp can draw straight away, while
 * OnPaint redraws every layer for a full repaint. Bitmaps and pixel offsets are static and are
 * built in InitializeAssets from the current DimensionSet. The Draw methods read them, so that
 * method has to run before any drawing. A code must be set through UpdateOtp before the control
 * first paints, because DrawDigits reads _otp.
 */
namespace Talvifen.IdentityGuard.Shared.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Talvifen.IdentityGuard.Shared.Graphics;
    using Talvifen.Locale;
    using System.Threading;

    public class FlipClock : UserControl, IPrePaint
    {
        /// <summary>
        /// Seconds in one code window, and also the number of LEDs, one per second.
        /// </summary>
        internal const int OTP_TIME_INTERVAL = 30;

        /// <summary>
        /// When this many seconds or fewer remain, the lit LEDs switch from gray to red.
        /// </summary>
        private const int OTP_WARN_INTERVAL = 10;

        /// <summary>
        /// The three formats share one rectangle in DrawFooterText: "0" at the left edge, the
        /// footer centred, "30" at the right edge. The header also uses the centred one.
        /// </summary>
        private static readonly StringFormat _lifetimeFormat = new StringFormat
                                                                   {
                                                                       Alignment = StringAlignment.Center,
                                                                       LineAlignment = StringAlignment.Center
                                                                   };

        private static readonly StringFormat _zeroFormat = new StringFormat
                                                               {
                                                                   Alignment = StringAlignment.Near,
                                                                   LineAlignment = StringAlignment.Center
                                                               };

        private static readonly StringFormat _thirtyFormat = new StringFormat
                                                                 {
                                                                     Alignment = StringAlignment.Far,
                                                                     LineAlignment = StringAlignment.Center
                                                                 };

        /// <summary>
        /// Number of digit slots laid out. A code may not be longer, or DrawDigits runs past
        /// _digitXOffsets.
        /// </summary>
        private const int MAX_OTP_LENGTH = 8;

        private IContainer components;

        private Graphics _graphics;

        private string _otp;

        private int _seconds;


        private static DimensionSet _lastDimSet;
        private static Bitmap _redLed;
        private static Bitmap _grayLed;
        private static Bitmap _clearLed;
        private static Bitmap _background;
        private static Bitmap _progressBar;


        /// <summary>
        /// Left edge of each LED, indexed by second, 0 to 29.
        /// </summary>
        private static List<int> _ledXOffsets;
        private static int _ledYOffset;

        /// <summary>
        /// Digit bitmaps indexed by the digit's value, 0 to 9.
        /// </summary>
        private static List<Bitmap> _digits;
        private static List<int> _digitXOffsets;

        
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
                // _graphics is disposed only on this path, together with components, and only when
                // Dispose is called with disposing set.
                _graphics.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        }

        public FlipClock()
        {
            // All drawing uses this clock's own surface instead of the paint event's, so updates
            // can draw outside a paint cycle. It must exist before PrePaint runs below.
            _graphics = CreateGraphics();
            
            InitializeComponent();

            Initialize();
            PrePaint();
        }

        private void Initialize()
        {
            BackColor = App.Context.BackColor;

            Text = Resources.FlipClockHeader;
            InitializeAssets();
        }

        private void InitializeAssets()
        {
            // Every instance takes the size of the current set. Assets are static and shared by
            // every instance. They reload only when DimensionSet.Current is a different object.
            DimensionSet current = DimensionSet.Current;
            // The control is as tall as the background, the gap above the progress bar and the
            // progress bar together, and as wide as the background.
            int backgroundProgressHeight = current.FlipClockBackgroundHeight + current.FlipClockProgressBarHeight + current.FlipClockProgressBarOffsetY;
            Size = new Size(current.FlipClockBackgroundWidth, backgroundProgressHeight);

            if (FlipClock._lastDimSet != null && FlipClock._lastDimSet == DimensionSet.Current)
                return;

            ImageFactory imgFactory = App.Context.ImageFactory;


            FlipClock._lastDimSet = DimensionSet.Current;

            _redLed = App.Context.ImageFactory.BitmapFromAlphaPng(imgFactory.GetRedLed());
            _grayLed = App.Context.ImageFactory.BitmapFromAlphaPng(imgFactory.GetGrayLed());
            _clearLed = App.Context.ImageFactory.BitmapFromAlphaPng(imgFactory.GetClearLed());

            AlphaImage background = imgFactory.GetAlphaImageFromManifest(_lastDimSet, "clockBg.png");
            _background = imgFactory.BitmapFromAlphaPng(background);

            AlphaImage progressBar = imgFactory.GetAlphaImageFromManifest(_lastDimSet, "progressBar.png");
            _progressBar = imgFactory.BitmapFromAlphaPng(progressBar);

            _ledXOffsets = new List<int>(FlipClock.OTP_TIME_INTERVAL);
            for (int i = 0; i < FlipClock.OTP_TIME_INTERVAL; i++)
            {
                // The step uses the clear LED's width, so every LED bitmap is placed as if it had
                // that width. With offset X, gap g and width w, LED 2 sits at X + 2(g + w).
                _ledXOffsets.Add(_lastDimSet.FlipClockLedOffsetX + ((_lastDimSet.FlipClockLedGap + _clearLed.Width) * i));
            }
            // LEDs sit below the background, on the progress bar strip.
            _ledYOffset = _lastDimSet.FlipClockLedOffsetY + _lastDimSet.FlipClockBackgroundHeight;


            _digits = new List<Bitmap>(10);
            for (int i = 0; i < 10; i++)
            {
                Bitmap digit = App.Context.ImageFactory.BitmapFromAlphaPng(imgFactory.GetFullDigit(i));
                _digits.Add(digit);
            }


            _digitXOffsets = new List<int>(FlipClock.MAX_OTP_LENGTH);
            int offset = _lastDimSet.FlipClockDigitOffsetX;
            // Every slot is advanced by the width of the "0" bitmap, so all digits are placed as
            // if equally wide.
            int width = _digits[0].Width;
            int length = FlipClock.MAX_OTP_LENGTH;
            for (int i = 0; i < length; i++)
            {
                _digitXOffsets.Add(offset);
                offset += width;
                // This adds the extra gap after the fourth slot (i == 3), splitting eight slots
                // into two groups of four. With start X and width w, slot 3 is at X + 3w and slot
                // 4 at X + 4w + gap.
                if (i == FlipClock.MAX_OTP_LENGTH / 2 - 1)
                {
                    offset += _lastDimSet.FlipClockDigitGap;
                }
            }            
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Only the base paint needs the event arguments; the drawing below uses _graphics.
            if (e != null)
            {
                base.OnPaint(e);
            }
            // The order matters because later layers overdraw earlier ones: background, then
            // progress bar, text, LEDs, and the digits last, without animation.
            DrawBackground();
            DrawProgressBar();
            DrawHeaderText();
            DrawFooterText();
            DrawLeds(_seconds);
            DrawDigits(false);
        }

        protected override void OnResize(System.EventArgs e)
        {
            base.OnResize(e);
            // Under Mono a Graphics from CreateGraphics keeps the size the control had when it was
            // made, so it is made again for the new size.
            _graphics.Dispose();
            _graphics = CreateGraphics();
            InitializeAssets();
        }

        #region public void PrePaint()

        /// <summary>
        /// Fills the control's area with the app back colour. The constructor calls it once the
        /// assets are loaded, before the first full paint.
        /// </summary>
        public void PrePaint()
        {
            using (SolidBrush brush = new SolidBrush(App.Context.BackColor))
            {
                _graphics.FillRectangle(brush, Bounds);
            }
        }
        #endregion

        private void DrawBackground()
		{
			_graphics.DrawImage(_background, 0, 0);
		}

        private void DrawHeaderText()
        {
            DimensionSet dims = DimensionSet.Current;
            string header = Resources.FlipClockHeader;
            int fontSize = dims.FlipClockHeaderFontSize;
            using (SolidBrush brush = new SolidBrush(App.Context.ForeColor))
            using (Font font = new Font("Nina", fontSize, FontStyle.Bold))
            {
                // The header is centred in the top 27% of the background.
                Rectangle rect = new Rectangle(0, 0, dims.FlipClockBackgroundWidth, (int)(dims.FlipClockBackgroundHeight * .27));
                _graphics.DrawString(header, font, brush, rect, _lifetimeFormat);   
            }
        }

        private void DrawFooterText()
        {
            DimensionSet dims = DimensionSet.Current;
            string footer = Resources.FlipClockFooter;
            int fontSize = dims.FlipClockFooterFontSize;

            using (SolidBrush brush = new SolidBrush(App.Context.ForeColor))
            using (Font font = new Font("Nina", fontSize, FontStyle.Regular))
            {
                int x = dims.FlipClockLedOffsetX;
                // The footer starts below the LED row: its top adds the LED height to the LED
                // row's offsets.
                int y = dims.FlipClockBackgroundHeight + dims.FlipClockProgressBarOffsetY + dims.FlipClockLedOffsetY + dims.FlipClockLedHeight;
                // The width runs from the first LED's left edge to the last LED's right edge: 29
                // steps of LED width plus gap, plus one LED width.
                int width = (FlipClock.OTP_TIME_INTERVAL - 1) * (dims.FlipClockLedWidth + dims.FlipClockLedGap) + dims.FlipClockLedWidth;
                // The height of one line of the footer font, rounded up, so all three strings
                // share one line.
                int height = (int)Math.Ceiling(_graphics.MeasureString("0", font).Height);
                Rectangle rect = new Rectangle(x, y, width, height);

                _graphics.DrawString("0", font, brush, rect, _zeroFormat);
                _graphics.DrawString(footer, font, brush, rect, _lifetimeFormat);
                _graphics.DrawString(FlipClock.OTP_TIME_INTERVAL.ToString(), font, brush, rect, _thirtyFormat);  
            }
        }

        private void DrawProgressBar()
        {
            _graphics.DrawImage(_progressBar, 0, DimensionSet.Current.FlipClockBackgroundHeight);
        }

        private void DrawDigits(bool animated)
        {
            DimensionSet dims = DimensionSet.Current;

            // A six-digit code starts at slot 1, so it fills slots 1 to 6, three digits on each
            // side of the gap. Codes of any other length start at slot 0.
            int backwardsCount = (_otp.Length == 6 ? 1 : 0);
            // Draw each digit of the otp
            for (int i = 0; i < _otp.Length; i++)
            {
                // Each character must be a decimal digit; it picks its bitmap by value.
                int currentDigit = Int32.Parse(_otp[i].ToString());
                if (animated)
                {
                    // When animated, this blocks the calling thread 50 ms before each digit, so
                    // six digits take about 300 ms and appear one by one.
                    Thread.Sleep(50);
                }
                _graphics.DrawImage(_digits[currentDigit], _digitXOffsets[i + backwardsCount], dims.FlipClockDigitOffsetY);
            }
        }

        private void DrawLeds(int seconds)
        {
            _seconds = seconds;

            for (int i = 0; i < FlipClock.OTP_TIME_INTERVAL; i++)
            {
                // LED i is lit when i < seconds. With 12 seconds, LEDs 0 to 11 are gray; with 10,
                // LEDs 0 to 9 are red. The rest are clear.
                Bitmap led = i >= seconds ? _clearLed : seconds > FlipClock.OTP_WARN_INTERVAL ? _grayLed : _redLed;
                _graphics.DrawImage(led, _ledXOffsets[i], _ledYOffset);
            }
        }

        public void UpdateTime(int seconds, bool animated)
        {
            _seconds = seconds;
            // Digits are redrawn only when a new window starts at the full 30 seconds. On other
            // ticks only the LEDs change.
            if (seconds == FlipClock.OTP_TIME_INTERVAL)
            {
                DrawDigits(animated);
            }
            DrawLeds(seconds);
        }

        public void UpdateOtp(string otp, int seconds, bool animated)
        {
            _otp = otp;
            // The animated path draws straight away through UpdateTime, so the digits change only
            // if seconds is exactly 30.
            if (animated)
            {
                UpdateTime(seconds, true);
                return;
            }
            _seconds = seconds;
            // Without animation, Refresh repaints the whole control through OnPaint, which draws
            // the new code and the LEDs for the stored seconds.
            Refresh();
        }
    }
}
