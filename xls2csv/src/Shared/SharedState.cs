/*
 * Creates one process-wide options object and one converter in the static constructor, before
 * either field is first used.
 */
using System;
using System.Windows.Forms;

namespace Shared
{
    class SharedState
    {
        public static global::Options.Xls2CsvOptions Options;
        public static global::Xls2Csv.XlsToCsvConverter Converter;
        static SharedState()
        {
            Options = new global::Options.Xls2CsvOptions();
            Converter = new global::Xls2Csv.XlsToCsvConverter();
        }
    }
}
