/*
 * Picks the selectable entity nearest the clicked or tapped screen point and makes it the view's
 * selection, or clears the selection when no candidate remains. On release it builds a small pick
 * frustum from the camera through a box around the pointer. It drops picking volumes that lie
 * wholly outside that frustum and ranks the rest by how far their centres lie from the pointer's
 * ray. The box size is static: Init must run before picking, and VersionChangeReset zeroes the
 * size again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Input;
using Frontend.View.Region.VisEntities;

namespace Frontend.View.Region.ViewModes
{
    public class Select : ViewMode<EModeType, RegionView>
    {
        /// <summary>
        /// Pick box size in screen units, 15 points each way after Layouter conversion; it stays
        /// zero until Init runs.
        /// </summary>
        private static SyraLin.Math.Vector2 s_Size;

        public Select()
            : base(EModeType.Select)
        {

        }

        public static void Init()
        {
            float x = Magma.NUI.Layout.Layouter.ConvertHorizontal(new Magma.NUI.Measure(){ Unit = Magma.NUI.Unit.Point, Count = 15});
            float y = Magma.NUI.Layout.Layouter.ConvertVertical(new Magma.NUI.Measure() { Unit = Magma.NUI.Unit.Point, Count = 15 });

            s_Size = new SyraLin.Math.Vector2(x, y);
        }

        public override void Update(float _deltaTime)
        {
        }

        public override void UpdateTick()
        {
        }

        public override bool Down(SyraLin.Input.Event _e)
        {
            return true;
        }

        public override bool Up(SyraLin.Input.Event _e)
        {

            SyraLin.Math.Vector2 position = new SyraLin.Math.Vector2(_e.X, _e.Y);

            //Get points around the screencoord
            SyraLin.Math.Vector2 v1 = position - s_Size / 2f;
            // v1 is one corner of the box centred on the pointer, v4 is the opposite corner, and
            // v2 and v3 are the other two.
            SyraLin.Math.Vector2 v2 = v1 + new SyraLin.Math.Vector2(s_Size.X, 0);
            SyraLin.Math.Vector2 v3 = v1 + new SyraLin.Math.Vector2(0, s_Size.Y);
            SyraLin.Math.Vector2 v4 = position + s_Size / 2f;

            //Calculate the average terrainheight around screencoord
            SyraLin.Math.IntVector2 gridHit = View.ConvertToGridPosition(View.GetWorldPositionFromRay(View.GetScreenToWorldRay(position, false)));
            // Terrain level at the pointer and at each corner. Their mean, for example
            // (2+2+2+4+5)/5 = 3, is the height at which the corners are projected below.
            float heightXY = View.GetTerrainLevel(gridHit.X, gridHit.Y);
            gridHit = View.ConvertToGridPosition(View.GetWorldPositionFromRay(View.GetScreenToWorldRay(v1, false)));
            float heightV1 = View.GetTerrainLevel(gridHit.X, gridHit.Y);
            gridHit = View.ConvertToGridPosition(View.GetWorldPositionFromRay(View.GetScreenToWorldRay(v2, false)));
            float heightV2 = View.GetTerrainLevel(gridHit.X, gridHit.Y);
            gridHit = View.ConvertToGridPosition(View.GetWorldPositionFromRay(View.GetScreenToWorldRay(v3, false)));
            float heightV3 = View.GetTerrainLevel(gridHit.X, gridHit.Y);
            gridHit = View.ConvertToGridPosition(View.GetWorldPositionFromRay(View.GetScreenToWorldRay(v4, false)));
            float heightV4 = View.GetTerrainLevel(gridHit.X, gridHit.Y);

            //Calculate average heights
            float averageHeight = (heightXY + heightV1 + heightV2 + heightV3 + heightV4) / 5;


            //Create planes for picking
            SyraLin.Math.Vector3 origin = View.Camera.Position;
            SyraLin.Math.Vector3 f1 = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(v1, false), averageHeight);
            SyraLin.Math.Vector3 f2 = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(v2, false), averageHeight);
            SyraLin.Math.Vector3 f3 = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(v3, false), averageHeight);
            SyraLin.Math.Vector3 f4 = View.GetWorldPositionFromRay(View.GetScreenToWorldRay(v4, false), averageHeight);
            // Each plane passes through the camera and one edge of the box: f1–f2 and f3–f4 are
            // the two edges along X, and f1–f3 and f2–f4 are the two along Y.
            SyraLin.Math.Plane cameraTopLeftPlane = new SyraLin.Math.Plane(origin, f1, f2);
            SyraLin.Math.Plane cameraTopRightPlane = new SyraLin.Math.Plane(origin, f3, f4);
            SyraLin.Math.Plane cameraBottomLeftPlane = new SyraLin.Math.Plane(origin, f1, f3);
            SyraLin.Math.Plane cameraBottomRightPlane = new SyraLin.Math.Plane(origin, f2, f4);

            //Create ray from camera to screencoord
            SyraLin.Math.Ray ray = View.GetScreenToWorldRay(position, false);

            // Pairs each candidate with its distance to the pick ray; sector cells and global
            // cells feed the same list.
            List<KeyValuePair<float, VisEntity>> distances = new List<KeyValuePair<float, VisEntity>>();

            //Check sectors first
            foreach (Sector sector in View.VisibleSectors.Values)
            {
                foreach (Cell cell in sector.Cells)
                {
                    if (cell != null && cell.VisEntity != null && cell.VisEntity.IsSelectable && cell.VisEntity.PickingBoxVolume != null)
                    {

                        PickingBoxVolume volume = cell.VisEntity.PickingBoxVolume;

                        // An entity is skipped as soon as its volume lies wholly on the outer side
                        // of any one plane; volumes that straddle a plane stay in.
                        if (volume.IsCompletelyBehind(cameraBottomLeftPlane) ||
                            volume.IsCompletelyInFront(cameraBottomRightPlane) ||
                            volume.IsCompletelyBehind(cameraTopRightPlane) ||
                            volume.IsCompletelyInFront(cameraTopLeftPlane))
                        {
                            continue;
                        }

                        // |d × (centre − origin)| is the perpendicular distance from the centre to
                        // the ray's line when d has unit length, and that distance times |d|
                        // otherwise.
                        SyraLin.Math.Vector3 c = SyraLin.Math.Vector3.Cross(ray.Direction, (volume.Center - ray.Origin));

                        float distance = c.Length();

                        distances.Add(new KeyValuePair<float, VisEntity>(distance, cell.VisEntity));

                    }
                }
            }

            //Then check Non-TerrainVisGrid items
            foreach (Cell cell in View.GlobalCells.Values)
            {
                // Same culling and distance measure as for sector cells.
                if (cell != null && cell.VisEntity != null && cell.VisEntity.IsSelectable && cell.VisEntity.PickingBoxVolume != null)
                {
                    PickingBoxVolume volume = cell.VisEntity.PickingBoxVolume;

                    if (volume.IsCompletelyBehind(cameraBottomLeftPlane) ||
                        volume.IsCompletelyInFront(cameraBottomRightPlane) ||
                        volume.IsCompletelyBehind(cameraTopRightPlane) ||
                        volume.IsCompletelyInFront(cameraTopLeftPlane))
                    {
                        continue;
                    }

                    float distance = SyraLin.Math.Vector3.Cross(ray.Direction, (volume.Center - ray.Origin)).Length();

                    distances.Add(new KeyValuePair<float, VisEntity>(distance, cell.VisEntity));

                }
            }


            // OrderBy is stable, so equal distances keep insertion order and a sector cell wins
            // over a global cell.
            KeyValuePair<float, VisEntity>[] sortedDistances = distances.OrderBy(a => a.Key).ToArray();

            // With no candidate the selection is cleared rather than kept.
            View.SelectedEntity = sortedDistances.Length > 0 ? sortedDistances[0].Value : null;

            return true;
        }

        public override bool Move(SyraLin.Input.Event _e)
        {
            // Unlike the other input handlers here, this one returns false for moves.
            return false;
        }

        public override void Cancel()
        {

        }

        /// <summary>
        /// A version change puts the static fields back to their initial values.
        /// </summary>
        internal static void VersionChangeReset()
        {
            s_Size = default;
        }
    }
}
