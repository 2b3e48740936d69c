using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrataTo.Tests.Session;
using Microsoft.Win32;
using OfficeHost;
using Xunit;

namespace BrataTo.Tests.Host
{
    /// <summary>
    /// The start: the host on the Word and on the Excel sample with the add-in's own ThisAddIn, its
    /// registry setting pointing at the server stand-in. Each run gets an AppDomain of its own, as the
    /// VSTO runtime gives each add-in one (the add-ins' Globals are set once a domain).
    /// </summary>
    [Collection("Server")]
    public class AddInHostTests
    {
        private readonly StandInServer _server;

        public AddInHostTests(StandInServer server) { _server = server; }

        private static string Sample(string name)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !Directory.Exists(Path.Combine(dir, "samples")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir ?? throw new DirectoryNotFoundException("samples"), "samples", name);
        }

        [Theory]
        [InlineData("word", "requirements.txt", "BrataTo.Word.dll", "True")]
        [InlineData("excel", "requirements.csv", "BrataTo.Excel.dll", "False")]
        public void AddInStartsInTheHostAndItsOpenToggleEndsHandled(string app, string sample, string addIn, string wordOnlyVisible)
        {
            string[] result;
            using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SELDENO\BrataTo" + (app == "word" ? "Word" : "Excel")))
            {
                var saved = key.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
                key.SetValue("ServerUrl", _server.CloudUrl);
                key.SetValue("AuthenticateWithAd", 0, RegistryValueKind.DWord);
                key.SetValue("Tenant", "bratato");
                key.SetValue("ServerType", "cloud");
                var domain = AppDomain.CreateDomain(app, null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    var driver = (Driver)domain.CreateInstanceAndUnwrap(typeof(Driver).Assembly.FullName, typeof(Driver).FullName);
                    result = driver.Run(app, Sample(sample), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, addIn));
                }
                finally
                {
                    AppDomain.Unload(domain);
                    foreach (var name in key.GetValueNames()) key.DeleteValue(name);
                    foreach (var value in saved) key.SetValue(value.Key, value.Value);
                }
            }
            Assert.Equal(new[] { "BrataTo", "Open\nBrataTo", wordOnlyVisible, "False", "RanToCompletion", "" }, result);
        }

        public sealed class Driver : MarshalByRefObject
        {
            /// <summary>
            /// The tab label, the toggle's label, the Word-only button's visibility, whether the template toggle
            /// is enabled before the add-in is opened, how the open toggle's action ended, the errors.
            /// </summary>
            public string[] Run(string app, string file, string addIn)
            {
                string[] result = null;
                UiThread.Run(async () =>
                {
                    using (var form = new HostForm(app, file, Program.FindAddIn(addIn)))
                    {
                        form.Show();
                        var dialogs = new Timer { Interval = 200, Enabled = true };
                        dialogs.Tick += (s, e) => Dialogs(form);
                        var toggle = form.Controls.Find("btnQvsAddIns", true).Single();
                        string label = toggle.Text, templates = form.Controls.Find("btnPlaceTemplate", true).Single().Enabled.ToString();
                        var action = (Task)form.Ribbon.Press("btnQvsAddIns");
                        await Task.WhenAny(action, Task.Delay(60000));
                        await Task.Delay(300);
                        result = new[] { form.Ribbon.Tabs.TabPages[0].Text, label, form.Controls.Find("btnFindRequirements", true).Single().Visible.ToString(),
                            templates, action.Status.ToString(), string.Join("\n", form.Ribbon.Errors) };
                        dialogs.Dispose();
                        form.Close();
                    }
                });
                return result;
            }

            private static System.Collections.Generic.IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

            /// <summary>Plays the user at the dialogs the add-in opens over the host: notes their text, presses No / Cancel, else OK.</summary>
            private static void Dialogs(Form host)
            {
                foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != host && f.Visible).ToList())
                {
                    Console.Error.WriteLine("[dialog] " + dialog.Text + ": " + string.Join(" ", All(dialog).Select(c => c.Text)));
                    if (dialog.CancelButton is Button no) no.PerformClick(); else if (dialog.AcceptButton is Button ok) ok.PerformClick(); else dialog.Close();
                }
            }
        }
    }
}
