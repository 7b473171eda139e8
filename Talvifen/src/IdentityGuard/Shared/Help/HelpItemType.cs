namespace Talvifen.IdentityGuard.Shared.Help
{
    /// <summary>
    /// This is the type of help item either being a category or topic
    /// </summary>
    public enum HelpItemType
    {
        /// <summary>
        /// Topic is 0 and Category 1; reordering changes these values.
        /// </summary>
        Topic,
        Category
    }
}
