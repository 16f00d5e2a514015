using System;
using System.Linq;

using Frontend.Data;
using Frontend.View.Region.Effects.SuperWeapons;
using Frontend.View.Region.Markers;
using Frontend.View.TerrainDecalSystem;

using GameStaticData;

using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Scene;
using SyraLin.Sound;

namespace Frontend.View.Region.VisEntities
{
  /// <summary>
  /// Entity for a superweapon strike. In the prepare stage it schedules the impact sound and
  /// explosion; in the crater stage it shows a ground decal and a highlight effect.
  /// </summary>
  public class VisSuperWeaponNukeSide : VisEntity
  {
    long m_CreateStep;
    long? m_ImpactStep;
    long m_OwnerPlayerId;
    IntVector2 m_ImpactPosition;

    VisEffect m_ImpactHighlightEffect;
    TerrainDecal m_Decal;
    SuperWeaponNukeEffect m_Nuke;

    bool m_bPlayedExplosionSound;
    long m_ExplosionSoundStep;

    public VisSuperWeaponNukeSide(RegionView _view, Cell _cell, ESuperWeaponType _type, long _id, long _secondId, uint _data, Data.RegionMapSector.ExtendedData _extendedData, bool _bIsSectorCreation)
      :
      base(EEntityType.SuperWeaponNukeSide, _view, _cell)
    {
      Id = _id;
      m_OwnerPlayerId = _secondId;
      NukeType = _type;

      // Extended data must come before InitVisuals because it sets the create step, impact step
      // and impact position used there.
      UpdateExtendedData(_extendedData);
      UpdateState(_data);

      SetRegionObjectType(ERegionObjectType.NukeImpact);
      CreatePickingBox(_view.GridResolution);

      InitVisuals();
    }

    public override void DisposeVisuals()
    {
      if (m_Decal != null)
      {
        m_Decal.Dispose();
        m_Decal = null;
      }

      if (m_Nuke != null)
      {
        m_Nuke.Disposed -= OnNukeDisposed;
        m_Nuke.Dispose();
        m_Nuke = null;
      }

      if (m_ImpactHighlightEffect != null)
      {
        m_ImpactHighlightEffect.Dispose();
        m_ImpactHighlightEffect = null;
      }

      base.DisposeVisuals();
    }

    public override void InitVisuals()
    {
      base.InitVisuals();

      switch (NukeType)
      {
        case ESuperWeaponType.NukePrepare:
          // we have no impact step right now, so create him based on prepare duration
          m_ImpactStep = m_CreateStep + DataManager.GetStepsForSeconds(MDMain.Instance.Nuke.NukePrepareDurationSeconds - 1); // start the nuke effect at last second as the effect itself has 0.5 seconds delay

          // add a new marker for these coordinates or get an existing one
          var marker = View.MarkerManager.GetMarkerAtGirdPositionByType<SuperWeaponNukeImpactMarker>(m_ImpactPosition, EMarkerType.SuperWeaponNukeImpact).FirstOrDefault();
          if (marker == null)
          {
            marker = new SuperWeaponNukeImpactMarker(View, m_ImpactPosition);
            View.MarkerManager.AddMarker(marker);
          }

          // add nuke duration as step
          m_ExplosionSoundStep = m_CreateStep + DataManager.GetStepsForSeconds(MDMain.Instance.Nuke.NukePrepareDurationSeconds - 3); // set sound effect earlier, so effect and sound is synchronized
          marker.AddEndStep(m_CreateStep + DataManager.GetStepsForSeconds(MDMain.Instance.Nuke.NukePrepareDurationSeconds)); // trigger own server update for changing the object type at the end of the prepare duration (existing nukes)
          break;

        case ESuperWeaponType.NukeCrater:
          m_Decal = new TerrainDecal(View.DecalSystem, View, Node, MDRegionObject.CraterDecal, TerrainDecalSortOrder.Ground, false);
          // The decal covers one grid cell on each side of the node: from -resolution to
          // +resolution on X and Z.
          m_Decal.Size = new Vector4(-1, -1, 1, 1) * new Vector4(View.GridResolution.X, View.GridResolution.Z, View.GridResolution.X, View.GridResolution.Z);
          break;
      }
    }

    public void UpdateNukeType(ESuperWeaponType _type)
    {
      // is this an update during the prepare state?
      if (NukeType == ESuperWeaponType.NukePrepare && _type == ESuperWeaponType.NukeCrater)
      {
        NukeType = _type;

        // add the crater decal here (because we skip the object update one server update which would create an explosion effect and also the crater decal)
        m_Decal = new TerrainDecal(View.DecalSystem, View, Node, MDRegionObject.CraterDecal, TerrainDecalSortOrder.Ground, false);
        m_Decal.Size = new Vector4(-1, -1, 1, 1) * new Vector4(View.GridResolution.X, View.GridResolution.Z, View.GridResolution.X, View.GridResolution.Z);
      }
      else
      {
        NukeType = _type;

        InitVisuals();
      }
    }

    protected override void UpdateStateInternal(uint _data)
    {

    }

    public override void UpdateExtendedData(Data.RegionMapSector.ExtendedData _extendedData)
    {
      Data.RegionMapSector.SuperWeaponData superWeaponData = _extendedData as Data.RegionMapSector.SuperWeaponData;
      if (superWeaponData != null)
      {
        m_CreateStep = superWeaponData.SpawnStep;
        m_ImpactStep = m_CreateStep + DataManager.GetStepsForSeconds(MDMain.Instance.Nuke.NukePrepareDurationSeconds - 1); // start the nuke effect at last second as the effect itself has 0.5 seconds delay
        m_ImpactPosition = new IntVector2((int)superWeaponData.PositionImpactX, (int)superWeaponData.PositionImpactY);
      }
    }

    public override void UpdateSecondId(long _id)
    {
      m_OwnerPlayerId = _id;
    }

    public override void OnNextFrame(float _deltaTime)
    {
      base.OnNextFrame(_deltaTime);

      long currentStep = DataManager.GetCurrentServerStep();
      
      // is nuke is the prepare stage?
      if (NukeType == ESuperWeaponType.NukePrepare)
      {
        // play explosion sound when the sound step is reached
        long explosionSoundDiff = DataManager.GetSecondsForSteps(Math.Max(0, m_ExplosionSoundStep - currentStep));
        if (explosionSoundDiff == 0 && !m_bPlayedExplosionSound)
        {
          m_bPlayedExplosionSound = true;

          Application.Instance.PlaySoundOnce(Frontend.Sound.AudioEvents.ui_superweapon_moab_impact, new DefaultNodeLink(GridNode));
        }
      }

      // do we have a nuke effect to spawn
      if (currentStep > 0 && m_Nuke == null && m_ImpactStep != null && m_ImpactStep <= currentStep)
      {
        // calculate how much steps the server currentStep is after the impact step
        long diff = DataManager.GetSecondsForSteps(Math.Max(0, currentStep - (m_ImpactStep.Value)));
        // The lateness in seconds is passed on to the effect as its start offset.
        if (diff < 1) // allow only visualizations for less than 1 second delay, otherwise better don't show it (could be bug)
        {
          // convert the grid impact position into a world position
          Vector3 impactPosition = View.ConvertGridPositionToWorldPosition(m_ImpactPosition);

          // create and add the world space effect
          m_Nuke = new SuperWeaponNukeEffect(View, impactPosition, diff);
          m_Nuke.Disposed += OnNukeDisposed;
          View.AddViewEffect(m_Nuke);
        }

        m_ImpactStep = null; // reset until a new one is created after we changed the nuke type
      }
    }

    protected override void HighlightChanged(bool value)
    {
      base.HighlightChanged(value);

      if (NukeType == ESuperWeaponType.NukeCrater)
      {
        if (value)
        {
          // convert gridposition to world pos
          Vector3 worldPosition = View.ConvertGridPositionToWorldPosition(m_ImpactPosition);

          // The highlight effect is placed one grid height above the impact cell.
          m_ImpactHighlightEffect = new VisEffect(View.Scene, View.SoundScene, MDRegionObject.ImpactHighlightEffect, worldPosition + new Vector3(0, View.GridResolution.Y, 0), 333000, false, false, false);
          // A phase length of int.MaxValue keeps the prepare phase running until the highlight is
          // removed.
          m_ImpactHighlightEffect.SchedulePhase(CRCs.Effect.PhasePrepare, int.MaxValue);
        }
        else
        {
          if (m_ImpactHighlightEffect != null)
          {
            m_ImpactHighlightEffect.Dispose();
            m_ImpactHighlightEffect = null;
          }
        }
      }
    }

    private void OnNukeDisposed()
    {
      // Once the explosion effect ends, the music returns to the region view type.
      if (Application.Instance.MusicHandler != null)
      {
        Application.Instance.MusicHandler.ViewType = Frontend.Sound.BackgroundMusicHandler.EViewType.Region;
      }

      m_Nuke.Disposed -= OnNukeDisposed;
      m_Nuke = null;
    }

    public override void OnUIUpdateTick()
    {
      base.OnUIUpdateTick();
    }

    public long Id { get; private set; }

    public ESuperWeaponType NukeType { get; private set; }

    public long ImpactStep
    {
      // Unlike m_ImpactStep, this is the full prepare duration with no one-second lead.
      get { return m_CreateStep + DataManager.GetStepsForSeconds(MDMain.Instance.Nuke.NukePrepareDurationSeconds); }
    }

    public override bool IsSelectable
    {
      get { return base.IsSelectable && NukeType == ESuperWeaponType.NukeCrater; }
    }

    public override string DisplayName
    {
      get { return Localization.Translate("SuperWeaponNukeCraterName"); }
    }

    public new MDRegionObjectNuke MDRegionObject
    {
      get { return base.MDRegionObject as MDRegionObjectNuke; }
    }
  }
}
