/*
 * Logs in to the Authority web API and turns the response into a LoginResult. It builds the API
 * client over a minimal session that supplies only the base URL, sends the client's log messages
 * to the logger, and returns an empty access token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Civica.Authority.WebApi;
using Civica.Authority.WebApi.Models;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.CivicaAuthority.Library
{
    internal static class WebApiHelper
    {
        public static async Task<LoginResult> LoginAsync(ILogger logger, Uri api_base_url, LoginRequest credentials, CancellationToken cancellation_token)
        {
            var client = new AuthorityClient(new Session(logger, api_base_url));

            logger.LogDebugMessage(LogLevel.InfoNormal, string.Format("Attempting to login to server {0} as {1}", api_base_url, credentials.UserName));
            var result = await client.IdentityLoginAsync(credentials, cancellation_token).ConfigureAwait(false);
                
            // Any status other than OK counts as failure, and that result carries only the errors,
            // with no token.
            if (result.Status == ApiResponseOfTokenResponseStatus.OK)
            {
                // A null ExpiresIn becomes 0, and a non-null UTC expiry is converted to local
                // time; a missing expiry stays null.
                return new LoginResult()
                {
                    Success = true,
                    Token = new AuthorisationToken()
                    {
                        AccessToken = result.Result.AccessToken,
                        TokenType = result.Result.TokenType,
                        ExpiresIn = result.Result.ExpiresIn ?? 0,
                        ExpiryDate = result.Result.ExpiryDateUtc?.ToLocalTime()
                    }
                };
            }

            return new LoginResult()
            {
                Success = false,
                Errors = result.Errors
            };
        }

        /// <summary>
        /// For Web API we don't currently need the session state management helper provided
        /// by Civica.Authority.WebApi, so we have to provide implementations for the required methods here.
        /// </summary>
        private class Session : ISession
        {
            public Session(ILogger logger, Uri api_base_url)
            {
                // Null arguments throw ArgumentNullException here, before any request is
                // attempted.
                Logger = logger ?? throw new ArgumentNullException("logger");
                ApiBaseUrl = api_base_url ?? throw new ArgumentNullException("api_base_url");
            }

            public Uri ApiBaseUrl { get; }
            public ILogger Logger { get; }

            public Task<string> GetAccessToken(CancellationToken cancellation_token)
            {
                // The session exists only for the login call, which has no token yet, so an empty
                // string is supplied.
                return Task.FromResult<string>("");
            }

            public void LogMessageCallback(string message)
            {
                Logger.LogDebugMessage(LogLevel.InfoNormal, message);
            }
        }
    }
}
