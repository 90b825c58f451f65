using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.CodeDom.Compiler;

namespace Converters.Properties
{
    [DebuggerNonUserCode]
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(Properties.Resources.resourceMan, null))
                {
                    global::System.Resources.ResourceManager resourceManager = new global::System.Resources.ResourceManager("Converters.Properties.Resources", typeof(Resources).Assembly);
                    Properties.Resources.resourceMan = resourceManager;
                }
                return Properties.Resources.resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            set
            {
                Properties.Resources.resourceCulture = value;
            }
        }

        internal static Bitmap mdb2dbf
        {
            get
            {
                object resource = Properties.Resources.ResourceManager.GetObject("mdb2dbf", Properties.Resources.resourceCulture);
                return (Bitmap)resource;
            }
        }

        internal static Icon Mdb2DbfIcon()
        {
            object resource = Properties.Resources.ResourceManager.GetObject("mdb2dbfico", Properties.Resources.resourceCulture);
            return (Icon)resource;
        }

        internal static Bitmap spinner
        {
            get
            {
                object resource = Properties.Resources.ResourceManager.GetObject("spinner", Properties.Resources.resourceCulture);
                return (Bitmap)resource;
            }
        }
    }
}
