using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Options
{
    /// <summary>
    /// Options for the DBF-to-SQL converter: source extensions, file dialog filters, defaults and
    /// command-line switches. The window has no options controls: the options come from the
    /// switches and the saved settings.
    /// </summary>
    class Dbf2SqlOptions : ConverterOptionsBase
    {
        public Dbf2SqlOptions()
            : base()
        {
            this.allowedExtensions.Add("dbf");

            // Filters end with a trailing bar, so more entries can be appended after them.
            this.fileFilterSrc = "DBF (dBase, FoxPro) files|*.dbf|";
            this.toExtension = "sql";
            this.fileFilterDst = "SQL scripts|*.sql|Text files|*.txt|";

            // The script has both parts; values in single quotes, dates as yyyy-mm-dd and
            // logicals as 1/0, which every dialect reads.
            this.header = true;
            this.body = true;
            this.quoteStyle = 1;
            this.dateType = 5;
            this.logical = 1;
        }

        public override string BuildArguments(string input)
        {
            return ComposeArguments(input, "DBF2SQL", 2, 1, 1, 0);
        }

        /// <summary>
        /// The switches dbf2sql does not take.
        /// </summary>
        public override List<string> GetSwitches()
        {
            return new List<string>
            {
                "-tables=",
                "-types=",
                "-records=",
                "-fields=",
                "-quotes=",
                "-allinquotes=",
                "-beforequotes=",
                "-blocksize=",
                "-driver=",
                "-recall=",
                "-recno=",
                "-cdata=",
                "-fieldnames=",
                "-allchar=",
                "-uppercase=",
                "-memochar=",
                "-precision=",
                "-spacing=",
                "-skipzero=",
                "-startrow=",
                "-password="
            };
        }
    }
}
