/*
 * Exposes embedded images and the application icon from the assembly's
 * "Converters.Properties.Resources" resource set. Each accessor looks its item up by name through
 * the lazily created ResourceStore, using the culture stored through Culture, and casts the result
 * to Bitmap or Icon.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Converters.Properties
{
	[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;


        internal Resources() {
        }
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceStore
		{
			get
			{
				// Created on first access and cached in resourceMan for every later lookup.
				if (object.ReferenceEquals(resourceMan, null))
				{
					ResourceManager resourceManager = new ResourceManager("Converters.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = resourceManager;
				}
				return resourceMan;
			}
		}


		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture {
			set {
				resourceCulture = value;
			}
		}


		internal static Bitmap spinner
		{
			get
			{
				// While Culture has never been set, resourceCulture is null and ResourceManager
				// falls back to the current UI culture.
				object resource = Resources.ResourceStore.GetObject("spinner", Resources.resourceCulture);
				return (Bitmap)resource;
			}
		}

		internal static Bitmap xls2csv
		{
			get
			{
				object resource = Resources.ResourceStore.GetObject("xls2csv", Resources.resourceCulture);
				return (Bitmap)resource;
			}
		}

		internal static Icon AppIcon()
		{
			object resource = Resources.ResourceStore.GetObject("xls2csvico", Resources.resourceCulture);
			return (Icon)resource;
		}
	}

}
