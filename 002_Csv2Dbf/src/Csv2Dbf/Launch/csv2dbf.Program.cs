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
            v.AppHost.AppSettings.ob();
            v.AppHost.AppSettings.od();
            v.AppHost.AppSettings.og(args);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Called again here even though the form's constructor also calls it, so it must be
            // safe to repeat.
            Bootstrap.StartupHelper.Initialize();
            Csv2Dbf.Forms.ConversionOptionsForm csv2dbfAppli = new Csv2Dbf.Forms.ConversionOptionsForm();

            // When np is set, wf() is tried first. On success the message loop runs with no main
            // form; on failure np and no are cleared and the options form is shown instead.
            if (v.AppHost.AppSettings.np)
            {
                if (csv2dbfAppli.wf())
                {
                    Application.Run();
                    return 0;
                }
                else
                {
                    v.AppHost.AppSettings.np = false;
                    v.AppHost.AppSettings.no = false;
                }
            }
            Application.Run(csv2dbfAppli);
            return 0;
        }
    }
}
