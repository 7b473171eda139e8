using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Talvifen.IdentityGuard.Shared.Security
{
    /// <summary>
    /// Accepts a certificate only if the platform reports no problem, the current time falls within
    /// its validity period, and one part of its subject is exactly CN= followed by the request
    /// host.
    /// </summary>
    public sealed class TalvifenCertificatePolicy : ICertificatePolicy
    {
        public bool CheckValidationResult(ServicePoint servicePoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            try
            {
                // Any nonzero problem code rejects the certificate at once, before it is parsed.
                if (certificateProblem != 0)
                {
                    return false;
                }

                byte[] certificateData = certificate.GetRawCertData();
                X509Certificate x509Cert = new X509Certificate(certificateData);

                CultureInfo culture = CultureInfo.CurrentCulture;

                if (DateTime.Now > DateTime.Parse(x509Cert.GetExpirationDateString(), culture))
                {
                    return false;
                }

                if (DateTime.Now < DateTime.Parse(x509Cert.GetEffectiveDateString(), culture))
                {
                    return false;
                }

                string certificateName = x509Cert.GetName();
                string serverName = request.RequestUri.Host;

                // Compared part by part, so a name that only begins with the host does not match.
                bool foundCn = Array.Exists(certificateName.Split(','), part => part.Trim() == "CN=" + serverName);

                return foundCn;

            }
            catch (ArgumentException)
            {
                // Argument and cryptographic errors while reading the certificate reject it
                // instead of reaching the caller.
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
