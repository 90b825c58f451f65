using System;
using System.IO;
using System.Windows.Forms;

namespace Forms
{
    /// <summary>
    /// Main window: the sheets of each workbook to choose from, no options controls of its own
    /// (the options come from the switches and the saved settings), and the previews.
    /// </summary>
    public class MainForm : MainFormBase
    {
        public MainForm()
            : base()
        {
            InitializeOptions();
            ShowTables();
            ShowOptions();
            UpdateState();
            this.titleLabel.Show();
            this.versionLabel.Show();
        }

        /// <summary>
        /// Output files preview in the output encoding.
        /// </summary>
        public override void showTxtPreview(string filePath)
        {
            TextPreview.TextPreviewForm txtPreview = new TextPreview.TextPreviewForm();
            txtPreview.EncodingIndex = Shared.SharedState.Options.OutputEncoding;
            txtPreview.SetFile(filePath);
            txtPreview.Show();
        }

        /// <summary>
        /// Returns false without opening anything for files other than .xls, .xlsx or .xlsm.
        /// </summary>
        public override bool showXlsPreview(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLower();
            if (extension != ".xls" && extension != ".xlsx" && extension != ".xlsm") return false;

            XlsPreview.XlsPreviewForm xlsForm = new XlsPreview.XlsPreviewForm();
            xlsForm.LoadFile(filePath);
            xlsForm.Show();
            return true;
        }
    }
}
