using System.Configuration;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

namespace Converters.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
    }
}
