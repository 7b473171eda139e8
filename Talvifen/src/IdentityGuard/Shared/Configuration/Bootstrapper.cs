namespace Talvifen.IdentityGuard.Shared.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Reflection;

    using Talvifen.IdentityGuard.Shared.Model;
    using Talvifen.IdentityGuard.Shared.Screens.Base;
    using Talvifen.IdentityGuard.Shared.Security;

    /// <summary>
    /// Prepares App.Context at start-up: its paths, the help and the saved state.
    /// </summary>
    public static class Bootstrapper
    {
        /// <summary>
        /// The assembly that holds the resources; the splash screen sets it on first paint.
        /// </summary>
        public static Assembly Assembly { get; set; } = typeof(Bootstrapper).Assembly;

        public static void Run(SplashForm splash)
        {
            ServicePointManager.CertificatePolicy = new TalvifenCertificatePolicy();

            var dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Talvifen");
            Directory.CreateDirectory(dataPath);
            App.Context = new MobileContext(Assembly)
                          {
                              DataPath = dataPath,
                              StateFilePath = Path.Combine(dataPath, "IdentityGuard.dat")
                          };
            App.Context.LoadHelp();
            App.Context.State = App.Context.LoadState();
            if (App.Context.State == null)
            {
                InitializeStateFile();
            }
        }

        /// <summary>
        /// Replaces the state with an empty one, no identities and no default, and saves it.
        /// </summary>
        public static void InitializeStateFile()
        {
            App.Context.State = new UserState { Identities = new List<Identity>(), DefaultIdentityIdentifier = -1 };
            App.Context.SaveState();
        }
    }
}
