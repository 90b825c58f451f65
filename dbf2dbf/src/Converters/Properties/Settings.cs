/*
 * Exposes one shared, synchronized settings instance, created once in the static constructor and
 * returned by Default.
 */
namespace Converters.Properties {
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator","11.0.0.0")]
	sealed class Settings: System.Configuration.ApplicationSettingsBase {
		static Settings defaultInstance;
		public static Settings Default {
			get {
				return defaultInstance;
			}
		}
        static Settings() {
            defaultInstance=((Settings)(System.Configuration.SettingsBase.Synchronized(new Settings())));
        }
	}
}
