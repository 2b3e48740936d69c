/*
 * Signs a user in to a QTS server and returns the issued token. When ServerData asks for Active
 * Directory, that is the only attempt. Otherwise the stored refresh token is tried first; if it is
 * rejected, the user is prompted for credentials repeatedly until a sign-in succeeds or the prompt
 * is cancelled. Tokens from a successful path are written to TokenStore. A WebException inside an
 * HttpRequestException is rethrown bare, and the listed refusal types are logged, shown, and
 * rethrown as AuthorizationException.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrataTo.Auth;
using BrataTo.Common.Configuration.Authentication;
using BrataTo.Common.Controls;
using BrataTo.Common.Licensing.Common;
using BrataTo.Common.Properties;
using BrataTo.IdentityManagement;
using log4net;

namespace BrataTo.Common.Licensing
{
    /// <summary>
    /// QTS sign-in: through Active Directory when the server data says so, else with the stored
    /// reset token or, failing that, the user name and password the user types in.
    /// </summary>
    public sealed class TeamsAuthenticator : IAuthenticator
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TeamsAuthenticator));

        private readonly QtsClient _qtsClient;
        private readonly ServerData _serverData;

        public TeamsAuthenticator(QtsClient qtsClient, ServerData serverData)
        {
            _qtsClient = qtsClient ?? throw new ArgumentNullException(nameof(qtsClient));
            _serverData = serverData ?? throw new ArgumentNullException(nameof(serverData));
        }

        /// <summary>
        /// A refused sign-in is shown to the user and thrown as AuthorizationException; closing the
        /// credentials prompt throws AuthCancelledException.
        /// </summary>
        public async Task<string> RefreshTokenAsync()
        {
            // Stays null until a path succeeds, and the credentials loop runs for exactly as long
            // as it is null.
            JwtData jwtData = null;
            try
            {
                if (_serverData.AuthenticateWithAd)
                {
                    jwtData = await _qtsClient.AuthenticateThroughActiveDirectoryAsync();
                }
                else
                {
                    // An empty stored token skips straight to the prompt.
                    if (!string.IsNullOrEmpty(TokenStore.Refresh))
                    {
                        try
                        {
                            jwtData = await _qtsClient.AuthenticateThroughInternalProviderAsync(TokenStore.Refresh);
                        }
                        catch (Exception ex) when (ex is QTSReEnterCredentialException || ex is TokenInvalidException || ex is AuthenticationException)
                        {
                            // For these three rejection types the stale tokens are cleared, and
                            // control falls through to the prompt. Any other exception goes to the
                            // outer handlers.
                            _logger.Info(Resources.QtsCannotRefreshToken, ex);
                            TokenStore.Clear();
                        }
                    }
                    // Null on the first prompt, so the error label is empty. After a rejected
                    // attempt it holds that rejection's message.
                    string message = null;
                    while (jwtData == null)
                    {
                        // Cancelling is the only way out of the loop without a token.
                        // AuthCancelledException matches no outer filter, so it reaches the caller
                        // unchanged.
                        var credentials = AskCredentials(message) ?? throw new AuthCancelledException();
                        try
                        {
                            // Only AuthenticationException is retried. For example, a wrong
                            // password re-opens the prompt showing the error, while a
                            // LicensePoolException leaves the loop through the outer handler.
                            jwtData = await _qtsClient.AuthenticateThroughInternalProviderAsync(credentials.Item1, credentials.Item2);
                        }
                        catch (AuthenticationException ex)
                        {
                            message = ex.Message;
                        }
                    }
                }
            }
            catch (HttpRequestException ex) when (ex.InnerException is WebException offline)
            {
                // Unreachable server: the strategy falls back to the stored licence.
                throw offline;
            }
            catch (Exception ex) when (ex is AuthenticationException || ex is TokenInvalidException || ex is QTSReEnterCredentialException || ex is LicensePoolException)
            {
                // Also reached from the Active Directory path and from a rejected refresh token
                // that is not one of the three cleared types.
                _logger.Error("QTS sign-in refused", ex);
                ADConnectionFailDialog.Show(ex.Message);
                throw new AuthorizationException(ex.Message);
            }

            // A null result, possible only from the Active Directory call, stores empty strings,
            // because the setters replace null with "".
            TokenStore.License = jwtData?.Token;
            TokenStore.Refresh = jwtData?.RefreshToken;
            // Both a null and an empty token are returned as null.
            return string.IsNullOrEmpty(jwtData?.Token) ? null : jwtData.Token;
        }

        /// <summary>
        /// The user name and password prompt; null when the user closes it.
        /// </summary>
        private static Tuple<string, string> AskCredentials(string error)
        {
            // A fixed-size, non-resizable dialog, 320 by 170 client pixels and centred on the
            // screen.
            using (var form = new Form { Text = Resources.QtsErrorCaption, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(320, 170) })
            {
                var userName = new TextBox { Name = "userName", Location = new Point(110, 40), Width = 190 };
                var password = new TextBox { Name = "password", Location = new Point(110, 72), Width = 190, UseSystemPasswordChar = true };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(144, 130) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(225, 130) };
                form.Controls.AddRange(new Control[]
                {
                    new Label { Text = error ?? "", ForeColor = Color.Firebrick, Location = new Point(12, 10), Size = new Size(296, 24) },
                    new Label { Text = "User name", Location = new Point(12, 43), AutoSize = true }, userName,
                    new Label { Text = "Password", Location = new Point(12, 75), AutoSize = true }, password, ok, cancel,
                });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                // Any result other than OK gives null, whether from Cancel, Escape through
                // CancelButton, or closing the window. Empty fields are passed on unchecked.
                return form.ShowDialog() == DialogResult.OK ? Tuple.Create(userName.Text, password.Text) : null;
            }
        }
    }
}
