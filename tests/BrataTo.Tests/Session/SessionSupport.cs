using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrataTo.Common.Controls;
using BrataTo.Common.Licensing;
using BrataTo.Common.Main;
using BrataTo.Common.Utils;
using BrataTo.Core;
using BrataTo.IdentityManagement;
using BrataTo.Licensing;
using Microsoft.Win32;

namespace BrataTo.Tests.Session
{
    /// <summary>
    /// What the add-in's start sets up before a session is built, done once per test run.
    /// </summary>
    internal static class SessionSupport
    {
        private static readonly object Gate = new object();

        public static void EnsureAddInStarted()
        {
            lock (typeof(UserSettingsRepository))
            {
                try { _ = UserSettingsRepository.Instance; }
                catch (InvalidOperationException)
                {
                    UserSettingsRepository.CreateInstance(Path.Combine(Path.GetTempPath(), "bratato-tests-" + Guid.NewGuid().ToString("N")));
                }
            }
            lock (Gate)
            {
                try { _ = VersionGetter.Instance; }
                catch (InvalidOperationException) { VersionGetter.Initialize(OfficeApp.WORD, "16.0", typeof(SessionSupport).Assembly); }
            }
        }

        /// <summary>
        /// Server data read by the project's own ServerData from the (Mono) registry, which is set
        /// for the time of the read and then restored.
        /// </summary>
        public static ServerData MakeServerData(OfficeAppType app, string url, string tenant, string type)
        {
            string path = @"SOFTWARE\SELDENO\BrataTo" + app;
            lock (Gate)
            {
                using (var key = Registry.CurrentUser.CreateSubKey(path))
                {
                    var saved = key.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
                    try
                    {
                        foreach (var name in key.GetValueNames()) key.DeleteValue(name);
                        key.SetValue("ServerUrl", url);
                        key.SetValue("AuthenticateWithAd", 0, RegistryValueKind.DWord);
                        if (tenant != null) key.SetValue("Tenant", tenant);
                        key.SetValue("ServerType", type);
                        return new ServerData(app);
                    }
                    finally
                    {
                        foreach (var name in key.GetValueNames()) key.DeleteValue(name);
                        foreach (var value in saved) key.SetValue(value.Key, value.Value);
                    }
                }
            }
        }

        /// <summary>012's ServerClientFactory (internal), as the session build calls it.</summary>
        public static Task<(ServerClient, ILicenseStrategy, ServerType, ServerFeatures, HttpClientManager)> CreateClientAndStrategyAsync(ServerData serverData)
        {
            var factory = typeof(ConnectionManager).Assembly.GetType("BrataTo.Common.Main.ServerClientFactory");
            return (Task<(ServerClient, ILicenseStrategy, ServerType, ServerFeatures, HttpClientManager)>)factory
                .GetMethod("CreateClientAndStrategyAsync").Invoke(null, new object[] { serverData });
        }
    }

    /// <summary>
    /// Runs a test body on a WinForms UI thread, as the add-in's code runs in Office: every await
    /// comes back to that thread and its dialogs are shown there.
    /// </summary>
    internal static class UiThread
    {
        private static readonly Lazy<SynchronizationContext> Context = new Lazy<SynchronizationContext>(() =>
        {
            var ready = new TaskCompletionSource<SynchronizationContext>();
            var thread = new Thread(() =>
            {
                var context = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(context);
                ready.SetResult(context);
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return ready.Task.Result;
        });

        /// <summary>
        /// Mono's WindowsFormsSynchronizationContext posts the work of every such context to one
        /// control, made on the thread that first uses the type: this makes it the UI thread here,
        /// before any test creates a control on its own thread.
        /// </summary>
        public static void Start() => _ = Context.Value;

        public static void Run(Func<Task> body)
        {
            var done = new TaskCompletionSource<bool>();
            Context.Value.Post(async _ =>
            {
                try { await body(); done.SetResult(true); }
                catch (Exception ex) { done.SetException(ex); }
            }, null);
            done.Task.GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Plays the user at the add-in's WinForms dialogs: notes the text of every dialog that opens,
    /// types the next of the given names into a configuration name prompt, ticks its access
    /// groups, and presses the dialog's default button (OK / Yes).
    /// </summary>
    internal sealed class DialogAnswerer : IDisposable
    {
        private readonly System.Threading.Timer _timer;
        private readonly Queue<string> _names;
        private readonly HashSet<Form> _handled = new HashSet<Form>();
        private readonly List<string> _seen = new List<string>();

        public DialogAnswerer(params string[] names)
        {
            _names = new Queue<string>(names);
            _timer = new System.Threading.Timer(_ => Poll(), null, 200, 200);
        }

        public IReadOnlyList<string> Seen { get { lock (_seen) return _seen.ToList(); } }

        private void Poll()
        {
            Form[] forms;
            try { forms = Application.OpenForms.Cast<Form>().ToArray(); }
            catch (InvalidOperationException) { return; }
            foreach (var form in forms)
            {
                lock (_handled)
                {
                    if (!form.Visible || !_handled.Add(form)) continue;
                }
                form.BeginInvoke(new Action(() => Answer(form)));
            }
        }

        private void Answer(Form form)
        {
            var controls = All(form).ToList();
            lock (_seen) _seen.Add(string.Join(" | ", new[] { form.Text }.Concat(controls.OfType<Label>().Select(l => l.Text).Where(t => t.Length > 0))));
            if (controls.OfType<TextBox>().FirstOrDefault(t => t.Name == "configurationName") is TextBox name)
            {
                name.Text = _names.Count > 0 ? _names.Dequeue() : "";
                foreach (var groups in controls.OfType<CheckedListBox>())
                    for (int i = 0; i < groups.Items.Count; i++) groups.SetItemChecked(i, true);
            }
            if (form.AcceptButton is Button accept) accept.PerformClick(); else form.Close();
        }

        private static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public void Dispose() => _timer.Dispose();
    }
}
