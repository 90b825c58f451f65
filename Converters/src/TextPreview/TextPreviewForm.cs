/*
 * Shows a file read-only in the text box, decoded with the chosen encoding. SetFile stores the
 * path and selects the combo row that matches EncodingIndex. That selection raises
 * SelectedIndexChanged, which converts the row back to an encoding number and calls loadFile. So
 * nothing is read until the selection event runs, and the path must be set first. The word-wrap
 * checkbox and the text box are kept in step both ways.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace TextPreview
{
    public class TextPreviewForm : Form
    {
        /// <summary>
        /// This is an options-level encoding number, not a combo row. GetEncodingItemIndex and
        /// GetEncodingAt translate between the two.
        /// </summary>
        public int EncodingIndex;
        String path;

        private IContainer components = null;
        private Panel ctrlContainer;
        private CheckBox wordWrap;
        private Label fileInfo;
        private ComboBox encodingsList;
        private TextBox txt;

        public TextPreviewForm()
        {
            InitializeComponent();
            // Starts the checkbox from the text box's current wrap state, so the first toggle
            // flips the real setting.
            this.wordWrap.Checked = this.txt.WordWrap;
            Shared.SharedState.Options.FillEncodings(this.encodingsList);
            this.EncodingIndex = Shared.SharedState.Options.InputEncoding;
        }

        private void wordWrap_CheckedChanged(object sender, EventArgs e)
        {
            this.txt.WordWrap = this.wordWrap.Checked;
        }

        public void SetFile(String path)
        {
            this.path = path;
            // Loading happens in the SelectedIndexChanged handler that this assignment triggers,
            // not here.
            this.encodingsList.SelectedIndex = Shared.SharedState.Options.GetEncodingItemIndex(this.EncodingIndex);
        }

        void loadFile()
        {
            // Cleared first, so a failed load leaves the box empty rather than showing the
            // previous file.
            this.txt.Text = "";
            try
            {
                FileInfo fi = new FileInfo(this.path);
                Encoding enc = Shared.SharedState.Options.GetEncoding(this.EncodingIndex);
                using (System.IO.StreamReader sr = new System.IO.StreamReader(this.path, enc))
                {
                    // The test uses the byte length, while the cap is 1,048,576 characters. Only
                    // the count actually read is turned into the string, so a short read adds no
                    // trailing blank characters.
                    if (fi.Length > 1024 * 1024)
                    {
                        Char[] chars = new Char[1024 * 1024];
                        int read = sr.Read(chars, 0, 1024 * 1024);
                        this.txt.Text = new String(chars, 0, read);
                        this.fileInfo.Text = fi.Length.ToString() + " bytes (only first megabyte is shown)";
                    }
                    else
                    {
                        this.txt.Text = sr.ReadToEnd();
                        this.fileInfo.Text = fi.Length.ToString()+" bytes";
                    }
                    this.Text = this.path;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a missing file or a bad path, lands here and resets the
                // title.
                this.fileInfo.Text = "Error: cannot load file " + this.path;
                this.Text = "No file";
            }
        }

        private void encodingsList_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.EncodingIndex = Shared.SharedState.Options.GetEncodingAt(this.encodingsList.SelectedIndex);
            this.loadFile();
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
            this.ctrlContainer = new System.Windows.Forms.Panel();
            this.encodingsList = new System.Windows.Forms.ComboBox();
            this.fileInfo = new System.Windows.Forms.Label();
            this.txt = new System.Windows.Forms.TextBox();
            this.wordWrap = new System.Windows.Forms.CheckBox();
            this.ctrlContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // ctrlContainer
            // 
            this.ctrlContainer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ctrlContainer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ctrlContainer.Controls.Add(this.wordWrap);
            this.ctrlContainer.Controls.Add(this.fileInfo);
            this.ctrlContainer.Controls.Add(this.encodingsList);
            this.ctrlContainer.Location = new System.Drawing.Point(0, 417);
            this.ctrlContainer.Name = "ctrlContainer";
            this.ctrlContainer.Size = new System.Drawing.Size(624, 26);
            this.ctrlContainer.TabIndex = 0;
            // 
            // encodingsList
            // 
            this.encodingsList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.encodingsList.FormattingEnabled = true;
            this.encodingsList.Location = new System.Drawing.Point(3, 2);
            this.encodingsList.Name = "encodingsList";
            this.encodingsList.Size = new System.Drawing.Size(233, 21);
            this.encodingsList.TabIndex = 0;
            this.encodingsList.SelectedIndexChanged += new System.EventHandler(this.encodingsList_SelectedIndexChanged);
            // 
            // fileInfo
            // 
            this.fileInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.fileInfo.Location = new System.Drawing.Point(324, 3);
            this.fileInfo.Name = "fileInfo";
            this.fileInfo.Size = new System.Drawing.Size(295, 21);
            this.fileInfo.TabIndex = 1;
            this.fileInfo.Text = "-";
            this.fileInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txt
            // 
            this.txt.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txt.BackColor = System.Drawing.SystemColors.Window;
            this.txt.Location = new System.Drawing.Point(0, 0);
            this.txt.Multiline = true;
            this.txt.Name = "txt";
            this.txt.ReadOnly = true;
            this.txt.ScrollBars = System.Windows.Forms.ScrollBars.Both;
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
            this.wordWrap.CheckedChanged += new System.EventHandler(this.wordWrap_CheckedChanged);
            // 
            // txtPreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 442);
            this.Controls.Add(this.txt);
            this.Controls.Add(this.ctrlContainer);
            this.Name = "txtPreview";
            this.Text = "txtPreview";
            this.ctrlContainer.ResumeLayout(false);
            this.ctrlContainer.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
