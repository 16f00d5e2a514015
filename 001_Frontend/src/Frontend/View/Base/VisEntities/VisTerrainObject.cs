/*
 * Shows one terrain obstacle of a base (boulder, rock, mud, thorn hedge or other environment
 * object) at a grid cell. The constructor maps the kind to an entity type. InitVisuals reads the
 * kind's static definition to set mesh, shadow, picking box, an optional effect and an optional
 * decal, and detaches everything when a building stands on the same cell. Attach and Detach pass
 * on to the effect and decal, and DisposeVisuals disposes both and clears their fields.
 */
using System;
using GameStaticData;
using SyraLin.Storage;
using SyraLin.Math;
using Frontend.View.TerrainDecalSystem;
using SyraLin.Display;

namespace Frontend.View.Base.VisEntities {

  public class VisTerrainObject : VisEntity {
    /// <summary>
    /// Kind given at construction; InitVisuals uses it to choose the static definition.
    /// </summary>
    private ETerrainObjectType m_TerrainObjectType;
    /// <summary>
    /// Created in InitVisuals only while null; DisposeVisuals disposes it and sets it back to null,
    /// so the next InitVisuals builds a new one.
    /// </summary>
    private VisEffect m_ResourceEffect;
    /// <summary>
    /// Decal under the object when its definition names one; it follows Attach, Detach and
    /// DisposeVisuals like the effect.
    /// </summary>
    private TerrainDecal m_Decal;

    /// <summary>
    /// A terrain object of the given kind on a base grid cell; its entity type follows the kind.
    /// </summary>
    public VisTerrainObject(BaseView _view, ETerrainObjectType _terrainObjectType, IntVector2 _positionGrid)
      : base(GetEntityType(_terrainObjectType), _view, _positionGrid) {
      m_TerrainObjectType = _terrainObjectType;
    }

    /// <summary>
    /// Kinds without their own entity type fall back to EnvironmentObject. It is called in the base
    /// constructor call, before the instance exists, so it must stay static.
    /// </summary>
    private static EEntityType GetEntityType(ETerrainObjectType _terrainObjectType) {
      switch(_terrainObjectType) {
        case ETerrainObjectType.Boulder: return EEntityType.Boulder;
        case ETerrainObjectType.Rock: return EEntityType.Rock;
        case ETerrainObjectType.Mud: return EEntityType.Mud;
        case ETerrainObjectType.ThornHedge: return EEntityType.ThornHedge;
        default: return EEntityType.EnvironmentObject;
      }
    }

    public override void InitVisuals() {

      base.InitVisuals();

      MDTerrainObject terrainObject = null;
      EAssetType assetType = EAssetType.None;

      switch(m_TerrainObjectType) {
        case ETerrainObjectType.Boulder:
          terrainObject = MDMain.Instance.Base.Boulder;
          break;
        case ETerrainObjectType.Rock:
          terrainObject = MDMain.Instance.Base.Rock;
          break;
        case ETerrainObjectType.Mud:
          terrainObject = MDMain.Instance.Base.Mud;
          break;
        case ETerrainObjectType.ThornHedge:
          terrainObject = MDMain.Instance.Base.ThornHedge;
          break;
      }

      // Without a mesh definition, only a picking box sized from the shape is made.
      if(terrainObject.Mesh != null) {
        MDMeshInfo meshInfo;
        // The mesh is looked up with EAssetType.None and the default state; when none is found, no
        // mesh is set.
        if(terrainObject.Mesh.TryGetMeshByAssetType(assetType, EMeshState.Default, out meshInfo)) {
          SetMesh(meshInfo);
        }

        if(!String.IsNullOrEmpty(terrainObject.Mesh.ShadowDecals.Up)) {
          // The shadow decal is sized by the mesh's X and Z scale.
          SetShadow(terrainObject.Mesh.ShadowDecals.Up, terrainObject.Mesh.Scale.X, terrainObject.Mesh.Scale.Z, false);
        }

        // Picking boxes from the definition come first; otherwise one box of the shape's width and
        // height, one unit high, is scaled by the view's grid resolution.
        if(terrainObject.Mesh.PickingBoxSet.Count > 0) {
          CreatePickingBox(terrainObject.Mesh.PickingBoxSet);
        } else {
          CreatePickingBox(new Vector3(ShapeWidth, 1, ShapeHeight) * View.GridResolution);
        }
      } else {
        CreatePickingBox(new Vector3(ShapeWidth, 1, ShapeHeight) * View.GridResolution);
      }

      // The null check keeps a repeated InitVisuals from creating a second effect.
      if(!string.IsNullOrEmpty(terrainObject.Effect) && m_ResourceEffect == null)
      {
        m_ResourceEffect= new VisEffect(View.Scene,View.SoundScene, terrainObject.Effect, Node, 0, false);
        m_ResourceEffect.SchedulePhase(CRCs.Effect.PhasePrepare,int.MaxValue,0,0);
      }

      if(!String.IsNullOrEmpty(terrainObject.Decal)) {
        m_Decal = new TerrainDecal(View.MainDecalSystem, View, Node, terrainObject.Decal, TerrainDecalSortOrder.Terrain);
        m_Decal.SetInstanceData(TerrainDecal.InstanceDataShadow);
      }

      // When a building occupies this grid cell, the object, its effect and its decal are detached
      // right after creation.
      if(View.VisBuildingGetAtCoord(PositionGrid,false)!=null) {
        Detach();
      }

    }

    public override void DisposeVisuals() {
      base.DisposeVisuals();

      if(m_ResourceEffect!=null) { m_ResourceEffect.Dispose();m_ResourceEffect = null;}

      if(m_Decal != null) { m_Decal.Dispose(); m_Decal = null; }
    }

    public override void Attach(){
      base.Attach();

      // Effect and decal follow the entity's attach state; either may be null when the definition
      // names none.
      if(m_ResourceEffect!=null)
      {
        m_ResourceEffect.Attach();
      }
      if(m_Decal != null) { m_Decal.Attach(); }
    }

    public override void Detach(){
      base.Detach();

      if(m_ResourceEffect!=null)
      {
        m_ResourceEffect.Detach();
      }
      if(m_Decal != null) { m_Decal.Detach(); }
    }
  }
}
