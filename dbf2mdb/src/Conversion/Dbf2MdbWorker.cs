/*
 * Converts one DBF table into a table in an Access database. OpenSource loads the DBF into the
 * source field, and RunDefaultConversion needs that open source. RunDefaultConversion opens or
 * creates the output database, then settles the target table through prepareTable and createTable.
 * It then reads the records one by one, turns each field's text into a typed or cleaned value, and
 * inserts the row. Options in SharedState.Options steer column types, value formats and the
 * handling of deleted records, and progress, questions and errors go out as ProgressReport objects
 * through the BackgroundWorker.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.ComponentModel;
using System.Collections.Generic;

using TextPreview;
using DbfConversion;
using Shared;
using FileActions;
using Progress;

namespace Conversion
{
    public class Dbf2MdbWorker : ConverterBase
    {
        /// <summary>
        /// Output database, set by openDatabase and used by the table and insert steps; it is set
        /// back to null by closeDatabase, or when creating or opening reports failure.
        /// </summary>
        Database.AccessDatabase database = null;
        /// <summary>
        /// Open DBF table, or null when nothing is open; createTable and the record loop read
        /// fields and records from it, so OpenSource must have succeeded first.
        /// </summary>
        DbfApi.DbfTable source = null;
        /// <summary>
        /// Name of the Access table that rows go into; prepareTable chooses it and may replace it
        /// with a numbered name.
        /// </summary>
        string targetTable;
        
        public override string GetVersion()
        {
            return "3.45";
        }

        public override string GetProductCode()
        {
            return "dbf2mdb";
        }

        public override string GetConverterName()
        {
            return "DBF to MDB Converter";
        }

        /// <summary>
        /// Always returns an empty list; both arguments are ignored.
        /// </summary>
        public override List<string> ListSourceItems(string path, bool includeSystem)
        {
            return new List<string>();
        }

        /// <summary>
        /// Opens the source DBF at SourceFile; source is left null on any failure so later steps can tell
        /// nothing is open.
        /// </summary>
        public override bool OpenSource(BackgroundWorker w)
        {
            bool success = false;
            try
            {
                // The Loading report goes out before the open is tried, so it is sent even when
                // opening fails.
                w.ReportProgress(0, new ProgressReport(ProgressKind.Loading, 0, SourceFile, ""));

                source = new DbfApi.DbfTable();
                // Opening is only tried when the new table object reports a handle; otherwise
                // success stays false.
                if (source.HasHandle())
                {
                    if (success = source.OpenFile(SourceFile))
                    {
                        // Date fields are asked to come back as they are stored; the record loop
                        // only converts D and T text made of 8 or 14 digits.
                        source.ChangeDateFormat("asis");
                    }
                }
            }
            catch (Exception)
            {
            }
            // Exceptions are swallowed above, so a failure always ends here with source cleared.
            if (!success)
            {
                source = null;
            }
            return success;
        }
        
        /// <summary>
        /// Can be called when nothing is open; source is cleared either way and true is always
        /// returned.
        /// </summary>
        public override bool CloseSource()
        {
            if (source != null)
            {
                source.CloseFile();
            }
            source = null;
            return true;
        }
 
        /// <summary>
        /// Creates the output file if it is missing, then opens whatever file exists at OutputFile.
        /// A false return from CreateDatabase or OpenDatabase clears database and returns false,
        /// and any exception also returns false.
        /// </summary>
        private bool openDatabase(BackgroundWorker w)
        {
            try
            {
                database = new Database.AccessDatabase();
                if (!File.Exists(OutputFile))
                {
                    try
                    {
                        if (!database.CreateDatabase(OutputFile))
                        {
                            database = null;
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                // Checked again so that a file just made by CreateDatabase is opened as well.
                if (File.Exists(OutputFile))
                {
                    w.ReportProgress(0, new ProgressReport(ProgressKind.Loading, 0, OutputFile, ""));
                    try
                    {
                        if (!database.OpenDatabase(OutputFile, null))
                        {
                            database = null;
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Finds a free table name by counting up a numeric suffix after the last dot. For "Orders"
        /// the suffix is empty, so TryParse leaves 0 and the first try is "Orders.1". If that name
        /// exists, the next pass reads suffix 1 and tries "Orders.2", and so on until no existing
        /// table matches. A non-numeric suffix, as in "Sales.x", also parses as 0 and becomes
        /// "Sales.1".
        /// </summary>
        private string getNewTableName(string tableName)
        {
            bool collide;
            while (true)
            {
                collide = false;
                string baseName = Path.GetFileNameWithoutExtension(tableName);
                string suffix = Path.GetExtension(tableName);
                if (suffix.StartsWith("."))
                {
                    suffix = suffix.Substring(1);
                }
                int number = 0;
                int.TryParse(suffix, out number);
                number++;
                suffix = number.ToString();
                tableName = baseName + "." + suffix;
                
                // The table list is fetched again on every pass, and names are compared exactly,
                // including case.
                List<string> tableNames = database.GetTableNames();
                using (List<string>.Enumerator enumerator = tableNames.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        string existing = enumerator.Current;
                        if (existing == tableName)
                        {
                                collide = true;
                                break;
                        }
                    }
                }
                if (!collide)
                {
                    break;
                }
            }
            return tableName;
        }
        
        /// <summary>
        /// Returns 1 when rows can go into targetTable (newly created or reused), 0 to skip this
        /// table, and -1 to cancel; createTable also yields 0 when creation fails. The default name
        /// is CurrentTable, or else the source file name without its extension. Only an existing
        /// table with exactly that name triggers the configured action; otherwise a new table is
        /// created.
        /// </summary>
        private int prepareTable(BackgroundWorker w)
        {
            targetTable = (CurrentTable != null) ? CurrentTable : Path.GetFileNameWithoutExtension(SourceFile);
            var tableNames = database.GetTableNames();
            bool mustCreate = true;
            if (tableNames.Count > 0)
            {
                for (int i = 0; i < tableNames.Count; i++)
                {
                    string existing = tableNames[i];
                    if (existing == targetTable)
                    {
                        // The action is read from settings each time; for "ask", the UI is
                        // notified and this thread blocks on UserResponse until an answer is stored in PendingFileAction.
                        PendingFileAction = SharedState.Options.optsDoRecreateAccessTable;
                        if (PendingFileAction == ExistingFileAction.askType)
                        {
                            w.ReportProgress(0, new ProgressReport(ProgressKind.AskExistingTable, 0, SourceFile, targetTable));
                            UserResponse.WaitOne();
                        }
                        
                        // Any value not listed below, overwriteType included, drops the existing
                        // table so that it is recreated further down.
                        switch (PendingFileAction)
                        {
                            default:
                            {
                                database.DropTable(targetTable);    
                                break;
                            }
                            case ExistingFileAction.useType:
                            {
                                mustCreate = false;    
                                break;
                            }
                            case ExistingFileAction.skipType:
                            {
                                return 0;   
                            }
                            // getNewTableName returns a name not in the table list, so mustCreate
                            // stays true and the renamed table is created.
                            case ExistingFileAction.uniqueType:
                            {
                                targetTable = getNewTableName(targetTable);
                                break;
                            }
                            // Reached when the stored answer is still ask; -1 makes the caller
                            // cancel the whole run.
                            case ExistingFileAction.askType:
                            {
                                return -1;
                            }
                        }
                        // Only the first matching name is acted on.
                        break;
                    }
                }
            }
            if (mustCreate)
            {
                return createTable(w);
            }
            return 1;
        }
        
        /// <summary>
        /// Builds a column list of the form "[name] type, [name] type" from the source fields and
        /// creates targetTable with it. It returns 1 on success; otherwise it reports CannotCreate
        /// and returns 0. Each type text comes from database.GetFieldTypeName, given a DBF type
        /// letter, a size and a decimal count.
        /// </summary>
        private int createTable(BackgroundWorker w)
        {
            string columns = "";
            for (int j = 0; j < source.GetFieldCount(); j++)
            {
                string fieldName = source.GetFieldName(j);
                // When a field selection exists, only listed fields are kept and FieldNames gives each
                // its output name.
                if (FieldIndexes.Count > 0)
                {
                    int position = FieldIndexes.IndexOf(j);
                    if (position == -1)
                    {
                        continue;
                    }
                    fieldName = FieldNames[position];
                }
                
                    string column = "[" + fieldName + "] ";
                    int fieldSize = source.GetFieldLength(j);
                    char fieldType = source.GetFieldType(j);
                    // With allCharacter, every non-memo field becomes a character column, widened
                    // to fit the text written for it later. T becomes 17 and D becomes 10 unless
                    // dateType is 9, and L becomes 5 when logical is above 0; other types keep
                    // their DBF length. For example, an L field of length 1 with logical set to 1
                    // becomes a character column of size 5.
                    if (SharedState.Options.allCharacter && !source.IsMemo(j))
                    {
                        switch (fieldType)
                        {
                            case 'T':
                            {
                                if (SharedState.Options.dateType != 9)
                                {
                                    fieldSize = 17;
                                }
                                break;
                            }
                            case 'L':
                            {
                                if (SharedState.Options.logical > 0)
                                {
                                    fieldSize = 5;
                                }
                                break;
                            }
                            case 'D':
                            {
                                if (SharedState.Options.dateType != 9)
                                {
                                    fieldSize = 10;
                                }
                                break;
                            }
                        }
                        column += database.GetFieldTypeName('C', fieldSize, source.GetFieldDecimal(j));
                    }
                    else
                    {
                        // Without allCharacter, only logical fields change, and only when logical
                        // is above 0: they become 5-character columns to hold the text that the
                        // record loop writes for them.
                        if (fieldType == 'L' && SharedState.Options.logical > 0)
                        {
                            fieldType = 'C';
                            fieldSize = 5;
                        }
                        column += database.GetFieldTypeName(fieldType, fieldSize, source.GetFieldDecimal(j));
                    }
                
                // A separator goes before every column except the first.
                if (columns.Length > 0)
                {
                    columns += ", ";
                }
                columns += column;
            }
            
            if (database.CreateTable(targetTable, columns))
            {
                return 1;
            }
            w.ReportProgress(0, new ProgressReport(ProgressKind.CannotCreate, 0, targetTable, ""));
            return 0;
        }
        
        /// <summary>
        /// Only drops the reference to the database and always returns true.
        /// </summary>
        private bool closeDatabase(BackgroundWorker w)
        {
            try
            {
                database = null;
            }
            catch (Exception)
            {                
            }
            return true;
        }
 
        /// <summary>
        /// Setting outputType picks the extension: 0 gives .mdb, 1 gives .accdb, anything else keeps the
        /// path unchanged.
        /// </summary>
        public override string ResolveOutputPath(string path)
        {
            switch (SharedState.Options.outputType)
            {
                default:
                {
                    return path;    
                }
                case 0:
                {
                    // Path.ChangeExtension replaces only the last extension, so "orders.dbf"
                    // becomes "orders.mdb".
                    return Path.ChangeExtension(path, "mdb");
                }
                case 1:
                {
                    return Path.ChangeExtension(path, "accdb");
                }
            }
        }
        
        /// <summary>
        /// Reads a DBF date as digits: characters 0-3 are the year, 4-5 the month and 6-7 the day.
        /// A 14-character text adds hour, minute and second from 8-13, while an 8-character text
        /// gets midnight. With allCharacter the parts are formatted and cleaned as text. Otherwise
        /// a DateTime is built, and any part it rejects, such as month 13 or day 0, makes the
        /// method return null, so the caller leaves that field out of the row.
        /// </summary>
        private object makeDateTime(string text)
        {
            string dayText = "", monthText = "", yearText = "";
            string hourText = "0", minuteText = "0", secondText = "0";
            dayText = text.Substring(6, 2);
            monthText = text.Substring(4, 2);
            yearText = text.Substring(0, 4);
            if (text.Length == 14)
            {
                hourText = text.Substring(8, 2);
                minuteText = text.Substring(10, 2);
                secondText = text.Substring(12, 2);
            }

            int day;
            int.TryParse(dayText, out day);
            int month;
            int.TryParse(monthText, out month);
            int year;
            int.TryParse(yearText, out year);
            int hour;
            int.TryParse(hourText, out hour);
            int minute;
            int.TryParse(minuteText, out minute);
            int second;
            int.TryParse(secondText, out second);

            if (SharedState.Options.allCharacter)
            {
                return cleanText(FormatDateTime(year, month, day, hour, minute, second));
            }
            else
            {
                try
                {
                    return new DateTime (year, month, day, hour, minute, second);
                }
                catch
                {
                }
            }
            
            return null;
        }
      
        
        /// <summary>
        /// Needs a successful OpenSource first. Returns false when the database cannot be opened or
        /// prepareTable signals a cancel; a skipped table returns true.
        /// </summary>
        public override bool RunDefaultConversion(BackgroundWorker w)
        {
            FileInfo fi = new FileInfo(SourceFile);
            long size = fi.Length;
            // Progress is counted in percent of records, so the maximum is fixed at 100.
            ProgressTotal = 100;
            w.ReportProgress(0, new ProgressReport(ProgressKind.SetMaximum, ProgressTotal, "", ""));

            // The input encoding is applied to the source before any field name or text is read
            // from it.
            Encoding enc = SharedState.Options.GetEncoding(SharedState.Options.InputEncoding);
            source.UseEncoding(enc);
            
            // The mapping is rebuilt from scratch: each source field, in order, is passed to
            // AddFieldMapping with its own name. createTable and the record loop then look up
            // output names through FieldIndexes and FieldNames.
            FieldIndexes.Clear();
            FieldNames.Clear();
            for (int i = 0; i < source.GetFieldCount(); i++)
            {
                AddFieldMapping(i, source.GetFieldName(i));
            }
            
            if (!openDatabase(w))
            {
                w.ReportProgress(0, new ProgressReport(ProgressKind.CannotCreate, 0, OutputFile, ""));
                return false;
            }
            
            int lastPercent = -1;
            int index = 0;
            try
            {
                int prepared = prepareTable(w);
                if (prepared == -1)
                {
                    // Setting IsCancelled stops the whole run, not just this table.
                    IsCancelled = true;
                    closeDatabase(w);
                    return false;
                }
                else if (prepared == 0)
                {
                    w.ReportProgress(0, new ProgressReport(ProgressKind.TableSkipped, 0, targetTable, ""));
                    closeDatabase(w);
                    return true;
                }
                
                index = 0;
                while (index < source.RecordCount())
                {
                    // Stops after record index InvalidIndex or when IsCancelled is set, so up to InvalidIndex+1 records are
                    // read.
                    if (index > InvalidIndex || IsCancelled)
                    {
                        break;
                    }
                    // Example: record 50 of 200 gives 25. A Step report goes out only when this
                    // whole-number percent changes, so at most 100 are sent.
                    int percent = (int) (100d * index / source.RecordCount());
                    if (lastPercent != percent)
                    {
                        w.ReportProgress(percent, new ProgressReport(ProgressKind.Step, percent, "", ""));
                        lastPercent = percent;
                    }
                    
                    source.LoadRecord(index);

                    // With skipDeleted set, records for which IsCurrentRecordDeleted() is true are skipped.
                    if (!SharedState.Options.skipDeleted || !source.IsCurrentRecordDeleted())
                    {
                        var fields = new List<string>();
                        var values = new List<Object>();
                        
                        // A field missing from FieldIndexes is left out, and valueIndex points at
                        // the field's output name in FieldNames.
                        for (int i = 0; i < source.GetFieldCount(); i++)
                        {
                            int valueIndex = 0;
                            if (FieldIndexes.Count > 0)
                            {
                                valueIndex = FieldIndexes.IndexOf(i);
                                if (valueIndex == -1)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                valueIndex = i;
                            }
                            
                            // A null text from GetText leaves the field out of the row.
                            string fieldStr = source.GetText(i);
                            if (fieldStr != null)
                            {
                                Object value = null;
                                
                                int len = fieldStr.Length;
                                switch (source.GetFieldType(i))
                                {
                                    case 'T':
                                    {
                                        // D and T values are converted only when they are all
                                        // digits of the expected length (8 or 14). Anything else,
                                        // such as a blank date, leaves value null and the field is
                                        // omitted.
                                        if (len == 14 && fieldStr.All (char.IsDigit))
                                        {
                                            value = makeDateTime(fieldStr);
                                        }
                                        break;
                                    }
                                    case 'L':
                                    {
                                        // The first character decides the value: T, Y or 1 means
                                        // true, and anything else means false. The value is
                                        // written as text from FormatLogical when logical is above
                                        // 0 or allCharacter is set, matching the character column
                                        // createTable made; otherwise it is written as a bool.
                                        bool isTrue = ("TY1".IndexOf(fieldStr[0]) != -1);
                                        if (SharedState.Options.logical > 0 || SharedState.Options.allCharacter)
                                        {
                                            value = cleanText(SharedState.Options.FormatLogical(isTrue));
                                        }
                                        else
                                        {
                                            value = isTrue;
                                        }
                                        break;
                                    }
                                    case 'D':
                                    {
                                        if (len == 8 && fieldStr.All (char.IsDigit))
                                        {
                                            value = makeDateTime(fieldStr);
                                        }
                                        break;
                                    }
                                    default:
                                    {
                                        // Numbers go in as GetNumber values unless allCharacter is
                                        // set, in which case they stay text like other plain
                                        // fields.
                                        if (source.IsNumeric(i))
                                        {
                                            if (SharedState.Options.allCharacter)
                                            {
                                                value = cleanText(fieldStr);
                                            }
                                            else
                                            {
                                                value = source.GetNumber(i);
                                            }
                                        }
                                        else
                                        {
                                            value = cleanText(fieldStr);
                                        }
                                        break;
                                    }
                                }
                                // Fields whose value stayed null are left out, so the insert names
                                // only the columns that got a value.
                                if (value != null)
                                {
                                    fields.Add(FieldNames[valueIndex]);
                                    values.Add(value);
                                }
                            }
                        }
                        
                        // RecordCount counts inserted rows, so deleted records skipped above are
                        // not included.
                        database.InsertRow (targetTable, fields, values);
                        RecordCount++;
                    }
                    index++;
                }
            }
            catch (Exception)
            {
                // Any exception ends the run; the record index is reported so the failing record
                // can be found.
                IsCancelled = true;
                w.ReportProgress(0, new ProgressReport(ProgressKind.RecordError, 0, index.ToString(), ""));
            }
                    
            // Runs after the loop whether it finished, broke off or ended in the catch.
            closeDatabase(w);
            
            if (!IsCancelled)
            {
                w.ReportProgress(0, new ProgressReport(ProgressKind.Done, 0, OutputFile, ""));
            }
            // True is returned even after an exception; failure is signaled through IsCancelled.
            return true;
        }

        /// <summary>
        /// Text values pass through ConvertText and then CleanText from the options, in that order.
        /// </summary>
        private string cleanText(string text)
        {
              text = SharedState.Options.ConvertText(text);
              text = SharedState.Options.CleanText(text);
            return text;
        }
    }
}
