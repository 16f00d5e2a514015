/*
 * Turns the combat report data carried by a messenger link into display values for a report view:
 * icon key, headline, secondary text, opponent name, tech levels, loot and a success, defeat or
 * neutral state. All of this is computed once in the constructor, which first branches on the
 * combat target type and then on the NPC base type or on whether the target is the local player's
 * base. Shared reports skip every state change and the camp-plunder and player-base headlines, but
 * fort, outpost, item camp and boss camp headlines are still set for them. Afterwards the values
 * are only read through the getters, and Content repeats the final headline.
 */
using System;
using SimulationShared;
using GameStaticData;

namespace MessengerFrontend.Data
{
	/// <summary>
	/// The base constructor runs first, so LinkData is already filled when this constructor reads
	/// it.
	/// </summary>
	public class MessageCombatReport : MessageLink
	{
		#region private variables

		/// <summary>
		/// Starts as Neutral and changes only for an NPC base whose HQ was destroyed, or for player
		/// base results in non-shared reports.
		/// </summary>
		EReportCombatState m_eReportCombatState;
		string m_sTargetIcon = "";
		/// <summary>
		/// Holds the tech level of the opponent shown in the report. For camps this is the target's
		/// level, for a player-owned fort or outpost it is the owner's level, and when the own base
		/// was attacked it is the attacker's level. It stays 0 for target type None.
		/// </summary>
		long m_ActorTechLevel;
		long m_TargetTechLevel;
		/// <summary>
		/// Set only for NPC base targets, so it is 0 for every other target type.
		/// </summary>
		long m_iLootedMainResource;
		int m_iLootItemId;
		string m_sSecondaryText = "";
		string m_sTargetPlayerName = "";
		SimulationShared.Combat.CombatSetup.ETargetType m_eCombatTargetType;
		GameStaticData.ENPCBaseType m_eNpcBaseType;

		#endregion

		public enum EReportCombatState
		{
			Neutral = 0,
			Defeat = 1,
			Success = 2
		}

		public MessageCombatReport(Messenger.MessageData _data) : base(_data)
		{
			ViewType = EMessageViewType.Report;

			// LinkData must be a CombatReportMessageLinkData. Because of the as cast, any other
			// type gives null, and the next read of data then throws.
			SimulationShared.CombatReportMessageLinkData data = LinkData as SimulationShared.CombatReportMessageLinkData;
			ButtonText = SyraLin.Localization.Localization.Translate("Messenger_LinkCombatReportButtonText");

			m_eCombatTargetType = data.CombatTargetType;
			m_eNpcBaseType = data.NpcBaseType;

			m_TargetTechLevel = data.TargetTechLevel;

			m_eReportCombatState = EReportCombatState.Neutral;
			m_sSecondaryText = "";
			m_iLootItemId = data.IdMDItemLoot;

			// An empty target name marks an NPC-owned target. The name is overwritten with the
			// translated faction name inside the data object itself, so the comparison below and
			// any later reader of that object see the translated text.
			bool bTargetNpcOwned = false;
			if(string.IsNullOrEmpty(data.CombatPlayerNameTarget))
			{
				bTargetNpcOwned = true;
			    data.CombatPlayerNameTarget = SyraLin.Localization.Localization.Translate("npcFaction");
			}

			string sOwnPlayerName = "";
			if(Frontend.Data.DataManager.OwnPlayer != null)
			{
				sOwnPlayerName = Frontend.Data.DataManager.OwnPlayer.Name;
			}
			// Decides whether a player base report is shown from the defender's side (own base) or
			// the attacker's side.
			bool bTargetIsOwn = (data.CombatPlayerNameTarget == sOwnPlayerName);
			// Shared status comes from the link type, not from the report data. It suppresses the
			// state changes and most headline overrides below.
			bool bSharedReport = (LinkData.Type == EMessageLinkType.SharedCombatReport);
			
			// standard layout for combat report
			Headline = SyraLin.Localization.Localization.Translate("Messenger_HeadlineBattleReport");

			// Target type None keeps the generic battle report headline and an empty icon.
			switch(data.CombatTargetType)
			{
				case SimulationShared.Combat.CombatSetup.ETargetType.None:
					m_sTargetIcon = "";
				break;
				case SimulationShared.Combat.CombatSetup.ETargetType.NPCBase:
					{
						if(!bSharedReport)
						{
							// Only a destroyed HQ counts as Success. A camp that survives the
							// attack leaves the state Neutral, not Defeat.
							m_eReportCombatState = (data.CombatResult == SimulationShared.Combat.CombatSimulation.ECombatResult.HQDestroyed) ? EReportCombatState.Success : EReportCombatState.Neutral;
						}
						m_sTargetIcon = "IconReportsNpcCamp";
						
						m_ActorTechLevel = data.TargetTechLevel;

						m_iLootedMainResource = data.DedicatedResourcePlundered;
						// A fully plundered camp gets a "plundered" headline instead of
						// "attacked". In shared reports neither branch runs and the generic
						// headline stays.
						bool campPlunderedCompletely = data.DedicatedResourcePlunderedCompletely;						

						switch(data.NpcBaseType)
						{
							case ENPCBaseType.GrindCamp:
								{
									m_sTargetIcon = "IconReportsSteelCamp";
									if(!bSharedReport && (campPlunderedCompletely))
									{
										Headline = SyraLin.Localization.Localization.TranslateFormat("MessengerCampXPlundered", SyraLin.Localization.Localization.Translate("GrindNPCCamp"));
									}
									else if(!bSharedReport && !campPlunderedCompletely)
									{
										Headline = SyraLin.Localization.Localization.TranslateFormat("MessengerCampXAttacked", SyraLin.Localization.Localization.Translate("GrindNPCCamp"));
									}
								}
							break;
							case ENPCBaseType.SpeedupCamp:
								{
									m_sTargetIcon = "IconReportsFuelCamp";
									if(!bSharedReport && (campPlunderedCompletely))
									{
										Headline = SyraLin.Localization.Localization.TranslateFormat("MessengerCampXPlundered", SyraLin.Localization.Localization.Translate("SpeedupNPCCamp"));
									}
									else if(!bSharedReport && !campPlunderedCompletely)
									{
										Headline = SyraLin.Localization.Localization.TranslateFormat("MessengerCampXAttacked", SyraLin.Localization.Localization.Translate("SpeedupNPCCamp"));
									}
								}
							break;
							case ENPCBaseType.ProgressCamp:
								{
									m_sTargetIcon = "IconReportsProgressCamp";
									if(!bSharedReport && (campPlunderedCompletely))
									{
										Headline = SyraLin.Localization.Localization.TranslateFormat("MessengerCampXPlundered", SyraLin.Localization.Localization.Translate("ProgressNPCCamp"));
									}
									else if(!bSharedReport && !campPlunderedCompletely)
									{
										// Unlike the other resource camps, a progress camp that
										// was not fully plundered also distinguishes a destroyed
										// HQ from a plain attack.
										if(data.CombatResult == SimulationShared.Combat.CombatSimulation.ECombatResult.HQDestroyed)
										{
											Headline = SyraLin.Localization.Localization.TranslateFormat("MessengerCampXDestroyed", SyraLin.Localization.Localization.Translate("ProgressNPCCamp"));							
										}
										else
										{
											Headline = SyraLin.Localization.Localization.TranslateFormat("MessengerCampXAttacked", SyraLin.Localization.Localization.Translate("ProgressNPCCamp"));
										}
									}
								}
							break;
							case ENPCBaseType.Outpost:
							case ENPCBaseType.Fort:
								{
									m_TargetTechLevel = data.TargetTechLevel;
                                    m_ActorTechLevel = data.TargetTechLevel;

									// For an NPC-owned fort the target's own tech level is shown.
									// For a player-owned one the owner's name and the owner's tech
									// level are used. Example: an empty target name gives
									// bTargetNpcOwned true, which selects IconReportsNpcFort.
									if(bTargetNpcOwned)
									{
										m_sTargetIcon = "IconReportsNpcFort";
										m_ActorTechLevel = data.TargetTechLevel;
									}		
									else
									{
										m_sTargetIcon = "IconReportsEnemyFort";
										m_sTargetPlayerName = data.TargetOwnerPlayerName;
										m_ActorTechLevel = data.TargetOwnerPlayerTechLevel;
									}

									// HQ destroyed
									if(data.CombatResult == SimulationShared.Combat.CombatSimulation.ECombatResult.HQDestroyed)
									{
										// With the HQ destroyed, the headline depends on
										// TargetConquered: conquered forts and outposts get their
										// own headlines, and otherwise the fort-destroyed text is
										// used for both types.
										if(data.TargetConquered)
										{
											if(data.NpcBaseType == ENPCBaseType.Fort)
											{
												// headline: in your battle report
												Headline = SyraLin.Localization.Localization.Translate("MessengerFortConquered");
												// secondary text in big text boxes: types of report
												m_sSecondaryText = SyraLin.Localization.Localization.Translate("MessengerYouOwnFort");
											}
											else
											{
												Headline = SyraLin.Localization.Localization.Translate("MessengerOutpostConquered");
												m_sSecondaryText = SyraLin.Localization.Localization.Translate("MessengerYouOwnOutpost");
											}							
										}
										else
										{
											Headline = SyraLin.Localization.Localization.Translate("MessengerFortDestroyed");
											m_sSecondaryText = SyraLin.Localization.Localization.Translate("MessengerFortNotConqueredDueToPreviousAttack");
										}
									}
									else
									{
										if(data.NpcBaseType == ENPCBaseType.Fort)
										{
											Headline = SyraLin.Localization.Localization.Translate("MessengerFortAttacked");
											m_sSecondaryText = SyraLin.Localization.Localization.Translate("MessengerThisFortCannotBeConquered");
										}
										else
										{
											Headline = SyraLin.Localization.Localization.Translate("MessengerOutpostAttacked");
											m_sSecondaryText = SyraLin.Localization.Localization.Translate("MessengerThisOutpostCannotBeConquered");
										}
									}
								}
							break;
							// Item and boss camp headlines depend only on whether the HQ was
							// destroyed, with no check for shared reports or plunder.
							case ENPCBaseType.ItemCamp:
								{
									m_sTargetIcon = "IconReportsNpcCampSupply";
									
									if(data.CombatResult == SimulationShared.Combat.CombatSimulation.ECombatResult.HQDestroyed)
									{
										Headline = SyraLin.Localization.Localization.Translate("MessengerItemCampDestroyed");
									}
									else
									{
										Headline = SyraLin.Localization.Localization.Translate("MessengerItemCampAttacked");
									}
								}
							break;
							case ENPCBaseType.BossCamp:
								{
									m_sTargetIcon = "IconReportsNpcCampBoss";			
									if(data.CombatResult == SimulationShared.Combat.CombatSimulation.ECombatResult.HQDestroyed)
									{
										Headline = SyraLin.Localization.Localization.Translate("MessengerBossCampDestroyed");
									}
									else
									{
										Headline = SyraLin.Localization.Localization.Translate("MessengerBossCampAttacked");
										// Secondary text is set only when the boss camp survived.
										m_sSecondaryText = SyraLin.Localization.Localization.Translate("MessengerBossCampSurvived");
									}
								}
							break;
						}
					}
				break;
				case SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase:
					{
						if(bTargetIsOwn)
						{
							// attacked base
							m_sTargetIcon = "IconReportsOwnBase";
							// Shows the attacker's name and falls back to the translated faction
							// name when the source name is empty.
							m_sTargetPlayerName = string.IsNullOrEmpty(data.CombatPlayerNameSource) ? SyraLin.Localization.Localization.Translate("npcFaction") : data.CombatPlayerNameSource;
							m_ActorTechLevel = data.SourceTechLevel;
							// Here the secondary text carries the attacker's alliance name instead
							// of a translated sentence.
							m_sSecondaryText = data.SourceAllianceName;
							
							if(!bSharedReport)
							{
								// Any other combat result leaves the generic headline and the
								// Neutral state.
								if(data.CombatResult == SimulationShared.Combat.CombatSimulation.ECombatResult.HQDestroyed)
								{
									Headline = SyraLin.Localization.Localization.Translate("Messenger_HeadlineOwnBaseDefeated");
									m_eReportCombatState = EReportCombatState.Defeat;
								}
								else if(data.CombatResult == SimulationShared.Combat.CombatSimulation.ECombatResult.AttackerRetreated || data.CombatResult == SimulationShared.Combat.CombatSimulation.ECombatResult.AttackerDefeated)
								{
									Headline = SyraLin.Localization.Localization.Translate("Messenger_HeadlineOwnBaseDefended");
									m_eReportCombatState = EReportCombatState.Success;
								}
							}
						}
						else
						{
							m_sTargetIcon = "IconReportsEnemyBase";
							m_sTargetPlayerName = data.CombatPlayerNameTarget;
							m_ActorTechLevel = data.TargetTechLevel;
							m_sSecondaryText = data.TargetAllianceName;
							
							// own base attack players
							if((data.CombatResult == SimulationShared.Combat.CombatSimulation.ECombatResult.HQDestroyed) && !bSharedReport)
							{
								Headline = SyraLin.Localization.Localization.Translate("Messenger_HeadlineTargetBaseDestroyed");
								m_eReportCombatState = EReportCombatState.Success;
							}
							else if((data.CombatResult == SimulationShared.Combat.CombatSimulation.ECombatResult.AttackerRetreated ||
							        data.CombatResult == SimulationShared.Combat.CombatSimulation.ECombatResult.AttackerDefeated))
							{
								if(!bSharedReport)
								{
									Headline = SyraLin.Localization.Localization.Translate("Messenger_HeadlineTargetBaseAttacked");
								}
							}
						}
					}
				break;
			}	
		
			// Content takes whichever headline the branches above left in place.
			Content = Headline;
		}

		#region public getter
		
		public string TargetIcon
		{
			get { return m_sTargetIcon; }
		}
		
		public long LootedMainResource
		{
			get { return m_iLootedMainResource; }
		}
		
		public SimulationShared.Combat.CombatSetup.ETargetType CombatTargetType
		{
			get { return m_eCombatTargetType; }
		}
		
		public GameStaticData.ENPCBaseType NpcBaseType
		{
			get { return m_eNpcBaseType; }
		}
		
		public string SecondaryText
		{
			get { return m_sSecondaryText; }
		}
		
		public string TargetPlayerName
		{
			get { return m_sTargetPlayerName; }
		}
		
		/// <summary>
		/// Defeat can only come from a non-shared report of the own base losing its HQ.
		/// </summary>
		public EReportCombatState CombatState
		{
			get { return m_eReportCombatState; }
		}		

		public long ActorTechLevel
		{
			get { return m_ActorTechLevel; }
		}		

		public long TargetTechLevel
		{
			get { return m_TargetTechLevel; }
		}		

		/// <summary>
		/// Copied unchanged from the report data and not interpreted by this class.
		/// </summary>
		public int LootItemId
		{
			get { return m_iLootItemId; }
		}
		
		#endregion
	}
}
