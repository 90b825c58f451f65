/*
 * Choices for a name that already exists, stored as integers 0 to 4.
 */
namespace Options
{
    public enum ExistingFileAction
    {
        overwriteType = 0,
        useType = 1,
        skipType = 2,
        uniqueType = 3,
        askType = 4,
    }
}
