/*
 * Applies defaults, then saved settings, then command-line arguments, so each step can override
 * the one before. In command-line mode, a successful run starts a message loop with no form.
 * Otherwise command-line mode and auto-run are switched off and the main form opens.
 */
using System;
using System.Windows.Forms;

namespace Startup
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            Shared.SharedState.Options.LoadDefaults();
            Shared.SharedState.Options.LoadSettings();
            Shared.SharedState.Options.ApplyCommandLine(args);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Forms.MainForm form = new Forms.MainForm();
            if (Shared.SharedState.Options.CommandLineMode)
            {
                if (form.RunCommandLine())
                {
                    // Runs until something calls Application.Exit. The exit code is always 0.
                    Application.Run();
                    return 0;
                }
                else
                {
                    Shared.SharedState.Options.CommandLineMode = false;
                    Shared.SharedState.Options.AutoRun = false;
                }
            }
            Application.Run(form);
            return 0;
        }
    }
}
