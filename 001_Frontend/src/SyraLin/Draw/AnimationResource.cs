/*
 * Loads one animation file through Manager.Load and hands the parsed AnimationData to registered
 * callbacks. The load callback does not parse the data itself: it queues an AnimationJob on the
 * ResourceManager, so parsing happens later when ResourceManager.ExecuteUpdates runs that job. The
 * job stores the result in m_Animation, calls every stored user, then reports completion so the
 * manager's pending animation count drops by one.
 */
using System.IO;
using SyraLin.Skeletalanimation;
using SyraLin.Storage;
using System.Collections.Generic;

namespace SyraLin.Draw
{
	internal class AnimationResource
	{
		protected struct AnimationUser
		{
			private ResourceManager.AnimationLoaded m_Loaded;

			private object m_Context;

			public AnimationUser(ResourceManager.AnimationLoaded loaded, object context)
			{
				m_Loaded = loaded;
				m_Context = context;
			}

			public void Update(AnimationData _animation)
			{
				m_Loaded(_animation, m_Context);
			}
		}

		protected class AnimationJob : ResourceManager.IResourceUpdateJob
		{
			private AnimationResource m_Resource;

			private SyraLin.Storage.IMemoryBlock m_Data;

			public AnimationJob(AnimationResource resource, IMemoryBlock _data)
			{
				m_Resource = resource;
				m_Data = _data;
			}

			public void Execute(SyraLin.Display.IDevice device)
			{
				using (BinaryReader reader = new BinaryReader(m_Data.GetStream()))
				{
					string basePath = Manager.GetBasePath(m_Resource.m_Path);
					m_Resource.m_Animation = new AnimationData(basePath, reader);
				}

				// The memory block is disposed as soon as it has been parsed. After that, stored
				// users get the data, and FinishLoading clears the user list when DevelopMode is
				// off.
				m_Data.Dispose();

				m_Resource.UpdateAllUsers();
				m_Resource.FinishLoading();
			}
		}
		protected ResourceManager m_Manager;
		protected string m_Path;
		protected AnimationData m_Animation;
		protected List<AnimationUser> m_User;

		public AnimationResource(string path, ResourceManager manager)
		{
			m_Path = path;
			m_Manager = manager;
			Manager.Load(path, AnimationLoaded);
		}

		/// <summary>
		/// A caller that arrives before the data exists is stored and called later by
		/// UpdateAllUsers. A caller that arrives afterwards is answered at once, and it is not
		/// stored unless DevelopMode is on.
		/// </summary>
		public void AddUser(ResourceManager.AnimationLoaded loaded, object context)
		{
			if (m_Animation == null || m_Manager.DevelopMode)
			{
				if (m_User == null)
				{
					m_User = new List<AnimationUser>();
				}
				m_User.Add(new AnimationUser(loaded, context));
			}
			if (m_Animation != null)
			{
				loaded(m_Animation, context);
			}
		}

		protected void UpdateAllUsers()
		{
			if (m_User != null)
			{
				foreach (AnimationUser user in m_User)
				{
					user.Update(m_Animation);
				}
			}
		}

		private void FinishLoading()
		{
			m_Manager.AnimationResourceDone();
			if (!m_Manager.DevelopMode)
			{
				m_User = null;
			}
		}

		protected void AnimationLoaded(string _sourcePath, IMemoryBlock _data)
		{
			if (_data != null)
			{
				m_Manager.AddResourceUpdateJob(new AnimationJob(this, _data));
				return;
			}
			// When no data comes back, the manager's animation request count is still decremented
			// before the exception is thrown.
			FinishLoading();
			throw new System.NullReferenceException("No Animation Data: " + (_sourcePath ?? "(null)"));
		}
	}
}
