/*
 * Exposes commonAPI under this name and adds nothing beyond the base constructor.
 */
namespace Converters
{
    public class mdb2csvAPI : commonAPI
    {
        public mdb2csvAPI()
            : base()
        {
        }
    }
}
