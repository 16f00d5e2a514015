/*
 * Handles button and choice events for the Info and Movie tabs of the cheat window, plus choice
 * toggles on several other tabs. The Info tab moves a shared index through the static item list,
 * wrapping at both ends, and uses it to show a tooltip or open the boss unlock window. The Movie
 * tab builds a list of camera steps stored as untyped tuples keyed by a tag string. Starting the
 * movie turns that list into a VisCameraDriverQueue on the current VisCamera. After each change,
 * the list box is rebuilt through NuiManager.SendUpdate, and every row button is tagged with its
 * index so that clicking it removes that entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SyraLin.Base;
using SyraLin.Config;
using SyraLin.Draw;
using SyraLin.Math;
using SyraLin.Network;

using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;

using Android.Content.Res;

using SimulationShared;


using Frontend.View;
using Frontend.View.Camera;

using GameStaticData;


namespace Frontend.UI.Windows
{
    public partial class CheatWindow : Window<MainUI>
    {
        #region Tab_Info

        /// <summary>
        /// Dispatches on the clicked control's name. m_iItemPreviewId is a position in Items used
        /// with GetByIndex, not an item Id, and it stays set between clicks.
        /// </summary>
        private void TabInfoOnButtonClicked(EventProperties _eventProperties)
        {
            switch (_eventProperties.SourceName)
            {
                case "btnPrevItemPreview":
                    // Steps back and wraps to the last item. With 5 items, index 0 becomes -1 and
                    // then 4. If Items is empty, the index ends at -1.
                    m_iItemPreviewId--;
                    if (m_iItemPreviewId < 0)
                    {
                        m_iItemPreviewId = GameStaticData.MDMain.Instance.Items.Count() - 1;
                    }
                    UpdateItemPreview();
                    break;
                case "btnNextItemPreview":
                    // Steps forward and wraps to the first item. With 5 items, index 4 becomes 5
                    // and then 0.
                    m_iItemPreviewId++;
                    if (m_iItemPreviewId >= GameStaticData.MDMain.Instance.Items.Count())
                    {
                        m_iItemPreviewId = 0;
                    }
                    UpdateItemPreview();
                    break;
                case "btnItemTooltipPreview":
                    {
                        // The item is looked up by position, but the tooltip is given the item's
                        // own Id.
                        var _itemData = GameStaticData.MDMain.Instance.Items.GetByIndex(m_iItemPreviewId);
                        var _button = (ButtonEventData)_eventProperties.Data;

                        // Subtracting half the viewport makes the click position relative to the
                        // screen centre. With a 1280x720 viewport, a click at (640,360) is passed
                        // as (0,0).
                        Application.Instance.MainUI.ShowConsumableItemTooltip(_itemData.Id, _button.X - (Application.Instance.ViewportWidth / 2f), _button.Y - (Application.Instance.ViewportHeight / 2f));
                        // Forces a blocking, compacting collection of every generation right after
                        // the tooltip opens, so this click always pays a full GC pause.
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true);
                    } break;
                case "btnItemBossUnlockWindow":
                    {
                        // The item Id is narrowed to short for the boss unlock window, and the
                        // cheat window closes straight after.
                        Application.Instance.MainUI.OpenBossUnlockWindow((short)GameStaticData.MDMain.Instance.Items.GetByIndex(m_iItemPreviewId).Id, null, true);
                        Close(true);
                    } break;
            }
        }

        #endregion

        #region Tab_Movie

        /// <summary>
        /// When Version.UseOldVersion is set, the whole event goes to OnClick and nothing below
        /// runs. Otherwise each case sets _bUpdateControlls when the queue list has to be redrawn
        /// at the end.
        /// </summary>
        private void TabMovieOnButtonClicked(EventProperties _eventProperties)
        {
            if (Version.UseOldVersion)
            {
                OnClick(_eventProperties);
                return;
            }
            
            bool _bUpdateControlls = false;
            
            switch (_eventProperties.SourceName)
            {
                case "btnAddCameraMove":
                    {
                        // Each queue entry is a 7-tuple: Item1 is the step tag and the rest are
                        // boxed parameters. A move stores source, target, duration, ease-in,
                        // ease-out and free mode from the fields as they are at the time of the
                        // click.
                        m_MovieCameraQueue.Add(Tuple.Create<string, object, object, object, object, object, object>("VisCameraDriverMove", m_CameraMovePositionSource, m_CameraMovePositionTarget, m_CameraMoveDuration, m_CameraMoveDurationEaseIn, m_CameraMoveDurationEaseOut, m_CameraMoveFreeMode));
                        _bUpdateControlls = true;
                    } break;
                case "btnAddCameraZoom":
                    {
                        // A zoom uses only Item2 to Item4. The nulls in the other slots show up as
                        // empty fields in the list label.
                        m_MovieCameraQueue.Add(Tuple.Create<string, object, object, object, object, object, object>("VisCameraDriverZoom", m_CameraZoomFactorSource, m_CameraZoomFactorTarget, m_CameraZoomDuration, null, null, null));
                        _bUpdateControlls = true;
                    } break;
                case "btnAddCameraPause":
                    {
                        // A pause keeps its duration in Item2, and every other slot is null.
                        m_MovieCameraQueue.Add(Tuple.Create<string, object, object, object, object, object, object>("Pause", m_CameraPauseDuration, null, null, null, null, null));
                        _bUpdateControlls = true;
                    } break;
                case "btnMovieStart":
                    {
                        // Drivers can only be added to a VisCamera. With any other camera this
                        // break also skips the list redraw and Close.
                        var _currCam = Application.Instance.CurrentView.Camera as VisCamera;
                        if (_currCam == null)
                        {
                            break;
                        }

                        var _movieCamQueue = new VisCameraDriverQueue();
                        // Each tuple is turned back into a driver. The casts must match the types
                        // stored when the entry was added, and an unknown tag is skipped.
                        // m_MovieCameraQueue is not cleared, so the same movie can be started
                        // again.
                        foreach (var _tuple in m_MovieCameraQueue)
                        {
                            if (_tuple.Item1 == "VisCameraDriverMove")
                            {
                                _movieCamQueue.AddCameraDriver(new VisCameraDriverMove((Vector3)_tuple.Item2, (Vector3)_tuple.Item3, (float)_tuple.Item4, (float)_tuple.Item5, (float)_tuple.Item6, (bool)_tuple.Item7));
                            }
                            else if (_tuple.Item1 == "VisCameraDriverZoom")
                            {
                                _movieCamQueue.AddCameraDriver(new VisCameraDriverZoom((float)_tuple.Item2, (float)_tuple.Item3, (float)_tuple.Item4));
                            }
                            else if (_tuple.Item1 == "Pause")
                            {
                                _movieCamQueue.AddPause((float)_tuple.Item2);
                            }
                        }
                        _currCam.AddDriver(_movieCamQueue, float.MinValue);

                        _bUpdateControlls = true;

                        // The window closes once the driver queue is attached to the camera.
                        Close(false);
                    } break;
                case "btnMovieStartHideUI":
                    {
                        var _currCam = Application.Instance.CurrentView.Camera as VisCamera;
                        if (_currCam == null)
                        {
                            break;
                        }

                        // Builds the queue exactly as btnMovieStart does. Any change to how tuples
                        // are converted has to be made in both cases.
                        var _movieCamQueue = new VisCameraDriverQueue();
                        foreach (var _tuple in m_MovieCameraQueue)
                        {
                            if (_tuple.Item1 == "VisCameraDriverMove")
                            {
                                _movieCamQueue.AddCameraDriver(new VisCameraDriverMove((Vector3)_tuple.Item2, (Vector3)_tuple.Item3, (float)_tuple.Item4, (float)_tuple.Item5, (float)_tuple.Item6, (bool)_tuple.Item7));
                            }
                            else if (_tuple.Item1 == "VisCameraDriverZoom")
                            {
                                _movieCamQueue.AddCameraDriver(new VisCameraDriverZoom((float)_tuple.Item2, (float)_tuple.Item3, (float)_tuple.Item4));
                            }
                            else if (_tuple.Item1 == "Pause")
                            {
                                _movieCamQueue.AddPause((float)_tuple.Item2);
                            }
                        }
                        _currCam.AddDriver(_movieCamQueue, float.MinValue);

                        _bUpdateControlls = true;

                        // hide UI
                        Application.Instance.Cheat(ECheat.HideUI, true);
                        // In the combat view, the spectate speed is also reset to Normal.
                        if (Application.Instance.CurrentViewType == EViewType.Combat)
                        {
                            Application.Instance.CombatView.SetCombatSpeed(CombatUI.ESpectateSpeed.Normal);
                        }

                        Close(false);
                    } break;
                case "btnMovieClearQueue":
                    {
                        // Empties the whole queue, and the redraw below leaves the list box with
                        // no rows.
                        m_MovieCameraQueue.Clear();
                        _bUpdateControlls = true;
                    } break;

                case "btnCameraMoveSourceSet":
                    {
                        // Takes the position from the camera of any type, not only a VisCamera. It
                        // then copies X, Y and Z into the text boxes, named as window Name plus
                        // "@" plus the control.
                        m_CameraMovePositionSource = Application.Instance.CurrentView.Camera.Position;
                        NuiManager.Instance.SendUpdate(_factory =>
                        {
                            var _pTxtSourceX = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceX");
                            _pTxtSourceX.Text = m_CameraMovePositionSource.X.ToString();

                            var _pTxtSourceY = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceY");
                            _pTxtSourceY.Text = m_CameraMovePositionSource.Y.ToString();

                            var _pTxtSourceZ = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceZ");
                            _pTxtSourceZ.Text = m_CameraMovePositionSource.Z.ToString();
                        });
                    } break;
                case "btnCameraMoveTargetSet":
                    {
                        m_CameraMovePositionTarget = Application.Instance.CurrentView.Camera.Position;
                        NuiManager.Instance.SendUpdate(_factory =>
                        {
                            var _pTxtTargetX = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetX");
                            _pTxtTargetX.Text = m_CameraMovePositionTarget.X.ToString();

                            var _pTxtTargetY = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetY");
                            _pTxtTargetY.Text = m_CameraMovePositionTarget.Y.ToString();

                            var _pTxtTargetZ = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetZ");
                            _pTxtTargetZ.Text = m_CameraMovePositionTarget.Z.ToString();
                        });
                    } break;

                case "btnCameraZoomSourceSet":
                    {
                        // Zoom factor is only available on a VisCamera, so for other cameras the
                        // field and text box stay unchanged.
                        var _currCam = Application.Instance.CurrentView.Camera as VisCamera;
                        if (_currCam == null)
                        {
                            break;
                        }
                        m_CameraZoomFactorSource = _currCam.ZoomFactor;
                        NuiManager.Instance.SendUpdate(_factory =>
                        {
                            var _pTxtZoomFactorSource = _factory.Create<TextBoxProxy>(Name + "@txtCameraZoomFactorSource");
                            _pTxtZoomFactorSource.Text = m_CameraZoomFactorSource.ToString();
                        });
                    } break;
                case "btnCameraZoomTargetSet":
                    {
                        var _currCam = Application.Instance.CurrentView.Camera as VisCamera;
                        if (_currCam == null)
                        {
                            break;
                        }
                        m_CameraZoomFactorTarget = _currCam.ZoomFactor;
                        NuiManager.Instance.SendUpdate(_factory =>
                        {
                            var _pTxtZoomFactorTarget = _factory.Create<TextBoxProxy>(Name + "@txtCameraZoomFactorTarget");
                            _pTxtZoomFactorTarget.Text = m_CameraZoomFactorTarget.ToString();
                        });
                    } break;
            }

            // Runs after the switch for any click inside lstMovieQueue. The row button's Tag holds
            // the index written at the last redraw. Removing an entry shifts later ones down:
            // removing index 1 of 3 turns the old index 2 into 1, and the redraw then retags it
            // "1".
            if (_eventProperties.SourcePath.Contains("lstMovieQueue"))
            {
                var _buttonEventData = (ButtonEventData)_eventProperties.Data;

                m_MovieCameraQueue.RemoveAt(int.Parse(_buttonEventData.Tag));

                _bUpdateControlls = true;
            }

            if (_bUpdateControlls)
            {
                NuiManager.Instance.SendUpdate(_factory =>
                {
                    // The list's children are replaced as a whole. Each row is a "ButtonLabel"
                    // template named QueueItemN, where N is its position.
                    var _pListMovieQueue = _factory.Create<ListBoxProxy>(Name + "@lstMovieQueue");

                    var _children = new List<ListBoxChild>();
                    _pListMovieQueue.Children = _children;

                    for (int i = 0; i < m_MovieCameraQueue.Count; i++)
                    {
                        var _queueItem = "QueueItem" + i.ToString();
                        _children.Add(new ListBoxChild("ButtonLabel", _queueItem));

                        var _lblQueueItem = _factory.Create<LabelProxy>(Name + "@" + _queueItem + ".lblText");
                        // Shows all seven tuple slots joined by commas, with nulls as empty text.
                        // A pause of 2 reads "Pause,2,,,,,".
                        _lblQueueItem.Text = string.Join(",", m_MovieCameraQueue[i].Item1,
                                                              m_MovieCameraQueue[i].Item2,
                                                              m_MovieCameraQueue[i].Item3,
                                                              m_MovieCameraQueue[i].Item4,
                                                              m_MovieCameraQueue[i].Item5,
                                                              m_MovieCameraQueue[i].Item6,
                                                              m_MovieCameraQueue[i].Item7);

                        // The button proxy path uses ".lstMovieQueue@" where the label uses "@".
                        // Its Tag is the row index that the removal branch above reads back.
                        var _btnQueueItem = _factory.Create<ButtonProxy>(Name + ".lstMovieQueue@" + _queueItem);
                        _btnQueueItem.Tag = i.ToString();
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// Casts the event data to ChoiceEventData before checking anything, then dispatches first
        /// on m_CurrentTab and then on the control name.
        /// </summary>
        private void OnChoiceChanged(EventProperties _eventProperties)
        {
            var _choiceEventData = (ChoiceEventData)_eventProperties.Data;
            
            if (m_CurrentTab == ETab.Misc)
            {
                if (_eventProperties.SourceName == "btnTDisconnect")
                {
                    // The toggle state is read from the Debug section with "false" as the default.
                    // Any stored value other than exactly "false" counts as on, so the next click
                    // writes "false". New values go to "clientConfig".
                    var _strShowDisconnect = ConfigManager.GetValue("Debug", "ShowDisconnectButton", "false");
                    if (string.Compare(_strShowDisconnect, "false") == 0)
                    {
                        ConfigManager.SetValue("clientConfig", "Debug", "ShowDisconnectButton", "true");
                        Application.Instance.IntroView.UI.SetDisconnectButtonVisibility(true);
                    }
                    else
                    {
                        ConfigManager.SetValue("clientConfig", "Debug", "ShowDisconnectButton", "false");
                        Application.Instance.IntroView.UI.SetDisconnectButtonVisibility(false);
                    }
                }
                else
                {
                    {
                        ECheatFlag _flag;
                        // Only control names that parse as an ECheatFlag are handled. Choice Index
                        // 0 means true and any other index means false, so Index 1 sends a command
                        // ending in "False".
                        if (Enum.TryParse(_eventProperties.SourceName, out _flag))
                        {
                            var _flagValue = _choiceEventData.Index != 0 ? false : true;
                            SendCheatCommand(string.Format("Cheat SetPlayerCheatFlag {0} {1}", _flag, _flagValue));
                        }
                    }
                }
            }
            else if (m_CurrentTab == ETab.Info)
            {
                if (_eventProperties.SourceName == "chRecolorMipMaps")
                {
                    // Uses the same rule as the flags: Index 0 turns mipmap recolouring on, and
                    // any other index turns it off.
                    Application.Instance.ResManager.RecolorMipMaps = _choiceEventData.Index != 0 ? false : true;
                }
                else if (_eventProperties.SourceName == "btnTShowGuideStep")
                {
                    // Follows the same config toggle pattern as the disconnect button: anything
                    // but "false" is read as on and flips to off.
                    var _strShowGuideStep = ConfigManager.GetValue("Debug", "ShowGuideStep", "false");
                    if (string.Compare(_strShowGuideStep, "false") == 0)
                    {
                        ConfigManager.SetValue("clientConfig", "Debug", "ShowGuideStep", "true");
                        Application.Instance.MainUI.ToggleDebugShowGuideStep(true);
                    }
                    else
                    {
                        ConfigManager.SetValue("clientConfig", "Debug", "ShowGuideStep", "false");
                        Application.Instance.MainUI.ToggleDebugShowGuideStep(false);
                    }
                }
            }
            else if (m_CurrentTab == ETab.Progress)
            {
                if (_eventProperties.SourceName == "btnTCampVariants")
                {
                    // Flips the setting on every change, whatever index was chosen.
                    Application.Instance.ShowNPCCampVariants = !Application.Instance.ShowNPCCampVariants;
                }
            }
            else if (m_CurrentTab == ETab.Camera)
            {
                // Index 1 turns free mode off and any other index turns it on. The Camera and
                // Movie tabs share m_CameraMoveFreeMode, which the next "add camera move" stores.
                if (_eventProperties.SourcePath.Contains("tbCameraMoveFreeMode"))
                {
                    var _buttonEventData = (ChoiceEventData)_eventProperties.Data;
                    m_CameraMoveFreeMode = (_buttonEventData.Index == 1 ? false : true);
                }
            }
            else if (m_CurrentTab == ETab.Movie)
            {
                if (_eventProperties.SourcePath.Contains("tbCameraMoveFreeMode"))
                {
                    var _buttonEventData = (ChoiceEventData)_eventProperties.Data;
                    m_CameraMoveFreeMode = (_buttonEventData.Index == 1 ? false : true);
                }
            }
            else if (m_CurrentTab == ETab.Flags)
            {
                {
                    ECheat _cheat;
                    // Control names on the Flags tab are parsed as ECheat values, and unmatched
                    // names are ignored. Index 0 enables the cheat and any other index disables
                    // it.
                    if (Enum.TryParse(_eventProperties.SourceName, out _cheat))
                    {
                        var _choiceValue = _choiceEventData.Index != 0 ? false : true;
                        Application.Instance.Cheat(_cheat, _choiceValue);
                    }
                }
            }

        }
    }
}
