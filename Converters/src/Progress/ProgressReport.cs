using System;

namespace Progress
{
    /// <summary>
    /// Payload sent through BackgroundWorker.ReportProgress. Kind decides how the receiver reads
    /// Value, FileName and Detail; for Start, FileName is the source and Detail the output path.
    /// </summary>
    public class ProgressReport
    {
        public ProgressKind Kind;
        public int Value;
        public string FileName;
        public string Detail;
        public ProgressReport(ProgressKind mType, int mData, string FN1, string FN2)
        {
            Kind = mType;
            Value = mData;
            FileName = FN1;
            Detail = FN2;
        }
    }
}
