// Stand-in for the Windows CE device library Microsoft.WindowsCE.Forms, so the client runs under Mono.
namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// Rotation of the screen from its natural portrait position.
    /// </summary>
    public enum ScreenOrientation
    {
        Angle0 = 0,
        Angle90 = 1,
        Angle180 = 2,
        Angle270 = 3
    }
}
