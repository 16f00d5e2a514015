/*
 * Fetches the list of game shards from the portal and lets the player start a new game on one of
 * them. Open stores the servers the player already has characters on and a back callback, resets
 * the back and loading switches, labels the filter buttons and sends the shard request; the
 * asynchronous response is parsed into m_PlayerServers, and UpdateServerList filters, sorts and
 * draws those into the virtual list. While drawing, each row is given an info overlay, an enabled
 * or highlighted button, or a disabled button whose reason goes into m_dLoadGameErrorTexts. Filter
 * and sort buttons only change m_sLanguageFilter, m_sRegionFilter or m_eCurrentSorting and redraw
 * from the cached servers without a new request. An enabled new-game click sends a prestart
 * request and then loads the game through DataManager, while a disabled click shows the stored
 * reason.
 */
using Frontend.Data;
using Frontend.Helper;
using Frontend.UI.Windows.Options;
using GameStaticData;
using SyraLin.Config;
using SyraLin.Identity;
using SyraLin.Localization;
using SyraLin.Network;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SimulationShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Frontend.UI.Windows
{
    public class StartNewGameWindow : Window<MainUI>, IBtnBackBehaviour
    {
        public StartNewGameWindow(MainUI _UI)
            : base(_UI, "GUI/Options/StartNewGameWindow.raw.nui", EWindowLayer.Popup1, "", true)
        {
            // Handlers are set once here and are not cleared in Close, so they remain attached for
            // the lifetime of the window object.
            EventHandlers[EventType.ControlClicked] = OnButtonClicked;
            EventHandlers[EventType.VisibleItemsChanged] = OnVisibleItemsChanged;
            EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClicked;

            // Default filters come from DataManager; a null region becomes "World", while the
            // language filter may stay null, which UpdateFilterButtonLabels shows as all
            // languages.
            m_sLanguageFilter = DataManager.GetDefaultLanguage();
            m_sRegionFilter = DataManager.GetDefaultRegion() ?? "World";
        }

        public static void PreloadElements(SyraLin.Util.PreloadTracker _tracker)
        {
            AddTemplate(_tracker, "GUI/Options/StartNewGameWindow.raw.nui", false);
        }

        /// <summary>
        /// Prestart placeholders are portal base, service id, server id and player token; the
        /// shard-list template below takes the account tokens and the version list instead.
        /// </summary>
        const string C_StandartRESTURI = "{0}/1/activeshards/{1}/{2}/Prestart/{3}";
        const string C_ShardRESTURI = "{0}/2/shards/{1}/{2}?supported_client_versions={3}";

        private Action m_BackButtonCallback;

        /// <summary>
        /// Null until the first successful response, which keeps UpdateServerList from drawing
        /// anything before data arrives.
        /// </summary>
        private PlayerServer[] m_PlayerServers;
        /// <summary>
        /// Supplied by the caller on Open and used only to copy PlayerName onto matching servers
        /// when the response is parsed.
        /// </summary>
        private PlayerServer[] m_ActiveServers;

        /// <summary>
        /// Read from the response's "qa_entitled" flag and used to enable and highlight rows that
        /// would otherwise be disabled.
        /// </summary>
        private bool m_bPlayerHasQaEntitlement;

        private string m_sLanguageFilter;
        private string m_sRegionFilter;
        private WorldBrowserHelper.EServerSorting m_eCurrentSorting;

        /// <summary>
        /// Maps a server id string, the same text as the row button's Tag, to the reason its button
        /// is disabled; OnControlDisabledClicked reads it.
        /// </summary>
        private Dictionary<string, string> m_dLoadGameErrorTexts = null;

        public void Open(PlayerServer[] _activeServers, Action _backButtonCallback)
        {
            BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

            m_ActiveServers = _activeServers;
            m_BackButtonCallback = _backButtonCallback;

            NuiManager.Instance.SendUpdate((factory) =>
            {
                var btnBack = factory.Create<SwitchProxy>(Name + ".swtBackButton@");
                // Loading switch starts at index 0 and moves to index 1 only once UpdateServerList
                // draws a filtered list.
                btnBack.CurrentIndex = 1;

                var swtLoading = factory.Create<SwitchProxy>(Name + "@swtLoading");
                swtLoading.CurrentIndex = 0;
            });

            UpdateFilterButtonLabels();

            // The request is asynchronous, so the window opens right away and fills its list when
            // the response arrives.
            RequestServerListUpdate();

            Open(true);
        }

        public void Close()
        {
            BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

            Close(false);
        }

        private void UpdateServerList()
        {
            if (m_PlayerServers != null)
            {
                UpdateFilterButtonLabels();
                // Rebuilt on every redraw so reasons recorded under earlier filters or data do not
                // linger.
                m_dLoadGameErrorTexts = new Dictionary<string, string>();

                // A null result from FilterServers leaves the previous rows and the loading switch
                // as they were.
                PlayerServer[] filteredServers = WorldBrowserHelper.FilterServers(m_PlayerServers, m_sLanguageFilter, m_sRegionFilter, m_eCurrentSorting);

                if (filteredServers != null)
                {
                    NuiManager.Instance.SendUpdate((factory) =>
                    {
                        var swtLoading = factory.Create<SwitchProxy>(Name + "@swtLoading");
                        swtLoading.CurrentIndex = 1;

                        var listBox = factory.Create<VirtualListBoxProxy>(Name + "@ListStartNewGameItems");
                        listBox.ItemCount = filteredServers.Length;

                        // display each server as an item
                        for (int i = 0; i < filteredServers.Length; ++i)
                        {
                            PlayerServer server = filteredServers[i];
                            var lblName = listBox.GetItem<LabelProxy>(i, "lblServerName");
                            lblName.Text = server.Name;
                            lblName = listBox.GetItem<LabelProxy>(i, "lblLanguage");
                            lblName.Text = server.Language;
                            lblName = listBox.GetItem<LabelProxy>(i, "lblRegion");
                            lblName.Text = server.Region;

                            var swtOverlay = listBox.GetItem<SwitchProxy>(i, "swtButtonOrDescription");
                            // Rows for the last played server, or for servers where the player has
                            // a character, get the info overlay at index 2 instead of a new-game
                            // button.
                            if (DataManager.LastPlayedGame.ServerId == server.ServerId || (server.PlayerName != null && server.PlayerName.Length > 0))
                            {
                                var LblExtraInfo = listBox.GetItem<LabelProxy>(i, "lblExtraInfo");
                                swtOverlay.CurrentIndex = 2;
                                // "CurrentlyLoaded" needs both the last played server id and the
                                // own player's name to match; otherwise a non-empty PlayerName is
                                // shown, and "error" remains for the last played server with no
                                // name.
                                if (DataManager.LastPlayedGame.ServerId == server.ServerId && server.PlayerName == DataManager.OwnPlayer.Name)
                                {
                                    LblExtraInfo.Text = Localization.Translate("CurrentlyLoaded");
                                }
                                else if (server.PlayerName != null && server.PlayerName.Length > 0)
                                {
                                    LblExtraInfo.Text = server.PlayerName;
                                }
                                else
                                {
                                    LblExtraInfo.Text = "error";
                                }
                            }
                            else
                            {
                                var LblExtraInfo = listBox.GetItem<LabelProxy>(i, "lblExtraInfo");
                                var btnStartNewGame = listBox.GetItem<ButtonProxy>(i, "btnNewGame");
                                // The id string does double duty, as the Tag parsed on click and
                                // as the key into m_dLoadGameErrorTexts.
                                var sServerId = server.ServerId.ToString();
                                btnStartNewGame.Tag = sServerId;
                                swtOverlay.CurrentIndex = 0;

                                // QA entitlt and hidden, or QA entitlt and not normal - highlight
                                // Not entitled, hidden, not online, not maintenance - disabled - Let message route through to "button click", because there is no way to enable a button with mouse over
                                var Hidden = server.Hidden;
                                var Online = server.Online;
                                var WorldMode = server.WorldMode;
                                // these are mutually exclusive, determining if we're displayign the fake "highlight"
                                var bQAEntiltedOrMaintenance = (m_bPlayerHasQaEntitlement && Online && (Hidden || WorldMode != EWorldMode.Normal));
                                var bButtonEnabled = (!Hidden && Online && WorldMode == EWorldMode.Normal);

                                var swtQAHighlight = listBox.GetItem<SwitchProxy>(i, "swtQAHighlight");
                                swtQAHighlight.CurrentIndex = (bQAEntiltedOrMaintenance) ? 1 : 0;
                                // Both continue statements skip the error text, so only disabled
                                // rows get an entry in the dictionary.
                                if (bQAEntiltedOrMaintenance) { btnStartNewGame.Enabled = true; continue; }
                                btnStartNewGame.Enabled = bButtonEnabled;
                                if (bButtonEnabled) continue;
                                // not enabled and not highligthed, determined error text.
                                String errorText = "";
                                // Reasons are checked in order: a NoNewPlayers world first, then a
                                // maintenance date later than DateTime.MinValue, otherwise the
                                // server counts as offline.
                                if (WorldMode == EWorldMode.NoNewPlayers)
                                {
                                    errorText = Localization.Translate("WorldClosedToNewPlayers");
                                }
                                else if (server.MaintenanceStartDate.HasValue && server.MaintenanceStartDate > DateTime.MinValue) // realistic time
                                {
                                    errorText = Localization.Translate("SelectedServerDownForMaintenance");
                                }
                                else // just offline
                                {
                                    errorText = Localization.Translate("SelectedServerOffline");
                                }
                                if (!String.IsNullOrWhiteSpace(errorText)) { m_dLoadGameErrorTexts.Add(sServerId, errorText); }
                            }
                        }
                    });
                }
            }
        }

        private void UpdateFilterButtonLabels()
        {
            String sLanguageFilter = "";
            // Null or empty means no filter; a value with a hyphen is looked up as a full locale
            // name and anything else as a short name, which is the form FilterByLanguage stores.
            if (String.IsNullOrEmpty(m_sLanguageFilter))
            {
                sLanguageFilter = Localization.Translate("AllLanguages");
            }
            else if (m_sLanguageFilter.Contains("-"))
            {
                sLanguageFilter = GameStaticData.MDMain.Instance.Globals.GetNativeClientLanguageNameByName(m_sLanguageFilter);
            }
            else
            {
                sLanguageFilter = GameStaticData.MDMain.Instance.Globals.GetNativeClientLanguageNameByShortName(m_sLanguageFilter);
            }

            NuiManager.Instance.SendUpdate((factory) =>
            {
                var lblLanguage = factory.Create<LabelProxy>(Name + "@btnLanguage.lblText");
                lblLanguage.Text = sLanguageFilter;
                var lblRegion = factory.Create<LabelProxy>(Name + "@btnRegion.lblText");
                // The region is stored untranslated and only translated for display.
                lblRegion.Text = Localization.DynamicTranslate(m_sRegionFilter);
            });
        }

        private void RequestServerListUpdate()
        {
            // Each version gets a trailing semicolon, so supported versions 3 and 4 produce
            // "3;4;".
            string sVersions = string.Empty;
            int[] supportedVersions = VersionManager.GetSupportedVersions();
            foreach (int supportedVersion in supportedVersions)
            {
                sVersions += supportedVersion.ToString() + ';';
            }

            string sUrl = string.Format(C_ShardRESTURI,
                ConfigManager.GetValue<string>("Server", "Portal", "https://portal.example/Portal/Service.svc"),
                "YOUR_SERVICE_ID",
                DataManager.GetAccountTokens(),
                sVersions);
            // The response is processed only when bytes arrive and no error is reported; otherwise
            // the list keeps its previous state.
            CommunicationManager.SendRequest(sUrl, null, (result, error) =>
            {
                if (result != null && error == null)
                {
                    // Any parse or cast failure in this block lands in the empty catch, leaving
                    // m_PlayerServers and the displayed rows unchanged.
                    try
                    {
                        string sResult = UTF8Encoding.UTF8.GetString(result, 0, result.Length);
                        JObject response = JObject.Parse(sResult);

                        List<PlayerServer> lServers = new List<PlayerServer>();

                        // Check Entitlement first
                        m_bPlayerHasQaEntitlement = (bool)response["qa_entitled"];
                        // Now Servers
                        foreach (JObject server in response["shards"].Children())
                        {
                            PlayerServer playerServer = new PlayerServer();
                            playerServer.ServerId = (long)server["shardId"];
                            playerServer.Uri = (String)server["shard_uri"];
                            playerServer.Region = (String)server["region"];
                            playerServer.Language = (String)server["language"];
                            // The shard's own mode holds only when there is no meta text;
                            // non-empty meta sets the mode from its "mode" field, or to Locked
                            // when that field is missing.
                            playerServer.WorldMode = (EWorldMode)(byte)server["mode"];
                            playerServer.MaintenanceStartDate = (DateTime?)server["maintenance"];
                            playerServer.Hidden = (Boolean)server["hidden"];
                            playerServer.Online = (Boolean)server["online"];
                            playerServer.BinaryVersion = (int)server["binary_version"];
                            if ((string)server["meta"] != null && ((string)server["meta"]).Length > 0)
                            {
                                JObject metaData = JObject.Parse((string)server["meta"]);
                                playerServer.Name = (string)metaData["name"];
                                if (metaData["mode"] != null)
                                {
                                    playerServer.WorldMode = (EWorldMode)(byte)(int)metaData["mode"];
                                }
                                else
                                {
                                    playerServer.WorldMode = EWorldMode.Locked;
                                }
                            }

                            // Are any of your own characters on these servers?
                            for (int j = 0; j < m_ActiveServers.Length; ++j)
                            {
                                if (m_ActiveServers[j].ServerId == playerServer.ServerId && m_ActiveServers[j].PlayerName != null)
                                {
                                    playerServer.PlayerName = m_ActiveServers[j].PlayerName;
                                    break;
                                }
                            }

                            // A shard without a name from meta is still listed, shown as "error".
                            if (playerServer.Name == null)
                                playerServer.Name = "error";

                            lServers.Add(playerServer);
                        }

                        // An empty shard list keeps the previous m_PlayerServers and skips the
                        // redraw.
                        if (lServers.Count > 0)
                        {
                            m_PlayerServers = lServers.ToArray();
                            UpdateServerList();
                        }
                    }
                    catch (Exception) {}
                }
            });
        }

        private void OnVisibleItemsChanged(EventProperties _eventProperties)
        {
            UpdateServerList();
        }

        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            // The hardware back button behaves like btnBack, closing first and then running the
            // caller's callback.
            Close();
            if (m_BackButtonCallback != null)
            {
                m_BackButtonCallback();
            }
        }

        private void OnButtonClicked(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "btnClose")
            {
                Close();
            }
            else if (_eventProperties.SourceName == "btnBack")
            {
                Close();
                if (m_BackButtonCallback != null)
                {
                    m_BackButtonCallback();
                }
            }
            else if (_eventProperties.SourceName == "btnLanguage")
            {
                String[] languages = MDMain.Instance.Globals.GetServerLanguages();
                // The translated "AllLanguages" entry is prepended at index 0, and
                // FilterByLanguage recognizes it by the same translated text.
                String[] languageList = new String[languages.Length + 1];
                languageList[0] = Localization.Translate("AllLanguages");

                for (Int32 i = 0; i < languages.Length; i++)
                {
                    languageList[i + 1] = languages[i];
                }

                UI.OpenFilterPopupWindow(Localization.Translate("FilterByLanguage"), languageList, false, FilterByLanguage);
            }
            else if (_eventProperties.SourceName == "btnRegion")
            {
                UI.OpenFilterPopupWindow(Localization.Translate("FilterByRegion"), MDMain.Instance.Globals.GetServerRegions(), true, FilterByRegion);
            }
            else if (_eventProperties.SourceName == "btnNewGame")
            {
                Int64 iServerId = 0;
                // Tags that do not parse, or that parse to zero or less, are ignored.
                if (Int64.TryParse(((ButtonEventData)_eventProperties.Data).Tag, out iServerId) && iServerId > 0)
                {
                    StartNewGame(iServerId);
                }
            }
            else if (_eventProperties.SourceName == "btnJoinFriend")
            {
            }
            else if (_eventProperties.SourcePath.Contains("btnSortByServer"))
            {
                // Sort buttons are matched by a substring of SourcePath rather than by SourceName;
                // only the cached list is redrawn.
                m_eCurrentSorting = WorldBrowserHelper.EServerSorting.Server;
                UpdateServerList();
            }
            else if (_eventProperties.SourcePath.Contains("btnSortByLanguage"))
            {
                m_eCurrentSorting = WorldBrowserHelper.EServerSorting.Language;
                UpdateServerList();
            }
            else if (_eventProperties.SourcePath.Contains("btnSortByRegion"))
            {
                m_eCurrentSorting = WorldBrowserHelper.EServerSorting.Region;
                UpdateServerList();
            }
        }

        private void OnControlDisabledClicked(EventProperties _eventProperties)
        {
            // Disabled buttons route their clicks here, and the Tag selects the reason recorded
            // during the last redraw; ids without an entry show nothing.
            if (_eventProperties.SourceName == "btnNewGame")
            {
                ButtonEventData ButtonData = (ButtonEventData)_eventProperties.Data;

                String sErrorForServer;
                if (m_dLoadGameErrorTexts != null && m_dLoadGameErrorTexts.TryGetValue(ButtonData.Tag, out sErrorForServer))
                {
                    Application.Instance.MainUI.ShowFadingErrorText(sErrorForServer, "CodeRed");
                }
            }
        }

        private void StartNewGame(Int64 _iServerId)
        {
            IdentityControl.RequestAccounts(delegate(Account[] accounts, Exception requestAccountsError)
            {
                if (accounts != null && requestAccountsError == null)
                {
                    // The token of the first Anonymous account is used, or an empty string when
                    // there is none.
                    String playerToken = "";
                    foreach (Account account in accounts)
                    {
                        if (account.Type == IdentityType.Anonymous)
                        {
                            playerToken = account.Token;
                            break;
                        }
                    }
                    String sUrl = String.Format(C_StandartRESTURI, ConfigManager.GetValue<string>("Server", "Portal", "https://portal.example/Portal/Service.svc"), "YOUR_SERVICE_ID", _iServerId, playerToken);
                    Byte[] requestBody = System.Text.Encoding.UTF8.GetBytes("{}");
                    CommunicationManager.SendRequest(sUrl, requestBody, (result, error) =>
                    {
                        if (result != null && error == null)
                        {
                            try
                            {
                                // The binary version comes from the cached shard list, staying 0
                                // if the id is not found; with duplicate ids the last match wins.
                                Int32 binaryVersion = 0;
                                if (m_PlayerServers != null)
                                {
                                    for (int i = 0; i < m_PlayerServers.Length; ++i)
                                    {
                                        if (m_PlayerServers[i].ServerId == _iServerId)
                                        {
                                            binaryVersion = m_PlayerServers[i].BinaryVersion;
                                        }
                                    }
                                }

                                DataManager.LoadAnotherGame(
                                    "",
                                    _iServerId,
                                    "",
                                    DataManager.GetAnonymousAccountId(),
                                    binaryVersion);
                                // The window closes only after LoadAnotherGame returns without
                                // throwing.
                                Close();
                            }
                            catch (Exception) {}
                        }
                    });
                }
            });
        }

        private void FilterByLanguage(String _sLanguageName)
        {
            // The comparison uses the same translated text as the popup's first entry, so choosing
            // it clears the filter.
            if (_sLanguageName == Localization.Translate("AllLanguages"))
            {
                m_sLanguageFilter = null; // empty filter means that we want to see all languages in the server list
            }
            else
            {
                // Native names are mapped to ShortName, and an unknown name leaves the previous
                // filter in place while still redrawing.
                MDClientLanguage language = GameStaticData.MDMain.Instance.Globals.ClientLanguages.FirstOrDefault(el => el.NativeName == _sLanguageName);
                if (language != null)
                    m_sLanguageFilter = language.ShortName;
            }

            UpdateServerList();
        }

        private void FilterByRegion(String _sRegionName)
        {
            // The region name is stored exactly as chosen; FilterServers and the button label both
            // use this value.
            m_sRegionFilter = _sRegionName;
            UpdateServerList();
        }
    }
}
