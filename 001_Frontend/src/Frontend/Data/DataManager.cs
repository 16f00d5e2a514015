/*
 * Keeps the client's link to the game server as static state. Tick drives an onboarding state
 * machine: check the network, fetch identity accounts and the server list, pick a server, open a
 * web socket, compare versions, then send device info and the auth token until the own player and
 * base arrive. Socket events build an EdgeClient and a GameStateMaster, whose update events decode
 * binary deltas into shadow World and User objects and fire each changed node once per batch.
 * After onboarding is Complete, Tick updates the world map caches and pings the server each second
 * to track latency and clock offset. It closes the socket on a stall; a disconnect resets player,
 * base and tracker state and restarts onboarding unless a blocking step forbids it. The class also
 * holds master data, the shop catalog, ad placements, the last played game and step/time
 * conversions, and Shutdown returns most of this state to its starting values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using GameStaticData;
using Frontend.DataExtensions;
using SyraLin.Network;
using SyraLin.Storage;
using SyraLin.Identity;
using SyraLin.Config;
using SyraLin.Tracking;
using SyraLin.Diagnostic;
using SyraLin.CustomerSupport.Helpshift;
using SyraLin.Notification;
using SyraLin.IAP;
using SimulationShared;
using GameState;
using GameState.Shadow;
using GameStateServer;
using SimulationShared.Shop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ShopCatalog = SimulationShared.Shop.ShopCatalog;

namespace Frontend.Data
{
    public static class DataManager
    {
        /// <summary>
        /// Set to Environment.TickCount each time SocketOnOpen runs for a newly opened socket.
        /// </summary>
        private static int m_OnlineTime;

        // onboarding
        private static OnboardStep m_OnboardStatus;
        /// <summary>
        /// UTC time of the last accepted step change; CheckStatusTimeout measures its 30000 ms
        /// limit from here.
        /// </summary>
        private static DateTime m_LastStatusChange;
        /// <summary>
        /// Counts returns to OnboardStep.Start; SetOnboardStatus turns the third return into
        /// MaxAutoRestartReached. Resume and ResetAutoRestart clear it.
        /// </summary>
        private static int m_ConnectionRestartCounter;
        /// <summary>
        /// Null while a server list request is pending, because RequestServerList clears it and
        /// WaitForServerList waits for it to become non-null.
        /// </summary>
        private static PlayerServer[] m_PlayerServers;
        /// <summary>
        /// Index into m_PlayerServers of the server to connect to, or -1 when none is chosen;
        /// RequestSocket restarts onboarding if it is out of range.
        /// </summary>
        private static int m_SelectedServer = -1;
        /// <summary>
        /// Index that SelectServer takes as is, or -1 when none is forced. It is set from a last
        /// played match in WaitForServerList or from the debug server config.
        /// </summary>
        private static int m_ForceServer = -1;
        // the base state selected on leaving for a combat (SetSelectedBaseState)
        private static long m_SelectedBaseId;
        private static EBaseState m_SelectedBaseState;
        private static BaseRevengeStateMessage.EBaseRevengeReason m_SelectedBaseRevengeReason;
        private static Frontend.View.ECombatMode m_SelectedBaseCombatMode;
        private static EWorldMapSelectionType m_SelectedWorldMapSelectionType;
        /// <summary>
        /// Uri, token and account id stored by Init; SendAuthToken sends the token and id once the
        /// server versions are accepted.
        /// </summary>
        private static ConnectionData s_ConnectionData;
        /// <summary>
        /// Accounts returned by the identity service, assigned only when at least one arrives.
        /// GetAccountTokens and the anonymous-account helpers loop over it directly, so they need
        /// onboarding to have passed RequestToken.
        /// </summary>
        private static Account[] m_Accounts = null;

        // versions
        private static int m_ServerProtocolVersion;
        private static bool m_ServerProtocolIsSupported = false;
        /// <summary>
        /// Server asset version, or -1 when unknown or when the protocol is unsupported.
        /// </summary>
        private static int m_ServerAssetVersion = -1;
        /// <summary>
        /// Client asset version; -1 means unset, and then any server asset version is accepted.
        /// </summary>
        private static int m_ClientAssetVersion = -1;
        private static bool m_ServerAssetVersionOK = false;
        private static int m_ServerBinaryVersion = -1;

        // connection
        private static WebSocketClient m_Socket;
        private static EdgeClient m_EdgeClient;
        private static bool m_IsConnected = false;
        private static bool m_Paused = false;
        private static DateTime m_PauseStart = DateTime.MinValue;
        /// <summary>
        /// Milliseconds the socket may stay open after the app is paused. BackgroundTick compares
        /// the pause time against it, and Pause closes at once only when it is 0.
        /// </summary>
        private static int m_ConnectionPauseWaitTime = 30000;
        /// <summary>
        /// Local UTC clock minus server clock in milliseconds, taken from the last successful
        /// status check and subtracted when computing the current server step.
        /// </summary>
        private static double m_ServerTimeDiff = 0d;
        /// <summary>
        /// Current server simulation step computed by Tick, or -1 when there is no world or usable
        /// time node.
        /// </summary>
        private static long m_CurrentServerStep;

        // static data
        private static StaticWorldMap m_StaticWorldMap = new StaticWorldMap();
        /// <summary>
        /// Non-null only after LoadMasterData has finished preparing the data, which is what
        /// MasterDataLoaded reports.
        /// </summary>
        private static GameStaticData.MDMain s_MDMain;
        private static List<MDUnit> s_lMDUnitUISortOrder = null;

        // game state
        private static GameStateMaster m_GameStateChannel;
        /// <summary>
        /// Shadow world that parses server update data; s_World is its client-facing object and is
        /// what the World property returns.
        /// </summary>
        private static GameState.Shadow.World s_ServerWorld;
        private static GameState.World s_World;
        /// <summary>
        /// These flags stop GameConnected from registering the same global tracker again on every
        /// reconnect. Reset clears the first three; the missions flag is cleared only by
        /// VersionChangeReset.
        /// </summary>
        private static bool m_bWorldTrackerSet = false;
        private static bool m_bStoryEventsTrackerSet = false;
        private static bool m_bServerInfoTrackerSet = false;
        private static bool m_bMissionsTrackerSet = false;
        /// <summary>
        /// Shadow user that parses user update data; s_User is its client-facing object.
        /// </summary>
        private static GameStateUser.Shadow.User s_UserServer;
        private static GameStateUser.User s_User;
        private static GameState.Player s_OwnPlayer;
        private static GameState.Base s_OwnBase;
        private static GameState.Tracker s_OwnAllianceTracker;
        /// <summary>
        /// Id of the alliance the current tracker follows; 0 means no alliance is tracked.
        /// </summary>
        private static long s_iOwnAllianceId = 0;

        // world map
        private static OwnerMap m_OwnerMap = new OwnerMap();
        private static RegionMap m_RegionMap = new RegionMap();
        private static RegionActionMap m_RegionActionMap = new RegionActionMap();
        private static ContinentMap m_ContinentMap = new ContinentMap();
        private static Support m_Support = new Support();

        // shop
        private static GameState.IShopCatalog s_GamestateShopCatalog;
        /// <summary>
        /// Deserialized form of the tracked catalog's ShopData, rebuilt on every catalog change.
        /// </summary>
        private static ShopCatalog s_ShopCatalog;

        // server check
        private static int s_LastServerCheck = 0;
        /// <summary>
        /// True while a status check request is outstanding, so only one is in flight at a time.
        /// </summary>
        private static bool s_ServerCheckActive = false;
        /// <summary>
        /// Milliseconds a status check may take before it counts as a timeout; 15 times this value
        /// is also the edge wait limit that closes the socket.
        /// </summary>
        private static int s_ServerCheckTimeOut = 2000;
        /// <summary>
        /// Consecutive status check timeouts; any successful reply sets it back to 0.
        /// </summary>
        private static int s_TimeoutCounter = 0;

        private static LastPlayedGame m_LastPlayedGame = null;
        private static bool m_GlobalCheatsEnabled;
        private static bool m_PreprodServer;
        private static long m_LastIdentityScore = -1;
        /// <summary>
        /// Ad placements by name; InitPlacements registers the only entry added here.
        /// </summary>
        private static Dictionary<string, BeldarexPlacement> m_BeldarexPlacements = new Dictionary<string, BeldarexPlacement>();
        private static GameStateServer.AuthTokenResult s_AuthResult = null;
        private static bool m_PushTokenRequested;
        /// <summary>
        /// Session id passed to every WebSocketClient; Shutdown creates a new one.
        /// </summary>
        private static string s_SessionGuid = Guid.NewGuid().ToString();
        private static bool s_bIsPlayerQaEntitled = false;
        private static bool s_bDeviceQAMode = false;
        private static bool s_bIsPlayerCertEntitled = false;
        private static ConnectionStats m_ConnectionStats;

        /// <summary>
        /// Restores the last played game that UpdateLastPlayedGame or LoadAnotherGame saved as
        /// JSON. A malformed string is only logged, so LastPlayedGame stays null and server
        /// selection falls back to automatic choice. It also reads the persisted device QA flag and
        /// clears the connection statistics.
        /// </summary>
        public static void LoadConfig()
        {
            // check if login config exists
            string lastGameString = ConfigManager.GetValue<string>("login", "lastgame", null);
            Log("LoadConfig - lastplayed exists: " + !string.IsNullOrEmpty(lastGameString));
            if (string.IsNullOrEmpty(lastGameString) == false)
            {
                try
                {
                    LastPlayedGame = JsonConvert.DeserializeObject<LastPlayedGame>(lastGameString);
                }
                catch (Exception ex)
                {
                    Log(String.Format("Trying to deserialize LastPlayedGame, exception: {0}", ex));
                }
            }

            s_bDeviceQAMode = ConfigManager.GetValue<bool>("QA", "DeviceMode", false);

            m_ConnectionStats.Reset();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so calling this a second time without Shutdown
        /// clearing the placements fails. The purchase and reward handlers are attached here, once
        /// per call.
        /// </summary>
        public static void InitPlacements()
        {
            BeldarexPlacement baseView = new BeldarexPlacement();
            m_BeldarexPlacements.Add("BaseViewOwn", baseView);
            ResetPlacements();

            Beldarex.OnPurchaseRequest += BeldarexPurchaseRequest;
            Beldarex.OnRewardRequest += MBeldarexRewardRequest;
        }

        private static void MBeldarexRewardRequest(string item, int count, Action<bool> result)
        {
            // Beldarex reward requests are always declined.
            result(false);
        }

        /// <summary>
        /// Looks through the IAP catalog for the first item whose ProductId equals the requested
        /// item. When it finds one, it calls Buy and reports true right after, so the callback only
        /// says that a purchase was started.
        /// </summary>
        private static void BeldarexPurchaseRequest(string item, Action<bool> result)
        {
            IEnumerable<ICatalogItem> iter = IAPManager.Catalog;
            // Only an exact product id match buys. Anything else reports failure to Beldarex.
            foreach (var device in iter)
            {
                if (device.ProductId == item)
                {
                    device.Buy();
                    result(true);
                    return;
                }
            }
            result(false);
        }

        /// <summary>
        /// Refreshes every placement last updated at least one hour ago: one updated 59 minutes ago
        /// is skipped and one updated 60 minutes ago is refreshed. A placement that was shown or
        /// never created is made new through Beldarex.CreatePlacement, which restarts its hour.
        /// </summary>
        public static void ResetPlacements()
        {
            DateTime now = DateTime.UtcNow;
            foreach (var iter in m_BeldarexPlacements)
            {
                if ((now - iter.Value.m_LastUpdate).TotalHours >= 1.0)
                {
                    iter.Value.m_LastUpdate = now;

                    if (iter.Value.m_Placement == null)
                    {
                        iter.Value.m_Placement = Beldarex.CreatePlacement(iter.Key);
                    }
                    else
                    {
                        iter.Value.m_Placement.Request();
                    }

                    iter.Value.m_Placement.Request();
                }
            }
        }

        /// <summary>
        /// Returns true only when the name is registered, a placement object exists, and it is both
        /// available and ready; in every other case nothing is shown.
        /// </summary>
        public static bool ShowPlacement(string name)
        {
            BeldarexPlacement placement;
            if (!m_BeldarexPlacements.TryGetValue(name, out placement))
            {
                return false;
            }

            if (placement.m_Placement == null)
            {
                return false;
            }

            if (!placement.m_Placement.Available || !placement.m_Placement.Ready)
            {
                return false;
            }

            placement.m_Placement.Show();
            // Dropping the shown placement makes later calls return false until ResetPlacement or
            // ResetPlacements creates a new one, which happens only after an hour has passed since
            // its last update.
            placement.m_Placement = null;

            return true;
        }

        /// <summary>
        /// Single-name form of ResetPlacements with the same one-hour rule; unknown names are
        /// ignored.
        /// </summary>
        public static void ResetPlacement(string name)
        {
            BeldarexPlacement placement;
            if (m_BeldarexPlacements.TryGetValue(name, out placement))
            {
                DateTime now = DateTime.UtcNow;
                if ((now - placement.m_LastUpdate).TotalHours >= 1.0)
                {
                    placement.m_LastUpdate = now;

                    if (placement.m_Placement == null)
                    {
                        placement.m_Placement = Beldarex.CreatePlacement(name);
                    }
                    else
                    {
                        placement.m_Placement.Request();
                    }
                }
            }
        }

        /// <summary>
        /// Connects to one game server. RequestSocket calls it with the chosen server's uri and
        /// token, and passes that server's Hidden flag as the preprod flag. It replaces the socket
        /// and creates fresh shadow world and user objects, so data from an earlier server cannot
        /// mix with the new session. The channel itself is built later by SocketOnOpen.
        /// </summary>
        public static void Init(string serverUri, string authToken, long accountId, bool preprodServer)
        {
            m_PreprodServer = preprodServer;
            Log(String.Format("Init() Uri: {0}, Account: {1}", serverUri, accountId));

            s_ConnectionData.m_ServerUri = serverUri;
            s_ConnectionData.m_AcountToken = authToken;
            s_ConnectionData.m_AccountId = accountId;
            // destroy old connections
            if (m_Socket != null)
            {
                // Handlers are detached before Close so the old socket's close event cannot run
                // SocketOnClose and reset the new session.
                m_Socket.OnOpen -= SocketOnOpen;
                m_Socket.OnReconnect -= SocketOnReconnect;
                m_Socket.OnClose -= SocketOnClose;
                m_Socket.Close();
                m_Socket = null;
            }

            m_Socket = new WebSocketClient(serverUri, s_SessionGuid);
            m_Socket.OnOpen += SocketOnOpen;
            m_Socket.OnReconnect += SocketOnReconnect;
            m_Socket.OnClose += SocketOnClose;

            // The client objects are taken only after the new shadow objects exist, so World and
            // User always point into the current session.
            s_ServerWorld = new GameState.Shadow.World();
            s_UserServer = new GameStateUser.Shadow.User();

            s_World = s_ServerWorld.ClientObject;
            s_User = s_UserServer.ClientObject;


            // Opening comes after the handlers are attached so the open event is not missed.
            m_Socket.Open();

            // New Connection - ResetBadge
            NotificationManager.ResetBadgeCounter();

            // The support identifier is the server's account id when positive; otherwise it is the
            // anonymous account's id, or 0 when no anonymous account exists.
            string accountIdString = string.Empty;
            if (accountId > 0)
            {
                accountIdString = accountId.ToString();
            }
            else
            {
                accountIdString = GetAnonymousAccountId().ToString();
            }
            Helpshift.SetUserIdentifier(accountIdString);
        }

        /// <summary>
        /// Records when pausing began, ahead of Pause, so BackgroundTick can already measure the
        /// pause; Pause sets the time again.
        /// </summary>
        public static void PreparePause()
        {
            m_PauseStart = DateTime.UtcNow;
        }
        /// <summary>
        /// Does nothing if already paused. It schedules local notifications from the current player
        /// state and then marks the app paused, which stops pings and statistics in Tick and halts
        /// onboarding. It tells the server the player screen is in the background. With the default
        /// 30000 ms wait the socket stays open here and BackgroundTick closes it later.
        /// </summary>
        public static void Pause()
        {
            if (m_Paused) { return; }

            CreateLocalNotifications();

            m_Paused = true;
            m_PauseStart = DateTime.UtcNow;
            if (m_ConnectionPauseWaitTime == 0)
            {
                CloseSocket();
            }

            SetPlayerScreenMode(m_Paused);
        }

        /// <summary>
        /// Runs only with a loaded player whose config enables push notifications. Economy and
        /// military notifications each need their group flag and then their own flag, while
        /// messenger notifications depend only on the messenger flag.
        /// </summary>
        private static void CreateLocalNotifications()
        {
            if (OwnPlayer != null && OwnPlayer.ClientConfig.PushNotifications)
            {
                IClientConfig config = OwnPlayer.ClientConfig;
                if (config.PNEconomy)
                {
                    // BUILDING
                    if (config.PNBuildingFinished)
                    {
                        NotificationTriggers.CreateBuildingFinishedNotification();
                    }
                    // FORGE
                    if (config.PNUnitOrTWFinished)
                    {
                        NotificationTriggers.CreateUnitUpgradeFinishedNotification(true);
                        NotificationTriggers.CreateUnitUpgradeFinishedNotification(false);
                    }
                    // POWER
                    if (config.PNPowerProduction)
                    {
                        NotificationTriggers.CreateResourceStorageFullNotification(GameStaticData.EResourceType.ProgressResource);
                    }
                    // COOLANT
                    if (config.PNCoolantProduction)
                    {
                        NotificationTriggers.CreateFuelRodNotifications();
                    }
                }
                if (config.PNMilitary)
                {
                    // Armypoints
                    if (config.PNArmyProductionFinished)
                    {
                        NotificationTriggers.CreateCommandPointsFullNotification();
                    }
                    // Supportpoints
                    if (config.PNSupportProductionFinished)
                    {
                        NotificationTriggers.CreateSupporPointsFullNotification();
                    }
                }
                // Messenger messages
                if (OwnPlayer.ClientConfig.MessengerPushNotifications)
                {
                    NotificationTriggers.CreateStoryEventNotifications();
                }
            }
        }

        /// <summary>
        /// Does nothing unless paused. It clears the auto restart counter, so a resumed app gets a
        /// fresh three restarts, cancels the local notifications that Pause scheduled, and resets
        /// the connection statistics.
        /// </summary>
        public static void Resume()
        {
            if (!m_Paused) { return; }

            m_ConnectionRestartCounter = 0;

            m_Paused = false;
            m_ConnectionStats.Reset();
            NotificationManager.CancelAllLocalNotifications();

            // RESUME - ResetBadge
            SyraLin.Notification.NotificationManager.ResetBadgeCounter();

            // If the socket dropped while paused, SetConnected(false) runs Reset, which puts
            // onboarding back to Start when reconnecting is allowed.
            if (m_Socket == null || !m_Socket.IsOpen)
            {
                SetConnected(false);
            }

            SetPlayerScreenMode(m_Paused);
        }

        /// <summary>
        /// Returns the edge client's current wait time, or int.MaxValue when no edge client exists;
        /// Tick passes this value to every status check.
        /// </summary>
        public static int GetConnectionQuality()
        {
            if (m_EdgeClient != null)
            {
                return m_EdgeClient.GetCurrentWaitTime();
            }
            return Int32.MaxValue;
        }

        /// <summary>
        /// Called every frame. It first refreshes the edge client and the current server step.
        /// Until onboarding is Complete, it only advances the onboarding state machine. After that
        /// it ticks the world map caches, closes a stalled socket and runs the once-a-second status
        /// check that measures ping and clock offset.
        /// </summary>
        internal static void Tick()
        {
            // Ping server
            if (!m_Paused)
            {
                if (m_EdgeClient != null)
                {
                    m_EdgeClient.Update();
                }
                m_ConnectionStats.SendToServer(60);
            }

            if (s_ServerWorld == null)
            {
                m_CurrentServerStep = -1;
            }
            else
            {
                GameState.ITime time = s_ServerWorld.GetTimeNode();
                if (time == null || time.Interval == 0)
                {
                    m_CurrentServerStep = -1;
                }
                else
                {
                    // Example: 10,000 ms since step zero on the local clock, a clock offset of 400
                    // ms and an interval of 100 ms give (10,000 - 400) / 100 = step 96.
                    m_CurrentServerStep = (long)(((DateTime.UtcNow - time.ZeroStepTime).TotalMilliseconds - m_ServerTimeDiff) / time.Interval);
                }
            }

            if (m_OnboardStatus != OnboardStep.Complete)
            {
                // on board process
                UpdateOnboardStatus();
            }
            else
            {
                m_OwnerMap.Tick();
                m_RegionMap.Tick();
                m_RegionActionMap.Tick();
                m_ContinentMap.Tick();

                // This runs only after Complete, and the edge client is created in SocketOnOpen
                // before onboarding can get there.
                int connectionWaitTime = m_EdgeClient.GetCurrentWaitTime();
                if (!m_Paused)
                {
                    m_ConnectionStats.AddClientWaitTime(connectionWaitTime);
                }

                // With the default 2000 ms timeout the limit is 30,000 ms of edge wait time, after
                // which the socket is closed and the rest of the tick is skipped.
                if (connectionWaitTime >= s_ServerCheckTimeOut * 15)
                {
                    CloseSocket();
                    return;
                }

                // check server connection
                int now = Environment.TickCount;
                // Environment.TickCount wraps, but the subtraction is done in unchecked int
                // arithmetic, so the elapsed time stays correct across the wrap.
                int deltaTime = now - s_LastServerCheck;
                if (m_Socket != null && m_Socket.IsOpen)
                {
                    // A check outstanding for more than 2000 ms counts as one timeout and is
                    // abandoned. Fifteen in a row without a successful reply close the socket.
                    if (s_ServerCheckActive)
                    {
                        if (deltaTime > s_ServerCheckTimeOut)
                        {
                            s_TimeoutCounter++;
                            if (s_TimeoutCounter >= 15)
                            {
                                Log("Socket Timeout");
                                CloseSocket();
                                s_TimeoutCounter = 0;
                            }
                            s_ServerCheckActive = false;
                            // Clearing the timestamp makes the next block send a new check in this
                            // same tick.
                            s_LastServerCheck = 0;
                        }
                    }

                    if (!s_ServerCheckActive)
                    {
                        // A cleared timestamp also sends a check right away, even when less than a
                        // second has passed.
                        if (s_LastServerCheck == 0 || deltaTime > 1000) // check each second
                        {
                            s_LastServerCheck = now;
                            s_ServerCheckActive = true;

                            // Only a reply with State true clears the active flag. A failed or
                            // false reply leaves the check outstanding, so it ends as a timeout
                            // above.
                            System.AsyncCallback callback = (result) =>
                            {
                                CheckStatusResult state = GameStateChannel.EndCheckStatus(result);
                                if (state != null && state.State) // false if the edge got the call but the server did not (connection to the server lost)
                                {
                                    now = Environment.TickCount;
                                    if (!m_Paused)
                                    {
                                        // Round trip in milliseconds from sending the check to its
                                        // reply, recorded as a ping only while the app is in the
                                        // foreground.
                                        int spendTime = now - s_LastServerCheck;
                                        m_ConnectionStats.AddPing(spendTime);
                                    }

                                    s_ServerCheckActive = false;
                                    s_LastServerCheck = now;
                                    s_TimeoutCounter = 0;

                                    // Each successful reply renews m_ServerTimeDiff, which the
                                    // step calculation above subtracts.
                                    UpdateServerTime(state.ServerTime);
                                }
                            };
                            GameStateChannel.BeginCheckStatus(GetConnectionQuality(), callback, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs a normal Tick while the app is in the background and returns whether the socket may
        /// stay open. With force set, or once the pause has lasted m_ConnectionPauseWaitTime, it
        /// closes an open socket and returns false. Example: paused 12,000 ms ago returns true, and
        /// 31,000 ms ago closes and returns false.
        /// </summary>
        internal static bool BackgroundTick(bool force)
        {
            Tick();
            if (force)
            {
                if (m_Socket != null && m_Socket.IsOpen)
                {
                    Log("Socket Background Force Close");
                    CloseSocket();                    
                }
                return false;
            }
            else
            {
                int pauseTime = (int)(DateTime.UtcNow - m_PauseStart).TotalMilliseconds;
                if (pauseTime < m_ConnectionPauseWaitTime)
                {
                    // don't close here
                    return true;
                }
                else
                {
                    if (m_Socket != null && m_Socket.IsOpen)
                    {
                        Log("Socket Background Timeout Close");
                        CloseSocket();                        
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Ignores a change to the current step. Once the version mismatch or restart limit steps
        /// are reached, every later change is refused, so only ResetAutoRestart or Shutdown can
        /// leave them. Each accepted change renews the timeout clock and is reported to user
        /// tracking.
        /// </summary>
        public static void SetOnboardStatus(OnboardStep _step)
        {
            if (m_OnboardStatus == _step) { return; }
            Log(String.Format("OnboardStep changed {0} => {1}", m_OnboardStatus, _step));
            switch (m_OnboardStatus)
            {
                case OnboardStep.ClientServerAssetVersionMismatch:
                case OnboardStep.ClientServerVersionMismatch:
                case OnboardStep.MaxAutoRestartReached:
                    // you can't go back
                    return;
                default:
                    // before we set the new status, calc MaxAutoRestart
                    if (_step == OnboardStep.Start)
                    {
                        // Example: from 0, the first and second returns to Start count 1 and 2,
                        // and the third becomes MaxAutoRestartReached instead of Start.
                        m_ConnectionRestartCounter++;
                        if (m_ConnectionRestartCounter >= 3)
                        {
                            _step = OnboardStep.MaxAutoRestartReached;
                        }
                    }
                    m_OnboardStatus = _step;
                    m_LastStatusChange = DateTime.UtcNow;

                    UserTracking.ReportOnboardStep(m_OnboardStatus);
                    break;
            }
        }

        /// <summary>
        /// Writes the fields directly, so unlike SetOnboardStatus it also leaves the blocking steps
        /// and is not reported to tracking.
        /// </summary>
        public static void ResetAutoRestart()
        {
            m_ConnectionRestartCounter = 0;
            m_OnboardStatus = OnboardStep.Start;
        }

        /// <summary>
        /// The listed steps wait without limit, either for the user or because they are final. Any
        /// other step left unchanged for 30000 ms goes back to Start, which counts toward the
        /// restart limit.
        /// </summary>
        private static void CheckStatusTimeout()
        {
            switch (m_OnboardStatus)
            {
                case OnboardStep.Start:
                case OnboardStep.CheckAccountLinking:
                case OnboardStep.WaitForServerSelection:
                case OnboardStep.Complete:
                case OnboardStep.NoNetworkConnection:
                case OnboardStep.ClientServerVersionMismatch:
                case OnboardStep.ServerMaintenance:
                case OnboardStep.CreateNewPlayer:
                case OnboardStep.LoggedOutByOtherClient:
                case OnboardStep.PlayerBanned:
                case OnboardStep.MaxAutoRestartReached:
                case OnboardStep.ClientServerAssetVersionMismatch:
                    break;
                default:
                    int waitTime = (int)(DateTime.UtcNow - m_LastStatusChange).TotalMilliseconds;
                    if (waitTime >= 30000)
                    {
                        SetOnboardStatus(OnboardStep.Start);
                    }
                    break;
            }
        }

        /// <summary>
        /// Reset checks this before restarting onboarding. After a version mismatch or a logout by
        /// another client, a disconnect leaves onboarding where it is.
        /// </summary>
        public static bool CanAutoReconnect()
        {
            switch (m_OnboardStatus)
            {
                case OnboardStep.ClientServerVersionMismatch:
                case OnboardStep.LoggedOutByOtherClient:
                case OnboardStep.ClientServerAssetVersionMismatch:
                    return false;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Repeats the switch until a pass leaves the step unchanged, so steps that finish at once
        /// run in one call; Start goes on to CheckConnection without waiting a frame. Steps that
        /// wait for a callback stop the loop, and the callback's new step is picked up on a later
        /// Tick. While paused it returns before the timeout check.
        /// </summary>
        public static void UpdateOnboardStatus()
        {
            OnboardStep status;
            do
            {
                if (m_Paused) { return; }

                status = m_OnboardStatus;
                switch (m_OnboardStatus)
                {
                    case OnboardStep.Start:
                        {
                            SetOnboardStatus(OnboardStep.CheckConnection);
                            break;
                        }
                    case OnboardStep.CheckConnection:
                        {
                            string serverUri = "";
                            // The callback moves on to the identity request or to the no-network
                            // step; until it runs the step stays CheckConnection.
                            CommunicationManager.CheckNetworkConnection(serverUri, (result) =>
                            {
                                if (result)
                                {
                                    SetOnboardStatus(OnboardStep.RequestIdentity);
                                }
                                else
                                {
                                    SetOnboardStatus(OnboardStep.NoNetworkConnection);
                                }
                            });
                            break;
                        }
                    case OnboardStep.RequestIdentity:
                        {
                            // Stays at RequestIdentity, checking again each call, until
                            // CheckIdentity returns true.
                            if (IdentityControl.CheckIdentity())
                            {
                                SetOnboardStatus(OnboardStep.WaitForIdentity);
                            }
                            break;
                        }
                    case OnboardStep.WaitForIdentity:
                        {
                            SetOnboardStatus(OnboardStep.RequestToken);
                            // wait done by click
                            break;
                        }
                    case OnboardStep.RequestToken:
                        {
                            // The waiting step is set before the request, so a callback that
                            // answers at once is not overwritten by it.
                            SetOnboardStatus(OnboardStep.WaitForToken);
                            IdentityControl.RequestAccounts((accounts, error) =>
                            {
                                // A null or empty account list sends onboarding back to Start,
                                // which counts toward the restart limit.
                                if (accounts != null && accounts.Length > 0)
                                {
                                    m_Accounts = accounts;
                                    SetOnboardStatus(OnboardStep.RequestServerList);
                                }
                                else
                                {
                                    SetOnboardStatus(OnboardStep.Start);
                                }
                            });
                            break;
                        }
                    case OnboardStep.RequestServerList:
                        {
                            // Clearing the list first makes WaitForServerList wait for this
                            // request's result instead of an old list.
                            m_PlayerServers = null;
                            m_SelectedServer = -1;
                            LoadServerList(GetAccountTokens()); // should set the status to waitForServerList
                            SetOnboardStatus(OnboardStep.WaitForServerList);
                            break;
                        }
                    case OnboardStep.WaitForServerList:
                        {
                            // When the list holds the last played account and server, its index is
                            // forced so SelectServer connects there without further checks.
                            if (m_PlayerServers != null)
                            {
                                // check last played game
                                if (LastPlayedGame != null)
                                {
                                    for (int i = 0, c = m_PlayerServers.Length; i < c; i++)
                                    {
                                        PlayerServer p = m_PlayerServers[i];
                                        if (p.AccountId == LastPlayedGame.AccountId && p.ServerId == LastPlayedGame.ServerId)
                                        {
                                            ForceServer = i;
                                            break;
                                        }
                                    }
                                }

                                SetOnboardStatus(OnboardStep.CheckAccountLinking);
                            }
                            break;
                        }
                    case OnboardStep.CheckAccountLinking:
                        {
                            // The step stays CheckAccountLinking until
                            // AccountLinking.ProcessOnBoardStep changes it.
                            AccountLinking.ProcessOnBoardStep();
                            break;
                        }
                    case OnboardStep.SelectServer:
                        {
                            m_SelectedServer = -1;

                            // A forced index is used without checking its uri scheme.
                            if (ForceServer != -1)
                            {
                                m_SelectedServer = ForceServer;
                                SetOnboardStatus(OnboardStep.RequestSocket);
                            }
                            else
                            {
                                // Adjust selected provider
                                if (LastPlayedGame != null && LastPlayedGame.IdentityType != SyraLin.Identity.IdentityType.Anonymous &&
                                    LastPlayedGame.IdentityType != IdentityType.Unknown)
                                {
                                    // The last played server is considered only when the identity
                                    // provider it was played with is logged in now with the same
                                    // provider id.
                                    IIdentityProvider provider = IdentityManager.GetProvider(LastPlayedGame.IdentityType);
                                    if (provider != null && provider.Status == Status.LoggedIn && provider.ID == LastPlayedGame.ProviderId)
                                    {
                                        // Check if last played server is owned by the logged in identity
                                        long accountId = -1;
                                        // Servers are walked in LastSeen order and the first one
                                        // with a wss uri and the last played account gives its
                                        // ServerId, stored in accountId, which the loop below
                                        // turns back into an index.
                                        foreach (var server in m_PlayerServers.OrderBy(q => q.LastSeen))
                                        {
                                            if (server.Uri != null && server.Uri.StartsWith("wss") && server.AccountId == LastPlayedGame.AccountId)
                                            {
                                                accountId = server.ServerId;
                                                break;
                                            }
                                        }

                                        if (accountId != -1)
                                        {
                                            // Trigger last played server
                                            for (int i = 0; i < m_PlayerServers.Length; i++)
                                            {
                                                if (m_PlayerServers[i].ServerId == accountId)
                                                {
                                                    SelectedServer = i;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                if (m_SelectedServer == -1)
                                {
                                    // Without any last played game, more than one server with a
                                    // real account (AccountId above 0) means the player chooses; a
                                    // single one is picked automatically below.
                                    if (LastPlayedGame == null && m_PlayerServers.Count(q => q.AccountId > 0) > 1)
                                    {
                                        // No last played server found and multiple servers registered => Select server
                                        SetOnboardStatus(OnboardStep.WaitForServerSelection);
                                        break;
                                    }

                                    if (m_PlayerServers.Length >= 1)
                                    {
                                        // Automatic select server
                                        for (int i = 0; i < m_PlayerServers.Length; i++)
                                        {
                                            // Only wss servers qualify. The highest Priority wins
                                            // and ties go to the lower ServerId: servers with
                                            // priority/id 1/5, 2/9 and 2/3 select the one with id
                                            // 3.
                                            PlayerServer p = m_PlayerServers[i];
                                            if (p.Uri != null && p.Uri.StartsWith("wss"))
                                            {
                                                if (m_SelectedServer == -1)
                                                {
                                                    m_SelectedServer = i;
                                                }
                                                else if (p.Priority > m_PlayerServers[m_SelectedServer].Priority ||
                                                    (p.Priority == m_PlayerServers[m_SelectedServer].Priority && p.ServerId < m_PlayerServers[m_SelectedServer].ServerId))
                                                {
                                                    m_SelectedServer = i;
                                                }
                                            }
                                        }
                                        // If no server in the list has a wss uri, the player has
                                        // to choose.
                                        if (m_SelectedServer != -1)
                                        {
                                            SetOnboardStatus(OnboardStep.RequestSocket);
                                        }
                                        else
                                        {
                                            SetOnboardStatus(OnboardStep.WaitForServerSelection);
                                        }
                                    }
                                    else
                                    {
                                        // always select - but maybe user creation is disabled
                                        SetOnboardStatus(OnboardStep.WaitForServerSelection);
                                    }
                                }
                                else
                                {
                                    SetOnboardStatus(OnboardStep.RequestSocket);
                                }
                            }
                            break;
                        }
                    case OnboardStep.RequestSocket:
                        {
                            // The version is cleared before connecting so WaitForServerVersion
                            // cannot act on an answer from a previous socket.
                            m_ServerProtocolVersion = -1;
                            // A missing list or an index outside it restarts onboarding and leaves
                            // the loop at once.
                            if (m_PlayerServers == null || m_SelectedServer < 0 || m_SelectedServer >= m_PlayerServers.Length)
                            {
                                SetOnboardStatus(OnboardStep.Start);
                                return;
                            }
                            else
                            {
                                // connect to server and request information
                                string connectToken = null;

                                // AccountId -1 marks a suggested server with no account yet, which
                                // connects with the anonymous account's token.
                                long accountIdOfSelectedServer = m_PlayerServers[m_SelectedServer].AccountId;
                                if (accountIdOfSelectedServer == -1)
                                {
                                    connectToken = GetAnonymousAccountToken();
                                }
                                else
                                {
                                    // Find account wich is the original owner of selected server
                                    foreach (Account account in m_Accounts)
                                    {
                                        // An account whose id equals the server's account id
                                        // supplies the token.
                                        if (account.Id == accountIdOfSelectedServer)
                                        {
                                            connectToken = account.Token;
                                        }
                                    }
                                    if (String.IsNullOrEmpty(connectToken))
                                    {
                                        foreach (Account account in m_Accounts)
                                        {
                                            // If no account matched directly, the first account
                                            // with a federated account of that id supplies its own
                                            // token.
                                            if (account.Federated != null)
                                            {
                                                foreach (FederatedAccount federatedAccount in account.Federated)
                                                {
                                                    if (federatedAccount.Id == accountIdOfSelectedServer)
                                                    {
                                                        connectToken = account.Token;
                                                        break;
                                                    }
                                                }
                                            }
                                            if (!String.IsNullOrEmpty(connectToken))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }

                                // Update CurrentlyUsed Identity Device and ProviderID for Account Linking
                                AccountLinking.UpdateCurrentlyUsedIdentityProvider(accountIdOfSelectedServer);

                                // The server's Hidden flag becomes the preprod flag that
                                // IsPreprodServer reports.
                                Init(m_PlayerServers[m_SelectedServer].Uri, connectToken, accountIdOfSelectedServer, m_PlayerServers[m_SelectedServer].Hidden);
                                SetOnboardStatus(OnboardStep.WaitForSocket);
                            }
                            break;
                        }
                    case OnboardStep.WaitForSocket:
                        {
                            // Waits until the socket is open and SocketOnOpen has created the
                            // channel before asking for the server versions.
                            if (m_Socket.IsOpen && GameStateChannel != null)
                            {
                                // request server version - key step
                                GameStateChannel.BeginGetServerVersions(Version.Build, (result) =>
                                    {
                                        ServerVersion state = GameStateChannel.EndGetServerVersions(result);
                                        if (state == null)
                                        {
                                            // A missing version reply restarts onboarding.
                                            SetOnboardStatus(OnboardStep.Start);
                                        }
                                        else
                                        {
                                            SetServerVersion(state.ClientBinaryVersion, state.ClientAssetVersion, state.ServerAllowCheats);
                                        }
                                    });
                                // The callback is asynchronous, so the waiting step is set right
                                // after the request is sent.
                                SetOnboardStatus(OnboardStep.WaitForServerVersion);
                            }
                            break;
                        }
                    case OnboardStep.WaitForServerVersion:
                        {
                            // SetServerVersion fills the version fields from the reply callback;
                            // until then the step waits.
                            if (m_ServerProtocolVersion != -1)
                            {
                                // An asset mismatch is checked before the protocol and wins when
                                // both fail; both outcomes are blocking steps.
                                if (m_ServerAssetVersionOK)
                                {
                                    if (m_ServerProtocolIsSupported)
                                    {
                                        // Device and platform details go to the server before the
                                        // auth token, and the reply is only completed, not
                                        // checked.
                                        m_GameStateChannel.BeginSetDeviceInfo(
                                            SystemConfiguration.Devicename,
                                            (int)SystemConfiguration.Platform,
                                            SystemConfiguration.DeviceId,
                                            SystemConfiguration.OSString,
                                            (int)SystemConfiguration.ScreenSize.X,
                                            (int)SystemConfiguration.ScreenSize.Y,
                                            SystemConfiguration.ScreenDPI.X,
                                            SystemConfiguration.ScreenDPI.Y,
                                            0, // screen refresh rate - not available
                                            0, // screen framebuffer size - not available
                                            SystemConfiguration.PhysicalMemorySize,
                                            Environment.ProcessorCount,
                                            SystemConfiguration.CPUInfo,
                                            "", // graphic card driver version
                                            "", // graphic card core profile
                                            (int)SystemConfiguration.AdvertiserIdType,
                                            SystemConfiguration.AdvertiserId,
                                            Version.Build,
                                            Application.Instance.CurrentLoca.Replace("_", "-"),
                                            SystemConfiguration.AndroidSDKLevel,
                                            SystemConfiguration.PlayServicesVersion,
                                            (ar) =>
                                            {
                                                m_GameStateChannel.EndSetDeviceInfo(ar);
                                            });
                                        // send auth token
                                        SendAuthToken();
                                        // The player data step waits for GameConnected to resolve
                                        // s_OwnPlayer after authentication.
                                        SetOnboardStatus(OnboardStep.WaitForPlayerData);
                                    }
                                    else
                                    {
                                        SetOnboardStatus(OnboardStep.ClientServerVersionMismatch);
                                    }
                                }
                                else
                                {
                                    SetOnboardStatus(OnboardStep.ClientServerAssetVersionMismatch);
                                }
                            }
                            break;
                        }
                    case OnboardStep.WaitForPlayerData:
                        {
                            if (s_OwnPlayer != null)
                            {
                                SetOnboardStatus(OnboardStep.WaitForBaseData);
                            }
                            break;
                        }
                    case OnboardStep.WaitForBaseData:
                        {
                            // s_OwnBase is set only when the main base tracker becomes active in
                            // GameConnected, which also marks the connection up.
                            if (s_OwnBase != null)
                            {
                                SetOnboardStatus(OnboardStep.Complete);
                            }
                            break;
                        }
                    default:
                    case OnboardStep.Complete:
                        break;
                }
            } while (status != m_OnboardStatus);

            // check timeout
            CheckStatusTimeout();
        }

        /// <summary>
        /// Fills m_PlayerServers for WaitForServerList. With a Server/Game config value it builds
        /// one local entry synchronously and forces it. Otherwise it asks the portal for the
        /// account's shards, using the portal address from config with a built-in fallback. Any
        /// failure or parse error sends onboarding back to Start.
        /// </summary>
        private static void LoadServerList(string _sAccountTokens)
        {
            string debugUri = ConfigManager.GetValue<string>("Server", "Game", null);

            if (debugUri == null)
            {
                ForceServer = -1;
                string requestUri = string.Format("{0}/3/activeshards/{1}/{2}", ConfigManager.GetValue<string>("Server", "Portal", "https://portal.example/Portal/Service.svc"), "wotan-prod", _sAccountTokens);

                CommunicationManager.SendRequest(requestUri, null, (result, error) =>
                    {
                        if (result == null || error != null)
                        {
                            SetOnboardStatus(OnboardStep.Start);
                        }
                        else
                        {
                            // PARSE RESULT
                            try
                            {
                                string resultString = Encoding.UTF8.GetString(result, 0, result.Length);

                                JObject parsed = JObject.Parse(resultString);

                                List<PlayerServer> servers = new List<PlayerServer>();

                                // Every field is cast directly, so a missing or mistyped value
                                // throws inside the try and restarts onboarding; only the
                                // maintenance date may be absent, because it is read as a nullable
                                // DateTime.
                                s_bIsPlayerQaEntitled = (bool)parsed["qa_entitled"];
                                s_bIsPlayerCertEntitled = (bool)parsed["cert_entitled"];
                                // The QA device mode is turned on when the player has either
                                // entitlement and is saved to config.
                                UpdateDeviceQAMode(s_bIsPlayerQaEntitled || s_bIsPlayerCertEntitled);

                                foreach (JObject server in parsed["shards"].Children())
                                {
                                    PlayerServer s = new PlayerServer();
                                    s.AccountId = (long)server["accountId"];
                                    s.ServerId = (long)server["shardId"];
                                    s.Uri = (string)server["shard_uri"];
                                    s.AssetVersion = (long)server["shard_asset_version"];
                                    s.LastSeen = (string)server["last_seen"];
                                    s.WorldMode = (EWorldMode)(byte)server["shard_mode"];
                                    s.MaintenanceStartDate = (DateTime?)server["shard_maintenance"];
                                    s.Hidden = (bool)server["shard_hidden"];
                                    s.Online = (bool)server["shard_online"];
                                    s.BinaryVersion = (int)server["shard_binary_version"];
                                    // Entries without a uri or with an asset version of 0 or less
                                    // are left out.
                                    if (!string.IsNullOrEmpty(s.Uri) && s.AssetVersion > 0)
                                    {
                                        servers.Add(s);
                                    }
                                }

                                // With no usable entry, m_PlayerServers stays null until the
                                // suggested list answers.
                                if (servers.Count > 0)
                                {
                                    m_PlayerServers = servers.ToArray();
                                }
                                else
                                {
                                    // Pull available servers suggested by the Portal ...
                                    LoadSuggestedServerList();
                                }
                            }
                            catch (Exception)
                            {
                                SetOnboardStatus(OnboardStep.Start);
                            }
                        }
                    });
            }
            else
            {
                // The single debug entry uses account -1, so RequestSocket connects with the
                // anonymous token.
                m_PlayerServers = new PlayerServer[1];
                m_PlayerServers[0].Name = ConfigManager.GetValue<string>("Server", "Name", "Server");
                m_PlayerServers[0].Uri = ConfigManager.GetValue<string>("Server", "Game", "wss://game-server.example/Service.svc/GameService");
                m_PlayerServers[0].AssetVersion = ConfigManager.GetValue<long>("Server", "AssetVersion", 0);
                m_PlayerServers[0].AccountId = -1;
                ForceServer = 0;
            }
        }

        /// <summary>
        /// Asks the portal for servers the player has no account on yet, filtered by the client's
        /// supported versions and platform name. An empty answer ends in
        /// ClientServerVersionMismatch, a blocking step, while a failed or unreadable answer
        /// restarts onboarding.
        /// </summary>
        private static void LoadSuggestedServerList()
        {
            string sSupportedVersions = string.Empty;
            int[] supportedVersions = VersionManager.GetSupportedVersions();

            foreach (int version in supportedVersions)
            {
                // Versions are joined with a trailing separator: 101 and 102 give "101;102;".
                sSupportedVersions += version.ToString() + ';';
            }

            string requestUri = string.Format("{0}/3/suggestedshards/{1}/{2}?supported_client_versions={3}&client_type={4}", ConfigManager.GetValue<string>("Server", "Portal", "https://portal.example/Portal/Service.svc"), "wotan-prod", GetAccountTokens(), sSupportedVersions,
                SystemConfiguration.Platform.ToString().ToLower());

            CommunicationManager.SendRequest(requestUri, null, (result, error) =>
            {
                if (result == null || error != null)
                {
                    SetOnboardStatus(OnboardStep.Start);
                }
                else
                {
                    // PARSE RESULT
                    try
                    {
                        string resultString = Encoding.UTF8.GetString(result, 0, result.Length);

                        JObject parsed = JObject.Parse(resultString);

                        List<PlayerServer> servers = new List<PlayerServer>();

                        s_bIsPlayerQaEntitled = (bool)parsed["qa_entitled"];
                        s_bIsPlayerCertEntitled = (bool)parsed["cert_entitled"];

                        foreach (JObject server in parsed["shards"].Children())
                        {
                            PlayerServer s = new PlayerServer();
                            // Suggested servers get AccountId -1, so RequestSocket connects to
                            // them with the anonymous account's token.
                            s.AccountId = -1;
                            s.ServerId = (long)server["shardId"];
                            s.Name = (string)server["name"];
                            s.Uri = (string)server["uri"];
                            s.AssetVersion = (long)server["asset_version"];
                            s.WorldMode = (EWorldMode)(byte)server["mode"];
                            s.MaintenanceStartDate = (DateTime?)server["maintenance"];
                            s.Priority = (int)server["priority"];
                            s.BinaryVersion = (int)server["binary_version"];

                            servers.Add(s);
                        }
                        if (servers.Count > 0)
                        {
                            m_PlayerServers = servers.ToArray();
                        }
                        else
                        {
                            SetOnboardStatus(OnboardStep.ClientServerVersionMismatch);
                        }
                    }
                    catch (Exception)
                    {
                        SetOnboardStatus(OnboardStep.Start);
                    }
                }
            });
        }

        /// <summary>
        /// Joins every account token followed by a semicolon, so tokens "a" and "b" give "a;b;";
        /// this string forms the last part of both portal request paths.
        /// </summary>
        public static string GetAccountTokens()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Account account in m_Accounts)
            {
                sb.Append(account.Token);
                sb.Append(';');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the first anonymous account's token, or an empty string when there is none.
        /// </summary>
        public static string GetAnonymousAccountToken()
        {
            string token = "";
            foreach (Account account in m_Accounts)
            {
                if (account.Type == IdentityType.Anonymous)
                {
                    token = account.Token;
                    break;
                }
            }
            return token;
        }

        /// <summary>
        /// Returns the first anonymous account's id, or 0 when there is none.
        /// </summary>
        public static long GetAnonymousAccountId()
        {
            long accountId = 0;
            foreach (Account account in m_Accounts)
            {
                if (account.Type == IdentityType.Anonymous)
                {
                    accountId = account.Id;
                    break;
                }
            }
            return accountId;
        }

        /// <summary>
        /// Returns the first anonymous account, or null when there is none.
        /// </summary>
        public static Account GetAnonymousAccount()
        {
            int accountIndex = -1;
            for (int i = 0; i < m_Accounts.Length; i++)
            {
                if (m_Accounts[i].Type == IdentityType.Anonymous)
                {
                    accountIndex = i;
                    break;
                }
            }
            if (accountIndex != -1)
            {
                return m_Accounts[accountIndex];
            }
            return null;
        }

        public static string GetDefaultLanguage()
        {
            // Uses the first account's language, falling back to "en-US" when it is null; an empty
            // account array would throw.
            return m_Accounts[0].Language ?? "en-US";
        }

        /// <summary>
        /// Maps the first account's country to a server country, then to its region group, and
        /// returns the group's name; a missing country or a failed lookup at either step gives
        /// null.
        /// </summary>
        public static string GetDefaultRegion()
        {
            string sRegion = null;
            if (m_Accounts[0].Country != null)
            {
                MDServerCountry region = GameStaticData.MDMain.Instance.Globals.ServerCountries.GetByKey(m_Accounts[0].Country);
                if (region != null)
                {
                    MDServerRegion regionGroup = GameStaticData.MDMain.Instance.Globals.ServerRegions.GetByKey(region.RegionId);
                    if (regionGroup != null)
                    {
                        sRegion = regionGroup.Name;
                    }
                }
            }
            return sRegion;
        }

        /// <summary>
        /// Returns the value Tick computed last, -1 when no world time is known.
        /// </summary>
        public static long GetCurrentServerStep()
        {
            return m_CurrentServerStep;
        }

        public static long GetCurrentServerStepAsSeconds()
        {
            return GetSecondsForSteps(m_CurrentServerStep);
        }

        /// <summary>
        /// Example: step 20 with an interval of 500 ms is step zero's time plus 10,000 ms.
        /// </summary>
        public static DateTime GetDateTimeFromStep(long _step)
        {
            return World.Time.ZeroStepTime.AddMilliseconds(_step * World.Time.Interval);
        }

        /// <summary>
        /// Seconds per hour (3600) and per day (86,400).
        /// </summary>
        public const int SECONDS_PER_HOUR = 60 * 60;
        public const int SECONDS_PER_DAY = 24 * SECONDS_PER_HOUR;

        /// <summary>
        /// Integer division truncates: with a 500 ms interval, 3 seconds give 3000 / 500 = 6 steps
        /// and 1 second gives 2. A zero or negative interval gives 0.
        /// </summary>
        public static long GetStepsForSeconds(long _iSeconds)
        {
            return (World.Time.Interval <= 0) ? 0 : 1000 * _iSeconds / World.Time.Interval;
        }

        /// <summary>
        /// Truncates to whole seconds, e.g. 5 steps at a 300 ms interval give 1500 / 1000 = 1;
        /// unlike the other conversions it has no interval guard.
        /// </summary>
        public static long GetSecondsForSteps(long _iSteps)
        {
            return World.Time.Interval * _iSteps / 1000;
        }

        /// <summary>
        /// Example: 2 minutes at a 500 ms interval give 120,000 / 500 = 240 steps.
        /// </summary>
        public static long GetStepsForMinutes(long _iMinutes)
        {
            return (World.Time.Interval <= 0) ? 0 : 1000 * 60 * _iMinutes / World.Time.Interval;
        }

        /// <summary>
        /// Example: 1 day at a 1000 ms interval gives 86,400,000 / 1000 = 86,400 steps; multiplying
        /// by the long parameter keeps the product in long.
        /// </summary>
        public static long GetStepsForDays(long _iDays)
        {
            return (World.Time.Interval <= 0) ? 0 : 1000 * 60 * 60 * 24 * _iDays / World.Time.Interval;
        }

        /// <summary>
        /// Loads the master data file asynchronously and sets MDMain.Instance before validating it.
        /// It strips the data not needed on the client and builds the unit list ordered for the
        /// training panel. A null load result leaves everything unchanged.
        /// </summary>
        public static void LoadMasterData(string path)
        {
            Manager.Load(path, (sourcePath, data) =>
            {
                if (data != null)
                {
                    using (BinaryReader reader = new BinaryReader(data.GetStream()))
                    {
                        GameStaticData.MDMain main = MDLoader.Load(reader);
                        MDMain.Instance = main;
                        MDMain.Instance.Validate();

                        // Remove unit variation data (only needed for NPC creation by the simulator)
                        foreach (var typeData in main.NPCBaseData.TypeData)
                        {
                            foreach (var levelData in typeData.Levels)
                            {
                                levelData.UnitVariations = null;
                            }
                        }

                        // Re-order units for Training Panel
                        MDUnitUISortOrder =
                            (from u in MDMain.Instance.Units
                             where u.IsUserBuildable
                             orderby u.Visuals.UIOrder
                             select u).ToList<MDUnit>();

                        // s_MDMain is set last so MasterDataLoaded turns true only after the
                        // trimming and sort order above are done.
                        Interlocked.Exchange<GameStaticData.MDMain>(ref s_MDMain, main);
                    }
                    UserTracking.UpdatePlayerBase();
                    // The loaded data is disposed only after the reader has finished with its
                    // stream.
                    data.Dispose();
                }
            });
        }

        public static bool MasterDataLoaded
        {
            get { return s_MDMain != null; }
        }

        public static StaticWorldMap StaticWorldMap
        {
            get { return m_StaticWorldMap; }
        }

        /// <summary>
        /// Applies one user update message from the server. Each record in the buffer is parsed
        /// until the stream ends, and every changed node is collected in a set so it fires its
        /// change event once, after the whole batch is applied.
        /// </summary>
        private static void UserUpdate(byte[] data)
        {
            // Updates on an unsupported protocol are dropped and the connection is reset.
            if (!m_ServerProtocolIsSupported)
            {
                SetConnected(false);
                return;
            }

            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            HashSet<ISync> HasChanges = new HashSet<ISync>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                s_UserServer.ParseUpdateData(reader, HasChanges);
            }
            foreach (ISync iter in HasChanges)
            {
                iter.FireChange(ChangeReason.ServerUpdate);
            }
        }

        /// <summary>
        /// Example: if the local clock reads 300 ms later than the server time in the reply, the
        /// offset is 300.
        /// </summary>
        private static void UpdateServerTime(DateTime time)
        {
            m_ServerTimeDiff = (DateTime.UtcNow - time).TotalMilliseconds;
        }

        /// <summary>
        /// Stores the server's versions from the version reply. A client build of 0 accepts any
        /// protocol; otherwise the protocol must equal the build. The asset version counts only
        /// when the protocol is supported, and it matches when the client asset version is unset
        /// (-1) or equal: client 42 with server 42 is OK, client 42 with server 43 is not.
        /// </summary>
        private static void SetServerVersion(int binaryVersion, int assetVersion, bool globalCheatsEnabled)
        {
            if (m_ServerProtocolVersion != binaryVersion)
            {
                Log(String.Format("ServerProtocolVersion changed {0} => {1}", m_ServerProtocolVersion, binaryVersion));
                m_ServerProtocolVersion = binaryVersion;

                // always supported for non config versions
                if (Version.Build == 0)
                {
                    m_ServerProtocolIsSupported = true;
                }
                else
                {
                    m_ServerProtocolIsSupported = m_ServerProtocolVersion == Version.Build;
                }
            }
            if (m_ServerProtocolIsSupported)
            {
                m_ServerAssetVersion = assetVersion;
            }
            else
            {
                m_ServerAssetVersion = -1;
            }
            m_ServerAssetVersionOK = m_ClientAssetVersion == -1 || m_ClientAssetVersion == m_ServerAssetVersion;

            m_ServerBinaryVersion = binaryVersion;
            m_GlobalCheatsEnabled = globalCheatsEnabled;
        }

        /// <summary>
        /// Called by the channel once authentication is done. A player id of 0 means the account
        /// has no player on this server yet. Otherwise it resolves the own player, tracks its
        /// alliance and main base, and registers the shop catalog and global trackers. The
        /// connection counts as up only when the base tracker becomes active.
        /// </summary>
        private static void GameConnected(long ownPlayerId)
        {
            if (ownPlayerId == 0)
            {
                SetOnboardStatus(OnboardStep.CreateNewPlayer);
            }
            else
            {
                if (OnGameConnected != null)
                {
                    OnGameConnected(ownPlayerId);
                }

                // The player and base are resolved only once per connection, because Reset clears
                // s_OwnPlayer.
                if (s_OwnPlayer == null)
                {
                    s_OwnPlayer = s_World.GetPlayers(ownPlayerId);
                    bool callSetConnected = false;
                    if (s_OwnPlayer != null)
                    {
                        s_OwnPlayer.OnChange += OnPlayerChange;
                        UpdatePlayerScore();
                    }

                    // ALLIANCE
                    if (s_OwnPlayer != null && s_OwnPlayer.AllianceId > 0)
                    {
                        // Alliance and base tracker requests are flushed right away instead of
                        // waiting for the tracker's request cache.
                        CreateAllianceTracker(s_OwnPlayer.AllianceId, null);

                        Tracker.FlushRequestCache();
                    }

                    // BASE
                    if (s_OwnPlayer != null && s_OwnPlayer.MainBase > 0)
                    {
                        callSetConnected = false;

                        long mainBase = s_OwnPlayer.MainBase;
                        Tracker.CreateBasesTracker(mainBase, (active) =>
                        {
                            if (active)
                            {
                                // The own base comes from the world once its tracker is active;
                                // setting it is what WaitForBaseData waits for.
                                s_OwnBase = s_World.GetBases(s_OwnPlayer.MainBase);
                                s_OwnBase.OnChange += OnPlayerBaseChange;

                                SetConnected(true);
                            }
                        }, true);

                        Tracker.FlushRequestCache();
                    }

                    if (callSetConnected)
                    {
                        SetConnected(true);
                    }
                }

                // The catalog is tracked once; the first active callback resolves it, subscribes
                // to changes, deserializes it and tells listeners.
                if (s_GamestateShopCatalog == null)
                {
                    int shopId = 2;
                    Tracker.CreateShopCatalogsTracker(shopId, (active) =>
                    {
                        if (active)
                        {
                            if (s_GamestateShopCatalog == null)
                            {
                                s_GamestateShopCatalog = World.GetShopCatalogs(shopId);
                                if (s_GamestateShopCatalog != null)
                                {
                                    s_GamestateShopCatalog.OnChange += OnCatalogChange;
                                    s_ShopCatalog = ShopCatalog.Deserialize(s_GamestateShopCatalog.ShopData);
                                }
                                if (OnShopCatalogChanged != null)
                                {
                                    OnShopCatalogChanged();
                                }
                            }
                        }
                    });
                }

                // The flag is set only when the tracker reports active, so an inactive result lets
                // the next GameConnected try again.
                if (!m_bWorldTrackerSet)
                {
                    Tracker.CreateWorldConfigTracker((active) =>
                        {
                            if (active)
                            {
                                m_bWorldTrackerSet = true;
                            }
                        });
                }

                if (!m_bServerInfoTrackerSet)
                {
                    Tracker.CreateServerInfoTracker((active) =>
                        {
                            if (active)
                            {
                                m_bServerInfoTrackerSet = true;
                            }
                        });
                }
                if (!m_bStoryEventsTrackerSet)
                {
                    Tracker.CreateStoryEventHelperTracker((active) =>
                    {
                        if (active)
                        {
                            m_bStoryEventsTrackerSet = true;
                        }
                    });
                }

                // This flag is set whether or not the tracker reports active, so the missions
                // tracker is requested at most once until VersionChangeReset.
                if (!m_bMissionsTrackerSet && s_OwnPlayer != null)
                {
                    long playerId = s_OwnPlayer.PlayerId;
                    Tracker.CreateMissionListTracker(playerId, (active) =>
                    {
                        m_bMissionsTrackerSet = true;
                    }, false);
                }

                // Reconnects existing trackers for the new connection after the ones above are
                // registered.
                Tracker.ReconnectTracker();
            }
        }

        /// <summary>
        /// Rebuilds the deserialized catalog from the tracked node on each change and notifies
        /// listeners.
        /// </summary>
        private static void OnCatalogChange(SyraLin.Network.ChangeReason reason)
        {
            s_ShopCatalog = ShopCatalog.Deserialize(s_GamestateShopCatalog.ShopData);
            if (OnShopCatalogChanged != null)
            {
                OnShopCatalogChanged();
            }
        }

        /// <summary>
        /// Same batch pattern as UserUpdate, applied to the shadow world: parse every record, then
        /// fire each changed node once.
        /// </summary>
        private static void GameStateUpdate(byte[] data)
        {
            if (!m_ServerProtocolIsSupported)
            {
                SetConnected(false);
                return;
            }

            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            HashSet<ISync> HasChanges = new HashSet<ISync>();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                s_ServerWorld.ParseUpdateData(reader, HasChanges);
            }
            foreach (ISync iter in HasChanges)
            {
                iter.FireChange(ChangeReason.ServerUpdate);
            }
        }

        /// <summary>
        /// Also needs a channel, so it is false between a socket close and the next SocketOnOpen.
        /// </summary>
        public static bool IsConnected
        {
            get { return m_IsConnected && m_GameStateChannel != null; }
        }

        public static int ServerProtocolVersion
        {
            get
            {
                return m_ServerProtocolVersion;
            }
        }

        public static long ServerAssetVersion
        {
            get
            {
                return m_ServerAssetVersion;
            }
        }

        /// <summary>
        /// Must be set before the server version reply arrives to take part in the asset version
        /// check.
        /// </summary>
        public static void SetClientAssetVersion(int version)
        {
            m_ClientAssetVersion = version;
        }

        public static long ServerBinaryVersion
        {
            get
            {
                return m_ServerBinaryVersion;
            }
        }

        public static GameStateMaster GameStateChannel
        {
            get { return m_GameStateChannel; }
        }

        public static EdgeClient EdgeClient
        {
            get { return m_EdgeClient; }
        }

        /// <summary>
        /// Drops the session state on every disconnect: own player, base and alliance tracker,
        /// world map caches, trackers and version fields. It restarts onboarding unless
        /// CanAutoReconnect forbids it. Clearing the protocol flag makes incoming updates
        /// disconnect again until a new version reply is accepted.
        /// </summary>
        private static void Reset()
        {
            if (s_OwnPlayer != null)
            {
                s_OwnPlayer.OnChange -= OnPlayerChange;
                s_OwnPlayer = null;
            }
            if (s_OwnBase != null)
            {
                s_OwnBase.OnChange -= OnPlayerBaseChange;
            }
            s_OwnBase = null;
            s_OwnAllianceTracker = null;
            s_iOwnAllianceId = 0;

            m_OwnerMap.Reset();
            m_RegionMap.Reset();
            m_RegionActionMap.Reset();
            m_ContinentMap.Reset();
            m_Support = new Support();

            if (CanAutoReconnect())
            {
                SetOnboardStatus(OnboardStep.Start);
            }

            Tracker.ClearTracker();

            m_bStoryEventsTrackerSet = false;
            m_bWorldTrackerSet = false;
            m_bServerInfoTrackerSet = false;

            m_ServerAssetVersion = -1;
            m_ServerProtocolIsSupported = false;
            m_ServerProtocolVersion = -1;
            m_LastIdentityScore = -1;
            m_PushTokenRequested = false;

            UserTracking.Reset();
        }

        /// <summary>
        /// Re-initializes the four world map caches without touching the connection.
        /// </summary>
        public static void ResetWorldMap()
        {
            m_OwnerMap.Init();
            m_RegionMap.Init();
            m_RegionActionMap.Init();
            m_ContinentMap.Init();
        }

        /// <summary>
        /// A false state always runs Reset, even when already disconnected. A true state always
        /// saves the last played game. Listeners hear only real changes. A disconnect counts in the
        /// statistics only when it happens in the foreground.
        /// </summary>
        public static void SetConnected(bool state)
        {
            if (!state)
            {
                Reset();
            }
            else
            {
                UpdateLastPlayedGame();
            }
            if (m_IsConnected == state)
            {
                return;
            }
            m_IsConnected = state;
            if (!m_IsConnected && !m_Paused)
            {
                m_ConnectionStats.AddDisconnect();
            }
            if (OnGameServerConnectionChanged != null)
            {
                OnGameServerConnectionChanged();
            }

            if (m_IsConnected)
            {
                // Once connected, the player's account id and name are reported to DebugManager.
                IPlayer ownPlayer = OwnPlayer;

                if (ownPlayer != null)
                {
                    Dictionary<string, string> extras = new Dictionary<string, string>() { {"name", ownPlayer.Name} };
                    DebugManager.ReportUser(ownPlayer.AccountId.ToString(), extras);
                }
            }
        }

        /// <summary>
        /// Asynchronously reads the server info and, if the own player is still set, saves server,
        /// player and identity provider as JSON under login/lastgame, the entry LoadConfig reads at
        /// start.
        /// </summary>
        private static void UpdateLastPlayedGame()
        {
            // get Servername and playername
            bool includeInactive = false;
            GameStateAccess.GetServerInfoState(includeInactive, (state) =>
            {
                if (s_OwnPlayer != null)
                {
                    LastPlayedGame game = new LastPlayedGame();
                    {
                        game.ServerName = state.Name;
                        game.ServerId = state.Id;
                        game.PlayerName = s_OwnPlayer.Name;
                        game.AccountId = s_OwnPlayer.AccountId;
                        game.ProviderDisplayPlayerName = AccountLinking.CurrentlyUsedProviderDisplayPlayerName;
                        game.IdentityType = AccountLinking.CurrentlyUsedProviderType;
                        game.ProviderId = AccountLinking.CurrentlyUsedProviderID;
                        game.AccountLinkBlockConfirmation = AccountLinking.LinkConfirmationBlocked;
                    }
                    // store whole config
                    LastPlayedGame = game;
                    string jsonString = JsonConvert.SerializeObject(game);
                    ConfigManager.SetValue("clientConfig", "login", "lastgame", jsonString);
                }
            });
        }

        /// <summary>
        /// Saves the target game as the last played one so the next server list forces it. A
        /// non-zero binary version with a versioned build switches the client version. Otherwise
        /// the socket is closed, which disconnects and restarts onboarding toward that game.
        /// </summary>
        public static void LoadAnotherGame(string _sServerName, long _iServerId, string _sPlayerName, long _iAccountId, int _serverBinaryVersion)
        {
            LastPlayedGame game = new LastPlayedGame();
            {
                game.ServerName = _sServerName;
                game.ServerId = _iServerId;
                game.PlayerName = _sPlayerName;
                game.AccountId = _iAccountId;
                game.ProviderDisplayPlayerName = AccountLinking.CurrentlyUsedProviderDisplayPlayerName;
                game.IdentityType = AccountLinking.CurrentlyUsedProviderType;
                game.ProviderId = AccountLinking.CurrentlyUsedProviderID;
                game.AccountLinkBlockConfirmation = AccountLinking.LinkConfirmationBlocked;
            }
            LastPlayedGame = game;
            string jsonString = JsonConvert.SerializeObject(game);
            ConfigManager.SetValue("clientConfig", "login", "lastgame", jsonString);

            // if we play another game and a version switch is necessary the switch instead of closing the socket
            if (_serverBinaryVersion != 0 && Version.Build != 0)
            {
                if (!Application.Instance.SwitchVersion(_serverBinaryVersion))
                {
                    // switch late - because we had a connection problem - select first supported version 
                    int firstVersion = VersionManager.GetSupportedVersions()[0];
                    // When switching to the server's version fails, the first supported version is
                    // used instead.
                    Application.Instance.SwitchVersion(firstVersion);
                }
            }
            else
            {
                CloseSocket();
            }
        }

        public static GameStateUser.IUser User
        {
            get { return s_User; }
        }

        public static IPlayer OwnPlayer
        {
            get { return s_OwnPlayer; }
        }

        public static IBase OwnPrimaryBase
        {
            get { return s_OwnBase; }
        }

        public static GameState.IWorld World
        {
            get { return s_World; }
        }

        public static ShopCatalog ShopCatalog
        {
            get { return s_ShopCatalog; }
        }

        public static event OnChangeMethod OnGameServerConnectionChanged;
        public static event Action OnShopCatalogChanged;
        public static event GameConnectedDelegate OnGameConnected;
        /// <summary>
        /// Runs a server command inside a Transaction and commits it after begin is called. The
        /// completion callback syncs the transaction before handing the result to end.
        /// </summary>
        public static void GameStateCommand(BeginCommand begin, EndCommand end)
        {
            System.AsyncCallback executed = null;
            using (Transaction t = new Transaction())
            {
                executed = (a) =>
                    {
                        t.SyncAll();
                        end(a);
                    };
                begin(executed);
                t.Commit();
            }
        }

        /// <summary>
        /// Requests the device push token once per connection; Reset clears the flag. A token of an
        /// unknown type or an empty token is dropped, and with the flag still set there is no retry
        /// until the next Reset.
        /// </summary>
        internal static void RequestPushToken()
        {
            if (m_PushTokenRequested)
            {
                return;
            }
            else
            {
                m_PushTokenRequested = true;

                NotificationManager.RequestPushToken((type, token) =>
                {
                    if (!string.IsNullOrEmpty(token))
                    {
                        // Device token received

                        // Transform push token type to string
                        string typeString = null;
                        switch (type)
                        {
                            case PushTokenType.Apple:
                                typeString = "Apple";
                                break;
                            case PushTokenType.Google:
                                typeString = "Google";
                                break;
                            case PushTokenType.Microsoft:
                                typeString = "Microsoft";
                                break;
                            default:
                                // failure
                                return;
                        }

                        // Forward push token to server
                        GameStateMaster gms = GameStateChannel;
                        // The token is sent only if a channel exists when the token arrives.
                        if (gms != null)
                        {
                            gms.BeginSetPushToken(typeString, token, (result) =>
                            {
                                gms.EndSetPushToken(result);
                                // If this is fails, registration will be initiated again with next login
                            });
                        }
                    }
                });
            }
        }

        #region Socket
        /// <summary>
        /// Socket events can arrive off the app thread, so the disconnect runs on the app thread.
        /// </summary>
        private static void SocketOnClose(WebSocketClient client)
        {
            Application.Instance.ExecuteOnAppThread(() =>
            {
                Log("Socket On Close");
                SetConnected(false);
            }, false);
        }
        /// <summary>
        /// Builds a new edge client and GameStateMaster for the freshly opened socket. It detaches
        /// every handler from the previous channel first, so updates are never delivered twice. The
        /// version is cleared and the old auth result dropped, so onboarding waits for this
        /// socket's answers.
        /// </summary>
        private static void SocketOnOpen(WebSocketClient client)
        {
            Application.Instance.ExecuteOnAppThread(() =>
            {
                Log("Socket On Open");

                m_OnlineTime = Environment.TickCount;

                if (m_EdgeClient != null)
                {
                    m_EdgeClient.Dispose();
                    m_EdgeClient = null;
                }

                WebSocketClientChannel channel = new WebSocketClientChannel(m_Socket);
                m_EdgeClient = new EdgeClient(channel);

                if (m_GameStateChannel != null)
                {
                    m_GameStateChannel.OnGameConnected -= GameConnected;
                    m_GameStateChannel.OnGameStateUpdate -= GameStateUpdate;
                    m_GameStateChannel.OnUserUpdate -= UserUpdate;
                    m_GameStateChannel.OnForceDisconnect -= OnForceDisconnect;
                    m_GameStateChannel.OnOwnerMapUpdate -= m_OwnerMap.Update;
                    m_GameStateChannel.OnRegionMapUpdate -= m_RegionMap.Update;
                    m_GameStateChannel.OnRegionActionMapUpdate -= m_RegionActionMap.Update;
                    m_GameStateChannel.OnContinentMapUpdate -= m_ContinentMap.Update;
                    m_GameStateChannel = null;
                }

                // Server updates now flow from this channel into the shadow world, the user, the
                // world map caches and the support list.
                m_GameStateChannel = new GameStateMaster(m_EdgeClient);
                m_GameStateChannel.OnGameConnected += GameConnected;
                m_GameStateChannel.OnGameStateUpdate += GameStateUpdate;
                m_GameStateChannel.OnUserUpdate += UserUpdate;
                m_GameStateChannel.OnForceDisconnect += OnForceDisconnect;
                m_GameStateChannel.OnOwnerMapUpdate += m_OwnerMap.Update;
                m_GameStateChannel.OnRegionMapUpdate += m_RegionMap.Update;
                m_GameStateChannel.OnRegionActionMapUpdate += m_RegionActionMap.Update;
                m_GameStateChannel.OnContinentMapUpdate += m_ContinentMap.Update;

                m_GameStateChannel.OnSupportList += m_Support.OnList;
                m_GameStateChannel.OnSupportAdded += m_Support.OnAdd;
                m_GameStateChannel.OnSupportRemoved += m_Support.OnRemove;

                m_ServerProtocolVersion = -1;
                s_AuthResult = null;
            }, false);
        }
        /// <summary>
        /// Reconnects are counted only in the foreground.
        /// </summary>
        private static void SocketOnReconnect(WebSocketClient client)
        {
            if (!m_Paused)
            {
                m_ConnectionStats.AddReconnect();
            }
        }
        /// <summary>
        /// A logout by another client sets a step that CanAutoReconnect rejects, so the Reset
        /// triggered by closing does not restart onboarding. Every other reason only closes the
        /// socket.
        /// </summary>
        private static void OnForceDisconnect(int reason)
        {
            switch ((SimulationShared.ForceDisconnectReason)reason)
            {
                case SimulationShared.ForceDisconnectReason.OtherClient:
                    SetOnboardStatus(OnboardStep.LoggedOutByOtherClient);
                    break;
                case SimulationShared.ForceDisconnectReason.Unknown:
                case SimulationShared.ForceDisconnectReason.SimulationOffline:
                default:
                    break;
            }
            CloseSocket();
        }

        /// <summary>
        /// Sends the stored account token once the versions are accepted, and only while the socket
        /// is open and a token exists. Error codes without a named case run Reset.
        /// </summary>
        private static void SendAuthToken()
        {
            if (s_ConnectionData.m_AcountToken != null && m_Socket.IsOpen)
            {
                m_GameStateChannel.BeginSetAuthToken(s_ConnectionData.m_AccountId, s_ConnectionData.m_AcountToken, (a) =>
                    {
                        // The result is kept for the AuthToken property whether or not it failed.
                        s_AuthResult = m_GameStateChannel.EndSetAuthToken(a);
                        if (s_AuthResult.ErrorCode != 0)
                        {
                            // ERROR
                            if (s_AuthResult.ErrorCode == -20)
                            {
                                // protocol version mismatch error
                                SetOnboardStatus(OnboardStep.RequestSocket); // retry - could also be a race condition
                            }
                            else if (s_AuthResult.ErrorCode == -11)
                            {
                                // server is in maintenance mode
                                SetOnboardStatus(OnboardStep.ServerMaintenance);
                            }
                            else if (s_AuthResult.ErrorCode == -30 || s_AuthResult.ErrorCode == -35)
                            {
                                // player is banned
                                SetOnboardStatus(OnboardStep.PlayerBanned);
                            }
                            else
                            {
                                Reset();
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Disposes the edge client, then detaches the socket handlers before Close. That way the
        /// single SetConnected(false) below is the only disconnect this close causes, without a
        /// second one from SocketOnClose.
        /// </summary>
        internal static void CloseSocket()
        {
            if (m_EdgeClient != null)
            {
                m_EdgeClient.Dispose();
                m_EdgeClient = null;
            }
            if (m_Socket != null)
            {
                m_Socket.OnOpen -= SocketOnOpen;
                m_Socket.OnReconnect -= SocketOnReconnect;
                m_Socket.OnClose -= SocketOnClose;
                m_Socket.Close();
            }
            SetConnected(false);
        }

        /// <summary>
        /// Thin pass-throughs to the current channel; they need a channel to exist.
        /// </summary>
        public static ICancelableAssyncResult BeginFetchGameState(byte[] node, bool includeChilds, AsyncCallback callback, object asyncState)
        {
            return GameStateChannel.BeginFetchGameState(node, includeChilds, callback, asyncState);
        }

        public static byte[] EndFetchGameState(IAsyncResult result)
        {
            return GameStateChannel.EndFetchGameState(result);
        }
        #endregion

        #region BI

        /// <summary>
        /// Builds the event as a flat list of alternating keys and values.
        /// </summary>
        public static void GenerateBIEvent(string _event, string _type, string _subType, string _selection)
        {
            GenerateBIEvent(new List<string>() { "event", _event, "type", _type, "sub_type", _subType, "selection", _selection });
        }

        /// <summary>
        /// Appends client, protocol and asset versions as key/value pairs to the caller's list,
        /// which is changed, and sends the whole list through the current channel. Example: a list
        /// of the pairs event and type gains three more pairs, ending with the asset version.
        /// </summary>
        public static void GenerateBIEvent(List<string> _parameters)
        {
            _parameters.Add("client_version");
            _parameters.Add(Version.Build.ToString());
            _parameters.Add("protocol_version");
            _parameters.Add(ServerProtocolVersion.ToString());
            _parameters.Add("asset_version");
            _parameters.Add(ServerAssetVersion.ToString());
            GameStateChannel.BeginReportEvent(_parameters.ToArray(), (result) =>
                {
                    GameStateChannel.EndReportEvent(result);
                }, null);
        }
        #endregion

        /// <summary>
        /// 0 when no socket exists.
        /// </summary>
        public static int SocketErrorCode
        {
            get
            {
                int code = 0;
                if (m_Socket != null)
                {
                    code = m_Socket.LastConnectionErrorCode;
                }
                return code;
            }
        }
        public static string SocketErrorMessage
        {
            get
            {
                string message = null;
                if (m_Socket != null)
                {
                    message = m_Socket.LastConnectionError;
                }
                return message;
            }
        }

        /// <summary>
        /// Connecting is checked before open, so a socket in the middle of connecting reports that
        /// state.
        /// </summary>
        public static string SocketState
        {
            get
            {
                if (m_Socket == null) return "No Socket";
                if (m_Socket.IsConnecting) return "Socket connecting";
                if (m_Socket.IsOpen) return "Socket open";
                return "Socket closed";
            }
        }

        #region AllianceTracker
        public static GameState.Tracker CreateAllianceTracker(long _iAllianceId, GameState.Tracker.TrackerMethod _trackerMethod = null)
        {
            // The same alliance only reports success. Id 0 or less disables the current tracker
            // and clears the id, so rejoining that same alliance later creates a new tracker.
            if (_iAllianceId == s_iOwnAllianceId)
            {
                if (_trackerMethod != null)
                {
                    _trackerMethod(true);
                }
            }
            else
            {
                if (_iAllianceId > 0)
                {
                    if (_iAllianceId != s_iOwnAllianceId)
                    {
                        if (s_OwnAllianceTracker != null)
                        {
                            s_OwnAllianceTracker.Disable();
                        }
                        s_iOwnAllianceId = _iAllianceId;
                        s_OwnAllianceTracker = GameState.Tracker.CreateAlliancesTracker(s_iOwnAllianceId, (_bIsActive) =>
                            {
                                // Ownallaince changes - Notify interested people!
                                PlayerExtensions.FireOwnPlayerAllianceLoaded(ChangeReason.Syncronisation);
                            }, true);
                    }
                }
                else
                {
                    if (s_OwnAllianceTracker != null)
                    {
                        s_OwnAllianceTracker.Disable();
                    }
                    s_iOwnAllianceId = 0;
                }
            }
            // Returns the current tracker. After an id of 0 or less this is the just disabled
            // tracker, or null if none was ever created.
            return s_OwnAllianceTracker;
        }
        #endregion

        /// <summary>
        /// Each change of the own player may raise the leaderboard score and, if the alliance id
        /// changed, switches the alliance tracker.
        /// </summary>
        private static void OnPlayerChange(ChangeReason reason)
        {
            UpdatePlayerScore();
            CreateAllianceTracker(s_OwnPlayer.AllianceId);
        }

        private static void OnPlayerBaseChange(ChangeReason reason)
        {
            UserTracking.UpdatePlayerBase();
        }

        /// <summary>
        /// Tells the server whether the player screen is in the background; without a channel
        /// nothing is sent.
        /// </summary>
        private static void SetPlayerScreenMode(bool background)
        {
            if (GameStateChannel != null)
            {
                GameStateChannel.BeginSetPlayerScreenStatus(background, (a) =>
                {
                    GameStateChannel.EndSetPlayerScreenStatus(a);
                });
            }
        }

        private static void Log(string _sMsg)
        {
            Console.WriteLine(_sMsg);
        }

        /// <summary>
        /// Pushes TechPower plus ProgressResourceAmount to every identity provider that supports
        /// leaderboards and has a leaderboard id, but only when the score rose. Example: last 1000,
        /// now 900 does nothing, while now 1200 is sent. With global cheats on, nothing is sent but
        /// the score is still recorded.
        /// </summary>
        private static void UpdatePlayerScore()
        {
            IPlayer me = OwnPlayer;
            if (me == null)
            {
                return;
            }

            long score = me.TechPower + (long)me.ProgressResourceAmount;
            if (score <= m_LastIdentityScore)
            {
                return;
            }

            if (!GlobalCheatsEnabled)
            {
                foreach (IIdentityProvider provider in IdentityManager.Provider)
                {
                    ILeaderboardProvider ilp = provider as ILeaderboardProvider;
                    string lid;
                    if (ilp != null && Global.m_LeaderboardId.TryGetValue(provider.Type, out lid))
                    {
                        ilp.UpdateScore(lid, score);
                    }
                }
            }
            m_LastIdentityScore = score;
        }

        /// <summary>
        /// The sub type joins category and option with a slash, e.g. category Audio and option
        /// Music give "Audio/Music".
        /// </summary>
        public static void GenerateOptionChangeEvent(EConfigChangeEventCategory _eCategory, string _sOptionName, string _sNewValue)
        {
            GenerateBIEvent("misc_metrics", "change_setting", _eCategory.ToString() + '/' + _sOptionName, _sNewValue);
        }

        public static OnboardStep OnboardStatus
        {
            get { return m_OnboardStatus; }
        }

        public static OwnerMap OwnerMap
        {
            get { return m_OwnerMap; }
        }

        public static RegionMap RegionMap
        {
            get { return m_RegionMap; }
        }

        public static RegionActionMap RegionActionMap
        {
            get { return m_RegionActionMap; }
        }

        public static List<MDUnit> MDUnitUISortOrder
        {
            get { return s_lMDUnitUISortOrder; }
            private set { s_lMDUnitUISortOrder = value; }
        }

        public static Support Support
        {
            get { return m_Support; }
        }

        /// <summary>
        /// The setter logs every change; only this class assigns it.
        /// </summary>
        public static LastPlayedGame LastPlayedGame
        {
            get { return m_LastPlayedGame; }
            private set 
            {
                m_LastPlayedGame = value;
                Log(String.Format("LastPlayedGame was changed. New value: {0}", m_LastPlayedGame != null ? m_LastPlayedGame.ToString() : "null"));
            }
        }

        public static Account[] Accounts
        {
            get { return m_Accounts; }
        }

        public static PlayerServer[] PlayerServers
        {
            get { return m_PlayerServers; }
        }

        /// <summary>
        /// Write-only; reading the selection happens only inside this class through
        /// m_SelectedServer.
        /// </summary>
        public static int SelectedServer
        {
            set { m_SelectedServer = value; }
        }

        /// <summary>
        /// Keeps the base selected on leaving for a combat: its id, state, why it is in that state,
        /// the combat mode and how the world map selects it.
        /// </summary>
        public static void SetSelectedBaseState(long _iBaseId, EBaseState _eState, BaseRevengeStateMessage.EBaseRevengeReason _eReason,
            Frontend.View.ECombatMode _eCombatMode, EWorldMapSelectionType _eSelectionType)
        {
            m_SelectedBaseId = _iBaseId;
            m_SelectedBaseState = _eState;
            m_SelectedBaseRevengeReason = _eReason;
            m_SelectedBaseCombatMode = _eCombatMode;
            m_SelectedWorldMapSelectionType = _eSelectionType;
        }

        /// <summary>
        /// Logs only real changes; -1 means no server is forced.
        /// </summary>
        public static int ForceServer
        {
            get
            {
                return m_ForceServer;
            }
            set
            {
                if (value == m_ForceServer) { return; }
                Log(String.Format("ForceServer was changed: {0} => {1}", m_ForceServer, value));
                m_ForceServer = value;
            }
        }

        public static bool GlobalCheatsEnabled
        {
            get { return m_GlobalCheatsEnabled; }
        }

        public static bool IsPreprodServer
        {
            get { return m_PreprodServer; }
        }

        public static GameStateServer.AuthTokenResult AuthToken
        {
            get { return s_AuthResult; }
        }

        /// <summary>
        /// Joins the server id and own player id with a hyphen, e.g. server 7 and player 12345 give
        /// "7-12345"; it needs a loaded world and own player.
        /// </summary>
        public static string UniqueWorldPlayerKey
        {
            get
            {
                long id = World.ServerInfo.Id;
                return id.ToString() + "-" + s_OwnPlayer.PlayerId.ToString();
            }
        }

        /// <summary>
        /// True when the player has QA or cert entitlement, or the device QA mode is on.
        /// </summary>
        public static bool PakUpdatesNeedHiddenAssets
        {
            get
            {
                return s_bIsPlayerCertEntitled || s_bIsPlayerQaEntitled || s_bDeviceQAMode;
            }
        }

        /// <summary>
        /// Writes the QA device mode to config only when it changes.
        /// </summary>
        internal static void UpdateDeviceQAMode(bool mode)
        {
            if (s_bDeviceQAMode == mode) { return; }

            s_bDeviceQAMode = mode;
            ConfigManager.SetValue("clientConfig", "QA", "DeviceMode", s_bDeviceQAMode);
        }

        /// <summary>
        /// Drops the socket, channel, world and user data, and clears the placements, caches and
        /// event listeners. Most fields go back to their starting values, and a new session id is
        /// created. The socket's handlers are detached before closing, so its close event does not
        /// reach SocketOnClose.
        /// </summary>
        public static void Shutdown()
        {
            // onboarding and server selection
            m_OnboardStatus = OnboardStep.Start;
            m_PlayerServers = null;
            m_SelectedServer = -1;
            m_ForceServer = -1;
            m_Accounts = null;

            // versions
            m_ServerProtocolVersion = 0;
            m_ServerProtocolIsSupported = false;
            m_ServerAssetVersion = -1;
            m_ServerBinaryVersion = -1;

            // drop the socket without triggering its events
            if (m_Socket != null)
            {
                m_Socket.OnOpen -= SocketOnOpen;
                m_Socket.OnReconnect -= SocketOnReconnect;
                m_Socket.OnClose -= SocketOnClose;
                m_Socket.Close();
                m_Socket = null;
            }
            m_EdgeClient = null;
            m_IsConnected = false;
            m_Paused = false;
            m_PauseStart = DateTime.MinValue;
            m_ConnectionPauseWaitTime = 30000;
            m_ServerTimeDiff = 0d;
            m_CurrentServerStep = 0;

            // static and game state data
            if (m_StaticWorldMap != null)
            {
                m_StaticWorldMap.Dispose();
                m_StaticWorldMap = new StaticWorldMap();
            }
            s_MDMain = null;
            m_GameStateChannel = null;
            s_ServerWorld = null;
            s_World = null;
            m_bWorldTrackerSet = false;
            m_bStoryEventsTrackerSet = false;
            m_bServerInfoTrackerSet = false;
            s_UserServer = null;
            s_User = null;
            s_OwnPlayer = null;
            if (s_OwnBase != null)
            {
                s_OwnBase.OnChange -= OnPlayerBaseChange;
            }
            s_OwnBase = null;
            s_OwnAllianceTracker = null;
            s_iOwnAllianceId = 0;

            // world map
            m_OwnerMap = new OwnerMap();
            m_RegionMap = new RegionMap();
            m_RegionActionMap = new RegionActionMap();
            m_ContinentMap = new ContinentMap();
            m_Support = new Support();

            // shop
            s_GamestateShopCatalog = null;
            s_ShopCatalog = null;

            // server check
            s_LastServerCheck = 0;
            s_ServerCheckActive = false;
            s_ServerCheckTimeOut = 2000;
            s_TimeoutCounter = 0;

            m_LastPlayedGame = null;
            m_GlobalCheatsEnabled = false;
            m_LastIdentityScore = -1;
            m_BeldarexPlacements.Clear();
            s_AuthResult = null;
            m_PushTokenRequested = false;
            s_SessionGuid = Guid.NewGuid().ToString();

            // listeners
            OnGameServerConnectionChanged = null;
            OnShopCatalogChanged = null;
            OnGameConnected = null;
        }

        /// <summary>
        /// BeginCommand starts a server call with the callback that GameStateCommand wraps, and
        /// EndCommand receives its completed result.
        /// </summary>
        public delegate void BeginCommand(AsyncCallback callback);
        public delegate void EndCommand(IAsyncResult result);
        public delegate void GameConnectedDelegate(long playerId);
        public delegate void OnChangeMethod();
        public delegate void ProtocolChanged(int version);

        /// <summary>
        /// Used on a client version switch; clears everything Shutdown clears, plus the missions
        /// tracker flag.
        /// </summary>
        internal static void VersionChangeReset()
        {
            Shutdown();
            // Shutdown leaves the missions tracker flag of the run: the next run sets its own
            // tracker.
            m_bMissionsTrackerSet = false;
        }

        internal static void VersionChangeRestart()
        {
        }

        internal static void VersionChangeInit()
        {
        }
    }
}
