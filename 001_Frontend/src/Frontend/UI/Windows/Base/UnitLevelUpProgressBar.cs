/*
 * Shows an overlay above a building while the own player's research of one level-up type is
 * running, with the research icon, remaining time, progress slider, building health bar and a
 * free-speedup switch. Open binds the overlay to a VisBuilding, hides that building's own health
 * bar and information HUD, and sends a first full update. Close reverses those steps and releases
 * the countdown sound. Each UI tick refreshes the icon, time and health, while camera moves and
 * building position changes only move the window. All visual changes go through
 * NuiManager.SendUpdate, using proxies addressed by the window Name plus fixed element paths.
 */
using System;
using Frontend.Data;
using Frontend.View.Base.VisEntities;
using Frontend.DataExtensions;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Sound;
using SyraLin.Math;
using SyraLin.UI;
using GameState;
using Frontend.Sound;
using Node = SyraLin.Sound.Node;

namespace Frontend.UI.Windows.Base
{
	public class UnitLevelUpProgressBar : Window<BaseUI>
	{
		private VisBuilding m_VisBuilding = null;
		/// <summary>
		/// Chooses which of the own player's research slots is read for the icon, remaining time
		/// and speedup cost; the constructor sets it and it does not change afterwards.
		/// </summary>
		private ELevelUpResearchType m_eResearchType;
		/// <summary>
		/// Countdown sound node, created on the first Open and disposed in Close, so each Open
		/// after a Close builds a new one.
		/// </summary>
		private Node m_SoundNode = null;

		public UnitLevelUpProgressBar(BaseUI _baseUI, ELevelUpResearchType _eResearchType, string _sPostfix) 
			: base(_baseUI, "GUI/Base/UnitLevelUpProgressBar.raw.nui", EWindowLayer.GameOverlay, _sPostfix, true)
		{
			m_eResearchType = _eResearchType;
		}

		public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Base/UnitLevelUpProgressBar.raw.nui", false);
		}

		public void Open( VisBuilding _building )
		{
			if( m_SoundNode == null )
			{
				m_SoundNode = new Node( UI.View.SoundScene, null, Node.EStopMode.KeyOff, Node.EStoppedBehavior.DoNothing );
				m_SoundNode.Load( AudioEvents.ui_counter, null, Node.ELoadBehavior.Replace );
			}

			m_VisBuilding = _building;
			// This handler is removed again in Close, so each Open has to be paired with a Close,
			// because every call adds another subscription.
			m_VisBuilding.PositionWorldChanged += OnPositionWorldChanged;
			m_VisBuilding.SetHealthbarVisibility( false );

			UI.HideBuildingInformationHUD( m_VisBuilding );

			SetIcon();
			// The window must be open before the updates below, because UpdatePosition returns
			// early while IsOpen is false.
			Open( false );
			UpdateHealthbar();
			UpdateTimeLeft();
			UpdatePosition();
		}

		public void Close()
		{
			UI.ShowBuildingInformationHUD( m_VisBuilding );
			if( m_VisBuilding != null )
			{
				m_VisBuilding.PositionWorldChanged -= OnPositionWorldChanged;
				m_VisBuilding.SetHealthbarVisibility( true );
			}
			Close( false );

			if( m_SoundNode != null )
			{
				m_SoundNode.Dispose( false );
				m_SoundNode = null;
			}
		}

		public override void OnNextFrame(float _deltaTime) 
		{
		}

		public override void OnUIUpdateTick() 
		{
			SetIcon();
			UpdateTimeLeft();
			UpdateHealthbar();
		}

		public override void OnCameraZoomFactorChanged() 
		{
			base.OnCameraZoomFactorChanged();
			UpdatePosition();
		}

		public override void OnCameraPositionChanged() 
		{
			base.OnCameraPositionChanged();
			UpdatePosition();
		}

		private void OnPositionWorldChanged()
		{
			UpdatePosition();
		}

		public void UpdatePosition()
		{
			// Camera and building-position events can arrive while the window is closed; they are
			// ignored until Open.
			if( IsOpen == false )
				return;
			
			// Anchors the window at the building position raised by one grid cell
			// (UI.View.GridResolution.Y) on the world Y axis, converted to screen pixels.
			Vector2 vPositionScreen = UI.View.ConvertWorldToScreen( m_VisBuilding.PositionWorld + new Vector3( 0, UI.View.GridResolution.Y, 0 ), false );
			NuiManager.Instance.SendUpdate( factory => 
			{			
				GroupProxy grpProgressBar = factory.Create<GroupProxy>( Name + ".grpUnitLevelUpWindow@" );
				grpProgressBar.TranslationX = new Magma.NUI.Measure() { Count = vPositionScreen.X, Unit = Magma.NUI.Unit.Pixel };
				grpProgressBar.TranslationY = new Magma.NUI.Measure() { Count = vPositionScreen.Y, Unit = Magma.NUI.Unit.Pixel };
			} );
		}	

		private void UpdateHealthbar()
		{
			double fHitPointRatio = m_VisBuilding.BuildingObject.GetCurrentHealthRatio( UI.View.GameBase.LastCombatStep );

			NuiManager.Instance.SendUpdate( factory =>
			{
				SwitchProxy swtShowHealthbar = factory.Create<SwitchProxy>( Name + "@swtShowHealthbar" );
				swtShowHealthbar.CurrentIndex = 0;
				// At full health (ratio 1.0 or more) the switch stays on index 0 and no slider
				// value is sent; below that, index 1 shows the bar with the ratio truncated to a
				// percent, so 0.456 becomes 45.
				if( fHitPointRatio < 1.0 )
				{
					swtShowHealthbar.CurrentIndex = 1;
					SliderProxy sliderHealthBar = factory.Create<SliderProxy>( Name + "@swtShowHealthbar.sliderHealthBar.sliderConstructionProgress" );
					sliderHealthBar.Value = (int)( fHitPointRatio * 100 );
				}

				BevelProxy bvlBackGround = factory.Create<BevelProxy>( Name + "@swtShowHealthbar.sliderHealthBar.bvlBackGround" );
				BevelProxy bvlFront = factory.Create<BevelProxy>( Name + "@swtShowHealthbar.sliderHealthBar.sliderConstructionProgress.bvlFront" );
				// Frame and fill colour: blue when the viewed base belongs to the own player, red
				// when there is no GameBase, and yellow otherwise.
				if( UI.View.IsOwnPlayerBase )
				{
					bvlBackGround.Texture = "HealthbarBlueFrame";
					bvlFront.Texture = "HealthbarBlue";
				}
				else if( UI.View.GameBase == null )
				{
					bvlBackGround.Texture = "HealthbarRedFrame";
					bvlFront.Texture = "HealthbarRed";
				}
				else
				{
					bvlBackGround.Texture = "HealthbarYellowFrame";
					bvlFront.Texture = "HealthbarYellow";
				}
			} );
		}

		private void SetIcon()
		{
			// When this is null no research of this type is running, nothing is sent, and the icon
			// already shown stays as it was.
			GameState.ILevelUpgrade ulevelInProgress = Data.DataManager.OwnPlayer.GetCurrentResearchInProgress( m_eResearchType );

			
			if( ulevelInProgress != null )
			{
				string sIcon = null;
				// LevelUpgradeId splits the packed UpgradeIdAndType to tell a unit level from a
				// tactical weapon; unit levels show the combat icon and weapons the research icon,
				// and any other type sends nothing.
				SimulationShared.LevelUpgradeId upgradeId = new SimulationShared.LevelUpgradeId( ulevelInProgress.UpgradeIdAndType );
				GameStaticData.MDUnit mdUnit;
				GameStaticData.MDTacticalWeapon mdTacticalWeapon;
				switch( upgradeId.UpgradeType )
				{					
				case GameStaticData.EUpgradeType.UnitLevel:
					mdUnit = GameStaticData.MDMain.Instance.Units.GetByKey( (GameStaticData.EUnitType)( (short) ulevelInProgress.GetMDUnitId() ) );
					if ( mdUnit != null )
					{
						sIcon = mdUnit.Visuals.IconCombat;
					}
					break;
				case GameStaticData.EUpgradeType.TacticalWeapon:
					mdTacticalWeapon = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey( (GameStaticData.ETacticalWeapon) ( ulevelInProgress.GetMDTacticlaWeaponId() ) );
					if( mdTacticalWeapon != null )
					{
						sIcon = mdTacticalWeapon.Visuals.IconResearch;
					}
					break;
				}

				if( sIcon != null )
				{
					NuiManager.Instance.SendUpdate( factory => 
					{	
						BitmapProxy image = factory.Create<BitmapProxy>( Name + "@bmpIcon" );
						image.Texture = sIcon;
					} );
				}
			}
		}

		private void UpdateTimeLeft()
		{
			if( Data.DataManager.OwnPlayer != null )
			{
				GameState.IPlayer player = Data.DataManager.OwnPlayer;
				GameState.IBase currentBase = player.GetBase( UI.View.CurrentBaseId );

				int iRemainingTime = (int) player.GetCurrentResearchRemainingTimeSeconds( m_eResearchType );
				// Stays 1 if the upgrade type matches neither case below, so the division keeps a
				// nonzero divisor and the ratio equals the remaining seconds.
				int iTotalTime = 1;
				GameState.ILevelUpgrade ulevelInProgress = player.GetCurrentResearchInProgress( m_eResearchType );
				SimulationShared.LevelUpgradeId? upgradeId = null;
				if( ulevelInProgress != null )
				{
					upgradeId = new SimulationShared.LevelUpgradeId( ulevelInProgress.UpgradeIdAndType );

					switch( upgradeId.Value.UpgradeType )
					{					
					case GameStaticData.EUpgradeType.UnitLevel:
						// Total time is read for the level being researched, which is UpgradeLevel
						// + 1.
						iTotalTime = currentBase.GetUnitResearchTimeSeconds( upgradeId.Value.MDBId, ulevelInProgress.UpgradeLevel + 1 );
						break;
					case GameStaticData.EUpgradeType.TacticalWeapon:
						iTotalTime = currentBase.GetTacticalWeaponResearchTimeSeconds( upgradeId.Value.MDBId, ulevelInProgress.UpgradeLevel + 1 );
						break;
					}

					// fProgress is the fraction still remaining: with 30 of 120 seconds left it is
					// 0.25, iProgressPercentage is 25, and the slider below shows 100 - 25 = 75.
					double fProgress = (double) iRemainingTime / (double) iTotalTime;
					int iProgressPercentage = System.Convert.ToInt32( fProgress * 100 );
					long iCostToSpeedUp = 0; 


					// Tactical weapon research is priced from its total time; every other research
					// is priced from the remaining seconds.
					if( upgradeId != null && upgradeId.Value.UpgradeType == GameStaticData.EUpgradeType.TacticalWeapon )
					{
						iCostToSpeedUp = GameStaticData.MDTimeExchange.GetResearchPremiumExchange( iTotalTime );
					} 
					else if( m_eResearchType == ELevelUpResearchType.Offense )
					{
						iCostToSpeedUp = GameStaticData.MDTimeExchange.GetResearchPremiumExchange( iRemainingTime );
					} 
					else
					{
						iCostToSpeedUp = GameStaticData.MDTimeExchange.GetResearchPremiumExchange( iRemainingTime );
					}

					NuiManager.Instance.SendUpdate( factory => 
					{
						LabelProxy lblTimeLeft = factory.Create<LabelProxy>( Name + ".grpProgressBar@lblTimeLeft" );
						lblTimeLeft.Text = Util.Time.FormatSeconds( iRemainingTime, false, true );

						SliderProxy sliderConstructionProgress = factory.Create<SliderProxy>( Name + ".grpProgressBar@sliderConstructionProgress" );
						sliderConstructionProgress.Value = 100 - iProgressPercentage;
						
						SwitchProxy swtFreeSpeedup = factory.Create<SwitchProxy>( Name + "@swtFreeSpeedup" );
						// Index 0 is chosen when the speedup costs something, and index 1 when the
						// exchange gives zero or less.
						swtFreeSpeedup.CurrentIndex = iCostToSpeedUp > 0 ? 0 : 1;
					} );

					// Low Time sound
					if( iRemainingTime <= 3 && iRemainingTime > 0 )
					{
						// Runs on each tick that has 1 to 3 seconds left and restarts the counter
						// sound each time instead of layering it; m_SoundNode exists only between
						// Open and Close.
						m_SoundNode.Start( Node.EStartMode.RestartIfStarted );
					}
				}
			}
		}
	}
}
