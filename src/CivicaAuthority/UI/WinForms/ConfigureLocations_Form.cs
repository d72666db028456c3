/*
 * Lets a user edit a list of TRIM-to-Authority field pairs in a two-column grid and hands them
 * back to the caller as one delimited string. ShowDialog stores the XML path and loads the
 * caller's string through SetupForm and LoadLocationsToGrid. On OK, GetLocationsStringFromGrid
 * turns the grid back into a string and writes it to the caller's ref argument. The Refresh button
 * instead builds a new string from the NARContact elements in the XML file, renaming TRIM fields
 * on the way, and sends it through the same load path. Parsing and building share the delimiter
 * and column-name constants, so changing one side means changing the other. _xmlConfigPath is only
 * set by ShowDialog, so Refresh reads the file named in the last ShowDialog call.
 */
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace PriraTor.Connectors.CivicaAuthority.UI.WinForms
{
    /// <summary>
    /// Dialog that edits TRIM-to-Authority field pairs in a grid and round-trips them through one
    /// delimited string. The pairs are loaded from the caller's saved string or rebuilt from the
    /// XML config on Refresh.
    /// </summary>
    internal class ConfigureLocations_Form : Form
    {
        #region Constants
        /// <summary>
        /// Saved layout is "TRIMFIELD || authorityField ||| TRIMFIELD || authorityField", for
        /// example "CITY || town ||| POSTCODE || zip".
        /// </summary>
        private const string FIELDS_DELIMITER = " ||| "; //reasonably sure these values aren't going to show in any Location name or TRIM field
        /// <summary>
        /// Strings are split on FIELDS_DELIMITER first and then on this, so a name that itself
        /// contains " || " yields more than two items and makes the load fail.
        /// </summary>
        private const string FIELD_PAIR_DELIMITER = " || ";
        /// <summary>
        /// Fixed Authority value that the XML import pairs with idNumber for every NARContact,
        /// written in the same bracketed form as the TITLE value.
        /// </summary>
        private const string NAR_ID_FIELD_DEFAULT = "[nar_num]";
        private const string NAR_ID_FIELD_NAME = "idNumber";
        private const string NAR_TYPE_PERSON = "Person";
        private const string NAR_TYPE_ORGANISATION = "Organization";
        private const string NAR_FIELD_TITLE = "TITLE";

        /// <summary>
        /// Cells are looked up by column name, so these must match the Name values set on the two
        /// grid columns in InitializeComponent. Renaming a column without changing the constant
        /// breaks every cell lookup.
        /// </summary>
        private const string TRIM_FIELD_COLUMN = "TRIMField_Column";
        private const string AUTHORITY_FIELD_COLUMN = "AuthorityField_Column";
        #endregion Constants
        #region Fields
        private readonly ILogger _logger;
        private string _xmlConfigPath = "";

        /// <summary>
        /// Indicating if class is loading. 
        /// This is needed because textbox control SelectedChanged event will fire before  all components are loaded, causing crashed
        /// </summary>
        private bool _isLoading = false;
        #endregion Fields
        public ConfigureLocations_Form(ILogger logger)
        {
            // The logger is checked before InitializeComponent, so a null logger fails before any
            // control is created.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            InitializeComponent();
        }
        #region Internal Methods

        /// <summary>
        /// Returns true only when setup succeeded and the user pressed OK. locations_string is
        /// replaced only in that case; otherwise the caller keeps its value.
        /// </summary>
        internal bool ShowDialog(string xml_config_path, ref string locations_string)
        {
            bool is_ok = false;
            _xmlConfigPath = xml_config_path;

            // If the saved string cannot be parsed, the error is logged and the dialog is never
            // shown.
            if (SetupForm(locations_string))
            {
                // This is the parameterless base overload. OK_Button and Cancel_Button each set a
                // DialogResult that closes the modal loop, and only OK reaches the branch below.
                if (this.ShowDialog() == DialogResult.OK)
                {
                    // This runs after the modal loop ends, so it captures hand edits and any
                    // Refresh done while the dialog was open. If building the string throws, "" is
                    // written back here and true is still returned.
                    locations_string = GetLocationsStringFromGrid();
                    is_ok = true;
                }
            }
            return is_ok;
        }
        #endregion Internal Methods
        #region Private Methods
        private bool SetupForm(string locations_string)
        {
            try
            {
                _isLoading = true;

                // LoadLocationsToGrid logs and swallows its own errors, so its false return,
                // rather than this catch, is the usual way a failed load reaches ShowDialog.
                return LoadLocationsToGrid(locations_string);
            }
            catch (Exception ex)
            {
                _logger.LogException(LogLevel.Error, ex);
                return false;
            }
            finally
            {
                // Cleared even when loading fails, so later selection changes still reach the
                // handler.
                _isLoading = false;
            }

        }
        /// <summary>
        /// Parses the saved string into grid rows pair by pair and upper-cases the TRIM side. It
        /// returns false after logging when any pair does not split into exactly two items. For
        /// "City || town ||| City || zip" only one row, CITY with town, is added, and the second
        /// pair is dropped as a duplicate.
        /// </summary>
        private bool LoadLocationsToGrid(string locations_string)
        {
            try
            {
                _logger.LogDebugMessage(LogLevel.Verbose, $"Loading settings from config string: {locations_string}");

                // Cleared first so a reload replaces rows instead of appending. A null or empty
                // string leaves an empty grid and still counts as success.
                LocationSettings_DataGridView.Rows.Clear();

                if (!string.IsNullOrEmpty(locations_string))
                {
                    // StringSplitOptions.None keeps empty segments. A doubled delimiter gives an
                    // empty segment, which splits into one item and fails the two-item check
                    // below.
                    string[] settings_locations = locations_string.Split(new[] { FIELDS_DELIMITER }, StringSplitOptions.None);
                    List<string> trimFieldNames = new List<string>();//hold the field names as authority only allows its own fields to map to 1 TRIM Field in each Location

                    if (locations_string != null && locations_string.Length > 0)
                    {
                        for (int i = 0; i < settings_locations.Length; i++)
                        {
                            // A pair with an empty side, such as " || zip", still splits into two
                            // items, "" and "zip", and is loaded.
                            string[] items = settings_locations[i].Split(new[] { FIELD_PAIR_DELIMITER }, StringSplitOptions.None);

                            if (items.Length == 2)
                            {
                                // The first pair for a TRIM field wins and later ones are dropped.
                                // The check is case-sensitive on the text as saved, although the
                                // grid shows it upper-cased.
                                if (!trimFieldNames.Contains(items[0]))//only add if TRIM field not already set in Authority settings
                                {
                                    LocationSettings_DataGridView.Rows.Add();

                                    _logger.LogDebugMessage(LogLevel.Verbose, "Adding field values: {0}", items[0], items[1]);

                                    // The grid still allows user-added rows, so its last row is
                                    // the blank new-row placeholder. Rows.Add() inserts before it,
                                    // which puts the row just added at RowCount - 2.
                                    LocationSettings_DataGridView.Rows[LocationSettings_DataGridView.RowCount - 2].Cells[TRIM_FIELD_COLUMN].Value = items[0].ToUpper();
                                    trimFieldNames.Add(items[0]);

                                    LocationSettings_DataGridView.Rows[LocationSettings_DataGridView.RowCount - 2].Cells[AUTHORITY_FIELD_COLUMN].Value = items[1];
                                }
                            }
                            else
                            {
                                // One malformed pair aborts the whole load. Rows added before it
                                // stay in the grid, and the method returns false.
                                throw new ArgumentOutOfRangeException("Invalid field items array length");
                            }
                        }
                    }
                    else
                    {
                        throw new ArgumentNullException("Location string is null or missing");
                    }
                }

                // An empty or null string also reaches this point, leaving the grid with only its
                // placeholder row.
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogException(LogLevel.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// Builds the saved string from the grid cells in row order, the reverse of
        /// LoadLocationsToGrid. Rows CITY/town and POSTCODE/zip give "CITY || town ||| POSTCODE ||
        /// zip". Duplicate TRIM fields typed in by hand are all written out, and only the first
        /// survives the next load.
        /// </summary>
        private string GetLocationsStringFromGrid()
        {
            try
            {
                string locations_string;
                // RowCount - 1 leaves out the blank new-row placeholder, so it is never saved as a
                // pair.
                string[] field_pairs = new string[LocationSettings_DataGridView.RowCount - 1];

                _logger.LogDebugMessage(LogLevel.Verbose, "Building locations string");

                // The same RowCount - 1 bound as the array, so every data row fills exactly one
                // slot.
                for (int r = 0; r < LocationSettings_DataGridView.RowCount - 1; r++)
                {
                    // An empty cell gives an empty side. The pair still splits into exactly two
                    // items when reloaded.
                    string trim_field_value = LocationSettings_DataGridView.Rows[r].Cells[TRIM_FIELD_COLUMN].FormattedValue.ToString();
                    // FormattedValue is used rather than Value because an untouched cell has a
                    // null Value, and calling ToString on it would throw.
                    string authority_field_value = LocationSettings_DataGridView.Rows[r].Cells[AUTHORITY_FIELD_COLUMN].FormattedValue.ToString();

                    field_pairs[r] = $"{trim_field_value}{FIELD_PAIR_DELIMITER}{authority_field_value}";
                }

                // With no data rows the array is empty and the result is "", which loads back as
                // an empty grid.
                locations_string = string.Join(FIELDS_DELIMITER, field_pairs);

                _logger.LogDebugMessage(LogLevel.Debug, "Locations String: " + locations_string);

                return locations_string;
            }
            catch (Exception ex)
            {
                _logger.LogException(LogLevel.Error, ex);
                // An empty return reaches ShowDialog as if the user had cleared every row.
                return "";
            }
        }

        /// <summary>
        /// Builds a locations string from each NARContact element: an idNumber pair, then a TITLE
        /// pair, then one pair for each FieldMappings child, with the TRIM name renamed by
        /// TrimFieldNameToTrimPluginFieldName. One contact with a location name field of "Name" and
        /// a mapping from City to town gives "idNumber || [nar_num] ||| TITLE || [Name] ||| CITY ||
        /// town".
        /// </summary>
        private string GetLocationsStringFromXMLConfig(string xml_config_path)
        {
            try
            {
                string nar_configs = "";
                // Path.GetExtension includes the leading dot, which is why the comparison value is
                // ".XML". A path with no extension gives "" and takes the non-XML branch.
                string file_extn = Path.GetExtension(xml_config_path);

                // A path that is not .xml, or a file that is missing, is logged and yields "".
                // That empty string then clears the grid on reload.
                if (file_extn.Equals(".XML", StringComparison.CurrentCultureIgnoreCase))
                {
                    if (File.Exists(xml_config_path))
                    {
                        _logger.LogDebugMessage(LogLevel.Debug, "Found XML File at: {0}", xml_config_path);

                        XmlDocument doc = new XmlDocument();
                        // With no resolver, external DTDs and entities in the file are not
                        // fetched.
                        doc.XmlResolver = null;
                        // A file that is not well-formed XML throws here, and the catch below
                        // turns that into "".
                        doc.Load(xml_config_path);

                        // This matches NARContact elements at any depth in the document, in
                        // document order.
                        XmlNodeList nar_contacts = doc.GetElementsByTagName("NARContact");

                        nar_configs = "";

                        foreach (XmlNode nar_contact in nar_contacts)
                        {
                            // Every NARContact element adds its own idNumber and TITLE pairs. With
                            // several elements these repeat, and all but the first are dropped on
                            // load.
                            nar_configs += $"{NAR_ID_FIELD_NAME}{FIELD_PAIR_DELIMITER}{NAR_ID_FIELD_DEFAULT}{FIELDS_DELIMITER}";
                            // TITLE maps to the location name field in brackets. A
                            // TRIMLocationNameField of "Name" gives "TITLE || [Name]".
                            nar_configs += $"{NAR_FIELD_TITLE}{FIELD_PAIR_DELIMITER}[{GetSingleNodeValue(nar_contact, "TRIMLocationNameField")}]{FIELDS_DELIMITER}";

                            // Only direct children named FieldMappings are read. Each of their
                            // child nodes is treated as one mapping, whatever its element name.
                            foreach (XmlNode child in nar_contact.ChildNodes)
                            {
                                if (child.Name == "FieldMappings")
                                {
                                    foreach (XmlNode fieldMapping in child.ChildNodes)
                                    {
                                        string trimFieldName = TrimFieldNameToTrimPluginFieldName(GetSingleNodeValue(fieldMapping, "TRIMField"));
                                        // A mapping with no TRIMField or no AuthorityField gives
                                        // an empty side, and that pair still loads as two items.
                                        string authorityFieldName = GetSingleNodeValue(fieldMapping, "AuthorityField");

                                        // Each pair is followed by the outer delimiter, so one
                                        // trailing delimiter is left after the loop and cut there.
                                        nar_configs += $"{trimFieldName}{FIELD_PAIR_DELIMITER}{authorityFieldName}{FIELDS_DELIMITER}";
                                    }
                                }
                            }
                        }

                        // Removes the delimiter left after the last pair, and nothing of its
                        // authority value.
                        nar_configs = nar_configs.EndsWith(FIELDS_DELIMITER) ? nar_configs.Remove(nar_configs.Length - FIELDS_DELIMITER.Length) : nar_configs;

                        _logger.LogDebugMessage(LogLevel.Verbose, "NAR String: {0}", nar_configs);
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Invalid Name and Address type provided. Must be one of '{0}' or '{1}'", NAR_TYPE_PERSON, NAR_TYPE_ORGANISATION));
                    }
                }
                else
                {
                    throw new ArgumentException("Locations Config file must be a valid .XML file");
                }
                // The result is "" when the file has no NARContact elements, so the grid is then
                // emptied on reload.
                return nar_configs;
            }
            catch (Exception ex)
            {
                _logger.LogException(LogLevel.Error, ex);
                return "";
            }
        }

        /// <summary>
        /// Converts the TRIM field names to those that Authority Plugin expects to match to its 'virtual' fields
        /// </summary>
        /// <param name="field_name"></param>
        /// <returns></returns>
        private static string TrimFieldNameToTrimPluginFieldName(string field_name)
        {
            // Matching is exact and case-sensitive. "home address" falls to the default and
            // becomes "HOME ADDRESS", not STREETADDRESS.
            string plugin_name;
            // Only these exact spellings are renamed. Note that "Title" becomes HONORIFIC here,
            // while the separate TITLE pair built from TRIMLocationNameField is a different entry.
            switch (field_name)
            {
                case "EmailAddress":
                    plugin_name = "EMAILADDRESS";
                    break;
                case "Home Address":
                    plugin_name = "STREETADDRESS";
                    break;
                case "City":
                    plugin_name = "CITY";
                    break;
                case "State":
                    plugin_name = "STATE";
                    break;
                case "Postcode":
                    plugin_name = "POSTCODE";
                    break;
                case "Country":
                    plugin_name = "COUNTRY";
                    break;
                case "Region":
                    plugin_name = "REGION";
                    break;
                case "Internal":
                    plugin_name = "INTERNAL";
                    break;
                case "IdNumber":
                    plugin_name = "IDNUMBER";
                    break;
                case "Title":
                    plugin_name = "HONORIFIC";
                    break;
                case "Initials":
                    plugin_name = "INITIALS";
                    break;
                case "First Names":
                    plugin_name = "GIVENNAMES";
                    break;
                case "Surname":
                    plugin_name = "SURNAME";
                    break;
                case "Business Phone":
                    plugin_name = "BUSINESSPHONE";
                    break;
                case "Mobile Phone":
                    plugin_name = "MOBILE";
                    break;
                case "Home Phone":
                    plugin_name = "HOMEPHONE";
                    break;
                case "Fax":
                    plugin_name = "FAX";
                    break;
                case "Date Of Birth":
                    plugin_name = "DOB";
                    break;
                case "Sex Description":
                    plugin_name = "GENDER";
                    break;
                case "Organization Name":
                    plugin_name = "COMPANYNAME";
                    break;
                default:
                    // Unlisted names are only upper-cased. An empty name from a missing TRIMField
                    // node stays empty.
                    plugin_name = field_name.ToUpper();
                    break;
            }
            return plugin_name;
        }

        /// <summary>
        /// A missing child node gives "" rather than null, so callers can build strings without
        /// null checks.
        /// </summary>
        private static string GetSingleNodeValue(XmlNode parent_node, string node_name)
        {
            // node_name is evaluated as an XPath expression relative to parent_node, so a plain
            // name finds the first direct child with that name. InnerText joins all the text
            // beneath that child.
            var single_node = parent_node.SelectSingleNode(node_name);
            return single_node == null
                ? ""
                : single_node.InnerText;
        }

        private void SelectXmlConfigFile()
        {
            // Refresh replaces every row in the grid, including unsaved edits, with what the XML
            // file yields.
            this.LoadLocationsToGrid(this.GetLocationsStringFromXMLConfig(_xmlConfigPath));
        }


        #endregion Private Methods
        #region Component Event Handlers
        private void ImportConfigSettings_Button_Click(object sender, EventArgs e)
        {
            // The button asks for no file. It re-reads the path stored by the last ShowDialog
            // call.
            SelectXmlConfigFile();
        }

        private void LocationType_ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_isLoading)
            {
                SelectXmlConfigFile();
            }
        }

        #endregion Component Event Handlers

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the grid across the top cell with the two named text columns, Refresh at the
        /// bottom left, and OK and Cancel at the bottom right. OK is also the AcceptButton, so
        /// pressing Enter closes with DialogResult.OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.OK_Button = new System.Windows.Forms.Button();
            this.Main_TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.LocationSettings_GroupBox = new System.Windows.Forms.GroupBox();
            this.LocationSettings_TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.LocationSettings_DataGridView = new System.Windows.Forms.DataGridView();
            this.TRIMField_Column = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.AuthorityField_Column = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Buttons_FlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.Cancel_Button = new System.Windows.Forms.Button();
            this.Actions_FlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.ImportConfigSettings_Button = new System.Windows.Forms.Button();
            this.Main_TableLayoutPanel.SuspendLayout();
            this.LocationSettings_GroupBox.SuspendLayout();
            this.LocationSettings_TableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LocationSettings_DataGridView)).BeginInit();
            this.Buttons_FlowLayoutPanel.SuspendLayout();
            this.Actions_FlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // OK_Button
            // 
            this.OK_Button.AutoSize = true;
            this.OK_Button.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.OK_Button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OK_Button.Location = new System.Drawing.Point(232, 3);
            this.OK_Button.MinimumSize = new System.Drawing.Size(95, 35);
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.Size = new System.Drawing.Size(95, 35);
            this.OK_Button.TabIndex = 0;
            this.OK_Button.Text = "&OK";
            this.OK_Button.UseVisualStyleBackColor = true;
            // 
            // Main_TableLayoutPanel
            // 
            this.Main_TableLayoutPanel.AutoSize = true;
            this.Main_TableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Main_TableLayoutPanel.ColumnCount = 2;
            this.Main_TableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.Main_TableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.Main_TableLayoutPanel.Controls.Add(this.LocationSettings_GroupBox, 0, 0);
            this.Main_TableLayoutPanel.Controls.Add(this.Buttons_FlowLayoutPanel, 1, 1);
            this.Main_TableLayoutPanel.Controls.Add(this.Actions_FlowLayoutPanel, 0, 1);
            this.Main_TableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Main_TableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.Main_TableLayoutPanel.Name = "Main_TableLayoutPanel";
            this.Main_TableLayoutPanel.RowCount = 2;
            this.Main_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.Main_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.Main_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.Main_TableLayoutPanel.Size = new System.Drawing.Size(544, 432);
            this.Main_TableLayoutPanel.TabIndex = 0;
            // 
            // LocationSettings_GroupBox
            // 
            this.LocationSettings_GroupBox.AutoSize = true;
            this.LocationSettings_GroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Main_TableLayoutPanel.SetColumnSpan(this.LocationSettings_GroupBox, 2);
            this.LocationSettings_GroupBox.Controls.Add(this.LocationSettings_TableLayoutPanel);
            this.LocationSettings_GroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LocationSettings_GroupBox.Location = new System.Drawing.Point(3, 3);
            this.LocationSettings_GroupBox.Name = "LocationSettings_GroupBox";
            this.LocationSettings_GroupBox.Size = new System.Drawing.Size(538, 379);
            this.LocationSettings_GroupBox.TabIndex = 0;
            this.LocationSettings_GroupBox.TabStop = false;
            this.LocationSettings_GroupBox.Text = "Location Settings";
            // 
            // LocationSettings_TableLayoutPanel
            // 
            this.LocationSettings_TableLayoutPanel.AutoSize = true;
            this.LocationSettings_TableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.LocationSettings_TableLayoutPanel.ColumnCount = 2;
            this.LocationSettings_TableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.LocationSettings_TableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.LocationSettings_TableLayoutPanel.Controls.Add(this.LocationSettings_DataGridView, 0, 3);
            this.LocationSettings_TableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LocationSettings_TableLayoutPanel.Location = new System.Drawing.Point(3, 17);
            this.LocationSettings_TableLayoutPanel.Name = "LocationSettings_TableLayoutPanel";
            this.LocationSettings_TableLayoutPanel.RowCount = 4;
            this.LocationSettings_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.LocationSettings_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.LocationSettings_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.LocationSettings_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.LocationSettings_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.LocationSettings_TableLayoutPanel.Size = new System.Drawing.Size(532, 359);
            this.LocationSettings_TableLayoutPanel.TabIndex = 0;
            // 
            // LocationSettings_DataGridView
            // 
            this.LocationSettings_DataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.LocationSettings_DataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.TRIMField_Column,
            this.AuthorityField_Column});
            this.LocationSettings_TableLayoutPanel.SetColumnSpan(this.LocationSettings_DataGridView, 2);
            this.LocationSettings_DataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LocationSettings_DataGridView.Location = new System.Drawing.Point(3, 3);
            this.LocationSettings_DataGridView.Name = "LocationSettings_DataGridView";
            this.LocationSettings_DataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            this.LocationSettings_DataGridView.Size = new System.Drawing.Size(526, 353);
            this.LocationSettings_DataGridView.TabIndex = 0;
            // 
            // TRIMField_Column
            // 
            this.TRIMField_Column.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.TRIMField_Column.HeaderText = "TRIM Field Name";
            this.TRIMField_Column.Name = "TRIMField_Column";
            // 
            // AuthorityField_Column
            // 
            this.AuthorityField_Column.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.AuthorityField_Column.HeaderText = "Authority Field Name";
            this.AuthorityField_Column.Name = "AuthorityField_Column";
            // 
            // Buttons_FlowLayoutPanel
            // 
            this.Buttons_FlowLayoutPanel.AutoSize = true;
            this.Buttons_FlowLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Buttons_FlowLayoutPanel.Controls.Add(this.Cancel_Button);
            this.Buttons_FlowLayoutPanel.Controls.Add(this.OK_Button);
            this.Buttons_FlowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Buttons_FlowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.Buttons_FlowLayoutPanel.Location = new System.Drawing.Point(110, 388);
            this.Buttons_FlowLayoutPanel.Name = "Buttons_FlowLayoutPanel";
            this.Buttons_FlowLayoutPanel.Size = new System.Drawing.Size(431, 41);
            this.Buttons_FlowLayoutPanel.TabIndex = 2;
            // 
            // Cancel_Button
            // 
            this.Cancel_Button.AutoSize = true;
            this.Cancel_Button.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel_Button.Location = new System.Drawing.Point(333, 3);
            this.Cancel_Button.MinimumSize = new System.Drawing.Size(95, 35);
            this.Cancel_Button.Name = "Cancel_Button";
            this.Cancel_Button.Size = new System.Drawing.Size(95, 35);
            this.Cancel_Button.TabIndex = 1;
            this.Cancel_Button.Text = "&Cancel";
            this.Cancel_Button.UseVisualStyleBackColor = true;
            // 
            // Actions_FlowLayoutPanel
            // 
            this.Actions_FlowLayoutPanel.AutoSize = true;
            this.Actions_FlowLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Actions_FlowLayoutPanel.Controls.Add(this.ImportConfigSettings_Button);
            this.Actions_FlowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Actions_FlowLayoutPanel.Location = new System.Drawing.Point(3, 388);
            this.Actions_FlowLayoutPanel.Name = "Actions_FlowLayoutPanel";
            this.Actions_FlowLayoutPanel.Size = new System.Drawing.Size(101, 41);
            this.Actions_FlowLayoutPanel.TabIndex = 1;
            // 
            // ImportConfigSettings_Button
            // 
            this.ImportConfigSettings_Button.AutoSize = true;
            this.ImportConfigSettings_Button.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ImportConfigSettings_Button.Location = new System.Drawing.Point(3, 3);
            this.ImportConfigSettings_Button.MinimumSize = new System.Drawing.Size(95, 35);
            this.ImportConfigSettings_Button.Name = "ImportConfigSettings_Button";
            this.ImportConfigSettings_Button.Size = new System.Drawing.Size(95, 35);
            this.ImportConfigSettings_Button.TabIndex = 0;
            this.ImportConfigSettings_Button.Text = "&Refresh";
            this.ImportConfigSettings_Button.UseVisualStyleBackColor = true;
            this.ImportConfigSettings_Button.Click += new System.EventHandler(this.ImportConfigSettings_Button_Click);
            // 
            // ConfigureLocations_Form
            // 
            this.AcceptButton = this.OK_Button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(544, 432);
            this.Controls.Add(this.Main_TableLayoutPanel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ConfigureLocations_Form";
            this.Text = "Configure Locations";
            this.Main_TableLayoutPanel.ResumeLayout(false);
            this.Main_TableLayoutPanel.PerformLayout();
            this.LocationSettings_GroupBox.ResumeLayout(false);
            this.LocationSettings_GroupBox.PerformLayout();
            this.LocationSettings_TableLayoutPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.LocationSettings_DataGridView)).EndInit();
            this.Buttons_FlowLayoutPanel.ResumeLayout(false);
            this.Buttons_FlowLayoutPanel.PerformLayout();
            this.Actions_FlowLayoutPanel.ResumeLayout(false);
            this.Actions_FlowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        #region Private Fields

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel Main_TableLayoutPanel;
        private System.Windows.Forms.GroupBox LocationSettings_GroupBox;
        private System.Windows.Forms.FlowLayoutPanel Buttons_FlowLayoutPanel;
        private System.Windows.Forms.Button Cancel_Button;
        private System.Windows.Forms.Button OK_Button;
        private System.Windows.Forms.TableLayoutPanel LocationSettings_TableLayoutPanel;
        private System.Windows.Forms.DataGridView LocationSettings_DataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn TRIMField_Column;
        private System.Windows.Forms.DataGridViewTextBoxColumn AuthorityField_Column;
        private System.Windows.Forms.Button ImportConfigSettings_Button;
        private System.Windows.Forms.FlowLayoutPanel Actions_FlowLayoutPanel;
        #endregion Private Fields
    }
}
