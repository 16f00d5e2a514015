/*
 * BaseView builds and drives the 3D scene for a base screen. The constructor sets up a 3-unit
 * grid, a scene with a color pass and a shadow pass, a fifteen-entry per-scene data layout, and a
 * camera whose scale ratio is measured against the device viewport. It also creates a sound scene
 * and a shared timer, and registers the view with the achievement controller. InitUI is a separate
 * step that builds the UI and the floc controller once the view exists. The static preload methods
 * fill the shared resource set that the constructor's texture load uses, so PreloadResources has
 * to run before any BaseView is constructed.
 */
using System;
using System.Collections.Generic;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.DataExtensions;
using Frontend.UI;
using Frontend.View.Base;
using Frontend.View.Base.Effects;
using Frontend.View.Base.VisEntities;
using Frontend.View.Base.ViewModes;
using Frontend.View.Camera;
using GameState;
using GameStateServer;
using GameStaticData;
using SyraLin.Base;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Draw.Mesh;
using SyraLin.Math;
using SyraLin.Math.Base;
using SyraLin.Network;
using SyraLin.Sound;
using SimulationShared;
using SimulationShared.Support;

namespace Frontend.View
{
	public partial class BaseView : ViewEx<ViewMode<EModeType, BaseView>, EModeType, BaseView>, IAchievementDataProviderCurrentViewMode, IAchievementDataProviderBaseCurrentSelection, IAchievementDataProviderCombatPointsState, IAchievementDataProviderBaseResearchState, IAchievementDataProviderBaseFuelRodCount, IAchievementDataProviderBaseFuelRodUseCount, IAchievementDataProviderPlayerHasResources, IAchievementDataProviderPlayerHasItem
	{
		public bool PostFX;

		public bool ShowShadows = true;

		private Random m_RND;

		private bool m_bShowBaseUIElements = true;

		private global::Frontend.UI.BaseUI m_UI;

		private IBase m_Base;

		private INPCBase m_NpcBase;

		private uint m_iCurrentBasePosition;

		private BaseTerrain m_BaseTerrain;

		private bool m_bBaseChanged;

		private long m_iCurrentBaseId;

		/// <summary>
		/// Starts at int.MaxValue even though the field is a uint; it is a separate field from
		/// m_iCurrentBasePosition above, which starts at zero.
		/// </summary>
		private uint m_CurrentBasePosition = int.MaxValue;

		private bool m_BlockDoubleTapScaling;

		private global::Frontend.View.Base.VisEntities.VisBuilding m_DefenseResearchBuilding;

		private global::Frontend.View.Base.VisEntities.VisBuilding m_OffenseResearchBuilding;

		private global::Frontend.View.Base.VisEntities.VisBuilding m_NuclearPowerPlant;

		private List<global::Frontend.View.Base.VisEntities.VisBuilding> m_PlacedBuildings = new List<global::Frontend.View.Base.VisEntities.VisBuilding>();

		private Dictionary<IntVector2, global::Frontend.View.Base.VisEntities.VisResource> m_dPlacedRessources = new Dictionary<IntVector2, global::Frontend.View.Base.VisEntities.VisResource>();

		private Dictionary<IntVector2, global::Frontend.View.Base.VisEntities.VisTerrainObject> m_dPlacedTerrainObjects = new Dictionary<IntVector2, global::Frontend.View.Base.VisEntities.VisTerrainObject>();

		private Dictionary<IntVector2, global::Frontend.View.Base.VisEntities.VisRuin> m_dPlacedRuins = new Dictionary<IntVector2, global::Frontend.View.Base.VisEntities.VisRuin>();

		private List<global::Frontend.View.Base.VisEntities.VisSpawner> m_aPlacedSpawners = new List<global::Frontend.View.Base.VisEntities.VisSpawner>();

		private List<SupportUnit> m_aSupportUnits = new List<SupportUnit>();

		private SupportHelper m_SupportHelper;

		private SupportInfoResult m_CurrentSupportResult;

		private long m_iNextSupportChangeStep;

		private int m_ActiveInputPointer = -1;

		private global::Frontend.View.Base.VisEntities.VisEntity m_SelectedEntity;

		private Vector2 m_InputDownPosition = Vector2.Zero;

		private Vector3 m_LastMousePosition = Vector3.Zero;

		private CameraDrag m_ViewModeCameraDrag;

		private CameraScale m_ViewModeCameraScale;

		private Tracker m_BaseTracker;

		private List<int> m_ActiveInputPointers = new List<int>();

		private EBaseViewMode m_BaseViewMode = EBaseViewMode.OwnBase;

		private int m_BaseTerrainLevel;

		private Dictionary<int, ILevelUpgrade> m_dOngoingLevelUpgrades = new Dictionary<int, ILevelUpgrade>();

		private Dictionary<Vector3, VisEffect> m_dGuidedAchievementEffects = new Dictionary<Vector3, VisEffect>();

		private Dictionary<Vector3, CachedAvmHighlight> m_dCurrentHighlights = new Dictionary<Vector3, CachedAvmHighlight>();

		private Timer m_Timer;

		private float m_DeviceScaleRatio;

		private int m_iShowUIDefBoostWarningValueOnBaseCreated;

		private int m_iCurrentFuelRodUseCount;

		private short m_iFuelRodActiveSlot;

		private Dictionary<EResourceType, long> m_NpcLootData;

		private DateTime m_StartViewing;

		private int[,] m_RandomLayout;

		private FlocController m_FlocController;

		private ICancelableAssyncResult m_CommandGetSupportInfo;

		private ICancelableAssyncResult m_CommandGetPlayersState;

		private ICancelableAssyncResult m_CommandGetTargetInfo;

		private ICancelableAssyncResult m_CommandBaseEnsureUnitData;

		private long m_iPlayerAllianceId;

		private ExpansionEffect m_ExpansionEffect;

		private bool m_bNPCUpToDate;

		private VisEnvironment m_VisEnvironment;

		private BaseBackground m_SkyMaterial;

		private Mesh m_SkyMesh;

		/// <summary>
		/// Shared by every BaseView instance. PreloadResources creates it, and
		/// PreloadExtensionResources and the constructor's white-texture load reuse it, so it stays
		/// null until PreloadResources has run.
		/// </summary>
		private static ResourceSet s_ResourceSet;

		private DateTime m_LeaveAppAttemptTime = DateTime.UtcNow;

		public event BaseChangedDelegate BaseChanged;

		public BaseView(IDevice device, ResourceManager resManager)
		{
			MDBase @base = MDMain.Instance.Base;
			// The grid resolution is 3 on every axis, so one grid cell spans 3 world units. The
			// camera border margins below are converted from cells with this value.
			base.GridResolution = new Vector3(3f, 3f, 3f);
			SceneBoundingBox = @base.SceneBoundingBox.ToBoundingBox();
			base.Scene = new global::SyraLin.Draw.Scene(device, SceneBoundingBox, 6, resManager);
			base.Scene.RegisterRenderPass(0, "COLOR", defaultPass: true);
			base.Scene.RegisterRenderPass(1, "SHADOW", false);
			// The entries are addressed by their position in this array when SetSceneData is
			// called: 5 is AmbientLightGrid, 6 is LightGridScaleAndOffset, 11 is ShadowMap and 12
			// is ShadowParameter. Reordering the array therefore changes what those numeric calls
			// write.
			InstanceDataLayout dataLayout = new InstanceDataLayout(new InstanceDataLayout.Entry[15]
			{
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("AmbientLightColor"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("DiffuseLightColor"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("DiffuseLightDirection"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("FogParameter"), false, new Vector2(1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector2)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("FogColor"), false, new Vector3(1f, 1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("AmbientLightGrid"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("LightGridScaleAndOffset"), false, new Vector4(1f, 1f, 0f, 0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector4)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("CloudMap"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("CloudScaleAndOffset"), false, new Vector4(0f, 0f, 0f, 0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector4)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("Free1"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("Free2"), false, new Vector4(1f, 0.5f, 0.001f, 0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector4)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("ShadowMap"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("ShadowParameter"), false, new Vector4(0f, 0f, 0f, 0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector4)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("FogMap"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
				new InstanceDataLayout.Entry(global::SyraLin.Math.Base.Crc32.FromString("CloudParameter"), false, new Vector2(1f, 1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector2))
			});
			resManager.OnTextureRegistered += ResManagerTextureRegistered;
			VisCamera.RectMargin visibleRect = default(VisCamera.RectMargin);
			// Each margin is truncated to an int number of cells, then scaled to world units. Top
			// and Bottom use the Z resolution and Left and Right use X, so 4 cells on top gives 4
			// * 3 = 12 units.
			visibleRect.Top = (float)(int)@base.CameraSettings.MovementBorderOverSizeTop * base.GridResolution.Z;
			visibleRect.Left = (float)(int)@base.CameraSettings.MovementBorderOverSizeLeft * base.GridResolution.X;
			visibleRect.Bottom = (float)(int)@base.CameraSettings.MovementBorderOverSizeBottom * base.GridResolution.Z;
			visibleRect.Right = (float)(int)@base.CameraSettings.MovementBorderOverSizeRight * base.GridResolution.X;
			Camera = new VisCamera(this, BoundingBox.Empty, visibleRect, MathTools.DegreesToRadians(@base.CameraSettings.CameraMinPitch), MathTools.DegreesToRadians(@base.CameraSettings.CameraMaxPitch), MathTools.DegreesToRadians(@base.CameraSettings.TopBorderMaxPitch), (int)@base.CameraSettings.CameraDefaultHeight, (int)@base.CameraSettings.CameraMinHeight, (int)@base.CameraSettings.CameraMaxHeight, (int)@base.CameraSettings.TopBorderHeight, false);
			Camera.FOV = MathTools.DegreesToRadians(@base.CameraSettings.CameraFOV);
			Camera.FarZ = 150f;
			Camera.NearZ = 10f;
			Camera.SetDefaultZoom();
			m_ViewModeCameraDrag = new CameraDrag();
			m_ViewModeCameraScale = new CameraScale();
			// The current pose is saved because the camera is briefly pointed straight down for
			// the width measurement and must be restored afterwards.
			Vector3 position = Camera.Position;
			Vector3 direction = Camera.Direction;
			Camera.Direction = new Vector3(0f, -1f, 0f);
			Camera.Position = new Vector3(0f, @base.CameraSettings.VisibleCameraHeight, 0f);
			// Rays through the left and right edges at mid-height are intersected with the ground
			// plane at height 0, and their distance is the world width the screen shows from
			// VisibleCameraHeight.
			Vector3 worldPositionFromRay = GetWorldPositionFromRay(GetScreenToWorldRay(new Vector2(0f, (float)Application.Instance.ViewportHeight / 2f), _bRaw: false), 0f);
			Vector3 worldPositionFromRay2 = GetWorldPositionFromRay(GetScreenToWorldRay(new Vector2((float)Application.Instance.ViewportWidth, (float)Application.Instance.ViewportHeight / 2f), _bRaw: false), 0f);
			// With a configured VisibleWidth of 60 and a measured width of 40, the ratio is 60 /
			// 40 = 1.5. Devices with wider or narrower viewports get different ratios, so the same
			// configured width is shown on screen.
			m_DeviceScaleRatio = @base.CameraSettings.VisibleWidth / Vector3.Distance(worldPositionFromRay, worldPositionFromRay2);
			// The saved direction and position are restored before the ratio is applied, so the
			// pose set up by SetDefaultZoom is kept.
			Camera.Direction = direction;
			Camera.Position = position;
			Camera.SetScaleRatio(m_DeviceScaleRatio);
			// The layout has to be set before the scene data is reset and written, because the
			// numeric slots used next are defined by it.
			base.Scene.SetDataLayout(dataLayout);
			ResetSceneData();
			SetSceneData();
			// Zeroes LightGridScaleAndOffset, replacing the layout default of (1, 1, 0, 0).
			base.Scene.SetSceneData(6, new Vector4(0f, 0f, 0f, 0f));
			// The environment is created after the scene data is in place and receives the same
			// bounding box as the scene.
			m_VisEnvironment = new VisEnvironment(this, LightScale, SceneBoundingBox);
			Camera.ZoomFactorChanged += OnCameraZoomFactorChanged;
			Camera.PositionChanged += OnCameraPositionChanged;
			// The load is asynchronous. Slot 5 (AmbientLightGrid) is filled with a white color
			// texture only when the callback fires, so until then the slot holds whatever
			// ResetSceneData and SetSceneData left there.
			resManager.LoadTexture("@System:color/255,255,255,255", delegate(ITexture texture, object context)
			{
				base.Scene.SetSceneData(5, texture);
			}, null, s_ResourceSet);
			base.SoundScene = new global::SyraLin.Sound.Scene(SceneBoundingBox, 6);
			m_Timer = new Timer();
			// Giving the scene the view's own timer, with syncing enabled, ties scene time to this
			// Timer instance.
			base.Scene.Timer = m_Timer;
			base.Scene.SyncTimer = true;
			// The casts pick the interface each registration is for. There is one call for each of
			// the eight achievement provider interfaces the class declares.
			AchievementController.Instance.RegisterDataProvider((IAchievementDataProviderBaseCurrentSelection)this);
			AchievementController.Instance.RegisterDataProvider((IAchievementDataProviderCombatPointsState)this);
			AchievementController.Instance.RegisterDataProvider((IAchievementDataProviderBaseResearchState)this);
			AchievementController.Instance.RegisterDataProvider((IAchievementDataProviderBaseFuelRodCount)this);
			AchievementController.Instance.RegisterDataProvider((IAchievementDataProviderBaseFuelRodUseCount)this);
			AchievementController.Instance.RegisterDataProvider((IAchievementDataProviderPlayerHasResources)this);
			AchievementController.Instance.RegisterDataProvider((IAchievementDataProviderCurrentViewMode)this);
			AchievementController.Instance.RegisterDataProvider((IAchievementDataProviderPlayerHasItem)this);
		}

		public void InitUI()
		{
			// Must be called after construction. The constructor already subscribed
			// OnCameraZoomFactorChanged, but the UI and floc controller only exist from here on.
			UI = new global::Frontend.UI.BaseUI(this);
			m_FlocController = new FlocController(this);
			// Runs the zoom handler once so zoom-dependent state is applied with the new UI,
			// without waiting for the camera's zoom to change.
			OnCameraZoomFactorChanged();
		}

		private void ResManagerTextureRegistered(string path, ITexture texture)
		{
			// Only the "@Shadowbuffer" path is handled, and every other registered texture is
			// ignored. The shadow map slots stay unset until that buffer is registered.
			switch (path)
			{
			case "@Shadowbuffer":
				base.Scene.SetSceneData(11, texture);
				// The first two components are the reciprocal of the viewport size, so a 1280 by
				// 720 viewport gives about 0.00078 and 0.00139. ShadowOpacity goes in the third
				// component. These values are captured at registration time and are not recomputed
				// here if the viewport changes.
				base.Scene.SetSceneData(12, new Vector4(1f / (float)Application.Instance.ViewportWidth, 1f / (float)Application.Instance.ViewportHeight, ShadowOpacity, 0f));
				break;
			}
		}

        internal static void PreloadResources(ResourceManager resManager)
        {
            // A new set is created on each call, so calling this again replaces the set that
            // earlier preloads went into.
            s_ResourceSet = new ResourceSet(resManager, bForceLoad: false);
            PreloadAssets(resManager, s_ResourceSet, MDMain.Instance.GetPreload(EPreloadBlock.Base, EPreloadGroup.Base));
            PreloadAssets(resManager, s_ResourceSet, MDMain.Instance.GetPreload(EPreloadBlock.Base, EPreloadGroup.BaseUI));
            // The callback is empty: the effect is only loaded so it is held in s_ResourceSet
            // ahead of use.
            Application.Instance.ResManager.LoadEffect("DATA:fx/infowindow/info_window_asset_backdrop.effect", delegate(SyraLin.Draw.FX.Effect effect, object context)
            {
            }, null, s_ResourceSet);
        }

        /// <summary>
        /// Depends on s_ResourceSet already existing, so it must follow PreloadResources. It adds
        /// the extended block's Base group and loads the Base block's BaseUI group again.
        /// </summary>
        internal static void PreloadExtensionResources(ResourceManager resManager)
        {
            PreloadAssets(resManager, s_ResourceSet, MDMain.Instance.GetPreload(EPreloadBlock.Extended, EPreloadGroup.Base));
            PreloadAssets(resManager, s_ResourceSet, MDMain.Instance.GetPreload(EPreloadBlock.Base, EPreloadGroup.BaseUI));
        }

        /// <summary>
        /// Requires m_Base to be set, because every building it lists is walked.
        /// </summary>
        private void LoadUIMeshs()
        {
            foreach (global::GameState.IBuilding allBuilding in m_Base.AllBuildings)
            {
                // For each building, the UI mesh is preloaded for its data id and current upgrade
                // level, and then the default-state scene mesh is loaded for the view's AssetType.
                PreloadBuildingUIMesh(allBuilding.MDBuildingId, allBuilding.UpgradeLevel);
                MDMeshInfo mesh = allBuilding.GetMesh(AssetType, EMeshState.Default, 0);
                if (mesh != null)
                {
                    // Every load here uses an empty callback and no resource set, so these calls
                    // only start loading through the resource manager. Mesh, skeleton and
                    // effect-set paths all get the "DATA:" prefix.
                    Application.Instance.ResManager.LoadMesh("DATA:" + mesh.FileName, delegate(IMesh mesh1, object context)
                    {
                    });
                    // The skeleton and effect-set loads are skipped when their names are null or
                    // empty, and a building with no default mesh loads nothing beyond its UI mesh.
                    if (!string.IsNullOrEmpty(mesh.SkeletonFileName))
                    {
                        Application.Instance.ResManager.LoadAnimation("DATA:" + mesh.SkeletonFileName, delegate
                        {
                        }, null);
                    }
                    if (!string.IsNullOrEmpty(mesh.EffectSet))
                    {
                        Application.Instance.ResManager.LoadEffectSet("DATA:" + mesh.EffectSet, delegate
                        {
                        }, null);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to ReleaseStaticData. Together with VersionChangeRestart and
        /// VersionChangeInit, these are thin static entry points that forward to the shared
        /// static-data helpers.
        /// </summary>
        internal static void VersionChangeReset()
        {
            ReleaseStaticData();
        }

        internal static void VersionChangeRestart()
        {
            // Delegates to ResetStaticData.
            ResetStaticData();
        }

        internal static void VersionChangeInit()
        {
            // Delegates to IncrementResetCounter.
            IncrementResetCounter();
        }
    }
}
