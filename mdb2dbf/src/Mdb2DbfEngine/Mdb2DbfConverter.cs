/*
 * Copies one table of an Access database into a DBF file and reports progress through a
 * BackgroundWorker. OpenSource must run first, because ConvertTable reads from the reader it
 * creates. ConvertTable loads the table's column descriptions into fields and reshapes them with
 * AdjustFieldTypes. OpenWriter then builds the DBF from fields if OutputFile does not exist, and
 * opens it into writer. Each row is written field by field as both text and a number, and
 * CloseWriter closes the file before Done is reported.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Shared;

namespace Mdb2DbfEngine
{
    internal class Mdb2DbfConverter : Conversion.ConverterBase
    {
        /// <summary>
        /// Set by OpenWriter, cleared by CloseWriter; null whenever the open fails.
        /// </summary>
        private DbfApi.DbfTable writer;
        /// <summary>
        /// Created by OpenSource and dropped by CloseSource; ConvertTable uses it without a null
        /// check.
        /// </summary>
        private Database.AccessDatabase reader;
        /// <summary>
        /// Column descriptions of CurrentTable, filled in ConvertTable and reshaped by
        /// AdjustFieldTypes. CreateDbfFile builds the new file's layout from them, and row values
        /// are matched to them by position.
        /// </summary>
        private List<DbfFields.FieldDescriptor> fields;

        public override string GetVersion()
        {
            return "3.45";
        }

        public override string GetProductCode()
        {
            return "mdb2dbf";
        }

        public override string GetConverterName()
        {
            return "MDB to DBF Converter";
        }

        /// <summary>
        /// Opens its own AccessDatabase, separate from reader, with the shared password. If that
        /// open fails, the list comes back empty.
        /// </summary>
        public override List<string> ListSourceItems(string fileName, bool refresh)
        {
            List<string> tables = new List<string>();
            Database.AccessDatabase tableReader = new Database.AccessDatabase();
            if (tableReader.OpenDatabase(fileName, SharedState.Options.DatabasePassword))
            {
                tables = tableReader.GetTableNames();
            }
            return tables;
        }

        public override bool OpenSource(BackgroundWorker worker)
        {
            try
            {
                // The result is thrown away; the call only throws if SourceFile is not a valid path, which
                // the outer catch turns into false.
                Path.GetExtension(SourceFile).ToLower();
                // reader is replaced even when the open below fails.
                reader = new Database.AccessDatabase();
                try
                {
                    worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Loading, 0, SourceFile, ""));
                    // Errors thrown while opening are shown in a message box and turn into false.
                    return reader.OpenDatabase(SourceFile, SharedState.Options.DatabasePassword);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool CloseSource()
        {
            // Only drops the reference; it always reports success.
            reader = null;
            return true;
        }

        /// <summary>
        /// A missing OutputFile is first created from fields. An existing file is opened as it is,
        /// with its own layout, and is not recreated. If creation returns false the method stops;
        /// if creation throws, the error is shown and the open is still tried.
        /// </summary>
        private bool OpenWriter(BackgroundWorker worker)
        {
            bool opened = false;
            try
            {
                if (!File.Exists(OutputFile))
                {
                    try
                    {
                        if (!CreateDbfFile())
                        {
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
                writer = new DbfApi.DbfTable();
                // Without a handle the file is never opened, so opened stays false and writer is
                // cleared.
                if (writer.HasHandle())
                {
                    writer.Initialize(NumberUtils.NumericHelpers.ContactCode, NumberUtils.NumericHelpers.SupportEmail);
                    opened = writer.OpenFile(OutputFile);
                }
                if (!opened)
                {
                    writer = null;
                }
                else
                {
                    // Dates are passed through unchanged; FormatDate supplies the text that is
                    // written.
                    writer.ChangeDateFormat("asis");
                }
            }
            catch (Exception)
            {
                return false;
            }
            return opened;
        }

        /// <summary>
        /// Maps outputType to the file type code passed to BeginNewTableWith. Values above 0 drop
        /// by one, and a result of 5 becomes 7. For example, 1 gives 0, 6 gives 5 and then 7, and 0
        /// stays 0.
        /// </summary>
        private bool CreateDbfFile()
        {
            bool created = false;
            DbfApi.DbfTable creator = new DbfApi.DbfTable();
            int fileType = SharedState.Options.outputType;
            if (fileType > 0)
            {
                fileType--;
            }
            if (fileType == 5)
            {
                fileType = 7;
            }
            creator.BeginNewTableWith(fileType, SharedState.Options.blockSize, SharedState.Options.driverName);
            foreach (DbfFields.FieldDescriptor field in fields)
            {
                // Decimals are passed only when positive; otherwise the overload without decimals
                // is used.
                if (field.Decimals > 0)
                {
                    creator.AddFieldDef(field.Caption, field.Type, field.Length, field.Decimals);
                }
                else
                {
                    creator.AddFieldDef(field.Caption, field.Type, field.Length);
                }
            }
            // Returns whatever CreateNewTable reports for OutputFile.
            created = creator.CreateNewTable(OutputFile);
            creator = null;
            return created;
        }

        /// <summary>
        /// A close error returns false, so the caller reports the file as not saved and the
        /// export as failed.
        /// </summary>
        private bool CloseWriter(BackgroundWorker worker)
        {
            try
            {
                writer.CloseFile();
                writer = null;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public override string ResolveOutputPath(string path)
        {
            // Returns the path unchanged.
            return path;
        }

        public override bool RunDefaultConversion(BackgroundWorker worker)
        {
            // Does nothing and reports success.
            return true;
        }

        public override bool ConvertTable(BackgroundWorker worker)
        {
            // Fields are loaded before OpenWriter, because CreateDbfFile builds a new file from
            // them.
            fields = reader.GetColumnInfos(CurrentTable);
            AdjustFieldTypes();
            // The maximum is 100 because each step below is reported as a percentage.
            ProgressTotal = 100;
            worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.SetMaximum, ProgressTotal, "", ""));
            if (!OpenWriter(worker))
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotCreate, 0, OutputFile, ""));
                return false;
            }
            int percent = 0;
            int lastPercent = -1;
            Encoding encoding = SharedState.Options.GetEncoding(SharedState.Options.OutputEncoding);
            writer.UseEncoding(encoding);
            // The count restarts for each table and counts only rows actually added.
            RecordCount = 0;
            // The whole table is loaded into memory before any row is written.
            DataTable table = reader.LoadTable(CurrentTable);
            // The row limit is the smaller of the table's row count and InvalidIndex.
            uint limit = Math.Min((uint)table.Rows.Count, InvalidIndex);
            int index = 0;
            int column;
            string fieldName;
            double number;
            string text;
            object value;
            bool isTrue;
            int fieldIndex;
            foreach (DataRow row in table.Rows)
            {
                // The test is index > limit, so one row past the limit can still be written; IsCancelled
                // stops the loop at the next row.
                if (IsCancelled || index > limit)
                {
                    break;
                }
                // For example, index 50 of 200 rows gives 25. A table with no rows never enters
                // the loop, so there is no division by zero.
                percent = (int)((double)(100f * index) / table.Rows.Count);
                // A step is reported only when the percentage changes, not for every row.
                if (lastPercent != percent)
                {
                    worker.ReportProgress(percent, new Progress.ProgressReport(Progress.ProgressKind.Step, percent, "", ""));
                    lastPercent = percent;
                }
                // Cleared first so values from the previous row do not carry into this one.
                writer.ClearCurrentRecord();
                // Columns are matched to fields by position, so the reader must return them in the
                // same order as fields.
                for (column = 0; column < Enumerable.Count(row.ItemArray); column++)
                {
                    fieldName = fields[column].Caption;
                    // Both values are reset for each column, so a date or a Guid is written with
                    // number 0.
                    number = 0.0;
                    text = "";
                    value = row[column];
                    if (value is double)
                    {
                        number = (double)value;
                        text = number.ToString();
                    }
                    else if (value is int)
                    {
                        number = (int)value;
                        text = number.ToString();
                    }
                    else if (value is bool)
                    {
                        // True sets number to 1; false leaves it at 0. The text comes from
                        // FormatLogical.
                        isTrue = (bool)value;
                        text = SharedState.Options.FormatLogical(isTrue);
                        if (isTrue)
                        {
                            number = 1.0;
                        }
                    }
                    else if (value is DateTime)
                    {
                        // The text has 14 digits, or 8 at midnight, which fits the C(14) that
                        // AdjustFieldTypes uses for T fields.
                        text = FormatDate((DateTime)value);
                    }
                    else if (value is Guid)
                    {
                        text = value.ToString();
                    }
                    else
                    {
                        text = value.ToString();
                        // Other values are parsed for a number by TryParseNumber; a failed parse should leave
                        // number at 0.
                        TryParseNumber(text, out number);
                    }
                    // The writer finds the field by its caption, so an existing file is matched by
                    // name, not by position.
                    fieldIndex = writer.FindFieldIndex(fieldName);
                    // Each field gets both forms; the text first goes through ConvertText and
                    // CleanText.
                    writer.SetTextAndNumber(fieldIndex, ConvertText(text), number);
                }
                writer.AddRecord(false);
                RecordCount++;
                index++;
            }
            // The file is closed after a cancel as well as after a full run.
            if (!CloseWriter(worker))
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotSave, 0, OutputFile, ""));
                return false;
            }
            // A cancelled run still returns true but does not report Done.
            if (!IsCancelled)
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Done, 0, OutputFile, ""));
            }
            return true;
        }

        /// <summary>
        /// Builds the year as four digits, then month, day, hour, minute and second as two digits
        /// each, with no separators. If hour, minute and second are all 0, only the eight digits of
        /// the date are returned. An exception leaves the result empty.
        /// </summary>
        private string FormatDate(DateTime date)
        {
            string result = "";
            try
            {
                // The three parts are never negative, so a sum above 0 means at least one is set.
                if ((date.Hour + date.Minute + date.Second) > 0)
                {
                    result = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}", new object[]
                    {
                        date.Year,
                        date.Month,
                        date.Day,
                        date.Hour,
                        date.Minute,
                        date.Second
                    });
                }
                else
                {
                    result = string.Format("{0:0000}{1:00}{2:00}", date.Year, date.Month, date.Day);
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// The order matters: ConvertText runs first and CleanText works on its result.
        /// </summary>
        private string ConvertText(string text)
        {
            text = SharedState.Options.ConvertText(text);
            text = SharedState.Options.CleanText(text);
            return text;
        }

        /// <summary>
        /// Runs in three passes, and a later pass overrides an earlier one. First, option-based
        /// rules go field by field. Next, the positional columnTypes entries apply. Last, the named
        /// fieldTypes entries apply, matched on Name, not on the Caption the writer uses. Each
        /// override is parsed the same way: "N(12.2)" splits on '(' into "N" and "12.2)", then on
        /// '.' into 12 and 2 once ')' is removed, giving type N, length 12 and 2 decimals.
        /// </summary>
        private void AdjustFieldTypes()
        {
            for (int i = 0; i < fields.Count; i++)
            {
                if (fields[i].Type == 'Y' || fields[i].Type == 'B')
                {
                    // When outputType is not 4 (Visual FoxPro in the list), Y and B become N(20) with at
                    // most 15 decimals.
                    if (SharedState.Options.outputType != 4)
                    {
                        fields[i].Type = 'N';
                        fields[i].Length = 20;
                        fields[i].Decimals = Math.Min(15, fields[i].Decimals);
                    }
                }
                // Only fields that already have decimals change. For example, precision 3 gives 2
                // decimals. This runs after the Y/B change, so it can replace the cap of 15.
                if (fields[i].Decimals > 0 && SharedState.Options.precision > 0)
                {
                    fields[i].Decimals = SharedState.Options.precision - 1;
                }
                if (fields[i].Type == 'T')
                {
                    // Here T becomes C(14), the width of a full FormatDate string.
                    if (SharedState.Options.outputType == 1 || SharedState.Options.allCharacter)
                    {
                        fields[i].Type = 'C';
                        fields[i].Length = 14;
                    }
                }
                if (fields[i].Type == 'D' && SharedState.Options.allCharacter)
                {
                    fields[i].Type = 'C';
                    fields[i].Length = 10;
                }
                // With allCharacter set (all fields Character) or with no type, every field becomes C with
                // no decimals.
                if (fields[i].Type == 0 || SharedState.Options.allCharacter)
                {
                    fields[i].Type = 'C';
                    fields[i].Decimals = 0;
                }
                // Runs after the type changes, so any field still of length 0 gets 10.
                if (fields[i].Length == 0)
                {
                    fields[i].Length = 10;
                }
            }
            if (SharedState.Options.columnTypes != null)
            {
                // Entry i applies to field i, and only up to the shorter of the two lists; extra
                // entries on either side are ignored.
                for (int i = 0; i < Math.Min(Enumerable.Count(SharedState.Options.columnTypes), fields.Count); i++)
                {
                    string[] typeParts = SharedState.Options.columnTypes[i].Split(new char[]
                    {
                        '('
                    });
                    if (Enumerable.Count(typeParts) != 0 && typeParts[0].Length != 0)
                    {
                        // Only the first character becomes the type, so "Num(8)" sets type N.
                        fields[i].Type = typeParts[0][0];
                        if (Enumerable.Count(typeParts) > 1)
                        {
                            string[] sizeParts = typeParts[1].Split(new char[]
                            {
                                '.'
                            });
                            int length = 0;
                            int decimals = 0;
                            if (Enumerable.Count(sizeParts) > 0)
                            {
                                int.TryParse(sizeParts[0].Replace(")", ""), out length);
                            }
                            if (Enumerable.Count(sizeParts) > 1)
                            {
                                int.TryParse(sizeParts[1].Replace(")", ""), out decimals);
                            }
                            // Length and decimals are set together and only when the length parsed
                            // above 0. "C(30)" resets decimals to 0, and "N" alone or "N(x)"
                            // changes only the type.
                            if (length > 0)
                            {
                                fields[i].Length = length;
                                fields[i].Decimals = decimals;
                            }
                        }
                    }
                }
            }
            // Named overrides "name=N(12.2)" match Name exactly; unknown names and entries with no
            // '=' are skipped.
            for (int i = 0; i < Enumerable.Count(SharedState.Options.fieldTypes); i++)
            {
                string[] pair = SharedState.Options.fieldTypes[i].Split(new char[]
                {
                    '='
                });
                if (Enumerable.Count(pair) > 1)
                {
                    int fieldIndex = 0;
                    // Picks the first field whose Name matches; the comparison is case-sensitive.
                    while (fieldIndex < fields.Count && fields[fieldIndex].Name != pair[0])
                    {
                        fieldIndex++;
                    }
                    if (fieldIndex == fields.Count)
                    {
                        continue;
                    }
                    string[] typeParts = pair[1].Split(new char[]
                    {
                        '('
                    });
                    // An entry such as "name=" or "name=(10)" has an empty type and leaves the
                    // field untouched.
                    if (typeParts[0].Length == 0)
                    {
                        continue;
                    }
                    fields[fieldIndex].Type = typeParts[0][0];
                    if (Enumerable.Count(typeParts) > 1)
                    {
                        string[] sizeParts = typeParts[1].Split(new char[]
                        {
                            '.'
                        });
                        int length = 0;
                        int decimals = 0;
                        if (Enumerable.Count(sizeParts) > 0)
                        {
                            int.TryParse(sizeParts[0].Replace(")", ""), out length);
                        }
                        if (Enumerable.Count(sizeParts) > 1)
                        {
                            int.TryParse(sizeParts[1].Replace(")", ""), out decimals);
                        }
                        // As in the positional pass, a length that does not parse, or is 0, keeps
                        // the old length and decimals.
                        if (length > 0)
                        {
                            fields[fieldIndex].Length = length;
                            fields[fieldIndex].Decimals = decimals;
                        }
                    }
                }
            }
        }
    }
}
