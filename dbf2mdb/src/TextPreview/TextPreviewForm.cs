/*
 * Shows a read-only text view of a file in a chosen encoding. SetFile stores the path and selects
 * the encoding in the list, and the selection-change handler then reads the file through loadFile.
 * Large files are shown only in part. Word wrap follows the check box, and EncodingIndex keeps the
 * last encoding picked.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using DbfConversion;
using Shared;
using Conversion;

namespace TextPreview
{
    public class TextPreviewForm : Form
    {
        private Panel panel3;
        private CheckBox wordWrap;
        private Label fileInfo;
        private ComboBox encodingsList;
        private TextBox txt;
        /// <summary>
        /// An encoding value in the options' numbering, not a position in encodingsList;
        /// GetEncodingItemIndex and GetEncodingAt convert between the two.
        /// </summary>
        public int EncodingIndex;
        private string filePath;
        
        public TextPreviewForm()
        {
            InitializeComponent();

            // The check box starts in step with the text box's own wrap setting.
            wordWrap.Checked = txt.WordWrap;

            SharedState.Options.FillEncodings(encodingsList);
            EncodingIndex = SharedState.Options.InputEncoding;
        }
        
        private void wordWrapCheckedChanged(object sender, EventArgs e)
        {
            txt.WordWrap = wordWrap.Checked;
        }

        public void SetFile(string path)
        {
            filePath = path;
            // The file is loaded only by encodingSelectedIndexChanged, which runs when this
            // assignment changes the selection.
            encodingsList.SelectedIndex = SharedState.Options.GetEncodingItemIndex(EncodingIndex);
        }
        
        private void loadFile()
        {
            txt.Text = "";
            try
            {
                FileInfo fi = new FileInfo(filePath);
                Encoding enc = SharedState.Options.GetEncoding(EncodingIndex);
                
                using(StreamReader sr = new StreamReader(filePath, enc))
                {
                    // A file over 1048576 bytes gets a single read of up to 1048576 characters.
                    if (fi.Length > 1048576)
                    {
                        char[] chars = new char[1048576];
                        // Read may return fewer characters than requested; only those are shown.
                        int read = sr.Read(chars, 0, 1048576);
                        txt.Text = new String(chars, 0, read);
                        fileInfo.Text = fi.Length.ToString() + " bytes (only first megabyte is shown)";
                    }
                    else
                    {
                        txt.Text = sr.ReadToEnd();
                        fileInfo.Text = fi.Length.ToString() + " bytes";
                    }
                    this.Text = filePath;
                }
            }
            catch (Exception)
            {
                // On any read error the text stays empty, because it was cleared before the try.
                fileInfo.Text = "Error: cannot load file " + filePath;
                this.Text = "No file";
            }
        }

        private void encodingSelectedIndexChanged(object sender, EventArgs e)
        {
            EncodingIndex = SharedState.Options.GetEncodingAt(encodingsList.SelectedIndex);
            loadFile();
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.panel3 = new Panel();
            this.encodingsList = new ComboBox();
            this.fileInfo = new Label();
            this.txt = new TextBox();
            this.wordWrap = new CheckBox();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel3
            // 
            this.panel3.Anchor = (AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right));
            this.panel3.BorderStyle = BorderStyle.FixedSingle;
            this.panel3.Controls.Add(this.wordWrap);
            this.panel3.Controls.Add(this.fileInfo);
            this.panel3.Controls.Add(this.encodingsList);
            this.panel3.Location = new System.Drawing.Point(0, 417);
            this.panel3.Name = "ctrlContainer";
            this.panel3.Size = new System.Drawing.Size(624, 26);
            this.panel3.TabIndex = 0;
            // 
            // encodingsList
            // 
            this.encodingsList.DropDownStyle = ComboBoxStyle.DropDownList;
            this.encodingsList.FormattingEnabled = true;
            this.encodingsList.Location = new System.Drawing.Point(3, 2);
            this.encodingsList.Name = "encodingsList";
            this.encodingsList.Size = new System.Drawing.Size(233, 21);
            this.encodingsList.TabIndex = 0;
            this.encodingsList.SelectedIndexChanged += new EventHandler(this.encodingSelectedIndexChanged);
            // 
            // fileInfo
            // 
            this.fileInfo.Anchor = (AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
            this.fileInfo.Location = new System.Drawing.Point(324, 3);
            this.fileInfo.Name = "fileInfo";
            this.fileInfo.Size = new System.Drawing.Size(295, 21);
            this.fileInfo.TabIndex = 1;
            this.fileInfo.Text = "-";
            this.fileInfo.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // txt
            // 
            this.txt.Anchor = (AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right);
            this.txt.BackColor = System.Drawing.SystemColors.Window;
            this.txt.Location = new System.Drawing.Point(0, 0);
            this.txt.Multiline = true;
            this.txt.Name = "txt";
            this.txt.ReadOnly = true;
            this.txt.ScrollBars = ScrollBars.Both;
            this.txt.Size = new System.Drawing.Size(624, 416);
            this.txt.TabIndex = 1;
            // 
            // wordWrap
            // 
            this.wordWrap.AutoSize = true;
            this.wordWrap.Location = new System.Drawing.Point(240, 5);
            this.wordWrap.Name = "wordWrap";
            this.wordWrap.Size = new System.Drawing.Size(78, 17);
            this.wordWrap.TabIndex = 2;
            this.wordWrap.Text = "Word wrap";
            this.wordWrap.UseVisualStyleBackColor = true;
            this.wordWrap.CheckedChanged += new EventHandler(this.wordWrapCheckedChanged);
            // 
            // txtPreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 442);
            this.Controls.Add(this.txt);
            this.Controls.Add(this.panel3);
            this.Name = "txtPreview";
            this.Text = "txtPreview";
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components = null;
    }
}
