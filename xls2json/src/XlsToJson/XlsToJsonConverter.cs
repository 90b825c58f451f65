namespace XlsToJson
{
    class XlsToJsonConverter : Conversion.ConverterBase
    {
        Spreadsheet.Workbook workbook;
        Spreadsheet.Sheet sheet;
        System.IO.StreamWriter writer;

        public override string GetVersion()
        {
            return "3.45";
        }

        public override string GetProductCode()
        {
            return "xls2jsn";
        }

        public override string GetConverterName()
        {
            return "XLS to JSON Converter";
        }

        public override System.Collections.Generic.List<string> ListSourceItems(string path, bool useLoaded)
        {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            if (useLoaded)
            {
                try
                {
                    for (int index = 0; index < workbook.SheetCount(); index++)
                    {
                        Spreadsheet.Sheet loadedSheet = workbook.GetSheet(index);
                        names.Add(loadedSheet.GetName());
                    }
                    return names;
                }
                catch (Spreadsheet.WorkbookException)
                {
                    names.Clear();
                }
            }

            Spreadsheet.Workbook reader = null;
            try
            {
                string extension = System.IO.Path.GetExtension(path).ToLower();
                if (extension == ".xls")
                {
                    reader = new Spreadsheet.XlsWorkbook();
                }
                else
                {
                    reader = new Spreadsheet.XlsxWorkbook();
                }
                try
                {
                    if (System.IntPtr.Size == 4)
                    {
                        reader.LoadWithTempFile(path, System.IO.Path.GetTempFileName());
                    }
                    else
                    {
                        reader.Load(path);
                    }

                    for (int index = 0; index < reader.SheetCount(); index++)
                    {
                        Spreadsheet.Sheet readSheet = reader.GetSheet(index);
                        names.Add(readSheet.GetName());
                    }
                }
                catch (Spreadsheet.WorkbookException)
                {
                    reader = null;
                }
            }
            catch (System.Exception)
            {
            }

            return names;
        }

        public override bool OpenSource(System.ComponentModel.BackgroundWorker worker)
        {
            try
            {
                string extension = System.IO.Path.GetExtension(SourceFile).ToLower();
                if (extension == ".xls")
                {
                    workbook = new Spreadsheet.XlsWorkbook();
                }
                else
                {
                    workbook = new Spreadsheet.XlsxWorkbook();
                }

                workbook.SetConversion(Spreadsheet.ConverterDefaults.convert_date_time, Spreadsheet.ConverterDefaults.convert_raw_numbers);
                try
                {
                    worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Loading, 0, SourceFile, ""));
                    if (System.IntPtr.Size == 4)
                    {
                        workbook.LoadWithTempFile(SourceFile, System.IO.Path.GetTempFileName());
                    }
                    else
                    {
                        workbook.Load(SourceFile);
                    }
                }
                catch (Spreadsheet.WorkbookException)
                {
                    workbook = null;
                    sheet = null;
                    return false;
                }
            }
            catch (System.Exception)
            {
                sheet = null;
                workbook = null;
                return false;
            }

            return true;
        }

        public override bool CloseSource()
        {
            workbook = null;
            sheet = null;
            return true;
        }

        bool OpenWriter(System.ComponentModel.BackgroundWorker worker)
        {
            try
            {
                var encoding = Shared.SharedState.Options.GetEncoding(Shared.SharedState.Options.OutputEncoding);
                if (encoding.CodePage == 65001)
                {
                    encoding = new System.Text.UTF8Encoding(false);
                }

                writer = new System.IO.StreamWriter(OutputFile, true, encoding);
                writer.AutoFlush = true;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        bool CloseWriter(System.ComponentModel.BackgroundWorker worker)
        {
            try
            {
                writer.Flush();
                writer.Close();
                writer = null;
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        public override string ResolveOutputPath(string name)
        {
            return name;
        }

        public override bool RunDefaultConversion(System.ComponentModel.BackgroundWorker worker)
        {
            System.IO.FileInfo inputFile = new System.IO.FileInfo(SourceFile);
            long inputLength = inputFile.Length;
            ProgressTotal = 100;
            worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.SetMaximum, ProgressTotal, "", ""));
            if (!OpenWriter(worker))
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotCreate, 0, OutputFile, ""));
                return false;
            }

            worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Step, 0, "", ""));
            if (!CloseWriter(worker))
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotSave, 0, OutputFile, ""));
                return false;
            }
            if (!IsCancelled)
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Done, 0, OutputFile, ""));
            }

            return true;
        }

        public override bool ConvertTable(System.ComponentModel.BackgroundWorker worker)
        {
            if (!SelectSheet())
            {
                return false;
            }

            ProgressTotal = 100;
            worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.SetMaximum, ProgressTotal, "", ""));
            if (!OpenWriter(worker))
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotCreate, 0, OutputFile, ""));
                return false;
            }

            int percent = 0;
            int lastPercent = -1;
            uint rowCount = System.Math.Min((uint)sheet.RowCount(), InvalidIndex);
            RecordCount = 0;
            switch (Shared.SharedState.Options.outputType)
            {
                default:
                    writer.Write("{");
                    writer.Write("\"" + CurrentTable + "\":[");
                    break;
                case 1:
                    writer.Write("{");
                    writer.Write(NewLine());
                    writer.Write("\"" + CurrentTable + "\":[");
                    writer.Write(NewLine());
                    break;
                case 2:
                    writer.Write("{");
                    writer.Write(NewLine());
                    writer.Write(Indent(1));
                    writer.Write("\"" + CurrentTable + "\":[");
                    writer.Write(NewLine());
                    break;
            }

            for (int row = Shared.SharedState.Options.startRow; row < rowCount && !IsCancelled; row++)
            {
                percent = (int)(100d * row / sheet.RowCount());
                if (lastPercent != percent)
                {
                    worker.ReportProgress(percent, new Progress.ProgressReport(Progress.ProgressKind.Step, percent, "", ""));
                    lastPercent = percent;
                }

                switch (Shared.SharedState.Options.outputType)
                {
                    default:
                        writer.Write("{");
                        break;
                    case 1:
                        writer.Write("{");
                        break;
                    case 2:
                        writer.Write(Indent(2));
                        writer.Write("{");
                        writer.Write(NewLine());
                        break;
                }

                string line = "";
                for (int column = 0; column < sheet.ColumnCount(); column++)
                {
                    string value = "";
                    Spreadsheet.CellType cellType = sheet.GetCellType(row, column);
                    bool quoted = cellType == Spreadsheet.CellType.type_string;

                    try
                    {
                        switch (cellType)
                        {
                            case Spreadsheet.CellType.type_number:

                                if (sheet.IsDateCell(row, column))
                                {
                                    quoted = true;
                                    int year = 0;
                                    int month = 0;
                                    int day = 0;
                                    int hour = 0;
                                    int minute = 0;
                                    int second = 0;
                                    int millisecond = 0;
                                    workbook.DecodeDateTime(sheet.GetNumber(row, column), ref year, ref month, ref day, ref hour, ref minute, ref second, ref millisecond);
                                    value = FormatDateTime(year, month, day, hour, minute, second);
                                }
                                else
                                {
                                    double number = sheet.GetNumber(row, column);
                                    if (number == 0.0 && Shared.SharedState.Options.skipZeroes)
                                    {
                                        continue;
                                    }

                                    value = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                }

                                break;
                            case Spreadsheet.CellType.type_string:

                                value = sheet.GetString(row, column);
                                break;
                            case Spreadsheet.CellType.type_boolean:

                                value = Shared.SharedState.Options.FormatLogical(sheet.GetBoolean(row, column));
                                break;
                        }
                    }
                    catch (Spreadsheet.WorkbookException)
                    {
                    }

                    if (value == "")
                    {
                        continue;
                    }

                    value = FormatValue(value, quoted);
                    if (value == "")
                    {
                        continue;
                    }

                    if (line != "")
                    {
                        line = line + Separator;
                    }

                    switch (Shared.SharedState.Options.outputType)
                    {
                        default:
                            line = line + "\"" + ColumnName(column) + "\":" + value;
                            continue;
                        case 1:
                            line = line + "\"" + ColumnName(column) + "\":" + value;
                            continue;
                        case 2:
                            break;
                    }

                    if (line != "")
                    {
                        line = line + NewLine();
                    }

                    line = line + Indent(3);
                    line = line + "\"" + ColumnName(column) + "\":" + value;
                }

                writer.Write(line);
                switch (Shared.SharedState.Options.outputType)
                {
                    default:
                        writer.Write("}");
                        if (row + 1 < rowCount)
                        {
                            writer.Write(",");
                        }

                        break;
                    case 1:
                        writer.Write("}");
                        if (row + 1 < rowCount)
                        {
                            writer.Write(",");
                        }

                        writer.Write(NewLine());
                        break;
                    case 2:
                        writer.Write(NewLine());
                        writer.Write(Indent(2));
                        writer.Write("}");
                        if (row + 1 < rowCount)
                        {
                            writer.Write(",");
                        }

                        writer.Write(NewLine());
                        break;
                }

                RecordCount = RecordCount + 1;
            }

            switch (Shared.SharedState.Options.outputType)
            {
                default:
                    writer.Write("]");
                    break;
                case 1:
                    writer.Write("]");
                    writer.Write(NewLine());
                    break;
                case 2:
                    writer.Write(Indent(1));
                    writer.Write("]");
                    writer.Write(NewLine());
                    break;
            }

            writer.Write("}");
            if (!CloseWriter(worker))
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.CannotSave, 0, OutputFile, ""));
                return false;
            }
            if (!IsCancelled)
            {
                worker.ReportProgress(0, new Progress.ProgressReport(Progress.ProgressKind.Done, 0, OutputFile, ""));
            }

            return true;
        }

        string NewLine()
        {
            string lineBreak = "";
            if (Shared.SharedState.Options.RecordDelimiter == "CR")
            {
                lineBreak += "\r";
            }
            else if (Shared.SharedState.Options.RecordDelimiter == "LF")
            {
                lineBreak += "\n";
            }
            else if (Shared.SharedState.Options.RecordDelimiter == "CRLF")
            {
                lineBreak += "\r\n";
            }

            return lineBreak;
        }

        string Indent(int level)
        {
            string spaces = "";
            for (int index = 0; index < level * Shared.SharedState.Options.spacing; index++)
            {
                spaces += " ";
            }

            return spaces;
        }

        string ColumnName(int column)
        {
            if (Shared.SharedState.Options.firstLine)
            {
                string header = sheet.GetString(0, column);
                if (header != "")
                {
                    if (Shared.SharedState.Options.QuoteEscape.Length > 0)
                    {
                        header = header.Replace("\"", Shared.SharedState.Options.QuoteEscape);
                    }
                    return header;
                }
            }

            return "A" + (column + 1).ToString();
        }

        bool SelectSheet()
        {
            sheet = null;
            int index;
            for (index = 0; index < workbook.SheetCount(); index++)
            {
                Spreadsheet.Sheet candidate = workbook.GetSheet(index);
                if (candidate.GetName() == CurrentTable)
                {
                    sheet = workbook.GetSheet(index);
                    break;
                }
            }

            return sheet != null;
        }

        string FormatValue(string value, bool quoted)
        {
            value = Shared.SharedState.Options.ConvertText(value);
            value = Shared.SharedState.Options.CleanText(value);
            if (Shared.SharedState.Options.QuoteEscape.Length > 0)
            {
                value = value.Replace("\"", Shared.SharedState.Options.QuoteEscape);
            }

            if (Shared.SharedState.Options.AllInQuotes || quoted)
            {
                value = "\"" + value + "\"";
            }

            return value;
        }
    }
}
namespace Converters.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceManager;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManagerInstance
        {
            get
            {
                if (object.ReferenceEquals(resourceManager, null))
                {
                    System.Resources.ResourceManager manager = new System.Resources.ResourceManager("Converters.Properties.Resources", typeof(Resources).Assembly);
                    resourceManager = manager;
                }

                return resourceManager;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            set
            {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap spinner
        {
            get
            {
                object resource = ResourceManagerInstance.GetObject("spinner", resourceCulture);
                return (System.Drawing.Bitmap)resource;
            }
        }

        internal static System.Drawing.Bitmap xls2jsn
        {
            get
            {
                object resource = ResourceManagerInstance.GetObject("xls2jsn", resourceCulture);
                return (System.Drawing.Bitmap)resource;
            }
        }

        internal static System.Drawing.Icon Icon()
        {
            object resource = ResourceManagerInstance.GetObject("xls2jsnico", resourceCulture);
            return (System.Drawing.Icon)resource;
        }
    }
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance;

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        static Settings()
        {
            defaultInstance = (Settings)System.Configuration.SettingsBase.Synchronized(new Settings());
        }
    }
}
namespace OutputOptions
{
    public enum OverwriteMode
    {
        overwriteType=0,
        useType=1,
        skipType=2,
        uniqueType=3,
        askType=4,
    }
}
