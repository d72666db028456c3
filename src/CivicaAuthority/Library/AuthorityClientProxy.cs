using PriraTor.Connectors.Sdk.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;


namespace PriraTor.Connectors.CivicaAuthority.Library
{
	/// <summary>
	/// Proxy to the Authority DotNet client.
	/// This intercepts calls to the Authority client to handle requesting log messages and appending these to the log
	/// whilst also passing through exceptions gracefully.
	/// </summary>
	public class AuthorityClientProxy : IAuthorityClient
	{
		/// <summary>
		/// The PriraTor <see cref="ILogger"/> implementation
		/// </summary>
		private readonly ILogger _logger;

		/// <summary>
		/// The <see cref="IRemoteAuthorityClient"/> that acts as the default Authority client
		/// </summary>
		private readonly IRemoteAuthorityClient _client;


		/// <summary>
		/// Initializes a new instance of the <see cref="AuthorityClientProxy"/> class.
		/// </summary>
		/// <param name="logger"></param>
		/// <param name="client"></param>
		public AuthorityClientProxy(ILogger logger, IRemoteAuthorityClient client)
		{
			_logger = logger;

			_client = client;
		}


		/// <inheritdoc />
		public string UserName
		{
			get
			{
				// Every call is passed straight through, and queued client log messages are
				// drained in finally, so they are logged whether the call returns or throws.
				try
				{
					return _client.UserName;
				}
				finally
				{
					// Process log messages
					ProcessLogMessages();
				}
			}
		}


		/// <inheritdoc />
		public string ServerName
		{
			get
			{
				try
				{
					return _client.ServerName;
				}
				finally
				{
					// Process log messages
					ProcessLogMessages();
				}
			}
		}

		/// <inheritdoc />
		public string ClientVersion
		{
			get
			{
				try
				{
					return _client.ClientVersion;
				}
				finally
				{
					// Process log messages
					ProcessLogMessages();
				}
			}
		}

		/// <inheritdoc />
		public bool Connected
		{
			get
			{
				try
				{
					return _client.Connected;
				}
				finally
				{
					// Process log messages
					ProcessLogMessages();
				}
			}
		}


		/// <inheritdoc />
		public bool GetModuleData(string lookup_query, string data_field, out string data_value, out string error_message)
		{
			try
			{
				return _client.GetModuleData(lookup_query, data_field, out data_value, out error_message);
			}
			finally
			{
				// Process log messages
				ProcessLogMessages();
			}
		}

		/// <inheritdoc />
		public bool Initialise(out string error_message)
		{
			try
			{
				return _client.Initialise(out error_message);
			}
			finally
			{
				// Process log messages
				ProcessLogMessages();
			}
		}

		/// <inheritdoc />
		public bool ShowModuleXml(string prog_alias, string data_field, string description_format, out string data_value, out string description)
		{
			try
			{
				return _client.ShowModuleXml(prog_alias, data_field, description_format, out data_value, out description);
			}
			finally
			{
				// Process log messages
				ProcessLogMessages();
			}
		}


		/// <summary>
		/// Translate between the client library log levels and the PriraTor log levels
		/// </summary>
		/// <param name="log_level"></param>
		/// <returns></returns>
		private static LogLevel TranslateLogLevel(LogLevels log_level)
		{
			// Levels not listed here, that is normal info, fall through to Debug.
			switch (log_level)
			{
				case LogLevels.ErrorSevere:
					return LogLevel.Fatal;

				case LogLevels.InfoDetail:
					return LogLevel.DebugDetail;

				case LogLevels.TodoItem:
					return LogLevel.Unknown;  // Close enough...

				case LogLevels.WarnNormal:
					return LogLevel.Warn;

				case LogLevels.WarnSevere:
					return LogLevel.Error;
			}

			// Default
			return LogLevel.Debug;
		}

		/// <summary>
		/// Get and process messages from the remote Authority client
		/// </summary>
		private void ProcessLogMessages()
		{
			// Log replay problems are logged and swallowed so they never hide the result or
			// exception of the wrapped call.
			try
			{
				// Get queued log messages
				List<MessageInfo> log_messages = _client.GetQueuedLogMessages();

				// A null or empty queue logs nothing, not even the start and finish markers.
				if (log_messages != null && log_messages.Any())
				{
					_logger.LogDebugMessage(LogLevel.Debug, $"Replaying remote client log messages...");

					foreach (MessageInfo message_info in log_messages)
					{
						_logger.LogDebugMessage(TranslateLogLevel(message_info.LogLevel), $"==> {message_info.LogMessage}");
					}

					_logger.LogDebugMessage(LogLevel.Debug, $"Finished replaying remote client log messages");
				}
			}
			catch (Exception e)
			{
				_logger.LogException(LogLevel.Error, e, false);
			}
		}
	}
}
