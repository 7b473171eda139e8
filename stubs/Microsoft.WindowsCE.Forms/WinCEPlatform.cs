// Stand-in for the Windows CE device library Microsoft.WindowsCE.Forms, so the client runs under Mono.
namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// The kind of Windows Mobile device.
    /// </summary>
    public enum WinCEPlatform
    {
        PocketPC = 1,
        Smartphone = 2
    }
}
