/*
 * Runs a popup that links the current account to other devices, either through an external
 * provider login (Game Center or Google Play Games) or through a short link code that is generated
 * here or typed in from another device. Open records the device context, clears the code box and
 * builds the layout. Control events then arrive through the EventHandlers table and update the
 * state fields at the bottom of the class. Every visual change is pushed as a batched proxy update
 * through NuiManager.SendUpdate. OnUIUpdateTick polls two things: the countdown of a pending
 * generated code, and a provider's login status after an external login was launched.
 */
namespace Frontend.UI.Windows.AccountLinking
{
	using Frontend.Data;
	using Magma.NUI;
	using Magma.NUI.Events;
	using Magma.NUI.Proxy;
	using SyraLin.Identity;
	using SyraLin.Localization;
	using SyraLin.Math;
	using SyraLin.Util;
	using System;

	public class ConnectDevicesWindow : Window<MainUI>, IBtnBackBehaviour
	{
		//------------------------------------------------------------------------------------
		public ConnectDevicesWindow(MainUI _UI)
		: base(_UI, "GUI/AccountLinking/ConnectDevicesWindow.raw.nui", EWindowLayer.Popup2, "", true)
		{
			// The window reacts only to these four event types, and each handler first filters by
			// the SourceName of the control that raised the event.
			EventHandlers[EventType.ControlClicked] = OnControlClicked;
			EventHandlers[EventType.TextChanged] = OnTextChanged;
			EventHandlers[EventType.KeyboardSlideIn] = OnKeyboardSlideIn;
			EventHandlers[EventType.SizeChanged] = OnSizeChanged;
		}

		//------------------------------------------------------------------------------------
		public static void PreloadElements(PreloadTracker _tracker)
		{
			// Registers the same layout path the constructor passes to the base class, so the
			// template can be loaded before the first Open.
			AddTemplate(_tracker, "GUI/AccountLinking/ConnectDevicesWindow.raw.nui", false);
		}

		//------------------------------------------------------------------------------------
		public void Open(EDeviceContext _eConnectionType, Action _BackButtonAction)
		{
			// This registration is paired with the deregistration in Close, so hardware back
			// presses reach OnBtnBackPressed only while the window is open.
			Frontend.Helper.BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);
			m_BackButtonAction = _BackButtonAction;
			// Runs before SetCodeInputText so the keyboard settings for tbCode are sent before the
			// box is first filled; the guard inside makes later calls do nothing.
			CheckInitialized();
			m_eConnectionType = _eConnectionType;
			// Passing an empty string shows the placeholder, disables the submit button and clears
			// m_sUserEnteredCode.
			SetCodeInputText("");
			SetCodeDisplayMode(ECodeDisplayMode.GenerateCode);
			UpdateLayout();
			Open(false);
		}

		//------------------------------------------------------------------------------------
		public void Close()
		{
			Frontend.Helper.BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);
			// DateTime.MinValue marks that no code is pending, which stops the countdown updates
			// in OnUIUpdateTick.
			m_TimeCodeExpire = DateTime.MinValue;
			Close(false);
		}

		//------------------------------------------------------------------------------------
		public override void OnUIUpdateTick()
		{
			// The countdown runs only in the ConnectToOther context and only while a generated
			// code has a pending expiry time.
			if (m_eConnectionType == EDeviceContext.ConnectToOther && m_TimeCodeExpire != DateTime.MinValue)
			{
				UpdateCodeExpireLabel();
			}

			if (m_bAwaitingProviderConnect)
			{
				// Polls every tick from the moment an external login is launched until
				// UpdateProviderConnectStatus sees the provider logged in.
				UpdateProviderConnectStatus();
			}

			base.OnUIUpdateTick();
		}

		//------------------------------------------------------------------------------------
		private void CheckInitialized()
		{
			// The guard makes the tbCode keyboard setup go out once per window instance, however
			// many times Open is called.
			if (m_bInitialized) return;

			NuiManager.Instance.SendUpdate((factory) =>
			{
				TextBoxProxy proxy;
				proxy = factory.Create<TextBoxProxy>(Name + "@" + "tbCode");
				// The Send action button makes the keyboard report TextConfirmed, which
				// OnTextChanged turns into a SubmitCode call.
				proxy.ActionButtonType = KeyboardActionButtonType.Send;
				proxy.ActionButtonText = Localization.Translate("Send");
				proxy.KeyboardType = KeyboardType.TextNoSugestion;
			});

			m_bInitialized = true;
		}

		/// <summary>
		/// Acts the same as the btnBack click: it closes first, which deregisters this window, and
		/// then either runs the caller's action or reopens the window in the None context.
		/// </summary>
		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Close();

			if (m_BackButtonAction == null)
			{
				Application.Instance.MainUI.OpenConnectDevicesWindow(EDeviceContext.None, null);
			}
			else
			{
				m_BackButtonAction();
			}
		}

		//------------------------------------------------------------------------------------
		private void OnControlClicked(EventProperties _eventProperties)
		{
            // When Frontend.Version.UseOldVersion is set, clicks are handled by OnControlClickedOldVersion
            // instead of the switch below.
            if (Frontend.Version.UseOldVersion)
            {
                OnControlClickedOldVersion(_eventProperties);
                return;
            }

			switch (_eventProperties.SourceName)
			{
				case "btnGenerateCode":
					OnClickBtnGenerateCode();
					break;

				case "btnGameCenterLogin":
                    // The flag is set before the external login app launches, so the per-tick
                    // polling is already active when the user comes back.
                    m_bAwaitingProviderConnect = true;
                    AccountLinking.LaunchExternalProviderLoginApplication(IdentityType.iosGameCenter);
                    break;

                case "btnGooglePlusLogin":
                    m_bAwaitingProviderConnect = true;
                    AccountLinking.LaunchExternalProviderLoginApplication(IdentityType.GooglePlayGames);
                    break;

                case "tbCode":
					{
						// Tapping the box only hides the placeholder; it shows again only when
						// SetCodeInputText receives empty text.
						CodeInputPlaceHolderTextVisible = false;
					}
					break;

                case "btnBack":
					Close();

					if (m_BackButtonAction == null)
					{
						Application.Instance.MainUI.OpenConnectDevicesWindow(EDeviceContext.None, null);
					}
					else
					{
						m_BackButtonAction();
					}

					break;

				case "btnSubmitCode":
					SubmitCode();
					break;

				case "btnClose":
					Close();
					break;

				case "btnReturn":
					SetCodeDisplayMode(ECodeDisplayMode.GenerateCode);
					break;
			}
		}

		//------------------------------------------------------------------------------------
		private void OnTextChanged(EventProperties _eventProperties)
		{
			// The first text change after the keyboard slid in sets the window margins back to
			// zero, undoing the shift applied in OnKeyboardSlideIn.
			if (m_bKeyboardOpen)
			{
				NuiManager.Instance.SendUpdate((factory) =>
				{
					WindowProxy proxy = factory.Create<WindowProxy>(Name + "@");
					proxy.MarginTop = new Measure{ Unit = Unit.Pixel, Count = 0 };
					proxy.MarginBottom = new Measure { Unit = Unit.Pixel, Count = 0 };
				});

				m_bKeyboardOpen = false;
			}

			// Only tbCode feeds the code. The text is normalised by SetCodeInputText, and a
			// confirmed entry from the keyboard's Send button is submitted at once.
			if ((_eventProperties.SourceName == "tbCode"))
			{
				var data = (TextEventData)_eventProperties.Data;
				SetCodeInputText(data.Text);
				if (data.TextConfirmed)
				{
					SubmitCode();
				}
			}
		}

		//------------------------------------------------------------------------------------
		private void OnClickBtnGenerateCode()
		{
			// The result is delivered to OnLinkCodeGenerated.
			AccountLinking.GenerateLinkCode(IdentityType.Anonymous, OnLinkCodeGenerated);
			// Expiry is counted from the local UTC clock at request time. For example, a request
			// at 10:00:00 expires at 10:02:00, so the label starts at about 120 seconds.
			m_TimeCodeExpire = DateTime.UtcNow.AddMinutes(2);
			UpdateCodeExpireLabel();
			DisplayGeneratedCode("...");
			SetCodeDisplayMode(ECodeDisplayMode.DisplayGeneratedCode);
		}

		//------------------------------------------------------------------------------------
		private void OnLinkCodeGenerated(SyraLin.Identity.Account _account)
		{
			// A null account leaves the label empty instead of showing a token.
			string accountCode = "";
			if (_account != null)
			{
				accountCode = _account.Token;
			}
			DisplayGeneratedCode(accountCode);
		}

		//------------------------------------------------------------------------------------
		private void OnLinkViaCodeServerCallback(AccountLinking.EError _eError, string _sErrorMsg = null)
		{
			Application app = Application.Instance;

			// On failure the fail window opens from the intro view's UI and this window stays open
			// for another try; on success the success context opens and then this window closes.
			if (_eError != AccountLinking.EError.None)
			{
				app.IntroView.UI.OpenAccountLinkFailWindow(_eError, _sErrorMsg, null);
			}
			else
			{
				app.MainUI.OpenConnectDevicesWindow(EDeviceContext.ConnectionSuccess, null);
				Close();
			}
		}

		//------------------------------------------------------------------------------------
		private void OnSizeChanged(EventProperties _eventProperties)
		{
			// Caches the screen-space rectangle of the code input panel by transforming its local
			// bounds with the node-to-screen matrix; OnKeyboardSlideIn measures its shift against
			// this value.
			if (_eventProperties.SourceName == "wndCodeInput")
			{
				var windowSizeEventData = (WindowSizeEventData)_eventProperties.Data;
				m_CodeInputRect = Matrix3x2.TransformRect(windowSizeEventData.NodeToScreenMatrix, windowSizeEventData.BoundingRectLocal);
			}
		}

		//------------------------------------------------------------------------------------
		private void OnKeyboardSlideIn(EventProperties _eventProperties)
		{
			// The flag is set for any source, so the next text change always restores the margins.
			m_bKeyboardOpen = true;

			if (_eventProperties.SourceName == "tbCode")
			{
				var boundingBoxData = (BoundingRect)_eventProperties.Data;
				// The shift is the rectangle delivered with the event minus the cached panel
				// rectangle, compared on bottom Y. For example, 600 minus 900 gives -300, so the
				// top margin is -300 and the bottom margin is +300. Opposite margins move the
				// window without changing its height.
				float fTranslation = boundingBoxData.BottomLeft.Y - m_CodeInputRect.BottomLeft.Y;

				NuiManager.Instance.SendUpdate((_factory) =>
				{
					WindowProxy proxy = _factory.Create<WindowProxy>(Name + "@");
					proxy.MarginTop = new Measure { Unit = Unit.Pixel, Count = fTranslation };
					proxy.MarginBottom = new Measure { Unit = Unit.Pixel, Count = -fTranslation };
				});
			}
		}

		//------------------------------------------------------------------------------------
		private void UpdateLayout()
		{
			// These defaults apply to any context not listed below, such as None or
			// ConnectionSuccess: empty texts and the grpEmpty child.
			string sWindowTitle = "";
			string sWindowDescription = "";
			string sDeviceContextChildName = "grpEmpty";
			string sAlreadyConnectedMessage = "";
			bool bAccountAlreadyConnected = false;
			IIdentityProvider provider = null;

			switch (m_eConnectionType)
			{
				case EDeviceContext.ConnectToApple:
					sWindowTitle = Localization.Translate("Connect iOS Device");
					sWindowDescription = Localization.Translate("Description Connect iOS Devices");
					sDeviceContextChildName = "grpApple";
					provider = IdentityManager.GetProvider(IdentityType.iosGameCenter);
					// A provider that is already logged in changes the layout to the connected
					// state and shows its player display name.
					if (provider != null && provider.Status == Status.LoggedIn)
					{
                        sAlreadyConnectedMessage = Localization.TranslateFormat("Already connected to Game Center", provider.PlayerDisplayName);
						bAccountAlreadyConnected = true;
					}
					break;

				case EDeviceContext.ConnectToAndroid:
					sWindowTitle = Localization.Translate("Connect Android Device");
					sWindowDescription = Localization.Translate("Description Connect Android Devices");
					sDeviceContextChildName = "grpAndroid";
					provider = IdentityManager.GetProvider(IdentityType.GooglePlayGames);
					if (provider != null && provider.Status == Status.LoggedIn)
					{
                        sAlreadyConnectedMessage = Localization.TranslateFormat("Already connected to Google Plus", provider.PlayerDisplayName);
						bAccountAlreadyConnected = true;
					}
					break;

				case EDeviceContext.ConnectToOther:
					sWindowTitle = Localization.Translate("Connect Different Devices");
                    // The description names the provider of the account's primary identity type.
                    sWindowDescription = Localization.TranslateFormat("Description Connect Different Devices", AccountLinking.GetTranslatedProviderDisplayName(IdentityControl.PrimaryIdentityType));
					sDeviceContextChildName = "grpOtherDevices";
					break;
			}

			// Titles and both switches are sent in one update batch, so they change together.
			NuiManager.Instance.SendUpdate((factory) =>
			{
				LabelProxy labelProxy = factory.Create<LabelProxy>(string.Format("{0}@lblTitle", Name));
				labelProxy.Text = sWindowTitle;

				labelProxy = factory.Create<LabelProxy>(string.Format("{0}@lblDescription", Name));
				labelProxy.Text = sWindowDescription;

				SwitchProxy switchProxy = factory.Create<SwitchProxy>(string.Format("{0}@swtDeviceContext", Name));
				switchProxy.SetCurrentIndexByChildName(sDeviceContextChildName);

				// Index 1 shows the already-connected child with its message label; index 0 shows
				// the connect controls.
				switchProxy = factory.Create<SwitchProxy>(string.Format("{0}@swtConnectedStatus", Name));
				if (bAccountAlreadyConnected)
				{
					switchProxy.CurrentIndex = 1;
					labelProxy = factory.Create<LabelProxy>(string.Format("{0}@lblAlreadyConnected", Name));
					labelProxy.Text = sAlreadyConnectedMessage;
				}
				else
				{
					switchProxy.CurrentIndex = 0;
				}
			});
		}

		//------------------------------------------------------------------------------------
		private void UpdateCodeExpireLabel()
		{
			DateTime dtNow = DateTime.UtcNow;
			// Max clamps an expired time to zero and the cast truncates. For example, 119.6
			// seconds shows as 119, and 0.7 seconds becomes 0, which ends the countdown.
			double fSecondsLeft = (m_TimeCodeExpire - dtNow).TotalSeconds;
			int iTimeRemainingSeconds = (int)Math.Max(0, fSecondsLeft);

			if (iTimeRemainingSeconds <= 0)
			{
				// Resetting to the sentinel stops OnUIUpdateTick from calling this again, and the
				// view switches to the expired group.
				m_TimeCodeExpire = DateTime.MinValue;
				SetCodeDisplayMode(ECodeDisplayMode.CodeExpired);
				return;
			}

			NuiManager.Instance.SendUpdate((factory) =>
			{
				LabelProxy proxy = factory.Create<LabelProxy>(String.Format("{0}@lblCodeExpireTime", this.Name));
				proxy.Text = Frontend.UI.Util.Time.FormatSeconds(iTimeRemainingSeconds);
			});
		}

		//------------------------------------------------------------------------------------
		private void UpdateProviderConnectStatus()
		{
			IIdentityProvider provider = null;
			// Only the Apple and Android contexts map to a provider. For any other context the
			// provider stays null and this tick does nothing.
			switch (m_eConnectionType)
			{
				case EDeviceContext.ConnectToApple:
					provider = IdentityManager.GetProvider(IdentityType.iosGameCenter);
					break;

				case EDeviceContext.ConnectToAndroid:
					provider = IdentityManager.GetProvider(IdentityType.GooglePlayGames);
					break;
			}

			if (provider != null && provider.Status == Status.LoggedIn)
			{
				// Once the provider reports it is logged in, polling stops, the window closes,
				// link confirmation is unblocked and the data socket is closed, in that order.
				m_bAwaitingProviderConnect = false;
				Close();
				AccountLinking.LinkConfirmationBlocked = false;
				DataManager.CloseSocket();
			}
		}

		//------------------------------------------------------------------------------------
		private void SubmitCode()
		{
			// The stored code is already trimmed and upper-cased, so a code that is only
			// whitespace never reaches the server.
			if (!string.IsNullOrEmpty(m_sUserEnteredCode))
			{
				AccountLinking.LinkDeviceViaCode(m_sUserEnteredCode, OnLinkViaCodeServerCallback);
			}
		}

		//------------------------------------------------------------------------------------
		private void SetCodeDisplayMode(ECodeDisplayMode _eCodeGenerationMode)
		{
			// ECodeDisplayMode.None leaves the child name empty.
			string sGenerateCodeChildName = "";

			switch (_eCodeGenerationMode)
			{
				case ECodeDisplayMode.GenerateCode:
					sGenerateCodeChildName = "grpGenerateCode";
					break;

				case ECodeDisplayMode.DisplayGeneratedCode:
					sGenerateCodeChildName = "grpDisplayCode";
					break;

				case ECodeDisplayMode.CodeExpired:
					sGenerateCodeChildName = "grpCodeExpired";
					break;
			}

			NuiManager.Instance.SendUpdate((factory) =>
			{
				SwitchProxy proxy = factory.Create<SwitchProxy>(String.Format("{0}@swtCodeDisplay", this.Name));
				proxy.SetCurrentIndexByChildName(sGenerateCodeChildName);
			});
		}

		//------------------------------------------------------------------------------------
		private void DisplayGeneratedCode(string _sValue)
		{
			NuiManager.Instance.SendUpdate((factory) =>
			{
				LabelProxy proxy = factory.Create<LabelProxy>(String.Format("{0}@lblGeneratedCode", this.Name));
				proxy.Text = _sValue;
			});
		}

		//------------------------------------------------------------------------------------
		private void SetCodeInputText(string _sValue)
		{
			// Trimming and then upper-casing turns " ab12 " into "AB12". The box is rewritten with
			// this value, so lowercase typing shows up in uppercase.
			_sValue = _sValue.Trim();
			_sValue = _sValue.ToUpper();

			NuiManager.Instance.SendUpdate((factory) =>
			{
				TextBoxProxy proxy = factory.Create<TextBoxProxy>(Name + "@" + "tbCode");
				proxy.Text = _sValue;
			});

			// The placeholder is shown and the submit button disabled exactly when the normalised
			// text is empty.
			CodeInputPlaceHolderTextVisible = string.IsNullOrEmpty(_sValue);
			SubmitCodeButtonEnabled = !string.IsNullOrEmpty(_sValue);

			// This stored value is what SubmitCode sends to AccountLinking.LinkDeviceViaCode.
			m_sUserEnteredCode = _sValue;
		}

		//------------------------------------------------------------------------------------
		private bool CodeInputPlaceHolderTextVisible
		{
			// Write-only, and each assignment sends its own proxy update for lblCodePlaceholder.
			set
			{
				NuiManager.Instance.SendUpdate((factory) =>
				{
					LabelProxy proxy = factory.Create<LabelProxy>(String.Format("{0}@lblCodePlaceholder", this.Name));
					proxy.Visible = value;
				});
			}
		}

		//------------------------------------------------------------------------------------
		private bool SubmitCodeButtonEnabled
		{
			// Write-only, and each assignment sends its own proxy update that enables or disables
			// btnSubmitCode.
			set
			{
				NuiManager.Instance.SendUpdate((factory) =>
				{
					ButtonProxy proxy = factory.Create<ButtonProxy>(String.Format("{0}@btnSubmitCode", this.Name));
					proxy.Enabled = value;
				});
			}
		}

		//------------------------------------------------------------------------------------
		private void OnControlClickedOldVersion(EventProperties _eventProperties)
		{
			// Handles the same control names with the same actions as the main switch in
			// OnControlClicked.
			switch (_eventProperties.SourceName)
			{
				case "btnGenerateCode":
					OnClickBtnGenerateCode();
					break;

				case "btnGameCenterLogin":
					m_bAwaitingProviderConnect = true;
					AccountLinking.LaunchExternalProviderLoginApplication(IdentityType.iosGameCenter);
					break;

				case "btnGooglePlusLogin":
					m_bAwaitingProviderConnect = true;
					AccountLinking.LaunchExternalProviderLoginApplication(IdentityType.GooglePlayGames);
					break;

				case "tbCode":
					CodeInputPlaceHolderTextVisible = false;
					break;

				case "btnBack":
					Close();

					if (m_BackButtonAction == null)
					{
						Application.Instance.MainUI.OpenConnectDevicesWindow(EDeviceContext.None, null);
					}
					else
					{
						m_BackButtonAction();
					}

					break;

				case "btnSubmitCode":
					SubmitCode();
					break;

				case "btnClose":
					Close();
					break;

				case "btnReturn":
					SetCodeDisplayMode(ECodeDisplayMode.GenerateCode);
					break;
			}
		}

		//------------------------------------------------------------------------------------
		private enum ECodeDisplayMode
		{
			None,
			GenerateCode,
			DisplayGeneratedCode,
			CodeExpired,
		}

		//------------------------------------------------------------------------------------
		private EDeviceContext m_eConnectionType;
		/// <summary>
		/// Holds the default value until the first SizeChanged event from wndCodeInput arrives.
		/// </summary>
		private BoundingRect m_CodeInputRect;
		/// <summary>
		/// When null, back navigation reopens this window in the None context.
		/// </summary>
		private Action m_BackButtonAction;
		private DateTime m_TimeCodeExpire = DateTime.MinValue;
		private string m_sUserEnteredCode = "";
		/// <summary>
		/// Set by a keyboard slide-in and cleared by the next text change after the margins are
		/// reset.
		/// </summary>
		private bool m_bKeyboardOpen = false;
		private bool m_bInitialized = false;
		/// <summary>
		/// Set when an external provider login launches, and cleared only by
		/// UpdateProviderConnectStatus once the provider is logged in.
		/// </summary>
		private bool m_bAwaitingProviderConnect = false;
	}
}
