/*
 * Drives the loot panel shown for a selected target (a player base, fort, outpost or NPC camp),
 * writing labels, icons and switch states through NUI proxies whose paths are built from the
 * container's name. One of the Init overloads must run first: it creates the loot dictionary,
 * subscribes once to the player's main base, puts the loading switch into its loading state and
 * records whether the target is damaged, is a progress camp and is out of fuel-rod range.
 * UpdateLootDisplay with a dictionary then stores the loot, reads the fuel-rod state from the own
 * base and shows the loaded state. Later changes from ModifyResource or SetShowAvailable set
 * NeedRefresh, which OnUIUpdateTick consumes, while base change events re-render at once.
 */
using Frontend.Data;
using GameState;
using GameStaticData;
using Frontend.DataExtensions;
using Frontend.View.Region.VisEntities;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Network;
using Magma.NUI;
using Magma.NUI.Proxy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Frontend.UI.Util
{
  public class LootOverviewContainer
  {
    private string m_Name;
    private bool m_bIsProgressCamp;

    private IBase m_OwnBase;

    /// <summary>
    /// Copy of the own base's four fuel-rod slot values, refreshed by UpdateFuelRodValues; values
    /// above zero count as occupied slots.
    /// </summary>
    private int[] m_aFuelRodSlots;
    private int m_iMaxFuelRodSlots;
    private int m_iCurrentFreeFuelRodSlots;

    /// <summary>
    /// Progress-resource amount in the current loot, zero when the loot has no such entry; zero or
    /// less marks the loot as empty for the fuel-rod switch.
    /// </summary>
    private long m_iCurrentProgressionLoot;
    /// <summary>
    /// Set only when the nuclear power plant exists, is not under construction and has a level
    /// above zero; while the plant is missing or still building it keeps its earlier value, and
    /// Clean sets it back to false.
    /// </summary>
    private bool m_bHasFinishedNuclearPowerPlant;

    private bool m_bTargetIsDamaged;
    /// <summary>
    /// Only progress camps can be out of range; every other target leaves this false.
    /// </summary>
    private bool m_bTargetOutOfFuelRodRange;

    public LootOverviewContainer(string _name)
    {
      m_Name = _name;
    }

    public void Init(VisEntity _visEntity)
    {
      LootData = new Dictionary<GameStaticData.EResourceType, long>();

      // The base is looked up and subscribed on the first Init only; later Init calls reuse it
      // until Clean unsubscribes and clears it, so the handler is never added twice.
      if (m_OwnBase == null)
      {
        m_OwnBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
        m_OwnBase.OnChange += OnBaseChange;
      }

      // Index 0 of the loading switch is the loading view; UpdateLootDisplay with a dictionary
      // moves it to index 1 once data arrives.
      NuiManager.Instance.SendUpdate((_factory) =>
      {
        SwitchProxy sProxy = _factory.Create<SwitchProxy>(Name + "@loadingGroup");
        sProxy.CurrentIndex = 0;
      });

      m_bIsProgressCamp = false;

      m_bTargetIsDamaged = false;
      // Only bases, forts, outposts and NPC camps set the damage flag; any other entity type
      // leaves the target undamaged and not a progress camp.
      switch (_visEntity.Type)
      {
        case EEntityType.Base:
          VisBase baseE = _visEntity as VisBase;
          m_bTargetIsDamaged = baseE.IsDamaged;
          break;
        case EEntityType.Fort:
        case EEntityType.Outpost:
          VisFort fortE = _visEntity as VisFort;
          m_bTargetIsDamaged = fortE.IsDamaged;
          break;
        case EEntityType.NPCCamp:
          VisNPCCamp npcCampE = _visEntity as VisNPCCamp;
          m_bTargetIsDamaged = npcCampE.IsDamaged;
          m_bIsProgressCamp = npcCampE.CampType == ENPCCampType.ProgressCamp;
          break;
      }

      if(m_bIsProgressCamp)
      {
        // Grid distance from the own main base to the target, compared with the global maximum
        // loot distance; for example a distance of 12.5 against a maximum of 10 marks the camp out
        // of range.
        double dDistance = IntVector2.GetDistance(new IntVector2(m_OwnBase.Position), _visEntity.PositionGrid);
        m_bTargetOutOfFuelRodRange = dDistance > GameStaticData.MDMain.Instance.Globals.MaxPowerRodLootDistance;
      }
      else
      {
        m_bTargetOutOfFuelRodRange = false;
      }
    }

    public void Init(INPCBase _iNPCBase)
    {
      LootData = new Dictionary<GameStaticData.EResourceType, long>();

      if (m_OwnBase == null)
      {
        m_OwnBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
        m_OwnBase.OnChange += OnBaseChange;
      }

      NuiManager.Instance.SendUpdate((_factory) =>
      {
        SwitchProxy sProxy = _factory.Create<SwitchProxy>(Name + "@loadingGroup");
        sProxy.CurrentIndex = 0;
      });

      m_bTargetIsDamaged = _iNPCBase.IsDamaged;
      m_bIsProgressCamp = _iNPCBase.Type == 5;

      if (m_bIsProgressCamp)
      {
        double dDistance = IntVector2.GetDistance(new IntVector2(m_OwnBase.Position), new IntVector2(_iNPCBase.Position));
        m_bTargetOutOfFuelRodRange = dDistance > GameStaticData.MDMain.Instance.Globals.MaxPowerRodLootDistance;
      }
      else
      {
        m_bTargetOutOfFuelRodRange = false;
      }
      
    }

    /// <summary>
    /// A player base is never treated as a progress camp, so no range check is made here.
    /// </summary>
    public void Init(IBase _iBase)
    {
      LootData = new Dictionary<GameStaticData.EResourceType, long>();

      if (m_OwnBase == null)
      {
        m_OwnBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
        m_OwnBase.OnChange += OnBaseChange;
      }

      NuiManager.Instance.SendUpdate((_factory) =>
      {
        SwitchProxy sProxy = _factory.Create<SwitchProxy>(Name + "@loadingGroup");
        sProxy.CurrentIndex = 0;
      });

      m_bTargetIsDamaged = _iBase.IsDamaged;
      m_bIsProgressCamp = false;
      m_bTargetOutOfFuelRodRange = false;
    }

    /// <summary>
    /// Resets the plant and damage flags and detaches from the base; LootData and the other cached
    /// values stay until the next Init.
    /// </summary>
    public void Clean()
    {
      m_bHasFinishedNuclearPowerPlant = false;
      m_bTargetIsDamaged = false;

      if (m_OwnBase != null)
      {
        m_OwnBase.OnChange -= OnBaseChange;
        m_OwnBase = null;
      }
    }

    public void UpdateLootDisplay(Dictionary<GameStaticData.EResourceType, long> _lootData)
    {
      // A null input empties the existing dictionary instead of replacing it; otherwise the
      // caller's dictionary is kept by reference, so later ModifyResource calls write into it.
      if (_lootData == null)
      {
        LootData.Clear();
      }
      else
      {
        LootData = _lootData;
      }

      // Fuel-rod values must be read before rendering because UpdateLootDisplay chooses the
      // fuel-rod view from them.
      UpdateFuelRodValues();

      UpdateLootDisplay();

      NuiManager.Instance.SendUpdate((_factory) =>
      {
        SwitchProxy sProxy = _factory.Create<SwitchProxy>(Name + "@loadingGroup");
        sProxy.CurrentIndex = 1;
      });
    }

    /// <summary>
    /// Called each UI tick; does nothing until SetShowAvailable or ModifyResource has flagged a
    /// change.
    /// </summary>
    public void OnUIUpdateTick()
    {
      if (NeedRefresh)
      {
        //update the fuelrods because their might be new fuelrods
        UpdateFuelRodValues();
        //Update the loot, because the amount can change with every quest finish/progress update
        UpdateLootDisplay();
      }
    }

    /// <summary>
    /// Any change of the own base re-reads the fuel rods and re-renders at once, without waiting
    /// for the tick; the reason is not used.
    /// </summary>
    private void OnBaseChange(ChangeReason reason)
    {
      UpdateFuelRodValues();
      UpdateLootDisplay();
    }

    public void SetShowAvailable(bool _showAvailable)
    {
      if (_showAvailable != ShowAvailable)
      {
        ShowAvailable = _showAvailable;

        NeedRefresh = true;
      }
    }

    /// <summary>
    /// A missing entry starts from zero and the sum is clamped at zero: 100 plus -150 stores 0, and
    /// -30 on an absent type stores 0 as well. Nothing happens before Init has created the
    /// dictionary.
    /// </summary>
    public void ModifyResource(GameStaticData.EResourceType _eType, long _iAmount)
    {
      if(LootData != null)
      {
        long iResourceCurrentAmount = 0;
        LootData.TryGetValue(_eType, out iResourceCurrentAmount);

        iResourceCurrentAmount += _iAmount;

        LootData[_eType] = Math.Max(0, iResourceCurrentAmount);

        NeedRefresh = true;
      }
    }

    /// <summary>
    /// Fuel-rod data is read only for progress camps with a known own base; the progress amount is
    /// read from the loot on every call.
    /// </summary>
    private void UpdateFuelRodValues()
    {
      if(m_OwnBase != null && m_bIsProgressCamp)
      {
        m_aFuelRodSlots = GetFuelRodSlots();
        m_iMaxFuelRodSlots = m_OwnBase.GetMaxFuelRodSlots();
        m_iCurrentFreeFuelRodSlots = m_OwnBase.GetAmountFuelRodSlots(true);

        //check that the nuclear powerplant is still builded
        IBuilding nuclearBuilding = m_OwnBase.GetNuclearPowerPlantBuilding();
        if(nuclearBuilding != null && !nuclearBuilding.IsConstructionRunning)
        {
          m_bHasFinishedNuclearPowerPlant = m_OwnBase.GetNuclearPowerPlantBuildingLevel() > 0;
        }
      }

      // TryGetValue writes 0 when the loot has no progress resource.
      LootData.TryGetValue(GameStaticData.EResourceType.ProgressResource, out m_iCurrentProgressionLoot);
    }

    /// <summary>
    /// All proxy writes happen inside one SendUpdate callback that reads the cached fields, so
    /// UpdateFuelRodValues should have run first.
    /// </summary>
    public void UpdateLootDisplay()
    {
      NuiManager.Instance.SendUpdate((_factory) =>
      {
        bool bDisplayFuelrods = false;
        bool bIsLootEmpty = m_iCurrentProgressionLoot <= 0;

        // Fuel rods are offered only for progress camps with a finished plant and at least one
        // slot. With a free slot they always are; with all slots taken, the smallest occupied rod
        // is compared with the loot: slots 3, 5, 2, 4 with loot 4 give 2 < 4, so rods are shown.
        if (m_bIsProgressCamp && m_bHasFinishedNuclearPowerPlant && m_iMaxFuelRodSlots > 0)
        {
          if(m_iCurrentFreeFuelRodSlots > 0 )
          {
            //we have a free slot. so we should be able to loot there
            bDisplayFuelrods = true;
          }
          else
          {
            //if we have no free slot but the "best" slot contain more fuelrods than we can loot, disable the looting
            bDisplayFuelrods = m_aFuelRodSlots.Where(f => f > 0).Min() < m_iCurrentProgressionLoot;
          }
        }

        ListBoxProxy lstbProxy = _factory.Create<ListBoxProxy>(Name + ".lstResources@");
        List<ListBoxChild> lstBoxChildren = new List<ListBoxChild>();
        // Child names icnlbl plus the resource type are the paths the value loop below writes
        // into, so both loops filter types the same way: the progress resource is left out of the
        // list, and the speedup resource appears only once its tutorial component is unlocked.
        foreach (KeyValuePair<GameStaticData.EResourceType, long> kvp in LootData)
        {
          if(kvp.Key != GameStaticData.EResourceType.ProgressResource && (kvp.Key != GameStaticData.EResourceType.SpeedupResource || DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.ResourceSpeedup)))
          {
            string sIconName = "LabelIcon";
            // Windows whose name starts with RegionContextMenuWindow use the shadowed icon
            // template.
            if (m_Name.StartsWith("RegionContextMenuWindow"))
            {
              sIconName = "IconLabelLightShadow";
            }

            ListBoxChild child = new ListBoxChild(sIconName, string.Format("icnlbl{0}", kvp.Key));
            lstBoxChildren.Add(child);
          }
        }
        lstbProxy.Children = lstBoxChildren;

        //normal loot case (NPC normal, Base etc.)
        SwitchProxy swNormalOrProgress = _factory.Create<SwitchProxy>(Name + "@swtNormalOrProgressWithoutNuclearPower");
        swNormalOrProgress.CurrentIndex = 0;

        //control the visibility of the loot item for progressionresource
        bool bAllResources = m_bIsProgressCamp;

        SwitchProxy swProgressResVisibility = _factory.Create<SwitchProxy>(Name + "@swtProgressionResourceVisibility");
        // Index 0 shows the progress-resource entry for progress camps, and index 1 hides it for
        // other targets.
        swProgressResVisibility.CurrentIndex = bAllResources? 0 : 1;

        SwitchProxy fuelRodAvailable = _factory.Create<SwitchProxy>(Name + "@swtFuelRodAvailable");
        // The order sets priority: out of range (3) wins over empty loot or a damaged target (2),
        // then rods offered (0), else rods not offered (1).
        if (m_bTargetOutOfFuelRodRange)
        {
          fuelRodAvailable.CurrentIndex = 3;
        }
        else if (bIsLootEmpty || m_bTargetIsDamaged)
        {
          fuelRodAvailable.CurrentIndex = 2;
        }
        else if(bDisplayFuelrods)
        {
          fuelRodAvailable.CurrentIndex = 0;
        }
        else
        {
          fuelRodAvailable.CurrentIndex = 1;
        }

        //go thru all resources to set there values
        foreach (KeyValuePair<GameStaticData.EResourceType, long> kvp in LootData)
        {
          // The progress resource gets its own label instead of a list child.
          if(kvp.Key == GameStaticData.EResourceType.ProgressResource)
          {
            LabelProxy lblProgressionValue = _factory.Create<LabelProxy>(Name + "@lblProgressionValue");
            lblProgressionValue.Text = Numbers.Format(kvp.Value, Numbers.ERoundingMode.Floor);
          }
          else if(kvp.Key != GameStaticData.EResourceType.SpeedupResource || (kvp.Key == GameStaticData.EResourceType.SpeedupResource && DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.ResourceSpeedup)))
          {
            LabelProxy lResource = _factory.Create<LabelProxy>(string.Format("{0}.lstResources.icnlbl{1}@.lblText", Name, kvp.Key));
            lResource.Text = Numbers.Format(kvp.Value, Numbers.ERoundingMode.Floor);
            lResource.IsHitTestVisible = false;

            BitmapProxy imgResource = _factory.Create<BitmapProxy>(string.Format("{0}.lstResources.icnlbl{1}.imgIcon@", Name, kvp.Key));
            imgResource.IsHitTestVisible = false;
            imgResource.Texture = GameStaticData.MDResourceType.GetIcon(kvp.Key);
          }
        }

        // Only progress camps fill the plant and fuel-rod parts of the panel.
        if(bAllResources)
        {
          LabelProxy fuelRodErrorReason = _factory.Create<LabelProxy>(Name + "@lblCollectErrorReason");

          SwitchProxy playerHasFuelRod = _factory.Create<SwitchProxy>(Name + "@swtPlayerHasFuelRod");

          if(!m_bHasFinishedNuclearPowerPlant)
          {
            //Nuclear powerplant is missing so go with another view for NuclearPowerPlant missing
            swNormalOrProgress.CurrentIndex = 1;
          }

          if(bDisplayFuelrods)
          {
            //show the best rod! which is the rod with the highest level in the slots
            int iBestRod = m_aFuelRodSlots.Max();
            // All slots at zero means the player has no rod, shown at index 0; otherwise index 1
            // shows the highest slot value.
            if (iBestRod > 0)
            {
              playerHasFuelRod.CurrentIndex = 1;
              LabelProxy lblCurrentBestVal = _factory.Create<LabelProxy>(Name + "@lblCurrentBestValue");
              lblCurrentBestVal.Text = Numbers.Format(iBestRod);

            }
            else
            {
              playerHasFuelRod.CurrentIndex = 0;
            }
          }
          else
          {
            //user hasn't select the nuclear powerplant himself or has no slots available
            if(m_bHasFinishedNuclearPowerPlant && m_iMaxFuelRodSlots > 0)
            {
              LabelProxy lblCurrentWorstValue = _factory.Create<LabelProxy>(Name + "@lblCurrentWorstValue");
              // Shows the smallest occupied slot value, the same one compared with the loot above.
              lblCurrentWorstValue.Text = Numbers.Format(m_aFuelRodSlots.Where(f => f > 0).Min());
            }
          }
        }
      });

      // Cleared after the update is sent, so OnUIUpdateTick stays idle until the next change.
      NeedRefresh = false;
    }

    /// <summary>
    /// Copies the four slot fields into a new array; returns null when there is no own base.
    /// </summary>
    private int[] GetFuelRodSlots()
    {
      if(m_OwnBase != null)
      {
        int[] aSlots = new int[4];
        aSlots[0] = m_OwnBase.FuelRodSlot0;
        aSlots[1] = m_OwnBase.FuelRodSlot1;
        aSlots[2] = m_OwnBase.FuelRodSlot2;
        aSlots[3] = m_OwnBase.FuelRodSlot3;
        return aSlots;
      }
      return null;
    }

    /// <summary>
    /// Created empty by Init, then replaced or cleared by UpdateLootDisplay with a dictionary.
    /// </summary>
    private Dictionary<GameStaticData.EResourceType, long> LootData
    {
      get;
      set;
    }

    public bool IsProgressCamp
    {
      get
      {
        return m_bIsProgressCamp;
      }
    }

    private bool ShowAvailable
    {
      get;
      set;
    }

    /// <summary>
    /// Set by SetShowAvailable and ModifyResource, cleared by the parameterless UpdateLootDisplay.
    /// </summary>
    private bool NeedRefresh
    {
      get;
      set;
    }

    public string Name
    {
      get
      {
        return m_Name;
      }
    }

    /// <summary>
    /// No static state: nothing to clear on a version change.
    /// </summary>
    internal static void VersionChangeReset()
    {
    }
  }
}
