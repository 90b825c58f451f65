/*
 * Holds one option set and one converter as static fields shared across the program.
 */
using System;
using DbfConversion;
using Conversion;
using Launcher;
using TextPreview;
using ConversionOptions;

namespace Shared
{
    class SharedState
    {
        public static DbfFormat Options = new DbfFormat();
        public static Dbf2MdbWorker Converter = new Dbf2MdbWorker();
    }
}
