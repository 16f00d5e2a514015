/*
 * Loads an effect as a MasterAction on a scene node and passes two reference nodes to the action
 * as its source and target. When the action reports that it is initialized, all three nodes are
 * taken out of the scene and the class switches to watching for destruction. IsReady then becomes
 * true. Destruction sets IsReady back to false and raises OnDestroyed. SetParameter forwards typed
 * property values to the action, and Dispose detaches the action and removes the nodes.
 */
using System;
using Magma.NUI;
using SyraLin.Draw.FX;
using SyraLin.Sound;
using SyraLin.Math;

namespace SyraLin.UI
{
	internal class Effect : IEffect
	{
		public bool IsReady { get; private set; }

		public event EventHandler OnDestroyed;
		
		public Effect(string _sEffectPath, SyraLin.Draw.Scene _scene, SyraLin.Sound.Scene _soundScene)
		{
            m_Node = new SyraLin.Draw.Node(_scene, null, true);
            m_ReferenceSourceNode = new SyraLin.Draw.Node(_scene, null, true);
            m_ReferenceTargetNode = new SyraLin.Draw.Node(_scene, null, true);

			// The reference nodes are handed over in source, target order.
			m_Action = new MasterAction(_scene, _soundScene, _sEffectPath, _scene.ResourceManager, false, new SyraLin.Scene.Node[]{m_ReferenceSourceNode,m_ReferenceTargetNode}, 0);

            m_Action.OnInitialized += OnInitialized;
			m_Node.AddAction(m_Action);
		}

		private void OnActionEffectDestroyed(object sender, EventArgs e)
		{
			// Unsubscribing first means a second destroy notification from the same action does
			// not run this handler again.
			m_Action.OnDestroyed -= OnActionEffectDestroyed;
			IsReady = false;
			if (OnDestroyed != null)
				OnDestroyed(this, EventArgs.Empty);
		}

		private void OnInitialized(object sender, EventArgs e)
		{
			m_Node.RemoveFromScene();
			m_ReferenceSourceNode.RemoveFromScene();
			m_ReferenceTargetNode.RemoveFromScene();
			// Initialization is handled only once. OnDestroyed is hooked only now, so a destroy
			// that comes before initialization does not raise OnDestroyed.
			m_Action.OnInitialized -= OnInitialized;
			m_Action.OnDestroyed += OnActionEffectDestroyed;
			IsReady = true;
		}

		public void Dispose()
		{
			m_Node.RemoveAction(m_Action);
			m_Node.RemoveFromScene();
			m_ReferenceSourceNode.RemoveFromScene();
			m_ReferenceTargetNode.RemoveFromScene();
		}

        public void SetParameter(uint _iNodeHash, uint _iPropertyHash, object _value)
		{
			// Matching uses the exact runtime type. A boxed double such as 1.0 throws
			// NotSupportedException, where 1.0f succeeds. A null value throws
			// NullReferenceException at GetType.
			var type = _value.GetType();
			
			if(type == typeof(float))
				m_Action.SetProperty(_iNodeHash, _iPropertyHash, (float)_value);
			else if(type == typeof(int))
				m_Action.SetProperty(_iNodeHash, _iPropertyHash, (int)_value);
			else if(type == typeof(uint))
				m_Action.SetProperty(_iNodeHash, _iPropertyHash, (uint)_value);
			else if(type == typeof(bool))
				m_Action.SetProperty(_iNodeHash, _iPropertyHash, (bool)_value);
			else if(type == typeof(string))
				m_Action.SetProperty(_iNodeHash, _iPropertyHash, (string)_value);
			else if(type == typeof(Vector2))
				m_Action.SetProperty(_iNodeHash, _iPropertyHash, (Vector2)_value);
			else if(type == typeof(Vector3))
				m_Action.SetProperty(_iNodeHash, _iPropertyHash, (Vector3)_value);
			else if(type == typeof(Vector4))
				m_Action.SetProperty(_iNodeHash, _iPropertyHash, (Vector4)_value);
			else if(type == typeof(CoordinateSystem))
				m_Action.SetProperty(_iNodeHash, _iPropertyHash, (CoordinateSystem)_value);
			else
				throw new NotSupportedException("Unsupported property type: " + type);
		}
		
		internal SyraLin.Draw.Node m_Node;
		internal SyraLin.Draw.Node m_ReferenceTargetNode;
		internal SyraLin.Draw.Node m_ReferenceSourceNode;
		internal MasterAction m_Action;
	}
}
