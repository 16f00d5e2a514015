/*
 * Shows one button for each super weapon type the own player currently has. Each button's ready
 * state and charge slider follow player and alliance data, and a click selects a type. Opening
 * subscribes to the player change, alliance-loaded and alliance change events, and each of them
 * runs UpdateData. UpdateData adds or removes button entries and rebuilds the list box only when
 * that set changed. Selecting a type highlights its button, opens the shared info window and
 * starts the play-out view mode when the player owns the weapon. While registered with the screen
 * manager, the window reports its screen rectangle as a restricted area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.DataExtensions;
using Frontend.UI.Util;
using Frontend.View.Region;
using GameState;
using GameStaticData;
using GameStateServer;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Input;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;
using SimulationShared;
using Data = Frontend.Data;
using View = Frontend.View;
using Frontend.Helper;
using SyraLin.Network;

namespace Frontend.UI.Windows.Region
{
    public class SuperWeaponBarWindow : Window<RegionUI>, IUIScreenRestrictionProvider
    {
        /// <summary>
        /// Per-type state for one list box entry. The window writes Level, IsReady and
        /// ChargeEndStep from player data, and the button turns them into proxy updates under its
        /// own path.
        /// </summary>
        private class SuperWeaponBarButton
        {
            public string Name;
            public bool IsReady;
            public int Level;
            /// <summary>
            /// Server step at which the charge finishes; 0 means no timer, and UpdateTimer then
            /// leaves the slider untouched.
            /// </summary>
            public long ChargeEndStep = 0;

            public MDPointOfInterestTypeData MD;

            private EPointOfInterestType m_Type;
            private string m_Path;

            public SuperWeaponBarButton(EPointOfInterestType _type, string _listBoxName)
            {
                m_Type = _type;
                Name = _type.ToString();
                // For type Nuke inside list box wndBar.lstButtons the path is
                // wndBar.lstButtons.Nuke, which matches the child name UpdateData gives the list
                // box entry.
                m_Path = _listBoxName + "." + Name;

                MD = MDMain.Instance.PointOfInterestTypes.GetByKey(_type);
            }

            public void Dispose()
            {
                MD = null;
            }

            public void SendUpdate(ProxyFactory _factory)
            {
                ButtonProxy button = _factory.Create<ButtonProxy>(m_Path + "@");
                // The tag comes back to OnButtonClicked, which parses it as an
                // EPointOfInterestType; a click whose tag does not parse selects nothing.
                button.Tag = MD.Id.ToString();

                SwitchProxy switch_cooldown = _factory.Create<SwitchProxy>(m_Path + "@swtCooldown");
                // Index 1 shows the ready state, 0 the charging state.
                switch_cooldown.CurrentIndex = IsReady ? 1 : 0;

                // The icon comes from the super weapon entry named by this type's
                // point-of-interest data.
                MDSuperWeapon md_super_weapon = MDMain.Instance.SuperWeapons.GetByKey(MD.SuperWeaponType);
                BitmapProxy icon = _factory.Create<BitmapProxy>(m_Path + "@imgIcon");
                icon.Texture = md_super_weapon.Visuals.Icon;
            }

            public void UpdateTimer(ProxyFactory _factory)
            {
                if(ChargeEndStep > 0)
                {
                    // Seconds left until ChargeEndStep; the value turns negative once the server
                    // step has passed the end.
                    float seconds = Data.DataManager.GetSecondsForSteps(ChargeEndStep - Data.DataManager.GetCurrentServerStep());

                    MDSuperWeaponProductionTime md_super_weapon_production_time = MDSuperWeaponProductionTime.GetSuperWeaponProductionTime(m_Type, Level);
                    float seconds_production_duration = md_super_weapon_production_time.DefaultProductionTimeMinutes * 60.0f;

                    SliderProxy slider = _factory.Create<SliderProxy>(m_Path + "@sldCooldown");
                    // The elapsed share of the production time, scaled to 0..360 and capped at
                    // 360. Example: a 60 minute production is 3600 seconds; with 900 left the
                    // share is 2700/3600 = 0.75, so the slider gets 270. An elapsed end gives a
                    // share above 1 and is capped to 360.
                    slider.Value = (int)(360 * Math.Min((seconds_production_duration - seconds) / seconds_production_duration, 1));
                }
            }

            /// <summary>
            /// Index 1 marks the button as selected, 0 as not selected.
            /// </summary>
            public void SetSelection(ProxyFactory _factory, bool _isSelected)
            {
                SwitchProxy switch_states = _factory.Create<SwitchProxy>(m_Path + ".swtStates@");
                switch_states.CurrentIndex = _isSelected ? 1 : 0;
            }
        }



        /// <summary>
        /// Null while nothing is selected; SetSelection compares against it to tell a new pick from
        /// a repeated click.
        /// </summary>
        private EPointOfInterestType? m_SelectedType = null;
        /// <summary>
        /// Last screen rectangle of the window, reported as the restricted area; it keeps its
        /// default value until the window's own first size change.
        /// </summary>
        private BoundingRect m_Rect;
        /// <summary>
        /// Buttons keyed by type; UpdateData keeps the keys equal to the types the player currently
        /// has.
        /// </summary>
        private Dictionary<EPointOfInterestType, SuperWeaponBarButton> m_Buttons = new Dictionary<EPointOfInterestType, SuperWeaponBarButton>();



        public SuperWeaponBarWindow(RegionUI _ui)
            : base(_ui, "GUI/Region/SuperWeaponBarWindow.raw.nui", EWindowLayer.MainUI)
        {
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.SizeChanged] = OnSizeChanged;
        }

        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Region/SuperWeaponBarWindow.raw.nui");
        }

        public void Open()
        {
            // Returning here avoids subscribing the same handlers a second time.
            if(IsOpen)
            {
                return;
            }

            Data.DataManager.OwnPlayer.OnChange += OnPlayerOnChange;

            PlayerExtensions.OwnPlayerAllianceLoaded += OnAllianceOnChange;
            // With no alliance yet, only the OwnPlayerAllianceLoaded subscription is made, and
            // that event also runs UpdateData.
            IAlliance alliance = PlayerExtensions.GetAlliance(Data.DataManager.OwnPlayer);
            if(alliance != null)
            {
                alliance.OnChange += OnAllianceOnChange;
            }

            // Buttons are filled before the window is shown, so it does not open empty.
            UpdateData();

            BringToFront();

            Application.Instance.UIScreenManager.RegisterProvider(this);

            Open(false);
        }

        public void Close()
        {
            // Unsubscribing needs the own player; without one the handlers are left as they are,
            // and only the selection and the provider registration are cleared.
            if(Data.DataManager.OwnPlayer != null)
            {
                Data.DataManager.OwnPlayer.OnChange -= OnPlayerOnChange;

                PlayerExtensions.OwnPlayerAllianceLoaded -= OnAllianceOnChange;
                IAlliance alliance = PlayerExtensions.GetAlliance(Data.DataManager.OwnPlayer);
                if(alliance != null)
                {
                    alliance.OnChange -= OnAllianceOnChange;
                }
            }

            // Resetting also closes the info window, so closing the bar never leaves that window
            // open.
            ResetSelection();

            Application.Instance.UIScreenManager.DeregisterProvider(this);

            Close(false);
        }

        /// <summary>
        /// Hide and Show only toggle visibility and the restricted-area registration; data
        /// subscriptions and the selection stay as they are.
        /// </summary>
        public void Hide()
        {
            Hide(false);
            Application.Instance.UIScreenManager.DeregisterProvider(this);
        }

        public void Show()
        {
            Show(false, false);
            Application.Instance.UIScreenManager.RegisterProvider(this);
        }

        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();

            // All running timers go out in one update; ready buttons are skipped because they show
            // no cooldown slider.
            NuiManager.Instance.SendUpdate(_factory => 
            {
                foreach(SuperWeaponBarButton button in m_Buttons.Values)
                {
                    if(!button.IsReady)
                    {
                        button.UpdateTimer(_factory);
                    }
                }
            });
        }

        private void OnButtonClicked(EventProperties eventProperties)
        {
            ButtonEventData button_data = (ButtonEventData)eventProperties.Data;

            EPointOfInterestType type;
            if(Enum.TryParse(button_data.Tag, out type))
            {
                SetSelection(type);
            }
        }

        private void OnSizeChanged(EventProperties _eventProperties)
        {
            // Size events of child controls also arrive here; only the window's own node changes
            // the restricted rectangle.
            if(_eventProperties.SourceName == Name)
            {
                WindowSizeEventData size_data = (WindowSizeEventData)_eventProperties.Data;
                BoundingRect screen = Matrix3x2.TransformRect(size_data.NodeToScreenMatrix, size_data.BoundingRectLocal);

                // An unchanged rectangle raises no event, so listeners hear only of a real move or
                // resize.
                if(m_Rect.Equals(screen))
                {
                    return;
                }

                m_Rect = screen;

                if (UIScreenRestrictionAreasChanged != null)
                    UIScreenRestrictionAreasChanged();
            }
        }

        private void SetSelection(EPointOfInterestType _type)
        {
            // Any entity selected in the view is cleared on every click, even when the click only
            // toggles the current type.
            UI.View.SelectedEntity = null;

            // A new type highlights only its own button, opens the info window for it and starts
            // play-out when the player owns that weapon.
            if(!m_SelectedType.HasValue || m_SelectedType != _type)
            {
                NuiManager.Instance.SendUpdate(_factory => 
                {
                    foreach(KeyValuePair<EPointOfInterestType, SuperWeaponBarButton> button in m_Buttons)
                    {
                        button.Value.SetSelection(_factory, button.Key == _type);
                    }
                });

                UI.SuperWeaponInfoWindow.Open(_type);

                if(PlayerExtensions.HasSuperWeapon(Data.DataManager.OwnPlayer, _type))
                {
                    UI.View.PlayOutSuperWeapon(_type);
                }
                
                m_SelectedType = _type;
            }
            else
            {
                // A repeated click on the selected type works in two stages: the first stops an
                // active play-out and keeps the selection, and the next clears the selection.
                if(m_SelectedType.HasValue && m_SelectedType == _type)
                {
                    if(UI.View.ViewMode.Type == Frontend.View.Region.ViewModes.EModeType.PlayOutSuperWeapon)
                    {
                        UI.View.StopPlayOutSuperWeapon();
                    }
                    else
                    {
                        ResetSelection();
                    }
                }
            }
        }

        /// <summary>
        /// Clears every highlight, closes the info window and forgets the selected type; Close
        /// calls it, and so does a second click on the selected type.
        /// </summary>
        public void ResetSelection()
        {
            NuiManager.Instance.SendUpdate(_factory => 
            {
                foreach(KeyValuePair<EPointOfInterestType, SuperWeaponBarButton> button in m_Buttons)
                {
                    button.Value.SetSelection(_factory, false);
                }
            });

            UI.SuperWeaponInfoWindow.Close();

            m_SelectedType = null;
        }

        /// <summary>
        /// After the buttons are refreshed, play-out starts for the selected type once the player
        /// owns it and the view is in another mode. A selection made before ownership therefore
        /// starts play-out as soon as ownership shows up, and play-out also restarts on the next
        /// player change after a repeated click stopped it.
        /// </summary>
        private void OnPlayerOnChange(ChangeReason reason)
        {
            UpdateData();

            if(UI.View.ViewMode.Type != Frontend.View.Region.ViewModes.EModeType.PlayOutSuperWeapon && 
                m_SelectedType.HasValue && 
                PlayerExtensions.HasSuperWeapon(Data.DataManager.OwnPlayer, m_SelectedType.Value))
            {
                UI.View.PlayOutSuperWeapon(m_SelectedType.Value);
            }
        }

        private void OnAllianceOnChange(ChangeReason reason)
        {
            UpdateData();
        }

        /// <summary>
        /// Returns early without a player; otherwise it merges the player's super weapon map into
        /// m_Buttons, drops stale entries, then pushes the list and the button states.
        /// </summary>
        private void UpdateData()
        {
            if(Data.DataManager.OwnPlayer == null)
            {
                return;
            }

            Dictionary<EPointOfInterestType, SuperWeaponInfo> types = PlayerExtensions.GetSuperWeapons(Data.DataManager.OwnPlayer);

            bool add_buttons = false;

            foreach(KeyValuePair<EPointOfInterestType, SuperWeaponInfo> item in types)
            {
                SuperWeaponBarButton button;
                
                // A new type gets a button under this window's lstButtons list box and marks the
                // list for a rebuild; a known type keeps its object and only takes the new values.
                if(!m_Buttons.TryGetValue(item.Key, out button))
                {
                    button = new SuperWeaponBarButton(item.Key, string.Format("{0}.{1}", Name, "lstButtons"));
                    m_Buttons.Add(item.Key, button);
                    
                    add_buttons = true;
                }

                button.Level = item.Value.Level;
                button.IsReady = item.Value.IsReady;
                button.ChargeEndStep = item.Value.ProductionEndStep;
            }

            bool update_buttons = false;
            // Keys are copied first, because removing from a Dictionary while enumerating it
            // throws.
            List<EPointOfInterestType> list = m_Buttons.Keys.ToList();
            foreach(EPointOfInterestType type in list)
            {
                if(!types.ContainsKey(type))
                {
                    m_Buttons[type].Dispose();
                    m_Buttons.Remove(type);

                    update_buttons = true;
                }
            }

            // The list box is rebuilt only when the set of types changed. Each child uses the
            // SuperWeaponBarButton template and is named after its type, which is the last part of
            // each button's path.
            if(update_buttons || add_buttons)
            {
                NuiManager.Instance.SendUpdate(_factory => 
                {
                    List<ListBoxChild> children = new List<ListBoxChild>();
                    foreach(SuperWeaponBarButton button in m_Buttons.Values)
                    {
                        ListBoxChild lbc = new ListBoxChild("SuperWeaponBarButton", button.Name);
                        children.Add(lbc);
                    }

                    ListBoxProxy lst_buttons = _factory.Create<ListBoxProxy>(Name + ".lstButtons@");
                    lst_buttons.Children = children;
                });
            }

            // Every button's tag, ready switch and icon are resent on each call, whether or not
            // its values changed.
            NuiManager.Instance.SendUpdate(_factory => 
            {
                foreach(SuperWeaponBarButton button in m_Buttons.Values)
                {
                    button.SendUpdate(_factory);
                }
            });
        }



        #region IUIScreenRestrictionProvider implementation

        /// <summary>
        /// Always exactly one area, named wndSuperWeaponBar, holding the last rectangle stored by
        /// OnSizeChanged.
        /// </summary>
        List<Tuple<string, BoundingRect>> IUIScreenRestrictionProvider.GetRestrictedAreas()
        {
            return new List<Tuple<string, BoundingRect>>{ new Tuple<string, BoundingRect>("wndSuperWeaponBar", m_Rect) };
        }

        public event Changed UIScreenRestrictionAreasChanged;

        #endregion

    }
}
