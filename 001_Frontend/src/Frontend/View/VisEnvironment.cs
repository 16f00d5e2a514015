/*
 * Builds and tears down the visible surroundings of a base: a grid terrain with its ground
 * material, two decal systems, background, sky, rubble and decoration meshes, shadow decals, and
 * the cloud and fog scene textures. One of the two create methods computes the base rectangle, the
 * ground rectangle and the camera movement border in grid units, then hands world-space offsets to
 * CreateGroundPlate, which builds every visual. Each create call runs Destroy first, so only one
 * environment exists at a time. Everything loaded goes into a resource set cached per ground
 * visual; Activate and Deactivate toggle that set while keeping the scene objects.
 * OnCameraPositionChanged must be called on camera moves to keep the layered background shifting.
 */
using System;
using System.Collections.Generic;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.ExtensionMethods;
using GameState;
using GameStaticData;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Draw.FX;
using SyraLin.Math;
using SyraLin.Math.Base;
using SyraLin.Scene;
using SyraLin.Terrain;

namespace Frontend.View
{
    public class VisEnvironment
    {
        protected View              	    		m_View;
		protected ResourceSet				    	m_ActiveTerrainResourceSet;
		/// <summary>
		/// Cache of resource sets keyed by ground visual; entries are never removed, so rebuilding
		/// with the same visual reuses its set instead of creating a new one.
		/// </summary>
		protected Dictionary<MDBaseGroundVisuals, ResourceSet>  m_TerrainResourceSets = new Dictionary<GameStaticData.MDBaseGroundVisuals, ResourceSet>();

        protected BaseGround     	    	        m_MainTerrainMaterial;
        protected SyraLin.Terrain.SimpleTerrainSystem   m_MainTerrain;
        protected DecalSystem               	    m_MainDecalSystem;
        protected DecalSystem               	    m_MainShadowDecalSystem;
        protected MeshNode                  	    m_BackgroundMesh;
        protected EffectSetAction                   m_BackgroundMeshEffectSetAction;
        protected MeshNode                          m_BackgroundMeshPart1;
        protected MeshNode                          m_BackgroundMeshPart2;
        protected MeshNode                          m_BackgroundSkyMesh;
        protected MeshNode                          m_BackgroundRubbleTopMesh;
        protected TerrainDecalSystem.TerrainDecal   m_BackgroundRubbleTopShadowDecal;
        protected EffectSetAction                   m_BackgroundRubbleTopMeshEffectSetAction;
        protected MeshNode      	                m_BackgroundRubbleSideMesh;
        protected TerrainDecalSystem.TerrainDecal   m_BackgroundRubbleSide1ShadowDecal;
        protected TerrainDecalSystem.TerrainDecal   m_BackgroundRubbleSide2ShadowDecal;
        protected EffectSetAction                   m_BackgroundRubbleSideMeshEffectSetAction;
		/// <summary>
		/// Decoration meshes attached to deco locators of the background meshes, plus their shadow
		/// decals in the list below; both are disposed and cleared by Destroy.
		/// </summary>
		protected List<VisMesh<View>>				m_BackgroundMeshDeco = new List<VisMesh<View>>();
		protected List<TerrainDecalSystem.TerrainDecal>				m_BackgroundMeshDecoShadowDecals = new List<TerrainDecalSystem.TerrainDecal>();

		protected BoundingRect						m_AreaBase;
		protected BoundingRect						m_AreaGround;
		protected BoundingBox						m_MovementBorder;
		/// <summary>
		/// Ground extent in world units, packed as (top Z, left X, right X, bottom Z); the first
		/// three are pushed ten cells outward beyond the terrain edge.
		/// </summary>
		protected Vector4							m_GroundSize;
		protected Vector3							m_LightScale;
		protected BoundingBox						m_SceneBoundingBox;

        /// <summary>
        /// The light scale is applied to each ground material created later; the scene bounding box
        /// limits the shadow decal system.
        /// </summary>
        public VisEnvironment(View _view, Vector3 _lightScale, BoundingBox _sceneBoundingBox)
        {
            m_View = _view;
			m_LightScale = _lightScale;
			m_SceneBoundingBox = _sceneBoundingBox;
        }

		/// <summary>
		/// Does nothing when no ground plate has been built yet.
		/// </summary>
		public void Activate()
		{
			if (m_ActiveTerrainResourceSet != null)
			{
				m_ActiveTerrainResourceSet.Active = true;
			}
		}

		public void Deactivate()
		{
			if (m_ActiveTerrainResourceSet != null)
			{
				m_ActiveTerrainResourceSet.Active = false;
			}
		}

		/// <summary>
		/// Resolves the area record by the given terrain level id and forwards to the overload that
		/// takes the record.
		/// </summary>
		public void CreatePlayerBase(EBaseGroundType _type, int _baseTerrainLevel, bool _bIsOwnBase, int _width, int _height, Random _rnd)
        {
            CreatePlayerBase(_type, MDMain.Instance.Base.Areas.GetById(_baseTerrainLevel), _bIsOwnBase, _width, _height, _rnd);
      	}

		/// <summary>
		/// The rectangle starts at the area's X1/Y1 corner but uses the passed width and height;
		/// the ground record is looked up by the area's own size instead.
		/// </summary>
		public void CreatePlayerBase(EBaseGroundType _type, MDBaseArea _area, bool _bIsOwnBase, int _width, int _height, Random _rnd)
		{
			Destroy();

			var ground = MDMain.Instance.Base.GetBaseGround(_area.Width, _area.Height);

            m_AreaBase = new BoundingRect(new Vector2(_area.X1, _area.Y1), new Vector2(_width, _height));
            // The ground rectangle starts left of and above the base by the rubble margins, sized
            // from the ground record minus two columns and one row.
            m_AreaGround = new BoundingRect(m_AreaBase.Min - new Vector2(_area.RubbleAreaLeft, _area.RubbleAreaTop), ground.GroundWidth - 2, ground.GroundHeight - 1);

	     	// Grid Y maps to negative world Z, hence the negated Y values in both border corners.
	     	Vector3 movementBorderBox1 = new Vector3(m_AreaBase.Min.X - _area.RubbleAreaLeft, 0, -m_AreaBase.Min.Y);

			Vector3 movementBorderBox2;
		 	// The own base gets two extra rows below it; any other base reserves the configured
		 	// ReserveSizeY rows.
		 	if (_bIsOwnBase)
			{
				movementBorderBox2 = new Vector3(m_AreaBase.Max.X, 0, -(m_AreaBase.Max.Y + 2));
			}
		 	else
			{
				movementBorderBox2 = new Vector3(m_AreaBase.Max.X, 0, -(m_AreaBase.Max.Y + MDMain.Instance.Base.ReserveSizeY));//maximum
			}

			// Each corner is pushed outward: box1 moves left and toward positive Z, box2 right and
			// toward negative Z. With Min (2,3), RubbleAreaLeft 1 and extensions left 1, top 1,
			// box1 goes from (1,0,-3) to (0,0,-2) before scaling by the grid resolution.
			movementBorderBox1 -= new Vector3(ground.MovementBorderExtensionLeft, 0, -ground.MovementBorderExtensionTop);
			movementBorderBox2 += new Vector3(ground.MovementBorderExtensionRight, 0, -ground.MovementBorderExtensionBottom);
			m_MovementBorder = new BoundingBox(movementBorderBox1 * m_View.GridResolution, movementBorderBox2 * m_View.GridResolution);

	        // For player bases the background meshes are anchored at the far corner of the base
	        // rectangle, converted with the same negated-Y mapping.
	        CreateGroundPlate(_area, ground, _type, m_AreaBase.Min.ToVector3X0Y(new Vector3(1, 1, -1)) * m_View.GridResolution, m_AreaBase.Max.ToVector3X0Y(new Vector3(1, 1, -1)) * m_View.GridResolution, _rnd);
		}

        /// <summary>
        /// NPC bases always sit at the grid origin, and the area record is chosen by width alone.
        /// </summary>
        public void CreateNPCBase(EBaseGroundType _type, int _width, int _height, Random _rnd)
        {
			Destroy();

            var area = MDMain.Instance.Base.GetBaseArea(_width);

            m_AreaBase = new BoundingRect(new Vector2(0, 0), new Vector2(_width, _height));
			var ground = MDMain.Instance.Base.GetBaseGround((int)m_AreaBase.Width, (int)m_AreaBase.Height);
            m_AreaGround = new BoundingRect(m_AreaBase.Min - new Vector2(area.RubbleAreaLeft, area.RubbleAreaTop), ground.GroundWidth - 2, ground.GroundHeight - 1);

            Vector3 movementBorderBox1 = new Vector3(m_AreaBase.Min.X - area.RubbleAreaLeft, 0, -m_AreaBase.Min.Y);
			Vector3 movementBorderBox2 = new Vector3(m_AreaBase.Max.X, 0, -(m_AreaBase.Max.Y + MDMain.Instance.Base.ReserveSizeY));

			movementBorderBox1 -= new Vector3(ground.MovementBorderExtensionLeft, 0, -ground.MovementBorderExtensionTop);
			movementBorderBox2 += new Vector3(ground.MovementBorderExtensionRight, 0, -ground.MovementBorderExtensionBottom);
			m_MovementBorder = new BoundingBox(movementBorderBox1 * m_View.GridResolution, movementBorderBox2 * m_View.GridResolution);


			// Unlike player bases, the background anchor is moved along Z by the base height minus
			// the ground's base height, corrected by the top rubble rows.
			Vector3 backgroundMeshOffset = m_AreaBase.Max.ToVector3X0Y(new Vector3(1, 1, -1)) + new Vector3(0, 0, m_AreaBase.Height - (ground.BaseHeight - area.RubbleAreaTop));
		    CreateGroundPlate(area, ground, _type, m_AreaBase.Min.ToVector3X0Y(new Vector3(1, 1, -1)) * m_View.GridResolution, backgroundMeshOffset * m_View.GridResolution, _rnd);
		}

        /// <summary>
        /// Builds every visual and relies on Destroy having cleared the previous ones. Offsets are
        /// already in world units. Meshes and textures are loaded into the resource set of the
        /// chosen ground visual.
        /// </summary>
        private void CreateGroundPlate(MDBaseArea _area, MDBaseGround _ground, EBaseGroundType _groundType, Vector3 _terrainOffset, Vector3 _backgroundMeshOffset, Random _rnd)
        {
            IPlayer ownPlayer = DataManager.OwnPlayer;
            // Without an own player or its extended assets the desert ground is forced. GroundType
            // is set after this check, so it reports the type actually shown.
            if (ownPlayer == null || !ownPlayer.HasExtendedAssets())
            {
                _groundType = EBaseGroundType.NatureDesert;
            }

		    this.GroundType = _groundType;

            var groundVisual = _ground.Visuals.GetByKey(_groundType);

			ResourceSet resourcesFromType;
			if (!m_TerrainResourceSets.TryGetValue(groundVisual, out resourcesFromType))
			{
				resourcesFromType = new ResourceSet(m_View.Scene.ResourceManager, false);
				m_TerrainResourceSets.Add(groundVisual, resourcesFromType);
			}

			// Only one cached set is active at a time; switching deactivates the previous set
			// before activating the new one.
			if (m_ActiveTerrainResourceSet != resourcesFromType)
			{
				if (m_ActiveTerrainResourceSet != null)
				{
					m_ActiveTerrainResourceSet.Active = false;
				}
				m_ActiveTerrainResourceSet = resourcesFromType;
				if (m_ActiveTerrainResourceSet != null)
				{
					m_ActiveTerrainResourceSet.Active = true;
				}
			}

            // Set up grid lines along x axis.
            var cols = new float[_ground.GroundWidth + 1];
            // The first column line sits one cell left of the origin, or RubbleAreaLeft+1 cells
            // left when there is left rubble.
            float x = -m_View.GridResolution.X;
            if (_area.RubbleAreaLeft > 0)
            {
                x *= (_area.RubbleAreaLeft + 1);
            }
            // Example: resolution 2, RubbleAreaLeft 3, GroundWidth 6 gives -8,-6,-4,-2,0,2,4. The
            // edge fix-ups below then make this -7 … 3, so the outer lines are pulled in by half a
            // cell.
            for (int i = 0; i < cols.Length; i++)
            {
                cols[i] = x;
                x += m_View.GridResolution.X;
            }
            cols[0] += m_View.GridResolution.X * 0.5f;
            cols[cols.Length - 1] -= m_View.GridResolution.X * 0.5f;

            // Set up grid lines along y axis.
            var rows = new float[_ground.GroundHeight + 1];
            // Rows run from positive to negative Z, starting RubbleAreaTop+1 cells above the
            // origin when there is top rubble. Only the first row is pulled in by half a cell; the
            // last is left as is.
            float y = m_View.GridResolution.Z;
            if (_area.RubbleAreaTop > 0)
            {
                y *= (_area.RubbleAreaTop + 1);
            }
            for (int i = 0; i < rows.Length; i++)
            {
                rows[i] = y;
                y -= m_View.GridResolution.Z;
            }
            rows[0] -= m_View.GridResolution.Z * 0.5f;

			// Adds the terrain offset to the outer grid lines with a 0.1 margin. Top, left and
			// right are then extended by ten cells, while the bottom (W) is not.
			m_GroundSize = new Vector4(rows[0] + _terrainOffset.Z + 0.1f, cols[0] + _terrainOffset.X - 0.1f, cols[cols.Length - 1] + _terrainOffset.X + 0.1f, rows[rows.Length - 1] + _terrainOffset.Z - 0.1f);
			m_GroundSize.X += 10 * m_View.GridResolution.Z;
			m_GroundSize.Y -= 10 * m_View.GridResolution.X;
			m_GroundSize.Z += 10 * m_View.GridResolution.X;

		    // The terrain is built from the column and row line positions just computed, so the
		    // arrays must be complete before this call.
		    m_MainTerrain = new SimpleTerrainSystem(m_View.Scene, cols, rows);

            m_MainTerrain.SetColorTextureArea(_ground.TextureTopLeft.X, _ground.TextureTopLeft.Y, _ground.TextureBottomRight.X, _ground.TextureBottomRight.Y);

            m_MainTerrainMaterial = (BaseGround)MaterialFactory.CreateMaterial(m_View.Scene.Device, "BaseGround");

		    m_MainTerrainMaterial.SetDiffuseMap(m_View.Scene.ResourceManager, "DATA:" + groundVisual.GroundColorTexture);
		    m_MainTerrainMaterial.SetLightMap(m_View.Scene.ResourceManager, "DATA:" + groundVisual.MainGroundLightTexture);
		    m_MainTerrainMaterial.LightScale = m_LightScale;
            m_MainTerrain.Material = m_MainTerrainMaterial;

			GroundShadow terrainShadowMaterial = (GroundShadow)MaterialFactory.CreateMaterial(m_View.Scene.Device, "GroundShadow");
			GroundDecal terrainDecalMaterial = (GroundDecal)MaterialFactory.CreateMaterial(m_View.Scene.Device, "GroundDecal");
			terrainDecalMaterial.Shadows = true;

            // The offset is set before GenerateVisuals so the generated geometry is placed at the
            // base position.
            m_MainTerrain.Offset = _terrainOffset;
            m_MainTerrain.GenerateVisuals();

            // Shadow decals are projected onto the scene-bounded decal terrain rather than the
            // ground mesh. They draw after the main decals (sort 5 vs 4) and take part in the
            // shadow pass, not the normal-map pass.
            m_MainShadowDecalSystem = new DecalSystem(m_View.Scene, new DecalTerrainSystem(m_SceneBoundingBox));
			m_MainShadowDecalSystem.SortOrder = 5;
			m_MainShadowDecalSystem.DecalMaterial = terrainShadowMaterial;
            m_MainShadowDecalSystem.DisableRenderPass(Material.EPass.NormalMap, true);
            m_MainShadowDecalSystem.EnableRenderPass(Material.EPass.Shadow, true);

            // Main decals carry one extra per-instance element of four 8-bit normalized channels.
            var decalElements = new DecalSystem.DecalInstanceDataElement[1];
            decalElements[0] = new DecalSystem.DecalInstanceDataElement("DATA", Format.R8G8B8A8_UNorm);

            m_MainDecalSystem = new DecalSystem(m_View.Scene, m_MainTerrain, decalElements);
			m_MainDecalSystem.SortOrder = 4;
			m_MainDecalSystem.DecalMaterial = terrainDecalMaterial;

			// The background mesh is the parent of the decoration, part and sky meshes; none of
			// them are created without it.
			if (groundVisual.Asset != null)
            {
                m_BackgroundMesh = new MeshNode(m_View.Scene, m_View.Scene.ResourceManager, "DATA:" + groundVisual.Asset.Mesh.FileName, m_ActiveTerrainResourceSet);
    		    m_BackgroundMesh.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(_backgroundMeshOffset)));
                if (!string.IsNullOrEmpty(groundVisual.Asset.EffectSet))
                {
                    m_BackgroundMeshEffectSetAction = new EffectSetAction("DATA:" + groundVisual.Asset.EffectSet, Application.Instance.ResManager, m_View.SoundScene);
                    m_BackgroundMesh.AddAction(m_BackgroundMeshEffectSetAction);
                }

				// An index is drawn before the loop even when the mesh has no deco locators. The
				// deco list must be non-empty whenever deco locators exist, since it is indexed
				// directly.
				int deco1 = _rnd.NextInRange(0, groundVisual.BackgroundDecoObjects.Count);
				int prevDeco1 = -1;
				foreach (uint crc in groundVisual.Asset.Mesh.Locators.Deco)
                {
                    VisMesh<View> mesh = new VisMesh<View>(m_View, Vector3.Zero);
                    // Each decoration is parented to one deco locator of the background mesh, so
                    // it follows that mesh.
                    mesh.GridNode.ReparentNode(new LocatorNodeLink(m_BackgroundMesh, crc));
                    mesh.SetMesh(groundVisual.BackgroundDecoObjects[deco1].Mesh);
                    mesh.PlayAnimationLoop(CRCs.Animation.Idle[0], 0.0f, 0.0f);
                    m_BackgroundMeshDeco.Add(mesh);
                    if (!string.IsNullOrEmpty(groundVisual.BackgroundDecoObjects[deco1].ShadowDecals.Up))
                    {
                        TerrainDecalSystem.TerrainDecal deco = new TerrainDecalSystem.TerrainDecal(m_MainShadowDecalSystem, m_View, mesh.MeshNode, groundVisual.BackgroundDecoObjects[deco1].ShadowDecals.Up, TerrainDecalSystem.TerrainDecalSortOrder.Shadow);
                        // Half extent of the shadow decal: 1.3 grid cells scaled by the mesh
                        // scale, halved. With resolution 2 and scale 1 that is 1.3 per side. The
                        // 2x2 shape doubles it to 2.6, giving a size of (-2.6, -sizey*2, 2.6,
                        // sizey*2).
                        float sizex = m_View.GridResolution.X * 1.3f * mesh.MDMeshInfo.Scale.X / 2;
                        float sizey = m_View.GridResolution.Z * 1.3f * mesh.MDMeshInfo.Scale.Z / 2;
                        int mul1 = 1;
                        int mul2 = 1;
                        if (groundVisual.BackgroundDecoObjects[deco1].Shape == EBackgroundDecoShape.Square_2x2)
                        {
                            mul1 = 2;
                            mul2 = 2;
                        }
                        Vector4 size = new Vector4(-sizex * mul1, -sizey * mul2, sizex * mul1, sizey * mul2);
                        deco.Size = size;
                        deco.Color = new Vector4(1.0f, 0, 0, 1.0f);
                        m_BackgroundMeshDecoShadowDecals.Add(deco);
                    }
                    // With more than three choices the next index is redrawn until it differs from
                    // the current one, so neighbouring locators never repeat a decoration. With
                    // three or fewer, repeats are allowed.
                    if (groundVisual.BackgroundDecoObjects.Count > 3)
                    {
                        prevDeco1 = deco1;
                        while (deco1 == prevDeco1)
                        {
                            deco1 = _rnd.NextInRange(0, groundVisual.BackgroundDecoObjects.Count);
                        }
                    }
                    else
                    {
                        deco1 = _rnd.NextInRange(0, groundVisual.BackgroundDecoObjects.Count);
                    }
                }

                if (groundVisual.AssetBackgroundPart1 != null)
                {
			        // The parallax parts and the sky hang off a locator of the background mesh
			        // found by the CRC of a fixed name. Their local translation is later changed
			        // by OnCameraPositionChanged.
			        m_BackgroundMeshPart1 = new MeshNode(m_View.Scene, m_View.Scene.ResourceManager, "DATA:" + groundVisual.AssetBackgroundPart1.Mesh.FileName, m_ActiveTerrainResourceSet, new LocatorNodeLink(m_BackgroundMesh, Crc32.FromString("stc_naturesky_loc")), true);

					int deco2 = _rnd.NextInRange(0, groundVisual.BackgroundPart1DecoObjects.Count);
					int prevDeco2 = -1;
					// Same selection and shadow sizing as the main background decorations, but
					// drawn from the Part1 decoration list.
					foreach (uint crc in groundVisual.AssetBackgroundPart1.Mesh.Locators.Deco)
                    {
                        VisMesh<View> mesh = new VisMesh<View>(m_View, Vector3.Zero);
                        mesh.GridNode.ReparentNode(new LocatorNodeLink(m_BackgroundMeshPart1, crc));
                        mesh.SetMesh(groundVisual.BackgroundPart1DecoObjects[deco2].Mesh);
                        mesh.PlayAnimationLoop(CRCs.Animation.Idle[0], 0.0f, 0.0f);
                        m_BackgroundMeshDeco.Add(mesh);
                        if (!string.IsNullOrEmpty(groundVisual.BackgroundPart1DecoObjects[deco2].ShadowDecals.Up))
                        {
                            TerrainDecalSystem.TerrainDecal deco = new TerrainDecalSystem.TerrainDecal(m_MainShadowDecalSystem, m_View, mesh.MeshNode, groundVisual.BackgroundPart1DecoObjects[deco2].ShadowDecals.Up, TerrainDecalSystem.TerrainDecalSortOrder.Shadow);
                            float sizex = m_View.GridResolution.X * 1.3f * mesh.MDMeshInfo.Scale.X / 2;
                            float sizey = m_View.GridResolution.Z * 1.3f * mesh.MDMeshInfo.Scale.Z / 2;
                            int mul1 = 1;
                            int mul2 = 1;
                            if (groundVisual.BackgroundPart1DecoObjects[deco2].Shape == EBackgroundDecoShape.Square_2x2)
                            {
                                mul1 = 2;
                                mul2 = 2;
                            }
                            Vector4 size = new Vector4(-sizex * mul1, -sizey * mul2, sizex * mul1, sizey * mul2);
                            deco.Size = size;
                            deco.Color = new Vector4(1.0f, 0, 0, 1.0f);
                            m_BackgroundMeshDecoShadowDecals.Add(deco);
                        }
                        if (groundVisual.BackgroundPart1DecoObjects.Count > 3)
                        {
                            prevDeco2 = deco2;
                            while (deco2 == prevDeco2)
                            {
                                deco2 = _rnd.NextInRange(0, groundVisual.BackgroundPart1DecoObjects.Count);
                            }
                        }
                        else
                        {
                            deco2 = _rnd.NextInRange(0, groundVisual.BackgroundPart1DecoObjects.Count);
                        }
                    }
                }

			    if (groundVisual.AssetBackgroundPart2 != null)
                {
					m_BackgroundMeshPart2 = new MeshNode(m_View.Scene, m_View.Scene.ResourceManager, "DATA:" + groundVisual.AssetBackgroundPart2.Mesh.FileName, m_ActiveTerrainResourceSet, new LocatorNodeLink(m_BackgroundMesh, Crc32.FromString("stc_naturesky_loc")), true);
                }

                if (groundVisual.AssetSky != null)
                {
					m_BackgroundSkyMesh = new MeshNode(m_View.Scene, m_View.Scene.ResourceManager, "DATA:" + groundVisual.AssetSky.Mesh.FileName, m_ActiveTerrainResourceSet, new LocatorNodeLink(m_BackgroundMesh, Crc32.FromString("stc_naturesky_loc")), true);
                }
            }

            // Rubble meshes only appear when the area actually has rubble on that side and the
            // visual provides an asset. They share the background anchor offset.
            if (_area.RubbleAreaTop > 0 && groundVisual.AssetRubbleTop != null)
            {
                m_BackgroundRubbleTopMesh = new MeshNode(m_View.Scene, m_View.Scene.ResourceManager, "DATA:" + groundVisual.AssetRubbleTop.Mesh.FileName, m_ActiveTerrainResourceSet);
		        m_BackgroundRubbleTopMesh.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(_backgroundMeshOffset)));
                if (!string.IsNullOrEmpty(groundVisual.AssetRubbleTop.EffectSet))
                {
                    m_BackgroundRubbleTopMeshEffectSetAction = new EffectSetAction("DATA:" + groundVisual.AssetRubbleTop.EffectSet, Application.Instance.ResManager, m_View.SoundScene);
                    m_BackgroundRubbleTopMesh.AddAction(m_BackgroundRubbleTopMeshEffectSetAction);
                }

                if (!string.IsNullOrEmpty(groundVisual.ShadowTexture))
                {
                    BoundingRect uvs = groundVisual.ShadowRubbleTopTexture.ToBoundingRect();

                    // The shadow is anchored one cell outside the top-left rubble corner, then
                    // moved right by half its texture width so the decal center lines up with it.
                    Vector3 pos = _terrainOffset - new Vector3((_area.RubbleAreaLeft + 1), 0, -1) * m_View.GridResolution;
                    pos += new Vector3(uvs.Width / 2, 0, 0) * m_View.GridResolution;
                    m_BackgroundRubbleTopShadowDecal = new TerrainDecalSystem.TerrainDecal(m_MainShadowDecalSystem, m_View, pos, groundVisual.ShadowTexture, TerrainDecalSystem.TerrainDecalSortOrder.Shadow);
                    // The texture rectangle is in shadow-texture grid cells; multiplying by half
                    // the grid resolution turns width and height into half extents in world units.
                    m_BackgroundRubbleTopShadowDecal.Size = new Vector4(-uvs.Width, -uvs.Height, uvs.Width, uvs.Height) * new Vector4(m_View.GridResolutionHalf2D.X, m_View.GridResolutionHalf2D.Z, m_View.GridResolutionHalf2D.X, m_View.GridResolutionHalf2D.Z);
                    // Divides by the X grid size to turn cell coordinates into texture
                    // coordinates, swapping the Y ends. Example: cells (0,0)-(4,2) with grid size
                    // 16 give (0, 0.125, 0.25, 0).
                    m_BackgroundRubbleTopShadowDecal.TextureRange = new Vector4(uvs.Min.X, uvs.Max.Y, uvs.Max.X, uvs.Min.Y) / groundVisual.ShadowTextureGridSize.X;
                    m_BackgroundRubbleTopShadowDecal.Color = new Vector4(1.0f, 0, 0, 1.0f);
                }
            }

            if (_area.RubbleAreaLeft > 0 && groundVisual.AssetRubbleSide != null)
            {
                m_BackgroundRubbleSideMesh = new MeshNode(m_View.Scene, m_View.Scene.ResourceManager, "DATA:" + groundVisual.AssetRubbleSide.Mesh.FileName, m_ActiveTerrainResourceSet);
		        m_BackgroundRubbleSideMesh.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(_backgroundMeshOffset)));
                if (!string.IsNullOrEmpty(groundVisual.AssetRubbleSide.EffectSet))
                {
                    m_BackgroundRubbleSideMeshEffectSetAction = new EffectSetAction("DATA:" + groundVisual.AssetRubbleSide.EffectSet, Application.Instance.ResManager, m_View.SoundScene);
                    m_BackgroundRubbleSideMesh.AddAction(m_BackgroundRubbleSideMeshEffectSetAction);
                }

                if (!string.IsNullOrEmpty(groundVisual.ShadowTexture))
                {
                    BoundingRect uvs1 = groundVisual.ShadowRubbleTopTexture.ToBoundingRect();
                    // Starts at the same corner as the top shadow and moves down by half the top
                    // shadow's height, then by half of part 1 to center it.
                    Vector3 pos = _terrainOffset - new Vector3((_area.RubbleAreaLeft + 1), 0, -1) * m_View.GridResolution;
                    pos += new Vector3(0, 0, -uvs1.Height / 2) * m_View.GridResolution;
                    BoundingRect uvs2 = groundVisual.ShadowRubbleSideTexturePart1.ToBoundingRect();
                    pos += new Vector3(uvs2.Width / 2, 0, -uvs2.Height / 2) * m_View.GridResolution;
                    m_BackgroundRubbleSide1ShadowDecal = new TerrainDecalSystem.TerrainDecal(m_MainShadowDecalSystem, m_View, pos, groundVisual.ShadowTexture, TerrainDecalSystem.TerrainDecalSortOrder.Shadow);
                    m_BackgroundRubbleSide1ShadowDecal.Size = new Vector4(-uvs2.Width, -uvs2.Height, uvs2.Width, uvs2.Height) * new Vector4(m_View.GridResolutionHalf2D.X, m_View.GridResolutionHalf2D.Z, m_View.GridResolutionHalf2D.X, m_View.GridResolutionHalf2D.Z);
                    m_BackgroundRubbleSide1ShadowDecal.TextureRange = new Vector4(uvs2.Min.X, uvs2.Max.Y, uvs2.Max.X, uvs2.Min.Y) / groundVisual.ShadowTextureGridSize.X;
                    m_BackgroundRubbleSide1ShadowDecal.Color = new Vector4(1.0f, 0, 0, 1.0f);
                    BoundingRect uvs3 = groundVisual.ShadowRubbleSideTexturePart2.ToBoundingRect();
                    // Part 2 is placed directly below part 1 by moving half of each height along
                    // negative Z.
                    pos.Z += (-uvs2.Height / 2 - uvs3.Height / 2) * m_View.GridResolution.Z;
                    m_BackgroundRubbleSide2ShadowDecal = new TerrainDecalSystem.TerrainDecal(m_MainShadowDecalSystem, m_View, pos, groundVisual.ShadowTexture, TerrainDecalSystem.TerrainDecalSortOrder.Shadow);
                    m_BackgroundRubbleSide2ShadowDecal.Size = new Vector4(-uvs3.Width, -uvs3.Height, uvs3.Width, uvs3.Height) * new Vector4(m_View.GridResolutionHalf2D.X, m_View.GridResolutionHalf2D.Z, m_View.GridResolutionHalf2D.X, m_View.GridResolutionHalf2D.Z);
                    m_BackgroundRubbleSide2ShadowDecal.TextureRange = new Vector4(uvs3.Min.X, uvs3.Max.Y, uvs3.Max.X, uvs3.Min.Y) / groundVisual.ShadowTextureGridSize.X;
                    m_BackgroundRubbleSide2ShadowDecal.Color = new Vector4(1.0f, 0, 0, 1.0f);
                }
            }

            ResourceManager resMan = m_View.Scene.ResourceManager;
            // The cloud texture loads asynchronously; when it arrives it gets a wrapping sampler
            // in both directions and is published as scene data.
            resMan.LoadTexture("DATA:" + groundVisual.CloudTexture, delegate(ITexture texture, object context)
            {
                SamplerDescription desc = SamplerDescription.CreateDefault();
                desc.AddressU = AddressMode.Wrap;
                desc.AddressV = AddressMode.Wrap;
                texture.Sampler = m_View.Scene.Device.CreateSampler(desc);
                
                m_View.Scene.SetSceneData(CRCs.Scene.CloudMap, texture);
            }, null, m_ActiveTerrainResourceSet, ResourceManager.ETextureFormat.Default);

            // Fog is published the same way, keeping the default sampler.
            resMan.LoadTexture("DATA:" + groundVisual.FogTexture, delegate(ITexture texture, object context)
            {
                m_View.Scene.SetSceneData(CRCs.Scene.FogMap, texture);
            }, null, m_ActiveTerrainResourceSet, ResourceManager.ETextureFormat.Default);
		}

		/// <summary>
		/// Removes and disposes decal systems, drops the background meshes after detaching their
		/// effect actions, disposes decorations and their shadows, then the rubble, the terrain
		/// visuals and finally deactivates the resource set. Every step is null-guarded, so
		/// repeated calls are harmless.
		/// </summary>
		public void Destroy()
        {
			if (m_MainDecalSystem != null)
            {
				m_MainDecalSystem.RemoveFromScene();
                m_MainDecalSystem.Dispose();
                m_MainDecalSystem = null;
            }

			if (m_MainShadowDecalSystem != null)
            {
				m_MainShadowDecalSystem.RemoveFromScene();
                m_MainShadowDecalSystem.Dispose();
                m_MainShadowDecalSystem = null;
            }

		    if (m_BackgroundMesh != null)
		    {
                // The effect action is detached before the mesh leaves the scene, and the field is
                // cleared even when no action was attached.
                if (m_BackgroundMeshEffectSetAction != null)
                {
                    m_BackgroundMesh.RemoveAction(m_BackgroundMeshEffectSetAction);
                }
                m_BackgroundMeshEffectSetAction = null;
				m_BackgroundMesh.RemoveFromScene();
		        m_BackgroundMesh = null;
		    }

		    if (m_BackgroundMeshPart1 != null)
		    {
				m_BackgroundMeshPart1.RemoveFromScene();
		        m_BackgroundMeshPart1 = null;
		    }

		    if (m_BackgroundMeshPart2 != null)
			{
				m_BackgroundMeshPart2.RemoveFromScene();
                m_BackgroundMeshPart2 = null;
            }

		    if (m_BackgroundSkyMesh != null)
		    {
				m_BackgroundSkyMesh.RemoveFromScene();
		        m_BackgroundSkyMesh = null;
		    }
			foreach (VisMesh<View> mesh in m_BackgroundMeshDeco)
			{
				mesh.Dispose();
			}
			m_BackgroundMeshDeco.Clear();

			foreach (TerrainDecalSystem.TerrainDecal decal in m_BackgroundMeshDecoShadowDecals)
			{
				decal.Dispose();
			}
			m_BackgroundMeshDecoShadowDecals.Clear();

            // Both rubble parts are removed here through the same path used for partial removal.
            DestroyBackgroundRubbleMesh(true, true);

            if (m_MainTerrain != null)
            {
                m_MainTerrain.DestroyVisuals();
				m_MainTerrain = null;
            }

			// The set is only deactivated and forgotten; it stays in the cache for the next ground
			// plate with the same visual.
			if (m_ActiveTerrainResourceSet != null)
			{
				m_ActiveTerrainResourceSet.Active = false;
				m_ActiveTerrainResourceSet = null;
			}
		}

        /// <summary>
        /// Top and side rubble can be removed independently, each together with its effect action
        /// and its shadow decals. Flags for parts that were never built are ignored.
        /// </summary>
        public void DestroyBackgroundRubbleMesh(bool _top, bool _side)
        {
            if (_top && m_BackgroundRubbleTopMesh != null)
            {
                if (m_BackgroundRubbleTopMeshEffectSetAction != null)
                {
                    m_BackgroundRubbleTopMesh.RemoveAction(m_BackgroundRubbleTopMeshEffectSetAction);
                }
                m_BackgroundRubbleTopMeshEffectSetAction = null;
                m_BackgroundRubbleTopMesh.RemoveFromScene();
                m_BackgroundRubbleTopMesh = null;
                if (m_BackgroundRubbleTopShadowDecal != null)
                {
                    m_BackgroundRubbleTopShadowDecal.Dispose();
                    m_BackgroundRubbleTopShadowDecal = null;
                }
            }

            if (_side && m_BackgroundRubbleSideMesh != null)
            {
                if (m_BackgroundRubbleSideMeshEffectSetAction != null)
                {
                    m_BackgroundRubbleSideMesh.RemoveAction(m_BackgroundRubbleSideMeshEffectSetAction);
                }
                m_BackgroundRubbleSideMeshEffectSetAction = null;
                m_BackgroundRubbleSideMesh.RemoveFromScene();
                m_BackgroundRubbleSideMesh = null;
                if (m_BackgroundRubbleSide1ShadowDecal != null)
                {
                    m_BackgroundRubbleSide1ShadowDecal.Dispose();
                    m_BackgroundRubbleSide1ShadowDecal = null;
                }
                if (m_BackgroundRubbleSide2ShadowDecal != null)
                {
                    m_BackgroundRubbleSide2ShadowDecal.Dispose();
                    m_BackgroundRubbleSide2ShadowDecal = null;
                }
            }
        }

        /// <summary>
        /// Moves each layer along X only, by a fraction of the camera's distance from the ground
        /// center. Example: camera X 30, center 10 gives 6.6 for part 1, 13.2 for part 2 and 20 for
        /// the sky, which follows the camera fully.
        /// </summary>
        public void OnCameraPositionChanged()
        {
            if (m_BackgroundMeshPart1 != null)
            {
                m_BackgroundMeshPart1.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(new Vector3(m_View.Camera.Position.X - m_AreaGround.Center.X, 0, 0) * 0.33f)));
            }
            if (m_BackgroundMeshPart2 != null)
            {
                m_BackgroundMeshPart2.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(new Vector3(m_View.Camera.Position.X - m_AreaGround.Center.X, 0, 0) * 0.66f)));
            }
            if (m_BackgroundSkyMesh != null)
            {
                m_BackgroundSkyMesh.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(new Vector3(m_View.Camera.Position.X - m_AreaGround.Center.X, 0, 0))));
            }
        }

        public DecalSystem MainDecalSystem
        {
            get
            {
                return m_MainDecalSystem;
            }
        }

        public DecalSystem MainShadowDecalSystem
        {
            get
            {
                return m_MainShadowDecalSystem;
            }
        }

		/// <summary>
		/// The value is always stored for later ground plates and pushed at once to the current
		/// ground material if one exists.
		/// </summary>
		public Vector3 LightScale
		{
			set
			{
				m_LightScale = value;
				if (m_MainTerrainMaterial != null)
				{
					m_MainTerrainMaterial.LightScale = m_LightScale;
				}
			}
		}

		public BoundingRect AreaBase { get { return m_AreaBase; } }
		public BoundingRect AreaGround { get { return m_AreaGround; } }
		public BoundingBox MovementBorder { get { return m_MovementBorder; } }
		public Vector4 GroundSize { get { return m_GroundSize; } }

	    public EBaseGroundType GroundType { get; private set; }

        /// <summary>
        /// Uses the same fallback as CreateGroundPlate: desert when there is no own player or no
        /// extended assets.
        /// </summary>
        public EBaseGroundType GetGroundTypeFromPosition(uint pos)
        {
            IPlayer ownPlayer = DataManager.OwnPlayer;
            if (ownPlayer == null || !ownPlayer.HasExtendedAssets())
            {
                return EBaseGroundType.NatureDesert;
            }

            // The packed position is split into X and Y map coordinates. The terrain type byte
            // found there indexes the land-cover-to-ground table, so it must lie within that
            // table.
            IntVector2 posSplit = new IntVector2(pos);
            byte terrainType = DataManager.StaticWorldMap.GetTerrainType(posSplit.X, posSplit.Y);
            return MDMain.Instance.Base.LandCoverBaseGround[(int)terrainType];
        }
	}
}
