using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Duende.IdentityModel.OidcClient.Browser;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using BrataTo.Core;

namespace BrataTo.Common.Auth
{
	/// <summary>
	/// https://github.com/IdentityModel/IdentityModel.OidcClient.Samples/blob/main/net6/wpf-webview2/WpfEmbeddedBrowser/SystemBrowser.cs
	/// </summary>
	public class WinFormsWebView : IBrowser
	{
		private BrowserOptions _options;
		private readonly Func<Form> _formFactory;
		/// <summary>
		/// A fixed WebView2 profile folder under the user profile, shared by every instance and
		/// kept between runs.
		/// </summary>
		public static readonly string USER_DATA_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".seldeno", "auth", "data");

		/// <summary>
		/// Initializes a new instance of the <see cref="WinFormsWebView"/> class with a custom form factory.
		/// </summary>
		/// <param name="formFactory">A function that returns a <see cref="Form"/> instance to host the WebView2 login window.</param>
		public WinFormsWebView(Func<Form> formFactory)
		{
			_formFactory = formFactory;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WinFormsWebView"/> class with default window settings.
		/// </summary>
		/// <param name="title">The title of the login window.</param>
		/// <param name="width">The window width in pixels.</param>
		/// <param name="height">The window height in pixels.</param>
		public WinFormsWebView(string title = "Login to BrataTo", int width = 1024, int height = 768)
			: this(() => new Form
			{
				Text = title,
				Width = width,
				Height = height,
				StartPosition = FormStartPosition.CenterScreen,
				ShowIcon = false,
				ShowInTaskbar = false,
				MaximizeBox = false,
				MinimizeBox = false
			})
		{
		}


		/// <summary>
		/// Triggers the launch of a WebView2 instance to authenticate the user.
		/// </summary>
		/// <param name="options">Authorize URI and Redirect URI</param>
		/// <param name="token">n/a</param>
		/// <returns></returns>
		public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken token = new CancellationToken())
		{
			// Kept in a field so the navigation handler can compare against EndUrl.
			_options = options;
			using (Form form = _formFactory())
			{
				CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, USER_DATA_FOLDER, new CoreWebView2EnvironmentOptions(null, null, null, false, null)
				{
					AllowSingleSignOnUsingOSPrimaryAccount = true
				});
				using (WebView2 webView = new() { Dock = DockStyle.Fill })
				{
					await webView.EnsureCoreWebView2Async(env);

					// The wait ends on either a redirect or the window closing.
					SemaphoreSlim signal = new(0, 1);
					// Stays UserCancel unless the redirect is seen, so closing the window returns
					// a cancel.
					BrowserResult browserResult = new()
					{
						ResultType = BrowserResultType.UserCancel
					};

					form.FormClosed += (o, e) =>
					{
						signal.Release();
					};

					webView.NavigationStarting += (s, e) =>
					{
						if (IsBrowserNavigatingToRedirectUri(new Uri(e.Uri)))
						{
							// Cancelling keeps the redirect target from loading. The full URI,
							// including its query, goes back as the response.
							e.Cancel = true;
							browserResult = new()
							{
								ResultType = BrowserResultType.Success,
								Response = new Uri(e.Uri).AbsoluteUri
							};
							signal.Release();
							form?.Close();
						}
					};
					try
					{
						// since we're not using a React JS WinForms app currently, the algorithm to update the window
						// may just be weird. This programmic sequence reliably 'opens' and brings it into the central
						// focus of the display. The removal of the higher block of execution to show the window
						// can result in inconsistent window movements, or windows that never 'appear' to launch.
						form.Controls.Add(webView);
						webView.Show();

						GlobalSyncContext.Post(() =>
						{   // Must Come first since theb UI thread blocks until the Login is complete
							// all this 'show the window' logic must be threaded to the UI which *unavoidably* blocks the
							// execution of any logic following `form.ShowDialog()` which is why there is this
							// GlobalSyncContext.Post call.
							form.ShowDialog();
							form.Focus();
						});

						await webView.EnsureCoreWebView2Async();
						// Cookies in the shared profile are removed so an earlier session is not
						// reused.
						webView.CoreWebView2.CookieManager.DeleteAllCookies();
						webView.CoreWebView2.Navigate(_options.StartUrl);

						await signal.WaitAsync();
					}
					finally
					{
						// Runs even when navigation throws; the using blocks then dispose the view
						// and form.
						form.Hide();
						webView.Hide();
					}
					return browserResult;
				}
			}
		}

		/// <summary>
		/// Prefix match on AbsoluteUri, so EndUrl must be written in the same normalized form.
		/// </summary>
		private bool IsBrowserNavigatingToRedirectUri(Uri uri)
		{
			return uri.AbsoluteUri.StartsWith(_options?.EndUrl);
		}
	}
}
