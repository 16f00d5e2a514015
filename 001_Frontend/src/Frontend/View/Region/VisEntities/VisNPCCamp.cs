/*
 * Shows a non-player camp on the region map and keeps it in step with the packed state word the
 * camp carries. The constructor decodes that word, derives the despawn step from the spawn step,
 * then builds the mesh, the level label and optional item icons. UpdateStateInternal decodes later
 * state words and swaps the mesh and the damage or under-attack effects only when the derived
 * state changes. Each UI tick, OnUIUpdateTick creates, refreshes or removes the despawn timer
 * label. DisposeVisuals nulls every UI node, so AddUIAction, RemoveUIAction and the timer code
 * treat a null field as "not shown".
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

using SyraLin.Math;
using SyraLin.Draw;
using SyraLin.Draw.UI;
using SyraLin.Scene;
using SyraLin.Draw.Action;
using SyraLin.Localization;

using GameStaticData;

using Frontend.View.Region.Effects;
using Frontend.Data;
using Frontend.UI.Util;

namespace Frontend.View.Region.VisEntities
{
	public partial class VisNPCCamp : VisEntity
	{
		public long Id															{ get; protected set; }
		public bool IsUnderAttack												{ get; protected set; }
		public bool HasBeenAttackedRecently										{ get; protected set; }
		public bool IsDamaged													{ get; protected set; }
		/// <summary>
		/// The level label is only rewritten when the value changes and the label already exists;
		/// item camps get an "I" prefix and boss camps a "B" prefix, so level 7 on an item camp
		/// shows "I7".
		/// </summary>
		public int Level
		{
			get { return m_Level; }
			protected set
			{
				if( m_Level == value ) { return; }
				m_Level = value;
				
				if( m_LevelLabel != null ) {
					switch( CampType ) {
						case ENPCCampType.ItemCamp:
							m_LevelLabel.Text = "I" + Level.ToString();
							break;
						case ENPCCampType.BossCamp:
							m_LevelLabel.Text = "B" + Level.ToString();
							break;
						default:
							m_LevelLabel.Text = Level.ToString();
							break;
					}
				}
			}
		}
		public ENPCCampType CampType											{ get; protected set; }
		public short ItemID
		{
			get { return m_ItemID; }
			set { m_ItemID = value; }
		}
		private TextNode m_LevelLabel;
		private TextNode m_TimerLabel;
		private ImageNode m_ItemIcon;
		private ImageNode m_ItemBackdrop1;
		private ImageNode m_ItemBackdrop2;
		private int m_Level;
		private VisEffect m_StateEffect;
		private EntityState m_StateEffectState;
		private UnderAttackEffect m_UnderAttackEffect;
		private bool m_PersonalCamp;
		private long m_SpawnStep;
		private long m_DespawnStep;
		/// <summary>
		/// -1 marks the sort offset as not yet computed; UISubSortOrderOffset fills it on first
		/// read and then keeps that value.
		/// </summary>
		private int m_iUISubSortOrderOffset = -1;
		private short m_ItemID;

		/// <summary>
		/// The second id is the camp's spawn step. The spawn effect plays only for camps that
		/// appeared within the last two seconds and not while a whole sector is built.
		/// </summary>
		public VisNPCCamp( RegionView _view, Cell _cell, long _id, long _secondId, uint _data, bool _bIsSectorCreation, long _changeStep )
			: base( EEntityType.NPCCamp, _view, _cell )
		{
			// State is decoded before InitVisuals because GetMesh and the labels need CampType,
			// Level and ItemID, and UpdateSpawnStep must set DespawnStep before the timer checks
			// run.
			Id = _id;
			UpdateState( _data );
			UpdateSpawnStep( _secondId );
			CreatePickingBox( _view.GridResolution );

			InitVisuals();

			// The spawn effect plays only if the camp changed less than two seconds' worth of
			// server steps ago, so camps restored with a whole sector appear without it.
			if( !_bIsSectorCreation && DataManager.GetCurrentServerStep() - _changeStep < DataManager.GetStepsForSeconds( 2 ) )
			{
				PlaySpawnEffect();
			}
		}

		public override void DisposeVisuals()
		{
			base.DisposeVisuals();
			
			// Each field is set to null after disposal so a later InitVisuals or
			// UpdateStateInternal builds fresh nodes instead of reusing disposed ones.
			if( m_StateEffect != null ) {
				m_StateEffect.Dispose();
			}
			m_StateEffect = null;
			
			if( m_UnderAttackEffect != null ) {
				m_UnderAttackEffect.Dispose();
			}
			m_UnderAttackEffect = null;
			
			if( m_LevelLabel != null ) {
				m_LevelLabel.RemoveFromScene();
				m_LevelLabel = null;
			}
			
			if( m_ItemIcon != null ) {
				m_ItemIcon.RemoveFromScene();
				m_ItemIcon = null;
			}
			
			if( m_ItemBackdrop1 != null ) {
				m_ItemBackdrop1.RemoveFromScene();
				m_ItemBackdrop1 = null;
			}
			if( m_ItemBackdrop2 != null ) {
				m_ItemBackdrop2.RemoveFromScene();
				m_ItemBackdrop2 = null;
			}
			
			if( m_TimerLabel != null ) {
				m_TimerLabel.RemoveFromScene();
				m_TimerLabel = null;
			}
		}

		private void SetDespawnTimerLabel()
		{
			// When Version.UseOldVersion is set, SetDespawnTimerLabelOld builds the label, which
			// differs only in using a fixed SubSortOrder of 4 instead of one shifted by the cell's
			// row.
			if( Version.UseOldVersion ) {
				SetDespawnTimerLabelOld();
				return;
			}
			
			m_TimerLabel = new TextNode( View.Scene, View.UISystemLevels, new PositionOnlyNodeLink( GridNode ), true )
			{
				Font				= View.LabelFont,
				MaxTextHeight		= VisEntity.s_fFontSize,
				MinTextHeight		= VisEntity.s_fFontSize,
				OutlineWidth		= View.LabelFontOutLine,
				TextColor			= 0xffffffff,
				OutlineColor		= 0xff000000,
				SubSortOrder		= 4 + UISubSortOrderOffset,
				Backplate			= "DATA:UI/buttons/bkdrop_consumable_timer"
			};
			m_TimerLabel.SetLocalCoordinates(
				new CoordinateSystem(
					Matrix.FromTranslation(-1, 0, 2)
			) );
			string text = Time.FormatSeconds( DataManager.GetSecondsForSteps( DespawnStep - DataManager.GetCurrentServerStep() ), false, false );
			// The backplate is one font size narrower than the text length but never under two, so
			// a 4-character string gets a plate 3 font sizes wide.
			m_TimerLabel.BackplateSize = new Vector2( VisEntity.s_fFontSize * System.Math.Max( 2, text.Count() - 1 ), VisEntity.s_fFontSize * 1.2f );
			m_TimerLabel.Text = text;
		}

		private void SetDespawnTimerLabelOld()
		{
			m_TimerLabel = new TextNode( View.Scene, View.UISystemLevels, new PositionOnlyNodeLink( GridNode ), true )
			{
				Font				= View.LabelFont,
				MaxTextHeight		= VisEntity.s_fFontSize,
				MinTextHeight		= VisEntity.s_fFontSize,
				OutlineWidth		= View.LabelFontOutLine,
				TextColor			= 0xffffffff,
				OutlineColor		= 0xff000000,
				SubSortOrder		= 4,
				Backplate			= "DATA:UI/buttons/bkdrop_consumable_timer"
			};
			m_TimerLabel.SetLocalCoordinates(
				new CoordinateSystem(
					Matrix.FromTranslation(-1, 0, 2)
			) );
			string remaining = Time.FormatSeconds( DataManager.GetSecondsForSteps( DespawnStep - DataManager.GetCurrentServerStep() ), false, false );
			m_TimerLabel.BackplateSize = new Vector2( VisEntity.s_fFontSize * System.Math.Max( 2, remaining.Count() - 1 ), VisEntity.s_fFontSize * 1.2f );
			m_TimerLabel.Text = remaining;
		}

		public override void OnNextFrame( float _deltaTime )
		{
			base.OnNextFrame( _deltaTime );
		}

		protected override void UpdateStateInternal( uint _data )
		{
			// The state word packs Level in bits 0 to 6, the under-attack, recently-attacked and
			// damaged flags in bits 7, 8 and 9, the camp type in bits 10 to 12, an item id from
			// bit 14 and the personal flag in bit 31; for example 0x85 gives Level 5 with
			// IsUnderAttack set.
			CampType = ( ENPCCampType )( ( _data >> 10 ) & 0x7 );
			Level = ( int )( _data & 127 );
			IsUnderAttack = ( ( ( _data >> 7 ) & 1 ) != 0 );
			HasBeenAttackedRecently = ( ( ( _data >> 8 ) & 1 ) != 0 );
			IsDamaged = ( ( ( _data >> 9 ) & 1 ) != 0 );
			// ItemID stays -1 for every type except item and boss camps; the cast to short makes
			// 16-bit values of 0x8000 and above negative, and InitVisuals skips any id not above
			// zero.
			ItemID = -1;
			switch( CampType )
			{
				case ENPCCampType.ItemCamp:
					ItemID = ( short )( ( _data >> 14 ) & 0xffff );
					break;
				
				case ENPCCampType.BossCamp:
					ItemID = ( short )( ( _data >> 14 ) & 0xffff );
					break;
				
				default:
					break;
			}
			m_PersonalCamp = ( ( ( _data >> 31 ) & 1 ) != 0 );
			
			// The mesh is chosen again on every state update because a new type, level or personal
			// flag can select another asset.
			SetMesh( GetMesh() );
			
			// Later checks override earlier ones, so UnderAttack wins over Damaged, which wins
			// over RecentlyAttacked.
			EntityState state = EntityState.None;
			if( HasBeenAttackedRecently )
			{
				state = EntityState.RecentlyAttacked;
			}
			if( IsDamaged )
			{
				state = EntityState.Damaged;
			}
			if( IsUnderAttack )
			{
				state = EntityState.UnderAttack;
			}
			// Effects are rebuilt only when the derived state changes, so repeated identical state
			// words leave running effects alone.
			if( m_StateEffectState != state ) {
				m_StateEffectState = state;
				
				if( m_StateEffect != null ) {
					m_StateEffect.Dispose();
					m_StateEffect = null;
				}
				
				string effectPath = null;
				switch( m_StateEffectState ) {
					case EntityState.Damaged:
						effectPath = MDMain.Instance.Region.Effects.Damaged;
						break;
					
					case EntityState.RecentlyAttacked:
						// An empty path means the IsNullOrEmpty check below creates no state
						// effect for RecentlyAttacked, just as for None and UnderAttack.
						effectPath = "";
						break;
					
					case EntityState.None:
						break;
					
					case EntityState.UnderAttack:
						break;
				}
				
				// UnderAttackEffect is created once on entering UnderAttack and disposed on
				// leaving it, independently of the generic state effect.
				if( m_StateEffectState == EntityState.UnderAttack && m_UnderAttackEffect == null ) {
					m_UnderAttackEffect = new UnderAttackEffect( View, MDMain.Instance.Region.Effects.UnderAttack, Node, 4 );
					View.AddViewEffect( m_UnderAttackEffect, 0 );
				}
				else if( m_StateEffectState != EntityState.UnderAttack && m_UnderAttackEffect != null ) {
					m_UnderAttackEffect.Dispose();
					m_UnderAttackEffect = null;
				}
				
				if( !string.IsNullOrEmpty( effectPath ) ) {
					m_StateEffect = new VisEffect( View.Scene, View.SoundScene, effectPath, new List<SyraLin.Scene.Node>(){ Node }, 0, false );
					m_StateEffect.SchedulePhase( CRCs.Effect.PhasePrepare, int.MaxValue, 0, 0, null );
				}
			}
		}

		/// <summary>
		/// Besides returning the mesh, this sets the region object type as a side effect;
		/// CounterAttackCamp ignores the personal flag, and types not listed keep whatever region
		/// object type was set before.
		/// </summary>
		public GameStaticData.MDMeshInfo GetMesh()
		{
			switch( CampType )
			{
				case ENPCCampType.GrindCamp:
					SetRegionObjectType( m_PersonalCamp ? GameStaticData.ERegionObjectType.PersonalGrindCamp : GameStaticData.ERegionObjectType.GrindCamp );
					break;
				
				case ENPCCampType.SpeedupCamp:
					SetRegionObjectType( m_PersonalCamp ? GameStaticData.ERegionObjectType.PersonalSpeedupCamp : GameStaticData.ERegionObjectType.SpeedupCamp );
					break;
				
				case ENPCCampType.ProgressCamp:
					SetRegionObjectType( m_PersonalCamp ? GameStaticData.ERegionObjectType.PersonalProgressCamp : GameStaticData.ERegionObjectType.ProgressCamp );
					break;
				
				case ENPCCampType.CounterAttackCamp:
					SetRegionObjectType( GameStaticData.ERegionObjectType.CounterAttackCamp );
					break;
				
				case ENPCCampType.ItemCamp:
					SetRegionObjectType( m_PersonalCamp ? GameStaticData.ERegionObjectType.PersonalItemCamp : GameStaticData.ERegionObjectType.ItemCamp );
					break;
				
				case ENPCCampType.BossCamp:
					SetRegionObjectType( m_PersonalCamp ? GameStaticData.ERegionObjectType.PersonalBossCamp : GameStaticData.ERegionObjectType.BossCamp );
					break;
				
			}
			
			// Returns null when there is no region object, no asset for the current level, or no
			// default NPC mesh in that asset.
			if( MDRegionObject != null ) {
				MDAssetReference assetReference = MDRegionObject.GetAssetForLevel( Level );
				MDMeshInfo mesh = null;
				if( assetReference != null )
				if( assetReference.TryGetMeshByAssetType( EAssetType.NPC, EMeshState.Default, out mesh ) )
				{
					return mesh;
				}
			}
			
			return null;
		}

		public void PlaySpawnEffect()
		{
			View.AddViewEffect( new SpawnEffect( View, this, GameStaticData.MDMain.Instance.Region.Effects.SpawnEffect ), 0 );
		}

		public void SetItemIconScaling( float _fZoomFactor )
		{
			// The size grows as the zoom factor falls below 0.4 and never drops under 14 points:
			// zoom 0 gives 26, zoom 0.4 gives 14, and zoom 1 would give -4 and is clamped to 14,
			// all multiplied by PointScaleFactor.
			float fSize = Math.Max( -30f * (_fZoomFactor - 0.4f) + 14f, 14f ) * Magma.NUI.NuiManager.Instance.PointScaleFactor;
			if( m_ItemIcon != null ) {
				m_ItemIcon.ImageSize = new Vector2( fSize, fSize );
			}
			if( m_ItemBackdrop1 != null ) {
				// Backdrops are drawn 20% larger than the icon so they frame it.
				m_ItemBackdrop1.ImageSize = new Vector2( fSize * 1.2f, fSize * 1.2f );
			}
			if( m_ItemBackdrop2 != null ) {
				m_ItemBackdrop2.ImageSize = new Vector2( fSize * 1.2f, fSize * 1.2f );
			}
		}

		/// <summary>
		/// Each node may be null when it was never created or was already disposed, so every call
		/// is guarded.
		/// </summary>
		protected override void RemoveUIAction( SkipAll action )
		{
			if( m_LevelLabel != null ) {
				m_LevelLabel.RemoveAction( action );
			}
			if( m_TimerLabel != null ) {
				m_TimerLabel.RemoveAction( action );
			}
			
			if( m_ItemIcon != null ) {
				m_ItemIcon.RemoveAction( action );
			}
			if( m_ItemBackdrop1 != null ) {
				m_ItemBackdrop1.RemoveAction( action );
			}
			if( m_ItemBackdrop2 != null ) {
				m_ItemBackdrop2.RemoveAction( action );
			}
		}

		protected override void AddUIAction( SkipAll action )
		{
			if( m_LevelLabel != null ) {
				m_LevelLabel.AddAction( action );
			}
			if( m_TimerLabel != null ) {
				m_TimerLabel.AddAction( action );
			}
			
			if( m_ItemIcon != null ) {
				m_ItemIcon.AddAction( action );
			}
			if( m_ItemBackdrop1 != null ) {
				m_ItemBackdrop1.AddAction( action );
			}
			if( m_ItemBackdrop2 != null ) {
				m_ItemBackdrop2.AddAction( action );
			}
		}
		
		/// <summary>
		/// Keeps the timer label in line with ShowDespawnTimer: it refreshes the text and plate
		/// while the timer should show, removes the label once it should not, and creates it when
		/// it becomes due.
		/// </summary>
		private void UpdateDespawnTimer()
		{
			if( m_TimerLabel != null )
			{
				if( ShowDespawnTimer )
				{
					string text = Time.FormatSeconds( DataManager.GetSecondsForSteps( DespawnStep - DataManager.GetCurrentServerStep() ), false, false );
					m_TimerLabel.Text = text;
					m_TimerLabel.BackplateSize = new Vector2( VisEntity.s_fFontSize * System.Math.Max( 2, text.Count() - 1 ), VisEntity.s_fFontSize * 1.2f );
				}
				else
				{
					m_TimerLabel.RemoveFromScene();
					m_TimerLabel = null;
				}
			}
			else
			{
				if( ShowDespawnTimer )
				{
					SetDespawnTimerLabel();
				}
			}
		}

		public long DespawnStep
		{
			get { return m_DespawnStep; }
		}
		
		public bool ShowDespawnTimer
		{
			get
			{
				// The timer shows only in the window that ends at DespawnStep and starts the
				// configured number of minutes earlier, both ends included; with DespawnStep 1000
				// and a window of 300 steps it shows from step 700 to 1000, and a DespawnStep of 0
				// never shows it.
				return m_DespawnStep > 0 && DataManager.GetCurrentServerStep() >= (m_DespawnStep - DataManager.GetStepsForMinutes( GameStaticData.MDMain.Instance.Region.ItemCampTimerMinutesBeforeDespawn )) && !(m_DespawnStep < DataManager.GetCurrentServerStep());
			}
		}
		
		public override string DisplayName
		{
			get
			{
				string s = "";
				switch( CampType )
				{
					case ENPCCampType.GrindCamp:
						s = Localization.Translate ("GrindNPCCamp");								break;
					case ENPCCampType.ProgressCamp:
						s = Localization.Translate ("ProgressNPCCamp");								break;
					case ENPCCampType.SpeedupCamp:
						s = Localization.Translate ("SpeedupNPCCamp");								break;
					case ENPCCampType.CounterAttackCamp:
						s = Localization.Translate ("CounterAttackCamp");						break;
					case ENPCCampType.BossCamp:
						s = Localization.Translate ("BossCamp");						break;
					case ENPCCampType.ItemCamp:
						s = Localization.Translate ("ItemCamp");						break;
					default:
						// Camp types without their own key use the generic name, formatted with
						// the translated faction name.
						s = Localization.TranslateFormat ("NPCCamp", Localization.Translate ("npcFaction"));
						break;
				}
				return s;
			}
		}
		
		/// <summary>
		/// Yields null when the base region object is not an MDRegionObjectBase, which GetMesh
		/// checks before use.
		/// </summary>
		public MDRegionObjectBase MDRegionObject									{ get { return base.MDRegionObject as MDRegionObjectBase; } }
		
		private int UISubSortOrderOffset
		{
			get
			{
				if( m_iUISubSortOrderOffset < 0 ) 
				{
					// need to make sure that they sort from top to bottom also so each cell is covered by the one below but not the one above
					m_iUISubSortOrderOffset = ( ( DataManager.StaticWorldMap.Height - PositionGrid.Y ) * 6 ) + ( PositionGrid.X % 2 == 0 ? 3 : 0 );
				}
				return m_iUISubSortOrderOffset;
			}
		}
		
	}
	
	[Internalize]
	public partial class VisNPCCamp : VisEntity
	{
		[SmartInline]
		public virtual void InitVisuals()
		{
			SetMesh( GetMesh() );
			
			// The level label relies on MDRegionObject being set by GetMesh above, since its
			// backplate comes from BackdropTexture.
			m_LevelLabel = new TextNode( View.Scene, View.UISystemLevels, new PositionOnlyNodeLink( GridNode ), true )
			{
				Font				= View.LabelFont,
				MaxTextHeight		= VisEntity.s_fFontSize,
				MinTextHeight		= VisEntity.s_fFontSize,
				OutlineWidth		= View.LabelFontOutLine,
				Text				= Level.ToString(),
				TextColor			= 0xffffffff,
				OutlineColor		= 0xff000000,
				SubSortOrder		= 0,
				Backplate			= "DATA:" + MDRegionObject.BackdropTexture,
				BackplateSize		= new Vector2( VisEntity.s_fFontSize * 2.0f, VisEntity.s_fFontSize * 1.2f )
			};
			m_LevelLabel.SetLocalCoordinates(
				new CoordinateSystem(
					Matrix.FromTranslation(1, 0, -1)
			) );
			
			// Item icons are built only for a positive ItemID whose item has a texture; boss camps
			// place icon and unlock plate at positionOne, item camps at positionZero with a
			// backplate chosen by rarity.
			if( ItemID > 0 ) {
				float fSize = 14f * Magma.NUI.NuiManager.Instance.PointScaleFactor;
				CoordinateSystem positionZero = new CoordinateSystem(
					Matrix.FromTranslation(1.5f, 0, 2.2f)
				);
				CoordinateSystem positionOne = new CoordinateSystem(
					Matrix.FromTranslation(2.1f, 0, 2.0f)
				);
				
				MDItem item = MDMain.Instance.Items.GetById(ItemID);
				if( item != null && !string.IsNullOrEmpty( item.Texture ) )
				{
					// SubSortOrder layers the parts: backdrop at 1, star overlay at 2 and icon at
					// 3 on top.
					m_ItemIcon = new ImageNode( View.UISystemNames, new PositionOnlyNodeLink( GridNode ), true )
					{
						Image = "DATA:" + item.Texture,
						ImageSize = new Vector2( fSize, fSize ),
						SubSortOrder =	3
					};
					if( CampType == ENPCCampType.BossCamp ) {
						m_ItemIcon.SetLocalCoordinates( positionOne );
						
						m_ItemBackdrop1 = new ImageNode( View.UISystemNames, new PositionOnlyNodeLink( GridNode ), true );
						m_ItemBackdrop1.SetLocalCoordinates( positionOne );
						m_ItemBackdrop1.ImageSize = new Vector2( fSize * 1.2f, fSize * 1.2f );
						m_ItemBackdrop1.SubSortOrder = 1;
						m_ItemBackdrop1.Image = "DATA:UI/frames/bgr_unlock_plate";
					} else if( CampType == ENPCCampType.ItemCamp ) {
						m_ItemIcon.SetLocalCoordinates( positionZero );
						
						m_ItemBackdrop1 = new ImageNode( View.UISystemNames, new PositionOnlyNodeLink( GridNode ), true );
						m_ItemBackdrop1.SetLocalCoordinates( positionZero );
						m_ItemBackdrop1.ImageSize = new Vector2( fSize * 1.2f, fSize * 1.2f );
						m_ItemBackdrop1.SubSortOrder = 1;
						// Uncommon and Epic reuse the Common and Rare plates and add a star
						// overlay as a second backdrop; other rarities leave the first backdrop
						// without an image.
						switch( item.Rarity )
						{
							case EItemRarity.Common:
								m_ItemBackdrop1.Image = "DATA:UI/buttons/btn_item_common_normal";
								break;
							
							case EItemRarity.Uncommon:
								m_ItemBackdrop1.Image = "DATA:UI/buttons/btn_item_common_normal";
								
								m_ItemBackdrop2 = new ImageNode( View.UISystemNames, new PositionOnlyNodeLink( GridNode ), true );
								m_ItemBackdrop2.SetLocalCoordinates( positionZero );
								m_ItemBackdrop2.ImageSize = new Vector2( fSize * 1.2f, fSize * 1.2f );
								m_ItemBackdrop2.SubSortOrder = 2;
								m_ItemBackdrop2.Image = "DATA:UI/buttons/btn_items_overlay_star";
								break;
							
							case EItemRarity.Rare:
								m_ItemBackdrop1.Image = "DATA:UI/buttons/btn_item_rare_normal";
								break;
							
							case EItemRarity.Epic:
								m_ItemBackdrop1.Image = "DATA:UI/buttons/btn_item_rare_normal";
								
								m_ItemBackdrop2 = new ImageNode( View.UISystemNames, new PositionOnlyNodeLink( GridNode ), true );
								m_ItemBackdrop2.SetLocalCoordinates( positionZero );
								m_ItemBackdrop2.ImageSize = new Vector2( fSize * 1.2f, fSize * 1.2f );
								m_ItemBackdrop2.SubSortOrder = 2;
								m_ItemBackdrop2.Image = "DATA:UI/buttons/btn_items_overlay_star";
								break;
						}
					}
				}
			}
			
			base.InitVisuals();
			// Applies the current zoom right away so the fixed 14-point sizes above are replaced
			// by the zoom-based size.
			SetItemIconScaling( View.Camera.ZoomFactor );
		}
		
		[Actualize("UpdateSpawnStep_long")]
		public virtual void UpdateSpawnStep( long _id )
		{
			UpdateSecondId( _id );
			
			m_SpawnStep = _id;
			// A spawn step of zero or below leaves m_DespawnStep as it was, so with the initial 0
			// the timer stays hidden; for every camp type the despawn duration comes from the
			// ItemCamp type data.
			if( m_SpawnStep > 0 ) {
				MDNPCBaseTypeData typeData = GameStaticData.MDMain.Instance.NPCBaseData.TypeData.GetByKey( GameStaticData.ENPCBaseType.ItemCamp );
				long despawnSteps = DataManager.GetStepsForSeconds( typeData.CampDespawnSeconds );
				m_DespawnStep = m_SpawnStep + despawnSteps;
			}
			if( ShowDespawnTimer )
			{
				string text = Time.FormatSeconds( DataManager.GetSecondsForSteps( DespawnStep - DataManager.GetCurrentServerStep() ), false, false );
				// The label is created on demand here so a camp already inside the timer window
				// shows its countdown without waiting for the next UI tick.
				if( m_TimerLabel == null ) {
					SetDespawnTimerLabel();
				}
				
				m_TimerLabel.Text = text;
			}
		}
		
		[Actualize("OnUIUpdateTick_void")]
		public virtual void OnUIUpdateTick()
		{
			base.OnUIUpdateTick();
			
			// Runs after the base tick so the timer label is created, refreshed or removed once
			// per UI tick.
			UpdateDespawnTimer();
		}
	}
}
