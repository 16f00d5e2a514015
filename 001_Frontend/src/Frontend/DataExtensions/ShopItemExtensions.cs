/*
 * Extension methods that read what a shop item grants. Most take the first granted item of a given
 * type, parse its Id as an integer and look that number up in commerce static data to return an
 * amount or an icon name. When the item, its granted list, the matching entry, the parse or the
 * lookup is missing, they fall back to 0 or an empty string. Two more test whether an item is a
 * starter pack and whether it is visible to the own player's A/B group.
 */
using System.Linq;
using GameStaticData;
using SimulationShared.Shop;

namespace Frontend.DataExtensions
{
	public static class ShopItemExtensions
	{
		/// <summary>
		/// The currency amount comes straight from UseCount of the first currency entry; no static
		/// data lookup is involved.
		/// </summary>
		public static int GetAmountCurrency( this ShopItem _shopItem )
		{
			int result = 0;

			if ( _shopItem != null && _shopItem.GrantedItems != null )
			{
				// Search for currency
				var currencyItem = _shopItem.GrantedItems.FirstOrDefault( q => q.ItemType == EGameItemType.Currency );

				if ( currencyItem != null )
				{
					result = currencyItem.UseCount;
				}
			}

			return result;
		}

		/// <summary>
		/// Only the first storage-type grant is used. Its Id must parse as an integer, for example
		/// "12" finds storage entry 12 and returns its Amount; a non-numeric Id gives 0.
		/// </summary>
		public static int GetAmountStorageHours( this ShopItem _shopItem )
		{
			int result = 0;

			if ( _shopItem != null && _shopItem.GrantedItems != null )
			{
				var niobiumItem = _shopItem.GrantedItems.FirstOrDefault( q => q.ItemType == EGameItemType.ResourceBuildingStorageItem );

				if ( niobiumItem != null )
				{
					int iItemEntryId = 0;
					if ( int.TryParse( niobiumItem.Id, out iItemEntryId ) )
					{
						MDResourceBuildingStorageItem buildingStorageItem = MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault( q => q.Id == iItemEntryId );

						if ( buildingStorageItem != null )
						{
							result = buildingStorageItem.Amount;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Same lookup as GetAmountStorageHours on the same first storage grant, but it returns the
		/// entry's CoolantStorage instead of Amount.
		/// </summary>
		public static int GetAmountCoolantStorage( this ShopItem _shopItem )
		{
			int result = 0;

			if ( _shopItem != null && _shopItem.GrantedItems != null )
			{
				var coolantStorageItem = _shopItem.GrantedItems.FirstOrDefault( q => q.ItemType == EGameItemType.ResourceBuildingStorageItem );

				if ( coolantStorageItem != null )
				{
					int iItemEntryId = 0;

					if ( int.TryParse( coolantStorageItem.Id, out iItemEntryId ) )
					{
						MDResourceBuildingStorageItem buildingStorageItem = MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault( q => q.Id == iItemEntryId );

						if ( buildingStorageItem != null )
						{
							result = buildingStorageItem.CoolantStorage;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Resolves the parsed Id against the additional-builder table rather than the storage
		/// table.
		/// </summary>
		public static int GetAmountAdditionalBuilderUnlock( this ShopItem _shopItem )
		{
			int result = 0;

			if ( _shopItem != null && _shopItem.GrantedItems != null )
			{
				var additionalBuilder = _shopItem.GrantedItems.FirstOrDefault( q => q.ItemType == EGameItemType.AdditionalBuilderUnlock );

				if ( additionalBuilder != null )
				{
					int iItemEntryId = 0;
					if ( int.TryParse( additionalBuilder.Id, out iItemEntryId ) )
					{
						MDItemAdditionalBuilder additionalBuilderItem = MDMain.Instance.Commerce.ItemAdditionalBuilder.FirstOrDefault( q => q.Id == iItemEntryId );

						if ( additionalBuilderItem != null )
						{
							result = additionalBuilderItem.Amount;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Reads the icon name from the same storage entry and returns an empty string on any
		/// missing step.
		/// </summary>
		public static string GetCoolantStorageIcon( this ShopItem _shopItem )
		{
			string result = "";

			if ( _shopItem != null && _shopItem.GrantedItems != null )
			{
				var coolantStorageItem = _shopItem.GrantedItems.FirstOrDefault( q => q.ItemType == EGameItemType.ResourceBuildingStorageItem );

				if ( coolantStorageItem != null )
				{
					int iItemEntryId = 0;

					if ( int.TryParse( coolantStorageItem.Id, out iItemEntryId ) )
					{
						MDResourceBuildingStorageItem buildingStorageItem = MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault( q => q.Id == iItemEntryId );

						if ( buildingStorageItem != null )
						{
							result = buildingStorageItem.CoolantIcon;
						}
					}
				}
			}

			return result;
		}

		public static string GetConstructionCranesIcon( this ShopItem _shopItem )
		{
			// Constant; the item is not inspected.
			return "IconConstructionCraneBig";
		}

		public static bool IsStarterPack( this ShopItem _shopItem )
		{
			// Prefix match: any item whose Id starts with the configured starter pack Id counts.
			// The item and its Id must not be null.
			return _shopItem.Id.StartsWith( GameStaticData.MDMain.Instance.Commerce.StarterPackItemId );
		}

		/// <summary>
		/// The item is hidden when there is no own player or the global variation is 0. A items
		/// need the account's computed group to be A. B items additionally need a variation of at
		/// least 2, so with variation 1 a B item stays hidden. Items in any other group are always
		/// visible.
		/// </summary>
		public static bool IsVisibleToOwnPlayerGroup( this ShopItem _shopItem )
		{
			bool visible = false;

			GameState.IPlayer ownPlayer = Data.DataManager.OwnPlayer;
			if ( ownPlayer != null )
			{
				var iGlobalVariation = Data.DataManager.World.WorldConfig.GlobalStarterPackABVariation;

				if ( iGlobalVariation != 0 )
				{
					switch ( _shopItem.VisibilityGroup )
					{
						case ShopItem.EVisibilityGroup.A:
							visible = ( ShopItem.CalcVisibilityGroupByAccountId( ownPlayer.AccountId ) == ShopItem.EVisibilityGroup.A );
							break;

						case ShopItem.EVisibilityGroup.B:
							if ( iGlobalVariation < 2 )
							{
								break;
							}

							visible = ( ShopItem.CalcVisibilityGroupByAccountId( ownPlayer.AccountId ) == ShopItem.EVisibilityGroup.B );
							break;

						default:
							visible = true;
							break;
					}
				}
			}

			return visible;
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
