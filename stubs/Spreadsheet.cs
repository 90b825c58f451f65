// Stand-in for the spreadsheet library that was merged into the product and cannot be had,
// written for this project. It holds only the types and members that mdb2xls, xls2csv
// and xls2json call, and hands the real reading and writing on to the NuGet package NPOI
// 2.4.1: .xls through HSSF, .xlsx and .xlsm through XSSF.
//
// Every failure (a file that cannot be read or written, a cell read as the wrong type) throws
// WorkbookException; GetLastError gives its text. SetConversion takes its two values and checks
// nothing; ConverterDefaults' two values are empty. Compiled into each XLS program.

using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Spreadsheet
{
    /// <summary>
    /// type_empty is a cell that holds nothing (none, blank or an error value); a formula cell has
    /// the type of its cached result.
    /// </summary>
    public enum CellType { type_empty, type_number, type_string, type_boolean }

    public enum FormatCode { DateTime }

    public class WorkbookException : Exception
    {
        public WorkbookException(string message) : base(message) { }
    }

    /// <summary>
    /// The pair SetConversion takes; the product holds no value for it.
    /// </summary>
    public static class ConverterDefaults
    {
        public static string convert_date_time = "";
        public static string convert_raw_numbers = "";
    }

    /// <summary>
    /// A workbook, empty until Load; XlsWorkbook and XlsxWorkbook choose the file format.
    /// </summary>
    public abstract class Workbook
    {
        internal IWorkbook book;
        string lastError = "";

        protected Workbook() { book = Create(null); }

        protected abstract IWorkbook Create(Stream s);

        /// <summary>
        /// Runs f; any failure is kept as the last error and thrown as WorkbookException.
        /// </summary>
        internal T Call<T>(Func<T> f)
        {
            try
            {
                return f();
            }
            catch (Exception e)
            {
                lastError = e.Message;
                throw new WorkbookException(e.Message);
            }
        }

        public void SetConversion(string name, string key) { }

        /// <summary>
        /// Reads the whole file into memory, so the same path can be saved to later.
        /// </summary>
        public bool Load(string path)
        {
            return Call(() => { using (MemoryStream s = new MemoryStream(File.ReadAllBytes(path))) { book = Create(s); } return true; });
        }

        /// <summary>
        /// Loads through a copy of the file in tempFile, which is deleted afterwards.
        /// </summary>
        public bool LoadWithTempFile(string path, string tempFile)
        {
            Call(() => { File.Copy(path, tempFile, true); return true; });
            try { return Load(tempFile); }
            finally { File.Delete(tempFile); }
        }

        /// <summary>
        /// With useTempFile the workbook is written to a temporary file first and then copied
        /// over path, so a failed write leaves an existing file as it was. Only the bytes are
        /// copied: path does not take the temporary file's owner-only mode.
        /// </summary>
        public bool Save(string path, bool useTempFile)
        {
            return Call(() =>
            {
                string file = useTempFile ? Path.GetTempFileName() : path;
                using (FileStream s = File.Create(file)) { book.Write(s); }
                if (useTempFile) { File.WriteAllBytes(path, File.ReadAllBytes(file)); File.Delete(file); }
                return true;
            });
        }

        public int SheetCount() { return book.NumberOfSheets; }

        public Sheet GetSheet(int index) { return Call(() => new Sheet(this, book.GetSheetAt(index))); }

        public Sheet AddSheet(string name) { return Call(() => new Sheet(this, book.CreateSheet(name))); }

        public void DeleteSheet(int index) { Call(() => { book.RemoveSheetAt(index); return true; }); }

        public SheetFormatter AddFormat() { return new SheetFormatter(book, book.CreateCellStyle()); }

        /// <summary>
        /// A date number (days since 1900, the fraction the time of day) to its parts.
        /// </summary>
        public void DecodeDateTime(double value, ref int year, ref int month, ref int day, ref int hour, ref int minute, ref int second, ref int msec)
        {
            DateTime d = Call(() => DateUtil.GetJavaDate(value));
            year = d.Year; month = d.Month; day = d.Day;
            hour = d.Hour; minute = d.Minute; second = d.Second; msec = d.Millisecond;
        }

        public string GetLastError() { return lastError; }
    }

    public class XlsWorkbook : Workbook
    {
        protected override IWorkbook Create(Stream s) { return s == null ? new HSSFWorkbook() : new HSSFWorkbook(s); }
    }

    public class XlsxWorkbook : Workbook
    {
        protected override IWorkbook Create(Stream s) { return s == null ? new XSSFWorkbook() : new XSSFWorkbook(s); }
    }

    /// <summary>
    /// A cell format; SetNumberFormat(FormatCode.DateTime) shows a number as a date and time.
    /// </summary>
    public class SheetFormatter
    {
        readonly IWorkbook book;
        internal readonly ICellStyle style;

        internal SheetFormatter(IWorkbook book, ICellStyle style) { this.book = book; this.style = style; }

        public void SetNumberFormat(FormatCode code)
        {
            style.DataFormat = book.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
        }
    }

    /// <summary>
    /// One sheet; rows and columns count from 0, and RowCount / ColumnCount are one past the last
    /// row / column that holds a cell.
    /// </summary>
    public class Sheet
    {
        readonly Workbook owner;
        readonly ISheet sheet;
        int columns = -1;

        internal Sheet(Workbook owner, ISheet sheet) { this.owner = owner; this.sheet = sheet; }

        public string GetName() { return sheet.SheetName; }

        public int RowCount() { return sheet.PhysicalNumberOfRows == 0 ? 0 : sheet.LastRowNum + 1; }

        /// <summary>
        /// Counted once and then kept up to date by the writes, since callers ask for it per cell.
        /// </summary>
        public int ColumnCount()
        {
            if (columns < 0)
            {
                columns = 0;
                System.Collections.IEnumerator rows = sheet.GetRowEnumerator();
                while (rows.MoveNext()) { columns = Math.Max(columns, (int)((IRow)rows.Current).LastCellNum); }
            }
            return columns;
        }

        ICell cell(int row, int col)
        {
            IRow r = sheet.GetRow(row);
            return r == null ? null : r.GetCell(col);
        }

        ICell newCell(int row, int col)
        {
            IRow r = sheet.GetRow(row) ?? sheet.CreateRow(row);
            columns = Math.Max(ColumnCount(), col + 1);
            return r.GetCell(col) ?? r.CreateCell(col);
        }

        public CellType GetCellType(int row, int col)
        {
            ICell c = cell(row, col);
            if (c == null) { return CellType.type_empty; }
            NPOI.SS.UserModel.CellType t = c.CellType == NPOI.SS.UserModel.CellType.Formula ? c.CachedFormulaResultType : c.CellType;
            switch (t)
            {
                case NPOI.SS.UserModel.CellType.Numeric: return CellType.type_number;
                case NPOI.SS.UserModel.CellType.String: return CellType.type_string;
                case NPOI.SS.UserModel.CellType.Boolean: return CellType.type_boolean;
                default: return CellType.type_empty;
            }
        }

        public bool IsDateCell(int row, int col)
        {
            return GetCellType(row, col) == CellType.type_number && DateUtil.IsCellDateFormatted(cell(row, col));
        }

        public double GetNumber(int row, int col) { return owner.Call(() => cell(row, col).NumericCellValue); }

        /// <summary>
        /// A cell that is not there reads as "", as xls2json's names from the first row expect.
        /// </summary>
        public string GetString(int row, int col) { return owner.Call(() => cell(row, col) == null ? "" : cell(row, col).StringCellValue); }

        public bool GetBoolean(int row, int col) { return owner.Call(() => cell(row, col).BooleanCellValue); }

        public void WriteString(int row, int col, string value) { owner.Call(() => { newCell(row, col).SetCellValue(value); return true; }); }

        public void WriteNumber(int row, int col, double value) { owner.Call(() => { newCell(row, col).SetCellValue(value); return true; }); }

        public void WriteNumber(int row, int col, double value, SheetFormatter format)
        {
            owner.Call(() => { ICell c = newCell(row, col); c.SetCellValue(value); c.CellStyle = format.style; return true; });
        }

        public void WriteBoolean(int row, int col, bool value) { owner.Call(() => { newCell(row, col).SetCellValue(value); return true; }); }
    }
}
