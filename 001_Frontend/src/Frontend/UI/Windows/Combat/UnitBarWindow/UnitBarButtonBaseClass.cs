/*
 * Holds the state of one unit bar button and mirrors it onto UI nodes whose names are built by
 * appending a child name to m_sNodePath. CreateData builds the subclass that matches the button
 * data's type. For units in a combat view, it takes the layout id from the matching attacker slot.
 * It then sets the node path, either as a dummy path or through UpdateIdentifier, so the path
 * exists before any update runs. UpdateLayout writes the shared button nodes when given a factory.
 * OnLayoutCreated and the property setters queue their own updates through NuiManager.SendUpdate.
 */
using System;
using Magma.NUI.Proxy;
using SyraLin.Math;
using Magma.NUI;

namespace Frontend.UI.Windows.Combat.UnitBarWindow
{
    public partial class UnitBarButtonBaseClass
    {
        /// <summary>
        /// CreateData sets this to an attacker slot key for units, and ReorderButtonFrame sets it
        /// to its position; otherwise it keeps 0 unless set through the public setter.
        /// </summary>
        public int LayoutItemId { get; set; }
        
        #region Base
        /// <summary>
        /// Formatted as "BarId:ButtonPosition", for example "2:5". It is used as the list child
        /// node name and as the tag on the window and button; dummy objects leave it unset.
        /// </summary>
        protected string m_sNodeIdentifier;
        /// <summary>
        /// Ends in "@", and child names are appended with no separator, for example
        /// "Bar.2:5@btnPlayout".
        /// </summary>
        protected string m_sNodePath;
        protected string m_sTextureEnabled;
        protected string m_sTextureDisabled;
        /// <summary>
        /// Kept so that CloneData can rebuild an equal button from the same input.
        /// </summary>
        private ButtonInitializeData m_ButtonInitializeData;
        protected int m_iMDId;
        protected int m_iPlayoutCost;
        /// <summary>
        /// Null means no visibility animation has been requested yet.
        /// </summary>
        private bool? m_bVisible;

        /// <summary>
        /// Copies the identity fields only; the node path is set afterwards by CreateData.
        /// </summary>
        protected UnitBarButtonBaseClass(ButtonInitializeData _buttonData)
        {
            m_ButtonInitializeData = _buttonData;
            m_iMDId = _buttonData.iMDId;
            Level = _buttonData.iLevel;
            BarId = _buttonData.iBarId;
            ButtonPosition = _buttonData.iButtonPosition;
            Type = _buttonData.eType;
        }

        /// <summary>
        /// Returns null for any type outside the three handled cases, and then no path is set. In a
        /// combat view, UI is cast to CombatUI, so a unit button there requires the parent's UI to
        /// be a CombatUI.
        /// </summary>
        public static UnitBarButtonBaseClass CreateData(ButtonInitializeData _buttonData, string _sNodePath, UnitBarWindow _wndParent, bool _bIsDummyObject = false)
        {
            UnitBarButtonBaseClass newInst = null;
            switch(_buttonData.eType)
            {
                case EUnitBarButtonItemType.Unit:
                    newInst = new UnitButton(_buttonData);

                    if (_wndParent.ViewType == Frontend.View.EViewType.Combat)
                    {
                        CombatUI ui = (CombatUI)_wndParent.UI;

                        SimulationShared.Combat.CombatSimulation s = ui.View.CombatController.Simulation;

                        if (s != null)
                        {
                            // The first attacker slot whose unit id matches supplies its key as
                            // the layout id. If no slot matches, or the simulation is null, the
                            // layout id stays 0.
                            foreach (var unitSlot in s.AttackerSlots)
                            {
                                if (unitSlot.Value.MDUnitId == _buttonData.iMDId)
                                {
                                    newInst.LayoutItemId = unitSlot.Key;
                                    break;
                                }
                            }
                        }
                    }

                    break;
                case EUnitBarButtonItemType.TacticalWeapon:
                    newInst = new TacticalWeaponButton(_buttonData);
                    break;
                case EUnitBarButtonItemType.ReorderButtonFrame:
                    newInst = new ReorderButtonFrame(_buttonData);
                    break;
            }

            if (newInst != null)
            {
                // A dummy path is the given path plus "@", with no bar or position segment; for
                // "Drag", child nodes resolve under "Drag@".
                if (_bIsDummyObject)
                    newInst.m_sNodePath = string.Format("{0}@", _sNodePath);
                else
                    newInst.UpdateIdentifier(_sNodePath);
                newInst.m_ButtonInitializeData = _buttonData;
            }

            return newInst;
        }

        /// <summary>
        /// Pairs a "UnitBarButton" child named by the node identifier with a proxy action that does
        /// nothing, so creating the element sets no properties.
        /// </summary>
        public Tuple<ListBoxChild, Action<ProxyFactory>> CreateUIElement()
        {
            ListBoxChild childDefinition = new ListBoxChild("UnitBarButton", m_sNodeIdentifier); // Here you set the name of your element and the node name.
            Action<ProxyFactory> uiProxyDefinition = (factory) =>
            {
            };
            return new Tuple<ListBoxChild, Action<ProxyFactory>>(childDefinition, uiProxyDefinition);
        }

        /// <summary>
        /// Rebuilds from the stored input data only, so runtime values such as Enabled, IsToggled,
        /// IsBoosted or a changed Level are not carried over to the copy.
        /// </summary>
        public static UnitBarButtonBaseClass CloneData(UnitBarButtonBaseClass _source, string _sNodePath, UnitBarWindow _wndParent, bool _bIsDummyObject = false)
        {
            return CreateData(_source.m_ButtonInitializeData, _sNodePath, _wndParent, _bIsDummyObject);
        }

        /// <summary>
        /// Subclasses write their own nodes and then call this. It sets the tint, the enabled flag,
        /// the button type switch and the boosted switch.
        /// </summary>
        public virtual void UpdateLayout(ProxyFactory _factory)
        {
            ButtonProxy buttonProxy = _factory.Create<ButtonProxy>(string.Format("{0}btnPlayout", m_sNodePath));

            if (Semitransparent)
                buttonProxy.Color = "UnitButtonOpacity";
            else
                buttonProxy.Color = "CodeWhite";
            buttonProxy.Enabled = Enabled;

            // Any type not listed below leaves the switch index at -1.
            int iType = -1;
            switch (Type)
            {
                case EUnitBarButtonItemType.Unit:
                    iType = 0;
                    break;
                case EUnitBarButtonItemType.TacticalWeapon:
                    iType = 1;
                    break;
                case EUnitBarButtonItemType.ReorderButtonFrame:
                    iType = 2;
                    break;
            }

            SwitchProxy swtButtonType = _factory.Create<SwitchProxy>(string.Format("{0}swtButtonType", m_sNodePath));
            swtButtonType.CurrentIndex = iType;

            SwitchProxy swtBoosted = _factory.Create<SwitchProxy>(string.Format("{0}swtBoosted", m_sNodePath));
            swtBoosted.CurrentIndex = IsBoosted ? 1 : 0;
        }

        /// <summary>
        /// Null arguments keep the current BarId and ButtonPosition. For example, path "Bar" with
        /// bar 1 and position 3 gives the identifier "1:3" and the path "Bar.1:3@".
        /// </summary>
        public void UpdateIdentifier(string _sNodePath, int? _iBarId = null, int? _iButtonPosition = null)
        {
            if (_iBarId.HasValue)
                BarId = _iBarId.Value;

            if (_iButtonPosition.HasValue)
                ButtonPosition = _iButtonPosition.Value;


            m_sNodeIdentifier = string.Format("{0}:{1}", BarId, ButtonPosition);
            m_sNodePath = string.Format("{0}.{1}@", _sNodePath, m_sNodeIdentifier);
             
        }

        /// <summary>
        /// Queues an update that writes the level label and gives the window and its play button
        /// the same tag, the node identifier. It also sets the become-available animation back to
        /// its start.
        /// </summary>
        public virtual void OnLayoutCreated()
        {
            NuiManager.Instance.SendUpdate((factory) =>
            {
                UpdateLevelLabel(factory);

                WindowProxy winProxy = factory.Create<WindowProxy>(m_sNodePath);
                winProxy.Tag = m_sNodeIdentifier;

                ButtonProxy btnProxy = factory.Create<ButtonProxy>(string.Format("{0}btnPlayout", m_sNodePath));
                btnProxy.Tag = m_sNodeIdentifier;

                //Reset become available 
                AnimationProxy aniBecomeAvailable = factory.Create<AnimationProxy>(string.Format("{0}aniBecomeAvailable", m_sNodePath));
                // This starts from no track toward Custom1Begin, the state that CanPlayOut later
                // moves on to Custom1End.
                aniBecomeAvailable.CurrentState = new AnimationProxy.State
                {
                    StartTrack = EAnimationTrack.None,
                    NextTrack = EAnimationTrack.Custom1Begin
                };
            });
        }

        public void UpdateLevelLabel(ProxyFactory _factory)
        {
            LabelProxy lblLevel = _factory.Create<LabelProxy>(string.Format("{0}lblLevel", m_sNodePath));
            // Reads Level at the time the factory update runs, so set Level before calling this.
            lblLevel.Text = Level.ToString();
        }

        public virtual void Clear() { }


        #region public Vars

        /// <summary>
        /// The offsets are applied in pixels to the button's window node.
        /// </summary>
        public void Translate(float _fX, float _fY)
        {
            Magma.NUI.NuiManager.Instance.SendUpdate((factory) =>
            {
                WindowProxy winProxy = factory.Create<WindowProxy>(m_sNodePath);
                winProxy.TranslationX = new Measure() { Count = _fX, Unit = Unit.Pixel };
                winProxy.TranslationY = new Measure() { Count = _fY, Unit = Unit.Pixel };
            });
        }

        public void FireSizeChange()
        {
            Magma.NUI.NuiManager.Instance.SendUpdate((factory) =>
            {
                WindowProxy winProxy = factory.Create<WindowProxy>(m_sNodePath);
                winProxy.SendSizeChangedEvent();
            });
        }

        public int MDId
        {
            get { return m_iMDId; }
        }
        public int BarId { get; private set; }
        public int ButtonPosition { get; private set; }
        public int Level { get; set; }
        public EUnitBarButtonItemType Type { get; set; }

        private bool m_bIsOpened;
        /// <summary>
        /// An update is queued only when the value changes.
        /// </summary>
        public bool IsOpened
        {
            get { return m_bIsOpened; }
            set
            {
                if (m_bIsOpened == value) return;
                m_bIsOpened = value;

                Magma.NUI.NuiManager.Instance.SendUpdate((factory) =>
                {
                    WindowProxy winProxy = factory.Create<WindowProxy>(m_sNodePath);
                    winProxy.IsOpened = m_bIsOpened;
                });
            }
        }

        /// <summary>
        /// This property can only be set, and an update is sent only on change. True plays toward
        /// Custom3Begin and false plays Custom3Begin to Custom3End. Setting it to null after a
        /// value sends an update that changes nothing.
        /// </summary>
        public bool? Visible
        {
            set
            {
                if (m_bVisible == value) return;
                m_bVisible = value;

                Magma.NUI.NuiManager.Instance.SendUpdate((factory) =>
                {
                    AnimationProxy aniVisible = factory.Create<AnimationProxy>(string.Format("{0}aniVisible", m_sNodePath));
                    if (m_bVisible.HasValue)
                    {
                        if (m_bVisible.Value)
                            aniVisible.CurrentState = new AnimationProxy.State
                            {
                                StartTrack = EAnimationTrack.None,
                                NextTrack = EAnimationTrack.Custom3Begin
                            };
                        else
                            aniVisible.CurrentState = new AnimationProxy.State
                            {
                                StartTrack = EAnimationTrack.Custom3Begin,
                                NextTrack = EAnimationTrack.Custom3End
                            };
                    }
                });
            }
        }

        public bool Semitransparent { get; set; }

        public bool IsEligibleReorderSource
        {
            // Only unit and tactical weapon buttons can be dragged as a reorder source; reorder
            // frames cannot.
            get { return Type == EUnitBarButtonItemType.Unit || Type == EUnitBarButtonItemType.TacticalWeapon; }
        }

        public bool IconShownEnabled { get; set; }
        public bool IsToggled { get; set; }
        public bool IsBoosted { get; set; }
        public bool ShowToggledEnabledState { get; set; }
        public SyraLin.Math.BoundingRect Rect { get; set; }
        public int PlayoutCost
        {
            get { return m_iPlayoutCost; }
            set
            {
                m_iPlayoutCost = value;
            }
        }
        /// <summary>
        /// Sends a uniform scale on every set, with no check for change; for example, 1.5 scales
        /// both axes by 1.5.
        /// </summary>
        public float Scale
        {
            set
            {
                Magma.NUI.NuiManager.Instance.SendUpdate((factory) =>
                {
                    WindowProxy winProxy = factory.Create<WindowProxy>(m_sNodePath);
                    winProxy.Scale = new SyraLin.Math.Vector2(value, value);
                });
            }
        }

        /// <summary>
        /// Has no change check, so each set replays its track. True runs from none into
        /// Custom2Begin, and false runs Custom2Begin to Custom2End.
        /// </summary>
        public bool AnimateReorder
        {
            set
            {
                Magma.NUI.NuiManager.Instance.SendUpdate((factory) =>
                {
                    AnimationProxy aniReorder = factory.Create<AnimationProxy>(string.Format("{0}aniReorder", m_sNodePath));
                    if (value)
                    {
                        aniReorder.CurrentState = new AnimationProxy.State
                        {
                            StartTrack = EAnimationTrack.None,
                            NextTrack = EAnimationTrack.Custom2Begin
                        };
                    }
                    else
                    {
                        aniReorder.CurrentState = new AnimationProxy.State
                        {
                            StartTrack = EAnimationTrack.Custom2Begin,
                            NextTrack = EAnimationTrack.Custom2End
                        };
                    }
                });
            }
        }

        /// <summary>
        /// The base does nothing; subclasses may override it.
        /// </summary>
        public virtual void SetPreferedTarget(bool _bValue)
        {
            return;
        }

        public ButtonInitializeData InitializeData
        {
            get
            {
                return m_ButtonInitializeData;
            }
        }

        bool m_bIsGuideAnimationRunning = false;
        /// <summary>
        /// Only a change sends an update. Starting plays Custom0Begin and shows the arrow with
        /// index 1. Stopping moves back from Custom0Begin and hides the arrow with index 0.
        /// </summary>
        public bool IsGuideAnimationRunning
        {
            set
            {
                if (m_bIsGuideAnimationRunning == value) return;
                m_bIsGuideAnimationRunning = value;

                Magma.NUI.NuiManager.Instance.SendUpdate((factory) =>
                {
                    AnimationProxy aniTutorialButton = factory.Create<AnimationProxy>(string.Format("{0}aniTutArrow.aniTutorialButton", m_sNodePath));
                    SwitchProxy swtArrowVisible = factory.Create<SwitchProxy>(string.Format("{0}aniTutArrow.swtArrowVisible", m_sNodePath));
                    if (m_bIsGuideAnimationRunning)
                    {
                        aniTutorialButton.CurrentState = new AnimationProxy.State
                        {
                            StartTrack = EAnimationTrack.None,
                            NextTrack = EAnimationTrack.Custom0Begin
                        };

                        swtArrowVisible.CurrentIndex = 1;
                    }
                    else
                    {
                        aniTutorialButton.CurrentState = new AnimationProxy.State
                        {
                            StartTrack = EAnimationTrack.Custom0Begin,
                            NextTrack = EAnimationTrack.None
                        };

                        swtArrowVisible.CurrentIndex = 0;
                    }
                });
            }
        }

        bool m_bCanPlayOut = false;
        /// <summary>
        /// Only a change from false to true plays the become-available animation. Setting false
        /// just records the state, so the next true plays it again.
        /// </summary>
        public bool CanPlayOut
        {
            set
            {
                if (m_bCanPlayOut == value) return;
                m_bCanPlayOut = value;

                if (m_bCanPlayOut)
                {
                    Magma.NUI.NuiManager.Instance.SendUpdate(factory =>
                    {
                        AnimationProxy aniBecomeAvailable = factory.Create<AnimationProxy>(string.Format("{0}aniBecomeAvailable", m_sNodePath));
                        aniBecomeAvailable.CurrentState = new AnimationProxy.State
                        {
                            StartTrack = EAnimationTrack.Custom1Begin,
                            NextTrack = EAnimationTrack.Custom1End
                        };
                    });
                }
            }
        }

        private bool m_bLevelVisible;
        /// <summary>
        /// The field starts false, so setting false first sends nothing. The switch uses index 0
        /// for visible and 1 for hidden. Reorder frames record the value but send no update.
        /// </summary>
        public bool LevelVisible
        {
            set
            {
                if (m_bLevelVisible == value) return;
                m_bLevelVisible = value;

                switch (Type)
                {
                    case EUnitBarButtonItemType.Unit:
                    case EUnitBarButtonItemType.TacticalWeapon:
                    {
                        NuiManager.Instance.SendUpdate(factory =>
                        {
                            SwitchProxy swtLevelVisible = factory.Create<SwitchProxy>(string.Format("{0}swtLevelVisible", m_sNodePath));
                            swtLevelVisible.CurrentIndex = m_bLevelVisible ? 0 : 1;
                        });
                    }
                        break;
                }
            }
        }

        /// <summary>
        /// A plain flag: setting it queues no update, and UpdateLayout reads it the next time it
        /// runs.
        /// </summary>
        public bool Enabled { get; set; }

        #endregion
        #endregion

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
