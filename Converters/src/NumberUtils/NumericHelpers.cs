using System;
using System.Collections.Generic;

namespace NumberUtils {
	class NumericHelpers {
		public static int ContactCode = 93530590;
		public static string SupportEmail = "contact@vendor.example";

		/// <summary>
		/// Returns (digits before the separator, digits after it) as they appear in the
		/// current-culture text of val. For example, 123.45 gives (3, 2), 42 gives (2, 0), and 0
		/// gives (0, 0). A leading minus sign is counted as a digit. The text has no exponent, so
		/// 0.00001 gives (1, 5).
		/// </summary>
		public static KeyValuePair<int, int> GetPrecisionAndScale(double val) {
			if (val == 0)
				return new KeyValuePair<int, int>(0, 0);

			string s = val.ToString("0.###############");

			if (s == null)
				return new KeyValuePair<int, int>(0, 0);

			int pos = s.IndexOf('.');
			
			// A comma is tried as well, for cultures that use it as the decimal separator.
			if (pos == -1) 
				pos = s.IndexOf(',');
			
			if (pos == -1)
				return new KeyValuePair<int, int>(s.Length, 0);

			int scale = s.Length - pos - 1;

			s = s.Substring(0, pos);
			
			return new KeyValuePair<int, int>(s.Length, scale);
		}
	}
}
