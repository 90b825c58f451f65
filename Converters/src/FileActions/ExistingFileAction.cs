/*
 * Declares five actions, numbered 0 to 4, for an output file that already exists.
 */
namespace FileActions
{
    public enum ExistingFileAction
    {
        overwriteType = 0,
        useType = 1,
        skipType = 2,
        uniqueType = 3,
        askType = 4
    }
}
