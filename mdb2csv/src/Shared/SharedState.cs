/*
 * Holds one process-wide options object and one converter. Both are created together before either
 * field is first used.
 */
using System;
using System.Windows.Forms;

namespace Shared
{
    class SharedState
    {
        public static global::Options.Mdb2CsvOptions Options;
        public static global::Exporting.Mdb2CsvConverter Converter;
        static SharedState()
        {
            Options = new global::Options.Mdb2CsvOptions();
            Converter = new global::Exporting.Mdb2CsvConverter();
        }
    }
}
