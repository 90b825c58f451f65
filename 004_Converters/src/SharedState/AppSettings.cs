using System;
using DbfConversion;
using Conversion;
using Launcher;
using TextPreview;
using ConversionOptions;

namespace SharedState
{
    /// <summary>
    /// Shared state: a single format and converter instance, both created at class load.
    /// </summary>
    class AppSettings
    {
        public static DbfFormat Format = new DbfFormat();
        public static Dbf2MdbWorker Converter = new Dbf2MdbWorker();
    }
}
