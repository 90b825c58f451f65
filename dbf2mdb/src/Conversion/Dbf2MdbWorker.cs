using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Data.OleDb;
using System.ComponentModel;
using System.Collections.Generic;

using TextPreview;
using DbfConversion;
using Shared;
using FileActions;
using Progress;

namespace Conversion
{
    /// <summary>
    /// Copies one DBF table into an Access database: opens or creates the database, builds the
    /// table from the DBF fields, then inserts the records.
    /// </summary>
    public class Dbf2MdbWorker : ConverterBase
    {
        Database.AccessDatabase odao = null;
        DbfApi.DbfTable odau = null;
        string newTName;
        
        public override string GetVersion()
        {
            return "3.45";
        }

        public override string GetProductCode()
        {
            return "dbf2mdb";
        }

        public override string GetConverterName()
        {
            return "DBF to MDB Converter";
        }

        /// <summary>
        /// Always returns an empty list; no files are gathered here.
        /// </summary>
        public override List<string> ListSourceItems(string path, bool bl)
        {
            List<string> ls = new List<string>();
            
            return ls;
        }

        /// <summary>
        /// Opens the source DBF at zx; odau is left null on any failure so later steps can tell
        /// nothing is open.
        /// </summary>
        public override bool OpenSource(BackgroundWorker w)
        {
            bool success = false;
            try
            {
                w.ReportProgress(0, new ProgressReport(ProgressKind.Loading, 0, SourceFile, ""));

                odau = new DbfApi.DbfTable();
                if (odau.HasHandle())
                {
                    // Assignment inside the condition: success records whether the open succeeded.
                    if (success = odau.OpenFile(SourceFile))
                    {
                        odau.ChangeDateFormat("asis");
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
        
        public override bool CloseSource()
        {
            if (odau != null)
            {
                odau.CloseFile();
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
                odao = new Database.AccessDatabase();
                if (!File.Exists(OutputFile))
                {
                    try
                    {
                        if (!odao.CreateDatabase(OutputFile))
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
                if (File.Exists(OutputFile))
                {
                    w.ReportProgress(0, new ProgressReport(ProgressKind.Loading, 0, OutputFile, ""));
                    try
                    {
                        if (!odao.OpenDatabase(OutputFile, null))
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
                List<string> tnames = odao.GetTableNames();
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
            newTName = (CurrentTable != null) ? CurrentTable : Path.GetFileNameWithoutExtension(SourceFile);
            var tnames = odao.GetTableNames();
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
                        PendingFileAction = SharedState.Options.optsDoRecreateAccessTable;
                        if (PendingFileAction == ExistingFileAction.askType)
                        {
                            w.ReportProgress(0, new ProgressReport(ProgressKind.AskExistingTable, 0, SourceFile, newTName));
                            UserResponse.WaitOne();
                        }
                        
                        switch (PendingFileAction)
                        {
                            // Overwrite and any unknown value drop the existing table before it is
                            // created again.
                            default:
                            {
                                odao.DropTable(newTName);    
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
            for (int j = 0; j < odau.GetFieldCount(); j++)
            {
                string fname = odau.GetFieldName(j);
                // When a field selection exists, only listed fields are kept and aap gives each
                // its output name.
                if (RecordRows.Count > 0)
                {
                    int r = RecordRows.IndexOf(j);
                    if (r == -1)
                    {
                        continue;
                    }
                    fname = RecordValues[r];
                }
                
                    string fs1 = "[" + fname + "] ";
                    int fsize = odau.GetFieldLength(j);
                    char ftype = odau.GetFieldType(j);
                    // In all-character mode, columns are sized for their text form: 17 for
                    // datetime, 10 for date, 5 for a mapped logical.
                    if (SharedState.Options.allCharacter && !odau.IsMemo(j))
                    {
                        switch (ftype)
                        {
                            case 'T':
                            {
                                if (SharedState.Options.dateType != 9)
                                {
                                    fsize = 17;
                                }
                                break;
                            }
                            case 'L':
                            {
                                if (SharedState.Options.logical > 0)
                                {
                                    fsize = 5;
                                }
                                break;
                            }
                            case 'D':
                            {
                                if (SharedState.Options.dateType != 9)
                                {
                                    fsize = 10;
                                }
                                break;
                            }
                        }
                        fs1 += odao.GetFieldTypeName('C', fsize, odau.GetFieldDecimal(j));
                    }
                    else
                    {
                        // A mapped logical is stored as 5 characters, enough for "False".
                        if (ftype == 'L' && SharedState.Options.logical > 0)
                        {
                            ftype = 'C';
                            fsize = 5;
                        }
                        fs1 += odao.GetFieldTypeName(ftype, fsize, odau.GetFieldDecimal(j));
                    }
                
                if (fs.Length > 0)
                {
                    fs += ", ";
                }
                fs += fs1;
            }
            
            if (odao.CreateTable(newTName, fs))
            {
                return 1;
            }
            w.ReportProgress(0, new ProgressReport(ProgressKind.CannotCreate, 0, newTName, ""));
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
        public override string ResolveOutputPath(string path)
        {
            switch (SharedState.Options.outputType)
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
            if (SharedState.Options.allCharacter)
            {
                return makeNull(FormatDateTime(code3, code2, code, code4, code5, code6));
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
        public override bool RunDefaultConversion(BackgroundWorker w)
        {
            FileInfo fi = new FileInfo(SourceFile);
            long size = fi.Length;
            ProgressTotal = 100;
            w.ReportProgress(0, new ProgressReport(ProgressKind.SetMaximum, ProgressTotal, "", ""));

            Encoding enc = SharedState.Options.GetEncoding(SharedState.Options.InputEncoding);
            odau.UseEncoding(enc);
            
            // Field mapping is rebuilt from the DBF field names for every table.
            RecordRows.Clear();
            RecordValues.Clear();
            for (int i = 0; i < odau.GetFieldCount(); i++)
            {
                AddRecord(i, odau.GetFieldName(i));
            }
            
            if (!mdbOpenO(w))
            {
                w.ReportProgress(0, new ProgressReport(ProgressKind.CannotCreate, 0, OutputFile, ""));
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
                    IsCancelled = true;
                    mdbCloseO(w);
                    return false;
                }
                else if (m == 0)
                {
                    w.ReportProgress(0, new ProgressReport(ProgressKind.TableSkipped, 0, newTName, ""));
                    mdbCloseO(w);
                    return true;
                }
                
                n = 0;
                while (n < odau.RecordCount())
                {
                    // Stops after record index aam or when aan is set, so up to aam+1 records are
                    // read.
                    if (n > InvalidIndex || IsCancelled)
                    {
                        break;
                    }
                    // Progress is reported only when the whole percent changes, which keeps UI
                    // messages at no more than 101.
                    int pr = (int) (100d * n / odau.RecordCount());
                    if (prev != pr)
                    {
                        w.ReportProgress(pr, new ProgressReport(ProgressKind.Step, pr, "", ""));
                        prev = pr;
                    }
                    
                    odau.LoadRecord(n);

                    // With mg set, records for which ct() is true are skipped.
                    if (!SharedState.Options.skipDeleted || !odau.IsCurrentRecordDeleted())
                    {
                        var fields = new List<string>();
                        var values = new List<Object>();
                        
                        for (int i = 0; i < odau.GetFieldCount(); i++)
                        {
                            int res1 = 0;
                            if (RecordRows.Count > 0)
                            {
                                res1 = RecordRows.IndexOf(i);
                                if (res1 == -1)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                res1 = i;
                            }
                            
                            string fieldStr = odau.GetText(i);
                            if (fieldStr != null)
                            {
                                Object vsql = null;
                                
                                int len = fieldStr.Length;
                                switch (odau.GetFieldType(i))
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
                                        if (SharedState.Options.logical > 0 || SharedState.Options.allCharacter)
                                        {
                                            vsql = makeNull(SharedState.Options.FormatLogical(tf));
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
                                        if (odau.IsNumeric(i))
                                        {
                                            if (SharedState.Options.allCharacter)
                                            {
                                                vsql = makeNull(fieldStr);
                                            }
                                            else
                                            {
                                                vsql = odau.GetNumber(i);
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
                                    fields.Add(RecordValues[res1]);
                                    values.Add(vsql);
                                }
                            }
                        }
                        
                        // A record whose values are all null is still inserted with an empty field
                        // list.
                        odao.InsertRow (newTName, fields, values);
                        RecordCount++;
                    }
                    n++;
                }
            }
            catch (Exception)
            {
                // Any exception ends the run; the record index n is reported so the failing record
                // can be found.
                IsCancelled = true;
                w.ReportProgress(0, new ProgressReport(ProgressKind.RecordError, 0, n.ToString(), ""));
            }
                    
            mdbCloseO(w);
            
            if (!IsCancelled)
            {
                w.ReportProgress(0, new ProgressReport(ProgressKind.Done, 0, OutputFile, ""));
            }
            // True is returned even after an exception; failure is signaled through aan.
            return true;
        }

        private string makeNull(string line)
        {
              line = SharedState.Options.ConvertText(line);
              line = SharedState.Options.CleanText(line);
            return line;
        }
    }
}
