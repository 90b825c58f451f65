/*
 * Builds small workbooks in a fresh temporary folder, converts them to JSON through the
 * command-line program, the asynchronous API and the shared converter, and compares the exact text
 * written. The converter and its options are static state in SharedState, so the constructor
 * resets every option before each test, and the "programs" collection keeps these tests from
 * running at the same time as others in that collection. Run drives the shared converter through
 * its steps in a fixed order: set output, apply an empty command line, prepare, open, convert,
 * close.
 */
extern alias xls2json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;
using xls2json::Spreadsheet;
using Api = xls2json::Converters.xls2jsonAPI;
using State = xls2json::Shared.SharedState;

namespace Tests
{
    /// <summary>
    /// xls2json: workbooks written through the spreadsheet replacement, converted by the program,
    /// through xls2jsonAPI and through XlsToJsonConverter, and the rules of its JSON.
    /// </summary>
    [Collection("programs")]
    public class Xls2JsonTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder and its own
        /// reset of the shared options.
        /// </summary>
        readonly string dir;

        public Xls2JsonTests()
        {
            // The "N" format gives 32 hex digits with no hyphens, so folder names never clash
            // between runs.
            dir = Path.Combine(Path.GetTempPath(), "xls2json-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            // Defaults are loaded first and then overridden explicitly, so settings changed by an
            // earlier theory case do not leak into the next test.
            State.Options.LoadDefaults();
            State.Options.outputType = 0;
            State.Options.spacing = 4;
            State.Options.RecordDelimiter = "LF";
            State.Options.AllInQuotes = false;
            State.Options.QuoteEscape = "\\\"";
            State.Options.dateType = 5;
            State.Options.logical = 1;
            State.Options.firstLine = true;
            State.Options.startRow = 1;
            State.Options.skipZeroes = false;
            State.Options.OutputEncoding = 0;
            State.Options.onDupFile = xls2json::FileActions.ExistingFileAction.overwriteType;
            State.Converter.InvalidIndex = uint.MaxValue;
        }

        public void Dispose()
        {
            // Recursive delete also removes the out and api subfolders with their JSON files.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Sheet People (text with a quote, numbers, a zero, dates, booleans, an empty cell, a
        /// column without a name) and sheet Items (two columns, two rows).
        /// </summary>
        string Book(string ext)
        {
            string path = Path.Combine(dir, "book" + ext);
            // Only ".xls" gives the older format; any other extension writes an xlsx workbook.
            Workbook b = ext == ".xls" ? (Workbook)new XlsWorkbook() : new XlsxWorkbook();
            SheetFormatter date = b.AddFormat();
            date.SetNumberFormat(FormatCode.DateTime);
            Sheet s = b.AddSheet("People");
            string[] head = { "Name", "Count", "Price", "Born", "Active" };
            for (int j = 0; j < head.Length; j++) { s.WriteString(0, j, head[j]); }
            s.WriteString(1, 0, "Ann \"A\"");
            s.WriteNumber(1, 1, 31);
            s.WriteNumber(1, 2, 2.5);
            // Dates are stored as OLE Automation serial numbers with the DateTime format; the
            // expected JSON shows them as date strings.
            s.WriteNumber(1, 3, new DateTime(1990, 3, 7).ToOADate(), date);
            s.WriteBoolean(1, 4, true);
            s.WriteString(2, 0, "Bob");
            // This zero is the value that disappears from Bob's record when skipZeroes is on.
            s.WriteNumber(2, 1, 0);
            s.WriteNumber(2, 2, 10.25);
            s.WriteNumber(2, 3, new DateTime(1981, 12, 24, 13, 5, 9).ToOADate(), date);
            s.WriteBoolean(2, 4, false);
            // Column six has no header, so the expected JSON names it A6 by its position.
            s.WriteString(2, 5, "x");
            Sheet items = b.AddSheet("Items");
            items.WriteString(0, 0, "Code");
            items.WriteString(0, 1, "Qty");
            items.WriteString(1, 0, "X1");
            items.WriteNumber(1, 1, 5);
            items.WriteString(2, 0, "Y2");
            items.WriteNumber(2, 1, 7);
            b.Save(path, false);
            return path;
        }

        void Run(string source)
        {
            BackgroundWorker w = new BackgroundWorker() { WorkerReportsProgress = true };
            State.Options.SetOutput(dir + "/out/");
            State.Options.ApplyCommandLine(new string[0]);
            State.Converter.PrepareRun();
            State.Converter.SourceFile = source;
            // Conversion only runs on an opened source; the assertion stops the test if opening
            // fails.
            Assert.True(State.Converter.TryOpenSource(w));
            State.Converter.RunConversion(w);
            State.Converter.CloseSource();
        }

        string Read(string name)
        {
            return File.ReadAllText(Path.Combine(dir, "out", name));
        }

        [Fact]
        public void ProgramAndApiConvertEverySheet()
        {
            // The program output must contain "Finished!"; with -type=1 each record sits on its
            // own line, and -logical=1 writes Bob's false as 0.
            Assert.Contains("Finished!", Mdb2CsvTests.RunProgram("xls2json", dir, "\"" + Book(".xlsx") + "\" \"" + dir + "/out/\" -type=1 -records=LF -startrow=1 -logical=1 -date=5"));
            Assert.EndsWith("\n{\"Name\":\"Bob\",\"Count\":0,\"Price\":10.25,\"Born\":\"1981-12-24 13:05:09\",\"Active\":0,\"A6\":\"x\"}\n]\n}", Read("People.json"));
            Assert.Equal("{\n\"Items\":[\n{\"Code\":\"X1\",\"Qty\":5},\n{\"Code\":\"Y2\",\"Qty\":7}\n]\n}", Read("Items.json"));

            string book = Book(".xls");
            Directory.CreateDirectory(dir + "/api");
            List<string> outputs = null;
            ManualResetEvent done = new ManualResetEvent(false);
            // The callback copies the list of written files and signals the event, because
            // StartConversion returns before the conversion ends.
            Api api = new Api() { conversionComplete = files => { outputs = new List<string>(files); done.Set(); } };
            Assert.Equal(1, api.StartConversion(new[] { book, dir + "/api/" }));
            Assert.True(Mdb2CsvTests.Wait(done));
            // One file per sheet, listed in sheet order: People, then Items.
            Assert.Equal(new[] { dir + "/api/People.json", dir + "/api/Items.json" }, outputs);
            // The API output uses the compact layout, with no line breaks at all.
            Assert.Equal("{\"Items\":[{\"Code\":\"X1\",\"Qty\":5},{\"Code\":\"Y2\",\"Qty\":7}]}", File.ReadAllText(dir + "/api/Items.json"));
        }

        /// <summary>
        /// The three layouts (pretty printed indents by spacing), names from the first row or
        /// A1, A2, ... for the columns, and the rows skipped before the start row.
        /// </summary>
        [Theory]
        [InlineData(0, 4, "LF", true, 2, "{\"Items\":[{\"Code\":\"Y2\",\"Qty\":7}]}")]
        [InlineData(1, 4, "CR", false, 0, "{\r\"Items\":[\r{\"A1\":\"Code\",\"A2\":\"Qty\"},\r{\"A1\":\"X1\",\"A2\":5},\r{\"A1\":\"Y2\",\"A2\":7}\r]\r}")]
        [InlineData(2, 2, "CRLF", true, 1, "{\r\n  \"Items\":[\r\n    {\r\n      \"Code\":\"X1\",\r\n      \"Qty\":5\r\n    },\r\n    {\r\n      \"Code\":\"Y2\",\r\n      \"Qty\":7\r\n    }\r\n  ]\r\n}")]
        public void LayoutsNamesAndStartRow(int type, int spacing, string records, bool names, int startRow, string json)
        {
            State.Options.outputType = type;
            State.Options.spacing = spacing;
            State.Options.RecordDelimiter = records;
            State.Options.firstLine = names;
            State.Options.startRow = startRow;
            Run(Book(".xlsx"));
            Assert.Equal(json, Read("Items.json"));
        }

        /// <summary>
        /// Text (its quote replaced), numbers, a zero kept or skipped as the box says, dates in
        /// the date layout, booleans in the logical form, an empty cell left out, all in quotes;
        /// numbers keep their point under a culture with a decimal comma.
        /// </summary>
        [Theory]
        [InlineData("de-DE", ".xls", false, false, 5, 1, "{\"People\":[{\"Name\":\"Ann \\\"A\\\"\",\"Count\":31,\"Price\":2.5,\"Born\":\"1990-03-07\",\"Active\":1},{\"Name\":\"Bob\",\"Count\":0,\"Price\":10.25,\"Born\":\"1981-12-24 13:05:09\",\"Active\":0,\"A6\":\"x\"}]}")]
        [InlineData("", ".xlsx", true, true, 9, 2, "{\"People\":[{\"Name\":\"Ann \\\"A\\\"\",\"Count\":\"31\",\"Price\":\"2.5\",\"Born\":\"19900307\",\"Active\":\"True\"},{\"Name\":\"Bob\",\"Price\":\"10.25\",\"Born\":\"19811224 13:05:09\",\"Active\":\"False\",\"A6\":\"x\"}]}")]
        public void CellTypesZeroesAndQuoting(string culture, string ext, bool skipZeroes, bool all, int date, int logical, string json)
        {
            // The culture is restored in finally so that a failed run cannot leave de-DE on this
            // thread for later tests.
            CultureInfo current = Thread.CurrentThread.CurrentCulture;
            // An empty name gives the invariant culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            State.Options.skipZeroes = skipZeroes;
            State.Options.AllInQuotes = all;
            State.Options.dateType = date;
            State.Options.logical = logical;
            try { Run(Book(ext)); }
            finally { Thread.CurrentThread.CurrentCulture = current; }
            // Under de-DE the numbers still use a point. In the second case Bob's zero Count is
            // left out, and numbers and booleans are quoted. dateType 9 writes 19900307, and
            // logical 2 writes True and False.
            Assert.Equal(json, Read("People.json"));
        }
    }
}
