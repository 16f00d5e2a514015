/*
 * Builds and drives the base shop window: three tabs, each holding a card list and a sort-order
 * list of building ids in m_LookupTabSetup. The constructor creates the tab definitions, the tab
 * bar and empty cards. Open sorts the active tab, may switch to a better tab, enables tabs by FTUE
 * unlocks and refreshes card states, then hooks the achievement, back-button and click handlers
 * that Close unhooks. CheckCanCreateBuilding is the single rule for whether a building can be
 * placed and why not; sorting, default-tab choice, card refresh and disabled-click messages all
 * call it. Card visuals go out in NuiManager.SendUpdate batches addressed by node path strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.UI.Components;
using Frontend.UI.Windows.Base;
using SyraLin.Localization;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Frontend.Achievements;
using Frontend.DataExtensions;
using Frontend.Data;
using Frontend.View;
using Frontend.View.Base;
using Frontend.View.Base.ViewModes;
using Frontend.Achievements.StepConditions;
using Frontend.UI.Util;
using Frontend.MDExtensions;
using GameStaticData;
using GameState;
using SyraLin.Util;
using SimulationShared;
using Frontend.Helper;
using ViewModes = Frontend.View.Base.ViewModes;

namespace Frontend.UI.Windows.Shop
{
	/// <summary>
	/// Acts as an achievement data provider and back-button handler only between Open and Close,
	/// which register and deregister it.
	/// </summary>
	public class BaseShopWindow : ShopWindow<BaseUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
	{
		/// <summary>
		/// Keyed by shop tab. The key cast to int is also the tab bar button id and the content
		/// switch index, so lookups cast ActiveTabId back to EShopTab.
		/// </summary>
		private Dictionary<EShopTab, TabSetup> m_LookupTabSetup;
		private TabBar m_TabBar;
		/// <summary>
		/// Maps a building MD id to the blocked-reason text from the latest card refresh; an empty
		/// string means the building was buildable then. OnControlDisabledClicked reads it and
		/// falls back to a power check when it is empty or missing.
		/// </summary>
		private Dictionary< int, string > m_LookupBlockedReason = new Dictionary< int, string >();
		/// <summary>
		/// Current achievement UI highlights without None and FullQualifiedNUIElement entries;
		/// rebuilt on Open and on achievement change, and applied every tick while open.
		/// </summary>
		List< MDGuidedAchievementHighlightUIElement > m_AchievementHighlightsList;

		/// <summary>
		/// Makes sure the card guide animation starts only once while its arrow is shown;
		/// m_bArrowTabAniRunning does the same for tab guides, and Open resets both.
		/// </summary>
		private bool m_bArrowAniRunning;
		private bool m_bArrowTabAniRunning;

		/// <summary>
		/// Set after the first Open has written the fixed card texts, so that batch is sent only
		/// once.
		/// </summary>
		private bool m_bInitialized = false;

		/// <summary>
		/// Order matters: CreateTabBar and CreateTabContent both iterate the definitions that
		/// SetupTabDefinitions creates.
		/// </summary>
		public BaseShopWindow( BaseUI _ui ) : base( _ui, EWindowLayer.Shop )
		{
			SetupTabDefinitions();

			CreateTabBar();

			CreateTabContent();

			SetTabBarVisible( true );
		}

		/// <summary>
		/// Hides the base static method with new and adds nothing to the ShopWindow preload.
		/// </summary>
		public static new void PreloadElements( PreloadTracker _tracker )
		{
			ShopWindow<BaseUI>.PreloadElements( _tracker );
		}

		/// <summary>
		/// The card refresh runs on every tick whether or not the window is open; highlights are
		/// applied only while it is open.
		/// </summary>
		public override void OnUIUpdateTick()
		{
			UpdateCurrentTabDynamicValues();

			if( IsOpen )
			{
				CheckCurrentAchievementHighlights();
			}
		}

		public override void Open()
		{
			// Runs first so the fixed button text and hidden progression elements are in place
			// before cards are sorted and refreshed.
			CheckInitialized();

			//We have to set the flag to be false as the NUI could have changed so it isn't running anymore
			m_bArrowAniRunning = false;
			m_bArrowTabAniRunning = false;

			// Sorting first gives the cards their MD ids before the refresh reads them;
			// SetDefaultTab counts buildable buildings from master data, not from the cards.
			SortCurrentTab();
			SetDefaultTab();
			UpdateTabs();
			UpdateAchievementHighlightsList();
			UpdateCurrentTabDynamicValues();

			base.Open();

			// HACK: The free build indicator on UI and on the Building are removed here for beeing sure that we will get rid of the indicator
			Application.Instance.MainUI.StopNewBuildingsAvailablAnimation();

			// Registers as a provider and subscribes before UpdateCurrentAchievement runs, so a
			// change raised by that update reaches OnCurrentAchievementChanged.
			AchievementController.Instance.RegisterDataProvider( this );
			AchievementController.Instance.CurrentAchievementChanged += OnCurrentAchievementChanged;
			AchievementController.Instance.UpdateCurrentAchievement( false );

			BtnBackController.Instance.RegisterBtnBackBehaviourWindow( this );
			// Click handlers exist only while open; Close sets both back to null.
			EventHandlers[ EventType.ControlClicked ] = OnControlClicked;
			EventHandlers[ EventType.ControlDisabledClicked ] = OnControlDisabledClicked;
		}

		public override void Close()
		{
			// The IsOpen guard keeps a second Close from deregistering or unsubscribing twice.
			if( IsOpen )
			{
				// Sets the window-level arrow switch back to index 0; PlayGuideEffectOnCard sets
				// card arrows to 1.
				NuiManager.Instance.SendUpdate( _factory =>
				{
					var arrowProxy = _factory.Create< SwitchProxy >( string.Format( "{0}@aniShopItemCard.swtArrowVisible", Name ) );
					arrowProxy.CurrentIndex = 0;
				} );

				HideGuideEffectOnTab( EShopTab.Buildings );
				HideGuideEffectOnTab( EShopTab.Defense );
				HideGuideEffectOnTab( EShopTab.Other );

				// Deregisters before the update so the controller evaluates without this window.
				// The handler is removed only after the update, so a change raised by that update
				// still reaches OnCurrentAchievementChanged.
				AchievementController.Instance.DeregisterDataProvider( this );
				AchievementController.Instance.UpdateCurrentAchievement( false );
				AchievementController.Instance.CurrentAchievementChanged -= OnCurrentAchievementChanged;

				BtnBackController.Instance.DeregisterBtnBackBehaviourWindow( this );
				EventHandlers[ EventType.ControlClicked ] = null;
				EventHandlers[ EventType.ControlDisabledClicked ] = null;

				base.Close();
			}
		}

		/// <summary>
		/// When Version.UseOldVersion is set, OnCheckInitializedOld does the same card setup but
		/// does not set the header type.
		/// </summary>
		private void CheckInitialized()
		{
			if (Version.UseOldVersion)
			{
				OnCheckInitializedOld();
				return;
			}

			if( m_bInitialized )
			{
				return;
			}

			// Covers the cards of all three tabs in one batch, not only the active tab.
			NuiManager.Instance.SendUpdate( _factory =>
			{
				foreach( KeyValuePair< EShopTab, TabSetup > keyValuePair in m_LookupTabSetup )
				{
					foreach( UnitCardEntry _listItem in keyValuePair.Value.CardList )
					{
						_listItem.SetButtonText( Localization.Translate( "Build" ), _factory );
						_listItem.SetProgressionResourceVisible( false, _factory );
						_listItem.SetProgressBarVisible( false, _factory );
					}
				}
			} );

			SetHeaderType( EHeaderType.Buildings );
			m_bInitialized = true;
		}

		/// <summary>
		/// Enables each tab button only when its FTUE component is unlocked. A tab key not listed
		/// in the switch keeps None and is always enabled.
		/// </summary>
		private void UpdateTabs()
		{
			// Activate or deactivate tabs depending on whether the EUIUnlockableComponents indicated by the tab are unlocked
			foreach( KeyValuePair< EShopTab, TabSetup > keyValuePair in m_LookupTabSetup )
			{
				var unlockableComponent = EUIUnlockableComponents.None;

				switch( keyValuePair.Key )
				{
					case EShopTab.Buildings:
						unlockableComponent = EUIUnlockableComponents.BuildCivil;
						break;

					case EShopTab.Other:
						unlockableComponent = EUIUnlockableComponents.BuildOther;
						break;

					case EShopTab.Defense:
						unlockableComponent = EUIUnlockableComponents.BuildMilitary;
						break;
				}

				var tabButton = m_TabBar.GetButtonById( (int)keyValuePair.Key );

				if( unlockableComponent != EUIUnlockableComponents.None )
				{
					tabButton.Enabled = DataManager.OwnPlayer.HasFTUEComponentUnlocked( unlockableComponent );
				}
				else
				{
					tabButton.Enabled = true;
				}
			}
		}

		/// <summary>
		/// If civil building is locked, forces tab id 1 and returns. Otherwise counts buildable
		/// buildings per tab; when the active tab has none, it switches to the other tab with the
		/// most. Only a strictly larger count replaces the candidate, so ties keep the lower id.
		/// Example: the active tab has 0 and the other two have 2 each, so the first of them in id
		/// order is chosen. If no other tab has any, the active tab stays.
		/// </summary>
		private void SetDefaultTab()
		{
			// If civil buildings are not unlocked yet, switch to the second tab
			if( !DataManager.OwnPlayer.HasFTUEComponentUnlocked( EUIUnlockableComponents.BuildCivil ) )
			{
				m_TabBar.SetActiveTab( 1 );

				return;
			}

			// Set active tab to the one that has buildable buildings in it
			int iTabCount = m_LookupTabSetup.Count;

			// Seeded with all three keys so the ++ below and the reads by cast index always find
			// an entry.
			Dictionary< EShopTab, int > lookupTabToBuildableCount = new Dictionary< EShopTab, int >()
			{
				{ EShopTab.Buildings, 0 },
				{ EShopTab.Defense, 0 },
				{ EShopTab.Other, 0 }
			};


			foreach( KeyValuePair< EShopTab, TabSetup > keyValuePair in m_LookupTabSetup )
			{
				var tabSetup = keyValuePair.Value;
				// Uses the same filter as CreateEmptyTabContent and SortCurrentTab: buildings that
				// are user-buildable and of the tab's building type.
				var buildableBuildings = MDMain.Instance.Buildings.Where( b => b.IsUserBuildable && b.BuildingType == tabSetup.BuildingType );

				foreach( var buildingData in buildableBuildings )
				{
					EBlockBuildingReason eBlockBuildingReason;
					string sBlockedReason;
					bool bBlockedForever;
					int iUnlockLevel;

					// Only the bool result is used here; the out reasons are discarded.
					if( CheckCanCreateBuilding( buildingData, out eBlockBuildingReason, out sBlockedReason, out bBlockedForever, out iUnlockLevel ) )
					{
						lookupTabToBuildableCount[ keyValuePair.Key ]++;
					}
				}
			}

			EShopTab activeTab = (EShopTab)m_TabBar.ActiveTabId;
			int activeTabBuildableBuildingCount = lookupTabToBuildableCount[ activeTab ];

			if( activeTabBuildableBuildingCount == 0 )
			{
				int tabIndexWithMaxBuildableBuildings = -1;

				for( int i = 0; i < iTabCount; i++ )
				{
					if( i != (int)activeTab )
					{
						if( lookupTabToBuildableCount[ (EShopTab)i ] > 0 )
						{
							if( tabIndexWithMaxBuildableBuildings == -1 ||
								lookupTabToBuildableCount[ (EShopTab)i ] > lookupTabToBuildableCount[ (EShopTab)tabIndexWithMaxBuildableBuildings ] )
							{
								tabIndexWithMaxBuildableBuildings = i;
							}
						}
					}
				}

				if( tabIndexWithMaxBuildableBuildings != -1 )
				{
					m_TabBar.SetActiveTab( tabIndexWithMaxBuildableBuildings );

					// since agraph does not show the buildings correctly in the new tab we have to show them manually
					List< UnitCardEntry > cardList = GetCardListByTabId( tabIndexWithMaxBuildableBuildings );

					foreach( UnitCardEntry card in cardList )
					{
						PlayShopItemCardShow( card.NodeFullPath );
					}

				}
			}
		}

		/// <summary>
		/// Each highlight maps to a fixed card MD id or to a tab, and cases not listed are ignored.
		/// Card lookups search only the active tab, so a card highlight for another tab plays
		/// nothing until that tab is active.
		/// </summary>
		private void CheckCurrentAchievementHighlights()
		{
			if( m_AchievementHighlightsList != null && m_AchievementHighlightsList.Count > 0 )
			{
				foreach( var element in m_AchievementHighlightsList )
				{
					switch( element.UIElement )
					{
						case MDGuidedAchievementHighlightUIElement.EUIElement.BaseShopSteelFactoryButton:
							PlayGuideEffectOnCard( 2 );
							break;
						case MDGuidedAchievementHighlightUIElement.EUIElement.BaseShopPowerPlantButton:
							PlayGuideEffectOnCard( 3 );
							break;
						case MDGuidedAchievementHighlightUIElement.EUIElement.BaseShopOilRefineryButton:
							PlayGuideEffectOnCard( 4 );
							break;
						case MDGuidedAchievementHighlightUIElement.EUIElement.BaseShopTrainingCenterButton:
							PlayGuideEffectOnCard( 16 );
							break;
						case MDGuidedAchievementHighlightUIElement.EUIElement.BaseShopNuclearPowerPlantButton:
							PlayGuideEffectOnCard( 27 );
							break;
						case MDGuidedAchievementHighlightUIElement.EUIElement.BaseShopDefenseAcademyButton:
							PlayGuideEffectOnCard( 17 );
							break;
						case MDGuidedAchievementHighlightUIElement.EUIElement.BaseShopDefenseShrapnelCannon:
							PlayGuideEffectOnCard( 14 );
							break;
						case MDGuidedAchievementHighlightUIElement.EUIElement.BaseShopWallButton:
							PlayGuideEffectOnCard( 9 );
							break;
						case MDGuidedAchievementHighlightUIElement.EUIElement.TabBaseShopBuildings:
							PlayGuideEffectOnTab( EShopTab.Buildings );
							break;
						case MDGuidedAchievementHighlightUIElement.EUIElement.TabBaseShopDefense:
							PlayGuideEffectOnTab( EShopTab.Defense );
							break;
						case MDGuidedAchievementHighlightUIElement.EUIElement.TabBaseShopOther:
							PlayGuideEffectOnTab( EShopTab.Other );
							break;
					}
				}
			}

		}

		/// <summary>
		/// Returns null when no card on the active tab holds that id, or when the active id has no
		/// tab setup.
		/// </summary>
		private UnitCardEntry GetCardEntryByMDId( int _iCardMDId )
		{
			UnitCardEntry unitCardEntry = null;

			var cardList = GetCardListByTabId( m_TabBar.ActiveTabId );
			if( cardList != null )
			{
				unitCardEntry = cardList.FirstOrDefault( q => q.MDId == _iCardMDId );
			}

			return unitCardEntry;
		}

		/// <summary>
		/// The button tag must have exactly two colon-separated parts, the second being the card's
		/// position in the active tab's sort order. Example: a tag ending in ":3" takes
		/// sortOrderList[3] and returns the card holding that MD id. Any other tag shape yields
		/// null.
		/// </summary>
		private UnitCardEntry GetCardEntryByEvent( EventProperties _eventProperties )
		{
			var data = (ButtonEventData)_eventProperties.Data;

			UnitCardEntry unitCardEntry = null;

			if( !string.IsNullOrEmpty( data.Tag ) )
			{
				string[] splittedTag = data.Tag.Split( new[] { ':' } );
				int tagIndex;

				if( splittedTag.Length == 2 && int.TryParse( splittedTag[1], out tagIndex ) )
				{
					List< int > sortOrderList = GetSortOrderListByTabId( m_TabBar.ActiveTabId );
					if( sortOrderList != null )
					{
						int iCardMDId = sortOrderList[tagIndex];

						unitCardEntry = GetCardEntryByMDId( iCardMDId );
					}
				}
			}

			return unitCardEntry;
		}

		/// <summary>
		/// Starts the card animation only once, guarded by m_bArrowAniRunning, but sets the arrow
		/// switch to 1 on every call. Per-tick calls therefore keep the arrow shown without
		/// restarting the animation. Nothing happens when the card is not on the active tab.
		/// </summary>
		private void PlayGuideEffectOnCard( int _iCardMDId )
		{
			UnitCardEntry card = GetCardEntryByMDId( _iCardMDId );

			if( card == null )
				return;

			NuiManager.Instance.SendUpdate( _factory =>
			{
				if( !m_bArrowAniRunning )
				{
					var aniGuideEffect = _factory.Create< AnimationProxy >( string.Format( "{0}.aniShopItemCard@", card.NodeFullPath ) );
					aniGuideEffect.CurrentState = new AnimationProxy.State
					{
						StartTrack = EAnimationTrack.Custom1Begin,
						NextTrack = EAnimationTrack.Custom1Begin
					};

					m_bArrowAniRunning = true;
				}

				var arrowProxy = _factory.Create< SwitchProxy >( string.Format( "{0}.aniShopItemCard@swtArrowVisible", card.NodeFullPath ) );
				arrowProxy.CurrentIndex = 1;
			} );
		}

		/// <summary>
		/// Uses the same start-once pattern as the card variant, with m_bArrowTabAniRunning; the
		/// node path picks the tab's list entry by the tab id cast to int. Does nothing while the
		/// window is closed.
		/// </summary>
		private void PlayGuideEffectOnTab( EShopTab _shopTab )
		{
			if( !IsOpen )
			{
				return;
			}

			NuiManager.Instance.SendUpdate( _factory =>
			{
				if( !m_bArrowTabAniRunning )
				{
					var aniGuideEffect = _factory.Create< AnimationProxy >( Name + ".ShopBar.swtTabBar.TabBar.lstTabBar." + (int)_shopTab + ".aniShopTab.aniTutorialButton@" );
					aniGuideEffect.CurrentState = new AnimationProxy.State
					{
						StartTrack = EAnimationTrack.None,
						NextTrack = EAnimationTrack.Custom0Begin
					};

					m_bArrowTabAniRunning = true;
				}

				var arrowProxy = _factory.Create< SwitchProxy >( Name + ".ShopBar.swtTabBar.TabBar.lstTabBar." + (int)_shopTab + ".aniShopTab@swtArrowVisible" );
				arrowProxy.CurrentIndex = 1;
			} );
		}

		/// <summary>
		/// Moves the tutorial animation from Custom0Begin to None and sets the arrow switch to 0.
		/// The start-once flag is left as it is; Open clears it.
		/// </summary>
		private void HideGuideEffectOnTab( EShopTab _shopTab )
		{
			NuiManager.Instance.SendUpdate( _factory =>
			{
				var aniGuideEffect = _factory.Create< AnimationProxy >( Name + ".ShopBar.swtTabBar.TabBar.lstTabBar." + (int)_shopTab + ".aniShopTab.aniTutorialButton@" );
				aniGuideEffect.CurrentState = new AnimationProxy.State
				{
					StartTrack = EAnimationTrack.Custom0Begin,
					NextTrack = EAnimationTrack.None
				};

				var arrowProxy = _factory.Create< SwitchProxy >( Name + ".ShopBar.swtTabBar.TabBar.lstTabBar." + (int)_shopTab + ".aniShopTab@swtArrowVisible" );
				arrowProxy.CurrentIndex = 0;
			} );
		}

		/// <summary>
		/// While CheatHideGuideHighlights is set, the list keeps its previous contents instead of
		/// being rebuilt.
		/// </summary>
		private void OnCurrentAchievementChanged()
		{
			if( AchievementController.Instance.CheatHideGuideHighlights )
			{
				return;
			}

			UpdateAchievementHighlightsList();
		}

		/// <summary>
		/// Drops None and FullQualifiedNUIElement entries, leaving the ones
		/// CheckCurrentAchievementHighlights maps by enum case.
		/// </summary>
		private void UpdateAchievementHighlightsList()
		{
			var achievementController = AchievementController.Instance;
			m_AchievementHighlightsList = achievementController.GetCurrentUIHighlights().Where( h => h.UIElement != MDGuidedAchievementHighlightUIElement.EUIElement.FullQualifiedNUIElement &&
			                                                                                        h.UIElement != MDGuidedAchievementHighlightUIElement.EUIElement.None ).ToList();
		}

		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Close();
		}

		private void OnControlClicked( EventProperties _eventProperties )
		{
			// The tab bar handles the click first; when it reports the click as handled, the
			// window skips its own handling.
			if(m_TabBar.OnParentWindowControlClicked( _eventProperties ))
			{
				return;
			}

			switch( _eventProperties.SourceName )
			{
				case "btnAreaCloseShop":
					Close();
					break;

				case "btnInfo":
					UnitCardEntry infoCardEntry = GetCardEntryByEvent( _eventProperties );
					if( infoCardEntry != null )
					{
						UI.OpenBuildingInformation( infoCardEntry.MDId );
					}

					break;

				// Placing a building needs both a card resolved from the tag and a known own
				// player; otherwise the click is ignored.
				case "btnUnitItemCard":
					UnitCardEntry unitCardEntry = GetCardEntryByEvent( _eventProperties );

					if( unitCardEntry != null && DataManager.OwnPlayer != null )
					{
						int iMDBuildingId = unitCardEntry.MDId;
						// Passed into the CreateBuilding view mode to control whether the placed
						// construction may be moved.
						bool bMoveConstruction = DataManager.OwnPlayer.HasFTUEComponentUnlocked( EUIUnlockableComponents.BuildingConstructionMovable );

						UI.View.SelectedEntity = null;

						// Outside placement mode a CreateBuilding mode is pushed; inside it the
						// current mode is switched to the new building instead of stacking another
						// one.
						if( UI.View.ViewMode.Type != ViewModes.EModeType.CreateBuilding )
						{
							var currentBase = DataManager.OwnPlayer.GetBase( UI.View.CurrentBaseId );
							var mdBuilding = MDMain.Instance.Buildings.GetById( iMDBuildingId );

							if( mdBuilding != null )
							{
								// With no free crane, asks to finish the first building under
								// construction. The placement mode is pushed only after the user
								// confirms and that building's BuildStartStep is above 0, carrying
								// the chosen premium spending limit.
								if( DataManager.OwnPlayer.GetAmountFreeConstructionCranes() <= 0 )
								{
									var building = currentBase.GetFirstFinishBuildingUnderConstruction();
									Application.Instance.BaseView.UI.OpenBuildingFinishConfirmationWindow( building, true, (bool IAsyncResult, long premiumSpendingLimit) =>
									{
										if( IAsyncResult && building.BuildStartStep > 0 )
										{
											// On success the callback only refreshes the tech
											// level; the CreateBuilding mode is pushed right after
											// the request, not inside its callback.
											currentBase.BuildingFinish( building, premiumSpendingLimit, eErrorCode =>
											{
												if( eErrorCode == ESimulationErrorCode.Success )
													Application.Instance.MainUI.UpdateTechLevel();

                                            } );

											UI.View.PushViewMode( new ViewModes.CreateBuilding( iMDBuildingId, premiumSpendingLimit, bMoveConstruction ) );
										}
									} );
								}
								else
								{
									UI.View.PushViewMode( new ViewModes.CreateBuilding( iMDBuildingId, 0, bMoveConstruction ) );
								}
							}

							// Closes at once, even while the confirmation window is still pending
							// or when no master data was found.
							Close();
						}
						else
						{
							( (ViewModes.CreateBuilding)UI.View.ViewMode ).UpdateBuilding( iMDBuildingId );

							// Closes after switching the existing placement mode to the clicked
							// building.
							Close();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Before FTUE completion, a disabled info button shows the not-unlocked error. The switch
		/// below then handles disabled card buttons independently of that check.
		/// </summary>
		private void OnControlDisabledClicked( EventProperties _eventProperties )
		{
			if( !DataManager.OwnPlayer.HasFTUECompleted() )
			{
				if( _eventProperties.SourceName == "btnInfo" )
				{
					Application.Instance.MainUI.ShowFadingErrorText( Localization.Translate( "FTUEErrorNotUnlocked" ), "CodeRed" );
				}
			}

			switch( _eventProperties.SourceName )
			{
				case "btnUnitItemCard":
					UnitCardEntry unitCardEntry = GetCardEntryByEvent( _eventProperties );
					if( unitCardEntry != null )
					{
						int iMDBuildingId = unitCardEntry.MDId;

						string sBlockedReason = null;
						// Prefers the reason cached by the last refresh; TryGetValue leaves null
						// when the building has no entry.
						m_LookupBlockedReason.TryGetValue( iMDBuildingId, out sBlockedReason );

						// With no cached reason, compares the progress resource cost at the main
						// base HQ level with the player's stock. Example: a cost of 50 with 30
						// held shows "Not enough power".
						if( string.IsNullOrEmpty( sBlockedReason ) )
						{
							var mdBuilding = MDMain.Instance.Buildings.GetById( iMDBuildingId );
							if( mdBuilding != null )
							{
								var currentHQLevel = DataManager.OwnPlayer.GetMainBase().PlayerHqLevel;
								var resourceRequirements = mdBuilding.GetCompleteBuildResourceRequirements( currentHQLevel );
								var progressResourceRequirement = resourceRequirements.GetByKey( EResourceType.ProgressResource );

								double progressResourceCost = 0;
								if( progressResourceRequirement != null )
								{
									progressResourceCost = progressResourceRequirement.Amount;
								}

								if( progressResourceCost > DataManager.OwnPlayer.GetResourceCount( EResourceType.ProgressResource ) )
								{
									sBlockedReason = Localization.Translate( "Not enough power" );
								}

							}
						}

						// Shows no message when neither the cache nor the power check gives a
						// reason.
						if( !string.IsNullOrEmpty( sBlockedReason ) )
						{
							Application.Instance.MainUI.ShowFadingErrorText( sBlockedReason, "CodeRed" );
						}
					}

					break;
			}
		}

		/// <summary>
		/// Builds the cards of every tab once, from the constructor.
		/// </summary>
		private void CreateTabContent()
		{
			foreach( var tabSetup in m_LookupTabSetup.Values )
			{
				CreateEmptyTabContent( tabSetup.BuildingType, tabSetup.ListLayoutPath, tabSetup.CardList );
			}
		}

		/// <summary>
		/// Creates one card for each matching building, with MD id 0 and its list index;
		/// SortCurrentTab later writes the real ids. The card count equals the number of ids
		/// SortCurrentTab produces for the tab, so sort-order index i maps to card i.
		/// </summary>
		private void CreateEmptyTabContent( EBuildingType _eBuildingType, string _sTargetList, List< UnitCardEntry > _targetList )
		{
			List< ListBoxChild > listNodes = new List< ListBoxChild >();

			int iCount = MDMain.Instance.Buildings.Count( b => b.IsUserBuildable && b.BuildingType == _eBuildingType );
			for( int i = 0; i < iCount; i++ )
			{
				UnitCardEntry unitCardEntry = new UnitCardEntry( UnitCardEntry.EUnitCardType.Building, 0, _sTargetList, i );
				_targetList.Add( unitCardEntry );

				listNodes.Add( unitCardEntry.UIElement );
			}

			NuiManager.Instance.SendUpdate( factory =>
			{
				// Replaces the list box's whole child list in one proxy update.
				var listBoxProxy = factory.Create< ListBoxProxy >( _sTargetList + "@" );
				listBoxProxy.Children = listNodes;
			} );
		}

		/// <summary>
		/// Orders the active tab's buildings in four groups. Buildable ones come first by UIOrder;
		/// then those blocked by the current slot limit; then other temporary blocks, each sorted
		/// by iType and then UIOrder; permanently blocked ones come last by UIOrder. Example: a
		/// buildable building with UIOrder 5 comes before a slot-limited one with UIOrder 1.
		/// </summary>
		private void SortCurrentTab()
		{
			TabSetup tabSetup = m_LookupTabSetup[(EShopTab)m_TabBar.ActiveTabId];
			EBuildingType eBuildingType = tabSetup.BuildingType;

			IEnumerable< MDBuilding > buildableBuildings = MDMain.Instance.Buildings.Where( b => b.IsUserBuildable && b.BuildingType == eBuildingType );

			List< Tuple< MDBuilding, int > > listTakenSlotItems = new List< Tuple< MDBuilding, int > >();
			List< Tuple< MDBuilding, int > > listOtherBlockedItems = new List< Tuple< MDBuilding, int > >();
			List< MDBuilding > listVisibleItems = new List< MDBuilding >();
			List< MDBuilding > listAvailableItems = new List< MDBuilding >();

			foreach( var mdBuilding in buildableBuildings )
			{
				EBlockBuildingReason eBlockBuildingReason;
				string sBlockedReason;
				bool bBlockedForever;
				int iUnlockLevel;

				if( CheckCanCreateBuilding( mdBuilding, out eBlockBuildingReason, out sBlockedReason, out bBlockedForever, out iUnlockLevel ) )
				{
					listAvailableItems.Add( mdBuilding );
				}
				else if( bBlockedForever )
				{
					listVisibleItems.Add( mdBuilding );
				}
				else
				{
					// iType is the sort key for temporarily blocked buildings. For one that needs
					// an unlock, it is the level of the boss whose loot unlocks it, or 0 if no
					// boss does. Otherwise it is the next slot-granting unlock-building level.
					int iType = 0;

					if( mdBuilding.NeedsUnlock )
					{
						MDBossTableData bossData = MDMain.Instance.BossData.FirstOrDefault( b => b.LootItem.Reference.IsUnlockBuilding( mdBuilding.Id ) );

						if( bossData != null )
						{
							iType = (int)bossData.Level;
						}
					}
					else
					{
						iType = RequirementMapper.GetNextSlotGrantingUnlockBuildingLevelForBuilding( mdBuilding );
					}

					if( eBlockBuildingReason == EBlockBuildingReason.ShopItemCardCurrentSlotLimitReached )
					{
						listTakenSlotItems.Add( new Tuple< MDBuilding, int >( mdBuilding, iType ) );
					}
					else
					{
						listOtherBlockedItems.Add( new Tuple< MDBuilding, int >( mdBuilding, iType ) );
					}
				}
			}

			List< int > listSortOrder = GetSortOrderListByTabId( m_TabBar.ActiveTabId );

			if( listSortOrder != null )
			{
				// Clears and refills in place, because TabSetup owns this list and
				// GetCardEntryByEvent resolves tag positions through it.
				listSortOrder.Clear();

				foreach( var item in listAvailableItems.OrderBy( q => q.Visuals.UIOrder ) )
				{
					listSortOrder.Add( item.Id );
				}

				foreach( var item in listTakenSlotItems.OrderBy( q => q.Item2 ).ThenBy( q => q.Item1.Visuals.UIOrder ) )
				{
					listSortOrder.Add( item.Item1.Id );
				}

				foreach( var item in listOtherBlockedItems.OrderBy( q => q.Item2 ).ThenBy( q => q.Item1.Visuals.UIOrder ) )
				{
					listSortOrder.Add( item.Item1.Id );
				}

				foreach( var item in listVisibleItems.OrderBy( q => q.Visuals.UIOrder ) )
				{
					listSortOrder.Add( item.Id );
				}

				List< UnitCardEntry > targetCardList = GetCardListByTabId( m_TabBar.ActiveTabId );

				NuiManager.Instance.SendUpdate( factory =>
				{
					// Card i takes the id at listSortOrder[i]; only cards whose id changed are
					// re-initialized.
					for( int i = 0, iCount = listSortOrder.Count; i < iCount; i++ )
					{
						UnitCardEntry unitCardEntry = targetCardList[i];
						int iMDId = listSortOrder[i];

						if( unitCardEntry.MDId != iMDId )
						{
							unitCardEntry.MDId = iMDId;
							unitCardEntry.Initialize( factory );
						}
					}

					// Scrolls back to the start after the reorder.
					var scrollGroup = factory.Create< ScrollGroupProxy >( Name + "@scrollGroupList" );
					scrollGroup.ScrollToHome();
				} );
			}
		}

		/// <summary>
		/// For each card on the active tab, recomputes cost, duration and block state through
		/// CheckCanCreateBuilding, then writes every card field in one batch and caches the blocked
		/// reason. Buildings under initial construction count as built: with a limit of 2, one
		/// finished and one being built shows "2 / 2". Skips the whole refresh when the card list
		/// or the player is missing.
		/// </summary>
		private void UpdateCurrentTabDynamicValues()
		{
			List< UnitCardEntry > listCards = GetCardListByTabId( m_TabBar.ActiveTabId );
			IPlayer ownPlayer = DataManager.OwnPlayer;

			if( listCards != null && ownPlayer != null )
			{
				var currentBase = ownPlayer.GetBase( Application.Instance.BaseView.CurrentBaseId );
				int iHQLevel = currentBase.GetHeadquartersLevel();
				var buildingsUnderInitialConstruction = currentBase.GetBuildingsUnderInitialConstruction();

				NuiManager.Instance.SendUpdate( factory =>
				{
					foreach( var unitCardEntry in listCards )
					{
						MDBuilding mdBuilding = MDMain.Instance.Buildings.GetById( unitCardEntry.MDId );

						int iBuildDuration;
						// The build duration comes from the same HQ-level requirement lookup as
						// the costs.
						MDCollection< EResourceType, MDResourceAmount > resourceRequirements = mdBuilding.GetCompleteBuildResourceRequirements( iHQLevel, out iBuildDuration );
						MDResourceAmount productionResourceRequirement = resourceRequirements.GetByKey( EResourceType.GrindResource );

						string sBlockedReason = "";
						EBlockBuildingReason eBlockBuildingReason;
						bool bBlockedForever = false;
						int iUnlockLevel = 0;

						bool bCanCreateBuilding = CheckCanCreateBuilding( mdBuilding, out eBlockBuildingReason, out sBlockedReason, out bBlockedForever, out iUnlockLevel );

						// Cached even when empty, so OnControlDisabledClicked sees the current
						// state rather than a stale reason.
						m_LookupBlockedReason[mdBuilding.Id] = sBlockedReason;

						int currentMaxAmountBuilding = RequirementMapper.GetCurrentMaxAmountBuilding( mdBuilding );
						int amountBuiltBuilding = RequirementMapper.GetAmountBuiltBuilding( mdBuilding );

						foreach( var building in buildingsUnderInitialConstruction )
						{
							if( building.MDBuildingId == mdBuilding.Id )
							{
								amountBuiltBuilding++;
							}
						}

						bool bResourceVisible = true,
						bTimeVisible = true,
						bBottomDescriptionVisible = false,
						bBlockedIconVisible = false,
						bButtonVisible = true,
						bPortraitEnabled = true,

						bBackgroundEnabled = true,

						bButtonEnabled = true,
						bGreenDescriptionVisible = false,
						completeTickVisible = false,
						unitDescriptionVisible = true,
						infoButtonEnabled = true;

						if( !bCanCreateBuilding )
						{
							bButtonEnabled = false;
							bTimeVisible = false;
							bBottomDescriptionVisible = true;
							bResourceVisible = false;

							// A blocked card keeps its info button when all FTUE info is visible
							// or when its unlock level is below the FTUE info threshold.
							infoButtonEnabled = ownPlayer.FTUEAllUnitAndBuildingInfoVisible() || iUnlockLevel < MDMain.Instance.FTUE.BuildingOrUnitInfoLevelAvailable;

							switch( eBlockBuildingReason )
							{
								case EBlockBuildingReason.ShopItemCardUnlockBuildingLevelTooLow:
									bBlockedIconVisible = true;
									bPortraitEnabled = false;
									bBackgroundEnabled = false;
									bButtonVisible = false;
									break;

								case EBlockBuildingReason.ShopItemCardCurrentSlotLimitReached:
									bButtonVisible = true;
									break;

								case EBlockBuildingReason.ShopItemCardMaxSlotLimitReached:
									bGreenDescriptionVisible = true;
									bButtonVisible = false;
									bTimeVisible = false;

									completeTickVisible = true;
									unitDescriptionVisible = false;
									break;

								case EBlockBuildingReason.ShopItemCardUnlockByConsumable:
									bBlockedIconVisible = true;
									bPortraitEnabled = false;
									bBackgroundEnabled = false;
									bButtonVisible = false;
									// For consumable unlocks, SetLevel below receives the unlock
									// level instead of the HQ level.
									iHQLevel = iUnlockLevel;
									break;
						    }
						}

						// The visibility and enabled setters run for every card on every refresh,
						// so values left by a building that held this card earlier are
						// overwritten.
						unitCardEntry.SetButtonVisible( bButtonVisible, factory );
						unitCardEntry.SetButtonEnabled( bButtonEnabled, factory );

						unitCardEntry.SetLevel( iHQLevel, factory );

						unitCardEntry.SetBuildingLimitText( string.Format( "{0} / {1}", amountBuiltBuilding, currentMaxAmountBuilding ), factory );

						unitCardEntry.SetTimeSeconds( iBuildDuration, factory );

						unitCardEntry.SetLockIconVisible( bBlockedIconVisible, factory );

						unitCardEntry.SetPortraitEnabled( bPortraitEnabled, factory );

						unitCardEntry.SetBackgroundEnabled( bBackgroundEnabled, factory );

						unitCardEntry.SetTimeVisible( bTimeVisible, factory );

						unitCardEntry.SetCompleteTickVisible( completeTickVisible, factory );

						unitCardEntry.SetUnitDescriptionVisible( unitDescriptionVisible, factory );

						unitCardEntry.SetInfoButtonEnabled( infoButtonEnabled, factory );

						unitCardEntry.SetBottomDescriptionVisible( bBottomDescriptionVisible, factory );

						if( bBottomDescriptionVisible )
						{
							unitCardEntry.SetBottomDescriptionText( sBlockedReason, factory );
						}

						unitCardEntry.SetGreenDescriptionVisible( bGreenDescriptionVisible, factory );
						if( bGreenDescriptionVisible )
						{
							unitCardEntry.SetGreenDescriptionText( sBlockedReason, factory );
						}

						unitCardEntry.SetResourceVisible( bResourceVisible, factory );

						// Updates the grind resource label only when resources are visible and the
						// building has a grind cost.
						if( bResourceVisible && productionResourceRequirement != null )
						{
							NUIHelper.SetResourceLabelState( factory, string.Format( "{0}.IconLabelResourceGrinding", unitCardEntry.NodeFullPath ), productionResourceRequirement, false );
						}

						// Each card preloads its UI mesh once, the first time its info button is
						// enabled. Unit cards cast the MD id through short to EUnitType.
						if( infoButtonEnabled && !unitCardEntry.UIPreloaded )
						{
							unitCardEntry.UIPreloaded = true;

							switch( unitCardEntry.CardType )
							{
								case UnitCardEntry.EUnitCardType.Building:
									Application.Instance.BaseView.PreloadBuildingUIMesh( unitCardEntry.MDId, 0 );
									break;
								case UnitCardEntry.EUnitCardType.Unit:
									Application.Instance.BaseView.PreloadUnitUIMesh( (EUnitType)((short)unitCardEntry.MDId), 0 );
									break;
							}
						}
					}

					// Tab badges show free slots per building type, with one slot taken off the
					// maximum for each building under initial construction. Example: max 5, built
					// 2 and one being built gives "2". The text is empty when no slot is free.
					foreach( var keyValuePair in m_LookupTabSetup )
					{
						TabSetup tabSetup = keyValuePair.Value;

						int totalAmountBuilt = RequirementMapper.GetTotalAmountBuilt( tabSetup.BuildingType );
						int totalAmountMax = RequirementMapper.GetTotalAmountMax( tabSetup.BuildingType );

						foreach( var building in buildingsUnderInitialConstruction )
						{
							if( building.GetMasterData().BuildingType == tabSetup.BuildingType )
							{
								totalAmountMax--;
							}
						}

						TabButton tabButton = m_TabBar.GetButtonById( (int)keyValuePair.Key );
						tabButton.SetNewItemCountLabel( totalAmountMax > totalAmountBuilt ? ( totalAmountMax - totalAmountBuilt ).ToString() : "" );
					}
				} );
			}
		}

		/// <summary>
		/// Checks in priority order. First, a building that needs a consumable unlock the player
		/// lacks. Next, a unique building that already exists (blocked forever) or whose unlocking
		/// building is below the required level. Last, a non-unique building at its current max
		/// count, blocked by the unlock-building level, then by a later slot-granting level,
		/// otherwise by the absolute max (blocked forever). When none applies it returns true with
		/// an empty reason and None.
		/// </summary>
		private bool CheckCanCreateBuilding( MDBuilding _mdBuilding, out EBlockBuildingReason _eBlockBuildingReason, out string _sBlockedReason, out bool _bBlockedForever, out int _iUnlockLevel )
		{
			bool bCanCreate = true;
			_sBlockedReason = "";
			_eBlockBuildingReason = EBlockBuildingReason.None;
			_bBlockedForever = false;

			var currentBase = DataManager.OwnPlayer.GetBase( Application.Instance.BaseView.CurrentBaseId );
			var baseView = Application.Instance.BaseView;

			int currentMaxAmountBuilding = RequirementMapper.GetCurrentMaxAmountBuilding( _mdBuilding );
			_iUnlockLevel = RequirementMapper.GetUnlockLevelBuilding( _mdBuilding );
			int iNextSlotGrantingUnlockBuildingLevel = RequirementMapper.GetNextSlotGrantingUnlockBuildingLevelForBuilding( _mdBuilding );

			int iUnlockedByBuildingMDId = _mdBuilding.GetUnlockedByBuildingMDId();

			var unlockedByBuilding = baseView.GameBase.GetBuildingByMDId( iUnlockedByBuildingMDId );

			// Stays 0 when the unlocking building is not in the base, so any unlock level above 0
			// blocks.
			int iUnlockUpgradeLevel = 0;
			if( unlockedByBuilding != null )
			{
				iUnlockUpgradeLevel = unlockedByBuilding.UpgradeLevel;
			}

			int amountBuiltBuilding = RequirementMapper.GetAmountBuiltBuilding( _mdBuilding );

			var buildingsUnderInitialConstruction = currentBase.GetBuildingsUnderInitialConstruction();

			// Buildings still in initial construction count toward the built total, as in
			// UpdateCurrentTabDynamicValues.
			foreach( var building in buildingsUnderInitialConstruction )
			{
				if( building.MDBuildingId == _mdBuilding.Id )
				{
					amountBuiltBuilding++;
				}
			}

			if( _mdBuilding.NeedsUnlock && !DataManager.OwnPlayer.HasUpgradeLevel( new LevelUpgradeId( EUpgradeType.Building, _mdBuilding.Id ) ) )
			{
				_eBlockBuildingReason = EBlockBuildingReason.ShopItemCardUnlockByConsumable;

				var bossData = MDMain.Instance.BossData.FirstOrDefault( b => b.LootItem.Reference.IsUnlockBuilding( _mdBuilding.Id ) );

				if( bossData != null )
				{
					// The reason text is set only when a boss drops the unlock; otherwise it stays
					// empty.
					_sBlockedReason = Localization.TranslateFormat( "ShopItemCardUnlockByConsumable", (int)bossData.Level );
				}

				bCanCreate = false;
			}
			else if( _mdBuilding.IsUnique() )
			{
				var building = baseView.GameBase.AllBuildings.FirstOrDefault( b => b.MDBuildingId == _mdBuilding.Id );

				if( building != null )
				{
					bCanCreate = false;
					_sBlockedReason = Localization.Translate( "ShopItemCardMaxSlotLimitReached" );
					_eBlockBuildingReason = EBlockBuildingReason.ShopItemCardMaxSlotLimitReached;
					_bBlockedForever = true;
				}
				else if( _iUnlockLevel > iUnlockUpgradeLevel )
				{
					bCanCreate = false;
					_sBlockedReason = Localization.TranslateFormat( "ShopItemCardHQToLow", _iUnlockLevel.ToString() );
					_eBlockBuildingReason = EBlockBuildingReason.ShopItemCardUnlockBuildingLevelTooLow;
				}
			}
			else if( amountBuiltBuilding >= currentMaxAmountBuilding )
			{
				// Reached for a non-unique building with no pending consumable unlock whose built
				// count, including buildings under construction, has reached the current max, for
				// example 3 of 3.
				bCanCreate = false;

				if( iUnlockUpgradeLevel < _iUnlockLevel )
				{
					string sBuildName = Localization.DynamicTranslate( MDMain.Instance.Buildings.GetById( _mdBuilding.GetUnlockedByBuildingMDId() ).Visuals.DisplayName );
					_sBlockedReason = Localization.TranslateFormat( "ShopItemCardUnlockBuildingLevelTooLow", sBuildName, _iUnlockLevel.ToString() );
					_eBlockBuildingReason = EBlockBuildingReason.ShopItemCardUnlockBuildingLevelTooLow;
				}
				else if( iNextSlotGrantingUnlockBuildingLevel > 0 )
				{
					// A later unlock-building level grants another slot, so this block is
					// temporary and is not flagged as forever.
					string sBuildName = Localization.DynamicTranslate( MDMain.Instance.Buildings.GetById( _mdBuilding.GetUnlockedByBuildingMDId() ).Visuals.DisplayName );
					_sBlockedReason = Localization.TranslateFormat( "ShopItemCardCurrentSlotLimitReached", sBuildName, iNextSlotGrantingUnlockBuildingLevel.ToString() );
					_eBlockBuildingReason = EBlockBuildingReason.ShopItemCardCurrentSlotLimitReached;
				}
				else
				{
					// No further slot is granted, so the card is treated as permanently full.
					_sBlockedReason = Localization.Translate( "ShopItemCardMaxSlotLimitReached" );
					_eBlockBuildingReason = EBlockBuildingReason.ShopItemCardMaxSlotLimitReached;

					_bBlockedForever = true;
				}
			}

			return bCanCreate;
		}

		/// <summary>
		/// Each tab gets its building type, the node path of its item list, a translated title and
		/// a left margin for its tab button.
		/// </summary>
		private void SetupTabDefinitions()
		{
			m_LookupTabSetup = new Dictionary<EShopTab, TabSetup>();

			m_LookupTabSetup[ EShopTab.Buildings ] = new TabSetup( EBuildingType.Civil, string.Format( "{0}.lstShopItems0", Name ), Localization.Translate( "ShopBuildings" ), 16 );
			m_LookupTabSetup[ EShopTab.Defense ] = new TabSetup( EBuildingType.Military, string.Format( "{0}.lstShopItems1", Name ), Localization.Translate( "ShopDefense" ), 0 );
			m_LookupTabSetup[ EShopTab.Other ] = new TabSetup( EBuildingType.Other, string.Format( "{0}.lstShopItems2", Name ), Localization.Translate( "ShopOther" ), 0 );
		}

		/// <summary>
		/// Tab ids are the EShopTab values, and ActiveTabChanged drives content switching through
		/// OnActiveTabChanged. When Version.UseOldVersion is set, OnCreateTabBarOld performs the
		/// same steps.
		/// </summary>
		private void CreateTabBar()
		{
			if (Version.UseOldVersion)
			{
				OnCreateTabBarOld();
				return;
			}

			m_TabBar = new TabBar( string.Format( "{0}.{1}", Name, "ShopBar.swtTabBar.TabBar" ) );

			foreach( KeyValuePair< EShopTab, TabSetup > keyValuePair in m_LookupTabSetup )
			{
				TabSetup tabSetup = keyValuePair.Value;

				m_TabBar.AddTab( (int)keyValuePair.Key, tabSetup.DisplayTitle, 100, tabSetup.MarginLeft );
			}

			m_TabBar.Init();
			m_TabBar.ActiveTabChanged += OnActiveTabChanged;
		}

		/// <summary>
		/// Hides every tab guide and sets the content switch to the new tab id. It then lets the
		/// achievement controller re-evaluate, since GetUIWindowOpen depends on the active tab.
		/// Last, it sorts and refreshes the new tab and applies highlights again.
		/// </summary>
		private void OnActiveTabChanged( int _iTabId )
		{
			HideGuideEffectOnTab( EShopTab.Buildings );
			HideGuideEffectOnTab( EShopTab.Defense );
			HideGuideEffectOnTab( EShopTab.Other );

			NuiManager.Instance.SendUpdate( factory =>
			{
				var switchProxy= factory.Create< SwitchProxy >( Name + ".swtShopContent@" );
				switchProxy.CurrentIndex = _iTabId;
			} );

			AchievementController.Instance.UpdateCurrentAchievement( false );

			SortCurrentTab();
			UpdateCurrentTabDynamicValues();
			CheckCurrentAchievementHighlights();
		}

		private void SetTabBarVisible( bool _bVisible )
		{
			NuiManager.Instance.SendUpdate( factory =>
			{
				var switchProxy = factory.Create< SwitchProxy >( string.Format( "{0}.{1}@", Name, "swtTabBar" ) );
				// Index 1 shows the tab bar and index 0 hides it.
				switchProxy.CurrentIndex = _bVisible ? 1 : 0;
			} );
		}

		/// <summary>
		/// Schedules a cascading show effect in sort order, each card 0.15 later on the scene timer
		/// than the one before. Example: the third card found starts at the current time plus 0.30.
		/// Ids with no card on the active tab are skipped without advancing the time.
		/// </summary>
		protected override void SetupShopItemCardEffect()
		{
			float fCurrentTime = UI.View.Scene.Timer.Time;

			ClearCascadingEffect();

			float fCascadingTimeLag = 0.15f;

			List< int > sortOrderList = GetSortOrderListByTabId( m_TabBar.ActiveTabId );
			if( sortOrderList != null )
			{
				for( int i = 0, iCount = sortOrderList.Count; i < iCount; i++ )
				{
					int mdId = sortOrderList[i];
					UnitCardEntry unitCardEntry = GetCardEntryByMDId( mdId );

					if( unitCardEntry != null )
					{
						AddCascadingEffect( fCurrentTime, unitCardEntry.NodeFullPath );

						fCurrentTime += fCascadingTimeLag;
					}
				}
			}
		}

		/// <summary>
		/// Plays the hide animation only on the cards of the active tab.
		/// </summary>
		protected override void HideShopItemCards()
		{
			List< UnitCardEntry > cardList = GetCardListByTabId( m_TabBar.ActiveTabId );

			if( cardList != null )
			{
				foreach( UnitCardEntry card in cardList )
				{
					PlayShopItemCardHide( card.NodeFullPath );
				}
			}
		}

		/// <summary>
		/// Returns null for an id with no tab setup; every caller checks for null.
		/// </summary>
		private List< int > GetSortOrderListByTabId( int _iTabId )
		{
			TabSetup tabSetup;

			if( m_LookupTabSetup.TryGetValue( (EShopTab)_iTabId, out tabSetup ) )
			{
				return tabSetup.SortOrder;
			}

			return null;
		}

		private List< UnitCardEntry > GetCardListByTabId( int _iTabId )
		{
			TabSetup tabSetup;

			if( m_LookupTabSetup.TryGetValue( (EShopTab)_iTabId, out tabSetup ) )
			{
				return tabSetup.CardList;
			}

			return null;
		}

		/// <summary>
		/// Maps active tab ids 0, 1 and 2 to the Build, BuildDefense and BuildOther windows. Any
		/// other id, or a missing tab bar, leaves UIWindow at its default.
		/// </summary>
		MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
		{
			var uiWindowOpen = new MDGuidedAchievementStepConditionUIWindowOpen();

			if( m_TabBar != null && m_TabBar.ActiveTabId == 0 )
			{
				uiWindowOpen.UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.Build;
			}
			else if( m_TabBar != null && m_TabBar.ActiveTabId == 1 )
			{
				uiWindowOpen.UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.BuildDefense;
			}
			else if( m_TabBar != null && m_TabBar.ActiveTabId == 2 )
			{
				uiWindowOpen.UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.BuildOther;
			}

			return uiWindowOpen;
		}

		/// <summary>
		/// Does the same first-time card setup as CheckInitialized but leaves the header type
		/// unchanged.
		/// </summary>
		private void OnCheckInitializedOld()
		{
			if( m_bInitialized )
			{
				return;
			}

			NuiManager.Instance.SendUpdate( _factory =>
			{
				foreach( KeyValuePair< EShopTab, TabSetup > keyValuePair in m_LookupTabSetup )
				{
					foreach( UnitCardEntry _listItem in keyValuePair.Value.CardList )
					{
						_listItem.SetButtonText( Localization.Translate( "Build" ), _factory );
						_listItem.SetProgressionResourceVisible( false, _factory );
						_listItem.SetProgressBarVisible( false, _factory );
					}
				}
			} );

			m_bInitialized = true;
		}

		/// <summary>
		/// Builds and hooks the tab bar with exactly the steps of CreateTabBar's main path.
		/// </summary>
		private void OnCreateTabBarOld()
		{
			m_TabBar = new TabBar( string.Format( "{0}.{1}", Name, "ShopBar.swtTabBar.TabBar" ) );

			foreach( KeyValuePair< EShopTab, TabSetup > keyValuePair in m_LookupTabSetup )
			{
				TabSetup tabSetup = keyValuePair.Value;

				m_TabBar.AddTab( (int)keyValuePair.Key, tabSetup.DisplayTitle, 100, tabSetup.MarginLeft );
			}

			m_TabBar.Init();
			m_TabBar.ActiveTabChanged += OnActiveTabChanged;
		}

		/// <summary>
		/// Holder of BaseShopWindow's cached delegates for VersionManager; nothing is kept in source form.
		/// </summary>
		internal static class StaticState
		{
			/// <summary>
			/// No static state: nothing to clear on a version change.
			/// </summary>
			internal static void VersionChangeReset()
			{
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
