namespace Talvifen.IdentityGuard.Shared.Screens.Events
{
    using System;

    using Talvifen.IdentityGuard.Shared.Model;

    /// <summary>
    /// This class handles Identity event arguments
    /// </summary>
    public class IdentityEventArgs : EventArgs
    {
        public Identity Identity { get; set; }
        /// <summary>
        /// The identity is stored as given; null is not rejected.
        /// </summary>
        public IdentityEventArgs(Identity identity)
        {
            Identity = identity;
        }
    }
}
