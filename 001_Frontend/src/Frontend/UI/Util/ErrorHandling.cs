/*
 * Turns the result code of each alliance action into a localized red fading error message on the
 * main UI. Each handler is a switch on the code: success codes show nothing, known failures get
 * their own message key, and any other code gets a generic "failed" key for that action. The
 * invite handler's fallback is the exception: it inspects the local player's alliance data to
 * guess a more specific reason. The kick and promote/demote handlers only ever show a message for
 * InsufficientRights.
 */
namespace Frontend.UI.Util
{
    public static class ErrorHandling
    {
        /// <summary>
        /// Only PlayerAlreadyInAlliance gets its own message; every other failure shares the
        /// generic AllianceCreateFailed text.
        /// </summary>
        public static void OnCreateAllianceResult(SimulationShared.ESimulationErrorCode simResult)
        {
            switch (simResult)
            {
                case SimulationShared.ESimulationErrorCode.Success:
                    break;

                case SimulationShared.ESimulationErrorCode.PlayerAlreadyInAlliance:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorAlreadyInAlliance"), "CodeRed");
                    break;

                default:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("AllianceCreateFailed"), "CodeRed");
                    break;
            }
        }

        public static void OnJoinAllianceResult(SimulationShared.ESimulationErrorCode simResult)
        {
            switch (simResult)
            {
                case SimulationShared.ESimulationErrorCode.Success:
                // InvalidArguments and InactivePlayer fall through to the Success break, so join
                // attempts ending with these codes show no message at all.
                case SimulationShared.ESimulationErrorCode.InvalidArguments:
                case SimulationShared.ESimulationErrorCode.InactivePlayer:
                    break;

                case SimulationShared.ESimulationErrorCode.AllianceMemberLimitExceeded:
                    {
                        Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorAllianceMemberCapacity"), "CodeRed");
                        break;
                    }

                case SimulationShared.ESimulationErrorCode.PlayerAlreadyInAlliance:
                    {
                        Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorPlayerAlreadyInAlliance"), "CodeRed");
                        break;
                    }

                case SimulationShared.ESimulationErrorCode.AllianceJoinConditionNotMet:
                    {
                        Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorJoinConditionsNotMet"), "CodeRed");
                        break;
                    }

                case SimulationShared.ESimulationErrorCode.AllianceMemberInKickList:
                    {
                        Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorJoinAllianceMemberInKickedList"), "CodeRed");
                        break;
                    }

                case SimulationShared.ESimulationErrorCode.InvalidAllianceId:
                    {
                        Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorJoinInvalidAlliance"), "CodeRed");
                        break;
                    }

                // Any code not listed above, such as a new error code, ends up with the generic
                // ErrorJoinFailed text.
                default:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorJoinFailed"), "CodeRed");
                    break;
            }
        }

        public static void OnLeaveAllianceResult(SimulationShared.ESimulationErrorCode simResult)
        {
            switch (simResult)
            {
                case SimulationShared.ESimulationErrorCode.Success:
                    break;

                case SimulationShared.ESimulationErrorCode.NotInAlliance:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorNotInAlliance"), "CodeRed");
                    break;

                case SimulationShared.ESimulationErrorCode.AllianceLeaderMayNotLeave:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorAllianceLeaderMayNotLeave"), "CodeRed");
                    break;

                default:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("AllianceLeaveFailed"), "CodeRed");
                    break;
            }
        }

        public static void OnInviteToAlliance(SimulationShared.ESimulationErrorCode simResult)
        {
            switch (simResult)
            {
				case SimulationShared.ESimulationErrorCode.Success:
					break;
				case SimulationShared.ESimulationErrorCode.NotInAlliance:
					Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorNotInAlliance"), "CodeRed");
					break;
				case SimulationShared.ESimulationErrorCode.DuplicateInvitation:
					Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorAlreadyInvited"), "CodeRed");
					break;
				// For unlisted codes the reason is inferred on the client from the local player's
				// alliance state, and the checks run in order: no alliance, then alliance full,
				// then insufficient role.
				default:
					{
						string msg = null;
						// An AllianceId of 0 or below counts as not being in an alliance and leads
						// to ErrorNotInAlliance.
						if (Frontend.Data.DataManager.OwnPlayer.AllianceId > 0L)
						{
							GameState.IAlliance alliance = Frontend.Data.DataManager.World.GetAlliances(Frontend.Data.DataManager.OwnPlayer.AllianceId);
							// If the alliance lookup returns null, msg stays null and the generic
							// AllianceInviteFailed text is shown.
							if (alliance != null)
							{
								int memberCount = 0;
								GameState.IAllianceMember ownMember = null;
								// A single pass over AllMembers both counts the members and finds
								// the local player's own entry.
								foreach (GameState.IAllianceMember member in alliance.AllMembers)
								{
									++memberCount;

									if (member.PlayerId == Frontend.Data.DataManager.OwnPlayer.PlayerId)
										ownMember = member;
								}

								// The full check runs before the rights check. For example, with a
								// limit of 50 and 50 members the player sees ErrorAllianceFull
								// whatever their role. Below the limit, ErrorInsufficientRights is
								// shown only if the player's own entry was found and its role is
								// neither Leader nor Officer.
								if (memberCount >= GameStaticData.MDMain.Instance.Globals.AllianceMemberLimit)
								{
									msg = SyraLin.Localization.Localization.Translate("ErrorAllianceFull");
								}
								else if (ownMember != null && (GameStaticData.EAllianceRole)ownMember.Role != GameStaticData.EAllianceRole.Leader && (GameStaticData.EAllianceRole)ownMember.Role != GameStaticData.EAllianceRole.Officer)
								{
									msg = SyraLin.Localization.Localization.Translate("ErrorInsufficientRights");
								}
							}
						}
						else
						{
							msg = SyraLin.Localization.Localization.Translate("ErrorNotInAlliance");
						}

						// Covers both the null-alliance case and an alliance that passes both
						// checks.
						if (msg == null)
							msg = SyraLin.Localization.Localization.Translate("AllianceInviteFailed");

						Application.Instance.MainUI.ShowFadingErrorText(msg, "CodeRed");
					}
					break;
            }
        }

        public static void OnKickPlayerResult(SimulationShared.ESimulationErrorCode simResult)
        {
            switch (simResult)
            {
                // Only InsufficientRights gives feedback; Success and every other failure code
                // produce no message.
                case SimulationShared.ESimulationErrorCode.InsufficientRights:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorInsufficientRights"), "CodeRed");
                    break;
            }
        }

        public static void OnPromoteDemotePlayerResult(SimulationShared.ESimulationErrorCode simResult)
        {
            switch (simResult)
            {
                // As with kicking, every code except InsufficientRights is silent.
                case SimulationShared.ESimulationErrorCode.InsufficientRights:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorInsufficientRights"), "CodeRed");
                    break;
            }
        }

        public static void OnSetAllianceNameResult(SimulationShared.ESimulationErrorCode simResult)
        {
            switch (simResult)
            {
                case SimulationShared.ESimulationErrorCode.Success:
                // NoChange is handled like Success, so setting the current name again shows no
                // error.
                case SimulationShared.ESimulationErrorCode.NoChange:
                    break;

                case SimulationShared.ESimulationErrorCode.NotInAlliance:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorNotInAlliance"), "CodeRed");
                    break;

                case SimulationShared.ESimulationErrorCode.InsufficientRights:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorInsufficientRights"), "CodeRed");
                    break;

                case SimulationShared.ESimulationErrorCode.DuplicateName:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorDuplicateName"), "CodeRed");
                    break;

                // InvalidName is shown with the invalid-characters message key.
                case SimulationShared.ESimulationErrorCode.InvalidName:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("AllianceNameErrorInvalidCharacters"), "CodeRed");
                    break;

                default:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("SetNameFailed"), "CodeRed");
                    break;
            }
        }

        public static void OnSetDescriptionResult(SimulationShared.ESimulationErrorCode simResult)
        {
            switch (simResult)
            {
                case SimulationShared.ESimulationErrorCode.Success:
                // NoChange, such as resubmitting the same description, is silent like Success.
                case SimulationShared.ESimulationErrorCode.NoChange:
                    break;

                case SimulationShared.ESimulationErrorCode.NotInAlliance:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorNotInAlliance"), "CodeRed");
                    break;

                case SimulationShared.ESimulationErrorCode.InsufficientRights:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorInsufficientRights"), "CodeRed");
                    break;

                case SimulationShared.ESimulationErrorCode.StringTooLong:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorStringTooLong"), "CodeRed");
                    break;

                default:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("SetDescriptionFailed"), "CodeRed");
                    break;
            }
        }

        public static void OnSetJoinMinLevel(SimulationShared.ESimulationErrorCode simResult)
        {
            switch (simResult)
            {
                case SimulationShared.ESimulationErrorCode.Success:
                // NoChange is silent like Success.
                case SimulationShared.ESimulationErrorCode.NoChange:
                    break;

                case SimulationShared.ESimulationErrorCode.NotInAlliance:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorNotInAlliance"), "CodeRed");
                    break;

                case SimulationShared.ESimulationErrorCode.InsufficientRights:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorInsufficientRights"), "CodeRed");
                    break;

                // Unlike the join handler, InvalidArguments shows a message here.
                case SimulationShared.ESimulationErrorCode.InvalidArguments:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorInvalidArguments"), "CodeRed");
                    break;

                default:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("SetJoinMinLevelFailed"), "CodeRed");
                    break;
            }
        }

        public static void OnSetRelation(SimulationShared.ESimulationErrorCode simResult)
        {
            switch (simResult)
            {
                case SimulationShared.ESimulationErrorCode.Success:
                // NoChange is silent like Success.
                case SimulationShared.ESimulationErrorCode.NoChange:
                    break;

                case SimulationShared.ESimulationErrorCode.NotInAlliance:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorNotInAlliance"), "CodeRed");
                    break;

                case SimulationShared.ESimulationErrorCode.InsufficientRights:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorInsufficientRights"), "CodeRed");
                    break;

                default:
                    Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("SetAllianceRelationFailed"), "CodeRed");
                    break;
            }
        }
    }
}
