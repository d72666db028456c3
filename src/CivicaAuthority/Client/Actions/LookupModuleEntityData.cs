/*
 * Fills a field with values read from a single module lookup. The query comes from settings after
 * placeholder replacement. The return field is either a plain field name or a template containing
 * {Name} tokens. Each name is fetched separately through session.Client.GetModuleData, and the
 * results are substituted into the template to form one display value. No hidden data is produced,
 * and if any lookup fails the original display values are put back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PriraTor.Connectors.CivicaAuthority.UI.WinForms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.CivicaAuthority.Client.Actions
{
    [ActionDescriptor("LookupModuleEntityData", "Lookup Module Entity Data", Description = "Lookup module entity's data.")]
    class LookupModuleEntityData : IKfiBrowse
    {
        private const string LOOKUP_QUERY = "LookupQuery";
        private const string RETURN_FIELD = "ReturnField";

        #region Private Members
        private readonly Connector _connector;

        /// <summary>
        /// Captures the non-empty text between braces; "{ASS_NUM} - {NAME}" yields the names
        /// ASS_NUM and NAME.
        /// </summary>
        private static readonly Regex RETURN_FORMAT_REGEX = new Regex(@"\{([^\}]+)\}");
        #endregion

        public LookupModuleEntityData(Connector connector)
        {
            _connector = connector ?? throw new ArgumentNullException(nameof(connector));
        }

        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            // Placeholders in this text are resolved by context.ReplacePlaceholders each time the
            // dialog runs.
            setting_definitions.AddTextSetting(LOOKUP_QUERY, "Lookup Query", "Enter the lookup query. For example, 'AUPRPARC.PCL_NUM=87' finds a property using property number 87.");

            // This value may also be a template such as "{A} ({B})"; it is never passed through
            // placeholder replacement.
            setting_definitions.AddTextSetting(RETURN_FIELD, "Return Field", "Enter the field to return from lookup. For example, 'ASS_NUM' returns the asset number value.");

            return true;
        }

        public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data)
        {
            // Only display_values is written; hidden_values is never touched by this action.
            returns_hidden_data = false;

            return ActionResult.Continue;
        }

        public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
        {
            field_type = KfiFieldTypes.Text;
            return ActionResult.Continue;
        }

        public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            // A value is produced only by ShowBrowseDialog.
            throw new NotSupportedException();
        }

        public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            // Get a session to make requests with.
            if (!_connector.GetOrCreateSession(context, connection_settings, out var session))
                return ActionResult.Abort;

            try
            {
                // Get the lookup query from settings and lookup from session.
                var lookup_query = context.ReplacePlaceholders(kfi_field_settings[LOOKUP_QUERY].Value);

                // The check runs on the text after placeholder replacement, so it is the resolved
                // text that must be non-empty.
                if (string.IsNullOrEmpty(lookup_query))
                {
                    context.LogDebugMessage(Sdk.Core.LogLevel.Debug1, "Lookup Query parameter must have a value");
                    context.LogUserErrorMessage("Lookup Query parameter must have a value.");
                    return ActionResult.Abort;
                }

                var return_field = kfi_field_settings[RETURN_FIELD].Value;

                if (string.IsNullOrEmpty(return_field))
                {
                    context.LogDebugMessage(Sdk.Core.LogLevel.Debug1, "Return Field parameter must have a value");
                    context.LogUserErrorMessage("Return Field parameter must have a value.");
                    return ActionResult.Abort;
                }

                var return_fields = new List<string>();

                // When any token is present, only the token names are looked up and the text
                // outside the braces stays literal; otherwise the whole string is one field name.
                if (RETURN_FORMAT_REGEX.IsMatch(return_field))
                {
                    foreach (Match match in RETURN_FORMAT_REGEX.Matches(return_field))
                    {
                        return_fields.Add(match.Groups[1].Value);
                    }
                }
                else
                {
                    return_fields.Add(return_field);
                }

                // A copy is taken before the list is cleared, so a failed lookup can restore the
                // original values.
                var display_values_backup = display_values.ToList();
                Dictionary<string, string> results = new Dictionary<string, string>();
                display_values.Clear();

                foreach (var return_field_item in return_fields)
                {
                    // Each name triggers its own request with the same query, so a template with
                    // three tokens makes three calls.
                    if (session.Client.GetModuleData(lookup_query, return_field_item, out var value, out var error_message))
                    {
                        context.LogDebugMessage(LogLevel.Debug3, "Executing GetModuleData: LookupQuery='" + lookup_query + "' ReturnField='" + return_field_item + "'");
                        context.LogDebugMessage(Sdk.Core.LogLevel.Debug3, "New field value: " + value);
                        // A name that appears twice, e.g. "{A}{A}", is looked up twice and keeps
                        // the last value.
                        results[return_field_item] = value;
                    }
                    else
                    {
                        context.LogDebugMessage(Sdk.Core.LogLevel.Debug1, "Lookup Value failed: " + error_message);
                        context.LogUserErrorMessage("Lookup Value failed: " + error_message);
                        // Values from any earlier successful lookups are discarded along with the
                        // partial result.
                        display_values.AddRange(display_values_backup);
                        return ActionResult.Abort;
                    }
                }

                // Every token key exists in results, because the same regex built return_fields
                // and every lookup succeeded; with ASS_NUM=42 and PCL_NUM=87, "{ASS_NUM}
                // ({PCL_NUM})" becomes "42 (87)".
                var output_value = RETURN_FORMAT_REGEX.IsMatch(return_field)
                    ? RETURN_FORMAT_REGEX.Replace(return_field, match =>
                    {
                        var key = match.Groups[1].Value;
                        return results[key];
                    })
                    : results[return_field];

                // The field ends up with exactly one display value.
                display_values.Add(output_value);
                return ActionResult.Continue;
            }
            catch (Exception e)
            {
                context.LogException(Sdk.Core.LogLevel.Error, e);
                context.LogUserErrorMessage("Browse module links exception: " + e.Message);
                return ActionResult.Abort;
            }
        }
    }
}
