/*
 * Edits a module collection in a grid with one row per module. ShowDialog loads the modules into
 * rows and runs the modal loop. The OK handler commits any pending cell edit, builds a collection
 * from the rows, writes it to the collection's string format, and parses that string back. A
 * successful parse is stored in _modules and closes the dialog with OK, which hands the parsed
 * collection to the caller. A failed parse shows its message in the error label and keeps the
 * dialog open.
 */
using PriraTor.Connectors.CivicaAuthority.Client;
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Linq;
using System.Windows.Forms;

namespace PriraTor.Connectors.CivicaAuthority.UI.WinForms
{
    /// <summary>
    /// Dialog that edits the Link Modules setting: one grid row per module and one column per
    /// module field. OK is accepted only when the rows read back as a valid ModuleCollection.
    /// </summary>
    internal class ConfigureModules_Form : Form
    {
        #region Fields
        private readonly ILogger _logger;
        /// <summary>
        /// Set by the OK handler's TryParse and read by ShowDialog only after an OK result, which
        /// follows only a successful parse.
        /// </summary>
        private ModuleCollection _modules;
        #endregion Fields
        public ConfigureModules_Form(ILogger logger)
        {
            // A null logger is rejected at once, because the OK handler logs on every click.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            InitializeComponent();
        }
        #region Internal Methods

        /// <summary>
        /// Returns true when the user pressed OK with valid rows; modules is replaced only in that
        /// case.
        /// </summary>
        internal bool ShowDialog(ref ModuleCollection modules)
        {
            // A null collection gives an empty grid.
            LoadModulesToGrid(modules);

            // An OK result comes only from the OK handler after a successful parse; Cancel or
            // closing the window leaves the caller's collection unchanged.
            if (this.ShowDialog() == DialogResult.OK)
            {
                modules = _modules;
                return true;
            }
            return false;
        }
        #endregion Internal Methods
        #region Private Methods
        private void LoadModulesToGrid(ModuleCollection modules)
        {
            // Clearing first keeps a reused form from showing rows twice.
            Modules_DataGridView.Rows.Clear();

            foreach (var module in modules?.Items ?? Enumerable.Empty<Module>())
            {
                // The values must follow the grid's column order: display name, program alias,
                // prefix code, data field, description.
                Modules_DataGridView.Rows.Add(module.DisplayName, module.ProgramAlias, module.PrefixCode, module.DataField, module.Description);
            }
        }

        /// <summary>
        /// Writes the rows, leaving out the blank new-row placeholder, in the ModuleCollection
        /// string format.
        /// </summary>
        private string GetModulesStringFromGrid()
        {
            // Cells are read by column name, so reordering the columns does not change which value
            // goes into which field.
            var modules = new ModuleCollection
            {
                Items = Modules_DataGridView.Rows.Cast<DataGridViewRow>().Where(row => !row.IsNewRow).Select(row => new Module
                {
                    DisplayName = row.Cells[DisplayName_Column.Name].FormattedValue.ToString(),
                    ProgramAlias = row.Cells[ProgramAlias_Column.Name].FormattedValue.ToString(),
                    PrefixCode = row.Cells[PrefixCode_Column.Name].FormattedValue.ToString(),
                    DataField = row.Cells[DataField_Column.Name].FormattedValue.ToString(),
                    Description = row.Cells[Description_Column.Name].FormattedValue.ToString()
                }).ToList()
            };
            // Returning the string lets the OK handler validate the grid through the same TryParse
            // that reads stored settings.
            return modules.WriteToString();
        }
        #endregion Private Methods
        #region Component Event Handlers
        private void OK_Button_Click(object sender, EventArgs e)
        {
            try
            {
                // Commits the cell still being edited; without this the last typed text could be
                // missing from the rows that are read.
                Modules_DataGridView.EndEdit();
                var modules_string = GetModulesStringFromGrid();
                _logger.LogDebugMessage(LogLevel.Debug3, "Modules string: " + modules_string);

                // An invalid row keeps the dialog open with the parse error shown.
                if (ModuleCollection.TryParse(modules_string, out _modules, out var error_message))
                {
                    // Setting DialogResult on a modal form closes it.
                    DialogResult = DialogResult.OK;
                    return;
                }
                _logger.LogDebugMessage(LogLevel.Debug1, "Link Modules are invalid: " + error_message);
                Error_Label.Text = error_message;
            }
            catch (Exception ex)
            {
                // An unexpected error is logged and its message is shown, and the dialog stays
                // open.
                _logger.LogException(LogLevel.Error, ex);
                Error_Label.Text = ex.Message;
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
        /// Unlike Cancel, the OK button has no DialogResult, so closing depends on the click
        /// handler; because OK is the AcceptButton, Enter also runs the validation.
        /// </summary>
        private void InitializeComponent()
        {
            this.Main_TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.Modules_DataGridView = new System.Windows.Forms.DataGridView();
            this.DisplayName_Column = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ProgramAlias_Column = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PrefixCode_Column = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DataField_Column = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Description_Column = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Error_Label = new System.Windows.Forms.Label();
            this.Buttons_FlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.Cancel_Button = new System.Windows.Forms.Button();
            this.OK_Button = new System.Windows.Forms.Button();
            this.Main_TableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Modules_DataGridView)).BeginInit();
            this.Buttons_FlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // Main_TableLayoutPanel
            // 
            this.Main_TableLayoutPanel.ColumnCount = 2;
            this.Main_TableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.Main_TableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.Main_TableLayoutPanel.Controls.Add(this.Modules_DataGridView, 0, 0);
            this.Main_TableLayoutPanel.Controls.Add(this.Error_Label, 0, 1);
            this.Main_TableLayoutPanel.Controls.Add(this.Buttons_FlowLayoutPanel, 1, 1);
            this.Main_TableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Main_TableLayoutPanel.Name = "Main_TableLayoutPanel";
            this.Main_TableLayoutPanel.RowCount = 2;
            this.Main_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.Main_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.Main_TableLayoutPanel.TabIndex = 0;
            // 
            // Modules_DataGridView
            // 
            this.Modules_DataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.Modules_DataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DisplayName_Column,
            this.ProgramAlias_Column,
            this.PrefixCode_Column,
            this.DataField_Column,
            this.Description_Column});
            this.Main_TableLayoutPanel.SetColumnSpan(this.Modules_DataGridView, 2);
            this.Modules_DataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Modules_DataGridView.Name = "Modules_DataGridView";
            this.Modules_DataGridView.TabIndex = 0;
            // 
            // DisplayName_Column
            // 
            this.DisplayName_Column.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.DisplayName_Column.HeaderText = "Display Name";
            this.DisplayName_Column.Name = "DisplayName_Column";
            // 
            // ProgramAlias_Column
            // 
            this.ProgramAlias_Column.HeaderText = "Program Alias";
            this.ProgramAlias_Column.Name = "ProgramAlias_Column";
            // 
            // PrefixCode_Column
            // 
            this.PrefixCode_Column.HeaderText = "Prefix Code";
            this.PrefixCode_Column.Name = "PrefixCode_Column";
            // 
            // DataField_Column
            // 
            this.DataField_Column.HeaderText = "Data Field";
            this.DataField_Column.Name = "DataField_Column";
            // 
            // Description_Column
            // 
            this.Description_Column.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.Description_Column.HeaderText = "Description";
            this.Description_Column.Name = "Description_Column";
            // 
            // Error_Label
            // 
            this.Error_Label.AutoSize = true;
            this.Error_Label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Error_Label.ForeColor = System.Drawing.Color.Firebrick;
            this.Error_Label.Name = "Error_Label";
            this.Error_Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Buttons_FlowLayoutPanel
            // 
            this.Buttons_FlowLayoutPanel.AutoSize = true;
            this.Buttons_FlowLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Buttons_FlowLayoutPanel.Controls.Add(this.Cancel_Button);
            this.Buttons_FlowLayoutPanel.Controls.Add(this.OK_Button);
            this.Buttons_FlowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.Buttons_FlowLayoutPanel.WrapContents = false;
            this.Buttons_FlowLayoutPanel.Name = "Buttons_FlowLayoutPanel";
            this.Buttons_FlowLayoutPanel.TabIndex = 1;
            // 
            // Cancel_Button
            // 
            this.Cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel_Button.MinimumSize = new System.Drawing.Size(95, 35);
            this.Cancel_Button.Name = "Cancel_Button";
            this.Cancel_Button.TabIndex = 1;
            this.Cancel_Button.Text = "&Cancel";
            this.Cancel_Button.UseVisualStyleBackColor = true;
            // 
            // OK_Button
            // 
            this.OK_Button.MinimumSize = new System.Drawing.Size(95, 35);
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.TabIndex = 0;
            this.OK_Button.Text = "&OK";
            this.OK_Button.UseVisualStyleBackColor = true;
            this.OK_Button.Click += new System.EventHandler(this.OK_Button_Click);
            // 
            // ConfigureModules_Form
            // 
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 360);
            this.Controls.Add(this.Main_TableLayoutPanel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ConfigureModules_Form";
            this.Text = "Configure Link Modules";
            this.Main_TableLayoutPanel.ResumeLayout(false);
            this.Main_TableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Modules_DataGridView)).EndInit();
            this.Buttons_FlowLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        #region Private Fields

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel Main_TableLayoutPanel;
        private System.Windows.Forms.DataGridView Modules_DataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn DisplayName_Column;
        private System.Windows.Forms.DataGridViewTextBoxColumn ProgramAlias_Column;
        private System.Windows.Forms.DataGridViewTextBoxColumn PrefixCode_Column;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataField_Column;
        private System.Windows.Forms.DataGridViewTextBoxColumn Description_Column;
        private System.Windows.Forms.Label Error_Label;
        private System.Windows.Forms.FlowLayoutPanel Buttons_FlowLayoutPanel;
        private System.Windows.Forms.Button Cancel_Button;
        private System.Windows.Forms.Button OK_Button;
        #endregion Private Fields
    }
}
