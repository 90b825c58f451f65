/*
 * Exports one Access table at a time into an XLS or XLSX workbook for the conversion framework it
 * derives from. OpenSource opens the database, then ConvertTable, for CurrentTable, opens or loads
 * the output workbook, loads the table's rows and writes a header plus one sheet row per record,
 * starting a numbered extra sheet whenever the format's row cap is reached. PrepareSheet decides
 * what happens when a sheet of the same name already exists, following the shared options or the
 * user's answer. SaveWorkbook writes the file and drops the writer, so each ConvertTable call
 * loads and saves the output file anew; the writer, current sheet and row counter are fields
 * shared by these steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Spreadsheet;

namespace MdbConverter {
  class MdbToXlsConverter : Conversion.ConverterBase {
    private Database.AccessDatabase database;
    private List<DbfFields.FieldDescriptor> columns;
    /// <summary>
    /// Created per table by OpenWorkbook and set to null by SaveWorkbook.
    /// </summary>
    private Workbook writer;
    /// <summary>
    /// Sheet currently receiving rows; null makes ConvertTable call PrepareSheet to pick or create
    /// one.
    /// </summary>
    private Sheet sheet;
    /// <summary>
    /// Set when a placeholder sheet had to be added so the only sheet could be deleted; the
    /// placeholder is removed once the new sheet exists.
    /// </summary>
    private bool tempSheetAdded;
    /// <summary>
    /// Next row to write on the current sheet; starts at the existing row count when appending to a
    /// sheet.
    /// </summary>
    private int sheetRow;
    /// <summary>
    /// Row cap for one sheet, set by OpenWorkbook from the output type; reaching it starts another
    /// sheet.
    /// </summary>
    private int maxRows;

    public override string GetVersion() { 
      return "3.45"; 
    }
    public override string GetProductCode() { 
      return "mdb2xls"; 
    }
    public override string GetConverterName() { 
      return "MDB to XLS Converter"; 
    }
    /// <summary>
    /// Opens a separate database instance just to read the table names; if opening fails the
    /// returned list is empty.
    /// </summary>
    public override List<string> ListSourceItems(string fileName, bool useOpened) {
      List<string> tableNames = new List<string>();
      Database.AccessDatabase db = new Database.AccessDatabase();
      if (db.OpenDatabase(fileName, Shared.SharedState.Options.DatabasePassword)) {
        tableNames = db.GetTableNames();
      }
      return tableNames;
    }
    public override bool OpenSource(System.ComponentModel.BackgroundWorker worker) {
      try {
        string extension = Path.GetExtension(SourceFile).ToLower();
        database = new Database.AccessDatabase();
        try {
          worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Loading, 0, SourceFile, ""));
          // Progress is reported before opening so the loading state is shown while the database
          // opens; an exception here is shown in a message box and returns false.
          return database.OpenDatabase(SourceFile, Shared.SharedState.Options.DatabasePassword);
        } catch (Exception e) {
          MessageBox.Show(e.ToString());
          return false;
        }
      } catch (Exception) {
        return false;
      }
    }
    public override bool CloseSource() {
      database = null;
      return true;
    }
    /// <summary>
    /// Picks the workbook type and row cap from outputType (0 for XLS, any other value for XLSX),
    /// then loads OutputFile if it already exists so the table is added to its sheets. Returns
    /// false, with writer cleared, when loading throws WorkbookException, and false on any other
    /// exception.
    /// </summary>
    private bool OpenWorkbook(System.ComponentModel.BackgroundWorker worker) {
      try {
        if (Shared.SharedState.Options.outputType == 0) {
          writer = new XlsWorkbook();
					maxRows = 65535;
        } else {
          writer = new XlsxWorkbook();
					maxRows = 1048572;
        }
        writer.SetConversion(ConverterDefaults.convert_date_time, ConverterDefaults.convert_raw_numbers);
        if (File.Exists(OutputFile)) {
          worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Loading, 0, OutputFile, ""));
          try {
            // In a 32-bit process the existing file is loaded through a temporary file; otherwise
            // it is loaded directly.
            if (IntPtr.Size == 4) {
              writer.LoadWithTempFile(OutputFile, Path.GetTempFileName());
            } else {
              writer.Load(OutputFile);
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
    /// Treats the text after the last dot as a counter and raises it until no sheet has that name:
    /// "Orders" has no numeric suffix, so it becomes "Orders.1"; if that exists, "Orders.1" parses
    /// to 1 and becomes "Orders.2".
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
        int.TryParse(suffix, out number);
        number++;
        suffix = number.ToString();
        name = baseName + "." + suffix;
        for (int index = 0; index < writer.SheetCount(); index++) {
          Sheet existing = writer.GetSheet(index);
          if (existing.GetName() == name) {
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
    /// <summary>
    /// Returns 1 when sheet is ready, 0 when the table is to be skipped and -1 when the mode is
    /// still ask after waiting. Overflow sheets get the number appended, so "Orders" is followed by
    /// "Orders1", "Orders2" and so on.
    /// </summary>
    private int PrepareSheet(int sheetNumber, System.ComponentModel.BackgroundWorker worker) {
      String sheetName = CurrentTable != null ? CurrentTable : Path.GetFileNameWithoutExtension(SourceFile);
      if (sheetNumber > 0) {
        sheetName += sheetNumber.ToString();
      }
      sheet = null;
      tempSheetAdded = false;
      sheetRow = 0;
      if (writer.SheetCount() > 0) {
        for (int index = 0; index < writer.SheetCount(); index++) {
          Sheet existing = writer.GetSheet(index);
          if (existing.GetName() == sheetName) {
            PendingFileAction = Shared.SharedState.Options.optsDoRecreateAccessTable;
            if (PendingFileAction == FileActions.ExistingFileAction.askType) {
              worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.AskExistingTable, 0, SourceFile, sheetName));
              // Blocks until the user answers; PendingFileAction is expected to hold the chosen mode afterwards.
              UserResponse.WaitOne();
            }
            // Overwrite and any mode not listed delete the matching sheet so a fresh one is added
            // below; if it is the only sheet, a placeholder is added first so the workbook keeps a
            // sheet while the new one is created.
            switch (PendingFileAction) {
            default:
              if (writer.SheetCount() == 1) {
                writer.AddSheet("$$$temp$$$");
                tempSheetAdded = true;
              }
              writer.DeleteSheet(index);
              break;
            // Appends below the existing content, so the header is not written again unless the
            // sheet is empty.
            case FileActions.ExistingFileAction.useType:
              sheet = existing;
              sheetRow = sheet.RowCount();
              break;
            case FileActions.ExistingFileAction.skipType:
              return 0;
            // The new name matches no existing sheet, so a fresh sheet is added below.
            case FileActions.ExistingFileAction.uniqueType:
              sheetName = MakeUniqueName(sheetName);
              break;
            case FileActions.ExistingFileAction.askType:
              return -1;
            }
            // Only the first sheet with a matching name is handled.
            break;
          }
        }
      }
      if (sheet == null) {
        sheet = writer.AddSheet(sheetName);
      }
      // The placeholder was only needed while the old sheet was deleted, so it is removed after
      // the replacement exists.
      if (tempSheetAdded) {
        for (int index = 0; index < writer.SheetCount(); index++) {
          Sheet existing = writer.GetSheet(index);
          if (existing.GetName() == "$$$temp$$$") {
            writer.DeleteSheet(index);
            break;
          }
        }
      }
      return 1;
    }
    private bool SaveWorkbook(System.ComponentModel.BackgroundWorker worker) {
      bool saved = true;
      try {
        // A failed save is reported and returns false; the writer is released either way.
        writer.Save(OutputFile, true);
      } catch (WorkbookException) {
        worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotSave, 0, writer.GetLastError(), ""));
        saved = false;
      }
      sheet = null;
      writer = null;
      return saved;
    }
    public override string ResolveOutputPath(string path) {
      // An existing folder given while outputUseFolder is off sends the output next to the source file.
      if (!Shared.SharedState.Options.outputUseFolder && Directory.Exists(Shared.SharedState.Options.outputFolder)) {
        path = SourceFile;
      }
      switch (Shared.SharedState.Options.outputType) {
      default:
        return path;
      case 0:
        return Path.ChangeExtension(path, "xls");
      case 1:
        return Path.ChangeExtension(path, "xlsx");
      }
    }
    public override bool RunDefaultConversion(System.ComponentModel.BackgroundWorker worker) {
      return true;
    }
    // Export
    public override bool ConvertTable(System.ComponentModel.BackgroundWorker worker) {
      // ProgressTotal is fixed at 100 because steps are reported as percentages of rows.
      columns = database.GetColumnInfos(CurrentTable);
      ProgressTotal = 100;
      worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.SetMaximum, ProgressTotal, "", ""));
      if (!OpenWorkbook(worker)) {
        worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotCreate, 0, OutputFile, ""));
        return false;
      }
      int percent = 0;
      int lastPercent = -1;
      RecordCount = 0;
      DataTable table = database.LoadTable(CurrentTable);
      // Upper bound on exported rows: the table's row count, capped at InvalidIndex.
      uint rowLimit = Math.Min((uint)table.Rows.Count, InvalidIndex);
      SheetFormatter formatter = writer.AddFormat();
      formatter.SetNumberFormat(FormatCode.DateTime);
      int sheetNumber = 0;
      int column = 0;
      int rowIndex = 0;
      // The loop runs once even for an empty table so a sheet with its header is still created;
      // row stays null then, and a rowLimit of zero reaches the break before row is read.
      while (rowIndex < table.Rows.Count || rowIndex == 0) {
        DataRow row = null;
        if (table.Rows.Count > 0) {
          row = table.Rows[rowIndex];
        }
        // A sheet is prepared on the first pass and whenever the current one holds maxRows rows;
        // the next sheet gets the next sheetNumber.
        if (sheetRow >= maxRows || sheet == null) {
          if (sheet != null) {
            sheetNumber++;
            sheetRow = 0;
          }
          int result = PrepareSheet(sheetNumber, worker);
          if (result == -1) {
            // Marks the run cancelled but still saves whatever the workbook holds before returning
            // false.
            IsCancelled = true; SaveWorkbook(worker);
            return false;
          } else if (result == 0) {
            worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.TableSkipped, 0, CurrentTable, ""));
            SaveWorkbook(worker);
            return true;
          }
          // A header is written only on an empty sheet, so appending to a sheet that already has
          // rows adds no second header.
          if (sheetRow == 0) {
            // Header 
            column = 0;
            for (int columnIndex = 0; columnIndex < columns.Count; columnIndex++) {
              string header = columns[columnIndex].Caption;
              // When a column selection exists, only listed columns are written, under the
              // replacement name at the same position in FieldNames.
              if (FieldIndexes.Count > 0) {
                int position = FieldIndexes.IndexOf(columnIndex);
                if (position == -1) {
                  continue;
                }
                header = FieldNames[position];
              }
              sheet.WriteString(sheetRow, column, PrepareText(header));
              column++;
            }
            sheetRow++;
          }
        }
        // Stops at the row limit or when IsCancelled is set; rowIndex also never passes InvalidIndex.
        if (rowIndex <= InvalidIndex && !IsCancelled && rowIndex < rowLimit) {
          // Percent of rows done, e.g. row 250 of 1000 gives 25; a step is reported only when the
          // whole percent changes.
          percent = (int)((double)(100f * rowIndex) / table.Rows.Count);
          if (lastPercent != percent) {
            worker.ReportProgress(percent, new Progress.ProgressReport(Progress.ProgressKind.Step, percent, "", ""));
            lastPercent = percent;
          }
          // column counts only written cells, so with a selection the chosen fields are packed
          // from column 0, matching the header.
          column = 0;
          for (int columnIndex = 0; columnIndex < row.ItemArray.Count(); columnIndex++) {
            if (FieldIndexes.Count > 0) {
              int position = FieldIndexes.IndexOf(columnIndex);
              if (position == -1) {
                continue;
              }
            }
            double number = 0;
            string text = null;
            object value = row[columnIndex];
            // Numbers and booleans are written as native cells unless allCharacter is on, or, for
            // booleans, a logical format is set; then text is set and written as a string below.
            if (value is double) {
              number = (double)value;
              if (Shared.SharedState.Options.allCharacter) {
                text = number.ToString();
              } else {
                sheet.WriteNumber(sheetRow, column, number);
              }
            } else if (value is int) {
              number = (int)value;
              if (Shared.SharedState.Options.allCharacter) {
                text = number.ToString();
              } else {
                sheet.WriteNumber(sheetRow, column, number);
              }
            } else if (value is bool) {
              bool boolValue = (bool)value;
              if (Shared.SharedState.Options.logical > 0 || Shared.SharedState.Options.allCharacter) {
                text = Shared.SharedState.Options.FormatLogical(boolValue);
              } else {
                sheet.WriteBoolean(sheetRow, column, boolValue);
              }
            } else if (value is DateTime) {
              if (Shared.SharedState.Options.allCharacter) {
                text = FormatDate((DateTime)value);
              } else {
                // Dates become Excel serial numbers via ToOADate, using the date-time format added
                // before the loop.
                double oaDate = ((DateTime)value).ToOADate();
                sheet.WriteNumber(sheetRow, column, oaDate, formatter);
              }
            } else if (value is Guid) {
              text = value.ToString();
            } else {
              // Any other type, including DBNull, is written as its ToString text.
              text = value.ToString();
            }
            if (text != null) {
              sheet.WriteString(sheetRow, column, PrepareText(text));
            }
            column++;
          }
          RecordCount++;
          sheetRow++;
        } else {
          break;
        }
        rowIndex++;
      }
      // A failed save returns false even after every row was written; Done is reported only when
      // the run was not cancelled.
      if (!SaveWorkbook(worker)) {
        return false;
      }
      if (!IsCancelled) {
        worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Done, 0, OutputFile, ""));
      }
      return true;
    }
    /// <summary>
    /// Produces digits only: yyyyMMdd when the time is exactly midnight to the second,
    /// yyyyMMddHHmmss otherwise; milliseconds are ignored. On an exception the empty string is
    /// returned.
    /// </summary>
    private string FormatDate(DateTime date) {
      string result = "";
      try {
        if (date.Hour + date.Minute + date.Second > 0) {
          result = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
        } else {
          result = string.Format("{0:0000}{1:00}{2:00}", date.Year, date.Month, date.Day);
        }
      } catch (System.Exception) {
      }
      return result;
    }
    /// <summary>
    /// Applies the shared text conversion first and the cleanup second; both headers and string
    /// cells pass through here.
    /// </summary>
    private string PrepareText(string text) {
      text = Shared.SharedState.Options.ConvertText(text);
      text = Shared.SharedState.Options.CleanText(text);
      return text;
    }
  }
}
