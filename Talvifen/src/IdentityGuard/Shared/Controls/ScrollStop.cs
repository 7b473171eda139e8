using System.Windows.Forms;

namespace Talvifen.IdentityGuard.Shared.Controls
{
    /// <summary>
    /// An empty control that marks where a scrolling panel's content ends, so auto-scroll reaches
    /// down to it.
    /// </summary>
    public class ScrollStop : Control
    {
    }
}
