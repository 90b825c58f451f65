/*
 * Checks that the same kind of XML-schema database turns into Excel workbooks, either one workbook
 * holding a sheet per table or one workbook per table, in .xls or .xlsx form. The workbook classes
 * then read the results back. Conversion is driven by the command-line program, by commonAPI and
 * by the shared converter in Run. Run also answers the converter's question about an existing
 * sheet: it stores the chosen action in PendingFileAction, then signals UserResponse. The tests
 * cover captions, typed cells and booleans, and the two kinds of existing target: onDupFile for a
 * workbook file and optsDoRecreateAccessTable for a sheet.
 */
extern alias mdb2xls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using mdb2xls::Spreadsheet;
using Api = mdb2xls::Converters.commonAPI;
using State = mdb2xls::Shared.SharedState;
using Action = mdb2xls::FileActions.ExistingFileAction;

namespace Tests
{
    /// <summary>
    /// mdb2xls: a database of the Access stand-in with two tables, converted by the program and
    /// through commonAPI into workbooks read back through the spreadsheet replacement.
    /// </summary>
    [Collection("programs")]
    public class Mdb2XlsTests : IDisposable
    {
        readonly string dir;
        readonly string db;

        public Mdb2XlsTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "mdb2xls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            db = Path.Combine(dir, "shop.mdb");
            DataSet ds = new DataSet("shop");
            DataTable people = ds.Tables.Add("People");
            people.Columns.Add("Name", typeof(string)).MaxLength = 20;
            people.Columns.Add("Note", typeof(string));
            people.Columns.Add("Age", typeof(int));
            people.Columns.Add("Score", typeof(double));
            people.Columns.Add("BirthdayDate", typeof(DateTime));
            people.Columns.Add("Active", typeof(bool));
            people.Rows.Add("Ann", "line 1\r\nline 2", 31, 2.5, new DateTime(1990, 3, 7), true);
            people.Rows.Add("Bob", "x", 42, 10.25, new DateTime(1981, 12, 24, 13, 5, 9), false);
            DataTable items = ds.Tables.Add("Items");
            items.Columns.Add("Code", typeof(string)).MaxLength = 10;
            items.Columns.Add("Price", typeof(double));
            items.Rows.Add("X1", 3.75);
            ds.WriteXml(db, XmlWriteMode.WriteSchema);
            State.Options.LoadDefaults();
            State.Options.outputType = 0;
            State.Options.logical = 0;
            State.Options.allCharacter = false;
            // By default a run writes into an existing workbook and replaces sheets already in it,
            // so a test's second run starts from fresh sheets unless the test changes these
            // settings.
            State.Options.onDupFile = Action.useType;
            State.Options.optsDoRecreateAccessTable = Action.overwriteType;
            State.Converter.InvalidIndex = uint.MaxValue;
            // The ask theory leaves IsCancelled true when its answer cancels, so the flag is
            // cleared before each test.
            State.Converter.IsCancelled = false;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Converts as the window and commonAPI do, on this thread; a question about an existing
        /// sheet gets the given answer. Returns the kinds reported.
        /// </summary>
        List<string> Run(string output, Action answer = Action.askType)
        {
            List<string> reports = new List<string>();
            BackgroundWorker w = new BackgroundWorker() { WorkerReportsProgress = true };
            // ProgressReport in UserState gives the kind of report and a file or table name,
            // recorded as text such as "Skipped <path>" or "TableSkipped People".
            w.ProgressChanged += (s, e) =>
            {
                var p = (mdb2xls::Progress.ProgressReport)e.UserState;
                reports.Add(p.Kind + " " + p.FileName);
                // The answer is stored before UserResponse is set, so the action is already in
                // place when the converter resumes.
                if (p.Kind == mdb2xls::Progress.ProgressKind.AskExistingTable) { State.Converter.PendingFileAction = answer; State.Converter.UserResponse.Set(); }
            };
            State.Options.SetOutput(output);
            State.Options.ApplyCommandLine(new string[0]);
            State.Converter.PrepareRun();
            State.Converter.SourceFile = db;
            Assert.True(State.Converter.TryOpenSource(w));
            State.Converter.RunConversion(w);
            State.Converter.CloseSource();
            return reports;
        }

        static Workbook Open(string path)
        {
            // Any path not ending in ".xls" is opened as an .xlsx workbook.
            Workbook b = path.EndsWith(".xls") ? (Workbook)new XlsWorkbook() : new XlsxWorkbook();
            b.Load(path);
            return b;
        }

        /// <summary>
        /// A cell as text marked with its type: 'text, #number, ?boolean, D date cell.
        /// </summary>
        static string Cell(Workbook b, Sheet s, int r, int c)
        {
            // DecodeDateTime fills year, month, day, hour, minute and second into the first six
            // slots, plus a seventh that is not printed.
            int[] t = new int[7];
            switch (s.GetCellType(r, c))
            {
                case CellType.type_string: return "'" + s.GetString(r, c);
                case CellType.type_boolean: return "?" + s.GetBoolean(r, c);
                case CellType.type_number:
                    // Plain numbers are printed in the invariant culture so 2.5 stays "2.5". A
                    // date-formatted number is decoded, so Bob's birthday prints as "D1981-12-24
                    // 13:05:09".
                    if (!s.IsDateCell(r, c)) { return "#" + s.GetNumber(r, c).ToString(CultureInfo.InvariantCulture); }
                    b.DecodeDateTime(s.GetNumber(r, c), ref t[0], ref t[1], ref t[2], ref t[3], ref t[4], ref t[5], ref t[6]);
                    return string.Format("D{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}", t[0], t[1], t[2], t[3], t[4], t[5]);
                default: return "";
            }
        }

        static string Row(Workbook b, Sheet s, int r)
        {
            return string.Join("|", Enumerable.Range(0, s.ColumnCount()).Select(c => Cell(b, s, r, c)));
        }

        /// <summary>
        /// Each sheet's name and the first cell of each of its rows.
        /// </summary>
        static string Sheets(string path)
        {
            Workbook b = Open(path);
            // Each sheet becomes its name followed by the first cell of every row, for example
            // "People 'Name 'Ann 'Bob".
            return string.Join("|", Enumerable.Range(0, b.SheetCount()).Select(b.GetSheet)
                .Select(s => s.GetName() + string.Concat(Enumerable.Range(0, s.RowCount()).Select(r => " " + Cell(b, s, r, 0)))));
        }

        [Fact]
        public void ApiWritesEachTableAsASheetOfOneWorkbook()
        {
            string[] outputs = null;
            ManualResetEvent done = new ManualResetEvent(false);
            Api api = new Api() { conversionComplete = files => { outputs = files; done.Set(); } };
            // An output path with a file name makes a single workbook, so both tables arrive as
            // sheets of shop.xls and outputs holds one path. Price is checked as a number cell,
            // 3.75.
            Assert.Equal(1, api.StartConversion(new[] { db, dir + "/out/shop.xls" }));
            Assert.True(Mdb2CsvTests.Wait(done));
            Assert.Equal(new[] { dir + "/out/shop.xls" }, outputs);
            Assert.Equal("People 'Name 'Ann 'Bob|Items 'Code 'X1", Sheets(dir + "/out/shop.xls"));
            Workbook b = Open(dir + "/out/shop.xls");
            Assert.Equal("'Code|'Price", Row(b, b.GetSheet(1), 0));
            Assert.Equal("'X1|#3.75", Row(b, b.GetSheet(1), 1));
        }

        [Fact]
        public void ProgramLogsAMissingInputAndWritesATypedWorkbookPerTableIntoAFolder()
        {
            // The missing first input is logged and the database is still converted. With a folder
            // as output, -type=1 writes Items.xlsx and People.xlsx, and -logical=2 writes Bob's
            // boolean as the text "False".
            string log = Mdb2CsvTests.RunProgram("mdb2xls", dir, "\"" + dir + "/none.mdb\" \"" + db + "\" \"" + dir + "/out/\" -type=1 -logical=2");
            Assert.Contains("Cannot open: " + dir + "/none.mdb", log);
            Assert.Contains("Finished!", log);
            Assert.Equal(new[] { "Items.xlsx", "People.xlsx" }, Directory.GetFiles(dir + "/out").Select(Path.GetFileName).OrderBy(f => f));
            Workbook b = Open(dir + "/out/People.xlsx");
            Assert.Equal("'Bob|'x|#42|#10.25|D1981-12-24 13:05:09|'False", Row(b, b.GetSheet(0), 2));
        }

        [Theory]
        [InlineData(0, 0, false, "book.xls", "'Ann|'line 1 line 2|#31|#2.5|D1990-03-07 00:00:00|?True", "'Bob|'x|#42|#10.25|D1981-12-24 13:05:09|?False")]
        [InlineData(1, 0, false, "book.xlsx", "'Ann|'line 1 line 2|#31|#2.5|D1990-03-07 00:00:00|?True", "'Bob|'x|#42|#10.25|D1981-12-24 13:05:09|?False")]
        [InlineData(1, 3, false, "book.xlsx", "'Ann|'line 1 line 2|#31|#2.5|D1990-03-07 00:00:00|'Yes", "'Bob|'x|#42|#10.25|D1981-12-24 13:05:09|'No")]
        [InlineData(0, 0, true, "book.xls", "'Ann|'line 1 line 2|'31|'2.5|'19900307|'T", "'Bob|'x|'42|'10.25|'19811224130509|'F")]
        public void CaptionsThenCellsByColumnTypeLogicalAndAllCharacter(int type, int logical, bool allCharacter, string file, string ann, string bob)
        {
            // Type 0 writes .xls and type 1 writes .xlsx, replacing the ".dat" extension given to
            // Run. Logical 0 keeps real boolean cells, while 3 writes Yes/No text. With
            // allCharacter every cell is text: Ann's midnight date becomes "19900307", and Bob's
            // date with a time becomes "19811224130509".
            State.Options.outputType = type;
            State.Options.logical = logical;
            State.Options.allCharacter = allCharacter;
            Run(dir + "/out/book.dat");
            Workbook b = Open(dir + "/out/" + file);
            Sheet s = b.GetSheet(0);
            // Captions are cut to 10 characters, so BirthdayDate heads its column as "BirthdayDa".
            Assert.Equal("'Name|'Note|'Age|'Score|'BirthdayDa|'Active", Row(b, s, 0));
            Assert.Equal(ann, Row(b, s, 1));
            Assert.Equal(bob, Row(b, s, 2));
        }

        [Fact]
        public void ARunPutsEveryTableIntoTheWorkbookItMadeOrNamedAnew()
        {
            // Under skipType, the second run into the existing shop.xls reports "Skipped" once per
            // table, two times in all, and leaves the file's bytes unchanged. uniqueType then
            // writes both tables into a new shop.1.xls.
            State.Options.onDupFile = Action.skipType;
            Run(dir + "/out/shop.xls");
            Assert.Equal("People 'Name 'Ann 'Bob|Items 'Code 'X1", Sheets(dir + "/out/shop.xls"));
            byte[] first = File.ReadAllBytes(dir + "/out/shop.xls");
            Assert.Equal(2, Run(dir + "/out/shop.xls").Count(r => r == "Skipped " + dir + "/out/shop.xls"));
            Assert.Equal(first, File.ReadAllBytes(dir + "/out/shop.xls"));
            State.Options.onDupFile = Action.uniqueType;
            Run(dir + "/out/shop.xls");
            Assert.Equal(new[] { "shop.1.xls", "shop.xls" }, Directory.GetFiles(dir + "/out").Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal("People 'Name 'Ann 'Bob|Items 'Code 'X1", Sheets(dir + "/out/shop.1.xls"));
        }

        [Theory]
        [InlineData(Action.overwriteType, Action.askType, "People 'Name 'Ann 'Bob|Items 'Code 'X1", false)]
        [InlineData(Action.useType, Action.askType, "People 'Name 'Ann 'Ann 'Bob|Items 'Code 'X1 'X1", false)]
        [InlineData(Action.skipType, Action.askType, "People 'Name 'Ann|Items 'Code 'X1", false)]
        [InlineData(Action.uniqueType, Action.askType, "People 'Name 'Ann|Items 'Code 'X1|People.1 'Name 'Ann 'Bob|Items.1 'Code 'X1", false)]
        [InlineData(Action.askType, Action.useType, "People 'Name 'Ann 'Ann 'Bob|Items 'Code 'X1 'X1", false)]
        [InlineData(Action.askType, Action.askType, "People 'Name 'Ann|Items 'Code 'X1", true)]
        public void ExistingSheetIsOverwrittenAppendedSkippedNamedAnewOrAsked(Action action, Action answer, string sheets, bool cancelled)
        {
            // InvalidIndex 1 makes the first run write only the first record of each table, so
            // People holds Ann alone. The value is restored before the second run, which meets
            // both existing sheets.
            State.Converter.InvalidIndex = 1;
            Run(dir + "/out/shop.xls");
            State.Converter.InvalidIndex = uint.MaxValue;
            State.Options.optsDoRecreateAccessTable = action;
            // overwrite rebuilds each sheet. use appends the full table after the first run's
            // rows, giving 'Ann 'Ann 'Bob. skip leaves the sheets as they were and reports
            // TableSkipped. unique adds People.1 and Items.1. ask raises AskExistingTable and
            // follows the given answer; answering ask again cancels the run and leaves the first
            // run's sheets in place.
            List<string> reports = Run(dir + "/out/shop.xls", answer);
            Assert.Equal(sheets, Sheets(dir + "/out/shop.xls"));
            Assert.Equal(action == Action.askType, reports.Contains("AskExistingTable " + db));
            Assert.Equal(action == Action.skipType, reports.Contains("TableSkipped People"));
            Assert.Equal(cancelled, State.Converter.IsCancelled);
        }
    }
}
