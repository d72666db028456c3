// Replacement for the Authority Web API client library: the session interface and the two clients
// that the connector calls, sending JSON requests below the session's ApiBaseUrl.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Civica.Authority.WebApi.Models;
using Newtonsoft.Json;

namespace Civica.Authority.WebApi
{
    public interface ISession
    {
        Uri ApiBaseUrl { get; }
        Task<string> GetAccessToken(CancellationToken cancellation_token);
        void LogMessageCallback(string message);
    }

    public class AuthorityClient
    {
        private readonly ISession _session;

        public AuthorityClient(ISession session)
        {
            _session = session;
        }

        public Task<ApiResponseOfTokenResponse> IdentityLoginAsync(LoginRequest request, CancellationToken cancellation_token)
        {
            return ApiRequest.SendAsync<ApiResponseOfTokenResponse, TokenResponse, ApiResponseOfTokenResponseStatus>(_session, HttpMethod.Post,
                "identity/login", request, false, ApiResponseOfTokenResponseStatus.OK, ApiResponseOfTokenResponseStatus.Failed, cancellation_token);
        }
    }

    public class NameRegisterClient
    {
        private readonly ISession _session;

        public NameRegisterClient(ISession session)
        {
            _session = session;
        }

        public Task<ApiResponseOfNameData> GetNameAsync(int id, CancellationToken cancellation_token)
        {
            return ApiRequest.SendAsync<ApiResponseOfNameData, NameData, ApiResponseOfNameDataStatus>(_session, HttpMethod.Get,
                $"nameregister/names/{id}", null, true, ApiResponseOfNameDataStatus.Success, ApiResponseOfNameDataStatus.Failed, cancellation_token);
        }

        public Task<ApiResponseOfAddressData> GetAddressAsync(int id, CancellationToken cancellation_token)
        {
            return ApiRequest.SendAsync<ApiResponseOfAddressData, AddressData, ApiResponseOfAddressDataStatus>(_session, HttpMethod.Get,
                $"nameregister/addresses/{id}", null, true, ApiResponseOfAddressDataStatus.Success, ApiResponseOfAddressDataStatus.Failed, cancellation_token);
        }
    }

    internal static class ApiRequest
    {
        private static readonly HttpClient HTTP_CLIENT = new HttpClient();

        /// <summary>
        /// A success status gives the body read as TResult; any other gives failure_status with
        /// the body in Errors.
        /// </summary>
        public static async Task<TResponse> SendAsync<TResponse, TResult, TStatus>(ISession session, HttpMethod method, string path, object content,
            bool with_token, TStatus success_status, TStatus failure_status, CancellationToken cancellation_token)
            where TResponse : ApiResponse<TResult, TStatus>, new()
        {
            var uri = new Uri(session.ApiBaseUrl.ToString().TrimEnd('/') + "/" + path);
            using (var request = new HttpRequestMessage(method, uri))
            {
                if (content != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
                if (with_token)
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await session.GetAccessToken(cancellation_token).ConfigureAwait(false));

                session.LogMessageCallback($"{method} {uri}");
                using (var response = await HTTP_CLIENT.SendAsync(request, cancellation_token).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    session.LogMessageCallback($"{method} {uri} answered {(int)response.StatusCode} {response.ReasonPhrase}");
                    return response.IsSuccessStatusCode
                        ? new TResponse { Status = success_status, Result = JsonConvert.DeserializeObject<TResult>(body), Errors = new List<string>() }
                        : new TResponse { Status = failure_status, Errors = new List<string> { body } };
                }
            }
        }
    }
}
