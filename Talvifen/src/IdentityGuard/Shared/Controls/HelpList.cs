/*
 * Shows help entries as a scrolling list of child controls and raises an event when one of them is
 * activated. Setting Items replaces the list, falling back to App.Context.Help on null, then
 * clears the selection and rebuilds the children. Each child is docked to the top and moved to
 * index 0, so Controls holds the items in reverse order. SelectedIndex is always kept as a
 * position in Items and is converted whenever a child reports a selection or the panel takes
 * focus.
 */
using Talvifen.IdentityGuard.Shared.Help;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    public class HelpListEventArgs : System.EventArgs
    {
        public HelpItem HelpItem { get; set; }

        public HelpListEventArgs(HelpItem item)
        {
            this.HelpItem = item;
        }
    }

    public class HelpList : Panel
    {
        public event System.EventHandler<HelpListEventArgs> HelpListItemActivated;

        private List<HelpItem> _items;
        public List<HelpItem> Items
        {
            get { return this._items; }
            set
            {
                this._items = value ?? App.Context.Help;
                // The old position may not fit the new list, so the selection is cleared before
                // the children are rebuilt.
                this._selectedIndex = -1;
                this.ReloadItems();
            }
        }

        private int _selectedIndex;
        public int SelectedIndex
        {
            get { return this._selectedIndex; }
            set
            {
                // The range is checked against the current children, so any value set before
                // ReloadItems runs, or beyond the child count, becomes -1.
                _selectedIndex = value >= 0 && value < this.Controls.Count ? value : -1;
            }
        }

        public HelpList()
        {
            this.BackColor = App.Context.BackColor;
            this.AutoScroll = true;
            this.Dock = DockStyle.Fill;
            this.Items = App.Context.Help;  //this will load the items
        }

        private void ReloadItems()
        {
            this.SuspendLayout();
            this.Controls.Clear();

            foreach (var item in this.Items)
            {
                var helpItemControl = new HelpListItem();
                helpItemControl.Item = item;
                helpItemControl.Location = System.Drawing.Point.Empty;
                helpItemControl.Dock = DockStyle.Top;
                helpItemControl.Selected += this.ItemSelected;
                helpItemControl.Activated += this.ItemActivated;

                this.Controls.Add(helpItemControl);
                // Moving each new child to index 0 leaves the first item at the highest index, and
                // top docking then shows the items in list order from the top.
                this.Controls.SetChildIndex(helpItemControl, 0);
            }

            this.ResumeLayout();
            this.Invalidate();
        }

        #region overrides

        protected override void OnGotFocus(System.EventArgs e)
        {
            if (this._selectedIndex >= 0 && this._selectedIndex < this.Controls.Count)
            {
                // The selection is a position in Items, and Controls holds the items in reverse.
                var control = this.Controls[this.Controls.Count - this._selectedIndex - 1];
                control.Focus();
            }

            base.OnGotFocus(e);
        }

        #endregion

        #region event handlers

        private void ItemSelected(object sender, System.EventArgs e)
        {
            // With three items, the first item sits at index 2, so its position is 3 - 2 - 1 = 0.
            var item = sender as HelpListItem;
			this.SelectedIndex = this.Controls.Count - this.Controls.IndexOf(item) - 1;    //reverse the selected index to match docking
        }

        private void ItemActivated(object sender, System.EventArgs e)
        {
            var item = sender as HelpListItem;
            var args = new HelpListEventArgs(item.Item);
            this.OnHelpListItemActivated(args);
        }

        #endregion

        #region event handling

        private void OnHelpListItemActivated(HelpListEventArgs e)
        {
            // The event is raised only when there are subscribers, with this panel as the sender.
            if (this.HelpListItemActivated != null)
            {
                this.HelpListItemActivated(this, e);
            }
        }

        #endregion

    }
}
