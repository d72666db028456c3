/*
 * Lets an operator pick linked records for a field, keeping their descriptions as the displayed
 * value and their references as hidden data. At design time, SettingDefinitions registers a
 * read-only setting that holds the serialized module list and a hidden form-position setting. It
 * also hooks OnSettingBrowsing, so the browse button opens a module configuration form and its
 * result is written back through ModuleCollection.WriteToString. At run time, ShowBrowseDialog
 * gets a session and parses that module list. It splits the field's current values back into
 * arrays, hands them to the links form, and rewrites both value lists only when the form is
 * confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PriraTor.Connectors.CivicaAuthority.UI.WinForms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;

namespace PriraTor.Connectors.CivicaAuthority.Client.Actions
{
    [ActionDescriptor("BrowseModuleEntityLinks", "Choose Module Links", Description = "Choose module links for MicroFocus Content Manager.")]
    class BrowseModuleEntityLinks : IKfiBrowse
    {
        /// <summary>
        /// Separates references in the hidden value, which is always written with one trailing
        /// delimiter after the last reference.
        /// </summary>
        private const string REFERENCE_DELIMITER = ",";
        /// <summary>
        /// Separates descriptions in the displayed value; the same text also separates the five
        /// parts of a serialized Module.
        /// </summary>
        private const string DESCRIPTION_DELIMITER = " || ";
        /// <summary>
        /// Setting key for the serialized module list; it is read here and again by
        /// ShowBrowseDialog.
        /// </summary>
        private const string LINK_MODULES = "LinkModules";
        /// <summary>
        /// Setting key for the hidden setting whose object is handed to the links form.
        /// </summary>
        private const string FORM_POSITION = "FormPosition";

        private readonly Connector _connector;

        public BrowseModuleEntityLinks(Connector connector)
        {
            _connector = connector ?? throw new ArgumentNullException(nameof(connector));
        }

        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            // Because the setting is read-only, its value changes only through OnSettingBrowsing
            // assigning e.NewValue.
            setting_definitions.AddBrowseSetting(LINK_MODULES, "Link Modules", "Configure the Modules that will be made available to the operator when using the Enquiry Function 'Choose Links'."
                 , ConnectorBrowseButtons.Browse, ConnectorEditModes.ReadOnly, "", "", "");

            setting_definitions.AddTextSetting(FORM_POSITION, "Form Position");
            // Hidden from the operator; ShowBrowseDialog passes the setting object itself to the
            // links form.
            setting_definitions[FORM_POSITION].Visible = false;
            setting_definitions.SettingBrowsing += OnSettingBrowsing;
            return true;
        }

        private void OnSettingBrowsing(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                // Browse events for any other setting fall through untouched.
                if (e.CurrentSetting.Id == LINK_MODULES)
                {
                    // Get the existing parameter value.
                    var parameter_value = e.CurrentSetting.Value;

                    e.Context.LogDebugMessage(Sdk.Core.LogLevel.Debug3, "Passing existing value: " + parameter_value);

                    // A parse failure is only logged: the form still opens with whichever modules
                    // did parse, and with an empty list for empty input.
                    if (!ModuleCollection.TryParse(parameter_value, out var modules, out var error_message))
                    {
                        e.Context.LogDebugMessage(Sdk.Core.LogLevel.Debug1, "Link Modules parameter is invalid: " + error_message);
                        e.Context.LogDebugMessage(Sdk.Core.LogLevel.Debug1, "Parameter value = " + parameter_value);

                    }

                    e.Context.LogDebugMessage(Sdk.Core.LogLevel.Debug3, "Showing ConfigureModules_Form");

                    using (var modules_form = new ConfigureModules_Form(e.Context))
                    {
                        // The form takes the collection by ref and may replace it; when it returns
                        // false, e.NewValue is never set and the stored value stays as it was.
                        if (modules_form.ShowDialog(ref modules))
                        {
                            e.Context.LogDebugMessage(Sdk.Core.LogLevel.Debug3, "New parameter value: " + modules.WriteToString());
                            e.NewValue = modules.WriteToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                e.Context.LogException(Sdk.Core.LogLevel.Error, ex);
                e.Context.LogUserErrorMessage("Browse setting exception: " + ex.Message);
                // Cancelling tells the caller to discard the browse after an exception.
                e.Cancel = true;
            }
        }

        public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data)
        {
            // The field keeps its references apart from the display text, in hidden_values.
            returns_hidden_data = true;

            return ActionResult.Continue;
        }

        public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
        {
            field_type = KfiFieldTypes.Text;
            return ActionResult.Continue;
        }

        public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            // Values come only from the interactive dialog in ShowBrowseDialog.
            throw new NotSupportedException();
        }

        public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            // Get a session to make requests with.
            if (!_connector.GetOrCreateSession(context, connection_settings, out var session))
                return ActionResult.Abort;

            try
            {
                // Both keys are the ones registered in SettingDefinitions.
                var module_setting_value = kfi_field_settings[LINK_MODULES].Value;
                var form_position_setting = kfi_field_settings[FORM_POSITION];

                // An empty value would parse as a valid, empty collection, so it is rejected here
                // before TryParse is called.
                if (string.IsNullOrEmpty(module_setting_value))
                {
                    context.LogDebugMessage(Sdk.Core.LogLevel.Debug1, "Link Modules parameter must have a value");
                    context.LogUserErrorMessage("Link Modules parameter must have a value.");
                    return ActionResult.Abort;
                }

                // Unlike the design-time path, a partly invalid module list aborts here.
                if (!ModuleCollection.TryParse(module_setting_value, out var modules, out var error_message))
                {
                    context.LogDebugMessage(Sdk.Core.LogLevel.Debug1, "Link Modules parameter is invalid: " + error_message);
                    context.LogUserErrorMessage("Link Modules parameter is invalid: " + error_message);
                    return ActionResult.Abort;
                }

                using (var links_form = new ChooseLinks_Form(context, session))
                {
                    // Only the first entry of each list is used, because the field stores one
                    // combined string.
                    var existing_hidden_value = hidden_values.FirstOrDefault();
                    string[] existing_values = null;

                    if (!string.IsNullOrEmpty(existing_hidden_value))
                    {
                        context.LogDebugMessage(Sdk.Core.LogLevel.Debug3, "Extracting link references from hidden field value");
                        var references = Regex.Replace(existing_hidden_value, Regex.Escape(REFERENCE_DELIMITER) + "$", "", RegexOptions.IgnoreCase);    // Last character of hidden data is a comma, creating a false split.
                        // StringSplitOptions.None keeps empty pieces; for example, "A1,B2," has
                        // its one trailing comma removed and then splits into ["A1", "B2"].
                        existing_values = references.Split(new string[] { REFERENCE_DELIMITER }, StringSplitOptions.None);
                    }

                    var existing_display_str = display_values.FirstOrDefault();
                    string[] existing_descriptions = null;

                    if (!string.IsNullOrEmpty(existing_display_str))
                    {
                        context.LogDebugMessage(Sdk.Core.LogLevel.Debug3, "Extracting link descriptions from field value");
                        // Regex.Escape is needed because "|" is the alternation operator; without
                        // escaping, the pattern would not match the literal delimiter at the end.
                        var descriptions = Regex.Replace(existing_display_str, Regex.Escape(DESCRIPTION_DELIMITER) + "$", "", RegexOptions.IgnoreCase);
                        existing_descriptions = descriptions.Split(new string[] { DESCRIPTION_DELIMITER }, StringSplitOptions.None);
                    }

                    // Both arrays are null when the field is empty; the form may replace either
                    // one through ref.
                    if (links_form.ShowDialog(context, form_position_setting, context.OwnerWindow, modules, ref existing_descriptions, ref existing_values))
                    {
                        display_values.Clear();
                        // A null array is written as an empty string; for example, ["Smith",
                        // "Jones"] becomes "Smith || Jones".
                        display_values.Add(string.Join(DESCRIPTION_DELIMITER, existing_descriptions ?? new string[] { }));
                        context.LogDebugMessage(Sdk.Core.LogLevel.Debug3, "New field value: " + display_values[0]);

                        hidden_values.Clear();
                        // The trailing delimiter is always added, so ["A1", "B2"] becomes
                        // "A1,B2,", and an empty selection becomes a lone ",".
                        hidden_values.Add(string.Join(REFERENCE_DELIMITER, existing_values ?? new string[] { }) + REFERENCE_DELIMITER);
                        context.LogDebugMessage(Sdk.Core.LogLevel.Debug3, "New hidden field value: " + hidden_values[0]);

                        return ActionResult.Continue;
                    }

                    context.LogDebugMessage(Sdk.Core.LogLevel.Debug3, "User cancelled form");
                    // On cancel, both value lists are left exactly as they were passed in.
                    return ActionResult.Cancel;
                }
            }
            catch (Exception e)
            {
                context.LogException(Sdk.Core.LogLevel.Error, e);
                context.LogUserErrorMessage("Browse module links exception: " + e.Message);
                // Any failure while parsing or showing the form ends the action without changing
                // the field.
                return ActionResult.Abort;
            }
        }
    }
}
