using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.Helper;
using Frontend.Sound;
using Frontend.UI;
using Frontend.UI.Util;
using Frontend.UI.Windows;
using Frontend.UI.Windows.AccountLinking;
using SyraLin.Application;
using SyraLin.Config;
using SyraLin.CustomerSupport.Helpshift;
using SyraLin.Identity;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Util;
using Newtonsoft.Json.Linq;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using GameStaticData;
using EClientConfigKey = SimulationShared.EClientConfigKey;
using EWorldMode = SimulationShared.EWorldMode;

namespace Frontend.UI.Windows
{
	public class OptionsWindow : Window<UI>, IBtnBackBehaviour
	{
		#region Enums

		public enum EOpeningContext
		{
			None = 0,
			Options = 1,
			AccountLinking = 2,
		}

		public enum EConfigGroups
		{
			Sound = 0,
		}

		public enum ETab
		{
			None = 0,
			General = 1,
			Games = 2,
			Notifications = 3,
			Sound = 4,
			Support = 5
		}

		public enum EConfigSoundEntries
		{
			None = 0,
			Music = 1,
			SoundEffects = 2,
			MusicVolume = 3,
			SoundEffectsVolume = 4,
		}

		public enum EMode
		{
			Options,
			NotifactionsMilitary,
			NotifactionsEconomy
		}

		#endregion

		#region Instance data

		private int m_iSelectedSoundEffectsVolume = -1;
		private int m_iSelectedMusicVolume = -1;
		private ETab m_CurrentTab;
		private Action m_BackButtonCallback;
		private PlayerServer[] m_PlayerServers;
		private bool m_bPlayerHasQaEntitlement;
		private EOpeningContext m_eOpeningContext;
		private EDeviceContext m_eDeviceContext;
		private BoundingRect m_Rect;
		private Dictionary<string, string> m_dLoadGameErrorTexts;    // key = button tag, value = error translation
		private EMode m_eMode;

		/// <summary>
		/// Set to true when we disconnect the account from the identity provider
		/// </summary>
		private bool m_bAwaitingProviderDisconnect;

		#endregion

		#region Init

		public OptionsWindow(IntroUI _UI) : base(_UI, "GUI/Options/OptionsWindow.raw.nui", EWindowLayer.Popup1, "_intro", true)
		{
		}

		public OptionsWindow(MainUI _UI) : base(_UI, "GUI/Options/OptionsWindow.raw.nui", EWindowLayer.Popup1, "_main", true)
		{
			EventHandlers[EventType.SizeChanged] = OnSizeChanged;
			SwitchToTab("TabGeneral");
		}

		public static void PreloadElements(PreloadTracker _tracker)
		{
			AddTemplate(_tracker, "GUI/Options/OptionsWindow.raw.nui", false);
		}

		public void Open()
		{
			Init();

			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

			DataManager.OwnPlayer.ClientConfig.OnChange += OnClientConfigChange;

			m_eOpeningContext = EOpeningContext.Options;
			m_BackButtonCallback = null;

			if (Helpshift.BadgeCounter > 0) {
				SwitchToTab("TabSupport");
			}

			Update();
			Open(false);
		}

		public void OpenForAccount(Action _backButtonCallback, EOpeningContext _eOpeningContext = EOpeningContext.Options)
		{
			Init();

			BtnBackController.Instance.RegisterBtnBackBehaviourWindow(this);

			SwitchToTab("TabGames");

			m_BackButtonCallback = _backButtonCallback;

			m_eOpeningContext = _eOpeningContext;

			Update();
			Open(true);
		}

		private void Init()
		{
			EventHandlers[EventType.ControlClicked] = OnButtonClicked;
			EventHandlers[EventType.ChoiceChanged] = OnChoiceChanged;
			EventHandlers[EventType.SliderValueChanged] = OnSliderValueChanged;
			EventHandlers[EventType.VisibleItemsChanged] = OnVisibleItemsChanged;
			EventHandlers[EventType.ControlDisabledClicked] = OnControlDisabledClicked;
			m_eDeviceContext = EDeviceContext.None;

#if __ANDROID__
		m_eDeviceContext = EDeviceContext.ConnectToAndroid;
#elif __IOS__
		m_eDeviceContext = EDeviceContext.ConnectToApple;
#endif
			m_iSelectedMusicVolume = -1;
			m_iSelectedSoundEffectsVolume = -1;
		}

		private void OnSizeChanged(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == Name) {
				WindowSizeEventData data = (WindowSizeEventData)_eventProperties.Data;
				m_Rect = Matrix3x2.TransformRect(data.NodeToScreenMatrix, data.BoundingRectLocal);
			}
		}

		public void Close()
		{
			BtnBackController.Instance.DeregisterBtnBackBehaviourWindow(this);

			if (DataManager.OwnPlayer != null) {
				DataManager.OwnPlayer.ClientConfig.OnChange -= OnClientConfigChange;
			}

			if (m_eOpeningContext == EOpeningContext.Options) {
				if (m_iSelectedMusicVolume > -1) {
					string sMusicVolumeString = m_iSelectedMusicVolume.ToString();
					ConfigManager.SetValue("clientConfig", EConfigGroups.Sound.ToString(), EConfigSoundEntries.MusicVolume.ToString(), sMusicVolumeString);
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Audio, EConfigSoundEntries.MusicVolume.ToString(), sMusicVolumeString);
				}
				if (m_iSelectedSoundEffectsVolume > -1) {
					string sSoundEffectsVolumeString = m_iSelectedSoundEffectsVolume.ToString();
					ConfigManager.SetValue("clientConfig", EConfigGroups.Sound.ToString(), EConfigSoundEntries.SoundEffectsVolume.ToString(), sSoundEffectsVolumeString);
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Audio, EConfigSoundEntries.SoundEffectsVolume.ToString(), sSoundEffectsVolumeString);
				}
			}

			Close(false);
		}

		#endregion

		#region Update

		private void Update()
		{
			NuiManager.Instance.SendUpdate(factory => {
				//Back button
				UpdateBackButton(factory);

				//Switch tabs
				SwitchProxy switchProxy = factory.Create<SwitchProxy>(Name + ".swtOptionsTabVisible@");
				switchProxy.CurrentIndex = m_eOpeningContext == EOpeningContext.AccountLinking ? 1 : 0;

				//Terms of service button
				ButtonProxy btnTermsOfService = factory.Create<ButtonProxy>(Name + "@btnTermsOfService");
				btnTermsOfService.Enabled = SyraLin.Application.Application.Current.CanOpenUrl("https://redirect.example/tos/{0}/{1}?language={2}&currentVersion={3}");

				ButtonProxy btnPrivacy = factory.Create<ButtonProxy>(Name + "@btnPrivacy");
				btnPrivacy.Enabled = SyraLin.Application.Application.Current.CanOpenUrl("https://redirect.example/privacy/{0}/{1}?language={2}&currentVersion={3}");

				UpdateCurrentTab(factory);
			});
		}

		private void UpdateBackButton(ProxyFactory factory)
		{
			SwitchProxy switchProxy = factory.Create<SwitchProxy>(Name + ".swtBackButton@");
			switchProxy.CurrentIndex = (m_BackButtonCallback == null && m_eMode == EMode.Options) ? 0 : 1;
		}

		private void UpdateCurrentTab(ProxyFactory _factory)
		{
			if (Version.UseOldVersion) {
				UpdateCurrentTabOldVersion(_factory);
				return;
			}

			GameState.IClientConfig clientConfig = null;
			if (DataManager.OwnPlayer != null) {
				clientConfig = DataManager.OwnPlayer.ClientConfig;
			}

			switch (m_CurrentTab) {
				default: {
						break;
					}
				case ETab.General: {
						UpdateGeneralTab(_factory);
						break;
					}
				case ETab.Sound: {
						UpdateMusicTab(_factory);
						break;
					}
				case ETab.Games: {
						UpdateAccountOptionsTab(_factory);
						break;
					}

				case ETab.Notifications: {
						UpdateNotificationsTab(_factory, clientConfig);
						break;
					}
				case ETab.Support: {
						UpdateSupportTab(_factory);
						break;
					}

			}
		}

		private void UpdateMusicTab(ProxyFactory _factory)
		{
			if (Version.UseOldVersion) {
				UpdateMusicTabOldVersion(_factory);
				return;
			}

			string sMusicActivated = ConfigManager.GetValue(EConfigGroups.Sound.ToString(), EConfigSoundEntries.Music.ToString(), "on");
			string sSoundEffectsActivated = ConfigManager.GetValue(EConfigGroups.Sound.ToString(), EConfigSoundEntries.SoundEffects.ToString(), "on");

			string sMusicVolume = "";
			string sSoundEffectsVolume = "";

			bool bBusy = Application.Instance.ShouldBeSilent;

			if (m_iSelectedMusicVolume == -1) {
				sMusicVolume = ConfigManager.GetValue(EConfigGroups.Sound.ToString(), EConfigSoundEntries.MusicVolume.ToString(), "100");
			}
			else {
				sMusicVolume = m_iSelectedMusicVolume.ToString();
			}
			if (m_iSelectedSoundEffectsVolume == -1) {
				sSoundEffectsVolume = ConfigManager.GetValue(EConfigGroups.Sound.ToString(), EConfigSoundEntries.SoundEffectsVolume.ToString(), "100");
			}
			else {
				sSoundEffectsVolume = m_iSelectedSoundEffectsVolume.ToString();
			}

			SwitchProxy switchMusic = _factory.Create<SwitchProxy>(Name + "@btnTMusic.swtStates");
			switchMusic.CurrentIndex = string.Equals(sMusicActivated, "on") ? 0 : 1;

			SwitchProxy switchMusicEnabled = _factory.Create<SwitchProxy>(Name + "@btnTMusic.swtEnabled");
			switchMusicEnabled.CurrentIndex = bBusy ? 1 : 0;

			SwitchProxy switchSoundEffects = _factory.Create<SwitchProxy>(Name + "@btnTSoundEffects.swtStates");
			switchSoundEffects.CurrentIndex = string.Equals(sSoundEffectsActivated, "on") ? 0 : 1;

			SwitchProxy switchSoundErrorBusy = _factory.Create<SwitchProxy>(Name + "@swtSoundErrorBusy");
			switchSoundErrorBusy.CurrentIndex = bBusy ? 0 : 1;

			SliderProxy sliderMusic = _factory.Create<SliderProxy>(Name + "@sldMusic");
			SliderProxy sliderSounds = _factory.Create<SliderProxy>(Name + "@sldSounds");

			BitmapProxy sliderMusicHandle = _factory.Create<BitmapProxy>(Name + ".sldMusic@imgGrabbyThingy");
			BitmapProxy sliderSoundsHandle = _factory.Create<BitmapProxy>(Name + ".sldSounds@imgGrabbyThingy");

			ButtonProxy sliderMusicButton = _factory.Create<ButtonProxy>(Name + ".sldMusic@btnTrack");
			ButtonProxy sliderSoundsButton = _factory.Create<ButtonProxy>(Name + ".sldSounds@btnTrack");

			int iValue = 0;
			bool bValueParsed = int.TryParse(sMusicVolume, out iValue);
			if (bValueParsed) {

				if (bBusy) {
					sliderMusic.Value = 0;
					sliderMusicHandle.Texture = "ButtonStandardDisabled";
					sliderMusicButton.Enabled = false;
				}
				else if (string.Equals(sMusicActivated, "on")) {

					sliderMusic.Value = iValue;
					sliderMusicHandle.Texture = "ButtonStandardNormal";
					sliderMusicButton.Enabled = true;
				}
				else {
					sliderMusic.Value = 0;
					sliderMusicHandle.Texture = "ButtonStandardDisabled";
					sliderMusicButton.Enabled = false;
				}
			}
			else {
				sliderMusic.Value = 0;
				sliderMusicHandle.Texture = "ButtonStandardDisabled";
				sliderMusicButton.Enabled = false;
			}

			bValueParsed = int.TryParse(sSoundEffectsVolume, out iValue);
			if (bValueParsed) {
				if (string.Equals(sSoundEffectsActivated, "on")) {

					sliderSounds.Value = iValue;
					sliderSoundsHandle.Texture = "ButtonStandardNormal";
					sliderSoundsButton.Enabled = true;
				}
				else {
					sliderSounds.Value = 0;
					sliderSoundsHandle.Texture = "ButtonStandardDisabled";
					sliderSoundsButton.Enabled = false;
				}
			}
			else {
				sliderSounds.Value = 0;
				sliderSoundsHandle.Texture = "ButtonStandardDisabled";
				sliderSoundsButton.Enabled = false;
			}
		}

		private void UpdateAccountOptionsTab(ProxyFactory _factory)
		{
			string sDescGroupText = "";
			string sBottomDescText = "";
			string sBottomButtonsToShow = "grpMoveToAnotherServer";

			switch (m_eOpeningContext) {
				case EOpeningContext.Options: {
						sDescGroupText = Localization.Translate("Options_Games");
						sBottomDescText = Localization.Translate("AccountOptionsDescription");
						break;
					}
				case EOpeningContext.AccountLinking: {
						sDescGroupText = Localization.Translate("Load Other Saved Game?");
						string sPlayerName = "";
						var identity = IdentityManager.GetProvider(IdentityType.iosGameCenter);
						if (identity != null && identity.Status == Status.LoggedIn) {
							sPlayerName = identity.PlayerDisplayName;
						}
						else {
							identity = IdentityManager.GetProvider(IdentityType.GooglePlayGames);
							if (identity != null && identity.Status == Status.LoggedIn) {
								sPlayerName = identity.PlayerDisplayName;
							}
						}
						sBottomDescText = Localization.TranslateFormat("You already have other accounts linked", sPlayerName);
						sBottomButtonsToShow = "grpEmpty";
						break;
					}
			}

			UpdateBackButton(_factory);

			LabelProxy lblSubtitle = _factory.Create<LabelProxy>(Name + ".lblTopDescription@");
			lblSubtitle.Text = sBottomDescText;

			if (m_eOpeningContext == EOpeningContext.AccountLinking) {
				LabelProxy lblTitle = _factory.Create<LabelProxy>(Name + "@lblTitle");
				lblTitle.Text = sDescGroupText;
			}

			ButtonProxy btnCreateNew = _factory.Create<ButtonProxy>(Name + "@btnCreateNewGame");
			btnCreateNew.Enabled = false;

			ButtonProxy btnTransferGame = _factory.Create<ButtonProxy>(Name + "@btnTransferGame");
			btnTransferGame.Enabled = false;

			SwitchProxy switchBottomButtons = _factory.Create<SwitchProxy>(Name + ".swtBottomButtons@");
			switchBottomButtons.SetCurrentIndexByChildName(sBottomButtonsToShow);

			SwitchProxy swtCloseBtn = _factory.Create<SwitchProxy>(Name + "@swtCloseButton");
			swtCloseBtn.CurrentIndex = m_eOpeningContext == EOpeningContext.AccountLinking ? 1 : 0;
			ButtonProxy btnClose = _factory.Create<ButtonProxy>(Name + "@btnClose");
			btnClose.Enabled = !(m_eOpeningContext == EOpeningContext.AccountLinking);

			RequestServerListUpdate();
		}

		private void UpdateSupportTab(ProxyFactory _factory)
		{
			if (DataManager.OwnPlayer != null) {
				LabelProxy lblAccountId = _factory.Create<LabelProxy>(Name + "@lblUserID");
				lblAccountId.Text = DataManager.OwnPlayer.AccountId.ToString();
			}
		}

		private void UpdateNotificationsTab(ProxyFactory _factory, GameState.IClientConfig _clientConfig)
		{
			if (_clientConfig != null) {
				UpdateBackButton(_factory);

				ButtonProxy btnMilitary = _factory.Create<ButtonProxy>(Name + "@btnMilitarySettings");
				btnMilitary.Enabled = _clientConfig.PNMilitary;

				ButtonProxy btnEconomy = _factory.Create<ButtonProxy>(Name + "@btnEconomySettings");
				btnEconomy.Enabled = _clientConfig.PNEconomy;

				LabelProxy lblRenameNotificationSettingsDescription = _factory.Create<LabelProxy>(Name + "@lblMessengerOptionsDescription");
				lblRenameNotificationSettingsDescription.Text = Localization.TranslateFormat("PNMessengerOptionsButtonDescription", Localization.Translate("Messenger_MessengerTitle"));

				SwitchProxy swtGeneral = _factory.Create<SwitchProxy>(Name + "@btnTMilitary.swtStates");
				SwitchProxy swtArmyProductionFinished = _factory.Create<SwitchProxy>(Name + "@btnTArmyProductionFinished.swtStates");
				SwitchProxy swtSupportProductionFinished = _factory.Create<SwitchProxy>(Name + "@btnTSupportProductionFinished.swtStates");
				SwitchProxy swtBaseDestroyed = _factory.Create<SwitchProxy>(Name + "@btnTBaseDestroyed.swtStates");
				SwitchProxy swtSuperWeapon = _factory.Create<SwitchProxy>(Name + "@btnTSuperweaponReady.swtStates");

				SwitchProxy swtEconomy = _factory.Create<SwitchProxy>(Name + "@btnTEconomy.swtStates");
				SwitchProxy swtBuildingFinished = _factory.Create<SwitchProxy>(Name + "@btnTBuildingFinished.swtStates");
				SwitchProxy swtUnitorTwFinished = _factory.Create<SwitchProxy>(Name + "@btnTUnitOrTWFinished.swtStates");
				SwitchProxy swtPowerProduction = _factory.Create<SwitchProxy>(Name + "@btnTPowerProduction.swtStates");
				SwitchProxy swtCoolandProduction = _factory.Create<SwitchProxy>(Name + "@btnTCoolantProduction.swtStates");

				SwitchProxy swtPlaysound = _factory.Create<SwitchProxy>(Name + "@btnTPlaysound.swtStates");
				SwitchProxy swtVibrate = _factory.Create<SwitchProxy>(Name + "@btnTVibrate.swtStates");


				swtGeneral.CurrentIndex = _clientConfig.PNMilitary ? 0 : 1;
				swtArmyProductionFinished.CurrentIndex = _clientConfig.PNArmyProductionFinished ? 0 : 1;
				swtSupportProductionFinished.CurrentIndex = _clientConfig.PNSupportProductionFinished ? 0 : 1;
				swtBaseDestroyed.CurrentIndex = _clientConfig.PNBaseDestroyed ? 0 : 1;
				swtSuperWeapon.CurrentIndex = _clientConfig.PNSuperweaponReady ? 0 : 1;

				swtEconomy.CurrentIndex = _clientConfig.PNEconomy ? 0 : 1;
				swtBuildingFinished.CurrentIndex = _clientConfig.PNBuildingFinished ? 0 : 1;
				swtUnitorTwFinished.CurrentIndex = _clientConfig.PNUnitOrTWFinished ? 0 : 1;
				swtPowerProduction.CurrentIndex = _clientConfig.PNPowerProduction ? 0 : 1;
				swtCoolandProduction.CurrentIndex = _clientConfig.PNCoolantProduction ? 0 : 1;

				swtPlaysound.CurrentIndex = _clientConfig.PNSound ? 0 : 1;
				swtVibrate.CurrentIndex = _clientConfig.PNVibration ? 0 : 1;

				swtGeneral = _factory.Create<SwitchProxy>(Name + "@btnTMilitary.swtEnabled");
				swtArmyProductionFinished = _factory.Create<SwitchProxy>(Name + "@btnTArmyProductionFinished.swtEnabled");
				swtSupportProductionFinished = _factory.Create<SwitchProxy>(Name + "@btnTSupportProductionFinished.swtEnabled");
				swtBaseDestroyed = _factory.Create<SwitchProxy>(Name + "@btnTBaseDestroyed.swtEnabled");
				swtSuperWeapon = _factory.Create<SwitchProxy>(Name + "@btnTSuperweaponReady.swtEnabled");

				swtEconomy = _factory.Create<SwitchProxy>(Name + "@btnTEconomy.swtEnabled");
				swtBuildingFinished = _factory.Create<SwitchProxy>(Name + "@btnTBuildingFinished.swtEnabled");
				swtUnitorTwFinished = _factory.Create<SwitchProxy>(Name + "@btnTUnitOrTWFinished.swtEnabled");
				swtPowerProduction = _factory.Create<SwitchProxy>(Name + "@btnTPowerProduction.swtEnabled");
				swtCoolandProduction = _factory.Create<SwitchProxy>(Name + "@btnTCoolantProduction.swtEnabled");

				swtPlaysound = _factory.Create<SwitchProxy>(Name + "@btnTPlaysound.swtEnabled");
				swtVibrate = _factory.Create<SwitchProxy>(Name + "@btnTVibrate.swtEnabled");

				if (_clientConfig.PushNotifications) {

					swtGeneral.CurrentIndex = 0;
					swtEconomy.CurrentIndex = 0;

					if (_clientConfig.PNMilitary) {
						swtArmyProductionFinished.CurrentIndex = 0;
						swtSupportProductionFinished.CurrentIndex = 0;
						swtBaseDestroyed.CurrentIndex = 0;
						swtSuperWeapon.CurrentIndex = 0;
					}
					else {
						swtArmyProductionFinished.CurrentIndex = 1;
						swtSupportProductionFinished.CurrentIndex = 1;
						swtBaseDestroyed.CurrentIndex = 1;
						swtSuperWeapon.CurrentIndex = 1;
					}

					if (_clientConfig.PNEconomy) {
						swtBuildingFinished.CurrentIndex = 0;
						swtUnitorTwFinished.CurrentIndex = 0;
						swtPowerProduction.CurrentIndex = 0;
						swtCoolandProduction.CurrentIndex = 0;
					}
					else {
						swtBuildingFinished.CurrentIndex = 1;
						swtUnitorTwFinished.CurrentIndex = 1;
						swtPowerProduction.CurrentIndex = 1;
						swtCoolandProduction.CurrentIndex = 1;
					}
				}
				else {
					swtGeneral.CurrentIndex = 1;
					swtArmyProductionFinished.CurrentIndex = 1;
					swtSupportProductionFinished.CurrentIndex = 1;
					swtBaseDestroyed.CurrentIndex = 1;
					swtSuperWeapon.CurrentIndex = 1;

					swtEconomy.CurrentIndex = 1;
					swtBuildingFinished.CurrentIndex = 1;
					swtUnitorTwFinished.CurrentIndex = 1;
					swtPowerProduction.CurrentIndex = 1;
					swtCoolandProduction.CurrentIndex = 1;
				}

				if (DataManager.OwnPlayer != null) {
					ButtonProxy btnMessengerOptions = _factory.Create<ButtonProxy>(Name + "@btnMessengerOptions");
					btnMessengerOptions.Enabled = DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.MessengerButton);
				}
			}
		}

		private void HandleToolTipClick(string _sButtonName, ProxyFactory _factory, EventProperties _eventProperties)
		{

			ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;

			int iX = (eventData.X - (int)m_Rect.Center.X);
			int iY = (eventData.Y - (int)m_Rect.Center.Y);

			string sHeading = "";
			string sText = "";
			Main.EBasicToolTipPosition ePosition = Main.EBasicToolTipPosition.Top;

			switch (_sButtonName) {
				case "btnInfoSaveBattery": {
						sHeading = Localization.Translate("Options_TT_SaveBatteryTitle");
						sText = Localization.Translate("Options_TT_SaveBatteryDescription");
						ePosition = Main.EBasicToolTipPosition.BottomRight;
						break;
					}
			}

			if (!string.IsNullOrWhiteSpace(sText) && UI is MainUI) {
				(UI as MainUI).OpenBasicToolTip(Main.EBasicToolTipType.Description, iX, iY, sHeading, sText, ePosition);
			}
		}

		#endregion

		#region Event handling

		void IBtnBackBehaviour.OnBtnBackPressed()
		{
			Close();
		}

		private void OnButtonClicked(EventProperties _eventProperties)
		{
			if (Version.UseOldVersion) {
				OnButtonClickedOldVersion(_eventProperties);
				return;
			}

			if (_eventProperties.SourceName == "btnDisconnectProvider") {
				OnClickDisconnectProvider();
				return;
			}
			else if (_eventProperties.SourceName == "btnCredits") {
				Application.Instance.MainUI.OpenCreditsWindow();
				return;
			}
			else if (_eventProperties.SourceName.StartsWith("btnInfo")) {
				NuiManager.Instance.SendUpdate(factory => HandleToolTipClick(_eventProperties.SourceName, factory, _eventProperties));
			}
			else if (_eventProperties.SourceName == "btnClose") {
				Close();
			}
			else if (_eventProperties.SourceName == "btnBack") {
				if (m_eMode == EMode.Options) {
					Close();
					if (m_BackButtonCallback != null) {
						m_BackButtonCallback();
					}
				}
				else {
					SwitchMode(EMode.Options);
				}
			}
			else if (_eventProperties.SourceName == "btnTab") {
				SwitchToTab(_eventProperties.SourcePath.Split('.')[9].Substring(3));
			}
			else if (_eventProperties.SourceName == "btnLoad") {
				ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;

				long[] playerServerKey = GetServerDataFromButtonTagString(eventData.Tag);
				if (playerServerKey != null) {
					string playerName = "";
					int binVersion = 0;
					for (int i = 0; i < m_PlayerServers.Length; i++) {
						if (m_PlayerServers[i].ServerId == playerServerKey[0] && m_PlayerServers[i].AccountId == playerServerKey[1]) {
							playerName = m_PlayerServers[i].PlayerName;
							binVersion = m_PlayerServers[i].BinaryVersion;
							break;
						}
					}
					switch (m_eOpeningContext) {
						case EOpeningContext.None: {
								return;
							}
						case EOpeningContext.Options: {
								Application.Instance.MainUI.OpenMessageConfirmationWindow(
									string.Format(Localization.Translate("LoadGameTitle"), playerName),
									string.Format(Localization.Translate("LoadGameDescription"), playerName),
									bResult => {
										if (bResult) {
											DataManager.LoadAnotherGame("", playerServerKey[0], "", playerServerKey[1], binVersion);
											Close();
										}
									});
								break;
							}
						case EOpeningContext.AccountLinking: {
								for (int i = 0, length = DataManager.PlayerServers.Length; i < length; i++) {
									PlayerServer playerServer = DataManager.PlayerServers[i];
									if (playerServer.ServerId == playerServerKey[0] && playerServer.AccountId == playerServerKey[1]) {
										DataManager.SelectedServer = i;
										DataManager.SetOnboardStatus(OnboardStep.RequestSocket);
										Close();
										break;
									}
								}
								break;
							}
					}
				}
			}
			else if (_eventProperties.SourceName == "btnCreateNewGame") {
				Close();
				Application.Instance.MainUI.OpenStartNewGameWindow(m_PlayerServers, () => {
					OpenForAccount(() => {
						Application.Instance.MainUI.OpenGlobalOptionsWindow();	
					}, EOpeningContext.Options);
				});
			}
			else if (_eventProperties.SourceName == "btnTransferGame") {
				Close();
				Application.Instance.MainUI.OpenTransferBaseWindow(m_PlayerServers, () => {
					OpenForAccount(() => {
						Application.Instance.MainUI.OpenGlobalOptionsWindow();					
					}, EOpeningContext.Options);
				});
			}
			else if (_eventProperties.SourceName == "btnHelpdesk") {
				OnCustomerServiceClicked();
			}
			else if (_eventProperties.SourceName == "btnTermsOfService") {
				OnTermsOfServiceClicked();
			}
			else if (_eventProperties.SourceName == "btnPrivacy") {
				OnPrivacyClicked();
			}
			else if (_eventProperties.SourceName == "btnLinkToDevice") {
				if (UI is MainUI) {
					Close();
					(UI as MainUI).OpenConnectDevicesWindow(EDeviceContext.None, () => Open());
				}
			}
			else if (_eventProperties.SourceName == "btnConnectToDevice") {
				if (m_eDeviceContext != EDeviceContext.None && UI is MainUI) {
					Close();
					(UI as MainUI).OpenConnectDevicesWindow(m_eDeviceContext, () => Open());
				}
			}
			else if (_eventProperties.SourceName == "btnLanguage") {
				if (UI is MainUI) {
					(UI as MainUI).OpenSelectLanguageWindow();
				}
			}
			else if (_eventProperties.SourceName == "btnMessengerOptions") {
				Application.Instance.Messenger.Open(MessengerFrontend.MessengerWindow.EView.GeneralOptions);
				Close();
			}
			else if (_eventProperties.SourceName == "btnMilitarySettings") {
				SwitchMode(EMode.NotifactionsMilitary);
			}
			else if (_eventProperties.SourceName == "btnEconomySettings") {
				SwitchMode(EMode.NotifactionsEconomy);
			}
			else if (_eventProperties.SourceName == "btnOpenLeaderboard") {
				// Open leaderboard
				var identity = IdentityManager.GetProvider(IdentityControl.PrimaryIdentityType);
				if (identity != null && identity.Status == Status.LoggedIn) {
					var leaderboard = identity as ILeaderboardProvider;
					if (leaderboard == null) {
						return;
					}

					string leaderboardId;
					if (!Global.m_LeaderboardId.TryGetValue(identity.Type, out leaderboardId)) {
						return;
					}

					leaderboard.Show(leaderboardId);
				}
				else {
					Close();
					Frontend.Data.AccountLinking.LaunchExternalProviderLoginApplication(IdentityControl.PrimaryIdentityType);
				}
			}
			else if (_eventProperties.SourceName == "btnOpenLinkedAchievements") {
				// Open achievements
				var identity = IdentityManager.GetProvider(IdentityControl.PrimaryIdentityType);
				if (identity != null && identity.Status == Status.LoggedIn) {
					var achievements = identity as IAchievementsProvider;
					if (achievements != null) {
						achievements.Show();
					}
				}
				else {
					Close();
					Frontend.Data.AccountLinking.LaunchExternalProviderLoginApplication(IdentityControl.PrimaryIdentityType);
				}
			}
		}

		private void OnControlDisabledClicked(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == "btnLoad") {
				ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;
				string sError;
				if (m_dLoadGameErrorTexts != null && m_dLoadGameErrorTexts.TryGetValue(eventData.Tag, out sError)) {
					Application.Instance.MainUI.ShowFadingErrorText(sError, "CodeRed");
				}
			}
			else if (_eventProperties.SourceName == "btnMessengerOptions") {
				Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("FTUEErrorNotUnlocked"), "CodeRed");
			}
		}

		public override void OnUIUpdateTick()
		{
			if (m_CurrentTab == ETab.Support) {
				UpdateHelpshiftBadge();
			}

			if (m_bAwaitingProviderDisconnect) {
				UpdateProviderDisconnectStatus();
			}

			base.OnUIUpdateTick();
		}

		private void UpdateServerList()
		{
			if (m_PlayerServers != null) {
				NuiManager.Instance.SendUpdate(factory => {
					//Activate grid and error description
					m_dLoadGameErrorTexts = new Dictionary<string, string>();
					SwitchProxy swtLoadingServers = factory.Create<SwitchProxy>(Name + "@swtLoadingServers");
					swtLoadingServers.CurrentIndex = 1;

					//Update grid
					VirtualListBoxProxy listSavedGames = factory.Create<VirtualListBoxProxy>(Name + "@LoadSaveGameItems");
					if (m_PlayerServers.Length <= 1) {
						listSavedGames.ItemCount = m_PlayerServers.Length + 1;
					}
					else {
						listSavedGames.ItemCount = m_PlayerServers.Length;
					}

					for (int i = 0; i < m_PlayerServers.Length; i++) {
						PlayerServer playerServer = m_PlayerServers[i];

						LabelProxy playerName = listSavedGames.GetItem<LabelProxy>(i, "lblPlayerName");
						playerName.Text = playerServer.PlayerName != null ? playerServer.PlayerName : "error";

						LabelProxy lblPlayerLevel = listSavedGames.GetItem<LabelProxy>(i, "lblLevel");
						lblPlayerLevel.Text = Numbers.Format(playerServer.PlayerLevel);

						LabelProxy lastSeen = listSavedGames.GetItem<LabelProxy>(i, "lblLastOnline");
						lastSeen.Text = playerServer.LastSeen != null ? playerServer.LastSeen : "error";

						LabelProxy serverName = listSavedGames.GetItem<LabelProxy>(i, "lblServerName");
						serverName.Text = playerServer.Name != null ? playerServer.Name : "error";

						string sButtonTag = CreateButtonTagStringFromPlayerServer(playerServer);

						SwitchProxy swtDescOrButton = listSavedGames.GetItem<SwitchProxy>(i, "swtButtonOrDescription");
						SwitchProxy swtAvailableGames = listSavedGames.GetItem<SwitchProxy>(i, "swtAvailableGames");
						swtAvailableGames.CurrentIndex = 0;
						ButtonProxy loadButton = listSavedGames.GetItem<ButtonProxy>(i, "btnLoad");
						loadButton.Tag = sButtonTag;

						//top server is highlighted
						bool bIsTopAccount = false;
						if (m_eOpeningContext != EOpeningContext.AccountLinking && DataManager.LastPlayedGame != null && playerServer.ServerId == DataManager.LastPlayedGame.ServerId && playerServer.AccountId == DataManager.LastPlayedGame.AccountId) {
							bIsTopAccount = true;
						}

						if (bIsTopAccount) {
							swtDescOrButton.CurrentIndex = 1;
						}
						else {
							swtDescOrButton.CurrentIndex = 0;
						}

						bool hidden = playerServer.Hidden;
						bool online = playerServer.Online;
						var worldMode = playerServer.WorldMode;

						bool highlightQA = m_bPlayerHasQaEntitlement && online && (hidden || worldMode != EWorldMode.Normal);
						bool serverOpen = !hidden && online && (worldMode == EWorldMode.Normal || (worldMode == EWorldMode.NoNewPlayers && playerServer.AccountId > 0));

						SwitchProxy switchQARow = listSavedGames.GetItem<SwitchProxy>(i, "swtQAHighlight");
						switchQARow.CurrentIndex = highlightQA ? 1 : 0;
						if (highlightQA) {
							loadButton.Enabled = true;
						}
						else {
							loadButton.Enabled = serverOpen;
							if (!serverOpen) {
								string sErrorMessage = "";
								if (worldMode == EWorldMode.NoNewPlayers) {
									sErrorMessage = Localization.Translate("WorldClosedToNewPlayers");
								}
								else if (playerServer.MaintenanceStartDate != null && playerServer.MaintenanceStartDate > DateTime.MinValue) {
									sErrorMessage = Localization.Translate("SelectedServerDownForMaintenance");
								}
								else {
									sErrorMessage = Localization.Translate("SelectedServerOffline");
								}

								if (!string.IsNullOrWhiteSpace(sErrorMessage)) {
									m_dLoadGameErrorTexts.Add(sButtonTag, sErrorMessage);
								}
							}
						}
					}
					if (m_PlayerServers.Length <= 1) {
						SwitchProxy swtNoMoreServers = listSavedGames.GetItem<SwitchProxy>(m_PlayerServers.Length, "swtAvailableGames");
						swtNoMoreServers.CurrentIndex = 1;
						LabelProxy lblFindOldServers = listSavedGames.GetItem<LabelProxy>(m_PlayerServers.Length, "lblNoSaveGamesAvailable");
						lblFindOldServers.Text = Localization.TranslateFormat("NoSaveGamesAvailableDescription", Frontend.Data.AccountLinking.GetTranslatedProviderDisplayName(IdentityControl.PrimaryIdentityType));
					}

					ButtonProxy btnCreateNew = factory.Create<ButtonProxy>(Name + "@btnCreateNewGame");
					btnCreateNew.Enabled = true;

					ButtonProxy btnTransfer = factory.Create<ButtonProxy>(Name + "@btnTransferGame");
					btnTransfer.Enabled = DataManager.OwnPlayer != null && DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.ServerMove);
				});
			}
		}

		private void UpdateHelpshiftBadge()
		{
			NuiManager.Instance.SendUpdate(factory => {
				SwitchProxy swtBadge = factory.Create<SwitchProxy>(string.Format("{0}@swtHelpshiftBadge", Name));

				if (Helpshift.BadgeCounter > 0) {
					swtBadge.CurrentIndex = 1;
					LabelProxy lblBadge = factory.Create<LabelProxy>(string.Format("{0}@lblHelpshiftBadge", Name));
					lblBadge.Text = "!";
					return;
				}

				swtBadge.CurrentIndex = 0;
			});
		}

		private void UpdateProviderDisconnectStatus()
		{
			IIdentityProvider identity = null;
			switch (m_eDeviceContext) {
				case EDeviceContext.ConnectToAndroid:
					identity = IdentityManager.GetProvider(IdentityType.GooglePlayGames);
					break;
			}
			if (identity != null && identity.Status == Status.LoggedOut) {
				m_bAwaitingProviderDisconnect = false;
				if (m_CurrentTab == ETab.General) {
					NuiManager.Instance.SendUpdate(factory => UpdateCurrentTab(factory));
				}
			}
		}

		private void RequestServerListUpdate()
		{
			NuiManager.Instance.SendUpdate(factory => {
				ButtonProxy btnCreateNew = factory.Create<ButtonProxy>(Name + "@btnCreateNewGame");
				btnCreateNew.Enabled = false;

				ButtonProxy btnTransfer = factory.Create<ButtonProxy>(Name + "@btnTransferGame");
				btnTransfer.Enabled = false;

				SwitchProxy swtLoadingServers = factory.Create<SwitchProxy>(Name + "@swtLoadingServers");
				swtLoadingServers.CurrentIndex = 0;

				AnimationProxy aniLoading = factory.Create<AnimationProxy>(Name + "@aniLoading");
				aniLoading.CurrentState = new AnimationProxy.State {
					NextTrack = EAnimationTrack.Custom0Begin,
					StartTrack = EAnimationTrack.None
				};
			});

			IdentityControl.RequestAccounts((accounts, accountsError) => {
				if (accounts != null && accounts.Length > 0) {
					StringBuilder accountTokens = new StringBuilder();
					foreach (var account in accounts) {
						accountTokens.Append(account.Token);
						accountTokens.Append(';');
					}
					string sRequesturi = string.Format("{0}/2/activeshards/{1}/{2}", ConfigManager.GetValue<string>("Server", "Portal", "https://portal.example/Portal/Service.svc"), "APPLICATION_ID", accountTokens);
					CommunicationManager.SendRequest(sRequesturi, null, (result, error) => {
						if (result != null && error == null) {
							try {
								string sServerMessage = Encoding.UTF8.GetString(result, 0, result.Length);
								JObject shardsListJSON = JObject.Parse(sServerMessage);

								List<PlayerServer> listPlayerServers = new List<PlayerServer>();

								m_bPlayerHasQaEntitlement = (bool)shardsListJSON["qa_entitled"];

								JEnumerable<JToken> shards = shardsListJSON["shards"].Children();
								foreach (JObject shardObject in shards) {
									string sShardUri = (string)shardObject["shard_uri"];
									if (!string.IsNullOrEmpty(sShardUri)) {
										PlayerServer playerServer = new PlayerServer();
										playerServer.AccountId = (long)shardObject["accountId"];
										playerServer.ServerId = (long)shardObject["shardId"];
										playerServer.Uri = sShardUri;
										playerServer.LastSeen = (string)shardObject["last_seen"];
										playerServer.AssetVersion = (long)shardObject["shard_asset_version"];
										playerServer.WorldMode = (EWorldMode)(byte)shardObject["shard_mode"];
										playerServer.MaintenanceStartDate = (DateTime?)shardObject["shard_maintenance"];
										playerServer.Hidden = (bool)shardObject["shard_hidden"];
										playerServer.Online = (bool)shardObject["shard_online"];
										playerServer.BinaryVersion = (int)shardObject["shard_binary_version"];

										// Some keys might be null because "kingdom data" is still not ready at server side.
										if (((string)shardObject["shard_meta"]) != null && ((string)shardObject["shard_meta"]).Length > 0) {
											JObject sShardMetaRow = JObject.Parse((string)shardObject["shard_meta"]);
											playerServer.Name = (string)sShardMetaRow["name"];
										}

										if (((string)shardObject["meta"]) != null && ((string)shardObject["meta"]).Length > 0) {
											JObject sShardPlayerMetaRow = JObject.Parse((string)shardObject["meta"]);
											playerServer.PlayerName = (string)sShardPlayerMetaRow["name"];
											playerServer.PlayerLevel = (int)sShardPlayerMetaRow["level"];
										}

										//Shard is added even if offline (see NoSavedGamesAvailable)
										//servers with an empty name are skipped
										if (!string.IsNullOrEmpty(playerServer.PlayerName)) {
											if (playerServer.Name == null) {
												playerServer.Name = "error";
											}
											listPlayerServers.Add(playerServer);
										}
									}
								}

								if (listPlayerServers.Count > 0) {
									listPlayerServers = listPlayerServers.OrderBy(s => s.Name).ToList();
									m_PlayerServers = listPlayerServers.ToArray();
									UpdateServerList();
								}
							}
							catch (Exception) {
							}
						}
					});
				}
			});
		}

		private void OnVisibleItemsChanged(EventProperties _eventProperties)
		{
			if (m_CurrentTab == ETab.Games) {
				UpdateServerList();
			}
		}

		private void OnClientConfigChange(ChangeReason reason)
		{
			if (IsOpen) {
				Update();
			}
		}

		private void OnChoiceChanged(EventProperties _eventProperties)
		{
			if (m_CurrentTab == ETab.General) {
				string sSaveBattery = ConfigManager.GetValue("System", "Ecomode", "off");

				string sNewSaveBattery;
				bool bSaveBattery;
				if (string.Equals(sSaveBattery, "on")) {
					sNewSaveBattery = "off";
					bSaveBattery = false;
				}
				else {
					sNewSaveBattery = "on";
					bSaveBattery = true;
				}

				ConfigManager.SetValue("clientConfig", "System", "Ecomode", sNewSaveBattery);
				DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.System, "Ecomode", bSaveBattery.ToString());
				HandleUpdateSaveBattery(bSaveBattery);
			}
			else if (m_CurrentTab == ETab.Sound) {
				EConfigSoundEntries eEntry = EConfigSoundEntries.None;
				if (_eventProperties.SourcePath.Contains("btnTMusic")) {
					eEntry = EConfigSoundEntries.Music;
				}
				else {
					eEntry = EConfigSoundEntries.SoundEffects;
				}

				string sCurState = ConfigManager.GetValue(EConfigGroups.Sound.ToString(), eEntry.ToString(), "on");
				string sNewState;
				if (string.Equals(sCurState, "on")) {
					sNewState = "off";
				}
				else {
					sNewState = "on";
				}

				DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Audio, eEntry.ToString(), (sNewState == "on").ToString());
				ConfigManager.SetValue("clientConfig", EConfigGroups.Sound.ToString(), eEntry.ToString(), sNewState);

				if (eEntry == EConfigSoundEntries.Music) {
					AudioChannels.Music.Mute = SyraLin.Application.Application.Current.ShouldBeSilent || string.Equals(sNewState, "off");
				}
				else {
					AudioChannels.Sfx.Mute = string.Equals(sNewState, "off");
				}
			}
			else if (m_CurrentTab == ETab.Notifications) {
				ChoiceEventData eventData = (ChoiceEventData)_eventProperties.Data;
				bool isActive = eventData.Index == 1 ? false : true;

				if (_eventProperties.SourcePath.Contains("btnTAllNotifications")) {
					bool allPnActive = false;
					if (eventData.Index == 1 && UI is MainUI) {
						string sTitle = Localization.Translate("NotificationsOptionsWindow_DisableConfirmationTitle");
						string sDescription = Localization.Translate("NotificationsOptionsWindow_DisableConfirmationMessage");

						(UI as MainUI).OpenMessageConfirmationWindow(sTitle, sDescription,
							(bool result) => {
								if (result) {
									allPnActive = false;
									DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PushNotifications, allPnActive.ToString());
									DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "All", allPnActive.ToString());
									return;
								}
								NuiManager.Instance.SendUpdate(
									factory => {
										SwitchProxy swtAllPn = factory.Create<SwitchProxy>(Name + "@btnTAllNotifications.swtStates");
										swtAllPn.CurrentIndex = 0;
									}
								);

							}
						);
					}
					else {
						allPnActive = true;
						DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PushNotifications, allPnActive.ToString());
						DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "All", allPnActive.ToString());
					}
				}
				else if (_eventProperties.SourcePath.Contains("btnTMilitary")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNMilitary, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "AllMilitary", isActive.ToString());
				}
				else if (_eventProperties.SourcePath.Contains("btnTArmyProductionFinished")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNArmyProductionFinished, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "MilArmyProductionFinished", isActive.ToString());
				}
				else if (_eventProperties.SourcePath.Contains("btnTSupportProductionFinished")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNSupportProductionFinished, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "MilSupportProductionFinished", isActive.ToString());
				}
				else if (_eventProperties.SourcePath.Contains("btnTBaseDestroyed")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNBaseDestroyed, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "MilBaseDestroyed", isActive.ToString());
				}
				else if (_eventProperties.SourcePath.Contains("btnTSuperweaponReady")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNSuperweaponReady, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "MilSuperweaponReady", isActive.ToString());
				}
				else if (_eventProperties.SourcePath.Contains("btnTEconomy")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNEconomy, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "AllEconomy", isActive.ToString());
				}
				else if (_eventProperties.SourcePath.Contains("btnTBuildingFinished")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNBuildingFinished, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "EcoBuildingFinished", isActive.ToString());
				}
				else if (_eventProperties.SourcePath.Contains("btnTUnitOrTWFinished")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNUnitOrTWFinished, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "EcoUnitOrTwFinished", isActive.ToString());
				}
				else if (_eventProperties.SourcePath.Contains("btnTPowerProduction")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNPowerProduction, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "EcoPowerProduction", isActive.ToString());
				}
				else if (_eventProperties.SourcePath.Contains("btnTCoolantProduction")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNCoolantProduction, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "EcoCoolantProduction", isActive.ToString());
				}
				else if (_eventProperties.SourcePath.Contains("btnTPlaysound")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNSound, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "Sound", isActive.ToString());
				}
				else if (_eventProperties.SourcePath.Contains("btnTVibrate")) {
					DataManager.OwnPlayer.SetPlayerConfigValue(EClientConfigKey.PNVibration, isActive.ToString());
					DataManager.GenerateOptionChangeEvent(EConfigChangeEventCategory.Notifications, "Vibrate", isActive.ToString());
				}
			}

			Update();
		}

		private void OnSliderValueChanged(EventProperties _eventProperties)
		{
			int iValue = ((SliderEventData)_eventProperties.Data).Value;
			if (m_CurrentTab == ETab.Sound) {
				EConfigSoundEntries eEntry = EConfigSoundEntries.None;
				if (_eventProperties.SourceName == "sldMusic") {
					eEntry = EConfigSoundEntries.MusicVolume;
					m_iSelectedMusicVolume = iValue;
				}
				else if (_eventProperties.SourceName == "sldSounds") {
					eEntry = EConfigSoundEntries.SoundEffectsVolume;
					m_iSelectedSoundEffectsVolume = iValue;
				}

				if (eEntry == EConfigSoundEntries.MusicVolume) {
					AudioChannels.Music.Volume = iValue / 100f;
				}
				else if (eEntry == EConfigSoundEntries.SoundEffectsVolume) {
					AudioChannels.Sfx.Volume = iValue / 100f;
				}
			}
		}

		private void SwitchMode(EMode _eNewMode)
		{
			if (m_eMode != _eNewMode) {
				m_eMode = _eNewMode;
				NuiManager.Instance.SendUpdate(factory => {
					SwitchProxy swtMode = factory.Create<SwitchProxy>(Name + "@swtMode");
					switch (m_eMode) {
						case EMode.Options:
							swtMode.CurrentIndex = 0;
							break;
						case EMode.NotifactionsMilitary:
							swtMode.CurrentIndex = 1;
							break;
						case EMode.NotifactionsEconomy:
							swtMode.CurrentIndex = 2;
							break;
					}
					UpdateBackButton(factory);
				});
			}
		}

		private void SwitchToTab(string _tabName)
		{
			ETab eTab = ETab.None;
			switch (_tabName) {
				case "TabGeneral": {
						eTab = ETab.General;
						break;
					}
				case "TabGames": {
						eTab = ETab.Games;
						break;
					}
				case "TabNotifications": {
						eTab = ETab.Notifications;
						break;
					}
				case "TabSound": {
						eTab = ETab.Sound;
						break;
					}
				case "TabSupport": {
						eTab = ETab.Support;
						break;
					}
				default: {
						return;
					}
			}

			if (m_CurrentTab == eTab) {
				return;
			}
			m_CurrentTab = eTab;
			if (m_CurrentTab == ETab.Support) {
				UpdateHelpshiftBadge();
			}

			NuiManager.Instance.SendUpdate(factory => {
				SwitchProxy swtChildrenSwitch = factory.Create<SwitchProxy>(Name + "@swtTabContent");
				swtChildrenSwitch.SetCurrentIndexByChildName("grp" + _tabName);

				SwitchProxy swtTabMarkedSwitch = factory.Create<SwitchProxy>(Name + ".btnTabGeneral@swtSelected");
				swtTabMarkedSwitch.CurrentIndex = m_CurrentTab == ETab.General ? 0 : 1;

				swtTabMarkedSwitch = factory.Create<SwitchProxy>(Name + ".btnTabGames@swtSelected");
				swtTabMarkedSwitch.CurrentIndex = m_CurrentTab == ETab.Games ? 0 : 1;

				swtTabMarkedSwitch = factory.Create<SwitchProxy>(Name + ".btnTabNotifications@swtSelected");
				swtTabMarkedSwitch.CurrentIndex = m_CurrentTab == ETab.Notifications ? 0 : 1;

				swtTabMarkedSwitch = factory.Create<SwitchProxy>(Name + ".btnTabSound@swtSelected");
				swtTabMarkedSwitch.CurrentIndex = m_CurrentTab == ETab.Sound ? 0 : 1;

				swtTabMarkedSwitch = factory.Create<SwitchProxy>(Name + ".btnTabSupport@swtSelected");
				swtTabMarkedSwitch.CurrentIndex = m_CurrentTab == ETab.Support ? 0 : 1;

				UpdateCurrentTab(factory);
			});
		}

		private void HandleUpdateSaveBattery(bool bSaveBattery)
		{
			Application.Instance.EnergySaveMode = bSaveBattery;
		}

		private void OnCustomerServiceClicked()
		{
			Dictionary<string, string> dTags = new Dictionary<string, string>();
			List<string> lTags = new List<string>();

			GameState.IPlayer player = DataManager.OwnPlayer;
			GameStateUser.IUser user = DataManager.User;

			if (player != null) {
				dTags.Add("user_name", player.Name);
				dTags.Add("user_id", player.AccountId.ToString());
				dTags.Add("player_level", player.GetMainBase().PlayerHqLevel.ToString());

				if (user != null) {
					long lAllDiamondsAmmount = 0;
					lAllDiamondsAmmount = (player.PremiumCurrencyAmountPaidSpent + user.Inventory.PremiumCurrency - player.PremiumCurrencyAmountEarned);
					dTags.Add("paid_user", lAllDiamondsAmmount > 0 ? "yes" : "no");
					dTags.Add("total_diamonds_bought", lAllDiamondsAmmount.ToString());
					dTags.Add("current_paid_diamond_balance", (user.Inventory.PremiumCurrency - player.PremiumCurrencyAmountEarned).ToString());
					dTags.Add("current_earned_diamond_balance", player.PremiumCurrencyAmountEarned.ToString());

					if (lAllDiamondsAmmount > 0) {
						lTags.Add("paid_user");
					}
				}
			}

			GameState.IWorld world = DataManager.World;
			if (world != null && world.ServerInfo != null) {
				dTags.Add("world_name", world.ServerInfo.Name);
			}

			// Set those language custom settings which are required when Helpshift was initalized
			Dictionary<string, string> dCustomSections = new Dictionary<string, string>();
			dCustomSections.Add("enableContactUs", "AFTER_VIEWING_FAQS");

			Helpshift.ShowFAQs(dTags, dCustomSections, lTags);
		}

		private void OnTermsOfServiceClicked()
		{
			string urlFormat = "https://redirect.example/tos/{0}/{1}?language={2}&currentVersion={3}";
			string url = string.Format(urlFormat, "APPLICATION_ID", SystemConfiguration.Platform, SystemConfiguration.SystemCulture.Name, Version.Build);
			SyraLin.Application.Application.Current.OpenUrl(url, result =>
			{
				if(!result)
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("ErrorOptionsTermsOfServiceCouldNotOpen"), "CodeRed");
				}
			});
		}

		private void OnPrivacyClicked()
		{
			string urlFormat = "https://redirect.example/privacy/{0}/{1}?language={2}&currentVersion={3}";
			string url = string.Format(urlFormat, "APPLICATION_ID", SystemConfiguration.Platform, SystemConfiguration.SystemCulture.Name, Version.Build);
			SyraLin.Application.Application.Current.OpenUrl(url, result =>
			{
				if(!result)
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("ErrorOptionsPrivacyCouldNotOpen"), "CodeRed");
				}
			});
		}

		private void OnClickDisconnectProvider()
		{
			if (m_bAwaitingProviderDisconnect) {
				return;
			}

			IIdentityProvider identity = null;
			switch (m_eDeviceContext) {
				case EDeviceContext.ConnectToAndroid:
					identity = IdentityManager.GetProvider(IdentityType.GooglePlayGames);
					break;
			}
			if (identity != null && identity.Status == Status.LoggedIn) {
				m_bAwaitingProviderDisconnect = true;
				identity.Logout();
			}
		}

		#endregion

		#region Utility methods

		private string CreateButtonTagStringFromPlayerServer(PlayerServer _playerServer)
		{
			return string.Format("{0}:{1}", _playerServer.ServerId, _playerServer.AccountId);
		}

		private long[] GetServerDataFromButtonTagString(string _sButtonTag)
		{
			string[] data = _sButtonTag.Split(':');
			long serverId, accountId;
			if (data.Length == 2 && long.TryParse(data[0], out serverId) && long.TryParse(data[1], out accountId)) {
				return new[] { serverId, accountId };
			}
			return null;
		}

		#endregion

		// OLD VERSION ------------------------------------------------------
		private void UpdateCurrentTabOldVersion(ProxyFactory _factory)
		{
			GameState.IClientConfig clientConfig = null;
			if (DataManager.OwnPlayer != null) {
				clientConfig = DataManager.OwnPlayer.ClientConfig;
			}

			if (m_CurrentTab == ETab.Sound) {
				UpdateMusicTab(_factory);
			}
			else if (m_CurrentTab == ETab.Games) {
				UpdateAccountOptionsTab(_factory);
			}
			else if (m_CurrentTab == ETab.Notifications) {
				UpdateNotificationsTab(_factory, clientConfig);
			}
			else if (m_CurrentTab == ETab.General) {
				UpdateGeneralTab(_factory);
			}
		}

		private void UpdateMusicTabOldVersion(ProxyFactory _factory)
		{
			string sMusicActivated = ConfigManager.GetValue(EConfigGroups.Sound.ToString(), EConfigSoundEntries.Music.ToString(), "on");
			string sSoundEffectsActivated = ConfigManager.GetValue(EConfigGroups.Sound.ToString(), EConfigSoundEntries.SoundEffects.ToString(), "on");

			string sMusicVolume = "";
			string sSoundEffectsVolume = "";

			if (m_iSelectedMusicVolume == -1) {
				sMusicVolume = ConfigManager.GetValue(EConfigGroups.Sound.ToString(), EConfigSoundEntries.MusicVolume.ToString(), "100");
			}
			else {
				sMusicVolume = m_iSelectedMusicVolume.ToString();
			}
			if (m_iSelectedSoundEffectsVolume == -1) {
				sSoundEffectsVolume = ConfigManager.GetValue(EConfigGroups.Sound.ToString(), EConfigSoundEntries.SoundEffectsVolume.ToString(), "100");
			}
			else {
				sSoundEffectsVolume = m_iSelectedSoundEffectsVolume.ToString();
			}

			SwitchProxy switchMusic = _factory.Create<SwitchProxy>(Name + "@btnTMusic.swtStates");
			switchMusic.CurrentIndex = string.Equals(sMusicActivated, "on") ? 0 : 1;

			SwitchProxy switchSoundEffects = _factory.Create<SwitchProxy>(Name + "@btnTSoundEffects.swtStates");
			switchSoundEffects.CurrentIndex = string.Equals(sSoundEffectsActivated, "on") ? 0 : 1;

			SliderProxy sliderMusic = _factory.Create<SliderProxy>(Name + "@sldMusic");
			SliderProxy sliderSounds = _factory.Create<SliderProxy>(Name + "@sldSounds");

			BitmapProxy sliderMusicHandle = _factory.Create<BitmapProxy>(Name + ".sldMusic@imgGrabbyThingy");
			BitmapProxy sliderSoundsHandle = _factory.Create<BitmapProxy>(Name + ".sldSounds@imgGrabbyThingy");

			ButtonProxy sliderMusicButton = _factory.Create<ButtonProxy>(Name + ".sldMusic@btnTrack");
			ButtonProxy sliderSoundsButton = _factory.Create<ButtonProxy>(Name + ".sldSounds@btnTrack");

			int iValue = 0;
			bool bValueParsed = int.TryParse(sMusicVolume, out iValue);
			if (bValueParsed) {
				if (string.Equals(sMusicActivated, "on")) {

					sliderMusic.Value = iValue;
					sliderMusicHandle.Texture = "ButtonStandardNormal";
					sliderMusicButton.Enabled = true;
				}
				else {
					sliderMusic.Value = 0;
					sliderMusicHandle.Texture = "ButtonStandardDisabled";
					sliderMusicButton.Enabled = false;
				}
			}
			else {
				sliderMusic.Value = 0;
				sliderMusicHandle.Texture = "ButtonStandardDisabled";
				sliderMusicButton.Enabled = false;
			}

			bValueParsed = int.TryParse(sSoundEffectsVolume, out iValue);
			if (bValueParsed) {
				if (string.Equals(sSoundEffectsActivated, "on")) {

					sliderSounds.Value = iValue;
					sliderSoundsHandle.Texture = "ButtonStandardNormal";
					sliderSoundsButton.Enabled = true;
				}
				else {
					sliderSounds.Value = 0;
					sliderSoundsHandle.Texture = "ButtonStandardDisabled";
					sliderSoundsButton.Enabled = false;
				}
			}
			else {
				sliderSounds.Value = 0;
				sliderSoundsHandle.Texture = "ButtonStandardDisabled";
				sliderSoundsButton.Enabled = false;
			}
		}

		private void OnButtonClickedOldVersion(EventProperties _eventProperties)
		{
			if (_eventProperties.SourceName == "btnDisconnectProvider") {
				OnClickDisconnectProvider();
				return;
			}
			else if (_eventProperties.SourceName == "btnCredits") {
				Application.Instance.MainUI.OpenCreditsWindow();
				return;
			}
			else if (_eventProperties.SourceName.StartsWith("btnInfo")) {
				NuiManager.Instance.SendUpdate(factory => HandleToolTipClick(_eventProperties.SourceName, factory, _eventProperties));
			}
			else if (_eventProperties.SourceName == "btnClose") {
				Close();
			}
			else if (_eventProperties.SourceName == "btnBack") {
				if (m_eMode == EMode.Options) {
					Close();
					if (m_BackButtonCallback != null) {
						m_BackButtonCallback();
					}
				}
				else {
					SwitchMode(EMode.Options);
				}
			}
			else if (_eventProperties.SourceName == "btnTab") {
				SwitchToTab(_eventProperties.SourcePath.Split('.')[9].Substring(3));
			}
			else if (_eventProperties.SourceName == "btnLoad") {
				ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;

				long[] playerServerKey = GetServerDataFromButtonTagString(eventData.Tag);
				if (playerServerKey != null) {
					string playerName = "";
					int binVersion = 0;
					for (int i = 0; i < m_PlayerServers.Length; i++) {
						if (m_PlayerServers[i].ServerId == playerServerKey[0] && m_PlayerServers[i].AccountId == playerServerKey[1]) {
							playerName = m_PlayerServers[i].PlayerName;
							binVersion = m_PlayerServers[i].BinaryVersion;
							break;
						}
					}
					switch (m_eOpeningContext) {
						case EOpeningContext.None: {
								return;
							}
						case EOpeningContext.Options: {
								Application.Instance.MainUI.OpenMessageConfirmationWindow(
									string.Format(Localization.Translate("LoadGameTitle"), playerName),
									string.Format(Localization.Translate("LoadGameDescription"), playerName),
									bResult => {
										if (bResult) {
											DataManager.LoadAnotherGame("", playerServerKey[0], "", playerServerKey[1], binVersion);
											Close();
										}
									});
								break;
							}
						case EOpeningContext.AccountLinking: {
								for (int i = 0, length = DataManager.PlayerServers.Length; i < length; i++) {
									PlayerServer playerServer = DataManager.PlayerServers[i];
									if (playerServer.ServerId == playerServerKey[0] && playerServer.AccountId == playerServerKey[1]) {
										DataManager.SelectedServer = i;
										DataManager.SetOnboardStatus(OnboardStep.RequestSocket);
										Close();
										break;
									}
								}
								break;
							}
					}
				}
			}
			else if (_eventProperties.SourceName == "btnCreateNewGame") {
				Close();
				Application.Instance.MainUI.OpenStartNewGameWindow(m_PlayerServers, () => {
					OpenForAccount(() => {
						Application.Instance.MainUI.OpenGlobalOptionsWindow();
					}, EOpeningContext.Options);
				});
			}
			else if (_eventProperties.SourceName == "btnTransferGame") {
				Close();
				Application.Instance.MainUI.OpenTransferBaseWindow(m_PlayerServers, () => {
					OpenForAccount(() => {
						Application.Instance.MainUI.OpenGlobalOptionsWindow();
					}, EOpeningContext.Options);
				});
			}
			else if (_eventProperties.SourceName == "btnHelpdesk") {
				OnCustomerServiceClicked();
			}
			else if (_eventProperties.SourceName == "btnTermsOfService") {
				OnTermsOfServiceClicked();
			}
			else if (_eventProperties.SourceName == "btnPrivacy") {
				OnPrivacyClicked();
			}
			else if (_eventProperties.SourceName == "btnLinkToDevice") {
				if (UI is MainUI) {
					Close();
					(UI as MainUI).OpenConnectDevicesWindow(EDeviceContext.None, () => Open());
				}
			}
			else if (_eventProperties.SourceName == "btnConnectToDevice") {
				if (m_eDeviceContext != EDeviceContext.None && UI is MainUI) {
					Close();
					(UI as MainUI).OpenConnectDevicesWindow(m_eDeviceContext, () => Open());
				}
			}
			else if (_eventProperties.SourceName == "btnLanguage") {
				if (UI is MainUI) {
					(UI as MainUI).OpenSelectLanguageWindow();
				}
			}
			else if (_eventProperties.SourceName == "btnMessengerOptions") {
				Application.Instance.Messenger.Open(MessengerFrontend.MessengerWindow.EView.GeneralOptions);
				Close();
			}
			else if (_eventProperties.SourceName == "btnMilitarySettings") {
				SwitchMode(EMode.NotifactionsMilitary);
			}
			else if (_eventProperties.SourceName == "btnEconomySettings") {
				SwitchMode(EMode.NotifactionsEconomy);
			}
		}

		private void UpdateGeneralTab(ProxyFactory _factory)
		{
			if (DataManager.LastPlayedGame != null) {
				bool bProviderConnected = false;
				bool bDisconnectButtonVisible = false;

				IIdentityProvider identity = null;
				switch (m_eDeviceContext) {
					case EDeviceContext.ConnectToApple:
						identity = IdentityManager.GetProvider(IdentityType.iosGameCenter);
						if (identity != null && identity.Status == Status.LoggedIn) {
							bProviderConnected = true;
						}
						break;

					case EDeviceContext.ConnectToAndroid:
						identity = IdentityManager.GetProvider(IdentityType.GooglePlayGames);
						if (identity != null && identity.Status == Status.LoggedIn) {
							bProviderConnected = true;
							bDisconnectButtonVisible = true;
						}
						break;
				}

				SwitchProxy switchConnectedOrNotConnect = _factory.Create<SwitchProxy>(Name + "@swtConnectOrConnected");
				switchConnectedOrNotConnect.CurrentIndex = bProviderConnected ? 1 : 0;

				SwitchProxy switchDisconectButtonVisible = _factory.Create<SwitchProxy>(String.Format("{0}@swtBtnDisconnectProviderVisible", Name));
				switchDisconectButtonVisible.CurrentIndex = bDisconnectButtonVisible ? 0 : 1;

				LabelProxy lblPlayerName = _factory.Create<LabelProxy>(Name + "@lblPlayerName");
				lblPlayerName.Text = DataManager.LastPlayedGame.PlayerName;

				LabelProxy lblServerName = _factory.Create<LabelProxy>(Name + "@lblServerName");
				lblServerName.Text = DataManager.LastPlayedGame.ServerName;

				string sSaveBattery = ConfigManager.GetValue("System", "Ecomode", "off");
				SwitchProxy switchSaveBattery = _factory.Create<SwitchProxy>(Name + "@btnTSaveBattery.swtStates");
				switchSaveBattery.CurrentIndex = string.Equals(sSaveBattery, "on") ? 0 : 1;

				LabelProxy labelLanguage = _factory.Create<LabelProxy>(Name + "@btnLanguage.lblText");
				String sCurrentLoca = Application.Instance.CurrentLoca.Replace("_", "-");
				MDClientLanguage language = MDMain.Instance.Globals.ClientLanguages.FirstOrDefault(el => el.Locale == sCurrentLoca);
				labelLanguage.Text = language != null ? language.NativeName : Application.Instance.CurrentLoca;

				//hide Google play/ game center connect button in samsung and amazon app
				SwitchProxy swtShowConnectButton = _factory.Create<SwitchProxy>(Name + "@swtShowConnectButton");
				if (m_eDeviceContext == EDeviceContext.ConnectToAndroid || m_eDeviceContext == EDeviceContext.ConnectToApple) {
					SwitchProxy swtGooglePlayOrGameCenter = _factory.Create<SwitchProxy>(Name + "@swtGooglePlayOrGameCenter");
					swtGooglePlayOrGameCenter.CurrentIndex = m_eDeviceContext == EDeviceContext.ConnectToAndroid ? 0 : 1;
					swtShowConnectButton.CurrentIndex = 0;
				}
				else {
					swtShowConnectButton.CurrentIndex = 1;
				}
			}
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
