/*
 * Manages the upgrade marker over a building, which is a single effect on the entity's grid node
 * whose texture and animation phases reflect an indicator state. ShowUpgradeMarker moves between
 * states and picks its transition phases from the old and new state together. HideUpgradeMarker
 * plays an exit phase and returns the state to None. AttachAndShow forces the current state to be
 * replayed. The last state shown is stored, and the public overload compares against it to skip
 * repeated calls.
 */
using System;
using SyraLin.Draw;
using GameStaticData;
using Frontend.View;
using SyraLin.Math;
using SyraLin.Scene;

namespace Frontend.View.Base.VisEntities
{
	/// <summary>
	/// VisEntityIndicator
	/// </summary>
	public class VisEntityIndicator
	{
		#region Members

		private VisEntity m_VisEntity = null;
		private VisEffect m_IndicatorEffect = null;
		private MDBuildingEffectPaths m_BuildingEffectPaths = null;
		/// <summary>
		/// Last state shown, where None means no marker is up. It drives both the skip check and
		/// the choice of transition phases.
		/// </summary>
		private EEntityIndicatorType m_IndicatorType = EEntityIndicatorType.None;
		private GameStaticData.EBuildingShape m_eShape;

		#endregion

		#region Public methods

		/// <summary>
		/// One marker effect per entity, on its grid node; it stays detached until
		/// ShowUpgradeMarker sets its texture and phases.
		/// </summary>
		public VisEntityIndicator(BaseView _view, VisEntity _visEntity, GameStaticData.EBuildingShape _shape)
		{
			m_VisEntity = _visEntity;
			Shape = _shape;
			// Effect paths are looked up by building shape, and the marker effect is built from
			// the LevelUpgradeIndicatorPower path.
			m_BuildingEffectPaths = MDMain.Instance.Base.BuildingEffects.GetByKey(_shape);
			m_IndicatorEffect = new VisEffect(_view.Scene, _view.SoundScene, m_BuildingEffectPaths.LevelUpgradeIndicatorPower, _visEntity.GridNode);
			m_IndicatorEffect.Detach();
		}

		public GameStaticData.EBuildingShape Shape
		{
			get { return m_eShape; }
			private set { m_eShape = value; }
		}

		/////////////////////////////////////////////////////////////////////////////////

		public void Dispose()
		{
			if (m_IndicatorEffect != null)
				m_IndicatorEffect.Dispose();

			m_IndicatorEffect = null;
			m_VisEntity = null;
		}

		/////////////////////////////////////////////////////////////////////////////////

		public void AttachAndShow()
		{
			// Only a VisBuilding can show the marker; for any other entity this method does
			// nothing.
			VisBuilding visBuilding = m_VisEntity as VisBuilding;
			if (visBuilding != null)
				ShowUpgradeMarker(visBuilding, m_IndicatorType, true);
		}

		/////////////////////////////////////////////////////////////////////////////////

		public void ShowUpgradeMarker(VisBuilding _visBuilding, EEntityIndicatorType _eIndicatorType)
		{
			ShowUpgradeMarker(_visBuilding, _eIndicatorType, false);
		}

		private void ShowUpgradeMarker(VisBuilding _visBuilding, EEntityIndicatorType _eIndicatorType, bool _bForce)
		{
			// A repeated call with the same state is ignored unless forced.
			if ((m_IndicatorType == _eIndicatorType)
			&& (_bForce == false))
				return;

			// Any state not listed in the switch, such as None, keeps the done icon.
			string buildingIndicator = GameStaticData.MDMain.Instance.Base.Icons.BuildingIndicatorDone;
			switch (_eIndicatorType)
			{
				case EEntityIndicatorType.UpgradesDone:
					buildingIndicator = GameStaticData.MDMain.Instance.Base.Icons.BuildingIndicatorDone;
					break;

				case EEntityIndicatorType.UpgradeAffordable:
				case EEntityIndicatorType.UpgradeWithCurrency:
					buildingIndicator = GameStaticData.MDMain.Instance.Base.Icons.BuildingIndicatorSteel;
					break;
			}

			// The texture path is set before the reset and attach, so the restarted effect shows
			// the chosen icon.
			m_IndicatorEffect.SetEffectParameter(SyraLin.Math.Base.Crc32.FromString("bbIndicator"), SyraLin.Math.Base.Crc32.FromString("TexturePath"), VisEffect.EParameterType.String, "DATA:" + buildingIndicator);
			m_IndicatorEffect.ResetPhase();
			m_IndicatorEffect.Attach();

			// A direct switch between the two upgrade states only changes the looping phase and
			// does not replay the intro: Perform loops for Affordable and Idle loops for
			// WithCurrency.
			if ((m_IndicatorType == EEntityIndicatorType.UpgradeWithCurrency)
			&& (_eIndicatorType == EEntityIndicatorType.UpgradeAffordable))
			{
				m_IndicatorEffect.SchedulePhase(CRCs.Effect.PhasePerform, Int32.MaxValue, 0.0f);
			}
			else if ((m_IndicatorType == EEntityIndicatorType.UpgradeAffordable)
				  && (_eIndicatorType == EEntityIndicatorType.UpgradeWithCurrency))
			{
				m_IndicatorEffect.SchedulePhase(CRCs.Effect.PhaseIdle, Int32.MaxValue, 0.0f);
			}
			else
			{
				// Every other change first plays Impact to close the previous marker, skipped when
				// nothing was shown. It then schedules Prepare once, followed by a looping phase
				// for the two upgrade states.
				if (m_IndicatorType != EEntityIndicatorType.None)
				{
					m_IndicatorEffect.PlayPhase(CRCs.Effect.PhaseImpact, 0.0f, 0.0f, null);
				}

				switch (_eIndicatorType)
				{
					case EEntityIndicatorType.UpgradeAffordable:
						m_IndicatorEffect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0.0f);
						m_IndicatorEffect.SchedulePhase(CRCs.Effect.PhasePerform, Int32.MaxValue, 0.0f);
						break;

					case EEntityIndicatorType.UpgradeWithCurrency:
						m_IndicatorEffect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0.0f);
						m_IndicatorEffect.SchedulePhase(CRCs.Effect.PhaseIdle, Int32.MaxValue, 0.0f);
						break;

					case EEntityIndicatorType.UpgradesDone:
						m_IndicatorEffect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0.0f);
						break;
				}
			}

			m_IndicatorType = _eIndicatorType;
		}

		/////////////////////////////////////////////////////////////////////////////////	

		public void HideUpgradeMarker()
		{
			// Plays an exit phase that matches the shown state: Impact for the upgrade states and
			// Idle2 for done. The effect is not detached here.
			if (m_IndicatorType != EEntityIndicatorType.None)
			{
				switch (m_IndicatorType)
				{
					case EEntityIndicatorType.UpgradeAffordable:
					case EEntityIndicatorType.UpgradeWithCurrency:
						m_IndicatorEffect.PlayPhase(CRCs.Effect.PhaseImpact, 0.0f, 0.0f, delegate(bool bIsRollback) { });
						break;

					case EEntityIndicatorType.UpgradesDone:
						m_IndicatorEffect.PlayPhase(CRCs.Effect.PhaseIdle2, 0.0f, 0.0f, delegate(bool bIsRollback) { });
						break;
				}
				
				// With the state back at None, the next ShowUpgradeMarker of any state skips
				// Impact and starts with Prepare.
				m_IndicatorType = EEntityIndicatorType.None;
			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		public void Detach()
		{
			if (m_IndicatorEffect != null)
				m_IndicatorEffect.Detach();
		}

		/////////////////////////////////////////////////////////////////////////////////

		public void Attach()
		{
			if (m_IndicatorEffect != null)
				m_IndicatorEffect.Attach();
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
