/*
 * Builds the cheat window's controls and sends its server cheat commands, handing each step to a
 * legacy method when Version.UseOldVersion is set. In the new layout, most methods create proxies
 * inside a NuiManager.Instance.SendUpdate delegate, addressing each control by a path built from
 * Name, with '@' before the child part; the methods that take a ProxyFactory fill controls inside
 * an update their caller has already opened. Choice lists put a "kind:id" string in each button's
 * Tag, and swtChoice is set to 1 while a list is shown and 0 when it is hidden. Shared fields such
 * as m_sReportDump, the m_Debug* lighting values, the camera move and zoom values and
 * m_MovieCameraQueue are written by SetData and SetReportDump, and read by the methods that draw
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend;
using Frontend.Data;
using Frontend.MDExtensions;
using Frontend.View;
using GameStaticData;
using SyraLin.Config;
using SyraLin.Identity;
using SyraLin.Math;
using SyraLin.Network;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SimulationShared;

namespace Frontend.UI.Windows
{
    public partial class CheatWindow : Window<MainUI>
    {
        /// <summary>
        /// Fills the choice list for the upgrade type selected in m_eSelectedUpgradeType and
        /// switches swtChoice to the list page. The click handler can tell the kinds apart by the
        /// Tag prefix, "unitLevel:" or "tacticalWeapon:".
        /// </summary>
        private void ShowUpgradeChoice()
        {
            if (Version.UseOldVersion)
            {
                // The old layout has its own upgrade flow, so none of the proxies below are built.
                OnSelectUpgradeCB();
            }
            else
            {
                switch (m_eSelectedUpgradeType)
                {
                    case EUpgradeType.UnitLevel:
                        {
                            // OrderBy is lazy, so the units are sorted by Visuals.UIOrder only
                            // when the foreach inside the update delegate walks them.
                            IEnumerable<MDUnit> mdUnits = MDMain.Instance.Units.Values.OrderBy(mdUnit => mdUnit.Visuals.UIOrder);
                            NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
                            {
                                // One child per unit. Its name (IdString) becomes the path segment
                                // that the button and label proxies below use to reach that row.
                                List<ListBoxChild> l_children = new List<ListBoxChild>();

                                ListBoxProxy lstChoices = _factory.Create<ListBoxProxy>(Name + ".grpTabUpgrades.lstChoices@");
                                lstChoices.Children = l_children;

                                SwitchProxy swtChoice = _factory.Create<SwitchProxy>(Name + ".swtChoice@");
                                // Index 1 shows the choice list page, and HideChoice puts it back
                                // to 0.
                                swtChoice.CurrentIndex = 1;

                                foreach (MDUnit mdUnit in mdUnits)
                                {
                                    l_children.Add(new ListBoxChild("ButtonLabel", mdUnit.IdString));

                                    ButtonProxy btnChoice = _factory.Create<ButtonProxy>(Name + ".lstChoices@" + mdUnit.IdString);
                                    // The Tag is "unitLevel:" followed by the unit's IdString. For
                                    // example, a unit with IdString "X" gets the tag
                                    // "unitLevel:X".
                                    btnChoice.Tag = "unitLevel:" + mdUnit.IdString;

                                    // The row's label is addressed as list path + "." + IdString +
                                    // "@lblText", so it sits inside the row created from the child
                                    // of the same name.
                                    LabelProxy btnLbl = _factory.Create<LabelProxy>(Name + ".lstChoices." + mdUnit.IdString + "@lblText");
                                    btnLbl.Text = mdUnit.IdString;
                                }
                            });
                        } break;

                    // Same list shape as the unit case, but built from tactical weapons and tagged
                    // "tacticalWeapon:" + IdString.
                    case EUpgradeType.TacticalWeapon:
                        {
                            IEnumerable<MDTacticalWeapon> mdTws = MDMain.Instance.TacticalWeapons.Values.OrderBy(tw => tw.Visuals.UIOrder);
                            NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
                            {
                                List<ListBoxChild> l_children = new List<ListBoxChild>();

                                ListBoxProxy lstChoices = _factory.Create<ListBoxProxy>(Name + ".grpTabUpgrades.lstChoices@");
                                lstChoices.Children = l_children;

                                SwitchProxy swtChoice = _factory.Create<SwitchProxy>(Name + ".swtChoice@");
                                swtChoice.CurrentIndex = 1;

                                foreach (MDTacticalWeapon mdTw in mdTws)
                                {
                                    l_children.Add(new ListBoxChild("ButtonLabel", mdTw.IdString));

                                    ButtonProxy btnChoice = _factory.Create<ButtonProxy>(Name + ".lstChoices@" + mdTw.IdString);
                                    btnChoice.Tag = "tacticalWeapon:" + mdTw.IdString;

                                    LabelProxy btnLbl = _factory.Create<LabelProxy>(Name + ".lstChoices." + mdTw.IdString + "@lblText");
                                    btnLbl.Text = mdTw.IdString;
                                }
                            });
                        } break;
                    // Any other upgrade type builds no list and leaves swtChoice as it is.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Lists every EAchievement value except None as a button tagged "achievement:" + value
        /// name, then shows the choice page.
        /// </summary>
        private void ShowAchievementChoice()
        {
            if (Version.UseOldVersion)
            {
                OnAchievementsCB();
            }
            else
            {
                NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
                {
                    List<ListBoxChild> l_children = new List<ListBoxChild>();
                    ListBoxProxy lstChoices = _factory.Create<ListBoxProxy>(Name + ".lstChoices@");
                    lstChoices.Children = l_children;

                    // Enum.GetValues returns the values in order of their underlying numbers, so
                    // the buttons appear in that order.
                    foreach (EAchievement eAchievement in (EAchievement[])Enum.GetValues(typeof(EAchievement)))
                    {
                        // None is skipped so it never shows up as a selectable achievement.
                        if (eAchievement == EAchievement.None) continue;
                        l_children.Add(new ListBoxChild("ButtonLabel", eAchievement.ToString()));

                        ButtonProxy btnChoice = _factory.Create<ButtonProxy>(Name + ".lstChoices@" + eAchievement.ToString());
                        // Concatenating the enum uses its name, so the tag matches the child and
                        // label names built from ToString().
                        btnChoice.Tag = "achievement:" + eAchievement;

                        LabelProxy btnLbl = _factory.Create<LabelProxy>(Name + ".lstChoices." + eAchievement.ToString() + "@lblText");
                        btnLbl.Text = eAchievement.ToString();
                    }

                    SwitchProxy swtChoice = _factory.Create<SwitchProxy>(Name + ".swtChoice@");
                    // The switch is set after the list is filled, but both changes go out in the
                    // same SendUpdate batch.
                    swtChoice.CurrentIndex = 1;
                });
            }
        }

        /// <summary>
        /// Puts swtChoice back to page 0, hiding whichever choice list ShowUpgradeChoice or
        /// ShowAchievementChoice put up.
        /// </summary>
        private void HideChoice()
        {
            if (Version.UseOldVersion)
            {
                OnEnemiesCB();
            }
            else
            {
                NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
                {
                    SwitchProxy swtChoice = _factory.Create<SwitchProxy>(Name + ".swtChoice@");
                    swtChoice.CurrentIndex = 0;
                });
            }
        }

        /// <summary>
        /// Sends a raw command string to the server and passes the server's reply string to
        /// _callback, if one is given.
        /// </summary>
        private void SendCheatCommand(string _command, Action<string> _callback = null)
        {
            if (Version.UseOldVersion)
            {
                SendServerCommand(_command, _callback);
            }
            else
            {
                // An asynchronous Begin/End pair: the reply reaches _callback only after the
                // completion delegate runs, not when this method returns.
                DataManager.GameStateChannel.BeginServerCommand(_command, delegate(System.IAsyncResult _result)
                {
                    // EndServerCommand is called even when there is no callback, so every started
                    // command is completed.
                    string result = DataManager.GameStateChannel.EndServerCommand(_result);

                    if (_callback != null)
                    {
                        _callback(result);
                    }

                }, null);
            }
        }

        /// <summary>
        /// Sets the own player's tutorial progress through the server cheat, sent as the number.
        /// </summary>
        private void SetFTUEProgress(EFTUEProgress _progress)
        {
            // The enum is cast to short, so the command carries its number rather than its name.
            // For example, a value of 3 gives "Cheat setftueprogress 3".
            SendCheatCommand(string.Format("Cheat setftueprogress {0}", (short)_progress), null);
        }

        /// <summary>
        /// Copies the current view's lighting, fog and related values into the m_Debug* fields,
        /// then writes them into the editable text boxes as strings.
        /// </summary>
        private void SetData()
        {
            if (Version.UseOldVersion)
            {
                UpdateDebugValues();
            }
            else
            {
                // Each view type fills a different set of fields. Region does not set the cloud,
                // shadow opacity or light scale fields, so those keep whatever values they last
                // held. Any view type not listed leaves every field unchanged.
                switch (Application.Instance.CurrentViewType)
                {
                    case EViewType.Base:
                        {
                            m_DebugAmbientLightColor = Application.Instance.BaseView.AmbientLightColor;
                            m_DebugDiffuseLightColor = Application.Instance.BaseView.DiffuseLightColor;
                            m_DebugDiffuseLightDirection = Application.Instance.BaseView.DiffuseLightDirection;
                            m_DebugFogColor = Application.Instance.BaseView.FogColor;
                            m_DebugFogParameterMin = Application.Instance.BaseView.FogParameterMin;
                            m_DebugFogParameterMax = Application.Instance.BaseView.FogParameterMax;
                            m_DebugCloudParameter = Application.Instance.BaseView.CloudParameter;
                            m_DebugShadowOpacity = Application.Instance.BaseView.ShadowOpacity;
                            m_DebugLightScale = Application.Instance.BaseView.LightScale;
                            //no support for texture repeat here
                            m_DebugTextureRepeat = -1;
                        } break;
                    case EViewType.Region:
                        {
                            m_DebugAmbientLightColor = Application.Instance.RegionView.AmbientLightColor;
                            m_DebugDiffuseLightColor = Application.Instance.RegionView.DiffuseLightColor;
                            m_DebugDiffuseLightDirection = Application.Instance.RegionView.DiffuseLightDirection;
                            m_DebugFogColor = Application.Instance.RegionView.FogColor;
                            m_DebugFogParameterMin = Application.Instance.RegionView.FogParameterMin;
                            m_DebugFogParameterMax = Application.Instance.RegionView.FogParameterMax;
                            // Only the region view supplies a texture repeat value. Base and
                            // combat store -1 instead.
                            m_DebugTextureRepeat = Application.Instance.RegionView.GroundTextureRepeat;
                        } break;
                    case EViewType.Combat:
                        {
                            m_DebugAmbientLightColor = Application.Instance.CombatView.AmbientLightColor;
                            m_DebugDiffuseLightColor = Application.Instance.CombatView.DiffuseLightColor;
                            m_DebugDiffuseLightDirection = Application.Instance.CombatView.DiffuseLightDirection;
                            m_DebugFogColor = Application.Instance.CombatView.FogColor;
                            m_DebugFogParameterMin = Application.Instance.CombatView.FogParameterMin;
                            m_DebugFogParameterMax = Application.Instance.CombatView.FogParameterMax;
                            m_DebugCloudParameter = Application.Instance.CombatView.CloudParameter;
                            m_DebugShadowOpacity = Application.Instance.CombatView.ShadowOpacity;
                            m_DebugLightScale = Application.Instance.CombatView.LightScale;
                            //no support for texture repeat in combat
                            m_DebugTextureRepeat = -1;
                        } break;
                }

                // The text boxes are filled from the fields, not from the view, so they show the
                // values stored by the switch above.
                NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                {
                    TextBoxProxy txtAmbientR = factory.Create<TextBoxProxy>(Name + "@txtAmbientR");
                    TextBoxProxy txtAmbientG = factory.Create<TextBoxProxy>(Name + "@txtAmbientG");
                    TextBoxProxy txtAmbientB = factory.Create<TextBoxProxy>(Name + "@txtAmbientB");

                    TextBoxProxy txtDiffuseR = factory.Create<TextBoxProxy>(Name + "@txtDiffuseR");
                    TextBoxProxy txtDiffuseG = factory.Create<TextBoxProxy>(Name + "@txtDiffuseG");
                    TextBoxProxy txtDiffuseB = factory.Create<TextBoxProxy>(Name + "@txtDiffuseB");

                    TextBoxProxy txtDiffuseX = factory.Create<TextBoxProxy>(Name + "@txtDiffuseX");
                    TextBoxProxy txtDiffuseY = factory.Create<TextBoxProxy>(Name + "@txtDiffuseY");
                    TextBoxProxy txtDiffuseZ = factory.Create<TextBoxProxy>(Name + "@txtDiffuseZ");

                    TextBoxProxy txtFogR = factory.Create<TextBoxProxy>(Name + "@txtFogR");
                    TextBoxProxy txtFogG = factory.Create<TextBoxProxy>(Name + "@txtFogG");
                    TextBoxProxy txtFogB = factory.Create<TextBoxProxy>(Name + "@txtFogB");

                    TextBoxProxy txtFogFrontMin = factory.Create<TextBoxProxy>(Name + "@txtFogFrontMin");
                    TextBoxProxy txtFogFrontMax = factory.Create<TextBoxProxy>(Name + "@txtFogFrontMax");

                    TextBoxProxy txtFogBackMin = factory.Create<TextBoxProxy>(Name + "@txtFogBackMin");
                    TextBoxProxy txtFogBackMax = factory.Create<TextBoxProxy>(Name + "@txtFogBackMax");

                    TextBoxProxy txtTextureRepeat = factory.Create<TextBoxProxy>(Name + "@txtTextureRepeat");

                    TextBoxProxy txtLightScaleX = factory.Create<TextBoxProxy>(Name + "@txtLightScaleX");
                    TextBoxProxy txtLightScaleY = factory.Create<TextBoxProxy>(Name + "@txtLightScaleY");
                    TextBoxProxy txtLightScaleZ = factory.Create<TextBoxProxy>(Name + "@txtLightScaleZ");

                    TextBoxProxy txtShadowOpacity = factory.Create<TextBoxProxy>(Name + "@txtShadowOpacity");

                    TextBoxProxy txtCloud1 = factory.Create<TextBoxProxy>(Name + "@txtCloud1");
                    TextBoxProxy txtCloud2 = factory.Create<TextBoxProxy>(Name + "@txtCloud2");

                    txtAmbientR.Text = m_DebugAmbientLightColor.X.ToString();
                    txtAmbientG.Text = m_DebugAmbientLightColor.Y.ToString();
                    txtAmbientB.Text = m_DebugAmbientLightColor.Z.ToString();

                    txtDiffuseR.Text = m_DebugDiffuseLightColor.X.ToString();
                    txtDiffuseG.Text = m_DebugDiffuseLightColor.Y.ToString();
                    txtDiffuseB.Text = m_DebugDiffuseLightColor.Z.ToString();

                    txtDiffuseX.Text = m_DebugDiffuseLightDirection.X.ToString();
                    txtDiffuseY.Text = m_DebugDiffuseLightDirection.Y.ToString();
                    txtDiffuseZ.Text = m_DebugDiffuseLightDirection.Z.ToString();

                    txtFogR.Text = m_DebugFogColor.X.ToString();
                    txtFogG.Text = m_DebugFogColor.Y.ToString();
                    txtFogB.Text = m_DebugFogColor.Z.ToString();

                    // The X components of the fog min and max vectors go to the "Front" boxes and
                    // the Y components to the "Back" boxes.
                    txtFogFrontMin.Text = m_DebugFogParameterMin.X.ToString();
                    txtFogBackMin.Text = m_DebugFogParameterMin.Y.ToString();

                    txtFogFrontMax.Text = m_DebugFogParameterMax.X.ToString();
                    txtFogBackMax.Text = m_DebugFogParameterMax.Y.ToString();

                    txtTextureRepeat.Text = m_DebugTextureRepeat.ToString();

                    // Shadow opacity is a single value, whereas light scale fills three boxes and
                    // the cloud parameter two.
                    txtShadowOpacity.Text = m_DebugShadowOpacity.ToString();

                    txtLightScaleX.Text = m_DebugLightScale.X.ToString();
                    txtLightScaleY.Text = m_DebugLightScale.Y.ToString();
                    txtLightScaleZ.Text = m_DebugLightScale.Z.ToString();

                    txtCloud1.Text = m_DebugCloudParameter.X.ToString();
                    txtCloud2.Text = m_DebugCloudParameter.Y.ToString();
                });
            }
        }

        /// <summary>
        /// Stores the text that UpdatePlayerProgressProxies and UpdateCombatReportText later put
        /// into the combat report box. It does not redraw anything itself.
        /// </summary>
        public void SetReportDump(string _sReportDump)
        {
            m_sReportDump = _sReportDump;
        }

        /// <summary>
        /// Shows the item at m_iItemPreviewId, with its icon and a multi-line description, and
        /// labels the navigation, tooltip and unlock-window buttons.
        /// </summary>
        private void UpdateItemPreview()
        {
            if (Version.UseOldVersion)
            {
                LegacyUpdateItemPreview();
            }
            else
            {
                NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
                {
                    LabelProxy itemSlotPreviewTextLeft = _factory.Create<LabelProxy>(Name + "@btnPrevItemPreview.lblText");
                    itemSlotPreviewTextLeft.Text = "-";

                    LabelProxy itemSlotPreviewTextRight = _factory.Create<LabelProxy>(Name + "@btnNextItemPreview.lblText");
                    itemSlotPreviewTextRight.Text = "+";

                    LabelProxy itemSlotTooltipPreviewText = _factory.Create<LabelProxy>(Name + "@btnItemTooltipPreview.lblText");
                    itemSlotTooltipPreviewText.Text = "Tooltip";

                    LabelProxy itemBossUnlockWindowText = _factory.Create<LabelProxy>(Name + "@btnItemBossUnlockWindow.lblText");
                    itemBossUnlockWindowText.Text = "Item unlocked window";

                    // The item is looked up by index in the item table, not by Id, so
                    // m_iItemPreviewId is a position in that table.
                    MDItem mdItem = MDMain.Instance.Items.GetByIndex(m_iItemPreviewId);

                    BitmapProxy itemPreview = _factory.Create<BitmapProxy>(Name + "@bmpItemPreview");
                    itemPreview.Texture = mdItem.GetIconReference();

                    // iExp is filled by IsXP through its out parameter, so it must exist before
                    // the format call below.
                    int iExp = 0;

                    LabelProxy itemText = _factory.Create<LabelProxy>(Name + "@lblItemPreviewText");
                    // Each field goes on its own line, separated by "[br]" markers. The last one
                    // reads "yes (n)" when IsXP returns true with n in iExp (for example "yes
                    // (50)"), and "no" otherwise.
                    itemText.Text = string.Format("Id: {0}[br]IdString: {1}[br]IconTexture: {2}" +
                        "[br]DisplayName: {3}[br]UIOrder: {4}[br]Rarity: {5}[br]Category: {6}" +
                        "[br]Target: {7}[br]IsXP: {8}",
                        mdItem.Id, mdItem.IdString, mdItem.GetIconReference(), mdItem.GetTranslatedDisplayName(),
                        mdItem.UIOrder, mdItem.Rarity, mdItem.Category, mdItem.Target, mdItem.IsXP(out iExp) ? string.Format("yes ({0})", iExp) : "no");
                });
            }
        }

        /// <summary>
        /// The old layout has only the icon and one text label for the previewed item.
        /// </summary>
        private void LegacyUpdateItemPreview()
        {
            // Here the item is looked up before the update delegate is created, and the delegate
            // captures it.
            MDItem mdItem = MDMain.Instance.Items.GetByIndex(m_iItemPreviewId);
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
            {
                _factory.Create<BitmapProxy>(Name + "@bmpItemPreview").Texture = mdItem.GetIconReference();
                _factory.Create<LabelProxy>(Name + "@lblItemPreviewText").Text = string.Format("Id: {0}[br]DisplayName: {1}", mdItem.Id, mdItem.GetTranslatedDisplayName());
            });
        }

        /// <summary>
        /// Fills the misc and flags tabs within an update the caller has opened: screen metrics,
        /// the identity value, the player's cheat flags, the client cheats, the combat report, the
        /// cheat button list and two debug toggles.
        /// </summary>
        private void UpdatePlayerProgressProxies(ProxyFactory _factory)
        {
            #region Camera
            // Casts rays through the screen points (0, height) and (width, height), the two ends
            // of one screen edge, and takes the world positions the view gives for them with 0f.
            // The distance between them is shown as the visible area.
            Vector3 cameraPos = Application.Instance.CurrentView.GetWorldPositionFromRay(Application.Instance.CurrentView.GetScreenToWorldRay(new Vector2(0, Application.Instance.ViewportHeight), false), 0f);
            Vector3 cameraPos2 = Application.Instance.CurrentView.GetWorldPositionFromRay(Application.Instance.CurrentView.GetScreenToWorldRay(new Vector2(Application.Instance.ViewportWidth, Application.Instance.ViewportHeight), false), 0f);
            LabelProxy screenWidthLbl = _factory.Create<LabelProxy>(this.Name + ".lblScreenWidth@");
            screenWidthLbl.Text = Application.Instance.ViewportWidth.ToString();
            LabelProxy screenHeightLbl = _factory.Create<LabelProxy>(this.Name + ".lblScreenHeight@");
            screenHeightLbl.Text = Application.Instance.ViewportHeight.ToString();
            LabelProxy screenDpiHLbl = _factory.Create<LabelProxy>(this.Name + ".lblScreenDPIH@");
            screenDpiHLbl.Text = NuiManager.Instance.HorizontalDPI.ToString();
            LabelProxy screenDpiVLbl = _factory.Create<LabelProxy>(this.Name + ".lblScreenDPIV@");
            screenDpiVLbl.Text = NuiManager.Instance.VerticalDPI.ToString();
            LabelProxy screenVisibleArea = _factory.Create<LabelProxy>(this.Name + ".lblScreenVisisbleArea@");
            screenVisibleArea.Text = Vector3.Distance(cameraPos, cameraPos2).ToString();
            #endregion

            //Magma GUID
            #region Magma
            LabelProxy magmaGuidLbl = _factory.Create<LabelProxy>(this.Name + ".lblPlayerGuid@");
            // Shows the "Anonymous" key from the "identity" config section, or an empty string
            // when it is not set.
            magmaGuidLbl.Text = ConfigManager.GetValue<string>("identity", "Anonymous", String.Empty);
            #endregion

            List<ListBoxChild> l_children = new List<ListBoxChild>();


            // The player's raw CheatFlags value is read as an ECheatFlag bit set, so each flag
            // below can be tested on its own.
            ECheatFlag eCheatFlags = (ECheatFlag)DataManager.OwnPlayer.CheatFlags;

            ListBoxProxy lstCheatFlags = _factory.Create<ListBoxProxy>(this.Name + ".grpTabMisc.lstCheatFlags@");
            lstCheatFlags.Children = l_children;

            foreach (ECheatFlag eCheatFlag in (ECheatFlag[])Enum.GetValues(typeof(ECheatFlag)))
            {
                // None is skipped because HasFlag with a zero value is true for every input, so it
                // would always show as on.
                if (eCheatFlag == ECheatFlag.None) continue;
                l_children.Add(new ListBoxChild("ButtonLabelToggle", eCheatFlag.ToString()));

                LabelProxy swtLbl = _factory.Create<LabelProxy>(this.Name + ".grpTabMisc.lstCheatFlags." + eCheatFlag.ToString() + "@lblText");
                swtLbl.Text = eCheatFlag.ToString();

                SwitchProxy swtState = _factory.Create<SwitchProxy>(this.Name + ".grpTabMisc.lstCheatFlags." + eCheatFlag.ToString() + "@swtStates");
                // The switch pages are inverted: index 0 means the flag is set and 1 means it is
                // not. The same mapping is used for the ECheat list and the two debug toggles
                // below.
                swtState.CurrentIndex = (eCheatFlags.HasFlag(eCheatFlag) == true) ? 0 : 1;
            }

            // A new list is created for each list box, so the flags tab does not share its
            // children with the misc tab's list box.
            l_children = new List<ListBoxChild>();
            lstCheatFlags = _factory.Create<ListBoxProxy>(this.Name + ".grpTabFlags.lstCheatFlags@");
            lstCheatFlags.Children = l_children;

            // Unlike the flag list, this one includes every ECheat value with no skip, and reads
            // each one's state from Application.Instance.CheatIsEnabled.
            foreach (ECheat eCheat in (ECheat[])Enum.GetValues(typeof(ECheat)))
            {
                l_children.Add(new ListBoxChild("ButtonLabelToggle", eCheat.ToString()));

                LabelProxy swtLbl = _factory.Create<LabelProxy>(this.Name + ".grpTabFlags.lstCheatFlags." + eCheat.ToString() + "@lblText");
                swtLbl.Text = eCheat.ToString();

                SwitchProxy swtState = _factory.Create<SwitchProxy>(this.Name + ".grpTabFlags.lstCheatFlags." + eCheat.ToString() + "@swtStates");
                swtState.CurrentIndex = (Application.Instance.CheatIsEnabled(eCheat) == true) ? 0 : 1;
            }

            TextBoxProxy txtCombatReport = _factory.Create<TextBoxProxy>(Name + ".grpContent.swtTabContent.grpTabMisc.txtCombatReport@");
            // m_sReportDump goes in as it is here. UpdateCombatReportText swaps a null dump for an
            // empty string.
            txtCombatReport.Text = m_sReportDump;

            l_children = new List<ListBoxChild>();
            ListBoxProxy lstCheatButtons = _factory.Create<ListBoxProxy>(this.Name + ".grpTabMisc.lstCheatButtons@");
            lstCheatButtons.Children = l_children;

            // Each entry of m_CheatButtons is both the row name and its label text, so the entries
            // need to be distinct for their label paths to differ.
            for (int cheat = 0; cheat < m_CheatButtons.Count; cheat++)
            {
                l_children.Add(new ListBoxChild("ButtonLabel", m_CheatButtons[cheat]));

                LabelProxy btnLbl = _factory.Create<LabelProxy>(this.Name + ".grpTabMisc.lstCheatButtons." + m_CheatButtons[cheat] + "@lblText");
                btnLbl.Text = m_CheatButtons[cheat];
            }

            SwitchProxy swtDisconnect = _factory.Create<SwitchProxy>(this.Name + ".btnTDisconnect@swtStates");
            // The config value has to be exactly "true"; string.Compare here is case-sensitive, so
            // "True" or a missing key (default "false") gives index 1.
            swtDisconnect.CurrentIndex = (string.Compare(ConfigManager.GetValue<string>("Debug", "ShowDisconnectButton", "false"), "true") == 0) ? 0 : 1;

            SwitchProxy swtShowGuideStep = _factory.Create<SwitchProxy>(this.Name + ".btnTShowGuideStep@swtStates");
            swtShowGuideStep.CurrentIndex = (string.Compare(ConfigManager.GetValue<string>("Debug", "ShowGuideStep", "false"), "true") == 0) ? 0 : 1;
        }

        /// <summary>
        /// A bool callback that deletes the anonymous identity token only when result is true. A
        /// false result leaves the token in place.
        /// </summary>
        private static void DeleteAnonymousTokenIfConfirmed(bool result)
        {
            if (result)
            {
                IdentityManager.Anonymous.DeleteToken();
            }
        }

        /// <summary>
        /// Shows a cheat command's reply string as fading error text in the "CodeRed" style.
        /// </summary>
        private static void ShowCheatResult(string result)
        {
            Application.Instance.MainUI.ShowFadingErrorText(result, "CodeRed");
        }

        /// <summary>
        /// Refreshes only the combat report box, using an empty string when no report dump has been
        /// set.
        /// </summary>
        private void UpdateCombatReportText(ProxyFactory _factory)
        {
            TextBoxProxy txtCombatReport = _factory.Create<TextBoxProxy>(Name + ".grpContent.swtTabContent.grpTabMisc.txtCombatReport@");
            txtCombatReport.Text = m_sReportDump ?? string.Empty;
        }

        private static void IgnoreResult(bool res)
        {
        }

        private static void IgnoreOtherResult(bool res)
        {
        }

        private static void ShowCheatResultMessage(string result)
        {
            Application.Instance.MainUI.ShowFadingErrorText(result, "CodeRed");
        }

        private static void ShowCheatResultNotice(string result)
        {
            Application.Instance.MainUI.ShowFadingErrorText(result, "CodeRed");
        }

        /// <summary>
        /// Completes the asynchronous story event title request and discards its result.
        /// </summary>
        private static void EndStoryEventLocaTitleGet(System.IAsyncResult a)
        {
            DataManager.GameStateChannel.EndStoryEventLocaDescriptionTitleGet(a);
        }

        /// <summary>
        /// Writes the X, Y and Z of m_CameraMovePositionSource into three separate text boxes.
        /// </summary>
        private void UpdateCameraMoveSourceText(ProxyFactory _factory)
        {
            TextBoxProxy txtCameraMoveSourceX = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceX");
            txtCameraMoveSourceX.Text = m_CameraMovePositionSource.X.ToString();
            TextBoxProxy txtCameraMoveSourceY = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceY");
            txtCameraMoveSourceY.Text = m_CameraMovePositionSource.Y.ToString();
            TextBoxProxy txtCameraMoveSourceZ = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceZ");
            txtCameraMoveSourceZ.Text = m_CameraMovePositionSource.Z.ToString();
        }

        /// <summary>
        /// Writes the X, Y and Z of m_CameraMovePositionTarget into three separate text boxes.
        /// </summary>
        private void UpdateCameraMoveTargetText(ProxyFactory _factory)
        {
            TextBoxProxy txtCameraMoveTargetX = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetX");
            txtCameraMoveTargetX.Text = m_CameraMovePositionTarget.X.ToString();
            TextBoxProxy txtCameraMoveTargetY = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetY");
            txtCameraMoveTargetY.Text = m_CameraMovePositionTarget.Y.ToString();
            TextBoxProxy txtCameraMoveTargetZ = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetZ");
            txtCameraMoveTargetZ.Text = m_CameraMovePositionTarget.Z.ToString();
        }

        /// <summary>
        /// Writes m_CameraZoomFactorSource as text into its box.
        /// </summary>
        private void UpdateCameraZoomSourceText(ProxyFactory _factory)
        {
            TextBoxProxy txtCameraZoomFactorSource = _factory.Create<TextBoxProxy>(Name + "@txtCameraZoomFactorSource");
            txtCameraZoomFactorSource.Text = m_CameraZoomFactorSource.ToString();
        }

        /// <summary>
        /// Writes m_CameraZoomFactorTarget as text into its box.
        /// </summary>
        private void UpdateCameraZoomTargetText(ProxyFactory _factory)
        {
            TextBoxProxy txtCameraZoomFactorTarget = _factory.Create<TextBoxProxy>(Name + "@txtCameraZoomFactorTarget");
            txtCameraZoomFactorTarget.Text = m_CameraZoomFactorTarget.ToString();
        }

        /// <summary>
        /// Rebuilds the movie queue list with one row per entry of m_MovieCameraQueue, labelled
        /// with the entry's seven values.
        /// </summary>
        private void UpdateMovieQueueList(ProxyFactory _factory)
        {
            ListBoxProxy lstMovieQueue = _factory.Create<ListBoxProxy>(Name + "@lstMovieQueue");
            List<ListBoxChild> l_children = new List<ListBoxChild>();
            lstMovieQueue.Children = l_children;
            for (int cameraMove = 0; cameraMove < m_MovieCameraQueue.Count; cameraMove++)
            {
                // Rows are named by position, so the first entry is "QueueItem0", the second
                // "QueueItem1", and so on.
                string itemName = "QueueItem" + cameraMove.ToString();
                l_children.Add(new ListBoxChild("ButtonLabel", itemName));

                LabelProxy itemLabelText = _factory.Create<LabelProxy>(Name + "@" + itemName + ".lblText");
                // String.Join with object[] calls ToString on each of the seven tuple items. Three
                // items of 1, 2 and 3 would start the label "1,2,3,".
                itemLabelText.Text = String.Join(",", new object[] {
                    m_MovieCameraQueue[cameraMove].Item1, m_MovieCameraQueue[cameraMove].Item2, m_MovieCameraQueue[cameraMove].Item3,
                    m_MovieCameraQueue[cameraMove].Item4, m_MovieCameraQueue[cameraMove].Item5, m_MovieCameraQueue[cameraMove].Item6, m_MovieCameraQueue[cameraMove].Item7 });

                ButtonProxy btnRemove = _factory.Create<ButtonProxy>(Name + ".lstMovieQueue@" + itemName);
                // The Tag holds the entry's queue index as text. Removing an entry shifts the
                // later indices, so the list has to be rebuilt after each change to keep the tags
                // pointing at the right entries.
                btnRemove.Tag = cameraMove.ToString();
            }
        }
    }
}
