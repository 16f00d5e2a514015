/*
 * Registers an empty package list with TypeManager. Lookup resolves a Java type name to a managed
 * Type, returning null when no mapping exists.
 */
using System;
using System.Linq;
using Android.Runtime;

namespace Java.Interop {
	internal class __TypeRegistrations {
		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (
new string[]{
},
new global::System.Converter<string, global::System.Type>[]{
}
			);
		}

		static global::System.Type Lookup (string[] mappings, string javaType)
		{
			string t = TypeManager.LookupTypeMapping (mappings, javaType);
			if (t == null) return null;
			return Type.GetType (t);
		}
	}
}
