/*
 * Checks that a database saved as an XML DataSet with its schema, holding the tables People and
 * Items, turns into one DBF file per table. The conversion is driven three ways: through the
 * command-line program, through the API's asynchronous StartConversion, and through direct calls
 * on the shared converter in Run. The options and converter are static and shared, so the
 * constructor resets every setting a test may change. Each test instance also gets its own
 * temporary folder. Results are read back with DbfTable in Read, and once with Python's dbfread,
 * and compared as field descriptors and record texts.
 */
extern alias mdb2dbf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using Api = mdb2dbf::Converters.mdb2dbfAPI;
using State = mdb2dbf::Shared.SharedState;
using DbfTable = mdb2dbf::DbfApi.DbfTable;

namespace Tests
{
    /// <summary>
    /// mdb2dbf: a database of the Access stand-in with two tables, converted by the program and
    /// through mdb2dbfAPI, and the rules of the DBF field choice.
    /// </summary>
    [Collection("programs")]
    public class Mdb2DbfTests : IDisposable
    {
        readonly string dir;
        readonly string db;
        /// <summary>
        /// "memo-text;" has 10 characters, so 30 repeats give 300. That is past the 255-character
        /// limit of a C field, so Notes must become a memo field, or be cut to 255 when forced to
        /// text.
        /// </summary>
        readonly string memo = string.Concat(Enumerable.Repeat("memo-text;", 30));

        public Mdb2DbfTests()
        {
            // A GUID-named folder keeps parallel or repeated runs from seeing each other's files;
            // Dispose deletes it with everything inside.
            dir = Path.Combine(Path.GetTempPath(), "mdb2dbf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            db = Path.Combine(dir, "shop.mdb");
            DataSet ds = new DataSet("shop");
            DataTable people = ds.Tables.Add("People");
            // MaxLength 20 is what yields the field "Name C 20.0". Notes has no MaxLength and
            // becomes a memo field instead.
            people.Columns.Add("Name", typeof(string)).MaxLength = 20;
            people.Columns.Add("Notes", typeof(string));
            people.Columns.Add("Age", typeof(int));
            people.Columns.Add("Score", typeof(double));
            people.Columns.Add("Price", typeof(decimal));
            people.Columns.Add("Born", typeof(DateTime));
            people.Columns.Add("Active", typeof(bool));
            people.Rows.Add("Ann", memo, 31, 2.5, 3.25m, new DateTime(1990, 3, 7), true);
            people.Rows.Add("Bob", "short", 42, -0.75, 100.1m, new DateTime(1981, 12, 24), false);
            DataTable items = ds.Tables.Add("Items");
            items.Columns.Add("Code", typeof(string)).MaxLength = 10;
            items.Columns.Add("Qty", typeof(int));
            items.Rows.Add("X1", 7);
            // Writing with the schema keeps each column's type and MaxLength in the file, and the
            // field choices checked below depend on them.
            ds.WriteXml(db, XmlWriteMode.WriteSchema);
            // The options object outlives each test, so these assignments undo whatever an earlier
            // test set. With outputType 1 a file has table type 0, as the first InlineData of the
            // theory shows. Precision 0 keeps the default decimals, for example Score N 20.9, and
            // logical 0 writes T/F.
            State.Options.LoadDefaults();
            State.Options.outputType = 1;
            State.Options.precision = 0;
            State.Options.logical = 0;
            State.Options.allCharacter = false;
            State.Options.upperStringForId = false;
            State.Options.columnTypes = null;
            State.Options.fieldTypes = new string[0];
            // Overwrite lets a second run into the same folder replace the existing .dbf files
            // instead of stopping on them.
            State.Options.onDupFile = mdb2dbf::FileActions.ExistingFileAction.overwriteType;
            // uint.MaxValue is above every row index used here, so no table is cut short.
            // Mdb2XlsTests lowers this value to cut tables after their first record.
            State.Converter.InvalidIndex = uint.MaxValue;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Converts every table as the window and commonAPI do, on this thread.
        /// </summary>
        void Run(string source)
        {
            // The worker is never started; it is only handed to the converter for progress
            // reports. WorkerReportsProgress must be true, because BackgroundWorker.ReportProgress
            // throws otherwise.
            BackgroundWorker w = new BackgroundWorker() { WorkerReportsProgress = true };
            // The trailing slash makes the output a folder, so each table goes to "<table>.dbf"
            // inside it. An empty command line leaves the options set by the test untouched, and
            // PrepareRun must come before the source is set and opened.
            State.Options.SetOutput(dir + "/out/");
            State.Options.ApplyCommandLine(new string[0]);
            State.Converter.PrepareRun();
            State.Converter.SourceFile = source;
            // Asserting the open makes a source that cannot be read fail the test here, instead of
            // letting RunConversion run on nothing.
            Assert.True(State.Converter.TryOpenSource(w));
            State.Converter.RunConversion(w);
            State.Converter.CloseSource();
        }

        /// <summary>
        /// The table type, then each field as "NAME T length.decimals", then each record's texts
        /// joined by "|".
        /// </summary>
        static List<string> Read(string dbf)
        {
            DbfTable t = new DbfTable();
            Assert.True(t.OpenFile(dbf));
            // UTF-8 and the "asis" date format make texts and dates come back as stored, so Ann's
            // birth date reads 19900307.
            t.UseEncoding(Encoding.UTF8);
            t.ChangeDateFormat("asis");
            List<string> lines = new List<string>() { "type " + t.GetFileType() };
            // Each field line reads "NAME T length.decimals", for example "Score N 20.9".
            for (int i = 0; i < t.GetFieldCount(); i++) { lines.Add(t.GetFieldName(i) + " " + t.GetFieldType(i) + " " + t.GetFieldLength(i) + "." + t.GetFieldDecimal(i)); }
            for (int r = 0; r < t.RecordCount(); r++)
            {
                t.LoadRecord(r);
                lines.Add(string.Join("|", Enumerable.Range(0, t.GetFieldCount()).Select(i => t.GetText(i))));
            }
            t.CloseFile();
            return lines;
        }

        /// <summary>
        /// In the returned list, index 0 is the table type, 1 to 7 are the seven People fields, 8
        /// is Ann's record and 9 is Bob's.
        /// </summary>
        List<string> People()
        {
            Run(db);
            return Read(Path.Combine(dir, "out", "People.dbf"));
        }

        [Fact]
        public void ProgramConvertsEveryTableThatAnotherReaderReads()
        {
            // A missing input must be logged, not stop the run at a message box.
            string log = Mdb2CsvTests.RunProgram("mdb2dbf", dir, "\"" + db + "\" \"" + dir + "/none.mdb\" \"" + dir + "/out/\" -type=2 -uppercase=1 -precision=3");
            Assert.Contains("Cannot open: " + dir + "/none.mdb", log);
            Assert.Contains("Finished!", log);
            // For each file, the script prints the header version byte in hex and every field's
            // name, type, length and decimal count, then each record as JSON. Dates are printed as
            // strings. Items has no memo field and gets 0x3, while People gets 0xf5.
            string script = "import dbfread,json,sys\nfor n in sys.argv[1:]:\n t=dbfread.DBF(n)\n print(json.dumps([hex(t.header.dbversion)]+[[f.name,f.type,f.length,f.decimal_count] for f in t.fields]))\n for r in t: print(json.dumps(list(r.values()),default=str))";
            string[] read = Mdb2CsvTests.RunPython(script, dir + "/out/People.dbf " + dir + "/out/Items.dbf");
            Assert.Equal(new[] {
                "[\"0xf5\", [\"NAME\", \"C\", 20, 0], [\"NOTES\", \"M\", 10, 0], [\"AGE\", \"N\", 10, 0], [\"SCORE\", \"N\", 20, 2], [\"PRICE\", \"N\", 20, 2], [\"BORN\", \"D\", 8, 0], [\"ACTIVE\", \"L\", 1, 0]]",
                "[\"Ann\", \"" + memo + "\", 31, 2.5, 3.25, \"1990-03-07\", true]",
                "[\"Bob\", \"short\", 42, -0.75, 100.1, \"1981-12-24\", false]",
                "[\"0x3\", [\"CODE\", \"C\", 10, 0], [\"QTY\", \"N\", 10, 0]]",
                "[\"X1\", 7]" }, read);
        }

        [Fact]
        public void ApiConverts()
        {
            string[] outputs = null;
            ManualResetEvent done = new ManualResetEvent(false);
            Api api = new Api() { conversionComplete = files => { outputs = files; done.Set(); } };
            // A return of 1 means the request was taken. The work finishes elsewhere and hands the
            // output paths to conversionComplete, which sets the event that Wait blocks on.
            Assert.Equal(1, api.StartConversion(new[] { db, dir + "/out/" }));
            Assert.True(Mdb2CsvTests.Wait(done));
            Assert.Equal(new[] { dir + "/out/People.dbf", dir + "/out/Items.dbf" }, outputs);
            // outputs[1] is Items, which has no memo field. It shows table type 0 under the
            // constructor's outputType of 1.
            Assert.Equal(new[] { "type 0", "Code C 10.0", "Qty N 10.0", "X1|7" }, Read(outputs[1]));
        }

        /// <summary>
        /// Text, memo, int, double, decimal, date and boolean columns per table type; the memo
        /// goes to the type's own memo file.
        /// </summary>
        [Theory]
        [InlineData(1, 0, "dbt", "Notes M 10.0", "Score N 20.9|Price N 20.15", "2.500000000|3.250000000000000")]
        [InlineData(2, 1, "fpt", "Notes M 10.0", "Score N 20.9|Price N 20.15", "2.500000000|3.250000000000000")]
        [InlineData(3, 2, "dbt", "Notes M 10.0", "Score N 20.9|Price N 20.15", "2.500000000|3.250000000000000")]
        [InlineData(4, 3, "fpt", "Notes M 4.0", "Score B 8.9|Price Y 8.4", "2.5|3.2500")]
        [InlineData(5, 4, "smt", "Notes M 10.0", "Score N 20.9|Price N 20.15", "2.500000000|3.250000000000000")]
        [InlineData(6, 7, "dbt", "Notes M 10.0", "Score N 20.9|Price N 20.15", "2.500000000|3.250000000000000")]
        public void EachColumnTypeAndTableTypeWithItsMemoFile(int outputType, int fileType, string memoExt, string notes, string numbers, string values)
        {
            // Each row maps an outputType to the table type it writes and the memo file extension
            // it creates. Only outputType 4 switches to binary fields: Score becomes B 8.9 and
            // prints 2.5, Price becomes currency Y 8.4 and prints 3.2500, and the memo pointer
            // shrinks to 4. The other types print Price 3.25 with 15 decimals as
            // "3.250000000000000".
            State.Options.outputType = outputType;
            // Take(9) covers the type line, the seven fields and Ann's record, whose boolean is
            // written as T under logical 0.
            Assert.Equal(new[] { "type " + fileType, "Name C 20.0", notes, "Age N 10.0" }.Concat(numbers.Split('|')).Concat(new[] { "Born D 8.0", "Active L 1.0",
                "Ann|" + memo + "|31|" + values + "|19900307|T" }), People().Take(9));
            Assert.True(File.Exists(Path.Combine(dir, "out", "People." + memoExt)));
        }

        [Fact]
        public void PrecisionSetsTheDecimalsOfFieldsThatHaveThem()
        {
            // Precision 2 gives one decimal to Score and Price, the fields that already had
            // decimals, while the whole-number Age stays N 10.0.
            State.Options.precision = 2;
            Assert.Equal(new[] { "Age N 10.0", "Score N 20.1", "Price N 20.1" }, People().Skip(3).Take(3));
        }

        [Fact]
        public void AllCharacterMakesEveryFieldTextAndUpperCaseNamesTheNames()
        {
            // With every field made C, Notes is cut to 255 characters, the date keeps its 8-digit
            // text inside a 10-wide field, and logical 3 writes true as Y.
            State.Options.allCharacter = true;
            State.Options.upperStringForId = true;
            State.Options.logical = 3;
            Assert.Equal(new[] { "NAME C 20.0", "NOTES C 255.0", "AGE C 10.0", "SCORE C 20.0", "PRICE C 20.0", "BORN C 10.0", "ACTIVE C 1.0",
                "Ann|" + memo.Substring(0, 255) + "|31|2.5|3.25|19900307|Y" }, People().Skip(1).Take(8));
        }

        [Theory]
        [InlineData(1, "FLD_0000|Long_Colum|FLD_0002")]
        [InlineData(6, "FLD_0000|Long_Column_Name|Long_Column_Two")]
        public void NamesAreRepairedCutByTableTypeAndRepeatsRenumbered(int outputType, string names)
        {
            // "1st" begins with a digit and becomes FLD_0000, numbered by the column's position.
            // Spaces turn into underscores. Under outputType 1, names are cut to 10 characters, so
            // both long names become "Long_Colum". The repeat in column 2 is then renamed
            // FLD_0002; outputType 6 keeps the full names and so has no repeat.
            DataSet ds = new DataSet("odd");
            DataTable t = ds.Tables.Add("T");
            foreach (string c in new[] { "1st", "Long Column Name", "Long Column Two" }) { t.Columns.Add(c, typeof(int)); }
            t.Rows.Add(1, 2, 3);
            string odd = Path.Combine(dir, "odd.mdb");
            ds.WriteXml(odd, XmlWriteMode.WriteSchema);
            State.Options.outputType = outputType;
            Run(odd);
            // Skip(1).Take(3) selects the three field lines, and the first word of each is its
            // name.
            Assert.Equal(names, string.Join("|", Read(Path.Combine(dir, "out", "T.dbf")).Skip(1).Take(3).Select(l => l.Split(' ')[0])));
        }

        [Fact]
        public void TypeOverridesByPositionAndThenBySourceName()
        {
            // columnTypes apply by position: Name becomes C(5), Notes plain C and Age N(4.1).
            // fieldTypes, matched by source column name, are applied after them, so Age ends as
            // N(6.2) and its value prints as 31.00. "Nope" matches no column and "Score" has no
            // "=", so Score keeps the default N 20.9.
            State.Options.columnTypes = new[] { "C(5)", "C", "N(4.1)" };
            State.Options.fieldTypes = new[] { "Age=N(6.2)", "Nope=C(3)", "Score" };
            List<string> read = People();
            Assert.Equal(new[] { "Name C 5.0", "Notes C 255.0", "Age N 6.2", "Score N 20.9", "Ann|" + memo.Substring(0, 255) + "|31.00|2.500000000|3.250000000000000|19900307|T" },
                new[] { 1, 2, 3, 4, 8 }.Select(i => read[i]));
        }
    }
}
