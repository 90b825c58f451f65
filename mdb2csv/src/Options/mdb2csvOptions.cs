/*
 * Sets this converter's defaults on the shared options base: overwrite existing output, accept mdb
 * and accdb input, write csv with dialog filters for csv and txt, and use output encoding number
 * 0. GetSwitches lists the command-line switches this converter does not take. BuildArguments
 * composes a command line through the base with fixed values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Options
{
    class Mdb2CsvOptions : ConverterOptionsBase
    {
        public Mdb2CsvOptions()
            : base()
        {
            //Defaults
            this.onDupFile = FileActions.ExistingFileAction.overwriteType;
            this.optsDoRecreateAccessTable = FileActions.ExistingFileAction.overwriteType;

            this.allowedExtensions.Add("mdb");
            this.allowedExtensions.Add("accdb");

            // Filters are description|pattern pairs, as FileDialog.Filter uses. A single source
            // entry covers both extensions, separated by a semicolon.
            this.fileFilterSrc = "Access files|*.mdb;*.accdb|";
            this.toExtension = "csv";
            this.fileFilterDst = "CSV (Comma separated values) files|*.csv|Text files|*.txt|";
            // This is an options-level encoding number that the converter passes to GetEncoding
            // when it opens output.
            this.OutputEncoding = 0;
        }

        public override string BuildArguments(string input)
        {
            return ComposeArguments(input, "MDB2CSV", 3, 2, 1, 0);
        }

        /// <summary>
        /// The switches this converter does not take; their order does not matter.
        /// </summary>
        public override System.Collections.Generic.List<string> GetSwitches()
        {
            // A new list is built on each call, so a caller may change it without affecting later
            // calls.
            List<String> list = new List<string>();
            list.Add("-incharset=");
            list.Add("-header=");
            list.Add("-body=");
            list.Add("-types=");
            list.Add("-nulldate=");
            list.Add("-blocksize=");

            list.Add("-driver=");
            list.Add("-recall=");
            list.Add("-recno=");
            list.Add("-delmark=");

            list.Add("-cdata=");
            list.Add("-brackets=");
            list.Add("-backticks=");
            list.Add("-names=");

            list.Add("-addgo=");
            list.Add("-drop=");
            list.Add("-fieldnames=");

            list.Add("-allchar=");
            list.Add("-uppercase=");
            list.Add("-memochar="); 
            list.Add("-precision=");
            list.Add("-spacing="); 
            list.Add("-skipzero=");

            list.Add("-maxfilesize=");
            list.Add("-startrow=");
            list.Add("-skipdel=");

            return list;
        }        
    }
}
