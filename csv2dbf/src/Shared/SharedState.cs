/*
 * Keeps one csv2dbf options object and one converter in static fields, both made by the static
 * constructor before first use.
 */
using System;
using System.Windows.Forms;

namespace Shared
{
    class SharedState
    {
        public static global::Options.Csv2DbfOptions Options;
        public static global::Csv2Dbf.Converter.CsvToDbfConverter Converter;
        static SharedState()
        {
            Options = new global::Options.Csv2DbfOptions();
            Converter = new global::Csv2Dbf.Converter.CsvToDbfConverter();
        }
    }
}
