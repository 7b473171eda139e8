namespace Talvifen.IdentityGuard.Shared.Model
{
    using System;
    using System.Linq.Expressions;

    using Talvifen.IdentityGuard.Shared.Extensions;
    using Talvifen.IdentityGuard.Shared.Utils;

    using Talvifen.SoftToken;

    /// <summary>
    /// This class represents an OTP identity or identities.  It holds informtion such as OTP secrets, seeds, colour, and identity 
    /// logo location.
    /// </summary>
    [Serializable]
    public class Identity
    {
        /// <summary>
        /// Names longer than this are cut and get "..." appended. A 20 character name becomes 15
        /// characters plus "...", 18 in all.
        /// </summary>
        public const int TRUNCATE_LENGTH = 15;

        /// <summary>
        /// URL this identity originates from
        /// </summary>
        public string StsUrl { get; set; }

        /// <summary>
        /// Colour used for the identity.  This is stored in HTML form '#FFFFFF'.
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// File relative path to the that states the logo location for the identity.
        /// </summary>
        public string Logo { get; set; }

        /// <summary>
        /// Identity Identifer.  This number is used when stored in secure storage.
        /// </summary>
        public int Identifier { get; set; }

        /// <summary>
        /// Number of OTP digits the identity will display
        /// </summary>
        public int OtpDigits { get; set; }

        /// <summary>
        /// The last time and date that the token passcode was refreshed.
        /// </summary>
        public long OtpLastGenerated { get; set; }

        /// <summary>
        /// OTP secret 
        /// </summary>
        public byte[] OtpSecret { get; set; }

        /// <summary>
        /// Registration code to be used when re-activating this identity.
        /// </summary>
        public string RegistrationCode { get; set; }

        /// <summary>
        /// Denotes if the identity requires a pin push.
        /// </summary>
        public bool RequirePin { get; set; }

        /// <summary>
        /// Name of the identity on the header of its page
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Relative position in the identity grid
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// Services that the identity will be reaching.  Can be IP or named Url.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Serial number of this identity at the server
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Generate a new identifier by using the random number generator.
        /// </summary>
        /// <returns></returns>
        public static int GenerateIdentifier()
        {
            // The result also prefixes cached logo file names, as in identifier_0.png.
            var generator = new RandomGenerator();
            return generator.nextInt(100000000);
        }

        /// <summary>
        /// Double duty as truncated name for the title label
        /// </summary>
        public string TitleLabel
        {
            get
            {
                // Name must be set; a null Name throws here.
                var label = Name;
                if (label.Length > TRUNCATE_LENGTH)
                {
                    label = label.Substring(0, TRUNCATE_LENGTH) + "...";
                }
                return label;
            }
        }

        /// <summary>
        /// Set up the identity so that a new serial number and seed will be generated for it
        /// </summary>
        public void ClearOnReactivate()
        {
            // Only the OTP material and server registration are cleared. Name, Color, Logo,
            // StsUrl, Address, Position and Identifier are kept. Afterwards IsPopulated returns
            // false.
            OtpDigits = 0;
            OtpLastGenerated = 0;
            OtpSecret = null;
            RequirePin = false;
            SerialNumber = string.Empty;
            RegistrationCode = string.Empty;
        }

        /// <summary>
        /// Return if the identity is populated and should be considered an Identity. Used for deserialization.
        /// </summary>
        /// <returns>If the Identity object is considered populated</returns>
        public bool IsPopulated()
        {
            // Both are required. An empty serial number counts as missing, just like null.
            return (!string.IsNullOrEmpty(SerialNumber) && OtpSecret != null);
        }
    }
}
