using System.Collections.Generic;

using SyraLin.Display;

namespace SyraLin.Draw
{
	/// <summary>
	/// Registry of the material factories by name; materials of meshes and the game's own
	/// materials are created through it.
	/// </summary>
	public static class MaterialFactory
	{
		private static Dictionary<string, IMaterialFactory> s_Factories = new Dictionary<string, IMaterialFactory>();

		/// <summary>
		/// A factory registered again under the same name replaces the earlier one.
		/// </summary>
		public static void RegisterFactory(IMaterialFactory factory)
		{
			lock (s_Factories)
			{
				s_Factories[factory.Name] = factory;
			}
		}

		/// <summary>
		/// Null when no factory is registered under the name.
		/// </summary>
		public static IMaterial CreateMaterial(IDevice device, string name)
		{
			IMaterialFactory factory;
			lock (s_Factories)
			{
				if (!s_Factories.TryGetValue(name, out factory))
					return null;
			}
			return factory.Create(device);
		}

		public static void VersionChangeReset()
		{
			s_Factories = null;
		}

		public static void VersionChangeRestart()
		{
			s_Factories = new Dictionary<string, IMaterialFactory>();
		}

		public static void VersionChangeInit()
		{
			s_Factories = new Dictionary<string, IMaterialFactory>();
		}
	}
}
