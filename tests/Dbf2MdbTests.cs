/*
 * Builds FoxPro DBF tables in a fresh temporary folder, converts them with the dbf2mdb converter,
 * and checks the tables, column types, row values and existing-table handling that result. The
 * constructor writes the people table and resets the static shared options and converter state, so
 * each test starts from the same settings. Because that state is static, the class sits in the
 * "programs" collection, whose tests xUnit does not run in parallel. Run drives the converter on
 * the calling thread and records its progress reports, and Read loads the written file as an XML
 * DataSet with its schema.
 */
extern alias dbf2mdb;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using State = dbf2mdb::Shared.SharedState;
using DbfTable = dbf2mdb::DbfApi.DbfTable;
using Api = dbf2mdb::Converters.dbf2mdbAPI;
using Action = dbf2mdb::FileActions.ExistingFileAction;

namespace Tests
{
    /// <summary>
    /// dbf2mdb: DBF tables made by the DBF library stand-in, converted through dbf2mdbAPI into
    /// one database of the Access stand-in and read back, and the rules of the conversion.
    /// </summary>
    [Collection("programs")]
    public class Dbf2MdbTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test instance, holding the source tables and an out subfolder;
        /// Dispose removes it with all its contents.
        /// </summary>
        readonly string dir;
        readonly string people;
        /// <summary>
        /// The CRLF inside lets the tests check that a line break in a memo comes out as one space:
        /// every expectation replaces "\r\n" with " ".
        /// </summary>
        const string Memo = "a memo longer than any character field can hold, line one\r\nand line two";

        public Dbf2MdbTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "dbf2mdb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            // Ann fills every field, while Bob leaves the date and the memo empty; Dbf marks Bob,
            // the record at index 1, deleted.
            people = Dbf("people", new[] { "Ann", "3", "12.50", "1234567890", "31.12.1999", "T", Memo }, new[] { "Bob", "-4", "0.25", "7", "", "F", "" });
            // The options persist between tests, so the defaults are loaded first and then the
            // fields the tests depend on are set explicitly; setting them before LoadDefaults
            // would let it undo them.
            State.Options.LoadDefaults();
            State.Options.allCharacter = false;
            State.Options.logical = 0;
            State.Options.dateType = 0;
            State.Options.skipDeleted = false;
            State.Options.outputType = 0;
            // With useType a second Run writes into the existing database file rather than
            // replacing it, so the existing-table test meets the table from its first Run;
            // optsDoRecreateAccessTable then decides what happens to that table.
            State.Options.onDupFile = Action.useType;
            State.Options.optsDoRecreateAccessTable = Action.overwriteType;
            // The largest uint, so no record limit cuts the rows short (Mdb2CsvTests sets 2 to
            // stop after two rows).
            State.Converter.InvalidIndex = uint.MaxValue;
            // An ask answered with askType leaves the converter cancelled, so the flag is cleared
            // for the next test.
            State.Converter.IsCancelled = false;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A FoxPro table with a C, N, N with decimals, long N, D, L and M field; the second record
        /// is marked deleted.
        /// </summary>
        string Dbf(string name, params string[][] rows)
        {
            string path = Path.Combine(dir, name + ".dbf");
            DbfTable t = new DbfTable();
            t.BeginNewTableWith(2, 0, "");
            t.AddFieldDef("NAME", 'C', 10);
            t.AddFieldDef("QTY", 'N', 4, 0);
            t.AddFieldDef("PRICE", 'N', 8, 2);
            t.AddFieldDef("BIG", 'N', 12, 0);
            t.AddFieldDef("BORN", 'D', 8);
            t.AddFieldDef("OK", 'L', 1);
            t.AddFieldDef("NOTE", 'M', 10);
            // Failures in building the table are asserted here so that they don't show up later as
            // conversion errors.
            Assert.True(t.CreateNewTable(path));
            Assert.True(t.OpenFile(path));
            // Day-month-year, so "31.12.1999" is stored as 31 December 1999, which the output
            // reads back as 1999-12-31.
            t.ChangeDateFormat("dmy");
            foreach (string[] row in rows)
            {
                t.ClearCurrentRecord();
                // Columns 1 to 3 (QTY, PRICE, BIG) also get their number, parsed with the
                // invariant culture so "12.50" is 12.5 under any current culture; every other
                // column gets 0.
                for (int i = 0; i < row.Length; i++) { t.SetTextAndNumber(i, row[i], i >= 1 && i <= 3 ? double.Parse(row[i], CultureInfo.InvariantCulture) : 0); }
                t.AddRecord(false);
            }
            // SkipDeletedLeavesOutDeletedRecords depends on this being Bob, the second record
            // added.
            t.MarkRecordDeleted(1);
            t.CloseFile();
            return path;
        }

        /// <summary>
        /// Converts as the window and commonAPI do, on this thread; a question about an existing
        /// table gets the given answer. Returns the kinds reported.
        /// </summary>
        List<string> Run(Action answer = Action.askType)
        {
            List<string> reports = new List<string>();
            // The worker is never started; it only carries the converter's ReportProgress calls to
            // the handler below.
            BackgroundWorker w = new BackgroundWorker() { WorkerReportsProgress = true };
            w.ProgressChanged += (s, e) =>
            {
                var p = (dbf2mdb::Progress.ProgressReport)e.UserState;
                // Each report becomes "Kind FileName", e.g. "TableSkipped people" or
                // "AskExistingTable" followed by the source path.
                reports.Add(p.Kind + " " + p.FileName);
                // The answer is stored before UserResponse is signalled, so it is already in place
                // once the signal is seen.
                if (p.Kind == dbf2mdb::Progress.ProgressKind.AskExistingTable) { State.Converter.PendingFileAction = answer; State.Converter.UserResponse.Set(); }
            };
            // The trailing slash names a folder; the database is named after the source, giving
            // out/people.mdb.
            State.Options.SetOutput(dir + "/out/");
            // An empty command line, so no switch overrides the options set by the constructor or
            // the test.
            State.Options.ApplyCommandLine(new string[0]);
            State.Converter.PrepareRun();
            State.Converter.SourceFile = people;
            Assert.True(State.Converter.TryOpenSource(w));
            State.Converter.RunConversion(w);
            State.Converter.CloseSource();
            return reports;
        }

        /// <summary>
        /// The database as the stand-in keeps it, with its column types and lengths.
        /// </summary>
        static DataSet Read(string path)
        {
            DataSet ds = new DataSet();
            // ReadSchema keeps each column's DataType and MaxLength, which the column test
            // compares; MaxLength -1 is the DataColumn default for no limit.
            ds.ReadXml(path, XmlReadMode.ReadSchema);
            return ds;
        }

        static string Text(object o)
        {
            // Dates drop their time and are written the same under any culture; DBNull converts to
            // an empty string, so Bob's missing date shows as nothing between two bars.
            return o is DateTime ? ((DateTime)o).ToString("yyyy-MM-dd") : Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        static string Row(DataRow r)
        {
            // For example "Bob|-4|0.25|7||False|".
            return string.Join("|", r.ItemArray.Select(Text));
        }

        [Fact]
        public void ApiConvertsEachTableIntoOneDatabaseReadBackByAccessDatabase()
        {
            string items = Dbf("items", new[] { "Pen", "1", "2", "3", "01.02.2003", "F", "" });
            string[] outputs = null;
            int code = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            Api api = new Api() { conversionDidFail = c => code = c, conversionComplete = files => { outputs = files; done.Set(); } };
            // Three sources, one of them missing, then the database path and -type=1;
            // StartConversion returns 1 even though a source is missing.
            Assert.Equal(1, api.StartConversion(new[] { people, dir + "/none.dbf", items, dir + "/shop.mdb", "-type=1" }));
            Assert.True(Mdb2CsvTests.Wait(done));
            // The missing source makes the failure callback receive 30, while both other tables
            // are still converted into a file with the .accdb extension.
            Assert.Equal(30, code);
            Assert.Equal(new[] { dir + "/shop.accdb" }, outputs);
            dbf2mdb::Database.AccessDatabase db = new dbf2mdb::Database.AccessDatabase();
            Assert.True(db.OpenDatabase(dir + "/shop.accdb", null));
            // Tables appear in source order, and the missing source leaves no table, so loading
            // "none" throws.
            Assert.Equal(new[] { "people", "items" }, db.GetTableNames());
            Assert.Equal(new[] { "NAME", "QTY", "PRICE", "BIG", "BORN", "OK", "NOTE" }, db.GetColumnInfos("people").Select(c => c.Name));
            // Bob is kept although deleted, since skipDeleted is false.
            Assert.Equal(new[] { "Ann|3|12.5|1234567890|1999-12-31|True|" + Memo.Replace("\r\n", " "), "Bob|-4|0.25|7||False|" }, db.LoadTable("people").Rows.Cast<DataRow>().Select(Row));
            Assert.Equal(new[] { "Pen|1|2|3|2003-02-01|False|" }, db.LoadTable("items").Rows.Cast<DataRow>().Select(Row));
            Assert.Throws<DataException>(() => db.LoadTable("none"));
        }

        /// <summary>
        /// Without allCharacter each DBF type maps to a typed column. With allCharacter every field
        /// becomes text as wide as its DBF field, the date 10 wide for "31.12.1999". The logical
        /// column is then 1 wide for "T" or 5 wide for "Yes", and PRICE keeps its two decimals as
        /// "12.50".
        /// </summary>
        [Theory]
        [InlineData(false, 0, "NAME String 10|QTY Int32 -1|PRICE Double -1|BIG Double -1|BORN DateTime -1|OK Boolean -1|NOTE String -1", "Ann|3|12.5|1234567890|1999-12-31|True")]
        [InlineData(false, 2, "NAME String 10|QTY Int32 -1|PRICE Double -1|BIG Double -1|BORN DateTime -1|OK String 5|NOTE String -1", "Ann|3|12.5|1234567890|1999-12-31|True")]
        [InlineData(true, 3, "NAME String 10|QTY String 4|PRICE String 8|BIG String 12|BORN String 10|OK String 5|NOTE String -1", "Ann|3|12.50|1234567890|31.12.1999|Yes")]
        [InlineData(true, 0, "NAME String 10|QTY String 4|PRICE String 8|BIG String 12|BORN String 10|OK String 1|NOTE String -1", "Ann|3|12.50|1234567890|31.12.1999|T")]
        public void FieldTypesFollowTheDbfTypeAllCharacterAndLogical(bool allCharacter, int logical, string columns, string row)
        {
            State.Options.allCharacter = allCharacter;
            State.Options.logical = logical;
            Run();
            DataTable t = Read(dir + "/out/people.mdb").Tables["people"];
            Assert.Equal(columns, string.Join("|", t.Columns.Cast<DataColumn>().Select(c => c.ColumnName + " " + c.DataType.Name + " " + c.MaxLength)));
            // Only Ann's row is compared; the memo, always an unlimited string, is appended.
            Assert.Equal(row + "|" + Memo.Replace("\r\n", " "), Row(t.Rows[0]));
        }

        [Fact]
        public void SkipDeletedLeavesOutDeletedRecords()
        {
            Run();
            // The second Run below replaces the table, since optsDoRecreateAccessTable is
            // overwriteType, so its count is not added to this one.
            Assert.Equal(2, Read(dir + "/out/people.mdb").Tables["people"].Rows.Count);
            State.Options.skipDeleted = true;
            Run();
            Assert.Equal(new[] { "Ann" }, Read(dir + "/out/people.mdb").Tables["people"].Rows.Cast<DataRow>().Select(r => r[0]));
        }

        /// <summary>
        /// action is the option; answer is only used when the action is askType. Appending doubles
        /// the rows to 4, uniqueType adds a table named "people.1", and answering askType leaves
        /// the table as it was and cancels the run.
        /// </summary>
        [Theory]
        [InlineData(Action.overwriteType, Action.askType, "people 2", false)]
        [InlineData(Action.useType, Action.askType, "people 4", false)]
        [InlineData(Action.skipType, Action.askType, "people 2", false)]
        [InlineData(Action.uniqueType, Action.askType, "people 2|people.1 2", false)]
        [InlineData(Action.askType, Action.useType, "people 4", false)]
        [InlineData(Action.askType, Action.askType, "people 2", true)]
        public void ExistingTableIsOverwrittenAppendedSkippedNamedAnewOrAsked(Action action, Action answer, string tables, bool cancelled)
        {
            // The first run creates the table with its two rows, so the second run meets an
            // existing table.
            Run();
            State.Options.optsDoRecreateAccessTable = action;
            List<string> reports = Run(answer);
            Assert.Equal(tables, string.Join("|", Read(dir + "/out/people.mdb").Tables.Cast<DataTable>().Select(t => t.TableName + " " + t.Rows.Count)));
            // The question is reported with the source path, while the skip is reported with the
            // table name.
            Assert.Equal(action == Action.askType, reports.Contains("AskExistingTable " + people));
            Assert.Equal(action == Action.skipType, reports.Contains("TableSkipped people"));
            Assert.Equal(cancelled, State.Converter.IsCancelled);
        }
    }
}
