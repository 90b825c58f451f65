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
            Shared.SharedState.Options.LoadDefaults();
            Shared.SharedState.Options.LoadSettings();
            Shared.SharedState.Options.ApplyCommandLine(args);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(defaultValue: false);
            MainUi.MainForm form = new MainUi.MainForm();
            // With CommandLineMode set, a run with no window is tried first; if RunCommandLine fails, CommandLineMode and AutoRun are cleared
            // and the normal window opens.
            if (Shared.SharedState.Options.CommandLineMode)
            {
                if (form.RunCommandLine())
                {
                    // Run with no main form: the message loop keeps going until something calls
                    // Application.Exit.
                    Application.Run();
                    return 0;
                }
                Shared.SharedState.Options.CommandLineMode = false;
                Shared.SharedState.Options.AutoRun = false;
            }
            Application.Run(form);
            return 0;
        }
    }
}
