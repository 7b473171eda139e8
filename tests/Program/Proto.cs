using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Talvifen.IdentityGuard.Shared;
using Talvifen.IdentityGuard.Shared.Screens.Broker;
using Xunit;
using Xunit.Abstractions;

public class Proto
{
    readonly ITestOutputHelper _out;
    public Proto(ITestOutputHelper o) { _out = o; }

    [Fact]
    public void Probe()
    {
        var dir = Path.Combine(Path.GetTempPath(), "probe" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        _out.WriteLine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
        var t0 = DateTime.Now;
        var form = new FormBroker();
        _out.WriteLine("ctor " + (DateTime.Now - t0));
        form.Show();
        Application.DoEvents();
        _out.WriteLine("shown " + (DateTime.Now - t0));
        _out.WriteLine(App.Context.StateFilePath);
        _out.WriteLine(form.Menu.MenuItems[0].Text + " | " + form.Menu.MenuItems[1].Text + " enabled " + form.Menu.MenuItems[0].Enabled);
        foreach (MenuItem m in form.Menu.MenuItems[1].MenuItems) _out.WriteLine(" - " + m.Text);
        var t = new System.Windows.Forms.Timer { Interval = 200 };
        t.Tick += (s, e) => {
            foreach (Form f in Application.OpenForms) _out.WriteLine("open: " + f.GetType().FullName + " " + f.Text);
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            if (box != null) {
                foreach (Control c in box.Controls) _out.WriteLine("  ctl " + c.GetType().Name + " " + c.Text);
                var b = box.Controls.OfType<Button>().FirstOrDefault();
                b.PerformClick();
            }
        };
        t.Start();
        var r = MessageBox.Show("hello", "cap", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        t.Dispose();
        _out.WriteLine("result " + r + " " + (DateTime.Now - t0));
        form.Dispose();
    }
}
