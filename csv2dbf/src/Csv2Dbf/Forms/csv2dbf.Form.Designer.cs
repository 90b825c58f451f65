using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Resources;

#pragma warning disable IDE1006

namespace Csv2Dbf.Forms
{
    public class ConversionOptionsForm : global::Forms.MainFormBase
    {
        private System.ComponentModel.IContainer components = null;

        public ConversionOptionsForm()
        {
            Startup.Initializer.EnsureInitialized();
            InitializeComponent();
            InitializeOptions();
            ShowOptions();
            UpdateState();
        }

        public override bool showDBFPreview(string filename)
        {
            var fileExtension = Path.GetExtension(filename).ToLower();
            if (fileExtension == ".dbf")
            {
                DbfViewer.PreviewForm viewer = new DbfViewer.PreviewForm();
                viewer.EncodingIndex = Shared.SharedState.Options.OutputEncoding;
                viewer.LoadFile(filename);
                viewer.Show();
                return true;
            }
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            groupBox3 = new GroupBox();
            driverName = new TextBox();
            label5 = new Label();
            label2 = new Label();
            blockSize = new ComboBox();
            label3 = new Label();
            typeOfFile = new ComboBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            groupBox2 = new GroupBox();
            label6 = new Label();
            startRow = new NumericUpDown();
            label1 = new Label();
            label4 = new Label();
            dateFormat = new ComboBox();
            delimiterFields = new ComboBox();
            groupBox1 = new GroupBox();
            upperNames = new CheckBox();
            firstLine = new CheckBox();
            allCharacter = new CheckBox();
            optionsPanel.SuspendLayout();
            groupBox3.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)startRow).BeginInit();
            groupBox1.SuspendLayout();
            SuspendLayout();
            //
            optionsPanel.Controls.Add(tableLayoutPanel1);
            optionsPanel.Controls.Add(groupBox3);
            optionsPanel.Controls.SetChildIndex(groupBox3, 0);
            optionsPanel.Controls.SetChildIndex(tableLayoutPanel1, 0);
            //
            // groupBox3
            //
            groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            groupBox3.Controls.Add(driverName);
            groupBox3.Controls.Add(label5);
            groupBox3.Controls.Add(label2);
            groupBox3.Controls.Add(blockSize);
            groupBox3.Controls.Add(label3);
            groupBox3.Controls.Add(typeOfFile);
            groupBox3.Location = new Point(10, 126);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(471, 122);
            groupBox3.TabIndex = 5;
            groupBox3.TabStop = false;
            //
            // driverName
            //
            driverName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            driverName.Location = new Point(252, 88);
            driverName.Name = "driverName";
            driverName.Size = new Size(202, 20);
            driverName.TabIndex = 9;
            //
            // label5
            //
            label5.AutoSize = true;
            label5.Location = new Point(11, 87);
            label5.Name = "label5";
            label5.Size = new Size(166, 13);
            label5.TabIndex = 8;
            label5.Text = "Driver name (dBase Level 7 only):";
            label5.TextAlign = ContentAlignment.MiddleLeft;
            //
            // label2
            //
            label2.AutoSize = true;
            label2.Location = new Point(11, 52);
            label2.Name = "label2";
            label2.Size = new Size(55, 13);
            label2.TabIndex = 5;
            label2.Text = "Blocksize:";
            label2.TextAlign = ContentAlignment.MiddleLeft;
            //
            // blockSize
            //
            blockSize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            blockSize.DropDownStyle = ComboBoxStyle.DropDownList;
            blockSize.FormattingEnabled = true;
            blockSize.Location = new Point(252, 53);
            blockSize.Name = "blockSize";
            blockSize.Size = new Size(202, 21);
            blockSize.TabIndex = 4;
            //
            // label3
            //
            label3.AutoSize = true;
            label3.Location = new Point(11, 19);
            label3.Name = "label3";
            label3.Size = new Size(104, 13);
            label3.TabIndex = 3;
            label3.Text = "Type of memo fields:";
            label3.TextAlign = ContentAlignment.MiddleLeft;
            //
            // typeOfFile
            //
            typeOfFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            typeOfFile.DropDownStyle = ComboBoxStyle.DropDownList;
            typeOfFile.FormattingEnabled = true;
            typeOfFile.Items.AddRange(new object[] { "Auto", "dBase III", "FoxPro", "dBase IV", "Visual FoxPro", "SMT", "dBase Level 7" });
            typeOfFile.Location = new Point(252, 19);
            typeOfFile.Name = "typeOfFile";
            typeOfFile.Size = new Size(202, 21);
            typeOfFile.TabIndex = 2;
            //
            // tableLayoutPanel1
            //
            tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.Controls.Add(groupBox2, 1, 0);
            tableLayoutPanel1.Controls.Add(groupBox1, 0, 0);
            tableLayoutPanel1.Location = new Point(7, 12);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel1.Size = new Size(477, 109);
            tableLayoutPanel1.TabIndex = 7;
            //
            // groupBox2
            //
            groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            groupBox2.Controls.Add(label6);
            groupBox2.Controls.Add(startRow);
            groupBox2.Controls.Add(label1);
            groupBox2.Controls.Add(label4);
            groupBox2.Controls.Add(dateFormat);
            groupBox2.Controls.Add(delimiterFields);
            groupBox2.Location = new Point(241, 3);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(233, 103);
            groupBox2.TabIndex = 7;
            groupBox2.TabStop = false;
            //
            // label6
            //
            label6.Location = new Point(16, 74);
            label6.Name = "label6";
            label6.Size = new Size(64, 20);
            label6.TabIndex = 29;
            label6.Text = "Start row:";
            label6.TextAlign = ContentAlignment.MiddleLeft;
            //
            // startRow
            //
            startRow.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            startRow.Location = new Point(93, 74);
            startRow.Name = "startRow";
            startRow.Size = new Size(120, 20);
            startRow.TabIndex = 28;
            //
            // label1
            //
            label1.Location = new Point(17, 46);
            label1.Name = "label1";
            label1.Size = new Size(64, 20);
            label1.TabIndex = 7;
            label1.Text = "Date:";
            label1.TextAlign = ContentAlignment.MiddleLeft;
            //
            // label4
            //
            label4.Location = new Point(17, 16);
            label4.Name = "label4";
            label4.Size = new Size(64, 20);
            label4.TabIndex = 6;
            label4.Text = "Fields:";
            label4.TextAlign = ContentAlignment.MiddleLeft;
            //
            // dateFormat
            //
            dateFormat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            dateFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            dateFormat.FormattingEnabled = true;
            dateFormat.Items.AddRange(new object[] { "dd.mm.yyyy", "mm.dd.yyyy", "yyyy.mm.dd", "dd-mm-yyyy", "mm-dd-yyyy", "yyyy-mm-dd", "dd/mm/yyyy", "mm/dd/yyyy", "yyyy/mm/dd", "yyyymmdd" });
            dateFormat.Location = new Point(92, 45);
            dateFormat.Name = "dateFormat";
            dateFormat.Size = new Size(121, 21);
            dateFormat.TabIndex = 5;
            //
            // delimiterFields
            //
            delimiterFields.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            delimiterFields.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.5F, FontStyle.Bold, GraphicsUnit.Point, ((Byte)(204)));
            delimiterFields.FormattingEnabled = true;
            delimiterFields.Items.AddRange(new object[] { ",", ";", "|", "TAB" });
            delimiterFields.Location = new Point(92, 16);
            delimiterFields.Name = "delimiterFields";
            delimiterFields.Size = new Size(120, 21);
            delimiterFields.TabIndex = 4;
            //
            // groupBox1
            //
            groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            groupBox1.Controls.Add(upperNames);
            groupBox1.Controls.Add(firstLine);
            groupBox1.Controls.Add(allCharacter);
            groupBox1.Location = new Point(3, 3);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(232, 103);
            groupBox1.TabIndex = 5;
            groupBox1.TabStop = false;
            //
            // upperNames
            //
            upperNames.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            upperNames.AutoSize = true;
            upperNames.Location = new Point(14, 45);
            upperNames.Name = "upperNames";
            upperNames.Size = new Size(177, 17);
            upperNames.TabIndex = 4;
            upperNames.Text = "Field names are in UPPER case";
            upperNames.UseVisualStyleBackColor = true;
            //
            // firstLine
            //
            firstLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            firstLine.AutoSize = true;
            firstLine.Location = new Point(14, 16);
            firstLine.Name = "firstLine";
            firstLine.Size = new Size(141, 17);
            firstLine.TabIndex = 2;
            firstLine.Text = "First line contains names";
            firstLine.UseVisualStyleBackColor = true;
            //
            // allCharacter
            //
            allCharacter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            allCharacter.AutoSize = true;
            allCharacter.Location = new Point(14, 73);
            allCharacter.Name = "allCharacter";
            allCharacter.Size = new Size(131, 17);
            allCharacter.TabIndex = 3;
            allCharacter.Text = "All fields are Character";
            allCharacter.UseVisualStyleBackColor = true;
            //
            // csv2dbfForm
            //
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(524, 462);
            Name = "csv2dbfForm";
            Text = "Form1";
            optionsPanel.ResumeLayout(false);
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            tableLayoutPanel1.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)startRow).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }

        private GroupBox groupBox3;
        private TextBox driverName;
        private Label label5;
        private Label label2;
        private ComboBox blockSize;
        private Label label3;
        private ComboBox typeOfFile;
        private TableLayoutPanel tableLayoutPanel1;
        private GroupBox groupBox2;
        private Label label1;
        private Label label4;
        private ComboBox dateFormat;
        private ComboBox delimiterFields;
        private GroupBox groupBox1;
        private CheckBox upperNames;
        private System.Windows.Forms.CheckBox firstLine;
        private CheckBox allCharacter;
        private Label label6;
        private NumericUpDown startRow;
        #endregion
    }
}
