/*
 * Tests Settings, Advanced and Help through RunningProgram, checking three things: which screen
 * each action leads to, what gets saved, and which identity or help topic is shown on return.
 * Menus open from the right soft key, and the left key saves.
 */
using System.Linq;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared;
using Talvifen.IdentityGuard.Shared.Controls;
using Talvifen.IdentityGuard.Shared.Screens;
using Talvifen.Locale;
using Xunit;

namespace Talvifen.IdentityGuard.ProgramTests
{
    /// <summary>Settings, Advanced and Help, the screens reached through the menus.</summary>
    public class MenuScreenTests
    {
        [Fact]
        public void SettingsSavesTheChosenPinTimeoutAndReturnsToTheOtp()
        {
            // Two identities with 7 as the default, so the program opens on Bank's OTP.
            using (var program = new RunningProgram(RunningProgram.SavedState(7, RunningProgram.ActivatedIdentity("Bank", 7),
                RunningProgram.ActivatedIdentity("Work", 9))))
            {
                program.Choose(program.Right, Resources.Settings);
                var settings = program.Screen<Settings>();
                Assert.True(settings.Visible);
                var autoLock = (ComboBox)program.Find(settings, "cboAutoLock");
                // With no timeout saved, the three-minute entry is preselected.
                Assert.Equal(Resources.SettingsPinTimeout3Min, autoLock.SelectedItem);

                autoLock.SelectedItem = Resources.SettingsPinTimeout5Min;
                program.Left.PerformClick();

                // Five minutes is held as 300000 milliseconds in state and as 300 seconds on disk.
                Assert.Equal(300000, program.State.GetTimeoutMilliseconds());
                var reloaded = App.Context.LoadState();
                Assert.Equal(300, reloaded.TimeoutSeconds);
                // Saving settings leaves the default identity unchanged.
                Assert.Equal(7, reloaded.DefaultIdentityIdentifier);
                // Back on the OTP of the identity that was shown, with nothing chosen in the list.
                Assert.True(program.Screen<Otp>().Visible);
                Assert.Equal("Bank", program.Screen<Header>().Text);
            }
        }

        [Fact]
        public void HelpClosedFromAnIdentityEditedInSettingsReturnsToThatIdentity()
        {
            using (var program = new RunningProgram(RunningProgram.SavedState(7, RunningProgram.ActivatedIdentity("Bank", 7),
                RunningProgram.ActivatedIdentity("Work", 9))))
            {
                program.Choose(program.Right, Resources.Settings);
                // Rows in the settings panel are matched by control name, which here is the
                // identity's name.
                program.Find(program.Screen<Settings>(), "pnlIdentities").Controls.Cast<IdentityListItem>().First(row => row.Name == "Bank").Focus();
                // Enter on the focused row opens that identity for editing.
                program.Type("\r");
                Assert.True(program.Screen<EditIdentity>().Visible);
                Assert.Equal("Bank", program.Screen<Header>().Text);

                program.Choose(program.Right, Resources.InfoMenuItem);
                // Help opens on the topic for the screen it was called from.
                Assert.Equal("Editing an identity", program.Find(program.Screen<HelpDetail>(), "lblName").Text);
                // The right key closes help, which must return to the same identity's edit screen.
                program.Right.PerformClick();

                Assert.True(program.Screen<EditIdentity>().Visible);
                Assert.Equal("Bank", program.Screen<Header>().Text);
            }
        }

        [Fact]
        public void ReinitializeFromTheLockoutRemovesEveryIdentityAndStartsAgainOnAddIdentity()
        {
            // Starts the program on the lockout.
            using (var program = new RunningProgram(RunningProgram.LockedState(true)))
            {
                program.Choose(program.Right, Resources.AdvancedMenuItem);
                Assert.True(program.Screen<Advanced>().Visible);
                // On Advanced the right key reinitializes the program.
                program.Right.PerformClick();

                // The reactivation message is the only one raised.
                Assert.Equal(new[] { Resources.ReactivatedMessage }, program.Messages);
                var reloaded = App.Context.LoadState();
                Assert.Empty(reloaded.Identities);
                // The lockout flag is cleared together with the identities.
                Assert.False(reloaded.IsLockedOut);
                Assert.True(program.Screen<AddIdentity>().Visible);
            }
        }

        [Fact]
        public void HelpFromAddIdentityOpensItsTopicAndCloseReturns()
        {
            using (var program = new RunningProgram())
            {
                // Info opens help for the current screen, here Add Identity.
                program.Choose(program.Right, Resources.InfoMenuItem);

                var helpDetail = program.Screen<HelpDetail>();
                Assert.True(helpDetail.Visible);
                Assert.Equal("Adding an identity", program.Find(helpDetail, "lblName").Text);
                program.Right.PerformClick();

                Assert.True(program.Screen<AddIdentity>().Visible);
            }
        }

        [Fact]
        public void HelpListGivesTheFocusBackToTheEntryLastChosen()
        {
            using (var program = new RunningProgram(RunningProgram.SavedState(7, RunningProgram.ActivatedIdentity("Bank", 7))))
            {
                program.Choose(program.Right, Resources.InfoMenuItem);
                var helpList = program.Screen<HelpList>();
                var first = helpList.Controls.Cast<HelpListItem>().Single(row => row.Item == helpList.Items[0]);
                // Focusing the first entry makes it the last one chosen.
                first.Focus();

                // Focusing the list itself must hand the focus on to that entry.
                helpList.Focus();

                Assert.True(first.Focused);
            }
        }
    }
}
