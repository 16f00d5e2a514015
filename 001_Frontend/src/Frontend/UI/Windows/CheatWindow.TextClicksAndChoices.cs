/*
 * Cheat-window handlers that turn text-field edits into stored debug values and fill or update the
 * window's lists and choice labels through NuiManager.Instance.SendUpdate. OnTextClicked parses
 * the text of the field named by the event source into the matching m_ field.
 * OnVisibleItemsChanged rebuilds the FTUE-phase, item and boss button lists from MDMain.Instance
 * data. The upgrade picker runs in steps: ShowUpgradeTypeChoice lists the upgrade types,
 * SetUpgradeType stores the chosen type and clears the upgrade, and SetUpgrade then reads
 * m_eSelectedUpgradeType to parse and label the upgrade. Most methods first check
 * Version.UseOldVersion and, if it is set, pass the work to a separate callback and return.
 */
using Frontend.Data;
using Frontend.DataExtensions;
using Frontend.View;
using Frontend.View.Base;
using Frontend.View.Base.VisEntities;
using GameState;
using GameStaticData;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using SyraLin.Localization;
using SyraLin.Math;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Frontend.UI.Windows
{
    public partial class CheatWindow : Window<MainUI>
    {
        /// <summary>
        /// Handles a text event from one of the window's input fields, and the event's SourceName
        /// picks which field is updated. Most cases keep the field's previous value when the text
        /// doesn't parse, so clearing or mistyping a box changes nothing. txtLootContingent is the
        /// exception.
        /// </summary>
        private void OnTextClicked(EventProperties _eventProperties)
        {
            // When Version.UseOldVersion is set, the whole event goes to
            // OnTextInputEventChangedHandler and none of the cases below run.
            if (Version.UseOldVersion)
            {
                OnTextInputEventChangedHandler(_eventProperties);
                return;
            }

            // The cast assumes the event carries TextEventData. Any other Data type throws an
            // InvalidCastException here, before the switch is reached.
            var args = (TextEventData)_eventProperties.Data;

            // Source names with no matching case fall through the switch and are ignored.
            switch (_eventProperties.SourceName)
            {
                #region PlayerCheats

                // Plain int.TryParse uses NumberStyles.Integer and the current culture, so "12" is
                // accepted but "12.0" or "1,000" is rejected and the old value stays.
                case "txtSpawnPlayers":
                    int iSpawnPlayersArg1;
                    if (int.TryParse(args.Text, out iSpawnPlayersArg1))
                    {
                        m_iSpawnPlayersArg1 = iSpawnPlayersArg1;
                    }
                    break;

                case "txtSpawnPlayersVariation":
                    int iSpawnPlayersArg2;
                    if (int.TryParse(args.Text, out iSpawnPlayersArg2))
                    {
                        m_iSpawnPlayersArg2 = iSpawnPlayersArg2;
                    }
                    break;
                
                case "txtCheatParameter":
                    int iCheatParameter;
                    if (int.TryParse(args.Text, out iCheatParameter))
                    {
                        m_CheatParameter = iCheatParameter;
                    }
                    break;

                #endregion PlayerCheats

                #region GraphicsCheats

                // Float fields here use the invariant culture with thousands separators allowed,
                // so "0.5" is 0.5 on every system, while "1,5" is read as 15, not 1.5. Each colour
                // box writes one component: R to X, G to Y, B to Z, leaving the other two as they
                // were.
                case "txtAmbientR":
                    float fAmbientR;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fAmbientR))
                    {
                        m_DebugAmbientLightColor.X = fAmbientR;
                    }
                    break;
                case "txtAmbientG":
                    float fAmbientG;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fAmbientG))
                    {
                        m_DebugAmbientLightColor.Y = fAmbientG;
                    }
                    break;
                case "txtAmbientB":
                    float fAmbientB;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fAmbientB))
                    {
                        m_DebugAmbientLightColor.Z = fAmbientB;
                    }
                    break;

                // Diffuse colour and direction are two separate vectors. R, G and B fill
                // m_DebugDiffuseLightColor, while X, Y and Z fill m_DebugDiffuseLightDirection.
                case "txtDiffuseR":
                    float fDiffuseR;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fDiffuseR))
                    {
                        m_DebugDiffuseLightColor.X = fDiffuseR;
                    }
                    break;
                case "txtDiffuseG":
                    float fDiffuseG;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fDiffuseG))
                    {
                        m_DebugDiffuseLightColor.Y = fDiffuseG;
                    }
                    break;
                case "txtDiffuseB":
                    float fDiffuseB;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fDiffuseB))
                    {
                        m_DebugDiffuseLightColor.Z = fDiffuseB;
                    }
                    break;
                case "txtDiffuseX":
                    float fDiffuseX;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fDiffuseX))
                    {
                        m_DebugDiffuseLightDirection.X = fDiffuseX;
                    }
                    break;
                case "txtDiffuseY":
                    float fDiffuseY;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fDiffuseY))
                    {
                        m_DebugDiffuseLightDirection.Y = fDiffuseY;
                    }
                    break;
                case "txtDiffuseZ":
                    float fDiffuseZ;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fDiffuseZ))
                    {
                        m_DebugDiffuseLightDirection.Z = fDiffuseZ;
                    }
                    break;

                case "txtFogR":
                    float fFogR;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fFogR))
                    {
                        m_DebugFogColor.X = fFogR;
                    }
                    break;
                case "txtFogG":
                    float fFogG;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fFogG))
                    {
                        m_DebugFogColor.Y = fFogG;
                    }
                    break;
                case "txtFogB":
                    float fFogB;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fFogB))
                    {
                        m_DebugFogColor.Z = fFogB;
                    }
                    break;
                // Front values go to the X component and back values to the Y component of the min
                // and max fog vectors.
                case "txtFogFrontMin":
                    float fFogFrontMin;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fFogFrontMin))
                    {
                        m_DebugFogParameterMin.X = fFogFrontMin;
                    }
                    break;
                case "txtFogBackMin":
                    float fFogBackMin;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fFogBackMin))
                    {
                        m_DebugFogParameterMin.Y = fFogBackMin;
                    }
                    break;
                case "txtFogFrontMax":
                    float fFogFrontMax;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fFogFrontMax))
                    {
                        m_DebugFogParameterMax.X = fFogFrontMax;
                    }
                    break;
                case "txtFogBackMax":
                    float fFogBackMax;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fFogBackMax))
                    {
                        m_DebugFogParameterMax.Y = fFogBackMax;
                    }
                    break;

                case "txtTextureRepeat":
                    float fDebugTextureRepeat;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fDebugTextureRepeat))
                    {
                        m_DebugTextureRepeat = fDebugTextureRepeat;
                    }
                    break;

                // Unlike its neighbours, this parse uses the current culture and the default float
                // style. On a system whose culture uses a decimal comma, "0,5" is 0.5 here, while
                // an invariant-culture field would read it as 5.
                case "txtShadowOpacity":
                    float fDebugShadowOpacity;
                    if (float.TryParse(args.Text, out fDebugShadowOpacity))
                    {
                        m_DebugShadowOpacity = fDebugShadowOpacity;
                    }
                    break;

                case "txtScalePointFactor":
                    float fScalePointFactor;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fScalePointFactor))
                    {
                        m_fScalePointFactor = fScalePointFactor;
                    }
                    break;

                #endregion GraphicsCheats

                #region MapCheats

                // Integer ids use the current culture. A blank or non-numeric box keeps the
                // previously selected POI id.
                case "txtPOIId":
                    int iPOIId;
                    if (int.TryParse(args.Text, out iPOIId))
                    {
                        m_iSelectedPOIId = iPOIId;
                    }
                    break;

                // Cloud values also use the current culture. The two boxes set the X and Y parts
                // of m_DebugCloudParameter.
                case "txtCloud1":
                    float fCloud1;
                    if (float.TryParse(args.Text, out fCloud1))
                    {
                        m_DebugCloudParameter.X = fCloud1;
                    }
                    break;
                case "txtCloud2":
                    float fCloud2;
                    if (float.TryParse(args.Text, out fCloud2))
                    {
                        m_DebugCloudParameter.Y = fCloud2;
                    }
                    break;

                #endregion MapCheats

                #region CombatManagerCheats

                // These cases store the raw text without any parsing or check, so an empty box
                // stores an empty string. txtNPCType writes into m_sSelectedLevel.
                case "txtNPCType":
                    m_sSelectedLevel = args.Text;
                    break;

                case "txtItemAmount":
                    m_sSelectedAmount = args.Text;
                    break;
                case "txtCombatReport":

                    m_sReportDump = args.Text;
                    break;

                #endregion CombatManagerCheats

                #region CameraManagerCheats

                // int.TryParse with NumberStyles.Float allows float-style notation such as a
                // decimal point or exponent in the invariant culture. Text that doesn't yield an
                // integer still fails and keeps the old pitch. Min goes to X and max to Y.
                case "txtCameraPitchMin":
                    int iCameraPitchMin;
                    if (int.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out iCameraPitchMin))
                    {
                        m_DebugCameraPitch.X = iCameraPitchMin;
                    }
                    break;
                case "txtCameraPitchMax":
                    int iCameraPitchMax;
                    if (int.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out iCameraPitchMax))
                    {
                        m_DebugCameraPitch.Y = iCameraPitchMax;
                    }
                    break;

                #endregion CameraManagerCheats

                #region StoryManagerCheats

                // The story fields parse as plain integers in the current culture, and each writes
                // its own field. txtConquerFortTimeOffset goes to
                // m_iSelectedConquerFortMinutesOffset, and txtStoryResetId goes to
                // m_iSelectedReadResetId.
                case "txtStoryID":
                    int iStoryID;
                    if (int.TryParse(args.Text, out iStoryID))
                    {
                        m_iSelectedStoryID = iStoryID;
                    }
                    break;
                case "txtStoryDelay":
                    int iStoryDelay;
                    if (int.TryParse(args.Text, out iStoryDelay))
                    {
                        m_iSelectedStoryDelay = iStoryDelay;
                    }
                    break;
                case "txtStoryDuration":
                    int iStoryDuration;
                    if (int.TryParse(args.Text, out iStoryDuration))
                    {
                        m_iSelectedStoryDuration = iStoryDuration;
                    }
                    break;
                case "txtConquerFortRange":
                    int iConquerFortRange;
                    if (int.TryParse(args.Text, out iConquerFortRange))
                    {
                        m_iSelectedConquerFortRange = iConquerFortRange;
                    }
                    break;
                case "txtConquerFortTimeOffset":
                    int iConquerFortTimeOffset;
                    if (int.TryParse(args.Text, out iConquerFortTimeOffset))
                    {
                        m_iSelectedConquerFortMinutesOffset = iConquerFortTimeOffset;
                    }
                    break;
                // The time jump accepts fractional hours in the current culture, e.g. "1.5" gives
                // 1.5 where '.' is the decimal separator.
                case "txtTimeJumpHours":
                    float fSelectedTimeJumpHours;
                    if (float.TryParse(args.Text, out fSelectedTimeJumpHours))
                    {
                        m_fSelectedTimeJumpHours = fSelectedTimeJumpHours;
                    }
                    break;
                case "txtStoryResetId":
                    int iStoryResetId;
                    if (int.TryParse(args.Text, out iStoryResetId))
                    {
                        m_iSelectedReadResetId = iStoryResetId;
                    }
                    break;

                #endregion StoryManagerCheats

                #region CheatDataManager

                // Parsed in the invariant culture with float-style notation allowed, the same way
                // as the camera pitch fields.
                case "txtSuperWeaponLevel":
                    int iSuperWeaponLevel;
                    if (int.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out iSuperWeaponLevel))
                    {
                        m_SuperWeaponLevel = iSuperWeaponLevel;
                    }
                    break;

                // Parsed as a signed int and then stored in m_ServerDelay as a uint.
                case "txtServerDelay":
                    int serverDelay;
                    if (int.TryParse(args.Text, out serverDelay))
                    {
                        m_ServerDelay = (uint)serverDelay;
                    }
                    break;

                #endregion CheatDataManager

                // Light scale components, parsed in the invariant culture like the graphics fields
                // above. Each box sets one axis of m_DebugLightScale.
                case "txtLightScaleX":
                    float fLightScaleX;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fLightScaleX))
                    {
                        m_DebugLightScale.X = fLightScaleX;
                    }
                    break;
                case "txtLightScaleY":
                    float fLightScaleY;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fLightScaleY))
                    {
                        m_DebugLightScale.Y = fLightScaleY;
                    }
                    break;
                case "txtLightScaleZ":
                    float fLightScaleZ;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fLightScaleZ))
                    {
                        m_DebugLightScale.Z = fLightScaleZ;
                    }
                    break;

                // A failed parse, including an empty box, sets m_iLootContingent to -1 instead of
                // keeping the old value. NumberStyles.Number allows a sign and thousands
                // separators, so "1,000" gives 1000.
                case "txtLootContingent":
                    int iLootContingent;
                    if (int.TryParse(args.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out iLootContingent))
                    {
                        m_iLootContingent = iLootContingent;
                    }
                    else
                    {
                        m_iLootContingent = -1;
                    }
                    break;

                #region Camera

                // Source and target positions are edited per axis, and each box sets only one
                // component of its vector.
                case("txtCameraMoveSourceX"):
                    float cameraMoveSourceX;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out cameraMoveSourceX))
                        m_CameraMovePositionSource.X = cameraMoveSourceX;
                    break;
                case("txtCameraMoveSourceY"):
                    float cameraMoveSourceY;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out cameraMoveSourceY))
                        m_CameraMovePositionSource.Y = cameraMoveSourceY;
                    break;
                case("txtCameraMoveSourceZ"):
                    float cameraMoveSourceZ;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out cameraMoveSourceZ))
                        m_CameraMovePositionSource.Z = cameraMoveSourceZ; 
                    break;
                case ("txtCameraMoveTargetX"):
                    float cameraMoveTargetX;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out cameraMoveTargetX))
                        m_CameraMovePositionTarget.X = cameraMoveTargetX;
                    break;
                case ("txtCameraMoveTargetY"):
                    float cameraMoveTargetY;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out cameraMoveTargetY))
                        m_CameraMovePositionTarget.Y = cameraMoveTargetY;
                    break;
                case ("txtCameraMoveTargetZ"):
                    float cameraMoveTargetZ;
                    if(float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out cameraMoveTargetZ))
                        m_CameraMovePositionTarget.Z = cameraMoveTargetZ;
                    break;

                // Move duration and its ease-in and ease-out parts are three independent floats,
                // and each is stored on its own.
                case ("txtCameraMoveDuration"):
                    float c_cameraMoveDuration;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraMoveDuration))
                        m_CameraMoveDuration = c_cameraMoveDuration;
                    break;
                case ("txtCameraMoveDurationEaseIn"):
                    float c_cameraMoveDurationEaseIn;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraMoveDurationEaseIn))
                        m_CameraMoveDurationEaseIn = c_cameraMoveDurationEaseIn;
                    break;
                case ("txtCameraMoveDurationEaseOut"):
                    float c_cameraMoveDurationEaseOut;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraMoveDurationEaseOut))
                        m_CameraMoveDurationEaseOut = c_cameraMoveDurationEaseOut;
                    break;

                // Zoom source and target factors and the zoom duration are stored separately, in
                // the invariant culture.
                case ("txtCameraZoomFactorSource"):
                    float c_cameraZoomFactorSource;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraZoomFactorSource))
                        m_CameraZoomFactorSource = c_cameraZoomFactorSource;
                    break;
                case ("txtCameraZoomFactorTarget"):
                    float c_cameraZoomFactorTarget;
                    if(float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraZoomFactorTarget))    
                        m_CameraZoomFactorTarget = c_cameraZoomFactorTarget;
                    break;
                case ("txtCameraZoomDuration"):
                    float c_cameraZoomDuration;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraZoomDuration))
                        m_CameraZoomDuration = c_cameraZoomDuration;
                    break;

                case ("txtCameraPauseDuration"):
                    float c_cameraPauseDuration;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraPauseDuration))
                        m_CameraPauseDuration = c_cameraPauseDuration;
                    break;

                // Height min and max go to the X and Y components of m_DebugCameraHeight.
                case ("txtCameraHeightMin"):
                    float c_cameraHeightMin;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraHeightMin))
                        m_DebugCameraHeight.X = c_cameraHeightMin;
                    break;
                case ("txtCameraHeightMax"):
                    float c_cameraHeightMax;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraHeightMax))
                        m_DebugCameraHeight.Y = c_cameraHeightMax;
                    break;

                // The angle boxes take degrees. Each value goes through MathTools.DegreesToRadians
                // before it is stored, so the stored vector does not hold the typed number.
                case ("txtCameraAngleX"):
                    float c_cameraAngleX;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraAngleX))
                        m_DebugCameraAngle.X = MathTools.DegreesToRadians(c_cameraAngleX);
                    break;
                case ("txtCameraAngleY"):
                    float c_cameraAngleY;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraAngleY))
                        m_DebugCameraAngle.Y = MathTools.DegreesToRadians(c_cameraAngleY);
                    break;
                case ("txtCameraAngleZ"):
                    float c_cameraAngleZ;
                    if (float.TryParse(args.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out c_cameraAngleZ))
                        m_DebugCameraAngle.Z = MathTools.DegreesToRadians(c_cameraAngleZ);
                    break;

                #endregion Camera
            }
        }

        /// <summary>
        /// Rebuilds the three data-driven button lists when the visible items change. Each call
        /// sends its own UI update.
        /// </summary>
        private void OnVisibleItemsChanged(EventProperties _eventProperties)
        {
            UpdatePlayerProgressButtons();
            UpdatePlayerItemButtons();
            UpdateBossButtons();
        }

        /// <summary>
        /// Highlights the resource switch that matches the building selected in the base view and
        /// refreshes the overflow toggle label.
        /// </summary>
        private void UpdateBuildingResourceUI()
        {
            Frontend.Application app = Frontend.Application.Instance;

            // Stays None unless a matching building is found. In that case all four highlight
            // switches end at index 0.
            GameStaticData.EResourceType eSelectedResourceType = EResourceType.None;

            // Only a selected entity of type Building in the base view is considered.
            if (app.CurrentViewType == EViewType.Base && app.BaseView.SelectedEntity != null &&
                app.BaseView.SelectedEntity.Type == EEntityType.Building)
            {
                var selectedBuilding = app.BaseView.SelectedEntity as VisBuilding;
                // The selected visual building is matched by Id against all buildings of the own
                // player's main base. If none match, the type stays None.
                IBuilding building = Frontend.DataExtensions.PlayerExtensions.GetMainBase(Frontend.Data.DataManager.OwnPlayer).AllBuildings.FirstOrDefault(el => el.Id == selectedBuilding.Id);

                if (building != null)
                {
                    // A nuclear power plant is treated as a Coolant producer. Any other building
                    // reports its type through GetResourceProductionType.
                    if (!building.IsNuclearPowerPlant())
                        eSelectedResourceType = building.GetResourceProductionType();
                    else
                        eSelectedResourceType = EResourceType.Coolant;
                }
            }

            // The delegate captures eSelectedResourceType. Because it holds a single value, at
            // most one of the four switches is set to index 1.
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                LabelProxy lblResourceBuildingValue = factory.Create<LabelProxy>(Name + ".btnResourceBuildingValue@lblText");
                // The label follows m_bAddResourceToOverflow: it reads "To Overflow" when true and
                // "To Building" when false.
                lblResourceBuildingValue.Text = m_bAddResourceToOverflow ? "To Overflow" : "To Building";
                // Creates the arrow animation proxy without setting any properties on it.
                factory.Create<AnimationProxy>("aniArrow@");

                var swtHighlightGrinding = factory.Create<SwitchProxy>(Name + "@swtHighlightGrinding");
                swtHighlightGrinding.CurrentIndex = eSelectedResourceType == EResourceType.GrindResource ? 1 : 0;
                var swtHighlightProgression = factory.Create<SwitchProxy>(Name + "@swtHighlightProgression");
                swtHighlightProgression.CurrentIndex = eSelectedResourceType == EResourceType.ProgressResource ? 1 : 0;
                var swtHighlightSpeedup = factory.Create<SwitchProxy>(Name + "@swtHighlightSpeedup");
                swtHighlightSpeedup.CurrentIndex = eSelectedResourceType == EResourceType.SpeedupResource ? 1 : 0;
                var swtHighlightCoolant = factory.Create<SwitchProxy>(Name + "@swtHighlightCoolant");
                swtHighlightCoolant.CurrentIndex = eSelectedResourceType == EResourceType.Coolant ? 1 : 0;
            });
        }

        // updateables
        private void UpdatePlayerProgressButtons()
        {
            // Fills the FTUE phase list with one row per entry of MDMain.Instance.FTUE.Phases.
            // When Version.UseOldVersion is set, OnFTUEPhasesCB does this instead.
            if (Version.UseOldVersion)
            {
                OnFTUEPhasesCB();
                return;
            }

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                VirtualListBoxProxy vlb = factory.Create<VirtualListBoxProxy>(Name + "@vlbFTUEButtons");
                // ItemCount matches the number of rows the loop writes, one per phase, in the
                // collection's order.
                vlb.ItemCount = MDMain.Instance.FTUE.Phases.Count;

                int iIndex = 0;
                foreach (var phase in MDMain.Instance.FTUE.Phases)
                {
                    LabelProxy lbl = vlb.GetItem<LabelProxy>(iIndex, "lblText");
                    // The row label shows the phase id as text, which is the same string used as
                    // the button's Tag.
                    lbl.Text = phase.Id.ToString();
                    
                    ButtonProxy btn = vlb.GetItem<ButtonProxy>(iIndex, "button");
                    btn.Tag = phase.Id.ToString();
                    // The button for the phase equal to the own player's current FTUEProgress is
                    // disabled, and every other row is enabled. For example, with progress at
                    // phase 3, only that row's button is disabled.
                    btn.Enabled = (EFTUEProgress)Data.DataManager.OwnPlayer.FTUEProgress != phase.Id;
                    iIndex++;
                }
            });
        }

        /// <summary>
        /// Fills the item list from MDMain.Instance.Items, labelling each row "DisplayName (Id)",
        /// e.g. "Name (12)". When Version.UseOldVersion is set, OnItemDataCB handles it.
        /// </summary>
        private void UpdatePlayerItemButtons()
        {
            if (Version.UseOldVersion)
            {
                OnItemDataCB();
                return;
            }

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                VirtualListBoxProxy vlb = factory.Create<VirtualListBoxProxy>(Name + "@vlbItemButtons");
                // ItemCount equals the number of items, matching one row per loop pass.
                vlb.ItemCount = MDMain.Instance.Items.Count;

                int iIndex = 0;
                foreach (var item in MDMain.Instance.Items)
                {
                    LabelProxy lbl = vlb.GetItem<LabelProxy>(iIndex, "lblText");
                    lbl.Text = item.DisplayName + " (" + item.Id + ")";
                    
                    ButtonProxy btn = vlb.GetItem<ButtonProxy>(iIndex, "button");
                    // The Tag holds only the id as text, separate from the combined label.
                    btn.Tag = item.Id.ToString();

                    iIndex++;
                }
            });
        }

        /// <summary>
        /// Fills the boss list from MDMain.Instance.BossData. When Version.UseOldVersion is set,
        /// OnBossDataCB handles it.
        /// </summary>
        private void UpdateBossButtons()
        {
            if(Version.UseOldVersion)
            {
                OnBossDataCB();
                return;
            }

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory factory)
            {
                VirtualListBoxProxy vlb = factory.Create<VirtualListBoxProxy>(Name + "@vlbBossButtons");
                vlb.ItemCount = MDMain.Instance.BossData.Count;

                int iIndex = 0;
                foreach (var boss in MDMain.Instance.BossData)
                {
                    LabelProxy lbl = vlb.GetItem<LabelProxy>(iIndex, "lblText");
                    // Each boss's loot item is looked up by LootItem.ReferenceId to show its name,
                    // so a row reads e.g. "Boss 2 (ItemName)".
                    var itemData = MDMain.Instance.Items.GetById(boss.LootItem.ReferenceId);
                    lbl.Text = "Boss " + boss.SequenceNumber + " (" + itemData.DisplayName + ")";

                    ButtonProxy btn = vlb.GetItem<ButtonProxy>(iIndex, "button");
                    // The Tag is the boss sequence number, not the loot item id.
                    btn.Tag = boss.SequenceNumber.ToString();

                    iIndex++;
                }
            });
        }

        /// <summary>
        /// First step of the upgrade picker: lists each EUpgradeType except None and shows the
        /// choice list.
        /// </summary>
        private void ShowUpgradeTypeChoice()
        {
            if (Version.UseOldVersion)
            {
                OnUpgradesCB();
                return;
            }

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
            {
                // The children list is assigned to the list box first and then filled in the loop
                // below.
                var children = new List<ListBoxChild>();
                var lbxType = _factory.Create<ListBoxProxy>(Name + ".lstChoices@");
                lbxType.Children = children;

                foreach (GameStaticData.EUpgradeType type in Enum.GetValues(typeof(GameStaticData.EUpgradeType)))
                {
                    // None is skipped so it is never offered as a choice.
                    if (type == GameStaticData.EUpgradeType.None)
                        continue;

                    children.Add(new ListBoxChild("ButtonLabel", type.ToString()));
                    var btnChoice = _factory.Create<ButtonProxy>(Name + ".lstChoices@" + type);
                    // Button tags carry a "type:" prefix before the enum name, e.g.
                    // "type:UnitLevel".
                    btnChoice.Tag = "type:" + type;
                    var lblChoice = _factory.Create<LabelProxy>(Name + ".lstChoices." + type + "@lblText");
                    lblChoice.Text = type.ToString();
                }

                var swtChoice = _factory.Create<SwitchProxy>(Name + ".swtChoice@");
                // Index 1 shows the list of choices, and SetUpgradeType sets it back to 0.
                swtChoice.CurrentIndex = 1;
            });
        }

        /// <summary>
        /// Second step: parses the chosen type name, shows it on the type button, hides the choice
        /// list and resets the upgrade selection.
        /// </summary>
        private void SetUpgradeType(string _sUpgradeType)
        {
            if (Version.UseOldVersion)
            {
                OnUpgradeClickCB(_sUpgradeType);
                return;
            }

            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not an EUpgradeType member, before any label changes.
            m_eSelectedUpgradeType = (GameStaticData.EUpgradeType)Enum.Parse(typeof(GameStaticData.EUpgradeType), _sUpgradeType);
            NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
            {
                LabelProxy lblChoice = _factory.Create<LabelProxy>(Name + ".btnUpgradeType@lblText");
                lblChoice.Text = _sUpgradeType;

                var swtChoice = _factory.Create<SwitchProxy>(Name + ".swtChoice@");
                swtChoice.CurrentIndex = 0;
            });

            // Clearing the upgrade after changing the type stops a value picked for the previous
            // type from staying selected.
            SetUpgrade("none");
        }

        /// <summary>
        /// Stores the selected upgrade as an int and shows its translated name. How the text is
        /// parsed depends on m_eSelectedUpgradeType, so SetUpgradeType must run first.
        /// </summary>
        private void SetUpgrade(string _sUpgrade)
        {
            if (Version.UseOldVersion)
            {
                OnUpgradeSelectionCB(_sUpgrade);
                return;
            }

            // The literal "none" resets the selection. Any other text must be a member name of the
            // enum that matches the current upgrade type, or Enum.Parse throws.
            if (_sUpgrade != "none")
            {
                switch (m_eSelectedUpgradeType)
                {
                    case GameStaticData.EUpgradeType.TacticalWeapon:
                        {
                            // For tactical weapons, the enum value is stored and the label uses
                            // the translated DisplayNameLocaTag from the weapon's static data.
                            var tacticalWeapon = (GameStaticData.ETacticalWeapon)Enum.Parse(typeof(GameStaticData.ETacticalWeapon), _sUpgrade);
                            m_iSelectedUpgrade = (int)tacticalWeapon;
                            _sUpgrade = Localization.DynamicTranslate(MDMain.Instance.TacticalWeapons.GetByKey(tacticalWeapon).Visuals.DisplayNameLocaTag);
                            break;
                        }

                    case GameStaticData.EUpgradeType.UnitLevel:
                        {
                            var unitType = (GameStaticData.EUnitType)Enum.Parse(typeof (GameStaticData.EUnitType), _sUpgrade);
                            // Unit types are cast to short and then widened to int for
                            // m_iSelectedUpgrade. The label uses the unit's translated
                            // DisplayName.
                            m_iSelectedUpgrade = (short) unitType;
                            _sUpgrade = Localization.DynamicTranslate(MDMain.Instance.Units.GetByKey(unitType).Visuals.DisplayName);
                            break;
                        }

                    // Any other upgrade type returns early, leaving m_iSelectedUpgrade and the
                    // label unchanged.
                    default:
                        return;
                }
            }
            else
            {
                // 0 marks that no upgrade is chosen, and the label shows the placeholder prompt.
                m_iSelectedUpgrade = 0;
                _sUpgrade = "Choose Upgrade...";
            }

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
            {
                LabelProxy lblChoice = _factory.Create<LabelProxy>(Name + ".btnUpgrade@lblText");
                lblChoice.Text = _sUpgrade;
            });
        }

        /// <summary>
        /// Parses and stores the achievement, then shows its enum name, exactly as passed in, on
        /// the achievement button.
        /// </summary>
        private void SetAchievement(string _sAchievement)
        {
            if (Version.UseOldVersion)
            {
                OnAchievementListCB(_sAchievement);
                return;
            }

            // Throws ArgumentException if the text is not an EAchievement member name, and then
            // the label is not updated.
            m_eSelectedAchievement = (GameStaticData.EAchievement)Enum.Parse(typeof(GameStaticData.EAchievement), _sAchievement);

            NuiManager.Instance.SendUpdate(delegate(ProxyFactory _factory)
            {
                LabelProxy btnAchievement = _factory.Create<LabelProxy>(Name + ".btnAchievement@lblText");
                btnAchievement.Text = _sAchievement;
            });
        }
    }
}
