using System;
using System.Linq;

namespace DbfFields {
	public class FieldDescriptor
	{
		public string Name;
		public char Type;
		public int Length;
		public int Decimals;
		public string Display;
		public string Caption;
		public bool IsKey;
		
		public FieldDescriptor(string name, char type, int length, int decimals)
		{
			Name = name;

			Type = type;
			Length = length;
			Decimals = decimals;

			Display = Type + "(" + Length + "." + Decimals + ")";
		}

		/// <summary>
		/// Builds an identifier from name. If name does not start with a letter, or is null or empty, it
		/// becomes FLD_ plus the four-digit count, so count 7 gives FLD_0007. The name is cut to 10
		/// characters, or to 31 when outputType is 6.
		/// </summary>
		public string BuildColumnName(string name, int count)
		{
			String res = "";
			
			String s = name;

			if (s != null)
			{
				if (Shared.SharedState.Options.upperStringForId)
					s = s.ToUpper();
			}

			if (s != null && char.IsLetter(s.FirstOrDefault()))
				res = s.Replace(" ", @"_");
			
			if (res == "")
				res = String.Format("FLD_{0:0000}", count);

			int maxLength = 10;

			if (Shared.SharedState.Options.outputType == 6)
			{
				maxLength = 31;
			}

			res = res.Substring(0, Math.Min(res.Length, maxLength));

			return res;
		}
	}
}
