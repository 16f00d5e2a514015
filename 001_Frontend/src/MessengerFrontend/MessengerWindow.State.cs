/*
 * Holds the messenger window's shared state and drives its NUI windows. PreloadElements fills the
 * static template and theme caches, and Init, which needs them, creates the eight windows, wires
 * their events and, once per instance, subscribes to MessengerManager and starts it. NUI events
 * are routed by m_eCurrentView to the per-view handlers, and whatever a view leaves unhandled
 * falls to the common buttons. Manager and channel callbacks redraw only while the window is open,
 * and only the view the change concerns. Sliding sets flags and a start time, and positions are
 * applied through SetMessengerSlidePosition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend;
using Frontend.Helper;
using Frontend.UI.Windows;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Messenger;
using Messenger.Shared;
using MessengerFrontend.Data;
using SimulationShared;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.UI;
using SyraLin.Util;

namespace MessengerFrontend
{
    /// <summary>
    /// State half of the messenger window: its fields, the NUI windows it drives and their event
    /// dispatch to the views, sliding in and out, message bubbles, validation helpers and the
    /// variants the old server build (Version.UseOldVersion) runs.
    /// </summary>
    public partial class MessengerWindow : IBtnBackBehaviour
    {
        #region fields

        /// <summary>
        /// Folder of the window templates; PreloadElements puts "DATA:" in front of it and the
        /// window name plus ".raw.nui" after it.
        /// </summary>
        private const string c_sTemplatePath = "GUI/Messenger/";
        /// <summary>
        /// Theme file, handed to ThemeTemplate together with the "GUI/Themes" folder and the same
        /// "DATA:" prefix.
        /// </summary>
        private const string c_sThemePath = "GUI/Themes/messenger.raw.nuitheme";

        /// <summary>
        /// The NUI window templates of the messenger, by window name (file GUI/Messenger/NAME.raw.nui).
        /// </summary>
        private static readonly string[] s_aWindowNames = new string[]
        {
            "MessengerWindow", "MessengerSlideButtonWindow", "MessengerBubbleWindow", "MessengerDropdown",
            "MessengerToolTipPopup", "MessengerFadingErrorTextWindow", "MessengerConfirmationWindow",
            "MessengerChannelSelectionWindow"
        };

        /// <summary>
        /// Static, so shared by every MessengerWindow instance: PreloadElements fills it and
        /// CreateWindow reads it, which throws for a missing name, so PreloadElements has to run
        /// before Init.
        /// </summary>
        private static Dictionary<string, NodeTemplate> s_Templates = new Dictionary<string, NodeTemplate>();
        /// <summary>
        /// Null until PreloadElements runs, and null again after VersionChangeReset.
        /// </summary>
        private static ThemeTemplate s_ThemeTemplate;

        /// <summary>
        /// Proxy paths of the four contact list boxes (recent, alliance, friends, ignored), in the
        /// same path form the ProxyFactory calls below use.
        /// </summary>
        private const string kVlbRecent = "MessengerWindow.grpContacts.vlbRecent@";
        private const string kVlbAlliance = "MessengerWindow.grpContacts.vlbAlliance@";
        private const string kVlbFriends = "MessengerWindow.grpContacts.vlbFriends@";
        private const string kVlbIgnored = "MessengerWindow.grpContacts.vlbIgnored@";
        /// <summary>
        /// Child control names looked up inside a list item, not full paths.
        /// </summary>
        private const string kLblPlayerName = "lblPlayerName";
        private const string kSwtIcon = "swtIcon";
        private const string kSwtTime = "swtTime";
        private const string kLblNewConversationTitle = "MessengerWindow.grpNewConversation@lblTitle";
        private const string kSwtBackButton = "MessengerWindow.grpNewConversation.swtBackButton@";

        /// <summary>
        /// Static and set only through SetOwnPlayer; Init hands it to the manager, and
        /// OnChannelMessageAdded compares each sender with OwnPlayerId so that the player's own
        /// messages don't raise MessageReceived.
        /// </summary>
        public static long OwnPlayerId { get; private set; }
        public static string OwnPlayerName { get; private set; }

        /// <summary>
        /// Created with the window and kept across Init calls; m_bManagerInitialized makes Init
        /// subscribe to its events and call its Init only once, even when Init runs again to
        /// rebuild the windows.
        /// </summary>
        private MessengerManager m_MessengerManager = new MessengerManager();
        private bool m_bManagerInitialized;
        /// <summary>
        /// All channels the window knows; IsInAlliance and GetAllianceMembers search it, and
        /// entries with a negative Id are the ones RemoveFakeChannel takes out.
        /// </summary>
        private List<IChannel> m_Channels = new List<IChannel>();
        private IChannel m_CurrentChannel;

        /// <summary>
        /// Created by Init and destroyed by DestroyWindows at the start of the next Init; they are
        /// null before the first Init, which SlideInMessengerWindow and HideMessageBubble check.
        /// </summary>
        private Window m_NUIWindowMessenger;
        private Window m_NUIWindowSlider;
        private Window m_NUIWindowBubble;
        private Window m_NUIWindowContext;
        private Window m_NUIWindowTooltip;
        private Window m_NUIWindowFadingError;
        private Window m_NUIWindowConfirmation;
        private Window m_NUIWindowChannelSelection;

        /// <summary>
        /// The view on screen: the event handlers dispatch by it and GetBackView derives the back
        /// target from it.
        /// </summary>
        private EView m_eCurrentView = EView.ChannelList;
        private EView m_eLastView = EView.ChannelList;
        private bool m_bIsOpen;
        private bool m_bIsOpenChannelSelection;
        private bool m_bKeyboardOpen;
        private bool m_bGeneralOptionsActivated;

        /// <summary>
        /// Viewport size from Init or OnViewportChanged; SetMessengerSlidePosition takes the height
        /// of WindowRect from m_fViewportHeight.
        /// </summary>
        private float m_fViewportWidth;
        private float m_fViewportHeight;
        private float m_fWindowHeight;
        /// <summary>
        /// Screen rectangle of the slide button's restriction node, recomputed from its SizeChanged
        /// event and announced through WindowButtonRectChanged.
        /// </summary>
        public BoundingRect WindowButtonRect { get; private set; }

        // settings
        private bool m_bNotificationsEnabled = true;
        /// <summary>
        /// Like m_bNotificationsEnabled above, these settings start true; m_bBlockStrangers is the
        /// only one that starts false.
        /// </summary>
        private bool m_bNotificationsAddedToNewConversationEnabled = true;
        private bool m_bNotificationsAddedToNewGroupChannelEnabled = true;
        private bool m_bNotificationsNewConversationDefaultEnabled = true;
        private bool m_bNotificationsNewGroupChannelDefaultEnabled = true;
        private bool m_bBlockStrangers;
        private bool m_bProfanityFilterEnabled = true;
        private bool m_bCanReceiveMessagesEnabled = true;
        private bool m_bCanJoinCreateAlliancesEnabled = true;
        private bool m_bCanShowOtherPlayers = true;

        // events (backing delegates)
        private Action m_IsOpenChanged;
        /// <summary>
        /// Backing delegates of the events; each invocation in this file checks for null first, so
        /// an event nobody subscribed to is skipped.
        /// </summary>
        private Action<long, EMessengerContextAction> m_PlayerClicked;
        private Action<long, long, MessageLinkData> m_LinkClicked;
        private Action<EClientConfigKey, bool> m_PlayerConfigSet;
        private Action<string, object> m_LocalConfigSet;
        private Action m_AllianceJoinCreateButtonClicked;
        private Action m_MessageSend;
        private Action m_MessageReceived;
        private Action m_UnreadMessageCountChanged;
        private Action m_WindowRectChanged;
        private Action m_WindowButtonRectChanged;

        // channel list / channel view
        private List<IChannel> m_ChannelListSortedChannels = new List<IChannel>();
        /// <summary>
        /// Order of the channel selection list; OnChannelSelectionVisibleItemsChanged_old indexes
        /// into it and clamps its row count to the entries left after StartIndex.
        /// </summary>
        private List<IChannel> m_ChannelSelectionSortedChannels = new List<IChannel>();
        private Action<long> m_ChannelSelectionCallback;
        /// <summary>
        /// Last visible range of the message list, stored by ChannelViewUpdateVisibleItems; null
        /// until the list has reported a range while a channel was open.
        /// </summary>
        private ListBoxVisibleItemsEventData? m_ChannelViewVisibleItemsRange;
        private BoundingRect m_ChannelViewFooterRect;
        private DateTime m_LastTickTime = DateTime.MinValue;
        private int m_iUIUpdateInterval = 1;
        private int m_tmpuid;

        /// <summary>
        /// Channel types whose list preview names the sender of the last message.
        /// </summary>
        private List<EChannelType> m_MultiUserChannels = new List<EChannelType>
        {
            EChannelType.Global, EChannelType.GroupChannel, EChannelType.AllianceChannel, EChannelType.AllianceOfficerChannel
        };

        // new conversation / contacts / options
        private bool m_bNewConversationMode;
        private List<Tuple<long, string>> m_NewConversationSelectedPlayer = new List<Tuple<long, string>>();
        /// <summary>
        /// Starts as an empty array, not null, as do the other new conversation lists here.
        /// </summary>
        private InteractionData[] m_NewConversationRecentInteractionData = new InteractionData[0];
        private List<PlayerRelationData> m_NewConversationFriendsRelationData = new List<PlayerRelationData>();
        private List<Participant> m_NewConversationAllianceInteractionData = new List<Participant>();
        private ETabContacts m_eNewConversationCurrentTab;
        /// <summary>
        /// Unlike the new conversation data above, the contacts view data starts null.
        /// </summary>
        private InteractionData[] m_ContactsViewRecentInteractionData;
        private List<PlayerRelationData> m_ContactsViewFriendsRelationData;
        private List<PlayerRelationData> m_ContactsViewIgnoredRelationData;
        private List<Participant> m_ContactsViewAllianceInteractionData;
        private ETabContacts m_eContactsCurrentTab;
        private List<Tuple<long, string>> m_OptionsViewRecipients = new List<Tuple<long, string>>();
        private string m_sOptionsViewChannelName = "";
        private string m_sOptionsViewChannelNameShortened = "";

        // context menu, tooltip, confirmation
        private bool m_bContextMenuOpen;
        /// <summary>
        /// Player the open context menu is about; ContextMenuSetItems writes m_aActions[i] into row
        /// i as button tag and label, so the list order is the menu order.
        /// </summary>
        private long m_sContextMenuPlayerId;
        private string m_sContextMenuPlayerName;
        private List<EMessengerContextAction> m_aActions = new List<EMessengerContextAction>();
        /// <summary>
        /// Receives the chosen action together with the menu's player id and name.
        /// </summary>
        private Action<EMessengerContextAction, long, string> m_callback;
        private float m_fXContext;
        private float m_fYContext;
        private EContextPosition m_eContextPosition;
        private BoundingRect m_ContextMenuRect;
        private float m_fXTooltip;
        private float m_fYTooltip;
        private ETooltipPosition m_eTooltipPosition;
        private BoundingRect m_TooltipRect;
        /// <summary>
        /// Static, so shared by all instances; VersionChangeReset sets it back to false.
        /// </summary>
        private static bool s_bContextInitialized = false;
        /// <summary>
        /// Non-null while a confirmation waits for an answer; OnBtnBackPressed takes a non-null
        /// value as an open confirmation and answers it with false.
        /// </summary>
        private Action<bool> m_ConfirmationWindowCallback;

        // bubbles and sliding
        private Queue<Bubble> m_BubbleQueue = new Queue<Bubble>();
        /// <summary>
        /// SlideIn and SlideOut each set one of these two flags, clear the other, set
        /// m_bMessengerButtonMoving and stamp m_MessengerSlideCheckDate with the current UTC time.
        /// </summary>
        private bool m_bMessengerSlidingIn;
        private bool m_bMessengerSlidingOut;
        private bool m_bMessengerButtonMoving;
        /// <summary>
        /// Current slide position; it is passed back to SetMessengerSlidePosition whenever the
        /// viewport or window size changes, so the window keeps its place.
        /// </summary>
        private float m_fMessengerXPositionRelative;
        private float m_fMessengerXPositionPixels;
        private float m_fMessengerSlideInTime = 0.25f;
        private float m_fMessengerSlideOutTime = 0.25f;
        private DateTime m_MessengerSlideCheckDate;

        #endregion

        #region public API

        /// <summary>
        /// Public events only add to and remove from the backing delegates above.
        /// </summary>
        public event Action<long, long, MessageLinkData> LinkClicked { add { m_LinkClicked += value; } remove { m_LinkClicked -= value; } }
        public event Action<long, EMessengerContextAction> PlayerClicked { add { m_PlayerClicked += value; } remove { m_PlayerClicked -= value; } }
        public event Action IsOpenChanged { add { m_IsOpenChanged += value; } remove { m_IsOpenChanged -= value; } }
        public event Action UnreadMessageCountChanged { add { m_UnreadMessageCountChanged += value; } remove { m_UnreadMessageCountChanged -= value; } }
        public event Action WindowRectChanged { add { m_WindowRectChanged += value; } remove { m_WindowRectChanged -= value; } }
        public event Action WindowButtonRectChanged { add { m_WindowButtonRectChanged += value; } remove { m_WindowButtonRectChanged -= value; } }

        /// <summary>
        /// Private read-only aliases: OnShowPlayerInformation and ViewContextMenuOpenedHandler both
        /// return the same PlayerClicked delegate.
        /// </summary>
        private Action<long, long, MessageLinkData> OnLinkMessageClicked { get { return m_LinkClicked; } }
        private Action<long, EMessengerContextAction> OnShowPlayerInformation { get { return m_PlayerClicked; } }
        private Action<long, EMessengerContextAction> ViewContextMenuOpenedHandler { get { return m_PlayerClicked; } }

        /// <summary>
        /// Yields -1 when CurrentChannel is null, otherwise the channel's Id.
        /// </summary>
        private long CurrentChannelId { get { return CurrentChannel != null ? CurrentChannel.Id : -1; } }


        /// <summary>
        /// Loads the messenger's window templates and theme with the other preload elements.
        /// </summary>
        public void PreloadElements(PreloadTracker _tracker)
        {
            // Cleared first so a repeated preload replaces every entry; "MessengerDropdown", for
            // example, maps to DATA:GUI/Messenger/MessengerDropdown.raw.nui.
            s_Templates.Clear();
            foreach (string name in s_aWindowNames)
                s_Templates[name] = new NodeTemplate(_tracker, "DATA:" + c_sTemplatePath + name + ".raw.nui", null);

            // The theme is registered with the same tracker as the templates.
            s_ThemeTemplate = new ThemeTemplate(_tracker, "GUI/Themes", "DATA:" + c_sThemePath);
        }

        public void ApplyTheme()
        {
            // Does nothing before PreloadElements or after VersionChangeReset, while the theme
            // template is null.
            if (s_ThemeTemplate != null)
                s_ThemeTemplate.Apply();
        }

        /// <summary>
        /// Creates the messenger's NUI windows on their layers (messenger, slide button, popups,
        /// top-most) and connects to the messenger server through MessengerManager.
        /// </summary>
        public void Init(int _iLayerMessenger, int _iLayerSlider, int _iLayerPopup, int _iLayerTopMost, int _iViewportWidth, int _iViewportHeight)
        {
            // m_dChannelSortPriority serves as the sign that the globals are set; while it is
            // null, ResetGlobals runs first.
            if (m_dChannelSortPriority == null)
                ResetGlobals();

            // Removes the windows of an earlier Init, so a second Init rebuilds them instead of
            // adding another set.
            DestroyWindows();

            m_fViewportWidth = _iViewportWidth;
            m_fViewportHeight = _iViewportHeight;
            // The window is as wide as the viewport's shorter side and as tall as the viewport:
            // 1920×1080 gives 1080×1080, and 720×1280 gives 720×1280.
            WindowWidth = System.Math.Min(m_fViewportWidth, m_fViewportHeight);
            WindowHeight = m_fViewportHeight;

            // The bubble shares the slider's layer; the channel selection, confirmation and
            // context menu share the popup layer; the tooltip and fading error sit on the top-most
            // layer.
            m_NUIWindowMessenger = CreateWindow("MessengerWindow", _iLayerMessenger);
            m_NUIWindowSlider = CreateWindow("MessengerSlideButtonWindow", _iLayerSlider);
            m_NUIWindowBubble = CreateWindow("MessengerBubbleWindow", _iLayerSlider);
            m_NUIWindowChannelSelection = CreateWindow("MessengerChannelSelectionWindow", _iLayerPopup);
            m_NUIWindowConfirmation = CreateWindow("MessengerConfirmationWindow", _iLayerPopup);
            m_NUIWindowContext = CreateWindow("MessengerDropdown", _iLayerPopup);
            m_NUIWindowTooltip = CreateWindow("MessengerToolTipPopup", _iLayerTopMost);
            m_NUIWindowFadingError = CreateWindow("MessengerFadingErrorTextWindow", _iLayerTopMost);

            // One handler per event type and window; the messenger window's KeyboardSlideIn goes
            // to ProcessEventFocusChanged, and the SizeChanged handlers filter by source name
            // themselves.
            m_NUIWindowMessenger.EventHandlers[EventType.ControlClicked] = OnMessengerButtonClicked;
            m_NUIWindowMessenger.EventHandlers[EventType.TextChanged] = ProcessEventTextChanged;
            m_NUIWindowMessenger.EventHandlers[EventType.ChoiceChanged] = OnMessengerChoiceChanged;
            m_NUIWindowMessenger.EventHandlers[EventType.VisibleItemsChanged] = OnMessengerVisibleItemsChanged;
            m_NUIWindowMessenger.EventHandlers[EventType.SizeChanged] = OnMessengerSizeChanged;
            m_NUIWindowMessenger.EventHandlers[EventType.KeyboardSlideIn] = ProcessEventFocusChanged;
            m_NUIWindowSlider.EventHandlers[EventType.ControlClicked] = OnSliderButtonClicked;
            m_NUIWindowSlider.EventHandlers[EventType.SizeChanged] = OnSliderSizeChanged;
            m_NUIWindowBubble.EventHandlers[EventType.ControlClicked] = ProcessEventBubbleClicked;
            m_NUIWindowChannelSelection.EventHandlers[EventType.ControlClicked] = OnChannelSelectionButtonClicked;
            m_NUIWindowChannelSelection.EventHandlers[EventType.VisibleItemsChanged] = OnChannelSelectionVisibleItemsChanged;
            m_NUIWindowConfirmation.EventHandlers[EventType.ControlClicked] = OnConfirmationButtonClicked;
            m_NUIWindowContext.EventHandlers[EventType.ControlClicked] = OnContextMenuButtonClicked;
            m_NUIWindowContext.EventHandlers[EventType.SizeChanged] = OnContextMenuSizeChanged;
            m_NUIWindowContext.EventHandlers[EventType.VisibleItemsChanged] = OnContextMenuVisibleItemsChanged;
            m_NUIWindowTooltip.EventHandlers[EventType.SizeChanged] = OnTooltipSizeChanged;

            // Only on this instance's first Init: subscribing again would run every manager
            // handler twice per event. The own player is set before the manager's Init.
            if (!m_bManagerInitialized)
            {
                m_bManagerInitialized = true;
                m_MessengerManager.ChannelAdded += OnManagerChannelAdded;
                m_MessengerManager.ChannelRemoved += OnManagerChannelRemoved;
                m_MessengerManager.ConnectionOpened += OnManagerConnectionOpened;
                m_MessengerManager.ConnectionClosed += OnManagerConnectionClosed;
                m_MessengerManager.RelationAdded += OnManagerRelationsChanged;
                m_MessengerManager.RelationRemoved += OnManagerRelationsChanged;
                m_MessengerManager.InteractionsUpdated += OnManagerInteractionsUpdated;
                m_MessengerManager.RaiseError += OnManagerError;
                m_MessengerManager.SetOwnPlayer(OwnPlayerId, OwnPlayerName);
                m_MessengerManager.Init();
            }

            // The loading indicator follows the manager's state at this moment;
            // OnManagerConnectionOpened hides it later.
            NuiManager.Instance.SendUpdate(m_MessengerManager.IsConnected ? (Action<ProxyFactory>)ConnectionLoadingHide : ConnectionLoadingDisplay);
            // The messenger starts fully out at position 0; the channel list view is then
            // activated and the slider opened, and the slide button reports its size.
            SetMessengerSlidePosition(0, 0);
            ChannelListViewActivate();
            MessengerSliderOpen();
            SendSlideButtonSizeChanged();
        }

        /// <summary>
        /// The player is stored statically, so a later Init hands it to the manager, and it is also
        /// passed on at once.
        /// </summary>
        public void SetOwnPlayer(long _iPlayerId, string _sPlayerName)
        {
            OwnPlayerId = _iPlayerId;
            OwnPlayerName = _sPlayerName;
            if (m_MessengerManager != null)
                m_MessengerManager.SetOwnPlayer(_iPlayerId, _sPlayerName);
        }

        /// <summary>
        /// Redraws only while a view showing notification settings is on screen.
        /// </summary>
        public void SetNotificationsEnabled(bool _bEnabled)
        {
            NotificationsEnabled = _bEnabled;
            if (IsOpen && (m_eCurrentView == EView.GeneralOptions || m_eCurrentView == EView.Options))
                UpdateCurrentView();
        }

        /// <summary>
        /// Keeps the pixel and relative slide position and re-places the window for the new height;
        /// WindowWidth stays as it is until the messenger window's own SizeChanged event updates
        /// it.
        /// </summary>
        public void OnViewportChanged(float _fWidth, float _fHeight)
        {
            m_fViewportWidth = _fWidth;
            m_fViewportHeight = _fHeight;
            WindowHeight = _fHeight;
            SetMessengerSlidePosition(m_fMessengerXPositionPixels, m_fMessengerXPositionRelative);
            SendSlideButtonSizeChanged();
        }

        /// <summary>
        /// Opens the window and moves it in from the left edge; OnNextFrame carries the movement.
        /// </summary>
        public void SlideInMessengerWindow()
        {
            // Ignored before Init and while open and not sliding out, that is open or sliding in;
            // a slide-out in progress is turned around instead.
            if (m_NUIWindowMessenger == null || (IsOpen && !m_bMessengerSlidingOut))
                return;

            // Open comes first so the window is shown while it moves in; the button then shows the
            // close X.
            Open();
            ShowCloseButtonX(true);
            m_bMessengerSlidingOut = false;
            m_bMessengerSlidingIn = true;
            m_bMessengerButtonMoving = true;
            m_MessengerSlideCheckDate = DateTime.UtcNow;
        }

        /// <summary>
        /// Moves the window out to the left edge; OnNextFrame closes it once it is out.
        /// </summary>
        public void SlideOutMessengerWindow()
        {
            // Ignored when closed or already sliding out; a slide-in in progress is turned around.
            if (!IsOpen || m_bMessengerSlidingOut)
                return;

            // The channel view is deactivated as the slide starts, not once the window is out.
            ChannelViewDeactivate();
            ShowCloseButtonX(false);
            m_bMessengerSlidingIn = false;
            m_bMessengerSlidingOut = true;
            m_bMessengerButtonMoving = true;
            m_MessengerSlideCheckDate = DateTime.UtcNow;
        }

        /// <summary>
        /// An empty or null count switches the unread marker off (index 0); any text, such as "3",
        /// switches it on (index 1) and shows that text.
        /// </summary>
        public void UpdateMessengerSliderUnreadCount(string _sUnreadCount)
        {
            NuiManager.Instance.SendUpdate(_factory =>
            {
                LabelProxy lblUnread = _factory.Create<LabelProxy>("MessengerSlideButtonWindow@lblUnreadCount");
                lblUnread.Text = _sUnreadCount;

                SwitchProxy swtUnread = _factory.Create<SwitchProxy>("MessengerSlideButtonWindow@swtUnread");
                swtUnread.CurrentIndex = string.IsNullOrEmpty(_sUnreadCount) ? 0 : 1;
            });
        }

        /// <summary>
        /// Back closes the topmost layer first: the context menu, then the confirmation (answered
        /// as No), then the channel selection. Only then does the window go back one view, or slide
        /// out when it is on the channel list.
        /// </summary>
        void IBtnBackBehaviour.OnBtnBackPressed()
        {
            if (m_bContextMenuOpen)
            {
                HandleBtnBackButtonContextMenu();
                return;
            }

            if (m_ConfirmationWindowCallback != null)
            {
                AnswerConfirmation(false);
                return;
            }

            if (m_bIsOpenChannelSelection)
            {
                HandleBtnBackChannelSelection();
                return;
            }

            if (IsOpen)
            {
                if (m_eCurrentView == EView.ChannelList)
                    SlideOutMessengerWindow();
                else
                    SwitchToView(GetBackView());
            }
        }

        /// <summary>
        /// Version change: puts the static fields back to their initial values.
        /// </summary>
        internal static void VersionChangeReset()
        {
            // After this the template cache and theme are empty, so PreloadElements must run again
            // before Init.
            Reset();
            s_bContextInitialized = false;
            s_Templates.Clear();
            s_ThemeTemplate = null;
        }

        internal static void VersionChangeRestart()
        {
            ResetGlobals();
        }

        internal static void VersionChangeInit()
        {
            ResetGlobals();
        }

        #endregion

        #region windows and events

        /// <summary>
        /// Throws when the name was never preloaded; otherwise it creates the window from its
        /// template on _iLayer.
        /// </summary>
        private Window CreateWindow(string _sName, int _iLayer)
        {
            NodeTemplate template;
            if (!s_Templates.TryGetValue(_sName, out template))
                throw new Exception(string.Format("UI template not found: {0}", _sName));

            return template.CreateAndAdd("", null, _iLayer, true);
        }

        /// <summary>
        /// Windows that are still null, as on the first Init, are skipped; the fields keep their
        /// old references until Init assigns new ones.
        /// </summary>
        private void DestroyWindows()
        {
            foreach (Window window in new[] { m_NUIWindowMessenger, m_NUIWindowSlider, m_NUIWindowBubble, m_NUIWindowChannelSelection,
                                              m_NUIWindowConfirmation, m_NUIWindowContext, m_NUIWindowTooltip, m_NUIWindowFadingError })
            {
                if (window != null)
                    NuiManager.Instance.DestroyWindow(window);
            }
        }

        /// <summary>
        /// Buttons go to the active view first; what it leaves is handled for all views.
        /// </summary>
        private void OnMessengerButtonClicked(EventProperties _eventProperties)
        {
            // Each view handler returns true when it used the click; a false result, or a view not
            // listed here, leaves the click to the common buttons below.
            bool bHandled = false;
            switch (m_eCurrentView)
            {
                case EView.ChannelList:
                    bHandled = ChannelListViewOnButtonClicked(_eventProperties);
                    break;
                case EView.NewConversation:
                    bHandled = NewConversationViewOnButtonClicked(_eventProperties);
                    break;
                case EView.Channel:
                    bHandled = ChannelViewOnButtonClicked(_eventProperties);
                    break;
                case EView.Options:
                    bHandled = OptionsViewOnButtonClicked(_eventProperties);
                    break;
                case EView.Contacts:
                    bHandled = ContactsViewOnButtonClicked(_eventProperties);
                    break;
                case EView.GeneralOptions:
                    bHandled = GeneralOptionsViewOnButtonClicked(_eventProperties);
                    break;
            }

            if (bHandled)
                return;

            // btnClose and btnSlideButton both slide the window out; btnAllianceJoinCreate is only
            // passed on to the subscriber.
            switch (_eventProperties.SourceName)
            {
                case "btnClose":
                case "btnSlideButton":
                    SlideOutMessengerWindow();
                    break;
                case "btnBack":
                    SwitchToView(GetBackView());
                    break;
                case "btnGlobalOptions":
                    SwitchToView(EView.GeneralOptions);
                    break;
                case "btnAllianceJoinCreate":
                    if (m_AllianceJoinCreateButtonClicked != null)
                        m_AllianceJoinCreateButtonClicked();
                    break;
            }
        }

        /// <summary>
        /// Options goes back to its channel when one is open. NewConversation goes back to Options
        /// only when it was opened for an existing channel (not in new conversation mode) and a
        /// channel is open. Every other view returns to the channel list, and so does Options with
        /// no channel open.
        /// </summary>
        private EView GetBackView()
        {
            switch (m_eCurrentView)
            {
                case EView.Options:
                    return CurrentChannel != null ? EView.Channel : EView.ChannelList;
                case EView.NewConversation:
                    return (!m_bNewConversationMode && CurrentChannel != null) ? EView.Options : EView.ChannelList;
                default:
                    return EView.ChannelList;
            }
        }

        /// <summary>
        /// Only the two options views react to choice changes; the other views ignore them.
        /// </summary>
        private void OnMessengerChoiceChanged(EventProperties _eventProperties)
        {
            switch (m_eCurrentView)
            {
                case EView.Options:
                    OptionsViewOnChoiceChanged(_eventProperties);
                    break;
                case EView.GeneralOptions:
                    GeneralOptionsViewOnChoiceChanged(_eventProperties);
                    break;
            }
        }

        /// <summary>
        /// Events arriving in GeneralOptions, or in any view not listed, are dropped.
        /// </summary>
        private void OnMessengerVisibleItemsChanged(EventProperties _eventProperties)
        {
            switch (m_eCurrentView)
            {
                case EView.ChannelList:
                    ChannelListViewOnVisibleItemsChanged(_eventProperties);
                    break;
                case EView.NewConversation:
                    NewConversationOnVisibleItemsChanged(_eventProperties);
                    break;
                case EView.Channel:
                    ChannelViewOnVisibleItemsChanged(_eventProperties);
                    break;
                case EView.Options:
                    OptionsViewOnVisibleItemsChanged(_eventProperties);
                    break;
                case EView.Contacts:
                    ContactsViewOnVisibleItemsChanged(_eventProperties);
                    break;
            }
        }

        private void OnMessengerSizeChanged(EventProperties _eventProperties)
        {
            // The window's own resize turns its local rectangle into screen space, takes
            // WindowWidth and WindowHeight from it and re-places the window at the same slide
            // position; resizes of other nodes go to the channel view.
            if (_eventProperties.SourceName == "MessengerWindow")
            {
                WindowSizeEventData sizeData = (WindowSizeEventData)_eventProperties.Data;
                BoundingRect rect = Matrix3x2.TransformRect(sizeData.NodeToScreenMatrix, sizeData.BoundingRectLocal);
                WindowWidth = rect.Width;
                WindowHeight = rect.Height;
                SetMessengerSlidePosition(m_fMessengerXPositionPixels, m_fMessengerXPositionRelative);
                return;
            }

            ChannelViewOnSizeChanged(_eventProperties);
        }

        private void OnSliderButtonClicked(EventProperties _eventProperties)
        {
            // Toggles: while open and not sliding out it slides out; when closed or sliding out it
            // slides in.
            if (IsOpen && !m_bMessengerSlidingOut)
                SlideOutMessengerWindow();
            else
                SlideInMessengerWindow();
        }

        private void OnSliderSizeChanged(EventProperties _eventProperties)
        {
            // Only the restriction node's size counts.
            if (_eventProperties.SourceName != "wndMessengerButtonRestriction")
                return;

            WindowSizeEventData sizeData = (WindowSizeEventData)_eventProperties.Data;
            WindowButtonRect = Matrix3x2.TransformRect(sizeData.NodeToScreenMatrix, sizeData.BoundingRectLocal);
            if (m_WindowButtonRectChanged != null)
                m_WindowButtonRectChanged();
        }

        private void OnConfirmationButtonClicked(EventProperties _eventProperties)
        {
            // Any button other than btnOk counts as a No.
            AnswerConfirmation(_eventProperties.SourceName == "btnOk");
        }

        private void AnswerConfirmation(bool _bResult)
        {
            // The callback is cleared before the window hides and before it runs, so a callback
            // that opens a new confirmation keeps its own new callback, and a second answer finds
            // null and does nothing.
            Action<bool> callback = m_ConfirmationWindowCallback;
            m_ConfirmationWindowCallback = null;
            HideConfirmationWindow();
            if (callback != null)
                callback(_bResult);
        }

        /// <summary>
        /// Places the messenger _fPixels in from the left edge (0: hidden, WindowWidth: fully in);
        /// the slide button moves along with its edge.
        /// </summary>
        private void SetMessengerSlidePosition(float _fPixels, float _fRelative)
        {
            // The window's left edge is _fPixels minus WindowWidth: with WindowWidth 1080 and
            // _fPixels 540, the window sits at −540 and the button at 540, and WindowRect is built
            // from (−540, 0) and (540, viewport height).
            float fLeft = _fPixels - WindowWidth;
            NuiManager.Instance.SendUpdate(_factory =>
            {
                WindowProxy wndMessenger = _factory.Create<WindowProxy>("MessengerWindow@");
                wndMessenger.TranslationX = new Measure() { Unit = Unit.Pixel, Count = fLeft };

                WindowProxy wndSlider = _factory.Create<WindowProxy>("MessengerSlideButtonWindow@");
                wndSlider.TranslationX = new Measure() { Unit = Unit.Pixel, Count = _fPixels };
            });

            // WindowRectChanged fires after every placement, even when the position did not
            // change.
            WindowRect = new BoundingRect(new Vector2(fLeft, 0), new Vector2(_fPixels, m_fViewportHeight));
            if (m_WindowRectChanged != null)
                m_WindowRectChanged();
        }

        #endregion

        #region manager and channel events

        /// <summary>
        /// The channel is registered before the views redraw, and UnreadMessageCountChanged fires
        /// because the total may have changed.
        /// </summary>
        private void OnManagerChannelAdded(IChannel _channel)
        {
            AddChannel(_channel);
            RefreshChannelViews(_channel);
            if (m_UnreadMessageCountChanged != null)
                m_UnreadMessageCountChanged();
        }

        private void OnManagerChannelRemoved(IChannel _channel)
        {
            RemoveChannel(_channel);
            // When the removed channel was the open one, it is cleared, and the channel or options
            // view falls back to the channel list before the redraw.
            if (CurrentChannel != null && CurrentChannel.Id == _channel.Id)
            {
                CurrentChannel = null;
                if (m_eCurrentView == EView.Channel || m_eCurrentView == EView.Options)
                    SwitchToView(EView.ChannelList);
            }

            RefreshChannelViews(_channel);
            if (m_UnreadMessageCountChanged != null)
                m_UnreadMessageCountChanged();
        }

        private void OnManagerConnectionOpened()
        {
            // Hides the loading indicator and, while open, redraws the current view.
            NuiManager.Instance.SendUpdate(ConnectionLoadingHide);
            if (IsOpen)
                UpdateCurrentView();
        }

        private void OnManagerConnectionClosed()
        {
            NuiManager.Instance.SendUpdate(ShowConnectionLostWindow);
        }

        /// <summary>
        /// _eType is not read: any relation change redraws the contacts or new conversation view.
        /// </summary>
        private void OnManagerRelationsChanged(EPlayerRelationType _eType)
        {
            if (IsOpen && (m_eCurrentView == EView.Contacts || m_eCurrentView == EView.NewConversation))
                UpdateCurrentView();
        }

        private void OnManagerInteractionsUpdated()
        {
            // Only the contacts view uses interactions here, and only while it is shown.
            if (IsOpen && m_eCurrentView == EView.Contacts)
                ContactsViewUpdate();
        }

        private void OnManagerError(string _sError)
        {
            ShowErrorText(_sError);
        }

        /// <summary>
        /// A message in the channel shown is read at once (ChannelViewUpdate resets the counter);
        /// one arriving elsewhere stays unread and, while the window is closed, pops up as a bubble.
        /// </summary>
        private void OnChannelMessageAdded(IChannel _channel, Message _message, bool _bNotify)
        {
            // Bubbles need _bNotify, a closed window and CanReceiveMessagesEnabled. The channel
            // list redraws while it is shown, and MessageReceived fires for every message not sent
            // by the own player, whether it was seen or not.
            bool bViewing = IsOpen && m_eCurrentView == EView.Channel && CurrentChannel != null && CurrentChannel.Id == _channel.Id;
            if (bViewing)
                ChannelViewUpdate();
            else if (_bNotify && !IsOpen && CanReceiveMessagesEnabled)
                AddBubbleMessage(_message);

            if (IsOpen && m_eCurrentView == EView.ChannelList)
                ChannelListViewUpdate();

            if (_message.SenderId != OwnPlayerId && m_MessageReceived != null)
                m_MessageReceived();
        }

        private void OnChannelChanged(IChannel _channel)
        {
            RefreshChannelViews(_channel);
        }

        private void OnChannelParticipantsChanged(IChannel _channel)
        {
            RefreshChannelViews(_channel);
        }

        /// <summary>
        /// UnreadMessageCountChanged fires for every change, open or closed; the channel list then
        /// refreshes only its visible rows.
        /// </summary>
        private void OnChannelNumUnreadMessagesChanged(IChannel _channel)
        {
            if (m_UnreadMessageCountChanged != null)
                m_UnreadMessageCountChanged();

            if (IsOpen && m_eCurrentView == EView.ChannelList)
                ChannelListUpdateVisibleChannels();
        }

        private void OnChannelOldestLastSeenChanged(IChannel _channel)
        {
            // Only the read marks of the channel on screen are refreshed.
            if (IsOpen && m_eCurrentView == EView.Channel && CurrentChannel != null && CurrentChannel.Id == _channel.Id)
                ChannelViewUpdateVisibileReadStatus();
        }

        /// <summary>
        /// Nothing happens while closed. The channel list redraws for a change to any channel; the
        /// channel and options views only when _channel is the current one.
        /// </summary>
        private void RefreshChannelViews(IChannel _channel)
        {
            if (!IsOpen)
                return;

            bool bCurrent = CurrentChannel != null && CurrentChannel.Id == _channel.Id;
            if (m_eCurrentView == EView.ChannelList || (bCurrent && (m_eCurrentView == EView.Channel || m_eCurrentView == EView.Options)))
                UpdateCurrentView();
        }

        private void OnChannelCreatedCallback(long _iChannelId)
        {
            OpenCreatedChannel(_iChannelId);
        }

        /// <summary>
        /// Only channels with a negative Id are removed; null and other channels are left in place.
        /// </summary>
        private void RemoveFakeChannel(IChannel _channel)
        {
            if (_channel != null && _channel.Id < 0)
                m_Channels.Remove(_channel);
        }

        #endregion

        #region helpers

        /// <summary>
        /// True when any known channel is an alliance channel; an officer channel alone doesn't
        /// count.
        /// </summary>
        private bool IsInAlliance()
        {
            return m_Channels.Any(c => c.ChannelType == EChannelType.AllianceChannel);
        }

        /// <summary>
        /// The other members of the own alliance: the participants of the alliance channel.
        /// </summary>
        private List<Participant> GetAllianceMembers()
        {
            // IsAllianceChannel picks the first match; with none, an empty list is returned rather
            // than null. Members leave out the own player and are sorted by
            // ParticipantNameSelector.
            IChannel allianceChannel = m_Channels.FirstOrDefault(IsAllianceChannel);
            if (allianceChannel == null)
                return new List<Participant>();

            return allianceChannel.Participants.Where(ParticipantIsNotOwnPlayer).OrderBy(ParticipantNameSelector).ToList();
        }

        /// <summary>
        /// The trimmed length is checked against the minimum and the untrimmed length against the
        /// maximum: with a minimum of 1, "   " is too short, yet spaces still count toward the
        /// maximum.
        /// </summary>
        private bool IsMessageValid(string _sMessage, out ETextValidationReason _eReason)
        {
            int iLength = string.IsNullOrEmpty(_sMessage) ? 0 : _sMessage.Trim().Length;
            if (iLength < MessengerConfig.MessageMinContentLength)
                _eReason = ETextValidationReason.MinCharacterLimit;
            else if (_sMessage.Length > MessengerConfig.MessageMaxContentLength)
                _eReason = ETextValidationReason.MaxCharacterLimit;
            else
                _eReason = ETextValidationReason.Valid;

            return _eReason == ETextValidationReason.Valid;
        }

        /// <summary>
        /// The same length rules as messages, then any character for which
        /// IsForbiddenChannelNameChar is true fails the name; the checks run in order, so a name
        /// that is too short reports MinCharacterLimit even when it also has bad characters.
        /// </summary>
        private bool IsChannelNameValid(string _sName, out ETextValidationReason _eReason)
        {
            int iLength = string.IsNullOrEmpty(_sName) ? 0 : _sName.Trim().Length;
            if (iLength < MessengerConfig.ChannelMinNameLength)
                _eReason = ETextValidationReason.MinCharacterLimit;
            else if (_sName.Length > MessengerConfig.ChannelMaxNameLength)
                _eReason = ETextValidationReason.MaxCharacterLimit;
            else if (_sName.Any(IsForbiddenChannelNameChar))
                _eReason = ETextValidationReason.IllegalCharacters;
            else
                _eReason = ETextValidationReason.Valid;

            return _eReason == ETextValidationReason.Valid;
        }

        /// <summary>
        /// Letters, digits and -_.!?'&amp;() pass: 'a' and '&amp;' pass, while a space or '#'
        /// doesn't.
        /// </summary>
        private static bool ChannelNameCharIsAllowed(char _c)
        {
            return char.IsLetterOrDigit(_c) || "-_.!?'&()".IndexOf(_c) >= 0;
        }

        /// <summary>
        /// Fills rows from _iStartIndex for _iCount rows, stopping at the end of m_aActions; the
        /// tag is the action's enum name. With start 2, count 5 and 4 actions, only rows 2 and 3
        /// are filled.
        /// </summary>
        private void ContextMenuSetItems(VirtualListBoxProxy _vlb, int _iStartIndex, int _iCount)
        {
            for (int i = _iStartIndex; i < _iStartIndex + _iCount && i < m_aActions.Count; i++)
            {
                _vlb.GetItem<ButtonProxy>(i, "btnEntry").Tag = m_aActions[i].ToString();
                _vlb.GetItem<LabelProxy>(i, "lblEntry").Text = GetItemText(m_aActions[i]);
            }
        }

        /// <summary>
        /// Without an open channel nothing is stored or drawn. The range is clamped to the message
        /// count: with 10 messages, start 8 and count 5 pass start 8 and end 10.
        /// </summary>
        private void ChannelViewUpdateVisibleItems(ProxyFactory _factory, ListBoxVisibleItemsEventData _data)
        {
            if (CurrentChannel == null)
                return;

            m_ChannelViewVisibleItemsRange = _data;
            VirtualListBoxProxy messageList = _factory.Create<VirtualListBoxProxy>("MessengerWindow.grpChannel.vlbMessages@");
            int iCount = CurrentChannel.Messages.Count;
            ChannelViewSetMessages(messageList, System.Math.Max(0, System.Math.Min(_data.StartIndex, iCount)), System.Math.Min(_data.StartIndex + _data.Count, iCount), true);
        }

        /// <summary>
        /// An empty list scrolls back to its start.
        /// </summary>
        private static void ChannelViewOnScrollStateChanged(ScrollGroupProxy _scrollGroup, int _iTotalItemCount)
        {
            if (_iTotalItemCount == 0)
                _scrollGroup.ScrollToHome();
        }

        private static void ChannelListScrollToTop(ProxyFactory _factory)
        {
            _factory.Create<ScrollGroupProxy>("MessengerWindow.grpChannelList.scrMessages@").ScrollToHome();
        }

        /// <summary>
        /// Sets the view switch directly to the channel list, bypassing SwitchToView, then scrolls
        /// that list to the top; the switch index is the EView value cast to int.
        /// </summary>
        private static void ChannelListForcedSwitchToTop(ProxyFactory _factory)
        {
            _factory.Create<SwitchProxy>("MessengerWindow.swtView@").CurrentIndex = (int)EView.ChannelList;
            ChannelListScrollToTop(_factory);
        }

        /// <summary>
        /// Thin static wrappers that take a ProxyFactory, the shape NuiManager.SendUpdate accepts.
        /// </summary>
        private static void OpenKeyboard(ProxyFactory _factory)
        {
            TextboxStartEdit(_factory);
        }

        private static void ChannelViewCloseKeyboard(ProxyFactory _factory)
        {
            TextboxStopEdit(_factory);
        }

        private static void ChannelViewKeyboardSlideInUpdate(ProxyFactory _factory)
        {
            MergeLeanOnNewConversation(_factory);
        }

        private static void ChannelViewKeyboardSlideOutUpdate(ProxyFactory _factory)
        {
            RevertMergeLeanOnNewConversation(_factory);
        }

        private static void ChannelViewScrollToEndUpdate(ProxyFactory _factory)
        {
            ScrollDownMessageVirtualListBox(_factory);
        }

        #endregion

        #region bubbles

        private void ShowMessageBubble(Message _message)
        {
            // When MessageFilterActive is set, the message text is filtered before it reaches the
            // UI; the sender name is shown unfiltered.
            string sText = _message.Content;
            if (MessengerProfanityFilter.MessageFilterActive)
                sText = MessengerProfanityFilter.FilterString(sText);

            // The labels are set and the bubble opened in one update; the window is then brought
            // to the front and shown.
            NuiManager.Instance.SendUpdate(_factory =>
            {
                _factory.Create<LabelProxy>("MessengerBubbleWindow@lblSender").Text = _message.SenderName;
                _factory.Create<LabelProxy>("MessengerBubbleWindow@lblMessage").Text = sText;
                OpenBubbleWindow(_factory);
            });

            NuiManager.Instance.BringToFrontWindow("MessengerBubbleWindow");
            NuiManager.Instance.ShowWindow(m_NUIWindowBubble, false);
        }

        private void HideMessageBubble()
        {
            // Does nothing before Init, when the bubble window doesn't exist yet.
            if (m_NUIWindowBubble != null)
                NuiManager.Instance.HideWindow(m_NUIWindowBubble);
        }

        private void BlinkMessageBubble()
        {
            NuiManager.Instance.SendUpdate(ShowReceivedBubble);
        }

        #endregion

        #region build profile

        /// <summary>
        /// The GUI asset variant the shared messenger templates are skinned for; this game's own
        /// set ("") keeps the template defaults.
        /// </summary>
        private static class Settings
        {
            public static string ProfileGUIAssetVariant = "";
        }

        /// <summary>
        /// Which game the shared messenger code runs in, and its log.
        /// </summary>
        private static class Debug
        {
            /// <summary>
            /// Is compares case-insensitively by ordinal rules, so "Foo" matches "foo".
            /// </summary>
            public static class Game
            {
                public static string Name = "";

                public static bool Is(string _sGame)
                {
                    return string.Equals(Name, _sGame, StringComparison.OrdinalIgnoreCase);
                }
            }

            /// <summary>
            /// Writes the text to the console.
            /// </summary>
            public static void Log(string _sText)
            {
                Console.WriteLine(_sText);
            }
        }

        #endregion

        #region old server build (Version.UseOldVersion)

        /// <summary>
        /// Each one-line method below forwards to a single other method unchanged and adds no
        /// logic.
        /// </summary>
        private void ChannelViewActivateLegacy() { ChannelViewSwitchToChannel(); }
        private void ChannelViewDeactivateLegacy() { FocusTextField(); }
        private void ChannelViewUIUpdateLegacy() { ProcessChannelViewTimer(); }
        private bool ChannelViewOnButtonClickedLegacy(EventProperties _eventProperties) { return ProcessEventChannelViewClick(_eventProperties); }
        private void ChannelViewOnVisibleItemsChangedLegacy(EventProperties _eventProperties) { ChannelViewOnScroll(_eventProperties); }
        private void ChannelViewOnKeyboardSlideInLegacy() { NuiManager.Instance.SendUpdate(ChannelViewLockScrollingTop); }
        private void ChannelViewOnKeyboardSlideOutLegacy() { NuiManager.Instance.SendUpdate(ChannelViewLockScrollingNone); }
        private void ChannelViewScrollToEndLegacy() { NuiManager.Instance.SendUpdate(ChannelViewScrollToButtons); }
        private void ChannelViewUpdateVisibileReadStatusLegacy() { ChannelViewUpdateInternal(); }
        private void ChannelViewUpdateMessagesLegacy() { ChannelViewUpdateAllInternal(); }
        private void ChannelViewOpenKeyboard_old() { NuiManager.Instance.SendUpdate(ChannelViewShowKeyboard); }
        private void ChannelViewSendMessage_old() { ChannelViewOnSendButtonClicked(); }
        private void ChannelListUpdateAllChannels_old() { UpdateChannelListChannelsInternal(); }
        private void ChannelListViewOnVisibleItemsChanged_old(EventProperties _eventProperties) { ChannelListOnScroll(_eventProperties); }
        private void ChannelSelectionUpdateAllChannelsOld() { UpdateChannelListSelectionChannels(); }
        private void ContactsViewUpdateTabsOld(bool bForce) { ContactsViewSwitchToTab(bForce); }
        private void ContactsViewOnVisibleItemsChangedOld(EventProperties _eventProperties) { ContactsViewScrollPosChangedEventHandle(_eventProperties); }
        private void ContactsSwitchToTabOld(ETabContacts _eNewTab) { ContactsViewTabSelected(_eNewTab); }
        private void ContactsViewCreateListsOld() { ContactsViewUpdateOld(); }
        private void SetNewConversationMode() { NewConversationUpdateLists(); }
        private void OldNewConversationViewActivate() { NewConversationViewShow(); }
        private bool OldNewConversationViewOnButtonClicked(EventProperties _eventProperties) { return NewConversationBtnClickedHandle(_eventProperties); }
        private void OldNewConversationOnVisibleItemsChanged(EventProperties _eventProperties) { NewConversationVisibleItemsChanged(_eventProperties); }
        private void OldNewConversationSwitchToTab(ETabContacts _eNewTab) { NewConversationTabSelected(_eNewTab); }
        private void OldUpdateCreateButton() { NewConversationUpdateCreateButton(); }
        private void OldGeneralOptionsViewOnChoiceChanged(EventProperties _eventProperties) { GeneralOptionsViewSwitchProxyCallback(_eventProperties); }
        private void OptionsViewActivateOld() { OptionsViewOpen(); }
        private bool OptionsViewOnButtonClickedOld(EventProperties _eventProperties) { return OptionsViewButtonClicked(_eventProperties); }
        private void OptionsViewOnTextChangedOld(EventProperties _eventProperties) { ChannelViewChannelOptionsTextChanged(_eventProperties); }
        private void OptionsViewSetChannelNameOld() { ChannelViewChannelOptionsTextConfirmed(); }
        /// <summary>
        /// Passes every argument straight through to OpenViewContext.
        /// </summary>
        private void OpenDeferredOld(string _sTitle, long _iPlayerId, float _fX, float _fY, EContextPosition _ePosition, List<EMessengerContextAction> _contextActions, Action<EMessengerContextAction, long, string> _callback)
        {
            OpenViewContext(_sTitle, _iPlayerId, _fX, _fY, _ePosition, _contextActions, _callback);
        }
        private void OnContextMenuButtonClicked_600_4_000(EventProperties _eventProperties) { ContextMenuButtonEvent(_eventProperties); }
        private void OnContextMenuVisibleItemsChanged_600_4_000(EventProperties _eventProperties) { ContextPopulateActions(_eventProperties); }
        private void TooltipOpen_600_4_000(float _fX, float _fY, string _sTitle, object _content, ETooltipPosition _ePosition) { ShowTooltipGeneral(_fX, _fY, _sTitle, _content, _ePosition); }
        private void FriendClicked_600_4_000(long channelId) { ParticipantSelectorChannelEntryClick(channelId); }

        /// <summary>
        /// Only vlbChannelListBox events count. This passes a row count clamped to the entries
        /// after StartIndex: with 12 channels, start 10 and count 5 give 2 rows.
        /// </summary>
        private void OnChannelSelectionVisibleItemsChanged_old(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "vlbChannelListBox")
            {
                ListBoxVisibleItemsEventData data = (ListBoxVisibleItemsEventData)_eventProperties.Data;
                NuiManager.Instance.SendUpdate(_factory =>
                    ChannelSelectionUpdateChannels(_factory.Create<VirtualListBoxProxy>("MessengerChannelSelectionWindow@vlbChannelListBox"), data.StartIndex,
                        System.Math.Min(data.Count, m_ChannelSelectionSortedChannels.Count - data.StartIndex)));
            }
        }

        /// <summary>
        /// Unlike the channel selection version, this passes an end index: with 3 recipients, start
        /// 0 and count 10 give end 3.
        /// </summary>
        private void OptionsViewOnVisibleItemsChangedOld(EventProperties _eventProperties)
        {
            if (_eventProperties.SourceName == "vlbRecipients")
            {
                ListBoxVisibleItemsEventData data = (ListBoxVisibleItemsEventData)_eventProperties.Data;
                NuiManager.Instance.SendUpdate(_factory =>
                    OptionsViewSetRecipientInfo(_factory.Create<VirtualListBoxProxy>("MessengerWindow.grpOptions.vlbRecipients@"), data.StartIndex,
                        System.Math.Min(data.StartIndex + data.Count, m_OptionsViewRecipients.Count)));
            }
        }

        #endregion
    }

    /// <summary>
    /// A message bubble waiting in the queue: the channel it belongs to (a click opens it), the
    /// message and the time it was queued.
    /// </summary>
    public class Bubble
    {
        /// <summary>
        /// Key is the time the bubble was queued; ChannelId is read through Value on each access.
        /// </summary>
        public DateTime Key;
        public Message Value;
        public long ChannelId { get { return Value.ChannelId; } }

        /// <summary>
        /// The implicit conversions let a Bubble and a KeyValuePair&lt;DateTime, Message&gt; stand
        /// in for each other, copying Key and Value into a new Bubble or pair.
        /// </summary>
        public static implicit operator Bubble(KeyValuePair<DateTime, Message> _entry)
        {
            return new Bubble { Key = _entry.Key, Value = _entry.Value };
        }

        public static implicit operator KeyValuePair<DateTime, Message>(Bubble _bubble)
        {
            return new KeyValuePair<DateTime, Message>(_bubble.Key, _bubble.Value);
        }
    }
}
