/*
 * Runs the whole program through RunningProgram and follows activation from the first start. That
 * path covers the empty Add Identity screen, activation from a serial number and activation code,
 * the registration code that follows, the OTP shown after it, and the saved state read back on the
 * next start. Each test builds its own program, either from nothing or from a saved state, and
 * disposes of it at the end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared.Controls;
using Talvifen.IdentityGuard.Shared.Graphics;
using Talvifen.IdentityGuard.Shared.Screens;
using Talvifen.Locale;
using Talvifen.SoftToken;
using Xunit;

namespace Talvifen.IdentityGuard.ProgramTests
{
    public class ActivationTests
    {
        [Fact]
        public void FirstStartShowsTheAddIdentityScreenWithSaveDisabled()
        {
            using (var program = new RunningProgram())
            {
                Assert.True(program.Screen<AddIdentity>().Visible);
                // With nothing entered yet, the left soft key, Save, is disabled.
                Assert.False(program.Left.Enabled);
                Assert.Empty(program.State.Identities);
            }
        }

        [Fact]
        public void ActivatingFromSerialNumberAndActivationCodeShowsItsRegistrationCodeThenItsOtpAfterDone()
        {
            using (var program = new RunningProgram())
            {
                program.Activate("Bank", RunningProgram.CodeWithoutPin);

                var registrationCode = program.Screen<RegistrationCode>();
                Assert.True(registrationCode.Visible);
                var identity = Assert.Single(program.State.Identities);
                // The code proves to the provider that the token derived the secret of this serial
                // number and activation code.
                var activation = ActivationCodeDecoder.decodeActivationCode(RunningProgram.CodeWithoutPin);
                var checkCode = ActivationCodeDecoder.decodeCheckCode(registrationCode.Code);
                // The secret that validateCheckCode yields from these inputs must be the one the
                // program stored, which ties the shown code to that secret.
                Assert.Equal(identity.OtpSecret, ActivationCodeDecoder.validateCheckCode("1234567897", activation, checkCode));

                // On the registration code screen the left key acts as Done.
                program.Left.PerformClick();

                Assert.True(program.Screen<Otp>().Visible);
                Assert.Same(identity, program.State.DefaultIdentity);
                Assert.Matches("^[0-9]{6}$", program.Screen<Otp>().CurrentOtp);
                // No message box was raised along the way.
                Assert.Empty(program.Messages);
            }
        }

        [Fact]
        public void OtpShownIsTheTotpOfTheSavedSecretForTheCurrentTimeStep()
        {
            // Default identifier 7 matches the only identity's identifier, so the program opens
            // straight on its OTP.
            using (var program = new RunningProgram(RunningProgram.SavedState(7, RunningProgram.ActivatedIdentity("Bank", 7))))
            {
                var generated = program.State.DefaultIdentity.OtpLastGenerated;
                // Seconds since the Unix epoch, the same unit as OtpLastGenerated.
                var now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                // Allows up to two seconds between generating the OTP and this check.
                Assert.InRange(generated, now - 2, now);
                // Recomputes the OTP from this key with 30-second steps and 8 digits; for example,
                // a generated time of 95 gives step 3. The shown OTP must equal it, so the stored
                // secret and time step must both match.
                var expected = OneTimePasswordAlgorithm.generateTOTP(OneTimePasswordAlgorithm.HMAC_ALG_SHA256,
                    Encoding.ASCII.GetBytes("12345678901234567890123456789012"), generated / 30, 8);
                Assert.Equal(expected, program.Screen<Otp>().CurrentOtp);
            }
        }

        [Fact]
        public void FooterShowsItsCaptionOnScreenWhenTheProgramStartsOnASavedIdentity()
        {
            using (var program = new RunningProgram(RunningProgram.SavedState(7, RunningProgram.ActivatedIdentity("Bank", 7))))
            {
                // The caption is drawn in light text left of the footer's logo.
                var footer = program.Screen<Footer>();
                // The caption area is the footer minus the logo width and a 4-pixel gap, in screen
                // coordinates, clipped to the primary screen.
                var caption = Rectangle.Intersect(Screen.PrimaryScreen.Bounds,
                    footer.RectangleToScreen(new Rectangle(0, 0, footer.Width - DimensionSet.Current.TalvifenLogoWidth - 4, footer.Height)));
                // An empty area would mean the footer is off screen, leaving nothing to capture.
                Assert.False(caption.IsEmpty);
                using (var shot = new Bitmap(caption.Width, caption.Height))
                using (var graphics = System.Drawing.Graphics.FromImage(shot))
                {
                    Func<bool> shown = () =>
                    {
                        graphics.CopyFromScreen(caption.Location, Point.Empty, caption.Size);
                        // Any pixel brighter than 0.9 counts as light caption text having been
                        // drawn.
                        return Enumerable.Range(0, shot.Width * shot.Height).Any(i => shot.GetPixel(i % shot.Width, i / shot.Width).GetBrightness() > 0.9f);
                    };
                    // Painting can lag behind the program's start, so the screen is polled before
                    // the final check.
                    RunningProgram.WaitUntil(shown);
                    Assert.True(shown());
                }
            }
        }

        [Fact]
        public void ActivatedIdentityIsSavedProtectedAndReadBackOnTheNextStart()
        {
            using (var program = new RunningProgram())
            {
                program.Activate("Bank of Talvi", RunningProgram.CodeWithoutPin);
                var secret = program.State.Identities[0].OtpSecret;
                var code = program.Screen<RegistrationCode>().Code;

                // The saved file must not hold the name as readable UTF-8 text, which shows the
                // state is stored protected.
                Assert.DoesNotContain("Bank of Talvi", Encoding.UTF8.GetString(File.ReadAllBytes(program.StateFile)));
                // Restarting reads the state from the file, so the identity checked below comes
                // from disk.
                program.Restart();

                var identity = Assert.Single(program.State.Identities);
                Assert.Equal("Bank of Talvi", identity.Name);
                Assert.Equal(secret, identity.OtpSecret);
                Assert.Equal(code, identity.RegistrationCode);
            }
        }
    }
}
