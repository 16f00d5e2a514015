/*
 * Maps a tag, the CRC32 of a property name, to a setter for one type, found by reflection once per
 * factory. On request it returns a delegate bound to a given instance. Callers get null for an
 * unknown tag and must cast the returned object to the delegate type that matches the property.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace SyraLin.Control
{
	class ControlSetterFactory
	{
		private struct SetterInfo
		{
			public Type DelegateType;
			public MethodInfo Setter;
		}
		
		private Type m_Type;
		private Dictionary<uint, SetterInfo> m_Setter;

		/// <summary>
		/// The tag of a setter is the CRC32 of its property name. Public settable properties of a
		/// type the Set delegates take are used directly; an enum property is set through its
		/// Set&lt;Name&gt;(int) method as SetInt32.
		/// </summary>
		public ControlSetterFactory(Type type)
		{
			m_Type = type;
			m_Setter = new Dictionary<uint, SetterInfo>();
			// If two property names share a CRC, the dictionary keeps the one enumerated last.
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.GetIndexParameters().Length != 0)
					continue;
				SetterInfo info;
				info.Setter = property.GetSetMethod();
				info.DelegateType = GetDelegateType(property.PropertyType);
				// Also covers read-only properties and properties of unlisted types. For a
				// property Mode, a public SetMode(int) is looked up; if none exists, the property
				// is skipped.
				if (info.Setter == null || info.DelegateType == null)
				{
					info.Setter = type.GetMethod("Set" + property.Name, new Type[] { typeof(int) });
					info.DelegateType = typeof(SetInt32);
				}
				if (info.Setter != null)
				{
					m_Setter[SyraLin.Math.Base.Crc32.FromString(property.Name)] = info;
				}
			}
		}

		/// <summary>
		/// Matches exact types only, so derived or nullable types return null and fall back to
		/// Set&lt;Name&gt;(int).
		/// </summary>
		private static Type GetDelegateType(Type valueType)
		{
			if (valueType == typeof(bool)) return typeof(SetBoolean);
			if (valueType == typeof(int)) return typeof(SetInt32);
			if (valueType == typeof(uint)) return typeof(SetUInt32);
			if (valueType == typeof(float)) return typeof(SetSingle);
			if (valueType == typeof(string)) return typeof(SetString);
			if (valueType == typeof(SyraLin.Math.Vector2)) return typeof(SetVector2);
			if (valueType == typeof(SyraLin.Math.Vector3)) return typeof(SetVector3);
			if (valueType == typeof(SyraLin.Math.Vector4)) return typeof(SetVector4);
			if (valueType == typeof(SyraLin.Math.CoordinateSystem)) return typeof(SetCoordinateSystem);
			if (valueType == typeof(SyraLin.Sound.Identifier)) return typeof(SetSoundIdentifier);
			return null;
		}
		
		public object GetSetter(uint tag, object instance)
		{
			SetterInfo info;
			if(!m_Setter.TryGetValue(tag, out info))
			{
				return null;
			}
			// CreateDelegate throws if the method's signature cannot bind to the chosen delegate
			// type.
			return Delegate.CreateDelegate(info.DelegateType, instance, info.Setter);
		}
	}
}
