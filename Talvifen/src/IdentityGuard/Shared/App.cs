namespace Talvifen.IdentityGuard.Shared
{
    using Talvifen.IdentityGuard.Shared.Configuration;

    /// <summary>
    /// This is how we get to all the goodies
    /// </summary>
    public class App
    {
        /// <summary>
        /// Static and settable; null until startup assigns it.
        /// </summary>
        public static MobileContext Context { get; set; }
    }
}
