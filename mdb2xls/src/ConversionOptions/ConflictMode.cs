namespace ConversionOptions {
  // export table action types
  public enum ConflictMode {
    /// <summary>
    /// Chosen when a sheet of the same name already exists in the workbook.
    /// </summary>
    overwriteType, // overwrite existing table
    useType,       // use existing table (append data)
    skipType,      // skip table
    uniqueType,    // create table with different name
    askType        // ask the user
  };  
}
