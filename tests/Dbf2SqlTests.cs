/*
 * Builds one FoxPro DBF table with ten field types in a temporary folder and checks the SQL script
 * the dbf2sql converter writes from it: column types per dialect, quoting, date and logical
 * formats, optional statements, GO lines and splitting into numbered files. The constructor writes
 * three records, marks the third deleted and gives SharedState a fresh Options object. Script runs
 * the converter on this thread with command-line switches and returns the script's statement
 * lines; Values then cuts each INSERT into its value strings. Two tests start the built program or
 * commonAPI instead, using the helpers of Mdb2CsvTests.
 */
extern alias dbf2sql;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using State = dbf2sql::Shared.SharedState;
using DbfTable = dbf2sql::DbfApi.DbfTable;

namespace Tests
{
    /// <summary>
    /// dbf2sql: a Visual FoxPro table with one record marked deleted, converted by the program,
    /// through commonAPI, and by the converter under each option it reads.
    /// </summary>
    [Collection("programs")]
    public class Dbf2SqlTests : IDisposable
    {
        readonly string dir;
        /// <summary>
        /// Not readonly, because NumberedFilesKeepADottedNameWhole points it at a renamed copy of
        /// the table.
        /// </summary>
        string dbf;

        public Dbf2SqlTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "dbf2sql-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            dbf = Path.Combine(dir, "t.dbf");
            DbfTable t = new DbfTable();
            t.BeginNewTableWith(3, 0, "");
            t.AddFieldDef("NAME", 'C', 20);
            t.AddFieldDef("QTY", 'N', 4);
            t.AddFieldDef("PRICE", 'N', 7, 2);
            t.AddFieldDef("BORN", 'D', 8);
            t.AddFieldDef("SEEN", 'T', 8);
            t.AddFieldDef("OK", 'L', 1);
            t.AddFieldDef("NOTE", 'M', 4);
            t.AddFieldDef("NUM", 'I', 4);
            t.AddFieldDef("DBL", 'B', 8);
            t.AddFieldDef("CASH", 'Y', 8);
            Assert.True(t.CreateNewTable(dbf));
            Assert.True(t.OpenFile(dbf));
            // Day first, so the date and the datetime are read as 31 December 1999, written to the
            // script as 1999-12-31 13:05:09.
            t.ChangeDateFormat("dmy");
            // The first name holds a single quote, double quotes, a backtick and a backslash, so
            // each quoting mode has something to escape. The second record leaves both dates
            // empty, written as 0001-01-01 or as NULL with -nulldate=1. The third, "Gone", is the
            // one marked deleted.
            object[][] rows = {
                new object[] { "O'Brien \"x\" `a\\b", 3, 12.25, "31.12.1999", "31.12.1999 13:05:09", "T", "memo", 7, 2.5, 1.25 },
                new object[] { "Ann", 42, 0.5, "", "", "F", "", 0, 0, 0 },
                new object[] { "Gone", 7, 1.5, "01.02.2003", "", "T", "x", 0, 0, 0 } };
            foreach (object[] row in rows)
            {
                t.ClearCurrentRecord();
                // Strings go in with number 0; numbers go in both as their ToString text and as a
                // double.
                for (int i = 0; i < row.Length; i++) { t.SetTextAndNumber(i, row[i].ToString(), row[i] is string ? 0 : Convert.ToDouble(row[i])); }
                t.AddRecord(false);
            }
            Assert.True(t.MarkRecordDeleted(2));
            t.CloseFile();
            // A new object rather than LoadDefaults alone, so fields that tests set directly, such
            // as quoteStyle and deleteFrom, don't carry over.
            State.Options = new dbf2sql::Options.Dbf2SqlOptions();
            State.Options.LoadDefaults();
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Converts as the window and commonAPI do, on this thread, and returns the script's lines
        /// after the source comment.
        /// </summary>
        string[] Script(params string[] switches)
        {
            BackgroundWorker w = new BackgroundWorker() { WorkerReportsProgress = true };
            State.Options.SetOutput(dir + "/out/");
            State.Options.ApplyCommandLine(switches);
            State.Converter.PrepareRun();
            State.Converter.SourceFile = dbf;
            Assert.True(State.Converter.TryOpenSource(w));
            State.Converter.RunConversion(w);
            State.Converter.CloseSource();
            // The script is read from out/<table>.sql; Skip(3) drops the two source comment lines
            // and the blank line after them, and removing empty lines makes index 0 the first
            // statement.
            return File.ReadAllLines(Path.Combine(dir, "out", Path.GetFileNameWithoutExtension(dbf) + ".sql")).Skip(3).Where(l => l != "").ToArray();
        }

        /// <summary>
        /// The values of each INSERT (none of the test values holds ", ").
        /// </summary>
        static string[][] Values(string[] script)
        {
            // The group takes everything between "VALUES (" and the closing ");", then splits on
            // ", ", keeping each value's quotes: "VALUES ('Ann', '42', ...);" gives "'Ann'",
            // "'42'" and so on.
            return script.Where(l => l.StartsWith("INSERT")).Select(l => Regex.Match(l, @"VALUES \((.*)\);$").Groups[1].Value.Split(new[] { ", " }, StringSplitOptions.None)).ToArray();
        }

        [Fact]
        public void ProgramLogsAMissingFileAndConvertsTheNext()
        {
            // The missing file comes first, so the test shows that the program logs it and still
            // converts the next source.
            string log = Mdb2CsvTests.RunProgram("dbf2sql", dir, "\"" + dir + "/missing.dbf\" \"" + dbf + "\" \"" + dir + "/out/\" -type=4");
            Assert.Contains("Cannot open: " + dir + "/missing.dbf", log);
            Assert.Contains("Finished!", log);
            // All three records appear, the deleted one included, since -skipdel is not given;
            // without -names there are two spaces before VALUES.
            Assert.Equal(3, File.ReadAllLines(Path.Combine(dir, "out", "t.sql")).Count(l => l.StartsWith("INSERT INTO t ")));
        }

        [Fact]
        public void ApiWritesTheScript()
        {
            string[] outputs = null;
            ManualResetEvent done = new ManualResetEvent(false);
            var api = new dbf2sql::Converters.commonAPI() { conversionComplete = files => { outputs = files; done.Set(); } };
            Assert.Equal(1, api.StartConversion(new[] { dbf, dir + "/out/", "-type=4" }));
            Assert.True(Mdb2CsvTests.Wait(done));
            Assert.Equal(new[] { dir + "/out/t.sql" }, outputs);
            // The whole file is compared: the single quote doubled, logicals as '1' and '0', empty
            // dates as 0001-01-01, PRICE with two decimals and CASH with four. Newlines are
            // normalised so the check holds on any platform.
            Assert.Equal("-- source file --\n-- " + dbf + "\n\nCREATE TABLE IF NOT EXISTS t (\n\tNAME\tTEXT,\n\tQTY\tINTEGER,\n\tPRICE\tREAL,\n\tBORN\tTEXT,\n\tSEEN\tTEXT,\n\tOK\tTEXT,\n\tNOTE\tBLOB,\n\tNUM\tINTEGER,\n\tDBL\tREAL,\n\tCASH\tREAL\n\t);\n\n" +
                "INSERT INTO t  VALUES ('O''Brien \"x\" `a\\b', '3', '12.25', '1999-12-31', '1999-12-31 13:05:09', '1', 'memo', '7', '2.5', '1.2500');\n" +
                "INSERT INTO t  VALUES ('Ann', '42', '0.50', '0001-01-01', '0001-01-01 00:00:00', '0', '', '0', '0', '0.0000');\n" +
                "INSERT INTO t  VALUES ('Gone', '7', '1.50', '2003-02-01', '0001-01-01 00:00:00', '1', 'x', '0', '0', '0.0000');\n\n\n", File.ReadAllText(outputs[0]).Replace(Environment.NewLine, "\n"));
        }

        [Theory]
        [InlineData(0, "Character(20) Numeric(4) Numeric(7,2) DateTime DateTime Boolean Blob(0,1) Integer Decimal(20) Money")]
        [InlineData(1, "Character(20) Decimal(4) Decimal(7,2) DateTime DateTime Bit Text Integer Decimal(20) Money")]
        [InlineData(2, "varchar(20) Decimal(4) Decimal(7,2) DateTime DateTime Integer mediumtext Integer double double")]
        [InlineData(3, "Character(20) Decimal(4) Decimal(7,2) Date Date Boolean Text Integer double Money")]
        [InlineData(4, "TEXT INTEGER REAL TEXT TEXT TEXT BLOB INTEGER REAL REAL")]
        [InlineData(5, "Char(20) Decimal(4) Decimal(7,2) DateTime DateTime Tinyint Text Integer Decimal(20) Money")]
        public void ColumnTypesFollowTheDialect(int type, string types)
        {
            // -body=0 leaves out the INSERTs, so only the CREATE block is left.
            string[] script = Script("-type=" + type, "-body=0");
            // A column line such as "\tNAME\tTEXT," splits into "", "NAME" and "TEXT,", so index 2
            // with its comma trimmed is the type; the closing "\t);" is excluded.
            Assert.Equal(types, string.Join(" ", script.Where(l => l.StartsWith("\t") && l != "\t);").Select(l => l.Split('\t')[2].TrimEnd(','))));
            // Only -type=5 writes CREATE TABLE without IF NOT EXISTS.
            Assert.Equal(type == 5 ? "CREATE TABLE t (" : "CREATE TABLE IF NOT EXISTS t (", script[0]);
        }

        /// <summary>
        /// The quoting switch sets the identifier marks, and quoteStyle sets the value quote and
        /// how a quote inside it is doubled. With brackets the value takes double quotes with the
        /// inner ones doubled. Style 1 takes single quotes and doubles the backslash through
        /// -beforeslash. Style 2 wraps the value in backticks and doubles the inner backtick.
        /// </summary>
        [Theory]
        [InlineData("-brackets=1", 0, "INSERT INTO [t] ([NAME]", "\"O'Brien \"\"x\"\" `a\\b\"")]
        [InlineData("-backticks=1", 1, "INSERT INTO `t` (`NAME`", "'O''Brien \"x\" `a\\\\b'")]
        [InlineData("-brackets=0", 2, "INSERT INTO t (NAME", "`O'Brien \"x\" ``a\\b`")]
        public void IdentifiersAndValuesAreQuotedAsChosen(string quoting, int quoteStyle, string insert, string name)
        {
            State.Options.quoteStyle = quoteStyle;
            // "\\\\" in C# is two backslashes, the replacement for each backslash in style 1; the
            // other styles pass an empty -beforeslash so the backslash stays single. -names=1
            // writes the column list that the start of the INSERT is checked against.
            string[] script = Script(quoting, "-names=1", "-beforeslash=" + (quoteStyle == 1 ? "\\\\" : ""));
            Assert.StartsWith(insert + ", ", script.First(l => l.StartsWith("INSERT")));
            Assert.Equal(name, Values(script)[0][0]);
        }

        [Theory]
        [InlineData("'31.12.1999' '01.01.0001' '31.12.1999 13:05:09' '01.01.0001 00:00:00' 'T' 'F'", "-date=0", "-logical=0")]
        [InlineData("'19991231' '00010101' '19991231130509' '00010101000000' 'True' 'False'", "-date=9", "-logical=2")]
        [InlineData("'12/31/1999' NULL '12/31/1999 13:05:09' NULL 'Yes' 'No'", "-date=7", "-nulldate=1", "-logical=3")]
        public void DatesAndLogicalsFollowTheOptions(string expected, params string[] switches)
        {
            string[][] v = Values(Script(switches));
            // Fields 3, 4 and 5 (BORN, SEEN, OK) of the first two records, interleaved, so each
            // pair shows a filled and an empty or false value.
            Assert.Equal(expected, string.Join(" ", new[] { 3, 4, 5 }.SelectMany(i => new[] { v[0][i], v[1][i] })));
        }

        [Fact]
        public void ScriptPartsFollowTheSwitches()
        {
            Assert.DoesNotContain(Script("-header=0"), l => l.StartsWith("CREATE"));
            Assert.DoesNotContain(Script("-header=1", "-body=0"), l => l.StartsWith("INSERT"));
            // With -type=5, -drop=1 writes DROP TABLE without IF EXISTS, before the CREATE.
            Assert.Equal(new[] { "DROP TABLE t;", "CREATE TABLE t (" }, Script("-type=5", "-drop=1").Take(2));
            // deleteFrom is set directly rather than through a switch, and it adds the DELETE FROM
            // statement checked below.
            State.Options.deleteFrom = true;
            string[] script = Script("-type=2", "-body=1", "-delmark=1", "-names=1");
            Assert.Equal(new[] { "DROP TABLE IF EXISTS t;", "CREATE TABLE IF NOT EXISTS t (" }, script.Take(2));
            // -delmark=1 adds a one-character deletionMark column after the table's own ten.
            Assert.Contains("\tdeletionMark\tvarchar(1)\t", script);
            Assert.Contains("DELETE FROM t;", script);
            Assert.EndsWith(", deletionMark) VALUES ('Gone', '7', '1.50', '2003-02-01', '0001-01-01 00:00:00', '1', 'x', '0', '0', '0.0000', '*');", script.Last());
            // The eleventh value is the mark: empty for the two live records and '*' for the
            // deleted one.
            Assert.Equal(new[] { "''", "''", "'*'" }, Values(script).Select(v => v[10]));
        }

        [Theory]
        [InlineData("OAG;", "-addgo=2")]
        [InlineData("OA", "-addgo=2", "-skipdel=1")]
        public void GoFollowsEveryNthRecordAndDeletedRecordsCanBeSkipped(string order, params string[] switches)
        {
            // Character 24 of an INSERT without names is the first letter of the name, just after
            // "VALUES ('", and each GO line counts as ';'. With -addgo=2 the only GO follows the
            // third record, and once the deleted record is skipped no GO is written.
            Assert.Equal(order, string.Concat(Script(switches).Where(l => !l.StartsWith("\t") && !l.StartsWith("CREATE")).Select(l => l == "GO;" ? ';' : l[24])));
        }

        [Fact]
        public void ScriptIsSplitIntoNumberedFilesAtMaxFileSize()
        {
            // A size of 1 puts each INSERT in its own numbered file, while t.sql keeps the rest of
            // the script without any INSERT.
            Script("-maxfilesize=1");
            Assert.Equal(new[] { "t.1.sql", "t.2.sql", "t.3.sql", "t.sql" }, Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName).OrderBy(f => f));
            Assert.DoesNotContain("INSERT", File.ReadAllText(Path.Combine(dir, "out", "t.sql")));
            // Single() checks that each numbered file holds exactly one INSERT; the first two
            // characters show which record it is.
            Assert.Equal(new[] { "'O", "'A", "'G" }, new[] { "t.1.sql", "t.2.sql", "t.3.sql" }.Select(f => Values(File.ReadAllLines(Path.Combine(dir, "out", f))).Single()[0].Substring(0, 2)));
        }

        /// <summary>
        /// A dotted name stays whole in the split files and in a new name for an existing script.
        /// </summary>
        [Fact]
        public void NumberedFilesKeepADottedNameWhole()
        {
            // Every file matching t.* moves to my.t.*, so the table keeps any file that shares its
            // name and the base name becomes the dotted "my.t".
            foreach (string f in Directory.GetFiles(dir, "t.*")) { File.Move(f, Path.Combine(dir, "my." + Path.GetFileName(f))); }
            dbf = Path.Combine(dir, "my.t.dbf");
            Script("-maxfilesize=1");
            State.Options.onDupFile = dbf2sql::FileActions.ExistingFileAction.uniqueType;
            // With uniqueType the existing my.t.sql leads to a new name; numbering goes on at 4
            // after the three split files, and "my.t" is kept whole.
            Script("-maxfilesize=0");
            Assert.Equal(new[] { "my.t.1.sql", "my.t.2.sql", "my.t.3.sql", "my.t.4.sql", "my.t.sql" }, Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName).OrderBy(f => f));
        }
    }
}
