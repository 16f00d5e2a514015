// Stand-in for Mono.Android's Android.Runtime types other than JNIEnv (JValue, Register, handles,
// JavaCast, the unhandled-exception hook, type mappings, resource ids, JavaDictionary).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Android.Runtime
{
	/// <summary>
	/// Managed-only versions of Android.Runtime helpers: JValue holds one jvalue slot, and JavaCast
	/// returns the instance itself when it already is the wanted type, otherwise it asks
	/// Java.Lang.Object.GetObject for a wrapper over the same handle. TypeManager.LookupTypeMapping
	/// matches the text before the colon exactly.
	/// </summary>
	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2,
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }
		public RegisterAttribute(string name, string signature, string connector) { Name = name; Signature = signature; Connector = connector; }
		public string Name { get; private set; }
		public string Signature { get; set; }
		public string Connector { get; set; }
		public bool DoNotGenerateAcw { get; set; }
	}

	/// <summary>One JNI argument slot (the jvalue union).</summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct JValue
	{
		[FieldOffset(0)] internal byte z;
		[FieldOffset(0)] internal sbyte b;
		[FieldOffset(0)] internal char c;
		[FieldOffset(0)] internal short s;
		[FieldOffset(0)] internal int i;
		[FieldOffset(0)] internal long j;
		[FieldOffset(0)] internal float f;
		[FieldOffset(0)] internal double d;
		[FieldOffset(0)] internal IntPtr l;

		public JValue(bool value) : this() { z = value ? (byte)1 : (byte)0; }
		public JValue(int value) : this() { i = value; }
		public JValue(long value) : this() { j = value; }
		public JValue(double value) : this() { d = value; }
		public JValue(IntPtr value) : this() { l = value; }
		public JValue(IJavaObject value) : this() { l = value == null ? IntPtr.Zero : value.Handle; }
	}

	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
		{
			if (instance == null)
				return null;
			var r = instance as TResult;
			return r ?? Java.Lang.Object.GetObject<TResult>(instance.Handle, JniHandleOwnership.DoNotTransfer);
		}
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception e) { Exception = e; }
		public Exception Exception { get; private set; }
		public bool Handled { get; set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		/// <summary>Offers an exception escaping a main-thread callback to the handlers; true when one handled it.</summary>
		public static bool RaiseThrowable(Exception e)
		{
			var h = UnhandledExceptionRaiser;
			if (h == null)
				return false;
			var args = new RaiseThrowableEventArgs(e);
			h(null, args);
			return args.Handled;
		}
	}

	public static class TypeManager
	{
		static readonly List<string> s_Packages = new List<string>();
		static readonly List<Converter<string, Type>> s_Lookups = new List<Converter<string, Type>>();

		public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
		{
			lock (s_Packages) {
				s_Packages.AddRange(packages);
				s_Lookups.AddRange(lookups);
			}
		}

		/// <summary>mappings holds "java/type:Managed.Type, Assembly" entries.</summary>
		public static string LookupTypeMapping(string[] mappings, string javaType)
		{
			foreach (var m in mappings)
				if (m.Length > javaType.Length && m[javaType.Length] == ':' && m.StartsWith(javaType, StringComparison.Ordinal))
					return m.Substring(javaType.Length + 1);
			return null;
		}
	}

	public static class ResourceIdManager
	{
		/// <summary>Resource ids are final here: no library project renumbers them at run time.</summary>
		public static void UpdateIdValues() { }
	}

	public class JavaDictionary : Java.Lang.Object, IDictionary
	{
		/// <summary>
		/// Entries live in this managed Hashtable, and nothing here crosses to Java, unlike
		/// Mono.Android's JavaDictionary, which keeps them in a java.util.HashMap reached through
		/// JNI.
		/// </summary>
		readonly Hashtable m_Items = new Hashtable();

		public JavaDictionary() { }
		public JavaDictionary(IDictionary items) { foreach (DictionaryEntry e in items) m_Items[e.Key] = e.Value; }

		public void Add(object key, object value) { m_Items.Add(key, value); }
		public object this[object key] { get { return m_Items[key]; } set { m_Items[key] = value; } }
		public bool Contains(object key) { return m_Items.Contains(key); }
		public void Remove(object key) { m_Items.Remove(key); }
		public void Clear() { m_Items.Clear(); }
		public ICollection Keys { get { return m_Items.Keys; } }
		public ICollection Values { get { return m_Items.Values; } }
		public int Count { get { return m_Items.Count; } }
		public bool IsFixedSize { get { return false; } }
		public bool IsReadOnly { get { return false; } }
		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return m_Items.SyncRoot; } }
		public void CopyTo(Array array, int index) { m_Items.CopyTo(array, index); }
		public IDictionaryEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return m_Items.GetEnumerator(); }
	}
}
