namespace Frontend.DataExtensions
{
    /// <summary>
    /// Alliance relation values as byte constants (the diplomacy window switches on the raw byte);
    /// they match EAllianceRelation.
    /// </summary>
    public static class AllianceHelpers
    {
        public static class EALLIANCE_RELATION
        {
            public const byte EAR_NEUTRAL = (byte)EAllianceRelation.None;
            public const byte EAR_ALLIED = (byte)EAllianceRelation.Allied;
            public const byte EAR_NAP = (byte)EAllianceRelation.NAP;
            public const byte EAR_HOSTILE = (byte)EAllianceRelation.Enemy;
        }
    }
}
