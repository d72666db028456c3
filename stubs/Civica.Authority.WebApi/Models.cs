// Replacement for the Authority Web API client library: the request, response and record models
// that the connector calls.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Civica.Authority.WebApi.Models
{
    public class LoginRequest
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class TokenResponse
    {
        public string AccessToken { get; set; }
        public string TokenType { get; set; }
        public long? ExpiresIn { get; set; }
        public DateTime? ExpiryDateUtc { get; set; }
    }

    public class NameData
    {
        public int? Id { get; set; }
        public string FamilyName { get; set; }
        public string FormatName2 { get; set; }
        public string GivenName1 { get; set; }
        public string GivenName2 { get; set; }
        public string Initials { get; set; }
        public string Title { get; set; }
        public int? AddressId { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this);
    }

    public class AddressData
    {
        public int? Id { get; set; }
        public string Street { get; set; }
        public string Suburb { get; set; }
        public string State { get; set; }
        public string Postcode { get; set; }
        public string Country { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this);
    }

    public abstract class ApiResponse<TResult, TStatus>
    {
        public TStatus Status { get; set; }
        public TResult Result { get; set; }
        public List<string> Errors { get; set; }
    }

    public enum ApiResponseOfTokenResponseStatus { OK, Failed }

    public enum ApiResponseOfNameDataStatus { Success, Failed }

    public enum ApiResponseOfAddressDataStatus { Success, Failed }

    public class ApiResponseOfTokenResponse : ApiResponse<TokenResponse, ApiResponseOfTokenResponseStatus> { }

    public class ApiResponseOfNameData : ApiResponse<NameData, ApiResponseOfNameDataStatus> { }

    public class ApiResponseOfAddressData : ApiResponse<AddressData, ApiResponseOfAddressDataStatus> { }
}
