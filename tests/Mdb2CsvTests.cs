/*
 * Writes a two-table DataSet as an XML file with its schema under a .mdb name and checks the CSV
 * files that the mdb2csv converter writes from it, whether through the built program, through
 * mdb2csvAPI or by calling the converter directly through Run. The constructor resets the static
 * options to comma fields, LF records and quoted text before each test, since that shared state is
 * all the converter reads. The class also holds helpers used by the other test classes. Wait pumps
 * the Windows Forms message loop until an API run signals completion, RunProgram starts a built
 * program under mono with its settings folder redirected, and RunPython runs a Python snippet.
 */
extern alias mdb2csv;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
using Api = mdb2csv::Converters.mdb2csvAPI;
using State = mdb2csv::Shared.SharedState;
using Action = mdb2csv::FileActions.ExistingFileAction;

namespace Tests
{
    /// <summary>
    /// mdb2csv: a database of the Access stand-in with two tables, converted by the program and
    /// through mdb2csvAPI, and the rules the conversion rests on.
    /// </summary>
    [Collection("programs")]
    public class Mdb2CsvTests : IDisposable
    {
        readonly string dir;
        readonly string db;

        public Mdb2CsvTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "mdb2csv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            db = Path.Combine(dir, "shop.mdb");
            DataSet ds = new DataSet("shop");
            DataTable people = ds.Tables.Add("People");
            people.Columns.Add("Name", typeof(string)).MaxLength = 20;
            people.Columns.Add("Age", typeof(int));
            people.Columns.Add("Score", typeof(double));
            people.Columns.Add("Born", typeof(DateTime));
            people.Columns.Add("Active", typeof(bool));
            // Ann's name holds double quotes and Bob's a backslash, and Bob's date has a time of
            // day, so both escapes and the date-with-time format get exercised.
            people.Rows.Add("Ann \"A\"", 31, 2.5, new DateTime(1990, 3, 7), true);
            people.Rows.Add("Bob\\B", 42, 10.25, new DateTime(1981, 12, 24, 13, 5, 9), false);
            people.Rows.Add("Cy", 5, 0.5, new DateTime(2020, 1, 2), true);
            DataTable items = ds.Tables.Add("Items");
            items.Columns.Add("Code", typeof(string)).MaxLength = 10;
            items.Columns.Add("Price", typeof(double));
            items.Rows.Add("X1", 3.75);
            // WriteSchema stores each column's type and MaxLength along with the rows.
            ds.WriteXml(db, XmlWriteMode.WriteSchema);
            State.Options.LoadDefaults();
            State.Options.FieldDelimiter = ",";
            State.Options.RecordDelimiter = "LF";
            State.Options.TextInQuotes = true;
            State.Options.AllInQuotes = false;
            State.Options.BackslashEscape = "";
            // Doubling is the quote escape, so Ann "A" comes out as "Ann ""A""".
            State.Options.QuoteEscape = "\"\"";
            // Format 0 gives 07.03.1990 and logical 0 gives T and F, as the all-in-quotes test
            // expects.
            State.Options.dateType = 0;
            State.Options.logical = 0;
            State.Options.onDupFile = Action.overwriteType;
            // No log file unless a test sets one, as MissingInputIsLoggedAsCannotOpen does.
            State.Options.loggerFile = null;
            State.Converter.InvalidIndex = uint.MaxValue;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Runs the converter as the window and commonAPI do, on this thread, and returns the kinds
        /// it reported.
        /// </summary>
        List<string> Run(string source, string output)
        {
            List<string> reports = new List<string>();
            BackgroundWorker w = new BackgroundWorker() { WorkerReportsProgress = true };
            // Reports are kept as "Kind FileName", e.g. "Skipped" followed by the output path.
            w.ProgressChanged += (s, e) => { var p = (mdb2csv::Progress.ProgressReport)e.UserState; reports.Add(p.Kind + " " + p.FileName); };
            State.Options.SetOutput(output);
            State.Options.ApplyCommandLine(new string[0]);
            State.Converter.PrepareRun();
            State.Converter.SourceFile = source;
            // A source that fails to open is not asserted here; the reports gathered so far are
            // still returned.
            if (State.Converter.TryOpenSource(w))
            {
                State.Converter.RunConversion(w);
                State.Converter.CloseSource();
            }
            return reports;
        }

        /// <summary>
        /// The API reports through the message loop of the thread that started it, as a window's
        /// would.
        /// </summary>
        internal static bool Wait(ManualResetEvent done)
        {
            // Up to 600 waits of 100 ms, about a minute, each followed by DoEvents so callbacks
            // posted to this thread's message loop can run. The final WaitOne(0) is false on
            // timeout.
            for (int j = 0; j < 600 && !done.WaitOne(100); j++) { System.Windows.Forms.Application.DoEvents(); }
            return done.WaitOne(0);
        }

        string Read(string name)
        {
            return File.ReadAllText(Path.Combine(dir, "out", name));
        }

        string RunProgram(string args)
        {
            return RunProgram("mdb2csv", dir, args);
        }

        /// <summary>
        /// Starts a built program on the command line with its settings in dir, and returns its
        /// log once it has ended by itself (it must not wait at a box).
        /// </summary>
        internal static string RunProgram(string program, string dir, string args)
        {
            // The arguments go through as one string, so callers put quotes around paths that may
            // hold spaces.
            ProcessStartInfo psi = new ProcessStartInfo("mono", program + ".exe " + args);
            // The program's folder is a sibling of the test assembly's folder: <test
            // folder>/../<program>.
            psi.WorkingDirectory = Path.Combine(Path.GetDirectoryName(typeof(Mdb2CsvTests).Assembly.Location), "..", program);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            // XDG_CONFIG_HOME points at the test folder, so the program's settings are read and
            // written there rather than in the user's configuration.
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = dir;
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            using (Process p = Process.Start(psi))
            {
                // After 60 seconds the process is killed before the assert fails, so no program is
                // left running.
                bool ended = p.WaitForExit(60000);
                if (!ended) { p.Kill(); }
                Assert.True(ended);
                // Standard output and standard error are joined, so a message is found whichever
                // stream carried it.
                return p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            }
        }

        /// <summary>
        /// Runs a Python script (Debian's, with python3-dbfread) and returns its output lines.
        /// </summary>
        internal static string[] RunPython(string script, string args)
        {
            // The script is wrapped in double quotes with its own double quotes backslash-escaped;
            // args follow unquoted.
            ProcessStartInfo py = new ProcessStartInfo("/usr/bin/python3", "-c \"" + script.Replace("\"", "\\\"") + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = System.Text.Encoding.UTF8 };
            // Makes Python write UTF-8, matching the StandardOutputEncoding used to read it.
            py.EnvironmentVariables["PYTHONIOENCODING"] = "utf-8";
            using (Process p = Process.Start(py))
            {
                string[] read = p.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                p.WaitForExit();
                return read;
            }
        }

        [Fact]
        public void ProgramConvertsEveryTableFromTheCommandLine()
        {
            // Semicolon fields, dates as yyyy-MM-dd, logicals as True/False, and only text quoted.
            Assert.Contains("Finished!", RunProgram("\"" + db + "\" \"" + dir + "/out/\" -fields=; -records=LF -date=5 -logical=2 -allinquotes=0"));
            // Only Bob's date carries a time, since the others are at midnight.
            Assert.Equal("Name;Age;Score;Born;Active\n\"Ann \"\"A\"\"\";31;2.5;1990-03-07;True\n\"Bob\\B\";42;10.25;1981-12-24 13:05:09;False\n\"Cy\";5;0.5;2020-01-02;True\n", Read("People.csv"));
            Assert.Equal("Code;Price\n\"X1\";3.75\n", Read("Items.csv"));
        }

        [Fact]
        public void ApiConvertsAndCallsItsCallbacks()
        {
            Api api = new Api();
            List<string> outputs = null;
            int last = -1;
            ManualResetEvent done = new ManualResetEvent(false);
            api.conversionProgress = percent => last = percent;
            api.conversionComplete = files => { outputs = new List<string>(files); done.Set(); };
            // PIPE names the '|' delimiter and -quotes=0 leaves text unquoted, giving X1 without
            // quotes.
            Assert.Equal(1, api.StartConversion(new[] { db, dir + "/out/", "-fields=PIPE", "-quotes=0" }));
            Assert.True(Wait(done));
            // Outputs come in table order, and the last progress value is 100.
            Assert.Equal(new[] { dir + "/out/People.csv", dir + "/out/Items.csv" }, outputs);
            Assert.Equal(100, last);
            Assert.Equal("Code|Price\nX1|3.75\n", Read("Items.csv"));
            done.Reset();
            // The same API object, started again after a completed run, reaches completion again.
            Assert.Equal(1, api.StartConversion(new[] { db, dir + "/out/" }));
            Assert.True(Wait(done));
        }

        [Fact]
        public void ApiRefusesARunWithoutOutputOrWithAnAskAction()
        {
            int code = 0;
            Api api = new Api() { conversionDidFail = c => code = c };
            // With askType for an existing output the call returns 0 and the failure callback
            // receives 10.
            State.Options.onDupFile = Action.askType;
            Assert.Equal(0, api.StartConversion(new[] { db, dir + "/out/" }));
            Assert.Equal(10, code);
        }

        [Fact]
        public void TabAndCrDelimitRecords()
        {
            State.Options.FieldDelimiter = "TAB";
            State.Options.RecordDelimiter = "CR";
            Run(db, dir + "/out/");
            // The names TAB and CR become the tab and carriage-return characters.
            Assert.Equal("Code\tPrice\r\"X1\"\t3.75\r", Read("Items.csv"));
        }

        [Fact]
        public void AllInQuotesQuotesEveryValueAfterBothEscapes()
        {
            State.Options.AllInQuotes = true;
            // Two backslashes replace each backslash, and backslash-quote replaces each double
            // quote; with AllInQuotes the header and the numbers are quoted too.
            State.Options.BackslashEscape = "\\\\";
            State.Options.QuoteEscape = "\\\"";
            Run(db, dir + "/out/");
            string[] lines = Read("People.csv").Split('\n');
            Assert.Equal("\"Name\",\"Age\",\"Score\",\"Born\",\"Active\"", lines[0]);
            Assert.Equal("\"Ann \\\"A\\\"\",\"31\",\"2.5\",\"07.03.1990\",\"T\"", lines[1]);
            Assert.Equal("\"Bob\\\\B\",\"42\",\"10.25\",\"24.12.1981 13:05:09\",\"F\"", lines[2]);
        }

        [Theory]
        [InlineData(1, 0, "03.07.1990", "F")]
        [InlineData(8, 1, "1990/03/07", "0")]
        [InlineData(9, 3, "19900307", "No")]
        public void DateAndLogicalFormats(int dateType, int logical, string date, string no)
        {
            State.Options.dateType = dateType;
            State.Options.logical = logical;
            // Without a time of day the date stands alone, and otherwise " HH:mm:ss" follows:
            // format 1 gives 03.07.1990, 8 gives 1990/03/07 and 9 gives 19900307.
            Assert.Equal(date, State.Converter.FormatDateTime(1990, 3, 7, 0, 0, 0));
            Assert.Equal(date + " 13:05:09", State.Converter.FormatDateTime(1990, 3, 7, 13, 5, 9));
            Assert.Equal(no, State.Options.FormatLogical(false));
        }

        [Fact]
        public void ExistingOutputIsOverwrittenAppendedSkippedOrNamedAnew()
        {
            Run(db, dir + "/out/");
            string first = Read("Items.csv");
            // The default overwriteType replaces the file, so it is unchanged.
            Run(db, dir + "/out/");
            Assert.Equal(first, Read("Items.csv"));
            State.Options.onDupFile = Action.useType;
            Run(db, dir + "/out/");
            // useType appends the whole output, header included, to the existing file.
            Assert.Equal(first + first, Read("Items.csv"));
            State.Options.onDupFile = Action.skipType;
            // skipType leaves the file alone and reports it as skipped.
            Assert.Contains("Skipped " + dir + "/out/Items.csv", Run(db, dir + "/out/"));
            Assert.Equal(first + first, Read("Items.csv"));
            State.Options.onDupFile = Action.uniqueType;
            Run(db, dir + "/out/");
            // uniqueType writes to Items.1.csv, next to the existing Items.csv.
            Assert.Equal(first, Read("Items.1.csv"));
        }

        [Fact]
        public void NumbersKeepTheirPointUnderACommaCulture()
        {
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE writes decimals with a comma, so "3.75" shows that the converter formats
            // numbers independently of the current culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try { Run(db, dir + "/out/"); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Equal("Code,Price\n\"X1\",3.75\n", Read("Items.csv"));
        }

        [Fact]
        public void RecordLimitStopsTheRows()
        {
            State.Converter.InvalidIndex = 2;
            Run(db, dir + "/out/");
            // A limit of 2 stops after two of the three records: header plus two rows gives 3
            // lines.
            Assert.Equal(3, Read("People.csv").Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [Fact]
        public void MissingInputIsLoggedAsCannotOpen()
        {
            State.Options.loggerFile = Path.Combine(dir, "log.txt");
            int code = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            Api api = new Api() { conversionDidFail = c => code = c, conversionComplete = files => done.Set() };
            // The return value isn't checked; the completion callback still fires after the
            // failure.
            api.StartConversion(new[] { dir + "/none.mdb", dir + "/out/" });
            Assert.True(Wait(done));
            Assert.Equal(30, code);
            Assert.Contains("Cannot open: " + dir + "/none.mdb", File.ReadAllText(State.Options.loggerFile));
        }

        [Fact]
        public void ProgramWithAMissingInputEndsByItselfAndLogsIt()
        {
            Assert.Contains("Cannot open: " + dir + "/none.mdb", RunProgram("\"" + dir + "/none.mdb\" \"" + dir + "/out/\""));
        }

        [Fact]
        public void WindowSettingsAreKeptForTheNextStart()
        {
            // Set in this process, so SaveSettings and LoadSettings use dir/config for their
            // settings file.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "config"));
            State.Options.dateType = 5;
            State.Options.FieldDelimiter = "TAB";
            State.Options.onDupFile = Action.skipType;
            State.Options.SaveSettings();
            State.Options.dateType = 0;
            State.Options.FieldDelimiter = ",";
            State.Options.onDupFile = Action.overwriteType;
            // Loading brings back the saved values over the ones changed after saving.
            State.Options.LoadSettings();
            Assert.Equal(5, State.Options.dateType);
            Assert.Equal("TAB", State.Options.FieldDelimiter);
            Assert.Equal(Action.skipType, State.Options.onDupFile);
        }
    }
}
