using System;
using System.Linq;
using System.Collections.Generic;

using System.Windows.Forms;
using System.ComponentModel;
using Progress;
using FileActions;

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
		/// are incomplete. A second call before the first run completes is ignored; bw is cleared
		/// when the run completes, so a later call starts a new run.
		/// </summary>
		public int StartConversion (string[] parameters) {
			if (bw != null)
				return 0;

			Shared.SharedState.Options.ApplyCommandLine (parameters);

			// Code 10 is reported when the action for an existing file or table is still set to
			// ask, or when there are no files or no output folder. No worker is created in that case.
			if ((Shared.SharedState.Options.onDupFile == ExistingFileAction.askType) || (Shared.SharedState.Options.optsDoRecreateAccessTable == ExistingFileAction.askType) || (Shared.SharedState.Options.filesList.Count == 0) || (Shared.SharedState.Options.outputFolder == null) || (Shared.SharedState.Options.outputFolder.Length == 0)) {
				if (conversionDidFail != null)
					conversionDidFail (10);

				return 0;
			}

			// fix for screen encoding
			if (Shared.SharedState.Options.outputScreenEncoding != null &&
				Shared.SharedState.Options.outputScreenEncoding.Length > 10 &&
				Shared.SharedState.Options.outputScreenEncoding.Substring (7, 1) == "=" &&
				Shared.SharedState.Options.getEncodingwholeOption (Shared.SharedState.Options.outputScreenEncoding) != null)
				Shared.SharedState.Converter.InvalidIndex = 0xFFFFFFFF;

			// Tasks are keyed by file name, so a duplicate entry in filesList makes Add throw an
			// ArgumentException here, before the worker starts.
			Shared.SharedState.Converter.TablesByFile.Clear ();

			foreach (string key in Shared.SharedState.Options.filesList)
				Shared.SharedState.Converter.TablesByFile.Add (key, null);

			bw = new BackgroundWorker ();
			bw.WorkerReportsProgress = true;
			int failure = 0;

			// This runs on a pool thread, so it must not touch logWindow or any other control. Log
			// output goes through ProgressChanged instead, and a failure through RunWorkerCompleted.
			bw.DoWork += (object o, DoWorkEventArgs args) => {
				var worker = o as BackgroundWorker;

				Shared.SharedState.Converter.PrepareRun ();
				Shared.SharedState.Converter.AppendLog (System.DateTime.Now.ToString ("\nyyyy.MM.dd hh:mm:ss"));

				try {
					foreach (var kv in Shared.SharedState.Converter.TablesByFile) {
						// Cancellation is cooperative and is checked only between files. A file
						// already in progress runs to the end of its own steps.
						if (Shared.SharedState.Converter.IsCancelled == true)
							break;

						System.Threading.Thread.Sleep (100);

						Shared.SharedState.Converter.SourceFile = kv.Key;
						Shared.SharedState.Converter.SelectedTables = kv.Value;
						Shared.SharedState.Converter.CurrentTable = null;

						if (Shared.SharedState.Converter.TryOpenSource(worker))
						{
							// CloseSource runs even when RunConversion says stop, so the file in
							// progress is committed before the loop ends.
							bool goOn = Shared.SharedState.Converter.RunConversion (worker);

							Shared.SharedState.Converter.CloseSource ();

							if (goOn == false)
								break;
						}
					}
				} catch (Exception) {
					failure = 20;
				}
			};

			// ProgressChanged is raised on the thread that called RunWorkerAsync, so UI callbacks
			// are safe here when StartConversion is called from the UI thread.
			bw.ProgressChanged += (object o, ProgressChangedEventArgs args) => {
				ProgressReport p = (ProgressReport)args.UserState;

				switch (p.Kind) {
					case (ProgressKind.Start):
					{
						Shared.SharedState.Converter.LogStart (logWindow, p.FileName, p.Detail);
						return;
					}

					case (ProgressKind.Done):
					{
						Shared.SharedState.Converter.LogDone (logWindow, p.FileName);
						return;
					}

					case (ProgressKind.CannotOpen):
					{
						Shared.SharedState.Converter.LogCannotOpen (logWindow, p.FileName);

						if (conversionDidFail != null)
							conversionDidFail (30);

						return;
					}

					case (ProgressKind.CannotCreate):
					{
						Shared.SharedState.Converter.LogCannotCreate (logWindow, p.FileName);

						if (conversionDidFail != null)
							conversionDidFail (40);

						return;
					}

					case (ProgressKind.RecordError):
					{
						Shared.SharedState.Converter.LogCannotOpenOrCreate (logWindow, p.FileName);

						if (conversionDidFail != null)
							conversionDidFail (50);

						return;
					}

					case (ProgressKind.CannotSave):
					{
						Shared.SharedState.Converter.LogCannotSave (logWindow, p.FileName);

						// CannotSave is also reported to conversionDidFail, with code 60.
						if (conversionDidFail != null)
							conversionDidFail (60);

						return;
					}

					case (ProgressKind.SetMaximum):
					case (ProgressKind.AskExistingFile):
					{
						if (conversionProgress != null)
							conversionProgress (0);

						return;
					}

					case (ProgressKind.Step):
					case (ProgressKind.AskExistingTable):
					{

						if (conversionProgress != null)
							conversionProgress (args.ProgressPercentage);

						return;
					}

					case (ProgressKind.Skipped):
					{
						Shared.SharedState.Converter.LogSkipped (logWindow, p.FileName);
						return;
					}

					case (ProgressKind.Loading):
					{
						Shared.SharedState.Converter.LogLoading (logWindow, p.FileName);
						return;
					}

					case (ProgressKind.OutputReady):
					{
						Shared.SharedState.Converter.LogTable (logWindow, p.FileName);
						return;
					}

					case (ProgressKind.TableSkipped):
					{
						Shared.SharedState.Converter.LogIndentedSkip (logWindow, p.FileName);
						return;
					}

					case (ProgressKind.CannotRemove):
					case (ProgressKind.FileLimit):
					{
						Shared.SharedState.Converter.LogMessage (logWindow, p.FileName);
						return;
					}

					case (ProgressKind.Completed):
					{
						// The output path is read from the message, since the engine may have
						// gone on to the next output; repeated reports of the same file are kept
						// only once.
						if (outputFiles.IndexOf (p.FileName) < 0)
							outputFiles.Add (p.FileName);
						
						break;
					}

					default:
						break;
				}

			};

			bw.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) => {
				if (failure != 0 && conversionDidFail != null)
					conversionDidFail (failure);

				if (Shared.SharedState.Converter.IsCancelled == true)
					Shared.SharedState.Converter.LogCancelled (logWindow);
				else {
					Shared.SharedState.Converter.LogFinished (logWindow);
					
					if ((!Shared.SharedState.Converter.IsCancelled) && (conversionProgress != null))
						conversionProgress (100);
				}

				// The cancel flag is reset, so the next run does not stop at its first file.
				Shared.SharedState.Converter.IsCancelled = false;

				Shared.SharedState.Converter.AppendLog (System.DateTime.Now.ToString ("\nyyyy.MM.dd hh:mm:ss"));

				bw = null;

				if (conversionComplete != null)
					conversionComplete (outputFiles.ToArray ());
			};

			bw.RunWorkerAsync ();

			return 1;
		}

		public void CancelConversion () {
			Shared.SharedState.Converter.IsCancelled = true;
		}
	}
}
