/*
 * Offers a static EnsureInitialized hook, called by other types, whose body performs no work.
 */
using System.Runtime.CompilerServices;
using System.Security;

namespace Startup
{
	internal class Initializer
	{
		private static bool initialized;

		internal static void EnsureInitialized()
		{
		}
	}
}
