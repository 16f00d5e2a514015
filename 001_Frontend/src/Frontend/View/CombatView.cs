/*
 * Drives the combat screen: it builds the scene, camera and lighting, turns simulation events from
 * a CombatController into visual entities, projectiles, ruins and effects, and routes input
 * through a stack of view modes for camera drag, zoom and play-out placement. Activate creates and
 * subscribes the controller, then Setup starts an attack, spectate or replay session whose success
 * callback runs CreateBaseObjects. Each frame OnNextFrame steps a phase machine, updates entities
 * through the controller or directly, and detects the end of combat. Loot tallies, guide
 * highlights and six achievement data interfaces read the same entity and play-out dictionaries;
 * Deactivate and Cleanup undo it all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Frontend.View.Camera;
using Frontend.View.Combat;
using Frontend.View.Combat.Effects;
using Frontend.View.Combat.Effects.Impacts;
using Frontend.View.Combat.ViewModes;
using Frontend.View.Combat.VisEntities;
using Frontend.Data;
using Frontend.UI.Windows.Combat.UnitBarWindow;
using GameStaticData;
using GameState;
using GameStateServer;
using SyraLin.Base;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Draw.Mesh;
using SyraLin.Input;
using SyraLin.Localization;
using SyraLin.Math;
using SyraLin.Math.Base;
using SyraLin.Terrain;
using SyraLin.Sound;
using Frontend.DataExtensions;
using Frontend.ExtensionMethods;
using Frontend.Sound;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;

namespace Frontend.View
{
	public class CombatView : ViewEx<ViewMode<Combat.ViewModes.EModeType, CombatView>, Combat.ViewModes.EModeType, CombatView>,
		IAchievementDataProviderCombatState,
		IAchievementDataProviderCombatPlayedOut,
		IAchievementDataProviderCombatCanPlayOut,
		IAchievementDataProviderCombatPlayOutSelection,
		IAchievementDataProviderCombatTWState,
		IAchievementDataProviderCombatResult
	{
		/// <summary>
		/// Loot tally for one resource during an attack. Available is what the defenders can yield
		/// (for command points, the amount at attack start), AmountCollected is the running gain,
		/// and the two ratios carry fractional particle counts between AddLootEffect calls until
		/// they reach a whole particle.
		/// </summary>
		private class LootResouceData
		{	
			public long AmountCollected = 0;
			public long Available = 0;
			public float CollectAmountRatio;
			public float WastedAmountRatio;
		}

		private bool m_AccelerateCombat;
		private ECombatPhase m_eCombatPhase;
		/// <summary>
		/// Seconds of countdown before the phase becomes Running. At -1, its value after
		/// construction and after VersionChangeReset, the CombatPhase setter skips the countdown
		/// and goes straight to Running.
		/// </summary>
		private static float s_CombatStartDelay = -1.0f;
		/// <summary>
		/// Seeded in Activate_OLD from the report's defender base id or from the target base id, so
		/// visual randomness in CreateGround repeats for the same base.
		/// </summary>
		private System.Random m_RND;

		private event Changed<bool> m_eChangedSpectateDelayed;
		private event Changed m_eChangedMode;
		private event Changed Deactivated;
		private event Changed m_eChangedViewLoaded;

		private Frontend.UI.CombatUI m_UI;
		/// <summary>
		/// Screen position of the press owned by m_iActiveInputPointer; RawMove measures the
		/// 20-pixel drag threshold from here.
		/// </summary>
		private Vector2 m_InputDownPosition = Vector2.Zero;
		private Combat.ResourceLootEffect m_LootEffect;

		private Combat.ViewModes.SimpleMode m_ViewModeNone;
		private Combat.ViewModes.CameraDrag m_ViewModeCameraDrag;
		private Combat.ViewModes.CameraScale m_ViewModeCameraScale;
		private Combat.ViewModes.PlayOutUnit m_ViewModePlayOutUnit;
		private Combat.ViewModes.PlayOutConsumableItem m_ViewModePlayOutConsumableItem;
		private Combat.ViewModes.PlayOutTacticalWeapon m_ViewModePlayOutTacticalWeapon;
		private Vector3 m_LastMousePosition = Vector3.Zero;
		private SyraLin.Draw.Mesh.Mesh m_SkyMesh;
		private BaseBackground m_SkyMaterial;
		
		private ECombatMode m_eCombatMode = ECombatMode.None;
		private CombatReport m_ReplayCombatReport = null;
		private SimulationShared.Combat.CombatSetup.ETargetType m_eCurrentTargetType = SimulationShared.Combat.CombatSetup.ETargetType.NPCBase;
		private EUnitBarButtonItemType m_eSelectedPlayOutItemType = EUnitBarButtonItemType.None;
		/// <summary>
		/// -1 means nothing is selected; the play-out selection provider only reports a selection
		/// for ids above zero.
		/// </summary>
		private int m_iSelectedPlayOutItemId = -1;
		public bool ShowShadows = true;
		private bool m_bBlockDoubleTapScaling = false;
		private bool m_bCombatSceneEventListenersHasBeenAdded = false;
		private bool m_bSpectateDelayed;
		/// <summary>
		/// ProgressResource amount from the target loot reply. The combat state provider compares
		/// it with the player's best fuel rod.
		/// </summary>
		private int m_CurrentFuelRod = 0;
		
		private CombatController m_CombatController = null;
		/// <summary>
		/// -1 while no combat is set up; Cleanup restores this value.
		/// </summary>
		private long m_iCurrentBaseId = -1;
		private long m_iIncomingAttackId;
		
		/// <summary>
		/// Filled with CommandPoints, GrindResource and SpeedupResource entries when the controller
		/// enters Attacker state. AddLootEffect and OnCommandPointsChanged index it directly and
		/// expect those keys to exist.
		/// </summary>
		private Dictionary<EResourceType, LootResouceData> m_LootResources = new Dictionary<EResourceType, LootResouceData>();
		
		private SortOrderPool m_ImpactSortOrderPool = new SortOrderPool(20, 300, 5700);
		private SortOrderPool m_ProjectileSortOrderPool = new SortOrderPool(20, 300, 5300);
		private SortOrderPool m_ExplosionSortOrderPool = new SortOrderPool(20, 300, 5900);

		/// <summary>
		/// One pseudo-random int per grid cell, sized by AreaBase.Max and filled in CreateGround;
		/// read through GetRandomGridValue.
		/// </summary>
		private int[,] m_RandomLayout;
		private List<EUnitType> m_CurrentBuffedUnits;
		private SyraLin.Base.Timer m_Timer;
		/// <summary>
		/// Pointer id of the press that owns the current gesture: 0 for the left mouse button, the
		/// touch id for touch, -1 when none.
		/// </summary>
		private int m_iActiveInputPointer = -1;
		/// <summary>
		/// Ratio of the configured VisibleWidth to the ground width the viewport shows from
		/// VisibleCameraHeight. Computed once in the constructor; it scales fog and the camera.
		/// </summary>
		private float m_DeviceScaleRatio;
		/// <summary>
		/// DispatchInputEvent ignores all input while this is false. Activate_OLD sets it; closing
		/// the combat in OnEndOfCombatReached clears it.
		/// </summary>
		private bool m_InputEventsEnabled = false;
		
		/// <summary>
		/// Scene timer value when the Countdown phase began.
		/// </summary>
		private float m_CombatStartTime;
		/// <summary>
		/// Scene time at which the controller entered Ending; -1 means the end has not been reached
		/// or has been handled. OnNextFrame compares it against CombatEndTimeout, and the result
		/// provider only reports while it is -1.
		/// </summary>
		private float m_CheckCombatFinishedTime = -1.0f;

		public bool PostFX;
		
		/// <summary>
		/// For NPC targets: true when the base was not attacked recently, or when it was but is not
		/// damaged. Reported to achievements for forts.
		/// </summary>
		private bool m_bIsConquerableFort = false;
		/// <summary>
		/// Grid distance from the player's main base to the attack target, set in Setup and reset
		/// to 0 in Cleanup.
		/// </summary>
		private double m_DistanceToTarget = 0;
		private ENPCCampUnitVariation m_FTUENPCCampUnitVariation;
		private VisEnvironment m_VisEnvironment;
		
		// Visuals
        private Dictionary<uint, VisEntity> m_VisEntities = new Dictionary<uint, VisEntity>();
		/// <summary>
		/// Objects handed over by BurryEntity that still get per-frame updates. Each one leaves the
		/// list through OnEntityDisposed when it is disposed, and an empty graveyard is one of the
		/// conditions for ending combat.
		/// </summary>
		private new List<VisObject> m_VisEntitiesGraveyard = new List<VisObject>();
		/// <summary>
		/// Live visual projectiles. Disposed ones are pruned in OnCombatControllerIdleNextFrame,
		/// and the list must be empty (or the end timeout passed) before combat ends.
		/// </summary>
		private List<VisProjectile> m_Projectiles = new List<VisProjectile>();
		private List<VisRuin> m_VisRuins = new List<VisRuin>();
		
		/// <summary>
		/// Shared by all instances: created in PreloadResources and switched Active on activation
		/// and off on deactivation.
		/// </summary>
		private static ResourceSet s_ResourceSet;

		/// <summary>
		/// Play-out counts per unit type and per tactical weapon, read by the achievement providers
		/// and cleared in ClearBaseObjects.
		/// </summary>
		private Dictionary<EUnitType, int> m_dPlayedOutUnits = new Dictionary<EUnitType, int>();
		private Dictionary<ETacticalWeapon, int> m_dPlayedOutTW = new Dictionary<ETacticalWeapon, int>();
		
		/// <summary>
		/// Guide highlight effects keyed by world position, so each position holds one highlight;
		/// Dictionary.Add in CreateAchievementGuideHighlight throws if a second highlight lands on
		/// the same position.
		/// </summary>
		private Dictionary<Vector3, VisEffect> m_GuidedAchievementEffects = new Dictionary<Vector3, VisEffect>();
		/// <summary>
		/// Guide lane markers keyed by the integer X of the rounded lane position, one per lane.
		/// </summary>
		private Dictionary<int, UnitDropEffect> m_GuidedAchievementUnitDropEffects = new Dictionary<int, UnitDropEffect>();

		/// <summary>
		/// At most one transporter effect per lane index; EvacuationFinished frees the slot.
		/// </summary>
		private Dictionary<int, EvacuationTransporterEffect> m_EvacuationTransporter = new Dictionary<int, EvacuationTransporterEffect>();

		/// <summary>
		/// Builds the scene, sound scene and camera from the MDMain base record. The order matters:
		/// the camera must exist before the device scale ratio is measured, the ratio is set before
		/// ResetSceneData and SetSceneData push fog, and m_VisEnvironment is created afterwards, so
		/// this first ResetSceneData uses NatureDesert ground parameters. UI is not created here;
		/// InitUI must run before anything that touches UI.
		/// </summary>
		public CombatView(IDevice device, ResourceManager resManager)
			: base()
		{
			MDBase baseRecord = MDMain.Instance.Base;

			// World units per grid cell on each axis; camera margins, positions and sky offsets
			// below are multiplied by it.
			GridResolution = new Vector3(3, 3, 3);
			
			BoundingBox terrainSize = baseRecord.SceneBoundingBox.ToBoundingBox();

			// The scene spans the base record's bounding box; two passes are registered, colour
			// and shadow.
			Scene = new SyraLin.Draw.Scene(device, terrainSize, 6, resManager);
			Scene.RegisterRenderPass(0, "COLOR", true);
			Scene.RegisterRenderPass(1, "SHADOW", false);
			
			SoundScene = new SyraLin.Sound.Scene(terrainSize, 6);

			// Per-scene shader constants, each keyed by the CRC of its name with a default value
			// and a type. SetSceneData later writes into these slots by CRC.
			InstanceDataLayout dataLayout = new InstanceDataLayout(
				new InstanceDataLayout.Entry(Crc32.FromString("AmbientLightColor"), false, new Vector3(1.0f, 1.0f, 1.0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(Crc32.FromString("DiffuseLightColor"), false, new Vector3(1.0f, 1.0f, 1.0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(Crc32.FromString("DiffuseLightDirection"), false, new Vector3(1.0f, 1.0f, 1.0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(Crc32.FromString("FogParameter"), false, new Vector2(1.0f, 1.0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector2)),
				new InstanceDataLayout.Entry(Crc32.FromString("FogColor"), false, new Vector3(1.0f, 1.0f, 1.0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
				new InstanceDataLayout.Entry(Crc32.FromString("AmbientLightGrid"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
				new InstanceDataLayout.Entry(Crc32.FromString("LightGridScaleAndOffset"), false, new Vector4(1.0f, 1.0f, 0.0f, 0.0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector4)),
				new InstanceDataLayout.Entry(Crc32.FromString("CloudMap"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
				new InstanceDataLayout.Entry(Crc32.FromString("CloudScaleAndOffset"), false, new Vector4(0.0f, 0.0f, 0.0f, 0.0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector4)),
				new InstanceDataLayout.Entry(Crc32.FromString("Free1"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
				new InstanceDataLayout.Entry(Crc32.FromString("Free2"), false, new Vector4(1.0f, 0.5f, 0.001f, 0.0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector4)),
				new InstanceDataLayout.Entry(Crc32.FromString("ShadowMap"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
				new InstanceDataLayout.Entry(Crc32.FromString("ShadowParameter"), false, new Vector4(0f, 0f, 0f, 0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector4)),
				new InstanceDataLayout.Entry(Crc32.FromString("FogMap"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
				new InstanceDataLayout.Entry(Crc32.FromString("CloudParameter"), false, new Vector2(1.0f, 1.0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector2))
			);

			// The shadow buffer texture arrives asynchronously; ResManagerTextureRegistered binds
			// it to ShadowMap when it is registered.
			resManager.OnTextureRegistered += ResManagerTextureRegistered;

			// Movement border oversize in the base record is in grid cells; multiplying by
			// GridResolution converts it to world units, using Z for top and bottom and X for left
			// and right.
			VisCamera.RectMargin margin = new VisCamera.RectMargin();
			margin.Top = baseRecord.CameraSettings.MovementBorderOverSizeTop * GridResolution.Z;
			margin.Left = baseRecord.CameraSettings.MovementBorderOverSizeLeft * GridResolution.X;
			margin.Bottom = baseRecord.CameraSettings.MovementBorderOverSizeBottom * GridResolution.Z;
			margin.Right = baseRecord.CameraSettings.MovementBorderOverSizeRight * GridResolution.X;
			// The camera starts with empty bounds; CreateGround later sets MovementBorder from the
			// environment.
			Camera = new VisCamera(this, (BoundingBox)BoundingBox.Empty, margin,
									MathTools.DegreesToRadians(baseRecord.CameraSettings.CameraMinPitch), MathTools.DegreesToRadians(baseRecord.CameraSettings.CameraMaxPitch), 
									MathTools.DegreesToRadians(baseRecord.CameraSettings.TopBorderMaxPitch),
									baseRecord.CameraSettings.CameraDefaultHeight, baseRecord.CameraSettings.CameraMinHeight, baseRecord.CameraSettings.CameraMaxHeight,
									baseRecord.CameraSettings.TopBorderHeight, false);
			Camera.FOV = MathTools.DegreesToRadians(baseRecord.CameraSettings.CameraFOV);
			Camera.FarZ = 150.0f;
			Camera.NearZ = 10.0f;
			Camera.SetDefaultZoom();

			m_ViewModeCameraDrag = new Combat.ViewModes.CameraDrag();
			m_ViewModePlayOutUnit = new Combat.ViewModes.PlayOutUnit(Combat.ViewModes.EModeType.PlayOutUnit);
			m_ViewModePlayOutTacticalWeapon = new Combat.ViewModes.PlayOutTacticalWeapon();
			m_ViewModePlayOutConsumableItem = new Combat.ViewModes.PlayOutConsumableItem();
			m_ViewModeNone = new Combat.ViewModes.SimpleMode(Combat.ViewModes.EModeType.None);
			m_ViewModeCameraScale = new Combat.ViewModes.CameraScale();

			// calculate the device scale for various things
			Vector3 oldCameraPosition = Camera.Position;
			Vector3 oldCameraDirection = Camera.Direction;
			// The camera is pointed straight down from VisibleCameraHeight so the left and right
			// screen edges at mid-height can be projected onto the ground plane at y = 0.
			Camera.Direction = new Vector3(0.0f, -1.0f, 0.0f);
			Camera.Position = new Vector3(0.0f, baseRecord.CameraSettings.VisibleCameraHeight, 0.0f);
			Vector3 pointCenterLeft = GetWorldPositionFromRay(GetScreenToWorldRay(new Vector2(0.0f, Application.Instance.ViewportHeight / 2.0f), false), 0.0f);
			Vector3 pointCenterRight = GetWorldPositionFromRay(GetScreenToWorldRay(new Vector2(Application.Instance.ViewportWidth, Application.Instance.ViewportHeight / 2.0f), false), 0.0f);
			// Example: VisibleWidth 30 with the two edge points 60 units apart gives a ratio of
			// 0.5. The camera pose is restored afterwards, so only the ratio survives this
			// measurement.
			m_DeviceScaleRatio = baseRecord.CameraSettings.VisibleWidth / Vector3.Distance(pointCenterLeft, pointCenterRight);
			Camera.Direction = oldCameraDirection;
			Camera.Position = oldCameraPosition;
			Camera.SetScaleRatio(m_DeviceScaleRatio);

			Scene.SetDataLayout(dataLayout);
			ResetSceneData();
			SetSceneData();

			// Overrides the LightGridScaleAndOffset default from the layout with zeros.
			Scene.SetSceneData(CRCs.Scene.LightGridScaleAndOffset, new Vector4(0, 0, 0, 0));

			// Fog depends on zoom and the sky offset on camera position, so both handlers are
			// attached here before the user can move the camera.
			Camera.ZoomFactorChanged += OnCameraZoomFactorChanged;
			Camera.PositionChanged += OnCameraPositionChanged;
			
			m_VisEnvironment = new VisEnvironment(this, LightScale, terrainSize);
			
			// preload meshes and textures
			resManager.LoadTexture("@System:color/255,255,255,255", (ITexture texture, object context) => { Scene.SetSceneData(CRCs.Scene.AmbientLightGrid, texture); }, null);
			
			// The view's own timer drives the scene. SetCombatSpeed and AccelerateCombat change
			// its Scale to pause or speed up everything bound to Scene.Timer, and
			// OnCombatControllerNextFrame advances it step by step.
			m_Timer = new SyraLin.Base.Timer();
			
			Scene.Timer = m_Timer;
			Scene.SyncTimer = true;
			
			// The loot effect exists from construction on; Cleanup disposes and replaces it so
			// each combat starts with a fresh one.
			m_LootEffect = new ResourceLootEffect(this);
			DisplayAttackTriangle = false;
		}

		/// <summary>
		/// Must run after construction and before activation, because most handlers here
		/// dereference UI. Calling OnCameraZoomFactorChanged pushes the current zoom and fog to the
		/// new UI.
		/// </summary>
		public void InitUI()
		{
			UI = new Frontend.UI.CombatUI(this);
			OnCameraZoomFactorChanged();
		}

		/// <summary>
		/// Only the shadow buffer path is handled; every other registered texture is ignored.
		/// </summary>
		private void ResManagerTextureRegistered(string path, ITexture texture)
		{
			switch (path)
			{
				case "@Shadowbuffer":	Scene.SetSceneData(CRCs.Scene.ShadowMap, texture);		break;
			}
		}

		/// <summary>
		/// Must run before any view is activated: ResourceSet and Activate_OLD use s_ResourceSet,
		/// which is null until then.
		/// </summary>
		internal static void PreloadResources(ResourceManager resManager)
		{
			s_ResourceSet = new ResourceSet(resManager, false);
			View.PreloadAssets(resManager, s_ResourceSet, MDMain.Instance.GetPreload(EPreloadBlock.Base, EPreloadGroup.Combat));
		}
		
		/// <summary>
		/// Adds the extended combat preload block to the set created by PreloadResources, so it
		/// must run after that.
		/// </summary>
		internal static void PreloadExtensionResources(ResourceManager resManager)
		{
			View.PreloadAssets(resManager, s_ResourceSet, MDMain.Instance.GetPreload(EPreloadBlock.Extended, EPreloadGroup.Combat));
		}

		/// <summary>
		/// PostFX takes precedence over shadows; with both off the plain forward mode is used.
		/// </summary>
		public override RenderMode RenderMode
		{
			get
			{
				if (PostFX)
					return RenderMode.ForwardPostFX;
				else if (ShowShadows)
					return RenderMode.ForwardShadow;
				else
					return RenderMode.Forward;
			}
		}

		public override ResourceSet ResourceSet
		{
			get { return s_ResourceSet; }
		}

		public new VisCamera Camera
		{
			get { return base.Camera as VisCamera; }
			set { base.Camera = value; }
		}

		public Vector2                              FogParameterMin     { get; set; }
		public Vector2                              FogParameterMax     { get; set; }
		/// <summary>
		/// The parameter is multiplied by m_DeviceScaleRatio so fog distances follow how much
		/// ground the device shows.
		/// </summary>
		public void SetFogParameter(Vector2 _parameter)
		{
			Scene.SetSceneData(CRCs.Scene.FogParameter, _parameter * m_DeviceScaleRatio);
		}
		
		public Vector3 AmbientLightColor { get; set; }
		public Vector3 DiffuseLightColor { get; set; }
		public Vector3 DiffuseLightDirection { get; set; }
		public Vector3 FogColor { get; set; }
		public Vector2 CloudParameter { get; set; }
        public float ShadowOpacity { get; set; }

		public Vector3 LightScale { get; set; }
		public Vector4 SkyPlaneScaleAndOffset { get; set; }
		/// <summary>
		/// Reloads lighting, fog, cloud, shadow and light scale values for the current ground type
		/// (NatureDesert while no environment exists) into the properties. Nothing reaches the
		/// scene until SetSceneData runs.
		/// </summary>
		public void ResetSceneData()
		{
			var area = EBaseGroundType.NatureDesert;
			if (m_VisEnvironment != null)
			{
				area = m_VisEnvironment.GroundType;
			}
			var sceneParameter = MDMain.Instance.Base.GroundSceneParameters.GetByKey(area).SceneParameter;
			AmbientLightColor = new Vector3(sceneParameter.AmbientLightColorX, sceneParameter.AmbientLightColorY, sceneParameter.AmbientLightColorZ);
			DiffuseLightColor = new Vector3(sceneParameter.DiffuseLightColorX, sceneParameter.DiffuseLightColorY, sceneParameter.DiffuseLightColorZ);
			DiffuseLightDirection = new Vector3(sceneParameter.DiffuseLightDirectionX, sceneParameter.DiffuseLightDirectionY, sceneParameter.DiffuseLightDirectionZ);
			FogColor = new Vector3(sceneParameter.FogColorX, sceneParameter.FogColorY, sceneParameter.FogColorZ);
			// CloudParameter takes the Max value as its first component and the Min value as its
			// second.
			CloudParameter = new Vector2(sceneParameter.CloudParameterMax, sceneParameter.CloudParameterMin);
			FogParameterMin = new Vector2(sceneParameter.FogParameter1Min, sceneParameter.FogParameter2Min);
			FogParameterMax = new Vector2(sceneParameter.FogParameter1Max, sceneParameter.FogParameter2Max);
			ShadowOpacity = sceneParameter.ShadowOpacity;
			LightScale = sceneParameter.LightScale.ToVector3();

			// Sky sizing example with a 1280x720 viewport: width = 1280 * 2 / 1024 = 2.5, skyScale
			// becomes 2560, and the Y scale is 2560 / 720, about 3.56. Both offsets start at zero.
			Vector2 skyScale = new Vector2(1024.0f, 1024.0f);

			float width = Application.Instance.ViewportWidth * 2.0f / skyScale.X;
			skyScale = skyScale * width;

			SkyPlaneScaleAndOffset = new Vector4(width, skyScale.Y / Application.Instance.ViewportHeight, 0.0f, 0.0f);
		}
		/// <summary>
		/// Pushes the stored properties to the scene. Colours are divided by 255, the light
		/// direction is normalized, the shadow parameter carries the reciprocal viewport size and
		/// opacity, and fog is interpolated between its min and max by the current zoom factor.
		/// </summary>
		public void SetSceneData()
		{
			Scene.SetSceneData(CRCs.Scene.AmbientLightColor, AmbientLightColor / new Vector3(255.0f, 255.0f, 255.0f));
			Scene.SetSceneData(CRCs.Scene.DiffuseLightColor, DiffuseLightColor / new Vector3(255.0f, 255.0f, 255.0f));
			Scene.SetSceneData(CRCs.Scene.DiffuseLightDirection, Vector3.Normalize(DiffuseLightDirection));
			Scene.SetSceneData(CRCs.Scene.FogColor, FogColor / new Vector3(255.0f, 255.0f, 255.0f));
			Scene.SetSceneData(CRCs.Scene.CloudParameter, CloudParameter);
			Scene.SetSceneData(CRCs.Scene.ShadowParameter, new Vector4(1.0f / Application.Instance.ViewportWidth, 1.0f / Application.Instance.ViewportHeight, ShadowOpacity, 0.0f));

			Vector2 fogParameter = Vector2.Lerp(FogParameterMin, FogParameterMax, Camera.ZoomFactor);
			SetFogParameter(fogParameter);
			SetSkyPlaneScaleAndOffset(SkyPlaneScaleAndOffset);

			// Set the light scale of the ground
			if (m_VisEnvironment != null)
			{
				// Skipped while no environment exists, as during construction.
				m_VisEnvironment.LightScale = LightScale;
			}
		}
		
		public void SetDisplayAttackTriangle(bool _b)
		{
			DisplayAttackTriangle = _b;
		}
		
		/// <summary>
		/// Stores the raw value and hands the material a doubled scale with both offsets shifted by
		/// -1; the material is left alone while m_SkyMaterial is null.
		/// </summary>
		public void SetSkyPlaneScaleAndOffset(Vector4 _scaleAndOffset)
		{
			SkyPlaneScaleAndOffset = _scaleAndOffset;
			if (m_SkyMaterial != null)
			{
				m_SkyMaterial.ScaleAndOffset = new Vector4(2.0f * _scaleAndOffset.X, 2.0f * _scaleAndOffset.Y, -1.0f + _scaleAndOffset.Z, -1.0f + _scaleAndOffset.W);
			}
		}

		/// <summary>
		/// The view's activation (controller, mode, target, view modes) is the one Activate_OLD holds.
		/// </summary>
		public override void Activate(ViewParameter _parameter)
		{
			Activate_OLD(_parameter);
		}

		/// <summary>
		/// Order: the replay is stopped and the controller told to retreat while it still exists,
		/// view modes are cleared, then Cleanup disposes the controller and visuals before the UI
		/// and base class are deactivated, listeners are notified and the achievement providers are
		/// removed.
		/// </summary>
		public override void Deactivate()
		{
			StopCombatReplay();

			m_CombatController.Retreat(null);

			ClearViewModes();
			
			Cleanup();

			UI.Deactivate();
			
			base.Deactivate();

            if (Deactivated != null)
            {
                Deactivated();
            }

			AchievementController.Instance.DeregisterDataProvider(this as IAchievementDataProviderCombatState);
			AchievementController.Instance.DeregisterDataProvider(this as IAchievementDataProviderCombatPlayedOut);
			AchievementController.Instance.DeregisterDataProvider(this as IAchievementDataProviderCombatCanPlayOut);
			AchievementController.Instance.DeregisterDataProvider(this as IAchievementDataProviderCombatPlayOutSelection);
			AchievementController.Instance.DeregisterDataProvider(this as IAchievementDataProviderCombatResult);
			AchievementController.Instance.DeregisterDataProvider(this as IAchievementDataProviderCombatTWState);

			// Drops the inventory's link to the controller that Activate_OLD sets for attacks.
			Application.Instance.PlayerInventory.CombatController = null;

			if (SyraLin.Sound.Manager.Instance.IsInitialized)
				AudioChannels.SfxCombat.Volume = 0.0f;

			s_ResourceSet.Active = false;
		}

		/// <summary>
		/// With energy saving allowed, an interval of 1 is kept while lastAction is below 100 and 2
		/// from 100 on; without it the interval is always 1.
		/// </summary>
		public override int GetFrameTargetInterval(bool allowEnergySave, int lastAction)
		{
			if (allowEnergySave)
			{
				return (lastAction < 100) ? 1 : 2;
			}
			
			return 1;
		}
		
		/// <summary>
		/// When Version.UseOldVersion is true the base answer is returned; otherwise the first
		/// operand of the final expression is true, so the result is true.
		/// </summary>
		public override bool GetLightOn()
		{
			if(Version.UseOldVersion == true)
			{
				return base.GetLightOn();
			}

            return (Version.UseOldVersion == false) || base.GetLightOn();
		}


		/// <summary>
		/// Tears down one combat. Scene listeners are removed first, while m_CombatController and
		/// CombatMode are still set, because DeregisterCombatSceneEventListeners reads both. Then
		/// the controller is unsubscribed and disposed, placement modes and visuals are cleared,
		/// and every per-combat field returns to its idle value. Activate_OLD also calls this when
		/// re-activating an active view.
		/// </summary>
		private void Cleanup()
		{
            DeregisterCombatSceneEventListeners();

			if (CombatController != null)
			{
				CombatController.ControllerStateChanged -= OnCombatControllerStateChanged;
				CombatController.NextFrame -= OnCombatControllerNextFrame;
				CombatController.CombatError -= OnCombatControllerCombatError;
				CombatController.ConnectionTimeoutChanged -= OnCombatControllerConnectionTimeoutChanged;
				
				CombatController.Dispose();
				m_CombatController = null;
			}
			AchievementController.Instance.CurrentAchievementChanged -= OnCurrentAchievementChanged;
			
			StopAnyCombatPlacement();
			ClearBaseObjects();

			m_DistanceToTarget = 0;
			
			Parameter = null;
			m_iCurrentBaseId = -1;
			m_eCombatMode = ECombatMode.None;
			ReplayCombatReport = null;
			
			m_bIsConquerableFort = false;
			m_CheckCombatFinishedTime = -1.0f;

			// The loot effect is replaced rather than only disposed, because later code calls
			// m_LootEffect directly.
			m_LootEffect.Dispose();
			m_LootEffect = new Combat.ResourceLootEffect(this);
			
			m_LootResources.Clear();

			foreach (KeyValuePair<Vector3, VisEffect> kvp in m_GuidedAchievementEffects)
			{
				kvp.Value.Dispose();
			}
			m_GuidedAchievementEffects.Clear();

			foreach (KeyValuePair<int, UnitDropEffect> kvp in m_GuidedAchievementUnitDropEffects)
			{
				kvp.Value.Dispose();
			}
			m_GuidedAchievementUnitDropEffects.Clear();

			if (m_CurrentBuffedUnits != null)
			{
				m_CurrentBuffedUnits.Clear();
				m_CurrentBuffedUnits = null;
			}

			// Camera drivers and the scene are cleared last, after all visuals have been disposed.
			Camera.ClearDrivers();
			Scene.Clear();
		}

		/// <summary>
		/// Translates a raw event into an InputAction and a pointer id, then routes it to the top
		/// view mode. A gesture belongs to the first pointer that goes down: other pointers are
		/// dropped on Up and on Move take over ownership instead of moving anything. Nothing
		/// happens while input is disabled.
		/// </summary>
		public override void DispatchInputEvent(SyraLin.Input.Event _e)
		{
			if (m_InputEventsEnabled == false)
				return;

			InputAction inputAction = InputMapper.FromInputEvent(EViewType.Combat, _e);
			
			// android back button
			if (_e.Source == InputType.Keyboard && _e.EventType == (int)KeyboardEvent.Up && _e.Data == 0x08)
			{
				// In spectate or replay the back key leaves combat: to the region view when that
				// button is unlocked, otherwise to spectating the own base if it is under attack,
				// or else to the own base view. In an attack it acts like the retreat button.
				if (CombatMode == ECombatMode.Spectate || CombatMode == ECombatMode.Replay)
				{
					if (CombatMode == ECombatMode.Spectate)
						CombatController.StopSpectatingCombat();
					
					if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton))
					{
						Application.Instance.SwitchToView(EViewType.Region, null);
					}
					else
					{
						IBase playerBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
						if (playerBase.IncomingAttackId > 0)
						{
							Application.Instance.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, playerBase.Id, SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase));
						}
						else
						{
							Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.OwnBase, playerBase.Id, SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase, false));
						}
					}
				}
				else if (CombatMode == ECombatMode.Attack)
				{
					UI.OnRetreatButtonClicked();
				}
			}
			
			// translate MagmaEngine.Input.Event to distinct type and int _iActivePointer, with iActivePointer == -1 for mouse events or no active pointer
			int _iActivePointer = -1;
			// Example: a mouse event with button data 1 becomes pointer 0, a mouse event without
			// that bit stays -1, and touch id 2 stays 2.
			if (_e.Source == InputType.Mouse)
			{
				// mouse has actual button data, so for now only register LMB
				if ((_e.Data & 1) == 1)
				{
					_iActivePointer = 0;
				}
			}
			else if (_e.Source == InputType.Touch)
			{
				// on touch interface, there is no specific button for touch, but data contains the pointer id
				_iActivePointer = _e.Data;
			}

			bool eventHandled = false;

			switch(inputAction)
			{
				case InputAction.RawDown:
				{
					// stop cameradrag sliding
					m_ViewModeCameraDrag.CancelSlide();

					// Only the first press records the down position; a second finger going down
					// still reaches ViewMode.Down but does not move the anchor.
					if (m_iActiveInputPointer == -1)
					{
						// no 'downed' active input pointer yet
						m_InputDownPosition = new Vector2(_e.X, _e.Y);
						m_iActiveInputPointer = _iActivePointer;

						m_LastMousePosition = GetWorldPositionFromRay(GetScreenToWorldRay(m_InputDownPosition.X, m_InputDownPosition.Y, false), 0.0f);
						// A drag mode already on top gets its start point once, from the first
						// press.
						if (ViewMode.Type == EModeType.CameraDrag && !m_ViewModeCameraDrag.DragStartWorldPosition.HasValue)
							m_ViewModeCameraDrag.DragStartWorldPosition = m_LastMousePosition;
					}
						
					// handle input
					eventHandled = ViewMode.Down(_e);
					
				}
				break;
				
				case InputAction.RawUp:
				{
				   // modify cursor handling
				   BlockDoubleTapScaling = false;
					
				   // The double-tap block is lifted on any Up, but an Up from a pointer that does
				   // not own the gesture goes no further.
				   if (m_iActiveInputPointer != _iActivePointer)
						break;
					
					// no active input pointer anymore
					m_InputDownPosition = Vector2.Zero;
					m_iActiveInputPointer = -1;

					// handle input
					eventHandled = ViewMode.Up(_e);
				}
				break;
				
				case InputAction.RawMove:
				{
					// While pinch scaling is on top, single-pointer moves are ignored.
					if (ViewMode.Type == EModeType.CameraScale)
						break;

					// A move from a different pointer than the owner re-anchors the gesture to
					// that pointer and is consumed without moving anything.
					if (m_iActiveInputPointer != -1 && m_iActiveInputPointer != _iActivePointer)
					{
						// set down position without changing active pointer
						m_InputDownPosition = new Vector2(_e.X, _e.Y);

						m_LastMousePosition = GetWorldPositionFromRay(GetScreenToWorldRay(m_InputDownPosition.X, m_InputDownPosition.Y, false), 0.0f);
						if (ViewMode.Type == EModeType.CameraDrag && !m_ViewModeCameraDrag.DragStartWorldPosition.HasValue)
							m_ViewModeCameraDrag.DragStartWorldPosition = m_LastMousePosition;

						m_iActiveInputPointer = _iActivePointer;
						break;
					}
					
					switch(ViewMode.Type)
					{
						case EModeType.None:
						break;

						default:
						{
							eventHandled = ViewMode.Move(_e);
						}
						break;
					}
					
					if (eventHandled)
						break;
					
					// Unhandled moves start a camera drag only once the pointer is more than 20
					// pixels from the down position; for example a press at (100,100) moved to
					// (112,115) is about 19.2 away and does nothing.
					if (m_iActiveInputPointer == -1 || Vector2.Distance(new Vector2(_e.X, _e.Y), m_InputDownPosition) <= 20.0f)
					   break;

					// switch to camera drag
					m_ViewModeCameraDrag.DragStartWorldPosition = GetWorldPositionFromRay(GetScreenToWorldRay(m_InputDownPosition.X, m_InputDownPosition.Y, false), 0.0f);
					m_ViewModeCameraDrag.CurrentWorldPosition = GetWorldPositionFromRay(GetScreenToWorldRay(_e.X, _e.Y, false), 0.0f);
					PushViewMode(m_ViewModeCameraDrag);
				}
				break;
				
				// A one-shot distance change pushes the scale mode only for this single Move and
				// pops it straight away.
				case InputAction.CameraScaleDistance:
				{
					PushViewMode(m_ViewModeCameraScale);
					ViewMode.Move(_e);
					PopViewMode(m_ViewModeCameraScale);
				}
				break;
				
				// Pinch start is suppressed while BlockDoubleTapScaling is set; DoubleTap sets it
				// and the next RawUp clears it.
				case InputAction.CameraBeginChangeDistance:
				{
				   if(BlockDoubleTapScaling == true)
						break;
					
					PushViewMode(m_ViewModeCameraScale);
				}
				break;
				
				case InputAction.CameraChangeDistance:
				{
				   if(BlockDoubleTapScaling == true)
						break;
					
					ViewMode.Move(_e);
					// Play-out modes in free placement also follow the pinch, even though the
					// scale mode is on top.
					if (m_ViewModePlayOutUnit.GetPlacementMode() == Combat.ViewModes.PlayOutModeBaseClass.EPlacementMode.FreeMode)
					{
						m_ViewModePlayOutUnit.Move(_e);
					}
					if (m_ViewModePlayOutTacticalWeapon.GetPlacementMode() == Combat.ViewModes.PlayOutModeBaseClass.EPlacementMode.FreeMode)
					{
						m_ViewModePlayOutTacticalWeapon.Move(_e);
					}
					if (m_ViewModePlayOutConsumableItem.GetPlacementMode() == Combat.ViewModes.PlayOutModeBaseClass.EPlacementMode.FreeMode)
					{
						m_ViewModePlayOutConsumableItem.Move(_e);
					}
				}
				break;
				
				case InputAction.CameraEndChangeDistance:
				{
				   if(BlockDoubleTapScaling == true)
						break;
					
					// Ending a pinch releases pointer ownership, and a free-mode placement under
					// it receives the Up.
					PopViewMode(m_ViewModeCameraScale);
					m_iActiveInputPointer = -1;
					if (GetCurrentPlayOutPlacementMode() == Combat.ViewModes.PlayOutModeBaseClass.EPlacementMode.FreeMode)
					{
						ViewMode.Up(_e);
					}
				}
				break;
				
				case InputAction.DoubleTap:
				{
					BlockDoubleTapScaling = true;
				}
				break;
				
				case InputAction.Cancel:
				{
					ViewMode.Cancel();
				}
				break;
			}
		}
		
		/// <summary>
		/// Expects a cell inside the grid sized by AreaBase.Max in CreateGround; outside it, or
		/// before CreateGround has run, the array access throws.
		/// </summary>
		public int GetRandomGridValue(IntVector2 _positionGrid)
		{
			return m_RandomLayout[_positionGrid.X, _positionGrid.Y];
		}
		
		/// <summary>
		/// While a play-out mode is on top, dragging from the unit bar both records the move and
		/// lets the mode handle free placement; other modes ignore it.
		/// </summary>
		public void OnUnitBarDragged(Vector2 _inputPos)
		{
			switch(ViewMode.Type)
			{
				case EModeType.PlayOutUnit:
				case EModeType.PlayOutTacticalWeapon:
				case EModeType.PlayOutConsumableItem:
				{
					Combat.ViewModes.PlayOutModeBaseClass viewModeBase = (Combat.ViewModes.PlayOutModeBaseClass)ViewMode;
					viewModeBase.RegisterMove(_inputPos);
					viewModeBase.HandleFreeModeMove(_inputPos);
				}
				break;

				default:break;
			}
		}

		/// <summary>
		/// Same routing as OnUnitBarDragged, for plain moves over the unit bar.
		/// </summary>
		public void OnUnitBarMove(Vector2 _inputPos)
		{
			switch(ViewMode.Type)
			{
				case EModeType.PlayOutUnit:
				case EModeType.PlayOutTacticalWeapon:
				case EModeType.PlayOutConsumableItem:
				{
					Combat.ViewModes.PlayOutModeBaseClass viewModeBase = (Combat.ViewModes.PlayOutModeBaseClass)ViewMode;
					viewModeBase.RegisterMove(_inputPos);
					viewModeBase.HandleFreeModeMove(_inputPos);
				}
				break;

				default:break;
			}
		}
		
		/// <summary>
		/// Releasing a drag from the unit bar places the item at the release position through the
		/// active play-out mode.
		/// </summary>
		public void OnUnitBarEndDrag(Vector2 _inputPos)
		{
			switch(ViewMode.Type)
			{
				case EModeType.PlayOutUnit:
				case EModeType.PlayOutTacticalWeapon:
				case EModeType.PlayOutConsumableItem:
				{
					Combat.ViewModes.PlayOutModeBaseClass viewModeBase = (Combat.ViewModes.PlayOutModeBaseClass)ViewMode;
					viewModeBase.HandleItemPlacement(_inputPos);
				}
				break;

				default:break;
			}
		}

		/// <summary>
		/// Placement on release happens only when free mode was started by a long tap in the game
		/// world; in every case the UI leaves free mode afterwards.
		/// </summary>
		public void OnMainWindowInputDeviceUp(Vector2 _inputPos)
		{
			if (GetCurrentFreeModeInitiator() == Combat.ViewModes.PlayOutModeBaseClass.EFreeModeInitiator.GameWorldLongTap)
			{
				switch(ViewMode.Type)
				{
					case EModeType.PlayOutUnit:
					case EModeType.PlayOutTacticalWeapon:
					case EModeType.PlayOutConsumableItem:
					{
						Combat.ViewModes.PlayOutModeBaseClass viewModeBase = (Combat.ViewModes.PlayOutModeBaseClass)ViewMode;
						viewModeBase.HandleItemPlacement(_inputPos);
					}
					break;

					default:break;
				}
			}
			UI.OnChangePlayOutFreeModeActive(false);
		}

		/// <summary>
		/// Switches the view-mode stack to the play-out mode matching the selected bar item: a
		/// different play-out mode on top is popped and replaced, the same one stays, and any other
		/// mode gets the new one pushed over it. The chosen mode then gets the item id and drag
		/// flag. Achievements are re-evaluated because the selection provider reads these fields.
		/// </summary>
		public void OnCombatAttackerInteraction(EUnitBarButtonItemType _eUnitBarButtonItemType, int _iItemId, bool _bIsDragging)
		{
			m_eSelectedPlayOutItemType = _eUnitBarButtonItemType;
			m_iSelectedPlayOutItemId = _iItemId;

			Combat.ViewModes.PlayOutModeBaseClass viewModeBase = null;
			switch(m_eSelectedPlayOutItemType)
			{
				case EUnitBarButtonItemType.Unit:
				{
					switch(ViewMode.Type)
					{
						case EModeType.PlayOutTacticalWeapon:
							PopViewMode(m_ViewModePlayOutTacticalWeapon);
							PushViewMode(m_ViewModePlayOutUnit);
							break;
						case EModeType.PlayOutConsumableItem:
							PopViewMode(m_ViewModePlayOutConsumableItem);
							PushViewMode(m_ViewModePlayOutUnit);
							break;
						case EModeType.PlayOutUnit:
							break;
						default:
							PushViewMode(m_ViewModePlayOutUnit);
							break;
					}
					
					viewModeBase = m_ViewModePlayOutUnit;
				}
				break;
				
				case EUnitBarButtonItemType.TacticalWeapon:
				{
					switch(ViewMode.Type)
					{
						case EModeType.PlayOutUnit:
							PopViewMode(m_ViewModePlayOutUnit);
							PushViewMode(m_ViewModePlayOutTacticalWeapon);
							break;
						case EModeType.PlayOutConsumableItem:
							PopViewMode(m_ViewModePlayOutConsumableItem);
							PushViewMode(m_ViewModePlayOutTacticalWeapon);
							break;
						case EModeType.PlayOutTacticalWeapon:
							break;
						default:
							PushViewMode(m_ViewModePlayOutTacticalWeapon);
							break;
					}

					viewModeBase = m_ViewModePlayOutTacticalWeapon;
				}
				break;

				case EUnitBarButtonItemType.ConsumableItem:
				{
					switch(ViewMode.Type)
					{
						case EModeType.PlayOutUnit:
							PopViewMode(m_ViewModePlayOutUnit);
							PushViewMode(m_ViewModePlayOutConsumableItem);
							break;
						case EModeType.PlayOutTacticalWeapon:
							PopViewMode(m_ViewModePlayOutTacticalWeapon);
							PushViewMode(m_ViewModePlayOutConsumableItem);
							break;
						case EModeType.PlayOutConsumableItem:
							break;
						default:
							PushViewMode(m_ViewModePlayOutConsumableItem);
							break;
					}

					viewModeBase = m_ViewModePlayOutConsumableItem;
				}
				break;
			}

			// Unknown item types leave viewModeBase null, so only the selection fields change.
			if (viewModeBase != null)
			{
				viewModeBase.ItemId = _iItemId;
				viewModeBase.SetIsDragging(_bIsDragging);
				if (m_eSelectedPlayOutItemType == EUnitBarButtonItemType.ConsumableItem)
				{
					m_ViewModePlayOutConsumableItem.UpdateUnitType();
				}
			}

			AchievementController.Instance.UpdateCurrentAchievement();
		}

		/// <summary>
		/// Each stop pops its mode only when that mode is on top, so calling all three is harmless.
		/// </summary>
		public void StopAnyCombatPlacement()
		{
			StopUnitPlacement();
			StopTacticalWeaponPlacement();
			StopConsumableItemPlacement();
		}

		public void StopUnitPlacement()
		{
			m_iSelectedPlayOutItemId = -1;
			if (ViewMode != null && ViewMode.Type == EModeType.PlayOutUnit) PopViewMode(m_ViewModePlayOutUnit, false);
		}

		public void StopTacticalWeaponPlacement()
		{
			m_iSelectedPlayOutItemId = -1;
			if (ViewMode != null && ViewMode.Type == EModeType.PlayOutTacticalWeapon) PopViewMode(m_ViewModePlayOutTacticalWeapon, false);
		}

		/// <summary>
		/// Closes the item placement window first, then pops the consumable mode if it is on top.
		/// </summary>
		public void StopConsumableItemPlacement()
		{
			Application.Instance.MainUI.ClosePlaceItemWindow();
			
			if (ViewMode != null && ViewMode.Type == EModeType.PlayOutConsumableItem) PopViewMode(m_ViewModePlayOutConsumableItem, false);
		}

		/// <summary>
		/// Collects units and formations of the requested category that are not on the offense
		/// side; entities whose combat entity or unit data is missing are skipped. Walls are
		/// included for the Structure category regardless of side.
		/// </summary>
		public List<VisEntity> GetNoneOffenseEntitiesByAttachedUnitCategory(EUnitCategory _eUnitCategory)
		{
			List<VisEntity> returnList = new List<VisEntity>();

			foreach (VisEntity entity in m_VisEntities.Values)
			{
				switch (entity.Type)
				{
					case EEntityType.Unit:
						VisUnit visUnit = entity as VisUnit;
						if (visUnit.CombatEntity == null || visUnit.CombatEntity.MDUnit == null)
							continue;

						MDUnit unitData = visUnit.CombatEntity.MDUnit;
						if (unitData.Side != ECombatSide.Offense && unitData.UnitCategory == _eUnitCategory)
						{
							returnList.Add(entity);
						}
						break;

					case EEntityType.UnitFormation:
						VisUnitFormation visUnitFormation = entity as VisUnitFormation;
						if (visUnitFormation.CombatEntity == null || visUnitFormation.CombatEntity.MDUnit == null)
							continue;
						
						MDUnit unitDataFormation = visUnitFormation.CombatEntity.MDUnit;
						if (unitDataFormation.Side != ECombatSide.Offense && unitDataFormation.UnitCategory == _eUnitCategory)
						{
							returnList.Add(entity);
						}
						break;
						
					case EEntityType.Wall:
						if (_eUnitCategory == EUnitCategory.Structure)
							returnList.Add(entity);
					break;
				}
			}

			return returnList;
		}

        /// <summary>
        /// Callback for a player base state request: records the pending attack id that spectating
        /// joins, then starts the session.
        /// </summary>
        private void OnGetBaseState(IBase _baseData)
        {
            m_iIncomingAttackId = _baseData.IncomingAttackId;
            Setup(_baseData);
        }

        /// <summary>
        /// Callback for an NPC base state. A null base means the target is not valid: an error text
        /// is shown and the view switches away. Otherwise the camp variation and attack id are
        /// stored, and a target loot request is sent before Setup starts the session.
        /// </summary>
        private void OnGetNPCBaseState(INPCBase _npcBaseData)
        {
            if (_npcBaseData != null)
            {
                m_FTUENPCCampUnitVariation = (ENPCCampUnitVariation)_npcBaseData.NPCCampUnitVariation;

                m_iIncomingAttackId = _npcBaseData.IncomingAttackId;
                DataManager.OwnPlayer.GetTargetLoot(m_iCurrentBaseId, m_eCurrentTargetType, OnGetTargetLoot);
              
                Setup(_npcBaseData);
            }
            else
            {
                Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("AttackErrorTargetNotValid"), "CodeRed");

                if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton))
                {
                    Application.Instance.SwitchToView(EViewType.Region, null);
                }
                else
                {
                    Application.Instance.SwitchToView(EViewType.Base, Application.Instance.BaseView.Parameter);
                }
            }
        }

        /// <summary>
        /// Starts the session for the current CombatMode. Spectate and Attack build the scene only
        /// in the controller's success callback and leave combat on failure; Replay builds it in
        /// the controller callback but sets the phase and raises ViewLoaded at once. The timer and
        /// end-of-combat marker are reset first so a restarted session starts clean.
        /// </summary>
        private void Setup(object _target = null)
        {
            m_Timer.Reset();
            m_CheckCombatFinishedTime = -1.0f;
            
            switch (m_eCombatMode)
            {
                case ECombatMode.Spectate:
                {
                    // Joins the attack recorded in m_iIncomingAttackId.
                    CombatController.StartSpectatingCombat(m_iIncomingAttackId,(SimulationShared.ESimulationErrorCode returnCode) =>
                    		{
                        	if (returnCode == SimulationShared.ESimulationErrorCode.Success)
                        	{
                            	CreateBaseObjects();
                            
                            	CheckSpectateDelayed();
                            
                            	UI.Activate();
                            
                            	// Setting Initalized moves straight on to Countdown or Running
                            	// inside the CombatPhase setter.
                            	CombatPhase = ECombatPhase.Initalized;
                            	if (m_eChangedViewLoaded != null)
                                	m_eChangedViewLoaded();
                            
                            	// double check, because of possible race condition
                            	AchievementController.Instance.UpdateCurrentAchievement();
                        	}
                        	else
                        	{
                            	if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton))
                            	{
                                	Application.Instance.SwitchToView(EViewType.Region, null);
                            	}
                            	else
                            	{
                                	Application.Instance.SwitchToView(EViewType.Base, Application.Instance.BaseView.Parameter);
                            	}
                            
                            	return;
                        		}
                    		}
                    	);
                    break;
                }
					case ECombatMode.Attack:
                {
					// Attack cost and target position come from whichever base type the state
					// callback passed; with no target both stay zero.
					double amount = 0.0f;
					IntVector2 targetPosition = IntVector2.Zero;
					if (_target is IBase)
					{
                    	IBase baseData = _target as IBase;
                   		amount = DataManager.OwnPlayer.GetAttackCost(baseData);
						targetPosition = new IntVector2(baseData.Position);
						UI.LootOverviewWindow.SetShowAvailable(false);
						UI.LootOverviewWindow.Open(baseData, true);
					}
					else if (_target is INPCBase)
					{
						INPCBase baseData = _target as INPCBase;
						amount = DataManager.OwnPlayer.GetAttackCost(baseData);
						targetPosition = new IntVector2(baseData.Position);
						UI.LootOverviewWindow.SetShowAvailable(false);
						UI.LootOverviewWindow.Open(baseData, true);

						// Example: an NPC base attacked recently and damaged is not conquerable;
						// one not attacked recently always is.
						if (baseData.HasBeenAttackedRecently == false)
						{
							m_bIsConquerableFort = true;
						}
						else
						{
							m_bIsConquerableFort = !baseData.IsDamaged;
						}
					}

					// Distance is recorded only when the player has a main base; otherwise the
					// value reset in Cleanup stays.
					IBase playerBase = DataManager.OwnPlayer.GetMainBase();
					if (playerBase != null)
						m_DistanceToTarget = IntVector2.GetDistance(new IntVector2(playerBase.Position), targetPosition);

                    CombatController.StartCombat(DataManager.OwnPlayer.MainBase, m_iCurrentBaseId, amount, DataManager.OwnPlayer.GetMainBase().PlayerHqLevel, m_eCurrentTargetType,
						(SimulationShared.ESimulationErrorCode returnCode) =>
                        {
                            // When Version.UseOldVersion is true, OnStartCombatResult_OLD handles
                            // the result instead.
                            if (Version.UseOldVersion == true)
                            {
                                OnStartCombatResult_OLD(returnCode);
                                return;
                            }

                            if (returnCode == SimulationShared.ESimulationErrorCode.Success)
                            {
                                m_CheckCombatFinishedTime = -1.0f;

                                CreateBaseObjects();

                                CombatPhase = ECombatPhase.Initalized;
                                if (m_eChangedViewLoaded != null)
                                    m_eChangedViewLoaded();
                            }
                            else
                            {
                                if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton))
                                {
                                    Application.Instance.SwitchToView(EViewType.Region, null);
                                }
                                else
                                {
                                    Application.Instance.SwitchToView(EViewType.Base, null);
                                }
                            }
                        }
                    );

                    // The UI is activated right away, before the start result arrives.
                    UI.Activate();
                    break;
                }

                case ECombatMode.Replay:
                {
                     // Replay needs no server answer: the scene is built when the controller's
                     // replay is ready, while the phase and ViewLoaded are set immediately below.
                     CombatController.StartReplayCombat(m_ReplayCombatReport, () =>
                        {
                            CreateBaseObjects();
                        });

                    UI.Activate();

                    CombatPhase = ECombatPhase.Initalized;

                    if (m_eChangedViewLoaded != null)
                    	m_eChangedViewLoaded();
                    break;
                }
            }
        }

		/// <summary>
		/// Keeps main UI, combat UI, audio listener and environment in step with the camera and
		/// slides the sky horizontally. Example: base area width 20 with GridResolution.X 3 gives
		/// scaleX 66; a camera 33 units right of the area's left edge gives orgX 0.5, so the sky Z
		/// offset becomes -0.5 times its X scale.
		/// </summary>
		private void OnCameraPositionChanged()
		{
			Application.Instance.MainUI.OnCameraPositionChanged();
			UI.OnCameraPositionChanged();
			SyraLin.Sound.Manager.Instance.UpdateListener((SyraLin.Camera.BaseCamera)Camera);
			m_VisEnvironment.OnCameraPositionChanged();


			if (m_SkyMesh != null)
			{
				float scaleX;
				float orgX;
				BoundingRect baseArea = AreaBase;
				
				scaleX = (baseArea.Width + 2) * GridResolution.X;
				orgX = (Camera.Position.X - AreaBase.TopLeft.X) / scaleX;

				SkyPlaneScaleAndOffset = new Vector4(SkyPlaneScaleAndOffset.X, SkyPlaneScaleAndOffset.Y, orgX * -SkyPlaneScaleAndOffset.X, SkyPlaneScaleAndOffset.W);
				SetSkyPlaneScaleAndOffset(SkyPlaneScaleAndOffset);
			}
		}

		/// <summary>
		/// Fog is interpolated by ZoomFactor: a factor of 0.5 with min (10,20) and max (30,60)
		/// gives (20,40) before SetFogParameter applies the device scale.
		/// </summary>
		private void OnCameraZoomFactorChanged()
		{
			Application.Instance.MainUI.OnCameraZoomFactorChanged();
			UI.OnCameraZoomFactorChanged();
			
			Vector2 fogParameter = Vector2.Lerp(FogParameterMin, FogParameterMax, Camera.ZoomFactor);
			SetFogParameter(fogParameter);
		}
		
		/// <summary>
		/// Per-frame update. The shadow camera range is bounded by the ground projections of the
		/// four screen corners and the environment's GroundSize components; then the combat phase
		/// drives the countdown, entity updates and end-of-combat detection, and finally the top
		/// view mode and the cloud scroll are updated.
		/// </summary>
		public override void OnNextFrame(float _fDeltaTime)
		{
			base.OnNextFrame(_fDeltaTime);

			Camera.UpdateDriver();
			// Screen corners projected to y = 0: p1 top-left, p2 top-right, p3 bottom-left, p4
			// bottom-right.
			Vector3 p1 = GetWorldPositionFromRay(GetScreenToWorldRay(0.0f, 0.0f, false), 0.0f);
			Vector3 p2 = GetWorldPositionFromRay(GetScreenToWorldRay(Application.Instance.ViewportWidth, 0.0f, false), 0.0f);
			Vector3 p3 = GetWorldPositionFromRay(GetScreenToWorldRay(0.0f, Application.Instance.ViewportHeight, false), 0.0f);
			Vector3 p4 = GetWorldPositionFromRay(GetScreenToWorldRay(Application.Instance.ViewportWidth, Application.Instance.ViewportHeight, false), 0.0f);

			// Calculate the range of the frustum from the ground.
			float left = System.Math.Min(m_VisEnvironment.GroundSize.X, System.Math.Max(p1.Z, p2.Z));
			float right = System.Math.Max(m_VisEnvironment.GroundSize.Y, System.Math.Min(p1.X, p3.X));
			float front = System.Math.Min(m_VisEnvironment.GroundSize.Z, System.Math.Max(p2.X, p4.X));
			float back = System.Math.Max(m_VisEnvironment.GroundSize.W, System.Math.Min(p3.Z, p4.Z));

			m_ShadowCam.SetRange(left, right, front, back);
			Scene.SetSceneData(CRCs.Scene.ShadowParameter, m_ShadowCam.GetShadowParameter());

			UI.OnNextFrame(_fDeltaTime);

			if (CombatPhase == ECombatPhase.Countdown)
			{
				// iSecondsLeft holds the truncated elapsed time. Example: delay 3 and 1.7 s
				// elapsed gives 1, so "2" is shown; from 3 s on the start text appears and the
				// phase becomes Running.
				int iSecondsLeft = (int)(Scene.Timer.Time - m_CombatStartTime);
				if (iSecondsLeft >= s_CombatStartDelay)
				{
					Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("start combat"), "CodeWhite");
					CombatPhase = ECombatPhase.Running;
				}
				else
				{
					Application.Instance.MainUI.ShowFadingErrorText((s_CombatStartDelay - iSecondsLeft).ToString(), "CodeWhite");
				}
			}
			
			else if (CombatPhase == ECombatPhase.Running)
			{
				// Once Ending has stamped m_CheckCombatFinishedTime and the controller is idle,
				// visuals keep updating until the graveyard, projectiles and loot effect are all
				// done, or until CombatEndTimeout seconds have passed, whichever comes first.
				if(CombatController.State == CombatController.EControllerState.Idle && m_CheckCombatFinishedTime > 0)
				{
					OnCombatControllerIdleNextFrame(_fDeltaTime);
					if (m_VisEntitiesGraveyard.Count == 0 && m_Projectiles.Count == 0 && m_LootEffect.IsFinished || Scene.Timer.Time >= m_CheckCombatFinishedTime + MDMain.Instance.Combat.CombatEndTimeout) 
					{
						OnEndOfCombatReached();
					}
				}
				else if (CombatController.State == CombatController.EControllerState.Idle && m_CheckCombatFinishedTime < 0)
				{
					// Idle before Ending: entities still animate, but no end check runs.
					OnCombatControllerIdleNextFrame(_fDeltaTime);
				}
				else
				{
					// let controller take care of updating the vis entities
					CombatController.OnNextFrame(Scene.Timer.Delta);
				}

				// Spectators re-evaluate their lag behind the live step every frame.
				if (m_eCombatMode == ECombatMode.Spectate && CombatController.State == CombatController.EControllerState.Observer)
				{
					CheckSpectateDelayed();
				}

				// Guide lane markers animate only while the player is the attacker.
				if (CombatController.State == CombatController.EControllerState.Attacker)
				{
					foreach (UnitDropEffect effect in m_GuidedAchievementUnitDropEffects.Values)
					{
						effect.Update();
					}
				}
			}
			
			ViewMode.Update(_fDeltaTime);

			// Clouds scroll diagonally with scene time, 1.44 times faster on X than on Y.
			UpdateCloudPosition(1.44f * Scene.Timer.Time, Scene.Timer.Time);
		}
		
		/// <summary>
		/// Forwards the UI tick to the combat UI and every live entity.
		/// </summary>
		public override void OnUIUpdateTick()
		{
			base.OnUIUpdateTick();
			UI.OnUIUpdateTick();

            foreach (VisEntity visEntity in m_VisEntities.Values)
            {
				visEntity.OnUIUpdateTick();
            }
		}

		/// <summary>
		/// Decides whether combat can be closed. In the own attack, surviving offense units pay
		/// back their command point cost as loot unless the headquarters was destroyed
		/// (SetIsHeadquartersDestroyed awards them then), and only a retreat, defeat or HQ
		/// destruction result closes. Replays close when a report exists, spectating when a report
		/// GUID is known. Closing disables input, leaves only the empty view mode and mutes combat
		/// sound.
		/// </summary>
		private void OnEndOfCombatReached()
		{
            bool canCloseCombat = false;
            switch (m_eCombatMode)
            {
                case ECombatMode.Attack:
                    if (CombatController.AttackerPlayerId == DataManager.OwnPlayer.PlayerId && !IsHeadquartersDestroyed)
                    {
                        // award command points for surviving units
                        foreach (VisEntity visEntity in m_VisEntities.Values)
                        {
                            if (visEntity.Type == EEntityType.Unit && (visEntity as VisUnit).MDUnit.Side == ECombatSide.Offense)
                            {
                                AddLootEffect(EResourceType.CommandPoints, visEntity.PositionWorld, (visEntity as VisUnit).MDUnit.CommandPointCost);
                            }
                            else if (visEntity.Type == EEntityType.UnitFormation && (visEntity as VisUnitFormation).MDUnit.Side == ECombatSide.Offense)
                            {
                                AddLootEffect(EResourceType.CommandPoints, visEntity.PositionWorld, (visEntity as VisUnitFormation).MDUnit.CommandPointCost);
                            }
                        }
                    }
					
					UI.OnCombatFinished(CombatController);

                    // Only these results let an attack close; any other result leaves
                    // canCloseCombat false.
                    switch (CombatController.Simulation.CombatResult)
                    {
                        case SimulationShared.Combat.CombatSimulation.ECombatResult.AttackerRetreated:
                        case SimulationShared.Combat.CombatSimulation.ECombatResult.AttackerDefeated:
                        case SimulationShared.Combat.CombatSimulation.ECombatResult.HQDestroyed:
                            Application.Instance.RegionView.AutoSelectedEntity = null;
                            canCloseCombat = true;
                            break;

                        default:
                            break;
                    }
                    break;

                case ECombatMode.Replay:
                
                    if (ReplayCombatReport != null)
                    {
                        Application.Instance.MainUI.ShowCombatReportWindow(ReplayCombatReport);
                        canCloseCombat = true;
                    }
                    break;
                    
                case ECombatMode.Spectate:
                default:
                    if (CombatController.CombatReportGuid != Guid.Empty)
                    {
                        Application.Instance.MainUI.ShowCombatReportWindow(CombatController.CombatReportGuid, SimulationShared.Combat.SimCombatResult.ECombatReportType.Offense);
                        canCloseCombat = true;
                    }
                    break;
            }

            // If nothing allowed closing, m_CheckCombatFinishedTime stays set and OnNextFrame
            // calls this again on the next frame.
            if (canCloseCombat)
            {
                m_CheckCombatFinishedTime = -1.0f;
                ClearViewModes();
                PushViewMode(m_ViewModeNone);
                m_InputEventsEnabled = false;
    
                AchievementController.Instance.UpdateCurrentAchievement();

				if (SyraLin.Sound.Manager.Instance.IsInitialized)
					AudioChannels.SfxCombat.Volume = 0.0f;
            }
		}

		/// <summary>
		/// Hysteresis on the gap between the live step and the shown step. Example with 10 steps
		/// per second: delay is flagged when the gap exceeds 20 steps and cleared only when it
		/// drops below 5, so small jitter does not toggle it.
		/// </summary>
		private void CheckSpectateDelayed()
		{
			if (!IsSpectateDelayed && CombatController.LiveCombatStep - CombatController.CurrentCombatStep > GameStaticData.MDMain.Instance.Combat.StepsPerSecond * 2)
			{
				IsSpectateDelayed = true;
			}
			else if (IsSpectateDelayed && CombatController.LiveCombatStep - CombatController.CurrentCombatStep < GameStaticData.MDMain.Instance.Combat.StepsPerSecond / 2)
			{
				IsSpectateDelayed = false;
			}
		}

		public bool IsSpectateDelayed
		{
			get
			{
				return m_bSpectateDelayed;
			}
			// Raises SpectateDelayed only on an actual change.
			private set
			{
				if (m_bSpectateDelayed == value)
					return;

				m_bSpectateDelayed = value;

				if (m_eChangedSpectateDelayed != null)
				{
					m_eChangedSpectateDelayed(m_bSpectateDelayed);
				}
			}
		}

		public event Changed<bool> SpectateDelayed
		{
			add	   { m_eChangedSpectateDelayed += value; }
			remove { m_eChangedSpectateDelayed -= value; }
		}
		
		/// <summary>
		/// Builds the static scene for the started combat: story-event unit buffs, faction asset
		/// types for both sides (the defender's owner id wins when set), the ground for the combat
		/// location, and a camera centred on the base width at the topmost defender row. Expects at
		/// least one defender, because LINQ Max throws on an empty list.
		/// </summary>
		private void CreateBaseObjects()
		{
			if(Version.UseOldVersion == true)
			{
				CreateBaseObjects_OLD();
				return;
			}

			SimulationShared.Combat.CombatSetup setup = CombatController.Simulation.Setup;

			m_CurrentBuffedUnits = new List<EUnitType>();
			if (CombatController.Simulation.Setup.ActiveStoryId > 0)
			{
				MDStoryEvent storyEvent = MDMain.Instance.StoryEvents.GetById(CombatController.Simulation.Setup.ActiveStoryId);
				if (storyEvent != null)
				{
					List<MDStoryModifier> buffs = storyEvent.Modifiers.Where(el => el.ModifierType == EStoryModifierType.UnitBuff).ToList();
					MDStoryUnitModifier buff;
					foreach (MDStoryModifier modifier in buffs)
					{
						buff = (MDStoryUnitModifier)modifier;
						m_CurrentBuffedUnits.Add(buff.UnitType);
					}
				}
			}
			
			
			long ownerId = setup.DefenderPlayerId;
			if (setup.DefenderOwnerPlayerId > 0)
			{
				ownerId = setup.DefenderOwnerPlayerId;
			}

			AssetTypeDefender = DataManager.OwnPlayer.GetFactionAssetType(ownerId, setup.DefenderAllianceId);
			AssetTypeAttacker = DataManager.OwnPlayer.GetFactionAssetType(setup.AttackerPlayerId, setup.AttackerAllianceId);
			
			EBaseGroundType groundType = m_VisEnvironment.GetGroundTypeFromPosition(setup.CombatLocation);
			CreateGround(groundType, false);

			List<SimulationShared.Combat.CombatDefender> allDefenders = CombatController.Simulation.Setup.DefenderEntities;
			// Example: defenders at PositionY 4 and 9 give topValue 9; with AreaBase starting at X
			// 2, width 10 and GridResolution 3, the camera centres on (21, 0, -27).
			float topValue = allDefenders.Max(e1 => e1.PositionY);
			
			CenterViewOnWorldPosition(new Vector3(AreaBase.TopLeft.X + AreaBase.Width / 2.0f, 0.0f, -topValue) * GridResolution);
        }
		
		/// <summary>
		/// Disposes every visual the combat created and empties each collection, ending with the
		/// view effects.
		/// </summary>
		private void ClearBaseObjects()
		{
			m_VisEnvironment.Destroy();

			m_dPlayedOutUnits.Clear();
			m_dPlayedOutTW.Clear();

			foreach (VisEntity entity in m_VisEntities.Values)
			{
				entity.Dispose();
			}
			m_VisEntities.Clear();

			foreach (VisObject visobject in m_VisEntitiesGraveyard)
			{
				// Unsubscribing before Dispose keeps OnEntityDisposed from removing items from the
				// list being iterated.
				visobject.Disposed -= OnEntityDisposed;
				if(visobject.IsDisposed == false)
					visobject.Dispose();
			}
			m_VisEntitiesGraveyard.Clear();

			foreach (VisProjectile visprojectile in m_Projectiles)
			{
				visprojectile.Dispose();
			}
			m_Projectiles.Clear();

			foreach (VisRuin visruin in m_VisRuins)
			{
				visruin.Dispose();
			}
			m_VisRuins.Clear();

			foreach (EvacuationTransporterEffect effect in m_EvacuationTransporter.Values)
			{
				effect.Dispose();
			}
			m_EvacuationTransporter.Clear();
			
			ClearViewEffects();
		}

		/// <summary>
		/// Subscribes once per simulation; the flag makes repeated calls harmless, and a missing
		/// simulation returns without setting it so a later call retries. The Attack-only slot,
		/// resource and item point events are added only when CombatMode is Attack, so the mode
		/// must still match when DeregisterCombatSceneEventListeners runs.
		/// </summary>
		private void RegisterCombatSceneEventListeners()
		{
			if (m_bCombatSceneEventListenersHasBeenAdded)
				return;

			CombatController controller = CombatController;
			SimulationShared.Combat.CombatSimulation simulation = controller.Simulation;

			if (simulation == null)
				return;

			if (CombatMode == ECombatMode.Attack)
			{
				simulation.AttackSlotChanged += OnAttackSlotChanged;
				
				simulation.TacticalWeaponResourceChanged += OnTacticalWeaponResourceChanged;
				simulation.TacticalWeaponCostChanged += OnTacticalWeaponCostChanged;
				simulation.CommandPointsChanged += OnCommandPointsChanged;
				
				simulation.ItemPointsCommonChanged += OnItemPointsCommonChanged;
				simulation.ItemPointsEpicChanged += OnItemPointsEpicChanged;
			}

			simulation.ItemUsed += OnItemUsed;

			SimulationShared.Combat.CombatSceneManager scene = simulation.SceneManager;
			
			scene.UnitAdded += OnUnitAdded;
			scene.UnitRemoved += OnUnitRemoved;
			scene.ProjectileAdded += OnProjectileAdded;
			scene.EffectAdded += OnEffectAdded;
			scene.EffectRemoved += OnEffectRemoved;

			m_bCombatSceneEventListenersHasBeenAdded = true;
		}

		/// <summary>
		/// Mirrors the registration, including the Attack-only set. When the simulation is gone the
		/// flag stays true.
		/// </summary>
		private void DeregisterCombatSceneEventListeners()
		{
			if (m_bCombatSceneEventListenersHasBeenAdded == false)
				return;

			SimulationShared.Combat.CombatSimulation simulation = CombatController.Simulation;
			if (simulation != null)
			{
				if (CombatMode == ECombatMode.Attack)
				{
					simulation.AttackSlotChanged -= OnAttackSlotChanged;

					simulation.TacticalWeaponResourceChanged -= OnTacticalWeaponResourceChanged;
					simulation.TacticalWeaponCostChanged -= OnTacticalWeaponCostChanged;
					simulation.CommandPointsChanged -= OnCommandPointsChanged;

					simulation.ItemPointsCommonChanged -= OnItemPointsCommonChanged;
					simulation.ItemPointsEpicChanged -= OnItemPointsEpicChanged;
				}

				simulation.ItemUsed -= OnItemUsed;

				SimulationShared.Combat.CombatSceneManager scene = simulation.SceneManager;
				scene.UnitAdded -= OnUnitAdded;
				scene.UnitRemoved -= OnUnitRemoved;
				scene.ProjectileAdded -= OnProjectileAdded;
				scene.EffectAdded -= OnEffectAdded;
				scene.EffectRemoved -= OnEffectRemoved;

				m_bCombatSceneEventListenersHasBeenAdded = false;
			}
		}

		/// <summary>
		/// Controller-driven frame: when asked to, the view's own timer is advanced by the step
		/// delta, then entities update exactly as in the idle path.
		/// </summary>
		private void OnCombatControllerNextFrame(float _fDeltaTime, bool _bAdvanceSceneTimer)
		{
			if (_bAdvanceSceneTimer)
				m_Timer.SetTime(Scene.Timer.Time + _fDeltaTime);

			OnCombatControllerIdleNextFrame(_fDeltaTime);
		}
		
		/// <summary>
		/// Updates all visuals for one frame. Projectiles are walked backwards so removing disposed
		/// ones does not skip items, and the graveyard is copied first because an object disposing
		/// itself during its update leaves m_VisEntitiesGraveyard through OnEntityDisposed.
		/// </summary>
		private void OnCombatControllerIdleNextFrame(float _fDeltaTime)
		{
			foreach (VisEntity entity in m_VisEntities.Values)
			{
				entity.OnNextFrame(_fDeltaTime);
			}
			
			// cleanup VisProjectiles
			for (int i = m_Projectiles.Count - 1; i >= 0; i--)
			{
				VisProjectile visProjectile = m_Projectiles[i];
                
				if (visProjectile.IsDisposed == false)
				{
					visProjectile.OnNextFrame(_fDeltaTime);
				}
				else
				{
					m_Projectiles.Remove(visProjectile);
				}
			}

			List<VisObject> graveyard = new List<VisObject>(m_VisEntitiesGraveyard);
			foreach (VisObject visObject in graveyard)
			{
				if (visObject.IsDisposed == false)
					visObject.OnNextFrame(_fDeltaTime);
			}

            m_LootEffect.Update();
		}

		/// <summary>
		/// Reacts to controller state: Pending subscribes to the scene, Attacker and Observer start
		/// the simulation UI, a reconnecting observer rebuilds the scene, Ending stops placement
		/// and firing and stamps the end time, and Idle after Replay ends the combat at once.
		/// </summary>
		private void OnCombatControllerStateChanged(CombatController.EControllerState _eOldState, CombatController.EControllerState _eNewState)
		{
			switch (_eNewState)
			{
                case CombatController.EControllerState.Pending:
                    RegisterCombatSceneEventListeners();
                    IsHeadquartersDestroyed = false;
                break;

				case CombatController.EControllerState.Attacker:

                    UI.OnCombatSimulationStarted();

                    Application.Instance.Messenger.AddRecentInteraction(CombatController.DefenderPlayerId, Messenger.Shared.EInteractionType.HasAttackedPlayer);

					// Loot tracking is reset here, so it exists only once an attack runs. Grind
					// and speedup availability is summed over static defenders with positive
					// amounts; command points start at the simulation's current amount.
					m_LootResources.Clear();
					m_LootResources.Add(EResourceType.CommandPoints, new LootResouceData());
					m_LootResources.Add(EResourceType.GrindResource, new LootResouceData());
					m_LootResources.Add(EResourceType.SpeedupResource, new LootResouceData());

					foreach (SimulationShared.Combat.CombatEntity staticDefender in CombatController.Simulation.SceneManager.StaticDefender)
					{
						if (staticDefender.AvailableLootGrind > 0)
							m_LootResources[EResourceType.GrindResource].Available += staticDefender.AvailableLootGrind;

						if (staticDefender.AvailableLootSpeedup > 0)
							m_LootResources[EResourceType.SpeedupResource].Available += staticDefender.AvailableLootSpeedup;
					}

					m_LootResources[EResourceType.CommandPoints].Available = CombatController.Simulation.CommandPoints;
					
					// The loot overview shows available grind and speedup plus the fuel rod value
					// set by OnGetTargetLoot, which is still 0 if that reply has not arrived.
					Dictionary<EResourceType, long> tempresult = new Dictionary<EResourceType,long>();
					tempresult.Add(EResourceType.GrindResource, m_LootResources[EResourceType.GrindResource].Available);
					tempresult.Add(EResourceType.SpeedupResource, m_LootResources[EResourceType.SpeedupResource].Available);
					tempresult.Add(EResourceType.ProgressResource, m_CurrentFuelRod);
					
                    UI.LootOverviewWindow.UpdateLootDisplay(tempresult);

					OnCurrentAchievementChanged();
                break;

				case CombatController.EControllerState.Observer:
                    if (CombatController.DefenderPlayerId == DataManager.OwnPlayer.PlayerId)
                    {
                        Application.Instance.Messenger.AddRecentInteraction(CombatController.AttackerPlayerId, Messenger.Shared.EInteractionType.HasBeenAttackeByPlayer);
                    }

                    UI.OnCombatSimulationStarted();
				break;
				
				case CombatController.EControllerState.Observer_Reconnecting:
					DeregisterCombatSceneEventListeners();
					ClearBaseObjects();
					CreateBaseObjects();
				break;

				case CombatController.EControllerState.Ending:
					DeregisterCombatSceneEventListeners();

					StopAnyCombatPlacement();
					UI.OnCombatSimulationStopped();
					
					// Units and formations drop their shooting animations and sounds so nothing
					// keeps firing during the end wait.
					foreach (VisEntity entity in m_VisEntities.Values)
					{
						switch (entity.Type)
						{
							case EEntityType.Unit:
								(entity as VisUnit).RemoveShootingAnimations();
								(entity as VisUnit).StopAllSounds();
								break;

							case EEntityType.UnitFormation:
								(entity as VisUnitFormation).RemoveShootingAnimations();
								(entity as VisUnitFormation).StopAllSounds();
								break;
						}
					}

					// Start of the end-of-combat wait that OnNextFrame measures.
					m_CheckCombatFinishedTime = Scene.Timer.Time;
				break;
				
				case CombatController.EControllerState.Idle:
                    if (_eOldState == CombatController.EControllerState.Replay)
                        OnEndOfCombatReached();
                break;
				
				case CombatController.EControllerState.Replay:
					UI.OnCombatSimulationStarted();
				break;
			}
		}
		
		/// <summary>
		/// Any simulation error closes the data socket.
		/// </summary>
		private void OnCombatControllerCombatError(SimulationShared.ESimulationErrorCode _errorCode)
		{
			DataManager.CloseSocket();
		}
		
        /// <summary>
        /// Replay and spectate show the waiting state in the spectate controls, attacks in the
        /// combat timer.
        /// </summary>
        private void OnCombatControllerConnectionTimeoutChanged(bool _bState)
		{
			if (CombatMode == ECombatMode.Replay || CombatMode == ECombatMode.Spectate)
			{
				UI.SpectateControlWindow.ShowWaiting(_bState);
			}
			else
			{
				UI.CombatTimerWindow.ShowWaiting(_bState);
			}
		}

		/// <summary>
		/// Only ProgressResource entries of a successful reply are used; if several match, the last
		/// one wins.
		/// </summary>
		private void OnGetTargetLoot(ResourceResult _resResult)
		{
			if (_resResult.CommandResult == 0 && _resResult.ResourceKeys != null)
			{
				for (int i = 0; i < _resResult.ResourceKeys.Length; i++)
				{
					if (_resResult.ResourceKeys[i] == (byte)EResourceType.ProgressResource)
					{
						UI.ModifyLoot(EResourceType.ProgressResource, _resResult.ResourceAmounts[i]);
						m_CurrentFuelRod = (int)_resResult.ResourceAmounts[i];
					}
				}
			}
		}

		// event handler for simulation
		private void OnAttackSlotChanged(SimulationShared.Combat.CombatSimulation _simulation, SimulationShared.Combat.CombatUnitSlot _attackSlot)
		{
			if(Version.UseOldVersion == true)
			{
				OnAttackSlotChanged_OLD(_simulation,_attackSlot);
				return;
			}

			// Slot changes matter only to the active attacker.
			if (CombatController.State != CombatController.EControllerState.Attacker)
				return;

			// if command points drops below the cost for unit in playout, stop playing out this very unit, instead of others in the same slot
			if (_simulation.CommandPoints < _attackSlot.MDUnit.CommandPointCost && UI.SelectedUnitBarButtonItemType == EUnitBarButtonItemType.Unit && _attackSlot.SlotId == UI.SelectedUnitBarButtonItemId && !CombatController.Simulation.Setup.CheatFlags.HasFlag(SimulationShared.ECheatFlag.UnitPlayoutNoCosts))
			{
				UI.OnChangePlayOutFreeModeActive(false);
				StopUnitPlacement();
			}
			// The unit bar refresh is scheduled rather than run immediately.
			UI.ScheduleUnitBarWindowUpdate();
			
			AchievementController.Instance.UpdateCurrentAchievement();
		}
		
		/// <summary>
		/// Runs when a tactical weapon's cost changes, and also counts that as one play-out of the
		/// weapon for achievements. If the resource can no longer pay the new cost and costs are
		/// not disabled by cheat flag, free mode ends and the weapon mode is removed.
		/// </summary>
		private void OnTacticalWeaponCostChanged(int _iTacticalWeaponId)
		{
			if (CombatController.State != CombatController.EControllerState.Attacker)
				return;

			// if tactical weapon energy amount drops below the cost of current tactical weapon in playout, stop playing out tactical weapons
			SimulationShared.Combat.CombatSimulation currentSim = CombatController.Simulation;
			int currentTWCost = currentSim.GetTacticalWeaponPlayoutCost(_iTacticalWeaponId);
			long twResourceAmount = currentSim.TacticalWeaponResourceAmount;
			if (twResourceAmount < currentTWCost && !currentSim.Setup.CheatFlags.HasFlag(SimulationShared.ECheatFlag.TacticalWeaponsNoCosts))
			{
				UI.OnChangePlayOutFreeModeActive(false);
				PopViewMode(m_ViewModePlayOutTacticalWeapon);
				StopTacticalWeaponPlacement();
			}
			
			// used for achievements
			int oldPlayoutCount = 0;
			// Example: the first call for a weapon reads 0 and stores 1; the next stores 2.
			m_dPlayedOutTW.TryGetValue((ETacticalWeapon)_iTacticalWeaponId, out oldPlayoutCount);
			++oldPlayoutCount;
			m_dPlayedOutTW[(ETacticalWeapon)_iTacticalWeaponId] = oldPlayoutCount;

			// also used for achievements
			AchievementController.Instance.UpdateCurrentAchievement();
			UI.ScheduleUnitBarWindowUpdate();
		}
		
		/// <summary>
		/// Ignored until the simulation has left NotStarted.
		/// </summary>
		private void OnTacticalWeaponResourceChanged(long _iNewValue)
		{
			if(CombatController.Simulation != null && CombatController.Simulation.State != SimulationShared.Combat.CombatSimulation.ECombatSimulationState.NotStarted)
			{
				UI.OnTacticalWeaponResourceChanged(_iNewValue);
				AchievementController.Instance.UpdateCurrentAchievement();
			}
		}

		/// <summary>
		/// AmountCollected becomes the change from the starting points: with Available 100, a new
		/// value of 70 gives -30 and 130 gives +30.
		/// </summary>
		private void OnCommandPointsChanged(long _iNewValue)
		{
			if(CombatController.Simulation != null && CombatController.Simulation.State != SimulationShared.Combat.CombatSimulation.ECombatSimulationState.NotStarted)
			{
				m_LootResources[EResourceType.CommandPoints].AmountCollected = 
						-(m_LootResources[EResourceType.CommandPoints].Available - _iNewValue);
				UI.OnPlayoutArmyPointsResourceChanged(_iNewValue);
				AchievementController.Instance.UpdateCurrentAchievement();
			}
		}

		/// <summary>
		/// Common and epic item point changes both refresh the available item points, only during
		/// an attack.
		/// </summary>
		private void OnItemPointsCommonChanged(byte _iPoints)
		{
			if (CombatMode == ECombatMode.Attack)
			{
				Application.Instance.MainUI.UpdateAvailableItemPoints(m_CombatController, true);
			}
		}

		private void OnItemPointsEpicChanged(byte _iPoints)
		{
			if (CombatMode == ECombatMode.Attack)
			{
				Application.Instance.MainUI.UpdateAvailableItemPoints(m_CombatController, true);
			}
		}

		/// <summary>
		/// Item feedback is shown in every mode, but achievements, the inventory and the UI's item
		/// state update only in an attack.
		/// </summary>
		private void OnItemUsed(short _iIdMDItem)
		{
			Application.Instance.MainUI.ShowItemConsumed(_iIdMDItem);

			Application.Instance.MainUI.ClosePlaceItemWindow();

			Application.Instance.PlaySoundOnce(AudioEvents.ui_combat_use_oneshot_item, null); 

			if (CombatMode == ECombatMode.Attack)
			{
				AchievementController.Instance.UpdateCurrentAchievement();
				Application.Instance.PlayerInventory.OnItemUsed();
				UI.OnItemUsed(_iIdMDItem);
			}
		}
        
		/// <summary>
		/// Creates the visual for a new simulation entity. A destroyed structure becomes a ruin
		/// instead; otherwise special unit types are matched first, then the category picks the
		/// visual class. Own played-out offense units also get a cost popup, a play-out effect, a
		/// sound and an achievement count. After adding, every unit with more than one asset set
		/// recomputes its index.
		/// </summary>
		private void OnUnitAdded(SimulationShared.Combat.CombatEntity _combatEntity,
			SimulationShared.Combat.CombatSceneManager.EUnitChangeReason _reason)
		{
			if(Version.UseOldVersion == true)
			{
				OnUnitAdded_OLD(_combatEntity,_reason);
				return;
			}

			if (_combatEntity.State == SimulationShared.Combat.CombatEntity.EUnitState.Destroyed && _combatEntity.MDUnit.UnitCategory == EUnitCategory.Structure)
			{
				EBuildingShape shape = EBuildingShape.Square_1x1;
				if (_combatEntity.MDUnit.ShapeWidth > 1)
				{
					shape = EBuildingShape.Square_2x2;
				}

				// The ruin sits at the centre of the footprint: a 2x2 structure with half-cell
				// size 1.5 on both axes shifts 3 units in X and -3 in Z from its simulation
				// position.
				float x = (float) _combatEntity.MDUnit.ShapeWidth * GridResolutionHalf2D.X;
				float z = (float) _combatEntity.MDUnit.ShapeHeight * GridResolutionHalf2D.Z;

				VisRuin newRuin = new VisRuin(this, shape, ConvertSimulationPositionToWorldPosition(_combatEntity.Position) + new Vector3(x, 0, -z));
				AddRuin(newRuin);
				return;
			}

			VisEntity entity = null;
			switch (_combatEntity.MDUnit.Type)
			{
				case EUnitType.NeutResourcePower:
					entity = new VisResource(this, _combatEntity);
					break;

				case EUnitType.NeutTerrainMud:
					entity = new VisTerrainObject(this, _combatEntity);
					break;
					
				case EUnitType.DEFObstacleVsVeh:
					entity = new VisUnitTrap(this, _combatEntity);
					break;

				default:
					switch (_combatEntity.MDUnit.UnitCategory)
					{
						case EUnitCategory.Infantry:
							{
								if (_combatEntity.MDUnit.Visuals.Formation == EUnitFormationType.None)
								{
									entity = new VisUnitInfantry(this, _combatEntity, Vector3.Zero, false);
								}
								else
								{
									entity = new VisUnitFormation(this, _combatEntity);
								}
							}
							break;

						case EUnitCategory.Vehicle:
							entity = new VisUnitVehicle(this, _combatEntity);
							break;

						case EUnitCategory.Structure:
							if (_combatEntity.MDUnit.Id == EUnitType.DEFWall)
								entity = new VisWall(this, _combatEntity);
							else
								entity = new VisUnitStructure(this, _combatEntity);
							break;

						case EUnitCategory.Spawner:
							entity = new VisUnitSpawner(this, _combatEntity);
							break;

						case EUnitCategory.Air:
							entity = new VisUnitAir(this, _combatEntity);
							break;
						
						default:
						if(_combatEntity.MDUnit.IsDefenseSpawner)
                        {
							entity = new VisUnitSpawner(this, _combatEntity);
						}
                        else
                        {
						
							entity = new VisUnit(this, _combatEntity, Vector3.Zero, false);
						}
						
						break;
					}
					break;
			}

			if (entity != null)
			{
				if (_reason == SimulationShared.Combat.CombatSceneManager.EUnitChangeReason.PlayedOut && _combatEntity.MDUnit.Side == ECombatSide.Offense)
				{
					if (CombatMode == ECombatMode.Attack && CombatController.AttackerPlayerId == DataManager.OwnPlayer.PlayerId)
					{
						// Only units with a positive cost show the cost popup and collect effect.
						if (_combatEntity.MDUnit.CommandPointCost > 0)
						{
							UI.AddPlayoutCostsWindow(entity.PositionWorld, -_combatEntity.MDUnit.CommandPointCost, _reason, EResourceType.CommandPoints);
							UI.PlayCommandPointsCollectEffect();
						}
					}

					string path = MDMain.Instance.Combat.Effects.PlayoutGround;
					if (_combatEntity.MDUnit.PlacementLayer != EPlacementLayer.Ground)
						path = MDMain.Instance.Combat.Effects.PlayoutAir;

					VisEffect effect = new VisEffect(Scene, SoundScene, path, entity.PositionWorld, 0);
					// The play-out effect disposes itself after its prepare phase has played once.
					Action<bool> remove = delegate(bool _bIsRollback) { effect.Dispose(); };
					effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0, 0, remove);

					// used for achievements
					if (m_dPlayedOutUnits.ContainsKey(_combatEntity.MDUnit.Id))
						m_dPlayedOutUnits[_combatEntity.MDUnit.Id] = (int)m_dPlayedOutUnits[_combatEntity.MDUnit.Id] + 1;
					else
						m_dPlayedOutUnits[_combatEntity.MDUnit.Id] = 1;

					switch (_combatEntity.MDUnit.UnitCategory)
					{
						case EUnitCategory.Vehicle:
							Application.Instance.PlaySoundOnce(AudioEvents.ui_combat_place_vehicle, entity.PositionWorld); 
							break;
						
						case EUnitCategory.Air:
							Application.Instance.PlaySoundOnce(AudioEvents.ui_combat_place_aircraft, entity.PositionWorld); 
							break;

						case EUnitCategory.Infantry:
							Application.Instance.PlaySoundOnce(AudioEvents.ui_combat_place_unit, entity.PositionWorld); 
							break;
					}

					AchievementController.Instance.UpdateCurrentAchievement();
				}

				// Dictionary.Add throws if a scene id is already present.
				m_VisEntities.Add(_combatEntity.SceneId, entity);

				// update the each other's selected asset set
				foreach (VisEntity otherEntity in m_VisEntities.Values)
				{
					VisUnit unit = otherEntity as VisUnit;
					if (unit != null && unit.AssetSetCount > 1)
					{
						unit.CalculateAssetSetIndex();
					}
				}
			}
		}

		/// <summary>
		/// Removes the visual from the lookup without disposing it here. Any guide highlight at the
		/// entity's position and its distance marker go with it. In an attack, destroyed own units
		/// subtract their cost from the command point display, and evacuated ones pay their cost
		/// back as loot.
		/// </summary>
		private void OnUnitRemoved(SimulationShared.Combat.CombatEntity _combatEntity,
			SimulationShared.Combat.CombatSceneManager.EUnitChangeReason _reason)
		{	
			VisEntity entity;
			if (m_VisEntities.TryGetValue(_combatEntity.SceneId, out entity))
			{
				VisEffect guideEffect;
				if (m_GuidedAchievementEffects.TryGetValue(entity.PositionWorld, out guideEffect))
				{
					guideEffect.Dispose();
					m_GuidedAchievementEffects.Remove(entity.PositionWorld);
				}
                UI.DisposeGuideDistanceMarker(entity.PositionWorld);

				m_VisEntities.Remove(_combatEntity.SceneId);

				AchievementController.Instance.UpdateCurrentAchievement();

				if (CombatMode == ECombatMode.Attack)
				{
					switch (_reason)
					{
						case SimulationShared.Combat.CombatSceneManager.EUnitChangeReason.Destroyed:
							if (_combatEntity.MDUnit.Side == ECombatSide.Offense && _combatEntity.MDUnit.CommandPointCost > 0)
							{
								Application.Instance.MainUI.MainWindow.CommandPointsContainer.IntermediateValue
									-= _combatEntity.MDUnit.CommandPointCost;
								UI.AddPlayoutCostsWindow(entity.PositionWorld, -_combatEntity.MDUnit.CommandPointCost, _reason, EResourceType.CommandPoints);
							}
							break;
							
						case SimulationShared.Combat.CombatSceneManager.EUnitChangeReason.Evacuated:
							AddLootEffect(EResourceType.CommandPoints, entity.PositionWorld, _combatEntity.MDUnit.CommandPointCost);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Each projectile becomes a burst of visual projectiles from its source: formations build
		/// theirs from the projectile, plain units get each one started here at time 0. Projectiles
		/// whose source has no visual are dropped.
		/// </summary>
		private void OnProjectileAdded(SimulationShared.Combat.CombatProjectile _projectile)
		{
			// do not show zero flight time projectiles
			if (_projectile.StartStep == _projectile.EndStep)
				return;
			
			VisEntity entity;
			if (m_VisEntities.TryGetValue(_projectile.Source.SceneId, out entity))
			{
				if (entity is VisUnitFormation)
				{
					List<VisProjectile> visProjectiles = (entity as VisUnitFormation).GetProjectileBurst(_projectile);
					
					m_Projectiles.AddRange(visProjectiles);
				}
				else if (entity is VisUnit)
				{
					List<VisProjectile> visProjectiles = (entity as VisUnit).GetProjectileBurst();
					foreach (VisProjectile visProjectile in visProjectiles)
					{
						visProjectile.Start(_projectile, 0.0f);
						m_Projectiles.Add(visProjectile);
					}
				}
			}
		}

		/// <summary>
		/// Only tactical weapon effects get a visual. For the own attack with a weapon that is not
		/// item-only, the popup shows the activation cost at the play-out count minus one, floored
		/// at 0; a count of 3 shows the cost at index 2.
		/// </summary>
		private void OnEffectAdded(SimulationShared.Combat.CombatEffect _effect)
		{
			if(Version.UseOldVersion == true)
			{
				OnEffectAdded_OLD(_effect);
				return;
			}

			if (_effect.EffectType == SimulationShared.Combat.ECombatEffectType.TacticalWeaponEffect)
			{
				SimulationShared.Combat.TacticalWeaponEffect twEffect = _effect as SimulationShared.Combat.TacticalWeaponEffect;
				VisEntity entity = new VisEffectTacticalWeapon(this, twEffect);
				
				GameStaticData.MDTacticalWeapon twMD = MDMain.Instance.TacticalWeapons.GetByKey(twEffect.TacticalWeapon.Id);
				if (!twMD.ItemUseOnly && CombatMode == ECombatMode.Attack && CombatController.AttackerPlayerId == DataManager.OwnPlayer.PlayerId)
				{
					int currentPlayOutAmount;
					if (!CombatController.Simulation.TacticalWeaponPlayoutAmounts.TryGetValue((int)twEffect.TacticalWeapon.Id, out currentPlayOutAmount))
						currentPlayOutAmount = 0;
					UI.AddPlayoutCostsWindow(ConvertSimulationPositionToWorldPosition(_effect.Position), -twEffect.TacticalWeapon.GetActivationEnergyCost(System.Math.Max(currentPlayOutAmount - 1, 0)), SimulationShared.Combat.CombatSceneManager.EUnitChangeReason.PlayedOut, EResourceType.TWResource);
				}

				m_VisEntities.Add(_effect.SceneId, entity);
			}
		}

		/// <summary>
		/// Only the heal weapon's visual is disposed here; other tactical weapon visuals are just
		/// removed from the lookup.
		/// </summary>
		private void OnEffectRemoved(SimulationShared.Combat.CombatEffect _effect)
		{
			VisEntity entity;
			if (m_VisEntities.TryGetValue(_effect.SceneId, out entity))
			{
				if (_effect.EffectType == SimulationShared.Combat.ECombatEffectType.TacticalWeaponEffect)
				{
					SimulationShared.Combat.TacticalWeaponEffect twEffect = _effect as SimulationShared.Combat.TacticalWeaponEffect;
					switch (twEffect.TacticalWeapon.Id)
					{
						case ETacticalWeapon.TWHeal:
							entity.Dispose();
							break;
					}
				}
				
				m_VisEntities.Remove(_effect.SceneId);
			}
		}
		
		/// <summary>
		/// Builds the ground for a player base from its area record, or for an NPC base from its
		/// level data, falling back to the last level when the id is unknown. The camera border
		/// then follows the environment, the per-cell random grid is refilled, and scene lighting
		/// is reloaded for the new ground type.
		/// </summary>
		protected void CreateGround(EBaseGroundType _groundType, bool _bMakeHoles = false)
		{
			if (CurrentBaseType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
			{
				MDBaseArea area = MDMain.Instance.Base.Areas.GetById(CombatController.Simulation.Setup.DefenderBaseAreaId);

				m_VisEnvironment.CreatePlayerBase(_groundType, area, false, area.X1 + area.Width, area.Y1 + MDMain.Instance.Base.BaseSizeY - area.Y1, m_RND);
			}
			else
			{
				MDNPCBaseTypeData npcBaseAreaType = MDMain.Instance.NPCBaseData.TypeData.GetByKey((ENPCBaseType)CombatController.Simulation.Setup.NpcBaseType);
				MDNPCLevelData npcBaseArea = npcBaseAreaType.Levels.GetById(CombatController.Simulation.Setup.DefenderBaseAreaId);
				if (npcBaseArea == null)
				{
					npcBaseArea = npcBaseAreaType.Levels.Last();
				}

				int width = npcBaseArea.BaseAreaWidth;
				int height = npcBaseArea.BaseAreaHeight;
				
				m_VisEnvironment.CreateNPCBase(_groundType, width, height, m_RND);
			}

			Camera.MovementBorder = m_VisEnvironment.MovementBorder;

			// create random numbers per grid point as seeds for visual randomization
			m_RandomLayout = new int[(int)AreaBase.Max.X, (int)AreaBase.Max.Y];
			// Seeding by CurrentBaseId makes the grid identical every time the same base is shown.
			SimulationShared.Combat.Math.IntRandom _tempRandomizer = new SimulationShared.Combat.Math.IntRandom((ulong)CurrentBaseId);
			for (int i = 0; i < m_RandomLayout.GetLength(0); ++i)
			{
				for (int j = 0; j < m_RandomLayout.GetLength(1); ++j)
				{
					m_RandomLayout[i, j] = _tempRandomizer.Next(int.MaxValue);
				}
			}
			
			ResetSceneData();
			SetSceneData();
		}
		
		/// <summary>
		/// Divides both times by 3 and wraps the result within a cloud tile of 10 grid cells.
		/// Example with GridResolution 3: the tile is 30, x = 144 becomes 48, and -48 % 30 = -18 is
		/// the X offset; the last two components are the reciprocal tile size.
		/// </summary>
		internal void UpdateCloudPosition(float x, float y)
		{
			x /= 3f;
			y /= 3f;

			Vector2 scale = new Vector2(10.0f, 10.0f) * GridResolution.XZ;

			Scene.SetSceneData(CRCs.Scene.CloudScaleAndOffset, new Vector4(-x % scale.X, -y % scale.Y, 1.0f / scale.X, 1.0f / scale.Y));
		}
        
		/// <summary>
		/// Hides the combat UI and asks the controller to retreat; when it confirms, remaining
		/// projectiles are disposed before the end of combat is processed.
		/// </summary>
		public void Retreat()
		{
			if(Version.UseOldVersion == true)
			{
				Retreat_OLD();
				return;
			}

			if (CanRetreat == false)
				return;

			UI.HideCombatUI();
			CombatController.Retreat(() =>
				{
                    // clear projectiles which might hit the target after
                    // (no player input is required to advance simulation)
                    foreach (VisProjectile projectile in m_Projectiles)
                    {
                        projectile.Dispose();
                    }
                    m_Projectiles.Clear();

					OnEndOfCombatReached();
				}
			);
		}

		/// <summary>
		/// True only for the active attacker once the simulation has passed step 0.
		/// </summary>
		public bool CanRetreat
		{
			get
			{
				const int MINIMUM_SIM_STEP = 0;
				return CombatController != null && CombatController.State == Frontend.Data.CombatController.EControllerState.Attacker && CombatController.Simulation.CombatStep > MINIMUM_SIM_STEP;
			}
		}
		
		/// <summary>
		/// Spawns loot particles and keeps the loot tally. Off-screen positions return early, so
		/// nothing is shown or counted for them. Command and tactical weapon points only show
		/// particles; other resources add to AmountCollected, update the loot UI and split the
		/// amount into collected and wasted parts against storage, and must already be keys of
		/// m_LootResources.
		/// </summary>
		public void AddLootEffect(EResourceType _type, Vector3 _entityPosition, long _amount)
		{
			if (!IsPositionVisible(_entityPosition))
				return;
			
			if (_type == EResourceType.TWResource)
			{
				m_LootEffect.AddLoot((int)_amount, _type, _entityPosition);
				if (_amount > 0)
					UI.PlayTacticalWeaponPointsGainEffect();
			}
			else if (_type == EResourceType.CommandPoints)
			{
				m_LootEffect.AddLoot((int)_amount, _type, _entityPosition);
				if (_amount > 0)
					UI.PlayCommandPointsGainEffect();
			}
			else
			{
				m_LootResources[_type].AmountCollected += _amount;
				
				UI.ModifyLoot(_type, -1 * _amount);

				SimulationShared.ResourceInfo? resourceInfo = DataManager.OwnPlayer.GetResourceInfo(_type);
				if (resourceInfo != null)
				{
					// currentAmount is the server value now plus what was collected before this
					// call, because AmountCollected already includes _amount.
					double currentAmount = resourceInfo.Value.GetValue(DataManager.GetCurrentServerStep()) + m_LootResources[_type].AmountCollected - _amount;

					// Example with Storage 100: currentAmount 70 and _amount 20 collect
					// everything; currentAmount 110 wastes everything; currentAmount 90 and
					// _amount 20 waste 10 and collect 10.
					if (currentAmount + _amount <= resourceInfo.Value.Storage)
					{
						// Particles run at 15 per full Available amount. Example: Available 1000
						// and _amount 50 add 0.05; 15 * 0.05 = 0.75 spawns nothing, the second
						// such call reaches 1.5 and spawns 1, and the ratio resets to 0. A
						// positive amount with Available 0 gives ratio 1.
						float ratio = System.Math.Min(1, (float)_amount / (float)m_LootResources[_type].Available);
						m_LootResources[_type].CollectAmountRatio += ratio;
						int visAmount = (int)(15 * m_LootResources[_type].CollectAmountRatio);
						if (visAmount > 0)
						{
							m_LootResources[_type].CollectAmountRatio = 0.0f;
							m_LootEffect.AddLoot(visAmount, _type, _entityPosition);
						}
					}
					else if (currentAmount > resourceInfo.Value.Storage)
					{
						float ratio = System.Math.Min(1, (float)_amount / (float)m_LootResources[_type].Available);
						m_LootResources[_type].WastedAmountRatio += ratio;
						int visAmount = (int)(15 * m_LootResources[_type].WastedAmountRatio);
						if (visAmount > 0)
						{
							m_LootResources[_type].WastedAmountRatio = 0.0f;
							m_LootEffect.AddWastedLoot(visAmount, _type, _entityPosition);
						}
					}
					else
					{
						double wasted = (currentAmount + _amount) - resourceInfo.Value.Storage;
						double collect = System.Math.Max(0, _amount - wasted);

						float ratio = System.Math.Min(1, (float)wasted / (float)m_LootResources[_type].Available);
						m_LootResources[_type].WastedAmountRatio += ratio;
						int visAmount = (int)(15 * m_LootResources[_type].WastedAmountRatio);
						if (visAmount > 0)
						{
							m_LootResources[_type].WastedAmountRatio = 0.0f;
							m_LootEffect.AddWastedLoot(visAmount, _type, _entityPosition);
						}

						ratio = System.Math.Min(1, (float)collect / (float)m_LootResources[_type].Available);
						m_LootResources[_type].CollectAmountRatio += ratio;
						visAmount = (int)(15 * m_LootResources[_type].CollectAmountRatio);
						if (visAmount > 0)
						{
							m_LootResources[_type].CollectAmountRatio = 0.0f;
							m_LootEffect.AddLoot(visAmount, _type, _entityPosition);
						}
					}
				}
			}
		}

		/// <summary>
		/// Shifts the base centre by half a cell in X and minus half a cell in Z.
		/// </summary>
		public override Vector3 GetGridFieldCenter(IntVector2 _gridPosition)
		{
			return (base.GetGridFieldCenter(_gridPosition) + new Vector3(0.5f, 0f, -0.5f) * GridResolution);
		}

		/// <summary>
		/// Collected loot per resource, 0 when no tally exists for the type.
		/// </summary>
		public long GetFakeResourceAmount(EResourceType _type)
		{
			LootResouceData data;
			if (m_LootResources.TryGetValue(_type, out data))
				return data.AmountCollected;

			return 0;
		}
		/// <summary>
		/// Sums granted amount times use count over all used items with a matching grant effect.
		/// Only CommandPoints and TWResource add anything; other types return 0. Example: an item
		/// granting 5 command points used twice adds 10.
		/// </summary>
		public int GetItemUsedAmount(EResourceType _type)
		{
			int iTotalItemUsedAmount = 0;

			if (CombatController != null)
			{
				EItemEffect eItemEffect = EItemEffect.None;

				switch (_type)
				{
					case EResourceType.CommandPoints:
						eItemEffect = EItemEffect.GrantCommandPoints;
						break;

					case EResourceType.TWResource:
						eItemEffect = EItemEffect.GrantTacticalWeaponPoints;
						break;
				}

				foreach (KeyValuePair<short, byte> idUseAmountKVP in CombatController.Simulation.ItemUseAmount)
				{
					MDItem itemData = MDMain.Instance.Items.GetById(idUseAmountKVP.Key);
					if (itemData != null)
					{
						foreach (MDItemEffectBase itemEffectData in itemData.Effects)
						{
							if (itemEffectData.ItemEffect == eItemEffect)
							{
								switch (_type)
								{
									case EResourceType.CommandPoints:
										iTotalItemUsedAmount += ((MDItemEffectGrantCommandPoints)itemEffectData).Amount * idUseAmountKVP.Value;
										break;

									case EResourceType.TWResource:
										iTotalItemUsedAmount += ((MDItemEffectGrantTacticalWeaponPoints)itemEffectData).Amount * idUseAmountKVP.Value;
										break;
								}
							}
						}
					}
				}
			}

			return iTotalItemUsedAmount;
		}
        
		/// <summary>
		/// Timer scale comes from the UI's speed table; Paused mutes combat sound and every other
		/// speed restores it.
		/// </summary>
		public void SetCombatSpeed(Frontend.UI.CombatUI.ESpectateSpeed _eSpectateSpeed)
		{
			m_Timer.Scale = UI.LOOKUP_SPECTATE_SPEED[_eSpectateSpeed];

			if (SyraLin.Sound.Manager.Instance.IsInitialized)
			{
				switch (_eSpectateSpeed)
				{
					case Frontend.UI.CombatUI.ESpectateSpeed.Paused:
						AudioChannels.SfxCombat.Volume = 0.0f;
						break;

					default:
						AudioChannels.SfxCombat.Volume = 1.0f;
						break;
				}
			}

		}

		/// <summary>
		/// True when the timer scale equals 0.
		/// </summary>
		public bool CombatPaused
		{
			get { return MathTools.FloatEqual(m_Timer.Scale, 0.0f); }
		}
        
		/// <summary>
		/// Converts fixed-point simulation coordinates to world space and maps simulation Y to -Z.
		/// Example: sim X 2000 with combat GridResolution 1000 and GridResolution.X 3 gives world X
		/// 6.
		/// </summary>
		public Vector3 ConvertSimulationPositionToWorldPosition(SimulationShared.Combat.Math.FixedPointVector2 _simPosition)
		{
			float x = (float)_simPosition.X / (float)GameStaticData.MDMain.Instance.Combat.GridResolution * GridResolution.X;
			float z = (float)_simPosition.Y / (float)GameStaticData.MDMain.Instance.Combat.GridResolution * GridResolution.Z;

			return new Vector3(x, 0, -z);
		}
        
		/// <summary>
		/// Divided by the same combat GridResolution as positions.
		/// </summary>
		public float ConvertSimulationAngle(long _simAngle)
		{
			return (float)_simAngle / (float)GameStaticData.MDMain.Instance.Combat.GridResolution;
		}

		public VisEntity GetEntityById(uint _sceneId)
		{
			VisEntity entity;
			if (m_VisEntities.TryGetValue(_sceneId, out entity))
				return entity;

			return null;
		}

		/// <summary>
		/// First live VisUnit whose shape contains the position, or null.
		/// </summary>
		public VisUnit GetUnitByPosition(Vector3 _worldPosition)
		{
			if(Version.UseOldVersion == true)
			{
				return GetUnitByPosition_OLD(_worldPosition);
			}

			return m_VisEntities.Values.FirstOrDefault(e => !e.IsDisposed && e is VisUnit && e.ContainsPosition(_worldPosition)) as VisUnit;
		}

		/// <summary>
		/// The lane index is world X divided by the cell width and truncated; X 7.5 with width 3 is
		/// lane 2. Evacuating units are excluded.
		/// </summary>
		public IEnumerable<VisUnit> GetOffenseUnitsOnLane(int _lane)
		{
			if(Version.UseOldVersion == true)
			{
				return GetOffenseUnitsOnLane_OLD(_lane);
			}

			return m_VisEntities.Values.Where(e => !e.IsDisposed && e as VisUnit != null && (e as VisUnit).CombatEntity.State != SimulationShared.Combat.CombatEntity.EUnitState.Evacuating && (e as VisUnit).CombatEntity.MDUnit.Side == ECombatSide.Offense && (int)(e.PositionWorld.X / GridResolution.X) == _lane).Select(u => u as VisUnit);
		}

		/// <summary>
		/// First live VisResource whose shape contains the position, or null.
		/// </summary>
		public VisResource GetResourceByPosition(Vector3 _worldPosition)
		{
			if(Version.UseOldVersion == true)
			{
				return GetResourceByPosition_OLD(_worldPosition);
			}

			return m_VisEntities.Values.FirstOrDefault(e => !e.IsDisposed && e as VisResource != null && e.ContainsPosition(_worldPosition)) as VisResource;
		}

		/// <summary>
		/// None unless a play-out mode is on top.
		/// </summary>
		public Combat.ViewModes.PlayOutModeBaseClass.EPlacementMode GetCurrentPlayOutPlacementMode()
		{
			switch (ViewMode.Type)
			{
				case EModeType.PlayOutUnit:
				case EModeType.PlayOutTacticalWeapon:
				case EModeType.PlayOutConsumableItem:
					return ((Combat.ViewModes.PlayOutModeBaseClass)ViewMode).GetPlacementMode();
			}
			
			return Combat.ViewModes.PlayOutModeBaseClass.EPlacementMode.None;
		}
		
		public Combat.ViewModes.PlayOutModeBaseClass.EFreeModeInitiator GetCurrentFreeModeInitiator()
		{
			switch (ViewMode.Type)
			{
				case EModeType.PlayOutUnit:
				case EModeType.PlayOutTacticalWeapon:
				case EModeType.PlayOutConsumableItem:
					return ((Combat.ViewModes.PlayOutModeBaseClass)ViewMode).GetFreeModeInitiator();
			}
			
			return Combat.ViewModes.PlayOutModeBaseClass.EFreeModeInitiator.None;
		}
		
		/// <summary>
		/// Adding the same object twice is ignored; the Disposed subscription removes it again when
		/// it is disposed.
		/// </summary>
		public void BurryEntity(VisObject _object)
		{
			if (!m_VisEntitiesGraveyard.Contains(_object))
			{
				_object.Disposed += OnEntityDisposed;
				m_VisEntitiesGraveyard.Add(_object);
			}
		}
		
		public void OnEntityDisposed(VisObject _object)
		{
			_object.Disposed -= OnEntityDisposed;
			if (m_VisEntitiesGraveyard.Contains(_object))
				m_VisEntitiesGraveyard.Remove(_object);
		}
		

        /// <summary>
        /// Stops the replay and runs Activate with the current parameter, which builds a new
        /// controller and scene.
        /// </summary>
        public void RestartCombatReplay()
        {
            if (CombatMode == ECombatMode.Replay)
            {
                Camera.ClearDrivers();
                StopCombatReplay();
                Activate(Parameter);
            }
        }

        /// <summary>
        /// The mode is set to None before stopping, so later replay checks no longer match.
        /// </summary>
        public void StopCombatReplay()
        {
            if (CombatMode == ECombatMode.Replay)
            {
                m_eCombatMode = ECombatMode.None;
                CombatController.StopReplayCombat();
            }
        }

        /// <summary>
        /// Lets a spectator catch up: without a report the scene is rebuilt and the controller
        /// reloads from the server; once a report exists the view reactivates as a replay of it.
        /// Nothing happens before step 1 or outside an observed spectate.
        /// </summary>
        public void RestartSpectate()
        {
			if(Version.UseOldVersion == true)
			{
				RestartSpectate_OLD();
				return;
			}

			if (CombatMode == ECombatMode.Spectate && CombatController.State == CombatController.EControllerState.Observer && CombatController.CurrentCombatStep > 0)
			{
				if (CombatController.CombatReportGuid == Guid.Empty)
				{
					ClearBaseObjects();
					CreateBaseObjects();

					// reload data from server
					CombatController.RestartSpectatingCombat();

					CheckSpectateDelayed();
				}
				else
				{
					// load combat report to achieve a fast catch up
					Guid reportGuid = CombatController.CombatReportGuid;
					CombatReport.LoadViaGuid(reportGuid, (CombatReport combatReport) =>
						{
							if (combatReport != null)
							{
								// reopen with combat report
								Activate(new CombatViewParameter(ECombatMode.Replay, combatReport));
							}
						}
					);
				}
			}
		}

        /// <summary>
        /// Handles HQ destruction. Acceleration stops, the own remaining offense units are
        /// converted to command point loot, surviving offense infantry cheer at their average
        /// position, projectiles are cleared, the base explosion sequence starts and input is
        /// reduced to the empty view mode.
        /// </summary>
        public void SetIsHeadquartersDestroyed(VisEntity _headquarters)
        {
            IsHeadquartersDestroyed = true;
			AccelerateCombat = false;

			if (CombatMode == ECombatMode.Attack && CombatController.AttackerPlayerId == DataManager.OwnPlayer.PlayerId)
			{
				// Count command points of remaining units and convert to current amount
				int remainingCommandPoints = 0;
				foreach (VisEntity visEntity in m_VisEntities.Values)
				{
					if (visEntity.Type == EEntityType.Unit && (visEntity as VisUnit).MDUnit.Side == ECombatSide.Offense)
					{
						remainingCommandPoints += (visEntity as VisUnit).MDUnit.CommandPointCost;
						AddLootEffect(EResourceType.CommandPoints, visEntity.PositionWorld, (visEntity as VisUnit).MDUnit.CommandPointCost);
					}
					else if (visEntity.Type == EEntityType.UnitFormation && (visEntity as VisUnitFormation).MDUnit.Side == ECombatSide.Offense)
					{
						remainingCommandPoints += (visEntity as VisUnitFormation).MDUnit.CommandPointCost;
						AddLootEffect(EResourceType.CommandPoints, visEntity.PositionWorld, (visEntity as VisUnitFormation).MDUnit.CommandPointCost);
					}
				}

				// AmountCollected is raised here because AddLootEffect only shows particles for
				// command points.
				m_LootResources[EResourceType.CommandPoints].AmountCollected += remainingCommandPoints;
			}

            // play 'HEY' sound depending on gender for male survivors
            int iNumOffenseUnitsSurvived = 0;
            SyraLin.Math.Vector3 averagePosition = SyraLin.Math.Vector3.Zero;
            float averageGender = 0.0f;
            foreach (VisEntity entity in m_VisEntities.Values)
            {
                VisUnitInfantry visUnitInfantry = entity as VisUnitInfantry;
                VisUnitFormation visUnitFormation = entity as VisUnitFormation;
                SimulationShared.Combat.CombatEntity combatEntity = visUnitInfantry != null ? visUnitInfantry.CombatEntity : visUnitFormation != null ? visUnitFormation.CombatEntity : null;
                if (combatEntity != null && combatEntity.MDUnit.UnitCategory == EUnitCategory.Infantry && combatEntity.State == SimulationShared.Combat.CombatEntity.EUnitState.Active && combatEntity.MDUnit.Side == ECombatSide.Offense)
                {
                    averagePosition += entity.PositionWorld;
                    iNumOffenseUnitsSurvived++;
                    if (visUnitInfantry != null && visUnitInfantry.IsMaleUnit || visUnitFormation != null && visUnitFormation.IsMaleUnit)
                        averageGender++;
                }   
            }
            if (iNumOffenseUnitsSurvived > 0)
            {
               // Gender is the share of male units among survivors: 3 survivors with 2 male pass
               // about 0.67.
               Application.Instance.PlaySoundOnce(AudioEvents.inf_cheer, averagePosition / (float)iNumOffenseUnitsSurvived, new Dictionary<string, float>(){ { "Gender", averageGender / (float)iNumOffenseUnitsSurvived } } ); 
            }
            
            // clear all projectiles
            foreach (VisProjectile visProjectile in m_Projectiles)
            {
                visProjectile.Dispose();
            }
            m_Projectiles.Clear();

            // start ending cutscene
            AddViewEffect(new Combat.Effects.BaseExplosion(this, _headquarters, m_VisEntities.Values, m_VisEntitiesGraveyard), 0.0f);

            // disable UI and input
			ClearViewModes();
            PushViewMode(m_ViewModeNone);
        }

		public void AddRuin(VisRuin _visRuin)
		{
			m_VisRuins.Add(_visRuin);
		}

		/// <summary>
		/// Units on the same lane share one transporter; the first request creates it at that
		/// unit's position.
		/// </summary>
		public void RequestEvacuationOfUnit(VisEntity _visEntity)
		{
			int lane = (int)(_visEntity.PositionWorld.X / GridResolution.X);

			EvacuationTransporterEffect evacuationEffect;
			if (!m_EvacuationTransporter.TryGetValue(lane, out evacuationEffect))
			{
				evacuationEffect = new EvacuationTransporterEffect(this, _visEntity.PositionWorld, lane);
				m_EvacuationTransporter.Add(lane, evacuationEffect);
				AddViewEffect(evacuationEffect, 0f);
			}

			evacuationEffect.AddPassenger(_visEntity);
		}

		/// <summary>
		/// Frees the lane so the next evacuation request there creates a new transporter.
		/// </summary>
		public void EvacuationFinished(int _lane)
		{
			m_EvacuationTransporter.Remove(_lane);
		}

		public void AddProjectileImpactEffect(string _sImpactEffect, SyraLin.Scene.Node _offsetNode)
		{
			AddViewEffect(new Combat.Effects.Impacts.ImpactEffect(this, ImpactSortOrderPool, _sImpactEffect, _offsetNode), 0.0f);
		}
		
		public void AddImpactLoopEffect(string _sImpactEffect, VisUnit _sourceUnit, VisUnit _targetUnit)
		{
			AddViewEffect(new Combat.Effects.Impacts.LoopedImpactEffect( this, ImpactSortOrderPool, _sImpactEffect, _sourceUnit, _targetUnit), 0.0f);
		}

		public void AddImpactEffect(string _sImpactEffect, SyraLin.Scene.Node _targetNode)
		{
			AddViewEffect(new Combat.Effects.Impacts.ImpactEffect(this, ImpactSortOrderPool, _sImpactEffect, _targetNode), 0.0f);
		}

		/// <summary>
		/// The position is wrapped in a new scene node that carries only that translation.
		/// </summary>
		public void AddImpactEffect(string _sImpactEffect, SyraLin.Math.Vector3 _positionWorld)
		{
			SyraLin.Draw.Node targetNode = new SyraLin.Draw.Node(Scene, null, true);

			targetNode.SetWorldCoordinates(new CoordinateSystem(Matrix.FromTranslation(_positionWorld)));

			AddViewEffect(new Combat.Effects.Impacts.ImpactEffect(this, ImpactSortOrderPool, _sImpactEffect, targetNode), 0.0f);
		}

		public SortOrderPool ImpactSortOrderPool
		{
			get { return m_ImpactSortOrderPool; }
		}

		public SortOrderPool ProjectileSortOrderPool
		{
			get { return m_ProjectileSortOrderPool; }
		}

		public SortOrderPool ExplosionSortOrderPool
		{
			get { return m_ExplosionSortOrderPool; }
		}
		
		public System.Random RND
		{
			get { return m_RND; }			
		}

		public EAssetType AssetTypeAttacker { get; private set; }
		public EAssetType AssetTypeDefender { get; private set; }
	    
		/// <summary>
		/// Sort key from position. Example: Z -3, TerrainSizeX times GridResolution.X = 90 and X 6
		/// give (-270 + 6) * 200 = -52800, returned as 52800.
		/// </summary>
		public int GetSortOrderBase(Vector3 _position)
		{
			return (int)System.Math.Abs(System.Math.Floor((_position.Z * (TerrainSizeX * GridResolution.X) + _position.X) * 200)); 
		}

		/// <summary>
		/// Effects sort 5000 above the base key plus the sort order value.
		/// </summary>
		public int GetSortOrderBaseEffect(Vector3 _position, ECombatEffectSortOrder _effectSortOrder)
		{
			return 5000 + GetSortOrderBase(_position) + (int)_effectSortOrder; 
		}

		/// <summary>
		/// True when an attacker without a player id and with tech level 2 or less attacks the own
		/// base while this view is spectating.
		/// </summary>
		public bool IsGuidedCounterAttack()
		{
			SimulationShared.Combat.CombatSetup setup = CombatController.Simulation.Setup;
			return setup.DefenderPlayerId == DataManager.OwnPlayer.PlayerId && setup.AttackerPlayerId <= 0 && setup.AttackerTechLevel <= 2 && m_eCombatMode == ECombatMode.Spectate;
		}

		public Frontend.UI.CombatUI UI
		{
			get { return m_UI; }
			set { m_UI = value; }
		}

		/// <summary>
		/// Raises ModeChanged only on a change; Cleanup and StopCombatReplay write the field
		/// directly and raise nothing.
		/// </summary>
		public ECombatMode CombatMode
		{
			get { return m_eCombatMode; }
			private set
			{
				if (m_eCombatMode == value)
					return;

				m_eCombatMode = value;
				if (m_eChangedMode != null)
				{
					m_eChangedMode();
				}
			}
		}

		public event Changed ModeChanged
		{
			add    { m_eChangedMode += value; }
			remove { m_eChangedMode -= value; }
		}

		public bool IsCombatResultWindowOpen()
		{
			return UI.CombatResultWindow.IsOpen;
		}
		
		public override event Changed ViewLoaded
		{
			add	   { m_eChangedViewLoaded += value; }
			remove { m_eChangedViewLoaded -= value; }
		}
		
		public List<EUnitType> CurrentBuffedUnits
		{
			get { return m_CurrentBuffedUnits; }
		}

		public CombatController CombatController
		{
			get	{ return m_CombatController; }
		}

		public SimulationShared.Combat.CombatSetup.ETargetType CurrentBaseType
		{
			get	{ return m_eCurrentTargetType; }
		}
		
		public long CurrentBaseId
		{
			get { return m_iCurrentBaseId; }
		}
		
		public int SelectedPlayOutItemId
		{
			get { return m_iSelectedPlayOutItemId; }
		}

		/// <summary>
		/// Initalized never stays: the setter turns it into Countdown, recording the start time,
		/// when s_CombatStartDelay is positive, or into Running otherwise.
		/// </summary>
		private ECombatPhase CombatPhase
		{
			get { return m_eCombatPhase;  }
			set
			{
				if (m_eCombatPhase == value)
					return;

				m_eCombatPhase = value;
				switch (m_eCombatPhase)
				{
					case ECombatPhase.Initalized:
						if (s_CombatStartDelay > 0.0f)
						{
							m_CombatStartTime = Scene.Timer.Time;
							m_eCombatPhase = ECombatPhase.Countdown;
						}
						else
						{
							m_eCombatPhase = ECombatPhase.Running;
						}
					break;
						
					default:
					break;
				}
			}	
		}

		public bool IsHeadquartersDestroyed { get; private set; }
		public bool DisplayAttackTriangle { get; private set; }

		public SyraLin.Terrain.DecalSystem MainDecalSystem
		{
			get { return m_VisEnvironment.MainDecalSystem; }
		}
		
		public CombatReport ReplayCombatReport
		{
			get { return m_ReplayCombatReport;  }
			set {  m_ReplayCombatReport = value; }
		}

		public SyraLin.Terrain.DecalSystem MainShadowDecalSystem
		{
			get { return m_VisEnvironment.MainShadowDecalSystem; }
		}
		
		public BoundingRect AreaBase
		{
			get { return m_VisEnvironment.AreaBase; }
		}

		/// <summary>
		/// Spans the base area's width and the ground area's height from the base's top-left
		/// corner.
		/// </summary>
		public BoundingRect AreaGround
		{
			get { return new BoundingRect(m_VisEnvironment.AreaBase.TopLeft, new Vector2(m_VisEnvironment.AreaBase.BottomRight.X, m_VisEnvironment.AreaBase.TopLeft.Y + m_VisEnvironment.AreaGround.Height)); }
		}

		public Vector3 BaseOffset
		{
			get { return m_VisEnvironment.AreaBase.Min.ToVector3X0Y(new Vector3(1.0f, 1.0f, -1.0f)); }
		}
		
		public Vector3 TerrainSize
		{
			get { return new Vector3(m_VisEnvironment.AreaBase.Width, 0.0f, m_VisEnvironment.AreaGround.Height); }
		}
		
		/// <summary>
		/// Right edge of the ground in world units.
		/// </summary>
		public float TerrainSizeX
		{
			get { return m_VisEnvironment.AreaGround.Max.X * GridResolution.X; }
		}
		
		public GameStaticData.ENPCCampUnitVariation FTUENPCCampUnitVariation
		{
			get { return m_FTUENPCCampUnitVariation; }
		}



		/// <summary>
		/// Describes the combat for guided achievements: replays and other players' attacks count
		/// as spectating, the own attack as attacking, each split by whether the simulation has
		/// ended. The target kind comes from the NPC base type or from whether the player base is
		/// the own main base. An empty condition is returned while no simulation exists.
		/// </summary>
		MDGuidedAchievementStepConditionCombatState IAchievementDataProviderCombatState.GetCombatState()
		{
			MDGuidedAchievementStepConditionCombatState condition = new MDGuidedAchievementStepConditionCombatState();

			if (CombatController == null || CombatController.Simulation == null)
			{
				return condition;
			}

			if (CombatMode == ECombatMode.Replay)
			{
				condition.CombatState = MDGuidedAchievementStepConditionCombatState.ECombatState.Spectate;
			}
			else if (CombatController.AttackerPlayerId == DataManager.OwnPlayer.PlayerId)
			{
				if (CombatController.Simulation.HasEnded)
				{
					condition.CombatState = MDGuidedAchievementStepConditionCombatState.ECombatState.AttackOver;
				}
				else
				{
					condition.CombatState = MDGuidedAchievementStepConditionCombatState.ECombatState.Attack;
				}
			}
			else
			{
				if (CombatController.Simulation.HasEnded)
				{
					condition.CombatState = MDGuidedAchievementStepConditionCombatState.ECombatState.SpectateOver;
				}
				else
				{
					condition.CombatState = MDGuidedAchievementStepConditionCombatState.ECombatState.Spectate;
				}
			}

			switch (m_eCurrentTargetType)
			{
				case SimulationShared.Combat.CombatSetup.ETargetType.NPCBase:
				switch ((ENPCBaseType)CombatController.Simulation.Setup.NpcBaseType)
				{
					case ENPCBaseType.Fort:
						condition.CombatTarget = MDGuidedAchievementStepConditionCombatState.ECombatTarget.Fort;
						condition.IsConquerableFort = m_bIsConquerableFort;
						break;

					case ENPCBaseType.GrindCamp:
						condition.CombatTarget = MDGuidedAchievementStepConditionCombatState.ECombatTarget.CampGrind;
						break;

					case ENPCBaseType.ProgressCamp:
						condition.CombatTarget = MDGuidedAchievementStepConditionCombatState.ECombatTarget.CampProgress;
						break;

					case ENPCBaseType.SpeedupCamp:
						condition.CombatTarget = MDGuidedAchievementStepConditionCombatState.ECombatTarget.CampSpeedup;
						break;

					case ENPCBaseType.Outpost:
						condition.CombatTarget = MDGuidedAchievementStepConditionCombatState.ECombatTarget.Outpost;
						break;

					case ENPCBaseType.BossCamp:
						condition.CombatTarget = MDGuidedAchievementStepConditionCombatState.ECombatTarget.CampBoss;
						break;

					case ENPCBaseType.ItemCamp:
						condition.CombatTarget = MDGuidedAchievementStepConditionCombatState.ECombatTarget.CampItem;
						break;
				}
				break;

				case SimulationShared.Combat.CombatSetup.ETargetType.OwnFort:
					condition.CombatTarget = MDGuidedAchievementStepConditionCombatState.ECombatTarget.Player;
				break;
				
				case SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase:

					if (DataManager.OwnPlayer.MainBase == m_iCurrentBaseId)
					{
						condition.CombatTarget = MDGuidedAchievementStepConditionCombatState.ECombatTarget.OwnPlayer;
					}
					else
					{
						condition.CombatTarget = MDGuidedAchievementStepConditionCombatState.ECombatTarget.Player;
					}
				break;
			}

			IBase playerBase = DataManager.OwnPlayer.GetMainBase();
			if (playerBase != null)
			{
				// Flags that the target's fuel rod beats the best one the player has.
				condition.HasBetterFuelRodCheck = playerBase.GetBestFuelRod() < m_CurrentFuelRod;
			}

			condition.MinLevel = CombatController.Simulation.Setup.DefenderTechLevel;
			condition.MaxLevel = CombatController.Simulation.Setup.DefenderTechLevel;
			condition.Range = m_DistanceToTarget;
			
			
			return condition;
		}

		/// <summary>
		/// Counts play-outs for one unit type, weapon or item id, or across all of that kind when
		/// the id is 0 or less. The count is written only for the Amount check; otherwise Amount
		/// stays 0. An enqueued item use that is not yet counted reports 1.
		/// </summary>
		MDGuidedAchievementStepConditionCombatPlayedOut IAchievementDataProviderCombatPlayedOut.GetCombatPlayedOut(ECombatPlayOutAmountCheck _eCombatPlayOutAmountCheck, GameStaticData.ECombatPlayOutType _eCombatPlayoutType, int _iMDId)
		{
			MDGuidedAchievementStepConditionCombatPlayedOut condition = new MDGuidedAchievementStepConditionCombatPlayedOut();
			condition.CombatPlayOutType = _eCombatPlayoutType;
			condition.Amount = 0;
			condition.IMdId = _iMDId;

			if (CombatController == null || CombatController.Simulation == null)
			{
				return condition;
			}

			int amount = 0;
			if (_eCombatPlayoutType == GameStaticData.ECombatPlayOutType.Unit)
			{
				if (_iMDId > 0)
				{
					m_dPlayedOutUnits.TryGetValue((EUnitType)_iMDId, out amount);
				}
				else
				{
					foreach (var v in m_dPlayedOutUnits.Values)
						amount += v;
				}
			}
			else if (_eCombatPlayoutType == GameStaticData.ECombatPlayOutType.TacticalWeapon)
			{
				if (_iMDId > 0)
				{
					m_dPlayedOutTW.TryGetValue((ETacticalWeapon)_iMDId, out amount);
				}
				else
				{
					foreach (var v in m_dPlayedOutTW.Values)
						amount += v;
				}
			}
			else if (_eCombatPlayoutType == GameStaticData.ECombatPlayOutType.Item)
			{
				if (_iMDId > 0)
				{
					byte itemUsage;
					if (CombatController.Simulation.ItemUseAmount.TryGetValue((short)_iMDId, out itemUsage))
					{
						amount = itemUsage;
					}
				}
				else
				{
					foreach (byte itemUsage in CombatController.Simulation.ItemUseAmount.Values)
						amount += itemUsage;
				}

                if (amount == 0 && CombatController.Simulation.ItemUseEnqeued)
                    amount = 1;
            }

			if(_eCombatPlayOutAmountCheck == ECombatPlayOutAmountCheck.Amount)
			{
				condition.Amount = amount;
			}
			
			return condition;
		}
		
		/// <summary>
		/// Answers only the cheapest-unit question: whether current command points cover the
		/// lowest-cost unlocked offense unit. Every other combination, or no unlocked units,
		/// returns false.
		/// </summary>
		bool IAchievementDataProviderCombatCanPlayOut.GetCombatCanPlayOut(ECombatPlayOutAmountCheck _eCombatPlayOutAmountCheck, GameStaticData.ECombatPlayOutType _eCombatPlayoutType, int _iMDId)
		{
            if(Version.UseOldVersion == true)
				return GetCombatCanPlayOut_OLD(_eCombatPlayOutAmountCheck,_eCombatPlayoutType,_iMDId);

			MDGuidedAchievementStepConditionCombatCanPlayOut condition = new MDGuidedAchievementStepConditionCombatCanPlayOut();

			if (CombatController == null || CombatController.Simulation == null)
			{
				return false;
			}

			if (_eCombatPlayoutType == GameStaticData.ECombatPlayOutType.Unit
			    && _eCombatPlayOutAmountCheck == ECombatPlayOutAmountCheck.Cheapest
			    && _iMDId == -1)
			{
				long currentResourceValue = CombatController.Simulation.CommandPoints;

				List<MDUnit> unlockedUnitMDs = DataManager.OwnPlayer.GetAllUnlockedOffenseUnits();

				MDUnit cheapestUnit =
					unlockedUnitMDs
						.OrderBy(u => u.CommandPointCost)
						.FirstOrDefault();

				if (cheapestUnit != null)
				{
					return currentResourceValue >= cheapestUnit.CommandPointCost;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Reports whether an item is selected and its id: the weapon id as is, or for units the
		/// unit type behind the selected attack slot.
		/// </summary>
		MDGuidedAchievementStepConditionCombatPlayOutSelection IAchievementDataProviderCombatPlayOutSelection.GetCombatPlayOutSelection()
		{
			MDGuidedAchievementStepConditionCombatPlayOutSelection condition = new MDGuidedAchievementStepConditionCombatPlayOutSelection();

			if (CombatController == null || CombatController.Simulation == null)
			{
				return condition;
			}

			if (m_iSelectedPlayOutItemId > 0)
			{
				condition.IsSelected = true;
			}

			switch (m_eSelectedPlayOutItemType)
			{
				case EUnitBarButtonItemType.TacticalWeapon:
					condition.CombatPlayOutType = ECombatPlayOutType.TacticalWeapon;
					condition.IMdId = m_iSelectedPlayOutItemId;
				break;

				case EUnitBarButtonItemType.Unit:
				{
					condition.CombatPlayOutType = ECombatPlayOutType.Unit;
					SimulationShared.Combat.CombatUnitSlot slot;
					if (CombatController.Simulation.AttackerSlots.TryGetValue(m_iSelectedPlayOutItemId, out slot))
					{
						condition.IMdId = slot.MDUnitId;
					}
				}
				break;
			}

			return condition;
		}

		/// <summary>
		/// True once any tactical weapon resource is held.
		/// </summary>
		MDGuidedAchievementStepConditionCombatTWState IAchievementDataProviderCombatTWState.GetCombatTWState()
		{
			if (CombatController == null || CombatController.Simulation == null)
			{
				return new MDGuidedAchievementStepConditionCombatTWState();
			}

			return new MDGuidedAchievementStepConditionCombatTWState
			{
				TacticalWeaponResourceColleceted = CombatController.Simulation.TacticalWeaponResourceAmount > 0,
			};
		}

		/// <summary>
		/// Result and looted amount are filled only while m_CheckCombatFinishedTime is -1, that is
		/// before Ending or after the end was handled; during the end wait None is reported.
		/// </summary>
		MDGuidedAchievementStepConditionCombatResult IAchievementDataProviderCombatResult.GetCombatResult(EResourceType _lootedResourceType)
		{
			MDGuidedAchievementStepConditionCombatResult condition = new MDGuidedAchievementStepConditionCombatResult();
			condition.CombatResult = MDGuidedAchievementStepConditionCombatResult.ECombatResult.None;

			if (CombatController == null || CombatController.Simulation == null)
			{
				return condition;
			}

			if (m_CheckCombatFinishedTime == -1.0f)
			{
				condition.CombatResult = (MDGuidedAchievementStepConditionCombatResult.ECombatResult)CombatController.Simulation.CombatResult;

				Dictionary<EResourceType, long> resources = CombatController.Simulation.AttackerResourceRewards;
				
				long resourceAmount = 0;
				resources.TryGetValue(_lootedResourceType, out resourceAmount);

				condition.ResourceAmount = (int)resourceAmount;
			}

			return condition;
		}
		
		/// <summary>
		/// Rebuilds all guide highlights for the current achievement: old effects and markers are
		/// disposed, then each world highlight whose camp variation matches creates building
		/// highlights, unit highlights or lane markers. While the cheat hides highlights nothing is
		/// touched, so existing ones stay.
		/// </summary>
		private void OnCurrentAchievementChanged()
		{
			if(Version.UseOldVersion == true)
			{
				OnCurrentAchievementChangedOLD();
				return;
			}

			if (AchievementController.Instance.CheatHideGuideHighlights)
			{
				return;
			}

            UI.ClearGuideDistanceMarkers();

			foreach (KeyValuePair<Vector3, VisEffect> kvp in m_GuidedAchievementEffects)
			{
				kvp.Value.Dispose();
			}
			m_GuidedAchievementEffects.Clear();
			
			foreach (KeyValuePair<int, UnitDropEffect> kvp in m_GuidedAchievementUnitDropEffects)
			{
				kvp.Value.Dispose();
			}
			m_GuidedAchievementUnitDropEffects.Clear();

			List<MDGuidedAchievementHighlightWorldElement> highlights = AchievementController.Instance.GetCurrentWorldHighlights();
			foreach (MDGuidedAchievementHighlightWorldElement wh in highlights)
			{
				if (wh.HighlightCondition == MDGuidedAchievementHighlight.EHighlightCondition.CampVariation && m_FTUENPCCampUnitVariation != wh.NPCCampUnitVariation)
				{
					continue;
				}

				switch (wh.WorldElement)
				{
					case MDGuidedAchievementHighlightWorldElement.EWorldElement.Building:
					{
						IEnumerable<KeyValuePair<uint, VisEntity>> entities =
							from b in m_VisEntities 
							where b.Value is VisUnit && (b.Value as VisUnit) != null && (b.Value as VisUnit).CombatEntity != null && (b.Value as VisUnit).CombatEntity.MDUnit.Id == wh.UnitMDBuildingId 
							select b;

						foreach (KeyValuePair<uint, VisEntity> entity in entities)
						{
							MDBuildingEffectPaths effectPaths = MDMain.Instance.Base.BuildingEffects.GetByKey(entity.Value.Shape);
							CreateAchievementGuideHighlight(entity.Value.GridNode, entity.Value.PositionWorld, effectPaths.GuidedAchievementHighlight, wh.WorldElementHighlightType);
						}
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.DefenseUnit:
					{
						MDBuildingEffectPaths effectPaths = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_1x1);
						
						foreach(VisEntity visEntity in m_VisEntities.Values)
						{
							VisUnitInfantry visUnitInfantry = visEntity as VisUnitInfantry;
							if (visUnitInfantry != null && visUnitInfantry.CombatEntity.MDUnit.Side == ECombatSide.Defense)
							{
								CreateAchievementGuideHighlight(visUnitInfantry.GridNode, visUnitInfantry.PositionWorld, effectPaths.GuidedAchievementHighlight, wh.WorldElementHighlightType, visUnitInfantry);
								continue;
							}
							
							VisUnitFormation visUnitFormation = visEntity as VisUnitFormation;
							if (visUnitFormation != null && visUnitFormation.CombatEntity.MDUnit.Side == ECombatSide.Defense)
							{
								CreateAchievementGuideHighlight(visUnitFormation.GridNode, visUnitFormation.PositionWorld, effectPaths.GuidedAchievementHighlight, wh.WorldElementHighlightType, visUnitFormation);
								continue;
							}
							
							VisUnitVehicle visUnitVehicle = visEntity as VisUnitVehicle;
							if (visUnitVehicle != null && visUnitVehicle.CombatEntity.MDUnit.Side == ECombatSide.Defense)
							{
								CreateAchievementGuideHighlight(visUnitVehicle.GridNode, visUnitVehicle.PositionWorld, effectPaths.GuidedAchievementHighlight, wh.WorldElementHighlightType, visUnitVehicle);
								continue;
							}
						}
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatEveryEnemy: 
					{
						MDBuildingEffectPaths effectPaths = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_1x1);

						// Every entity is highlighted here, whatever its side.
						foreach (VisEntity visEntity in m_VisEntities.Values)
						{
							{
								CreateAchievementGuideHighlight(visEntity.GridNode, visEntity.PositionWorld, effectPaths.GuidedAchievementHighlight, wh.WorldElementHighlightType, visEntity);
							}
						}
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatLaneHQ:
					{
						foreach (VisEntity visEntity in m_VisEntities.Values)
						{
							VisUnitStructure visUnitStructure = visEntity as VisUnitStructure;
							if (visUnitStructure != null && visUnitStructure.MDUnit.Id == EUnitType.BLDHeadquarters)
							{
								// offset to make the highlight on the lane line between the two rows of the HQ
								Vector3 offset = Vector3.Zero;
								if (visUnitStructure.Shape == EBuildingShape.Square_1x1)
								{
									offset += new Vector3(-GridResolution.X / 2, 0.0f, 0.0f);
								}
								
								// The HQ marks its own lane and the one to its left; the adjacent
								// case below marks the lanes one further out on each side.
								CreateAchievementGuideCombatLaneHighlight(visUnitStructure.PositionWorld - GridResolution + offset);
								CreateAchievementGuideCombatLaneHighlight(visUnitStructure.PositionWorld + offset);
								// Only the first headquarters found is used.
								break;
							}
						}
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatLaneHQAdjacent:
					{
						foreach (VisEntity visEntity in m_VisEntities.Values)
						{
							VisUnitStructure visUnitStructure = visEntity as VisUnitStructure;
							if (visUnitStructure != null && visUnitStructure.MDUnit.Id == EUnitType.BLDHeadquarters)
							{
								// offset to make the highlight on the lane line between the two rows of the HQ
								Vector3 offset = Vector3.Zero;
								if (visUnitStructure.Shape == EBuildingShape.Square_1x1)
								{
									offset += new Vector3(-GridResolution.X / 2, 0.0f, 0.0f);
								}
								
								CreateAchievementGuideCombatLaneHighlight(visUnitStructure.PositionWorld - 2*GridResolution + offset);
								CreateAchievementGuideCombatLaneHighlight(visUnitStructure.PositionWorld + GridResolution + offset);
								break;
							}
						}
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatLaneGuards:
					{
						foreach(VisEntity visEntity in m_VisEntities.Values)
						{
							VisUnitInfantry visUnitInfantry = visEntity as VisUnitInfantry;
							if (visUnitInfantry != null && visUnitInfantry.MDUnit.Side == ECombatSide.Defense)
							{
								CreateAchievementGuideCombatLaneHighlight(visUnitInfantry.PositionWorld + new Vector3(-GridResolution.X / 2, 0.0f, 0.0f));
								continue;
							}
							
							VisUnitFormation visUnitFormation = visEntity as VisUnitFormation;
							if (visUnitFormation != null && visUnitFormation.CombatEntity.MDUnit.Side == ECombatSide.Defense)
							{
								CreateAchievementGuideCombatLaneHighlight(visUnitFormation.PositionWorld + new Vector3(-GridResolution.X / 2, 0.0f, 0.0f));
								continue;
							}
							
							VisUnitVehicle visUnitVehicle = visEntity as VisUnitVehicle;
							if (visUnitVehicle != null && visUnitVehicle.MDUnit.Side == ECombatSide.Defense)
							{
								CreateAchievementGuideCombatLaneHighlight(visUnitVehicle.PositionWorld + new Vector3(-GridResolution.X / 2, 0.0f, 0.0f));
								continue;
							}
						}
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatLaneId:
					{
						// A lane id maps to world X of id times the cell width, shifted left by
						// half a cell.
						Vector3 lanePosition = new Vector3(wh.CombatLaneId * GridResolution.X, 0, 0);
						CreateAchievementGuideCombatLaneHighlight(lanePosition + new Vector3(-GridResolution.X / 2, 0.0f, 0.0f));
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatRowGuards:
					{
						foreach(VisEntity visEntity in m_VisEntities.Values)
						{
							VisUnitInfantry visUnitInfantry = visEntity as VisUnitInfantry;
							if (visUnitInfantry != null && visUnitInfantry.MDUnit.Side == ECombatSide.Defense)
							{
								CreateAchievementGuideCombatLaneHighlight(visUnitInfantry.PositionWorld + new Vector3(-GridResolution.X / 2, 0.0f, 0.0f));
								continue;
							}
							
							VisUnitFormation visUnitFormation = visEntity as VisUnitFormation;
							if (visUnitFormation != null && visUnitFormation.CombatEntity.MDUnit.Side == ECombatSide.Defense)
							{
								CreateAchievementGuideCombatLaneHighlight(visUnitFormation.PositionWorld + new Vector3(-GridResolution.X / 2, 0.0f, 0.0f));
								continue;
							}
							
							VisUnitVehicle visUnitVehicle = visEntity as VisUnitVehicle;
							if (visUnitVehicle != null && visUnitVehicle.MDUnit.Side == ECombatSide.Defense)
							{
								CreateAchievementGuideCombatLaneHighlight(visUnitVehicle.PositionWorld + new Vector3(-GridResolution.X / 2, 0.0f, 0.0f));
								continue;
							}
						}
					}
					break;
				}

			}
				
		}

        /// <summary>
        /// Creates a looping guide effect: CallToAction uses the perform phase, every other type
        /// the prepare phase, scheduled int.MaxValue times. The effect is stored by position and a
        /// distance marker is opened in the UI for it.
        /// </summary>
        private void CreateAchievementGuideHighlight(SyraLin.Scene.Node _gridNode, Vector3 _positionWorld, string _effectPath, MDGuidedAchievementHighlightWorldElement.EWorldElementHighlightType _eWEHighlightType, IPositionWorld _WorldPositionObject = null)
        {
            uint hashCode = CRCs.Effect.PhasePrepare;
            switch (_eWEHighlightType)
            {
                case MDGuidedAchievementHighlightWorldElement.EWorldElementHighlightType.CallToAction:
                    hashCode = CRCs.Effect.PhasePerform;
                    break;
            }

            VisEffect visEffect = new VisEffect(Scene, SoundScene, _effectPath, _gridNode, GetSortOrderBaseEffect(_positionWorld, ECombatEffectSortOrder.AchievementMarker));
            visEffect.PlayPhase(hashCode, 0, 0);
            visEffect.SchedulePhase(hashCode, int.MaxValue, 0, 0);
            
            m_GuidedAchievementEffects.Add(_positionWorld, visEffect);

            UI.OpenOrCreateGuideDistanceMarker(_positionWorld, _WorldPositionObject);
        }

		// Currently this only works for combat units
		private void CreateAchievementGuideCombatLaneHighlight(Vector3 _positionWorld, bool _bIsHorizontal = false)
		{
			// The position is rounded to the grid and its integer X is the lane key. Lanes outside
			// 0 to AreaBase.Max.X or already marked are skipped, and each marker sits at Z -12.
			// With _bIsHorizontal true nothing is created.
			Vector3 roundedPositionWorld = ConvertToRoundedGridPosition(_positionWorld);

			if (!_bIsHorizontal)
			{
				int visibleInCamera = (int)roundedPositionWorld.X;
				if (!m_GuidedAchievementUnitDropEffects.ContainsKey(visibleInCamera) && visibleInCamera >= 0 && visibleInCamera < m_VisEnvironment.AreaBase.Max.X)
				{
					UnitDropEffect effect = new UnitDropEffect(this, EUnitType.None);

					roundedPositionWorld.Z = -12.0f;
					effect.ShowEffectForAchievementGuide(roundedPositionWorld);
					
					m_GuidedAchievementUnitDropEffects.Add(visibleInCamera, effect);
				}
			}
		}

		/// <summary>
		/// Starts a combat view. A running session is cleaned up before the base activation; a
		/// fresh controller is subscribed, mode and target come from the CombatViewParameter, and
		/// m_RND is seeded. Replays and other modes call Setup directly, while spectate and attack
		/// first fetch base state and continue in OnGetBaseState or OnGetNPCBaseState. Input, view
		/// modes and achievement providers are set up last.
		/// </summary>
		public virtual void Activate_OLD(ViewParameter _parameter)
		{
			s_ResourceSet.Active = true;
			if (IsActive)
				Cleanup();

			base.Activate(_parameter);

			AchievementController achievementController = AchievementController.Instance;

			m_CombatController = new CombatController();
			CombatController.ControllerStateChanged += OnCombatControllerStateChanged;
			CombatController.NextFrame += OnCombatControllerNextFrame;
			CombatController.CombatError += OnCombatControllerCombatError;
			CombatController.ConnectionTimeoutChanged += OnCombatControllerConnectionTimeoutChanged;
			achievementController.CurrentAchievementChanged += OnCurrentAchievementChanged;

			// The parameter must be a CombatViewParameter; any other type makes the cast null and
			// the next line throws.
			CombatViewParameter combatParameter = _parameter as CombatViewParameter;
			CombatMode = combatParameter.Mode;
			m_eCurrentTargetType = combatParameter.TargetType;
			m_CurrentFuelRod = 0;
			m_CurrentBuffedUnits = new List<EUnitType>();
			CombatPhase = ECombatPhase.None;
			AccelerateCombat = false;

			if (CombatMode == ECombatMode.Replay)
			{
				ReplayCombatReport = combatParameter.ReplayCombatReport;
				m_RND = new System.Random((int)ReplayCombatReport.BaseIdDefender);
				Setup();
			}
			else
			{
				foreach (EUnitType buffedUnit in Application.Instance.StoryEventManager.CurrentlyBuffedUnits)
				{
					m_CurrentBuffedUnits.Add(buffedUnit);
				}

				m_iCurrentBaseId = combatParameter.BaseId;
				m_RND = new System.Random((int)m_iCurrentBaseId);

				if (m_eCombatMode == ECombatMode.Spectate)
				{
					// Spectating the own base uses the local world state; other player bases and
					// NPC bases are fetched asynchronously.
					if (m_eCurrentTargetType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase && DataManager.OwnPlayer.MainBase == m_iCurrentBaseId)
					{
						OnGetBaseState(DataManager.World.GetBases(m_iCurrentBaseId));
					}
					else if (m_eCurrentTargetType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
					{
						GameStateAccess.GetBasesState(m_iCurrentBaseId, false, OnGetBaseState);
					}
					else if (m_eCurrentTargetType == SimulationShared.Combat.CombatSetup.ETargetType.NPCBase)
					{
						GameStateAccess.GetNPCBasesState(m_iCurrentBaseId, false, OnGetNPCBaseState);
					}
				}
				else if (m_eCombatMode == ECombatMode.Attack)
				{
					if (m_eCurrentTargetType == SimulationShared.Combat.CombatSetup.ETargetType.PlayerBase)
					{
						GameStateAccess.GetBasesState(m_iCurrentBaseId, false, OnGetBaseState);
					}
					else if (m_eCurrentTargetType == SimulationShared.Combat.CombatSetup.ETargetType.NPCBase)
					{
						GameStateAccess.GetNPCBasesState(m_iCurrentBaseId, false, OnGetNPCBaseState);
					}

					// The inventory gets the controller only for attacks; Deactivate clears it.
					Application.Instance.PlayerInventory.CombatController = m_CombatController;
				}
				else
				{
					Setup();
				}
			}

			Application.Instance.MainUI.Activate();

			if (Application.Instance.MusicHandler != null && SyraLin.Sound.Manager.Instance.IsInitialized)
			{
				Application.Instance.MusicHandler.ViewType = BackgroundMusicHandler.EViewType.Combat;
				AudioChannels.SfxCombat.Volume = 1.0f;
			}

			Camera.SetDefaultZoom();
			m_InputEventsEnabled = true;

			ClearViewModes();
			PushViewMode(m_ViewModeNone);

			achievementController.RegisterDataProvider(this as IAchievementDataProviderCombatState);
			achievementController.RegisterDataProvider(this as IAchievementDataProviderCombatPlayedOut);
			achievementController.RegisterDataProvider(this as IAchievementDataProviderCombatCanPlayOut);
			achievementController.RegisterDataProvider(this as IAchievementDataProviderCombatPlayOutSelection);
			achievementController.RegisterDataProvider(this as IAchievementDataProviderCombatResult);
			achievementController.RegisterDataProvider(this as IAchievementDataProviderCombatTWState);
		}

		/// <summary>
		/// Same scene build as CreateBaseObjects, without collecting story-event buffs.
		/// </summary>
		private void CreateBaseObjects_OLD()
		{
			SimulationShared.Combat.CombatSetup setup = CombatController.Simulation.Setup;

			long ownerId = setup.DefenderPlayerId;
			if (setup.DefenderOwnerPlayerId > 0)
			{
				ownerId = setup.DefenderOwnerPlayerId;
			}

			AssetTypeDefender = DataManager.OwnPlayer.GetFactionAssetType(ownerId, setup.DefenderAllianceId);
			AssetTypeAttacker = DataManager.OwnPlayer.GetFactionAssetType(setup.AttackerPlayerId, setup.AttackerAllianceId);

			EBaseGroundType groundType = m_VisEnvironment.GetGroundTypeFromPosition(setup.CombatLocation);
			CreateGround(groundType, false);

			List<SimulationShared.Combat.CombatDefender> allDefenders = CombatController.Simulation.Setup.DefenderEntities;
			float topValue = allDefenders.Max(defender => defender.PositionY);

			CenterViewOnWorldPosition(new Vector3(AreaBase.TopLeft.X + AreaBase.Width / 2.0f, 0.0f, -topValue) * GridResolution);
		}

		/// <summary>
		/// Same as OnAttackSlotChanged except that the slot's Amount is compared with the command
		/// points.
		/// </summary>
		private void OnAttackSlotChanged_OLD(SimulationShared.Combat.CombatSimulation _simulation, SimulationShared.Combat.CombatUnitSlot _attackSlot)
		{
			if (CombatController.State != CombatController.EControllerState.Attacker)
				return;

			if (_simulation.CommandPoints < _attackSlot.Amount && UI.SelectedUnitBarButtonItemType == EUnitBarButtonItemType.Unit && _attackSlot.SlotId == UI.SelectedUnitBarButtonItemId && !CombatController.Simulation.Setup.CheatFlags.HasFlag(SimulationShared.ECheatFlag.UnitPlayoutNoCosts))
			{
				UI.OnChangePlayOutFreeModeActive(false);
				StopUnitPlacement();
			}
			UI.ScheduleUnitBarWindowUpdate();

			AchievementController.Instance.UpdateCurrentAchievement();
		}

		/// <summary>
		/// Same entity creation as OnUnitAdded, except that the played-out cost popup appears
		/// whatever the unit's cost.
		/// </summary>
		private void OnUnitAdded_OLD(SimulationShared.Combat.CombatEntity _combatEntity,
			SimulationShared.Combat.CombatSceneManager.EUnitChangeReason _reason)
		{
			if (_combatEntity.State == SimulationShared.Combat.CombatEntity.EUnitState.Destroyed && _combatEntity.MDUnit.UnitCategory == EUnitCategory.Structure)
			{
				EBuildingShape shape = EBuildingShape.Square_1x1;
				if (_combatEntity.MDUnit.ShapeWidth > 1)
				{
					shape = EBuildingShape.Square_2x2;
				}

				float x = (float)_combatEntity.MDUnit.ShapeWidth * GridResolutionHalf2D.X;
				float z = (float)_combatEntity.MDUnit.ShapeHeight * GridResolutionHalf2D.Z;

				AddRuin(new VisRuin(this, shape, ConvertSimulationPositionToWorldPosition(_combatEntity.Position) + new Vector3(x, 0, -z)));
				return;
			}

			VisEntity entity = null;
			switch (_combatEntity.MDUnit.Type)
			{
				case EUnitType.NeutResourcePower:
					entity = new VisResource(this, _combatEntity);
					break;

				case EUnitType.NeutTerrainMud:
					entity = new VisTerrainObject(this, _combatEntity);
					break;

				case EUnitType.DEFObstacleVsVeh:
					entity = new VisUnitTrap(this, _combatEntity);
					break;

				default:
					switch (_combatEntity.MDUnit.UnitCategory)
					{
						case EUnitCategory.Infantry:
							if (_combatEntity.MDUnit.Visuals.Formation == EUnitFormationType.None)
								entity = new VisUnitInfantry(this, _combatEntity, Vector3.Zero, false);
							else
								entity = new VisUnitFormation(this, _combatEntity);
							break;

						case EUnitCategory.Vehicle:
							entity = new VisUnitVehicle(this, _combatEntity);
							break;

						case EUnitCategory.Structure:
							if (_combatEntity.MDUnit.Id == EUnitType.DEFWall)
								entity = new VisWall(this, _combatEntity);
							else
								entity = new VisUnitStructure(this, _combatEntity);
							break;

						case EUnitCategory.Spawner:
							entity = new VisUnitSpawner(this, _combatEntity);
							break;

						case EUnitCategory.Air:
							entity = new VisUnitAir(this, _combatEntity);
							break;

						default:
							if (_combatEntity.MDUnit.IsDefenseSpawner)
								entity = new VisUnitSpawner(this, _combatEntity);
							else
								entity = new VisUnit(this, _combatEntity, Vector3.Zero, false);
							break;
					}
					break;
			}

			if (entity == null)
				return;

			if (_reason == SimulationShared.Combat.CombatSceneManager.EUnitChangeReason.PlayedOut && _combatEntity.MDUnit.Side == ECombatSide.Offense)
			{
				if (CombatMode == ECombatMode.Attack && CombatController.AttackerPlayerId == DataManager.OwnPlayer.PlayerId)
				{
					UI.AddPlayoutCostsWindow(entity.PositionWorld, -_combatEntity.MDUnit.CommandPointCost, _reason, EResourceType.CommandPoints);
					UI.PlayCommandPointsCollectEffect();
				}

				string path = MDMain.Instance.Combat.Effects.PlayoutGround;
				if (_combatEntity.MDUnit.PlacementLayer != EPlacementLayer.Ground)
					path = MDMain.Instance.Combat.Effects.PlayoutAir;

				VisEffect effect = new VisEffect(Scene, SoundScene, path, entity.PositionWorld, 0);
				effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0, 0, delegate(bool _bIsRollback) { effect.Dispose(); });

				int playedOutCount;
				m_dPlayedOutUnits.TryGetValue(_combatEntity.MDUnit.Id, out playedOutCount);
				m_dPlayedOutUnits[_combatEntity.MDUnit.Id] = playedOutCount + 1;

				switch (_combatEntity.MDUnit.UnitCategory)
				{
					case EUnitCategory.Vehicle:
						Application.Instance.PlaySoundOnce(AudioEvents.ui_combat_place_vehicle, entity.PositionWorld);
						break;

					case EUnitCategory.Air:
						Application.Instance.PlaySoundOnce(AudioEvents.ui_combat_place_aircraft, entity.PositionWorld);
						break;

					case EUnitCategory.Infantry:
						Application.Instance.PlaySoundOnce(AudioEvents.ui_combat_place_unit, entity.PositionWorld);
						break;
				}

				AchievementController.Instance.UpdateCurrentAchievement();
			}

			m_VisEntities.Add(_combatEntity.SceneId, entity);

			foreach (VisEntity otherEntity in m_VisEntities.Values)
			{
				VisUnit unit = otherEntity as VisUnit;
				if (unit != null && unit.AssetSetCount > 1)
				{
					unit.CalculateAssetSetIndex();
				}
			}
		}

		/// <summary>
		/// Like OnEffectAdded, but the cost popup uses the current play-out count without
		/// subtracting one.
		/// </summary>
		private void OnEffectAdded_OLD(SimulationShared.Combat.CombatEffect _effect)
		{
			if (_effect.EffectType != SimulationShared.Combat.ECombatEffectType.TacticalWeaponEffect)
				return;

			SimulationShared.Combat.TacticalWeaponEffect twEffect = _effect as SimulationShared.Combat.TacticalWeaponEffect;
			VisEntity entity = new VisEffectTacticalWeapon(this, twEffect);

			GameStaticData.MDTacticalWeapon twMD = MDMain.Instance.TacticalWeapons.GetByKey(twEffect.TacticalWeapon.Id);
			if (!twMD.ItemUseOnly && CombatMode == ECombatMode.Attack && CombatController.AttackerPlayerId == DataManager.OwnPlayer.PlayerId)
			{
				int currentPlayOutAmount;
				if (!CombatController.Simulation.TacticalWeaponPlayoutAmounts.TryGetValue((int)twEffect.TacticalWeapon.Id, out currentPlayOutAmount))
					currentPlayOutAmount = 0;
				UI.AddPlayoutCostsWindow(ConvertSimulationPositionToWorldPosition(_effect.Position), -twEffect.TacticalWeapon.GetActivationEnergyCost(currentPlayOutAmount), SimulationShared.Combat.CombatSceneManager.EUnitChangeReason.PlayedOut, EResourceType.TWResource);
			}

			m_VisEntities.Add(_effect.SceneId, entity);
		}

		/// <summary>
		/// Same flow as Retreat.
		/// </summary>
		public void Retreat_OLD()
		{
			if (CanRetreat == false)
				return;

			UI.HideCombatUI();
			CombatController.Retreat(() =>
				{
					foreach (VisProjectile projectile in m_Projectiles)
					{
						projectile.Dispose();
					}
					m_Projectiles.Clear();

					OnEndOfCombatReached();
				}
			);
		}

		public VisUnit GetUnitByPosition_OLD(Vector3 _worldPosition)
		{
			return m_VisEntities.Values.FirstOrDefault(e => !e.IsDisposed && e is VisUnit && e.ContainsPosition(_worldPosition)) as VisUnit;
		}

		public IEnumerable<VisUnit> GetOffenseUnitsOnLane_OLD(int _lane)
		{
			return m_VisEntities.Values.Where(e => !e.IsDisposed && e is VisUnit && (e as VisUnit).CombatEntity.State != SimulationShared.Combat.CombatEntity.EUnitState.Evacuating && (e as VisUnit).CombatEntity.MDUnit.Side == ECombatSide.Offense && (int)(e.PositionWorld.X / GridResolution.X) == _lane).Select(u => u as VisUnit);
		}

		public VisResource GetResourceByPosition_OLD(Vector3 _worldPosition)
		{
			return m_VisEntities.Values.FirstOrDefault(e => !e.IsDisposed && e is VisResource && e.ContainsPosition(_worldPosition)) as VisResource;
		}

		/// <summary>
		/// Same catch-up logic as RestartSpectate, written with an early return.
		/// </summary>
		public void RestartSpectate_OLD()
		{
			if (CombatMode != ECombatMode.Spectate || CombatController.State != CombatController.EControllerState.Observer || CombatController.CurrentCombatStep <= 0)
				return;

			if (CombatController.CombatReportGuid == Guid.Empty)
			{
				ClearBaseObjects();
				CreateBaseObjects();
				CombatController.RestartSpectatingCombat();
				CheckSpectateDelayed();
			}
			else
			{
				CombatReport.LoadViaGuid(CombatController.CombatReportGuid, (CombatReport combatReport) =>
					{
						if (combatReport != null)
						{
							Activate(new CombatViewParameter(ECombatMode.Replay, combatReport));
						}
					}
				);
			}
		}

		/// <summary>
		/// Same cheapest-unit check as GetCombatCanPlayOut.
		/// </summary>
		private bool GetCombatCanPlayOut_OLD(ECombatPlayOutAmountCheck _eCombatPlayOutAmountCheck, GameStaticData.ECombatPlayOutType _eCombatPlayoutType, int _iMDId)
		{
			if (CombatController == null || CombatController.Simulation == null)
			{
				return false;
			}

			if (_eCombatPlayoutType == GameStaticData.ECombatPlayOutType.Unit
			    && _eCombatPlayOutAmountCheck == ECombatPlayOutAmountCheck.Cheapest
			    && _iMDId == -1)
			{
				long currentResourceValue = CombatController.Simulation.CommandPoints;

				MDUnit cheapestUnit = DataManager.OwnPlayer.GetAllUnlockedOffenseUnits()
					.OrderBy(u => u.CommandPointCost)
					.FirstOrDefault();

				if (cheapestUnit != null)
				{
					return currentResourceValue >= cheapestUnit.CommandPointCost;
				}
			}

			return false;
		}

		/// <summary>
		/// Same rebuild as OnCurrentAchievementChanged, with the lane HQ and guard cases merged and
		/// the half-lane shift computed once.
		/// </summary>
		private void OnCurrentAchievementChangedOLD()
		{
			if (AchievementController.Instance.CheatHideGuideHighlights)
			{
				return;
			}

			UI.ClearGuideDistanceMarkers();

			foreach (KeyValuePair<Vector3, VisEffect> kvp in m_GuidedAchievementEffects)
			{
				kvp.Value.Dispose();
			}
			m_GuidedAchievementEffects.Clear();

			foreach (KeyValuePair<int, UnitDropEffect> kvp in m_GuidedAchievementUnitDropEffects)
			{
				kvp.Value.Dispose();
			}
			m_GuidedAchievementUnitDropEffects.Clear();

			Vector3 halfLaneOffset = new Vector3(-GridResolution.X / 2, 0.0f, 0.0f);

			foreach (MDGuidedAchievementHighlightWorldElement wh in AchievementController.Instance.GetCurrentWorldHighlights())
			{
				if (wh.HighlightCondition == MDGuidedAchievementHighlight.EHighlightCondition.CampVariation && m_FTUENPCCampUnitVariation != wh.NPCCampUnitVariation)
				{
					continue;
				}

				switch (wh.WorldElement)
				{
					case MDGuidedAchievementHighlightWorldElement.EWorldElement.Building:
					{
						foreach (KeyValuePair<uint, VisEntity> entity in m_VisEntities)
						{
							VisUnit unit = entity.Value as VisUnit;
							if (unit == null || unit.CombatEntity == null || unit.CombatEntity.MDUnit.Id != wh.UnitMDBuildingId)
								continue;

							MDBuildingEffectPaths effectPaths = MDMain.Instance.Base.BuildingEffects.GetByKey(entity.Value.Shape);
							CreateAchievementGuideHighlight(entity.Value.GridNode, entity.Value.PositionWorld, effectPaths.GuidedAchievementHighlight, wh.WorldElementHighlightType);
						}
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.DefenseUnit:
					{
						MDBuildingEffectPaths effectPaths = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_1x1);

						foreach (VisEntity visEntity in m_VisEntities.Values)
						{
							VisUnitInfantry visUnitInfantry = visEntity as VisUnitInfantry;
							VisUnitFormation visUnitFormation = visEntity as VisUnitFormation;
							VisUnitVehicle visUnitVehicle = visEntity as VisUnitVehicle;

							if (visUnitInfantry != null && visUnitInfantry.CombatEntity.MDUnit.Side == ECombatSide.Defense)
								CreateAchievementGuideHighlight(visUnitInfantry.GridNode, visUnitInfantry.PositionWorld, effectPaths.GuidedAchievementHighlight, wh.WorldElementHighlightType, visUnitInfantry);
							else if (visUnitFormation != null && visUnitFormation.CombatEntity.MDUnit.Side == ECombatSide.Defense)
								CreateAchievementGuideHighlight(visUnitFormation.GridNode, visUnitFormation.PositionWorld, effectPaths.GuidedAchievementHighlight, wh.WorldElementHighlightType, visUnitFormation);
							else if (visUnitVehicle != null && visUnitVehicle.CombatEntity.MDUnit.Side == ECombatSide.Defense)
								CreateAchievementGuideHighlight(visUnitVehicle.GridNode, visUnitVehicle.PositionWorld, effectPaths.GuidedAchievementHighlight, wh.WorldElementHighlightType, visUnitVehicle);
						}
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatEveryEnemy:
					{
						MDBuildingEffectPaths effectPaths = MDMain.Instance.Base.BuildingEffects.GetByKey(EBuildingShape.Square_1x1);

						foreach (VisEntity visEntity in m_VisEntities.Values)
						{
							CreateAchievementGuideHighlight(visEntity.GridNode, visEntity.PositionWorld, effectPaths.GuidedAchievementHighlight, wh.WorldElementHighlightType, visEntity);
						}
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatLaneHQ:
					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatLaneHQAdjacent:
					{
						foreach (VisEntity visEntity in m_VisEntities.Values)
						{
							VisUnitStructure visUnitStructure = visEntity as VisUnitStructure;
							if (visUnitStructure == null || visUnitStructure.MDUnit.Id != EUnitType.BLDHeadquarters)
								continue;

							Vector3 offset = Vector3.Zero;
							if (visUnitStructure.Shape == EBuildingShape.Square_1x1)
							{
								offset += halfLaneOffset;
							}

							if (wh.WorldElement == MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatLaneHQ)
							{
								CreateAchievementGuideCombatLaneHighlight(visUnitStructure.PositionWorld - GridResolution + offset);
								CreateAchievementGuideCombatLaneHighlight(visUnitStructure.PositionWorld + offset);
							}
							else
							{
								CreateAchievementGuideCombatLaneHighlight(visUnitStructure.PositionWorld - 2 * GridResolution + offset);
								CreateAchievementGuideCombatLaneHighlight(visUnitStructure.PositionWorld + GridResolution + offset);
							}
							break;
						}
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatLaneGuards:
					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatRowGuards:
					{
						foreach (VisEntity visEntity in m_VisEntities.Values)
						{
							VisUnitInfantry visUnitInfantry = visEntity as VisUnitInfantry;
							VisUnitFormation visUnitFormation = visEntity as VisUnitFormation;
							VisUnitVehicle visUnitVehicle = visEntity as VisUnitVehicle;

							if (visUnitInfantry != null && visUnitInfantry.MDUnit.Side == ECombatSide.Defense)
								CreateAchievementGuideCombatLaneHighlight(visUnitInfantry.PositionWorld + halfLaneOffset);
							else if (visUnitFormation != null && visUnitFormation.CombatEntity.MDUnit.Side == ECombatSide.Defense)
								CreateAchievementGuideCombatLaneHighlight(visUnitFormation.PositionWorld + halfLaneOffset);
							else if (visUnitVehicle != null && visUnitVehicle.MDUnit.Side == ECombatSide.Defense)
								CreateAchievementGuideCombatLaneHighlight(visUnitVehicle.PositionWorld + halfLaneOffset);
						}
					}
					break;

					case MDGuidedAchievementHighlightWorldElement.EWorldElement.CombatLaneId:
					{
						Vector3 lanePosition = new Vector3(wh.CombatLaneId * GridResolution.X, 0, 0);
						CreateAchievementGuideCombatLaneHighlight(lanePosition + halfLaneOffset);
					}
					break;
				}
			}
		}

		/// <summary>
		/// On failure this always returns to the region view, without the unlock check used in
		/// Setup.
		/// </summary>
		private void OnStartCombatResult_OLD(SimulationShared.ESimulationErrorCode returnCode)
		{
			if (returnCode == SimulationShared.ESimulationErrorCode.Success)
			{
				m_CheckCombatFinishedTime = -1.0f;

				CreateBaseObjects();

				CombatPhase = ECombatPhase.Initalized;
				if (m_eChangedViewLoaded != null)
					m_eChangedViewLoaded();
			}
			else
			{
				Application.Instance.SwitchToView(EViewType.Region, null);
			}
		}
        
        /// <summary>
        /// Acceleration runs the timer at 4x and disables the unit bar; turning it off restores 1x
        /// and re-enables the bar. Setting the current value again does nothing.
        /// </summary>
        public bool AccelerateCombat {
			get {
				return m_AccelerateCombat;
			}
			set {
				if (m_AccelerateCombat == value)
					return;
				
				m_AccelerateCombat = value;
				if (m_AccelerateCombat) {
					m_Timer.Scale = 4.0f;
					UI.CombatUnitBar.PlayDisableAnimation();
					UI.CombatUnitBar.DisableGuideAnimations();
				} else {
					m_Timer.Scale = 1.0f;
					UI.CombatUnitBar.PlayEnableAnimation();
					UI.CombatUnitBar.CheckGuideAnimations();
				}
			}
		}
		
		private bool BlockDoubleTapScaling {
			get {
				return m_bBlockDoubleTapScaling;
			}
			set {
				m_bBlockDoubleTapScaling = value;
			}
		}

		/// <summary>
		/// Phases driven by OnNextFrame; Initalized only passes through the CombatPhase setter.
		/// </summary>
		private enum ECombatPhase
		{
			None = 0,
			Initalized = 1,
			Countdown = 2,
			Running = 3,
			Finished = 4,
		}

		/// <summary>
		/// A version change puts the static fields back to their initial values.
		/// </summary>
		internal static void VersionChangeReset()
		{
			s_CombatStartDelay = -1.0f;
			s_ResourceSet = default;
		}

		internal static void VersionChangeRestart()
		{
		}

		internal static void VersionChangeInit()
		{
		}
	}
}
