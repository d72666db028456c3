/*
 * Holds the settings for calling a web application and its integrations API gateway: two URLs plus
 * a username and password. Each property carries a FieldDefinition attribute giving its id,
 * display name, field type and description.
 */
using PriraTor.Connectors.Sdk.Common.ActionDefinition;
using PriraTor.Connectors.Sdk.Core;
using System;


namespace PriraTor.Connectors.CivicaAuthority.Library
{
	/// <summary>
	/// Helper class for manipulating WebApi configuration
	/// </summary>
	public class WebApiConfiguration
	{
		/// <summary>
		/// SiteUrl and ApiBaseUrl are the only properties here marked IsRequired; the credentials
		/// are not.
		/// </summary>
		[FieldDefinition(Id = "SiteUrl", Name = "Web Site URL", FieldType = FieldType.Url, Description = "URL of the Ixlevan Authority Suite Web application.", IsRequired = true)]
		public Uri SiteUrl { get; set; }

		[FieldDefinition(Id = "ApiBaseUrl", Name = "API Gateway Base URL", FieldType = FieldType.Url, Description = "URL of the Ixlevan Integrations API Gateway Base.", IsRequired = true)]
		public Uri ApiBaseUrl { get; set; }

		[FieldDefinition(Id = "Username", Name = "Username Credentials", FieldType = FieldType.String, Description = "Username credential for accessing Authority API.")]
		public string Username { get; set; }

		/// <summary>
		/// Password is the only property given ShowPasswordFields, set to Both.
		/// </summary>
		[FieldDefinition(Id = "Password", Name = "Password Credentials", FieldType = FieldType.String, Description = "Password credential for accessing Authority API.", ShowPasswordFields = ShowPasswordFields.Both)]
		public string Password { get; set; }
	}
}
