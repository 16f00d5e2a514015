/*
 * Lets the player choose another world to move their base to, for a premium-currency cost. Open
 * shows the loading state and asks the portal for the world list. The response callback parses
 * each shard into a PlayerServer, copies player data from the active servers passed to Open,
 * caches the result and calls UpdateServerList. UpdateServerList filters, sorts and fills the
 * rows, and records why each disabled transfer button is disabled. A transfer click runs an
 * alliance-leader check, TransferBase (an overwrite prompt when an account already exists) and
 * ConfirmTransferBase, which sends the move command and loads the new game on success.
 */
using GameState;
using PlayerServer = Frontend.Data.PlayerServer;
using BtnBackController = Frontend.Helper.BtnBackController;
using DataManager = Frontend.Data.DataManager;

namespace Frontend.UI.Windows
{
    using Frontend.DataExtensions;
    using GameStaticData;
    using SyraLin.Identity;
    using SyraLin.Localization;
    using SyraLin.Network;
    using SyraLin.Util;
    using Magma.NUI;
    using Magma.NUI.Events;
    using Magma.NUI.Proxy;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Implements IBtnBackBehaviour so that, while Open has registered the window, the back
    /// controller sends a back press to OnBtnBackPressed.
    /// </summary>
    public class TransferBaseWindow : Window<MainUI>, IBtnBackBehaviour
    {
        /// <summary>
        /// Created once in the constructor and reused. ConfirmTransferBase opens it only when it is
        /// not already open.
        /// </summary>
        private ResourcesConfirmationWindow m_TransferBaseConfirmationWindow;

        /// <summary>
        /// Holds one entry: premium currency with the amount ServerMoveCostPremium. It is passed to
        /// the confirmation window to show the price.
        /// </summary>
        private MDCollection<EResourceType, MDResourceAmount> m_TransferCost = new MDCollection<EResourceType, MDResourceAmount>();

        /// <summary>
        /// Stored by Open. It runs after closing on the Back button or a back press, but not on the
        /// Close button.
        /// </summary>
        private Action m_BackButtonCallback;

        /// <summary>
        /// Every world parsed from the last portal response that had at least one shard, before
        /// filtering. It stays null until then, and UpdateServerList does nothing while it is null.
        /// </summary>
        private PlayerServer[] m_PlayerServers;

        /// <summary>
        /// Set from the response's qa_entitled flag before the shards are parsed. UpdateServerList
        /// reads it for highlighting and enabling.
        /// </summary>
        private bool m_bPlayerHasQaEntitlement;

        /// <summary>
        /// Worlds where the player already has an account, supplied by Open's caller. The response
        /// callback and TransferBase both loop over its Length, so it must not be null once a
        /// response arrives or a transfer starts.
        /// </summary>
        private PlayerServer[] m_ActiveServers;

        /// <summary>
        /// Null means all languages. FilterByLanguage sets it to a short name, while the default
        /// from DataManager may be a name containing "-", which UpdateFilterButtonLabels resolves
        /// differently.
        /// </summary>
        private string m_sLanguageFilter;

        /// <summary>
        /// Passed as given to WorldBrowserHelper.FilterServers and shown through DynamicTranslate
        /// on the region button.
        /// </summary>
        private string m_sRegionFilter;

        /// <summary>
        /// Keeps the enum's default value until a sort button is clicked.
        /// </summary>
        private Options.WorldBrowserHelper.EServerSorting m_eCurrentSorting;

        /// <summary>
        /// Maps the server id text, which is also the transfer button's Tag, to the reason text
        /// shown when that disabled button is clicked. UpdateServerList replaces it on each
        /// rebuild.
        /// </summary>
        private Dictionary<string, string> m_dLoadGameErrorTexts;

        public TransferBaseWindow(MainUI _UI)
            : base(_UI, "GUI/Options/TransferBaseWindow.raw.nui", EWindowLayer.Popup1, string.Empty)
        {
            // Clicks on enabled controls, clicks on disabled controls and list scrolling each go
            // to their own handler below.
            this.EventHandlers[EventType.ControlClicked] = this.OnButtonClicked;
            this.EventHandlers[EventType.ControlDisabledClicked] = this.OnControlDisabledClicked;
            this.EventHandlers[EventType.VisibleItemsChanged] = this.OnVisibleItemsChanged;

            this.m_TransferBaseConfirmationWindow = new ResourcesConfirmationWindow(_UI);

            // Fills the one cost entry at construction. Later changes to ServerMoveCostPremium are
            // not seen here, although Open reads the global again for its description text.
            MDResourceAmount data = new MDResourceAmount();
            data.Amount = MDMain.Instance.Globals.ServerMoveCostPremium;
            data.Id = EResourceType.Premium;
            this.m_TransferCost.Add(data);

            // Starts the filters from DataManager's defaults. A null language stays null and means
            // all languages.
            this.m_sLanguageFilter = DataManager.GetDefaultLanguage();
            this.m_sRegionFilter = DataManager.GetDefaultRegion();

            if (this.m_sRegionFilter == null)
            {
                this.m_sRegionFilter = "World";
            }
        }

        /// <summary>
        /// Preloads the content.
        /// </summary>
        /// <param name="_tracker">The tracker.</param>
        public static new void PreloadElements(PreloadTracker _tracker)
        {
            // Uses the same template path as the constructor. It also preloads the confirmation
            // window, because this window creates and opens it.
            AddTemplate(_tracker, "GUI/Options/TransferBaseWindow.raw.nui");
            ResourcesConfirmationWindow.PreloadElements(_tracker);
        }

        public void Open(PlayerServer[] _activeServers, Action _backButtonCallback)
        {
            // Registers the window so back presses reach it. Close deregisters it, so every exit
            // path should go through the private Close.
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
            this.m_ActiveServers = _activeServers;
            this.m_BackButtonCallback = _backButtonCallback;
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                LabelProxy title = factory.Create<LabelProxy>(this.Name + "@winPopup.lblTitle");
                // The title shows the player's own name, and the description below shows the cost
                // and the translated premium currency name.
                title.Text = string.Format(Localization.Translate("TransferBaseWindowTitle"), DataManager.OwnPlayer.Name);

                SwitchProxy backButton = factory.Create<SwitchProxy>(this.Name + ".swtBackButton@");
                backButton.CurrentIndex = 1;

                LabelProxy desc = factory.Create<LabelProxy>(this.Name + "@lblTopDescription");
                desc.Text = string.Format(Localization.Translate("TransferBaseWindowDescription"), Frontend.UI.Util.Numbers.Format(MDMain.Instance.Globals.ServerMoveCostPremium), Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));

                SwitchProxy swtLoading = factory.Create<SwitchProxy>(this.Name + "@swtLoading");
                // The loading switch starts at state 0. UpdateServerList moves it to state 1 once
                // servers are available.
                swtLoading.CurrentIndex = 0;
            });
            // Sets the filter labels before the request, so the buttons show the default filters
            // while the list is still loading.
            this.UpdateFilterButtonLabels();
            // The request is asynchronous, so the window opens straight away and the rows are
            // filled later by the response callback.
            this.RequestServerListUpdate();
            this.Open(true);
        }

        /// <summary>
        /// Deregisters from the back controller before calling the base Close(false), so a closed
        /// window gets no more back presses.
        /// </summary>
        private void Close()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
            this.Close(false);
        }

        /// <summary>
        /// Rebuilds every row from the cached m_PlayerServers. It runs after a response, when
        /// visible items change, after a sort change and after a filter change. It does nothing
        /// until the first successful response.
        /// </summary>
        private void UpdateServerList()
        {
            if (this.m_PlayerServers != null)
            {
                this.UpdateFilterButtonLabels();
    
                // A new dictionary on each rebuild keeps reasons from an earlier filter from
                // staying behind. The entries are added inside the update delegate below.
                this.m_dLoadGameErrorTexts = new Dictionary<string, string>();
                PlayerServer[] filteredServers = Options.WorldBrowserHelper.FilterServers(this.m_PlayerServers, this.m_sLanguageFilter, this.m_sRegionFilter, this.m_eCurrentSorting);
                NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
                {
                    SwitchProxy swtLoading = factory.Create<SwitchProxy>(this.Name + "@swtLoading");
                    swtLoading.CurrentIndex = 1;

                    VirtualListBoxProxy serverList = factory.Create<VirtualListBoxProxy>(this.Name + "@ListTransferBaseItems");
                    // Row index i matches filteredServers[i], so each GetItem call below fills one
                    // world's row.
                    serverList.ItemCount = filteredServers.Length;
                    for (int i = 0; i < filteredServers.Length; i++)
                    {
                        PlayerServer server = filteredServers[i];
                        LabelProxy serverName = serverList.GetItem<LabelProxy>(i, "lblServerName");
                        serverName.Text = server.Name;

                        LabelProxy language = serverList.GetItem<LabelProxy>(i, "lblLanguage");
                        language.Text = server.Language;

                        LabelProxy region = serverList.GetItem<LabelProxy>(i, "lblRegion");
                        region.Text = server.Region;

                        SwitchProxy buttonOrLabel = serverList.GetItem<SwitchProxy>(i, "swtButtonOrLabel");
                        buttonOrLabel.CurrentIndex = 0;

                        SwitchProxy background = serverList.GetItem<SwitchProxy>(i, "swtBackground");
                        background.CurrentIndex = 0;

                        // The world the player last played gets state 2 of the switch and no
                        // transfer tag, so it cannot be chosen. The CurrentlyLoaded text is set
                        // only when the stored player name on that world matches the own player's
                        // name.
                        if (DataManager.LastPlayedGame.ServerId == server.ServerId)
                        {
                            var lblCurrentServer = serverList.GetItem<LabelProxy>(i, "lblCurrentServer");
                            buttonOrLabel.CurrentIndex = 2;
                            // this is your currently selected PlayerServer
                            if (server.PlayerName == DataManager.OwnPlayer.Name)
                            {
                                lblCurrentServer.Text = Localization.Translate("CurrentlyLoaded");
                            }
                        }
                        else
                        {
                            var lblCurrentServer = serverList.GetItem<LabelProxy>(i, "lblCurrentServer");
                            var btnTransfer = serverList.GetItem<ButtonProxy>(i, "btnTransfer");
                            // The id is stored as text in the button Tag. OnButtonClicked parses
                            // it back to a long, and OnControlDisabledClicked uses it as the key
                            // in m_dLoadGameErrorTexts.
                            string serverIdText = server.ServerId.ToString();
                            btnTransfer.Tag = serverIdText;
                            buttonOrLabel.CurrentIndex = 0;

                            bool bHidden = server.Hidden;
                            bool bOnline = server.Online;
                            SimulationShared.EWorldMode eMode = server.WorldMode;

                            // if the player has QA rights and the server is online and not normal, it can be joined!
                            bool bCanShowWorldForQA = this.m_bPlayerHasQaEntitlement && bOnline && (bHidden || eMode != SimulationShared.EWorldMode.Normal);
                            // default normal join conditions
                            bool bCanJoinNormal = !bHidden && bOnline && eMode == SimulationShared.EWorldMode.Normal;
                            // Combines the normal-join result with the QA flag, so without QA
                            // entitlement bCanJoinNormal is false for every row and a reason text
                            // is recorded for each of them.
                            bCanJoinNormal &= this.m_bPlayerHasQaEntitlement;

                            var swtQAHighlight = serverList.GetItem<SwitchProxy>(i, "swtQAHighlight");
                            // The highlight uses state 1 only for rows that QA may join, that is
                            // online worlds that are hidden or not in Normal mode.
                            swtQAHighlight.CurrentIndex = bCanShowWorldForQA ? 1 : 0;

                            // QA 
                            if (bCanShowWorldForQA)
                            {
                                // QA rows are enabled without the tech-level check.
                                btnTransfer.Enabled = true;
                            }
                            else
                            {
                                // This is true when the world's tech level, derived from its tech
                                // power, is at or above the player's. For example, a world at
                                // level 5 and a player at level 5 gives true, and the button is
                                // disabled.
                                bool differentTechLevel = MDPlayerTechLevel.TechLevelByTechPower(server.ServerTechPower) >= DataManager.OwnPlayer.GetTechLevel();
                                btnTransfer.Enabled = bCanJoinNormal && !differentTechLevel;
                                // A reason is recorded only when normal joining is ruled out. A
                                // row disabled only by tech level while bCanJoinNormal is true
                                // gets no entry, so clicking it shows nothing.
                                if (!bCanJoinNormal)
                                {
                                    string text = string.Empty;

                                    // The reasons are checked in order: tech level, then
                                    // NoNewPlayers mode, then a maintenance date that is neither
                                    // null nor MinValue, then "offline" as the fallback. A hidden
                                    // but online Normal world therefore gets the offline text.
                                    if (differentTechLevel)
                                    {
                                        text = Localization.Translate("TransferBaseCannotTransferBecauseTechLevelTooHigh");
                                    }
                                    else if (eMode == SimulationShared.EWorldMode.NoNewPlayers)
                                    {
                                        text = Localization.Translate("WorldClosedToNewPlayers");
                                    }
                                    else if (server.MaintenanceStartDate != null && server.MaintenanceStartDate != DateTime.MinValue)
                                    {
                                        text = Localization.Translate("SelectedServerDownForMaintenance");
                                    }
                                    else
                                    {
                                        text = Localization.Translate("SelectedServerOffline");
                                    }

                                    if (!string.IsNullOrWhiteSpace(text))
                                    {
                                        this.m_dLoadGameErrorTexts.Add(serverIdText, text);
                                    }
                                }
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Works out the language label outside the update delegate, so the delegate only captures
        /// the finished string.
        /// </summary>
        private void UpdateFilterButtonLabels()
        {
            string languageFilter = "";
            // Null shows the translated "all languages" text. A value containing "-" is looked up
            // by full name, and any other value by short name.
            if (this.m_sLanguageFilter == null)
            {
                languageFilter = Localization.Translate("AllLanguages");
            }
            else if (this.m_sLanguageFilter.Contains("-"))
            {
                languageFilter = MDMain.Instance.Globals.GetNativeClientLanguageNameByName(this.m_sLanguageFilter);
            }
            else
            {
                languageFilter = MDMain.Instance.Globals.GetNativeClientLanguageNameByShortName(this.m_sLanguageFilter);
            }

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                // Set Active button labels
                LabelProxy labelLanguage = factory.Create<LabelProxy>(this.Name + "@btnLanguage.lblText");
                labelLanguage.Text = languageFilter;

                LabelProxy labelRegion = factory.Create<LabelProxy>(this.Name + "@btnRegion.lblText");
                // The region is translated dynamically because the filter holds the raw region
                // name, and the default is "World".
                labelRegion.Text = Localization.DynamicTranslate(this.m_sRegionFilter);
            });
        }

        private void RequestServerListUpdate()
        {
            // Joins every supported client version with a ';' after each one. For versions 3 and 4
            // the result is "3;4;", which is sent as a query parameter.
            string strSupportedVersions = string.Empty;
            int[] iSupportedVersions = VersionManager.GetSupportedVersions();

            foreach (int iVersion in iSupportedVersions)
            {
                strSupportedVersions += iVersion.ToString() + ';';
            }

            // The URL is built from the configured portal address, a fixed shard-group segment,
            // the account tokens and the version list.
            string sService = string.Format("{0}/2/shards/{1}/{2}?supported_client_versions={3}", SyraLin.Config.ConfigManager.GetValue<string>("Server", "Portal", "https://portal.example/Portal/Service.svc"), "wotan-prod", DataManager.GetAccountTokens(), strSupportedVersions);
            CommunicationManager.SendRequest(sService, null, delegate(byte[] result, Exception error)
            {
                // On an error or a null result nothing changes, so the loading switch stays at
                // state 0 and any earlier list stays cached.
                if (result != null && error == null)
                {
                    // Any parse or cast failure, such as a missing field, drops the whole
                    // response. The exception is caught and m_PlayerServers keeps its earlier
                    // value.
                    try
                    {
                        string json = Encoding.UTF8.GetString(result, 0, result.Length);
                        JObject root = JObject.Parse(json);
                        List<PlayerServer> playerServers = new List<PlayerServer>();
                        this.m_bPlayerHasQaEntitlement = (bool)root["qa_entitled"];
                        foreach (JObject shard in root["shards"].Children())
                        {
                            PlayerServer playerServer = new PlayerServer();
                            playerServer.ServerId = (long)shard["shardId"];
                            playerServer.Uri = (string)shard["shard_uri"];
                            playerServer.Region = (string)shard["region"];
                            playerServer.Language = (string)shard["language"];
                            // Sets the mode from the shard's own field first. The meta block below
                            // overwrites it whenever meta is present.
                            playerServer.WorldMode = (SimulationShared.EWorldMode)(byte)shard["mode"];
                            playerServer.MaintenanceStartDate = (DateTime?)shard["maintenance"];
                            playerServer.Hidden = (bool)shard["hidden"];
                            playerServer.Online = (bool)shard["online"];

                            // Meta is a JSON document stored as a string inside the shard, so it
                            // is parsed a second time. Without meta, the name stays null and the
                            // tech power keeps its default.
                            if ((string)shard["meta"] != null && ((string)shard["meta"]).Length > 0)
                            {
                                JObject meta = JObject.Parse((string)shard["meta"]);
                                playerServer.Name = (string)meta["name"];
                                if (meta["mode"] != null)
                                {
                                    playerServer.WorldMode = (SimulationShared.EWorldMode)(byte)((int)meta["mode"]);
                                }
                                else
                                {
                                    // Meta without a mode marks the world as Locked. Locked is not
                                    // Normal, so only QA users may join it.
                                    playerServer.WorldMode = SimulationShared.EWorldMode.Locked;
                                }

                                if (meta["tech_power"] != null)
                                {
                                  playerServer.ServerTechPower = (int)meta["tech_power"];
                                }
                                else
                                {
                                  // A missing tech power counts as 0, which gives the lowest tech
                                  // level in the check in UpdateServerList.
                                  playerServer.ServerTechPower = 0;
                                }

                            }

                            // add player information if the server already has an account
                            for (int i = 0; i < this.m_ActiveServers.Length; i++)
                            {
                                if (this.m_ActiveServers[i].ServerId == playerServer.ServerId && this.m_ActiveServers[i].PlayerName != null)
                                {
                                    playerServer.PlayerName = this.m_ActiveServers[i].PlayerName;
                                    playerServer.PlayerLevel = this.m_ActiveServers[i].PlayerLevel;
                                    break;
                                }
                            }

                            if (playerServer.Name == null)
                            {
                                // if a name hasn't been set, default it value to 'error'
                                playerServer.Name = "error";
                            }

                            playerServers.Add(playerServer);
                        }

                        // An empty shard list leaves m_PlayerServers and the loading state as they
                        // were.
                        if (playerServers.Count > 0)
                        {
                            m_PlayerServers = playerServers.ToArray();
                            // Caches the array before rebuilding, because UpdateServerList, the
                            // filters and TransferBase all read m_PlayerServers.
                            this.UpdateServerList();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        private void OnVisibleItemsChanged(EventProperties _eventProperties)
        {
            // Refills every row whenever the list reports a change in its visible items.
            this.UpdateServerList();
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            // Matches the btnBack button: it closes first, then runs the caller's callback if
            // there is one.
            this.Close();
            if (this.m_BackButtonCallback != null)
            {
                this.m_BackButtonCallback();
            }
        }

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            // btnClose only closes. btnBack also runs the back callback, so the caller can return
            // to its previous screen.
            if (_eventProperties.SourceName == "btnClose")
            {
                this.Close();
            }
            else if (_eventProperties.SourceName == "btnBack")
            {
                this.Close();
                if (this.m_BackButtonCallback != null)
                {
                    this.m_BackButtonCallback();
                }
            }
            else if (_eventProperties.SourceName == "btnLanguage")
            {
                string[] serverLanguages = MDMain.Instance.Globals.GetServerLanguages();
                // The list has one extra slot, because index 0 is the translated "all languages"
                // entry. FilterByLanguage recognizes that entry by comparing with the same
                // translation.
                string[] languages = new string[serverLanguages.Length + 1];
                languages[0] = Localization.Translate("AllLanguages");
                for (int i = 0; i < serverLanguages.Length; i++)
                {
                    languages[i + 1] = serverLanguages[i];
                }

                this.UI.OpenFilterPopupWindow(Localization.Translate("FilterByLanguage"), languages, false, new Action<string>(this.FilterByLanguage));
            }
            else if (_eventProperties.SourceName == "btnRegion")
            {
                // The region list has no "all" entry, so a region filter, once chosen, is always
                // one of the offered regions.
                this.UI.OpenFilterPopupWindow(Localization.Translate("FilterByRegion"), MDMain.Instance.Globals.GetServerRegions(), true, new Action<string>(this.FilterByRegion));
            }
            else if (_eventProperties.SourceName == "btnTransfer")
            {
              // begin Check if the player is still the last alliance leader, if so -> abort transfer
              bool bCanTransfer = true;

              // The leadership check runs only when the player is in an alliance. With no
              // alliance, bCanTransfer stays true.
              if (DataManager.OwnPlayer.AllianceId > 0)
              {
                IAlliance oldAlly = DataManager.OwnPlayer.GetAlliance();

                int iLeaderCount    = 0;
                int iMemberCount    = 0;
                bool bCurrentLeader = false;

                // Counts every member and every leader, and notes whether the player is one of the
                // leaders.
                foreach (IAllianceMember member in oldAlly.AllMembers)
                {
                  if ((GameStaticData.EAllianceRole)member.Role == GameStaticData.EAllianceRole.Leader)
                  {
                    iLeaderCount++;

                    if (member.PlayerId == DataManager.OwnPlayer.PlayerId)
                    {
                      bCurrentLeader = true;
                    }
                  }

                  iMemberCount++;
                }

                // allow transfer if the player is not the last leader
                // or the player is the only member of the current alliance
                bCanTransfer = !bCurrentLeader || iLeaderCount > 1 || iMemberCount == 1;

                // A player who is the only leader of a three-member alliance gives bCurrentLeader
                // true, a leader count of 1 and a member count of 3. bCanTransfer is then false,
                // so only the message is shown. The server checks this again and answers with
                // AllianceLeaderMayNotLeave.
                if (!bCanTransfer)
                {
                  // Inform the player about not being able to transfer
                  this.UI.OpenMessageConfirmationWindow(Localization.Translate("TransferBaseCannotTransferOnlyLeaderTitle"), Localization.Translate("TransferBaseCannotTransferOnlyLeaderDescription"), delegate(bool bResult){});
                }
              }
              // end Check if the player is still the last alliance leader, if so -> abort transfer

              if (bCanTransfer)
              {
                long servedId = 0;
                ButtonEventData buttonEventData = (ButtonEventData)_eventProperties.Data;
                // A tag that is not numeric, or an id of zero or less, is ignored. The tag comes
                // from the server id set on the button in UpdateServerList.
                if (long.TryParse(buttonEventData.Tag, out servedId) && servedId > 0)
                {
                  this.TransferBase(servedId);
                }
              }
            }
            else if (_eventProperties.SourceName == "btnJoinFriend")
            {
                // Clicks on btnJoinFriend are ignored here.
                return;
            }
            else if (_eventProperties.SourcePath.Contains("btnSortByServer"))
            {
                // The sort buttons are matched by SourcePath rather than SourceName. Each one
                // stores the order and rebuilds the list with the current filters.
                this.m_eCurrentSorting = Options.WorldBrowserHelper.EServerSorting.Server;
                this.UpdateServerList();
            }
            else if (_eventProperties.SourcePath.Contains("btnSortByLanguage"))
            {
                this.m_eCurrentSorting = Options.WorldBrowserHelper.EServerSorting.Language;
                this.UpdateServerList();
            }
            else if (_eventProperties.SourcePath.Contains("btnSortByRegion"))
            {
                this.m_eCurrentSorting = Options.WorldBrowserHelper.EServerSorting.Region;
                this.UpdateServerList();
            }
        }

        private void OnControlDisabledClicked(EventProperties _eventProperties)
        {
            // A click on a disabled transfer button shows the reason stored for that row's server
            // id, if one was recorded.
            if (_eventProperties.SourceName == "btnTransfer")
            {
                ButtonEventData buttonEventData = (ButtonEventData)_eventProperties.Data;
                string errorText;
                // Checks for null because the dictionary is created only by the first rebuild,
                // after the portal responds.
                if (this.m_dLoadGameErrorTexts != null && this.m_dLoadGameErrorTexts.TryGetValue(buttonEventData.Tag, out errorText))
                {
                    Application.Instance.MainUI.ShowFadingErrorText(errorText, "CodeRed");
                }
            }
        }

        /// <summary>
        /// If the player already has an account on the target world, an overwrite prompt comes
        /// first and ConfirmTransferBase runs only after it is accepted. Otherwise the matching
        /// entries in m_PlayerServers go straight to ConfirmTransferBase.
        /// </summary>
        private void TransferBase(long _iServerId)
        {
            bool exisitingAccount = false;
            for (int i = 0; i < this.m_ActiveServers.Length; i++)
            {
                if (this.m_ActiveServers[i].ServerId == _iServerId)
                {
                    exisitingAccount = true;

                    PlayerServer activeServer = this.m_ActiveServers[i];

                    string desc = Localization.Translate("TransferBaseOverwriteDescription");
                    // The arguments fill the overwrite text: the target world's name, the player's
                    // name, the formatted tech level and the premium currency name.
                    desc = string.Format(desc, activeServer.Name, DataManager.OwnPlayer.Name, Frontend.UI.Util.Numbers.Format(DataManager.OwnPlayer.GetTechLevel()), Localization.DynamicTranslate(MDResourceType.GetDisplayName(EResourceType.Premium)));
                    this.UI.OpenMessageConfirmationWindow(string.Format(Localization.Translate("TransferBaseOverwriteTitle"), DataManager.OwnPlayer.Name), desc, delegate(bool bOverwriteResult)
                    {
                        if (bOverwriteResult)
                        {
                            // Passes the existing account's BinaryVersion, which reaches
                            // LoadAnotherGame after a successful move.
                            this.ConfirmTransferBase(activeServer.Name, _iServerId, activeServer.BinaryVersion);
                        }
                    });

                    break;
                }
            }

            if (!exisitingAccount)
            {
                // m_PlayerServers is set here, because transfer buttons with tags exist only after
                // a response has filled the list.
                for (int i = 0; i < this.m_PlayerServers.Length; i++)
                {
                    if (this.m_PlayerServers[i].ServerId == _iServerId)
                    {
                        PlayerServer playerServer = this.m_PlayerServers[i];

                        this.ConfirmTransferBase(playerServer.Name, _iServerId, playerServer.BinaryVersion);
                    }
                }
            }
        }

        private void ConfirmTransferBase(string _sServerName, long _iServerId, int _binaryVersion)
        {
            // Does nothing while the confirmation window is already open, so repeated clicks do
            // not reopen it.
            if (!this.m_TransferBaseConfirmationWindow.IsOpen)
            {
                // The title names the player and the target world. The description also names the
                // world last played as the source.
                string title = string.Format(Localization.Translate("TransferBaseConfirmationTitle"), DataManager.OwnPlayer.Name, _sServerName);
                string desc = Localization.Translate("TransferBaseConfirmationDescription");
                desc = string.Format(desc, DataManager.OwnPlayer.Name, DataManager.LastPlayedGame.ServerName, _sServerName);
                this.m_TransferBaseConfirmationWindow.Open(title, desc, this.m_TransferCost, delegate(bool bResult)
                {
					// The begin step asks for the identity accounts and takes the token of the
					// first Anonymous account, or an empty string if there is none. It then sends
					// a prestart request with an empty JSON body. asyncCallback1 is passed to
					// BeginPlayerServerMove only when both requests succeed.
					DataManager.BeginCommand begin1 = delegate(AsyncCallback asyncCallback1)
					{
		                IdentityControl.RequestAccounts(delegate(Account[] accounts, Exception requestAccountsError)
		                {
		                    if (accounts != null && requestAccountsError == null)
		                    {
		                        string identityToken = string.Empty;
		                        foreach (Account account in accounts)
		                        {
		                            if (account.Type == IdentityType.Anonymous)
		                            {
		                                identityToken = account.Token;
		                                break;
		                            }
		                        }

		                        string url = string.Format("{0}/1/activeshards/{1}/{2}/prestart/{3}", SyraLin.Config.ConfigManager.GetValue<string>("Server", "Portal", "https://portal.example/Portal/Service.svc"), "wotan-prod", _iServerId, identityToken);
		                        CommunicationManager.SendRequest(url, Encoding.UTF8.GetBytes("{}"),delegate(byte[] result, Exception error)
		                        {
		                            if (result != null && error == null)
		                            {
					// Narrows the long server id to int for the game-state channel call.
					DataManager.GameStateChannel.BeginPlayerServerMove((int)_iServerId, asyncCallback1, null);
		                            }
		                        });
		                    }
		                });

					};
					// Reads the move result code and turns it into either loading the new world or
					// a single UI reaction.
					DataManager.EndCommand end = delegate(IAsyncResult result)
					{		
						SimulationShared.ESimulationErrorCode iEndMoveResult = (SimulationShared.ESimulationErrorCode)DataManager.GameStateChannel.EndPlayerServerMove(result);
						switch (iEndMoveResult)
						{
							case SimulationShared.ESimulationErrorCode.Success:
								// load game
								DataManager.LoadAnotherGame("", _iServerId, "", DataManager.GetAnonymousAccountId(), _binaryVersion);
								break;
							
							case SimulationShared.ESimulationErrorCode.AllianceLeaderMayNotLeave:
								Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("TransferBaseCannotTransferOnlyLeaderDescription"), "CodeRed");
								break;

							case SimulationShared.ESimulationErrorCode.BaseIsGhost:
								// BaseIsGhost uses the same general error text as the default
								// case.
								Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("PlayerServerMoveGeneralError"), "CodeRed");
								break;

							 case SimulationShared.ESimulationErrorCode.DefenderBusy:
								 Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("PlayerServerMoveDefenderBusyError"), "CodeRed");
								break;

						    case SimulationShared.ESimulationErrorCode.AttackerBusy:
								Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("PlayerServerMoveAttackerBusyError"), "CodeRed");
								break;

                            case SimulationShared.ESimulationErrorCode.PremiumCurrencyInaccessible:
                                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("PlayerServerMoveCurrencyInaccessibleError"), "CodeRed");
                                break;

                            case SimulationShared.ESimulationErrorCode.InsufficientPremiumCurrency:
								// Not enough premium currency opens the shop instead of showing an
								// error text.
								Application.Instance.MainUI.OpenPremiumCurrencyShopWindow();
								break;
                            
                            case SimulationShared.ESimulationErrorCode.TooMuchTechPower:
                                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("TransferBaseCannotTransferBecauseTechLevelTooHigh"), "CodeRed");
                                break;

							default:
								Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("PlayerServerMoveGeneralError"), "CodeRed");
								break;
						}

					};


                    // Sends the command only when the player confirmed. The window closes right
                    // away, and the outcome comes later through the end delegate.
                    if (bResult)
                    {
						DataManager.GameStateCommand(begin1, end);
                        this.Close();
                    }
                });
            }
        }

        private void FilterByLanguage(string _sLanguageName)
        {
            // The "all languages" entry clears the filter. Any other name is matched against the
            // client languages' native names and stored as that language's short name.
            if (_sLanguageName == Localization.Translate("AllLanguages"))
            {
                this.m_sLanguageFilter = null;
            }
            else
            {
                MDClientLanguage clientLanguage = MDMain.Instance.Globals.ClientLanguages.FirstOrDefault((MDClientLanguage el) => el.NativeName == _sLanguageName);
                // A name with no matching language leaves the filter unchanged, but the list is
                // still rebuilt.
                if (clientLanguage != null)
                {
                    this.m_sLanguageFilter = clientLanguage.ShortName;
                }
            }

            this.UpdateServerList();
        }

        private void FilterByRegion(string _sRegionName)
        {
            // Stores the region name exactly as the filter popup returns it. The label later shows
            // it through DynamicTranslate.
            this.m_sRegionFilter = _sRegionName;
            this.UpdateServerList();
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
