/*
 * Builds one news clip of a story event from its static clip data. The clip's start step is the
 * event's start step plus the clip's offset, scaled by the event's speedup factor. The text keys
 * of the clip texts are copied into a list, and the push notification text is translated and
 * parsed against the event. The start step is then turned into a sent date, while the localized
 * headline and texts are left to be filled from outside.
 */
using System.Collections.Generic;
using SyraLin.Localization;

namespace Frontend.Data.Story
{
    public class NewsClip
    {
        public List<string> LocalizedClipTexts = null;
        public string LocalizedHeadline = "";

        private long m_iStartStep = 0;
        private GameStaticData.ENewsroom m_eNewsRoom = GameStaticData.ENewsroom.EReserved;
        private GameStaticData.ENewsAnchor m_eNewsAnchor = GameStaticData.ENewsAnchor.EReserved;
        private List<string> m_aClipTextKeys = null;
        private int m_iEventMDBId = 0;
        private int m_iClipMDBId = 0;
        private System.DateTime m_SentTime;
        private GameStaticData.MDNewsClip m_mdNewsClip = null;
        private string m_sPushNotificationText = null;
        
        public NewsClip(GameStaticData.MDNewsClip _clip, StoryEvent _storyEvent, long _iEventStartStep)
        {
			m_mdNewsClip = _clip;
            // Offset hours become seconds times the speedup factor, cast down to long; e.g. 2
            // hours at a factor of 0.5 gives 3600, which is then added to the event start step.
            long iOffstep = (long)(_clip.OffsetHours * DataManager.SECONDS_PER_HOUR * _storyEvent.SpeedupFactor);
            m_iStartStep = _iEventStartStep + iOffstep;
			m_eNewsRoom = _clip.NewsRoom;
			m_eNewsAnchor = _clip.NewsAnchor;
			m_iEventMDBId = _storyEvent.MDBId;
			m_iClipMDBId = _clip.Id;
            
            //Init keys to make things faster
            m_aClipTextKeys = new List<string>();
			
			foreach (GameStaticData.MDNewsClipText mdText in _clip.NewsClipTexts)
            {
                m_aClipTextKeys.Add(mdText.Text);
            }
            
            
            Event = _storyEvent;

            m_sPushNotificationText = StoryManager.ParseMessage(Localization.DynamicTranslate(_clip.PushNotificationText), _storyEvent);
            // Runs last because it reads m_iStartStep, which is set above.
            SetSentDate();
        }

        public void SetSentDate()
        {
            try
            {
                m_SentTime = DataManager.GetDateTimeFromStep(m_iStartStep);
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // A start step that cannot be converted to a date falls back to the current UTC
                // time instead of failing construction.
                m_SentTime = System.DateTime.UtcNow;
            }
        }

        public long StartStep
		{
			get { return m_iStartStep; }
		}

        public GameStaticData.ENewsroom NewsRoom
		{
			get { return m_eNewsRoom; }
		}
		
		public GameStaticData.ENewsAnchor NewsAnchor
		{
			get { return m_eNewsAnchor; }
		}
		
		public List<string> ClipTextKeys
		{
			get { return m_aClipTextKeys; }
		}
		
		public int EventMDBId
		{
			get { return m_iEventMDBId; }
		}
		
		public int ClipMDBId
		{
			get { return m_iClipMDBId; }
		}
		
		public bool IsRead { get; set; }
		public StoryEvent Event { get; set; }
		
		public System.DateTime SentTime 
		{
			get { return m_SentTime; }
		}

        public GameStaticData.MDNewsClip MDClip
        {
            get { return m_mdNewsClip; }
        }

        public string PushNotificationText
        {
            get { return m_sPushNotificationText; }
        }
    }
}
