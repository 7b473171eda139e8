// Stand-in for the Windows CE device library Microsoft.WindowsCE.Forms, so the client runs under Mono.
namespace Microsoft.WindowsCE.Forms
{
    using System;

    /// <summary>
    /// One soft keyboard the input panel can show.
    /// </summary>
    public class InputMethod
    {
        internal InputMethod(Guid clsid)
        {
            Clsid = clsid;
        }

        public Guid Clsid { get; private set; }
    }
}
