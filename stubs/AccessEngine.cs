// Stand-in for the Access database engine, written for this project. Mono has no working
// System.Data.OleDb provider and ADOX.Catalog is a Windows COM class, so these classes of the same
// names are compiled into each program instead (the compiler prefers them; CS0436 is silenced).
// They hold only the members Database.AccessDatabase calls.
//
// Real .mdb/.accdb files cannot be read. The "database file" here is a DataSet written as XML
// with its schema (DataSet.WriteXml with XmlWriteMode.WriteSchema): one element per table in the
// schema, one element per row in the data. The engine takes exactly the SQL AccessDatabase sends:
// CREATE TABLE, DROP TABLE, INSERT with positional parameters and SELECT *. Every change is saved
// to the file at once; a statement it cannot parse throws, as a real provider would.

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbConnection
    {
        internal DataSet Data;
        internal string FilePath;
        long savedLength = -1;
        DateTime savedTime;
        DataSet rowSet;

        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public string ConnectionString { get; set; }

        /// <summary>Loads the whole database file; a missing or foreign file throws.</summary>
        public void Open()
        {
            string path = DataSourceOf(ConnectionString);
            if (!File.Exists(path)) { throw new FileNotFoundException("Could not find file '" + path + "'.", path); }
            DataSet ds = new DataSet();
            try
            {
                if (!StartsWithSchema(path)) { throw new InvalidDataException("No inline schema."); }
                ds.ReadXml(path, XmlReadMode.ReadSchema);
            }
            catch (Exception e) { throw new InvalidOperationException("Unrecognized database format '" + path + "'.", e); }
            FilePath = path;
            Data = ds;
        }

        /// <summary>True when the root element's first child is an xs:schema, as WriteXml writes it.</summary>
        static bool StartsWithSchema(string path)
        {
            using (XmlReader r = XmlReader.Create(path))
            {
                r.MoveToContent();
                r.Read();
                return r.MoveToContent() == XmlNodeType.Element && r.LocalName == "schema" && r.NamespaceURI == "http://www.w3.org/2001/XMLSchema";
            }
        }

        /// <summary>Only "Tables" is known: one row per table with TABLE_NAME and TABLE_TYPE "TABLE".</summary>
        public DataTable GetSchema(string collectionName)
        {
            if (!string.Equals(collectionName, "Tables", StringComparison.OrdinalIgnoreCase)) { throw new ArgumentException("Unknown schema collection " + collectionName); }
            DataTable dt = new DataTable("Tables");
            dt.Columns.Add("TABLE_NAME", typeof(string));
            dt.Columns.Add("TABLE_TYPE", typeof(string));
            foreach (DataTable t in Database.Tables) { dt.Rows.Add(t.TableName, "TABLE"); }
            return dt;
        }

        /// <summary>Only OleDbSchemaGuid.Columns; restrictions[2], when given, names the table.</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema != OleDbSchemaGuid.Columns) { throw new ArgumentException("Unknown schema " + schema); }
            string only = (restrictions != null && restrictions.Length > 2) ? restrictions[2] as string : null;
            DataTable dt = new DataTable("Columns");
            dt.Columns.Add("TABLE_NAME", typeof(string));
            dt.Columns.Add("COLUMN_NAME", typeof(string));
            dt.Columns.Add("ORDINAL_POSITION", typeof(long));
            dt.Columns.Add("DATA_TYPE", typeof(int));
            dt.Columns.Add("CHARACTER_MAXIMUM_LENGTH", typeof(long));
            dt.Columns.Add("NUMERIC_PRECISION", typeof(int));
            foreach (DataTable t in Database.Tables)
            {
                if (only != null && !string.Equals(only, t.TableName, StringComparison.OrdinalIgnoreCase)) { continue; }
                foreach (DataColumn c in t.Columns)
                {
                    int[] code;
                    if (!TypeCodes.TryGetValue(c.DataType, out code)) { code = new[] { c.MaxLength > 0 ? 130 : 203, 0 }; }
                    dt.Rows.Add(t.TableName, c.ColumnName, c.Ordinal + 1, code[0],
                        code[0] == 130 ? (object)(long)c.MaxLength : DBNull.Value,
                        code[1] > 0 ? (object)code[1] : DBNull.Value);
                }
            }
            return dt;
        }

        /// <summary>OLE DB DATA_TYPE and NUMERIC_PRECISION by column type, as Jet reports them.
        /// Strings are 130 (Text) when they have a MaxLength, else 203 (Memo).</summary>
        static readonly Dictionary<Type, int[]> TypeCodes = new Dictionary<Type, int[]>
        {
            { typeof(bool), new[] { 11, 0 } }, { typeof(byte), new[] { 17, 3 } }, { typeof(short), new[] { 2, 5 } },
            { typeof(int), new[] { 3, 10 } }, { typeof(long), new[] { 20, 19 } }, { typeof(float), new[] { 4, 7 } },
            { typeof(double), new[] { 5, 15 } }, { typeof(decimal), new[] { 6, 19 } }, { typeof(DateTime), new[] { 7, 0 } },
            { typeof(Guid), new[] { 72, 0 } }, { typeof(byte[]), new[] { 128, 0 } }
        };

        internal DataSet Database { get { if (Data == null) throw new InvalidOperationException("The connection is not open."); return Data; } }

        internal DataTable Table(string name)
        {
            if (!Database.Tables.Contains(name)) throw new InvalidOperationException("The Microsoft Access database engine cannot find the input table or query '" + name + "'.");
            return Database.Tables[name];
        }

        /// <summary>Writes the whole database back; on failure the file is reloaded so memory matches it.</summary>
        internal void Save()
        {
            rowSet = null;
            try { Data.WriteXml(FilePath, XmlWriteMode.WriteSchema); Saved(); }
            catch { Open(); throw; }
        }

        /// <summary>
        /// Saves one inserted row. Rewriting the whole file for every INSERT would take time growing
        /// with the table, so when the file is still as this connection last wrote it, the row's
        /// element is written over the root's closing tag, followed by that tag again.
        /// </summary>
        internal void SaveRow(DataRow row)
        {
            FileInfo fi = new FileInfo(FilePath);
            if (!fi.Exists || fi.Length != savedLength || fi.LastWriteTimeUtc != savedTime || Data.Namespace != "" || row.Table.Namespace != "") { Save(); return; }
            try
            {
                if (rowSet == null || rowSet.Tables[0].TableName != row.Table.TableName)
                {
                    rowSet = new DataSet(Data.DataSetName);
                    rowSet.Tables.Add(row.Table.Clone());
                }
                rowSet.Tables[0].Clear();
                rowSet.Tables[0].ImportRow(row);
                StringWriter sw = new StringWriter();
                rowSet.WriteXml(sw, XmlWriteMode.IgnoreSchema);
                string xml = sw.ToString(), root = XmlConvert.EncodeLocalName(Data.DataSetName), end = "</" + root + ">";
                int from = xml.IndexOf('>', xml.IndexOf("<" + root)) + 1;
                byte[] text = Encoding.UTF8.GetBytes(xml.Substring(from, xml.LastIndexOf(end) - from).TrimStart('\r', '\n') + end + "\n");
                using (FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.ReadWrite))
                {
                    byte[] tail = new byte[Math.Min(fs.Length, 4096)];
                    fs.Seek(-tail.Length, SeekOrigin.End);
                    for (int got = 0; got < tail.Length; ) { got += fs.Read(tail, got, tail.Length - got); }
                    string tailText = Encoding.UTF8.GetString(tail);
                    int at = tailText.LastIndexOf(end);
                    if (at < 0 || tailText.Substring(at + end.Length).Trim().Length > 0) { fs.Close(); Save(); return; }
                    fs.Position = fs.Length - Encoding.UTF8.GetByteCount(tailText.Substring(at));
                    fs.Write(text, 0, text.Length);
                    fs.SetLength(fs.Position);
                }
                Saved();
            }
            catch { Open(); throw; }
        }

        void Saved() { FileInfo fi = new FileInfo(FilePath); savedLength = fi.Length; savedTime = fi.LastWriteTimeUtc; }

        /// <summary>The path after "Data Source="; other parts, such as a password, are ignored.</summary>
        internal static string DataSourceOf(string connectionString)
        {
            foreach (string part in (connectionString ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))
                {
                    return part.Substring(eq + 1).Trim().Trim('"');
                }
            }
            throw new ArgumentException("The connection string names no Data Source.");
        }
    }

    public class OleDbParameter { public string ParameterName; public object Value; }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            OleDbParameter p = new OleDbParameter { ParameterName = parameterName, Value = value };
            Add(p);
            return p;
        }
    }

    public class OleDbCommand : IDisposable
    {
        const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        const string Name = @"(?<t>\[[^\]]+\]|[^\s\[(;]+)";
        static readonly Regex CreateSql = new Regex(@"^\s*CREATE\s+TABLE\s+" + Name + @"\s*\((?<f>.*)\)\s*;?\s*$", Opt);
        static readonly Regex DropSql = new Regex(@"^\s*DROP\s+TABLE\s+" + Name + @"\s*;?\s*$", Opt);
        static readonly Regex InsertSql = new Regex(@"^\s*INSERT\s+INTO\s+" + Name + @"\s*\((?<c>(?:\[[^\]]*\]|[^\[\])])*)\)\s*VALUES\s*\(.*\)\s*;?\s*$", Opt);
        static readonly Regex SelectSql = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(?<t>\[[^\]]+\]|.+?)\s*;?\s*$", Opt);
        static readonly Regex FieldSql = new Regex(@"^\s*(?<n>\[[^\]]+\]|[^\s\[]+)\s+(?<ty>[a-z]+)\s*(?:\(\s*(?<len>\d+)\s*(?:,\s*\d+\s*)?\))?(?:\s+(?:NOT\s+)?NULL)?\s*$", Opt);

        public OleDbCommand() { Parameters = new OleDbParameterCollection(); }

        public OleDbCommand(string commandText, OleDbConnection connection) : this() { CommandText = commandText; Connection = connection; }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }

        public void Dispose() { }

        /// <summary>CREATE TABLE, DROP TABLE or INSERT INTO; the file is saved after each.</summary>
        public int ExecuteNonQuery()
        {
            DataSet ds = Connection.Database;
            Match m;
            DataRow row = null;
            if ((m = CreateSql.Match(CommandText)).Success)
            {
                string name = Unbracket(m.Groups["t"].Value);
                if (ds.Tables.Contains(name)) { throw new InvalidOperationException("Table '" + name + "' already exists."); }
                DataTable t = new DataTable(name);
                foreach (string field in SplitList(m.Groups["f"].Value)) { t.Columns.Add(ColumnOf(field)); }
                if (string.Equals(ds.DataSetName, name, StringComparison.OrdinalIgnoreCase)) { ds.DataSetName = name + "_Database"; }
                ds.Tables.Add(t);
            }
            else if ((m = DropSql.Match(CommandText)).Success)
            {
                ds.Tables.Remove(Connection.Table(Unbracket(m.Groups["t"].Value)));
            }
            else if ((m = InsertSql.Match(CommandText)).Success)
            {
                DataTable t = Connection.Table(Unbracket(m.Groups["t"].Value));
                List<string> columns = SplitList(m.Groups["c"].Value);
                if (columns.Count != Parameters.Count) { throw new InvalidOperationException("Number of query values and destination fields are not the same."); }
                row = t.NewRow();
                for (int i = 0; i < columns.Count; i++)
                {
                    DataColumn c = t.Columns[Unbracket(columns[i])];
                    if (c == null) { throw new InvalidOperationException("The INSERT INTO statement contains the unknown field name '" + columns[i] + "'."); }
                    row[c] = ValueFor(c, Parameters[i].Value);
                }
                t.Rows.Add(row);
            }
            else
            {
                throw new InvalidOperationException("Syntax error in SQL statement: " + CommandText);
            }
            if (row != null) { Connection.SaveRow(row); return 1; }
            Connection.Save();
            return 0;
        }

        /// <summary>SELECT * FROM one table; the reader works on a copy.</summary>
        public OleDbDataReader ExecuteReader()
        {
            DataTable copy = new DataTable();
            new OleDbDataAdapter(CommandText, Connection).Fill(copy);
            return new OleDbDataReader(copy.CreateDataReader());
        }

        internal DataTable SelectTable()
        {
            Match m = SelectSql.Match(CommandText ?? "");
            if (!m.Success) { throw new InvalidOperationException("Syntax error in SQL statement: " + CommandText); }
            return Connection.Table(Unbracket(m.Groups["t"].Value));
        }

        /// <summary>"[a] Varchar(10)" and the like: the field types AccessDatabase.GetFieldTypeName gives.</summary>
        static DataColumn ColumnOf(string field)
        {
            Match m = FieldSql.Match(field);
            if (!m.Success) { throw new InvalidOperationException("Syntax error in field definition: " + field); }
            DataColumn c = new DataColumn(Unbracket(m.Groups["n"].Value));
            switch (m.Groups["ty"].Value.ToLowerInvariant())
            {
                case "varchar": case "text": case "char":
                    c.DataType = typeof(string);
                    c.MaxLength = m.Groups["len"].Success ? int.Parse(m.Groups["len"].Value) : 255;
                    break;
                case "memo": case "longtext": c.DataType = typeof(string); break;
                case "int": case "integer": case "long": c.DataType = typeof(int); break;
                case "short": case "smallint": c.DataType = typeof(short); break;
                case "byte": c.DataType = typeof(byte); break;
                case "float": case "double": c.DataType = typeof(double); break; // Jet FLOAT is 8 bytes
                case "single": case "real": c.DataType = typeof(float); break;
                case "currency": case "money": case "decimal": c.DataType = typeof(decimal); break;
                case "logical": case "yesno": case "bit": c.DataType = typeof(bool); break;
                case "datetime": case "date": c.DataType = typeof(DateTime); c.DateTimeMode = DataSetDateTime.Unspecified; break;
                default: throw new InvalidOperationException("Syntax error in field definition: " + field);
            }
            return c;
        }

        /// <summary>Converts a parameter to the column's type; blank text in a non-text column is null.</summary>
        static object ValueFor(DataColumn c, object value)
        {
            if (value == null || value is DBNull) { return DBNull.Value; }
            if (c.DataType == typeof(string)) { return Convert.ToString(value, CultureInfo.CurrentCulture); }
            if (value is string && ((string)value).Trim().Length == 0) { return DBNull.Value; }
            try { return Convert.ChangeType(value, c.DataType, CultureInfo.CurrentCulture); }
            catch (Exception)
            {
                try { return Convert.ChangeType(value, c.DataType, CultureInfo.InvariantCulture); }
                catch (Exception) { throw new InvalidOperationException("Data type mismatch in criteria expression (field '" + c.ColumnName + "')."); }
            }
        }

        /// <summary>Splits at commas outside brackets and parentheses.</summary>
        static List<string> SplitList(string text)
        {
            List<string> parts = new List<string>();
            StringBuilder sb = new StringBuilder();
            int depth = 0;
            bool inName = false;
            foreach (char ch in text)
            {
                if (ch == '[') inName = true;
                else if (ch == ']') inName = false;
                else if (!inName && ch == '(') depth++;
                else if (!inName && ch == ')') depth--;
                if (ch == ',' && !inName && depth == 0) { parts.Add(sb.ToString().Trim()); sb.Length = 0; }
                else sb.Append(ch);
            }
            if (sb.ToString().Trim().Length > 0 || parts.Count > 0) parts.Add(sb.ToString().Trim());
            return parts;
        }

        static string Unbracket(string name)
        {
            name = name.Trim();
            return name.StartsWith("[") && name.EndsWith("]") ? name.Substring(1, name.Length - 2) : name;
        }
    }

    public class OleDbDataAdapter
    {
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection) { SelectCommand = new OleDbCommand(selectCommandText, selectConnection); }

        public OleDbCommand SelectCommand { get; set; }

        /// <summary>
        /// Adds the table's columns that dataTable lacks, then copies every row. Decimal (Currency)
        /// columns come out as Double, so that callers treat their values as numbers.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            DataTable source = SelectCommand.SelectTable();
            foreach (DataColumn c in source.Columns)
            {
                Type type = c.DataType == typeof(decimal) ? typeof(double) : c.DataType;
                if (!dataTable.Columns.Contains(c.ColumnName)) { dataTable.Columns.Add(c.ColumnName, type); }
            }
            dataTable.BeginLoadData();
            foreach (DataRow r in source.Rows)
            {
                DataRow row = dataTable.NewRow();
                foreach (DataColumn c in source.Columns) { row[c.ColumnName] = r[c]; }
                dataTable.Rows.Add(row);
            }
            dataTable.EndLoadData();
            dataTable.AcceptChanges();
            return source.Rows.Count;
        }
    }

    /// <summary>Present only because AccessDatabase constructs one; no update commands are made.</summary>
    public class OleDbCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter) { }
    }

    public class OleDbDataReader : IDisposable
    {
        readonly DataTableReader reader;

        internal OleDbDataReader(DataTableReader reader) { this.reader = reader; }

        public int FieldCount { get { return reader.FieldCount; } }
        public object this[int i] { get { return reader[i]; } }
        public bool Read() { return reader.Read(); }
        public string GetName(int i) { return reader.GetName(i); }
        public object GetValue(int i) { return reader.GetValue(i); }
        public bool IsDBNull(int i) { return reader.IsDBNull(i); }
        public void Close() { reader.Close(); }
        public void Dispose() { reader.Dispose(); }
    }
}

namespace ADOX
{
    public class Catalog
    {
        /// <summary>Writes an empty database file; an existing file is an error, as with ADOX.</summary>
        public object Create(string connectString)
        {
            string path = System.Data.OleDb.OleDbConnection.DataSourceOf(connectString);
            if (File.Exists(path)) { throw new IOException("Database already exists."); }
            new DataSet("Database").WriteXml(path, XmlWriteMode.WriteSchema);
            return null;
        }
    }
}
