/*
 * Reads and writes keys in one named section of one INI file through the Windows profile-string
 * functions. The path and section are fixed at construction.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace IniIO {
	class IniFile {
		private string path;
		private string section;

		public IniFile(string iniPath, string SectionName) {
			path = iniPath;
			section = SectionName;
		}

		public string ReadValue(string key) {
			StringBuilder temp = new StringBuilder(255);
			// The buffer holds up to 255 characters, and a missing key returns the empty default.
			GetPrivateProfileString(section, key, "", temp, 255, path);

			return temp.ToString();
		}

		public void WriteValue(string key, string val) {
			WritePrivateProfileString(section, key, val, path);
		}

		public bool ValueExists(string key) {
			string res = this.ReadValue(key);

			// A key set to an empty value reads the same as a missing key, so both give false.
			return res.Length > 0;
		}

		public bool HasSection()
		{
			StringBuilder temp = new StringBuilder(16);
			// Only a short prefix of the section's contents is read, which is enough to tell empty
			// from non-empty.
			GetPrivateProfileSection(section, temp, 16, path);

			string res = temp.ToString();

			return res.Length > 0;
		}

		public void DeleteSection(string SectionName)
		{
			// A null key makes the Windows call remove the whole named section.
			WritePrivateProfileString(SectionName, null, null, path);
		}

		[DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
		private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

		[DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
		private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

		[DllImport("kernel32", EntryPoint = "GetPrivateProfileSection")]
		private static extern int GetPrivateProfileSection(string section, StringBuilder returnedString, int size, string filePath);
	}
}
