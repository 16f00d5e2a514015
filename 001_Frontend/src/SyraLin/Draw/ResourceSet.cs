namespace SyraLin.Draw
{
	/// <summary>
	/// A group of resources loaded and kept together: it owns one bit of the manager's resource set
	/// mask, and while Active its textures are kept loaded (ResourceManager.Purge spares them).
	/// </summary>
	public class ResourceSet
	{
		private ResourceManager m_Manager;
		private ulong m_ResourceSetMask;
		private bool m_Active;

		/// <summary>
		/// bForceLoad makes the set active from the start.
		/// </summary>
		public ResourceSet(ResourceManager manager, bool bForceLoad)
		{
			m_Manager = manager;
			m_ResourceSetMask = manager.GetNextResourceSetMask(this);
			Active = bForceLoad;
		}

		public ulong ResourceSetMask
		{
			get { return m_ResourceSetMask; }
		}

		/// <summary>
		/// Activating a purged set reloads its textures.
		/// </summary>
		public bool Active
		{
			get { return m_Active; }
			set
			{
				if (m_Active == value)
					return;

				m_Active = value;
				if (m_Active)
					m_Manager.AddActiveResourceSet(this);
				else
					m_Manager.RemoveActiveResourceSet(this);
			}
		}
	}
}
