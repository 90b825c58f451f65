/*
 * Gives typed access to the resources embedded under "Converters.Properties.Resources": two
 * bitmaps and an icon. Each is looked up by name through a ResourceManager that is created on
 * first use and then shared. The culture set through Culture is passed to each lookup.
 */
namespace Converters.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceCache {
            get {
                // Built on first access and kept in resourceMan for every later lookup.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Converters.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            set {
                // While this is null, lookups use the current UI culture.
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap dbf2mdb {
            get {
                // The object is cast straight to Bitmap; a name with no resource gives null.
                object resource = ResourceCache.GetObject("dbf2mdb", resourceCulture);
                return ((System.Drawing.Bitmap)(resource));
            }
        }
        
        internal static System.Drawing.Icon GetDbf2MdbIcon() {
            // Read by name and cast to Icon, with the same culture as the bitmaps.
            object resource = ResourceCache.GetObject("dbf2mdbico", resourceCulture);
            return ((System.Drawing.Icon)(resource));
        }
        
        internal static System.Drawing.Bitmap spinner {
            get {
                object resource = ResourceCache.GetObject("spinner", resourceCulture);
                return ((System.Drawing.Bitmap)(resource));
            }
        }
    }
}
