/*
 * Keeps a list of the player's owned items in sync with the player inventory, with one
 * InventoryDisplayItem per unique item id stored in a lookup keyed by that id. Open subscribes to
 * inventory and achievement changes, registers the window as an achievement data provider and lays
 * out the items; Close undoes each of these. Layout rebuilds the list only when the set of item
 * ids has changed, then refreshes amounts, enabled state and the empty-state switch in one UI
 * update. UI events are mapped back to items through the control tag, which InventoryDisplayItem
 * sets to the item id. Inside combat a click uses or starts placing an item; otherwise it shows a
 * tooltip placed from the rects recorded by size events.
 */
using System.Linq;
using System.Collections.Generic;
using Frontend.Data;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.UI.Windows.Combat;
using Frontend.View;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Scene;
using Magma.NUI.Events;

namespace Frontend.UI.Windows.Inventory
{
	/// <summary>
	/// Displays all purchased items by the player.
	/// </summary>
	public class InventoryWindow : IAchievementDataProviderUIWindowOpen
	{
		private CombatController m_CombatController = null; // if set, then the window is opened as part of a combat session, otherwise as part of navigation
		/// <summary>
		/// Replaced with a new dictionary on every rebuild, so code must not hold on to the old
		/// instance or its items.
		/// </summary>
		private Dictionary<int, InventoryDisplayItem> m_LookupItems = new Dictionary<int, InventoryDisplayItem>();
		private string m_sNodePath = null;
		private bool m_bIsOpened = false;

		#region Initialization
		public InventoryWindow( string _sNodePath )
		{
			m_sNodePath = _sNodePath;
		}

		/// <summary>
		/// Opens the window.
		/// If it is already opened, then this will do nothing.
		/// </summary>
		/// <param name="_combatController"></param>
		public virtual void Open( CombatController _combatController )
		{
			if( this.IsOpened == true )
			{
				return;
			}

			// Set before UpdateLayout so the enabled check already uses this combat session's item
			// points.
			m_CombatController = _combatController;
			UpdateLayout();
			Application.Instance.PlayerInventory.InventoryChanged += OnInventoryChanged;
			AchievementController.Instance.CurrentAchievementChanged += OnCurrentAchievementChanged;
			this.IsOpened = true;

			// Registering and then recalculating lets the guidance system see that this window is
			// open; the direct call below applies the highlight state right away instead of
			// waiting for the change event.
			AchievementController.Instance.RegisterDataProvider( this );
			AchievementController.Instance.UpdateCurrentAchievement();
			OnCurrentAchievementChanged();
		}

		/// <summary>
		/// Closes the window.
		/// If the window is already closed, then this will do nothing.
		/// </summary>
		public virtual void Close()
		{
			if( this.IsOpened == false )
			{
				return;
			}

			// Cleared so that a later Open without a controller behaves as a navigation window
			// again.
			m_CombatController = null;
			Application.Instance.PlayerInventory.InventoryChanged -= OnInventoryChanged;
			AchievementController.Instance.CurrentAchievementChanged -= OnCurrentAchievementChanged;

			// The window is deregistered before the recalculation so the new current achievement
			// no longer sees this window as open.
			AchievementController.Instance.DeregisterDataProvider( this );
			AchievementController.Instance.UpdateCurrentAchievement();
			this.IsOpened = false;
		}

		#endregion

		#region Events
		public void OnControlClicked( EventProperties _eventProperties )
		{
			InventoryDisplayItem item = GetItemFromEvent( _eventProperties );
			if( item != null )
			{
				Application app = Application.Instance;

				if( m_CombatController != null )
				{
					bool bCloseWindow = false;
					MDItem mdItem = GameStaticData.MDMain.Instance.Items.GetById( item.MDId );
					// Only Base and BaseGround targets have a click action here; for any other
					// target the window stays open and nothing happens.
					switch( mdItem.Target )
					{
						case EItemTarget.Base:
						{
							// Used at once for the own player with zero coordinates, since a Base
							// item needs no placement.
							m_CombatController.UseItem( DataManager.OwnPlayer.PlayerId, (short)item.MDId, 0, 0 );
							bCloseWindow = true;
							break;
						}
						case EItemTarget.BaseGround:
						{
							// A ground-targeted item is not used here: the combat view and unit
							// bar switch into consumable placement, and the place-item prompt is
							// shown for this id.
							bCloseWindow = true;
							CombatView cmbView = app.CombatView;
							cmbView.OnCombatAttackerInteraction( Combat.UnitBarWindow.EUnitBarButtonItemType.ConsumableItem, item.MDId, false );
							cmbView.UI.CombatUnitBar.OnTargetedConsumableItemSelected();
							app.MainUI.ShowPlaceItemWindow( item.MDId );
							app.PlaySoundOnce( Sound.AudioEvents.ui_combat_select_new_card );
							break;
						}
					}
					if( bCloseWindow == true )
					{
						Close();
					}
				}
				else
				{
					// Offsets are relative to the main window's centre, horizontally from the
					// item's centre and vertically from its top edge; e.g. item centre X 300 and
					// main centre X 400 give -100.
					float iXOffset = item.Rect.Center.X - Application.Instance.MainUI.MainWindow.Rect.Center.X;
					float iYOffset = item.Rect.TopLeft.Y - Application.Instance.MainUI.MainWindow.Rect.Center.Y;
					app.MainUI.ShowConsumableItemTooltip( item.MDId, iXOffset, iYOffset );
				}
			}
		}

		/// <summary>
		/// Only in combat does a click on a disabled item explain itself: common and uncommon items
		/// are compared against the common point pool, rare and epic against the epic pool. For
		/// example, ItemPointsCommon 2 and Cost 3 show the error; outside combat nothing happens.
		/// </summary>
		public void OnControlDisabledClicked( EventProperties _eventProperties )
		{
			InventoryDisplayItem item = GetItemFromEvent( _eventProperties );
			if( item != null )
			{
				bool bDisplayNotEnoughPts = false;

				switch( item.Rarity )
				{
					case EItemRarity.Common:
					case EItemRarity.Uncommon:
					{
						if( m_CombatController != null && m_CombatController.Simulation != null )
						{
							bDisplayNotEnoughPts = m_CombatController.Simulation.ItemPointsCommon < item.Cost;
						}
						break;
					}
					case EItemRarity.Rare:
					case EItemRarity.Epic:
					{
						if( m_CombatController != null && m_CombatController.Simulation != null )
						{
							bDisplayNotEnoughPts = m_CombatController.Simulation.ItemPointsEpic < item.Cost;
						}
						break;
					}
				}

				if( bDisplayNotEnoughPts == true )
				{
					Application.Instance.MainUI.ShowFadingErrorText( Localization.Translate( "insufficient item points" ), "CodeRed" );
				}
			}
		}

		/// <summary>
		/// Both branches turn the control's local bounding rect into screen space with its
		/// node-to-screen matrix; item windows are found because Initialize tags them with the item
		/// id.
		/// </summary>
		public void OnSizeChanged( EventProperties _eventProperties )
		{
			// get the rect of the window
			if( _eventProperties.SourceName == "wndInventoryRect" )
			{
				WindowSizeEventData data = (WindowSizeEventData)_eventProperties.Data;
				this.Rect = Matrix3x2.TransformRect( data.NodeToScreenMatrix, data.BoundingRectLocal );
			}
			else
			{
				// get the rect of the control with its name encoded in the tag
				InventoryDisplayItem item = GetItemFromEvent( _eventProperties );
				if( item != null )
				{
					WindowSizeEventData data = (WindowSizeEventData)_eventProperties.Data;
					item.Rect = Matrix3x2.TransformRect( data.NodeToScreenMatrix, data.BoundingRectLocal );
				}
			}
		}

		/// <summary>
		/// Retrieves the item represented by the control in the specified
		/// EventProperties.
		/// </summary>
		/// <param name="_eventProperties"></param>
		/// <returns>Returns the item represented by the specified event,
		/// if no item can be represented by the event, then th result will be null.</returns>
		private InventoryDisplayItem GetItemFromEvent( EventProperties _eventProperties )
		{
			// The tag holds the item id as a decimal string; null is returned for an empty or
			// non-numeric tag or an id that is not in the current lookup.
			int iItemId;
			if( string.IsNullOrEmpty( _eventProperties.SourceTag ) == false )
			{
				if( int.TryParse( _eventProperties.SourceTag, out iItemId ) == true )
				{
					InventoryDisplayItem item = null;
					if( m_LookupItems.TryGetValue( iItemId, out item ) == true )
					{
						return item;
					}
				}
			}
			return null;
		}

		private void OnInventoryChanged()
		{
			UpdateLayout();
		}

		/// <summary>
		/// Only the entry returned first from the lookup gets the guide arrow, and only while some
		/// current highlight targets InventoryFirstItem; otherwise it is switched off.
		/// </summary>
		private void OnCurrentAchievementChanged()
		{
			if( AchievementController.Instance.CheatHideGuideHighlights == true )
			{
				return;
			}

			if( m_LookupItems.Count > 0 )
			{
				AchievementController achievementController = AchievementController.Instance;

				InventoryDisplayItem firstItem = m_LookupItems.Values.FirstOrDefault();
				if( firstItem != null )
				{
					firstItem.IsGuideAnimationRunning = achievementController.GetCurrentUIHighlights().Any( h => h.UIElement == MDGuidedAchievementHighlightUIElement.EUIElement.InventoryFirstItem );
				}
			}
		}
		#endregion

		#region Layout management
		/// <summary>
		/// Rebuild checks run in order of cost: count, then removed ids, then added ids. For
		/// example, lookup {5,7} and inventory {5,9} have equal counts, but 7 is no longer owned,
		/// so the list is recreated.
		/// </summary>
		private void UpdateLayout()
		{
			PlayerInventory playerInventory = Application.Instance.PlayerInventory;

			// verify that the inventory contains the same items as the current lookup table
			int iAmountCurUInventoryItems = m_LookupItems.Count;
			int iAmountUInventoryItems = playerInventory.GetAmountUniqueItems();

			bool bRecreateControls = false;
			if( iAmountUInventoryItems != iAmountCurUInventoryItems )
			{
				bRecreateControls = true;
			}

			// both contain the same amount of items, check individual items
			if( bRecreateControls == false )
			{
				// check for removed items...
				foreach( KeyValuePair<int, InventoryDisplayItem> kvpItem in m_LookupItems )
				{
					if( playerInventory.HasItem( kvpItem.Key ) == false )
					{
						bRecreateControls = true;
						break;
					}
				}
			}

			// check for added items...
			if( bRecreateControls == false )
			{
				foreach( KeyValuePair<int, int> kvpItem in playerInventory.GetAllItems() )
				{
					if( m_LookupItems.ContainsKey( kvpItem.Key ) == false )
					{
						bRecreateControls = true;
						break;
					}
				}
			}

			// recreate elements if only necessary
			if( bRecreateControls == true )
			{
				// fetch all available items from lookup table
				RecreateUIElements( playerInventory.GetAllItemsSorted() );
			}

			// if inside combat, then disable all items rendering them unusable
			bool bCheckItemEnabled = false;
			// Outside combat these stay zero, but bCheckItemEnabled stays false, so every item is
			// enabled.
			byte bIPointsCommon = 0;
			byte bIPointsRare = 0;
			if( m_CombatController != null && m_CombatController.Simulation != null )
			{
				bIPointsCommon = m_CombatController.Simulation.ItemPointsCommon;
				bIPointsRare = m_CombatController.Simulation.ItemPointsEpic;
				bCheckItemEnabled = true;
			}

			// update layout state of items
			NuiManager.Instance.SendUpdate( factory =>
				{
					foreach( KeyValuePair<int, InventoryDisplayItem> kvpItem in m_LookupItems )
					{
						InventoryDisplayItem item = kvpItem.Value;
						item.AmountOwned = playerInventory.GetAmountItemsById( kvpItem.Key );

						bool bEnabled = true;
						if( bCheckItemEnabled == true )
						{
							switch( item.Rarity )
							{
								case EItemRarity.Common:
								case EItemRarity.Uncommon:
								{
									bEnabled = item.Cost <= bIPointsCommon;
									break;
								}
								case EItemRarity.Rare:
								case EItemRarity.Epic:
								{
									// Rare and epic items use the epic pool; e.g. Cost 3 with
									// ItemPointsEpic 2 disables the button.
									bEnabled = item.Cost <= bIPointsRare;
									break;
								}
							}
						}
						item.Enabled = bEnabled;

						item.UpdateLayout( factory );
					}

					SwitchProxy swtHasItems = factory.Create<SwitchProxy>( string.Format( "{0}@swtHasItems", m_sNodePath ) );
					// Index 0 shows the item list and index 1 the empty state.
					swtHasItems.CurrentIndex = (iAmountUInventoryItems > 0) ? 0 : 1;
				} );
		}

		/// <summary>
		/// Items are ordered by UIOrder, then by Rarity; a repeated id overwrites its earlier
		/// lookup entry through the indexer.
		/// </summary>
		private void RecreateUIElements( List<int> _aiMDId )
		{
			// remove all items
			m_LookupItems = new Dictionary<int, InventoryDisplayItem>();

			// sort items
			List<MDItem> lstMDitems = new List<MDItem>();
			foreach( var MDId in _aiMDId )
			{
				lstMDitems.Add( GameStaticData.MDMain.Instance.Items.GetById( MDId ) );
			}

			// add to nui
			List<ListBoxChild> lstItems = new List<ListBoxChild>();

			foreach( MDItem itemItr in lstMDitems.OrderBy( q => q.UIOrder ).ThenBy( i=>i.Rarity ) )
			{
				InventoryDisplayItem displayItem = new InventoryDisplayItem( itemItr.Id, ListLayoutPathItems );
				displayItem.AmountVisible = true;

				lstItems.Add( displayItem.UIElement );
				m_LookupItems[itemItr.Id] = displayItem;
			}

			// assign values to nui
			NuiManager.Instance.SendUpdate( factory =>
				{
					ListBoxProxy lstElements = factory.Create<ListBoxProxy>( string.Format( "{0}@", ListLayoutPathItems ) );
					// Initialize runs after the children are assigned in the same update, so it
					// addresses the nodes of this new list.
					lstElements.Children = lstItems;
					foreach( KeyValuePair<int, InventoryDisplayItem> kvpItem in m_LookupItems )
					{
						kvpItem.Value.Initialize( factory );
					}
				} );
		}
		#endregion

		#region IAchievementDataProviderUIWindowOpen implementation
		/// <summary>
		/// Reports this window as the open InventoryWindow for guided achievement step conditions
		/// while it is registered between Open and Close.
		/// </summary>
		MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
		{
			return new MDGuidedAchievementStepConditionUIWindowOpen()
			{
				UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.InventoryWindow,
			};
		}
		#endregion

		#region Properties
		/// <summary>
		/// Each item's node path is built as this path, a dot and the item id.
		/// </summary>
		private string ListLayoutPathItems
		{
			get
			{
				return string.Format( "{0}.lstItems", m_sNodePath );
			}
		}
		public BoundingRect Rect
		{
			get;
			private set;
		}

		public bool IsOpened
		{
			get
			{
				return m_bIsOpened;
			}
			private set
			{
				// A UI update is sent only on a real change, so repeated Open or Close calls send
				// nothing.
				if( m_bIsOpened != value )
				{
					m_bIsOpened = value;
					NuiManager.Instance.SendUpdate( factory =>
						{
							WindowProxy winPath = factory.Create<WindowProxy>( string.Format( "{0}@", m_sNodePath ) );
							winPath.IsOpened = m_bIsOpened;
						} );
				}
			}
		}
		#endregion

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
