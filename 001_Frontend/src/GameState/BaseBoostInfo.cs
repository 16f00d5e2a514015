namespace GameState
{
    /// <summary>
    /// A base's defense boost (the capped boost resource) as taken at one server step.
    /// </summary>
    public class BaseBoostInfo
    {
        private SimulationShared.ResourceInfoCapped m_DefenseBoost;
        private long m_iStep;

        public BaseBoostInfo(SimulationShared.ResourceInfoCapped _defenseBoost, long _iStep)
        {
            m_DefenseBoost = _defenseBoost;
            m_iStep = _iStep;
        }

        /// <summary>
        /// The boost at the step the info was taken.
        /// </summary>
        public double DefenseBoost
        {
            get { return m_DefenseBoost.GetValue(m_iStep); }
        }

        /// <summary>
        /// The boost now, at the current server step.
        /// </summary>
        public double CurrentDefenseBoost
        {
            get { return m_DefenseBoost.GetValue(Frontend.Data.DataManager.GetCurrentServerStep()); }
        }
    }
}
