/*
 * Holds one story event built from server event state, from player event state, or from static
 * event data with explicit start and end steps. Each path ends in Init, which takes modifiers,
 * priority and duration from the static data, derives a speedup factor, creates the event's news
 * clips and converts its steps into start and end dates. Translate runs afterwards with a
 * dictionary of localized templates and fills the headline, clip headlines and start and end
 * notifications, inserting a unit name or day count for events 1 and 2.
 */
using System.Collections.Generic;
using System.Linq;
using SyraLin.Localization;

namespace Frontend.Data.Story
{
    public class StoryEvent
	{
		private long m_iStartStep = 0;
		private long m_iEndStep = 0;
        private string m_sAllianceLostName = null;
        private System.DateTime m_ConquerDate;
        private string m_sAllianceOwnerName = null;
        private int m_iMDPOIId = 0;
        private byte m_iPriority = 0;
		private long m_iDurationSeconds = 0;
        private List<NewsClip> m_aNewsClips = null;
        private int m_iMDBId = 1;
        /// <summary>
        /// Stays 1.0 unless Init finds the event's step span shorter than its configured duration;
        /// news clips use it to shrink their offsets.
        /// </summary>
        private double m_fSpeedupFactor = 1.0f;
        private List<GameStaticData.MDStoryModifier> m_aMDStoryModifiers = null;
        private GameStaticData.MDStoryEvent m_mdStoryEvent = null;

        private System.DateTime m_StartTime;
        private System.DateTime m_EndTime;
        public string LocalizedStartNotification = "";
        public string LocalizedEndNotification = "";
        public string LocalizedEventHeadline = "";

        public StoryEvent(GameState.IStoryEvent _storyEvent)
        {
            m_iStartStep = _storyEvent.StartStep;
            m_iEndStep = _storyEvent.EndStep;
            m_iMDBId = _storyEvent.IdMDStoryEvent;
            m_sAllianceLostName = _storyEvent.AllianceLostName;
            m_ConquerDate = _storyEvent.ConquerDate;
            m_sAllianceOwnerName = _storyEvent.AllianceOwnerName;
            m_iMDPOIId = _storyEvent.MDPOIId;

            GameStaticData.MDStoryEvent mdStoryEvent = GameStaticData.MDMain.Instance.StoryEvents.GetById(m_iMDBId);
            Init(mdStoryEvent);  
        }

        public StoryEvent(GameState.IPlayerStoryEvent _playerStoryEvent)
        {
            // Only the start step is set here, so the end step stays 0 for events built from
            // player state.
            m_iMDBId = _playerStoryEvent.StoryEventMDId;

            m_iMDPOIId = _playerStoryEvent.POIMDId;
            m_sAllianceOwnerName = _playerStoryEvent.AllianceNamePlayer;
            m_iStartStep =  _playerStoryEvent.StartStep;

			GameStaticData.MDStoryEvent mdStoryEvent = GameStaticData.MDMain.Instance.StoryEvents.GetById(m_iMDBId);
            Init(mdStoryEvent);
        }
		
        public StoryEvent(GameStaticData.MDStoryEvent _mdStoryEvent, long _iStartStep, long _iEndStep)
        {
            m_iStartStep = _iStartStep;
            m_iEndStep = _iEndStep;
            m_iMDBId = _mdStoryEvent.Id;

            Init(_mdStoryEvent);
        }
		
		/// <summary>
		/// Must run after the start and end steps are set, since duration, speedup and every clip
		/// start step derive from them.
		/// </summary>
		private void Init(GameStaticData.MDStoryEvent _mdStoryEvent)
        {
            if(_mdStoryEvent != null)
			{
                m_aMDStoryModifiers = _mdStoryEvent.Modifiers;
                m_iPriority = _mdStoryEvent.Priority;
				// Holds the raw step difference between end and start, with no step-to-second
				// conversion.
				m_iDurationSeconds = m_iEndStep - m_iStartStep;
                m_mdStoryEvent = _mdStoryEvent;

                long iMaxSteps = DataManager.GetStepsForSeconds((long)(_mdStoryEvent.DurationDays * 86400));

                // The factor only shrinks: e.g. a span of 43200 steps against a maximum of 86400
                // gives 0.5, halving every clip offset, while a span at or above the maximum, or
                // an end step not after the start, keeps 1.0.
                if(m_iEndStep > m_iStartStep && (m_iEndStep - m_iStartStep) < iMaxSteps)
                {
                    m_fSpeedupFactor = (m_iEndStep - m_iStartStep) / (double)iMaxSteps;
                }

                // Clips are built after the speedup factor is set because each NewsClip
                // constructor reads SpeedupFactor and MDBId from this instance.
                m_aNewsClips = new List<NewsClip>();

                foreach (GameStaticData.MDNewsClip clip in _mdStoryEvent.NewsClips)
				{
					m_aNewsClips.Add(new NewsClip(clip, this, m_iStartStep));
				}

                SetStartDate();
                SetEndDate();
			}
			else
			{
				// Null static data stops construction with an exception naming the event id.
				throw new System.Exception(string.Format("Error loading story event {0}", m_iMDBId));
			}
        }
		
		/// <summary>
		/// Does nothing unless static data is loaded and the dictionary is non-empty; each template
		/// is optional, and a missing key leaves the matching localized field unchanged.
		/// </summary>
		public void Translate(Dictionary<string, string> _dLocas )
        {

            if (m_mdStoryEvent != null && _dLocas != null && _dLocas.Count > 0)
            {
                string strToTranslate;
                if (_dLocas.TryGetValue(m_mdStoryEvent.EventName, out strToTranslate))
                {
                    LocalizedEventHeadline = StoryManager.ParseMessage(strToTranslate, this);
                }

                string strToTranslateClipHeadline;

                foreach (NewsClip clip in m_aNewsClips)
                {
                    if (_dLocas.TryGetValue(clip.MDClip.HeadlineText, out strToTranslateClipHeadline))
                    {
                        clip.LocalizedHeadline = StoryManager.ParseMessage(strToTranslateClipHeadline, this);
                    }
                }

                string strEventStarted;
                if (_dLocas.TryGetValue(m_mdStoryEvent.EventStartedNotification, out strEventStarted))
                {
                    int iNumDays;
                    // Event 1 gets the buffed unit's name and the duration in whole days, event 2
                    // only the days, and any other event the template as is; the division
                    // truncates, so a duration worth one and a half days gives 1.
                    switch (MDBId)
                    {
                        case 1:
                            // Expects at least one UnitBuff modifier that is an
                            // MDStoryUnitModifier; only the first is used, and with none, indexing
                            // the empty list throws.
                            List<GameStaticData.MDStoryModifier> aStoryModifiers = StoryModifiers.Where(el => el.ModifierType == GameStaticData.EStoryModifierType.UnitBuff).ToList();
                            GameStaticData.MDUnit mdUnitToBuff = GameStaticData.MDMain.Instance.Units.GetByKey((aStoryModifiers[0] as GameStaticData.MDStoryUnitModifier).UnitType);
                            string strUnitname = Localization.DynamicTranslate(mdUnitToBuff.Visuals.DisplayName);
                            iNumDays = (int)(DurationSeconds / DataManager.SECONDS_PER_DAY);
                            LocalizedStartNotification = StringFormat(strEventStarted, strUnitname, iNumDays);
                            break;
                        case 2:
                            iNumDays = (int)(DurationSeconds / DataManager.SECONDS_PER_DAY);
                            LocalizedStartNotification = StringFormat(strEventStarted, iNumDays);
                            break;
                        default:
                            LocalizedStartNotification = strEventStarted;
                            break;
                    }

                    // Parsing runs after formatting, so placeholders that ParseMessage handles are
                    // resolved in the already formatted text.
                    LocalizedStartNotification = StoryManager.ParseMessage(LocalizedStartNotification, this);
                }

                string strEventEnded;
                if (_dLocas.TryGetValue(m_mdStoryEvent.EventEndedNotification, out strEventEnded))
                {
                    // The end notification of event 1 takes only the unit name, found the same way
                    // as for the start notification.
                    if (MDBId == 1)
                    {
                        List<GameStaticData.MDStoryModifier> aStoryModifiers = StoryModifiers.Where(el => el.ModifierType == GameStaticData.EStoryModifierType.UnitBuff).ToList();
                        GameStaticData.MDUnit mdUnitToBuff = GameStaticData.MDMain.Instance.Units.GetByKey((aStoryModifiers[0] as GameStaticData.MDStoryUnitModifier).UnitType);
                        string strUnitname = Localization.DynamicTranslate(mdUnitToBuff.Visuals.DisplayName);
                        LocalizedEndNotification = StringFormat(strEventEnded, strUnitname);
                    }
                    else
                    {
                        LocalizedEndNotification = strEventEnded;
                    }

                    LocalizedEndNotification = StoryManager.ParseMessage(LocalizedEndNotification, this);
                }
            }
		}
		
        /// <summary>
        /// Rethrows a FormatException with the template, argument count and arguments in the
        /// message, so a translation whose placeholders don't match its arguments can be traced.
        /// </summary>
        private string StringFormat(string _str, params object[] _params)
        {
            try
            {
                return string.Format(_str, _params);
            }
            catch(System.FormatException ex)
            {
                throw new System.Exception(string.Format("TranslateFormatException: String:'{0}' ParameterCount:{1} Parameters:{2}",_str, _params.Length, string.Join(",",_params)), ex);
            }
        }
        
        /// <summary>
        /// The start date is the server's start date plus the seconds that the steps since the
        /// server start step take; a result outside the DateTime range makes AddSeconds throw and
        /// falls back to the current UTC time.
        /// </summary>
        public void SetStartDate()
        {
            try
            {
                System.DateTime startDate = DataManager.World.ServerInfo.StartDate;
                long iSeconds = DataManager.GetSecondsForSteps(m_iStartStep - DataManager.World.ServerInfo.StartStep);
                m_StartTime = startDate.AddSeconds(iSeconds);
            }
            catch (System.ArgumentOutOfRangeException)
            {
                m_StartTime = System.DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Same computation as SetStartDate, from the end step, with the same UTC fallback.
        /// </summary>
        public void SetEndDate()
        {
            try
            {
                System.DateTime startDate = DataManager.World.ServerInfo.StartDate;
                long iSeconds = DataManager.GetSecondsForSteps(m_iEndStep - DataManager.World.ServerInfo.StartStep);
                m_EndTime = startDate.AddSeconds(iSeconds);
            }
            catch (System.ArgumentOutOfRangeException)
            {
                m_EndTime = System.DateTime.UtcNow;
            }
        }

        public System.DateTime StartDate 
		{
			get { return m_StartTime; }
		}

        public System.DateTime EndDate 
		{
			get { return m_EndTime; }
		}

        public long StartStep
		{
			get { return m_iStartStep; }
		}

        public long EndStep
		{
			get { return m_iEndStep; }
		}
		
		public byte Priority
		{
			get { return m_iPriority; }
		}
		
		public double SpeedupFactor
		{
			get { return m_fSpeedupFactor; }
		}
		
		public List<NewsClip> NewsClips
		{
			get { return m_aNewsClips; }
		}
		
        /// <summary>
        /// Returns the step span computed in Init, which the day counts in Translate divide by the
        /// seconds per day.
        /// </summary>
        public long DurationSeconds 
		{
			get { return m_iDurationSeconds; }
		}
		
		public int MDBId
		{
			get { return m_iMDBId; }
		}

        public string AllianceLostName
        {
            get { return m_sAllianceLostName; }
        }

        public System.DateTime ConquerDate
        {
            get { return m_ConquerDate; }
        }

        public string AllianceOwnerName
        {
            get { return m_sAllianceOwnerName; }
        }

        public int MDPOIId
        {
            get { return m_iMDPOIId; }
        }

        public List<GameStaticData.MDStoryModifier> StoryModifiers
		{
			get { return m_aMDStoryModifiers; }
		}

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
