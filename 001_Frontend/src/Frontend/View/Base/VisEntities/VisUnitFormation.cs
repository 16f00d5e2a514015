/*
 * Shows one unit type as a group of VisUnit instances, placed at the formation offsets from the
 * unit's static data and parented under a given node. Mesh, shadow, animation and rotation calls
 * are forwarded to every unit in the group. The class listens to the story event manager and shows
 * a buffed effect on the parent node while the unit type is in the currently buffed set. Dispose
 * removes the units, the effect and the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Math;

namespace Frontend.View.Base.VisEntities
{
	/// <summary>
	/// VisUnitFormation
	/// </summary>
	public class VisUnitFormation
	{
		#region Member

		private GameStaticData.MDUnit m_MDUnit;
		private List<VisUnit> m_Units;
		private VisEffect m_EffectBuffed = null;
		private SyraLin.Scene.Node m_ParentNode = null;
		private BaseView m_View = null;

		#endregion

		#region Construction

		public VisUnitFormation(BaseView _view, Vector3 _positionWorld, int _iMDUnitId, SyraLin.Scene.Node _parentNode)
		{
			try
			{
				m_View = _view;
				m_ParentNode = _parentNode;

				m_Units = new List<VisUnit>();

				m_MDUnit = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType)_iMDUnitId);
				var list = m_MDUnit.Visuals.GetFormationOffsets((float)m_MDUnit.ShapeWidth, (float)m_MDUnit.ShapeHeight);
				for (var i = 0; i < list.Count; i++)
				{
					// Each offset is in grid units and is scaled by the view's grid resolution;
					// the unit's grid node is then moved under the parent node.
					VisUnit unit = new VisUnit(_view, Vector3.Zero, list[i] * _view.GridResolution, _iMDUnitId);
					unit.GridNode.ReparentNode(new SyraLin.Scene.DefaultNodeLink(m_ParentNode));
					m_Units.Add(unit);
				}
			}
			catch (Exception e)
			{
				// Wraps any construction failure with the unit id and whether a view was given,
				// and keeps the original exception as the inner one.
				throw new Exception(string.Format("MDUnitId: {0}  View: {1}", _iMDUnitId, m_View != null), e);
			}

			// Applies the current buff state once before subscribing, so the formation starts out
			// correct without waiting for an event.
			UpdateStoryEventBuffs();
			Application.Instance.StoryEventManager.StoryEventChanged += StoryEventManager_StoryEventChanged;
		}

		/////////////////////////////////////////////////////////////////////////////////

		private void StoryEventManager_StoryEventChanged()
		{
			UpdateStoryEventBuffs();
		}

		/////////////////////////////////////////////////////////////////////////////////

		private void UpdateStoryEventBuffs()
		{
			if (Application.Instance.StoryEventManager.CurrentlyBuffedUnits.Contains(m_MDUnit.Id))
			{
				AddBuffedEffect();
			}
			else
			{
				RemoveBuffedEffect();
			}
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			foreach (var visUnit in m_Units)
			{
				visUnit.Dispose();
			}

			m_Units.Clear();
			// After Dispose the unit list is null, so the forwarding methods must not be called
			// again.
			m_Units = null;
			RemoveBuffedEffect();
			Application.Instance.StoryEventManager.StoryEventChanged -= StoryEventManager_StoryEventChanged;
		}

		#endregion

		#region Public methods

		public void SetMesh(GameStaticData.MDMeshInfo _meshInfo)
		{
			foreach (var visUnit in m_Units)
			{
				visUnit.SetMesh(_meshInfo);
			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		public void SetShadow(string _shadowDecal, float _scaleX, float _scaleY, bool _isRecruitmentEntity = false)
		{
			foreach (var visUnit in m_Units)
			{
				visUnit.SetShadow(_shadowDecal, _scaleX, _scaleY, _isRecruitmentEntity);
			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		public void PlayAnimationLoop(uint _tag, float _crossFadeDuration = 0, float _animStart = float.MinValue, bool _randomizeStartPos = false)
		{
			foreach (var visUnit in m_Units)
			{
				visUnit.PlayAnimationLoop(_tag, _crossFadeDuration, _animStart, _randomizeStartPos);
			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		public void SetRotation(Quaternion _rotation)
		{
			foreach (var visUnit in m_Units)
			{
				visUnit.Rotation = _rotation;
			}
		}

		#endregion

		#region Effects

		public void AddBuffedEffect()
		{
			// Only one buffed effect exists at a time, so repeated buff updates do nothing while
			// it is present.
			if (m_EffectBuffed == null)
			{
				m_EffectBuffed = new VisEffect(m_View.Scene, m_View.SoundScene, m_MDUnit.Visuals.Effects.BuffedEffect, m_ParentNode, 0, false);
				m_EffectBuffed.PlayPhase(CRCs.Effect.PhasePrepare, 0, 0, (bool _bIsRollback) =>
				{
				});
			}
		}

		public void RemoveBuffedEffect()
		{
			if (m_EffectBuffed != null)
			{
				// The effect is disposed and the field cleared only when PlayPhase invokes this
				// callback. Until then m_EffectBuffed stays set, and AddBuffedEffect does not
				// create a new effect.
				Action<bool> changedCallback =
					delegate(bool _bIsRollback)
					{
						m_EffectBuffed.Dispose();
						m_EffectBuffed = null;
					};
				m_EffectBuffed.PlayPhase(CRCs.Effect.PhaseImpact, 0, 0, changedCallback);
			}
		}
		#endregion

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
