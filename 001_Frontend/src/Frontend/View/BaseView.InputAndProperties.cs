/*
 * Handles input, camera callbacks and lookups for the base view. Each raw input event is turned
 * into an InputAction, given a pointer id, and sent to the active view mode; the view also pushes
 * or pops the camera drag and camera scale modes as the gesture requires. The fields
 * m_ActiveInputPointer, m_ActiveInputPointers, m_InputDownPosition and BlockDoubleTapScaling carry
 * gesture state from one event to the next. Camera move and zoom callbacks pass the change on to
 * the UI, the audio listener, the environment, the sky offset and the fog. The remaining members
 * are lookups over the placed buildings, resources, spawners and terrain objects, plus research
 * buildings that are cached after the first search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Display;
using SyraLin.Draw;
using SyraLin.Draw.FX;
using SyraLin.Input;
using SyraLin.Math;
using SyraLin.Network;
using SyraLin.Skeletalanimation;
using SyraLin.Sound;
using SyraLin.Terrain;
using Frontend.Achievements;
using Frontend.Achievements.StepConditions;
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.UI;
using Frontend.UI.Windows.Base;
using Frontend.UI.Windows.Main;
using Frontend.View.Base.VisEntities;
using Frontend.View.Base.ViewModes;
using Frontend.View.Camera;
using GameState;
using GameStateServer;
using GameStaticData;
using Newtonsoft.Json;
using SimulationShared;
using SimulationShared.Combat;
using SyraLin.Localization;
using ETargetType = SimulationShared.Combat.CombatSetup.ETargetType;

namespace Frontend.View
{
    public partial class BaseView : ViewEx<ViewMode<EModeType, BaseView>, EModeType, BaseView>,
                            IAchievementDataProviderCurrentViewMode,
                            IAchievementDataProviderBaseCurrentSelection,
                            IAchievementDataProviderCombatPointsState,
                            IAchievementDataProviderBaseResearchState,
                            IAchievementDataProviderBaseFuelRodCount,
                            IAchievementDataProviderBaseFuelRodUseCount,
                            IAchievementDataProviderPlayerHasResources,
                            IAchievementDataProviderPlayerHasItem
    {
        #region Private methods

        /// <summary>
        /// Runs on each change of a tracked level-upgrade research. Entries whose ResearchStartStep
        /// is -1 are unsubscribed and dropped, the open research window is refreshed, and the
        /// current achievement is re-evaluated.
        /// </summary>
        private void OnLevelUpgradeChanged(ChangeReason reason)
        {
            // The unit level-up markers are only rechecked when the player is looking at their own
            // base.
            if (IsOwnPlayerBase) CheckUnitLevelUpSparklingNew();
            var list = new List<int>();

            // CheckUpgradesAvailable runs once for each entry at -1, so two such entries in one
            // pass mean two checks. Keys go into a separate list because removing from a
            // dictionary while enumerating it throws InvalidOperationException.
            foreach (var info in m_dOngoingLevelUpgrades)
            {
                if (info.Value.ResearchStartStep != -1) continue;
                CheckUpgradesAvailable();
                info.Value.OnChange -= OnLevelUpgradeChanged;
                list.Add(info.Key);
            }

            // Removal happens after the loop, once enumeration has finished.
            foreach (var i in list)
            {
                m_dOngoingLevelUpgrades.Remove(i);
            }

            // If the defense window is open, only that window is refreshed. The offense window is
            // refreshed only when the defense window is closed.
            var _defenseUpgradeWindow = UI.ResearchUpgradeWindowDefense;
            var _offenseUpgradewindow = UI.ResearchUpgradeWindowOffense;
            // warning, do not update automatically here, as this is executed for every changed upgrade research item!
            if (_defenseUpgradeWindow.IsOpen)
                _defenseUpgradeWindow.UpdateLevelSpecificTabContent();
            else if (_offenseUpgradewindow.IsOpen)
                _offenseUpgradewindow.UpdateLevelSpecificTabContent();

            AchievementController.Instance.UpdateCurrentAchievement();
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Routes one input event. The back key is handled first. Touch pointers are then tracked
        /// so that two or more held pointers count as a pinch, and any other event is accepted only
        /// from the pointer that started the current gesture.
        /// </summary>
        public override void DispatchInputEvent(Event e)
        {
            var action = InputMapper.FromInputEvent(EViewType.Base, e);

            // Stays -1 for mouse events without the primary button bit and for keyboard events.
            // The value -1 is the same marker m_ActiveInputPointer uses for "no gesture".
            var pointer = -1;

            // The back key arrives as a keyboard release with data 8; it is handled before the
            // pointer logic below, which still runs afterwards for the same event.
            if (e.Source == InputType.Keyboard && e.EventType == (int)KeyboardEvent.Up && e.Data == 8)
            {
                // In scout mode, back leaves the scouted base. Otherwise it asks the user to
                // confirm leaving the application.
                if (Mode == EBaseViewMode.Scout)
                {
                    // Once the region button has been unlocked, back goes to the region view.
                    // Before that it returns to the player's main base.
                    if (DataManager.OwnPlayer.HasFTUEComponentUnlocked(EUIUnlockableComponents.BaseGotoRegionButton))
                    {
                        GenerateScoutEvent("region");
                        Application.Instance.SwitchToView(EViewType.Region);
                    }
                    else
                    {
                        // With an attack under way on the main base, the player is taken to
                        // spectate the combat instead of the idle base view.
                        var mainBase = DataManager.World.GetBases(DataManager.OwnPlayer.MainBase);
                        if (mainBase.IncomingAttackId > 0)
                        {
                            Application.Instance.SwitchToView(EViewType.Combat,
                                                              new CombatViewParameter(ECombatMode.Spectate, mainBase.Id, ETargetType.PlayerBase));
                        }
                        else
                        {
                            Application.Instance.SwitchToView(EViewType.Base,
                                                              new BaseViewParameter(EBaseViewMode.OwnBase, mainBase.Id, ETargetType.PlayerBase, false));
                        }
                    }
                }
                else
                {
                    // This is a double-press check. A press at t and a second one at t+1.5 s is
                    // under 2000 ms, so the application hides. Press again after 2.5 s and the
                    // hint text appears once more. The timestamp is reset on every press.
                    var timeSinceLeaveAttempt = DateTime.UtcNow - m_LeaveAppAttemptTime;
                    if (timeSinceLeaveAttempt.TotalMilliseconds < 2000)
                        Application.Instance.Hide();
                    else
                        Application.Instance.MainUI.ShowFadingErrorText(SyraLin.Localization.Localization.Translate("DoubleTapToLeaveApplication"), "CodeRed");

                    m_LeaveAppAttemptTime = DateTime.UtcNow;
                }
            }

            // Mouse input can never be multitouch, because only touch events change
            // m_ActiveInputPointers.
            bool multitouchInput = false;
            switch (e.Source)
            {
                case InputType.Mouse:
                    // Only the lowest data bit is tested. A mouse event without it keeps pointer
                    // -1.
                    if ((e.Data & 1) == 1)
                    {
                        pointer = 0;
                    }
                    break;
                case InputType.Touch:
                    // For touch, Data is the pointer id. The set gets the id on down and loses it
                    // on up, and duplicates are guarded against so the count stays exact.
                    pointer = e.Data;
                    if ((e.EventType == (int)TouchEvent.Down
                        || e.EventType == (int)TouchEvent.PointerDown) && !m_ActiveInputPointers.Contains(pointer))
                        m_ActiveInputPointers.Add(pointer);
                    if ((e.EventType == (int)TouchEvent.Up
                        || e.EventType == (int)TouchEvent.PointerUp) && m_ActiveInputPointers.Contains(pointer))
                        m_ActiveInputPointers.Remove(pointer);

                    // Example: after a down with id 0 and a down with id 1, the count is 2 and the
                    // event is treated as multitouch. After one up, the count is 1 and
                    // single-pointer handling resumes.
                    multitouchInput = m_ActiveInputPointers.Count > 1;
                    break;
            }

            // While two pointers are down, only pinch and cancel actions have an effect. Raw down,
            // move and up are ignored here.
            if (multitouchInput)
            {
                switch (action)
                {
                    case InputAction.CameraBeginChangeDistance:
                        // After a double tap, pinch scaling stays blocked until the next RawUp in
                        // the single-pointer path clears the flag.
                        if (!BlockDoubleTapScaling)
                        {
                            PushViewMode(m_ViewModeCameraScale);
                        }
                        break;
                    case InputAction.CameraChangeDistance:
                        if (!BlockDoubleTapScaling)
                        {
                            ViewMode.Move(e);
                        }
                        break;
                    case InputAction.CameraEndChangeDistance:
                        if (!BlockDoubleTapScaling)
                        {
                            // Ending the pinch forgets every pointer. The next down then starts a
                            // fresh single-pointer gesture.
                            PopViewMode(m_ViewModeCameraScale);
                            m_ActiveInputPointers.Clear();
                            m_ActiveInputPointer = -1;
                        }
                        break;
                    case InputAction.Cancel:
                        ViewMode.Cancel();
                        break;
                }
            }
            else if (m_ActiveInputPointer == -1 || m_ActiveInputPointer == pointer)
                //only handle mouse/pointer inputs and single touch input
            {
                // These actions are listed so that they explicitly do nothing when only one
                // pointer is down.
                switch (action)
                {
                    case InputAction.RawClick:
                    case InputAction.SingleTap:
                    case InputAction.CameraBeginChangeDistance:
                    case InputAction.CameraChangeDistance:
                    case InputAction.CameraEndChangeDistance:
                        break;
                    // A new press stops any drag slide still running from the previous gesture.
                    case InputAction.RawDown:
                        m_ViewModeCameraDrag.CancelSlide();
                        // Only the first pointer down claims the gesture. Its screen position is
                        // kept, and it is projected through a camera ray onto the plane at height
                        // 0.
                        if (m_ActiveInputPointer == -1)
                        {
                            m_ActiveInputPointer = pointer;
                            m_InputDownPosition = new Vector2(e.X, e.Y);
                            // This world point is where a camera drag starts when the camera drag
                            // mode is already active and has no start point yet.
                            m_LastMousePosition =
                                GetWorldPositionFromRay(
                                                        GetScreenToWorldRay(m_InputDownPosition.X, m_InputDownPosition.Y,
                                                                            true), 0);

                            if (ViewMode.Type == EModeType.CameraDrag
                                && !m_ViewModeCameraDrag.DragStartWorldPosition.HasValue)
                                m_ViewModeCameraDrag.DragStartWorldPosition = m_LastMousePosition;
                        }


                        // Both branches break, so the result of Down does not change what happens
                        // next.
                        if (ViewMode.Down(e))
                            break;

                        break;
                    // An up with no claimed pointer is ignored, and BlockDoubleTapScaling stays
                    // set in that case.
                    case InputAction.RawUp:
                        if (m_ActiveInputPointer == -1)
                            break;

                        // Any release that reaches this point ends the double-tap block, including
                        // a release from a pointer other than the active one.
                        BlockDoubleTapScaling = false; //End blocking after inputlost

                        // The gesture is only released when the lifting pointer is the one that
                        // claimed it.
                        if (m_ActiveInputPointer == pointer)
                        {
                            m_ActiveInputPointer = -1;
                            m_InputDownPosition = Vector2.Zero;
                        }

                        var handled = false;

                        // Both cases call ViewMode.Up, and the result is not used after the
                        // switch.
                        switch (ViewMode.Type)
                        {
                            case EModeType.CameraDrag:
                                handled = ViewMode.Up(e);
                                break;
                            default:
                                handled = ViewMode.Up(e);
                                break;
                        }

                        if (handled)
                            break;

                        break;
                    // Dragging starts only after a minimum movement from the down point and only
                    // when the current mode does not use the move itself.
                    case InputAction.RawMove:
                        // A move with no claimed pointer, such as one after a mouse event without
                        // the button bit, sets the down point, claims the pointer and returns
                        // without moving anything.
                        if (m_ActiveInputPointer == -1)
                        {
                            m_InputDownPosition = new Vector2(e.X, e.Y);
                            m_LastMousePosition =
                                GetWorldPositionFromRay(
                                                        GetScreenToWorldRay(m_InputDownPosition.X, m_InputDownPosition.Y,
                                                                            true), 0);

                            if (ViewMode.Type == EModeType.CameraDrag
                                && !m_ViewModeCameraDrag.DragStartWorldPosition.HasValue)
                                m_ViewModeCameraDrag.DragStartWorldPosition = m_LastMousePosition;

                            m_ActiveInputPointer = pointer;
                            break;
                        }

                        // If the view mode handles the move itself, a camera drag is not started.
                        if (ViewMode.Move(e))
                            break;

                        // Example: a down at (100,100) and a move to (115,112) is about 19.2 px
                        // away, so no drag starts. A move to (120,100) is 20 px, which is still
                        // not enough; a distance of 21 px starts the drag.
                        if (Vector2.Distance(new Vector2(e.X, e.Y), m_InputDownPosition) > 20) //emulate android distance
                        {
                            // The drag start is recomputed from the stored down point, so the
                            // camera moves by the full distance and not only by the part after the
                            // threshold.
                            m_ViewModeCameraDrag.DragStartWorldPosition =
                                GetWorldPositionFromRay(
                                                        GetScreenToWorldRay(m_InputDownPosition.X, m_InputDownPosition.Y,
                                                                            true), 0);
                            m_ViewModeCameraDrag.CurrentWorldPosition =
                                GetWorldPositionFromRay(GetScreenToWorldRay(e.X, e.Y, true), 0);
                            PushViewMode(m_ViewModeCameraDrag);
                        }
                        break;
                    // A one-shot zoom step: the scale mode is pushed, applies this event and is
                    // popped right away.
                    case InputAction.CameraScaleDistance:
                        PushViewMode(m_ViewModeCameraScale);
                        ViewMode.Move(e);
                        PopViewMode(m_ViewModeCameraScale);
                        break;
                    // Returns without further handling. The flag blocks pinch scaling until the
                    // next release.
                    case InputAction.DoubleTap:
                        BlockDoubleTapScaling = true; //Start blocking between doubletap and any new down event
                        return;
                    case InputAction.Cancel:
                        ViewMode.Cancel();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns every placed building whose picking box the screen ray intersects, in
        /// PlacedBuildings order. The list is empty when nothing is hit.
        /// </summary>
        public List<VisBuilding> GetHitBuildings(Event _e)
        {
            var ray = GetScreenToWorldRay(_e.X, _e.Y, false);
            var result = new List<VisBuilding>();
            // Overlapping buildings are all returned, not only the closest one, so callers choose
            // among them.
            foreach (var building in PlacedBuildings)
            {
                if (building.PickingBoxVolume.Intersects(ray) && building != null)
                    result.Add(building);
            }

            return result;
        }

        #endregion Event Handling

        #region CameraEvents

        /// <summary>
        ///     Called when the camera moves to update relevant gui elements.
        /// </summary>
        private void OnCameraPositionChanged()
        {
            // The camera change is passed on to the main UI, the base UI, the audio listener and
            // the environment, in that order.
            Application.Instance.MainUI.OnCameraPositionChanged();
            UI.OnCameraPositionChanged();
            Manager.Instance.UpdateListener(Camera);

            m_VisEnvironment.OnCameraPositionChanged();

            if (m_SkyMesh != null)
            {
                // move the sky uv animation with camera. this implementation does not work with bases of different height.
                var areaRect = m_VisEnvironment.AreaBase;
                // Example: with the area's left edge at X 0, its right edge at X 40 and
                // GridResolution.X 2, the sky length is 80.
                var skylength = System.Math.Abs(areaRect.TopLeft.X - m_VisEnvironment.AreaBase.TopRight.X)*GridResolution.X;
                // Continuing the example: a camera at X 40 gives a movement of 0.5, which is the
                // fraction of the sky width crossed.
                var fMovement = (Camera.Position.X-areaRect.TopLeft.X)/skylength;
                // Only the Z component, the U offset, changes. With scale X 2 and movement 0.5 the
                // offset is -1, so the sky scrolls against the camera.
                SkyPlaneScaleAndOffset = new Vector4(SkyPlaneScaleAndOffset.X, SkyPlaneScaleAndOffset.Y, fMovement * -SkyPlaneScaleAndOffset.X, SkyPlaneScaleAndOffset.W);
                SetSkyPlaneScaleAndOffset(SkyPlaneScaleAndOffset);
            }
        }

        /// <summary>
        ///     Called when the camera changes its zoom factor to update relevant gui elements.
        /// </summary>
        private void OnCameraZoomFactorChanged()
        {
            Application.Instance.MainUI.OnCameraZoomFactorChanged();
            UI.OnCameraZoomFactorChanged();

            switch (Mode)
            {
                case EBaseViewMode.OwnBase:
                case EBaseViewMode.VisitBase:
                    if (Application.Instance.MainUI.MainWindow != null)
                    {
                        // The backdrop fades with zoom. A zoom factor of 0.3 gives a ratio of 0.7.
                        // The backdrop is only set in the own-base and visit-base modes, and only
                        // while a main window exists.
                        Application.Instance.MainUI.MainWindow.SetBackdropRatio(1 - Camera.ZoomFactor);
                    }
                    break;
            }

            // The flock controller only runs at zoom factor 0.5 or above. At 0.49 it is switched
            // off.
            if (m_FlocController != null)
                m_FlocController.IsEnabled = Camera.ZoomFactor >= 0.5f;

            // update terrain tint/fog
            var fog = Vector2.Lerp(FogParameterMin, FogParameterMax, Camera.ZoomFactor);

            // Example: at zoom factor 0.25 the fog is FogParameterMin plus a quarter of the way
            // toward FogParameterMax. The value is clamped by neither end.
            SetFogParameter(fog);
        }

        #endregion CameraEvents

        #region "public interface"

        /// <summary>
        ///     Get all entities which have an VisUnit component, dependent on their attached units category.
        /// </summary>
        public List<VisEntity> GetEntitiesByAttachedUnitCategory(EUnitCategory _eUnitCategory)
        {
            // Combines three sources: buildings whose unit data has the category, spawners whose
            // current support unit has it, and, for Structure only, mud and thorn hedge terrain
            // objects.
            var result = new List<VisEntity>();

            result.AddRange(from q in m_PlacedBuildings where q.MDUnit != null && q.MDUnit.UnitCategory == _eUnitCategory select q);
            // Spawners with no current support unit are skipped.
            foreach (var q2 in m_aPlacedSpawners.Where(q => q.CurrentSupportUnit != null))
            {
                // The stored unit id is narrowed to short before the enum cast, so the lookup key
                // is EUnitType.
                var unitData = MDMain.Instance.Units.GetByKey((EUnitType) (short) q2.CurrentSupportUnit.MDUnitId);
                if (unitData.UnitCategory == _eUnitCategory)
                    result.Add(q2);
            }

            if (_eUnitCategory == EUnitCategory.Structure)
            {
                result.AddRange(from q in m_dPlacedTerrainObjects.Values where q.Type == EEntityType.Mud || q.Type == EEntityType.ThornHedge select q);
            }

            return result;
        }

        /// <summary>
        /// The mode-changed callback only runs when the value actually changes. Setting the same
        /// mode again does nothing.
        /// </summary>
        public EBaseViewMode Mode
        {
            get { return m_BaseViewMode; }
            private set
            {
                if (m_BaseViewMode == value)
                {
                    return;
                }

                m_BaseViewMode = value;
                if (m_ModeChanged != null) m_ModeChanged();
            }
        }

        /// <summary>
        /// Only the OwnBase mode counts as the player's own base. Visiting or scouting another base
        /// does not.
        /// </summary>
        public bool IsOwnPlayerBase
        {
            get
            {
                return Mode == EBaseViewMode.OwnBase;
            }
        }

        // returns the decal system for the terrain of this base
        public DecalSystem MainDecalSystem
        {
            get
            {
                return m_VisEnvironment.MainDecalSystem;
            }
        }

        // returns the shadow decal system for the terrain of this base
        public DecalSystem MainShadowDecalSystem
        {
            get
            {
                return m_VisEnvironment.MainShadowDecalSystem;
            }
        }

        public bool ShowBaseUIElements
        {
            get { return m_bShowBaseUIElements; }
        }

        public Random RND
        {
            get { return m_RND; }
        }

        /// <summary>
        /// The terrain width in world units. A width of 40 cells at GridResolution.X 2 gives 80.
        /// </summary>
        public float TerrainSizeX
        {
            get { return m_BaseTerrain.Width*GridResolution.X; }
        }

        public SupportInfoResult CurrentSupportInfo
        {
            get { return m_CurrentSupportResult; }
        }

        /// <summary>
        /// Sends the player to the region view when a super weapon strike on the shown base is
        /// close to its impact time.
        /// </summary>
        private void CheckSuperWeaponImpactIncoming()
        {
            // This is subtracted from the warn time, which is in seconds, to give the start of the
            // alert window.
            var iEscapeWindowMilliseconds = 3.0f;

            var fCurrentTimeInSeconds = Data.DataManager.GetCurrentServerStepAsSeconds();
            // Stays -1 when no base matches the current base type, and in that case the check
            // further down does nothing.
            var fWarnTimeInSeconds = -1.0f;

            uint iTargetPosition = 0;
            if (m_Base != null && CurrentBaseType == ETargetType.PlayerBase)
            {
                iTargetPosition = m_Base.Position;
                // The impact time is the launch step converted to seconds plus the nuke
                // preparation time.
                fWarnTimeInSeconds = DataManager.GetSecondsForSteps(m_Base.SuperWeaponLastIncomingLaunchedStep) +  MDMain.Instance.Nuke.NukePrepareDurationSeconds;
            }
            else if (m_NpcBase  != null)
                if (CurrentBaseType == ETargetType.NPCBase || CurrentBaseType == ETargetType.OwnFort)
                {
                    iTargetPosition = m_NpcBase.Position;
                    fWarnTimeInSeconds = DataManager.GetSecondsForSteps(m_NpcBase.SuperWeaponLastIncomingLaunchedStep)+MDMain.Instance.Nuke.NukePrepareDurationSeconds;
                }

            if (fWarnTimeInSeconds > 0)
            {
                // Example: a launch at 100 s with 30 s of preparation gives a warn time of 130.
                // Any call with a server time from 127 to 130 inclusive switches the view and
                // focuses the region map on the target cell.
                if (fCurrentTimeInSeconds >= fWarnTimeInSeconds - iEscapeWindowMilliseconds && fCurrentTimeInSeconds <= fWarnTimeInSeconds)
                {
                    Application.Instance.SwitchToView(EViewType.Region);
                    Application.Instance.RegionView.FocusGridPosition(iTargetPosition);
                    Application.Instance.MainUI.ShowFadingErrorText(Localization.Translate("SuperWeaponIncomingWarning"), "CodeRed");
                }
            }
        }

        /// <summary>
        ///     Show warning notification if the they base is under attack.
        /// </summary>
        private bool CheckIncomingAttacksPlayerBase()
        {
            var isUnderAttack = false;
            if (m_Base != null)
            {
                if (m_Base.IncomingAttackId > 0)
                {
                    // NPC attackers are shown under a translated faction label. A player attacker
                    // is shown by name. A blank player name leaves the label empty.
                    var userName = "";

                    if (m_Base.IncomingAttackIsNPC)
                    {
                        userName = SyraLin.Localization.Localization.Translate("npcFaction");
                    }
                    else if (!string.IsNullOrWhiteSpace(m_Base.IncomingAttackPlayerName))
                    {
                        userName = m_Base.IncomingAttackPlayerName;
                    }

                    // Accepting switches to spectating the combat. After that switch, the selected
                    // base is set to the revenge-attack state for quick attack. The base id is
                    // read when the callback runs and falls back to 0 if m_Base is null by then.
                    Application.Instance.MainUI.UnderAttackOverlayWindow.OpenBase(
                                                                                  userName,
                                                                                  () =>
                                                                                  Application.Instance.SwitchToView(
                                                                                                                    EViewType
                                                                                                                        .Combat,
                                                                                                                    new CombatViewParameter(
                                                                                                                                            ECombatMode
                                                                                                                                                .Spectate,
                                                                                                                                            m_Base
                                                                                                                                                .Id,
                                                                                                                                            ETargetType
                                                                                                                                                .PlayerBase),
                                                                                                                    null,
                                                                                                                    () =>
                                                                                                                    Data
                                                                                                                        .DataManager
                                                                                                                        .SetSelectedBaseState(
                                                                                                                                              m_Base
                                                                                                                                                  ?.Id
                                                                                                                                                  ??
                                                                                                                                                  0,
                                                                                                                                              GameStaticData
                                                                                                                                                  .EBaseState
                                                                                                                                                  .RevengeAttack,
                                                                                                                                              BaseRevengeStateMessage
                                                                                                                                                  .EBaseRevengeReason
                                                                                                                                                  .UnderAttack,
                                                                                                                                              ECombatMode
                                                                                                                                                  .QuickAttack,
                                                                                                                                              GameStaticData
                                                                                                                                                  .EWorldMapSelectionType
                                                                                                                                                  .None)));
                    isUnderAttack = true;
                }
            }
            return isUnderAttack;
        }

        /// <summary>
        ///     Returns the center position of the specified grid field.
        /// </summary>
        public override Vector3 GetGridFieldCenter(IntVector2 _gridPosition)
        {
            // The cell (3,4) gives (3.5, 0, 3.5) before scaling, and (7, 0, 7) after scaling by 2
            // on each axis. X moves half a cell forward and the second axis moves half a cell
            // back.
            return new Vector3(_gridPosition.X + 0.5f, 0, _gridPosition.Y - 0.5f)*GridResolution;
        }

        #endregion

        #region Resource helper

        /// <summary>
        /// Returns EResourceType.None when no resource is placed at the cell.
        /// </summary>
        public EResourceType GetResourceTypeOnGridCoord(int _iX, int _iY)
        {
            VisResource res;
            return m_dPlacedRessources.TryGetValue(new IntVector2(_iX, _iY), out res) ? res.ResourceType : EResourceType.None;
        }

        public VisResource GetResourceOnGridCoord(int _iX, int _iY)
        {
            return GetResourceOnGridCoord(new IntVector2(_iX, _iY));
        }

        /// <summary>
        /// Returns null for a cell with no resource. Both coordinate overloads end up here.
        /// </summary>
        public VisResource GetResourceOnGridCoord(IntVector2 _positionGrid)
        {
            VisResource res;
            return m_dPlacedRessources.TryGetValue(_positionGrid, out res) ? res : null;
        }

        #endregion

        #region HomeBaseResearch

        /// <summary>
        /// The first building that passes IsDefenseResearch is cached. If the cached building has
        /// been disposed, the cache is cleared and this call returns null. The next call searches
        /// again.
        /// </summary>
        public VisBuilding DefenseResearchBuilding
        {
            get
            {
                if (m_DefenseResearchBuilding == null)
                    m_DefenseResearchBuilding =
                        m_PlacedBuildings.FirstOrDefault(
                                                         q =>
                                                         q.BuildingObject.IsDefenseResearch());
                else if (m_DefenseResearchBuilding.IsDisposed) m_DefenseResearchBuilding = null;
                return m_DefenseResearchBuilding;
            }
        }

        public VisBuilding OffenseResearchBuilding
        {
            get
            {
                if (m_OffenseResearchBuilding == null)
                    m_OffenseResearchBuilding =
                        m_PlacedBuildings.FirstOrDefault(
                                                         q =>
                                                         q.BuildingObject.IsOffenseResearch());
                else if (m_OffenseResearchBuilding.IsDisposed) m_OffenseResearchBuilding = null;
                return m_OffenseResearchBuilding;
            }
        }

        /// <summary>
        /// Offense and Defense map to their research buildings. Any other research type returns
        /// null.
        /// </summary>
        public VisBuilding GetUnitResearchBuilding(ELevelUpResearchType _eUnitLevelUpResearchType)
        {
            switch (_eUnitLevelUpResearchType)
            {
                case ELevelUpResearchType.Offense:
                    return OffenseResearchBuilding;
                case ELevelUpResearchType.Defense:
                    return DefenseResearchBuilding;
            }
            return null;
        }

        /// <summary>
        /// The nuclear power plant is cached the same way: a disposed cached building yields null
        /// once, and the next call searches again.
        /// </summary>
        public VisBuilding NuclearPowerPlant
        {
            get
            {
                if (m_NuclearPowerPlant == null)
                    m_NuclearPowerPlant =
                        m_PlacedBuildings.FirstOrDefault(
                                                         q =>
                                                         q.BuildingObject.IsNuclearPowerPlant());
                else if (m_NuclearPowerPlant.IsDisposed) m_NuclearPowerPlant = null;
                return m_NuclearPowerPlant;
            }
        }

        #endregion HomeBaseResearch

        #region RandomLayout

        /// <summary>
        /// The layout array is indexed directly, so a position outside its bounds throws
        /// IndexOutOfRangeException.
        /// </summary>
        public int GetRandomGridValue(IntVector2 _positionGrid)
        {
            return m_RandomLayout[_positionGrid.X, _positionGrid.Y];
        }

        #endregion

        #region Cheats

        /// <summary>
        /// Applies a debug cheat. Only BaseHideUpgradeMarker is handled; any other cheat value is
        /// ignored.
        /// </summary>
        public void Cheat(ECheat _cheat, bool _bIsEnabled)
        {
            switch (_cheat)
            {
                case ECheat.BaseHideUpgradeMarker:
                    // Enabling the cheat detaches every building's state indicator. Disabling it
                    // reattaches each indicator and reruns the upgrade check, so the markers are
                    // correct again.
                    if (_bIsEnabled)
                    {
                        foreach (var building in m_PlacedBuildings)
                        {
                            if (building.BuildingStateIndicator != null)
                                building.BuildingStateIndicator.Detach();
                        }
                    }
                    else
                    {
                        foreach (var building in m_PlacedBuildings)
                        {
                            if (building.BuildingStateIndicator != null)
                                building.BuildingStateIndicator.AttachAndShow();
                            building.CheckBuildingUpgradesAvailable();
                        }
                    }
                    break;
            }
        }

        #endregion

        public EAssetType AssetType { get; private set; }

        public BoundingRect CurrentBuildAreaRect { get
        {
                return m_VisEnvironment.AreaBase;
        } }

        /// <summary>
        /// Set by a double tap and cleared by the next release. While set, it stops the pinch
        /// actions in multitouch input.
        /// </summary>
        public bool BlockDoubleTapScaling
        {
            get { return m_BlockDoubleTapScaling; }
            set { m_BlockDoubleTapScaling = value; }
        }

        /// <summary>
        /// Assigning the entity that is already selected deselects it. The change callback then
        /// receives (that entity, null). Assigning null when nothing is selected does nothing.
        /// </summary>
        public VisEntity SelectedEntity
        {
            get
            {
                return m_SelectedEntity;
            }

            set
            {
                // This is a toggle. The recursive assignment of null goes down the change branch,
                // so the callback still fires.
                if (m_SelectedEntity == value)
                {
                    if (m_SelectedEntity != null)
                    {
                        SelectedEntity = null;
                    }
                }
                else
                {
                    // The previous value is kept so that the callback receives both the old and
                    // the new selection.
                    var old = m_SelectedEntity;
                    m_SelectedEntity = value;

                    if (m_SelectedEntityChanged != null)
                        m_SelectedEntityChanged(old, m_SelectedEntity);
                }
            }
        }

        /// <summary>
        /// The base camera is cast with as, so this returns null if the stored camera is not a
        /// VisCamera.
        /// </summary>
        public VisCamera Camera
        {
            get { return base.Camera as VisCamera; }
            private set { base.Camera = value; }
        }

        public List<VisBuilding> PlacedBuildings
        {
            get { return m_PlacedBuildings; }
        }

        public Dictionary<IntVector2, VisResource> PlacedRessources
        {
            get { return m_dPlacedRessources; }
        }

        public Dictionary<IntVector2, VisTerrainObject> PlacedTerrainObjects
        {
            get { return m_dPlacedTerrainObjects; }
        }

        public List<VisSpawner> PlacedSpawners
        {
            get { return m_aPlacedSpawners; }
        }

        public Dictionary<IntVector2, VisRuin> PlacedRuins
        {
            get { return m_dPlacedRuins; }
        }

        public IBase GameBase
        {
            get { return m_Base; }
        }

        public INPCBase NpcBase
        {
            get { return m_NpcBase; }
        }

        public BaseUI UI
        {
            get { return m_UI; }
            set { m_UI = value; }
        }

        public long CurrentBaseId
        {
            get { return m_iCurrentBaseId; }
            set
            {
                // Only a different id sets m_bBaseChanged. Reassigning the current id leaves the
                // flag as it is.
                if (m_iCurrentBaseId == value) return;

                m_iCurrentBaseId = value;
                m_bBaseChanged = true;
            }
        }

        public ETargetType CurrentBaseType { get; private set; }

        public BoundingBox SceneBoundingBox { get; private set; }

        #region Overrides

        public override ResourceSet ResourceSet { get 
        {
            return s_ResourceSet;
        } }

        #endregion

        /// <summary>
        /// Support info changes only re-evaluate the current achievement when the player is on
        /// their own base.
        /// </summary>
        private void OnSupportInfoChanged(SupportInfoResult _param)
        {
            if (IsOwnPlayerBase)
                AchievementController.Instance.UpdateCurrentAchievement();
        }
    }
}
