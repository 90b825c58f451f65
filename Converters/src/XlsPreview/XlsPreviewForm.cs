/*
 * Shows an Excel workbook read-only in a grid, one sheet at a time. LoadFile picks the .xls reader
 * for that extension and the .xlsx reader for any other, then lists the sheets. Selecting the
 * first one builds the columns and row count. The grid then pulls each visible cell through
 * CellValueNeeded, which reads the workbook and sheet fields. A failed load nulls both fields, so
 * that handler returns at once.
 */
using System;
using System.IO;
using System.Windows.Forms;
namespace XlsPreview { using Spreadsheet;
public class XlsPreviewForm : Form
{
  // Fields
  string fullPath;
  Workbook workbook;
  Sheet sheet;
  System.ComponentModel.IContainer components;
  Panel ctrlContainer;
  Label fileInfo;
  ComboBox sheetsList;
  DataGridView grid;

  public XlsPreviewForm()
  {
    this.InitializeComponent();
  }

  public void LoadFile(string path)
  {
    this.fullPath = path;
    this.loadXls();
  }

  void loadXls()
  {
    try
    {
      if( Path.GetExtension(this.fullPath).ToLower() == ".xls" )
      {
        this.workbook = new XlsWorkbook();
      }
      else
      {
        this.workbook = new XlsxWorkbook();
      }
      this.workbook.SetConversion(ConverterDefaults.convert_date_time, ConverterDefaults.convert_raw_numbers);
      // A 32-bit process loads through a new temporary file from Path.GetTempFileName; a 64-bit
      // process reads the file directly.
      if( IntPtr.Size == 4 )
      {
        this.workbook.LoadWithTempFile(this.fullPath, Path.GetTempFileName());
      }
      else
      {
        this.workbook.Load(this.fullPath);
      }
      // Names go in by sheet index, so the list index is the index the selection handler passes to
      // GetSheet.
      for( var i = 0; i < this.workbook.SheetCount(); i++ )
      {
        this.sheetsList.Items.Add(this.workbook.GetSheet(i).GetName());
      }
      // Moving the selection from none to 0 raises SelectedIndexChanged, which loads the first
      // sheet; with no sheets this assignment throws and lands in the catch.
      this.sheetsList.SelectedIndex = 0;
      this.Text = this.fullPath;
    }
    catch( Exception )
    {
      this.grid.RowCount = 0;
      this.grid.Columns.Clear();
      this.fileInfo.Text = "Cannot load file " + this.fullPath;
      this.Text = "No file";
      this.sheetsList.Items.Clear();
      this.workbook = null;
      this.sheet = null;
      this.grid.Refresh();
    }
  }

  void grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
  {
    if( this.sheet == null )
    {
      return;
    }
    try
    {
      // Types other than number, string and boolean leave e.Value unset, so the cell shows empty.
      switch( this.sheet.GetCellType(e.RowIndex, e.ColumnIndex) )
      {
        case CellType.type_number:
          if( this.sheet.IsDateCell(e.RowIndex, e.ColumnIndex) )
          {
            var d = 0;
            var m = 0;
            var y = 0;
            var hh = 0;
            var mm = 0;
            var ss = 0;
            var msec = 0;
            this.workbook.DecodeDateTime(this.sheet.GetNumber(e.RowIndex, e.ColumnIndex), ref y, ref m, ref d, ref hh, ref mm, ref ss, 
                      ref msec);
            // Time shows only when hours, minutes or seconds are nonzero; milliseconds are dropped
            // and nothing is padded, so hh=9, mm=5, ss=0 prints 9:5:0.
            if( (hh + mm + ss) > 0 )
            {
              e.Value = string.Format("{0}.{1}.{2} {3}:{4}:{5}", d, m, y, hh, mm, ss);
            }
            else
            {
              e.Value = string.Format("{0}.{1}.{2}", d, m, y);
            }
          }
          else
          {
            e.Value = this.sheet.GetNumber(e.RowIndex, e.ColumnIndex).ToString();
          }
          break;
        case CellType.type_string:
          e.Value = this.sheet.GetString(e.RowIndex, e.ColumnIndex);
          break;
        case CellType.type_boolean:
          e.Value = ( this.sheet.GetBoolean(e.RowIndex, e.ColumnIndex) ? "True" : "False" );
          break;
      }
    }
    catch( WorkbookException )
    {
      MessageBox.Show(this.workbook.GetLastError());
    }
  }

  void sheetsList_SelectedIndexChanged(object sender, EventArgs e)
  {
    this.sheet = this.workbook.GetSheet(this.sheetsList.SelectedIndex);
    this.grid.Columns.Clear();
    // A failure while adding columns is ignored and keeps the columns added so far; the row count
    // is still set.
    try
    {
      for( var i = 0; i < this.sheet.ColumnCount(); i++ )
      {
        // Column i is named "col" plus i and headed by i, e.g. i=2 gives "col2" headed "2".
        this.grid.Columns.Add("col" + i.ToString(), i.ToString());
      }
    }
    catch( Exception )
    {
    }
    this.grid.RowCount = this.sheet.RowCount();
    this.fileInfo.Text = this.sheet.RowCount().ToString() + " Rows | " + this.sheet.ColumnCount().ToString() + 
                         " Columns";
    this.grid.Refresh();
  }

  void grid_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
  {
    var dataGridView = sender as DataGridView;
    var text = (e.RowIndex + 1).ToString();
    var stringFormat = new System.Drawing.StringFormat();
    stringFormat.Alignment = System.Drawing.StringAlignment.Center;
    stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;
    var textSize = TextRenderer.MeasureText(text, this.Font);
    // The header only widens, to the 1-based number's text width plus 40, e.g. a 20-pixel number
    // needs at least 60.
    if( dataGridView.RowHeadersWidth < textSize.Width + 40 )
    {
      dataGridView.RowHeadersWidth = textSize.Width + 40;
    }
    var r = new System.Drawing.Rectangle(e.RowBounds.Left, e.RowBounds.Top, dataGridView.RowHeadersWidth, 
                                         e.RowBounds.Height);
    e.Graphics.DrawString(text, this.Font, System.Drawing.SystemBrushes.ControlText, r, stringFormat);
  }

  protected override void Dispose(bool disposing)
  {
    if( disposing && (this.components != null) )
    {
      this.components.Dispose();
    }
    base.Dispose(disposing);
  }

  void InitializeComponent()
  {
    this.ctrlContainer = new Panel();
    this.fileInfo = new Label();
    this.sheetsList = new ComboBox();
    this.grid = new DataGridView();
    this.ctrlContainer.SuspendLayout();
    (( System.ComponentModel.ISupportInitialize )( this.grid )).BeginInit();
    this.SuspendLayout();
    // 
    // ctrlContainer
    // 
    this.ctrlContainer.Anchor = (( AnchorStyles )((((AnchorStyles.Bottom | AnchorStyles.Left) | 
        AnchorStyles.Right))));
    this.ctrlContainer.BorderStyle = BorderStyle.FixedSingle;
    this.ctrlContainer.Controls.Add(this.fileInfo);
    this.ctrlContainer.Controls.Add(this.sheetsList);
    this.ctrlContainer.Location = new System.Drawing.Point(0, 417);
    this.ctrlContainer.Name = "ctrlContainer";
    this.ctrlContainer.Size = new System.Drawing.Size(624, 26);
    this.ctrlContainer.TabIndex = 1;
    // 
    // fileInfo
    // 
    this.fileInfo.Anchor = (( AnchorStyles )(((((AnchorStyles.Top | AnchorStyles.Bottom) | 
        AnchorStyles.Left) | AnchorStyles.Right))));
    this.fileInfo.Location = new System.Drawing.Point(242, 3);
    this.fileInfo.Name = "fileInfo";
    this.fileInfo.Size = new System.Drawing.Size(377, 21);
    this.fileInfo.TabIndex = 1;
    this.fileInfo.Text = "-";
    this.fileInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
    // 
    // sheetsList
    // 
    this.sheetsList.DropDownStyle = ComboBoxStyle.DropDownList;
    this.sheetsList.FormattingEnabled = true;
    this.sheetsList.Location = new System.Drawing.Point(3, 2);
    this.sheetsList.Name = "sheetsList";
    this.sheetsList.Size = new System.Drawing.Size(233, 21);
    this.sheetsList.TabIndex = 0;
    this.sheetsList.SelectedIndexChanged += new System.EventHandler(this.sheetsList_SelectedIndexChanged);
    // 
    // grid
    // 
    this.grid.AllowUserToAddRows = false;
    this.grid.AllowUserToDeleteRows = false;
    this.grid.Anchor = (( AnchorStyles )(((((AnchorStyles.Top | AnchorStyles.Bottom) | 
        AnchorStyles.Left) | AnchorStyles.Right))));
    this.grid.BackgroundColor = System.Drawing.SystemColors.Window;
    this.grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
    this.grid.Location = new System.Drawing.Point(0, 0);
    this.grid.Name = "grid";
    this.grid.ReadOnly = true;
    this.grid.Size = new System.Drawing.Size(624, 416);
    this.grid.TabIndex = 2;
    this.grid.VirtualMode = true;
    this.grid.CellValueNeeded += new DataGridViewCellValueEventHandler(this.grid_CellValueNeeded);
    this.grid.RowPostPaint += new DataGridViewRowPostPaintEventHandler(this.grid_RowPostPaint);
    // 
    // xlsPreview
    // 
    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
    this.AutoScaleMode = AutoScaleMode.Font;
    this.ClientSize = new System.Drawing.Size(624, 442);
    this.Controls.Add(this.grid);
    this.Controls.Add(this.ctrlContainer);
    this.Name = "xlsPreview";
    this.Text = "xlsPreview";
    this.ctrlContainer.ResumeLayout(false);
    (( System.ComponentModel.ISupportInitialize )( this.grid )).EndInit();
    this.ResumeLayout(false);
  }
}
} // ----------  end of namespace XlsPreview  ----------
