using PriraTor.Connectors.Sdk.Core;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;


namespace PriraTor.Connectors.CivicaAuthority.Library
{
	/// <summary>
	/// A wrapper for the (AuthDrix) Authority API DotNet client
	/// </summary>
	public class AuthorityDotNetClient : IAuthorityClient
	{
		/// <summary>
		/// The <see cref="AuthDRIX.AuthorityAPI"/> instance
		/// </summary>
		private AuthDRIX.AuthorityAPI _authority;

		/// <summary>
		/// The client folder if known
		/// </summary>
		private String _authorityClientFolder;


		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="logger"></param>
		public AuthorityDotNetClient(ILogger logger)
		{
			Logger = logger;
		}


		/// <inheritdoc />
		public ILogger Logger { get; set; }

		/// <inheritdoc />
		public string UserName
		{
			get
			{
				return _authority.UserName;
			}
		}

		/// <inheritdoc />
		public String ServerName
		{
			get { return _authority.DBServerName; }
		}

		/// <inheritdoc />
		public string ClientVersion { get; private set; }

		/// <inheritdoc />
		public bool Connected
		{
			get
			{
				return _authority.IsActive();
			}
		}


		/// <inheritdoc />
		public bool Initialise(out string error_message)
		{
			error_message = "";

			try
			{
				// The resolver is attached only for the duration of creating the client, so
				// assembly loads elsewhere in the process are not redirected.
				AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolve;

				Initialise();

				// we're done
				return true;
			}
			catch (Exception e)
			{
				Logger.LogException(LogLevel.Error, e, true);
				error_message = e.Message;

				return false;
			}
			finally
			{
				// Detaching in finally keeps the handler from staying registered when creation
				// throws.
				AppDomain.CurrentDomain.AssemblyResolve -= AssemblyResolve;
			}
		}

		/// <summary>
		/// Resolves the AuthDRIX client assembly from the folders on the PATH, and its dependencies from the same folder
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private Assembly AssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				Logger.LogDebugMessage(LogLevel.DebugDetail, "AssemblyResolve(): Name='" + args.Name + "' RequestingAssembly='" + args.RequestingAssembly?.FullName + "'");

				// What assembly is being requested?
				AssemblyName aname = new AssemblyName(args.Name);

				// Only the client executable itself is searched for along PATH; the first PATH
				// folder that holds it wins, and that folder is remembered for resolving its
				// dependencies afterwards.
				if (aname.Name == "AuthDRIX")
				{
					// Look along PATH...
					string[] path = Environment.GetEnvironmentVariable("PATH").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

					foreach (string p in path)
					{
						string file = Path.Combine(p, aname.Name + ".exe");

						if (File.Exists(file))
						{
							Logger.LogDebugMessage(LogLevel.Debug, "Loading assembly: " + file);

							_authorityClientFolder = p;

							return Assembly.LoadFrom(file);
						}
					}
				}
				else if (!string.IsNullOrEmpty(_authorityClientFolder))
				{
					// Try loading from the same path we were able to find the folder
					string file = Path.Combine(_authorityClientFolder, aname.Name + ".dll");

					if (File.Exists(file))
					{
						Logger.LogDebugMessage(LogLevel.Debug, "Loading dependency assembly: " + file);

						return Assembly.LoadFrom(file);
					}
				}
			}
			catch (Exception e)
			{
				Logger.LogException(LogLevel.Error, e, true);
			}

			// Returning null lets the runtime carry on with its normal resolution failure instead
			// of this handler throwing.
			return null;
		}

		/// <summary>
		/// Creates the Authority API instance and reads the client version
		/// </summary>
		private void Initialise()
		{
			_authority = new AuthDRIX.AuthorityAPI();

			try
			{
				Logger.LogDebugMessage(LogLevel.DebugDetail, "Getting file version info");

				// CodeBase is a file URI, so it is converted to a local path before reading the
				// file version.
				string path = new Uri(_authority.GetType().Assembly.CodeBase).LocalPath;

				ClientVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion;
			}
			catch (Exception e)
			{
				// A missing version is logged as a warning only; the client still counts as
				// initialised, with ClientVersion left null.
				Logger.LogException(LogLevel.Warn, e, false);
				ClientVersion = null;
			}
		}

		/// <inheritdoc />
		public bool GetModuleData(string lookup_query, string data_field, out string data_value, out string error_message)
		{
			bool bret_val = false;
			error_message = "";
			data_value = "";

			try
			{
				// On failure the exception message is handed back to the caller instead of being
				// logged here.
				data_value = _authority.GetModuleData(lookup_query, data_field);

				bret_val = true;
			}
			catch (Exception e)
			{
				error_message = e.Message;
				bret_val = false;
			}
			return bret_val;
		}


		/// <inheritdoc />
		public bool ShowModuleXml(string prog_alias, string data_field, string description_format, out string data_value, out string description)
		{
			bool bret_val = false;
			data_value = "";
			// On cancellation or failure the caller gets the format string back with its
			// placeholders untouched.
			description = description_format;

			try
			{
				string data_source = "";

				// Execute the remote dialog command
				string api_xml_result = _authority.ShowModuleXML(prog_alias, data_source);

				// The result may be an error code, such as -5 (AOTS_USER_CANCELLED), -17 (AOTS_NAVIGATION_FAILED) or -18 (AOTS_DIALOG_FAILED)
				int error_code;

				// Any result that parses as a whole number is treated as a status code rather than
				// XML, so no value is returned.
				if (int.TryParse(api_xml_result, out error_code))
				{
					Logger.LogDebugMessage(LogLevel.Warn, "User canceled dialog, or the dialog failed to display. Result=" + api_xml_result);
					// Abort things
					bret_val = false;
				}
				else
				{
					Logger.LogDebugMessage(LogLevel.DebugDetail, api_xml_result);

					XmlNode result_node = FindNodeInXmlResult(api_xml_result, data_field);

					if (result_node != null)
					{
						data_value = ReplaceNewLineCharacters(result_node.InnerText, " ");

						Logger.LogDebugMessage(LogLevel.DebugDetail, "Found data field: " + data_field + " = " + data_value);

						bret_val = true;
					}
					else
					{
						Logger.LogDebugMessage(LogLevel.Warn, "Unable to locate data field: " + data_field);
						Logger.LogDebugMessage(LogLevel.Warn, "XML content = " + api_xml_result);
						bret_val = false;
					}

					// Update the description, which may contain placeholders
					MatchCollection matches = Regex.Matches(description_format, @"\[[A-Z0-9_]+\]", RegexOptions.IgnoreCase);

					description = description_format;

					if (matches != null && matches.Count > 0)
					{
						foreach (Match match in matches)
						{
							XmlNode description_node = FindNodeInXmlResult(api_xml_result, match.Value.Trim(new char[] { '[', ']' }));

							if (description_node != null)
							{
								Logger.LogDebugMessage(LogLevel.Debug, "Found placeholder " + match.Value + " node");

								string value = ReplaceNewLineCharacters(description_node.InnerText, " ");

								description = description.Replace(match.Value, value);
							}
							else
							{
								Logger.LogDebugMessage(LogLevel.Warn, "Unable to find placeholder " + match.Value + " node");

								// An unmatched placeholder is removed, so "Ref [X]" becomes "Ref "
								// when X is absent.
								description = description.Replace(match.Value, "");
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.LogException(LogLevel.Error, e, false);
				bret_val = false;
			}

			return bret_val;
		}

		/// <summary>
		/// Locate the given xml node and return the value as a string.
		/// </summary>
		/// <param name="xml_result"></param>
		/// <param name="local_name"></param>
		/// <returns></returns>
		private XmlNode FindNodeInXmlResult(string xml_result, string local_name)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml_result);

			// Throws if the document has no element named root; callers catch this and report
			// failure.
			foreach (XmlNode node in doc["root"].ChildNodes)
			{
				// The element name comparison ignores case.
				if (String.Compare(node.LocalName, local_name, true) == 0)
				{
					return node;
				}
			}

			return null;
		}

		/// <summary>
		/// Replaces runs of new line characters with the given string
		/// </summary>
		/// <param name="input_string"></param>
		/// <param name="replace_with"></param>
		/// <returns></returns>
		internal static string ReplaceNewLineCharacters(string input_string, string replace_with)
		{
			// Repetitive delims will be treated as one
			if (!string.IsNullOrEmpty(input_string))
			{
				// Windows line breaks go first, so "a\r\n\r\nb" becomes "a b" rather than getting
				// one replacement per character.
				input_string = Regex.Replace(input_string, @"(\r\n)+", replace_with);
				// Any leftover lone carriage returns or line feeds, in runs, are collapsed the
				// same way.
				input_string = Regex.Replace(input_string, @"(\r|\n)+", replace_with);
			}

			return input_string;
		}
	}
}
