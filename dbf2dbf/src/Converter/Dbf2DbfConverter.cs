/*
 * Copies one DBF table into a new or existing DBF file, record by record, under the options held
 * in SharedState.Options. OpenSource must succeed before RunDefaultConversion runs.
 * RunDefaultConversion rebuilds the field mapping from the input and calls createOutput, which
 * builds the output structure through createOutputTable when the file is missing. It then copies
 * each record's memo or text and number values by output field name and closes the output.
 * CloseSource releases the input afterwards. The two DbfTable fields are the shared state:
 * OpenSource sets inputTable, and outputTable lives from createOutput to closeOutput.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DbfApi;
using NumberUtils;
using Progress;
using Conversion;
using Shared;

namespace Converter {
    class Dbf2DbfConverter:ConverterBase {

        DbfTable inputTable;
        DbfTable outputTable;

		public override string GetVersion() {
			return "3.46";
		}
		public override string GetProductCode() {
			return "dbf2dbf";
		}
		public override string GetConverterName() {
			return "DBF to DBF Converter";
		}
		public override List<string> ListSourceItems(string sInputPath, bool bIncludeType) {
			return new List<string>();
		}
		/// <summary>
		/// Returns false and leaves inputTable null when the handle is missing, the file will not
		/// open or anything throws, so CloseSource finds no half-open table.
		/// </summary>
		public override bool OpenSource(BackgroundWorker oWorker) {
			bool opened=false;
			try {
				inputTable=new DbfTable();
				if(inputTable.HasHandle()) {
					if(opened=inputTable.OpenFile(SourceFile)) {
						// Dates are read as stored, matching the output table, which createOutput
						// sets the same way.
						inputTable.ChangeDateFormat("asis");
					}
				}
			}
			catch(Exception) {

			}
			if(!opened) {
				inputTable=null;
			}
			return opened;
		}
		public override bool CloseSource() {
			if(inputTable!=null) {
				inputTable.CloseFile();
			}
			inputTable=null;
			return true;
		}
		/// <summary>
		/// Creates the output file only when it does not already exist; an existing file is opened
		/// as is and records are appended to it. Returns false when creation reports failure or the
		/// open fails, with outputTable left null in the latter case.
		/// </summary>
		bool createOutput(BackgroundWorker oWorker) {
			bool created=false;
			bool opened=false;

			try {

				// Create output DBF
				if(!File.Exists(OutputFile)) {
					try {
						if(!createOutputTable()) {
							return false;
						}
						created=true;
					}
					catch(Exception e) {
						MessageBox.Show(e.ToString());
					}
				}

				outputTable=new DbfTable();
				if(outputTable.HasHandle()) {
					outputTable.Initialize(NumericHelpers.ContactCode,NumericHelpers.SupportEmail);
					opened=outputTable.OpenFile(OutputFile);
				}
				if(!opened) {
					outputTable=null;
					return opened;
				}
				outputTable.ChangeDateFormat("asis");
			
				// Header bytes are copied only into a freshly created file. Byte 0 is copied only
				// when outputType is 0, since otherwise createOutputTable took the file type from
				// the option.
				if(created) {
					if(SharedState.Options.outputType==0) {
						outputTable.SetByteAt(0,inputTable.GetByteAt(0));
					}
					outputTable.SetByteAt(28,inputTable.GetByteAt(28));
					outputTable.SetByteAt(29,inputTable.GetByteAt(29));
				}
			}
			catch(Exception e) {
				return false;
			}
			return opened;
		}
		/// <summary>
		/// Builds the output structure from the input fields. An outputType of 0 keeps the input
		/// file type. Any other value is shifted down by one, and a resulting 5 becomes 7:
		/// outputType 6 gives 7 and outputType 2 gives 1. A non-empty driverName option replaces
		/// the input's driver name.
		/// </summary>
		bool createOutputTable() {
			bool created=false;
			DbfTable dbfout=new DbfTable();
			int nTypeOut=SharedState.Options.outputType;
			if(nTypeOut>0) {
				nTypeOut--;
				if(nTypeOut==5/*SMT*/) {
					nTypeOut=7;/*db7*/
				}
			}
			else {
				nTypeOut=inputTable.GetFileType();
			}
			string sDriverNameOut=inputTable.GetDriverName();
			if(SharedState.Options.driverName!=null&&SharedState.Options.driverName.Length>0) {
				sDriverNameOut=SharedState.Options.driverName;
			}
			dbfout.BeginNewTableWith(nTypeOut,SharedState.Options.blockSize,sDriverNameOut);

			for(int i=0;i<inputTable.GetFieldCount();i++) {
				string sFieldName=inputTable.GetFieldName(i);
				int mappedIndex;
				// With a field mapping in place, fields absent from FieldIndexes are dropped and
				// the rest take the mapped name.
				if(FieldIndexes.Count>0) {
					mappedIndex=FieldIndexes.IndexOf(i);
					//Deleted?
					if(mappedIndex==-1) {
						continue;
					}
					sFieldName=FieldNames[mappedIndex];
				}
				char cType=inputTable.GetFieldType(i);
				int nLength=inputTable.GetFieldLength(i);
				int nDec=inputTable.GetFieldDecimal(i);

				// Type changes apply in order. allCharacter turns every field except M and G into
				// C. memoCharacter turns M and G into C with length maxCharLen, or 255 when that
				// is not positive. A matching fieldTypes entry then overrides both.
				if(SharedState.Options.allCharacter&&
					cType!='M'&&cType!='G')
				{
					cType='C';
				}
				if(SharedState.Options.memoCharacter) {
					if(cType=='M'||cType=='G') {
						cType='C';
						nLength=SharedState.Options.maxCharLen>0?SharedState.Options.maxCharLen:255;
					}
				}

				// fieldTypes entries look like NAME=T(len.dec) and are matched case-insensitively
				// against the output name. For "PRICE=N(10.2)" the type becomes N, the length 10
				// and the decimals 2. "PRICE=N" changes only the type, and a length that parses to
				// 0 keeps the old length and decimals.
				string[] match=null;
				for(int j=0;j<SharedState.Options.fieldTypes.Count();j++) {
					string[] parts=SharedState.Options.fieldTypes[j].Split('=');
					if(parts.Length>1&&sFieldName.ToUpper()==parts[0].ToUpper()) {
						match=parts;
						break;
					}
				}
				if(match!=null) {
					string[] typeParts=match[1].Split('(');
					cType=typeParts[0][0];
					if(typeParts.Length>1) {
						string[] sizeParts=typeParts[1].Split('.');
						int nLen=0;
						int nDe=0;
						if(sizeParts.Length>0) {
							int.TryParse(sizeParts[0].Replace(")",""),out nLen);
						}
						if(sizeParts.Length>1) {
							int.TryParse(sizeParts[1].Replace(")",""),out nDe);
						}
						if(nLen>0) {
							nLength=nLen;
							nDec=nDe;
						}
					}
				}
				// Decimals are passed only for non-character fields with a positive count.
				if(nDec>0&&cType!='C') {
					dbfout.AddFieldDef(sFieldName,cType,nLength,nDec);
				}
				else {
					dbfout.AddFieldDef(sFieldName,cType,nLength);
				}
			}
			created=dbfout.CreateNewTable(OutputFile);
			dbfout=null;
			return created;
		}
		bool closeOutput(BackgroundWorker oWorker) {
			try {
				outputTable.CloseFile();
				outputTable=null;
			}
			catch(Exception e) {
				return false;
			}
			return true;
		}
		public override bool RunDefaultConversion(BackgroundWorker oWorker) {
			FileInfo fi=new FileInfo(SourceFile);
			long Total=fi.Length;
			// Progress runs on a fixed 0 to 100 scale rather than by bytes or records.
			ProgressTotal=100;
			oWorker.ReportProgress(0,new ProgressReport(ProgressKind.SetMaximum,ProgressTotal,"",""));

			Encoding encIn=SharedState.Options.GetEncoding(SharedState.Options.InputEncoding);
			inputTable.UseEncoding(encIn);

			// The mapping is rebuilt from the input's own field list before createOutput uses it
			// to choose and name the output fields.
			FieldIndexes.Clear();
			FieldNames.Clear();
			for(int i=0;i<inputTable.GetFieldCount();i++) {
				AddFieldMapping(i,inputTable.GetFieldName(i));
			}

			// Create result DBF
			if(!createOutput(oWorker)) {
				oWorker.ReportProgress(0,new ProgressReport(ProgressKind.CannotCreate,0,OutputFile,""));
				return false;
			}

			int nPercent=0;
			int nPercentPrev=-1;			
			Encoding enc=SharedState.Options.GetEncoding(SharedState.Options.OutputEncoding);
			outputTable.UseEncoding(enc);
			int nRecord=0;
			try {
				for(nRecord=0;nRecord<inputTable.RecordCount();nRecord++) {
					// The check is nRecord>InvalidIndex, so at most InvalidIndex+1 records are read.
					if(nRecord>InvalidIndex||IsCancelled) {
						break;
					}

					// Percent
					nPercent=(int)(100.0*nRecord/inputTable.RecordCount());
					if(nPercentPrev!=nPercent) {
						oWorker.ReportProgress(nPercent,new ProgressReport(ProgressKind.Step,nPercent,"",""));
						nPercentPrev=nPercent;
					}

					inputTable.LoadRecord(nRecord);
					// Skipped deleted records still count toward progress but not RecordCount.
					if(!SharedState.Options.skipDeleted||!inputTable.IsCurrentRecordDeleted()) {
						for(int i=0;i<inputTable.GetFieldCount();i++) {
							string sName=inputTable.GetFieldName(i);
							if(FieldIndexes.Count>0) {
								int mappedIndex=FieldIndexes.IndexOf(i);
								//Deleted?
								if(mappedIndex==-1) {
									continue;
								}
								sName=FieldNames[mappedIndex];
							}
							char cType=inputTable.GetFieldType(i);
							// Values are written by output field name, so an input field with no
							// same-named output column is skipped. Memos are copied as raw bytes
							// and only when they are non-empty.
							if(inputTable.IsMemo(i)) {
								//Memo
								int nIx=outputTable.FindFieldIndex(sName);
								if(nIx>=0) {
									int nLen=0;
									byte[] bb=inputTable.GetMemo(i,out nLen);
									if(nLen>0) {
										outputTable.SetMemo(nIx,bb,nLen);
									}
								}
							}
							else {
								string sCharValue=inputTable.GetText(i);
								if(sCharValue==null) {
									sCharValue="";
								}
								double nNumValue=0;
								if(inputTable.IsNumeric(i)) {
									nNumValue=inputTable.GetNumber(i);
								}
								else {
									// Non-numeric fields also get a parsed number so SetTextAndNumber can
									// fill numeric output columns.
									TryParseNumber(sCharValue,out nNumValue);
								}
								int nIx=outputTable.FindFieldIndex(sName);
								if(nIx>=0) {
									outputTable.SetTextAndNumber(nIx,sCharValue,nNumValue);
								}
							}
						}
						RecordCount++;

						// Header overrides are written while the last input record is handled,
						// just before that record is added.
						if(nRecord==inputTable.RecordCount()-1) {
							applyHeaderBytes();
						}

						outputTable.AddRecord(false);
					}
				}
			}
			catch(Exception e) {
				// Any exception stops the copy, marks the run cancelled and reports the failing
				// record number. The output is still closed, and Done is not reported.
				IsCancelled=true;
				oWorker.ReportProgress(0,new ProgressReport(ProgressKind.RecordError,0,nRecord.ToString(),""));
			}

			if(!closeOutput(oWorker)) {
				oWorker.ReportProgress(0,new ProgressReport(ProgressKind.CannotSave,0,OutputFile,""));
				return false;
			}



			if(!IsCancelled) {
				oWorker.ReportProgress(0,new ProgressReport(ProgressKind.Done,0,OutputFile,""));
			}
			return true;
		}
		/// <summary>
		/// Each headerBytes entry is OFFSET=VALUE in hexadecimal, so "1E=03" writes 3 at offset 30.
		/// Entries without '=' or with unparsable parts are ignored, and values keep only their low
		/// 8 bits.
		/// </summary>
		void applyHeaderBytes() {
			for(int i=0;i<SharedState.Options.headerBytes.Count();i++) {
				string[] parts=SharedState.Options.headerBytes[i].Split('=');
				if(parts.Length>1) {
					int offset=0;
					int value=0;
					if(int.TryParse(parts[0],System.Globalization.NumberStyles.HexNumber,null,out offset)&&
						int.TryParse(parts[1],System.Globalization.NumberStyles.HexNumber,null,out value)) {
						outputTable.SetByteAt(offset,(byte)value);
					}
				}
			}
		}
    }
}
