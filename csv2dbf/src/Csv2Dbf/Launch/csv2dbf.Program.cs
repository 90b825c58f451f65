using System;
using System.Collections.Concurrent;
using System.Windows.Forms;

namespace Csv2Dbf.Launch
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

            // Called again here even though the form's constructor also calls it, so it must be
            // safe to repeat.
            Startup.Initializer.EnsureInitialized();
            Csv2Dbf.Forms.ConversionOptionsForm csv2dbfAppli = new Csv2Dbf.Forms.ConversionOptionsForm();

            // When CommandLineMode is set, RunCommandLine() is tried first. On success the message loop runs with no main
            // form; on failure CommandLineMode and AutoRun are cleared and the options form is shown instead.
            if (Shared.SharedState.Options.CommandLineMode)
            {
                if (csv2dbfAppli.RunCommandLine())
                {
                    Application.Run();
                    return 0;
                }
                else
                {
                    Shared.SharedState.Options.CommandLineMode = false;
                    Shared.SharedState.Options.AutoRun = false;
                }
            }
            Application.Run(csv2dbfAppli);
            return 0;
        }
    }
}
