/*
 * Draws one identity row and keeps its index, selected flag and default flag. The owning list sets
 * those through the internal change methods, and each change recolours the row. Painting draws the
 * logo if one is set, otherwise the row's Name, then a right-aligned default label and a bottom
 * separator line. The row's own focus, click and key handling can also change its selection and
 * raise Activated, separately from the owning list.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Graphics;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    public class IdentityListItem : Control
    {
        public event EventHandler Selected;
        public event EventHandler Activated;

        public Color RowColor { get; set; }
        public Color DefaultColor { get; set; }
        public Color SelectedColor { get; set; }
        
        private AlphaImage _identityLogo;
        public AlphaImage IdentityLogo
        {
            get { return _identityLogo; }
            set { _identityLogo = value; Invalidate(); }
        }
        
        public int Index { get; private set; }
        public bool IsSelected { get; private set; }
        public bool IsDefault { get; private set; }
        
        /// <summary>
        /// Replaced by the paint event's Graphics at the start of each paint, and all drawing
        /// helpers use it.
        /// </summary>
        private System.Drawing.Graphics _graphics;

        public IdentityListItem()
        {
            _graphics = CreateGraphics();
        }

        internal void DefaultChangedTo(bool isDefault)
        {
            IsDefault = isDefault;
            UpdateItem();
        }

        internal void SelectedChangedTo(bool isSelected)
        {
            IsSelected = isSelected;
            UpdateItem();
            // Selected is raised only when the row is set to selected.
            if (isSelected) OnSelected(EventArgs.Empty);
        }

        internal void UpdateItem()
        {
            // Selected takes precedence over default, and default over the plain row colour.
            // Example: a row that is both selected and default gets SelectedColor.
            BackColor = IsSelected ? SelectedColor : IsDefault ? DefaultColor : RowColor;
            Invalidate();
        }

        /// <summary>
        /// Called by the owning list with the row's 1-based position.
        /// </summary>
        public void IndexChangedTo(int index)
        {
            Index = index;
            UpdateItem();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Under Mono a Graphics from CreateGraphics keeps the size the control had when it was
            // made, so painting goes through the paint event's.
            _graphics = e.Graphics;
            var set = DimensionSet.Current;
            DrawIdentity(set);
            DrawDefaultText(set);
            DrawSeperator();
            base.OnPaint(e);
        }

        private void DrawSeperator()
        {
            using (var pen = new Pen(Color.Gray, 1))
            {
                _graphics.DrawLine(pen, 0, Height - 1, Width, Height - 1);
            }
        }

        private void DrawDefaultText(DimensionSet set)
        {
            // The label is drawn only for the default row. It is right-aligned 10 pixels from the
            // right edge and centred vertically, with a trailing space on the text.
            if (!IsDefault) return;

            var fontSize = set.FooterFontSize;
            var text = Locale.Resources.DefaultIdentityText + " ";
            using (var brush = new SolidBrush(IsSelected ? Color.White : App.Context.BackColor))
            using (var font = new Font("Nina", fontSize, FontStyle.Italic))
            {
                var rect = new Rectangle(0, 0, Width - 10, Height);
                var format = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
                _graphics.DrawString(text, font, brush, rect, format);
            }
        }

        private void DrawIdentity(DimensionSet set)
        {
            if (_identityLogo != null)
            {
                var size = _identityLogo.Size;
                // Halving the spare height centres the logo. Example: a row height of 40 and a
                // logo height of 24 give a top of 8.
                var vtAlign = (Height - size.Height) >> 1;
                var sizeRect = new Rectangle(10, vtAlign, 10 + size.Width, vtAlign + size.Height);
                _identityLogo.Draw(_graphics, sizeRect);
                return;
            }

            // A logo, if set, takes the place of this text.
            var text = Name ?? "";
            
            // Three quarters of the header size, rounded to an int. Example: 12 becomes 9.
            var fontSize = Convert.ToInt32(set.HeaderFontSize * .75F);

            using (var brush = new SolidBrush(IsSelected ? Color.White : Color.Black))
            using (var font = new Font("Nina", fontSize, FontStyle.Bold))
            {
                var rect = new Rectangle(10, 0, Width - 10, Height);
                var format = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
                _graphics.DrawString(text, font, brush, rect, format);
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            SelectedChangedTo(true);
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            SelectedChangedTo(false);
            base.OnLostFocus(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                var forward = e.KeyCode == Keys.Down;
                // Moves focus to the next or previous tab stop under the top-level control,
                // wrapping at the ends; the row receiving focus then selects itself in OnGotFocus.
                TopLevelControl.SelectNextControl(this, forward, true, true, true);
            }
            else if (e.KeyCode == Keys.Enter)
            {
                OnActivated(EventArgs.Empty);
            }

            // Every key is marked handled, not only the three keys above.
            e.Handled = true;
            base.OnKeyDown(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // Focus triggers OnGotFocus, so a click selects the row by this route.
            Focus();
            base.OnClick(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            OnActivated(e);
            base.OnDoubleClick(e);
        }

        protected void OnSelected(EventArgs e)
        {
            var handler = Selected;
            if (handler != null) handler(this, e);
        }

        protected void OnActivated(EventArgs e)
        {
            var handler = Activated;
            if (handler != null) handler(this, e);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            
            BackColor = Color.White;
            
            ResumeLayout(false);
        }
    }
}
