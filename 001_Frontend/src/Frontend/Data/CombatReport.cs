/*
 * Wraps one deserialized combat report and exposes its setup and simulation result through
 * properties that return -1, 0, empty strings or ETargetType.None when data is missing. Reports
 * are fetched by guid through DataManager.GameStateCommand as a Begin/End pair on the game state
 * channel. The returned bytes go through Parse, which deserializes the shared report, copies the
 * step count into the setup and decodes the user interactions. Display names and the report title
 * are built from result fields and localization keys, with NPC attackers and NPC base types mapped
 * to translated labels. FirstAttackerInteractionStep is computed on first read and cached.
 */
using System;
using System.Linq;
using SyraLin.Localization;
using GameStaticData;
using SimulationShared.Combat;

namespace Frontend.Data
{
    public class CombatReport
    {
        /// <summary>
        /// Set only by Parse; the properties below read through it and fall back to -1, 0, empty
        /// string or ETargetType.None while it, its CombatSetup or its CombatResult is null.
        /// </summary>
        public CombatReportShared ReportData { get; private set; }
        public SimCombatResult SimCombatResult
        {
            get { return ReportData == null ? null : ReportData.CombatResult; }
        }
        public CombatSetup CombatSetup
        {
            get { return ReportData == null ? null : ReportData.CombatSetup; }
        }
        /// <summary>
        /// Filled by Parse from the report's embedded interaction data;
        /// FirstAttackerInteractionStep scans it on first read and caches the answer, so assigning
        /// a new array afterwards does not change that cached step.
        /// </summary>
        public CombatUserInteraction[] UserInteractions { get; set; }

        /// <summary>
        /// Ids fall back to -1 when there is no setup; the name properties treat only an attacker
        /// id above zero as a player, so a missing setup or a zero or negative id yields the
        /// translated npcFaction label instead of a player name.
        /// </summary>
        public long BaseIdAttacker { get { return CombatSetup != null ? CombatSetup.AttackerBaseId : -1;} }
        public long BaseIdDefender { get { return CombatSetup != null ? CombatSetup.DefenderBaseId : - 1; } }
        public long PlayerIdAttacker { get { return CombatSetup != null ? CombatSetup.AttackerPlayerId : -1; } }
        public long PlayerIdDefender { get { return CombatSetup != null ? CombatSetup.DefenderPlayerId : -1; } }
        public long PlayerIdDefenderOwner { get { return CombatSetup != null ? CombatSetup.DefenderOwnerPlayerId : -1; } }
        public string DisplayNameAttacker
        {
            // With Version.UseOldVersion set, the legacy getter returns the source player name
            // even for NPC attackers; otherwise a positive attacker id gives the result's source
            // name (empty if absent) and any other id gives the translated npcFaction text.
            get
            {
                if (Version.UseOldVersion)
                    return GetDisplayNameAttackerLegacy();

                string strDisplayNameAttacker = "";

                if (PlayerIdAttacker > 0)
                {

                    if (SimCombatResult != null && !String.IsNullOrEmpty(SimCombatResult.PlayerNameSource))
                        strDisplayNameAttacker = SimCombatResult.PlayerNameSource;
                }
                else
                {
                    strDisplayNameAttacker = Localization.Translate("npcFaction");
                }
                return strDisplayNameAttacker;
            }
        }
        public string DisplayNameDefender
        {
            // For an NPC base target the name comes from the setup's numeric NpcBaseType mapped
            // through GetTranslatedNPCBaseDisplayName; for any other target type, including None
            // when the result is missing, it is the result's target player name or empty.
            get
            {
                string strDisplayNameDefender = "";
                if (TargetType == CombatSetup.ETargetType.NPCBase)
                {
                    if (CombatSetup != null)
                    {
                        // The stored number is cast straight to the enum; a value with no case in
                        // GetTranslatedNPCBaseDisplayName yields an empty name.
                        ENPCBaseType _NPCBaseType = (ENPCBaseType)CombatSetup.NpcBaseType;
                        strDisplayNameDefender = GetTranslatedNPCBaseDisplayName(_NPCBaseType);
                    }

                }
                else
                {
                    if (SimCombatResult != null && !String.IsNullOrEmpty(SimCombatResult.PlayerNameTarget))
                        strDisplayNameDefender = SimCombatResult.PlayerNameTarget;
                }

                return strDisplayNameDefender;
            }
        }
        public string DisplayNameDefenderOwner
        {
            // Uses only the result's target owner name, with no NPC branch; empty when the result
            // or the name is missing.
            get
            {
                string strDisplayNameDefender = "";
                if (SimCombatResult != null && !String.IsNullOrEmpty(SimCombatResult.PlayerNameTargetOwner))
                    strDisplayNameDefender = SimCombatResult.PlayerNameTargetOwner;

                return strDisplayNameDefender;
            }
        }
        public string DisplayNameAllianceAttacker
        {

            // Same rule as DisplayNameAttacker without the legacy switch: a positive attacker id
            // gives the source alliance name or empty, any other id gives translated npcFaction.
            get
            {
                string strDisplayName = "";
                if (PlayerIdAttacker > 0)
                {
                    if (SimCombatResult != null && !String.IsNullOrEmpty(SimCombatResult.AllianceNameSource))
                        strDisplayName = SimCombatResult.AllianceNameSource;

                }
                else
                {
                    strDisplayName = Localization.Translate("npcFaction");
                }

                return strDisplayName;

            }
        }
        public string DisplayNameAllianceDefender
        {
            // NPC base targets always show the translated npcFaction label; every other target
            // type uses the result's target alliance name, or empty.
            get
            {
                string strDisplayName = "";
                if (TargetType == CombatSetup.ETargetType.NPCBase)
                {
                    strDisplayName = Localization.Translate("npcFaction");
                }
                else
                {
                    if(SimCombatResult != null && !String.IsNullOrEmpty(SimCombatResult.AllianceNameTarget))
                        strDisplayName = SimCombatResult.AllianceNameTarget;
                }
                return strDisplayName;
            }
        }
        public CombatSetup.ETargetType TargetType
        {
            // Read from the simulation result rather than the setup, and None when no result is
            // loaded, which sends the defender name getters down their player branch.
            get
            {
                CombatSetup.ETargetType _TargetType = CombatSetup.ETargetType.None;

                if (SimCombatResult != null)
                {
                    _TargetType = SimCombatResult.TargetType;
                }
                return _TargetType;
            }
        }
        public byte BaseHealthPercentTarget
        {
            // 0 when no result is loaded.
            get
            {
                byte basehp = 0;
                if (SimCombatResult != null)
                {
                    basehp = SimCombatResult.BaseHealthPercentTarget;
                }
                return basehp;
            }
        }
        public int CombatLengthSteps
        {
            // -1 when no result is loaded; Parse copies this value into the setup's
            // CombatMaxDurationSteps.
            get
            {
                int _CombatLengthSteps = -1;
                if (SimCombatResult != null)
                {
                    _CombatLengthSteps = SimCombatResult.CombatLengthSteps;
                }
                return _CombatLengthSteps;
            }
        }

        /// <summary>
        /// Parse leaves this at its default; LoadViaGuid assigns the requested guid after parsing.
        /// </summary>
        public System.Guid CombatReportGuid{set{m_CombatReportGuid = value;}get{return m_CombatReportGuid;}}
        private System.Guid m_CombatReportGuid;

        /// <summary>
        /// True once the attacker has at least one recorded interaction, since
        /// FirstAttackerInteractionStep stays -1 otherwise.
        /// </summary>
        public bool ReplayAvailable { get { return FirstAttackerInteractionStep >= 0; } }
        /// <summary>
        /// Null until the first read of FirstAttackerInteractionStep, then holds the computed step
        /// or -1.
        /// </summary>
        private long? m_iFirstAttackerInteractionStep;

        public long FirstAttackerInteractionStep
        {
            get
            {
                // Computed once: the first interaction in array order whose PlayerId equals
                // PlayerIdAttacker sets the step, otherwise -1 is cached; without a setup the
                // attacker id is -1, so only an interaction carrying that id would match.
                if(m_iFirstAttackerInteractionStep == null)
                {
                    m_iFirstAttackerInteractionStep = -1;
                    if (UserInteractions != null)
                    {
                        CombatUserInteraction firstInteraction =
                            UserInteractions.FirstOrDefault((CombatUserInteraction u) => { return u.PlayerId == PlayerIdAttacker; });
                        if (firstInteraction != null)
                        {
                            // Starts one step before the attacker's first action, clamped at zero:
                            // a Step of 5 gives 4, while Steps of 1 and 0 both give 0.
                            m_iFirstAttackerInteractionStep = Math.Max(0, firstInteraction.Step - 1);
                        }
                    }
                }
                // The cast holds because the block above assigns a value on the first read.
                return (long)m_iFirstAttackerInteractionStep;
            }        
        }

        /// <summary>
        /// Tech levels fall back to 0, not -1, when no setup is loaded.
        /// </summary>
        public int PlayerTechLevelAttacker { get { return CombatSetup != null ? CombatSetup.AttackerTechLevel : 0; } }
        public int PlayerTechLevelDefender { get { return CombatSetup != null ? CombatSetup.DefenderTechLevel : 0; } }

        /// <summary>
        /// Used by DisplayNameAttacker in old-version mode; it has no NPC fallback and returns the
        /// result's source player name or empty.
        /// </summary>
        public string GetDisplayNameAttackerLegacy()
        {
            string strDisplayNameAttacker = "";
            if (SimCombatResult != null && !String.IsNullOrEmpty(SimCombatResult.PlayerNameSource))
                strDisplayNameAttacker = SimCombatResult.PlayerNameSource;
            return strDisplayNameAttacker;
        }

        /// <summary>
        /// The first delegate starts BeginGetReport with the callback GameStateCommand hands it,
        /// the second ends the call; non-null bytes are parsed and tagged with the requested guid
        /// before _callback runs, and a null report passes null to _callback.
        /// </summary>
        public static void LoadViaGuid(System.Guid _combatReportGuid, Action<CombatReport> _callback)
        {
            DataManager.GameStateCommand(
                (aCallback) => DataManager.GameStateChannel.BeginGetReport(_combatReportGuid, aCallback, null),
                (a) =>
                {
                    var aReport = DataManager.GameStateChannel.EndGetReport(a);

                    if (aReport != null)
                    {
                        CombatReport _CombatReport = Parse(aReport);
                        _CombatReport.CombatReportGuid = _combatReportGuid;//souldn't be contained in aReport, since aReport was created on server w/o knowing guid
                        _callback(_CombatReport);
                    }
                    else
                        _callback(null);
                });
        }

        /// <summary>
        /// Same request as LoadViaGuid, but hands the raw report bytes to _callback unparsed, null
        /// included.
        /// </summary>
        public static void LoadBinaryViaGuid(System.Guid _combatReportGuid, Action<byte[]> _callback)
        {
            DataManager.GameStateCommand(
                (aCallback) => DataManager.GameStateChannel.BeginGetReport(_combatReportGuid, aCallback, null),
                (a) => _callback(DataManager.GameStateChannel.EndGetReport(a)));
        }
        

        /// <summary>
        /// ReportData must be assigned first, because CombatSetup, CombatLengthSteps and the
        /// interaction data are all read through it; the deserialized report must carry a
        /// CombatSetup, since the next step writes to it without a null check.
        /// </summary>
        public static CombatReport Parse(byte[] _aReportData)
        {
            CombatReport _CombatReportWithCombatReportGuid = new CombatReport();

            _CombatReportWithCombatReportGuid.ReportData = CombatReportShared.Deserialize(_aReportData);
            // The maximum duration becomes the result's step count, or -1 if the report has no
            // combat result.
            _CombatReportWithCombatReportGuid.CombatSetup.CombatMaxDurationSteps = _CombatReportWithCombatReportGuid.CombatLengthSteps;

            // Interactions are decoded from bytes carried inside the report itself.
            _CombatReportWithCombatReportGuid.UserInteractions = CombatUserInteraction.Deserialize(_CombatReportWithCombatReportGuid.ReportData.UserInteractionData);

            return _CombatReportWithCombatReportGuid;
        }

        
        /// <summary>
        /// Maps each known NPC base type to a localization key and translates it; any type without
        /// a case returns an empty string.
        /// </summary>
        public static string GetTranslatedNPCBaseDisplayName(ENPCBaseType _npcBaseType)
        {
            string strDisplayNameDefender = "";
            
                switch (_npcBaseType)
                {
                    case ENPCBaseType.Fort:
                     strDisplayNameDefender = Localization.Translate("Fort");
                        break;
                    case ENPCBaseType.GrindCamp:
                        strDisplayNameDefender = Localization.Translate("GrindNPCCamp");
                        break;
                    case ENPCBaseType.Outpost:
                        strDisplayNameDefender = Localization.Translate("Outpost");
                        break;
                    case ENPCBaseType.ProgressCamp:
                        strDisplayNameDefender = Localization.Translate("ProgressNPCCamp");
                        break;
                    case ENPCBaseType.SpeedupCamp:
                        strDisplayNameDefender = Localization.Translate("SpeedupNPCCamp");
                        break;
                    case ENPCBaseType.BossCamp:
                        strDisplayNameDefender = Localization.Translate("BossCamp");
                        break;
                    case ENPCBaseType.ItemCamp:
                        strDisplayNameDefender = Localization.Translate("ItemCamp");
                        break;
                    default:
                        break;
                }
            return strDisplayNameDefender;
        }

        /// <summary>
        /// Starts from the translated generic title and replaces it only for NPC base and player
        /// base targets with a matching outcome; a null report, a missing result or any other
        /// target type keeps the generic title.
        /// </summary>
        public static string GetCombatReportTitle(CombatReport _CombatReport)
        {
            string strTitle = Localization.Translate("Battle Report");

            if (_CombatReport != null && _CombatReport.SimCombatResult != null)
            {
                SimCombatResult _SimCombatResult = _CombatReport.SimCombatResult;

                // Stays empty when there is no own player, so userIsAttacker is then true only for
                // an empty target name.
                string user = "";

                if (DataManager.OwnPlayer != null)
                    user = DataManager.OwnPlayer.Name;

                bool bDedicatedResourcePlunderedCompletely = _SimCombatResult.DedicatedResourcePlunderedCompletely;
                // True when the report's target player name equals the own player's name; in the
                // PlayerBase branch this selects the own-base titles.
                bool userIsAttacker = _SimCombatResult.PlayerNameTarget == user;

                switch (_SimCombatResult.TargetType)
                {

                    case CombatSetup.ETargetType.NPCBase:



                        // Camp types choose plundered or attacked by whether the dedicated
                        // resource was taken completely; Fort and Outpost split HQDestroyed into
                        // conquered or destroyed by TargetConquered; Item and Boss camps only tell
                        // HQDestroyed from any other outcome; types with no case keep the generic
                        // title.
                        switch ((ENPCBaseType)_CombatReport.CombatSetup.NpcBaseType)
                        {

                            case ENPCBaseType.GrindCamp:
                                if (bDedicatedResourcePlunderedCompletely)
                                    strTitle = Localization.TranslateFormat("CampXPlundered", Localization.Translate("GrindNPCCamp"));
                                else
                                    strTitle = Localization.TranslateFormat("CampXAttacked", Localization.Translate("GrindNPCCamp"));

                                break;

                            case ENPCBaseType.ProgressCamp:
                                if (bDedicatedResourcePlunderedCompletely)
                                    strTitle = Localization.TranslateFormat("CampXPlundered", Localization.Translate("ProgressNPCCamp"));
                                else
                                    strTitle = Localization.TranslateFormat("CampXAttacked", Localization.Translate("ProgressNPCCamp"));
                                break;

                            case ENPCBaseType.SpeedupCamp:
                                if (bDedicatedResourcePlunderedCompletely)
                                    strTitle = Localization.TranslateFormat("CampXPlundered", Localization.Translate("SpeedupNPCCamp"));
                                else
                                    strTitle = Localization.TranslateFormat("CampXAttacked", Localization.Translate("SpeedupNPCCamp"));
                                break;

                            case ENPCBaseType.Fort:
                                if (_SimCombatResult.CombatResult == CombatSimulation.ECombatResult.HQDestroyed)
                                {
                                    if (_SimCombatResult.TargetConquered)
                                        strTitle = Localization.Translate("FortConquered");
                                    else
                                        strTitle = Localization.Translate("FortDestroyed");
                                }
                                else
                                {
                                    strTitle = Localization.TranslateFormat("FortAttacked");
                                }
                                break;

                            case ENPCBaseType.Outpost:
                                if (_SimCombatResult.CombatResult == CombatSimulation.ECombatResult.HQDestroyed)
                                {
                                    if (_SimCombatResult.TargetConquered)
                                        strTitle = Localization.Translate("OutpostConquered");
                                    else
                                        strTitle = Localization.Translate("OutpostDestroyed");
                                }
                                else
                                {
                                    strTitle = Localization.TranslateFormat("OutpostAttacked");
                                }
                                break;
                            case ENPCBaseType.ItemCamp:

                                if (_SimCombatResult.CombatResult == CombatSimulation.ECombatResult.HQDestroyed)
                                {
                                    strTitle = Localization.Translate("ItemCampDestroyed");
                                }
                                else
                                {
                                    strTitle = Localization.Translate("ItemCampAttacked");
                                }

                                break;
                            case ENPCBaseType.BossCamp:
                                if (_SimCombatResult.CombatResult == CombatSimulation.ECombatResult.HQDestroyed)
                                {
                                    strTitle = Localization.Translate("BossCampDestroyed");
                                }
                                else
                                {
                                    strTitle = Localization.Translate("BossCampAttacked");
                                }
                                break;
                        }





                        break;
                    case CombatSetup.ETargetType.PlayerBase:

                        // When the names match, HQDestroyed gives the defeated title and attacker
                        // retreat or defeat gives the defended title; any other result keeps the
                        // generic title.
                        if (userIsAttacker)
                        {
                            if (_SimCombatResult.CombatResult == CombatSimulation.ECombatResult.HQDestroyed)
                            {
                                strTitle = Localization.Translate("OwnBaseDefeated");
                            }
                            else if (_SimCombatResult.CombatResult == CombatSimulation.ECombatResult.AttackerRetreated
                                || _SimCombatResult.CombatResult == CombatSimulation.ECombatResult.AttackerDefeated)
                            {
                                strTitle = Localization.Translate("OwnBaseDefended");
                            }
                        }
                        else
                        {
                            // Otherwise HQDestroyed gives the destroyed-target title and every
                            // other result the attacked title.
                            if (_SimCombatResult.CombatResult == CombatSimulation.ECombatResult.HQDestroyed)
                            {
                                strTitle = Localization.Translate("TargetBaseDestroyed");
                            }
                            else
                            {
                                strTitle = Localization.Translate("PlayerBaseAttacked");
                            }
                        }


                        break;
                }

            }

            return strTitle;
        }
    }
}
