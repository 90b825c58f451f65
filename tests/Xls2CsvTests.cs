/*
 * Checks the reverse direction: workbooks built with the Spreadsheet classes, as .xls or .xlsx,
 * become one CSV file per sheet. Book writes the test workbook, and Run drives the shared
 * converter, collecting progress reports instead of asserting that the source opened. The tests
 * cover delimiters, quoting and escapes, date and boolean formats, the start row, sheet choice,
 * independence from the thread's culture, and failing inputs. The constructor resets the static
 * options to comma fields, LF records, quoted text, doubled quotes, and date and logical formats
 * 0, all of which ApiConvertsEverySheetOfAWorkbook expects. The last test checks that the workbook
 * classes read back what they wrote.
 */
extern alias xls2csv;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;
using xls2csv::Spreadsheet;
using Api = xls2csv::Converters.commonAPI;
using State = xls2csv::Shared.SharedState;

namespace Tests
{
    /// <summary>
    /// xls2csv: workbooks written through the spreadsheet replacement, converted through commonAPI
    /// and XlsToCsvConverter, and the replacement reading back what it wrote.
    /// </summary>
    [Collection("programs")]
    public class Xls2CsvTests : IDisposable
    {
        readonly string dir;

        public Xls2CsvTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "xls2csv-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "out"));
            State.Options.LoadDefaults();
            State.Options.FieldDelimiter = ",";
            State.Options.RecordDelimiter = "LF";
            State.Options.TextInQuotes = true;
            State.Options.AllInQuotes = false;
            State.Options.BackslashEscape = "";
            State.Options.QuoteEscape = "\"\"";
            State.Options.dateType = 0;
            State.Options.logical = 0;
            State.Options.startRow = 0;
            State.Options.OutputEncoding = 0;
            State.Options.onDupFile = xls2csv::FileActions.ExistingFileAction.overwriteType;
            State.Converter.InvalidIndex = uint.MaxValue;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Sheet People (text with a comma, a quote and a backslash, whole and decimal numbers,
        /// dates, booleans, an empty cell) and sheet Items; a third sheet is added and deleted.
        /// </summary>
        string Book(string ext, bool useTempFile)
        {
            string path = Path.Combine(dir, "book" + ext);
            Workbook b = ext == ".xls" ? (Workbook)new XlsWorkbook() : new XlsxWorkbook();
            // Giving the date cells this format is what makes IsDateCell true for them. The values
            // are OLE Automation serials from ToOADate, and the converter prints them as dates,
            // such as 07.03.1990 by default.
            SheetFormatter date = b.AddFormat();
            date.SetNumberFormat(FormatCode.DateTime);
            Sheet s = b.AddSheet("People");
            string[] head = { "Name", "Count", "Price", "Born", "Active", "Note" };
            for (int j = 0; j < head.Length; j++) { s.WriteString(0, j, head[j]); }
            // The comma and the quotes force quoting and escaping of Ann's name. Her Note cell is
            // never written and stays empty, while Bob's "x" still makes the sheet six columns
            // wide.
            s.WriteString(1, 0, "Ann, \"A\"");
            s.WriteNumber(1, 1, 31);
            s.WriteNumber(1, 2, 2.5);
            s.WriteNumber(1, 3, new DateTime(1990, 3, 7).ToOADate(), date);
            s.WriteBoolean(1, 4, true);
            s.WriteString(2, 0, "Bob\\B");
            s.WriteNumber(2, 1, 42);
            s.WriteNumber(2, 2, 10.25);
            s.WriteNumber(2, 3, new DateTime(1981, 12, 24, 13, 5, 9).ToOADate(), date);
            s.WriteBoolean(2, 4, false);
            s.WriteString(2, 5, "x");
            Sheet items = b.AddSheet("Items");
            items.WriteString(0, 0, "Code");
            items.WriteString(1, 0, "X1");
            // "Gone" is added and deleted at index 2, so only People and Items may show up when
            // the workbook is read or converted.
            b.AddSheet("Gone");
            b.DeleteSheet(2);
            // useTempFile is passed through to Save; the tests cover both false and true.
            b.Save(path, useTempFile);
            return path;
        }

        List<string> Run(string source, params string[] sheets)
        {
            List<string> reports = new List<string>();
            BackgroundWorker w = new BackgroundWorker() { WorkerReportsProgress = true };
            w.ProgressChanged += (s, e) => { var p = (xls2csv::Progress.ProgressReport)e.UserState; reports.Add(p.Kind + " " + p.FileName); };
            State.Options.SetOutput(dir + "/out/");
            State.Options.ApplyCommandLine(new string[0]);
            State.Converter.PrepareRun();
            State.Converter.SourceFile = source;
            // An empty sheets list converts every sheet. Names are matched without regard to case,
            // since "people" selects People.
            State.Converter.SelectedTables = sheets;
            // When the source cannot be opened, nothing is converted or closed, and the reports
            // are returned so the CannotOpen report can be checked.
            if (State.Converter.TryOpenSource(w))
            {
                State.Converter.RunConversion(w);
                State.Converter.CloseSource();
            }
            return reports;
        }

        string Read(string name)
        {
            return File.ReadAllText(Path.Combine(dir, "out", name));
        }

        [Fact]
        public void ApiConvertsEverySheetOfAWorkbook()
        {
            string book = Book(".xlsx", false);
            List<string> outputs = null;
            ManualResetEvent done = new ManualResetEvent(false);
            Api api = new Api() { conversionComplete = files => { outputs = new List<string>(files); done.Set(); } };
            Assert.Equal(1, api.StartConversion(new[] { book, dir + "/out/" }));
            Assert.True(Mdb2CsvTests.Wait(done));
            Assert.Equal(new[] { dir + "/out/People.csv", dir + "/out/Items.csv" }, outputs);
            Assert.Equal("\"Name\",\"Count\",\"Price\",\"Born\",\"Active\",\"Note\"\n\"Ann, \"\"A\"\"\",31,2.5,07.03.1990,T,\n\"Bob\\B\",42,10.25,24.12.1981 13:05:09,F,\"x\"\n", Read("People.csv"));
            Assert.Equal("\"Code\"\n\"X1\"\n", Read("Items.csv"));
        }

        [Theory]
        [InlineData(".xls", ";", "CRLF", 5, 2, true, false, "\\\\", "\\\"", "\"Ann, \\\"A\\\"\";31;2.5;1990-03-07;True;\r\n\"Bob\\\\B\";42;10.25;1981-12-24 13:05:09;False;\"x\"\r\n")]
        [InlineData(".xlsx", "TAB", "CR", 9, 3, false, true, "", "\"\"", "\"Ann, \"\"A\"\"\"\t\"31\"\t\"2.5\"\t\"19900307\"\t\"Yes\"\t\"\"\r\"Bob\\B\"\t\"42\"\t\"10.25\"\t\"19811224 13:05:09\"\t\"No\"\t\"x\"\r")]
        [InlineData(".xls", "PIPE", "LF", 1, 1, false, false, "", "", "Ann, \"A\"|31|2.5|03.07.1990|1|\nBob\\B|42|10.25|12.24.1981 13:05:09|0|x\n")]
        public void CellTypesDelimitersQuotingAndFormats(string ext, string fields, string records, int date, int logical, bool quotes, bool all, string bs, string qe, string rows)
        {
            // Date type 5 gives yyyy-MM-dd, 9 gives yyyyMMdd and 1 gives MM.dd.yyyy. Logical 2
            // gives True/False, 3 gives Yes/No and 1 gives 1/0. With AllInQuotes even numbers and
            // the empty cell are quoted, and with no quoting at all the quote inside Ann's name is
            // written unescaped. startRow 1 drops the caption row in every case.
            State.Options.FieldDelimiter = fields;
            State.Options.RecordDelimiter = records;
            State.Options.dateType = date;
            State.Options.logical = logical;
            State.Options.TextInQuotes = quotes;
            State.Options.AllInQuotes = all;
            State.Options.BackslashEscape = bs;
            State.Options.QuoteEscape = qe;
            State.Options.startRow = 1;
            Run(Book(ext, false));
            Assert.Equal(rows, Read("People.csv"));
        }

        [Fact]
        public void NumbersKeepTheirPointUnderACommaCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, yet 10.25 must keep its point. The
            // finally block restores the culture even when Run throws, so later tests see the
            // original one.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { Run(Book(".xlsx", false)); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            Assert.Contains("\n\"Bob\\B\",42,10.25,", Read("People.csv"));
        }

        [Fact]
        public void OnlyTheChosenSheetsConvertFromTheStartRow()
        {
            // Start row 2 skips the caption row and Ann, leaving only Bob. Items is not selected
            // and gets no file.
            State.Options.startRow = 2;
            Run(Book(".xls", true), "people");
            Assert.Equal("\"Bob\\B\",42,10.25,24.12.1981 13:05:09,F,\"x\"\n", Read("People.csv"));
            Assert.False(File.Exists(Path.Combine(dir, "out", "Items.csv")));
        }

        [Fact]
        public void MissingOrDamagedInputIsReportedAndNothingIsWritten()
        {
            string bad = Path.Combine(dir, "bad.xlsx");
            // A text file with an .xlsx name and a missing .xls are both reported as CannotOpen,
            // and neither leaves a file in the output folder. Loading the text file directly
            // throws WorkbookException and leaves a non-empty GetLastError.
            File.WriteAllText(bad, "not a workbook");
            Assert.Contains("CannotOpen " + bad, Run(bad));
            Assert.Contains("CannotOpen " + dir + "/none.xls", Run(dir + "/none.xls"));
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "out")));
            Workbook b = new XlsWorkbook();
            Assert.Throws<WorkbookException>(() => b.Load(bad));
            Assert.NotEqual("", b.GetLastError());
        }

        [Theory]
        [InlineData(".xls", false)]
        [InlineData(".xlsx", true)]
        public void TheReplacementReadsBackWhatItWrote(string ext, bool useTempFile)
        {
            string path = Book(ext, useTempFile);
            // ListSourceItems returns the sheet names in order, without the deleted sheet.
            Assert.Equal(new[] { "People", "Items" }, State.Converter.ListSourceItems(path, false));
            Workbook b = ext == ".xls" ? (Workbook)new XlsWorkbook() : new XlsxWorkbook();
            b.Load(path);
            Sheet s = b.GetSheet(0);
            Assert.Equal(2, b.SheetCount());
            Assert.Equal(3, s.RowCount());
            Assert.Equal(6, s.ColumnCount());
            Assert.Equal(new[] { CellType.type_string, CellType.type_number, CellType.type_number, CellType.type_number, CellType.type_boolean, CellType.type_empty },
                new[] { s.GetCellType(1, 0), s.GetCellType(1, 1), s.GetCellType(1, 2), s.GetCellType(1, 3), s.GetCellType(1, 4), s.GetCellType(1, 5) });
            Assert.Equal("Ann, \"A\"", s.GetString(1, 0));
            Assert.Equal(10.25, s.GetNumber(2, 2));
            Assert.False(s.GetBoolean(2, 4));
            Assert.False(s.IsDateCell(2, 2));
            Assert.True(s.IsDateCell(2, 3));
            int[] t = new int[7];
            // Bob's date serial decodes to 1981-12-24 13:05:09, with 0 in the seventh slot.
            b.DecodeDateTime(s.GetNumber(2, 3), ref t[0], ref t[1], ref t[2], ref t[3], ref t[4], ref t[5], ref t[6]);
            Assert.Equal(new[] { 1981, 12, 24, 13, 5, 9, 0 }, t);
            // Reading a text cell as a number throws WorkbookException instead of returning a
            // value.
            Assert.Throws<WorkbookException>(() => s.GetNumber(1, 0));
        }
    }
}
