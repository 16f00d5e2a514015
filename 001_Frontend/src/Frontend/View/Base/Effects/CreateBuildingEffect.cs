using System.Collections.Generic;
using Frontend.UI;
using GameStateServer;
using GameStaticData;
using SyraLin.Sound;
using Frontend.View.Base;
using Frontend.View.Base.VisEntities;
using Frontend.View.TerrainDecalSystem;
using GameState;
using Frontend.UI.Windows;
using SyraLin.Math;
using SyraLin.Scene;
using Frontend.DataExtensions;
using System;
using SimulationShared.Combat;

namespace Frontend.View.Base.Effects
{
	/// <summary>
	/// Base for all create effects.
	/// </summary>
	public class CreateBuildingEffect : ViewEffect<BaseView>, IPositionWorld
	{
		#region IPositionWorld

        public Vector3 PositionWorld
        {
            get { return m_PositionWorld; }
            set
            {
                // The event fires only on a real change, so setting the same position again
                // notifies no one.
                if (m_PositionWorld == value)
                    return;

                m_PositionWorld = value;

                if (PositionWorldChanged != null)
                    PositionWorldChanged();
            }
        }

        public event Changed PositionWorldChanged;

        private Vector3 m_PositionWorld;

        #endregion

		#region Members

		/// <summary>
		/// Data id for the currently set building.
		/// </summary>
		private int m_MDBuildingId;
	
		/// <summary>
		/// The building's mesh.
		/// </summary>
		private VisMesh<BaseView> m_Mesh;
        /// <summary>
		/// The building's modifyable mesh.
		/// </summary>
		private VisModifyableMesh<BaseView> m_ModifyableMesh;
		/// <summary>
		/// ParticleSystem attached to the building object.
		/// </summary>
		private VisEffect m_BuildingEffect;
        /// <summary>
		/// ParticleSystem attached to the building grid nodes when they are valid.
		/// </summary>
		private VisEffect m_GridEffectValid;
        /// <summary>
		/// ParticleSystem attached to the building grid nodes when they are invalid.
		/// </summary>
		private VisEffect m_GridEffectInValid;
		/// <summary>
		/// ParticleSystem attached to the building after it's finished.
		/// </summary>
		private VisEffect m_SelectEffect;
		/// <summary>
		/// Current building's effect.
		/// </summary>
		private MDBuildingEffectPaths m_BuildingEffectPaths;

		/// <summary>
		/// Range decal for attacking buildings.
		/// </summary>
		private TerrainDecal m_RangeDecal;
		/// <summary>
		/// Base decal for this building.
		/// </summary>
		private TerrainDecal m_Decal;
        /// <summary>
        /// Indicates if current building is a wall.
        /// </summary>
        private bool m_bIsWall;

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="_view">The current base view.</param>
		public CreateBuildingEffect( BaseView _view )
			: base( _view )
		{
			// Neither flag is read anywhere in the shown class; Start and Stop only set them.
			IsStarted = false;
			IsStopping = false;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Dispose. Cleanup, free memory and unregister from managers.
		/// </summary>
		public override void Dispose()
		{
			// Every resource is nulled after disposal, so later calls that check for null skip it
			// instead of touching a disposed object.
			if ( m_ModifyableMesh != null )
				m_ModifyableMesh.Dispose();
			m_ModifyableMesh = null;
			if ( m_Mesh != null )
				m_Mesh.Dispose();
			m_Mesh = null;
			if ( m_GridEffectValid != null )
				m_GridEffectValid.Dispose();
			m_GridEffectValid = null;
			if ( m_GridEffectInValid != null )
				m_GridEffectInValid.Dispose();
			m_GridEffectInValid = null;
			if ( m_BuildingEffect != null )
				m_BuildingEffect.Dispose();
			m_BuildingEffect = null;
			if ( m_SelectEffect != null )
				m_SelectEffect.Dispose();
			m_SelectEffect = null;
			
			// The range decal is not disposed right away; it shrinks to zero over 0.2 s and fades
			// out over 0.15 s, and the fade destroys it. The field is cleared at once so this
			// effect no longer controls the decal.
			if ( m_RangeDecal != null )
			{
				// full fade-in and shrink-in to remove the range decal
				m_RangeDecal.AddEffect( new TerrainDecalSystem.Effects.ScaleEffect( m_RangeDecal.Size, Vector4.Zero, 0.2f, float.MinValue, 1 ) );
				m_RangeDecal.AddEffect( new TerrainDecalSystem.Effects.FadeEffect( 1f, 0f, 0.15f, float.MinValue, 1 ) { DestroyDecal = true } );
				m_RangeDecal = null;
			}
			if ( m_Decal != null )
			{
				m_Decal.Dispose();
				m_Decal = null;
			}

			// Base disposal comes last because it clears View and raises Disposed after the
			// resources here are released.
			base.Dispose();
		}

		/// <summary>
		/// Updates the building data depending on given building id.
		/// </summary>
		/// <param name="_mdBuildingId">The new building to set.</param>
		public void UpdateBuilding( int _mdBuildingId )
		{
			// The id is stored even when no building data is found, so later calls in GetMesh and
			// CreateRangeDecal look up that same id.
			m_MDBuildingId = _mdBuildingId;
			var currentBuilding = MDMain.Instance.Buildings.GetById( m_MDBuildingId );
			if ( currentBuilding != null )
			{
                m_bIsWall = currentBuilding.IsDefWall();
                // load new building effects
                m_BuildingEffectPaths = MDMain.Instance.Base.BuildingEffects.GetByKey(currentBuilding.Shape);
                // Spawners get only a ground decal and no mesh, so Intersects relies on the
                // decal's grid cell for them.
                if (currentBuilding.IsDefSpawner())
                {
                    MDTerrainObject decalData = MDMain.Instance.Base.SpawnHatch;
                    // No decal is created when the decal path is empty.
                    if (!string.IsNullOrEmpty(decalData.Decal))
                    {
                        // A decal from an earlier call is replaced here without being disposed.
                        m_Decal = new TerrainDecal(View.MainDecalSystem, View, PositionWorld, decalData.Decal, TerrainDecalSortOrder.Ground);
                        m_Decal.SetInstanceData(TerrainDecal.InstanceDataShadow);
                    }
                }
                else
                {
                    // replace mesh object
                    MDMeshInfo meshData = GetMesh();
                    if (meshData != null)
                    {
                        // The picking box covers the building's grid footprint. Example: a 2x3
                        // shape at grid resolution r gives a box of (2 r.X, r.Y, 3 r.Z).
                        var shape = VisBuilding.GetShapeOffset(currentBuilding.Shape);
                        // Meshes that already exist are reused and given new content, so repeated
                        // calls, such as for walls on every move, do not create new scene objects.
                        if (m_ModifyableMesh != null)
                        {
                            m_ModifyableMesh.SetMesh(meshData.FileName, meshData.SkeletonFileName);
                            m_ModifyableMesh.CreatePickingBox(View.GridResolution * new Vector3(shape.X, 1.0f, shape.Y));
                            // Color transfer has to be enabled for the green and red tint in
                            // SetMeshTintColor to show.
                            m_ModifyableMesh.SetMeshParameter(CRCs.EnableColorTransfer, true);
                            m_ModifyableMesh.PlayAnimationLoop(CRCs.Animation.Idle[0]);
                            // The modifiable mesh holds the first idle frame, while the plain mesh
                            // keeps looping the idle animation.
                            m_ModifyableMesh.PauseAnimation();
                            m_Mesh.SetMesh(meshData);
                            m_Mesh.CreatePickingBox(View.GridResolution * new Vector3(shape.X, 1.0f, shape.Y));
                            m_Mesh.PlayAnimationLoop(CRCs.Animation.Idle[0]);
                        }
                        else
                        {
                            m_ModifyableMesh = new VisModifyableMesh<BaseView>(View, PositionWorld);
                            m_ModifyableMesh.SetMesh(meshData.FileName, meshData.SkeletonFileName);
                            m_ModifyableMesh.CreatePickingBox(View.GridResolution * new Vector3(shape.X, 1.0f, shape.Y));
                            m_ModifyableMesh.SetMeshParameter(CRCs.EnableColorTransfer, true);
                            m_ModifyableMesh.PlayAnimationLoop(CRCs.Animation.Idle[0]);
                            m_ModifyableMesh.PauseAnimation();
                            m_Mesh = new VisMesh<BaseView>(View, PositionWorld);
                            m_Mesh.SetMesh(meshData);
                            m_Mesh.CreatePickingBox(View.GridResolution * new Vector3(shape.X, 1.0f, shape.Y));

                            m_Mesh.PlayAnimationLoop(CRCs.Animation.Idle[0]);

                        }
                    }

                    // Mud is a neutral terrain object and gets a ground decal in addition to any
                    // mesh.
                    if (currentBuilding.IsNeutTerrainMud())
                    {
                        MDTerrainObject decalData = MDMain.Instance.Base.Mud;
                        if (!string.IsNullOrEmpty(decalData.Decal))
                        {
                            m_Decal = new TerrainDecal(View.MainDecalSystem, View, PositionWorld, decalData.Decal, TerrainDecalSortOrder.Ground);
                            m_Decal.SetInstanceData(TerrainDecal.InstanceDataShadow);
                        }
                    }
                }
			}

			// Runs even when the building is unknown, and CreateRangeDecal then reads a null
			// building.
			this.CreateRangeDecal();
		}

		/// <summary>
		/// Start this effect at the given world position.
		/// </summary>
		/// <param name="_worldPosition">The world position to start.</param>
		public void Start( Vector3 _worldPosition )
		{
			// Grid effects from an earlier start are detached but not disposed before new ones
			// replace them.
			IsStarted = true;
			if ( m_GridEffectValid != null )
				m_GridEffectValid.Detach();
			if ( m_GridEffectInValid != null )
				m_GridEffectInValid.Detach();
			if ( m_SelectEffect != null )
				DeselectEntity();
			
			// Without effect paths no grid effects are created, and the SetPosition call below
			// then dereferences null grid effects.
			if ( m_BuildingEffectPaths != null )
			{
				// create grid effect when valid
				m_GridEffectValid = new VisEffect( View.Scene, View.SoundScene, m_BuildingEffectPaths.OnGridValid, PositionWorld, 5000 );
				m_GridEffectValid.SchedulePhase( CRCs.Effect.PhasePrepare, 1 );
				// int.MaxValue keeps the perform phase scheduled for as long as the placement
				// lasts.
				m_GridEffectValid.SchedulePhase( CRCs.Effect.PhasePerform, int.MaxValue );
				// create grid effect when invalid
				m_GridEffectInValid = new VisEffect( View.Scene, View.SoundScene, m_BuildingEffectPaths.OnGridInvalid, PositionWorld, 5000 );
				m_GridEffectInValid.SchedulePhase( CRCs.Effect.PhasePrepare, 1 );
				m_GridEffectInValid.SchedulePhase( CRCs.Effect.PhasePerform, int.MaxValue );

				if ( m_ModifyableMesh != null )
				{
					// create building effect
					if ( m_BuildingEffect == null )
						m_BuildingEffect = new VisEffect( View.Scene, View.SoundScene, m_BuildingEffectPaths.OnFingerCreate, new System.Collections.Generic.List<SyraLin.Scene.Node> { m_Mesh.GridNode, m_ModifyableMesh.Node, m_Mesh.MeshNode }, 5000 );
					m_BuildingEffect.Attach();
					m_BuildingEffect.PlayPhase( CRCs.Effect.PhasePrepare, 0f );
					m_BuildingEffect.SchedulePhase( CRCs.Effect.PhasePerform, int.MaxValue );
				}
			}
			// Positioning happens last so the newly created effects are moved together with the
			// meshes.
			SetPosition( _worldPosition );
		}

		/// <summary>
		/// Sets the current world position of the building.
		/// </summary>
		/// <param name="_worldPosition">The current world position.</param>
		public void SetPosition( Vector3 _worldPosition )
		{
			// The grid effects are used without null checks, so this method needs Start to have
			// created them first.
			PositionWorld = _worldPosition;

			// update grid effect
			m_GridEffectValid.SetWorldPosition( _worldPosition );
			m_GridEffectInValid.SetWorldPosition( _worldPosition );
			
			// update building effect
			if ( m_ModifyableMesh != null )
			{
				m_ModifyableMesh.PositionWorld = _worldPosition;
				m_Mesh.PositionWorld = _worldPosition;
			}

			// update range decal
			if ( m_RangeDecal != null )
				m_RangeDecal.PositionWorld = _worldPosition;
			if ( m_Decal != null )
				m_Decal.PositionWorld = _worldPosition;

			// Walls are rebuilt on every move because their mesh asset set depends on the grid
			// position (see GetMesh), which matches them to the neighbouring walls.
			if(m_bIsWall)
			{
				this.UpdateBuilding(this.m_MDBuildingId);
			}
		}

		/// <summary>
		/// Stops this effect.
		/// </summary>
		public void Stop()
		{
			// The grid and building effects are used without null checks, so Stop needs a
			// completed Start first.
			IsStopping = true;
			// use building position to play last impact effect
			m_GridEffectValid.SetWorldPosition( PositionWorld );
			m_GridEffectInValid.SetWorldPosition( PositionWorld );
			if ( m_ModifyableMesh != null )
			{
				m_ModifyableMesh.PositionWorld = PositionWorld;
				m_Mesh.PositionWorld = PositionWorld;
			}
			// play and auto detach grid effect
			m_GridEffectInValid.Detach();
			// The valid grid effect plays its impact and detaches itself once the phase completes.
			m_GridEffectValid.PlayPhase( CRCs.Effect.PhaseImpact, 0f, 0f, _bIsRollback => m_GridEffectValid.Detach() );
			// play and select building effect
			if ( m_BuildingEffect != null )
				m_BuildingEffect.PlayPhase( CRCs.Effect.PhaseImpact, 0f, 0f, _bIsRollback => { SelectEntity(); m_BuildingEffect.Detach(); } );
		}

		/// <summary>
		/// Sets the current grid effect decal.
		/// </summary>
		/// <param name="_bIsValid">Determines whether the decal is valid or not.</param>
		public void SetValidDecal( bool _bIsValid )
		{
			// Exactly one grid effect stays attached, and the mesh tint follows the same validity.
			if ( _bIsValid )
			{
				m_GridEffectValid.Attach();
				m_GridEffectInValid.Detach();
				SetMeshTintColor(true);
			}
			else
			{
				m_GridEffectValid.Detach();
				m_GridEffectInValid.Attach();
				SetMeshTintColor(false);
			}
		}

		/// <summary>
		/// Selects the entity by playing the building effect once.
		/// </summary>
		public void SelectEntity()
		{
			// If paths are missing and no select effect exists yet, the else branch dereferences
			// null.
			if ( m_SelectEffect == null && m_BuildingEffectPaths != null )
				m_SelectEffect = new VisEffect( View.Scene, View.SoundScene, m_BuildingEffectPaths.Selected, PositionWorld, 5000 );
			else
				m_SelectEffect.SetWorldPosition( PositionWorld );
			m_SelectEffect.Attach();
			// The phase is reset so that selecting again replays the effect from the beginning.
			m_SelectEffect.ResetPhase();
			m_SelectEffect.SchedulePhase( CRCs.Effect.PhasePrepare, 1 );
			m_SelectEffect.SchedulePhase( CRCs.Effect.PhasePerform, int.MaxValue );
		}

		/// <summary>
		/// Deselects the previously selected enactment of this building.
		/// </summary>
		public void DeselectEntity()
		{
			if ( m_SelectEffect != null )
				m_SelectEffect.PlayPhase( CRCs.Effect.PhaseImpact, 0f, 0f, _bIsRollback => m_SelectEffect.Detach() );
		}

		public bool Intersects(SyraLin.Math.Ray _worldRay)
		{
			if (m_ModifyableMesh != null)
			{
				// A hit on either mesh's picking box counts as a hit on the building.
				return m_ModifyableMesh.PickingBoxVolume.Intersects(_worldRay) || m_Mesh.PickingBoxVolume.Intersects(_worldRay);
			}
			// For buildings shown only as a decal, a hit means the ray meets ground height 0 in
			// the same grid cell as the building; with neither mesh nor decal there is never a
			// hit.
			return m_Decal != null && View.ConvertToGridPosition(View.GetWorldPositionFromRay(_worldRay, 0f)) == View.ConvertToGridPosition(PositionWorld);
		}

		/// <summary>
		/// Tints the building mesh depending on whether it can be placed at the current position.
		/// </summary>
		private void SetMeshTintColor( bool _bCanplace )
		{
			if ( m_ModifyableMesh == null ) return;
			// The red and green transfer channels get swapped magnitudes: 41/192 when the spot is
			// valid and 192/41 when it is not. Alpha stays 0.
			Vector4 tintColor = new Vector4(41f / 255f, 0f / 255f, 0f / 255f, 0f); //Red
			Vector4 tintColor2 = new Vector4(0f / 255f, 192f / 255f, 0f / 255f, 0f); //Green
			Vector4 tintColor3 = new Vector4(192f / 255f, 0f / 255f, 0f / 255f, 0f); //Red
			Vector4 tintColor4 = new Vector4(0f / 255f, 41f / 255f, 0f / 255f, 0f); //Green

			if ( _bCanplace )
			{
				m_ModifyableMesh.SetMeshParameter( CRCs.ColorTransferRed, tintColor );
				m_ModifyableMesh.SetMeshParameter( CRCs.ColorTransferGreen, tintColor2 );
			}
			else
			{
				m_ModifyableMesh.SetMeshParameter( CRCs.ColorTransferRed, tintColor3 );
				m_ModifyableMesh.SetMeshParameter( CRCs.ColorTransferGreen, tintColor4 );
			}
		}

		/// <summary>
		/// Returns the current mesh data.
		/// </summary>
		/// <returns></returns>
		private MDMeshInfo GetMesh()
		{
            var currentBuilding = MDMain.Instance.Buildings.GetById(m_MDBuildingId);
			// If the building id is unknown, currentBuilding is null here and the lookup throws.
			var currentUnit = MDMain.Instance.Units.GetByKey(currentBuilding.Unit);
			// special handling of nuclear plants
            if( currentBuilding.IsNuclearPowerPlant() )
            {
				// The number of fuel rod slots in use is capped at the maximum, so the mesh grade
				// never exceeds the slot count.
				int maximumGrades = this.View.GameBase.GetMaxFuelRodSlots();
				int bestPossibleGrade = System.Math.Min(this.View.GameBase.GetAmountFuelRodSlots(), maximumGrades);
				return currentBuilding.GetMesh(0, this.View.AssetType, EMeshState.Default, bestPossibleGrade );
            }

            if (currentUnit.Visuals.AssetSets.Count > 0)
            {
				int headquartersLevel = this.View.GameBase.GetHeadquartersLevel();
				// The Y grid coordinate is negated before the asset set index is computed.
				// Example: grid (4, 7) becomes (4, -7).
				return currentBuilding.GetMesh(headquartersLevel, this.View.AssetType, EMeshState.Default, VisBuilding.CalculateAssetSetIndex(this.View, currentUnit, this.View.ConvertToGridPosition(PositionWorld) * new IntVector2(1, -1)));
            }

		    var headquartersLvl = this.View.GameBase.GetHeadquartersLevel();
		    return currentBuilding.GetMesh(headquartersLvl, this.View.AssetType, EMeshState.Default, 0);
		}

		/// <summary>
		/// Creates the range decal when this effect is instructed to attack buildings.
		/// </summary>
		public void CreateRangeDecal()
		{
			// The range decal is created only once per effect, even if the building changes later.
			if ( m_RangeDecal == null )
			{
				var building2 = MDMain.Instance.Buildings.GetById( m_MDBuildingId );
				var currentUnit = MDMain.Instance.Units.GetByKey( building2.Unit );
                // Only weapons whose range starts at 0 and is greater than 0 get a range decal;
                // minimum-range weapons get none.
                if (currentUnit != null && currentUnit.Weapon != null && currentUnit.Weapon.AttackRangeMin == 0 && currentUnit.Weapon.AttackRangeMax > 0)
				{
					m_RangeDecal = new TerrainDecal( View.MainDecalSystem, View, PositionWorld, MDMain.Instance.Base.Icons.RangeDecal, TerrainDecalSortOrder.Top );
					m_RangeDecal.SetInstanceData( TerrainDecal.InstanceDataNoShadow );
					// The rectangle spans ±range cells in X and Z. Example: range 5 with grid
					// resolution (2, _, 3) gives (-10, -15, 10, 15).
					var size = new Vector4( -1, -1, 1, 1 ) * (float)currentUnit.Weapon.AttackRangeMax * new Vector4( View.GridResolution.X, View.GridResolution.Z, View.GridResolution.X, View.GridResolution.Z );
					// The decal grows from zero to full size over 0.2 s and fades in over 0.15 s,
					// the reverse of the removal in Dispose.
					m_RangeDecal.AddEffect( new TerrainDecalSystem.Effects.ScaleEffect( Vector4.Zero, size, 0.2f, float.MinValue, 1 ) );
					m_RangeDecal.AddEffect( new TerrainDecalSystem.Effects.FadeEffect( 0f, 1f, 0.15f, float.MinValue, 1 ) );
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Effect has been started already or not.
		/// </summary>
		private bool IsStarted
		{ set; get; }

		/// <summary>
		/// Effect is stopping.
		/// </summary>
		private bool IsStopping
		{ set; get; }

		#endregion
	}
}
