// Stand-in for the Windows CE device library Microsoft.WindowsCE.Forms, so the client runs under Mono.
namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// How keys are entered into a text box.
    /// </summary>
    public enum InputMode
    {
        AlphaCurrent,
        Normal,
        Numeric
    }
}
