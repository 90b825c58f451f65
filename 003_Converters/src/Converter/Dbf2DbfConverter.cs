using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using b;
using j;
using p;
using q;
using r;
using v;

namespace Converter {
    class Dbf2DbfConverter:ConverterBase {

        DbfTable inputTable;
        DbfTable outputTable;

		public override string GetVersion() {
			return "3.46";
		}
		public override string GetName() {
			return "dbf2dbf";
		}
		public override string GetTitle() {
			return "DBF to DBF Converter";
		}
		public override List<string> GetExtraFiles(string sInputPath, bool bIncludeType) {
			List<string> al=new List<string>();
			return al;
		}
		public override bool OpenSource(BackgroundWorker oWorker) {
			bool rv=false;
			try {
				inputTable=new DbfTable();
				if(inputTable.init()) {
					if(rv=inputTable.open(inputPath)) {
						inputTable.setTranslation("asis");
					}
				}
			}
			catch(Exception) {

			}
			if(!rv) {
				inputTable=null;
			}
			return rv;
		}
		public override bool CloseSource() {
			if(inputTable!=null) {
				inputTable.close();
			}
			inputTable=null;
			return true;
		}
		bool createOutput(BackgroundWorker oWorker) {
			bool rv=false;
			bool bWrRv=false;

			try {

				// Create output DBF
				if(!File.Exists(outputPath)) {
					try {
						if(!createOutputTable()) {
							return false;
						}
						rv=true;
					}
					catch(Exception e) {
						MessageBox.Show(e.ToString());
					}
				}

				outputTable=new DbfTable();
				if(outputTable.init()) {
					outputTable.setDefaults(TableDefaults.tableType,TableDefaults.memoBlockSize);
					bWrRv=outputTable.open(outputPath);
				}
				if(!bWrRv) {
					outputTable=null;
					return bWrRv;
				}
				outputTable.setTranslation("asis");
			
				// Header bytes are copied only when this run created the file; byte 0 is kept only
				// when the output type is Auto.
				if(rv) {
					if(AppState.the.outputType==0) {
						outputTable.setHeaderByte(0,inputTable.getHeaderByte(0));
					}
					outputTable.setHeaderByte(28,inputTable.getHeaderByte(28));
					outputTable.setHeaderByte(29,inputTable.getHeaderByte(29));
				}
			}
			catch(Exception e) {
				return false;
			}
			return bWrRv;
		}
		bool createOutputTable() {
			bool rv=false;
			DbfTable dbfout=new DbfTable();
			int nTypeOut=AppState.the.outputType;
			if(nTypeOut>0) {
				nTypeOut--;
				// After the decrement, SMT (list position 5) maps to table type 7, so SMT output
				// is written as Level 7.
				if(nTypeOut==5/*SMT*/) {
					nTypeOut=7;/*db7*/
				}
			}
			else {
				// Auto (0) keeps the input's own table type.
				nTypeOut=inputTable.getTableType();
			}
			string sDriverNameOut=inputTable.getDriverName();
			if(AppState.the.driverName!=null&&AppState.the.driverName.Length>0) {
				sDriverNameOut=AppState.the.driverName;
			}
			dbfout.defineTable(nTypeOut,AppState.the.blockSize,sDriverNameOut);

			for(int i=0;i<inputTable.fieldCount();i++) {
				string sFieldName=inputTable.fieldName(i);
				int ix;
				// With a field mapping in place, fields absent from fieldIndexes are dropped and
				// the rest take the mapped name.
				if(fieldIndexes.Count>0) {
					ix=fieldIndexes.IndexOf(i);
					//Deleted?
					if(ix==-1) {
						continue;
					}
					sFieldName=fieldNames[ix];
				}
				char cType=inputTable.fieldType(i);
				int nLength=inputTable.fieldLength(i);
				int nDec=inputTable.fieldDecimals(i);

				if(AppState.the.allCharacter&&
					cType!='M'&&cType!='G')
				{
					cType='C';
				}
				// Runs after the allCharacter step, so memo and general fields are handled only
				// here; a non-positive maxCharLen falls back to 255.
				if(AppState.the.memoCharacter) {
					if(cType=='M'||cType=='G') {
						cType='C';
						nLength=AppState.the.maxCharLen>0?AppState.the.maxCharLen:255;
					}
				}

				string[] s=null;
				// Overrides look like "NAME=T(len.dec)", matched case-insensitively; only the
				// first match applies, and an entry without "=" is ignored.
				for(int j=0;j<AppState.the.fieldTypes.Count();j++) {
					string[] sp=AppState.the.fieldTypes[j].Split('=');
					if(sp.Length>1&&sFieldName.ToUpper()==sp[0].ToUpper()) {
						s=sp;
						break;
					}
				}
				if(s!=null) {
					string[] so=s[1].Split('(');
					// The type is the first character after "=", so "N(10.2)" gives 'N'; an empty
					// type text makes this throw.
					cType=so[0][0];
					if(so.Length>1) {
						string[] ss=so[1].Split('.');
						int nLen=0;
						int nDe=0;
						if(ss.Length>0) {
							int.TryParse(ss[0].Replace(")",""),out nLen);
						}
						if(ss.Length>1) {
							int.TryParse(ss[1].Replace(")",""),out nDe);
						}
						// Length and decimals change only when the length parses above zero, so
						// "N(x.2)" keeps the old size.
						if(nLen>0) {
							nLength=nLen;
							nDec=nDe;
						}
					}
				}
				// Character fields never carry decimals, even if an override gives them.
				if(nDec>0&&cType!='C') {
					dbfout.addDecimalField(sFieldName,cType,nLength,nDec);
				}
				else {
					dbfout.addField(sFieldName,cType,nLength);
				}
			}
			rv=dbfout.create(outputPath);
			dbfout=null;
			return rv;
		}
		bool closeOutput(BackgroundWorker oWorker) {
			try {
				outputTable.close();
				outputTable=null;
			}
			catch(Exception e) {
				
			}
			return true;
		}
		public override bool ConvertRecords(BackgroundWorker oWorker) {
			FileInfo fi=new FileInfo(inputPath);
			// Total is unused; progress is measured in records against a fixed scale of 100.
			long Total=fi.Length;
			sTotal=100;
			oWorker.ReportProgress(0,new ProgressReport(ProgressKind.Started,sTotal,"",""));

			Encoding encIn=AppState.the.getEncoding(AppState.the.codePageIn);
			inputTable.setEncoding(encIn);

			fieldIndexes.Clear();
			fieldNames.Clear();
			for(int i=0;i<inputTable.fieldCount();i++) {
				addFieldMapping(i,inputTable.fieldName(i));
			}

			// Create result DBF
			if(!createOutput(oWorker)) {
				oWorker.ReportProgress(0,new ProgressReport(ProgressKind.CreateFailed,0,outputPath,""));
				return false;
			}

			int nPercentOld=0;
			int nPercentNew=-1;			
			Encoding enc=AppState.the.getEncoding(AppState.the.codePageOut);
			outputTable.setEncoding(enc);
			int l=0;
			try {
				for(l=0;l<inputTable.recordCount();l++) {
					// The check is l>maxRecords, so at most maxRecords+1 records are read.
					if(l>maxRecords||abort) {
						break;
					}

					// Percent
					nPercentOld=(int)(((double)100)*l/inputTable.recordCount());
					if(nPercentNew!=nPercentOld) {
						oWorker.ReportProgress(nPercentOld,new ProgressReport(ProgressKind.Percent,nPercentOld,"",""));
						nPercentNew=nPercentOld;
					}

					inputTable.goTo(l);
					// Skipped deleted records still count toward progress but not convertedCount.
					if(!AppState.the.skipDeleted||!inputTable.isDeleted()) {
						for(int i=0;i<inputTable.fieldCount();i++) {
							string sName=inputTable.fieldName(i);
							if(fieldIndexes.Count>0) {
								int ix=fieldIndexes.IndexOf(i);
								//Deleted?
								if(ix==-1) {
									continue;
								}
								sName=fieldNames[ix];
							}
							char cType=inputTable.fieldType(i);
							if(inputTable.isMemo(i)) {
								//Memo
								int nIx=outputTable.fieldIndex(sName);
								if(nIx>=0) {
									int nLen=0;
									byte[] bb=inputTable.getMemo(i,out nLen);
									// Empty memos are not written, so the output memo stays unset.
									if(nLen>0) {
										outputTable.putMemo(nIx,bb,nLen);
									}
								}
							}
							else {
								string sCharValue=inputTable.getString(i);
								if(sCharValue==null) {
									sCharValue="";
								}
								double nNumValue=0;
								if(inputTable.isNumeric(i)) {
									nNumValue=inputTable.getNumber(i);
								}
								else {
									// Non-numeric fields also get a parsed number so putValue can
									// fill numeric output columns.
									parseNumber(sCharValue,out nNumValue);
								}
								int nIx=outputTable.fieldIndex(sName);
								if(nIx>=0) {
									outputTable.putValue(nIx,sCharValue,nNumValue);
								}
							}
						}
						convertedCount++;

						// Header overrides go in only when the last input record is written; a
						// skipped last record or an early stop leaves them out.
						if(l==inputTable.recordCount()-1) {
							applyHeaderBytes();
						}

						outputTable.writeRecord(false);
					}
				}
			}
			catch(Exception e) {
				// After a failure the output is still closed, but Finished is not reported.
				abort=true;
				oWorker.ReportProgress(0,new ProgressReport(ProgressKind.RecordFailed,0,l.ToString(),""));
			}

			closeOutput(oWorker);



			if(!abort) {
				oWorker.ReportProgress(0,new ProgressReport(ProgressKind.Finished,0,outputPath,""));
			}
			return true;
		}
		void applyHeaderBytes() {
			for(int i=0;i<AppState.the.headerBytes.Count();i++) {
				string[] s=AppState.the.headerBytes[i].Split('=');
				if(s.Length>1) {
					int n1=0;
					int n2=0;
					// Both sides are hex, so "1D=03" sets byte 0x1D to 3; the value is cut to its
					// low byte.
					if(int.TryParse(s[0],System.Globalization.NumberStyles.HexNumber,null,out n1)&&
						int.TryParse(s[1],System.Globalization.NumberStyles.HexNumber,null,out n2)) {
						outputTable.setHeaderByte(n1,(byte)n2);
					}
				}
			}
		}
    }
}
