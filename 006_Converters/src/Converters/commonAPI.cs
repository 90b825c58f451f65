using System;
using System.Linq;
using System.Collections.Generic;

using System.Windows.Forms;
using System.ComponentModel;
using Enums;
using Messaging;
using FileOptions;

namespace Converters {
	public class commonAPI {
		public delegate void ConversionDidFail (int code);
		public delegate void ConversionProgress (int percent);
		public delegate void ConversionComplete (string[] outputFiles);

		public ConversionDidFail conversionDidFail;
		public ConversionProgress conversionProgress;
		public ConversionComplete conversionComplete;

		private BackgroundWorker bw;
		private TextBox logWindow;
		private List<string> outputFiles;

		public commonAPI () {
			bw = null;
			logWindow = new TextBox ();
			conversionDidFail = null;
			conversionProgress = null;
			conversionComplete = null;

			outputFiles = new List<string> ();
		}

		/// <summary>
		/// Returns 1 once a background run starts, and 0 if one is already running or the settings
		/// are incomplete. A second call before the first run completes is ignored, because bw is
		/// never cleared.
		/// </summary>
		public int StartConversion (string[] parameters) {
			if (bw != null)
				return 0;

			v.Engine.AppSettings.parseParameters (parameters);

			// Code 10 is reported when a merge or gathering mode is still set to ask, or when
			// there are no files or no output folder. No worker is created in that case.
			if ((v.Engine.AppSettings.gatheringMode == ExistingFileAction.askType) || (v.Engine.AppSettings.mergingMode == ExistingFileAction.askType) || (v.Engine.AppSettings.filesList.Count == 0) || (v.Engine.AppSettings.outputFolder == null) || (v.Engine.AppSettings.outputFolder.Length == 0)) {
				if (conversionDidFail != null)
					conversionDidFail (10);

				return 0;
			}

			// fix for screen encoding
			if (v.Engine.AppSettings.outputScreenEncoding != null &&
				v.Engine.AppSettings.outputScreenEncoding.Length > 10 &&
				v.Engine.AppSettings.outputScreenEncoding.Substring (7, 1) == "=" &&
				v.Engine.AppSettings.getEncodingwholeOption (v.Engine.AppSettings.outputScreenEncoding) != null)
				v.Engine.ConversionEngine.thisTaskEncodingOption = 0xFFFFFFFF;

			// Tasks are keyed by file name, so a duplicate entry in filesList makes Add throw an
			// ArgumentException here, before the worker starts.
			v.Engine.ConversionEngine.allTasks.Clear ();

			foreach (string key in v.Engine.AppSettings.filesList)
				v.Engine.ConversionEngine.allTasks.Add (key, null);

			bw = new BackgroundWorker ();
			bw.WorkerReportsProgress = true;

			// This runs on a pool thread, so it must not touch logWindow or any other control. Log
			// output goes through ProgressChanged instead.
			bw.DoWork += (object o, DoWorkEventArgs args) => {
				var worker = o as BackgroundWorker;

				v.Engine.ConversionEngine.startSequente ();
				v.Engine.ConversionEngine.displayMsg (System.DateTime.Now.ToString ("\nyyyy.MM.dd hh:mm:ss"));

				try {
					foreach (var kv in v.Engine.ConversionEngine.allTasks) {
						// Cancellation is cooperative and is checked only between files. A file
						// already in progress runs to the end of its own steps.
						if (v.Engine.ConversionEngine.bwCancel == true)
							break;

						System.Threading.Thread.Sleep (100);

						v.Engine.ConversionEngine.taskFileName = kv.Key;
						v.Engine.ConversionEngine.nextTemplate = kv.Value;
						v.Engine.ConversionEngine.taskParams = null;

						if (v.Engine.ConversionEngine.nextFileExist(worker))
						{
							// commitTask runs even when gathering says stop, so the file in
							// progress is committed before the loop ends.
							bool gatheringContinue = v.Engine.ConversionEngine.continueNextGathering (worker);

							v.Engine.ConversionEngine.commitTask ();

							if (gatheringContinue == false)
								break;
						}
					}
				} catch (Exception) {
					if (conversionDidFail != null)
						conversionDidFail (20);
				}
			};

			// ProgressChanged is raised on the thread that called RunWorkerAsync, so UI callbacks
			// are safe here when StartConversion is called from the UI thread.
			bw.ProgressChanged += (object o, ProgressChangedEventArgs args) => {
				ProgressMessage p = (ProgressMessage)args.UserState;

				switch (p.messageType) {
					case (MessageKind.endCalculation):
					{
						v.Engine.ConversionEngine.displayFilesCountTotalAllTasks (logWindow, p.firstMsg, p.secondMsg);
						return;
					}

					case (MessageKind.endGathering):
					{
						v.Engine.ConversionEngine.displayRecordsCount (logWindow, p.firstMsg);
						return;
					}

					case (MessageKind.sourceFileError):
					{
						v.Engine.ConversionEngine.displayMsgError (logWindow, p.firstMsg);

						if (conversionDidFail != null)
							conversionDidFail (30);

						return;
					}

					case (MessageKind.outputFileError):
					{
						v.Engine.ConversionEngine.displayMsgError2 (logWindow, p.firstMsg);

						if (conversionDidFail != null)
							conversionDidFail (40);

						return;
					}

					case (MessageKind.memoryError):
					{
						v.Engine.ConversionEngine.displayMemoryErrorInfo (logWindow, p.firstMsg);

						if (conversionDidFail != null)
							conversionDidFail (50);

						return;
					}

					case (MessageKind.memoryInfo):
					{
						v.Engine.ConversionEngine.displayMemoryInfo (logWindow, p.firstMsg);

						// memoryInfo is also reported to conversionDidFail, with code 60.
						if (conversionDidFail != null)
							conversionDidFail (60);

						return;
					}

					case (MessageKind.beginWaiting):
					case (MessageKind.endWaiting):
					{
						if (conversionProgress != null)
							conversionProgress (0);

						return;
					}

					case (MessageKind.sendPercent):
					case (MessageKind.endGatheringPercent):
					{

						if (conversionProgress != null)
							conversionProgress (args.ProgressPercentage);

						return;
					}

					case (MessageKind.endTask):
					{
						v.Engine.ConversionEngine.displayFilesCountTotal (logWindow, p.firstMsg);
						return;
					}

					case (MessageKind.beginGathering):
					{
						v.Engine.ConversionEngine.displayGatheringBeginning (logWindow, p.firstMsg);
						return;
					}

					case (MessageKind.taskInfo):
					{
						v.Engine.ConversionEngine.displayTaskInfo (logWindow, p.firstMsg);
						return;
					}

					case (MessageKind.fileInfo):
					{
						v.Engine.ConversionEngine.displayFileInfo (logWindow, p.firstMsg);
						return;
					}

					case (MessageKind.beginCalculation):
					case (MessageKind.endAllTask):
					{
						v.Engine.ConversionEngine.displayAllInfo (logWindow, p.firstMsg);
						return;
					}

					case (MessageKind.fileCreated):
					{
						// The output path is read from the engine at the moment this event is
						// handled rather than from the message, and repeated reports of the same
						// file are kept only once.
						if (outputFiles.IndexOf (v.Engine.ConversionEngine.outputFile) < 0)
							outputFiles.Add (v.Engine.ConversionEngine.outputFile);
						
						break;
					}

					case (MessageKind.updateWindow):
					default:
						break;
				}

			};

			bw.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) => {
				if (v.Engine.ConversionEngine.bwCancel == true)
					v.Engine.ConversionEngine.displayMsgCancel (logWindow);
				else {
					v.Engine.ConversionEngine.displayAllDone (logWindow);
					
					if ((!v.Engine.ConversionEngine.bwCancel) && (conversionProgress != null))
						conversionProgress (100);
				}

				// The cancel flag is reset, so the next run does not stop at its first file.
				v.Engine.ConversionEngine.bwCancel = false;

				v.Engine.ConversionEngine.displayMsg (System.DateTime.Now.ToString ("\nyyyy.MM.dd hh:mm:ss"));

				if (conversionComplete != null)
					conversionComplete (outputFiles.ToArray ());
			};

			bw.RunWorkerAsync ();

			return 1;
		}

		public void CancelConversion () {
			v.Engine.ConversionEngine.bwCancel = true;
		}
	}
}
