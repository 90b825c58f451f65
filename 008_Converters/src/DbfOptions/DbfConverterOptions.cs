using System.Collections.Generic;
using System.Windows.Forms;

namespace DbfOptions
{
    /// <summary>
    /// Options for the MDB to DBF converter: Access files in, DBF files out, with the command-line
    /// switches it accepts.
    /// </summary>
    internal class DbfConverterOptions : h.ConverterCommandBase
    {
        public DbfConverterOptions()
        {
            lk = f.CollisionPolicy.overwriteType;
            ll = f.CollisionPolicy.overwriteType;
            nv.Add("mdb");
            nv.Add("accdb");
            nx = "Access files|*.mdb;*.accdb|";
            nw = "dbf";
            ny = "DBF (dBase, FoxPro) files|*.dbf|";
            // Zero leaves precision on Auto; AdjustFieldTypes only forces decimals when this is
            // above 0.
            mw = 0;
            // 1251 is the default output code page passed to ou in ExportRecords.
            lg = 1251;
        }

        public override string BuildCommandLine(string input)
        {
            return ol(input, "MDB2DBF", 3, 1, 1, 0);
        }

        /// <summary>
        /// Each switch ends in '=' so the value follows with no space.
        /// </summary>
        public override List<string> GetOptionSwitches()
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
            return new ListViewItem("-type=" + pq())
            {
                Checked = true
            };
        }
    }
}
