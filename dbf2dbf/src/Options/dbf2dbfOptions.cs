/*
 * Sets up the dbf2dbf options: .dbf in and .dbf out, the file dialog filters, the argument string
 * and the switches the program refuses. The constructor fills inherited fields, and the overrides
 * return fixed values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Options
{
    /// <summary>
    /// Options for the DBF-to-DBF converter: source extensions, file dialog filters and
    /// command-line switches.
    /// </summary>
    class Dbf2DbfOptions : ConverterOptionsBase
    {
        public Dbf2DbfOptions()
            : base()
        {
            // Only .dbf sources are accepted.
            this.allowedExtensions.Add("dbf");

            // Source and destination filters are the same string, since input and output share the
            // format.
            this.fileFilterSrc = "DBF (dBase, FoxPro) files|*.dbf|";
            this.toExtension = "dbf";
            this.fileFilterDst = "DBF (dBase, FoxPro) files|*.dbf|";
        }

        public override string BuildArguments(string input)
        {
            // The numbers 2, 1, 1, 0 match csv2dbf and dbf2sql.
            return ComposeArguments(input, "DBF2DBF", 2, 1, 1, 0);
        }

        /// <summary>
        /// The switches dbf2dbf does not take.
        /// </summary>
        public override List<string> GetSwitches()
        {
            // Unlike csv2dbf, this also refuses -types=, -fieldnames=, -startrow=, -fields= and
            // -date=, but not -memochar= or -skipdel=; a new list is made on each call.
            return new List<string>
            {
                "-tables=",
                "-header=",
                "-body=",
                "-types=",
                "-nulldate=",
                "-recall=",
                "-recno=",
                "-delmark=",
                "-cdata=",
                "-brackets=",
                "-backticks=",
                "-names=",
                "-addgo=",
                "-drop=",
                "-fieldnames=",
                "-uppercase=",
                "-precision=",
                "-spacing=",
                "-skipzero=",
                "-maxfilesize=",
                "-startrow=",
                "-fields=",
                "-records=",
                "-quotes=",
                "-allinquotes=",
                "-beforeslash=",
                "-beforequotes=",
                "-date=",
                "-logical=",
                "-password="
            };
        }
    }
}
