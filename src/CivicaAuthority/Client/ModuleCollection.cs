using System;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.Connectors.CivicaAuthority.Client
{
    /// <summary>
    /// A list of modules stored as one setting string, with each module's text separated by " |||
    /// ". Module fields use " || ", so the longer delimiter must be split first.
    /// </summary>
    public class ModuleCollection
    {
        private const string DELIMITER = " ||| ";

        public List<Module> Items { get; set; }

        internal ModuleCollection() { }

        /// <summary>Attempt to parse a string into a ModuleCollection.</summary>
        /// <param name="content">The string to parse</param>
        /// <param name="modules">If the parse was successful this is set to the parsed modules. If the parse was 
        /// unsuccessful then this is set to an empty collection.</param>
        /// <param name="error_message">A message describing any error that caused the parse to fail.</param>
        /// <returns>True if the parse was successful, otherwise false.</returns>
        public static bool TryParse(string content, out ModuleCollection modules, out string error_message)
        {
            // Null or empty content parses to an empty collection and is treated as valid.
            var is_valid = true;
            modules = new ModuleCollection();
            modules.Items = new List<Module>();
            error_message = "";

            try
            {
                if (!string.IsNullOrEmpty(content))
                {
                    // Empty entries are dropped, so "A ||| ||| B" yields two modules.
                    var link_strings = content.Split(new string[] { DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                    modules.Items = new List<Module>(link_strings.Length);
                    var error_messages = new List<string>();

                    for (var i = 0; i < link_strings.Length; i++)
                    {
                        // Invalid modules are skipped but still make the whole parse fail. The
                        // error names each one by its 1-based position, e.g. "Module #2 - ...".
                        if (Module.TryParse(link_strings[i], out var module, out var error))
                        {
                            modules.Items.Add(module);
                        }
                        else
                        {
                            error = $"Module #{i + 1} - {error}";
                            error_messages.Add(error);
                            is_valid = false;
                        }
                    }

                    if (!is_valid && error_messages.Any())
                    {
                        error_message = string.Join("; ", error_messages);
                    }
                }
            }
            catch (Exception e)
            {
                error_message = e.Message;
                is_valid = false;
            }

            return is_valid;
        }

        /// <summary>
        /// This is the inverse of TryParse, as long as no field contains a delimiter.
        /// </summary>
        public string WriteToString()
        {
            var module_strings = Items.Select(module => module.WriteToString());
            return string.Join(DELIMITER, module_strings);
        }
    }
}
