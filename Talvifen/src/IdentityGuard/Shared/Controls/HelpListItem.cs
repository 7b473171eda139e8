/*
 * Draws one help entry as a full-width row and turns focus and input into two events that a
 * containing list can listen to. Gaining focus swaps the row to the selected colours and raises
 * Selected, and losing focus restores the normal colours. Clicking takes focus before activating,
 * so an unfocused row raises Selected and then Activated. Pressing Enter activates without any
 * change of focus. Item must be set before the row first paints, because painting reads its Name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Help;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    /// <summary>
    /// One row of the help list showing the item's name. Raises Selected when it gets focus and
    /// Activated when it is clicked or Enter is pressed on it.
    /// </summary>
    public class HelpListItem : Control
    {
        public event EventHandler Selected;
        public event EventHandler Activated;

        private HelpItem _item;
        public HelpItem Item
        {
            get { return _item; }
            // Invalidating here makes the next paint draw the new item's name.
            set { _item = value; Invalidate(); }
        }

        public HelpListItem()
        {
            // Two text lines high, so the vertically centred name gets half a line of space above
            // and below; a 13-pixel font gives a 26-pixel row.
            Height = Font.Height * 2;
            BackColor = App.Context.RowBackColor;
            ForeColor = App.Context.RowForeColor;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (var brush = new SolidBrush(ForeColor))
            using (var pen = new Pen(Color.Gray, 1))
            {
                // The text starts 10 pixels in from the left, and the width shrinks by the same
                // amount so the rectangle still ends at the right edge.
                var rect = new Rectangle(10, 0, Width - 10, Height);
                var format = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
                e.Graphics.DrawString(_item.Name, Font, brush, rect, format);
                // One-pixel separator along the bottom row.
                e.Graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
            }
            base.OnPaint(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            // The colours change before Selected is raised, so listeners see the row already
            // highlighted.
            BackColor = App.Context.RowSelectedBackColor;
            ForeColor = Color.White;
            base.OnGotFocus(e);
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list even if a subscriber is removed in between.
            var handler = Selected;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            BackColor = App.Context.RowBackColor;
            ForeColor = App.Context.RowForeColor;
            base.OnLostFocus(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                OnActivated();
                // Handled is set before base raises KeyDown, so KeyDown subscribers see Enter as
                // already consumed.
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnClick(EventArgs e)
        {
            Focus();
            base.OnClick(e);
            OnActivated();
        }

        /// <summary>
        /// Enter and click both go through here, so both raise the same Activated event with
        /// EventArgs.Empty.
        /// </summary>
        private void OnActivated()
        {
            var handler = Activated;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
