/*
 * Default base view mode. It turns taps into selection or resource collection, and a
 * press-and-drag on the selected building into a move. Down and Up both cast the screen ray
 * against buildings, resources, terrain objects and spawners. Up picks the hit nearest the ray
 * line, then either collects from it or selects it. Down arms a drag only when it hits the
 * selected building or resource. Move then pushes a MoveBuilding mode once the finger travels more
 * than 10 pixels, and replays the stored press into it.
 */
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI.Windows.Base;
using Frontend.View.Base.VisEntities;
using GameState;
using GameStaticData;
using SyraLin.Input;
using SyraLin.Math;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Frontend.View.Base.ViewModes {
    public class Select : ViewMode<EModeType, BaseView> {
        /// <summary>
        /// Armed by Down on the selected entity. Cleared by Up, by Pause and once a move starts.
        /// </summary>
        private bool m_DownOnSelectedBuilding;
        /// <summary>
        /// The press is kept so Move can measure drag distance and pass the same press to
        /// MoveBuilding.
        /// </summary>
        private Event m_DownStartEvent;
        /// <summary>
        /// Counts consecutive taps on buildings with MDBuildingId 3 that pass the collect check.
        /// Any other tap resets it.
        /// </summary>
        private int m_iClkCnt;

        public Select()
            : base(EModeType.Select) {
        }

        public override void Update(float _deltaTime) {
        }

        public override void UpdateTick() {
        }

        public override void Pause(EModeType _newType) {
            base.Pause(_newType);
            // Cleared so a drag after another mode returns cannot start a move from an old press.
            this.m_DownOnSelectedBuilding = false;
        }

        public override bool Down(Event _e) {
            if (this.View.SelectedEntity != null) {
                if(View.SelectedEntity is VisBuilding || View.SelectedEntity is VisResource) { 
                    Ray worldRay = this.View.GetScreenToWorldRay(_e.X, _e.Y, false);
                    List<VisEntity> list = new List<VisEntity>();
                    foreach (VisBuilding building in View.PlacedBuildings) {
                        if (building.PickingBoxVolume.Intersects(worldRay)) {
                            list.Add(building);
                        }
                    }
                    foreach (VisResource entity in View.PlacedRessources.Values) {
                        // A resource sharing a grid cell with an already hit entity is skipped, so
                        // the building there wins.
                        if (entity.PickingBoxVolume.Intersects(worldRay) && !list.Any<VisEntity>(e => e.PositionGrid == entity.PositionGrid))
                            list.Add(entity);
                    }
                    foreach (VisTerrainObject terrainObject in View.PlacedTerrainObjects.Values) {
                        if (terrainObject.PickingBoxVolume.Intersects(worldRay)) {
                            list.Add(terrainObject);
                        }
                    }
                    foreach (VisSpawner spawner in View.PlacedSpawners) {
                        if (spawner.PickingBoxVolume.Intersects(worldRay)) {
                            list.Add(spawner);
                        }
                    }
                    // Only a press that hits the currently selected entity arms dragging.
                    if (this.View.SelectedEntity == null && list.Count == 0 || list.Contains(this.View.SelectedEntity)) {
                        this.m_DownOnSelectedBuilding = true;
                        this.m_DownStartEvent = _e;
                    }
                }
            }
            return true;
        }

        public override bool Up(Event _e) {
            this.m_DownOnSelectedBuilding = false;
            Ray worldRay = this.View.GetScreenToWorldRay(_e.X, _e.Y, false);
            List<VisEntity> list = new List<VisEntity>();
            // While any popup is open, the tap selects and collects nothing.
            if (!this.View.UI.IsAnyPopUpOpen()) {
                foreach (VisBuilding visBuilding in this.View.PlacedBuildings) {
                    if (visBuilding.PickingBoxVolume.Intersects(worldRay))
                        list.Add(visBuilding);
                }
                foreach (VisResource entity in this.View.PlacedRessources.Values) {
                    if (entity.PickingBoxVolume.Intersects(worldRay) && !list.Any<VisEntity>(e => e.PositionGrid == entity.PositionGrid))
                        list.Add(entity);
                }
                foreach (VisTerrainObject terrainObject in this.View.PlacedTerrainObjects.Values) {
                    if (terrainObject.PickingBoxVolume.Intersects(worldRay))
                        list.Add(terrainObject);
                }
                foreach (VisSpawner spawner in this.View.PlacedSpawners) {
                    if (spawner.PickingBoxVolume.Intersects(worldRay))
                        list.Add(spawner);
                }
                VisEntity visEntity = list.Count > 0 ? list[0] : null;
                if (list.Count > 1) {
                    // Sorts by the squared length of cross(centre - origin, direction), which
                    // grows with the centre's distance from the ray line. The entity whose centre
                    // lies closest to the ray wins, not the first one listed.
                    list.Sort((el1, el2) => {
                        Vector3 vector3 = Vector3.Cross(el1.PickingBoxVolume.Center - worldRay.Origin, worldRay.Direction);
                        double firstLengthSquared = vector3.LengthSquared();
                        double lengthSquared = Vector3.Cross(el2.PickingBoxVolume.Center - worldRay.Origin, worldRay.Direction).LengthSquared();
                        return firstLengthSquared.CompareTo(lengthSquared);
                    });
                    visEntity = list[0];
                }
                bool countTap = false;
                if (visEntity is VisBuilding) {
                    VisBuilding visBuilding = visEntity as VisBuilding;
                    // Collection applies only to finished buildings (BuildStartStep -1) that are
                    // resource buildings, or to nuclear power plants holding resources. A
                    // successful collect returns before selection, so that tap neither selects nor
                    // counts.
                    if (visBuilding.BuildingObject.BuildStartStep == -1L && (visBuilding.BuildingObject.IsResourceBuilding() || visBuilding.BuildingObject.IsNuclearPowerPlant() && visBuilding.BuildingObject.ResourceAmount > 0.0)) {
                        if(visBuilding.BuildingObject.MDBuildingId == 3) {
                            countTap = true;
                        }
                        switch (visBuilding.BuildingObject.GetBuildingCollectResourceState(DataManager.OwnPlayer, visBuilding.LastCollectionTime, visBuilding.IgnoreCollectionCooldown)) {
                            case EBuildingCollectResourceState.NotCollectable:
                            case EBuildingCollectResourceState.GlobalFull:
                                break;
                            default:
                                IBase gameBase = DataManager.OwnPlayer.GetBase(this.View.CurrentBaseId);
                                gameBase.BuildingCollect(visBuilding.BuildingObject, null);
                                return true;
                        }
                    }
                }
                this.View.SelectedEntity = visEntity;
                if (countTap) {
                    m_iClkCnt++;
                }
                else {
                    m_iClkCnt = 0;
                }
                // After 50 counted taps in a row, a fading text is shown and counting starts over.
                if(m_iClkCnt >= 50) {
                    m_iClkCnt = 0;
                    Application.Instance.MainUI.ShowFadingErrorText("Die Power Plant heißt Power Plant, weil man mit ihr die Power plant.", "CodeRed");
                }
            }
            return true;
        }

        public override bool Move(Event e) {
            // A move starts only on the own base, for a selected building movable at the current
            // FTUE progress, after a press on it, once the finger has moved more than 10 px from
            // that press.
            if (this.View.IsOwnPlayerBase && this.View.SelectedEntity != null && (this.View.SelectedEntity is VisBuilding && (this.View.SelectedEntity as VisBuilding).BuildingObject.IsUserMovable((EFTUEProgress)DataManager.OwnPlayer.FTUEProgress) && (this.m_DownOnSelectedBuilding && Vector2.Distance(new Vector2(e.X, e.Y), new Vector2(this.m_DownStartEvent.X, this.m_DownStartEvent.Y)) > 10f))) {
                this.m_DownOnSelectedBuilding = false;
                this.View.UI.CloseContextWindow(false);
                VisBuilding visEntity = this.View.SelectedEntity as VisBuilding;
                MoveBuilding moveBuilding = new MoveBuilding(visEntity);
                this.View.PushViewMode(moveBuilding);
                // Replaying the original press makes MoveBuilding.Down compute the grab offset
                // from where the finger first touched, not where it is now.
                this.View.ViewMode.Down(this.m_DownStartEvent);
                return true;
            }
            return false;
        }

        public override void Cancel() {
        }
    }
}
