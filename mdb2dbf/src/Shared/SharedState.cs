/*
 * Holds the single DbfConverterOptions and Mdb2DbfConverter, both created by the static
 * constructor before first use.
 */
using Mdb2DbfEngine;
using System;
using DbfOptions;

namespace Shared
{
    internal class SharedState
    {
        public static DbfConverterOptions Options;

        public static Mdb2DbfConverter Converter;

        static SharedState()
        {
            Options = new DbfConverterOptions();
            Converter = new Mdb2DbfConverter();
        }
    }
}
