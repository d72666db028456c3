/*
 * Holds the state of one connection: the client, three configuration objects, and the current
 * access token. It hands out tokens through ISession.GetAccessToken. A missing or expired token is
 * replaced in one of two ways: by logging in with the configured username and password, or, when
 * no username is set, by showing a login form on its own STA thread. In the second case the caller
 * is blocked until the form closes. Assigning Context also passes it on as the logger of the two
 * local client types.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Civica.Authority.WebApi;
using PriraTor.Connectors.CivicaAuthority.Library;
using PriraTor.Connectors.CivicaAuthority.UI.WinForms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.CivicaAuthority.Client
{
    internal class ClientSession : ISession
    {
        private IContext _context;

        public IContext Context
        {
            get => _context;
            set
            {
                _context = value;
                // Remote clients receive no logger, so the function returns before the type checks
                // below.
                if (Client is IRemoteAuthorityClient) return;
                if (Client is AuthorityLegacyClient legacy) legacy.Logger = value;
                if (Client is AuthorityDotNetClient dotnet) dotnet.Logger = value;
            }
        }

        public IAuthorityClient Client { get; set; }
        public AuthDrixConfiguration AuthDrixConfig { get; } = new AuthDrixConfiguration();
        public WebApiConfiguration WebApiConfig { get; } = new WebApiConfiguration();
        public RabbitMqConfiguration RabbitMqConfig { get; } = new RabbitMqConfiguration();

        /// <summary>
        /// Reset before each login form is shown, and set from the form's thread when the user does
        /// not confirm.
        /// </summary>
        public bool LoginCancelled { get; private set; }
        public AuthorisationToken Token { get; set; }

        #region ISession

        Uri ISession.ApiBaseUrl => WebApiConfig.ApiBaseUrl;

        void ISession.LogMessageCallback(string message) => Context.LogDebugMessage(LogLevel.Debug3, message);

        /// <summary>
        /// Returns the cached token while it is still valid; a null or expired token triggers a
        /// fresh login before the access token is read.
        /// </summary>
        public async Task<string> GetAccessToken(CancellationToken cancellation_token)
        {
            try
            {
                var expired = false;
                if (Token != null && Token.HasExpired)
                {
                    Context.LogDebugMessage(LogLevel.Debug3, $"Access token expired at {Token.ExpiryDate}");
                    expired = true;
                }

                if (Token == null || expired)
                {
                    // The expired token is cleared first, so a failed refresh does not leave a
                    // stale token behind for the next call.
                    Token = null;

                    if (!string.IsNullOrEmpty(WebApiConfig.Username))
                    {
                        // Authenticate using username/password from config file
                        await LoginAsync(cancellation_token).ConfigureAwait(false);
                    }
                    else
                    {
                        // Show a login form for the user to authenticate themselves
                        ShowFormOnNewThread(RunLoginFormMessageLoop);
                    }
                }

                // Both login paths throw when they fail to set Token, so this line is reached only
                // with a token present.
                return Token.AccessToken;
            }
            catch (OperationCanceledException)
            {
                // Cancellation, including the user closing the login prompt, is rethrown without
                // being logged as an error.
                throw;
            }
            catch (Exception e)
            {
                Context.LogException(LogLevel.Error, e);
                throw;
            }
        }

        #endregion

        private void ShowFormOnNewThread(ThreadStart show_form_method)
        {
            // Cleared so that a cancel from an earlier prompt does not carry over into this one.
            LoginCancelled = false;

            var thread = new Thread(show_form_method)
            {
                Name = "LoginForm",
                IsBackground = true
            };
            // WinForms needs a single-threaded apartment, and the state must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join holds the calling thread until the form closes, even when the caller is the
            // async GetAccessToken.
            thread.Join();

            if (LoginCancelled)
                throw new OperationCanceledException("User cancelled login prompt");
            // A form that failed has logged its error and set no Token.
            if (Token == null)
                throw new Exception("Login failed.");
        }

        /// <summary>
        /// Exceptions are logged and swallowed so they do not escape the background thread. If the
        /// form fails, neither Token nor LoginCancelled is set, and the caller reports a failed
        /// login.
        /// </summary>
        private void RunLoginFormMessageLoop()
        {
            try
            {
                using (var login_form = new Login_Form(Context, LoginFormCallback))
                {
                    // Runs a message loop on this thread that returns when the form closes.
                    Application.Run(login_form);
                    // Only OK counts as success; every other dialog result is treated as a cancel.
                    if (login_form.DialogResult == DialogResult.OK)
                        Token = login_form.Token;
                    else
                        LoginCancelled = true;
                }
            }
            catch (Exception e)
            {
                Context.LogException(LogLevel.Error, e);
            }
        }

        /// <summary>
        /// Given to the form so that its logins use the same base URL as the configured-credential
        /// path.
        /// </summary>
        private Task<LoginResult> LoginFormCallback(Civica.Authority.WebApi.Models.LoginRequest credentials, CancellationToken cancellation_token)
        {
            return WebApiHelper.LoginAsync(Context, WebApiConfig.ApiBaseUrl, credentials, cancellation_token);
        }

        private async Task LoginAsync(CancellationToken cancellation_token)
        {
            var credentials = new Civica.Authority.WebApi.Models.LoginRequest
            {
                UserName = WebApiConfig.Username,
                Password = WebApiConfig.Password
            };

            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // context.
            var result = await WebApiHelper.LoginAsync(Context, WebApiConfig.ApiBaseUrl, credentials, cancellation_token).ConfigureAwait(false);

            if (result.Success)
            {
                Context.LogDebugMessage(LogLevel.Debug3, $"Login successful. Token expires at {result.Token.ExpiryDate}");
                Token = result.Token;
            }
            else
            {
                Context.LogDebugMessage(LogLevel.Debug1, "Login failed - " + string.Join(Environment.NewLine, result.Errors) + ".");
                // Only a generic message is thrown here; the detailed server errors go to the
                // debug log above.
                throw new Exception("Login failed.");
            }
        }
    }
}
