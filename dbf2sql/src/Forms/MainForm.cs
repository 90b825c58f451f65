using System;
using System.IO;
using System.Windows.Forms;

namespace Forms
{
    /// <summary>
    /// Main window; no options controls of its own. Opens the DBF preview for input and the text
    /// preview for the script.
    /// </summary>
    public class MainForm : MainFormBase
    {
        public MainForm()
            : base()
        {
            InitializeOptions();
            ShowOptions();
            UpdateState();
        }

        /// <summary>
        /// The script previews in the output encoding, not the input encoding.
        /// </summary>
        public override void showTxtPreview(string filePath)
        {
            TextPreview.TextPreviewForm txtPreview = new TextPreview.TextPreviewForm();
            txtPreview.EncodingIndex = Shared.SharedState.Options.OutputEncoding;
            txtPreview.SetFile(filePath);
            txtPreview.Show();
        }

        /// <summary>
        /// Returns false without opening anything for files other than .dbf, compared without
        /// regard to case. The preview starts in the input encoding.
        /// </summary>
        public override bool showDBFPreview(string filePath)
        {
            if (Path.GetExtension(filePath).ToLower() != ".dbf") return false;

            DbfViewer.PreviewForm viewer = new DbfViewer.PreviewForm();
            viewer.LoadFile(filePath);
            viewer.Show();
            return true;
        }
    }
}
