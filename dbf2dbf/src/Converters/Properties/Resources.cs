using System.Resources;
using System.Globalization;
using System.CodeDom.Compiler;
using System.Drawing;

namespace Converters.Properties {
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder","4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    internal class Resources {

        static ResourceManager resourceMan;
        static CultureInfo resourceCulture;
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static ResourceManager Manager {
            get {
                if(object.ReferenceEquals(resourceMan,null)) {
                    ResourceManager rm=new ResourceManager("Converters.Properties.Resources",typeof(Resources).Assembly);
                    resourceMan=rm;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            set {
                resourceCulture=value;
            }
        }

        internal static Bitmap dbf2dbf {
            get {
                object obj=Manager.GetObject("dbf2dbf",resourceCulture);
                return ((Bitmap)(obj));
            }
        }

        internal static Icon GetDbf2DbfIcon() {
                object obj=Manager.GetObject("dbf2dbfico",resourceCulture);
                return ((Icon)(obj));
            }

        internal static Bitmap spinner {
            get {
                object obj=Manager.GetObject("spinner",resourceCulture);
                return ((Bitmap)(obj));
            }
        }
    }
}
