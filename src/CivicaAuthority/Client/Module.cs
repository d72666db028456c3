/*
 * Represents one module entry as text: five parts joined by " || " in the fixed order DisplayName,
 * ProgramAlias, PrefixCode, DataField, Description. TryParse reads the parts back by position and
 * stops at the first missing or empty part. WriteToString joins them in the same order.
 */
using System;

namespace PriraTor.Connectors.CivicaAuthority.Client
{
    public class Module
    {
        /// <summary>
        /// ModuleCollection first splits on " ||| ", which does not contain this text, so each
        /// piece it passes here is one module.
        /// </summary>
        private const string DELIMITER = " || ";

        public string DisplayName { get; set; }
        internal string ProgramAlias { get; set; }
        internal string PrefixCode { get; set; }
        internal string DataField { get; set; }
        internal string Description { get; set; }

        public Module() { }

        public static bool TryParse(string content, out Module module, out string error_message)
        {
            var is_valid = true;
            // The module is returned even on failure, with any parts read before the failing one
            // already filled in.
            module = new Module();
            error_message = "";

            try
            {
                if (string.IsNullOrEmpty(content))
                {
                    error_message = "Unable to parse null string";
                    is_valid = false;
                }

                string[] arr = null;

                if (is_valid)
                {
                    // None keeps empty pieces, so positions stay fixed; "Parcels || PRG || AU ||
                    // PCL_NUM || Property parcels" fills all five parts, and any pieces beyond the
                    // fifth are ignored.
                    arr = content.Split(new string[] { DELIMITER }, StringSplitOptions.None);
                }

                if (is_valid)
                {
                    // Each later check runs only if all earlier ones passed, so error_message
                    // names just the first bad part.
                    if ((arr.Length < 1) || string.IsNullOrEmpty(arr[0]))
                    {
                        error_message = "Parameter is invalid: 'DisplayName'";
                        is_valid = false;
                    }
                    else
                    {
                        module.DisplayName = arr[0];
                    }
                }

                if (is_valid)
                {
                    if ((arr.Length < 2) || string.IsNullOrEmpty(arr[1]))
                    {
                        error_message = "Parameter is invalid: 'ProgramAlias'";
                        is_valid = false;
                    }
                    else
                    {
                        module.ProgramAlias = arr[1];
                    }
                }

                if (is_valid)
                {
                    if ((arr.Length < 3) || string.IsNullOrEmpty(arr[2]))
                    {
                        error_message = "Parameter is invalid: 'PrefixCode'";
                        is_valid = false;
                    }
                    else
                    {
                        module.PrefixCode = arr[2];
                    }
                }

                if (is_valid)
                {
                    if ((arr.Length < 4) || string.IsNullOrEmpty(arr[3]))
                    {
                        error_message = "Parameter is invalid: 'DataField'";
                        is_valid = false;
                    }
                    else
                    {
                        module.DataField = arr[3];
                    }
                }

                if (is_valid)
                {
                    if ((arr.Length < 5) || string.IsNullOrEmpty(arr[4]))
                    {
                        error_message = "Parameter is invalid: 'Description'";
                        is_valid = false;
                    }
                    else
                    {
                        module.Description = arr[4];
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception turns into a false result with its message, rather than escaping
                // to the caller.
                error_message = "TryParse Exception: " + e.Message;
                is_valid = false;
            }

            return is_valid;
        }

        public string WriteToString()
        {
            string[] strings = new string[]
            {
                DisplayName,
                ProgramAlias,
                PrefixCode,
                DataField,
                Description,
            };

            // string.Join writes a null part as empty text, so a module with a null part produces
            // text that TryParse would reject.
            return string.Join(DELIMITER, strings);
        }
    }
}
