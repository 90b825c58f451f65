/*
 * Converts a delimited text file into a DBF table, reading through a StreamReader and writing
 * through a DbfApi.DbfTable. OpenSource opens the reader with the input encoding.
 * RunDefaultConversion calls PrepareWriter. When the output file is new, PrepareWriter lets
 * CreateTargetFile infer field names, types and widths from the head of the source and create an
 * empty table, then opens the table. The reader is then rewound, the header lines are skipped, and
 * each line is split by SplitLine and added as a record until the end, a cancel or an error;
 * FinishWriter then closes the table. Most settings are read from Shared.SharedState.Options.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;

namespace Csv2Dbf.Converter
{
    class CsvToDbfConverter : Conversion.ConverterBase
    {
        /// <summary>
        /// Set by PrepareWriter when the output table opens and used for every record in
        /// RunDefaultConversion; FinishWriter sets it back to null, and it is also null when
        /// opening failed.
        /// </summary>
        private DbfApi.DbfTable writer;
        /// <summary>
        /// Opened by OpenSource, so OpenSource must succeed before CreateTargetFile,
        /// RunDefaultConversion or CloseSource use it; both readers of it start from the top of the
        /// file.
        /// </summary>
        private StreamReader reader;

        public override string GetVersion()
        {
            return "3.51";
        }

        public override string GetProductCode()
        {
            return "csv2dbf";
        }

        public override string GetConverterName()
        {
            return "CSV to DBF Converter";
        }

        public override List<string> ListSourceItems(string sourceFile, bool option)
        {
            return new List<string>();
        }

        public override bool OpenSource(BackgroundWorker worker)
        {
            try
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Loading, 0, SourceFile, ""));

                // The input encoding comes from InputEncoding. The output side later uses OutputEncoding, so source and
                // target encodings can differ.
                System.Text.Encoding encode = Shared.SharedState.Options.GetEncoding(Shared.SharedState.Options.InputEncoding);

                // Any exception while getting the encoding or opening the file is caught below and
                // turned into a false return.
                reader = new StreamReader(SourceFile, encode);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public override bool CloseSource()
        {
            reader.Close();
            reader.Dispose();

            return true;
        }

        private bool PrepareWriter(BackgroundWorker worker)
        {
            var opened = false;

            try
            {
                // An existing output file is opened as it is, so no type inference runs and its
                // fields are reused; only a new file is designed from the source.
                if (!File.Exists(OutputFile))
                {
                    try
                    {
                        // CreateTargetFile reads from the shared reader, which is why
                        // RunDefaultConversion rewinds it afterwards.
                        if (!CreateTargetFile())
                        {
                            return false;
                        }
                    }
                    catch (Exception x)
                    {
                        // An exception while creating the table is shown to the user, and control
                        // falls through to the open attempt, whose result then decides success.
                        MessageBox.Show(x.ToString());
                    }
                }

                writer = new DbfApi.DbfTable();
        
                // Initialize and OpenFile run only when HasHandle is true; otherwise opened stays
                // false and writer is reset to null.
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
                    // Date types 0 to 8 are mapped by their remainder after dividing by three: 0,
                    // 3 and 6 give dmy, 1, 4 and 7 give mdy, and 2, 5 and 8 give ymd. Any other
                    // value, such as 9, keeps dates as they are.
                    switch (Shared.SharedState.Options.dateType)
                    {
                        case 0:
                        case 3:
                        case 6:
                            writer.ChangeDateFormat("dmy");
                            break;
                        case 1:
                        case 4:
                        case 7:
                            writer.ChangeDateFormat("mdy");
                            break;
                        case 2:
                        case 5:
                        case 8:
                            writer.ChangeDateFormat("ymd");
                            break;
                        default:
                            writer.ChangeDateFormat("asis");
                            break;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return opened;
        }

        /// <summary>
        /// Infers field names, types and widths from the head of the file, then creates an empty
        /// table. This consumes lines from the reader, so RunDefaultConversion must rewind it.
        /// </summary>
        private bool CreateTargetFile()
        {
            var result = false;

            // The per-column arrays hold up to 2048 columns. In types, 0 means no value seen yet,
            // a lower-case letter is a tentative guess that later values may revise, and 'C' or
            // 'M' is final during sampling.
            var names = new string[2048];
            var types = new char[2048];
            int[] maxLen = new int[2048];
            int[] decimals = new int[2048];
            var maxId = 0;

            // Skips the first startRow lines before the names line.
            for (var i = 0; i < Shared.SharedState.Options.startRow; i++)
            {
                reader.ReadLine();
            }

            // The line after the skipped ones is always taken as the names line, even when firstLine is
            // off. In that case the names come from AddFieldMapping or fall back to FLD_nnnn.
            var line = reader.ReadLine();

            if (line == null)
            {
                return result;
            }

            var lineItems = SplitLine(line);

            // maxId tracks the widest row seen across the names line, the optional types line and
            // the sampled data, and sets how many fields the table gets.
            maxId = Math.Max(maxId, lineItems.Count);

            // Cleared before the loop that calls AddFieldMapping once per column.
            FieldIndexes.Clear();
            FieldNames.Clear();

            var id = 0;
            
            foreach (var item in lineItems)
            {
                string name = "";

                // A non-null mapping for the column wins over the header text.
                var mappedName = AddFieldMapping(id, item);

                if (mappedName != null)
                {
                    name = mappedName;
                }
                else if (Shared.SharedState.Options.firstLine && Char.IsLetter(item.FirstOrDefault()))
                {
                    // Names are cut to 31 characters when outputType is 5 or more, otherwise to
                    // 10.
                    var maxNameLength = (Shared.SharedState.Options.outputType >= 5 ? 31 : 10);

                    var rgx = new Regex("[^a-zA-Z0-9_]");

                    // Drops every character other than letters, digits and underscore, then
                    // truncates; for example "Unit Price!" becomes "UnitPrice".
                    var cleanName = new string (rgx.Replace(item, "").Take(maxNameLength).ToArray());

                    // A cleaned name that exactly matches an earlier column's name, case included,
                    // is discarded, so the column falls back to a generated name.
                    for (var i = 0; i < id; i++)
                    {
                        if (names[i] == cleanName)
                        {
                            cleanName = null;
                        }
                    }

                    if (cleanName != null)
                    {
                        name = cleanName;
                    }
                }

                if (name == "")
                {
                    // Generated names are numbered from 1 with four digits, so column index 0
                    // becomes FLD_0001.
                    name = String.Format("FLD_{0:0000}", id + 1);
                }

                names[id] = name;

                id++;
            }

            // With types set, one more line is read past. It only widens the column count and adds no
            // type evidence.
            if (Shared.SharedState.Options.types)
            {
                line = reader.ReadLine();

                if (line != null)
                {
                    lineItems = SplitLine(line);

                    maxId = Math.Max(maxId, lineItems.Count);
                }
            }

            {
                const uint MAXRECORDSFORPARSE = 100;
                uint parsedRecords = 0;

                while ((line = reader.ReadLine()) != null)
                {
                    if (parsedRecords == MAXRECORDSFORPARSE)
                        break;

                    lineItems = SplitLine(line);

                    maxId = Math.Max(maxId, lineItems.Count);

                    var idx = 0;

                    foreach (var item in lineItems)
                    {
                        var lenItem = item.Length;

                        // An empty value gives no evidence, so the column keeps its current guess;
                        // the index still advances to stay aligned.
                        if (lenItem == 0)
                        {
                            idx++;

                            continue;
                        }

                        // Once a column is 'C', later values only widen it.
                        if (types[idx] == 'C')
                        {
                            maxLen[idx] = Math.Max(maxLen[idx], lenItem);
                        }
                        else if (types[idx] != 'D' && types[idx] != 'M' && types[idx] != 'N')
                        {
                            // A value over 255 characters turns the column into a memo, and it
                            // stays one.
                            if (lenItem > 255)
                            {
                                types[idx] = 'M';
                            }
                            else if (!Shared.SharedState.Options.allCharacter && lenItem <= 20)
                            {
                                var isDate = false;

                                //  Check for date only
                                if ((lenItem == 10 && Shared.SharedState.Options.dateType < 9) || (lenItem == 8 && Shared.SharedState.Options.dateType == 9))
                                {
                                    // The characters '.', '-' and '/' are stripped, the rest must
                                    // be exactly eight digits, and serverDateFormat must accept
                                    // the value; with date type 0, "31.12.2020" passes and the
                                    // column becomes 'd'.
                                    var digitsOnly = item.Replace(".", "").Replace("-", "").Replace("/", "");

                                    isDate = digitsOnly.Length == 8 && digitsOnly.All(char.IsDigit) && this.serverDateFormat(item) != null;
                                }

                                if (isDate)
                                {
                                    // A 'd' column is still re-tested, so a later non-date value
                                    // moves it to another type.
                                    types[idx] = 'd';
                                }
                                else
                                {
                                    var dvalue = 0.0;

                                    //  Check for numeric
                                    if (TryParseNumber(item, out dvalue) && types[idx] != 'c')
                                    {
                                        types[idx] = 'n';
                                        var widthAndDecimals = NumberUtils.NumericHelpers.GetPrecisionAndScale(dvalue);

                                        maxLen[idx] = Math.Max(maxLen[idx], widthAndDecimals.Key);
                                        decimals[idx] = Math.Max(decimals[idx], widthAndDecimals.Value);
                                    }
                                    else
                                    {
                                        // A value that is neither a date nor a number makes the
                                        // column 'C', with the longest length seen.
                                        maxLen[idx] = Math.Max(maxLen[idx], lenItem);

                                        types[idx] = 'C';
                                    }

                                    //  Check for logical T/F/0/1
                                    if (lenItem == 1 && maxLen[idx] <= 1 && item.IndexOfAny(new char[] { ' ', 'T', 'F', 'N', 'Y', '1', '0' }) >= 0)
                                    {
                                        types[idx] = 'l';
                                    }
                                }
                            }
                            else
                            {
                                types[idx] = 'C';

                                maxLen[idx] = Math.Max(maxLen[idx], lenItem);
                            }
                        }

                        idx++;
                    }
                }

                for (var i = 0; i < maxId; i++)
                {
                    //  Fields that have no values/size - use defaults

                    if (types[i] == 0)
                    {
                        types[i] = 'C';
                    }

                    // Upper-casing turns the tentative guesses into final types, so 'n', 'd' and
                    // 'l' become 'N', 'D' and 'L'.
                    types[i] = Char.ToUpper(types[i]);

                    // Date columns never get a length during sampling, so they also receive width
                    // 10 here.
                    if (maxLen[i] == 0)
                    {
                        maxLen[i] = 10;
                    }

                    if (types[i] == 'N' && decimals[i] > 0)
                    {
                        // For example, width 5 with 2 decimals becomes 8; the result is capped at
                        // 20.
                        maxLen[i] = Math.Min(20, maxLen[i] + 1 + decimals[i]);
                    }
                }

                //  Check options
                if (Shared.SharedState.Options.columnTypes != null)
                {
                    for (var i = 0; i < Math.Min(Shared.SharedState.Options.columnTypes.Count(), maxId); i++)
                    {
                        var typeParts = Shared.SharedState.Options.columnTypes[i].Split('(');

                        if (typeParts.Count() == 0 || typeParts[0].Length == 0)
                        {
                            continue;
                        }

                        // The type letter is taken as written, after the upper-casing pass.
                        types[i] = typeParts[0][0];

                        if (typeParts.Count() > 1)
                        {
                            var sizeParts = typeParts[1].Split('.');

                            int len = 0;
                            int dec = 0;

                            // For "N(10.2)" the pieces "10" and "2)" give width 10 and 2 decimals.
                            // A width that fails to parse or is 0 keeps the inferred width and
                            // decimals.
                            if (sizeParts.Count() > 0) int.TryParse(sizeParts[0].Replace(")", ""), out len);
                            if (sizeParts.Count() > 1) int.TryParse(sizeParts[1].Replace(")", ""), out dec);

                            if (len > 0)
                            {
                                maxLen[i] = len;
                                decimals[i] = dec;
                            }
                        }
                    }
                }

                // fieldTypes gives overrides by name, such as "PRICE=N(10.2)". They are applied after the
                // positional ones, so they win. Names that are not found are ignored.
                for (var i = 0; i < Shared.SharedState.Options.fieldTypes.Count(); i++)
                {
                    var parts = Shared.SharedState.Options.fieldTypes[i].Split('=');

                    if (parts.Count() > 1)
                    {
                        var j = 0;

                        for (; j < maxId; j++)
                        {
                            // Only the first column whose name matches exactly, case included,
                            // receives the override.
                            if (names[j] == parts[0])
                            {
                                break;
                            }
                        }

                        if (j >= maxId)
                            continue;

                        var typeParts = parts[1].Split('(');

                        types[j] = typeParts[0][0];

                        if (typeParts.Count() > 1)
                        {
                            var sizeParts = typeParts[1].Split('.');

                            var len = 0;
                            var dec = 0;

                            if (sizeParts.Count() > 0) int.TryParse(sizeParts[0].Replace(")", ""), out len);
                            if (sizeParts.Count() > 1) int.TryParse(sizeParts[1].Replace(")", ""), out dec);

                            if (len > 0)
                            {
                                maxLen[j] = len;
                                decimals[j] = dec;
                            }
                        }
                    }
                }
              
                {
                    var dbfWriter = new DbfApi.DbfTable();

                    // The output type is shifted down by one and 5 is then moved to 7, so
                    // outputType 6 gives 7, while 0 and 1 both give 0.
                    var driverIndex = Shared.SharedState.Options.outputType;

                    if (driverIndex > 0)
                        driverIndex--;

                    if (driverIndex == 5)
                        driverIndex = 7;                //  dBase Level 7

                    dbfWriter.BeginNewTableWith(driverIndex, Shared.SharedState.Options.blockSize, Shared.SharedState.Options.driverName);

                    for (var i = 0; i < maxId; i++)
                    {
                        // Columns seen only in data rows, beyond the names line, have no name and
                        // get a generated one, as do empty names.
                        if (names[i] == null || names[i].FirstOrDefault() == 0)
                            names[i] = String.Format("FLD_{0:0000}", i + 1);

                        // Decimals are passed only for numeric fields.
                        if (types[i] == 'N')
                        {
                            dbfWriter.AddFieldDef(names[i], types[i], maxLen[i], decimals[i]);
                        }
                        else
                        {
                            dbfWriter.AddFieldDef(names[i], types[i], maxLen[i]);
                        }
                    }

                    // The table is created empty; PrepareWriter opens it afterwards.
                    result = dbfWriter.CreateNewTable(OutputFile);
                    
                    dbfWriter = null;

                    return result;
                }
            }
        }

        /// <summary>
        /// An exception from CloseFile is turned into false, which RunDefaultConversion reports as
        /// CannotSave.
        /// </summary>
        private bool FinishWriter(BackgroundWorker worker)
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

        /// <summary>
        /// Splits on Separator and then glues pieces back together while a field opened by a quote is
        /// still unclosed. For example, with ',' the line "a,b",c gives the pieces "a / b" / c,
        /// which yield a,b and c. An unclosed quote at the end of the line keeps its leading quote.
        /// A doubled quote inside a quoted field stands for one quote and does not close the field.
        /// </summary>
        private List<string> SplitLine(string line)
        {
            var result = new List<string>();

            var lineItems = line.Split(new string[] { Separator }, StringSplitOptions.None);
                
            if (lineItems.Length < 1)
            {
                return result;
            }

            var item = "";

            foreach (var lineItem in lineItems)
            {
                // While a quoted field is pending, the separator that Split removed is put back
                // between the pieces.
                if (item.Length > 0)
                {
                    item += Separator;
                    item += lineItem;
                }
                else
                {
                    item = lineItem;
                }

                // Only a piece that starts with a quote is treated as quoted; a quote anywhere
                // else is kept as it is.
                if (item.Length > 0 && item.StartsWith("\""))
                {
                    // The field closes when it ends with a quote and holds an even number of
                    // quotes; for example "a""b" has four quotes, so it yields a"b.
                    if (item.Length > 1 && item.EndsWith("\"") && item.Count(c => c == '"') % 2 == 0)
                    {
                        item = item.Substring(1, item.Length - 2).Replace("\"\"", "\"");
                    }
                    else
                    {
                        continue;
                    }
                }

                // Empty pieces are added as empty strings, so later fields keep their positions.
                result.Add(item);

                item = "";
            }

            if (item.Length > 0)
            {
                result.Add(item);
            }

            return result;
        }

        public override bool RunDefaultConversion(BackgroundWorker worker)
        {
            var fi = new FileInfo(SourceFile);
            var fileLength = fi.Length;

            // Progress is reported as a percentage, hence the maximum of 100.
            ProgressTotal = 100;

            worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.SetMaximum, ProgressTotal, "", ""));

            // PrepareWriter also creates the table when needed, which reads from the source.
            if (!PrepareWriter(worker))
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotCreate, 0, OutputFile, ""));
                return false;
            }

            // Values are written with OutputEncoding, which is set apart from the encoding used to
            // read.
            System.Text.Encoding encode = Shared.SharedState.Options.GetEncoding(Shared.SharedState.Options.OutputEncoding);

            writer.UseEncoding(encode);

            long progress = 0;

            String line;
            var nRecord = 0;
            var pc = 0;
            var pcPrev = -1;

            try
            {
                // Rewinds because CreateTargetFile has already consumed the head of the file. The
                // same skips are then replayed, but the names line is skipped only when firstLine is set.
                reader.BaseStream.Seek(0, SeekOrigin.Begin);
                // The reader buffers ahead, so its buffer must be discarded after the seek;
                // otherwise stale text from before the rewind would be read.
                reader.DiscardBufferedData();

                for (var i = 0; i < Shared.SharedState.Options.startRow; i++)
                {
                    reader.ReadLine();
                }

                if (Shared.SharedState.Options.firstLine)
                {
                    reader.ReadLine();
                }

                // The types line is skipped as well when types is set, matching the line
                // CreateTargetFile read past.
                if (Shared.SharedState.Options.types)
                {
                    reader.ReadLine();
                }

                while ((line = reader.ReadLine()) != null)
                {
                    if (nRecord > InvalidIndex) break;

                    nRecord++;
 
                    // Cancellation is checked once per line, after the line has been counted.
                    if (IsCancelled)
                        break;

                    // Progress counts the characters of each line, without line breaks, against
                    // the file's byte length. For example, 5,000 characters into a 20,000-byte
                    // file gives 25, and a report is sent only when the whole percentage changes.
                    progress += line.Length;

                    pc = (int)(100.0 * progress / fileLength);

                    if (pcPrev != pc)
                    {
                        worker.ReportProgress(pc, new Progress.ProgressReport(Progress.ProgressKind.Step, pc, "", ""));

                        pcPrev = pc;
                    }
                
                    var lineItems = SplitLine(line);

                    // Items are stored by position, item n into field n, after the record buffer
                    // is cleared.
                    writer.ClearCurrentRecord();

                    var fieldNo = 0;

                    foreach (var item in lineItems)
                    {
                        if (item != null)
                        {
                            var numberValue = 0.0;

                            // The number is parsed for every item, whatever the field type, and
                            // passed along with the formatted text.
                            TryParseNumber(item, out numberValue);

                            writer.SetTextAndNumber(fieldNo, this.formatValue(item, writer.GetFieldType(fieldNo)), numberValue);
                        }

                        fieldNo++;
                    }

                    writer.AddRecord(false);

                    RecordCount++;
                }
            }
            catch (Exception)
            {
                // Setting IsCancelled makes sure no completion message is sent after the read error.
                IsCancelled = true;

                // nRecord counts the lines taken so far, so an error while handling a line reports
                // that line's number.
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.RecordError, 0, nRecord.ToString(), ""));
            }

            // The table is closed even after an error or a cancel.
            if (!FinishWriter(worker))
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotSave, 0, OutputFile, ""));
                return false;
            }

            if (IsCancelled == false)
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Done, 0, OutputFile, ""));

            return true;
        }

        /// <summary>
        /// Converts a date string to yyyymmdd using fixed character positions chosen by dateType.
        /// Returns null when the string is too short or its parts fail the range check.
        /// </summary>
        private string serverDateFormat(string strVal)
        {
            if (strVal == null)
                return null;

            string result = null;

            string sDay, sMonth, sYear;

            switch (Shared.SharedState.Options.dateType)
            {
                // Any date type outside 0 to 8, such as 9, reads yyyymmdd with no separators.
                default:

                    if (strVal.Length < 8)
                    {
                        return null;
                    }

                    //  asis
                    sDay = strVal.Substring(6, 2);
                    sMonth = strVal.Substring(4, 2);
                    sYear = strVal.Substring(0, 4);

                    break;

                // Types 0, 3 and 6 read day, month and year at positions 0, 3 and 6; the
                // characters between them are not checked.
                case 0:
                case 3:
                case 6:

                    if (strVal.Length < 10)
                    {
                        return null;
                    }

                    sDay = strVal.Substring(0, 2);
                    sMonth = strVal.Substring(3, 2);
                    sYear = strVal.Substring(6, 4);

                    break;

                case 1:
                case 4:
                case 7:
                    if (strVal.Length < 10)
                    {
                        return null;
                    }

                    sMonth = strVal.Substring(0, 2);
                    sDay = strVal.Substring(3, 2);
                    sYear = strVal.Substring(6, 4);
                    
                    break;

                case 2:
                case 5:
                case 8:
                    if (strVal.Length < 10)
                    {
                        return null;
                    }

                    sDay = strVal.Substring(8, 2);
                    sMonth = strVal.Substring(5, 2);
                    sYear = strVal.Substring(0, 4);

                    break;
            }

            var lDay = 0;
            int.TryParse(sDay, out lDay);

            var lMonth = 0;
            int.TryParse(sMonth, out lMonth);

            var lYear = 0;
            int.TryParse(sYear, out lYear);

            // Parts that fail to parse stay 0 and fail this check, and the day is only checked
            // against 1 to 31, not per month. For example, with date type 0, "31.12.2020" gives
            // "20201231".
            if ((lMonth >= 1 && lMonth <= 12) && (lDay >= 1 && lDay <= 31) && (lYear <= 9999))
            {
                result = String.Format("{0:0000}{1:00}{2:00}", lYear, lMonth, lDay);
            }

            return result;
        }

        private string formatValue(string inStr, Char type)
        {
            // Each value passes through the shared options' ConvertText and then CleanText.
            inStr = Shared.SharedState.Options.ConvertText(inStr);
            inStr = Shared.SharedState.Options.CleanText(inStr);

            return inStr;
        }

        public CsvToDbfConverter()
        {
            // Runs the shared startup initialization on construction.
            Startup.Initializer.EnsureInitialized();
        }
    }
}
