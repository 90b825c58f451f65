/*
 * Wraps a native DBF table library in an instance class that creates one native instance in its
 * constructor, keeps the returned pointer in handle and releases it in the finalizer. Every import
 * except CreateInstance and TypeAsText takes that pointer as its first argument. Most public
 * methods only forward to an import, so their results and side effects are the native library's.
 * The methods that do more work convert text: outgoing strings go through EncodeText, which
 * re-encodes them and appends a terminating zero, while GetText and GetFieldName copy native bytes
 * into a managed array and decode them. The encoding stored by UseEncoding is shared state for
 * every overload that takes no encoding argument.
 */
using System.Runtime.InteropServices;
using System;

namespace DbfApi
{
	//////////////////////////////////////////////////////////////////////////////
	///
	///  C# LIBRARY T O   A C C E S S   D-B-F   F I L E S
	///
	///  Filename   : DbfTable.cs    
	///
	//////////////////////////////////////////////////////////////////////////////






    public class DbfTable
    {

        //---- GLOBAL DECLARATIONS FOR DBF ROUTINES -----

        //---- Routines that act on database level

        private  IntPtr handle;
        /// <summary>
        /// Stays null until UseEncoding is called. While null, EncodeText falls back to
        /// Encoding.Default for outgoing text, and GetText and GetFieldName read incoming text with
        /// Marshal.PtrToStringAnsi instead of converting it.
        /// </summary>
        private  System.Text.Encoding localEncoding;

        /// <summary>
        /// The returned pointer becomes handle for every later call; IntPtr.Zero is what HasHandle
        /// treats as having no instance.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "cdbfapiCreate", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr CreateInstance();


        /// <summary>
        /// Called only from the finalizer, and only when handle is non-zero.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "cdbfapiRelease", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void ReleaseInstance(IntPtr handle);


        /// <summary>
        /// Parameters marked LPStr, such as this path, are converted by the runtime into
        /// zero-terminated ANSI strings; they never pass through localEncoding or EncodeText.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "initLibrary", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void InitLibrary(IntPtr handle, int mode, [MarshalAs(UnmanagedType.LPStr)] string path);


        /// <summary>
        /// The bool return uses the default P/Invoke marshalling, a 4-byte integer where any
        /// non-zero value reads as true.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "openDBFfile", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool OpenDbfFile(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string fileName);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "closeDBFfile", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void CloseDbfFile(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "recCount", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int RecCount(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "fieldCount", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int FieldCount(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "getRecord", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool GetRecord(IntPtr handle, int recordPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "readRecord", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ReadRecord(IntPtr handle, int recordPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "writeRecord", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool WriteRecord(IntPtr handle, int recordPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "readField", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ReadField(IntPtr handle, int fieldPosition, int recordPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "writeField", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool WriteField(IntPtr handle, int fieldPosition, int recordPosition);


        /// <summary>
        /// Takes raw bytes so the caller chooses the encoding; FindFieldIndex builds them with
        /// EncodeText, which supplies the terminating zero.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "indexOfField", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int IndexOfField(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] fieldName);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "getString", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetString(IntPtr handle, int fieldPosition);


        /// <summary>
        /// Returns a byte count and sets dataPtr to native memory; GetText copies from that memory
        /// at once rather than keeping the pointer.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "getData", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetData(IntPtr handle, int fieldPosition, out IntPtr dataPtr);


        /// <summary>
        /// Same shape as GetData: a size is returned and the buffer address comes back through
        /// dataPtr.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "getMemoBuf", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetMemoBuf(IntPtr handle, int fieldPosition, out IntPtr dataPtr);


        /// <summary>
        /// The length is passed explicitly, so memo bytes are not required to end in a zero, unlike
        /// the text setters.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "setMemoData", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetMemoData(IntPtr handle, int fieldPosition, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int length);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "getValue", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern double GetValue(IntPtr handle, int fieldPosition);


        /// <summary>
        /// GetDate treats this value as whole seconds and scales it to DateTime ticks.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "getTicks", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern long GetTicks(IntPtr handle, int fieldPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "isMemoField", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IsMemoField(IntPtr handle, int fieldPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "isNumericField", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IsNumericField(IntPtr handle, int fieldPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "isDateField", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IsDateField(IntPtr handle, int fieldPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "isCurrentDeleted", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IsCurrentDeleted(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "isDeleted", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IsDeleted(IntPtr handle, int recordPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "clearRecord", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ClearRecord(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "clearField", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool ClearField(IntPtr handle, int fieldPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "setFieldString", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetFieldString(IntPtr handle, int fieldPosition, [MarshalAs(UnmanagedType.LPArray)] byte[] data);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "setFieldDouble", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetFieldDouble(IntPtr handle, int fieldPosition, double value);


        /// <summary>
        /// Sends the text bytes and the double in a single call; SetBytesAndNumber is its only
        /// caller.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "setField", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetField(IntPtr handle, int fieldPosition, [MarshalAs(UnmanagedType.LPArray)] byte[] data, double value);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "markAsDeleted", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool MarkAsDeleted(IntPtr handle, int recordPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "recallDeleted", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool RecallDeleted(IntPtr handle, int recordPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "deleteRecord", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool DeleteRecord(IntPtr handle, int recordPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "appendRecord", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool AppendRecord(IntPtr handle, bool overwriteEndMarker);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "insertRecord", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool InsertRecord(IntPtr handle, int recordPosition, bool overwrite);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "setOrder", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetOrder(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] index);


        /// <summary>
        /// With CharSet.Ansi each array element is marshalled as a pointer to an ANSI string, so
        /// these names bypass localEncoding.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "setOrderA", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetOrderA(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] string[] indexes);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "unsetOrder", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void UnsetOrder(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "setFilter", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetFilter(IntPtr handle, [MarshalAs(UnmanagedType.LPArray)] byte[] expression);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "unsetFilter", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void UnsetFilter(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "pack", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool Pack(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "truncate", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool Truncate(IntPtr handle, int recordPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "zap", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool Zap(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "fileType", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int FileType(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "recordLength", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int RecordLength(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "driverName", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DriverName(IntPtr handle);


        /// <summary>
        /// The returned pointer is scanned byte by byte in GetFieldName to find its terminating
        /// zero.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "fieldName", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FieldName(IntPtr handle, int fieldPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "fieldData", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int FieldData(IntPtr handle, int fieldPosition, out IntPtr dataPtr);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "fieldType", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern char FieldType(IntPtr handle, int fieldPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "fieldLength", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int FieldLength(IntPtr handle, int fieldPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "fieldDecimal", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int FieldDecimal(IntPtr handle, int fieldPosition);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "prepareNewTable", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool PrepareNewTable(IntPtr handle, int fileType);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "prepareNewTableX", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool PrepareNewTableX(IntPtr handle, int fileType, int option, [MarshalAs(UnmanagedType.LPStr)] string template);


        /// <summary>
        /// With CharSet.Ansi the char type code is marshalled as a single byte, and the name as an
        /// ANSI string.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "addField", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void AddField(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string name, char type, int length);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "addFieldX", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void AddFieldX(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string name, char type, int length, int decimals);


        /// <summary>
        /// Like GetData, returns a length and sets dataPtr; GetPointerToField copies the bytes out.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "pointerToField", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int PointerToField(IntPtr handle, int fieldPosition, out IntPtr dataPtr);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "charToField", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void CharToField(IntPtr handle, int fieldPosition, int offset, byte value);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "createTable", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CreateTable(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string fileName);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "createAndOpenTable", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool CreateAndOpenTable(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string fileName);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "setEncoding", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetEncoding(IntPtr handle, int codePage);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "setDateFormat", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetDateFormat(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string format);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "setDateDelimiter", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetDateDelimiter(IntPtr handle, char delimiter);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "isReadOnly", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern bool IsReadOnly(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "setReadOnly", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetReadOnly(IntPtr handle, bool readOnly);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "descendingMode", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void DescendingMode(IntPtr handle, bool descending);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "caseSensitiveMode", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void CaseSensitiveMode(IntPtr handle, bool caseSensitive);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "filename", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr Filename(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "filenameMemo", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FilenameMemo(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "lastUpdated", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr LastUpdated(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "headerSize", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern int HeaderSize(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "resetLastRecord", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void ResetLastRecord(IntPtr handle);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "setByte", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetByte(IntPtr handle, int position, byte value);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "getByte", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern byte GetByte(IntPtr handle, int position);


        [DllImport("cdbfapiPlus.dll", EntryPoint = "filetypeAsText", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr FiletypeAsText(IntPtr handle);


        /// <summary>
        /// Takes no handle, which is why GetTypeText can be static.
        /// </summary>
        [DllImport("cdbfapiPlus.dll", EntryPoint = "typeAsText", CharSet = CharSet.Ansi,
                                    CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr TypeAsText(char type);

        //---- Constructor, Destructor

		public DbfTable() {
            // Runs on every construction, ahead of CreateInstance.
            Startup.Initializer.EnsureInitialized();

            // Only DllNotFoundException is caught: if the library file cannot be loaded, handle
            // stays IntPtr.Zero and the object is still built, which HasHandle then reports. Other
            // exceptions, such as a missing entry point, still propagate out of the constructor.
            try
            {
                handle = CreateInstance(); //--- More specific database file object
            }
            catch (System.DllNotFoundException){
                //  ignore
            }
        }



        /// <summary>
        /// Runs when the garbage collector finalizes the object; the guard means an instance built
        /// without the library releases nothing.
        /// </summary>
        ~DbfTable()
        {
            if (HasHandle())
            {
                ReleaseInstance(handle); //--- Untyped database file object
                // With handle cleared, HasHandle returns false if it is asked again.
                handle = System.IntPtr.Zero;  //break pointer double link
            }
        }



        /// <summary>
        /// Lets callers detect a construction where the native library was not found, before
        /// calling any other method.
        /// </summary>
        public bool HasHandle()
        {
            return handle != System.IntPtr.Zero;
        }


        /// <summary>
        /// The path reaches the native side as an ANSI string, not through localEncoding.
        /// </summary>
        public void Initialize(int mode, string path)
        {
            InitLibrary(handle, mode, path);
        }


        /// <summary>
        /// Returns the native success flag; the file name is marshalled as ANSI, unaffected by
        /// UseEncoding.
        /// </summary>
        public bool OpenFile(string fileName)
        {
            return OpenDbfFile(handle, fileName);
        }


        public void CloseFile()
        {
            CloseDbfFile(handle);
        }


        public int RecordCount()
        {
            return RecCount(handle);
        }


        public int GetFieldCount()
        {
            return FieldCount(handle);
        }


        /// <summary>
        /// Returns the native getRecord flag for the given position.
        /// </summary>
        public bool FetchRecord(int recordPosition)
        {
            return GetRecord(handle, recordPosition);
        }


        /// <summary>
        /// Returns the native readRecord flag for the given position.
        /// </summary>
        public bool LoadRecord(int recordPosition)
        {
            return ReadRecord(handle, recordPosition);
        }


        public bool SaveRecord(int recordPosition)
        {
            return WriteRecord(handle, recordPosition);
        }


        /// <summary>
        /// Forwards to readField and returns its flag; no field data is copied into managed memory
        /// here.
        /// </summary>
        public bool CanReadField(int fieldPosition, int recordPosition)
        {
            return ReadField(handle, fieldPosition, recordPosition);
        }


        public bool CanWriteField(int fieldPosition, int recordPosition)
        {
            return WriteField(handle, fieldPosition, recordPosition);
        }


        /// <summary>
        /// Uses the shared localEncoding; with none set, EncodeText uses Encoding.Default.
        /// </summary>
        public int FindFieldIndex(string fieldName)
        {
            return FindFieldIndex(fieldName, this.localEncoding);
        }


        public int FindFieldIndex(string fieldName, System.Text.Encoding encoding)
        {
            // The name is sent with a terminating zero, so "ID" in a single-byte encoding becomes
            // the three bytes 'I', 'D', 0.
            return IndexOfField(this.handle, this.EncodeText(fieldName, encoding));
        }


        public string GetText(int fieldPosition)
        {
            return GetText(fieldPosition, this.localEncoding);
        }


        /// <summary>
        /// Returns null when the native side reports no data; otherwise copies exactly the reported
        /// number of bytes and decodes them with the given encoding, or reads an ANSI string when
        /// encoding is null.
        /// </summary>
        public string GetText(int fieldPosition, System.Text.Encoding encoding)
        {
            System.IntPtr dataPtr = System.IntPtr.Zero;

            // dataPtr stays pointing at native memory and is used only until the copy below.
            int length = GetData(this.handle, fieldPosition, out dataPtr);
            // Checked before the field type is asked for, so an empty field makes no GetFieldType
            // call.
            if (length == 0)
            {
                return null;
            }

            // Because the copy starts at dataPtr, dropping one from length removes the final byte:
            // a 'V' field reporting 5 bytes yields 4 copied bytes.
            if (this.GetFieldType(fieldPosition) == 'V') // VISUAL FOX PRO: Data block header 'version' field => length-1
                length--;

            // A 'V' field that reported exactly 1 byte is empty after the decrement and also
            // yields null.
            if (length == 0)
                return null;

            byte[] rawBytes = new byte[length];
            // Copying into a managed array makes the result independent of the native buffer after
            // this call.
            System.Runtime.InteropServices.Marshal.Copy(dataPtr, rawBytes, 0, length);

            // Converting to UTF-8 and then decoding UTF-8 gives the same string as decoding the
            // raw bytes directly with encoding.
            if (encoding != null)
            {
                // WINDOWS ENCODING Converts the external encoding (North American default, local language/encoding,..)
                // into internal standard UTF-16-based .NET encoding
                byte[] utf8Bytes = System.Text.Encoding.Convert(encoding, System.Text.Encoding.UTF8, rawBytes);

                // CLEAN NORMALIZED String
                return System.Text.Encoding.UTF8.GetString(utf8Bytes);

            }
            else
            {
                // This branch ignores the copied rawBytes and length: PtrToStringAnsi reads from
                // dataPtr up to the first zero byte, so the 'V' adjustment above does not apply
                // here.
                return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(dataPtr);
            }

        }


        /// <summary>
        /// Returns the native double as is; whether the field is numeric can be checked first with
        /// IsNumeric.
        /// </summary>
        public double GetNumber(int fieldPosition)
        {
            return GetValue(handle, fieldPosition);
        }


        /// <summary>
        /// Builds a UTC DateTime from the native value and returns it converted to the machine's
        /// local time zone.
        /// </summary>
        public System.DateTime GetDate(int fieldPosition)
        {
            long seconds = GetDateTicks(fieldPosition);
            // Multiplying by 10,000,000 turns seconds into 100-nanosecond ticks, then the fixed
            // offset is added; for example, a value of 60 gives 600,000,000 plus
            // 621355968000000000 ticks.
            System.DateTime utcDate = new System.DateTime(seconds * 10000000L + 621355968000000000L, System.DateTimeKind.Utc);
            // ToLocalTime uses the local time zone of the running machine, so the same field can
            // give different results on different machines.
            return utcDate.ToLocalTime();
        }


        public long GetDateTicks(int fieldPosition)
        {
            return GetTicks(handle, fieldPosition);
        }


        /// <summary>
        /// Returns a managed copy of the memo bytes and their count through length, or null with
        /// length 0 when the native side reports an empty memo.
        /// </summary>
        public byte[] GetMemo(int fieldPosition, out int length)
        {
            // length is assigned before any early return, so callers always receive a defined
            // value.
            length = 0;
            System.IntPtr dataPtr = System.IntPtr.Zero;

            // The size reported here is the only bound used for the copy; no terminating zero is
            // searched for.
            int size = GetMemoBuf(handle, fieldPosition, out dataPtr);
            if (size == 0)
                return null;

            byte[] rawBytes = new byte[size];
            // For a size of 300, a 300-byte array is filled and length becomes 300.
            System.Runtime.InteropServices.Marshal.Copy(dataPtr, rawBytes, 0, size);
            length = size;

            // CLEAN ORIGINAL Binary
            return rawBytes;
        }


        public bool IsMemo(int fieldPosition)
        {
            return IsMemoField(handle, fieldPosition);
        }


        public bool IsNumeric(int fieldPosition)
        {
            return IsNumericField(handle, fieldPosition);
        }


        public bool IsDate(int fieldPosition)
        {
            return IsDateField(handle, fieldPosition);
        }


        /// <summary>
        /// Takes no position, so which record it reports on is kept by the native instance.
        /// </summary>
        public bool IsCurrentRecordDeleted()
        {
            return IsCurrentDeleted(handle);
        }


        public bool IsRecordDeleted(int recordPosition)
        {
            return IsDeleted(handle, recordPosition);
        }


        /// <summary>
        /// The bool returned by the native clearRecord is discarded.
        /// </summary>
        public void ClearCurrentRecord()
        {
            ClearRecord(handle);
        }


        /// <summary>
        /// The bool returned by the native clearField is discarded.
        /// </summary>
        public void EraseField(int fieldPosition)
        {
            ClearField(handle, fieldPosition);
        }


        /// <summary>
        /// Encodes with the shared localEncoding; a null text throws in EncodeText before anything
        /// is sent.
        /// </summary>
        public void SetText(int fieldPosition, string text)
        {
            SetBytes(fieldPosition, this.EncodeText(text, this.localEncoding));
        }


        public void SetText(int fieldPosition, string text, System.Text.Encoding encoding)
        {
            SetBytes(fieldPosition, this.EncodeText(text, encoding));
        }


        /// <summary>
        /// Passes the array unchanged, so unlike SetText no terminating zero is added; callers
        /// passing their own bytes must supply it if needed.
        /// </summary>
        public void SetBytes(int fieldPosition, byte[] data)
        {
            SetFieldString(handle, fieldPosition, data);
        }


        /// <summary>
        /// Sends the double directly; no text conversion is involved.
        /// </summary>
        public void SetNumber(int fieldPosition, double value)
        {
            SetFieldDouble(handle, fieldPosition, value);
        }


        /// <summary>
        /// Encodes with localEncoding and then sends the bytes and the number together through
        /// SetBytesAndNumber.
        /// </summary>
        public void SetTextAndNumber(int fieldPosition, string text, double value)
        {
            SetBytesAndNumber(fieldPosition, this.EncodeText(text, this.localEncoding), value);
        }


        public void SetTextAndNumber(int fieldPosition, string text, double value, System.Text.Encoding encoding)
        {
            SetBytesAndNumber(fieldPosition, this.EncodeText(text, encoding), value);
        }


        /// <summary>
        /// Both values reach the native side in one call; no zero is appended to data here.
        /// </summary>
        public void SetBytesAndNumber(int fieldPosition, byte[] data, double value)
        {
            // NO Wrappers Conversion
            SetField(handle, fieldPosition, data, value);
        }


        /// <summary>
        /// length is passed separately from data, so the array is sent as is, without a terminating
        /// zero.
        /// </summary>
        public void SetMemo(int fieldPosition, byte[] data, int length)
        {
            SetMemoData(handle, fieldPosition, data, length);
        }


        /// <summary>
        /// Returns the native markAsDeleted flag; RecallRecord is the matching call to undo it.
        /// </summary>
        public bool MarkRecordDeleted(int recordPosition)
        {
            return MarkAsDeleted(handle, recordPosition);
        }


        public bool RecallRecord(int recordPosition)
        {
            return RecallDeleted(handle, recordPosition);
        }


        /// <summary>
        /// Calls a separate native entry, deleteRecord, rather than markAsDeleted.
        /// </summary>
        public bool RemoveRecord(int recordPosition)
        {
            return DeleteRecord(handle, recordPosition);
        }


        /// <summary>
        /// Forwards the overwriteEndMarker choice unchanged and returns the native flag.
        /// </summary>
        public bool AddRecord(bool overwriteEndMarker)
        {
            return AppendRecord(handle, overwriteEndMarker);
        }


        public bool InsertRecordAt(int recordPosition, bool overwrite)
        {
            return InsertRecord(handle, recordPosition, overwrite);
        }


        /// <summary>
        /// Uses the shared localEncoding through the overload below.
        /// </summary>
        public void UseIndex(string index)
        {
            this.UseIndex(index, this.localEncoding);
        }


        public void UseIndex(string index, System.Text.Encoding encoding)
        {
            // EncodeText appends the terminating zero before the bytes are sent.
            this.UseIndexBytes(this.EncodeText(index, encoding));
        }


        /// <summary>
        /// Sends the bytes unchanged, so a caller-built array needs its own terminating zero if the
        /// native side reads up to one.
        /// </summary>
        public void UseIndexBytes(byte[] index)
        {
            SetOrder(handle, index);
        }


        /// <summary>
        /// Unlike UseIndex, these names are not encoded with localEncoding; the runtime marshals
        /// each one as ANSI.
        /// </summary>
        public void UseIndexes(string[] indexes)
        {
            SetOrderA(handle, indexes);
        }


        public void ClearIndexOrder()
        {
            UnsetOrder(handle);
        }


        public void SetFilterExpression(string expression)
        {
            // Uses localEncoding, falling back to Encoding.Default in EncodeText when none is set.
            this.SetFilterBytes(this.EncodeText(expression, this.localEncoding));
        }


        public void SetFilterExpression(string expression, System.Text.Encoding encoding)
        {
            this.SetFilterBytes(this.EncodeText(expression, encoding));
        }


        /// <summary>
        /// Bytes go to the native side unchanged, with no zero appended.
        /// </summary>
        public void SetFilterBytes(byte[] expression)
        {
            SetFilter(handle, expression);
        }


        public void ClearFilter()
        {
            UnsetFilter(handle);
        }


        /// <summary>
        /// Returns the native pack flag.
        /// </summary>
        public bool PackTable()
        {
            return Pack(handle);
        }


        /// <summary>
        /// Returns the native truncate flag for the given position.
        /// </summary>
        public bool TruncateTo(int recordPosition)
        {
            return Truncate(handle, recordPosition);
        }


        /// <summary>
        /// Returns the native zap flag.
        /// </summary>
        public bool ZapTable()
        {
            return Zap(handle);
        }


        public int GetFileType()
        {
            return FileType(handle);
        }


        public int GetRecordLength()
        {
            return RecordLength(handle);
        }


        /// <summary>
        /// PtrToStringAnsi returns null if the native side gives a zero pointer; the text is read
        /// as ANSI regardless of localEncoding.
        /// </summary>
        public string GetDriverName()
        {
            System.IntPtr namePtr = DriverName(this.handle);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(namePtr);
        }


        /// <summary>
        /// Uses the shared localEncoding through the overload below.
        /// </summary>
        public string GetFieldName(int fieldPosition)
        {
            return GetFieldName(fieldPosition, this.localEncoding);
        }


        /// <summary>
        /// The name is read up to its terminating zero, and null is returned for an empty name.
        /// </summary>
        public string GetFieldName(int fieldPosition, System.Text.Encoding encoding)
        {
            // The pointer refers to native memory and is read in place until the copy below.
            System.IntPtr dataPtr = FieldName(this.handle, fieldPosition);

            int length = 0;
            // Counts bytes up to the first zero: for the bytes 'N', 'A', 'M', 'E', 0 the loop
            // stops with length 4.
            while (System.Runtime.InteropServices.Marshal.ReadByte(dataPtr, length) != 0) { length++; }
            // A name whose first byte is zero yields null rather than an empty string.
            if (length == 0)
            {
                return null;
            }

            // Exactly the counted bytes are copied, so the terminating zero is not part of
            // rawBytes.
            byte[] rawBytes = new byte[length];
            System.Runtime.InteropServices.Marshal.Copy(dataPtr, rawBytes, 0, length);

            // With an encoding given, the copied bytes are decoded; without one, the null-encoding
            // branch reads the pointer as ANSI.
            if (encoding != null)
            {
                // WINDOWS ENCODING Converts the external encoding (North American default, local language/encoding,..)
                // into internal standard UTF-16-based .NET encoding
                byte[] utf8Bytes = System.Text.Encoding.Convert(encoding, System.Text.Encoding.UTF8, rawBytes);

                // CLEAN NORMALIZED String
                return System.Text.Encoding.UTF8.GetString(utf8Bytes);

            }
            else
            {
                // Reads from the native pointer up to the same zero byte the loop found, so it
                // covers the same bytes as the copy.
                return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(dataPtr);
            }
        }


        /// <summary>
        /// Also used by GetText to detect 'V' fields, which makes GetText issue a second native
        /// call for non-empty fields.
        /// </summary>
        public char GetFieldType(int fieldPosition)
        {
            return FieldType(this.handle, fieldPosition);
        }


        public int GetFieldLength(int fieldPosition)
        {
            return FieldLength(this.handle, fieldPosition);
        }


        public int GetFieldDecimal(int fieldPosition)
        {
            return FieldDecimal(this.handle, fieldPosition);
        }


        /// <summary>
        /// Forwards the file type code unchanged and returns the native flag.
        /// </summary>
        public bool BeginNewTable(int fileType)
        {
            return PrepareNewTable(this.handle, fileType);
        }


        /// <summary>
        /// template is marshalled as an ANSI string; option is forwarded unchanged.
        /// </summary>
        public bool BeginNewTableWith(int fileType, int option, string template)
        {
            return PrepareNewTableX(this.handle, fileType, option, template);
        }


        /// <summary>
        /// The name goes as an ANSI string and the type as a single byte, neither through
        /// localEncoding.
        /// </summary>
        public void AddFieldDef(string name, char type, int length)
        {
            AddField(this.handle, name, type, length);
        }


        /// <summary>
        /// Same as the three-argument overload but calls addFieldX with a decimals count.
        /// </summary>
        public void AddFieldDef(string name, char type, int length, int decimals)
        {
            AddFieldX(this.handle, name, type, length, decimals);
        }


        /// <summary>
        /// Returns a managed copy of the bytes the native side reports for the field, or null when
        /// it reports a length of 0.
        /// </summary>
        public byte[] GetPointerToField(int fieldPosition)
        {
            System.IntPtr dataPtr = System.IntPtr.Zero;

            int length = PointerToField(this.handle, fieldPosition, out dataPtr);
            if (length == 0)
            {
                return null;
            }

            byte[] data = new byte[length];
            // Because this is a copy, changing the returned array does not change the native
            // record; SetCharField or SetByteAt write back.
            System.Runtime.InteropServices.Marshal.Copy(dataPtr, data, 0, length);

            return data;
        }


        /// <summary>
        /// Writes one byte at an offset within the field through the native charToField.
        /// </summary>
        public void SetCharField(int fieldPosition, int offset, byte value)
        {
            CharToField(this.handle, fieldPosition, offset, value);
        }


        /// <summary>
        /// Calls createTable; CreateAndOpen below calls a separate native entry,
        /// createAndOpenTable.
        /// </summary>
        public bool CreateNewTable(string fileName)
        {
            return CreateTable(this.handle, fileName);
        }


        public bool CreateAndOpen(string fileName)
        {
            return CreateAndOpenTable(this.handle, fileName);
        }


        /// <summary>
        /// Only stores the encoding for later managed conversions; no native call is made.
        /// </summary>
        public void UseEncoding(System.Text.Encoding encoding)
        {
            this.localEncoding = encoding;
        }


        public void ChangeDateFormat(string format)
        {
            // The format is marshalled as an ANSI string.
            SetDateFormat(this.handle, format);
        }


        public void ChangeDateDelimiter(char delimiter)
        {
            // With CharSet.Ansi the delimiter is marshalled as a single byte.
            SetDateDelimiter(this.handle, delimiter);
        }


        public bool IsReadOnlyFile()
        {
            return IsReadOnly(this.handle);
        }


        public void SetReadOnlyFlag(bool readOnly)
        {
            SetReadOnly(this.handle, readOnly);
        }


        public void SetDescending(bool descending)
        {
            DescendingMode(this.handle, descending);
        }


        public void SetCaseSensitive(bool caseSensitive)
        {
            CaseSensitiveMode(this.handle, caseSensitive);
        }


        public string GetFilename()
        {
            // Read as ANSI, unaffected by localEncoding; a zero pointer gives null.
            System.IntPtr namePtr = Filename(this.handle);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(namePtr);
        }


        public string GetMemoFilename()
        {
            // Same ANSI read as GetFilename, for the memo file name.
            System.IntPtr namePtr = FilenameMemo(this.handle);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(namePtr);
        }


        public string GetLastUpdated()
        {
            // The native value is returned as text; no date parsing is done here.
            System.IntPtr datePtr = LastUpdated(this.handle);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(datePtr);
        }


        public int GetHeaderSize()
        {
            return HeaderSize(this.handle);
        }


        /// <summary>
        /// Forwards to the native resetLastRecord; no managed state changes.
        /// </summary>
        public void ResetLast()
        {
            ResetLastRecord(this.handle);
        }


        public void SetByteAt(int position, byte value)
        {
            // Writes one byte at a native position; no bounds are checked on the managed side.
            SetByte(this.handle, position, value);
        }


        public byte GetByteAt(int position)
        {
            // Reads one byte at a native position; no bounds are checked on the managed side.
            return GetByte(this.handle, position);
        }


        public string GetFiletypeText()
        {
            // Read as ANSI; a zero pointer gives null.
            System.IntPtr textPtr = FiletypeAsText(this.handle);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(textPtr);
        }


        public static string GetTypeText(char type)
        {
            // Works without an instance because the import takes only the type code.
            System.IntPtr textPtr = TypeAsText(type);
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(textPtr);
        }



        /// <summary>
        /// Turns a string into bytes in encoding, or Encoding.Default when encoding is null, with
        /// one zero byte added at the end.
        /// </summary>
        public byte[] EncodeText(string text, System.Text.Encoding encoding)
        {
            // A null text throws here, before any native call is made by the setters that use this
            // method.
            byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(text);

            // Encoding.Default depends on the runtime and the system it runs on, so the fallback
            // bytes can differ between machines.
            System.Text.Encoding targetEncoding = System.Text.Encoding.Default;
            if (encoding != null)
                targetEncoding = encoding;

            // Decides which byte conversion has to be made.
            byte[] converted = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, targetEncoding, utf8Bytes);
            // A terminating zero is appended, since the native side reads the text up to it.
            System.Array.Resize(ref converted, converted.Length + 1);
            // Array.Resize fills the new slot with zero: "AB" in a single-byte encoding becomes
            // 'A', 'B', 0, and an empty string becomes a single zero byte.
            return converted;


        }


    }

}
