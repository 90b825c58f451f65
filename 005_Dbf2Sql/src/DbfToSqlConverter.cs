using b;
using p;
using q;
using r;
using v;
using y;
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
		private DbfReader reader;

		private StreamWriter writer;

		public override string GetVersion()
		{
			return "3.50";
		}

		public override string GetName()
		{
			return "dbf2sql";
		}

		public override string GetTitle()
		{
			return "DBF to SQL Converter";
		}

		public override List<string> GetSourceFiles(string path, bool recursive)
		{
			List<string> list = new List<string>();
			return list;
		}

		public override bool Open(BackgroundWorker worker)
		{
			bool flag = false;
			try
			{
				reader = new DbfReader();
				if (reader.bt())
				{
					flag = reader.bv(zv);
					if (flag)
					{
						reader.em("asis");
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

		public override bool Close()
		{
			if (reader != null)
			{
				reader.bx();
			}
			reader = null;
			return true;
		}

		private bool OpenOutput(BackgroundWorker worker)
		{
			try
			{
				Encoding encoding = AppContext.Session.os(AppContext.Session.le);
				if (encoding.CodePage == 65001)
				{
					encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
				}
				writer = new StreamWriter(aab, append: true, encoding);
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
			string extension = Path.GetExtension(aab);
			string text = Path.GetFileNameWithoutExtension(aab);
			string s = Path.GetExtension(text);
			text = Path.GetFileNameWithoutExtension(text);
			if (s.StartsWith("."))
			{
				s = s.Substring(1);
			}
			int result = 0;
			int.TryParse(s, out result);
			result++;
			s = result.ToString();
			string path = text + "." + s + extension;
			string directoryName = Path.GetDirectoryName(aab);
			aab = Path.Combine(directoryName, path);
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
			}
			return true;
		}

		public override bool Run(BackgroundWorker worker)
		{
			FileInfo fileInfo = new FileInfo(zv);
			_ = fileInfo.Length;
			zz = 100;
			worker.ReportProgress(0, new ProgressUpdate(ProgressCode.formatProgress, zz, "", ""));
			Encoding encoding = AppContext.Session.os(AppContext.Session.ld);
			reader.el(encoding);
			aam.Clear();
			aan.Clear();
			for (int i = 0; i < reader.ca(); i++)
			{
				acd(i, reader.dy(i));
			}
			if (!OpenOutput(worker))
			{
				worker.ReportProgress(0, new ProgressUpdate(ProgressCode.errOpeningOutputFile, 0, aab, ""));
				return false;
			}
			int num = 0;
			int num2 = -1;
			int num3 = 0;
			string text = Path.GetFileNameWithoutExtension(zv).Replace(" ", "_");
			text = QuoteIdentifier(text);
			try
			{
				ConfigureDateFormat();
				writer.Write("-- source file --" + Environment.NewLine + "-- {0}" + Environment.NewLine + Environment.NewLine, zv);
				if (AppContext.Session.lk)
				{
					string text2 = "";
					string text3 = ((AppContext.Session.lp == 5) ? "" : "IF EXISTS ");
					string text4 = ((AppContext.Session.lp == 5) ? "" : "IF NOT EXISTS ");
					if (AppContext.Session.mn)
					{
						text2 = text2 + "DROP TABLE " + text3 + text + ";" + Environment.NewLine;
					}
					text2 = text2 + "CREATE TABLE " + text4 + text + " (" + Environment.NewLine;
					bool flag = false;
					for (int j = 0; j < reader.ca(); j++)
					{
						string text5 = reader.dy(j);
						string text6 = null;
						string sqlType = null;
						if (aam.Count > 0)
						{
							int num4 = acc(text5, out text6, out sqlType);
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
						char c = reader.ea(j);
						text2 = text2 + "\t" + text5 + "\t" + ((sqlType != null) ? sqlType : GetSqlType(j));
						if (AppContext.Session.lp != 4 && sqlType == null && ((c == 'N' || c == 'F') && reader.ec(j) > 0))
						{
							text2 += $"({reader.eb(j)},{reader.ec(j)})";
						}
						else if ((c == 'N' || c == 'F' || c == 'C') && AppContext.Session.lp != 4 && sqlType == null)
						{
							text2 += $"({reader.eb(j)})";
						}
					}
					if (AppContext.Session.mh)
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
				if (AppContext.Session.mp)
				{
					writer.Write("DELETE FROM " + text + ";" + Environment.NewLine);
				}
				if (AppContext.Session.ll)
				{
					for (num3 = 0; num3 < reader.bz(); num3++)
					{
						if (num3 > (long)aak || aal)
						{
							break;
						}
						num = (int)(100.0 * num3 / reader.bz());
						if (num2 != num)
						{
							worker.ReportProgress(num, new ProgressUpdate(ProgressCode.formatRecordCount, num, "", ""));
							num2 = num;
						}
						if (AppContext.Session.mz > 0 && writer.BaseStream.Length > AppContext.Session.mz)
						{
							CloseOutput(worker);
							worker.ReportProgress(0, new ProgressUpdate(ProgressCode.errFileLimit, 0, aab, ""));
							if (!OpenNextOutput(worker))
							{
								return false;
							}
						}
						reader.cc(num3);
						if (AppContext.Session.me && reader.cr())
						{
							continue;
						}
						string text7 = "";
						text7 = text7 + "INSERT INTO " + text + " ";
						if (AppContext.Session.ml)
						{
							text7 += "(";
							bool flag2 = false;
							for (int k = 0; k < reader.ca(); k++)
							{
								string columnName = reader.dy(k);
								if (aam.Count > 0)
								{
									int num5 = aam.IndexOf(k);
									if (num5 == -1)
									{
										continue;
									}
									columnName = aan[num5];
								}
								if (flag2)
								{
									text7 += ", ";
								}
								flag2 = true;
								columnName = QuoteIdentifier(columnName);
								text7 += columnName;
							}
							if (AppContext.Session.mh)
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
						for (int l = 0; l < reader.ca(); l++)
						{
							if (aam.Count > 0 && aam.IndexOf(l) == -1)
							{
								continue;
							}
							if (flag3)
							{
								text7 += ", ";
							}
							flag3 = true;
							char c2 = reader.ea(l);
							string text8 = reader.ci(l);
							if (text8 == null)
							{
								text8 = "";
							}
							if (c2 == 'L')
							{
								bool flag4 = text8.Length > 0 && "TY1".IndexOf(text8[0]) != -1;
								text8 = AppContext.Session.ol(flag4);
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
						if (AppContext.Session.mh)
						{
							if (flag3)
							{
								text7 += ", ";
							}
							if (reader.dd(num3))
							{
								text7 += QuoteValue("*", 'C');
							}
							else
							{
								text7 += QuoteValue("", 'C');
							}
						}
						text7 = text7 + ");" + Environment.NewLine;
						if (AppContext.Session.mm > 0 && num3 > 0 && num3 % AppContext.Session.mm == 0)
						{
							text7 = text7 + "GO;" + Environment.NewLine + Environment.NewLine;
						}
						writer.Write(text7);
						aaa++;
					}
				}
				writer.Write(Environment.NewLine + Environment.NewLine);
			}
			catch (Exception)
			{
				aal = true;
				worker.ReportProgress(0, new ProgressUpdate(ProgressCode.errWrittingOutputFile, 0, num3.ToString(), ""));
			}
			CloseOutput(worker);
			if (!aal)
			{
				worker.ReportProgress(0, new ProgressUpdate(ProgressCode.completedWrittingOutputFile, 0, aab, ""));
			}
			return true;
		}

		private string QuoteIdentifier(string name)
		{
			if (AppContext.Session.mj)
			{
				name = "[" + name + "]";
			}
			else if (AppContext.Session.mk)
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
			if (AppContext.Session.ly)
			{
				return "NULL";
			}
			string text = "";
			string text2 = "00010101";
			switch (AppContext.Session.lx)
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
			switch (AppContext.Session.lx)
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
			switch ((int)AppContext.Session.lp)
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
			char c = reader.ea(index);
			int num = reader.eb(index);
			int num2 = reader.ec(index);
			switch ((FieldTypeCode)AppContext.Session.lp)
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
			switch (AppContext.Session.lx)
			{
			case 0:
			case 1:
			case 2:
				reader.en('.');
				break;
			case 3:
			case 4:
			case 5:
				reader.en('-');
				break;
			case 6:
			case 7:
			case 8:
				reader.en('/');
				break;
			}
			switch (AppContext.Session.lx)
			{
			case 0:
			case 3:
			case 6:
				reader.em("dmy");
				break;
			case 1:
			case 4:
			case 7:
				reader.em("mdy");
				break;
			case 2:
			case 5:
			case 8:
				reader.em("ymd");
				break;
			}
		}

		private string QuoteValue(string value, char fieldType)
		{
			value = AppContext.Session.ox(value);
			value = AppContext.Session.ow(value);
			if (AppContext.Session.ls.Length > 0)
			{
				value = value.Replace("\\", AppContext.Session.ls);
			}
			switch (AppContext.Session.mo)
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
