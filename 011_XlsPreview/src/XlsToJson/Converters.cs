namespace XlsToJson
{
    class XlsToJsonConverter : aw.ConverterBase
    {
        c.IWorkbookReader workbook;
        ai.Sheet sheet;
        System.IO.StreamWriter writer;

        public override string GetVersion()
        {
            return "3.45";
        }

        public override string GetConverterName()
        {
            return "xls2jsn";
        }

        public override string GetDescription()
        {
            return "XLS to JSON Converter";
        }

        public override System.Collections.Generic.List<string> GetSheetNames(string path, bool useLoaded)
        {
            System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
            if (useLoaded)
            {
                try
                {
                    for (int index = 0; index < workbook.fs(); index++)
                    {
                        ai.Sheet loadedSheet = workbook.fo(index);
                        names.Add(loadedSheet.vz());
                    }
                    return names;
                }
                catch (ae.ConversionException)
                {
                }
            }

            c.IWorkbookReader reader = null;
            try
            {
                string extension = System.IO.Path.GetExtension(path).ToLower();
                if (extension == ".xls")
                {
                    reader = new d.XlsWorkbook();
                }
                else
                {
                    reader = new e.XlsxWorkbook();
                }
                try
                {
                    if (System.IntPtr.Size == 4)
                    {
                        reader.ez(path, System.IO.Path.GetTempFileName());
                    }
                    else
                    {
                        reader.ey(path);
                    }

                    for (int index = 0; index < reader.fs(); index++)
                    {
                        ai.Sheet readSheet = reader.fo(index);
                        names.Add(readSheet.vz());
                    }
                }
                catch (ae.ConversionException)
                {
                    reader = null;
                }
            }
            catch (System.Exception)
            {
            }

            return names;
        }

        public override bool LoadWorkbook(System.ComponentModel.BackgroundWorker worker)
        {
            try
            {
                string extension = System.IO.Path.GetExtension(atp).ToLower();
                if (extension == ".xls")
                {
                    workbook = new d.XlsWorkbook();
                }
                else
                {
                    workbook = new e.XlsxWorkbook();
                }

                workbook.gu(az.Defaults.ayh, az.Defaults.ayi);
                try
                {
                    worker.ReportProgress(0, new av.ProgressReport(au.ProgressKind.auk, 0, atp, ""));
                    if (System.IntPtr.Size == 4)
                    {
                        workbook.ez(atp, System.IO.Path.GetTempFileName());
                    }
                    else
                    {
                        workbook.ey(atp);
                    }
                }
                catch (ae.ConversionException)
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

        public override bool Release()
        {
            workbook = null;
            sheet = null;
            return true;
        }

        bool OpenWriter(System.ComponentModel.BackgroundWorker worker)
        {
            try
            {
                var encoding = bc.AppServices.XlsConverter.ajd(bc.AppServices.XlsConverter.afr);
                if (encoding.CodePage == 65001)
                {
                    encoding = new System.Text.UTF8Encoding(false);
                }

                writer = new System.IO.StreamWriter(atv, true, encoding);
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
            }

            return true;
        }

        public override string PassThroughName(string name)
        {
            return name;
        }

        public override bool WriteEmptyFile(System.ComponentModel.BackgroundWorker worker)
        {
            System.IO.FileInfo inputFile = new System.IO.FileInfo(atp);
            long inputLength = inputFile.Length;
            att = 100;
            worker.ReportProgress(0, new av.ProgressReport(au.ProgressKind.auo, att, "", ""));
            if (!OpenWriter(worker))
            {
                worker.ReportProgress(0, new av.ProgressReport(au.ProgressKind.auh, 0, atv, ""));
                return false;
            }

            worker.ReportProgress(0, new av.ProgressReport(au.ProgressKind.aup, 0, "", ""));
            CloseWriter(worker);
            if (!auf)
            {
                worker.ReportProgress(0, new av.ProgressReport(au.ProgressKind.aut, 0, atv, ""));
            }

            return true;
        }

        public override bool WriteJson(System.ComponentModel.BackgroundWorker worker)
        {
            if (!SelectSheet())
            {
                return false;
            }

            att = 100;
            worker.ReportProgress(0, new av.ProgressReport(au.ProgressKind.auo, att, "", ""));
            if (!OpenWriter(worker))
            {
                worker.ReportProgress(0, new av.ProgressReport(au.ProgressKind.auh, 0, atv, ""));
                return false;
            }

            int percent = 0;
            int lastPercent = -1;
            uint rowCount = System.Math.Min((uint)sheet.tk(), aue);
            atu = 0;
            switch (bc.AppServices.XlsConverter.agc)
            {
                default:
                    writer.Write("{");
                    writer.Write("\"" + atr + "\":[");
                    break;
                case 1:
                    writer.Write("{");
                    writer.Write(NewLine());
                    writer.Write("\"" + atr + "\":[");
                    writer.Write(NewLine());
                    break;
                case 2:
                    writer.Write("{");
                    writer.Write(NewLine());
                    writer.Write(Indent(1));
                    writer.Write("\"" + atr + "\":[");
                    writer.Write(NewLine());
                    break;
            }

            for (int row = bc.AppServices.XlsConverter.ahn; row < rowCount && !auf; row++)
            {
                percent = (int)(100d * row / sheet.tk());
                if (lastPercent != percent)
                {
                    worker.ReportProgress(percent, new av.ProgressReport(au.ProgressKind.aup, percent, "", ""));
                    lastPercent = percent;
                }

                switch (bc.AppServices.XlsConverter.agc)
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
                for (int column = 0; column < sheet.tm(); column++)
                {
                    string value = "";
                    r.CellType cellType = sheet.px(row, column);
                    bool quoted = cellType == r.CellType.Text;

                    try
                    {
                        switch (cellType)
                        {
                            case r.CellType.Number:

                                if (sheet.rc(row, column))
                                {
                                    quoted = true;
                                    int year = 0;
                                    int month = 0;
                                    int day = 0;
                                    int hour = 0;
                                    int minute = 0;
                                    int second = 0;
                                    int millisecond = 0;
                                    workbook.gi(sheet.qf(row, column), ref year, ref month, ref day, ref hour, ref minute, ref second, ref millisecond);
                                    value = avv(year, month, day, hour, minute, second);
                                }
                                else
                                {
                                    double number = sheet.qf(row, column);
                                    if (number == 0.0)
                                    {
                                        continue;
                                    }

                                    value = number.ToString();
                                }

                                break;
                            case r.CellType.Text:

                                string text = sheet.qb(row, column);
                                value = text;
                                break;
                            case r.CellType.Boolean:

                                bool flag = sheet.qj(row, column);
                                value = bc.AppServices.XlsConverter.aiy(flag);
                                break;
                        }
                    }
                    catch (ae.ConversionException)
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
                        line = line + auc;
                    }

                    switch (bc.AppServices.XlsConverter.agc)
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
                switch (bc.AppServices.XlsConverter.agc)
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

                atu = atu + 1;
            }

            switch (bc.AppServices.XlsConverter.agc)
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
            CloseWriter(worker);
            if (!auf)
            {
                worker.ReportProgress(0, new av.ProgressReport(au.ProgressKind.aut, 0, atv, ""));
            }

            return true;
        }

        string NewLine()
        {
            string lineBreak = "";
            if (bc.AppServices.XlsConverter.aga == "CR")
            {
                lineBreak += "\r";
            }
            else if (bc.AppServices.XlsConverter.aga == "LF")
            {
                lineBreak += "\n";
            }
            else if (bc.AppServices.XlsConverter.aga == "CRLF")
            {
                lineBreak += "\r\n";
            }

            return lineBreak;
        }

        string Indent(int level)
        {
            string spaces = "";
            for (int index = 0; index < level * bc.AppServices.XlsConverter.ahi; index++)
            {
                spaces += " ";
            }

            return spaces;
        }

        string ColumnName(int column)
        {
            if (bc.AppServices.XlsConverter.ahd)
            {
                string header = sheet.qb(0, column);
                if (header != "")
                {
                    return header;
                }
            }

            return "A" + (column + 1).ToString();
        }

        bool SelectSheet()
        {
            sheet = null;
            int index;
            for (index = 0; index < workbook.fs(); index++)
            {
                ai.Sheet candidate = workbook.fo(index);
                if (candidate.vz() == atr)
                {
                    sheet = workbook.fo(index);
                    break;
                }
            }

            return sheet != null;
        }

        string FormatValue(string value, bool quoted)
        {
            value = bc.AppServices.XlsConverter.aji(value);
            value = bc.AppServices.XlsConverter.ajh(value);
            if (bc.AppServices.XlsConverter.agg.Length > 0)
            {
                value = value.Replace("\"", bc.AppServices.XlsConverter.agg);
            }

            if (bc.AppServices.XlsConverter.age || quoted)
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
