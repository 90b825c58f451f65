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
			List<string> list = new List<string>();
			return list;
		}

		public override bool OpenSource(BackgroundWorker worker)
		{
			bool flag = false;
			try
			{
				reader = new DbfTable();
				if (reader.HasHandle())
				{
					flag = reader.OpenFile(SourceFile);
					if (flag)
					{
						reader.ChangeDateFormat("asis");
					}
				}
			}
			catch (Exception)
			{
			}
			if (!flag)
			{
				reader = null;
			}
			return flag;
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
			string text = Path.GetFileNameWithoutExtension(OutputFile);
			string s = Path.GetExtension(text);
			text = int.TryParse(s.TrimStart('.'), out _) ? Path.GetFileNameWithoutExtension(text) : text;
			if (s.StartsWith("."))
			{
				s = s.Substring(1);
			}
			int result = 0;
			int.TryParse(s, out result);
			result++;
			s = result.ToString();
			string path = text + "." + s + extension;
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
			RecordRows.Clear();
			RecordValues.Clear();
			for (int i = 0; i < reader.GetFieldCount(); i++)
			{
				AddRecord(i, reader.GetFieldName(i));
			}
			if (!OpenOutput(worker))
			{
				worker.ReportProgress(0, new ProgressReport(ProgressKind.CannotCreate, 0, OutputFile, ""));
				return false;
			}
			int num = 0;
			int num2 = -1;
			int num3 = 0;
			string text = Path.GetFileNameWithoutExtension(SourceFile).Replace(" ", "_");
			text = QuoteIdentifier(text);
			try
			{
				ConfigureDateFormat();
				writer.Write("-- source file --" + Environment.NewLine + "-- {0}" + Environment.NewLine + Environment.NewLine, SourceFile);
				if (SharedState.Options.header)
				{
					string text2 = "";
					string text3 = ((SharedState.Options.outputType == 5) ? "" : "IF EXISTS ");
					string text4 = ((SharedState.Options.outputType == 5) ? "" : "IF NOT EXISTS ");
					if (SharedState.Options.drop)
					{
						text2 = text2 + "DROP TABLE " + text3 + text + ";" + Environment.NewLine;
					}
					text2 = text2 + "CREATE TABLE " + text4 + text + " (" + Environment.NewLine;
					bool flag = false;
					for (int j = 0; j < reader.GetFieldCount(); j++)
					{
						string text5 = reader.GetFieldName(j);
						string text6 = null;
						string sqlType = null;
						if (RecordRows.Count > 0)
						{
							int num4 = ReadMapping(text5, out text6, out sqlType);
							if (num4 == -1)
							{
								continue;
							}
							if (num4 > 0 && text6 != null && text6.Length > 0)
							{
								text5 = text6;
							}
						}
						if (flag)
						{
							text2 = text2 + "," + Environment.NewLine;
						}
						flag = true;
						text5 = QuoteIdentifier(text5);
						char c = reader.GetFieldType(j);
						text2 = text2 + "\t" + text5 + "\t" + ((sqlType != null) ? sqlType : GetSqlType(j));
						if (SharedState.Options.outputType != 4 && sqlType == null && ((c == 'N' || c == 'F') && reader.GetFieldDecimal(j) > 0))
						{
							text2 += $"({reader.GetFieldLength(j)},{reader.GetFieldDecimal(j)})";
						}
						else if ((c == 'N' || c == 'F' || c == 'C') && SharedState.Options.outputType != 4 && sqlType == null)
						{
							text2 += $"({reader.GetFieldLength(j)})";
						}
					}
					if (SharedState.Options.delmark)
					{
						if (flag)
						{
							text2 = text2 + "," + Environment.NewLine;
						}
						text2 = text2 + "\t" + QuoteIdentifier("deletionMark") + "\t" + DeletionMarkType() + "\t";
					}
					text2 = text2 + Environment.NewLine + "\t);" + Environment.NewLine + Environment.NewLine;
					writer.Write(text2);
				}
				if (SharedState.Options.deleteFrom)
				{
					writer.Write("DELETE FROM " + text + ";" + Environment.NewLine);
				}
				if (SharedState.Options.body)
				{
					for (num3 = 0; num3 < reader.RecordCount(); num3++)
					{
						if (num3 > (long)InvalidIndex || IsCancelled)
						{
							break;
						}
						num = (int)(100.0 * num3 / reader.RecordCount());
						if (num2 != num)
						{
							worker.ReportProgress(num, new ProgressReport(ProgressKind.Step, num, "", ""));
							num2 = num;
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
						reader.LoadRecord(num3);
						if (SharedState.Options.skipDeleted && reader.IsCurrentRecordDeleted())
						{
							continue;
						}
						string text7 = "";
						text7 = text7 + "INSERT INTO " + text + " ";
						if (SharedState.Options.names)
						{
							text7 += "(";
							bool flag2 = false;
							for (int k = 0; k < reader.GetFieldCount(); k++)
							{
								string columnName = reader.GetFieldName(k);
								if (RecordRows.Count > 0)
								{
									int num5 = RecordRows.IndexOf(k);
									if (num5 == -1)
									{
										continue;
									}
									columnName = RecordValues[num5];
								}
								if (flag2)
								{
									text7 += ", ";
								}
								flag2 = true;
								columnName = QuoteIdentifier(columnName);
								text7 += columnName;
							}
							if (SharedState.Options.delmark)
							{
								if (flag2)
								{
									text7 += ", ";
								}
								text7 += QuoteIdentifier("deletionMark");
							}
							text7 += ")";
						}
						text7 += " VALUES (";
						bool flag3 = false;
						for (int l = 0; l < reader.GetFieldCount(); l++)
						{
							if (RecordRows.Count > 0 && RecordRows.IndexOf(l) == -1)
							{
								continue;
							}
							if (flag3)
							{
								text7 += ", ";
							}
							flag3 = true;
							char c2 = reader.GetFieldType(l);
							string text8 = reader.GetText(l);
							if (text8 == null)
							{
								text8 = "";
							}
							if (c2 == 'L')
							{
								bool flag4 = text8.Length > 0 && "TY1".IndexOf(text8[0]) != -1;
								text8 = SharedState.Options.FormatLogical(flag4);
							}
							if (c2 == 'D' || c2 == 'T')
							{
								text8 = FormatEmptyDate(text8, c2 == 'T');
								if (text8 == "NULL")
								{
									text7 += text8;
								}
								else
								{
									text7 += QuoteValue(text8, c2);
								}
							}
							else
							{
								text7 += QuoteValue(text8, c2);
							}
						}
						if (SharedState.Options.delmark)
						{
							if (flag3)
							{
								text7 += ", ";
							}
							if (reader.IsRecordDeleted(num3))
							{
								text7 += QuoteValue("*", 'C');
							}
							else
							{
								text7 += QuoteValue("", 'C');
							}
						}
						text7 = text7 + ");" + Environment.NewLine;
						if (SharedState.Options.addgo > 0 && num3 > 0 && num3 % SharedState.Options.addgo == 0)
						{
							text7 = text7 + "GO;" + Environment.NewLine + Environment.NewLine;
						}
						writer.Write(text7);
						RecordCount++;
					}
				}
				writer.Write(Environment.NewLine + Environment.NewLine);
			}
			catch (Exception)
			{
				IsCancelled = true;
				worker.ReportProgress(0, new ProgressReport(ProgressKind.RecordError, 0, num3.ToString(), ""));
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
			string text = "";
			string text2 = "00010101";
			switch (SharedState.Options.dateType)
			{
			case 0:
			case 1:
			case 2:
				text = ".";
				break;
			case 3:
			case 4:
			case 5:
				text = "-";
				break;
			case 6:
			case 7:
			case 8:
				text = "/";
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
				text2 = "01" + text + "01" + text + "0001";
				break;
			case 2:
			case 5:
			case 8:
				text2 = "0001" + text + "01" + text + "01";
				break;
			}
			if (withTime)
			{
				if (text.Length > 0)
				{
					text = " ";
					text2 += text + "00:00:00";
				}
				else
				{
					text2 += "000000";
				}
			}
			return text2;
		}

		private string DeletionMarkType()
		{
			switch ((int)SharedState.Options.outputType)
			{
			case 2:
				return "varchar(1)";
			case 4:
				return "TEXT";
			case 5:
				return "Text";
			default:
				return "Character(1)";
			}
		}

		private string GetSqlType(int index)
		{
			char c = reader.GetFieldType(index);
			int num = reader.GetFieldLength(index);
			int num2 = reader.GetFieldDecimal(index);
			switch ((FieldTypeCode)SharedState.Options.outputType)
			{
			case FieldTypeCode.Access:
				switch (c)
				{
				case 'G':
				case 'M':
					return "Text";
				case 'F':
				case 'N':
					return "Decimal";
				case 'B':
					if (num == 8)
					{
						if (num2 > 0)
						{
							return "Decimal(20," + num2.ToString() + ")";
						}
						return "Decimal(20)";
					}
					return "Text";
				case 'L':
					return "Bit";
				}
				break;
			case FieldTypeCode.MySQL:
				switch (c)
				{
				case 'G':
				case 'M':
					return "mediumtext";
				case 'F':
				case 'N':
					return "Decimal";
				case 'B':
					if (num == 8)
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
				switch (c)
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
					if (num == 8)
					{
						return "double";
					}
					return "Text";
				}
				break;
			case FieldTypeCode.Sqlite:
				switch (c)
				{
				case 'I':
					return "INTEGER";
				case 'G':
				case 'M':
					return "BLOB";
				case 'F':
				case 'N':
					if (num2 == 0)
					{
						return "INTEGER";
					}
					return "REAL";
				default:
					if (c == 'B' || c == 'Y')
					{
						return "REAL";
					}
					return "TEXT";
				}
			case FieldTypeCode.SQLServer:
				switch (c)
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
					if (num == 8)
					{
						if (num2 > 0)
						{
							return "Decimal(20," + num2.ToString() + ")";
						}
						return "Decimal(20)";
					}
					return "Text";
				case 'C':
					return "Char";
				}
				break;
			}
			switch (c)
			{
			default:
				return GetDbfTypeName(c, num);
			case 'B':
				if (num == 8)
				{
					if (num2 > 0)
					{
						return "Decimal(20," + num2.ToString() + ")";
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
