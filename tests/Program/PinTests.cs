/*
 * Tests PIN creation, wrong attempts, lockout, unlocking with an OCRA response, and turning the
 * PIN lock off, all driven through RunningProgram with typed keys. Each test checks the screen and
 * PIN mode reached, the messages raised and the state saved.
 */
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
                // An activation code that requires a PIN opens PIN creation before any
                // registration code.
                program.Activate("Bank", RunningProgram.CodeWithPin);

                var pinEntry = program.Screen<PinEntry>();
                Assert.True(pinEntry.Visible);
                Assert.Equal(PinEntryMode.Create, pinEntry.Mode);
                // 1234 is a straight run, so it is refused with the insecure PIN message and
                // creation starts over.
                program.Type("1234");
                Assert.Equal(new[] { Resources.InsecurePIN }, program.Messages);
                // An acceptable PIN moves on to the confirm prompt.
                program.Type("2580");
                Assert.Equal(Resources.ConfirmPIN, pinEntry.Message);
                program.Type("2580");

                // The confirmed PIN is kept as the number 2580.
                Assert.Equal(2580, program.State.PIN);
                Assert.True(program.Screen<RegistrationCode>().Visible);
                // The only message raised was the earlier insecure warning.
                Assert.Single(program.Messages);
            }
        }

        [Fact]
        public void EachWrongPinIsCountedAndTheFifthLocksTheProgramOut()
        {
            // LockedState(false) opens on PIN entry in Validate mode, not yet locked out.
            using (var program = new RunningProgram(RunningProgram.LockedState(false)))
            {
                var pinEntry = program.Screen<PinEntry>();
                Assert.Equal(PinEntryMode.Validate, pinEntry.Mode);
                for (var attempt = 1; attempt <= 5; attempt++)
                {
                    program.Type("1111");
                    // Each wrong attempt raises the count message, numbered 1 to 5 out of 5.
                    Assert.Equal(Resources.IncorrectPIN.FormatWith(attempt, 5), program.Messages[attempt - 1]);
                    // The lockout screen appears on the fifth attempt and not before.
                    Assert.Equal(attempt == 5, program.Screen<LockedOut>().Visible);
                }
                var saved = App.Context.LoadState();
                // Both the lockout and the count of five are saved.
                Assert.True(saved.IsLockedOut && saved.PINAttempts == 5);
            }
        }

        /// <summary>
        /// Opens Unlock from Locked Out and types the answer that the identity's provider gives to
        /// the challenge that the user reads out: the OCRA response of the identity's secret.
        /// </summary>
        static void Unlock(RunningProgram program)
        {
            Assert.True(program.Screen<LockedOut>().Visible);
            program.Left.PerformClick();
            var unlockApp = program.Screen<UnlockApp>();
            Assert.True(unlockApp.Visible);
            // The challenge is the nine-digit run in the label's text.
            var challenge = Regex.Match(program.Find(unlockApp, "lblPinChallenge").Text, "[0-9]{9}").Value;
            // The response is computed from the identity's secret with the challenge as the
            // question bytes, passing null for the other OCRA inputs.
            program.Type(OneTimePasswordAlgorithm.generateOCRA(OcraSuite.ocraSuiteFromSpec("OCRA-1:HOTP-SHA256-8:QN08"),
                program.State.Identities[0].OtpSecret, null, Encoding.UTF8.GetBytes(challenge), null, null, null));
            // The left key submits the response.
            program.Left.PerformClick();
        }

        [Fact]
        public void OcraResponseToTheChallengeUnlocksTheProgramAndAsksForANewPin()
        {
            using (var program = new RunningProgram(RunningProgram.LockedState(true)))
            {
                Unlock(program);

                Assert.Equal(new[] { Resources.UnlockSuccessMessage }, program.Messages);
                var saved = App.Context.LoadState();
                // A successful unlock clears the lockout, the attempt count and the old PIN.
                Assert.False(saved.IsLockedOut || saved.PINAttempts != 0 || saved.PIN != 0);
                Assert.True(program.Screen<PinEntry>().Visible && program.Screen<PinEntry>().Mode == PinEntryMode.Create);
                program.Type("1470");
                program.Type("1470");
                Assert.Equal(1470, App.Context.LoadState().PIN);
                Assert.True(program.Screen<Otp>().Visible);
            }
        }

        [Fact]
        public void NewPinAfterALockoutOnTheIdlePinEntryShowsTheOtpAndNotTheOldChallenge()
        {
            using (var program = new RunningProgram(RunningProgram.LockedState(false)))
            {
                // 2580 is accepted here as the saved PIN.
                program.Type("2580");
                Assert.True(program.Screen<Otp>().Visible);
                // What the idle timer does once the session's time is up.
                program.Form.ShowTimeoutPinEntry();
                for (var attempt = 1; attempt <= 5; attempt++)
                {
                    program.Type("1111");
                }
                // The five wrong PINs left the program on Locked Out, which Unlock expects.
                Unlock(program);
                program.Type("1470");
                program.Type("1470");

                // After the new PIN the program must return to the OTP, not to the unlock
                // challenge.
                Assert.True(program.Screen<Otp>().Visible);
            }
        }

        [Fact]
        public void TurningThePinLockOffTakesTheCurrentPinAndOneSave()
        {
            var saved = RunningProgram.SavedState(7, RunningProgram.ActivatedIdentity("Bank", 7));
            saved.PIN = 2580;
            saved.IsLocked = true;
            // A locked state with PIN 2580 makes the program start on PIN entry.
            using (var program = new RunningProgram(saved))
            {
                program.Type("2580");
                program.Choose(program.Right, Resources.Settings);
                program.Find(program.Screen<Settings>(), "cbPinLock").Focus();
                // Space toggles the focused checkbox, and turning the lock off first asks for the
                // current PIN.
                program.Type(" ");
                Assert.Equal(PinEntryMode.ValidateBeforeChange, program.Screen<PinEntry>().Mode);
                program.Type("2580");
                // The correct PIN returns to Settings, where the left key then saves.
                Assert.True(program.Screen<Settings>().Visible);
                program.Left.PerformClick();

                Assert.True(program.Screen<Otp>().Visible);
                var reloaded = App.Context.LoadState();
                // The saved state is unlocked and its PIN cleared to 0.
                Assert.False(reloaded.IsLocked || reloaded.PIN != 0);
            }
        }
    }
}
