/*
 * Shows a popup listing an alliance's points of interest and lets the player sort them or open one
 * in a detail window. Open subscribes to the alliance's OnChange, resets the sort to Type, builds
 * the controls and requests the overview. OnGetPOIListInfo turns each result entry into a private
 * POI record, adding the static name, icon and sort order, then sorts it and writes the rows into
 * a virtual list. All UI writes go through NuiManager.SendUpdate delegates. The list and sort
 * handlers return early while m_aCurrentPOIs is still null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.UI.Util;
using GameStateServer;
using SyraLin.Util;
using GameState;
using SyraLin.Network;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Frontend.Data;
using SyraLin.Localization;
using GameStaticData;

namespace Frontend.UI.Windows.Alliance
{
  public class AlliancePOIListWindow : Window<RegionUI>, IBtnBackBehaviour
  {
    [PreloadTemplate(ETemplateCategory.Window)]
    public AlliancePOIListWindow( RegionUI _regionUI )
      : base( _regionUI, "GUI/Alliance/AlliancePOIListWindow.raw.nui", EWindowLayer.Popup2 )
    {
      // Clicks go to OnButtonClicked, and list scroll events go to OnVisibleItemsChanged, which
      // writes the rows again.
      EventHandlers[ EventType.ControlClicked ] = OnButtonClicked;
      EventHandlers[ EventType.VisibleItemsChanged ] = OnVisibleItemsChanged;
    }

    public static new void PreloadElements( PreloadTracker _tracker )
    {
      AddTemplate( _tracker, "GUI/Alliance/AlliancePOIListWindow.raw.nui" );
    }

    /// <summary>
    /// Open can run again on a reused instance, for example from the detail window's return
    /// callback. The old OnChange subscription is removed first so OnAllianceChanged is not
    /// attached twice.
    /// </summary>
    public void Open( IAlliance _alliance, Action _BackBtnCallback )
    {
      BtnBackController.Instance.RegisterBtnBackBehaviourWindow( this );

      if ( m_Alliance != null )
      {
        m_Alliance.OnChange -= OnAllianceChanged;
        m_Alliance = null;
      }
      m_Alliance = _alliance;
      m_BackBtnCallback = _BackBtnCallback;
      m_eCurrentSortBy = ESortBy.Type;

      m_Alliance.OnChange += OnAllianceChanged;
      // This first request passes no callback, so its result is not handled here. The list is
      // filled by the request at the end, which is sent after Open(false) because OnGetPOIListInfo
      // drops results while IsOpen is false.
      m_Alliance.GetPOIOverview( null );

      m_bIsInAlliance = DataManager.OwnPlayer.AllianceId > 0;

      CreateWindowObjects();
      UpdateUI();
      Open( false );

      m_Alliance.GetPOIOverview( OnGetPOIListInfo );
    }

    /// <summary>
    /// This close path drops the alliance subscription and clears m_Alliance. A later Open
    /// subscribes again.
    /// </summary>
    public void Close()
    {
      BtnBackController.Instance.DeregisterBtnBackBehaviourWindow( this );

      if ( m_Alliance != null )
      {
        m_Alliance.OnChange -= OnAllianceChanged;
        m_Alliance = null;
      }
      Close( true );
    }

    /// <summary>
    /// The first call creates the LoadedGroupController for the list. Later calls reuse it and put
    /// it back into the loading state, which UpdatePOIItems clears. The count label stays blank
    /// until a result arrives.
    /// </summary>
    private void CreateWindowObjects()
    {
      NuiManager.Instance.SendUpdate(
          delegate( ProxyFactory factory )
          {
            if ( !m_bGroupControllersInitialised )
            {
              m_bGroupControllersInitialised = true;
              m_lgPOIList = new LoadedGroupController( LoadedGroupController.ELoadedGroupControllerType.Custom, factory, Name + "@lgPOIItems" );
            }
            else
            {
              m_lgPOIList.ShowLoadingState( true, factory );
            }
            var lblPOIAmount = factory.Create< LabelProxy >( Name + "@lblPOIAmount" );
            lblPOIAmount.Text = "";
          } );
    }

    /// <summary>
    /// Deregisters, closes and then runs the caller's back callback if one was given. m_Alliance
    /// and its subscription are left as they are.
    /// </summary>
    void IBtnBackBehaviour.OnBtnBackPressed()
    {
      BtnBackController.Instance.DeregisterBtnBackBehaviourWindow( this );
      Close( false );

      if ( m_BackBtnCallback != null )
      {
        m_BackBtnCallback();
      }
    }

    /// <summary>
    /// Close, back and sort buttons are matched by a substring of the source path. Row buttons are
    /// matched by their exact SourceName.
    /// </summary>
    private void OnButtonClicked( EventProperties _eventProperties )
    {
      if ( _eventProperties.SourcePath.Contains( "btnClose" ) )
      {
        Close();
      }
      else if ( _eventProperties.SourcePath.Contains( "btnBack" ) )
      {
        BtnBackController.Instance.DeregisterBtnBackBehaviourWindow( this );
        Close( false );

        if ( m_BackBtnCallback != null )
        {
          m_BackBtnCallback();
        } 
      }
      else if ( _eventProperties.SourceName == "btnPOIName" ||
                _eventProperties.SourceName == "btnPOITypeClicked" )
      {
        ButtonEventData data = ( ButtonEventData ) ( _eventProperties.Data );
        int POIListIndex;
        // Tag holds the row's index in m_aCurrentPOIs, as written by UpdatePOIItems. A tag that is
        // not a number does nothing. An index out of range still closes the window but opens no
        // detail window.
        if ( int.TryParse( data.Tag, out POIListIndex ) )
        {
          BtnBackController.Instance.DeregisterBtnBackBehaviourWindow( this );
          Close( false );
          if ( POIListIndex >= 0
            && POIListIndex < m_aCurrentPOIs.Count )
          {
              // The detail window gets a callback that reopens this list with the same alliance
              // and back callback. Because Open resets the sort, the list comes back sorted by
              // Type.
              this.UI.OpenPOIInformationWindow( ( short ) m_aCurrentPOIs[ POIListIndex ].MDPOIId,
                ( ) => { Open( m_Alliance, m_BackBtnCallback ); } );
          }
        }
      }
      else if ( _eventProperties.SourcePath.Contains( "btnSortByType" ) )
      {
        UpdateAndSortListBy( ESortBy.Type );
      }
      else if ( _eventProperties.SourcePath.Contains( "btnSortByName" ) )
      {
        UpdateAndSortListBy( ESortBy.Name );
      }
      else if ( _eventProperties.SourcePath.Contains( "btnSortByLevel" ) )
      {
        UpdateAndSortListBy( ESortBy.Level );
      }
      else if ( _eventProperties.SourcePath.Contains( "btnSortByBonus" ) )
      {
        UpdateAndSortListBy( ESortBy.Bonus );
      }
    }

    public void UpdateUI()
    {
      NuiManager.Instance.SendUpdate(
        delegate( ProxyFactory factory )
        {
          var swtBackButton = factory.Create< SwitchProxy >( Name + "@swtBackButton" );
          // Index 0 is used when there is no back callback and index 1 when there is one.
          swtBackButton.CurrentIndex = ( m_BackBtnCallback == null ) ? 0 : 1;

          var lblTitle = factory.Create< LabelProxy >( Name + "@lblTitle" );
          lblTitle.Text = Localization.TranslateFormat( "POIOverviewOfX", m_Alliance.Name );
        } );
    }

    public void UpdatePOIListVisibility()
    {
      // Only called after m_aCurrentPOIs has been assigned. Switch index 0 shows the list and
      // index 1 shows the warning. The warning text differs for the player's own alliance and
      // another alliance.
      bool bAllianceHasPOIs = m_aCurrentPOIs.Count > 0;

      NuiManager.Instance.SendUpdate(
        delegate( ProxyFactory factory )
        {
          var swtPOIListVisible = factory.Create< SwitchProxy >( Name + "@swtPOIListVisible" );
          swtPOIListVisible.CurrentIndex = bAllianceHasPOIs ? 0 : 1;

          if ( !bAllianceHasPOIs )
          {
            var lblWarningNoPOIs = factory.Create< LabelProxy >( Name + "@lblWarningNoPOIs" );
            
            if ( m_Alliance.Id == DataManager.OwnPlayer.AllianceId )
            {
              lblWarningNoPOIs.Text = Localization.Translate( "ConquerPOIsToGetSuperWeapons" );
            }
            else
            {
              lblWarningNoPOIs.Text = Localization.Translate( "AllianceHasNoPOIs" );
            }
          }
        } );
    }

    public void OnGetPOIListInfo( AllianceGetPOIOverviewResult _result )
    {
      // Results that arrive after the window closed are ignored.
      if ( IsOpen )
      {
        NuiManager.Instance.SendUpdate(
          delegate( ProxyFactory factory )
          {
            var lblPOIAmount = factory.Create< LabelProxy >( Name + "@lblPOIAmount" );
            lblPOIAmount.Text = Localization.TranslateFormat( "POINumberOfPOIsX", _result.POIs.Length );
          } );

        // The list is rebuilt from scratch on every result, so entries from an earlier result are
        // discarded.
        m_aCurrentPOIs = new List< POI >( _result.POIs.Length );
        foreach ( var poiEntry in _result.POIs )
        {
          // An unknown static id leaves the name empty. An unknown type leaves sort order 0 and an
          // empty icon, and such entries sort by that 0 under Type.
          string sName = "";
          var POIStatic = MDMain.Instance.PointsOfInterestsStatic.GetById(poiEntry.MDPOIId);
          if ( POIStatic != null )
          {
            sName = POIStatic.Name;
          }

          int iSortOrder = 0;
          string sTexture = "";
          // The entry's Type is matched against each static type's Id cast to byte.
          var eType = MDMain.Instance.PointOfInterestTypes.FirstOrDefault< MDPointOfInterestTypeData >( b => ( byte ) b.Id == poiEntry.Type );
          if ( eType != null )
          {
            iSortOrder = eType.Visuals.SortOrder;
            sTexture = eType.Visuals.Icon;
          }

          m_aCurrentPOIs.Add(
            new POI
            {
              Type = ( EPointOfInterestType ) poiEntry.Type,
              Name = sName,
              Level = poiEntry.Level,
              Bonus = poiEntry.Bonus,
              MDPOIId = poiEntry.MDPOIId,
              Texture = sTexture,
              SortOrder = iSortOrder
            }
          );
        }

        // Applies the last chosen sort again so that a refresh keeps the player's ordering.
        UpdateAndSortListBy( m_eCurrentSortBy );
        UpdatePOIListVisibility();
      }
    }

    private void OnVisibleItemsChanged( EventProperties _eventProperties )
    {
      if ( m_aCurrentPOIs == null )
      {
        return;
      }
      NuiManager.Instance.SendUpdate(
        delegate( ProxyFactory factory )
        {
          UpdatePOIItems( factory );
        } );
    }

    /// <summary>
    /// Writes every entry, not only the visible ones. A row's position equals its index in
    /// m_aCurrentPOIs, and that index is stored as the Tag of both row buttons. At the end the
    /// loading state is turned off.
    /// </summary>
    public void UpdatePOIItems( ProxyFactory _factory )
    {
      var ListPOIItems = _factory.Create< VirtualListBoxProxy >( Name + "@ListPOIItems" );
      ListPOIItems.ItemCount = m_aCurrentPOIs.Count;

      int iVisibleItemIndex = 0;
      foreach ( POI poi in m_aCurrentPOIs )
      {
        var lblPOIName = ListPOIItems.GetItem< LabelProxy >( iVisibleItemIndex, "lblPOIName" );
        lblPOIName.Text = poi.Name;

        var lblPOILevel = ListPOIItems.GetItem< LabelProxy >( iVisibleItemIndex, "lblPOILevel.lblTechLevel" );
        lblPOILevel.Text = poi.Level.ToString();

        var lblProductionBonus = ListPOIItems.GetItem< LabelProxy >( iVisibleItemIndex, "lblProductionBonus" );
        // Achievement entries always show the invalid text, whatever their bonus.
        if ( poi.Type == EPointOfInterestType.Achievement )
        {
          lblProductionBonus.Text = Localization.Translate( "POIBonusStatusInvalid" );
        }
        else
        {
          // A bonus of -1 means lost and 0 means none. Other values are divided by 60 with integer
          // division, so a bonus of 150 gives 2 in the formatted text.
          if ( poi.Bonus == -1 )
          {
            lblProductionBonus.Text = Localization.Translate( "POIBonusStatusLost" );
          }
          else if ( poi.Bonus == 0 )
          {
            lblProductionBonus.Text = Localization.Translate( "POIBonusStatusNone" );
          }
          else
          {
            lblProductionBonus.Text = Localization.TranslateFormat( "POIBonusXhours", poi.Bonus / 60 );
          }
        }

        var bmpSuperWeaponType = ListPOIItems.GetItem< BitmapProxy >( iVisibleItemIndex, "bmpSuperWeaponType" );
        bmpSuperWeaponType.Texture = poi.Texture;

        var btnPOITypeClicked = ListPOIItems.GetItem< ButtonProxy >( iVisibleItemIndex, "btnPOITypeClicked" );
        btnPOITypeClicked.Tag = iVisibleItemIndex.ToString();

        var btnPOI = ListPOIItems.GetItem< ButtonProxy >( iVisibleItemIndex, "btnPOIName" );
        btnPOI.Tag = iVisibleItemIndex.ToString();

        ++iVisibleItemIndex;
      }

      m_lgPOIList.ShowLoadingState( false, _factory );    
    }

    /// <summary>
    /// The sort is stored even when no data has arrived yet, so the first result uses it. List.Sort
    /// is not stable, but each comparer breaks ties on further fields.
    /// </summary>
    private void UpdateAndSortListBy( ESortBy _eSortBy )
    {
      m_eCurrentSortBy = _eSortBy;
      if ( m_aCurrentPOIs == null )
      {
        return;
      }
      switch ( _eSortBy )
      {
        case ESortBy.Type:
          m_aCurrentPOIs.Sort( POI.SortByType );
          break;

        case ESortBy.Name:
          m_aCurrentPOIs.Sort( POI.SortByName );
          break;

        case ESortBy.Level:
          m_aCurrentPOIs.Sort( POI.SortByLevel );
          break;

        case ESortBy.Bonus:
          m_aCurrentPOIs.Sort( POI.SortByBonus );
          break;
      }

      NuiManager.Instance.SendUpdate(
        delegate( ProxyFactory factory )
        {
          UpdatePOIItems( factory );
        } );
    }

    public override void OnNextFrame( float _deltaTime )
    {
    }

    public override void OnUIUpdateTick()
    {
    }

    /// <summary>
    /// On any alliance change, the title and back switch are refreshed and the overview is
    /// requested again, unless Close has already cleared m_Alliance.
    /// </summary>
    private void OnAllianceChanged( ChangeReason reason )
    {
      m_bIsInAlliance = DataManager.OwnPlayer.AllianceId > 0;

      UpdateUI();
      if ( m_Alliance != null )
      {
        m_Alliance.GetPOIOverview( OnGetPOIListInfo );
      }
    }

    private enum ESortBy { Type, Name, Level, Bonus };
    /// <summary>
    /// A snapshot of one overview entry, joined with its static name, icon and type sort order.
    /// </summary>
    private class POI
    {
      public int MDPOIId;
      public EPointOfInterestType Type;
      public int Level;
      public int Bonus;
      public string Name;
      public string Texture;
      public int SortOrder;

      /// <summary>
      /// Ascending bonus, so lost (-1) comes first, then none (0), then timed bonuses. Ties are
      /// broken by name ascending, then by higher level first.
      /// </summary>
      public static int SortByBonus( POI _a, POI _b )
      {
       int iCompareValue = _a.Bonus.CompareTo( _b.Bonus );
       if ( iCompareValue == 0 )
       {
         iCompareValue = _a.Name.CompareTo( _b.Name );
         if ( iCompareValue == 0 )
         {
           iCompareValue = _b.Level.CompareTo( _a.Level );
         }
       }

       return iCompareValue;
      }

      /// <summary>
      /// Highest level first, for example 5 before 3. Ties are broken by name ascending.
      /// </summary>
      public static int SortByLevel( POI _a, POI _b )
      {
        int iCompareValue = _b.Level.CompareTo( _a.Level );
        if ( iCompareValue == 0 )
        {
          iCompareValue = _a.Name.CompareTo( _b.Name );
        }

        return iCompareValue;
      }

      /// <summary>
      /// Name ascending. Entries with the same name put the higher level first.
      /// </summary>
      public static int SortByName( POI _a, POI _b )
      {
        int iCompareValue = _a.Name.CompareTo( _b.Name );
        if ( iCompareValue == 0 )
        {
          iCompareValue = _b.Level.CompareTo( _a.Level );
        }

        return iCompareValue;
      }

      /// <summary>
      /// Static type sort order ascending, then higher level first, then name ascending.
      /// </summary>
      public static int SortByType( POI _a, POI _b )
      {
        int iCompareValue = _a.SortOrder.CompareTo( _b.SortOrder );
        if ( iCompareValue == 0 )
        {
          iCompareValue = _b.Level.CompareTo( _a.Level );
          if ( iCompareValue == 0 )
          {
            iCompareValue = _a.Name.CompareTo( _b.Name );
          }
        }
        return iCompareValue;
      }
    }

    /// <summary>
    /// Set by Open and cleared by Close. It is the source of OnChange events and of the overview
    /// requests.
    /// </summary>
    private GameState.IAlliance m_Alliance = null;
    private Action m_BackBtnCallback = null;
    /// <summary>
    /// Reset to Type by Open and changed by the sort buttons. It is reapplied whenever a new result
    /// arrives.
    /// </summary>
    private ESortBy m_eCurrentSortBy;

    /// <summary>
    /// Makes sure the LoadedGroupController is created only once for this instance.
    /// </summary>
    private bool m_bGroupControllersInitialised = false;
    private LoadedGroupController m_lgPOIList = null;
    private bool m_bIsInAlliance = false;

    /// <summary>
    /// Stays null until the first accepted result. Its order is the row order and also the meaning
    /// of the button tags.
    /// </summary>
    private List< POI > m_aCurrentPOIs;

    /// <summary>
    /// No static state: nothing to clear on a version change.
    /// </summary>
    internal static void VersionChangeReset()
    {
    }
  }
}
