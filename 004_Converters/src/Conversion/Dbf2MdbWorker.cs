using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.ComponentModel;
using System.Collections.Generic;

using TextPreview;
using DbfConversion;
using SharedState;
using Options;
using p;
using q;
using r;
using m;

namespace Conversion
{
    /// <summary>
    /// Copies one DBF table into an Access database: opens or creates the database, builds the
    /// table from the DBF fields, then inserts the records.
    /// </summary>
    public class Dbf2MdbWorker : ConverterBase
    {
        s.AccessDatabase odao = null;
        b.DbfSource odau = null;
        string newTName;
        
        public override string GetVersion()
        {
            return "3.45";
        }

        public override string GetIdentifier()
        {
            return "dbf2mdb";
        }

        public override string GetTitle()
        {
            return "DBF to MDB Converter";
        }

        /// <summary>
        /// Always returns an empty list; no files are gathered here.
        /// </summary>
        public override List<string> GetFileList(string path, bool bl)
        {
            List<string> ls = new List<string>();
            
            return ls;
        }

        /// <summary>
        /// Opens the source DBF at zx; odau is left null on any failure so later steps can tell
        /// nothing is open.
        /// </summary>
        public override bool ConvertTable(BackgroundWorker w)
        {
            bool success = false;
            try
            {
                w.ReportProgress(0, new ProgressReport((ProgressKind)2, 0, zx, ""));

                odau = new b.DbfSource();
                if (odau.bv())
                {
                    // Assignment inside the condition: success records whether the open succeeded.
                    if (success = odau.bz(zx))
                    {
                        odau.eo("asis");
                    }
                }
            }
            catch (Exception)
            {
            }
            // Exceptions are swallowed above, so a failure always ends here with odau cleared.
            if (!success)
            {
                odau = null;
            }
            return success;
        }
        
        public override bool CancelConversion()
        {
            if (odau != null)
            {
                odau.ca();
            }
            odau = null;
            return true;
        }
 
        /// <summary>
        /// Creates the Access file when it is missing, then opens it; returns false on any failure
        /// so the caller reports the path.
        /// </summary>
        private bool mdbOpenO(BackgroundWorker w)
        {
            try
            {
                odao = new s.AccessDatabase();
                if (!File.Exists(aad))
                {
                    try
                    {
                        if (!odao.aco(aad))
                        {
                            odao = null;
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }

                // Checked again because the create step may not have left a file behind.
                if (File.Exists(aad))
                {
                    w.ReportProgress(0, new ProgressReport((ProgressKind)2, 0, aad, ""));
                    try
                    {
                        if (!odao.acn(aad, null))
                        {
                            odao = null;
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Raises a numeric suffix until no table uses the name: "Orders" becomes "Orders.1";
        /// "Orders.1" becomes "Orders.2". A non-numeric extension parses as 0, so "a.b" becomes
        /// "a.1".
        /// </summary>
        private string getNewTableName(string tname)
        {
            bool collide;
            while (true)
            {
                collide = false;
                string name = Path.GetFileNameWithoutExtension(tname);
                string ex = Path.GetExtension(tname);
                if (ex.StartsWith("."))
                {
                    ex = ex.Substring(1);
                }
                int n = 0;
                int.TryParse(ex, out n);
                n++;
                ex = n.ToString();
                tname = name + "." + ex;
                
                // The table list is fetched again on each pass, so every candidate is checked
                // against the current tables.
                List<string> tnames = odao.acp();
                using (List<string>.Enumerator ienumerator = tnames.GetEnumerator())
                {
                    while (ienumerator.MoveNext())
                    {
                        string tn = ienumerator.Current;
                        if (tn == tname)
                        {
                                collide = true;
                                break;
                        }
                    }
                }
                if (!collide)
                {
                    break;
                }
            }
            return tname;
        }
        
        /// <summary>
        /// Returns 1 to go on copying, 0 to skip this table, -1 when the existing-table action is
        /// still "ask" after waiting.
        /// </summary>
        private int mdbNewTableO(BackgroundWorker w)
        {
            newTName = (zz != null) ? zz : Path.GetFileNameWithoutExtension(zx);
            var tnames = odao.acp();
            bool use = true;
            if (tnames.Count > 0)
            {
                for (int i = 0; i < tnames.Count; i++)
                {
                    string tname = tnames[i];
                    if (tname == newTName)
                    {
                        // The action is read from settings each time; for "ask", the UI is
                        // notified and this thread blocks on aag until an answer is stored in aai.
                        aai = AppSettings.Format.ll;
                        if (aai == ExistingFileAction.askType)
                        {
                            w.ReportProgress(0, new ProgressReport((ProgressKind)19, 0, zx, newTName));
                            aag.WaitOne();
                        }
                        
                        switch (aai)
                        {
                            // Overwrite and any unknown value drop the existing table before it is
                            // created again.
                            default:
                            {
                                odao.acu(newTName);    
                                break;
                            }
                            case ExistingFileAction.useType:
                            {
                                // Append: the existing table is kept and no CREATE is issued.
                                use = false;    
                                break;
                            }
                            case ExistingFileAction.skipType:
                            {
                                return 0;   
                            }
                            case ExistingFileAction.uniqueType:
                            {
                                newTName = getNewTableName(newTName);
                                break;
                            }
                            case ExistingFileAction.askType:
                            {
                                return -1;
                            }
                        }
                        // Only the first matching name is handled.
                        break;
                    }
                }
            }
            if (use)
            {
                return mdbNTableO(w);
            }
            return 1;
        }
        
        /// <summary>
        /// Builds the column list "[name] type, ..." from the DBF fields and creates the table;
        /// returns 0 and reports the name if creation fails.
        /// </summary>
        private int mdbNTableO(BackgroundWorker w)
        {
            string fs = "";
            for (int j = 0; j < odau.cc(); j++)
            {
                string fname = odau.ea(j);
                // When a field selection exists, only listed fields are kept and aap gives each
                // its output name.
                if (aao.Count > 0)
                {
                    int r = aao.IndexOf(j);
                    if (r == -1)
                    {
                        continue;
                    }
                    fname = aap[r];
                }
                
                    string fs1 = "[" + fname + "] ";
                    int fsize = odau.ed(j);
                    char ftype = odau.ec(j);
                    // In all-character mode, columns are sized for their text form: 17 for
                    // datetime, 10 for date, 5 for a mapped logical.
                    if (AppSettings.Format.mt && !odau.cq(j))
                    {
                        switch (ftype)
                        {
                            case 'T':
                            {
                                if (AppSettings.Format.lz != 9)
                                {
                                    fsize = 17;
                                }
                                break;
                            }
                            case 'L':
                            {
                                if (AppSettings.Format.mb > 0)
                                {
                                    fsize = 5;
                                }
                                break;
                            }
                            case 'D':
                            {
                                if (AppSettings.Format.lz != 9)
                                {
                                    fsize = 10;
                                }
                                break;
                            }
                        }
                        fs1 += odao.acy('C', fsize, odau.ee(j));
                    }
                    else
                    {
                        // A mapped logical is stored as 5 characters, enough for "False".
                        if (ftype == 'L' && AppSettings.Format.mb > 0)
                        {
                            ftype = 'C';
                            fsize = 5;
                        }
                        fs1 += odao.acy(ftype, fsize, odau.ee(j));
                    }
                
                if (fs.Length > 0)
                {
                    fs += ", ";
                }
                fs += fs1;
            }
            
            if (odao.act(newTName, fs))
            {
                return 1;
            }
            w.ReportProgress(0, new ProgressReport((ProgressKind)5, 0, newTName, ""));
            return 0;
        }
        
        private bool mdbCloseO(BackgroundWorker w)
        {
            try
            {
                odao = null;
            }
            catch (Exception)
            {                
            }
            return true;
        }
 
        /// <summary>
        /// Setting lr picks the extension: 0 gives .mdb, 1 gives .accdb, anything else keeps the
        /// path unchanged.
        /// </summary>
        public override string GetOutputPath(string path)
        {
            switch (AppSettings.Format.lr)
            {
                default:
                {
                    return path;    
                }
                case 0:
                {
                    return Path.ChangeExtension(path, "mdb");
                }
                case 1:
                {
                    return Path.ChangeExtension(path, "accdb");
                }
            }
        }
        
        /// <summary>
        /// Parses "yyyyMMdd" or "yyyyMMddHHmmss"; for example "20240131" gives year 2024, month 1,
        /// day 31, and the time parts stay 0.
        /// </summary>
        private object makeDateTime(string line)
        {
            string ts = "", tst = "", tsm = "";
            string ms = "0", mst = "0", msm = "0";
            ts = line.Substring(6, 2);
            tst = line.Substring(4, 2);
            tsm = line.Substring(0, 4);
            if (line.Length == 14)
            {
                ms = line.Substring(8, 2);
                mst = line.Substring(10, 2);
                msm = line.Substring(12, 2);
            }

            int code;
            int.TryParse(ts, out code);
            int code2;
            int.TryParse(tst, out code2);
            int code3;
            int.TryParse(tsm, out code3);
            int code4;
            int.TryParse(ms, out code4);
            int code5;
            int.TryParse(mst, out code5);
            int code6;
            int.TryParse(msm, out code6);

            // In all-character mode the value is formatted as text; otherwise an invalid date is
            // caught and yields null.
            if (AppSettings.Format.mt)
            {
                return makeNull(acd(code3, code2, code, code4, code5, code6));
            }
            else
            {
                try
                {
                    DateTime dt = new DateTime (code3, code2, code, code4, code5, code6);
                    return dt;
                }
                catch
                {
                }
            }
            
            // A null result leaves the field out of the insert.
            return null;
        }
      
        
        /// <summary>
        /// Copies every record into the target table and reports progress; it returns false only
        /// when opening the database fails or the table action is "ask".
        /// </summary>
        public override bool ConvertData(BackgroundWorker w)
        {
            FileInfo fi = new FileInfo(zx);
            long size = fi.Length;
            aab = 100;
            w.ReportProgress(0, new ProgressReport((ProgressKind)7, aab, "", ""));

            Encoding enc = AppSettings.Format.ou(AppSettings.Format.lf);
            odau.en(enc);
            
            // Field mapping is rebuilt from the DBF field names for every table.
            aao.Clear();
            aap.Clear();
            for (int i = 0; i < odau.cc(); i++)
            {
                acf(i, odau.ea(i));
            }
            
            if (!mdbOpenO(w))
            {
                w.ReportProgress(0, new ProgressReport((ProgressKind)5, 0, aad, ""));
                return false;
            }
            
            int prev = -1;
            int n = 0;
            try
            {
                int m = mdbNewTableO(w);
                if (m == -1)
                {
                    // Setting aan stops the whole run, not just this table.
                    aan = true;
                    mdbCloseO(w);
                    return false;
                }
                else if (m == 0)
                {
                    w.ReportProgress(0, new ProgressReport((ProgressKind)15, 0, zz, ""));
                    mdbCloseO(w);
                    return true;
                }
                
                n = 0;
                while (n < odau.cb())
                {
                    // Stops after record index aam or when aan is set, so up to aam+1 records are
                    // read.
                    if (n > aam || aan)
                    {
                        break;
                    }
                    // Progress is reported only when the whole percent changes, which keeps UI
                    // messages at no more than 101.
                    int pr = (int) (100d * n / odau.cb());
                    if (prev != pr)
                    {
                        w.ReportProgress(pr, new ProgressReport((ProgressKind)8, pr, "", ""));
                        prev = pr;
                    }
                    
                    odau.ce(n);

                    // With mg set, records for which ct() is true are skipped.
                    if (!AppSettings.Format.mg || !odau.ct())
                    {
                        var fields = new List<string>();
                        var values = new List<Object>();
                        
                        for (int i = 0; i < odau.cc(); i++)
                        {
                            int res1 = 0;
                            if (aao.Count > 0)
                            {
                                res1 = aao.IndexOf(i);
                                if (res1 == -1)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                res1 = i;
                            }
                            
                            string fieldStr = odau.ck(i);
                            if (fieldStr != null)
                            {
                                Object vsql = null;
                                
                                int len = fieldStr.Length;
                                switch (odau.ec(i))
                                {
                                    case 'T':
                                    {
                                        // Only all-digit values of the exact length are parsed;
                                        // blank or malformed dates become null and are omitted.
                                        if (len == 14 && fieldStr.All (char.IsDigit))
                                        {
                                            vsql = makeDateTime(fieldStr);
                                        }
                                        break;
                                    }
                                    case 'L':
                                    {
                                        // A value starting with T, Y or 1 is true; anything else
                                        // is false.
                                        bool tf = ("TY1".IndexOf(fieldStr[0]) != -1);
                                        if (AppSettings.Format.mb > 0 || AppSettings.Format.mt)
                                        {
                                            vsql = makeNull(AppSettings.Format.oo(tf));
                                        }
                                        else
                                        {
                                            vsql = tf;
                                        }
                                        break;
                                    }
                                    case 'D':
                                    {
                                        if (len == 8 && fieldStr.All (char.IsDigit))
                                        {
                                            vsql = makeDateTime(fieldStr);
                                        }
                                        break;
                                    }
                                    default:
                                    {
                                        if (odau.cr(i))
                                        {
                                            if (AppSettings.Format.mt)
                                            {
                                                vsql = makeNull(fieldStr);
                                            }
                                            else
                                            {
                                                vsql = odau.cm(i);
                                            }
                                        }
                                        else
                                        {
                                            vsql = makeNull(fieldStr);
                                        }
                                        break;
                                    }
                                }
                                if (vsql != null)
                                {
                                    fields.Add(aap[res1]);
                                    values.Add(vsql);
                                }
                            }
                        }
                        
                        // A record whose values are all null is still inserted with an empty field
                        // list.
                        odao.acv (newTName, fields, values);
                        aac++;
                    }
                    n++;
                }
            }
            catch (Exception)
            {
                // Any exception ends the run; the record index n is reported so the failing record
                // can be found.
                aan = true;
                w.ReportProgress(0, new ProgressReport((ProgressKind)17, 0, n.ToString(), ""));
            }
                    
            mdbCloseO(w);
            
            if (!aan)
            {
                w.ReportProgress(0, new ProgressReport((ProgressKind)10, 0, aad, ""));
            }
            // True is returned even after an exception; failure is signaled through aan.
            return true;
        }

        private string makeNull(string line)
        {
              line = AppSettings.Format.oz(line);
              line = AppSettings.Format.oy(line);
            return line;
        }
    }
}
