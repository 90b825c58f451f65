/*
 * Converts one worksheet of an .xls or .xlsx workbook into delimited text that is appended to
 * OutputFile. The caller loads the workbook with OpenSource. ConvertTable then finds the sheet
 * named CurrentTable, opens a writer, walks rows from the configured start row, formats each cell
 * by its type, writes one record per row and closes the writer. CloseSource afterwards drops the
 * workbook and sheet. ListSourceItems gets sheet names either from the opened workbook or by
 * loading the file separately. Delimiters, quoting, escaping and text cleanup all come from
 * SharedState.Options.
 */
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
	/// Converts one named sheet to delimited text; OpenSource loads the workbook, ConvertTable
	/// writes rows, CloseSource drops the references.
	/// </summary>
	class XlsToCsvConverter : ConverterBase
	{
		/// <summary>
		/// Set by OpenSource and read by SelectSheet, by ConvertTable and by ListSourceItems when
		/// useOpened is true; it is null after a failed open or after CloseSource.
		/// </summary>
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

		public override List<string> ListSourceItems(string file, bool useOpened)
		{
			List<string> list = new List<string>();
			Workbook reader;
			string extension;
			// Lists names from the already loaded workbook; if reading it raises
			// WorkbookException, the partial list is cleared and the file is loaded afresh below.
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
				// Only the extension ".xls", matched case-insensitively, selects the legacy
				// reader; every other extension is read as .xlsx.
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
					// A 32-bit process loads the workbook through a new temporary file, while a
					// 64-bit process loads it directly.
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

			// Load and read failures are swallowed, so the caller gets whatever names were
			// gathered before the failure, possibly none.
			return list;
		}

		public override bool OpenSource(BackgroundWorker worker)
		{
			string extension;
			try
			{
				extension = Path.GetExtension(SourceFile).ToLower();
				if (extension == ".xls")
				{
					workbook = new XlsWorkbook();
				}
				else
				{
					workbook = new XlsxWorkbook();
				}

				// The date-time and raw-number conversion flags come from ConverterDefaults and
				// are set before the workbook is loaded.
				workbook.SetConversion(ConverterDefaults.convert_date_time, ConverterDefaults.convert_raw_numbers);
				try
				{
					worker.ReportProgress(0, new ProgressReport(ProgressKind.Loading, 0, SourceFile, ""));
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

		private bool OpenOutput(BackgroundWorker worker)
		{
			Encoding encoding;
			try
			{
				encoding = SharedState.Options.GetEncoding(SharedState.Options.OutputEncoding);
				// Code page 65001 is UTF-8; it is replaced by a UTF-8 encoding that emits no byte
				// order mark.
				if (encoding.CodePage == 65001)
				{
					encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
				}

				// Opened in append mode, so existing content in OutputFile is kept and new records
				// follow it; AutoFlush pushes each Write through at once.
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
		private bool CloseOutput(BackgroundWorker worker)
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

		public override string ResolveOutputPath(string path)
		{
			return path;
		}

		public override bool ConvertTable(BackgroundWorker worker)
		{
			int percent;
			int lastPercent;
			string separator;
			uint rowLimit;
			int i;
			string line;
			bool cellRead;
			int column;
			string cellText;
			CellType type;
			// The steps run in order: find the sheet, set the progress maximum to 100, then open
			// the output. A failure at any step returns false before any row is written.
			if (!SelectSheet())
			{
				return false;
			}

			ProgressTotal = 100;
			worker.ReportProgress(0, new ProgressReport(ProgressKind.SetMaximum, ProgressTotal, "", ""));
			if (!OpenOutput(worker))
			{
				worker.ReportProgress(0, new ProgressReport(ProgressKind.CannotCreate, 0, OutputFile, ""));
				return false;
			}

			percent = 0;
			lastPercent = -1;
			// TAB becomes a tab character and PIPE a vertical bar; any other value, such as a
			// semicolon, is used literally as the separator.
			separator = ((SharedState.Options.FieldDelimiter == "TAB") ? "\t" : ((!(SharedState.Options.FieldDelimiter == "PIPE")) ? SharedState.Options.FieldDelimiter : "|"));
			// The row limit is the sheet's row count capped by InvalidIndex.
			rowLimit = Math.Min((uint)sheet.RowCount(), InvalidIndex);
			RecordCount = 0;
			// Rows before startRow are skipped; an empty sheet, or a startRow at or past the
			// limit, writes no records.
			i = SharedState.Options.startRow;
			while (i < rowLimit && !IsCancelled)
			{
				// For example, row 50 of 200 gives 25. Progress is reported only when this
				// whole-number percentage changes.
				percent = (int)(100.0 * i / sheet.RowCount());
				if (lastPercent != percent)
				{
					worker.ReportProgress(percent, new ProgressReport(ProgressKind.Step, percent, "", ""));
					lastPercent = percent;
				}

				line = "";
				cellRead = false;
				column = 0;
				// Each pass either appends one cell or, once column reaches ColumnCount, ends the
				// record, writes it and moves to the next row.
				while (true)
				{
					if (column < sheet.ColumnCount())
					{
						// A separator goes before every column after the first; cellRead covers a row
						// whose earlier cells read as empty text.
						if (line != "" || cellRead)
						{
							line += separator;
						}

						cellText = "";
						// Cell types other than number, string and boolean leave cellText empty,
						// so blank cells still give an empty field between separators.
						type = sheet.GetCellType(i, column);
						try
						{
							switch (type)
							{
								case CellType.type_number:
									if (sheet.IsDateCell(i, column))
									{
										int year = 0;
										int month = 0;
										int day = 0;
										int hour = 0;
										int minute = 0;
										int second = 0;
										int millisecond = 0;
										// The number is split into date and time parts;
										// milliseconds are decoded but not passed to
										// FormatDateTime.
										workbook.DecodeDateTime(sheet.GetNumber(i, column), ref year, ref month, ref day, ref hour, ref minute, ref second, ref millisecond);
										cellText = FormatDateTime(year, month, day, hour, minute, second);
									}
									else
									{
										double cellValue = sheet.GetNumber(i, column);
										// Invariant culture keeps a dot as the decimal mark, so
										// 1.5 is written as "1.5" under any locale.
										cellText = cellValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
									}

									break;
								case CellType.type_string:
									{
										cellText = sheet.GetString(i, column);
										break;
									}
								case CellType.type_boolean:
									{
										bool cellBoolean = sheet.GetBoolean(i, column);
										cellText = SharedState.Options.FormatLogical(cellBoolean);
										break;
									}
							}

							cellRead = true;
						}
						catch (WorkbookException)
						{
							// A cell that fails to read is still counted as read and is written as
							// an empty field.
							cellRead = true;
						}
					}
					else
					{
						// CR and LF each select a single character; any other setting ends records
						// with CR LF.
						if (SharedState.Options.RecordDelimiter == "CR")
						{
							line += "\r";
						}
						else if (SharedState.Options.RecordDelimiter == "LF")
						{
							line += "\n";
						}
						else
						{
							line += "\r\n";
						}

						writer.Write(line);
						RecordCount++;
						i++;
						break;
					}

					// This is reached only for cells and never for the record end, so FormatField
					// runs once per column.
					line += FormatField(cellText, type);
					column++;
				}
			}

			// The writer is closed even after cancellation, which keeps the rows already written.
			// Done is reported only when the run was not cancelled, yet the method returns true
			// either way.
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

		private bool SelectSheet()
		{
			// Picks the first sheet whose name equals CurrentTable exactly, with a case-sensitive
			// comparison; if none matches, sheet stays null and the method returns false.
			sheet = null;
			for (int i = 0; i < workbook.SheetCount(); i++)
			{
				Sheet candidate = workbook.GetSheet(i);
				if (candidate.GetName() == CurrentTable)
				{
					sheet = workbook.GetSheet(i);
					break;
				}
			}

			return sheet != null;
		}

		private string FormatField(string value, CellType cellType)
		{
			// Backslashes are escaped before quotes, so any backslash that QuoteEscape introduces
			// is not escaped a second time.
			value = SharedState.Options.ConvertText(value);
			value = SharedState.Options.CleanText(value);
			if (SharedState.Options.BackslashEscape.Length > 0)
			{
				value = value.Replace("\\", SharedState.Options.BackslashEscape);
			}

			if (SharedState.Options.QuoteEscape.Length > 0)
			{
				value = value.Replace("\"", SharedState.Options.QuoteEscape);
			}

			// For example, with QuoteEscape set to two quote marks and AllInQuotes on, a"b becomes
			// "a""b". With only TextInQuotes on, numbers, dates and booleans stay unquoted.
			if (SharedState.Options.AllInQuotes || (SharedState.Options.TextInQuotes && cellType == CellType.type_string))
			{
				value = "\"" + value + "\"";
			}

			return value;
		}

	}

}
