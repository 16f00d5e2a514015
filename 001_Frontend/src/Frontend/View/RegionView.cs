/*
 * Drives the region map view. It streams square terrain sectors around the camera, builds their
 * ground meshes on job threads, and keeps a double-buffered owner-colour texture. It also turns
 * input, camera and game-state changes into selections, markers and effects. OnNextFrame is the
 * hub: each frame it works out which sectors the screen covers, creates or retires Sector objects
 * in m_Sectors, feeds geometry jobs, syncs personal camps into m_GlobalCells and uploads the owner
 * texture when slots changed. Sectors and cells report back through events that fan out to
 * per-position ICellListener lists and the achievement controller. The constructor builds the
 * scene and caches, and InitUI must then create the UI and the marker, action and flocking
 * managers before frames, activation or a device reset run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Input;
using SyraLin.Math;
using SyraLin.Math.Base;
using Frontend.UI;
using SyraLin.Terrain;
using Frontend.Sound;
using SyraLin.Sound;
using SyraLin.Network;
using VisEntity = Frontend.View.Region.VisEntities.VisEntity;
using Frontend.Achievements;
using SyraLin.Base;
using Frontend.View.Camera;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using GameStateServer;
using Frontend.DataExtensions;
using Frontend.ExtensionMethods;
using Frontend.View.Base;
using GameState;
using SyraLin.Draw.UI;
using ViewModes = Frontend.View.Region.ViewModes;
using Frontend.View.Region;
using Frontend.View.Region.ViewModes;
using Frontend.View.Region.VisEntities;
using Frontend.View.Region.Markers;
using Frontend.View.Region.Effects;
using SimulationShared;
using SyraLin.Scene;
using SimulationShared.Combat;
using SyraLin.Draw.FX;
using SyraLin.Job;

namespace Frontend.View
{
    /// <summary>
    /// The mode stack is typed by ViewModes.EModeType. The four achievement provider interfaces let
    /// the achievement controller ask about the current selection, nearby objects and the current
    /// view mode. The constructor registers this instance with the controller under each interface.
    /// </summary>
    public class RegionView : ViewEx<ViewMode<ViewModes.EModeType, RegionView>, ViewModes.EModeType, RegionView>,
        IAchievementDataProviderRegionObjectInRange, IAchievementDataProviderRegionSupportableObjectInRange, IAchievementDataProviderRegionCurrentSelection, IAchievementDataProviderCurrentViewMode
    {
        /// <summary>
        /// Raised from OnNextFrame on every frame in which all visible sectors are ready, not just
        /// once. Handlers must therefore tolerate being called repeatedly while the view stays
        /// loaded.
        /// </summary>
        public override event Changed ViewLoaded;
        /// <summary>
        /// Fired by the SelectedEntity setter with the old and new selection. The constructor
        /// attaches OnSelectedEntityChanged, which moves the highlight, plays a selection sound and
        /// clears guide distance markers when the selection becomes empty.
        /// </summary>
        public event SelectionChanged<VisEntity> SelectedEntityChanged;
        /// <summary>
        /// Invoked at the end of Deactivate when any handler is attached; within this class it is
        /// only raised, never subscribed to.
        /// </summary>
        private Changed Deactivated;
        private UI.RegionUI m_UI;
        private VisEntity m_SelectedEntity = null;
        private TerrainGeneratorNew m_TerrainGenerator = null;
        /// <summary>
        /// Pool of geometry jobs whose sector had vanished by the time the job ran. A pooled job
        /// keeps the buffers and mappings it was created with, and StartGroundGeometryJob prefers
        /// it over building a new one. Job threads add to it, so every access locks the queue.
        /// </summary>
        private Queue<GroundGeometryJob> m_UnusedJobs = new Queue<GroundGeometryJob>();
        /// <summary>
        /// Preallocated ground vertex buffers of 200 KiB each, handed to new jobs.
        /// ReleaseVertexBuffer puts buffers back. When the queue is empty, StartGroundGeometryJob
        /// creates a buffer with the same description instead of waiting.
        /// </summary>
        private Queue<IBuffer> m_GroundVertexBufferCache = new Queue<IBuffer>();
        /// <summary>
        /// Index-buffer counterpart of the vertex cache: 34000-byte buffers, refilled by
        /// ReleaseIndexBuffer and extended on demand by StartGroundGeometryJob.
        /// </summary>
        private Queue<IBuffer> m_GroundIndexBufferCache = new Queue<IBuffer>();
        /// <summary>
        /// Number of queued or running ground geometry jobs. It is raised with Interlocked before a
        /// job is queued and lowered with Interlocked on the job thread. OnNextFrame subtracts it
        /// from its cap when deciding how many jobs to start.
        /// </summary>
        private int m_RunningJobs = 0;
        /// <summary>
        /// All live sectors, keyed by (sectorZ &lt;&lt; 16) | sectorX; e.g. sector x 3, z 5 has key
        /// 5 * 65536 + 3 = 327683. This also holds sectors kept outside the view until their
        /// Cleanup lets OnNextFrame remove them.
        /// </summary>
        private Dictionary<int, Sector> m_Sectors = new Dictionary<int, Sector>();
        /// <summary>
        /// Subset of m_Sectors covered by the last frame's view range. Every entry or exit is
        /// mirrored to the MarkerManager through AddSector and RemoveSector.
        /// </summary>
        private Dictionary<int, Sector> m_VisibleSectors = new Dictionary<int, Sector>();
        /// <summary>
        /// Personal camps and FTUE blockers built from player state rather than sector data, keyed
        /// by their camp or blocker id. UpdateGlobalCells rebuilds this set every frame.
        /// </summary>
        private Dictionary<long, Cell> m_GlobalCells = new Dictionary<long, Cell>();
        /// <summary>
        /// Ids of global cells that HighlightPersonalCampsOnce has already given a spawn effect;
        /// cleared only by FullClean.
        /// </summary>
        private List<long> m_aHighlightedPersonalCamps = new List<long>();
        /// <summary>
        /// Pointer that owns the current press: 0 for a mouse event with data bit 0 set, the touch
        /// id for touches, and -1 when no press is owned.
        /// </summary>
        private int m_ActiveInputPointer = -1;
        /// <summary>
        /// Screen position where the owning pointer went down. RawMove measures the 20-pixel drag
        /// threshold from here, and a release resets it to zero.
        /// </summary>
        private Vector2 m_InputDownPosition = Vector2.Zero;
        /// <summary>
        /// Ground-plane world position recorded when another pointer takes over during a move. It
        /// becomes the drag start if a CameraDrag mode is on top without one.
        /// </summary>
        private Vector3 m_LastMousePosition = Vector3.Zero;
        private DecalSystem m_DecalSystem = null;
        private UISystem m_TextSystemNames = null;
        private UISystem m_TextSystemLevels = null;
        /// <summary>
        /// Sectors waiting for ground geometry, shared with job threads and always accessed under a
        /// lock on the list itself. GenerateGroundGeometry sorts it by VisibleArea and takes the
        /// largest.
        /// </summary>
        private List<Sector> m_GeometrySectorList = new List<Sector>();
        /// <summary>
        /// Main-thread staging list filled by RequestSectorGeometry. OnNextFrame moves its contents
        /// into m_GeometrySectorList under the lock, so sectors can request geometry without taking
        /// the lock themselves.
        /// </summary>
        private List<Sector> m_NewGeometrySectorList = new List<Sector>();
        /// <summary>
        /// Set whenever sectors are appended, so the next job sorts the list before picking one;
        /// read and cleared under the same lock.
        /// </summary>
        private bool m_GeometrySectorListUnsorted = false;
        /// <summary>
        /// Sector range and camera-centre sector of the previous frame, -1 until the first frame
        /// has run. The focus methods use the differences between them to size the sector range
        /// around a target.
        /// </summary>
        private int m_LastMinX = -1;
        private int m_LastMaxX = -1;
        private int m_LastMinZ = -1;
        private int m_LastMaxZ = -1;
        private int m_LastCenterX = -1;
        private int m_LastCenterZ = -1;
        /// <summary>
        /// Sector range kept alive around a focus target. int.MinValue means no target: then x
        /// &lt;= m_TargetMaxX fails for every non-negative sector x, so OnNextFrame protects
        /// nothing.
        /// </summary>
        private int m_TargetMinX = int.MinValue;
        private int m_TargetMaxX = int.MinValue;
        private int m_TargetMinY = int.MinValue;
        private int m_TargetMaxY = int.MinValue;
        /// <summary>
        /// Mode instances reused for every drag, pinch and nuke playout. PushViewMode and
        /// PopViewMode always receive these same objects.
        /// </summary>
        private ViewModes.CameraDrag m_ViewModeCameraDrag = null;
        private ViewModes.CameraScale m_ViewModeCameraScale = null;
        private ViewModes.PlayOutSuperWeaponNuke m_ViewModePlayOutSuperWeaponNuke = null;
        /// <summary>
        /// Index of the owner texture currently bound to sectors. OnNextFrame flips it between 0
        /// and 1 when owner data changed.
        /// </summary>
        private int m_ActiveOwnerMap = 0;
        /// <summary>
        /// CPU copy of the owner texture: 1024 texels wide and 2 + 2 * RegionSectorSize² rows high,
        /// which is 130 rows for size 8. Each sector slot owns three adjacent columns, so slot n
        /// covers columns 3n to 3n + 2 in every row.
        /// </summary>
        private uint[] m_OwnerValues = null;
        /// <summary>
        /// Two textures used alternately. An upload always writes the texture that is not bound,
        /// and every sector is then switched to it.
        /// </summary>
        private ITexture[] m_OwnerMap = new ITexture[2] {  null, 
                                                            null };
        /// <summary>
        /// Requests an upload of m_OwnerValues in the next OnNextFrame. UpdateOwnerSlot sets it,
        /// and so does AllocSectorOwnerSlot when it recycles freed slots.
        /// </summary>
        private bool m_UpdateOwnerMap = false;
        private bool m_bBlockDoubleTapScaling = false;
        /// <summary>
        /// Slots AllocSectorOwnerSlot may hand out, initially 0 to 299. Slots given back by
        /// FreeSectorOwnerSlot wait in m_FreeSlots and return to this list only when an upload
        /// happens or the usable list runs dry.
        /// </summary>
        private List<int> m_UseableSlots = new List<int>();
        private List<int> m_FreeSlots = new List<int>();
        /// <summary>
        /// Ground texture tiling count, read from region static data in the constructor.
        /// SetTerrainGeneratorTiling makes sectors pick up a changed value.
        /// </summary>
        public float m_GroundTextureRepeat = 12f;
        /// <summary>
        /// Owner tint strength, recomputed from the zoom in OnCameraZoomFactorChanged. It stays 0
        /// below the configured zoom start.
        /// </summary>
        internal float m_TerrainTintFactor = 0f;
        /// <summary>
        /// Grid keys of the support-reward markers currently shown. UpdateSupportMarkerPositions
        /// diffs this list against the player's reward keys.
        /// </summary>
        private List<int> m_SupportRewardMarkerPositions = new List<int>();
        
        /// <summary>
        /// Water texture scroll offsets, recomputed each frame as view-timer time multiplied by the
        /// configured per-layer speeds.
        /// </summary>
        private Vector2 m_WaterLayer1Pos;
        private Vector2 m_WaterLayer2Pos;
        
        /// <summary>
        /// Cleared on every Activate; otherwise only read and written through
        /// MoveGuideMoveConfirmed.
        /// </summary>
        private bool m_bMoveGuideMoveConfirmed = false;
        
        /// <summary>
        /// Textures filled by the asynchronous loads in the constructor. Each one stays null until
        /// its load callback has run.
        /// </summary>
        public ITexture GroundAtlas;
        public ITexture GroundBorders;
        public ITexture GroundBordersHistory;
        public ITexture FOWMask;
        public ITexture Roads;
        public ITexture WaterMap;
        public ITexture WaterColor;
        public ITexture m_Clouds;
        
        /// <summary>
        /// View-local clock that the scene syncs to. Deactivate pauses it and Activate resumes it;
        /// water offsets and manager updates read their time and delta from it.
        /// </summary>
        private Timer m_Timer;
        
        /// <summary>
        /// Focus driver created by FocusGridPosition or the scan methods. A new press or pinch
        /// removes it from the camera and drops the reference.
        /// </summary>
        private VisCameraDriverFocusPositionRegion m_CameraDriverFocusPosition = null;
        /// <summary>
        /// Step index of the guided achievement that has an asynchronous camp or support search in
        /// flight, -1 when none. While it matches the current step,
        /// UpdateGuidedAchievementMarkersPositions leaves the markers alone.
        /// </summary>
        private int m_iFindNpcOnRegionOngoingStepIndex = -1;
        
        /// <summary>
        /// Configured visible width divided by the ground width the screen shows from the reference
        /// height. It is passed to Camera.SetScaleRatio and scales the fog parameters.
        /// </summary>
        private float m_DeviceScaleRatio;
        
        /// <summary>
        /// Created in InitUI rather than in the constructor. FullClean, Activate, Deactivate and
        /// OnNextFrame all dereference it, so InitUI must run first.
        /// </summary>
        private MarkerManager m_MarkerManager = null;
        private ActionManager m_ActionManager = null;
        /// <summary>
        /// Listeners keyed by IntVector2.ToInt() of a grid position. m_GlobalCellListener serves
        /// cells in m_GlobalCells and m_CellListener serves cells reported by sectors. Lists are
        /// emptied by removal but never deleted.
        /// </summary>
        private Dictionary<int, List<ICellListener>> m_GlobalCellListener = new Dictionary<int, List<ICellListener>>();
        private Dictionary<int, List<ICellListener>> m_CellListener = new Dictionary<int, List<ICellListener>>();
        /// <summary>
        /// Indexed by the low byte of ERegionObjectType. Entries stay null for types without region
        /// object data.
        /// </summary>
        private VisibilityControl[] m_VisibilityControl;
        /// <summary>
        /// Main base whose OnChange is hooked while the view is active; Activate swaps it when the
        /// player's main base object differs.
        /// </summary>
        private IBase m_OwnBase = null;

        private Frontend.View.Region.FlocController m_FlocController = null;
        
        /// <summary>
        /// Shared by all instances. PreloadResources creates it and VersionChangeReset clears it;
        /// Activate and Deactivate toggle its Active flag.
        /// </summary>
        private static ResourceSet s_ResourceSet = null;
        
        /// <summary>
        /// Personal item camp ids waiting to be revealed by the radar sweep, mapped to the sweep
        /// angle at which they appear. The value is -1 until the camp's cell exists and
        /// UpdatePersonalCell computes its angle.
        /// </summary>
        private Dictionary<long, double> m_dPersonalItemCampsToSpawn = null;
        /// <summary>
        /// Set when PlayItemScanEffect had to switch views before scanning. The next Activate
        /// clears it and starts the scan again.
        /// </summary>
        private bool m_bShowRadarAfterActivate = false;
        /// <summary>
        /// Current radar sweep. Its OnSetValue feeds OnRadarEffectSetRotation and its Disposed
        /// re-checks the current achievement.
        /// </summary>
        private ItemScanEffect m_scanEffect = null;
        
        /// <summary>
        /// Builds the scene, terrain generator, decals, camera, text systems, geometry cache and
        /// owner textures, starts texture loads, and hooks player and achievement events. The UI
        /// and its managers are left to InitUI.
        /// </summary>
        public RegionView(IDevice _device, ResourceManager _resManager)
        {
            VisEntity.InitFontSize();
            
            // A device reset runs FullClean, dropping all sectors and cells. Later OnNextFrame
            // calls rebuild them from the camera position.
            _device.OnBeforeReset += DeviceBeforeReset;
            
            Select.Init();
            
            // World units per grid field. Grid x maps to world x, grid y to world z, and terrain
            // height to world y.
            GridResolution = new Vector3(5f, 3f, 5f);
            // World bounds of a 3575 by 1601 field grid at 5 units per field, from (0, 0, 0) to
            // (17875, 0, 8005).
            var bb = new BoundingBox(new Vector3(0, 0, 0), new Vector3(3575f, 0, 1601f) * GridResolution);
            
            InitVisibility();
            
            m_GroundTextureRepeat = GameStaticData.MDMain.Instance.Region.GroundTextureRepeat;
            
            Scene = new SyraLin.Draw.Scene(_device, bb, 6, _resManager);
            Scene.RegisterRenderPass(0, "COLOR", true);
            m_Timer = new Timer();
            Scene.Timer = m_Timer;
            Scene.SyncTimer = true;
            
            m_TerrainGenerator = new TerrainGeneratorNew(this, new TerrainGeneratorNew.WorldMapAccess());
            // Base grid size is three fifths of the field size: 5 * 3 / 5 = 3 world units on both
            // x and z.
            m_TerrainGenerator.BaseGridSize = new Vector2(GridResolution.X * 3f / 5f, GridResolution.Z * 3f / 5f);
            m_TerrainGenerator.RandomSeed = 58205315;
            // Converts static terrain layer values to heights. GetTerrainLevel uses the same
            // factor for fields in sectors without heights, so layer 50 gives 0.3.
            m_TerrainGenerator.HeightStep = 0.006f;
            
            var decalMaterial = (RegionGroundDecal)MaterialFactory.CreateMaterial(Scene.Device, "RegionGroundDecal");
            // The radar ItemScanEffect later draws through this decal system, which is passed to
            // it by reference.
            m_DecalSystem = new DecalSystem(Scene, m_TerrainGenerator, null, true);
            m_DecalSystem.SortOrder = 1 * 1000;
            m_DecalSystem.DecalMaterial = decalMaterial;
            m_DecalSystem.ForceUpdate = true;
            m_DecalSystem.ForceDraw = true;
            
            // Per-scene shader constants. The slot numbers passed to Scene.SetSceneData in this
            // class follow the order of these entries, from 0 for AmbientLightColor to 6 for
            // LightGridScaleAndOffset; slot 5 takes a texture and slot 6 a Vector4, matching their
            // entry types.
            InstanceDataLayout layout = new InstanceDataLayout( new InstanceDataLayout.Entry(Crc32.FromString("AmbientLightColor"), false, new Vector3(1f,1f,1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                                                                new InstanceDataLayout.Entry(Crc32.FromString("DiffuseLightColor"), false, new Vector3(1f,1f,1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                                                                new InstanceDataLayout.Entry(Crc32.FromString("DiffuseLightDirection"), false, new Vector3(1f,1f,1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                                                                new InstanceDataLayout.Entry(Crc32.FromString("FogParameter"), false, new Vector2(1f,1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector2)),
                                                                new InstanceDataLayout.Entry(Crc32.FromString("FogColor"), false, new Vector3(1f,1f,1f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector3)),
                                                                new InstanceDataLayout.Entry(Crc32.FromString("AmbientLightGrid"), false, null, InstanceDataLayout.ForwardUpdate.None, null, typeof(ITexture)),
                                                                new InstanceDataLayout.Entry(Crc32.FromString("LightGridScaleAndOffset"), false, new Vector4(1f,1f,0f,0f), InstanceDataLayout.ForwardUpdate.None, null, typeof(Vector4)));
            
            // Camera margin of four fields on every side, which is 20 world units on x and z.
            VisCamera.RectMargin borderMargin = new VisCamera.RectMargin();
            borderMargin.Top    = (4 * GridResolution.Z);
            borderMargin.Left   = (4 * GridResolution.X);
            borderMargin.Bottom = (4 * GridResolution.Z);
            borderMargin.Right  = (4 * GridResolution.X);
            GameStaticData.CameraSettings cameraSettings = GameStaticData.MDMain.Instance.Region.CameraSettings;
            // Pitch limits come in degrees and are converted to radians. The camera starts with an
            // empty bounding box; its movement border is assigned a few lines below.
            Camera = new VisCameraRegion(this, BoundingBox.Empty, borderMargin, 
                                         MathTools.DegreesToRadians(cameraSettings.CameraMinPitch), 
                                         MathTools.DegreesToRadians(cameraSettings.CameraMaxPitch), 
                                         cameraSettings.CameraDefaultHeight, 
                                         cameraSettings.CameraMinHeight, 
                                         cameraSettings.CameraMaxHeight, false);
            
            // Border extensions are given in fields and scaled to world units, so a left extension
            // of 10 moves the border 50 units beyond x = 0.
            Vector3 borderMarginOffertMin = new Vector3(cameraSettings.MovementBorderExtensionLeft, 0, cameraSettings.MovementBorderExtensionBottom);
            Vector3 borderMarginOffertMax = new Vector3(cameraSettings.MovementBorderExtensionRight, 0, cameraSettings.MovementBorderExtensionTop);
            
            Vector3 movementMin = bb.Min - (borderMarginOffertMin * GridResolution);
            Vector3 movementMax = bb.Max + (borderMarginOffertMax * GridResolution);
            
            Camera.MovementBorder = new BoundingBox(movementMin, movementMax);
            
            m_ViewModeCameraDrag = new ViewModes.CameraDrag();
            m_ViewModeCameraScale = new ViewModes.CameraScale();
            
            // Temporarily aims straight down from VisibleCameraHeight and measures the ground
            // distance between the left and right screen edges at mid height, then restores the
            // camera. For example, a VisibleWidth of 100 and a measured width of 80 give a ratio
            // of 1.25.
            Vector3 oldCameraPosition = Camera.Position;
            Vector3 oldCameraDirection = Camera.Direction;
            Camera.Direction = new Vector3(0f, -1f, 0f);
            Camera.Position = new Vector3(0f, cameraSettings.VisibleCameraHeight, 0f);
            
            Vector3 left = GetWorldPositionFromRay(GetScreenToWorldRay(new Vector2(0f, Application.Instance.ViewportHeight / 2f), false), 0f);
            Vector3 right = GetWorldPositionFromRay(GetScreenToWorldRay(new Vector2(Application.Instance.ViewportWidth, Application.Instance.ViewportHeight / 2f), false), 0f);
            m_DeviceScaleRatio = cameraSettings.VisibleWidth / Vector3.Distance(left, right);
            
            Camera.Direction = oldCameraDirection;
            Camera.Position = oldCameraPosition;
            
            Camera.SetScaleRatio(m_DeviceScaleRatio);
            
            m_ViewModePlayOutSuperWeaponNuke = new ViewModes.PlayOutSuperWeaponNuke();
            
            // The layout is set before ResetSceneData and SetSceneData write values into its
            // slots.
            Scene.SetDataLayout(layout);
            ResetSceneData();
            SetSceneData();
            
            // Slot 6 starts at zero, while slot 5 receives the white system texture once the first
            // load below completes.
            Scene.SetSceneData(6, new Vector4(0f, 0f, 0f, 0f));
            
            Camera.ZoomFactorChanged += OnCameraZoomFactorChanged;
            Camera.PositionChanged += OnCameraPositionChanged;
            Application.Instance.ViewChanged += OnViewChanged;
            
            // The callbacks run whenever each load finishes; every load except this first one
            // passes s_ResourceSet as it is at this moment.
            _resManager.LoadTexture("@System:color/255,255,255,255", delegate(ITexture texture, object context) {
                Scene.SetSceneData(5, texture);
            });
            // The atlas, cloud and water textures get wrapping samplers so their coordinates can
            // tile. The water map also uses linear filtering, and the other textures keep their
            // default sampler.
            _resManager.LoadTexture("DATA:" + GameStaticData.MDMain.Instance.Region.AtlasTexture, delegate(ITexture texture, object context) {
                SamplerDescription samplerDesc = SamplerDescription.CreateDefault();
                samplerDesc.AddressU = AddressMode.Wrap;
                samplerDesc.AddressV = AddressMode.Wrap;
                texture.Sampler = Scene.Device.CreateSampler(samplerDesc);
                GroundAtlas = texture;
            }, null, s_ResourceSet);
            _resManager.LoadTexture("DATA:" + GameStaticData.MDMain.Instance.Region.CloudTexture, delegate(ITexture texture, object context) {
                SamplerDescription samplerDesc = SamplerDescription.CreateDefault();
                samplerDesc.AddressU = AddressMode.Wrap;
                samplerDesc.AddressV = AddressMode.Wrap;
                texture.Sampler = Scene.Device.CreateSampler(samplerDesc);
                m_Clouds = texture;
            }, null, s_ResourceSet);
            
            _resManager.LoadTexture("DATA:" + GameStaticData.MDMain.Instance.Region.BorderTexture, delegate(ITexture texture, object context) {
                GroundBorders = texture;
            }, null, s_ResourceSet);
            _resManager.LoadTexture("DATA:" + GameStaticData.MDMain.Instance.Region.BorderHistoryTexture, delegate(ITexture texture, object context) {
                GroundBordersHistory = texture;
            }, null, s_ResourceSet);
            _resManager.LoadTexture("DATA:" + GameStaticData.MDMain.Instance.Region.FOWMaskTexture, delegate(ITexture texture, object context) {
                FOWMask = texture;
            }, null, s_ResourceSet);
            _resManager.LoadTexture("DATA:" + GameStaticData.MDMain.Instance.Region.RoadsTexture, delegate(ITexture texture, object context) {
                Roads = texture;
            }, null, s_ResourceSet);
            _resManager.LoadTexture("DATA:" + GameStaticData.MDMain.Instance.Region.Water.WaterTexture, delegate(ITexture texture, object context) {
                SamplerDescription samplerDesc = SamplerDescription.CreateDefault();
                samplerDesc.AddressU = AddressMode.Wrap;
                samplerDesc.AddressV = AddressMode.Wrap;
                samplerDesc.Filter = Filter.MinMagMipLinear;
                texture.Sampler = Scene.Device.CreateSampler(samplerDesc);
                WaterMap = texture;
            }, null, s_ResourceSet);
            _resManager.LoadTexture("DATA:" + GameStaticData.MDMain.Instance.Region.Water.WaterColorTexture, delegate(ITexture texture, object context) {
                WaterColor = texture;
            }, null, s_ResourceSet);
            
            SoundScene = new SyraLin.Sound.Scene(bb, 6);
            
            // The view starts in Select mode. Activate resets the stack to a fresh Select whenever
            // it activates a view that was inactive.
            PushViewMode(new Select());
            
            // Names draw with sort order 331000 and levels with 325000; both translate tags
            // through dynamic localisation.
            m_TextSystemNames = new UISystem(Scene, Application.Instance.UIRenderer, true);
            m_TextSystemNames.TranslateFunc = (_sLocaTag) => { return SyraLin.Localization.Localization.DynamicTranslate(_sLocaTag); };
            m_TextSystemNames.SortOrder = 331000;
            
            m_TextSystemLevels = new UISystem(Scene, Application.Instance.UIRenderer, true);
            m_TextSystemLevels.TranslateFunc = (_sLocaTag) => { return SyraLin.Localization.Localization.DynamicTranslate(_sLocaTag); };
            m_TextSystemLevels.SortOrder = 325000;
            
            SelectedEntityChanged += OnSelectedEntityChanged;
            // Pre-creates 25 vertex and 25 index buffers for ground geometry.
            CreateGeometryCache();
            // Builds both owner textures and the usable slot list; it needs the scene device, so
            // it runs after the scene exists.
            CreateOwnerData();
            
            // Every alliance change of the own player ends in UpdateAllianceChange, which
            // refreshes all visible cells.
            Data.OwnPlayer.AllianceIdChanged += OnOwnPlayerAllianceIdChanged;
            Data.OwnPlayer.AllianceRelationAdded += OnOwnPlayerAllianceRelationAdded;
            Data.OwnPlayer.AllianceRelationRemoved += OnOwnPlayerAllianceRelationRemoved;
            Data.OwnPlayer.AllianceRelationChanged += OnOwnPlayerAllianceRelationChanged;
            
            // The same object is registered four times, each time typed as a different provider
            // interface.
            AchievementController.Instance.RegisterDataProvider(this as IAchievementDataProviderRegionObjectInRange);
            AchievementController.Instance.RegisterDataProvider(this as IAchievementDataProviderRegionCurrentSelection);
            AchievementController.Instance.RegisterDataProvider(this as IAchievementDataProviderCurrentViewMode);
            AchievementController.Instance.RegisterDataProvider(this as IAchievementDataProviderRegionSupportableObjectInRange);
            
            m_dPersonalItemCampsToSpawn = new Dictionary<long, double>();
        }

        /// <summary>
        /// Runs before the graphics device resets and drops all streamed state through FullClean.
        /// </summary>
        private void DeviceBeforeReset(IDevice device)
        {
            FullClean();
        }

        /// <summary>
        /// Must be called after construction and before the first frame, activation or device
        /// reset, because those paths use UI and the three managers created here. The final call
        /// applies the current zoom to UI, fog, flocking and visibility now that they exist.
        /// </summary>
        public void InitUI()
        {
            this.UI = new Frontend.UI.RegionUI(this);
            m_MarkerManager = new MarkerManager(this);
            m_ActionManager = new ActionManager(this);
            m_FlocController = new Frontend.View.Region.FlocController(this);
            this.OnCameraZoomFactorChanged();
        }

        /// <summary>
        /// Sizes the array from the largest enum value cast to byte, so each type indexes it
        /// directly; values 0 to 20 would give 21 entries.
        /// </summary>
        private void InitVisibility()
        {
            Array types = Enum.GetValues(typeof(GameStaticData.ERegionObjectType));
            int maxType = 0;
            foreach (GameStaticData.ERegionObjectType type in types)
            {
                maxType = Math.Max(maxType, (int)(byte)type);
            }
            m_VisibilityControl = new VisibilityControl[maxType + 1];
            foreach (GameStaticData.ERegionObjectType type in types)
            {
                GameStaticData.MDRegionObject visibility = GameStaticData.MDMain.Instance.Region.Objects.GetByKey(type);
                // Types without a data entry keep a null control, and GetVisibilityControl returns
                // null for them.
                if (visibility != null)
                {
                    m_VisibilityControl[(int)(byte)type] = new VisibilityControl(visibility.Visibility);
                }
            }
        }

        /// <summary>
        /// No bounds or null check: the type must be one that InitVisibility found region object
        /// data for.
        /// </summary>
        internal VisibilityControl GetVisibilityControl(GameStaticData.ERegionObjectType type)
        {
            return m_VisibilityControl[(int)(byte)type];
        }

        /// <summary>
        /// Creates the shared resource set and preloads base region and region UI assets into it.
        /// The constructor's texture loads and PreloadExtensionResources pass the set this method
        /// creates.
        /// </summary>
        internal static void PreloadResources(SyraLin.Draw.ResourceManager resManager)
        {
            s_ResourceSet = new ResourceSet(resManager, false);
            
            View.PreloadAssets(resManager, s_ResourceSet, GameStaticData.MDMain.Instance.GetPreload(GameStaticData.EPreloadBlock.Base, GameStaticData.EPreloadGroup.Region));
            View.PreloadAssets(resManager, s_ResourceSet, GameStaticData.MDMain.Instance.GetPreload(GameStaticData.EPreloadBlock.Base, GameStaticData.EPreloadGroup.RegionUI));
            
            // The effect is loaded only so it becomes part of the resource set; the callback
            // ignores it.
            resManager.LoadEffect("DATA:fx/infowindow/info_window_asset_backdrop.effect", delegate(Effect fx, object ctx) {}, null, s_ResourceSet);
        }
        
        /// <summary>
        /// Adds the extended-block assets to the set from PreloadResources, so that method must
        /// have run first.
        /// </summary>
        internal static void PreloadExtensionResources(SyraLin.Draw.ResourceManager resManager)
        {
            View.PreloadAssets(resManager, s_ResourceSet, GameStaticData.MDMain.Instance.GetPreload(GameStaticData.EPreloadBlock.Extended, GameStaticData.EPreloadGroup.Region));
            View.PreloadAssets(resManager, s_ResourceSet, GameStaticData.MDMain.Instance.GetPreload(GameStaticData.EPreloadBlock.Extended, GameStaticData.EPreloadGroup.RegionUI));
        }
        
        
        /// <summary>
        /// Vertex buffers are 200 * 1024 = 204800 bytes and index buffers 34000 bytes.
        /// StartGroundGeometryJob builds buffers with the same descriptions when the caches run
        /// dry.
        /// </summary>
        private void CreateGeometryCache()
        {
            BufferDescription desc = new BufferDescription();
            desc.ByteWidth = 200 * 1024;
            desc.BindFlags = Bind.VertexBuffer;
            desc.Usage = Usage.Default;
            desc.MiscFlags = ResourceMisc.AutoReset;
            for (int i = 0; i < 25; i++)
            {
                IBuffer vertexBuffer = Scene.Device.CreateBuffer(desc);
                vertexBuffer.SetDataSiganture(m_TerrainGenerator.VertexDataSignature);
                m_GroundVertexBufferCache.Enqueue(vertexBuffer);
            }

            // The same description is reused, changing only size, bind flag and data signature for
            // the index buffers.
            desc.ByteWidth = 34000;
            desc.BindFlags = Bind.IndexBuffer;
            desc.Usage = Usage.Default;
            desc.MiscFlags = ResourceMisc.AutoReset;
            for (int i = 0; i < 25; i++)
            {
                IBuffer vertexBuffer = Scene.Device.CreateBuffer(desc);
                vertexBuffer.SetDataSiganture(m_TerrainGenerator.IndexDataSignature);
                m_GroundIndexBufferCache.Enqueue(vertexBuffer);
            }
        }
        
        /// <summary>
        /// Texture layout: 1024 wide, and 1 * 2 + 64 * 2 = 130 high for RegionSectorSize 8. The two
        /// header rows are zero. Each following row holds 341 triples of (0xA07F7F7F, 0, 0) plus
        /// one trailing texel left at 0, since 1024 - 341 * 3 = 1.
        /// </summary>
        private void CreateOwnerData()
        {
            Texture2DDescription desc = new Texture2DDescription();
            desc.Width = 1 * 1024;
            desc.Height = 1 * 2 + ((RegionSectorSize) * RegionSectorSize) * 2;
            desc.MipLevels = 1;
            desc.ArraySize = 1;
            desc.Format = Format.R8G8B8A8_UNorm;
            desc.Usage = Usage.Default;
            desc.BindFlags = Bind.ShaderResource;
            desc.CPUAccessFlags = CPUAccess.None;
            desc.MiscFlags = ResourceMisc.AutoReset;

            // One uint per texel in R8G8B8A8 layout, uploaded as Length * 4 bytes.
            m_OwnerValues = new uint[desc.Width * desc.Height];

            int d = 0;
            int sectorArea = RegionSectorSize * RegionSectorSize;
            // Zero the two header rows: 2 * width texels.
            for (int i = 0; i < desc.Width * 2; ++i)
            {
                m_OwnerValues[d] = 0x0;
                d++;
            }
            for (int y = 0; y < sectorArea * 2; ++y)
            {
                for (int x = 0; x < (desc.Width / 3); ++x)
                {
                    m_OwnerValues[d] = 0xA07F7F7F;
                    d++;
                    m_OwnerValues[d] = 0x0;
                    d++;
                    m_OwnerValues[d] = 0x0;
                    d++;
                }
                                                      
                // Steps over the leftover texel so the next row starts at its first column.
                d += (desc.Width - (desc.Width / 3) * 3);
            }

            // Only 300 slots are usable, although 1024 / 3 = 341 triples fit in a row.
            for (int i = 0; i < 300; ++i)
            {
                m_UseableSlots.Add(i);
            }

            // Both textures start with identical contents, so either can be bound first.
            for (int i = 0; i < m_OwnerMap.Length; ++i)
            {
                m_OwnerMap[i] = Scene.Device.CreateTexture2D(desc);
                Scene.Device.DirectContext.UpdateResource(m_OwnerMap[i], 0, m_OwnerValues.Length * 4, m_OwnerValues);
            }
        }
        
        public override void OnViewportChanged(float _newWidth, float _newHeight)
        {
            base.OnViewportChanged(_newWidth, _newHeight);
            UpdateWindowSize();
        }
        
        /// <summary>
        /// Empty; called on viewport changes and in Activate.
        /// </summary>
        private static void UpdateWindowSize()
        {
        }
        
        /// <summary>
        /// Drops all streamed state. Sectors and global cells are disposed and unhooked, geometry
        /// queues and pending radar spawns are cleared, and the frame and focus bounds are reset,
        /// so the next OnNextFrame rebuilds from nothing. It also uses the marker manager, action
        /// manager and UI, so InitUI must have run.
        /// </summary>
        public void FullClean()
        {
            m_MarkerManager.Clear();
            m_ActionManager.Clear();
            foreach (Sector sector in m_Sectors.Values)
            {
                sector.Dispose();
                sector.CellAdded -= OnSectorCellAdded;
                sector.CellChanged -= OnSectorCellChanged;
                sector.CellRemoved -= OnSectorCellRemoved;
                sector.CellOwnerChanged -= OnSectorCellOwnerChanged;
            }
            m_Sectors.Clear();
            m_VisibleSectors.Clear();
            m_aHighlightedPersonalCamps.Clear();
            foreach (Cell cell in m_GlobalCells.Values)
            {
                cell.Dispose();
            }
            m_GlobalCells.Clear();
            // Locked because job threads pop from this list.
            lock (m_GeometrySectorList)
            {
                m_GeometrySectorList.Clear();
            }
            // Only the handlers are detached; m_scanEffect still refers to the old effect.
            if (m_scanEffect != null)
            {
                m_scanEffect.OnSetValue -= OnRadarEffectSetRotation;
                m_scanEffect.Disposed -= OnRadarEffectDisposed;
            }
            m_dPersonalItemCampsToSpawn.Clear();
            m_NewGeometrySectorList.Clear();
            // Back to the 'no previous frame' and 'no focus target' values.
            m_LastMinX = -1;
            m_LastMaxX = -1;
            m_LastMinZ = -1;
            m_LastMaxZ = -1;
            m_LastCenterX = -1;
            m_LastCenterZ = -1;
            m_TargetMinX = int.MinValue;
            m_TargetMaxX = int.MinValue;
            m_TargetMinY = int.MinValue;
            m_TargetMaxY = int.MinValue;
            this.UI.FullClean();
        }
        
        /// <summary>
        /// Resets world map data, applies a requested focus, and on a transition from inactive
        /// rebuilds the mode stack, UI and achievement hooks. It then hooks the own player and main
        /// base and sets the start zoom from FTUE progress.
        /// </summary>
        public override void Activate(ViewParameter _parameter)
        {
            s_ResourceSet.Active = true;
            DataManager.ResetWorldMap();
            
            // Captured before base.Activate, so the setup block below runs only when the view was
            // inactive at the time of this call.
            bool wasActive = this.IsActive; 
            base.Activate(_parameter);
            m_bMoveGuideMoveConfirmed = false;
            RegionViewParameter parameter = _parameter as RegionViewParameter;
            if (parameter != null)
            {
                // Instant focus also pre-creates the sectors around the target and selects the
                // entity standing there.
                FocusGridPositionInstant(parameter.FocusGridPosition);
            }
            
            if(!wasActive)
            {
                ClearViewModes();
                PushViewMode(new Select());
                Camera.ClearDrivers();
                Application.Instance.MainUI.Activate();
                this.UI.Activate();
                // A pending auto-selection is consumed even when its entity was disposed in the
                // meantime.
                if (AutoSelectedEntity != null)
                {
                    if (!AutoSelectedEntity.IsDisposed)
                    {
                        SelectedEntity = AutoSelectedEntity;
                    }
                    AutoSelectedEntity = null;
                }
                m_MarkerManager.Activate();
                // Removing before adding guarantees a single subscription however often this block
                // runs.
                AchievementController.Instance.CurrentAchievementChanged -= OnCurrentAchievementChanged;
                AchievementController.Instance.CurrentAchievementChanged += OnCurrentAchievementChanged;
                AchievementController.Instance.UpdateCurrentAchievement(true); 
                UpdateGuidedAchievementMarkersPositions();
                if (Application.Instance.MusicHandler != null)
                {
                    Application.Instance.MusicHandler.ViewType = BackgroundMusicHandler.EViewType.Region;
                }
            }
            // Forgets any in-flight achievement search step, so marker updates are not held back.
            // A late callback still resets the field to -1 on its own.
            m_iFindNpcOnRegionOngoingStepIndex = -1;

            UpdateWindowSize();
            m_Timer.Resume();
            
            IPlayer ownPlayer = DataManager.OwnPlayer;
            if (ownPlayer != null)
            {
                // Paired with the removal in Deactivate.
                ownPlayer.OnChange += OnPlayerChanged;
                IBase ownBase = ownPlayer.GetMainBase();
                // Rehooks only when the main base object changed, moving the OnChange handler from
                // the old base to the new one.
                if (ownBase != m_OwnBase)
                {
                    if (m_OwnBase != null)
                    {
                        m_OwnBase.OnChange -= OnOwnBaseChanged;
                    }
                    m_OwnBase = ownBase;
                    if (m_OwnBase != null)
                    {
                        m_OwnBase.OnChange += OnOwnBaseChanged;
                    }
                }
                // Resumes a scan that PlayItemScanEffect deferred until after the view switch.
                if (m_bShowRadarAfterActivate)
                {
                    m_bShowRadarAfterActivate = false;
                    UI.CloseContextMenu();
                    PlayItemScanEffect();
                }
                
                // Start zoom depends on FTUE progress. Up to S1_AfterIntroduceCP it is the
                // RuinGrindCamp mesh threshold. Later it is the SpeedupCamp threshold once
                // RegionDefaultZoom is unlocked, and 0 otherwise.
                GameStaticData.EFTUEProgress ftueProgress = (GameStaticData.EFTUEProgress)ownPlayer.FTUEProgress;
                if (ftueProgress <= GameStaticData.EFTUEProgress.S1_AfterIntroduceCP)
                {
                    VisibilityControl info = GetVisibilityControl(GameStaticData.ERegionObjectType.RuinGrindCamp);
                    Camera.ZoomFactor = info.Mesh;
                }
                else
                {
                    bool ftueRegionUIEnabled = ownPlayer.HasFTUEComponentUnlocked(GameStaticData.EUIUnlockableComponents.RegionDefaultZoom);
                    if (ftueRegionUIEnabled)
                    {
                        VisibilityControl info = GetVisibilityControl(GameStaticData.ERegionObjectType.SpeedupCamp);
                        Camera.ZoomFactor = info.Mesh;
                    }
                    else if (!ftueRegionUIEnabled)
                    {
                        Camera.ZoomFactor = 0f;
                    }
                }
                
                // Camps still waiting for a reveal while no sweep is running are revealed at once.
                // TWO_PI (about 6.2832) exceeds 6.283, so OnRadarEffectSetRotation uses its 999
                // threshold and matches every pending camp.
                if(m_dPersonalItemCampsToSpawn != null && m_dPersonalItemCampsToSpawn.Count > 0)
                {
                    if(m_scanEffect == null || m_scanEffect.IsDisposed)
                    {
                        OnRadarEffectSetRotation(MathTools.TWO_PI);
                    }
                }
                
                this.UI.OnGlobalCellChanged();
            }
        }
        
        /// <summary>
        /// Undoes Activate: unhooks player and base, clears the selection, cancels the current
        /// mode, pauses the timer, clears view effects and marks the shared resource set inactive.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            
            if (DataManager.OwnPlayer != null)
            {
                DataManager.OwnPlayer.OnChange -= OnPlayerChanged;
                if (m_OwnBase != null)
                {
                    m_OwnBase.OnChange -= OnOwnBaseChanged;
                    m_OwnBase = null;
                }
            }
            
            this.UI.Deactivate();

            SelectedEntity = null;
            if (ViewMode != null)
            {
                ViewMode.Cancel();
            }
            
            m_Timer.Pause();
            
            m_MarkerManager.Deactivate();
            ClearViewEffects();
            AchievementController.Instance.CurrentAchievementChanged -= OnCurrentAchievementChanged;
            
            if (Deactivated != null)
            {
                Deactivated();
            }
            
            s_ResourceSet.Active = false;
        }

        /// <summary>
        /// Maps the raw event to an InputAction and tracks one owning pointer. Presses and releases
        /// reach the current view mode. Moves either go to the mode or start a camera drag, and the
        /// distance actions drive pinch and one-shot zoom.
        /// </summary>
        public override void DispatchInputEvent(Event _e)
        {
            InputAction action = InputMapper.FromInputEvent(EViewType.Region, _e);
            int pointer = -1;
            // A key-up with data 0x08 leaves the region view. It goes to the combat spectator view
            // when the own base has an incoming attack, otherwise to the own base view. Input
            // mapping below still runs for the same event.
            if (_e.Source == InputType.Keyboard && _e.EventType == (int)KeyboardEvent.Up && _e.Data == 0x08)
            {
                if (m_OwnBase != null && m_OwnBase.IncomingAttackId > 0)
                {
                    Application.Instance.SwitchToView(EViewType.Combat, new CombatViewParameter(ECombatMode.Spectate, m_OwnBase.Id, (CombatSetup.ETargetType)1), null);
                }
                else
                {
                    Application.Instance.SwitchToView(EViewType.Base, new BaseViewParameter(EBaseViewMode.OwnBase, DataManager.OwnPlayer.MainBase, CombatSetup.ETargetType.PlayerBase, false), null);
                }
            }
            switch (_e.Source)
            {
            // Mouse events get pointer 0 only when bit 0 of the data is set; otherwise the pointer
            // stays -1.
            case InputType.Mouse:
                if ((_e.Data & 1) == 1)
                {
                    pointer = 0;
                }
                break;
            case InputType.Touch:
                pointer = _e.Data;
                break;
            }
            switch (action)
            {
            // A new press stops drag inertia and cancels any running focus flight. Only the first
            // pointer down becomes the owner and records the press position.
            case InputAction.RawDown:
                m_ViewModeCameraDrag.CancelSlide();
                if (m_CameraDriverFocusPosition != null)
                {
                    Camera.RemoveDriver(m_CameraDriverFocusPosition);
                    m_CameraDriverFocusPosition = null;
                }
                if (m_ActiveInputPointer == -1)
                {
                    m_InputDownPosition = new Vector2(_e.X, _e.Y);
                    // If a drag mode is already on top without a start point, it starts from the
                    // last recorded world position.
                    if (ViewMode.Type == ViewModes.EModeType.CameraDrag)
                    {
                        if (!m_ViewModeCameraDrag.DragStartWorldPosition.HasValue)
                        {
                            m_ViewModeCameraDrag.DragStartWorldPosition = m_LastMousePosition;
                        }
                    }
                    m_ActiveInputPointer = pointer;
                }
                
                // Every press reaches the view mode, whether or not its pointer became the owner.
                ViewMode.Down(_e);
                break;
            case InputAction.RawUp:
                // Any release lifts the double-tap block. Only the owning pointer's release clears
                // ownership and reaches the mode.
                BlockDoubleTapScaling = false;
                if (m_ActiveInputPointer != pointer)
                {
                    break;
                }
                m_InputDownPosition = Vector2.Zero;
                m_ActiveInputPointer = -1;
                ViewMode.Up(_e);
                break;
            case InputAction.RawMove:
                // Raw moves are ignored while the scale mode is on top.
                if (ViewMode.Type == ViewModes.EModeType.CameraScale)
                {
                    break;
                }
                // A move from a different pointer while one is owned transfers ownership to it.
                // The press position and world anchor are rebased at its location, and the event
                // goes no further.
                if (m_ActiveInputPointer != -1 && m_ActiveInputPointer != pointer)
                {
                    m_InputDownPosition = new Vector2(_e.X, _e.Y);
                    m_LastMousePosition = GetWorldPositionFromRay(GetScreenToWorldRay(m_InputDownPosition.X, m_InputDownPosition.Y, false), 0f);
                    if (ViewMode.Type == ViewModes.EModeType.CameraDrag)
                    {
                        if (!m_ViewModeCameraDrag.DragStartWorldPosition.HasValue)
                        {
                            m_ViewModeCameraDrag.DragStartWorldPosition = m_LastMousePosition;
                        }
                    }
                    m_ActiveInputPointer = pointer;
                    break;
                }
                else if (ViewMode.Move(_e))
                {
                    break;
                }
                else if (m_ActiveInputPointer != -1 && Vector2.Distance(new Vector2(_e.X, _e.Y), m_InputDownPosition) > 20f)
                {
                    m_ViewModeCameraDrag.DragStartWorldPosition = GetWorldPositionFromRay(GetScreenToWorldRay(m_InputDownPosition.X, m_InputDownPosition.Y, false), 0f);
                    m_ViewModeCameraDrag.CurrentWorldPosition = GetWorldPositionFromRay(GetScreenToWorldRay(_e.X, _e.Y, false), 0f);
                    PushViewMode(m_ViewModeCameraDrag);
                    break;
                }
                break;
            case InputAction.CameraScaleDistance:
                // One-shot scale: the scale mode is pushed, handed this event and popped again
                // within the same call.
                PushViewMode(m_ViewModeCameraScale);
                ViewMode.Move(_e);
                PopViewMode(m_ViewModeCameraScale);
                break;
            case InputAction.CameraBeginChangeDistance:
                // After a double tap, the whole pinch sequence is ignored until the next release
                // clears the block.
                if (BlockDoubleTapScaling)
                {
                    break;
                }
                m_ViewModeCameraDrag.CancelSlide();
                if (m_CameraDriverFocusPosition != null)
                {
                    Camera.RemoveDriver(m_CameraDriverFocusPosition);
                    m_CameraDriverFocusPosition = null;
                }
                PushViewMode(m_ViewModeCameraScale);
                break;
            case InputAction.CameraChangeDistance:
                if (BlockDoubleTapScaling)
                {
                    break;
                }
                ViewMode.Move(_e);
                break;
            case InputAction.CameraEndChangeDistance:
                if (BlockDoubleTapScaling)
                {
                    break;
                }
                PopViewMode(m_ViewModeCameraScale);
                // Ending a pinch also clears pointer ownership.
                m_ActiveInputPointer = -1;
                break;
            case InputAction.DoubleTap:
                BlockDoubleTapScaling = true;
                break;
            // Taps and clicks are not handled here.
            case InputAction.SingleTap:
            case InputAction.RawClick:
                break;
            case InputAction.Cancel:
                ViewMode.Cancel();
                break;
            }
        }
        
        /// <summary>
        /// Offsets of the eight neighbours, starting at (0, 1) and stepping around the field.
        /// GetNeighboringEntitiesFromGridPosition fills its result in this order.
        /// </summary>
        private static IntVector2[] m_DirectNeighborPositions = new IntVector2[8]
        {
            new IntVector2(0, 1),
            new IntVector2(1, 1),
            new IntVector2(1, 0),
            new IntVector2(1, -1),
            new IntVector2(0, -1),
            new IntVector2(-1, -1),
            new IntVector2(-1, 0),
            new IntVector2(-1, 1)
        };
        
        /// <summary>
        /// Per-frame pipeline in this order: camera drivers and water, sector range from the screen
        /// corners, sector creation and visibility diff, sector updates and music parameters,
        /// cleanup of distant sectors, global cells, geometry jobs, managers, then the owner
        /// texture upload and finally the view mode update.
        /// </summary>
        public override void OnNextFrame(float _deltaTime)
        {
            base.OnNextFrame(_deltaTime);
            Camera.UpdateDriver();
            
            GameStaticData.RegionWaterParameter water = GameStaticData.MDMain.Instance.Region.Water;
            float timer = m_Timer.Time;
            m_WaterLayer1Pos.X = timer * water.Layer1MoveX;
            m_WaterLayer1Pos.Y = timer * water.Layer1MoveY;
            m_WaterLayer2Pos.X = timer * water.Layer2MoveX;
            m_WaterLayer2Pos.Y = timer * water.Layer2MoveY;
            
            // Screen corners are cast onto the ground plane y = 0 and rounded to grid positions.
            // The camera position gives the centre sector remembered at the end.
            Vector3 lb = ConvertToRoundedGridPosition(base.GetWorldPositionFromRay(GetScreenToWorldRay(0f, 0f, false), 0f));//left bottom
            Vector3 rb = ConvertToRoundedGridPosition(base.GetWorldPositionFromRay(GetScreenToWorldRay(Application.Instance.ViewportWidth, 0f, false), 0f));//right bottom
            Vector3 lt = ConvertToRoundedGridPosition(base.GetWorldPositionFromRay(GetScreenToWorldRay(0f, Application.Instance.ViewportHeight, false), 0f));//left top
            Vector3 rt = ConvertToRoundedGridPosition(base.GetWorldPositionFromRay(GetScreenToWorldRay(Application.Instance.ViewportWidth, Application.Instance.ViewportHeight, false), 0f));//right top
            Vector3 center = ConvertToRoundedGridPosition(Camera.GetCameraPosition());
            
            Vector3 min = Vector3.Min(Vector3.Min(lb, rb), Vector3.Min(lt, rt));
            Vector3 max = Vector3.Max(Vector3.Max(lb, rb), Vector3.Max(lt, rt));
            
            // Pads one field on each side before converting to sectors.
            min -= new Vector3(1, 0, 1);
            max += new Vector3(1, 0, 1);
            
            // Sector range: floor minus one and ceiling plus one, clamped to the map. With size 8,
            // min.X 37 gives floor(4.6) - 1 = 3 and max.X 70 gives ceil(8.75) + 1 = 10, so sectors
            // 3 through 10 inclusive.
            int minX = Math.Max(0, (int)Math.Floor(min.X / RegionSectorSize) - 1);
            int minZ = Math.Max(0, (int)Math.Floor(min.Z / RegionSectorSize) - 1);
            int maxX = Math.Min((int)Math.Ceiling(max.X / RegionSectorSize) + 1, DataManager.StaticWorldMap.Width);
            int maxZ = Math.Min((int)Math.Ceiling(max.Z / RegionSectorSize) + 1, DataManager.StaticWorldMap.Height);
            
            int sectorCount = 0;
            Dictionary<int, Sector> visibleSectors = new Dictionary<int, Sector>();
            for (int i = minZ; i <= maxZ; i++)
            {
                for (int j = minX; j <= maxX; j++)
                {
                    // Same key layout as GetSectorIdFromGridPosition: z in the high 16 bits, x in
                    // the low 16.
                    int iKey = i << 16 | j;
                    Sector t;
                    if (!m_Sectors.TryGetValue(iKey, out t))
                    {
                        // New sectors bind the active owner texture and report their cell events
                        // through this view.
                        t = new Sector(this, j, i);
                        t.UpdateOwnerMap(m_OwnerMap[m_ActiveOwnerMap]);
                        t.CellAdded += OnSectorCellAdded;
                        t.CellChanged += OnSectorCellChanged;
                        t.CellRemoved += OnSectorCellRemoved;
                        t.CellOwnerChanged += OnSectorCellOwnerChanged;

                        m_Sectors.Add(iKey, t);
                        sectorCount++;
                    }

                    visibleSectors.Add(iKey, t);
                }
            }
            
            // Diff against last frame, so the marker manager hears about each sector entering or
            // leaving the range exactly once.
            foreach (KeyValuePair<int, Sector> item in visibleSectors)
            {
                if (!m_VisibleSectors.ContainsKey(item.Key))
                {
                    m_MarkerManager.AddSector(item.Key);
                    m_VisibleSectors.Add(item.Key, item.Value);
                }
            }
            // Keys are copied because entries are removed from m_VisibleSectors inside the loop.
            List<int> visibleKeys = m_VisibleSectors.Keys.ToList();
            foreach (int visibleKey in visibleKeys)
            {
                if (!visibleSectors.ContainsKey(visibleKey))
                {
                    m_MarkerManager.RemoveSector(visibleKey);
                    m_VisibleSectors.Remove(visibleKey);
                }
            }
            int loadedSectors = 0;
            float probabilityWater = 0f;
            float probabilityForest = 0f;
            float probabilityBarren = 0f;
            foreach (Sector sector in m_VisibleSectors.Values)
            {
                // A sector either refreshes its real ground or, when that returns false, updates
                // its visible area instead.
                if (!sector.UpdateRealGround())
                {
                    sector.UpdateVisibleArea();
                }
                sector.OnNextFrame(_deltaTime);
                // Only ready sectors count toward loading and the water, forest and barren sums.
                if (sector.IsReady)
                {
                    loadedSectors++;
                    probabilityWater += sector.WaterFactor;
                    float[] landCoverFactor = sector.LandCoverFactor;
                    probabilityForest += landCoverFactor[14];
                    probabilityBarren += ((landCoverFactor[2] + landCoverFactor[3]) + landCoverFactor[4]);
                }
            }
            foreach (Cell globalCell in m_GlobalCells.Values)
            {
                globalCell.OnNextFrame(_deltaTime);
            }
            // True when every visible sector is ready, including when none are visible (0 == 0). A
            // pending SelectEntityOnGridPosition request is consumed here and applied only in
            // Select mode.
            if (loadedSectors == m_VisibleSectors.Count)
            {
                RegionViewParameter p = Parameter as RegionViewParameter;
                if (p != null && p.SelectEntityOnGridPosition)
                {
                    p.SelectEntityOnGridPosition = false;
                    if (ViewMode.Type == ViewModes.EModeType.Select)
                    {
                        SelectEntityOnGridPosition(p.FocusGridPosition);
                    }
                }
                if (ViewLoaded != null)
                {
                    ViewLoaded();
                }
            }
            // Averages over ready sectors; with none ready all three stay 0.
            if (loadedSectors > 0)
            {
                probabilityWater /= loadedSectors;
                probabilityForest /= loadedSectors;
                probabilityBarren /= loadedSectors;
            }
            if (Application.Instance.MusicHandler != null)
            {
                Application.Instance.MusicHandler.RegionParameters.Update(probabilityWater, probabilityForest, probabilityBarren);
            }
            
            // With removeBounds 0, the keep-alive box equals the visible sector range.
            int removeBounds = 0;
            int minXBounds = Math.Max(0, minX - removeBounds);
            int maxXBounds = Math.Min(maxX + removeBounds, DataManager.StaticWorldMap.Width);
            int minZBounds = Math.Max(0, minZ - removeBounds);
            int maxZBounds = Math.Min(maxZ + removeBounds, DataManager.StaticWorldMap.Height);
            List<int> removeSectors = new List<int>();
            foreach (KeyValuePair<int, Sector> sectorPair in m_Sectors)
            {
                int x = sectorPair.Key & 0xFFFF;
                int y = sectorPair.Key >> 16;
                
                // A sector survives when it is in view or in the focus target range. A kept sector
                // not updated this frame gets VisibleArea 0, so it is picked last for geometry.
                bool isSectorVisible = x >= minXBounds && x <= maxXBounds && y >= minZBounds && y <= maxZBounds;
                bool isSectorInSelectTarget = x >= m_TargetMinX && x <= m_TargetMaxX && y >= m_TargetMinY && y <= m_TargetMaxY;
              
                if (isSectorVisible || isSectorInSelectTarget)
                {
                    if (!sectorPair.Value.HasUpdatedThisFrame)
                    {
                        sectorPair.Value.VisibleArea = 0f;
                    }
                }
                else if (sectorPair.Value.Cleanup())
                {
                    removeSectors.Add(sectorPair.Key);
                }
            }
            foreach (int item in removeSectors)
            {
                Sector removedSector;
                if (m_Sectors.TryGetValue(item, out removedSector))
                {
                    removedSector.Dispose();
                    removedSector.CellAdded -= OnSectorCellAdded;
                    removedSector.CellChanged -= OnSectorCellChanged;
                    removedSector.CellRemoved -= OnSectorCellRemoved;
                    removedSector.CellOwnerChanged -= OnSectorCellOwnerChanged;
                    m_Sectors.Remove(item);
                }
            }
            
            UpdateGlobalCells();
            
            // Staged requests move into the shared list under the lock and mark it for re-sorting.
            if (m_NewGeometrySectorList.Count > 0)
            {
                lock(m_GeometrySectorList)
                {
                    m_GeometrySectorList.AddRange(m_NewGeometrySectorList);
                    m_GeometrySectorListUnsorted = true;
                }
                m_NewGeometrySectorList.Clear();
            }
            // Keeps at most 100 jobs queued or running. For example, 150 waiting sectors and 40
            // running jobs start 60 more; a job that finds no sector goes back to the pool.
            int minToStart = Math.Min(100, m_GeometrySectorList.Count);
            minToStart -= m_RunningJobs;
            for (int i = 0; i < minToStart; i++)
            {
                StartGroundGeometryJob();
            }
            
            UI.OnNextFrame(_deltaTime);
            m_MarkerManager.OnNextFrame(m_Timer.Delta);
            m_FlocController.OnNextFrame(m_Timer.Delta);
            m_ActionManager.OnNextFrame(m_Timer.Delta);
            
            // Remembered so the focus methods can copy the shape of the visible range around a
            // target.
            m_LastMaxX = maxX;
            m_LastMinX = minX;
            m_LastMaxZ = maxZ;
            m_LastMinZ = minZ;
            m_LastCenterX = (int)center.X / RegionSectorSize;
            m_LastCenterZ = (int)center.Z / RegionSectorSize;
            // Owner data changed: upload the CPU copy into the other texture and make it active.
            // Freed slots return to the usable list, and every sector is pointed at the new
            // texture.
            if (m_UpdateOwnerMap)
            {
                m_ActiveOwnerMap = ((m_ActiveOwnerMap + 1) % m_OwnerMap.Length);
                Scene.Device.DirectContext.UpdateResource(m_OwnerMap[m_ActiveOwnerMap], 0, m_OwnerValues.Length * 4, m_OwnerValues);
                m_UpdateOwnerMap = false;
                m_UseableSlots.AddRange(m_FreeSlots);
                m_FreeSlots.Clear();
                foreach (Sector ownerSector in m_Sectors.Values)
                {
                    ownerSector.UpdateOwnerMap(m_OwnerMap[m_ActiveOwnerMap]);
                }
            }
            
            // The view mode updates last, after sectors and managers.
            ViewMode.Update(_deltaTime);
        }
        
        /// <summary>
        /// Mark and sweep. Every current global id starts as a removal candidate, and
        /// UpdatePersonalCell strikes each id it sees. Whatever remains is removed, reported to
        /// listeners and disposed.
        /// </summary>
        private void UpdateGlobalCells()
        {
            HashSet<long> removeIds = new HashSet<long>();
            foreach (long key in m_GlobalCells.Keys)
            {
                removeIds.Add(key);
            }
            
            IPlayer player = DataManager.OwnPlayer;
            
            // Special camps are always synced; FTUE personal camps and the blocker only when the
            // player has FTUE data.
            UpdateSpecialCamps(removeIds, player.AllSpecialCamps);
            
            IPlayerFTUE ftue = player.FTUE;
            if(ftue != null)
            {
                UpdateSpecialCamps(removeIds, ftue.AllPersonalCamps);
                UpdatePersonalBlocker(removeIds, player, ftue);
            }
            
            foreach (long id in removeIds)
            {
                Cell cell;
                if (m_GlobalCells.TryGetValue(id, out cell))
                {
                    m_GlobalCells.Remove(id);
                    OnGlobalCellRemoved(cell);
                    cell.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Adds one blocker cell while FTUE is incomplete, at the BlockCoord index the current
        /// phase names. Index 0 and out-of-range indexes add none, so an earlier blocker is swept
        /// away.
        /// </summary>
        private void UpdatePersonalBlocker(HashSet<long> removeIds, IPlayer player, IPlayerFTUE ftui)
        {
            if (ftui.BlockCoord != null)
            {
                GameStaticData.EFTUEProgress progress = (GameStaticData.EFTUEProgress) player.FTUEProgress;
                if (progress < GameStaticData.EFTUEProgress.FTUEComplete)
                {
                    GameStaticData.MDFTUEPhaseData dataPhases = GameStaticData.MDMain.Instance.FTUE.Phases.GetByKey(progress);
                    if (dataPhases != null)
                    {
                        int idxBlock = dataPhases.ShowBlockerIndex;
                        
                        if (idxBlock > 0 && idxBlock < ftui.BlockCoord.Length)
                        {
                            // The blocker id sets the top four bits and places the index from bit
                            // 56 on top of the player id. The player id is also passed as the
                            // second id.
                            long idBlocker = player.PlayerId | unchecked((long)0xF000000000000000UL) | (long)idxBlock << 56;
                            
                            UpdatePersonalCell(removeIds, idBlocker, RegionMapSector.ElementType.Blocker, 1u, player.PlayerId, (uint)ftui.BlockCoord[idxBlock]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Item and boss camps among the global cells rescale their icons to the current zoom.
        /// </summary>
        private void UpdateItemIconSizes()
        {
            foreach (KeyValuePair<long, Cell> item in m_GlobalCells)
            {
                if (item.Value.VisEntity != null && item.Value.VisEntity.Type == Frontend.View.Region.VisEntities.EEntityType.NPCCamp)
                {
                    VisNPCCamp npcCamp = (VisNPCCamp) item.Value.VisEntity;
                    bool isItemCamp = npcCamp.CampType == ENPCCampType.ItemCamp || npcCamp.CampType == ENPCCampType.BossCamp;
                    if (isItemCamp)
                    {
                        npcCamp.SetItemIconScaling(Camera.ZoomFactor);
                    }
                }
            }
        }

        /// <summary>
        /// Turns each special camp into a region element type and a packed state word. Every
        /// handled type sets bit 31. NPC camp types keep the level in the low bits, some with an
        /// extra marker bit (0x400, 0x800, 0x1000, 0x1400), and item types add the item id from bit
        /// 14. Ruin types keep a code in bits 0 to 3 and the level from bit 4. Unlisted types are
        /// skipped, so an existing cell with such an id is swept away.
        /// </summary>
        private void UpdateSpecialCamps(HashSet<long> removeIds, IEnumerable<GameState.ISpecialCamp> camps)
        {
            RegionMapSector.ElementType type;
            uint state;
            long secondId;
            foreach (GameState.ISpecialCamp npcCamp in camps)
            {
                // Only type 17 passes a second id, its spawn step; every other type passes 0.
                secondId = 0;
                
                switch (npcCamp.Type)
                {
                case 1:
                    type = RegionMapSector.ElementType.NPCCamp;
                    state = 0x80000000u | npcCamp.Level;
                    break;
                case 5:
                    type = RegionMapSector.ElementType.NPCCamp;
                    state = 0x80000400u | npcCamp.Level;
                    break;
                case 6:
                    type = RegionMapSector.ElementType.NPCCamp;
                    state = 0x80000800u | npcCamp.Level;
                    break;
                case 11:
                    type = RegionMapSector.ElementType.Ruin;
                    // Example: level 3 gives 0x80000004 | 0x30 = 0x80000034.
                    state = 0x80000004u | (uint)npcCamp.Level << 4;
                    break;
                case 14:
                    type = RegionMapSector.ElementType.Ruin;
                    state = 0x80000005u | (uint)npcCamp.Level << 4;
                    break;
                case 15:
                    type = RegionMapSector.ElementType.Ruin;
                    state = 0x80000006u | (uint)npcCamp.Level << 4;
                    break;
                case 17:
                    type = RegionMapSector.ElementType.NPCCamp;
                    // Example: item id 2 and level 5 give 0x80000000 | 0x8000 | 0x1000 | 5 =
                    // 0x80009005.
                    state = 0x80000000u | ((uint)npcCamp.IdMDItem << 14) | 0x1000u | npcCamp.Level;
                    secondId = (long)npcCamp.SpawnStep;
                    break;
                case 18:
                    type = RegionMapSector.ElementType.Ruin;
                    state = 0x80000007u | (uint)npcCamp.Level << 4;
                    break;
                case 19:
                    type = RegionMapSector.ElementType.NPCCamp;
                    state = 0x80000000u | ((uint)npcCamp.IdMDItem << 14) | 0x1400u | npcCamp.Level;
                    break;
                case 20:
                    type = RegionMapSector.ElementType.Ruin;
                    state = 0x80000008u | (uint)npcCamp.Level << 4;
                    break;
                default:
                    continue;
                }
                UpdatePersonalCell(removeIds, npcCamp.Id, type, state, secondId, npcCamp.Position);
            }
        }

        /// <summary>
        /// Creates, moves or updates one global cell; pos packs x in the high 16 bits and y in the
        /// low 16. A cell whose position changed is dropped and rebuilt. New cells are built only
        /// when their sector exists and has heights; otherwise the method returns and the next
        /// frame tries again.
        /// </summary>
        private void UpdatePersonalCell(HashSet<long> removeIds, long id, RegionMapSector.ElementType type, uint state, long secondId, uint pos)
        {
            Cell cell;

            // Example: pos 0x00140007 gives x 20 and y 7.
            int y = ((int)pos & 0xFFFF);
            int x = ((int)(pos >> 16));

            bool createCell = false;
            if (!m_GlobalCells.TryGetValue(id, out cell))
            {
                createCell = true;
            }
            else if (cell.PositionGrid.Y != y || cell.PositionGrid.X != x)
            {
                // Listeners see the old cell removed before it is disposed.
                m_GlobalCells.Remove(id);
                OnGlobalCellRemoved(cell);
                cell.Dispose();

                createCell = true;
            }
            if (createCell)
            {
                // Sector key for the field, in the same layout as the m_Sectors keys.
                int idSector = ((y / Sector.Size) << 16) | (x / Sector.Size);
                Sector sector;
                // The early return skips removeIds.Remove, but a cell that was never added or was
                // just removed leaves nothing behind to sweep.
                if (!m_Sectors.TryGetValue(idSector, out sector) || !sector.HasHeights)
                {
                    // Sector is outside of the current viewing range and can't compute the heights
                    return;
                }

                cell = new Cell(this, x, y, type, id, secondId, string.Empty, state, null, true, 0L, false);
                // Camps waiting for the radar are detached and given their reveal angle; other
                // camps play their spawn effect immediately.
                if (cell.VisEntity != null && cell.VisEntity.Type == EEntityType.NPCCamp)
                {
                    if (m_dPersonalItemCampsToSpawn.ContainsKey(id))
                    {
                        cell.VisEntity.Detach();
                        lock (m_dPersonalItemCampsToSpawn)
                        {
                            IntVector2 baseCoord = new IntVector2(m_OwnBase.Position);
                            // The angle is 2π minus atan2(dy, dx) seen from the own base, so it
                            // lies in [π, 3π). A camp straight along +x gives 2π and one along +y
                            // gives 1.5π ≈ 4.71. One along -y gives 2.5π ≈ 7.85, which only the
                            // final sweep value above 6.283 matches.
                            m_dPersonalItemCampsToSpawn[id] = 2 * Math.PI - Math.Atan2(cell.VisEntity.PositionGrid.Y - baseCoord.Y, cell.VisEntity.PositionGrid.X - baseCoord.X);
                        }
                    }
                    else
                    {
                        (cell.VisEntity as VisNPCCamp).PlaySpawnEffect();
                    }
                }
                // Added before listeners are told, so handlers already find the cell in
                // GlobalCells.
                m_GlobalCells.Add(id, cell);
                OnGlobalCellAdded(cell, true);
            }
            else
            {
                // If the cell accepts the data as an update, it changes in place and
                // OnGlobalCellChanged fires only when Update reports a change. Otherwise listeners
                // get a remove followed by an add for the same cell object.
                if (cell.IsUpdate(this, type, id, secondId, string.Empty, state, null, false, 0L))
                {
                    if (cell.Update(this, type, id, secondId, string.Empty, state, null, false, 0L))
                    {
                        OnGlobalCellChanged(cell);
                    }
                }
                else
                {
                    OnGlobalCellRemoved(cell);
                    cell.Update(this, type, id, 0, string.Empty, state, null, false, 0L);
                    OnGlobalCellAdded(cell, false);
                }
            }
            // The id survives this frame's sweep.
            removeIds.Remove(id);
        }

        /// <summary>
        /// Support markers are refreshed only while the region view is the current view.
        /// </summary>
        private void OnViewChanged(object sender, EventArgs e)
        {
            if (Application.Instance.CurrentViewType == EViewType.Region)
            {
                UpdateSupportMarkerPositions();
            }
        }
        
        /// <summary>
        /// Plays a spawn effect once per global NPC camp id; the ids are remembered until FullClean
        /// clears the list.
        /// </summary>
        public void HighlightPersonalCampsOnce()
        {
            foreach (KeyValuePair<long, Cell> global in m_GlobalCells)
            {
                if (global.Value.VisEntity != null && global.Value.VisEntity is VisNPCCamp && !m_aHighlightedPersonalCamps.Contains(global.Key))
                {
                    AddViewEffect(new SpawnEffect(this, global.Value.VisEntity, GameStaticData.MDMain.Instance.Region.Effects.SpawnEffect), 0.0f);
                    m_aHighlightedPersonalCamps.Add(global.Key);
                }
            }
        }
        
        /// <summary>
        /// Flies the camera to the own main base and starts the radar sweep when the flight ends.
        /// If the base's sector is not loaded, the view is switched there first and the sweep waits
        /// for the next Activate via m_bShowRadarAfterActivate. Otherwise the focus driver's
        /// Disposed event starts the sweep through OnCameraDriverFocusPositionDisposedForRadar.
        /// </summary>
        public void PlayItemScanEffect()
        {
            // With Version.UseOldVersion set, PlayItemScanEffectLegacy runs instead; it leaves the
            // selection as it is.
            if (Version.UseOldVersion)
            {
                PlayItemScanEffectLegacy();
                return;
            }
            if(DataManager.OwnPlayer != null)
            {
                uint mainBasePosition = DataManager.OwnPlayer.GetMainBase().Position;
                
                float duration = 0.6f;
                SelectedEntity = null;
                IntVector2 mainBaseCoordinates = new IntVector2(mainBasePosition);
                
                int mainBaseSector = GetSectorIdFromGridPosition(mainBaseCoordinates);
                bool showRadarAfter = false;
                if(!m_Sectors.ContainsKey(mainBaseSector))
                {
                    // The sector check comes first, because after the switch the flight time is
                    // measured from the current screen centre to the base.
                    Application.Instance.SwitchToView(EViewType.Region, new RegionViewParameter(mainBaseCoordinates, true), null, null);
                    
                    Vector3 basePositionWorld = ConvertGridPositionToWorldPosition(mainBaseCoordinates);
                    
                    Vector3 posTop = GetWorldPositionFromRay(GetScreenToWorldRay(Application.Instance.ViewportWidth / 2f, Application.Instance.ViewportHeight / 2f, false), basePositionWorld.Y);
                    
                    // Flight time is the distance divided by 5 * 10 = 50; e.g. 500 world units
                    // give 10.
                    duration = Vector3.Distance(basePositionWorld, posTop) / (GridResolution.X * 10);
                    
                    UI.ClearGuideUIDistanceMarkers();
                    AchievementController.Instance.UpdateCurrentAchievement(true);

                    showRadarAfter = true;
                }
                
                VisCameraDriverQueue drivers = new VisCameraDriverQueue();
                // A driver replaced here without firing Disposed leaves no radar hook behind,
                // since the hook is added only below.
                m_CameraDriverFocusPosition = new VisCameraDriverFocusPositionRegion(mainBaseCoordinates, duration);
                if(showRadarAfter)
                {
                    m_bShowRadarAfterActivate = true;
                }
                else
                {
                    m_CameraDriverFocusPosition.Disposed += OnCameraDriverFocusPositionDisposedForRadar;
                }
                
                // The zoom driver comes first and then the focus flight, both queued as one
                // driver.
                drivers.AddCameraDriver(new VisCameraDriverZoom(0.4f, 0.4f));
                drivers.AddCameraDriver(m_CameraDriverFocusPosition);
                Camera.AddDriver(drivers, float.MinValue);
            }
        }
        
        /// <summary>
        /// Same flow as PlayItemScanEffect, except that the current selection is not cleared.
        /// </summary>
        public void PlayItemScanEffectLegacy()
        {
            if(DataManager.OwnPlayer != null)
            {
                uint mainBasePosition = DataManager.OwnPlayer.GetMainBase().Position;
                
                float duration = 0.6f;
                IntVector2 mainBaseCoordinates = new IntVector2(mainBasePosition);
                
                int mainBaseSector = GetSectorIdFromGridPosition(mainBaseCoordinates);
                bool showRadarAfter = false;
                if(!m_Sectors.ContainsKey(mainBaseSector))
                {
                    Application.Instance.SwitchToView(EViewType.Region, new RegionViewParameter(mainBaseCoordinates, true), null, null);
                    
                    Vector3 basePositionWorld = ConvertGridPositionToWorldPosition(mainBaseCoordinates);
                    
                    Vector3 posTop = GetWorldPositionFromRay(GetScreenToWorldRay(Application.Instance.ViewportWidth / 2f, Application.Instance.ViewportHeight / 2f, false), basePositionWorld.Y);
                    
                    duration = Vector3.Distance(basePositionWorld, posTop) / (GridResolution.X * 10);
                    
                    UI.ClearGuideUIDistanceMarkers();
                    AchievementController.Instance.UpdateCurrentAchievement(true);

                    showRadarAfter = true;
                }
                
                VisCameraDriverQueue drivers = new VisCameraDriverQueue();
                m_CameraDriverFocusPosition = new VisCameraDriverFocusPositionRegion(mainBaseCoordinates, duration);
                if(showRadarAfter)
                {
                    m_bShowRadarAfterActivate = true;
                }
                else
                {
                    m_CameraDriverFocusPosition.Disposed += OnCameraDriverFocusPositionDisposedForRadar;
                }
                
                drivers.AddCameraDriver(new VisCameraDriverZoom(0.4f, 0.4f));
                drivers.AddCameraDriver(m_CameraDriverFocusPosition);
                Camera.AddDriver(drivers, float.MinValue);
            }
        }
        
        /// <summary>
        /// Registers camp ids for the radar reveal with angle -1 until UpdatePersonalCell computes
        /// the real angle. Dictionary.Add throws for an id that is already pending.
        /// </summary>
        public void OnGetItemCampIds(long[] _aIds)
        {
            lock(m_dPersonalItemCampsToSpawn)
            {
                foreach(long iId in _aIds)
                {
                    m_dPersonalItemCampsToSpawn.Add(iId, -1);
                }
            }
        }

        /// <summary>
        /// Work item for one sector's ground mesh: mapped vertex and index buffers to write into,
        /// and the generator's result.
        /// </summary>
        internal class GroundGeometryJob
        {
            public IBuffer m_VertexBuffer;
            public IMappedBuffer m_MappedVertexBuffer;
            public IBuffer m_IndexBuffer;
            public IMappedBuffer m_MappedIndexBuffer;
            
            public TerrainGeneratorNew.SectorGeometryInfo m_Result;
        }
        
        /// <summary>
        /// Takes a pooled job if one exists. Otherwise it builds a job from cached or new buffers
        /// and maps both with WriteDiscard.
        /// </summary>
        private void StartGroundGeometryJob()
        {
            GroundGeometryJob job = null;
            lock(m_UnusedJobs)
            {
                // Locked because GenerateGroundGeometry returns unused jobs from job threads.
                if(m_UnusedJobs.Count > 0)
                {
                    job = m_UnusedJobs.Dequeue();
                }
            }
            
            if(job == null)
            {
                job = new GroundGeometryJob();
                
                if(m_GroundVertexBufferCache.Count > 0) 
                {
                    job.m_VertexBuffer = m_GroundVertexBufferCache.Dequeue();
                }
                else
                {
                    var desc = new BufferDescription();
                    desc.ByteWidth = 200 * 1024;
                    desc.BindFlags = Bind.VertexBuffer;
                    desc.Usage = Usage.Default;
                    desc.MiscFlags = ResourceMisc.AutoReset;
                    job.m_VertexBuffer = Scene.Device.CreateBuffer(desc);
                    job.m_VertexBuffer.SetDataSiganture(m_TerrainGenerator.VertexDataSignature);
                }
                
                if(m_GroundIndexBufferCache.Count > 0) 
                {
                    job.m_IndexBuffer = m_GroundIndexBufferCache.Dequeue();
                }
                else
                {
                    var desc = new BufferDescription();
                    desc.ByteWidth   = 34000;
                    desc.BindFlags   = Bind.IndexBuffer;
                    desc.Usage       = Usage.Default;
                    desc.MiscFlags   = ResourceMisc.AutoReset;
                    job.m_IndexBuffer = Scene.Device.CreateBuffer(desc);
                    job.m_IndexBuffer.SetDataSiganture(m_TerrainGenerator.IndexDataSignature);
                }
                
                // Only new jobs are mapped here; pooled jobs still hold the mappings from when
                // they were built.
                job.m_MappedIndexBuffer  = Scene.Device.DirectContext.MapBuffer(job.m_IndexBuffer,  SyraLin.Display.MapMode.WriteDiscard, 0, 0);
                job.m_MappedVertexBuffer = Scene.Device.DirectContext.MapBuffer(job.m_VertexBuffer, SyraLin.Display.MapMode.WriteDiscard, 0, 0);
            }

            // The counter is raised before queuing, so the job's own decrement can never run
            // first.
            System.Threading.Interlocked.Increment(ref m_RunningJobs);
            // The job picks its sector from m_GeometrySectorList when it runs, not when it is
            // queued.
            SyraLin.Job.Manager.AddJob(this.GenerateGroundGeometry, job);
        }
        
        /// <summary>
        /// Main thread only; OnNextFrame passes the request on to job threads under the lock.
        /// </summary>
        internal void RequestSectorGeometry(Sector sector)
        {
            m_NewGeometrySectorList.Add(sector);
        }
        
        /// <summary>
        /// Passes the UI tick to visible sectors, global cells, UI, markers, the current mode and
        /// the premium shop.
        /// </summary>
        public override void OnUIUpdateTick()
        {
            base.OnUIUpdateTick();
            foreach (Sector sector in m_VisibleSectors.Values)
            {
                sector.OnUIUpdateTick();
            }
            foreach (Cell cell in m_GlobalCells.Values)
            {
                cell.OnUIUpdateTick();
            }
            this.UI.OnUIUpdateTick();
            m_MarkerManager.OnUIUpdateTick();
            this.ViewMode.UpdateTick();
            Application.Instance.ClientPremiumCurrencyShop.OnRegionViewUIUpdateTick();
        }

        public void CenterViewOnGridPosition(IntVector2 _gridPosition)
        {
            CenterViewOnGridPosition(_gridPosition.X, _gridPosition.Y);
        }
        
        /// <summary>
        /// Raw owner id: the top four bits hold the owner kind and the rest the id, as decoded in
        /// GetColorForOwner.
        /// </summary>
        public long GetOwnerRawIdFromGridposition(IntVector2 _gridPosition)
        {
            return DataManager.OwnerMap.GetOwner(_gridPosition.X, _gridPosition.Y, 0);
        }
        
        /// <summary>
        /// True when the field belongs to the own player (kind 1) or the own alliance (kind 2).
        /// Example: 0x2000000000000007 is kind 2 with id 7, true only if AllianceId is 7.
        /// </summary>
        public bool IsAllianceTerritory(IntVector2 _gridPos)
        {
            bool isAlliance = false;
            long ownerId = GetOwnerRawIdFromGridposition(_gridPos);
            long ownerIdMasked = ownerId & 0x0FFFFFFFFFFFFFFFL;
            long ownerEnumMasked = ownerId >> 60;
            if (ownerEnumMasked >= 1L && ownerEnumMasked <= 2L)
            {
                switch ((int)(ownerEnumMasked - 1L))
                {
                    case 0:
                        isAlliance = ownerIdMasked == DataManager.OwnPlayer.PlayerId;
                        break;
                    case 1:
                        isAlliance = ownerIdMasked == DataManager.OwnPlayer.AllianceId;
                        break;
                    default:
                        isAlliance = false;
                        break;
                }
            }
            else
            {
                isAlliance = false;
            }
            return isAlliance;
        }
        
        /// <summary>
        /// Alliance id for kind 2 owners; 0 for player owners and everything else.
        /// </summary>
        public long GetAllianceIdAtGridPos(IntVector2 _gridPos)
        {
            long ownerId = GetOwnerRawIdFromGridposition(_gridPos);
            long ownerIdMasked = ownerId & 0x0FFFFFFFFFFFFFFFL;
            long ownerEnumMasked = ownerId >> 60;
            if (ownerEnumMasked >= 1L && ownerEnumMasked <= 2L)
            {
                switch ((int)(ownerEnumMasked - 1L))
                {
                    case 0:
                        return 0L;
                    case 1:
                        return ownerIdMasked;
                    default:
                    	return 0L;
                }
            }
            return 0L;
        }
        
        public VisEntity[] GetNeighboringEntitiesFromGridPosition(IntVector2 _gridPosition)
        {
            VisEntity[] neighbors = new VisEntity[8];
            for (int index = 0; index < m_DirectNeighborPositions.Length; index++)
            {
                IntVector2 direction = m_DirectNeighborPositions[index];
                neighbors[index] = GetVisEntityAtGridPosition(_gridPosition + direction);
            }
            return neighbors;
        }
        
        /// <summary>
        /// Scans the square of side 2 * ceil(d) + 1 and keeps fields within d of the centre; d 1.5
        /// checks 5 × 5 = 25 fields. There is one entry per field, repeated owner ids included.
        /// </summary>
        public long[] GetOwnerRawIdsAroundPosition(IntVector2 _gridPosition, double _distance)
        {
            List<long> ownerIds = new List<long>();
            int roundedDistance = (int)Math.Ceiling(_distance);
            for (int x = -roundedDistance; x <= roundedDistance; x++)
            {
                for (int y = -roundedDistance; y <= roundedDistance; y++)
                {
                    IntVector2 positionGrid = (_gridPosition + new IntVector2(x, y));
                    double distance = IntVector2.GetDistance(_gridPosition, positionGrid);
                    if(distance <= _distance)
                    {
                        ownerIds.Add(GetOwnerRawIdFromGridposition(positionGrid));
                    }
                }
            }
            return ownerIds.ToArray();
        }
        
        /// <summary>
        /// Asks Application.Instance.RegionView for the owners and returns true at the first field
        /// owned by the player or the player's alliance.
        /// </summary>
        public bool OwnedTerritoryAroundPosition(IntVector2 _gridPosition, double _distance, IPlayer _player)
        {
            long[] ownerIdsInRange = Application.Instance.RegionView.GetOwnerRawIdsAroundPosition(_gridPosition, _distance);
            
            foreach (long ownerIdInRange in ownerIdsInRange)
            {
                long ownerIdInRangeMasked = ownerIdInRange & 0x0FFFFFFFFFFFFFFFL;
                if (ownerIdInRange >> 60 == 1L)
                {
                    if (ownerIdInRangeMasked != _player.PlayerId)
                    {
                        continue;
                    }
                    return true;
                }
                else if (ownerIdInRange >> 60 == 2L && ownerIdInRangeMasked == _player.AllianceId)
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Checks if a player has territory within _iAdditionalRange grids of the given coordinates.
        /// </summary>
        /// <param name="_iPlayerId">player id</param>
        /// <param name="_targetCoord">grid position</param>
        /// <param name="_iAdditionalRange">additional tiles range, to the outer territory find range.</param>
        /// <returns></returns>
        public bool IsOwnTerritoryInRange(long _iPlayerId, long _iAllianceId, IntVector2 _targetCoord, int _iAdditionalRange)
        {
            // Walks fields around the target out to the configured attack territory range plus the
            // extra range, skipping newbie fields. It ends with true at the first field that is
            // own or own-alliance territory (IsAllianceTerritory), or whose raw owner value equals
            // _iPlayerId.
            bool isOwnTerritoryInRange = false;
            var searchedPositions = RadialSearch.GetSortedPositions(DataManager.World.WorldConfig.PlayerAttackTerritoryCheckRange + _iAdditionalRange, _targetCoord);
            
            foreach (var c in searchedPositions)
            {
                if (IsNewbieField(c))
                {
                    continue;
                }

                long enumMasked = GetOwnerRawIdFromGridposition(c);

                if (IsAllianceTerritory(c))
                {
                    isOwnTerritoryInRange = true;
                    break;
                }
                
                //Player check
                if (_iPlayerId == enumMasked)
                {
                    isOwnTerritoryInRange = true;
                    break;
                }
            }
            
            return isOwnTerritoryInRange;
        }
        
        /// <summary>
        /// Owner kind 5 marks newbie area fields.
        /// </summary>
        public bool IsNewbieField(IntVector2 _gridPosition)
        {
            long ownerId = GetOwnerRawIdFromGridposition(_gridPosition);
            return ownerId >> 60 == 5L;
        }
        
        /// <summary>
        /// Integer division by the sector size; grid (19, 42) lies in sector (2, 5).
        /// </summary>
        public IntVector2 GetSectorCoordinateFromGridPosition(IntVector2 _gridPosition)
        {
            return new IntVector2(_gridPosition.X / RegionSectorSize, _gridPosition.Y / RegionSectorSize);
        }
        
        public int GetSectorIdFromGridPosition(IntVector2 _gridPosition)
        {
            IntVector2 sectorCoordinate = GetSectorCoordinateFromGridPosition(_gridPosition);
            return sectorCoordinate.Y << 16 | sectorCoordinate.X;
        }
        
        /// <summary>
        /// Sector cells are checked first, then the global cells by linear search.
        /// </summary>
        public VisEntity GetVisEntityAtGridPosition(IntVector2 _coord)
        {
            var cell = GetCellAtGridPosition(_coord);
            if (cell == null)
            {
                cell = GetGlobalCellAtGridPosition(_coord);
            }
            return (cell != null) ? cell.VisEntity : null;
        }
        
        public Vector3 ConvertGridPositionToWorldPosition(IntVector2 _positionGrid)
        {
            return ConvertGridPositionToWorldPosition(_positionGrid.X, _positionGrid.Y);
        }
        
		/// <summary>
		/// Field centre in world space: grid × (5, 3, 5) plus GridResolutionHalf2D, with Y from
		/// GetTerrainLevel. Grid (10, 20) starts from (50, 0, 100) before the half-field offset.
		/// </summary>
		public Vector3 ConvertGridPositionToWorldPosition(int _iX, int _iY)
		{
		    Vector3 positionWorld = new Vector3(_iX, 0f, _iY) * GridResolution + GridResolutionHalf2D;
		    positionWorld.Y = GetTerrainLevel(_iX, _iY);
		    return positionWorld;
		}
        
        /// <summary>
        /// Linear scan that returns the first global cell at the position, or null.
        /// </summary>
        public Cell GetGlobalCellAtGridPosition(IntVector2 _coord)
        {
            foreach (KeyValuePair<long, Cell> pair in m_GlobalCells)
            {
                if (pair.Value.PositionGrid == _coord)
                {
                    return pair.Value;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Cell index within a sector is relX + relY × size. Grid (19, 42) gives sector (2, 5),
        /// relative (3, 2) and index 3 + 16 = 19. Returns null when the sector is not loaded; a
        /// loaded sector may also hold null.
        /// </summary>
        public Cell GetCellAtGridPosition(IntVector2 _coord)
        {
            IntVector2 sectorCoord = GetSectorCoordinateFromGridPosition(_coord);
            int iSectorId = sectorCoord.Y << 16 | sectorCoord.X;

            Sector sectorToGet;
            if (m_Sectors.TryGetValue(iSectorId, out sectorToGet))
            {
                IntVector2 relativeToSectorCoord = new IntVector2(_coord.X - sectorCoord.X * RegionSectorSize, _coord.Y - sectorCoord.Y * RegionSectorSize);
                int cellId = relativeToSectorCoord.X + relativeToSectorCoord.Y * RegionSectorSize;
                
                return sectorToGet.Cells[cellId];
            }
            return null;
        }

        /// <summary>
        /// Linear search through every visible sector's cell array.
        /// </summary>
        public bool IsCellInVisibleSector(Cell _cell)
        {
            foreach (Sector item in m_VisibleSectors.Values)
            {
                if (item.Cells.Contains(_cell))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the highlight from the old entity (unless disposed) to the new one, plays a
        /// selection sound, and clears guide distance markers when nothing is selected.
        /// </summary>
        private void OnSelectedEntityChanged(VisEntity oldEntity, VisEntity newEntity)
        {
            if (oldEntity != null && !oldEntity.IsDisposed)
            {
                oldEntity.HasHighlight = false;
            }
            
            if (newEntity != null)
            {
                newEntity.HasHighlight = true;
            }
            
            PlayEntitySelectionSound(newEntity);
            
            if(newEntity == null)
            {
                UI.ClearGuideUIDistanceMarkers();
            }
        }
        
        private void SelectEntityOnGridPosition(IntVector2 _gridPosition)
        {
            VisEntity visEntityAtGridPosition = GetVisEntityAtGridPosition(_gridPosition);
            if (visEntityAtGridPosition != null)
            {
                SelectedEntity = visEntityAtGridPosition;
            }
        }
        
        /// <summary>
        /// Chooses the sound by entity type, and for NPC camps by camp type. Types not listed fall
        /// through to ui_building_select_other.
        /// </summary>
        private void PlayEntitySelectionSound(VisEntity _selectedEntity)
        {
            if (_selectedEntity == null)
            {
                return;
            }
            switch (_selectedEntity.Type)
            {
                case EEntityType.Base:
                    Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_large_buildings, null, null, null);
                    return;
                case EEntityType.Fort:
                case EEntityType.Outpost:
                case EEntityType.SuperWeaponNukeSide:
                    Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_military, null, null, null);
                    return;
                case EEntityType.NPCCamp:
                {
                    VisNPCCamp visNPCCamp = (VisNPCCamp)_selectedEntity;
                    switch (visNPCCamp.CampType)
                    {
                        case ENPCCampType.GrindCamp:
                            Application.Instance.PlaySoundOnce(AudioEvents.ui_resource_collect_metal, null, null, null);
                            return;
                        case ENPCCampType.SpeedupCamp:
                            Application.Instance.PlaySoundOnce(AudioEvents.ui_resource_collect_fuel, null, null, null);
                            return;
                        case ENPCCampType.ProgressCamp:
                            Application.Instance.PlaySoundOnce(AudioEvents.ui_resource_collect_energy, null, null, null);
                            return;
                        case ENPCCampType.CounterAttackCamp:
                        case ENPCCampType.ItemCamp:
                        case ENPCCampType.BossCamp:
                            Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_military, null, null, null);
                            return;
                        default:
                            Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_economy, null, null, null);
                            return;
                    }
                }
                case EEntityType.POI:
                    Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_environment, null, null, null);
                    return;
            }
            Application.Instance.PlaySoundOnce(AudioEvents.ui_building_select_other, null, null, null);
        }
        
        /// <summary>
        /// Player data changed: support markers and the main window are refreshed, then every
        /// visibility control is recomputed for the current zoom and FTUE progress.
        /// </summary>
        private void OnPlayerChanged(ChangeReason reason)
        {
            UpdateSupportMarkerPositions();
            Application.Instance.MainUI.UpdateMainWindow();

            GameStaticData.EFTUEProgress progress = (GameStaticData.EFTUEProgress) Data.DataManager.OwnPlayer.FTUEProgress;
            float zoomFactor = this.Camera.ZoomFactor;
            for (int i = 0; i < m_VisibilityControl.Length; i++)
            {
                if (m_VisibilityControl[i] != null)
                {
                    m_VisibilityControl[i].Update(zoomFactor, progress);
                }
            }
        }

        /// <summary>
        /// Shows the warning while the last incoming launch is less than one second old. A launch
        /// at 1000 s warns at 1000.5 s but not at 1001 s, since 1001 &gt; 1001 is false.
        /// </summary>
        private void OnOwnBaseChanged(ChangeReason reason)
        {
            if (DataManager.GetSecondsForSteps(m_OwnBase.SuperWeaponLastIncomingLaunchedStep) + 1 > DataManager.GetCurrentServerStepAsSeconds())
            {
                Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("SuperWeaponIncomingWarning"), "CodeRed");
            }
        }

        private void OnCameraPositionChanged()
        {
            Application.Instance.MainUI.OnCameraPositionChanged();
            this.UI.OnCameraPositionChanged();
            SyraLin.Sound.Manager.Instance.UpdateListener(this.Camera);
            m_ActionManager.OnCameraMoved();
        }
        
        /// <summary>
        /// Central zoom reaction: UI, fog, flocking, visibility, selection, music, terrain tint and
        /// item icons all follow the new zoom factor.
        /// </summary>
        private void OnCameraZoomFactorChanged()
        {
            Application.Instance.MainUI.OnCameraZoomFactorChanged();
            this.UI.OnCameraZoomFactorChanged();
            
            // Fog runs linearly from FogParameterMin at zoom 0 to FogParameterMax at zoom 1.
            Vector2 fog = Vector2.Lerp(FogParameterMin, FogParameterMax, this.Camera.ZoomFactor);
            SetFogParameter(fog);
            
            float zoomFactor = this.Camera.ZoomFactor;
            
            if (m_FlocController != null)
            {
                // Flocking runs only at zoom 0.5 or more once FTUE is complete; the step is
                // skipped before InitUI creates the controller.
                m_FlocController.IsEnabled = (zoomFactor >= 0.5f && DataManager.OwnPlayer.FTUEProgress >= (int) GameStaticData.EFTUEProgress.FTUEComplete);
            }
            
            GameStaticData.EFTUEProgress progress = (GameStaticData.EFTUEProgress) Data.DataManager.OwnPlayer.FTUEProgress;
            for (int i = 0; i < m_VisibilityControl.Length; i++)
            {
                if (m_VisibilityControl[i] != null)
                {
                    m_VisibilityControl[i].Update(zoomFactor, progress);
                }
            }

            // A selection that stops being selectable at this zoom is dropped.
            if (SelectedEntity != null && !SelectedEntity.IsSelectable)
            {
                SelectedEntity = null;
            }
            if (Application.Instance.MusicHandler != null)
            {
                // Music receives the inverted zoom, 1 minus the factor.
                Application.Instance.MusicHandler.RegionParameters.CameraZoom = 1f - this.Camera.ZoomFactor;
            }

            GameStaticData.MDRegion regionData = GameStaticData.MDMain.Instance.Region;
            float tintFactorZoomStart = regionData.OwnerTintZoomStart;
            // Tint ramps from 0 at OwnerTintZoomStart to OwnerTintFactor at zoom 1. With start
            // 0.6, zoom 0.8 and factor 0.5 it is (0.2 / 0.4) × 0.5 = 0.25; a zoom below the start
            // clamps to 0.
            m_TerrainTintFactor = Math.Max(0f, (Camera.ZoomFactor - tintFactorZoomStart) * (1f / (1f - tintFactorZoomStart)) * regionData.OwnerTintFactor);
            foreach (Sector sector in m_Sectors.Values)
            {
                sector.UpdateTerrainTint();
            }
            
            UpdateItemIconSizes();
        }

        /// <summary>
        /// Finds the entity at the id's position and refreshes the level backdrop of forts and
        /// bases; other types are ignored.
        /// </summary>
        internal void OnVisEntitySupportChanged(long _iId)
        {
            uint idPos = DataManager.RegionMap.GetPositionForId(_iId);

            VisEntity entity = GetVisEntityAtGridPosition(new IntVector2(idPos));
            if (entity != null)
            {
                switch (entity.Type)
                {
                    case EEntityType.Fort:
                        (entity as VisFort).UpdateLevelBackdrop();
                        break;
                    case EEntityType.Base:
                        (entity as VisBase).UpdateLevelBackdrop();
                        break;
                }
            }
        }

        internal uint GetColorForOwner(long _iOwner)
        {
            bool dummy;
            return GetColorForOwner(_iOwner, out dummy);
        }

        /// <summary>
        /// Maps a raw owner id to a region colour. The kind is the id shifted right by 60. Because
        /// the shift is arithmetic, ids with bit 63 set give negative kinds and end with 0, as do
        /// kinds 6 and 7. Only the own player and own alliance set hasOwnerTint, and owner 0 or
        /// kind 0 gives 0.
        /// </summary>
        internal uint GetColorForOwner(long _iOwner, out bool hasOwnerTint)
        {
            uint result = 0;
            hasOwnerTint = false;
            if (_iOwner != 0)
            {
                long ownerIdMasked = _iOwner & 0x0FFFFFFFFFFFFFFFL;
                long ownerEnumMasked = _iOwner >> 60;
                if (ownerEnumMasked >= 0L && ownerEnumMasked <= 5L)
                {
                    switch ((int)ownerEnumMasked)
                    {
                        case 0:
                            result = 0;
                            break;
                        case 1:
                            if(ownerIdMasked == DataManager.OwnPlayer.PlayerId)
                            {
                                result = GameStaticData.MDMain.Instance.Colors.OwnPlayerColor;
                                hasOwnerTint = true;
                            }
                            else
                            {
                                result = GameStaticData.MDMain.Instance.Colors.OtherPlayerColor;
                            }
                            break;
                        case 2:
                            if(ownerIdMasked == DataManager.OwnPlayer.AllianceId)
                            {
                                result = GameStaticData.MDMain.Instance.Colors.OwnAllianceColor;
                                hasOwnerTint = true;
                            }
                            else
                            {
                                // Other alliances are coloured by the own alliance's recorded
                                // relation to them. No own alliance or no matching relation means
                                // None.
                                IAlliance ownAlliance = DataManager.World.GetAlliances(DataManager.OwnPlayer.AllianceId);

                                byte relationship = (byte)EAllianceRelation.None;

                                if (ownAlliance != null)
                                {
                                    foreach (IAllianceRelation allianceRelation in ownAlliance.AllRelations)
                                    {
                                        if (allianceRelation.OtherAllianceId == ownerIdMasked)
                                        {
                                            relationship = allianceRelation.Relation;
                                            break;
                                        }
                                    }
                                }

                                switch (relationship)
                                {
                                    case (byte)EAllianceRelation.None:
                                        result = GameStaticData.MDMain.Instance.Colors.OtherAllianceColor;
                                        break;
                                    case (byte)EAllianceRelation.Allied:
                                        result = GameStaticData.MDMain.Instance.Colors.AlliedAllianceColor;
                                        break;
                                    case (byte)EAllianceRelation.Enemy:
                                        result = GameStaticData.MDMain.Instance.Colors.EnemyAllianceColor;
                                        break;
                                    case (byte)EAllianceRelation.NAP:
                                        result = GameStaticData.MDMain.Instance.Colors.NAPAllianceColor;
                                        break;
                                    default:
                                        result = GameStaticData.MDMain.Instance.Colors.OtherAllianceColor;
                                        break;
                                }
                            }
                            break;
                        case 3:
                            result = GameStaticData.MDMain.Instance.Colors.NPCColor;
                            break;
                        case 4:
                            result = GameStaticData.MDMain.Instance.Colors.OutsidePlayAreaColor;
                            break;
                        case 5:
                            result = GameStaticData.MDMain.Instance.Colors.NewbieAreaColor;
                            break;
                    }
                    
                    
                }
            }
            return result;
        }
        
        /// <summary>
        /// Label text colours: alliance ids are checked against the own alliance and its relations,
        /// player ids only against the own player id.
        /// </summary>
        public uint GetTextColorForOwner(long _iID, bool _bIsAllianceId)
        {
            uint result = 0;
            if(_bIsAllianceId)
            {
                if (_iID == DataManager.OwnPlayer.AllianceId)
                {
                    result = GameStaticData.MDMain.Instance.Colors.OwnAllianceTextColor;
                }
                else
                {
                    IAlliance ownAlliance = DataManager.World.GetAlliances(DataManager.OwnPlayer.AllianceId);

                    byte relationship = (byte)EAllianceRelation.None;

                    if (ownAlliance != null)
                    {
                        foreach (IAllianceRelation allianceRelation in ownAlliance.AllRelations)
                        {
                            if (allianceRelation.OtherAllianceId == _iID)
                            {
                                relationship = allianceRelation.Relation;
                                break;
                            }
                        }
                    }

                    switch (relationship)
                    {
                        case (byte)EAllianceRelation.None:
                            result = GameStaticData.MDMain.Instance.Colors.OtherAllianceTextColor;
                            break;
                        case (byte)EAllianceRelation.Allied:
                            result = GameStaticData.MDMain.Instance.Colors.AlliedAllianceTextColor;
                            break;
                        case (byte)EAllianceRelation.Enemy:
                            result = GameStaticData.MDMain.Instance.Colors.EnemyAllianceTextColor;
                            break;
                        case (byte)EAllianceRelation.NAP:
                            result = GameStaticData.MDMain.Instance.Colors.NAPAllianceTextColor;
                            break;
                        default:
                            result = GameStaticData.MDMain.Instance.Colors.OtherAllianceTextColor;
                            break;
                    }
                }
            }
            else
            {  
                if (_iID == DataManager.OwnPlayer.PlayerId)
                {
                    result = GameStaticData.MDMain.Instance.Colors.OwnPlayerTextColor;
                }
                else
                {
                    result = GameStaticData.MDMain.Instance.Colors.OtherPlayerTextColor;
                }
            }
            return result;
        }

        /// <summary>
        /// Hands out the last usable slot and its texture coordinates. x, y and z are the centres
        /// of the slot's three columns, so slot 2 gives (6.5, 7.5, 8.5) / 1024. w is 1/65, and 65
        /// equals sectorArea + 1 for size 8. When no usable slot is left, freed slots are recycled
        /// and an upload is requested; if both lists are empty, indexing at -1 throws.
        /// </summary>
        internal int AllocSectorOwnerSlot(out Vector4 basePosition)
        {
            if (m_UseableSlots.Count == 0)
            {
                m_UpdateOwnerMap = true;
                m_UseableSlots.AddRange(m_FreeSlots);
                m_FreeSlots.Clear();
            }
            int slot = m_UseableSlots[m_UseableSlots.Count - 1];
            m_UseableSlots.RemoveAt(m_UseableSlots.Count - 1);
            basePosition = new Vector4(((slot * 3) + 0.5f) / 1024, ((slot * 3) + 1.5f) / 1024, ((slot * 3) + 2.5f) / 1024, 1f / 65.0f);
            return slot;
        }
        
        /// <summary>
        /// Returns a slot to the free list and resets its columns in the CPU copy to the initial
        /// pattern. No upload is requested here, so the texture changes with the next upload.
        /// </summary>
        internal void FreeSectorOwnerSlot(int slot)
        {
            m_FreeSlots.Add(slot);
            int width = 1024;
            int mapStep = slot * 3;
            int sectorArea = RegionSectorSize * RegionSectorSize;
            
            m_OwnerValues[mapStep + 0]         = 0;
            m_OwnerValues[mapStep + 1]         = 0;
            m_OwnerValues[mapStep + 2]         = 0;
            
            // Advances to the second header row; each step of width moves down one row.
            mapStep += width;
            m_OwnerValues[mapStep + 0]     = 0;
            m_OwnerValues[mapStep + 1]     = 0;
            m_OwnerValues[mapStep + 2]     = 0;
            
            mapStep += width;
            // Content rows, sectorArea × 2 of them, 128 for size 8, go back to (0xA07F7F7F, 0, 0).
            for(int i = 0; i < (sectorArea * 2); ++i)
            {
                m_OwnerValues[mapStep + 0]         = 0xA07F7F7F;
                m_OwnerValues[mapStep + 1]         = 0;
                m_OwnerValues[mapStep + 2]         = 0;
                mapStep += width;
            }
        }
        
        /// <summary>
        /// Copies a sector's owner data into its three columns, row by row, header rows included.
        /// values must hold 3 × (sectorArea + 1) × 2 entries, which is 390 for size 8. An upload is
        /// requested afterwards.
        /// </summary>
        internal void UpdateOwnerSlot(int slot, uint[] values)
        {
            int width = 1024;
            int mapStep = slot * 3;
            int sectorArea = RegionSectorSize * RegionSectorSize;
            int i = 0;
            
            for(int sectorPos = 0; sectorPos < (sectorArea + 1) * 2; ++sectorPos)
            {
                m_OwnerValues[mapStep + 0] = values[i++];
                m_OwnerValues[mapStep + 1] = values[i++];
                m_OwnerValues[mapStep + 2] = values[i++];
                mapStep += width;
            }
            m_UpdateOwnerMap = true;
        }
        
        /// <summary>
        /// Syncs support-reward markers to the player's reward keys. If key 0 is among them, the
        /// reward for key 0 is collected and the markers stay as they are for this call. Otherwise
        /// markers for vanished keys are removed, new non-zero keys get markers, and the key list
        /// is stored for the next diff.
        /// </summary>
        private void UpdateSupportMarkerPositions()
        {
            if (Version.UseOldVersion)
            {
                UpdateSupportMarkerPositionsLegacy();
                return;
            }
            if (DataManager.OwnPlayer != null)
            {
                if(DataManager.OwnPlayer.AllSupportRewardsKeys.Contains(0))
                {
                    UI.CollectSupportRewardMarkerController.CollectSingleReward(0);
                }
                else
                {
                    // Materialised before markers are removed, so the difference is computed once
                    // from the old list.
                    List<int> removePositions = m_SupportRewardMarkerPositions.Except(DataManager.OwnPlayer.AllSupportRewardsKeys).ToList();
                    foreach (Int32 rewardKey in removePositions)
                    {
                        IEnumerable<Marker> supportMarkers = m_MarkerManager.GetMarkerAtGirdPositionByType(new IntVector2(rewardKey), EMarkerType.SupportReward);
                        foreach (Marker removeMarker in supportMarkers)
                        {
                            m_MarkerManager.RemoveMarker(removeMarker);
                        }
                    }

                    IEnumerable<int> addPositions = DataManager.OwnPlayer.AllSupportRewardsKeys.Except(m_SupportRewardMarkerPositions);
                    foreach (Int32 rewardKey in addPositions)
                    {
                        if(rewardKey != 0)
                        {
                            m_MarkerManager.AddMarker(new SupportRewardMarker(this, new IntVector2(rewardKey)));
                        }
                    }

                    m_SupportRewardMarkerPositions = DataManager.OwnPlayer.AllSupportRewardsKeys.ToList();
                }
            }
        }
        
        /// <summary>
        /// Same sync without the special handling of key 0.
        /// </summary>
        private void UpdateSupportMarkerPositionsLegacy()
        {
            if (DataManager.OwnPlayer != null)
            {
                IEnumerable<int> removePositions = m_SupportRewardMarkerPositions.Except(DataManager.OwnPlayer.AllSupportRewardsKeys);
                foreach (Int32 rewardKey in removePositions)
                {
                    IEnumerable<Marker> supportMarkers = m_MarkerManager.GetMarkerAtGirdPositionByType(new IntVector2(rewardKey), EMarkerType.SupportReward);
                    foreach (Marker removeMarker in supportMarkers)
                    {
                        m_MarkerManager.RemoveMarker(removeMarker);
                    }
                }

                IEnumerable<int> addPositions = DataManager.OwnPlayer.AllSupportRewardsKeys.Except(m_SupportRewardMarkerPositions);
                foreach (Int32 rewardKey in addPositions)
                {
                    m_MarkerManager.AddMarker(new SupportRewardMarker(this, new IntVector2(rewardKey)));
                }

                m_SupportRewardMarkerPositions = DataManager.OwnPlayer.AllSupportRewardsKeys.ToList();
            }
        }
        
        /// <summary>
        /// Runs on a job thread. It takes the waiting sector with the largest VisibleArea, sorting
        /// ascending and taking the last item, but sorts only after new sectors were appended. With
        /// no sector left or a disposed one, the job returns to the pool; otherwise the sector
        /// builds its ground into the job's buffers.
        /// </summary>
        private void GenerateGroundGeometry(object o)
        {
            Sector sector = null;
            lock(m_GeometrySectorList)
            {
                if(m_GeometrySectorList.Count > 0)
                {
                    if(m_GeometrySectorListUnsorted)
                    {
                        m_GeometrySectorList.Sort((a, b) => { return a.VisibleArea.CompareTo(b.VisibleArea); });
                        m_GeometrySectorListUnsorted = false;
                    }
                    sector = m_GeometrySectorList[m_GeometrySectorList.Count - 1];
                    m_GeometrySectorList.RemoveAt(m_GeometrySectorList.Count - 1);
                }
            }
            if (sector == null || sector.IsDisposed)
            {
                lock(m_UnusedJobs)
                {
                    m_UnusedJobs.Enqueue((GroundGeometryJob)o);
                }
                System.Threading.Interlocked.Decrement(ref m_RunningJobs);
            }
            else
            {
                sector.CreateGround((GroundGeometryJob)o);
                System.Threading.Interlocked.Decrement(ref m_RunningJobs);
            }
        }

        public float GetTerrainLevel(IntVector2 _gridPosition)
        {
            return GetTerrainLevel(_gridPosition.X, _gridPosition.Y);
        }

        public float GetTerrainLevel(int _iX, int _iY)
        {
            // Outside the map the level is 0.
            if (_iX < 0 || _iY < 0 || _iX >= DataManager.StaticWorldMap.Width || _iY >= DataManager.StaticWorldMap.Height)
            {
                return 0;
            }
            int iSectorID = (_iY / Sector.Size << 16) | _iX / Sector.Size;
            Sector sector;
            if (m_Sectors.TryGetValue(iSectorID, out sector) && sector.HasHeights)
            {
                // A sector with heights gives its own height at the field's position within the
                // sector.
                return sector.GetHeight(_iX % Sector.Size, _iY % Sector.Size);
            }
            
            // Otherwise the static terrain layer times HeightStep; layer 50 gives 0.3.
            return DataManager.StaticWorldMap.GetTerrainLayer(_iX, _iY) * m_TerrainGenerator.HeightStep;
        }

        /// <summary>
        /// Orientation comes from the sector's heights; outside the map or without heights it is
        /// straight up, (0, 1, 0).
        /// </summary>
        public Vector3 GetTerrainOrientation(int _iX, int _iY)
        {
            if (_iX < 0 || _iY < 0 || _iX >= DataManager.StaticWorldMap.Width || _iY >= DataManager.StaticWorldMap.Height)
            {
                return new Vector3(0, 1, 0);
            }
            int iSectorID = (_iY / Sector.Size << 16) | _iX / Sector.Size;
            Sector sector;
            if (m_Sectors.TryGetValue(iSectorID, out sector) && sector.HasHeights)
            {
                return sector.GetOrientation(_iX % Sector.Size, _iY % Sector.Size);
            }
            return new Vector3(0, 1, 0);
        }

        /// <summary>
        /// Highest terrain level among the fields on the line; -1 if the line yields no fields.
        /// </summary>
        public float GetMaxHeightBetweenGridFields(IntVector2 _gridPositionStart, IntVector2 _gridPositionEnd)
        {
            List<IntVector2> gridLine = Frontend.ExtensionMethods.MathExtensionMethods.GetFieldsOnLine(_gridPositionStart, _gridPositionEnd);
            
            float fGridLevelMax = -1.0f;
            
            foreach (IntVector2 gridPosition in gridLine)
            {
                fGridLevelMax = Math.Max(fGridLevelMax, GetTerrainLevel(gridPosition));
            }
            
            return fGridLevelMax;
        }
        
        public bool IsWater(int _iX, int _iY)
        {
            return DataManager.StaticWorldMap.IsWater(_iX, _iY);
        }
        
        public bool IsPlayfield(int _iX, int _iY)
        {
            return DataManager.StaticWorldMap.IsPlayfield(_iX, _iY);
        }
        
        public override void CenterViewOnGridPosition(int _iX, int _iY)
        {
            if (this.Camera != null)
            {
                Vector3 worldPositionCenterMap = ConvertGridPositionToWorldPosition(_iX, _iY);
                
                CenterViewOnWorldPosition(worldPositionCenterMap);
            }
        }

        /// <summary>
        /// Finds the ground point under the screen centre at the target's height and shifts the
        /// camera horizontally by the difference, keeping its height and direction.
        /// </summary>
        public override void CenterViewOnWorldPosition(Vector3 _worldPosition)
        {
            if (this.Camera != null)
            {
                Vector2 screenCenter = new Vector2(Application.Instance.ViewportWidth / 2f, Application.Instance.ViewportHeight / 2f);
                var offset = GetWorldPositionFromRay(GetScreenToWorldRay(screenCenter, false), _worldPosition.Y).XZ - _worldPosition.XZ;
                this.Camera.Position -= offset.ToVector3X0Y();
            }
        }
        
        public void FocusGridPosition(uint _iCoord)
        {
            FocusGridPosition(new IntVector2(_iCoord));
        }
        
        public void FocusGridPosition(int _iCoord)
        {
            FocusGridPosition((uint) _iCoord);
        }
        
        /// <summary>
        /// Jumps without animation. It clears camera drivers, plays the focus highlight, centres
        /// the view, pre-creates sectors in the target range and selects whatever entity is there.
        /// </summary>
        private void FocusGridPositionInstant(IntVector2 _targetGridPosition)
        {
            Camera.ClearDrivers();
            Vector3 targetWorldPosition = ConvertGridPositionToWorldPosition(_targetGridPosition);
            VisEffect effect = new VisEffect(Scene, SoundScene, GameStaticData.MDMain.Instance.Region.Effects.FocusHighlight, targetWorldPosition, 1600);
            effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0f, 0f, null);
            effect.SchedulePhase(CRCs.Effect.PhasePerform, 2, 0f, 0f, null);
            effect.SchedulePhase(CRCs.Effect.PhaseImpact, 1, 0f, 0f, delegate (bool _bIsRollback)
            {
                effect.Dispose();
            });
            CenterViewOnGridPosition(_targetGridPosition);
            int minX = _targetGridPosition.X / RegionSectorSize;
            int minZ = _targetGridPosition.Y / RegionSectorSize;
            // The target range copies last frame's offsets from centre to edges. A last range of 3
            // to 10 around centre 6, with target sector 20, gives 17 to 24, clamped to the map.
            m_TargetMinX = Math.Max(0, minX + (m_LastMinX - m_LastCenterX));
            m_TargetMaxX = Math.Min(minX + (m_LastMaxX - m_LastCenterX), DataManager.StaticWorldMap.Width / RegionSectorSize);
            m_TargetMinY = Math.Max(0, minZ + (m_LastMinZ - m_LastCenterZ));
            m_TargetMaxY = Math.Min(minZ + (m_LastMaxZ - m_LastCenterZ), DataManager.StaticWorldMap.Height / RegionSectorSize);
            
            // Creating sectors now lets them start loading before OnNextFrame reaches them; the
            // target range also shields them from cleanup.
            for (int i = m_TargetMinY; i <= m_TargetMaxY; i++)
            {
                for (int j = m_TargetMinX; j <= m_TargetMaxX; j++)
                {
                    int key = i << 16 | j;
                    Sector v;
                    if (!m_Sectors.TryGetValue(key, out v))
                    {
                        v = new Sector(this, j, i);
                        v.UpdateOwnerMap(m_OwnerMap[m_ActiveOwnerMap]);
                        v.CellAdded += OnSectorCellAdded;
                        v.CellChanged += OnSectorCellChanged;
                        v.CellRemoved += OnSectorCellRemoved;
                        v.CellOwnerChanged += OnSectorCellOwnerChanged;

                        m_Sectors.Add(key, v);
                    }
                }
            }
            // Selects the entity at the target, or clears the selection when there is none.
            SelectedEntity = GetVisEntityAtGridPosition(_targetGridPosition);
        }

        /// <summary>
        /// Animated focus. It flies the camera to the target, protects and pre-creates the sectors
        /// around it, and selects the entity when the flight ends if requested.
        /// </summary>
        public override void FocusGridPosition(IntVector2 _targetGridPosition, bool _bSelectEntityOnGridPosition = true)
        {
            Camera.ClearDrivers();
            float duration = 1f;
            int iTargetSeconder = GetSectorIdFromGridPosition(_targetGridPosition);
            if (!m_Sectors.ContainsKey(iTargetSeconder))
            {
                // Target sector not loaded: the view is switched there and the flight time scaled
                // by distance; otherwise the flight takes 1.
                Application.Instance.SwitchToView(EViewType.Region, new RegionViewParameter(_targetGridPosition, _bSelectEntityOnGridPosition), null, null);
                
                Vector3 baseWorldPosition = ConvertGridPositionToWorldPosition(_targetGridPosition);
                Vector3 positionTop = GetWorldPositionFromRay(GetScreenToWorldRay(Application.Instance.ViewportWidth / 2f, Application.Instance.ViewportHeight / 2f, false), baseWorldPosition.Y);
                // Flight time is the distance divided by 50, as in PlayItemScanEffect.
                duration = Vector3.Distance(baseWorldPosition, positionTop) / (GridResolution.X * 10);
                
                UI.ClearGuideUIDistanceMarkers();
                AchievementController.Instance.UpdateCurrentAchievement(true);
            }
            m_CameraDriverFocusPosition = new VisCameraDriverFocusPositionRegion(_targetGridPosition, duration);
            if (_bSelectEntityOnGridPosition)
            {
                // Selection happens in OnCameraDriverFocusPositionDisposed, which also releases
                // the target range.
                m_CameraDriverFocusPosition.Disposed += OnCameraDriverFocusPositionDisposed;
            }
            Camera.AddDriver(m_CameraDriverFocusPosition, float.MinValue);
            int minX = _targetGridPosition.X / RegionSectorSize;
            int minZ = _targetGridPosition.Y / RegionSectorSize;
            m_TargetMinX = Math.Max(0, minX + (m_LastMinX - m_LastCenterX));
            m_TargetMaxX = Math.Min(minX + (m_LastMaxX - m_LastCenterX), DataManager.StaticWorldMap.Width / RegionSectorSize);
            m_TargetMinY = Math.Max(0, minZ + (m_LastMinZ - m_LastCenterZ));
            m_TargetMaxY = Math.Min(minZ + (m_LastMaxZ - m_LastCenterZ), DataManager.StaticWorldMap.Height / RegionSectorSize);
            
            for (int i = m_TargetMinY; i <= m_TargetMaxY; i++)
            {
                for (int j = m_TargetMinX; j <= m_TargetMaxX; j++)
                {
                    int key = i << 16 | j;
                    Sector v;
                    if (!m_Sectors.TryGetValue(key, out v))
                    {
                        v = new Sector(this, j, i);
                        v.UpdateOwnerMap(m_OwnerMap[m_ActiveOwnerMap]);
                        v.CellAdded += OnSectorCellAdded;
                        v.CellChanged += OnSectorCellChanged;
                        v.CellRemoved += OnSectorCellRemoved;
                        v.CellOwnerChanged += OnSectorCellOwnerChanged;

                        m_Sectors.Add(key, v);
                    }
                }
            }
        }
        
        /// <summary>
        /// Computes a camera centre and zoom that frame all the given positions. It needs at least
        /// two positions and returns false with zoom -1 otherwise, or when the required height
        /// falls outside the camera's limits.
        /// </summary>
        public bool CalculateCameraFocusForGridPositions(List<IntVector2> _lstGridPositions, out Vector3 _center, out float _zoom)
        {
            _center = Vector3.Zero;
            _zoom = -1f;

            if(_lstGridPositions.Count < 2)
            {
                return false;
            }

            List<Vector3> worldPositions = _lstGridPositions.Select(i => ConvertGridPositionToWorldPosition(i)).ToList();

            _center = Vector3.Zero;
            foreach (Vector3 pos in worldPositions)
            {
                _center += pos;
            }
            // The centre is the plain average of the world positions.
            _center /= (float)worldPositions.Count;

            Vector3 maxDistancePoint = Vector3.Zero;
            float maxDistanceToCenter = 0f;
            foreach (Vector3 point in worldPositions)
            {
                float distance = Vector3.Distance(_center, point);
                if (distance > maxDistanceToCenter)
                {
                    maxDistanceToCenter = distance;
                    maxDistancePoint = point;
                }
            }
            
            // Shifts a copy of the camera so the screen centre would land on the computed centre.
            Vector3 currentViewportCenter = GetWorldPositionFromRay(GetScreenToWorldRay(Application.Instance.ViewportWidth / 2f, Application.Instance.ViewportHeight / 2f, false), _center.Y);
            
            Vector3 offsetCurrentDesiredcenter = Vector3.Subtract(_center, currentViewportCenter);
            
            Vector3 startCameraPos = Camera.Position + offsetCurrentDesiredcenter;

            // The farthest point is projected onto the view axis from the shifted camera. Its
            // perpendicular distance must fit within half the field of view, so the required depth
            // is that distance divided by tan(FOV / 2).
            float distMaxPointCamPosOnCameraLookAt = Vector3.Dot(maxDistancePoint - startCameraPos, Camera.Direction);
            
            Vector3 posOnCameraLookAt = startCameraPos + Camera.Direction * distMaxPointCamPosOnCameraLookAt;

            float distPosOnLookAtMaxPoint = Vector3.Distance(posOnCameraLookAt, maxDistancePoint);
            distPosOnLookAtMaxPoint *= 1f;
            
            float distCamPosAndLookAt = distPosOnLookAtMaxPoint / (float)Math.Tan((double)Camera.FOV/2.0);
            
            // Moves back along the view direction by the difference between the required and the
            // current depth.
            Vector3 targetCameraPos = startCameraPos - Camera.Direction * (distCamPosAndLookAt - distMaxPointCamPosOnCameraLookAt);

            if(targetCameraPos.Y >= Camera.HeightMin && targetCameraPos.Y <= Camera.HeightMax)
            {
                // Zoom is the height's position between the limits; min 100, max 500 and height
                // 300 give 0.5.
                _zoom = (targetCameraPos.Y - Camera.HeightMin) / (Camera.HeightMax - Camera.HeightMin);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// End of an animated focus: selects at the target in Select mode, plays the highlight and
        /// releases the sector keep-alive range.
        /// </summary>
        private void OnCameraDriverFocusPositionDisposed()
        {
            m_CameraDriverFocusPosition.Disposed -= OnCameraDriverFocusPositionDisposed;
            IntVector2 selectionPosition = m_CameraDriverFocusPosition.TargetGridPosition;
            if (ViewMode.Type == ViewModes.EModeType.Select)
            {
                SelectEntityOnGridPosition(selectionPosition);
            }
            VisEffect effect = new VisEffect(Scene, SoundScene, GameStaticData.MDMain.Instance.Region.Effects.FocusHighlight, ConvertGridPositionToWorldPosition(selectionPosition), 1600);
            effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0f, 0f, null);
            effect.SchedulePhase(CRCs.Effect.PhasePerform, 2, 0f, 0f, null);
            effect.SchedulePhase(CRCs.Effect.PhaseImpact, 1, 0f, 0f, delegate (bool _bIsRollback)
            {
                effect.Dispose();
            });
            m_TargetMinX = int.MinValue;
            m_TargetMaxX = int.MinValue;
            m_TargetMinY = int.MinValue;
            m_TargetMaxY = int.MinValue;
        }
        
        /// <summary>
        /// End of the radar camera flight. It highlights the base, releases the keep-alive range,
        /// moves the sweep handlers to a new ItemScanEffect at the base and clears the selection.
        /// </summary>
        private void OnCameraDriverFocusPositionDisposedForRadar()
        {
            if (Version.UseOldVersion)
            {
                OnCameraDriverFocusPositionDisposedForRadarLegacy();
                return;
            }
            // The target comes from the driver if one exists, else from the own main base; with
            // neither, nothing happens.
            IntVector2 selectionPosition = IntVector2.Zero;
            if (m_CameraDriverFocusPosition != null)
            {
                m_CameraDriverFocusPosition.Disposed -= OnCameraDriverFocusPositionDisposedForRadar;
                selectionPosition = m_CameraDriverFocusPosition.TargetGridPosition;
            }
            else if(DataManager.OwnPlayer != null)
            {
                selectionPosition = new IntVector2(DataManager.OwnPlayer.GetMainBase().Position);
            }
            else
            {
                return;
            }
            
            Vector3 baseWorldPosition = ConvertGridPositionToWorldPosition(selectionPosition);
            
            VisEffect effect = new VisEffect(Scene, SoundScene, GameStaticData.MDMain.Instance.Region.Effects.FocusHighlight, baseWorldPosition, 1600);
            effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0f, 0f, null);
            effect.SchedulePhase(CRCs.Effect.PhasePerform, 2, 0f, 0f, null);
            effect.SchedulePhase(CRCs.Effect.PhaseImpact, 1, 0f, 0f, delegate (bool _bIsRollback)
            {
                effect.Dispose();
            });
            m_TargetMinX = int.MinValue;
            m_TargetMaxX = int.MinValue;
            m_TargetMinY = int.MinValue;
            m_TargetMaxY = int.MinValue;
            
            if (m_scanEffect != null)
            {
                m_scanEffect.OnSetValue -= OnRadarEffectSetRotation;
                m_scanEffect.Disposed -= OnRadarEffectDisposed;
            }
            
            // Any earlier sweep keeps running, but only this one drives reveals and the
            // achievement re-check.
            m_scanEffect = new ItemScanEffect(this, m_DecalSystem, baseWorldPosition, 6, 1u);
            m_scanEffect.OnSetValue += OnRadarEffectSetRotation;
            m_scanEffect.Disposed += OnRadarEffectDisposed;
            AddViewEffect(m_scanEffect, 0f);
            
            SelectedEntity = null;
        }
        
        /// <summary>
        /// Same as OnCameraDriverFocusPositionDisposedForRadar, but the selection is kept.
        /// </summary>
        private void OnCameraDriverFocusPositionDisposedForRadarLegacy()
        {
            IntVector2 selectionPosition = IntVector2.Zero;
            if (m_CameraDriverFocusPosition != null)
            {
                m_CameraDriverFocusPosition.Disposed -= OnCameraDriverFocusPositionDisposedForRadar;
                selectionPosition = m_CameraDriverFocusPosition.TargetGridPosition;
            }
            else if(DataManager.OwnPlayer != null)
            {
                selectionPosition = new IntVector2(DataManager.OwnPlayer.GetMainBase().Position);
            }
            else
            {
                return;
            }
            
            Vector3 baseWorldPosition = ConvertGridPositionToWorldPosition(selectionPosition);
            
            VisEffect effect = new VisEffect(Scene, SoundScene, GameStaticData.MDMain.Instance.Region.Effects.FocusHighlight, baseWorldPosition, 1600);
            effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0f, 0f, null);
            effect.SchedulePhase(CRCs.Effect.PhasePerform, 2, 0f, 0f, null);
            effect.SchedulePhase(CRCs.Effect.PhaseImpact, 1, 0f, 0f, delegate (bool _bIsRollback)
            {
                effect.Dispose();
            });
            m_TargetMinX = int.MinValue;
            m_TargetMaxX = int.MinValue;
            m_TargetMinY = int.MinValue;
            m_TargetMaxY = int.MinValue;
            
            if (m_scanEffect != null)
            {
                m_scanEffect.OnSetValue -= OnRadarEffectSetRotation;
                m_scanEffect.Disposed -= OnRadarEffectDisposed;
            }
            
            m_scanEffect = new ItemScanEffect(this, m_DecalSystem, baseWorldPosition, 6, 1u);
            m_scanEffect.OnSetValue += OnRadarEffectSetRotation;
            m_scanEffect.Disposed += OnRadarEffectDisposed;
            AddViewEffect(m_scanEffect, 0f);
        }

        /// <summary>
        /// A finished sweep re-evaluates the current achievement.
        /// </summary>
        private void OnRadarEffectDisposed()
        {
            AchievementController.Instance.UpdateCurrentAchievement(false);
        }
        
        /// <summary>
        /// Receives the sweep angle and reveals pending camps whose stored angle is within 0.05 of
        /// it. Above 6.283, past a full turn, the threshold becomes 999 and all remaining camps are
        /// revealed. Camps without a cell yet stay pending.
        /// </summary>
        private void OnRadarEffectSetRotation(float _fValue)
        {
            if (Version.UseOldVersion)
            {
                OnRadarEffectSetRotationLegacy(_fValue);
                return;
            }
            if(m_dPersonalItemCampsToSpawn.Count > 0)
            {
                double fThreshold = _fValue > 6.283 ? 999 : 0.05;
                // Materialised with ToList, so entries can be removed from the dictionary inside
                // the loop.
                List<long> lstSpawnNow = m_dPersonalItemCampsToSpawn.Where(r => Math.Abs(r.Value - _fValue) <= fThreshold).Select(r => r.Key).ToList();
                foreach(long iId in lstSpawnNow)
                {
                    Cell cell;
                    if(m_GlobalCells.TryGetValue(iId, out cell))
                    {
                        // Reattaches the entity detached in UpdatePersonalCell, then plays its
                        // spawn effect, sound and a highlight at the cell.
                        cell.VisEntity.Attach();
                        (cell.VisEntity as VisNPCCamp).PlaySpawnEffect();
                        
                        m_dPersonalItemCampsToSpawn.Remove(iId);
                        
                        Application.Instance.PlaySoundOnce(AudioEvents.ui_region_camp_found, null, null, null);
                        
                        VisEffect effect = new VisEffect(Scene, SoundScene, GameStaticData.MDMain.Instance.Region.Effects.FocusHighlight, cell.PositionWorld, 1600);
                        effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0f, 0f, null);
                        effect.SchedulePhase(CRCs.Effect.PhasePerform, 2, 0f, 0f, null);
                        effect.SchedulePhase(CRCs.Effect.PhaseImpact, 1, 0f, 0f, delegate (bool _bIsRollback)
                        {
                            effect.Dispose();
                        });
                        
                    }
                }
            }
        }
        
        /// <summary>
        /// Same reveal logic as OnRadarEffectSetRotation.
        /// </summary>
        private void OnRadarEffectSetRotationLegacy(float _fValue)
        {
            if(m_dPersonalItemCampsToSpawn.Count > 0)
            {
                double fThreshold = _fValue > 6.283 ? 999 : 0.05;
                List<long> lstSpawnNow = m_dPersonalItemCampsToSpawn.Where(r => Math.Abs(r.Value - _fValue) <= fThreshold).Select(r => r.Key).ToList();
                foreach(long iId in lstSpawnNow)
                {
                    Cell cell;
                    if(!m_GlobalCells.TryGetValue(iId, out cell))
                    {
                        continue;
                    }
                    cell.VisEntity.Attach();
                    (cell.VisEntity as VisNPCCamp).PlaySpawnEffect();
                    
                    m_dPersonalItemCampsToSpawn.Remove(iId);
                    
                    Application.Instance.PlaySoundOnce(AudioEvents.ui_region_camp_found, null, null, null);
                    
                    VisEffect effect = new VisEffect(Scene, SoundScene, GameStaticData.MDMain.Instance.Region.Effects.FocusHighlight, cell.PositionWorld, 1600);
                    effect.SchedulePhase(CRCs.Effect.PhasePrepare, 1, 0f, 0f, null);
                    effect.SchedulePhase(CRCs.Effect.PhasePerform, 2, 0f, 0f, null);
                    effect.SchedulePhase(CRCs.Effect.PhaseImpact, 1, 0f, 0f, delegate (bool _bIsRollback)
                    {
                        effect.Dispose();
                    });
                }
            }
        }

        public bool RadarScanIsRunning()
        {
            return (m_scanEffect != null && !m_scanEffect.IsDisposed);
        }
        
        /// <summary>
        /// Collects candidate points from visible sectors and sorts them by squared distance from
        /// the ray's line, |cross(p − origin, dir)|². The ordering does not depend on the
        /// direction's length.
        /// </summary>
        public List<Vector3> GetCellsFromRay(Ray _ray)
        {
            List<Vector3> list = new List<Vector3>();
            foreach (Sector item in m_VisibleSectors.Values)
            {
                list.AddRange(item.GetCellsFromRay(_ray));
            }
            if (list.Count > 1)
            {
                list.Sort(delegate(Vector3 el1, Vector3 el2)
                {
                    Vector3 vector = Vector3.Cross(el1 - _ray.Origin, _ray.Direction);
                    float lengthSquared = vector.LengthSquared();
                    return lengthSquared.CompareTo(Vector3.Cross(el2 - _ray.Origin, _ray.Direction).LengthSquared());
                });
            }
            return list;
        }
        
        /// <summary>
        /// Entities on sector cells within the radius, in the order RadialSearch returns positions;
        /// global cells are not included.
        /// </summary>
        public List<VisEntity> GetEntitiesInRange(IntVector2 _gridPosition, float _radius, EEntityType? _excludeFilter = null)
        {
            IEnumerable<IntVector2> worldPositionsInRange = RadialSearch.GetSortedPositions(_radius, _gridPosition);
            return GetEntitiesInRange(worldPositionsInRange, _excludeFilter);
        }

        public List<VisEntity> GetEntitiesInRange(IEnumerable<IntVector2> _gridPositions, EEntityType? _excludeFilter = null)
        {
            List<VisEntity> results = new List<VisEntity>();
            foreach (IntVector2 position in _gridPositions)
            {
                int posX = position.X / Sector.Size;
                int posZ = position.Y / Sector.Size;
                int sectorPositionX = posX * Sector.Size;
                int sectorPositionZ = posZ * Sector.Size;

                int iSectorId = posZ << 16 | posX;

                Sector sector;
                if (m_Sectors != null && m_Sectors.TryGetValue(iSectorId, out sector))
                {
                    int iCellX = position.X - sectorPositionX;
                    int iCellZ = position.Y - sectorPositionZ;
                    int iCellId = iCellZ * Sector.Size + iCellX;

                    if (sector.Cells[iCellId] != null)
                    {
                        // An entity is skipped when the filter contains all flag bits of its type
                        // (Enum.HasFlag).
                        if (!_excludeFilter.HasValue || (_excludeFilter.HasValue && !_excludeFilter.Value.HasFlag(sector.Cells[iCellId].VisEntity.Type)))
                        {
                            results.Add(sector.Cells[iCellId].VisEntity);
                        }
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// True if any neighbour is a boss camp or an entity of a type outside the exempt list (NPC
        /// camp, fort, outpost, nuke side, ruin, placeholder). Bases count too, except the own main
        /// base.
        /// </summary>
        public bool GridPositionHasNeighbors(IntVector2 _gridpos)
        {
            VisEntity[] neighbors = GetNeighboringEntitiesFromGridPosition(_gridpos);
            foreach (VisEntity neighbor in neighbors)
            {
                if (neighbor != null)
                {
                    if (neighbor.Type == EEntityType.NPCCamp && ((VisNPCCamp)neighbor).CampType == ENPCCampType.BossCamp)
                    {
                        return true;
                    }
                    else if (neighbor.Type != EEntityType.NPCCamp 
                          && neighbor.Type != EEntityType.Fort 
                          && neighbor.Type != EEntityType.Outpost 
                          && neighbor.Type != EEntityType.SuperWeaponNukeSide 
                          && neighbor.Type != EEntityType.Ruin 
                          && neighbor.Type != EEntityType.Placeholder
                          && (neighbor.Type != EEntityType.Base || ((VisBase)neighbor).Id != Data.DataManager.OwnPlayer.MainBase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        public GameStaticData.EAssetType GetAssetType(long _playerId, long _allianceId = 0)
        {
            return Data.DataManager.OwnPlayer.GetFactionAssetType(_playerId, _allianceId);
        }
        
        /// <summary>
        /// Asset type for a cell owner; NewbieAreaPresentationHack and unknown owner types get
        /// Player2.
        /// </summary>
        public GameStaticData.EAssetType GetAssetTypeByCellOwner(TerritoryCalculator.EOwnerType _type, long _id)
        {
            switch(_type)
            {
            case TerritoryCalculator.EOwnerType.Alliance:
                return GetAssetType(0, _id);
            case TerritoryCalculator.EOwnerType.Player:
                return GetAssetType(_id);
            case TerritoryCalculator.EOwnerType.NewbieAreaPresentationHack:
                return GameStaticData.EAssetType.Player2;
            case TerritoryCalculator.EOwnerType.NPC:
                return GameStaticData.EAssetType.NPC;
            }
            return GameStaticData.EAssetType.Player2;
        }
        
        /// <summary>
        /// A field is visible if any of its four corner points is on screen.
        /// </summary>
        public bool IsGridFieldVisible(IntVector2 _gridPosition)
        {
            Vector3 worldpos = ConvertGridPositionToWorldPosition(_gridPosition);
            if(IsPositionVisible(worldpos - GridResolutionHalf2D))
                return true;
            if(IsPositionVisible(worldpos + GridResolutionHalf2D))
                return true;
            if(IsPositionVisible(worldpos - new Vector3(GridResolutionHalf2D.X, 0, -GridResolutionHalf2D.Z)))
                return true;
            if(IsPositionVisible(worldpos + new Vector3(GridResolutionHalf2D.X, 0, -GridResolutionHalf2D.Z)))
                return true;
            
            return false;
        }
        
        /// <summary>
        /// Asynchronous achievement query: forwards to the player's region search and reports only
        /// the number of positions found.
        /// </summary>
        void IAchievementDataProviderRegionObjectInRange.GetObjectInRangeAsync(int _iRange, int _iNumRequired, GameStaticData.EAvmRegionObjectType _campType, int _iMinLevel, int _iMaxLevel, int _iMinResourceAvailable, GameStaticData.EResourceType _eResourceType, bool _bCanBeConquered, GameStaticData.ERegionObjectCheckDirection _eSearchDirection, Action<GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange> _asyncCallback)
        {   
            Data.DataManager.OwnPlayer.FindNpcOnRegionAsync(_iRange, _iNumRequired, _campType, _iMinLevel, _iMaxLevel, _iMinResourceAvailable, _eResourceType, _bCanBeConquered, _eSearchDirection, delegate (Tuple<int, int[]> result)
            {
                    GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange conditionResult = new GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange();
                    conditionResult.Amount = result.Item2.Length;
                    
                    _asyncCallback(conditionResult);
            });
        }

        /// <summary>
        /// Synchronous form; only the count of found positions is returned.
        /// </summary>
        GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange IAchievementDataProviderRegionObjectInRange.GetObjectInRange(int _iRange, int _iNumRequired, GameStaticData.EAvmRegionObjectType _campType, int _iMinLevel, int _iMaxLevel, int _iMinResourceAvailable, GameStaticData.EResourceType _eResourceType, bool _bCanBeConquered, GameStaticData.ERegionObjectCheckDirection _eSearchDirection)
        {
            Tuple<int, int[]> result = Data.DataManager.OwnPlayer.FindNpcOnRegion(_iRange, _iNumRequired, _campType, _iMinLevel, _iMaxLevel, _iMinResourceAvailable, _eResourceType, _bCanBeConquered, _eSearchDirection);
            return new GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange() { Amount = result.Item2.Length };
        }

        void IAchievementDataProviderRegionSupportableObjectInRange.GetSupportableObjectInRangeAsync(int _iRange, int _iNumRequired, GameStaticData.ERegionSearchOwner _eOwner, GameStaticData.ERegionSearchObjectType _eObjectType, int _iPlayerBaseMinLevel, GameStaticData.ERegionObjectCheckDirection _eSearchDirection, Action<GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange> _asyncCallback)
        {
            Data.DataManager.OwnPlayer.FindSupportableObjectOnRegionAsync(_iRange, _iNumRequired, _eOwner, _eObjectType, _iPlayerBaseMinLevel, _eSearchDirection, delegate(Tuple<int, int[]> result)
            {
                    GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange conditionResult = new GameStaticData.MDGuidedAchievementStepConditionRegionObjectInRange();
                    conditionResult.Amount = result.Item2.Length;
                    
                    _asyncCallback(conditionResult);
            });
        }

        GameStaticData.MDGuidedAchievementStepConditionRegionSupportableObjectInRange IAchievementDataProviderRegionSupportableObjectInRange.GetSupportableObjectInRange(int _iRange, int _iNumRequired, GameStaticData.ERegionSearchOwner _eOwner, GameStaticData.ERegionSearchObjectType _eObjectType, int _iPlayerBaseMinLevel, GameStaticData.ERegionObjectCheckDirection _eSearchDirection)
        {
            Tuple<int, int[]> result = Data.DataManager.OwnPlayer.FindSupportableObjectOnRegion(_iRange, _iNumRequired, _eOwner, _eObjectType, _iPlayerBaseMinLevel, _eSearchDirection);
            return new GameStaticData.MDGuidedAchievementStepConditionRegionSupportableObjectInRange() { Amount = result.Item2.Length };
        }

        /// <summary>
        /// Reports MoveBase while the view is active and the own base is selected in move state,
        /// Default otherwise.
        /// </summary>
        GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode IAchievementDataProviderCurrentViewMode.GetCurrentViewMode()
        {
            GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode result = new GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode();
            result.ViewMode = GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode.EViewMode.Default;

            if (this.IsActive && this.SelectedEntity != null && this.SelectedEntity.Type == EEntityType.Base && (this.SelectedEntity as VisBase).IsOwnBase && (this.SelectedEntity as VisBase).IsInMoveState)
            {
                result.ViewMode = GameStaticData.MDGuidedAchievementStepConditionCurrentViewMode.EViewMode.MoveBase;
            }
            return result;
        }

        /// <summary>
        /// Describes the current selection for guided achievement conditions: type, level bounds,
        /// loot, fort conquer and support flags, attack range and distance to the own main base.
        /// </summary>
        GameStaticData.MDGuidedAchievementStepConditionRegionCurrentSelection IAchievementDataProviderRegionCurrentSelection.GetRegionCurrentSelection(int _iFTUENextTargetCoord)
        {
            GameStaticData.MDGuidedAchievementStepConditionRegionCurrentSelection result = new GameStaticData.MDGuidedAchievementStepConditionRegionCurrentSelection();
            result.IsSelected = false;
            if (this.SelectedEntity != null)
            {
                // A target coordinate of 0 or less counts as matching any selection.
                result.IsForcedFTUE = _iFTUENextTargetCoord > 0 ? this.SelectedEntity.PositionGrid.Equals(new IntVector2(_iFTUENextTargetCoord)) : true;
                
                long iLootValue = 0;
                
                if (this.SelectedEntity.Type == EEntityType.NPCCamp)
                {
                    VisNPCCamp npcCamp = (VisNPCCamp) this.SelectedEntity;
                    switch(npcCamp.CampType)
                    {
                    case ENPCCampType.GrindCamp:
                        result.SelectionTargetType = GameStaticData.EAvmRegionObjectType.CampGrind;
                        result.ResourceType = GameStaticData.EResourceType.GrindResource;
                        if (CurrentLootData != null)
                        CurrentLootData.TryGetValue(GameStaticData.EResourceType.GrindResource, out iLootValue);
                        break;
                    case ENPCCampType.ProgressCamp:
                        result.SelectionTargetType = GameStaticData.EAvmRegionObjectType.CampProgress;
                        result.ResourceType = GameStaticData.EResourceType.ProgressResource;
                        if (CurrentLootData != null)
                        CurrentLootData.TryGetValue(GameStaticData.EResourceType.ProgressResource, out iLootValue);
                        break;
                    case ENPCCampType.SpeedupCamp:
                        result.SelectionTargetType = GameStaticData.EAvmRegionObjectType.CampSpeedup;
                        result.ResourceType = GameStaticData.EResourceType.SpeedupResource;
                        if (CurrentLootData != null)
                        CurrentLootData.TryGetValue(GameStaticData.EResourceType.SpeedupResource, out iLootValue);
                        break;
                    case ENPCCampType.BossCamp:
                        result.SelectionTargetType = GameStaticData.EAvmRegionObjectType.CampBoss;
                        break;
                    case ENPCCampType.ItemCamp:
                        result.SelectionTargetType = GameStaticData.EAvmRegionObjectType.CampItem;
                        break;
                    }
                    
                    result.MinLevelOffset = npcCamp.Level;
                    result.MaxLevelOffset = npcCamp.Level;
                    
                    result.IsSelected = true;
                }
                else if (this.SelectedEntity.Type == EEntityType.Fort)
                {
                    VisFort fort = (VisFort) this.SelectedEntity;
                    if (fort != null)
                    {
                        result.SelectionTargetType = GameStaticData.EAvmRegionObjectType.Fort;
                        result.MinLevelOffset = fort.Level;
                        result.MaxLevelOffset = fort.Level;
                        result.IsSelected = true;
                        // A fort is conquerable when it is not of the own alliance; if it was
                        // attacked recently, it must also be undamaged.
                        if (!fort.HasBeenAttackedRecently)
                        {
                            result.IsConquerableFort = !fort.IsOwnAlliance;
                        }
                        else
                        {
                            result.IsConquerableFort = !fort.IsDamaged && !fort.IsOwnAlliance;
                        }
                        result.IsSupportable = fort.Level >= GameStaticData.MDMain.Instance.Globals.FortSupportLevelMin;
                    }
                }
                else if (this.SelectedEntity.Type == EEntityType.Outpost)
                {
                    VisOutpost outpost = (VisOutpost) this.SelectedEntity;
                    if (outpost != null)
                    {
                        result.SelectionTargetType = GameStaticData.EAvmRegionObjectType.Outpost;
                        result.MinLevelOffset = outpost.Level;   
                        result.MaxLevelOffset = outpost.Level;
                        result.IsSelected = true;
                    }
                    result.IsSupportable = false;
                }
                else if (this.SelectedEntity.Type == EEntityType.Base)
                {
                    VisBase targetBase = (VisBase) this.SelectedEntity;
                    if (targetBase != null && targetBase.IsOwnBase)
                    {
                        result.SelectionTargetType = GameStaticData.EAvmRegionObjectType.OwnBase;
                        result.IsSupportable = false;
                        
                    }
                    else
                    {
                        result.SelectionTargetType = GameStaticData.EAvmRegionObjectType.OtherBase;
                        // Other bases are supportable from the unlock level of building 17 onward.
                        GameStaticData.MDBuilding meltingSilo = GameStaticData.MDMain.Instance.Buildings.GetById(17); // melting silo
                        if(meltingSilo != null && targetBase.Level >= RequirementMapper.GetUnlockLevelBuilding(meltingSilo))
                        {
                            result.IsSupportable = true;
                        }
                    }
                    
                    result.MinLevelOffset = targetBase.Level;   
                    result.MaxLevelOffset = targetBase.Level;
                    
                    result.IsSelected = true;
                }
                
                result.MinLootValue = (int)iLootValue;
                
                result.CheckIfInAttackRange = DataManager.OwnPlayer.IsInAttackRange(this.SelectedEntity.PositionGrid) ? GameStaticData.EAttackRangeCheck.True : GameStaticData.EAttackRangeCheck.False;
                
                result.Range = IntVector2.GetDistance(this.SelectedEntity.PositionGrid, new IntVector2(DataManager.OwnPlayer.GetMainBase().Position));
            }

            return result;
        }

        private void OnCurrentAchievementChanged()
        {
            UpdateGuidedAchievementMarkersPositions();
        }

        /// <summary>
        /// Rebuilds achievement guide markers from the current world highlights: own base, camps or
        /// forts found by search, an FTUE move target, or supportable objects. Searches with a
        /// minimum resource amount, or forced ones, run asynchronously with one request in flight.
        /// An empty synchronous result restarts the whole update as forced and stops this pass.
        /// </summary>
        private void UpdateGuidedAchievementMarkersPositions(bool _bForceAsyncSearch = false)
        {
            if (AchievementController.Instance.CheatHideGuideHighlights)
            {
                return;
            }

            // While an asynchronous search for this step is pending, the existing markers stay.
            if(AchievementController.Instance.CurrentActiveAchievement != null && AchievementController.Instance.CurrentActiveAchievement.CurrentStepIndex == m_iFindNpcOnRegionOngoingStepIndex)
            {
                return;
            }
           
            List<GameStaticData.MDGuidedAchievementHighlightWorldElement> elements =  AchievementController.Instance.GetCurrentWorldHighlights();
            IEnumerable<AchievementGuideMarker> achievements = this.MarkerManager.GetAllMarkerByType<AchievementGuideMarker>(EMarkerType.AchievementGuide);
            
            // All guide markers are removed before any are added again.
            foreach (AchievementGuideMarker achievement in achievements)
            {
                this.MarkerManager.RemoveMarker(achievement);
            }

            foreach (var worldElement in elements)
            {
                if (worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.OwnBase))
                {
                    IPlayer ownPlayer = DataManager.OwnPlayer;
                    if (ownPlayer != null && ownPlayer.MainBase > 0)
                    {
                        IBase ownBase = DataManager.World.GetBases(ownPlayer.MainBase);
                        IntVector2 positionGrid = new IntVector2(ownBase.Position);
                        AchievementGuideMarker markerAchievement = new AchievementGuideMarker(this, positionGrid, worldElement.WorldElementHighlightType);
                        this.MarkerManager.AddMarker(markerAchievement);
                    }
                }

                if (worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampAny) ||
                    worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampGrind) ||
                    worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampSpeedup) ||
                    worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampProgress) ||
                    worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampBoss) ||
                    worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampItem) ||
                    worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.Fort))
                {
                    System.Action<Tuple<int, int[]>> searchResultAction = null;

                    int iPlayerHqLevel = DataManager.OwnPlayer.GetMainBase().PlayerHqLevel;
                    
                    int iMinLevelOffset = worldElement.MinLevelOffset;
                    int iMaxLevelOffset = worldElement.MaxLevelOffset;
                    // Relative offsets count from the HQ level: HQ 10 with min offset 2 and max
                    // offset 3 searches levels 8 to 13. A min offset of 0 means lower bound 0.
                    if(!worldElement.LevelOffsetsAbsolute)
                    {
                        iMinLevelOffset = 0;
                        if (worldElement.MinLevelOffset > 0)
                        {
                            iMinLevelOffset = iPlayerHqLevel - worldElement.MinLevelOffset;
                        }
                        iMaxLevelOffset = iPlayerHqLevel + worldElement.MaxLevelOffset;
                    }

                    int iMinResourceAmount = worldElement.MinResourceAmount;

                    // Check which camp types are actually requested for this
                    GameStaticData.EAvmRegionObjectType eTargetCampTypeLocalSeatch = GameStaticData.EAvmRegionObjectType.None;
                    if (worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampAny))
                    {
                        eTargetCampTypeLocalSeatch |= GameStaticData.EAvmRegionObjectType.CampAny;
                    }
                    if (worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampGrind))
                    {
                        eTargetCampTypeLocalSeatch |= GameStaticData.EAvmRegionObjectType.CampGrind;
                    }
                    if (worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampSpeedup))
                    {
                        eTargetCampTypeLocalSeatch |= GameStaticData.EAvmRegionObjectType.CampSpeedup;
                    }
                    if (worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampBoss))
                    {
                        eTargetCampTypeLocalSeatch |= GameStaticData.EAvmRegionObjectType.CampBoss;
                    }
                    if (worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampItem))
                    {
                        eTargetCampTypeLocalSeatch |= GameStaticData.EAvmRegionObjectType.CampItem;
                    }
                    if (worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.CampProgress))
                    {
                        eTargetCampTypeLocalSeatch |= GameStaticData.EAvmRegionObjectType.CampProgress;

                        if (iMinResourceAmount == 0)
                        {
                            IBase mainBase = DataManager.OwnPlayer.GetMainBase();
                            if (mainBase != null)
                            {
                                // +1 because client side calculation empty tanks, other wise we will not request camps with the same level as the highest empty tank.
                                iMinResourceAmount = mainBase.GetBestFuelRod() + 1; 
                            }  
                        }
                    }
                    if (worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.Fort))
                    {
                        eTargetCampTypeLocalSeatch |= GameStaticData.EAvmRegionObjectType.Fort;
                    }
                    
                    if (iMinResourceAmount > 0 || _bForceAsyncSearch)
                    {
                        // Only one asynchronous search at a time; while one is pending, further
                        // elements needing a search add nothing.
                        if(m_iFindNpcOnRegionOngoingStepIndex == -1)
                        {
                            m_iFindNpcOnRegionOngoingStepIndex = AchievementController.Instance.CurrentActiveAchievement.CurrentStepIndex;
                            DataManager.OwnPlayer.FindNpcOnRegionAsync(
                                worldElement.Range,
                                worldElement.Amount,
                                eTargetCampTypeLocalSeatch, 
                                iMinLevelOffset, 
                                iMaxLevelOffset, 
                                iMinResourceAmount,
                                worldElement.ResourceType,
                                worldElement.CanBeConquered,
                                worldElement.CheckDirection,
                                searchResultAction = delegate(Tuple<int, int[]> result)
                                {
                                    // A late answer adds markers only if the view is active and
                                    // the step is unchanged. The in-flight marker is cleared
                                    // either way.
                                    bool bRequestIsStillRelevant = m_iFindNpcOnRegionOngoingStepIndex == AchievementController.Instance.CurrentActiveAchievement.CurrentStepIndex;
                                    
                                    if(IsActive)
                                    {
                                        if(bRequestIsStillRelevant)
                                        {
                                            foreach (int i in result.Item2)
                                            {
                                                IntVector2 positionGrid = new IntVector2(i);
                                                AchievementGuideMarker markerAchievement = new AchievementGuideMarker(this, positionGrid, worldElement.WorldElementHighlightType);
                                                this.MarkerManager.AddMarker(markerAchievement);
                                            }
                                        }
                                    }
                                    m_iFindNpcOnRegionOngoingStepIndex = -1;
                                }
                            );
                        }
                    }
                    else
                    {
                        Tuple<int, int[]> result = DataManager.OwnPlayer.FindNpcOnRegion(worldElement.Range, worldElement.Amount, eTargetCampTypeLocalSeatch, iMinLevelOffset, iMaxLevelOffset, iMinResourceAmount, worldElement.ResourceType, worldElement.CanBeConquered, worldElement.CheckDirection);

                        // No result while camps should show: redo the whole update with forced
                        // asynchronous searches and skip the rest of this pass.
                        if (result.Item2.Length == 0)
                        {
                            if(DataManager.OwnPlayer.FTUEShowRegionCamps())
                            {
                                UpdateGuidedAchievementMarkersPositions(true);
                                return;
                            }
                        }
                        
                        if(IsActive)
                        {
                            foreach (int i in result.Item2)
                            {
                                IntVector2 positionGrid = new IntVector2(i);
                                    
                                // Item camps still waiting for the radar reveal get no marker.
                                if (eTargetCampTypeLocalSeatch.HasFlag(GameStaticData.EAvmRegionObjectType.CampItem))
                                {
                                    Cell cellAtGridPosition = GetCellAtGridPosition(positionGrid);
                                    if(cellAtGridPosition != null && cellAtGridPosition.VisEntity != null && cellAtGridPosition.VisEntity is VisNPCCamp)
                                    {
                                        VisNPCCamp visNPCCamp = (cellAtGridPosition.VisEntity as VisNPCCamp);
                                        if (visNPCCamp.CampType == ENPCCampType.ItemCamp && m_dPersonalItemCampsToSpawn.ContainsKey(visNPCCamp.Id))
                                        {
                                            // ignore this camp, dont show marker
                                            continue;
                                        }
                                    }
                                }
                                
                                AchievementGuideMarker markerAchievement = new AchievementGuideMarker(this, positionGrid, worldElement.WorldElementHighlightType);
                                this.MarkerManager.AddMarker(markerAchievement);
                            }
                        }
                    }
                }

                if (worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.MovableLocation))
                {
                    int iTutorialCoord = 0;
                    // Bubble 0 targets BlockCoord[1] and bubble 1 BlockCoord[2]; any other bubble
                    // ends the whole update.
                    switch (DataManager.OwnPlayer.FTUE.CurrentBubble)
                    {
                        case 0:
                            iTutorialCoord = (DataManager.OwnPlayer.FTUE.BlockCoord[1]);
                            break;
                        case 1:
                            iTutorialCoord = (DataManager.OwnPlayer.FTUE.BlockCoord[2]);
                            break;
                        default:
                            return;
                    }

                    IntVector2 positionGrid = new IntVector2(iTutorialCoord);

                    // An invalid target is reported as a BI event, but the marker is still added.
                    if (positionGrid.X <= 0 || positionGrid.Y <= 0 || iTutorialCoord <= 0)
                    {
                        DataManager.GenerateBIEvent("misc_metrics", "error", "invalid_move_target", String.Format("MOVE BASE GUIDE ERROR: FTUE.BlockCoord ({0}) is resulting to a GridPos of x:{1} y:{2}.", iTutorialCoord, positionGrid.X, positionGrid.Y));
                    }

                    AchievementGuideMarker markerAchievement = new AchievementGuideMarker(this, positionGrid, worldElement.WorldElementHighlightType);
                    this.MarkerManager.AddMarker(markerAchievement);
                }

                if (worldElement.WorldElement.HasFlag(GameStaticData.MDGuidedAchievementHighlightWorldElement.EWorldElement.SupportableObject))
                {
                    GameStaticData.MDBuilding meltingSilo = GameStaticData.MDMain.Instance.Buildings.GetById(17);
                    // 9 is the fallback unlock level when building 17 has no data.
                    int supportLevelUnlock = 9;
                    if (meltingSilo != null)
                    {
                        supportLevelUnlock = RequirementMapper.GetUnlockLevelBuilding(meltingSilo);
                    }

                    if (_bForceAsyncSearch)
                    {
                        m_iFindNpcOnRegionOngoingStepIndex = AchievementController.Instance.CurrentActiveAchievement.CurrentStepIndex;
                        DataManager.OwnPlayer.FindSupportableObjectOnRegionAsync(
                            worldElement.Range,
                            worldElement.Amount,
                            worldElement.SupportableOwner,
                            worldElement.SupportableObjectType,
                            supportLevelUnlock,
                            worldElement.CheckDirection,
                            delegate (Tuple<int, int[]> result)
                            {
                                bool bRequestIsStillRelevant = m_iFindNpcOnRegionOngoingStepIndex == AchievementController.Instance.CurrentActiveAchievement.CurrentStepIndex;

                                if(IsActive)
                                {
                                    if (bRequestIsStillRelevant)
                                    {
                                        foreach (int i in result.Item2)
                                        {
                                            IntVector2 positionGrid = new IntVector2(i);
                                            AchievementGuideMarker markerAchievement = new AchievementGuideMarker(this, positionGrid, worldElement.WorldElementHighlightType);
                                            this.MarkerManager.AddMarker(markerAchievement);
                                        }
                                    }
                                }
                                m_iFindNpcOnRegionOngoingStepIndex = -1;
                            }
                        );
                    }
                    else
                    {
                        Tuple<int, int[]> result = DataManager.OwnPlayer.FindSupportableObjectOnRegion(worldElement.Range, worldElement.Amount, worldElement.SupportableOwner, worldElement.SupportableObjectType, supportLevelUnlock, worldElement.CheckDirection);

                        // Empty synchronous result: retry as a forced asynchronous search and stop
                        // this pass.
                        if (result.Item2.Length == 0)
                        {
                            UpdateGuidedAchievementMarkersPositions(true);
                            return;
                        }
                        
                        if(IsActive)
                        {
                            foreach (int i in result.Item2)
                            {
                                IntVector2 positionGrid = new IntVector2(i);
                                AchievementGuideMarker markerAchievement = new AchievementGuideMarker(this, positionGrid, worldElement.WorldElementHighlightType);
                                this.MarkerManager.AddMarker(markerAchievement);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tells every cell in the visible sectors that the own player's alliance data changed.
        /// </summary>
        private void UpdateAllianceChange()
        {
            for (int i = 0; i < m_VisibleSectors.Values.Count; ++i)
            {
                for (int j = 0; j < m_VisibleSectors.Values.ElementAt(i).Cells.Length; ++j)
                {
                    if (m_VisibleSectors.Values.ElementAt(i).Cells[j] != null)
                    {
                        m_VisibleSectors.Values.ElementAt(i).Cells[j].OwnPlayerAllianceChanged();
                    }
                }
            }
        }
        
        private void OnOwnPlayerAllianceIdChanged(long _oldId, long _newId)
        {
            UpdateAllianceChange();
        }

        private void OnOwnPlayerAllianceRelationChanged(IAllianceRelation _param)
        {
            UpdateAllianceChange();
        }

        private void OnOwnPlayerAllianceRelationRemoved(IAllianceRelation _param)
        {
            UpdateAllianceChange();
        }
        
        private void OnOwnPlayerAllianceRelationAdded(IAllianceRelation _param)
        {
            UpdateAllianceChange();
        }
        
        /// <summary>
        /// Cancels a running playout, pushes the nuke mode for Nuke and hides the resource bars;
        /// StopPlayOutSuperWeapon reverses both.
        /// </summary>
        public void PlayOutSuperWeapon(GameStaticData.EPointOfInterestType _type)
        {
            if (this.ViewMode.Type == ViewModes.EModeType.PlayOutSuperWeapon)
            {
                ViewMode.Cancel();
            }

            switch(_type)
            {
                case GameStaticData.EPointOfInterestType.Nuke:
                    PushViewMode(m_ViewModePlayOutSuperWeaponNuke);
                    break;
            }
            Application.Instance.MainUI.MainWindow.SetAllResourceBarsVisible(false);
        }

        public void StopPlayOutSuperWeapon()
        {
            if (this.ViewMode.Type == ViewModes.EModeType.PlayOutSuperWeapon)
            {
                ViewMode.Cancel();
            }
                        
            Application.Instance.MainUI.MainWindow.SetAllResourceBarsVisible(true);
        }

        /// <summary>
        /// While above 0, GetFrameTargetInterval passes false for energy saving.
        /// </summary>
        public int NukesActive
        {
            get;
            set;
        }
        
        public bool IsGridPositionInVisibleSector(IntVector2 _positionGrid)
        {
            int iSectorId = GetSectorIdFromGridPosition(_positionGrid);
            return m_VisibleSectors.ContainsKey(iSectorId);
        }

        public override int GetFrameTargetInterval(bool allowEnergySave, int lastAction)
        {
            if(NukesActive > 0)
            {
                return base.GetFrameTargetInterval(false, lastAction);
            }
            
            return base.GetFrameTargetInterval(allowEnergySave, lastAction);
        }
        
        /// <summary>
        /// Sort order grows with y in steps of 200 and ignores x.
        /// </summary>
        public int GetSortOrderBase(int _x, int _y)
        {
            return _y * 200;
        }

        /// <summary>
        /// Listeners are keyed by IntVector2.ToInt(); adding the same listener twice makes it be
        /// called twice.
        /// </summary>
        public void AddCellListener(IntVector2 _positionGrid, ICellListener _listener)
        {
            List<ICellListener> l;
            if (!m_CellListener.TryGetValue(_positionGrid.ToInt(), out l))
            {
                l = new List<ICellListener>();
                m_CellListener.Add(_positionGrid.ToInt(), l);
            }
            l.Add(_listener);
        }

        public void RemoveCellListener(IntVector2 _positionGrid, ICellListener _listener)
        {
            List<ICellListener> l;
            if (m_CellListener.TryGetValue(_positionGrid.ToInt(), out l))
            {
                l.Remove(_listener);
            }
        }

        /// <summary>
        /// Listeners are called on a copy, newest first, so they may add or remove listeners during
        /// the call.
        /// </summary>
        private void OnSectorCellAdded(Cell _cell, bool _bIsFirstUpdate)
        {
            List<ICellListener> l;
            if (m_CellListener.TryGetValue(_cell.PositionGrid.ToInt(), out l))
            {
                l = new List<ICellListener>(l);
                for (int i = l.Count - 1; i >= 0; i--)
                {
                    l[i].CellAdded(_cell);
                }
            }
            // The achievement re-check runs only for adds after a cell's first update.
            if (!_bIsFirstUpdate)
            {
                AchievementController.Instance.UpdateCurrentAchievement(false);
            }
        }

        private void OnSectorCellRemoved(Cell _cell)
        {
            List<ICellListener> l;
            if (m_CellListener.TryGetValue(_cell.PositionGrid.ToInt(), out l))
            {
                l = new List<ICellListener>(l);
                for (int i = l.Count - 1; i >= 0; i--)
                {
                    l[i].CellRemoved(_cell);
                }
            }
        }

        /// <summary>
        /// Only changes inside visible sectors trigger an achievement re-check.
        /// </summary>
        private void OnSectorCellChanged(Cell _cell)
        {
            if (IsCellInVisibleSector(_cell))
            {
                AchievementController.Instance.UpdateCurrentAchievement(false);
            }
        }

        /// <summary>
        /// Owner changes notify listeners and then call the achievement update with true.
        /// </summary>
        private void OnSectorCellOwnerChanged(Cell _cell)
        {
            List<ICellListener> l;
            if (m_CellListener.TryGetValue(_cell.PositionGrid.ToInt(), out l))
            {
                l = new List<ICellListener>(l);
                for (int i = l.Count - 1; i >= 0; i--)
                {
                    l[i].CellOwnerChanged(_cell);
                }
            }
            AchievementController.Instance.UpdateCurrentAchievement(true);
        }

        public void AddGlobalCellListener(IntVector2 _positionGrid, ICellListener _listener)
        {
            List<ICellListener> l;
            if (!m_GlobalCellListener.TryGetValue(_positionGrid.ToInt(), out l))
            {
                l = new List<ICellListener>();
                m_GlobalCellListener.Add(_positionGrid.ToInt(), l);
            }
            l.Add(_listener);
        }

        public void RemoveGlobalCellListener(IntVector2 _positionGrid, ICellListener _listener)
        {
            List<ICellListener> l;
            if (m_GlobalCellListener.TryGetValue(_positionGrid.ToInt(), out l))
            {
                l.Remove(_listener);
            }
        }

        /// <summary>
        /// Global counterpart of OnSectorCellAdded that also refreshes the UI's global cell state.
        /// </summary>
        private void OnGlobalCellAdded(Cell _cell, bool _bIsFirstUpdate)
        {
            List<ICellListener> l;
            if (m_GlobalCellListener.TryGetValue(_cell.PositionGrid.ToInt(), out l))
            {
                l = new List<ICellListener>(l);
                for (int i = l.Count - 1; i >= 0; i--)
                {
                    l[i].CellAdded(_cell);
                }
            }
            if (!_bIsFirstUpdate)
            {
                AchievementController.Instance.UpdateCurrentAchievement(false);
            }

            this.UI.OnGlobalCellChanged();
        }

        private void OnGlobalCellRemoved(Cell _cell)
        {
            List<ICellListener> l;
            if (m_GlobalCellListener.TryGetValue(_cell.PositionGrid.ToInt(), out l))
            {
                l = new List<ICellListener>(l);
                for (int i = l.Count - 1; i >= 0; i--)
                {
                    l[i].CellRemoved(_cell);
                }
            }

            this.UI.OnGlobalCellChanged();
        }

        private void OnGlobalCellChanged(Cell _cell)
        {
            if (IsCellInVisibleSector(_cell))
            {
                AchievementController.Instance.UpdateCurrentAchievement(false);
            }
            
            this.UI.OnGlobalCellChanged();
        }

        /// <summary>
        /// Returns a buffer to the cache that new geometry jobs draw from.
        /// </summary>
        internal void ReleaseIndexBuffer(IBuffer buffer)
        {
            m_GroundIndexBufferCache.Enqueue(buffer);
        }
        
        internal void ReleaseVertexBuffer(IBuffer buffer)
        {
            m_GroundVertexBufferCache.Enqueue(buffer);
        }

        public Vector3 AmbientLightColor { get; set; }

        public Vector3 DiffuseLightColor { get; set; }

        public Vector3 DiffuseLightDirection { get; set; }

        public Vector3 FogColor { get; set; }

        public Vector2 FogParameterMin { get; set; }

        public Vector2 FogParameterMax { get; set; }

        /// <summary>
        /// Loads light and fog values from region static data. Colours are stored on a 0 to 255
        /// scale and normalised in SetSceneData.
        /// </summary>
        public void ResetSceneData()
        {
            GameStaticData.SceneParameter sceneParameter = GameStaticData.MDMain.Instance.Region.SceneParameter;
            AmbientLightColor = new Vector3(sceneParameter.AmbientLightColorX, sceneParameter.AmbientLightColorY, sceneParameter.AmbientLightColorZ);
            DiffuseLightColor = new Vector3(sceneParameter.DiffuseLightColorX, sceneParameter.DiffuseLightColorY, sceneParameter.DiffuseLightColorZ);
            DiffuseLightDirection = new Vector3(sceneParameter.DiffuseLightDirectionX, sceneParameter.DiffuseLightDirectionY, sceneParameter.DiffuseLightDirectionZ);
            FogColor = new Vector3(sceneParameter.FogColorX, sceneParameter.FogColorY, sceneParameter.FogColorZ);
            FogParameterMin = new Vector2(sceneParameter.FogParameter1Min, sceneParameter.FogParameter2Min);
            FogParameterMax = new Vector2(sceneParameter.FogParameter1Max, sceneParameter.FogParameter2Max);
        }

        /// <summary>
        /// Writes colours divided by 255, the normalised light direction and the zoom-dependent fog
        /// into scene slots 0 to 4.
        /// </summary>
        public void SetSceneData()
        {
            Scene.SetSceneData(0, AmbientLightColor / new Vector3(255, 255, 255));
            Scene.SetSceneData(1, DiffuseLightColor / new Vector3(255, 255, 255));
            Scene.SetSceneData(2, Vector3.Normalize(DiffuseLightDirection));
            Scene.SetSceneData(4, FogColor / new Vector3(255, 255, 255));
            Vector2 fog = Vector2.Lerp(FogParameterMin, FogParameterMax, this.Camera.ZoomFactor);
            SetFogParameter(fog);
        }

        /// <summary>
        /// Fog values are scaled by the device scale ratio before they reach slot 3.
        /// </summary>
        public void SetFogParameter(Vector2 _parameter)
        {
            Scene.SetSceneData(3, _parameter * m_DeviceScaleRatio);
        }

        public void SetTerrainGeneratorTiling()
        {
            foreach (Sector sector in m_Sectors.Values)
            {
                sector.SetGroundTextureScaleAndOffset();
            }
        }

        public float GroundTextureRepeat
        {
            get { return m_GroundTextureRepeat; }
            set { m_GroundTextureRepeat = value; }
        }

        public UI.RegionUI UI
        {
            get { return m_UI; }
            set { m_UI = value; }
        }

        /// <summary>
        /// Set by a double tap and cleared on every release; while set, pinch begin, change and end
        /// are ignored.
        /// </summary>
        public bool BlockDoubleTapScaling
        {
            get { return m_bBlockDoubleTapScaling; }
            set { m_bBlockDoubleTapScaling = value; }
        }

        public string LabelFont
        {
            get { return "DATA:GUI/Fonts/Exo2-Bold.ttf"; }
        }

        public int LabelFontOutLine
        {
            get { return 2; }
        }
        
        /// <summary>
        /// Debug switches on visibility controls. Enabling sets UIEnd, and for the object groups
        /// also Mesh, to -1; disabling calls Reset on the same controls.
        /// </summary>
        public void Cheat(ECheat _cheat, bool _bIsEnabled)
        {
            switch (_cheat)
            {
                case ECheat.HideUI:
                case ECheat.RegionHideUI:
                {
                    if (_bIsEnabled)
                    {
                        Array types = Enum.GetValues(typeof (GameStaticData.ERegionObjectType));
                        foreach (GameStaticData.ERegionObjectType type in types)
                        {
                            VisibilityControl info = GetVisibilityControl(type);
                            info.UIEnd = -1f;
                        }
                    }
                    else
                    {
                        Array types = Enum.GetValues(typeof (GameStaticData.ERegionObjectType));
                        foreach (GameStaticData.ERegionObjectType type in types)
                        {
                            VisibilityControl info = GetVisibilityControl(type);
                            info.Reset();
                        }
                    }
                    break;
                }
                case ECheat.RegionHideForts:
                {
                    List<GameStaticData.ERegionObjectType> forts = new List<GameStaticData.ERegionObjectType>();
                    forts.Add(GameStaticData.ERegionObjectType.Fort);
                    if (_bIsEnabled)
                    {
                        foreach (GameStaticData.ERegionObjectType type in forts)
                        {
                            VisibilityControl info = GetVisibilityControl(type);
                            info.Mesh = -1f;
                            info.UIEnd = -1f;
                        }
                    }
                    else
                    {
                        foreach (GameStaticData.ERegionObjectType type in forts)
                        {
                            VisibilityControl info = GetVisibilityControl(type);
                            info.Reset();
                        }
                    }
                    break;
                }
                case ECheat.RegionHideCamps:
                {
                    List<GameStaticData.ERegionObjectType> camps = new List<GameStaticData.ERegionObjectType>();
                    camps.Add(GameStaticData.ERegionObjectType.GrindCamp);
                    camps.Add(GameStaticData.ERegionObjectType.ProgressCamp);
                    camps.Add(GameStaticData.ERegionObjectType.SpeedupCamp);
                    if (_bIsEnabled)
                    {
                        foreach (GameStaticData.ERegionObjectType type in camps)
                        {
                            VisibilityControl info = GetVisibilityControl(type);
                            info.Mesh = -1f;
                            info.UIEnd = -1f;
                        }
                    }
                    else
                    {
                        foreach (GameStaticData.ERegionObjectType type in camps)
                        {
                            VisibilityControl info = GetVisibilityControl(type);
                            info.Reset();
                        }
                    }
                    break;
                }
                case ECheat.RegionHidePlayerBases:
                {
                    List<GameStaticData.ERegionObjectType> bases = new List<GameStaticData.ERegionObjectType>();
                    bases.Add(GameStaticData.ERegionObjectType.OwnBase);
                    bases.Add(GameStaticData.ERegionObjectType.PlayerBase);
                    if (_bIsEnabled)
                    {
                        foreach (GameStaticData.ERegionObjectType type in bases)
                        {
                            VisibilityControl info = GetVisibilityControl(type);
                            info.Mesh = -1f;
                            info.UIEnd = -1f;
                        }
                    }
                    else
                    {
                        foreach (GameStaticData.ERegionObjectType type in bases)
                        {
                            VisibilityControl info = GetVisibilityControl(type);
                            info.Reset();
                        }
                    }
                    break;
                }
                case ECheat.RegionHidePois:
                {
                    List<GameStaticData.ERegionObjectType> pois = new List<GameStaticData.ERegionObjectType>();
                    pois.Add(GameStaticData.ERegionObjectType.POIDecorational);
                    pois.Add(GameStaticData.ERegionObjectType.POINuke);
                    pois.Add(GameStaticData.ERegionObjectType.POIAchievement);
                    pois.Add(GameStaticData.ERegionObjectType.POIEndgame);
                    if (_bIsEnabled)
                    {
                        foreach (GameStaticData.ERegionObjectType type in pois)
                        {
                            VisibilityControl info = GetVisibilityControl(type);
                            info.Mesh = -1f;
                            info.UIEnd = -1f;
                        }
                    }
                    else
                    {
                        foreach (GameStaticData.ERegionObjectType type in pois)
                        {
                            VisibilityControl info = GetVisibilityControl(type);
                            info.Reset();
                        }
                    }
                    break;
                }
                case ECheat.BaseHideUpgradeMarker:
                    break;
            }
        }

        /// <summary>
        /// Unselectable values become null. Assigning the current selection again toggles it off.
        /// When an entity is selected, the setter clears it and stores nothing else; a value is
        /// stored only when nothing was selected. Each change fires SelectedEntityChanged and
        /// re-checks the achievement.
        /// </summary>
        public VisEntity SelectedEntity
        {
            get
            {
                return m_SelectedEntity;
            }
            set
            {
                if (value != null && !value.IsSelectable)
                {
                    value = null;
                }
                if (m_SelectedEntity == value)
                {
                    if (m_SelectedEntity != null)
                    {
                        // The recursive call with null takes the change path below.
                        SelectedEntity = null;
                    }
                    return;
                }
                
                VisEntity oldSelection = m_SelectedEntity;
                if (m_SelectedEntity != null)
                {
                    m_SelectedEntity = null;
                }
                else
                {
                    m_SelectedEntity = value;
                }
                if (SelectedEntityChanged != null)
                {
                    SelectedEntityChanged(oldSelection, m_SelectedEntity);
                    AchievementController.Instance.UpdateCurrentAchievement(false);
                }
            }
        }

        public MarkerManager MarkerManager
        {
            get { return m_MarkerManager; }
        }


        public VisEntity AutoSelectedEntity { get; set; }
        public Dictionary<GameStaticData.EResourceType, long> CurrentLootData { get; set; }
        
        /// <summary>
        /// Typed as VisCamera; the constructor assigns a VisCameraRegion.
        /// </summary>
        public VisCamera Camera
        {
            get { return base.Camera as VisCamera; }
            private set { base.Camera = value; }
        }

        public TerrainGeneratorNew Generator
        {
            get { return m_TerrainGenerator; }
        }

        public UISystem UISystemNames
        {
            get { return m_TextSystemNames; }
        }

        public UISystem UISystemLevels
        {
            get { return m_TextSystemLevels; }
        }

        public DecalSystem DecalSystem
        {
            get { return m_DecalSystem; }
        }

        public Dictionary<int, Sector> VisibleSectors
        {
            get { return m_VisibleSectors; }
        }

        public Dictionary<long, Cell> GlobalCells
        {
            get { return m_GlobalCells; }
        }

        public override ResourceSet ResourceSet
        {
            get { return s_ResourceSet; }
        }

        internal Vector2 WaterLayer1Pos
        {
            get { return m_WaterLayer1Pos; }
        }

        internal Vector2 WaterLayer2Pos
        {
            get { return m_WaterLayer2Pos; }
        }

        public GameStateServer.RegiontargetInfoResult CurrentRegiontargetInfo
        {
            get { return UI.ContextMenuWindow.CurrentRegiontargetInfo; }
        }
        
        /// <summary>
        /// Grid fields per sector side; the sector math in this class divides by it.
        /// </summary>
        public static int RegionSectorSize
        {
            get { return 8; }
        }
        
        public bool MoveGuideMoveConfirmed
        {
            get { return m_bMoveGuideMoveConfirmed; }
            set { m_bMoveGuideMoveConfirmed = value; }
        }

        /// <summary>
        /// A version change puts the static fields back to their initial values.
        /// </summary>
        internal static void VersionChangeReset()
        {
            s_ResourceSet = null;
        }

        internal static void VersionChangeRestart()
        {
        }

        internal static void VersionChangeInit()
        {
        }
    }
}
