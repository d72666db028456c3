/*
 * Shows an operator dialog of description and reference pairs and returns the edited pairs.
 * ShowDialog fills the module list, loads the pairs into the list view, and restores the saved
 * window bounds. It then runs the modal loop, writes the bounds back to the setting, and on OK
 * reads the rows back into the two arrays. While the dialog is open, Add asks the session's client
 * to show the selected module's window and appends the chosen record with the module's prefix
 * code; Remove deletes the selected rows.
 */
using PriraTor.Connectors.CivicaAuthority.Client;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PriraTor.Connectors.CivicaAuthority.UI.WinForms
{
    /// <summary>
    /// Operator dialog of "Choose Module Links": lists the field's links and adds records picked
    /// through Authority's module window for one of the configured modules.
    /// </summary>
    internal class ChooseLinks_Form : Form
    {
        #region Fields
        /// <summary>
        /// The context passed to the constructor also serves as the logger for the event handlers
        /// and for position parsing.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Its Client is used only by the Add handler, while the dialog is open.
        /// </summary>
        private readonly ClientSession _session;
        #endregion Fields
        public ChooseLinks_Form(IContext context, ClientSession session)
        {
            _logger = context ?? throw new ArgumentNullException(nameof(context));
            _session = session ?? throw new ArgumentNullException(nameof(session));

            InitializeComponent();
        }
        #region Internal Methods

        /// <summary>
        /// Returns true when the user pressed OK; descriptions and values are replaced only in that
        /// case, with the links in list order. The form's bounds are kept in form_position_setting.
        /// </summary>
        internal bool ShowDialog(IContext context, ISetting form_position_setting, IWin32Window owner, ModuleCollection modules, ref string[] descriptions, ref string[] values)
        {
            // Clearing first keeps a reused form from listing modules twice. The combo shows each
            // module's DisplayName; with no modules nothing is selected, so Add does nothing.
            Modules_ComboBox.Items.Clear();
            Modules_ComboBox.Items.AddRange(modules.Items.ToArray<object>());
            if (Modules_ComboBox.Items.Count > 0) Modules_ComboBox.SelectedIndex = 0;

            // A null array is treated as empty, so null inputs start an empty list.
            LoadLinksToList(descriptions ?? new string[] { }, values ?? new string[] { });
            // Bounds are applied before the form is shown, because the Manual start position only
            // takes effect then.
            SetFormPosition(form_position_setting.Value);

            var is_ok = this.ShowDialog(owner) == DialogResult.OK;
            // The bounds are saved whether the user pressed OK or not, as an invariant string such
            // as "10, 20, 640, 380", which SetFormPosition reads back next time.
            form_position_setting.Value = new RectangleConverter().ConvertToInvariantString(this.Bounds);
            context.LogDebugMessage(LogLevel.Debug3, "Form position: " + form_position_setting.Value);

            if (is_ok)
            {
                // SubItems[0] is the description and SubItems[1] the reference, matching the
                // column order that AddLink uses.
                descriptions = Links_ListView.Items.Cast<ListViewItem>().Select(item => item.SubItems[0].Text).ToArray();
                values = Links_ListView.Items.Cast<ListViewItem>().Select(item => item.SubItems[1].Text).ToArray();
            }
            return is_ok;
        }
        #endregion Internal Methods
        #region Private Methods

        /// <summary>
        /// Pairs descriptions and references by position; the shorter array gives empty text.
        /// </summary>
        private void LoadLinksToList(string[] descriptions, string[] values)
        {
            Links_ListView.Items.Clear();

            // Runs to the longer array; for example, descriptions ["A","B"] with values ["x"] give
            // the rows (A, x) and (B, "").
            for (var i = 0; i < Math.Max(descriptions.Length, values.Length); i++)
            {
                AddLink(i < descriptions.Length ? descriptions[i] : "", i < values.Length ? values[i] : "");
            }
        }

        private void AddLink(string description, string reference)
        {
            Links_ListView.Items.Add(new ListViewItem(new[] { description, reference }));
        }

        private void SetFormPosition(string form_position)
        {
            // An empty setting leaves the form at its default start position.
            if (string.IsNullOrEmpty(form_position)) return;

            try
            {
                // Text that does not convert throws before the start position is changed, so the
                // form keeps its default position and only a warning is logged.
                var bounds = (Rectangle)new RectangleConverter().ConvertFromInvariantString(form_position);
                this.StartPosition = FormStartPosition.Manual;
                this.Bounds = bounds;
            }
            catch (Exception ex)
            {
                _logger.LogException(LogLevel.Warning, ex);
            }
        }
        #endregion Private Methods
        #region Component Event Handlers
        private void Add_Button_Click(object sender, EventArgs e)
        {
            try
            {
                // No module selected means there is nothing to show.
                if (!(Modules_ComboBox.SelectedItem is Module module)) return;

                _logger.LogDebugMessage(LogLevel.Debug3, "Showing module " + module.ProgramAlias);
                // A row is added only when the call returns true.
                if (_session.Client.ShowModuleXml(module.ProgramAlias, module.DataField, module.Description, out var data_value, out var description))
                {
                    // The reference is the prefix code joined to the picked value; for example,
                    // prefix "P" and value "123" give "P123".
                    AddLink(description, module.PrefixCode + data_value);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the dialog stays open.
                _logger.LogException(LogLevel.Error, ex);
            }
        }

        private void Remove_Button_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in Links_ListView.SelectedItems)
            {
                Links_ListView.Items.Remove(item);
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
        /// OK and Cancel carry their DialogResult values, so a click closes the dialog without a
        /// handler; Enter and Esc map to them through AcceptButton and CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.Main_TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.Links_ListView = new System.Windows.Forms.ListView();
            this.Description_ColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.Reference_ColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.Actions_FlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.Modules_ComboBox = new System.Windows.Forms.ComboBox();
            this.Add_Button = new System.Windows.Forms.Button();
            this.Remove_Button = new System.Windows.Forms.Button();
            this.Buttons_FlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.Cancel_Button = new System.Windows.Forms.Button();
            this.OK_Button = new System.Windows.Forms.Button();
            this.Main_TableLayoutPanel.SuspendLayout();
            this.Actions_FlowLayoutPanel.SuspendLayout();
            this.Buttons_FlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // Main_TableLayoutPanel
            // 
            this.Main_TableLayoutPanel.ColumnCount = 2;
            this.Main_TableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.Main_TableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.Main_TableLayoutPanel.Controls.Add(this.Links_ListView, 0, 0);
            this.Main_TableLayoutPanel.Controls.Add(this.Actions_FlowLayoutPanel, 0, 1);
            this.Main_TableLayoutPanel.Controls.Add(this.Buttons_FlowLayoutPanel, 1, 1);
            this.Main_TableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Main_TableLayoutPanel.Name = "Main_TableLayoutPanel";
            this.Main_TableLayoutPanel.RowCount = 2;
            this.Main_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.Main_TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.Main_TableLayoutPanel.TabIndex = 0;
            // 
            // Links_ListView
            // 
            this.Links_ListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.Description_ColumnHeader,
            this.Reference_ColumnHeader});
            this.Main_TableLayoutPanel.SetColumnSpan(this.Links_ListView, 2);
            this.Links_ListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Links_ListView.FullRowSelect = true;
            this.Links_ListView.HideSelection = false;
            this.Links_ListView.Name = "Links_ListView";
            this.Links_ListView.TabIndex = 0;
            this.Links_ListView.View = System.Windows.Forms.View.Details;
            // 
            // Description_ColumnHeader
            // 
            this.Description_ColumnHeader.Text = "Description";
            this.Description_ColumnHeader.Width = 420;
            // 
            // Reference_ColumnHeader
            // 
            this.Reference_ColumnHeader.Text = "Reference";
            this.Reference_ColumnHeader.Width = 160;
            // 
            // Actions_FlowLayoutPanel
            // 
            this.Actions_FlowLayoutPanel.AutoSize = true;
            this.Actions_FlowLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Actions_FlowLayoutPanel.Controls.Add(this.Modules_ComboBox);
            this.Actions_FlowLayoutPanel.Controls.Add(this.Add_Button);
            this.Actions_FlowLayoutPanel.Controls.Add(this.Remove_Button);
            this.Actions_FlowLayoutPanel.Name = "Actions_FlowLayoutPanel";
            this.Actions_FlowLayoutPanel.TabIndex = 1;
            // 
            // Modules_ComboBox
            // 
            this.Modules_ComboBox.DisplayMember = "DisplayName";
            this.Modules_ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Modules_ComboBox.Margin = new System.Windows.Forms.Padding(3, 9, 3, 3);
            this.Modules_ComboBox.Name = "Modules_ComboBox";
            this.Modules_ComboBox.Size = new System.Drawing.Size(180, 23);
            this.Modules_ComboBox.TabIndex = 0;
            // 
            // Add_Button
            // 
            this.Add_Button.MinimumSize = new System.Drawing.Size(95, 35);
            this.Add_Button.Name = "Add_Button";
            this.Add_Button.TabIndex = 1;
            this.Add_Button.Text = "&Add";
            this.Add_Button.UseVisualStyleBackColor = true;
            this.Add_Button.Click += new System.EventHandler(this.Add_Button_Click);
            // 
            // Remove_Button
            // 
            this.Remove_Button.MinimumSize = new System.Drawing.Size(95, 35);
            this.Remove_Button.Name = "Remove_Button";
            this.Remove_Button.TabIndex = 2;
            this.Remove_Button.Text = "&Remove";
            this.Remove_Button.UseVisualStyleBackColor = true;
            this.Remove_Button.Click += new System.EventHandler(this.Remove_Button_Click);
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
            this.Buttons_FlowLayoutPanel.TabIndex = 2;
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
            this.OK_Button.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OK_Button.MinimumSize = new System.Drawing.Size(95, 35);
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.TabIndex = 0;
            this.OK_Button.Text = "&OK";
            this.OK_Button.UseVisualStyleBackColor = true;
            // 
            // ChooseLinks_Form
            // 
            this.AcceptButton = this.OK_Button;
            this.CancelButton = this.Cancel_Button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(640, 380);
            this.Controls.Add(this.Main_TableLayoutPanel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "ChooseLinks_Form";
            this.Text = "Choose Links";
            this.Main_TableLayoutPanel.ResumeLayout(false);
            this.Main_TableLayoutPanel.PerformLayout();
            this.Actions_FlowLayoutPanel.ResumeLayout(false);
            this.Buttons_FlowLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        #region Private Fields

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel Main_TableLayoutPanel;
        private System.Windows.Forms.ListView Links_ListView;
        private System.Windows.Forms.ColumnHeader Description_ColumnHeader;
        private System.Windows.Forms.ColumnHeader Reference_ColumnHeader;
        private System.Windows.Forms.FlowLayoutPanel Actions_FlowLayoutPanel;
        private System.Windows.Forms.ComboBox Modules_ComboBox;
        private System.Windows.Forms.Button Add_Button;
        private System.Windows.Forms.Button Remove_Button;
        private System.Windows.Forms.FlowLayoutPanel Buttons_FlowLayoutPanel;
        private System.Windows.Forms.Button Cancel_Button;
        private System.Windows.Forms.Button OK_Button;
        #endregion Private Fields
    }
}
