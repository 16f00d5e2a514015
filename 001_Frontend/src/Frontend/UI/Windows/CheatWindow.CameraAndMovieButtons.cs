/*
 * Handles clicks from the cheat window's camera and movie panels. OnBtnClick applies the debug
 * camera settings to the active view's camera, or restores them from the static camera settings.
 * OnCheatBtnClick turns button names into cheat command strings, or requests a story event title.
 * OnClick builds m_MovieCameraQueue, a list of camera steps stored as tuples tagged by a type
 * string. Starting a movie converts that list into a VisCameraDriverQueue on the current camera,
 * and every change to the list sets a flag that rebuilds the lstMovieQueue list box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyraLin.Math;
using Magma.NUI;
using Magma.NUI.Events;
using Magma.NUI.Proxy;
using Frontend.Data;
using Frontend.View;
using Frontend.View.Camera;

namespace Frontend.UI.Windows
{
	public partial class CheatWindow : Window<MainUI>
	{
		/// <summary>
		/// The camera is chosen by the current view type, and only Base, Region and Combat are
		/// handled; any other type leaves the camera null, so save and reset change nothing.
		/// </summary>
		void OnBtnClick(EventProperties _eventProperties)
		{
			switch(_eventProperties.SourceName)
			{
				case "btnSave":
				{
					VisCamera camera = null;
					EViewType viewType = Application.Instance.CurrentViewType;

					switch (viewType)
					{
						case EViewType.Base:
							camera = Application.Instance.BaseView.Camera;
							break;
						case EViewType.Region:
							camera = Application.Instance.RegionView.Camera;
							break;
						case EViewType.Combat:
							camera = Application.Instance.CombatView.Camera;
							break;
					}

					if (camera != null)
					{
						// The pitch fields hold a minimum and maximum in degrees in X and Y; the
						// camera takes radians.
						camera.SetPitch(
							MathTools.DegreesToRadians(this.m_DebugCameraPitch.X), 
							MathTools.DegreesToRadians(this.m_DebugCameraPitch.Y));
						camera.SetHeight(this.m_DebugCameraHeight.X, this.m_DebugCameraHeight.Y);
						camera.FreeMode = m_CameraMoveFreeMode;
						// The three Euler angles in m_DebugCameraAngle become the camera's
						// rotation matrix.
						camera.SetRotationMatrix(
							Matrix.FromEulerRotation(this.m_DebugCameraAngle));
					}
				}
					break;

				case "btnReset":
				{
					VisCamera camera = null;
					switch (Application.Instance.CurrentViewType)
					{
						case EViewType.Base:
							camera = Application.Instance.BaseView.Camera;
							break;
						case EViewType.Region:
							camera = Application.Instance.RegionView.Camera;
							break;
						case EViewType.Combat:
							camera = Application.Instance.CombatView.Camera;
							break;
					}

					if (camera != null)
					{
						// Reset writes only the pitch back into the debug fields; the debug height
						// fields keep their old values even though the camera gets the static
						// heights.
						GameStaticData.CameraSettings camSettings = GameStaticData.MDMain.Instance.Base.CameraSettings;

						this.m_DebugCameraPitch.X = camSettings.CameraMinPitch;
						this.m_DebugCameraPitch.Y = camSettings.CameraMaxPitch;

						camera.SetPitch(
							MathTools.DegreesToRadians(this.m_DebugCameraPitch.X), 
							MathTools.DegreesToRadians(this.m_DebugCameraPitch.Y));
						camera.SetHeight(camSettings.CameraMinHeight, camSettings.CameraMaxHeight);
						camera.FreeMode = false;
						camera.SetRotationMatrix(Matrix.Identity);
					}

					// The window closes even when no camera was found.
					this.Close();
				}
					break;
			}
		}
		
		/// <summary>
		/// A name with an underscore and "add" or "remove" carries a second count after the first
		/// underscore. For example "btnAdd_3600" gives dir 1 and seconds 3600, so the start date
		/// becomes one hour after the current UTC time. When a name contains both words, "remove"
		/// wins, and a non-numeric count ignores the click.
		/// </summary>
		void OnCheatBtnClick (EventProperties _eventProperties)
		{
			string lowerSourceName = _eventProperties.SourceName.ToLower();

			if (lowerSourceName.Contains("_"))
			{
				if (lowerSourceName.Contains("remove") || lowerSourceName.Contains("add"))
				{
					int dir = lowerSourceName.Contains("remove") ? -1 : 1;
					int seconds = 0;
					// Index 1 is the text between the first and second underscore; a name ending
					// at the first underscore yields an empty string, which fails to parse.
					if (!int.TryParse(lowerSourceName.Split(new Char [] {'_'})[1], out seconds))
						return;

					DateTime dateTime = DateTime.UtcNow.AddSeconds(dir * seconds);
					// The date is sent as a 24-hour "yyyy-MM-dd HH:mm:ss" string in UTC.
					SendCheatCommand(string.Format("Cheat WorldSetStartDate {0}", dateTime.ToString("yyyy-MM-dd HH:mm:ss")));
					return;
				}
			}

			// Unlike the check above, this switch matches the name in its original case.
			switch (_eventProperties.SourceName)
			{
				case "btnStartEvent":
					SendCheatCommand(string.Format("Cheat StoryEventStart {0} {1} {2}", m_iSelectedStoryID, m_iSelectedStoryDelay, m_iSelectedStoryDuration));
					break;
				case "btnResetEvent":
					// No cheat is sent here; the selected story ID is passed to a game state
					// request, and EndStoryEventLocaTitleGet receives the result.
					DataManager.BeginCommand beg = (_callback) => { 
						DataManager.GameStateChannel.BeginStoryEventLocaDescriptionTitleGet(new int[]{ m_iSelectedStoryID }, _callback, null);
					};
					
					DataManager.GameStateCommand(beg, EndStoryEventLocaTitleGet);
					break;
				case "btnStoryReadReset":
					SendCheatCommand(string.Format("Cheat StoryeventReadReset {0}", m_iSelectedReadResetId));
					break;
			}
		}

		void OnClick(EventProperties _eventProperties)
		{
			bool update = false;
			switch (_eventProperties.SourceName)
			{
				case "btnAddCameraMove":
					// In each tuple, Item1 names the step and Items 2 to 7 hold its boxed
					// arguments. A move uses all six, a zoom uses three and a pause uses one, with
					// the rest null. The tag strings must match those tested when the movie
					// starts.
					m_MovieCameraQueue.Add(new Tuple<string, object, object, object, object, object, object>(
						"VisCameraDriverMove", 
						m_CameraMovePositionSource,
						m_CameraMovePositionTarget,
						m_CameraMoveDuration,
						m_CameraMoveDurationEaseIn,
						m_CameraMoveDurationEaseOut,
						m_CameraMoveFreeMode));
					update = true;
					break;

				case "btnAddCameraZoom":
					m_MovieCameraQueue.Add(new Tuple<string, object, object, object, object, object, object>(
						"VisCameraDriverZoom", 
						m_CameraZoomFactorSource,
						m_CameraZoomFactorTarget,
						m_CameraZoomDuration,
						null,
						null,
						null));
					update = true;
					break;

				case "btnAddCameraPause":
					m_MovieCameraQueue.Add(new Tuple<string, object, object, object, object, object, object>(
						"Pause", 
						m_CameraPauseDuration,
						null,
						null, 
						null,
						null, 
						null));
					update = true;
					break;

				case "btnMovieStart":
				{
					// If the current camera is not a VisCamera, nothing happens and the window
					// stays open.
					VisCamera camera = Application.Instance.CurrentView.Camera as VisCamera;
					if (camera == null)
						break;

					VisCameraDriverQueue queue = new VisCameraDriverQueue();
					// Steps are added in list order, so they play in the order they were queued,
					// and entries with unknown tags are skipped. The casts unbox, so each stored
					// value must be exactly the cast type, or an InvalidCastException is thrown.
					foreach (Tuple<string, object, object, object, object, object, object> item in m_MovieCameraQueue)
					{
						if (item.Item1 == "VisCameraDriverMove")
						{
							queue.AddCameraDriver(new VisCameraDriverMove(
								(Vector3)item.Item2,
								(Vector3)item.Item3,
								(float)item.Item4,
								(float)item.Item5,
								(float)item.Item6,
								(bool)item.Item7));
						}
						else if (item.Item1 == "VisCameraDriverZoom")
						{
							queue.AddCameraDriver(new VisCameraDriverZoom(
								(float)item.Item2,
								(float)item.Item3,
								(float)item.Item4));
						}
						else if (item.Item1 == "Pause")
						{
							queue.AddPause((float)item.Item2);
						}
					}

					camera.AddDriver(queue);
					update = true;

					// Starting does not clear the list, so the same movie can be started again.
					Close(false);
				}
					break;

				// This builds the same queue as btnMovieStart, then also hides the UI and returns
				// combat playback to normal speed.
				case "btnMovieStartHideUI":
				{
					VisCamera camera = Application.Instance.CurrentView.Camera as VisCamera;
					if (camera == null)
						break;

					VisCameraDriverQueue queue = new VisCameraDriverQueue();
					foreach (Tuple<string, object, object, object, object, object, object> item in m_MovieCameraQueue)
					{
						if (item.Item1 == "VisCameraDriverMove")
						{
							queue.AddCameraDriver(new VisCameraDriverMove(
								(Vector3)item.Item2,
								(Vector3)item.Item3,
								(float)item.Item4,
								(float)item.Item5,
								(float)item.Item6,
								(bool)item.Item7));
						}
						else if (item.Item1 == "VisCameraDriverZoom")
						{
							queue.AddCameraDriver(new VisCameraDriverZoom(
								(float)item.Item2,
								(float)item.Item3,
								(float)item.Item4));
						}
						else if (item.Item1 == "Pause")
						{
							queue.AddPause((float)item.Item2);
						}
					}

					camera.AddDriver(queue);
					update = true;
					Application.Instance.Cheat(ECheat.HideUI, true);

					if (Application.Instance.CurrentViewType == EViewType.Combat)
					{
						Application.Instance.CombatView.SetCombatSpeed(CombatUI.ESpectateSpeed.Normal);
					}

					Close(false);
				}
					break;
				case "btnMovieClearQueue":
					m_MovieCameraQueue.Clear();
					update = true;
					break;

				case "btnCameraMoveSourceSet":
					// The captured position is copied into the three text boxes so the editable
					// fields show it; "Name@control" addresses a control inside this window.
					m_CameraMovePositionSource = Application.Instance.CurrentView.Camera.Position;
					NuiManager.Instance.SendUpdate(_factory => 
						{
							TextBoxProxy proxyTextBox1 = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceX");
							proxyTextBox1.Text = m_CameraMovePositionSource.X.ToString();

							TextBoxProxy proxyTextBox2 = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceY");
							proxyTextBox2.Text = m_CameraMovePositionSource.Y.ToString();

							TextBoxProxy proxyTextBox3 = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveSourceZ");
							proxyTextBox3.Text = m_CameraMovePositionSource.Z.ToString();
						});
					break;
				case "btnCameraMoveTargetSet":
					m_CameraMovePositionTarget = Application.Instance.CurrentView.Camera.Position;
					NuiManager.Instance.SendUpdate(_factory => 
						{
							TextBoxProxy proxyTextBox1 = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetX");
							proxyTextBox1.Text = m_CameraMovePositionTarget.X.ToString();

							TextBoxProxy proxyTextBox2 = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetY");
							proxyTextBox2.Text = m_CameraMovePositionTarget.Y.ToString();

							TextBoxProxy proxyTextBox3 = _factory.Create<TextBoxProxy>(Name + "@txtCameraMoveTargetZ");
							proxyTextBox3.Text = m_CameraMovePositionTarget.Z.ToString();
						});
					break;

				case "btnCameraZoomSourceSet":
				{
					VisCamera camera = Application.Instance.CurrentView.Camera as VisCamera;
					if (camera == null)
						break;
					
					// The zoom factor is only read from a VisCamera; with any other camera the
					// click does nothing.
					m_CameraZoomFactorSource = camera.ZoomFactor;
					NuiManager.Instance.SendUpdate(_factory => 
						{
							TextBoxProxy proxyTextBox1 = _factory.Create<TextBoxProxy>(Name + "@txtCameraZoomFactorSource");
							proxyTextBox1.Text = m_CameraZoomFactorSource.ToString();
						});
				}
					break;
				case "btnCameraZoomTargetSet":
				{
					VisCamera camera = Application.Instance.CurrentView.Camera as VisCamera;
					if (camera == null)
						break;

					m_CameraZoomFactorTarget = camera.ZoomFactor;
					NuiManager.Instance.SendUpdate(_factory => 
						{
							TextBoxProxy proxyTextBox1 = _factory.Create<TextBoxProxy>(Name + "@txtCameraZoomFactorTarget");
							proxyTextBox1.Text = m_CameraZoomFactorTarget.ToString();
						});
				}
					break;
			}

			// This check runs after the switch, whatever the button name. A click on a row button
			// of lstMovieQueue carries that row's index in its tag, and int.Parse throws if the
			// tag is not numeric.
			if (_eventProperties.SourcePath.Contains("lstMovieQueue"))
			{
				ButtonEventData eventData = (ButtonEventData)_eventProperties.Data;				
				m_MovieCameraQueue.RemoveAt(int.Parse(eventData.Tag));
				update = true;
			}

			if (update)
			{
				// The whole list box is rebuilt from the list. The children list is attached to
				// the proxy first and filled afterwards, with one "ButtonLabel" row per entry
				// keyed "QueueItem" plus its index.
				NuiManager.Instance.SendUpdate(_factory => 
					{
						ListBoxProxy lstCommandsProxy = _factory.Create<ListBoxProxy>(Name + "@lstMovieQueue");
						List<ListBoxChild> children = new List<ListBoxChild>();
						lstCommandsProxy.Children = children;

						for (int i = 0; i < m_MovieCameraQueue.Count; i++)
						{
							string key = "QueueItem" + i.ToString();
							children.Add(new ListBoxChild("ButtonLabel", key));

							LabelProxy lblTitle = _factory.Create<LabelProxy>(Name + "@" + key + ".lblText");
							// Null slots become empty text, so a pause of 2 seconds reads
							// "Pause,2,,,,,".
							lblTitle.Text = String.Join(",", 
								m_MovieCameraQueue[i].Item1, 
								m_MovieCameraQueue[i].Item2, 
								m_MovieCameraQueue[i].Item3, 
								m_MovieCameraQueue[i].Item4, 
								m_MovieCameraQueue[i].Item5, 
								m_MovieCameraQueue[i].Item6, 
								m_MovieCameraQueue[i].Item7);

							ButtonProxy removeItem = _factory.Create<ButtonProxy>(Name + ".lstMovieQueue@" + key);
							// The tag is the entry's index at rebuild time. Removing an entry
							// shifts the later indices, so the list is rebuilt after each removal
							// to keep tags matching positions.
							removeItem.Tag = i.ToString();
						}
					});
			}
		}
	}
}
