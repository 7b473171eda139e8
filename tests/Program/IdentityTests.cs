/*
 * Tests the identity list and the edit screen through RunningProgram. They set the default, move
 * rows, delete with confirmation and rename, then check what is saved and read back afterwards.
 */
using System.Linq;
using Talvifen.IdentityGuard.Shared;
using Talvifen.IdentityGuard.Shared.Controls;
using Talvifen.IdentityGuard.Shared.Model;
using Talvifen.IdentityGuard.Shared.Screens;
using Talvifen.Locale;
using Xunit;

namespace Talvifen.IdentityGuard.ProgramTests
{
    public class IdentityTests
    {
        /// <summary>The names in the list from top to bottom.</summary>
        static string[] Rows(IdentityList list) =>
            list.Items.Cast<IdentityListItem>().OrderBy(row => row.Index).Select(row => ((Identity)row.Tag).Name).ToArray();

        static IdentityListItem Select(RunningProgram program, string name)
        {
            // Single throws unless exactly one row carries this name.
            var row = program.Screen<IdentityList>().Items.Cast<IdentityListItem>().Single(r => ((Identity)r.Tag).Name == name);
            row.Focus();
            // Selection follows focus; waiting for it ensures that later menu choices act on this
            // row.
            RunningProgram.WaitUntil(() => row.IsSelected);
            return row;
        }

        [Fact]
        public void IdentityListSetsTheDefaultMovesTheHighlightedIdentityAndDeletesItAfterConfirmation()
        {
            // Default -1 means no default identity, so the program opens on the list rather than
            // on an OTP.
            var saved = RunningProgram.SavedState(-1, RunningProgram.ActivatedIdentity("Alpha", 1),
                RunningProgram.ActivatedIdentity("Beta", 2), RunningProgram.ActivatedIdentity("Gamma", 3));
            using (var program = new RunningProgram(saved))
            {
                var list = program.Screen<IdentityList>();
                Assert.True(list.Visible);
                Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, Rows(list));

                var gamma = Select(program, "Gamma");
                program.Choose(program.Left, Resources.SetDefaultIdentityMenuItem);
                Assert.True(gamma.IsDefault);
                // Two moves take Gamma from third to first: Alpha Beta Gamma, then Alpha Gamma
                // Beta, then Gamma Alpha Beta.
                program.Choose(program.Left, Resources.MoveIdentityUpMenuItem);
                program.Choose(program.Left, Resources.MoveIdentityUpMenuItem);
                Assert.Equal(new[] { "Gamma", "Alpha", "Beta" }, Rows(list));

                Select(program, "Beta");
                // Beta moves above Alpha, giving Gamma Beta Alpha; deleting Beta then leaves Gamma
                // Alpha.
                program.Choose(program.Left, Resources.MoveIdentityUpMenuItem);
                program.Choose(program.Left, Resources.DeleteIdentityMenuItem);
                // The delete confirmation naming Beta was shown exactly once.
                Assert.Equal(new[] { string.Format(Resources.DeleteIdentityMessage, "Beta") }, program.Messages);
                Assert.Equal(new[] { "Gamma", "Alpha" }, Rows(list));
                // The save lands after the list updates, so the stored state is polled until it
                // holds two identities.
                RunningProgram.WaitUntil(() => App.Context.LoadState()?.Identities.Count == 2);
                var reloaded = App.Context.LoadState();
                // Gamma, identifier 3, stays the default through the moves and the deletion.
                Assert.Equal(3, reloaded.DefaultIdentityIdentifier);
                // Positions are numbered from 0 after the delete, so Gamma is 0 and Alpha 1.
                Assert.Equal(new[] { "Alpha 1", "Gamma 0" }, reloaded.Identities.Select(i => i.Name + " " + i.Position).OrderBy(text => text));

                // The next start opens the default identity's OTP, and its list keeps the order.
                program.Restart();
                Assert.True(program.Screen<Otp>().Visible);
                Assert.Equal(new System.Drawing.Size(240, 136), program.Screen<FlipClock>().Size);
                // On the OTP screen the left key opens the identity list.
                program.Left.PerformClick();
                Assert.Equal(new[] { "Gamma", "Alpha" }, Rows(program.Screen<IdentityList>()));
            }
        }

        [Fact]
        public void EditingAnIdentitysNameSavesItAndReturnsToTheList()
        {
            using (var program = new RunningProgram(RunningProgram.SavedState(7, RunningProgram.ActivatedIdentity("Bank", 7))))
            {
                program.Left.PerformClick();
                program.Choose(program.Left, Resources.EditIdentityMenuItem);
                var editIdentity = program.Screen<EditIdentity>();
                Assert.True(editIdentity.Visible);
                Assert.Equal("Bank", program.Find(editIdentity, "txtName").Text);

                // The new name goes through the edit screen's text box, and the left key saves it.
                program.Find(editIdentity, "txtName").Text = "Work";
                program.Left.PerformClick();

                Assert.True(program.Screen<IdentityList>().Visible);
                // The list row's Name follows the renamed identity.
                Assert.Equal("Work", program.Screen<IdentityListItem>().Name);
                Assert.Equal("Work", App.Context.LoadState().Identities.Single().Name);
                Assert.Empty(program.Messages);

                // An emptied name keeps the one the identity has.
                program.Choose(program.Left, Resources.EditIdentityMenuItem);
                program.Find(editIdentity, "txtName").Text = "";
                program.Left.PerformClick();
                Assert.Equal("Work", App.Context.LoadState().Identities.Single().Name);
            }
        }
    }
}
