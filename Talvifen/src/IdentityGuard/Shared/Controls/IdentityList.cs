/*
 * Shows IdentityListItem rows stacked in a scrolling white panel above a one-pixel black rule, and
 * turns the rows' Selected and Activated events into ListItemSelected and ListItemDoubleClicked.
 * Add, Remove and Move attach and detach shared handler delegates and renumber rows through
 * ReportIndex. ReportIndex gives the row at panel index i the number count - i and the tab index
 * count - i - 1. _selectedIndex is a panel index, not a row number, and is shifted or cleared
 * whenever rows leave or move. Focus given to the list is passed on to the selected row, or else
 * to the panel.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Controls.Events;
using Talvifen.IdentityGuard.Shared.Model;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    public class IdentityList : Control
    {
        public event EventHandler<IdentityListClickEventArgs> ListItemDoubleClicked;
        public event EventHandler<IdentityListClickEventArgs> ListItemSelected;

        /// <summary>
        /// Panel index of the selected row, or -1 for none; Remove, Move, ClearIdentities and the
        /// setter keep it inside the panel's range.
        /// </summary>
        private int _selectedIndex;
        private Panel _panel;

        /// <summary>
        /// Handler delegates are created once so that Remove detaches exactly the instances Add
        /// attached.
        /// </summary>
        private EventHandler _itemSelected;
        private EventHandler _itemActivated;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            // Out-of-range values become -1 rather than throwing, and so does every value while
            // the list is empty.
            set { _selectedIndex = value >= 0 && value < Items.Count ? value : -1;  }
        }

        public IdentityList() {
            Initialize();
            _itemSelected = new EventHandler(ItemSelected);
            _itemActivated = new EventHandler(ItemActivated);
        }

        private void Initialize()
        {
            BackColor = App.Context.BackColor;
            _selectedIndex = -1;

            Control line = new Control();
            line.Dock = DockStyle.Bottom;
            line.BackColor = Color.Black;
            line.TabStop = false;
            line.Height = 1;

            // Layout is suspended while both children are added, so they are laid out once.
            SuspendLayout();

            _panel = new Panel();
            _panel.AutoScroll = true;
            _panel.Dock = DockStyle.Fill;
            _panel.BackColor = Color.White;
            // The line, added after the panel, docks first and claims the bottom edge; the panel
            // fills what remains.
            Controls.Add(_panel);
            Controls.Add(line);

            ResumeLayout(true);
        }

        private void ItemSelected(Object sender, EventArgs e)
        {
            var item = sender as IdentityListItem;

            // IndexOf gives -1 for a sender not in the panel, and the setter keeps that as no
            // selection.
            SelectedIndex = Items.IndexOf(item);

            OnListItemSelected(item);
        }

        private void ItemActivated(Object sender, EventArgs e)
        {
            var item = sender as IdentityListItem;
            OnListItemDoubleClicked(item);
        }

        private void OnListItemDoubleClicked(IdentityListItem item)
        {
            EventHandler<IdentityListClickEventArgs> handler = ListItemDoubleClicked;

            if (null != handler)
            {
                // Tag carries the row's Identity; the args hold null when Tag is anything else.
                Identity identity = item.Tag as Identity;

                IdentityListClickEventArgs args = new IdentityListClickEventArgs { Identity = identity };
                handler(this, args);
            }
        }

        public void OnListItemSelected(IdentityListItem item)
        {
            EventHandler<IdentityListClickEventArgs> handler = ListItemSelected;

            if (null != handler)
            {
                // Selection args carry the row's index and its selected and default flags, but no
                // Identity.
                IdentityListClickEventArgs args = new IdentityListClickEventArgs { Index = item.Index, IsSelected = item.IsSelected, IsDefault = item.IsDefault };
                handler(this, args);
            }
        }

        /// <summary>
        /// A positive offset raises the child index, and with rows docked to the top a higher child
        /// index sits higher on screen, so the row moves up one place.
        /// </summary>
        public void MoveUp(IdentityListItem control)
        {
            Move(control, 1);
        }

        /// <summary>
        /// A negative offset lowers the child index, which moves the row down one place on screen.
        /// </summary>
        public void MoveDown(IdentityListItem control)
        {
            Move(control, -1);
        }

        /// <summary>
        /// Example: with three rows and the row at index 1, offset 1 gives newIndex 2, which is
        /// below Count 3, so it moves. At index 2 the target 3 is out of range and nothing moves,
        /// but SelectedIndex is still set to the row.
        /// </summary>
        private void Move(IdentityListItem item, int offset)
        {
            if (_panel.Controls.Contains(item))
            {
                var index = _panel.Controls.IndexOf(item);
                var newIndex = index + offset;

                if (offset < 0)
                {
                    if (newIndex >= 0)
                    {
                        SuspendLayout();

                        // Removing and re-adding appends the row at the end, and SetChildIndex
                        // then places it at newIndex.
                        _panel.Controls.RemoveAt(index);
                        _panel.Controls.Add(item);
                        _panel.Controls.SetChildIndex(item, newIndex);
                        item.Focus();

                        ResumeLayout();

                        // Two rows changed places, so every row is renumbered.
                        ReportIndex();
                    }
                }
                else if (offset > 0)
                {
                    if (newIndex < _panel.Controls.Count)
                    {
                        SuspendLayout();

                        _panel.Controls.RemoveAt(index);
                        _panel.Controls.Add(item);
                        _panel.Controls.SetChildIndex(item, newIndex);
                        item.Focus();

                        ResumeLayout();

                        ReportIndex();
                    }
                }
                // Under Mono the row keeps its focus through the move, so Focus raises no GotFocus
                // to move the selection with it.
                SelectedIndex = _panel.Controls.IndexOf(item);
            }
        }

        /// <summary>
        /// Example: with three rows, panel indices 0, 1 and 2 get numbers 3, 2 and 1 and tab
        /// indices 2, 1 and 0, so the top row on screen is number 1 and comes first in tab order.
        /// </summary>
        private void ReportIndex()
        {
            int count = _panel.Controls.Count;

            for (int i = 0; i < count; i++)
            {
                Control control = _panel.Controls[i];
                control.TabIndex = count - i - 1;

                // Children that are not rows still get a tab index, but no number.
                if (control is IdentityListItem)
                {
                    (control as IdentityListItem).IndexChangedTo(count - i);
                }
            }
        }

        public void Add(IdentityListItem item)
        {
            // Adding a row that is already in the panel does nothing.
            if (!_panel.Controls.Contains(item))
            {
                item.Dock = DockStyle.Top;
                item.Location = Point.Empty;

                SuspendLayout();

                item.Selected += _itemSelected;
                item.Activated += _itemActivated;

                _panel.Controls.Add(item);
                // Index 0 is docked last, so the new row appears at the bottom of the stack.
                _panel.Controls.SetChildIndex(item, 0);

                // Other rows need no renumbering because their index and the count both rise by
                // one, leaving count - i unchanged. Example: rows numbered 2 and 1 keep their
                // numbers, and the new row gets 3.
                item.IndexChangedTo(_panel.Controls.Count);

                ResumeLayout();
            }
        }

        public void Remove(IdentityListItem item)
        {
            if (_panel.Controls.Contains(item))
            {
                SuspendLayout();

                item.Selected -= _itemSelected;
                item.Activated -= _itemActivated;

                // The index is read before removal so the selection can be shifted against it.
                int index = _panel.Controls.IndexOf(item);
                _panel.Controls.Remove(item);

                // Removing the selected row clears the selection, while removing a row before it
                // moves the selection down by one so it still points at the same row. Example:
                // selection 3, remove index 1, selection becomes 2.
                if (_selectedIndex == index)
                {
                    _selectedIndex = -1;
                }
                else if (_selectedIndex > index)
                {
                    _selectedIndex--;
                }

                // Rows after the removed one change index, so all of them are renumbered.
                ReportIndex();

                ResumeLayout();
            }
        }

        public void Reset()
        {
            DeselectAll(null);
        }

        /// <summary>
        /// Unselects every row except ignore; a null ignore unselects them all.
        /// </summary>
        private void DeselectAll(IdentityListItem ignore)
        {
            foreach (IdentityListItem item in _panel.Controls.OfType<IdentityListItem>())
            {
                if (null == ignore || !item.Equals(ignore))
                {
                    item.SelectedChangedTo(false);
                }
            }
        }

        public Control.ControlCollection Items
        {
            // While _panel is still null, an empty collection owned by this control is returned,
            // so Items.Count reads 0 instead of throwing.
            get { return null == _panel ? new Control.ControlCollection(this) : _panel.Controls; }
        }

        public IdentityListItem DefaultItem
        {
            get { return _panel.Controls.OfType<IdentityListItem>().FirstOrDefault(i => i.IsDefault); }
        }

        public IdentityListItem SelectedItem
        {
            // With no selection this falls back to the first panel child; it is null only when the
            // panel is empty or that child is not a row.
            get { return _panel.Controls.Count > 0 ? _panel.Controls[_selectedIndex >= 0 ? _selectedIndex : 0] as IdentityListItem : null; }
        }

        public void ClearDefaults()
        {
            foreach (IdentityListItem item in Items.OfType<IdentityListItem>())
            {
                item.DefaultChangedTo(false);
            }
        }

        public void ClearIdentities()
        {
            // The rows go with their selection, and are disposed as nothing shows them again.
            foreach (IdentityListItem item in _panel.Controls.OfType<IdentityListItem>().ToList())
            {
                // The loop runs over a ToList copy, so disposing rows cannot disturb the
                // enumeration of the panel's own collection.
                item.Dispose();
            }
            // No old index stays valid, so the selection is reset, and Invalidate repaints the
            // emptied panel.
            _panel.Controls.Clear();
            _selectedIndex = -1;
            _panel.Invalidate();
        }

        /// <summary>
        /// Focus goes to the selected row when its index is valid, otherwise to the panel, before
        /// the base raises GotFocus.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (_selectedIndex >= 0 && _selectedIndex < Items.Count)
            {
                Control control = Items[_selectedIndex];
                control.Focus();
            }
            else
            {
                _panel.Focus();
            }

            base.OnGotFocus(e);
        }
    }
}
