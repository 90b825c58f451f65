/*
 * Starts the application. Options are loaded from defaults, then saved settings, then the command
 * line, in that order. The program then either runs a batch conversion without a window or opens
 * the main form.
 */
using System;
using System.Windows.Forms;

using DbfConversion;
using Shared;
using TextPreview;
using ConversionOptions;

namespace Launcher
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            SharedState.Options.LoadDefaults();
            SharedState.Options.LoadSettings();
            SharedState.Options.ApplyCommandLine(args);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MainForm form = new MainForm();
            if (SharedState.Options.CommandLineMode)
            {
                // In batch mode, when RunCommandLine() succeeds the message loop runs with no main window.
                if (form.RunCommandLine())
                {
                    Application.Run();
                    return 0;
                }
                else
                {
                    // A failed batch run falls back to the interactive window, with the batch and
                    // auto-run flags cleared.
                    SharedState.Options.CommandLineMode = false;
                    SharedState.Options.AutoRun = false;
                }
            }
            Application.Run(form);
            return 0;
        }
    }
}
