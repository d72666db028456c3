/*
 * Lets a user pick a Name Register record and turns the choice into a linked field value: a
 * readable description for display and the record key, prefixed with "NR", as hidden data.
 * ShowBrowseDialog gets a session and picks a constant set depending on whether the register uses
 * the web form. It builds a description format from the optional NarDetails setting and calls
 * SelectNameRegisterEntry, which either runs the web form and then fetches the name and address
 * records, or calls the module XML enquiry. When NarDetails is set, the returned "key || value"
 * description has its empty pairs removed, is tagged as company or person, and is filtered. It is
 * then normalised by FormatNarDescriptionForHpTrim and either appended to or replaces the field's
 * existing values. SettingDefinitions hooks OnSettingBrowsing, so the NarDetails setting is edited
 * through a configuration dialog that reads the NarConfigPath setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using AuthDRIX;
using PriraTor.Connectors.CivicaAuthority.Library;
using PriraTor.Connectors.CivicaAuthority.Library.Extensions;
using PriraTor.Connectors.CivicaAuthority.Library.NameRegister;
using PriraTor.Connectors.CivicaAuthority.UI.Wpf.Views;
using PriraTor.Connectors.CivicaAuthority.UI.WinForms;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Tools;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using Civica.Authority.WebApi;
using Civica.Authority.WebApi.Models;

namespace PriraTor.Connectors.CivicaAuthority.Client.Actions
{
    [ActionDescriptor("BrowseNameRegisterLinks", "Choose Name Register Links", Description = "Choose Name Register links for MicroFocus Content Manager.")]
    internal class BrowseNameRegisterLinks : IKfiBrowse
    {
        /// <summary>
        /// Joins several links inside one display value or one hidden value when the user chooses
        /// Append; unlike FIELDS_DELIMITER it has no surrounding spaces.
        /// </summary>
        private const string MULTI_LINK_DELIMITER = "|||";

        // const NAR values
        private const string FIELD_PAIR_DELIMITER = " || ";
        /// <summary>
        /// Splits the NarDetails setting into per-field entries; each entry is then a pair split by
        /// FIELD_PAIR_DELIMITER, e.g. "A || [X] ||| B || [Y]" gives two entries.
        /// </summary>
        private const string FIELDS_DELIMITER = " ||| ";
        /// <summary>
        /// Prefixed to the selected record key in the hidden value, so key 1234 is stored as
        /// "NR1234".
        /// </summary>
        private const string NAR_PREFIX_CODE = "NR";
        private const string NAR_FIELD_TYPE = "TYPE";
        private const string NAR_FIELD_HONORIFIC = "HONORIFIC";
        private const string NAR_FIELD_GENDER = "GENDER";
        private const string NAR_FIELD_TITLE = "TITLE";
        private const string NAR_COMPANY_TYPE = "COMPANY";
        /// <summary>
        /// Compared case-insensitively with the HONORIFIC value to detect a company, and also used
        /// as the replacement word for a description that ends in CO.
        /// </summary>
        private const string NAR_PERSON_TYPE = "PERSON";
        /// <summary>
        /// Appended as the TYPE value of a company description; FormatNarDescriptionForHpTrim later
        /// expands this trailing CO to COMPANY.
        /// </summary>
        private const string NAR_ABBR_COMPANY = "CO";
        /// <summary>
        /// Appended as the TYPE value of a person description; the trailing letters are later
        /// replaced by PERSON.
        /// </summary>
        private const string NAR_ABBR_PERSON = "PE";

        /// <summary>
        /// Setting id of the configuration file path; it is read when the NarDetails setting is
        /// browsed and is passed to the configuration dialog.
        /// </summary>
        private const string NAR_CONFIG_PATH = "NarConfigPath";
        /// <summary>
        /// Setting id whose value lists the field pairs used to build the description format in
        /// ShowBrowseDialog.
        /// </summary>
        private const string NAR_DETAILS = "NarDetails";

        /// <summary>
        /// Used only to get or create the client session for each browse.
        /// </summary>
        private readonly Connector _connector;

        /// <summary>
        /// Lets ShowBrowseDialog and SelectNameRegisterEntry use the same calls for both back ends,
        /// which differ only in placeholder names and in the key property.
        /// </summary>
        private interface INameRegisterConstants
        {
            /// <summary>
            /// Alternates label and bracketed placeholder separated by "||"; it is used when
            /// NarDetails is empty.
            /// </summary>
            string DescriptionFormat { get; }

            /// <summary>
            /// Names the record property whose value becomes the hidden key.
            /// </summary>
            string DataField { get; }
        }
        
        private class AuthDrixNameRegisterConstants : INameRegisterConstants
        {
            /// <summary>
            /// Passed unchanged, with DataField, to ShowModuleXml when the register does not use
            /// the web form.
            /// </summary>
            public string DescriptionFormat { get; } = "IdNumber||[NAR_NUM]||Surname||[NAM_FAM] [CMP_NME]" +
                                                       "||GivenNames||[NAM_GV1] [NAM_GV2]||Initials||[NAM_INI]" +
                                                       "||Type||[NAM_TTL]";

            public string DataField { get; } = "NAR_NUM";
        }
        
        private class WebApiNameRegisterConstants : INameRegisterConstants
        {
            /// <summary>
            /// Each [Name] is resolved against NameAndAddressData properties by
            /// ReplaceObjectPropertyPlaceholders; e.g. FamilyName "Smith" with an empty FormatName2
            /// gives "Surname||Smith " with a trailing space.
            /// </summary>
            public string DescriptionFormat { get; } = "IdNumber||[Id]||Surname||[FamilyName] [FormatName2]" +
                                                       "||GivenNames||[GivenName1] [GivenName2]||Initials||[Initials]" +
                                                       "||Type||[Title]";

            /// <summary>
            /// Read from the fetched record through GetFormattedObjectPropertyValue to produce
            /// data_value.
            /// </summary>
            public string DataField { get; } = "Id";
        }

        public BrowseNameRegisterLinks(Connector connector)
        {
            // A null connector fails at construction rather than at the first browse.
            _connector = connector ?? throw new ArgumentNullException(nameof(connector));
        }

        /// <summary>
        /// Adds the configuration file setting and the NarDetails setting, then subscribes to
        /// browsing so NarDetails can be filled through a dialog; always reports success.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            setting_definitions.AddBrowseSetting(NAR_CONFIG_PATH, "Location Configuration File",
                "Select the XML configuration file path to be used for applying Location field details",
                ConnectorBrowseButtons.OpenFile, ConnectorEditModes.AllowManualEntry);

            setting_definitions.AddBrowseSetting(NAR_DETAILS, "Location Details",
                "Configure the Location fields to be used",
                ConnectorBrowseButtons.None, ConnectorEditModes.DropDownList);

            setting_definitions.SettingBrowsing += OnSettingBrowsing;

            return true;
        }

        /// <summary>
        /// Reacts only to the NarDetails setting and leaves browsing of other settings untouched.
        /// Any exception is logged, shown to the user and cancels the browse, so the stored value
        /// stays unchanged.
        /// </summary>
        private void OnSettingBrowsing(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                if (e.CurrentSetting.Id == NAR_DETAILS)
                {
                    var field_value = e.CurrentSetting.Value;
                    var config_file_path = e.ActionSettings[NAR_CONFIG_PATH].Value;

                    e.Context.LogDebugMessage(LogLevel.Debug, $"Passing existing value: {field_value}");

                    // A parse failure is only logged; the dialog is still shown with the raw
                    // existing value.
                    if (!ModuleCollection.TryParse(field_value, out var link_fields, out var error_message))
                    {
                        e.Context.LogDebugMessage(LogLevel.Error,
                            $"Link Modules parameter is invalid: {error_message}");
                        e.Context.LogDebugMessage(LogLevel.Error, $"Parameter value = {field_value}");
                    }

                    e.Context.LogDebugMessage(LogLevel.Debug, "Showing ConfigureLocations_Form");

                    using (var form = new ConfigureLocations_Form(e.Context))
                    {
                        // The dialog edits field_value by reference. NewValue is set only when the
                        // dialog returns true, so cancelling keeps the previous setting.
                        if (form.ShowDialog(config_file_path, ref field_value))
                        {
                            e.Context.LogDebugMessage(LogLevel.Debug, "New parameter value: " + link_fields.WriteToString());

                            // give the setting back to SDR
                            e.NewValue = field_value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                e.Context.LogException(LogLevel.Warning, ex);
                e.Context.LogUserErrorMessage("Browse setting exception: " + ex.Message);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Reports hidden data, so the "NR"-prefixed key in hidden_values is stored alongside the
        /// display text.
        /// </summary>
        public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data)
        {
            returns_hidden_data = true;
            return ActionResult.Success;
        }

        public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
        {
            // The display value can hold several descriptions joined by MULTI_LINK_DELIMITER, and
            // it is reported as a memo field.
            field_type = KfiFieldTypes.Memo;
            return ActionResult.Success;
        }

        public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            // Values are produced only through ShowBrowseDialog; calling this path throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns Fail when no session can be obtained or on any exception. It returns Cancel when
        /// the user closes the selection or picks Cancel in the overwrite prompt, and otherwise
        /// Success after updating display_values and hidden_values in place.
        /// </summary>
        public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            // Create a client session
            if (!_connector.GetOrCreateSession(context, connection_settings, out var session))
            {
                return ActionResult.Fail;
            }

            try
            {
                // Chosen by the same NameRegisterUsesWebForm check that SelectNameRegisterEntry
                // makes, so the placeholder names match the selection path used.
                INameRegisterConstants name_constants = GetNameConstants(context, session);

                // fetch the NAR field settings
                var field_settings = kfi_field_settings[NAR_DETAILS].Value;
                string description = "";
                string data_value = "";
                if (!string.IsNullOrEmpty(field_settings))
                {
                    context.LogDebugMessage(LogLevel.Trace, $"Extracting NAR fields");

                    string data_field = name_constants.DataField;

                    // parse the settings - format "DATA_FIELD || MAP_FIELD ||| DATA_FIELD || MAP_FIELD ||| ..."
                    string[] field_configs = field_settings.Split(new string[] { FIELDS_DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                    string format_str = "";

                    // build the format string
                    context.LogDebugMessage(LogLevel.Trace, $"Building format string");
                    // With "NAR_NUM || [NAR_NUM] ||| Surname || [NAM_FAM]", the first entry's
                    // second part "[NAR_NUM]" becomes the key field, and format_str becomes
                    // "NAR_NUM || [NAR_NUM] || Surname || [NAM_FAM]".
                    for (int i = 0; i < field_configs.Length; i++)
                    {
                        // map and value separated by ' || ' 
                        if (i == 0)
                        {
                            // Only the first entry supplies the key. If it has no " || " there is
                            // no index 1, and the resulting exception is caught below and turned
                            // into Fail.
                            data_field = field_configs[i].Split(new string[] { FIELD_PAIR_DELIMITER }, StringSplitOptions.None)[1]; // second value, idx [1]
                            context.LogDebugMessage(LogLevel.Trace, $"Primary Key value: {data_field}");
                        }
                      
                        // add a delimiter if the string isn't empty (to avoid a starting delimiter)
                        string field_delimiter = string.IsNullOrEmpty(format_str) ? "" : FIELD_PAIR_DELIMITER;
                        // Entries are rejoined with the pair delimiter, so the whole format
                        // becomes one flat list of alternating names and values.
                        format_str += $"{field_delimiter}{field_configs[i]}"; // Description in format - "jobTitle || §DUE§jobTitle§/DUE§" 
                    }

                    // remove any square brackets
                    var data_value_to_lookup = Regex.Replace((data_field??""), @"([\[\]])", "", RegexOptions.IgnoreCase);

                    // The brackets have just been stripped from the key field, so "[NAR_NUM]" is
                    // looked up as "NAR_NUM", while format_str keeps its brackets as placeholders.
                    context.LogDebugMessage(LogLevel.Trace, $"Showing Name Register module");
                    var user_selected = SelectNameRegisterEntry(context, session, data_value_to_lookup, format_str,
                        out data_value, out description);
                    context.LogDebugMessage(LogLevel.Debug, $"ShowModuleXml success = {user_selected}");

                    // SelectNameRegisterEntry returns false both for a cancelled form and for a
                    // failed lookup; each is reported here as Cancel.
                    if (!user_selected)
                    {
                        context.LogDebugMessage(LogLevel.Debug, "User cancelled form");
                        return ActionResult.Cancel;
                    }
                    
                    // remove any empty values
                    description = RemoveEmptyFields(context, description, FIELD_PAIR_DELIMITER);


                    // make sure the result has the column type configured so logic and things downstream can use (for example pre-render) it if its there, since we cant override its value down stream our selves
                    // if values from HPT are missing (happens on configuring layouts for TRIM) it causes errors due to layout values missing - so we need to verify the outputs

                    if (IsCompanyFieldsString(context, name_constants, description))
                    {
                        // Empty pairs have already been dropped. For example, "IdNumber || 12 ||
                        // HONORIFIC || Company || TITLE ||  " becomes "IdNumber || 12 || HONORIFIC
                        // || Company". HONORIFIC matches COMPANY, so " || TYPE || CO" is appended
                        // and the HONORIFIC pair is then removed, giving "IdNumber || 12 || TYPE
                        // || CO".
                        context.LogDebugMessage(LogLevel.Debug, "Found Company Type");
                        // found HONORIFIC|||Co, this is to be a company, return CO
                        description = description +
                                      $"{FIELD_PAIR_DELIMITER}{NAR_FIELD_TYPE}{FIELD_PAIR_DELIMITER}{NAR_ABBR_COMPANY}";

                        // remove any empty or excluded values 
                        description = RemoveInvalidFields(context, name_constants, description, FIELD_PAIR_DELIMITER, true);
                    }
                    else
                    {
                        // For a person, GENDER, HONORIFIC and TITLE pairs are kept;
                        // RemoveInvalidFields with false only drops an unpaired trailing element.
                        context.LogDebugMessage(LogLevel.Debug, "Found Person Type");
                        // this is to be a person, return PE
                        description = description +
                                      $"{FIELD_PAIR_DELIMITER}{NAR_FIELD_TYPE}{FIELD_PAIR_DELIMITER}{NAR_ABBR_PERSON}";

                        // remove any empty or excluded values 
                        description = RemoveInvalidFields(context, name_constants, description, FIELD_PAIR_DELIMITER, false);
                    }
                }
                else
                {
                    // Without NarDetails the description is used as returned, with no empty-field
                    // removal and no TYPE pair appended.
                    context.LogDebugMessage(LogLevel.Trace, $"Showing Name Register module");
                    // previous behaviour is to send the format str value as default if the setting isnt configured, only the config is parsed
                    var user_selected = SelectNameRegisterEntry(context, session, name_constants.DataField, name_constants.DescriptionFormat,
                        out data_value, out description);
                    
                    context.LogDebugMessage(LogLevel.Debug, $"ShowModuleXml success = {user_selected}");

                    if (!user_selected)
                    {
                        context.LogDebugMessage(LogLevel.Debug, "User cancelled form");
                        return ActionResult.Cancel;
                    }
                }

                // now add the values to the display_values and hidden_values lists
                context.LogDebugMessage(LogLevel.Debug, "Processing selection");
                // If either value is null, the lists are left as they were but Success is still
                // returned.
                if (description != null && data_value != null)
                {
                    // Defaults to the Overwrite index, so an empty field is filled without asking.
                    int button_idx = 1;

                    // check that we're not overwriting an existing value and warn the user
                    if (!string.IsNullOrEmpty(display_values.FirstOrDefault()))
                    {
                        // we have existing value(s) - ask whether to append or replace
                        var buttons = new List<CustomMessageBoxButton>()
                        {
                            new CustomMessageBoxButton("&Append To", "", true),
                            new CustomMessageBoxButton("&Overwrite", "", true),
                            new CustomMessageBoxButton("&Cancel", "", true)
                        };

                        // The returned index follows the button list order: 0 is Append, 1 is
                        // Overwrite and 2 is Cancel, which the switch below relies on.
                        button_idx = context.FormTools.ShowCustomMessageBox("",
                            "This field already contains a value:", buttons,
                            CustomMessageBoxIcons.Question, 0, 2, context.OwnerWindow);
                    }

                    switch (button_idx)
                    {
                        case 0: // append
                            context.LogDebugMessage(LogLevel.Debug, "Appending link fields");
                            // An existing "A" plus a new description gives
                            // "A|||IdNumber||12||TYPE||COMPANY".
                            display_values[0] = $"{display_values[0]}{MULTI_LINK_DELIMITER}{FormatNarDescriptionForHpTrim(description)}";
                            // Hidden values may be empty even when a display value exists; adding
                            // "" makes index 0 valid, and the result then starts with the
                            // delimiter, e.g. "|||NR12".
                            if (hidden_values.Count == 0)
                                hidden_values.Add("");
                            hidden_values[0] = $"{hidden_values[0]}{MULTI_LINK_DELIMITER}{NAR_PREFIX_CODE}{data_value}";
                            break;
                        case 1: // overwrite
                            display_values.Clear();
                            // The lists are replaced with a single display and hidden pair, which
                            // keeps the two lists aligned at index 0.
                            display_values.Add(FormatNarDescriptionForHpTrim(description));
                            hidden_values.Clear();
                            hidden_values.Add($"{NAR_PREFIX_CODE}{data_value}");
                            break;
                        case 2: // cancel
                            context.LogDebugMessage(LogLevel.Debug, "Cancelling");
                            return ActionResult.Cancel;
                    }
                }

                context.LogDebugMessage(LogLevel.Debug, "New field value: " + display_values.FirstOrDefault());
                context.LogDebugMessage(LogLevel.Debug, "New hidden field value: " + hidden_values.FirstOrDefault());

                // We have successfully retrieved the field value(s)
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the session, from the selection or from index
                // errors in parsing, is logged, shown to the user and reported as Fail.
                context.LogException(LogLevel.Warning, ex);
                context.LogUserErrorMessage("Browse module links exception: " + ex.Message);
                return ActionResult.Fail;
            }
        }
        
        /// <summary>
        /// The check runs on each call rather than being cached, so a change in the client's
        /// configuration is picked up on the next browse.
        /// </summary>
        private static INameRegisterConstants GetNameConstants(IContext context, ClientSession session)
        {
            return session.Client.NameRegisterUsesWebForm() 
                ? (INameRegisterConstants)new WebApiNameRegisterConstants()
                : new AuthDrixNameRegisterConstants();

        }

        /// <summary>
        /// Sets both outputs to null first, so they stay null whenever false is returned. In the
        /// web form path it waits for the user's choice, fetches that name record and, if linked,
        /// its address. It then fills data_value from data_field and description from the format's
        /// placeholders.
        /// </summary>
        private static bool SelectNameRegisterEntry(IContext context, ClientSession session, string data_field, string description_format, out string data_value, out string description)
        {
            data_value = null;
            description = null;

            var uses_web_form = session.Client.NameRegisterUsesWebForm();
            if (uses_web_form)
            {
                using (var cts = new CancellationTokenSource())
                {
                    // The wait dialog is tied to the same token source, so cancelling it cancels
                    // the web form wait and the web calls.
                    var wait_dialog = WaitDialog.ShowOnNewThread(context, cts);
                    try
                    {
                        // The async call runs on the thread pool, and blocking with GetResult
                        // keeps this method synchronous. GetResult rethrows the task's own
                        // exception, so a cancellation arrives here as OperationCanceledException.
                        var message_task = System.Threading.Tasks.Task.Run(() => NameRegisterWebForm.SelectAsync(context, session.WebApiConfig.SiteUrl, session.RabbitMqConfig, cts.Token));
                        var message = message_task.GetAwaiter().GetResult();
                        context.LogDebugMessage(LogLevel.Debug, $"Creating NameRegisterClient");
                        var name_register_client = new NameRegisterClient(session);

                        context.LogDebugMessage(LogLevel.Debug, $"Getting record by id '{message.RecordId}'");
                        // Convert.ToInt32 throws on a non-numeric record id; that exception is not
                        // caught here and reaches ShowBrowseDialog, which reports Fail.
                        var get_name_task = System.Threading.Tasks.Task.Run(() =>
                            name_register_client.GetNameAsync(Convert.ToInt32(message.RecordId), cts.Token));
                        var get_name_response = get_name_task.GetAwaiter().GetResult();
                        // A failed response is logged error by error and returned as false, which
                        // the caller reports as a user cancel.
                        if (get_name_response.Status != ApiResponseOfNameDataStatus.Success)
                        {
                            get_name_response.Errors?.ForEach(error =>
                            {
                                context.LogDebugMessage(LogLevel.Error, error);
                            });
                            return false;
                        }
                        
                        context.LogDebugMessage(LogLevel.Trace, $"RecordData = {get_name_response.Result.ToJson()}");

                        var name_data = get_name_response.Result;
                        // Copies the name data into a subclass so the address can be attached,
                        // letting dotted placeholders such as [Address.X] resolve through one
                        // object.
                        var mapped_record_data = new NameAndAddressData(name_data);
                        // The address is fetched only when the record links one; otherwise Address
                        // stays null.
                        if (name_data.AddressId != null)
                        {
                            context.LogDebugMessage(LogLevel.Debug, $"Getting address by id '{name_data.AddressId}'");

                            var address_task = System.Threading.Tasks.Task.Run(() =>
                                name_register_client.GetAddressAsync(name_data.AddressId.Value, cts.Token));
                            var address_response = address_task.GetAwaiter().GetResult();
                            if (address_response.Status != ApiResponseOfAddressDataStatus.Success)
                            {
                                address_response.Errors?.ForEach(error =>
                                {
                                    context.LogDebugMessage(LogLevel.Error, error);
                                });
                                return false;
                            }

                            context.LogDebugMessage(LogLevel.Trace, $"AddressData = {address_response.Result.ToJson()}");
                            mapped_record_data.Address = address_response.Result;
                        }

                        // Uses the same property lookup as the placeholders, so a key whose lookup
                        // throws becomes "" rather than null.
                        data_value = GetFormattedObjectPropertyValue(context, data_field, mapped_record_data);
                        description = ReplaceObjectPropertyPlaceholders(context,
                                description_format, mapped_record_data);
                        return true;
                    }
                    catch (OperationCanceledException)
                    {
                        // Raised when the wait dialog cancels the token; it is treated like the
                        // user cancelling the form.
                        return false;
                    }
                    finally
                    {
                        // Runs on every exit path, including failure returns and exceptions, so
                        // nothing still waits on the token and the dialog never stays open.
                        cts.Cancel();
                        wait_dialog.SafeClose();
                    }
                }
            }
            // The non-web path uses the NRENQ module with the same key field and format; its
            // result and outputs are passed straight back.
            return session.Client.ShowModuleXml("NRENQ", data_field,
                description_format, out data_value, out description);
        }
        
        /// <summary>
        /// Exists so that a record's own properties and its Address can be addressed together by
        /// dotted placeholder paths.
        /// </summary>
        private class NameAndAddressData : NameData
        {
            /// <summary>
            /// Only the copying constructor is usable from outside the class.
            /// </summary>
            private NameAndAddressData()
            {
            }

            public NameAndAddressData(NameData name_data) 
            {
                CopyPropertiesFrom(name_data);
            }
            
            /// <summary>
            /// Copies every public readable and writable property by name through reflection; the
            /// destination lookup finds each inherited property of the same name on this subclass.
            /// </summary>
            private void CopyPropertiesFrom(NameData name_data)
            {
                var source_type = name_data.GetType();
                var destination_type = this.GetType();
                var properties = source_type.GetProperties()
                    .Where(p => p.CanRead && p.CanWrite);
                foreach (var property_info in properties)
                {
                    var value = property_info.GetValue(name_data);
                    destination_type.GetProperty(property_info.Name).SetValue(this, value);
                }
            }

            public AddressData Address { get; set; }
        }

        /// <summary>
        /// Tests for 2 propertys to determine if this is a company or a person
        /// </summary>
        /// <returns></returns>
        private static bool IsCompanyFieldsString(ILogger logger, INameRegisterConstants name_constants, string fields_list)
        {
            // A company is detected when HONORIFIC is "COMPANY" or TITLE is "CO", ignoring case.
            // Values are not trimmed, so " Company" would not match, and a missing field gives "",
            // which matches neither.
            return FieldValueFromString(logger, fields_list, FIELD_PAIR_DELIMITER, NAR_FIELD_HONORIFIC).Equals(NAR_COMPANY_TYPE, StringComparison.CurrentCultureIgnoreCase)
                    || FieldValueFromString(logger, fields_list, FIELD_PAIR_DELIMITER, NAR_FIELD_TITLE).Equals(NAR_ABBR_COMPANY, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Remove empty fields since the format and order of values is very dependent on the HPT docs NAR layout properties
        /// </summary>
        /// <returns></returns>
        private static string RemoveEmptyFields(ILogger logger, string fields_list, string delimiter)
        {
            // Walks the list two elements at a time as name and value, keeping only pairs whose
            // value is not blank or whitespace. For example, "IdNumber || 12 || Initials ||   ||
            // Extra" becomes "IdNumber || 12", because the Initials value is a single space and
            // the unpaired "Extra" is dropped.
            var new_fields = new List<string>();
            var fields_array = fields_list.Split(new string[] { delimiter }, StringSplitOptions.None);

            for (int field_index = 0; field_index < fields_array.Length; field_index += 2)
            {
                // make sure its not out of bounds
                if (field_index + 1 < fields_array.Length)
                {
                    logger.LogDebugMessage(LogLevel.Trace, $"Checking field '{fields_array[field_index]}': '{fields_array[field_index + 1]}'");
                    if (!string.IsNullOrWhiteSpace(fields_array[field_index + 1]))
                    {
                        logger.LogDebugMessage(LogLevel.Trace, $"Adding field '{fields_array[field_index]}': '{fields_array[field_index + 1]}'");
                        new_fields.Add(fields_array[field_index]);
                        new_fields.Add(fields_array[field_index + 1]);

                    }
                    else
                    {
                        logger.LogDebugMessage(LogLevel.Trace, $"Skipping field '{fields_array[field_index]}': '{fields_array[field_index + 1]}'");
                    }
                }
                else
                {
                    logger.LogDebugMessage(LogLevel.Trace, $"Skipping single field '{fields_array[field_index]}'");
                }
            }

            // Rejoins with the same delimiter, so the output can be split again by the other
            // helpers.
            return String.Join(delimiter, new_fields);
        }

        /// <summary>
        /// Fetch the value of a named (target_field_name) field from a list of keypair values
        /// </summary>
        /// <returns></returns>
        private static string FieldValueFromString(ILogger logger, string fields_list, string delimiter, string target_field_name)
        {
            // Returns the value of the first pair whose trimmed name equals the trimmed target,
            // comparing case-sensitively. It returns "" when the name is absent or appears only as
            // an unpaired final element.
            var fields_array = fields_list.Split(new string[] { delimiter }, StringSplitOptions.None);
            string value = "";
            logger.LogDebugMessage(LogLevel.Trace, $"Fetching field value for field '{target_field_name}'");
            for (int field_index = 0; field_index < fields_array.Length; field_index += 2)
            {
                // make sure its not out of bounds
                if (field_index + 1 < fields_array.Length)
                {
                    // check for the target_field_name
                    if (fields_array[field_index].Trim().Equals(target_field_name.Trim()))
                    {
                        // The value itself is not trimmed, so callers see any surrounding spaces
                        // left after the split.
                        value = fields_array[field_index + 1];
                        // found it so dont keep checking
                        logger.LogDebugMessage(LogLevel.Trace, $"Found target field value '{value}'");
                        break;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Remove Person fields from Company list
        /// </summary>
        /// <returns></returns>
        private static string RemoveInvalidFields(ILogger logger, INameRegisterConstants name_constants, string fields_list, string delimiter, bool company_type)
        {
            var new_fields = new List<string>();
            var fields_array = fields_list.Split(new string[] { delimiter }, StringSplitOptions.None);
            // Applied only when company_type is true; person descriptions keep these fields.
            var fields_unsupported_by_company = new[] { NAR_FIELD_GENDER, NAR_FIELD_HONORIFIC, NAR_FIELD_TITLE };
            logger.LogDebugMessage(LogLevel.Debug, "Removing invalid fields for {0}", company_type ? "Company" : "Person");
            // Stopping one short of the length pairs every element with its value and drops an
            // unpaired trailing element in both modes.
            for (int field_index = 0; field_index < fields_array.Length-1; field_index += 2)
            {
                // Names are compared ignoring case but without trimming, so they must match
                // exactly apart from case.
                if (company_type && fields_unsupported_by_company.Any(name => string.Equals(name, fields_array[field_index], StringComparison.CurrentCultureIgnoreCase)))
                {
                    logger.LogDebugMessage(LogLevel.Debug, $"Removing unsupported Company field: {fields_array[field_index]}");
                    continue;
                }

                new_fields.Add(fields_array[field_index]);
                new_fields.Add(fields_array[field_index + 1]);
            }

            return String.Join(delimiter, new_fields);
        }

        /// <summary>
        /// Format the Nar Description into apropriate keypairs, eg \"id" || key1 || value1  || key2 || value2 ..." - fix any anomalies
        /// anomalies stem from NAR module layout of displayed columns
        /// </summary>
        /// <returns></returns>
        private static string FormatNarDescriptionForHpTrim(string description)
        {
            // trim spaces between || as values returned from NAR have wildly inconsitent spaces eg - "dog || cat|| animals||nothing|| |||| dork"
            description = Regex.Replace(description, @" *\|\| *", @"||");

            // normalise company and person ending to COMPANY or PERSON, in the case of PERSON-COMPANY to COMPANY
            if (Regex.IsMatch(description, $"{NAR_ABBR_COMPANY}$", RegexOptions.IgnoreCase))
            {
                // The spaces around "||" have already been collapsed. A description ending in CO,
                // e.g. "IdNumber||12||TYPE||CO", has its trailing run of letters replaced, giving
                // "...||TYPE||COMPANY". A longer trailing word ending in co, such as "Taco", is
                // replaced whole.
                description = Regex.Replace(description, $@"[A-Z]+$", $@"{NAR_COMPANY_TYPE}", RegexOptions.IgnoreCase);
            }
            else // must be a Person
            {
                // Any other ending has its trailing run of letters replaced by PERSON, e.g.
                // "...||TYPE||PE" or a title such as "Mr". If the text ends in a non-letter,
                // nothing is replaced.
                description = Regex.Replace(description, $@"[A-Z]+$", $@"{NAR_PERSON_TYPE}", RegexOptions.IgnoreCase);
            }

            return description;
        }

        /// <summary>
        /// Replaces any input surrounded like \"...[propertyName]...\" with the property value from the object \"obj\"
        /// </summary>
        /// <param name="input"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static string ReplaceObjectPropertyPlaceholders(ILogger logger, string input, object obj)
        {
            // A null input gives "". Placeholders allow letters, digits, underscore and dots, so
            // "[Address.Town]" looks up the dotted path "Address.Town". Text outside brackets is
            // kept as it is.
            return Regex.Replace(input ?? "", @"\[(?<name>[a-zA-Z0-9_.]+)\]",
                match =>
                {
                    var place_holder_name = match.Groups["name"].Value;
                    return GetFormattedObjectPropertyValue(logger, place_holder_name, obj);
                });
        }

        /// <summary>
        /// Get a properties value from an object
        /// </summary>
        /// <returns>object property value as a string</returns>
        private static string GetFormattedObjectPropertyValue(ILogger logger, string property_name, object obj)
        {
            try
            {
                // The '.' separator lets one name walk nested properties, e.g. the Address of
                // NameAndAddressData.
                var value = PriraTor.Connectors.Sdk.Common.CommonFunctions.GetPropertyValue(obj, property_name, '.');

                switch (value)
                {
                    case bool boolean_value:
                        // Booleans are written as fixed "True" or "False" text.
                        return boolean_value ? "True" : "False";
                    case DateTime dt:
                        // Dates use the general short date and time pattern of the current
                        // culture.
                        return dt.ToString("g");
                }

                // A null property gives null; when this is the key, ShowBrowseDialog's null check
                // then leaves the field values unchanged.
                return value?.ToString();
            }
            catch (Exception ex)
            {
                logger.LogDebugMessage(LogLevel.Error, $"Lookup property '{property_name}' failed. Ex={ex}");
                // Lookup errors are logged and turn into an empty value rather than stopping the
                // whole description.
                return "";
            }
        }
    }
}
