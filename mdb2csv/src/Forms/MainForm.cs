/*
 * Main window of the Access-to-delimited-text converter: the constructor builds the delimiter,
 * date, logical and quoting controls inside the base form's optionsPanel, then runs the base
 * set-up steps. Preview requests open a text preview for written output or an Access viewer for
 * database files, each shown without blocking the window.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Forms
{
    /// <summary>
    /// Main window; binds the delimiter, date, logical and quoting controls and opens previews.
    /// </summary>
    public class MainForm : MainFormBase
    {
        /// <summary>
        /// Never assigned in this class, so it stays null and Dispose only calls the base.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.GroupBox delimiters;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox delimiterRecords;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox delimiterFields;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox logical;
        private System.Windows.Forms.ComboBox dateFormat;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox escapeChar;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox escapeQuote;
        private System.Windows.Forms.CheckBox allInQuotes;
        private System.Windows.Forms.CheckBox textInQuotes;

        public MainForm()
            : base()
        {
            // Runs first, so the option controls exist and sit in optionsPanel before
            // InitializeOptions and the other base steps run.
            InitializeComponent();
            InitializeOptions();
            ShowTables();
            ShowOptions();
            UpdateState();
            // Shows titleLabel and versionLabel after all set-up steps have run.
            this.titleLabel.Show();
            this.versionLabel.Show();
        }

        /// <summary>
        /// Output files preview in the output encoding, not the input encoding.
        /// </summary>
        public override void showTxtPreview(string filePath)
        {
            TextPreview.TextPreviewForm txtPreview = new TextPreview.TextPreviewForm();
            // Set before SetFile, because SetFile selects the list entry from this index and that
            // selection is what loads the file.
            txtPreview.EncodingIndex = Shared.SharedState.Options.OutputEncoding;
            txtPreview.SetFile(filePath);
            txtPreview.Show();
        }

        /// <summary>
        /// Returns false without opening anything for files other than .mdb or .accdb, compared
        /// without regard to case.
        /// </summary>
        public override bool showAccessPreview(string filePath)
        {
			// A path without an extension gives an empty string here, so the method returns false.
			string extension = Path.GetExtension(filePath).ToLower();
            if (extension != ".mdb" && extension != ".accdb") return false;

            AccessViewer.AccessPreviewForm accForm = new AccessViewer.AccessPreviewForm();
            accForm.LoadFile(filePath);
            accForm.Show();
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out two half-width columns with a 10-pixel gap between them: delimiters above the
        /// date and logical formats on the left, quoting and escape settings on the right. Only the
        /// field delimiter box is editable, so a delimiter can be typed in besides the listed ones.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.delimiters = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.delimiterRecords = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.delimiterFields = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.logical = new System.Windows.Forms.ComboBox();
            this.dateFormat = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.escapeChar = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.escapeQuote = new System.Windows.Forms.TextBox();
            this.allInQuotes = new System.Windows.Forms.CheckBox();
            this.textInQuotes = new System.Windows.Forms.CheckBox();
            this.optionsPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.delimiters.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // optionsPanel
            // 
            this.optionsPanel.Controls.Add(this.tableLayoutPanel1);
            this.optionsPanel.Controls.SetChildIndex(this.tableLayoutPanel1, 0);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBox2, 2, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(6, 23);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(478, 194);
            this.tableLayoutPanel1.TabIndex = 4;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.delimiters, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.groupBox1, 0, 1);
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(228, 188);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // delimiters
            // 
            this.delimiters.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.delimiters.Controls.Add(this.label2);
            this.delimiters.Controls.Add(this.delimiterRecords);
            this.delimiters.Controls.Add(this.label1);
            this.delimiters.Controls.Add(this.delimiterFields);
            this.delimiters.Location = new System.Drawing.Point(3, 3);
            this.delimiters.Name = "delimiters";
            this.delimiters.Size = new System.Drawing.Size(222, 88);
            this.delimiters.TabIndex = 0;
            this.delimiters.TabStop = false;
            this.delimiters.Text = "Delimiters";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(15, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(64, 20);
            this.label2.TabIndex = 6;
            this.label2.Text = "Records:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // delimiterRecords
            // 
            this.delimiterRecords.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.delimiterRecords.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.delimiterRecords.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.delimiterRecords.FormattingEnabled = true;
            this.delimiterRecords.Items.AddRange(new object[] {
            "CRLF",
            "CR",
            "LF"});
            this.delimiterRecords.Location = new System.Drawing.Point(85, 55);
            this.delimiterRecords.Name = "delimiterRecords";
            this.delimiterRecords.Size = new System.Drawing.Size(120, 21);
            this.delimiterRecords.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(15, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 20);
            this.label1.TabIndex = 4;
            this.label1.Text = "Fields:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // delimiterFields
            // 
            this.delimiterFields.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.delimiterFields.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.delimiterFields.FormattingEnabled = true;
            this.delimiterFields.Items.AddRange(new object[] {
            ",",
            ";",
            "|",
            "TAB"});
            this.delimiterFields.Location = new System.Drawing.Point(85, 19);
            this.delimiterFields.Name = "delimiterFields";
            this.delimiterFields.Size = new System.Drawing.Size(120, 21);
            this.delimiterFields.TabIndex = 3;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.logical);
            this.groupBox1.Controls.Add(this.dateFormat);
            this.groupBox1.Location = new System.Drawing.Point(3, 97);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(222, 88);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(10, 56);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(64, 20);
            this.label5.TabIndex = 7;
            this.label5.Text = "Logical:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(14, 18);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(64, 20);
            this.label6.TabIndex = 8;
            this.label6.Text = "Date:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // logical
            // 
            this.logical.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.logical.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.logical.FormattingEnabled = true;
            this.logical.Items.AddRange(new object[] {
            "As Is",
            "1/0",
            "True/False",
            "Yes/No"});
            this.logical.Location = new System.Drawing.Point(84, 55);
            this.logical.Name = "logical";
            this.logical.Size = new System.Drawing.Size(121, 21);
            this.logical.TabIndex = 6;
            // 
            // dateFormat
            // 
            this.dateFormat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.dateFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dateFormat.FormattingEnabled = true;
            this.dateFormat.Items.AddRange(new object[] {
            "dd.mm.yyyy",
            "mm.dd.yyyy",
            "yyyy.mm.dd",
            "dd-mm-yyyy",
            "mm-dd-yyyy",
            "yyyy-mm-dd",
            "dd/mm/yyyy",
            "mm/dd/yyyy",
            "yyyy/mm/dd",
            "yyyymmdd"});
            this.dateFormat.Location = new System.Drawing.Point(84, 18);
            this.dateFormat.Name = "dateFormat";
            this.dateFormat.Size = new System.Drawing.Size(121, 21);
            this.dateFormat.TabIndex = 7;
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.escapeChar);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.escapeQuote);
            this.groupBox2.Controls.Add(this.allInQuotes);
            this.groupBox2.Controls.Add(this.textInQuotes);
            this.groupBox2.Location = new System.Drawing.Point(247, 3);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(3, 3, 3, 5);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(228, 186);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(18, 157);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(46, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "Before \\";
            // 
            // escapeChar
            // 
            this.escapeChar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.escapeChar.Location = new System.Drawing.Point(112, 154);
            this.escapeChar.Name = "escapeChar";
            this.escapeChar.Size = new System.Drawing.Size(100, 20);
            this.escapeChar.TabIndex = 4;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(18, 121);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(46, 13);
            this.label3.TabIndex = 3;
            this.label3.Text = "Before \"";
            // 
            // escapeQuote
            // 
            this.escapeQuote.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.escapeQuote.Location = new System.Drawing.Point(112, 118);
            this.escapeQuote.Name = "escapeQuote";
            this.escapeQuote.Size = new System.Drawing.Size(100, 20);
            this.escapeQuote.TabIndex = 2;
            // 
            // allInQuotes
            // 
            this.allInQuotes.AutoSize = true;
            this.allInQuotes.Location = new System.Drawing.Point(20, 61);
            this.allInQuotes.Name = "allInQuotes";
            this.allInQuotes.Size = new System.Drawing.Size(98, 17);
            this.allInQuotes.TabIndex = 1;
            this.allInQuotes.Text = "All in Quotes \"\"";
            this.allInQuotes.UseVisualStyleBackColor = true;
            // 
            // textInQuotes
            // 
            this.textInQuotes.AutoSize = true;
            this.textInQuotes.Location = new System.Drawing.Point(21, 26);
            this.textInQuotes.Name = "textInQuotes";
            this.textInQuotes.Size = new System.Drawing.Size(108, 17);
            this.textInQuotes.TabIndex = 0;
            this.textInQuotes.Text = "Text in Quotes \"\"";
            this.textInQuotes.UseVisualStyleBackColor = true;
            // 
            // mdb2csvForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(524, 462);
            this.Name = "mdb2csvForm";
            this.Text = "Form1";
            this.optionsPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.delimiters.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
