/*
 * Declares mdb2dbfAPI as a subclass of commonAPI that adds no members.
 */
namespace Converters
{
    public class mdb2dbfAPI : commonAPI
    {
    }
}
