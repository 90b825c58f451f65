using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Options
{
    /// <summary>
    /// Options for the Access-to-XLS converter: source extensions, file dialog filters and
    /// command-line switches. An existing workbook is kept and the tables are added to it as
    /// sheets; a sheet that exists already is overwritten until the window says otherwise.
    /// </summary>
    class Mdb2XlsOptions : ConverterOptionsBase
    {
        public Mdb2XlsOptions()
            : base()
        {
            this.onDupFile = FileActions.ExistingFileAction.useType;

            this.allowedExtensions.Add("mdb");
            this.allowedExtensions.Add("accdb");

            this.fileFilterSrc = "Access files|*.mdb;*.accdb|";
            this.toExtension = "xls";
            this.fileFilterDst = "Excel files|*.xls;*.xlsx|";
        }

        public override string BuildArguments(string input)
        {
            return ComposeArguments(input, "MDB2XLS", 3, 0, 1, 2);
        }

        /// <summary>
        /// The switches this converter does not take: it writes no text file and no dates as text
        /// but in one layout of its own.
        /// </summary>
        public override List<string> GetSwitches()
        {
            return new List<string>() { "-incharset=", "-outcharset=", "-tables=", "-header=", "-body=", "-types=",
                "-records=", "-fields=", "-quotes=", "-allinquotes=", "-beforeslash=", "-beforequotes=", "-date=",
                "-nulldate=", "-blocksize=", "-driver=", "-recall=", "-recno=", "-delmark=", "-cdata=", "-brackets=",
                "-backticks=", "-names=", "-addgo=", "-drop=", "-fieldnames=", "-memochar=", "-precision=",
                "-spacing=", "-skipzero=", "-maxfilesize=", "-startrow=", "-skipdel=" };
        }
    }
}
