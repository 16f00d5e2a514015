/*
 * Shows a tooltip popup in one of five layouts, chosen by EBasicToolTipType, and keeps it inside
 * the viewport. Open stores the type, anchor point and placement, then sends UI updates that fill
 * the layout from a content object whose runtime type must match the tooltip type. It then opens
 * the window, positions it, and registers it with the back-button and achievement controllers;
 * Close removes both registrations. Positioning adds a half-size offset for the requested side to
 * the anchor and clamps the result against viewport half-sizes that CheckInitialized caches in
 * static fields. OnSizeChanged refreshes the cached screen rectangle and repositions, and the
 * VersionChange methods clear or re-arm the static cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Helper;
using Frontend.UI.Util;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Util;

namespace Frontend.UI.Windows.Main
{
    /// <summary>
    /// Creates and manages behaviour of a BasicToolTip-window.
    /// </summary>
    public class BasicToolTip : Window<MainUI>, IAchievementDataProviderUIWindowOpen, IBtnBackBehaviour
    {
        #region private Members
        /// <summary>
        /// Used when the ToolTip should be positioned other than centered at given position.
        /// </summary>
        EBasicToolTipPosition m_ePosition = EBasicToolTipPosition.Center;
        /// <summary>
        /// Used to manipulate the position while keeping the ToolTip within the view
        /// </summary>
        BoundingRect m_Rect;
        /// <summary>
        /// The x-value of the ToolTip.
        /// </summary>
        float m_fX;
        /// <summary>
        /// The y-value of the ToolTip.
        /// </summary>
        float m_fY;
        /// <summary>
        /// String for the Tooltips Icon name
        /// </summary>
        string m_sIcon = "";
        /// <summary>
        /// Defines the type of the ToolTip.
        /// </summary>
        EBasicToolTipType m_eType;
        /// <summary>
        /// Middle of the screen on x-axis
        /// </summary> 
        private static float s_fViewportHalfWidth;
        /// <summary>Middle of the screen on y-axis</summary>
        private static float s_fViewportHalfHeight;
        #endregion
        /// <summary>
        /// Initialization sequence.
        /// </summary>
        /// <param name="_mainUI"></param>
        public BasicToolTip(MainUI _mainUI)
            : base(_mainUI, "GUI/Main/BasicToolTip.raw.nui", EWindowLayer.ToolTip, "", true)
        {
            // Every size change re-runs UpdatePosition, so the popup is clamped again once its
            // rendered size is known.
            EventHandlers[EventType.SizeChanged] = OnSizeChanged;
        }

        /// <summary>
        /// Add static elements of the class to the preload list
        /// </summary>
        public static void PreloadElements(PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Main/BasicToolTip.raw.nui");
        }
         
        /// <summary>
        /// Opens a BasicToolTip-window on special XY at screen
        /// </summary>
        /// <param name="_eType">Defines the Tooltip type</param>
        /// <param name="_fX">x-value of the Tooltip</param>
        /// <param name="_fY">y-value of the Tooltip</param>
        /// <param name="_sTitle">Title of the Tooltip</param>
        /// <param name="_content">Content of the Tooltip, its type depends on the Tooltip type</param>
        /// <param name="_ePosition">Positioning of the tooltip if used.</param>
        public void Open(EBasicToolTipType _eType, float _fX, float _fY, string _sTitle, object _content, EBasicToolTipPosition _ePosition)
        {
            // Caches the viewport half-sizes on the first call only; UpdatePosition clamps against
            // them, so they must be set before it runs further down.
            CheckInitialized();
            // Register in Back-Button
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            // These fields outlive this call: UpdatePosition and later OnSizeChanged calls read
            // the anchor and placement from them.
            m_eType = _eType;
            m_fX = _fX;
            m_fY = _fY;
            m_ePosition = _ePosition;
            // Cleared on every Open so the coolant icon of an earlier Resource tooltip does not
            // carry over into GetUIWindowOpen for a tooltip of another type.
            m_sIcon = "";

            // Set the most important values like xy, type and title.
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                {
                    LabelProxy lblTitle = factory.Create<LabelProxy>(Name + "@lblTitle");
                    lblTitle.Text = _sTitle;

                    // The switch shows the child group named by
                    // GetSwitchChildElementNameByToolTipType; the labels filled below live in that
                    // group.
                    SwitchProxy toolTipType =
                        factory.Create<SwitchProxy>(Name + "@swtToolTipType");
                    toolTipType.SetCurrentIndexByChildName(
                        GetSwitchChildElementNameByToolTipType(_eType));
                });

            // The content object is cast per type, so content of the wrong type throws
            // InvalidCastException; a type without a case here gets only the title and the switch.
            switch (_eType)
            {
                case EBasicToolTipType.Description:
                case EBasicToolTipType.HugeDescription:
                    {
                        NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                        {
                            // Description and HugeDescription both expect a string and share the
                            // lblDescription element name; only the visible switch child differs.
                            string sDescription = (string)_content;

                            LabelProxy lblDescription =
                                factory.Create<LabelProxy>(Name + "@lblDescription");
                            lblDescription.Text = sDescription;
                        });
                        break;
                    }
                case EBasicToolTipType.IconList:
                    {
                        BasicToolTipIconListData data = (BasicToolTipIconListData)_content;
                        // Each entry pairs a list child on the MultiIconLabel template, named by
                        // its index ("0", "1", ...), with a setup delegate that addresses that
                        // child by the same index name.
                        List<Tuple<ListBoxChild, Action<ProxyFactory>>> lItems =
                            new List<Tuple<ListBoxChild, Action<ProxyFactory>>>();
                        for (int i = 0; i < data.Items.Count; i++)
                        {
                            Tuple<ListBoxChild, Action<ProxyFactory>> t =
                                new Tuple<ListBoxChild, Action<ProxyFactory>>(new ListBoxChild("MultiIconLabel", i.ToString()), CreateIconListItem(i.ToString(), data.Items[i].Icon1Name, data.Items[i].Text, data.Items[i].Icon2Name, data.Items[i].Icon3Name));
                            lItems.Add(t);
                        }

                        NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                        {
                            SwitchProxy swtShowDescription = factory.Create<SwitchProxy>(Name + "@swtShowDescription");
                            // Index 1 hides the description block when Description is null; index
                            // 0 shows it with the text.
                            if (data.Description == null)
                            {
                                swtShowDescription.CurrentIndex = 1;
                            }
                            else
                            {
                                LabelProxy lblDescription =
                                    factory.Create<LabelProxy>(Name + "@lblDescription");
                                lblDescription.Text = data.Description;
                                swtShowDescription.CurrentIndex = 0;
                            }

                            ListBoxProxy lstItems = factory.Create<ListBoxProxy>(Name + "@lstItems");
                            // Children are assigned before the item delegates run, because each
                            // delegate creates proxies under Name.lstItems.<index>.
                            lstItems.Children = lItems.Select(t => t.Item1).ToList();
                            foreach (Tuple<ListBoxChild, Action<ProxyFactory>> t in lItems)
                            {
                                t.Item2.Invoke(factory);
                            }
                        });
                        break;
                    }
                case EBasicToolTipType.Resource:
                    {
                        BasicToolTipResourceData data = (BasicToolTipResourceData)_content;

                        NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                        {
                            SwitchProxy swtStorageAndProduction = factory.Create<SwitchProxy>(Name + "@swtStorageAndProduction");
                            // Storage and production are shown (index 0) only when both ResPerHour
                            // and ResStorage have values; if either is missing, the whole block
                            // switches to index 1.
                            if (data.ResPerHour.HasValue && data.ResStorage.HasValue)
                            {
                                swtStorageAndProduction.CurrentIndex = 0;
                                BitmapProxy imgIcon = factory.Create<BitmapProxy>(Name + "@lblResPerHour.imgIcon");
                                imgIcon.Texture = data.ResourceIcon;
                                // Remembered so GetUIWindowOpen can report a coolant resource
                                // tooltip to the achievement controller.
                                m_sIcon = data.ResourceIcon;

                                LabelProxy lblResStorage = factory.Create<LabelProxy>(Name + ".lblGlobalCapacity@lblText");
                                // Formatted with floor rounding; the per-hour value below uses the
                                // same mode inside the ValuePerHour translation.
                                lblResStorage.Text = Numbers.Format(data.ResStorage.Value, Numbers.ERoundingMode.Floor);

                                LabelProxy lblResPerHour = factory.Create<LabelProxy>(Name + ".lblResPerHour@lblText");
                                lblResPerHour.Text = Localization.TranslateFormat("ValuePerHour", Numbers.Format(
                                    data.ResPerHour.Value, Numbers.ERoundingMode.Floor));
                            }
                            else
                            {
                                swtStorageAndProduction.CurrentIndex = 1;
                            }

                            LabelProxy lblDescription =
                                factory.Create<LabelProxy>(Name + "@lblDescription");
                            lblDescription.Text = data.Description;

                            SwitchProxy swtStorageFullWarning = factory.Create<SwitchProxy>(string.Format("{0}@swtStorageFullWarning", Name));
                            // The warning row shows (index 1) only for text that is neither null
                            // nor empty; otherwise index 0 hides it.
                            if (!string.IsNullOrEmpty(data.StorageFullWarning))
                            {
                                swtStorageFullWarning.CurrentIndex = 1;
                                LabelProxy lblStorageFullWarning = factory.Create<LabelProxy>(string.Format("{0}@lblStorageFullWarning", Name));
                                lblStorageFullWarning.Text = data.StorageFullWarning;
                            }
                            else
                            {
                                swtStorageFullWarning.CurrentIndex = 0;
                            }

                            SwitchProxy swtBonusStorage = factory.Create<SwitchProxy>(string.Format("{0}@swtBonusStorage", Name));
                            // Bonus storage shows (index 1) only when BonusStorage has a value;
                            // its number is passed through the "+" translation key.
                            if (data.BonusStorage.HasValue)
                            {
                                swtBonusStorage.CurrentIndex = 1;
                                LabelProxy lblBonusStorage = factory.Create<LabelProxy>(string.Format("{0}.lblBonusStorage@lblText", Name));
                                lblBonusStorage.Text = Localization.TranslateFormat("+", Numbers.Format(data.BonusStorage.Value));
                            }
                            else
                            {
                                swtBonusStorage.CurrentIndex = 0;
                            }
			     
                           LabelProxy lblProductionPerHourTitle =
                                factory.Create<LabelProxy>(Name + "@lblProductionPerHourTitle");
                            lblProductionPerHourTitle.Text = data.ProductionPerHourTitle;
                        });
                        break;
                    }
                case EBasicToolTipType.StoryModifier:

                    {
                        BasicToolTipStoryModifierData data = (BasicToolTipStoryModifierData)_content;

                        NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                        {
                            // swtIsModified selects index 1 when IsTargetModified is true;
                            // lblModifier receives ModifiedDescription in both cases, whether or
                            // not it is visible.
                            SwitchProxy swtModifier = factory.Create<SwitchProxy>(Name + "@swtIsModified");
                            LabelProxy lblModifier = factory.Create<LabelProxy>(Name + "@lblModifier.lblText");

                            string description = data.Description;
                            string modifiedDescription = data.ModifiedDescription;

                            LabelProxy lblDescription =
                                factory.Create<LabelProxy>(Name + "@lblDescription");
                            lblDescription.Text = description;

                            swtModifier.CurrentIndex = data.IsTargetModified ? 1 : 0;
                            lblModifier.Text = modifiedDescription;

                        });
                        break;
                    }

            }
            // Opened only after the content updates are queued; the position is then computed from
            // m_Rect as set by the latest winToolTipPopup size event.
            Open(false);

            UpdatePosition();
            // Registered once the window is open and removed again in Close;
            // UpdateCurrentAchievement then lets the controller re-evaluate with this provider
            // present.
            AchievementController.Instance.RegisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement(false);
        }

        /// <summary>
        /// Recalculates XY-position of the ToolTip relative to the given position
        /// but within the view
        /// </summary>
        private void UpdatePosition()
        {
            // Shifts the centre by half the popup size towards the requested side, so the popup's
            // edge rather than its centre meets the anchor; for example, Right with a
            // 400-pixel-wide rect adds 200 to x.
            float fXOffset = 0;
            float fYOffset = 0;
            float fHalfWidth = m_Rect.Width / 2;
            float fHalfHeight = m_Rect.Height / 2;
            switch (m_ePosition)
            {
                case EBasicToolTipPosition.Top:
                {
                    fYOffset -= fHalfHeight;
                    break;
                }
                case EBasicToolTipPosition.TopRight:
                {
                    fXOffset += fHalfWidth;
                    fYOffset -= fHalfHeight;
                    break;
                }
                case EBasicToolTipPosition.Right:
                {
                    fXOffset += fHalfWidth;
                    break;
                }
                case EBasicToolTipPosition.BottomRight:
                {
                    fXOffset += fHalfWidth;
                    fYOffset += fHalfHeight;
                    break;
                }
                case EBasicToolTipPosition.Bottom:
                {
                    fYOffset += fHalfHeight;
                    break;
                }
                case EBasicToolTipPosition.BottomLeft:
                {
                    fXOffset -= fHalfWidth;
                    fYOffset += fHalfHeight;
                    break;
                }
                case EBasicToolTipPosition.Left:
                {
                    fXOffset -= fHalfWidth;
                    break;
                }
                case EBasicToolTipPosition.TopLeft:
                {
                    fXOffset -= fHalfWidth;
                    fYOffset -= fHalfHeight;
                    break;
                }
                case EBasicToolTipPosition.Center:
                    break;
            }

            // Coordinates are relative to the viewport centre, which is why the clamps below
            // compare against plus and minus the cached half-sizes.
            float fComputedX = m_fX + fXOffset;
            float fComputedY = m_fY + fYOffset;

            //Restrict the ToolTip to the viewport
            //Right side is out of view
            if (fComputedX + fHalfWidth > s_fViewportHalfWidth)
            {
                // Example with a 1920-pixel viewport (half 960) and a 400-pixel popup (half 200):
                // x = 1100 puts the right edge at 1300, so 340 is subtracted and x becomes 760,
                // with the right edge exactly at 960.
                float fSubW = fComputedX + fHalfWidth - s_fViewportHalfWidth;
                fComputedX -= fSubW;
            }
            //Left side is out of view
            if (fComputedX - fHalfWidth < -s_fViewportHalfWidth)
            {
                // Checked after the right-side clamp, so a popup wider than the viewport ends with
                // its left edge on the left border.
                fComputedX = -s_fViewportHalfWidth + fHalfWidth;
            }
            //Top is out of view
            if (fComputedY - fHalfHeight < -s_fViewportHalfHeight)
            {
                fComputedY = -s_fViewportHalfHeight + fHalfHeight;
            }
            //Bottom is out of view
            if (fComputedY + fHalfHeight > s_fViewportHalfHeight)
            {
                // Checked after the top clamp, so for a popup taller than the viewport this bottom
                // clamp wins and the top edge may lie outside.
                float fSubH = fComputedY + fHalfHeight - s_fViewportHalfHeight;
                fComputedY -= fSubH;
            }

            // The result is applied as a pixel translation of grpPopup, not of the window itself.
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
               {
                   GroupProxy grpPopup =
                       factory.Create<GroupProxy>(Name + ".grpPopup@");
                   grpPopup.TranslationX = new Measure { Count = fComputedX, Unit = Unit.Pixel };
                   grpPopup.TranslationY = new Measure { Count = fComputedY, Unit = Unit.Pixel };
               });
        }

        /// <summary>
        /// Returns a deferred setup for one list row instead of applying it, so Open can run all
        /// rows inside one update after the list's children exist. Icon slot 1 is always switched
        /// to index 1; slots 2 and 3 get index 1 and a texture only when a name is given, and index
        /// 0 otherwise.
        /// </summary>
        private Action<ProxyFactory> CreateIconListItem(string _sName, string _sIconName, string _sText, string _sSecondIconName = null, string _sThirdIconName = null)
        {
            Action<ProxyFactory> output = delegate(ProxyFactory factory) {
                 SwitchProxy imgIcon1 =
                    factory.Create<SwitchProxy>(Name + ".lstItems." + _sName + "@swtIcon1");
                 SwitchProxy imgIcon2 =
                    factory.Create<SwitchProxy>(Name + ".lstItems." + _sName + "@swtIcon2");
                 SwitchProxy imgIcon3 =
                   factory.Create<SwitchProxy>(Name + ".lstItems." + _sName + "@swtIcon3");
                 
                 BitmapProxy imgIcon = factory.Create<BitmapProxy>(Name + ".lstItems." + _sName + "@imgIcon1");
                 imgIcon1.CurrentIndex = 1;
                 imgIcon.Texture = _sIconName;

                if (_sSecondIconName != null)
                {
                    BitmapProxy imgIcon2Alt =
                        factory.Create<BitmapProxy>(Name + ".lstItems." + _sName + "@imgIcon2");
                    imgIcon2.CurrentIndex = 1;
                    imgIcon2Alt.Texture = _sSecondIconName;
                }
                else
                {
                    imgIcon2.CurrentIndex = 0;
                }

                if (_sThirdIconName != null)
                {
                    BitmapProxy imgIcon3Alt =
                        factory.Create<BitmapProxy>(Name + ".lstItems." + _sName + "@imgIcon3");
                    imgIcon3.CurrentIndex = 1;
                    imgIcon3Alt.Texture = _sThirdIconName;
                }
                else
                {
                    imgIcon3.CurrentIndex = 0;
                }
                
                LabelProxy lblText =
                    factory.Create<LabelProxy>(Name + ".lstItems." + _sName + "@lblText");
                lblText.Text = _sText;
            };

            return output;
        }
        
        /// <summary>
        /// Triggered when Window is closed.
        /// </summary>
        /// <param name="_bDeferred"></param>
        public new void Close(bool _bDeferred = false)
        {
            // Declared with new, so this body runs only through a BasicToolTip reference, as
            // OnBtnBackPressed uses it; after closing, it removes the back-button and achievement
            // registrations made in Open.
            base.Close(_bDeferred);
            //Unregister in Back-Button
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            AchievementController.Instance.DeregisterDataProvider(this);
            AchievementController.Instance.UpdateCurrentAchievement(false);
        }

        /// <summary>
        /// Closes window with back button
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            Close();
        }

        /// <summary>
        /// Recalculate when window is resized.
        /// </summary>
        /// <param name="_eventProperties"></param>
        private void OnSizeChanged(EventProperties _eventProperties)
        {
            // Only the popup's own size event updates m_Rect, mapping its local bounds into screen
            // space with the node-to-screen matrix; events from any other source reposition using
            // the previous rect.
            if (_eventProperties.SourceName == "winToolTipPopup")
            {
                WindowSizeEventData eventData = (WindowSizeEventData)_eventProperties.Data;
                m_Rect = SyraLin.Math.Matrix3x2.TransformRect(eventData.NodeToScreenMatrix, eventData.BoundingRectLocal);
            }
            UpdatePosition();
        }

        private static void CheckInitialized()
        {
            // Half-sizes are computed once and stay cached until ResetInitialized or
            // _ResetStaticFields clears the flag; for example, a 1920x1080 viewport gives 960 and
            // 540.
            if (s_bInitialized) return;
            s_fViewportHalfWidth = Application.Instance.ViewportWidth / 2;
            s_fViewportHalfHeight = Application.Instance.ViewportHeight / 2;
            s_bInitialized = true;
        }

        private static bool s_bInitialized = false;

        /// <summary>
        /// Clears the flag and both half-sizes; VersionChangeReset calls this, while
        /// VersionChangeRestart clears only the flag, so the next Open recomputes the half-sizes.
        /// </summary>
        public static void _ResetStaticFields()
        {
            s_bInitialized = false;
            s_fViewportHalfHeight = 0;
            s_fViewportHalfWidth = 0;
        }

        public static void ResetInitialized()
        {
            s_bInitialized = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            // Increments the shared VersionManager counter; VersionChangeInit is the caller here.
            VersionManager.ResetCounter++;
        }


        /// <summary>
        /// Maps a tooltip type to the switch child that displays it; a type not listed returns
        /// null, which Open passes on to SetCurrentIndexByChildName unchanged.
        /// </summary>
        private static string GetSwitchChildElementNameByToolTipType(EBasicToolTipType _eBasicToolTipType)
        {
            switch (_eBasicToolTipType)
            {
                case EBasicToolTipType.Description:
                    return "grpTextToolTip";
                case EBasicToolTipType.IconList:
                    return "grpIconListToolTip";
                case EBasicToolTipType.Resource:
                    return "grpResource";
                case EBasicToolTipType.StoryModifier:
                    return "grpStoryEvent";
                case EBasicToolTipType.HugeDescription:
                    return "grpHugeTextToolTip";
            }

            return null;
        }

        /// <summary>
        /// Reports TooltipCoolantResource only when the last Resource tooltip showed the
        /// IconResCoolant icon; otherwise it returns a new object with its default UIWindow.
        /// </summary>
        GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen IAchievementDataProviderUIWindowOpen.GetUIWindowOpen()
        {
            var mdStepData = new GameStaticData.MDGuidedAchievementStepConditionUIWindowOpen();

            if (m_sIcon == "IconResCoolant")
            {
                mdStepData.UIWindow = MDGuidedAchievementStepConditionUIWindowOpen.EUIWindow.TooltipCoolantResource;
            }

            return mdStepData;
        }

        /// <summary>
        /// Holder of BasicToolTip's cached delegates for VersionManager; nothing is kept in source form.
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

        internal static void VersionChangeReset()
        {
            _ResetStaticFields();
        }

        internal static void VersionChangeRestart()
        {
            ResetInitialized();
        }

        internal static void VersionChangeInit()
        {
            IncrementResetCounter();
        }
    }
}
