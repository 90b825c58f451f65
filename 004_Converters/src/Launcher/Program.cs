using System;
using System.Windows.Forms;

using DbfConversion;
using SharedState;
using TextPreview;
using ConversionOptions;

namespace Launcher
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Settings are loaded before the command line, so arguments override stored values.
            AppSettings.Format.oe();
            AppSettings.Format.og();
            AppSettings.Format.oj(args);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MainForm u = new MainForm();
            if (AppSettings.Format.ns)
            {
                // In batch mode, when wi() succeeds the message loop runs with no main window.
                if (u.wi())
                {
                    Application.Run();
                    return 0;
                }
                else
                {
                    // If batch start fails, both flags are cleared so the form opens
                    // interactively.
                    AppSettings.Format.ns = false;
                    AppSettings.Format.nr = false;
                }
            }
            Application.Run(u);
            return 0;
        }
    }
}
