/*
 * A custom-drawn push button that paints a four-stop vertical gradient with a border and centered
 * text, and takes its colors from the Selected flag. Mouse down sets Selected and mouse up clears
 * it; focus changes do the same only on the Smartphone platform, and each change forces a repaint.
 * Up and Down move focus through the top-level control's tab order, and Enter raises Click.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using System.Drawing;

using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.IdentityGuard.Shared.Utils;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    public class Button : Control
    {
        private IContainer components;

        public Button()
        {
            InitializeComponent();
        }

		/// <summary>
		/// Only forwards to the base; the whole face, gradient and border, is painted in OnPaint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground (e);
		}
	    
	    protected override void OnPaint(PaintEventArgs e)
		{
			// Background first so the text lands on top of the gradient.
			DrawBackground(e);
			DrawText(e);

		    base.OnPaint (e);
		}

        protected override void OnLostFocus(EventArgs e)
        {
            // Focus drives the highlight only on Smartphone; on other platforms only mouse down
            // and up change Selected.
            if (Microsoft.WindowsCE.Forms.SystemSettings.Platform == Microsoft.WindowsCE.Forms.WinCEPlatform.Smartphone)
            {
                Selected = false;
                Invalidate();
            }
            base.OnLostFocus(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            if (Microsoft.WindowsCE.Forms.SystemSettings.Platform == Microsoft.WindowsCE.Forms.WinCEPlatform.Smartphone)
            {
                Selected = true;
                Invalidate();
            }
            base.OnGotFocus(e);
        }

		private void DrawBackground(PaintEventArgs e)
		{
			// Every fill and border color below comes from this base: red (221, 0, 0) while
			// selected, light gray otherwise.
			Color baseColor = Selected ? Color.FromArgb(221, 0, 0) : Color.LightGray;

			// Stops run top to bottom: 30% lighter, the base, 5% darker, then 30% darker.
			Color c1 = UIUtils.GetLighterColor(baseColor, 0.3f);
			Color c2 = baseColor;
			Color c3 = UIUtils.GetDarkerColor(baseColor, 0.05f);
			Color c4 = UIUtils.GetDarkerColor(baseColor, 0.3f);

			Rectangle drawRect = new Rectangle(0, 0, Width, Height);
			GradientFill.FillTopToBottom(e.Graphics, drawRect, new Color[] {c1, c2, c3, c4});

			int penSize = SystemInformation.BorderSize.Width;
			using (Pen borderPen = new Pen(UIUtils.GetDarkerColor(baseColor, 0.7f), penSize))
			{
				// Shrinks the rectangle by the pen width so the right and bottom edges stay inside
				// the control; with a 100x30 button and a 1-pixel pen the rectangle is 99x29.
				drawRect.Width -= penSize;
				drawRect.Height -= penSize;

				e.Graphics.DrawRectangle(borderPen, drawRect);
			}
		}

        private void DrawText(PaintEventArgs e)
        {
            DimensionSet dimensions = DimensionSet.Current;
            Rectangle drawRect = new Rectangle(0, 0, Width, Height);

          
            using (SolidBrush textBrush = new SolidBrush(Selected ? Color.White : Color.Black))
            using (StringFormat stringFormat = new StringFormat())
            {
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;

                // A null Text is drawn as an empty string.
                e.Graphics.DrawString(Text ?? "", Font, textBrush, drawRect, stringFormat);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The pressed look lasts until mouse up; Invalidate schedules the repaint that shows
            // it.
            Selected = true;
            Invalidate();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            Selected = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                // Down moves forward and Up backward, counting only tab stops, nested controls
                // included, wrapping at the ends.
                bool forward = (e.KeyCode == Keys.Down);
                this.TopLevelControl.SelectNextControl(this, forward, true, true, true);
            }
            else if (e.KeyCode == Keys.Enter)
            {
                OnClick(EventArgs.Empty);
            }
            // Marked handled for every key, including the ones not acted on above.
            e.Handled = true;
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Read by both painting methods to pick background and text colors.
        /// </summary>
        protected bool Selected { get; set; }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the designer container.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }
        #endregion
    }
}
