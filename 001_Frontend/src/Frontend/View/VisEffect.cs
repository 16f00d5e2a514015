/*
 * Wraps a MasterAction that is loaded from a path prefixed with "DATA:" and hung on its own draw
 * node, EffectActionNode. The constructors differ only in how that node is placed and which nodes
 * the action gets as reference nodes. Each constructor then calls Init, which creates the action
 * and adds it to the node. The phase methods forward to the action only while the node is
 * attached. Detach and Attach take the node out of the scene and put it back under its remembered
 * parent link, and Dispose removes the action, the node and any helper node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Draw;
using SyraLin.Draw.FX;
using SyraLin.Scene;
using SyraLin.Math;

namespace Frontend.View
{
    public class VisEffect
    {
        /// <summary>
        /// Selects the unboxing cast and the SetProperty overload that SetEffectParameter uses, so
        /// the boxed value must be exactly this type.
        /// </summary>
        public enum EParameterType
        {
            Single,
            Int32,
            UInt32,
            Boolean,
            String,
            Vector2,
            Vector3,
            Vector4,
            CoordinateSystem,
            SoundIdentifier,
        }

        /// <summary>
        /// A child of EffectActionNode that the first two constructors pass as the action's only
        /// reference node. The reference-node constructors leave it null.
        /// </summary>
        private SyraLin.Draw.Node m_EffectActionNodeHelper;

        private SyraLin.Draw.Node m_EffectActionNode;

        private MasterAction m_EffectAction;

        /// <summary>
        /// Captured in Init and refreshed by Detach, so Attach can restore the node under the same
        /// parent.
        /// </summary>
        private INodeLink m_ParentLink;

        private SyraLin.Scene.Scene m_Scene;
        private SyraLin.Sound.Scene m_SoundScene;
        /// <summary>
        /// Set from Init's _removeEffectActionNode argument, which every constructor here passes as
        /// true.
        /// </summary>
        private bool m_bRemoveEffectActionNodeFromScene;

        /// <summary>
        /// Starts as true. While it is false, every phase call is ignored.
        /// </summary>
        private bool m_bIsAttached = true;

        public VisEffect(SyraLin.Draw.Scene _scene, SyraLin.Sound.Scene _soundScene, string _path, INodeLink _nodeLink, bool _forceUpdate = false, int _baseSortOrder = 0, bool _autoDestroy = false)
        {
            EffectActionNode = new SyraLin.Draw.Node(_scene, _nodeLink, true);
            EffectActionNode.ForceUpdate = _forceUpdate;

            // The helper hangs under EffectActionNode through a DefaultNodeLink, so it can only be
            // created after that node exists.
            m_EffectActionNodeHelper = new SyraLin.Draw.Node(_scene, new DefaultNodeLink(EffectActionNode), true);

            Init(_scene, _soundScene, _path, new List<SyraLin.Scene.Node> { m_EffectActionNodeHelper }, _autoDestroy, true, _baseSortOrder);
        }

        public VisEffect(SyraLin.Draw.Scene _scene, SyraLin.Sound.Scene _soundScene, string _path, Vector3 _worldPosition, int _baseSortOrder = 0, bool _forceUpdate = false, bool _forceDraw = false, bool _autoDestroy = false)
        {
            // Created with no parent link, and placed by a translation-only coordinate system that
            // SetWorldPosition can later replace.
            EffectActionNode = new SyraLin.Draw.Node(_scene, null, true);
            EffectActionNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(_worldPosition)));
            EffectActionNode.ForceUpdate = _forceUpdate;
            EffectActionNode.ForceDraw = _forceDraw;

            m_EffectActionNodeHelper = new SyraLin.Draw.Node(_scene, new DefaultNodeLink(EffectActionNode), true);

            Init(_scene, _soundScene, _path, new List<SyraLin.Scene.Node> { m_EffectActionNodeHelper }, _autoDestroy, true, _baseSortOrder);
        }

        /// <summary>
        /// Wraps the single node in a list and forwards to the list constructor. No helper node is
        /// made, so Dispose skips that step.
        /// </summary>
        public VisEffect(SyraLin.Draw.Scene _scene, SyraLin.Sound.Scene _soundScene, string _path, SyraLin.Scene.Node _positionNode, int _baseSortOrder = 0, bool _autoDestroy = false) :
            this(_scene, _soundScene, _path, new List<SyraLin.Scene.Node> { _positionNode }, _baseSortOrder, _autoDestroy)
        {
        }

        public VisEffect(SyraLin.Draw.Scene _scene, SyraLin.Sound.Scene _soundScene, string _path, List<SyraLin.Scene.Node> _referenceNodes, int _baseSortOrder = 0, bool _autoDestroy = false)
        {
            // Created without a parent. The caller's nodes become the action's reference nodes.
            EffectActionNode = new SyraLin.Draw.Node(_scene, null, true);
            //if we reference a node we do not want automtically to treat us as a LOD child event in case we are added to a MovingActor
            EffectActionNode.ForceUpdate = true;

            Init(_scene, _soundScene, _path, _referenceNodes, _autoDestroy, true, _baseSortOrder);
        }

		/// <summary>
		/// Must run after EffectActionNode is assigned, because it reads the node's ParentLink and
		/// adds the action to it. For example, _path "fx/hit" loads "DATA:fx/hit". The reference
		/// list is copied into an array for the action.
		/// </summary>
		private void Init(SyraLin.Draw.Scene _scene, SyraLin.Sound.Scene _soundScene, string _path, List<SyraLin.Scene.Node> _referenceNodes, bool _autoDestroy, bool _removeEffectActionNode, int _baseSortOrder)
		{
			BaseSortOrder = _baseSortOrder;
			m_bRemoveEffectActionNodeFromScene = _removeEffectActionNode;
			m_ParentLink = EffectActionNode.ParentLink;
			m_Scene = _scene;
			m_SoundScene = _soundScene;
			EffectAction = new MasterAction(_scene, m_SoundScene, "DATA:" + _path, Application.Instance.ResManager, _autoDestroy, _referenceNodes.ToArray(), _baseSortOrder);
			EffectActionNode.AddAction(EffectAction);
		}

        /// <summary>
        /// Removes the action from the node before the node leaves the scene, then removes the
        /// helper separately. Every step checks for null and clears its field, so a second call
        /// changes nothing.
        /// </summary>
        public void Dispose()
        {
			if (EffectActionNode != null)
			{
				EffectActionNode.RemoveAction(EffectAction);
			}
            EffectAction = null;

            // Only remove the EffectActionNode if it has not been attached another node, like a Character or CharacterSlot
            if (EffectActionNode != null && m_bRemoveEffectActionNodeFromScene)
            {
                EffectActionNode.RemoveFromScene();
            }
            EffectActionNode = null;

            if (m_EffectActionNodeHelper != null)
            {
                m_EffectActionNodeHelper.RemoveFromScene();
            }
            m_EffectActionNodeHelper = null;

            m_Scene = null;
            m_SoundScene = null;
            m_ParentLink = null;
        }

        /// <summary>
        /// Does nothing if already attached. Otherwise it reparents the node to the link saved by
        /// Detach, or by Init if Detach never ran.
        /// </summary>
        public void Attach()
        {
            if (m_bIsAttached)
            {
                return;
            }
            EffectActionNode.ReparentNode(m_ParentLink);
            m_bIsAttached = true;
        }

        public void Detach()
        {
            if (!m_bIsAttached)
            {
                return;
            }
            // The link is read before RemoveFromScene so Attach can return the node to its current
            // parent.
            m_ParentLink = EffectActionNode.ParentLink;
            EffectActionNode.RemoveFromScene();
            m_bIsAttached = false;
        }

        /// <summary>
        /// Ignored while detached. Otherwise it queues the phase on the action with the given loop
        /// count, blend time and offset.
        /// </summary>
        public void SchedulePhase(uint _phase, int _loopCount = 1, float _blendTime = 0f, float _timeOffset = 0f, Action<bool> _onDestroyed = null)
        {
			if (!m_bIsAttached)
			{
				return;
			}
			EffectAction.SchedulePhase(_phase, _loopCount, _blendTime, _timeOffset, _onDestroyed);
		}

        /// <summary>
        /// Like SchedulePhase, but _getProgress is passed to the action together with the phase.
        /// </summary>
        public void SchedulePhaseControlled(uint _phase, Func<float> _getProgress, int _loopCount = 1, float _blendTime = 0f, float _timeOffset = 0f, Action<bool> _onDestroyed = null)
        {
			if (!m_bIsAttached)
			{
				return;
			}
			EffectAction.SchedulePhaseControlled(_phase, _getProgress, _loopCount, _blendTime, _timeOffset, _onDestroyed);			
		}

        public void ResetPhase()
        {
			if (!m_bIsAttached)
			{
				return;
			}
			EffectAction.ResetPhase();
        }

		/// <summary>
		/// Clears the pending schedule and resets the current phase first, so the new phase is the
		/// only one scheduled, with a loop count of 1.
		/// </summary>
		public void PlayPhase(uint _phase, float _blendTime = 0f, float _timeOffset = 0f, Action<bool> _onDestroyed = null)
		{
			if (!m_bIsAttached)
			{
				return;
			}
			EffectAction.ClearSchedule();
			EffectAction.ResetPhase();
			SchedulePhase(_phase, 1, _blendTime, _timeOffset, _onDestroyed);
		}

		/// <summary>
		/// Same sequence as PlayPhase, passing the progress callback through to
		/// SchedulePhaseControlled.
		/// </summary>
		public void PlayPhaseControlled(uint _phase, Func<float> _getProgress, float _blendTime = 0f, float _timeOffset = 0f, Action<bool> _onDestroyed = null)
		{
			if (!m_bIsAttached)
			{
				return;
			}
			EffectAction.ClearSchedule();
			EffectAction.ResetPhase();
			SchedulePhaseControlled(_phase, _getProgress, 1, _blendTime, _timeOffset, _onDestroyed);
		}

        public void RollbackCurrentPhase()
        {
			if (!m_bIsAttached)
			{
				return;
			}
			EffectAction.RollbackCurrentPhase();
        }

        /// <summary>
        /// Replaces the node's local coordinates with a pure translation, dropping any rotation or
        /// scale set before. Unlike the phase methods, this does not check the attached state.
        /// </summary>
        public void SetWorldPosition(Vector3 _worldPosition)
        {
            EffectActionNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(_worldPosition)));
        }

        /// <summary>
        /// Each case unboxes to one exact type. For example, Single with a boxed int 1 throws
        /// InvalidCastException, so pass 1f instead. Enum values outside the listed cases are
        /// ignored.
        /// </summary>
        public void SetEffectParameter(uint _iNodeHash, uint _iParamHash, EParameterType _eParameterType, System.Object _value)
        {
            switch (_eParameterType)
            {
                case EParameterType.Single:
                    EffectAction.SetProperty(_iNodeHash, _iParamHash, (float)_value);
                    break;
                case EParameterType.Int32:
                    EffectAction.SetProperty(_iNodeHash, _iParamHash, (Int32)_value);
                    break;
                case EParameterType.UInt32:
                    EffectAction.SetProperty(_iNodeHash, _iParamHash, (UInt32)_value);
                    break;
                case EParameterType.Boolean:
                    EffectAction.SetProperty(_iNodeHash, _iParamHash, (bool)_value);
                    break;
                case EParameterType.String:
                    EffectAction.SetProperty(_iNodeHash, _iParamHash, (String)_value);
                    break;
                case EParameterType.Vector2:
                    EffectAction.SetProperty(_iNodeHash, _iParamHash, (Vector2)_value);
                    break;
                case EParameterType.Vector3:
                    EffectAction.SetProperty(_iNodeHash, _iParamHash, (Vector3)_value);
                    break;
                case EParameterType.Vector4:
                    EffectAction.SetProperty(_iNodeHash, _iParamHash, (Vector4)_value);
                    break;
                case EParameterType.CoordinateSystem:
                    EffectAction.SetProperty(_iNodeHash, _iParamHash, (CoordinateSystem)_value);
                    break;
                case EParameterType.SoundIdentifier:
                    EffectAction.SetProperty(_iNodeHash, _iParamHash, (SyraLin.Sound.Identifier)_value);
                    break;
                default:
                    break;
            }
        }

        private MasterAction EffectAction
        {
            get
            {
                return m_EffectAction;
            }
            set
            {
                m_EffectAction = value;
            }
        }

        private SyraLin.Draw.Node EffectActionNode
        {
            get
            {
                return m_EffectActionNode;
            }
            set
            {
                m_EffectActionNode = value;
            }
        }
        
        /// <summary>
        /// Set once in Init and passed to the MasterAction when it is created.
        /// </summary>
        public int BaseSortOrder
        {
            get;
            private set;
        }
	}
}
