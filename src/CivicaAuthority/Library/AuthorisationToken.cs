/*
 * Carries the parts of an access token and reports whether its expiry moment has passed.
 */
using PriraTor.Connectors.Sdk.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Net.Http.Headers;


namespace PriraTor.Connectors.CivicaAuthority.Library
{
	/// <summary>
	/// An Authorisation Token
	/// </summary>
	internal class AuthorisationToken
	{
		public string AccessToken { get; set; }

		public string TokenType { get; set; }

		public long? ExpiresIn { get; set; }

		public DateTime? ExpiryDate { get; set; }

		public string Scope { get; set; }

		/// <summary>
		/// A token whose ExpiryDate is null never reports expired, and ExpiresIn is not consulted
		/// here, so ExpiryDate must be set for expiry to count.
		/// </summary>
		public bool HasExpired
		{
			get
			{
				bool has_expired = false;

				if (ExpiryDate != null)
				{
					// The comparison uses the local clock, so ExpiryDate must be stored as local
					// time; a moment equal to now already counts as expired.
					has_expired = DateTime.Now >= ExpiryDate;
				}

				return has_expired;
			}
		}
	}


}
