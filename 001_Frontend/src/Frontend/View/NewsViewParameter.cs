/*
 * Carries the news clip to show, together with the view type and parameter active before it, which
 * are exposed through read-only properties.
 */
using Frontend.Data.Story;


namespace Frontend.View
{
    public class NewsViewParameter : ViewParameter
    {
        public Frontend.Data.Story.NewsClip Clip;

        private EViewType m_PreviousViewType;
        private ViewParameter m_PreviousViewActivationParameter;

        public NewsViewParameter(Frontend.Data.Story.NewsClip _clip, EViewType _ePreviousViewType, ViewParameter _previousViewParameter)
        {
            Clip = _clip;
            m_PreviousViewType = _ePreviousViewType;
            m_PreviousViewActivationParameter = _previousViewParameter;
        }

        /// <summary>
        /// Two parameters are equal when their clips compare equal with ==; the previous view and
        /// its parameter play no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            NewsViewParameter param = obj as NewsViewParameter;
            return param != null && param.Clip == Clip;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public EViewType PreviousViewType
        {
            get { return m_PreviousViewType; }
        }
        public ViewParameter PreviousViewActivationParameter
        {
            get { return m_PreviousViewActivationParameter; }
        }
    }
}
