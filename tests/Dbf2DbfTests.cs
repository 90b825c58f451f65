/*
 * Tests dbf2dbf on one source table that the constructor writes for each test. The table is type
 * 0, with one field each of C, N, D, L and M, and holds three code page 1251 records, the last
 * marked deleted. Header byte 29 is set to a known value. Tests convert the table through the
 * executable, through dbf2dbfAPI, or by driving the shared static converter on the test thread,
 * then read the result with Read or with Python's dbfread. The constructor also resets the shared
 * options, and the "programs" collection keeps these tests from running in parallel with others
 * that use that static state.
 */
extern alias dbf2dbf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;
using State = dbf2dbf::Shared.SharedState;
using DbfTable = dbf2dbf::DbfApi.DbfTable;
using Api = dbf2dbf::Converters.dbf2dbfAPI;

namespace Tests
{
    /// <summary>
    /// dbf2dbf: a dBase III table with memo and a deleted last record, converted by the program
    /// and through dbf2dbfAPI, and the rules of the type, field and header changes.
    /// </summary>
    [Collection("programs")]
    public class Dbf2DbfTests : IDisposable
    {
        /// <summary>
        /// Ten characters repeated 30 times make a 300-character memo, longer than the 255
        /// characters a memo-to-text conversion keeps.
        /// </summary>
        static readonly string Memo = string.Concat(Enumerable.Repeat("memo-text.", 30));
        /// <summary>
        /// Fields and Records are the exact lines Read gives for the source, so a round trip can be
        /// compared with their concatenation.
        /// </summary>
        static readonly string[] Fields = { "NAME C 12.0", "QTY N 5.0", "PRICE N 8.3", "BORN D 8.0", "OK L 1.0", "NOTES M 10.0" };
        /// <summary>
        /// "Иван" needs code page 1251, and "Gone" is the record the constructor marks deleted.
        /// </summary>
        static readonly string[] Records = { "Иван|3|12.250|19900307|T|" + Memo, "Ann|42|0.500|19811224|F|short", "Gone|7|1.750|20000101|T|gone" };
        readonly string dir;
        readonly string source;

        public Dbf2DbfTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "dbf2dbf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            source = Path.Combine(dir, "in.dbf");
            DbfTable t = new DbfTable();
            t.BeginNewTableWith(0, 0, "");
            t.AddFieldDef("NAME", 'C', 12);
            t.AddFieldDef("QTY", 'N', 5);
            t.AddFieldDef("PRICE", 'N', 8, 3);
            t.AddFieldDef("BORN", 'D', 8);
            t.AddFieldDef("OK", 'L', 1);
            t.AddFieldDef("NOTES", 'M', 10);
            Assert.True(t.CreateNewTable(source));
            Assert.True(t.OpenFile(source));
            t.UseEncoding(Encoding.GetEncoding(1251));
            foreach (string r in Records)
            {
                string[] v = r.Split('|');
                for (int i = 0; i < v.Length; i++) { t.SetTextAndNumber(i, v[i], 0); }
                t.AddRecord(false);
            }
            // Index 2 is the third record, "Gone".
            t.MarkRecordDeleted(2);
            // Header byte 29 gets 0x65, so SkipDeletedDropsTheRecordAndTheHeaderOverrides can tell
            // a byte copied from the source from an overridden one.
            t.SetByteAt(29, 0x65);
            t.CloseFile();
            State.Options.LoadDefaults();
            // With both encodings at 1251, text passes unchanged unless a test changes
            // OutputEncoding. The settings below turn off every type, length, deletion and header
            // change.
            State.Options.InputEncoding = 1251;
            State.Options.OutputEncoding = 1251;
            State.Options.outputType = 0;
            State.Options.allCharacter = false;
            State.Options.memoCharacter = false;
            State.Options.maxCharLen = 0;
            State.Options.skipDeleted = false;
            State.Options.fieldTypes = new string[0];
            State.Options.headerBytes = new string[0];
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Converts as the window and commonAPI do, on this thread, into dir/folder/.
        /// </summary>
        string Run(string input, string folder)
        {
            BackgroundWorker w = new BackgroundWorker() { WorkerReportsProgress = true };
            // Each run writes into its own folder under dir. A table converted into "mid" can then
            // be converted again into "out" without the output overwriting its input, since the
            // output keeps the input's name, in.dbf.
            State.Options.SetOutput(Path.Combine(dir, folder) + "/");
            State.Options.ApplyCommandLine(new string[0]);
            State.Converter.PrepareRun();
            State.Converter.SourceFile = input;
            // TryOpenSource must succeed before RunConversion, and CloseSource releases the source
            // afterwards.
            Assert.True(State.Converter.TryOpenSource(w));
            State.Converter.RunConversion(w);
            State.Converter.CloseSource();
            return Path.Combine(dir, folder, "in.dbf");
        }

        /// <summary>
        /// Each field as "NAME T length.decimals", then each record's texts joined by "|".
        /// </summary>
        static List<string> Read(string dbf, int codePage = 1251)
        {
            List<string> lines = new List<string>();
            DbfTable t = new DbfTable();
            Assert.True(t.OpenFile(dbf));
            // codePage defaults to 1251, the source's; TextIsRecodedToTheOutputCodePage passes 866
            // to read a recoded output.
            t.UseEncoding(Encoding.GetEncoding(codePage));
            for (int i = 0; i < t.GetFieldCount(); i++) { lines.Add(t.GetFieldName(i) + " " + t.GetFieldType(i) + " " + t.GetFieldLength(i) + "." + t.GetFieldDecimal(i)); }
            for (int r = 0; r < t.RecordCount(); r++)
            {
                t.LoadRecord(r);
                lines.Add((t.IsCurrentRecordDeleted() ? "*" : "") + string.Join("|", Enumerable.Range(0, t.GetFieldCount()).Select(i => t.GetText(i))));
            }
            t.CloseFile();
            return lines;
        }

        [Fact]
        public void ProgramConvertsATableThatAnotherReaderReadsAndLogsAMissingOne()
        {
            // The converters.ini in the working folder turns on skipDeleted for the program, and
            // the read below lists only the two live records.
            File.WriteAllText(Path.Combine(dir, "converters.ini"), "[dbf2dbf]\nskipDeleted=1\n");
            // The missing none.dbf comes first. The log must name it and still reach "Finished!",
            // so one failed input does not stop the rest.
            string log = Mdb2CsvTests.RunProgram("dbf2dbf", dir, "\"" + dir + "/none.dbf\" \"" + source + "\" \"" + dir + "/out/\" -type=2 -incharset=1251 -outcharset=1251");
            Assert.Contains("Cannot open: " + dir + "/none.dbf", log);
            Assert.Contains("Finished!", log);
            string script = "import dbfread,json,sys\nt=dbfread.DBF(sys.argv[1],encoding='cp1251')\nprint(hex(t.header.dbversion))\nprint(json.dumps([[f.name,f.type,f.length,f.decimal_count] for f in t.fields]))\nfor r in t: print(json.dumps(list(r.values()),default=str,ensure_ascii=False))";
            string[] read = Mdb2CsvTests.RunPython(script, "\"" + dir + "/out/in.dbf\"");
            // 0xf5 is the version byte for type 2, as in TableTypeChangesWithItsMemoFileAndBack.
            // dbfread decodes the Cyrillic name and the 300-character memo with cp1251.
            Assert.Equal(new[] { "0xf5",
                "[[\"NAME\", \"C\", 12, 0], [\"QTY\", \"N\", 5, 0], [\"PRICE\", \"N\", 8, 3], [\"BORN\", \"D\", 8, 0], [\"OK\", \"L\", 1, 0], [\"NOTES\", \"M\", 10, 0]]",
                "[\"Иван\", 3, 12.25, \"1990-03-07\", true, \"" + Memo + "\"]",
                "[\"Ann\", 42, 0.5, \"1981-12-24\", false, \"short\"]" }, read);
        }

        [Fact]
        public void ApiConverts()
        {
            string[] outputs = null;
            ManualResetEvent done = new ManualResetEvent(false);
            Api api = new Api() { conversionComplete = files => { outputs = files; done.Set(); } };
            // -type=4 chooses the type whose version byte is 0x30, which is 48, checked in the
            // output's first byte.
            Assert.Equal(1, api.StartConversion(new[] { source, dir + "/out/", "-type=4" }));
            Assert.True(Mdb2CsvTests.Wait(done));
            Assert.Equal(new[] { dir + "/out/in.dbf" }, outputs);
            Assert.Equal(48, File.ReadAllBytes(outputs[0])[0]);
        }

        /// <summary>
        /// Each type writes its own version byte and memo file, and reads back to dBase III as the
        /// source was; Auto keeps the source's type. Deleted records are copied unmarked.
        /// </summary>
        [Theory]
        [InlineData(0, 0x83, ".dbt")]
        [InlineData(2, 0xF5, ".fpt")]
        [InlineData(3, 0x8B, ".dbt")]
        [InlineData(4, 0x30, ".fpt")]
        [InlineData(5, 0xE5, ".smt")]
        [InlineData(6, 0x8C, ".dbt")]
        public void TableTypeChangesWithItsMemoFileAndBack(int outputType, int version, string memoFile)
        {
            State.Options.outputType = outputType;
            Directory.CreateDirectory(Path.Combine(dir, "mid"));
            // The first run converts into "mid" with the tested type. The second converts that
            // back with type 1 into "out", and the lines must equal the source's, including "Gone"
            // without a "*" mark.
            string mid = Run(source, "mid");
            Assert.Equal(version, File.ReadAllBytes(mid)[0]);
            // The memo file sits beside the table with the same name and the type's extension,
            // such as in.fpt.
            Assert.True(File.Exists(Path.ChangeExtension(mid, memoFile)));
            State.Options.outputType = 1;
            Assert.Equal(Fields.Concat(Records), Read(Run(mid, "out")));
        }

        [Theory]
        [InlineData(false, 0, "NAME C 12.0,QTY N 5.0,PRICE N 8.3,BORN D 8.0,OK L 1.0,NOTES C 255.0", 255)]
        [InlineData(false, 20, "NAME C 12.0,QTY N 5.0,PRICE N 8.3,BORN D 8.0,OK L 1.0,NOTES C 20.0", 20)]
        [InlineData(true, 0, "NAME C 12.0,QTY C 5.0,PRICE C 8.0,BORN C 8.0,OK C 1.0,NOTES M 10.0", 300)]
        public void MemoOrAllFieldsToCharacter(bool allCharacter, int maxCharLen, string fields, int memoLength)
        {
            State.Options.allCharacter = allCharacter;
            // memoCharacter is the opposite of allCharacter, so each case tries only one of the
            // two changes.
            State.Options.memoCharacter = !allCharacter;
            State.Options.maxCharLen = maxCharLen;
            List<string> read = Read(Run(source, "out"));
            Assert.Equal(fields, string.Join(",", read.Take(6)));
            // The prefix "Иван|3|12.250|19900307|T|" is 25 characters, so Substring keeps the
            // memo's first memoLength characters: 255 with no limit and 20 with maxCharLen 20. All
            // 300 remain when the memo stays M while the other fields become C, PRICE losing its
            // decimals as C 8.0.
            Assert.Equal(Records[0].Substring(0, 25 + memoLength), read[6]);
        }

        [Fact]
        public void NamedTypeOverridesSetTypeAndSizeWhenTheLengthParses()
        {
            // Names match without regard to case, so "qty" and "name" set both type and size.
            // "born=C(x.2)" changes only the type and keeps length 8, because "x" does not parse.
            // "price" without "=" changes nothing.
            State.Options.fieldTypes = new[] { "qty=N(7.2)", "name=C(3)", "born=C(x.2)", "price" };
            List<string> read = Read(Run(source, "out"));
            Assert.Equal(new[] { "NAME C 3.0", "QTY N 7.2", "PRICE N 8.3", "BORN C 8.0", "OK L 1.0", "NOTES M 10.0" }, read.Take(6));
            // NAME cut to 3 gives "Ива", and QTY as N 7.2 shows 3 as "3.00".
            Assert.Equal("Ива|3.00|12.250|19900307|T|" + Memo, read[6]);
        }

        /// <summary>
        /// Header overrides (hex offset = hex value) go in with the last source record, so a skipped
        /// last record leaves byte 29 as copied from the source.
        /// </summary>
        [Theory]
        [InlineData(false, 3, 0xC9)]
        [InlineData(true, 2, 0x65)]
        public void SkipDeletedDropsTheRecordAndTheHeaderOverrides(bool skipDeleted, int records, int byte29)
        {
            State.Options.skipDeleted = skipDeleted;
            // "1D=C9" sets header offset 0x1D, which is 29, to 0xC9; the entry without a value and
            // the one with a non-hex offset do not stop the run.
            State.Options.headerBytes = new[] { "1D=C9", "1E", "zz=01" };
            string output = Run(source, "out");
            Assert.Equal(records, Read(output).Count - 6);
            // Without skipDeleted, byte 29 is 0xC9. With it, the deleted last record is dropped,
            // the override is never written and the source's 0x65 remains. Read's count minus the
            // 6 field lines gives the record count.
            Assert.Equal(byte29, File.ReadAllBytes(output)[29]);
        }

        /// <summary>
        /// A run left cancelled by the last one's existing-file question still converts.
        /// </summary>
        [Fact]
        public void RunAfterACancelledOneConvertsEveryRecord()
        {
            State.Converter.IsCancelled = true;
            // 9 lines are the 6 fields plus all 3 records, so the leftover cancel flag does not
            // stop the new run.
            Assert.Equal(9, Read(Run(source, "out")).Count);
        }

        /// <summary>
        /// The DBF preview shows a table, and then nothing once another file fails to open.
        /// </summary>
        [Fact]
        public void PreviewEmptiesItsGridWhenTheNextFileFails()
        {
            var preview = new dbf2dbf::DbfViewer.PreviewForm();
            // viewGrid is private, so reflection reads it to check the rows and columns the
            // preview shows.
            var grid = (System.Windows.Forms.DataGridView)typeof(dbf2dbf::DbfViewer.PreviewForm).GetField("viewGrid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(preview);
            preview.LoadFile(source);
            // The grid has 3 rows, the deleted record included, and 6 columns, one per field.
            Assert.Equal(new[] { 3, 6 }, new[] { grid.RowCount, grid.ColumnCount });
            preview.LoadFile(dir + "/none.dbf");
            // After a file that cannot be opened the grid is emptied, not left showing the
            // previous table.
            Assert.Equal(new[] { 0, 0 }, new[] { grid.RowCount, grid.ColumnCount });
            preview.Dispose();
        }

        [Fact]
        public void TextIsRecodedToTheOutputCodePage()
        {
            // Only the output code page changes. Reading the output with 866 must give the same
            // Cyrillic text, so the converter recoded the text instead of copying its bytes.
            State.Options.OutputEncoding = 866;
            Assert.Equal("Иван|3|12.250|19900307|T|" + Memo, Read(Run(source, "out"), 866)[6]);
        }
    }
}
