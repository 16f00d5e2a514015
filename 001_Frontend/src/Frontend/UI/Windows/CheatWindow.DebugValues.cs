/*
 * Pushes the cheat window's debug state into its NUI controls by writing text, switch indices and
 * enabled flags onto proxies that are looked up by strings built from the window's Name plus a
 * control path. Data flows one way: values come from the active view, the camera, the player, the
 * story event manager or the window's m_ fields, and are turned into strings. Methods without a
 * factory parameter open their own NuiManager.Instance.SendUpdate callback. Methods that take a
 * ProxyFactory open none, so they must be called from inside a SendUpdate callback that is already
 * running.
 */
using System;
using Magma.NUI;
using Magma.NUI.Proxy;
using SyraLin.Input;
using SyraLin.Math;
using SimulationShared;
using Frontend.Data;
using Frontend.View;
using Frontend.MDExtensions;
using GameStaticData;
using System.Collections.Generic;

namespace Frontend.UI.Windows
{
    public partial class CheatWindow : Window<MainUI>
    {
        /// <summary>
        /// Copies the lighting settings of whichever view is active into the m_Debug fields, then
        /// shows those fields in the scene-data text boxes. The Region case sets no cloud,
        /// shadow-opacity or light-scale values, so those boxes keep showing what the last Base or
        /// Combat call, or the fields' initial values, left there. For any other view type nothing
        /// is copied, but the old field values are still sent.
        /// </summary>
        private void UpdateDebugValues()
        {
            switch (Application.Instance.CurrentViewType)
            {
                case EViewType.Base:
                    m_DebugAmbientLightColor = Application.Instance.BaseView.AmbientLightColor;
                    m_DebugDiffuseLightColor = Application.Instance.BaseView.DiffuseLightColor;
                    m_DebugDiffuseLightDirection = Application.Instance.BaseView.DiffuseLightDirection;
                    m_DebugFogColor = Application.Instance.BaseView.FogColor;
                    m_DebugFogParameterMin = Application.Instance.BaseView.FogParameterMin;
                    m_DebugFogParameterMax = Application.Instance.BaseView.FogParameterMax;
                    m_DebugCloudParameter = Application.Instance.BaseView.CloudParameter;
                    m_DebugShadowOpacity = Application.Instance.BaseView.ShadowOpacity;
                    m_DebugLightScale = Application.Instance.BaseView.LightScale;
                    // Base and Combat have no ground texture repeat, so the box shows -1 for them;
                    // only Region supplies a real value.
                    m_DebugTextureRepeat = -1;
                    break;

                case EViewType.Region:
                    m_DebugAmbientLightColor = Application.Instance.RegionView.AmbientLightColor;
                    m_DebugDiffuseLightColor = Application.Instance.RegionView.DiffuseLightColor;
                    m_DebugDiffuseLightDirection = Application.Instance.RegionView.DiffuseLightDirection;
                    m_DebugFogColor = Application.Instance.RegionView.FogColor;
                    m_DebugFogParameterMin = Application.Instance.RegionView.FogParameterMin;
                    m_DebugFogParameterMax = Application.Instance.RegionView.FogParameterMax;
                    m_DebugTextureRepeat = Application.Instance.RegionView.GroundTextureRepeat;
                    break;

                case EViewType.Combat:
                    m_DebugAmbientLightColor = Application.Instance.CombatView.AmbientLightColor;
                    m_DebugDiffuseLightColor = Application.Instance.CombatView.DiffuseLightColor;
                    m_DebugDiffuseLightDirection = Application.Instance.CombatView.DiffuseLightDirection;
                    m_DebugFogColor = Application.Instance.CombatView.FogColor;
                    m_DebugFogParameterMin = Application.Instance.CombatView.FogParameterMin;
                    m_DebugFogParameterMax = Application.Instance.CombatView.FogParameterMax;
                    m_DebugCloudParameter = Application.Instance.CombatView.CloudParameter;
                    m_DebugShadowOpacity = Application.Instance.CombatView.ShadowOpacity;
                    m_DebugLightScale = Application.Instance.CombatView.LightScale;
                    m_DebugTextureRepeat = -1;
                    break;

                default:
                    break;
            }

            // The callback reads the m_Debug fields when it runs, not when it is queued. Field
            // changes made before it runs therefore show up in the controls.
            NuiManager.Instance.SendUpdate(_factory => {
                var proxyAmbientColorR = _factory.Create<TextBoxProxy>(Name + "@txtAmbientR");
                var proxyAmbientColorG = _factory.Create<TextBoxProxy>(Name + "@txtAmbientG");
                var proxyAmbientColorB = _factory.Create<TextBoxProxy>(Name + "@txtAmbientB");

                var proxyDiffuseColorR = _factory.Create<TextBoxProxy>(Name + "@txtDiffuseR");
                var proxyDiffuseColorG = _factory.Create<TextBoxProxy>(Name + "@txtDiffuseG");
                var proxyDiffuseColorB = _factory.Create<TextBoxProxy>(Name + "@txtDiffuseB");
                var proxyDiffuseDirectionX = _factory.Create<TextBoxProxy>(Name + "@txtDiffuseX");
                var proxyDiffuseDirectionY = _factory.Create<TextBoxProxy>(Name + "@txtDiffuseY");
                var proxyDiffuseDirectionZ = _factory.Create<TextBoxProxy>(Name + "@txtDiffuseZ");

                var proxyFogR = _factory.Create<TextBoxProxy>(Name + "@txtFogR");
                var proxyFogG = _factory.Create<TextBoxProxy>(Name + "@txtFogG");
                var proxyFogB = _factory.Create<TextBoxProxy>(Name + "@txtFogB");
                var proxyFogFrontMin = _factory.Create<TextBoxProxy>(Name + "@txtFogFrontMin");
                var proxyFogFrontMax = _factory.Create<TextBoxProxy>(Name + "@txtFogFrontMax");
                var proxyFogBackMin = _factory.Create<TextBoxProxy>(Name + "@txtFogBackMin");
                var proxyFogBackMax = _factory.Create<TextBoxProxy>(Name + "@txtFogBackMax");

                var proxyMiscTextureRepeat = _factory.Create<TextBoxProxy>(Name + "@txtTextureRepeat");

                var proxyLightRightScale = _factory.Create<TextBoxProxy>(Name + "@txtLightScaleX");
                var proxyLightLeftScale = _factory.Create<TextBoxProxy>(Name + "@txtLightScaleY");
                var proxyLightDirectionScale = _factory.Create<TextBoxProxy>(Name + "@txtLightScaleZ");

                var proxyShadowOpacity = _factory.Create<TextBoxProxy>(Name + "@txtShadowOpacity");

                var proxyCloud1 = _factory.Create<TextBoxProxy>(Name + "@txtCloud1");
                var proxyCloud2 = _factory.Create<TextBoxProxy>(Name + "@txtCloud2");

                // Plain ToString() formats with the current culture, so the decimal separator
                // depends on the machine. A parser of these boxes has to use the same culture;
                // UpdateGameFlags uses the invariant culture instead.
                proxyAmbientColorR.Text = m_DebugAmbientLightColor.X.ToString();
                proxyAmbientColorG.Text = m_DebugAmbientLightColor.Y.ToString();
                proxyAmbientColorB.Text = m_DebugAmbientLightColor.Z.ToString();

                proxyDiffuseColorR.Text = m_DebugDiffuseLightColor.X.ToString();
                proxyDiffuseColorG.Text = m_DebugDiffuseLightColor.Y.ToString();
                proxyDiffuseColorB.Text = m_DebugDiffuseLightColor.Z.ToString();
                proxyDiffuseDirectionX.Text = m_DebugDiffuseLightDirection.X.ToString();
                proxyDiffuseDirectionY.Text = m_DebugDiffuseLightDirection.Y.ToString();
                proxyDiffuseDirectionZ.Text = m_DebugDiffuseLightDirection.Z.ToString();

                proxyFogR.Text = m_DebugFogColor.X.ToString();
                proxyFogG.Text = m_DebugFogColor.Y.ToString();
                proxyFogB.Text = m_DebugFogColor.Z.ToString();
                // Each fog parameter vector holds the front value in X and the back value in Y.
                // Min.X goes to FrontMin and Min.Y to BackMin, then Max.X to FrontMax and Max.Y to
                // BackMax.
                proxyFogFrontMin.Text = m_DebugFogParameterMin.X.ToString();
                proxyFogBackMin.Text = m_DebugFogParameterMin.Y.ToString();
                proxyFogFrontMax.Text = m_DebugFogParameterMax.X.ToString();
                proxyFogBackMax.Text = m_DebugFogParameterMax.Y.ToString();

                proxyMiscTextureRepeat.Text = m_DebugTextureRepeat.ToString();
                proxyShadowOpacity.Text = m_DebugShadowOpacity.ToString();

                // The X, Y and Z components of LightScale go to the controls ending ScaleX, ScaleY
                // and ScaleZ, whatever the local variable names say.
                proxyLightRightScale.Text = m_DebugLightScale.X.ToString();
                proxyLightLeftScale.Text = m_DebugLightScale.Y.ToString();
                proxyLightDirectionScale.Text = m_DebugLightScale.Z.ToString();

                // Only X and Y of the cloud parameter are shown, in the two boxes Cloud1 and
                // Cloud2.
                proxyCloud1.Text = m_DebugCloudParameter.X.ToString();
                proxyCloud2.Text = m_DebugCloudParameter.Y.ToString();
            });
        }

        /// <summary>
        /// Takes no action on the result, whether it is true or false.
        /// </summary>
        private static void OnEventCompleted(bool res)
        {
        }

        /// <summary>
        /// Takes no action on the result, whether it is true or false.
        /// </summary>
        private static void OnEventEnded(bool res)
        {
        }

        /// <summary>
        /// Shows the text briefly as fading error text in the "CodeRed" style on the main UI.
        /// </summary>
        private static void ShowResultForUserToast(string result)
        {
            Application.Instance.MainUI.ShowFadingErrorText(result, "CodeRed");
        }

        /// <summary>
        /// Behaves exactly like ShowResultForUserToast: same call, same "CodeRed" style.
        /// </summary>
        private static void ShowResultForUserToast2(string result)
        {
            Application.Instance.MainUI.ShowFadingErrorText(result, "CodeRed");
        }

        /// <summary>
        /// Returns the UI order stored in the unit's visuals. It throws NullReferenceException if
        /// mdUnit or its Visuals is null.
        /// </summary>
        private static int GetUnitUIOrder(MDUnit mdUnit)
        {
            return mdUnit.Visuals.UIOrder;
        }

        /// <summary>
        /// Same lookup as GetUnitUIOrder, for a tactical weapon; a null tw or Visuals throws in the
        /// same way.
        /// </summary>
        private static int GetTacticalWeaponUIOrder(MDTacticalWeapon tw)
        {
            return tw.Visuals.UIOrder;
        }

        /// <summary>
        /// Starts a request for the localized title of m_iSelectedStoryID, then fills the
        /// story-info and start-date labels. The callback only closes the Begin/End pair; it does
        /// not update any label.
        /// </summary>
        private void UpdateStoryEventInfo()
        {
            DataManager.GameStateChannel.BeginStoryEventLocaDescriptionTitleGet(new int[] { m_iSelectedStoryID }, (a) =>
            {
                DataManager.GameStateChannel.EndStoryEventLocaDescriptionTitleGet(a);
            });

            // The headline is read right after the request starts, not inside its callback, so the
            // label gets whatever ActiveStoryEvent holds at this moment. ActiveStoryEvent must not
            // be null here or this line throws.
            var txt = Application.Instance.StoryEventManager.ActiveStoryEvent.LocalizedEventHeadline;
            NuiManager.Instance.SendUpdate(_factory =>
            {
                var proxyLabel2 = _factory.Create<LabelProxy>(Name + ".lblStoryInfo@");
                proxyLabel2.Text = txt;
                var proxyLabel3 = _factory.Create<LabelProxy>(Name + ".lblStartDate@");
                // The server start date is converted to local time and formatted as four-digit
                // year, month, day, then 24-hour hours, minutes and seconds.
                proxyLabel3.Text = DataManager.World.ServerInfo.StartDate.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            });
        }

        /// <summary>
        /// Shows the content group for a tab and disables that tab's button. The switch uses the
        /// _tabName argument, but the buttons use m_CurrentTab. Set m_CurrentTab to the matching
        /// ETab before calling, or the visible page and the disabled button will disagree.
        /// </summary>
        private void SwitchTab(string _tabName)
        {
            NuiManager.Instance.SendUpdate(delegate (ProxyFactory _factory)
            {
                var proxyTab = _factory.Create<SwitchProxy>(this.Name + ".swtTabContent@");
                // The switch child is found by prefixing "grp": for example, _tabName "Misc"
                // selects the child "grpMisc".
                proxyTab.SetCurrentIndexByChildName("grp" + _tabName);

                var buttonResources = _factory.Create<ButtonProxy>(this.Name + ".btnTabResources@");
                // Each button is enabled unless it belongs to the current tab. So exactly one of
                // the nine is disabled when m_CurrentTab is one of these values, and none if it is
                // any other value.
                buttonResources.Enabled = m_CurrentTab != ETab.Resources;
                var buttonSceneData = _factory.Create<ButtonProxy>(this.Name + ".btnTabSceneData@");
                buttonSceneData.Enabled = m_CurrentTab != ETab.SceneData;
                var buttonMisc = _factory.Create<ButtonProxy>(this.Name + ".btnTabMisc@");
                buttonMisc.Enabled = m_CurrentTab != ETab.Misc;
                var buttonProgress = _factory.Create<ButtonProxy>(this.Name + ".btnTabProgress@");
                buttonProgress.Enabled = m_CurrentTab != ETab.Progress;
                var buttonInfo = _factory.Create<ButtonProxy>(this.Name + ".btnTabInfo@");
                buttonInfo.Enabled = m_CurrentTab != ETab.Info;
                var buttonCamera = _factory.Create<ButtonProxy>(this.Name + ".btnTabCamera@");
                buttonCamera.Enabled = m_CurrentTab != ETab.Camera;
                var buttonEvents = _factory.Create<ButtonProxy>(this.Name + ".btnTabEvents@");
                buttonEvents.Enabled = m_CurrentTab != ETab.Events;
                var buttonMovie = _factory.Create<ButtonProxy>(this.Name + ".btnTabMovie@");
                buttonMovie.Enabled = m_CurrentTab != ETab.Movie;
                var buttonFlags = _factory.Create<ButtonProxy>(this.Name + ".btnTabFlags@");
                buttonFlags.Enabled = m_CurrentTab != ETab.Flags;
            });
        }



        /// <summary>
        /// Shows the camera's limits, angles, position and zoom in the camera tab.
        /// </summary>
        private void UpdateCameraInfo()
        {
            // The zoom is read and rounded before the callback is queued, to two decimals (1.23456
            // becomes 1.23). The cast throws InvalidCastException if the current view's camera is
            // not a VisCamera.
            float zoomFactor = (float)Math.Round(((Frontend.View.Camera.VisCamera)Application.Instance.CurrentView.Camera).ZoomFactor,2);
            NuiManager.Instance.SendUpdate(delegate (ProxyFactory _factory)
            {
                var swtCameraMove = _factory.Create<SwitchProxy>(Name + "@tbCameraMoveFreeMode");
                // Index 1 selects the free-move state and 0 the other state.
                swtCameraMove.CurrentIndex = m_CameraMoveFreeMode ? 1 : 0;

                var txtCameraPitchMin = _factory.Create<TextBoxProxy>(Name + ".txtCameraPitchMin@");
                txtCameraPitchMin.Text = m_DebugCameraPitch.X.ToString();
                var txtCameraPitchMax = _factory.Create<TextBoxProxy>(Name + ".txtCameraPitchMax@");
                txtCameraPitchMax.Text = m_DebugCameraPitch.Y.ToString();
                var txtCameraHeightMin = _factory.Create<TextBoxProxy>(Name + ".txtCameraHeightMin@");
                txtCameraHeightMin.Text = m_DebugCameraHeight.X.ToString();
                var txtCameraHeightMax = _factory.Create<TextBoxProxy>(Name + ".txtCameraHeightMax@");
                txtCameraHeightMax.Text = m_DebugCameraHeight.Y.ToString();
                var txtCameraAngleX = _factory.Create<TextBoxProxy>(Name + ".txtCameraAngleX@");
                // Angles are stored in radians and shown in degrees: an X angle of π/2 is
                // displayed as 90.
                txtCameraAngleX.Text = MathTools.RadiansToDegrees(m_DebugCameraAngle.X).ToString();
                var txtCameraAngleY = _factory.Create<TextBoxProxy>(Name + ".txtCameraAngleY@");
                txtCameraAngleY.Text = MathTools.RadiansToDegrees(m_DebugCameraAngle.Y).ToString();
                var txtCameraAngleZ = _factory.Create<TextBoxProxy>(Name + ".txtCameraAngleZ@");
                txtCameraAngleZ.Text = MathTools.RadiansToDegrees(m_DebugCameraAngle.Z).ToString();

                var lblCameraX = _factory.Create<LabelProxy>(Name + ".lblCameraX@");
                // The position labels read the live camera position when the callback runs, unlike
                // the zoom label, which uses the value captured before queuing.
                lblCameraX.Text = Application.Instance.CurrentView.Camera.Position.X.ToString();
                var lblCameraY = _factory.Create<LabelProxy>(Name + ".lblCameraY@");
                lblCameraY.Text = Application.Instance.CurrentView.Camera.Position.Y.ToString();
                var lblCameraZ = _factory.Create<LabelProxy>(Name + ".lblCameraZ@");
                lblCameraZ.Text = Application.Instance.CurrentView.Camera.Position.Z.ToString();
                var btnCameraZoom = _factory.Create<LabelProxy>(Name + ".lblCameraZoom@");
                btnCameraZoom.Text = zoomFactor.ToString();
            });
        }

        /// <summary>
        /// Shows the scale-point factor, the spawn-players arguments and one switch per cheat flag,
        /// based on the own player's CheatFlags.
        /// </summary>
        private void UpdateGameFlags()
        {
            SimulationShared.ECheatFlag playerCheatFlags = (SimulationShared.ECheatFlag)DataManager.OwnPlayer.CheatFlags;
            NuiManager.Instance.SendUpdate(delegate (ProxyFactory _factory)
            {
                var txtFx = _factory.Create<TextBoxProxy>(Name + ".txtScalePointFactor@");
                // The invariant culture always formats this value with a dot, for example "1.5",
                // regardless of the machine's locale.
                txtFx.Text = m_fScalePointFactor.ToString(System.Globalization.CultureInfo.InvariantCulture);

                var txtSpawnPlayers = _factory.Create<TextBoxProxy>(Name + ".txtSpawnPlayers@");
                txtSpawnPlayers.Text = m_iSpawnPlayersArg1.ToString();
                var txtSpawnPlayersVariation = _factory.Create<TextBoxProxy>(Name + ".txtSpawnPlayersVariation@");
                txtSpawnPlayersVariation.Text = m_iSpawnPlayersArg2.ToString();

                // Each ECheatFlag value except None gets a switch whose control path contains the
                // enum value's name, for example "...lstCheatFlags.<name>@swtStates". Adding an
                // enum member therefore needs a matching list entry with that name.
                foreach (ECheatFlag value in (ECheatFlag[])Enum.GetValues(typeof(ECheatFlag)))
                {
                    if (value != ECheatFlag.None)
                    {
                        var swtFlag = _factory.Create<SwitchProxy>(Name + ".grpTabMisc.lstCheatFlags." + value + "@swtStates");
                        // Here index 0 means the flag is set and 1 means it is not. That is the
                        // reverse of the camera free-mode switch. For a value that combines
                        // several bits, HasFlag is true only when all of those bits are set.
                        swtFlag.CurrentIndex = playerCheatFlags.HasFlag(value) ? 0 : 1;
                    }
                }
            });
        }

        /// <summary>
        /// Rebuilds the movie-queue list box from m_MovieCameraQueue. It needs a factory from an
        /// open SendUpdate callback.
        /// </summary>
        private void UpdateMovieQueue(ProxyFactory _factory)
        {
            var list = _factory.Create<ListBoxProxy>(Name + "@lstMovieQueue");
            // The list always gets a new children list, so an empty queue produces an empty list
            // box rather than leaving old entries.
            List<ListBoxChild> children = new List<ListBoxChild>(); list.Children = children;
            for (int i =0; i < m_MovieCameraQueue.Count; i++) {
                var buttonName = "QueueItem" + i.ToString();
                // Entry i becomes a "ButtonLabel" child named "QueueItem" plus i: index 2 gives
                // "QueueItem2", whose label and button are then found under that name.
                children.Add(new ListBoxChild("ButtonLabel", buttonName));

                var label = _factory.Create<LabelProxy>(Name + "@" + buttonName + ".lblText");
                // The label shows all seven tuple items joined by commas, each formatted by its
                // own ToString.
                label.Text = String.Join(",", 
                    m_MovieCameraQueue[i].Item1,
                    m_MovieCameraQueue[i].Item2,
                    m_MovieCameraQueue[i].Item3,
                    m_MovieCameraQueue[i].Item4, 
                    m_MovieCameraQueue[i].Item5, 
                    m_MovieCameraQueue[i].Item6,
                    m_MovieCameraQueue[i].Item7
                );

                var button = _factory.Create<ButtonProxy>(Name + ".lstMovieQueue@" + buttonName);
                // The tag holds the entry's queue index as a string, so a click can be mapped back
                // to m_MovieCameraQueue[i].
                button.Tag = i.ToString();
            }
        }


        /// <summary>
        /// Writes the X, Y and Z of the camera-move source position into three boxes, using the
        /// current-culture ToString. Call it inside a SendUpdate callback.
        /// </summary>
        private void UpdateTextboxCameraMoveSource(ProxyFactory _factory)
        {
            var swtSourceX = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceX");
            swtSourceX.Text = m_CameraMovePositionSource.X.ToString();
            var swtSourceY = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceY");
            swtSourceY.Text = m_CameraMovePositionSource.Y.ToString();
            var swtSourceZ = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceZ");
            swtSourceZ.Text = m_CameraMovePositionSource.Z.ToString();
        }

        /// <summary>
        /// Same as UpdateTextboxCameraMoveSource, for the target position.
        /// </summary>
        private void UpdateTextboxCameraMoveTarget(ProxyFactory _factory)
        {
            var swtTargetX = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetX");
            swtTargetX.Text = m_CameraMovePositionTarget.X.ToString();
            var swtTargetY = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetY");
            swtTargetY.Text = m_CameraMovePositionTarget.Y.ToString();
            var swtTargetZ = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetZ");
            swtTargetZ.Text = m_CameraMovePositionTarget.Z.ToString();
        }

        /// <summary>
        /// Shows the source zoom factor. It must run inside a SendUpdate callback.
        /// </summary>
        private void UpdateTextboxCameraZoomFactorSource(ProxyFactory _factory)
        {
            var swtSourceZoomFactor = _factory.Create<TextBoxProxy>(Name + "@txtCameraZoomFactorSource");
            swtSourceZoomFactor.Text = m_CameraZoomFactorSource.ToString();
        }


        /// <summary>
        /// Shows the target zoom factor. It must run inside a SendUpdate callback.
        /// </summary>
        private void UpdateTextboxCameraZoomFactorTarget(ProxyFactory _factory)
        {
            var swtTargetZoomFactor = _factory.Create<TextBoxProxy>(Name + "@txtCameraZoomFactorTarget");
            swtTargetZoomFactor.Text = m_CameraZoomFactorTarget.ToString();
        }

        /// <summary>
        /// Shows the last combat report text. Unlike most controls here, this one is addressed by
        /// its full group path.
        /// </summary>
        private void UpdateCombatReport(ProxyFactory _factory)
        {
            var txtDump = _factory.Create<TextBoxProxy>(Name + ".grpContent.swtTabContent.grpTabMisc.txtCombatReport@");
            // A null report is shown as an empty box.
            txtDump.Text = m_sReportDump ?? String.Empty;
        }

        /// <summary>
        /// Fills the NPC-generator, conquer-fort and time-jump boxes from the selected values. It
        /// must run inside a SendUpdate callback.
        /// </summary>
        private void UpdateTextboxesNPCGenerator(ProxyFactory _factory)
        {
            var swtSelectedLevel = _factory.Create<TextBoxProxy>(Name + ".txtNPCType@");
            // The level string is assigned as it is, so it may be null.
            swtSelectedLevel.Text = m_sSelectedLevel;
            var swtConquerFortRange = _factory.Create<TextBoxProxy>(Name + ".txtConquerFortRange@");
            swtConquerFortRange.Text = m_iSelectedConquerFortRange.ToString();
            var swtConquerFortTimeOffset = _factory.Create<TextBoxProxy>(Name + ".txtConquerFortTimeOffset@");
            swtConquerFortTimeOffset.Text = m_iSelectedConquerFortMinutesOffset.ToString();
            var swtTimeJumpHours = _factory.Create<TextBoxProxy>(Name + ".txtTimeJumpHours@");
            // The float hours use the current-culture ToString, like most numeric boxes in this
            // window.
            swtTimeJumpHours.Text = m_fSelectedTimeJumpHours.ToString();
        }
    }
}
