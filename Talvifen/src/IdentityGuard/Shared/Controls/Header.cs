using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Utils;
using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.IdentityGuard.Shared.Extensions;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    /// <summary>
    /// Control used for the header of the IG5-Device screens. 
    /// Use SetToAppColor() to generate the color scheme for the app color.
    /// </summary>
    public class Header : UserControl
    {
        private IContainer components;

        #region Properties

        private Color TopColor { get; set; }
        private Color MiddleTopColor { get; set; }
        private Color MiddleBottomColor { get; set; }
        private Color BottomColor { get; set; }
        private Pen BorderPen { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Header()
        {
            // InitializeComponent runs first so that Initialize's SetToAppColor assigns BorderPen
            // before any paint, because OnPaint and DrawText use BorderPen.
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// Initializes the control
        /// </summary>
        private void Initialize()
        {
            SetToAppColor();
            this.TextChanged += new EventHandler(FormHeader_TextChanged);
        }

        /// <summary>
        /// Event handler for when the text changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormHeader_TextChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the header color to application color.
        /// </summary>
        public void SetToAppColor()
        {
            // This is the app colour, and it is the same value SetToHexColor falls back to.
            SetToColor(Color.FromArgb(221, 0, 0));
        }

        /// <summary>
        /// Sets the header color to the specified color.
        /// </summary>
        /// <param name="color"></param>
        public void SetToColor(Color color)
        {
            // There are four gradient stops from light to dark: top is lighter by 0.2, the middle
            // band runs from the base colour to a barely darker one, and the bottom is darker by
            // 0.2. The border and text shadow use the base colour darkened by 0.5.
            TopColor = UIUtils.GetLighterColor(color, 0.2f);
            MiddleTopColor = color;
            MiddleBottomColor = UIUtils.GetDarkerColor(color, 0.025f);
            BottomColor = UIUtils.GetDarkerColor(color, 0.2f);
            // The pen of the previous scheme is disposed as it is replaced.
            if (BorderPen != null)
            {
                BorderPen.Dispose();
            }
            BorderPen = new Pen(UIUtils.GetDarkerColor(color, 0.5f));

            // Invalidate so the new scheme shows at once, not only on the next paint.
            Invalidate();
        }

        public void SetToHexColor(string hex)
        {
            // A null or empty hex string gives the app colour rather than going through
            // FromHexColor.
            if (string.IsNullOrEmpty(hex))
            {
                SetToColor(Color.FromArgb(221, 0, 0));
            }
            else
            {
                SetToColor(hex.FromHexColor());
            }
        }

        #endregion

        #region Event Overrides

        /// <summary>
        /// Left empty because OnPaint fills the whole client rectangle, so erasing the background
        /// first would only add a repaint.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) { }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rect = new Rectangle(0, 0, Width, Height);
            GradientFill.FillTopToBottom(e.Graphics, rect,
                TopColor, MiddleTopColor, MiddleBottomColor, BottomColor);

            // The border runs along the last row of the control's own client area.
            int x = 0;
            int y = Height - 1;
            int x2 = Width;
            int y2 = y;
            e.Graphics.DrawLine(BorderPen, x, y, x2, y2);

            // With no text, only the gradient and the border line are drawn.
            if (string.IsNullOrEmpty(Text)) return;
            DrawText(e);
        }

        #endregion

        #region Drawing Methods

        private void DrawText(PaintEventArgs e)
        {
            DimensionSet ds = DimensionSet.Current;
            int fontSize = ds.HeaderFontSize;

            using (SolidBrush shadowBrush = new SolidBrush(BorderPen.Color))
            using (SolidBrush textBrush = new SolidBrush(App.Context.ForeColor))
            using (Font font = new Font("Nina", fontSize, FontStyle.Bold))
            {
                Rectangle r = new Rectangle(0, 0, Width, Height);

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Center;
                sf.LineAlignment = StringAlignment.Center;

                // The shadow is drawn first, one pixel higher, in the border colour. The text is
                // then drawn over it at the original position, so only a one-pixel dark edge shows
                // above the letters. Reversing the order would cover the text.
                r.Y -= 1;
                e.Graphics.DrawString(Text, font, shadowBrush, r, sf);

                r.Y += 1;
                e.Graphics.DrawString(Text, font, textBrush, r, sf);
            }
        }

        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                BorderPen.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        }
        #endregion
    }
}
