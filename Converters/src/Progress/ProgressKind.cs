namespace Progress
{
    /// <summary>
    /// What a ProgressReport tells. Some converters cast numbers to this type, so keep the
    /// numbers unchanged.
    /// </summary>
    public enum ProgressKind
    {
        Start = 0,
        Completed = 1,
        Loading = 2,
        CannotOpen = 3,
        CannotRemove = 4,
        CannotCreate = 5,
        AskExistingFile = 6,
        SetMaximum = 7,
        Step = 8,
        OutputReady = 9,
        Done = 10,
        Skipped = 11,
        CannotSave = 12,
        FileLimit = 13,
        TableSkipped = 15,
        RecordError = 17,
        AskExistingTable = 19
    }
}
