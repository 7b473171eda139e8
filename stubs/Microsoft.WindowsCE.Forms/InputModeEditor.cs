// Stand-in for the Windows CE device library Microsoft.WindowsCE.Forms, so the client runs under Mono.
namespace Microsoft.WindowsCE.Forms
{
    using System.Windows.Forms;

    /// <summary>
    /// Sets the key entry mode of a text box.
    /// </summary>
    public static class InputModeEditor
    {
        /// <summary>
        /// Does nothing, as on the PocketPC device: input modes apply to Smartphone keypads only.
        /// </summary>
        public static void SetInputMode(Control control, InputMode mode)
        {
        }
    }
}
