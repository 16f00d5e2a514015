/*
 * Drives the start-up screen shown while the client signs in, downloads its asset paks and
 * preloads game content. The constructor builds a small lit scene and starts loading the news-room
 * background effects. Activate resets per-visit flags and shows the intro UI. Each frame,
 * OnNextFrame switches to the game once onboarding is Complete and preload reaches 1. Each UI
 * tick, OnUIUpdateTick polls DataManager, PakManager and Application to pick the status message,
 * open or close dialogs, start or unlock pak downloads and push a combined progress value to
 * IntroUI.
 */
using System;
using System.Collections.Generic;

using SyraLin.Base;
using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Draw;
using SyraLin.Localization;
using SyraLin.Config;
using SyraLin.Display;
using SyraLin.Draw.FX;
using SyraLin.Sound;

using Frontend.Data;
using Frontend.UI;
using Frontend.UI.Windows;
using Frontend.View.News;

namespace Frontend.View
{
	public class IntroView : View
	{
		/// <summary>
		/// Bytes in one mebibyte (1024 * 1024); used for the metered-download threshold and for the
		/// MB display.
		/// </summary>
		private const long MegaByte = 1048576L;
		
		/// <summary>
		/// Block lengths in MB for the download bar, used in order; once the list runs out, the
		/// last entry (20 MB) repeats for every further block.
		/// </summary>
		private static int[] BlockSizes = new int[] { 1, 2, 3, 5, 7, 10, 10, 10, 15, 15, 15, 20 };
		
		private Changed Deactivated;
		private string m_Message;
		private IntroUI m_UI;
		/// <summary>
		/// These flags keep each UserTracking report from firing on every tick; m_DownloadReported
		/// is cleared again whenever download progress drops below 1.
		/// </summary>
		private bool m_DownloadReported;
		private bool m_CarrierDownloadReported;
		private bool m_DiskFullReported;
		private bool m_bSwitchToGameExecuted;
		private NewsRoom m_NewsRoom;
		/// <summary>
		/// Set once the intro story has opened in this activation, so neither opening path in
		/// OnUIUpdateTick runs it twice.
		/// </summary>
		private bool m_bIntroStoryOpened;
		private GameStaticData.MDNewsRoom m_MDNewsRoom;
		/// <summary>
		/// Set after SwitchVersion succeeds so the switch is not requested again; Activate does not
		/// clear it.
		/// </summary>
		private bool m_VersionSwitchTriggered;
		/// <summary>
		/// Set when a new player took the branch that skips the immediate intro story; the story
		/// then opens once the pak download has finished.
		/// </summary>
		private bool m_bIsNewPlayerCreation;
		
		public override event Changed ViewLoaded;
		
		public IntroView(IDevice _device, ResourceManager _resManager)
		{
			// Scene bounds span -500 to 500 on X and Z with zero height.
			Scene = new SyraLin.Draw.Scene(_device, new BoundingBox(new Vector3(-500f, 0f, -500f), new Vector3(500f, 0f, 500f)), 6, _resManager);
			Scene.RegisterRenderPass(0, "COLOR", true);
			Scene.RegisterRenderPass(1, "SHADOW", false);
			
			// SetSceneData below addresses these values by their position in this array, so index
			// 0 is AmbientLightColor and index 5 is FogMap; reordering entries changes which value
			// each index sets.
			InstanceDataLayout.Entry[] entries = new InstanceDataLayout.Entry[]
			{
				new InstanceDataLayout.Entry(SyraLin.Math.Base.Crc32.FromString("AmbientLightColor"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(SyraLin.Math.Base.Crc32.FromString("DiffuseLightColor"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(SyraLin.Math.Base.Crc32.FromString("DiffuseLightDirection"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(SyraLin.Math.Base.Crc32.FromString("FogParameter"), false, new Vector2(1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector2)),
				new InstanceDataLayout.Entry(SyraLin.Math.Base.Crc32.FromString("FogColor"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(SyraLin.Math.Base.Crc32.FromString("FogMap"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
			};
			Scene.SetDataLayout(new InstanceDataLayout(entries));
			
			// Colors are written as 0–255 and divided into the 0–1 range, e.g. ambient (95, 95,
			// 100) becomes about (0.37, 0.37, 0.39).
			Scene.SetSceneData(0, new Vector3(95f, 95f, 100f) / new Vector3(255f, 255f, 255f));
			Scene.SetSceneData(1, new Vector3(255f, 255f, 255f) / new Vector3(255f, 255f, 255f));
			Scene.SetSceneData(2, Vector3.Normalize(new Vector3(1.4f, 0.85f, 0.85f)));
			Scene.SetSceneData(3, new Vector2(0f, 0f));
			Scene.SetSceneData(4, new Vector3(1.4f, 0.85f, 0.85f));
			
			// The texture arrives asynchronously, so the FogMap slot keeps its layout default
			// until the callback sets it.
			_resManager.LoadTexture("@System:color/255,0,0,0", delegate(ITexture texture, object context) {
				Scene.SetSceneData(5, texture);
			}, null, null, ResourceManager.ETextureFormat.Default);
			
			Camera = new SyraLin.Camera.BaseCamera();
			Scene.Timer = new SyraLin.Base.Timer();
			Scene.SyncTimer = true;
			
			m_UI = new IntroUI(this);
			
			m_MDNewsRoom = new GameStaticData.MDNewsRoom();
			m_MDNewsRoom.BackgroundEffects = new List<GameStaticData.MDNewsRoomBackgroundEffect>();
			m_MDNewsRoom.BackgroundEffects.Add(new GameStaticData.MDNewsRoomBackgroundEffect() { AspectRatioWidth = 3, AspectRatioHeight = 2, BillboardWidth = 6, BillboardHeight = 6, Effect = "fx_preload/newsroom/newsflash_bg_kbl_3_2.effect" });
			m_MDNewsRoom.BackgroundEffects.Add(new GameStaticData.MDNewsRoomBackgroundEffect() { AspectRatioWidth = 4, AspectRatioHeight = 3, BillboardWidth = 6, BillboardHeight = 6, Effect = "fx_preload/newsroom/newsflash_bg_kbl_4_3.effect" });
			m_MDNewsRoom.BackgroundEffects.Add(new GameStaticData.MDNewsRoomBackgroundEffect() { AspectRatioWidth = 5, AspectRatioHeight = 3, BillboardWidth = 6, BillboardHeight = 6, Effect = "fx_preload/newsroom/newsflash_bg_kbl_5_3.effect" });
			m_MDNewsRoom.BackgroundEffects.Add(new GameStaticData.MDNewsRoomBackgroundEffect() { AspectRatioWidth = 16, AspectRatioHeight = 9, BillboardWidth = 5, BillboardHeight = 5, Effect = "fx_preload/newsroom/newsflash_bg_kbl_16_9.effect" });
			m_MDNewsRoom.BackgroundEffects.Add(new GameStaticData.MDNewsRoomBackgroundEffect() { AspectRatioWidth = 16, AspectRatioHeight = 10, BillboardWidth = 6, BillboardHeight = 6, Effect = "fx_preload/newsroom/newsflash_bg_kbl_16_10.effect" });
			
			// Starts loading each background effect from the DATA store and converts each entry
			// before the news room itself is converted.
			foreach (GameStaticData.MDNewsRoomBackgroundEffect backgroundEffect in m_MDNewsRoom.BackgroundEffects)
			{
				Application.Instance.ResManager.LoadEffect("DATA:" + backgroundEffect.Effect, OnEffectLoaded, null, null);
				backgroundEffect.Convert();
			}
			m_MDNewsRoom.Convert();
			
			SoundScene = new SyraLin.Sound.Scene(BoundingBox.Empty, 6);
		}
		
		public override void Activate(ViewParameter _parameter)
		{
			base.Activate(_parameter);
			// Clears per-visit flags so a re-activated view can switch to the game and open the
			// intro story again; the version-switch and tracking flags are kept.
			m_bSwitchToGameExecuted = false;
			m_bIntroStoryOpened = false;
			m_bIsNewPlayerCreation = false;
			Application.Instance.MainUI.Deactivate();
			UI.Activate();
			if (ViewLoaded != null)
				ViewLoaded();
		}
		
		public override void Deactivate()
		{
			base.Deactivate();
			UI.Deactivate();
			// Disposes any news room created for the intro story.
			ClearNewsRoom();
			if (Deactivated != null)
				Deactivated();
		}
		
		public override void OnNextFrame(float _deltaTime)
		{
			DataManager.UpdateOnboardStatus();
			// The game is entered only when the paks are loaded, onboarding is Complete and
			// preload has reached 1; SwitchToGame's result is stored, so a false return is retried
			// next frame and a true one blocks repeats.
			if (Application.Instance.CheckGamePakLoaded(true))
			{
				Application.Instance.PreloadGameElements();
				float preloadProgress = Application.Instance.GetGamePreloadProgress();
				if (DataManager.OnboardStatus == OnboardStep.Complete)
				{
					if (preloadProgress >= 1f && !m_bSwitchToGameExecuted)
						m_bSwitchToGameExecuted = Application.Instance.SwitchToGame();
				}
				else
				{
					// Leaving Complete clears the flag, so a later return to Complete can switch
					// again.
					m_bSwitchToGameExecuted = false;
				}
			}
			base.OnNextFrame(_deltaTime);
			UI.OnNextFrame(_deltaTime);
		}
		
		/// <summary>
		/// Updates status message, download handling and the load progress.
		/// Depends on progress onboarding, download progress & preload progress
		/// </summary>
		public override void OnUIUpdateTick()
		{
			bool systemMessageShown = false;
			bool isDownloading = false;
			float downloadProgress = 0f;
			long downloadSize = 0L;
			long downloadedSize = 0L;
			
			// A loaded game pak counts as a finished download (progress 1); otherwise this tick is
			// in download mode and the pak manager state decides what to do.
			if (Application.Instance.CheckGamePakLoaded(true))
			{
				Application.Instance.PreloadGameElements();
				downloadProgress = 1f;
			}
			else
			{
				isDownloading = true;
				// Downloads over mobile data need consent: up to 1 MB is allowed at once, and
				// anything larger asks the user first and is allowed only on a yes. A server asset
				// version of 0 or below means it is not known yet, so nothing is done.
				if (DownloadManager2.NeedMeteredAck)
				{
					long assetVersion = DataManager.ServerAssetVersion;
					if (assetVersion > 0L)
					{
						systemMessageShown = true;
						if (!m_CarrierDownloadReported)
						{
							UserTracking.ReportCarrierDownloadUI();
							m_CarrierDownloadReported = true;
						}
						long meteredLoaded;
						long meteredSize = PakManager.GetDownloadSize(assetVersion, out meteredLoaded);
						if (meteredSize <= MegaByte)
						{
							PakManager.AllowMetered(assetVersion);
						}
						else
						{
							// The size is passed in MB, e.g. 5242880 bytes is shown as 5.0.
							UI.OpenMobileDataDownLoadConfirmation(meteredSize / (double)MegaByte, delegate(bool ack) {
								if (ack)
									PakManager.AllowMetered(assetVersion);
							});
						}
					}
				}
				else
				{
					switch (PakManager.State)
					{
					case PakManager.ManagerState.TransferStarted:
						{
							long assetVersion = DataManager.ServerAssetVersion;
							if (assetVersion > 0L)
							{
								downloadSize = PakManager.GetDownloadSize(assetVersion, out downloadedSize);
								// A transfer with nothing to download resets the pak manager
								// instead of dividing by zero.
								if (downloadSize <= 0L)
								{
									downloadProgress = 0f;
									PakManager.Reset();
								}
								else
								{
									// Capped at 0.99 so completion, and the end-of-download report
									// below, only come from the pak being loaded and not from byte
									// counts.
									downloadProgress = (float)downloadedSize / (float)downloadSize;
									if (downloadProgress >= 1f)
										downloadProgress = 0.99f;
								}
							}
						}
						break;
						
					// While disk space is short, the error dialog is requested on every tick with
					// the needed and free sizes, and the disk space is checked again.
					case PakManager.ManagerState.WaitForFreeDiskSpace:
						if (!m_DiskFullReported)
						{
							m_DiskFullReported = true;
							UserTracking.ReportDiskFullUI();
						}
						systemMessageShown = true;
						UI.OpenPakDataDownLoadNoSpaceError(PakManager.GetDownloadFreeSpaceSize(), PakManager.GetFreeDiskSpace());
						PakManager.CheckDiskSpace();
						break;
						
					// With no transfer running, or after an error, a new pak update starts once
					// the server asset version is known.
					case PakManager.ManagerState.None:
					case PakManager.ManagerState.Error:
						if (DataManager.ServerAssetVersion > 0L)
							PakManager.StartUpdatePaks(DataManager.PakUpdatesNeedHiddenAssets);
						break;
					}
				}
			}
			
			// Reports the end of the download once per completion, with the duration measured from
			// PakManager.DownloadStartTime.
			if (downloadProgress >= 1f)
			{
				if (!m_DownloadReported)
				{
					long totalSize = PakManager.GetDownloadSize();
					if (totalSize > 0L)
						UserTracking.ReportPakDownloadEnd(totalSize, (long)(DateTime.UtcNow - PakManager.DownloadStartTime).TotalMilliseconds);
					m_DownloadReported = true;
				}
			}
			else
			{
				m_DownloadReported = false;
			}
			
			float preloadProgress = Application.Instance.GetGamePreloadProgress();
			
			// Picks the status text from the onboarding step; steps that open a system dialog set
			// systemMessageShown so the dialog is not closed at the end of the tick.
			switch(DataManager.OnboardStatus){
			case OnboardStep.Start:
			case OnboardStep.CheckConnection:
				Message = string.Empty;
				break;
			
			case OnboardStep.RequestIdentity:
			case OnboardStep.WaitForIdentity:
				Message = Localization.Translate("Wait for identity");
				break;
				
			case OnboardStep.RequestToken:
			case OnboardStep.WaitForToken:
				Message = Localization.Translate("Wait for auth token");
				break;
			
			case OnboardStep.RequestServerList:
			case OnboardStep.WaitForServerList:
				Message = Localization.Translate("Wait for played games");
				break;
				
			case OnboardStep.CheckAccountLinking:
			case OnboardStep.SelectServer:
				Message = Localization.Translate("Select last played games");
				break;
				
			case OnboardStep.WaitForServerSelection:
				// The check keeps the account options window from being reopened while it is still
				// open.
				if(!UI.AccountOptionsWindowIsOpen)
				{
					UI.OpenAccountOptionsWindow(AccountLinking.OnSelectLoadGameWindowBackButtonClicked, 
						OptionsWindow.EOpeningContext.AccountLinking);
					UserTracking.ReportAccountConflictUI();
				}
				Message = Localization.Translate("Select last played games");
				break;
				
			case OnboardStep.RequestSocket:
			case OnboardStep.WaitForSocket:
				Message = Localization.Translate("Wait for server connection");
				int socketErrorCode = DataManager.SocketErrorCode;
				string socketErrorInfo = DataManager.SocketErrorMessage;
				// The error code is appended in hex, e.g. 255 gives " (ff) ", followed by any
				// error text.
				if(socketErrorCode != 0)
					Message += string.Format(" ({0:x}) ", socketErrorCode);
				if(!String.IsNullOrEmpty(socketErrorInfo))
					Message += socketErrorInfo;
				break;
				
			case OnboardStep.WaitForServerVersion:
				Message = Localization.Translate("Wait for server version");
				break;
				
			case OnboardStep.WaitForPlayerData:
				Message = Localization.Translate("Wait for player data");
				break;
				
			case OnboardStep.WaitForBaseData:
				Message = Localization.Translate("Wait for base data");
				break;
				
			// Before preload finishes, the message is cleared only while downloading; otherwise
			// the previous text stays.
			case OnboardStep.Complete:
				if (preloadProgress >= 1.0f)
					Message = Localization.Translate("Loading Complete");
				else if(isDownloading)
					Message = string.Empty;
				break;
				
			case OnboardStep.CreateNewPlayer:
				Message = string.Empty;
				
				//Intro story for newly created player, but only 50% of chance
				bool playNewInto = (new Guid(SystemConfiguration.DeviceId).ToByteArray()[0] & 1) == 1;
				// The lowest bit of the first device-ID byte decides, so one device always takes
				// the same branch; the other branch defers the story until the download has
				// finished.
				if(playNewInto)
				{
					if(!m_bIntroStoryOpened)
					{
						m_NewsRoom = new Frontend.View.News.NewsRoom(this, m_MDNewsRoom);
						m_NewsRoom.Init();
	    	        	UI.OpenIntroStory();
						m_bIntroStoryOpened = true;
					}
				}
				else
				{
					m_bIsNewPlayerCreation = true;
				}
				break;
				
			case OnboardStep.ClientServerVersionMismatch:
			case OnboardStep.ClientServerAssetVersionMismatch:
				Message = Localization.Translate("Wrong Client Version");
				// SwitchVersion is attempted on each tick until it succeeds; while it fails, the
				// mismatch message is shown and kept open.
				if(!m_VersionSwitchTriggered)
				{
					if(!Application.Instance.SwitchVersion((int)DataManager.ServerBinaryVersion))
					{
						UI.OpenVersionMismatchMessage();
						systemMessageShown = true;
					}
					else
					{
						m_VersionSwitchTriggered = true;
					}
				}
				break;
				
			case OnboardStep.NoNetworkConnection:
				Message = Localization.Translate("No Network connection");
				// AutoRestartReset is the dialog's callback.
				UI.OpenNoNetworkConnectionMessage(AutoRestartReset);
				systemMessageShown = true;
				break;

			case OnboardStep.MaxAutoRestartReached:
				Message = Localization.Translate("No Network connection");
				UI.OpenNoNetworkConnectionMessage(AutoRestartReset);
				systemMessageShown = true;
				break;

			case OnboardStep.LoggedOutByOtherClient:
				Message = Localization.Translate("IntroStatusLoggedOutByOtherClient");
				// Choosing reload restarts onboarding at WaitForIdentity.
				UI.OpenLoggedOutByOtherClientMessage(delegate(bool reload) {
			                                     if(reload) { DataManager.SetOnboardStatus(OnboardStep.WaitForIdentity); }
			                                     });
				systemMessageShown = true;
				break;
				
			case OnboardStep.ServerMaintenance:
				Message = Localization.Translate("ServerUnderMaintenance");
				UI.OpenSystemMessage(Localization.Translate("ServerDownForMaintenanceTitle"),
					Localization.Translate("ServerDownForMaintenanceDescription"),
					Localization.Translate("TryAgain"),
					delegate { DataManager.SetOnboardStatus(OnboardStep.RequestSocket); });
				systemMessageShown = true;
				break;
				
			case OnboardStep.PlayerBanned:
				Message = Localization.Translate("PlayerBannedStatus");
				UI.OpenPlayerBannedWindow();
				break;
			}
			
			//Weight of onboarding phase
			float finalProgress = ((int)DataManager.OnboardStatus / 13.0f) * 0.2f + preloadProgress * 0.4f;
			float blockProgress = -1f;
			string downloadText = null;

			//Weight of download blocks, without download the full weight
			if(isDownloading) {
				// Byte counts are clamped so the last block never goes past 100%.
				if (downloadedSize > downloadSize)
					downloadedSize = downloadSize;
				
				// When the size is not known, the block bar gets -1 and, if no other status is
				// set, the "checking for updates" text is shown.
				if (downloadSize <= 0L)
				{
					blockProgress = -1f;
					if (string.IsNullOrEmpty(Message))
						Message = Localization.Translate("CheckingForUpdates");
				}
				else
				{
					// Walks the cumulative block ends to find the block in progress, and each
					// finished block adds an equal share. Example: 4.5 MB gives ends [1 MB, 4.5
					// MB]; at 2 MB, block 2 is active with 1 of 3.5 MB done (0.29), so
					// blocksProgress is 0.5 + 0.29 / 2 ≈ 0.64 and the bar gains about 0.26.
					long[] blocks = GetDownloadBlockSizes(downloadSize);
					float blocksProgress = 0f;
					int block = 0;
					while (block < blocks.Length && downloadedSize > blocks[block])
					{
						block++;
						blocksProgress += 1f / blocks.Length;
					}
					if (block >= blocks.Length)
						block = blocks.Length - 1;
					
					long blockLoaded = downloadedSize;
					long blockSize = blocks[block];
					if (block > 0)
					{
						blockLoaded -= blocks[block - 1];
						blockSize -= blocks[block - 1];
					}
					float currentBlockProgress = (float)blockLoaded / (float)blockSize;
					blocksProgress += currentBlockProgress * (1f / blocks.Length);
					finalProgress += blocksProgress * 0.4f;
					blockProgress = currentBlockProgress;
					
					// The size shown is the whole download, not the current block: above 1 MB it
					// is shown in MB, otherwise in KB, with two decimals.
					double displaySize = downloadSize;
					string unit;
					if (downloadSize > MegaByte)
					{
						unit = Localization.Translate("MB");
						displaySize /= MegaByte;
					}
					else
					{
						unit = Localization.Translate("KB");
						displaySize /= 1024d;
					}
					// The arguments are the 1-based block number, the block count, the formatted
					// size and the unit.
					downloadText = Localization.TranslateFormat("PakDownloadingText", new object[] { block + 1, blocks.Length, displaySize.ToString("0.00"), unit });
				}
			} else {
				// When no download runs in this tick, the download share counts as full.
				finalProgress += 0.4f;
			}
			
			UI.SetProgress(finalProgress, blockProgress, downloadText, downloadProgress);
			
			// Deferred intro story for the other new-player branch, opened once the pak download
			// has finished.
			if (!m_bIntroStoryOpened && m_bIsNewPlayerCreation && downloadProgress >= 1f)
			{
				m_NewsRoom = new Frontend.View.News.NewsRoom(this, m_MDNewsRoom);
				m_NewsRoom.Init();
				UI.OpenIntroStory();
				m_bIntroStoryOpened = true;
			}
			
			// Any dialog not requested in this tick is closed.
			if (!systemMessageShown)
				UI.CloseSystemMessage();
			
			UI.OnUIUpdateTick();
		}
		
		/// <summary>
		/// The grid position is not used; calls made before the news room exists, or after
		/// ClearNewsRoom, do nothing.
		/// </summary>
		public void SetNewsImage(string _sTexture, IntVector2? _gridPos)
		{
			if (m_NewsRoom != null)
				m_NewsRoom.SetNewsImage(_sTexture);
		}
		
		public void ClearNewsRoom()
		{
			// Disposing and dropping the reference turns later calls here and in SetNewsImage into
			// no-ops.
			if (m_NewsRoom != null)
			{
				m_NewsRoom.Dispose();
				m_NewsRoom = null;
			}
		}
		
		/// <summary>
		/// Returns cumulative block end offsets covering size bytes, with block lengths taken from
		/// BlockSizes. A remainder shorter than the next block is merged into the last block, and a
		/// size under 1 MB yields one block of that size. Example: for 4.5 MB, 1 MB is taken, then
		/// 2 MB, and the remaining 1.5 MB is under 3 MB and joins the last block, giving [1 MB, 4.5
		/// MB].
		/// </summary>
		protected long[] GetDownloadBlockSizes(long size)
		{
			List<long> blocks = new List<long>();
			long blockEnd = 0L;
			while (true)
			{
				// The index stops at the last entry, so that length repeats.
				int index = System.Math.Min(blocks.Count, BlockSizes.Length - 1);
				long blockSize = BlockSizes[index] * 1024L * 1024L;
				if (size < blockSize)
				{
					if (blocks.Count == 0)
						blocks.Add(size);
					else
						blocks[blocks.Count - 1] += size;
					break;
				}
				blockEnd += blockSize;
				size -= blockSize;
				blocks.Add(blockEnd);
			}
			return blocks.ToArray();
		}
		
		public override int GetFrameTargetInterval(bool allowEnergySave, int lastAction)
		{
			return 1;
		}
		
		/// <summary>
		/// Pushes the text to the intro window only when it changes, so setting the same message on
		/// every tick does no UI work.
		/// </summary>
		private string Message
		{
			get { return m_Message; }
			set
			{
				if (m_Message != value)
				{
					m_Message = value;
					UI.IntroWindow.SetMessage(value);
				}
			}
		}
		
		public IntroUI UI
		{
			get { return m_UI; }
		}
		
		public override bool CanClose
		{
			// The view can be closed only while the intro UI is not blocking.
			get { return !UI.IsBlocking; }
		}
		
		private static void OnEffectLoaded(Effect effect, object ctx)
		{
		}
		
		/// <summary>
		/// Ignores the reload flag and always resets DataManager's auto restart state.
		/// </summary>
		private static void AutoRestartReset(bool _reload)
		{
			DataManager.ResetAutoRestart();
		}

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }

        internal static void VersionChangeRestart()
        {
        }

        internal static void VersionChangeInit()
        {
        }
    }
}
