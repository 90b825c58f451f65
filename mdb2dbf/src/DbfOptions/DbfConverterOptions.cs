/*
 * Sets the Access-to-DBF defaults in the converter options: mdb and accdb sources, file dialog
 * filters, dbf output, overwrite for existing files, precision 0 and the output code page. It also
 * builds the argument string, lists the switches the converter knows, and makes the list item that
 * shows the output type.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace DbfOptions
{
    internal class DbfConverterOptions : Options.ConverterOptionsBase
    {
        public DbfConverterOptions()
        {
            // Both the existing output file and a table that already exists are set to be
            // overwritten.
            onDupFile = FileActions.ExistingFileAction.overwriteType;
            optsDoRecreateAccessTable = FileActions.ExistingFileAction.overwriteType;
            allowedExtensions.Add("mdb");
            allowedExtensions.Add("accdb");
            fileFilterSrc = "Access files|*.mdb;*.accdb|";
            toExtension = "dbf";
            fileFilterDst = "DBF (dBase, FoxPro) files|*.dbf|";
            // With precision at 0, AdjustFieldTypes keeps the decimals read from the source,
            // because it only replaces them when precision is above 0.
            precision = 0;
            // 1251 is the default output code page passed to UseEncoding in ConvertTable.
            OutputEncoding = 1251;
        }

        public override string BuildArguments(string input)
        {
            return ComposeArguments(input, "MDB2DBF", 3, 1, 1, 0);
        }

        /// <summary>
        /// Each switch name ends in '=', and the list order is the order shown.
        /// </summary>
        public override List<string> GetSwitches()
        {
            return new List<string>
            {
                "-incharset=",
                "-tables=",
                "-header=",
                "-body=",
                "-types=",
                "-records=",
                "-fields=",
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
                "-fieldnames=",
                "-memochar=",
                "-spacing=",
                "-skipzero=",
                "-maxfilesize=",
                "-startrow=",
                "-skipdel="
            };
        }

        public override ListViewItem CreateListItem()
        {
            // The item reads "-type=" plus the current output type and starts checked.
            return new ListViewItem("-type=" + GetOutputType())
            {
                Checked = true
            };
        }
    }
}
