/*
 * Wraps one OleDb connection to an MDB or ACCDB database file. OpenDatabase must succeed before
 * any table or column method is called, because they all use the Connection field, which starts
 * null. Opening tries the Jet 4.0 provider and then the ACE versions in turn. CreateDatabase
 * builds a new file through ADOX. GetColumnInfos turns the OLE DB column schema into DbfFields
 * descriptors, mapping each type code to a one-letter type, a width and a decimal count, and
 * GetFieldTypeName turns those into SQL type names for CREATE TABLE.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;

namespace Database
{
    public class AccessDatabase
    {
        /// <summary>
        /// Set by connectCore and used by every query; after a failed open it holds the last
        /// connection tried.
        /// </summary>
        private OleDbConnection Connection;
        /// <summary>
        /// LoadTable keeps its adapter and table here, replacing those of any earlier call.
        /// </summary>
        private OleDbDataAdapter daTemp;
        private DataTable loadedTable;

        public AccessDatabase()
            : base()
        {
            Connection = null;
            daTemp = null;
            loadedTable = null;
        }

        #region Connect methods
        /// <summary>
        /// Returns null on success, otherwise the message of the last failed attempt. For each
        /// provider the plain connection string is tried first. Only if that fails and a password
        /// is given is the same provider retried with the password; the first success stops the
        /// loop.
        /// </summary>
        private string connectCore(string fnameWithPath, string password)
        {
            string retv = null;
            // With password p this appends ";Jet OLEDB:Database Password=p;" to the connection
            // string.
            string strPassword = password == null ? "" : ";Jet OLEDB:Database Password=" + password + ";";
            List<string> providers = new List<string>() { 
                "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=", 
                "Provider=Microsoft.ACE.OLEDB.10.0;Data Source=", 
                "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=", 
                "Provider=Microsoft.ACE.OLEDB.14.0;Data Source=", 
                "Provider=Microsoft.ACE.OLEDB.15.0;Data Source=" 
            };
            foreach (string s in providers)
            {
                try
                {
                    Connection = new OleDbConnection(s + fnameWithPath);
                    Connection.Open();
                    retv = null;
                }
                catch (Exception e)
                {
                    retv = e.Message;
                    if (password == null) {continue;}
                    try
                    {
                        Connection = new OleDbConnection(s + fnameWithPath + strPassword);
                        Connection.Open();
                        retv = null;
                    }
                    catch (Exception ee)
                    {
                        retv = ee.Message;
                    }
                }
                if (retv == null) { break; }
            }
            return retv;
        }
        public bool OpenDatabase(string fnameWithPath, string password)
        {
            string s_error = connectCore(fnameWithPath, password);
            if (s_error == null) { return true; }
            string dlink = "http://www.microsoft.com/downloads/details.aspx?FamilyID=7554F536-8C28-4598-9B72-EF94E038C891&displaylang=en";
            // The provider's error text is replaced by hints. The second hint depends on process
            // bitness, since IntPtr.Size is 8 in a 64-bit process.
            s_error = "If your MDB/ACCDB file is protected with password, try to define a password." + Environment.NewLine;
            if (IntPtr.Size == 8) {s_error += Environment.NewLine + "You are using 64-bit version, try 32-bit version as well" + Environment.NewLine; }
            else { s_error += Environment.NewLine + "You are using 32-bit version, try 64-bit version as well" + Environment.NewLine;  }
            s_error += Environment.NewLine + "Try to install 2007 Office System Driver. This download will install a set of components  that  can  be used by non-Microsoft Office applications to read data from 2007 Microsoft Office system files." + Environment.NewLine + Environment.NewLine + dlink;
            // OK opens the driver download link; either button returns false.
            if (MessageBox.Show(s_error, Path.GetFileName(fnameWithPath), MessageBoxButtons.OKCancel) == DialogResult.OK) { Process.Start(dlink); }
            return false;
        }
        public bool CreateDatabase(string fileNameWithPath)
        {
            try
            {
                // ".mdb" in any letter case uses Jet 4.0. Every other extension tries the ACE
                // versions in order, ignoring each failure.
                if (Path.GetExtension(fileNameWithPath).ToLower() == ".mdb")
                {
                    ADOX.Catalog cat = new ADOX.Catalog();
                    cat.Create("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileNameWithPath);
                    cat = null;
                }
                else
                {
                    ADOX.Catalog cat = new ADOX.Catalog();
                    try
                    {
                        cat.Create("Provider=Microsoft.ACE.OLEDB.10.0;Data Source=" + fileNameWithPath);
                    }
                    catch
                    {
                        try
                        {
                            cat.Create("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileNameWithPath);
                        }
                        catch
                        {
                            try
                            {
                                cat.Create("Provider=Microsoft.ACE.OLEDB.14.0;Data Source=" + fileNameWithPath);
                            }
                            catch
                            {
                                try
                                {
                                    cat.Create("Provider=Microsoft.ACE.OLEDB.15.0;Data Source=" + fileNameWithPath);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    cat = null;
                }
                // Success is judged by whether the file exists afterwards, not by which provider
                // worked.
                return File.Exists(fileNameWithPath);
            }
            catch
            {
                // Any exception, e.g. from the Jet path, yields false.
                return false;
            }
        }
        #endregion
        #region Table methods
        public List<string> GetTableNames()
        {
            List<string> names = new List<string>();
            // The schema lists tables of every kind. Only rows whose TABLE_TYPE is exactly "TABLE"
            // are kept, so views and system tables are left out.
            using (DataTable dt = Connection.GetSchema("Tables"))
            {
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    if (dt.Rows[j].ItemArray[dt.Columns.IndexOf("TABLE_TYPE")].ToString() == "TABLE")
                    {
                        names.Add(dt.Rows[j].ItemArray[dt.Columns.IndexOf("TABLE_NAME")].ToString());
                    }
                }
            }
            return names;
        }
        public List<DbfFields.FieldDescriptor> GetColumnInfos(string tableName)
        {
            // The restriction array is catalog, schema, table, so only this table's columns come
            // back; they are then sorted by ORDINAL_POSITION into table order.
            DataTable dt = Connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tableName });
            DataRow[] rows = dt.Select(null, "ORDINAL_POSITION", DataViewRowState.CurrentRows);
            List<DbfFields.FieldDescriptor> columns = new List<DbfFields.FieldDescriptor>();
            int groupNo = 0;
            foreach (DataRow dr in rows)
            {
                char dataType = getColumnDataType((int)dr["DATA_TYPE"]);
                // getInt turns DBNull and non-numbers into 0, which lets getColumnLength fall back
                // to a default width. The decimals come from NUMERIC_PRECISION.
                int length = getColumnLength((int)dr["DATA_TYPE"], getInt(dr["CHARACTER_MAXIMUM_LENGTH"]));
                int decimals = getColumnDecimals((int)dr["DATA_TYPE"], getInt(dr["NUMERIC_PRECISION"]));

                // E.g. width 20 with 15 decimals: 20 - 15 = 5 is at most 10, so the column becomes
                // width 10 with 9 decimals.
                if ((decimals == 15) && ((length - decimals) <= 10)) { length = 10; decimals = 9; }

                DbfFields.FieldDescriptor column = new DbfFields.FieldDescriptor(dr["COLUMN_NAME"].ToString(), dataType, length, decimals);

                // groupNo is the column's zero-based place in the sorted list. If the built
                // caption equals one already taken, it is rebuilt from an empty name and the same
                // groupNo.
                string caption = column.BuildColumnName(column.Name, groupNo);
                foreach (DbfFields.FieldDescriptor taken in columns) { if (taken.Caption == caption) { caption = column.BuildColumnName("", groupNo); break; } }
                column.Caption = caption;

                columns.Add(column);
                groupNo++;
            }
            return columns;
        }
        /// <summary>
        /// The table name is bracketed. A fill error is passed on to the caller, so no empty or
        /// partly filled table comes back as if it were whole.
        /// </summary>
        public DataTable LoadTable(string tableName)
        {
            daTemp = new OleDbDataAdapter("SELECT * FROM [" + tableName + "]", Connection);
            // The command builder registers with the adapter and derives its insert, update and
            // delete commands from the SELECT.
            new OleDbCommandBuilder(daTemp);
            loadedTable = new DataTable();
            try 
            {
                daTemp.Fill(loadedTable);
            }
            catch (Exception erx)
            {
                throw new DataException("Cannot load table " + tableName + ": " + erx.Message, erx);
            }
            return loadedTable;
        }
        /// <summary>
        /// Returns null on any failure; the caller owns the returned reader and must close it.
        /// </summary>
        public OleDbDataReader OpenReader(string tableName)
        {
            try
            {
                string sqlSelect = "Select * From " + tableName;
                OleDbCommand cmdSelect = new OleDbCommand(sqlSelect, Connection);
                return cmdSelect.ExecuteReader();
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// sqlFields goes verbatim inside the parentheses, e.g. "[A] Int, [B] Varchar(10)". Any
        /// error returns false and its message is discarded; DropTable works the same way.
        /// </summary>
        public Boolean CreateTable(string newTable, string sqlFields)
        {
            try
            {
                using (OleDbCommand cmd = new OleDbCommand("CREATE TABLE [" + newTable + "] (" + sqlFields + ");", Connection))
                {
                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception erx) { if (erx != null) { erx = null; } }
            return false;
        }
        public Boolean DropTable(string newTable)
        {
            try
            {
                using (OleDbCommand cmd = new OleDbCommand("DROP TABLE [" + newTable + "];", Connection))
                {
                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception erx) { if (erx != null) { erx = null; } }
            return false;
        }
        /// <summary>
        /// OleDb binds "?" markers by position, so the "@" names given to the parameters are
        /// ignored. dataValue must follow fieldName's order and hold at least as many entries. E.g.
        /// fields A and B into T give "INSERT INTO [T] ([A], [B]) VALUES (?, ?);".
        /// </summary>
        public void InsertRow(string newTable, List<string> fieldName, List<object> dataValue)
        {
            OleDbCommand command;
            command = new OleDbCommand();
            command.Connection = Connection;
            string sql_fn = "";
            string sql_fv = "";
            for(int j=0; j<fieldName.Count; j++)
            {
                string field = fieldName[j];
                if (sql_fn != "") { sql_fn += ", "; }
                if (sql_fv != "") { sql_fv += ", "; }
                sql_fn += "[" + field + "]";
                sql_fv += "?";
            }
            string sql = "INSERT INTO [" + newTable + "] (" + sql_fn + ") VALUES (" + sql_fv + ");";
            command.CommandText = sql;
            for(int j=0; j<fieldName.Count; j++)
            {
                string field = fieldName[j];
                command.Parameters.AddWithValue("@" + field, dataValue[j]);
            }
            try
            {
                // A failed insert shows a message box with the SQL and returns normally, so the
                // caller is not told.
                command.ExecuteNonQuery();
            }
            catch (Exception er) 
            {
                MessageBox.Show(er.Message + "\n" + sql, "Please send us error message.");
                if (er != null) { er = null; }
            }
            command.Dispose();
        }
        #endregion
        #region Column methods
        private int getInt(object o)
        {
            // Convert.ToInt32 throws for DBNull or for text that is not a number, and either case
            // becomes 0.
            try {return Convert.ToInt32(o);}
            catch {return 0;}
        }
        private char getColumnDataType(int typeCode)
        {
            // Maps an OLE DB type code to a one-letter field type; codes not listed fall to 'C'.
            switch (typeCode)
            {
                case 11: // Boolean -> L - Logical
                    return 'L';
                case 4: //Single (IEEE 754 floating point number) -> N - Numeric
                case 10:
                case 14:
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                    return 'N';
                case 2: // Short integer -> N - Numeric
                case 3: // Integer -> N - Numeric
                    return 'N';
                case 5: // Double precision number floating
                    return 'B';
                case 6: // Money
                    return 'Y';
                case 7: // DateTime -> D - Date
                    return 'D';
                case 131:
                    return 'M';
                case 135:
                    return 'T';
                case 200:
                case 201:
                case 202:
                case 203:
                case 204:
                case 205:
                    return 'M';
                case 8: // BSTR - string of alpha numeric characters -> C - Character
                case 9:
                case 12:
                case 15:
                case 13:
                default:
                    return 'C';
            }
        }
        /// <summary>
        /// For 'N', a width over 9 gives Double. So Integer and Short columns, given width 10 by
        /// getColumnLength, come out as Double. Width 9 or less gives Int at scale 0, otherwise
        /// Float.
        /// </summary>
        public string GetFieldTypeName(char dataType, int length, int decimals)
        {
            switch (dataType)
            {
                case 'L': // Logical
                    return "Logical";
                case 'C': // Character
                    return "Varchar(" + length.ToString() + ")";
                case 'F': // Float
                case 'N': // Numeric
                    if (length > 9) { return "Double"; }
                    // E.g. 'N' with width 6 and 0 decimals gives Int; width 6 with 2 decimals
                    // gives Float.
                    return decimals == 0 ? "Int" : "Float";
                case 'D': // Date
                    return "DateTime";
                case 'Y':
                case 'B':
                    return "Float";
                case 'I':
                case '+':
                    return "Int";
                case 'E':
                case 'H':
                case 'J':
                case 'K':
                    return "Varchar(" + length.ToString() + ")";
                case 'G':
                case 'M':
                    return "Memo";
                case 'T':
                    return "DateTime";
            }
            // Any letter not listed becomes Varchar of the given width.
            return "Varchar(" + length.ToString() + ")";
        }
        private int getColumnLength(int typeCode, int length)
        {
            // A reported width is kept. Only a zero width takes the per-type default, and codes
            // not listed get 255.
            if (length != 0) { return length; }
            switch (typeCode)
            {
                case 2: // Short integer
                    return 10;
                case 3: // Integer
                    return 10;
                case 4: // Single (IEEE 754 floating point number)
                    return 20;
                case 5: // Double precision number floating
                    return 20;
                case 6: // Money
                    return 20;
                case 7: // Date
                    return 8;
                case 11: // Boolean
                    return 1;
                case 10: // Error
                    return 10;
                case 14:
                    return 20;
                case 72:
                    return 36;
                case 16:
                    return 4;
                case 17:
                    return 4;
                case 18:
                    return 6;
                case 19:
                    return 10;
                case 20:
                    return 20;
                case 21:
                    return 20;
                case 135:
                    return ((length == 0) ? 20 : length);
            }
            return 255;
        }
        private int getColumnDecimals(int typeCode, int decimals)
        {
            // Integer-like, date and boolean codes get 0 decimals, codes 4 and 14 get a fixed 5,
            // and the rest keep the NUMERIC_PRECISION passed in.
            switch (typeCode)
            {
                case 2: // Short integer
                case 3: // Integer
                case 7: // Date
                case 11: // Boolean
                case 10: // Error
                case 16:
                case 17:
                case 18:
                case 19:
                case 20:
                case 21:
                case 135:
                    return 0;
                case 4: // Single (IEEE 754 floating point number)
                case 14:
                    return 5;
                case 5: // Double precision number floating
                case 6: // Money
                case 8:
                case 9:
                case 12:
                case 13:
                case 15:
                    return decimals;
            }
            return decimals;
        }
        #endregion
    }
}
