/*
 * Shows a tooltip-layer window with the name, level and short description of a map entity, pinned
 * above that entity on screen. Open stores the entity, subscribes to its world position changes,
 * picks a render method by entity type and fills the labels once. For buildings, spawn hatches and
 * ruins it also keeps a closure in m_UpdateFunction, which OnUIUpdateTick calls again on every UI
 * tick. Each render method pushes its changes through NuiManager.SendUpdate, addressing controls
 * by the window name plus a control suffix. UpdatePosition reprojects the entity into screen
 * pixels whenever the entity moves or the camera pans or zooms.
 */
namespace Frontend.UI.Windows.Base
{
    using GameStaticData;
    using Frontend.View.Base.VisEntities;
    using Frontend.UI.Util;
    using Magma.NUI.Proxy;
    using SyraLin.Localization;
    using System;
    using System.Linq;

    /// <summary>
    /// Holds one entity at a time; m_VisEntity is replaced on each Open and read by UpdatePosition,
    /// so Open must run before any position update can do work.
    /// </summary>
    public class BuildingInformationScoutWindow : Window<BaseUI>
    {
        /// <summary>
        /// Entity being described; set by Open, used by Close to unsubscribe and by UpdatePosition
        /// for the world position.
        /// </summary>
        private VisEntity m_VisEntity;
        /// <summary>
        /// Per-tick refresh closure; null for resources and terrain objects, whose text is rendered
        /// once and does not change while the window is open.
        /// </summary>
        private Action m_UpdateFunction = null;

        /// <summary>
        /// Loads the same layout template that PreloadElements registers, on the game overlay
        /// tooltip layer.
        /// </summary>
        public BuildingInformationScoutWindow(BaseUI _baseUI)
            : base(_baseUI, "GUI/Base/BuildingInformationScoutWindow.raw.nui", EWindowLayer.GameOverlayToolTips, string.Empty, true)
        {
        }

        /// <summary>
        /// Registers the window's layout template with the preload tracker so it can be loaded
        /// ahead of the first Open.
        /// </summary>
        public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Base/BuildingInformationScoutWindow.raw.nui", false);
        }

        /// <summary>
        /// Fills and shows the window for the given entity. The render methods run before
        /// Open(true), so the labels hold the new content when the window appears. UpdatePosition
        /// runs after it because it returns early while the window is closed. Entity types not
        /// named in the switch leave the labels as they were from the previous use.
        /// </summary>
        public void Open(VisEntity _visEntity)
        {
            m_VisEntity = _visEntity;
            // Keeps the window following the entity as it moves; Close removes this handler with a
            // new delegate, which matches because delegate equality compares target and method.
            m_VisEntity.PositionWorldChanged += new Frontend.Changed(this.OnPositionWorldChanged);

            // Cleared first so that a previous building, spawner or ruin closure stops refreshing
            // once the window switches to an entity with no per-tick update.
            m_UpdateFunction = null;

            switch (m_VisEntity.Type)
            {
                case EEntityType.Building:
                    {
                        // The `as` cast yields null if the object is not a VisBuilding;
                        // UpdateBuilding accepts that and then only sets the layout switch.
                        VisBuilding visBuilding = m_VisEntity as VisBuilding;
                        // The closure captures this local, so every later tick re-renders the same
                        // building and picks up level changes while the window is open.
                        m_UpdateFunction = () => { UpdateBuilding(visBuilding); };
                        this.UpdateBuilding(visBuilding);
                    }
                    break;

                case EEntityType.RessourceSpeedup:
                case EEntityType.RessourceProgress:
                case EEntityType.RessourceGrind:
                    {
                        // Resources get a single render, because their text depends only on the
                        // entity type.
                        this.UpdateResource(m_VisEntity as VisResource);
                    }
                    break;
                case EEntityType.Mud:
                case EEntityType.Boulder:
                case EEntityType.Rock:
                case EEntityType.ThornHedge:
                    {
                        this.UpdateTerrainObject(m_VisEntity as VisTerrainObject);
                        break;
                    }
                case EEntityType.SpawnHatch:
                    {
                        // Spawner content depends on its current support unit, which can change,
                        // so it is refreshed every tick.
                        VisSpawner spawner = m_VisEntity as VisSpawner;
                        m_UpdateFunction = () => { UpdateSpawner(spawner); };
                        this.UpdateSpawner(spawner);
                    }
                    break;
                case EEntityType.Ruin:
                    {
                        VisRuin spawner = m_VisEntity as VisRuin;
                        m_UpdateFunction = () => { UpdateRuin(spawner); };
                        this.UpdateRuin(spawner);
                    }
                    break;
            }

            this.Open(true);
            this.UpdatePosition();
        }

        private void OnPositionWorldChanged()
        {
            this.UpdatePosition();
        }

        public void Close()
        {
            // Closing twice, or before any Open, returns here without touching m_VisEntity.
            if (!this.IsOpen)
            {
                return;
            }

            // Undoes the subscription made in Open so the closed window stops reacting to the
            // entity's moves.
            m_VisEntity.PositionWorldChanged -= new Frontend.Changed(OnPositionWorldChanged);

            this.Close(false);
        }

        /// <summary>
        /// Called on each UI tick; only building, spawner and ruin windows have a closure to run.
        /// </summary>
        public override void OnUIUpdateTick()
        {
            if (m_UpdateFunction != null)
            {
                m_UpdateFunction();
            }
        }

        /// <summary>
        /// Renders a building or a unit-backed building. Metadata comes from the building id when
        /// BuildingObject is set, otherwise from the first building entry whose Unit equals the
        /// unit's id. The level is the upgrade level of whichever object was used. Both branches of
        /// the flag check write the same controls and differ only in the condition for showing the
        /// level row.
        /// </summary>
        private void UpdateBuilding(VisBuilding _building)
        {
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
                {
                    if (Frontend.Version.UseOldVersion == true)
                    {
                        SwitchProxy swtBigNameOrSmallName = factory.Create<SwitchProxy>(this.Name + "@swtBigNameOrSmallName");
                        swtBigNameOrSmallName.CurrentIndex = 0;

                        LabelProxy lblBuildingName = factory.Create<LabelProxy>(this.Name + "@lblBuildingName");

                        if (_building != null)
                        {
                            // With neither a building nor a unit object, only the layout switch is
                            // set and the labels keep their previous text.
                            if (_building.BuildingObject != null || _building.UnitObject != null)
                            {
                                int level = 0;

                                MDBuilding mdBuilding;
                                if (_building.BuildingObject != null)
                                {
                                    mdBuilding = MDMain.Instance.Buildings.GetById(_building.BuildingObject.MDBuildingId);
                                    level = _building.BuildingObject.UpgradeLevel;
                                }
                                else
                                {
                                    // Linear search over all buildings; it yields null if no
                                    // building lists this unit, and the name label then stays
                                    // unchanged.
                                    mdBuilding = MDMain.Instance.Buildings.FirstOrDefault(b => (int)b.Unit == _building.UnitObject.MDUnitId);
                                    level = _building.UnitObject.UpgradeLevel;
                                }

                                if (mdBuilding != null)
                                {
                                    lblBuildingName.Text = Localization.DynamicTranslate(mdBuilding.Visuals.DisplayName);
                                }

                                SwitchProxy swtShowLevel = factory.Create<SwitchProxy>(this.Name + "@swtShowLevel");

                                // A level of 0 or below hides the level row through switch index
                                // 1. For example, upgrade level 3 selects index 0 and writes the
                                // formatted 3 into lblBuildingLevel.
                                if (level > 0)
                                {
                                    swtShowLevel.CurrentIndex = 0;
                                    string levelString = Numbers.Format(level);
                                    LabelProxy lblBuildingLevel = factory.Create<LabelProxy>(this.Name + "@lblBuildingLevel");
                                    lblBuildingLevel.Text = levelString;
                                }
                                else
                                {
                                    swtShowLevel.CurrentIndex = 1;
                                }

                                LabelProxy lblBuildingShortDescription = factory.Create<LabelProxy>(this.Name + "@lblBuildingShortDescription");
                                // Like the name, the description is left unchanged when no
                                // building lists the unit.
                                if (mdBuilding != null)
                                {
                                    lblBuildingShortDescription.Text = Localization.DynamicTranslate(mdBuilding.Visuals.DescriptionShort);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same content as the branch above, apart from the stricter level-row rule
                        // below.
                        SwitchProxy swtBigNameOrSmallName = factory.Create<SwitchProxy>(this.Name + "@swtBigNameOrSmallName");
                        swtBigNameOrSmallName.CurrentIndex = 0;

                        LabelProxy lblBuildingName = factory.Create<LabelProxy>(this.Name + "@lblBuildingName");

                        if (_building != null)
                        {
                            if (_building.BuildingObject != null || _building.UnitObject != null)
                            {
                                int level = 0;

                                MDBuilding mdBuilding;
                                if (_building.BuildingObject != null)
                                {
                                    mdBuilding = MDMain.Instance.Buildings.GetById(_building.BuildingObject.MDBuildingId);
                                    level = _building.BuildingObject.UpgradeLevel;
                                }
                                else
                                {
                                    mdBuilding = MDMain.Instance.Buildings.FirstOrDefault(b => (int)b.Unit == _building.UnitObject.MDUnitId);
                                    level = _building.UnitObject.UpgradeLevel;
                                }

                                if (mdBuilding != null)
                                {
                                    lblBuildingName.Text = Localization.DynamicTranslate(mdBuilding.Visuals.DisplayName);
                                }

                                SwitchProxy swtShowLevel = factory.Create<SwitchProxy>(this.Name + "@swtShowLevel");

                                // Besides a positive level, the row is shown only when the
                                // building defines more than one level, so single-level buildings
                                // show no "1"; a unit no building lists shows no level row.
                                if (level > 0 && mdBuilding != null && mdBuilding.LevelInformation.Count > 1)
                                {
                                    swtShowLevel.CurrentIndex = 0;
                                    string levelString = Numbers.Format(level);
                                    LabelProxy lblBuildingLevel = factory.Create<LabelProxy>(this.Name + "@lblBuildingLevel");
                                    lblBuildingLevel.Text = levelString;
                                }
                                else
                                {
                                    swtShowLevel.CurrentIndex = 1;
                                }

                                LabelProxy lblBuildingShortDescription = factory.Create<LabelProxy>(this.Name + "@lblBuildingShortDescription");
                                if (mdBuilding != null)
                                {
                                    lblBuildingShortDescription.Text = Localization.DynamicTranslate(mdBuilding.Visuals.DescriptionShort);
                                }
                            }
                        }

                    }
                }
            );
        }

        /// <summary>
        /// Resources and terrain use switch index 1. In that layout the lblBuildingLevel label
        /// carries the description text rather than a level. Name and description come from fixed
        /// localization keys chosen by the resource type. A type outside the three cases leaves
        /// both as empty strings, which are still written.
        /// </summary>
        private void UpdateResource(VisResource _resource)
        {
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy swtBigNameOrSmallName = factory.Create<SwitchProxy>(this.Name + "@swtBigNameOrSmallName");
                swtBigNameOrSmallName.CurrentIndex = 1;

                // A null resource, as from a failed cast in Open, sets only the layout switch.
                if (_resource != null)
                {
                    string name = "";
                    string description = "";

                    switch (_resource.Type)
                    {
                        case EEntityType.RessourceGrind:
                            {
                                name = Localization.Translate("SteelField");
                                description = Localization.Translate("SteelFieldDescription");
                            }
                            break;
                        case EEntityType.RessourceProgress:
                            {
                                name = Localization.Translate("PowerField");
                                description = Localization.Translate("PowerFieldDescription");
                            }
                            break;
                        case EEntityType.RessourceSpeedup:
                            {
                                name = Localization.Translate("OilField");
                                description = Localization.Translate("OilFieldDescription");
                            }
                            break;
                    }

                    LabelProxy lblBuildingName = factory.Create<LabelProxy>(this.Name + "@lblBuildingName");
                    lblBuildingName.Text = name;

                    // The variable is reused for the second label; this write puts the description
                    // into the level label.
                    lblBuildingName = factory.Create<LabelProxy>(this.Name + "@lblBuildingLevel");
                    lblBuildingName.Text = description;
                }
            });
        }

        /// <summary>
        /// Works like UpdateResource, with the terrain object's type selecting the localization
        /// keys and the same index-1 layout.
        /// </summary>
        private void UpdateTerrainObject(VisTerrainObject _terrainObject)
        {
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy swtBigNameOrSmallName = factory.Create<SwitchProxy>(this.Name + "@swtBigNameOrSmallName");
                swtBigNameOrSmallName.CurrentIndex = 1;

                if (_terrainObject != null)
                {
                    string name = "";
                    string description = "";

                    switch (_terrainObject.Type)
                    {
                        case EEntityType.Boulder:
                            {
                                name = Localization.Translate("BoulderField");
                                description = Localization.Translate("BoulderFieldDescription");
                            }
                            break;
                        case EEntityType.Rock:
                            {
                                name = Localization.Translate("Rock");
                                description = Localization.Translate("RockDescription");
                            }
                            break;
                        case EEntityType.Mud:
                            {
                                name = Localization.Translate("Mud");
                                description = Localization.Translate("MudDescription");
                            }
                            break;
                        case EEntityType.ThornHedge:
                            {
                                name = Localization.Translate("ThornHedge");
                                description = Localization.Translate("ThornHedgeDescription");
                            }
                            break;
                        case EEntityType.SpawnHatch:
                            {
                                name = Localization.Translate("SpawnHatch");
                                description = Localization.Translate("SpawnHatchDescription");
                            }
                            break;
                    }

                    LabelProxy lblBuildingName = factory.Create<LabelProxy>(this.Name + "@lblBuildingName");
                    lblBuildingName.Text = name;

                    lblBuildingName = factory.Create<LabelProxy>(this.Name + "@lblBuildingLevel");
                    lblBuildingName.Text = description;
                }
            });
        }

        /// <summary>
        /// Shows the unit sitting on a spawn hatch if there is one, otherwise generic hatch text.
        /// The branch is chosen outside SendUpdate on each call. Because this runs every tick, the
        /// layout flips between the two forms on the next tick after a unit appears or leaves.
        /// </summary>
        private void UpdateSpawner(VisSpawner _spawnerObject)
        {
            if (_spawnerObject.CurrentSupportUnit != null)
            {
                Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
                    {
                        SwitchProxy swtBigNameOrSmallName = factory.Create<SwitchProxy>(this.Name + "@swtBigNameOrSmallName");
                        swtBigNameOrSmallName.CurrentIndex = 0;

                        // Unit metadata is looked up by casting the stored unit id to EUnitType.
                        MDUnit mdUnit = MDMain.Instance.Units.GetByKey((EUnitType)_spawnerObject.CurrentSupportUnit.MDUnitId);

                        LabelProxy lblBuildingName = factory.Create<LabelProxy>(this.Name + "@lblBuildingName");
                        lblBuildingName.Text = Localization.DynamicTranslate(mdUnit.Visuals.DisplayName);

                        LabelProxy lblBuildingLevel = factory.Create<LabelProxy>(this.Name + "@lblBuildingLevel");
                        // Unlike buildings, the level is written with plain ToString and the level
                        // row is always shown, even for level 0.
                        lblBuildingLevel.Text = _spawnerObject.CurrentSupportUnit.UpgradeLevel.ToString();

                        LabelProxy lblBuildingShortDescription = factory.Create<LabelProxy>(this.Name + "@lblBuildingShortDescription");
                        lblBuildingShortDescription.Text = Localization.DynamicTranslate(mdUnit.Visuals.DescriptionShort);

                        SwitchProxy swtShowLevel = factory.Create<SwitchProxy>(this.Name + "@swtShowLevel");
                        swtShowLevel.CurrentIndex = 0;
                    }
                );
            }
            else
            {
                // Same fixed-text layout as terrain objects, with the level row hidden.
                Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
                    {
                        SwitchProxy swtBigNameOrSmallName = factory.Create<SwitchProxy>(this.Name + "@swtBigNameOrSmallName");
                        swtBigNameOrSmallName.CurrentIndex = 1;

                        string name = Localization.Translate("SpawnHatch");
                        string description = Localization.Translate("SpawnHatchDescription");

                        LabelProxy lblBuildingName = factory.Create<LabelProxy>(this.Name + "@lblBuildingName");
                        lblBuildingName.Text = name;

                        lblBuildingName = factory.Create<LabelProxy>(this.Name + "@lblBuildingLevel");
                        lblBuildingName.Text = description;

                        SwitchProxy swtShowLevel = factory.Create<SwitchProxy>(this.Name + "@swtShowLevel");
                        swtShowLevel.CurrentIndex = 1;
                    }
                );
            }
        }

        /// <summary>
        /// Ruins show fixed localized text in the index-1 layout. lblBuildingLevel is written twice
        /// and ends up holding the short description text.
        /// </summary>
        private void UpdateRuin(VisRuin _ruinObject)
        {
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy swtBigNameOrSmallName = factory.Create<SwitchProxy>(this.Name + "@swtBigNameOrSmallName");
                swtBigNameOrSmallName.CurrentIndex = 1;

                LabelProxy lblBuildingName = factory.Create<LabelProxy>(this.Name + "@lblBuildingName");
                lblBuildingName.Text = Localization.Translate("Ruin");

                LabelProxy lblBuildingLevel = factory.Create<LabelProxy>(this.Name + "@lblBuildingLevel");
                lblBuildingLevel.Text = "";

                lblBuildingLevel = factory.Create<LabelProxy>(this.Name + "@lblBuildingLevel");
                lblBuildingLevel.Text = Localization.Translate("RuinShortDescription");
            }
            );
        }

        /// <summary>
        /// A zoom change moves the entity's screen projection, so the anchor is recomputed after
        /// the base handling.
        /// </summary>
        public override void OnCameraZoomFactorChanged()
        {
            base.OnCameraZoomFactorChanged();
            this.UpdatePosition();
        }

        /// <summary>
        /// A camera pan also moves the projection, so the anchor is recomputed here too.
        /// </summary>
        public override void OnCameraPositionChanged()
        {
            base.OnCameraPositionChanged();
            this.UpdatePosition();
        }

        /// <summary>
        /// Projects a point above the entity into screen pixels and moves the info group there. The
        /// offset adds half the grid's Y resolution to Y and 3 to Z. For example, with
        /// GridResolution.Y of 2 and an entity at (10, 0, 5), the projected point is (10, 1, 8).
        /// </summary>
        public void UpdatePosition()
        {
            if (!this.IsOpen)
            {
                return;
            }

            // The screen conversion happens before SendUpdate, so the lambda captures only the
            // finished coordinates.
            SyraLin.Math.Vector2 screen = this.UI.View.ConvertWorldToScreen(m_VisEntity.PositionWorld + new SyraLin.Math.Vector3(0f, this.UI.View.GridResolution.Y / 2f, 3f), false);

            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                // Translates the whole info group, so all labels move together with one pixel
                // offset.
                Magma.NUI.Proxy.GroupProxy grpBuildingScoutInfo = factory.Create<Magma.NUI.Proxy.GroupProxy>(this.Name + ".grpBuildingScoutInfo@");
                grpBuildingScoutInfo.TranslationX = new Magma.NUI.Measure() { Count = screen.X, Unit = Magma.NUI.Unit.Pixel };
                grpBuildingScoutInfo.TranslationY = new Magma.NUI.Measure() { Count = screen.Y, Unit = Magma.NUI.Unit.Pixel };
            }
            );
        }
    }
}
