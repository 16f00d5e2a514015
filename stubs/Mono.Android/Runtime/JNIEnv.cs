// Stand-in for Mono.Android's Android.Runtime.JNIEnv: no Java VM here, so a JNI handle is a key
// into a managed object registry. Classes, method ids, strings and objects are registry entries;
// calls on a Java object go to the managed stand-in class registered for its Java class name
// (JavaClassAttribute), or, for a Java peer made from managed code, to the managed method whose
// [Register] name and signature match.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
	/// <summary>Names the Java class that a managed stand-in class implements (e.g. "com/beldarex/TJPlacement").</summary>
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class JavaClassAttribute : Attribute
	{
		public JavaClassAttribute(string name) { Name = name; }
		public string Name { get; private set; }
	}

	/// <summary>A Java-side stand-in object that needs its own JNI reference (to pass itself to callbacks).</summary>
	internal interface IJavaSide
	{
		IntPtr Self { get; set; }
	}

	public static unsafe class JNIEnv
	{
		internal sealed class JClass { public string Name; public Type Impl; }
		internal sealed class JMember { public JClass Class; public string Name; public string Sig; public bool Static; public IntPtr Id; }
		internal sealed class JInstance { public JClass Class; public object Impl; public Java.Lang.Object Peer; }

		static readonly object s_Lock = new object();
		static readonly Dictionary<IntPtr, object> s_Refs = new Dictionary<IntPtr, object>();
		static readonly Dictionary<string, JClass> s_Classes = new Dictionary<string, JClass>();
		static readonly Dictionary<string, JMember> s_Members = new Dictionary<string, JMember>();
		static long s_Next = 0x1000;
		static Dictionary<string, Type> s_Impls;

		#region references
		internal static IntPtr NewRef(object target)
		{
			if (target == null)
				return IntPtr.Zero;
			lock (s_Lock) {
				var h = new IntPtr(s_Next += 4);
				s_Refs[h] = target;
				return h;
			}
		}

		internal static object Deref(IntPtr handle)
		{
			if (handle == IntPtr.Zero)
				return null;
			lock (s_Lock) {
				object o;
				if (!s_Refs.TryGetValue(handle, out o))
					throw new ArgumentException("JNI DETECTED ERROR: use of deleted or invalid reference " + handle);
				return o;
			}
		}

		public static IntPtr NewGlobalRef(IntPtr jobject) { return NewRef(Deref(jobject)); }
		public static IntPtr NewLocalRef(IntPtr jobject) { return NewRef(Deref(jobject)); }

		public static void DeleteLocalRef(IntPtr jobject)
		{
			lock (s_Lock)
				s_Refs.Remove(jobject);
		}

		/// <summary>
		/// Global and local references share one table here, so either delete call removes either
		/// kind; real JNI keeps them apart.
		/// </summary>
		public static void DeleteGlobalRef(IntPtr jobject) { DeleteLocalRef(jobject); }

		public static IntPtr ToLocalJniHandle(IJavaObject value)
		{
			return value == null || value.Handle == IntPtr.Zero ? IntPtr.Zero : NewLocalRef(value.Handle);
		}
		#endregion

		#region peers
		/// <summary>Creates the Java side of a managed-made Java.Lang.Object (its callable wrapper).</summary>
		internal static IntPtr AllocPeer(Type type)
		{
			var cls = ClassFor(JavaNameOf(type) ?? ("mono/" + type.FullName.Replace('.', '/')));
			return NewRef(new JInstance { Class = cls });
		}

		internal static void Attach(IntPtr handle, Java.Lang.Object peer)
		{
			var inst = Deref(handle) as JInstance;
			if (inst != null && inst.Peer == null)
				inst.Peer = peer;
		}

		internal static object PeerOf(IntPtr handle)
		{
			var o = Deref(handle);
			var inst = o as JInstance;
			return inst != null ? (object)inst.Peer : o;
		}

		internal static string JavaNameOf(Type type)
		{
			for (var t = type; t != null && t != typeof(Java.Lang.Object); t = t.BaseType) {
				var reg = t.GetCustomAttribute<RegisterAttribute>(false);
				if (reg != null)
					return reg.Name;
			}
			return null;
		}
		#endregion

		#region classes and members
		static JClass ClassFor(string name)
		{
			lock (s_Lock) {
				if (s_Impls == null) {
					s_Impls = new Dictionary<string, Type>();
					foreach (var t in typeof(JNIEnv).Assembly.GetTypes()) {
						var a = t.GetCustomAttribute<JavaClassAttribute>();
						if (a != null)
							s_Impls[a.Name] = t;
					}
				}
				JClass c;
				if (!s_Classes.TryGetValue(name, out c)) {
					Type impl;
					s_Impls.TryGetValue(name, out impl);
					s_Classes[name] = c = new JClass { Name = name, Impl = impl };
				}
				return c;
			}
		}

		/// <summary>
		/// Any name gives a class here, known or not; Mono.Android throws when the Java class can't
		/// be found.
		/// </summary>
		public static IntPtr FindClass(string classname) { return NewRef(ClassFor(classname)); }

		public static IntPtr FindClass(string classname, ref IntPtr cachedJniClassHandle)
		{
			if (cachedJniClassHandle == IntPtr.Zero)
				cachedJniClassHandle = FindClass(classname);
			return cachedJniClassHandle;
		}

		public static IntPtr GetObjectClass(IntPtr jobject) { return NewRef(Instance(jobject).Class); }

		public static string GetClassNameFromInstance(IntPtr jobject)
		{
			var o = Deref(jobject);
			return o is string ? "java/lang/String" : Instance(jobject).Class.Name;
		}

		public static bool IsInstanceOf(IntPtr obj, IntPtr clazz)
		{
			var name = ((JClass)Deref(clazz)).Name;
			var o = Deref(obj);
			if (o is string)
				return name == "java/lang/String" || name == "java/lang/Object";
			var inst = (JInstance)o;
			if (inst.Class.Name == name || name == "java/lang/Object")
				return true;
			foreach (var t in new[] { inst.Impl == null ? null : inst.Impl.GetType(), inst.Peer == null ? null : inst.Peer.GetType() }) {
				if (t == null)
					continue;
				for (var b = t; b != null; b = b.BaseType)
					if (JavaNames(b).Contains(name))
						return true;
				if (t.GetInterfaces().Any(i => JavaNames(i).Contains(name)))
					return true;
			}
			return false;
		}

		static IEnumerable<string> JavaNames(Type t)
		{
			var reg = t.GetCustomAttribute<RegisterAttribute>(false);
			if (reg != null)
				yield return reg.Name;
			var jc = t.GetCustomAttribute<JavaClassAttribute>(false);
			if (jc != null)
				yield return jc.Name;
		}

		static IntPtr Member(IntPtr jclass, string name, string sig, bool isStatic)
		{
			var cls = (JClass)Deref(jclass);
			var key = cls.Name + "|" + name + "|" + sig + "|" + isStatic;
			JMember m;
			lock (s_Lock) {
				if (!s_Members.TryGetValue(key, out m)) {
					s_Members[key] = m = new JMember { Class = cls, Name = name, Sig = sig, Static = isStatic };
					m.Id = NewRef(m);
				}
			}
			return m.Id;
		}

		/// <summary>Member ids are not references: one id per class, name and signature, never deleted.</summary>
		public static IntPtr GetMethodID(IntPtr kls, string name, string signature) { return Member(kls, name, signature, false); }
		/// <summary>
		/// Lookups never fail here: a missing method only shows when it is called, while JNI's
		/// lookup throws NoSuchMethodError at once.
		/// </summary>
		public static IntPtr GetStaticMethodID(IntPtr kls, string name, string signature) { return Member(kls, name, signature, true); }
		public static IntPtr GetFieldID(IntPtr kls, string name, string signature) { return Member(kls, name, signature, false); }
		#endregion

		#region object creation
		static JInstance Instance(IntPtr jobject)
		{
			var inst = Deref(jobject) as JInstance;
			if (inst == null)
				throw new ArgumentException("JNI DETECTED ERROR: not an object reference " + jobject);
			return inst;
		}

		public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, JValue* constructorParameters)
		{
			return NewRef(new JInstance { Class = (JClass)Deref(jclass) });
		}

		public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, JValue* constructorParameters)
		{
			return AllocPeer(type);
		}

		public static IntPtr StartCreateInstance(string jniClassName, string jniCtorSignature, params JValue[] constructorParameters)
		{
			return NewRef(new JInstance { Class = ClassFor(jniClassName) });
		}

		public static void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId, JValue* constructorParameters)
		{
			Construct(instance, ((JMember)Deref(constructorId)).Sig, constructorParameters);
		}

		public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, JValue* constructorParameters)
		{
			Construct(instance, jniCtorSignature, constructorParameters);
		}

		public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, params JValue[] constructorParameters)
		{
			fixed (JValue* p = constructorParameters)
				Construct(instance, jniCtorSignature, p);
		}

		/// <summary>Runs the Java constructor: builds the stand-in implementation of the class or of
		/// its nearest registered base (a managed subclass of a bound class).</summary>
		static void Construct(IntPtr instance, string sig, JValue* args)
		{
			var inst = Instance(instance);
			var cls = inst.Class;
			if (cls.Impl == null && inst.Peer != null)
				for (var t = inst.Peer.GetType().BaseType; t != null && cls.Impl == null; t = t.BaseType) {
					var n = JavaNameOf(t);
					if (n != null)
						cls = ClassFor(n);
				}
			if (cls.Impl == null)
				return;
			var ctor = cls.Impl.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.First(c => c.GetParameters().Length == ParseSig(sig).Count);
			inst.Impl = ctor.Invoke(ToManaged(ctor.GetParameters(), sig, args));
			var self = inst.Impl as IJavaSide;
			if (self != null)
				self.Self = NewGlobalRef(instance);
		}
		#endregion

		#region calls
		static object Invoke(IntPtr jobject, IntPtr jmethod, JValue* args)
		{
			var m = (JMember)Deref(jmethod);
			if (m.Static) {
				// Chosen by name and argument count only, so among overloads with as many
				// parameters the first one found is called; JNI matches the full signature.
				var st = m.Class.Impl.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
					.First(x => x.Name == m.Name && x.GetParameters().Length == ParseSig(m.Sig).Count);
				return st.Invoke(null, ToManaged(st.GetParameters(), m.Sig, args));
			}
			var inst = Instance(jobject);
			MethodInfo mi = null;
			object target = null;
			if (inst.Impl != null) {
				target = inst.Impl;
				mi = inst.Impl.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
					.FirstOrDefault(x => x.Name == m.Name && x.GetParameters().Length == ParseSig(m.Sig).Count);
			}
			if (mi == null && inst.Peer != null) {
				target = inst.Peer;
				var t = inst.Peer.GetType();
				mi = t.GetInterfaces().SelectMany(i => i.GetMethods())
					.Concat(t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
					.FirstOrDefault(x => { var r = x.GetCustomAttribute<RegisterAttribute>(); return r != null && r.Name == m.Name && r.Signature == m.Sig; });
			}
			if (mi == null)
				throw new MissingMethodException(inst.Class.Name, m.Name + m.Sig);
			return mi.Invoke(target, ToManaged(mi.GetParameters(), m.Sig, args));
		}

		static IntPtr ObjectResult(object r)
		{
			if (r is IntPtr)
				return (IntPtr)r == IntPtr.Zero ? IntPtr.Zero : NewLocalRef((IntPtr)r);
			var jo = r as IJavaObject;
			return jo != null ? ToLocalJniHandle(jo) : NewRef(r);
		}

		public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod) { Invoke(jobject, jmethod, null); }
		public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) { Invoke(jobject, jmethod, parms); }
		public static void CallVoidMethod(IntPtr jobject, IntPtr jmethod, params JValue[] parms) { fixed (JValue* p = parms) Invoke(jobject, jmethod, p); }
		public static bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod) { return (bool)Invoke(jobject, jmethod, null); }
		public static IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod) { return ObjectResult(Invoke(jobject, jmethod, null)); }
		/// <summary>
		/// The class argument is ignored here, so these resolve like virtual calls, unlike JNI's
		/// nonvirtual calls, which run that class's own method.
		/// </summary>
		public static void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) { Invoke(jobject, jmethod, null); }
		public static bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) { return (bool)Invoke(jobject, jmethod, null); }
		public static IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) { return ObjectResult(Invoke(jobject, jmethod, null)); }
		public static void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod) { Invoke(jclass, jmethod, null); }
		public static void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) { Invoke(jclass, jmethod, parms); }
		#endregion

		#region fields and strings
		static MemberInfo Field(IntPtr jobject, IntPtr jfieldID, out object target)
		{
			var inst = Instance(jobject);
			target = inst.Impl;
			var name = ((JMember)Deref(jfieldID)).Name;
			return inst.Impl.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		}

		public static int GetIntField(IntPtr jobject, IntPtr jfieldID)
		{
			object t;
			return (int)((FieldInfo)Field(jobject, jfieldID, out t)).GetValue(t);
		}

		public static IntPtr GetObjectField(IntPtr jobject, IntPtr jfieldID)
		{
			object t;
			return ObjectResult(((FieldInfo)Field(jobject, jfieldID, out t)).GetValue(t));
		}

		public static void SetField(IntPtr jobject, IntPtr jfieldID, int val)
		{
			object t;
			((FieldInfo)Field(jobject, jfieldID, out t)).SetValue(t, val);
		}

		public static void SetField(IntPtr jobject, IntPtr jfieldID, IntPtr val)
		{
			object t;
			var f = (FieldInfo)Field(jobject, jfieldID, out t);
			f.SetValue(t, f.FieldType == typeof(IntPtr) ? (object)(val == IntPtr.Zero ? IntPtr.Zero : NewGlobalRef(val)) : PeerOf(val));
		}

		public static IntPtr NewString(string text) { return NewRef(text); }

		public static string GetString(IntPtr value, JniHandleOwnership transfer)
		{
			var s = (string)Deref(value);
			if (transfer != JniHandleOwnership.DoNotTransfer)
				DeleteLocalRef(value);
			return s;
		}
		#endregion

		#region signatures
		/// <summary>The argument type letters of a JNI method signature, e.g. "(ILjava/lang/String;)V" gives I, L.</summary>
		static List<char> ParseSig(string sig)
		{
			var r = new List<char>();
			for (int i = 1; i < sig.Length && sig[i] != ')'; i++) {
				char c = sig[i];
				if (c == '[') {
					while (sig[i] == '[') i++;
					if (sig[i] == 'L') i = sig.IndexOf(';', i);
					c = 'L';
				} else if (c == 'L')
					i = sig.IndexOf(';', i);
				r.Add(c);
			}
			return r;
		}

		static object[] ToManaged(ParameterInfo[] ps, string sig, JValue* args)
		{
			var kinds = ParseSig(sig);
			var r = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++) {
				var a = args[i];
				var pt = ps[i].ParameterType;
				switch (kinds[i]) {
				case 'Z': r[i] = a.z != 0; break;
				case 'B': r[i] = a.b; break;
				case 'C': r[i] = a.c; break;
				case 'S': r[i] = a.s; break;
				case 'I': r[i] = a.i; break;
				case 'J': r[i] = a.j; break;
				case 'F': r[i] = a.f; break;
				case 'D': r[i] = a.d; break;
				default:
					if (pt == typeof(IntPtr))
						r[i] = a.l == IntPtr.Zero ? IntPtr.Zero : NewGlobalRef(a.l);
					else if (a.l == IntPtr.Zero)
						r[i] = null;
					else if (pt == typeof(string))
						r[i] = (string)Deref(a.l);
					else {
						var o = PeerOf(a.l);
						r[i] = o != null && pt.IsInstanceOfType(o) ? o : Java.Lang.Object.GetObject(a.l, JniHandleOwnership.DoNotTransfer, pt);
					}
					break;
				}
			}
			return r;
		}
		#endregion
	}

	/// <summary>
	/// Unlike Mono.Android, whose wrapper catches a managed exception and passes it to the Java
	/// side, here an exception leaves the callback unchanged and goes to its caller.
	/// </summary>
	public static class JNINativeWrapper
	{
		/// <summary>No native transition here: the marshalling delegate is called as it is.</summary>
		public static Delegate CreateDelegate(Delegate dlg) { return dlg; }
	}
}
