/*
 * Coordinates the windows shown on the intro screen: loading progress, system messages, account
 * options and linking, player naming, the intro news story and a debug disconnect button. Most
 * windows are built in the constructor, while the news window is created on the first
 * OpenIntroStory call. m_Blocking is raised when a modal message, the name window or the story
 * opens, and it is dropped by CloseSystemMessage, PlayerCreationFinished and IntroStoryFinished;
 * callers read it through IsBlocking. The start game button appears once the story has finished
 * and the pack download progress has reached 1, triggered by whichever of IntroStoryFinished and
 * SetProgress sees both conditions second.
 */
using Frontend.Data;
using Frontend.Sound;
using Frontend.UI;
using Frontend.UI.Windows;
using Frontend.UI.Windows.AccountLinking;
using Frontend.UI.Windows.Intro;
using Frontend.UI.Windows.News;
using Frontend.View;
using SyraLin.Application;
using SyraLin.Config;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.UI;
using SyraLin.Util;
using System;

namespace Frontend.UI
{
	public class IntroUI : UI<IntroView>
	{
		private IntroWindow m_IntroWindow;

		private SystemMessageWindow<IntroUI> m_SystemMessageWindow;

		private OptionsWindow m_AccountOptionsWindow;

		private MessageConfirmationWindow<IntroUI> m_MessageConfirmationWindow;

		private AccountLinkConfirmationWindow m_AccountLinkConfirmationWindow;

		private ConnectDevicesFailWindow m_ConnectDevicesFailWindow;

		private LogWindow m_LogWindow;

		private SetPlayerNameWindow m_SetPlayerNameWindow;

		private DisconnectWindow m_DisconnectWindow;

		private PlayerBannedWindow m_PlayerBannedWindow;

		private IntroNewsWindow m_NewsWindow;

		/// <summary>
		/// Latest pack download fraction from SetProgress; ActivateInternal sets it to -1 so that
		/// nothing counts as downloaded before the first report.
		/// </summary>
		private float m_DownloadProgress;

		/// <summary>
		/// Set by IntroStoryFinished and read by SetProgress to decide whether reaching full
		/// download should reveal the start button.
		/// </summary>
		private bool m_IsIntroStoryFinished;

		private bool m_Blocking;

		public bool IsBlocking
		{
			get
			{
				return this.m_Blocking;
			}
		}

		public bool AccountOptionsWindowIsOpen
		{
			get
			{
				return this.m_AccountOptionsWindow.IsOpen;
			}
		}

		public LogWindow LogWindow
		{
			get
			{
				return this.m_LogWindow;
			}
		}

		public IntroWindow IntroWindow
		{
			get
			{
				return this.m_IntroWindow;
			}
		}

		/// <summary>
		/// Stays null until the first OpenIntroStory call, so callers must allow for null.
		/// </summary>
		public IntroNewsWindow NewsWindow
		{
			get
			{
				return this.m_NewsWindow;
			}
		}

		public IntroUI(IntroView _view)
			: base(_view)
		{
			this.m_IntroWindow = new IntroWindow(this);
			this.m_AccountOptionsWindow = new OptionsWindow(this);
			this.m_MessageConfirmationWindow = new MessageConfirmationWindow<IntroUI>(this);
			this.m_AccountLinkConfirmationWindow = new AccountLinkConfirmationWindow(this);
			this.m_ConnectDevicesFailWindow = new ConnectDevicesFailWindow(this);
			this.m_SystemMessageWindow = new SystemMessageWindow<IntroUI>(this);
			this.m_LogWindow = new LogWindow(this);
			this.m_SetPlayerNameWindow = new SetPlayerNameWindow(this);
			this.m_DisconnectWindow = new DisconnectWindow(this);
			this.m_PlayerBannedWindow = new PlayerBannedWindow(this);
			this.m_NewsWindow = null;
		}

		/// <summary>
		/// Registers the elements of each window with the tracker; it needs no instance.
		/// </summary>
		public static void PreloadElements(PreloadTracker _tracker)
		{
			IntroWindow.PreloadElements(_tracker);
			SystemMessageWindow<IntroUI>.PreloadElements(_tracker);
			OptionsWindow.PreloadElements(_tracker);
			MessageConfirmationWindow<MainUI>.PreloadElements(_tracker);
			AccountLinkConfirmationWindow.PreloadElements(_tracker);
			ConnectDevicesFailWindow.PreloadElements(_tracker);
			LogWindow.PreloadElements(_tracker);
			SetPlayerNameWindow.PreloadElements(_tracker);
			DisconnectWindow.PreloadElements(_tracker);
			PlayerBannedWindow.PreloadElements(_tracker);
			Frontend.UI.Windows.News.NewsWindow.PreloadElements(_tracker);
		}

		protected override void ActivateInternal()
		{
			base.ActivateInternal();
			// Resets story and download state so each activation starts a fresh intro sequence.
			this.m_IsIntroStoryFinished = false;
			this.m_DownloadProgress = -1f;
			this.m_IntroWindow.Open("Have fun");
			// The config value must be exactly the string "true"; "True" or "1" hides the button.
			this.SetDisconnectButtonVisibility(ConfigManager.GetValue<string>("Debug", "ShowDisconnectButton", "false") == "true");
		}

		public void OpenVersionMismatchMessage()
		{
			// Each message method here sets m_Blocking; for system messages only
			// CloseSystemMessage clears it.
			this.m_Blocking = true;
			string buttonText = Localization.Translate("SystemMessageVersionMismatchButton");
			Localization.Translate("SystemMessageVersionMismatchButtonIOS");
			buttonText = Localization.Translate("SystemMessageVersionMismatchButtonAndroid");
			this.m_SystemMessageWindow.Open(Localization.Translate("SystemMessageVersionMismatchTitle"), Localization.Translate("SystemMessageVersionMismatchMessage"), buttonText, delegate()
			{
				SyraLin.Application.Application.Current.OpenUrl("market://details?id=com.example.game", null);
			});
			this.m_SystemMessageWindow.BringToFront();
		}

		public void OpenNoNetworkConnectionMessage(Action<bool> _retryCallback)
		{
			this.m_Blocking = true;
			this.m_SystemMessageWindow.Open(Localization.Translate("SystemMessageNoNetworkTitle"), Localization.Translate("SystemMessageNoNetworkMessage"), Localization.Translate("SystemMessageNoNetworkButton"), _retryCallback);
			this.m_SystemMessageWindow.BringToFront();
		}

		public void OpenLoggedOutByOtherClientMessage(Action<bool> _retryCallback)
		{
			this.m_Blocking = true;
			this.m_SystemMessageWindow.Open(Localization.Translate("SystemMessageLoggedOutByOtherClientTitle"), Localization.Translate("SystemMessageLoggedOutByOtherClientMessage"), Localization.Translate("SystemMessageLoggedOutByOtherClientButton"), _retryCallback);
			this.m_SystemMessageWindow.BringToFront();
		}

		public void OpenMobileDataDownLoadConfirmation(double _MB, Action<bool> _confirmCallback)
		{
			this.m_Blocking = true;
			this.m_SystemMessageWindow.Open(Localization.Translate("SystemMessageMobileDataDownloadTitle"), Localization.TranslateFormat("SystemMessageMobileDataDownload", new object[] { _MB.ToString("0.00") }), Localization.Translate("SystemMessageMobileDataDownloadButton"), _confirmCallback);
			this.m_SystemMessageWindow.BringToFront();
		}

		public void OpenPakDataDownLoadNoSpaceError(long need, long free)
		{
			this.m_Blocking = true;
			// Converts bytes to MiB, e.g. need 524288000 and free 314572800 give 500.00 needed,
			// 300.00 free and 200.00 missing.
			double freeMiB = free / 1048576.0;
			double needMiB = need / 1048576.0;
			double missingMiB = needMiB - freeMiB;
			// Message-only: no button text or callback is passed.
			this.m_SystemMessageWindow.OpenMessageOnly(Localization.Translate("SystemMessageNoFreeDiskTitle"), Localization.TranslateFormat("SystemMessageNoFreeDisk", new object[]
			{
				needMiB.ToString("0.00"),
				freeMiB.ToString("0.00"),
				missingMiB.ToString("0.00")
			}));
			this.m_SystemMessageWindow.BringToFront();
		}

		public void OpenSystemMessage(string _title, string _message, string _buttonText, Action _callback)
		{
			// Unlike the other message methods, a request made while the window is open is dropped
			// rather than replacing the current message.
			if (!this.m_SystemMessageWindow.IsOpen)
			{
				this.m_Blocking = true;
				this.m_SystemMessageWindow.Open(_title, _message, _buttonText, _callback);
				this.m_SystemMessageWindow.BringToFront();
			}
		}

		public void OpenAccountOptionsWindow(Action _backButtonCallback, OptionsWindow.EOpeningContext _eOpeningContext = OptionsWindow.EOpeningContext.Options)
		{
			if (!this.m_AccountOptionsWindow.IsOpen)
			{
				this.m_AccountOptionsWindow.OpenForAccount(_backButtonCallback, _eOpeningContext);
			}
		}

		public void OpenMessageConfirmationWindow(string _title, string _message, Action<bool> callback)
		{
			this.m_MessageConfirmationWindow.Open(_title, _message, callback);
		}

		public void OpenAccountLinkConfirmationWindow(AccountLinkConfirmationContext _context)
		{
			this.m_AccountLinkConfirmationWindow.Open(_context);
		}

		public void CloseAccountLinkConfirmationWindow()
		{
			this.m_AccountLinkConfirmationWindow.Close();
		}

		public void OpenAccountLinkFailWindow(Frontend.Data.AccountLinking.EError _eError, string _sErrorMsg = null, Action _callback = null)
		{
			this.m_ConnectDevicesFailWindow.Open(_eError, _sErrorMsg, _callback);
		}

		public void OpenPlayerBannedWindow()
		{
			if (!this.m_PlayerBannedWindow.IsOpen)
			{
				this.m_PlayerBannedWindow.Open();
			}
		}

		public void SetDisconnectButtonVisibility(bool _bVisible)
		{
			if (this.m_DisconnectWindow != null)
			{
				if (_bVisible)
				{
					this.m_DisconnectWindow.Open();
				}
				else
				{
					this.m_DisconnectWindow.Close();
				}
			}
		}

		public void CloseSystemMessage()
		{
			if (this.m_SystemMessageWindow.IsOpen)
			{
				this.m_SystemMessageWindow.Close();
			}
			this.m_Blocking = false;
		}

		public void StartPlayerCreation()
		{
			// Acts only when the name window reports IsFinished; otherwise the call does nothing
			// and leaves m_Blocking unchanged.
			if (this.m_SetPlayerNameWindow.IsFinished)
			{
				if (Application.Instance.MusicHandler != null)
				{
					Application.Instance.MusicHandler.ViewType = BackgroundMusicHandler.EViewType.Intro;
				}
				// Marked non-closeable before opening; blocking lasts until
				// PlayerCreationFinished.
				this.m_SetPlayerNameWindow.Closeable = false;
				this.m_SetPlayerNameWindow.Open();
				this.m_Blocking = true;
			}
		}

		public void PlayerCreationFinished()
		{
			this.m_Blocking = false;
			// Advances the onboarding step to WaitForPlayerData.
			DataManager.SetOnboardStatus(OnboardStep.WaitForPlayerData);
		}

		public void OpenIntroStory()
		{
			// Created on first use and reused on every later call.
			if (this.m_NewsWindow == null)
			{
				this.m_NewsWindow = new IntroNewsWindow(this);
			}
			// A second call while the story is open changes nothing, including the music and the
			// blocking flag.
			if (this.m_NewsWindow.IsOpen)
			{
				return;
			}
			if (Application.Instance.MusicHandler != null)
			{
				Application.Instance.MusicHandler.ViewType = BackgroundMusicHandler.EViewType.News;
			}
			this.m_NewsWindow.Open();
			// Removing the handler before adding it keeps a single subscription across repeated
			// opens.
			this.m_NewsWindow.NewsImageChanged -= new Changed<string, IntVector2?>(this.OnNewsImageChanged);
			this.m_NewsWindow.NewsImageChanged += new Changed<string, IntVector2?>(this.OnNewsImageChanged);
			this.m_Blocking = true;
		}

		public void IntroStoryFinished()
		{
			// Requires OpenIntroStory to have run first, since m_NewsWindow is dereferenced
			// without a null check.
			this.m_NewsWindow.NewsImageChanged -= new Changed<string, IntVector2?>(this.OnNewsImageChanged);
			this.m_Blocking = false;
			this.m_IsIntroStoryFinished = true;
			// If the download is still below 1, e.g. 0.6, the window shows the finish-download
			// state, and SetProgress shows the start button later once the progress reaches 1.
			if (this.m_DownloadProgress < 1f)
			{
				this.m_NewsWindow.ShowFinishDownload();
				return;
			}
			this.m_NewsWindow.ShowStartGameButton();
		}

		private void OnNewsImageChanged(string _texture, IntVector2? _gridPos)
		{
			// Forwards the story's texture name and optional grid position to the view.
			base.View.SetNewsImage(_texture, _gridPos);
		}

		public void SetProgress(float _overall, float _download, string _downloadMessage, float _pakDownloadProgress)
		{
			this.m_IntroWindow.SetProgress(_overall, _download, _downloadMessage);
			this.m_DownloadProgress = _pakDownloadProgress;
			// Covers the case where the story ends first: once progress reaches 1 after
			// IntroStoryFinished, the start button appears, and every further call at 1 calls
			// ShowStartGameButton again.
			if (this.m_NewsWindow != null && this.m_NewsWindow.IsOpen && _pakDownloadProgress >= 1f && this.m_IsIntroStoryFinished)
			{
				this.m_NewsWindow.ShowStartGameButton();
			}
		}

		protected override void DeactiveInternal()
		{
			base.DeactiveInternal();
			this.m_IntroWindow.Close();
			if (this.m_NewsWindow != null)
			{
				this.m_NewsWindow.Close();
			}
			this.m_SetPlayerNameWindow.Close();
			// Also resets m_Blocking, so a deactivated UI no longer reports blocking.
			this.CloseSystemMessage();
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
