using System;
using System.Reflection;
using System.Collections.Generic;

namespace SyraLin.Control
{
	/// <summary>
	/// Creates delegates that bind a stored setter method to a given instance, looked up by tag.
	/// </summary>
	class ControlSetterFactory
	{
		private struct SetterInfo
		{
			public Type DelegateType;
			public MethodInfo Setter;
		}
		
		private Type m_Type;
		private Dictionary<uint, SetterInfo> m_Setter;
		
		public object GetSetter(uint tag, object instance)
		{
			SetterInfo info;
			if(!m_Setter.TryGetValue(tag, out info))
			{
				// Unknown tags yield null rather than throwing.
				return null;
			}
			return Delegate.CreateDelegate(info.DelegateType, instance, info.Setter);
		}
	}
}
