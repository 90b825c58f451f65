using DbfApi;
using Progress;
using Conversion;
using Shared;
using Converters.Properties;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace Dbf2Sql
{
	internal class DbfToSqlConverter : ConverterBase
	{
		private DbfTable reader;

		private StreamWriter writer;

		public override string GetVersion()
		{
			return "3.50";
		}

		public override string GetProductCode()
		{
			return "dbf2sql";
		}

		public override string GetConverterName()
		{
			return "DBF to SQL Converter";
		}

		public override List<string> ListSourceItems(string path, bool recursive)
		{
			return new List<string>();
		}

		public override bool OpenSource(BackgroundWorker worker)
		{
			bool opened = false;
			try
			{
				reader = new DbfTable();
				if (reader.HasHandle())
				{
					opened = reader.OpenFile(SourceFile);
					if (opened)
					{
						reader.ChangeDateFormat("asis");
					}
				}
			}
			catch (Exception)
			{
			}
			if (!opened)
			{
				reader = null;
			}
			return opened;
		}

		public override bool CloseSource()
		{
			if (reader != null)
			{
				reader.CloseFile();
			}
			reader = null;
			return true;
		}

		private bool OpenOutput(BackgroundWorker worker)
		{
			try
			{
				Encoding encoding = SharedState.Options.GetEncoding(SharedState.Options.OutputEncoding);
				if (encoding.CodePage == 65001)
				{
					encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
				}
				writer = new StreamWriter(OutputFile, append: true, encoding);
				writer.AutoFlush = true;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		private void NextOutputFileName()
		{
			string extension = Path.GetExtension(OutputFile);
			string baseName = Path.GetFileNameWithoutExtension(OutputFile);
			string suffix = Path.GetExtension(baseName);
			baseName = int.TryParse(suffix.TrimStart('.'), out _) ? Path.GetFileNameWithoutExtension(baseName) : baseName;
			if (suffix.StartsWith("."))
			{
				suffix = suffix.Substring(1);
			}
			int result = 0;
			int.TryParse(suffix, out result);
			result++;
			suffix = result.ToString();
			string path = baseName + "." + suffix + extension;
			string directoryName = Path.GetDirectoryName(OutputFile);
			OutputFile = Path.Combine(directoryName, path);
		}

		private bool OpenNextOutput(BackgroundWorker worker)
		{
			NextOutputFileName();
			return OpenOutput(worker);
		}

		private bool CloseOutput(BackgroundWorker worker)
		{
			try
			{
				writer.Flush();
				writer.Close();
				writer = null;
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		public override bool RunDefaultConversion(BackgroundWorker worker)
		{
			FileInfo fileInfo = new FileInfo(SourceFile);
			_ = fileInfo.Length;
			ProgressTotal = 100;
			worker.ReportProgress(0, new ProgressReport(ProgressKind.SetMaximum, ProgressTotal, "", ""));
			Encoding encoding = SharedState.Options.GetEncoding(SharedState.Options.InputEncoding);
			reader.UseEncoding(encoding);
			FieldIndexes.Clear();
			FieldNames.Clear();
			for (int i = 0; i < reader.GetFieldCount(); i++)
			{
				AddFieldMapping(i, reader.GetFieldName(i));
			}
			if (!OpenOutput(worker))
			{
				worker.ReportProgress(0, new ProgressReport(ProgressKind.CannotCreate, 0, OutputFile, ""));
				return false;
			}
			int percent = 0;
			int lastPercent = -1;
			int recordIndex = 0;
			string tableName = Path.GetFileNameWithoutExtension(SourceFile).Replace(" ", "_");
			tableName = QuoteIdentifier(tableName);
			try
			{
				ConfigureDateFormat();
				writer.Write("-- source file --" + Environment.NewLine + "-- {0}" + Environment.NewLine + Environment.NewLine, SourceFile);
				if (SharedState.Options.header)
				{
					string createSql = "";
					string ifExists = ((SharedState.Options.outputType == (int)FieldTypeCode.SQLServer) ? "" : "IF EXISTS ");
					string ifNotExists = ((SharedState.Options.outputType == (int)FieldTypeCode.SQLServer) ? "" : "IF NOT EXISTS ");
					if (SharedState.Options.drop)
					{
						createSql = createSql + "DROP TABLE " + ifExists + tableName + ";" + Environment.NewLine;
					}
					createSql = createSql + "CREATE TABLE " + ifNotExists + tableName + " (" + Environment.NewLine;
					bool columnWritten = false;
					for (int j = 0; j < reader.GetFieldCount(); j++)
					{
						string columnName = reader.GetFieldName(j);
						string mappedName = null;
						string sqlType = null;
						if (FieldIndexes.Count > 0)
						{
							int mapping = ReadMapping(columnName, out mappedName, out sqlType);
							if (mapping == -1)
							{
								continue;
							}
							if (mapping > 0 && mappedName != null && mappedName.Length > 0)
							{
								columnName = mappedName;
							}
						}
						if (columnWritten)
						{
							createSql = createSql + "," + Environment.NewLine;
						}
						columnWritten = true;
						columnName = QuoteIdentifier(columnName);
						char fieldType = reader.GetFieldType(j);
						createSql = createSql + "\t" + columnName + "\t" + ((sqlType != null) ? sqlType : GetSqlType(j));
						if (SharedState.Options.outputType != (int)FieldTypeCode.Sqlite && sqlType == null && ((fieldType == 'N' || fieldType == 'F') && reader.GetFieldDecimal(j) > 0))
						{
							createSql += $"({reader.GetFieldLength(j)},{reader.GetFieldDecimal(j)})";
						}
						else if ((fieldType == 'N' || fieldType == 'F' || fieldType == 'C') && SharedState.Options.outputType != (int)FieldTypeCode.Sqlite && sqlType == null)
						{
							createSql += $"({reader.GetFieldLength(j)})";
						}
					}
					if (SharedState.Options.delmark)
					{
						if (columnWritten)
						{
							createSql = createSql + "," + Environment.NewLine;
						}
						createSql = createSql + "\t" + QuoteIdentifier("deletionMark") + "\t" + DeletionMarkType() + "\t";
					}
					createSql = createSql + Environment.NewLine + "\t);" + Environment.NewLine + Environment.NewLine;
					writer.Write(createSql);
				}
				if (SharedState.Options.deleteFrom)
				{
					writer.Write("DELETE FROM " + tableName + ";" + Environment.NewLine);
				}
				if (SharedState.Options.body)
				{
					for (recordIndex = 0; recordIndex < reader.RecordCount(); recordIndex++)
					{
						if (recordIndex > (long)InvalidIndex || IsCancelled)
						{
							break;
						}
						percent = (int)(100.0 * recordIndex / reader.RecordCount());
						if (lastPercent != percent)
						{
							worker.ReportProgress(percent, new ProgressReport(ProgressKind.Step, percent, "", ""));
							lastPercent = percent;
						}
						if (SharedState.Options.maxfilesize > 0 && writer.BaseStream.Length > SharedState.Options.maxfilesize)
						{
							if (!CloseOutput(worker))
							{
								worker.ReportProgress(0, new ProgressReport(ProgressKind.CannotSave, 0, OutputFile, ""));
								return false;
							}
							worker.ReportProgress(0, new ProgressReport(ProgressKind.FileLimit, 0, OutputFile, ""));
							if (!OpenNextOutput(worker))
							{
								return false;
							}
						}
						reader.LoadRecord(recordIndex);
						if (SharedState.Options.skipDeleted && reader.IsCurrentRecordDeleted())
						{
							continue;
						}
						string insertSql = "";
						insertSql = insertSql + "INSERT INTO " + tableName + " ";
						if (SharedState.Options.names)
						{
							insertSql += "(";
							bool nameWritten = false;
							for (int k = 0; k < reader.GetFieldCount(); k++)
							{
								string columnName = reader.GetFieldName(k);
								if (FieldIndexes.Count > 0)
								{
									int position = FieldIndexes.IndexOf(k);
									if (position == -1)
									{
										continue;
									}
									columnName = FieldNames[position];
								}
								if (nameWritten)
								{
									insertSql += ", ";
								}
								nameWritten = true;
								columnName = QuoteIdentifier(columnName);
								insertSql += columnName;
							}
							if (SharedState.Options.delmark)
							{
								if (nameWritten)
								{
									insertSql += ", ";
								}
								insertSql += QuoteIdentifier("deletionMark");
							}
							insertSql += ")";
						}
						insertSql += " VALUES (";
						bool valueWritten = false;
						for (int l = 0; l < reader.GetFieldCount(); l++)
						{
							if (FieldIndexes.Count > 0 && FieldIndexes.IndexOf(l) == -1)
							{
								continue;
							}
							if (valueWritten)
							{
								insertSql += ", ";
							}
							valueWritten = true;
							char fieldType = reader.GetFieldType(l);
							string value = reader.GetText(l);
							if (value == null)
							{
								value = "";
							}
							if (fieldType == 'L')
							{
								bool isTrue = value.Length > 0 && "TY1".IndexOf(value[0]) != -1;
								value = SharedState.Options.FormatLogical(isTrue);
							}
							if (fieldType == 'D' || fieldType == 'T')
							{
								value = FormatEmptyDate(value, fieldType == 'T');
								if (value == "NULL")
								{
									insertSql += value;
								}
								else
								{
									insertSql += QuoteValue(value, fieldType);
								}
							}
							else
							{
								insertSql += QuoteValue(value, fieldType);
							}
						}
						if (SharedState.Options.delmark)
						{
							if (valueWritten)
							{
								insertSql += ", ";
							}
							if (reader.IsRecordDeleted(recordIndex))
							{
								insertSql += QuoteValue("*", 'C');
							}
							else
							{
								insertSql += QuoteValue("", 'C');
							}
						}
						insertSql = insertSql + ");" + Environment.NewLine;
						if (SharedState.Options.addgo > 0 && recordIndex > 0 && recordIndex % SharedState.Options.addgo == 0)
						{
							insertSql = insertSql + "GO;" + Environment.NewLine + Environment.NewLine;
						}
						writer.Write(insertSql);
						RecordCount++;
					}
				}
				writer.Write(Environment.NewLine + Environment.NewLine);
			}
			catch (Exception)
			{
				IsCancelled = true;
				worker.ReportProgress(0, new ProgressReport(ProgressKind.RecordError, 0, recordIndex.ToString(), ""));
			}
			if (!CloseOutput(worker))
			{
				worker.ReportProgress(0, new ProgressReport(ProgressKind.CannotSave, 0, OutputFile, ""));
				return false;
			}
			if (!IsCancelled)
			{
				worker.ReportProgress(0, new ProgressReport(ProgressKind.Done, 0, OutputFile, ""));
			}
			return true;
		}

		private string QuoteIdentifier(string name)
		{
			if (SharedState.Options.brackets)
			{
				name = "[" + name + "]";
			}
			else if (SharedState.Options.backticks)
			{
				name = "`" + name + "`";
			}
			return name;
		}

		private string FormatEmptyDate(string value, bool withTime)
		{
			if (value.Trim().Length > 0)
			{
				return value;
			}
			if (SharedState.Options.nulldate)
			{
				return "NULL";
			}
			string separator = "";
			string emptyDate = "00010101";
			switch (SharedState.Options.dateType)
			{
			case 0:
			case 1:
			case 2:
				separator = ".";
				break;
			case 3:
			case 4:
			case 5:
				separator = "-";
				break;
			case 6:
			case 7:
			case 8:
				separator = "/";
				break;
			}
			switch (SharedState.Options.dateType)
			{
			case 0:
			case 1:
			case 3:
			case 4:
			case 6:
			case 7:
				emptyDate = "01" + separator + "01" + separator + "0001";
				break;
			case 2:
			case 5:
			case 8:
				emptyDate = "0001" + separator + "01" + separator + "01";
				break;
			}
			if (withTime)
			{
				if (separator.Length > 0)
				{
					separator = " ";
					emptyDate += separator + "00:00:00";
				}
				else
				{
					emptyDate += "000000";
				}
			}
			return emptyDate;
		}

		private string DeletionMarkType()
		{
			switch ((FieldTypeCode)SharedState.Options.outputType)
			{
			case FieldTypeCode.MySQL:
				return "varchar(1)";
			case FieldTypeCode.Sqlite:
				return "TEXT";
			case FieldTypeCode.SQLServer:
				return "Text";
			default:
				return "Character(1)";
			}
		}

		private string GetSqlType(int index)
		{
			char fieldType = reader.GetFieldType(index);
			int length = reader.GetFieldLength(index);
			int decimals = reader.GetFieldDecimal(index);
			switch ((FieldTypeCode)SharedState.Options.outputType)
			{
			case FieldTypeCode.Access:
				switch (fieldType)
				{
				case 'G':
				case 'M':
					return "Text";
				case 'F':
				case 'N':
					return "Decimal";
				case 'B':
					if (length == 8)
					{
						if (decimals > 0)
						{
							return "Decimal(20," + decimals.ToString() + ")";
						}
						return "Decimal(20)";
					}
					return "Text";
				case 'L':
					return "Bit";
				}
				break;
			case FieldTypeCode.MySQL:
				switch (fieldType)
				{
				case 'G':
				case 'M':
					return "mediumtext";
				case 'F':
				case 'N':
					return "Decimal";
				case 'B':
					if (length == 8)
					{
						return "double";
					}
					return "mediumtext";
				case 'C':
					return "varchar";
				case 'Y':
					return "double";
				case 'L':
					return "Integer";
				}
				break;
			case FieldTypeCode.Oracle:
				switch (fieldType)
				{
				case 'F':
				case 'N':
					return "Decimal";
				case 'G':
				case 'M':
					return "Text";
				case 'D':
				case 'T':
					return "Date";
				case 'B':
					if (length == 8)
					{
						return "double";
					}
					return "Text";
				}
				break;
			case FieldTypeCode.Sqlite:
				switch (fieldType)
				{
				case 'I':
					return "INTEGER";
				case 'G':
				case 'M':
					return "BLOB";
				case 'F':
				case 'N':
					if (decimals == 0)
					{
						return "INTEGER";
					}
					return "REAL";
				default:
					if (fieldType == 'B' || fieldType == 'Y')
					{
						return "REAL";
					}
					return "TEXT";
				}
			case FieldTypeCode.SQLServer:
				switch (fieldType)
				{
				case 'L':
					return "Tinyint";
				case 'M':
				case 'G':
					return "Text";
				case 'F':
				case 'N':
					return "Decimal";
				case 'B':
					if (length == 8)
					{
						if (decimals > 0)
						{
							return "Decimal(20," + decimals.ToString() + ")";
						}
						return "Decimal(20)";
					}
					return "Text";
				case 'C':
					return "Char";
				}
				break;
			}
			switch (fieldType)
			{
			default:
				return GetDbfTypeName(fieldType, length);
			case 'B':
				if (length == 8)
				{
					if (decimals > 0)
					{
						return "Decimal(20," + decimals.ToString() + ")";
					}
					return "Decimal(20)";
				}
				return "Blob(0,2)";
			case 'G':
			case 'M':
			case 'W':
				return "Blob(0,1)";
			case 'D':
			case 'T':
			case '@':
				return "DateTime";
			case 'L':
				return "Boolean";
			case 'Y':
				return "Money";
			}
		}

		private string GetDbfTypeName(char type, int length)
		{
			switch (type)
			{
			case 'C':
				return "Character";
			case 'D':
				return "Date";
			case 'F':
				return "Float";
			case 'G':
				return "General";
			case 'I':
				return "Integer";
			case 'L':
				return "Logical";
			case 'M':
				return "Memo";
			case 'N':
				return "Numeric";
			case 'B':
			case 'O':
				if (length == 8)
				{
					return "Double";
				}
				return "Binary";
			case 'P':
				return "Picture";
			case 'Q':
				return "Varbinary";
			case 'T':
				return "DateTime";
			case 'V':
				return "Variant";
			case 'W':
				return "Blob";
			case 'Y':
				return "Currency";
			case '@':
				return "DateTime";
			case '0':
				return "System";
			case '+':
				return "Integer";
			default:
				return "Unknown";
			}
		}

		private void ConfigureDateFormat()
		{
			switch (SharedState.Options.dateType)
			{
			case 0:
			case 1:
			case 2:
				reader.ChangeDateDelimiter('.');
				break;
			case 3:
			case 4:
			case 5:
				reader.ChangeDateDelimiter('-');
				break;
			case 6:
			case 7:
			case 8:
				reader.ChangeDateDelimiter('/');
				break;
			}
			switch (SharedState.Options.dateType)
			{
			case 0:
			case 3:
			case 6:
				reader.ChangeDateFormat("dmy");
				break;
			case 1:
			case 4:
			case 7:
				reader.ChangeDateFormat("mdy");
				break;
			case 2:
			case 5:
			case 8:
				reader.ChangeDateFormat("ymd");
				break;
			}
		}

		private string QuoteValue(string value, char fieldType)
		{
			value = SharedState.Options.ConvertText(value);
			value = SharedState.Options.CleanText(value);
			if (SharedState.Options.BackslashEscape.Length > 0)
			{
				value = value.Replace("\\", SharedState.Options.BackslashEscape);
			}
			switch (SharedState.Options.quoteStyle)
			{
			default:
				value = value.Replace("\"", "\"\"");
				value = "\"" + value + "\"";
				break;
			case 1:
				value = value.Replace("'", "''");
				value = "'" + value + "'";
				break;
			case 2:
				value = value.Replace("`", "``");
				value = "`" + value + "`";
				break;
			}
			return value;
		}
	}
}
namespace Converters.Properties
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[DebuggerNonUserCode]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					ResourceManager resourceManager = new ResourceManager("Converters.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = resourceManager;
				}
				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			set
			{
				resourceCulture = value;
			}
		}

		internal static Bitmap dbf2sql => (Bitmap)ResourceManager.GetObject("dbf2sql", resourceCulture);

		internal static Bitmap spinner => (Bitmap)ResourceManager.GetObject("spinner", resourceCulture);

		internal Resources()
		{
		}

		internal static Icon AppIcon()
		{
			return (Icon)ResourceManager.GetObject("dbf2sqlico", resourceCulture);
		}
	}
	[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
	internal sealed class Settings : ApplicationSettingsBase
	{
		private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

		public static Settings Default => defaultInstance;

		public Settings()
		{
		}
	}
}
namespace Conflicts
{
	public enum DuplicateAction
	{
		overwriteType,
		useType,
		skipType,
		uniqueType,
		askType
	}
}
