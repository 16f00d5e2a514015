using System;
using System.Runtime.CompilerServices;
using SyraLin.Display;
using SyraLin.Math;
using SyraLin.Math.Base;
using SyraLin.Scene;
using SyraLin.Skeletalanimation;
using SyraLin.Storage;

namespace SyraLin.Draw
{
	/// <summary>
	/// Evaluate system action.
	/// </summary>
	public class AnimateSystemAction : INodeAction, IAnimationAction
	{
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			ResetBonesTag();
		}

		internal static void VersionChangeRestart()
		{
			InitBonesTag();
		}

		internal static void VersionChangeInit()
		{
			AkStubFunc();
			InitBonesTag();
		}

		public event EventHandler OnAnimationLoaded;

		private EventHandler OnExecuted;
		
		/// <summary>
		/// Tag for the bone matrix array
		/// </summary>
		private static uint s_BonesTag = Crc32.FromString("SKBones");

		/// <summary>
		/// The animated node.
		/// </summary>
		private AnimatedMeshNode m_Node = null;

		/// <summary>
		/// The scene.
		/// </summary>
		protected Scene m_Scene;

		/// <summary>
		/// The animation data.
		/// </summary>
		protected AnimationData m_AnimationData;

		/// <summary>
		/// Whether locators were requested
		/// </summary>
		protected bool m_UseLocators;

		/// <summary>
		/// The controller.
		/// </summary>
		protected Skeletalanimation.Controller m_Controller;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AnimateSystemAction"/> class.
		/// </summary>
		/// <param name="scene">Scene.</param>
		/// <param name="_sSkeletonPath">Skeleton path.</param>
		/// <param name="_resourceManager">Resource manager.</param>
		public AnimateSystemAction( Scene scene, String _sSkeletonPath, ResourceManager _resourceManager )
		{
			m_Scene = scene;
			// The controller is created before the load request, because the load callback can run
			// synchronously inside LoadAnimation when the data is already cached and it writes
			// m_Controller.Data.
			m_Controller = new Skeletalanimation.Controller(m_Scene);

			// The callback fires once the data is ready, or at once if this path was already
			// loaded.
			_resourceManager.LoadAnimation(_sSkeletonPath, new ResourceManager.AnimationLoaded(OnAnimationDataLoaded));
		}

		/// <summary>Animation data has been loaded.</summary>
		/// <param name="_data">The loaded animation data.</param>
		/// <param name="_context">Context.</param>
		private void OnAnimationDataLoaded( AnimationData _data, object _context )
		{
			m_AnimationData = _data;
			m_Controller.Data = _data;
			// A node added before the data arrived is remembered only so its locator-linked
			// children can be placed once; the reference is then dropped.
			if (m_Node != null)
			{
				m_Node.UpdateLocatorLinkedChilds();
				m_Node = null;
			}
			
			if (OnAnimationLoaded != null)
				OnAnimationLoaded(this, EventArgs.Empty);
		}

		/// <summary>
		/// Gets the animation locator slot.
		/// </summary>
		/// <returns>The animation locator slot.</returns>
		/// <param name="tag">Tag.</param>
		public int GetAnimationLocatorSlot( uint tag )
		{
			// Returns -1 both while the data is still loading and when the skeleton has no joint
			// with this tag, so callers should retry after the data has loaded.
			if (m_AnimationData == null)
				return -1;
			int slot = m_AnimationData.Skeleton.FindJoint(tag);
			if (slot == -1)
				return -1;
			// Locator updates in Execute are switched on only once a valid slot has been handed
			// out.
			m_UseLocators = true;
			return slot;
		}

		/// <summary>
		/// Gets the animation locator position.
		/// </summary>
		/// <returns>The animation locator position.</returns>
		/// <param name="slot">Slot.</param>
		public Matrix GetAnimationLocatorPosition(int slot)
		{
			if (m_Controller != null)
				return m_Controller.GetJointPosition(slot);
			return Matrix.Identity;
		}
		
		/// <summary>
		/// Add post processing to the controller.
		/// </summary>
		public void AddPostProcessing(JointPostProcessing processing)
		{
			m_Controller.AddPostProcessing(processing);
		}
		
		#region IAction implementation
		
		/// <summary>
		/// Gets the animation data.
		/// </summary>
		public AnimationData AnimationData
		{
			get { return m_AnimationData; }
		}
		
		/// <summary>
		/// Sets the controller root node.
		/// </summary>
		/// <param name="node">Node.</param>
		public void SetBlendTree(BlendTreeNode node)
		{
			m_Controller.RootNode = node;
		}
		
		/// <summary>
		/// Gets the blend tree.
		/// </summary>
		public BlendTreeNode Node
		{
			get { return m_Controller.RootNode; }
		}
		/// <summary>
		/// Gets a value indicating whether this instance is ready.
		/// </summary>
		/// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
		public bool IsReady
		{
			get { return m_AnimationData != null; }
		}

		/// <summary>
		/// Adds to node.
		/// </summary>
		/// <param name="node">Node.</param>
		public void AddToNode(SyraLin.Scene.Node node)
		{
			// Once the data has loaded, the node is not recorded, because OnAnimationDataLoaded
			// has already run and would never clear it.
			if (!IsReady)
			{
				if (node is AnimatedMeshNode)
					m_Node = node as AnimatedMeshNode;
			}
		}

		/// <summary>
		/// Removes from node.
		/// </summary>
		/// <param name="node">Node.</param>
		public void RemoveFromNode(SyraLin.Scene.Node node)
		{
		}

		/// <summary>
		/// Execute the specified node.
		/// </summary>
		/// <param name="node">Node.</param>
		public ActionResult Execute(SyraLin.Scene.Node node)
		{
			// Until the controller is ready, nothing is written to the node and OnExecuted is not
			// raised.
			if (m_Controller != null && m_Controller.IsReady)
			{
				// Mixing must come before Transpose so that the palette handed to the shader
				// reflects this frame's blend.
				m_Controller.MixDown();
				m_Controller.Transpose();
				((Node)node).SetInstanceData(s_BonesTag, m_Controller.ShaderSkinningPalette);
				if (m_UseLocators)
					((AnimatedMeshNode)node).UpdateLocatorLinkedChilds();
				if (OnExecuted != null)
					OnExecuted(null, EventArgs.Empty);
			}
			return ActionResult.None;
		}

		/// <summary>
		/// Nodes the excluded.
		/// </summary>
		/// <param name="node">Node.</param>
		public void NodeExcluded(SyraLin.Scene.Node node)
		{
		}

		/// <summary>
		/// Nodes the included.
		/// </summary>
		/// <param name="node">Node.</param>
		public void NodeIncluded(SyraLin.Scene.Node node)
		{
		}
		#endregion

		public static void ResetBonesTag()
		{
			// While the tag is zero, Execute stores the palette under tag 0 until InitBonesTag
			// restores it.
			s_BonesTag = 0u;
		}

		public static void InitBonesTag()
		{
			s_BonesTag = Crc32.FromString("SKBones");
		}

		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		public static void AkStubFunc()
		{
			Frontend.VersionManager.ResetCounter++;
		}
	}
}
