/*
 * Sets up the option set for DBF-to-Access conversion: the accepted source extension, the file
 * dialog filters, the default output extension, and the default actions for an existing file or
 * table. It also supplies the argument string, the list of switches and the list item for the
 * options view.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Shared;
using FileActions;

namespace DbfConversion
{
    class DbfFormat : Options.ConverterOptionsBase
    {
        public DbfFormat()
        {
            // onDupFile and optsDoRecreateAccessTable are set separately; the table action in Converter reads optsDoRecreateAccessTable, which starts
            // as overwrite.
            onDupFile = ExistingFileAction.useType;
            optsDoRecreateAccessTable = ExistingFileAction.overwriteType;
            allowedExtensions.Add("dbf");
            fileFilterSrc = "DBF (dBase, FoxPro) files|*.dbf|";
            toExtension = "mdb";
            fileFilterDst = "Access files|*.mdb;*.accdb|";
            precision = 0;
            InputEncoding = 1251;
        }
        
        public override string BuildArguments(string input)
        {
            // Builds the arguments through ComposeArguments with the tag "DBF2MDB" and fixed
            // numbers passed as they stand.
            return ComposeArguments(input, "DBF2MDB", 1, 2, 2, 2);
        }

        public override List<string> GetSwitches()
        {
            return new List<string> {"-outcharset=", "-header=", "-body=", "-types=", "-records=", "-fields=", "-quotes=", "-allinquotes=", "-beforeslash=", "-beforequotes=", "-date=", "-nulldate=", "-blocksize=", "-driver=", "-recall=", "-recno=", "-delmark=", "-cdata=", "-brackets=", "-backticks=", "-names=", "-addgo=", "-drop=", "-fieldnames=", "-uppercase=", "-memochar=", "-precision=", "-spacing=", "-skipzero=", "-maxfilesize="};
        }

        public override ListViewItem CreateListItem()
        {
            // The item's text is "-type=" followed by the output type, and the item starts
            // checked.
            return new ListViewItem("-type=" + GetOutputType()) { Checked = true };
       }
       
    }
}
