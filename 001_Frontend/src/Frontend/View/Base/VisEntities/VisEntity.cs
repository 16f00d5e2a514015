/*
 * Positions a grid-based entity's mesh in the world and drives its selection effect and shadow
 * decal. UpdatePosition turns the grid cell and shape size into a world position centred on the
 * footprint. The world-position change handler turns the world position back into a grid cell and
 * raises an entity-level notification. The selection effect is created once, then detached and
 * reattached across highlight changes. DisposeVisuals releases both the effect and the decal.
 */
using System;
using System.Linq;
using SyraLin.Math;
using Frontend.View.Base.VisEntities;
using Frontend.View.TerrainDecalSystem;
using GameStaticData;

namespace Frontend.View.Base.VisEntities
{
	public abstract class VisEntity : VisMesh<BaseView>
	{
		Changed<VisEntity> EntityPositionChanged;
		
		public VisEntity(EEntityType _type, BaseView _view, IntVector2 _positionGrid):
		base(_view, Vector3.Zero)
		{
			PositionGrid = _positionGrid;

			Type = _type;
			
			// The handler is hooked up only after the caller's grid position is stored, so later
			// world moves are what recompute it.
			PositionWorldChanged += OnPositionWorldChanged;
		}
		
		void OnPositionWorldChanged()
		{
			// The grid Y axis runs opposite to world Z, so the converted cell has its Y flipped to
			// match UpdatePosition.
			PositionGrid = View.ConvertToGridPosition(PositionWorld) * new IntVector2(1, -1);
			
			if (EntityPositionChanged != null)
			{
				EntityPositionChanged(this);
			}
		}

		public void UpdatePosition()
		{
			float halfXSize = ShapeWidth * 0.5f * View.GridResolution.X;
			float halfYSize = ShapeHeight * 0.5f * View.GridResolution.Z;
			
			// The position is offset by half the footprint to centre the mesh: grid (2,3) with
			// resolution 1 and a 2x1 shape gives world (3, 0, -3.5).
			PositionWorld = new Vector3((PositionGrid.X * View.GridResolution.X) + halfXSize, 0, 
			                            -(PositionGrid.Y * View.GridResolution.Z) - halfYSize);
		}

		Frontend.View.TerrainDecalSystem.TerrainDecal m_ShadowDecal;
		
		public override void DisposeVisuals()
		{
			// Own visuals are released before the base class disposes its own.
			if (m_ShadowDecal != null)
			{
				m_ShadowDecal.Dispose();
				m_ShadowDecal = null;
			}
			
			if (m_SelectEffect != null)
			{
				m_SelectEffect.Dispose();
				m_SelectEffect = null;
			}
			
			base.DisposeVisuals();
		}
		
		public virtual void SetMesh(MDMeshInfo _meshInfo)
		{
			SetMesh(_meshInfo, GetSortOrderBaseEffect(EBaseEffectSortOrder.EffectSet));
		}
		
		bool m_HasHighlight;
		VisEffect m_SelectEffect;
		
		public virtual void SelectEntity()
		{
			if (m_SelectEffect == null)
			{
				string selectEffectName = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_1x1).Selected;

				// Any footprint larger than one cell in either direction uses the 2x2 effect.
				if (ShapeWidth > 1 || ShapeHeight > 1)
				{
					selectEffectName = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_2x2).Selected;
				}

				m_SelectEffect = new VisEffect(View.Scene, View.SoundScene, selectEffectName,  GridNode);
			}
			else
			{
				m_SelectEffect.Attach();
			}
			
			// The phase is reset before scheduling, so a reselect starts again from the prepare
			// phase.
			m_SelectEffect.ResetPhase();
			m_SelectEffect.SchedulePhase(CRCs.Effect.PhasePrepare, 1);
			m_SelectEffect.SchedulePhase(CRCs.Effect.PhasePerform, int.MaxValue);
		}
		
		public virtual void DeselectEntity()
		{
			if (m_SelectEffect != null)
			{
				m_SelectEffect.ResetPhase();
				// The effect is detached after the impact phase ends rather than disposed, so
				// SelectEntity can reattach it.
				m_SelectEffect.PlayPhase(CRCs.Effect.PhaseImpact,0f, 0f, (bool _bIsRollback) =>
				{
					m_SelectEffect.Detach();
				}
				);
			}
		}

		public void SetShadow(string decal, float _scaleX, float _scaleY, bool _isRecruitmentEntity = false)
		{
			// Any previous shadow is removed first, so a null or empty decal leaves the entity
			// with no shadow.
			if (m_ShadowDecal != null)
			{
				m_ShadowDecal.Dispose();
				m_ShadowDecal = null;
			}
			
			if (string.IsNullOrEmpty(decal))
			{
				return;
			}
			
			// Resolution 2, scale 1 and width 2 give a half size of 1.3 per cell, so the decal
			// spans -2.6 to 2.6 on X.
			float halfXSize = View.GridResolution.X * 1.3f * _scaleX / 2;
			float halfYSize = View.GridResolution.Z * 1.3f * _scaleY / 2;
			
			if (!_isRecruitmentEntity)
			{
				// Adding the grid row to the shadow sort order layers the shadows by row.
				m_ShadowDecal = new Frontend.View.TerrainDecalSystem.TerrainDecal(View.MainShadowDecalSystem, View, GridNode, decal, TerrainDecalSortOrder.Shadow + PositionGrid.Y, true);
				m_ShadowDecal.Size = new Vector4(-halfXSize * ShapeWidth, -halfYSize * ShapeHeight,
			                                 halfXSize * ShapeWidth, halfYSize * ShapeHeight);
				m_ShadowDecal.Color = new Vector4(1.0f,0.0f,0.0f,1.0f);
			}
		}

		public EEntityType Type { get; protected set; }
		public int ShapeWidth { get; set; }
		public int ShapeHeight { get; set; }

		public bool HasHighlight
		{
			set
			{
				// Setting the current value does nothing, which avoids replaying the effect.
				if (m_HasHighlight == value)
				{
					return;
				}
				
				m_HasHighlight = value;
				
				// The old effect is always wound down before a new selection starts.
				DeselectEntity();
				
				if (m_HasHighlight)
				{
					SelectEntity();
				}
			}
		}

		IntVector2 m_PositionGrid;
		public IntVector2 PositionGrid
		{
			get
			{
				return m_PositionGrid;
			}
			set
			{
				m_PositionGrid = value;
			}

		}
		public int GetSortOrderBaseEffect(EBaseEffectSortOrder _effectSortOrder)
		{
			return View.GetSortOrderBaseEffect(PositionGrid.X, PositionGrid.Y, _effectSortOrder);
		}
		
		public EUnitType[] GetPreferedTargets()
		{
			// Returns null for other entity types, or when no unit data is present.
			switch (Type)
			{
				case EEntityType.Building:
				{
					VisBuilding visBuilding = this as VisBuilding;
					
					if(visBuilding.MDUnit != null)
					{
						// Collect the unit types that correspond to the preferred targets
						if (visBuilding.MDUnit.UnitCategory == EUnitCategory.Obstacle)
						{
							// Obstacles target every unit whose category has a steamroller damage
							// entry.
							return (from q in MDMain.Instance.Units where visBuilding.MDUnit.SteamrollerCategoryDamage.Keys.Contains(q.UnitCategory) select q.Id).ToArray();
						}
						else
						{
							return (from q in MDMain.Instance.Units where q.UnitCategory == visBuilding.MDUnit.TargetUnitCategory select q.Id).ToArray();
						}
					}
				}
				break;
				
				case EEntityType.SpawnHatch:
				{
					VisSpawner visSpawner = this as VisSpawner;
					
					if(visSpawner.CurrentSupportUnit != null)
					{
						var q = MDMain.Instance;
						MDUnit unit = q.Units.GetByKey((EUnitType)(short)visSpawner.CurrentSupportUnit.MDUnitId);

						return (from query in q.Units where query.UnitCategory == unit.TargetUnitCategory select query.Id).ToArray();

					}
				}
				break;
			}
			
			return null;
		}
		

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
