/*
 * Base class for meshes on the combat grid that cover ShapeWidth by ShapeHeight cells. SetPosition
 * and ContainsPosition treat PositionWorld as the centre of that footprint. SetShadow attaches an
 * optional decal sized to the footprint, and DisposeVisuals releases it before the base visuals.
 */
using System;
using SyraLin.Math;
using Frontend.View.TerrainDecalSystem;

namespace Frontend.View.Combat.VisEntities
{
	public abstract class VisEntity : VisMesh<CombatView>
	{
		protected TerrainDecal	m_ShadowDecal;
		
		public VisEntity( EEntityType _type, CombatView _view )
			: base(_view, Vector3.Zero)
		{
			Type = _type;
			PositionWorldOffset = Vector3.Zero;
		}
		
		public virtual void SetMesh( GameStaticData.MDMeshInfo _meshInfo )
		{
			SetMesh( _meshInfo, GetSortOrderBaseEffect( ECombatEffectSortOrder.EffectSet ) );
		}
		
		public void SetPosition ( Vector3 _worldPosition )
		{
			// The given position is the footprint's corner; adding half the shape on each axis
			// (negative on Z) gives the centre. For example, a 2x2 shape with a half grid step of
			// 0.5 is shifted by (1, 0, -1).
			float fWidth = ShapeWidth * View.GridResolutionHalf2D.X;
			float fHeight = ShapeHeight * View.GridResolutionHalf2D.Z;
			
			PositionWorld = _worldPosition + new Vector3( fWidth, 0f, -fHeight ) + PositionWorldOffset;
		}

		public bool ContainsPosition(Vector3 _worldPosition)
		{
			// Inclusive box test reaching half the shape on each side of PositionWorld, matching
			// the centre set by SetPosition.
			return _worldPosition.X >= PositionWorld.X - ShapeWidth * View.GridResolutionHalf2D.X &&
				   _worldPosition.X <= PositionWorld.X + ShapeWidth * View.GridResolutionHalf2D.X &&
				   _worldPosition.Z <= PositionWorld.Z + ShapeHeight * View.GridResolutionHalf2D.Z &&
				   _worldPosition.Z >= PositionWorld.Z - ShapeHeight * View.GridResolutionHalf2D.Z;
		}

		public void SetShadow( string decal, float _scaleX, float _scaleY, GameStaticData.EPlacementLayer layer )
		{
			// Any previous shadow is released first, so an empty decal name simply removes the
			// shadow.
			if( m_ShadowDecal != null ) {
				m_ShadowDecal.Dispose();
				m_ShadowDecal = null;
			}
			
			if( string.IsNullOrEmpty( decal ) ) {
				return;
			}
			
			// Half-extent per cell is 1.3 grid steps times the scale, halved; the decal spans that
			// times the shape on each side of the grid node.
			float fWidth = ((View.GridResolution.X * 1.3f) * _scaleX) / 2;
			float fHeight = ((View.GridResolution.Z * 1.3f) * _scaleY) / 2;
			
			m_ShadowDecal = new TerrainDecal( View.MainShadowDecalSystem, View, GridNode, decal, TerrainDecalSortOrder.Ground, true );
			m_ShadowDecal.Size = new Vector4( -fWidth * ShapeWidth, -fHeight * ShapeHeight, fWidth * ShapeWidth, fHeight * ShapeHeight );

			// Tints the shadow by placement layer; other layers leave the decal's colour
			// unchanged.
			switch (layer) {
				case GameStaticData.EPlacementLayer.Ground: m_ShadowDecal.Color = new Vector4( 1, 0, 0, 1 ); break;
				case GameStaticData.EPlacementLayer.LowAir: m_ShadowDecal.Color = new Vector4( 0, 1, 0, 1 ); break;
				case GameStaticData.EPlacementLayer.HighAir: m_ShadowDecal.Color = new Vector4( 0, 0, 1, 1 ); break;
			}
			
		}
		
		public override void DisposeVisuals()
		{
			if( m_ShadowDecal != null ) {
				m_ShadowDecal.Dispose();
				m_ShadowDecal = null;
			}
			
			base.DisposeVisuals();
		}
		
		public override void OnNextFrame( float _deltaTime )
		{
			base.OnNextFrame( _deltaTime );
		}
		
		public int GetSortOrderBaseEffect( ECombatEffectSortOrder _effectSortOrder )
		{
			// Sort order comes from the current PositionWorld, so SetMesh uses the position at the
			// time of the call.
			return View.GetSortOrderBaseEffect( PositionWorld, _effectSortOrder );
		}
		
		public EEntityType				Type					{ get; protected set;}
		public Vector3					PositionWorldOffset		{ get; protected set;}
		public float					ShapeWidth				{ get; protected set;}
		public float					ShapeHeight				{ get; protected set;}
		public GameStaticData.EBuildingShape	Shape { get; protected set; }

		public GameStaticData.MDMeshInfoCombat MDMeshInfoCombat { get { return MDMeshInfo as GameStaticData.MDMeshInfoCombat; } }
	}
}
