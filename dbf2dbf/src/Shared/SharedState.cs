/*
 * Holds the dbf2dbf options and converter in static fields, created once by the static constructor
 * before first use.
 */
using System;
using System.Windows.Forms;

namespace Shared
{
    class SharedState
    {
        public static global::Options.Dbf2DbfOptions Options;
        public static global::Converter.Dbf2DbfConverter Converter;
        static SharedState()
        {
            Options = new global::Options.Dbf2DbfOptions();
            Converter = new global::Converter.Dbf2DbfConverter();
        }
    }
}
