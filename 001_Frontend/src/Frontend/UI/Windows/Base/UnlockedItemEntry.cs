/*
 * Describes one unlocked item (a unit type, tactical weapon, unique building, aspect or
 * bonus-storage item) and builds its list-box row in the NUI layout. CreateOrderedList merges
 * per-type lists into one display order. CreateUIElement returns a ListBoxChild plus a deferred
 * action that fills the icon, texts, new-or-more badge and offense/defense marker through a
 * ProxyFactory. Every element path is built from the list layout path and the name "Type:Id", so
 * NodeFullPath must match how the template names its nodes. Amount decides whether a row reads as
 * new or as a "plus x" count.
 */
using System;
using System.Collections.Generic;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Localization;

namespace Frontend.UI.Windows.Base
{
	public class UnlockedItemEntry
	{
		/// <summary>
		/// The switch in UpdateUIElement has no case for None, so an entry of that type renders
		/// with an empty icon and empty texts.
		/// </summary>
		public enum EUnlockedType : int
		{
			None = 0,
			UniqueBuilding = 1,
			TacticalWeapon = 2,
			UnitType = 3,
			BonusStorageItemAvailable = 4,
			Aspect = 5
		}

		private EUnlockedType m_eUnlockedType;
		private string m_sListLayoutPath;
		private int m_iId;
		private int m_iAmount;

		/// <summary>
		/// Builds the display order in two passes. First, every Aspect entry whose Id is
		/// BaseTerrainLevel is taken from any list, so those entries lead. Then each list is
		/// appended in the dictionary's enumeration order: unit lists put offense units before the
		/// rest, aspect lists put new entries before the rest, and other lists keep their order.
		/// Contains compares references, because Equals isn't overridden, so an entry object that
		/// is already placed is skipped and appears only once.
		/// </summary>
		public static List<UnlockedItemEntry> CreateOrderedList( Dictionary<EUnlockedType, List<UnlockedItemEntry>> _lookupUnlockItems )
		{
			List<UnlockedItemEntry> lOrderedUnlockList = new List<UnlockedItemEntry>();

			foreach( KeyValuePair<EUnlockedType, List<UnlockedItemEntry>> kvp in _lookupUnlockItems )
			{
				foreach( UnlockedItemEntry item in kvp.Value )
				{
					if( item.UnlockedType == EUnlockedType.Aspect && item.Id == (int)GameStaticData.EAspectType.BaseTerrainLevel )
					{
						lOrderedUnlockList.Add( item );
					}
				}
			}

			foreach( KeyValuePair<EUnlockedType, List<UnlockedItemEntry>> kvp in _lookupUnlockItems )
			{
				switch( kvp.Key )
				{					
				case UnlockedItemEntry.EUnlockedType.UnitType:
					foreach( UnlockedItemEntry item in kvp.Value )
					{
						GameStaticData.MDUnit mdUnit = GameStaticData.MDMain.Instance.Units.GetByKey( (GameStaticData.EUnitType)( (short) item.Id ) );
						if( mdUnit.Side == GameStaticData.ECombatSide.Offense && !lOrderedUnlockList.Contains( item ) )
						{
							lOrderedUnlockList.Add( item );
						}
					}

					// The second pass appends the remaining non-offense units in their original
					// order.
					foreach( UnlockedItemEntry item in kvp.Value )
					{
						if( !lOrderedUnlockList.Contains( item ) )
						{
							lOrderedUnlockList.Add( item );
						}
					}
					break;
				case UnlockedItemEntry.EUnlockedType.Aspect:
					foreach( UnlockedItemEntry item in kvp.Value )
					{
						if( item.IsNewEntry && !lOrderedUnlockList.Contains( item ) )
						{
							lOrderedUnlockList.Add( item );
						}
					}

					foreach( UnlockedItemEntry item in kvp.Value )
					{
						if( !lOrderedUnlockList.Contains( item ) )
						{
							lOrderedUnlockList.Add( item );
						}
					}
					break;
				default:
					foreach( UnlockedItemEntry item in kvp.Value )
					{
						if( !lOrderedUnlockList.Contains( item ) )
						{
							lOrderedUnlockList.Add( item );
						}
					}
					break;
				}
			}

			return lOrderedUnlockList;
		}

		public UnlockedItemEntry( EUnlockedType _eUnlockedType, int _iId, string _sListLayoutPath, int _iAmount = 0 )
		{
			m_eUnlockedType = _eUnlockedType;
			m_iId = _iId;
			m_sListLayoutPath = _sListLayoutPath;
			m_iAmount = _iAmount;
		}

		/// <summary>
		/// The returned action captures this entry, so the row shows Amount as it is when the
		/// factory runs, not as it was when the row was created.
		/// </summary>
		public Tuple<ListBoxChild, Action<ProxyFactory>> CreateUIElement( bool _bLarge = false )
		{
			ListBoxChild child = new ListBoxChild( _bLarge ? "NewUnlockLarge" : "NewUnlock", ElementNodeName );
			return new Tuple<ListBoxChild, System.Action<ProxyFactory>> ( child, ( factory ) => UpdateUIElement( factory ) );
		}

		/// <summary>
		/// Looks up static data for the type and Id, sets the tooltip properties as a side effect,
		/// and writes the row elements. When static data is missing, the icon and texts stay empty
		/// and the method carries on.
		/// </summary>
		private void UpdateUIElement( ProxyFactory _factory )
		{
			string sIconName = "";
			string sTitle = "";
			string sDescription = "";
			int iOffDef = 0;

			switch( m_eUnlockedType )
			{
			case EUnlockedType.Aspect:
				GameStaticData.EAspectType eAspectType = (GameStaticData.EAspectType) ( (byte) m_iId );
				GameStaticData.AspectInformation aspectInfo = GameStaticData.MDMain.Instance.Base.GetAspectInformation( eAspectType );

				sIconName = aspectInfo.IconTexture;
				sTitle = Localization.DynamicTranslate( aspectInfo.DisplayTitle );
				sDescription = Localization.DynamicTranslate( aspectInfo.DisplayDescription );
				break;
			case EUnlockedType.TacticalWeapon:
				GameStaticData.MDTacticalWeapon mdTacticalWeapon = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey( (GameStaticData.ETacticalWeapon) ( m_iId ) );
				if ( mdTacticalWeapon != null )
				{
					sIconName = mdTacticalWeapon.Visuals.Icon;
					sTitle = Localization.DynamicTranslate( mdTacticalWeapon.Visuals.DisplayNameLocaTag );
					sDescription = Localization.DynamicTranslate( mdTacticalWeapon.Visuals.DescriptionLocaTag );
				}
				break;
			case EUnlockedType.UnitType:
				GameStaticData.MDUnit mdUnit = GameStaticData.MDMain.Instance.Units.GetByKey( (GameStaticData.EUnitType)( (short) m_iId ) );
				if ( mdUnit != null )
				{
					sIconName = mdUnit.Visuals.IconCombat;
					sTitle = Localization.DynamicTranslate( mdUnit.Visuals.DisplayName );
					sDescription = Localization.DynamicTranslate( mdUnit.Visuals.Description );
					// iOffDef stays 0 for anything that is not a unit; units pick 1 for offense
					// and 2 for any other side.
					iOffDef = mdUnit.Side == GameStaticData.ECombatSide.Offense ? 1 : 2;
				}
				break;
			case EUnlockedType.UniqueBuilding:
				GameStaticData.MDBuilding mdBuilding = GameStaticData.MDMain.Instance.Buildings.GetById( m_iId );
				if( mdBuilding != null )
				{
					sIconName = mdBuilding.Visuals.Icon;
					sTitle = Localization.DynamicTranslate( mdBuilding.Visuals.DisplayName );
					sDescription = Localization.DynamicTranslate( mdBuilding.Visuals.Description );
				}
				break;
			case EUnlockedType.BonusStorageItemAvailable:
				sIconName = "IconBonusStorage";
				sTitle = Localization.Translate( "TT Unlocked New bonus item Title" );
				sDescription = Localization.Translate( "TT Unlocked New bonus item Description" );
				break;
			}

			ToolTipTitle = sTitle;
			ToolTipDescription = sDescription;

			string sNodePath = NodeFullPath;

			// Index 0 shows a translated "new" label; index 1 shows "plus x" formatted with the
			// amount, so Amount 3 passes 3 into that text.
			SwitchProxy swtNewOrMore = _factory.Create<SwitchProxy>( String.Format( "{0}swtNewOrMore", sNodePath ) );
			if( IsNewEntry )
			{
				swtNewOrMore.CurrentIndex = 0;
				LabelProxy lblNew = _factory.Create<LabelProxy>( String.Format( "{0}lblNew", sNodePath ) );
				lblNew.Text = Localization.Translate( "new" );
			}
			else
			{
				swtNewOrMore.CurrentIndex = 1;
				var lblMore = _factory.Create<LabelProxy>( String.Format( "{0}lblMore", sNodePath ) );
				lblMore.Text = Localization.TranslateFormat( "plus x", m_iAmount );
			}

			var imgUnlock = _factory.Create<BitmapProxy>( String.Format( "{0}imgUnlock", sNodePath ) );
			imgUnlock.Texture = sIconName;

			ButtonProxy btnIcon = _factory.Create<ButtonProxy>( String.Format( "{0}btnIcon", sNodePath ) );
			// The tag carries the element name, such as "UnitType:7", which identifies this entry.
			btnIcon.Tag = ElementNodeName;
			SwitchProxy swtOffDef = _factory.Create<SwitchProxy>( String.Format( "{0}swtOffDef", sNodePath ) );
			swtOffDef.CurrentIndex = iOffDef;
		}

		public void PlaySlideRight( ProxyFactory _factory )
		{
			AnimationProxy slide = _factory.Create<AnimationProxy>( String.Format( "{0}aniSlide", NodeFullPath ) );
			slide.CurrentState = new AnimationProxy.State()
			{
				StartTrack = EAnimationTrack.Custom1Begin,
				NextTrack = EAnimationTrack.Custom1End,
			};
		}

		/// <summary>
		/// Parks the slide animation at Custom1Begin with no track before it; PlaySlideRight then
		/// plays from Custom1Begin on to Custom1End.
		/// </summary>
		public void InitAnimation( ProxyFactory _factory )
		{
			AnimationProxy slide = _factory.Create<AnimationProxy>( String.Format( "{0}aniSlide", NodeFullPath ) );
			slide.CurrentState = new AnimationProxy.State()
			{
				StartTrack = EAnimationTrack.None,
				NextTrack = EAnimationTrack.Custom1Begin,
			};
		}

		public string NodeFullPath
		{
			get
			{
				// For layout path "lstUnlocks" and UnitType 7 this gives "lstUnlocks.UnitType:7@",
				// and child names such as imgUnlock are appended to it.
				return String.Format( "{0}.{1}@", m_sListLayoutPath, ElementNodeName );
			}
		}

		public string ElementNodeName
		{
			get
			{
				// The enum is formatted by name, so UnitType with Id 7 gives "UnitType:7"; two
				// entries with the same type and Id share a name and a node path.
				return String.Format( "{0}:{1}", m_eUnlockedType, m_iId );
			}
		}

		public string ToolTipTitle { get; set; }
		public string ToolTipDescription { get; set; }

		public int Id
		{
			get
			{
				return m_iId;
			}
		}

		private bool IsNewEntry
		{
			get
			{
				// Entries start as new because the constructor's default amount is 0; setting
				// Amount above zero turns the row into a count.
				return m_iAmount <= 0;
			}
		}

		public EUnlockedType UnlockedType
		{
			get
			{
				return m_eUnlockedType;
			}
		}

		public int Amount 
		{
			get
			{
				return m_iAmount;
			}
			set
			{
				m_iAmount = value;
			}
		}
	}
}
