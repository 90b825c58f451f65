/*
 * Tests csv2dbf by writing small CSV files into a fresh temporary folder, converting them through
 * the program's executable, through csv2dbfAPI, or by driving the shared converter on the test
 * thread, and reading the DBF back. Each test starts from the same options, which the constructor
 * resets in the static shared state. Because that state is static, the class sits in the
 * "programs" xUnit collection, so its tests do not run in parallel with the other tests in that
 * collection. Read turns a table into field lines followed by record lines, so most assertions
 * compare one list of strings.
 */
extern alias csv2dbf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using State = csv2dbf::Shared.SharedState;
using DbfTable = csv2dbf::DbfApi.DbfTable;
using Api = csv2dbf::Converters.csv2dbfAPI;

namespace Tests
{
    /// <summary>
    /// csv2dbf: a CSV converted by the program and read back by an independent DBF reader, the
    /// rules of its type and name choice, and the DBF library stand-in read back per table type.
    /// </summary>
    [Collection("programs")]
    public class Csv2DbfTests : IDisposable
    {
        readonly string dir;

        public Csv2DbfTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "csv2dbf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            // LoadDefaults comes first so the settings below override it. columnTypes and
            // fieldTypes are cleared so that an override left in the static options by an earlier
            // test cannot leak into this one.
            State.Options.LoadDefaults();
            State.Options.FieldDelimiter = ",";
            State.Options.dateType = 0;
            State.Options.outputType = 1;
            State.Options.startRow = 0;
            State.Options.firstLine = true;
            State.Options.columnTypes = null;
            State.Options.fieldTypes = new string[0];
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        string Csv(params string[] lines)
        {
            string path = Path.Combine(dir, "in.csv");
            // Lines are joined with CRLF and the file also ends with one, so the last data line is
            // terminated like the others. Each call overwrites in.csv, which is why every output
            // is named in.dbf.
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
            return path;
        }

        /// <summary>
        /// Converts as the window and commonAPI do, on this thread.
        /// </summary>
        string Run(string csv)
        {
            // The worker is never started; it only gives TryOpenSource and RunConversion something
            // to report progress to.
            BackgroundWorker w = new BackgroundWorker() { WorkerReportsProgress = true };
            State.Options.SetOutput(dir + "/out/");
            State.Options.ApplyCommandLine(new string[0]);
            State.Converter.PrepareRun();
            State.Converter.SourceFile = csv;
            // The source opens only after PrepareRun and SourceFile are set, and the Assert stops
            // the test here if the CSV cannot be opened. CloseSource releases it before the output
            // is read.
            Assert.True(State.Converter.TryOpenSource(w));
            State.Converter.RunConversion(w);
            State.Converter.CloseSource();
            return Path.Combine(dir, "out", "in.dbf");
        }

        /// <summary>
        /// Each field as "NAME T length.decimals", then each record's texts joined by "|".
        /// </summary>
        static List<string> Read(string dbf)
        {
            List<string> lines = new List<string>();
            DbfTable t = new DbfTable();
            Assert.True(t.OpenFile(dbf));
            // UTF-8 matches the text the tests write. "asis" keeps dates as their stored digits,
            // which is why dates compare as yyyymmdd, such as "20200305".
            t.UseEncoding(Encoding.UTF8);
            t.ChangeDateFormat("asis");
            for (int i = 0; i < t.GetFieldCount(); i++) { lines.Add(t.GetFieldName(i) + " " + t.GetFieldType(i) + " " + t.GetFieldLength(i) + "." + t.GetFieldDecimal(i)); }
            for (int r = 0; r < t.RecordCount(); r++)
            {
                t.LoadRecord(r);
                // A deleted record gets a leading "*", so a line such as "*second|-3.00|..." tells
                // a marked record from a live one.
                lines.Add((t.IsCurrentRecordDeleted() ? "*" : "") + string.Join("|", Enumerable.Range(0, t.GetFieldCount()).Select(i => t.GetText(i))));
            }
            t.CloseFile();
            return lines;
        }

        [Fact]
        public void ProgramConvertsACsvThatAnotherReaderReads()
        {
            string memo = new string('x', 300);
            string csv = Csv("Name,Qty,Price,Born,Active,Notes", "\"Smith, John\",3,12.25,07.03.1990,T," + memo, "Ann,42,0.5,24.12.1981,F,short");
            // The executable runs with -type=2, and its log must report completion. The table is
            // then read by Python's dbfread, a reader outside this code, so the file layout is
            // checked as well as the values.
            Assert.Contains("Finished!", Mdb2CsvTests.RunProgram("csv2dbf", dir, "\"" + csv + "\" \"" + dir + "/out/\" -type=2"));
            string script = "import dbfread,json,sys\nt=dbfread.DBF(sys.argv[1])\nprint(json.dumps([[f.name,f.type,f.length,f.decimal_count] for f in t.fields]))\nfor r in t: print(json.dumps(list(r.values()),default=str))";
            string[] read = Mdb2CsvTests.RunPython(script, "\"" + dir + "/out/in.dbf\"");
            // Widths follow the longest sampled value: "Smith, John" is 11 characters, Qty's 42
            // has 2 digits, and Price's 12.25 needs 5 places with 2 decimals. The 300-character
            // note becomes a memo field of length 10, and 07.03.1990 is read day first.
            Assert.Equal(new[] {
                "[[\"Name\", \"C\", 11, 0], [\"Qty\", \"N\", 2, 0], [\"Price\", \"N\", 5, 2], [\"Born\", \"D\", 8, 0], [\"Active\", \"L\", 1, 0], [\"Notes\", \"M\", 10, 0]]",
                "[\"Smith, John\", 3, 12.25, \"1990-03-07\", true, \"" + memo + "\"]",
                "[\"Ann\", 42, 0.5, \"1981-12-24\", false, \"short\"]" }, read);
        }

        [Fact]
        public void ApiConverts()
        {
            string[] outputs = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // StartConversion returns 1 and converts elsewhere; conversionComplete hands over the
            // output paths and sets the event that Wait blocks on.
            Api api = new Api() { conversionComplete = files => { outputs = files; done.Set(); } };
            // "-fields=;" makes the semicolon the separator, so "A;B" gives two columns: text "x"
            // of length 1 and the one-digit number 2.
            Assert.Equal(1, api.StartConversion(new[] { Csv("A;B", "x;2"), dir + "/out/", "-fields=;" }));
            Assert.True(Mdb2CsvTests.Wait(done));
            Assert.Equal(new[] { dir + "/out/in.dbf" }, outputs);
            Assert.Equal(new[] { "A C 1.0", "B N 1.0", "x|2" }, Read(outputs[0]));
        }

        [Theory]
        [InlineData(1, "TotalAmoun FLD_0002 name FLD_0004 AVeryLongC")]
        [InlineData(6, "TotalAmount FLD_0002 name FLD_0004 AVeryLongColumnName")]
        public void NamesAreCleanedOrNumberedAndCutByTableType(int outputType, string names)
        {
            // "Total Amount" loses its space. "2nd col" and the second "name" become FLD_ plus
            // their 1-based column number (2 and 4). Type 1 cuts names to 10 characters, so
            // "TotalAmount" ends as "TotalAmoun", while type 6 keeps the long names whole.
            State.Options.outputType = outputType;
            List<string> read = Read(Run(Csv("Total Amount,2nd col,name,name,AVeryLongColumnName", "a,b,c,d,e")));
            Assert.Equal(names, string.Join(" ", read.Take(5).Select(f => f.Split(' ')[0])));
        }

        [Fact]
        public void StartRowSkipsLinesBeforeTheNames()
        {
            // With startRow 2 the two junk lines are skipped and "N" becomes the field name; the
            // widest value, 500, gives a numeric field of 3 digits.
            State.Options.startRow = 2;
            Assert.Equal(new[] { "N N 3.0", "1", "500" }, Read(Run(Csv("junk", "more junk", "N", "1", "500"))));
        }

        [Fact]
        public void TypeOverridesByPositionAndThenByName()
        {
            // The position overrides make A and B C(5) and C(4). The named override for B is
            // applied after them, so B ends as N 8.3 and its 1.5 reads back as "1.500".
            State.Options.columnTypes = new[] { "C(5)", "C(4)" };
            State.Options.fieldTypes = new[] { "B=N(8.3)" };
            List<string> read = Read(Run(Csv("A,B", "12,1.5")));
            Assert.Equal(new[] { "A C 5.0", "B N 8.3", "12|1.500" }, read);
        }

        /// <summary>
        /// A zero keeps a column numeric, a tiny number keeps its decimals, and text after
        /// decimals keeps its whole length.
        /// </summary>
        [Fact]
        public void ColumnTypesFollowEverySampledValue()
        {
            // The text is 29 characters long, so B's width comes from the second row's text and
            // not from the first row's number.
            string text = "a text of thirty characters..";
            List<string> read = Read(Run(Csv("A,B,C", "12.50,1.5,0.00001", "0," + text + ",2")));
            // A stays N through both "12.50" and "0", and its width 4.1 fits "12.5". C's width 7.5
            // fits "0.00001", so its 2 is written as "2.00000".
            Assert.Equal(new[] { "A N 4.1", "B C 29.0", "C N 7.5", "12.5|1.5|0.00001", "0.0|" + text + "|2.00000" }, read);
        }

        [Fact]
        public void QuotedFieldsHoldSeparatorsAndDoubledQuotes()
        {
            // The doubled quotes collapse to single ones and the comma stays inside the field,
            // giving a 12-character value.
            Assert.Equal(new[] { "T C 12.0", "N N 1.0", "say \"hi\", ok|2" }, Read(Run(Csv("T,N", "\"say \"\"hi\"\", ok\",2"))));
        }

        /// <summary>
        /// Text handed to the library ends with a zero, where the native side stops reading.
        /// </summary>
        [Fact]
        public void TextForTheLibraryEndsWithAZero()
        {
            // The expected bytes are the ASCII codes of "a" and "b" followed by the zero.
            Assert.Equal(new byte[] { 97, 98, 0 }, new DbfTable().EncodeText("ab", Encoding.ASCII));
        }

        [Theory]
        [InlineData(0, "05.03.2020")]
        [InlineData(5, "2020-03-05")]
        [InlineData(7, "03/05/2020")]
        [InlineData(9, "20200305")]
        public void DatesAreFoundAndReadInTheChosenLayout(int dateType, string date)
        {
            // Each dateType reads its own layout: 0 is day.month.year, 5 is ISO, 7 is
            // month/day/year and 9 is digits only. All four inputs name 5 March 2020 and read back
            // identically.
            State.Options.dateType = dateType;
            Assert.Equal(new[] { "D D 8.0", "20200305" }, Read(Run(Csv("D", date))));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(7)]
        public void LibraryReadsBackWhatItWroteForEachTableType(int type)
        {
            string path = Path.Combine(dir, "t.dbf");
            DbfTable t = new DbfTable();
            // The table is built directly through the library with the given table type, without
            // the converter. One field each of C, N, D, L and M is defined before CreateNewTable.
            t.BeginNewTableWith(type, 0, "");
            t.AddFieldDef("TEXT", 'C', 12);
            t.AddFieldDef("AMOUNT", 'N', 10, 2);
            t.AddFieldDef("DAY", 'D', 8);
            t.AddFieldDef("OK", 'L', 1);
            t.AddFieldDef("NOTE", 'M', 10);
            Assert.True(t.CreateNewTable(path));
            Assert.True(t.OpenFile(path));
            t.UseEncoding(Encoding.UTF8);
            // "dmy" lets dates be set as day.month.year, while Read switches to "asis". So
            // 31.12.1999 comes back as 19991231, and an empty date stays empty.
            t.ChangeDateFormat("dmy");
            string memo = string.Concat(Enumerable.Repeat("memo line ", 80));
            string[][] rows = { new[] { "first", "12.5", "31.12.1999", "T", memo }, new[] { "second", "-3", "01.02.2003", "F", "" }, new[] { "third", "0.25", "", "T", "short" } };
            foreach (string[] row in rows)
            {
                t.ClearCurrentRecord();
                // Only the AMOUNT column gets a parsed number. The invariant culture reads "12.5"
                // with a point whatever the machine's culture is.
                for (int i = 0; i < row.Length; i++) { t.SetTextAndNumber(i, row[i], i == 1 ? double.Parse(row[i], System.Globalization.CultureInfo.InvariantCulture) : 0); }
                t.AddRecord(false);
            }
            // Record 1 ("second") is marked deleted, and Read shows it with a leading "*"; the
            // 800-character memo of the first record must come back whole.
            Assert.True(t.MarkRecordDeleted(1));
            t.CloseFile();
            // Type 3 is the one case whose memo field reads back with length 4 instead of 10.
            // AMOUNT values come back with two decimals, as in "-3.00".
            Assert.Equal(new[] { "TEXT C 12.0", "AMOUNT N 10.2", "DAY D 8.0", "OK L 1.0", "NOTE M " + (type == 3 ? 4 : 10) + ".0",
                "first|12.50|19991231|T|" + memo, "*second|-3.00|20030201|F|", "third|0.25||T|short" }, Read(path));
        }
    }
}
