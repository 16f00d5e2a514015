/*
 * Shows a popup announcing a new building or a building level-up, listing what the levels in
 * between unlock. Open records each (building id, level) pair it gets with a positive id. For
 * unique buildings it fills a per-type lookup of unlock entries from static data, and Update
 * pushes the labels, list children and staggered slide-in timestamps in one NUI update.
 * OnNextFrame starts each item's slide once the scene time passes its timestamp. Close plays the
 * expansion effect for terrain aspects, resets state, then runs handlers queued by OpenOnClose,
 * which can reopen the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;

using SyraLin.Localization;
using SyraLin.Util;

using GameStaticData;

using Frontend.MDExtensions;
using Frontend.Sound;

namespace Frontend.UI.Windows.Base
{
    /// <summary>
    /// The layout's click and size events reach OnButtonClicked and OnSizeChanged. The screen rects
    /// saved by OnSizeChanged place the tooltips for unlock icons.
    /// </summary>
    public class BuildingLevelUpWindow : Window<BaseUI>
    {
        #region Variables
        /// <summary>
        /// Holds the handlers queued by OpenOnClose. Close runs them once, and Clear drops them.
        /// </summary>
        private event Changed<bool> OnCloseWindow;

        /// <summary>
        /// Groups the unlock entries by type. Open gives every enum value an empty list before
        /// filling, so the type indexers used by Open, Update and GetUnlockedItemFromElementId find
        /// a key while the window shows content.
        /// </summary>
        private Dictionary<UnlockedItemEntry.EUnlockedType, List<UnlockedItemEntry>> m_LookupUnlockItems = new Dictionary<UnlockedItemEntry.EUnlockedType, List<UnlockedItemEntry>>();
        /// <summary>
        /// This and the level are -1 while nothing is shown. Open sets them and Clear resets them.
        /// </summary>
        private int m_iMDBuildingId = -1;
        private int m_iBuildingLevel = -1;

        /// <summary>
        /// Pairs the scene time at which an item's slide-right animation should start with that
        /// item. OnNextFrame removes each pair once it has fired.
        /// </summary>
        private List<Tuple<float /* slide time stamp */, UnlockedItemEntry>> m_SlideAnimations = new List<Tuple<float, UnlockedItemEntry>>();

        /// <summary>
        /// Every (building id, target level) pair passed to Open with a positive id, including
        /// non-unique buildings. Nothing here clears it, so HasOpenedFor covers the window's whole
        /// lifetime, and repeated opens add duplicate pairs.
        /// </summary>
        private List<Tuple<int, int>> m_aAlreadyShownBuildings;

        /// <summary>
        /// Screen-space bounds of the window, from its SizeChanged event. Its centre is the origin
        /// for tooltip coordinates.
        /// </summary>
        private SyraLin.Math.BoundingRect m_Rect;
        /// <summary>
        /// Screen-space bounds of the unlocks area. Its top edge sets the tooltip's vertical
        /// position.
        /// </summary>
        private SyraLin.Math.BoundingRect m_UnlocksRect;

        /// <summary>
        /// Selects the construction caption and texts instead of the level-up ones. It is forced
        /// true when the target level is 1.
        /// </summary>
        private bool m_bIsNewCreated;
        #endregion

        #region Construction
        public BuildingLevelUpWindow(BaseUI _baseUI)
            : base(_baseUI,
            "GUI/Base/BuildingLevelUpWindow.raw.nui",
            EWindowLayer.Popup2,
            "",
            true)
        {
            // Both handlers are registered before the template loads, so the first size events
            // already fill the rects.
            EventHandlers[Magma.NUI.Events.EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[Magma.NUI.Events.EventType.SizeChanged] = OnSizeChanged;

            m_aAlreadyShownBuildings = new List<Tuple<int, int>>();
        }

        /// <summary>
        /// Registers the window's layout template with the tracker, so it can be loaded ahead of
        /// the first Open.
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Base/BuildingLevelUpWindow.raw.nui");
        }
        #endregion

        #region Functions
        /// <summary>
        /// _iLevel1 is the level the scan starts from, and _iLevel2 is the level reached. For a new
        /// building the scan starts at 0, so every unlock up to the target level is listed.
        /// </summary>
        public void Open(int _iMDBuildingId, int _iLevel1, int _iLevel2, bool _bIsNewCreated, bool _bDebugVisible = false)
        {
            int iLevel2 = _iLevel2;

            // A non-positive id skips all the work, but the jingle below still plays.
            if (_iMDBuildingId > 0)
            {
                Application.Instance.BaseView.StopBuildingMovement();

                // Recorded before the uniqueness check, so HasOpenedFor also reports non-unique
                // buildings that never showed the window.
                m_aAlreadyShownBuildings.Add(new Tuple<int, int>(_iMDBuildingId, iLevel2));
                var mdBuilding = MDMain.Instance.Buildings.GetById(_iMDBuildingId);
                if (mdBuilding.IsUnique())
                {
                    Application.Instance.CloseAnyOpenToolTip();

                    m_iMDBuildingId = _iMDBuildingId;
                    m_iBuildingLevel = iLevel2;
                    // Reaching level 1 always counts as a new construction, whatever the caller
                    // passed.
                    if(m_iBuildingLevel == 1)
                    {
                        _bIsNewCreated = true;
                    }
                    m_bIsNewCreated = _bIsNewCreated;
                    bool bIsHeadquarters = mdBuilding.IsHeadquarters();

                    // Rebuilding every list discards the entries of any earlier Open without going
                    // through Clear.
                    var arrEnumValues = Enum.GetValues(typeof(UnlockedItemEntry.EUnlockedType));
                    foreach (UnlockedItemEntry.EUnlockedType val in arrEnumValues)
                    {
                        m_LookupUnlockItems[val] = new List<UnlockedItemEntry>();
                    }
                    
                    // Example: an upgrade from 3 to 5 runs i = 3, 4, 5. Unit, weapon and HQ
                    // unlocks are taken only at i = 5, while aspect diffs 3→4 and 4→5 are merged.
                    // A new building at level 2 runs i = 0, 1, 2, taking unlocks at every level.
                    int i = _bIsNewCreated ? 0 : _iLevel1;
                    for (; i <= iLevel2; ++i)
                    {
                        if (_bIsNewCreated || (i == iLevel2))
                        {
                            var lstNewMovableUnitTypes = mdBuilding.GetMovableUnitUnlocksOnLevel(i);
                            foreach (var unitType in lstNewMovableUnitTypes)
                            {
                                m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.UnitType].Add(
                                    new UnlockedItemEntry(UnlockedItemEntry.EUnlockedType.UnitType, (short)unitType, ListLayoutPath)
                                    );
                            }

                            var lstNewTacticalWeapons = mdBuilding.GetTacticalWeaponUnlocksOnLevel(i);
                            foreach (var tw in lstNewTacticalWeapons)
                            {
                                m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.TacticalWeapon].Add(
                                    new UnlockedItemEntry(UnlockedItemEntry.EUnlockedType.TacticalWeapon, (int)tw, ListLayoutPath)
                                    );
                            }

                            // Only the headquarters adds unique-building unlocks and the bonus
                            // storage entry.
                            if (bIsHeadquarters)
                            {
                                var lstNewUniqBuildings = MDMain.Instance.Base.GetUniqueBuildingUnlocksByHQLevel(i);
                                if (lstNewUniqBuildings != null)
                                {
                                    foreach (var mdUB in lstNewUniqBuildings)
                                    {
                                        m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.UniqueBuilding].Add(
                                            new UnlockedItemEntry(UnlockedItemEntry.EUnlockedType.UniqueBuilding, mdUB.Id, ListLayoutPath)
                                            );
                                    }
                                }

                                // The storage item is matched against the target level iLevel2,
                                // not the loop level i.
                                MDResourceBuildingStorageItem resBldgStorItem = MDMain.Instance.Commerce.ResourceBuildingStorageItems.FirstOrDefault(q => q.LevelRequirement == iLevel2);
                                if (resBldgStorItem != null)
                                {
                                    m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.BonusStorageItemAvailable].Add(
                                        new UnlockedItemEntry(UnlockedItemEntry.EUnlockedType.BonusStorageItemAvailable, iLevel2, ListLayoutPath)
                                        );
                                }
                            }
                        }

                        // Diffs are taken between consecutive levels, so the last iteration, i ==
                        // iLevel2, adds none.
                        if (i < iLevel2)
                        {
                            // The returned map is keyed by aspect type and holds the change in
                            // value for that step.
                            var dictAspDiff = mdBuilding.GetAspectDiff(i, i + 1, true, true);
                            foreach (var kvp in dictAspDiff)
                            {
                                // Merges diffs into one entry per aspect type, with amounts
                                // summed. Example: +2 for 3→4 and +1 for 4→5 give one entry with
                                // Amount 3. A stored negative Amount is first reset to 1, so
                                // adding 2 then gives 3.
                                UnlockedItemEntry itemCurr = m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.Aspect].FirstOrDefault(q => (byte)kvp.Key == q.Id);
                                if (itemCurr != null)
                                {
                                    if(itemCurr.Amount < 0)
                                    {
                                        itemCurr.Amount = 1;
                                    }
                                    itemCurr.Amount += (int)kvp.Value;
                                }
                                else
                                {
                                    m_LookupUnlockItems[UnlockedItemEntry.EUnlockedType.Aspect].Add(
                                        new UnlockedItemEntry(UnlockedItemEntry.EUnlockedType.Aspect, (byte)kvp.Key, ListLayoutPath, (int)kvp.Value)
                                        );
                                }
                            }
                        }
                    }

                    // Update sends the window's content, then the base Open shows the window.
                    Update(_bDebugVisible);
                    Open(false);
                }
            }
            // Plays on every call, including calls that show nothing.
            Application.Instance.PlaySoundOnce(AudioEvents.ui_jingle_level_up);
        }

        public bool HasOpenedFor(int _mdId, int _level)
        {
            // Tuple equality compares the items, so a freshly built pair matches one recorded by
            // Open.
            return m_aAlreadyShownBuildings.Contains(new Tuple<int, int>(_mdId, _level));
        }

        public void OpenOnClose(int _iMDBuildingId, int _iLevel1, int _iLevel2, bool _bIsNewCreated)
        {
            // Handlers accumulate with each call. All of them run on the next Close, whose Clear()
            // drops them, so each queued open fires at most once.
            OnCloseWindow += (bool result) =>
                {
                    Open(_iMDBuildingId, _iLevel1, _iLevel2, _bIsNewCreated);
                };
        }

        public void Close()
        {
            // Runs first, because it reads the unlock lookup that Clear empties.
            OnBeforeClose();
            base.Close();
            // The handlers may call Open again, so Clear() runs before them and the reopened
            // window keeps the state it sets up; they are taken first, as Clear() drops them.
            Changed<bool> onCloseWindow = OnCloseWindow;
            Clear();
            if (onCloseWindow != null)
                onCloseWindow(true);
            // Set after the queued handlers, even when one of them has reopened the window.
            Frontend.Achievements.AchievementController.Instance.SetCurrentAchievementDeferredConditionTrue(MDGuidedAchievement.EDeferredCondition.BuildingLevelUpWindowClosed);
        }

        /// <summary>
        /// Resets state and drops queued handlers without running them. It skips the expansion
        /// effect and the achievement condition that Close triggers.
        /// </summary>
        public void CloseForce()
        {
            Clear();
            base.Close();
        }

        /// <summary>
        /// Returns the window to its empty state. The list of shown buildings is kept.
        /// </summary>
        private void Clear()
        {
            m_iMDBuildingId = -1;
            m_iBuildingLevel = -1;
            m_bIsNewCreated = false;
            m_LookupUnlockItems.Clear();
            m_SlideAnimations.Clear();
            OnCloseWindow = null;
        }

        /// <summary>
        /// Fills every label, the unlock list and both switches inside one SendUpdate call, reading
        /// the fields Open has just set.
        /// </summary>
        private void Update(bool _bDebugVisible = false)
        {
            var mdBuilding = MDMain.Instance.Buildings.GetById(m_iMDBuildingId);

            string sDescription = "";
            if (m_bIsNewCreated)
            {
                sDescription = Localization.Translate("You have constructed a new building!");
            }
            else
            {
                sDescription = Localization.TranslateFormat("BuildingLevelUpDescription2", Localization.DynamicTranslate(mdBuilding.Visuals.DisplayName));
            }

            string sCaption = "";
            if (m_bIsNewCreated)
            {
                sCaption = Localization.DynamicTranslate(mdBuilding.Visuals.DisplayName);
            }
            else
            {
                sCaption = Localization.TranslateFormat("BuildingLevel", m_iBuildingLevel);
            }

            NuiManager.Instance.SendUpdate(delegate(Magma.NUI.Proxy.ProxyFactory factory)
            {
                LabelProxy lblDescriptionProxy = factory.Create<LabelProxy>(Name + "@lblDescription2");
                lblDescriptionProxy.Text = sDescription;

                LabelProxy lblCaptionProxy = factory.Create<LabelProxy>(Name + "@lblCaption");
                lblCaptionProxy.Text = sCaption;

                LabelProxy lblInfoProxy = factory.Create<LabelProxy>(Name + "@lblInfo");
                lblInfoProxy.Text = GetLevelSpecificInfoText();

                // Slides are staggered with a shrinking gap, starting at the current time.
                // Example: items start at t, t+0.2, t+0.39 and t+0.57, each gap being 0.01 s
                // shorter than the one before.
                m_SlideAnimations.Clear();
                float fDelaySeconds = 0.01f;
                float fTimeStampSeconds = 0.2f;
                float fCurrTime = UI.View.Scene.Timer.Time;

                var lstChildren = new List<Tuple<ListBoxChild, Action<Magma.NUI.Proxy.ProxyFactory>>>();
                // The order of this list sets both the display order and the slide order.
                var lstKVP = UnlockedItemEntry.CreateOrderedList(m_LookupUnlockItems);
                foreach(var kvp in lstKVP)
                {
                    // Each item returns a list child and an action that configures it. The actions
                    // run only after the list box has been given all its children.
                    lstChildren.Add(kvp.CreateUIElement(true));

                    m_SlideAnimations.Add(Tuple.Create<float, UnlockedItemEntry>(fCurrTime, kvp));
                    fCurrTime += fTimeStampSeconds;
                    fTimeStampSeconds -= fDelaySeconds;
                }

                ListBoxProxy ui_angles = factory.Create<ListBoxProxy>(String.Format("{0}@", ListLayoutPath));
                ui_angles.Children = lstChildren.Select(t => t.Item1).ToList();

                foreach (var t2 in lstChildren)
                {
                    t2.Item2(factory);
                }

                // Every entry in the lookup gets its animation set up, not only those added to the
                // list.
                foreach (var kvp in m_LookupUnlockItems)
                {
                    foreach (UnlockedItemEntry item in kvp.Value)
                    {
                        item.InitAnimation(factory);
                    }
                }

                SwitchProxy switchUnlocksHeadline = factory.Create<SwitchProxy>(String.Format("{0}@swtUnlocksHeadline", Name));
                // Index 0 shows the unlocks headline when there is at least one item. Otherwise
                // index 1 is shown.
                switchUnlocksHeadline.CurrentIndex = (lstChildren.Count > 0) ? 0 : 1;

                SwitchProxy switchDebiter = factory.Create<SwitchProxy>(String.Format("{0}@swtDebug", Name));
                // The debug switch shows index 1 only when Open was called with the debug flag, as
                // the debug level buttons do.
                switchDebiter.CurrentIndex = (_bDebugVisible) ? 1 : 0;
            });
        }

        /// <summary>
        /// Returns an empty string for building types not named below, and for level-ups of
        /// anything other than the two research buildings.
        /// </summary>
        private string GetLevelSpecificInfoText()
        {
            // The older texts differ only in that level-up messages also include the building
            // name.
            if (Version.UseOldVersion)
            {
                return GetOldText();
            }

            string sInfoText = "";

            var mdBuilding = MDMain.Instance.Buildings.GetById(m_iMDBuildingId);
            if (mdBuilding != null)
            {
                string sBuildingName = Localization.DynamicTranslate(mdBuilding.Visuals.DisplayName);
                if (m_bIsNewCreated)
                {
                    if (mdBuilding.IsOffenseResearch())
                    {
                        sInfoText = Localization.TranslateFormat("OffenseResearch {0} was constructed info message", sBuildingName);
                    }
                    else if (mdBuilding.IsDefenseResearch())
                    {
                        sInfoText = Localization.TranslateFormat("DefenseResearch {0} was constructed info message", sBuildingName);
                    }
                    else if (mdBuilding.IsNuclearPowerPlant())
                    {
                        sInfoText = Localization.TranslateFormat("NuclearPowerPlant {0} was constructed info message", sBuildingName);
                    }
                }
                else
                {
                    if (mdBuilding.IsOffenseResearch())
                    {
                        sInfoText = Localization.TranslateFormat("OffenseResearch reached level {0} info message", m_iBuildingLevel);
                    }
                    else if (mdBuilding.IsDefenseResearch())
                    {
                        sInfoText = Localization.TranslateFormat("DefenseResearch reached level {0} info message", m_iBuildingLevel);
                    }
                }
            }

            return sInfoText;
        }

        /// <summary>
        /// Plays the expansion effect for each Aspect entry of type BaseTerrainLevel. Open merges
        /// aspects by type, so this happens at most once per close. Other entry types are ignored.
        /// </summary>
        private void OnBeforeClose()
        {
            foreach (KeyValuePair<UnlockedItemEntry.EUnlockedType, List<UnlockedItemEntry>> kvp in m_LookupUnlockItems)
            {
                foreach (UnlockedItemEntry item in kvp.Value)
                {
                    UnlockedItemEntry.EUnlockedType eType = item.UnlockedType;
                    switch (eType)
                    {
                        case UnlockedItemEntry.EUnlockedType.Aspect:
                            {
                                GameStaticData.EAspectType asurg = (GameStaticData.EAspectType)item.Id;
                                if (asurg == GameStaticData.EAspectType.BaseTerrainLevel)
                                {
                                    UI.View.PlayExpansionEffect();
                                }
                            }
                            break;
                    }
                }
            }
        }

        private void OnButtonClicked(Magma.NUI.Events.EventProperties _eventProperties)
        {
            // The cast is made before the switch, so every click event from this window is assumed
            // to carry button data.
            var clickProperties = (Magma.NUI.Events.ButtonEventData)_eventProperties.Data;
            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                    Close();
                    break;

                case "btnIcon":
                    {
                        // The tag has the form type name, colon, numeric id, for example
                        // "UniqueBuilding:12". An empty tag opens no tooltip.
                        if (!String.IsNullOrEmpty(clickProperties.Tag))
                        {
                            var itemSelected = GetUnlockedItemFromElementId(clickProperties.Tag);

                            var properties = (ButtonEventData)_eventProperties.Data;

                            // Tooltip coordinates are relative to the window centre: x comes from
                            // the click position, and y from the top edge of the unlocks area.
                            float fXPosition = properties.X - m_Rect.Center.X;
                            float fYPosition = m_UnlocksRect.TopLeft.Y - m_Rect.Center.Y;

                            Application.Instance.MainUI.OpenBasicToolTip(Main.EBasicToolTipType.Description, fXPosition, fYPosition,
                                itemSelected.ToolTipTitle, itemSelected.ToolTipDescription, Main.EBasicToolTipPosition.Top);
                        }

                        break;
                    }

                case "btnDebugPrevLevel":
                    OnBtnDebugClicked(false);
                    break;

                case "btnDebugNextLevel":
                    OnBtnDebugClicked(true);
                    break;
            }
        }

        /// <summary>
        /// Steps the shown level through 1 to 30 with wraparound, and reopens as an upgrade from
        /// the level before. Example: next from 30 gives level 1, opened as 0→1, which Open then
        /// treats as a new construction.
        /// </summary>
        private void OnBtnDebugClicked(bool _bNext)
        {
            var levelSelected = m_iBuildingLevel;
            if (_bNext)
            {
                ++levelSelected;
                if (levelSelected > 30)
                {
                    levelSelected = 1;
                }
            }
            else
            {
                --levelSelected;
                if (levelSelected < 1)
                {
                    levelSelected = 30;
                }
            }

            Open(m_iMDBuildingId, levelSelected - 1, levelSelected, false, true);
        }

        private void OnSizeChanged(Magma.NUI.Events.EventProperties _eventProperties)
        {
            // The window's own event updates the whole-window rect, and the unlocks child updates
            // the unlocks rect. Other sources are ignored.
            if (_eventProperties.SourceName == Name)
            {
                var properties = (WindowSizeEventData)_eventProperties.Data;

                m_Rect = SyraLin.Math.Matrix3x2.TransformRect(
                properties.NodeToScreenMatrix,
                properties.BoundingRectLocal);
            }
            else if (_eventProperties.SourceName == "wndBuildingLevelUpUnlocks")
            {
                var properties = (WindowSizeEventData)_eventProperties.Data;

                m_UnlocksRect = SyraLin.Math.Matrix3x2.TransformRect(
                properties.NodeToScreenMatrix,
                properties.BoundingRectLocal);
            }
        }

        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);

            // Iterates backwards so that RemoveAt does not shift entries that have not been
            // checked yet.
            for (int i = m_SlideAnimations.Count - 1; i >= 0; --i)
            {
                if (m_SlideAnimations[i].Item1 <= UI.View.Scene.Timer.Time)
                {
                    NuiManager.Instance.SendUpdate(_factory =>
                    {
                        m_SlideAnimations[i].Item2.PlaySlideRight(_factory);
                    });
                    m_SlideAnimations.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns null when the id does not split into exactly two parts or its second part is not
        /// an integer. Enum.Parse throws on a type name that is not in the enum.
        /// </summary>
        private UnlockedItemEntry GetUnlockedItemFromElementId(string _sElementId)
        {
            UnlockedItemEntry itemSelected = null;

            string[] arrIdInfo = _sElementId.Split(new char[] { ':' });
            if (arrIdInfo.Length == 2)
            {
                int iId;
                if (int.TryParse(arrIdInfo[1], out iId))
                {
                    UnlockedItemEntry.EUnlockedType type = (UnlockedItemEntry.EUnlockedType)Enum.Parse(typeof(UnlockedItemEntry.EUnlockedType), arrIdInfo[0]);
                    itemSelected = m_LookupUnlockItems[type].FirstOrDefault(q => q.Id == iId);
                }
            }

            return itemSelected;
        }

        /// <summary>
        /// Same selection as GetLevelSpecificInfoText, except that the level-up messages take the
        /// building name as well as the level.
        /// </summary>
        private string GetOldText()
        {
            string sInfoText = "";

            var mdBuilding = MDMain.Instance.Buildings.GetById(m_iMDBuildingId);

            if (mdBuilding != null)
            {
                string sBuildingName = Localization.DynamicTranslate(mdBuilding.Visuals.DisplayName);
                if (m_bIsNewCreated)
                {
                    if (mdBuilding.IsOffenseResearch())
                    {
                        sInfoText = Localization.TranslateFormat("OffenseResearch {0} was constructed info message", sBuildingName);
                    }
                    else if (mdBuilding.IsDefenseResearch())
                    {
                        sInfoText = Localization.TranslateFormat("DefenseResearch {0} was constructed info message", sBuildingName);
                    }
                    else if (mdBuilding.IsNuclearPowerPlant())
                    {
                        sInfoText = Localization.TranslateFormat("NuclearPowerPlant {0} was constructed info message", sBuildingName);
                    }
                }
                else
                {
                    if (mdBuilding.IsOffenseResearch())
                    {
                        sInfoText = Localization.TranslateFormat("OffenseResearch {0} reached level {1} info message", sBuildingName, m_iBuildingLevel);
                    }
                    else if (mdBuilding.IsDefenseResearch())
                    {
                        sInfoText = Localization.TranslateFormat("DefenseResearch {0} reached level {1} info message", sBuildingName, m_iBuildingLevel);
                    }
                }
            }

            return sInfoText;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The window name joined to "lstUnlocks" by a dot. Update addresses the list box as this
        /// path followed by "@", and each entry receives the path as well.
        /// </summary>
        private string ListLayoutPath
        {
            get { return String.Format("{0}.{1}", Name, "lstUnlocks"); }
        }
        #endregion

        /// <summary>
        /// Holder of BuildingLevelUpWindow's cached delegates for VersionManager; nothing is kept in source form.
        /// </summary>
        internal static class StaticState
        {
            /// <summary>
            /// No static state: nothing to clear on a version change.
            /// </summary>
            internal static void VersionChangeReset()
            {
            }
        }
    }
}
