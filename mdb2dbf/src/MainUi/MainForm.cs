/*
 * Windows Forms window for DBF export options, built on MainFormBase. It creates and lays out
 * controls for memo file type, block size, driver name, logical and precision output, and field
 * naming, then runs the base class set-up calls. It also overrides two preview hooks: each checks
 * the file extension and opens a matching preview window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace MainUi
{
    /// <summary>
    /// Main options window; the controls set DBF type, memo block size, logical and decimal output,
    /// and field naming.
    /// </summary>
    public class MainForm : Forms.MainFormBase
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox formatGroupBox;
        private System.Windows.Forms.TextBox driverNameTextBox;
        private System.Windows.Forms.Label driverNameLabel;
        private System.Windows.Forms.Label blockSizeLabel;
        private System.Windows.Forms.ComboBox blockSizeComboBox;
        private System.Windows.Forms.Label memoTypeLabel;
        private System.Windows.Forms.ComboBox fileTypeComboBox;
        private System.Windows.Forms.TableLayoutPanel optionsTableLayout;
        private System.Windows.Forms.GroupBox valuesGroupBox;
        private System.Windows.Forms.Label precisionLabel;
        private System.Windows.Forms.ComboBox precisionComboBox;
        private System.Windows.Forms.Label logicalLabel;
        private System.Windows.Forms.ComboBox logicalComboBox;
        private System.Windows.Forms.GroupBox namesGroupBox;
        private System.Windows.Forms.CheckBox upperNamesCheckBox;
        private System.Windows.Forms.CheckBox allCharacterCheckBox;

        public MainForm()
        {
            InitializeComponent();
            // These set-up calls run after InitializeComponent, as they may touch the controls it
            // creates.
            InitializeOptions();
            ShowTables();
            ShowOptions();
            UpdateState();
            // titleLabel and versionLabel are not declared here, so they come from MainFormBase;
            // they are shown only after options and state are set.
            titleLabel.Show();
            versionLabel.Show();
        }

        /// <summary>
        /// Only .dbf files are previewed here; false lets the caller fall back to another
        /// previewer.
        /// </summary>
        public override bool showDBFPreview(string fileName)
        {
            // ToLower makes the extension check case-insensitive, so ".DBF" also matches.
            string extension = Path.GetExtension(fileName).ToLower();
            if (extension == ".dbf")
            {
                // The preview window is modeless, so Show returns at once and the method reports
                // true while the window stays open.
                DbfViewer.PreviewForm form = new DbfViewer.PreviewForm();
                form.LoadFile(fileName);
                form.Show();
                return true;
            }
            return false;
        }

        public override bool showAccessPreview(string fileName)
        {
            string extension = Path.GetExtension(fileName).ToLower();
            // Both .mdb and .accdb are opened by the Access previewer.
            if (!(extension == ".mdb") && !(extension == ".accdb"))
            {
                // Any other extension returns false, including the empty string that
                // Path.GetExtension gives for a name without one.
                return false;
            }
            AccessViewer.AccessPreviewForm form = new AccessViewer.AccessPreviewForm();
            form.LoadFile(fileName);
            form.Show();
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, and only if it was ever
            // assigned.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout is suspended on each container while controls are added and positioned, then
        /// resumed, so sizes are computed once.
        /// </summary>
        private void InitializeComponent()
        {
            this.formatGroupBox = new System.Windows.Forms.GroupBox();
            this.driverNameTextBox = new System.Windows.Forms.TextBox();
            this.driverNameLabel = new System.Windows.Forms.Label();
            this.blockSizeLabel = new System.Windows.Forms.Label();
            this.blockSizeComboBox = new System.Windows.Forms.ComboBox();
            this.memoTypeLabel = new System.Windows.Forms.Label();
            this.fileTypeComboBox = new System.Windows.Forms.ComboBox();
            this.optionsTableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.valuesGroupBox = new System.Windows.Forms.GroupBox();
            this.precisionLabel = new System.Windows.Forms.Label();
            this.precisionComboBox = new System.Windows.Forms.ComboBox();
            this.logicalLabel = new System.Windows.Forms.Label();
            this.logicalComboBox = new System.Windows.Forms.ComboBox();
            this.namesGroupBox = new System.Windows.Forms.GroupBox();
            this.upperNamesCheckBox = new System.Windows.Forms.CheckBox();
            this.allCharacterCheckBox = new System.Windows.Forms.CheckBox();
            this.optionsPanel.SuspendLayout();
            this.formatGroupBox.SuspendLayout();
            this.optionsTableLayout.SuspendLayout();
            this.valuesGroupBox.SuspendLayout();
            this.namesGroupBox.SuspendLayout();
            this.SuspendLayout();

            this.optionsPanel.Controls.Add(this.optionsTableLayout);
            this.optionsPanel.Controls.Add(this.formatGroupBox);
            this.optionsPanel.Controls.SetChildIndex(this.formatGroupBox, 0);
            this.optionsPanel.Controls.SetChildIndex(this.optionsTableLayout, 0);

            this.formatGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.formatGroupBox.Controls.Add(this.driverNameTextBox);
            this.formatGroupBox.Controls.Add(this.driverNameLabel);
            this.formatGroupBox.Controls.Add(this.blockSizeLabel);
            this.formatGroupBox.Controls.Add(this.blockSizeComboBox);
            this.formatGroupBox.Controls.Add(this.memoTypeLabel);
            this.formatGroupBox.Controls.Add(this.fileTypeComboBox);
            this.formatGroupBox.Location = new System.Drawing.Point(9, 121);
            this.formatGroupBox.Name = "groupBox3";
            this.formatGroupBox.Size = new System.Drawing.Size(471, 122);
            this.formatGroupBox.TabIndex = 5;
            this.formatGroupBox.TabStop = false;

            this.driverNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.driverNameTextBox.Location = new System.Drawing.Point(252, 88);
            this.driverNameTextBox.Name = "driverName";
            this.driverNameTextBox.Size = new System.Drawing.Size(202, 20);
            this.driverNameTextBox.TabIndex = 9;

            this.driverNameLabel.AutoSize = true;
            this.driverNameLabel.Location = new System.Drawing.Point(11, 87);
            this.driverNameLabel.Name = "label5";
            this.driverNameLabel.Size = new System.Drawing.Size(166, 13);
            this.driverNameLabel.TabIndex = 8;
            this.driverNameLabel.Text = "Driver name (dBase Level 7 only):";
            this.driverNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.blockSizeLabel.AutoSize = true;
            this.blockSizeLabel.Location = new System.Drawing.Point(11, 52);
            this.blockSizeLabel.Name = "label2";
            this.blockSizeLabel.Size = new System.Drawing.Size(55, 13);
            this.blockSizeLabel.TabIndex = 5;
            this.blockSizeLabel.Text = "Blocksize:";
            this.blockSizeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.blockSizeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.blockSizeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.blockSizeComboBox.FormattingEnabled = true;
            this.blockSizeComboBox.Location = new System.Drawing.Point(252, 53);
            this.blockSizeComboBox.Name = "blockSize";
            this.blockSizeComboBox.Size = new System.Drawing.Size(202, 21);
            this.blockSizeComboBox.TabIndex = 4;

            this.memoTypeLabel.AutoSize = true;
            this.memoTypeLabel.Location = new System.Drawing.Point(11, 19);
            this.memoTypeLabel.Name = "label3";
            this.memoTypeLabel.Size = new System.Drawing.Size(104, 13);
            this.memoTypeLabel.TabIndex = 3;
            this.memoTypeLabel.Text = "Type of memo fields:";
            this.memoTypeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.fileTypeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.fileTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.fileTypeComboBox.FormattingEnabled = true;
            this.fileTypeComboBox.Items.AddRange(new object[] {
            "Auto",
            "dBase III",
            "FoxPro",
            "dBase IV",
            "Visual FoxPro",
            "SMT",
            "dBase Level 7"});
            this.fileTypeComboBox.Location = new System.Drawing.Point(252, 19);
            this.fileTypeComboBox.Name = "typeOfFile";
            this.fileTypeComboBox.Size = new System.Drawing.Size(202, 21);
            this.fileTypeComboBox.TabIndex = 2;

            this.optionsTableLayout.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.optionsTableLayout.ColumnCount = 2;
            this.optionsTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.optionsTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.optionsTableLayout.Controls.Add(this.valuesGroupBox, 0, 0);
            this.optionsTableLayout.Controls.Add(this.namesGroupBox, 0, 0);
            this.optionsTableLayout.Location = new System.Drawing.Point(9, 15);
            this.optionsTableLayout.Name = "tableLayoutPanel1";
            this.optionsTableLayout.RowCount = 1;
            this.optionsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.optionsTableLayout.Size = new System.Drawing.Size(471, 100);
            this.optionsTableLayout.TabIndex = 7;

            this.valuesGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.valuesGroupBox.Controls.Add(this.precisionLabel);
            this.valuesGroupBox.Controls.Add(this.precisionComboBox);
            this.valuesGroupBox.Controls.Add(this.logicalLabel);
            this.valuesGroupBox.Controls.Add(this.logicalComboBox);
            this.valuesGroupBox.Location = new System.Drawing.Point(238, 3);
            this.valuesGroupBox.Name = "groupBox2";
            this.valuesGroupBox.Size = new System.Drawing.Size(230, 94);
            this.valuesGroupBox.TabIndex = 7;
            this.valuesGroupBox.TabStop = false;

            this.precisionLabel.Location = new System.Drawing.Point(6, 65);
            this.precisionLabel.Name = "label1";
            this.precisionLabel.Size = new System.Drawing.Size(64, 20);
            this.precisionLabel.TabIndex = 9;
            this.precisionLabel.Text = "Precision:";
            this.precisionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.precisionComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.precisionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.precisionComboBox.FormattingEnabled = true;
            this.precisionComboBox.Items.AddRange(new object[] {
            "Auto",
            "0.",
            "0.0",
            "0.00",
            "0.000",
            "0.0000",
            "0.00000",
            "0.000000",
            "0.0000000"});
            this.precisionComboBox.Location = new System.Drawing.Point(92, 64);
            this.precisionComboBox.Name = "precision";
            this.precisionComboBox.Size = new System.Drawing.Size(121, 21);
            this.precisionComboBox.TabIndex = 8;

            this.logicalLabel.Location = new System.Drawing.Point(6, 24);
            this.logicalLabel.Name = "label4";
            this.logicalLabel.Size = new System.Drawing.Size(64, 20);
            this.logicalLabel.TabIndex = 7;
            this.logicalLabel.Text = "Logical:";
            this.logicalLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            this.logicalComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.logicalComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.logicalComboBox.FormattingEnabled = true;
            this.logicalComboBox.Items.AddRange(new object[] {
            "As Is",
            "1/0",
            "True/False",
            "Yes/No"});
            this.logicalComboBox.Location = new System.Drawing.Point(92, 23);
            this.logicalComboBox.Name = "logical";
            this.logicalComboBox.Size = new System.Drawing.Size(121, 21);
            this.logicalComboBox.TabIndex = 6;

            this.namesGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.namesGroupBox.Controls.Add(this.upperNamesCheckBox);
            this.namesGroupBox.Controls.Add(this.allCharacterCheckBox);
            this.namesGroupBox.Location = new System.Drawing.Point(3, 3);
            this.namesGroupBox.Name = "groupBox1";
            this.namesGroupBox.Size = new System.Drawing.Size(229, 94);
            this.namesGroupBox.TabIndex = 5;
            this.namesGroupBox.TabStop = false;

            this.upperNamesCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.upperNamesCheckBox.AutoSize = true;
            this.upperNamesCheckBox.Location = new System.Drawing.Point(14, 23);
            this.upperNamesCheckBox.Name = "upperNames";
            this.upperNamesCheckBox.Size = new System.Drawing.Size(177, 17);
            this.upperNamesCheckBox.TabIndex = 4;
            this.upperNamesCheckBox.Text = "Field names are in UPPER case";
            this.upperNamesCheckBox.UseVisualStyleBackColor = true;

            this.allCharacterCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.allCharacterCheckBox.AutoSize = true;
            this.allCharacterCheckBox.Location = new System.Drawing.Point(14, 64);
            this.allCharacterCheckBox.Name = "allCharacter";
            this.allCharacterCheckBox.Size = new System.Drawing.Size(131, 17);
            this.allCharacterCheckBox.TabIndex = 3;
            this.allCharacterCheckBox.Text = "All fields are Character";
            this.allCharacterCheckBox.UseVisualStyleBackColor = true;

            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(524, 462);
            this.Name = "mdb2dbfForm";
            this.Text = "Form1";

            this.optionsPanel.ResumeLayout(false);
            this.formatGroupBox.ResumeLayout(false);
            this.formatGroupBox.PerformLayout();
            this.optionsTableLayout.ResumeLayout(false);
            this.valuesGroupBox.ResumeLayout(false);
            this.namesGroupBox.ResumeLayout(false);
            this.namesGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
