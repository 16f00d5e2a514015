/*
 * Helpers for level upgrades, which decode UpgradeIdAndType into an upgrade type and a static-data
 * ID and then look up unit or tactical weapon data. The remaining research time is computed in
 * server steps: the next level's research seconds are converted to steps, the steps elapsed since
 * the research started are subtracted, and the rest is converted back to seconds.
 * RemoveSparklingNew clears the flag locally and sends the matching server command, deferring the
 * work to the app thread while a transaction is active.
 */
using System;
using Frontend.Data;
using GameState;
using GameStaticData;
using SyraLin.Math;
using SyraLin.Network;
using SimulationShared;
using SimulationShared.Support;

namespace Frontend.DataExtensions
{
	public static class UnitLevelExtensions
	{
		public static int GetRemainingResearchTimeForNextLevelSeconds( this GameState.ILevelUpgrade _unitLevel )
		{
			int result = 0;

			LevelUpgradeId upgradeId = new LevelUpgradeId( _unitLevel.UpgradeIdAndType );
			int iResearchTimeForNextLevel = 0;
			// The next level is UpgradeLevel + 1; other upgrade types, missing data or a zero
			// research time all lead to a result of 0.
			switch ( upgradeId.UpgradeType )
			{
				case EUpgradeType.UnitLevel:
				{
					MDUnit mdUnit = MDMain.Instance.Units.GetByKey( ( EUnitType ) ( short ) upgradeId.MDBId );
					if ( mdUnit != null )
					{
						MDUnitLevelData mdUnitLevelData = mdUnit.LevelInformation.GetById( _unitLevel.UpgradeLevel + 1 );
						if ( mdUnitLevelData != null )
						{
							iResearchTimeForNextLevel = mdUnitLevelData.ResearchTimeSeconds;
						}
					}
					break;
				}

				case EUpgradeType.TacticalWeapon:
				{
					MDTacticalWeapon mdTacticalWeapon = MDMain.Instance.TacticalWeapons.GetByKey( ( ETacticalWeapon ) upgradeId.MDBId );
					if ( mdTacticalWeapon != null )
					{
						MDTacticalWeaponLevelData mdUnitLevelData = mdTacticalWeapon.LevelInformation.GetById( _unitLevel.UpgradeLevel + 1 );
						if ( mdUnitLevelData != null )
						{
							iResearchTimeForNextLevel = mdUnitLevelData.ResearchTimeSeconds;
						}
					}
					break;
				}
			}

			if ( iResearchTimeForNextLevel > 0 )
			{
				long serverStep = DataManager.GetCurrentServerStep();
				long researchStartServerStep = _unitLevel.ResearchStartStep;

				long iRequiredBuildSteps = DataManager.GetStepsForSeconds( iResearchTimeForNextLevel );
				// Both differences are clamped at 0. If GetStepsForSeconds returns 600 and 250
				// steps have passed, 350 steps remain and are converted back to seconds; past the
				// end, the result is 0.
				long progressedSteps = Math.Max( 0, ( serverStep - researchStartServerStep ) );

				result = (int)DataManager.GetSecondsForSteps( Math.Max( 0, iRequiredBuildSteps - progressedSteps ) );
			}

			return result;
		}

		/// <summary>
		/// Units return DisplayName, while tactical weapons return their DisplayNameLocaTag; other
		/// types give an empty string.
		/// </summary>
		public static string GetDisplayName( this ILevelUpgrade _unitLevel )
		{
			LevelUpgradeId upgradeId = new LevelUpgradeId( _unitLevel.UpgradeIdAndType );
			if ( upgradeId.UpgradeType == EUpgradeType.UnitLevel )
			{
				MDUnit mdUnit = MDMain.Instance.Units.GetByKey ( ( EUnitType ) ( short ) upgradeId.MDBId );
				if ( mdUnit != null )
				{
					return mdUnit.Visuals.DisplayName;
				}
			}
			else if ( upgradeId.UpgradeType == EUpgradeType.TacticalWeapon )
			{
				MDTacticalWeapon mdTacticalWeapon = MDMain.Instance.TacticalWeapons.GetByKey( ( ETacticalWeapon ) upgradeId.MDBId );
				if ( mdTacticalWeapon != null )
				{
					return mdTacticalWeapon.Visuals.DisplayNameLocaTag;
				}
			}

			return string.Empty;
		}

		public static void RemoveSparklingNew( this ILevelUpgrade _unitLevel, Action<ESimulationErrorCode> _callback = null )
		{
			// Nothing is sent when the flag is already cleared.
			if ( _unitLevel == null
				|| !_unitLevel.SparklingNew )
			{
				return;
			}

			var upgradeId = new LevelUpgradeId( _unitLevel.UpgradeIdAndType );

			var action = new System.Action( delegate ()
			{
				DataManager.GameStateCommand( new DataManager.BeginCommand( ( asynCallback ) =>
				{
					// The local flag is cleared inside the begin delegate, just before the request
					// is sent. The optional callback later receives the error code from the
					// matching End call.
					GameState.ILevelUpgradeChangeable _unitLevelChangeAbles = _unitLevel.Changeable;
					_unitLevelChangeAbles.SparklingNew = false;

					DataManager.GameStateChannel.BeginUpgradeLevelRemoveSparklingNew( ( byte ) upgradeId.UpgradeType, upgradeId.MDBId, asynCallback, null );
				} ),
				( asynResult ) =>
				{
					var result = ( ESimulationErrorCode ) DataManager.GameStateChannel.EndUpgradeLevelRemoveSparklingNew( asynResult );

					if ( _callback != null )
					{
						_callback( result );
					}
				}
				);
			} );

			// While Transaction.Current is set, the command is handed to
			// DeferredExecuteOnAppThread instead of running immediately.
			if ( Transaction.Current != null )
			{
				Application.Instance.DeferredExecuteOnAppThread( action, false );
			}
			else
			{
				action();
			}
		}

		/// <summary>
		/// Returns the ID only for unit-level upgrades; tactical weapons and other types give 0.
		/// </summary>
		public static int GetMDUnitId( this ILevelUpgrade _unitLevel )
		{
			LevelUpgradeId upgradeId = new LevelUpgradeId( _unitLevel.UpgradeIdAndType );
			if ( upgradeId.UpgradeType == EUpgradeType.UnitLevel )
			{
				return upgradeId.MDBId;
			}

			return 0;
		}

		/// <summary>
		/// The mirror of GetMDUnitId: non-zero only for tactical weapon upgrades.
		/// </summary>
		public static int GetMDTacticlaWeaponId( this ILevelUpgrade _unitLevel )
		{
			LevelUpgradeId upgradeId = new LevelUpgradeId( _unitLevel.UpgradeIdAndType );
			if ( upgradeId.UpgradeType == EUpgradeType.TacticalWeapon )
			{
				return upgradeId.MDBId;
			}

			return 0;
		}
	}
}
