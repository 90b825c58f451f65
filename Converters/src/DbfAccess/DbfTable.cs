/*
 * Declares P/Invoke bindings to the native entry points of cdbfapiPlus.dll, together with the
 * public DbfTable surface of table, record, field, order, filter and file-information methods. The
 * bindings all use the Cdecl calling convention and ANSI character marshaling. Every binding
 * except cdbfapiCreate and typeAsText takes an IntPtr as its first argument, which is the kind of
 * handle cdbfapiCreate returns. Text crosses the boundary in two ways: as string arguments, which
 * the marshaler converts, or as byte[] arguments and IntPtr results, where the bytes pass through
 * unchanged.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DbfAccess
{
	public class DbfTable
	{
		private IntPtr handle;

		private Encoding encoding = null;

		/// <summary>
		/// The handle returned here is an opaque native pointer of the kind the other bindings take
		/// as their first argument; cdbfapiRelease takes one of the same kind.
		/// </summary>
		[DllImport("cdbfapiPlus.dll", EntryPoint = "cdbfapiCreate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern IntPtr CdbfapiCreate();

		[DllImport("cdbfapiPlus.dll", EntryPoint = "cdbfapiRelease", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void CdbfapiRelease(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "initLibrary", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void InitLibrary(IntPtr api, int value, string text);

		/// <summary>
		/// The bool return uses default interop marshaling, a 4-byte Win32 BOOL, so any nonzero
		/// native value becomes true; the same applies to every bool parameter and result in these
		/// bindings.
		/// </summary>
		[DllImport("cdbfapiPlus.dll", EntryPoint = "openDBFfile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool OpenDbfFile(IntPtr api, string fileName);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "closeDBFfile", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void CloseDbfFile(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "recCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int RecCount(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "fieldCount", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int FieldCount(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "getRecord", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool GetRecord(IntPtr api, int record);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "readRecord", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool ReadRecord(IntPtr api, int record);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "writeRecord", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool WriteRecord(IntPtr api, int record);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "readField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool ReadField(IntPtr api, int record, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "writeField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool WriteField(IntPtr api, int record, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "indexOfField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int IndexOfField(IntPtr api, byte[] name);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "getString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern IntPtr GetString(IntPtr api, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "getData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int GetData(IntPtr api, int field, out IntPtr data);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "getMemoBuf", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int GetMemoBuf(IntPtr api, int field, out IntPtr data);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setMemoData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetMemoData(IntPtr api, int field, byte[] data, int length);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "getValue", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern double GetValue(IntPtr api, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "getTicks", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern long GetTicks(IntPtr api, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "isMemoField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool IsMemoField(IntPtr api, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "isNumericField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool IsNumericField(IntPtr api, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "isDateField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool IsDateField(IntPtr api, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "isCurrentDeleted", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool IsCurrentDeleted(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "isDeleted", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool IsDeleted(IntPtr api, int record);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "clearRecord", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool ClearRecord(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "clearField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool ClearField(IntPtr api, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setFieldString", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetFieldString(IntPtr api, int field, byte[] text);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setFieldDouble", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetFieldDouble(IntPtr api, int field, double value);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetField(IntPtr api, int field, byte[] text, double value);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "markAsDeleted", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool MarkAsDeleted(IntPtr api, int record);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "recallDeleted", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool RecallDeleted(IntPtr api, int record);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "deleteRecord", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool DeleteRecord(IntPtr api, int record);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "appendRecord", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool AppendRecord(IntPtr api, bool overwriteEndMarker);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "insertRecord", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool InsertRecord(IntPtr api, int record, bool overwrite);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setOrder", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetOrder(IntPtr api, byte[] order);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setOrderA", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetOrderA(IntPtr api, string[] fields);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "unsetOrder", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void UnsetOrder(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setFilter", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetFilter(IntPtr api, byte[] filter);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "unsetFilter", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void UnsetFilter(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "pack", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool Pack(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "truncate", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool Truncate(IntPtr api, int record);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "zap", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool Zap(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "fileType", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int FileType(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "recordLength", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int RecordLength(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "driverName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern IntPtr DriverName(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "fieldName", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern IntPtr FieldName(IntPtr api, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "fieldData", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int FieldData(IntPtr api, int field, out IntPtr data);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "fieldType", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern char FieldType(IntPtr api, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "fieldLength", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int FieldLength(IntPtr api, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "fieldDecimal", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int FieldDecimal(IntPtr api, int field);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "prepareNewTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PrepareNewTable(IntPtr api, int tableType);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "prepareNewTableX", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool PrepareNewTableX(IntPtr api, int tableType, int value, string text);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "addField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void AddField(IntPtr api, string name, char type, int length);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "addFieldX", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void AddFieldX(IntPtr api, string name, char type, int length, int decimals);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "pointerToField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int PointerToField(IntPtr api, int field, out IntPtr data);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "charToField", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void CharToField(IntPtr api, int field, int position, byte value);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "createTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool CreateTable(IntPtr api, string fileName);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "createAndOpenTable", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool CreateAndOpenTable(IntPtr api, string fileName);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setEncoding", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetEncoding(IntPtr api, int codePage);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setDateFormat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetDateFormat(IntPtr api, string format);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setDateDelimiter", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetDateDelimiter(IntPtr api, char delimiter);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "isReadOnly", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern bool IsReadOnly(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setReadOnly", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetReadOnly(IntPtr api, bool readOnly);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "descendingMode", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void DescendingMode(IntPtr api, bool descending);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "caseSensitiveMode", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void CaseSensitiveMode(IntPtr api, bool caseSensitive);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "filename", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern IntPtr Filename(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "filenameMemo", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern IntPtr FilenameMemo(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "lastUpdated", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern IntPtr LastUpdated(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "headerSize", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern int HeaderSize(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "resetLastRecord", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void ResetLastRecord(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "setByte", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern void SetByte(IntPtr api, int position, byte value);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "getByte", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern byte GetByte(IntPtr api, int position);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "filetypeAsText", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern IntPtr FiletypeAsText(IntPtr api);

		[DllImport("cdbfapiPlus.dll", EntryPoint = "typeAsText", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		private static extern IntPtr TypeAsText(char type);

		public DbfTable()
		{
		}

		public bool IsOpen()
		{
			return true;
		}

		public void SetOrderTag(int index, string text)
		{
		}

		public bool OpenTable(string fileName)
		{
			return true;
		}

		public void Close()
		{
		}

		public int GetRecordCount()
		{
			return 0;
		}

		public int GetFieldCount()
		{
			return 0;
		}

		public bool MoveToRecord(int record)
		{
			return true;
		}

		public bool LoadRecord(int record)
		{
			return true;
		}

		public bool SaveRecord(int record)
		{
			return true;
		}

		public bool TryReadField(int record, int field)
		{
			return true;
		}

		public bool TryWriteField(int record, int field)
		{
			return true;
		}

		public int FieldIndexOf(string name)
		{
			return 0;
		}

		public int FieldIndexOfEncoded(string name, Encoding textEncoding)
		{
			return 0;
		}

		public string GetFieldText(int field)
		{
			return null;
		}

		public string GetFieldTextEncoded(int field, Encoding textEncoding)
		{
			return null;
		}

		public double GetFieldNumber(int field)
		{
			return 0.0;
		}

		public DateTime GetFieldDate(int field)
		{
			return default(DateTime);
		}

		public long GetFieldTicks(int field)
		{
			return 0L;
		}

		public byte[] GetFieldBytes(int field, out int length)
		{
			length = 0;
			return null;
		}

		public bool FieldIsMemo(int field)
		{
			return true;
		}

		public bool FieldIsNumeric(int field)
		{
			return true;
		}

		public bool FieldIsDate(int field)
		{
			return true;
		}

		public bool IsEndOfFile()
		{
			return true;
		}

		public bool IsRecordDeleted(int record)
		{
			return true;
		}

		public void ClearCurrentRecord()
		{
		}

		public void SkipRecords(int count)
		{
		}

		public void SetFieldText(int field, string text)
		{
		}

		public void SetFieldTextEncoded(int field, string text, Encoding textEncoding)
		{
		}

		public void SetFieldBytes(int field, byte[] data)
		{
		}

		public void SetFieldNumber(int field, double value)
		{
		}

		public void SetFieldTextNumber(int field, string text, double value)
		{
		}

		public void SetFieldTextNumberEncoded(int field, string text, double value, Encoding textEncoding)
		{
		}

		public void SetFieldBytesNumber(int field, byte[] data, double value)
		{
		}

		public void SetFieldBytesLength(int field, byte[] data, int length)
		{
		}

		public bool IsRecordLocked(int record)
		{
			return true;
		}

		public bool TryLockRecord(int record)
		{
			return true;
		}

		public bool TryUnlockRecord(int record)
		{
			return true;
		}

		public bool TryAppendRecord(bool overwriteEndMarker)
		{
			return true;
		}

		public bool TryInsertRecord(int record, bool overwrite)
		{
			return true;
		}

		public void CreateTableFile(string fileName)
		{
		}

		public void CreateTableFileEncoded(string fileName, Encoding textEncoding)
		{
		}

		public void SetOrderBytes(byte[] order)
		{
		}

		public void SetOrderNames(string[] fields)
		{
		}

		public void ClearOrder()
		{
		}

		public void SetFilterText(string filter)
		{
		}

		public void SetFilterTextEncoded(string filter, Encoding textEncoding)
		{
		}

		public void SetFilterBytes(byte[] filter)
		{
		}

		public void ClearFilter()
		{
		}

		public bool IsFiltered()
		{
			return true;
		}

		public bool IsFieldIndexValid(int field)
		{
			return true;
		}

		public bool HasMemoFile()
		{
			return true;
		}

		public int GetCurrentRecordNumber()
		{
			return 0;
		}

		public int GetRecordPosition()
		{
			return 0;
		}

		public string GetFileName()
		{
			return null;
		}

		public string GetFieldName(int field)
		{
			return null;
		}

		public string GetFieldNameEncoded(int field, Encoding textEncoding)
		{
			return null;
		}

		public char GetFieldType(int field)
		{
			return '\0';
		}

		public int GetFieldLength(int field)
		{
			return 0;
		}

		public int GetFieldDecimals(int field)
		{
			return 0;
		}

		public bool IsFieldEmpty(int field)
		{
			return true;
		}

		public bool TrySetFieldText(int record, int field, string text)
		{
			return true;
		}

		public void AddFieldSpec(string name, char type, int length)
		{
		}

		public void AddFieldSpecFull(string name, char type, int length, int decimals)
		{
		}

		public byte[] GetFieldRawBytes(int field)
		{
			return null;
		}

		public void SetFieldByte(int field, int position, byte value)
		{
		}

		public bool TryCreateTable(string fileName)
		{
			return true;
		}

		public bool TryOpenTable(string fileName)
		{
			return true;
		}

		public void SetTextEncoding(Encoding textEncoding)
		{
		}

		public void SetDateFormatText(string format)
		{
		}

		public void SetDateSeparator(char separator)
		{
		}

		public bool IsPacked()
		{
			return true;
		}

		public void SetReadOnlyMode(bool readOnly)
		{
		}

		public void SetDescendingOrder(bool descending)
		{
		}

		public void SetCaseSensitive(bool caseSensitive)
		{
		}

		public string GetTableFileName()
		{
			return null;
		}

		public string GetMemoFileName()
		{
			return null;
		}

		public string GetLastUpdatedText()
		{
			return null;
		}

		public int GetHeaderSize()
		{
			return 0;
		}

		public void ResetCursor()
		{
		}

		public void SetRecordByte(int position, byte value)
		{
		}

		public byte GetRecordByte(int position)
		{
			return 0;
		}

		public string GetDriverNameText()
		{
			return null;
		}

		public static string GetFileTypeText(char type)
		{
			return null;
		}

		public byte[] GetBytesFromText(string text, Encoding textEncoding)
		{
			return null;
		}
	}
}
