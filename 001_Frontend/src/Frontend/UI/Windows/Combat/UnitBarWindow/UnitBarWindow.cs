/*
 * Runs a bottom bar of unit and tactical weapon buttons, together with command point and tactical
 * point displays, for either the base view or the combat view. Open reads a saved Base64 button
 * layout into the static s_BarButtonSetup. SetupBarLayout turns queued button data into
 * BarControls, which it stores in m_LookupBars. Each frame, OnNextFrame redraws the button flags
 * whenever selection, buff or highlight changes have set Dirty. Clicks go through
 * OnControlClicked, which either handles a fixed named control or maps a "bar:position" tag to a
 * button. All visuals are sent as proxy updates through NuiManager.SendUpdate, on paths built from
 * the window Name.
 */
using Frontend.UI;
using GameStaticData;
using GameState;
using Magma;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Math;
using SyraLin.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using SimulationShared.Combat;
using Frontend.Sound;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.View;
using Frontend.UI.Util;
using SimulationShared;

namespace Frontend.UI.Windows.Combat.UnitBarWindow
{

    /// <summary>
    /// Abstract base for the bar windows. Subclasses must supply GetDisplayLevelForButton and may
    /// override the virtual hooks for layout, selection, preferred targets and combat interaction.
    /// </summary>
    public abstract class UnitBarWindow : Window<UI>
    {
        /// <summary>
        /// special case pre-loading since we are using a different file here
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, @"GUI/Combat/UnitBarWindow.raw.nui", false);
        }

        /// <summary>
        /// Replaces both static dictionaries with fresh empty ones. Every constructor calls this,
        /// so creating any UnitBarWindow discards the shared bar setup and remembered bar
        /// visibility for all instances.
        /// </summary>
        private static void OnCtor() // call in constructor!
        {
            s_LastKnownBarVisibility = new Dictionary<int, bool>();
            s_BarButtonSetup = new Dictionary<int, System.Collections.Generic.List<ButtonInitializeData>>();
        }

        /// <summary>
        /// Sets both shared dictionaries to null. On the next Open, ReadSavedBarSetup recreates
        /// s_BarButtonSetup. The next constructor recreates both through OnCtor.
        /// </summary>
        public static void ResetStaticBarSetup()
        {
            s_BarButtonSetup = null;
            s_LastKnownBarVisibility = null;
        }

        public abstract int GetDisplayLevelForButton(ButtonInitializeData _buttonData);

        /// <summary>
        /// Maps a bar id to its live BarControl. SetupBarLayout fills it and ClearLayout empties
        /// it. GetBarById reads it for click routing and visibility changes.
        /// </summary>
        protected Dictionary<int, BarControl> m_LookupBars = new Dictionary<int, BarControl>();
        /// <summary>
        /// Maps a bar id to the visibility last set through SetBarVisible. SetupBarLayout reads it
        /// when bars are rebuilt, so a rebuilt bar keeps its shown or hidden state. Bars with no
        /// entry default to visible only for bar 0.
        /// </summary>
        private static Dictionary<int, bool> s_LastKnownBarVisibility;
        /// <summary>
        /// Maps a bar id to its ordered list of ten button entries: six unit slots at positions
        /// 0–5, then four tactical weapon slots at positions 6–9. The field is static, so every
        /// instance reads and writes the same setup.
        /// </summary>
        protected static Dictionary<int, System.Collections.Generic.List<ButtonInitializeData>> s_BarButtonSetup;

        public UnitBarWindow(UI _ui, string _sLayoutFile, EWindowLayer _eWindowLayer, string _sPostFix, EViewType _eViewType)
            : base(_ui, _sLayoutFile, _eWindowLayer, _sPostFix, true)
        {
            // The command point container is created with a node path under this window's Name, so
            // its proxies address children of this window.
            m_CommandPoints = new PointsContainerBottom(Name + ".CommandPoints", EResourceType.CommandPoints);

            // ReadSavedBarSetup uses this value to decide where the available buttons come from:
            // the player's unlocks or the running combat simulation.
            ViewType = _eViewType;

            // Eventhandlers
            EventHandlers[EventType.SizeChanged] = OnSizeChanged;

            // Runs last in the constructor and resets the static dictionaries shared by all bar
            // windows.
            OnCtor();
        }

        /// <summary>
        /// Set by any change that affects button flags or the selection. OnNextFrame clears it and
        /// calls UpdateLayout, at most once per frame.
        /// </summary>
        public bool Dirty { get; set; }

        public EViewType ViewType { get; private set; }

        #region resources from screen
        /// <summary>
        /// Screen-space centres of the two resource icons. Only OnSizeChanged updates them, so each
        /// stays Vector2.Zero until a size event for its panel arrives.
        /// </summary>
        private SyraLin.Math.Vector2 m_TacticalPointsIconScreenPosition = SyraLin.Math.Vector2.Zero;
        private SyraLin.Math.Vector2 m_CommandPointsIconScreenPosition = SyraLin.Math.Vector2.Zero;

        /// <summary>
        /// This method returns the screen position of the given resource type.
        /// Used by other windows for ui animations. E.g. when gaining a command point
        /// we animate a command point icon from the source to this returned position
        /// Could be zero if the window does not currently have a tactical bar.
        /// </summary>
        /// <param name="_eType"></param>
        /// <returns></returns>
        public SyraLin.Math.Vector2 GetResourceIconScreenPosition(EResourceType _eType)
        {
            // Only CommandPoints and TWResource have a tracked icon. Every other resource type
            // yields Vector2.Zero.
            if (_eType == EResourceType.CommandPoints)
            {
                return m_CommandPointsIconScreenPosition;
            }
            if (_eType == EResourceType.TWResource)
            {
                return m_TacticalPointsIconScreenPosition;
            }

            return SyraLin.Math.Vector2.Zero;
        }

        protected virtual void OnSizeChanged(EventProperties _eventProperties)
        {
            // The cast expects every SizeChanged event routed to this window to carry
            // WindowSizeEventData.
            Magma.NUI.Events.WindowSizeEventData e = (Magma.NUI.Events.WindowSizeEventData)_eventProperties.Data;
            // The node's local bounding rectangle is mapped through its node-to-screen matrix. The
            // stored centre is therefore in screen coordinates, however deeply the node is nested
            // or scaled.
            SyraLin.Math.BoundingRect rectScreen = Matrix3x2.TransformRect(e.NodeToScreenMatrix, e.BoundingRectLocal);

            // Size events from any other child are ignored; only the two resource panels update
            // the cached positions.
            if (_eventProperties.SourceName == "wndCommandPoints")
            {
                m_CommandPointsIconScreenPosition = rectScreen.Center;
            }
            else if (_eventProperties.SourceName == "wndTacticalPoints")
            {
                m_TacticalPointsIconScreenPosition = rectScreen.Center;
            }
        }
        #endregion

        #region buff handling
        /// <summary>
        /// Buff lists taken by reference from the story event manager. UpdateLayout treats null as
        /// "nothing buffed".
        /// </summary>
        protected System.Collections.Generic.List<EUnitType> m_aCurrentlyBuffedUnits = null;
        private System.Collections.Generic.List<ETacticalWeapon> m_aCurrentlyBuffedTacticalWeapons = null;

        /// <summary>
        /// Pulls the current buffed unit and tactical weapon lists, then marks the window dirty so
        /// UpdateLayout refreshes IsBoosted on every button next frame.
        /// </summary>
        protected void OnStoryEventChanged()
        {
            m_aCurrentlyBuffedUnits = Application.Instance.StoryEventManager.CurrentlyBuffedUnits;
            m_aCurrentlyBuffedTacticalWeapons = Application.Instance.StoryEventManager.CurrentlyBuffedTacticalWeapons;
            Dirty = true;
        }

        #endregion
        #region highlights

        private EUnitType[] m_aHighlightedUnitType = null; // used for highlighting by a stroy event
        /// <summary>
        /// Setting this marks the window dirty, so the next UpdateLayout marks unit buttons of
        /// these types as preferred targets. Null clears all such marks.
        /// </summary>
        public EUnitType[] HighlightedUnitTypes
        {
            get { return m_aHighlightedUnitType; }
            protected set
            {
                Dirty = true;
                m_aHighlightedUnitType = value;
            }
        }

        #endregion
        #region Setup & cleanup

        // cannot do it in closed
        // when switching from combat replay to Base there is no window to get messages from
        public virtual void Open()
        {
            // Open runs in a fixed order: click handling and buffs first, then the saved layout
            // and the bars, then the tactical display, the base window open, tactical visibility
            // and finally the command point display.
            ListenForEvents(true);
            OnStoryEventChanged(); //  we may have missed updates while window was closed
            ReorderDragButtonVisible = false;
            ReorderPreviewButtonVisible = false;
            // Writes the field directly, bypassing the HighlightedUnitTypes setter. Dirty is set a
            // few lines below anyway.
            m_aHighlightedUnitType = null; // not highlight at open

            // Must run before InitializeLayout. It rebuilds s_BarButtonSetup from the player's
            // saved layout, and SetupBarLayout keeps and merges into that setup only when it is
            // non-empty.
            ReadSavedBarSetup();

            InitializeLayout();
            Dirty = true;
            // Shows the tactical points as 0 of 100 with no segments, so the label reads 0 and all
            // four sliders sit at 0 percent until real values are sent.
            UpdateTacticalDisplay(0, 100, false);
            m_CommandPoints.PendingServerCallback = false; // avoid odd interaction
            Open(false);
            Init();
            // Registers this window and its name with the tooltip manager. Close clears the open
            // flag but leaves the stored name as it is.
            ResourceTooltipManager.UnitBarWindowOpen = true;
            ResourceTooltipManager.UnitBarWindowName = Name;
            m_CommandPoints.Update(false, false);
        }

        public virtual void Init()
        {
            // Sends one batched proxy update that applies SetTacticalVisibility with the factory
            // of that update.
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                SetTacticalVisibility(factory);
            });
        }

        public virtual void Close()
        {
            // Detaches click handling first, so no click is routed to bars while they are being
            // cleared below.
            ListenForEvents(false);

            // The selection is cleared through the setter, so ShowPreferedTargets and
            // OnSelectedButtonChanged run while the bars still exist.
            SelectedButton = null;

            // Clears every BarControl and empties m_LookupBars. s_BarButtonSetup is left
            // untouched.
            ClearLayout();
            Close(false);
            ResourceTooltipManager.UnitBarWindowOpen = false;
        }

        protected virtual void ListenForEvents(bool _bListen)
        {
            // Only the ControlClicked handler is toggled. The SizeChanged handler set in the
            // constructor stays attached while the window is closed.
            if (_bListen)
            {
                EventHandlers[EventType.ControlClicked] = OnControlClicked;
                return;
            }
            EventHandlers[EventType.ControlClicked] = null;
        }

        /// <summary>
        /// Rebuilds s_BarButtonSetup from the Base64 AttackUnitLayout in the player's client
        /// config. The dictionary is replaced before any early return, so with no player, no saved
        /// layout or an invalid layout it ends up empty, and SetupBarLayout then uses its default
        /// arrangement. A saved button whose unit or weapon is unavailable in the current view
        /// becomes an empty reorder frame rather than being dropped, so later buttons keep their
        /// saved positions.
        /// </summary>
        private void ReadSavedBarSetup()
        {
            s_BarButtonSetup = new Dictionary<int, System.Collections.Generic.List<ButtonInitializeData>>();

            IPlayer player = DataManager.OwnPlayer;
            if (player == null)
            {
                return;
            }

            string sSavedLayout = player.ClientConfig.AttackUnitLayout;
            if (string.IsNullOrEmpty(sSavedLayout))
            {
                return;
            }

            // collect what is available, saved buttons for anything else become empty frames
            System.Collections.Generic.List<EUnitType> aAvailableUnits = new System.Collections.Generic.List<EUnitType>();
            System.Collections.Generic.List<ETacticalWeapon> aAvailableTWs = new System.Collections.Generic.List<ETacticalWeapon>();
            // In Base, the available items are the player's unlocked offense units and tactical
            // weapons. In Combat, they are the units in the simulation's attacker slots and the
            // weapons in its setup. Any other view type leaves both lists empty, which turns every
            // saved unit and weapon into a frame.
            switch (ViewType)
            {
                case EViewType.Base:
                    foreach (MDUnit unit in player.GetAllUnlockedOffenseUnits())
                    {
                        aAvailableUnits.Add(unit.Id);
                    }
                    foreach (MDTacticalWeapon tacticalWeapon in player.GetAllUnlockedTacticalWeapons())
                    {
                        aAvailableTWs.Add(tacticalWeapon.Id);
                    }
                    break;
                case EViewType.Combat:
                    // Expects the owning UI to be a CombatUI whenever ViewType is Combat. While no
                    // simulation exists, both lists stay empty.
                    CombatSimulation simulation = ((CombatUI)UI).View.CombatController.Simulation;
                    if (simulation != null)
                    {
                        foreach (KeyValuePair<int, CombatUnitSlot> slot in simulation.AttackerSlots)
                        {
                            aAvailableUnits.Add((EUnitType)slot.Value.MDUnitId);
                        }
                        foreach (CombatTacticalWeaponSlot slot in simulation.Setup.TacticalWeapons)
                        {
                            aAvailableTWs.Add((ETacticalWeapon)slot.WeaponId);
                        }
                    }
                    break;
            }

            // every button takes 3 bytes (type, id high byte, id low byte), every bar holds 10 buttons
            byte[] aSavedData = Convert.FromBase64String(sSavedLayout);
            // Counts whole bars of 30 bytes, with a minimum of one. For example, 60 bytes give 2
            // bars, and 12 bytes give 0 whole bars, raised to 1, holding four buttons.
            int iNumBars = Math.Max(1, aSavedData.Length / 3 / 10);
            for (int iBar = 0; iBar < iNumBars; ++iBar)
            {
                s_BarButtonSetup[iBar] = new System.Collections.Generic.List<ButtonInitializeData>();
            }

            int iBarId = 0;
            int iButtonPosition = 0;
            // Walks the data in 3-byte records. The button position advances with each record and
            // wraps from 9 back to 0 while the bar id moves on to the next bar.
            for (int iOffset = 0; iOffset < aSavedData.Length; iOffset += 3)
            {
                EUnitBarButtonItemType eType = (EUnitBarButtonItemType)aSavedData[iOffset];
                // The id is big-endian over the last two bytes of the record: bytes 0x01 and 0x2C
                // give 0x012C, which is 300.
                int iMDId = aSavedData[iOffset + 1] << 8 | aSavedData[iOffset + 2];

                // Only Unit and TacticalWeapon records are checked against the available lists.
                // Other record types, including saved frames, pass through unchanged.
                switch (eType)
                {
                    case EUnitBarButtonItemType.Unit:
                        if (!aAvailableUnits.Contains((EUnitType)iMDId))
                        {
                            eType = EUnitBarButtonItemType.ReorderButtonFrame;
                        }
                        break;
                    case EUnitBarButtonItemType.TacticalWeapon:
                        if (!aAvailableTWs.Contains((ETacticalWeapon)iMDId))
                        {
                            eType = EUnitBarButtonItemType.ReorderButtonFrame;
                        }
                        break;
                }

                // Frames may sit anywhere, but a unit must be at position 0–5 and a weapon at 6 or
                // higher. One misplaced record throws away the whole saved layout, not just that
                // button.
                if (eType != EUnitBarButtonItemType.ReorderButtonFrame && !IsButtonPlacementValid(iButtonPosition, eType))
                {
                    // invalid saved layout, fall back to the default layout
                    s_BarButtonSetup = new Dictionary<int, System.Collections.Generic.List<ButtonInitializeData>>();
                    return;
                }

                // Each entry carries the bar id and position it was read at, alongside its type
                // and id.
                s_BarButtonSetup[iBarId].Add(new ButtonInitializeData() { eType = eType, iMDId = iMDId, iBarId = iBarId, iButtonPosition = iButtonPosition });

                ++iButtonPosition;
                if (iButtonPosition >= 10)
                {
                    ++iBarId;
                    iButtonPosition = 0;
                }
            }
        }
        #endregion

        public override void OnUIUpdateTick()
        {
            m_CommandPoints.OnUIUpdateTick();

            base.OnUIUpdateTick();

        }

        public override void OnNextFrame(float _fDeltaTime)
        {
            // Forwards the frame to the command point container before the dirty check, so its
            // animations advance even on frames that redraw nothing.
            m_CommandPoints.OnNextFrame(_fDeltaTime);

            // Dirty is cleared before UpdateLayout runs, so anything that marks the window dirty
            // during the update is handled on the following frame instead of being lost.
            if (Dirty)
            {
                Dirty = false;
                UpdateLayout();
            }
            base.OnNextFrame(_fDeltaTime);
        }

        public void SetCompactMode(bool _bCompact)
        {
            // Compact mode sets the points switch to index 1 and pulls the whole window down 20
            // scaled points through a negative bottom margin. Normal mode restores index 0 and a
            // zero margin.
            Magma.NUI.NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
            {
                SwitchProxy swtPointsCompactMode = _factory.Create<SwitchProxy>(Name, "@swtPointsCompactMode");
                swtPointsCompactMode.CurrentIndex = _bCompact ? 1 : 0;

                WindowProxy windowProxy = _factory.Create<WindowProxy>(Name + "@");
                float fMarginBottom = _bCompact ? 20.0f : 0.0f;
                windowProxy.MarginBottom = new Measure() { Unit = Magma.NUI.Unit.ScaledPoint, Count = -fMarginBottom };

            });

        }

        public void SetNoSelection()
        {
            SelectedButton = null;
        }

        public void PlayDisableAnimation()
        {
            // The disable animation starts the bar's Custom0 begin track and queues its end track.
            // PlayEnableAnimation starts directly on that end track with nothing queued after it.
            Magma.NUI.NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
            {
                AnimationProxy aniBarEnterLeave = _factory.Create<AnimationProxy>(Name, "aniBar@");
                aniBarEnterLeave.CurrentState = new AnimationProxy.State()
                {
                    StartTrack = EAnimationTrack.Custom0Begin,
                    NextTrack = EAnimationTrack.Custom0End
                };
            });
        }

        public void PlayEnableAnimation()
        {
            Magma.NUI.NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
            {
                AnimationProxy aniBarEnterLeave = _factory.Create<AnimationProxy>(Name, "aniBar@");
                aniBarEnterLeave.CurrentState = new AnimationProxy.State()
                {
                    StartTrack = EAnimationTrack.Custom0End,
                    NextTrack = EAnimationTrack.None
                };
            });
        }

        #region tactical display

        /// <summary>
        /// Updates the tactical points label, four sliders and the segmented divider. A total of 0
        /// is replaced by the current points, so 4 points of 0 shows 100 percent and 0 of 0 shows
        /// 0. With _bWithBars set, one segment is drawn per 5 points of total, rounded up: a total
        /// of 12 gives 3 segments. Without it, no segments are drawn.
        /// </summary>
        protected void UpdateTacticalDisplay(int _iTWPoints, int _iTWPointsTotal, bool _bWithBars = true)
        {
            if (_iTWPointsTotal == 0)
            {
                _iTWPointsTotal = _iTWPoints;
            }
            int iNewSegments = (_bWithBars) ? (int)System.Math.Ceiling((double)_iTWPointsTotal / 5d) : 0;


            Magma.NUI.NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                // update label
                LabelProxy lblPoints = factory.Create<LabelProxy>(Name + "@TacticalPoints.lblPoints");
                lblPoints.Text = _iTWPoints.ToString();

                // update sliders
                int iValue = 0;
                if (_iTWPointsTotal > 0)
                {
                    // Integer arithmetic truncates and the result is capped at 100: 7 of 20 gives
                    // 35, 1 of 3 gives 33, and 30 of 20 gives 100.
                    iValue = System.Math.Min((_iTWPoints * 100 / _iTWPointsTotal), 100);
                }
                SliderProxy sldPoints = factory.Create<SliderProxy>(Name + "@TacticalPoints.sldPoints");
                sldPoints.Value = iValue;

                sldPoints = factory.Create<SliderProxy>(Name + "@TacticalPoints.sldIntermediate");
                sldPoints.Value = iValue;

                sldPoints = factory.Create<SliderProxy>(Name + "@TacticalPoints.sldPointsOverGlow");
                sldPoints.Value = iValue;

                sldPoints = factory.Create<SliderProxy>(Name + "@TacticalPoints.sldStorage");
                sldPoints.Value = iValue;


                // Hide/Show segments and lines
                if (iNewSegments != m_iNumTacticalSegments)
                {
                    m_iNumTacticalSegments = iNewSegments;
                    // rebuild list dynamically

                    System.Collections.Generic.List<Magma.NUI.ListBoxChild> aListBoxChildren = new System.Collections.Generic.List<Magma.NUI.ListBoxChild>();
                    for (int i = 0; i < m_iNumTacticalSegments; ++i)
                    {
                        // Each child uses the PointsContainerBottomSegment template and is named
                        // Line0, Line1 and so on; the switch path below addresses the last of
                        // these names.
                        aListBoxChildren.Add(new Magma.NUI.ListBoxChild("PointsContainerBottomSegment", "Line" + i.ToString()));

                    }
                    ListBoxProxy lstDivider = factory.Create<ListBoxProxy>(Name + ".TacticalPoints@lstDivider");
                    lstDivider.Children = aListBoxChildren;

                    // hide last lien
                    SwitchProxy swtLineReduction = factory.Create<SwitchProxy>(Name + "@TacticalPoints.lstDivider.Line" + (m_iNumTacticalSegments - 1).ToString() + ".swtSegmentLine");
                    // Only the last segment's line is switched; the earlier lines keep whatever
                    // index their template gives them.
                    swtLineReduction.CurrentIndex = 1; // = transparent

                }

            });
        }

        /// <summary>
        /// Sets the tactical panel switch to index 0 only when the own player exists and has at
        /// least one unlocked tactical weapon, and to index 1 otherwise. The panel's button switch
        /// is always set to index 3. This method sends no update of its own; it writes through the
        /// factory of an enclosing SendUpdate.
        /// </summary>
        protected void SetTacticalVisibility(Magma.NUI.Proxy.ProxyFactory _factory)
        {
            bool bIsCommander = Frontend.Data.DataManager.OwnPlayer != null && Frontend.Data.DataManager.OwnPlayer.GetAllUnlockedTacticalWeapons().Count > 0;
            SwitchProxy swtTacticalVisible = _factory.Create<SwitchProxy>(Name + "@swtTacticalVisible");
            swtTacticalVisible.CurrentIndex = bIsCommander ? 0 : 1;

            SwitchProxy swtTacticalDisabledVisible = _factory.Create<SwitchProxy>(Name + "@TacticalPoints" + ".swtButton");
            swtTacticalDisabledVisible.CurrentIndex = 3;
        }
        #endregion
        #region command points

        /// <summary>
        /// Command point display and production state. The tactical preview paths also use it to
        /// reset its slider values.
        /// </summary>
        protected PointsContainerBottom m_CommandPoints;

        public void PlayCommandPointsCollectEffect()
        {
            // Both collect effects start track Custom1Begin and both gain effects start
            // Custom0Begin, each on the command point or tactical point animation node.
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                AnimationProxy aniCommandPoints = factory.Create<AnimationProxy>(Name + ".aniCommandPoints@");
                aniCommandPoints.CurrentState = new AnimationProxy.State() { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom1Begin };
            });
        }

        public void PlayCommandPointsGainEffect()
        {
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                AnimationProxy aniCommandPoints = factory.Create<AnimationProxy>(Name + ".aniCommandPoints@");
                aniCommandPoints.CurrentState = new AnimationProxy.State() { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };
            });
        }

        public void PlayTacticalWeaponPointsCollectEffect()
        {
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                AnimationProxy aniTacticalPoints = factory.Create<AnimationProxy>(Name + ".aniTacticalPoints@");
                aniTacticalPoints.CurrentState = new AnimationProxy.State() { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom1Begin };
            });
        }

        public void PlayTacticalWeaponPointsGainEffect()
        {
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                AnimationProxy aniTacticalPoints = factory.Create<AnimationProxy>(Name + ".aniTacticalPoints@");
                aniTacticalPoints.CurrentState = new AnimationProxy.State() { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom0Begin };
            });
        }

        #endregion
        #region selected button

        #region others

        /// <summary>
        /// Returns the unique ID of the currently selected UnitBarButton control
        /// Can be queried even for compare windows. Check BarType for this.
        /// </summary>
        public int SelectedButtonItemId
        {
            get {
                // -1 stands for "no selection". UpdateLayout compares this value with each
                // button's LayoutItemId.
                int iId = -1;
                if (SelectedButton != null)
                {
                    iId = SelectedButton.LayoutItemId;
                }
                return iId;
            }

        }

        public EUnitBarButtonItemType SelectedButtonItemType
        {
            get
            {
                // None is returned when nothing is selected, paired with the -1 id of
                // SelectedButtonItemId.
                EUnitBarButtonItemType type = EUnitBarButtonItemType.None;
                if (SelectedButton != null)
                {
                    type = SelectedButton.Type;
                }
                return type;
            }

        }
        #endregion
        #region button selection

        private UnitBarButtonBaseClass m_SelectedButton = null;
        /// <summary>
        /// Makes sure that the changed via this are also announced.
        /// If no unit button is selected, this should return null
        /// SelectedItemType distinguishes rawtype
        /// </summary>
        protected UnitBarButtonBaseClass SelectedButton
        {
            get { return m_SelectedButton; }
            // Assigning the reference already held does nothing. Otherwise the new button is
            // stored first, so ShowPreferedTargets and OnSelectedButtonChanged both see the new
            // selection. The window is also marked dirty so toggle states are redrawn.
            set
            {
                if (m_SelectedButton == value)
                {
                    return;
                }
                m_SelectedButton = value;
                ShowPreferedTargets();
                Dirty = true;
                OnSelectedButtonChanged();
            }
        }

        /// <summary>
        /// Empty hooks. The base window shows no preferred targets and reacts to no selection
        /// change; subclasses fill these in.
        /// </summary>
        protected virtual void OnSelectedButtonChanged()
        {
        }

        protected virtual void ShowPreferedTargets()
        {
        }

        #endregion
        #region button event handling

        protected virtual void OnControlClicked(EventProperties _eventProperties)
        {
            // Any click on this window first clears the main UI's inventory-open flag, whether or
            // not the click reaches a bar button.
            Application.Instance.MainUI.InventoryWindowIsOpen = false;

            bool handled = false;
            // Fixed named controls are handled here and stop further processing. Clicks on
            // anything else are treated as possible bar buttons.
            switch (_eventProperties.SourceName)
            {
                // The show and hide controls always act on bar 1. If that bar does not exist,
                // SetBarVisible does nothing.
                case "btnShowSecondBar": SetBarVisible(1, true); handled = true; break;
                case "btnHideSecondBar": SetBarVisible(1, false); handled = true; break;
                case "btnSpeedUp":
                // Both production controls are passed on together with a flag telling whether the
                // click came from a path containing SupportPoints.
                case "btnStartProduction": OnMilitaryButtonClicked(_eventProperties.SourceName, _eventProperties.SourcePath.Contains("SupportPoints")); handled = true; break;
                case "btnSlideOutWindow":
                    // The slide-out control toggles the text tooltip of whichever resource panel
                    // contains it, judged by the source path. A slide-out in neither panel is
                    // still counted as handled.
                    if (_eventProperties.SourcePath.Contains("CommandPoints")) { ResourceTooltipManager.HandleTextToolTipClick(@".CommandPoints.PointsToolTip"); }
                    else if (_eventProperties.SourcePath.Contains("TacticalPoints")) { ResourceTooltipManager.HandleTextToolTipClick(@".TacticalPoints.PointsToolTip"); }
                    handled = true;
                    break;
                default: break;
            }

            if (handled)
            {
                return;
            }

            // Yields null when the click carries no valid bar:position tag, for example on a
            // frame-free area of the window.
            UnitBarButtonBaseClass clickedButton = GetButtonFromEvent(_eventProperties);

            // Clicking a different button changes the selection. The clicked button is kept only
            // if CanExecuteButtonCombatInteraction allows it, and in that case the combat view is
            // told about the interaction before the selection is stored. Otherwise the selection
            // becomes null. With the base check returning false, the base window always ends up
            // with no selection here.
            if (SelectedButton != clickedButton)
            {
                UnitBarButtonBaseClass focus = null;
                if (CanExecuteButtonCombatInteraction(clickedButton))
                {
                    focus = clickedButton;
                    // The cast expects any subclass that allows combat interaction to be hosted by
                    // a CombatUI.
                    CombatUI ui = (CombatUI)UI;
                    ui.View.OnCombatAttackerInteraction(clickedButton.Type, clickedButton.LayoutItemId, false);
                }
                SelectedButton = focus;
                Application.Instance.PlaySoundOnce(AudioEvents.ui_combat_select_new_card);
            }
            else
            {
                // Reached when the clicked button is the one already selected, including a
                // non-button click while nothing is selected. The selection is kept and preferred
                // targets are shown again.
                Application.Instance.PlaySoundOnce(AudioEvents.ui_combat_select_same_card);
                ShowPreferedTargets();
            }
        }

        private void OnMilitaryButtonClicked(string _sourceName, bool _bIsDefense)
        {
            switch (_sourceName)
            {
                // Both production actions are forwarded to the command point container with a null
                // argument.
                case "btnSpeedUp": m_CommandPoints.FinishProduction(null); break;
                case "btnStartProduction": m_CommandPoints.StartProduction(null); break;
            }
        }

        /// <summary>
        /// Overwritten by specialized classes
        /// </summary>
        /// <param name="_button"></param>
        /// <returns></returns>
        virtual protected bool CanExecuteButtonCombatInteraction(UnitBarButtonBaseClass _button)
        {
            // Because this returns false, OnControlClicked never keeps a clicked button selected
            // unless a subclass overrides it.
            return false; // default: no interaction has to be executed
        }
        #endregion

        #region get object by layout path

        /// <summary>
        /// Determines which button has been clicked
        /// </summary>
        /// <param name="_eventProperties"></param>
        /// <returns></returns>
        protected UnitBarButtonBaseClass GetButtonFromEvent(EventProperties _eventProperties)
        {
            UnitBarButtonBaseClass selectedButton = null;
            // SourceTag must be two integers separated by a colon, bar id first: "1:4" looks up
            // bar 1 and asks it for the button at position 4. Tags with another number of parts,
            // or with a part that does not parse, yield null.
            if (!string.IsNullOrEmpty(_eventProperties.SourceTag))
            {
                System.String[] sSourcetags = _eventProperties.SourceTag.Split(':');
                if (sSourcetags.Length == 2)
                {
                    int iBarId = 0;
                    int iButtonPosition = 0;
                    if (System.Int32.TryParse(sSourcetags[0], out iBarId) && System.Int32.TryParse(sSourcetags[1], out iButtonPosition))
                    {
                        BarControl barControl = GetBarById(iBarId);
                        return barControl.GetButtonByPosition(iButtonPosition);
                    }
                }
            }

            return selectedButton;
        }

        /// <summary>
        /// Returns null for any bar id not present in m_LookupBars.
        /// </summary>
        protected BarControl GetBarById(int _iBarId)
        {
            BarControl barControl;
            if (m_LookupBars.TryGetValue(_iBarId, out barControl))
            {
                return barControl;
            }
            return null;
        }

        #endregion
        #endregion

        #region bars (tactical/military)

        /// <summary>
        /// Hide or show a bar
        /// </summary>
        /// <param name="_iBarId"></param>
        /// <param name="_bVisible"></param>
        protected void SetBarVisible(int _iBarId, bool _bVisible)
        {
            // Does nothing when the bar does not exist. Otherwise it sets the bar's visibility,
            // remembers it in s_LastKnownBarVisibility and then notifies OnBarVisibilityChanged.
            BarControl barControl = GetBarById(_iBarId);
            if (barControl !=  null) {
                barControl.Visibility = _bVisible ? BarControl.EBarVisibility.Visible : BarControl.EBarVisibility.Hidden;
                s_LastKnownBarVisibility[_iBarId] = _bVisible;

                OnBarVisibilityChanged(_iBarId);
            }
        }
       
        protected virtual void OnBarVisibilityChanged(int _iBarId)
        {
            // Only bar 1 is tied to the second-bar toggle button. A visible bar sets the toggle to
            // its Show state; anything else sets it to Hide.
            if (_iBarId == 1)
            {
                BarControl barControl = GetBarById(_iBarId);
                if (barControl != null)
                {
                    SetShowSecondBarButtonState(barControl.Visibility == BarControl.EBarVisibility.Visible ? EShowSecondBarButtonState.Show : EShowSecondBarButtonState.Hide);
                }
            }
        }

        protected bool IsEventTargetInWindow(EventProperties _eventProperties)
        {
            // A click counts as inside only when its target path begins with this window's Name.
            // An empty or null path counts as outside.
            if (String.IsNullOrEmpty(_eventProperties.TargetPath))
            {
                return false;
            }

            return _eventProperties.TargetPath.StartsWith(Name);
        }
        #endregion

        #region button

        protected virtual void InitializeLayout()
        {
            
        }

        protected void ClearLayout()
        {
            // Each BarControl clears itself before the lookup is emptied, so no bar leaves the
            // dictionary without its Clear call.
            foreach (var a in m_LookupBars)
            {
                a.Value.Clear();
            }
            m_LookupBars.Clear();
        }

        protected int TotalNumButtons
        {
            get
            {
                // Sums the live button counts of all bars in m_LookupBars. The result is 0 after
                // ClearLayout.
                int iNumButtons = 0;
                foreach (var a in m_LookupBars)
                {
                    iNumButtons += a.Value.Buttons.Count;
                }
                return iNumButtons;
            }
        }
        
        #endregion

        #region Animations and Costs

        #region Predefined Effect Methods

        /// <summary>
        /// Previews spending _iPointsToDisplay. The overglow slider shows the current amount, the
        /// main slider shows what is left after spending, and then the overglow animation starts.
        /// Example: storage 10, amount 6 and cost 2 give overglow 60 and points 40. For command
        /// points, the amount comes from the simulation in combat and from the container elsewhere,
        /// and nothing is shown while producing or at an amount of zero or less.
        /// </summary>
        public void PlayPointsReviewEffect(int _iPointsToDisplay, bool _bIsCommandPoint)
        {
            // When the Version.UseOldVersion flag is set, the whole preview is handled by
            // PlayPointsReviewEffectOld instead.
            if (Version.UseOldVersion)
            {
                PlayPointsReviewEffectOld(_iPointsToDisplay, _bIsCommandPoint);
                return;
            }

            double fStorage;
            double fAmount;
            string sBasePath;
            if (_bIsCommandPoint)
            {
                // Reads the storage limit from DataManager.OwnPlayer, so a command point preview
                // expects the own player to be set.
                fStorage = DataManager.OwnPlayer.CommandPointResourceMaxStorage;
                if (Application.Instance.CurrentViewType == EViewType.Combat)
                {
                    fAmount = Application.Instance.CombatView.CombatController.Simulation.CommandPoints;
                }
                else
                {
                    fAmount = m_CommandPoints.Value;
                }
                sBasePath = Name + @".CommandPoints";
                if (m_CommandPoints.IsProducing || fAmount <= 0)
                {
                    return;
                }
            }
            else
            {
                // A tactical preview first resets the command point sliders, so only one resource
                // shows a pending cost at a time.
                Magma.NUI.NuiManager.Instance.SendUpdate(factory => { m_CommandPoints.ResetValues(factory); });
                if (Application.Instance.CurrentViewType == EViewType.Combat)
                {
                    fStorage = Application.Instance.CombatView.CombatController.Simulation.TacticalWeaponResourceTotal;
                    fAmount = Application.Instance.CombatView.CombatController.Simulation.TacticalWeaponResourceAmount;
                    // Raising storage to at least 5 keeps the divisor nonzero. With 0 storage and
                    // 3 points, the overglow shows 3 * 100 / 5 = 60 percent.
                    if (fStorage < 5)
                    {
                        fStorage = 5; //in combat we may have 0 storage until end turn. This crashes. This is a hack fix.
                    }
                    sBasePath = Name + @".TacticalPoints";
                }
                else
                {
                    return; //tac was not turned on in combat
                }
            }
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                SliderProxy sldPointsAdd = factory.Create<SliderProxy>(sBasePath + "@sldPointsOverGlow");
                // Casting to int truncates toward zero and Min caps both values at 100 when the
                // amount exceeds storage.
                sldPointsAdd.Value = Math.Min((int)((fAmount                      ) * 100d / fStorage), 100);
                sldPointsAdd = factory.Create<SliderProxy>(sBasePath + "@sldPoints");
                sldPointsAdd.Value = Math.Min((int)((fAmount - _iPointsToDisplay) * 100d / fStorage), 100);

                AnimationProxy animationPoints = factory.Create<AnimationProxy>(sBasePath + "@aniPointsOverGlow");
                animationPoints.CurrentState = new AnimationProxy.State() { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom1Begin };
            });
        }

        /// <summary>
        /// Same preview as PlayPointsReviewEffect with these differences. Command points are the
        /// container value plus the combat view's fake command point amount, read whatever the
        /// current view is. A zero amount is not skipped; only production stops the preview.
        /// </summary>
        public void PlayPointsReviewEffectOld(int _iPointsToDisplay, bool _bIsCommandPoint)
        {
            double fStorage;
            double fAmount;
            string sBasePath;
            if (_bIsCommandPoint)
            {
                fStorage = DataManager.OwnPlayer.CommandPointResourceMaxStorage;
                //smooth out: value - changed after end turn:
                fAmount = m_CommandPoints.Value + Application.Instance.CombatView.GetFakeResourceAmount(EResourceType.CommandPoints);
                sBasePath = Name + @".CommandPoints";
                if (m_CommandPoints.IsProducing)
                {
                    return;
                }
            }
            else
            {
                Magma.NUI.NuiManager.Instance.SendUpdate(factory => { m_CommandPoints.ResetValues(factory); });
                if (Application.Instance.CurrentViewType == EViewType.Combat)
                {
                    fStorage = Application.Instance.CombatView.CombatController.Simulation.TacticalWeaponResourceTotal;
                    fAmount = Application.Instance.CombatView.CombatController.Simulation.TacticalWeaponResourceAmount;
                    if (fStorage < 5)
                    {
                        fStorage = 5; //in combat we may have 0 storage until end turn
                    }
                    sBasePath = Name + @".TacticalPoints";
                }
                else
                {
                    return; //tac was not turned on in combat
                }
            }
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                SliderProxy sldPointsOverGlow = factory.Create<SliderProxy>(sBasePath + "@sldPointsOverGlow");
                sldPointsOverGlow.Value = Math.Min((int)(fAmount * 100d / fStorage), 100);
                SliderProxy sldPointsLeft = factory.Create<SliderProxy>(sBasePath + "@sldPoints");
                sldPointsLeft.Value = Math.Min((int)((fAmount - _iPointsToDisplay) * 100d / fStorage), 100);

                AnimationProxy aniOverGlow = factory.Create<AnimationProxy>(sBasePath + "@aniPointsOverGlow");
                aniOverGlow.CurrentState = new AnimationProxy.State() { StartTrack = EAnimationTrack.None, NextTrack = EAnimationTrack.Custom1Begin };
            });
        }

        #endregion
        #region Support assistance

        /// <summary>
        /// Units may go to positions 0–5 and tactical weapons to position 6 or higher. Every other
        /// type, frames included, is reported invalid, which is why ReadSavedBarSetup checks frames
        /// separately. Position 5 accepts only a unit and position 6 only a weapon.
        /// </summary>
        protected bool IsButtonPlacementValid(int _iTargetButtonPosition, EUnitBarButtonItemType _eSourceButtonType)
        {
            bool bValid = false;
            switch (_eSourceButtonType)
            {
                case EUnitBarButtonItemType.Unit:
                {
                    bValid = (_iTargetButtonPosition <= 5);
                    break;
                }                
                case EUnitBarButtonItemType.TacticalWeapon:
                {
                    bValid = (_iTargetButtonPosition >= 6);
                    break;
                }
            }

            return bValid;
        }
        #endregion

        #region Layout creation

        /// <summary>
        /// Builds the on-screen bars from queues of unit and weapon button data, six unit slots and
        /// four weapon slots per bar. The bar count is the larger of units/6 and weapons/4, each
        /// rounded up: 8 units and 3 weapons need max(2, 1) = 2 bars. With an empty
        /// s_BarButtonSetup it lays buttons out in queue order. Otherwise it keeps the existing
        /// arrangement, adds any missing bars and places only units and weapons not already
        /// present.
        /// </summary>
        protected void SetupBarLayout(Queue<ButtonInitializeData> _aUnitButtonData, Queue<ButtonInitializeData> _aTWButtonData)
        {
            // The Version.UseOldVersion flag hands the whole build to SetupBarLayoutOld.
            if (Version.UseOldVersion)
            {
                SetupBarLayoutOld(_aUnitButtonData, _aTWButtonData);
                return;
            }

            int iBarMaxUnits = 6;
            int iBarMaxTWs = 4;

            double dNeededBarsForUnits = Math.Ceiling((double)_aUnitButtonData.Count / (double)iBarMaxUnits);
            double dNeededBarsForTws = Math.Ceiling((double)_aTWButtonData.Count / (double)iBarMaxTWs);
            int iNeededBars = (int)Math.Max(dNeededBarsForUnits, dNeededBarsForTws);

            // The default path dequeues from the caller's queues, so they are shortened or emptied
            // when it returns.
            if (s_BarButtonSetup.Count == 0)
            {
                for (int iCurrentBar = 0; iCurrentBar < iNeededBars; ++iCurrentBar)
                {
                    int iUnitsAdded = 0;
                    System.Collections.Generic.List<ButtonInitializeData> aButtonData = new System.Collections.Generic.List<ButtonInitializeData>();

                    // Takes up to six units for this bar. Any shortfall is padded with frames
                    // below, so the unit part is always six entries long.
                    while (_aUnitButtonData.Count() > 0 && iUnitsAdded < iBarMaxUnits)
                    {
                        aButtonData.Add(_aUnitButtonData.Dequeue());
                        ++iUnitsAdded;
                    }
                    aButtonData.Reverse();

                    for (; iUnitsAdded < iBarMaxUnits; ++iUnitsAdded)
                    {
                        // Padding frames are created with no id, bar id or position set.
                        aButtonData.Add(new ButtonInitializeData() { eType = EUnitBarButtonItemType.ReorderButtonFrame });
                    }

                    iUnitsAdded = 0;
                    System.Collections.Generic.List<ButtonInitializeData> aButtonDataTWs = new System.Collections.Generic.List<ButtonInitializeData>();
                    // Up to four weapons follow in queue order, padded to four with frames, which
                    // makes a ten-entry bar.
                    while (_aTWButtonData.Count() > 0 && iUnitsAdded < iBarMaxTWs)
                    {
                        aButtonDataTWs.Add(_aTWButtonData.Dequeue());
                        ++iUnitsAdded;
                    }                    

                    for (; iUnitsAdded < iBarMaxTWs; ++iUnitsAdded)
                    {
                        aButtonDataTWs.Add(new ButtonInitializeData() { eType = EUnitBarButtonItemType.ReorderButtonFrame });
                    }

                    aButtonData.Reverse(); // reverse unit values, because they will be read from right to left. but we do not reverse tw values
                    // append to unit values
                    aButtonData.AddRange(aButtonDataTWs);

                    BarControl barControl = new BarControl(this, iCurrentBar); // hardcoded for now

                    // The same list object becomes both the content of the bar's list box and this
                    // bar's entry in the shared setup.
                    barControl.CreateButtonListBox(aButtonData);
                    s_BarButtonSetup[iCurrentBar] = aButtonData;
                    // The bar must be in m_LookupBars before SetBarVisible runs. SetBarVisible
                    // finds the bar through GetBarById and would otherwise do nothing.
                    m_LookupBars[iCurrentBar] = barControl;
                    
                    bool bVisibleBar;
                    // A remembered visibility takes priority; without one, only bar 0 is shown.
                    if (!s_LastKnownBarVisibility.TryGetValue(iCurrentBar, out bVisibleBar))
                    {
                        bVisibleBar = (iCurrentBar == 0); // default: only visible first bar
                    }
                    SetBarVisible(iCurrentBar, bVisibleBar);
                }
                return;
            }

            // s_BarButtonSetup is not empty, we use the old setup
            // check that every bar has its ButtonData list
            // create a default bar, if it is missing
            for (int iCurrentBar = 0; iCurrentBar < iNeededBars; ++iCurrentBar)
            {
                // Missing bars up to the needed count are added as ten frames, each carrying its
                // bar id and position. Bars already present are kept, even beyond the needed
                // count.
                if (!s_BarButtonSetup.ContainsKey(iCurrentBar))
                {
                    System.Collections.Generic.List<ButtonInitializeData> aButtonData = new System.Collections.Generic.List<ButtonInitializeData>();
                    for (int idxButton = 0; idxButton < iBarMaxUnits + iBarMaxTWs; idxButton++)
                    {
                        aButtonData.Add(new ButtonInitializeData() { eType = EUnitBarButtonItemType.ReorderButtonFrame, iBarId = iCurrentBar, iButtonPosition = idxButton });
                    }
                    s_BarButtonSetup[iCurrentBar] = aButtonData;
                }
            }

            System.Collections.Generic.Queue<ButtonInitializeData> aUnitButtonsToAdd = new System.Collections.Generic.Queue<ButtonInitializeData>();
            // Collects units from the queue whose id is not already on any bar as a Unit entry.
            // The caller's queue is only enumerated here, never dequeued.
            foreach (ButtonInitializeData unit in _aUnitButtonData)
            {
                bool bFound = false;

                foreach (var a1 in s_BarButtonSetup)
                {
                    System.Collections.Generic.List<ButtonInitializeData> aButtonSetup = a1.Value;
                    if (aButtonSetup.Count(q => q.eType == EUnitBarButtonItemType.Unit && q.iMDId == unit.iMDId) != 0)
                    {
                        bFound = true;
                        break;
                    }
                }

                if (!bFound)
                {
                    aUnitButtonsToAdd.Enqueue(unit);
                }
            }

            int iNextBarIndex = 0;
            // Places missing units starting at bar 0. The loop moves to the next bar only after a
            // pass that adds nothing to the current one.
            while (aUnitButtonsToAdd.Count() > 0)
            {
                bool bOnlyUnits = false; // hardcoded
                bool bEpsilonBar = false;

                // A bar whose slot 0 is a frame while slot 5 holds something takes units by
                // shifting: the frame at 0 is removed and the new unit is inserted at 5. The unit
                // part [F,A,B,C,D,E] becomes [A,B,C,D,E,new], and the list stays ten entries long
                // with the weapons untouched.
                if (s_BarButtonSetup[iNextBarIndex][0].eType == EUnitBarButtonItemType.ReorderButtonFrame &&
                    s_BarButtonSetup[iNextBarIndex][5].eType != EUnitBarButtonItemType.ReorderButtonFrame)
                {
                    bEpsilonBar = true;
                }
                else
                {
                    // Otherwise, any frame among slots 0–5 lets the bar take units directly into
                    // its frames.
                    for (int idxButton = 0; idxButton <= 5; idxButton++)
                    {
                        if (s_BarButtonSetup[iNextBarIndex][idxButton].eType == EUnitBarButtonItemType.ReorderButtonFrame)
                        {
                            bOnlyUnits = true;
                            break;
                        }
                    }
                }                
                
                const int iStart = 5; // 5 to 0

                bool bIsAdded = false;
                if (bOnlyUnits) //hard coded
                {
                    // Frames are filled from slot 5 down towards 0, one unit per frame, stopping
                    // as soon as the queue is empty.
                    for (int idxButton = iStart; idxButton >= 0; --idxButton)
                    {
                        if (s_BarButtonSetup[iNextBarIndex][idxButton].eType == EUnitBarButtonItemType.ReorderButtonFrame)
                        {
                            s_BarButtonSetup[iNextBarIndex][idxButton] = aUnitButtonsToAdd.Dequeue();
                            bIsAdded = true;
                            if (aUnitButtonsToAdd.Count() == 0)
                            {
                                break;
                            }
                        }
                    }
                }
                else if (bEpsilonBar)
                {
                    s_BarButtonSetup[iNextBarIndex].RemoveAt(0);
                    s_BarButtonSetup[iNextBarIndex].Insert(5, aUnitButtonsToAdd.Dequeue());
                    bIsAdded = true;

                }

                // A bar that took nothing, because its unit slots hold no frame, is left behind
                // and the next bar is tried.
                if (!bIsAdded)
                {
                    ++iNextBarIndex;
                }
            }

            System.Collections.Generic.Queue<ButtonInitializeData> aTWButtonsToAdd = new System.Collections.Generic.Queue<ButtonInitializeData>();
            // Collects weapons not already on any bar as TacticalWeapon entries, matched by id
            // just like the units above.
            foreach (ButtonInitializeData TW in _aTWButtonData)
            {
                bool bFound = false;

                foreach (var a1 in s_BarButtonSetup)
                {
                    System.Collections.Generic.List<ButtonInitializeData> aButtonSetup = a1.Value;
                    if (aButtonSetup.Count(q => q.eType == EUnitBarButtonItemType.TacticalWeapon && q.iMDId == TW.iMDId) != 0)
                    {
                        bFound = true;
                        break;
                    }
                }

                if (!bFound)
                {
                    aTWButtonsToAdd.Enqueue(TW);
                }
            }
            
            iNextBarIndex = 0;
            while (aTWButtonsToAdd.Count() > 0)
            {
                // Each pass fills frames in slots 6–9 of one bar, in order. The loop then moves to
                // the next bar whether or not anything was placed.
                for (int idxButton = 6; idxButton < 10; ++idxButton)
                {
                    if (s_BarButtonSetup[iNextBarIndex][idxButton].eType == EUnitBarButtonItemType.ReorderButtonFrame)
                    {
                        s_BarButtonSetup[iNextBarIndex][idxButton] = aTWButtonsToAdd.Dequeue();
                        if (aTWButtonsToAdd.Count() == 0)
                        {
                            break;
                        }
                    }
                }

                ++iNextBarIndex;
            }

            

            // s_BarButtonSetup now holds all bars and all buttons.
            // re-arrange onscreen layout accordingly

            foreach (var a in s_BarButtonSetup)
            {
                // Every bar in the setup gets a fresh BarControl built directly from its setup
                // list, including saved bars beyond the needed count, and its remembered
                // visibility is restored.
                int iIdxBar = a.Key;
                    System.Collections.Generic.List<ButtonInitializeData> aButtonSetup = a.Value;
                    BarControl barControl = new BarControl(this, iIdxBar); // hardcoded for now

                    barControl.CreateButtonListBox(aButtonSetup);
                    m_LookupBars[iIdxBar] = barControl;
                    bool bVisibleBar;
                    if (!s_LastKnownBarVisibility.TryGetValue(iIdxBar, out bVisibleBar))
                    {
                        bVisibleBar = (iIdxBar == 0); // default: only visible first bar
                    }
                    SetBarVisible(iIdxBar, bVisibleBar);
       

            }
        }

        /// <summary>
        /// Has the same contract as SetupBarLayout but a different arrangement. In the default
        /// path, only bar 0 has its six unit slots reversed. In the merge path, bar 0 is filled
        /// from slot 5 downwards while later bars fill from slot 0 upwards. Missing units and
        /// weapons are found with LINQ by id against every bar in the setup.
        /// </summary>
        protected void SetupBarLayoutOld(Queue<ButtonInitializeData> _aUnitButtonData, Queue<ButtonInitializeData> _aTWButtonData)
        {
            const int iUnitSlots = 6;
            const int iTWSlots = 4;

            // For example, 8 units and 5 weapons give max(ceil(8/6), ceil(5/4)) = max(2, 2) = 2
            // bars.
            int iBarCount = (int)Math.Max(Math.Ceiling((double)_aUnitButtonData.Count / (double)iUnitSlots),
                                          Math.Ceiling((double)_aTWButtonData.Count / (double)iTWSlots));

            if (s_BarButtonSetup.Count == 0)
            {
                for (int iBar = 0; iBar < iBarCount; ++iBar)
                {
                    System.Collections.Generic.List<ButtonInitializeData> aSlots = new System.Collections.Generic.List<ButtonInitializeData>();
                    // Unit slots are filled from the queue and padded with frames to six. Weapon
                    // slots are then filled and padded to four the same way.
                    while (_aUnitButtonData.Count > 0 && aSlots.Count < iUnitSlots)
                    {
                        aSlots.Add(_aUnitButtonData.Dequeue());
                    }
                    while (aSlots.Count < iUnitSlots)
                    {
                        aSlots.Add(new ButtonInitializeData() { eType = EUnitBarButtonItemType.ReorderButtonFrame });
                    }

                    System.Collections.Generic.List<ButtonInitializeData> aTWSlots = new System.Collections.Generic.List<ButtonInitializeData>();
                    while (_aTWButtonData.Count > 0 && aTWSlots.Count < iTWSlots)
                    {
                        aTWSlots.Add(_aTWButtonData.Dequeue());
                    }
                    while (aTWSlots.Count < iTWSlots)
                    {
                        aTWSlots.Add(new ButtonInitializeData() { eType = EUnitBarButtonItemType.ReorderButtonFrame });
                    }

                    // only the units of the first bar are read from right to left
                    if (iBar == 0)
                    {
                        aSlots.Reverse();
                    }
                    aSlots.AddRange(aTWSlots);

                    // The bar is registered in m_LookupBars before SetBarVisible, which relies on
                    // GetBarById to find it.
                    BarControl bar = new BarControl(this, iBar);
                    bar.CreateButtonListBox(aSlots);
                    s_BarButtonSetup[iBar] = aSlots;
                    m_LookupBars[iBar] = bar;

                    bool bShowBar;
                    if (!s_LastKnownBarVisibility.TryGetValue(iBar, out bShowBar))
                    {
                        bShowBar = (iBar == 0);
                    }
                    SetBarVisible(iBar, bShowBar);
                }
                return;
            }

            // make sure every needed bar exists, missing ones only hold empty frames
            for (int iBar = 0; iBar < iBarCount; ++iBar)
            {
                // Bars already present are kept. A missing bar gets ten frames, each with its bar
                // id and position.
                if (s_BarButtonSetup.ContainsKey(iBar))
                {
                    continue;
                }
                System.Collections.Generic.List<ButtonInitializeData> aFrames = new System.Collections.Generic.List<ButtonInitializeData>();
                for (int iPos = 0; iPos < iUnitSlots + iTWSlots; ++iPos)
                {
                    aFrames.Add(new ButtonInitializeData() { eType = EUnitBarButtonItemType.ReorderButtonFrame, iBarId = iBar, iButtonPosition = iPos });
                }
                s_BarButtonSetup[iBar] = aFrames;
            }

            // units not yet placed anywhere
            Queue<ButtonInitializeData> aMissingUnits = new Queue<ButtonInitializeData>(
                _aUnitButtonData.Where(unit => !s_BarButtonSetup.Values.Any(aSetup =>
                    aSetup.Any(q => q.eType == EUnitBarButtonItemType.Unit && q.iMDId == unit.iMDId))));

            int iBarIndex = 0;
            // The bar index advances after every pass, so each bar gets one pass. A bar with no
            // free frame in its unit slots simply passes its turn.
            while (aMissingUnits.Count > 0)
            {
                // first bar is filled from slot 5 downwards, the others from slot 0 upwards
                bool bFirstBar = (iBarIndex == 0);
                int iStep = bFirstBar ? -1 : 1;
                // For bars after the first, the stop value of 6 means the loop covers slots 0–5.
                int iStop = bFirstBar ? -1 : 6;
                for (int iPos = bFirstBar ? 5 : 0; iPos != iStop; iPos += iStep)
                {
                    if (s_BarButtonSetup[iBarIndex][iPos].eType == EUnitBarButtonItemType.ReorderButtonFrame)
                    {
                        s_BarButtonSetup[iBarIndex][iPos] = aMissingUnits.Dequeue();
                        if (aMissingUnits.Count == 0)
                        {
                            break;
                        }
                    }
                }
                ++iBarIndex;
            }

            // tactical weapons not yet placed anywhere
            Queue<ButtonInitializeData> aMissingTWs = new Queue<ButtonInitializeData>(
                _aTWButtonData.Where(tw => !s_BarButtonSetup.Values.Any(aSetup =>
                    aSetup.Any(q => q.eType == EUnitBarButtonItemType.TacticalWeapon && q.iMDId == tw.iMDId))));

            iBarIndex = 0;
            while (aMissingTWs.Count > 0)
            {
                // Weapons fill free frames in slots 6–9 of each bar in order, one bar per pass.
                for (int iPos = 6; iPos < 10; ++iPos)
                {
                    if (s_BarButtonSetup[iBarIndex][iPos].eType == EUnitBarButtonItemType.ReorderButtonFrame)
                    {
                        s_BarButtonSetup[iBarIndex][iPos] = aMissingTWs.Dequeue();
                        if (aMissingTWs.Count == 0)
                        {
                            break;
                        }
                    }
                }
                ++iBarIndex;
            }

            // Rebuilds every bar from the setup and restores its remembered visibility, defaulting
            // to showing only bar 0.
            foreach (KeyValuePair<int, System.Collections.Generic.List<ButtonInitializeData>> entry in s_BarButtonSetup)
            {
                BarControl bar = new BarControl(this, entry.Key);
                bar.CreateButtonListBox(entry.Value);
                m_LookupBars[entry.Key] = bar;

                bool bShowBar;
                if (!s_LastKnownBarVisibility.TryGetValue(entry.Key, out bShowBar))
                {
                    bShowBar = (entry.Key == 0);
                }
                SetBarVisible(entry.Key, bShowBar);
            }
        }

        protected void SetShowSecondBarButtonVisible(bool _bVisible)
        {
            // A visible second-bar button maps to switch index 1 and a hidden one to 0.
            Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
            {
                SwitchProxy swtBtnSecondBarVisible = factory.Create<SwitchProxy>(string.Format(@"{0}.swtBtnSecondBarVisible@", Name));
                swtBtnSecondBarVisible.CurrentIndex = _bVisible ? 1 : 0;
            });
        }

        private void SetShowSecondBarButtonState(EShowSecondBarButtonState _eShowSecondBarButtonState)
        {
            // Show maps to switch index 0 and Hide to 1. Any other state leaves the index at -1
            // and sends no update.
            int iSwtIndex = -1;
            switch (_eShowSecondBarButtonState)
            {
                case EShowSecondBarButtonState.Show: iSwtIndex = 0; break;
                case EShowSecondBarButtonState.Hide: iSwtIndex = 1; break;
            }

            if (iSwtIndex != -1)
            {
                Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
                {
                    SwitchProxy swtBtnSecondBarState= factory.Create<SwitchProxy>(string.Format(@"{0}.swtBtnSecondBarState@", Name));
                    swtBtnSecondBarState.CurrentIndex = iSwtIndex;
                });
            }
        }

        #endregion
        #endregion Animations and Costs

        #region layout work

        /// <summary>
        /// Recomputes flags on every button of every bar. Units get IsBoosted from the buffed unit
        /// list and a preferred-target mark from HighlightedUnitTypes. Weapons get IsBoosted from
        /// the buffed weapon list, and other types keep their boost and mark. Null lists count as
        /// empty.
        /// </summary>
        protected virtual void UpdateLayout()
        {
            // Lookup button and set status flags

            foreach (var a in m_LookupBars)
            {                
                foreach (UnitBarButtonBaseClass button in a.Value.Buttons)
                {
                    switch (button.Type) 
                    {
                        case EUnitBarButtonItemType.Unit: 
                            button.IsBoosted = m_aCurrentlyBuffedUnits != null && m_aCurrentlyBuffedUnits.Contains((GameStaticData.EUnitType)button.MDId);
                            button.SetPreferedTarget(HighlightedUnitTypes != null && HighlightedUnitTypes.Contains((GameStaticData.EUnitType)button.MDId));
                            break;
                        case EUnitBarButtonItemType.TacticalWeapon:
                            button.IsBoosted = m_aCurrentlyBuffedTacticalWeapons != null && m_aCurrentlyBuffedTacticalWeapons.Contains((GameStaticData.ETacticalWeapon)button.MDId);
                            break;                 
                    }
                    // A button is toggled only when both its layout id and its type match the
                    // selection. With nothing selected, the id is -1 and the type is None.
                    button.IsToggled = SelectedButtonItemId == button.LayoutItemId && SelectedButtonItemType == button.Type;
                }
            }
        }

        /// <summary>
        /// With a unit selected, its PlayoutCost is previewed on the command points. With any other
        /// selection, the cost is previewed on the tactical points and the command point display is
        /// reset. With no selection, only the command point display is reset.
        /// </summary>
        protected void UpdatePointsEffects()
        {
            bool bResetCommandPoints = false;
            if (SelectedButton != null)
            {
                PlayPointsReviewEffect(SelectedButton.PlayoutCost, SelectedButton.Type == EUnitBarButtonItemType.Unit);
                if (SelectedButton.Type != EUnitBarButtonItemType.Unit)
                {
                    bResetCommandPoints = true;
                }
            }
            else
            {
                bResetCommandPoints = true;
            }

            if (bResetCommandPoints)
            {
                Magma.NUI.NuiManager.Instance.SendUpdate(factory => { m_CommandPoints.ResetValues(factory); });
            }
        }

        #endregion
        #region drag and drop

        public bool AllowReorderFramesShown { get; set; }

        /// <summary>
        /// Write-only. Each assignment sends an update that opens or closes the window at
        /// ReorderDragButtonLayoutPath. Open sets it to false.
        /// </summary>
        public bool ReorderDragButtonVisible
        {
            set
            {
                Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
                {
                    WindowProxy winDragButton = factory.Create<WindowProxy>(string.Format(@"{0}@", ReorderDragButtonLayoutPath));
                    winDragButton.IsOpened = value;
                });
            }
        }

        /// <summary>
        /// Write-only. Each assignment opens or closes the window at
        /// ReorderPreviewButtonLayoutPath. Open sets it to false.
        /// </summary>
        public bool ReorderPreviewButtonVisible
        {
            set
            {
                Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
                {
                    WindowProxy winPreviewButton = factory.Create<WindowProxy>(string.Format(@"{0}@", ReorderPreviewButtonLayoutPath));
                    winPreviewButton.IsOpened = value;
                });
            }
        }

        /// <summary>
        /// Both reorder paths are child nodes of this window, formed as Name followed by the
        /// button's node name.
        /// </summary>
        protected string ReorderDragButtonLayoutPath
        {
            get { return string.Format(@"{0}.ReorderDragButton", Name); }
        }

        protected string ReorderPreviewButtonLayoutPath
        {
            get { return string.Format(@"{0}.ReorderPreviewButton", Name); }
        }

        #endregion
        #region tbd

        /// <summary>
        /// Segment count last drawn by UpdateTacticalDisplay. It starts at 0, so a first call that
        /// needs zero segments leaves the divider list unbuilt.
        /// </summary>
        private int m_iNumTacticalSegments = 0;

        #endregion

       

        /// <summary>
        /// Clears the shared static bar setup and visibility by calling ResetStaticBarSetup.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ResetStaticBarSetup();
        }
    }

}
