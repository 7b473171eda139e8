namespace Talvifen.IdentityGuard.Shared.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The user's saved state: the identities, the default identity and the PIN lock.
    /// </summary>
    public class UserState
    {
        /// <summary>
        /// Seconds of inactivity before the lock when no timeout has been set.
        /// </summary>
        private const int DEFAULT_TIMEOUT_SECONDS = 180;

        public UserState()
        {
            Identities = new List<Identity>();
            DefaultIdentityIdentifier = -1;
        }

        public List<Identity> Identities { get; set; }

        /// <summary>
        /// Identifier of the default identity, or -1 for none.
        /// </summary>
        public int DefaultIdentityIdentifier { get; set; }

        /// <summary>
        /// The identity whose identifier is DefaultIdentityIdentifier, or null.
        /// </summary>
        public Identity DefaultIdentity
        {
            get { return Identities.Find(identity => identity.Identifier == DefaultIdentityIdentifier); }
        }

        /// <summary>
        /// The PIN as a number, or 0 when no PIN is set.
        /// </summary>
        public int PIN { get; set; }

        /// <summary>
        /// Wrong PIN entries since the last correct one.
        /// </summary>
        public int PINAttempts { get; set; }

        public bool IsLocked { get; set; }

        public bool IsLockedOut { get; set; }

        /// <summary>
        /// Seconds of inactivity before the lock; 0 for the default.
        /// </summary>
        public int TimeoutSeconds { get; set; }

        public int GetTimeoutMilliseconds()
        {
            return 1000 * (TimeoutSeconds > 0 ? TimeoutSeconds : DEFAULT_TIMEOUT_SECONDS);
        }

        /// <summary>
        /// Whether an identity other than <paramref name="except"/> has this name, ignoring case.
        /// </summary>
        public bool IsIdentityNameTaken(string name, Identity except)
        {
            return Identities.Exists(identity => identity != except
                && string.Equals(identity.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
