/*
 * Runs a conversion on a BackgroundWorker thread. PrepareRun resets the per-run fields,
 * TryOpenSource opens SourceFile, and RunConversion walks the source's items. For each item it
 * picks an output path through prepareOutputFile and hands the work to the virtual ConvertTable,
 * or to RunDefaultConversion when no items are listed. Progress leaves as ProgressReport objects
 * through worker.ReportProgress. When an output file exists and the option says to ask, the worker
 * blocks on UserResponse until another thread signals it. The Log methods echo events to a TextBox
 * and an optional log file, and the other helpers format dates, parse numbers and read per-field
 * INI mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Windows.Forms;
using System.Data;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using FileActions;
using Progress;
using Shared;

namespace Conversion
{
    /// <summary>
    /// The virtual members supply defaults that the shared run logic calls, so overriding
    /// ListSourceItems, OpenSource, ConvertTable or ResolveOutputPath changes what a run reads and
    /// where it writes.
    /// </summary>
    public class ConverterBase
    {
        public Dictionary<string, Array> TablesByFile;
        public string SourceFile;
        /// <summary>
        /// Names of the items to convert; null or empty means every item. Elements are cast to
        /// string while filtering and compared ignoring case.
        /// </summary>
        public Array SelectedTables;
        public string CurrentTable;
        /// <summary>
        /// Path named in the Skipped progress event when prepareOutputFile declines to write.
        /// </summary>
        public string SkippedOutputFile;
        public int ProgressTotal;
        public int RecordCount;
        public string OutputFile;
        /// <summary>
        /// File actually used for the current output path, after any unique renaming. It is null
        /// after a skip, which makes later tables aimed at the same path skip too.
        /// </summary>
        public string LastOutputFile;
        /// <summary>
        /// Output path as first resolved in this run, before any renaming; prepareOutputFile
        /// compares each new path against it.
        /// </summary>
        public string RunOutputFile;
        public bool IsPrepared;
        /// <summary>
        /// Signalled by the thread that answers the existing-file question. As an AutoResetEvent it
        /// releases one wait per Set and then resets itself.
        /// </summary>
        public AutoResetEvent UserResponse;
        /// <summary>
        /// Action for an existing output file. prepareOutputFile loads it from the options and,
        /// when asking, reads it again after the wait.
        /// </summary>
        public ExistingFileAction CurrentFileAction;
        public ExistingFileAction PendingFileAction;
        public System.DateTime StartTime;
        /// <summary>
        /// Field delimiter text chosen in PrepareRun.
        /// </summary>
        public string Separator;
        public string OpenPassword;
        public uint InvalidIndex;
        /// <summary>
        /// Set by prepareOutputFile when the action is still askType after the wait;
        /// RunDefaultConversion polls it between steps.
        /// </summary>
        public bool IsCancelled;
        /// <summary>
        /// Parallel to FieldNames and kept in step by AddFieldMapping: entry k here is the group
        /// number of the field named by entry k there.
        /// </summary>
        public List<int> FieldIndexes;
        public List<string> FieldNames;
        public string BaseUrl;
        /// <summary>
        /// Group separator of the culture that was current when this object was built.
        /// TryParseNumber strips it, so a later culture change does not alter it.
        /// </summary>
        private string sGroupSep;

        public ConverterBase()
            :base()
        {
            FieldIndexes = new List<int>();
            FieldNames = new List<string>();
            sGroupSep = Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator;
            TablesByFile = new Dictionary<string, Array>();
            // Starts unsignalled, so the first WaitOne in prepareOutputFile blocks until Set is
            // called.
            UserResponse = new AutoResetEvent(false);
            InvalidIndex = uint.MaxValue;
            LastOutputFile = null;
            OpenPassword = null;
            IsCancelled = false;
            BaseUrl = "http://www.obtelix.com/";
        }
        /// <summary>
        /// Call before every run. Clearing RunOutputFile lets an output file left by an earlier
        /// run be deleted once again.
        /// </summary>
        public void PrepareRun()
        {
            SourceFile = null;
            SelectedTables = null;
            CurrentTable = null;
            SkippedOutputFile = null;
            ProgressTotal = 0;
            RecordCount = 0;
            OutputFile = null;
            LastOutputFile = null;
            RunOutputFile = null;
            OpenPassword = null;
            IsCancelled = false;
            IsPrepared = true;
            // PIPE and TAB are keywords for "|" and a tab. Any other option text is used as the
            // separator itself, e.g. ";" stays ";".
            if (SharedState.Options.FieldDelimiter == "PIPE") { Separator = "|"; }
            else if (SharedState.Options.FieldDelimiter == "TAB") { Separator = "\t"; }
            else { Separator = SharedState.Options.FieldDelimiter; }
        }
        /// <summary>
        /// Each Open...Page method builds a link from BaseUrl and, except for the support page, the
        /// product code of SharedState.Converter rather than of this object. It passes the link to
        /// Process.Start.
        /// </summary>
        public void OpenOrderPage()
        {
            Process.Start(BaseUrl +  "order/" + SharedState.Converter.GetProductCode() + "/");
        }
        public void OpenProductPage()
        {
            Process.Start(BaseUrl + SharedState.Converter.GetProductCode() + "/");
        }
        public void OpenHelpPage()
        {
            Process.Start(BaseUrl +  "winhelp/winhelp.php?product=" + SharedState.Converter.GetProductCode());
        }
        public void OpenSupportPage()
        {
            Process.Start(BaseUrl + "support/");
        }
        public virtual string GetVersion() { return "3.0"; }
        public virtual string GetProductCode() { return "logo"; }
        public virtual string GetConverterName() { return "Converter"; }
        public virtual List<string> ListSourceItems(string fn, bool includeSystem) { return new List<string>(); }
        public bool TryOpenSource(BackgroundWorker worker)
        {
            // The && short-circuits, so OpenSource is never called for a missing file. Either
            // failure reports CannotOpen with progress value 2 and returns false.
            if (File.Exists(SourceFile) && OpenSource(worker)) { return true; }
            worker.ReportProgress(2, new ProgressReport(ProgressKind.CannotOpen, 0, SourceFile, ""));
            return false;
        }
        public bool RunConversion(BackgroundWorker worker)
        {
            // Passing true asks the source to include system items; the filter below then narrows
            // them to SelectedTables.
            List<string> ls = ListSourceItems(SourceFile, true);
            if (ls.Count() > 0)
            {
                foreach (string s in ls)
                {
                    // With no selection every listed item is converted. Otherwise an item runs
                    // only if some selected name matches it ignoring case, e.g. "orders" selects
                    // "Orders".
                    if ((SelectedTables != null) && (SelectedTables.Length > 0))
                    {
                        bool isSelected = false;
                        foreach (string selectedTable in SelectedTables)
                        {
                            if (selectedTable.ToLower() == s.ToLower()) { isSelected = true; break; }
                        }
                        if (!isSelected) { continue; }
                    }
                    CurrentTable = s;
                    // -1 means the run is cancelled, 0 means this item is skipped, and 1 means
                    // OutputFile is ready to write.
                    int outputState = prepareOutputFile(SourceFile, CurrentTable, worker);
                    if (outputState == -1)
                    {
                        // Cancelling closes the source before leaving; items not yet reached are
                        // not converted.
                        CloseSource();
                        return false;
                    }
                    else if (outputState == 0)
                    {
                        worker.ReportProgress(0, new ProgressReport(ProgressKind.Skipped, 0, SkippedOutputFile, ""));
                        continue;
                    }
                    worker.ReportProgress(0, new ProgressReport(ProgressKind.Start, 0, SourceFile, OutputFile));
                    // LogDone reads StartTime to print the elapsed time of this item.
                    StartTime = System.DateTime.Now;
                    // Completed is reported only when ConvertTable returns true.
                    if (ConvertTable(worker))
                    {
                        worker.ReportProgress(0, new ProgressReport(ProgressKind.Completed, 0, OutputFile, ""));
                    }
                }
            }
            else
            {
                // No items were listed, so the whole source becomes one output named after the
                // source file.
                int outputState = prepareOutputFile(SourceFile, null, worker);
                if (outputState == -1) { return false; }
                else if (outputState == 0) { worker.ReportProgress(0, new ProgressReport(ProgressKind.Completed, 0, OutputFile, "")); return true; }
                worker.ReportProgress(0, new ProgressReport(ProgressKind.Start, 0, SourceFile, OutputFile));
                StartTime = System.DateTime.Now;
                if (RunDefaultConversion(worker))
                {
                    worker.ReportProgress(0, new ProgressReport(ProgressKind.Completed, 0, OutputFile, ""));
                }
            }
            return true;
        }
        /// <summary>
        /// Inserts or raises a numeric counter before the extension until the name is unused.
        /// "a.csv" becomes "a.1.csv", and "a.1.csv" becomes "a.2.csv". A non-numeric inner part
        /// stays in the name, so "a.b.csv" becomes "a.b.1.csv".
        /// </summary>
        private string getUniqueName(string fileName)
        {
            // Each pass re-splits the name it just built, so the counter climbs by one per
            // existing file until a free name is found.
            while (true)
            {
                string ext = Path.GetExtension(fileName);
                string fn = Path.GetFileNameWithoutExtension(fileName);
                string counterText = Path.GetExtension(fn);
                if (ext.StartsWith("."))
                {
                    ext = ext.Substring(1);
                }
                if (counterText.StartsWith("."))
                {
                    counterText = counterText.Substring(1);
                }
                // A numeric inner extension is the old counter, so it is dropped from the base
                // name before the new counter is added; e.g. "a.1.csv" gives fn "a".
                if (int.TryParse(counterText, out _))
                {
                    fn = Path.GetFileNameWithoutExtension(fn);
                }
                int counter;
                // On parse failure counter stays 0, so the counter starts at 1.
                int.TryParse(counterText, out counter);
                counter++;
                counterText = counter.ToString();
                // The extension's leading dot was stripped above, so it is added back here after
                // the counter.
                fileName = Path.Combine(Path.GetDirectoryName(fileName), fn + "." + counterText + "." + ext);
                if (!File.Exists(fileName))
                {
                    break;
                }
            }
            return fileName;
        }
        /// <summary>
        /// Chooses OutputFile for one item and settles what to do if that file exists. It returns 1
        /// to write, 0 to skip (SkippedOutputFile set) and -1 to cancel the run (IsCancelled set).
        /// It may block the worker while the user is asked.
        /// </summary>
        private int prepareOutputFile(string sourcePath, string tableName, BackgroundWorker worker)
        {
            // outputFolder may name a directory or a file; when it is an existing directory, the
            // output name is joined to it.
            string o_folder = SharedState.Options.outputFolder;
            bool o_exists = false;
            if (Directory.Exists(o_folder)) { o_exists = true; }
            if ((tableName != null) && (tableName.Length > 0))
            {
                string outputName = tableName + "." + SharedState.Options.outputExt;
                if (SharedState.Options.outputUseFolder)
                {
                    // With outputUseFolder, a path that is not an existing directory is taken as a
                    // file path and its directory holds the output. E.g. "D:\out\x.csv" with table
                    // Orders and ext csv gives "D:\out\Orders.csv".
                    if (!o_exists) { o_folder = Path.GetDirectoryName(o_folder); }
                    o_folder = Path.Combine(o_folder, outputName);
                }
                else
                {
                    // Without outputUseFolder, a path that is not an existing directory is used as
                    // given, so every item of the source maps to that one file.
                    if (o_exists) { o_folder = Path.Combine(o_folder, outputName); }
                }
            }
            else
            {
                // E.g. source "data.dbf" with ext csv gives "data.csv".
                string outputName = Path.ChangeExtension(Path.GetFileName(sourcePath), SharedState.Options.outputExt);
                if (SharedState.Options.outputUseFolder)
                {
                    if (!o_exists) { o_folder = Path.GetDirectoryName(o_folder); }
                    o_folder = Path.Combine(o_folder, outputName);
                }
                else
                {
                    if (o_exists) { o_folder = Path.Combine(o_folder, outputName); }
                }
            }
            // The check below uses the path after ResolveOutputPath but before any unique
            // renaming.
            OutputFile = ResolveOutputPath(o_folder);
            if (OutputFile == RunOutputFile)
            {
                // The run's later tables for this path follow the action taken for its first: they
                // go into the file it chose, or are skipped with it.
                if (LastOutputFile == null) { SkippedOutputFile = OutputFile; return 0; }
                // E.g. if the first table was renamed to "out.1.csv", later tables that resolve to
                // "out.csv" write into "out.1.csv".
                OutputFile = LastOutputFile;
                return 1;
            }
            RunOutputFile = OutputFile;

            if (File.Exists(OutputFile))
            {
                // The existing-file rule is read again from the options for each new path.
                CurrentFileAction = SharedState.Options.onDupFile;
                if (CurrentFileAction == ExistingFileAction.askType)
                {
                    worker.ReportProgress(0, new ProgressReport(ProgressKind.AskExistingFile, 0, SourceFile, OutputFile));
                    // The worker blocks until UserResponse is signalled. The switch then acts on
                    // whatever CurrentFileAction holds at that moment.
                    UserResponse.WaitOne();
                }
                switch (CurrentFileAction)
                {
                    // useType keeps the existing file at the same path; nothing is deleted or
                    // renamed.
                    case ExistingFileAction.useType:
                        break;
                    case ExistingFileAction.skipType:
                        SkippedOutputFile = OutputFile;
                        // Clearing LastOutputFile makes later tables with this path skip as well.
                        LastOutputFile = null;
                        return 0;
                    case ExistingFileAction.uniqueType:
                        OutputFile = getUniqueName(OutputFile);
                        break;
                    case ExistingFileAction.askType:
                        // Still askType after the wait means no choice was made, so the whole run
                        // stops.
                        IsCancelled = true;
                        return -1;
                    default:
                        // Any other action overwrites. The file is deleted only once per path (see
                        // RunOutputFile above), so several tables written to the same fixed path
                        // do not wipe each other's output.
                        try
                        {
                            File.Delete(OutputFile);
                        }
                        catch (Exception)
                        {
                            // A failed delete is reported but does not stop the item; 1 is still
                            // returned.
                            worker.ReportProgress(0, new ProgressReport(ProgressKind.CannotRemove, 0, OutputFile, ""));
                        }
                        break;
                }
            }
            // Remembered so later tables with the same resolved path reuse this file.
            LastOutputFile = OutputFile;
            return 1;
        }
        /// <summary>
        /// The default keeps the path unchanged; an override can map it before the duplicate checks
        /// run.
        /// </summary>
        public virtual string ResolveOutputPath(string path) { return path; }
        public virtual bool OpenSource(BackgroundWorker worker) { MessageBox.Show("Error in openSourceFile"); return true; }
        public virtual bool CloseSource() { MessageBox.Show("Error in closeSourceFile"); return true; }
        public virtual bool RunDefaultConversion(BackgroundWorker worker)
        {
            // The default whole-file conversion only steps the progress from 1 to 100, sleeping 10
            // ms per step, and stops early when IsCancelled is set. It returns true either way,
            // and Done is reported only if the run was not cancelled.
            ProgressTotal = 100;
            worker.ReportProgress(0, new ProgressReport(ProgressKind.SetMaximum, 100, "", ""));
            for (int j = 1; j <= 100; j++)
            {
                worker.ReportProgress(j, new ProgressReport(ProgressKind.Step, j, "", ""));
                Thread.Sleep(10);
                if (IsCancelled) { break; }
            }
            if (!IsCancelled) { worker.ReportProgress(0, new ProgressReport(ProgressKind.Done, 100, OutputFile, "")); }
            return true;
        }
        public virtual bool ConvertTable(BackgroundWorker worker)
        {
            // The default per-item conversion writes nothing and only reports OutputReady for
            // OutputFile.
            worker.ReportProgress(0, new ProgressReport(ProgressKind.OutputReady, 100, OutputFile, ""));
            return true;
        }
        public void AppendLog(string s)
        {
            // Logging is off when loggerFile is null. Each call opens the file in append mode,
            // writes one line and closes it; any write error is ignored.
            if (SharedState.Options.loggerFile != null)
            {
                try
                {
                    using (StreamWriter sw = new StreamWriter(SharedState.Options.loggerFile, true))
                    {
                        sw.WriteLine(s);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// The Log methods touch the TextBox, so they must run on the thread that owns it, not on
        /// the worker. Each one also appends the same text to the log file.
        /// </summary>
        public void LogSkipped(TextBox tb, string s_file)
        {
            string ss = string.Format("Skipped: {0}", s_file);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            tb.AppendText(Environment.NewLine);
            AppendLog(ss);
        }
        public void LogCannotRemove(TextBox tb, string s_file)
        {
            string ss = string.Format("Cannot remove output file: {0}", s_file);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            AppendLog(ss);
        }
        public void LogCannotCreate(TextBox tb, string s_file)
        {
            string ss = string.Format("Cannot create output file: {0}", s_file);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            AppendLog(ss);
        }
        public void LogMessage(TextBox tb, string s_file)
        {
            string ss = string.Format("{0}", s_file);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            AppendLog(ss);
        }
        public void LogLoading(TextBox tb, string s_file)
        {
            string ss = string.Format("Loading the file: {0}", s_file);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            AppendLog(ss);
        }
        public void LogCannotOpen(TextBox tb, string s_file)
        {
            string ss = string.Format("Cannot open: {0}", s_file);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            AppendLog(ss);
        }
        public void LogCannotOpenOrCreate(TextBox tb, string s_file)
        {
            string ss = string.Format("Cannot open or create: {0}", s_file);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            AppendLog(ss);
        }
        public void LogCannotSave(TextBox tb, string s_file)
        {
            string ss = string.Format("Cannot save: {0}", s_file);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            AppendLog(ss);
        }
        public void LogStart(TextBox tb, string s_ifile, string s_ofile)
        {
            string ss = string.Format("Start converting: {0} -> {1}", s_ifile, s_ofile);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            AppendLog(ss);
        }
        public void LogTable(TextBox tb, string s_table)
        {
            string ss = string.Format("  Table: {0}", s_table);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            AppendLog(ss);
        }
        public void LogSpacer(TextBox tb)
        {
        }
        public void LogIndentedSkip(TextBox tb, string s_table)
        {
            string ss = string.Format("  Skipped: {0}", s_table);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            AppendLog(ss);
        }
        public void LogBlank(TextBox tb)
        {
        }
        public void LogGap(TextBox tb)
        {
        }
        public void LogDone(TextBox tb, string s_file)
        {
            FileInfo o_file = new FileInfo(s_file);
            // A missing output file counts as 0 bytes.
            long size = o_file.Exists ? o_file.Length : 0;
            string ss = string.Format("Done, {0} records, size of the output file: {1} bytes", RecordCount, size);
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            AppendLog(ss);
            tb.AppendText(Environment.NewLine);
            TimeSpan elapsed = System.DateTime.Now - StartTime;
            // Hours come from TotalHours, so runs longer than a day keep counting: 25 h 3 min 4 s
            // prints as 25:03:04.
            string rtime = string.Format("Time: {0:00}:{1:00}:{2:00}", (int)elapsed.TotalHours, elapsed.Minutes, elapsed.Seconds);
            tb.AppendText(rtime);
            tb.AppendText(Environment.NewLine);
            AppendLog(rtime);
        }
        public void LogCancelled(TextBox tb)
        {
            string ss = "Cancelled!";
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            tb.AppendText(Environment.NewLine);
            AppendLog(ss);
        }
        public void LogFinished(TextBox tb)
        {
            string ss = "Finished!";
            tb.AppendText(Environment.NewLine);
            tb.AppendText(ss);
            tb.AppendText(Environment.NewLine);
            AppendLog(ss);
        }
        public void AddListItem(ListView lv, string ss)
        {
            // FindItemWithText matches an item whose text begins with ss. So ss is added, as both
            // key and text, only if no item starts with it.
            ListViewItem lvi = lv.FindItemWithText(ss);
            if (lvi == null)
            {
                lv.Items.Add(ss, ss);
            }
        }
        public string FormatDateTime(int year, int month, int day, int hour, int minute, int second)
        {
            string s = "";
            string separator = "";
            int dateLength = 10;
            // dateType 0-2 use ".", 3-5 use "-" and 6-8 use "/". Any other value uses no separator
            // and an 8-character date part.
            switch (SharedState.Options.dateType)
            {
                case 0: case 1: case 2: separator = "."; break;
                case 3: case 4: case 5: separator = "-"; break;
                case 6: case 7: case 8: separator = "/"; break;
                default: dateLength = 8; break;
            }
            // dateType 0, 3 and 6 put day, month, year; 1, 4 and 7 put month, day, year; 2, 5, 8
            // and any other value put year, month, day. The time always follows as HH:mm:ss.
            switch (SharedState.Options.dateType)
            {
                case 0: case 3: case 6: s = string.Format("{0:00}{1}{2:00}{3}{4:0000} {5:00}:{6:00}:{7:00}", day, separator, month, separator, year, hour, minute, second); break;
                case 1: case 4: case 7: s = string.Format("{0:00}{1}{2:00}{3}{4:0000} {5:00}:{6:00}:{7:00}", month, separator, day, separator, year, hour, minute, second); break;
                case 8: default: s = string.Format("{0:0000}{1}{2:00}{3}{4:00} {5:00}:{6:00}:{7:00}", year, separator, month, separator, day, hour, minute, second); break;
            }
            // When the time is all zero only the date is kept: the first 10 characters with a
            // separator, or 8 (yyyyMMdd) without one.
            if (hour + minute + second == 0)
            {
                s = s.Substring(0, dateLength);
            }
            return s;
        }
        /// <summary>
        /// Looks up fieldname in an INI lookup file. The output-path file is preferred, with the
        /// source's file name as section; otherwise the input-path file is used, with the full
        /// source path as section. Returns 0 when there is no file or no section, -1 for an empty
        /// value, and otherwise 1 plus one per part read.
        /// </summary>
        public int ReadMapping(string fieldname, out string schemaType, out string precision)
        {
            schemaType = null;
            precision = null;
            int retv = 0;
            IniIO.IniFile lookup = null;
            if (File.Exists(SharedState.Options.outputPath)) { lookup = new IniIO.IniFile(SharedState.Options.outputPath, Path.GetFileName(SourceFile)); }
            else if (File.Exists(SharedState.Options.inputPath)) { lookup = new IniIO.IniFile(SharedState.Options.inputPath, SourceFile); }
            if (lookup == null) { return retv; }
            if (!lookup.HasSection()) { return retv; }
            string value = lookup.ReadValue(fieldname);
            if (value == "") { return -1; }
            // Split always yields at least one part, so a non-empty value returns 2 or 3. E.g.
            // "=;5" leaves schemaType null, sets precision to "5" and returns 3.
            Array parts = value.Split(new char[] { ';' });
            retv++;
            if (parts != null)
            {
                // "=" in first place means the type is left unset.
                if (parts.Length > 0) {string first = (string)parts.GetValue(0); if (first != "=") { schemaType = first; } retv++; }
                if (parts.Length > 1) {precision = (string)parts.GetValue(1); retv++;}
            }
            return retv;
        }
        /// <summary>
        /// A field mapped to empty (-1) is dropped: it returns null and records nothing. A field no
        /// lookup maps returns null too, but is recorded under its own name. FieldIndexes
        /// and FieldNames always grow together, one entry each.
        /// </summary>
        public string AddFieldMapping(int groupNo, string fieldname)
        {
            string name = fieldname;
            string schemaType = null;
            string precision = null;
            int mapping = ReadMapping(name,out schemaType,out precision);
            if (mapping == -1) { return null; }
            // A first mapping part replaces the field name, both in FieldNames and in the returned
            // value.
            if ((mapping > 0) && (schemaType != null) && (schemaType.Length > 0)) { name = schemaType; }
            FieldIndexes.Add(groupNo);
            FieldNames.Add(name);
            return (mapping > 0) ? name : null;
        }
        /// <summary>
        /// Removes the group separator, then tries the current culture, then en-US, then the
        /// invariant culture, all with NumberStyles.Any. With a current separator of "," the text
        /// "1,234.5" becomes "1234.5" before parsing. Null or blank text returns false with value
        /// 0.
        /// </summary>
        public bool TryParseNumber(string text, out double value)
        {
            bool retv = true;
            value = 0;
            if (text == null) { return false; }
            string s = text.Trim();
            if (s.Length == 0) { return false; }
            s = s.Replace(sGroupSep, "");
            if (!double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out value))
            {
                if (!double.TryParse(s, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out value))
                {
                    if (!double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                    {
                        retv = false;
                    }
                }
            }
            return retv;
        }
        /// <summary>
        /// Removes a section from the input-path lookup file only; a null section or a missing file
        /// does nothing.
        /// </summary>
        public void DeleteLookupSection(string section)
        {
            if (section == null) { return; }
            if (!File.Exists(SharedState.Options.inputPath)) { return; }
            IniIO.IniFile lookup = new IniIO.IniFile(SharedState.Options.inputPath, null);
            lookup.DeleteSection(section);
        }
        /// <summary>
        /// The default returns null, meaning no columns are known.
        /// </summary>
        public virtual List<DbfFields.FieldDescriptor> GetColumns(string i_filename, string tableFieldName) { return null; }
    }
}
