/*
 * Routes clicks in the cheat window to actions. Tab buttons switch the content page. The control,
 * function and scenario handlers match the clicked element's name or path, then either change
 * local view state or build a text command for SendCheatCommand. Several handlers read selections
 * held in fields of the class, such as the cheat parameter, selected level, upgrade, achievement,
 * point of interest and time jump, so other parts of the window must set those fields before the
 * buttons are pressed. Riskier commands ask for confirmation first, and some chain a follow-up
 * command that is sent only after the previous one returned a non-empty response.
 */
using EViewType = Frontend.View.EViewType;
namespace Frontend.UI.Windows
{
    using Frontend.DataExtensions;
    using Magma.NUI;
    using Magma.NUI.Events;
    using Magma.NUI.Proxy;
    using SyraLin.Identity;
    using SyraLin.Input;
    using SyraLin.Localization;
    using SyraLin.Math;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;

    public partial class CheatWindow : Window<MainUI>
    {
        /// <summary>
        /// Maps a tab button name to its ETab value and shows that page. Names not listed in the
        /// switch leave the value null, so unknown buttons are ignored.
        /// </summary>
        private void OnTabClicked(string _tabName)
        {
            ETab? nullable = null;
            switch (_tabName)
            {
                case "TabResources":
                    nullable = ETab.Resources;
                    break;

                case "TabSceneData":
                    nullable = ETab.SceneData;
                    break;

                case "TabMisc":
                    nullable = ETab.Misc;
                    break;

                case "TabProgress":
                    nullable = ETab.Progress;
                    break;

                case "TabInfo":
                    nullable = ETab.Info;
                    break;

                case "TabCamera":
                    nullable = ETab.Camera;
                    break;

                case "TabEvents":
                    nullable = ETab.Events;
                    break;

                case "TabMovie":
                    nullable = ETab.Movie;
                    break;

                case "TabFlags":
                    nullable = ETab.Flags;
                    break;
            }
            // Nothing happens for an unknown name or for the tab that is already open, so repeated
            // clicks do not resend the page switch or rebuild the content.
            if ((nullable != null) && (m_CurrentTab != nullable.Value))
            {
                // The current tab is stored before the UI update is queued, so UpdateTab below
                // already works with the new tab.
                m_CurrentTab = nullable.Value;
                // Asks the factory to call SetPage on the tab content switch after a 0.01 second
                // delay, passing the switch proxy and the clicked name. The page to show is
                // therefore selected by the button's own name, for example "TabFlags".
                NuiManager.Instance.SendUpdate(delegate (ProxyFactory _factory) {
                    Type[] types = new Type[] { typeof(Node), typeof(SwitchProxy) };
                    object[] parameters = new object[] { NuiManager.Instance.GetProxy(Name + ".grpContent.swtTabContent"), _tabName };
                    _factory.CallMethodDelayed("SetPage", 0.01f, types, parameters);
                });
                // Refreshes the data shown for the newly selected tab.
                UpdateTab();
            }
        }

        /// <summary>
        /// Handles the controls on the resource and progress pages. Specific button names are
        /// checked first, then any path containing ".PowerLevel". Every other click falls into the
        /// generic add or remove branch at the end, which always sends an AddResources command,
        /// with all zeros if nothing matched.
        /// </summary>
        private void OnControlClicked(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "btnDeletePlayer")
            {
                // Deletion is left to DeleteAnonymousTokenIfConfirmed, which receives the yes or
                // no answer of the confirmation window.
                this.UI.OpenMessageConfirmationWindow("Delete player?", "Are you sure you want to delete player " + Data.DataManager.OwnPlayer.Name + "?", new Action<bool>(DeleteAnonymousTokenIfConfirmed));
            }
            else if (_eventProperties.SourceName == "btnRepairBase")
            {
                // Sets the main base's hit point ratio to 100, while the damage button below sends
                // 0 for the same base.
                this.SendCheatCommand(string.Format("Cheat SetBaseHpRatio {0} {1}", Data.DataManager.OwnPlayer.MainBase, 100), null);
            }
            else if (_eventProperties.SourceName == "btnDamageBase")
            {
                this.SendCheatCommand(string.Format("Cheat SetBaseHpRatio {0} {1}", Data.DataManager.OwnPlayer.MainBase, 0), null);
            }
            else if (_eventProperties.SourceName == "btnMakeMeRich")
            {
                // Sends the same large amount for the first four resource slots and zero for the
                // fifth. This command has five arguments, while the other AddResources commands
                // here send seven.
                this.SendCheatCommand(string.Format("Cheat AddResources {0} {1} {2} {3} {4}", new object[] { 0x5f5e0ff, 0x5f5e0ff, 0x5f5e0ff, 0x5f5e0ff, 0 }), null);
            }
            else if (_eventProperties.SourceName == "btnMakeMePoor")
            {
                this.SendCheatCommand(string.Format("Cheat AddResources {0} {1} {2} {3} {4}", new object[] { -99999999, -99999999, -99999999, -99999999, 0 }), null);
            }
            else if (_eventProperties.SourceName == "btnSetBuildingLevel")
            {
                // m_CheatParameter is appended as raw text, so whatever the user typed reaches the
                // server unchanged. The tech and upgrade level buttons below do the same.
                this.SendCheatCommand("Cheat basesetbuildinglevel " + this.m_CheatParameter, null);
            }
            else if (_eventProperties.SourceName == "btnSetTechLevel")
            {
                this.SendCheatCommand("Cheat settechpower " + this.m_CheatParameter, null);
            }
            else if (_eventProperties.SourceName == "btnSetUpgradeLevel")
            {
                this.SendCheatCommand("Cheat setupgradelevel " + this.m_CheatParameter, null);
            }
            else if (_eventProperties.SourceName == "btnEnableAttackTriangle")
            {
                Application.Instance.CombatView.SetDisplayAttackTriangle(true);
            }
            else if (_eventProperties.SourceName == "btnDisableAttackTriangle")
            {
                Application.Instance.CombatView.SetDisplayAttackTriangle(false);
            }
            else if (_eventProperties.SourceName == "btnSupwerWeaponNuke")
            {
                this.SendCheatCommand("Cheat GrantSuperWeapon Nuke " + this.m_SuperWeaponLevel, null);
            }
            else if (_eventProperties.SourceName == "btnUpgradeType")
            {
                this.ShowUpgradeTypeChoice();
            }
            else if (_eventProperties.SourceName == "btnUpgrade")
            {
                // A zero upgrade type means no type has been chosen yet, so the upgrade list is
                // only offered after a type is picked.
                if (this.m_eSelectedUpgradeType != 0)
                {
                    this.ShowUpgradeChoice();
                }
            }
            else if (_eventProperties.SourceName == "btnSetSpecificUpgradeLevel")
            {
                // Both a type and an upgrade above zero are needed. The type is sent as its
                // integer value, not its name.
                if ((this.m_eSelectedUpgradeType != 0) && (this.m_iSelectedUpgrade > 0))
                {
                    this.SendCheatCommand(string.Format("Cheat setspecificupgradelevel {0} {1} {2}", (int) this.m_eSelectedUpgradeType, this.m_iSelectedUpgrade, this.m_CheatParameter), null);
                }
            }
            else if (_eventProperties.SourceName == "btnSetResourcesToStorageLimit")
            {
                GameState.IPlayer ownPlayer = Data.DataManager.OwnPlayer;
                // Adds, for each resource, the gap between its storage limit and its current
                // amount. The slot order is coolant, grind, progress, speedup, currency (always 0
                // here), command points, support points. Example: storage 5000 and amount 3200
                // adds 1800. An amount above the limit gives a negative value and removes the
                // excess.
                this.SendCheatCommand(string.Format("Cheat AddResources {0} {1} {2} {3} {4} {5} {6}", new object[] { ownPlayer.CoolantResourceStorage - ownPlayer.CoolantResourceAmount, ownPlayer.GrindResourceStorage - ownPlayer.GrindResourceAmount, ownPlayer.ProgressResourceStorage - ownPlayer.ProgressResourceAmount, ownPlayer.SpeedupResourceStorage - ownPlayer.SpeedupResourceAmount, 0, ownPlayer.CommandPointResourceMaxStorage - ownPlayer.CommandPointResourceAmount, ownPlayer.SupportPointResourceMaxStorage - ownPlayer.SupportPointResourceAmount }), null);
            }
            else if (_eventProperties.SourcePath.Contains(".PowerLevel"))
            {
                this.OnCheatPowerLevel(_eventProperties);
            }
            else
            {
                // The resource is chosen by words in the element's path, not by its name. When a
                // path contains several of these words, the order of the if chain below decides,
                // with coolant checked first.
                bool isGrinding = _eventProperties.SourcePath.Contains("Grinding");
                bool isProgression = _eventProperties.SourcePath.Contains("Progression");
                bool isSpeedup = _eventProperties.SourcePath.Contains("Speedup");
                bool isCurrency = _eventProperties.SourcePath.Contains("Currency");
                bool isCoolant = _eventProperties.SourcePath.Contains("Coolant");
                bool isCommandPoints = _eventProperties.SourcePath.Contains("CommandPoints");
                bool isSupportPoints = _eventProperties.SourcePath.Contains("SupportPoints");
                int resourceDelta = 0;
                if (_eventProperties.SourceName.StartsWith("btnAdd"))
                {
                    int amount;
                    // "btnAdd" and "btnDel" are both six characters, so Substring(6) is the
                    // numeric suffix. "btnAdd500" gives 500 and "btnDel1000" gives -1000. A suffix
                    // that does not parse leaves the delta at 0.
                    if (int.TryParse(_eventProperties.SourceName.Substring(6), out amount))
                    {
                        resourceDelta = amount;
                    }
                }
                else if (_eventProperties.SourceName.StartsWith("btnDel"))
                {
                    int amount;
                    if (int.TryParse(_eventProperties.SourceName.Substring(6), out amount))
                    {
                        resourceDelta = -amount;
                    }
                }
                // Seven slots in the same order as the storage limit command above. Only the one
                // slot matched by the path gets the delta, and the rest stay 0.
                int[] resourceDeltas = new int[7];
                if (isCoolant)
                {
                    resourceDeltas[0] = resourceDelta;
                }
                else if (isGrinding)
                {
                    resourceDeltas[1] = resourceDelta;
                }
                else if (isProgression)
                {
                    resourceDeltas[2] = resourceDelta;
                }
                else if (isSpeedup)
                {
                    resourceDeltas[3] = resourceDelta;
                }
                else if (isCurrency)
                {
                    // Removing more premium currency than can be spent is capped to the spendable
                    // amount. Example: spendable 300 and btnDel1000 turns -1000 into -300.
                    if ((resourceDelta < 0) && (Data.DataManager.User.Inventory.GetSpendablePremiumCurrency() < Math.Abs(resourceDelta)))
                    {
                        resourceDelta = ((int) Data.DataManager.User.Inventory.GetSpendablePremiumCurrency()) * -1;
                    }
                    resourceDeltas[4] = resourceDelta;
                }
                else if (isCommandPoints)
                {
                    resourceDeltas[5] = resourceDelta;
                }
                else if (isSupportPoints)
                {
                    resourceDeltas[6] = resourceDelta;
                }
                this.SendCheatCommand(string.Format("Cheat AddResources {0} {1} {2} {3} {4} {5} {6}", new object[] { resourceDeltas[0], resourceDeltas[1], resourceDeltas[2], resourceDeltas[3], resourceDeltas[4], resourceDeltas[5], resourceDeltas[6] }), null);
            }
        }

        /// <summary>
        /// Handles the function buttons of the misc page. Most buttons check that the right view
        /// and entity are selected and show a red fading message otherwise. After the if chain, any
        /// click from the cheat button list is also sent as a command named after the button.
        /// </summary>
        private void OnFunctionsClicked(EventProperties _eventProperties)
        {
            Application application = Application.Instance;
            if (_eventProperties.SourceName == "btnMoveBase")
            {
                // Needs the region view with a base selected. The cast to VisBase below relies on
                // this type check.
                if ((application.CurrentViewType == EViewType.Region) && ((application.RegionView.SelectedEntity != null) && (application.RegionView.SelectedEntity.Type == Frontend.View.Region.VisEntities.EEntityType.Base)))
                {
                    Frontend.View.Region.VisEntities.VisBase selectedEntity = application.RegionView.SelectedEntity as Frontend.View.Region.VisEntities.VisBase;
                    // Cheat is set on the move base mode before it is pushed, so the move is made
                    // through the cheat path.
                    Frontend.View.Region.ViewModes.MoveBase base2 = new Frontend.View.Region.ViewModes.MoveBase(selectedEntity) {
                        Cheat = true
                    };
                    application.RegionView.PushViewMode(base2);
                    // The cheat window and the context menu are closed so the pushed move mode can
                    // take input.
                    this.Close(false);
                    application.RegionView.UI.CloseContextMenu();
                }
                else
                {
                    application.MainUI.ShowFadingErrorText(Localization.Translate("Please select a base in the region view!"), "CodeRed");
                }
            }
            else if (_eventProperties.SourceName == "btnSuspendPlayer")
            {
                if ((application.CurrentViewType == EViewType.Region) && ((application.RegionView.SelectedEntity != null) && (application.RegionView.SelectedEntity.Type == Frontend.View.Region.VisEntities.EEntityType.Base)))
                {
                    // The player id comes from the region view's current target info, not from the
                    // selected entity object. The server's reply is shown in green.
                    this.SendCheatCommand(string.Format("Cheat playersuspend {0}", application.RegionView.CurrentRegiontargetInfo.OwnerPlayerId), delegate (string _result) {
                        application.MainUI.ShowFadingErrorText(_result, "CodeGreen");
                    });
                }
                else
                {
                    application.MainUI.ShowFadingErrorText(Localization.Translate("Please select a base in the region view!"), "CodeRed");
                }
            }
            else if (_eventProperties.SourceName == "btnShowBuildingUpgrade")
            {
                if ((application.CurrentViewType == EViewType.Base) && ((application.BaseView.SelectedEntity != null) && (application.BaseView.SelectedEntity.Type == Frontend.View.Base.VisEntities.EEntityType.Building)))
                {
                    Frontend.View.Base.VisEntities.VisBuilding selectedEntity = application.BaseView.SelectedEntity as Frontend.View.Base.VisEntities.VisBuilding;
                    // Opens the level-up window for the selected building, going from its current
                    // upgrade level to the next one.
                    application.BaseView.UI.OpenBuildingLevelUpWindow(selectedEntity.BuildingObject.MDBuildingId, selectedEntity.BuildingObject.UpgradeLevel, selectedEntity.BuildingObject.UpgradeLevel + 1, false, true);
                    this.Close(false);
                }
                else
                {
                    application.MainUI.ShowFadingErrorText(Localization.Translate("Please select a building in the base view!"), "CodeRed");
                }
            }
            else if (_eventProperties.SourceName == "btnLoadReportDump")
            {
                // A null or empty dump does nothing.
                if ((this.m_sReportDump != null) && (this.m_sReportDump.Length > 0))
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // The pasted text is Base64 that wraps a raw Deflate stream. Text that is
                        // not Base64, or data that is not a Deflate stream, leaves the buffer empty,
                        // so nothing is loaded.
                        try
                        {
                            using (DeflateStream stream2 = new DeflateStream(new MemoryStream(Convert.FromBase64String(this.m_sReportDump)), CompressionMode.Decompress))
                            {
                                stream2.CopyTo(stream);
                            }
                        }
                        catch (FormatException)
                        {
                            stream.SetLength(0);
                        }
                        catch (InvalidDataException)
                        {
                            stream.SetLength(0);
                        }
                        byte[] buffer = stream.ToArray();
                        if ((buffer != null) && (buffer.Length > 0))
                        {
                            // A leading byte of 1 or 2 is kept as is. Any other first byte gets a
                            // 1 placed before the data, so Parse always sees a leading 1 or 2.
                            // Example: [5, 7, ...] becomes [1, 5, 7, ...].
                            if ((buffer[0] != 1) && (buffer[0] != 2))
                            {
                                byte[] dst = new byte[buffer.Length + 1];
                                buffer.CopyTo(dst, 1);
                                dst[0] = 1;
                                buffer = dst;
                            }
                            Frontend.Data.CombatReport report = Frontend.Data.CombatReport.Parse(buffer);
                            // If Parse returns null, the window stays open and no view switch
                            // happens.
                            if (report != null)
                            {
                                // Starts a combat replay of the parsed report, then closes the
                                // window and slides out the messenger window.
                                application.SwitchToView(EViewType.Combat, new Frontend.View.CombatViewParameter(Frontend.View.ECombatMode.Replay, report), null, null);
                                this.Close(true);
                                application.MainUI.SlideOutMessengerWindow();
                            }
                        }
                    }
                }
            }
            else if (_eventProperties.SourceName == "btnCopy")
            {
                if ((this.m_sReportDump != null) && (this.m_sReportDump.Length > 0))
                {
                    Clipboard.SetText(this.m_sReportDump);
                }
            }
            else if (_eventProperties.SourceName == "btnPaste")
            {
                // The clipboard text is stored as the dump and written into the combat report text
                // box. The box gets an empty string when the stored value is null.
                this.m_sReportDump = Clipboard.GetText();
                NuiManager.Instance.SendUpdate(delegate (ProxyFactory _factory) {
                    _factory.Create<TextBoxProxy>(Name + ".grpContent.swtTabContent.grpTabMisc.txtCombatReport@").Text = this.m_sReportDump ?? string.Empty;
                });
            }
            else if (_eventProperties.SourceName == "btnGoToPOI")
            {
                // The point of interest is looked up by the stored id. An unknown id does nothing.
                // Otherwise the region view is focused on its grid position, whatever view is
                // current.
                GameStaticData.MDPointOfInterest pointOfInterest = GameStaticData.MDMain.Instance.PointsOfInterestsStatic.GetById(this.m_iSelectedPOIId);
                if (pointOfInterest != null)
                {
                    IntVector2 target = new IntVector2(pointOfInterest.X, pointOfInterest.Y);
                    application.RegionView.FocusGridPosition(target, true);
                }
            }
            else if (_eventProperties.SourceName == "btnLog")
            {
                application.IntroView.UI.LogWindow.Open();
                this.Close(true);
            }
            else if (_eventProperties.SourceName == "btnHideUI")
            {
                // The window is closed before the hide UI cheat is applied.
                this.Close(true);
                // The hint or replay resume below only runs when hide UI is already enabled. The
                // Cheat call at the end runs in every case.
                if (application.CheatIsEnabled(ECheat.HideUI))
                {
                    bool replayResumed = false;
                    // A paused replay is resumed at normal speed instead of showing the double tap
                    // hint.
                    if (((application.CurrentViewType == EViewType.Combat) && (application.CombatView.CombatMode == Frontend.View.ECombatMode.Replay)) && application.CombatView.CombatPaused)
                    {
                        application.CombatView.SetCombatSpeed(CombatUI.ESpectateSpeed.Normal);
                        replayResumed = true;
                    }
                    if (!replayResumed)
                    {
                        application.MainUI.ShowFadingErrorText("Double tap to re-enable UI", "FactionColorNPC");
                    }
                }
                application.Cheat(ECheat.HideUI, true);
            }
            else if (_eventProperties.SourceName == "btnSpawnPlayers")
            {
                // All three spawn buttons use the same two arguments and differ only in the
                // command name passed to SendSpawnPlayerCheat.
                string cheatCommand = string.Format("Cheat playercreate {0} {1}", this.m_iSpawnPlayersArg1, this.m_iSpawnPlayersArg2);
                this.SendSpawnPlayerCheat(cheatCommand);
            }
            else if (_eventProperties.SourceName == "btnSpawnPlayersPerformance")
            {
                string str2 = string.Format("Cheat playercreateperformancetest {0} {1}", this.m_iSpawnPlayersArg1, this.m_iSpawnPlayersArg2);
                this.SendSpawnPlayerCheat(str2);
            }
            else if (_eventProperties.SourceName == "btnSpawnPlayersPerformanceOverTime")
            {
                string str3 = string.Format("Cheat playercreateovertime {0} {1}", this.m_iSpawnPlayersArg1, this.m_iSpawnPlayersArg2);
                this.SendSpawnPlayerCheat(str3);
            }
            else if (_eventProperties.SourceName == "btnAchievementSelector")
            {
                this.ShowAchievementChoice();
            }
            else if (_eventProperties.SourceName == "btnStartAchievement")
            {
                // A zero value means no achievement is selected. The enum is formatted through
                // ToString, so the command carries its name, not its number.
                if (this.m_eSelectedAchievement != 0)
                {
                    this.SendCheatCommand(string.Format("Cheat triggerachievement {0}", this.m_eSelectedAchievement), null);
                }
            }
            else if (_eventProperties.SourceName == "btnAchievementsWindow")
            {
                Console.WriteLine("Search provider");
                // Show is called on every provider that implements IAchievementsProvider, so more
                // than one achievements window can open.
                foreach (IIdentityProvider provider in IdentityManager.Provider)
                {
                    IAchievementsProvider provider2 = provider as IAchievementsProvider;
                    if (provider2 != null)
                    {
                        Console.WriteLine("found provider {0} {1}", provider.Status, provider.Type);
                        provider2.Show();
                    }
                }
            }
            // This is a separate if, not part of the chain above, so it runs after any earlier
            // branch. Any element in the cheat button list sends "Cheat " followed by its own
            // name, so a button named X sends "Cheat X".
            if (_eventProperties.SourcePath.Contains("lstCheatButtons"))
            {
                this.SendCheatCommand(string.Format("Cheat {0}", _eventProperties.SourceName), null);
            }
        }

        /// <summary>
        /// Sends an arbitrary command only after the user confirms. A negative answer sends
        /// nothing.
        /// </summary>
        private void OnCheatButtonClicked(string _sCommand)
        {
            this.UI.OpenMessageConfirmationWindow("Confirm?", "Do you want to send the command \"" + _sCommand + "\"? This command might put the server under massive load. Are you sure?", delegate (bool _proceed) {
                if (_proceed)
                {
                    this.SendCheatCommand(_sCommand, null);
                }
            });
        }

        /// <summary>
        /// Handles the scenario page. List buttons named "button" carry their key in the Tag of
        /// their event data, and the group in the path decides which list was tapped. Named buttons
        /// spawn NPCs, set pending camp choices or send world commands that depend on the selected
        /// level and region entity.
        /// </summary>
        private void OnScenarioClicked(EventProperties _eventProperties)
        {
            Application application = Application.Instance;
            if (_eventProperties.SourceName == "button")
            {
                // Assumes the data of a list button is ButtonEventData. Any other data type makes
                // the cast throw.
                ButtonEventData eventData = (ButtonEventData) _eventProperties.Data;
                if (_eventProperties.SourcePath.Contains("grpFTUE"))
                {
                    GameStaticData.EFTUEProgress progress = GameStaticData.EFTUEProgress.GameStart;
                    // The tag must parse as an EFTUEProgress value. Otherwise no confirmation
                    // opens and the progress stays unchanged.
                    if (Enum.TryParse<GameStaticData.EFTUEProgress>(eventData.Tag, out progress))
                    {
                        this.UI.OpenMessageConfirmationWindow("Confirm?", "Set progress to  " + progress.ToString() + "?", delegate (bool _proceed) {
                            if (_proceed)
                            {
                                this.SetFTUEProgress(progress);
                            }
                        });
                    }
                }
                else if (_eventProperties.SourcePath.Contains("grpItems"))
                {
                    int result = 0;
                    if (int.TryParse(eventData.Tag, out result))
                    {
                        GameStaticData.MDItem mdItem = GameStaticData.MDMain.Instance.Items.GetById(result);
                        if (mdItem != null)
                        {
                            // The item camp flag from btnSpawnItemCamp turns this tap into a camp
                            // setup. It is cleared before the confirmation opens, so cancelling
                            // also ends the pending camp choice, and the next tap only grants an
                            // item.
                            if (this.m_bCheatItemCamp)
                            {
                                this.m_bCheatItemCamp = false;
                                this.UI.OpenMessageConfirmationWindow("Confirm?", "Do you want to cheat the Item camp level " + this.m_sSelectedLevel + " with item " + mdItem.DisplayName + "?", delegate (bool _proceed) {
                                    if (_proceed)
                                    {
                                        string requestId = string.Format("spawninjectable 103 1 {0} 101", this.m_sSelectedLevel);
                                        string additionalCommand = string.Format("spawninjectable {0} 1 {1} {2} 102", 8, this.m_sSelectedLevel, mdItem.Id);
                                        // The item command is sent only after the camp command
                                        // returns a non-empty response, so a failed first step
                                        // stops the chain.
                                        this.SendCheatCommand(requestId, delegate (string _result) {
                                            if ((_result != null) && (_result.Length > 0))
                                            {
                                                this.SendCheatCommand(additionalCommand, null);
                                            }
                                        });
                                    }
                                });
                            }
                            else
                            {
                                this.UI.OpenMessageConfirmationWindow("Confirm?", "Add item " + mdItem.DisplayName + "?", delegate (bool _proceed) {
                                    if (_proceed)
                                    {
                                        // A plain grant uses the same command without the trailing
                                        // 102 argument.
                                        this.SendCheatCommand(string.Format("spawninjectable {0} 1 {1} {2}", 8, this.m_sSelectedLevel, mdItem.Id), null);
                                    }
                                });
                            }
                        }
                    }
                }
                else if (_eventProperties.SourcePath.Contains("grpBosses"))
                {
                    int iBossSequenceId = 0;
                    if (int.TryParse(eventData.Tag, out iBossSequenceId))
                    {
                        // The tag is the boss sequence number, not its id. The first matching
                        // entry is used, and an unknown number does nothing.
                        GameStaticData.MDBossTableData data = GameStaticData.MDMain.Instance.BossData.FirstOrDefault<GameStaticData.MDBossTableData>(_boss => _boss.SequenceNumber == iBossSequenceId);
                        if (data != null)
                        {
                            GameStaticData.MDItem item = GameStaticData.MDMain.Instance.Items.GetById(data.LootItem.ReferenceId);
                            if (this.m_bCheatBossCamp)
                            {
                                // Like the item camp flag, the boss camp flag is used up by this
                                // tap whether or not the user confirms.
                                this.m_bCheatBossCamp = false;
                                this.UI.OpenMessageConfirmationWindow("Confirm?", "Do you want to cheat the Boss camp level " + this.m_sSelectedLevel + " with item " + item.DisplayName + "?", delegate (bool _proceed) {
                                    if (_proceed)
                                    {
                                        string requestId = string.Format("spawninjectable 105 1 {0} 101", this.m_sSelectedLevel);
                                        string additionalCommand = string.Format("spawninjectable {0} 1 {1} {2} 102", 0x1150f, this.m_sSelectedLevel, data.LootItem.ReferenceId);
                                        // Three steps are chained, and each is sent only when the
                                        // previous one returned a non-empty response: spawn the
                                        // camp, add the loot item, then solve the boss.
                                        this.SendCheatCommand(requestId, delegate (string _result) {
                                            if ((_result != null) && (_result.Length > 0))
                                            {
                                                // The old build's command names the world (its domain) before the boss.
                                                string attackCommand = string.Format("solve_boss {0} {1}", Data.DataManager.World.ServerInfo.Id, data.Id);
                                                this.SendCheatCommand(additionalCommand, delegate (string _response) {
                                                    if ((_response != null) && (_response.Length > 0))
                                                    {
                                                        this.SendCheatCommand(attackCommand, null);
                                                    }
                                                });
                                            }
                                        });
                                    }
                                });
                            }
                            else
                            {
                                this.UI.OpenMessageConfirmationWindow("Confirm?", "Solve boss #" + data.SequenceNumber.ToString() + " to perform \"" + item.DisplayName + "\"?", delegate (bool _proceed) {
                                    if (_proceed)
                                    {
                                        // The direct solve sends only the boss id, unlike the
                                        // chained camp path, which also sends the world id.
                                        this.SendCheatCommand(string.Format("solve_boss {0}", data.Id), null);
                                    }
                                });
                            }
                        }
                    }
                }
            }
            else if (_eventProperties.SourceName == "btnSpawn1")
            {
                // Each spawn button sends its own fixed first argument together with the selected
                // level. The numbers do not follow the order of the buttons.
                this.SendCheatCommand(string.Format("Cheat spawnnpc {0} {1}", 2, this.m_sSelectedLevel), null);
            }
            else if (_eventProperties.SourceName == "btnSpawn2")
            {
                this.SendCheatCommand(string.Format("Cheat spawnnpc {0} {1}", 4, this.m_sSelectedLevel), null);
            }
            else if (_eventProperties.SourceName == "btnSpawn3")
            {
                this.SendCheatCommand(string.Format("Cheat spawnnpc {0} {1}", 5, this.m_sSelectedLevel), null);
            }
            else if (_eventProperties.SourceName == "btnSpawn4")
            {
                this.SendCheatCommand(string.Format("Cheat spawnnpc {0} {1}", 1, this.m_sSelectedLevel), null);
            }
            else if (_eventProperties.SourceName == "btnSpawn5")
            {
                this.SendCheatCommand(string.Format("Cheat spawnnpc {0} {1}", 3, this.m_sSelectedLevel), null);
            }
            else if (_eventProperties.SourceName == "btnSpawnItemCamp")
            {
                // Sets the pending flag that the next tap in the item list consumes. The
                // confirmation window here only shows a hint and hands its answer to
                // OnEventCompleted.
                this.m_bCheatItemCamp = true;
                this.UI.OpenMessageConfirmationWindow("Set item?", "Please tap on an item from The \"Grant Item\" list", new Action<bool>(OnEventCompleted));
            }
            else if (_eventProperties.SourceName == "btnSpawnBoss")
            {
                // Sets the pending flag that the next tap in the boss list consumes, with
                // OnEventEnded receiving the answer of the hint window.
                this.m_bCheatBossCamp = true;
                this.UI.OpenMessageConfirmationWindow("Set item?", "Please tap on an item from The \"Solve Boss\" list", new Action<bool>(OnEventEnded));
            }
            else if (_eventProperties.SourceName == "btnConquerFort")
            {
                // Any kind of selected entity is accepted. Only its grid position is sent,
                // together with the chosen range and minute offset.
                if ((application.CurrentViewType == EViewType.Region) && (application.RegionView.SelectedEntity != null))
                {
                    IntVector2 positionGrid = application.RegionView.SelectedEntity.PositionGrid;
                    this.SendCheatCommand(string.Format("Cheat claimforts {0} {1} {2} {3}", new object[] { this.m_iSelectedConquerFortRange, this.m_iSelectedConquerFortMinutesOffset, positionGrid.X, positionGrid.Y }), null);
                }
                else
                {
                    application.MainUI.ShowFadingErrorText(Localization.Translate("Please select a target in the region view!"), "CodeRed");
                }
            }
            else if (_eventProperties.SourceName == "btnTimeJump")
            {
                // Zero or negative hours are rejected with a red message, and no confirmation
                // opens.
                if (this.m_fSelectedTimeJumpHours <= 0f)
                {
                    application.MainUI.ShowFadingErrorText("Advance time by 0 hours? You shouldn't work here, dufus...", "CodeRed");
                }
                else
                {
                    this.UI.OpenMessageConfirmationWindow("Confirm!", string.Format("Are you sure you want to advance time by {0} hours?", this.m_fSelectedTimeJumpHours), delegate (bool _result) {
                        if (_result)
                        {
                            // Hours are converted to seconds, so 1.5 hours sends 5400. The field
                            // is read when the user confirms, not when the button was clicked. The
                            // reply is shown in green and then the window closes.
                            this.SendCheatCommand("Cheat timejump " + (this.m_fSelectedTimeJumpHours * 3600f), delegate (string _response) {
                                application.MainUI.ShowFadingErrorText(_response, "CodeGreen");
                                this.Close(false);
                            });
                        }
                    });
                }
            }
            else if (_eventProperties.SourceName == "btnIncreaseFuelRodCount")
            {
                this.SendCheatCommand("Cheat FuelRodUseCountIncrease", null);
            }
            else if (_eventProperties.SourceName == "btnResetNPCDefBoost")
            {
                if ((application.CurrentViewType == EViewType.Region) && (application.RegionView.SelectedEntity != null))
                {
                    // Only NPC camps, forts and outposts are handled. Any other selection, or a
                    // view other than the region view, falls through to the red message below.
                    if ((application.RegionView.SelectedEntity.Type == Frontend.View.Region.VisEntities.EEntityType.NPCCamp) || (application.RegionView.SelectedEntity.Type == Frontend.View.Region.VisEntities.EEntityType.Fort) || (application.RegionView.SelectedEntity.Type == Frontend.View.Region.VisEntities.EEntityType.Outpost))
                    {
                        long entityId = 0L;
                        Frontend.View.Region.VisEntities.EEntityType type = application.RegionView.SelectedEntity.Type;
                        if (type != Frontend.View.Region.VisEntities.EEntityType.NPCCamp)
                        {
                            if (type == Frontend.View.Region.VisEntities.EEntityType.Fort)
                            {
                                entityId = (application.RegionView.SelectedEntity as Frontend.View.Region.VisEntities.VisFort).Id;
                            }
                            else if (type == Frontend.View.Region.VisEntities.EEntityType.Outpost)
                            {
                                entityId = (application.RegionView.SelectedEntity as Frontend.View.Region.VisEntities.VisOutpost).Id;
                            }
                        }
                        else
                        {
                            entityId = (application.RegionView.SelectedEntity as Frontend.View.Region.VisEntities.VisNPCCamp).Id;
                        }
                        // An id of 0 sends nothing. The return after this still skips the error
                        // message.
                        if (entityId > 0L)
                        {
                            this.SendCheatCommand(string.Format("Cheat NPCBaseSetDefenseBoostDeclineDone {0}", entityId), new Action<string>(ShowResultForUserToast));
                        }
                        return;
                    }
                }
                application.MainUI.ShowFadingErrorText(Localization.Translate("Please select any NPC entity in the region view!"), "CodeRed");
            }
            else if (_eventProperties.SourceName == "btnLootContingent")
            {
                // A value of -1 or below means no loot contingent is set, and nothing is sent.
                if (this.m_iLootContingent > -1)
                {
                    this.SendCheatCommand(string.Format("Cheat setlootcontingent {0}", this.m_iLootContingent), new Action<string>(ShowResultForUserToast2));
                }
            }
            else if (_eventProperties.SourceName == "btnTriggerCounterAttack")
            {
                // With no selected level the command is sent without an argument. Otherwise the
                // level is appended.
                if (string.IsNullOrEmpty(this.m_sSelectedLevel))
                {
                    this.SendCheatCommand("Cheat triggercounterattack", null);
                }
                else
                {
                    this.SendCheatCommand(string.Format("Cheat triggercounterattack {0}", this.m_sSelectedLevel), null);
                }
            }
            else if ((_eventProperties.SourceName == "btnTriggerCounterAttackFort") && (application.RegionView.SelectedEntity is Frontend.View.Region.VisEntities.VisFort))
            {
                Frontend.View.Region.VisEntities.VisFort selectedEntity = application.RegionView.SelectedEntity as Frontend.View.Region.VisEntities.VisFort;
                this.SendCheatCommand(string.Format("Cheat fortcounterattack {0}", selectedEntity.Id), null);
            }
        }
    }
}
