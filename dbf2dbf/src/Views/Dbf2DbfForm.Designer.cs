namespace Views {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Drawing;
    using Forms;
    using DbfViewer;
    using Shared;
    
    public class Dbf2DbfForm:MainFormBase
    {
        private IContainer components=null;        
        private GroupBox groupBox3;
        private Label label2;
        private ComboBox blockSize;
        private Label label3;
        private ComboBox typeOfFile;
        private GroupBox groupBox1;
        private CheckBox memoCharacter;
        private CheckBox allCharacter;
        private Label label1;
        private NumericUpDown maxCharLen;
        private TextBox driverName;
        private Label label4;

        public Dbf2DbfForm() {
            InitializeComponent();
            if(SharedState.Options.maxCharLen<=0) {
                SharedState.Options.maxCharLen=255;
            }
            InitializeOptions();
            UpdateState();
        }
        public override bool showDBFPreview(string s) {
            string extension=Path.GetExtension(s).ToLower();
            if(extension==".dbf") {
                PreviewForm viewer=new PreviewForm();
                viewer.LoadFile(s);
                viewer.Show();
                return true;
            }
            return false;
        }
        protected override void Dispose(bool disposing) {
            if(disposing&&(components!=null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        void InitializeComponent() {
            this.groupBox3=new System.Windows.Forms.GroupBox();
            this.driverName=new System.Windows.Forms.TextBox();
            this.label4=new System.Windows.Forms.Label();
            this.label2=new System.Windows.Forms.Label();
            this.blockSize=new System.Windows.Forms.ComboBox();
            this.label3=new System.Windows.Forms.Label();
            this.typeOfFile=new System.Windows.Forms.ComboBox();
            this.groupBox1=new System.Windows.Forms.GroupBox();
            this.label1=new System.Windows.Forms.Label();
            this.maxCharLen=new System.Windows.Forms.NumericUpDown();
            this.memoCharacter=new System.Windows.Forms.CheckBox();
            this.allCharacter=new System.Windows.Forms.CheckBox();
            this.optionsPanel.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxCharLen)).BeginInit();
            this.SuspendLayout();
            this.optionsPanel.Controls.Add(this.groupBox1);
            this.optionsPanel.Controls.Add(this.groupBox3);
            this.optionsPanel.Controls.SetChildIndex(this.groupBox3, 0);
            this.optionsPanel.Controls.SetChildIndex(this.groupBox1, 0);
            this.groupBox3.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            this.groupBox3.Controls.Add(this.driverName);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.blockSize);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.typeOfFile);
            this.groupBox3.Location=new System.Drawing.Point(10,16);
            this.groupBox3.Name="groupBox3";
            this.groupBox3.Size=new System.Drawing.Size(471,121);
            this.groupBox3.TabIndex=4;
            this.groupBox3.TabStop=false;
            this.driverName.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            this.driverName.Location=new System.Drawing.Point(252,87);
            this.driverName.Name="driverName";
            this.driverName.Size=new System.Drawing.Size(202,20);
            this.driverName.TabIndex=7;
            this.label4.AutoSize=true;
            this.label4.Location=new System.Drawing.Point(11,86);
            this.label4.Name="label4";
            this.label4.Size=new System.Drawing.Size(166,13);
            this.label4.TabIndex=6;
            this.label4.Text="Driver name (dBase Level 7 only):";
            this.label4.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
            this.label2.AutoSize=true;
            this.label2.Location=new System.Drawing.Point(11,52);
            this.label2.Name="label2";
            this.label2.Size=new System.Drawing.Size(55,13);
            this.label2.TabIndex=5;
            this.label2.Text="Blocksize:";
            this.label2.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
            this.blockSize.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            this.blockSize.DropDownStyle=System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.blockSize.FormattingEnabled=true;
            this.blockSize.Location=new System.Drawing.Point(252,53);
            this.blockSize.Name="blockSize";
            this.blockSize.Size=new System.Drawing.Size(202,21);
            this.blockSize.TabIndex=4;
            this.label3.AutoSize=true;
            this.label3.Location=new System.Drawing.Point(11,19);
            this.label3.Name="label3";
            this.label3.Size=new System.Drawing.Size(104,13);
            this.label3.TabIndex=3;
            this.label3.Text="Type of memo fields:";
            this.label3.TextAlign=System.Drawing.ContentAlignment.MiddleLeft;
            this.typeOfFile.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            this.typeOfFile.DropDownStyle=System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.typeOfFile.FormattingEnabled=true;
            this.typeOfFile.Items.AddRange(new object[] {
            "Auto",
            "dBase III",
            "FoxPro",
            "dBase IV",
            "Visual FoxPro",
            "SMT",
            "dBase Level 7"});
            this.typeOfFile.Location=new System.Drawing.Point(252,19);
            this.typeOfFile.Name="typeOfFile";
            this.typeOfFile.Size=new System.Drawing.Size(202,21);
            this.typeOfFile.TabIndex=2;
            this.groupBox1.Anchor=AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.maxCharLen);
            this.groupBox1.Controls.Add(this.allCharacter);
            this.groupBox1.Controls.Add(this.memoCharacter);
            this.groupBox1.Location=new System.Drawing.Point(11,143);
            this.groupBox1.Name="groupBox1";
            this.groupBox1.Size=new System.Drawing.Size(470,100);
            this.groupBox1.TabIndex=5;
            this.groupBox1.TabStop=false;
            this.label1.AutoSize=true;
            this.label1.Location=new System.Drawing.Point(29,70);
            this.label1.Name="label1";
            this.label1.Size=new System.Drawing.Size(174,13);
            this.label1.TabIndex=5;
            this.label1.Text="Maximum length of Character fields:";
            this.maxCharLen.Anchor=AnchorStyles.Top|AnchorStyles.Right;
            this.maxCharLen.Increment=new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.maxCharLen.Location=new System.Drawing.Point(331,68);
            this.maxCharLen.Maximum=new decimal(new int[] {
            65530,
            0,
            0,
            0});
            this.maxCharLen.Minimum=new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.maxCharLen.Name="maxCharLen";
            this.maxCharLen.Size=new System.Drawing.Size(122,20);
            this.maxCharLen.TabIndex=4;
            this.maxCharLen.Value=new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.memoCharacter.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            this.memoCharacter.AutoSize=true;
            this.memoCharacter.Location=new System.Drawing.Point(14,45);
            this.memoCharacter.Name="memoCharacter";
            this.memoCharacter.Size=new System.Drawing.Size(187,17);
            this.memoCharacter.TabIndex=2;
            this.memoCharacter.Text="Convert MEMO fields to Character";
            this.memoCharacter.UseVisualStyleBackColor=true;
            this.allCharacter.Anchor=AnchorStyles.Top|AnchorStyles.Left|AnchorStyles.Right;
            this.allCharacter.AutoSize=true;
            this.allCharacter.Location=new System.Drawing.Point(14,18);
            this.allCharacter.Name="allCharacter";
            this.allCharacter.Size=new System.Drawing.Size(250,17);
            this.allCharacter.TabIndex=3;
            this.allCharacter.Text="Convert ALL (except MEMO) fields to Character";
            this.allCharacter.UseVisualStyleBackColor=true;
            this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize=new System.Drawing.Size(524,462);
            this.Name="dbf2dbfForm";
            this.Text="Form1";
            this.optionsPanel.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.maxCharLen)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
