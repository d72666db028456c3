using System;
using System.Diagnostics;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.CivicaAuthority.Library
{
    /// <summary>
    /// Authority .Legacy client class implementation
    /// </summary>
    public class AuthorityLegacyClient : IAuthorityClient
    {
        /// <summary>
        /// This is a reference to the COM interface
        /// </summary>
        private Interop.AuthDRIX.AuthorityAPI _authority;

        /// <summary>
        /// Constructor, initialises an uninitialised instance of the Authority .Legacy client
        /// </summary>
        /// <param name="logger">The Logger (since: prirator 5.0)</param>
        public AuthorityLegacyClient(PriraTor.Connectors.Sdk.Core.ILogger logger)
        {
            // Initialise must be called before UserName, ServerName or Connected are read, because
            // they dereference the COM object that Initialise creates.
            Logger = logger;
        }

        /// <summary>
        /// Returns the logger (since: prirator 5.0)
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Returns the logged-in user's username
        /// </summary>
        public string UserName => _authority.UserName;

        /// <summary>
        /// Return the server that we are logged into
        /// </summary>
        public string ServerName => _authority.DBServerName;

        /// <summary>
        /// Returns the version number of the client software, e.g. 6.3.201.3170
        /// </summary>
        public string ClientVersion { get; private set; }

        /// <summary>
        /// Returns whether the client is logged in to a server
        /// </summary>
        public bool Connected
        {
            get { return _authority.IsActive(); }
        }

        /// <summary>
        /// Creates the COM client instance and reads the client software version
        /// </summary>
        /// <param name="error_message">If initialisation failed will hold an error message</param>
        /// <returns>true if initialisation succeeded or false if it failed</returns>
        public bool Initialise(out string error_message)
        {
            // Returns true even when the version lookup fails, because a missing ClientVersion is
            // not treated as fatal.
            bool result = false;
            error_message = "";

            try
            {
                // Creating the COM class is the step that decides success; any failure here leaves
                // _authority unset and is reported through error_message.
                _authority = new Interop.AuthDRIX.AuthorityAPIClass();

                try
                {
                    // The version is read from the file of the interop assembly's module, so it
                    // reflects the assembly that the runtime resolved for the COM type.
                    string module_path = new Uri(_authority.GetType().Assembly.CodeBase).LocalPath;
                    this.ClientVersion = FileVersionInfo.GetVersionInfo(module_path).FileVersion;
                }
                catch(Exception ex2)
                {
                    Logger.LogException(LogLevel.ErrorNormal, ex2);
                    // A null ClientVersion makes GetClientVersionOrDefault fall back to 0.0, which
                    // turns the name register web form off.
                    ClientVersion = null;
                }

                result = true;
            }
            catch (Exception ex)
            {
                error_message = ex.Message;
                Logger.LogException(LogLevel.ErrorSevere, ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Queries the Authority database using the supplied SQL lookup query and returns the
        /// value for the specified data item (field).
        /// </summary>
        /// <param name="lookup_query">SQL lookup query to perform on Authority</param>
        /// <param name="data_field">The name of the field you wish to return from query</param>
        /// <param name="data_value">The result from the query for the specified field</param>
        /// <param name="error_message">If the query failed will hold an error message</param>
        /// <returns>true if the query succeeded or false if it failed</returns>
        public bool GetModuleData(string lookup_query, string data_field, out string data_value, out string error_message)
        {
            bool result = false;

            error_message = "";
            data_value = "";

            try
            {
                // The COM signature takes its arguments by ref as object, so the strings are boxed
                // into locals first.
                object lookup = lookup_query;
                object field = data_field;

                data_value = _authority.GetModuleData(ref lookup, ref field);

                result = true;
            }
            catch (Exception ex)
            {
                // Failures here are returned to the caller, not logged, and data_value stays
                // empty.
                error_message = ex.Message;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Displays an Authority module in "select" mode (non-modal) then returns the specified data.
        /// </summary>
        /// <param name="prog_alias">The program alias of the Authority module, e.g. MP, NC or NR</param>
        /// <param name="data_field">Data key</param>
        /// <param name="description_format">Description new format</param>
        /// <param name="data_value">Data value</param>
        /// <param name="description">Description</param>
        /// <returns>Returns false if the user did not make a selection, or the Authority dialog failed to display, or raised an exception, otherwise returns true.</returns>
        public bool ShowModuleXml(string prog_alias, string data_field, string description_format, out string data_value, out string description)
        {
            data_value = "";
            // If the call throws before the placeholders are substituted, description keeps the
            // raw format text with its [FIELD] tokens.
            description = description_format;

            try
            {
                string selection_method = "";

                object result = _authority.ShowModuleXML(ref prog_alias, ref selection_method);

                int i_result = 0;

                // A plain integer result is a status code, not XML, and means the dialog was
                // cancelled or could not be shown.
                if (int.TryParse(result.ToString(), out i_result))
                {
                    Logger.LogDebugMessage(LogLevel.ErrorNormal, "User canceled dialog, or the dialog failed to display. Result=" + result.ToString());
                    return false;
                }

                Logger.LogDebugMessage(LogLevel.InfoDetail, result.ToString());

                // The XML is parsed again for every lookup: once for the main field and once per
                // placeholder.
                var nodeMain = FindNodeInXmlResult(result.ToString(), data_field);

                if (nodeMain != null)
                {
                    data_value = ReplaceNewLineCharacters(nodeMain.InnerText, " ");
                    Logger.LogDebugMessage(LogLevel.InfoDetail, "Found data field: " + data_field + " = " + data_value);
                }
                else
                {
                    Logger.LogDebugMessage(LogLevel.ErrorNormal, "Unable to locate data field: " + data_field);
                    Logger.LogDebugMessage(LogLevel.ErrorNormal, "XML content = " + result.ToString());
                }

                // Placeholders are bracketed names made of letters, digits and underscores,
                // matched case-insensitively, e.g. "[NAME] ([ID])".
                var matches = System.Text.RegularExpressions.Regex.Matches(description_format, @"\[[A-Z0-9_]+\]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                description = description_format;

                if (matches != null && matches.Count > 0)
                {
                    foreach (System.Text.RegularExpressions.Match m in matches)
                    {
                        var nodeDesc = FindNodeInXmlResult(result.ToString(), m.Value.Trim(new[] { '[', ']' }));

                        if (nodeDesc != null)
                        {
                            Logger.LogDebugMessage(LogLevel.InfoDetail, "Found placeholder " + m.Value + " node");
                            var placeholder = ReplaceNewLineCharacters(nodeDesc.InnerText, " ");
                            // Replace substitutes every occurrence, so a placeholder that repeats
                            // is filled on its first match, and later matches of the same token
                            // find nothing left to replace.
                            description = description.Replace(m.Value, placeholder);
                        }
                        else
                        {
                            Logger.LogDebugMessage(LogLevel.ErrorNormal, "Unable to find placeholder " + m.Value + " node");
                            // An unknown placeholder is removed rather than left in place, so the
                            // description never shows raw brackets.
                            description = description.Replace(m.Value, "");
                        }
                    }
                }
                // The result depends only on the main data field; missing placeholders do not
                // cause a false return.
                return nodeMain != null;
            }
            catch(Exception ex)
            {
                Logger.LogException(LogLevel.ErrorSevere, ex);
                return false;
            }
        }

        /// <summary>
        /// Only the direct children of the &lt;root&gt; element are searched, and the name
        /// comparison ignores case. The first match wins. If there is no root element,
        /// xmlDoc["root"] is null and this throws.
        /// </summary>
        private System.Xml.XmlNode FindNodeInXmlResult(string xml_result, string local_name)
        {
            var xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.LoadXml(xml_result);

            foreach (System.Xml.XmlNode node in xmlDoc["root"].ChildNodes)
            {
                if (String.Compare(node.LocalName, local_name, true) == 0)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// The replace_with argument is ignored; line breaks always become a single space. A run of
        /// breaks collapses to one space, e.g. "a\r\n\r\nb" becomes "a b". Null or empty input is
        /// returned unchanged.
        /// </summary>
        internal static string ReplaceNewLineCharacters(string input_string, string replace_with)
        {
            if (!String.IsNullOrEmpty(input_string))
            {
                input_string = System.Text.RegularExpressions.Regex.Replace(input_string, @"(\r\n)+", " ");
                input_string = System.Text.RegularExpressions.Regex.Replace(input_string, @"(\r|\n)+", " ");
            }
            return input_string;
        }
    }
}
