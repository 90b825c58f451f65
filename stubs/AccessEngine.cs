// Stand-in for the Access database engine, written for this project. Mono has no working
// System.Data.OleDb provider and ADOX.Catalog is a Windows COM class, so these classes of the same
// names are compiled into each program instead (the compiler prefers them; CS0436 is silenced).
// They hold only the members Database.AccessDatabase calls.
//
// Real .mdb/.accdb files cannot be read. The "database file" here is a DataSet written as XML
// with its schema (DataSet.WriteXml with XmlWriteMode.WriteSchema). The engine takes exactly the
// SQL AccessDatabase sends: CREATE TABLE, DROP TABLE, INSERT with positional parameters and
// SELECT * FROM one table. The whole file is written again after every change.

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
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
        readonly string connectionString;
        string path;
        internal DataSet Data;

        public OleDbConnection(string connectionString) { this.connectionString = connectionString; }

        /// <summary>Loads the whole file; a missing file, or one without an inline schema, throws.</summary>
        public void Open()
        {
            string file = DataSourceOf(connectionString);
            using (XmlReader r = XmlReader.Create(file))
            {
                if (!r.ReadToFollowing("schema", "http://www.w3.org/2001/XMLSchema")) { throw new InvalidDataException("Not a database file: " + file); }
            }
            DataSet ds = new DataSet();
            ds.ReadXml(file, XmlReadMode.ReadSchema);
            path = file;
            Data = ds;
        }

        /// <summary>The "Tables" collection: one row per table, TABLE_TYPE "TABLE".</summary>
        public DataTable GetSchema(string collectionName)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("TABLE_NAME");
            dt.Columns.Add("TABLE_TYPE");
            foreach (DataTable t in Data.Tables) { dt.Rows.Add(t.TableName, "TABLE"); }
            return dt;
        }

        /// <summary>The columns of the table named by restrictions[2] (schema is always Columns).</summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("COLUMN_NAME");
            foreach (string n in new[] { "ORDINAL_POSITION", "DATA_TYPE", "CHARACTER_MAXIMUM_LENGTH", "NUMERIC_PRECISION" }) { dt.Columns.Add(n, typeof(int)); }
            DataTable t = Data.Tables[(string)restrictions[2]];
            if (t == null) { return dt; }
            foreach (DataColumn c in t.Columns)
            {
                int[] code;
                // Strings are Text (130) with a MaxLength, else Memo (203).
                if (!TypeCodes.TryGetValue(c.DataType, out code)) { code = new[] { c.MaxLength > 0 ? 130 : 203, 0 }; }
                dt.Rows.Add(c.ColumnName, c.Ordinal + 1, code[0],
                    c.MaxLength > 0 ? (object)c.MaxLength : DBNull.Value, code[1] > 0 ? (object)code[1] : DBNull.Value);
            }
            return dt;
        }

        /// <summary>OLE DB DATA_TYPE and NUMERIC_PRECISION by column type, as Jet reports them.</summary>
        static readonly Dictionary<Type, int[]> TypeCodes = new Dictionary<Type, int[]>
        {
            { typeof(short), new[] { 2, 5 } }, { typeof(int), new[] { 3, 10 } }, { typeof(long), new[] { 20, 19 } },
            { typeof(float), new[] { 4, 7 } }, { typeof(double), new[] { 5, 15 } }, { typeof(decimal), new[] { 6, 19 } },
            { typeof(bool), new[] { 11, 0 } }, { typeof(DateTime), new[] { 7, 0 } }
        };

        internal DataTable Table(string name)
        {
            DataTable t = Data.Tables[name];
            if (t == null) { throw new InvalidOperationException("No table '" + name + "'."); }
            return t;
        }

        internal void Save() { Data.WriteXml(path, XmlWriteMode.WriteSchema); }

        /// <summary>The "Data Source" part; the provider and any password are ignored.</summary>
        internal static string DataSourceOf(string connectionString)
        {
            return (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        }
    }

    /// <summary>Parameters are bound by position; their names are not used.</summary>
    public class OleDbParameterCollection : List<object>
    {
        public void AddWithValue(string parameterName, object value) { Add(value); }
    }

    public class OleDbCommand : IDisposable
    {
        const RegexOptions Opt = RegexOptions.IgnoreCase;
        static readonly Regex CreateSql = new Regex(@"^CREATE TABLE \[(?<t>[^\]]+)\] \((?:\s*\[(?<n>[^\]]+)\] (?<ty>\w+(?:\(\d+\))?),?)*\);?$", Opt);
        static readonly Regex DropSql = new Regex(@"^DROP TABLE \[(?<t>[^\]]+)\];?$", Opt);
        static readonly Regex InsertSql = new Regex(@"^INSERT INTO \[(?<t>[^\]]+)\] \((?:\s*\[(?<c>[^\]]+)\],?)*\) VALUES \(.*\);?$", Opt);
        static readonly Regex SelectSql = new Regex(@"^SELECT \* FROM (?:\[(?<t>[^\]]+)\]|(?<t>[^\[;]+));?$", Opt);

        public OleDbCommand() { Parameters = new OleDbParameterCollection(); }

        public OleDbCommand(string commandText, OleDbConnection connection) : this() { CommandText = commandText; Connection = connection; }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }

        public void Dispose() { }

        /// <summary>CREATE TABLE, DROP TABLE or INSERT INTO; returns the rows inserted.</summary>
        public int ExecuteNonQuery()
        {
            DataSet ds = Connection.Data;
            int rows = 0;
            Match m;
            if ((m = CreateSql.Match(CommandText)).Success)
            {
                string name = m.Groups["t"].Value;
                if (ds.Tables.Contains(name)) { throw new InvalidOperationException("Table '" + name + "' already exists."); }
                DataTable t = new DataTable(name);
                for (int i = 0; i < m.Groups["n"].Captures.Count; i++) { t.Columns.Add(ColumnOf(m.Groups["n"].Captures[i].Value, m.Groups["ty"].Captures[i].Value)); }
                // A table named like the DataSet's root element would not read back.
                if (string.Equals(ds.DataSetName, name, StringComparison.OrdinalIgnoreCase)) { ds.DataSetName = name + "_Database"; }
                ds.Tables.Add(t);
            }
            else if ((m = DropSql.Match(CommandText)).Success)
            {
                ds.Tables.Remove(Connection.Table(m.Groups["t"].Value));
            }
            else if ((m = InsertSql.Match(CommandText)).Success)
            {
                DataTable t = Connection.Table(m.Groups["t"].Value);
                DataRow row = t.NewRow();
                CaptureCollection columns = m.Groups["c"].Captures;
                // The DataRow converts each value to the column's type, or throws.
                for (int i = 0; i < columns.Count; i++) { row[columns[i].Value] = Parameters[i] ?? DBNull.Value; }
                t.Rows.Add(row);
                rows = 1;
            }
            else
            {
                throw new InvalidOperationException("Unsupported SQL: " + CommandText);
            }
            Connection.Save();
            return rows;
        }

        public OleDbDataReader ExecuteReader()
        {
            Match m = SelectSql.Match(CommandText);
            if (!m.Success) { throw new InvalidOperationException("Unsupported SQL: " + CommandText); }
            return new OleDbDataReader(Connection.Table(m.Groups["t"].Value.Trim()).CreateDataReader());
        }

        /// <summary>A column of a type AccessDatabase.GetFieldTypeName gives, such as "Varchar(10)".</summary>
        static DataColumn ColumnOf(string name, string type)
        {
            string[] parts = type.Split('(', ')');
            DataColumn c = new DataColumn(name, typeof(string));
            switch (parts[0].ToLowerInvariant())
            {
                case "varchar": c.MaxLength = int.Parse(parts[1]); break;
                case "memo": break;
                case "int": c.DataType = typeof(int); break;
                case "float": case "double": c.DataType = typeof(double); break; // Jet FLOAT is 8 bytes
                case "logical": c.DataType = typeof(bool); break;
                case "datetime": c.DataType = typeof(DateTime); break;
                default: throw new InvalidOperationException("Unknown field type " + type);
            }
            return c;
        }
    }

    public class OleDbDataAdapter
    {
        readonly OleDbCommand select;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection) { select = new OleDbCommand(selectCommandText, selectConnection); }

        /// <summary>Adds the table's columns and copies its rows into dataTable.</summary>
        public int Fill(DataTable dataTable)
        {
            int before = dataTable.Rows.Count;
            dataTable.Load(select.ExecuteReader().Reader);
            return dataTable.Rows.Count - before;
        }
    }

    /// <summary>AccessDatabase constructs one; no update commands are made.</summary>
    public class OleDbCommandBuilder
    {
        public OleDbCommandBuilder(OleDbDataAdapter adapter) { }
    }

    /// <summary>The return type of ExecuteReader: a wrapper over a DataTableReader.</summary>
    public class OleDbDataReader
    {
        internal readonly DataTableReader Reader;

        internal OleDbDataReader(DataTableReader reader) { Reader = reader; }
    }
}

namespace ADOX
{
    public class Catalog
    {
        /// <summary>Writes an empty database file; an existing file is an error, as with ADOX.</summary>
        public void Create(string connectString)
        {
            string path = System.Data.OleDb.OleDbConnection.DataSourceOf(connectString);
            if (File.Exists(path)) { throw new IOException("Database already exists."); }
            new DataSet("Database").WriteXml(path, XmlWriteMode.WriteSchema);
        }
    }
}
