// Stand-in for the Authority client program's .NET API. Its database is the XML file named by the
// environment variable AUTHDRIX_DATA:
// <authority user="..." server="..."><table name="AUPRPARC" module="MP"><row><PCL_NUM>87</PCL_NUM>...</row></table></authority>
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AuthDRIX
{
    public class AuthorityAPI
    {
        private const string DATA_VARIABLE = "AUTHDRIX_DATA";
        private const string USER_CANCELLED = "-5";
        private const string NAVIGATION_FAILED = "-17";

        /// <summary>
        /// A lookup such as AUPRPARC.PCL_NUM=87 or AUPRPARC.PCL_NUM='87'.
        /// </summary>
        private static readonly Regex LOOKUP_REGEX = new Regex(@"^\s*(?<table>\w+)\.(?<column>\w+)\s*=\s*(?:'(?<value>[^']*)'|(?<value>\S*))\s*$");

        private readonly XElement _database;

        public AuthorityAPI()
        {
            var path = Environment.GetEnvironmentVariable(DATA_VARIABLE);
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException(DATA_VARIABLE + " is not set; it must name the Authority database XML file.");
            if (!File.Exists(path))
                throw new FileNotFoundException("The Authority database that " + DATA_VARIABLE + " names does not exist: " + path, path);
            _database = XElement.Load(path);
        }

        public string UserName => (string)_database.Attribute("user") ?? "";

        public string DBServerName => (string)_database.Attribute("server") ?? "";

        public bool IsActive() => UserName != "";

        /// <summary>
        /// Returns data_field of the first row that the lookup matches.
        /// </summary>
        public string GetModuleData(string lookup_query, string data_field)
        {
            var match = LOOKUP_REGEX.Match(lookup_query ?? "");
            if (!match.Success)
                throw new ArgumentException("The lookup query must have the form TABLE.COLUMN=VALUE: " + lookup_query);

            var table = match.Groups["table"].Value;
            var column = match.Groups["column"].Value;
            var value = match.Groups["value"].Value;
            var row = _database.Elements("table").Where(t => (string)t.Attribute("name") == table).Elements("row")
                .FirstOrDefault(r => (string)r.Element(column) == value)
                ?? throw new InvalidOperationException($"No {table} record has {column}={value}.");
            var field = row.Element(data_field)
                ?? throw new InvalidOperationException($"The {table} record has no field {data_field}.");
            return field.Value;
        }

        /// <summary>
        /// Shows the module's records for the user to choose one, and returns it as
        /// &lt;root&gt;&lt;COLUMN&gt;value&lt;/COLUMN&gt;...&lt;/root&gt;, or a status code.
        /// </summary>
        public string ShowModuleXML(string prog_alias, string data_source)
        {
            var table = _database.Elements("table").FirstOrDefault(t => (string)t.Attribute("module") == prog_alias);
            if (table == null) return NAVIGATION_FAILED;

            using (var window = new ModuleWindow(prog_alias, table.Elements("row").ToList()))
            {
                if (window.ShowDialog() != DialogResult.OK || window.SelectedRow == null) return USER_CANCELLED;
                return new XElement("root", window.SelectedRow.Elements()).ToString(SaveOptions.DisableFormatting);
            }
        }
    }
}

namespace Interop.AuthDRIX
{
    /// <summary>
    /// Stand-in for the COM interop interface of the Authority client program.
    /// </summary>
    public interface AuthorityAPI
    {
        string UserName { get; }
        string DBServerName { get; }
        bool IsActive();
        string GetModuleData(ref object lookup_query, ref object data_field);
        object ShowModuleXML(ref string prog_alias, ref string selection_method);
    }

    /// <summary>
    /// Stand-in for the COM class; it hands each call on to the .NET API.
    /// </summary>
    public class AuthorityAPIClass : AuthorityAPI
    {
        private readonly global::AuthDRIX.AuthorityAPI _api = new global::AuthDRIX.AuthorityAPI();

        public string UserName => _api.UserName;

        public string DBServerName => _api.DBServerName;

        public bool IsActive() => _api.IsActive();

        public string GetModuleData(ref object lookup_query, ref object data_field) => _api.GetModuleData((string)lookup_query, (string)data_field);

        public object ShowModuleXML(ref string prog_alias, ref string selection_method) => _api.ShowModuleXML(prog_alias, selection_method);
    }
}
