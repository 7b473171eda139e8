namespace Talvifen.IdentityGuard.Shared.Controls
{
    /// <summary>
    /// This interface defines pre-paint methods than can help draw stubborn MAUI controls
    /// </summary>
    public interface IPrePaint
    {
        /// <summary>
        /// Runs ahead of painting; it takes no arguments and returns nothing.
        /// </summary>
        void PrePaint();
    }
}
