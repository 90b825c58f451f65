using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ae;
using ah;

namespace MdbConverter {
  class MdbToXlsConverter : aw.ConverterBase {
    private ax.MdbDatabase database;
    private List<ap.ColumnInfo> columns;
    private c.WorkbookWriter writer;
    private ai.Worksheet sheet;
    private bool tempSheetAdded;
    private int sheetRow;
    private int maxRows;

    public override string GetVersion() { 
      return "3.45"; 
    }
    public override string GetName() { 
      return "mdb2xls"; 
    }
    public override string GetDescription() { 
      return "MDB to XLS Converter"; 
    }
    public override List<string> ReadTableNames(string fileName, bool flag) {
      List<string> tableNames = new List<string>();
      ax.MdbDatabase db = new ax.MdbDatabase();
      if (db.awj(fileName, be.AppContext.bag.aia)) {
        tableNames = db.awl();
      }
      return tableNames;
    }
    public override bool OpenDatabase(System.ComponentModel.BackgroundWorker worker) {
      try {
        string extension = Path.GetExtension(att).ToLower();
        database = new ax.MdbDatabase();
        try {
          worker.ReportProgress(0, new av.ProgressInfo(au.ProgressKind.bef, 0, att, ""));
          return database.awj(att, be.AppContext.bag.aia);
        } catch (Exception e) {
          MessageBox.Show(e.ToString());
          return false;
        }
      } catch (Exception) {
        return false;
      }
    }
    public override bool CloseDatabase() {
      database = null;
      return true;
    }
    private bool OpenWorkbook(System.ComponentModel.BackgroundWorker worker) {
      try {
        if (be.AppContext.bag.agg == 0) {
          writer = new d.XlsWriter();
					// Row limits per sheet for the old and new formats; reaching them starts a new
					// sheet.
					maxRows = 65535;
        } else {
          writer = new e.XlsxWriter();
					maxRows = 1048572;
        }
        writer.gy(bb.ExcelSettings.azo, bb.ExcelSettings.azp);
        // An existing output file is opened so the table is added to it instead of replacing it.
        if (File.Exists(atz)) {
          worker.ReportProgress(0, new av.ProgressInfo(au.ProgressKind.bef, 0, atz, ""));
          try {
            // A 32-bit process opens the existing workbook through a temporary file, a 64-bit one
            // opens it directly.
            if (IntPtr.Size == 4) {
              writer.fd(atz, Path.GetTempFileName());
            } else {
              writer.fc(atz);
            }
          } catch (WorkbookException) {
            writer = null;
            return false;
          }
        }
      } catch (Exception) {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Treats the text after the last dot as a counter and increments it until no sheet has that
    /// name, e.g. "Orders" becomes "Orders.1", then "Orders.2".
    /// </summary>
    private string MakeUniqueName(string name) {
      while (true) {
        bool found = false;
        string baseName = Path.GetFileNameWithoutExtension(name);
        string suffix = Path.GetExtension(name);
        if (suffix.StartsWith(".")) {
          suffix = suffix.Substring(1);
        }
        int number = 0;
        // A non-numeric suffix parses as 0, so numbering starts at 1.
        int.TryParse(suffix, out number);
        number++;
        suffix = number.ToString();
        name = baseName + "." + suffix;
        for (int index = 0; index < writer.fw(); index++) {
          ai.Worksheet existing = writer.fs(index);
          if (existing.wd() == name) {
            found = true;
            break;
          }
        }
        if (!found) {
          break;
        }
      }
      return name;
    }
    private int PrepareSheet(int sheetNumber, System.ComponentModel.BackgroundWorker worker) {
      String sheetName = atv != null ? atv : Path.GetFileNameWithoutExtension(att);
      // Later sheets of a split table get a number appended, e.g. "Orders1", "Orders2".
      if (sheetNumber > 0) {
        sheetName += sheetNumber.ToString();
      }
      sheet = null;
      tempSheetAdded = false;
      sheetRow = 0;
      if (writer.fw() > 0) {
        for (int index = 0; index < writer.fw(); index++) {
          ai.Worksheet existing = writer.fs(index);
          if (existing.wd() == sheetName) {
            aue = be.AppContext.bag.aga;
            if (aue == ConversionOptions.ConflictMode.askType) {
              worker.ReportProgress(0, new av.ProgressInfo(au.ProgressKind.bhu, 0, att, sheetName));
              // Blocks until the user answers; aue is expected to hold the chosen mode afterwards.
              auc.WaitOne();
            }
            switch (aue) {
            default:
              // Deleting the only sheet would leave the workbook empty, so a placeholder sheet is
              // added first and removed again once the new sheet exists.
              if (writer.fw() == 1) {
                writer.fo("$$$temp$$$");
                tempSheetAdded = true;
              }
              // Overwrite removes the clashing sheet so a fresh one of the same name is created
              // below.
              writer.fv(index);
              break;
            case ConversionOptions.ConflictMode.useType:
              sheet = existing;
              // Appending continues after the rows already present in the existing sheet.
              sheetRow = sheet.to();
              break;
            case ConversionOptions.ConflictMode.skipType:
              return 0;
            case ConversionOptions.ConflictMode.uniqueType:
              sheetName = MakeUniqueName(sheetName);
              break;
            case ConversionOptions.ConflictMode.askType:
              return -1;
            }
            // Only the first sheet with a clashing name is handled.
            break;
          }
        }
      }
      if (sheet == null) {
        sheet = writer.fo(sheetName);
      }
      if (tempSheetAdded) {
        for (int index = 0; index < writer.fw(); index++) {
          ai.Worksheet existing = writer.fs(index);
          if (existing.wd() == "$$$temp$$$") {
            writer.fv(index);
            break;
          }
        }
      }
      return 1;
    }
    private bool SaveWorkbook(System.ComponentModel.BackgroundWorker worker) {
      try {
        // A failed save is reported, yet the method still returns true and the writer is released.
        writer.fj(atz, true);
      } catch (WorkbookException) {
        worker.ReportProgress(0, new av.ProgressInfo(au.ProgressKind.bhx, 0, writer.hj(), ""));
      }
      sheet = null;
      writer = null;
      return true;
    }
    public override string GetOutputPath(string path) {
      // Unless afy is set and afw is an existing folder, the output goes next to the source file.
      if (!be.AppContext.bag.afy && Directory.Exists(be.AppContext.bag.afw)) {
        path = att;
      }
      switch (be.AppContext.bag.agg) {
      default:
        return path;
      case 0:
        return Path.ChangeExtension(path, "xls");
      case 1:
        return Path.ChangeExtension(path, "xlsx");
      }
    }
    public override bool Prepare(System.ComponentModel.BackgroundWorker worker) {
      return true;
    }
    // Export
    public override bool ConvertData(System.ComponentModel.BackgroundWorker worker) {
      columns = database.awm(atv);
      atx = 100;
      worker.ReportProgress(0, new av.ProgressInfo(au.ProgressKind.bee, atx, "", ""));
      if (!OpenWorkbook(worker)) {
        worker.ReportProgress(0, new av.ProgressInfo(au.ProgressKind.bem, 0, atz, ""));
        return false;
      }
      int percent = 0;
      int lastPercent = -1;
      aty = 0;
      DataTable table = database.awn(atv);
      uint rowLimit = Math.Min((uint)table.Rows.Count, aui);
      SheetFormatter formatter = writer.fx();
      formatter.md(g.FormatCode.DateTime);
      int sheetNumber = 0;
      int column = 0;
      int rowIndex = 0;
      // Runs at least once even for an empty table, so the header row and sheet are still created;
      // row stays null then and the data branch is skipped because rowLimit is 0.
      while (rowIndex < table.Rows.Count || rowIndex == 0) {
        DataRow row = null;
        if (table.Rows.Count > 0) {
          row = table.Rows[rowIndex];
        }
        // A new sheet is started when the current one is full or none exists yet; the counter is
        // bumped only after a first sheet, so the first sheet keeps the plain name.
        if (sheetRow >= maxRows || sheet == null) {
          if (sheet != null) {
            sheetNumber++;
            sheetRow = 0;
          }
          int result = PrepareSheet(sheetNumber, worker);
          // -1 means the user must choose how to resolve a name clash; the workbook is saved as it
          // is and the conversion stops.
          if (result == -1) {
            auj = true; SaveWorkbook(worker);
            return false;
          } else if (result == 0) {
            worker.ReportProgress(0, new av.ProgressInfo(au.ProgressKind.bhm, 0, atv, ""));
            SaveWorkbook(worker);
            return true;
          }
          // An appended sheet starts at its existing row count, so the header is written only on a
          // fresh sheet.
          if (sheetRow == 0) {
            // Header 
            column = 0;
            for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++) {
              string header = columns[columnIndex].amb;
              // When a column selection exists, only listed columns are written, under the
              // replacement name at the same position in aul.
              if (auk.Count > 0) {
                int position = auk.IndexOf(columnIndex);
                if (position == -1) {
                  continue;
                }
                header = aul[position];
              }
              sheet.qh(sheetRow, column, PrepareText(header));
              column++;
            }
            sheetRow++;
          }
        }
        // Stops at the row limit or when auj is set; rowIndex also never passes aui.
        if (rowIndex <= aui && !auj && rowIndex < rowLimit) {
          // Example: row 250 of 1000 gives 25; progress is only reported when the percent changes.
          percent = (int)((double)(100f * rowIndex) / table.Rows.Count);
          if (lastPercent != percent) {
            worker.ReportProgress(percent, new av.ProgressInfo(au.ProgressKind.beg, percent, "", ""));
            lastPercent = percent;
          }
          column = 0;
          for (int columnIndex = 0; columnIndex < row.ItemArray.Count(); columnIndex++) {
            if (auk.Count > 0) {
              int position = auk.IndexOf(columnIndex);
              if (position == -1) {
                continue;
              }
            }
            double number = 0;
            string text = null;
            object value = row[columnIndex];
            if (value is double) {
              number = (double)value;
              if (be.AppContext.bag.ahi) {
                text = number.ToString();
              } else {
                sheet.ql(sheetRow, column, number);
              }
            } else if (value is int) {
              number = (int)value;
              if (be.AppContext.bag.ahi) {
                text = number.ToString();
              } else {
                sheet.ql(sheetRow, column, number);
              }
            } else if (value is bool) {
              bool flag = (bool)value;
              if (be.AppContext.bag.agq > 0 || be.AppContext.bag.ahi) {
                text = be.AppContext.bag.ajc(flag);
              } else {
                sheet.qp(sheetRow, column, flag);
              }
            } else if (value is DateTime) {
              if (be.AppContext.bag.ahi) {
                text = FormatDate((DateTime)value);
              } else {
                // Dates are stored as OLE Automation serial numbers with the date-time format
                // applied.
                double oaDate = ((DateTime)value).ToOADate();
                sheet.qm(sheetRow, column, oaDate, formatter);
              }
            } else if (value is Guid) {
              text = value.ToString();
            } else {
              text = value.ToString();
            }
            if (text != null) {
              sheet.qh(sheetRow, column, PrepareText(text));
            }
            column++;
          }
          aty++;
          sheetRow++;
        } else {
          break;
        }
        rowIndex++;
      }
      SaveWorkbook(worker);
      if (!auj) {
        worker.ReportProgress(0, new av.ProgressInfo(au.ProgressKind.bej, 0, atz, ""));
      }
      return true;
    }
    private string FormatDate(DateTime date) {
      string result = "";
      try {
        // Dates without a time part are written as yyyyMMdd, others as yyyyMMddHHmmss.
        if (date.Hour + date.Minute + date.Second > 0) {
          result = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
        } else {
          result = string.Format("{0:0000}{1:00}{2:00}", date.Year, date.Month, date.Day);
        }
      } catch (System.Exception) {
      }
      return result;
    }
    private string PrepareText(string text) {
      text = be.AppContext.bag.ajm(text);
      text = be.AppContext.bag.ajl(text);
      return text;
    }
  }
}
