/*
 * Runs the region view's windows and markers. The constructor builds each window once.
 * ActivateInternal subscribes to change events of the own player, its alliance, its main base and
 * its boss camp, and those handlers reopen or close the base, ruin and boss markers and the super
 * weapon bar when the data changes. Selecting an entity on the map opens or closes the context
 * menu and collects any support reward on that grid cell. The public Open, Close and property
 * members hand the owned windows to other code. DeactiveInternal removes the subscriptions and
 * closes the windows, so activation and deactivation should alternate: OwnPlayerAllianceLoaded is
 * added without a prior removal and would otherwise fire twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Frontend.Data;
using Frontend.View;
using Frontend.View.Region.VisEntities;
using GameState;
using GameStaticData;
using SyraLin.Math;
using SyraLin.Network;
using Frontend.UI.Windows;
using Frontend.UI.Windows.Combat;
using Frontend.UI.Windows.Region;
using Frontend.UI.Windows.Shop;
using Frontend.DataExtensions;
using Frontend.ExtensionMethods;
using Frontend.UI.Windows.Alliance;
using Frontend.UI.Windows.Base;
using Frontend.UI.Windows.Support;

using SyraLin.Util;
using Simulation.Communication;
using SimulationShared.Combat;

namespace Frontend.UI
{
	/// <summary>
	/// Region-level UI that owns one instance of each region window for the lifetime of the view
	/// and forwards open and close requests to them.
	/// </summary>
	public class RegionUI : UI<RegionView>
	{
        #region members

        /// <summary>
        /// Alliance whose OnChange currently has OnAllianceChanged attached; it is set to null on
        /// deactivation so the next activation reads it again.
        /// </summary>
        private IAlliance m_Alliance;

        private BaseInformationWindow m_BaseInformationWindow;
        private OutpostInformationWindow m_OutpostInformationWindow;
        private PoiInformationWindow m_POIInformationWindow;
        private RegionContextMenuWindow m_ContextMenuWindow;
        
        /// <summary>
        /// Marker for the player's destroyed base, shown only while the base reports
        /// IsRuinMarkerVisible and hidden after a successful ruin-marker-off command.
        /// </summary>
        private PlayerBaseRuinDistanceMarkerWindow m_PlayerBaseRuinDistanceMarker;
	    private PlayerBaseDistanceMarkerWindow m_PlayerBaseDistanceMarker;
	    private WashingtonDistanceMarkerWindow m_WashingtonMarker;
	    /// <summary>
	    /// Guide markers keyed by exact world position, so only a call with the identical Vector3
	    /// reuses or closes the same marker.
	    /// </summary>
	    private Dictionary<Vector3, DistanceMarkerWindow<RegionUI, RegionView>> m_GuideDistanceMarkerWindows;
	    /// <summary>
	    /// Guide UI markers keyed by an int built from achievement and step in
	    /// OpenOrCreateGuideUIDistanceMarker.
	    /// </summary>
	    private Dictionary<int, DistanceMarkerWindow<RegionUI, RegionView>> m_GuideUIDistanceMarkerWindows;

        private BossCampDistanceMarkerWindow m_BossCampDistanceMarkerWindow;

	    private MissingCurrencyWindow m_MissingCurrencyWindow;
        private MissingResourceConfirmationWindow m_MissingResourceConfirmationWindow;
        private AttackerOverviewWindow m_AttackerOverviewWindow;
        private RelocateBaseWindow m_RelocateBaseWindow;
        private MoveBaseContextMenuWindow m_MoveBaseContextMenuWindow;
        private MoveBaseInfoWindow m_MoveBaseInfoWindow;

	    private CollectSupportRewardMarkerController m_CollectSupportRewardMarkerController;
        private SupportMenuWindow m_SupportMenuWindow;
        private SupporterListWindow m_SupporterListWindow;
        private ScrapSupportConfirmationWindow m_ScrapSupportConfirmationWindow;

        private AlliancePOIListWindow m_AlliancePOIListWindow;

        private SuperWeaponBarWindow m_SuperWeaponBarWindow;
        private SuperWeaponInfoWindow m_SuperWeaponInfoWindow;
        private SuperWeaponLaunchConfirmationWindow m_SuperWeaponLaunchConfirmationWindow;
        private ConfirmationContextWindow<RegionUI> m_SuperWeaponConfirmationContextWindow;
        private SuperWeaponNukeInformationWindow m_SuperWeaponNukeInformationWindow;
        private SuperWeaponNukeReportWindow m_SuperWeaponNukeReportWindow;

	    private OverviewMapWindow m_OverviewMapWindow;
        private LongDistanceMoveConfirmationWindow m_LongDistanceMoveConfirmationWindow;
        private ReconWindow m_ReconWindow;

        /// <summary>
        /// Main base whose OnChange currently has OnPlayerBaseChanged attached. ActivateInternal
        /// compares against it to avoid subscribing the same base twice.
        /// </summary>
        private IBase m_PlayerBase;

        #endregion

        public RegionUI(RegionView _view)
            : base(_view)
        {
            // Every window gets this UI as its owner. Windows that exist only as types are
            // preloaded statically, and no instance is held here.
            m_BaseInformationWindow = new BaseInformationWindow(this);
            m_OutpostInformationWindow = new OutpostInformationWindow(this);
            m_POIInformationWindow = new PoiInformationWindow(this);
            m_ContextMenuWindow = new RegionContextMenuWindow(this);
            m_PlayerBaseRuinDistanceMarker = new PlayerBaseRuinDistanceMarkerWindow(this, "_PlayerBaseRuin");
            m_PlayerBaseDistanceMarker = new PlayerBaseDistanceMarkerWindow(this, "_PlayerBase");
            m_WashingtonMarker = new WashingtonDistanceMarkerWindow(this);
            m_GuideDistanceMarkerWindows = new Dictionary<Vector3, DistanceMarkerWindow<RegionUI, RegionView>>();
            m_GuideUIDistanceMarkerWindows = new Dictionary<int, DistanceMarkerWindow<RegionUI, RegionView>>();
            m_BossCampDistanceMarkerWindow = new BossCampDistanceMarkerWindow(this);
            m_MissingCurrencyWindow = new MissingCurrencyWindow(this);
            m_MissingResourceConfirmationWindow = new MissingResourceConfirmationWindow(this);
            m_AttackerOverviewWindow = new AttackerOverviewWindow(this);
            m_RelocateBaseWindow = new RelocateBaseWindow(this);
            m_MoveBaseContextMenuWindow = new MoveBaseContextMenuWindow(this);
            m_MoveBaseInfoWindow = new MoveBaseInfoWindow(this);
            m_CollectSupportRewardMarkerController = new CollectSupportRewardMarkerController(this);
            m_SupportMenuWindow = new SupportMenuWindow(this);
            m_SupporterListWindow = new SupporterListWindow(this);
            m_ScrapSupportConfirmationWindow = new ScrapSupportConfirmationWindow(this);
            m_AlliancePOIListWindow = new AlliancePOIListWindow(this);
            m_SuperWeaponBarWindow = new SuperWeaponBarWindow(this);
            m_SuperWeaponInfoWindow = new SuperWeaponInfoWindow(this);
            m_SuperWeaponLaunchConfirmationWindow = new SuperWeaponLaunchConfirmationWindow(this);
            m_SuperWeaponConfirmationContextWindow = new ConfirmationContextWindow<RegionUI>(this);
            m_SuperWeaponNukeInformationWindow = new SuperWeaponNukeInformationWindow(this);
            m_SuperWeaponNukeReportWindow = new SuperWeaponNukeReportWindow(this);
            m_OverviewMapWindow = new OverviewMapWindow(this);
            m_LongDistanceMoveConfirmationWindow = new LongDistanceMoveConfirmationWindow(this);
            m_ReconWindow = new ReconWindow(this);
            // Its field is declared further down the class. It is constructed and closed like the
            // others but is preloaded only on the old-version path.
            m_OrderOffenseUnitConfirmationWindow = new OrderOffenseUnitConfirmationWindow(this);
        }

        /// <summary>
        /// Wird nicht in UI.LoadElements aufgerufen, also von EngineLoadScreenState.LoadScreenShot
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            // With the old version flag set, the whole list comes from PreloadElementsOld, which
            // also preloads OrderOffenseUnitConfirmationWindow. The list below leaves that window
            // out.
            if (Version.UseOldVersion)
            {
                PreloadElementsOld(_tracker);
                return;
            }

            RegionContextMenuWindow.PreloadElements(_tracker);
            
            BaseInformationWindow.PreloadElements(_tracker);
            PoiInformationWindow.PreloadElements(_tracker);
            OutpostInformationWindow.PreloadElements(_tracker);

            PlayerBaseRuinDistanceMarkerWindow.PreloadElements(_tracker);
            PlayerBaseDistanceMarkerWindow.PreloadElements(_tracker);
            BossCampDistanceMarkerWindow.PreloadElements(_tracker);
			// LootOverviewWindow and AttackConfirmationWindow are preloaded here even though this
			// class holds no instance of them.
			LootOverviewWindow<RegionUI>.PreloadElements(_tracker);
            MissingCurrencyWindow.PreloadElements(_tracker);
            MissingResourceConfirmationWindow.PreloadElements(_tracker);
            AttackerOverviewWindow.PreloadElements(_tracker);

            MoveBaseContextMenuWindow.PreloadElements(_tracker);
            MoveBaseInfoWindow.PreloadElements(_tracker);
            RelocateBaseWindow.PreloadElements(_tracker);

            CollectSupportRewardMarker.PreloadElements(_tracker);

            SupportMenuWindow.PreloadElements(_tracker);
            SupporterListWindow.PreloadElements(_tracker);
            ScrapSupportConfirmationWindow.PreloadElements(_tracker);
            AlliancePOIListWindow.PreloadElements(_tracker);
            SuperWeaponBarWindow.PreloadElements(_tracker);
            SuperWeaponInfoWindow.PreloadElements(_tracker);
            SuperWeaponLaunchConfirmationWindow.PreloadElements(_tracker);
            ConfirmationContextWindow<RegionUI>.PreloadElements(_tracker);
            SuperWeaponNukeInformationWindow.PreloadElements(_tracker);
            SuperWeaponNukeReportWindow.PreloadElements(_tracker);
            AttackConfirmationWindow<RegionUI>.PreloadElements(_tracker);
            WashingtonDistanceMarkerWindow.PreloadElements(_tracker);
	        OverviewMapWindow.PreloadElements(_tracker);

            LongDistanceMoveConfirmationWindow.PreloadElements(_tracker);
            ReconWindow.PreloadElements(_tracker);
        }

        protected override void ActivateInternal()
		{
			// Activate runs before any subscription, and DeactivateRegion calls Deactivate in the
			// same role.
			Activate();
			// Removed again in DeactiveInternal; selection changes drive the context menu and
			// support reward collection.
			View.SelectedEntityChanged += OnSelectedEntityChanged;
			var player = DataManager.OwnPlayer;
			if (player != null)
			{
                // The Washington marker opens only once the corresponding FTUE component is
                // unlocked. Nothing in this method closes it; DeactivateRegion does.
                if (player.HasFTUEComponentUnlocked(EUIUnlockableComponents.RegionMarkerWashington))
                {
                    m_WashingtonMarker.Open();
                }
			    // Added without a prior removal, unlike the handlers below, so it relies on
			    // DeactivateRegion running between two activations.
			    PlayerExtensions.OwnPlayerAllianceLoaded += OnAllianceDataLoaded;
				// Removing before adding keeps exactly one subscription even if the handler is
				// still attached from an earlier activation.
				player.OnChange -= OnPlayerChanged;
				player.OnChange += OnPlayerChanged;

                var bossCamp = player.GetBossCamp();
                if (bossCamp != null)
                {
                    bossCamp.OnChange -= OnBossCampChanged;
                    bossCamp.OnChange += OnBossCampChanged;
                }
				// Looks up the main base through the world by the player's MainBase value. The
				// subscription is swapped only when this returns a different instance than the one
				// already held.
				var nPlayerBase = DataManager.World.GetBases(player.MainBase);
                if (m_PlayerBase != nPlayerBase)
                {
                    if (m_PlayerBase != null)
                    {
                        m_PlayerBase.OnChange -= OnPlayerBaseChanged;
                    }
                    m_PlayerBase = nPlayerBase;

                    if (m_PlayerBase != null)
                    {
                        m_PlayerBase.OnChange += OnPlayerBaseChanged;
                    }
                    // Runs the base handler at once so the base marker, ruin marker, boss marker
                    // and under-attack overlay reflect the current state without waiting for a
                    // change event.
                    OnPlayerBaseChanged(ChangeReason.Syncronisation);
                }

			    m_Alliance = player.GetAlliance();
                // The bar opens when either the player or the alliance has at least one super
                // weapon type. This method only opens it; closing on loss is left to
                // OnPlayerChanged and OnAllianceChanged.
                if ((player.SuperWeaponTypes != null && player.SuperWeaponTypes.Length > 0) || (m_Alliance != null && m_Alliance.SuperWeaponTypes != null && m_Alliance.SuperWeaponTypes.Length > 0))
                {
                    m_SuperWeaponBarWindow.Open();
                }

                if (m_Alliance != null)
                {
                    m_Alliance.OnChange -= OnAllianceChanged;
                    m_Alliance.OnChange += OnAllianceChanged;
                }

				//playerbase kann hier noch null sein
                UpdateBossMarker(true);
            }
		}

		protected override void DeactiveInternal()
		{
			View.SelectedEntityChanged -= OnSelectedEntityChanged;
			// All unsubscription and window closing lives in DeactivateRegion, which derived
			// classes may override.
			DeactivateRegion();
		}

		public void OpenBaseInformationFromPlayer(long _playerId, Action _backBtnCallback = null)
		{
			m_BaseInformationWindow.OpenPlayerId(_playerId, _backBtnCallback);
		}

        public void CloseContextMenu()
        {
            m_ContextMenuWindow.Close();
        }

        public void OpenPOIInformationWindow(short _iPoiMdId, Action _backButtonCallback = null)
        {
            m_POIInformationWindow.Open(_iPoiMdId, _backButtonCallback);
        }

        public void OpenAlliancePOIListWindow(IAlliance _alliance, Action _backBtnCallback = null)
        {
            m_AlliancePOIListWindow.Open(_alliance, _backBtnCallback);
        }

        /// <summary>
        /// Only the recon window has a full clean; the other windows are left as they are.
        /// </summary>
        public void FullClean()
		{
            m_ReconWindow.FullClean();
		}

        public void CloseMoveBaseContextMenuWindow()
        {
            m_MoveBaseContextMenuWindow.Close();
        }

        public void CloseMoveBaseInfoWindow()
        {
            m_MoveBaseInfoWindow.Close();
        }

        public void OpenMoveBaseInfoWindow()
        {
            m_MoveBaseInfoWindow.Open();
        }

        /// <summary>
        /// For convenience, calls 2nd overload of this method with the single <paramref name="_resourceRequirement"/> wrapped in a <see cref="MDCollection{TKey,TData}"/> object.
        /// </summary>
        public void OpenMissingCurrencyWindow(string _title, string _message, MDResourceAmount _resourceRequirement, Action<bool> _callback = null)
        {
            var resourceRequirements = new MDCollection<EResourceType, MDResourceAmount>();
            resourceRequirements.Add(_resourceRequirement);
            OpenMissingCurrencyWindow(_title, _message, resourceRequirements, _callback);
        }

        public void OpenMissingCurrencyWindow(string _title, string _message, MDCollection<EResourceType, MDResourceAmount> _costs, Action<bool> _callback = null)
        {
            m_MissingCurrencyWindow.Open(_title, _message, _costs, _callback);
        }

         public void OpenMissingResourceConfirmationWindow(Action<bool, long> _callback, EResourceType _resourceType, double _resourceAmount, int _iLevel, string _titleText,
             string _bodyText, string _gotoShopTitleText, string _gotoShopBodyText)
        {
            m_MissingResourceConfirmationWindow.Open(_callback, _resourceType, _resourceAmount, _iLevel, _titleText, _bodyText, _gotoShopTitleText, _gotoShopBodyText);
        }
         public void OpenMissingResourceConfirmationWindow(Action<bool, long> _callback, MDCollection<EResourceType, MDResourceAmount> _resourceCosts, Dictionary<EResourceType, int> _levels, 
             string _titleText, string _bodyText, string _gotoShopTitleText, string _gotoShopBodyText)
         {
             m_MissingResourceConfirmationWindow.Open(_callback, _resourceCosts, _levels, _titleText, _bodyText, _gotoShopTitleText, _gotoShopBodyText);
         }
			

        public void OpenLongDistanceMoveConfirmationWindow(long _iCooldownSeconds, IntVector2 _sourceGridPosition, IntVector2 _targetGridPosition, Action<bool> _callback)
        {
            m_LongDistanceMoveConfirmationWindow.Open(_iCooldownSeconds, _sourceGridPosition, _targetGridPosition, _callback);
        }

        public void OpenMoveBaseContextMenuWindow(VisObject _visObject, Action<bool> _callback, Func<bool> _checkOk = null, Func<bool> _checkResource = null)
        {
            m_MoveBaseContextMenuWindow.Open(_visObject, _callback, _checkOk, _checkResource);
        }

        public void UpdateMoveBaseLabels(double _moveCosts, long _cooldownTime, bool _canAffordSpeedup, bool _canAffordCooldown, int _iX, int _iY, double? _fHPBoost)
        {
            // The context menu gets cost, cooldown, affordability and target coordinates. The info
            // window gets only the HP boost, which may be null.
            m_MoveBaseContextMenuWindow.UpdateLabels(_moveCosts, _cooldownTime, _canAffordSpeedup, _canAffordCooldown, _iX, _iY);
            m_MoveBaseInfoWindow.UpdateLabels(_fHPBoost);
        }

        public void OpenRelocateBaseWindow()
        {
            m_RelocateBaseWindow.Open();
        }

	    public void OpenReconWindow()
	    {
            m_ReconWindow.Open();
	    }



        public void ShowCollectSupportRewardMarker(int _coord, bool _showPin)
        {
            m_CollectSupportRewardMarkerController.ShowMarker(_coord, _showPin);
        }

	    public void HideCollectSupportRewardMarker(int _coord)
	    {
            m_CollectSupportRewardMarkerController.HideMarker(_coord);
	    }

		public void OpenSupportMenuWindow(VisEntity _entity)
		{
		    m_SupportMenuWindow.Open(_entity);
		}

        public void OpenSupporterListWindow(long _targetBaseId, CombatSetup.ETargetType _targetType, string _sPlayerOrAllianceName, IPlayer _sourcePlayer, IPlayer _targetPlayer, Action _backBtnCallback)
		{
            m_SupporterListWindow.Open(_targetBaseId, _targetType, _sPlayerOrAllianceName, _sourcePlayer, _targetPlayer, _backBtnCallback);
		}

        public void OpenScrapSupportConfirmationWindow(Action<SupportMenuWindow.EScrapCommand> _callback)
		{
            m_ScrapSupportConfirmationWindow.Open(_callback);
		}


        #region private function

        /// <summary>
        /// Refreshes the super weapon bar and the cached alliance when the own player changes, then
        /// rechecks the boss marker, which follows the current view type here.
        /// </summary>
        private void OnPlayerChanged(ChangeReason reason)
        {
            IPlayer player = DataManager.OwnPlayer;
            if (player != null)
            {
                IAlliance alliance = player.GetAlliance();
                // Same rule as at activation, but the bar is also closed when neither the player
                // nor the alliance has any super weapon type left.
                if ((player.SuperWeaponTypes != null && player.SuperWeaponTypes.Length > 0) || (alliance != null && alliance.SuperWeaponTypes != null && alliance.SuperWeaponTypes.Length > 0))
                {
                    m_SuperWeaponBarWindow.Open();
                }
                else
                {
                    m_SuperWeaponBarWindow.Close();
                }


                // Reference comparison: the subscription is changed only when the player now
                // reports a different alliance object, including a change to or from null.
                if (alliance != m_Alliance)
                {
                    if (alliance != null)
                    {
                        alliance.OnChange -= OnAllianceChanged;
                    }
                    m_Alliance = alliance;
                    if (m_Alliance != null)
                    {
                        m_Alliance.OnChange += OnAllianceChanged;
                    }
                }

                // Without bOnActivate, so the boss marker is closed whenever the region view is
                // not the current view.
                UpdateBossMarker();
            }
        }

        /// <summary>
        /// The reason is not used; the bar state is always recomputed from the own player and its
        /// alliance, not from the alliance that raised the event.
        /// </summary>
        private void OnAllianceChanged(ChangeReason reason)
        {
            var player = DataManager.OwnPlayer;
            if (player != null)
            {
                IAlliance alliance = player.GetAlliance();
                if ((player.SuperWeaponTypes != null && player.SuperWeaponTypes.Length > 0)
                    || (alliance != null && alliance.SuperWeaponTypes != null && alliance.SuperWeaponTypes.Length > 0))
                {
                    m_SuperWeaponBarWindow.Open();
                }
                else
                {
                    m_SuperWeaponBarWindow.Close();
                }
            }
        }

        /// <summary>
        /// Handles the global alliance-loaded event. A new non-null alliance is rebound and the bar
        /// is refreshed at once, because no OnChange may follow for data that is already loaded.
        /// </summary>
        private void OnAllianceDataLoaded(ChangeReason reason)
        {
            IPlayer player = DataManager.OwnPlayer;
            if (player != null)
            {
                IAlliance alliance = player.GetAlliance();
                if (alliance != m_Alliance)
                {
                    if (alliance != null)
                    {
                        alliance.OnChange -= OnAllianceChanged;
                    }
                    m_Alliance = alliance;
                    if (m_Alliance != null)
                    {
                        m_Alliance.OnChange += OnAllianceChanged;
                        // Runs only when a non-null alliance replaced the cached one. A switch to
                        // null leaves the bar unchanged until the next player or alliance change.
                        OnAllianceChanged(reason);
                    }
                }
            }
        }

        /// <summary>
        /// One context menu is shared by all entities: it closes when it shows another entity, then
        /// opens for the new one. Reselecting the same entity calls Open again without closing
        /// first.
        /// </summary>
        private void OpenContextMenu(VisEntity _visEntity)
        {
            if (m_ContextMenuWindow.IsOpen && m_ContextMenuWindow.VisEntity != _visEntity)
            {
                m_ContextMenuWindow.Close();
            }

	        // While the super weapon info is showing, the bar's selection is reset before the
	        // context menu opens for the picked entity.
	        if(m_SuperWeaponInfoWindow.IsOpen)
	        {
	            m_SuperWeaponBarWindow.ResetSelection();
	        }

            m_ContextMenuWindow.Open(_visEntity);

        }

        public void CollectSingleSupportReward(int _iMarkerCoord)
        {
            m_CollectSupportRewardMarkerController.CollectSingleReward(_iMarkerCoord);
        }

        public void CollectAllSupportRewards()
        {
            m_CollectSupportRewardMarkerController.CollectAllRewards();
        }

        /// <summary>
        /// Casts a ray through the viewport centre onto the world, turns the hit into a grid cell
        /// and moves the camera to the nearest support reward marker. Example: a 1280x720 viewport
        /// gives the ray at (640, 360); a hit at world (105, 0, 47) with GridResolution 10 gives
        /// (10.5, 0, 4.7), and the int casts truncate that to cell (10, 4).
        /// </summary>
        public void FocusNearestSupportMarker()
	    {
			var application = Application.Instance;
			
			// Calculate screen center mapped to world
			float halfWidth = application.ViewportWidth / 2f;
			float halfHeight = application.ViewportHeight / 2f;
			Ray ray = application.RegionView.GetScreenToWorldRay(halfWidth, halfHeight);
			Vector3 focusEntityPositionWorld = application.RegionView.GetWorldPositionFromRay(ray);

			// Convert position from world to grid
			Vector3 focusOrigin = focusEntityPositionWorld / application.RegionView.GridResolution;
			IntVector2 focusOriginGridPosition = new IntVector2((int)focusOrigin.X, (int)focusOrigin.Z);

			// Check if there is a marker near
			Vector3 foundMarkerWorldPosition = m_CollectSupportRewardMarkerController.GetNearestMarkerPositionFromGridPosition(focusOriginGridPosition);
			// Vector3.Zero means no marker was found, so the camera stays where it is in that
			// case.
			if(foundMarkerWorldPosition != Vector3.Zero)
			{
				// The marker's world position is converted back to a grid cell because
				// FocusGridPosition works in grid coordinates.
				application.RegionView.FocusGridPosition(View.ConvertToGridPosition(foundMarkerWorldPosition), false);
			}
	    }

	    //Achievements
	    public void ClearGuideUIDistanceMarkers()
	    {
	        // Each marker is closed before it is disposed, and the dictionary is cleared only
	        // after the loop, because removing entries while enumerating it would throw.
	        foreach (DistanceMarkerWindow<RegionUI, RegionView> distanceMarker in m_GuideUIDistanceMarkerWindows.Values)
	        {
	            distanceMarker.Close();
                distanceMarker.Dispose();
	        }
	        m_GuideUIDistanceMarkerWindows.Clear();
	    }

        public void OpenOrCreateGuideDistanceMarker(Vector3 _positionWorld)
        {
            DistanceMarkerWindow<RegionUI, RegionView> marker;
            // if marker already exists in dictionary
            if (!m_GuideDistanceMarkerWindows.TryGetValue(_positionWorld, out marker))
            {
                //if not, create new one and add it in the dictionary 
                marker = new AchievementDistanceMarkerWindow<RegionUI, RegionView>(this, m_GuideDistanceMarkerWindows.Count.ToString());
                m_GuideDistanceMarkerWindows.Add(_positionWorld, marker);
            }

            // An existing marker for this exact position is reopened rather than duplicated.
            marker.Open(_positionWorld);
        }

        public void OpenOrCreateGuideUIDistanceMarker(EAchievement _eAchievement, int step, Vector2 _screenPosition)
        {
            DistanceMarkerWindow<RegionUI, RegionView> marker;
            // if marker already exists in dictionary
            var achievementInt = (int) _eAchievement;
            // The key joins the decimal digits of achievement and step and parses them as one int:
            // achievement 12 with step 3 gives "123", so key 123. Convert.ToInt32 throws
            // OverflowException when the joined digits exceed the int range.
            int guideUIMarkerKey = Convert.ToInt32(achievementInt + step.ToString());
            if (!m_GuideUIDistanceMarkerWindows.TryGetValue(guideUIMarkerKey, out marker))
            {
                //if not, create new one and add it in the dictionary 
                marker = new AchievementDistanceMarkerWindow<RegionUI, RegionView>(this, m_GuideUIDistanceMarkerWindows.Count.ToString());
                m_GuideUIDistanceMarkerWindows.Add(guideUIMarkerKey, marker);
            }

            // The UI marker opens at a screen position, while the world guide markers open at a
            // world position.
            marker.Open(_screenPosition);
        }

        public void CloseGuideDistanceMarker(Vector3 _positionWorld)
        {
            DistanceMarkerWindow<RegionUI, RegionView> marker;
            // An unknown position does nothing. A found marker is closed, disposed and removed so
            // a later call for that position creates a fresh one.
            if (m_GuideDistanceMarkerWindows.TryGetValue(_positionWorld, out marker))
            {
                marker.Close();
                marker.Dispose();
                m_GuideDistanceMarkerWindows.Remove(_positionWorld);
            }
        }


	    /// <summary>
	    /// Sends the ruin-marker-off game state command and hides the ruin marker only when the
	    /// server answers with error code 0; on any other code neither the marker nor _callback
	    /// changes.
	    /// </summary>
	    public void DismissRuinPlayerBaseMakrer(Action _callback = null)
	    {
	        if (_ruinCatchupCommand == null)
	        {
	            // The begin delegate is created once and kept in a static field shared by all
	            // instances until ResetRuinMarkerCommand clears it.
	            _ruinCatchupCommand = (_callback2) => DataManager.GameStateChannel.BeginRuinMarkerOff(_callback2, null);
	        }
	        DataManager.GameStateCommand(
                _ruinCatchupCommand,
                
                r =>
                {
                    // EndRuinMarkerOff reads the result of the channel call that the begin
                    // delegate started.
                    var deactivate = DataManager.GameStateChannel.EndRuinMarkerOff(r);
                    if (deactivate.m_ErrorCode == 0)
                    {
                        m_PlayerBaseRuinDistanceMarker.Close();
                        if(_callback != null)
                            _callback();
                    }
                }
                );
	    }



        protected void OnSelectedEntityChanged(VisEntity _oldSelection, VisEntity _newSelection)
        {
	        if (_newSelection  != null)
	        {
	            // These entity types get the context menu; selecting any other type closes it.
	            switch (_newSelection.Type)
	            {
	                case EEntityType.Base:
	                case EEntityType.NPCCamp:
	                case EEntityType.Fort:
	                case EEntityType.POI:
	                case EEntityType.Outpost:
                    case EEntityType.SuperWeaponNukeSide:
	                case EEntityType.Ruin:
                    case EEntityType.Blocker:
                        OpenContextMenu(_newSelection);
                        break;

	                default:
                        m_ContextMenuWindow.Close();
                        break;
	            }

                // The selected entity's grid position is turned into the same int coordinate that
                // support rewards store in Coord.
                var iBasePos = _newSelection.PositionGrid.ToInt();
                IPlayer ownPlayer = DataManager.OwnPlayer;
                // Selecting a cell that holds a support reward collects that single reward,
                // whatever the entity type.
                if (ownPlayer.AllSupportRewards.Any(el => el.Coord == iBasePos)) 
                {
                    CollectSingleSupportReward(iBasePos);
                }
	        }
	        else
	        {
                // Clearing the selection closes the context menu.
                m_ContextMenuWindow.Close();
	        }
        }

        /// <summary>
        /// Rebuilds the base markers and the under-attack overlay from m_PlayerBase, and is called
        /// both on base changes and directly after a new base is bound during activation.
        /// </summary>
        private void OnPlayerBaseChanged(ChangeReason reason)
        {
            var baseGridPos = new IntVector2(m_PlayerBase.Position);
            float terrainLevel = View.GetTerrainLevel(baseGridPos.X, baseGridPos.Y);
            // The marker sits at the grid position scaled by GridResolution plus
            // GridResolutionHalf2D, and its height is then replaced by the terrain level of that
            // cell.
            Vector3 markerWorldPos = baseGridPos.ToVector3X0Y() * View.GridResolution + View.GridResolutionHalf2D;
            markerWorldPos.Y = terrainLevel;

            m_PlayerBaseDistanceMarker.Open(markerWorldPos, true);
            UpdateBossMarker();

            if (m_PlayerBase.IsRuinMarkerVisible)
            {
                 // The ruin marker is opened only while the flag is set; this handler never closes
                 // it, so hiding goes through DismissRuinPlayerBaseMakrer or deactivation.
                 m_PlayerBaseRuinDistanceMarker.OpenIcon(View.ConvertGridPositionToWorldPosition(new IntVector2(m_PlayerBase.RuinCoord)), "BgrDestroyedBaseMarkerIcon");
            }

            // Any positive attack id means an incoming attack. NPC attacks show the translated NPC
            // faction name, player attacks show the attacker's name, and a blank name leaves an
            // empty string.
            if (m_PlayerBase.IncomingAttackId > 0)
            {
                string attackerName = "";
                if (m_PlayerBase.IncomingAttackIsNPC)
                {
                    attackerName = SyraLin.Localization.Localization.Translate("npcFaction");
                }
                else if (!string.IsNullOrWhiteSpace(m_PlayerBase.IncomingAttackPlayerName))
                {
                    attackerName = m_PlayerBase.IncomingAttackPlayerName;
                }
                Application.Instance.MainUI.UnderAttackOverlayWindow.OpenRegion(attackerName);
            }
        }

        /// <summary>
        /// Opens the boss marker at the boss camp's grid position or closes it. A position of 0 or
        /// less, a missing camp, a missing player or an inactive region view all close it.
        /// </summary>
        public void UpdateBossMarker(bool bOnActivate = false)
        {
            IPlayer ownPlayer = DataManager.OwnPlayer;
            if (ownPlayer != null)
            {
                ISpecialCamp bossCamp = ownPlayer.GetBossCamp();

                var bRegionViewActive = true;
                if(!bOnActivate)
                {
                    // Outside activation, the marker is shown only when the region view is the
                    // current view, so handlers firing from other views keep it closed.
                    bRegionViewActive = Application.Instance.CurrentViewType == EViewType.Region;
                }

                if (bossCamp != null && bossCamp.Position > 0 && bRegionViewActive)
                {
                    m_BossCampDistanceMarkerWindow.OpenIcon(View.ConvertGridPositionToWorldPosition(new IntVector2(bossCamp.Position)), "IconBossMarker");
                }
                else
                {
                    m_BossCampDistanceMarkerWindow.Close();
                }
            }
            else
            {
                m_BossCampDistanceMarkerWindow.Close();
            }
		}

		private void OnBossCampChanged(ChangeReason _reason)
		{
			UpdateBossMarker();
		}

		public void OnGlobalCellChanged()
		{
		}

		/// <summary>
		/// Exposes the owned windows to other code. Each getter returns the single instance made in
		/// the constructor.
		/// </summary>
		public BaseInformationWindow BaseInformationWindow { get { return m_BaseInformationWindow; } }
        public OutpostInformationWindow OutpostInformationWindow { get { return m_OutpostInformationWindow; } }
        public CollectSupportRewardMarkerController CollectSupportRewardMarkerController { get { return m_CollectSupportRewardMarkerController; } }

	    public ConfirmationContextWindow<RegionUI> SuperWeaponConfirmationContextWindow { get { return m_SuperWeaponConfirmationContextWindow; } }
        /// <summary>
        /// Windows and methods for super weapons ufff
        /// </summary>
        public SuperWeaponInfoWindow SuperWeaponInfoWindow { get { return m_SuperWeaponInfoWindow; } }
        public SuperWeaponBarWindow SuperWeaponBarWindow { get { return m_SuperWeaponBarWindow; } }
        public SuperWeaponLaunchConfirmationWindow SuperWeaponLaunchConfirmationWindow { get { return m_SuperWeaponLaunchConfirmationWindow; } }
        public SuperWeaponNukeInformationWindow SuperWeaponNukeInformationWindow { get { return m_SuperWeaponNukeInformationWindow; } }
        public SuperWeaponNukeReportWindow SuperWeaponNukeReportWindow { get { return m_SuperWeaponNukeReportWindow; } }

	    public OverviewMapWindow OverviewMapWindow { get { return m_OverviewMapWindow; } }

        public RegionContextMenuWindow ContextMenuWindow { get { return m_ContextMenuWindow; } }

        public MoveBaseInfoWindow MoveBaseInformationWindow { get { return m_MoveBaseInfoWindow; } }

	    /// <summary>
	    /// Static, so the cached begin delegate outlives any RegionUI instance and is cleared only
	    /// by ResetRuinMarkerCommand.
	    /// </summary>
	    private static DataManager.BeginCommand _ruinCatchupCommand;
        #endregion

        private OrderOffenseUnitConfirmationWindow m_OrderOffenseUnitConfirmationWindow;

        /// <summary>
        /// Wird f?r Startscreen Animation ben?tigt
        /// </summary>
        public static void PreloadElementsOld(PreloadTracker _tracker)
        {
            RegionContextMenuWindow.PreloadElements(_tracker);
            
            BaseInformationWindow.PreloadElements(_tracker);
            PoiInformationWindow.PreloadElements(_tracker);
            OutpostInformationWindow.PreloadElements(_tracker);

            PlayerBaseRuinDistanceMarkerWindow.PreloadElements(_tracker);
            PlayerBaseDistanceMarkerWindow.PreloadElements(_tracker);
            BossCampDistanceMarkerWindow.PreloadElements(_tracker);
            LootOverviewWindow<RegionUI>.PreloadElements(_tracker);
            MissingCurrencyWindow.PreloadElements(_tracker);
            MissingResourceConfirmationWindow.PreloadElements(_tracker);
            AttackerOverviewWindow.PreloadElements(_tracker);

            MoveBaseContextMenuWindow.PreloadElements(_tracker);
            MoveBaseInfoWindow.PreloadElements(_tracker);
            RelocateBaseWindow.PreloadElements(_tracker);
            OrderOffenseUnitConfirmationWindow.PreloadElements(_tracker);

            CollectSupportRewardMarker.PreloadElements(_tracker);

            SupportMenuWindow.PreloadElements(_tracker);
            SupporterListWindow.PreloadElements(_tracker);
            ScrapSupportConfirmationWindow.PreloadElements(_tracker);
            AlliancePOIListWindow.PreloadElements(_tracker);
            SuperWeaponBarWindow.PreloadElements(_tracker);
            SuperWeaponInfoWindow.PreloadElements(_tracker);
            SuperWeaponLaunchConfirmationWindow.PreloadElements(_tracker);
            ConfirmationContextWindow<RegionUI>.PreloadElements(_tracker);
            SuperWeaponNukeInformationWindow.PreloadElements(_tracker);
            SuperWeaponNukeReportWindow.PreloadElements(_tracker);
            AttackConfirmationWindow<RegionUI>.PreloadElements(_tracker);
            WashingtonDistanceMarkerWindow.PreloadElements(_tracker);
	        OverviewMapWindow.PreloadElements(_tracker);

            LongDistanceMoveConfirmationWindow.PreloadElements(_tracker);
            ReconWindow.PreloadElements(_tracker);

        }
        /// <summary>
        /// Undoes activation: it removes the alliance-loaded, player, boss camp, alliance and base
        /// handlers and closes the windows and markers. m_Alliance and m_PlayerBase are reset to
        /// null so the next ActivateInternal sees a change, rebinds and reruns OnPlayerBaseChanged.
        /// </summary>
        protected virtual void DeactivateRegion()
        {
            Deactivate();
            PlayerExtensions.OwnPlayerAllianceLoaded -= OnAllianceDataLoaded;

            if (DataManager.OwnPlayer != null)
            {
                DataManager.OwnPlayer.OnChange -= OnPlayerChanged;

                // Only the boss camp the player reports now is unsubscribed; it is read again from
                // the player rather than cached.
                var bossCamp = DataManager.OwnPlayer.GetBossCamp();
                if (bossCamp != null)
                {
                    bossCamp.OnChange -= OnBossCampChanged;
                }
            }
            // The cached alliance is unsubscribed even when the own player is already gone.
            if (m_Alliance != null)
            {
                m_Alliance.OnChange -= OnAllianceChanged;
                m_Alliance = null;
            }

            if (m_PlayerBase != null)
            {
                m_PlayerBase.OnChange -= OnPlayerBaseChanged;
                m_PlayerBase = null;
            }

            m_ContextMenuWindow.Close();
            m_BaseInformationWindow.Close(true);
			m_OutpostInformationWindow.Close();
            m_POIInformationWindow.Close();

	        m_PlayerBaseDistanceMarker.Close();
			m_PlayerBaseRuinDistanceMarker.Close();

            m_BossCampDistanceMarkerWindow.Close();

            m_WashingtonMarker.Close();

            m_MoveBaseContextMenuWindow.Close();
            m_MoveBaseInfoWindow.Close();
            m_OrderOffenseUnitConfirmationWindow.Close();

            // Clears the support reward markers held by the controller.
            m_CollectSupportRewardMarkerController.Clear();
            m_SupportMenuWindow.Close(false);
            m_SupporterListWindow.Close();
            m_SupporterListWindow.Close();
            m_ScrapSupportConfirmationWindow.Close();
            m_AlliancePOIListWindow.Close();

            m_CollectSupportRewardMarkerController.Clear();
            m_SuperWeaponBarWindow.Close();
            m_SuperWeaponInfoWindow.Close();
            m_SuperWeaponNukeInformationWindow.Close();
            m_SuperWeaponNukeReportWindow.Close();
            m_SuperWeaponConfirmationContextWindow.Close();
            // The launch confirmation is closed through ForceClose, while the other windows use
            // Close.
            m_SuperWeaponLaunchConfirmationWindow.ForceClose();

            m_LongDistanceMoveConfirmationWindow.Close();
            m_MissingResourceConfirmationWindow.Close();

            m_ReconWindow.Close();

	    }
        /// <summary>
        /// With no callback given, C# prefers this overload over the one with an optional callback,
        /// and it reaches the missing currency window through the three-argument collection
        /// overload.
        /// </summary>
        public void OpenMissingCurrencyWindow(string _title, string _message, MDResourceAmount _resourceRequirement)
        {
            var resourceRequirements = new MDCollection<EResourceType, MDResourceAmount>();
            resourceRequirements.Add(_resourceRequirement);
            OpenMissingCurrencyWindow(_title, _message, resourceRequirements);
        }

        public void OpenMissingCurrencyWindow(string _title, string _message, MDCollection<EResourceType, MDResourceAmount> _costs)
        {
            m_MissingCurrencyWindow.Open(_title, _message, _costs);
        }

        /// <summary>
        /// Clearing the static delegate makes the next DismissRuinPlayerBaseMakrer call build a new
        /// one.
        /// </summary>
        public static void ResetRuinMarkerCommand()
        {
            _ruinCatchupCommand = null;
        }

		/// <summary>
		/// On a version change only the cached ruin-marker command is reset.
		/// </summary>
		internal static void VersionChangeReset()
		{
			ResetRuinMarkerCommand();
		}
	}
}
