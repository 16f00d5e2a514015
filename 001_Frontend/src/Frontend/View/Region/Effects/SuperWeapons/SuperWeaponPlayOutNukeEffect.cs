/*
 * Extends the super weapon preview for the nuke by placing a marker above every POI or
 * SuperWeaponNukeSide entity within impact radius of the aim point. Each marker shows whether its
 * target counts as enemy, own or allied. When the aim point moves, the effect re-registers as cell
 * listener on the grid positions in radius, removes markers whose cells dropped out, creates or
 * retypes markers in range, and rescales every marker by distance. The cell callbacks keep markers
 * in step with cells that appear, disappear or change owner. Changes to the own player's alliance
 * or to that alliance's data retype every marker.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Frontend.View.Region.VisEntities;
using Frontend.Data;

using SyraLin.Math;
using SyraLin.Draw;
using SyraLin.Scene;
using SyraLin.Base;
using SyraLin.Network;

using SimulationShared;
using GameState;
using Frontend.DataExtensions;

namespace Frontend.View.Region.Effects.SuperWeapons
{
	public class SuperWeaponPlayOutNukeEffect : SuperWeaponPlayOutEffect, IPositionWorld, ICellListener
	{
		/// <summary>
		/// Keyed by the cell's PositionGrid.ToInt(), so each cell has at most one marker.
		/// </summary>
		private Dictionary<int, TargetEffect> m_WarningEffects = new Dictionary<int, TargetEffect>();
		/// <summary>
		/// Grid positions this effect currently listens to; it starts empty, so the first move and
		/// Dispose have nothing to unregister.
		/// </summary>
		private IEnumerable<IntVector2> m_Positions = new List<IntVector2>();

		private IAlliance m_Alliance;

		public SuperWeaponPlayOutNukeEffect(RegionView _view)
            : base(  _view
                   , GameStaticData.MDMain.Instance.Nuke.VisualsNuke.TargetValidEffect
                   , GameStaticData.MDMain.Instance.Nuke.VisualsNuke.TargetInvalidEffect
                   , GameStaticData.MDMain.Instance.Nuke.VisualsNuke.RangeDecal
                   , (float)GameStaticData.MDMain.Instance.Nuke.ImpactRadius)
		{
			PositionWorldChanged += OnPositionWorldChanged;
			// Listening on the own player catches a switch to another alliance or to none, which
			// the alliance subscription alone cannot see.
			Frontend.Data.DataManager.OwnPlayer.OnChange += OnPlayerChanged;

			m_Alliance = Frontend.Data.DataManager.OwnPlayer.GetAlliance();

			if (m_Alliance != null)
				m_Alliance.OnChange += OnAllianceChanged;
		}

		private void OnAllianceChanged(SyraLin.Network.ChangeReason reason)
		{
			UpdateTargetTypes();
		}

		private void OnPlayerChanged(SyraLin.Network.ChangeReason reason)
		{
			var alliance = Frontend.Data.DataManager.OwnPlayer.GetAlliance();

			// Only a different alliance object moves the subscription from the old alliance to the
			// new one and retypes all markers.
			if (alliance != m_Alliance)
			{
				if (m_Alliance != null)
					m_Alliance.OnChange -= OnAllianceChanged;

				m_Alliance = alliance;

				if (m_Alliance != null)
				{
					m_Alliance.OnChange += OnAllianceChanged;
				}

				UpdateTargetTypes();
			}

		}

		public override void Dispose()
		{
			if (Frontend.Data.DataManager.OwnPlayer != null)
			{
				Frontend.Data.DataManager.OwnPlayer.OnChange -= OnPlayerChanged;
			}

			if (m_Alliance != null)
			{
				m_Alliance.OnChange -= OnAllianceChanged;
				m_Alliance = null;
			}

			// Every registration made in OnPositionWorldChanged is undone here, before the markers
			// are disposed.
			foreach (var p in m_Positions)
			{
				View.RemoveCellListener(p, this);
			}

			foreach (var item in m_WarningEffects)
			{
				item.Value.Dispose();
			}
			m_WarningEffects.Clear();

			base.Dispose();
		}

		/// <summary>
		/// A single marker: a position node at the cell's world position carries a child offset
		/// node one grid unit up, and the visual effect hangs on that child node.
		/// </summary>
		class TargetEffect
		{
			public enum EType
			{
				None,
				Enemy,
				OwnAlliance,
				AlliedAlliance
			}

			private RegionView m_View;
			private VisEffect m_Effect;
			private Cell m_Cell;

			private SyraLin.Draw.Node m_PositionNode;
			private SyraLin.Draw.Node m_OffsetNode;

			private EType m_Type;

			public TargetEffect(RegionView _view, EType _type, Cell _cell)
			{
				m_View = _view;
				m_Cell = _cell;

				m_PositionNode = new SyraLin.Draw.Node(_view.Scene, null, true);
				m_PositionNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(m_Cell.PositionWorld)));

				m_OffsetNode = new SyraLin.Draw.Node(_view.Scene, new DefaultNodeLink(m_PositionNode), true);
				m_OffsetNode.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(new Vector3(0.0f, 1.0f, 0.0f) * _view.GridResolution)));

				// m_Type starts as None, so passing None creates no effect and any other type
				// builds one through the setter.
				Type = _type;
			}

			public void Dispose()
			{
				m_Cell = null;

				if (m_Effect != null)
				{
					m_Effect.Dispose();
					m_Effect = null;
				}

				if (m_PositionNode != null)
				{
					m_PositionNode.RemoveFromScene();
					m_PositionNode = null;
				}
				
				if (m_OffsetNode != null)
				{
					m_OffsetNode.RemoveFromScene();
					m_OffsetNode = null;
				}

				m_View = null;
			}

			public void UpdateScale(Vector3 _positionWorld)
			{
				float dist = Vector3.Distance(_positionWorld, Cell.PositionWorld);

				// The scale is 0.3 at or beyond the impact radius and rises to 1.0 at the centre;
				// with radius 4 and X resolution 10 (40 units), a distance of 10 gives 1 - 0.25 =
				// 0.75, so the scale is 0.3 + 0.525 = 0.825.
				float scale = 0.3f + MathTools.Clamp(1.0f - (dist) / (((float)GameStaticData.MDMain.Instance.Nuke.ImpactRadius) * m_View.GridResolution.X), 0.0f, 1.0f) * 0.7f;
				// The upward offset is rebuilt together with the scale, so the marker stays above
				// its cell while it resizes.
				m_OffsetNode.SetLocalCoordinates(new CoordinateSystem(
					  Matrix.FromScale(Vector3.One * scale) 
					* Matrix.FromTranslation(new Vector3(0.0f, 1.0f, 0.0f) * m_View.GridResolution)
				));
			}

			public Cell Cell { get { return m_Cell; } }

			public EType Type
			{
				get { return m_Type; }
				set
				{
					if (m_Type == value)
						return;

					m_Type = value;

					// None leaves effect null, so the old effect is disposed and nothing replaces
					// it.
					string effect = null;
					switch (m_Type)
					{
					case EType.Enemy: effect = GameStaticData.MDMain.Instance.Nuke.VisualsNuke.TargetEffect; break;
					case EType.OwnAlliance: effect = GameStaticData.MDMain.Instance.Nuke.VisualsNuke.TargetOwnAllianceEffect; break;
					case EType.AlliedAlliance: effect = GameStaticData.MDMain.Instance.Nuke.VisualsNuke.TargetAlliedAllianceEffect; break;
					}

					if (m_Effect != null)
					{
						m_Effect.Dispose();
						m_Effect = null;
					}

					if (!string.IsNullOrEmpty(effect))
					{
						m_Effect = new VisEffect(m_View.Scene, m_View.SoundScene, effect, m_OffsetNode, 333000, false);
						m_Effect.SchedulePhase(CRCs.Effect.PhasePrepare, int.MaxValue, 0.0f, 0.0f);
					}
				}
			}
		}

		void OnPositionWorldChanged()
		{
			foreach (var p in m_Positions)
			{
				// Old listeners are removed first, so only the positions inside the new radius
				// stay registered.
				View.RemoveCellListener(p, this);
			}

			m_Positions = RadialSearch.GetSortedPositions(GameStaticData.MDMain.Instance.Nuke.ImpactRadius, View.ConvertToGridPosition(PositionWorld));
			foreach (var p in m_Positions)
			{
				View.AddCellListener(p, this);
			}

			var current = m_WarningEffects.Keys;
			var newKeys = View.GetEntitiesInRange(m_Positions, EEntityType.POI | EEntityType.SuperWeaponNukeSide);
	
			// ToList copies the stale keys before removal, because removing entries while Except
			// still walks the dictionary's Keys would break the enumeration.
			var deprecated = current.Except(newKeys.Select(p => p.PositionGrid.ToInt())).ToList();
			foreach (var key in deprecated)
			{
				m_WarningEffects[key].Dispose();
				m_WarningEffects.Remove(key);
			}

			// Keys that already exist are only retyped by CreateTargetEffect, not recreated.
			foreach (var p in newKeys)
			{
				CreateTargetEffect(p.Cell);
			}

			// Every marker is rescaled, including those kept from the previous position.
			foreach (var p in m_WarningEffects.Values)
			{
				p.UpdateScale(PositionWorld);
			}
		}

		public void CellAdded(Cell _cell)
		{
			// A marker is made only for a cell that carries a vis entity, because
			// GetTargetEffectType reads that entity.
			if (_cell.VisEntity != null)
			{
				CreateTargetEffect(_cell);
			}
		}

		public void CellRemoved(Cell _cell)
		{
			TargetEffect effect;
			if (m_WarningEffects.TryGetValue(_cell.PositionGrid.ToInt(), out effect))
			{
				effect.Dispose();
				m_WarningEffects.Remove(_cell.PositionGrid.ToInt());
			}
		}

		public void CellOwnerChanged(Cell _cell)
		{
			TargetEffect effect;
			if (m_WarningEffects.TryGetValue(_cell.PositionGrid.ToInt(), out effect))
			{
				effect.Type = GetTargetEffectType(_cell);
			}
		}

		private void CreateTargetEffect(Cell _cell)
		{
			// Each key either gets a new marker, which is scaled right away, or has its existing
			// marker retyped; calling this twice for one cell never creates a duplicate.
			int key = _cell.PositionGrid.ToInt();

			TargetEffect effect;
			if (!m_WarningEffects.ContainsKey(key))
			{
				effect = new TargetEffect(View, GetTargetEffectType(_cell), _cell);
				effect.UpdateScale(PositionWorld);
				m_WarningEffects.Add(key, effect);
			}
			else
			{
				m_WarningEffects[key].Type = GetTargetEffectType(_cell);
			}
		}

		private void UpdateTargetTypes()
		{
            foreach (var e in m_WarningEffects.Values)
			{
				e.Type = GetTargetEffectType(e.Cell);
			}
		}

		private TargetEffect.EType GetTargetEffectType(Cell _cell)
		{
			// A base is classified by its cell's owner. A fort counts as own when the own player
			// owns it and otherwise by its cell's owner. Every other entity type counts as enemy.
			switch (_cell.VisEntity.Type)
			{
			case EEntityType.Base:
			{
				return GetCellOwnerType(_cell);
			}
	
			case EEntityType.Fort:
			{
				VisFort fort = _cell.VisEntity as VisFort;

				if (Frontend.Data.DataManager.OwnPlayer.PlayerId == fort.OwnerPlayerId)
					return TargetEffect.EType.OwnAlliance;

				return GetCellOwnerType(_cell);
			}
			}
			return TargetEffect.EType.Enemy;
		}

		private TargetEffect.EType GetCellOwnerType(Cell _cell)
		{
			// An alliance-owned cell counts as own when it belongs to m_Alliance and as allied
			// when m_Alliance has an Allied relation to the owner. A player-owned cell counts as
			// own only for the own player. NewbieAreaPresentationHack cells use the VisBase's
			// owner with the same rules, and anything else falls through to Enemy.
			switch (_cell.OwnerType)
			{
			case TerritoryCalculator.EOwnerType.Alliance:
			{
				if (m_Alliance != null)
				{
					if (m_Alliance.Id == _cell.OwnerId)
					{
						return TargetEffect.EType.OwnAlliance;

					}
					else if (m_Alliance.AllRelations.Any(r => r.OtherAllianceId == _cell.OwnerId && r.Relation == (int)EAllianceRelation.Allied))
					{
						return TargetEffect.EType.AlliedAlliance;
					}
				}
				break;
			}

			case TerritoryCalculator.EOwnerType.Player:
			{
				// A cell owned by the own player is also reported as OwnAlliance; no separate
				// own-player type exists.
				if (DataManager.OwnPlayer.PlayerId == _cell.OwnerId)
				{
					return TargetEffect.EType.OwnAlliance;
				}

				break;
			}

			case TerritoryCalculator.EOwnerType.NewbieAreaPresentationHack:
			{

				VisBase visBase = _cell.VisEntity as VisBase;
				if (visBase != null)
				{
					switch (visBase.OwnerType)
					{
						case TerritoryCalculator.EOwnerType.Alliance:
						{
							if (m_Alliance != null)
							{
								if (m_Alliance.Id == visBase.OwnerId)
								{
									return TargetEffect.EType.OwnAlliance;
								}
								else if (m_Alliance.AllRelations.Any(r => r.OtherAllianceId == visBase.OwnerId && r.Relation == (int)EAllianceRelation.Allied))
								{
									return TargetEffect.EType.AlliedAlliance;
								}
							}
							break;
						}

						case TerritoryCalculator.EOwnerType.Player:
						{
							if (DataManager.OwnPlayer.PlayerId == visBase.OwnerId)
							{
								return TargetEffect.EType.OwnAlliance;
							}
							break;
						}
					}
				}
				break;
			}

			}

			return TargetEffect.EType.Enemy;
		}
		
		/// <summary>
		/// True when at least one current marker is classified as allied.
		/// </summary>
		public bool HasAlliedAllianceTargets
		{
			get { return m_WarningEffects.Values.Any(e => e.Type == TargetEffect.EType.AlliedAlliance); }
		}

		public bool HasOwnAllianceTargets
		{
			get { return m_WarningEffects.Values.Any(e => e.Type == TargetEffect.EType.OwnAlliance); }
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
