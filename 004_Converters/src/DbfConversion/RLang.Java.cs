using System.Collections.Generic;
using System.Windows.Forms;
using SharedState;
using Options;
using h;

namespace DbfConversion
{
    /// <summary>
    /// Default settings for the DBF to Access conversion: both files use the append action, the
    /// target extension is mdb, and the default encoding index is 1251.
    /// </summary>
    class DbfFormat : ConverterFormatBase
    {
        public DbfFormat()
        {
            // lk and ll are set separately; the table action in Converter reads ll, which starts
            // as overwrite.
            lk = ExistingFileAction.useType;
            ll = ExistingFileAction.overwriteType;
            nv.Add("dbf");
            nx = "DBF (dBase, FoxPro) files|*.dbf|";
            nw = "mdb";
            ny = "Access files|*.mdb;*.accdb|";
            mw = 0;
            lf = 1251;
        }
        
        public override string BuildCommand(string lang)
        {
            return ol(lang, "DBF2MDB", 1, 2, 2, 2);
        }

        public override List<string> GetOptionList()
        {
            // The order and spelling of these prefixes must match the command-line parsing that
            // uses them.
            return new List<string> {"-outcharset=", "-header=", "-body=", "-types=", "-records=", "-fields=", "-quotes=", "-allinquotes=", "-beforeslash=", "-beforequotes=", "-date=", "-nulldate=", "-blocksize=", "-driver=", "-recall=", "-recno=", "-delmark=", "-cdata=", "-brackets=", "-backticks=", "-names=", "-addgo=", "-drop=", "-fieldnames=", "-uppercase=", "-memochar=", "-precision=", "-spacing=", "-skipzero=", "-maxfilesize="};
        }

        public override ListViewItem CreateListItem()
        {
            return new ListViewItem("-type=" + ps()) { Checked = true };
       }
       
    }
}
