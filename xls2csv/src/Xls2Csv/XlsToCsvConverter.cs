using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using Spreadsheet;
using Progress;
using Conversion;
using Shared;

namespace Xls2Csv
{
    
	/// <summary>
	/// Converts one named sheet to delimited text; Open loads the workbook, Convert writes rows,
	/// Close drops the references.
	/// </summary>
	class XlsToCsvConverter : ConverterBase
	{
		Workbook workbook;

		Sheet sheet;

		StreamWriter writer;

		public override string GetVersion()
		{
			return "3.50";
		}

		public override string GetProductCode()
		{
			return "xls2csv";
		}

		public override string GetConverterName()
		{
			return "XLS to CSV Converter";
		}

		/// <summary>
		/// With useOpened, reads names from the loaded workbook; on a read failure or when not
		/// requested, loads the file again. Any failure yields whatever names were collected,
		/// possibly none.
		/// </summary>
		public override List<string> ListSourceItems(string file, bool useOpened)
		{
			List<string> list = new List<string>();
			Workbook reader;
			string extension;
			if (useOpened)
			{
				try
				{
					for (int i = 0; i < workbook.SheetCount(); i++)
					{
						Sheet opened = workbook.GetSheet(i);
						list.Add(opened.GetName());
					}

					return list;
				}
				catch (WorkbookException)
				{
					list.Clear();
				}
			}

			reader = null;
			try
			{
				// Only the ".xls" extension, in any case, selects the old-format reader; every
				// other extension is treated as the new format.
				extension = Path.GetExtension(file).ToLower();
				if (extension == ".xls")
				{
					reader = new XlsWorkbook();
				}
				else
				{
					reader = new XlsxWorkbook();
				}

				try
				{
					// A 4-byte pointer means a 32-bit process, where loading goes through a
					// temporary file instead of straight into memory.
					if (IntPtr.Size == 4)
					{
						reader.LoadWithTempFile(file, Path.GetTempFileName());
					}
					else
					{
						reader.Load(file);
					}

					for (int j = 0; j < reader.SheetCount(); j++)
					{
						Sheet current = reader.GetSheet(j);
						list.Add(current.GetName());
					}
				}
				catch (WorkbookException)
				{
					reader = null;
				}
			}
			catch (Exception)
			{
			}

			return list;
		}

		public override bool OpenSource(BackgroundWorker o)
		{
			string text;
			try
			{
				text = Path.GetExtension(SourceFile).ToLower();
				if (text == ".xls")
				{
					workbook = new XlsWorkbook();
				}
				else
				{
					workbook = new XlsxWorkbook();
				}

				// Date and raw-number conversion must be set before loading the file.
				workbook.SetConversion(ConverterDefaults.convert_date_time, ConverterDefaults.convert_raw_numbers);
				try
				{
					o.ReportProgress(0, new ProgressReport(ProgressKind.Loading, 0, SourceFile, ""));
					if (IntPtr.Size == 4)
					{
						workbook.LoadWithTempFile(SourceFile, Path.GetTempFileName());
					}
					else
					{
						workbook.Load(SourceFile);
					}
				}
				catch (WorkbookException)
				{
					workbook = null;
					sheet = null;
					return false;
				}
			}
			catch (Exception)
			{
				sheet = null;
				workbook = null;
				return false;
			}

			return true;
		}

		public override bool CloseSource()
		{
			workbook = null;
			sheet = null;
			return true;
		}

		private bool OpenOutput(BackgroundWorker o)
		{
			Encoding encoding;
			try
			{
				encoding = SharedState.Options.GetEncoding(SharedState.Options.OutputEncoding);
				// Code page 65001 is UTF-8; it is replaced with an encoder that writes no
				// byte-order mark.
				if (encoding.CodePage == 65001)
				{
					encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
				}

				// Appends to an existing output file rather than replacing it.
				writer = new StreamWriter(OutputFile, append: true, encoding);
				writer.AutoFlush = true;
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns false when flushing or closing throws.
		/// </summary>
		private bool CloseOutput(BackgroundWorker o)
		{
			try
			{
				writer.Flush();
				writer.Close();
				writer = null;
				return true;
			}
			catch (Exception)
			{
			}

			return false;
		}

		public override string ResolveOutputPath(string o)
		{
			return o;
		}

		public override bool ReportOutputReady(BackgroundWorker o)
		{
			int num;
			int num2;
			string text;
			uint num3;
			int i;
			string text2;
			bool flag;
			int num5;
			string text3;
			CellType type;
			if (!SelectSheet())
			{
				return false;
			}

			ProgressTotal = 100;
			o.ReportProgress(0, new ProgressReport(ProgressKind.SetMaximum, ProgressTotal, "", ""));
			if (!OpenOutput(o))
			{
				o.ReportProgress(0, new ProgressReport(ProgressKind.CannotCreate, 0, OutputFile, ""));
				return false;
			}

			num = 0;
			num2 = -1;
			// "TAB" and "PIPE" are keywords for tab and '|'; any other value is used literally as
			// the separator.
			text = ((SharedState.Options.FieldDelimiter == "TAB") ? "\t" : ((!(SharedState.Options.FieldDelimiter == "PIPE")) ? SharedState.Options.FieldDelimiter : "|"));
			// The row limit is the sheet's row count capped by MaxRows.
			num3 = Math.Min((uint)sheet.RowCount(), InvalidIndex);
			RecordCount = 0;
			i = SharedState.Options.startRow;
			while (i < num3 && !IsCancelled)
			{
				// Progress is measured against the full row count, not the capped limit, so with
				// 1000 rows capped at 500 it stops near 49%.
				num = (int)(100.0 * (double)i / (double)sheet.RowCount());
				// Reports only when the whole percentage changes, at most about 100 updates.
				if (num2 != num)
				{
					o.ReportProgress(num, new ProgressReport(ProgressKind.Step, num, "", ""));
					num2 = num;
				}

				text2 = "";
				flag = false;
				num5 = 0;
				while (true)
				{
					if (num5 < sheet.ColumnCount())
					{
						// A separator goes before every column after the first; flag covers a row
						// whose earlier cells read as empty text.
						if (text2 != "" || flag)
						{
							text2 += text;
						}

						text3 = "";
						type = sheet.GetCellType(i, num5);
						try
						{
							switch (type)
							{
								case CellType.type_number:
									if (sheet.IsDateCell(i, num5))
									{
										int convert = 0;
										int convert2 = 0;
										int convert3 = 0;
										int convert4 = 0;
										int convert5 = 0;
										int convert6 = 0;
										int convert7 = 0;
										workbook.DecodeDateTime(sheet.GetNumber(i, num5), ref convert, ref convert2, ref convert3, ref convert4, ref convert5, ref convert6, ref convert7);
										text3 = FormatDateTime(convert, convert2, convert3, convert4, convert5, convert6);
									}
									else
									{
										double cellValue = sheet.GetNumber(i, num5);
										text3 = cellValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
									}

									break;
								case CellType.type_string:
									{
										string cellString = sheet.GetString(i, num5);
										text3 = cellString;
										break;
									}
								case CellType.type_boolean:
									{
										bool cellValue2 = sheet.GetBoolean(i, num5);
										text3 = SharedState.Options.FormatLogical(cellValue2);
										break;
									}
							}

							flag = true;
						}
						catch (WorkbookException)
						{
							flag = true;
						}
					}
					else
					{
						// "CR" and "LF" select a single character; any other value gives CRLF.
						if (SharedState.Options.RecordDelimiter == "CR")
						{
							text2 += "\r";
						}
						else if (SharedState.Options.RecordDelimiter == "LF")
						{
							text2 += "\n";
						}
						else
						{
							text2 += "\r\n";
						}

						writer.Write(text2);
						RecordCount++;
						i++;
						break;
					}

					// Cell types not handled above still produce an empty field.
					text2 += FormatField(text3, type);
					num5++;
				}
			}

			if (!CloseOutput(o))
			{
				o.ReportProgress(0, new ProgressReport(ProgressKind.CannotSave, 0, OutputFile, ""));
				return false;
			}
			if (!IsCancelled)
			{
				o.ReportProgress(0, new ProgressReport(ProgressKind.Done, 0, OutputFile, ""));
			}

			return true;
		}

		private bool SelectSheet()
		{
			sheet = null;
			for (int i = 0; i < workbook.SheetCount(); i++)
			{
				Sheet candidate = workbook.GetSheet(i);
				// Exact, case-sensitive name match; the first sheet with that name wins.
				if (candidate.GetName() == CurrentTable)
				{
					sheet = workbook.GetSheet(i);
					break;
				}
			}

			return sheet != null;
		}

		/// <summary>
		/// Order matters: backslashes are replaced before quotes, so backslashes introduced by the
		/// quote replacement are not replaced again.
		/// </summary>
		private string FormatField(string o, CellType cellType)
		{
			o = SharedState.Options.ConvertText(o);
			o = SharedState.Options.CleanText(o);
			if (SharedState.Options.BackslashEscape.Length > 0)
			{
				o = o.Replace("\\", SharedState.Options.BackslashEscape);
			}

			if (SharedState.Options.QuoteEscape.Length > 0)
			{
				o = o.Replace("\"", SharedState.Options.QuoteEscape);
			}

			// Wrapping comes last so the enclosing quotes are never escaped.
			if (SharedState.Options.AllInQuotes || (SharedState.Options.TextInQuotes && cellType == CellType.type_string))
			{
				o = "\"" + o + "\"";
			}

			return o;
		}

	}

}
