/*
 * Shows one alliance in a popup with its name, rank, member count, join requirement, description
 * and relation to the player's own alliance, plus edit, join, leave, share and navigation buttons.
 * Open stores the id and back callback, builds the proxies, then gets the alliance: through a
 * tracker for another alliance, or directly for the player's own, polling in OnUIUpdateTick until
 * it is loaded. Each display refresh goes through UpdateAllianceData, which ends by calling
 * UpdateAllianceRelation. Name and description edits are buffered in fields, checked on save, and
 * show a loading state until the server answers.
 */
using System;
using System.Linq;
using Frontend.Data;
using Frontend.Data.Rankings;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.Sound;
using Frontend.UI.Util;
using GameState;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Util;
using MessengerFrontend;
using Newtonsoft.Json;
using SimulationShared;

namespace Frontend.UI.Windows.Alliance
{
	/// <summary>
	/// Also answers the hardware back button through IBtnBackBehaviour. It registers with
	/// BtnBackController in Open and deregisters on each close path, including the paths that hand
	/// over to another window.
	/// </summary>
	internal class AllianceInformationWindow : Window<MainUI>, IBtnBackBehaviour
	{
		/// <summary>
		/// Outcome of IsNameValid. Valid is the only value that lets SetAllianceName send the name.
		/// ShowError has a message only for MinCharacterLimit, IllegalChars and BadWord, so any
		/// other value shows nothing.
		/// </summary>
		public enum ENameValidationReason
		{
			None,
			Valid,
			MinCharacterLimit,
			BadWord,
			NameAlreadyTaken,
			IllegalChars,
			NoChange
		}

		/// <summary>
		/// Characters accepted in a name besides letters and digits. Whitespace is let through
		/// separately in IsNameValid.
		/// </summary>
		private readonly char[] ALLOWED_CHARS_OVERRIDE = new char[]
		{
			'-'
		};

		/// <summary>
		/// The alliance being shown, or null while it is not loaded or not found. While it is set,
		/// OnAllianceChange is subscribed to its OnChange, and every place that replaces or clears
		/// it unsubscribes first.
		/// </summary>
		private IAlliance m_Alliance;

		/// <summary>
		/// Only set when showing an alliance other than the player's own. It is disabled and
		/// dropped in Open and Close.
		/// </summary>
		private Tracker m_AllianceTracker;

		/// <summary>
		/// Both popups are created fresh in each Open. Their templates are preloaded in
		/// PreloadElements.
		/// </summary>
		private AllianceJoinRequirementsWindow m_JoinRequirementsPopup;

		private AllianceDiplomacyWindow m_DiplomacyPopup;

		/// <summary>
		/// Controllers for labels that can switch between text and a loading state. They are built
		/// in CreateWindowObjects, which must run before any method that uses them.
		/// </summary>
		private LoadedGroupController m_lgAllianceName;

		private LoadedGroupController m_lgAllianceRank;

		private LoadedGroupController m_lgMembers;

		private LoadedGroupController m_lgMembersFull;

		private LoadedGroupController m_lgJoinRequirements;

		private LoadedGroupController m_lgDiplomacy;

		private LoadedGroupController m_lgDescription;

		private LoadedGroupController m_lgLeftButton;

		private LoadedGroupController m_lgPOIListButton;

		/// <summary>
		/// Screen-space rectangle of the description text box, cached by OnSizeChanged and read by
		/// OnKeyboardSlideIn to work out how far to shift the window.
		/// </summary>
		private BoundingRect m_AllianceDescriptionRect;

		/// <summary>
		/// Called with true when the player is in any alliance at the time of going back. When it
		/// is null the back button switch stays at index 0. Windows opened from here reopen this
		/// one with the same callback.
		/// </summary>
		private Action<bool> m_BackBtnCallback;

		/// <summary>
		/// Unsaved title text, cut to 18 characters in OnTextChanged. It is cleared only when a
		/// valid name is sent, so rejected input is shown again the next time the title is edited.
		/// </summary>
		private string m_sUserInputName;

		/// <summary>
		/// Unsaved description text, cut to 400 characters. It is cleared only when a changed
		/// description is sent.
		/// </summary>
		private string m_sUserInputDescription;

		/// <summary>
		/// Reason the join button is disabled, set by CheckJoinAlliance. An empty or whitespace
		/// value enables the button, and OnDisabledButtonClicked shows any other value.
		/// </summary>
		private string m_sJoinAllianceErrorReason;

		/// <summary>
		/// Id that was asked for. OnAllianceChange overwrites it with the loaded alliance's Id, and
		/// the reopen callbacks use it to come back to the same alliance.
		/// </summary>
		private long m_AllianceId;

		/// <summary>
		/// Set when the player's own alliance was not in DataManager.World at Open. OnUIUpdateTick
		/// retries the lookup each tick until it succeeds.
		/// </summary>
		private bool m_bWaitingForAllianceUpdate;

		/// <summary>
		/// Set while the diplomacy popup is open. UpdateAllianceRelation then leaves the relation
		/// display alone so the loading state is not overwritten, until RefreshAllianceData clears
		/// the flag.
		/// </summary>
		private bool m_bWaitingForAllianceRelationUpdate;

		/// <summary>
		/// Set by OnKeyboardSlideIn. The next text event resets the window margins and clears it
		/// again.
		/// </summary>
		private bool m_bKeyboardOpen;

		/// <summary>
		/// Set when a text box finishes editing without confirmation. The next btnClose click is
		/// then ignored once, and every click clears the flag again.
		/// </summary>
		private bool m_bKeyboardJustClosed;

		public AllianceInformationWindow(MainUI _mainUI)
			: base(_mainUI, "GUI/Alliance/AllianceInformationWindow.raw.nui", EWindowLayer.Popup1, "")
		{
		}

		/// <summary>
		/// Registers this window's template together with those of the join requirements and
		/// diplomacy popups, since Open creates both.
		/// </summary>
		public static void PreloadElements(PreloadTracker _tracker)
		{
			Window<MainUI>.AddTemplate(_tracker, "GUI/Alliance/AllianceInformationWindow.raw.nui", false);
			AllianceJoinRequirementsWindow.PreloadElements(_tracker);
			AllianceDiplomacyWindow.PreloadElements(_tracker);
		}

		/// <summary>
		/// Wires the event handlers, drops any alliance subscription and tracker left over from an
		/// earlier open, and builds the proxies. It then loads data three ways. A positive id for
		/// another alliance is loaded through a tracker. The player's own alliance id is looked up
		/// directly, or polled for if missing. Zero or a negative id loads no alliance, so nothing
		/// is shown as found.
		/// </summary>
		public void Open(long _allianceId, Action<bool> backBtnCallback)
		{
			this.m_JoinRequirementsPopup = new AllianceJoinRequirementsWindow(base.UI);
			this.m_DiplomacyPopup = new AllianceDiplomacyWindow(base.UI);
			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
			this.EventHandlers[EventType.ControlClicked] = new NuiEventHandler(this.OnButtonClicked);
			this.EventHandlers[EventType.TextChanged] = new NuiEventHandler(this.OnTextChanged);
			this.EventHandlers[EventType.KeyboardSlideIn] = new NuiEventHandler(this.OnKeyboardSlideIn);
			this.EventHandlers[EventType.SizeChanged] = new NuiEventHandler(this.OnSizeChanged);
			this.EventHandlers[EventType.ControlDisabledClicked] = new NuiEventHandler(this.OnDisabledButtonClicked);
			// Needed because the back, member list, rankings and POI buttons close through the
			// base Close(bool), which leaves the subscription and tracker in place until the next
			// Open or Close().
			if (this.m_Alliance != null)
			{
				this.m_Alliance.OnChange -= new Change(this.OnAllianceChange);
				this.m_Alliance = null;
			}
			if (this.m_AllianceTracker != null)
			{
				this.m_AllianceTracker.Disable(true);
				this.m_AllianceTracker = null;
			}
			// Both values must be set before CreateWindowObjects, which reads them to choose the
			// back button and diplomacy switch indices.
			this.m_AllianceId = _allianceId;
			this.m_BackBtnCallback = backBtnCallback;
			this.CreateWindowObjects();
			if (_allianceId > 0L)
			{
				if (_allianceId != DataManager.OwnPlayer.AllianceId)
				{
					// The callback fetches the alliance only when the tracker reports it as
					// active, but refreshes the display either way. If it never becomes active,
					// m_Alliance stays null and UpdateAllianceData shows the not-found title.
					this.m_AllianceTracker = Tracker.CreateAlliancesTracker(_allianceId, delegate(bool active)
					{
						if (active)
						{
							this.m_Alliance = DataManager.World.GetAlliances(_allianceId);
							if (this.m_Alliance != null)
							{
								this.m_Alliance.OnChange += new Change(this.OnAllianceChange);
							}
						}
						this.UpdateAllianceData();
					}, false, 0u, true);
				}
				else
				{
					// If the own alliance is not in the world data yet, the flag hands the lookup
					// to OnUIUpdateTick.
					this.m_Alliance = DataManager.World.GetAlliances(_allianceId);
					if (this.m_Alliance == null)
					{
						this.m_bWaitingForAllianceUpdate = true;
					}
					else
					{
						this.UpdateAllianceData();
					}
				}
			}
			if (this.m_Alliance != null)
			{
				this.m_Alliance.OnChange += new Change(this.OnAllianceChange);
			}
			base.Open(true);
		}

		/// <summary>
		/// Full teardown: deregisters the back handler, closes the window, then unsubscribes from
		/// the alliance and disables the tracker, so later changes no longer reach this window.
		/// </summary>
		public void Close()
		{
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			base.Close(true);
			if (this.m_Alliance != null)
			{
				this.m_Alliance.OnChange -= new Change(this.OnAllianceChange);
				this.m_Alliance = null;
			}
			if (this.m_AllianceTracker != null)
			{
				this.m_AllianceTracker.Disable(true);
				this.m_AllianceTracker = null;
			}
		}

		public override void OnNextFrame(float _deltaTime)
		{
		}

		/// <summary>
		/// Runs each UI tick. Until the awaited alliance appears it only retries the lookup. Once
		/// the alliance has loaded, or was never awaited, it refreshes the relation display every
		/// tick instead, since relations can change without any event on the shown alliance.
		/// </summary>
		public override void OnUIUpdateTick()
		{
			if (this.m_bWaitingForAllianceUpdate)
			{
				this.m_Alliance = DataManager.World.GetAlliances(this.m_AllianceId);
				if (this.m_Alliance != null)
				{
					this.m_bWaitingForAllianceUpdate = false;
					this.m_Alliance.OnChange += new Change(this.OnAllianceChange);
					this.UpdateAllianceData();
				}
			}
			else
			{
				this.UpdateAllianceRelation();
			}
		}

		/// <summary>
		/// Clears the relation wait flag and redraws everything, so that UpdateAllianceRelation
		/// writes the relation again.
		/// </summary>
		public void RefreshAllianceData()
		{
			this.m_bWaitingForAllianceRelationUpdate = false;
			this.UpdateAllianceData();
		}

		/// <summary>
		/// Creates the label controllers and sets the starting state before any data arrives. All
		/// edit switches start at 0 and the member list button starts disabled; UpdateAllianceData
		/// enables it once an alliance is known. Diplomacy switch index 0 is used when the id is
		/// the player's own alliance.
		/// </summary>
		private void CreateWindowObjects()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				this.m_lgAllianceName = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, this.Name + "@winPopup.lgTitle", this.Name + "@winPopup.lblTitle");
				this.m_lgAllianceRank = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, this.Name + "@lgAllianceRank", this.Name + "@lblAllianceRank");
				this.m_lgMembers = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, this.Name + "@lgMembers", this.Name + "@lblMembers");
				this.m_lgMembersFull = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, this.Name + "@lgMembersFull", this.Name + "@lblMembersFull");
				this.m_lgJoinRequirements = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, this.Name + "@lgJoinRequirements", this.Name + "@lblJoinRequirements");
				this.m_lgDiplomacy = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, this.Name + "@lgDiplomacy", this.Name + "@lblDiplomacy");
				this.m_lgDescription = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, this.Name + "@lgDescription", this.Name + "@lblDescription");
				this.m_lgLeftButton = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Custom, factory, this.Name + "@lgLeftButton", null);
				this.m_lgPOIListButton = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Custom, factory, this.Name + "@lgPOIListButton", null);
				SwitchProxy swtBackButton = factory.Create<SwitchProxy>(this.Name + "@swtBackButton");
				SwitchProxy swtDiplomacy = factory.Create<SwitchProxy>(this.Name + "@swtDiplomacy");
				SwitchProxy swtEditTitle = factory.Create<SwitchProxy>(this.Name + "@swtEditTitle");
				SwitchProxy swtEditJoinRequirements = factory.Create<SwitchProxy>(this.Name + "@swtEditJoinRequirements");
				SwitchProxy swtEditDiplomacy = factory.Create<SwitchProxy>(this.Name + "@swtEditDiplomacy");
				SwitchProxy swtEditDescription = factory.Create<SwitchProxy>(this.Name + "@swtEditDescription");
				ButtonProxy buttonProxy = factory.Create<ButtonProxy>(this.Name + "@btnMemberList");
				SwitchProxy swtAllianceFound = factory.Create<SwitchProxy>(this.Name + "@swtAllianceFound");
				swtBackButton.CurrentIndex = ((this.m_BackBtnCallback == null) ? 0 : 1);
				swtDiplomacy.CurrentIndex = ((this.m_AllianceId == DataManager.OwnPlayer.AllianceId) ? 0 : 1);
				swtEditTitle.CurrentIndex = 0;
				swtEditJoinRequirements.CurrentIndex = 0;
				swtEditDiplomacy.CurrentIndex = 0;
				swtEditDescription.CurrentIndex = 0;
				buttonProxy.Enabled = false;
				swtAllianceFound.CurrentIndex = 0;
				TextBoxProxy txtTitle = factory.Create<TextBoxProxy>(this.Name + "@winPopup.txtTitle");
				TextBoxProxy txtDescription = factory.Create<TextBoxProxy>(this.Name + "@txtDescription");
				txtTitle.ActionButtonType = KeyboardActionButtonType.Send;
				txtTitle.ActionButtonText = Localization.Translate("Send");
				txtTitle.KeyboardType = KeyboardType.Default;
				// These limits match the 18 and 400 used to cut input and to compute the
				// characters-left counters in OnTextChanged and the edit handlers.
				txtTitle.MaxTextLength = 18;
				txtDescription.ActionButtonType = KeyboardActionButtonType.Send;
				txtDescription.ActionButtonText = Localization.Translate("Send");
				txtDescription.KeyboardType = KeyboardType.Default;
				txtDescription.MaxTextLength = 400;
			});
		}

		/// <summary>
		/// Leaves edit mode first in every case, then either sends the name with a loading state or
		/// shows a validation message. On a rejected name m_sUserInputName keeps the text, so the
		/// next edit shows it again.
		/// </summary>
		private void SetAllianceName()
		{
			AllianceInformationWindow.ENameValidationReason eReason;
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				this.ResetNameField(factory);
			});
			if (this.IsNameValid(this.m_sUserInputName, out eReason))
			{
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					this.m_lgAllianceName.ShowLoadingState(true, factory);
				});
				// OnSetNameResult removes the loading state only on failure. On success it stays
				// until the display is redrawn.
				this.m_Alliance.SetName(this.m_sUserInputName, new Action<ESimulationErrorCode>(this.OnSetNameResult));
				this.m_sUserInputName = string.Empty;
				return;
			}
			this.ShowError(eReason);
		}

		/// <summary>
		/// Shows a red fading message for three of the reasons. Any other value, NoChange for
		/// example, closes the edit with no message.
		/// </summary>
		private void ShowError(AllianceInformationWindow.ENameValidationReason _eReason)
		{
			switch (_eReason)
			{
			case AllianceInformationWindow.ENameValidationReason.MinCharacterLimit:
				Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("PlayerNameErrorTooShort"), "CodeRed");
				break;
			case AllianceInformationWindow.ENameValidationReason.IllegalChars:
				Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("AllianceNameErrorInvalidCharacters"), "CodeRed");
				break;
			case AllianceInformationWindow.ENameValidationReason.BadWord:
				Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("PlayerNameErrorBadWord"), "CodeRed");
				break;
			}
		}

		/// <summary>
		/// Checks in a fixed order, and the first failing check decides the reason. The order is
		/// bad word, then fewer than 3 characters, null or empty, then any character that is
		/// neither allowed nor whitespace, then the same text as the current name. So "AB" gives
		/// MinCharacterLimit, "Al_x" gives IllegalChars because '_' is neither a letter, a digit
		/// nor '-', and "A-B C" passes unless it equals the current name. The bad-word check reads
		/// m_sUserInputName, which is the value SetAllianceName passes in.
		/// </summary>
		private bool IsNameValid(string _sName, out AllianceInformationWindow.ENameValidationReason _eReason)
		{
			_eReason = AllianceInformationWindow.ENameValidationReason.Valid;
			if (ClientProfanityFilter.CheckForBadWord(this.m_sUserInputName) != null)
			{
				_eReason = AllianceInformationWindow.ENameValidationReason.BadWord;
			}
			else if (string.IsNullOrEmpty(_sName) || _sName.Length < 3)
			{
				_eReason = AllianceInformationWindow.ENameValidationReason.MinCharacterLimit;
			}
			else if (_sName.Any((char c) => !this.AllianceNameCharIsAllowed(c) && !char.IsWhiteSpace(c)))
			{
				_eReason = AllianceInformationWindow.ENameValidationReason.IllegalChars;
			}
			else if (_sName == this.m_Alliance.Name)
			{
				_eReason = AllianceInformationWindow.ENameValidationReason.NoChange;
			}
			return _eReason == AllianceInformationWindow.ENameValidationReason.Valid;
		}

		/// <summary>
		/// char.IsLetterOrDigit uses Unicode categories, so letters from any script pass, not only
		/// ASCII.
		/// </summary>
		private bool AllianceNameCharIsAllowed(char _c)
		{
			return char.IsLetterOrDigit(_c) || this.ALLOWED_CHARS_OVERRIDE.Contains(_c);
		}

		/// <summary>
		/// Everything runs inside one proxy update. It leaves edit mode, replaces the buffered text
		/// with its profanity-filtered form, and sends it only when that differs from the current
		/// description. Text that is unchanged after filtering stays buffered and nothing is sent.
		/// </summary>
		private void SetAllianceDescription()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				this.ResetDescriptionField(factory);
				this.m_sUserInputDescription = ClientProfanityFilter.FilterString(this.m_sUserInputDescription);
				if (this.m_sUserInputDescription != this.m_Alliance.Description)
				{
					this.m_lgDescription.ShowLoadingState(true, factory);
					this.m_Alliance.SetDescription(this.m_sUserInputDescription, new Action<ESimulationErrorCode>(this.OnSetDescriptionResult));
					this.m_sUserInputDescription = string.Empty;
				}
			});
		}

		/// <summary>
		/// Moves the description switches back to display mode and ends editing in the text box.
		/// Used on save and when editing ends without confirmation.
		/// </summary>
		private void ResetDescriptionField(ProxyFactory _factory)
		{
			SwitchProxy swtEditDescription = _factory.Create<SwitchProxy>(this.Name + "@swtEditDescription");
			SwitchProxy swtDescription = _factory.Create<SwitchProxy>(this.Name + "@swtDescription");
			TextBoxProxy txtDescription = _factory.Create<TextBoxProxy>(this.Name + "@txtDescription");
			swtEditDescription.CurrentIndex = 1;
			swtDescription.CurrentIndex = 0;
			txtDescription.StopEdit();
		}

		/// <summary>
		/// Same as ResetDescriptionField for the title, using the winPopup-prefixed control paths.
		/// </summary>
		private void ResetNameField(ProxyFactory _factory)
		{
			SwitchProxy swtEditTitle = _factory.Create<SwitchProxy>(this.Name + "@winPopup.swtEditTitle");
			SwitchProxy swtTitle = _factory.Create<SwitchProxy>(this.Name + "@winPopup.swtTitle");
			TextBoxProxy txtTitle = _factory.Create<TextBoxProxy>(this.Name + "@winPopup.txtTitle");
			swtEditTitle.CurrentIndex = 1;
			swtTitle.CurrentIndex = 0;
			txtTitle.StopEdit();
		}

		/// <summary>
		/// Rebuilds the whole display in one proxy batch, then refreshes the relation. One pass
		/// over the members both counts them and finds the player's own entry. That entry decides
		/// between the member layout, which has the leave button and role-based edit switches, and
		/// the join layout, which runs CheckJoinAlliance. Both title and description switches go
		/// back to index 0, so an edit in progress is left whenever the alliance changes.
		/// </summary>
		private void UpdateAllianceData()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				int memberCount = 0;
				IAllianceMember allianceMember = null;
				SwitchProxy swtMembersCount = factory.Create<SwitchProxy>(this.Name + "@swtMembersCount");
				SwitchProxy swtEditTitle = factory.Create<SwitchProxy>(this.Name + "@swtEditTitle");
				SwitchProxy swtEditJoinRequirements = factory.Create<SwitchProxy>(this.Name + "@swtEditJoinRequirements");
				SwitchProxy swtEditDiplomacy = factory.Create<SwitchProxy>(this.Name + "@swtEditDiplomacy");
				SwitchProxy swtEditDescription = factory.Create<SwitchProxy>(this.Name + "@swtEditDescription");
				SwitchProxy swtLeftButton = factory.Create<SwitchProxy>(this.Name + "@swtLeftButton");
				SwitchProxy swtTitle = factory.Create<SwitchProxy>(this.Name + "@winPopup.swtTitle");
				SwitchProxy swtDescription = factory.Create<SwitchProxy>(this.Name + "@swtDescription");
				SwitchProxy swtAllianceFound = factory.Create<SwitchProxy>(this.Name + "@swtAllianceFound");
				ButtonProxy memberListButton = factory.Create<ButtonProxy>(this.Name + "@btnMemberList");
				// Alliance not loaded or not found: shows the not-found title and alternate
				// switch, and leaves the other labels as they were.
				if (this.m_Alliance == null)
				{
					this.m_lgAllianceName.SetText(Localization.Translate("AllianceNotFoundTitle"), factory);
					swtAllianceFound.CurrentIndex = 1;
					swtEditTitle.CurrentIndex = 0;
				}
				else
				{
					swtAllianceFound.CurrentIndex = 0;
					this.m_lgLeftButton.ShowLoadingState(false, factory);
					this.m_lgPOIListButton.ShowLoadingState(false, factory);
					memberListButton.Enabled = true;
					foreach (IAllianceMember current in this.m_Alliance.AllMembers)
					{
						memberCount++;
						if (DataManager.OwnPlayer != null && current.PlayerId == DataManager.OwnPlayer.PlayerId)
						{
							allianceMember = current;
						}
					}
					if (this.m_Alliance.Name != null)
					{
						// Name and description are escaped so that user text is not read as label
						// markup. Null values leave the previous text in place.
						this.m_lgAllianceName.SetText(LabelProxy.EscapeBBControlChars(this.m_Alliance.Name), factory);
					}
					this.m_lgAllianceRank.SetText(Numbers.Format(this.m_Alliance.Rank), factory);
					// Below the limit the normal label is used; at or above it, the label at
					// switch index 1. For example, with a limit of 50, 49 members shows "49 of 50"
					// at index 0, and 50 members uses the full label.
					if (memberCount < MDMain.Instance.Globals.AllianceMemberLimit)
					{
						this.m_lgMembers.SetText(Localization.TranslateFormat("MembersCountXofY", new object[]
						{
							Numbers.Format(memberCount),
							Numbers.Format(MDMain.Instance.Globals.AllianceMemberLimit)
						}), factory);
						swtMembersCount.CurrentIndex = 0;
					}
					else
					{
						this.m_lgMembersFull.SetText(Localization.TranslateFormat("MembersCountXofY", new object[]
						{
							Numbers.Format(memberCount),
							Numbers.Format(MDMain.Instance.Globals.AllianceMemberLimit)
						}), factory);
						swtMembersCount.CurrentIndex = 1;
					}
					// JoinMinLevel 0 shows the invite-only text and 1 shows "None". Any other
					// value is shown as the required level. The same cases drive
					// CheckJoinAlliance.
					short joinMinLevel = this.m_Alliance.JoinMinLevel;
					if (joinMinLevel != 0)
					{
						if (joinMinLevel != 1)
						{
							this.m_lgJoinRequirements.SetText(Localization.TranslateFormat("RequiresLevelX", new object[]
							{
								Numbers.Format((int)this.m_Alliance.JoinMinLevel)
							}), factory);
						}
						else
						{
							this.m_lgJoinRequirements.SetText(Localization.Translate("None"), factory);
						}
					}
					else
					{
						this.m_lgJoinRequirements.SetText(Localization.Translate("InviteOnly"), factory);
					}
					if (this.m_Alliance.Description != null)
					{
						this.m_lgDescription.SetText(LabelProxy.EscapeBBControlChars(this.m_Alliance.Description), factory);
					}
					if (allianceMember != null)
					{
						// Only members with role 3 get the title, join requirement and description
						// edit switches at index 1. Every other role gets index 0.
						if (allianceMember.Role == 3)
						{
							swtEditTitle.CurrentIndex = 1;
							swtEditJoinRequirements.CurrentIndex = 1;
							swtEditDescription.CurrentIndex = 1;
						}
						else
						{
							swtEditTitle.CurrentIndex = 0;
							swtEditJoinRequirements.CurrentIndex = 0;
							swtEditDescription.CurrentIndex = 0;
						}
						// Resets the leave button in case an earlier leave attempt left it in its
						// loading state.
						swtLeftButton.CurrentIndex = 1;
						SwitchProxy swtLeaveLoading = factory.Create<SwitchProxy>(this.Name + "@swtLeaveLoading");
						ButtonProxy buttonProxy = factory.Create<ButtonProxy>(this.Name + "@btnLeave");
						swtLeaveLoading.CurrentIndex = 0;
						buttonProxy.Enabled = true;
					}
					else
					{
						swtEditTitle.CurrentIndex = 0;
						swtEditJoinRequirements.CurrentIndex = 0;
						swtEditDescription.CurrentIndex = 0;
						swtLeftButton.CurrentIndex = 0;
						this.CheckJoinAlliance(factory);
					}
					swtDescription.CurrentIndex = 0;
				}
				swtTitle.CurrentIndex = 0;
			});
			this.UpdateAllianceRelation();
		}

		/// <summary>
		/// Only runs its main branch when the world, the player and a positive own alliance id
		/// exist. Otherwise it shows "NA" and turns diplomacy editing off. It writes nothing when
		/// viewing the own alliance, when the shown alliance is null, while a diplomacy edit is
		/// pending, or when the own alliance is not loaded.
		/// </summary>
		private void UpdateAllianceRelation()
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				SwitchProxy swtEditDiplomacy = factory.Create<SwitchProxy>(this.Name + "@swtEditDiplomacy");
				SwitchProxy swtDiplomacyFlags = factory.Create<SwitchProxy>(this.Name + "@swtDiplomacyFlags");
				if (DataManager.World != null && DataManager.OwnPlayer != null && DataManager.OwnPlayer.AllianceId > 0L)
				{
					if (!this.m_bWaitingForAllianceRelationUpdate && this.m_Alliance != null && DataManager.OwnPlayer.AllianceId != this.m_Alliance.Id)
					{
						IAlliance alliances = DataManager.World.GetAlliances(DataManager.OwnPlayer.AllianceId);
						if (alliances != null)
						{
							// The relation starts at 0 and stays 0 when the own alliance has no
							// entry for the shown one. Values 1, 2 and 3 map to the allied,
							// non-aggression and enemy texts. Any other value leaves the label as
							// it was, but is still used as the flag switch index.
							byte relation = 0;
							foreach (IAllianceRelation current in alliances.AllRelations)
							{
								if (current.OtherAllianceId == this.m_Alliance.Id)
								{
									relation = current.Relation;
									break;
								}
							}
							if (relation != 0)
							{
								if (relation != 1)
								{
									if (relation != 2)
									{
										if (relation == 3)
										{
											this.m_lgDiplomacy.SetText(Localization.Translate("Enemy"), factory);
										}
									}
									else
									{
										this.m_lgDiplomacy.SetText(Localization.Translate("Non_Aggression_Pact"), factory);
									}
								}
								else
								{
									this.m_lgDiplomacy.SetText(Localization.Translate("Allied"), factory);
								}
							}
							else
							{
								this.m_lgDiplomacy.SetText(Localization.Translate("None"), factory);
							}
							foreach (IAllianceMember current2 in alliances.AllMembers)
							{
								if (current2.PlayerId == DataManager.OwnPlayer.PlayerId)
								{
									// Roles 3 and 2 of the player's own alliance may edit
									// diplomacy. The loop checks every member without stopping
									// early, and the last matching entry wins.
									if (current2.Role == 3 || current2.Role == 2)
									{
										swtEditDiplomacy.CurrentIndex = 1;
									}
									else
									{
										swtEditDiplomacy.CurrentIndex = 0;
									}
								}
							}
							swtDiplomacyFlags.CurrentIndex = relation;
						}
					}
				}
				else
				{
					this.m_lgDiplomacy.SetText(Localization.Translate("NA"), factory);
					swtEditDiplomacy.CurrentIndex = 0;
					swtDiplomacyFlags.CurrentIndex = 0;
				}
			});
		}

		/// <summary>
		/// Ignored while the window is closed. It keeps m_AllianceId in step with the loaded
		/// alliance before redrawing, so the reopen callbacks use the current id.
		/// </summary>
		private void OnAllianceChange(ChangeReason _reason)
		{
			if (this.IsOpen)
			{
				if (this.m_Alliance != null)
				{
					this.m_AllianceId = this.m_Alliance.Id;
				}
				this.UpdateAllianceData();
			}
		}

		/// <summary>
		/// Only the description box's size matters. Its local bounds are turned into screen space
		/// with the node-to-screen matrix, so they can be compared with the keyboard rectangle.
		/// </summary>
		private void OnSizeChanged(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == "wndDescriptionTextBox")
			{
				WindowSizeEventData windowSizeEventData = (WindowSizeEventData)_eventProperties.Data;
				this.m_AllianceDescriptionRect = Matrix3x2.TransformRect(windowSizeEventData.NodeToScreenMatrix, windowSizeEventData.BoundingRectLocal);
			}
		}

		/// <summary>
		/// For the description box, shifts the whole window by the gap between the bottom of the
		/// event's rectangle and the bottom of the cached description rectangle. For example, 600
		/// and 800 give a translation of -200, which sets MarginTop to -200 and MarginBottom to
		/// 200. OnTextChanged sets both margins back to 0.
		/// </summary>
		private void OnKeyboardSlideIn(EventProperties _eventProperties)
		{
			this.m_bKeyboardOpen = true;
			if (_eventProperties.SourceName == "txtDescription")
			{
				float translation = ((BoundingRect)_eventProperties.Data).BottomLeft.Y - this.m_AllianceDescriptionRect.BottomLeft.Y;
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
				{
					WindowProxy windowProxy = _factory.Create<WindowProxy>(string.Format("{0}@", this.Name));
					windowProxy.MarginTop = new Measure
					{
						Unit = Unit.Pixel,
						Count = translation
					};
					windowProxy.MarginBottom = new Measure
					{
						Unit = Unit.Pixel,
						Count = -translation
					};
				});
			}
		}

		/// <summary>
		/// Same handling as btnBack. Base Close(bool) is used here, so the alliance subscription
		/// and tracker stay until the next Open.
		/// </summary>
		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			this.Close(false);
			if (this.m_BackBtnCallback != null)
			{
				this.m_BackBtnCallback(DataManager.OwnPlayer.AllianceId > 0L);
			}
		}

		/// <summary>
		/// Picks the click switch by Version.UseOldVersion and then always clears
		/// m_bKeyboardJustClosed. Buttons that open another window close this one first and pass a
		/// callback that reopens it with the same id and back callback.
		/// </summary>
		private void OnButtonClicked(EventProperties _eventProperties)
		{
			if (Version.UseOldVersion)
			{
				this.UseOldVersion_OnButtonClicked(_eventProperties);
			}
			else
			{
				switch (_eventProperties.SourceName)
				{
				// Skipped right after a text box closed without confirmation, so the click that
				// dismissed the keyboard does not also close the window.
				case "btnClose":
					if (!this.m_bKeyboardJustClosed)
					{
						this.Close();
					}
					break;
				case "btnBack":
					BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
					this.Close(false);
					if (this.m_BackBtnCallback != null)
					{
						this.m_BackBtnCallback(DataManager.OwnPlayer.AllianceId > 0L);
					}
					break;
				// The loading state stays on the label until the alliance change that follows an
				// edit redraws it.
				case "btnEditJoinRequirements":
					if (this.m_Alliance != null)
					{
						this.m_JoinRequirementsPopup.Open(this.m_Alliance);
						NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
						{
							this.m_lgJoinRequirements.ShowLoadingState(true, factory);
						});
					}
					break;
				// Reads the current relation to preset the popup, and sets the wait flag so that
				// per-tick relation refreshes do not overwrite the loading state meanwhile.
				case "btnEditDiplomacy":
					if (this.m_Alliance != null && DataManager.OwnPlayer.AllianceId > 0L)
					{
						IAlliance alliances = DataManager.World.GetAlliances(DataManager.OwnPlayer.AllianceId);
						byte relation = 0;
						this.m_bWaitingForAllianceRelationUpdate = true;
						foreach (IAllianceRelation current in alliances.AllRelations)
						{
							if (current.OtherAllianceId == this.m_Alliance.Id)
							{
								relation = current.Relation;
								break;
							}
						}
						this.m_DiplomacyPopup.Open(relation, this.m_Alliance.Id);
						NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
						{
							this.m_lgDiplomacy.ShowLoadingState(true, factory);
						});
					}
					break;
				// Keeps unsaved input if there is any. Otherwise it fills the box with the current
				// name cut to 18 characters. For example, a 20-character name becomes its first 18
				// characters, and the counter shows 0.
				case "btnEditTitle":
					NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
					{
						if (Version.UseOldVersion)
						{
							this.UseOldVersion_AllianceNameEdit(factory);
						}
						else
						{
							SwitchProxy swtEditTitle = factory.Create<SwitchProxy>(this.Name + "@winPopup.swtEditTitle");
							SwitchProxy swtTitle = factory.Create<SwitchProxy>(this.Name + "@winPopup.swtTitle");
							TextBoxProxy txtTitle = factory.Create<TextBoxProxy>(this.Name + "@winPopup.txtTitle");
							LabelProxy labelProxy = factory.Create<LabelProxy>(this.Name + "@grpSaveButton.lblTitleCharactersLeft");
							swtTitle.CurrentIndex = 1;
							if (string.IsNullOrEmpty(this.m_sUserInputName))
							{
								string sUserInputName = this.m_Alliance.Name.Substring(0, System.Math.Min(this.m_Alliance.Name.Length, 18));
								txtTitle.Text = sUserInputName;
								this.m_sUserInputName = sUserInputName;
							}
							else
							{
								txtTitle.Text = this.m_sUserInputName;
							}
							labelProxy.Text = Numbers.Format(18 - this.m_sUserInputName.Length);
							txtTitle.StartEdit();
						}
					});
					break;
				case "btnSaveTitle":
					this.SetAllianceName();
					break;
				// Same buffer-or-seed rule as the title. The counter shows 400 minus the length of
				// the text placed in the box.
				case "btnEditDescription":
					NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
					{
						SwitchProxy swtEditDescription = factory.Create<SwitchProxy>(this.Name + "@swtEditDescription");
						SwitchProxy swtDescription = factory.Create<SwitchProxy>(this.Name + "@swtDescription");
						TextBoxProxy txtDescription = factory.Create<TextBoxProxy>(this.Name + "@txtDescription");
						LabelProxy labelProxy = factory.Create<LabelProxy>(this.Name + "@grpSaveButton.lblDescriptionCharactersLeft");
						swtEditDescription.CurrentIndex = 0;
						swtDescription.CurrentIndex = 1;
						if (string.IsNullOrEmpty(this.m_sUserInputDescription))
						{
							txtDescription.Text = this.m_Alliance.Description;
							this.m_sUserInputDescription = this.m_Alliance.Description;
						}
						else
						{
							txtDescription.Text = this.m_sUserInputDescription;
						}
						labelProxy.Text = Numbers.Format(400 - this.m_sUserInputDescription.Length);
						txtDescription.StartEdit();
					});
					break;
				case "btnSaveDescription":
					this.SetAllianceDescription();
					break;
				case "btnMemberList":
					BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
					this.Close(false);
					this.UI.OpenAllianceMemberRosterWindow(DataManager.World.GetAlliances(this.m_AllianceId), delegate
					{
						this.UI.OpenAllianceInformationWindow(this.m_AllianceId, this.m_BackBtnCallback);
					});
					break;
				// A player already in a different alliance must confirm the switch first.
				// Otherwise the join is sent at once. In both cases the second callback, once
				// active, opens this window again for the player's new alliance id.
				case "btnJoin":
					if (DataManager.OwnPlayer.AllianceId > 0L && DataManager.OwnPlayer.AllianceId != this.m_AllianceId)
					{
						IAlliance alliance = DataManager.OwnPlayer.GetAlliance();
						string ownAllianceName = "";
						if (alliance != null)
						{
							ownAllianceName = alliance.Name;
						}
						string messageTitle = Localization.Translate("SwitchAlliancesPopupWindowTitle");
						string messageBody = Localization.TranslateFormat("SwitchAlliancesPopupWindowMessage", new object[]
						{
							ownAllianceName,
							this.m_Alliance.Name
						});
						this.UI.OpenMessageConfirmationWindow(messageTitle, messageBody, delegate(bool result)
						{
							if (result)
							{
								AllianceExtensions.JoinAlliance(this.m_AllianceId, delegate(ESimulationErrorCode simResult)
								{
									this.OnJoinAllianceResult(simResult);
									ErrorHandling.OnJoinAllianceResult(simResult);
								}, delegate(bool active)
								{
									if (active)
									{
										Application.Instance.MainUI.OpenAllianceInformationWindow(DataManager.OwnPlayer.AllianceId, this.m_BackBtnCallback);
									}
								});
							}
						});
					}
					else
					{
						AllianceExtensions.JoinAlliance(this.m_AllianceId, delegate(ESimulationErrorCode simResult)
						{
							this.OnJoinAllianceResult(simResult);
							ErrorHandling.OnJoinAllianceResult(simResult);
						}, delegate(bool active)
						{
							if (active)
							{
								Application.Instance.MainUI.OpenAllianceInformationWindow(DataManager.OwnPlayer.AllianceId, this.m_BackBtnCallback);
							}
						});
					}
					break;
				// The leave button goes into its loading state before the confirmation. Cancelling
				// restores it, and OnLeaveAlliance restores it after any result.
				case "btnLeave":
				{
					this.SetLeaveLoadingState(true);
					string messageTitle = Localization.Translate("LeaveAllianceConfirmationTitle");
					string messageBody = Localization.TranslateFormat("LeaveAllianceConfirmationMessage", new object[]
					{
						this.m_Alliance.Name
					});
					this.UI.OpenMessageConfirmationWindow(messageTitle, messageBody, delegate(bool bClickedOkay)
					{
						if (bClickedOkay)
						{
							AllianceExtensions.LeaveAlliance(this.m_Alliance.Name, new Action<ESimulationErrorCode, string>(this.OnLeaveAlliance));
						}
						else
						{
							this.SetLeaveLoadingState(false);
						}
					});
					break;
				}
				// Only a positive channel id sends the link. The window closes right away without
				// waiting for the send result, and only InvalidAllianceId gets a message here.
				case "btnShareWindow":
					Application.Instance.Messenger.OpenChannelSelection(delegate(long _channelId)
					{
						if (_channelId > 0L)
						{
							DataManager.GameStateCommand(delegate(AsyncCallback callback)
							{
								DataManager.GameStateChannel.BeginCreateLinkMessageAlliance(_channelId, this.m_Alliance.Id, callback, null);
							}, delegate(IAsyncResult result)
							{
								ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndCreateLinkMessageAlliance(result);
								if (eSimulationErrorCode == ESimulationErrorCode.InvalidAllianceId)
								{
									Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SharedLinkErrorAllianceInvalid"), "CodeRed");
								}
							});
							this.Close();
						}
					});
					break;
				case "btnRankings":
					BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
					this.Close(false);
					Application.Instance.MainUI.OpenRankingsWindow(ERankingType.Alliance, this.m_Alliance.Id, delegate
					{
						this.UI.OpenAllianceInformationWindow(this.m_AllianceId, this.m_BackBtnCallback);
					});
					break;
				case "btnPOIList":
					BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
					this.Close(false);
					Application.Instance.RegionView.UI.OpenAlliancePOIListWindow(DataManager.World.GetAlliances(this.m_AllianceId), delegate
					{
						this.UI.OpenAllianceInformationWindow(this.m_AllianceId, this.m_BackBtnCallback);
					});
					break;
				}
			}
			this.m_bKeyboardJustClosed = false;
		}

		/// <summary>
		/// Tapping the disabled join button explains why it is disabled, using the reason stored by
		/// CheckJoinAlliance.
		/// </summary>
		public void OnDisabledButtonClicked(EventProperties _eventProperties)
		{
			if (!string.IsNullOrWhiteSpace(this.m_sJoinAllianceErrorReason))
			{
				Application.Instance.MainUI.ShowFadingErrorText(this.m_sJoinAllianceErrorReason, "CodeRed");
			}
		}

		/// <summary>
		/// On success it plays the leave sound, shows a confirmation, closes this window and opens
		/// the player's base information. Every result is passed to ErrorHandling.
		/// </summary>
		private void OnLeaveAlliance(ESimulationErrorCode _simResult, string _sAllianceName)
		{
			if (_simResult == ESimulationErrorCode.Success)
			{
				Application.Instance.PlaySoundOnce(AudioEvents.ui_jingle_alliance_left, null, null, null);
				Application.Instance.MainUI.ShowFadingErrorText(Localization.TranslateFormat("LeftAllianceConfirmation", new object[]
				{
					_sAllianceName
				}), "CodeWhite");
				this.Close();
				Application.Instance.RegionView.UI.OpenBaseInformationFromPlayer(DataManager.OwnPlayer.PlayerId, null);
				ErrorHandling.OnLeaveAllianceResult(ESimulationErrorCode.Success);
			}
			else
			{
				ErrorHandling.OnLeaveAllianceResult(_simResult);
			}
			this.SetLeaveLoadingState(false);
		}

		/// <summary>
		/// The same switch and button pair is used for the loading and idle states. Only loading
		/// starts the spinner animation; going idle just moves the switch back.
		/// </summary>
		private void SetLeaveLoadingState(bool _bLoading)
		{
			NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
			{
				SwitchProxy swtLeaveLoading = factory.Create<SwitchProxy>(this.Name + "@swtLeaveLoading");
				ButtonProxy buttonProxy = factory.Create<ButtonProxy>(this.Name + "@btnLeave");
				swtLeaveLoading.CurrentIndex = (_bLoading ? 1 : 0);
				buttonProxy.Enabled = !_bLoading;
				if (_bLoading)
				{
					AnimationProxy animationProxy = factory.Create<AnimationProxy>(this.Name + "@aniLeaveLoading");
					animationProxy.CurrentState = new AnimationProxy.State
					{
						NextTrack = EAnimationTrack.Custom0Begin,
						StartTrack = new EAnimationTrack?(EAnimationTrack.None)
					};
				}
			});
		}

		/// <summary>
		/// Works out why the player may not join, if there is a reason, and enables the join button
		/// only when there is none. Level 0 always blocks with the no-invitation text. A level
		/// above 1 checks only the player's main-base HQ level. Level 1 checks the member limit
		/// first. It then checks whether the player would leave another alliance in which they are
		/// its only role-3 member while others remain.
		/// </summary>
		private void CheckJoinAlliance(ProxyFactory _factory)
		{
			this.m_sJoinAllianceErrorReason = "";
			short joinMinLevel = this.m_Alliance.JoinMinLevel;
			if (joinMinLevel != 0)
			{
				if (joinMinLevel != 1)
				{
					int playerHqLevel = DataManager.OwnPlayer.GetMainBase().PlayerHqLevel;
					if (playerHqLevel < this.m_Alliance.JoinMinLevel)
					{
						this.m_sJoinAllianceErrorReason = Localization.TranslateFormat("RequiresLevelX", new object[]
						{
							Numbers.Format((int)this.m_Alliance.JoinMinLevel)
						});
					}
				}
				else
				{
					int memberCount = 0;
					int allianceMemberLimit = MDMain.Instance.Globals.AllianceMemberLimit;
					bool bIsOwnAllianceLeader = false;
					int ownLeaderCount = 0;
					int ownMemberCount = 0;
					IAlliance alliance = DataManager.OwnPlayer.GetAlliance();
					if (alliance != null)
					{
						foreach (IAllianceMember current in alliance.AllMembers)
						{
							ownMemberCount++;
							if (current.Role == 3)
							{
								ownLeaderCount++;
								if (current.PlayerId == DataManager.OwnPlayer.PlayerId)
								{
									bIsOwnAllianceLeader = true;
								}
							}
						}
					}
					foreach (IAllianceMember current2 in this.m_Alliance.AllMembers)
					{
						memberCount++;
					}
					// With a limit of 50, 50 members block the join. The last-leader check below
					// is only reached when there is room.
					if (memberCount >= allianceMemberLimit)
					{
						this.m_sJoinAllianceErrorReason = Localization.TranslateFormat("ErrorJoinAllianceMaxMemberLimit", new object[]
						{
							memberCount,
							allianceMemberLimit
						});
					}
					else if (alliance != null && alliance.Id != this.m_Alliance.Id && bIsOwnAllianceLeader && ownLeaderCount <= 1 && ownMemberCount > 1)
					{
						this.m_sJoinAllianceErrorReason = Localization.TranslateFormat("ErrorJoinAllianceLastLeader", new object[]
						{
							memberCount,
							allianceMemberLimit
						});
					}
				}
			}
			else
			{
				this.m_sJoinAllianceErrorReason = Localization.TranslateFormat("ErrorJoinAllianceNoInvitation", new object[]
				{
					this.m_Alliance.JoinMinLevel.ToString()
				});
			}
			ButtonProxy buttonProxy = _factory.Create<ButtonProxy>(this.Name + "@btnJoin");
			buttonProxy.Enabled = string.IsNullOrWhiteSpace(this.m_sJoinAllianceErrorReason);
		}

		/// <summary>
		/// Handles only success, kick-list and unmet-condition results. ErrorHandling is called
		/// with the same code afterwards by the callers. For an unmet condition, the button is
		/// disabled only when the main base exists and its HQ level is below JoinMinLevel.
		/// </summary>
		private void OnJoinAllianceResult(ESimulationErrorCode _simResult)
		{
			if (_simResult == ESimulationErrorCode.Success)
			{
				Application.Instance.MainUI.ShowFadingErrorText(Localization.TranslateFormat("JoinedAllianceConfirmation", new object[]
				{
					this.m_Alliance.Name
				}), "CodeWhite");
				return;
			}
			if (_simResult == ESimulationErrorCode.AllianceMemberInKickList)
			{
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					ButtonProxy buttonProxy = factory.Create<ButtonProxy>(this.Name + "@btnJoin");
					LabelProxy labelProxy = factory.Create<LabelProxy>(this.Name + "@lblJoinError");
					buttonProxy.Enabled = false;
					labelProxy.Text = Localization.Translate("ErrorJoinAllianceMemberInKickedList");
				});
				return;
			}
			if (_simResult == ESimulationErrorCode.AllianceJoinConditionNotMet)
			{
				IBase mainBase = DataManager.OwnPlayer.GetBase(DataManager.OwnPlayer.MainBase);
				if (mainBase != null)
				{
					int playerHqLevel = DataManager.OwnPlayer.GetMainBase().PlayerHqLevel;
					if (playerHqLevel < this.m_Alliance.JoinMinLevel)
					{
						NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
						{
							ButtonProxy buttonProxy = factory.Create<ButtonProxy>(this.Name + "@btnJoin");
							LabelProxy labelProxy = factory.Create<LabelProxy>(this.Name + "@lblJoinError");
							buttonProxy.Enabled = false;
							labelProxy.Text = Localization.TranslateFormat("ErrorJoinAllianceHQToLow", new object[]
							{
								this.m_Alliance.JoinMinLevel.ToString()
							});
						});
						return;
					}
				}
			}
		}

		/// <summary>
		/// Turns off the title loading state only on failure. On success the following alliance
		/// change redraws the title.
		/// </summary>
		private void OnSetNameResult(ESimulationErrorCode _simResult)
		{
			ErrorHandling.OnSetAllianceNameResult(_simResult);
			if (_simResult != ESimulationErrorCode.Success)
			{
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					this.m_lgAllianceName.ShowLoadingState(false, factory);
				});
			}
		}

		/// <summary>
		/// Same pattern as OnSetNameResult, for the description label.
		/// </summary>
		private void OnSetDescriptionResult(ESimulationErrorCode _simResult)
		{
			ErrorHandling.OnSetDescriptionResult(_simResult);
			if (_simResult != ESimulationErrorCode.Success)
			{
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					this.m_lgDescription.ShowLoadingState(false, factory);
				});
			}
		}

		/// <summary>
		/// The first text event after the keyboard opened also resets the margins set in
		/// OnKeyboardSlideIn. Input is cut to the field limit, and if anything was cut off the box
		/// is overwritten. For example, pasting 25 characters into the title keeps 18, and the
		/// counter shows 0. Confirmed text saves at once. Unconfirmed text leaves edit mode and
		/// sets m_bKeyboardJustClosed.
		/// </summary>
		private void OnTextChanged(EventProperties _eventProperties)
		{
			TextEventData eventData = (TextEventData)_eventProperties.Data;
			if (this.m_bKeyboardOpen)
			{
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
				{
					WindowProxy windowProxy = _factory.Create<WindowProxy>(this.Name + "@");
					windowProxy.MarginTop = new Measure
					{
						Unit = Unit.Pixel,
						Count = 0f
					};
					windowProxy.MarginBottom = new Measure
					{
						Unit = Unit.Pixel,
						Count = 0f
					};
				});
				this.m_bKeyboardOpen = false;
			}
			string sNewText = ((TextEventData)_eventProperties.Data).Text;
			if (_eventProperties.SourcePath.Contains("txtTitle"))
			{
				this.m_sUserInputName = sNewText.Substring(0, System.Math.Min(sNewText.Length, 18));
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					LabelProxy labelProxy = factory.Create<LabelProxy>(this.Name + "@grpSaveButton.lblTitleCharactersLeft");
					labelProxy.Text = Numbers.Format(18 - this.m_sUserInputName.Length);
					if (this.m_sUserInputName.Length < sNewText.Length)
					{
						TextBoxProxy txtTitle = factory.Create<TextBoxProxy>(this.Name + "@winPopup.txtTitle");
						txtTitle.Text = this.m_sUserInputName;
					}
					if (!eventData.TextConfirmed)
					{
						this.ResetNameField(factory);
					}
				});
				if (eventData.TextConfirmed)
				{
					this.SetAllianceName();
				}
				else
				{
					this.m_bKeyboardJustClosed = true;
				}
			}
			else if (_eventProperties.SourcePath.Contains("txtDescription"))
			{
				this.m_sUserInputDescription = sNewText.Substring(0, System.Math.Min(sNewText.Length, 400));
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					LabelProxy labelProxy = factory.Create<LabelProxy>(this.Name + "@grpSaveButton.lblDescriptionCharactersLeft");
					labelProxy.Text = Numbers.Format(400 - this.m_sUserInputDescription.Length);
					if (this.m_sUserInputDescription.Length < sNewText.Length)
					{
						TextBoxProxy txtDescription = factory.Create<TextBoxProxy>(this.Name + "@txtDescription");
						txtDescription.Text = this.m_sUserInputDescription;
					}
					if (!eventData.TextConfirmed)
					{
						this.ResetDescriptionField(factory);
					}
				});
				if (eventData.TextConfirmed)
				{
					this.SetAllianceDescription();
				}
				else
				{
					this.m_bKeyboardJustClosed = true;
				}
			}
		}

		/// <summary>
		/// Alternate click switch chosen by Version.UseOldVersion. The cases match OnButtonClicked
		/// except for btnEditTitle, which always uses UseOldVersion_AllianceNameEdit, and for the
		/// order in which the join branch builds its strings.
		/// </summary>
		private void UseOldVersion_OnButtonClicked(EventProperties _eventProperties)
		{
			switch (_eventProperties.SourceName)
			{
			case "btnClose":
				if (!this.m_bKeyboardJustClosed)
				{
					this.Close();
				}
				break;
			case "btnBack":
				BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
				this.Close(false);
				if (this.m_BackBtnCallback != null)
				{
					this.m_BackBtnCallback(DataManager.OwnPlayer.AllianceId > 0L);
				}
				break;
			case "btnEditJoinRequirements":
				if (this.m_Alliance != null)
				{
					this.m_JoinRequirementsPopup.Open(this.m_Alliance);
					NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
					{
						this.m_lgJoinRequirements.ShowLoadingState(true, factory);
					});
				}
				break;
			case "btnEditDiplomacy":
				if (this.m_Alliance != null && DataManager.OwnPlayer.AllianceId > 0L)
				{
					IAlliance alliances = DataManager.World.GetAlliances(DataManager.OwnPlayer.AllianceId);
					byte relation = 0;
					this.m_bWaitingForAllianceRelationUpdate = true;
					foreach (IAllianceRelation current in alliances.AllRelations)
					{
						if (current.OtherAllianceId == this.m_Alliance.Id)
						{
							relation = current.Relation;
							break;
						}
					}
					this.m_DiplomacyPopup.Open(relation, this.m_Alliance.Id);
					NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
					{
						this.m_lgDiplomacy.ShowLoadingState(true, factory);
					});
				}
				break;
			case "btnEditTitle":
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					this.UseOldVersion_AllianceNameEdit(factory);
				});
				break;
			case "btnSaveTitle":
				this.SetAllianceName();
				break;
			case "btnEditDescription":
				NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
				{
					SwitchProxy swtEditDescription = factory.Create<SwitchProxy>(this.Name + "@swtEditDescription");
					SwitchProxy swtDescription = factory.Create<SwitchProxy>(this.Name + "@swtDescription");
					TextBoxProxy txtDescription = factory.Create<TextBoxProxy>(this.Name + "@txtDescription");
					LabelProxy labelProxy = factory.Create<LabelProxy>(this.Name + "@grpSaveButton.lblDescriptionCharactersLeft");
					swtEditDescription.CurrentIndex = 0;
					swtDescription.CurrentIndex = 1;
					if (!string.IsNullOrEmpty(this.m_sUserInputDescription))
					{
						txtDescription.Text = this.m_sUserInputDescription;
					}
					else
					{
						txtDescription.Text = this.m_Alliance.Description;
						this.m_sUserInputDescription = this.m_Alliance.Description;
					}
					labelProxy.Text = Numbers.Format(400 - this.m_sUserInputDescription.Length);
					txtDescription.StartEdit();
				});
				break;
			case "btnSaveDescription":
				this.SetAllianceDescription();
				break;
			case "btnMemberList":
				BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
				this.Close(false);
				this.UI.OpenAllianceMemberRosterWindow(DataManager.World.GetAlliances(this.m_AllianceId), delegate
				{
					this.UI.OpenAllianceInformationWindow(this.m_AllianceId, this.m_BackBtnCallback);
				});
				break;
			case "btnJoin":
				if (DataManager.OwnPlayer.AllianceId > 0L && DataManager.OwnPlayer.AllianceId != this.m_AllianceId)
				{
					string messageTitle = Localization.Translate("SwitchAlliancesPopupWindowTitle");
					IAlliance alliance = DataManager.OwnPlayer.GetAlliance();
					string ownAllianceName;
					if (alliance != null)
					{
						ownAllianceName = alliance.Name;
					}
					else
					{
						ownAllianceName = "";
					}
					string messageBody = Localization.TranslateFormat("SwitchAlliancesPopupWindowMessage", new object[]
					{
						ownAllianceName,
						this.m_Alliance.Name
					});
					this.UI.OpenMessageConfirmationWindow(messageTitle, messageBody, delegate(bool result)
					{
						if (result)
						{
							AllianceExtensions.JoinAlliance(this.m_AllianceId, delegate(ESimulationErrorCode simResult)
							{
								this.OnJoinAllianceResult(simResult);
								ErrorHandling.OnJoinAllianceResult(simResult);
							}, delegate(bool active)
							{
								if (active)
								{
									Application.Instance.MainUI.OpenAllianceInformationWindow(DataManager.OwnPlayer.AllianceId, this.m_BackBtnCallback);
								}
							});
						}
					});
				}
				else
				{
					AllianceExtensions.JoinAlliance(this.m_AllianceId, delegate(ESimulationErrorCode simResult)
					{
						this.OnJoinAllianceResult(simResult);
						ErrorHandling.OnJoinAllianceResult(simResult);
					}, delegate(bool active)
					{
						if (active)
						{
							Application.Instance.MainUI.OpenAllianceInformationWindow(DataManager.OwnPlayer.AllianceId, this.m_BackBtnCallback);
						}
					});
				}
				break;
			case "btnLeave":
			{
				this.SetLeaveLoadingState(true);
				string messageTitle2 = Localization.Translate("LeaveAllianceConfirmationTitle");
				string messageBody2 = Localization.TranslateFormat("LeaveAllianceConfirmationMessage", new object[]
				{
					this.m_Alliance.Name
				});
				this.UI.OpenMessageConfirmationWindow(messageTitle2, messageBody2, delegate(bool bClickedOkay)
				{
					if (bClickedOkay)
					{
						AllianceExtensions.LeaveAlliance(this.m_Alliance.Name, new Action<ESimulationErrorCode, string>(this.OnLeaveAlliance));
					}
					else
					{
						this.SetLeaveLoadingState(false);
					}
				});
				break;
			}
			case "btnShareWindow":
				Application.Instance.Messenger.OpenChannelSelection(delegate(long _channelId)
				{
					if (_channelId > 0L)
					{
						DataManager.GameStateCommand(delegate(AsyncCallback callback)
						{
							DataManager.GameStateChannel.BeginCreateLinkMessageAlliance(_channelId, this.m_Alliance.Id, callback, null);
						}, delegate(IAsyncResult result)
						{
							ESimulationErrorCode eSimulationErrorCode = (ESimulationErrorCode)DataManager.GameStateChannel.EndCreateLinkMessageAlliance(result);
							if (eSimulationErrorCode == ESimulationErrorCode.InvalidAllianceId)
							{
								Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SharedLinkErrorAllianceInvalid"), "CodeRed");
							}
						});
						this.Close();
					}
				});
				break;
			case "btnRankings":
				BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
				this.Close(false);
				Application.Instance.MainUI.OpenRankingsWindow(ERankingType.Alliance, this.m_Alliance.Id, delegate
				{
					this.UI.OpenAllianceInformationWindow(this.m_AllianceId, this.m_BackBtnCallback);
				});
				break;
			case "btnPOIList":
				BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
				this.Close(false);
				Application.Instance.RegionView.UI.OpenAlliancePOIListWindow(DataManager.World.GetAlliances(this.m_AllianceId), delegate
				{
					this.UI.OpenAllianceInformationWindow(this.m_AllianceId, this.m_BackBtnCallback);
				});
				break;
			}
			this.m_bKeyboardJustClosed = false;
		}

		/// <summary>
		/// Like the title edit in OnButtonClicked, except that the current name is used whole, not
		/// cut to 18 characters. The counter is 18 minus the length of whatever text was placed in
		/// the box.
		/// </summary>
		private void UseOldVersion_AllianceNameEdit(ProxyFactory factory)
		{
			SwitchProxy swtEditTitle = factory.Create<SwitchProxy>(this.Name + "@winPopup.swtEditTitle");
			SwitchProxy swtTitle = factory.Create<SwitchProxy>(this.Name + "@winPopup.swtTitle");
			TextBoxProxy txtTitle = factory.Create<TextBoxProxy>(this.Name + "@winPopup.txtTitle");
			LabelProxy labelProxy = factory.Create<LabelProxy>(this.Name + "@grpSaveButton.lblTitleCharactersLeft");
			swtTitle.CurrentIndex = 1;
			if (!string.IsNullOrEmpty(this.m_sUserInputName))
			{
				txtTitle.Text = this.m_sUserInputName;
			}
			else
			{
				txtTitle.Text = this.m_Alliance.Name;
				this.m_sUserInputName = this.m_Alliance.Name;
			}
			labelProxy.Text = Numbers.Format(18 - this.m_sUserInputName.Length);
			txtTitle.StartEdit();
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
