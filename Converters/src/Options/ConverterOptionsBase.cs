using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using FileActions;

namespace Options
{
    /// <summary>
    /// Options every converter reads. The subclass constructor sets the product's extensions,
    /// filters and defaults; saved settings and then the command line override them.
    /// </summary>
    public class ConverterOptionsBase
    {
        public bool CommandLineMode;
        public bool AutoRun;
        public int InputEncoding;
        public int OutputEncoding;
        public string outputScreenEncoding;
        public int logical;
        public int dateType;
        public bool allCharacter;
        public bool upperStringForId;
        public string FieldDelimiter;
        public string RecordDelimiter;
        public bool TextInQuotes;
        public bool AllInQuotes;
        public string BackslashEscape;
        public string QuoteEscape;
        public bool firstLine;
        public bool types;
        public int startRow;
        public int spacing;
        public bool skipZeroes;
        public int outputType;
        public int blockSize;
        public string driverName;
        public string[] fieldTypes;
        public string[] columnTypes;
        public string outputFolder;
        public bool outputUseFolder;
        public string outputExt;
        public string toExtension;
        public List<string> allowedExtensions;
        public string fileFilterSrc;
        public string fileFilterDst;
        public FileActions.ExistingFileAction onDupFile;
        public FileActions.ExistingFileAction optsDoRecreateAccessTable;
        public List<string> filesList;
        public string loggerFile;
        public string outputPath;
        public string inputPath;
        public string DatabasePassword;
        public int precision;
        public bool header;
        public bool body;
        public bool drop;
        public bool delmark;
        public bool deleteFrom;
        public bool names;
        public int addgo;
        public bool brackets;
        public bool backticks;
        public int quoteStyle;
        public bool nulldate;
        public long maxfilesize;
        public bool memoCharacter;
        public int maxCharLen;
        public bool skipDeleted;
        public string[] headerBytes;

        /// <summary>
        /// One row per option: member, the .Name of the window control bound to it, and its
        /// command-line switch. Every row is saved in the settings.
        /// </summary>
        public static readonly string[,] Members = {
            { "InputEncoding", "", "-incharset=" },
            { "OutputEncoding", "", "-outcharset=" },
            { "logical", "logical", "-logical=" },
            { "dateType", "dateFormat", "-date=" },
            { "allCharacter", "allCharacter", "-allchar=" },
            { "upperStringForId", "upperNames", "-uppercase=" },
            { "FieldDelimiter", "delimiterFields", "-fields=" },
            { "RecordDelimiter", "delimiterRecords", "-records=" },
            { "TextInQuotes", "textInQuotes", "-quotes=" },
            { "AllInQuotes", "allInQuotes", "-allinquotes=" },
            { "BackslashEscape", "escapeChar", "-beforeslash=" },
            { "QuoteEscape", "escapeQuote", "-beforequotes=" },
            { "firstLine", "firstLine", "-fieldnames=" },
            { "types", "", "-types=" },
            { "startRow", "startRow", "-startrow=" },
            { "spacing", "spacing", "-spacing=" },
            { "skipZeroes", "skipZeroes", "-skipzero=" },
            { "outputType", "typeOfFile", "-type=" },
            { "blockSize", "blockSize", "-blocksize=" },
            { "driverName", "driverName", "-driver=" },
            { "DatabasePassword", "", "-password=" },
            { "outputFolder", "", "" },
            { "onDupFile", "", "" },
            { "optsDoRecreateAccessTable", "", "" },
            { "precision", "precision", "-precision=" },
            { "header", "", "-header=" },
            { "body", "", "-body=" },
            { "drop", "", "-drop=" },
            { "delmark", "", "-delmark=" },
            { "deleteFrom", "", "" },
            { "names", "", "-names=" },
            { "addgo", "", "-addgo=" },
            { "brackets", "", "-brackets=" },
            { "backticks", "", "-backticks=" },
            { "quoteStyle", "", "" },
            { "nulldate", "", "-nulldate=" },
            { "maxfilesize", "", "-maxfilesize=" },
            { "memoCharacter", "memoCharacter", "-memochar=" },
            { "maxCharLen", "maxCharLen", "" },
            { "skipDeleted", "", "-skipdel=" }
        };

        /// <summary>
        /// Code pages offered in the encodings lists; 0 is the system default.
        /// </summary>
        static readonly int[] codePages = { 0, 65001, 1200, 1250, 1251, 1252, 1253, 1254, 1255, 1256, 1257, 866, 850, 437, 20866, 28591, 28595 };
        static readonly string[] codePageNames = { "System default", "UTF-8", "Unicode", "Central European (Windows)", "Cyrillic (Windows)", "Western European (Windows)", "Greek (Windows)", "Turkish (Windows)", "Hebrew (Windows)", "Arabic (Windows)", "Baltic (Windows)", "Cyrillic (DOS)", "Western European (DOS)", "United States (DOS)", "Cyrillic (KOI8-R)", "Western European (ISO)", "Cyrillic (ISO)" };

        public ConverterOptionsBase()
        {
            InputEncoding = 0;
            OutputEncoding = 0;
            FieldDelimiter = ",";
            RecordDelimiter = "CRLF";
            TextInQuotes = true;
            BackslashEscape = "";
            QuoteEscape = "\"\"";
            firstLine = true;
            driverName = "";
            fieldTypes = new string[0];
            headerBytes = new string[0];
            allowedExtensions = new List<string>();
            filesList = new List<string>();
            onDupFile = FileActions.ExistingFileAction.overwriteType;
            optsDoRecreateAccessTable = FileActions.ExistingFileAction.overwriteType;
        }

        /// <summary>
        /// Outputs go to the user's documents folder until a setting or the command line says
        /// otherwise.
        /// </summary>
        public void LoadDefaults()
        {
            outputFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            outputUseFolder = true;
        }

        IniIO.IniFile settingsFile()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            Directory.CreateDirectory(folder);
            return new IniIO.IniFile(Path.Combine(folder, "converters.ini"), Shared.SharedState.Converter.GetProductCode());
        }

        public void LoadSettings()
        {
            IniIO.IniFile ini = settingsFile();
            for (int j = 0; j < Members.GetLength(0); j++)
            {
                if (ini.ValueExists(Members[j, 0])) { SetMember(Members[j, 0], ini.ReadValue(Members[j, 0])); }
            }
            SetOutput(outputFolder);
        }

        public void SaveSettings()
        {
            IniIO.IniFile ini = settingsFile();
            for (int j = 0; j < Members.GetLength(0); j++)
            {
                object o = GetType().GetField(Members[j, 0]).GetValue(this);
                ini.WriteValue(Members[j, 0], o == null ? "" : o.ToString());
            }
        }

        /// <summary>
        /// Sets a member from text: numbers and enums parse, a bool is true for "1", "true" or
        /// "yes". Text that does not parse leaves the member unchanged.
        /// </summary>
        public void SetMember(string name, string value)
        {
            FieldInfo fi = GetType().GetField(name);
            try
            {
                if (fi.FieldType == typeof(bool)) { fi.SetValue(this, value == "1" || value.ToLower() == "true" || value.ToLower() == "yes"); }
                else if (fi.FieldType == typeof(string)) { fi.SetValue(this, value); }
                else if (fi.FieldType.IsEnum) { fi.SetValue(this, Enum.Parse(fi.FieldType, value)); }
                else { fi.SetValue(this, Convert.ChangeType(value, fi.FieldType)); }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// An existing folder, or a path ending in a separator, takes the outputs by name; any
        /// other path is the output file itself.
        /// </summary>
        public void SetOutput(string path)
        {
            outputFolder = path;
            outputUseFolder = path != null && (Directory.Exists(path) || path.EndsWith("/") || path.EndsWith("\\"));
        }

        /// <summary>
        /// Arguments: input files, then the output file or folder last, and "-switch=value" in any
        /// place. A switch named in GetSwitches is one this converter does not take and is ignored.
        /// Any input turns on the command-line run.
        /// </summary>
        public void ApplyCommandLine(string[] args)
        {
            List<string> names = new List<string>();
            List<string> ignored = GetSwitches();
            foreach (string a in args)
            {
                int eq = a.IndexOf('=');
                if (!a.StartsWith("-") || eq < 0) { names.Add(a); continue; }
                string sw = a.Substring(0, eq + 1).ToLower();
                if (ignored.Contains(sw)) { continue; }
                for (int j = 0; j < Members.GetLength(0); j++)
                {
                    if (Members[j, 2] == sw) { SetMember(Members[j, 0], a.Substring(eq + 1)); }
                }
            }
            if (names.Count > 1)
            {
                SetOutput(names[names.Count - 1]);
                names.RemoveAt(names.Count - 1);
            }
            if (names.Count > 0)
            {
                filesList.Clear();
                filesList.AddRange(names);
                CommandLineMode = true;
                AutoRun = true;
            }
            if (outputExt == null) { outputExt = toExtension; }
        }

        public void FillEncodings(ComboBox cb)
        {
            cb.Items.Clear();
            for (int j = 0; j < codePages.Length; j++)
            {
                cb.Items.Add(codePages[j] == 0 ? codePageNames[j] : codePages[j].ToString() + " " + codePageNames[j]);
            }
        }

        /// <summary>
        /// A code page not in the list gives the first position.
        /// </summary>
        public int GetEncodingItemIndex(int codePage)
        {
            return Math.Max(Array.IndexOf(codePages, codePage), 0);
        }

        public int GetEncodingAt(int index)
        {
            return (index >= 0 && index < codePages.Length) ? codePages[index] : codePages[0];
        }

        /// <summary>
        /// A code page this machine cannot give falls back to the system default.
        /// </summary>
        public Encoding GetEncoding(int codePage)
        {
            try
            {
                return Encoding.GetEncoding(codePage);
            }
            catch (Exception)
            {
                return Encoding.Default;
            }
        }

        /// <summary>
        /// Checks a registration text; no text is accepted here.
        /// </summary>
        public object getEncodingwholeOption(string s)
        {
            return null;
        }

        /// <summary>
        /// Drops NUL characters, which pad fixed-width values.
        /// </summary>
        public string ConvertText(string s)
        {
            return s.Replace("\0", "");
        }

        /// <summary>
        /// Line breaks inside a value become spaces, so a value never splits a record.
        /// </summary>
        public string CleanText(string s)
        {
            return s.Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>
        /// As Is keeps the one-letter form T/F.
        /// </summary>
        public string FormatLogical(bool b)
        {
            switch (logical)
            {
                case 1: return b ? "1" : "0";
                case 2: return b ? "True" : "False";
                case 3: return b ? "Yes" : "No";
                default: return b ? "T" : "F";
            }
        }

        public string GetOutputType()
        {
            return outputType.ToString();
        }

        /// <summary>
        /// Every switch this converter takes, with its current value; unset texts are left out.
        /// </summary>
        public List<string> CurrentSwitches()
        {
            List<string> list = new List<string>();
            List<string> ignored = GetSwitches();
            for (int j = 0; j < Members.GetLength(0); j++)
            {
                object o = GetType().GetField(Members[j, 0]).GetValue(this);
                if (Members[j, 2] == "" || o == null || ignored.Contains(Members[j, 2])) { continue; }
                if (o is bool) { o = ((bool)o) ? 1 : 0; }
                list.Add(Members[j, 2] + o);
            }
            return list;
        }

        /// <summary>
        /// The command line equal to the current options: product, input, output and the
        /// switches. The four numbers are the product's own and are not shown.
        /// </summary>
        public string ComposeArguments(string input, string product, int g1, int g2, int g3, int g4)
        {
            StringBuilder sb = new StringBuilder(product.ToLower());
            sb.Append(" \"" + input + "\" \"" + outputFolder + "\"");
            foreach (string s in CurrentSwitches()) { sb.Append(" \"" + s + "\""); }
            return sb.ToString();
        }

        public virtual string BuildArguments(string input)
        {
            return ComposeArguments(input, "CONVERTER", 0, 0, 0, 0);
        }

        public virtual List<string> GetSwitches()
        {
            return new List<string>();
        }

        public virtual ListViewItem CreateListItem()
        {
            return new ListViewItem("-type=" + GetOutputType()) { Checked = true };
        }
    }
}
