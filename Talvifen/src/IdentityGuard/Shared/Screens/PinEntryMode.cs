namespace Talvifen.IdentityGuard.Shared.Screens
{
    /// <summary>
    /// This enumeration defines the mode of operation the PinEntry form is operating.
    /// </summary>
    public enum PinEntryMode
    {
        /// <summary>
        /// Create is pinned to 0; Change, Validate and ValidateBeforeChange follow as 1 to 3.
        /// </summary>
        Create = 0,
        Change,
        Validate,
        ValidateBeforeChange
    }
}
