/*
 * Helpers that put NUI widget groups into states through proxies created from path strings.
 * LoadedGroupController toggles a switch between a loading view (index 0) and a loaded view (index
 * 1); for label groups it writes the text and switches to loaded in one call. NUIHelper sets up a
 * resource cost label: the amount text, a state switch for free, missing or affordable, and a
 * switch that picks the resource icon. A separate method does the same for a fuel-rod count
 * checked against the player's main base.
 */
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.View;
using Frontend.View.Region.VisEntities;
using GameState;
using GameStaticData;
using Magma.NUI.Proxy;
using SyraLin.Math;

namespace Frontend.UI.Util
{
  public class LoadedGroupController
  {
    public enum ELoadedGroupControllerType
    {
      Label,
      Custom,
      Invalid,
    }
    
    private string m_sSwitchNodePath;
    private string m_sContentNodeName;
    private ELoadedGroupControllerType m_eType = ELoadedGroupControllerType.Invalid;

    /// <summary>
    /// The group starts in its loading state as soon as it is constructed; the content path is
    /// needed only by the Label type.
    /// </summary>
    public LoadedGroupController(ELoadedGroupControllerType _eType, ProxyFactory _proxyFactory, string _sSwitchNodePath, string _sContentNodePath = null)
    {
      m_eType = _eType;
      m_sSwitchNodePath = _sSwitchNodePath;
      m_sContentNodeName = _sContentNodePath;

      ShowLoadingState(true, _proxyFactory);
    }

    public void SetText(string _sText, ProxyFactory _proxyFactory)
    {
      // Only the Label type writes anything; Custom and Invalid groups ignore the text and stay in
      // their current state.
      switch (m_eType)
      {
        case ELoadedGroupControllerType.Label:
          SwitchProxy swLoaded = _proxyFactory.Create<SwitchProxy>(m_sSwitchNodePath);
          LabelProxy lblContent = _proxyFactory.Create<LabelProxy>(m_sContentNodeName);

          lblContent.Text = _sText;
          swLoaded.CurrentIndex = 1;
          break;

        default:
          break;
      }
    }

    public void ShowLoadingState(bool _bShow, ProxyFactory _proxyFactory)
    {
      SwitchProxy swLoaded = _proxyFactory.Create<SwitchProxy>(m_sSwitchNodePath);

      swLoaded.CurrentIndex = _bShow ? 0 : 1; // The second state is the loaded state
    }
  }

  /// <summary>
  /// Helper class for common functions in NUIs
  /// </summary>
  public static class NUIHelper
  {
    public static void SetResourceLabelState(ProxyFactory _factory, string _sNUIPath, MDResourceAmount _cost, bool _bIsFree = false)
    {
      // A cost counts as missing when its amount exceeds the player's stock of that resource; the
      // amount is rounded half away from zero for display.
      SetResourceLabelState(_factory, _sNUIPath, _cost.Id, Numbers.Format(_cost.Amount, Numbers.ERoundingMode.Round), (_cost.Amount > DataManager.OwnPlayer.GetResourceCount(_cost.Id)), _bIsFree); 
    }

    public static void SetResourceLabelState(ProxyFactory _factory, string _sNUIPath, EResourceType _eType, string _sAmount, bool _bIsMissing, bool _bIsFree = false)
    {
      int iState;
      int iStateIcon;

      LabelProxy lblAmount = _factory.Create<LabelProxy>(_sNUIPath + "@lblAmount");
      // Free wins over missing: state 2 with a dash. A missing progress resource takes icon 2 and
      // any other missing resource icon 1, while an affordable cost shows state 0 with icon 0.
      if (_bIsFree)
      {
        iState = 2;
        iStateIcon = 0;
        lblAmount.Text = "-";
      }
      else
      {
        lblAmount.Text = _sAmount;
        if (_bIsMissing)
        {
          iState = 1;
          iStateIcon = _eType == EResourceType.ProgressResource ? 2 : 1;
        }
        else
        {
          iState = 0;
          iStateIcon = 0;
        }
      }

      SwitchProxy swtState = _factory.Create<SwitchProxy>(_sNUIPath + "@swtState");
      swtState.CurrentIndex = iState;

      SwitchProxy swtStateIcon = _factory.Create<SwitchProxy>(_sNUIPath + "@swtStateIcon");
      swtStateIcon.CurrentIndex = iStateIcon;

      // Types not listed keep index 0, the same as the grind resource; index 4 is left for fuel
      // rods, which SetFuelRodLabelState sets.
      int iSwitchResourceType = 0;
      switch (_eType)
      {
        case EResourceType.GrindResource:
          iSwitchResourceType = 0;
          break;

        case EResourceType.ProgressResource:
          iSwitchResourceType = 1;
          break;

        case EResourceType.SpeedupResource:
          iSwitchResourceType = 2;
          break;

        case EResourceType.Coolant:
          iSwitchResourceType = 3;
          break;

        case EResourceType.Premium:
          iSwitchResourceType = 5;
          break;
      }

      SwitchProxy swtResourceIcon = _factory.Create<SwitchProxy>(_sNUIPath + "@swtIconsResourceIcon");
      swtResourceIcon.CurrentIndex = iSwitchResourceType;
    }

    public static void SetFuelRodLabelState(ProxyFactory _factory, string _sNUIPath, int _iAmount)
    {
      LabelProxy lblAmount = _factory.Create<LabelProxy>(_sNUIPath + "@lblAmount");
      SwitchProxy swtState = _factory.Create<SwitchProxy>(_sNUIPath + "@swtState");
      SwitchProxy swtStateIcon = _factory.Create<SwitchProxy>(_sNUIPath + "@swtStateIcon");
      SwitchProxy swtResourceIcon = _factory.Create<SwitchProxy>(_sNUIPath + "@swtIconsResourceIcon");

      lblAmount.Text = string.Format("x{0}", Numbers.Format(_iAmount));

      // With no player or no main base the rods count as missing. Otherwise, for example, 2
      // required against 3 returned by GetAmountFuelRodSlots(false) gives state 0, and 4 required
      // gives state 1.
      bool bHavePlayerResource = false;
      IPlayer ownPlayer = DataManager.OwnPlayer;
      if (ownPlayer != null)
      {
        IBase base1 = DataManager.World.GetBases(ownPlayer.MainBase);
        if (base1 != null)
        {
          bHavePlayerResource = base1.GetAmountFuelRodSlots(false) >= _iAmount;
        }
      }

      if (bHavePlayerResource)
      {
        swtState.CurrentIndex = 0;
        swtStateIcon.CurrentIndex = 0;
      }
      else
      {
        swtState.CurrentIndex = 1;
        swtStateIcon.CurrentIndex = 1;
      }

      swtResourceIcon.CurrentIndex = 4;
    }
  }
}
