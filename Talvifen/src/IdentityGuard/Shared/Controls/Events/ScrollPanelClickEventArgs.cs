/*
 * Event data for a ScrollPanel click: the panel, the clicked control and a selection flag, all
 * settable.
 */
using System;
using System.Windows.Forms;

namespace Talvifen.IdentityGuard.Shared.Controls.Events
{
    public class ScrollPanelClickEventArgs : EventArgs
    {
        public ScrollPanel Source { get; set; }
        public Control Control { get; set; }
        public bool IsSelected { get; set; }
    }
}
