/*
 * Wraps a UI mesh node that is created detached from the scene and can be preloaded with a looping
 * animation and an effect set. The constructor picks an animated or plain node, then waits for the
 * mesh to load. Mesh loading triggers creation of the animation action, and once that is ready the
 * looping clip is attached. IsReady checks the node, animation, effect set and resource manager,
 * and Dispose detaches the actions before releasing the node.
 */
using System;
using SyraLin.Application;
using SyraLin.Draw;
using SyraLin.Draw.FX;
using SyraLin.Math;
using SyraLin.Math.Base;
using SyraLin.Sound;
using SyraLin.Util;
using Magma.NUI.Theme;
using Magma.NUI;

namespace SyraLin.UI
{
	internal class Mesh : IMesh
	{
		#region var

		internal MeshNode m_MeshNode;
		private SyraLin.Draw.Scene m_Scene;
		private AnimateSimpleSystemAction m_AnimationAction;
		private string m_sAnimationName;
		private string m_sMeshPath;
		private EffectSetAction m_EffectSet;
		private string m_sSkeletonPath;

		#endregion

		/// <summary>
		/// An animated node is used only when both animation name and skeleton path are non-empty;
		/// otherwise any animation arguments are ignored and not stored.
		/// </summary>
		public Mesh(string _sMeshPath, SyraLin.Draw.Scene _scene, SyraLin.Sound.Scene _soundScene, string _sSkeletonPath, string _sAnimationName, string _sEffectSetPath)
		{
			m_Scene = _scene;
			bool bPreload = false;
			if (!string.IsNullOrEmpty(_sAnimationName) && !string.IsNullOrEmpty(_sSkeletonPath))
			{
				m_sSkeletonPath = _sSkeletonPath;
				m_sAnimationName = _sAnimationName;
				m_sMeshPath = _sMeshPath;
				m_MeshNode = new AnimatedMeshNode(_scene, _scene.ResourceManager, _sMeshPath);
				bPreload = true;
			}
			else
			{
				m_MeshNode = new MeshNode(_scene, _scene.ResourceManager, _sMeshPath);
			}

			if (!string.IsNullOrEmpty(_sEffectSetPath))
			{
				m_EffectSet = new EffectSetAction(_sEffectSetPath, _scene.ResourceManager, _soundScene, 0);
				bPreload = true;
			}

			// If the mesh is already loaded, the handler runs immediately; otherwise it waits for
			// the event, so the animation and effect setup happens at most once per load.
			if (bPreload)
			{
				if (m_MeshNode.IsMeshLoaded)
				{
					OnMeshLoaded(null, EventArgs.Empty);
				}
				else
				{
					m_MeshNode.OnMeshLoaded += OnMeshLoaded;
				}

			}

			// The node is detached from the scene right after construction, whether or not loading
			// has finished.
			m_MeshNode.RemoveFromScene();
		}

		private void OnMeshLoaded(object sender, EventArgs e)
		{
			if (m_MeshNode != null)
			{
				// The handler unsubscribes itself so a later load event cannot attach the effect
				// set or create a second animation action.
				m_MeshNode.OnMeshLoaded -= OnMeshLoaded;
			}

			// Preloading Animation and effects here
			if (!string.IsNullOrEmpty(m_sAnimationName) && !string.IsNullOrEmpty(m_sSkeletonPath))
			{
				m_AnimationAction = new AnimateSimpleSystemAction(m_Scene, m_sSkeletonPath, m_Scene.ResourceManager);
				if (m_AnimationAction.IsReady)
				{
					OnAnimationLoaded(null, EventArgs.Empty);
				}
				else
				{
					m_AnimationAction.OnAnimationLoaded += OnAnimationLoaded;
				}
			}

			if (m_EffectSet != null)
			{
				m_MeshNode.AddAction(m_EffectSet);
			}
		}

		private void OnAnimationLoaded(object _sender, EventArgs _args)
		{
			m_AnimationAction.OnAnimationLoaded -= OnAnimationLoaded;
			// The clip is selected by the CRC32 of its name, so the name must match how the
			// skeleton's animations are keyed.
			m_AnimationAction.PlayLoop(Crc32.FromString(m_sAnimationName), 0.0f, float.MinValue, false);
			m_MeshNode.AddAction(m_AnimationAction);
		}

		#region IReady-Members

		public bool IsReady
		{
			get
			{
				if (m_MeshNode == null)
				{
					return false;
				}

				if (!m_MeshNode.IsMeshLoaded)
				{
					return false;
				}

				// m_AnimationAction is created only inside OnMeshLoaded, so this check relies on
				// the mesh-loaded test above having passed first.
				if (!string.IsNullOrEmpty(m_sAnimationName) && !string.IsNullOrEmpty(m_sSkeletonPath) && !m_AnimationAction.IsReady)
				{
					return false;
				}

				if (m_EffectSet != null && !m_EffectSet.IsReady)
				{
					return false;
				}

				if (!m_Scene.ResourceManager.ResourceReady)
				{
					return false;
				}

				return true;
			}
		}

		#endregion

		#region IDisposable-Members

		/// <summary>
		/// Actions are removed while m_MeshNode is still set, because their removal goes through
		/// the node.
		/// </summary>
		public void Dispose()
		{
			if (m_AnimationAction != null)
			{
				m_AnimationAction.OnAnimationLoaded -= OnAnimationLoaded;
				m_MeshNode.RemoveAction(m_AnimationAction);
				m_AnimationAction = null;
			}

			if (m_EffectSet != null)
			{
				m_MeshNode.RemoveAction(m_EffectSet);
				m_EffectSet = null;
			}

			if (m_MeshNode != null)
			{
				// This should have been removed by callback
				m_MeshNode.OnMeshLoaded -= OnMeshLoaded;
				m_MeshNode = null;
			}

			m_Scene = null;
		}

		#endregion
	}
}
