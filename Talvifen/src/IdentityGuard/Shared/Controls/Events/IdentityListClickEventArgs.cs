/*
 * Carries the identity, its list position and its selected and default flags when an identity list
 * item is clicked.
 */
using System;
using Talvifen.IdentityGuard.Shared.Model;

namespace Talvifen.IdentityGuard.Shared.Controls.Events
{
    public class IdentityListClickEventArgs : EventArgs
    {
        public Identity Identity { get; set; }
        public int Index { get; set; }
        public bool IsSelected { get; set; }
        public bool IsDefault { get; set; }
    }
}
