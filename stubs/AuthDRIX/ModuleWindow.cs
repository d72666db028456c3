// Stand-in for the Authority client program's module window: lists a module's records and lets the
// user choose one.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AuthDRIX
{
    internal class ModuleWindow : Form
    {
        private readonly List<XElement> _rows;
        private readonly DataGridView Records_DataGridView = new DataGridView();
        private readonly Button OK_Button = new Button();
        private readonly Button Cancel_Button = new Button();

        public ModuleWindow(string prog_alias, List<XElement> rows)
        {
            _rows = rows;
            InitializeComponent();
            Text = "Authority - " + prog_alias;

            var columns = rows.SelectMany(row => row.Elements().Select(field => field.Name.LocalName)).Distinct().ToList();
            columns.ForEach(column => Records_DataGridView.Columns.Add(column, column));
            foreach (var row in rows)
            {
                Records_DataGridView.Rows.Add(columns.Select(column => (object)(string)row.Element(column)).ToArray());
            }
        }

        /// <summary>
        /// The record of the selected grid row, or null.
        /// </summary>
        public XElement SelectedRow => Records_DataGridView.CurrentRow == null ? null : _rows[Records_DataGridView.CurrentRow.Index];

        private void InitializeComponent()
        {
            Records_DataGridView.Name = "Records_DataGridView";
            Records_DataGridView.Dock = DockStyle.Fill;
            Records_DataGridView.ReadOnly = true;
            Records_DataGridView.AllowUserToAddRows = false;
            Records_DataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            Records_DataGridView.MultiSelect = false;
            OK_Button.Name = "OK_Button";
            OK_Button.Text = "&OK";
            OK_Button.DialogResult = DialogResult.OK;
            Cancel_Button.Name = "Cancel_Button";
            Cancel_Button.Text = "&Cancel";
            Cancel_Button.DialogResult = DialogResult.Cancel;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(Cancel_Button);
            buttons.Controls.Add(OK_Button);
            Controls.Add(Records_DataGridView);
            Controls.Add(buttons);
            AcceptButton = OK_Button;
            CancelButton = Cancel_Button;
            ClientSize = new System.Drawing.Size(600, 300);
        }
    }
}
