/*
 * Shows a vertical list that can be dragged: items added through AddItem are stacked inside an
 * inner panel, and the list scrolls by shifting that panel's Top while the outer control clips it.
 * Mouse, resize and focus handlers are attached to each item. A press and release at the same
 * point selects the item and raises ListItemClicked, while a drag moves the panel by the vertical
 * distance covered. A 50 ms timer throttles drag steps and polls the Up and Down keys, SetOffset
 * clamps every drag, key and focus scroll, and CalculateSize rebuilds the layout whenever items
 * change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.WindowsCE.Forms;
using Talvifen.IdentityGuard.Shared.Controls.Events;
using Talvifen.IdentityGuard.Shared.Unmanaged;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    public class ScrollPanel : UserControl
    {

        /// <summary>
        /// Selection flag per item, keyed by the item control; AddItem adds entries as false and
        /// SelectThis sets exactly one to true.
        /// </summary>
        private readonly Dictionary<Control, Boolean> _selectedItems = new Dictionary<Control, Boolean>();

        private Panel _panel;
        private readonly MouseEventHandler _mouseDown;
        private readonly MouseEventHandler _mouseUp;
        private readonly MouseEventHandler _mouseMove;
        private readonly EventHandler _controlResize;
        private readonly EventHandler _controlFocus;
        /// <summary>
        /// Press position in this control's coordinates, compared on release to tell a tap from a
        /// drag.
        /// </summary>
        private Point _mouseDownPoint = Point.Empty;
        /// <summary>
        /// Last drag position in this control's coordinates; each move scrolls by the Y difference
        /// from it.
        /// </summary>
        private Point _previousPoint = Point.Empty;
        /// <summary>
        /// Set by a handled move and cleared by each timer tick, so at most one drag step runs per
        /// 50 ms tick.
        /// </summary>
        private bool _block;
        private IContainer components;
        public event EventHandler<ScrollPanelClickEventArgs> ListItemClicked;
        private Timer _timer;

        public ScrollPanel()
        {
            InitializeComponent();
            // The handlers are kept in fields so AddHandlers and RemoveHandlers subscribe and
            // unsubscribe the same delegates.
            _mouseDown = MouseDownHandler;
            _mouseUp = MouseUpHandler;
            _mouseMove = MouseMoveHandler;
            _controlResize = ControlResizeHandler;
            _controlFocus = ControlFocusHandler;
            // On Smartphone the Up and Down keys are left to the platform, so the timer does not
            // poll them.
            ScrollKeysEnabled = SystemSettings.Platform != WinCEPlatform.Smartphone;

        }

        private void OnListItemClicked(Control item)
        {
            if (ListItemClicked == null)
            {
                return;
            }
            // The item came from GetControlFromEvent and was just selected by SelectThis, so its
            // dictionary entry exists and is true.
            var eventArgs = new ScrollPanelClickEventArgs
                                {
                                    Control = item,
                                    Source = this,
                                    IsSelected = _selectedItems[item]
                                };
            ListItemClicked(this, eventArgs);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // ClientRectangle.Location is the client origin, so a resize also puts the panel back
            // at Top 0 and clears any scroll.
            _panel.Location = ClientRectangle.Location;
            _panel.Width = ClientSize.Width;
            foreach (Control control in _panel.Controls)
            {
                control.Width = _panel.ClientSize.Width;
            }
        }

        /// <summary>
        /// Walks up from the sender until its parent is the inner panel, returning the list item
        /// that contains it; events raised on this control or the panel itself map to no item.
        /// </summary>
        private Control GetControlFromEvent(Control sender)
        {
            if (sender == this || sender == _panel)
            {
                return null;
            }
            while (sender.Parent != _panel)
            {
                sender = sender.Parent;
            }
            return sender;
        }

        private void MouseDownHandler(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            // Resetting the previous point here makes the first drag step measure from the press.
            _mouseDownPoint = GetAbsolute(new Point(e.X, e.Y),sender as Control, this);
            _previousPoint = _mouseDownPoint;
        }

        private void MouseMoveHandler(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            // Moves that arrive while blocked are dropped, but _previousPoint is not updated for
            // them, so the next handled move covers the whole distance and no drag is lost.
            if (_block)
            {
                return;
            }
            _block = true;
            var destination = new Point(e.X, e.Y);
            CalculateAndSetOffset(destination, sender);
        }

        private void ControlResizeHandler(object sender, EventArgs e)
        {
            if(_panel.Controls.Contains(sender as Control))
            {
                CalculateSize();
            }
        }

        private void ControlFocusHandler(object sender, EventArgs e)
        {
            var control = sender as Control;
            // A nested child's bounds are taken up to the panel, then moved by the panel's Top.
            var bounds = new Rectangle(GetAbsolute(Point.Empty, control, _panel), control.Size);
            bounds.Offset(0, _panel.Top);
            Rectangle rectangle = ClientRectangle;
            if (!rectangle.Contains(bounds))
            {
                // Example: an item at -50 gives SetOffset(70), which moves the panel down so the
                // item's top sits 20 pixels inside the view, unless clamping to Top 0 stops it
                // earlier.
                if (bounds.Top < 0)
                {
                    SetOffset(-bounds.Top + 20);
                }
                 else if (bounds.Bottom > ClientRectangle.Height)
                {
                     // The result is negative, so the panel moves up until the item's bottom is 40
                     // pixels above the view's bottom edge.
                     SetOffset(ClientRectangle.Height - bounds.Bottom - 40);
                 }
            }
        }

        private void CalculateAndSetOffset(Point destination, object sender)
        {
            var point = GetAbsolute(destination,sender as Control, this);
            var offset = point.Y - _previousPoint.Y;
            SetOffset(offset);
            _previousPoint = point;
            // Offset records the last drag step, for derived classes.
            Offset = offset;
        }

        protected int Offset { get; private set; }

        private void MouseUpHandler(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            OnClick(e, sender);
        }

        private void OnClick(MouseEventArgs e, object sender)
        {
            Control controlFromEvent;
            // Any difference between press and release points, even one pixel, counts as movement
            // and leaves the selection; only an exact match selects the item and raises
            // ListItemClicked.
            if (!GetAbsolute(new Point(e.X,e.Y),sender as Control,this).Equals(_mouseDownPoint))
            {
                return;
            }

            controlFromEvent = GetControlFromEvent(sender as Control);
            if (controlFromEvent == null)
            {
                return;
            }
            SelectThis(controlFromEvent);
            OnListItemClicked(controlFromEvent);
            CalculateSize();
        }

        private void SelectThis(Control item)
        {
            DeselectAllBut(item);
            _selectedItems[item] = true;
        }

        internal void SetOffset(int offset)
        {
            // Nothing scrolls when the list is shorter than the view.
            if(offset == 0 || _panel.Height < ClientSize.Height)
            {
                return;
            }
            SuspendLayout();

            // The lowest allowed Top lets the panel's bottom reach the parent's bottom edge; on
            // Pocket PC it may go a further quarter of the panel's height. Example: panel 400,
            // parent 100 gives -300, or -400 on Pocket PC.
            var minimum = -_panel.Height + Parent.Bounds.Height;
            if (SystemSettings.Platform == WinCEPlatform.PocketPC)
            {
                minimum -= (int) (_panel.Height*.25);
            }
            // The clamp keeps Top between minimum and 0; with minimum -300, Top -290 and offset
            // -20 ends at -300, and any step that would make Top positive ends at 0.
            if (_panel.Top + offset <minimum)
            {
                _panel.Top = minimum;
            }
            else if (_panel.Top + offset <0)
            {
                _panel.Top += offset;
            }
            else
            {
                _panel.Top = 0;
            }
            ResumeLayout(true);
        }

        /// <summary>
        /// Stacks the items top to bottom in their Controls order and sizes the panel to their
        /// total height; items of 30 and 50 pixels get tops 0 and 30 and a panel height of 80, and
        /// an empty list gives height 0.
        /// </summary>
        public virtual void CalculateSize()
        {
            var top = 0;
            foreach (Control control in _panel.Controls)
            {
                control.Location = new Point(0, top);
                control.Width = _panel.ClientSize.Width;
                top += control.Height;
            }
            _panel.Height = top;
        }

        public virtual void AddItem(Control control)
        {
            // A control that is already in the list is ignored, which also keeps
            // _selectedItems.Add from meeting a duplicate key.
            if (_panel.Controls.Contains(control))
            {
                return;
            }
            _panel.Controls.Add(control);
            _selectedItems.Add(control, false);
            CalculateSize();
            // The handlers are attached after layout, so this first placement does not pass
            // through the resize handler.
            AddHandlers(control);

        }

        public virtual void RemoveItem(Control control)
        {
            _panel.Controls.Remove(control);
            _selectedItems.Remove(control);
            RemoveHandlers(control);
            CalculateSize();
        }

        public virtual void Reset()
        {
            _panel.Top = 0;
            // A null argument clears every selection.
            DeselectAllBut(null);
            CalculateSize();
        }

        private void DeselectAllBut(Control ignored)
        {
            foreach (var control in _panel.Controls.OfType<Control>())
            {
                if (ignored == null || !control.Equals(ignored))
                {
                    // The indexer setter also creates an entry for any panel child that was not
                    // added through AddItem.
                    _selectedItems[control] = false;
                }
            }
        }

        public bool ScrollKeysEnabled { get; set; }

        private void TimerTick(object sender, EventArgs e)
        {
            _block = false;
            if (!ScrollKeysEnabled)
            {
                return;
            }
            if (CoreDll.GetAsyncKeyState((int)Keys.Up) != 0)
            {
                // Key scrolling moves 20 pixels a tick, whatever the last drag step was.
                SetOffset(20);
            }
            // Both keys are checked every tick, so holding Up and Down together applies +20 and
            // then -20.
            if (CoreDll.GetAsyncKeyState((int)Keys.Down) != 0)
            {
                SetOffset(-20);
            }
        }

        public List<Control> SelectedItems
        {
            get
            {
                // Builds a new list on each call, so callers get a snapshot that later selection
                // changes do not alter.
                return (from key in _selectedItems.Keys where _selectedItems[key] select key).ToList();
            }
        }

        /// <summary>
        /// Recurses through all descendants present at call time, so focusing a nested child also
        /// scrolls it into view; children added later are not covered.
        /// </summary>
        public void AddFocusHandler(Control parent)
        {
            parent.GotFocus += _controlFocus;
            foreach (Control control in parent.Controls)
            {
                AddFocusHandler(control);
            }
        }

        public void RemoveFocusHandler(Control parent)
        {
            parent.GotFocus -= _controlFocus;
            foreach (Control control in parent.Controls)
            {
                RemoveFocusHandler(control);
            }
        }

        public void AddHandlers(Control control)
        {
            // Removing first makes repeated AddHandlers calls leave a single subscription of each
            // handler.
            RemoveHandlers(control);
            AddFocusHandler(control);
            control.MouseDown += _mouseDown;
            control.MouseUp += _mouseUp;
            control.MouseMove += _mouseMove;
            control.Resize += _controlResize;
        }

        public void RemoveHandlers(Control control)
        {
            RemoveFocusHandler(control);
            control.MouseDown -= _mouseDown;
            control.MouseUp -= _mouseUp;
            control.MouseMove -= _mouseMove;
            control.Resize -= _controlResize;
        }
        
        /// <summary>
        /// Adds up the Left and Top of each control from sourceControl up to, but not including,
        /// rootControl; sourceControl must be rootControl or one of its descendants for the walk to
        /// end there.
        /// </summary>
        public Point GetAbsolute(Point point, Control sourceControl,Control rootControl)
        {
            var result = new Point();
            Control ctl = sourceControl;
            while (ctl != rootControl)
            {
                result.Offset(ctl.Left, ctl.Top);
                ctl = ctl.Parent;
            }
            result.Offset(point.X, point.Y);
            return result;
        }

        /// <summary>
        /// The timer is owned by components, so disposing it stops the ticks.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the inner panel and the 50 ms timer, which starts at once; the panel's initial
        /// size and location are replaced by OnResize and CalculateSize.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            _panel = new Panel();
            _timer = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            // 
            // _panel
            // 
            _panel.Anchor = AnchorStyles.None;
            _panel.Location = new Point(3, 3);
            _panel.Size = new Size(166, 104);
            // 
            // timer
            // 
            _timer.Enabled = true;
            _timer.Interval = 50;
            _timer.Tick += TimerTick;
            // 
            // ScrollPanel
            // 
            AutoScaleMode = AutoScaleMode.Inherit;
            BorderStyle = BorderStyle.None;
            Controls.Add(_panel);
            Size = new Size(172, 110);
            ResumeLayout(false);

        }
    }
}
