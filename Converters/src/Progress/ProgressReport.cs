/*
 * Carries one progress event from the conversion worker: its kind, a number, a file name and a
 * second text such as the output path.
 */
using System;

namespace Progress
{
    public class ProgressReport
    {
        public ProgressKind Kind;
        public int Value;
        public string FileName;
        public string Detail;
        public ProgressReport(ProgressKind kind, int value, string fileName, string detail)
        {
            Kind = kind;
            Value = value;
            FileName = fileName;
            Detail = detail;
        }
    }
}
