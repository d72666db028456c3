/*
 * Holds the URI, optional credentials and exchange name for reaching a RabbitMQ API. Each property
 * carries a FieldDefinition attribute that supplies its id, display name, field type and
 * description, and none of them is marked required.
 */
using PriraTor.Connectors.Sdk.Common.ActionDefinition;
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Net.Http.Headers;


namespace PriraTor.Connectors.CivicaAuthority.Library
{
	/// <summary>
	/// Helper class for manipulating RabbitMq configuration
	/// </summary>
	public class RabbitMqConfiguration
	{
		/// <summary>
		/// The attribute Id "RabbitMqUri" differs from the property name Uri.
		/// </summary>
		[FieldDefinition(Id = "RabbitMqUri", Name = "RabbitMQ API Uri", FieldType = FieldType.Url, Description = "URI of the RabbitMq API.")]
		public Uri Uri { get; set; }

		/// <summary>
		/// Username and Password are labelled optional, so either may stay null.
		/// </summary>
		[FieldDefinition(Id = "Username", Name = "Username [optional]", FieldType = FieldType.String, Description = "Username credential for accessing RabbitMq API.")]
		public string Username { get; set; }

		[FieldDefinition(Id = "Password", Name = "Password [optional]", FieldType = FieldType.String, Description = "Password credential for accessing RabbitMq API.")]
		public string Password { get; set; }

		[FieldDefinition(Id = "Exchange", Name = "Exchange", FieldType = FieldType.String, Description = "Name of the exchange in RabbitMq.")]
		public string Exchange { get; set; }
	}
}
