/*
 * Exports tables of an Access database as delimited text, reporting progress through a
 * BackgroundWorker. OpenSource opens the database at SourceFile with the configured password, and
 * CloseSource drops it. ConvertTable needs that open database: it reads the CurrentTable columns,
 * appends a header line and one line per row to OutputFile, then closes the writer. Delimiters,
 * quoting, escapes, encoding and text cleanup all come from Shared.SharedState.Options.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Exporting
{
    class Mdb2CsvConverter : Conversion.ConverterBase
    {
        /// <summary>
        /// Set by OpenSource and cleared by CloseSource. ConvertTable uses it unchecked.
        /// </summary>
        Database.AccessDatabase database;
        /// <summary>
        /// Refreshed on every ConvertTable call and used for the header line. Data values are read
        /// by position from each row.
        /// </summary>
        List<DbfFields.FieldDescriptor> columns;
        /// <summary>
        /// Open only between OpenOutput and CloseOutput inside one ConvertTable call.
        /// </summary>
        private StreamWriter writer;

        public override string GetVersion()
        {
            return "3.45";
        }
        public override string GetProductCode()
        {
            return "mdb2csv";
        }
        public override string GetConverterName()
        {
            return "MDB to CSV Converter";
        }
        /// <summary>
        /// Opens a separate database just to list names. A failed open returns an empty list.
        /// </summary>
        public override List<string> ListSourceItems(string file, bool all)
        {
            List<string> tableNames = new List<string>();
            Database.AccessDatabase db = new Database.AccessDatabase();
            if (db.OpenDatabase(file, Shared.SharedState.Options.DatabasePassword))
            {
                tableNames = db.GetTableNames();
            }
            return tableNames;
        }
        public override bool OpenSource(BackgroundWorker bw)
        {
            try
            {
				string extension = Path.GetExtension(this.SourceFile).ToLower();
                this.database = new Database.AccessDatabase();

                try
                {
                    // Loading is reported before the open, so the UI shows the file even when
                    // opening fails.
                    bw.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Loading, 0, this.SourceFile, ""));
                    return this.database.OpenDatabase(this.SourceFile, Shared.SharedState.Options.DatabasePassword);
                }
                catch (Exception er)
                {
                    // An exception from opening is shown to the user and reported as false. The
                    // outer catch covers earlier steps: a null SourceFile, for example, makes
                    // ToLower throw.
                    MessageBox.Show(er.ToString());
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        public override bool CloseSource()
        {
            this.database = null;
            return true;
        }

        private bool OpenOutput(BackgroundWorker bw)
        {
            try
            {
                Encoding encoding = Shared.SharedState.Options.GetEncoding(Shared.SharedState.Options.OutputEncoding);
                // Code page 65001 is UTF-8. It is replaced with an encoding that writes no byte
                // order mark.
                if (encoding.CodePage == 65001) encoding = new System.Text.UTF8Encoding(false);
                // The true argument appends. An existing file keeps its content, and the new
                // header follows it.
                this.writer = new StreamWriter(this.OutputFile, true, encoding);
                this.writer.AutoFlush = true;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false when flushing or closing throws.
        /// </summary>
        private bool CloseOutput(BackgroundWorker bw)
        {
            try
            {
                this.writer.Flush();
                this.writer.Close();
                this.writer = null;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public override string ResolveOutputPath(string fileInput)
        {
            return fileInput;
        }

        public override bool RunDefaultConversion(BackgroundWorker bw)
        {
            return true;
        }

        public override bool ConvertTable(BackgroundWorker bw)
        {
            this.columns = this.database.GetColumnInfos(this.CurrentTable);
            // Progress is counted in percent, so the maximum is 100 whatever the row count.
            this.ProgressTotal = 100;

            bw.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.SetMaximum, this.ProgressTotal, "", ""));

            if (!this.OpenOutput(bw))
            {
                bw.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotCreate, 0, this.OutputFile, ""));
                return false;
            }

            // Starting lastPercent at -1 makes the first row always report.
            int percent = 0, lastPercent = -1;
            string delimiter;
            // The names "TAB" and "PIPE" map to characters. Any other value is used as written, so
            // ";" stays ";".
            if (Shared.SharedState.Options.FieldDelimiter == "TAB") delimiter = "\t";
            else if (Shared.SharedState.Options.FieldDelimiter == "PIPE") delimiter = "|";
            else delimiter = Shared.SharedState.Options.FieldDelimiter;

            string line = "";
            foreach (DbfFields.FieldDescriptor column in this.columns)
            {
                if (line != "") line += delimiter;
                // Header captions pass type 1, so TextInQuotes alone leaves them unquoted and only
                // AllInQuotes wraps them.
                line += this.FormatValue(column.Caption, 1);
            }

            // "CR" gives a carriage return and "LF" a line feed. Any other value, including an
            // empty one, gives CR LF.
            if (Shared.SharedState.Options.RecordDelimiter == "CR")  line += "\r";
            else if (Shared.SharedState.Options.RecordDelimiter == "LF")  line += "\n";
            else line += "\r\n";

            this.writer.Write(line);
            // The whole table is loaded into memory before writing.
            DataTable dataTable = this.database.LoadTable(this.CurrentTable);
            // Caps the rows written. With 500 rows and InvalidIndex 100, only 100 lines follow the
            // header.
            uint limit = Math.Min((uint)dataTable.Rows.Count, this.InvalidIndex);
            int index = 0;
            string text;
            double number;
            int valueType;
            bool logical;
            foreach (DataRow row in dataTable.Rows)
            {
                if (this.IsCancelled || index >= limit) break;
                // Because index stays below the row count, this runs 0 to 99. For example, row 250
                // of 1000 gives 25. Completion is reported separately as Done.
                percent = (int)((100.0f * index) / (double)dataTable.Rows.Count);
                if (lastPercent != percent)
                {
                    bw.ReportProgress(percent, new Progress.ProgressReport(Progress.ProgressKind.Step, percent, "", ""));
                    lastPercent = percent;
                }
                line = "";
                for (int i = 0; i < row.ItemArray.Count(); i++)
                {
                    if (line != "") line += delimiter;
                    number = 0;
                    text = "";
                    object value = row[i];
                    valueType = 0;
                    // Only type 0 is quoted under TextInQuotes, so numbers, booleans, dates and
                    // GUIDs stay bare unless AllInQuotes is set.
                    if (value is double)
                    {
                        number = (double)value;

                        // Numbers are written with a point whatever the culture, so a decimal comma
                        // never splits a field.
                        text = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        valueType = 3;//double
                    }
                    else if (value is int)
                    {
                        number = (int)value;
                        // The int widens to a double and prints with the current culture. Whole
                        // numbers print with no separator, so 42 gives "42".
                        text = number.ToString();
                        valueType = 2;//int
                    }
                    else if (value is bool)
                    {
                        logical = (bool)value;
                        text = Shared.SharedState.Options.FormatLogical(logical);
                        if (logical) number = 1; else number = 0;
                        valueType = 1;//bool - not string
                    }
                    else if (value is DateTime)
                    {
                        text = FormatDate((DateTime)value);
                        valueType = 4;//date
                    }
                    else if (value is Guid)
                    {
                        text = value.ToString();
                        valueType = 5;//guid
                    }
                    else
                    {
                        // DBNull, decimal and other unmatched types land here. DBNull and null
                        // yield an empty field, which is still quoted when TextInQuotes is on.
                        text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                        valueType = 0;//string
                    }

                    line += this.FormatValue(text, valueType);
                }

                if (Shared.SharedState.Options.RecordDelimiter == "CR") line += "\r";
                else if (Shared.SharedState.Options.RecordDelimiter == "LF") line += "\n";
                else line += "\r\n";

                this.writer.Write(line);
                // Never reset here, so the count keeps growing across tables.
                this.RecordCount++;
				index++;
            }
            // A cancel only breaks the loop. The writer is still closed, and rows already written
            // stay in the file.
            if (!this.CloseOutput(bw))
            {
                bw.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotSave, 0, this.OutputFile, ""));
                return false;
            }
            // Done is reported only without a cancel, but the method returns true either way.
            if (!this.IsCancelled)
            {
                bw.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Done, 0, this.OutputFile, ""));
            }
            return true;
        }
        
        private string FormatDate(DateTime date)
        {
            // Passes whole seconds to the base formatter, so milliseconds are dropped.
            return FormatDateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
        }

        /// <summary>
        /// Runs conversion, then cleanup, then backslash escaping before quote escaping, so
        /// backslashes added by a quote escape such as \" are not escaped again. With QuoteEscape
        /// "" and quoting on, a"b becomes "a""b". An empty escape string skips that replacement.
        /// </summary>
        private string FormatValue(string value, int valueType)
        {
            value = Shared.SharedState.Options.ConvertText(value);
            value = Shared.SharedState.Options.CleanText(value);
            if (Shared.SharedState.Options.BackslashEscape.Length > 0) value = value.Replace("\\", Shared.SharedState.Options.BackslashEscape);
            if (Shared.SharedState.Options.QuoteEscape.Length > 0) value = value.Replace("\"", Shared.SharedState.Options.QuoteEscape);
            if (Shared.SharedState.Options.AllInQuotes || (Shared.SharedState.Options.TextInQuotes && valueType == 0))
            {
                value = "\"" + value + "\"";
            }
            return value;
        }
    }
}
