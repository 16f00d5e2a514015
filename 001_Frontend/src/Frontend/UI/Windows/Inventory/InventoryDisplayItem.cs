using Frontend.Data;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;

namespace Frontend.UI.Windows.Inventory
{
	/// <summary>
	/// One row of the inventory list, keyed by the item's MDId; the same id names its layout node
	/// and tags its controls so click and size events can find it again.
	/// </summary>
	public class InventoryDisplayItem
	{
		private ListBoxChild m_UIElement = null;
		private string m_sListLayoutPath = null;
		private int m_iMDId = -1;
		private bool m_bIsGuideAnimationRunning = false;

		#region Initialization

		public InventoryDisplayItem( int _iMDId, string _sListLayoutPath )
		{
			m_iMDId = _iMDId;
			m_sListLayoutPath = _sListLayoutPath;
		}

		public void Initialize( ProxyFactory _factory )
		{
			string sPath = this.NodeFullPath;

			ButtonProxy btnItem = _factory.Create<ButtonProxy>( string.Format( "{0}@btnItem", sPath ) );
			// The tag carries the MDId as text; InventoryWindow parses it back with int.TryParse
			// to look the row up, so it must stay the plain number.
			btnItem.Tag = this.ElementNodeName;

			WindowProxy winRect = _factory.Create<WindowProxy>( sPath + "@" );
			winRect.Tag = this.ElementNodeName;

			MDItem MDItem = GameStaticData.MDMain.Instance.Items.GetById( m_iMDId );
			// With an unknown id, Rarity stays at its default and Cost at 0, so in combat the row
			// ends up enabled whatever the points are.
			if( MDItem != null )
			{
				this.Rarity = MDItem.Rarity;
				this.Cost = MDItem.Cost;
			}

			SwitchProxy swtClickCatcher = _factory.Create<SwitchProxy>( string.Format( "{0}@swtClickCatcher", this.NodeFullPath ) );
			swtClickCatcher.CurrentIndex = 1;
		}

		/// <summary>
		/// Updates the layout state of the item depending on the inventory item.
		/// </summary>
		public void UpdateLayout( ProxyFactory _factory )
		{
			// Rarity and icon are written first; the count and enabled state follow from the
			// properties the owning window set just before this call.
			UpdateLayout( _factory, this.NodeFullPath, m_iMDId );

			SwitchProxy swtAmountVisible = _factory.Create<SwitchProxy>( string.Format( "{0}@swtAmountVisible", NodeFullPath ) );
			if( this.AmountVisible )
			{
				swtAmountVisible.CurrentIndex = 1;
				LabelProxy lblAmount = _factory.Create<LabelProxy>( string.Format( "{0}@lblAmount", NodeFullPath ) );
				// Shows the count as, for example, "x3" when AmountOwned is 3.
				lblAmount.Text = string.Format( "x{0}", this.AmountOwned );
			}
			else
			{
				swtAmountVisible.CurrentIndex = 0;
			}

			ButtonProxy btnItem = _factory.Create<ButtonProxy>( string.Format( "{0}@btnItem", NodeFullPath ) );
			btnItem.Enabled = this.Enabled;
		}

		/// <summary>
		/// Updates the rarity and icon of the item layout at the specified path.
		/// </summary>
		public static void UpdateLayout( ProxyFactory _factory, string _sPath, int _iMDId )
		{
			MDItem MDItem = GameStaticData.MDMain.Instance.Items.GetById( _iMDId );
			if( MDItem != null )
			{
				// A rarity outside the four cases leaves this empty, and the switch is then asked
				// for a child with an empty name.
				string sSwtChildName = "";
				switch( MDItem.Rarity )
				{
					case EItemRarity.Common:
					{
						sSwtChildName = "grpCommon";
						break;
					}
					case EItemRarity.Uncommon:
					{
						sSwtChildName = "grpUncommon";
						break;
					}
					case EItemRarity.Rare:
					{
						sSwtChildName = "grpRare";
						break;
					}
					case EItemRarity.Epic:
					{
						sSwtChildName = "grpEpic";
						break;
					}
				}

				SwitchProxy swtItemRarity = _factory.Create<SwitchProxy>( string.Format( "{0}@swtItemRarity", _sPath ) );
				swtItemRarity.SetCurrentIndexByChildName( sSwtChildName );

				BitmapProxy bmpIcon = _factory.Create<BitmapProxy>( string.Format( "{0}@bmpIcon", _sPath ) );
				bmpIcon.Texture = MDItem.Icon;
			}
		}
		#endregion

		#region Properties
		public string NodeFullPath
		{
			get
			{
				// For list path "Inv.lstItems" and id 42 this gives "Inv.lstItems.42"; Initialize
				// and UpdateLayout both build their proxy paths from it.
				return string.Format( "{0}.{1}", m_sListLayoutPath, ElementNodeName );
			}
		}

		public string ElementNodeName
		{
			get
			{
				return string.Format( "{0}", m_iMDId );
			}
		}

		public ListBoxChild UIElement
		{
			get
			{
				// Created once and reused, so the list box always receives the same child object
				// for this row.
				if( m_UIElement == null )
				{
					m_UIElement = new ListBoxChild( "InventoryDisplayItem", ElementNodeName );
				}
				return m_UIElement;
			}
		}

		/// <summary>
		/// Gets the MDId of the item represented by this InventoryDisplayItem.
		/// </summary>
		public int MDId
		{
			// ReSharper disable once ConvertToAutoProperty
			get
			{
				return m_iMDId;
			}
		}

		/// <summary>
		/// Gets/sets a value indicating whether the amount is visible.
		/// </summary>
		public bool AmountVisible
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets the amount of owned instances of this item.
		/// </summary>
		public int AmountOwned
		{
			get;
			set;
		}

		/// <summary>
		/// Sets a value indicating whether the item guide animation should be
		/// running.
		/// </summary>
		public bool IsGuideAnimationRunning
		{
			set
			{
				// Only a real change sends a UI update, so setting the same value on every
				// achievement change costs nothing.
				if( m_bIsGuideAnimationRunning != value )
				{
					m_bIsGuideAnimationRunning = value;
					NuiManager.Instance.SendUpdate( factory =>
					{
						AnimationProxy aniTutorial = factory.Create<AnimationProxy>( string.Format( "{0}@aniTutArrow.aniTutorialButton", NodeFullPath ) );
						SwitchProxy swtArrowVisible = factory.Create<SwitchProxy>( string.Format( "{0}@aniTutArrow.swtArrowVisible", NodeFullPath ) );
						// The field is read inside the deferred update, so if several changes
						// queue up, each update applies whichever value is current when it runs.
						if( m_bIsGuideAnimationRunning == true )
						{
							aniTutorial.CurrentState = new AnimationProxy.State()
							{
								StartTrack = EAnimationTrack.None,
								NextTrack = EAnimationTrack.Custom0Begin
							};
							swtArrowVisible.CurrentIndex = 1;
						}
						else
						{
							aniTutorial.CurrentState = new AnimationProxy.State()
							{
								StartTrack = EAnimationTrack.Custom0Begin,
								NextTrack = EAnimationTrack.None
							};
							swtArrowVisible.CurrentIndex = 0;
						}
					} );
				}
			}
		}

		/// <summary>
		/// Gets the rect of the item in local coordinates.
		/// </summary>
		public BoundingRect Rect
		{
			get;
			set;
		}

		/// <summary>
		/// Gets/sets a value indicating whether the item button is enabled.
		/// </summary>
		public bool Enabled
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the item cost (used where applicable).
		/// </summary>
		public int Cost
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the item rarity.
		/// </summary>
		public EItemRarity Rarity
		{
			get;
			private set;
		}

		#endregion
	}
}
