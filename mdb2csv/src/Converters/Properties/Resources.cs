/*
 * Gives typed access to a bitmap, an icon and a spinner image in the
 * "Converters.Properties.Resources" set of this assembly. Manager builds one ResourceManager on
 * first use. Every accessor then fetches its named object through that manager, using the culture
 * last assigned through Culture.
 */
namespace Converters.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal class Resources
    {
        /// <summary>
        /// Built lazily on first Manager access without a lock. If two threads race, each may build
        /// one and the last assignment wins.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceManager;
        /// <summary>
        /// Stays null until Culture is set, and is passed to every GetObject call.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal Resources() 
        { }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager Manager
        {
            get
            {
                if (object.ReferenceEquals(resourceManager, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Converters.Properties.Resources", typeof(Resources).Assembly);
                    resourceManager = temp;
                }
                return resourceManager;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            set
            {
                resourceCulture = value;
            }
        }
        internal static System.Drawing.Bitmap mdb2csv
        {
            get
            {
                // A missing resource yields null, and the cast passes that through. A resource of
                // another type throws InvalidCastException.
                object obj = Manager.GetObject("mdb2csv", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        /// <summary>
        /// Unlike the other accessors, this is a method, so callers write Resources.Icon().
        /// </summary>
        internal static System.Drawing.Icon Icon()
        {
            object obj = Manager.GetObject("mdb2csvico", resourceCulture);
            return ((System.Drawing.Icon)(obj));
        }
        internal static System.Drawing.Bitmap spinner
        {
            get
            {
                object obj = Manager.GetObject("spinner", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
