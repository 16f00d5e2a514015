/*
 * Tracks, for each placement layer and each lane, the vertical ranges in which an attacker unit
 * may not be played out, and finds a free playout position in a lane. UpdateLaneBlockers rebuilds
 * these ranges from the base area, active defender placement blockers, moving attackers and due
 * unit playouts. It caches the result per combat step, unless SetDirtyState forces a rebuild.
 * GetBlockedAreasInLane and GetNextFreePlayoutPosition only read that cache, so UpdateLaneBlockers
 * should run first in the current step. Lanes are columns of width GridResolution counted from x =
 * 0.
 */
namespace SimulationShared.Combat {
    using GameStaticData;
    using System.Collections.Generic;
    using SimulationShared.Combat.Math;
    using System;

    /// <summary>
    /// A blocked vertical range in one lane, from Top to Bottom. Sorting, merging and the
    /// free-position search all treat Top as the smaller value.
    /// </summary>
    public class BlockedArea {
        public int Top;
        public int Bottom;

        public BlockedArea() { }

        /// <summary>
        /// GetNextFreePlayoutPosition uses this copy so it can widen Bottom without changing the
        /// cached areas.
        /// </summary>
        public BlockedArea(BlockedArea _other) {
            Top = _other.Top;
            Bottom = _other.Bottom;
        }
    }

    public class CombatUtil {
        private CombatSimulation Simulation { get; set; }
        /// <summary>
        /// Starts at -1, so the first UpdateLaneBlockers call rebuilds unless CombatStep is itself
        /// -1.
        /// </summary>
        private long LastCanPlaceCheckStep { get; set; }
        private int NumLanes { get; set; }
        public SimulationShared.Combat.Math.Rectangle BaseArea { get; private set; }
        /// <summary>
        /// For each layer, an array indexed by lane that holds that lane's blocked areas.
        /// </summary>
        private Dictionary<EPlacementLayer, List<BlockedArea>[]> BlockedLaneAreasByLayer { get; set; }
        private bool IsRecalcNeeded { get; set; }

        /// <summary>
        /// Called by Frontend.VersionManager on a build switch. CombatUtil keeps no static fields,
        /// so there is nothing to reset.
        /// </summary>
        public static void VersionChangeReset() {
        }

        public CombatUtil(CombatSimulation _simulation) {
            Simulation = _simulation;
            BaseArea = Simulation.Setup.GetBaseArea();
            // The lane count comes from BaseArea.Right alone. With Right 2048 and GridResolution
            // 64 there are 32 lanes, numbered 0 to 31.
            NumLanes = BaseArea.Right / MDMain.Instance.Combat.GridResolution;
            LastCanPlaceCheckStep = -1;
            BlockedLaneAreasByLayer = new Dictionary<EPlacementLayer, List<BlockedArea>[]>();
            BlockedLaneAreasByLayer.Add(EPlacementLayer.Ground, new List<BlockedArea>[NumLanes]);
            BlockedLaneAreasByLayer.Add(EPlacementLayer.LowAir, new List<BlockedArea>[NumLanes]);
            BlockedLaneAreasByLayer.Add(EPlacementLayer.HighAir, new List<BlockedArea>[NumLanes]);
            for (int i = 0; i < NumLanes; i++) {
                BlockedLaneAreasByLayer[EPlacementLayer.Ground][i] = new List<BlockedArea>();
                BlockedLaneAreasByLayer[EPlacementLayer.LowAir][i] = new List<BlockedArea>();
                BlockedLaneAreasByLayer[EPlacementLayer.HighAir][i] = new List<BlockedArea>();
            }
        }

        public void SetDirtyState() {
            IsRecalcNeeded = true;
        }

        public BlockedArea[] GetBlockedAreasInLane(EPlacementLayer _eLayer, int _iLane) {
            // ToArray gives a new array, but the BlockedArea objects inside it are the cached
            // ones. A caller that changes them changes the cache.
            return BlockedLaneAreasByLayer[_eLayer][_iLane].ToArray();
        }

        public void UpdateLaneBlockers() {
            // Rebuilds at most once per combat step, unless SetDirtyState has been called since
            // the last rebuild.
            if (Simulation.CombatStep != LastCanPlaceCheckStep || IsRecalcNeeded) {
                // Reset obstacles.
                for (int i = 0; i < NumLanes; i++) {
                    BlockedLaneAreasByLayer[EPlacementLayer.Ground][i].Clear();
                    BlockedLaneAreasByLayer[EPlacementLayer.LowAir][i].Clear();
                    BlockedLaneAreasByLayer[EPlacementLayer.HighAir][i].Clear();
                    // Each lane starts with one area from BaseArea.Top to BaseArea.Top + 1024.
                    // Defender blockers below only ever push its Bottom further.
                    BlockedLaneAreasByLayer[EPlacementLayer.Ground][i].Add(new BlockedArea { Top = BaseArea.Top, Bottom = BaseArea.Top + 1024 });
                    BlockedLaneAreasByLayer[EPlacementLayer.LowAir][i].Add(new BlockedArea { Top = BaseArea.Top, Bottom = BaseArea.Top + 1024 });
                    BlockedLaneAreasByLayer[EPlacementLayer.HighAir][i].Add(new BlockedArea { Top = BaseArea.Top, Bottom = BaseArea.Top + 1024 });
                }
                // Find heights of placement/blocking defender units per lane.
                foreach (var entity in Simulation.SceneManager.AllEntities.Values) {
                    // Only active entities that are not on the offense side and have a placement
                    // blocker reference block placement.
                    if (entity.MDUnit.Side == ECombatSide.Offense || entity.State != CombatEntity.EUnitState.Active ||
                        entity.MDUnit.PlacementBlocker == null || entity.MDUnit.PlacementBlocker.Reference == null) {
                        continue;
                    }
                    // First, calc the lane(s) that are blocked by this placement circle.
                    int intRadius = (int)entity.MDUnit.PlacementBlocker.Reference.IntBlockRadius;
                    long squaredRadius = (long)intRadius * (long)intRadius;
                    FixedPointVector2 center = new FixedPointVector2(entity.Center);
                    // Shifts the circle so that its lowest point, center.Y + intRadius, equals
                    // entity.Center.Y + IntBlockHeight.
                    center.Y -= (int)(intRadius - entity.MDUnit.PlacementBlocker.Reference.IntBlockHeight);
                    int minLane = (int)(entity.Center.X - entity.MDUnit.PlacementBlocker.Reference.IntBlockWidth) / MDMain.Instance.Combat.GridResolution;
                    // maxLane is exclusive. After clamping, lanes beyond the map edges are simply
                    // cut off: minLane goes up to 0 and maxLane down to NumLanes.
                    int maxLane = minLane + (int)(entity.MDUnit.PlacementBlocker.Reference.BlockWidth * 2);
                    minLane = System.Math.Max(0, minLane);
                    maxLane = System.Math.Min(maxLane, NumLanes);
                    for (int i = minLane; i < maxLane; i++) {
                        long lanePos = i * MDMain.Instance.Combat.GridResolution;
                        var diff = center.X - lanePos;
                        // When the circle's center lies strictly inside this lane, the lane is
                        // blocked down to the circle's lowest point.
                        if (diff > 0 && diff < MDMain.Instance.Combat.GridResolution) {
                            // Just project down.
                            int height = System.Math.Max(BlockedLaneAreasByLayer[EPlacementLayer.Ground][i][0].Bottom, center.Y + intRadius);
                            BlockedLaneAreasByLayer[EPlacementLayer.Ground][i][0].Bottom = height;
                            BlockedLaneAreasByLayer[EPlacementLayer.LowAir][i][0].Bottom = height;
                            BlockedLaneAreasByLayer[EPlacementLayer.HighAir][i][0].Bottom = height;
                        }
                        else {
                            // Otherwise the lane edge nearest the center is used. That is the
                            // right edge when the center is at or past it, and the left edge when
                            // the center is left of the lane or exactly on its left edge.
                            if (diff >= MDMain.Instance.Combat.GridResolution) {
                                lanePos += MDMain.Instance.Combat.GridResolution;
                            }
                            // This is the circle's depth at that edge. With r = 100 and an edge 60
                            // away, IntSqrt(10000 - 3600) = 80, so the lane is blocked to center.Y
                            // + 80; at distance 0 the depth is the full radius. Index 0 is still
                            // the lane's single base area here, Max keeps the deepest blocker, and
                            // all three layers get the same Bottom.
                            int height = System.Math.Max(BlockedLaneAreasByLayer[EPlacementLayer.Ground][i][0].Bottom, center.Y + (int)FixedPointMath.IntSqrt(squaredRadius - (lanePos - center.X) * (lanePos - center.X)));
                            BlockedLaneAreasByLayer[EPlacementLayer.Ground][i][0].Bottom = height;
                            BlockedLaneAreasByLayer[EPlacementLayer.LowAir][i][0].Bottom = height;
                            BlockedLaneAreasByLayer[EPlacementLayer.HighAir][i][0].Bottom = height;
                        }
                    }
                }
                // Check moving attackers.
                foreach (var entity in Simulation.SceneManager.MovingAttacker) {
                    List<BlockedArea> areas = null;
                    // Ground and LowAir attackers block their own lane in their own layer, from
                    // Position.Y to Bottom. HighAir ones are skipped by continue, so HighAir lanes
                    // keep only their base area.
                    switch (entity.MDUnit.PlacementLayer) {
                        case EPlacementLayer.Ground:
                            areas = BlockedLaneAreasByLayer[EPlacementLayer.Ground][entity.Position.X / MDMain.Instance.Combat.GridResolution];
                            break;
                        case EPlacementLayer.LowAir:
                            areas = BlockedLaneAreasByLayer[EPlacementLayer.LowAir][entity.Position.X / MDMain.Instance.Combat.GridResolution];
                            break;
                        case EPlacementLayer.HighAir:
                            // Never block.
                            continue;
                    }

                    if (areas != null) {
                        areas.Add(new BlockedArea { Top = entity.Position.Y, Bottom = entity.Bottom });
                    }
                }
                // Check future playouts.
                foreach (var interaction in Simulation.FutureInteractions) {
                    // Unit playouts still listed in FutureInteractions whose Step is at or before
                    // the current CombatStep also block the range where they land.
                    if (interaction.Type == EUserInteractionType.UnitPlayout && interaction.Step <= Simulation.CombatStep) {
                        var unitPO = interaction as CombatUnitPlayout;
                        List<BlockedArea> areas = null;
                        var mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)Simulation.AttackerSlots[unitPO.SlotId].MDUnitId);
                        switch (mdUnit.PlacementLayer) {

                            case EPlacementLayer.Ground:
                                areas = BlockedLaneAreasByLayer[EPlacementLayer.Ground][interaction.PositionX / MDMain.Instance.Combat.GridResolution];
                                break;
                            case EPlacementLayer.LowAir:
                                areas = BlockedLaneAreasByLayer[EPlacementLayer.LowAir][interaction.PositionX / MDMain.Instance.Combat.GridResolution];
                                break;
                            case EPlacementLayer.HighAir:
                                // Never block.
                                continue;
                        }
                        int iHeight = MDMain.Instance.Units.GetByKey((EUnitType)Simulation.AttackerSlots[unitPO.SlotId].MDUnitId).IntShapeHeight;
                        // The area spans the unit's IntShapeHeight, starting at PositionY.
                        areas.Add(new BlockedArea { Top = interaction.PositionY, Bottom = interaction.PositionY + iHeight });
                    }
                }

                foreach (var areas in BlockedLaneAreasByLayer[EPlacementLayer.Ground]) {
                    // Areas are sorted by Top, then overlapping neighbours are merged in place. i
                    // advances only when no merge happened, so one widened area can absorb several
                    // followers: [0,100],[50,80],[90,150] become [0,150]. Areas that only touch,
                    // with Bottom equal to the next Top, stay separate.
                    areas.Sort((b1, b2) => { return b1.Top.CompareTo(b2.Top); });
                    for (int i = 0; i < areas.Count - 1; ) {
                        if (areas[i].Bottom > areas[i + 1].Top) {
                            areas[i].Bottom = System.Math.Max(areas[i + 1].Bottom, areas[i].Bottom);
                            areas.RemoveAt(i + 1);
                        } else {
                            ++i;
                        }
                    }
                }
                // HighAir is not merged, because it holds only one area per lane.
                foreach (var areas in BlockedLaneAreasByLayer[EPlacementLayer.LowAir]) {
                    areas.Sort((b1, b2) => { return b1.Top.CompareTo(b2.Top); });
                    for (int i = 0; i < areas.Count - 1; ) {
                        if (areas[i].Bottom > areas[i + 1].Top) {
                            areas[i].Bottom = System.Math.Max(areas[i + 1].Bottom, areas[i].Bottom);
                            areas.RemoveAt(i + 1);
                        } else {
                            ++i;
                        }
                    }
                }

                // Recording the step makes further calls in the same step reuse this result.
                LastCanPlaceCheckStep = Simulation.CombatStep;
                IsRecalcNeeded = false;
            }
        }

        /// <summary>
        /// Returns a y position in _iLane where a unit of type _eUnit fits, starting from
        /// _playoutPosY. It returns -1 when the unit is unknown or the lane lies outside BaseArea.
        /// _blockedAreasInLane receives the joined areas that were used, or an empty array when -1
        /// is returned.
        /// </summary>
        public long GetNextFreePlayoutPosition(EUnitType _eUnit, int _iLane, long _playoutPosY, out BlockedArea[] _blockedAreasInLane) {
            _blockedAreasInLane = new BlockedArea[0];
            MDUnit unit = MDMain.Instance.Units.GetByKey(_eUnit);
            if (unit == null) {
                return -1;
            }
            int laneCenterPos = _iLane * MDMain.Instance.Combat.GridResolution;
            if (laneCenterPos < BaseArea.Left || laneCenterPos >= BaseArea.Right) {
                return -1;
            }
            BlockedArea[] blockedAreas = GetBlockedAreasInLane(unit.PlacementLayer, _iLane);
            // Create more enclosing to account for unit's shapehight.
            var enclosingAreas = new List<BlockedArea>();
            for (int i = 0; i < blockedAreas.Length; i++) {
                var enclosingArea = new BlockedArea(blockedAreas[i]);
                // Neighbouring areas whose gap is smaller than the unit's IntShapeHeight are
                // joined, since the unit cannot fit between them. With height 40,
                // [0,100],[120,200],[260,300] become [0,200],[260,300]. This relies on the areas
                // being sorted by Top, as UpdateLaneBlockers leaves them.
                while (i < blockedAreas.Length - 1) {
                    if (blockedAreas[i + 1].Top - enclosingArea.Bottom >= unit.IntShapeHeight) {
                        break;
                    }
                    enclosingArea.Bottom = blockedAreas[i + 1].Bottom;
                    ++i;
                }
                enclosingAreas.Add(enclosingArea);
            }
            _blockedAreasInLane = enclosingAreas.ToArray();
            for (int i = 0; i < _blockedAreasInLane.Length; i++) {
                BlockedArea blockArea = _blockedAreasInLane[i];
                // Only the first area that reaches down to _playoutPosY or further decides the
                // result; any earlier area ends before the position.
                if (blockArea.Bottom >= _playoutPosY) {
                    // When the position is inside an area, it moves just past that area: 150
                    // inside [0,200] becomes 201.
                    if (blockArea.Top <= _playoutPosY && blockArea.Bottom >= _playoutPosY) {
                        _playoutPosY = blockArea.Bottom + 1;
                        break;
                    }
                    // When the area starts after the position with room for the unit, the position
                    // stays unchanged. Without that room it moves up so the unit ends one before
                    // Top: 230 with [260,300] and height 40 becomes 219.
                    if (blockArea.Top - _playoutPosY >= unit.IntShapeHeight) {
                        break;
                    }
                    _playoutPosY = blockArea.Top - unit.IntShapeHeight - 1;
                    break;
                }
            }
            // When no area reaches the position, it is returned unchanged.
            return _playoutPosY;
        }
    }
}
