/*
 * Shows an Access database read-only. LoadFile opens the file and fills the table list. Choosing a
 * table in the list loads that whole table into the grid and shows its row and column counts. The
 * open database is kept between selections and replaced on each LoadFile.
 */
using System;
using System.Windows.Forms;

namespace AccessViewer
{
    /// <summary>
    /// Read-only view of an .mdb or .accdb file: a table list and a grid with the chosen table.
    /// </summary>
    public class AccessPreviewForm : Form
    {
        private Database.AccessDatabase database;
        private DataGridView grid;
        private Panel ctrlContainer;
        private Label fileInfo;
        private ComboBox tablesList;

        public AccessPreviewForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A file that cannot be opened leaves an empty window that says so.
        /// </summary>
        public void LoadFile(string path)
        {
            database = new Database.AccessDatabase();
            tablesList.Items.Clear();
            // The password comes from the shared options. On failure the list stays empty and the
            // database field is cleared.
            if (!database.OpenDatabase(path, Shared.SharedState.Options.DatabasePassword))
            {
                fileInfo.Text = "Error: cannot load file " + path;
                this.Text = "No file";
                database = null;
                return;
            }
            this.Text = path;
            foreach (string s in database.GetTableNames()) { tablesList.Items.Add(s); }
            // Selecting the first table raises SelectedIndexChanged, which fills the grid.
            if (tablesList.Items.Count > 0) { tablesList.SelectedIndex = 0; }
        }

        private void tablesList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Each selection loads the whole table again and rebinds the grid to the new
            // DataTable.
            System.Data.DataTable dt = database.LoadTable(tablesList.SelectedItem.ToString());
            grid.DataSource = dt;
            fileInfo.Text = dt.Rows.Count.ToString() + " Rows | " + dt.Columns.Count.ToString() + " Columns";
        }

        private void InitializeComponent()
        {
            this.grid = new DataGridView();
            this.ctrlContainer = new Panel();
            this.fileInfo = new Label();
            this.tablesList = new ComboBox();
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.Dock = DockStyle.Fill;
            this.grid.ReadOnly = true;
            this.grid.Name = "grid";
            this.ctrlContainer.Dock = DockStyle.Bottom;
            this.ctrlContainer.Height = 26;
            this.ctrlContainer.BorderStyle = BorderStyle.FixedSingle;
            this.ctrlContainer.Controls.Add(this.fileInfo);
            this.ctrlContainer.Controls.Add(this.tablesList);
            this.tablesList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.tablesList.Location = new System.Drawing.Point(3, 2);
            this.tablesList.Size = new System.Drawing.Size(233, 21);
            this.tablesList.Name = "tablesList";
            this.tablesList.SelectedIndexChanged += new EventHandler(this.tablesList_SelectedIndexChanged);
            this.fileInfo.Location = new System.Drawing.Point(324, 3);
            this.fileInfo.Size = new System.Drawing.Size(295, 21);
            this.fileInfo.Text = "-";
            this.ClientSize = new System.Drawing.Size(624, 442);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.ctrlContainer);
            this.Name = "accessPreview";
            this.Text = "accessPreview";
        }
    }
}
