/*
 * Binds delegates into static fields: BindDelegateFields resolves a type by metadata token, then
 * points each public field at a method sharing that field's row number.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DelegateBinding
{
	internal class DelegateBinder
	{
		internal static Module SourceModule;

		public DelegateBinder()
		{
			Startup.Initializer.EnsureInitialized();
		}

		static DelegateBinder()
		{
			Startup.Initializer.EnsureInitialized();
			SourceModule = typeof(DelegateBinder).Assembly.ManifestModule;
		}

		internal static void BindDelegateFields(int typemdt)
		{
			// Setting the 0x02000000 table byte makes a TypeDef token, so row 5 becomes
			// 0x02000005.
			Type type = SourceModule.ResolveType((int)(0x2000000u | (uint)typemdt));
			FieldInfo[] fields = type.GetFields();
			foreach (FieldInfo fieldInfo in fields)
			{
				// OR-ing field token 0x04000003 with 0x06000000 yields MethodDef token 0x06000003,
				// keeping the row number.
				MethodInfo v = (MethodInfo)SourceModule.ResolveMethod((int)(0x6000000u | (uint)fieldInfo.MetadataToken));
				fieldInfo.SetValue(null, Delegate.CreateDelegate(type, v));
			}
		}

		internal delegate void SignalHandler(object o);
	}
}
