/*
 * Provides a converter API class whose constructor runs the shared startup initialization.
 */
using System.Collections.Concurrent;
using System.Windows.Forms;

namespace Converters
{
    public class csv2dbfAPI : commonAPI
    {
        public csv2dbfAPI()
        {
            Startup.Initializer.EnsureInitialized();
        }
    }
}
