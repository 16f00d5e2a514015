/*
 * Result codes of simulation requests, with Success at 0 and topic group comments. Every value
 * from -1 to 97 is used exactly once, so a new code needs a number not yet taken, such as 98.
 */
namespace SimulationShared
{
	public enum ESimulationErrorCode
	{
		Success = 0,

		/// <summary>
		/// The only negative code; it sits apart from the topic groups.
		/// </summary>
		Unhandled = -1,

		//Generic
		Fail = 1,
		InvalidArguments = 2,

		//Member
		DuplicateName = 3,
		InvalidName = 4,
		InsufficientRights = 5,

		//Alliance
		AllianceInvitationLimitExceeded = 6,
		AllianceMemberLimitExceeded = 7,
		AllianceWithoutAdmin = 8,
		DuplicateInvitation = 9,
    /// <summary>
    /// These alliance codes were given 19 and 22 to 24, so an entry's position in the source does
    /// not show its number.
    /// </summary>
    AllianceJoinConditionNotMet = 19,
    AllianceLeaderMayNotLeave = 22,
    AllianceRenameCooldownNotOver = 23,
    AllianceWithoutSecondCommander = 24,

		//User
		AnonymousPlayer = 10,
    InactivePlayer = 11,

		StringTooLong = 12,

		PlayerAlreadyInAlliance = 13,
		NoChange = 14,
		ProfanityDetected = 15,

    //Friend and Ignore
    RelationshipRequestAlreadyProcessed = 16,
    AlreadyInRelationship = 17, 
    RelationshipInvalid = 18,
    RelationshipNotEditable = 20,
    RelationshipWithSelf = 21,

    /// <summary>
    /// From here the numbers run on in source order, 25 up to 97.
    /// </summary>
    EntitlementInvalidOrUsed=25,
    ShopOfferExpired=26,
    ShopOfferWrongTitle=27,
    NotInAlliance=28,
    NotEnoughResources=29,
    SubCommandFailed=30,
    WorldAlreadyLive=31,
    ReceiptVerificationError=32,
    ReceiptDataMismatch=33,
    ReceiptUnknownProduct=34,
    NotAllowedForSubstitute=35,
    NotSameFaction=36,
    ShopOfferNotStarted = 37,
    NoStartSlot = 38,

    DuplicateAccountId = 39,
    
    //gameplay related
    InvalidPlayerId=40,
    InvalidAllianceId=41,
    InvalidReportGuid=42,
    InvalidAchievementId=43,
    InvalidAchievementState=44,
    BaseIsGhost=45,
    InvalidPosition=46,

    AttackerBusy=47,
    DefenderBusy=48,
    SenderBusy=49,
    ReceiverBusy=50,

    NewbieProtection=51,
    UserCantBuild=52,
    InsufficientProgressResource=53,
    BuildWorkersBusy=54,
    UpgradeLevelLimit=55,
    
    CombatInvalidState=56,
    CombatInvalidStep=57,
    CombatClientLagTooLarge=58,

    UserCantMove=59,

    UnitTypeMismatch=60,
    MaxTransporterArmySize=61,
    MaxArmySize=62,
    MaxOfATypeBuilt=63,
    HQCantUpgradeOtherBuildingsTooLow=64,
    UpgradeTechLevelTooLow=65,
    BuildingMissing=66,
    ResearchWorkersBusy=67,
    AttackerNoUnits=68,
    BuildingRequirementsNotMet=69,

    AllianceLeaderMayNotDemoteSelf=70,
    AllianceMemberInKickList=71,
    BaseUnderAttack=72,

    CantMoveBecauseOfCoolDown=73,
    CantMoveBaseThere=74,
    CantAttackSelf=75,
    InvalidTarget=76,

    InsufficientAmount=77,
    TooMuchTechPower=78,
    InvalidUnit=79,
    OutOfRange=80,
    StorageFull=81,
    NoProductionRunning=82,

    InformationNotFound = 83,
    TechnicalError = 84,
    AccountError = 85,
    AccountBanned = 86,
    DBTechnicalError = 87,
    GameAccessDenied = 88,
    InsufficientPremiumCurrency = 89,
    SpendingLimitReached = 90,
    AppleServiceError = 91,
    DuplicateInvoiceId = 92,
    RedeptionAlreadyUsed = 93,
    GiftCountryMismatch = 94,
    BalanceTooHigh = 95,
    RedeptionCodeInvalid = 96,
    PremiumCurrencyInaccessible = 97
	}
}
