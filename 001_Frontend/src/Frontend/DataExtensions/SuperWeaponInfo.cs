/*
 * Plain data holder for a super weapon's level, ready flag and production end step.
 */
using Frontend.Data;
using GameState;
using GameStateServer;
using GameStaticData;
using SyraLin.Math;
using SyraLin.Network;


namespace Frontend.DataExtensions
{
	public class SuperWeaponInfo
	{
		public int Level;

		public bool IsReady;

		public long ProductionEndStep;
	}
}
