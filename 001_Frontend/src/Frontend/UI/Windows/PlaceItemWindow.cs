/*
 * Shows a topmost prompt to place a given item, with its translated name, rarity frame and icon
 * set through InventoryDisplayItem.UpdateLayout. Unlike the consumed-item notice, it stays open
 * until Close is called. The inventory's ground-targeted click path opens this prompt through
 * MainUI.ShowPlaceItemWindow.
 */
using Frontend.Data;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Scene;
using SyraLin.Sound;

namespace Frontend.UI.Windows
{
	/// <summary>
	/// PlaceItemWindow
	/// </summary>
	public class PlaceItemWindow : Window<MainUI>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlaceItemWindow"/> class.
		/// </summary>
		/// <param name="_UI">The UI.</param>
		public PlaceItemWindow( MainUI _UI )
			: base( _UI, "GUI/Inventory/PlaceItemWindow.raw.nui", EWindowLayer.TopMost, "" )
		{
		}
		public static void PreloadElements( SyraLin.Util.PreloadTracker _tracker )
		{
			Window<MainUI>.AddTemplate( _tracker, "GUI/Inventory/PlaceItemWindow.raw.nui" );
		}

		public void Show( int _iItemId )
		{
			// The item is looked up inside the UI update, so the label and the layout are set in
			// the same batch.
			NuiManager.Instance.SendUpdate( factory =>
				{
					GameStaticData.MDItem mdItem = GameStaticData.MDMain.Instance.Items.GetById( _iItemId );

					LabelProxy lblText = factory.Create<LabelProxy>( this.Name + "@lblText" );
					lblText.Text = SyraLin.Localization.Localization.TranslateFormat( "Place item X", SyraLin.Localization.Localization.DynamicTranslate( mdItem.DisplayName ) );

					Inventory.InventoryDisplayItem.UpdateLayout( factory, this.Name + ".wndDisplayItem", _iItemId );
				} );
			this.BringToFront();
			this.Open(false);
		}

		/// <summary>
		/// Lets callers close the prompt without an argument by passing false to the base Close.
		/// </summary>
		public void Close()
		{
			this.Close( false );
		}
	}
}
