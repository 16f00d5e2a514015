/*
 * Places one swappable mesh in a view's scene at a world position and drives its skeletal
 * animation. The constructor builds two scene nodes: GridNode carries the world translation, and
 * Node is linked beneath it. SetMesh attaches the mesh to Node and can add an animation action to
 * the mesh. Animations run on a private sub-timer of the scene timer, so they can be paused
 * without touching the scene clock. When PositionWorld changes, GridNode and the optional picking
 * box are moved to the new position. DisposeVisuals removes the action, the mesh and GridNode.
 */
using SyraLin.Base;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Skeletalanimation;
namespace Frontend.View
{
	public class VisModifyableMesh<T> : VisObject<T> where T : View
	{
		/// <summary>
		/// Sub-timer of the scene timer. Every animation node this class builds reads its time from
		/// this timer, so pausing it freezes them all.
		/// </summary>
		private SubTimer m_AnimationTimer;

		private Node m_GridNode;

		private Node m_Node;

		private ModifyableMeshNode m_MeshNode;

		public Node GridNode
		{
			get
			{
				return this.m_GridNode;
			}
			private set
			{
				this.m_GridNode = value;
			}
		}

		public Node Node
		{
			get
			{
				return this.m_Node;
			}
			private set
			{
				this.m_Node = value;
			}
		}

		public ModifyableMeshNode MeshNode
		{
			get
			{
				return this.m_MeshNode;
			}
			protected set
			{
				this.m_MeshNode = value;
			}
		}

		public AnimateSystemAction SkeletonAnimationAction
		{
			get;
			set;
		}

		public VisModifyableMesh(T _view, Vector3 _positionWorld) : base(_view, _positionWorld)
		{
			// GridNode is the only node that gets the world translation. Node is linked to it, and
			// the mesh is later linked to Node, so both follow it.
			this.GridNode = new Node(this.View.Scene, null, true);
			this.GridNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(this.PositionWorld)));
			this.Node = new Node(this.View.Scene, new SyraLin.Scene.DefaultNodeLink(this.GridNode), true);
			this.m_AnimationTimer = new SubTimer(this.View.Scene.Timer);
			// Keeps GridNode and the picking box in step with every later PositionWorld change.
			this.PositionWorldChanged += this.OnPositionWorldChanged;
		}

		public override void DisposeVisuals()
		{
			base.DisposeVisuals();
			// The action is removed through MeshNode, so it must be detached before MeshNode is
			// removed and set to null.
			if (this.SkeletonAnimationAction != null)
			{
				this.MeshNode.RemoveAction(this.SkeletonAnimationAction);
				this.SkeletonAnimationAction = null;
			}
			if (this.MeshNode != null)
			{
				this.MeshNode.RemoveFromScene();
				this.MeshNode = null;
			}
			if (this.GridNode != null)
			{
				this.GridNode.RemoveFromScene();
				this.GridNode = null;
			}
		}

		public void SetMesh(string _mesh, string _skeletonFileName)
		{
			// A null name leaves the current mesh in place. An empty name removes the current mesh
			// and creates none.
			if (_mesh == null)
			{
				return;
			}
			if (this.SkeletonAnimationAction != null)
			{
				this.MeshNode.RemoveAction(this.SkeletonAnimationAction);
				this.SkeletonAnimationAction = null;
			}
			if (this.MeshNode != null)
			{
				this.MeshNode.RemoveFromScene();
				this.MeshNode = null;
			}
			if (!string.IsNullOrEmpty(_mesh))
			{
				// Mesh and skeleton names are resolved as "DATA:" plus the given name, through the
				// application's resource manager.
				this.MeshNode = new ModifyableMeshNode(this.View.Scene, Application.Instance.ResManager, "DATA:" + _mesh, new SyraLin.Scene.DefaultNodeLink(this.Node), true);
				if (!string.IsNullOrEmpty(_skeletonFileName))
				{
					this.SkeletonAnimationAction = new AnimateSystemAction(this.View.Scene, "DATA:" + _skeletonFileName, Application.Instance.ResManager);
					this.MeshNode.AddAction(this.SkeletonAnimationAction);
				}
			}
		}

		/// <summary>
		/// Needs a mesh already set through SetMesh. The call always passes 0 as the first
		/// argument.
		/// </summary>
		public void SetMeshParameter(uint _tag, object _value)
		{
			this.MeshNode.SetMeshParameter(0, _tag, _value);
		}

		public void PlayAnimationLoop(uint _tag, float _crossFadeDuration = 0f, float _animStart = float.MinValue, bool _randomizeStartPos = false)
		{
			if (this.SkeletonAnimationAction == null || !this.SkeletonAnimationAction.IsReady)
			{
				return;
			}
			// float.MinValue stands for "start now": the clip starts at the animation timer's
			// current time.
			if (_animStart == float.MinValue)
			{
				_animStart = this.m_AnimationTimer.GetTime();
			}
			TimedAnimationBlendTreeNode animationNode = new TimedAnimationBlendTreeNode(this.SkeletonAnimationAction.AnimationData, _tag, this.m_AnimationTimer, _animStart, _randomizeStartPos);
			// With no fade the new clip replaces the blend tree at once. Otherwise the current
			// tree, if there is one, is faded into the new clip over _crossFadeDuration on the
			// same timer.
			if (_crossFadeDuration == 0f)
			{
				this.SkeletonAnimationAction.SetBlendTree(animationNode);
				return;
			}
			BlendTreeNode currentNode = this.SkeletonAnimationAction.Node;
			if (currentNode != null)
			{
				this.SkeletonAnimationAction.SetBlendTree(new TimedCrossFadeBlendTreeNode(currentNode, animationNode, this.m_AnimationTimer, _animStart, _crossFadeDuration));
				return;
			}
			this.SkeletonAnimationAction.SetBlendTree(animationNode);
		}

		public void PauseAnimation()
		{
			if (this.SkeletonAnimationAction == null)
			{
				return;
			}
			// Only the private sub-timer stops, so the scene timer keeps running.
			this.m_AnimationTimer.Pause();
		}

		public void CreatePickingBox(Vector3 _size)
		{
			// The box rests on the local origin rather than being centred on it. For a size of
			// (2,4,2), the centre is (0,2,0) and the half size is (1,2,1), which gives corners
			// (-1,0,-1) and (1,4,1).
			Vector3 center = new Vector3(0f, _size.Y / 2f, 0f);
			Vector3 halfSize = _size / 2f;
			this.PickingBoxVolume = new PickingBoxVolume();
			this.PickingBoxVolume.Add(new BoundingBox(center - halfSize, center + halfSize));
			this.PickingBoxVolume.PositionWorld = this.PositionWorld;
		}

		private void OnPositionWorldChanged()
		{
			Matrix translation = Matrix.FromTranslation(this.PositionWorld);
			// Only GridNode needs the new transform, because Node and the mesh are linked below
			// it.
			this.GridNode.SetLocalCoordinates(new CoordinateSystem(translation));
			if (this.PickingBoxVolume != null)
			{
				this.PickingBoxVolume.PositionWorld = this.PositionWorld;
			}
		}
	}
}
