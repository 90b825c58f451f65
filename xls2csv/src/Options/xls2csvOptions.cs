/*
 * Sets up the options of the XLS-to-CSV converter. On a duplicate file the output is overwritten.
 * It accepts xls, xlsx and xlsm sources, gives the dialog filters and the csv extension, and sets
 * encoding index 0. BuildArguments hands the input to the base class's argument builder, and
 * GetSwitches names the switches that do not apply to workbooks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Options
{
    /// <summary>
    /// Options for the XLS-to-CSV converter: source extensions, file dialog filters and
    /// command-line switches.
    /// </summary>
    class Xls2CsvOptions : ConverterOptionsBase
    {
        public Xls2CsvOptions()
            : base()
        {
            // Both the duplicate-file action and the table-recreation action are set to overwrite.
            this.onDupFile = FileActions.ExistingFileAction.overwriteType;
            this.optsDoRecreateAccessTable = FileActions.ExistingFileAction.overwriteType;

            // Extensions are stored lower case and without the leading dot.
            this.allowedExtensions.Add("xls");
            this.allowedExtensions.Add("xlsx");
            this.allowedExtensions.Add("xlsm");

            // Filters use the Windows Forms dialog format, description|patterns|, with the
            // patterns separated by semicolons.
            this.fileFilterSrc = "XLS files|*.xls;*.xlsx;*.xlsm|";
            this.toExtension = "csv";
            this.fileFilterDst = "CSV (Comma separated values) files|*.csv|Text files|*.txt|";
            this.OutputEncoding = 0;
        }

        public override string BuildArguments(string input)
        {
            return ComposeArguments(input, "XLS2CSV", 2, 0, 1, 2);
        }

        /// <summary>
        /// The switches this converter does not take; a workbook has no input encoding.
        /// </summary>
        public override List<string> GetSwitches()
        {
            // Each entry keeps its trailing "=" as the switch prefix; spacing and skipzero are on
            // the list because they only affect JSON output.
            return new List<string>() { "-incharset=", "-tables=", "-header=", "-body=", "-types=",
                "-nulldate=", "-blocksize=", "-driver=", "-recall=", "-recno=", "-delmark=", "-cdata=",
                "-brackets=", "-backticks=", "-names=", "-addgo=", "-drop=", "-fieldnames=", "-allchar=",
                "-uppercase=", "-memochar=", "-precision=", "-spacing=", "-skipzero=", "-maxfilesize=",
                "-skipdel=", "-password=" };
        }
    }
}
