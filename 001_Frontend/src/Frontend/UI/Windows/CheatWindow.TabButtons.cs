/*
 * Handles the button clicks of the cheat window's scene data, misc, progress, camera and events
 * tabs. Each handler switches on the clicked control's SourceName and reads the current view and
 * its selection from Application.Instance along with values held in the panel's fields. A click
 * either applies settings directly to a view or camera, or builds a text command for
 * SendCheatCommand, often behind a confirmation dialog. Except for the scene data handler, each
 * handler first checks Version.UseOldVersion and passes the event to a different handler when it
 * is set. The m_bCheatItemCamp and m_bCheatBossCamp flags link two clicks: a spawn-camp button
 * arms one, and the next item or boss tap on the progress tab uses it and clears it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Frontend.Data;
using Frontend.View;
using Frontend.View.Region.VisEntities;
using Frontend.View.Region.ViewModes;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Identity;
using SyraLin.Math;

namespace Frontend.UI.Windows
{
    public partial class CheatWindow : Window<MainUI>
    {
        /// <summary>
        /// Scene data tab: btnSave copies the panel's m_Debug* values into the active view and
        /// applies them, and btnReset restores the view's defaults. When the current view is not
        /// Base, Region or Combat, nothing is applied, but the window still closes.
        /// </summary>
        private void TabSceneDataOnButtonClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnSave":
                    // Base and Combat take the same set of values. Region takes
                    // GroundTextureRepeat instead of cloud, shadow and light scale, and it needs
                    // SetTerrainGeneratorTiling after SetSceneData.
                    switch (Application.Instance.CurrentViewType)
                    {
                        case EViewType.Base:
                            Application.Instance.BaseView.AmbientLightColor = m_DebugAmbientLightColor;
                            Application.Instance.BaseView.DiffuseLightColor = m_DebugDiffuseLightColor;
                            Application.Instance.BaseView.DiffuseLightDirection = m_DebugDiffuseLightDirection;
                            Application.Instance.BaseView.FogColor = m_DebugFogColor;
                            Application.Instance.BaseView.FogParameterMin = m_DebugFogParameterMin;
                            Application.Instance.BaseView.FogParameterMax = m_DebugFogParameterMax;
                            Application.Instance.BaseView.CloudParameter = m_DebugCloudParameter;
                            Application.Instance.BaseView.ShadowOpacity = m_DebugShadowOpacity;
                            Application.Instance.BaseView.LightScale = m_DebugLightScale;
                            Application.Instance.BaseView.SetSceneData();
                            break;
                        case EViewType.Region:
                            Application.Instance.RegionView.AmbientLightColor = m_DebugAmbientLightColor;
                            Application.Instance.RegionView.DiffuseLightColor = m_DebugDiffuseLightColor;
                            Application.Instance.RegionView.DiffuseLightDirection = m_DebugDiffuseLightDirection;
                            Application.Instance.RegionView.FogColor = m_DebugFogColor;
                            Application.Instance.RegionView.FogParameterMin = m_DebugFogParameterMin;
                            Application.Instance.RegionView.FogParameterMax = m_DebugFogParameterMax;
                            Application.Instance.RegionView.GroundTextureRepeat = m_DebugTextureRepeat;
                            Application.Instance.RegionView.SetSceneData();
                            Application.Instance.RegionView.SetTerrainGeneratorTiling();
                            break;
                        case EViewType.Combat:
                            Application.Instance.CombatView.AmbientLightColor = m_DebugAmbientLightColor;
                            Application.Instance.CombatView.DiffuseLightColor = m_DebugDiffuseLightColor;
                            Application.Instance.CombatView.DiffuseLightDirection = m_DebugDiffuseLightDirection;
                            Application.Instance.CombatView.FogColor = m_DebugFogColor;
                            Application.Instance.CombatView.FogParameterMin = m_DebugFogParameterMin;
                            Application.Instance.CombatView.FogParameterMax = m_DebugFogParameterMax;
                            Application.Instance.CombatView.CloudParameter = m_DebugCloudParameter;
                            Application.Instance.CombatView.ShadowOpacity = m_DebugShadowOpacity;
                            Application.Instance.CombatView.LightScale = m_DebugLightScale;
                            Application.Instance.CombatView.SetSceneData();
                            break;
                    }
                    Close(true);
                    break;

                case "btnReset":
                    switch (Application.Instance.CurrentViewType)
                    {
                        case EViewType.Base:
                            Application.Instance.BaseView.ResetSceneData();
                            break;
                        case EViewType.Region:
                            Application.Instance.RegionView.ResetSceneData();
                            break;
                        case EViewType.Combat:
                            Application.Instance.CombatView.ResetSceneData();
                            break;
                    }
                    // SetData is called only after the view has reset, so it runs on the restored
                    // state and not on the values the panel was showing.
                    SetData();
                    Close(true);
                    break;
            }
        }

        /// <summary>
        /// Misc tab: cases end with break, not return, so the lstCheatButtons check after the
        /// switch runs for every click, including the named buttons.
        /// </summary>
        private void TabMiscOnButtonClicked(EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnFunctionsClicked(_eventProperties);
                return;
            }

            var application = Application.Instance;

            switch (_eventProperties.SourceName)
            {
                case "btnMoveBase":
                    // Only a selected base in the region view qualifies. Any other view or
                    // selection gets a localized error toast.
                    if (application.CurrentViewType == EViewType.Region && application.RegionView.SelectedEntity != null && application.RegionView.SelectedEntity.Type == EEntityType.Base)
                    {
                        VisBase visBase = application.RegionView.SelectedEntity as VisBase;
                        MoveBase moveBase = new MoveBase(visBase);
                        // The MoveBase mode is flagged as a cheat before it is pushed, then the
                        // window and the region context menu are closed so the move mode can take
                        // input.
                        moveBase.Cheat = true;
                        application.RegionView.PushViewMode(moveBase);
                        Close(false);
                        application.RegionView.UI.CloseContextMenu();
                    }
                    else
                    {
                        application.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("Please select a base in the region view!"), "CodeRed");
                    }
                    break;

                case "btnSuspendPlayer":
                    if (application.CurrentViewType == EViewType.Region && application.RegionView.SelectedEntity != null && application.RegionView.SelectedEntity.Type == EEntityType.Base)
                    {
                        // The player id comes from the region view's CurrentRegiontargetInfo, not
                        // from the selected entity object. The selection check above only guards
                        // that a base is selected.
                        string command = string.Format("Cheat playersuspend {0}", application.RegionView.CurrentRegiontargetInfo.OwnerPlayerId);
                        SendCheatCommand(command, ShowCheatResult);
                    }
                    else
                    {
                        application.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("Please select a base in the region view!"), "CodeRed");
                    }
                    break;

                case "btnShowBuildingUpgrade":
                    if (application.CurrentViewType == EViewType.Base && application.BaseView.SelectedEntity != null && application.BaseView.SelectedEntity.Type == Frontend.View.Base.VisEntities.EEntityType.Building)
                    {
                        Frontend.View.Base.VisEntities.VisBuilding building = application.BaseView.SelectedEntity as Frontend.View.Base.VisEntities.VisBuilding;
                        // Opens the level-up window from the building's current level to the next
                        // one; for example, a building at level 4 shows 4 to 5.
                        application.BaseView.UI.OpenBuildingLevelUpWindow(building.BuildingObject.MDBuildingId, building.BuildingObject.UpgradeLevel, building.BuildingObject.UpgradeLevel + 1, false, true);
                        Close(false);
                    }
                    else
                    {
                        application.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("Please select a building in the base view!"), "CodeRed");
                    }
                    break;

                case "btnLoadReportDump":
                    // m_sReportDump holds the text last pasted by btnPaste; an empty or null dump
                    // does nothing.
                    if (m_sReportDump != null && m_sReportDump.Length > 0)
                    {
                        using (MemoryStream output = new MemoryStream())
                        {
                            // The dump is Base64 text holding a raw deflate stream.
                            // Malformed text or data that is not a deflate stream is ignored and
                            // nothing is loaded.
                            try
                            {
                                using (DeflateStream deflate = new DeflateStream(new MemoryStream(Convert.FromBase64String(m_sReportDump)), CompressionMode.Decompress))
                                {
                                    deflate.CopyTo(output);
                                }
                            }
                            catch (FormatException)
                            {
                                // This break leaves the switch case; the using blocks still
                                // dispose the streams on the way out.
                                break;
                            }
                            catch (InvalidDataException)
                            {
                                break;
                            }

                            byte[] reportData = output.ToArray();
                            if (reportData != null && reportData.Length > 0)
                            {
                                // Decompressed data whose first byte is neither 1 nor 2 gets a
                                // byte 1 prepended. For example, 10 bytes starting with 5 become
                                // 11 bytes starting with 1, 5. Data that already starts with 1 or
                                // 2 is parsed as is.
                                if (reportData[0] != 1 && reportData[0] != 2)
                                {
                                    byte[] versioned = new byte[reportData.Length + 1];
                                    reportData.CopyTo(versioned, 1);
                                    versioned[0] = 1;
                                    reportData = versioned;
                                }

                                Frontend.Data.CombatReport report = Frontend.Data.CombatReport.Parse(reportData);
                                // When Parse returns null, nothing happens and the window stays
                                // open.
                                if (report != null)
                                {
                                    // A parsed report opens the combat view in replay mode. The
                                    // window closes and the messenger window is slid out so the
                                    // replay is visible.
                                    application.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Replay, report), null, null);
                                    Close(true);
                                    application.MainUI.SlideOutMessengerWindow();
                                }
                            }
                        }
                    }
                    break;

                case "btnCopy":
                    if (m_sReportDump != null && m_sReportDump.Length > 0)
                    {
                        SyraLin.Input.Clipboard.SetText(m_sReportDump);
                    }
                    break;

                case "btnPaste":
                    // The clipboard text is stored first and then pushed to the txtCombatReport
                    // text box through a NUI update; a null clipboard shows as an empty box.
                    m_sReportDump = SyraLin.Input.Clipboard.GetText();
                    NuiManager.Instance.SendUpdate((ProxyFactory _factory) =>
                    {
                        TextBoxProxy textBox = _factory.Create<TextBoxProxy>(Name + ".grpContent.swtTabContent.grpTabMisc.txtCombatReport@");
                        textBox.Text = m_sReportDump ?? string.Empty;
                    });
                    break;

                case "btnGoToPOI":
                    // Looks up m_iSelectedPOIId in the static point-of-interest table. An unknown
                    // id is ignored, and the region view is focused whatever view is current.
                    MDPointOfInterest pointOfInterest = MDMain.Instance.PointsOfInterestsStatic.GetById(m_iSelectedPOIId);
                    if (pointOfInterest != null)
                    {
                        IntVector2 gridPosition = new IntVector2(pointOfInterest.X, pointOfInterest.Y);
                        application.RegionView.FocusGridPosition(gridPosition, true);
                    }
                    break;

                case "btnLog":
                    application.IntroView.UI.LogWindow.Open();
                    Close(true);
                    break;

                case "btnHideUI":
                    // The window closes before the HideUI cheat is called, in every branch.
                    Close(true);
                    // When HideUI is already on and a paused replay is showing, the replay is
                    // resumed at normal speed instead of showing the re-enable hint.
                    if (application.CheatIsEnabled(ECheat.HideUI))
                    {
                        bool resumed = false;
                        if (application.CurrentViewType == EViewType.Combat && application.CombatView.CombatMode == ECombatMode.Replay && application.CombatView.CombatPaused)
                        {
                            application.CombatView.SetCombatSpeed(CombatUI.ESpectateSpeed.Normal);
                            resumed = true;
                        }
                        if (!resumed)
                        {
                            application.MainUI.ShowFadingErrorText("Double tap to re-enable UI", "FactionColorNPC");
                        }
                    }
                    // Called on every click of this button, whether HideUI was already enabled or
                    // not.
                    application.Cheat(ECheat.HideUI, true);
                    break;

                case "btnSpawnPlayers":
                    // The three spawn-player buttons differ only in the command word. Each passes
                    // m_iSpawnPlayersArg1 and m_iSpawnPlayersArg2, and all go through the
                    // confirmation in SendSpawnPlayerCheat.
                    SendSpawnPlayerCheat(string.Format("Cheat playercreate {0} {1}", m_iSpawnPlayersArg1, m_iSpawnPlayersArg2));
                    break;

                case "btnSpawnPlayersPerformance":
                    SendSpawnPlayerCheat(string.Format("Cheat playercreateperformancetest {0} {1}", m_iSpawnPlayersArg1, m_iSpawnPlayersArg2));
                    break;

                case "btnSpawnPlayersPerformanceOverTime":
                    SendSpawnPlayerCheat(string.Format("Cheat playercreateovertime {0} {1}", m_iSpawnPlayersArg1, m_iSpawnPlayersArg2));
                    break;

                case "btnAchievementSelector":
                    ShowAchievementChoice();
                    break;

                case "btnStartAchievement":
                    // EAchievement.None means nothing is selected. Any other value is written into
                    // the command by its enum name.
                    if (m_eSelectedAchievement != EAchievement.None)
                    {
                        SendCheatCommand(string.Format("Cheat triggerachievement {0}", m_eSelectedAchievement), null);
                    }
                    break;

                case "btnAchievementsWindow":
                    Console.WriteLine("Search provider");
                    // Every identity provider that also implements IAchievementsProvider gets Show
                    // called, so more than one achievements view can open from one click.
                    foreach (IIdentityProvider provider in IdentityManager.Provider)
                    {
                        IAchievementsProvider achievementsProvider = provider as IAchievementsProvider;
                        if (achievementsProvider != null)
                        {
                            Console.WriteLine("found provider {0} {1}", provider.Status, provider.Type);
                            achievementsProvider.Show();
                        }
                    }
                    break;
            }

            // Any button inside lstCheatButtons sends its own control name as the cheat, for
            // example a button named X sends "Cheat X".
            if (_eventProperties.SourcePath.Contains("lstCheatButtons"))
            {
                SendCheatCommand(string.Format("Cheat {0}", _eventProperties.SourceName), null);
            }
        }

        /// <summary>
        /// Asks the user to confirm before a player-spawn command is sent; the lambda captures
        /// _sCommand, so the confirmed text is exactly the one shown in the dialog.
        /// </summary>
        private void SendSpawnPlayerCheat(string _sCommand)
        {
            if (Version.UseOldVersion)
            {
                OnCheatButtonClicked(_sCommand);
                return;
            }

            UI.OpenMessageConfirmationWindow("Confirm?", "Do you want to send the command \"" + _sCommand + "\"? This command might put the server under massive load. Are you sure?", _proceed =>
            {
                if (_proceed)
                {
                    SendCheatCommand(_sCommand, null);
                }
            });
        }

        /// <summary>
        /// Progress tab: the shared "button" case is told apart by SourcePath group (grpFTUE,
        /// grpItems, grpBosses), and each button's Tag carries the enum name or id it acts on.
        /// </summary>
        private void TabProgressOnButtonClicked(EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnScenarioClicked(_eventProperties);
                return;
            }

            Application application = Application.Instance;

            switch (_eventProperties.SourceName)
            {
                case "button":
                {
                    ButtonEventData buttonData = (ButtonEventData)_eventProperties.Data;

                    if (_eventProperties.SourcePath.Contains("grpFTUE"))
                    {
                        EFTUEProgress progress = EFTUEProgress.GameStart;
                        // A Tag that is not an EFTUEProgress name opens no dialog; the handler
                        // returns in both cases.
                        if (Enum.TryParse(buttonData.Tag, out progress))
                        {
                            UI.OpenMessageConfirmationWindow("Confirm?", "Set progress to  " + progress.ToString() + "?", _proceed =>
                            {
                                if (_proceed)
                                {
                                    SetFTUEProgress(progress);
                                }
                            });
                        }
                        return;
                    }

                    if (_eventProperties.SourcePath.Contains("grpItems"))
                    {
                        int iMdItemid = 0;
                        if (!int.TryParse(buttonData.Tag, out iMdItemid))
                            return;

                        MDItem item = MDMain.Instance.Items.GetById(iMdItemid);
                        if (item == null)
                            return;

                        // Set by btnSpawnItemCamp. It is cleared before the dialog opens, so the
                        // next item tap grants items normally even if this dialog is declined.
                        if (m_bCheatItemCamp)
                        {
                            m_bCheatItemCamp = false;
                            UI.OpenMessageConfirmationWindow("Confirm?", "Do you want to cheat the Item camp level " + m_sSelectedLevel + " with item " + item.DisplayName + "?", _proceed =>
                            {
                                if (_proceed)
                                {
                                    // The item command is sent only after the camp spawn returns
                                    // a non-empty reply.
                                    string additionalCommand = string.Format("spawninjectable {0} 1 {1} {2} 102", 8, m_sSelectedLevel, iMdItemid);
                                    SendCheatCommand(string.Format("spawninjectable 103 1 {0} 101", m_sSelectedLevel), _result =>
                                    {
                                        if (!string.IsNullOrEmpty(_result))
                                        {
                                            SendCheatCommand(additionalCommand, null);
                                        }
                                    });
                                }
                            });
                            return;
                        }

                        int amount;
                        // m_sSelectedAmount must parse to a positive integer. "0", "-3" or
                        // non-numeric text ends the click silently.
                        if (!int.TryParse(m_sSelectedAmount, out amount) || amount <= 0)
                            return;

                        // The message uses the raw m_sSelectedAmount text and picks "items" only
                        // when the amount is above 1.
                        UI.OpenMessageConfirmationWindow("Confirm?", "Add " + m_sSelectedAmount + " " + (amount > 1 ? "items" : "item") + " of type \"" + item.DisplayName + "\"?", _proceed =>
                        {
                            if (_proceed)
                            {
                                SendCheatCommand(string.Format("spawninjectable {0} {1} {2} {3}", 8, amount, m_sSelectedLevel, iMdItemid), null);
                            }
                        });
                        return;
                    }

                    // Only grpBosses buttons reach the boss code; "button" clicks from any other
                    // group are ignored.
                    if (!_eventProperties.SourcePath.Contains("grpBosses"))
                        return;

                    int iBossSequenceId = 0;
                    if (!int.TryParse(buttonData.Tag, out iBossSequenceId))
                        return;

                    // The Tag holds the boss sequence number, not its id. The first BossData entry
                    // with that sequence number is used, and its Id goes into solve_boss.
                    MDBossTableData boss = MDMain.Instance.BossData.FirstOrDefault(_boss => _boss.SequenceNumber == iBossSequenceId);
                    if (boss == null)
                        return;

                    MDItem lootItem = MDMain.Instance.Items.GetById(boss.LootItem.ReferenceId);

                    // Set by btnSpawnBoss and cleared here, like the item camp flag. Declining the
                    // dialog still disarms it.
                    if (m_bCheatBossCamp)
                    {
                        m_bCheatBossCamp = false;
                        UI.OpenMessageConfirmationWindow("Confirm?", "Do you want to cheat the Boss camp level " + m_sSelectedLevel + " with item " + lootItem.DisplayName + "?", _proceed =>
                        {
                            if (_proceed)
                            {
                                // Spawn the camp, then add the loot item, then solve the boss;
                                // each step runs only after a non-empty reply to the one before.
                                string additionalCommand = string.Format("spawninjectable {0} 1 {1} {2} 102", 0x1150f, m_sSelectedLevel, boss.LootItem.ReferenceId);
                                string attackCommand = string.Format("solve_boss {0}", boss.Id);
                                SendCheatCommand(string.Format("spawninjectable 105 1 {0} 101", m_sSelectedLevel), _result =>
                                {
                                    if (!string.IsNullOrEmpty(_result))
                                    {
                                        SendCheatCommand(additionalCommand, _response =>
                                        {
                                            if (!string.IsNullOrEmpty(_response))
                                            {
                                                SendCheatCommand(attackCommand, null);
                                            }
                                        });
                                    }
                                });
                            }
                        });
                        return;
                    }

                    // Without the camp flag, a boss tap only asks to solve that boss by its Id.
                    UI.OpenMessageConfirmationWindow("Confirm?", "Solve boss #" + boss.SequenceNumber.ToString() + " to perform \"" + lootItem.DisplayName + "\"?", _proceed =>
                    {
                        if (_proceed)
                        {
                            SendCheatCommand(string.Format("solve_boss {0}", boss.Id), null);
                        }
                    });
                    return;
                }

                // The five spawn buttons each send spawnnpc with a fixed number and the selected
                // level; no confirmation is asked.
                case "btnSpawn1":
                    SendCheatCommand(string.Format("Cheat spawnnpc {0} {1}", 2, m_sSelectedLevel), null);
                    return;

                case "btnSpawn2":
                    SendCheatCommand(string.Format("Cheat spawnnpc {0} {1}", 4, m_sSelectedLevel), null);
                    return;

                case "btnSpawn3":
                    SendCheatCommand(string.Format("Cheat spawnnpc {0} {1}", 5, m_sSelectedLevel), null);
                    return;

                case "btnSpawn4":
                    SendCheatCommand(string.Format("Cheat spawnnpc {0} {1}", 1, m_sSelectedLevel), null);
                    return;

                case "btnSpawn5":
                    SendCheatCommand(string.Format("Cheat spawnnpc {0} {1}", 3, m_sSelectedLevel), null);
                    return;

                case "btnSpawnItemCamp":
                    // Arms the item-camp flag and asks the user to pick an item; the camp is
                    // spawned by the next grpItems tap, not by this click.
                    m_bCheatItemCamp = true;
                    UI.OpenMessageConfirmationWindow("Set item?", "Please tap on an item from The \"Grant Item\" list", IgnoreResult);
                    return;

                case "btnSpawnBoss":
                    m_bCheatBossCamp = true;
                    UI.OpenMessageConfirmationWindow("Set item?", "Please tap on an item from The \"Solve Boss\" list", IgnoreOtherResult);
                    return;

                case "btnConquerFort":
                    // Any selected region entity works. Its grid position is sent with the
                    // selected range and minute offset, and any other view or no selection shows
                    // an error toast.
                    if (application.CurrentViewType == EViewType.Region && application.RegionView.SelectedEntity != null)
                    {
                        IntVector2 position = application.RegionView.SelectedEntity.PositionGrid;
                        SendCheatCommand(string.Format("Cheat claimforts {0} {1} {2} {3}", m_iSelectedConquerFortRange, m_iSelectedConquerFortMinutesOffset, position.X, position.Y), null);
                        return;
                    }
                    application.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("Please select a target in the region view!"), "CodeRed");
                    return;

                case "btnTimeJump":
                    // The time jump needs a value above zero, for example 1.5 hours is sent as
                    // "Cheat timejump 5400". Zero or a negative value shows an error toast.
                    if (m_fSelectedTimeJumpHours > 0f)
                    {
                        UI.OpenMessageConfirmationWindow("Confirm!", string.Format("Are you sure you want to advance time by {0} hours?", m_fSelectedTimeJumpHours), _result =>
                        {
                            if (_result)
                            {
                                // Hours are sent as seconds; the panel closes after the reply.
                                SendCheatCommand("Cheat timejump " + (m_fSelectedTimeJumpHours * 3600f), _response =>
                                {
                                    // The reply text is shown in green whatever it says, and the
                                    // window closes once the reply arrives.
                                    application.MainUI.ShowFadingErrorText(_response, "CodeGreen");
                                    Close(false);
                                });
                            }
                        });
                        return;
                    }
                    application.MainUI.ShowFadingErrorText("Advance time by 0 hours? You shouldn't work here, dufus...", "CodeRed");
                    return;

                case "btnIncreaseFuelRodCount":
                    SendCheatCommand("Cheat FuelRodUseCountIncrease", null);
                    return;

                case "btnResetNPCDefBoost":
                    if (application.CurrentViewType == EViewType.Region && application.RegionView.SelectedEntity != null)
                    {
                        EEntityType entityType = application.RegionView.SelectedEntity.Type;
                        // Only NPC camps, forts and outposts qualify. Each is cast to its own Vis
                        // type to read the id, and an id of 0 sends nothing.
                        if (entityType == EEntityType.NPCCamp || entityType == EEntityType.Fort || entityType == EEntityType.Outpost)
                        {
                            long entityId = 0L;
                            switch (entityType)
                            {
                                case EEntityType.NPCCamp:
                                    entityId = (application.RegionView.SelectedEntity as VisNPCCamp).Id;
                                    break;
                                case EEntityType.Fort:
                                    entityId = (application.RegionView.SelectedEntity as VisFort).Id;
                                    break;
                                case EEntityType.Outpost:
                                    entityId = (application.RegionView.SelectedEntity as VisOutpost).Id;
                                    break;
                            }
                            if (entityId > 0L)
                            {
                                SendCheatCommand(string.Format("Cheat NPCBaseSetDefenseBoostDeclineDone {0}", entityId), ShowCheatResultMessage);
                            }
                            return;
                        }
                    }
                    application.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("Please select any NPC entity in the region view!"), "CodeRed");
                    return;

                case "btnLootContingent":
                    // A value of -1 or below means no contingent is set; 0 and above are sent.
                    if (m_iLootContingent > -1)
                    {
                        SendCheatCommand(string.Format("Cheat setlootcontingent {0}", m_iLootContingent), ShowCheatResultNotice);
                    }
                    return;

                case "btnTriggerCounterAttack":
                    // With no level selected the command is sent without an argument; otherwise
                    // the level text is appended.
                    if (string.IsNullOrEmpty(m_sSelectedLevel))
                    {
                        SendCheatCommand("Cheat triggercounterattack", null);
                        return;
                    }
                    SendCheatCommand(string.Format("Cheat triggercounterattack {0}", m_sSelectedLevel), null);
                    return;

                case "btnTriggerCounterAttackFort":
                    // The cast gives null unless the region view's selection is a fort, and then
                    // nothing is sent and no error is shown; the current view type is not checked.
                    VisFort fort = Application.Instance.RegionView.SelectedEntity as VisFort;
                    if (fort != null)
                    {
                        SendCheatCommand(string.Format("Cheat fortcounterattack {0}", fort.Id), null);
                    }
                    return;
            }
        }

        /// <summary>
        /// Camera tab: btnSave applies the panel's camera values to the active view's camera, and
        /// btnReset restores the camera settings from the base data.
        /// </summary>
        private void TabCameraOnButtonClicked(EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnBtnClick(_eventProperties);
                return;
            }

            switch (_eventProperties.SourceName)
            {
                case "btnSave":
                {
                    Frontend.View.Camera.VisCamera camera = null;
                    switch (Application.Instance.CurrentViewType)
                    {
                        case EViewType.Base:
                            camera = Application.Instance.BaseView.Camera;
                            break;
                        case EViewType.Region:
                            camera = Application.Instance.RegionView.Camera;
                            break;
                        case EViewType.Combat:
                            camera = Application.Instance.CombatView.Camera;
                            break;
                    }
                    // A view type other than Base, Region or Combat has no camera here, and the
                    // save is ignored.
                    if (camera == null)
                        return;

                    camera.FreeMode = m_CameraMoveFreeMode;
                    // The panel keeps pitch in degrees, with X as the minimum and Y as the
                    // maximum, converted to radians here. Height is likewise a min/max pair, and
                    // the angle is taken as Euler rotation. Save leaves the window open.
                    camera.SetPitch(MathTools.DegreesToRadians(m_DebugCameraPitch.X), MathTools.DegreesToRadians(m_DebugCameraPitch.Y));
                    camera.SetHeight(m_DebugCameraHeight.X, m_DebugCameraHeight.Y);
                    camera.SetRotationMatrix(Matrix.FromEulerRotation(m_DebugCameraAngle));
                    return;
                }

                case "btnReset":
                {
                    Frontend.View.Camera.VisCamera camera = null;
                    switch (Application.Instance.CurrentViewType)
                    {
                        case EViewType.Base:
                            camera = Application.Instance.BaseView.Camera;
                            break;
                        case EViewType.Region:
                            camera = Application.Instance.RegionView.Camera;
                            break;
                        case EViewType.Combat:
                            camera = Application.Instance.CombatView.Camera;
                            break;
                    }
                    if (camera != null)
                    {
                        CameraSettings settings = MDMain.Instance.Base.CameraSettings;
                        // Only the pitch fields are written back to the panel from the settings.
                        // m_DebugCameraHeight keeps its old values even though the camera height
                        // is reset.
                        m_DebugCameraPitch.X = settings.CameraMinPitch;
                        m_DebugCameraPitch.Y = settings.CameraMaxPitch;
                        camera.FreeMode = false;
                        camera.SetPitch(MathTools.DegreesToRadians(m_DebugCameraPitch.X), MathTools.DegreesToRadians(m_DebugCameraPitch.Y));
                        camera.SetHeight(settings.CameraMinHeight, settings.CameraMaxHeight);
                        camera.SetRotationMatrix(Matrix.Identity);
                    }
                    // Unlike save, reset closes the window even when there is no camera.
                    Close(true);
                    return;
                }
            }
        }

        /// <summary>
        /// Events tab: buttons whose names contain an underscore and "add" or "remove" shift the
        /// world start date, and the rest are matched by exact name.
        /// </summary>
        private void TabEventsOnButtonClicked(EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnCheatBtnClick(_eventProperties);
                return;
            }

            // The name is lowercased first, so "Add" and "ADD" both match. A name holding "remove"
            // counts as removing even if it also holds "add".
            string sourceName = _eventProperties.SourceName.ToLower();
            if (sourceName.Contains("_") && (sourceName.Contains("remove") || sourceName.Contains("add")))
            {
                int direction = sourceName.Contains("remove") ? -1 : 1;
                int seconds = 0;
                // The number after the first underscore is the offset in seconds. For example, a
                // name such as btnAdd_3600 sets the start date to one hour after the current UTC
                // time, and btnRemove_3600 to one hour before. When that part is not a number,
                // nothing is sent.
                if (int.TryParse(sourceName.Split('_')[1], out seconds))
                {
                    DateTime startDate = DateTime.UtcNow.AddSeconds(direction * seconds);
                    // The date is sent in UTC as "yyyy-MM-dd HH:mm:ss", for example "2030-01-02
                    // 03:04:05" for that moment.
                    SendCheatCommand(string.Format("Cheat WorldSetStartDate {0}", startDate.ToString("yyyy-MM-dd HH:mm:ss")), null);
                }
                return;
            }

            if (_eventProperties.SourceName == "btnStartEvent")
            {
                SendCheatCommand(string.Format("Cheat StoryEventStart {0} {1} {2}", m_iSelectedStoryID, m_iSelectedStoryDelay, m_iSelectedStoryDuration), null);
                return;
            }

            if (_eventProperties.SourceName == "btnResetEvent")
            {
                // Uses the asynchronous begin/end pattern: the lambda starts the title request for
                // the selected story id, and EndStoryEventLocaTitleGet handles the result when the
                // callback fires.
                DataManager.GameStateCommand((AsyncCallback _callback) =>
                {
                    DataManager.GameStateChannel.BeginStoryEventLocaDescriptionTitleGet(new int[] { m_iSelectedStoryID }, _callback, null);
                }, EndStoryEventLocaTitleGet);
                return;
            }

            if (_eventProperties.SourceName == "btnStoryReadReset")
            {
                SendCheatCommand(string.Format("Cheat StoryeventReadReset {0}", m_iSelectedReadResetId), null);
            }
        }
    }
}
