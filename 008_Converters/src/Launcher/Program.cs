using System;
using System.Windows.Forms;

namespace Launcher
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Options are loaded and the command line applied before any form exists, so the form
            // starts with them.
            AppState.AppSettings.Options.oe();
            AppState.AppSettings.Options.og();
            AppState.AppSettings.Options.oj(args);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(defaultValue: false);
            MainUi.MainForm form = new MainUi.MainForm();
            // With ns set, a run with no window is tried first; if wi fails, ns and nr are cleared
            // and the normal window opens.
            if (AppState.AppSettings.Options.ns)
            {
                if (form.wi())
                {
                    // Run with no main form: the message loop keeps going until something calls
                    // Application.Exit.
                    Application.Run();
                    return 0;
                }
                AppState.AppSettings.Options.ns = false;
                AppState.AppSettings.Options.nr = false;
            }
            Application.Run(form);
            return 0;
        }
    }
}
