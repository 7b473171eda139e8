/*
 * Helpers for adding an identity from a server. CleanAddress turns typed text into the HTTPS
 * address of the server's config.json. DownloadAndCacheImage saves a downloaded logo under the app
 * data path and passes it to the shared image factory. HandleHostError turns a WebException's
 * status into a localized message or an exception. The methods share only the static lock and the
 * global App.Context, which must be set before DownloadAndCacheImage runs.
 */
namespace Talvifen.IdentityGuard.Shared.Controllers
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Windows.Forms;

    using Talvifen.IdentityGuard.Shared.Extensions;
    using Talvifen.IdentityGuard.Shared.Model;
    using Talvifen.IdentityGuard.Shared.Utils;

    using Talvifen.Locale;
    

    internal class IdentityController
    {
        /// <summary>
        /// Static, so every instance shares this lock, and logo writes and image-factory calls run
        /// one at a time across threads.
        /// </summary>
        static readonly object _sync = new object();

        internal Uri CleanAddress(TextBox textBox)
        {
            var trimChars = new[] { '/' };
            // Trims whitespace, then leading and trailing slashes; input that is empty or only
            // slashes returns null just below.
            var stsAddress = textBox.Text.Trim().TrimStart(trimChars).TrimEnd(trimChars);

            if (string.IsNullOrEmpty(stsAddress))
            {
                return null;
            }

            trimChars = new[] { '/' };

            stsAddress = stsAddress.Replace("http://", "");
            stsAddress = stsAddress.Replace("https://", "");

            stsAddress = stsAddress.TrimEnd(trimChars);

            Uri address;
            // Returns null instead of throwing when the built text is not a valid absolute URI.
            return Uri.TryCreate(string.Format("https://{0}/config.json", stsAddress), UriKind.Absolute, out address) ? address : null;
        }

        internal string DownloadAndCacheImage(Identity identity, string imageUrl)
        {
            var webUtils = new WebUtils();
            var data = webUtils.GetBytes(new Uri(imageUrl), TimeSpan.FromSeconds(10));

            string fileName = null;
            string filePath = null;

            var i = 0;
            // Tries <Identifier>_0.png, _1.png and so on until a name not yet on disk is found; if
            // 42_0.png exists, identity 42 gets 42_1.png.
            while (filePath == null || System.IO.File.Exists(filePath))
            {
                fileName = identity.Identifier + "_" + (i++) + ".png";
                filePath = System.IO.Path.Combine(App.Context.DataPath, fileName);
            }

            // Only the file write and the image-factory call are inside the lock; the name is
            // chosen before it.
            lock (_sync)
            {
                using (var f = System.IO.File.Create(filePath))
                {
                    f.Write(data, 0, data.Length);
                    f.Flush();
                }

                // Gives the image factory both the source URL and the path of the saved file.
                App.Context.ImageFactory.GetLogoImageFromFile(imageUrl, filePath);
            }

            // Returns the bare file name relative to App.Context.DataPath, not the full path.
            return fileName;
        }

        internal string HandleHostError(Uri address, WebException ex)
        {
            string errorMessage = null;

            // Connection failures, certificate or TLS failures and HTTP protocol errors each get a
            // message naming the host's authority. Read-level failures get a generic
            // configuration-file message, and Success yields null. SendFailure and Pending throw a
            // plain Exception, and any other status throws ArgumentOutOfRangeException, so callers
            // must handle both.
            switch (ex.Status)
            {
                case System.Net.WebExceptionStatus.NameResolutionFailure:
                case System.Net.WebExceptionStatus.ConnectFailure:
                case System.Net.WebExceptionStatus.PipelineFailure:
                case System.Net.WebExceptionStatus.RequestCanceled:
                case System.Net.WebExceptionStatus.ConnectionClosed:
                case System.Net.WebExceptionStatus.Timeout:
                case System.Net.WebExceptionStatus.ProxyNameResolutionFailure:
                    errorMessage = Resources.CouldNotConnectToHost.FormatWith(address.Authority);
                    break;

                case System.Net.WebExceptionStatus.TrustFailure:
                case System.Net.WebExceptionStatus.SecureChannelFailure:
                    errorMessage = Resources.HostnameValidationFailed.FormatWith(address.Authority);
                    break;

                case System.Net.WebExceptionStatus.ProtocolError:
                    errorMessage = Resources.CommunicationError.FormatWith(address.Authority);
                    break;

                case System.Net.WebExceptionStatus.ReceiveFailure:
                case System.Net.WebExceptionStatus.ServerProtocolViolation:
                case System.Net.WebExceptionStatus.KeepAliveFailure:
                    errorMessage = Resources.ErrorFetchingConfigurationFile;
                    break;

                case System.Net.WebExceptionStatus.SendFailure:
                case System.Net.WebExceptionStatus.Pending:
                    throw new Exception("Unresolvable network error encountered.");

                case System.Net.WebExceptionStatus.Success:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            return errorMessage;
        }
    }
}
