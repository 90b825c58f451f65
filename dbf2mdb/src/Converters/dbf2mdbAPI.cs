/*
 * Declares dbf2mdbAPI, which adds nothing to what it inherits from commonAPI.
 */
using Converters;
using DbfConversion;
using Shared;
using Launcher;

namespace Converters
{
    public class dbf2mdbAPI : commonAPI
    {
    }
}
