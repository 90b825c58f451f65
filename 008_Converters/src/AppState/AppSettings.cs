using Mdb2DbfEngine;
using System;
using DbfOptions;

namespace AppState
{
    /// <summary>
    /// Process-wide single option set and converter, built once on first use of the class.
    /// </summary>
    internal class AppSettings
    {
        public static DbfConverterOptions Options;

        public static Mdb2DbfConverter Converter;

        static AppSettings()
        {
            Options = new DbfConverterOptions();
            Converter = new Mdb2DbfConverter();
        }
    }
}
