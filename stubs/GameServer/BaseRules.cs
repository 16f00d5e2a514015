// Stand-in for the game's servers: a player base's terrain, protection and move cooldown. Its terrain level is the
// BaseTerrainLevel aspect of its headquarters' level, its terrain (BaseTerrain: flat cells of zone 0 but a row of
// Progress resource field around the start Progress collector, then width
// and height) covers that level's area (MDBase.Areas: X1 + Width by BaseSizeY); a new player's base is protected
// for the master data's ProtectionDurationSeconds, and an attack on it is refused; a move past the world config's
// threshold distance, from the headquarters level it names on, starts the cooldown MoveBase.UpdateMoveCosts
// announces, and no such move is taken before it ends.
using System;
using GameStaticData;

namespace GameServer
{
	public partial class Game
	{
		const int c_NewbieProtection = 51, c_CantMoveBecauseOfCoolDown = 73;
		// The Progress resource field (BaseTerrain.ETerrainType.ResourceProgress, zone 0): the row of cells the start
		// base's Progress collector stands on (10, 16), where the client places Progress collectors only.
		const int c_ProgressFieldX = 8, c_ProgressFieldY = 16, c_ProgressFieldCells = 5;
		const byte c_TerrainResourceProgress = 1;

		int TerrainLevel(Base home)
		{
			MDAspect aspect = MD.Buildings.GetById(c_MDHeadquarters).LevelInformation.GetById(HqLevel(home))?.Aspects.GetByKey(EAspectType.BaseTerrainLevel);
			return aspect == null ? 1 : (int)aspect.Value;
		}

		/// <summary>The width of the base's terrain: its level's area reaches from the left edge to X1 + Width.</summary>
		int TerrainWidth(Base home)
		{
			MDBaseArea area = MD.Base.Areas.GetById(TerrainLevel(home));
			return area.X1 + area.Width;
		}

		/// <summary>The base record's terrain, protection and move cooldown.</summary>
		void BaseRuleFields(W w, Base home)
		{
			int width = TerrainWidth(home), height = MD.Base.BaseSizeY;
			byte[] terrain = new byte[width * height + 2];
			terrain[width * height] = (byte)width;
			terrain[width * height + 1] = (byte)height;
			for (int x = c_ProgressFieldX; x < c_ProgressFieldX + c_ProgressFieldCells; x++)
				terrain[c_ProgressFieldY * width + x] = c_TerrainResourceProgress;
			w.F("TerrainLevel", (byte)TerrainLevel(home));
			w.T("TerrainRawData"); w.Write(terrain.Length); w.Write(terrain);
			w.F("ProtectionEndStep", home.ProtectionEndStep);
			w.F("MoveCoolDownEndStep", home.MoveCoolDownEndStep);
		}

		/// <summary>After a headquarters' level: its base's terrain, which the level may expand.</summary>
		void PushTerrain(Player me, Building b)
		{
			Base home = m_Bases[me.MainBase];
			if (b.MDBuildingId == c_MDHeadquarters)
				Push(me, BaseRecord(home, w => BaseRuleFields(w, home)));
		}

		void Protect(Base home)
		{
			home.ProtectionEndStep = Step + MD.Base.ProtectionDurationSeconds * 1000L / c_StepMs;
		}

		bool IsProtected(long baseId)
		{
			return m_Bases.TryGetValue(baseId, out Base home) && home.ProtectionEndStep > Step;
		}

		/// <summary>Once a protection has ended, the region maps show the base unprotected.</summary>
		void ProtectionTick()
		{
			long step = Step;
			bool ended = false;
			foreach (Base home in m_Bases.Values)
				if (home.ProtectionEndStep > 0 && home.ProtectionEndStep <= step)
				{
					home.ProtectionEndStep = -1;
					ended = true;
				}
			if (ended)
				PushMaps();
		}

		/// <summary>
		/// Starts the cooldown of a move to a cell (MoveBase.UpdateMoveCosts: past the threshold distance and from the
		/// headquarters level on, 600 s a cell within the world config's bounds); false while a cooldown runs and the
		/// move would start one.
		/// </summary>
		bool StartMoveCoolDown(Base home, int x, int y)
		{
			double distance = Distance(home.Position, (uint)x << 16 | (uint)y);
			if (distance <= MD.Base.MoveCoolDownThresholdDistance || HqLevel(home) < MD.Base.MoveCoolDownMinLevel)
				return true;
			if (home.MoveCoolDownEndStep > Step)
				return false;
			long seconds = (long)Math.Max(MD.Base.MoveCoolDownSecondsMin, Math.Min(distance * 600, MD.Base.MoveCoolDownSecondsMax));
			home.MoveCoolDownEndStep = Step + seconds * 1000 / c_StepMs;
			return true;
		}
	}
}
