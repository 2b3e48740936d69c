using log4net;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using BrataTo.Common.Utils;
using BrataTo.Controls;
using BrataTo.Core;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BrataTo.Common.Controls.Notifications
{
    /// <summary>
    /// Shows the notices inside a WebView2 loaded from a virtual host over the extracted shell files.
    /// </summary>
    public sealed class NotificationsWindow : QvsForm
    {
        /// <summary>Virtual host the shell is served from, so links can be told apart from navigation.</summary>
        private const string HOST_NAME = "notifications.bratato.local";

        /// <summary>Initial size at 100% display scaling, scaled by the window's DPI and clamped to the screen.</summary>
        private const int PREFERRED_WIDTH = 960;
        /// <summary>
        /// At 144 DPI, a scale of 1.5, the window is 1440 x 1230 before it is clamped to the
        /// working area.
        /// </summary>
        private const int PREFERRED_HEIGHT = 820;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(NotificationsWindow));
        private static readonly string PAGE_URL = $"https://{HOST_NAME}/index.html";
        // A per-user dir, not the Excel XLL folder, which is read-only in a Program Files install.
        private static readonly string BASE_FOLDER = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrataTo", "Notifications");
        // A fixed folder rather than WebView2's default of one next to the executable, so the same environment is reused.
        private static readonly string USER_DATA_FOLDER = Path.Combine(BASE_FOLDER, "WebView2");
        /// <summary>
        /// How long the page gets to handle a user close before the window closes anyway.
        /// </summary>
        private static readonly TimeSpan CLOSE_WAIT = TimeSpan.FromSeconds(1);

        /// <summary>
        /// At most one window at a time. It is cleared on FormClosed, so a new one can be opened
        /// after that.
        /// </summary>
        private static NotificationsWindow _instance;

        private readonly WebView2 _webView;
        private readonly string _pageFolder;
        private readonly ShellPayload _payload;
        private readonly NotificationService _service;
        private bool _closeAllowed;
        private bool _closeRequested;
        private bool _closed;

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hWnd);

        private NotificationsWindow(string pageFolder, ShellPayload payload, NotificationService service)
        {
            _pageFolder = pageFolder;
            _payload = payload;
            _service = service;

            Text = "What's New in BrataTo";
            ShowInTaskbar = false;

            _webView = new WebView2 { Dock = DockStyle.Fill };
            Controls.Add(_webView);

            Load += OnLoad;
            FormClosing += OnFormClosing;
            FormClosed += (_, _) =>
            {
                _closed = true;
                _instance = null;
            };
        }

        /// <summary>
        /// The automatic entry point. Shows only the notices not yet seen for this version and not yet shown
        /// this session. <paramref name="paneIsOpen"/> is checked just before the window is shown, so a pane
        /// closed during the remote wait doesn't open one behind the user.
        /// </summary>
        public static async Task ShowIfUnseenAsync(IWin32Window owner, Func<bool> paneIsOpen)
        {
            var service = NotificationService.Default;
            var payload = await service.GetPayloadAsync(NotificationService.REMOTE_WAIT);
            // The window can only close during the remote wait, so this is checked after it.
            if (!paneIsOpen()) return;

            // An already open window counts as shown.
            if (_instance != null && !_instance.IsDisposed) return;

            var autoPayload = service.ClaimAutoShow(payload);
            if (autoPayload == null) return;

            var isShown = false;
            try
            {
                isShown = Show(owner, autoPayload, service, modal: true);
            }
            finally
            {
                // The dialog may not have been shown, most commonly when the shell files can't be extracted.
                if (!isShown) service.ReleaseAutoShow(autoPayload.UnseenIds);
            }
        }

        /// <summary>Always shows the full notice list, for the menu item. Non-modal.</summary>
        public static async Task OpenAsync(IWin32Window owner)
        {
            // Activating an open window skips the remote wait entirely.
            if (_instance != null && !_instance.IsDisposed)
            {
                _instance.Activate();
                return;
            }

            var service = NotificationService.Default;
            var payload = await service.GetPayloadAsync(NotificationService.REMOTE_WAIT);
            Show(owner, payload, service, modal: false);
        }

        /// <returns>True once a dialog is open to go with the claimed notices.</returns>
        private static bool Show(IWin32Window owner, ShellPayload payload, NotificationService service, bool modal)
        {
            if (_instance != null && !_instance.IsDisposed)
            {
                _instance.Activate();
                return false;
            }

            var folder = ExtractShell();
            if (folder == null) return false;

            _instance = new NotificationsWindow(folder, payload, service);
            _instance.FitToScreen(owner);

            // Shown with the host window as owner.
            if (modal)
            {
                // The using disposes the modal window once ShowDialog returns; a non-modal window
                // is disposed when it closes.
                using var window = _instance;
                window.ShowDialog(owner);
            }
            else
            {
                _instance.Show(owner);
            }

            return true;
        }

        /// <summary>Sizes and centers the dialog, scaled by display DPI and clamped to the working area.</summary>
        private void FitToScreen(IWin32Window owner)
        {
            var screen = owner != null ? Screen.FromHandle(owner.Handle) : Screen.PrimaryScreen;
            var working = screen.WorkingArea;

            // Position before sizing, so the DPI is read on the target screen.
            StartPosition = FormStartPosition.Manual;
            // Moving to the target screen first means the handle created by WindowDpi reports that
            // screen's DPI.
            Location = working.Location;

            var scale = WindowDpi() / 96f;

            Size = new System.Drawing.Size(
                Math.Min((int)(PREFERRED_WIDTH * scale), working.Width),
                Math.Min((int)(PREFERRED_HEIGHT * scale), working.Height));
            Location = new System.Drawing.Point(
                working.Left + (working.Width - Width) / 2,
                working.Top + (working.Height - Height) / 2);
        }

        private float WindowDpi()
        {
            try
            {
                var dpi = GetDpiForWindow(Handle);
                if (dpi > 0) return dpi;
            }
            catch (EntryPointNotFoundException)
            {
                // GetDpiForWindow needs Windows 10 1607 or later.
            }

            using var graphics = CreateGraphics();
            return graphics.DpiX;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _webView.Dispose();
            base.Dispose(disposing);
        }

        private async void OnLoad(object sender, EventArgs e)
        {
            try
            {
                // Pin the user data folder so every environment shares it rather than sprawling beside the XLL.
                var environment = await CoreWebView2Environment.CreateAsync(
                    null, USER_DATA_FOLDER, null);
                // These checks stop WebView2 being set up on a window that closed during an await.
                if (_closed) return;

                await _webView.EnsureCoreWebView2Async(environment);
                if (_closed) return;

                var core = _webView.CoreWebView2;
                core.Settings.AreDevToolsEnabled = false;
                core.Settings.IsStatusBarEnabled = false;
                core.Settings.AreDefaultContextMenusEnabled = false;
                // Deny stops pages from other origins loading the shell files from the virtual
                // host.
                core.SetVirtualHostNameToFolderMapping(HOST_NAME, _pageFolder, CoreWebView2HostResourceAccessKind.Deny);

                core.NewWindowRequested += (_, args) =>
                {
                    // New-window requests never open inside WebView2; an allowed link goes to the
                    // default browser.
                    args.Handled = true;
                    OpenExternal(args.Uri);
                };
                core.NavigationStarting += (_, args) =>
                {
                    // Any navigation that leaves the shell host is cancelled and handed to the
                    // default browser instead.
                    if (!IsShellUri(args.Uri))
                    {
                        args.Cancel = true;
                        OpenExternal(args.Uri);
                    }
                };

                core.WebMessageReceived += OnWebMessageReceived;
                core.Navigate(PAGE_URL);
            }
            catch (Exception ex) when (_closed || IsDisposed)
            {
                // The window closed while WebView2 was still coming up.
                _logger.Info("The notifications window closed before WebView2 finished starting", ex);
            }
            catch (WebView2RuntimeNotFoundException ex)
            {
                _logger.Warn("WebView2 runtime not found, opening the notifications in the default browser", ex);
                OpenInDefaultBrowser(runtimeMissing: true);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to show the notifications in WebView2, opening them in the default browser", ex);
                OpenInDefaultBrowser(runtimeMissing: false);
            }
        }

        private void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Only the bundled shell page can message the host.
            if (!IsShellUri(e.Source)) return;

            try
            {
                using var document = JsonDocument.Parse(e.WebMessageAsJson);
                var root = document.RootElement;
                var type = root.TryGetProperty("type", out var typeElement) ? typeElement.GetString() : null;

                if (type == "ready")
                {
                    // The payload is sent only after the page reports ready, so its listener is
                    // already attached.
                    _webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(_payload));
                }
                else if (type == "close")
                {
                    // Only JSON true counts; a string "true" or a missing flag means false.
                    var dontShowAgain = root.TryGetProperty("dontShowAgain", out var flag) && flag.ValueKind == JsonValueKind.True;
                    // shownIds is what the page actually saw, which may be less than the full sent list.
                    var shownIds = root.TryGetProperty("shownIds", out var shown) && shown.ValueKind == JsonValueKind.Array
                        ? shown.EnumerateArray().Where(id => id.ValueKind == JsonValueKind.String)
                               .Select(id => id.GetString()).ToList()
                        : new System.Collections.Generic.List<string>();

                    _service.RecordClose(dontShowAgain, shownIds);
                    CloseWithoutAsking();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to handle a message from the notifications page", ex);
            }
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Closes from code, app shutdown, or before WebView2 has come up go through without
            // asking the page.
            if (_closeAllowed || e.CloseReason != CloseReason.UserClosing || _webView.CoreWebView2 == null) return;

            // Cancel the close so the page can persist the checkbox, then close once it says it's done.
            e.Cancel = true;
            // A second user close while the page is being asked is still cancelled but starts no
            // second request.
            if (_closeRequested) return;
            _closeRequested = true;
            RequestCloseFromPage();
        }

        private async void RequestCloseFromPage()
        {
            var timeout = Task.Delay(CLOSE_WAIT);
            try
            {
                var request = _webView.CoreWebView2.ExecuteScriptAsync("window.qnRequestClose && window.qnRequestClose()");
                if (await Task.WhenAny(request, timeout) == request)
                {
                    await request;
                    // Even if the script returns early, the full CLOSE_WAIT is awaited, giving the
                    // page's close message time to arrive first.
                    await timeout;
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("The notifications page didn't handle the close request", ex);
            }

            // Always runs, so the window closes even if the page hangs or fails.
            CloseWithoutAsking();
        }

        private void CloseWithoutAsking()
        {
            // Also guards against a second Close when both the page's close message and the
            // timeout arrive.
            if (IsDisposed || _closeAllowed) return;
            _closeAllowed = true;
            Close();
        }

        private static bool IsShellUri(string uri) => uri != null
            && uri.StartsWith($"https://{HOST_NAME}/", StringComparison.OrdinalIgnoreCase);

        private static void OpenExternal(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed)) return;
            // Only web and mail links leave the window; file or custom schemes are ignored.
            if (parsed.Scheme != Uri.UriSchemeHttps && parsed.Scheme != Uri.UriSchemeHttp && parsed.Scheme != Uri.UriSchemeMailto) return;
            ExternalLauncher.TryOpen(parsed.AbsoluteUri);
        }

        /// <summary>
        /// Last-resort path when WebView2 can't be used.
        /// </summary>
        private void OpenInDefaultBrowser(bool runtimeMissing)
        {
            try
            {
                var fallbackPayload = new ShellPayload
                {
                    Client = _payload.Client,
                    Version = _payload.Version,
                    Notices = _payload.Notices,
                    UnseenIds = _payload.UnseenIds,
                    CanDismiss = false
                };

                // The extracted index.html is used as the fallback page's template; its links to
                // shell.js and shell.css still point into the same folder.
                var baseHtml = File.ReadAllText(Path.Combine(_pageFolder, ShellResources.PAGE_FILES[0]));
                var pagePath = Path.Combine(_pageFolder, "fallback.html");
                File.WriteAllText(pagePath, ShellResources.InlinePayload(baseHtml, fallbackPayload));

                if (ExternalLauncher.TryOpen(pagePath))
                {
                    // All notices are counted as shown because the browser page reports nothing
                    // back.
                    var shownIds = _payload.Notices.Select(notice => notice.Id).ToList();
                    if (runtimeMissing)
                    {
                        // Nothing here renders, so don't prompt again on the next update.
                        _service.RecordClose(dontShowAgain: true, shownIds);
                    }
                    else
                    {
                        _service.RecordShownThisSession(shownIds);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to open the notifications in the default browser", ex);
            }

            CloseWithoutAsking();
        }

        /// <summary>Writes the shell files out of the assembly so the page isn't loaded as an assembly resource.</summary>
        private static string ExtractShell()
        {
            try
            {
                // Extracted per add-in version, so files from another version are never mixed in.
                // They are rewritten on every open.
                var folder = Path.Combine(BASE_FOLDER, VersionGetter.Instance.QvsVersion.ToString());
                Directory.CreateDirectory(folder);

                foreach (var file in ShellResources.PAGE_FILES)
                {
                    File.WriteAllText(Path.Combine(folder, file), ShellResources.ReadText(file));
                }

                return folder;
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to extract the notifications page", ex);
                return null;
            }
        }
    }
}
