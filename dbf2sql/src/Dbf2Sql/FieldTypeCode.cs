namespace Dbf2Sql
{
    /// <summary>
    /// The SQL dialect of the script, as outputType holds it; 0 is the generic branch.
    /// </summary>
    public enum FieldTypeCode
    {
        Access = 1,
        MySQL,
        Oracle,
        Sqlite,
        SQLServer
    }
}
