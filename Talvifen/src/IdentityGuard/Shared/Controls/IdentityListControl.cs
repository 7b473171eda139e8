/*
 * Shows a vertically scrolling list of identity rows inside a fixed-size viewport and reports
 * selection and activation through events. The rows sit in an inner panel, and scrolling moves
 * that panel's Top between a lower limit and 0, either by dragging or to keep the selected row in
 * view. Mouse handlers attached to each row feed press, move and release into shared point, drag
 * and click-count fields, so a still tap selects a row and a second still tap on the same row
 * activates it. A 30 ms timer polls the Up, Down and Enter keys and routes them through
 * OnKeyPress, and it also clears the flag that allows only one handled drag step per tick. Add,
 * Move and Remove renumber the rows 1-based and restack them, so each row's position always
 * matches its place in the panel's collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Controls.Events;
using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Unmanaged;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    public class IdentityListControl : UserControl
    {
        /// <summary>
        /// Owns the timer, so disposing it stops the polling.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Holds every row. Its Top is the scroll position: 0 at the top, negative once scrolled
        /// down.
        /// </summary>
        private Panel _panel;
        private Timer _timer;
        /// <summary>
        /// Stored once in Initialize so that AddHandlers and RemoveHandlers add and remove the same
        /// delegates.
        /// </summary>
        private MouseEventHandler _mouseDown;
        private MouseEventHandler _mouseUp;
        private MouseEventHandler _mouseMove;
        /// <summary>
        /// Both points are in this control's coordinates. They stay equal from press to release
        /// unless a drag step was handled, which is how OnClick tells a tap from a drag.
        /// </summary>
        private Point _mouseDownPoint = Point.Empty;
        private Point _previousPoint = Point.Empty;

        /// <summary>
        /// Whether each key was down at the previous poll, used by IsKeyPressed to detect release.
        /// </summary>
        private bool _upKeyState;
        private bool _downKeyState;
        private bool _returnKeyState;

        /// <summary>
        /// Set by the first handled drag step and cleared on each timer tick, so at most one
        /// SetOffset per tick comes from dragging.
        /// </summary>
        private bool _block;
        private bool _wasDragged;

        /// <summary>
        /// Row that the tap counter belongs to; a second still tap on it raises the double-click.
        /// </summary>
        private IdentityListItem _clickTarget;
        private int _clicks;

        public IdentityListControl()
        {
            InitializeComponent();
            Initialize();
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
            _panel = new Panel();
            
            _timer = new Timer(components);

            SuspendLayout();

            _panel.Anchor = AnchorStyles.None;
            _panel.BackColor = Color.White;
            _panel.Location = new Point(3, 3);
            _panel.Name = "_panel";
            _panel.Size = new Size(166, 104);

            _timer.Enabled = true;
            _timer.Interval = 30;
            _timer.Tick += TimerTick;

            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;

            Controls.Add(_panel);
            Name = "IdentityListControl";
            Size = new Size(172, 110);

            ResumeLayout(false);
        }

        private void Initialize()
        {
            _mouseDown = MouseDownHandler;
            _mouseUp = MouseUpHandler;
            _mouseMove = MouseMoveHandler;
            BackColor = App.Context.BackColor;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Marked handled for every character, including ones that no case matches.
            e.Handled = true;

            switch (e.KeyChar)
            {
                // TimerTick sends Up. From the first item this wraps to the last. If no item is
                // selected, nothing changes.
                case (char)Keys.Up:
                    {
                        var allItems = _panel.Controls.OfType<IdentityListItem>();
                        var items = new List<IdentityListItem>(allItems);
                        for (var i = 0; i < items.Count; i++)
                        {
                            if (items[i].IsSelected)
                            {
                                if (i > 0)
                                {
                                    var previous = items[i - 1];
                                    SelectThis(previous);
                                    ScrollToControl(previous);
                                }
                                else
                                {
                                    var last = items[items.Count - 1];  
                                    SelectThis(last);
                                    ScrollToControl(last);
                                }
                                return;
                            }
                        }
                    }
                    break;

                // TimerTick sends Down. The modulo wraps from the last item to the first. If no item
                // is selected, nothing changes.
                case (char)Keys.Down:
                    {
                        var allItems = _panel.Controls.OfType<IdentityListItem>();
                        var items = new List<IdentityListItem>(allItems);
                        for (var i = 0; i < items.Count; i++)
                        {
                            if (items[i].IsSelected)
                            {
                                var next = items[(i + 1) % items.Count];
                                SelectThis(next);
                                ScrollToControl(next);
                                return;
                            }
                        }
                    }
                    break;

                // Enter activates the selected row. GetSelectedItem selects the first row when
                // none is selected, so with a non-empty list Enter always activates a row.
                case '\r':
                    {
                        var selectedItem = GetSelectedItem();
                        if (selectedItem != null) OnListItemDoubleClicked(selectedItem);
                    }
                    break;
            }
        }

        private void ScrollToControl(Control control)
        {
            // Bounds are in panel coordinates. Adding the panel's Top gives this control's
            // coordinates. Example: panel Top -50 and row Y 20 give -30, so SetOffset(30) shifts
            // the panel down until the row's top reaches 0.
            var elementRect = control.Bounds;
            elementRect.Offset(0, _panel.Top);

            var clientRect = ClientRectangle;
            if (clientRect.Contains(elementRect)) {
                return;
            }

            if (elementRect.Top < 0) {
                SetOffset(-elementRect.Top);
                return;
            }

            // Example: client height 110 and row bottom 130 give SetOffset(-20), which lines the
            // row's bottom up with the viewport's bottom.
            if (elementRect.Bottom > ClientRectangle.Height) {
                SetOffset(ClientRectangle.Height - elementRect.Bottom);
                return;
            }
        }

        public event EventHandler<IdentityListClickEventArgs> ListItemDoubleClicked;
        private void OnListItemDoubleClicked(IdentityListItem item)
        {
            var handler = ListItemDoubleClicked;
            if (handler != null)
            {
                // Tag must hold an Identity or be null; any other type makes this cast throw.
                var identity = (Identity)item.Tag;
                var args = new IdentityListClickEventArgs {Identity = identity};
                handler(this, args);
            }
        }

        public event EventHandler<IdentityListClickEventArgs> ListItemSelected;
        public void OnListItemSelected(IdentityListItem item)
        {
            var handler = ListItemSelected;
            if (handler != null)
            {
                // The args carry the row's index and flags but no Identity.
                var args = new IdentityListClickEventArgs {
                    Index = item.Index,
                    IsSelected = item.IsSelected,
                    IsDefault = item.IsDefault 
                };

                handler(this, args);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            _panel.Location = ClientRectangle.Location;
            _panel.Width = ClientSize.Width;

            // An empty list collapses the panel. Otherwise CalculateSize sets its height.
            if (Items.Count == 0) _panel.Height = 0;

            foreach (Control c in _panel.Controls)
            {
                c.Width = _panel.ClientSize.Width;
            }
        }

        /// <summary>
        /// Walks up from the control that raised the event to the direct child of the panel, so
        /// events from nested children still resolve to their row. Returns null for this control,
        /// the panel, or a child that is not an IdentityListItem.
        /// </summary>
        private IdentityListItem GetListItemFromEvent(Control sender)
        {
            if (sender == this || sender == _panel) return null;

            while (sender.Parent != _panel) sender = sender.Parent;

            return sender as IdentityListItem;
        }
        
        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;

            _mouseDownPoint = GetAbsolute(new Point(e.X, e.Y), sender as Control, this);
            _previousPoint = _mouseDownPoint;
        }

        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            
            if (_block) return;
            _block = true;

            // Example: a previous handled point at Y 100 and a current one at 85 give offset -15,
            // so the panel moves up 15 and follows the pointer.
            var currentPoint = GetAbsolute(new Point(e.X, e.Y), sender as Control, this);
            var offset = currentPoint.Y - _previousPoint.Y;

            SetOffset(offset);

            _previousPoint = currentPoint;
            _wasDragged = true;
        }

        private void MouseUpHandler(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                OnClick(sender);
            }
        }

        private void OnClick(object sender)
        {
            // Resolves the row and selects it unless the press was a drag; returns null when
            // released outside any row.
            var item = SelectItem(sender);
            if (item == null) return;

            // Only a tap with no handled move between press and release counts. No time window is
            // checked: the second still tap on the same item raises the double-click. A tap on
            // another item makes that item the target and counts as its first tap.
            if (_mouseDownPoint == _previousPoint)
            {
                if (_clickTarget == null)
                    _clickTarget = item;

                if (_clickTarget.Equals(item))
                {
                    _clicks++;
                }
                else
                {
                    _clicks = 1;
                    _clickTarget = item;
                }
            }

            // The count goes over 2 only if a third tap comes before the reset below, which cannot
            // happen.
            if (_clicks == 2)
            {
                OnDoubleClick(sender);
                _clicks = 0;
                _clickTarget = null;
            }
        }

        private void OnDoubleClick(object sender)
        {
            // _wasDragged was already cleared by the first SelectItem call, so this selects the
            // row again before raising the event.
            var item = SelectItem(sender);
            OnListItemDoubleClicked(item);
        }

        private IdentityListItem SelectItem(object sender)
        {
            var item = GetListItemFromEvent(sender as Control);
            if (item == null) return item;

            if (!_wasDragged) SelectThis(item);
            
            // Cleared on every release that hits a row, so a drag only suppresses selection for
            // its own release.
            _wasDragged = false;

            return item;
        }

        private void SelectThis(IdentityListItem item)
        {
            // Other rows are cleared first and the target is skipped, so it is never switched off
            // and then on again. Selecting it also raises the row's own Selected event before
            // ListItemSelected.
            DeselectAll(item);
            item.SelectedChangedTo(true);
            OnListItemSelected(item);
        }

        private void SetOffset(int offset)
        {
            if (offset == 0)
                return;

            // Nothing scrolls while all rows fit in the viewport.
            if (_panel.Height < ClientSize.Height)
                return;

            SuspendLayout();

            // Keeps Top within [limit, 0]. Example: Height 110 and panel 300 give limit -190. Top
            // -180 with offset -20 would reach -200, so Top is set to -190. Top -10 with offset 30
            // would be positive, so Top becomes 0.
            var limit = Height - _panel.Height;
            if (_panel.Top + offset < limit) {
                _panel.Top = limit;
            }
            else if (_panel.Top + offset < 0) {
                _panel.Top += offset;
            }
            else {
                _panel.Top = 0;
            }

            ResumeLayout(true);
        }

        /// <summary>
        /// The panel's own collection. Controls added here directly skip Add's sizing, numbering
        /// and mouse handlers.
        /// </summary>
        public Control.ControlCollection Items
        {
            get { return _panel.Controls; }
        }

        /// <summary>
        /// Stacks children top to bottom in collection order. Example: three 40-pixel rows go to Y
        /// 0, 40 and 80, and the panel height becomes 120.
        /// </summary>
        public void CalculateSize()
        {
            var offset = 0;
            foreach (Control c in _panel.Controls)
            {
                c.Location = new Point(0, offset);
                c.Width = _panel.ClientSize.Width;
                offset += c.Height;
            }
            _panel.Height = offset;
        }

        public void MoveUp(IdentityListItem control)
        {
            Move(control, -1);
        }

        public void MoveDown(IdentityListItem control)
        {
            Move(control, 1);
        }

        private void Move(IdentityListItem control, int offset)
        {
            // Rows not in the list are ignored.
            var index = _panel.Controls.IndexOf(control);
            if (index < 0) return;

            // The row is removed and added back, then SetChildIndex places it one position earlier
            // or later. Example: a row at position 2 moved up ends at position 1.
            _panel.Controls.RemoveAt(index);

            _panel.Controls.Add(control);
            _panel.Controls.SetChildIndex(control, index + offset);

            ReportIndex();
            CalculateSize();
        }

        private void ReportIndex()
        {
            for (var i = 0; i < _panel.Controls.Count; i++)
            {
                var c = _panel.Controls[i];
                // Indexes are 1-based, and controls that are not rows still take up a position.
                if (c is IdentityListItem) ((IdentityListItem)c).IndexChangedTo(i + 1);
            }
        }

        public void Add(IdentityListItem control)
        {
            // Adding the same row twice is ignored, so its handlers and index are set only once.
            if (_panel.Controls.Contains(control)) return;

            _panel.Controls.Add(control);
            CalculateSize();

            // The new row is last, so its 1-based index equals the count.
            control.IndexChangedTo(_panel.Controls.Count);

            AddHandlers(control);
        }

        internal void Remove(IdentityListItem control)
        {
            _panel.Controls.Remove(control);

            RemoveHandlers(control);

            ReportIndex();
            CalculateSize();
        }
        
        /// <summary>
        /// Scrolls back to the top and clears every selection, but keeps the rows and their default
        /// flags.
        /// </summary>
        public void Reset()
        {
            _panel.Top = 0;
            DeselectAll(null);
            CalculateSize();
        }

        private void DeselectAll(IdentityListItem ignore)
        {
            var allItems = _panel.Controls.OfType<IdentityListItem>();
            foreach (var item in allItems)
            {
                if (ignore == null || !item.Equals(ignore))
                    item.SelectedChangedTo(false);
            }
        }
        
        /// <summary>
        /// Reports a key only on the poll where it goes from down to up, treating any nonzero
        /// GetAsyncKeyState result as down. Example: down at one tick returns false and stores
        /// true. Up at the next tick clears the state and returns true. Up again returns false.
        /// </summary>
        private static bool IsKeyPressed(Keys key, ref bool keyState)
        {
            var isPressed = CoreDll.GetAsyncKeyState((int)key) != 0;

            if (!isPressed)
            {
                if (keyState)
                {
                    keyState = false;
                    return true;
                }
            }

            keyState = isPressed;
            return false;
        }

        private void TimerTick(object sender, EventArgs e)
        {
            if (!Visible) return;

            // Only one key is handled per tick. When an earlier key fires, the later keys are not
            // polled until the next tick.
            if (IsKeyPressed(Keys.Up, ref _upKeyState)) OnKeyPress(new KeyPressEventArgs((char)Keys.Up));
            else if (IsKeyPressed(Keys.Down, ref _downKeyState)) OnKeyPress(new KeyPressEventArgs((char)Keys.Down));
            else if (IsKeyPressed(Keys.Enter, ref _returnKeyState)) OnKeyPress(new KeyPressEventArgs('\r'));
            
            _block = false;
        }

        public IdentityListItem GetDefaultItem()
        {
            var allItems = _panel.Controls.OfType<IdentityListItem>();
            var current = allItems.FirstOrDefault(i => i.IsDefault);
            return current;
        }

        public IdentityListItem GetSelectedItem()
        {
            var allItems = _panel.Controls.OfType<IdentityListItem>();
            // If no row is selected, the first row becomes selected, which raises both selection
            // events. Null is returned only when the list has no rows.
            var current = allItems.FirstOrDefault(i => i.IsSelected);
            if (current == null)
            {
                current = allItems.FirstOrDefault();
                if (current != null) SelectThis(current);
            }
            return current;
        }

        public void AddHandlers(Control control)
        {
            // Removing first stops repeated calls from attaching the handlers twice; removing a
            // handler that is not attached does nothing.
            control.MouseDown -= _mouseDown;
            control.MouseUp -= _mouseUp;
            control.MouseMove -= _mouseMove;

            control.MouseDown += _mouseDown;
            control.MouseUp += _mouseUp;
            control.MouseMove += _mouseMove;
        }

        public void RemoveHandlers(Control control)
        {
            control.MouseDown -= _mouseDown;
            control.MouseUp -= _mouseUp;
            control.MouseMove -= _mouseMove;
        }

        /// <summary>
        /// Sums each control's Left and Top from sourceControl up to, but not including,
        /// rootControl, then adds the point. rootControl must be sourceControl or one of its
        /// ancestors. Example: a row at Top 40 in a panel at Top -30, with point (5,10), gives
        /// (5,20).
        /// </summary>
        public Point GetAbsolute(Point point, Control sourceControl, Control rootControl)
        {
            var location = new Point();

            for (var control = sourceControl;
                 control != rootControl;
                 control = control.Parent)
            {
                location.Offset(control.Left, control.Top);
            }

            location.Offset(point.X, point.Y);

            return location;
        }

        public void ClearDefaults()
        {
            var allItems = _panel.Controls.OfType<IdentityListItem>();
            foreach (var item in allItems)
            {
                item.DefaultChangedTo(false);
            }
        }

        public void ClearIdentities()
        {
            // The panel's Top goes back to 0, and CalculateSize finds no children, so the panel
            // height becomes 0.
            _panel.Controls.Clear();
            _panel.Top = 0;

            CalculateSize();
            _panel.Invalidate();
        }
    }
}
