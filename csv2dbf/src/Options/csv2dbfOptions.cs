/*
 * Sets up the csv2dbf options: .csv and .txt sources, .dbf output, the file dialog filters, the
 * argument string and the switches the program refuses. The constructor fills inherited fields,
 * and the two overrides return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Options
{
    /// <summary>
    /// Options for the CSV-to-DBF converter: source extensions, file dialog filters and
    /// command-line switches.
    /// </summary>
    class Csv2DbfOptions : ConverterOptionsBase
    {
        public Csv2DbfOptions()
            : base()
        {
            // Extensions are stored without the leading dot.
            this.allowedExtensions.Add("csv");
            this.allowedExtensions.Add("txt");

            // Each filter is description|pattern pairs for a file dialog, with a trailing |.
            this.fileFilterSrc = "CSV (Comma separated values) files|*.csv|Text files|*.txt|";
            this.toExtension = "dbf";
            this.fileFilterDst = "DBF (dBase, FoxPro) files|*.dbf|";
        }

        public override string BuildArguments(string input)
        {
            // Passes the same four numbers as dbf2dbf and dbf2sql; mdb2xls passes 3, 0, 1, 2.
            return ComposeArguments(input, "CSV2DBF", 2, 1, 1, 0);
        }

        /// <summary>
        /// The switches csv2dbf does not take.
        /// </summary>
        public override List<string> GetSwitches()
        {
            // A new list is built on every call, and each switch keeps its trailing = as written
            // on the command line.
            return new List<string>
            {
                "-tables=",
                "-header=",
                "-body=",
                "-records=",
                "-quotes=",
                "-allinquotes=",
                "-beforeslash=",
                "-beforequotes=",
                "-nulldate=",
                "-logical=",
                "-recall=",
                "-recno=",
                "-delmark=",
                "-cdata=",
                "-brackets=",
                "-backticks=",
                "-names=",
                "-addgo=",
                "-drop=",
                "-uppercase=",
                "-memochar=",
                "-precision=",
                "-spacing=",
                "-skipzero=",
                "-maxfilesize=",
                "-skipdel=",
                "-password="
            };
        }
    }
}
