/*
 * Turns the game state's story events into messages on a messenger channel and keeps a step-driven
 * timeline of what to post next. Init subscribes to the player, its story event list and the
 * world's story event helper, and rebuilds past and current event messages through
 * UpdateEventsWithClips whenever the helper object is new. SetStoryTimeline queues the active
 * event's upcoming clips and the upcoming events, and caches each queue head's StartStep.
 * OnUIUpdateTick compares the server step with those cached steps to post the next clip, activate
 * the next event or end the active one. Localized texts arrive through asynchronous
 * DataManager.GameStateCommand calls, so messages are added inside callbacks. Most entry points
 * branch to a _deprecated twin when Version.UseOldVersion is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Magma.NUI.Proxy;
using MessengerFrontend.Data;
using Frontend.UI.Util;
using SyraLin.Network;

namespace Frontend.Data.Story
{
    /// <summary>
    /// The two timeline queues are created only by SetStoryTimeline, so NextStoryEvent,
    /// NextNewsClip and OnUIUpdateTick expect Init (or another path into SetStoryTimeline) to have
    /// run first. The constructor alone leaves them null.
    /// </summary>
    public class StoryManager
    {
        /// <summary>
        /// The event whose step range holds the current server step. TrySetCurrentStoryEvent
        /// chooses it, the UpdateEvents callback replaces it, and OnUIUpdateTick sets it to null
        /// once its EndStep is reached.
        /// </summary>
        private StoryEvent m_ActiveStoryEvent;
        private Channel m_StoryChannel;
        /// <summary>
        /// Every clip passed to AddNewsClip, kept so UpdateReadStatus can refresh IsRead and
        /// OnServerInfoChanged can refresh sent dates. Init clears it only when the story event
        /// helper changes.
        /// </summary>
        private List<NewsClip> m_aAddedClips;
        /// <summary>
        /// Clips of the active event whose StartStep was at or after the server step when
        /// SetStoryTimeline ran. They stay in NewsClips order and are dequeued one per threshold
        /// crossing.
        /// </summary>
        private Queue<NewsClip> m_qNextClipsOfCurrentEvent;
        /// <summary>
        /// Events starting strictly after the server step at the last SetStoryTimeline run, ordered
        /// by StartStep.
        /// </summary>
        private Queue<StoryEvent> m_qNextStoryEvents;
        /// <summary>
        /// Game state events already processed. UpdateEventsWithClips skips them, and Init uses the
        /// list to unsubscribe OnSingleStoryEventChanged before clearing it.
        /// </summary>
        private List<GameState.IStoryEvent> m_aAllStoryEvents;
        private GameState.IPlayer m_OwnPlayer;
        /// <summary>
        /// Cached so Init can tell whether DataManager now holds a different helper and a full
        /// rebuild is due.
        /// </summary>
        private GameState.IStoryEventHelper m_IStoryEventHelper;
        private GameState.IPlayerStoryEventListHelper m_IPlayerStoryEventListHelper;
        private GameState.IServerInfo m_ServerInfo;
        /// <summary>
        /// Set when a new event's news view is postponed during tutorial combat. Other code can
        /// read or replace it through DeferredStoryEvent.
        /// </summary>
        private StoryEvent m_DeferredStoryEvent;
        /// <summary>
        /// Maps an event id to the clip ids read in it. OnPlayerStoryEventListChanged also adds an
        /// empty entry to mark an event as already announced, so a key can exist with no read
        /// clips.
        /// </summary>
        private Dictionary<int, List<int>> m_dReadClips = new Dictionary<int, List<int>>();
        /// <summary>
        /// Server step at which OnUIUpdateTick posts the next queued clip. long.MaxValue means none
        /// is pending, because the &gt;= test can then never pass.
        /// </summary>
        private long m_iNextClipChangeStep = long.MaxValue;
        /// <summary>
        /// Server step at which OnUIUpdateTick activates the next queued event. long.MaxValue means
        /// none is pending.
        /// </summary>
        private long m_iNextEventChangeStep = long.MaxValue;

        /// <summary>
        /// Raised after every rescan in TrySetCurrentStoryEvent (even if the same event is found
        /// again), after the UpdateEvents callback activates an event, and when OnUIUpdateTick ends
        /// the active event.
        /// </summary>
        public event Changed StoryEventChanged;

        public bool PushNotificationsEnabled
        {
            get { return m_StoryChannel != null && m_StoryChannel.PushNotificationsEnabled; }
        }

        public long RemainingStoryEventSteps
        {
            get
            {
                // EndStep minus the current step. Between the step reaching EndStep and the next
                // OnUIUpdateTick this can be zero or negative, and it is 0 when no event is
                // active.
                if (ActiveStoryEvent != null)
                    return ActiveStoryEvent.EndStep - DataManager.GetCurrentServerStep();
                else
                    return 0;
            }
        }

        public StoryEvent ActiveStoryEvent
        {
            get { return m_ActiveStoryEvent; }
        }

        public StoryEvent NextStoryEvent
        {
            get
            {
                // Peek only looks at the head; the event stays queued until UpdateEvents dequeues
                // it.
                if (m_qNextStoryEvents.Count > 0)
                    return m_qNextStoryEvents.Peek();
                return null;
            }
        }

        public NewsClip NextNewsClip
        {
            get
            {
                if (m_qNextClipsOfCurrentEvent.Count > 0)
                    return m_qNextClipsOfCurrentEvent.Peek();
                return null;
            }
        }

        public List<GameState.IStoryEvent> AllStoryEvents
        {
            get { return m_aAllStoryEvents; }
        }

        public Channel Channel
        {
            get { return m_StoryChannel; }
        }

        /// <summary>
        /// Returns the active event's own list, not a copy, and null rather than an empty list when
        /// nothing is active.
        /// </summary>
        public List<GameStaticData.MDStoryModifier> CurrentStoryModifiers
        {
            get
            {
                if (m_ActiveStoryEvent != null)
                    return m_ActiveStoryEvent.StoryModifiers;
                return null;
            }
        }

        public List<GameStaticData.EUnitType> CurrentlyBuffedUnits
        {
            get
            {
                // The old path keeps the same result shape but casts with as instead of the
                // foreach cast.
                if (Version.UseOldVersion)
                    return CurrentlyBuffedUnits_deprecated;

                List<GameStaticData.EUnitType> currentlyBuffedUnits = new List<GameStaticData.EUnitType>();

                if (this.m_ActiveStoryEvent != null)
                {
                    if (this.m_ActiveStoryEvent.StoryModifiers != null)
                    {
                        // The foreach casts each filtered element to MDStoryUnitModifier, so any
                        // UnitBuff entry of another type throws InvalidCastException here.
                        var currentlyBuffedMDStoryUnitModifiers = this.m_ActiveStoryEvent.StoryModifiers.Where(el =>  el.ModifierType == GameStaticData.EStoryModifierType.UnitBuff).ToList();

                        foreach (GameStaticData.MDStoryUnitModifier item in currentlyBuffedMDStoryUnitModifiers)
                        {
                            currentlyBuffedUnits.Add(item.UnitType);
                        }
                    }
                }

                // A new list on every call; it is empty when no event is active or the event has
                // no unit buffs.
                return currentlyBuffedUnits;
            }
        }

        public List<GameStaticData.ETacticalWeapon> CurrentlyBuffedTacticalWeapons
        {
            get
            {
                if (Version.UseOldVersion)
                    return CurrentlyBuffedTacticalWeapons_deprecated;

                List<GameStaticData.ETacticalWeapon> currentlyBuffedTWs = new List<GameStaticData.ETacticalWeapon>();

                if (this.m_ActiveStoryEvent != null && this.m_ActiveStoryEvent.StoryModifiers != null)
                {
                    // Same filtering as CurrentlyBuffedUnits, but the foreach cast target is
                    // MDStoryTacticalWeaponModifier.
                    var currentlyBuffedMDStoryTWModifiers = this.m_ActiveStoryEvent.StoryModifiers.Where(el =>  el.ModifierType == GameStaticData.EStoryModifierType.TacticalWeaponBuff).ToList();

                    foreach (GameStaticData.MDStoryTacticalWeaponModifier item in currentlyBuffedMDStoryTWModifiers)
                    {
                        currentlyBuffedTWs.Add(item.TacticalWeapon);
                    }
                }

                return currentlyBuffedTWs;
            }
        }

        /// <summary>
        /// The class never clears this itself; SwitchToNewsRoomOnViewChanged leaves it untouched,
        /// so a reader must reset it through the setter.
        /// </summary>
        public StoryEvent DeferredStoryEvent
        {
            get { return m_DeferredStoryEvent; }
            set { m_DeferredStoryEvent = value; }
        }

        /// <summary>
        /// The channel is added to the messenger right away, so it exists and is empty before any
        /// event data is loaded.
        /// </summary>
        public StoryManager()
        {
            m_StoryChannel = new Channel();
            Application.Instance.Messenger.AddChannel(m_StoryChannel);

            m_aAllStoryEvents = new List<GameState.IStoryEvent>();
            m_aAddedClips = new List<NewsClip>();
        }

        /// <summary>
        /// Each block runs only when DataManager holds a different object than the cached one, so
        /// repeated calls with unchanged objects do nothing. The list helper is cached before the
        /// story helper block because UpdateEventsWithClips reads m_IPlayerStoryEventListHelper.
        /// </summary>
        public void Init()
        {
            if (m_IPlayerStoryEventListHelper != DataManager.OwnPlayer.StoryEventList)
            {
                m_IPlayerStoryEventListHelper = DataManager.OwnPlayer.StoryEventList;
                m_IPlayerStoryEventListHelper.OnChange += OnPlayerStoryEventListChanged;
            }

            if (m_IStoryEventHelper != DataManager.World.StoryEventHelper)
            {
                m_IStoryEventHelper = DataManager.World.StoryEventHelper;
                m_IStoryEventHelper.OnChange += OnStoryEventsChanged;

                // Unsubscribes the previously seen events before the list is cleared, so stale
                // events stop calling OnSingleStoryEventChanged.
                foreach (GameState.IStoryEvent ise in m_aAllStoryEvents)
                    ise.OnChange -= OnSingleStoryEventChanged;

                m_aAllStoryEvents.Clear();
                m_aAddedClips.Clear();

                // The channel is emptied together with m_aAddedClips so the rebuild below does not
                // post duplicate messages.
                m_StoryChannel.Clear();

                UpdateEventsWithClips();
            }

            if (m_OwnPlayer != DataManager.OwnPlayer)
            {
                m_OwnPlayer = DataManager.OwnPlayer;
                m_OwnPlayer.OnChange += OnPlayerChanged;

                // Runs after UpdateEventsWithClips has started its requests; clips posted later in
                // callbacks read m_dReadClips as it is when each AddNewsClip runs.
                UpdateReadStatus();
            }

            if (m_ServerInfo != DataManager.World.ServerInfo)
            {
                m_ServerInfo = DataManager.World.ServerInfo;
                // The handler is attached to the live ServerInfo object read again from
                // DataManager; it is the same object just cached above.
                DataManager.World.ServerInfo.OnChange += OnServerInfoChanged;
            }
        }

        /// <summary>
        /// Rebuilds m_dReadClips from scratch, then applies it to every clip already posted. The
        /// static event with id 0, if present, counts all of its clips as read for every player.
        /// </summary>
        void UpdateReadStatus()
        {
            m_dReadClips.Clear();

            GameStaticData.MDStoryEvent first = GameStaticData.MDMain.Instance.StoryEvents.GetById(0);
            if (first != null)
            {
                m_dReadClips.Add(first.Id, new List<int>());
                foreach (GameStaticData.MDNewsClip newsClip in first.NewsClips)
                    m_dReadClips[first.Id].Add(newsClip.Id);
            }

            if (m_OwnPlayer.StoryEventRead != null)
            {
                // Each long packs an event id in the high 32 bits and a clip id in the low 32
                // bits. For example, (5L << 32) | 3 = 21474836483 gives event 5, clip 3.
                foreach (long storyStatus in m_OwnPlayer.StoryEventRead)
                {
                    int storyEventID = (int)(storyStatus >> 32);
                    // The mask keeps the value in 0..4294967295, and the unchecked cast to int
                    // wraps values above int.MaxValue to negatives.
                    int clipID = (int)(storyStatus & 0xFFFFFFFF);

                    if (!m_dReadClips.ContainsKey(storyEventID))
                        m_dReadClips.Add(storyEventID, new List<int>());

                    // Duplicate packed values, or overlap with the id 0 defaults, are added only
                    // once.
                    if (!m_dReadClips[storyEventID].Contains(clipID))
                        m_dReadClips[storyEventID].Add(clipID);
                }
            }

            // Updates only the NewsClip objects. A clip counts as read only when its event key
            // exists and the clip id is listed under it.
            foreach (NewsClip clip in m_aAddedClips)
                clip.IsRead = m_dReadClips.ContainsKey(clip.EventMDBId) && m_dReadClips[clip.EventMDBId].Contains(clip.ClipMDBId);
        }

        /// <summary>
        /// Called from OnUIUpdateTick when m_iNextClipChangeStep is reached. With no active event
        /// it first tries to pick one and rebuilds both queues, which replaces the queue read
        /// below. Only one clip is posted per call. If two clips share a StartStep, the threshold
        /// becomes that same step again, so the second clip is posted on the next tick.
        /// </summary>
        void UpdateClipsOfCurrentEvent()
        {
            if (m_ActiveStoryEvent == null)
            {
                // Returns a bool that is ignored here; SetStoryTimeline runs either way so the
                // queues match whatever is active now.
                TrySetCurrentStoryEvent();
                SetStoryTimeline();
            }

            // Add the next clip of the current event
            if (m_qNextClipsOfCurrentEvent.Count > 0)
                AddNewsClip(m_qNextClipsOfCurrentEvent.Dequeue(), true);

            // Update next change step
            if (m_qNextClipsOfCurrentEvent.Count > 0)
                m_iNextClipChangeStep = m_qNextClipsOfCurrentEvent.Peek().StartStep;
            else
                m_iNextClipChangeStep = long.MaxValue;
        }

        /// <summary>
        /// Handles activation of next story event and the requesting of all locas
        /// </summary>
        void UpdateEvents()
        {
            // Called when m_iNextEventChangeStep is reached. It dequeues the next event at once
            // but activates it only inside the localization callback.
            long iCurrentServerStep = DataManager.GetCurrentServerStep();

            if (m_qNextStoryEvents.Count > 0)
            {
                // Dequeued before the request, so the threshold computed below already points at
                // the following event. Until the callback runs, the old active event (or none)
                // stays in place.
                StoryEvent nextStory = m_qNextStoryEvents.Dequeue();

                SetStoryEventLocas(nextStory.MDBId,
                    delegate (Dictionary<string, string> _loca)
                    {
                        // The callback translates the event, posts its start notice with a
                        // messenger notification, makes it active, rebuilds the timeline and then
                        // raises StoryEventChanged, in that order, so listeners see the new
                        // timeline.
                        nextStory.Translate(_loca);

                        AddEventStartedNotification(nextStory, true);

                        m_ActiveStoryEvent = nextStory;
                        SetStoryTimeline();

                        if (StoryEventChanged != null)
                            StoryEventChanged();
                    });
            }
            else
                m_iNextEventChangeStep = long.MaxValue;

            // Recomputed after the dequeue. With an empty queue the event threshold becomes
            // long.MaxValue, even if the else branch above already set it.
            if (m_qNextStoryEvents.Count > 0)
                m_iNextEventChangeStep = m_qNextStoryEvents.Peek().StartStep;
            else
                m_iNextEventChangeStep = long.MaxValue;

            // If nothing is active yet, possibly because the callback is still pending, the event
            // is picked straight from the helper by the current step.
            if (m_ActiveStoryEvent == null && TrySetCurrentStoryEvent())
                SetStoryTimeline();
        }

        /// <summary>
        /// Posts messages for ended events and for the active event, then rebuilds the timeline.
        /// Only events not yet in m_aAllStoryEvents are considered, so a repeat call from
        /// OnStoryEventsChanged handles only new ones. Messages are posted in asynchronous
        /// callbacks without messenger notifications.
        /// </summary>
        void UpdateEventsWithClips()
        {
            if (Version.UseOldVersion)
            {
                UpdateEventsWithClips_deprecated();
                return;
            }

            long iCurrentServerStep = DataManager.GetCurrentServerStep();

            // Creating pastStoryEvents-List to store events which already terminated
            List<StoryEvent> pastStoryEvents = new List<StoryEvent>();

            foreach (GameState.IStoryEvent el in m_IStoryEventHelper.AllStoryEvents)
            {
                if (!m_aAllStoryEvents.Contains(el))
                {
                    m_aAllStoryEvents.Add(el);
                    el.OnChange += OnSingleStoryEventChanged;

                    StoryEvent nextEvent = new StoryEvent(el);

                    // An event counts as past only when the current step is strictly beyond
                    // EndStep and a player exists. It is kept if its priority meets the world
                    // filter or it ended after the player was created. Example: filter 3, priority
                    // 1, ended before creation, so it is dropped.
                    if (iCurrentServerStep > el.EndStep && DataManager.OwnPlayer != null)
                    {
                        // CreationDate is stored as a DateTime binary value and decoded with
                        // DateTime.FromBinary for the comparison.
                        DateTime creationDate = DateTime.FromBinary(DataManager.OwnPlayer.CreationDate);

                        if (nextEvent.Priority >= DataManager.World.WorldConfig.StoryEventPriorityFilter || nextEvent.EndDate > creationDate)
                            pastStoryEvents.Add(nextEvent);
                    }
                }
            }

            // Every event in the player's own list is added unless an event with the same MDBId is
            // already in the past list, without any step check.
            foreach (GameState.IPlayerStoryEvent playerEvent in m_IPlayerStoryEventListHelper.AllStoryEvents)
            {
                if (!pastStoryEvents.Any(el => el.MDBId == playerEvent.StoryEventMDId))
                {
                    pastStoryEvents.Add(new StoryEvent(playerEvent));
                }
            }

            if (pastStoryEvents.Count > 0)
            {
                // Sorted by StartStep so notices and clips reach the channel in chronological
                // order. One request fetches the texts of all ids.
                pastStoryEvents = pastStoryEvents.OrderBy(el => el.StartStep).ToList();
                SetStoryEventLocas(pastStoryEvents.Select(e => e.MDBId).ToArray(),
                    delegate(Dictionary<string, string> _loca)
                    {
                        foreach (StoryEvent el in pastStoryEvents)
                        {
                            // For each event, the start notice, all of its clips and the end
                            // notice are posted in that order, all without messenger notification.
                            el.Translate(_loca);

                            AddEventStartedNotification(el, false);

                            foreach (NewsClip clip in el.NewsClips)
                            {
                                AddNewsClip(clip, false);
                            }

                            AddEventEndedNotification(el, false);
                        }
                    });
            }

            // The callback reads the m_ActiveStoryEvent field when it runs, not the value it had
            // when the request was sent.
            if (TrySetCurrentStoryEvent())
                SetStoryEventLocas(m_ActiveStoryEvent.MDBId,
                    delegate(Dictionary<string, string> _loca)
                    {
                        m_ActiveStoryEvent.Translate(_loca);

                        AddEventStartedNotification(m_ActiveStoryEvent, false);

                        foreach (NewsClip clip in m_ActiveStoryEvent.NewsClips)
                        {
                            // Only clips whose StartStep has been reached are posted now. Later
                            // clips are left to the timeline built below, which OnUIUpdateTick
                            // drains.
                            if (iCurrentServerStep >= clip.StartStep)
                                AddNewsClip(clip, false);
                        }
                    });

            // Runs immediately, before any of the callbacks above, so the queues do not wait for
            // the texts.
            SetStoryTimeline();
        }

        /// <summary>
        /// Rescans the helper's events in StartStep order and picks the first whose range holds the
        /// current step, with StartStep inclusive and EndStep exclusive. Example: ranges [100,200)
        /// and [150,300) at step 160 pick the first. Each rescan builds new StoryEvent wrappers and
        /// raises StoryEventChanged. Returns whether an event is active.
        /// </summary>
        bool TrySetCurrentStoryEvent()
        {
            if (Version.UseOldVersion)
                return TrySetCurrentStoryEvent_deprecated();

            long iCurrentServerStep = DataManager.GetCurrentServerStep();

            // Rescans when nothing is active or the step is still before the active event's
            // EndStep. Otherwise the active event is left as it is and the method returns true.
            if (m_ActiveStoryEvent == null || iCurrentServerStep < m_ActiveStoryEvent.EndStep)
            {
                m_ActiveStoryEvent = null;

                foreach (GameState.IStoryEvent el in m_IStoryEventHelper.AllStoryEvents.OrderBy(el => el.StartStep))
                {
                    // A wrapper is built for every candidate before the range test, including ones
                    // that are then skipped.
                    StoryEvent storyEvent = new StoryEvent(el);

                    if (iCurrentServerStep >= el.StartStep && iCurrentServerStep < el.EndStep)
                    {
                        m_ActiveStoryEvent = storyEvent;
                        break;
                    }
                }

                if (StoryEventChanged != null)
                    StoryEventChanged();
            }

            return m_ActiveStoryEvent != null;
        }

        /// <summary>
        /// Rebuilds both queues as new objects and recomputes both thresholds. Example at step 500
        /// with clips at 400, 500 and 650: 500 and 650 are queued and the clip threshold becomes
        /// 500, so the next tick posts the clip at 500.
        /// </summary>
        void SetStoryTimeline()
        {
            if (Version.UseOldVersion)
            {
                SetStoryTimeline_deprecated();
                return;
            }

            long iCurrentServerStep = DataManager.GetCurrentServerStep();

            m_qNextClipsOfCurrentEvent = new Queue<NewsClip>();
            m_qNextStoryEvents = new Queue<StoryEvent>();

            if (m_ActiveStoryEvent != null)
            {
                foreach (NewsClip clip in m_ActiveStoryEvent.NewsClips)
                {
                    // Clips keep NewsClips order, so the queue head is the earliest clip only if
                    // NewsClips is already ordered by StartStep.
                    if (iCurrentServerStep <= clip.StartStep)
                        m_qNextClipsOfCurrentEvent.Enqueue(clip);
                }
            }

            foreach (GameState.IStoryEvent el in m_IStoryEventHelper.AllStoryEvents.OrderBy(el => el.StartStep))
            {
                StoryEvent storyEvent = new StoryEvent(el);

                // Only events starting strictly later are queued; an event starting at exactly
                // this step is left to TrySetCurrentStoryEvent.
                if (iCurrentServerStep < storyEvent.StartStep)
                    m_qNextStoryEvents.Enqueue(storyEvent);
            }

            if (m_qNextClipsOfCurrentEvent.Count > 0)
                m_iNextClipChangeStep = m_qNextClipsOfCurrentEvent.Peek().StartStep;
            else
                m_iNextClipChangeStep = long.MaxValue;

            if (m_qNextStoryEvents.Count > 0)
                m_iNextEventChangeStep = m_qNextStoryEvents.Peek().StartStep;
            else
                m_iNextEventChangeStep = long.MaxValue;
        }

        /// <summary>
        /// Posts a notice only for events with at least one story modifier. The message id is MDBId
        /// * 100 + 0, for example 1200 for event 12. The {BOLD} markers become the messenger's bold
        /// font markup.
        /// </summary>
        void AddEventStartedNotification(StoryEvent _event, bool _notifyMessenger)
        {
            if (_event != null && _event.StoryModifiers != null && _event.StoryModifiers.Count > 0)
            {
                string sContent = _event.LocalizedStartNotification
                    .Replace("{BOLD}", "[f=MsgrMessageBold]")
                    .Replace("{/BOLD}", "[/f]");

                EventInfoMessage message = new EventInfoMessage
                {
                    Id = _event.MDBId * 100 + 0,
                    Headline = _event.LocalizedEventHeadline,
                    Content = sContent,
                    SendTime = _event.StartDate,
                    ViewType = EMessageViewType.NewsInfo,
                };

                m_StoryChannel.AddMessage(message, _notifyMessenger);
            }
        }

        /// <summary>
        /// Same rule as the start notice, but with id MDBId * 100 + 1 (1201 for event 12), the end
        /// text and the event's EndDate as send time.
        /// </summary>
        void AddEventEndedNotification(StoryEvent _event, bool _notifyMessenger)
        {
            if (_event != null && _event.StoryModifiers != null && _event.StoryModifiers.Count > 0)
            {
                string sContent = _event.LocalizedEndNotification
                    .Replace("{BOLD}", "[f=MsgrMessageBold]")
                    .Replace("{/BOLD}", "[/f]");

                EventInfoMessage message = new EventInfoMessage
                {
                    Id = _event.MDBId * 100 + 1,
                    Headline = _event.LocalizedEventHeadline,
                    Content = sContent,
                    SendTime = _event.EndDate,
                    ViewType = EMessageViewType.NewsInfo,
                };

                m_StoryChannel.AddMessage(message, _notifyMessenger);
            }
        }

        /// <summary>
        /// Records the clip for later read and date refreshes, then posts it. The message id is
        /// EventMDBId * 100 + 1 + ClipMDBId; for example, event 12 with clip 3 gives 1204.
        /// </summary>
        void AddNewsClip(NewsClip _clip, bool _notifyMessenger)
        {
            m_aAddedClips.Add(_clip);

            if (m_dReadClips == null)
                UpdateReadStatus();

            // The read state comes from m_dReadClips as it is right now; UpdateReadStatus changes
            // IsRead later only on the clip object.
            _clip.IsRead = m_dReadClips.ContainsKey(_clip.EventMDBId) && m_dReadClips[_clip.EventMDBId].Contains(_clip.ClipMDBId);

            string sContent = _clip.LocalizedHeadline
                .Replace("{BOLD}", "[f=MsgrMessageBold]")
                .Replace("{/BOLD}", "[/f]");

            // The read flag is copied into ReadStatus here, when the message is created.
            StoryMessage message = new StoryMessage
            {
                Id = _clip.EventMDBId * 100 + 1 + _clip.ClipMDBId,
                Headline = _clip.Event.LocalizedEventHeadline,
                Content = sContent,
                ReadStatus = _clip.IsRead ? EMessageReadStatus.Read : EMessageReadStatus.Unread,
                LinkData = new StoryMessageLinkData(_clip),
                SendTime = _clip.SentTime,
                SenderName = _clip.NewsRoom.ToString(),
                ViewType = EMessageViewType.StoryEvent,
            };

            m_StoryChannel.AddMessage(message, _notifyMessenger);
        }

        /// <summary>
        /// Sends one request for all ids and deserializes the returned dictionary of localized
        /// texts. When the result stream is null the callback is never called, so the work in it
        /// does not happen.
        /// </summary>
        private static void SetStoryEventLocas(int[] _eventMDIds, Action<Dictionary<string, string>> _callback = null)
        {
            if (Version.UseOldVersion)
            {
                SetStoryEventLocas_deprecated(_eventMDIds, _callback);
                return;
            }

            // The first delegate starts the request and the second finishes it when DataManager
            // completes the call.
            DataManager.GameStateCommand(
                delegate(AsyncCallback _cb) { DataManager.GameStateChannel.BeginStoryEventLocaDescriptionTitleGet(_eventMDIds, _cb, null); },
                delegate(IAsyncResult _ar)
                {
                    SimulationShared.SimResultWithDictionaryStringString _loca =
                        new SimulationShared.SimResultWithDictionaryStringString();

                    var commandResult = DataManager.GameStateChannel.EndStoryEventLocaDescriptionTitleGet(_ar);

                    if (commandResult.m_aResultStream != null)
                    {
                        using (BinaryReader _m = new BinaryReader(new MemoryStream(commandResult.m_aResultStream)))
                        {
                            _loca.Deserialize(_m);
                            if (_callback != null)
                                _callback(_loca.TagLoca);
                        }
                    }
                });
        }

        /// <summary>
        /// Wraps the single id in a one-element array. Unlike the array overload, it does not check
        /// the result stream for null before reading it.
        /// </summary>
        private static void SetStoryEventLocas(int _eventMDId, Action<Dictionary<string, string>> _callback = null)
        {
            if (Version.UseOldVersion)
            {
                SetStoryEventLocas_deprecated(_eventMDId, _callback);
                return;
            }

            DataManager.GameStateCommand(
                delegate(AsyncCallback _cb)
                {
                    DataManager.GameStateChannel.BeginStoryEventLocaDescriptionTitleGet(new int[] {_eventMDId}, _cb, null);
                },
                delegate(IAsyncResult _ar)
                {
                    SimulationShared.SimResultWithDictionaryStringString _loca =
                        new SimulationShared.SimResultWithDictionaryStringString();

                    var commandResult = DataManager.GameStateChannel.EndStoryEventLocaDescriptionTitleGet(_ar);

                    using (BinaryReader _m = new BinaryReader(new MemoryStream(commandResult.m_aResultStream)))
                    {
                        _loca.Deserialize(_m);
                        if (_callback != null)
                            _callback(_loca.TagLoca);
                    }
                });
        }


        /// <summary>
        /// Fetches the localized text of one clip of one event and passes the deserialized
        /// dictionary to the callback, which may be null.
        /// </summary>
        public static void GetNewsClipTextLocas(int _eventMDBid, int _clipMDId, Action<Dictionary<string, string>> _callback)
        {
            if (Version.UseOldVersion)
            {
                GetNewsClipTextLocas_deprecated(_eventMDBid, _clipMDId, _callback);
                return;
            }

            DataManager.GameStateCommand(
                delegate(AsyncCallback _cb) { DataManager.GameStateChannel.BeginStoryEventLocaNewsClipTextGet(_eventMDBid, _clipMDId, _cb, null); },
                delegate(IAsyncResult _ar)
                {
                    SimulationShared.SimResultWithDictionaryStringString _loca =
                        new SimulationShared.SimResultWithDictionaryStringString();

                    GameStateServer.CommandResultByteArray commandResult = DataManager.GameStateChannel.EndStoryEventLocaNewsClipTextGet(_ar);

                    using (BinaryReader _m = new BinaryReader(new MemoryStream(commandResult.m_aResultStream)))
                    {
                        _loca.Deserialize(_m);
                        if (_callback != null)
                            _callback(_loca.TagLoca);
                    }
                });
        }

        /// <summary>
        /// Maps each listed anchor value to a fixed display name and every other value to a
        /// fallback name.
        /// </summary>
        public static string GetNewsAnchorName(GameStaticData.ENewsAnchor _anchor)
        {
            switch (_anchor)
            {
            case GameStaticData.ENewsAnchor.SarahSummers:
                return "Sarah Summers";
            case GameStaticData.ENewsAnchor.FrankDMarshal:
                return "Frank D. Marshal";
            case GameStaticData.ENewsAnchor.BernhardtHearst:
                return "Bernhardt Hearst";
            case GameStaticData.ENewsAnchor.NDPNDNZ:
                return "ND.PN.DNZ";
            case GameStaticData.ENewsAnchor.ThomasPHalfman:
                return "Thomas P. Halfman";
            case GameStaticData.ENewsAnchor.MarthaLedbetter:
                return "Martha Ledbetter";
            case GameStaticData.ENewsAnchor.KirkRLennardt:
                return "Kirk R. Lennardt";
            case GameStaticData.ENewsAnchor.GinaWilcox:
                return "Gina Wilcox";
            default:
                return "John Doe";
            }
        }

        /// <summary>
        /// Replaces each story placeholder only when the text contains it, and leaves {BOLD}
        /// markers for FormatNewsMessage or the messenger code to convert. POI, lost alliance,
        /// owner alliance and conquer time fall back to localized defaults or the current UTC time
        /// when the event has no value.
        /// </summary>
        public static string ParseMessage(string _sMessage, StoryEvent _storyEvent)
        {
            string parsedMessage = _sMessage;

            if (parsedMessage.Contains("{POI}"))
            {
                if (_storyEvent.MDPOIId > 0)
                {
                    // The point of interest is taken from static data by id and used as returned,
                    // so an id above 0 must exist there.
                    GameStaticData.MDPointOfInterest pointOfInterest = GameStaticData.MDMain.Instance.PointsOfInterestsStatic.GetById(_storyEvent.MDPOIId);
                    parsedMessage = parsedMessage.Replace("{POI}", "{BOLD}" + pointOfInterest.Name + "{/BOLD}");
                }
                else
                    parsedMessage = parsedMessage.Replace("{POI}", SyraLin.Localization.Localization.Translate("StoryEvent_DefaultPOI"));
            }

            if (parsedMessage.Contains("{LOST_ALLIANCE_NAME}"))
            {
                // The lost alliance name is inserted unescaped, while the owner alliance and
                // player names go through EscapeBBControlChars.
                if (!string.IsNullOrWhiteSpace(_storyEvent.AllianceLostName))
                    parsedMessage = parsedMessage.Replace("{LOST_ALLIANCE_NAME}", string.Format("{0}{1}{2}", "{BOLD}", _storyEvent.AllianceLostName, "{/BOLD}"));
                else
                    parsedMessage = parsedMessage.Replace("{LOST_ALLIANCE_NAME}", SyraLin.Localization.Localization.Translate("StoryEvent_DefaultLostAlliance"));
            }

            if (parsedMessage.Contains("{CONQUER_TIME}"))
            {
                // DateTime.MinValue marks an unset conquer date, so the current UTC time is shown
                // in its place.
                if (_storyEvent.ConquerDate > DateTime.MinValue)
                    parsedMessage = parsedMessage.Replace("{CONQUER_TIME}", global::Frontend.UI.Util.Time.FormatDateTimeNews(_storyEvent.ConquerDate));
                else
                    parsedMessage = parsedMessage.Replace("{CONQUER_TIME}", global::Frontend.UI.Util.Time.FormatDateTimeNews(DateTime.UtcNow));
            }

            if (parsedMessage.Contains("{OWNER_ALLIANCE_NAME}"))
            {
                if (!string.IsNullOrWhiteSpace(_storyEvent.AllianceOwnerName))
                    parsedMessage = parsedMessage.Replace("{OWNER_ALLIANCE_NAME}", string.Format("{0}{1}{2}", "{BOLD}", LabelProxy.EscapeBBControlChars(_storyEvent.AllianceOwnerName), "{/BOLD}"));
                else
                    parsedMessage = parsedMessage.Replace("{OWNER_ALLIANCE_NAME}", SyraLin.Localization.Localization.Translate("StoryEvent_DefaultOwnerAlliance"));
            }

            // Without a player the {OWN_PLAYER_NAME} placeholder is left in the text.
            if (DataManager.OwnPlayer != null)
            {
                parsedMessage = parsedMessage.Replace("{OWN_PLAYER_NAME}", string.Format("{0}{1}{2}", "{BOLD}", LabelProxy.EscapeBBControlChars(DataManager.OwnPlayer.Name), "{/BOLD}"));
            }

            return parsedMessage;
        }

        /// <summary>
        /// Uses the news clip font instead of the messenger font, for example "{BOLD}x{/BOLD}"
        /// becomes "[f=NewsClipKBLBold]x[/f]".
        /// </summary>
        public static string FormatNewsMessage(string _sText)
        {
            return _sText
                .Replace("{BOLD}", "[f=NewsClipKBLBold]")
                .Replace("{/BOLD}", "[/f]");
        }

        /// <summary>
        /// Moves the subscription to DataManager's current player when the player object has
        /// changed, so later changes come from the new object.
        /// </summary>
        void OnPlayerChanged(ChangeReason reason)
        {
            if (m_OwnPlayer != null && DataManager.OwnPlayer != null && m_OwnPlayer != DataManager.OwnPlayer)
            {
                m_OwnPlayer.OnChange -= OnPlayerChanged;
                m_OwnPlayer = DataManager.OwnPlayer;
                m_OwnPlayer.OnChange += OnPlayerChanged;
            }

            if (m_dReadClips == null)
                UpdateReadStatus();
        }

        /// <summary>
        /// Called every UI tick. The clip threshold is checked first, then the event threshold,
        /// then whether the active event has reached its EndStep.
        /// </summary>
        public void OnUIUpdateTick()
        {
            long iCurrentServerStep = DataManager.GetCurrentServerStep();

            // Are there new clips to add?
            if (iCurrentServerStep >= m_iNextClipChangeStep)
                UpdateClipsOfCurrentEvent();

            // Are there new story event to set?
            if (iCurrentServerStep >= m_iNextEventChangeStep)
                UpdateEvents();

            // The end test uses >= so it matches the exclusive EndStep used in
            // TrySetCurrentStoryEvent.
            if (m_ActiveStoryEvent != null && iCurrentServerStep >= m_ActiveStoryEvent.EndStep)
            {
                // Notification
                AddEventEndedNotification(m_ActiveStoryEvent, true);

                // Clear timeline
                m_iNextClipChangeStep = long.MaxValue;
                // Only the clip queue is cleared. The event queue and its threshold remain, so the
                // next event still starts on time.
                m_qNextClipsOfCurrentEvent.Clear();

                // Null active event
                m_ActiveStoryEvent = null;

                // Listeners see a null ActiveStoryEvent from here until the next event is set.
                if (StoryEventChanged != null)
                    StoryEventChanged();
            }
        }

        /// <summary>
        /// When new playerstoryevents are available:
        /// watch in which view we are, if we're in combat during one of the first tutorial achievements save the event
        /// in DeferredStoryEvent and hook to view changed event. Otherwise switch directly to the news view with the first news clip.
        /// Additionally slide out the messenger window if it is open.
        /// </summary>
        void OnPlayerStoryEventListChanged(ChangeReason _reason)
        {
            if (Version.UseOldVersion)
            {
                OnPlayerStoryEventListChanged_deprecated(_reason);
                return;
            }

            // Handles only the first player event not yet present in m_dReadClips, then stops; a
            // later change notification picks up the next one.
            foreach (GameState.IPlayerStoryEvent el in m_IPlayerStoryEventListHelper.AllStoryEvents)
            {
                if (!m_dReadClips.ContainsKey(el.StoryEventMDId))
                {
                    // The empty entry marks the event as handled before any text arrives, so
                    // repeated notifications do not open the news view twice.
                    m_dReadClips.Add(el.StoryEventMDId, new List<int>());
                    StoryEvent storyEvent = new StoryEvent(el);

                    // add news clip of story event to messenger channel
                    SetStoryEventLocas(storyEvent.MDBId,
                        delegate(Dictionary<string, string> _loca)
                        {
                            storyEvent.Translate(_loca);
                            if (storyEvent.NewsClips != null && storyEvent.NewsClips.Count > 0)
                            {
                                AddNewsClip(storyEvent.NewsClips.First(), false);
                            }
                        });

                    Application app = Application.Instance;
                    // Checked right after building the wrapper, so it depends only on the clips
                    // the StoryEvent constructor creates.
                    bool bHasClip = storyEvent.NewsClips != null && storyEvent.NewsClips.Count > 0;

                    if (app.CurrentViewType == Frontend.View.EViewType.Combat)
                    {
                        if (Achievements.AchievementController.Instance.CurrentActiveAchievement != null)
                        {
                            if (((Achievements.AchievementController.Instance.CurrentActiveAchievement.MDGAvm.Id == GameStaticData.EAchievement.TutDefeatFirstNPC) || 
                                (Achievements.AchievementController.Instance.CurrentActiveAchievement.MDGAvm.Id == GameStaticData.EAchievement.TutRefillCP)) && bHasClip)
                            {                            
                                // The view switch is postponed. SwitchToNewsRoomOnViewChanged runs
                                // on the next view change and removes itself.
                                m_DeferredStoryEvent = storyEvent;
                                app.ViewChanged += SwitchToNewsRoomOnViewChanged;

                                if (app.Messenger.IsOpen)
                                {
                                    app.MainUI.SlideOutMessengerWindow();        
                                }
                                // The return also skips the slide-out and break below, after doing
                                // the slide-out itself.
                                return;
                            }
                        }
                        // Opening the news view uses NewsClips[0] right away. It does not wait for
                        // translation, and it is skipped when the event has no clip.
                        if (bHasClip)
                            app.SwitchToView(Frontend.View.EViewType.News, new View.NewsViewParameter(
                                storyEvent.NewsClips[0], Frontend.View.EViewType.Region, app.RegionView.Parameter));                        
                    }
                    else if (bHasClip)
                    {
                        app.SwitchToView(Frontend.View.EViewType.News, new View.NewsViewParameter(
                            storyEvent.NewsClips[0], app.CurrentViewType, app.CurrentView.Parameter));
                    }

                    // Runs after any view switch, or when there is no clip and no view change.
                    if (app.Messenger.IsOpen)
                        app.MainUI.SlideOutMessengerWindow();

                    // At most one new event is handled per notification.
                    break;
                }
            }
        }

        void OnStoryEventsChanged(ChangeReason _reason)
        {
            // Processes only events not seen before, because UpdateEventsWithClips checks
            // m_aAllStoryEvents.
            UpdateEventsWithClips();
        }

        void OnSingleStoryEventChanged(ChangeReason _reason)
        {
            // Picks the active event again and rebuilds the queues without posting any message.
            TrySetCurrentStoryEvent();
            SetStoryTimeline();
        }

        void OnServerInfoChanged(ChangeReason _reason)
        {
            // Every clip posted so far recomputes its sent date through SetSentDate.
            foreach (NewsClip clip in m_aAddedClips)
                clip.SetSentDate();
        }

        /// <summary>
        /// Runs on the first view change after a deferral. In the region view it closes an open
        /// context menu, then unsubscribes so it runs only once.
        /// </summary>
        void SwitchToNewsRoomOnViewChanged(object sender, EventArgs e)
        {
            if (Version.UseOldVersion)
            {
                SwitchToNewsRoomOnViewChanged_deprecated(sender, e);
                return;
            }

            Application app = Application.Instance;

            //in the region view, close Context Window
            if (app.CurrentViewType == Frontend.View.EViewType.Region)
            {
                if (app.RegionView.UI.ContextMenuWindow.IsOpen)
                {
                    app.RegionView.UI.ContextMenuWindow.Close();
                }
            }
          
            app.ViewChanged -= SwitchToNewsRoomOnViewChanged;
        }

        /// <summary>
        /// Calls data manager command that sets the new clips as read
        /// </summary>
        public void SetStoryEventNewsClipRead(NewsClip _clip, Action<SimulationShared.ESimulationErrorCode> _callback = null)
        {
            if (Version.UseOldVersion)
            {
                SetStoryEventNewsClipRead_deprecated(_clip, _callback);
                return;
            }

            // An already read clip does nothing and never calls the callback.
            if (!_clip.IsRead)
            {
                DataManager.GameStateCommand(
                    delegate(AsyncCallback _cb) { DataManager.GameStateChannel.BeginPlayerSetStoryEventNewsClipRead(_clip.EventMDBId, _clip.ClipMDBId, _cb, null); },
                    delegate(IAsyncResult _ar)
                    {
                        SimulationShared.ESimulationErrorCode _result =
                            (SimulationShared.ESimulationErrorCode) DataManager.GameStateChannel.EndPlayerSetStoryEventNewsClipRead(_ar);

                        if (_callback != null)
                            _callback(_result);
                    });
                // Set right after the request starts, without waiting for the server, and the
                // channel's unread count drops at once. The callback receives the server's error
                // code later; m_dReadClips is not updated here.
                _clip.IsRead = true;
                m_StoryChannel.DecreaseUnreadCounter();
            }
        }

        /// <summary>
        /// Same flow as UpdateEventsWithClips, but events are ordered before filtering, player
        /// events are appended unchecked, and the combined past list is not sorted again.
        /// </summary>
        void UpdateEventsWithClips_deprecated()
        {
            long iCurrentServerStep = DataManager.GetCurrentServerStep();

            List<StoryEvent> pastStoryEvents = new List<StoryEvent>();

            foreach (GameState.IStoryEvent el in m_IStoryEventHelper.AllStoryEvents.OrderBy(e => e.StartStep))
            {
                if (!m_aAllStoryEvents.Contains(el))
                {
                    m_aAllStoryEvents.Add(el);
                    el.OnChange += OnSingleStoryEventChanged;

                    StoryEvent nextEvent = new StoryEvent(el);

                    if (iCurrentServerStep > el.EndStep && DataManager.OwnPlayer != null)
                    {
                        DateTime creationDate = DateTime.FromBinary(DataManager.OwnPlayer.CreationDate);

                        if (nextEvent.Priority >= DataManager.World.WorldConfig.StoryEventPriorityFilter || nextEvent.EndDate > creationDate)
                            pastStoryEvents.Add(nextEvent);
                    }
                }
            }

            foreach (GameState.IPlayerStoryEvent playerEvent in m_IPlayerStoryEventListHelper.AllStoryEvents)
                pastStoryEvents.Add(new StoryEvent(playerEvent));

            if (pastStoryEvents.Count > 0)
            {
                SetStoryEventLocas(pastStoryEvents.Select(e => e.MDBId).ToArray(),
                    delegate(Dictionary<string, string> _loca)
                    {
                        foreach (StoryEvent pastEvent in pastStoryEvents)
                        {
                            pastEvent.Translate(_loca);

                            AddEventStartedNotification(pastEvent, false);

                            foreach (NewsClip clip in pastEvent.NewsClips)
                                AddNewsClip(clip, false);

                            AddEventEndedNotification(pastEvent, false);
                        }
                    });
            }

            if (TrySetCurrentStoryEvent())
                SetStoryEventLocas(m_ActiveStoryEvent.MDBId,
                    delegate(Dictionary<string, string> _loca)
                    {
                        m_ActiveStoryEvent.Translate(_loca);

                        AddEventStartedNotification(m_ActiveStoryEvent, false);

                        foreach (NewsClip clip in m_ActiveStoryEvent.NewsClips)
                        {
                            if (iCurrentServerStep >= clip.StartStep)
                                AddNewsClip(clip, false);
                        }
                    });

            SetStoryTimeline();
        }

        /// <summary>
        /// Same selection rule as TrySetCurrentStoryEvent, with StartStep inclusive and EndStep
        /// exclusive.
        /// </summary>
        bool TrySetCurrentStoryEvent_deprecated()
        {
            long iCurrentServerStep = DataManager.GetCurrentServerStep();

            if (m_ActiveStoryEvent == null || iCurrentServerStep < m_ActiveStoryEvent.EndStep)
            {
                m_ActiveStoryEvent = null;

                foreach (GameState.IStoryEvent el in m_IStoryEventHelper.AllStoryEvents.OrderBy(e => e.StartStep))
                {
                    StoryEvent storyEvent = new StoryEvent(el);

                    if (iCurrentServerStep >= el.StartStep && iCurrentServerStep < el.EndStep)
                    {
                        m_ActiveStoryEvent = storyEvent;
                        break;
                    }
                }

                if (StoryEventChanged != null)
                    StoryEventChanged();
            }

            return m_ActiveStoryEvent != null;
        }

        /// <summary>
        /// Same queue building as SetStoryTimeline: active clips with StartStep at or after the
        /// current step, and events starting strictly later.
        /// </summary>
        void SetStoryTimeline_deprecated()
        {
            long iCurrentServerStep = DataManager.GetCurrentServerStep();

            m_qNextClipsOfCurrentEvent = new Queue<NewsClip>();
            m_qNextStoryEvents = new Queue<StoryEvent>();

            if (m_ActiveStoryEvent != null)
            {
                foreach (NewsClip clip in m_ActiveStoryEvent.NewsClips)
                {
                    if (iCurrentServerStep <= clip.StartStep)
                        m_qNextClipsOfCurrentEvent.Enqueue(clip);
                }
            }

            foreach (GameState.IStoryEvent el in m_IStoryEventHelper.AllStoryEvents.OrderBy(e => e.StartStep))
            {
                StoryEvent storyEvent = new StoryEvent(el);

                if (iCurrentServerStep < storyEvent.StartStep)
                    m_qNextStoryEvents.Enqueue(storyEvent);
            }

            if (m_qNextClipsOfCurrentEvent.Count > 0)
                m_iNextClipChangeStep = m_qNextClipsOfCurrentEvent.Peek().StartStep;
            else
                m_iNextClipChangeStep = long.MaxValue;

            if (m_qNextStoryEvents.Count > 0)
                m_iNextEventChangeStep = m_qNextStoryEvents.Peek().StartStep;
            else
                m_iNextEventChangeStep = long.MaxValue;
        }

        /// <summary>
        /// Same request as the array overload of SetStoryEventLocas, skipping the callback when no
        /// result stream is returned.
        /// </summary>
        private static void SetStoryEventLocas_deprecated(int[] _eventMDIds, Action<Dictionary<string, string>> _callback = null)
        {
            DataManager.GameStateCommand(
                delegate(AsyncCallback _cb) { DataManager.GameStateChannel.BeginStoryEventLocaDescriptionTitleGet(_eventMDIds, _cb, null); },
                delegate(IAsyncResult _ar)
                {
                    SimulationShared.SimResultWithDictionaryStringString _loca =
                        new SimulationShared.SimResultWithDictionaryStringString();

                    var commandResult = DataManager.GameStateChannel.EndStoryEventLocaDescriptionTitleGet(_ar);

                    if (commandResult.m_aResultStream != null)
                    {
                        using (BinaryReader _m = new BinaryReader(new MemoryStream(commandResult.m_aResultStream)))
                        {
                            _loca.Deserialize(_m);
                            if (_callback != null)
                                _callback(_loca.TagLoca);
                        }
                    }
                });
        }

        /// <summary>
        /// Same request as the single-id overload, with no null check on the result stream.
        /// </summary>
        private static void SetStoryEventLocas_deprecated(int _eventMDId, Action<Dictionary<string, string>> _callback = null)
        {
            DataManager.GameStateCommand(
                delegate(AsyncCallback _cb)
                {
                    DataManager.GameStateChannel.BeginStoryEventLocaDescriptionTitleGet(new int[] {_eventMDId}, _cb, null);
                },
                delegate(IAsyncResult _ar)
                {
                    SimulationShared.SimResultWithDictionaryStringString _loca =
                        new SimulationShared.SimResultWithDictionaryStringString();

                    var commandResult = DataManager.GameStateChannel.EndStoryEventLocaDescriptionTitleGet(_ar);

                    using (BinaryReader _m = new BinaryReader(new MemoryStream(commandResult.m_aResultStream)))
                    {
                        _loca.Deserialize(_m);
                        if (_callback != null)
                            _callback(_loca.TagLoca);
                    }
                });
        }

        /// <summary>
        /// Same single-clip text request as GetNewsClipTextLocas.
        /// </summary>
        public static void GetNewsClipTextLocas_deprecated(int _eventMDBid, int _clipMDId, Action<Dictionary<string, string>> _callback)
        {
            DataManager.GameStateCommand(
                delegate(AsyncCallback _cb) { DataManager.GameStateChannel.BeginStoryEventLocaNewsClipTextGet(_eventMDBid, _clipMDId, _cb, null); },
                delegate(IAsyncResult _ar)
                {
                    SimulationShared.SimResultWithDictionaryStringString _loca =
                        new SimulationShared.SimResultWithDictionaryStringString();

                    GameStateServer.CommandResultByteArray commandResult = DataManager.GameStateChannel.EndStoryEventLocaNewsClipTextGet(_ar);

                    using (BinaryReader _m = new BinaryReader(new MemoryStream(commandResult.m_aResultStream)))
                    {
                        _loca.Deserialize(_m);
                        if (_callback != null)
                            _callback(_loca.TagLoca);
                    }
                });
        }

        /// <summary>
        /// Makes the same choice as OnPlayerStoryEventListChanged with a flag. In the deferral
        /// case, the messenger slide-out and the break still run.
        /// </summary>
        void OnPlayerStoryEventListChanged_deprecated(ChangeReason _reason)
        {
            foreach (GameState.IPlayerStoryEvent el in m_IPlayerStoryEventListHelper.AllStoryEvents)
            {
                if (m_dReadClips.ContainsKey(el.StoryEventMDId))
                    continue;

                m_dReadClips.Add(el.StoryEventMDId, new List<int>());
                StoryEvent storyEvent = new StoryEvent(el);

                SetStoryEventLocas(storyEvent.MDBId,
                    delegate(Dictionary<string, string> _loca)
                    {
                        storyEvent.Translate(_loca);
                        if (storyEvent.NewsClips != null && storyEvent.NewsClips.Count > 0)
                            AddNewsClip(storyEvent.NewsClips.First(), false);
                    });

                Application app = Application.Instance;
                bool bHasClip = storyEvent.NewsClips != null && storyEvent.NewsClips.Count > 0;

                bool deferToViewChange = false;
                if (app.CurrentViewType == Frontend.View.EViewType.Combat)
                {
                    var activeAchievement = Achievements.AchievementController.Instance.CurrentActiveAchievement;
                    // Deferral requires combat, an active tutorial achievement of the two listed
                    // kinds, and at least one clip.
                    deferToViewChange = activeAchievement != null && bHasClip &&
                        (activeAchievement.MDGAvm.Id == GameStaticData.EAchievement.TutDefeatFirstNPC ||
                         activeAchievement.MDGAvm.Id == GameStaticData.EAchievement.TutRefillCP);
                }

                if (deferToViewChange)
                {
                    m_DeferredStoryEvent = storyEvent;
                    app.ViewChanged += SwitchToNewsRoomOnViewChanged;
                }
                else if (app.CurrentViewType == Frontend.View.EViewType.Combat)
                {
                    if (bHasClip)
                        app.SwitchToView(Frontend.View.EViewType.News, new View.NewsViewParameter(
                            storyEvent.NewsClips[0], Frontend.View.EViewType.Region, app.RegionView.Parameter));
                }
                else if (bHasClip)
                {
                    app.SwitchToView(Frontend.View.EViewType.News, new View.NewsViewParameter(
                        storyEvent.NewsClips[0], app.CurrentViewType, app.CurrentView.Parameter));
                }

                if (app.Messenger.IsOpen)
                    app.MainUI.SlideOutMessengerWindow();

                break;
            }
        }

        /// <summary>
        /// Only unsubscribes itself; no context window is closed here.
        /// </summary>
        void SwitchToNewsRoomOnViewChanged_deprecated(object sender, EventArgs e)
        {
            Application app = Application.Instance;
            app.ViewChanged -= SwitchToNewsRoomOnViewChanged;
        }

        /// <summary>
        /// Same local marking and unread counter decrease as SetStoryEventNewsClipRead, done before
        /// the server answers.
        /// </summary>
        public void SetStoryEventNewsClipRead_deprecated(NewsClip _clip, Action<SimulationShared.ESimulationErrorCode> _callback = null)
        {
            if (_clip.IsRead)
                return;

            DataManager.GameStateCommand(
                delegate(AsyncCallback _cb) { DataManager.GameStateChannel.BeginPlayerSetStoryEventNewsClipRead(_clip.EventMDBId, _clip.ClipMDBId, _cb, null); },
                delegate(IAsyncResult _ar)
                {
                    SimulationShared.ESimulationErrorCode _result =
                        (SimulationShared.ESimulationErrorCode) DataManager.GameStateChannel.EndPlayerSetStoryEventNewsClipRead(_ar);

                    if (_callback != null)
                        _callback(_result);
                });
            _clip.IsRead = true;
            m_StoryChannel.DecreaseUnreadCounter();
        }

        public List<GameStaticData.EUnitType> CurrentlyBuffedUnits_deprecated
        {
            get
            {
                List<GameStaticData.EUnitType> buffedUnits = new List<GameStaticData.EUnitType>();

                if (m_ActiveStoryEvent != null && m_ActiveStoryEvent.StoryModifiers != null)
                {
                    var unitModifiers = m_ActiveStoryEvent.StoryModifiers.Where(el => el.ModifierType == GameStaticData.EStoryModifierType.UnitBuff).ToList();

                    foreach (GameStaticData.MDStoryModifier modifier in unitModifiers)
                        buffedUnits.Add((modifier as GameStaticData.MDStoryUnitModifier).UnitType);
                }

                return buffedUnits;
            }
        }

        public List<GameStaticData.ETacticalWeapon> CurrentlyBuffedTacticalWeapons_deprecated
        {
            get
            {
                List<GameStaticData.ETacticalWeapon> buffedWeapons = new List<GameStaticData.ETacticalWeapon>();

                if (m_ActiveStoryEvent != null && m_ActiveStoryEvent.StoryModifiers != null)
                {
                    var weaponModifiers = m_ActiveStoryEvent.StoryModifiers.Where(el => el.ModifierType == GameStaticData.EStoryModifierType.TacticalWeaponBuff).ToList();

                    foreach (GameStaticData.MDStoryModifier modifier in weaponModifiers)
                        buffedWeapons.Add((modifier as GameStaticData.MDStoryTacticalWeaponModifier).TacticalWeapon);
                }

                return buffedWeapons;
            }
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
