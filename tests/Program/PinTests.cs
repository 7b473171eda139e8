using System.Text;
using System.Text.RegularExpressions;
using Talvifen.IdentityGuard.Shared;
using Talvifen.IdentityGuard.Shared.Extensions;
using Talvifen.IdentityGuard.Shared.Screens;
using Talvifen.Locale;
using Talvifen.SoftToken;
using Xunit;

namespace Talvifen.IdentityGuard.ProgramTests
{
    public class PinTests
    {
        [Fact]
        public void IdentityRequiringPinHasASecurePinCreatedAndConfirmedBeforeItsRegistrationCode()
        {
            using (var program = new RunningProgram())
            {
                program.Activate("Bank", RunningProgram.CodeWithPin);

                var pinEntry = program.Screen<PinEntry>();
                Assert.True(pinEntry.Visible);
                Assert.Equal(PinEntryMode.Create, pinEntry.Mode);
                var pin = program.Find(pinEntry, "txtPin");
                pin.Text = "1234";
                Assert.Equal(new[] { Resources.InsecurePIN }, program.Messages);
                pin.Text = "2580";
                Assert.Equal(Resources.ConfirmPIN, pinEntry.Message);
                pin.Text = "2580";

                Assert.Equal(2580, program.State.PIN);
                Assert.True(program.Screen<RegistrationCode>().Visible);
                Assert.Single(program.Messages);
            }
        }

        [Fact]
        public void EachWrongPinIsCountedAndTheFifthLocksTheProgramOut()
        {
            using (var program = new RunningProgram(RunningProgram.LockedState(false)))
            {
                var pinEntry = program.Screen<PinEntry>();
                Assert.Equal(PinEntryMode.Validate, pinEntry.Mode);
                for (var attempt = 1; attempt <= 5; attempt++)
                {
                    program.Find(pinEntry, "txtPin").Text = "1111";
                    Assert.Equal(Resources.IncorrectPIN.FormatWith(attempt, 5), program.Messages[attempt - 1]);
                    Assert.Equal(attempt == 5, program.Screen<LockedOut>().Visible);
                }
                var saved = App.Context.LoadState();
                Assert.True(saved.IsLockedOut && saved.PINAttempts == 5);
            }
        }

        [Fact]
        public void OcraResponseToTheChallengeUnlocksTheProgramAndAsksForANewPin()
        {
            using (var program = new RunningProgram(RunningProgram.LockedState(true)))
            {
                Assert.True(program.Screen<LockedOut>().Visible);
                program.Left.PerformClick();

                // The user reads the challenge to the identity's provider, which answers with the
                // OCRA response of the identity's secret.
                var unlockApp = program.Screen<UnlockApp>();
                Assert.True(unlockApp.Visible);
                var challenge = Regex.Match(program.Find(unlockApp, "lblPinChallenge").Text, "[0-9]{9}").Value;
                var response = OneTimePasswordAlgorithm.generateOCRA(OcraSuite.ocraSuiteFromSpec("OCRA-1:HOTP-SHA256-8:QN08"),
                    program.State.Identities[0].OtpSecret, null, Encoding.UTF8.GetBytes(challenge), null, null, null);
                program.Find(unlockApp, "txtPinResponse").Text = response;
                program.Left.PerformClick();

                Assert.Equal(new[] { Resources.UnlockSuccessMessage }, program.Messages);
                var saved = App.Context.LoadState();
                Assert.False(saved.IsLockedOut || saved.PINAttempts != 0 || saved.PIN != 0);
                Assert.True(program.Screen<PinEntry>().Visible && program.Screen<PinEntry>().Mode == PinEntryMode.Create);
            }
        }
    }
}
