/*
 * Runs the game client's frontend as one process-wide instance. It picks a writable config folder
 * and brings up the device, fonts, themes and data providers. It tracks loading through preload
 * phases, loads asset and audio paks, switches views through a transition window, and drives each
 * frame's data tick, input, 3D rendering and UI drawing. The overrides InitAudio, BeginInit,
 * GetInitProgress, EndInit, BeforeFirstFrame and NextFrame are the engine's entry points;
 * PreloadGameElements and SwitchToGame then build the in-game views, and they need m_Messenger
 * from BeforeFirstFrame. Shared state lives in m_PreloadPhase, m_Views with m_CurrentView, and the
 * static Instance, and many methods branch to an Old twin when Version.UseOldVersion is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Config;
using SyraLin.Base;
using SyraLin.Storage;
using SyraLin.Network;
using SyraLin.Input;
using Magma.NUI;
using Magma.NUI.Events;
using SyraLin.IAP;
using SyraLin.Sound;
using SyraLin.Math;
using SyraLin.Job;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Render;
using Debug = System.Diagnostics.Debug;
using Frontend.Data;
using Frontend.UI;
using Frontend.View;
using Frontend.Sound;

using GameState;
using Frontend.Helper;
using SyraLin.Util;
using Frontend.UI.Windows;
using Frontend.UI.Windows.Main;

using ACS = Frontend.Achievements.StepConditions;
using Frontend.View.Base;
using MD = GameStaticData;
using Sim = SimulationShared;
using SharedCombat = SimulationShared.Combat;
using SyraLin.UI;
using Frontend.Data.Story;
using Frontend.DataExtensions;

namespace Frontend
{
	public partial class Application : SyraLin.Application.Application, ACS.IAchievementDataProviderCurrentViewType, IUIScreenRestrictionProvider
	{
		#region SubClasses
		/// <summary>
		/// Phase numbers that m_PreloadPhase is compared against. They are mutable statics, so
		/// ClearValues and RestoreValues change the result of every comparison made against them.
		/// </summary>
		public static class PreloadPhase
		{
			public static int Default = 0;
			public static int Elements = 1;
			public static int EndInit = 2;
			public static int GameElements = 3;
			public static int Done = 4;

			/// <summary>
			/// Sets every phase to 0. While cleared, all phases compare equal. For example, the
			/// check m_PreloadPhase &gt;= PreloadPhase.GameElements in PreloadGameElements is then
			/// true for any phase of 0 or more, so that method returns at once.
			/// </summary>
			public static void ClearValues()
			{
				Done = 0;
				GameElements = 0;
				EndInit = 0;
				Elements = 0;
				Default = 0;
			}

			/// <summary>
			/// Puts back the ordering used by the init sequence: Default 0 &lt; Elements 1 &lt;
			/// EndInit 2 &lt; GameElements 3 &lt; Done 4.
			/// </summary>
			public static void RestoreValues()
			{
				Default = 0;
				Elements = 1;
				EndInit = 2;
				GameElements = 3;
				Done = 4;
			}

			/// <summary>
			/// NoInlining and NoOptimization keep this a separate real call, so the JIT may neither
			/// inline the counter increment into callers nor optimise it.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
			public static void IncrementResetCounter()
			{
				VersionManager.ResetCounter++;
			}

			/// <summary>
			/// Version-change hooks: Reset clears the phase numbers, Restart restores them, and
			/// Init bumps the shared reset counter.
			/// </summary>
			internal static void VersionChangeReset()
			{
				ClearValues();
			}

			internal static void VersionChangeRestart()
			{
				RestoreValues();
			}

			internal static void VersionChangeInit()
			{
				IncrementResetCounter();
			}
		}
		#endregion

		#region UI Events
		/// <summary>
		/// The explicit add/remove over a private delegate lets this class invoke
		/// m_UIScreenRestrictionAreasChanged directly. CalculateUIViewport and
		/// OnMessengerWindowButtonRectChanged do so whenever m_UIRestrictedAreas really changes.
		/// </summary>
		public event Changed UIScreenRestrictionAreasChanged
		{
			add { m_UIScreenRestrictionAreasChanged += value; }
			remove { m_UIScreenRestrictionAreasChanged -= value; }
		}
		private Changed m_UIScreenRestrictionAreasChanged;
		#endregion

		#region Variables
		/// <summary>
		/// A collection of cheats that are fired at application level.
		/// </summary>
		private Dictionary<ECheat, bool> m_Cheats = new Dictionary<ECheat, bool>();

		/// <summary>
		/// Names of UI template nodes that survive UnloadUnusedUITemplateNodes in SwitchToGame. The
		/// static constructor or ReinitializeStaticFields fills it, with a different list under
		/// Version.UseOldVersion.
		/// </summary>
		static string[] s_UsedUITemplates;

		/// <summary>
		/// Screen areas the UI must avoid, keyed by "Messenger" and "MessengerButton".
		/// GetRestrictedAreas hands them out as a copied list.
		/// </summary>
		Dictionary<string, SyraLin.Math.BoundingRect> m_UIRestrictedAreas = new Dictionary<string, SyraLin.Math.BoundingRect>();

		/// <summary>
		/// Backing field for Instance. The constructor sets it; Dispose, ResetStaticFields,
		/// ReinitializeStaticFields and the static initialisers clear it.
		/// </summary>
		private static Application m_Instance = null;

		public bool ShowNPCCampVariants = false;

		private List<DummyBox> m_Boxes = new List<DummyBox>();
		/// <summary>
		/// Actions queued by EnqueueAction under a lock on the queue itself and run at the end of
		/// RenderFrame.
		/// </summary>
		private Queue<Action> m_ActionQueue = new Queue<Action>();
		/// <summary>
		/// Three render pipelines indexed by a view's RenderMode. Slot 0 draws straight to the
		/// backbuffer; slot 1 adds a half-size shadow pass; slot 2 renders through post-effect
		/// buffers and is built only when m_UsePostFx is true.
		/// </summary>
		private SyraLin.Render.Renderer[] m_Renderer = new SyraLin.Render.Renderer[3];
		/// <summary>
		/// One slot per EViewType value, indexed by casting the enum. An empty slot makes
		/// SwitchToView drop the request. Intro is filled in BeforeFirstFrame and the rest in
		/// SwitchToGame.
		/// </summary>
		private View.View[] m_Views = new View.View[8];
		
		private SyraLin.Base.Timer m_Timer = new SyraLin.Base.Timer();
		/// <summary>
		/// Time of the last once-per-second UI tick. float.MinValue makes the next RenderFrame tick
		/// immediately, which is why view switches reset it.
		/// </summary>
		private float m_LastUITick = float.MinValue;
		
		/// <summary>
		/// Current loading stage. It is compared against PreloadPhase values to gate
		/// PreloadGameElements, GetGamePreloadProgress, SwitchToGame and PreloadAssets.
		/// </summary>
		private int m_PreloadPhase = PreloadPhase.Default;
		/// <summary>
		/// Collects progress callbacks for the current stage. PreloadGameElements replaces it;
		/// EndInit and SwitchToGame set it to null.
		/// </summary>
		private PreloadTracker m_PreloadTracker = new PreloadTracker();
		private bool m_InputEventsEnabled = true;
		/// <summary>
		/// CheckSystemHardware clears this on devices with 0.5 GB or less. Without it, neither the
		/// post-effect buffers nor renderer 2 are created.
		/// </summary>
		private bool m_UsePostFx = true;
		/// <summary>
		/// Glyph texture edge in pixels passed to the UI renderer. It drops to 1024 on screens
		/// under 200 DPI.
		/// </summary>
		private int m_UIGlyphTextureSize = 2048;

		/// <summary>
		/// Maps each playing one-shot sound node to the scene node it is attached to, so the
		/// disposed handlers can detach it and drop the entry.
		/// </summary>
		private Dictionary<SyraLin.Sound.Node, SyraLin.Scene.Node> m_dActiveSoundNodes = new Dictionary<SyraLin.Sound.Node, SyraLin.Scene.Node>();
		/// <summary>
		/// IAP items whose server transaction is in flight, keyed by item Id so one purchase is not
		/// submitted twice. Every game-server connection change clears it.
		/// </summary>
		private Dictionary<String, IInventoryItem> m_ActiveIAPItems = new Dictionary<String, IInventoryItem>();

		private MainUI m_MainUI;
		private ThemeTemplate m_PregameThemeTemplate;
		private ThemeTemplate m_GenericThemeTemplate;
		private ThemeTemplate m_MasterDataThemeTemplate;
		private ThemeTemplate m_PlatformPregameThemeTemplate;
		private ThemeTemplate m_PlatformThemeTemplate;
		private ThemeTemplate m_SoundThemeTemplate;
		private SyraLin.Sound.Manager m_SoundManager;

		// 3D handling
		private IDevice m_Device;
		private ResourceManager m_ResManager;

		private ITexture2D m_PostFXBackbuffer;
		private ITexture2D m_PostFXDepthBuffer;
		private ITexture2D m_PostFXDownFilterBuffer;
		private ITexture2D m_ShadowBuffer;

		// UI
		private UIRender m_UIRenderer;
		private SyraLin.Math.BoundingRect m_UIViewPort;
		private Frontend.UI.UIScreenManager m_UIScreenManager;

		// NUI
		private NuiManager m_NUIManager;
		private Magma.NUI.Window m_RootWindow;
		private bool m_NUIInputEventsEnabled = false;

		private bool m_UseEnergySaveMode = true;
		/// <summary>
		/// Last frame interval handed to the swap chain. UpdateEnergySaveMode touches the swap
		/// chain only when the computed target differs from this value.
		/// </summary>
		private int m_EnergySaveTargetInterval = 1;

        ISwapChain m_SwapChain;

        private Frontend.View.EViewType m_CurrentViewType;
        private Frontend.View.View m_CurrentView;

		private CacheStorageProvider m_CacheStorage;
		private TransitionWindow m_TransitionWindow;
		private LoadingOverlayWindow m_LoadingOverlayWindow;
		private ClientPremiumCurrencyShop m_ClientPremiumCurrencyShop;

		private StoryManager m_StoryManager;

		private PlayerInventory m_PlayerInventory = null;

		#region E3
		/// <summary>
		/// CheckSystemHardware sets this below 2 GB, and InitDevice sets it when an embedded pak is
		/// used. It makes the UI renderer and both preload stages load brush sheets.
		/// </summary>
		private bool m_UseBrushSheet = false;
		/// <summary>
		/// Number of top mip levels skipped when loading textures. Memory and screen checks raise
		/// it, and the vis/skipmipmaps option in BeforeFirstFrame can override it.
		/// </summary>
		private int m_SkipTextureMipmaps = 0;
		private int m_SkipUITextureMipmaps = 0;

		/// <summary>
		/// Asset version whose paks were last added. A quick CheckGamePakLoaded returns early when
		/// the server version still matches it.
		/// </summary>
		private long m_LoadedAssetVersion = 0;
		/// <summary>
		/// Pause sets this through SetLowMemory. The next RenderFrame clears it, notifies every
		/// view and purges the resource manager.
		/// </summary>
		private bool m_LowMemory = false;
		/// <summary>
		/// UpdateCanEnterEnergySaveMode computes this after each view switch; the result is passed
		/// to the view's frame interval calculation.
		/// </summary>
		private bool m_bCanEnterEnergySaveMode = false;
		private DateTime m_StartTime = DateTime.UtcNow;
		#endregion

		private PAKStorageProvider m_PakStorage;

		#region Messenger
		private MessengerFrontend.MessengerWindow m_Messenger = null;
		/// <summary>
		/// Swap chain size seen on the last frame. A zero value forces RenderFrame to redo
		/// viewport, DPI and post-effect setup, which DeviceOnBeforeReset relies on.
		/// </summary>
		private int m_oldWidth;
		private int m_oldHeight;
		#endregion

		#region Server Maintenance
		/// <summary>
		/// Start of an announced maintenance. DateTime.MinValue means none, which
		/// OnServerInfoChanged uses to detect a cancelled maintenance.
		/// </summary>
		private DateTime m_ServerMaintenanceDate = DateTime.MinValue;
		private bool m_bServerMaintenanceScheduled = false;
		#endregion

		private IVersionControl m_VersionControl;

		/// <summary>
		/// Set when the device is about to reset. It makes GetInitProgress report rebuild progress
		/// until that progress reaches 1.
		/// </summary>
		private bool m_DeviceHasReseted;

		/// <summary>
		/// Pending deep-link command with its prefix removed. ExecuteNavigation consumes it once.
		/// </summary>
		private string m_NavigationTarget;
		/// <summary>
		/// True when physical memory exceeds 0.5 GB. CheckGamePakLoaded sets it false when no HD
		/// audio pak chain exists but the SD chain does.
		/// </summary>
		private bool m_UseHDAudioPak;
		private bool m_HDAudioLoaded = false;
		private bool m_SDAudioLoaded = false;
		/// <summary>
		/// Set once a music bank load includes a package-two music bank. From then on,
		/// UpdatePakState skips the full pak recheck unless a package state changes.
		/// </summary>
		private bool m_MusicLoaded;
		private bool m_bAnyCardShopWindowIsOpen;

		/// <summary>
		/// Texture package name chosen in BeforeFirstFrame from the supported compression, with an
		/// _sd suffix when mips are skipped. The extension package uses the same name prefixed with
		/// ext_.
		/// </summary>
		private String m_MainPakPackage;
		private String m_ExtensionPakPackage;

		private bool m_Paused = false;
		/// <summary>
		/// Keys of package preloads and music bank loads already started, so PreloadAssets starts
		/// each one at most once.
		/// </summary>
		private HashSet<String> m_PreloadedAssets = new HashSet<string>() {};

		/// <summary>
		/// Flags combined by OnSoundBanksLoaded and PreloadExtensionAssets. IsAudioReady accepts
		/// only two exact combinations of them.
		/// </summary>
		AudioLoadState m_AudioLoadState;
		/// <summary>
		/// Premium currency seen at the last inventory change. Inventory_OnChange compares against
		/// it to detect spending.
		/// </summary>
		private long m_iPremiumCurrency;

		private string m_CurrentLoca = "en_US";
		/// <summary>
		/// Locales the client may load. Non-Live environments append two tag locales in the
		/// constructor, before GetLoca reads this list.
		/// </summary>
		private readonly string[] s_aAllLoca = { "en_US", "de_DE", "fr_FR", "it_IT", "es_ES", "ru_RU" };

		private Achievements.ResourceOverflowController m_ResourceOverflowController;
		#endregion

		#region Static Methods
		/// <summary>
		/// Static setup that runs before the instance exists. It tries up to four storage roots in
		/// order: external storage, public Documents (API 19 and up), the app's external files dir,
		/// and the app's internal files dir, each extended by the same subfolder. The first root
		/// that exists or can be created is used, and three JSON config containers are registered
		/// there. When a candidate's creation fails, its exception is kept and rethrown only if no
		/// candidate succeeds.
		/// </summary>
		public static void InitConfig(string _accountFileName = null)
		{
			SystemConfiguration.InitSystemCulture();
			// Threads without their own culture default to the invariant culture, so number and
			// date formatting does not follow the device locale.
			System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			String channel = "release";

			String[] dirs = new String[4];
			Java.IO.File dir;

			if (Android.OS.Environment.ExternalStorageDirectory != null)
			{
				dirs[0] = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, String.Format("belsalin/pathofwar", channel));
			}

			if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
			{
				dir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments);
				if (dir != null)
				{
					dirs[1] = System.IO.Path.Combine(dir.Path, String.Format("belsalin/pathofwar", channel));
				}
			}

			dir = SyraLin.Application.Application.GetMainActivity().GetExternalFilesDir(null);
			if (dir != null)
			{
				dirs[2] = System.IO.Path.Combine(dir.Path, String.Format("belsalin/pathofwar", channel));
			}

			dir = SyraLin.Application.Application.GetMainActivity().FilesDir;
			if (dir != null)
			{
				dirs[3] = System.IO.Path.Combine(dir.Path, String.Format("belsalin/pathofwar", channel));
			}


			string folder = null;
			Exception lastException = null;
			// A null slot is skipped, a failing create stores the exception and moves on, and the
			// first success breaks out with folder set.
			foreach (String f in dirs)
			{
				try
				{
					if (f == null)
					{
						continue;
					}
					if (!System.IO.Directory.Exists(f))
					{
						System.IO.Directory.CreateDirectory(f);
					}
					folder = f;
				}
				catch (Exception ex)
				{
					lastException = ex;
					continue;
				}
				break;
			}

			if (folder == null)
			{
				throw lastException;
			}

			string configFile = System.IO.Path.Combine(folder, "config.json");
			// Within this class, clientConfig receives the local messenger settings and permanent
			// receives the device id, both through ConfigManager.SetValue.
			ConfigManager.AddContainer("localfile", new LocalFileStorage(configFile));

			string clientConfigFile = System.IO.Path.Combine(folder, "clientconfig.json");
			ConfigManager.AddContainer("clientConfig", new LocalFileStorage(clientConfigFile));

			string permaConfigFile = System.IO.Path.Combine(folder, "permanent.json");
			ConfigManager.AddContainer("permanent", new LocalFileStorage(permaConfigFile));
		}

		/// <summary>
		/// Accepts a server certificate only when the platform reports no SSL policy errors. The
		/// constructor hooks it into ServicePointManager when Global.c_DisableSSLVerification is
		/// set.
		/// </summary>
		private static bool OnValidateCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
		}

		/// <summary>
		/// Lets the UI library translate tags through dynamic localisation lookup. InitDevice
		/// installs it as NuiManager.TranslateStringFunc.
		/// </summary>
		private static string LocaTagTransFunc(string _sLocaTag)
		{
			return SyraLin.Localization.Localization.DynamicTranslate(_sLocaTag);
		}

		/// <summary>
		/// Clears the singleton and the template list. VersionChangeReset calls this, and
		/// ReinitializeStaticFields rebuilds both.
		/// </summary>
		public static void ResetStaticFields()
		{
			m_Instance = null;
			s_UsedUITemplates = null;
		}

		/// <summary>
		/// Rebuilds the UI template list the same way the static constructor does, picking the
		/// InitStaticOld list under Version.UseOldVersion, and clears the singleton.
		/// </summary>
		public static void ReinitializeStaticFields()
		{
			if (Version.UseOldVersion)
			{
				InitStaticOld();
				return;
			}

			s_UsedUITemplates = new string[] { "ProgressBar", "NewUnlock", 
				"NewUnlockLarge", "TextToolTip", "IconLabel", "IconTimeLabel", "LabelIcon", "UnitBarButton",
				"UnitButtonGroup", "TacticalWeaponButtonGroup", "ReorderButtonFrameGroup", "UnitPortrait", "ButtonIconSmallSecondary", 
				"ShopItemCard", "PremiumShopItemCard", "Button", "ButtonLabel", "ButtonLabelToggle", "SlideOutPopupWindow", "AnimatedShopItemCard",
				"IconNoShadowLabel","ShopItemInfoEntry","MultiIconLabel","SupportUnit", "SupporterListItem", "SuperWeaponBarButton", "SuperWeaponNukeReportTargetListItem", "ButtonInfoIcon", "ResourceLabel",
				"ShopPurchaseConfirmationItemEntry", "IconLabelLightShadow", "AnimatedTutorialButton", "InventoryDisplayItem", "PointsContainerBottomSegment", "MissionCard", "ButtonTab" 
			};
			m_Instance = null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
		public static void IncrementResetCounter()
		{
			VersionManager.ResetCounter++;
		}

		/// <summary>
		/// Template list used under Version.UseOldVersion. It includes AchievementCard and lacks
		/// MissionCard and ButtonTab.
		/// </summary>
		private static void InitStaticOld()
		{
			s_UsedUITemplates = new string[] { "ProgressBar", "NewUnlock",
				"NewUnlockLarge", "TextToolTip", "IconLabel", "IconTimeLabel", "LabelIcon", "UnitBarButton",
				"UnitButtonGroup", "TacticalWeaponButtonGroup", "ReorderButtonFrameGroup", "UnitPortrait", "ButtonIconSmallSecondary",
				"ShopItemCard", "PremiumShopItemCard", "Button", "ButtonLabel", "ButtonLabelToggle", "SlideOutPopupWindow", "AnimatedShopItemCard",
				"IconNoShadowLabel", "ShopItemInfoEntry", "MultiIconLabel", "SupportUnit", "SupporterListItem", "AchievementCard", "SuperWeaponBarButton", "SuperWeaponNukeReportTargetListItem", "ButtonInfoIcon", "ResourceLabel",
				"ShopPurchaseConfirmationItemEntry", "IconLabelLightShadow", "AnimatedTutorialButton", "InventoryDisplayItem", "PointsContainerBottomSegment"
			};
			m_Instance = null;
		}
		#endregion

		#region Constructors & Destructors
		/// <summary>
		/// Runs once when the type loads and fills s_UsedUITemplates with the same list
		/// ReinitializeStaticFields uses.
		/// </summary>
		static Application()
		{
			if (Version.UseOldVersion)
			{
				InitStaticOld();
			}
			else
			{

				s_UsedUITemplates = new string[] { "ProgressBar", "NewUnlock", 
				"NewUnlockLarge", "TextToolTip", "IconLabel", "IconTimeLabel", "LabelIcon", "UnitBarButton",
				"UnitButtonGroup", "TacticalWeaponButtonGroup", "ReorderButtonFrameGroup", "UnitPortrait", "ButtonIconSmallSecondary", 
				"ShopItemCard", "PremiumShopItemCard", "Button", "ButtonLabel", "ButtonLabelToggle", "SlideOutPopupWindow", "AnimatedShopItemCard",
				"IconNoShadowLabel","ShopItemInfoEntry","MultiIconLabel","SupportUnit", "SupporterListItem", "SuperWeaponBarButton", "SuperWeaponNukeReportTargetListItem", "ButtonInfoIcon", "ResourceLabel",
				"ShopPurchaseConfirmationItemEntry", "IconLabelLightShadow", "AnimatedTutorialButton", "InventoryDisplayItem", "PointsContainerBottomSegment", "MissionCard", "ButtonTab" 
			};
				m_Instance = null;
			}
		}

		/// <summary>
		/// The order matters here. The locale list is extended before GetLoca reads it, and the
		/// instance is published before anything looks up Instance. The device id is created and
		/// persisted only once, so later starts reuse it.
		/// </summary>
		public Application()
		{
			#region Init Client Loca
			if (SyraLin.Base.Environment.Type != SyraLin.Base.Environment.EEnvironment.Live)
			{
				// Union keeps the six live locales first, so the fallback to entry 0 in GetLoca
				// still yields en_US.
				s_aAllLoca = s_aAllLoca.Union(new string[] { "tag_tag", "tag_id" }).ToArray();
			}
			m_CurrentLoca = GetLoca();
			#endregion

			m_Instance = this;

			if (Global.c_DisableSSLVerification)
			{
				System.Net.ServicePointManager.ServerCertificateValidationCallback += OnValidateCertificate;
			}
			
			// Read without naming a container. On first start a new GUID is created and written to
			// the permanent container.
			string deviceId = ConfigManager.GetValue<String>("System", "DeviceId", null);
			if (String.IsNullOrEmpty(deviceId))
			{
				deviceId = System.Guid.NewGuid().ToString();
				ConfigManager.SetValue("permanent", "System", "DeviceId", deviceId);
			}

			DataManager.LoadConfig();
			SystemConfiguration.SetDeviceId(deviceId);


			UserTracking.ReportStart();
			UserTracking.ReportIntroStoryABTest();
			
			// Setting this to true never calls into m_NUIManager, which is still null here; only
			// disabling does.
			NUIInputEventsEnabled = true;

			SyraLin.Identity.IdentityManager.Init(ConfigManager.GetValue<string>("Server", "Identity", "https://identity.example/Portal/Service.svc"), "IDENTITY_CLIENT_ID", Version.Build);
			IdentityControl.Init();

			String ecoMode = ConfigManager.GetValue<String>("System", "Ecomode", "off");
			// Energy save mode is on only when the Ecomode option is exactly "on"; the default is
			// "off".
			m_UseEnergySaveMode = ecoMode == "on";

			#region Register Event Handler
			InputManager.OnUserInteraction += new Action(OnUserInteraction);
			#endregion
		}

		/// <summary>
		/// Unhooks every handler this class registered on long-lived managers, then disposes the
		/// resource manager and UI renderer. It drops references to views, UI, buffers and events
		/// before base.Dispose. The data, IAP, job and sound managers are shut down only after
		/// Instance has been cleared.
		/// </summary>
		public override void Dispose()
		{
			DataManager.OnGameServerConnectionChanged -= DataManager_OnGameServerConnectionChanged;
			InputManager.OnEvent -= InputManagerOnEvent;
			InputManager.OnUserInteraction -= OnUserInteraction;
			IAPManager.OnInventoryChanged -= HandleIAPInventory;
			if (m_Device != null)
			{
				m_Device.OnBeforeReset -= DeviceOnBeforeReset;
			}

			if (m_ResManager != null)
			{
				m_ResManager.Dispose();
				m_ResManager = null;
			}

			if (m_UIRenderer != null)
			{
				m_UIRenderer.Dispose();
				m_UIRenderer = null;
			}

			if (m_NUIManager != null)
			{
				m_NUIManager.OnPlaySound -= m_NUIManager_OnPlaySound;
				m_NUIManager.OnSoundLoadRequest -= m_NUIManager_OnSoundLoadRequest;
				m_NUIManager.OnSoundUnloadRequest -= m_NUIManager_OnSoundUnloadRequest;
				m_NUIManager.IsSoundLoadedRequest -= m_NUIManager_IsSoundLoadedRequest;
				m_NUIManager = null;
			}

			if (m_Messenger != null)
			{
				m_Messenger.LinkClicked -= OnMessengerLinkClicked;
				m_Messenger.PlayerClicked -= OnMessengerPlayerClicked;
				m_Messenger.UnreadMessageCountChanged -= OnMessengerUnreadMessagecountChanged;
				m_Messenger.PlayerConfigSet -= OnMessengerPlayerConfigChanged;
				m_Messenger.IsOpenChanged -= OnMessengerIsOpenChanged;
				m_Messenger.LocalConfigSet -= OnMessengerLocalConfigChanged;
				m_Messenger.AllianceJoinCreateButtonClicked -= OnMessengerJoinCreateAllianceClicked;
				m_Messenger.WindowRectChanged -= OnMessengerWindowRectChanged;
				m_Messenger.MessageSend -= OnMessengerMessageSend;
				m_Messenger.MessageReceived -= OnMessengerMessageReceived;
				m_Messenger = null;
			}

			MusicHandler = null;

			if (m_SoundManager != null)
			{
				m_SoundManager.DisposeAll();
				m_SoundManager = null;
			}

			m_SwapChain = null;
			m_Device = null;
			m_PakStorage = null;

			m_dActiveSoundNodes.Clear();
			m_ActiveIAPItems.Clear();
			m_ActionQueue.Clear();

			UIViewportChanged = null;
			ViewChanged = null;
			BeforeViewChanged = null;
			m_InputEventsEnabledChanged = null;
			m_NUIInputEventsEnabledChanged = null;

			m_MainUI = null;
			m_PregameThemeTemplate = null;
			m_GenericThemeTemplate = null;
			m_MasterDataThemeTemplate = null;
			m_PlatformPregameThemeTemplate = null;
			m_PlatformThemeTemplate = null;
			m_SoundThemeTemplate = null;
			m_RootWindow = null;
			m_TransitionWindow = null;
			m_LoadingOverlayWindow = null;
			m_ClientPremiumCurrencyShop = null;
			m_StoryManager = null;
			m_PlayerInventory = null;

			IntroView = null;
			RegionView = null;
			ContinentView = null;
			BaseView = null;
			CombatView = null;
			NewsView = null;

			for (int i = 0; i < m_Views.Length; ++i)
			{
				m_Views[i] = null;
			}
			m_CurrentView = null;
			m_Renderer = null;

			m_PostFXBackbuffer = null;
			m_PostFXDepthBuffer = null;
			m_PostFXDownFilterBuffer = null;
			m_ShadowBuffer = null;

			base.Dispose();

			m_Instance = null;

			DataManager.Shutdown();
			IAPManager.Shutdown();
			SyraLin.Job.Manager.Shutdown();
			SyraLin.Sound.Manager.Shutdown();
		}
		#endregion

		#region Init Methodes

		#region Device Init
		/// <summary>
		/// The engine's init entry (GL thread, after InitAudio): sets up the device side.
		/// </summary>
		public override void BeginInit(IDevice _device)
		{
			InitDevice(_device);
		}

		/// <summary>
		/// The engine's per-frame entry after EndInit.
		/// </summary>
		public override void NextFrame(ISwapChain _swapChain, IDeviceContext _context)
		{
			RenderFrame(_swapChain, _context);
		}

		/// <summary>
		/// The hardware check runs first because it sets brush-sheet use, mip skipping and glyph
		/// size, which the UI renderer below consumes. When UsePak is on and an embedded pak
		/// exists, that pak becomes the DATA provider. Otherwise data comes from a file: path or
		/// over HTTP, optionally cached per build, and the pak manager is put in passive mode.
		/// Materials are registered before the resource manager and UI renderer are created, and
		/// PreloadElements then starts the first preload stage.
		/// </summary>
		public virtual void InitDevice(IDevice _device)
		{
			CheckSystemHardware();

			DataManager.OnGameServerConnectionChanged += DataManager_OnGameServerConnectionChanged;
			InputManager.OnEvent += InputManagerOnEvent;

			m_Device = _device;
			m_Device.OnBeforeReset += DeviceOnBeforeReset;

			IDataProvider dataProvider;
			int pakOffset;
			int pakSize;
			bool usePak = ConfigManager.GetValue<bool>("Server", "UsePak", true);
			string embeddedPak = GetEmbededPak(out pakOffset, out pakSize);

			if (usePak && embeddedPak != null)
			{
				m_PakStorage = new PAKStorageProvider();
				m_PakStorage.AddPak(embeddedPak, pakOffset, pakSize, Version.Changelist, true);
				dataProvider = m_PakStorage;
				m_UseBrushSheet = true;
			}
			else
			{
				string dataUrl = ConfigManager.GetValue<string>("Server", "Data", "http://assets-dev.example/assets/Main/");
				// A "file:" prefix selects local storage; Substring(5) drops exactly that prefix.
				if (dataUrl.StartsWith("file:"))
				{
					dataProvider = new LocalStorageProvider(dataUrl.Substring(5));
				}
				else
				{
					// For the two listed asset hosts the build number becomes a subfolder. For
					// example, build 4711 turns .../Main/ into .../Main/4711/.
					if (dataUrl.Contains("cdn.example") || dataUrl.Contains("assets-dev.example"))
					{
						dataUrl = dataUrl + Version.Build.ToString() + '/';
					}

					bool cacheData = ConfigManager.GetValue<bool>("Server", "CacheData", true);
					dataProvider = new HTTPStorageProvider(dataUrl);
					if (cacheData)
					{
						string personalFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
						string cacheFolder = System.IO.Path.Combine(personalFolder, "Cache", Version.Build.ToString());
						// The cache provider wraps the HTTP provider and lives under
						// Personal/Cache/<build>, so each build gets its own cache folder.
						m_CacheStorage = new CacheStorageProvider(cacheFolder, dataProvider);
						dataProvider = m_CacheStorage;
					}
				}
				// Passive mode makes CheckGamePakLoaded skip pak chains and mark both audio
				// variants loaded.
				PakManager.PassiveMode = true;
			}

			SyraLin.Storage.Manager.AddProvider("DATA", dataProvider);

			RegisterRenderMaterials(m_Device);

			m_ResManager = new ResourceManager(m_Device);

			m_UIRenderer = new UIRender(m_Device, m_UseBrushSheet, m_ResManager);
			m_UIRenderer.SkipMipMaps = m_SkipUITextureMipmaps;
			m_UIRenderer.SetGlyphTextureSize(m_UIGlyphTextureSize);

			m_NUIManager = NuiManager.Instance;
			m_NUIManager.DrawContext = m_UIRenderer;
			m_NUIManager.TextInput = m_UIRenderer;
			m_NUIManager.TranslateStringFunc = LocaTagTransFunc;
			m_NUIManager.OnPlaySound += m_NUIManager_OnPlaySound;
			m_NUIManager.OnSoundLoadRequest += m_NUIManager_OnSoundLoadRequest;
			m_NUIManager.OnSoundUnloadRequest += m_NUIManager_OnSoundUnloadRequest;
			m_NUIManager.IsSoundLoadedRequest += m_NUIManager_IsSoundLoadedRequest;

			m_RootWindow = m_NUIManager.RootWindow;

			// Starts the first preload stage, whose progress GetInitProgress reports.
			PreloadElements();

			InputMapper.Init();
		}

		/// <summary>
		/// Pairs each material factory with the activation of its pipeline on the device. The
		/// post-composition and downfilter pipelines have no material factory because
		/// CreatePostFxRenderer creates them by name.
		/// </summary>
		private void RegisterRenderMaterials(IDevice device)
		{
			SyraLin.Draw.MaterialFactory.RegisterFactory(new BaseMaterialFactory());
			device.RegisterPipelineConfiguration(new BaseFactory());

			SyraLin.Draw.MaterialFactory.RegisterFactory(new BaseStaticObjectsMaterialFactory());
			BaseStaticObjectsPipelineActivator.Activte(device);

			SyraLin.Draw.MaterialFactory.RegisterFactory(new GroundDecalMaterialFactory());
			GroundDecalPipelineActivator.Activte(device);

			SyraLin.Draw.MaterialFactory.RegisterFactory(new RegionGroundDecalMaterialFactory());
			RegionGroundDecalPipelineActivator.Activte(device);

			SyraLin.Draw.MaterialFactory.RegisterFactory(new RegionNewGroundMaterialFactory());
			RegionNewGroundPipelineActivator.Activte(device);

			SyraLin.Draw.MaterialFactory.RegisterFactory(new RegionTextMaterialFactory());
			RegionTextPipelineActivator.Activte(device);

			SyraLin.Draw.MaterialFactory.RegisterFactory(new WOTDefaultMaterialFactory());
			WOTDefaultPipelineActivator.Activte(device);

			SyraLin.Draw.MaterialFactory.RegisterFactory(new BaseGroundMaterialFactory());
			BaseGroundPipelineActivator.Activte(device);

			SyraLin.Draw.MaterialFactory.RegisterFactory(new GroundShadowMaterialFactory());
			GroundShadowPipelineActivator.Activte(device);
			
			SyraLin.Draw.MaterialFactory.RegisterFactory(new BaseBackgroundMaterialFactory());
			BaseBackgroundPipelineActivator.Activte(device);

			SyraLin.Draw.MaterialFactory.RegisterFactory(new UIMeshMaterialFactory());
			UIMeshPipelineActivator.Activte(device);


			PostCompositionPipelineActivator.Activte(device);
			PostDownfilterPipelineActivator.Activte(device);

		}
		#endregion

		#region Preload
		/// <summary>
		/// First preload stage. It loads system and fallback fonts, picks an emoji font, and starts
		/// loading the game font, pregame themes, localisation and intro UI. A progress callback is
		/// registered for each, so GetInitProgress can report their combined state.
		/// </summary>
		private void PreloadElements()
		{
			m_PreloadPhase = PreloadPhase.Elements;

			m_UIRenderer.LoadSystemFont("DroidSans.ttf", null);
			LoadFallbackFonts();

			string systemFontFolder = "system/fonts";
			// The first of the two emoji font files found in the system font folder is used; if
			// neither exists, no emoji font is set.
			if (System.IO.File.Exists(System.IO.Path.Combine(systemFontFolder, "NotoColorEmoji.ttf")))
			{
				m_UIRenderer.SetEmojiFont(true, "NotoColorEmoji.ttf");
			}
			else if (System.IO.File.Exists(System.IO.Path.Combine(systemFontFolder, "AndroidEmoji.ttf")))
			{
				m_UIRenderer.SetEmojiFont(true, "AndroidEmoji.ttf");
			}

			// The load callback ignores its result; progress is tracked through
			// GetFontLoadProgress instead.
			m_UIRenderer.LoadFont("DATA:GUI/Fonts/Exo2-SemiBold.ttf", delegate(bool _loaded) { });

			m_SoundThemeTemplate = new ThemeTemplate(m_PreloadTracker, "GUI/Themes", "DATA:GUI/Themes/sound.raw.nuitheme");
			m_PregameThemeTemplate = new ThemeTemplate(m_PreloadTracker, "GUI/Themes", "DATA:GUI/Themes/preload.raw.nuitheme");
			m_PlatformPregameThemeTemplate = new ThemeTemplate(m_PreloadTracker, "GUI/Themes", "DATA:GUI/Themes/preload_android.raw.nuitheme");

			// The path is built from the chosen locale; for example, de_DE loads
			// DATA:Binary/Loca/loca_de_DE.bin.
			SyraLin.Localization.Localization.Load(String.Format("DATA:Binary/Loca/loca_{0}.bin", m_CurrentLoca));
			m_PreloadTracker.AddElement(null, () => SyraLin.Localization.Localization.IsReady ? 1f : 0f, 0, 1f);

			IntroUI.PreloadElements(m_PreloadTracker);

			m_PreloadTracker.AddElement(null, () => m_UIRenderer.GetFontLoadProgress(), 2, 1f);

			if (m_UseBrushSheet)
			{
				// The lambda captures this flag, and it becomes true only when the brush sheet
				// loads successfully, so a failed load keeps this tracker element at 0.
				bool loaded = false;
				m_UIRenderer.LoadBrushSheet("DATA:ui_preload/sheet/ui.brushsheet", delegate(bool _success)
				{
					if (_success)
					{
						loaded = true;
					}
				}, "DATA:");
				m_PreloadTracker.AddElement(null, () => loaded ? 1f : 0f, 0, 1f);
			}

			m_PreloadTracker.AddElement(null, () => m_Device.PipelinesReady ? 1f : 0f, 3, 1f);
		}

		/// <summary>
		/// Loads each font and adds it as a fallback in list order. Under Version.UseOldVersion the
		/// list lacks the two NotoNaskh files.
		/// </summary>
		private void LoadFallbackFonts()
		{
			if (Version.UseOldVersion)
			{
				LoadFallbackFontsOld();
				return;
			}

			string[] fallbackFonts = new string[] {
				"DroidNaskh-Regular.ttf", "NotoNaskh-Regular.ttf", "DroidNaskhUI-Regular.ttf", "NotoNaskhUI-Regular.ttf",
				"DroidSansEthiopic-Regular.ttf", "DroidSansHebrew-Regular.ttf", "NotoSansThai-Regular.ttf", "NotoSansThaiUI-Regular.ttf",
				"DroidSansArmenian.ttf", "DroidSansGeorgian.ttf", "NotoSansDevanagari-Regular.ttf", "NotoSansDevanagariUI-Regular.ttf",
				"NotoSansTamil-Regular.ttf", "NotoSansTamilUI-Regular.ttf", "NotoSansMalayalam-Regular.ttf", "NotoSansMalayalamUI-Regular.ttf",
				"NotoSansBengali-Regular.ttf", "NotoSansBengaliUI-Regular.ttf", "NotoSansTelugu-Regular.ttf", "NotoSansTeluguUI-Regular.ttf",
				"NotoSansKannada-Regular.ttf", "NotoSansKannadaUI-Regular.ttf", "NotoSansKhmer-Regular.ttf", "NotoSansKhmerUI-Regular.ttf",
				"NotoSansLao-Regular.ttf", "NotoSansLaoUI-Regular.ttf", "NanumGothic.ttf", "Padauk-book.ttf",
				"NotoSansSymbols-Regular.ttf", "DroidSansFallback.ttf", "MTLmr3m.ttf"
			};

			foreach (string font in fallbackFonts)
			{
				m_UIRenderer.LoadSystemFont(font, null);
				m_UIRenderer.AddFallbackFont(true, font);
			}
		}

		private void LoadFallbackFontsOld()
		{
			string[] fallbackFonts = new string[] {
				"DroidNaskh-Regular.ttf", "DroidNaskhUI-Regular.ttf",
				"DroidSansEthiopic-Regular.ttf", "DroidSansHebrew-Regular.ttf", "NotoSansThai-Regular.ttf", "NotoSansThaiUI-Regular.ttf",
				"DroidSansArmenian.ttf", "DroidSansGeorgian.ttf", "NotoSansDevanagari-Regular.ttf", "NotoSansDevanagariUI-Regular.ttf",
				"NotoSansTamil-Regular.ttf", "NotoSansTamilUI-Regular.ttf", "NotoSansMalayalam-Regular.ttf", "NotoSansMalayalamUI-Regular.ttf",
				"NotoSansBengali-Regular.ttf", "NotoSansBengaliUI-Regular.ttf", "NotoSansTelugu-Regular.ttf", "NotoSansTeluguUI-Regular.ttf",
				"NotoSansKannada-Regular.ttf", "NotoSansKannadaUI-Regular.ttf", "NotoSansKhmer-Regular.ttf", "NotoSansKhmerUI-Regular.ttf",
				"NotoSansLao-Regular.ttf", "NotoSansLaoUI-Regular.ttf", "NanumGothic.ttf", "Padauk-book.ttf",
				"NotoSansSymbols-Regular.ttf", "DroidSansFallback.ttf", "MTLmr3m.ttf"
			};

			foreach (string font in fallbackFonts)
			{
				m_UIRenderer.LoadSystemFont(font, null);
				m_UIRenderer.AddFallbackFont(true, font);
			}
		}

		/// <summary>
		/// Second stage, entered once: a phase at or past GameElements returns immediately. A fresh
		/// tracker collects the base sound banks, in-game themes, localisation, UI preloads, world
		/// map, master data, messenger, profanity filter and brush sheet. Because m_SoundManager
		/// and m_Messenger are used directly, this may run only after InitAudio and
		/// BeforeFirstFrame.
		/// </summary>
		internal void PreloadGameElements()
		{
			if (m_PreloadPhase >= PreloadPhase.GameElements)
			{
				return;
			}

			m_PreloadPhase = PreloadPhase.GameElements;
			m_PreloadTracker = new PreloadTracker();

			List<SyraLin.Sound.Identifier> banks = new List<SyraLin.Sound.Identifier>()
			{
				AudioBanks.Master,
				AudioBanks.Strings,
				AudioBanks.Package1MusicIntro,
				AudioBanks.Package1Sfx
			};
			// OnSoundBanksLoaded runs when these four banks finish; it sets up music and channel
			// volumes.
			m_SoundManager.PreloadBanks(banks, m_PreloadTracker, OnSoundBanksLoaded, 0);

			m_GenericThemeTemplate = new ThemeTemplate(m_PreloadTracker, "GUI/Themes", "DATA:GUI/Themes/generic.raw.nuitheme");
			m_MasterDataThemeTemplate = new ThemeTemplate(m_PreloadTracker, "GUI/Themes", "DATA:GUI/Themes/MasterData.raw.nuitheme");
			m_PlatformThemeTemplate = new ThemeTemplate(m_PreloadTracker, "GUI/Themes", "DATA:GUI/Themes/android.raw.nuitheme");

			// Localisation is requested again so this stage's tracker also waits for it, using the
			// same locale file as the first stage.
			SyraLin.Localization.Localization.Load(String.Format("DATA:Binary/Loca/loca_{0}.bin", m_CurrentLoca));
			m_PreloadTracker.AddElement(null, () => SyraLin.Localization.Localization.IsReady ? 1f : 0f, 0, 1f);

			LoadingOverlayWindow.PreloadElements(m_PreloadTracker);
			TransitionWindow.PreloadElements(m_PreloadTracker);
			MainUI.PreloadElements(m_PreloadTracker);
			RegionUI.PreloadElements(m_PreloadTracker);
			BaseUI.PreloadElements(m_PreloadTracker);
			CombatUI.PreloadElements(m_PreloadTracker);
			NewsUI.PreloadElements(m_PreloadTracker);

			m_PreloadTracker.AddElement(null, () => m_UIRenderer.GetFontLoadProgress(), 2, 1f);

			DataManager.StaticWorldMap.Load("DATA:Binary/USA150.bin");
			DataManager.StaticWorldMap.LoadExtended("DATA:Binary/USAExt.bin");
			m_PreloadTracker.AddElement(null, () => DataManager.StaticWorldMap.Loaded ? 1f : 0f, 0, 1f);

			DataManager.LoadMasterData("DATA:Binary/MasterData.bin");
			m_PreloadTracker.AddElement(null, () => DataManager.MasterDataLoaded ? 1f : 0f, 0, 1f);

			m_Messenger.PreloadElements(m_PreloadTracker);

			ClientProfanityFilter.Initialize();
			m_PreloadTracker.AddElement(null, () => ClientProfanityFilter.Initialized ? 1f : 0f, 3, 1f);

			if (m_UseBrushSheet)
			{
				bool loaded = false;
				m_UIRenderer.LoadBrushSheet("DATA:UI/sheet/ui.brushsheet", delegate(bool _success)
				{
					if (_success)
					{
						loaded = true;
					}
				}, "DATA:");
				m_PreloadTracker.AddElement(null, () => loaded ? 1f : 0f, 0, 1f);
			}
		}

		/// <summary>
		/// Marks base audio loaded, creates the music handler and applies saved options. Effects
		/// are muted when their option reads "off". Volumes stored as 0 to 100 are scaled to 0 to
		/// 1, so 75 becomes 0.75. Combat effects start silent.
		/// </summary>
		private void OnSoundBanksLoaded()
		{
			m_AudioLoadState |= AudioLoadState.BaseAudioLoaded;

			MusicHandler = new BackgroundMusicHandler();
			UpdateMusicMute();

			AudioChannels.Sfx.Mute = String.Equals(ConfigManager.GetValue<String>(OptionsWindow.EConfigGroups.Sound.ToString(), OptionsWindow.EConfigSoundEntries.SoundEffects.ToString(), "on"), "off");
			AudioChannels.Music.Volume = ConfigManager.GetValue<int>(OptionsWindow.EConfigGroups.Sound.ToString(), OptionsWindow.EConfigSoundEntries.MusicVolume.ToString(), 100) / 100f;
			AudioChannels.Sfx.Volume = ConfigManager.GetValue<int>(OptionsWindow.EConfigGroups.Sound.ToString(), OptionsWindow.EConfigSoundEntries.SoundEffectsVolume.ToString(), 100) / 100f;
			AudioChannels.SfxCombat.Volume = 0f;

			// The music theme follows the current view: the intro uses Intro, or News while the
			// intro's news window is open; Base uses Base; every other view uses Region.
			if (CurrentViewType == EViewType.Intro)
			{
				if (IntroView.UI.NewsWindow != null && IntroView.UI.NewsWindow.IsOpen)
				{
					MusicHandler.ViewType = BackgroundMusicHandler.EViewType.News;
				}
				else
				{
					MusicHandler.ViewType = BackgroundMusicHandler.EViewType.Intro;
				}
			}
			else if (CurrentViewType == EViewType.Base)
			{
				MusicHandler.ViewType = BackgroundMusicHandler.EViewType.Base;
			}
			else
			{
				MusicHandler.ViewType = BackgroundMusicHandler.EViewType.Region;
			}

			m_SoundThemeTemplate.LoadSounds();
		}

		/// <summary>
		/// True when the sound engine is not initialised. Otherwise only two states pass: base
		/// audio alone, or base audio with extended audio both needed and loaded. Base plus needed
		/// but not yet loaded yields false, and so does the initial empty state.
		/// </summary>
		public bool IsAudioReady
		{
			get
			{
				if (!SyraLin.Sound.Manager.Instance.IsInitialized)
				{
					return true;
				}
				if (m_AudioLoadState == AudioLoadState.BaseAudioLoaded)
				{
					return true;
				}
				if (m_AudioLoadState == (AudioLoadState.BaseAudioLoaded | AudioLoadState.ExtendedAudioNeeded | AudioLoadState.ExtendedAudioLoaded))
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns 0 before the game stage begins, the tracker's progress while it runs, and 1 once
		/// SwitchToGame drops the tracker. EndInit also nulls the tracker but leaves the phase
		/// below GameElements, so the result is 0 at that point.
		/// </summary>
		public float GetGamePreloadProgress()
		{
			if (m_PreloadPhase < PreloadPhase.GameElements)
			{
				return 0f;
			}
			if (m_PreloadTracker != null)
			{
				return m_PreloadTracker.GetProgress();
			}
			return 1f;
		}

		/// <summary>
		/// Looks for a pak stored as an app asset. A zero-length descriptor means there is none and
		/// returns null. Otherwise it returns the APK path together with the asset's offset and
		/// length, so the pak can be read in place.
		/// </summary>
		private string GetEmbededPak(out int offset, out int size)
		{
			offset = 0;
			size = 0;

			Android.Content.Res.AssetFileDescriptor descriptor = MainActivity.Assets.OpenFd("embeded.pak");
			if (descriptor.Length == 0)
			{
				return null;
			}

			offset = (int)descriptor.StartOffset;
			size = (int)descriptor.Length;
			return MainActivity.PackageResourcePath;
		}

		/// <summary>
		/// Polled during init. It ticks onboarding status, sound and the UI renderer, then reports
		/// first-stage preload progress. After a device reset it blends UI reset at 25% with
		/// resource reload at 75%: 1.0 and 0.6 give 0.25 + 0.45 = 0.7. It clears the reset flag
		/// once the sum reaches 1; otherwise it reports 1.
		/// </summary>
		public override float GetInitProgress()
		{
			DataManager.UpdateOnboardStatus();

			if (m_SoundManager != null)
			{
				m_SoundManager.Update(0f);
			}
			m_UIRenderer.Update();

			if (m_PreloadPhase == PreloadPhase.Elements && m_PreloadTracker != null)
			{
				return m_PreloadTracker.GetProgress();
			}

			if (m_DeviceHasReseted)
			{
				float progress = 0f;
				progress += m_UIRenderer.ResetProgress() * 0.25f;
				// Pending resource updates are driven here with the same argument of 50 that
				// RenderFrame uses, so the load progress read below can advance.
				m_ResManager.ExecuteUpdates(50);
				progress += m_ResManager.GetLoadProgress() * 0.75f;
				if (progress >= 1f)
				{
					m_DeviceHasReseted = false;
				}
				return progress;
			}

			return 1f;
		}

		/// <summary>
		/// Leaves the first stage, initialises the number and time helpers, and sets up pak
		/// storage. A pak folder under the app's external files dir is required, and its absence
		/// throws. The expansion folder under external storage is registered when available. A
		/// forced, blocking full collection follows.
		/// </summary>
		public override void EndInit()
		{
			m_PreloadPhase = PreloadPhase.EndInit;
			m_PreloadTracker = null;

			Frontend.UI.Util.Numbers.Init();
			Frontend.UI.Util.Time.Init();

			string notificationTitle = SyraLin.Localization.Localization.Translate("AndroidDownloadNotificationTitle");
			string notificationDescription = SyraLin.Localization.Localization.Translate("AndroidDownloadNotificationDescription");

			Java.IO.File dir = MainActivity.GetExternalFilesDir(null);
			if (dir != null)
			{
				PakManager.SetPakFolder(System.IO.Path.Combine(dir.AbsolutePath, "pak"));
			}
			else
			{
				throw new Exception("No folder for pak files");
			}

			dir = Android.OS.Environment.ExternalStorageDirectory;
			if (dir != null)
			{
				PakManager.AddInternalFiles(System.IO.Path.Combine(dir.AbsolutePath, "Android", "obb", MainActivity.PackageName));
			}

			SyraLin.Network.DownloadManager2.SetNotificationText(notificationTitle, notificationDescription);

			DataManager.InitPlacements();

			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
		}

		public void SetLowMemory()
		{
			m_LowMemory = true;
		}

		/// <summary>
		/// Creates the sound manager in game mode. PreloadGameElements and RenderFrame call it
		/// without a null check, so it must exist before they run.
		/// </summary>
		public override void InitAudio()
		{
			m_SoundManager = SyraLin.Sound.Manager.Init(SyraLin.Sound.Manager.EEngineMode.Game);
		}
		#endregion

		#region IAP
		/// <summary>
		/// Subscribes to inventory changes and immediately processes the items already in the
		/// inventory.
		/// </summary>
		private void StartIAP()
		{
			IAPManager.OnInventoryChanged += HandleIAPInventory;
			HandleIAPInventory();
		}

		/// <summary>
		/// Submits each item that is ready to consume to the game server once. Items without an id
		/// are skipped, and an id already in flight is not resent. Nothing is sent while there is
		/// no game-state channel, so the item waits for a later call such as GameResume. Failed
		/// items are finished whether or not they were ever submitted.
		/// </summary>
		internal void HandleIAPInventory()
		{
			if (Version.UseOldVersion)
			{
				HandleIAPInventoryOld();
				return;
			}

			foreach (IInventoryItem item in IAPManager.Inventory)
			{
				if (item.IsReadyToConsume)
				{
					IInventoryItem purchasedItem = item;
					string id = item.Id;
					if (id == null)
					{
						continue;
					}

					if (!m_ActiveIAPItems.ContainsKey(id) && DataManager.GameStateChannel != null)
					{
						m_ActiveIAPItems.Add(id, item);
						// The completion lambda carries the item and id, so OnIAPTransactionEnded
						// can match the result to the tracked entry.
						DataManager.GameStateChannel.BeginIAPTransaction(item.ItemId, item.Receipt, (IAsyncResult _result) => OnIAPTransactionEnded(_result, purchasedItem, id), null);
					}
				}

				if (item.HasFailed)
				{
					item.Finish();
				}
			}
		}

		internal void HandleIAPInventoryOld()
		{
			foreach (IInventoryItem item in IAPManager.Inventory)
			{
				if (item.IsReadyToConsume)
				{
					IInventoryItem purchasedItem = item;
					string id = item.Id;

					if (!m_ActiveIAPItems.ContainsKey(id) && DataManager.GameStateChannel != null)
					{
						m_ActiveIAPItems.Add(id, item);
						DataManager.GameStateChannel.BeginIAPTransaction(item.ItemId, item.Receipt, (IAsyncResult _result) => OnIAPTransactionEnded(_result, purchasedItem, id), null);
					}
				}

				if (item.HasFailed)
				{
					item.Finish();
				}
			}
		}

		/// <summary>
		/// Completes a server transaction. If the id is no longer tracked, for instance because a
		/// connection change cleared the map, nothing is consumed and the item stays for a later
		/// HandleIAPInventory. On success the item is consumed, the shop is told and revenue is
		/// tracked; otherwise the shop receives the error code. The id is removed in both cases.
		/// </summary>
		private void OnIAPTransactionEnded(IAsyncResult _result, IInventoryItem _purchasedItem, string _id)
		{
			if (Version.UseOldVersion)
			{
				OnIAPTransactionEndedOld(_result, _purchasedItem, _id);
				return;
			}

			if (DataManager.GameStateChannel == null)
			{
				throw new Exception("No DataManager.GameStateChannel");
			}

			// The raw result is cast to the simulation error code; only Success counts as a
			// completed purchase.
			Sim.ESimulationErrorCode errorCode = (Sim.ESimulationErrorCode)DataManager.GameStateChannel.EndIAPTransaction(_result);

			IInventoryItem activeItem;
			if (m_ActiveIAPItems.TryGetValue(_id, out activeItem))
			{
				if (activeItem == null)
				{
					throw new Exception("No item");
				}
				if (m_ClientPremiumCurrencyShop == null)
				{
					throw new Exception("No currencyshop");
				}

				if (errorCode == Sim.ESimulationErrorCode.Success)
				{
					activeItem.Consume();
					m_ClientPremiumCurrencyShop.OnShopItemWasConsumed(activeItem.ItemId);

					string currencyCode = _purchasedItem.CurrencyCode;
					// Beldarex purchase tracking is skipped on the preprod server. Without a
					// currency code the price is reported as 0.
					if (!DataManager.IsPreprodServer)
					{
						if (!String.IsNullOrEmpty(currencyCode))
						{
							SyraLin.Tracking.Beldarex.TrackPurchase(_purchasedItem.ItemId, _purchasedItem.CurrencyCode, _purchasedItem.Price, null);
						}
						else
						{
							SyraLin.Tracking.Beldarex.TrackPurchase(_purchasedItem.ItemId, null, 0d, null);
						}
					}

					string revenueEventToken = "ADJUST_REVENUE_EVENT_TOKEN";
					if (!String.IsNullOrEmpty(revenueEventToken))
					{
						SyraLin.Tracking.Adjust.TrackRevenue(revenueEventToken, _purchasedItem.Price, _purchasedItem.CurrencyCode);
					}
				}
				else
				{
					m_ClientPremiumCurrencyShop.OnShopItemTransactionFailed(activeItem.ItemId, errorCode);
				}

				m_ActiveIAPItems.Remove(_id);
			}
		}

		/// <summary>
		/// Same completion flow, except that purchase tracking is sent on every server, including
		/// preprod.
		/// </summary>
		private void OnIAPTransactionEndedOld(IAsyncResult _result, IInventoryItem _purchasedItem, string _id)
		{
			if (DataManager.GameStateChannel == null)
			{
				throw new Exception("No DataManager.GameStateChannel");
			}

			Sim.ESimulationErrorCode errorCode = (Sim.ESimulationErrorCode)DataManager.GameStateChannel.EndIAPTransaction(_result);

			IInventoryItem activeItem;
			if (m_ActiveIAPItems.TryGetValue(_id, out activeItem))
			{
				if (activeItem == null)
				{
					throw new Exception("No item");
				}
				if (m_ClientPremiumCurrencyShop == null)
				{
					throw new Exception("No currencyshop");
				}

				if (errorCode == Sim.ESimulationErrorCode.Success)
				{
					activeItem.Consume();
					m_ClientPremiumCurrencyShop.OnShopItemWasConsumed(activeItem.ItemId);

					string currencyCode = _purchasedItem.CurrencyCode;
					if (!String.IsNullOrEmpty(currencyCode))
					{
						SyraLin.Tracking.Beldarex.TrackPurchase(_purchasedItem.ItemId, _purchasedItem.CurrencyCode, _purchasedItem.Price, null);
					}
					else
					{
						SyraLin.Tracking.Beldarex.TrackPurchase(_purchasedItem.ItemId, null, 0d, null);
					}

					string revenueEventToken = "ADJUST_REVENUE_EVENT_TOKEN";
					if (!String.IsNullOrEmpty(revenueEventToken))
					{
						SyraLin.Tracking.Adjust.TrackRevenue(revenueEventToken, _purchasedItem.Price, _purchasedItem.CurrencyCode);
					}
				}
				else
				{
					m_ClientPremiumCurrencyShop.OnShopItemTransactionFailed(activeItem.ItemId, errorCode);
				}

				m_ActiveIAPItems.Remove(_id);
			}
		}
		#endregion

		#region Pause & Resume
		/// <summary>
		/// Flags low memory so the next rendered frame purges resources. It marks the app paused,
		/// so Navigate stores targets without running them, and runs the view, audio and data pause
		/// on the app thread.
		/// </summary>
		public override void Pause()
		{
			SetLowMemory();
			m_Paused = true;
			base.Pause();
			DataManager.PreparePause();
			ExecuteOnAppThread(() => { GamePause(); }, true);
		}

		internal void GamePause()
		{
			if (m_CurrentView != null)
			{
				m_CurrentView.Pause();
			}
			AudioPause();
			DataManager.Pause();
		}

		public override void Resume()
		{
			base.Resume();
			ExecuteOnAppThread(() => { GameResume(); }, false);
		}

		/// <summary>
		/// Resets placements, records a user action, and resumes data, view and audio. It retries
		/// pending IAP items and, when connected, runs a stored navigation target unless the
		/// current view is the intro or none.
		/// </summary>
		internal void GameResume()
		{
			DataManager.ResetPlacements();
			InputManager.RegisterUserAction();
			DataManager.Resume();
			m_Paused = false;

			if (m_CurrentView != null)
			{
				m_CurrentView.Resume();
				// Refreshes the unread badge from the messenger's current count.
				OnMessengerUnreadMessagecountChanged();
			}

			AudioResume();
			HandleIAPInventory();

			if (DataManager.IsConnected)
			{
				switch (m_CurrentViewType)
				{
					case EViewType.None:
					case EViewType.Intro:
						break;
					default:
						ExecuteNavigation();
						break;
				}
			}
		}

		/// <summary>
		/// A failed background data tick sends the app back to the intro view and reports false.
		/// </summary>
		public override bool BackgroundTick(bool _force)
		{
			bool result = false;
			if (DataManager.BackgroundTick(_force))
			{
				result = true;
			}

			if (!result)
			{
				SwitchToView(EViewType.Intro);
			}
			return result;
		}
		#endregion

		#region Views & Rendering
		/// <summary>
		/// Requests a view change through the transition window. A deferred story event reroutes
		/// the request to News with its first clip, keeping the original target and parameter
		/// inside the news parameter. The request is dropped when the current view cannot close, a
		/// non-intro view has no own player, the target slot is empty, or the same type is already
		/// shown with a parameter equal by ==. While a transition runs, only its target is changed.
		/// </summary>
		public void SwitchToView(EViewType _type, ViewParameter _viewActivationParameter = null, Action _callbackOnOpened = null, Action _callbackOnFinished = null)
		{
			if (StoryEventManager != null && StoryEventManager.DeferredStoryEvent != null && _type != EViewType.Intro)
			{
				_viewActivationParameter = new NewsViewParameter(StoryEventManager.DeferredStoryEvent.NewsClips[0], _type, _viewActivationParameter);
				_type = EViewType.News;
				StoryEventManager.DeferredStoryEvent = null;
			}

			if (m_CurrentView != null && !m_CurrentView.CanClose)
			{
				return;
			}

			if (_type != EViewType.Intro && DataManager.OwnPlayer == null)
			{
				return;
			}

			if (m_Views[(int)_type] == null)
			{
				return;
			}

			// Retargets the running transition; leaving for any view other than the intro also
			// closes the intro's system message.
			if (m_TransitionWindow != null && m_TransitionWindow.IsOpen)
			{
				if (m_TransitionWindow.CurrentTarget != _type)
				{
					m_TransitionWindow.ChangeTarget(m_Views[(int)_type], _type, _viewActivationParameter);
					if (_type != EViewType.Intro)
					{
						IntroView.UI.CloseSystemMessage();
					}
				}
				return;
			}

			if (m_CurrentViewType == _type && m_CurrentView.Parameter == _viewActivationParameter)
			{
				return;
			}

			if (BeforeViewChanged != null)
			{
				BeforeViewChanged();
			}

			// Input and achievement UI updates stay off until the completion callback binds the
			// new view to its renderer.
			InputEventsEnabled = false;
			Achievements.AchievementController.Instance.IgnoreUIUpdates = true;

			// The callback runs when the transition finishes; _callbackOnOpened is passed through
			// for the transition window to call.
			m_TransitionWindow.Open(m_CurrentView, m_Views[(int)_type], _viewActivationParameter, _type, (EViewType newType) =>
			{
				Achievements.AchievementController.Instance.IgnoreUIUpdates = false;

				m_CurrentViewType = newType;
				m_CurrentView = m_Views[(int)newType];

				if (m_CurrentView != null)
				{
					// The renderer is chosen by the view's RenderMode: scene slot 0 gets the
					// view's scene, camera slot 0 the main camera and camera slot 1 the shadow
					// camera.
					m_Renderer[(int)m_CurrentView.RenderMode].SetScene(0, m_CurrentView.Scene);
					m_Renderer[(int)m_CurrentView.RenderMode].SetCamera(0, m_CurrentView.Camera);
					m_Renderer[(int)m_CurrentView.RenderMode].SetCamera(1, m_CurrentView.ShadowCamera);
					Achievements.AchievementController.Instance.UpdateCurrentAchievement(false);
				}

				// Forces an immediate UI tick on the new view's next frame.
				m_LastUITick = float.MinValue;
				InputEventsEnabled = true;
				UpdateCanEnterEnergySaveMode();

				if (ViewChanged != null)
				{
					ViewChanged(this, new EventArgs());
				}

				if (_callbackOnFinished != null)
				{
					_callbackOnFinished();
				}
			}, _callbackOnOpened);
		}

		/// <summary>
		/// Finishes the setup that needs the swap chain: mip skipping, texture compression and pak
		/// packages, audio pak choice, renderers and post effects, DPI, pregame themes and root
		/// window size. It then creates the screen manager, the intro view, the main UI and the
		/// messenger. It ends by activating the intro view directly, without a transition, and
		/// reporting the hardware.
		/// </summary>
		public override void BeforeFirstFrame(ISwapChain _swapChain)
		{
			m_SwapChain = _swapChain;
			System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;

			// An explicit vis/skipmipmaps value of 0 or more wins. Otherwise screens whose longer
			// side is at most 1920 skip at least one level: 1920x1080 gives max(1920, 1080) =
			// 1920, so one level is skipped.
			int skipMipmaps = ConfigManager.GetValue<int>("vis", "skipmipmaps", -1);
			if (skipMipmaps >= 0)
			{
				m_SkipTextureMipmaps = skipMipmaps;
			}
			else
			{
				float r = Math.Max(_swapChain.Width, _swapChain.Height);
				if (r <= 1920)
				{
					m_SkipTextureMipmaps = Math.Max(1, m_SkipTextureMipmaps);
				}
			}

			m_ResManager.SkipTextureMipmaps = m_SkipTextureMipmaps;
			m_ResManager.RegisterTexture("@Backbuffer", _swapChain.BackBufferTexture);
			m_ResManager.RegisterTexture("@Depthbuffer", _swapChain.DepthStencilTexture);

			string[] compressions = new string[] { "pvr1", "etc1", "dxt" };
			string compression = null;
			// Each supported format overwrites the choice, so the last supported entry in pvr1,
			// etc1, dxt order is used; a device supporting pvr1 and etc1 gets etc1.
			foreach (string candidate in compressions)
			{
				if (m_Device.IsCompressionSupported(candidate.ToUpper()))
				{
					compression = candidate;
				}
			}

			if (compression == null)
			{
				throw new Exception("Unsupported Hardware no Tex compression");
			}

			// With mips skipped, only the _sd packages are registered. Otherwise the full packages
			// are active, with their _sd names passed as the fourth argument, and the _sd packages
			// are registered as passive.
			if (m_SkipTextureMipmaps > 0)
			{
				compression += "_sd";
				m_MainPakPackage = compression;
				m_ExtensionPakPackage = "ext_" + compression;
				PakManager.AddPackage(m_MainPakPackage, 1, PakManager.PakPackage.State.Active, null);
				PakManager.AddPackage(m_ExtensionPakPackage, 1, PakManager.PakPackage.State.Preload, null);
			}
			else
			{
				m_MainPakPackage = compression;
				m_ExtensionPakPackage = "ext_" + compression;
				PakManager.AddPackage(m_MainPakPackage, 1, PakManager.PakPackage.State.Active, m_MainPakPackage + "_sd");
				PakManager.AddPackage(m_ExtensionPakPackage, 1, PakManager.PakPackage.State.Preload, m_ExtensionPakPackage + "_sd");
				PakManager.AddPackage(m_MainPakPackage + "_sd", 1, PakManager.PakPackage.State.Passiv, null);
				PakManager.AddPackage(m_ExtensionPakPackage + "_sd", 1, PakManager.PakPackage.State.Passiv, null);
			}

			// Above 0.5 GB the HD audio pak is preloaded and the SD one kept passive; at or below
			// it, the reverse.
			m_UseHDAudioPak = SystemConfiguration.PhysicalMemorySize > 536870912; // 0.5 GB
			PakManager.AddPackage("mobile_audio_sd", 1, m_UseHDAudioPak ? PakManager.PakPackage.State.Passiv : PakManager.PakPackage.State.Preload, null);
			PakManager.AddPackage("mobile_audio_hd", 1, m_UseHDAudioPak ? PakManager.PakPackage.State.Preload : PakManager.PakPackage.State.Passiv, null);

			// Applies the own player's extended-asset need before pak updates start.
			UpdatePakState();
			PakManager.StartUpdatePaks(DataManager.PakUpdatesNeedHiddenAssets);

			// Renderer 0 targets the backbuffer, clears it to opaque black and draws node list 0.
			SyraLin.Render.Renderer renderer = new SyraLin.Render.Renderer(_swapChain.Device, 1, 2, 1);
			renderer.ConfigNodeList(0, 0, 0);
			renderer.AddStep(new SetTargetStep(m_ResManager, "@Backbuffer", 0, 0));
			renderer.AddStep(new SetDepthStencilStep(m_ResManager, "@Depthbuffer", 0));
			renderer.AddStep(new ClearStep(new Vector4(0f, 0f, 0f, 1f), 1f, -1));
			renderer.AddStep(new SelectNodeListStep(0));
			renderer.AddStep(new DrawAllStep(1));
			m_Renderer[0] = renderer;

			CreatePostFxRenderer(_swapChain);

			m_UIRenderer.SetFontResolution((uint)_swapChain.HorizontalDPI, (uint)_swapChain.VerticalDPI);
			m_NUIManager.HorizontalDPI = _swapChain.HorizontalDPI;
			m_NUIManager.VerticalDPI = _swapChain.VerticalDPI;
			m_NUIManager.DeviceWidth = _swapChain.Width;
			m_NUIManager.DeviceHeight = _swapChain.Height;

			m_SoundThemeTemplate.Apply();
			m_PregameThemeTemplate.Apply();
			if (m_PlatformPregameThemeTemplate != null)
			{
				m_PlatformPregameThemeTemplate.Apply();
			}

			// The root window fills the screen and is translated by half its size; 1280x720 gives
			// a translation of 640,360. RenderFrame repeats this on every resize.
			m_RootWindow.DesiredWidth = new Measure() { Count = _swapChain.Width, Unit = Magma.NUI.Unit.Pixel };
			m_RootWindow.DesiredHeight = new Measure() { Count = _swapChain.Height, Unit = Magma.NUI.Unit.Pixel };
			m_RootWindow.TranslationX = new Measure() { Count = _swapChain.Width * 0.5f, Unit = Magma.NUI.Unit.Pixel };
			m_RootWindow.TranslationY = new Measure() { Count = _swapChain.Height * 0.5f, Unit = Magma.NUI.Unit.Pixel };

			ViewportWidth = _swapChain.Width;
			ViewportHeight = _swapChain.Height;
			UIViewPort = new BoundingRect(new Vector2(0f, 0f), new Vector2(ViewportWidth, ViewportHeight));

			m_UIScreenManager = new Frontend.UI.UIScreenManager(ViewportWidth, ViewportHeight);
			// The screen manager reads restricted areas from this instance through
			// IUIScreenRestrictionProvider.
			m_UIScreenManager.RegisterProvider(this);

			IntroView = new View.IntroView(m_Device, m_ResManager);
			m_Views[(int)EViewType.Intro] = IntroView;

			m_MainUI = new MainUI();

			#region Messenger
			m_Messenger = new MessengerFrontend.MessengerWindow();
			m_Messenger.LinkClicked += OnMessengerLinkClicked;
			m_Messenger.PlayerClicked += OnMessengerPlayerClicked;
			m_Messenger.UnreadMessageCountChanged += OnMessengerUnreadMessagecountChanged;
			m_Messenger.PlayerConfigSet += OnMessengerPlayerConfigChanged;
			m_Messenger.IsOpenChanged += OnMessengerIsOpenChanged;
			m_Messenger.LocalConfigSet += OnMessengerLocalConfigChanged;
			m_Messenger.AllianceJoinCreateButtonClicked += OnMessengerJoinCreateAllianceClicked;
			m_Messenger.WindowRectChanged += OnMessengerWindowRectChanged;
			m_Messenger.WindowButtonRectChanged += OnMessengerWindowButtonRectChanged;
			m_Messenger.MessageSend += OnMessengerMessageSend;
			m_Messenger.MessageReceived += OnMessengerMessageReceived;
			#endregion

			m_NUIManager.LayoutForceFullUpdate();

			// The intro is bound directly without a transition, because SwitchToGame creates the
			// transition window later.
			m_CurrentViewType = EViewType.Intro;
			m_CurrentView = IntroView;
			m_Renderer[(int)m_CurrentView.RenderMode].SetScene(0, m_CurrentView.Scene);
			m_Renderer[(int)m_CurrentView.RenderMode].SetCamera(0, m_CurrentView.Camera);
			m_Renderer[(int)m_CurrentView.RenderMode].SetCamera(1, m_CurrentView.ShadowCamera);
			m_CurrentView.Activate(null);

			m_LastUITick = float.MinValue;
			InputEventsEnabled = true;
			UpdateMusicMute();

			// Scaled down means the swap chain is smaller than the physical screen in either
			// dimension.
			bool isScaledDown = m_SwapChain.Width < SystemConfiguration.ScreenSize.X || m_SwapChain.Height < SystemConfiguration.ScreenSize.Y;
			UserTracking.ReportHardware(isScaledDown, m_Device);
		}

		/// <summary>
		/// RenderFrame calls this once per second. It keeps the main package active and sets the
		/// extension package active or preload, depending on whether the own player needs extended
		/// assets. When neither state changed and music is fully loaded, it stops. Otherwise it
		/// rechecks paks in full and falls back to the intro view when they are not ready.
		/// </summary>
		private void UpdatePakState()
		{
			bool needExtendedAssets = false;
			GameState.IPlayer ownPlayer = DataManager.OwnPlayer;
			if (ownPlayer != null)
			{
				needExtendedAssets = ownPlayer.NeedExtendedAssets();
			}

			bool changed = false;
			if (PakManager.UpdatePackage(m_MainPakPackage, 1, PakManager.PakPackage.State.Active))
			{
				changed = true;
			}
			if (PakManager.UpdatePackage(m_ExtensionPakPackage, 1, needExtendedAssets ? PakManager.PakPackage.State.Active : PakManager.PakPackage.State.Preload))
			{
				changed = true;
			}

			if (!changed && m_MusicLoaded)
			{
				return;
			}

			if (!CheckGamePakLoaded(false))
			{
				SwitchToView(EViewType.Intro);
			}
		}

		/// <summary>
		/// Rebuilds the size-dependent buffers and renderers 1 and 2 for the swap chain, disposing
		/// the previous buffers first; RenderFrame calls it on every resize. Depth, colour and
		/// quarter-size downfilter buffers exist only with post effects, while the half-size shadow
		/// buffer is always created. At 1920x1080 the downfilter buffer is 480x270 and the shadow
		/// buffer 960x540. The current view is rebound at the end because the renderers are new
		/// objects.
		/// </summary>
		private void CreatePostFxRenderer(ISwapChain _swapChain)
		{
			if (m_PostFXDownFilterBuffer != null)
			{
				m_PostFXDownFilterBuffer.Dispose();
				m_PostFXDownFilterBuffer = null;
			}
			if (m_PostFXBackbuffer != null)
			{
				m_PostFXBackbuffer.Dispose();
				m_PostFXBackbuffer = null;
			}
			if (m_PostFXDepthBuffer != null)
			{
				m_PostFXDepthBuffer.Dispose();
				m_PostFXDepthBuffer = null;
			}
			if (m_ShadowBuffer != null)
			{
				m_ShadowBuffer.Dispose();
				m_ShadowBuffer = null;
			}

			Texture2DDescription description = new Texture2DDescription();
			description.ArraySize = 1;
			description.MipLevels = 1;
			description.CPUAccessFlags = CPUAccess.None;
			description.Height = _swapChain.Height;
			description.Width = _swapChain.Width;
			description.Usage = Usage.Default;
			description.MiscFlags = ResourceMisc.AutoReset;
			description.BindFlags = Bind.DepthStencil;
			description.Format = Format.D24UNormS8UInt;
			if (m_UsePostFx)
			{
				m_PostFXDepthBuffer = m_Device.CreateTexture2D(description);
			}

			// The same description is reused: first only the bind flags and format change for the
			// colour buffer, then only the size changes for the smaller buffers.
			description.BindFlags = Bind.ShaderResource | Bind.RenderTarget;
			description.Format = Format.R8G8B8A8_UNorm;
			if (m_UsePostFx)
			{
				m_PostFXBackbuffer = m_Device.CreateTexture2D(description);
			}

			description.Width = _swapChain.Width >> 2;
			description.Height = _swapChain.Height >> 2;
			if (m_UsePostFx)
			{
				m_PostFXDownFilterBuffer = m_Device.CreateTexture2D(description);
			}

			description.Width = _swapChain.Width >> 1;
			description.Height = _swapChain.Height >> 1;
			// The shadow buffer keeps the colour format and bind flags set above.
			m_ShadowBuffer = m_Device.CreateTexture2D(description);

			// Registers the new textures under the names the renderer steps below look up.
			RegisterGlobalBuffers();

			SyraLin.Render.Renderer renderer;
			if (m_UsePostFx)
			{
				renderer = new SyraLin.Render.Renderer(_swapChain.Device, 1, 2, 1);
				renderer.ConfigNodeList(0, 0, 0);
				renderer.AddStep(new SetTargetStep(m_ResManager, "@PostFXBackbuffer", 0, 0));
				renderer.AddStep(new SetDepthStencilStep(m_ResManager, "@PostFXDepthbuffer", 0));
				renderer.AddStep(new ViewportStep(0f, 0f, _swapChain.Width, _swapChain.Height, 0f, 1f));
				renderer.AddStep(new ClearStep(new Vector4(0f, 0f, 0f, 1f), 1f, -1));
				renderer.AddStep(new SelectNodeListStep(0));
				renderer.AddStep(new DrawAllStep(1));

				renderer.AddStep(new SetTargetStep(m_ResManager, "@PostFXDownFilterbuffer", 0, 0));
				renderer.AddStep(new SetDepthStencilStep(m_ResManager, null, 0));
				renderer.AddStep(new ViewportStep(0f, 0f, _swapChain.Width >> 2, _swapChain.Height >> 2, 0f, 1f));
				renderer.AddStep(new ClearStep(new Vector4(0f, 0f, 0f, 0f)));
				IPostDownfilter downfilter = (IPostDownfilter)m_Device.CreatePipelineConfiguration("PostDownfilter");
				downfilter.SourceMap = m_PostFXBackbuffer;
				// A sampling offset of two pixels in normalised coordinates; at 1920 width that is
				// 2/1920, about 0.00104, horizontally.
				downfilter.PixelOffset = new Vector2(2f / _swapChain.Width, 2f / _swapChain.Height);
				renderer.AddStep(new ProcessingStep(downfilter));

				renderer.AddStep(new SetTargetStep(m_ResManager, "@Backbuffer", 0, 0));
				renderer.AddStep(new SetDepthStencilStep(m_ResManager, "@Depthbuffer", 0));
				renderer.AddStep(new ViewportStep(0f, 0f, _swapChain.Width, _swapChain.Height, 0f, 1f));
				renderer.AddStep(new ClearStep(new Vector4(0f, 0f, 0f, 1f)));
				IPostComposition composition = (IPostComposition)m_Device.CreatePipelineConfiguration("PostComposition");
				composition.SourceMap = m_PostFXBackbuffer;
				composition.BlurMap = m_PostFXDownFilterBuffer;
				renderer.AddStep(new ProcessingStep(composition));
				m_Renderer[2] = renderer;
			}

			// Renderer 1: node list 0 draws into the half-size shadow buffer, then node list 1
			// draws into the backbuffer.
			renderer = new SyraLin.Render.Renderer(_swapChain.Device, 1, 2, 2);
			renderer.ConfigNodeList(0, 0, 1);
			renderer.ConfigNodeList(1, 0, 0);
			renderer.AddStep(new SelectNodeListStep(0));
			renderer.AddStep(new SetTargetStep(m_ResManager, "@Shadowbuffer", 0, 0));
			renderer.AddStep(new SetDepthStencilStep(m_ResManager, null, 0));
			renderer.AddStep(new ViewportStep(0f, 0f, _swapChain.Width >> 1, _swapChain.Height >> 1, 0f, 1f));
			renderer.AddStep(new ClearStep(new Vector4(0f, 0f, 0f, 1f)));
			renderer.AddStep(new DrawAllStep(2));
			renderer.AddStep(new SelectNodeListStep(1));
			renderer.AddStep(new SetTargetStep(m_ResManager, "@Backbuffer", 0, 0));
			renderer.AddStep(new SetDepthStencilStep(m_ResManager, "@Depthbuffer", 0));
			renderer.AddStep(new ViewportStep(0f, 0f, _swapChain.Width, _swapChain.Height, 0f, 1f));
			renderer.AddStep(new ClearStep(new Vector4(0f, 0f, 0f, 1f), 1f, -1));
			renderer.AddStep(new DrawAllStep(1));
			m_Renderer[1] = renderer;

			if (m_CurrentView != null)
			{
				m_Renderer[(int)m_CurrentView.RenderMode].SetScene(0, m_CurrentView.Scene);
				m_Renderer[(int)m_CurrentView.RenderMode].SetCamera(0, m_CurrentView.Camera);
				m_Renderer[(int)m_CurrentView.RenderMode].SetCamera(1, m_CurrentView.ShadowCamera);
			}
		}

		/// <summary>
		/// Registers the buffers under the names the renderer steps use; the post-effect names are
		/// registered only when those buffers exist. SwitchToGame calls this again after building
		/// its views.
		/// </summary>
		protected void RegisterGlobalBuffers()
		{
			if (m_UsePostFx)
			{
				m_ResManager.RegisterTexture("@PostFXDepthbuffer", m_PostFXDepthBuffer);
				m_ResManager.RegisterTexture("@PostFXBackbuffer", m_PostFXBackbuffer);
				m_ResManager.RegisterTexture("@PostFXDownFilterbuffer", m_PostFXDownFilterBuffer);
			}
			m_ResManager.RegisterTexture("@Shadowbuffer", m_ShadowBuffer);
		}

		/// <summary>
		/// Runs one frame. It handles a pending low-memory purge, updates energy saving, ticks data
		/// and the timer, and applies size or DPI changes. It updates sound, the UI renderer and
		/// input, advances the view, main UI, transition and messenger, and runs the slower UI tick
		/// once more than a second has passed. It then advances resource loading, renders the 3D
		/// scene with the view's renderer, draws the UI on top and finally runs queued actions.
		/// </summary>
		public virtual void RenderFrame(ISwapChain _swapChain, IDeviceContext _context)
		{
			if (m_LowMemory)
			{
				m_LowMemory = false;
				for (int i = 0; i < m_Views.Length; ++i)
				{
					if (m_Views[i] != null)
					{
						m_Views[i].OnLowMemory();
					}
				}
				m_ResManager.Purge();
			}

			UpdateEnergySaveMode(_swapChain);

			DataManager.Tick();
			Timer.Step();

			// Also true on the first frame and after a device reset, because the stored size is 0
			// then.
			if (_swapChain.Width != m_oldWidth || _swapChain.Height != m_oldHeight)
			{
				ViewportWidth = _swapChain.Width;
				ViewportHeight = _swapChain.Height;
				m_UIScreenManager.SetScreenSize(ViewportWidth, ViewportHeight);

				// Font resolution and labels are redone only when the DPI changes or the stored
				// size was zeroed.
				if (m_NUIManager.HorizontalDPI != _swapChain.HorizontalDPI || m_NUIManager.VerticalDPI != _swapChain.VerticalDPI || m_oldWidth == 0 || m_oldHeight == 0)
				{
					m_NUIManager.HorizontalDPI = _swapChain.HorizontalDPI;
					m_NUIManager.VerticalDPI = _swapChain.VerticalDPI;
					m_UIRenderer.SetFontResolution((uint)_swapChain.HorizontalDPI, (uint)_swapChain.VerticalDPI);
					m_NUIManager.InvalidateLabels();
				}

				m_NUIManager.DeviceWidth = _swapChain.Width;
				m_NUIManager.DeviceHeight = _swapChain.Height;

				m_RootWindow.TranslationX = new Measure() { Count = _swapChain.Width * 0.5f, Unit = Magma.NUI.Unit.Pixel };
				m_RootWindow.TranslationY = new Measure() { Count = _swapChain.Height * 0.5f, Unit = Magma.NUI.Unit.Pixel };
				m_RootWindow.DesiredWidth = new Measure() { Count = _swapChain.Width, Unit = Magma.NUI.Unit.Pixel };
				m_RootWindow.DesiredHeight = new Measure() { Count = _swapChain.Height, Unit = Magma.NUI.Unit.Pixel };
				m_NUIManager.LayoutForceFullUpdate();

				m_oldWidth = _swapChain.Width;
				m_oldHeight = _swapChain.Height;

				if (m_CurrentView != null)
				{
					m_CurrentView.OnViewportChanged(ViewportWidth, ViewportHeight);
				}

				if (this.Messenger != null)
				{
					this.Messenger.OnViewportChanged(ViewportWidth, ViewportHeight);
				}

				CreatePostFxRenderer(_swapChain);
				CalculateUIViewport();
			}

			m_SoundManager.Update(Timer.Delta);
			m_UIRenderer.Update();

			InputManager.Update();
			InputManager.DispatchAll();

			if (m_CurrentView != null)
			{
				float time = Timer.Time;

				if (m_CurrentView.IsActive)
				{
					m_CurrentView.OnNextFrame(Timer.Delta);
				}
				m_MainUI.OnNextFrame(Timer.Delta);
				if (m_TransitionWindow != null)
				{
					m_TransitionWindow.OnNextFrame(Timer.Delta);
				}
				if (m_Messenger != null)
				{
					m_Messenger.OnNextFrame(Timer.Delta);
				}

				// With the last tick at 10.2 s, a frame at 11.1 s skips, while one at 11.3 s ticks
				// and stores 11.3.
				if (time - m_LastUITick > 1f)
				{
					UpdatePakState();

					if (m_CurrentView.IsActive)
					{
						m_CurrentView.OnUIUpdateTick();
					}
					m_MainUI.OnUIUpdateTick();
					if (m_TransitionWindow != null)
					{
						m_TransitionWindow.OnUIUpdateTick();
					}
					if (m_Messenger != null)
					{
						m_Messenger.UIUpdate();
					}
					if (m_StoryManager != null)
					{
						m_StoryManager.OnUIUpdateTick();
					}

					// The warning updates only while the maintenance start lies ahead; once it
					// passes, the flag is cleared and no further warnings are shown.
					if (m_bServerMaintenanceScheduled)
					{
						DateTime now = DateTime.UtcNow;
						if (m_ServerMaintenanceDate > now)
						{
							m_MainUI.UpdateServerMaintenanceWarning(time, m_ServerMaintenanceDate, now);
						}
						else
						{
							m_bServerMaintenanceScheduled = false;
						}
					}

					m_LastUITick = time;
				}
			}

			m_ResManager.ExecuteUpdates(50);

			if (m_CurrentView != null)
			{
				m_Renderer[(int)m_CurrentView.RenderMode].UpdateFrame(_swapChain, _context);
			}

			m_UIRenderer.Begin(_swapChain.Width, _swapChain.Height);
			// With drawing disabled, the UI is neither laid out nor drawn, but Begin, End and the
			// queued 3D UI drawing still run.
			if (!SyraLin.Display.Main.DisableDraw)
			{
				m_NUIManager.Update();
				m_NUIManager.Draw();
			}
			m_UIRenderer.End();
			m_UIRenderer.DrawQueued3D();

			// The queue is copied and cleared under the lock and run outside it. An action that
			// enqueues another does not block on the lock, and the new action waits for the next
			// frame.
			if (m_ActionQueue.Count > 0)
			{
				List<Action> actions;
				lock (m_ActionQueue)
				{
					actions = m_ActionQueue.ToList();
					m_ActionQueue.Clear();
				}

				foreach (Action action in actions)
				{
					action();
				}
			}
		}
		#endregion

		#region Data Manager Event Handler
		/// <summary>
		/// Detaches the config handler from the own player first. On a disconnect the messenger
		/// slides out and the intro is shown. In-flight IAP ids are forgotten in both cases, so
		/// late transaction results for them are ignored.
		/// </summary>
		private void DataManager_OnGameServerConnectionChanged()
		{
			if (DataManager.OwnPlayer != null && DataManager.OwnPlayer.ClientConfig != null)
			{
				DataManager.OwnPlayer.ClientConfig.OnChange -= OnClientConfigChange;
			}

			if (!DataManager.IsConnected)
			{
				MainUI.SlideOutMessengerWindow();
				SwitchToView(Frontend.View.EViewType.Intro);
			}
			m_ActiveIAPItems.Clear();
		}
		#endregion

		/// <summary>
		/// A maintenance that was announced and is now cleared to MinValue shows a cancellation
		/// message. The scheduled flag is set only for a start in the future, and the main UI's
		/// check tick is reset so the warning refreshes.
		/// </summary>
		private void OnServerInfoChanged(ChangeReason _reason)
		{
			if (m_ServerMaintenanceDate > DateTime.MinValue && DataManager.World.ServerInfo.MaintenanceStartDate == DateTime.MinValue)
			{
				MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ServerMaintenanceCanceled"), "CodeWhite");
			}

			m_bServerMaintenanceScheduled = DataManager.World.ServerInfo.MaintenanceStartDate > DateTime.UtcNow;
			m_ServerMaintenanceDate = DataManager.World.ServerInfo.MaintenanceStartDate;
			m_MainUI.LastMaintenanceCheckTick = float.MinValue;
		}

		/// <summary>
		/// Enters the game after login. The first call, while the phase is GameElements, applies
		/// the in-game themes and builds the world, region, base, combat and news views, main UI,
		/// messenger, overlay, transition window, story manager, shop and inventory. It also prunes
		/// unused UI templates and moves the phase to Done. Every call then resets views and the
		/// world map, rewires own-player data, messenger settings and server info, and picks the
		/// first view. It returns true only when the own player's main base is found, the only case
		/// that starts IAP.
		/// </summary>
		public bool SwitchToGame()
		{
			if (Version.UseOldVersion)
			{
				return SwitchToGameOld();
			}


			if (m_PreloadPhase == PreloadPhase.GameElements)
			{
				m_PreloadTracker = null;
				m_PreloadPhase = PreloadPhase.Done;
				// The phase is Done from here on, which PreloadAssets requires before preloading
				// any pak.
				PreloadAssets();


				m_GenericThemeTemplate.Apply();
				m_MasterDataThemeTemplate.Apply();

				if (m_PlatformThemeTemplate != null)
					m_PlatformThemeTemplate.Apply();

				m_ResourceOverflowController = new Achievements.ResourceOverflowController();
				m_Messenger.ApplyTheme();

				this.ContinentView = new Frontend.View.ContinentView();
				this.m_Views[(int)Frontend.View.EViewType.World] = ContinentView;

				this.RegionView = new Frontend.View.RegionView(m_Device, m_ResManager);
				this.m_Views[(int)Frontend.View.EViewType.Region] = RegionView;
				this.BaseView = new Frontend.View.BaseView(m_Device, m_ResManager);
				this.m_Views[(int)Frontend.View.EViewType.Base] = BaseView;

				this.CombatView = new Frontend.View.CombatView(m_Device, m_ResManager);
				this.m_Views[(int)Frontend.View.EViewType.Combat] = CombatView;

				this.NewsView = new Frontend.View.NewsView(m_Device, m_ResManager);
				this.m_Views[(int)Frontend.View.EViewType.News] = NewsView;

				BaseView.InitUI();
				CombatView.InitUI();
				RegionView.InitUI();

				m_MainUI.Init();

				#region Messenger
				m_Messenger.Init(4 + 6, 4 + 7, 4 + 11, 4 + 15, m_oldWidth, m_oldHeight);
				#endregion

				m_LoadingOverlayWindow = new LoadingOverlayWindow(m_MainUI);
				m_LoadingOverlayWindow.Open();

				m_TransitionWindow = new TransitionWindow(m_MainUI, m_ResManager);

				BaseListenerController.Init();

				WindowTemplateCache.Clear();
				// Template nodes not named in s_UsedUITemplates are unloaded from every theme once
				// the window template cache has been emptied.
				m_PregameThemeTemplate.UnloadUnusedUITemplateNodes(s_UsedUITemplates);
				if (m_PlatformPregameThemeTemplate != null)
				{
					m_PlatformPregameThemeTemplate.UnloadUnusedUITemplateNodes(s_UsedUITemplates);
				}
				m_GenericThemeTemplate.UnloadUnusedUITemplateNodes(s_UsedUITemplates);
				if (m_PlatformThemeTemplate != null)
				{
					m_PlatformThemeTemplate.UnloadUnusedUITemplateNodes(s_UsedUITemplates);
				}
				m_SoundThemeTemplate.UnloadUnusedUITemplateNodes(s_UsedUITemplates);

				// Forced, blocking full collection after the templates are dropped.
				GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);

				Achievements.AchievementController.Instance.RegisterDataProvider(this);
				m_StoryManager = new StoryManager();

				m_NUIManager.LayoutForceFullUpdate();

				RegisterGlobalBuffers();
				PakManager.StartRemoveUnusedFiles();
				PakManager.StartMergeFiles();

                m_ClientPremiumCurrencyShop = new ClientPremiumCurrencyShop();

				m_PlayerInventory = new PlayerInventory();

			}

			BaseView.FullClean();
			RegionView.FullClean();

			Frontend.Data.DataManager.ResetWorldMap();

			OwnPlayer.Init();
			if (DataManager.User != null)
			{
				m_iPremiumCurrency = DataManager.User.Inventory.PremiumCurrency;
				// Removing before adding keeps exactly one handler however often SwitchToGame
				// runs; client config and server info below follow the same pattern.
				DataManager.User.Inventory.OnChange -= Inventory_OnChange;
				DataManager.User.Inventory.OnChange += Inventory_OnChange;
			}

			GameState.IPlayer ownPlayer = DataManager.OwnPlayer;

			if (ownPlayer.IsNewCreatedNotification)
			{

				DataManager.GameStateCommand((@async)=>{
					DataManager.GameStateChannel.BeginPlayerRemoveIsNewCreatedNotification(@async, null);
				},
					(@async)=>{
					DataManager.GameStateChannel.EndPlayerRemoveIsNewCreatedNotification(@async);
				});
			}

			m_Messenger.SetOwnPlayer(ownPlayer.PlayerId, ownPlayer.Name);

			if (!DataManager.OwnPlayer.ClientConfig.PushNotifications)
			{
				//Due to new android guidelines, messenger push shall be enabled by default for new players until a player disabled them.
				DataManager.OwnPlayer.SetPlayerConfigValue(SimulationShared.EClientConfigKey.PushNotifications, true.ToString());
			}

			//Push notification setting handling
			m_Messenger.SetNotificationsEnabled(ownPlayer.ClientConfig.MessengerPushNotifications);

			m_Messenger.NotificationsAddedToNewConversationEnabled = ownPlayer.ClientConfig.PNMessengerNewConversation;
			m_Messenger.NotificationsAddedToNewGroupChannelEnabled = ownPlayer.ClientConfig.PNMessengerNewGroupChat;
			m_Messenger.NotificationsNewConversationDefaultEnabled = ownPlayer.ClientConfig.PNMessengerConversationChannelDefault;
			m_Messenger.NotificationsNewGroupChannelDefaultEnabled = ownPlayer.ClientConfig.PNMessengerGroupChatChannelDefault;

			//Local Privacy Setting
			m_Messenger.BlockStrangersEnabled = ownPlayer.ClientConfig.MessengerBlockStrangers;
			m_Messenger.ProfanityFilterEnabled = ownPlayer.ClientConfig.MessengerProfanityFilterEnabled;

			m_Messenger.CanReceiveMessagesEnabled = ownPlayer.HasFTUEComponentUnlocked(GameStaticData.EUIUnlockableComponents.MessengerButton);
			m_Messenger.CanJoinCreateAlliancesEnabled = ownPlayer.HasAllianceFeatureUnlocked();
			m_Messenger.CanShowOtherPlayers = ownPlayer.HasFTUEComponentUnlocked(GameStaticData.EUIUnlockableComponents.PlayerInfoScreenButtonsExceptAlliance);

			ownPlayer.ClientConfig.OnChange -= OnClientConfigChange;
			ownPlayer.ClientConfig.OnChange += OnClientConfigChange;

			m_StoryManager.Init();

			m_PlayerInventory.Init();

			Frontend.Data.DataManager.World.ServerInfo.OnChange -= OnServerInfoChanged;
			Frontend.Data.DataManager.World.ServerInfo.OnChange += OnServerInfoChanged;
			m_bServerMaintenanceScheduled = Frontend.Data.DataManager.World.ServerInfo.MaintenanceStartDate > DateTime.UtcNow;
			m_ServerMaintenanceDate = Frontend.Data.DataManager.World.ServerInfo.MaintenanceStartDate;

			bool isCommandCenterLoaded = false;

			GameState.IBase homeBase = Frontend.Data.DataManager.World.GetBases(ownPlayer.MainBase);

			if (homeBase != null)
			{
				#region Achievements
				Frontend.View.Base.RequirementMapper.OnSwitchToGame();
				#endregion

				uint pos = homeBase.Position;

				RegionView.CenterViewOnGridPosition(new IntVector2(pos));

				// An attack under way on the home base opens combat as spectator. Otherwise a
				// stored navigation target runs, and the own base is shown when there is none or
				// the target returns false, as every messenger target does.
				if (homeBase.IncomingAttackId > 0)
				{
					this.SwitchToView(Frontend.View.EViewType.Combat, new Frontend.View.CombatViewParameter(Frontend.View.ECombatMode.Spectate, homeBase.Id, SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase));
				}
				else
				{
					if (!ExecuteNavigation())
					{
						this.SwitchToView(Frontend.View.EViewType.Base, new Frontend.View.BaseViewParameter(Frontend.View.EBaseViewMode.OwnBase, ownPlayer.MainBase, SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase, false));
					}
				}

				isCommandCenterLoaded = true;
			}

			if (isCommandCenterLoaded)
			{
				BaseListenerController.AddBase(new long[] { ownPlayer.MainBase });

				Achievements.AchievementController.Instance.OnSwitchToGame();

				Achievements.AchievementController.Instance.IgnoreUIUpdates = false;
				Achievements.AchievementController.Instance.CheckStartNextAvailableGuidedAchievement();
				Achievements.AchievementController.Instance.UpdateNewAchievementCount();

				// Requests the push token if achievement 103 is completed; the loop stops at the
				// first match.
				foreach (GameState.IPlayerAchievement playerAchievement in ownPlayer.AchievementsList.AllAchievements)
				{
					if (playerAchievement.AchievementId == 103 && playerAchievement.State == (byte)SimulationShared.EAchievementState.Completed)
					{
						Data.DataManager.RequestPushToken();
						break;
					}
				}

                OnMessengerUnreadMessagecountChanged();

                m_ClientPremiumCurrencyShop.UpdateCatalog();

                StartIAP();

                #region Messenger

                MessengerFrontend.Data.MessengerProfanityFilter.SetFilterStringDelegate(ClientProfanityFilter.FilterString);
				
				#endregion

                // A create-new-player link status resets account linking once the game is entered.
                if (Frontend.Data.AccountLinking.Status == Frontend.Data.AccountLinking.ELinkingStatus.CreateNewPlayer)
                    Frontend.Data.AccountLinking.Reset();

                ownPlayer.CalculateMaxAmountPurchasableConstructionCranes();

                return true;
			}
			return false;
		}

		/// <summary>
		/// Same flow as SwitchToGame under Version.UseOldVersion, except that no resource overflow
		/// controller is created.
		/// </summary>
		public bool SwitchToGameOld()
		{
			if (m_PreloadPhase == PreloadPhase.GameElements)
			{
				m_PreloadTracker = null;
				m_PreloadPhase = PreloadPhase.Done;
				PreloadAssets();

				m_GenericThemeTemplate.Apply();
				m_MasterDataThemeTemplate.Apply();

				if (m_PlatformThemeTemplate != null)
					m_PlatformThemeTemplate.Apply();

				m_Messenger.ApplyTheme();

				this.ContinentView = new Frontend.View.ContinentView();
				this.m_Views[(int)Frontend.View.EViewType.World] = ContinentView;

				this.RegionView = new Frontend.View.RegionView(m_Device, m_ResManager);
				this.m_Views[(int)Frontend.View.EViewType.Region] = RegionView;
				this.BaseView = new Frontend.View.BaseView(m_Device, m_ResManager);
				this.m_Views[(int)Frontend.View.EViewType.Base] = BaseView;

				this.CombatView = new Frontend.View.CombatView(m_Device, m_ResManager);
				this.m_Views[(int)Frontend.View.EViewType.Combat] = CombatView;

				this.NewsView = new Frontend.View.NewsView(m_Device, m_ResManager);
				this.m_Views[(int)Frontend.View.EViewType.News] = NewsView;

				BaseView.InitUI();
				CombatView.InitUI();
				RegionView.InitUI();

				m_MainUI.Init();

				m_Messenger.Init(4 + 6, 4 + 7, 4 + 11, 4 + 15, m_oldWidth, m_oldHeight);

				m_LoadingOverlayWindow = new LoadingOverlayWindow(m_MainUI);
				m_LoadingOverlayWindow.Open();

				m_TransitionWindow = new TransitionWindow(m_MainUI, m_ResManager);

				BaseListenerController.Init();

				WindowTemplateCache.Clear();
				m_PregameThemeTemplate.UnloadUnusedUITemplateNodes(s_UsedUITemplates);
				if (m_PlatformPregameThemeTemplate != null)
				{
					m_PlatformPregameThemeTemplate.UnloadUnusedUITemplateNodes(s_UsedUITemplates);
				}
				m_GenericThemeTemplate.UnloadUnusedUITemplateNodes(s_UsedUITemplates);
				if (m_PlatformThemeTemplate != null)
				{
					m_PlatformThemeTemplate.UnloadUnusedUITemplateNodes(s_UsedUITemplates);
				}
				m_SoundThemeTemplate.UnloadUnusedUITemplateNodes(s_UsedUITemplates);

				GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);

				Achievements.AchievementController.Instance.RegisterDataProvider(this);
				m_StoryManager = new StoryManager();

				m_NUIManager.LayoutForceFullUpdate();

				RegisterGlobalBuffers();
				PakManager.StartRemoveUnusedFiles();
				PakManager.StartMergeFiles();

				m_ClientPremiumCurrencyShop = new ClientPremiumCurrencyShop();

				m_PlayerInventory = new PlayerInventory();
			}

			BaseView.FullClean();
			RegionView.FullClean();

			Frontend.Data.DataManager.ResetWorldMap();

			OwnPlayer.Init();
			if (DataManager.User != null)
			{
				m_iPremiumCurrency = DataManager.User.Inventory.PremiumCurrency;
				DataManager.User.Inventory.OnChange -= Inventory_OnChange;
				DataManager.User.Inventory.OnChange += Inventory_OnChange;
			}

			GameState.IPlayer ownPlayer = DataManager.OwnPlayer;

			if (ownPlayer.IsNewCreatedNotification)
			{
				DataManager.GameStateCommand((@async)=>{
					DataManager.GameStateChannel.BeginPlayerRemoveIsNewCreatedNotification(@async, null);
				},
					(@async)=>{
					DataManager.GameStateChannel.EndPlayerRemoveIsNewCreatedNotification(@async);
				});
			}

			m_Messenger.SetOwnPlayer(ownPlayer.PlayerId, ownPlayer.Name);

			if (!DataManager.OwnPlayer.ClientConfig.PushNotifications)
			{
				DataManager.OwnPlayer.SetPlayerConfigValue(SimulationShared.EClientConfigKey.PushNotifications, true.ToString());
			}

			m_Messenger.SetNotificationsEnabled(ownPlayer.ClientConfig.MessengerPushNotifications);

			m_Messenger.NotificationsAddedToNewConversationEnabled = ownPlayer.ClientConfig.PNMessengerNewConversation;
			m_Messenger.NotificationsAddedToNewGroupChannelEnabled = ownPlayer.ClientConfig.PNMessengerNewGroupChat;
			m_Messenger.NotificationsNewConversationDefaultEnabled = ownPlayer.ClientConfig.PNMessengerConversationChannelDefault;
			m_Messenger.NotificationsNewGroupChannelDefaultEnabled = ownPlayer.ClientConfig.PNMessengerGroupChatChannelDefault;

			m_Messenger.BlockStrangersEnabled = ownPlayer.ClientConfig.MessengerBlockStrangers;
			m_Messenger.ProfanityFilterEnabled = ownPlayer.ClientConfig.MessengerProfanityFilterEnabled;

			m_Messenger.CanReceiveMessagesEnabled = ownPlayer.HasFTUEComponentUnlocked(GameStaticData.EUIUnlockableComponents.MessengerButton);
			m_Messenger.CanJoinCreateAlliancesEnabled = ownPlayer.HasAllianceFeatureUnlocked();
			m_Messenger.CanShowOtherPlayers = ownPlayer.HasFTUEComponentUnlocked(GameStaticData.EUIUnlockableComponents.PlayerInfoScreenButtonsExceptAlliance);

			ownPlayer.ClientConfig.OnChange -= OnClientConfigChange;
			ownPlayer.ClientConfig.OnChange += OnClientConfigChange;

			m_StoryManager.Init();

			m_PlayerInventory.Init();

			Frontend.Data.DataManager.World.ServerInfo.OnChange -= OnServerInfoChanged;
			Frontend.Data.DataManager.World.ServerInfo.OnChange += OnServerInfoChanged;
			m_bServerMaintenanceScheduled = Frontend.Data.DataManager.World.ServerInfo.MaintenanceStartDate > DateTime.UtcNow;
			m_ServerMaintenanceDate = Frontend.Data.DataManager.World.ServerInfo.MaintenanceStartDate;

			bool isCommandCenterLoaded = false;

			GameState.IBase homeBase = Frontend.Data.DataManager.World.GetBases(ownPlayer.MainBase);

			if (homeBase != null)
			{
				Frontend.View.Base.RequirementMapper.OnSwitchToGame();

				uint pos = homeBase.Position;

				RegionView.CenterViewOnGridPosition(new IntVector2(pos));

				if (homeBase.IncomingAttackId > 0)
				{
					this.SwitchToView(Frontend.View.EViewType.Combat, new Frontend.View.CombatViewParameter(Frontend.View.ECombatMode.Spectate, homeBase.Id, SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase));
				}
				else
				{
					if (!ExecuteNavigation())
					{
						this.SwitchToView(Frontend.View.EViewType.Base, new Frontend.View.BaseViewParameter(Frontend.View.EBaseViewMode.OwnBase, ownPlayer.MainBase, SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase, false));
					}
				}

				isCommandCenterLoaded = true;
			}

			if (isCommandCenterLoaded)
			{
				BaseListenerController.AddBase(new long[] { ownPlayer.MainBase });

				Achievements.AchievementController.Instance.OnSwitchToGame();

				Achievements.AchievementController.Instance.IgnoreUIUpdates = false;
				Achievements.AchievementController.Instance.CheckStartNextAvailableGuidedAchievement();
				Achievements.AchievementController.Instance.UpdateNewAchievementCount();

				foreach (GameState.IPlayerAchievement playerAchievement in ownPlayer.AchievementsList.AllAchievements)
				{
					if (playerAchievement.AchievementId == 103 && playerAchievement.State == (byte)SimulationShared.EAchievementState.Completed)
					{
						Data.DataManager.RequestPushToken();
						break;
					}
				}

				OnMessengerUnreadMessagecountChanged();

				m_ClientPremiumCurrencyShop.UpdateCatalog();

				StartIAP();

				MessengerFrontend.Data.MessengerProfanityFilter.SetFilterStringDelegate(ClientProfanityFilter.FilterString);

				if (Frontend.Data.AccountLinking.Status == Frontend.Data.AccountLinking.ELinkingStatus.CreateNewPlayer)
					Frontend.Data.AccountLinking.Reset();

				ownPlayer.CalculateMaxAmountPurchasableConstructionCranes();

				return true;
			}
			return false;
		}

		/// <summary>
		/// Plays the jingle only when premium currency drops: 500 to 450 plays it, while a rise
		/// from 450 to 600 is silent. The new amount is stored either way.
		/// </summary>
		void Inventory_OnChange(ChangeReason reason)
		{
			if (DataManager.User.Inventory.PremiumCurrency < m_iPremiumCurrency)
			{
				Instance.PlaySoundOnce(AudioEvents.ui_jingle_speed_up_for_diamonds);
			}

			m_iPremiumCurrency = DataManager.User.Inventory.PremiumCurrency;
		}

		/// <summary>
		/// Closes main UI tooltips and the messenger's tooltip and context menu; every touch or
		/// mouse press calls this.
		/// </summary>
		public void CloseAnyOpenToolTip()
		{
			if (MainUI != null)
			{
				MainUI.CloseBasicToolTip();
				MainUI.CloseProtectionTooltip();
				MainUI.CloseHPBoostToolTip();
				MainUI.CloseResourceTooltips();
			}

			if (this.Messenger != null)
			{
				this.Messenger.MessengerTooltipClose();
				this.Messenger.MessengerContextMenuClose();
			}
		}

		public void ClosePremiumCurrencyShopWindow()
		{
			if ((m_MainUI != null))
			{
				m_MainUI.ClosePremiumCurrencyShopWindow();
			}
		}

		/// <summary>
		/// Makes the paks for the server's asset version available. A negative version returns
		/// false. A quick check returns true when that version is already loaded, while a full
		/// check forgets the loaded version first. Outside passive mode the version's pak chain
		/// must exist, its entries are added last to first, and an audio chain is picked once. In
		/// passive mode both audio flags are set. Finally the version is stored and PreloadAssets
		/// runs.
		/// </summary>
		internal bool CheckGamePakLoaded(bool quickCheck)
		{
			if (Version.UseOldVersion)
			{
				return CheckGamePakLoadedOld(quickCheck);
			}

			long assetVersion = DataManager.ServerAssetVersion;
			if (assetVersion < 0) {
				return false;
			}

			// Reported to the data layer before the quick-check return, so a quick check also
			// updates it.
			DataManager.SetClientAssetVersion((int)assetVersion);

			if(quickCheck)
			{
				if (assetVersion == m_LoadedAssetVersion) {
					return true;
				}
			}
			else
			{
				m_LoadedAssetVersion = 0;
			}

			if(!PakManager.PassiveMode)
			{
				PakManager.PakData[] paks = PakManager.GetPakChain(assetVersion);

				if (paks == null)
				{
					return false;
				}

				if (m_PakStorage != null)
				{
					// The chain is added from its last entry to its first.
					for (int i = paks.Length - 1; i >= 0; --i)
					{
						m_PakStorage.AddPak(paks[i].Path, (int)paks[i].Offset, (int)paks[i].Length, true);
					}
				}
	
				// An audio chain is picked only while neither audio flag is set: HD when allowed
				// and available, otherwise SD.
				if (!m_HDAudioLoaded && !m_SDAudioLoaded)
				{
					if (!m_SDAudioLoaded && m_UseHDAudioPak)
					{
						paks = PakManager.GetPakChain("mobile_audio_hd", assetVersion);
					}
					else
					{
						paks = null;
					}
	
					// If HD is allowed but this version has no HD chain, the SD chain is used, HD
					// is disabled from then on and m_SDAudioLoaded is set. If neither chain
					// exists, both flags stay false and the choice repeats on the next check.
					if (paks == null || paks.Length == 0)
					{
						paks = PakManager.GetPakChain("mobile_audio_sd", assetVersion);
						if (paks != null && paks.Length > 0)
						{
							m_UseHDAudioPak = false;
							m_SDAudioLoaded = true;
						}
					}
					else
					{
						m_HDAudioLoaded = true;
					}
				}

				if (paks != null && paks.Length > 0 && m_PakStorage != null)
				{
					for (int i = paks.Length - 1; i >= 0; --i)
					{
						m_PakStorage.AddPak(paks[i].Path, (int)paks[i].Offset, (int)paks[i].Length, true);
					}
				}
			}
			else
			{
				// Passive mode marks both audio variants loaded, so PreloadAssets takes the HD
				// music path.
				m_SDAudioLoaded = true;
				m_HDAudioLoaded = true;
			}


			m_LoadedAssetVersion = assetVersion;

			PreloadAssets();

			return true;
		}

		/// <summary>
		/// Same as CheckGamePakLoaded, except that passive mode leaves both audio flags untouched.
		/// </summary>
		internal bool CheckGamePakLoadedOld(bool quickCheck)
		{
			long assetVersion = DataManager.ServerAssetVersion;
			if (assetVersion < 0)
			{
				return false;
			}

			DataManager.SetClientAssetVersion((int)assetVersion);

			if (quickCheck)
			{
				if (assetVersion == m_LoadedAssetVersion)
				{
					return true;
				}
			}
			else
			{
				m_LoadedAssetVersion = 0;
			}

			if (!PakManager.PassiveMode)
			{
				PakManager.PakData[] paks = PakManager.GetPakChain(assetVersion);

				if (paks == null)
				{
					return false;
				}

				if (m_PakStorage != null)
				{
					for (int i = paks.Length - 1; i >= 0; --i)
					{
						m_PakStorage.AddPak(paks[i].Path, (int)paks[i].Offset, (int)paks[i].Length, true);
					}
				}

				if (!m_HDAudioLoaded && !m_SDAudioLoaded)
				{
					if (!m_SDAudioLoaded && m_UseHDAudioPak)
					{
						paks = PakManager.GetPakChain("mobile_audio_hd", assetVersion);
					}
					else
					{
						paks = null;
					}

					if (paks == null || paks.Length == 0)
					{
						paks = PakManager.GetPakChain("mobile_audio_sd", assetVersion);
						if (paks != null && paks.Length > 0)
						{
							m_UseHDAudioPak = false;
							m_SDAudioLoaded = true;
						}
					}
					else
					{
						m_HDAudioLoaded = true;
					}
				}

				if (paks != null && paks.Length > 0 && m_PakStorage != null)
				{
					for (int i = paks.Length - 1; i >= 0; --i)
					{
						m_PakStorage.AddPak(paks[i].Path, (int)paks[i].Offset, (int)paks[i].Length, true);
					}
				}
			}

			m_LoadedAssetVersion = assetVersion;

			PreloadAssets();

			return true;
		}

		/// <summary>
		/// Does nothing before the Done phase. It starts each view's main or extension preload once
		/// its package is active, then collects music banks not yet requested. HD music is used
		/// when HD audio is loaded; otherwise both SD music banks. With no audio pak, only
		/// package-one SD music is added, and only when the main package is active. Each key enters
		/// m_PreloadedAssets before loading, so no bank is requested twice.
		/// </summary>
		private void PreloadAssets()
		{
			if (m_PreloadPhase != PreloadPhase.Done)
			{
				return;
			}

			
			bool musicAssetPresent = false;
			if (PakManager.GetState(m_MainPakPackage) == PakManager.PakPackage.State.Active)
			{
				musicAssetPresent = true;
				if (!m_PreloadedAssets.Contains(m_MainPakPackage))
				{
					m_PreloadedAssets.Add(m_MainPakPackage);
					PreloadMainAssets();
				}
			}
			
			if (PakManager.GetState(m_ExtensionPakPackage) == PakManager.PakPackage.State.Active)
			{
				if (!m_PreloadedAssets.Contains(m_ExtensionPakPackage))
				{
					m_PreloadedAssets.Add(m_ExtensionPakPackage);
					PreloadExtensionAssets();
				}
			}

			List<SyraLin.Sound.Identifier> banks = new List<SyraLin.Sound.Identifier>();
			if (m_HDAudioLoaded)
			{
				if (!m_PreloadedAssets.Contains("musicH"))
				{
					m_PreloadedAssets.Add("musicH");
					banks.Add(AudioBanks.Package2MusicH);
				}
			}
			else if (m_SDAudioLoaded)
			{
				if (!m_PreloadedAssets.Contains("music2L"))
				{
					m_PreloadedAssets.Add("music2L");
					banks.Add(AudioBanks.Package2MusicL);
				}
				
				if (!m_PreloadedAssets.Contains("music1L"))
				{
					m_PreloadedAssets.Add("music1L");
					banks.Add(AudioBanks.Package1MusicL);
				}
			}
			else
			{
				if (musicAssetPresent)
				{
					if (!m_PreloadedAssets.Contains("music1L"))
					{
						m_PreloadedAssets.Add("music1L");
						banks.Add(AudioBanks.Package1MusicL);
					}
				}
			}

			if(banks.Count > 0)
			{
				// On success, music quality follows the HD flag. Package two and m_MusicLoaded are
				// set only if a package-two bank was ever requested, which ends the full pak
				// rechecks in UpdatePakState.
				m_SoundManager.LoadBanks(banks, delegate(bool r)
				{
					if (r)
				{

						MusicHandler.MusicQuality = m_HDAudioLoaded ? BackgroundMusicHandler.EMusicQuality.High : BackgroundMusicHandler.EMusicQuality.Low;
						MusicHandler.IsPackage1Loaded = true;
						if (m_PreloadedAssets.Contains("musicH") || m_PreloadedAssets.Contains("music2L"))
						{
							MusicHandler.IsPackage2Loaded = true;
							m_MusicLoaded = true;
						}
					}
				});
			}
		}

		private void PreloadMainAssets()
		{
			BaseView.PreloadResources(m_ResManager);
			CombatView.PreloadResources(m_ResManager);
			RegionView.PreloadResources(m_ResManager);
		}

		/// <summary>
		/// Also requests the package-two effects bank. The needed flag is set before the load and
		/// the loaded flag in the callback whatever r is, so IsAudioReady is false in between.
		/// </summary>
		private void PreloadExtensionAssets()
		{
			BaseView.PreloadExtensionResources(m_ResManager);
			CombatView.PreloadExtensionResources(m_ResManager);
			RegionView.PreloadExtensionResources(m_ResManager);

			List<SyraLin.Sound.Identifier> banks = new List<SyraLin.Sound.Identifier>()
			{
				AudioBanks.Package2Sfx
			};
			m_AudioLoadState |= AudioLoadState.ExtendedAudioNeeded;

			m_SoundManager.LoadBanks(banks, delegate(bool r)
			{
				m_AudioLoadState |= AudioLoadState.ExtendedAudioLoaded;
			});
		}

		/// <summary>
		/// Energy saving is allowed only outside intro and news, with no active cinematic and no
		/// open transition. MainUI and the transition window must exist when this runs.
		/// </summary>
		internal void UpdateCanEnterEnergySaveMode()
		{
			m_bCanEnterEnergySaveMode = (m_CurrentViewType != EViewType.Intro && m_CurrentViewType != EViewType.News && !Instance.MainUI.CinematicWindow.IsActive && !m_TransitionWindow.IsOpen);
		}
		#endregion

		#region Game Methods
		/// <summary>
		/// Chooses the swap chain's update interval every frame. The view proposes it from the
		/// energy setting and the last user action; an open input dialog caps it at 2, and an
		/// overlay forces 10. Only a change reaches the swap chain: intervals up to 10 keep full
		/// brightness, larger ones halve it, and the energy saving window opens above 2. If the
		/// view proposes 30 with no dialog or overlay, the interval becomes 30, brightness 0.5, and
		/// the window opens.
		/// </summary>
		internal void UpdateEnergySaveMode(ISwapChain _swapChain)
		{
			if(Version.UseOldVersion)
			{
				UpdateEnergySaveModeOld(_swapChain);
				return;
			}

			int target = 1;
			bool lightOn = false;
			if (m_CurrentView != null)
			{
				target = m_CurrentView.GetFrameTargetInterval(m_UseEnergySaveMode && m_bCanEnterEnergySaveMode, InputManager.LastUserActionTime);
				lightOn = m_CurrentView.GetLightOn();
			}
			// Keep-light-on is set every frame from the view, even when the interval is unchanged.
			_swapChain.SetKeepLightOn(lightOn);

			if (InputManager.IsInputDialogOpen)
			{
				target = Math.Min(target, 2);
			}

			if (HasOverlay)
			{
				target = 10;
			}

			if (m_EnergySaveTargetInterval == target)
			{
				return;
			}

			m_EnergySaveTargetInterval = target;
			
			_swapChain.SetUpdateInterval(m_EnergySaveTargetInterval);
			if (m_EnergySaveTargetInterval <= 10)
			{
				_swapChain.SetBrightness(1f);
			}
			else
			{
				_swapChain.SetBrightness(0.5f);
			}

			if (MainUI.EnergySavingModeWindow != null)
			{
				if (m_EnergySaveTargetInterval > 2)
				{
					MainUI.EnergySavingModeWindow.Open();
				}
				else
				{
					MainUI.EnergySavingModeWindow.Close();
				}
			}
		}

		/// <summary>
		/// Same logic without keep-light-on or overlay handling; brightness stays full only below
		/// 10, so an interval of exactly 10 halves it here.
		/// </summary>
		internal void UpdateEnergySaveModeOld(ISwapChain _swapChain)
		{
			int target = 1;
			if (m_CurrentView != null)
			{
				target = m_CurrentView.GetFrameTargetInterval(m_UseEnergySaveMode && m_bCanEnterEnergySaveMode, InputManager.LastUserActionTime);
			}

			if (InputManager.IsInputDialogOpen)
			{
				target = Math.Min(target, 2);
			}

			if (m_EnergySaveTargetInterval == target)
			{
				return;
			}

			m_EnergySaveTargetInterval = target;

			_swapChain.SetUpdateInterval(m_EnergySaveTargetInterval);
			if (m_EnergySaveTargetInterval < 10)
			{
				_swapChain.SetBrightness(1f);
			}
			else
			{
				_swapChain.SetBrightness(0.5f);
			}

			if (MainUI.EnergySavingModeWindow != null)
			{
				if (m_EnergySaveTargetInterval > 2)
				{
					MainUI.EnergySavingModeWindow.Open();
				}
				else
				{
					MainUI.EnergySavingModeWindow.Close();
				}
			}
		}

		/// <summary>
		/// Restores full rate and brightness at once on input, without waiting for the next frame.
		/// m_EnergySaveTargetInterval is left unchanged, so UpdateEnergySaveMode touches the swap
		/// chain again only when its next target differs from the stored value.
		/// </summary>
		private void OnUserInteraction()
		{
			if (m_EnergySaveTargetInterval == 1)
			{
				return;
			}

			if (m_SwapChain != null)
			{
				m_SwapChain.SetUpdateInterval(1);
				m_SwapChain.SetBrightness(1f);
			}
		}
		#endregion

		#region External Methods
		/// <summary>
		/// Write-only; the new value takes effect through UpdateEnergySaveMode on later frames.
		/// </summary>
		public bool EnergySaveMode
		{
			set
			{
				if (m_UseEnergySaveMode != value)
				{
					m_UseEnergySaveMode = value;
				}
			}
		}

		/// <summary>
		/// False when no version control was supplied through SetVersionControl.
		/// </summary>
		public bool SwitchVersion(int targetVersion)
		{
			if (m_VersionControl == null)
			{
				return false;
			}
			return m_VersionControl.SwitchVersion(targetVersion);
		}

		public void SetVersionControl(IVersionControl value)
		{
			m_VersionControl = value;
		}
		#endregion

		#region Utility Methods
        /// <summary>
        /// Maps the current view for achievement step conditions: World maps to Continent, and
        /// intro, news and none map to None.
        /// </summary>
        MD.MDGuidedAchievementStepConditionCurrentViewType ACS.IAchievementDataProviderCurrentViewType.GetCurrentViewType()
		{
			MD.MDGuidedAchievementStepConditionCurrentViewType result = new MD.MDGuidedAchievementStepConditionCurrentViewType();
			switch (m_CurrentViewType)
			{
				case Frontend.View.EViewType.Base:
					result.ViewType = MD.MDGuidedAchievementStepConditionCurrentViewType.EViewType.Base;
					break;
				case Frontend.View.EViewType.Combat:
					result.ViewType = MD.MDGuidedAchievementStepConditionCurrentViewType.EViewType.Combat;
					break;
				case Frontend.View.EViewType.Region:
					result.ViewType = MD.MDGuidedAchievementStepConditionCurrentViewType.EViewType.Region;
					break;
				case Frontend.View.EViewType.World:
					result.ViewType = MD.MDGuidedAchievementStepConditionCurrentViewType.EViewType.Continent;
					break;
				default:
					result.ViewType = MD.MDGuidedAchievementStepConditionCurrentViewType.EViewType.None;
					break;
			}
			return result;
		}

		/// <summary>
		/// PlayerInfo opens base information, and Show looks up the player and moves to their main
		/// base through GoHere; Message has no handling here.
		/// </summary>
		void OnMessengerPlayerClicked(long _iPlayerId, MessengerFrontend.EMessengerContextAction _eAction)
		{
			switch (_eAction)
			{
				case MessengerFrontend.EMessengerContextAction.PlayerInfo:
					RegionView.UI.OpenBaseInformationFromPlayer(_iPlayerId);
					break;
				case MessengerFrontend.EMessengerContextAction.Message:
					break;
				case MessengerFrontend.EMessengerContextAction.Show:
					GameState.GameStateAccess.GetPlayersState(_iPlayerId, false, this.GoHere);
					break;
			}
		}

		/// <summary>
		/// Fetches the player's main base. A missing or ghosted base, or an own outgoing attack,
		/// shows an error. Otherwise the region view opens focused on the base, or simply refocuses
		/// when it is already shown.
		/// </summary>
		private void GoHere(GameState.IPlayer _playerData)
		{
			GameState.GameStateAccess.GetBasesState(_playerData.MainBase, false, (GameState.IBase _baseData) =>
			{
				if (_baseData != null)
				{
					if (_baseData.IsGhost)
					{
						Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("GoHereFailedBaseGhosted"), "CodeRed");
					}
					else
					{
						if (Frontend.Data.DataManager.OwnPlayer.HasOutgoingAttack() == false)
						{
							IntVector2 position = new IntVector2((int)_baseData.Position);
							if (CurrentViewType != Frontend.View.EViewType.Region)
							{
								SwitchToView(Frontend.View.EViewType.Region, new RegionViewParameter(position, true));
							}
							else
							{
								RegionView.FocusGridPosition(position, true);
							}
						}
						else
						{
							Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("CannotGoHereBecauseAttacking"), "CodeRed");
						}
					}
				}
				else
				{
					Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("GoHereFailedBaseNotFound"), "CodeRed");
				}
			});
		}

		/// <summary>
		/// Dispatches a clicked message link by type, casting with as to the matching link data.
		/// During combat, coordinate, POI change and story links are refused with an error text.
		/// Story links close the messenger and open news, with the current view and parameter as
		/// the return target. Null link data does nothing.
		/// </summary>
		private void OnMessengerLinkClicked(long _messageId, long _messageChannelId, Sim.MessageLinkData _linkData)
		{
			if (_linkData != null)
			{
				switch (_linkData.Type)
				{
					case Sim.EMessageLinkType.CombatReport:
					case Sim.EMessageLinkType.SharedCombatReport:
						Sim.CombatReportMessageLinkData combatReportLinkData = _linkData as Sim.CombatReportMessageLinkData;
						MainUI.ShowCombatReportWindow(combatReportLinkData.CombatReportGuid, combatReportLinkData.CombatReportType);
						break;

					case Sim.EMessageLinkType.GotoCoordinate:
						if (CurrentViewType != EViewType.Combat)
						{
							Sim.GotoCoordinateMessageLinkData gotoCoordinateLinkData = _linkData as Sim.GotoCoordinateMessageLinkData;
							// Centres the region view's camera without switching views.
							RegionView.CenterViewOnGridPosition(gotoCoordinateLinkData.X, gotoCoordinateLinkData.Y);
						}
						else
						{
							Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorCannotGotoCoordinatesDuringCombat"), "CodeRed");
						}
						break;

					case Sim.EMessageLinkType.OpenNpcBase:
						Sim.OpenNpcBaseMessageLinkData npcBaseLinkData = _linkData as Sim.OpenNpcBaseMessageLinkData;
						RegionView.UI.OutpostInformationWindow.OpenFromShared(npcBaseLinkData.NpcBaseId);
						break;

					case Sim.EMessageLinkType.OpenPlayerBase:
						Sim.OpenPlayerBaseMessageLinkData playerBaseLinkData = _linkData as Sim.OpenPlayerBaseMessageLinkData;
						RegionView.UI.BaseInformationWindow.Open(playerBaseLinkData.PlayerBaseId);
						break;
					case Sim.EMessageLinkType.OpenPoi:
						Sim.OpenPoiMessageLinkData poiLinkData = _linkData as Sim.OpenPoiMessageLinkData;
						RegionView.UI.OpenPOIInformationWindow(poiLinkData.PoiMdId);
						break;
					case Sim.EMessageLinkType.OpenAlliance:
						Sim.AllianceMessageLinkData allianceLinkData = _linkData as Sim.AllianceMessageLinkData;
						MainUI.OpenAllianceInformationWindow(allianceLinkData.AllianceId);
						break;

					case Sim.EMessageLinkType.PoiChange:
						if (CurrentViewType != EViewType.Combat)
						{
							Sim.PoiChangeMessageLinkData poiChangeLinkData = _linkData as Sim.PoiChangeMessageLinkData;
							if (poiChangeLinkData != null)
							{
								if (CurrentViewType != EViewType.Region)
								{
									SwitchToView(EViewType.Region, new RegionViewParameter(new IntVector2(poiChangeLinkData.Coord), true));
								}
								else
								{
									RegionView.FocusGridPosition(poiChangeLinkData.Coord);
								}
							}
						}
						else
						{
							Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorCannotGotoCoordinatesDuringCombat"), "CodeRed");
						}
						break;
					case Sim.EMessageLinkType.SuperWeaponReportOld:
						Sim.SuperWeaponReportOldMessageLinkData nukeLinkData1 = _linkData as Sim.SuperWeaponReportOldMessageLinkData;
						// Launch reports show own, enemy and friendly impact counts; hit reports
						// show own impact, the hit player and the lost resources.
						if (nukeLinkData1 != null)
						{
							if (nukeLinkData1.IsLaunch)
							{
								RegionView.UI.SuperWeaponNukeReportWindow.OpenLaunch(_messageId, _messageChannelId, nukeLinkData1.PoiType, nukeLinkData1.ImpactTime, nukeLinkData1.Level, new IntVector2(nukeLinkData1.Coord), nukeLinkData1.AttackerAllianceName, nukeLinkData1.AttackerAllianceId, nukeLinkData1.AttackerPlayerName, nukeLinkData1.AttackerPlayerLevel, nukeLinkData1.AttackerPlayerId,
									nukeLinkData1.OwnImpact.ImpactedBases, nukeLinkData1.OwnImpact.ImpactedForts, nukeLinkData1.OwnImpact.ImpactedPoiForts,
									nukeLinkData1.EnemyImpact.ImpactedBases, nukeLinkData1.EnemyImpact.ImpactedCamps, nukeLinkData1.EnemyImpact.ImpactedForts, nukeLinkData1.EnemyImpact.ImpactedOutposts, nukeLinkData1.EnemyImpact.ImpactedPoiForts,
									nukeLinkData1.FriendlyImpact.ImpactedBases, nukeLinkData1.FriendlyImpact.ImpactedForts, nukeLinkData1.FriendlyImpact.ImpactedPoiForts);
							}
							else
							{
								RegionView.UI.SuperWeaponNukeReportWindow.OpenHit(_messageId, _messageChannelId, nukeLinkData1.PoiType, nukeLinkData1.ImpactTime, nukeLinkData1.Level, new IntVector2(nukeLinkData1.Coord), nukeLinkData1.AttackerAllianceName, nukeLinkData1.AttackerAllianceId, nukeLinkData1.AttackerPlayerName, nukeLinkData1.AttackerPlayerLevel, nukeLinkData1.AttackerPlayerId,
									nukeLinkData1.OwnImpact.ImpactedBases, nukeLinkData1.OwnImpact.ImpactedForts, nukeLinkData1.OwnImpact.ImpactedPoiForts,
									nukeLinkData1.ImpactedPlayerName, nukeLinkData1.ImpactedPlayerId,
									nukeLinkData1.ResourceLostGrid, nukeLinkData1.ResourceLostSpeedup);
							}
						}
						break;
					case Sim.EMessageLinkType.SuperWeaponReport:
						Sim.SuperWeaponReportMessageLinkData nukeLinkData = _linkData as Sim.SuperWeaponReportMessageLinkData;
						if (nukeLinkData != null)
						{
							// The report guid is parsed from its stored string by the Guid
							// constructor, which throws a FormatException on a malformed string.
							RegionView.UI.SuperWeaponNukeReportWindow.Open(new Guid(nukeLinkData.ReportGuid), nukeLinkData.ReportType, nukeLinkData.NukeLevel.ToString(), nukeLinkData.TargetPlayerName);
						}
						break;
					case Sim.EMessageLinkType.StoryMessage:
					if (CurrentViewType != EViewType.Combat)
					{
						MainUI.ForceCloseMessengerWindow();
						Frontend.Data.Story.StoryMessageLinkData storyMsgLinkData = _linkData as Frontend.Data.Story.StoryMessageLinkData;
						this.SwitchToView(Frontend.View.EViewType.News, new Frontend.View.NewsViewParameter(storyMsgLinkData.StoryNewsClip, CurrentViewType, CurrentView.Parameter));
					}
					else
					{
						Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("ErrorCannotOpenClipsDuringCombat"), "CodeRed");
					}
					break;

				case Sim.EMessageLinkType.AllianceInvite:
					Sim.AllianceMessageLinkData allinceInviteLinkData = _linkData as Sim.AllianceMessageLinkData;

					// Joining is refused up front when the own player cannot join or create an
					// alliance.
					if (DataManager.OwnPlayer.CanJoinOrCreateAlliance() == false)
					{
						MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.TranslateFormat("JoinAllianceNotPossibleAttack"), "CodeRed");
						return;
					}
					
					long allianceId = allinceInviteLinkData.AllianceId;
					// The result callback shows a confirmation only on success and always forwards
					// the result to the shared error handling; the second callback opens the own
					// alliance window when it reports active.
					Action<Sim.ESimulationErrorCode> CBjoinAlliance = delegate(Sim.ESimulationErrorCode simResult) {
						if (simResult == SimulationShared.ESimulationErrorCode.Success)
						{
							MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.TranslateFormat("JoinedAllianceConfirmation", allinceInviteLinkData.AllianceName), "CodeWhite");
						}
						Frontend.UI.Util.ErrorHandling.OnJoinAllianceResult(simResult);
					};
					DataExtensions.AllianceExtensions.JoinAlliance(allianceId, CBjoinAlliance,delegate (bool active) {
						if (active)
						{
							MainUI.OpenAllianceInformationWindow(DataManager.OwnPlayer.AllianceId);
						}
					});
					break;
				}
			}
		}

		/// <summary>
		/// Ignored until both the messenger and the main UI exist, since BeforeFirstFrame and
		/// SwitchToGame create them at different times.
		/// </summary>
		private void OnMessengerUnreadMessagecountChanged()
		{
			if (m_Messenger == null || m_MainUI == null)
			{
				return;
			}

			m_MainUI.UpdateUnreadMessageCount(m_Messenger.GetNumUnreadMessagesString());
		}

		/// <summary>
		/// Stores the flag as its bool text, "True" or "False", and raises an option change event;
		/// without an own player nothing happens.
		/// </summary>
		private void OnMessengerPlayerConfigChanged(Sim.EClientConfigKey _eKey, bool bValue)
		{
			if (DataManager.OwnPlayer != null)
			{
				DataManager.OwnPlayer.SetPlayerConfigValue(_eKey, bValue.ToString());
				DataManager.GenerateOptionChangeEvent(Frontend.Data.EConfigChangeEventCategory.Messenger, _eKey.ToString(), bValue.ToString());
			}
		}

		/// <summary>
		/// Messenger settings kept only on the device go to the clientConfig container under the
		/// messenger group.
		/// </summary>
		private void OnMessengerLocalConfigChanged(string _sEntry, object _value)
		{
			ConfigManager.SetValue("clientConfig", "messenger", _sEntry, _value);
			DataManager.GenerateOptionChangeEvent(Frontend.Data.EConfigChangeEventCategory.Messenger, _sEntry, _value.ToString());
		}

		/// <summary>
		/// The messenger slides out while the alliance window is open, and SlideInMessengerWindow
		/// is passed to that window as its callback.
		/// </summary>
		private void OnMessengerJoinCreateAllianceClicked()
		{
			if (DataManager.OwnPlayer.CanJoinOrCreateAlliance() == false)
			{
				MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.TranslateFormat("JoinAllianceNotPossibleAttack"), "CodeRed");
				return;
			}

			MainUI.SlideOutMessengerWindow();
			m_MainUI.OpenAllianceJoinCreateWindow(MainUI.SlideInMessengerWindow);
		}

		private void OnMessengerIsOpenChanged()
		{
			CalculateUIViewport();

			MainUI.MainWindow.UpdateMessengerButtonVisibility();
		}

		private void OnMessengerWindowRectChanged()
		{
			CalculateUIViewport();
		}

		/// <summary>
		/// The restricted area and change event are updated only when the button rect differs from
		/// the stored one.
		/// </summary>
		private void OnMessengerWindowButtonRectChanged()
		{
			if (!m_UIRestrictedAreas.ContainsKey("MessengerButton") || !m_UIRestrictedAreas["MessengerButton"].Equals(m_Messenger.WindowButtonRect))
			{
				m_UIRestrictedAreas["MessengerButton"] = m_Messenger.WindowButtonRect;
				if (m_UIScreenRestrictionAreasChanged != null)
				{
					m_UIScreenRestrictionAreasChanged.Invoke();
				}
			}
		}

		private void OnMessengerMessageReceived()
		{
			// No receive sound is played while the intro view is shown.
			if (this.CurrentView != IntroView)
			{
				PlaySoundOnce(AudioEvents.ui_message_received);
			}
		}
		private void OnMessengerMessageSend()
		{
			PlaySoundOnce(AudioEvents.ui_message_sent);
		}

		/// <summary>
		/// Keeps UIViewPort and the Messenger restricted area in step with the messenger. When it
		/// is open, the area follows the window rect, the change event fires only when the rect
		/// moved, and the viewport starts right of the messenger: width 400 on 1920x1080 gives
		/// (400,0) to (1920,1080). When it is closed, the viewport is the full screen, and the
		/// event fires only if an area was actually removed.
		/// </summary>
		private void CalculateUIViewport()
		{
			if (m_Messenger.IsOpen)
			{
				if (!m_UIRestrictedAreas.ContainsKey("Messenger") || !m_UIRestrictedAreas["Messenger"].Equals(m_Messenger.WindowRect))
				{
					m_UIRestrictedAreas["Messenger"] = m_Messenger.WindowRect;
					if (m_UIScreenRestrictionAreasChanged != null)
					{
						m_UIScreenRestrictionAreasChanged.Invoke();
					}
				}
				UIViewPort = new BoundingRect(new Vector2(m_Messenger.WindowWidth, 0), new Vector2(ViewportWidth, ViewportHeight));
			}
			else
			{
				UIViewPort = new BoundingRect(new Vector2(0f, 0f), new Vector2(ViewportWidth, ViewportHeight));
				if (m_UIRestrictedAreas.Remove("Messenger") && m_UIScreenRestrictionAreasChanged != null)
				{
					m_UIScreenRestrictionAreasChanged.Invoke();
				}
			}
		}

		#region IUIScreenRestrictionProvider implementation
		/// <summary>
		/// Returns a new list on each call, so callers cannot change m_UIRestrictedAreas through
		/// it.
		/// </summary>
		List<Tuple<String, BoundingRect>> IUIScreenRestrictionProvider.GetRestrictedAreas()
		{
			List<Tuple<String, BoundingRect>> restrictions = new List<Tuple<string, BoundingRect>>();
			foreach (KeyValuePair<String, BoundingRect> kvp in m_UIRestrictedAreas) {
				restrictions.Add(new Tuple<String, BoundingRect>(kvp.Key, kvp.Value));
			}
			return restrictions;
		}
		#endregion

		/// <summary>
		/// Creates a triangle mesh with three given points and the given color 
		/// </summary>
		/// <param name="clr">Color of triangle</param>
		/// <param name="points">List of exactly 3 points</param>
		/// <returns>Created triangle mesh</returns>
		public SyraLin.Draw.Mesh.Mesh GetTriangle(System.Drawing.Color clr, SyraLin.Math.Vector3[] points)
		{
			// The colour texture is looked up by the colour's name; Color.Red gives
			// @System:color/Red.
			Base material = (Base)SyraLin.Draw.MaterialFactory.CreateMaterial(m_Device, "Base");

			material.SetTexture(0, Instance.ResManager, "@System:color/" + clr.Name);
			
			SyraLin.Draw.Mesh.Mesh tri = SyraLin.Draw.Mesh.Factory.CreateTriangle(m_Device, points, material);

			return tri;
		}
		#endregion

		#region Properties
		public static Application Instance
		{
			get { return m_Instance; }
		}

		public MainUI MainUI
		{
			get { return m_MainUI; }
		}

		/// <summary>
		/// With perfect scouting, a scouted base shows its exact defense boost.
		/// </summary>
		public bool HasPerfectScout { get; set; }

		public ResourceManager ResManager
		{
			get { return m_ResManager; }
		}

		public UIRender UIRenderer
		{
			get { return m_UIRenderer; }
		}

		public float ViewportWidth
		{
			get;
			private set;
		}

		public float ViewportHeight
		{
			get;
			private set;
		}

		/// <summary>
		/// Raises the change event and, when disabled, makes the UI library drop focus; setting the
		/// current value does nothing.
		/// </summary>
		public bool NUIInputEventsEnabled
		{
			get
			{
				return m_NUIInputEventsEnabled;
			}
			set
			{
				if (m_NUIInputEventsEnabled != value)
				{
					m_NUIInputEventsEnabled = value;
					if(m_NUIInputEventsEnabledChanged != null)
					{
						m_NUIInputEventsEnabledChanged.Invoke();
					}
					if (!value)
					{
						m_NUIManager.OnEventFocusLost();
					}
				}
			}
		}
		public event Changed NUIInputEventsEnabledChanged
		{
			add { m_NUIInputEventsEnabledChanged += value; }
			remove { m_NUIInputEventsEnabledChanged -= value; }
		}
		private Changed m_NUIInputEventsEnabledChanged;

		/// <summary>
		/// SwitchToView turns this off for the transition and back on when it completes; while it
		/// is off, InputManagerOnEvent skips all further routing.
		/// </summary>
		public bool InputEventsEnabled
		{
			get
			{
				return m_InputEventsEnabled;
			}
			set
			{
				if (m_InputEventsEnabled != value)
				{
					m_InputEventsEnabled = value;
					if(m_InputEventsEnabledChanged != null)
					{
						m_InputEventsEnabledChanged.Invoke();
					}
					if (!value)
					{
						m_NUIManager.OnEventFocusLost();
					}
				}
			}
		}
		public event Changed InputEventsEnabledChanged
		{
			add { m_InputEventsEnabledChanged += value; }
			remove { m_InputEventsEnabledChanged -= value; }
		}
		private Changed m_InputEventsEnabledChanged; 
		#endregion

		#region Game Methodes
		/// <summary>
		/// Opens this app's store page through the platform's URL handler.
		/// </summary>
		public void ShowRateMyApp()
		{
			SyraLin.Application.Application.Current.OpenUrl("market://details?id=com.belsalin.pathofwar", null);
		}

		/// <summary>
		/// Accepts only targets starting with wotan:. The rest is stored on the app thread and run
		/// at once unless the app is paused, disconnected, or on the intro or no view. A stored
		/// target is picked up later by GameResume or SwitchToGame; for example,
		/// wotan:messenger/story stores messenger/story.
		/// </summary>
		public void Navigate(String target)
		{
			String navigationTargetPrefix = "wotan:";
			if (target.StartsWith(navigationTargetPrefix))
			{
				ExecuteOnAppThread(() => {
					m_NavigationTarget = target.Substring(navigationTargetPrefix.Length);

					if (m_Paused || !DataManager.IsConnected) {
						return;
					}
					switch (m_CurrentViewType) {
					case EViewType.None:
					case EViewType.Intro:
						break;
					default:
						ExecuteNavigation();
						break;
					}
				}, false);
			}
		}

		/// <summary>
		/// Runs the stored target once and clears it before dispatch, so a command that fails is
		/// not retried. region and base switch views and return true. messenger/story opens the
		/// story channel, any other messenger form slides the messenger in, and all messenger
		/// commands return false; unknown commands also return false.
		/// </summary>
		internal bool ExecuteNavigation()
		{
			if (String.IsNullOrEmpty(m_NavigationTarget))
			{
				return false;
			}

			String[] cmd = m_NavigationTarget.Split('/');
			m_NavigationTarget = null;
			if (cmd.Length == 0)
			{
				return false;
			}

			switch (cmd[0]) {
			case "messenger":
				if (cmd.Length == 2) {
					switch (cmd[1]) {
					case "story":
						m_Messenger.OpenChannel(m_StoryManager.Channel);
						break;
					default:
						m_Messenger.SlideInMessengerWindow();
						break;
					}
				}
				else
				{
					m_Messenger.SlideInMessengerWindow();
					return false;
				}
				break;
			case "region":
				this.SwitchToView(Frontend.View.EViewType.Region, null);
				return true;
			case "base":
				this.SwitchToView(Frontend.View.EViewType.Base, new BaseViewParameter(EBaseViewMode.OwnBase, DataManager.OwnPlayer.MainBase, SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase, false));
				return true;
			}
			return false;
		}

		/// <summary>
		/// HideUI hides or shows the root window and re-evaluates region object visibility for the
		/// own player's FTUE progress at the current zoom. Every cheat is then forwarded to the
		/// base and region views and recorded for CheatIsEnabled.
		/// </summary>
		public void Cheat(ECheat _cheat, bool _bIsEnabled)
		{
			switch (_cheat)
			{
				case ECheat.HideUI:
					
					if (_bIsEnabled == false)
					{
						m_RootWindow.Show();
					}
					else
					{
						m_RootWindow.Hide();
					}

					Frontend.View.RegionView regionView = Instance.RegionView;

					if (regionView != null)
					{
						MD.EFTUEProgress ftueProgress = (MD.EFTUEProgress)Frontend.Data.DataManager.OwnPlayer.FTUEProgress;

						Array enumValues = Enum.GetValues(typeof(MD.ERegionObjectType));

						foreach (MD.ERegionObjectType enumValue in enumValues)
						{
							VisibilityControl visibState = regionView.GetVisibilityControl(enumValue);
							if (visibState == null)
							{
								continue;
							}

							visibState.Update(regionView.Camera.ZoomFactor, ftueProgress);
						}
					}
					break;
			}
			BaseView.Cheat(_cheat, _bIsEnabled);
			RegionView.Cheat(_cheat, _bIsEnabled);
			m_Cheats[_cheat] = _bIsEnabled;
		}

		/// <summary>
		/// Cheats never set count as disabled.
		/// </summary>
		public bool CheatIsEnabled(ECheat _cheat)
		{
			return m_Cheats.ContainsKey(_cheat) && m_Cheats[_cheat];
		}

		/// <summary>
		/// Any failure reading the onboard status is swallowed, so crash reporting always gets a
		/// dictionary, possibly an empty one.
		/// </summary>
		internal static Dictionary<string, string> CollectCrashDetails()
		{
			Dictionary<string, string> customFields = new Dictionary<string, string>();
			try
			{
				customFields.Add("OnboardStatus", DataManager.OnboardStatus.ToString());
			}
			catch (Exception)
			{
			}
			return customFields;
		}
		#endregion

		/// <summary>
		/// Acts only once the sound manager is ready; it mutes the master channel and pauses the
		/// manager.
		/// </summary>
		public void AudioPause()
		{
			if (m_SoundManager != null && m_SoundManager.IsReady)
			{
				AudioChannels.Master.Mute = true;
				m_SoundManager.IsPaused = true;
			}
		}

		public void AudioResume()
		{
			if (m_SoundManager != null && m_SoundManager.IsReady)
			{
				AudioChannels.Master.Mute = false;
				m_SoundManager.IsPaused = false;
				UpdateMusicMute();
			}
		}

		/// <summary>
		/// Music is muted when ShouldBeSilent holds or the Music option reads "off"; onMode is true
		/// in the off case.
		/// </summary>
		private void UpdateMusicMute()
		{
			if (m_SoundManager != null && m_SoundManager.IsReady)
			{
				bool onMode = String.Equals(ConfigManager.GetValue<String>(OptionsWindow.EConfigGroups.Sound.ToString(), OptionsWindow.EConfigSoundEntries.Music.ToString(), "on"), "off");

				AudioChannels.Music.Mute = ShouldBeSilent || onMode;
			}
		}

		/// <summary>
		/// Reports 1, meaning loaded, when the sound engine is not initialised, so UI waiting on a
		/// sound does not wait on it.
		/// </summary>
		private void m_NUIManager_IsSoundLoadedRequest(string _sSoundId, out int _isLoaded)
		{
			if (!SyraLin.Sound.Manager.Instance.IsInitialized)
			{
				_isLoaded = 1;
				return;
			}
			_isLoaded = SyraLin.Sound.Manager.Instance.EventProvider.IsLoaded(new SyraLin.Sound.Identifier("", _sSoundId)) ? 1 : 0;
		}

		private void m_NUIManager_OnSoundUnloadRequest(string _sSoundId)
		{
			SyraLin.Sound.Manager.Instance.EventProvider.Unload(new SyraLin.Sound.Identifier("", _sSoundId));
		}

		/// <summary>
		/// Without a sound engine the callback succeeds at once. With a callback, an empty id or a
		/// refused load reports false. Without one, a non-empty id is loaded with no result
		/// reported.
		/// </summary>
		private void m_NUIManager_OnSoundLoadRequest(string _sSoundId, Action<bool> _callback)
		{
			if (!SyraLin.Sound.Manager.Instance.IsInitialized)
			{
				if (_callback != null)
				{
					_callback(true);
				}
				return;
			}


			SyraLin.Sound.Identifier identifier = new SyraLin.Sound.Identifier("", _sSoundId);
			if (_callback == null)
			{
				if (!String.IsNullOrEmpty(_sSoundId))
				{
					SyraLin.Sound.Manager.Instance.EventProvider.Load(identifier);
				}
			}
			else
			{
				if (String.IsNullOrEmpty(_sSoundId))
				{
					_callback(false);
				}
				else
				{
					if (!SyraLin.Sound.Manager.Instance.EventProvider.Load(identifier, delegate(bool b)
					{
						_callback(b);
					}))
					{
						_callback(false);
					}
				}
			}
		}

		private void m_NUIManager_OnPlaySound(string _sSoundId)
		{
			PlaySoundOnce(new SyraLin.Sound.Identifier("", _sSoundId));
		}

		/// <summary>
		/// Plays a sound once in the current view's sound scene, so m_CurrentView must be set. With
		/// a node link, the sound node is attached to the link's parent and tracked, so
		/// LinkOneShotSoundDisposed can detach it. After loading, _onLoaded runs, parameters are
		/// applied and the sound starts, restarting if already started; a failed load throws.
		/// </summary>
		public void PlaySoundOnce(SyraLin.Sound.Identifier _soundIdentifier, SyraLin.Scene.INodeLink _nodeLink = null, Dictionary<string, float> _parameters = null, Action<SyraLin.Sound.Node> _onLoaded = null)
		{
			if (!SyraLin.Sound.Manager.Instance.IsInitialized)
			{
				return;
			}

			if (m_CurrentView.SoundScene != null)
			{
				SyraLin.Sound.Node node2 = new SyraLin.Sound.Node(m_CurrentView.SoundScene, _nodeLink, SyraLin.Sound.Node.EStopMode.KeyOff, SyraLin.Sound.Node.EStoppedBehavior.Release);
				if (_nodeLink != null)
				{
					node2.OnDisposed += LinkOneShotSoundDisposed;
					m_dActiveSoundNodes[node2] = _nodeLink.Parent;
					_nodeLink.Parent.AddAction(node2);
				}
				node2.Load(_soundIdentifier, delegate(SyraLin.Sound.Node _node)
				{
					if (_node == null)
					{
						throw new InvalidOperationException("Could not load sound: " + _soundIdentifier.Name + ", ID=" + _soundIdentifier.IdString);
					}
					if (_onLoaded != null)
					{
						_onLoaded(_node);
					}
					if (_parameters != null)
					{
						foreach (KeyValuePair<string, float> parameter in _parameters)
						{
							_node.SetParameter(parameter.Key, parameter.Value);
						}
					}
					_node.Start(SyraLin.Sound.Node.EStartMode.RestartIfStarted);

				}, SyraLin.Sound.Node.ELoadBehavior.DontReplace);
			}
		}

		/// <summary>
		/// Positional variant: it creates a helper node in the current view's scene at _position,
		/// attaches the sound to it and tracks the pair. NodeOneShotSoundDisposed removes the
		/// helper from the scene when the sound node is disposed.
		/// </summary>
		public void PlaySoundOnce(SyraLin.Sound.Identifier _soundIdentifier, Vector3 _position, Dictionary<string, float> _parameters = null, Action<SyraLin.Sound.Node> _onLoaded = null)
		{
			if (!SyraLin.Sound.Manager.Instance.IsInitialized)
			{
				return;
			}

			if(m_CurrentView.SoundScene != null)
			{
				SyraLin.Draw.Node node = new SyraLin.Draw.Node(m_CurrentView.Scene, null, true);
				node.SetLocalCoordinates(new CoordinateSystem(Matrix.FromTranslation(_position)));
				SyraLin.Scene.DefaultNodeLink nodeLink = new SyraLin.Scene.DefaultNodeLink(node);

				SyraLin.Sound.Node node2 = new SyraLin.Sound.Node(m_CurrentView.SoundScene, nodeLink, SyraLin.Sound.Node.EStopMode.KeyOff, SyraLin.Sound.Node.EStoppedBehavior.Release);
				node.AddAction(node2);
				m_dActiveSoundNodes[node2] = node;

				node2.OnDisposed += NodeOneShotSoundDisposed;

				node2.Load(_soundIdentifier, delegate(SyraLin.Sound.Node _node)
				{
					if (_node == null)
					{
						throw new InvalidOperationException("Could not load sound: " + _soundIdentifier.Name + ", ID=" + _soundIdentifier.IdString);
					}

					if (_onLoaded != null)
					{
						_onLoaded(_node);
					}

					if (_parameters != null)
					{
						foreach (KeyValuePair<string, float> parameter in _parameters)
						{
							_node.SetParameter(parameter.Key, parameter.Value);
						}
					}
					_node.Start(SyraLin.Sound.Node.EStartMode.RestartIfStarted);

				}, SyraLin.Sound.Node.ELoadBehavior.DontReplace);
			}
		}

		/// <summary>
		/// Unsubscribes, detaches the sound from its parent node and forgets the pair; the parent
		/// node itself stays in the scene.
		/// </summary>
		private void LinkOneShotSoundDisposed(SyraLin.Sound.Node _node)
		{
			_node.OnDisposed -= LinkOneShotSoundDisposed;
			m_dActiveSoundNodes[_node].RemoveAction(_node);
			m_dActiveSoundNodes.Remove(_node);
		}

		private void NodeOneShotSoundDisposed(SyraLin.Sound.Node _node)
		{
			_node.OnDisposed -= NodeOneShotSoundDisposed;
			m_dActiveSoundNodes[_node].RemoveAction(_node);
			m_dActiveSoundNodes[_node].RemoveFromScene();
			m_dActiveSoundNodes.Remove(_node);
		}

		/// <summary>
		/// Returns the array itself, including the tag locales added in non-Live environments.
		/// </summary>
		public string[] SupportedLocales
		{
			get { return s_aAllLoca; }
		}

		public string CurrentLoca
		{
			get
			{
				return m_CurrentLoca;
			}
		}
		/// <summary>
		/// Resolves the locale. A saved option that is in the list wins. With no option, the system
		/// culture name is used with - replaced by _. An exact five-character match wins, then the
		/// first entry with the same two-letter prefix, otherwise the first entry. So de-DE gives
		/// de_DE, fr-CA gives fr_FR, and pt-BR gives en_US.
		/// </summary>
		public string GetLoca()
		{
			string locaSetting = ConfigManager.GetValue<string>("Options", "loca", null);
			if (!String.IsNullOrEmpty(locaSetting) && Array.IndexOf(s_aAllLoca, locaSetting) != -1)
			{
				return locaSetting;
			}

			if (String.IsNullOrEmpty(locaSetting))
			{
				locaSetting = SyraLin.Config.SystemConfiguration.SystemCulture.Name.Replace("-", "_");
			}

			if (locaSetting.Length == 5 && Array.IndexOf(s_aAllLoca, locaSetting) != -1)
			{
				return locaSetting;
			}

			if (locaSetting.Length >= 2)
			{
				locaSetting = locaSetting.Substring(0, 2);

				for (int i = 0; i < s_aAllLoca.Length; ++i)
				{
					if (s_aAllLoca[i].Substring(0, 2) == locaSetting)
					{
						return s_aAllLoca[i];
					}
				}
			}
			return s_aAllLoca[0];
		}

		internal View.IntroView IntroView
		{
			get;
			private set;
		}

		internal Frontend.View.RegionView RegionView
		{
			get;
			private set;
		}

		internal Frontend.View.ContinentView ContinentView
		{
			get;
			private set;
		}

		internal Frontend.View.BaseView BaseView
		{
			get;
			private set;
		}

		internal Frontend.View.CombatView CombatView
		{
			get;
			private set;
		}

		internal Frontend.View.NewsView NewsView
		{
			get;
			private set;
		}

		public Frontend.View.EViewType CurrentViewType
		{
			get { return m_CurrentViewType; }
		}

		/// <summary>
		/// Read from m_Views by the current type rather than from m_CurrentView; both are updated
		/// together when a transition completes.
		/// </summary>
		public Frontend.View.View CurrentView
		{
			get { return m_Views[(int)m_CurrentViewType]; }
		}

		#region Audio Properties
		public SyraLin.Base.Timer Timer
		{
			get { return m_Timer; }
		}
		#endregion

		public MessengerFrontend.MessengerWindow Messenger
		{
			get { return m_Messenger; }
		}

		internal ClientPremiumCurrencyShop ClientPremiumCurrencyShop
		{
			get { return m_ClientPremiumCurrencyShop; }
		}

		public Frontend.Data.PlayerInventory PlayerInventory 
		{ 
			get { return m_PlayerInventory;} 
		}

		public Frontend.UI.UIScreenManager UIScreenManager
		{
			get { return m_UIScreenManager; }
		}

		public SyraLin.Math.BoundingRect UIViewPort
		{
			get { return m_UIViewPort; }
			set
			{
				if (m_UIViewPort.Equals(value) == false)
				{
					m_UIViewPort = value;
					if (UIViewportChanged != null)
					{
						UIViewportChanged();
					}
				}
			}
		}

		private Changed UIViewportChanged;

		public event System.EventHandler ViewChanged;

		public event Changed BeforeViewChanged;

		public BackgroundMusicHandler MusicHandler { get; private set; }

		public StoryManager StoryEventManager
		{
			get { return m_StoryManager; }
		}

		public DateTime StartTime
		{
			get { return m_StartTime; }
		}

		public LoadingOverlayWindow LoadingOverlayWindow
		{
			get { return m_LoadingOverlayWindow; }
		}

		public Achievements.ResourceOverflowController OverflowController
		{
			get { return m_ResourceOverflowController; }
		}

		/// <summary>
		/// A change refreshes the messenger button's visibility.
		/// </summary>
		public bool AnyCardShopWindowIsOpen
		{
			get
			{
				return m_bAnyCardShopWindowIsOpen;
			}
			set
			{
				if(m_bAnyCardShopWindowIsOpen != value)
				{
					m_bAnyCardShopWindowIsOpen = value;
					MainUI.MainWindow.UpdateMessengerButtonVisibility();
				}
			}
		}
		#region Other Methodes
		/// <summary>
		/// Locks the queue so other threads can enqueue; the action runs at the end of the next
		/// RenderFrame.
		/// </summary>
		public void EnqueueAction(Action _action)
		{
			lock(m_ActionQueue)
			{
				m_ActionQueue.Enqueue(_action);
			}
		}

		/// <summary>
		/// Lowers quality by memory and screen. Under 2 GB brush sheets are used, at most 1 GB
		/// skips one mip, and at most 0.5 GB skips two mips, skips a UI mip and disables post
		/// effects. A longer screen side of 1920 or less skips at least one mip, and under 200 DPI
		/// the glyph texture is halved. So 1.5 GB, 1280x720 and 160 DPI give brush sheets, skip 1
		/// and glyph size 1024; Max keeps the strongest reduction.
		/// </summary>
		protected void CheckSystemHardware()
		{
			long physicalMem = SystemConfiguration.PhysicalMemorySize;
			Vector2 displaySize = SystemConfiguration.ScreenSize;
			
			if (physicalMem < 2147483648) // 2 GB
			{
				m_UseBrushSheet = true;
			}

			if (physicalMem <= 1073741824) // 1 GB
			{
				m_SkipTextureMipmaps = Math.Max(1, m_SkipTextureMipmaps);
			}

			if (physicalMem <= 536870912) // 0.5 GB
			{
				m_SkipTextureMipmaps = Math.Max(2, m_SkipTextureMipmaps);
				m_SkipUITextureMipmaps = Math.Max(1, m_SkipUITextureMipmaps);
				m_UsePostFx = false; 
			}

			float r = Math.Max(displaySize.X, displaySize.Y);
			if (r <= 1920) // < Full HD
			{
				m_SkipTextureMipmaps = Math.Max(1, m_SkipTextureMipmaps);
			}

			if (Math.Max(SystemConfiguration.ScreenDPI.X, SystemConfiguration.ScreenDPI.Y) < 200)
			{
				m_UIGlyphTextureSize = 1024;
			}
		}

		/// <summary>
		/// Routes one input event. A release during a transition triggers resource diagnostics even
		/// with input disabled. When input is enabled, a release ends the HideUI cheat, and a press
		/// closes tooltips and closes the inventory window if the press falls outside it. Key-up
		/// 0x08 goes to the back-button controller, and the event is then offered to the UI
		/// library. The current view receives only events nobody consumed.
		/// </summary>
		private void InputManagerOnEvent(SyraLin.Input.Event _e)
		{
			if (Version.UseOldVersion)
			{
				InputManagerOnEventOld(_e);
				return;
			}

			if ((_e.Source == InputType.Touch && _e.EventType == (int)TouchEvent.Up) ||
				(_e.Source == InputType.Mouse && _e.EventType == (int)MouseEvent.Up))
			{
				if (m_ResManager != null && m_TransitionWindow != null && m_TransitionWindow.IsOpen)
				{
					m_ResManager.DiagResourceReady();
				}
			}
			if (!InputEventsEnabled)
			{
				return;
			}

			bool uiEventConsumed = false;

			if ((_e.Source == InputType.Touch && _e.EventType == (int)TouchEvent.Up) ||
				(_e.Source == InputType.Mouse && _e.EventType == (int)MouseEvent.Up))
			{
				if (CheatIsEnabled(ECheat.HideUI))
				{
					Cheat(ECheat.HideUI, false);
				}
			}
			else if ((_e.Source == InputType.Touch && _e.EventType == (int)TouchEvent.Down) ||
				(_e.Source == InputType.Mouse && _e.EventType == (int)MouseEvent.Down))
			{
				CloseAnyOpenToolTip();

				if ((MainUI != null))
				{
					if (MainUI.InventoryWindowIsOpen)
					{
						if (MainUI.InventoryWindow.Rect.Contains(new Vector2(_e.X, _e.Y)) == false)
						{
							MainUI.InventoryWindowIsOpen = false;
						}
					}
				}
			}

			if (_e.Source == InputType.Keyboard && _e.EventType == (int)KeyboardEvent.Up && _e.Data == 0x08)
			{
				uiEventConsumed = BtnBackController.Instance.HandleBtnBack(_e);
			}
			EventType nuiEvent;
			if (NUIInputEventsEnabled && ConvertInputEvent(_e, out nuiEvent))
			{
				if (m_NUIManager.FireEvent(nuiEvent, new MouseEventData()
				{
					Index = _e.Data,
					X = (int)_e.X,
					Y = (int)_e.Y
				}))
				{
					uiEventConsumed = true;
				}
			}

			if (!uiEventConsumed && m_CurrentView != null)
			{
				m_CurrentView.DispatchInputEvent(_e);
			}
		}

		/// <summary>
		/// Same routing, without closing the inventory window on an outside press.
		/// </summary>
		private void InputManagerOnEventOld(SyraLin.Input.Event _e)
		{
			if ((_e.Source == InputType.Touch && _e.EventType == (int)TouchEvent.Up) ||
				(_e.Source == InputType.Mouse && _e.EventType == (int)MouseEvent.Up))
			{
				if (m_ResManager != null && m_TransitionWindow != null && m_TransitionWindow.IsOpen)
				{
					m_ResManager.DiagResourceReady();
				}
			}
			if (!InputEventsEnabled)
			{
				return;
			}

			bool uiEventConsumed = false;

			if ((_e.Source == InputType.Touch && _e.EventType == (int)TouchEvent.Up) ||
				(_e.Source == InputType.Mouse && _e.EventType == (int)MouseEvent.Up))
			{
				if (CheatIsEnabled(ECheat.HideUI))
				{
					Cheat(ECheat.HideUI, false);
				}
			}
			else if ((_e.Source == InputType.Touch && _e.EventType == (int)TouchEvent.Down) ||
				(_e.Source == InputType.Mouse && _e.EventType == (int)MouseEvent.Down))
			{
				CloseAnyOpenToolTip();
			}

			if (_e.Source == InputType.Keyboard && _e.EventType == (int)KeyboardEvent.Up && _e.Data == 0x08)
			{
				uiEventConsumed = BtnBackController.Instance.HandleBtnBack(_e);
			}
			EventType nuiEvent;
			if (NUIInputEventsEnabled && ConvertInputEvent(_e, out nuiEvent))
			{
				if (m_NUIManager.FireEvent(nuiEvent, new MouseEventData()
				{
					Index = _e.Data,
					X = (int)_e.X,
					Y = (int)_e.Y
				}))
				{
					uiEventConsumed = true;
				}
			}

			if (!uiEventConsumed && m_CurrentView != null)
			{
				m_CurrentView.DispatchInputEvent(_e);
			}
		}

		/// <summary>
		/// Maps engine input to UI events; wheel direction comes from Z, positive meaning up.
		/// Unmapped events return false with TouchCancel as the out value.
		/// </summary>
		private bool ConvertInputEvent(SyraLin.Input.Event _e, out EventType _nuiEvent)
		{
			switch (_e.Source)
			{
				case InputType.Mouse:
					switch ((MouseEvent)_e.EventType)
					{
						case MouseEvent.Move:
							_nuiEvent = EventType.MouseMove;
							return true;
						case MouseEvent.Up:
							_nuiEvent = EventType.MouseButtonUp;
							return true;
						case MouseEvent.Down:
							_nuiEvent = EventType.MouseButtonDown;
							return true;
						case MouseEvent.Click:
							_nuiEvent = EventType.MouseButtonClick;
							return true;
						case MouseEvent.DoubleClick:
							_nuiEvent = EventType.MouseButtonDoubleClick;
							return true;
						case MouseEvent.Wheel:
							_nuiEvent = _e.Z > 0 ? EventType.MouseWheelUp : EventType.MouseWheelDown;
							return true;
					}
					break;
				case InputType.Touch:
					switch ((TouchEvent)_e.EventType)
					{
						case TouchEvent.Move:
							_nuiEvent = EventType.TouchMove;
							return true;
						case TouchEvent.Up:
							_nuiEvent = EventType.TouchEnd;
							return true;
						case TouchEvent.Down:
							_nuiEvent = EventType.TouchStart;
							return true;
						case TouchEvent.SingleTap:
							_nuiEvent = EventType.TouchTap;
							return true;
						case TouchEvent.DoubleTap:
							_nuiEvent = EventType.TouchDoubleTap;
							return true;
						case TouchEvent.Cancel:
							_nuiEvent = EventType.TouchCancel;
							return true;
						case TouchEvent.PointerDown:
							_nuiEvent = EventType.PointerDown;
							return true;
						case TouchEvent.PointerUp:
							_nuiEvent = EventType.PointerUp;
							return true;

						case TouchEvent.StartScale:
							_nuiEvent = EventType.StartScale;
							return true;
						case TouchEvent.Scale:
							_nuiEvent = EventType.Scale;
							return true;
						case TouchEvent.EndScale:
							_nuiEvent = EventType.EndScale;
							return true;
						case TouchEvent.Scroll:
							_nuiEvent = EventType.Scroll;
							return true;
						case TouchEvent.LongPressed:
							_nuiEvent = EventType.LongPressed;
							return true;
					}
					break;
				case InputType.Keyboard:
					switch ((KeyboardEvent)_e.EventType)
					{
						case KeyboardEvent.Down:
							_nuiEvent = EventType.KeyDown;
							return true;
						case KeyboardEvent.Up:
							_nuiEvent = EventType.KeyUp;
							return true;
						case KeyboardEvent.Press:
							_nuiEvent = EventType.KeyPress;
							return true;
					}
					break;
			}
			_nuiEvent = EventType.TouchCancel;
			return false;
		}

		/// <summary>
		/// Shows the intro, zeroes the stored size so the next frame rebuilds size-dependent state,
		/// and flags the reset for GetInitProgress.
		/// </summary>
		private void DeviceOnBeforeReset(IDevice device)
		{
			SwitchToView(EViewType.Intro);

			m_oldWidth = 0;
			m_oldHeight = 0;

			m_DeviceHasReseted = true;
		}

		/// <summary>
		/// Keeps messenger push notifications in step with the own player's client config.
		/// </summary>
		private void OnClientConfigChange(ChangeReason reason)
		{
			if (m_Messenger != null)
			{
				m_Messenger.SetNotificationsEnabled(DataManager.OwnPlayer.ClientConfig.MessengerPushNotifications);
			}
		}
		#endregion

		/// <summary>
		/// Version-change hooks: Reset clears the statics, Restart rebuilds them, and Init bumps
		/// the shared reset counter.
		/// </summary>
		internal static void VersionChangeReset()
		{
			ResetStaticFields();
		}

		internal static void VersionChangeRestart()
		{
			ReinitializeStaticFields();
		}

		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
		}
	}
}
