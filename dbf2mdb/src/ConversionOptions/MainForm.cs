/*
 * Adds Access output type and logical-value choices to the inherited options panel and opens
 * preview windows for DBF and Access files. The constructor builds these controls, then runs
 * InitializeOptions and ShowTableAction. Each preview method checks the lowercased extension,
 * shows a non-modal window and returns true, or returns false without opening anything.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using DbfViewer;
using AccessViewer;
using TextPreview;
using DbfConversion;
using Shared;
using Forms;

namespace ConversionOptions
{
    /// <summary>
    /// Options form for Access output type and logical-value mapping, plus preview launchers.
    /// </summary>
    public class MainForm : MainFormBase
    {
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBox1;
        private Label label5;
        private Label label3;
        private ComboBox typeOfFile;
        private GroupBox groupBox3;
        private CheckBox allCharacter;
        private Label label4;
        private ComboBox logical;
        
        public MainForm()
        {
            InitializeComponent();
            
            InitializeOptions();
            ShowTableAction();
        }
        
        /// <summary>
        /// Returns false for any extension other than .dbf so the caller can fall back to another
        /// preview.
        /// </summary>
        public override bool showDBFPreview(string path)
        {
            // Path.GetExtension keeps the dot, so "DATA.DBF" gives ".dbf"; a path with no
            // extension gives an empty string and falls through to false.
            string ext = Path.GetExtension(path).ToLower();
            if (ext == ".dbf")
            {
                PreviewForm preview = new PreviewForm();
                preview.LoadFile(path);
                // Show returns at once, so several previews can stay open beside the main form.
                preview.Show();
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Opens the Access preview only for .mdb and .accdb, case-insensitive.
        /// </summary>
        public override bool showAccessPreview(string path)
        {
            string ext = Path.GetExtension(path).ToLower();
            if (ext != ".mdb" && ext != ".accdb")
            {
                return false;
            }
            AccessPreviewForm preview = new AccessPreviewForm();
            preview.LoadFile(path);
            preview.Show();
            return true;
        }
        
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it stays null and only the base
            // disposal runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.label5 = new Label();
            this.label3 = new Label();
            this.typeOfFile = new ComboBox();
            this.groupBox3 = new GroupBox();
            this.allCharacter = new CheckBox();
            this.label4 = new Label();
            this.logical = new ComboBox();
            this.optionsPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // optionsPanel
            // 
            this.optionsPanel.Controls.Add(this.groupBox1);
            this.optionsPanel.Controls.Add(this.groupBox3);
            this.optionsPanel.Controls.SetChildIndex(groupBox3, 0);
            this.optionsPanel.Controls.SetChildIndex(groupBox1, 0);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = (AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.typeOfFile);
            this.groupBox1.Location = new Point(10, 102);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(470, 55);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            // 
            // label5
            // 
            this.label5.Location = new Point(20, 57);
            this.label5.Name = "label5";
            this.label5.Size = new Size(100, 20);
            this.label5.TabIndex = 6;
            this.label5.Text = "Spaces:";
            this.label5.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(20, 20);
            this.label3.Name = "label3";
            this.label3.Size = new Size(34, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = "Type:";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // typeOfFile
            // 
            this.typeOfFile.Anchor = (AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.typeOfFile.DropDownStyle = ComboBoxStyle.DropDownList;
            this.typeOfFile.FormattingEnabled = true;
            this.typeOfFile.Items.AddRange(new object[] { "Access 2003 and earlier (*.mdb)", "Access 2007 and later (*.accdb)" });
            this.typeOfFile.Location = new Point(130, 20);
            this.typeOfFile.Name = "typeOfFile";
            this.typeOfFile.Size = new Size(323, 21);
            this.typeOfFile.TabIndex = 0;
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = (AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.groupBox3.Controls.Add(this.allCharacter);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.logical);
            this.groupBox3.Location = new Point(10, 11);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(470, 89);
            this.groupBox3.TabIndex = 7;
            this.groupBox3.TabStop = false;
            // 
            // allCharacter
            // 
            this.allCharacter.Anchor = (AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.allCharacter.AutoSize = true;
            this.allCharacter.Location = new Point(22, 23);
            this.allCharacter.Name = "allCharacter";
            this.allCharacter.Size = new Size(131, 17);
            this.allCharacter.TabIndex = 6;
            this.allCharacter.Text = "All fields are Character";
            this.allCharacter.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(20, 51);
            this.label4.Name = "label4";
            this.label4.Size = new Size(44, 13);
            this.label4.TabIndex = 5;
            this.label4.Text = "Logical:";
            this.label4.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // logical
            // 
            this.logical.DropDownStyle = ComboBoxStyle.DropDownList;
            this.logical.FormattingEnabled = true;
            this.logical.Items.AddRange(new object[] { "As Is", "1/0", "True/False", "Yes/No" });
            this.logical.Location = new Point(90, 50);
            this.logical.Name = "logical";
            this.logical.Size = new Size(121, 21);
            this.logical.TabIndex = 4;
            // 
            // dbf2mdbForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(524, 462);
            this.Name = "dbf2mdbForm";
            this.Text = "Form1";
            this.optionsPanel.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
