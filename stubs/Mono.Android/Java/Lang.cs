// Stand-in for Mono.Android's Java.Lang and Java.IO types that the code calls (Object peers over
// the JNIEnv registry, Class, JavaSystem, Number, Throwable, Process/ProcessBuilder, File).
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IJavaObject, IDisposable
	{
		static readonly object s_PeerLock = new object();
		IntPtr m_Handle;
		bool m_PeerPending;

		/// <summary>A managed-made object: its Java side (callable wrapper) is made when its handle is
		/// first asked for, i.e. when it is handed to Java; until then it lives in the registry not at all.</summary>
		public Object()
		{
			m_PeerPending = true;
		}

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
			SetHandle(handle, transfer);
		}

		public IntPtr Handle
		{
			get {
				if (m_PeerPending)
					lock (s_PeerLock)
						if (m_PeerPending)
							SetHandle(JNIEnv.AllocPeer(GetType()), JniHandleOwnership.TransferLocalRef);
				return m_Handle;
			}
		}

		protected virtual IntPtr ThresholdClass { get { return IntPtr.Zero; } }
		protected virtual Type ThresholdType { get { return typeof(Object); } }

		/// <summary>Takes over (Transfer*) or copies (DoNotTransfer) a reference and binds this peer to its Java object.</summary>
		protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
		{
			m_PeerPending = false;
			if (value == IntPtr.Zero) {
				m_Handle = IntPtr.Zero;
				return;
			}
			m_Handle = transfer == JniHandleOwnership.DoNotTransfer ? JNIEnv.NewGlobalRef(value) : value;
			JNIEnv.Attach(m_Handle, this);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			m_PeerPending = false;
			if (m_Handle != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef(m_Handle);
			m_Handle = IntPtr.Zero;
		}

		public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			return (T)GetObject(handle, transfer, typeof(T));
		}

		public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
		{
			return (T)GetObject(handle, transfer, typeof(T));
		}

		/// <summary>The existing peer of the Java object, else a new wrapper: the class itself or, for an
		/// interface or abstract class, its invoker (named by the [Register] connector, or TypeInvoker).</summary>
		internal static object GetObject(IntPtr handle, JniHandleOwnership transfer, Type type)
		{
			if (handle == IntPtr.Zero)
				return null;
			var peer = JNIEnv.PeerOf(handle);
			if (peer != null && type.IsInstanceOfType(peer)) {
				if (transfer != JniHandleOwnership.DoNotTransfer)
					JNIEnv.DeleteLocalRef(handle);
				return peer;
			}
			var wrapper = type;
			if (type.IsInterface || type.IsAbstract) {
				var reg = type.GetCustomAttribute<RegisterAttribute>(false);
				var name = reg != null && !string.IsNullOrEmpty(reg.Connector) ? reg.Connector : type.FullName + "Invoker";
				wrapper = type.Assembly.GetType(name) ?? type.Assembly.GetType(type.Namespace + "." + type.Name + "Invoker");
				if (wrapper == null)
					throw new InvalidCastException("No invoker for " + type.FullName);
			}
			var ctor = wrapper.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
				new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
			return ctor.Invoke(new object[] { handle, transfer });
		}

		public override string ToString() { return GetType().FullName + "@" + GetHashCode().ToString("x"); }
	}

	public sealed class Class : Object
	{
		Class(Type type) { Type = type; }
		internal Type Type { get; private set; }
		public static Class FromType(Type type) { return new Class(type); }
	}

	public static class JavaSystem
	{
		/// <summary>Preloads lib&lt;name&gt;.so. .NET binds P/Invokes on first call anyway, so a missing
		/// library is only reported here and fails at the first call into it.</summary>
		public static void LoadLibrary(string libname)
		{
			IntPtr h;
			if (!NativeLibrary.TryLoad("lib" + libname + ".so", Assembly.GetCallingAssembly(), null, out h)
				&& !NativeLibrary.TryLoad(libname, Assembly.GetCallingAssembly(), null, out h))
				Console.WriteLine("W/System: could not load native library " + libname);
		}
	}

	public abstract class Number : Object
	{
		public abstract int IntValue();
	}

	public sealed class Integer : Number
	{
		readonly int m_Value;
		public Integer(int value) { m_Value = value; }
		public override int IntValue() { return m_Value; }
		public override string ToString() { return m_Value.ToString(); }
	}

	/// <summary>A string held where a Java object is expected (Bundle values).</summary>
	public sealed class String : Object
	{
		readonly string m_Value;
		public String(string value) { m_Value = value; }
		public override string ToString() { return m_Value; }
	}

	public sealed class Boolean : Object
	{
		readonly bool m_Value;
		public Boolean(bool value) { m_Value = value; }
		public bool BooleanValue() { return m_Value; }
		public override string ToString() { return m_Value ? "true" : "false"; }
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
		public Throwable(string message, System.Exception inner) : base(message, inner) { }
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
		public Exception(string message, System.Exception inner) : base(message, inner) { }
	}

	public class IllegalStateException : Exception
	{
		public IllegalStateException(string message) : base(message) { }
	}

	public class Error : Throwable
	{
		public Error() { }
		public Error(string message) : base(message) { }
	}

	public class OutOfMemoryError : Error
	{
		public OutOfMemoryError() { }
		public OutOfMemoryError(string message) : base(message) { }
	}

	public class Process : Object
	{
		readonly System.Diagnostics.Process m_Process;
		internal Process(System.Diagnostics.Process process) { m_Process = process; }
		public System.IO.Stream InputStream { get { return m_Process.StandardOutput.BaseStream; } }
	}

	public class ProcessBuilder : Object
	{
		readonly string[] m_Command;
		bool m_RedirectErrorStream;

		public ProcessBuilder(params string[] command) { m_Command = command; }

		public ProcessBuilder RedirectErrorStream(bool redirectErrorStream)
		{
			m_RedirectErrorStream = redirectErrorStream;
			return this;
		}

		/// <summary>Starts the command; a missing program raises IOException as in Java.</summary>
		public Process Start()
		{
			var psi = new System.Diagnostics.ProcessStartInfo(m_Command[0]) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = m_RedirectErrorStream };
			foreach (var a in m_Command.Skip(1))
				psi.ArgumentList.Add(a);
			try {
				return new Process(System.Diagnostics.Process.Start(psi));
			} catch (System.ComponentModel.Win32Exception e) {
				throw new Java.IO.IOException("Cannot run program \"" + m_Command[0] + "\": " + e.Message);
			}
		}
	}
}

namespace Java.IO
{
	public class IOException : Java.Lang.Exception
	{
		public IOException() { }
		public IOException(string message) : base(message) { }
	}

	public class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message) : base(message) { }
	}

	public class File : Java.Lang.Object
	{
		readonly string m_Path;
		public File(string path) { m_Path = path; }
		public string Path { get { return m_Path; } }
		public string AbsolutePath { get { return System.IO.Path.GetFullPath(m_Path); } }
		public override string ToString() { return m_Path; }
	}
}
