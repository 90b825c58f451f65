using System;
using System.Windows.Forms;
using Shared;
using Views;

namespace Launch {
   /// <summary>
   /// Console mode runs without a window; if RunCommandLine fails, the tool falls back to the form
   /// with CommandLineMode and AutoRun cleared.
   /// </summary>
   static class Program {
      [STAThread]
		static int Main(string[] argv) {
			SharedState.Options.LoadDefaults();
			SharedState.Options.LoadSettings();
			SharedState.Options.ApplyCommandLine(argv);
			
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			
			Dbf2DbfForm appForm=new Dbf2DbfForm();
			
			if(SharedState.Options.CommandLineMode) {
				if(appForm.RunCommandLine()) {
					Application.Run();
					return 0;
				}
				SharedState.Options.CommandLineMode=false;
				SharedState.Options.AutoRun=false;
			}
			Application.Run(appForm);
			return 0;
		}
	}
}
