/*
 * Draws one base building in the scene and keeps it in step with its data object, which is either
 * a player building (IBuilding) or an NPC stationary defense unit (INPCUnit). Each constructor
 * subscribes to that object's OnChange, and the handlers compare cached copies of grid position,
 * upgrade level, construction state and build start step with the model. They then refresh the
 * crane, effects, HUD, health bar and mesh. Where a unit has several asset sets, the one used for
 * a cell is chosen so that it differs from adjacent copies of the same unit. Moving goes through a
 * MoveBuildingEffect created by StartMove and ended by CancelMove or StopMove, and the static
 * shape-cell table is cleared and rebuilt by the VersionChange hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.MDExtensions;
using Frontend.View.Base.Effects;
using Frontend.View.TerrainDecalSystem;
using Frontend.View.TerrainDecalSystem.Effects;
using Frontend.View.ViewEffects;
using GameState;
using GameStaticData;
using SyraLin.Math;
using SyraLin.Scene;

namespace Frontend.View.Base.VisEntities
{
  /// <summary>
  /// Only one of BuildingObject and UnitObject is set, depending on which constructor ran. Members
  /// that read BuildingObject without a null check (CheckSparklingNew, SelectEntity, CancelMove,
  /// LastCollectionTime and others) assume the building constructor was used.
  /// </summary>
  public class VisBuilding : VisEntity
  {
    /// <summary>
    /// Cached model values; OnBuildingChanged and OnUnitChanged compare these with the model to
    /// tell what changed, then copy the new value in.
    /// </summary>
    private int m_iCurrentUpgradeLevel;
    private bool m_bIsConstructionRunning;
    /// <summary>
    /// Created lazily by ShowBuildingCrane, moved along in OnPositionWorldChanged, detached rather
    /// than disposed when hidden so it can be reattached, and disposed only in Dispose.
    /// </summary>
    private VisMesh<BaseView> m_BuildingCrane;

    /// <summary>
    /// Created only by the building constructor for the own base, for buildings that are not
    /// auto-level-up and have more than one level; otherwise it stays null and
    /// CheckBuildingUpgradesAvailable returns at once.
    /// </summary>
    private VisEntityIndicator m_BuildingStateIndicator;
    /// <summary>
    /// ShowRangeDecal(false) hands the decal to a fade effect with DestroyDecal set and drops this
    /// reference, so a new decal is built on the next selection.
    /// </summary>
    private TerrainDecal m_RangeDecal;

    private VisEffect m_MoveArrowsEffect;
    private VisEffect m_CapacityUnlockedEffect;
    /// <summary>
    /// The one-shot effects below set their own field back to null in their onDestroyed callback,
    /// so a non-null field means the effect is still playing and the matching Play method does
    /// nothing.
    /// </summary>
    private VisEffect m_ConstructionStarted;
    private VisEffect m_UpgradeStartedEffect;
    private VisEffect m_UpgradeFinishedEffect;
    private VisEffect m_LevelUpgradeStartedEffect;
    private VisEffect m_LevelUpgradeFinishedEffect;
    /// <summary>
    /// Looked up by shape only in the building constructor, and only when static building data is
    /// found; NPC unit instances keep null here.
    /// </summary>
    private MDBuildingEffectPaths m_BuildingEffectPaths;
    /// <summary>
    /// Set by StartMove and cleared by CancelMove, StopMove and DisposeVisuals.
    /// </summary>
    private MoveBuildingEffect m_MoveEffect; //if not null building is in move state

    /// <summary>
    /// Cell offsets covered by each shape, relative to the building's anchor cell; Square_2x2, for
    /// example, covers (0,0), (1,0), (0,1) and (1,1). Cross_3x3 has no entry. ClearBuildingCells
    /// sets this to null and InitBuildingCells rebuilds the same content.
    /// </summary>
    public static Dictionary<EBuildingShape, List<IntVector2>> BuildingCells = new Dictionary<EBuildingShape, List<IntVector2>>()
    {
      { EBuildingShape.Square_1x1, new List<IntVector2>()
      {
        new IntVector2(0, 0)
      }},
      { EBuildingShape.Square_1x2, new List<IntVector2>()
      {
        new IntVector2(0, 0),
        new IntVector2(0, 1),
      }},
      { EBuildingShape.Square_2x1, new List<IntVector2>()
      {
        new IntVector2(0, 0),
        new IntVector2(1, 0),
      }},
      { EBuildingShape.Square_2x2, new List<IntVector2>()
      {
        new IntVector2(0, 0),
        new IntVector2(1, 0),
        new IntVector2(0, 1),
        new IntVector2(1, 1),
      }},
    };

    /// <summary>
    /// Filled from the mesh locators in UpdateMesh each time a new mesh is set.
    /// </summary>
    private Vector3 m_UILevelupOffset = Vector3.Zero;
    private Vector3 m_UILevelOffset = Vector3.Zero;

    /// <summary>
    /// While m_bIsDamaged and m_bCanReapir are both true, OnNextFrame polls the health ratio every
    /// frame.
    /// </summary>
    private bool m_bIsDamaged = false;
    private bool m_bCanReapir = false;
    /// <summary>
    /// Turned off by SetHealthbarVisibility(false); while false no handler pushes health ratios to
    /// the UI.
    /// </summary>
    private bool m_bUpdateHealthbar = true;
    private bool m_bIgnoreCollectionCooldown = false;
    /// <summary>
    /// Backing value for BuildStartStep; -1 means not under construction. It starts at 0, so the
    /// constructors' first assignment of any other value runs the setter's crane update.
    /// </summary>
    private long m_iBuildStartStep = 0;
    private int m_iAssetSetIndex;

    /// <summary>
    /// Set when a level-up window is due but the achievement guide window is open; OnUIUpdateTick
    /// shows it once that window is closed.
    /// </summary>
    private bool m_bUpgradeWindowNeedsShow;

    /// <summary>
    /// Builds the view for a player building. Shape and effect paths come from static building
    /// data, then the constructor sets the construction state, places the entity, chooses an asset
    /// set and sets the mesh, in that order.
    /// </summary>
    public VisBuilding(BaseView view,
                       IntVector2 positionGrid,
                       IBuilding building)
     : base(EEntityType.Building, view, positionGrid)
    {
      BuildingObject = building;
      UnitObject = null;
      // Dispose removes this handler again; the view is unsubscribed only there.
      BuildingObject.OnChange += OnBuildingChanged;

      PositionWorldChanged += OnPositionWorldChanged;

      // When no static data is found, Shape, ShapeWidth, ShapeHeight and m_BuildingEffectPaths
      // keep their default values.
      MDBuilding buildingStatic = MDMain.Instance.Buildings.GetById(BuildingObject.MDBuildingId);
      if (buildingStatic != null)
      {
        Shape = buildingStatic.Shape;
        IntVector2 shapeOffset = GetShapeOffset(buildingStatic.Shape);
        ShapeWidth = shapeOffset.X;
        ShapeHeight = shapeOffset.Y;

        m_BuildingEffectPaths = MDMain.Instance.Base.BuildingEffects.GetByKey(Shape);

        // BuildingCollected is a static event raised for every collected building;
        // PlayCollectEffect filters it down to this building. Dispose removes the handler
        // unconditionally, which is a no-op for views that never added it.
        if (buildingStatic.IsResourceProductionBuilding() || buildingStatic.IsNuclearPowerPlant())
        {
          BaseExtensions.BuildingCollected += OnBuildingCollected;
        }
      }

      // Goes through the BuildStartStep setter, so a value above 0 shows the crane right away.
      BuildStartStep = building.BuildStartStep;
      CurrentUpgradeLevel = building.UpgradeLevel;
      IsConstructionRunning = building.IsConstructionRunning;

      // Must run before the asset set calculation, which reads PositionWorld.
      UpdatePosition();

      // Asset sets
      m_iAssetSetIndex = 0;
      // With a single asset set the only index is 0, so the neighbour search is skipped.
      if (AssetSetCount > 1)
      {
        CalculateAssetSetIndex();
      }

      // Comes after the asset set index is known, because GetMesh passes AssetSetIndex to the
      // model.
      UpdateMesh();

      // The upgrade indicator is only needed where the player can start level-ups by hand: own
      // base, more than one level, not auto-level-up and not a spawn hatch.
      if (m_BuildingStateIndicator == null && View.IsOwnPlayerBase &&
          !buildingStatic.IsAutoLevelUp && buildingStatic.LevelInformation.Count > 1 && Type != EEntityType.SpawnHatch)
      {
        m_BuildingStateIndicator = new VisEntityIndicator(View, this, Shape);
      }

      View.UI.ShowBuildingInformationHUD(this);

      // Enables the per-frame health polling in OnNextFrame when the building starts below full
      // health.
      m_bIsDamaged = HealthRatio < 1d;
      m_bCanReapir = true;
      View.UI.UpdateBuildingHealthRatio(this, (float)HealthRatio);
    }

    /// <summary>
    /// Builds the view for an NPC stationary unit. The static building is found by matching its
    /// Unit field against the unit's MDUnitId, both compared as short.
    /// </summary>
    public VisBuilding(BaseView _view,
                       IntVector2 _positionGrid,
                       INPCUnit _unit)
      : base(EEntityType.Building, _view, _positionGrid)
    {
      BuildingObject = null;
      UnitObject = _unit;
      UnitObject.OnChange += OnUnitChanged;

      PositionWorldChanged += OnPositionWorldChanged;

      MDBuilding buildingStatic =
        MDMain.Instance.Buildings.FirstOrDefault(b => (short)b.Unit == (short)UnitObject.MDUnitId);
      if (buildingStatic != null)
      {
        Shape = buildingStatic.Shape;
        IntVector2 shapeOffset = GetShapeOffset(buildingStatic.Shape);
        ShapeWidth = shapeOffset.X;
        ShapeHeight = shapeOffset.Y;
      }

      CurrentUpgradeLevel = UnitObject.UpgradeLevel;

      // The field starts at 0, so this runs the setter with a false flag: ShowBuildingCrane(false)
      // finds no crane and only resumes animation.
      BuildStartStep = -1;

      m_bIsDamaged = HealthRatio < 1d;
      // Unlike the building constructor, per-frame health polling for NPC units depends on whether
      // the NPC base can repair.
      m_bCanReapir = View.NpcBase.CanRepair();

      UpdatePosition();

      // Asset sets
      m_iAssetSetIndex = 0;
      if (AssetSetCount > 1)
        CalculateAssetSetIndex();

      UpdateMesh();
      View.UI.UpdateBuildingHealthRatio(this, (float)HealthRatio);
    }

    /// <summary>
    /// Releases the event subscriptions, the crane and the indicator, then lets the base class tear
    /// down the rest. The indicator is also released by DisposeVisuals, and the null checks make a
    /// second release do nothing.
    /// </summary>
    public override void Dispose()
    {
      PositionWorldChanged -= OnPositionWorldChanged;
      View.UI.CloseBuildingConstructionProgressBar(this);

      BaseExtensions.BuildingCollected -= OnBuildingCollected;

      if (BuildingObject != null)
      {
        BuildingObject.OnChange -= OnBuildingChanged;
        BuildingObject = null;
      }

      if (UnitObject != null)
      {
        UnitObject.OnChange -= OnUnitChanged;
        UnitObject = null;
      }

      if (m_BuildingCrane != null)
      {
        m_BuildingCrane.Dispose();
        m_BuildingCrane = null;
      }

      if (m_BuildingStateIndicator != null)
      {
        m_BuildingStateIndicator.Dispose();
        m_BuildingStateIndicator = null;
      }

      base.Dispose();
    }

    /// <summary>
    /// Releases every effect, the range decal and the move effect while the entity itself stays
    /// alive. Because m_MoveEffect becomes null, IsInMoveState reads false afterwards.
    /// </summary>
    public override void DisposeVisuals()
    {
      if (m_BuildingStateIndicator != null)
      {
        m_BuildingStateIndicator.Dispose();
        m_BuildingStateIndicator = null;
      }

      if (m_MoveArrowsEffect != null)
      {
        m_MoveArrowsEffect.Dispose();
        m_MoveArrowsEffect = null;
      }

      if (m_ConstructionStarted != null)
      {
        m_ConstructionStarted.Dispose();
        m_ConstructionStarted = null;
      }

      if (m_CapacityUnlockedEffect != null)
      {
        m_CapacityUnlockedEffect.Dispose();
        m_CapacityUnlockedEffect = null;
      }

      if (m_LevelUpgradeStartedEffect != null)
      {
        m_LevelUpgradeStartedEffect.Dispose();
        m_LevelUpgradeStartedEffect = null;
      }
      if (m_LevelUpgradeFinishedEffect != null)
      {
        m_LevelUpgradeFinishedEffect.Dispose();
        m_LevelUpgradeFinishedEffect = null;
      }

      if (m_UpgradeStartedEffect != null)
      {
        m_UpgradeStartedEffect.Dispose();
        m_UpgradeStartedEffect = null;
      }

      if (m_UpgradeFinishedEffect != null)
      {
        m_UpgradeFinishedEffect.Dispose();
        m_UpgradeFinishedEffect = null;
      }

      if (m_RangeDecal != null)
      {
        m_RangeDecal.Dispose();
        m_RangeDecal = null;
      }

      if (m_MoveEffect != null)
      {
        m_MoveEffect.Dispose();
        m_MoveEffect = null;
      }

      base.DisposeVisuals();
    }

    /// <summary>
    /// While the building is damaged and can repair, the health bar and mesh are refreshed every
    /// frame. Once the ratio reaches 1 the flag clears and the polling stops. For example, a ratio
    /// of 0.8 keeps updating; at 1.0 m_bIsDamaged becomes false.
    /// </summary>
    public override void OnNextFrame(float _deltaTime)
    {
      base.OnNextFrame(_deltaTime);

      if (m_bCanReapir && m_bIsDamaged)
      {
        double currentHitpointRatio = HealthRatio;

        if (m_bUpdateHealthbar)
          View.UI.UpdateBuildingHealthRatio(this, (float)currentHitpointRatio);

        UpdateMesh();

        m_bIsDamaged = currentHitpointRatio < 1d;
      }
    }

    public override void OnUIUpdateTick()
    {
      base.OnUIUpdateTick();

      //upgrade window with sparkling new is queued up, because some overlay is open currently
      if (m_bUpgradeWindowNeedsShow && !Application.Instance.MainUI.IsAchievementGuideWindowOpen())
      {
        View.OnOwnUniqueBuildingSparklingNewExecuted(BuildingObject, BuildingObject.IsNewCreatedNotification);
        // Cleared after showing, so the queued window is shown only once.
        m_bUpgradeWindowNeedsShow = false;
      }
    }

    /// <summary>
    /// Turns the world position (the footprint centre) back into the anchor cell. With
    /// GridResolution.X 2, GridResolutionHalf2D.X 1 and ShapeWidth 2, X = 6 gives floor((6 - 2 + 1)
    /// / 2) = 2. Grid Y grows while world Z falls: Z = -8 with height 2 gives -floor((-8 + 2 + 1) /
    /// 2) = 3. These match the centre formula in CancelMove, and the extra half cell makes the
    /// floor round to the nearest cell.
    /// </summary>
    private void OnPositionWorldChanged()
    {
      //Position world to grid
      PositionGrid = new IntVector2(
        (int)Math.Floor((PositionWorld.X - (ShapeWidth * View.GridResolutionHalf2D.X) + View.GridResolutionHalf2D.X) / View.GridResolution.X),
        -(int)Math.Floor((PositionWorld.Z + (ShapeHeight * View.GridResolutionHalf2D.Z) + View.GridResolutionHalf2D.Z) / View.GridResolution.Z));

      // Move crane
      if (m_BuildingCrane != null)
      {
        m_BuildingCrane.PositionWorld = PositionWorld;
      }

      // Asset sets
      if (AssetSetCount > 1)
      {
        CalculateAssetSetIndex();
      }
    }

    /// <summary>
    /// Runs on every change of the building. It first works out which cached values differ from the
    /// model, then applies each change, refreshes own-base UI, then the damaged state, the health
    /// bar and the mesh.
    /// </summary>
    public virtual void OnBuildingChanged(SyraLin.Network.ChangeReason reason)
    {
      // Recomputed before anything else, so the later checks see the current aspects.
      View.ComputeAspects();

      bool bPositionChanged = BuildingObject.Coord != PositionGrid.ToInt();
      bool bUpgradeLevelChanged = CurrentUpgradeLevel != BuildingObject.UpgradeLevel;
      bool bBuildStartStepChanged = BuildStartStep != BuildingObject.BuildStartStep;
      bool bConstructionRunChanged = IsConstructionRunning != BuildingObject.IsConstructionRunning;

      if (bPositionChanged)
      {
        switch (View.Mode)
        {
          case EBaseViewMode.OwnBase:
            // While the player is dragging the building, the model coordinate is not applied, so
            // the drag position is not overwritten.
            if (!IsInMoveState)
            {
              PositionGrid = new IntVector2(BuildingObject.Coord);
              UpdatePosition();
            }
            break;
          case EBaseViewMode.Scout:
            // When scouting a player base, the building is animated to the new cell centre by a
            // view effect instead of jumping there.
            if (View.CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
            {
              float shapeHalfX = ShapeWidth * 0.5f * View.GridResolution.X;
              float shapeHalfZ = ShapeHeight * 0.5f * View.GridResolution.Z;

              IntVector2 positionGrid = new IntVector2(BuildingObject.Coord);
              Vector3 positionWorld = new Vector3(positionGrid.X * View.GridResolution.X + shapeHalfX, 0,
                                                  -(positionGrid.Y * View.GridResolution.Z) - shapeHalfZ);

              View.AddViewEffect(new MoveBuildingScoutEffect(View, this, positionWorld), 0.0f);
            }
            else
            {
              PositionGrid = new IntVector2(BuildingObject.Coord);
              UpdatePosition();
            }
            break;
          default:
            PositionGrid = new IntVector2(BuildingObject.Coord);
            UpdatePosition();
            break;
        }
      }

      if (bUpgradeLevelChanged || bConstructionRunChanged)
      {
        // The cache is updated first, so a second change notification does not trigger the same
        // effects again.
        CurrentUpgradeLevel = BuildingObject.UpgradeLevel;
        IsConstructionRunning = BuildingObject.IsConstructionRunning;

        // Runs from the onDestroyed callback of the upgrade finished effect. If that effect is
        // already playing, PlayUpgradeFinishedEffect ignores the call and this callback never
        // runs.
        Action callback = () =>
        {
          if (BuildingObject.ShowsLevelUpWindow() && View.IsOwnPlayerBase && View.Mode == EBaseViewMode.OwnBase &&
              (Application.Instance.CurrentViewType == EViewType.Base))
          {
            if (Application.Instance.MainUI.IsAchievementGuideWindowOpen())
            {
              m_bUpgradeWindowNeedsShow = true;
            }
            else
            {
              View.OnOwnUniqueBuildingSparklingNewExecuted(BuildingObject, BuildingObject.IsNewCreatedNotification);
            }
          }
        };

        PlayUpgradeFinishedEffect(callback);

        if (BuildingObject.ShowsLevelUpWindow() && View.IsOwnPlayerBase && View.Mode == EBaseViewMode.OwnBase &&
            Application.Instance.CurrentViewType == EViewType.Base)
        {
          if (Application.Instance.MainUI.IsAchievementGuideWindowOpen())
          {
            m_bUpgradeWindowNeedsShow = true;
          }
          else
          {
            View.OnOwnUniqueBuildingSparklingNewExecuted(BuildingObject, BuildingObject.IsNewCreatedNotification);
          }
        }

        // In the own base any open construction cancel window is closed; when scouting a player
        // base, a headquarters change checks the expansion effect.
        switch(View.Mode)
        {
          case EBaseViewMode.OwnBase:
            View.UI.ForceCloseBuildingConstructionCancelWindow();
            break;
          case EBaseViewMode.Scout:
            if (View.CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
            {
              if (BuildingObject.IsHeadquarters())
              {
                View.CheckAndPlayExpansionOtherBaseEffect();
              }
            }
        break;
        }
      }

      // Constructed
      if (bBuildStartStepChanged)
      {
        BuildStartStep = BuildingObject.BuildStartStep;
        // A positive build start step means construction or an upgrade has just started.
        if (BuildingObject.BuildStartStep > 0)
        {
          PlayeUpgradeStartedEffect();
          ShowBuildingCrane(true);
        }
        else
        {
          ShowBuildingCrane(false);
        }
      }

      // Own-base UI refresh: upgrade markers, the construction progress bar (shown while
      // BuildStartStep is not -1), the sparkling-new state, the information HUD and the collect
      // icons.
      if (View.IsOwnPlayerBase && View.Mode == EBaseViewMode.OwnBase)
      {
        View.CheckUpgradesAvailable();

        if (BuildingObject.BuildStartStep != -1)
          View.UI.ShowBuildingConstructionProgressBar(this);
        else
          View.UI.CloseBuildingConstructionProgressBar(this);

        CheckSparklingNew();

        if (View.ShowBaseUIElements && BuildingObject != null)
        {
          if (!BuildingObject.IsBusy())
          {
            View.UI.ShowBuildingInformationHUD(this);
          }

          if (BuildingObject.IsResourceBuilding())
          {
            View.UI.ShowBuildingCollectResourceIcon(this);
          }

          // The collect icon for a nuclear power plant is only shown when it holds resources and
          // the icon is not already open.
          if (BuildingObject.IsNuclearPowerPlant() && BuildingObject.ResourceAmount > 0
              && !View.UI.IsBuildingCollectResourceIconOpen(this))
          {
            View.UI.ShowBuildingCollectResourceIcon(this);
          }
        }
      }

      //Update "Damaged" state
      m_bIsDamaged = BuildingObject.BuildStartStep == -1 && BuildingObject.HitpointRatio < 1d;

      if (m_bUpdateHealthbar)
      {
        float fHealthRatio = 0.0f;
        if (BuildingObject != null)
        {
          fHealthRatio = (float) BuildingObject.GetCurrentHealthRatio(Application.Instance.BaseView.GameBase.LastCombatStep);
        }

        View.UI.UpdateBuildingHealthRatio(this, fHealthRatio);
      }

      // Runs last so the mesh reflects the new level, construction and damage state; UpdateMesh
      // does nothing when the chosen mesh is unchanged.
      UpdateMesh();
    }

    /// <summary>
    /// Looks the unit up again by Id in the NPC base's stationary defenses. If it is gone, the view
    /// removes itself. If its health is 0, a ruin of the same shape takes its place. Otherwise the
    /// view follows position, level and damage.
    /// </summary>
    public void OnUnitChanged(SyraLin.Network.ChangeReason reason)
    {
      var test = View.NpcBase.AllStationaryDefenseUnits.FirstOrDefault(u => u.Id == UnitObject.Id);
      if (test == null)
      {
        View.RemoveBuilding(this);
        return;
      }

      if (View.NpcBase.GetUnitHealthRatio(test) == 0)
      {
        VisRuin ruin = new VisRuin(View, Shape, PositionGrid);
        View.AddRuin(ruin);
        View.RemoveBuilding(this);
        return;
      }

      // The NPC base can hold a new object with the same Id; the handler moves to that object so
      // later changes still arrive here.
      if (UnitObject != test)
      {
        UnitObject.OnChange -= OnUnitChanged;
        UnitObject = test;
        UnitObject.OnChange += OnUnitChanged;
      }

      if (UnitObject.Position != PositionGrid.ToInt())
      {
        PositionGrid = new IntVector2(UnitObject.Position);
        UpdatePosition();

      }

      if (CurrentUpgradeLevel != UnitObject.UpgradeLevel)
      {
        CurrentUpgradeLevel = UnitObject.UpgradeLevel;
        View.UI.ForceCloseBuildingConstructionCancelWindow();
      }

      //Update "Damaged" state
      m_bIsDamaged = test.HitpointRatio < 1d;

      UpdateMesh();

      if (m_bUpdateHealthbar)
      {
        View.UI.UpdateBuildingHealthRatio(this, (float)test.HitpointRatio);
      }
    }

    /// <summary>
    /// Asks GetMesh for the current mesh and only rebuilds when that mesh is non-null and differs
    /// from the one set, so repeated calls are cheap. A rebuild reads the UI locators, sets the
    /// shadow, restarts the idle loop and rebuilds picking.
    /// </summary>
    protected void UpdateMesh()
    {
      MDMeshInfo meshInfo;
      List<MDPickingBox> lstPickingBoxes = null;
      String shadowDecal = null;
      GetMesh(out meshInfo, out shadowDecal, out lstPickingBoxes);

      if ((meshInfo != null) && (MDMeshInfo != meshInfo))
      {
        SetMesh(meshInfo);

        MDLocalLocator levelupLocater = meshInfo.Locators.Local.GetByKey("LevelupLocator");
        if (levelupLocater != null)
        {
          m_UILevelupOffset = levelupLocater.Position.ToVector3();
        }

        MDLocalLocator levelLocater = meshInfo.Locators.Local.GetByKey("LevelLocator");
        if (levelLocater != null)
        {
          m_UILevelOffset = levelLocater.Position.ToVector3();
        }
        else
        {
          // Without a "LevelLocator" the level UI sits one grid height above the origin.
          m_UILevelOffset = new Vector3(0.0f, View.GridResolution.Y, 0.0f);
        }

        if (!String.IsNullOrEmpty(shadowDecal))
        {
          SetShadow(shadowDecal, meshInfo.Scale.X, meshInfo.Scale.Z);
        }

        // Setting a new mesh restarts the idle loop from the beginning.
        PlayAnimationLoop(CRCs.Animation.Idle[0], 0.0f, 0.0f, true);

        if (lstPickingBoxes.Count > 0)
        {
          CreatePickingBox(lstPickingBoxes);
        }
        else
        {
          // Fallback picking box covering the footprint, one unit high, scaled by grid resolution;
          // a 2x2 building with resolution (2,3,2) gets a (4,3,4) box.
          CreatePickingBox(new Vector3(ShapeWidth, 1, ShapeHeight) * View.GridResolution);
        }
      }
    }

    /// <summary>
    /// Virtual so subclasses can supply other meshes. Buildings pass the view's last combat step;
    /// NPC units pass the NPC base instead.
    /// </summary>
    protected virtual void GetMesh(out MDMeshInfo _meshInfo, out String _shadowDecal, out List<MDPickingBox> _lstPickingBoxes)
    {
      _meshInfo = null;
      _lstPickingBoxes = null;
      _shadowDecal = null;

      if (BuildingObject != null)
      {
        _meshInfo = BuildingObject.GetMesh(View.AssetType, View.GameBase.LastCombatStep, AssetSetIndex);
        _shadowDecal = BuildingObject.GetMeshShadowDecal(EDirection.Up, AssetSetIndex);
        _lstPickingBoxes = BuildingObject.GetPickingBoxes(AssetSetIndex);
      }
      else
      {
        _meshInfo = UnitObject.GetMesh(View.NpcBase, View.AssetType, AssetSetIndex);
        _shadowDecal = UnitObject.GetMeshShadowDecal(EDirection.Up, AssetSetIndex);
        _lstPickingBoxes = UnitObject.GetPickingBoxes(AssetSetIndex);
      }
    }

    public void ShowBuildingCrane(bool show)
    {
      // show is tested first, so hiding never reads BuildingObject; showing needs a building with
      // BuildStartStep above -1.
      if (show && (BuildingObject.BuildStartStep > -1))
      {
        if (m_BuildingCrane == null)
        {
          // Crane
          MDAssetReference meshReference = null;
          // Only 1x1 and 2x2 shapes have a crane mesh. For other shapes no crane is created, but
          // the building's own animation is still paused.
          if (Shape == EBuildingShape.Square_1x1)
          {
            meshReference = MDMain.Instance.Base.BuildingConstructionMesh1x1;
          }
          else if (Shape == EBuildingShape.Square_2x2)
          {
            meshReference = MDMain.Instance.Base.BuildingConstructionMesh2x2;
          }

          MDMeshInfo meshInfo;
          if ((meshReference != null) && meshReference.TryGetMeshByAssetType(View.AssetType, EMeshState.Default, out meshInfo))
          {
            m_BuildingCrane = new VisMesh<BaseView>(View, PositionWorld);
            m_BuildingCrane.SetMesh(meshInfo, 0);
          }
        }

        if (m_BuildingCrane != null)
        {
          // Each call builds its own blend tree node on the crane's own timer, so each crane runs
          // its own copy of the animation.
          m_BuildingCrane.PlayAnimationLoop(CRCs.Animation.Idle[0], 0.0f, float.MinValue);
          m_BuildingCrane.Attach();
        }

        // The building's animation stays paused while the crane is shown, and ResumeAnimation
        // restores it when the crane goes away.
        PauseAnimation();
        return;
      }

      if (m_BuildingCrane != null)
      {
        // Detached, not disposed, so the next ShowBuildingCrane(true) reuses the same crane.
        m_BuildingCrane.Detach();
      }

      ResumeAnimation();
    }

    /// <summary>
    /// Chooses the upgrade marker. Nothing shows while the building is under construction, being
    /// moved, or a research of its kind is running, or at max level. If it can be upgraded,
    /// HasResources with a free crane gives UpgradeAffordable, with no free crane
    /// UpgradeWithCurrency. Either no-resources result gives UpgradeWithCurrency. If it cannot be
    /// upgraded and is below max level, the indicator is attached with its marker hidden. Any other
    /// check result hides it.
    /// </summary>
    public void CheckBuildingUpgradesAvailable()
    {
      if (m_BuildingStateIndicator == null)
      {
        return;
      }

      IPlayer player = DataManager.OwnPlayer;
      if (player == null)
      {
        return;
      }

      IBase currentBase = player.GetBase(Application.Instance.BaseView.CurrentBaseId);
      if (currentBase == null)
      {
        return;
      }

      EEntityIndicatorType indicatorType = EEntityIndicatorType.None;
      bool bShowIndicator = false;
      if (BuildingObject.BuildStartStep == -1) //currently not under construction
      {
        if (!IsInMoveState)
        {
          bool bResearchInProgress = (BuildingObject.IsOffenseResearch() && player.GetCurrentResearchInProgress(ELevelUpResearchType.Offense) != null) ||
                                     (BuildingObject.IsDefenseResearch() && player.GetCurrentResearchInProgress(ELevelUpResearchType.Defense) != null);
          if (!bResearchInProgress)
          {
            bool bMaxLevelReached = BuildingObject.MaxLevelReached(false);
            if (currentBase.CanUpgradeBuilding(BuildingObject) && !bMaxLevelReached)
            {
              int iNestingLevel;
              var requiredResources = currentBase.GetBuildingConstructionCosts(BuildingObject, out iNestingLevel);
              EResourceCheckResult canUpgradeResult = player.HasResourcesDetailed(requiredResources);

              switch (canUpgradeResult)
              {
                case EResourceCheckResult.HasResources:
                if (player.GetAmountFreeConstructionCranes() > 0)
                {
                  indicatorType = EEntityIndicatorType.UpgradeAffordable;
                }
                else
                {
                  indicatorType = EEntityIndicatorType.UpgradeWithCurrency;
                }
                bShowIndicator = true;
                break;
                case EResourceCheckResult.NoResourcesHasDiamonds:
                case EResourceCheckResult.NoResourcesNoDiamonds:
                  indicatorType = EEntityIndicatorType.UpgradeWithCurrency;
                  bShowIndicator = true;
                  break;
              }
            }
            else if (bMaxLevelReached)
            {
              bShowIndicator = false;
            }
            else
            {
              indicatorType = EEntityIndicatorType.None;
              bShowIndicator = true;
            }
          }
        }
      }

      if (bShowIndicator)
      {
        if (indicatorType != EEntityIndicatorType.None)
        {
          m_BuildingStateIndicator.ShowUpgradeMarker(this, indicatorType);
        }
        else
        {
          // Reattaches the indicator, which StartMove may have detached, while keeping the marker
          // hidden.
          m_BuildingStateIndicator.Attach();
          HideBuildingStateIndicator();
        }
      }
      else
      {
        HideBuildingStateIndicator();
      }
    }

    public void HideBuildingStateIndicator()
    {
      if (m_BuildingStateIndicator != null)
      {
        m_BuildingStateIndicator.HideUpgradeMarker();
      }
    }

    /// <summary>
    /// Width and height of a shape in cells; shapes not listed count as 1x1.
    /// </summary>
    public static IntVector2 GetShapeOffset(EBuildingShape _shape)
    {
      int width;
      int height;

      switch (_shape)
      {
        case EBuildingShape.Cross_3x3:
          width=3;
          height=3;
          break;

        case EBuildingShape.Square_1x1:
          width = 1;
          height = 1;
          break;

        case EBuildingShape.Square_1x2:
          width = 1;
          height = 2;
          break;

        case EBuildingShape.Square_2x1:
          width = 2;
          height = 1;
          break;

        case EBuildingShape.Square_2x2:
          width = 2;
          height = 2;
          break;

        default:
          width = 1;
          height = 1;
          break;
      }

      return new IntVector2(width, height);
    }

    /// <summary>
    /// Inclusive rectangle test from the anchor cell: a 2x2 building at (4,7) contains x 4..5 and y
    /// 7..8, so (6,7) returns false.
    /// </summary>
    public bool ContainsGridPosition(IntVector2 _gridPosition)
    {
      if (((_gridPosition.X >= PositionGrid.X) && (_gridPosition.X <= PositionGrid.X + (ShapeWidth - 1))) &&
          ((_gridPosition.Y >= PositionGrid.Y) && (_gridPosition.Y <= PositionGrid.Y + (ShapeHeight - 1))))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Handles the sparkling-new flag once on the own base: it clears the flag in the base, plays
    /// the finish effect and queues the level-up window for OnUIUpdateTick. For a headquarters, any
    /// aspect difference between the previous and the current level plays the new-buildings
    /// animation.
    /// </summary>
    public void CheckSparklingNew()
    {
      if (BuildingObject.SparklingNew)
      {
        var currentBase = DataManager.OwnPlayer.GetBase(View.CurrentBaseId);
        if (currentBase != null && currentBase.IsOwnPlayerBase() && View.ShowBaseUIElements)
        {
          currentBase.BuildingRemoveSparklingNew(BuildingObject);

          PlayUpgradeFinishedEffect();

          if (BuildingObject.ShowsLevelUpWindow())
            m_bUpgradeWindowNeedsShow = true;

          if (BuildingObject.IsNewCreatedNotification)
          {
            currentBase.BuildingRemoveIsNewCreatedNotification(BuildingObject);
          }

          if (BuildingObject.IsHeadquarters())
          {
            var buildingStatic = MDMain.Instance.Buildings.GetById(BuildingObject.MDBuildingId);
            var aspectDiff = buildingStatic.GetAspectDiff(BuildingObject.UpgradeLevel - 1, BuildingObject.UpgradeLevel, true, true);
            if (aspectDiff.Count > 0)
            {
              Application.Instance.MainUI.PlayNewBuildingsAvailablAnimation();
            }
          }
        }
      }
    }

    /// <summary>
    /// Movable buildings on the own base get the move arrows effect, which is created once and then
    /// repositioned and reattached on later selections. All selections try to show the weapon
    /// range.
    /// </summary>
    public override void SelectEntity()
    {
      base.SelectEntity();

      if (View.IsOwnPlayerBase && BuildingObject.IsUserMovable((EFTUEProgress)DataManager.OwnPlayer.FTUEProgress))
      {
        if (m_MoveArrowsEffect == null)
        {
          m_MoveArrowsEffect = new VisEffect(View.Scene, View.SoundScene, m_BuildingEffectPaths.MoveArrows, PositionWorld, 0, false, false, false);
        }
        else
        {
          m_MoveArrowsEffect.SetWorldPosition(PositionWorld);
          m_MoveArrowsEffect.Attach();
        }

        m_MoveArrowsEffect.ResetPhase();
        // The phases are reset first so a reused effect starts again from prepare.
        m_MoveArrowsEffect.SchedulePhase(CRCs.Effect.PhasePrepare, 1);
        m_MoveArrowsEffect.SchedulePhase(CRCs.Effect.PhasePerform, int.MaxValue);
      }

      ShowRangeDecal(true);
    }

    public override void DeselectEntity()
    {
      base.DeselectEntity();

      if (m_MoveArrowsEffect != null)
      {
        m_MoveArrowsEffect.ResetPhase();
        // The arrows finish with the impact phase and are detached once it ends, but are kept for
        // the next selection.
        m_MoveArrowsEffect.PlayPhase(CRCs.Effect.PhaseImpact, _onDestroyed: delegate(bool _bIsRollback)
        {
          m_MoveArrowsEffect.Detach();
        });
      }

      ShowRangeDecal(false);
    }

    /// <summary>
    /// A decal is made only for weapons with minimum range 0 and a positive maximum range. It grows
    /// from zero to a square of the maximum range: range 5 with grid resolution 2 gives
    /// (-10,-10,10,10) over 0.2 s, fading in over 0.15 s. Hiding reverses this and lets the fade
    /// destroy the decal.
    /// </summary>
    public void ShowRangeDecal(bool _bShow)
    {
      if (_bShow)
      {
        if (m_RangeDecal == null)
        {
          if (BuildingObject != null)
          {
            MDUnit unit = BuildingObject.GetMDUnit();
            if (unit != null && unit.Weapon != null)
            {
              if (unit.Weapon.AttackRangeMin == 0 && unit.Weapon.AttackRangeMax > 0)
              {
                m_RangeDecal = new TerrainDecal(View.MainDecalSystem,
                                                View, Node,
                                                MDMain.Instance.Base.Icons.RangeDecal,
                                                TerrainDecalSortOrder.Top,
                                                false);
                m_RangeDecal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);

                Vector4 targetSize = new Vector4(-1, -1, 1, 1) * (float) unit.Weapon.AttackRangeMax * new Vector4(View.GridResolution.X, View.GridResolution.Z, View.GridResolution.X, View.GridResolution.Z);
                m_RangeDecal.AddEffect(new ScaleEffect(Vector4.Zero, targetSize, 0.2f));
                m_RangeDecal.AddEffect(new FadeEffect(0, 1, 0.15f, _loopCount: 1));
              }
            }
          }

          if (UnitObject != null)
          {
            MDUnit unit = UnitObject.GetMDUnit();
            if (unit != null && unit.Weapon != null)
            {
              if (unit.Weapon.AttackRangeMin == 0 && unit.Weapon.AttackRangeMax > 0)
              {
                m_RangeDecal = new TerrainDecal(View.MainDecalSystem,
                                                View, Node,
                                                MDMain.Instance.Base.Icons.RangeDecal,
                                                TerrainDecalSortOrder.Top,
                                                false);
                m_RangeDecal.SetInstanceData(TerrainDecal.InstanceDataNoShadow);

                Vector4 targetSize = new Vector4(-1, -1, 1, 1) * (float) unit.Weapon.AttackRangeMax * new Vector4(View.GridResolution.X, View.GridResolution.Z, View.GridResolution.X, View.GridResolution.Z);
                m_RangeDecal.AddEffect(new ScaleEffect(Vector4.Zero, targetSize, 0.2f));
                m_RangeDecal.AddEffect(new FadeEffect(0, 1, 0.15f, _loopCount: 1));
              }
            }
          }
        }
      }
      else
      {
        if (m_RangeDecal != null)
        {
          m_RangeDecal.AddEffect(new ScaleEffect(m_RangeDecal.Size, Vector4.Zero, 0.2f));
          m_RangeDecal.AddEffect(new FadeEffect(1, 0, 0.15f, _loopCount: 1) { DestroyDecal = true });
          // Dropped right away; the fade effect with DestroyDecal owns the decal from here on.
          m_RangeDecal = null;
        }
      }
    }

    /// <summary>
    /// Returns -1 when neither object is set, which happens after Dispose.
    /// </summary>
    public long GetBuildingOrUnitId()
    {
      if (BuildingObject != null)
      {
        return BuildingObject.Id;
      }
      if (UnitObject != null)
      {
        return UnitObject.Id;
      }
      else
      {
        return -1;
      }
    }

    #region Movement

    /// <summary>
    /// True from StartMove until CancelMove or StopMove.
    /// </summary>
    public bool IsBeingMoved
    {
      get { return m_MoveEffect != null; }
    }

    /// <summary>
    /// The cell stored in the base state (building or NPC unit), not a position being dragged.
    /// </summary>
    public IntVector2 BaseBuildingPosition
    {
      // Needs one of the two objects; after Dispose both are null.
      get { return BuildingObject != null ? new IntVector2(BuildingObject.Coord) : new IntVector2(UnitObject.Position); }
    }

    /// <summary>
    /// Calling it again while moving returns the existing effect. The upgrade indicator is detached
    /// and the animation paused until CancelMove or StopMove.
    /// </summary>
    public MoveBuildingEffect StartMove()
    {
      if (m_MoveEffect == null)
      {
        m_MoveEffect = new MoveBuildingEffect(View, this);
        View.AddViewEffect(m_MoveEffect);
      }

      if (m_BuildingStateIndicator != null)
      {
        m_BuildingStateIndicator.Detach();
      }

      PauseAnimation();

      return m_MoveEffect;
    }

    /// <summary>
    /// Sends the building back to the centre of its stored cell: for cell (3,4), resolution 2 and a
    /// 2x2 shape, the half size is 2 and the target is (8, 0, -10). The upgrade marker is then
    /// rechecked and animation resumed.
    /// </summary>
    public void CancelMove()
    {
      if (m_MoveEffect != null)
      {
        float shapeHalfX = ShapeWidth * 0.5f * View.GridResolution.X;
        float shapeHalfZ = ShapeHeight * 0.5f * View.GridResolution.Z;

        IntVector2 positionGrid = new IntVector2(BuildingObject.Coord);
        Vector3 positionWorld = new Vector3(positionGrid.X * View.GridResolution.X + shapeHalfX, 0,
                                            -(positionGrid.Y * View.GridResolution.Z) - shapeHalfZ);

        m_MoveEffect.Cancel(positionWorld);
        m_MoveEffect.Dispose();
        m_MoveEffect = null;
      }

      CheckBuildingUpgradesAvailable();

      ResumeAnimation();
    }

    /// <summary>
    /// Ends the move without resetting the position; the stored cell reaches the view through
    /// OnBuildingChanged.
    /// </summary>
    public void StopMove()
    {
      if (m_MoveEffect != null)
      {
        m_MoveEffect.Dispose();
        m_MoveEffect = null;
      }

      CheckBuildingUpgradesAvailable();

      ResumeAnimation();
    }

    #endregion

    public void SetHealthbarVisibility(bool _bShow)
    {
      if (View != null && DataManager.OwnPlayer != null)
      {
        if (_bShow)
        {
          // Do not update building content state, since sometimes (pvp end)
          // we have destroyed buildings, but pips should still be shown
          // until the scout troop leaves. Only in rare cases a building
          // is destroyed before the scouted base is closed.
          m_bUpdateHealthbar = true;

          if (View.IsOwnPlayerBase)
          {
            View.UI.SetBuildingHealthbarVisible(this, true);
          }
          else
          {
            View.UI.SetBuildingHealthbarVisible(this, true);
          }

          // On showing, the current ratio is pushed at once instead of waiting for the next
          // change.
          float fHealthRatio = (float) BuildingObject.GetCurrentHealthRatio(View.GameBase.LastCombatStep);
          View.UI.UpdateBuildingHealthRatio(this, fHealthRatio);
        }
        else
        {
          m_bUpdateHealthbar = false;
          View.UI.SetBuildingHealthbarVisible(this, false);
        }
      }
    }

    /// <summary>
    /// BuildingCollected fires for every building, so reference equality keeps only this one, and
    /// only positive amounts play. Particle count is max(1, (int)(15 * min(1, amount / storage))):
    /// 50 of 200 gives 3.75, so 3. A storage of 0 makes the double division infinite, which caps at
    /// 15. Resource types without a case return without any effect.
    /// </summary>
    public void PlayCollectEffect(IBase _base, IBuilding _building, double _amountCollected)
    {
      if (ReferenceEquals(BuildingObject, _building) && View != null && _amountCollected > 0)
      {
        double resourceCount = DataManager.OwnPlayer.GetResourceCount(_building.GetResourceProductionType());
        // Adds the fractional part of the player's current count: a count of 120.6 and 10
        // collected gives 10.6.
        _amountCollected += resourceCount - Math.Floor(resourceCount);

        EResourceType resourceType = _building.GetResourceProductionType();
        String effectPath = "";

        switch (resourceType)
        {
          case EResourceType.GrindResource:
            effectPath = MDMain.Instance.Base.Effects.CollectGrindingResource;
            break;

          case EResourceType.ProgressResource:
            effectPath = MDMain.Instance.Base.Effects.CollectProgressionResource;

            // Progress resources also play an XP effect and XP particles, whose completion
            // triggers the power-level effect with the same amount.
            VisEffect xpCollectEffect = new VisEffect(View.Scene, View.SoundScene, MDMain.Instance.Base.Effects.CollectXPResource, PositionWorld, 0, false, false, false);
            xpCollectEffect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, _onDestroyed: delegate (bool _bIsRollback)
            {
              xpCollectEffect.Dispose();
            });

            double xpRatio = Math.Min(1, _amountCollected / _building.ResourceStorage);
            View.AddViewEffect(
              new CollectEffect<BaseView>(View, Math.Max(1, (int) (15 * xpRatio)),
                EResourceType.XP, PositionWorld + (new Vector3(0, 1, 0) * View.GridResolution),
                () => Application.Instance.MainUI.MainWindow.PowerLevelContainer.TryPlayAddPowerEffect(_amountCollected)), 0.0f);
            break;

          case EResourceType.SpeedupResource:
            effectPath = MDMain.Instance.Base.Effects.CollectSpeedupResources;
            break;

          default:
            return;
        }

        VisEffect collectEffect = new VisEffect(View.Scene, View.SoundScene, effectPath, PositionWorld, 0, false, false, false);
        collectEffect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, _onDestroyed: delegate (bool _bIsRollback)
        {
          collectEffect.Dispose();
        });

        View.AddViewEffect(
          new CollectEffect<BaseView>(View, Math.Max(1, (int) (15 * Math.Min(1, _amountCollected / _building.ResourceStorage))),
            resourceType, PositionWorld + (new Vector3(0, 1, 0) * View.GridResolution), null), 0.0f);

        // After collecting from a nuclear power plant, the fuel rod button availability is
        // rechecked.
        if (BuildingObject.IsNuclearPowerPlant())
        {
          View.CheckFuelRodUseAvailableButton();
        }
      }
    }

    /// <summary>
    /// Handler for the static BuildingCollected event; the filtering happens in PlayCollectEffect.
    /// </summary>
    private void OnBuildingCollected(IBase _base, IBuilding _building, double _amountCollected)
    {
      PlayCollectEffect(_base, _building, _amountCollected);
    }

    public long Id { get { return BuildingObject == null ? (UnitObject != null ? UnitObject.Id : -1) : BuildingObject.Id; } }
    /// <summary>
    /// Setting a new value rebuilds the mesh at once; setting the same value does nothing.
    /// </summary>
    public int AssetSetIndex
    {
      get { return m_iAssetSetIndex; }
      protected set
      {
        if (m_iAssetSetIndex == value)
        {
          return;
        }

        m_iAssetSetIndex = value;

        UpdateMesh();
      }
    }

    public int AssetSetCount
    {
      // 0 when neither object is set or no unit data is found.
      get { return MDUnit == null ? 0 : MDUnit.Visuals.AssetSets.Count; }
    }

    public MDUnit MDUnit
    {
      get
      {
        if (BuildingObject != null)
        {
          return BuildingObject.GetMDUnit();
        }

        if (UnitObject != null)
        {
          return UnitObject.GetMDUnit();
        }

        return null;
      }
    }

    public MDBuilding MDBuilding
    {
      get
      {
        if (BuildingObject != null)
        {
          return BuildingObject.GetMasterData();
        }

        if (UnitObject != null)
        {
          return UnitObject.GetAccordingMDBuilding();
        }

        return null;
      }
    }

    /// <summary>
    /// Picks an asset set for a cell so that it differs from the four direct neighbours of the same
    /// MDUnit (compared by reference). With 3 sets and a grid value of 7, the likely index is 1. If
    /// the left neighbour uses 1 and the front uses 0, only 2 remains and is returned. The likely
    /// index wins when it is still free or when every index is taken. The modulo needs at least one
    /// asset set.
    /// </summary>
    public static int CalculateAssetSetIndex(BaseView _view, MDUnit _mdUnit, IntVector2 _positionGrid)
    {
      // Left
      VisBuilding visBuildingLeft = _view.VisBuildingGetAtCoord(_positionGrid + new IntVector2(-1, 0), true);
      if (visBuildingLeft != null && visBuildingLeft.MDUnit != _mdUnit)
      {
        visBuildingLeft = null;
      }

      // Right
      VisBuilding visBuildingRight = _view.VisBuildingGetAtCoord(_positionGrid + new IntVector2(1, 0), true);
      if (visBuildingRight != null && visBuildingRight.MDUnit != _mdUnit)
      {
        visBuildingRight = null;
      }

      // Front
      VisBuilding visBuildingFront = _view.VisBuildingGetAtCoord(_positionGrid + new IntVector2(0, 1), true);
      if (visBuildingFront != null && visBuildingFront.MDUnit != _mdUnit)
      {
        visBuildingFront = null;
      }

      // Back
      VisBuilding visBuildingBack = _view.VisBuildingGetAtCoord(_positionGrid + new IntVector2(0, -1), true);
      if (visBuildingBack != null && visBuildingBack.MDUnit != _mdUnit)
        visBuildingBack = null;

      // Get likely index (preferred)
      int iLikelyIndex = _view.GetRandomGridValue(_positionGrid) % _mdUnit.Visuals.AssetSets.Count;

      // Preference
      if (visBuildingLeft == null && visBuildingRight == null && visBuildingFront == null && visBuildingBack == null)
      {
        return iLikelyIndex;
      }

      //Not allowed indexes
      List<int> allAvailableIndexes = new List<int>();
      for (int i = 0; i < _mdUnit.Visuals.AssetSets.Count; ++i)
      {
        allAvailableIndexes.Add(i);
      }

      if (visBuildingLeft != null)
      {
        allAvailableIndexes.Remove(visBuildingLeft.AssetSetIndex);
      }

      if (visBuildingRight != null)
      {
        allAvailableIndexes.Remove(visBuildingRight.AssetSetIndex);
      }

      if (visBuildingFront != null)
      {
        allAvailableIndexes.Remove(visBuildingFront.AssetSetIndex);
      }

      if (visBuildingBack != null)
      {
        allAvailableIndexes.Remove(visBuildingBack.AssetSetIndex);
      }

      if (allAvailableIndexes.Contains(iLikelyIndex) || allAvailableIndexes.Count == 0)
      {
        return iLikelyIndex;
      }

      return allAvailableIndexes[0];
    }

    public virtual void CalculateAssetSetIndex()
    {
      // Y is negated to match the PositionGrid convention, where grid Y grows as world Z falls.
      IntVector2 positionGrid = View.ConvertToGridPosition(PositionWorld) * new IntVector2(1, -1);
      AssetSetIndex = CalculateAssetSetIndex(View, MDUnit, positionGrid);
    }

    /// <summary>
    /// Plays once on the grid node; a second call while it runs does nothing.
    /// </summary>
    public void PlayeConstructionStartedEffect()
    {
      if (m_ConstructionStarted == null)
      {

        m_ConstructionStarted = new VisEffect(View.Scene, View.SoundScene,
                                              m_BuildingEffectPaths.ConstructionStarted,
                                              new List<Node> { GridNode });

        m_ConstructionStarted.PlayPhase(CRCs.Effect.PhasePrepare, _onDestroyed: delegate (bool _bIsRollback)
        {
          m_ConstructionStarted.Dispose();
          m_ConstructionStarted = null;
        });
      }
    }

    /// <summary>
    /// Only in the base view, for resource buildings or nuclear power plants that are not being
    /// moved. An effect still running is reused and its phases restarted; the impact phase's end
    /// disposes it.
    /// </summary>
    public void PlayCapacityUnlockedEffect()
    {
      if (Application.Instance.CurrentViewType == EViewType.Base)
      {
        if (BuildingObject.IsResourceBuilding() || BuildingObject.IsNuclearPowerPlant())
        {
          if (!IsInMoveState)
          {
            if (m_CapacityUnlockedEffect == null)
            {
              m_CapacityUnlockedEffect = new VisEffect(View.Scene, View.SoundScene,
                                                       m_BuildingEffectPaths.CapacityUnlockedEffect,
                                                       new List<Node> { GridNode, MeshNode });
            }

            m_CapacityUnlockedEffect.PlayPhase(CRCs.Effect.PhasePrepare);
            m_CapacityUnlockedEffect.SchedulePhase(CRCs.Effect.PhasePerform, 1);
            m_CapacityUnlockedEffect.SchedulePhase(CRCs.Effect.PhaseImpact, 1, _onDestroyed: delegate (bool _bIsRollback)
            {
              m_CapacityUnlockedEffect.Dispose();
              m_CapacityUnlockedEffect = null;
            });
          }
        }
      }
    }

    public void PlayeUpgradeStartedEffect()
    {
      if (m_UpgradeStartedEffect == null)
      {
        m_UpgradeStartedEffect = new VisEffect(View.Scene, View.SoundScene,
                                               m_BuildingEffectPaths.UpgradeStarted,
                                               new List<Node> { GridNode });

        m_UpgradeStartedEffect.PlayPhase(CRCs.Effect.PhasePrepare, _onDestroyed: delegate (bool _bIsRollback)
        {
          m_UpgradeStartedEffect.Dispose();
          m_UpgradeStartedEffect = null;
        });
      }
    }

    /// <summary>
    /// The callback runs after the effect is destroyed. If the effect is already playing, the call
    /// and its callback are both ignored.
    /// </summary>
    public void PlayUpgradeFinishedEffect(Action _callback = null)
    {
      if (m_UpgradeFinishedEffect == null)
      {
        m_UpgradeFinishedEffect = new VisEffect(View.Scene, View.SoundScene,
                                                m_BuildingEffectPaths.UpgradeFinished,
                                                new List<Node> { GridNode });

        m_UpgradeFinishedEffect.PlayPhase(CRCs.Effect.PhasePrepare, _onDestroyed: delegate (bool _bIsRollback)
        {
          m_UpgradeFinishedEffect.Dispose();
          m_UpgradeFinishedEffect = null;
          if (_callback != null)
          {
            _callback();
          }
        });
      }
    }

    public void PlayLevelUpgradeStartedEffect()
    {
      if (m_LevelUpgradeStartedEffect == null)
      {
        m_LevelUpgradeStartedEffect = new VisEffect(View.Scene, View.SoundScene,
                                               m_BuildingEffectPaths.LevelUpgradeStarted,
                                               new List<Node> { GridNode });

        m_LevelUpgradeStartedEffect.PlayPhase(CRCs.Effect.PhasePrepare, _onDestroyed: delegate (bool _bIsRollback)
        {
          m_LevelUpgradeStartedEffect.Dispose();
          m_LevelUpgradeStartedEffect = null;
        });
      }
    }

    /// <summary>
    /// Same pattern as PlayUpgradeFinishedEffect, with the level-upgrade effect path.
    /// </summary>
    public void PlayLevelUpgradeFinishedEffect(Action _callback = null)
    {
      if (m_LevelUpgradeFinishedEffect == null)
      {
        m_LevelUpgradeFinishedEffect = new VisEffect(View.Scene, View.SoundScene,
                                                m_BuildingEffectPaths.LevelUpgradeFinished,
                                                new List<Node> { GridNode });

        m_LevelUpgradeFinishedEffect.PlayPhase(CRCs.Effect.PhasePrepare, _onDestroyed: delegate (bool _bIsRollback)
        {
          m_LevelUpgradeFinishedEffect.Dispose();
          m_LevelUpgradeFinishedEffect = null;
          if (_callback != null)
          {
            _callback();
          }
        });
      }
    }

    #region Properties

    public EBuildingShape Shape { get; private set; }
    public IBuilding BuildingObject { get; set; }
    public INPCUnit UnitObject { get; set; }
    /// <summary>
    /// Private setter with a side effect: every change calls ShowBuildingCrane, with true only for
    /// values above 0.
    /// </summary>
    private long BuildStartStep
    {
      get { return m_iBuildStartStep; }
      set
      {
        if (m_iBuildStartStep == value)
        {
          return;
        }

        m_iBuildStartStep = value;

        ShowBuildingCrane(m_iBuildStartStep > 0);
      }
    }

    private int CurrentUpgradeLevel { get { return m_iCurrentUpgradeLevel; } set { m_iCurrentUpgradeLevel = value; } }
    public bool IsConstructionRunning { get { return m_bIsConstructionRunning; } set { m_bIsConstructionRunning = value; } }
    public bool IsInMoveState { get { return m_MoveEffect != null; } }
    /// <summary>
    /// Reads BuildingObject directly, so it only works on building instances.
    /// </summary>
    public long LastCollectionTime { get { return BuildingObject.ResourceStep; } }
    public bool IgnoreCollectionCooldown { get { return m_bIgnoreCollectionCooldown; } set { m_bIgnoreCollectionCooldown = value; } }
    public Vector3 UILevelOffset { get { return m_UILevelOffset; } }

    /// <summary>
    /// Buildings report health at the view's last combat step; NPC units ask the NPC base.
    /// </summary>
    public double HealthRatio
    {
      get
      {
        if (BuildingObject != null)
        {
          return BuildingObject.GetCurrentHealthRatio(View.GameBase.LastCombatStep);
        }

        return View.NpcBase.GetUnitHealthRatio(UnitObject);
      }
    }

    public VisEntityIndicator BuildingStateIndicator
    {
      get { return m_BuildingStateIndicator; }
    }

    public MDBuildingEffectPaths BuildingEffectPaths
    {
      get { return m_BuildingEffectPaths; }
    }

    #endregion

    /// <summary>
    /// After this, BuildingCells is null until InitBuildingCells runs.
    /// </summary>
    public static void ClearBuildingCells()
    {
      BuildingCells = null;
    }

    /// <summary>
    /// Rebuilds the same table as the field initializer.
    /// </summary>
    public static void InitBuildingCells()
    {
      BuildingCells = new Dictionary<EBuildingShape, List<IntVector2>>()
      {
        { EBuildingShape.Square_1x1, new List<IntVector2>()
        {
          new IntVector2(0, 0)
        }},
        { EBuildingShape.Square_1x2, new List<IntVector2>()
        {
          new IntVector2(0, 0),
          new IntVector2(0, 1),
        }},
        { EBuildingShape.Square_2x1, new List<IntVector2>()
        {
          new IntVector2(0, 0),
          new IntVector2(1, 0),
        }},
        { EBuildingShape.Square_2x2, new List<IntVector2>()
        {
          new IntVector2(0, 0),
          new IntVector2(1, 0),
          new IntVector2(0, 1),
          new IntVector2(1, 1),
        }},
      };
    }

    /// <summary>
    /// NoOptimization and NoInlining keep the increment as its own real call.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.NoOptimization |
        System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
    ]
    public static void IncrementResetCounter()
    {
      VersionManager.ResetCounter++;
    }

    /// <summary>
    /// Version change hooks: reset clears the shape-cell table, restart rebuilds it, and init
    /// increments the shared reset counter.
    /// </summary>
    internal static void VersionChangeReset()
    {
      ClearBuildingCells();
    }

    internal static void VersionChangeRestart()
    {
      InitBuildingCells();
    }

    internal static void VersionChangeInit()
    {
      IncrementResetCounter();
    }
  }
}
