using System;
using System.IO;
using System.Windows.Forms;

namespace Forms
{
    /// <summary>
    /// Main window: the tables of each database to choose from, the action for a sheet that
    /// exists, no options controls of its own (the options come from the switches and the saved
    /// settings), and the previews.
    /// </summary>
    public class MainForm : MainFormBase
    {
        public MainForm()
            : base()
        {
            InitializeOptions();
            ShowTables();
            ShowOptions();
            ShowTableAction();
            UpdateState();
            this.titleLabel.Show();
            this.versionLabel.Show();
        }

        /// <summary>
        /// Returns false without opening anything for files other than .mdb or .accdb.
        /// </summary>
        public override bool showAccessPreview(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLower();
            if (extension != ".mdb" && extension != ".accdb") return false;

            AccessViewer.AccessPreviewForm accForm = new AccessViewer.AccessPreviewForm();
            accForm.LoadFile(filePath);
            accForm.Show();
            return true;
        }

        /// <summary>
        /// Returns false without opening anything for files other than .xls or .xlsx.
        /// </summary>
        public override bool showXlsPreview(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLower();
            if (extension != ".xls" && extension != ".xlsx") return false;

            XlsPreview.XlsPreviewForm xlsForm = new XlsPreview.XlsPreviewForm();
            xlsForm.LoadFile(filePath);
            xlsForm.Show();
            return true;
        }
    }
}
