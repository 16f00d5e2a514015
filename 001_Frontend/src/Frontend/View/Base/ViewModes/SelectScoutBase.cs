/*
 * Handles taps in this base view mode. It casts the tap position into the world as a ray and tests
 * that ray against the picking boxes of placed entities, preferring the entity whose box center
 * lies closest to the ray. Up gathers hits from buildings, terrain objects, spawners, ruins and
 * resources, then writes the nearest one to the view's SelectedEntity, or null when nothing is
 * hit. Down runs a similar pass only while a building or resource is selected, and records the
 * press event when that selected entity is among the hits.
 */
using System.Linq;
using Frontend.View.Base.VisEntities;
using SyraLin.Input;

namespace Frontend.View.Base.ViewModes
{
    public class SelectScoutBase : ViewMode<EModeType, BaseView>
    {
        public SelectScoutBase() : base(EModeType.SelectScoutBase) { }

        public override void Update(float _deltaTime) { }
        public override void UpdateTick() { }



        /// <summary>
        /// Holds the press event from Down, assigned only when a tap starts on the currently
        /// selected building or resource.
        /// </summary>
        private Event m_DownStartEvent;


        public override bool Down(Event _e)
        {
            if (this.View.SelectedEntity != null)
            {
                // Picking in Down runs only for a selected building or resource; any other
                // selection, or none, leaves m_DownStartEvent unchanged.
                if (this.View.SelectedEntity is Frontend.View.Base.VisEntities.VisBuilding || (this.View.SelectedEntity is Frontend.View.Base.VisEntities.VisResource))
                {
                    var worldRay = this.View.GetScreenToWorldRay(_e.X, _e.Y);

                    System.Collections.Generic.List<VisEntity> _Pickables = new System.Collections.Generic.List<VisEntity>();

                    //Has to be first to ensure taps on obstacles in static building fields do not drag builings
                    foreach (var building in this.View.PlacedBuildings)
                    {
                        if (building.PickingBoxVolume.Intersects(worldRay))
                        {
                            _Pickables.Add(building);
                        }
                    }

                    foreach (var ress in (this.View.PlacedRessources.Values))
                    {
                        if (ress.PickingBoxVolume.Intersects(worldRay))
                        {
                            // A resource is added only if no entity already collected shares its
                            // PositionGrid. In Down only buildings precede this loop, so only a
                            // building on the same cell suppresses the resource.
                            if (! _Pickables.Any(e => e.PositionGrid == ress.PositionGrid))
                                _Pickables.Add(ress);
                        }
                    }

                    foreach (var terrainObject in this.View.PlacedTerrainObjects.Values)
                    {
                        if (terrainObject.PickingBoxVolume.Intersects(worldRay))
                        {
                            _Pickables.Add(terrainObject);
                        }
                    }

                    foreach (var spawner in this.View.PlacedSpawners)
                    {
                        if (spawner.PickingBoxVolume.Intersects(worldRay))
                        {
                            _Pickables.Add(spawner);
                        }
                    }

                    if (_Pickables.Count > 1)
                    {
                        _Pickables.Sort((el1, el2) =>
                        {
                            // The squared length of the cross product of (center minus ray origin)
                            // with the ray direction equals the squared perpendicular distance
                            // from the box center to the ray's line, scaled by the squared
                            // direction length, which is the same for both elements. For example,
                            // an offset of (3,4,0) and a direction of (1,0,0) give the cross
                            // product (0,0,-4) and 16, so the distance is 4. Entities nearest the
                            // ray's line sort first, whatever their depth along the ray.
                            var el1Distance = SyraLin.Math.Vector3.Cross(el1.PickingBoxVolume.Center - worldRay.Origin, worldRay.Direction);
                            var el2Distance =
                                SyraLin.Math.Vector3.Cross(el2.PickingBoxVolume.Center - worldRay.Origin, worldRay.Direction);

                            var distance1Sq = el1Distance.LengthSquared();
                            var distance2Sq = el2Distance.LengthSquared();

                            return distance1Sq.CompareTo(distance2Sq);
                        });
                    }

                    // The event is kept only when the selected entity is among the entities hit by
                    // this press.
                    if ((this.View.SelectedEntity == null && _Pickables.Count == 0) ||
                        _Pickables.Contains(this.View.SelectedEntity))
                    {
                        m_DownStartEvent = _e;
                    }
                }
            }

            return true;
        }

        public override bool Up(Event _e)
        {
            var worldRay = this.View.GetScreenToWorldRay(_e.X, _e.Y);

            System.Collections.Generic.List<VisEntity> _Pickables = new System.Collections.Generic.List<VisEntity>();

            //Has to be first to ensure taps on obstacles in static building fields do not drag builings
            foreach (var building in this.View.PlacedBuildings)
            {
                if (building.PickingBoxVolume.Intersects(worldRay))
                {
                    _Pickables.Add(building);
                }
            }
            foreach (var terrainObject in this.View.PlacedTerrainObjects.Values)
            {
                if (terrainObject.PickingBoxVolume.Intersects(worldRay))
                {
                    _Pickables.Add(terrainObject);
                }
            }
            foreach (var spawner in this.View.PlacedSpawners)
            {
                if (spawner.PickingBoxVolume.Intersects(worldRay))
                {
                    _Pickables.Add(spawner);
                }
            }
            foreach (var ruin in this.View.PlacedRuins.Values)
            {
                if (ruin.PickingBoxVolume.Intersects(worldRay))
                {
                    _Pickables.Add(ruin);
                }
            }
            // Resources are tested last here, so a resource is dropped when any building, terrain
            // object, spawner or ruin already in the list occupies the same grid cell.
            foreach (var ress in (this.View.PlacedRessources.Values))
            {
                if (ress.PickingBoxVolume.Intersects(worldRay))
                {
                    if (! _Pickables.Any(e => e.PositionGrid == ress.PositionGrid))
                        _Pickables.Add(ress);
                }
            }

            // A single hit is picked directly. With no hits, picked stays null, and the assignment
            // below clears the current selection.
            VisEntity picked = _Pickables.Count > 0 ? _Pickables[0] : null;
            if (_Pickables.Count > 1)
            {
                // Uses the same ray-distance ordering as Down. List.Sort is unstable, so entities
                // at equal distance may come out in either order.
                _Pickables.Sort((el1, el2) =>
                    {
                        var el1Distance = SyraLin.Math.Vector3.Cross(el1.PickingBoxVolume.Center - worldRay.Origin, worldRay.Direction);
                        var el2Distance =
                            SyraLin.Math.Vector3.Cross(el2.PickingBoxVolume.Center - worldRay.Origin, worldRay.Direction);

                        var distance1Sq = el1Distance.LengthSquared();
                        var distance2Sq = el2Distance.LengthSquared();

                        return distance1Sq.CompareTo(distance2Sq);
                    }
                );
                picked = _Pickables[0];
            }

            this.View.SelectedEntity = picked;
            return true;
        }

        /// <summary>
        /// Move ignores the event and returns false, whereas Down and Up always return true.
        /// </summary>
        public override bool Move(Event e) { return false; }
        public override void Cancel() { }
    }
}
