/*
 * Keeps a single mdb2xls options object and converter in static fields, set by the static
 * constructor before first use.
 */
using System;
using System.Windows.Forms;

namespace Shared
{
    class SharedState
    {
        public static global::Options.Mdb2XlsOptions Options;
        public static global::MdbConverter.MdbToXlsConverter Converter;
        static SharedState()
        {
            Options = new global::Options.Mdb2XlsOptions();
            Converter = new global::MdbConverter.MdbToXlsConverter();
        }
    }
}
