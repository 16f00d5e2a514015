/*
 * Shows a spawn hatch building that can display a support unit standing on it. ChangeUnit stores
 * the requested unit, and CreateUnit swaps the displayed formation. The swap disposes the old
 * formation, plays the change effect, builds a formation for the new unit and subscribes to that
 * unit's Changed event, so a change of unit type rebuilds it. Selecting the hatch shows an
 * animated attack range decal, but only for units whose weapon range starts at zero; deselecting
 * shrinks and fades it out. GetMesh returns no mesh, shadow or picking boxes for the hatch itself.
 */
using System;
using System.Collections.Generic;
using GameStaticData;
using SyraLin.Draw;
using Frontend.View.TerrainDecalSystem.Effects;
using SyraLin.Math;

namespace Frontend.View.Base.VisEntities
{
	/// <summary>
	/// VisSpawner
	/// </summary>
	public class VisSpawner : VisBuilding
	{
		#region Member

		private VisEffect m_SpawnEffect = null;
		private VisUnitFormation m_CurrentUnit = null;
		private SupportUnit m_CurrentSupportUnit = null;
		private SupportUnit m_NextUnit = null;
		private TerrainDecalSystem.TerrainDecal m_Decal = null;
		private TerrainDecalSystem.TerrainDecal m_RangeDecal = null;
		/// <summary>
		/// Static data of the displayed unit. OnSupportUnitChanged compares its Id with the support
		/// unit's current MDUnitId.
		/// </summary>
		private MDUnit m_MDUnit = null;
			
		#endregion

		/// <summary>
		/// Creation order of the spawner: the server hands out growing ids, so a later spawner
		/// has a larger id.
		/// </summary>
		public long CreationTime
		{
			// The building id is used when a building backs the spawner, and the NPC unit id
			// otherwise.
			get { return BuildingObject != null ? BuildingObject.Id : UnitObject.Id; }
		}

		#region Construction

		/// <summary>
		/// CTor
		/// </summary>
		/// <param name="_view">View-Reference</param>
		/// <param name="_positionGrid">GridLocation</param>
		/// <param name="building">Building</param>
		public VisSpawner(BaseView _view, IntVector2 _positionGrid, GameState.IBuilding building)
			: base(_view, _positionGrid, building)
		{
			// Both constructors set the type to SpawnHatch and a one-cell shape before positioning
			// and creating visuals.
			this.Type = EEntityType.SpawnHatch;

			this.ShapeWidth = 1;
			this.ShapeHeight = 1;

			this.UpdatePosition();

			this.InitVisuals();
		}

		/// <summary>
		/// CTor
		/// </summary>
		/// <param name="_view">View-Reference</param>
		/// <param name="_positionGrid">GridLocation</param>
		/// <param name="_unit">Unit</param>
		public VisSpawner(BaseView _view, IntVector2 _positionGrid, GameState.INPCUnit _unit)
			: base(_view, _positionGrid, _unit)
		{
			this.Type = EEntityType.SpawnHatch;

			this.ShapeWidth = 1;
			this.ShapeHeight = 1;

			this.UpdatePosition();

			this.InitVisuals();
		}

		#endregion

		#region IDisposable

		public override void Dispose()
		{
			base.Dispose();

			// Frees the formation, decals and effect after base disposal, and unsubscribes from
			// the support unit so it no longer calls back into this spawner.
			if (m_CurrentUnit != null)
			{
				m_CurrentUnit.Dispose();
				m_CurrentUnit = null;
			}

			if (m_Decal != null)
			{
				m_Decal.Dispose();
				m_Decal = null;
			}

			if (m_RangeDecal != null)
			{
				m_RangeDecal.Dispose();
				m_RangeDecal = null;
			}

			if (m_SpawnEffect != null)
			{
				m_SpawnEffect.Dispose();
				m_SpawnEffect = null;
			}

			if (m_CurrentSupportUnit != null)
			{
				m_CurrentSupportUnit.Changed -= OnSupportUnitChanged;
				m_CurrentSupportUnit = null;
			}

			m_MDUnit = null;
			m_NextUnit = null;
		}

		#endregion

		#region Public methods

		public override void InitVisuals()
		{
			base.InitVisuals();

			this.MeshNode = new SyraLin.Draw.Node(this.View.Scene, new SyraLin.Scene.DefaultNodeLink(this.Node), true);

			var data = GameStaticData.MDMain.Instance.Base.SpawnHatch;

			this.CreatePickingBox(new Vector3(this.ShapeWidth, 1, this.ShapeHeight) * this.View.GridResolution);

			if (string.IsNullOrEmpty(data.Decal) == false)
			{
				m_Decal = new TerrainDecalSystem.TerrainDecal(this.View.MainDecalSystem, this.View, this.Node, data.Decal, TerrainDecalSystem.TerrainDecalSortOrder.Ground);
				m_Decal.SetInstanceData(TerrainDecalSystem.TerrainDecal.InstanceDataShadow);
			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		public bool ChangeUnit(SupportUnit _supportUnit)
		{
			// Returns false without doing any work when nothing is shown and nothing is requested,
			// or when the requested unit has the same MDUnitId as the shown one. For example,
			// passing null while a unit is shown gets past this check and clears the formation.
			if ((m_CurrentUnit == null && _supportUnit == null)
				|| (m_CurrentSupportUnit != null && _supportUnit != null && m_CurrentSupportUnit.MDUnitId == _supportUnit.MDUnitId))
			{
				return false;
			}

			m_NextUnit = _supportUnit;
			CreateUnit();
			return true;
		}

		public override void SelectEntity()
		{
			base.SelectEntity();
			ShowRangeDecal(true);
		}

		public override void DeselectEntity()
		{
			base.DeselectEntity();
			ShowRangeDecal(false);
		}

		#endregion

		//////////////////////////////////////////////////////////////////////////

		private void ShowRangeDecal(bool _bShow)
		{
			if( _bShow == true )
			{
				// The decal is built at most once per selection and only while a unit is shown.
				// The unit's weapon must have minimum range 0 and a positive maximum range.
				if (m_RangeDecal == null && m_CurrentUnit != null )
				{
					var mdunit = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType) m_CurrentSupportUnit.MDUnitId);
					if (mdunit != null &&
					    mdunit.Weapon != null &&
					    mdunit.Weapon.AttackRangeMin == 0 && mdunit.Weapon.AttackRangeMax > 0)
					{
						m_RangeDecal = new TerrainDecalSystem.TerrainDecal(this.View.MainDecalSystem, this.View, this.Node, GameStaticData.MDMain.Instance.Base.Icons.RangeDecal, TerrainDecalSystem.TerrainDecalSortOrder.Top);
						m_RangeDecal.SetInstanceData(TerrainDecalSystem.TerrainDecal.InstanceDataNoShadow);

						// Range is in grid cells; for example, maximum range 3 at grid resolution
						// 2 gives a rectangle from -6 to 6 on each axis. The decal scales up from
						// zero and fades in.
						Vector4 size = new Vector4(-1, -1, 1, 1) * (float)mdunit.Weapon.AttackRangeMax * new Vector4(this.View.GridResolution.X, this.View.GridResolution.Z, this.View.GridResolution.X, this.View.GridResolution.Z);
						m_RangeDecal.AddEffect(new ScaleEffect(Vector4.Zero, size, 0.2f, float.MinValue, 1));
						m_RangeDecal.AddEffect(new FadeEffect(0.0f, 1.0f, 0.15f));
					}
				}
			}
			else
			{
				if (m_RangeDecal != null)
				{
					m_RangeDecal.AddEffect(new ScaleEffect(m_RangeDecal.Size, Vector4.Zero, 0.2f, float.MinValue, 1));
					// The field is cleared at once while the shrink and fade still run, so the
					// next selection builds a fresh decal. The fade carries DestroyDecal.
					m_RangeDecal.AddEffect(new FadeEffect(1.0f, 0.0f, 0.15f, float.MinValue, 1) { DestroyDecal = true });
					m_RangeDecal = null;
				}
			}
		}

		private void CreateUnit()
		{
			// The old formation is disposed and its support unit unsubscribed before a new one is
			// built, so at most one formation and one subscription exist.
			if (m_CurrentUnit != null)
			{
				m_CurrentUnit.Dispose();
				m_CurrentUnit = null;
				m_CurrentSupportUnit.Changed -= OnSupportUnitChanged;
				m_CurrentSupportUnit = null;
			}

			if (m_SpawnEffect == null)
			{
				m_SpawnEffect = new VisEffect(View.Scene, this.View.SoundScene, GameStaticData.MDMain.Instance.Base.Effects.SupportChangeEffect, this.Node, 0);
			}

			// The change effect plays on every swap, including when the hatch is being cleared.
			m_SpawnEffect.PlayPhase(CRCs.Effect.PhasePrepare);

			if (m_NextUnit != null)
			{
				m_CurrentUnit = new VisUnitFormation(this.View, Vector3.Zero, m_NextUnit.MDUnitId, this.GridNode);
				m_MDUnit = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType)m_NextUnit.MDUnitId);
				// Mesh and shadow are applied only when both are found; the formation and
				// subscription are kept either way.
				GameStaticData.MDMeshInfo meshInfo = this.m_MDUnit.GetMesh(0, this.View.AssetType, EMeshState.Default, 0);
				GameStaticData.MDAssetShadowDecals shadowDecals = this.m_MDUnit.GetShadowDecals(0, 0);

				if (meshInfo != null && shadowDecals != null)
				{
					if (m_MDUnit.UnitCategory == GameStaticData.EUnitCategory.Vehicle)
					{
						// Seeded by the grid position, so a vehicle on a given hatch always faces
						// the same way, 90 or 270 degrees.
						var random = new SimulationShared.Combat.Math.IntRandom((ulong)PositionGrid.ToInt());
						bool bTurnLeft = (random.Next(2) == 0);
						m_CurrentUnit.SetRotation(Quaternion.FromRotationY(MathTools.DegreesToRadians(bTurnLeft ? 90 : 270)));
					}

					m_CurrentUnit.SetMesh(meshInfo);
					m_CurrentUnit.SetShadow(shadowDecals.Left, 1, 1);
					m_CurrentUnit.PlayAnimationLoop(CRCs.Animation.Idle[0], 0.0f, 0.0f, true);
				}

				m_CurrentSupportUnit = m_NextUnit;
				m_CurrentSupportUnit.Changed += OnSupportUnitChanged;

			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		private void OnSupportUnitChanged()
		{
			// Rebuilds only when the unit type changed. CreateUnit reads m_NextUnit, which is
			// still the same object as m_CurrentSupportUnit, so the rebuild uses the new type.
			if (m_CurrentSupportUnit.MDUnitId != (short)m_MDUnit.Id)
			{
				CreateUnit();
			}
		}

		/////////////////////////////////////////////////////////////////////////////////

		protected override void GetMesh(out GameStaticData.MDMeshInfo _meshInfo, out string _shadowDecal, out List<GameStaticData.MDPickingBox> _lstPickingBoxes)
		{
			// This lookup gives the hatch itself nothing; InitVisuals builds its picking box
			// directly.
			_meshInfo = null;
			_lstPickingBoxes = null;
			_shadowDecal = null;
		}

		#region Properties

		public SupportUnit CurrentSupportUnit { get { return m_CurrentSupportUnit; } }

		#endregion
	}
}
