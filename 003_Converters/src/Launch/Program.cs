using System;
using System.Windows.Forms;
using v;
using Views;

namespace Launch {
   /// <summary>
   /// Console mode runs without a window; if startConsole fails, the tool falls back to the form
   /// with progress display turned off.
   /// </summary>
   static class Program {
      [STAThread]
		static int Main(string[] argv) {
			AppState.the.initDefaults();
			AppState.the.loadSettings();
			AppState.the.evaluateCommandLine(argv);
			
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			
			Dbf2DbfForm appForm=new Dbf2DbfForm();
			
			if(AppState.the.runConsole) {
				if(appForm.startConsole()) {
					Application.Run();
					return 0;
				}
				AppState.the.runConsole=false;
				AppState.the.showProgress=false;
			}
			Application.Run(appForm);
			return 0;
		}
	}
}
