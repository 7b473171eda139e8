/*
 * Draws a fixed-size panel with a header line and a registration code over a clock background
 * image. The constructor, Initialize and OnResize all size the control to the background width and
 * height from DimensionSet.Current. Drawing goes through one Graphics created with CreateGraphics
 * in the constructor, not through the paint event's arguments, which OnPaint never reads. The
 * constructor calls OnPaint(null) once, after that Graphics exists. Colours, the image and the
 * header text come from App.Context and Resources.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.Locale;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    public class RegistrationCodeControl : Control
    {
        #region Properties

        /// <summary>
        /// Shown in the lower band. When null, a placeholder of two groups of five zeros is drawn
        /// instead.
        /// </summary>
        public String Code { get; set; }

        #endregion

        #region Fields

        private readonly System.Drawing.Graphics _graphics;
        private AlphaPictureBox _area;
        private IContainer components;

        #endregion

        #region OnResize

        protected override void OnResize(EventArgs e)
        {
            var set = DimensionSet.Current;
            var width = set.FlipClockBackgroundWidth;
            var height = set.FlipClockBackgroundHeight;

            // Any other size is undone by resetting Bounds while keeping Left and Top, so the
            // control always matches the background size.
            if (Width != width || Height != height)
            {
                Bounds = new Rectangle(Left, Top, width, height);// calculated above
            }

            base.OnResize(e);
        }
        #endregion

        #region Constructor

        public RegistrationCodeControl()
        {
            InitializeComponent();
            Initialize();

            // Must run after Initialize and before OnPaint, since OnPaint draws through both _area
            // and _graphics.
            _graphics = CreateGraphics();

            OnPaint(null);
        }

        #endregion

        #region Initialization

        private void Initialize()
        {
            var set = DimensionSet.Current;

            var width = set.FlipClockBackgroundWidth;
            var height = set.FlipClockBackgroundHeight;

            var bounds = new Rectangle(0, 0, width, height);

            BackColor = App.Context.BackColor;
            
            _area = new AlphaPictureBox
                    {
                        Bounds = bounds    
                    };

            Controls.Add(_area);

            Bounds = bounds;
        }

        #endregion

        #region OnPaint

        protected sealed override void OnPaint(PaintEventArgs e)
        {
            var set = DimensionSet.Current;
            
            _area.Image = App.Context.ImageFactory.GetClockBackground();
            _area.DrawImage(_graphics);

            using (var brush = new SolidBrush(App.Context.ForeColor))
            using (var format = new StringFormat
                                {
                                    Alignment = StringAlignment.Center,
                                    LineAlignment = StringAlignment.Center
                                })
            {

                // The top 27 percent holds the header and the rest holds the code. For a height of
                // 200, the header gets 54 pixels and the code gets 146.
                var headerSectionHeight = (int)(Height * 0.27);

                #region Header

                using (var header = new Font("Nina", set.FlipClockHeaderFontSize, FontStyle.Regular))
                {

                    _graphics.DrawString(Resources.RegistrationCodeHeader, header, brush, new Rectangle(0, 0, Width, headerSectionHeight), format);
                }

                #endregion

                #region Registration Code

                using (var regcode = new Font("Nina", set.RegistrationCodeFontSize, FontStyle.Bold))
                {
                    _graphics.DrawString(Code ?? "00000-00000", regcode, brush, new Rectangle(0, headerSectionHeight, Width, Height - headerSectionHeight), format);
                }
                #endregion
            }
        }

        #endregion

        #region Component Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
                // The Graphics from CreateGraphics is released here together with the container.
                _graphics.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        #endregion
    }
}
