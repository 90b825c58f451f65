/*
 * Choices for handling an output file that already exists.
 */
namespace ExistingFileHandling
{
    public enum ExistingFileAction
    {
        overwriteType,
        useType,
        skipType,
        uniqueType,
        askType
    }
}
