/*
 * Holds the dbf2sql options and converter in static fields, created once by the static constructor
 * before first use.
 */
using System;
using System.Windows.Forms;

namespace Shared
{
    class SharedState
    {
        public static global::Options.Dbf2SqlOptions Options;
        public static global::Dbf2Sql.DbfToSqlConverter Converter;
        static SharedState()
        {
            Options = new global::Options.Dbf2SqlOptions();
            Converter = new global::Dbf2Sql.DbfToSqlConverter();
        }
    }
}
