/*
 * Extension methods on INPCBase produce display and gameplay data for NPC bases: a repair-adjusted
 * unit health ratio, localized camp names, the defense research level and an asynchronous
 * support-info request. CanRepair and GetDefenseResearchLevel both scan the base's stationary
 * defense units against static data from MDMain. GetUnitHealthRatio calls CanRepair and uses
 * server step time from DataManager to raise health after combat. GetTranslatedDisplayName either
 * hands off to GetBaseDisplayName or builds the same name itself and may add a cheat-only
 * variation suffix.
 */
using System;
using System.Linq;
using Frontend.Data;
using GameState;
using GameStateServer;
using GameStaticData;
using SyraLin.Localization;
using SyraLin.Network;


namespace Frontend.DataExtensions
{
	public static class NpcBaseExtensions
	{
		/// <summary>
		/// The result never exceeds 1, so callers such as mesh-state selection see at most full
		/// health.
		/// </summary>
		public static double GetUnitHealthRatio( this INPCBase _base, INPCUnit _unit )
		{
			// if we cant repair, just return the unit health ratio
			if( !_base.CanRepair() )
				return Math.Min( _unit.HitpointRatio, 1 );

			// balancing: if unit is damaged and can be repaired, virtually return a higher health ratio
			long stepsSinceCombat = DataManager.GetCurrentServerStep() - _base.LastCombatStep;
			// Adds one MaxRepairTimeSeconds-th of full health per second since the last combat,
			// capped at 1. With a max repair time of 100, a unit at 0.4 that is 30 seconds past
			// combat reports 0.7.
			return Math.Min(1, _unit.HitpointRatio + (1.0/MDMain.Instance.Base.MaxRepairTimeSeconds) * DataManager.GetSecondsForSteps( stepsSinceCombat ) );
		}

		public static bool CanRepair( this INPCBase _npcBase )
		{
			// Returns true on the first unit whose static unit id is BLDDefResearch. Units with no
			// static data are skipped, and an empty unit list gives false.
			foreach( INPCUnit unit in _npcBase.AllStationaryDefenseUnits )
			{
				MDUnit mdUnit = unit.GetMDUnit();
				if( mdUnit != null && mdUnit.Id == EUnitType.BLDDefResearch )
					return true;
			}
			return false;
		}


		public static string GetTranslatedDisplayName( this INPCBase _npcBase )
		{
			// When Version.UseOldVersion is set, the name comes from GetBaseDisplayName and never
			// gets the variation suffix.
			if (Version.UseOldVersion)
			{
				return GetBaseDisplayName(_npcBase);
			}

			      // Camp types with no case below keep this empty string.
			      string name = "";
			switch( ( ENpcBaseCampType )_npcBase.Type )
			{
				case ENpcBaseCampType.GrindCamp:
					name = Localization.Translate( "GrindNPCCamp" );
					break;

				case ENpcBaseCampType.Outpost:
					name = Localization.Translate( "Outpost" );
					break;

				case ENpcBaseCampType.Fort:
					name = Localization.Translate( "Fort" );
					break;

				case ENpcBaseCampType.ProgressCamp:
					name = Localization.Translate( "ProgressNPCCamp" );
					break;

				case ENpcBaseCampType.SpeedupCamp:
					name = Localization.Translate( "SpeedupNPCCamp" );
					break;

				case ENpcBaseCampType.ItemCamp:
					name = Localization.Translate( "ItemCamp" );
					break;

				case ENpcBaseCampType.BossCamp:
					name = Localization.Translate( "BossCamp" );
					break;
			}

			// Show camp variation only if global cheats are enabled
			// and "ShowNPCCampVariants" is switched on.
			if( DataManager.GlobalCheatsEnabled
			&&  Application.Instance.ShowNPCCampVariants
			&&  _npcBase.NPCCampUnitVariation != 0 )
			{
				// A non-zero variation is written as its enum member name, or as its number if it
				// is not a defined member.
				name += "_" + ( ENPCCampUnitVariation )_npcBase.NPCCampUnitVariation;
			}

			return name;
		}

		public static short GetDefenseResearchLevel( this INPCBase _npcBase )
		{
			// A null base gives level 0 instead of throwing.
			if( _npcBase == null )
				return 0;

			foreach( INPCUnit unit in _npcBase.AllStationaryDefenseUnits )
			{
				MDBuilding mdBuilding = unit.GetAccordingMDBuilding();
				// The upgrade level of the first unit whose building counts as defense research is
				// returned. If there is none, the result is 0.
				if( mdBuilding != null && mdBuilding.IsDefenseResearch() )
					return unit.UpgradeLevel;
			}
				
			return 0;
		}

		public static ICancelableAssyncResult GetSupportInfo( this INPCBase _npcBase, long _receiverBaseId, int _targetType, Action<SupportInfoResult> _callback = null )
		{
			// This holds whatever handle the begin delegate stores. It stays null if
			// GameStateCommand has not run that delegate by the time it returns.
			ICancelableAssyncResult cancelOperation = null;
			DataManager.GameStateCommand(
				delegate(AsyncCallback beginCallback)
				{
					cancelOperation = DataManager.GameStateChannel.BeginSupportGetInfo( _receiverBaseId, _targetType, beginCallback, null );
				},
				delegate( IAsyncResult endCallback )
				{
					SupportInfoResult supportGetInfo = DataManager.GameStateChannel.EndSupportGetInfo( endCallback );
					// The callback is optional, and without it the fetched result is dropped.
					if( _callback != null )
						_callback.Invoke( supportGetInfo );
				} );
			return cancelOperation;
		}

		public static string GetBaseDisplayName(this INPCBase _npcBase )
		{
			string name = "";
			switch( ( ENpcBaseCampType )_npcBase.Type )
			{
				case ENpcBaseCampType.GrindCamp:
					name = Localization.Translate( "GrindNPCCamp" );
					break;

				case ENpcBaseCampType.Outpost:
					name = Localization.Translate( "Outpost" );
					break;

				case ENpcBaseCampType.Fort:
					name = Localization.Translate( "Fort" );
					break;

				case ENpcBaseCampType.ProgressCamp:
					name = Localization.Translate( "ProgressNPCCamp" );
					break;

				case ENpcBaseCampType.SpeedupCamp:
					name = Localization.Translate( "SpeedupNPCCamp" );
					break;

				case ENpcBaseCampType.ItemCamp:
					name = Localization.Translate( "ItemCamp" );
					break;

				case ENpcBaseCampType.BossCamp:
					name = Localization.Translate( "BossCamp" );
					break;
			}

			return name;
		}
	}
}
