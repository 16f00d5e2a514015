/*
 * Shows a topmost notice that an item was used, with its translated name, its rarity frame and its
 * icon. The frame and icon come from InventoryDisplayItem.UpdateLayout, applied at the window's
 * wndDisplayItem child.
 */
using Frontend.Data;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Util;

namespace Frontend.UI.Windows
{
	/// <summary>
	/// ItemConsumedWindow
	/// </summary>
	public class ItemConsumedWindow : Window<MainUI>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ItemConsumedWindow"/> class.
		/// </summary>
		/// <param name="_UI">The UI.</param>
		public ItemConsumedWindow( MainUI _UI ) 
			: base( _UI, "GUI/Inventory/ItemConsumedWindow.raw.nui", EWindowLayer.TopMost, "" )
		{
		}
		/// <summary>
		/// Uses the same template path as the constructor, so the layout can be loaded before the
		/// window is built.
		/// </summary>
		public static void PreloadElements( PreloadTracker _tracker )
		{
			Window<MainUI>.AddTemplate( _tracker, "GUI/Inventory/ItemConsumedWindow.raw.nui" );
		}

		public void Show( int _iItemId )
		{
			NuiManager.Instance.SendUpdate( factory =>
				{
					MDItem mdItem = GameStaticData.MDMain.Instance.Items.GetById( _iItemId );

					LabelProxy lblText = factory.Create<LabelProxy>( this.Name + "@lblText" );
					lblText.Text = SyraLin.Localization.Localization.TranslateFormat( "Item X was used!", SyraLin.Localization.Localization.DynamicTranslate(mdItem.DisplayName) );

					Inventory.InventoryDisplayItem.UpdateLayout( factory, this.Name + ".wndDisplayItem", _iItemId );
				} );
			this.BringToFront();
			// Show calls Close(true) itself right after Open(false), so callers need no matching
			// close.
			this.Open( false );
			this.Close( true );
		}
	}
}
