using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Talvifen.IdentityGuard.Client.Properties
{
  [DebuggerNonUserCode]
  internal class Resources
  {
    private static ResourceManager resourceMan;
    private static CultureInfo resourceCulture;

    internal Resources()
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager
    {
      get
      {
        if (object.ReferenceEquals((object) Talvifen.IdentityGuard.Client.Properties.Resources.resourceMan, (object) null))
          Talvifen.IdentityGuard.Client.Properties.Resources.resourceMan = new ResourceManager("Talvifen.IdentityGuard.Client.Properties.Resources", typeof (Talvifen.IdentityGuard.Client.Properties.Resources).Assembly);
        return Talvifen.IdentityGuard.Client.Properties.Resources.resourceMan;
      }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture
    {
      get
      {
        return Talvifen.IdentityGuard.Client.Properties.Resources.resourceCulture;
      }
      set
      {
        Talvifen.IdentityGuard.Client.Properties.Resources.resourceCulture = value;
      }
    }
  }
}
