/*
 * Shows a file read-only in a chosen text encoding, with a word wrap toggle. SetFile stores the
 * path and selects the combo entry for EncodingIndex; the resulting selection change runs
 * EncodingChanged, which updates EncodingIndex and calls LoadFile. Files over 1048576 bytes are
 * cut to their first 1048576 characters, and the label shows the full size in bytes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace TextPreview
{
    public class TextPreviewForm : Form
    {
        public int EncodingIndex;
        private string filePath;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel controlPanel;
        private System.Windows.Forms.CheckBox wordWrapCheckBox;
        private System.Windows.Forms.Label fileInfoLabel;
        private System.Windows.Forms.ComboBox encodingsComboBox;
        private System.Windows.Forms.TextBox textBox;

        public TextPreviewForm()
        {
            InitializeComponent();
            // The checkbox starts in the text box's current WordWrap state, so the two agree
            // before any click.
            wordWrapCheckBox.Checked = textBox.WordWrap;
            // The encoding list is filled before the saved index is read, so SetFile can select
            // an entry that exists.
            Shared.SharedState.Options.FillEncodings(encodingsComboBox);
            EncodingIndex = Shared.SharedState.Options.InputEncoding;
        }

        private void WordWrapCheckedChanged(object sender, EventArgs e)
        {
            textBox.WordWrap = wordWrapCheckBox.Checked;
        }

        /// <summary>
        /// The file is not read here; it is loaded only when the selection change raises
        /// EncodingChanged.
        /// </summary>
        public void SetFile(string path)
        {
            filePath = path;
            // GetEncodingItemIndex turns the stored encoding value into a list position, and
            // GetEncodingAt in EncodingChanged turns the position back.
            encodingsComboBox.SelectedIndex = Shared.SharedState.Options.GetEncodingItemIndex(EncodingIndex);
        }

        private void LoadFile()
        {
            // Cleared first, so a failed load leaves the box empty and not showing the previous
            // file.
            textBox.Text = "";
            try
            {
                FileInfo info = new FileInfo(filePath);
                Encoding encoding = Shared.SharedState.Options.GetEncoding(EncodingIndex);
                using (StreamReader reader = new StreamReader(filePath, encoding))
                {
                    // A single Read of up to 1048576 chars is made, and it may return fewer.
                    if (info.Length > 1048576L)
                    {
                        char[] buffer = new char[1048576];
                        int count = reader.Read(buffer, 0, 1048576);
                        // Only the chars read go into the text, so a short read adds no '\0' tail.
                        textBox.Text = new string(buffer, 0, count);
                        fileInfoLabel.Text = info.Length.ToString() + " bytes (only first megabyte is shown)";
                    }
                    else
                    {
                        textBox.Text = reader.ReadToEnd();
                        fileInfoLabel.Text = info.Length.ToString() + " bytes";
                    }
                    this.Text = filePath;
                }
            }
            catch (Exception)
            {
                // Any failure, whether a missing file, no access or a bad path, shows this label
                // and the title "No file".
                fileInfoLabel.Text = "Error: cannot load file " + filePath;
                this.Text = "No file";
            }
        }

        private void EncodingChanged(object sender, EventArgs e)
        {
            EncodingIndex = Shared.SharedState.Options.GetEncodingAt(encodingsComboBox.SelectedIndex);
            // Changing the encoding reloads the whole file from disk.
            LoadFile();
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not during finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a read-only multiline text box above a panel holding the encoding
        /// list, the word wrap box and the size label, with handlers attached for the list and the
        /// checkbox.
        /// </summary>
        private void InitializeComponent()
        {
            controlPanel = new System.Windows.Forms.Panel();
            encodingsComboBox = new System.Windows.Forms.ComboBox();
            fileInfoLabel = new System.Windows.Forms.Label();
            textBox = new System.Windows.Forms.TextBox();
            wordWrapCheckBox = new System.Windows.Forms.CheckBox();
            controlPanel.SuspendLayout();
            this.SuspendLayout();

            controlPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            controlPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            controlPanel.Controls.Add(this.wordWrapCheckBox);
            controlPanel.Controls.Add(this.fileInfoLabel);
            controlPanel.Controls.Add(this.encodingsComboBox);
            controlPanel.Location = new System.Drawing.Point(0, 417);
            controlPanel.Name = "ctrlContainer";
            controlPanel.Size = new System.Drawing.Size(624, 26);
            controlPanel.TabIndex = 0;

            encodingsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            encodingsComboBox.FormattingEnabled = true;
            encodingsComboBox.Location = new System.Drawing.Point(3, 2);
            encodingsComboBox.Name = "encodingsList";
            encodingsComboBox.Size = new System.Drawing.Size(233, 21);
            encodingsComboBox.TabIndex = 0;
            encodingsComboBox.SelectedIndexChanged += new System.EventHandler(this.EncodingChanged);

            fileInfoLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            fileInfoLabel.Location = new System.Drawing.Point(324, 3);
            fileInfoLabel.Name = "fileInfo";
            fileInfoLabel.Size = new System.Drawing.Size(295, 21);
            fileInfoLabel.TabIndex = 1;
            fileInfoLabel.Text = "-";
            fileInfoLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            textBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            textBox.BackColor = System.Drawing.SystemColors.Window;
            textBox.Location = new System.Drawing.Point(0, 0);
            textBox.Multiline = true;
            textBox.Name = "txt";
            textBox.ReadOnly = true;
            textBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            textBox.Size = new System.Drawing.Size(624, 416);
            textBox.TabIndex = 1;

            wordWrapCheckBox.AutoSize = true;
            wordWrapCheckBox.Location = new System.Drawing.Point(240, 5);
            wordWrapCheckBox.Name = "wordWrap";
            wordWrapCheckBox.Size = new System.Drawing.Size(78, 17);
            wordWrapCheckBox.TabIndex = 2;
            wordWrapCheckBox.Text = "Word wrap";
            wordWrapCheckBox.UseVisualStyleBackColor = true;
            wordWrapCheckBox.CheckedChanged += new System.EventHandler(this.WordWrapCheckedChanged);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 442);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.controlPanel);
            this.Name = "txtPreview";
            this.Text = "txtPreview";
            controlPanel.ResumeLayout(false);
            controlPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
