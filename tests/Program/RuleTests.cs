/*
 * Unit tests of the rules under the screens, run without starting the program. They cover how the
 * default identity is found, name clashes, the timeout default, JSON round trips and parse
 * failures, reading a provider config, colour shading, PIN validity and protected storage of
 * state.
 */
using System;
using System.Drawing;
using System.Text;
using Talvifen.IdentityGuard.Shared.Extensions;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Security;
using Talvifen.IdentityGuard.Shared.Serialization;
using Talvifen.IdentityGuard.Shared.Utils;
using Xunit;

namespace Talvifen.IdentityGuard.ProgramTests
{
    /// <summary>The rules that the program's screens rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Two identities, 7 for Bank and 9 for Work, with the given default identifier.
        /// </summary>
        static UserState TwoIdentities(int defaultIdentifier) =>
            RunningProgram.SavedState(defaultIdentifier, new Identity { Name = "Bank", Identifier = 7 }, new Identity { Name = "Work", Identifier = 9 });

        [Fact]
        public void DefaultIdentityIsTheOneWithTheDefaultIdentifierAndNoneForMinusOne()
        {
            // -1 matches no identity, so there is no default.
            Assert.Null(TwoIdentities(-1).DefaultIdentity);
            var state = TwoIdentities(9);
            Assert.Same(state.Identities[1], state.DefaultIdentity);
        }

        [Fact]
        public void IdentityNameIsTakenIgnoringCaseButNotByTheIdentityBeingRenamed()
        {
            var state = TwoIdentities(-1);
            // Names clash regardless of case.
            Assert.True(state.IsIdentityNameTaken("WORK", null));
            // The identity being renamed does not clash with its own name.
            Assert.False(state.IsIdentityNameTaken("work", state.Identities[1]));
            Assert.False(state.IsIdentityNameTaken("Home", null));
        }

        [Fact]
        public void TimeoutIsTheChosenSecondsOrThreeMinutesWhenNoneIsChosen()
        {
            // With TimeoutSeconds unset the timeout is three minutes, 180000 ms.
            Assert.Equal(180000, new UserState().GetTimeoutMilliseconds());
            Assert.Equal(60000, new UserState { TimeoutSeconds = 60 }.GetTimeoutMilliseconds());
        }

        [Fact]
        public void UserStateSurvivesSerializationWithItsSecretBytesAndEscapedText()
        {
            var state = TwoIdentities(9);
            // Quotes, a non-ASCII letter, a backslash and a newline exercise escaping in both
            // directions.
            state.Identities[0].Name = "Bank \"Ä\"\\\n";
            // 0 and 255 are the ends of the byte range.
            state.Identities[0].OtpSecret = new byte[] { 0, 1, 254, 255 };
            // This value is larger than the largest int, so it must survive as a long.
            state.Identities[0].OtpLastGenerated = 20000000000L;
            state.IsLocked = true;

            var read = JsonParser.Deserialize<UserState>(JsonParser.Serialize(state));

            Assert.Equal(new[] { "Bank \"Ä\"\\\n", "Work" }, read.Identities.ConvertAll(identity => identity.Name));
            Assert.Equal(new byte[] { 0, 1, 254, 255 }, read.Identities[0].OtpSecret);
            Assert.Equal(20000000000L, read.Identities[0].OtpLastGenerated);
            // The default is resolved again after reading, to the same object that sits in the
            // list.
            Assert.Same(read.Identities[1], read.DefaultIdentity);
            Assert.True(read.IsLocked);
        }

        [Theory]
        [InlineData("")]
        [InlineData("not json")]
        [InlineData("{\"name\": \"unterminated}")]
        [InlineData("{\"a\": 1} trailing")]
        public void FromJsonOfTextThatDoesNotParseGivesNull(string text)
        {
            // Empty input, plain text, an unterminated string and text trailing a valid object all
            // give null instead of a value.
            Assert.Null(JsonParser.FromJson(text));
        }

        [Fact]
        public void ConfigWithoutALogoAtTheScreensSizeOrSmallerGivesNoLogoUrlAndKeepsTheRest()
        {
            var config = new ConfigFile("{\"color\": \"#0066cc\", \"label\": {\"default\": \"Provider\"}, " +
                                        "\"logo\": {\"default\": {\"medium\": \"https://localhost/logo-medium.png\"}}}");

            Assert.Equal("Provider", config.Label);
            Assert.Equal("#0066cc", config.Color);
            // Only a medium logo is offered, so no URL is chosen, while the label and colour are
            // still read.
            Assert.Null(config.LogoUrl);
        }

        [Fact]
        public void ShadingAColourWithRedLargestAndMoreBlueThanGreenKeepsItsHue()
        {
            // With 0f as the second argument red stays 255 and green 0, while blue drops from 128
            // to 127 and stays above green.
            Assert.Equal(Color.FromArgb(255, 0, 127).ToArgb(), UIUtils.GetDarkerColor(Color.FromArgb(255, 0, 128), 0f).ToArgb());
        }

        [Theory]
        [InlineData("2580", true)]
        [InlineData("1235", true)]
        [InlineData("0000", false)]
        [InlineData("1234", false)]
        [InlineData("4321", false)]
        [InlineData("0123", false)]
        [InlineData("258", false)]
        [InlineData("25801", false)]
        [InlineData("25a0", false)]
        public void PinIsValidOnlyAsFourDigitsThatAreNeitherAllTheSameNorAStraightRun(string pin, bool valid)
        {
            // Valid means four digits that are neither all alike nor a run up or down; 258, 25801
            // and 25a0 fail on length or a non-digit.
            Assert.Equal(valid, pin.IsValidPin());
        }

        [Fact]
        public void SecureStorageRefusesDataProtectedWithOtherEntropyOrNotProtectedAtAll()
        {
            var data = Encoding.UTF8.GetBytes("{\"Identities\":[]}");
            // Data protected with the bytes 1, 2, 3 reads back with those same bytes.
            var protectedData = SecureStorage.Encrypt(data, new byte[] { 1, 2, 3 });
            Assert.Equal(data, SecureStorage.Decrypt(protectedData, new byte[] { 1, 2, 3 }));

            // Different entropy, no entropy, or data that was never protected all make decryption
            // throw.
            Assert.ThrowsAny<Exception>(() => SecureStorage.Decrypt(protectedData, new byte[] { 1, 2, 4 }));
            Assert.ThrowsAny<Exception>(() => SecureStorage.Decrypt(protectedData));
            Assert.ThrowsAny<Exception>(() => SecureStorage.Decrypt(data));
        }
    }
}
