using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Configuration;
using Talvifen.IdentityGuard.Shared.Controllers;
using Talvifen.IdentityGuard.Shared.Extensions;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Security;
using Talvifen.IdentityGuard.Shared.Utils;
using Talvifen.Locale;
using Xunit;

namespace Talvifen.IdentityGuard.Shared.Tests
{
    /// <summary>
    /// Runs stubs/identity-provider/serve.sh twice on free ports: once with its CA trusted, once
    /// with an untrusted self-signed certificate. XDG_CONFIG_HOME points at a temporary folder, so
    /// cert-sync (a child process) and Mono's trust store lookup here both use that folder, and so
    /// does the Bootstrapper's data path.
    /// </summary>
    public sealed class IdentityProviderFixture : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form keeps separate runs from sharing a folder.
        /// </summary>
        readonly string _root = Path.Combine(Path.GetTempPath(), "idp-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved so Dispose can restore it; if it was unset this is null, and restoring it clears
        /// the variable again.
        /// </summary>
        readonly string _oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly Process _trusted, _untrusted;

        public int TrustedPort { get; }
        public int UntrustedPort { get; }

        public IdentityProviderFixture()
        {
            // Set before any server starts, since a child process takes a copy of the environment
            // at launch.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
            Environment.SetEnvironmentVariable("IDP_CERT_DIR", Path.Combine(_root, "certs"));
            TrustedPort = FreePort();
            _trusted = Start(TrustedPort, "");
            UntrustedPort = FreePort();
            // The leading space separates the option from the port in the single argument string.
            _untrusted = Start(UntrustedPort, " --untrusted");
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the listener is then closed so
            // serve.sh can bind that number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Returns once the server has printed its address, which it does after binding the port.
        /// </summary>
        static Process Start(int port, string options)
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs from the test output folder to the first ancestor that holds the stub, which
            // becomes the script's working folder.
            while (!File.Exists(Path.Combine(dir.FullName, "stubs/identity-provider/serve.sh")))
                dir = dir.Parent;
            var process = Process.Start(new ProcessStartInfo("bash", "stubs/identity-provider/serve.sh " + port + options)
            {
                WorkingDirectory = dir.FullName,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            var errors = new StringBuilder();
            process.ErrorDataReceived += (s, e) => errors.AppendLine(e.Data);
            // Standard error is drained asynchronously so the script cannot block on a full pipe
            // while this thread waits on standard output.
            process.BeginErrorReadLine();
            // A null line means standard output closed before any address was printed, so the
            // script has ended; waiting for exit lets the error handler finish filling the
            // message.
            if (process.StandardOutput.ReadLine() == null)
            {
                process.WaitForExit();
                throw new InvalidOperationException("serve.sh " + port + options + " did not start: " + errors);
            }
            return process;
        }

        public void Dispose()
        {
            foreach (var process in new[] { _trusted, _untrusted })
            {
                // Both servers are stopped before their folder is removed.
                process.Kill();
                process.WaitForExit();
            }
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfigHome);
            // Setting null removes the variable from this process.
            Environment.SetEnvironmentVariable("IDP_CERT_DIR", null);
            Directory.Delete(_root, true);
        }
    }

    /// <summary>
    /// The identity provider fetch of AddIdentity.FetchIdentityConfig, made through the same
    /// calls but without its dialogs, against the stand-in server.
    /// </summary>
    public class IdentityProviderTests : IClassFixture<IdentityProviderFixture>
    {
        readonly IdentityProviderFixture _server;
        readonly IdentityController _controller = new IdentityController();

        public IdentityProviderTests(IdentityProviderFixture server)
        {
            _server = server;
            // xUnit makes a new instance for each test, so this runs before every test, with the
            // fixture's environment already in place.
            Bootstrapper.Run(null);
        }

        Uri AddressFor(string typed)
        {
            // CleanAddress reads its input from a TextBox, so the typed text is wrapped in a
            // temporary one that is disposed after use.
            using (var textBox = new TextBox { Text = typed })
                return _controller.CleanAddress(textBox);
        }

        [Fact]
        public void ConfigIsReadIntoNameColourAndLogo()
        {
            var uri = AddressFor("localhost:" + _server.TrustedPort);
            // A bare host and port gains the https scheme and the /config.json path.
            Assert.Equal("https://localhost:" + _server.TrustedPort + "/config.json", uri.ToString());

            var config = new ConfigFile(new WebUtils().Get(uri, TimeSpan.FromSeconds(10)));
            var identity = new Identity { Identifier = Identity.GenerateIdentifier() };
            // The logo is downloaded and kept in the data folder under a name built from the new
            // identifier.
            identity.Logo = _controller.DownloadAndCacheImage(identity, config.LogoUrl);

            Assert.Equal("Stand-in Provider", config.Label);
            Assert.Equal("#0066cc", config.Color);
            Assert.Equal("https://localhost:" + _server.TrustedPort + "/logo-small.png", config.LogoUrl);
            Assert.Equal(identity.Identifier + "_0.png", identity.Logo);
            // The cached file must open as a real 112 by 32 image, not just exist as a name.
            using (var logo = new Bitmap(Path.Combine(App.Context.DataPath, identity.Logo)))
                Assert.Equal(new Size(112, 32), logo.Size);
            Assert.NotNull(App.Context.ImageFactory.GetIdentityLogoImage(identity));
        }

        [Fact]
        public void UntrustedCertificateReachesHandleHostErrorAsHostnameValidationFailed()
        {
            var uri = AddressFor("https://localhost:" + _server.UntrustedPort + "/");

            // The self-signed certificate makes the framework reject the connection, which
            // surfaces as a WebException with TrustFailure.
            var ex = Assert.Throws<WebException>(() => new WebUtils().Get(uri, TimeSpan.FromSeconds(10)));

            Assert.Equal(WebExceptionStatus.TrustFailure, ex.Status);
            // HandleHostError must turn that failure into the hostname message, formatted with
            // host and port but no scheme.
            Assert.Equal(Resources.HostnameValidationFailed.FormatWith("localhost:" + _server.UntrustedPort),
                         _controller.HandleHostError(uri, ex));
        }

        [Fact]
        public void CertificatePolicyAcceptsTheHostsOwnNameButNotALongerHostThatBeginsWithIt()
        {
            var dir = Environment.GetEnvironmentVariable("IDP_CERT_DIR");
            var longer = Path.Combine(dir, "longer-host.crt");
            // Creates a one-day self-signed certificate for localhost.example, a name that begins
            // with localhost, beside the stub's own certificates.
            var openssl = Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=localhost.example -keyout " +
                Path.Combine(dir, "longer-host.key") + " -out " + longer) { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is read to the end before waiting, so openssl cannot stall on a full
            // pipe.
            openssl.StandardError.ReadToEnd();
            openssl.WaitForExit();
            var policy = new TalvifenCertificatePolicy();
            var request = WebRequest.Create("https://localhost:" + _server.TrustedPort + "/config.json");

            // The final 0 reports no problem from the framework, so the policy's own name check
            // decides; the stub's server.crt is accepted for localhost.
            Assert.True(policy.CheckValidationResult(null, new X509Certificate(Path.Combine(dir, "server.crt")), request, 0));
            // A certificate name that only begins with the host must not count as a match.
            Assert.False(policy.CheckValidationResult(null, new X509Certificate(longer), request, 0));
        }
    }
}
