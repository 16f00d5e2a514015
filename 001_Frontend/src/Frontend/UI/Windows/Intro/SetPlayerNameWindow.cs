/*
 * Drives the player-name popup shown during the intro. The player types a name, it is checked
 * locally, then the game-state server is asked for a suggestion, and the player is created once
 * the server returns that same name. Open resets the name state and shows the Welcome layout. Text
 * events update m_sName and a marked-up preview, and the submit buttons lead through
 * SubmitPreliminary, Submit and SetPlayerName, each of which re-runs the local check before
 * contacting the server. UpdateUI maps each EPSetPlayerNameState to indices of shared switch
 * elements, and IsFinished stays false from Open until creation succeeds.
 */
using System;
using System.Linq;
using Frontend.UI.Util;
using GameStateServer;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SimulationShared;
using Magma.NUI;
using SyraLin.Localization;
using Frontend.Data;
using Frontend.View;
using SyraLin.Util;

namespace Frontend.UI.Windows.Intro
{
	public class SetPlayerNameWindow : Window<IntroUI>
	{
		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/SetPlayerNameWindow.raw.nui");
		}

		public SetPlayerNameWindow(IntroUI _introUI)
			: base(_introUI, "GUI/SetPlayerNameWindow.raw.nui", EWindowLayer.Popup1, "", true)
		{
			EventHandlers[EventType.ControlClicked] = OnButtonClicked;
			// OnTextChanged only forwards to OnTextEditInProgress, so both events run the same
			// trim, preview and confirm logic.
			EventHandlers[EventType.TextChanged] = OnTextChanged;
			EventHandlers[EventType.TextEditInProgress] = OnTextEditInProgress;
			// No creation is under way until Open starts one.
			IsFinished = true;
		}

		#region Opening and closing

		public void Open()
		{
			// The start time is kept so that ReportPlayerCreationEnd can send the elapsed
			// milliseconds once creation succeeds.
			m_OpenTime = DateTime.UtcNow;

			IsFinished = false;

			m_sName = "";
			m_sNameSuggestion = "";
			UpdateUI(EPSetPlayerNameState.Welcome);
			Open(false);
			// CreateWindowObjects must run before SetEditMode, because SetEditMode calls
			// ShowLoadingState, which uses m_lgPlayerName created in the first CreateWindowObjects
			// update.
			CreateWindowObjects();
			ShowSuggestionBox(false);
			// With m_sName just cleared, SetEditMode leaves the preliminary submit button disabled
			// until something non-blank is typed.
			SetEditMode();

			// report that player creation has started
			UserTracking.ReportPlayerCreationStart();
		}

		public void Close()
		{
			Close(false);
		}




		/// <summary>
		/// Final creation step, reached from Submit after IsNameValid passed. The name is checked
		/// with the server once more, and BeginCreatePlayer is sent only if the server returns the
		/// same name; otherwise the window falls back to the name-taken layout with the returned
		/// suggestion.
		/// </summary>
		private void SetPlayerName()
		{
			EnableFinalSubmitButton(false);

			// Show spinner
			NuiManager.Instance.SendUpdate(_factory =>
			{
				SwitchProxy switch_loading = _factory.Create<SwitchProxy>(Name + "@swtLoadingSpinner");
				// Index 1 shows the spinner; each failure path below sets it back to 0.
				switch_loading.CurrentIndex = 1;
			});

			CheckPlayerNameSuggestion(m_sName, suggestionResult =>
			{
				// A reply carrying the requested name unchanged is taken to mean the name is free;
				// any other name is treated as an alternative to offer.
				if (suggestionResult.Name == m_sName)
					// finalize this name!
					DataManager.GameStateCommand(_handler => DataManager.GameStateChannel.BeginCreatePlayer(m_sName, _handler, null), factory =>
					{
						// The end call returns a raw code cast to ESimulationErrorCode; anything
						// but Success restores the submit button, text box and spinner.
						ESimulationErrorCode code = (ESimulationErrorCode)DataManager.GameStateChannel.EndCreatePlayer(factory);
						if (code == ESimulationErrorCode.Success)
						{
							UI.PlayerCreationFinished();
							// IsFinished turns true only here, after the server confirms creation,
							// so it reflects completion of the whole flow rather than the click.
							IsFinished = true;
							UserTracking.ReportPlayerCreationEnd((long)(DateTime.UtcNow - m_OpenTime).TotalMilliseconds);
						}
						else
						{
							EnableFinalSubmitButton(true);
							ShowLoadingState(false);
							NuiManager.Instance.SendUpdate(_factory => _factory.Create<SwitchProxy>(Name + "@swtLoadingSpinner").CurrentIndex = 0);
							EnableTextBoxClick(true);
							switch (code)
							{
							// A server-side profanity rejection shows the same BadWord guidance as
							// the local filter; every other code only raises a generic system
							// message.
							case ESimulationErrorCode.ProfanityDetected:
								UpdateUI(EPSetPlayerNameState.BadWord);
								break;
							default:
								UI.OpenSystemMessage("Hack", "Player creation failed", null, () => { });
								break;
							}
						}
					});
				else
				{
					// update UI (to let the user know that this name is taken!
					UpdateUI(EPSetPlayerNameState.NameAlreadyTaken);
					NuiManager.Instance.SendUpdate(_factory => _factory.Create<SwitchProxy>(Name + "@swtLoadingSpinner").CurrentIndex = 0);
					SetEditMode();
					ShowSuggestionBox(true, suggestionResult.Name);
					// Kept so that btnConfirmSuggestion can adopt it as the new name.
					m_sNameSuggestion = suggestionResult.Name;
				}
			});
		}

		#endregion

		#region UI updates

		/// <summary>
		/// Sets the name-guide and dialog switches for the given state and always resets the
		/// enter-name bubble to index 0; only Finished moves it to 1. Valid, None and any unlisted
		/// value change nothing beyond that reset.
		/// </summary>
		private void UpdateUI(EPSetPlayerNameState _eReason)
		{

			NuiManager.Instance.SendUpdate(factory =>
			{
				SwitchProxy switch_nameGuides = factory.Create<SwitchProxy>(Name + "@swtNameGuideState");
				SwitchProxy switch_nameDialog = factory.Create<SwitchProxy>(Name + "@swtNameDialog");
				SwitchProxy switch_enterNameBubble = factory.Create<SwitchProxy>(Name + "@swtEnterNameBubble");
				switch_enterNameBubble.CurrentIndex = 0;


				switch (_eReason)
				{
				case EPSetPlayerNameState.Welcome:
					switch_nameGuides.CurrentIndex = 0;
					switch_nameDialog.CurrentIndex = 0;
					break;
				// The three length and character failures share guide index 1 and one message,
				// filled with 3 and 12, the same bounds IsNameValid enforces.
				case EPSetPlayerNameState.MinCharacterLimit:
				case EPSetPlayerNameState.MaxCharacterLimit:
				case EPSetPlayerNameState.IllegalChars:
					switch_nameGuides.CurrentIndex = 1;
					switch_nameDialog.CurrentIndex = 0;

					LabelProxy lblInvalidCharInfo = factory.Create<LabelProxy>(Name + "@lblInvalidCharInfo");
					lblInvalidCharInfo.Text = Localization.TranslateFormat("PlayerNameErrorInvalidCharacters", 3, 12);

					break;
				case EPSetPlayerNameState.NameAlreadyTaken:
					switch_nameGuides.CurrentIndex = 2;
					switch_nameDialog.CurrentIndex = 1;

					LabelProxy lblPlayerNameTakenComment1 = factory.Create<LabelProxy>(Name + "@lblPlayerNameTakenComment1");
					// The typed name goes through EscapeBBControlChars before the highlight tags
					// are added around it.
					lblPlayerNameTakenComment1.Text = Localization.TranslateFormat("PlayerNameNameTakenComment1", "[c=SetPlayerNameHighlight]" + LabelProxy.EscapeBBControlChars(m_sName) + "[/c]");

					LabelProxy lblPlayerNameTakenComment2 = factory.Create<LabelProxy>(Name + "@lblPlayerNameTakenComment2");
					// Shows m_sNameSuggestion, the name last returned by the server.
					lblPlayerNameTakenComment2.Text = Localization.TranslateFormat("PlayerNameNameTakenComment2", "[f=SetPlayerNameHighlight1][c=SetPlayerNameHighlight]" + LabelProxy.EscapeBBControlChars(m_sNameSuggestion) + "[/c][/f]");
					break;
				case EPSetPlayerNameState.BadWord:
					switch_nameGuides.CurrentIndex = 3;
					switch_nameDialog.CurrentIndex = 0;

					break;

				case EPSetPlayerNameState.ReadyToSubmit:
					switch_nameGuides.CurrentIndex = 4;
					switch_nameDialog.CurrentIndex = 2;

					LabelProxy lblPlayerNameWelcome = factory.Create<LabelProxy>(Name + "@lblPlayerNameWelcome");
					lblPlayerNameWelcome.Text = Localization.TranslateFormat("PlayerNameWelcomeComment1", "[f=SetPlayerNameHighlight1][c=SetPlayerNameHighlight]" + LabelProxy.EscapeBBControlChars(m_sName) + "[/c][/f]");
					break;


				case EPSetPlayerNameState.Valid:
					break;
				// Finished leaves the dialog switch as it was but moves the bubble to index 1 and
				// shows the welcome text with the chosen name.
				case EPSetPlayerNameState.Finished:
					switch_nameGuides.CurrentIndex = 4;
					switch_enterNameBubble.CurrentIndex = 1;

					LabelProxy lblPlayerNameWelcome3 = factory.Create<LabelProxy>(Name + "@lblPlayerNameWelcome");
					lblPlayerNameWelcome3.Text = Localization.TranslateFormat("PlayerNameWelcomeComment1", "[f=SetPlayerNameHighlight1][c=SetPlayerNameHighlight]" + LabelProxy.EscapeBBControlChars(m_sName) + "[/c][/f]");
					break;
				}
			});
		}

		/// <summary>
		/// Configures the text box, loaded-group controller and switches only on the first call,
		/// tracked by m_bWindowInitialized; later opens reuse those objects and only hide the
		/// loading state and spinner.
		/// </summary>
		private void CreateWindowObjects()
		{
			NuiManager.Instance.SendUpdate(factory =>
			{
				if (!m_bWindowInitialized)
				{
					m_lgPlayerName = new LoadedGroupController(LoadedGroupController.ELoadedGroupControllerType.Label, factory, Name + "@lgPlayerName");
					m_lgPlayerName.ShowLoadingState(false, factory);

					// configure TextBox
					TextBoxProxy proxy_TextBox = factory.Create<TextBoxProxy>(Name + "@txtTextbox");
					proxy_TextBox.ActionButtonType = KeyboardActionButtonType.Send;
					proxy_TextBox.ActionButtonText = Localization.Translate("Send");
					proxy_TextBox.KeyboardType = KeyboardType.TextNoSugestion;
					// The 12-character cap matches the upper bound in IsNameValid.
					proxy_TextBox.MaxTextLength = 12;

					// Hide nameGuide and set empty text
					SwitchProxy switch_nameGuide = factory.Create<SwitchProxy>(Name + "@swtNameGuideState");
					switch_nameGuide.CurrentIndex = 0;

					SwitchProxy switch_nameDialog = factory.Create<SwitchProxy>(Name + "@swtNameDialog");
					switch_nameDialog.CurrentIndex = 0;
				}
				else
				{
					// Hide loading spinner
					m_lgPlayerName.ShowLoadingState(false, factory);
				}

				// Hide spinner
				SwitchProxy switch_loading = factory.Create<SwitchProxy>(Name + "@swtLoadingSpinner");
				switch_loading.CurrentIndex = 0;
			});

			if (!m_bWindowInitialized) m_bWindowInitialized = true;
		}

		/// <summary>
		/// Re-enables typing and hides the loading state; the preliminary submit button is enabled
		/// only when m_sName has non-whitespace content.
		/// </summary>
		private void SetEditMode()
		{
			EnableTextBoxClick(true);
			ShowLoadingState(false);
			EnablePreliminarySubmitButton(!String.IsNullOrWhiteSpace(m_sName));
		}

		/// <summary>
		/// Toggles the lblPickName placeholder; OnTextEditInProgress shows it only while the name
		/// is blank, and a click on the text box hides it.
		/// </summary>
		private void EnableDummyText(bool _bVisible)
		{
			NuiManager.Instance.SendUpdate(factory =>
			{
				LabelProxy proxy_Dummy = factory.Create<LabelProxy>(Name + "@lblPickName");
				proxy_Dummy.Visible = _bVisible;
			});
		}

		private void EnablePreliminarySubmitButton(bool _bEnabled)
		{
			NuiManager.Instance.SendUpdate(factory =>
			{
				ButtonProxy submit_button_preliminary = factory.Create<ButtonProxy>(Name + "@btnSubmitPreliminary");
				submit_button_preliminary.Enabled = _bEnabled;
			});
		}

		private void EnableFinalSubmitButton(bool _bEnabled)
		{
			NuiManager.Instance.SendUpdate(factory =>
			{
				ButtonProxy submit_button_final = factory.Create<ButtonProxy>(Name + "@btnConfirmName");
				submit_button_final.Enabled = _bEnabled;
			});
		}

		/// <summary>
		/// First submit step. It locks input, shows loading, validates locally, then asks the
		/// server. A matching reply goes straight on to Submit, a different name shows the
		/// suggestion box and name-taken layout, and a local failure shows that reason's guidance.
		/// </summary>
		private void SubmitPreliminary()
		{
			EnableTextBoxClick(false);
			EnablePreliminarySubmitButton(false);
			ShowLoadingState(true);

			EPSetPlayerNameState eReson;
			if (IsNameValid(m_sName, out eReson))
			{
				// check the name for availability
				string name_to_check = m_sName;
				// The reply is compared with m_sName as it stands when the callback runs, not with
				// name_to_check.
				CheckPlayerNameSuggestion(name_to_check, suggestionResult =>
				{
					ShowLoadingState(false);
					EnableTextBoxClick(true);
					SetEditMode();

					if (suggestionResult.Name == m_sName)
					{
						// finalize!
						Submit();
					}
					else
					{
						SetEditMode();
						ShowSuggestionBox(true, suggestionResult.Name);
						// The suggestion is stored before UpdateUI, whose name-taken label reads
						// m_sNameSuggestion.
						m_sNameSuggestion = suggestionResult.Name;
						UpdateUI(EPSetPlayerNameState.NameAlreadyTaken);
					}
				});
			}
			else
			{
				ShowLoadingState(false);
				EnableTextBoxClick(true);
				UpdateUI(eReson);
				SetEditMode();
			}
		}

		/// <summary>
		/// Validates again, because btnConfirmSuggestion and btnConfirmName call this without
		/// passing through SubmitPreliminary. It then shows the Finished layout before the server
		/// check and creation in SetPlayerName.
		/// </summary>
		private void Submit()
		{
			EnableTextBoxClick(false);
			ShowLoadingState(true);
			EPSetPlayerNameState eReson;
			if (IsNameValid(m_sName, out eReson))
			{
				UpdateUI(EPSetPlayerNameState.Finished);
				SetPlayerName();
			}
			else
			{
				SetEditMode();
				UpdateUI(eReson);
			}
		}


		private void EnableTextBoxClick(bool _bEnabled)
		{
			NuiManager.Instance.SendUpdate(factory =>
			{
				TextBoxProxy proxy_textbox = factory.Create<TextBoxProxy>(Name + "@txtTextbox");
				proxy_textbox.Enabled = _bEnabled;
			});
		}

		private void ShowLoadingState(bool _bLoading)
		{
			NuiManager.Instance.SendUpdate(factory =>
			{
				m_lgPlayerName.ShowLoadingState(_bLoading, factory);
			});
		}

		#endregion

		#region Word Filtter

		/// <summary>
		/// A character passes when it is a letter or digit, or is listed in ALLOWED_CHARS_OVERRIDE.
		/// </summary>
		private bool CharIsAllowed(char _c)
		{
			if (!Char.IsLetterOrDigit(_c) && !ALLOWED_CHARS_OVERRIDE.Contains(_c)) return false;
			return true;
		}

		/// <summary>
		/// Checks run in a fixed order and the first failure sets the reason: length under 3
		/// (including null or empty), length over 12, a profanity hit, then a disallowed character.
		/// For example "ab" gives MinCharacterLimit, and a 13-letter name gives MaxCharacterLimit
		/// even if it also holds a disallowed character. Whitespace is skipped by the character
		/// check, so "ab cd" passes it.
		/// </summary>
		private bool IsNameValid(string _sName, out EPSetPlayerNameState _eReason)
		{
			_eReason = EPSetPlayerNameState.Valid;
			if (string.IsNullOrEmpty(_sName) || _sName.Length < 3)
			{
				_eReason = EPSetPlayerNameState.MinCharacterLimit;
			}
			else if (_sName.Length > 12)
			{
				_eReason = EPSetPlayerNameState.MaxCharacterLimit;
			}
			else if (SimProfanityFilter.CheckForBadWord(_sName) != null)
			{
				_eReason = EPSetPlayerNameState.BadWord;
			}
			else if (_sName.Any(c => !CharIsAllowed(c) && !Char.IsWhiteSpace(c)))
			{
				_eReason = EPSetPlayerNameState.IllegalChars;
			}
			return _eReason == EPSetPlayerNameState.Valid;
		}

		#endregion

		#region Privates

		/// <summary>
		/// The text box gets the raw text, while lblDisplayName gets a preview built from the
		/// escaped text in which each character c failing CharIsAllowed becomes [c=CodeRed]c[/c].
		/// Surrogate halves are copied unmarked so a pair is not split by tags, and blank input
		/// yields an empty preview.
		/// </summary>
		private void FillTextbox(string _sTxt)
		{
			string sTextbox = LabelProxy.EscapeBBControlChars(_sTxt);
			string sDisplayText = "";
			if (!String.IsNullOrWhiteSpace(sTextbox))
			{
				foreach (char c in sTextbox)
				{
					if (Char.IsSurrogate(c) || CharIsAllowed(c))
					{
						sDisplayText += c;
					}
					else
					{
						sDisplayText += "[c=CodeRed]" + c + "[/c]";
					}
				}
			}

			NuiManager.Instance.SendUpdate(factory =>
			{
				TextBoxProxy proxy_textBox = factory.Create<TextBoxProxy>(Name + "@txtTextbox");
				proxy_textBox.Text = _sTxt;

				LabelProxy proxy_Dummy = factory.Create<LabelProxy>(Name + "@lblDisplayName");
				proxy_Dummy.Text = sDisplayText;
			});
		}

		/// <summary>
		/// Index 0 of swtNameSuggestion shows the box and 1 hides it; the default empty name clears
		/// the alternative-name label when hiding.
		/// </summary>
		private void ShowSuggestionBox(bool _bVisible, string _sSuggestionName = "")
		{
			NuiManager.Instance.SendUpdate(factory =>
			{
				SwitchProxy switch_SuggestionVisible = factory.Create<SwitchProxy>(Name + "@swtNameSuggestion");
				switch_SuggestionVisible.CurrentIndex = _bVisible ? 0 : 1;

				LabelProxy lblSuggestionName = factory.Create<LabelProxy>(Name + "@btnAlternativeName.lblText");
				lblSuggestionName.Text = _sSuggestionName;
			});
		}
		#endregion

		#region Server interaction

		/// <summary>
		/// Wraps the server's begin/end name-suggest pair; the result goes to the callback when one
		/// is given and is otherwise dropped.
		/// </summary>
		private void CheckPlayerNameSuggestion(string _name, Action<PlayerNameSuggestResult> _callback = null)
		{
			DataManager.GameStateCommand(_handler => DataManager.GameStateChannel.BeginPlayerNameSuggest(_name, _handler, null), factory =>
			{
				PlayerNameSuggestResult result = DataManager.GameStateChannel.EndPlayerNameSuggest(factory);
				if (_callback != null) _callback(result);
			});

		}

		#endregion

		/// <summary>
		/// True while no creation is running: set in the constructor, cleared by Open, and set
		/// again only after EndCreatePlayer reports Success.
		/// </summary>
		public bool IsFinished
		{
			get;
			private set;
		}

		#region Event Handlers

		/// <summary>
		/// Dispatches on the clicked element's name; btnClose only closes the window once Closeable
		/// has been set to true.
		/// </summary>
		private void OnButtonClicked(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == "btnClose")
			{
				if (m_bCloseable)
				{
					Close();
				}
			}
			else if (_eventProperties.SourceName == "txtTextbox")
			{
				EnableDummyText(false);
			}
			else if (_eventProperties.SourceName == "btnSubmitPreliminary")
			{
				SubmitPreliminary();
			}
			else if (_eventProperties.SourceName == "btnChangeDecision")
			{
				// Going back to editing restores the Welcome layout and refills the text box and
				// preview from the kept m_sName.
				UpdateUI(EPSetPlayerNameState.Welcome);
				FillTextbox(m_sName);
				EnablePreliminarySubmitButton(true);
			}
			else if (_eventProperties.SourceName == "btnConfirmSuggestion")
			{
				// Taking the suggestion replaces the typed name and runs Submit, which validates
				// it and checks it with the server again.
				m_sName = m_sNameSuggestion;
				Submit();
			}
			else if (_eventProperties.SourceName == "btnConfirmName")
			{
				Submit();
			}
		}

		private void OnTextChanged(EventProperties _eventProperties)
		{
			OnTextEditInProgress(_eventProperties);
		}

		/// <summary>
		/// Trims the text and cuts it to 30 characters, more than the 12 allowed, so a name of 13
		/// to 30 characters is kept and later rejected with MaxCharacterLimit. A confirmed edit
		/// starts SubmitPreliminary directly.
		/// </summary>
		private void OnTextEditInProgress(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == "txtTextbox")
			{
				TextEventData data = (TextEventData)_eventProperties.Data;

				// Trim white spaces
				string text = data.Text.Trim();

				// cut to max name length
				if (text.Length > 30)
				{
					text = text.Substring(0, 30);
				}

				m_sName = text;
				FillTextbox(text);
				EnableDummyText(String.IsNullOrWhiteSpace(m_sName));
				EnablePreliminarySubmitButton(!String.IsNullOrWhiteSpace(m_sName));

				if (data.TextConfirmed)
				{
					SubmitPreliminary();
				}
			}
		}
		#endregion

		/// <summary>
		/// Write-only; the value is read only by the btnClose handling.
		/// </summary>
		public bool Closeable { set { m_bCloseable = value; } }

		/// <summary>
		/// States rendered by UpdateUI; IsNameValid reports Valid or one of MinCharacterLimit,
		/// MaxCharacterLimit, BadWord and IllegalChars.
		/// </summary>
		public enum EPSetPlayerNameState
		{
			None,
			Welcome,
			Valid,
			MinCharacterLimit,
			MaxCharacterLimit,
			BadWord,
			NameAlreadyTaken,
			IllegalChars,
			ReadyToSubmit,
			Finished,

		}

		#region Data

		/// <summary>
		/// The characters that are allowed as otherwise filtered out non-alpha characters.
		/// </summary>
		private readonly char[] ALLOWED_CHARS_OVERRIDE = new char[] { '_' };
		private LoadedGroupController m_lgPlayerName;
		private DateTime m_OpenTime;

		#endregion

		#region State

		private string m_sDevice;
		/// <summary>
		/// Current trimmed text-box content, or the adopted suggestion after btnConfirmSuggestion;
		/// every validation and server call uses it.
		/// </summary>
		private string m_sName;
		/// <summary>
		/// Last alternative returned by the server, cleared on Open.
		/// </summary>
		private string m_sNameSuggestion;
		private bool m_bWindowInitialized = false;
		private bool m_bCloseable;

		#endregion

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
