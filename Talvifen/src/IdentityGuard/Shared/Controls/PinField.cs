/*
 * A square box control that paints itself white with a 2-pixel black border and, while IsFilled is
 * true, a black dot inside. Setting IsFilled stores the flag and repaints at once, and OnPaint
 * reads that flag. Each paint creates its own pen and brushes and disposes them at the end.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    public class PinField : UserControl
    {
        private System.Drawing.Graphics _graphics;
        private bool _isFilled;
        private IContainer components;

        public bool IsFilled
        {
            get { return _isFilled; }
            set
            {
                _isFilled = value;
                // Refresh repaints synchronously, so the dot appears or disappears as soon as the
                // flag changes rather than at the next paint.
                Refresh();
            }
        }

        public PinField()
        {
            InitializeComponent();

            TabStop = false;

            // OnPaint overwrites this field with the paint event's Graphics, so this object is
            // only held until the first paint.
            _graphics = CreateGraphics();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Under Mono a Graphics from CreateGraphics keeps the size the control had when it was
            // made, so painting goes through the paint event's.
            _graphics = e.Graphics;

            var p = new Pen(Color.Black);
            Brush bkbrush = new SolidBrush(Color.Black);
            Brush brush = new SolidBrush(Color.White);

            _graphics.FillRectangle(brush, ClientRectangle);

            p.Width = 2f;
            _graphics.DrawRectangle(p, ClientRectangle);

            if (_isFilled)
            {
                Rectangle r = ClientRectangle;

                // With the default 30-pixel width, circleSize is 30>>2 = 7 and offset is 30>>3 =
                // 3, so a 7x7 dot is drawn starting at (10,10).
                int circleSize = r.Width >> 2;
                int offset = r.Width >> 3;

                // Draw black filled dot
                e.Graphics.FillEllipse(bkbrush, new Rectangle(r.X + circleSize + offset,
                                                              r.Y + circleSize + offset,
                                                              circleSize, circleSize));
            }

            p.Dispose();
            bkbrush.Dispose();
            brush.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // PinField
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Name = "PinField";
            Size = new Size(30, 30);
            ResumeLayout(false);
        }
    }
}
