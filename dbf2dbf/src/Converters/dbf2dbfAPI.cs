/*
 * Declares the converter's API type, adding nothing to commonAPI.
 */
using System.Windows.Forms;

namespace Converters {
    public class dbf2dbfAPI : commonAPI {
    }
}
