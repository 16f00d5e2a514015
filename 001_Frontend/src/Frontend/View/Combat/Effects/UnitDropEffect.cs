/*
 * Shows where a dragged unit would land on the combat grid. Two arrow decals flank the pointer's
 * column, and a strip of lane decals runs along that column to the pointer's row, green where
 * placement is open and red over blocked stretches. Move turns a screen position into a clamped
 * grid cell and asks CombatController.CanPlaceUnit for a start row and blocked areas. It then
 * passes these through UpdateVerticalLine and ConvertBlockedArea, while Update re-queries at the
 * stored cell. Lane decals are pooled in m_lstTop and detached rather than destroyed, and the
 * version-change hooks restore the static colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.View.TerrainDecalSystem;
using Frontend.View.TerrainDecalSystem.Effects;
using GameStaticData;
using SyraLin.Math;
using SimulationShared.Combat;
using Tuple = System.Tuple;



namespace Frontend.View.Combat.Effects
{
    public class UnitDropEffect
    {
        /// <summary>
        /// Tint for lane stretches where placement is possible; it is static so ResetStaticData can
        /// restore it.
        /// </summary>
        private static Vector4 ValidColor = new Vector4(0, 1, 0, 1);
        private static Vector4 InvalidColor = new Vector4(1, 0, 0, 1);

        private SyraLin.Draw.Node m_NodeArrows;
        private SyraLin.Draw.Node m_NodeArrowLeft;
        private SyraLin.Draw.Node m_NodeArrowRight;
        /// <summary>
        /// Cell under the pointer. X is a whole column index, and Z holds the row negated, since
        /// rows run toward negative Z. So -Z is the row given to CanPlaceUnit and
        /// ConvertBlockedArea.
        /// </summary>
        private Vector3 m_GridPosition;

        private TerrainDecal m_ArrowLeft;
        private TerrainDecal m_ArrowRight;
        /// <summary>
        /// Pool of lane-segment decals reused between updates; entries past the current segment
        /// count stay detached.
        /// </summary>
        private List<TerrainDecal> m_lstTop;

        private CombatView m_View;

        private Vector3 m_BaseOffset;
        private Vector3 m_BaseSize;
        /// <summary>
        /// EUnitType.None means the unit is identified by the view's SelectedPlayOutItemId instead.
        /// </summary>
        private EUnitType m_eEUnitType;

        /// <summary>
        /// The play-out area is the view's base area; EUnitType.None takes the selected play-out
        /// item instead of a unit type. The arrows sit one column left and right of the pointer.
        /// </summary>
        public UnitDropEffect(CombatView _view, EUnitType _unitType)
        {
            m_View = _view;
            m_eEUnitType = _unitType;
            m_BaseOffset = _view.BaseOffset;
            m_BaseSize = _view.TerrainSize;
            m_lstTop = new List<TerrainDecal>();

            m_NodeArrows = new SyraLin.Draw.Node(_view.Scene);
            m_NodeArrowLeft = new SyraLin.Draw.Node(_view.Scene, new SyraLin.Scene.DefaultNodeLink(m_NodeArrows));
            m_NodeArrowLeft.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(new Vector3(-_view.GridResolution.X, 0, 0))));
            m_NodeArrowRight = new SyraLin.Draw.Node(_view.Scene, new SyraLin.Scene.DefaultNodeLink(m_NodeArrows));
            m_NodeArrowRight.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(new Vector3(_view.GridResolution.X, 0, 0))));
            m_ArrowLeft = new TerrainDecal(_view.MainDecalSystem, _view, m_NodeArrowLeft, MDMain.Instance.Combat.Icons.UnitValidArrow, TerrainDecalSortOrder.Top);
            // Rotated by pi so it points away from the right arrow, which keeps the texture's own
            // orientation.
            m_ArrowLeft.Rotation = MathTools.Pi;
            m_ArrowRight = new TerrainDecal(_view.MainDecalSystem, _view, m_NodeArrowRight, MDMain.Instance.Combat.Icons.UnitValidArrow, TerrainDecalSortOrder.Top);
        }

        public void Dispose()
        {
            // Disposes every pooled lane decal, attached or not, and then the arrows and their
            // nodes.
            foreach (var decal in m_lstTop)
            {
                decal.Dispose();
            }
            m_lstTop.Clear();
            DisposeNodeArrows();
        }

        /// <summary>
        /// The null checks let this run again, for example from Dispose after
        /// ShowEffectForAchievementGuide has already removed the arrows.
        /// </summary>
        private void DisposeNodeArrows()
        {
            if (m_NodeArrows != null)
            {
                m_NodeArrows.RemoveFromScene();
                m_NodeArrows = null;
            }
            if (m_NodeArrowLeft != null)
            {
                m_NodeArrowLeft.RemoveFromScene();
                m_NodeArrowLeft = null;
            }
            if (m_NodeArrowRight != null)
            {
                m_NodeArrowRight.RemoveFromScene();
                m_NodeArrowRight = null;
            }
            if (m_ArrowLeft != null)
            {
                m_ArrowLeft.Dispose();
                m_ArrowLeft = null;
            }
            if (m_ArrowRight != null)
            {
                m_ArrowRight.Dispose();
                m_ArrowRight = null;
            }
        }

        public void Move(Vector2 _screenPosition)
        {
            // Version.UseOldVersion switches to MoveOldVersion, which runs the same steps without
            // the SelectedPlayOutItemId check below.
            if (Version.UseOldVersion)
            {
                MoveOldVersion(_screenPosition);
                return;
            }

            var ray = m_View.GetScreenToWorldRay(_screenPosition);
            var pos = m_View.GetWorldPositionFromRay(ray);
            // Dividing the world position per axis by the cell size gives grid coordinates. X is
            // truncated to a column and clamped to the base's columns, so X 37 with a 10-unit cell
            // becomes column 3, held within BaseOffset.X to BaseOffset.X + BaseSize.X - 1.
            m_GridPosition = pos / m_View.GridResolution;
            m_GridPosition.X = (int)m_GridPosition.X;
            m_GridPosition.X = MathTools.Clamp(m_GridPosition.X, m_BaseOffset.X, m_BaseOffset.X + m_BaseSize.X - 1);
            // Z is negated, clamped as a row between BaseOffset.Z and BaseOffset.Z + BaseSize.Z,
            // and negated back; unlike X, it keeps its fraction and its upper bound has no minus
            // one.
            m_GridPosition.Z = -MathTools.Clamp(-m_GridPosition.Z, m_BaseOffset.Z, m_BaseOffset.Z + m_BaseSize.Z);

            // Empty defaults; CanPlaceUnit fills both through its out parameters.
            var m_CurrentCollisionAreas = new SimulationShared.Combat.BlockedArea[0];
            var startBlock = -1f;

            if (m_eEUnitType != EUnitType.None)
            {
                m_View.CombatController.CanPlaceUnit(m_eEUnitType, (int)m_GridPosition.X, -m_GridPosition.Z, out startBlock, out m_CurrentCollisionAreas);
            }
            else
            {
                if (m_View.SelectedPlayOutItemId > -1)
                {
                    m_View.CombatController.CanPlaceUnit(m_View.SelectedPlayOutItemId, (int)m_GridPosition.X, -m_GridPosition.Z, out startBlock, out m_CurrentCollisionAreas);
                }
                else
                {
                    // With no unit type and no selected item there is nothing to preview, so the
                    // lane decals and arrows keep their last state.
                    return;
                }
            }

            if (startBlock > -1)
            {
                // A start row above -1 pushes the preview at least down to that row, because Min
                // on the negated value is Max on the row. For example, startBlock 4 with the
                // pointer on row 2 moves Z from -2 to -4.
                m_GridPosition.Z = System.Math.Min(-startBlock, m_GridPosition.Z);
            }

            UpdateVerticalLine(m_CurrentCollisionAreas);

            // The arrow parent goes to the cell corner plus half a cell in X, which is the column
            // centre; Z uses the possibly pushed row.
            m_NodeArrows.SetWorldCoordinates(new SyraLin.Math.CoordinateSystem(SyraLin.Math.Matrix.FromTranslation(m_GridPosition * m_View.GridResolution + new Vector3(m_View.GridResolutionHalf2D.X, 0, 0))));
        }

        /// <summary>
        /// Shows the lane strip for a fixed cell, given in the same negated-Z form as
        /// m_GridPosition, and checks placement for the first attacker slot. It then removes the
        /// arrows so only the strip remains.
        /// </summary>
        public void ShowEffectForAchievementGuide(Vector3 _GridPosition)
        {
            SimulationShared.Combat.BlockedArea[] _blockedArea;
            float startBlock = -1;
            m_GridPosition = _GridPosition;

            // Needs at least one attacker slot in the setup, since First() throws on an empty
            // sequence.
            m_View.CombatController.CanPlaceUnit(m_View.CombatController.Simulation.Setup.AttackerSlots.First().SlotId, (int)m_GridPosition.X, -m_GridPosition.Z, out startBlock, out _blockedArea);

            if (startBlock > -1)
            {
                m_GridPosition.Z = System.Math.Min(-startBlock, m_GridPosition.Z);
            }

            UpdateVerticalLine(_blockedArea);

            DisposeNodeArrows();
        }

        /// <summary>
        /// Re-checks placement at the stored cell. It neither reapplies the start row nor moves the
        /// arrows, and it does nothing unless SelectedPlayOutItemId is a key of the simulation's
        /// attacker slots.
        /// </summary>
        public void Update()
        {
            // check for collision and every stuff
            SimulationShared.Combat.BlockedArea[] _blockedArea;
            float startBlock = -1;

            if (m_View.CombatController.Simulation.AttackerSlots.ContainsKey(m_View.SelectedPlayOutItemId))
            {
                if (m_eEUnitType != EUnitType.None)
                {
                    m_View.CombatController.CanPlaceUnit(m_eEUnitType, (int)m_GridPosition.X, -m_GridPosition.Z, out startBlock, out _blockedArea);
                }
                else
                {
                    m_View.CombatController.CanPlaceUnit(m_View.SelectedPlayOutItemId, (int)m_GridPosition.X, -m_GridPosition.Z, out startBlock, out _blockedArea);
                }

                UpdateVerticalLine(_blockedArea);
            }
        }

        /// <summary>
        /// Turns the blocked areas into row ranges and lays one pooled decal over each range along
        /// the current column, then hides the rest of the pool.
        /// </summary>
        private void UpdateVerticalLine(BlockedArea[] _blockedArea)
        {
            // convert blocked areas to valid and invalid areas
            var combinedAreas = ConvertBlockedArea(_blockedArea);

            // activate new ones, deactive all others
            int iDecal = 0;
            foreach (var it in combinedAreas)
            {
                // Each tuple is (start row, end row, valid). Example: rows 2 to 5 with
                // GridResolution.Z 10 give height 30, and the centre sits at Z = -20 - 15 = -35,
                // so the decal spans -20 to -50.
                var height = Math.Abs((it.Item2 - it.Item1) * m_View.GridResolution.Z);
                var halfHeight = height / 2;
                var valid = it.Item3;
                var color = valid ? ValidColor : InvalidColor;

                var d = GetDecal(iDecal++);
                // X is the column centre. Z is the start row in world units, moved half the height
                // further negative so the decal begins at the start row.
                d.PositionWorld = new Vector3(m_GridPosition.X + 0.5f, 0, -it.Item1) * m_View.GridResolution - new Vector3(0, 0, halfHeight);
                d.Size = new Vector4(-m_View.GridResolutionHalf2D.X, -halfHeight, m_View.GridResolutionHalf2D.X, halfHeight);
                d.Texture = MDMain.Instance.Combat.Icons.LaneTop;
                d.TextureRange = new Vector4(0, 1, 1, 0);
                d.Color = color;
                d.Opacity = 0.6f;
                d.Attach();
            }

            // Leftover pool entries from a longer earlier strip are detached so stale segments
            // disappear.
            for (int i = iDecal; i < m_lstTop.Count; i++)
            {
                m_lstTop[i].Detach();
            }
        }

        /// <summary>
        /// Returns pool entry _index, creating detached decals until it exists. UpdateVerticalLine
        /// asks for indices in order from 0, so each call from there adds at most one.
        /// </summary>
        private TerrainDecal GetDecal(int _index)
        {
            var view = (View)m_View;
            while (_index > m_lstTop.Count - 1)
            {
                var d = new TerrainDecal(m_View.MainDecalSystem, view, Vector3.Zero, MDMain.Instance.Combat.Icons.LaneTop, TerrainDecalSortOrder.Selection, false);
                d.SetInstanceData(TerrainDecal.InstanceDataNoShadow);
                d.Opacity = 0.6f;
                d.Detach();
                m_lstTop.Add(d);
            }

            return m_lstTop[_index];
        }

        // combines all blocekdAreas and add Invalid and Valid Areas, which can be drawn
        // returns a list as following: {blockResolution, blockResolution, status} status: true->valid ; false->invalid
        private List<Tuple<float, float, bool>> ConvertBlockedArea(SimulationShared.Combat.BlockedArea[] _blockedAreas)
        {
            // Row ranges in array order. Example: with BaseOffset.Z 0, the pointer on row 10,
            // GridResolution 10, and areas (Top 20, Bottom 40) and (Top 60, Bottom 70), the result
            // is (0,2,valid), (2,4,invalid), (4,6,valid), (6,7,invalid), (7,10,valid).
            var result = new List<Tuple<float, float, bool>>();

            // With no blocked areas, the result is one valid range from -BaseOffset.Z to the
            // pointer row.
            if (_blockedAreas.Length == 0)
            {
                var valid = new Tuple<float, float, bool>(-m_BaseOffset.Z, -m_GridPosition.Z, true);
                result.Add(valid);
            }
            else
            {
                for (var i = 0; i < _blockedAreas.Length; i++)
                {
                    var currentBA = _blockedAreas[i];

                    if (i == 0)
                    {
                        //add the white field in front of the first invalid block
                        if (currentBA.Top > 0)
                        {
                            // A leading valid range is added only when the first area's Top is
                            // above 0.
                            var valid = new Tuple<float, float, bool>(-m_BaseOffset.Z, currentBA.Top / (float)MDMain.Instance.Combat.GridResolution, true);
                            result.Add(valid);
                        }

                        var invalid = new Tuple<float, float, bool>(currentBA.Top / (float)MDMain.Instance.Combat.GridResolution, currentBA.Bottom / (float)MDMain.Instance.Combat.GridResolution, false);
                        result.Add(invalid);
                    }
                    else
                    {
                        //add the white field between the last and the actual invalid combined block
                        var thirdBA = _blockedAreas[i - 1];
                        // The gap between consecutive areas becomes a valid range only when the
                        // previous bottom lies before the next top; touching or overlapping areas
                        // add none.
                        if (thirdBA.Bottom < currentBA.Top)
                        {
                            var valid = new Tuple<float, float, bool>(thirdBA.Bottom / (float)MDMain.Instance.Combat.GridResolution, currentBA.Top / (float)MDMain.Instance.Combat.GridResolution, true);
                            result.Add(valid);
                        }

                        var invalid = new Tuple<float, float, bool>(currentBA.Top / (float)MDMain.Instance.Combat.GridResolution, currentBA.Bottom / (float)MDMain.Instance.Combat.GridResolution, false);
                        result.Add(invalid);
                    }
                }
                // A trailing valid range runs from the last area's bottom to the pointer row, and
                // only when the pointer lies beyond that bottom; invalid ranges are not clipped at
                // the pointer.
                if (_blockedAreas[_blockedAreas.Length - 1].Bottom / (float)MDMain.Instance.Combat.GridResolution < -m_GridPosition.Z)
                {
                    var valid = new Tuple<float, float, bool>(_blockedAreas[_blockedAreas.Length - 1].Bottom / (float)MDMain.Instance.Combat.GridResolution, -m_GridPosition.Z, true);
                    result.Add(valid);
                }
            }
            return result;
        }




        #region VersionStuff
        /// <summary>
        /// Same steps as Move, except that with no unit type it queries with SelectedPlayOutItemId
        /// even when that is -1.
        /// </summary>
        public void MoveOldVersion(Vector2 _screenPosition)
        {
            var ray = m_View.GetScreenToWorldRay(_screenPosition);
            var pos = m_View.GetWorldPositionFromRay(ray);
            m_GridPosition = pos / m_View.GridResolution;
            m_GridPosition.X = (int)m_GridPosition.X;
            m_GridPosition.X = MathTools.Clamp(m_GridPosition.X, m_BaseOffset.X, m_BaseOffset.X + m_BaseSize.X - 1);
            m_GridPosition.Z = -MathTools.Clamp(-m_GridPosition.Z, m_BaseOffset.Z, m_BaseOffset.Z + m_BaseSize.Z);

            var m_CurrentCollisionAreas = new SimulationShared.Combat.BlockedArea[0];
            var startBlock = -1f;

            if (m_eEUnitType != EUnitType.None)
            {
                m_View.CombatController.CanPlaceUnit(m_eEUnitType, (int)m_GridPosition.X, -m_GridPosition.Z, out startBlock, out m_CurrentCollisionAreas);
            }
            else
            {
                m_View.CombatController.CanPlaceUnit(m_View.SelectedPlayOutItemId, (int)m_GridPosition.X, -m_GridPosition.Z, out startBlock, out m_CurrentCollisionAreas);
            }


            if (startBlock > -1)
            {
                m_GridPosition.Z = System.Math.Min(-startBlock, m_GridPosition.Z);
            }

            UpdateVerticalLine(m_CurrentCollisionAreas);

            m_NodeArrows.SetWorldCoordinates(new SyraLin.Math.CoordinateSystem(SyraLin.Math.Matrix.FromTranslation(m_GridPosition * m_View.GridResolution + new Vector3(m_View.GridResolutionHalf2D.X, 0, 0))));
        }

        public static void ReleaseStaticData()
        {
        }

        public static void ResetStaticData()
        {
            // Restores both tints to the green and red that the static initialisers set.
            ValidColor = new Vector4(0, 1, 0, 1);
            InvalidColor = new Vector4(1, 0, 0, 1);
        }

        /// <summary>
        /// These flags make the JIT neither inline nor optimise the method, so the increment stays
        /// its own call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining
            | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }
        #endregion

        /// <summary>
        /// Version-change hooks: reset goes to ReleaseStaticData, restart restores the colours, and
        /// init increments VersionManager.ResetCounter.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ReleaseStaticData();
        }

        internal static void VersionChangeRestart()
        {
            ResetStaticData();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
        }
    }
}
